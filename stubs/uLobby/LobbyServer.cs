// Stand-in for the uLobby server (the lobby itself, an outside server that can't be had), run by the
// program in stubs/LobbyServer: it listens on TCP, welcomes client and app-server peers, raises its
// connection events, calls the added listeners' [RPC] methods by name for what peers send (the sending
// LobbyPeer is handed last to a method that asks for it) and sends RPCs to peers; it keeps the server
// registry (an app server adds, updates and removes its entry; the entry goes when the server leaves),
// lists it, raises its change events and tells every connected peer of each change. Everything a peer
// sends is handled one message at a time, in order, under one lock, so listeners need no locking.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace uLobby
{
	public sealed class LobbyServer
	{
		readonly TcpListener _listener;
		readonly object _gate = new object();
		readonly List<object> _listeners = new List<object>();
		readonly List<LobbyPeer> _peers = new List<LobbyPeer>();
		readonly List<ServerRegistry.Entry> _servers = new List<ServerRegistry.Entry>();
		readonly Dictionary<LobbyPeer, ServerRegistry.Entry> _entryOf = new Dictionary<LobbyPeer, ServerRegistry.Entry>();
		int _nextId;
		bool _stopped;

		public event Action<LobbyPeer> OnPeerConnected;
		public event Action<LobbyPeer> OnPeerDisconnected;
		public event Action<ServerRegistry.Entry> OnServerAdded;
		public event Action<ServerRegistry.Entry> OnServerUpdated;
		public event Action<ServerRegistry.Entry> OnServerRemoved;

		// Where the lobby prints one line for each connection, RPC and registry change.
		public TextWriter Out = Console.Out;

		public LobbyServer(int port)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
		}

		public IPEndPoint EndPoint { get { return (IPEndPoint)_listener.LocalEndpoint; } }

		public void AddListener(object listener)
		{
			lock (_gate)
			{
				if (!_listeners.Contains(listener))
					_listeners.Add(listener);
			}
		}

		public void Start()
		{
			_listener.Start();
			Thread t = new Thread(Accept);
			t.IsBackground = true;
			t.Name = "uLobby server";
			t.Start();
		}

		public void Stop()
		{
			List<LobbyPeer> peers;
			lock (_gate)
			{
				_stopped = true;
				peers = new List<LobbyPeer>(_peers);
			}
			_listener.Stop();
			foreach (LobbyPeer p in peers)
				p.wire.Close();
		}

		void Accept()
		{
			while (true)
			{
				TcpClient tcp;
				try
				{
					tcp = _listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				Wire wire = new Wire(tcp);
				LobbyPeer peer = new LobbyPeer { endpoint = wire.Remote, type = LobbyPeerType.None, wire = wire };
				wire.Start(msg => { lock (_gate) Received(peer, msg); }, () => { lock (_gate) Left(peer); });
			}
		}

		void Print(string line)
		{
			Out.WriteLine("[lobby] " + line);
			Out.Flush();
		}

		void Received(LobbyPeer peer, JsonObject msg)
		{
			if (_stopped)
				return;
			string op = (string)msg["op"];
			if (peer.type == LobbyPeerType.None)
			{
				if (op != "hello")
					return;
				peer.type = (string)msg["type"] == "server" ? LobbyPeerType.AppServer : LobbyPeerType.Client;
				_peers.Add(peer);
				JsonArray servers = new JsonArray();
				foreach (ServerRegistry.Entry e in _servers)
					servers.Add(Registry("add", e));
				peer.wire.Send(new JsonObject { ["op"] = "welcome", ["lobby"] = Wire.Text(EndPoint), ["servers"] = servers });
				Print((peer.type == LobbyPeerType.AppServer ? "app server " : "client ") + peer.endpoint + " connected");
				if (OnPeerConnected != null)
					OnPeerConnected(peer);
				return;
			}
			switch (op)
			{
				case "rpc":
					{
						string name = (string)msg["name"];
						object[] args = Wire.Values(msg["args"]);
						Print("RPC " + name + " from " + peer.endpoint);
						if (Wire.Invoke(new List<object>(_listeners), name, args, peer, e => Print("RPC " + name + " failed: " + e)) == 0)
							Print("no listener takes RPC " + name);
					}
					break;
				case "reg_add":
					if (peer.type != LobbyPeerType.AppServer || _entryOf.ContainsKey(peer))
						return;
					{
						ServerRegistry.Entry entry = new ServerRegistry.Entry { id = ++_nextId, peer = peer, port = (int)msg["port"], data = (string)msg["data"] };
						_servers.Add(entry);
						_entryOf[peer] = entry;
						Print("server " + peer.endpoint + " registered (port " + entry.port + ")");
						Changed("add", entry, OnServerAdded);
					}
					break;
				case "reg_update":
					{
						ServerRegistry.Entry entry;
						if (!_entryOf.TryGetValue(peer, out entry))
							return;
						entry.data = (string)msg["data"];
						Changed("update", entry, OnServerUpdated);
					}
					break;
				case "reg_remove":
					Unregister(peer);
					break;
			}
		}

		void Left(LobbyPeer peer)
		{
			if (!_peers.Remove(peer))
				return;
			Unregister(peer);
			Print((peer.type == LobbyPeerType.AppServer ? "app server " : "client ") + peer.endpoint + " left");
			if (OnPeerDisconnected != null)
				OnPeerDisconnected(peer);
		}

		void Unregister(LobbyPeer peer)
		{
			ServerRegistry.Entry entry;
			if (!_entryOf.TryGetValue(peer, out entry))
				return;
			_entryOf.Remove(peer);
			_servers.Remove(entry);
			Print("server " + peer.endpoint + " unregistered");
			Changed("remove", entry, OnServerRemoved);
		}

		void Changed(string ev, ServerRegistry.Entry entry, Action<ServerRegistry.Entry> handler)
		{
			JsonObject msg = Registry(ev, entry);
			foreach (LobbyPeer p in _peers)
				p.wire.Send((JsonObject)msg.DeepClone());
			if (handler != null)
				handler(entry);
		}

		static JsonObject Registry(string ev, ServerRegistry.Entry entry)
		{
			return new JsonObject { ["op"] = "reg", ["ev"] = ev, ["id"] = entry.id, ["peer"] = Wire.Text((IPEndPoint)entry.peer.endpoint), ["port"] = entry.port, ["data"] = entry.data };
		}

		// Sends an RPC to one connected peer (call it from a listener, or lock nothing else around it).
		public void RPC(string name, LobbyPeer target, params object[] args)
		{
			lock (_gate)
			{
				if (target == null || !_peers.Contains(target))
					return;
				target.wire.Send(new JsonObject { ["op"] = "rpc", ["name"] = name, ["args"] = Wire.Args(args) });
				Print("RPC " + name + " to " + target.endpoint);
			}
		}

		public ServerRegistry.Entry[] GetServers()
		{
			lock (_gate)
				return _servers.ToArray();
		}
	}
}

// Stand-in for the uLobby client: Lobby (connect as a client or an app server, events, listeners, RPC),
// LobbyPeer, ServerRegistry, Log. The lobby is a server program of its own (LobbyServer, run by
// stubs/LobbyServer) reached over TCP: a host name is this machine when it is "localhost" or an address of
// it, or when EngineHost.HostMap sends it to "127.0.0.1:port" (then that port is used); any other host is
// not reached and the attempt ends, a frame later, in OnFailedToConnect. The connection is Connected once
// the lobby welcomes it. What the lobby sends (RPCs to the added listeners' [RPC] methods, the server
// registry and its change events, the end of the connection) reaches the game on the frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;

namespace uLobby
{
	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Error
	}

	public enum LobbyPeerType
	{
		None,
		Client,
		AppServer
	}

	public enum LobbyConnectionStatus
	{
		Disconnected,
		Connecting,
		Connected
	}

	public enum LobbyConnectionError
	{
		NoError,
		ConnectionFailed
	}

	public static class Log
	{
		public static LogLevel minLevel { get; set; } = LogLevel.Warning;

		internal static void Warning(string message)
		{
			if (minLevel <= LogLevel.Warning)
				UnityEngine.Debug.LogWarning("uLobby: " + message);
		}
	}

	public class LobbyPeer
	{
		public EndPoint endpoint { get; internal set; }

		internal LobbyPeerType type;
		internal Wire wire;

		public override string ToString()
		{
			return type + " " + endpoint;
		}
	}

	public static class Lobby
	{
		static readonly List<object> _listeners = new List<object>();
		static Wire _wire;
		static int _attempt;

		public static event Action OnConnected;
		public static event Action OnDisconnected;
		public static event Action<LobbyConnectionError> OnFailedToConnect;

		public static LobbyPeerType peerType { get; private set; }

		public static LobbyConnectionStatus connectionStatus { get; private set; }

		// The lobby server this peer is connected to; null while not connected.
		public static LobbyPeer lobby { get; private set; }

		public static void AddListener(object listener)
		{
			if (!_listeners.Contains(listener))
				_listeners.Add(listener);
		}

		public static void RemoveListener(object listener)
		{
			_listeners.Remove(listener);
		}

		public static LobbyConnectionError ConnectAsClient(string host, int port)
		{
			return Connect(LobbyPeerType.Client, host, port);
		}

		public static LobbyConnectionError ConnectAsServer(IPEndPoint endPoint)
		{
			return Connect(LobbyPeerType.AppServer, endPoint.Address.ToString(), endPoint.Port);
		}

		static LobbyConnectionError Connect(LobbyPeerType type, string host, int port)
		{
			if (connectionStatus != LobbyConnectionStatus.Disconnected)
				return LobbyConnectionError.ConnectionFailed;
			LobbyLoop.Ensure();
			peerType = type;
			connectionStatus = LobbyConnectionStatus.Connecting;
			int attempt = ++_attempt;
			IPEndPoint target = Resolve(host, port);
			TcpClient tcp = null;
			if (target != null)
			{
				tcp = new TcpClient(AddressFamily.InterNetwork);
				try
				{
					tcp.Connect(target);
				}
				catch (SocketException)
				{
					tcp.Close();
					tcp = null;
				}
			}
			if (tcp == null)
			{
				LobbyLoop.Post(() => {
					if (attempt != _attempt || connectionStatus != LobbyConnectionStatus.Connecting)
						return;
					Reset();
					Log.Warning("no lobby at " + host + ":" + port);
					if (OnFailedToConnect != null)
						OnFailedToConnect(LobbyConnectionError.ConnectionFailed);
				});
				return LobbyConnectionError.NoError;
			}
			Wire wire = new Wire(tcp);
			_wire = wire;
			wire.Start(msg => LobbyLoop.Post(() => { if (attempt == _attempt) Received(msg); }),
				() => LobbyLoop.Post(() => { if (attempt == _attempt) Closed(); }));
			wire.Send(new JsonObject { ["op"] = "hello", ["type"] = type == LobbyPeerType.AppServer ? "server" : "client" });
			return LobbyConnectionError.NoError;
		}

		// This machine ("localhost", an address of it) or a host name EngineHost.HostMap sends to 127.0.0.1:port.
		static IPEndPoint Resolve(string host, int port)
		{
			string mapped;
			if (EngineHost.HostMap.TryGetValue(host.ToLowerInvariant(), out mapped))
			{
				string[] parts = mapped.Split(':');
				host = parts[0];
				if (parts.Length > 1)
					int.TryParse(parts[1], out port);
			}
			if (host.ToLowerInvariant() == "localhost")
				host = "127.0.0.1";
			IPAddress address;
			if (!IPAddress.TryParse(host, out address))
				return null;
			if (!IPAddress.IsLoopback(address))
			{
				try
				{
					if (Array.IndexOf(Dns.GetHostAddresses(Dns.GetHostName()), address) < 0)
						return null;
				}
				catch (SocketException)
				{
					return null;
				}
			}
			return new IPEndPoint(address, port);
		}

		static void Received(JsonObject msg)
		{
			switch ((string)msg["op"])
			{
				case "welcome":
					lobby = new LobbyPeer { endpoint = Wire.EndPoint((string)msg["lobby"]), type = LobbyPeerType.None, wire = _wire };
					connectionStatus = LobbyConnectionStatus.Connected;
					ServerRegistry.Clear();
					if (msg["servers"] is JsonArray servers)
						foreach (JsonNode s in servers)
							ServerRegistry.Apply(s as JsonObject);
					if (OnConnected != null)
						OnConnected();
					break;
				case "rpc":
					Wire.Invoke(new List<object>(_listeners), (string)msg["name"], Wire.Values(msg["args"]), null, e => UnityEngine.Debug.LogException(e));
					break;
				case "reg":
					ServerRegistry.Apply(msg);
					break;
			}
		}

		static void Closed()
		{
			LobbyConnectionStatus was = connectionStatus;
			Reset();
			if (was == LobbyConnectionStatus.Connected)
			{
				if (OnDisconnected != null)
					OnDisconnected();
			}
			else if (was == LobbyConnectionStatus.Connecting)
			{
				Log.Warning("the lobby closed the connection before welcoming it");
				if (OnFailedToConnect != null)
					OnFailedToConnect(LobbyConnectionError.ConnectionFailed);
			}
		}

		static void Reset()
		{
			if (_wire != null)
				_wire.Close();
			_wire = null;
			lobby = null;
			connectionStatus = LobbyConnectionStatus.Disconnected;
			peerType = LobbyPeerType.None;
			ServerRegistry.Clear();
		}

		// Closes the connection (or the attempt under way) at once, with no event.
		public static void DisconnectImmediate()
		{
			++_attempt;
			Reset();
		}

		public static void RPC(string name, LobbyPeer target, params object[] args)
		{
			if (connectionStatus != LobbyConnectionStatus.Connected)
			{
				Log.Warning("RPC " + name + " while not connected");
				return;
			}
			Send(new JsonObject { ["op"] = "rpc", ["name"] = name, ["args"] = Wire.Args(args) });
		}

		internal static bool Send(JsonObject msg)
		{
			return connectionStatus == LobbyConnectionStatus.Connected && _wire != null && _wire.Send(msg);
		}
	}

	// The servers registered with the lobby, as the lobby tells each connected peer; an app server adds,
	// updates and removes its own entry (the lobby removes it too when the server leaves).
	public static class ServerRegistry
	{
		public sealed class Entry
		{
			internal int id;

			public LobbyPeer peer { get; internal set; }

			// The port the app server registered and its data.
			public int port { get; internal set; }
			public string data { get; internal set; }
		}

		static readonly List<Entry> _servers = new List<Entry>();

		public static event Action<Entry> OnServerAdded;
		public static event Action<Entry> OnServerUpdated;
		public static event Action<Entry> OnServerRemoved;

		public static void AddServer(int port, string data)
		{
			if (!AsAppServer("AddServer"))
				return;
			Lobby.Send(new JsonObject { ["op"] = "reg_add", ["port"] = port, ["data"] = data });
		}

		public static void UpdateServerData(string data)
		{
			if (!AsAppServer("UpdateServerData"))
				return;
			Lobby.Send(new JsonObject { ["op"] = "reg_update", ["data"] = data });
		}

		public static void RemoveServer()
		{
			if (!AsAppServer("RemoveServer"))
				return;
			Lobby.Send(new JsonObject { ["op"] = "reg_remove" });
		}

		public static Entry[] GetServers()
		{
			return _servers.ToArray();
		}

		static bool AsAppServer(string call)
		{
			if (Lobby.peerType == LobbyPeerType.AppServer && Lobby.connectionStatus == LobbyConnectionStatus.Connected)
				return true;
			Log.Warning(call + " while not connected as an app server");
			return false;
		}

		internal static void Clear()
		{
			_servers.Clear();
		}

		// A registry message of the lobby: "ev" add, update or remove of the entry "id".
		internal static void Apply(JsonObject msg)
		{
			if (msg == null)
				return;
			int id = (int)msg["id"];
			string ev = (string)msg["ev"] ?? "add";
			Entry entry = _servers.Find(e => e.id == id);
			if (ev == "remove")
			{
				if (entry == null)
					return;
				_servers.Remove(entry);
				if (OnServerRemoved != null)
					OnServerRemoved(entry);
				return;
			}
			bool added = entry == null;
			if (added)
			{
				entry = new Entry { id = id, peer = new LobbyPeer { type = LobbyPeerType.AppServer } };
				_servers.Add(entry);
			}
			entry.peer.endpoint = Wire.EndPoint((string)msg["peer"]);
			entry.port = (int)msg["port"];
			entry.data = (string)msg["data"];
			if (added)
			{
				if (OnServerAdded != null)
					OnServerAdded(entry);
			}
			else if (OnServerUpdated != null)
				OnServerUpdated(entry);
		}
	}

	// Not a uLobby name: brings what the lobby's connection thread receives onto the engine's frame loop (a
	// hidden object's Update runs what is due).
	internal sealed class LobbyLoop : UnityEngine.MonoBehaviour
	{
		static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
		static LobbyLoop _inst;

		internal static void Post(Action action)
		{
			_queue.Enqueue(action);
		}

		// Called on the frame loop's thread (Connect): makes the object that runs the queue.
		internal static void Ensure()
		{
			if (_inst != null)
				return;
			GameObject go = new GameObject("uLobby");
			DontDestroyOnLoad(go);
			_inst = go.AddComponent<LobbyLoop>();
		}

		void Update()
		{
			Action action;
			while (_queue.TryDequeue(out action))
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}

// Stand-in for uLink's Network: this process's server (InitializeServer) and client (Connect), over TCP on
// 127.0.0.1 (a host name in EngineHost.HostMap is this machine; the port is kept). One process may hold a
// server and be a client (of its own server or another's) at once; each part keeps its own state.
// A client connects and sends its login data; the server's scripts approve or deny it (uLink_OnPlayerApproval);
// the approved client gets its player number and the network objects the server made before (group 0, the
// lobby's own), each built on the client from its view by name (Resources "Multi/<name>") and sharing the
// server copy's view id. An object made later goes to the players connected then. RPCs travel by view id
// with their arguments' values; a client's RPC to Others reaches the server and the other players.
// Disconnects and closed connections reach both sides as their uLink_On... messages, on the frame loop.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace uLink
{
	public enum NetworkStatus
	{
		Disconnected,
		Connecting,
		Connected,
		Disconnecting
	}

	// The game's own server codes (129 and up) travel in this type too, so the values here stay small.
	public enum NetworkConnectionError
	{
		NoError = 0,
		ConnectionFailed = 1,
		TooManyConnectedPlayers = 2,
		ConnectionBanned = 3
	}

	public enum NetworkDisconnection
	{
		Disconnected,
		LostConnection
	}

	// Buffered modes deliver as their plain modes: no RPC is kept for later joiners.
	public enum RPCMode
	{
		Server,
		Others,
		OthersBuffered
	}

	public class NetworkConfig
	{
		public float timeBetweenPings { get; set; }
		public float timeoutDelay { get; set; }
	}

	public static class Network
	{
		internal const int ServerSide = 1, ClientSide = 2;
		internal static readonly NetworkPlayer ServerPlayer = new NetworkPlayer(1);
		const int kTARGET = -1;
		const string kVIEW_FOLDER = "Multi/";

		sealed class Instantiation
		{
			public string Proxy;
			public int ViewID;
			public NetworkPlayer Owner;
			public Vector3 Position;
			public Quaternion Rotation;
			public object[] Data;
		}

		// A client as the server sees it.
		sealed class Peer
		{
			public Link Link;
			public NetworkPlayer Player;
			public object LocalData;
			public bool Joined;
		}

		static readonly NetworkConfig _config = new NetworkConfig();
		static readonly List<NetworkView> _views = new List<NetworkView>();

		// The server part.
		static TcpListener _listener;
		static int _maxConnections;
		static readonly Dictionary<int, Peer> _players = new Dictionary<int, Peer>();
		static readonly List<Instantiation> _instantiated = new List<Instantiation>();
		static int _lastPlayerID = 1, _lastViewID;

		// The client part.
		static Link _link;
		static int _attempt;
		static NetworkPlayer _player;

		public static NetworkConfig config { get { return _config; } }

		public static bool isAuthoritativeServer { get; set; }

		public static int listenPort { get; private set; }

		// The client's state: what the game reads it for.
		public static NetworkStatus status { get; private set; }

		public static NetworkConnectionError InitializeServer(int maxConnections, int listenPort)
		{
			if (_listener != null)
			{
				Debug.LogError("uLink: a server runs already on port " + Network.listenPort);
				return NetworkConnectionError.ConnectionFailed;
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, listenPort);
			try
			{
				listener.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError("uLink: cannot start a server on port " + listenPort + ": " + e.Message);
				return NetworkConnectionError.ConnectionFailed;
			}
			_listener = listener;
			_maxConnections = maxConnections;
			Network.listenPort = listenPort;
			Thread accept = new Thread(() => Accept(listener)) { IsBackground = true, Name = "uLink server" };
			accept.Start();
			NetworkLoop.Post(() => NetworkLoop.Broadcast("uLink_OnServerInitialized", null, ServerSide));
			return NetworkConnectionError.NoError;
		}

		static void Accept(TcpListener listener)
		{
			while (true)
			{
				TcpClient tcp;
				try
				{
					tcp = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				Peer peer = new Peer { Link = new Link(tcp) };
				peer.Link.OnMessage = m => ServerReceive(peer, m);
				peer.Link.OnClosed = () => PlayerLeft(peer);
				peer.Link.Start();
			}
		}

		static void ServerReceive(Peer peer, object[] message)
		{
			switch ((string)message[0])
			{
			case "hello":
				Approve(peer, (object[])message[1]);
				break;
			case "rpc":
				if (peer.Joined)
					ServerRPC(peer, (int)message[1], (string)message[2], (int)message[3], (int)message[4], (object[])message[5]);
				break;
			case "bye":
				peer.Link.Close();
				PlayerLeft(peer);
				break;
			}
		}

		// The server's scripts see the login data; a player let in gets its number and the kept objects.
		static void Approve(Peer peer, object[] loginData)
		{
			if (peer.Joined || peer.Link.IsClosed)
				return;
			NetworkConnectionError error = NetworkConnectionError.NoError;
			NetworkPlayerApproval approval = new NetworkPlayerApproval(new BitStream(loginData));
			if (_players.Count >= _maxConnections)
				error = NetworkConnectionError.TooManyConnectedPlayers;
			else
			{
				NetworkLoop.Broadcast("uLink_OnPlayerApproval", approval, ServerSide);
				if (approval._denied)
					error = approval._error;
			}
			if (error != NetworkConnectionError.NoError)
			{
				peer.Link.Send("denied", (int)error);
				peer.Link.Close();
				return;
			}
			peer.Player = new NetworkPlayer(++_lastPlayerID);
			peer.LocalData = approval.localData;
			peer.Joined = true;
			_players[peer.Player._id] = peer;
			peer.Link.Send("approved", peer.Player._id);
			foreach (Instantiation inst in _instantiated)
				SendInstantiation(peer, inst);
			NetworkLoop.Broadcast("uLink_OnPlayerConnected", peer.Player, ServerSide);
		}

		// The server hears once of a player gone, whichever side ended the link.
		static void PlayerLeft(Peer peer)
		{
			if (!peer.Joined)
				return;
			NetworkLoop.Broadcast("uLink_OnPlayerDisconnected", peer.Player, ServerSide);
			peer.Joined = false;
			_players.Remove(peer.Player._id);
		}

		// No server here sets a password, so the client's is not checked.
		public static NetworkConnectionError Connect(string host, int remotePort, string password, params object[] loginData)
		{
			if (status != NetworkStatus.Disconnected)
				return NetworkConnectionError.ConnectionFailed;
			status = NetworkStatus.Connecting;
			int attempt = ++_attempt;
			string[] address = NetworkLoop.Key(host, remotePort).Split(':');
			object[] login = loginData ?? new object[0];
			NetworkLoop.Post(() => { });
			Task.Run(() => {
				TcpClient tcp = new TcpClient();
				try
				{
					tcp.Connect(address[0], int.Parse(address[1]));
				}
				catch (Exception)
				{
					tcp.Close();
					NetworkLoop.PostFromThread(() => FailedToConnect(attempt, NetworkConnectionError.ConnectionFailed));
					return;
				}
				Link link = new Link(tcp);
				link.OnMessage = m => ClientReceive(attempt, link, m);
				link.OnClosed = () => ClientLost(attempt, link);
				NetworkLoop.PostFromThread(() => {
					if (attempt != _attempt || status != NetworkStatus.Connecting)
					{
						link.Close();
						return;
					}
					_link = link;
					link.Start();
					link.Send("hello", login);
				});
			});
			return NetworkConnectionError.NoError;
		}

		static void FailedToConnect(int attempt, NetworkConnectionError error)
		{
			if (attempt != _attempt || status != NetworkStatus.Connecting)
				return;
			if (_link != null)
				_link.Close();
			_link = null;
			status = NetworkStatus.Disconnected;
			NetworkLoop.Broadcast("uLink_OnFailedToConnect", error, ClientSide);
		}

		static void ClientReceive(int attempt, Link link, object[] message)
		{
			if (attempt != _attempt || link != _link)
				return;
			switch ((string)message[0])
			{
			case "approved":
				_player = new NetworkPlayer((int)message[1]);
				status = NetworkStatus.Connected;
				NetworkLoop.Broadcast("uLink_OnConnectedToServer", null, ClientSide);
				break;
			case "denied":
				FailedToConnect(attempt, (NetworkConnectionError)(int)message[1]);
				break;
			case "inst":
				MakeProxy((string)message[1], (int)message[2], new NetworkPlayer((int)message[3]), (Vector3)message[4], (Quaternion)message[5], (object[])message[6]);
				break;
			case "rpc":
				foreach (NetworkView view in Views(ClientSide))
				{
					if (view._viewID == (int)message[1])
						NetworkLoop.Invoke(view.gameObject, (string)message[2], (object[])message[4], new NetworkMessageInfo(new NetworkPlayer((int)message[3]), view));
				}
				break;
			case "close":
				EndClient((bool)message[1] ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
				break;
			}
		}

		static void ClientLost(int attempt, Link link)
		{
			if (attempt != _attempt || link != _link)
				return;
			if (status == NetworkStatus.Connecting)
				FailedToConnect(attempt, NetworkConnectionError.ConnectionFailed);
			else
				EndClient(NetworkDisconnection.LostConnection);
		}

		public static void Disconnect()
		{
			if (status != NetworkStatus.Connecting && status != NetworkStatus.Connected)
				return;
			status = NetworkStatus.Disconnecting;
			if (_link != null)
			{
				_link.Send("bye");
				_link.Close();
			}
			NetworkLoop.Post(() => EndClient(NetworkDisconnection.Disconnected));
		}

		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			Peer peer;
			if (!_players.TryGetValue(target._id, out peer))
				return;
			peer.Link.Send("close", sendDisconnectionNotification);
			peer.Link.Close();
			NetworkLoop.Post(() => PlayerLeft(peer));
		}

		// The client hears of its disconnection; its copies of the server's objects go.
		static void EndClient(NetworkDisconnection mode)
		{
			if (status == NetworkStatus.Disconnected)
				return;
			if (_link != null)
				_link.Close();
			_link = null;
			_attempt++;
			_player = default(NetworkPlayer);
			status = NetworkStatus.Disconnected;
			NetworkLoop.Broadcast("uLink_OnDisconnectedFromServer", mode, ClientSide);
			foreach (NetworkView view in Views(ClientSide))
				Object.Destroy(view.gameObject);
		}

		// An object of the lobby's own group (0) is kept for players who connect later; one of a game's group
		// goes to the players connected now.
		public static void Instantiate(NetworkView proxyPrefab, NetworkView serverPrefab, Vector3 position, Quaternion rotation, int group, params object[] initialData)
		{
			if (_listener == null)
			{
				Debug.LogError("uLink: Instantiate needs a running server");
				return;
			}
			Instantiation inst = new Instantiation { Proxy = proxyPrefab.gameObject.name, ViewID = ++_lastViewID, Owner = ServerPlayer, Position = position, Rotation = rotation, Data = initialData ?? new object[0] };
			if (group == 0)
				_instantiated.Add(inst);
			MakeCopy(serverPrefab, inst.ViewID, inst.Owner, position, rotation, inst.Data, ServerSide);
			foreach (Peer peer in _players.Values)
				SendInstantiation(peer, inst);
		}

		static void SendInstantiation(Peer peer, Instantiation inst)
		{
			peer.Link.Send("inst", inst.Proxy, inst.ViewID, inst.Owner._id, inst.Position, inst.Rotation, inst.Data);
		}

		static void MakeProxy(string name, int viewID, NetworkPlayer owner, Vector3 position, Quaternion rotation, object[] data)
		{
			NetworkView prefab = Resources.Load(kVIEW_FOLDER + name, typeof(NetworkView)) as NetworkView;
			if (prefab == null)
			{
				Debug.LogError("uLink: no network view " + kVIEW_FOLDER + name);
				return;
			}
			MakeCopy(prefab, viewID, owner, position, rotation, data, ClientSide);
		}

		static void MakeCopy(NetworkView prefab, int viewID, NetworkPlayer owner, Vector3 position, Quaternion rotation, object[] data, int side)
		{
			NetworkView view = (NetworkView)Object.Instantiate(prefab, position, rotation);
			view._viewID = viewID;
			view._side = side;
			view._owner = owner;
			view.initialData = data.Length == 0 ? null : new BitStream(data);
			// A server is a program of its own: the client's scene loads leave its network objects alone.
			if (side == ServerSide)
				Object.DontDestroyOnLoad(view.gameObject);
			_views.Add(view);
			view.gameObject.SendMessage("uLink_OnNetworkInstantiate", new NetworkMessageInfo(owner, view), SendMessageOptions.DontRequireReceiver);
		}

		public static void DestroyPlayerObjects(NetworkPlayer owner)
		{
			foreach (NetworkView view in Views(ServerSide))
				if (view._owner == owner)
					Object.Destroy(view.gameObject);
		}

		// No RPC is buffered (see RPCMode), so none is left to remove.
		public static void RemoveRPCs(NetworkPlayer sender)
		{
		}

		public static void RemoveInstantiates(NetworkPlayer owner)
		{
			_instantiated.RemoveAll(inst => inst.Owner == owner);
		}

		static List<NetworkView> Views(int side)
		{
			_views.RemoveAll(v => v == null);
			return _views.FindAll(v => side == 0 || v._side == side);
		}

		internal static object GetLocalData(NetworkPlayer player)
		{
			Peer peer;
			return _players.TryGetValue(player._id, out peer) ? peer.LocalData : null;
		}

		internal static void SetLocalData(NetworkPlayer player, object data)
		{
			Peer peer;
			if (_players.TryGetValue(player._id, out peer))
				peer.LocalData = data;
		}

		// An RPC leaves from one copy of a view: a client's goes to its server (which passes it on to the
		// other players when it is for Others, or to the one it names); the server's goes to the named player,
		// to every player (Others) or to its own copy (Server). A copy on this process hears it a frame later.
		internal static void SendRPC(NetworkView from, string name, RPCMode? mode, NetworkPlayer target, object[] args)
		{
			if (from._side == 0 || from._side == ClientSide && (_link == null || status != NetworkStatus.Connected))
			{
				Debug.LogWarning("uLink: RPC " + name + " from a view that is not on the network");
				return;
			}
			if (from._side == ClientSide)
			{
				_link.Send("rpc", from._viewID, name, mode == null ? kTARGET : (int)mode.Value, target._id, args);
				return;
			}
			int viewID = from._viewID;
			if (mode == RPCMode.Server || mode == null && target == ServerPlayer)
			{
				NetworkLoop.Post(() => InvokeServerCopy(viewID, name, args, ServerPlayer));
				return;
			}
			foreach (Peer peer in _players.Values)
			{
				if (mode != null || peer.Player == target)
					peer.Link.Send("rpc", viewID, name, ServerPlayer._id, args);
			}
		}

		static void ServerRPC(Peer sender, int viewID, string name, int mode, int target, object[] args)
		{
			if (mode != kTARGET || target == ServerPlayer._id)
				InvokeServerCopy(viewID, name, args, sender.Player);
			foreach (Peer peer in _players.Values)
			{
				if (peer != sender && (mode == (int)RPCMode.Others || mode == (int)RPCMode.OthersBuffered || mode == kTARGET && peer.Player._id == target))
					peer.Link.Send("rpc", viewID, name, sender.Player._id, args);
			}
		}

		static void InvokeServerCopy(int viewID, string name, object[] args, NetworkPlayer sender)
		{
			foreach (NetworkView view in Views(ServerSide))
			{
				if (view._viewID == viewID)
					NetworkLoop.Invoke(view.gameObject, name, args, new NetworkMessageInfo(sender, view));
			}
		}
	}
}

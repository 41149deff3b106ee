// Stand-in for uLink's Network: this process's server (InitializeServer) and client (Connect) in memory, no
// sockets. A server listens on "127.0.0.1:port" in an in-process address table; Connect finds it there and runs
// the approval; the uLink_On... messages go to the live MonoBehaviours on the frame loop (NetworkLoop). Objects
// made by Instantiate exist twice (a server copy, and a proxy copy on the client) sharing one view id.
using System.Collections.Generic;
using UnityEngine;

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

		sealed class Instantiation
		{
			public NetworkView Proxy;
			public int ViewID;
			public NetworkPlayer Owner;
			public Vector3 Position;
			public Quaternion Rotation;
			public object[] Data;
		}

		sealed class Server
		{
			public int MaxConnections;
			public readonly Dictionary<int, object> Players = new Dictionary<int, object>();
			public readonly List<Instantiation> Instantiated = new List<Instantiation>();
		}

		static readonly NetworkConfig _config = new NetworkConfig();
		static readonly List<NetworkView> _views = new List<NetworkView>();
		static Server _server;
		static Server _connectedTo;
		static NetworkPlayer _player;
		static int _lastPlayerID = 1, _lastViewID;

		public static NetworkConfig config { get { return _config; } }

		public static bool isAuthoritativeServer { get; set; }

		public static int listenPort { get; private set; }

		// The client's state: what the game reads it for.
		public static NetworkStatus status { get; private set; }

		public static NetworkConnectionError InitializeServer(int maxConnections, int listenPort)
		{
			string key = NetworkLoop.Key("127.0.0.1", listenPort);
			if (_server != null || NetworkLoop.Listeners.ContainsKey(key))
			{
				Debug.LogError("uLink: cannot start a server on port " + listenPort);
				return NetworkConnectionError.ConnectionFailed;
			}
			_server = new Server { MaxConnections = maxConnections };
			Network.listenPort = listenPort;
			NetworkLoop.Listeners[key] = _server;
			NetworkLoop.Post(() => NetworkLoop.Broadcast("uLink_OnServerInitialized", null, ServerSide));
			return NetworkConnectionError.NoError;
		}

		// No server here sets a password, so the client's is not checked.
		public static NetworkConnectionError Connect(string host, int remotePort, string password, params object[] loginData)
		{
			if (status != NetworkStatus.Disconnected)
				return NetworkConnectionError.ConnectionFailed;
			status = NetworkStatus.Connecting;
			string key = NetworkLoop.Key(host, remotePort);
			NetworkLoop.Post(() => Handshake(key, loginData));
			return NetworkConnectionError.NoError;
		}

		static void Handshake(string key, object[] loginData)
		{
			if (status != NetworkStatus.Connecting)
				return;
			object found;
			NetworkLoop.Listeners.TryGetValue(key, out found);
			Server server = found as Server;
			NetworkPlayer player = new NetworkPlayer(++_lastPlayerID);
			NetworkPlayerApproval approval = new NetworkPlayerApproval(new BitStream(loginData));
			NetworkConnectionError error = NetworkConnectionError.NoError;
			if (server == null)
				error = NetworkConnectionError.ConnectionFailed;
			else if (server.Players.Count >= server.MaxConnections)
				error = NetworkConnectionError.TooManyConnectedPlayers;
			else
			{
				NetworkLoop.Broadcast("uLink_OnPlayerApproval", approval, ServerSide);
				if (approval._denied)
					error = approval._error;
			}
			if (error != NetworkConnectionError.NoError)
			{
				status = NetworkStatus.Disconnected;
				NetworkLoop.Broadcast("uLink_OnFailedToConnect", error, ClientSide);
				return;
			}
			Instantiation[] earlier = server.Instantiated.ToArray();
			server.Players[player._id] = approval.localData;
			_connectedTo = server;
			_player = player;
			status = NetworkStatus.Connected;
			NetworkLoop.Broadcast("uLink_OnPlayerConnected", player, ServerSide);
			NetworkLoop.Broadcast("uLink_OnConnectedToServer", null, ClientSide);
			foreach (Instantiation inst in earlier)
				MakeCopy(inst.Proxy, inst, ClientSide);
		}

		public static void Disconnect()
		{
			if (status != NetworkStatus.Connecting && status != NetworkStatus.Connected)
				return;
			status = NetworkStatus.Disconnecting;
			NetworkLoop.Post(() => EndClient(NetworkDisconnection.Disconnected));
		}

		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			NetworkLoop.Post(() => {
				if (_connectedTo == _server && _player == target)
					EndClient(sendDisconnectionNotification ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
			});
		}

		// The server hears of the player leaving, then the client of its disconnection; the client's copies go.
		static void EndClient(NetworkDisconnection mode)
		{
			if (status == NetworkStatus.Disconnected)
				return;
			if (_connectedTo != null && _connectedTo.Players.ContainsKey(_player._id))
			{
				NetworkLoop.Broadcast("uLink_OnPlayerDisconnected", _player, ServerSide);
				_connectedTo.Players.Remove(_player._id);
			}
			_connectedTo = null;
			_player = default(NetworkPlayer);
			status = NetworkStatus.Disconnected;
			NetworkLoop.Broadcast("uLink_OnDisconnectedFromServer", mode, ClientSide);
			foreach (NetworkView view in Views(ClientSide))
				Object.Destroy(view.gameObject);
		}

		// The group is kept by uLink to scope messages; one process has no use for it.
		public static void Instantiate(NetworkView proxyPrefab, NetworkView serverPrefab, Vector3 position, Quaternion rotation, int group, params object[] initialData)
		{
			if (_server == null)
			{
				Debug.LogError("uLink: Instantiate needs a running server");
				return;
			}
			Instantiation inst = new Instantiation { Proxy = proxyPrefab, ViewID = ++_lastViewID, Owner = ServerPlayer, Position = position, Rotation = rotation, Data = initialData };
			_server.Instantiated.Add(inst);
			MakeCopy(serverPrefab, inst, ServerSide);
			if (_connectedTo == _server)
				NetworkLoop.Post(() => { if (_connectedTo == _server) MakeCopy(inst.Proxy, inst, ClientSide); });
		}

		static void MakeCopy(NetworkView prefab, Instantiation inst, int side)
		{
			NetworkView view = (NetworkView)Object.Instantiate(prefab, inst.Position, inst.Rotation);
			view._viewID = inst.ViewID;
			view._side = side;
			view._owner = inst.Owner;
			view.initialData = inst.Data.Length == 0 ? null : new BitStream(inst.Data);
			// A server is a program of its own: the client's scene loads leave its network objects alone.
			if (side == ServerSide)
				Object.DontDestroyOnLoad(view.gameObject);
			_views.Add(view);
			view.gameObject.SendMessage("uLink_OnNetworkInstantiate", new NetworkMessageInfo(inst.Owner, view), SendMessageOptions.DontRequireReceiver);
		}

		public static void DestroyPlayerObjects(NetworkPlayer owner)
		{
			foreach (NetworkView view in Views(0))
				if (view._owner == owner)
					Object.Destroy(view.gameObject);
		}

		// No RPC is buffered (see RPCMode), so none is left to remove.
		public static void RemoveRPCs(NetworkPlayer sender)
		{
		}

		public static void RemoveInstantiates(NetworkPlayer owner)
		{
			if (_server != null)
				_server.Instantiated.RemoveAll(inst => inst.Owner == owner);
		}

		static List<NetworkView> Views(int side)
		{
			_views.RemoveAll(v => v == null);
			return _views.FindAll(v => side == 0 || v._side == side);
		}

		internal static object GetLocalData(NetworkPlayer player)
		{
			object data = null;
			if (_server != null)
				_server.Players.TryGetValue(player._id, out data);
			return data;
		}

		internal static void SetLocalData(NetworkPlayer player, object data)
		{
			if (_server != null && _server.Players.ContainsKey(player._id))
				_server.Players[player._id] = data;
		}

		// An RPC leaves from one copy of a view and reaches the copies on the receiving side, a frame later.
		internal static void SendRPC(NetworkView from, string name, RPCMode? mode, NetworkPlayer target, object[] args)
		{
			int viewID = from._viewID;
			bool fromServer = from._side == ServerSide;
			if (from._side == 0 || (!fromServer && _connectedTo == null))
			{
				Debug.LogWarning("uLink: RPC " + name + " from a view that is not on the network");
				return;
			}
			NetworkPlayer sender = fromServer ? ServerPlayer : _player;
			bool toClient = fromServer && _connectedTo == _server && (mode != RPCMode.Server && (mode != null || target == _player));
			bool toServer = !fromServer && (mode != null || target == ServerPlayer) || fromServer && (mode == RPCMode.Server || target == ServerPlayer);
			NetworkLoop.Post(() => {
				if (!fromServer && (_connectedTo == null || _player != sender))
					return;
				foreach (NetworkView view in Views(0))
				{
					if (view._viewID == viewID && (toServer && view._side == ServerSide || toClient && view._side == ClientSide))
						NetworkLoop.Invoke(view.gameObject, name, args, new NetworkMessageInfo(sender, view));
				}
			});
		}
	}
}

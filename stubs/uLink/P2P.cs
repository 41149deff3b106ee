// Stand-in for uLink's peer-to-peer links between servers: uLinkNetworkP2P (a peer, listening on listenPort in
// the in-process address table), uLinkP2PConnector (dials host:port from the peer on its object, and dials
// again while the link is down), NetworkPeer, NetworkP2PMessageInfo and the server-list delegates. Messages
// (uLink_OnPeerInitialized/Connected/Disconnected) and RPCs go to the peer's own object.
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace uLink
{
	public delegate void OnServerAddedDelegate(IPEndPoint endPoint, string data);

	public delegate void OnServerRemovedDelegate(IPEndPoint endPoint);

	public static class P2PExtensions
	{
		public static uLinkNetworkP2P uLinkNetworkP2P(this Component component)
		{
			return component.GetComponent<uLinkNetworkP2P>();
		}
	}

	public struct NetworkPeer
	{
		internal readonly uLinkNetworkP2P _p2p;
		readonly IPEndPoint _endpoint;

		internal NetworkPeer(uLinkNetworkP2P p2p, IPEndPoint endpoint)
		{
			_p2p = p2p;
			_endpoint = endpoint;
		}

		public EndPoint endpoint { get { return _endpoint; } }

		public override string ToString() { return _endpoint == null ? "(no peer)" : _endpoint.ToString(); }
	}

	public class NetworkP2PMessageInfo
	{
		public readonly NetworkPeer sender;

		internal NetworkP2PMessageInfo(NetworkPeer sender) { this.sender = sender; }
	}

	public class uLinkNetworkP2P : UnityEngine.MonoBehaviour
	{
		readonly NetworkConfig _config = new NetworkConfig();
		readonly List<NetworkPeer> _connections = new List<NetworkPeer>();
		string _key;
		int _listenPort;

		public string incomingPassword { get; set; }

		public NetworkConfig config { get { return _config; } }

		public NetworkPeer[] connections { get { return _connections.ToArray(); } }

		public int listenPort
		{
			get { return _listenPort; }
			set
			{
				string key = NetworkLoop.Key("127.0.0.1", value);
				if (NetworkLoop.Listeners.ContainsKey(key))
				{
					Debug.LogError("uLink P2P: port " + value + " is in use");
					return;
				}
				if (_key != null)
					NetworkLoop.Listeners.Remove(_key);
				_key = key;
				_listenPort = value;
				NetworkLoop.Listeners[key] = this;
				NetworkLoop.Post(() => { if (this != null) SendMessage("uLink_OnPeerInitialized", SendMessageOptions.DontRequireReceiver); });
			}
		}

		public void RPC(string name, NetworkPeer target, params object[] args)
		{
			uLinkNetworkP2P to = target._p2p;
			NetworkLoop.Post(() => {
				if (this == null || to == null)
					return;
				NetworkPeer sender = to._connections.Find(p => p._p2p == this);
				if (sender._p2p != null)
					NetworkLoop.Invoke(to.gameObject, name, args, new NetworkP2PMessageInfo(sender));
			});
		}

		public void RPC(string name, IEnumerable<NetworkPeer> targets, params object[] args)
		{
			foreach (NetworkPeer target in targets)
				RPC(name, target, args);
		}

		// The dialled peer sees this one at the dialled host and this one's listen port.
		internal void Dial(string host, int port, string password)
		{
			object found;
			NetworkLoop.Listeners.TryGetValue(NetworkLoop.Key(host, port), out found);
			uLinkNetworkP2P remote = found as uLinkNetworkP2P;
			if (remote == null || remote == this || _connections.Exists(p => p._p2p == remote))
				return;
			if (!string.IsNullOrEmpty(remote.incomingPassword) && remote.incomingPassword != password)
			{
				Debug.LogWarning("uLink P2P: wrong password for " + host + ":" + port);
				return;
			}
			IPAddress address = IPAddress.Parse(NetworkLoop.Key(host, port).Split(':')[0]);
			NetworkPeer toRemote = new NetworkPeer(remote, new IPEndPoint(address, port));
			NetworkPeer toThis = new NetworkPeer(this, new IPEndPoint(address, _listenPort));
			_connections.Add(toRemote);
			remote._connections.Add(toThis);
			SendMessage("uLink_OnPeerConnected", toRemote, SendMessageOptions.DontRequireReceiver);
			remote.SendMessage("uLink_OnPeerConnected", toThis, SendMessageOptions.DontRequireReceiver);
		}

		internal bool IsLinked(string host, int port)
		{
			object found;
			NetworkLoop.Listeners.TryGetValue(NetworkLoop.Key(host, port), out found);
			return _connections.Exists(p => (object)p._p2p == found);
		}

		void OnDestroy()
		{
			if (_key != null && NetworkLoop.Listeners.ContainsKey(_key) && NetworkLoop.Listeners[_key] == (object)this)
				NetworkLoop.Listeners.Remove(_key);
			foreach (NetworkPeer peer in _connections)
			{
				int i = peer._p2p._connections.FindIndex(p => (object)p._p2p == this);
				if (i < 0)
					continue;
				NetworkPeer gone = peer._p2p._connections[i];
				peer._p2p._connections.RemoveAt(i);
				if (peer._p2p != null)
					peer._p2p.SendMessage("uLink_OnPeerDisconnected", gone, SendMessageOptions.DontRequireReceiver);
			}
			_connections.Clear();
		}
	}

	public class uLinkP2PConnector : UnityEngine.MonoBehaviour
	{
		const float kRETRY_SECONDS = 1f;

		public string host;
		public int port;
		public string incomingPassword;

		float _nextTry;

		void Update()
		{
			uLinkNetworkP2P p2p = GetComponent<uLinkNetworkP2P>();
			if (p2p == null || Time.time < _nextTry || p2p.IsLinked(host, port))
				return;
			_nextTry = Time.time + kRETRY_SECONDS;
			p2p.Dial(host, port, incomingPassword);
		}
	}
}

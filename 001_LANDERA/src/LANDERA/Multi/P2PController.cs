/*
 * Joins this server process into a peer-to-peer mesh over uLink and passes server-registry news
 * across it. Start applies the P2P port and shared password from ServerSetting, then a coroutine
 * downloads JSON that names the load balancer endpoint and the lobby list. A process that is not
 * the load balancer then dials the balancer and a slice of the lobby ring by adding connector
 * components. When the link to the balancer comes up, this process announces its capacity,
 * external IP and lobby port. Incoming ServerAdded, ServerDataUpdated and ServerRemoved RPCs are
 * re-raised as static events keyed by the sender's endpoint.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using RPC = uLink.RPC;

using Procurios.Public;

namespace LANDERA.Multi
{
	/// <summary>
	/// Every peer lookup and RPC here goes through the uLinkNetworkP2P component that this
	/// attribute keeps on the same GameObject.
	/// </summary>
	[RequireComponent(typeof(uLinkNetworkP2P))]
	public class P2PController : MonoBehaviour
	{
		/// <summary>
		/// Set as the incoming password on the listener in Start and on every connector made by
		/// CreateConnection, so both ends of a link share it.
		/// </summary>
		private const string _kP2P_PASSWORD = "df(SD*7ew*";

		/// <summary>
		/// Set by Awake, or created on demand by Inst.
		/// </summary>
		private static P2PController _inst;
		
		[SerializeField]
		private bool _isLoadBalancer;
		/// <summary>
		/// Stays null until the JSON names a balancer. IsEquals returns false for null, so until
		/// then no peer counts as the balancer.
		/// </summary>
		private IPEndPoint _loadBalancer;

		/// <summary>
		/// Lobby endpoints without duplicates, in JSON order. ConnectToP2P treats this order as a
		/// ring.
		/// </summary>
		private List<IPEndPoint>		_lobbyList = new List<IPEndPoint>();

		public static event OnServerRemovedDelegate OnServerRemoved;
		public static event OnServerAddedDelegate OnServerAdded;
		public static event OnServerAddedDelegate OnServerDataUpdated;
		
		public static P2PController Inst
		{
			get
			{
				if (_inst != null)
					return _inst;

				// Runs only when no instance exists. AddComponent also adds the required
				// uLinkNetworkP2P and runs Awake, which sets _inst.
				GameObject obj = new GameObject("P2PController");
				_inst = obj.AddComponent<P2PController>();

				return _inst;
			}
		}
		
		/// <summary>
		/// Scans the live connections for one whose address text and port match the balancer.
		/// Returns the default value when no balancer is known or none matches.
		/// </summary>
		public NetworkPeer GetLoadbalancerPeer()
		{
			if (_loadBalancer == null)
				return default(NetworkPeer);

			int connectionsCount = this.uLinkNetworkP2P().connections.Length;
			for (int i = 0; i < connectionsCount; ++i)
			{
				if (IsEquals(_loadBalancer, this.uLinkNetworkP2P().connections[i].endpoint as IPEndPoint))
					return this.uLinkNetworkP2P().connections[i];
			}

			return default(NetworkPeer);
		}

		/// <summary>
		/// Returns a new list, not a live view. With no known balancer, every connection is
		/// included.
		/// </summary>
		public IEnumerable<NetworkPeer> GetPeersExceptLoadbalancer()
		{
			var enumerable = new List<NetworkPeer>();
			int connectionsCount = this.uLinkNetworkP2P().connections.Length;
			for (int i = 0; i < connectionsCount; ++i)
			{
				if (IsEquals(_loadBalancer, this.uLinkNetworkP2P().connections[i].endpoint as IPEndPoint) == false)
					enumerable.Add(this.uLinkNetworkP2P().connections[i]);
			}

			return enumerable;
		}

		/// <summary>
		/// Also drops connections matching endPoint. A null endPoint drops nothing extra.
		/// </summary>
		public IEnumerable<NetworkPeer> GetPeersExceptLoadbalancerAnd(IPEndPoint endPoint)
		{
			var enumerable = new List<NetworkPeer>();
			int connectionsCount = this.uLinkNetworkP2P().connections.Length;
			for (int i = 0; i < connectionsCount; ++i)
			{
				if (IsEquals(_loadBalancer, this.uLinkNetworkP2P().connections[i].endpoint as IPEndPoint) == false &&
				    IsEquals(endPoint, this.uLinkNetworkP2P().connections[i].endpoint as IPEndPoint) == false)
					enumerable.Add(this.uLinkNetworkP2P().connections[i]);
			}

			return enumerable;
		}

		#region MONOBEHAVIOUR_METHODS

		void Awake()
		{
			_inst = this;
		}

		void Start()
		{
			// Without a positive port, nothing is configured and no JSON is fetched, so this
			// process never joins the mesh.
			if (ServerSetting.P2PPort <= 0)
			{
				Debug.LogError("P2P Port is not set. Use command line args.");
				return;
			}

			this.uLinkNetworkP2P().listenPort = ServerSetting.P2PPort;
			this.uLinkNetworkP2P().incomingPassword = _kP2P_PASSWORD;

			this.uLinkNetworkP2P().config.timeoutDelay = 10.0f;

			// With no URL, the lobby list stays empty and nothing is dialed.
			if (string.IsNullOrEmpty(ServerSetting.NetInfoUrl) == false)
				StartCoroutine(Co_GetServiceJson(ServerSetting.NetInfoUrl));
		}
		#endregion

		#region MONOBEHAVIOUR_PHOTON_EVENT_CALLBACK

		void uLink_OnPeerConnected(NetworkPeer peer)
		{ 
			Debug.Log("uLink_OnPeerConnected...{0}\n{1}", peer, peer.endpoint); 

			// Only a link to the load balancer triggers the announcement. Links to other lobbies
			// send nothing here.
			if (IsEquals(peer.endpoint as IPEndPoint, _loadBalancer))
			{
				Hashtable serverInfo = new Hashtable();
				serverInfo.Add("maxplayers", ServerSetting.MaxPlayers);
				serverInfo.Add("ip", ServerSetting.GetExternalIp());
				// This is the uLobby port, not the P2P port. The receiver gets the JSON through
				// OnServerAdded, and ServerRegistryManager decodes it and hands it to Init.
				serverInfo.Add("port", ServerSetting.uLobbyPort);

				SendRPC_ServerAdded(peer, JSON.JsonEncode(serverInfo, false));
			}
		}
		
		void uLink_OnPeerDisconnected(NetworkPeer peer)
		{ 
			Debug.Log("uLink_OnPeerDisconnected...{0}\n{1}", peer, peer.endpoint); 

			// Only the load balancer turns a dropped peer into a removal event. Lobbies ignore
			// disconnects.
			if (_isLoadBalancer && OnServerRemoved != null)
				OnServerRemoved(peer.endpoint as IPEndPoint);
		}

		void uLink_OnPeerInitialized()
		{
			Debug.Log("uLink_OnPeerInitialized on port {0}", this.uLinkNetworkP2P().listenPort);
		}

		#endregion
		
		#region MONOBEHAVIOUR_PHOTON_RPC_CALLS

		///////////////////////////
		// SendRPCs

		public void SendRPC_ServerAdded(NetworkPeer peer, string arg1)
		{
			// The RPC name string must match an [RPC] method name below on the receiving side.
			this.uLinkNetworkP2P().RPC("ServerAdded", peer, arg1);
		}

		public void SendRPC_ServerDataUpdated(NetworkPeer peer, string arg1)
		{
			this.uLinkNetworkP2P().RPC("ServerDataUpdated", peer, arg1);
		}

		public void SendRPC_ServerRemoved(NetworkPeer peer)
		{
			this.uLinkNetworkP2P().RPC("ServerRemoved", peer);
		}

		public void SendRPC_ServerAdded(IEnumerable<NetworkPeer> peers, string arg1)
		{
			this.uLinkNetworkP2P().RPC("ServerAdded", peers, arg1);
		}
		
		public void SendRPC_ServerDataUpdated(IEnumerable<NetworkPeer> peers, string arg1)
		{
			this.uLinkNetworkP2P().RPC("ServerDataUpdated", peers, arg1);
		}
		
		public void SendRPC_ServerRemoved(IEnumerable<NetworkPeer> peers)
		{
			this.uLinkNetworkP2P().RPC("ServerRemoved", peers);
		}

		///////////////////////////
		// OnRPCs
		
		[RPC]
		private void ServerAdded(string jsonString, NetworkP2PMessageInfo peerInfo)
		{ 
			// The sender's endpoint is the only identity of the server. The JSON is passed on
			// undecoded.
			if (OnServerAdded != null)
				OnServerAdded(peerInfo.sender.endpoint as IPEndPoint, jsonString);
		}
		
		[RPC]
		private void ServerDataUpdated(string jsonString, NetworkP2PMessageInfo peerInfo)
		{ 
			if (OnServerDataUpdated != null)
				OnServerDataUpdated(peerInfo.sender.endpoint as IPEndPoint, jsonString);
		}
		
		[RPC]
		private void ServerRemoved(NetworkP2PMessageInfo peerInfo)
		{ 
			// No payload is sent, so the sender endpoint alone says which server to remove.
			if (OnServerRemoved != null)
				OnServerRemoved(peerInfo.sender.endpoint as IPEndPoint);
		}

		#endregion
		
		/// <summary>
		/// Downloads the network description, retries on error, reads the balancer and lobby
		/// entries, then dials out unless this is the balancer.
		/// </summary>
		private IEnumerator Co_GetServiceJson(string url)
		{
			Debug.Log("MultiLobby.Co_GetServiceJson\n{0}", url);
			
			using (WWW www = new WWW(url))
			{
				yield return www;
				
				bool is_failed = false;
				if (string.IsNullOrEmpty(www.error) == false)
				{
					is_failed = true;
					Debug.LogError("WWW ERROR:{0}\n{1}", www.error, url);
				}
				else
					Debug.Log(www.text);
				
				if (is_failed)
				{
					// Starts a fresh request at once with no delay, so every failure causes
					// another download.
					StartCoroutine(Co_GetServiceJson(url));
					yield break;
				}
				
				
				// Only two top-level keys are read: a single "host:port" string for the balancer
				// and an array of "host:port" strings for lobbies. Other keys are skipped.
				var hash = JSON.JsonDecode(www.text) as Hashtable;
				foreach (string k in hash.Keys)
				{
					switch (k)
					{
					case "MCDF_LB_P2P":
						var address = hash[k] as string;
						// The part before the colon must be an IP literal, since IPAddress.Parse
						// does not resolve host names.
						var hostPort = address.Split(':');
						var host = hostPort[0];
						int port;
						if (string.IsNullOrEmpty(host) == false && int.TryParse(hostPort[1], out port))
							_loadBalancer = new IPEndPoint(IPAddress.Parse(host), port);
						break;
						
					case "MCDF_LOBBY_P2P_LIST":
						// The list is rebuilt on each successful fetch. Contains compares
						// IPEndPoint values by address and port, so repeated entries are kept
						// once.
						_lobbyList.Clear();
						
						var addressList = hash[k] as ArrayList;
						foreach (string a in addressList)
						{
							hostPort = a.Split(':');
							host = hostPort[0];
							if (string.IsNullOrEmpty(host) == false && int.TryParse(hostPort[1], out port))
							{
								var ip = new IPEndPoint(IPAddress.Parse(host), port);
								if (_lobbyList.Contains(ip) == false)
									_lobbyList.Add(ip);
							}
						}
						break;
					}
				}
				
				if (_isLoadBalancer == false)
				{
					// Either source is enough to go on. With neither, the process logs and quits.
					if (_loadBalancer != null || _lobbyList.Count > 0)
						ConnectToP2P();
					else
					{
						Debug.LogError("LBHost is null or 'lobbyHostList.Count' is zero");
						Application.Quit();
					}
				}
			}
		}
		
		/// <summary>
		/// Finds this process in the lobby ring, then dials the balancer and the next few lobbies
		/// clockwise. This gives every pair of lobbies exactly one link.
		/// </summary>
		private void ConnectToP2P()
		{
			var count = _lobbyList.Count;
			var ip = ServerSetting.GetExternalIp();

			int center = -1;
			for (int i = 0; i < count; i++)
			{
				// Matches on the external IP text plus the P2P port. If GetExternalIp returns
				// null, nothing matches and the process quits.
				if (_lobbyList[i].Address.ToString() == ip && _lobbyList[i].Port == ServerSetting.P2PPort)
				{
					center = i;
					break;
				}
			}
			
			if (center < 0)
			{
				Debug.LogError("Not found ip. {0}", ip);
				Application.Quit();
				return;
			}
			
			// Example: 5 lobbies gives 2 links each. With 4 lobbies, the first half dials 2 and the
			// second half dials 1.
			var connectToMinLobbyServerCount = ((count % 2 == 0) ? ((center < count / 2) ? count / 2 : count / 2 - 1) : (count - 1) / 2);
			
			// The balancer is dialed first when known. A lobby-only list still works without one.
			if (_loadBalancer != null)
				CreateConnection(_loadBalancer);
			
			for (int i = 0; i < connectToMinLobbyServerCount; i++)
			{
				// Wraps around the ring. With 4 lobbies, lobby 0 dials 1 and 2, lobby 1 dials 2
				// and 3, lobby 2 dials 3, and lobby 3 dials 0. That covers all six pairs once.
				int index = ((center + 1 + i) % count);
				
				CreateConnection(_lobbyList[index]);
			}
		}
		
		/// <summary>
		/// Each target gets its own uLinkP2PConnector on this GameObject, set up with the address
		/// text, port and shared password.
		/// </summary>
		private uLinkP2PConnector CreateConnection(IPEndPoint ip)
		{
			Debug.Log("Connect P2P...{0}:{1}", ip.Address, ip.Port);
			
			var cn = gameObject.AddComponent<uLinkP2PConnector>();
			cn.host = ip.Address.ToString();
			cn.port = ip.Port;
			cn.incomingPassword = _kP2P_PASSWORD;
			return cn;
		}
		
		/// <summary>
		/// Compares by address string and port, not by reference. A null on either side never
		/// matches.
		/// </summary>
		private bool IsEquals(IPEndPoint ip1, IPEndPoint ip2)
		{
			if (ip1 == null || ip2 == null)
				return false;
			
			return ip1.Address.ToString() == ip2.Address.ToString() && ip1.Port == ip2.Port;
		}
	}
}

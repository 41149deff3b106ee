/*
 * Keeps a registry of known servers keyed by "address:port", fed by P2PController's static events
 * and by uLobby's ServerRegistry events. It subscribes to both in Awake and unsubscribes in
 * OnDestroy. Added entries become chat or multi records according to the serialized _type and are
 * filled from decoded JSON. Updates touch only existing entries, and removals delete by key.
 * Selectors pick a server with spare capacity, and a text summary is built every five minutes or
 * when the HTTP server asks for one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;

using UnityEngine;

namespace LANDERA.Multi
{
	public class ServerRegistryManager : MonoBehaviour
	{
		/// <summary>
		/// 300 seconds between summary prints.
		/// </summary>
		private const float _kSERVER_REG_UPDATE_TICK = 5 * 60.0f;

		private static ServerRegistryManager _inst;

		[SerializeField] private ServerRegistryType _type;

		private float _printTimer = 0.0f;

		private Dictionary<string, ServerRegistryInfo> _keyServerInfoPair = new Dictionary<string, ServerRegistryInfo>();

		protected ServerRegistryManager() { }
		
		public static ServerRegistryManager Inst
		{
			get
			{
				if (_inst != null)
					return _inst;
				
				GameObject obj = new GameObject("ServerRegistryManager");
				_inst = obj.AddComponent<ServerRegistryManager>();
				
				return _inst;
			}
		}

		public ServerRegistryType Type { get { return _type; } }
		public Dictionary<string, ServerRegistryInfo> KeyServerInfoPair { get { return _keyServerInfoPair; } private set { _keyServerInfoPair = value; } }

		/// <summary>
		/// Copies the keys into an array, then scans from a random start with wraparound. Returns
		/// the first entry under full capacity, or null if the map is empty or every server is
		/// full. With 3 keys and start 2, it visits 2, 0, 1.
		/// </summary>
		public ServerRegistryInfo GetAnyServerInfo()
		{
			if (KeyServerInfoPair.Keys.Count == 0)
				return null;

			var keys = new string[KeyServerInfoPair.Keys.Count];
			KeyServerInfoPair.Keys.CopyTo(keys, 0);

			var count = keys.Length;
			var start = GetRandom(0, count - 1);

			for (int i = 0; i < count; i++)
			{
				var key = keys[(i + start) % count];
				var serverInfo = KeyServerInfoPair[key];
				if (serverInfo.ConnectionRatio < 1.0f)
					return serverInfo;
			}

			return null;
		}

		/// <summary>
		/// Full scan; a strictly lower ratio wins, so ties keep the earlier key. minRatio starts
		/// far above any real ratio, and full servers are skipped.
		/// </summary>
		public ServerRegistryInfo GetLeastServerInfo()
		{
			if (KeyServerInfoPair.Keys.Count == 0)
				return null;

			var keys = new string[KeyServerInfoPair.Keys.Count];
			KeyServerInfoPair.Keys.CopyTo(keys, 0);
			
			ServerRegistryInfo serverInfo = null;
			float minRatio = int.MaxValue;
			int count = keys.Length;
			for (int i = 0; i < count; i++)
			{
				var key = keys[i];
				var info = KeyServerInfoPair[key];
				var ratio = info.ConnectionRatio;
				if (ratio < 1.0f && ratio < minRatio)
				{
					minRatio = ratio;
					serverInfo = info;
				}
			}
			
			return serverInfo;
		}

		/// <summary>
		/// Scans from a random start. The first non-full server with an odd user count is returned
		/// at once. Otherwise the lowest-ratio non-full server wins. With 5/10 and 2/10, the 5/10
		/// server is returned.
		/// </summary>
		public ServerRegistryInfo GetProperServerInfo()
		{
			if (KeyServerInfoPair.Keys.Count == 0)
				return null;
			
			var keys = new string[KeyServerInfoPair.Keys.Count];
			KeyServerInfoPair.Keys.CopyTo(keys, 0);
			
			ServerRegistryInfo serverInfo = null;
			float minRatio = int.MaxValue;
			
			int count = keys.Length;
			int start = GetRandom(0, count - 1);
			for (int i = 0; i < count; i++)
			{
				var key = keys[(i + start) % count];
				var info = KeyServerInfoPair[key];
				var ratio = info.ConnectionRatio;

				if (ratio < 1.0f)
				{
					if (info.NumOfUsers % 2 == 1)
					{
						return info;
					}
					else if (ratio < minRatio)
					{
						minRatio = ratio;
						serverInfo = info;
					}
				}
			}
			
			return serverInfo;
		}

		/// <summary>
		/// Returns the first record, in key order, whose Contains accepts the hash.
		/// </summary>
		public ServerRegistryInfo FindMatchedServer(Hashtable jsonHash)
		{
			if (KeyServerInfoPair.Keys.Count == 0)
				return null;

			var keys = new string[KeyServerInfoPair.Keys.Count];
			KeyServerInfoPair.Keys.CopyTo(keys, 0);

			var count = keys.Length;
			for (int i = 0; i < count; i++)
			{
				var key = keys[i];
				var info = KeyServerInfoPair[key];
				if (info.Contains(jsonHash))
					return info;
			}

			return null;
		}

		/// <summary>
		/// Seeds a new generator from Environment.TickCount on every call. The +1 makes `to`
		/// inclusive, so the result lies in [from, to].
		/// </summary>
		private int GetRandom(int from, int to)
		{
			var random = new System.Random(Environment.TickCount);
			return random.Next(from, to + 1);
		}

		/// <summary>
		/// Returns null for any type other than Chat and Multi.
		/// </summary>
		private ServerRegistryInfo GetNewServerRegistryInfo()
		{
			switch (_type)
			{
			case ServerRegistryType.Chat:
				return new ChatServerRegistryInfo();
				
			case ServerRegistryType.Multi:
				return new MultiServerRegistryInfo();
			}
			
			return null;
		}

		/// <summary>
		/// Both event sources build their keys through this one format.
		/// </summary>
		private string GetKey(IPEndPoint endPoint)
		{
			return string.Format("{0}:{1}", endPoint.Address, endPoint.Port);
		}

		private void OnServerAdded(IPEndPoint endPoint, string data)
		{
			ServerRegistryInfo info = GetNewServerRegistryInfo();
			info.Init(Procurios.Public.JSON.JsonDecode(data) as Hashtable);
			// The indexer replaces an existing entry, so a repeated add re-initializes that server
			// instead of throwing.
			KeyServerInfoPair[GetKey(endPoint)] = info;
		}

		private void OnServerDataUpdated(IPEndPoint endPoint, string data)
		{
			ServerRegistryInfo info;
			// Updates for keys not yet added are ignored.
			if (KeyServerInfoPair.TryGetValue(GetKey(endPoint), out info))
				info.Update(Procurios.Public.JSON.JsonDecode(data) as Hashtable);
		}

		private void OnServerRemoved(IPEndPoint endPoint)
		{
			// Removing a missing key does nothing.
			KeyServerInfoPair.Remove(GetKey(endPoint));
		}

		// The servers registered with the uLobby lobby this process is joined to, keyed by their peer's address.
		private void OnLobbyServerAdded(uLobby.ServerRegistry.Entry server)
		{
			OnServerAdded(server.peer.endpoint as IPEndPoint, server.data);
		}

		private void OnLobbyServerUpdated(uLobby.ServerRegistry.Entry server)
		{
			OnServerDataUpdated(server.peer.endpoint as IPEndPoint, server.data);
		}

		private void OnLobbyServerRemoved(uLobby.ServerRegistry.Entry server)
		{
			OnServerRemoved(server.peer.endpoint as IPEndPoint);
		}

		#region MonoBehaviour_Methodss
		
		private void Awake()
		{
			// Only the newest manager survives: an earlier one's whole GameObject is destroyed.
			if (_inst != null)
				Destroy(_inst.gameObject);

			_inst = this;

			// Assignment replaces any earlier handler, so HTTP responses come only from this
			// summary.
			HttpServer.OnResponse = GetServerRegistryInfo;

			P2PController.OnServerAdded += OnServerAdded;
			P2PController.OnServerDataUpdated += OnServerDataUpdated;
			P2PController.OnServerRemoved += OnServerRemoved;
			uLobby.ServerRegistry.OnServerAdded += OnLobbyServerAdded;
			uLobby.ServerRegistry.OnServerUpdated += OnLobbyServerUpdated;
			uLobby.ServerRegistry.OnServerRemoved += OnLobbyServerRemoved;
		}

		/// <summary>
		/// The events are static, so without this they would keep calling a destroyed component.
		/// </summary>
		private void OnDestroy()
		{
			P2PController.OnServerAdded -= OnServerAdded;
			P2PController.OnServerDataUpdated -= OnServerDataUpdated;
			P2PController.OnServerRemoved -= OnServerRemoved;
			uLobby.ServerRegistry.OnServerAdded -= OnLobbyServerAdded;
			uLobby.ServerRegistry.OnServerUpdated -= OnLobbyServerUpdated;
			uLobby.ServerRegistry.OnServerRemoved -= OnLobbyServerRemoved;
		}
		
		private void Update()
		{
			_printTimer += Time.deltaTime;
			// GetServerRegistryInfo also zeroes the timer, so an HTTP request pushes back the next
			// print.
			if (_printTimer > _kSERVER_REG_UPDATE_TICK)
			{
				_printTimer = 0.0f;
				PrintAllServerRegistry();
			}
		}

		#endregion
				
		private void PrintAllServerRegistry()
		{
			UnityEngine.Debug.Log(GetServerRegistryInfo());
		}

		/// <summary>
		/// Walks uLobby's current servers, not the P2P-only entries. It totals users and capacity,
		/// then appends each record's text. Every uLobby server must already have a registry entry,
		/// or the indexer throws.
		/// </summary>
		private string GetServerRegistryInfo()
		{
			StringBuilder sb = new StringBuilder();
			var servers = uLobby.ServerRegistry.GetServers();

			_printTimer = 0.0f;

			sb.Append(Debug.GetUtcNow());
			sb.Append("** Summary **\n");
			int maxUserCount = 0;
			int userCount    = 0;
			List<float> ratios =  new List<float>();
			foreach (var server in servers)
			{
				var key = GetKey(server.peer.endpoint as IPEndPoint);
				userCount += KeyServerInfoPair[key].NumOfUsers;
				maxUserCount += KeyServerInfoPair[key].MaxUsers;
				// Truncates to whole percent. For example, 0.256 becomes 256, then 25.
				ratios.Add((int)(KeyServerInfoPair[key].ConnectionRatio * 1000.0f) / 10);
			}
			sb.Append(string.Format("* - Connections : {0}\n", userCount));
			sb.Append(string.Format("* - Max : {0}\n**********************************\n", maxUserCount));

			sb.Append("** Details **\n");
			int count = 1;
			foreach (var server in servers)
			{
				var key = GetKey(server.peer.endpoint as IPEndPoint);
				sb.Append(string.Format("* {0}th Server...\n{1}", count++, KeyServerInfoPair[key]));
			}
			sb.Append("**********************************\n");

			UnityEngine.Debug.Log("****");
			UnityEngine.Debug.Log(sb.ToString());
			UnityEngine.Debug.Log(sb.ToString());
			
			return sb.ToString();
		}
	}
}

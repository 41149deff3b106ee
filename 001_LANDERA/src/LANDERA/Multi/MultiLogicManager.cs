/*
 * Coordinates this game server's side of matchmaking. At start it wires the session and matchmaker
 * callbacks, loads the config and downloads a service JSON that names a load balancer, then
 * connects to that balancer as a lobby app server. Once connected it registers its capacity and
 * address. It then reports the player count every three minutes, and reports the waiting private
 * games whenever that set changes. Each connecting player must pass approval, becomes a UserInfo
 * and is handed to the matchmaker. A matched pair gets a new session with networked objects, and
 * disconnects notify the opponent and release sessions and network objects.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using LANDERA;
using LANDERA.Multi;
using uLink;
using uLobby;
using UnityEngine;
using Procurios.Public;
using Network = uLink.Network;
using NetworkView = uLink.NetworkView;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkConnectionError = uLink.NetworkConnectionError;
using RPCMode = uLink.RPCMode;
using MonoBehaviour = UnityEngine.MonoBehaviour;

namespace LANDERA.Multi
{
public class MultiLogicManager : MonoBehaviour
{
#region # Declares & Ticks

	/// <summary>
	/// Seconds (180) between periodic registry pushes in Update; setting _timer to zero elsewhere
	/// postpones the next push by a full interval.
	/// </summary>
	private const float _kSERVER_REG_UPDATE_TICK = 60f * 3;
	/// <summary>
	/// These keys are shared by approval, which writes them into local data, and
	/// uLink_OnPlayerConnected, which reads them back, so both must use the same names.
	/// </summary>
	private const string _kID = "id";
	private const string _kGAME_TYPE = "gameType";
	private const string _kGAME_NUMBER = "gameNumber";
	private const string _kROOM_NUMBER = "roomNumber";

	/// <summary>
	/// Passed as the proxy and server prefabs to Network.Instantiate in OnSucceedMatch, one
	/// instantiation per matched pair.
	/// </summary>
	[SerializeField]
	private NetworkView _proxyPrefab;
	[SerializeField]
	private NetworkView _serverPrefab;

	/// <summary>
	/// Given to SessionManager.Init as the session size, though OnSucceedMatch only ever places two
	/// players.
	/// </summary>
	[SerializeField]
	private int _numberOfPlayersPerSession = 2;

	/// <summary>
	/// Incremented before any validation in uLink_OnPlayerConnected and decremented at the start of
	/// uLink_OnPlayerDisconnected; sent as "numofplayers".
	/// </summary>
	private int _numOfPlayers;
	private float _timer;
	/// <summary>
	/// Set only from the service JSON; while null, CompleteGetServiceJson does nothing.
	/// </summary>
	private IPEndPoint _loadBalancer;
	private string _serverId;//Format( "<Server IP:Port>")

	/// <summary>
	/// Registry keys built by MultiServerRegistryInfo.GetKey for private games that have a player
	/// waiting here; sent as "waitgames", which MultiServerRegistryInfo.Contains tests on the
	/// registry side.
	/// </summary>
	private HashSet<string> _waitingPrivateGameSet = new HashSet<string>();

#endregion

	void Awake()
	{
		UnityEngine.Debug.Log(string.Format("****************** Version({0})", "1.0.1"));
	}

	void Start()
	{
		// All handlers are attached before Co_GetServiceJson can start the lobby connection, so
		// the first OnConnected is not missed.
		SessionManager.Inst.Init(_numberOfPlayersPerSession, ServerSetting.MaxPlayers);
		SessionManager.Inst.OnSessionCreated = OnSessionCreated;
		SessionManager.Inst.OnSessionDestroyed = OnSessionDestroyed;
		MatchMaker.Inst.OnSucceed = OnSucceedMatch;
		MatchMaker.Inst.OnFailed = OnFailedMatch;
		Lobby.OnConnected += OnConnected;
		Lobby.OnDisconnected += OnDisconnected;

		Config.LoadSetting();//Lobbyサーバの乗っ取りを考慮して最後に読む
		// With no URL no load balancer connection is tried, and every registry call stays a no-op
		// because CanUpdateServerRegistry needs a connected lobby.
		if ( !string.IsNullOrEmpty(ServerSetting.NetInfoUrl))
		{
			StartCoroutine( Co_GetServiceJson(ServerSetting.NetInfoUrl));
		}
	}

	void Update()
	{
		// At 60 frames per second this fires about every 10800 frames; periodic pushes carry only
		// numofplayers.
		_timer += Time.deltaTime;
		if (_timer > _kSERVER_REG_UPDATE_TICK)
		{
			_timer = 0;
			Hashtable table = new Hashtable();
			table.Add("numofplayers", _numOfPlayers);
			UpdateServerRegistry(JSON.JsonEncode(table, false));
		}
	}

	#region # Server To HQ

	void OnConnected()
	{
		// Registration payload: capacity, external IP and uLink port encoded as one JSON object.
		Hashtable table = new Hashtable();
		table.Add("maxplayers", ServerSetting.MaxPlayers);
		table.Add("ip", ServerSetting.GetExternalIp());
		table.Add("port", ServerSetting.uLinkPort);
		string param = JSON.JsonEncode(table, false);

		UnityEngine.Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManaver.OnConnected\n" + param);
		AddServerRegistry(param);
	}

	void OnDisconnected()
	{
		UnityEngine.Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManaver.OnDisconnected");
		// Retries the stored load balancer, once per frame until ConnectAsServer reports NoError.
		CompleteGetServiceJson();
	}

	#endregion

#region # RPC

	private void uLink_OnPlayerApproval(NetworkPlayerApproval approval)
	{
		if (approval.loginData == null)
		{
			Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.OnPlayerApproval : Invalid player. loginData is null");
			approval.Deny((NetworkConnectionError)130);
			return;
		}

		string id;
		int gameType, gameNumber, roomNumber;
		// The reads must succeed in the order string, int, int, int, so the client has to write
		// its login data in exactly that order.
		if (approval.loginData.TryRead(out id) &&
			approval.loginData.TryRead(out gameType) &&
			approval.loginData.TryRead(out gameNumber) &&
			approval.loginData.TryRead(out roomNumber) &&
			IsValidId(id))
		{
			Hashtable table = new Hashtable();
			table[_kID] = id;
			table[_kGAME_TYPE] = gameType;
			table[_kGAME_NUMBER] = gameNumber;
			table[_kROOM_NUMBER] = roomNumber;
			// The Hashtable kept as local data is what uLink_OnPlayerConnected turns into a
			// UserInfo.
			approval.localData = table;
			approval.Approve();
		}
		else
		{
			Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.OnPlayerApproval : Invalid loginData.");
			approval.Deny((NetworkConnectionError)130);
		}
	}

	private void uLink_OnPlayerConnected(NetworkPlayer player)
	{
		// Counted before validation, so a player closed further down was still counted here.
		_numOfPlayers++;

		if (player.localData == null)
		{
			Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.OnPlayerConnected : Invalid player. loginData is null");
			Network.CloseConnection(player, true);
			return;
		}

		Hashtable table = player.localData as Hashtable;
		if (table.ContainsKey(_kID) && table.ContainsKey(_kGAME_TYPE) && table.ContainsKey(_kGAME_NUMBER) && table.ContainsKey(_kROOM_NUMBER))
		{
			string id = table[_kID] as string;
			int gameType = (int)table[_kGAME_TYPE];
			int gameNumber = (int)table[_kGAME_NUMBER];
			int roomNumber = (int)table[_kROOM_NUMBER];

			if (!IsValidId(id))
			{
				Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.uLink_OnPlayerDisconnected : Invalid player data format");
				Network.CloseConnection(player, true);
				return;
			}

			var userInfo = new UserInfo(player, id, (EMULTI_GAMETYPE)gameType, gameNumber, roomNumber);
			Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.OnPlayerConnected.Player ({0})\n{1}", userInfo.Id, userInfo);

			// The Hashtable is replaced by the UserInfo; uLink_OnPlayerDisconnected expects a
			// UserInfo and logs an error otherwise.
			player.SetLocalData(userInfo);

			if (userInfo.GameType.IsPrivate())
			{
				string key = MultiServerRegistryInfo.GetKey(userInfo.GameType, userInfo.GameNumber, userInfo.RoomNumber);
				// Only the first player with a given key adds it and pushes at once; a later
				// player with the same key sends nothing.
				if (!_waitingPrivateGameSet.Contains(key))
				{
					_timer = 0;
					_waitingPrivateGameSet.Add(key);
					ArrayList waitGames = new ArrayList(_waitingPrivateGameSet.ToList());
					Hashtable hash = new Hashtable();
					hash.Add("waitgames", waitGames);
					hash.Add("numofplayers", _numOfPlayers);
					UpdateServerRegistry(JSON.JsonEncode(hash, false));
				}
			}
			// Every valid player, private or not, enters matchmaking; a pairing comes back through
			// OnSucceedMatch.
			MatchMaker.Inst.Find(userInfo);
		}
		else
		{
			Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.uLink_OnPlayerDisconnected : Invalid player data format");
			Network.CloseConnection(player, true);
		}
	}

	private void uLink_OnPlayerDisconnected(NetworkPlayer player)
	{
		_numOfPlayers--;

		object objUserInfo = player.GetLocalData();
		if (objUserInfo == null)
		{
			Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.uLink_OnPlayerDisconnected : Invalid player. local data is null.");
		}
		else
		{
			SessionInfo session;
			RPCServer rpc;
			// The leave RPC goes out only when the player was in a session that still has an RPC
			// object.
			if (SessionManager.Inst.TryFindPlayerSession(player, out session) &&
				RPCServer.TryGetRPC(session.ID, out rpc))
			{
				rpc.SendRPC(RPCMessage.Build("RPC_Leave_Opponent"), RPCMode.Others);
			}

			UserInfo userInfo = objUserInfo as UserInfo;
			if (userInfo != null)
			{
				// Removes the player from matchmaking in case they were still waiting for a match.
				MatchMaker.Inst.Stop(userInfo);
				Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.uLink_OnPlayerDisconnected.Player ({0}) left\n{1}", userInfo.Id, userInfo);

				if (userInfo.GameType.IsPrivate())
				{
					string key = MultiServerRegistryInfo.GetKey(userInfo.GameType, userInfo.GameNumber, userInfo.RoomNumber);
					// Mirrors the connect path: the key is dropped and the shrunken set is pushed
					// at once, with the periodic timer restarted.
					if (_waitingPrivateGameSet.Contains(key))
					{
						_timer = 0;//直ぐ更新
						_waitingPrivateGameSet.Remove(key);
						Hashtable hash = new Hashtable();
						ArrayList waitGames = new ArrayList(_waitingPrivateGameSet.ToList());
						hash.Add("waitgames", waitGames);
						hash.Add("numofplayers", _numOfPlayers);
						UpdateServerRegistry(JSON.JsonEncode(hash, false));
					}
				}
			}
			else
			{
				Debug.LogError(Debug.GetUtcNow() + ServerId + "MultiLogicManager.uLink_OnPlayerDisconnected : Invalid Player Local Data");
			}
		}

		// Runs for every disconnect, even without local data, so session membership, owned
		// objects, buffered RPCs and instantiations are released.
		SessionManager.Inst.RemovePlayer(player);
		Network.DestroyPlayerObjects(player);
		Network.RemoveRPCs(player);
		Network.RemoveInstantiates(player);
	}

#endregion
#region # Callback

	private void OnSessionCreated(SessionInfo session)
	{
	}

	private void OnSessionDestroyed(SessionInfo session)
	{
	}

	private void OnSucceedMatch(UserInfo a, UserInfo b)
	{
		Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.OnSucceedMatch : {0}, {1}\n{2}\n{3}", a.Id, b.Id, a, b);

		// The waiting key comes from a alone; once matched, the private game no longer waits, so
		// it is removed and pushed immediately.
		if (a.GameType.IsPrivate())
		{
			string key = MultiServerRegistryInfo.GetKey(a.GameType, a.GameNumber, a.RoomNumber);
			if (_waitingPrivateGameSet.Contains(key))
			{
				_timer = 0;//直ぐ更新
				_waitingPrivateGameSet.Remove(key);
				Hashtable hash = new Hashtable();
				ArrayList waitGames = new ArrayList(_waitingPrivateGameSet.ToList());
				hash.Add("waitgames", waitGames);
				hash.Add("numofplayers", _numOfPlayers);
				UpdateServerRegistry(JSON.JsonEncode(hash, false));
			}
		}

		SessionInfo session;
		// a opens a new session and b joins it by ID; session.ID is passed as the network group
		// and, along with both ids, as initial data.
		if (SessionManager.Inst.TryAddPlayerToNewSession(a.Player, out session))
		{
			if (SessionManager.Inst.TryAddPlayerToSession(b.Player, session.ID, out session))
			{
				Network.Instantiate(_proxyPrefab, _serverPrefab, Vector3.zero, Quaternion.identity, session.ID, session.ID, a.Id, b.Id);
			}
			else
			{
				// If b cannot join, or below if no session can be allocated, both connections are
				// closed so neither player is left in a partial session.
				Debug.LogError(Debug.GetUtcNow() + ServerId + "Cannot add player to seesion : {0}, {1}", a.Id, b.Id);
				Network.CloseConnection(a.Player, true);
				Network.CloseConnection(b.Player, true);
			}
		}
		else
		{
			Debug.LogError(Debug.GetUtcNow() + ServerId + "Connot allocate new session : {0}, {1}", a.Id, b.Id);
			Network.CloseConnection(a.Player, true);
			Network.CloseConnection(b.Player, true);
		}
	}


	private void OnFailedMatch(UserInfo ui)
	{
	}
#endregion

	private bool IsValidId(string id)
	{
		// Only null or empty ids are rejected; any other string passes.
		if (string.IsNullOrEmpty(id))
		{
			Debug.LogWarning(Debug.GetUtcNow() + ServerId + "Player id is empty!");
			return false;
		}
		return true;
	}

	// serverId : <Server IP:Port>
	private string ServerId
	{
		get
		{
			// Built once and cached; the trailing newline makes the text appended after it in each
			// log line start on its own line.
			if (string.IsNullOrEmpty(_serverId))
			{
				_serverId = string.Format("<{0}:{1}>\n", ServerSetting.GetExternalIp(), ServerSetting.uLinkPort);
			}
			return _serverId;
		}
	}

	private void AddServerRegistry(string param)
	{
		// Dropped without notice unless CanUpdateServerRegistry holds, so pushes before the lobby
		// connects are lost rather than queued.
		if (CanUpdateServerRegistry())
		{
			Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.AddServerRegistry\n{0}", param);
			ServerRegistry.AddServer(ServerSetting.uLobbyPort, param);
		}
	}

	private void UpdateServerRegistry(string param)
	{
		if (CanUpdateServerRegistry())
		{
			Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.UpdateServerRegistry\n{0}", param);
			ServerRegistry.UpdateServerData(param);
		}
	}

	private void RemoveServerRegistry()
	{
		if (CanUpdateServerRegistry())
		{
			ServerRegistry.RemoveServer();
		}
	}

	/// <summary>
	/// True only while this process is a lobby app server and its connection is up.
	/// </summary>
	private bool CanUpdateServerRegistry()
	{
		// SERVERの状態に関わるもの
		return
			Lobby.peerType == LobbyPeerType.AppServer &&
			Lobby.connectionStatus == LobbyConnectionStatus.Connected;
	}

	private IEnumerator Co_GetServiceJson(string url)
	{
		UnityEngine.Debug.Log(string.Format(Debug.GetUtcNow() + ServerId + "MultiLogicManager.Co_GetServiceJson\n{0}", url));
		using (WWW www = new WWW(url))
		{
			// On a download error a fresh copy of this coroutine is started at once and this one
			// ends, so retries repeat with no delay until the download succeeds.
			yield return www;

			bool is_failed = false;
			if (!string.IsNullOrEmpty(www.error))
			{
				is_failed = true;
				UnityEngine.Debug.LogError(string.Format(Debug.GetUtcNow() + ServerId + "WWW ERROR:{0}\n{1}", www.error, url));
			}
			else
			{
				UnityEngine.Debug.Log(Debug.GetUtcNow() + ServerId + www.text);
			}

			if(is_failed)
			{
				StartCoroutine( Co_GetServiceJson(url));
			}
			else
			{
				Hashtable hash = JSON.JsonDecode(www.text) as Hashtable;
				foreach (string k in hash.Keys)
				{
					switch (k)
					{
						case "MCDF_MLB":
							{
								string param = (hash[k] as string);
								string[] hostPort = param.Split (':');
								string host = hostPort [0];
								int port;
								if (string.IsNullOrEmpty (host) == false && hostPort.Length > 1 && int.TryParse (hostPort [1], out port)) {
									_loadBalancer = new IPEndPoint (IPAddress.Parse (host), port);
								}
							}
							break;
					}
				}

				// Without a valid endpoint nothing further happens, and no new download is
				// attempted.
				if (_loadBalancer == null)
				{
					UnityEngine.Debug.LogError(Debug.GetUtcNow() + ServerId + "Check LoadBalancer param.");
				}
				else
				{
					CompleteGetServiceJson();
				}
			}
		}
	}

	private void CompleteGetServiceJson()
	{
		UnityEngine.Debug.Log(Debug.GetUtcNow() + ServerId + "MultiLogicManager.CompleteGetServiceJson...");
		if (_loadBalancer != null)
		{
			bool isConnected = TryConnectToLB(_loadBalancer);
			if (isConnected == false)
			{
				// Reschedules itself for the next frame, so attempts continue until one succeeds.
				MuInterval.NextFrameOnceUnique(CompleteGetServiceJson, true);
			}
		}
	}

	private bool TryConnectToLB(IPEndPoint endPoint)
	{
		LobbyConnectionError ret = Lobby.ConnectAsServer(endPoint);
		UnityEngine.Debug.Log(string.Format(Debug.GetUtcNow() + ServerId + "MultiLogicManager.TryConnectToLB({0}){1}:{2}", ret, endPoint.Address, endPoint.Port));
		// Any result other than NoError counts as failure and triggers a retry by the caller.
		return ret == LobbyConnectionError.NoError;
	}

}
}

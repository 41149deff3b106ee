/*
 * Runs the multiplayer interface over uLink in two connection phases, tracked by the private
 * ESTATE machine. A Create call stores the game type, number and room, then connects to the
 * configured address from Config. When the lobby proxy reports a game server host and port, the
 * client disconnects; the State setter sees Disconnected right after ReceivedServerData and
 * reconnects to that server with the same stored values. Reaching ConnectedToMS raises
 * OnConnectedToGameServer, and matching, aborts and incoming RPCs arrive through MatchInfo and
 * RPCProxy events wired in OnEnable and removed in OnDisable. Connection failures raise
 * OnFailedToConnectGameServer, which this class answers itself with an error popup.
 */
using UnityEngine;
using System;
using System.Collections;
using LANDERA.Multi;

/// <summary>
/// Lets OnEnable and OnDisable run in the editor too, so the static event subscriptions are also
/// made outside play mode.
/// </summary>
[ExecuteInEditMode]
public class MCDFMultiManager : MultiInterface
{
    /// <summary>
    /// The Connecting/Connected pairs track first the LB connection and then the MS connection;
    /// ReceivedServerData marks the gap between the two.
    /// </summary>
    private enum ESTATE
    {
        Disconnected,
        ConnectingToLB,
        ConnectedToLB,
        ReceivedServerData,
        ConnectingToMS,
        ConnectedToMS,
        Error
    }

    /// <summary>
    /// Raised from the State setter and the connect paths; being static, they are shared by every
    /// instance.
    /// </summary>
    public static event VoidDelegate OnConnectedToGameServer;
    public static event VoidDelegate OnDisconnecedToGameServer;
    public static event StringDelegate OnFailedToConnectGameServer;

    //----------------------------------------------------
	string _host; 
	/// <summary>
	/// _host and _port hold the address from ResponseServerData; the next three fields keep the
	/// last requested game for the server-data request and the reconnect.
	/// </summary>
	int _port;
    EMULTI_GAMETYPE _gameType;
    int _gameNumber;
    int _roomNumber;
    ESTATE _state = ESTATE.Disconnected;
    private ESTATE State
    {
        get { return _state; }
        // The side effects depend on the new value and, for Disconnected, on the previous one; any
        // other state is only stored.
        set 
        {
            ESTATE before = _state;
            
            _state = value; 

            switch (_state)
            {
                case ESTATE.ConnectedToMS:
                    RoomSetupProgress = 20f;

                    // Progress is set to 20 as soon as the MS connection is up, before listeners
                    // are told.
                    if (OnConnectedToGameServer != null)
                        OnConnectedToGameServer.Invoke();
                    break;

                case ESTATE.Disconnected:
                    // A drop from a live MS connection is reported to listeners. A drop right
                    // after server data arrived is the planned hand-over, so it starts the MS
                    // connection. Any other drop does nothing extra.
                    if (before == ESTATE.ConnectedToMS)
                    {
                        if (OnDisconnecedToGameServer != null)
                            OnDisconnecedToGameServer.Invoke();
                    }
                    else if (before == ESTATE.ReceivedServerData)
                    {
                        ConnectToGameServer(_host, _port, _gameType, _gameNumber, _roomNumber);
                    }
                    break;
            }
        }
    }

    //---------------------------------------------------------
    private void OnEnable()
    {
        // The lobby proxy's instantiation triggers the server-data request, and the proxy's reply
        // feeds ResponseServerData.
        MultiLobbyProxyRPC.OnNetworkInstantiate += RequestServerData;
        MultiLobbyProxyRPC.OnResponseServerData += ResponseServerData;
        // The class listens to its own failure event, so every failure raised below also shows a
        // popup.
        OnFailedToConnectGameServer += OnErrorPopup;

        RPCProxy.OnReceiveRPC += OnReceiveRPC;
        MatchInfo.OnDisconnected += OnAborted;
        MatchInfo.OnMatched += SuccedMatch;
        
    }

    private void OnDisable()
    {
        MultiLobbyProxyRPC.OnNetworkInstantiate -= RequestServerData;
        MultiLobbyProxyRPC.OnResponseServerData -= ResponseServerData;
        OnFailedToConnectGameServer -= OnErrorPopup;

        RPCProxy.OnReceiveRPC -= OnReceiveRPC;
        MatchInfo.OnDisconnected -= OnAborted;
        MatchInfo.OnMatched -= SuccedMatch;
    }

    public override void SendRPC( LANDERA.Multi.RPCMessage msg, bool reliable = false )
    {
        LANDERA.Debug.Log(GetName() + ".SendRPC() Called = " + msg.ToString());
        
        // OthersBuffered sends the call to the other peers and has uLink keep it for peers that
        // connect later.
        if( RPCProxy.Inst != null )
            RPCProxy.Inst.SendRPC(msg, uLink.RPCMode.OthersBuffered);
    }

    public override void CreateRandomGame( int stage = 0 )
    {
        base.CreateRandomGame(stage);
        // Public games pass no room number, so ConnectToLobby uses its default of -1.
        ConnectToLobby(EMULTI_GAMETYPE.RAID_PUBLIC, stage);

    }

    public override void CreatePrivateGame( int roomNumber, int stageNum )
    {
        base.CreatePrivateGame(roomNumber, stageNum);
        ConnectToLobby(EMULTI_GAMETYPE.RAID_PRIVATE, stageNum, roomNumber);
    }

    public override void RestartPrivateGame()
    {
        // Only the base class is updated; no new connection is made here.
        base.RestartPrivateGame();
    }

    public override void CreatePvPGame()
    {
        base.CreatePvPGame();
        ConnectToLobby(EMULTI_GAMETYPE.PVP_PUBLIC, 0);
    }

    public override void CreatePrivatePvPGame( int roomNumber )
    {
        base.CreatePrivatePvPGame(roomNumber);
        ConnectToLobby(EMULTI_GAMETYPE.PVP_PRIVATE, 0, roomNumber);
    }

    public override void CreateTWHonorGame( int poolNum )
    {
        base.CreateTWHonorGame(poolNum);
        ConnectToLobby(EMULTI_GAMETYPE.TW_HONOR, poolNum);
    }

    public override void CreateTWNormalGame( int poolNum )
    {
        base.CreateTWNormalGame(poolNum);
        ConnectToLobby(EMULTI_GAMETYPE.TW_NORMAL, poolNum);
    }

    public override void CreateTWPrivateGame(int roomNumber)
    {
        base.CreateTWNormalGame(roomNumber);
        ConnectToLobby(EMULTI_GAMETYPE.TW_PRIVATE, 0, roomNumber);
    }

    public override void LeaveRoom()
    {
        base.LeaveRoom();
        // The resulting uLink disconnect callback sets State to Disconnected, which raises
        // OnDisconnecedToGameServer if the MS connection was up.
        Disconnect();
    }

    void OnReceiveRPC(string data)
    {
        // RPCs arrive as strings from RPCProxy, the same proxy SendRPC uses.
        RPCMessage rpc = RPCMessage.DeserializeFromString(data);
        Log("MCDFMultiManager.OnReceiveRPC:" + rpc.ToString());
        if (IsValidateMsg(rpc))
        {
            Notify(rpc);
        }
    }

    //-----------------------------------------------
    private void SuccedMatch()
    {
        Log("MCDFMultiManager.OnSuccedMatch");
        // MultiState is PLAYING before Setup runs.
        MultiState = EMULTI_STATE.PLAYING;
        Setup();
    }

    private void FailedMatch()
    {
        Log("MCDFMultiManager.OnFailedMatch");
        // Reached from uLink_OnFailedToConnect on the group and timeout error codes.
        MultiState = EMULTI_STATE.SETUP_FAILED;

        if (RaidUI.Shared != null)
            RaidUI.Shared.HandleFriendReset();

        if (PvPUI.Shared != null)
            PvPUI.Shared.HandleFriendReset();
    }

    private void OnAborted()
    {
        // MatchInfo's disconnect event is acted on only when MatchInfo's own state confirms
        // Disconnected; the match then ends as ABORTED.
        if (MatchInfo.Inst.State == MatchInfo.ESTATE.Disconnected)
        {
            OnPlayerDisconnected();
            MultiState = EMULTI_STATE.ABORTED;
        }
    }
    
    //-----------------------------------------------
    void RequestServerData()
    {
        // Builds the same four fields as the LB connect data, read from the values ConnectToLobby
        // stored.
        Hashtable data = new Hashtable();
        data["gametype"] = _gameType.ToString();
        data["gamenumber"] = _gameNumber;
        data["roomnumber"] = _roomNumber;
        data["nickname"] = PlayerInfo.Shared.NickName;

        MultiLobbyProxyRPC.RequestServerData(Procurios.Public.JSON.JsonEncode(data));
    }

    void ResponseServerData(string host, int port)
    {
        LANDERA.Debug.LogError("ResponseServerData {0}:{1}", host, port);
        _host = host;
        _port = port;
        // State must change before Disconnect. The disconnect callback then finds
        // ReceivedServerData and reconnects using _host and _port, which are set just above.
        State = ESTATE.ReceivedServerData;
        Disconnect();
    }

    bool IsConnectedToGameServer
    {
        get
        {
            // An in-progress connection counts as well, so the connect paths never start a second
            // connection while one is pending.
            return uLink.Network.status == uLink.NetworkStatus.Connecting
                || uLink.Network.status == uLink.NetworkStatus.Connected;
        }
    }
    private void ConnectToLobby(
        EMULTI_GAMETYPE type, int stage, int roomNumber = -1)
    {
        // Without a nickname, nothing is stored or connected and State stays unchanged.
        if (string.IsNullOrEmpty(PlayerInfo.Shared.NickName))
        {
            Log("Can not connect. Check Nickname.");
            return;
        }

        // A connect cannot start while uLink is still disconnecting; the request fails through the
        // event, and so with a popup.
        if (uLink.Network.status == uLink.NetworkStatus.Disconnecting)
        {
            if (OnFailedToConnectGameServer != null)
                OnFailedToConnectGameServer.Invoke("Disconnecting from server");
            State = ESTATE.Error;
            return;
        }

        // Match info is reset before each new request.
        MatchInfo.Inst.Init();

        _gameType = type;
        _gameNumber = stage;
        _roomNumber = roomNumber;
        // If uLink is already connecting or connected, the fields are updated but no connection is
        // made and State is left alone.
        if (false == IsConnectedToGameServer)
        {
            Hashtable data = new Hashtable();
            data["gametype"] = _gameType.ToString();
            data["gamenumber"] = _gameNumber;
            data["roomnumber"] = _roomNumber;
            data["nickname"] = PlayerInfo.Shared.NickName;

            LANDERA.Debug.Log("Try Connection({0}:{1}) [{2}]", Config.McdfUrl, Config.McdfPort, uLink.Network.status);
            // The LB receives the request as one JSON string holding the game type name, the
            // number, the room and the nickname.
            uLink.NetworkConnectionError err
                = uLink.Network.Connect(Config.McdfUrl, Config.McdfPort, "password", Procurios.Public.JSON.JsonEncode(data));
            if (err != uLink.NetworkConnectionError.NoError)
            {
                LANDERA.Debug.LogError(err);
                if (OnFailedToConnectGameServer != null)
                    OnFailedToConnectGameServer.Invoke(err.ToString());
                State = ESTATE.Error;
            }
            else
            {
                // ConnectingToLB is what lets uLink_OnConnectedToServer tell the two phases apart.
                State = ESTATE.ConnectingToLB;
            }
        }
    }

    private void ConnectToGameServer(string host, int port,
        EMULTI_GAMETYPE type, int stage, int roomNumber = -1)
    {
        if (string.IsNullOrEmpty(PlayerInfo.Shared.NickName))
        {
            Log("Can not connect. Check Nickname.");
            return;
        }

        if (uLink.Network.status == uLink.NetworkStatus.Disconnecting)
        {
            if (OnFailedToConnectGameServer != null)
                OnFailedToConnectGameServer.Invoke("Disconnecting from server");
            State = ESTATE.Error;
            return;
        }
        
        LANDERA.Debug.Log("Try Connection({0}:{1}) [{2}]", host, port, uLink.Network.status);
        if (false == IsConnectedToGameServer)
        {
            // The MS receives the request as separate values, with the game type passed as its
            // enum integer.
            uLink.NetworkConnectionError err
                = uLink.Network.Connect(host, port, "password", PlayerInfo.Shared.NickName, (int)type, stage, roomNumber);
            if (err != uLink.NetworkConnectionError.NoError)
            {
                LANDERA.Debug.LogError(err);
                if (OnFailedToConnectGameServer != null)
                    OnFailedToConnectGameServer.Invoke(err.ToString());
                State = ESTATE.Error;
            }
            else
            {
                State = ESTATE.ConnectingToMS;
            }
        }
        else
        {
            // An existing connection at this point is treated as an error rather than reused.
            State = ESTATE.Error;
        }
    }

    void Disconnect()
    {
        uLink.Network.Disconnect();
    }

    #region uLink
    void uLink_OnConnectedToServer()
    {
        LANDERA.Debug.Log("uLink_OnConnectedToServer");
        // Only the two connecting states advance; a connect callback in any other state leaves
        // State unchanged.
        switch (State)
        {
            case ESTATE.ConnectingToLB:
                State = ESTATE.ConnectedToLB;
                break;
            case ESTATE.ConnectingToMS:
                State = ESTATE.ConnectedToMS;
                break;
        }
    }

    void uLink_OnDisconnectedFromServer(uLink.NetworkDisconnection mode)
    {
        LANDERA.Debug.Log("uLink_OnDisconnectedFromServer", mode.ToString());
        // Every disconnect passes through the State setter, which decides whether to report it or
        // to start the MS connection.
        State = ESTATE.Disconnected;
    }

    void uLink_OnFailedToConnect(uLink.NetworkConnectionError error)
    {
        int num = (int)error;
        string sDebug = "";
        // Server codes share the numeric range of uLink's error enum, and only values defined in
        // ENETWORK_ERROR_CODE are read as such.
        if (Enum.IsDefined(typeof(ENETWORK_ERROR_CODE), num))
        {
            switch ((ENETWORK_ERROR_CODE)error)
            {
                // A full server and an invalid user are only logged; group conflicts and match
                // timeout also fail the match.
                case ENETWORK_ERROR_CODE.SERVER_IS_FULL: break;
                case ENETWORK_ERROR_CODE.INVALID_USER: break;
                case ENETWORK_ERROR_CODE.GROUP_ALREADY_EXIST:
                case ENETWORK_ERROR_CODE.GROUP_IS_FULL:
                case ENETWORK_ERROR_CODE.MATCH_TIMEOUT:
                    FailedMatch();
                    break;
            }
            sDebug = ((ENETWORK_ERROR_CODE)error).ToString();
        }
        else
        {
            sDebug = error.ToString();
        }
        
        LANDERA.Debug.Log("uLink_OnFailedToConnect : " + sDebug);
        // The failure event, and with it the popup, is raised only in the MS phase; failures in
        // the LB phase just end in Error.
        if (State == ESTATE.ConnectingToMS)
        {
            if (OnFailedToConnectGameServer != null)
                OnFailedToConnectGameServer.Invoke(sDebug);
        }
        State = ESTATE.Error;
    }
    #endregion

    void OnErrorPopup(string err)
    {
        // Shows a localized confirm popup with the raw error text as its message; both buttons use
        // ServerError.ErrorHandler.None.
        ServerError.CreateErrorPopup(
                            DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE"),
                            err,
                            DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                            SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
    }
}

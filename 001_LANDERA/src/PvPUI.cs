/*
 * Runs the real-time PvP lobby popup for either the NORMAL or the WAVES mode. Set shows the
 * player's own party and the find-friend panel. ButtonRandom moves to the waiting panel and
 * creates a game. From then on, CurrentPhase drives the progress bars and text, and Update
 * advances or times out the phases. HandleFoundFriend shows the opponent and unlocks the start
 * button. ButtonPlay and HandleFriendReady each set one ready flag and call CheckStart, which
 * switches the scene to RPvP once both flags are set. While the popup is active, the chat layer's
 * top depth follows the popup's z position.
 */
using UnityEngine;
using System.Collections.Generic;
using LANDERA.Multi;

public class PvPUI : Popup
{
    static PvPUI _shared;
    public static PvPUI Shared
    {
        get {
            return _shared;
        }

        set {
            _shared = value;
        }
    }

    public enum RPvPType
    {
        NORMAL,
        WAVES,
    }

    /// <summary>
    /// Hides all three progress bars. It then schedules, through MuInterval.SetUnique with a 0.1 s
    /// interval and a count of 1, a call that sets the chat top depth 300 below this popup's z.
    /// </summary>
    public override void Init()
    {
        for (int i = 0; i < 3; i++)
        {
            _bars[i].SetActive(false);
        }

        MuInterval.SetUnique(delegate(int runcount) {
                ChatManager.Shared.SetTopDepth(this.transform.position.z - 300);
            }, 0.1f, 1);
    }

    /// <summary>
    /// Order matters here: the popup leaves the popup list and the multiplayer room before the
    /// singleton is cleared and the chat depth goes back to 0.
    /// </summary>
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
        MultiManager.LeaveRoom();
        _shared = null;

        ChatManager.Shared.SetTopDepth(0);
    }

    /// <summary>
    /// Restores the chat depth offset whenever the popup becomes the active one again, with the
    /// same schedule as Init.
    /// </summary>
    public override void OnReactive()
    {
        MuInterval.SetUnique(delegate(int runcount) {
                ChatManager.Shared.SetTopDepth(this.transform.position.z - 300);
            }, 0.1f, 1);
    }

    /// <summary>
    /// Resets the chat depth even when the popup is disabled without going through Exit. The null
    /// check covers the case where ChatManager is already gone.
    /// </summary>
    void OnDisable()
    {
        if (ChatManager.Shared != null)
        {
            ChatManager.Shared.SetTopDepth(0f);
        }
    }

    // UI
    [SerializeField] GameObject[] _myUnitsParent = new GameObject[3];
    [SerializeField] GameObject _mySiststerParent;
    [SerializeField] GameObject _sprMyTeamMark;
    [SerializeField] DynamicText _myName;
    [SerializeField] GameObject _myVip;
    [SerializeField] tk2dTextMesh _myVipLevel;
    [SerializeField] GameObject _myReady;
    [SerializeField] StarSetting[] _myStarts = new StarSetting[3];

    /// <summary>
    /// Opponent-side slots, filled by UpdateFriendInfo and hidden again by ResetFriendInfo.
    /// </summary>
    [SerializeField] GameObject[] _friendUnitsParent = new GameObject[3];
    [SerializeField] GameObject _friendSiststerParent;
    [SerializeField] GameObject _sprFriendTeamMark;
    [SerializeField] DynamicText _friendName;
    [SerializeField] GameObject _friendVip;
    [SerializeField] tk2dTextMesh _friendVipLevel;
    [SerializeField] GameObject _friendReady;
    [SerializeField] StarSetting[] _friendStarts = new StarSetting[3];

    // Find Friend
    [SerializeField] GameObject _findFriendUI;
    [SerializeField] GameObject _waitingFriend;
    [SerializeField] tk2dTextMesh _txtWaitingDesc;
    [SerializeField] GameObject _withFriendUI;
    [SerializeField] tk2dTextMesh _title;

    [SerializeField] GameObject _btnStart;
    [SerializeField] GameObject _lockStart;

    List<VillageUnit> _myUnits = new List<VillageUnit>();
    List<VillageUnit> _friendUnits = new List<VillageUnit>();
    VillageUnit _mySis;
    VillageUnit _friendSis;

    /// <summary>
    /// Ready flags for both sides. CheckStart needs both to be true.
    /// </summary>
    public bool myReady = false;
    bool friendReady = false;

    /// <summary>
    /// Seconds spent in the Found phase. Update leaves the room when this reaches 5.
    /// </summary>
    float waitingTime = 0;
    /// <summary>
    /// Seconds since the last nickname request. Nothing resets it on entering Found, so it carries
    /// over from earlier Found phases.
    /// </summary>
    float refreshTime = 0;

    RPvPType currentType;

    // Find Friend
    [SerializeField] List<GameObject> _bars;
    [SerializeField] List<TweenAlpha> _glows;

    public enum WaitingPhase
    {
        Disconnected,
        ConnectingGoogle,
        FindingFriend,
        Found,
        Connected,
    }

    WaitingPhase currentPhase;
    /// <summary>
    /// The setter does work only when the value changes. Each phase shows more of the three bars
    /// and restarts their glow tweens, so _bars and _glows must hold at least three entries. Found
    /// assumes bar 0 is already on and switches on bars 1 and 2. Connected changes nothing on
    /// screen.
    /// </summary>
    public WaitingPhase CurrentPhase
    {
        get{ return currentPhase; }
        set{ 
            if (currentPhase != value)
            {
                currentPhase = value;
                switch (currentPhase)
                {
                    case WaitingPhase.Disconnected:
                    for (int i = 0; i < 3; i++)
                    {
                        _bars[i].SetActive(false);
                        _glows[i].Reset();
                    }
                    break;
                    case WaitingPhase.ConnectingGoogle:
                    if (currentType == RPvPType.NORMAL)
                    {
                        _txtWaitingDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_REAL_ENTERING");
                    }
                    else if (currentType == RPvPType.WAVES)
                    {
                        _txtWaitingDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_MULTIPARTY_ENTERING");
                    }
                    _bars[0].SetActive(true);
                    _glows[0].PlayForward();
                    _glows[0].Reset();
                    break;
                    case WaitingPhase.FindingFriend:
                    if (currentType == RPvPType.NORMAL)
                    {
                       _txtWaitingDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_REAL_WAITING");
                    }
                    else if (currentType == RPvPType.WAVES)
                    {
                        _txtWaitingDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_MULTIPARTY_WAITING");
                    }
                    _bars[0].SetActive(true);
                    _bars[1].SetActive(true);
                    for (int i = 0; i < 2; i++)
                    {
                        _glows[i].Reset();
                        _glows[i].PlayForward();
                    }
                    break;
                    case WaitingPhase.Found:
                    if (currentType == RPvPType.NORMAL)
                    {
                        _txtWaitingDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_REAL_MATCHED");
                    }
                    else if (currentType == RPvPType.WAVES)
                    {
                        _txtWaitingDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_MULTIPARTY_MATCHED");
                    }
                    _bars[1].SetActive(true);
                    _bars[2].SetActive(true);
                    // Starts the 5 s Found timeout that Update counts.
                    waitingTime = 0;
                    for (int i = 0; i < 3; i++)
                    {
                        _glows[i].Reset();
                        _glows[i].PlayForward();
                    }
                    break;
                    case WaitingPhase.Connected:
                    break;
                }
            }
        }
    }

    void Start()
    {

    }

    void Update()
    {
        // Polls the phase every frame. ConnectingGoogle moves on once the room setup progress
        // reaches 20. Found handles the timeout and the repeated nickname requests. The other
        // phases wait for outside calls.
        switch (CurrentPhase)
        {
            case WaitingPhase.Disconnected:
            break;
            case WaitingPhase.ConnectingGoogle:
            if (MultiManager.RoomSetupProgress >= 20.0f)
            {
                CurrentPhase = WaitingPhase.FindingFriend;
                waitingTime = 0;
            }
            break;
            case WaitingPhase.FindingFriend:
            break;
            case WaitingPhase.Found:
            waitingTime += Time.deltaTime;
            refreshTime += Time.deltaTime;
            // The 5 s check comes first, so no request is sent on the frame the room is left.
            // Example from refreshTime 0: requests go out at about 2 s and 4 s, and the room is
            // left at 5 s.
            if (waitingTime >= 5.0f)
            {
                waitingTime = 0;
                MultiManager.LeaveRoom();
            }
            else if (refreshTime >= 2.0f)
            {
                refreshTime = 0;
                MultiManager.SendRPC(RPCMessage.Build("PVP_Request_Nickname"), true);
            }
            break;
            case WaitingPhase.Connected:
            break;
        }
    }

    /// <summary>
    /// Resets the popup to the find-friend state with the start button locked. NORMAL hides the
    /// team marks and WAVES shows them.
    /// </summary>
    public void Set(RPvPType type)
    {
        currentType = type;
        UpdateMyInfo();
        _findFriendUI.SetActive(true);
        _waitingFriend.SetActive(false);

        _withFriendUI.SetActive(false);
        _btnStart.SetActive(false);
        _lockStart.SetActive(true);
        if (type == RPvPType.NORMAL)
        {
            _title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_REAL_TITLE");
            _sprMyTeamMark.SetActive(false);
            _sprFriendTeamMark.SetActive(false);
        }
        else if (type == RPvPType.WAVES)
        {
            _title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_MULTIPARTY_ENTRANCE_TITLE");
            _sprMyTeamMark.SetActive(true);
            _sprFriendTeamMark.SetActive(true);
        }
    }

    /// <summary>
    /// NORMAL reads the main party and WAVES reads the first entry of partyPvPWaves. Any other type
    /// would leave party null. Units from an earlier call are disposed first, so calling this again
    /// never stacks models.
    /// </summary>
    void UpdateMyInfo()
    {
        List<BattleUnitDefinition> party = null;
        if (currentType == RPvPType.NORMAL)
        {
            party = PlayerInfo.Shared.party;
        }
        else if (currentType == RPvPType.WAVES)
        {
            party = PlayerInfo.Shared.partyPvPWaves[0];
        }

        if (_myUnits.Count != 0)
        {
            foreach (var u in _myUnits)
            {
                u.Dispose();
            }
            _myUnits.Clear();
        }

        for (int i = 0; i < party.Count; i++)
        {
            if (party[i] != null)
            {
                // Slots are filled in reverse order. With 3 members, party[0] goes to slot 2 and
                // party[2] goes to slot 0.
                var u = VillageUnit.New(party[i], _myUnitsParent[party.Count - i - 1].transform, Vector3.zero);
                _myUnits.Add(u);
                _myStarts[party.Count - i - 1].SetStar(party[i].character.grade, StarSetting.Anchor.Center);
                u.Fbx.Play("idle", null, null, true);
            }
            else
            {
                // An empty party entry gets zero stars and no model, but its slot parent stays
                // active.
                _myStarts[party.Count - i - 1].SetStar(0, StarSetting.Anchor.Center);
            }
        }

        var sister = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);
        if (_mySis != null)
        {
            _mySis.Dispose();
        }
        // The sister model uses the NPC texture named by the selected sister's definition. Its
        // parts come from the NpcDefinition with the same Id.
        _mySis = VillageUnit.New("PC/PC@SISTER", "NPC/" + sister.FbxTexture, null, null, _mySiststerParent.transform, Vector3.zero);
        var n = LocalDatabase.Shared.GetDefinition<NpcDefinition>(sister.Id);
        _mySis.Parts = n.parts;
        _mySis.Fbx.Play("fly_idle", null, null, false);
        _myName.Text = PlayerInfo.Shared.NickName;

        _myReady.SetActive(false);
        // The VIP badge and level show only when the global VIP setting is on.
        if (GlobalSettingData.Shared.IsVIPOn)
        {
            _myVip.SetActive(true);
            _myVipLevel.text = PlayerInfo.Shared.VIPLevel.ToString();
        }
        else
        {
            _myVip.SetActive(false);
        }
    }

    /// <summary>
    /// Mirrors UpdateMyInfo for the opponent. Only the party list depends on the mode. The sister,
    /// nickname and VIP level always come from RPvPData. Slot parents are switched back on here
    /// because ResetFriendInfo hides them.
    /// </summary>
    void UpdateFriendInfo()
    {
        List<BattleUnitDefinition> party = null;
        if (currentType == RPvPType.NORMAL)
        {
            party = RPvPData.Get().party;
        }
        else if (currentType == RPvPType.WAVES)
        {
            party = RPvPWavesData.Get().party;
        }

        if (_friendUnits.Count != 0)
        {
            foreach (var u in _friendUnits)
            {
                u.Dispose();
            }
            _friendUnits.Clear();
        }

        for (int i = 0; i < party.Count; i++)
        {
            if (party[i] != null)
            {
                _friendUnitsParent[party.Count - i - 1].SetActive(true);
                var u = VillageUnit.New(party[i], _friendUnitsParent[party.Count - i - 1].transform, Vector3.zero);
                _friendUnits.Add(u);
                _friendStarts[party.Count - i - 1].SetStar(party[i].character.grade, StarSetting.Anchor.Center);
                u.Fbx.Play("idle", null, null, true);
            }
            else{
                _friendStarts[party.Count - i - 1].SetStar(0, StarSetting.Anchor.Center);
            }
        }

        _friendSiststerParent.SetActive(true);
        var sister = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(RPvPData.Get().sister);
        if (_friendSis != null)
        {
            _friendSis.Dispose();
        }
        _friendSis = VillageUnit.New("PC/PC@SISTER", "NPC/" + sister.FbxTexture, null, null, _friendSiststerParent.transform, Vector3.zero);
        var n = LocalDatabase.Shared.GetDefinition<NpcDefinition>(sister.Id);
        _friendSis.Parts = n.parts;
        _friendSis.Fbx.Play("fly_idle", null, null, false);

        _friendName.Text = RPvPData.Get().nickname;
        if (GlobalSettingData.Shared.IsVIPOn)
        {
            _friendVip.SetActive(true);
            _friendVipLevel.text = RPvPData.Get().vipLevel.ToString();
        }
        else
        {
            _friendVip.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing when the with-friend panel is already hidden. That is why HandleFriendReset
    /// calls it before hiding that panel.
    /// </summary>
    void ResetFriendInfo()
    {
        if (!_withFriendUI.activeSelf)
            return;

        for (int i = 0; i < 3; i++)
        {
            _friendStarts[i].SetStar(0, StarSetting.Anchor.Center);
            _friendUnitsParent[i].SetActive(false);
        }

        _friendSiststerParent.SetActive(false);
        _friendName.Text = string.Empty;
        _friendReady.SetActive(false);
        _friendVip.SetActive(false);
    }

    /// <summary>
    /// Shows the waiting panel and starts the ConnectingGoogle phase before asking MultiManager for
    /// a random PvP game.
    /// </summary>
    public void ButtonRandom()
    {
        HandleSetWaiting();
        MultiManager.CreatePvPGame();
    }

    public void ButtonFindFriend()
    {
        // Opens the room selection popup and stores it as that popup's shared instance.
        PvPRoomSelect.Shared = PopupUIManager.Shared.CreatePopup(PopupType.PvPRoomSelect).GetComponent<PvPRoomSelect>();
    }

    public void ButtonPlay()
    {
        // 파티 정상적으로 참가되어 있는지
        foreach (var r in PlayerInfo.Shared.party)
        {
            // One empty party slot is enough to abort silently, with no ready message sent.
            if (r == null)
            {
                return;
            }
        }

        // Tells the other side this player is ready. The start button is locked so it cannot be
        // pressed twice. CheckStart then covers the case where the friend was ready first.
        MultiManager.SendRPC(RPCMessage.Build("PVP_Set_Ready"), true);
        _myReady.SetActive(true);
        _btnStart.SetActive(false);
        _lockStart.SetActive(true);
        myReady = true;

        CheckStart();
    }

    /// <summary>
    /// Both this method and HandleFriendReady call it, so the scene starts on whichever ready
    /// signal comes second. PartySelectUI's delegates and singleton are cleared before the scene
    /// type changes.
    /// </summary>
    public void CheckStart()
    {
        if (myReady && friendReady)
        {
            PartySelectUI.Shared.ResetDelegagte();
            PartySelectUI.Shared = null;
            BattleWorldManager.CurrentSceneType = SceneType.RPvP;
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.RPvP;
        }
    }

    /// <summary>
    /// Counts down from 2, one step per response. The scene switches on exactly the second
    /// response. A third response drives the counter below zero, so the switch never happens again.
    /// </summary>
    int startResponseCount = 2;
    void HandleResponse(NetCommunicator.Response res)
    {
        if (--startResponseCount == 0)
        {
            /// RPvP 등록 시작
            BattleWorldManager.CurrentSceneType = SceneType.RPvP;
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.RPvP;
        }
    }

    // Waiting Friend
    public void HandleSetWaiting()
    {
        _findFriendUI.SetActive(false);
        _waitingFriend.SetActive(true);
        CurrentPhase = WaitingPhase.ConnectingGoogle;
    }

    #region Handle
    /// <summary>
    /// The Connected phase changes no visuals in the setter. Here the waiting panel is swapped for
    /// the with-friend panel, the start button is unlocked, and the opponent is drawn.
    /// </summary>
    public void HandleFoundFriend()
    {
        CurrentPhase = WaitingPhase.Connected;

        // Ready flags are cleared for a fresh match.
        myReady = false;
        friendReady = false;
        _waitingFriend.SetActive(false);
        _withFriendUI.SetActive(true);
        _myReady.SetActive(false);
        _friendReady.SetActive(false);
        _btnStart.SetActive(true);
        _lockStart.SetActive(false);
        UpdateFriendInfo();
    }

    /// <summary>
    /// Covers the case where the opponent readies before this player does.
    /// </summary>
    public void HandleFriendReady()
    {
        _friendReady.SetActive(true);
        friendReady = true;

        CheckStart();
    }

    /// <summary>
    /// Returns the popup to the find-friend state and hides the bars through the Disconnected
    /// phase. It then leaves the room. The myReady flag itself is cleared again in
    /// HandleFoundFriend.
    /// </summary>
    public void HandleFriendReset()
    {
        ResetFriendInfo();
        _btnStart.SetActive(false);
        _lockStart.SetActive(true);
        _myReady.SetActive(false);
        _withFriendUI.SetActive(false);
        _waitingFriend.SetActive(false);
        _findFriendUI.SetActive(true);
        CurrentPhase = WaitingPhase.Disconnected;

        MultiManager.LeaveRoom();
    }
    #endregion

    /// <summary>
    /// Clears the singleton even when the object is destroyed without going through Exit.
    /// </summary>
    void OnDestroy()
    {
        _shared = null;
    }
}

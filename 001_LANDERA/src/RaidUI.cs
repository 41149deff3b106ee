/*
 * Runs the lobby popup for a two-player raid: it shows the local party and a partner's party side
 * by side and starts the raid once both sides are ready. Matching goes three ways: an invite sent
 * through a messaging app, a room picked in a separate popup, or random matching. Random matching
 * falls back to a bot opponent after a timeout. CurrentPhase drives the waiting bars and glows,
 * and Update uses it to run the timers. Ready flags from ButtonPlay and HandleFriendReady meet in
 * CheckStart, which sends two server requests. HandleResponse switches the scene to RAID only
 * after both requests succeed.
 */
using LANDERA.Multi;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RaidUI : Popup
{
    /// <summary>
    /// The three-element slot arrays on both sides are indexed by party position, so each party
    /// must fit the slot count set in the inspector.
    /// </summary>
    [SerializeField]
    private GameObject[] _myUnitsParent = new GameObject[3];
    [SerializeField]
    private StarSetting[] _myStarts = new StarSetting[3];
    [SerializeField]
    private tk2dTextMesh[] _myLevels = new tk2dTextMesh[3];
    [SerializeField]
    private tk2dTextMesh[] _myTrainingStep = new tk2dTextMesh[3];
    [SerializeField]
    private GameObject _mySiststerParent;
    [SerializeField]
    private DynamicText _myName;
    [SerializeField]
    private GameObject _myVip;
    [SerializeField]
    private tk2dTextMesh _myVipLevel;
    /// <summary>
    /// Ready badge for the local player, shown after ButtonPlay and hidden again whenever a partner
    /// is found or lost.
    /// </summary>
    [SerializeField]
    private GameObject _myReady;
    [SerializeField]
    private GameObject[] _friendUnitsParent = new GameObject[3];
    [SerializeField]
    private StarSetting[] _friendStarts = new StarSetting[3];
    [SerializeField]
    private tk2dTextMesh[] _friendLevels = new tk2dTextMesh[3];
    [SerializeField]
    private tk2dTextMesh[] _friendTrainingStep = new tk2dTextMesh[3];
    [SerializeField]
    private GameObject _friendSiststerParent;
    [SerializeField]
    private DynamicText _friendName;
    [SerializeField]
    private GameObject _friendVip;
    [SerializeField]
    private tk2dTextMesh _friendVipLevel;
    [SerializeField]
    private GameObject _friendReady;
    /// <summary>
    /// Exactly one of these three panels is active at a time: find-friend, waiting, or with-friend.
    /// </summary>
    [SerializeField]
    private GameObject _findFriendUI;
    [SerializeField]
    private GameObject _waitingFriend;
    [SerializeField]
    private GameObject _withFriendUI;
    [SerializeField]
    private tk2dTextMesh _title;
    /// <summary>
    /// _btnStart and _lockStart are toggled as a pair, so one of them is always the visible start
    /// control.
    /// </summary>
    [SerializeField]
    private GameObject _btnStart;
    [SerializeField]
    private GameObject _lockStart;
    [SerializeField]
    private tk2dTextMesh _txtMeat;
    [SerializeField]
    private tk2dTextMesh _txtLockMeat;

    /// <summary>
    /// Hidden in Start and on every phase change; only the FindingFriend phase can show it again.
    /// </summary>
    [SerializeField]
    public GameObject _btnInvite;
    [System.NonSerialized]
    public StageDefinition _stagedef;

    /// <summary>
    /// Session number put into invite messages; it stays -1 until something outside this class
    /// assigns it.
    /// </summary>
    public int _sessionNum = -1;

    /// <summary>
    /// Disconnected hides all bars, FindingFriend lights two of them, and Found lights all three.
    /// Connected has no visuals and stops the Update timers.
    /// </summary>
    public enum WaitingPhase
    {
        Disconnected = 0,
        FindingFriend,
        Found,
        Connected
    }

    /// <summary>
    /// Spawned sister and party models; each is disposed before it is rebuilt, so a refresh does
    /// not leave duplicates.
    /// </summary>
    private VillageUnit _mySis;

    private List<VillageUnit> _myUnits = new List<VillageUnit>();

    private VillageUnit _friendSis;

    private List<VillageUnit> _friendUnits = new List<VillageUnit>();

    /// <summary>
    /// myReady and friendReady must both be true before CheckStart sends anything.
    /// </summary>
    public bool myReady = false;

    private bool friendReady = false;

    /// <summary>
    /// Number of successful responses still needed before the raid scene loads; see HandleResponse.
    /// </summary>
    private int startResponseCount = 2;
    /// <summary>
    /// Set only by ButtonRandom. It enables the bot timeout in Update and keeps the invite button
    /// hidden.
    /// </summary>
    private bool isRandom = false;

    /// <summary>
    /// Static, so it lasts across popup instances; Init clears it each time the popup opens.
    /// </summary>
    public static bool IsBotPlay = false;


    private static RaidUI _shared = null;

    /// <summary>
    /// Global handle to the open popup, used by the bot-fallback callback in Update. Exit and
    /// OnDestroy set it back to null.
    /// </summary>
    public static RaidUI Shared
    {
        get
        {
            return _shared;
        }
        set
        {
            _shared = value;
        }
    }

    /// <summary>
    /// Clears bot mode and the invite-wait flag, hides the three waiting bars, and schedules the
    /// chat layer's top depth relative to this popup.
    /// </summary>
    public override void Init()
    {
        RaidUI.IsBotPlay = false;
        IsWaitingFriend = false;

        for (int i = 0; i < 3; i++)
        {
            _bars[i].SetActive(false);
        }

        // The chat top depth is placed 300 below this popup's z, through a MuInterval callback
        // with a 0.1 second interval.
        MuInterval.SetUnique(_ =>
        {
            ChatManager.Shared.SetTopDepth(transform.position.z - 300);
        }, 0.1f, 1, false);
    }

    /// <summary>
    /// Removes the popup from the manager, leaves the multiplayer room, drops the shared handle and
    /// restores the chat depth to 0.
    /// </summary>
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
        MultiManager.LeaveRoom();
        _shared = null;

        ChatManager.Shared.SetTopDepth(0);
    }

    /// <summary>
    /// Applies the same chat depth as Init when the popup becomes active again.
    /// </summary>
    public override void OnReactive()
    {
        MuInterval.SetUnique(_ =>
        {
            ChatManager.Shared.SetTopDepth(transform.position.z - 300);
        }, 0.1f, 1, false);
    }

    public void OnDisable()
    {
        // Guarded because ChatManager.Shared may be null when this component is disabled.
        if (ChatManager.Shared != null)
        {
            ChatManager.Shared.SetTopDepth(0);
        }
    }

    /// <summary>
    /// Setting this property starts a phase: it updates the bars, glows, waiting text and invite
    /// button.
    /// </summary>
    public WaitingPhase CurrentPhase
    {
        get
        {
            return this.currentPhase;
        }

        set
        {
            // Assigning the current phase again does nothing, so the glows and waitingTime are not
            // restarted.
            if (this.currentPhase == value)
            {
                return;
            }

            _btnInvite.SetActive(false);
            this.currentPhase = value;

            switch (currentPhase)
            {
                // All three bars are hidden and all glows reset.
                case WaitingPhase.Disconnected:
                    for (int i = 0; i < 3; i++)
                    {
                        _bars[i].SetActive(false);
                        _glows[i].Reset();
                    }
                    break;
                // waitingTime is reset so the bot timeout in Update counts from this moment.
                case WaitingPhase.FindingFriend:
                    waitingTime = 0.0f;
                    _txtWaitingDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_WAITING");
                    _bars[0].SetActive(true);
                    _bars[1].SetActive(true);
                    for (int i = 0; i < 2; i++)
                    {
                        _glows[i].Reset();
                        _glows[i].PlayForward();
                    }

                    // The invite button appears only for non-random matching and only when the
                    // country group list contains neither NHNCN nor NHNCN2.
                    if (isRandom == false && PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN) == false
                        && PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN2) == false)
                    {
                        _btnInvite.SetActive(true);
                    }
                    break;
                // Bars 1 and 2 are switched on here; bar 0 stays in whatever state the previous
                // phase left it. All three glows restart, and waitingTime is reset for the Found
                // timeout.
                case WaitingPhase.Found:
                    _txtWaitingDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_RAID_MATCHED");
                    _bars[1].SetActive(true);
                    _bars[2].SetActive(true);
                    this.waitingTime = 0.0f;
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

    /// <summary>
    /// Three bars and glows are expected, because Init and the Disconnected case loop over indices
    /// 0 to 2.
    /// </summary>
    [SerializeField]
    List<GameObject> _bars;
    [SerializeField]
    List<TweenAlpha> _glows;

    [SerializeField]
    tk2dTextMesh _txtWaitingDesc;

    void Start()
    {
        _btnInvite.SetActive(false);
    }

    /// <summary>
    /// Per-frame timers: the bot timeout while random matching, and the nickname retry and room
    /// timeout while in Found.
    /// </summary>
    void Update()
    {
        switch (this.CurrentPhase)
        {
            case WaitingPhase.Disconnected:
                break;
            case WaitingPhase.FindingFriend:
                // With invite or room matching, FindingFriend has no timeout and waits
                // indefinitely.
                if (isRandom)
                {
                    waitingTime += Time.deltaTime;
                    if (waitingTime >= WAITING_BOT_TIME)
                    {
                        // After WAITING_BOT_TIME seconds, the player leaves the room and is
                        // matched with a server-chosen raid player that acts as a bot.
                        IsBotPlay = true;
                        MultiManager.LeaveRoom();
                        // Entering Found resets waitingTime before the get_raid_player request is
                        // sent.
                        CurrentPhase = WaitingPhase.Found;
                        NetCommunicator.NewRequest("get_raid_player", NetHelper.PlayerIdParam, "get_raid_player",
                            null, (res) =>
                            {
                                if (res.IsSucceed)
                                {
                                    Hashtable hash = res.JsonHash["raid_player"] as Hashtable;
                                    LocalDatabase.Shared.UpdateDefinition<RaidData>("raid.data", RaidData.ParseRemote(hash));
                                    // Sets uniqueNum by ordinal-independent string comparison: own
                                    // nickname "Alice" against bot "Bob" gives a negative result,
                                    // so uniqueNum is 0; otherwise it is 1.
                                    if (PlayerInfo.Shared.NickName.CompareTo(RaidData.Get().nickname) < 0)
                                    {
                                        RaidSceneController.uniqueNum = 0;
                                    }
                                    else
                                    {
                                        RaidSceneController.uniqueNum = 1;
                                    }

                                    // The bot's shown name is its nickname followed by an
                                    // underscore and the localized bot label.
                                    RaidData.Get().visualNickname = string.Format("{0}_{1}", RaidData.Get().nickname, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_RAID_BOT"));
                                    // Goes through the static Shared handle, which
                                    // HandleFoundFriend turns into Connected; bot mode then marks
                                    // the partner ready inside UpdateFriendInfo.
                                    RaidUI.Shared.HandleFoundFriend();
                                }
                            }).Call(true);
                    }
                }
                break;
            // Found means a partner's room was matched but the player data has not arrived yet.
            case WaitingPhase.Found:
                waitingTime += Time.deltaTime;
                refreshTime += Time.deltaTime;

                // After WAITING_TIME seconds in Found, the room is left and the timer restarts;
                // the phase itself is not changed here.
                if (waitingTime >= WAITING_TIME)
                {
                    waitingTime = 0.0f;
                    MultiManager.LeaveRoom();

                    if (Config.IsDebug)
                    {
                        Debug.LogError("RaidUI.Update() -> MultiManager.LeaveRoom() will be called");
                    }
                }
                else if (refreshTime >= 2)
                {
                    // Every 2 seconds a nickname request is sent again until HandleFoundFriend
                    // moves the phase to Connected.
                    refreshTime = 0.0f;
                    MultiManager.SendRPC(RPCMessage.Build("RPC_Request_Nickname", new System.Object[] { }), true);
                }
                break;
            case WaitingPhase.Connected:
                break;
        }
    }
    /// <summary>
    /// Both timeouts are in seconds and are compared against sums of Time.deltaTime.
    /// </summary>
    const float WAITING_TIME = 20.0f;
    const float WAITING_BOT_TIME = 20.0f;

    /// <summary>
    /// Entry point after creation. It stores the stage, rebuilds the local party, and shows the
    /// find-friend panel with start locked.
    /// </summary>
    public void Set(StageDefinition def)
    {
        _stagedef = def;

        this.UpdateMyInfo();
        _findFriendUI.SetActive(true);
        _waitingFriend.SetActive(false);
        _withFriendUI.SetActive(false);
        _btnStart.SetActive(false);
        _lockStart.SetActive(true);

        // Example title: localized stage name, stage priority 2 and the localized entrance text
        // give "Name 2 Entrance".
        _title.text = string.Format("{0} {1} {2}", 
            TextLocaleDefinition.GetCurrentLocaleText(_stagedef.Name), _stagedef.Priority, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ENTRANCE"));
        // Both the enabled and the locked start button show the stage's heart cost.
        _txtMeat.text = string.Format("{0}", def.HeartNeed);
        _txtLockMeat.text = string.Format("{0}", def.HeartNeed);
    }

    /// <summary>
    /// Rebuilds the local side from PlayerInfo: party models, stars, levels, training marks, sister
    /// model, name and VIP badge.
    /// </summary>
    private void UpdateMyInfo()
    {
        // The party list is reversed, so slot i shows party[Count-1-i]; for [A,B,C], slot 0 shows
        // C.
        List<BattleUnitDefinition> party = KyExtension.Clone<BattleUnitDefinition>(PlayerInfo.Shared.party);
        party.Reverse();

        if (_myUnits.Count != 0)
        {
            foreach (VillageUnit unit in _myUnits)
            {
                unit.Dispose();
            }
            _myUnits.Clear();
        }

        // An empty party entry leaves its slot with no model, zero stars and blank texts.
        for (int i = 0; i < party.Count; ++i)
        {
            if (party[i] != null)
            {
                VillageUnit unit = VillageUnit.New(party[i], _myUnitsParent[i].transform, Vector3.zero);
                _myUnits.Add(unit);
                _myStarts[i].SetStar(party[i].character.grade, StarSetting.Anchor.Center);
                _myLevels[i].text = "LV" + party[i].PlayerUnitExData.level;

                // Training label: 0 gives blank, reaching maxTrainingStep gives "MAX", and 3 gives
                // "+3".
                if (party[i].trainingStep == 0)
                {
                    _myTrainingStep[i].text = string.Empty;
                }
                else if (party[i].trainingStep == party[i].maxTrainingStep)
                {
                    _myTrainingStep[i].text = "MAX";
                }
                else
                {
                    _myTrainingStep[i].text = string.Format("+{0}", party[i].trainingStep);
                }

                unit.Fbx.Play("idle", null, null, true);
            }
            else
            {
                _myStarts[i].SetStar(0, StarSetting.Anchor.Center);
                _myLevels[i].text = string.Empty;
                _myTrainingStep[i].text = string.Empty;
            }
        }

        // The sister model uses a fixed rig with the texture named by the selected sister's skill
        // definition.
        SisterSkillDefinition sis = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);
        if (_mySis != null)
        {
            _mySis.Dispose();
        }
        _mySis = VillageUnit.New("PC/PC@SISTER", "NPC/" + sis.FbxTexture, null, null, _mySiststerParent.transform, new Vector3());
        // Body parts come from the NpcDefinition that shares the sister skill's Id.
        NpcDefinition npc = LocalDatabase.Shared.GetDefinition<NpcDefinition>(sis.Id);
        _mySis.Parts = npc.parts;
        _mySis.Fbx.Play("fly_idle", null, null, false);

        _myName.Text = PlayerInfo.Shared.NickName;
        _myReady.SetActive(false);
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
    /// Mirrors UpdateMyInfo for the partner, reading RaidData instead of PlayerInfo.
    /// </summary>
    private void UpdateFriendInfo()
    {
        // Attaches the current stage to the partner data before anything reads it.
        RaidData.Get().stage = this._stagedef;
        List<BattleUnitDefinition> party = KyExtension.Clone<BattleUnitDefinition>(RaidData.Get().party);
        party.Reverse();

        if (_friendUnits.Count != 0)
        {
            foreach (VillageUnit unit in _friendUnits)
            {
                unit.Dispose();
            }
            _friendUnits.Clear();
        }

        for (int i = 0; i < party.Count; ++i)
        {
            if (party[i] != null)
            {
                // Slot roots are switched back on here because ResetFriendInfo deactivates them.
                this._friendUnitsParent[i].SetActive(true);
                VillageUnit unit = VillageUnit.New(party[i], _friendUnitsParent[i].transform, Vector3.zero);
                _friendUnits.Add(unit);
                _friendStarts[i].SetStar(party[i].character.grade, StarSetting.Anchor.Center);
                _friendLevels[i].text = "LV" + party[i].PlayerUnitExData.level;

                if (party[i].trainingStep == 0)
                {
                    _friendTrainingStep[i].text = string.Empty;
                }
                else if (party[i].trainingStep == party[i].maxTrainingStep)
                {
                    _friendTrainingStep[i].text = "MAX";
                }
                else
                {
                    _friendTrainingStep[i].text = string.Format("+{0}", party[i].trainingStep);
                }

                unit.Fbx.Play("idle", null, null, true);
            }
            else
            {
                _friendStarts[i].SetStar(0, StarSetting.Anchor.Center);
                _friendLevels[i].text = string.Empty;
                _friendTrainingStep[i].text = string.Empty;
            }
        }

        this._friendSiststerParent.SetActive(true);
        SisterSkillDefinition sis = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(RaidData.Get().sister);
        if (_friendSis != null)
        {
            _friendSis.Dispose();
        }
        _friendSis = VillageUnit.New("PC/PC@SISTER", "NPC/" + sis.FbxTexture, null, null, _friendSiststerParent.transform, new Vector3());
        NpcDefinition npc = LocalDatabase.Shared.GetDefinition<NpcDefinition>(sis.Id);
        _friendSis.Parts = npc.parts;
        _friendSis.Fbx.Play("fly_idle", null, null, false);

        _friendName.Text = RaidData.Get().visualNickname;
        if (GlobalSettingData.Shared.IsVIPOn)
        {
            _friendVip.SetActive(true);
            _friendVipLevel.text = RaidData.Get().vipLevel.ToString();
        }
        else
        {
            _friendVip.SetActive(false);
        }

        // A bot never sends a ready message, so it is marked ready as soon as its data is shown.
        if (RaidUI.IsBotPlay)
        {
            this.HandleFriendReady();
        }
    }

    /// <summary>
    /// Clears the partner side, but only while the with-friend panel is active; otherwise it
    /// returns at once.
    /// </summary>
    private void ResetFriendInfo()
    {
        if (this._withFriendUI.activeSelf == false)
        {
            return;
        }

        for (int i = 0; i < 3; ++i)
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
    /// Exits at once unless an invite is pending; in that case a confirmation box appears, and only
    /// OK exits.
    /// </summary>
    private void ButtonExit()
    {
        if (this.IsWaitingFriend == false)
        {
            this.Exit();
        }
        else
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LINE_INVITE_EXIT_WARNING_TITLE"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_LINE_INVITE_EXIT_WARNING_DESC"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                SimpleMessageBoxPopup.Style.OK_CANCEL,
                () =>
                {
                    this.Exit();
                },
                null);
        }
    }

    public void ButtonRandom()
    {
        // isRandom has to be set before HandleSetWaiting so the FindingFriend setter keeps the
        // invite button hidden.
        this.isRandom = true;
        this.HandleSetWaiting();

        ChapterDefinition chapterDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(_stagedef.ChapterID);
        // The match key joins chapter and stage priority: chapter priority 3 and stage priority 2
        // give 32.
        int stageNum = (chapterDef.Priority * 10) + _stagedef.Priority;
        MultiManager.CreateRandomGame(stageNum);
    }

    /// <summary>
    /// Opens the room list popup and stores its RaidRoomSelect as the shared instance.
    /// </summary>
    public void ButtonFindFriend()
    {
        RaidRoomSelect.Shared = ((Component)PopupUIManager.Shared.CreatePopup(PopupType.RaidRoom, true)).GetComponent<RaidRoomSelect>();
    }

    /// <summary>
    /// Ignored unless every entry in PlayerInfo.Shared.party is filled. It sends the ready RPC,
    /// locks the start button and checks whether both sides are ready.
    /// </summary>
    public void ButtonPlay()
    {
        foreach (BattleUnitDefinition unit in PlayerInfo.Shared.party)
        {
            if (unit == null)
            {
                return;
            }
        }

        MultiManager.SendRPC(RPCMessage.Build("RPC_Set_Ready", new System.Object[] { }), true);
        _myReady.SetActive(true);
        _btnStart.SetActive(false);
        _lockStart.SetActive(true);
        myReady = true;
        this.CheckStart();
    }

    /// <summary>
    /// Set when an invite is sent, which makes ButtonExit ask for confirmation; HandleFriendReset
    /// clears it.
    /// </summary>
    public bool IsWaitingFriend { get; protected set; }

    /// <summary>
    /// After confirmation, builds the invite text and opens it in the messaging app through a share
    /// URL.
    /// </summary>
    public void ButtonInvite()
    {
        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LINE_INVITE_CALL_FRIEND_TITLE"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_LINE_INVITE_CALL_FRIEND_DESC"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
            SimpleMessageBoxPopup.Style.CONFIRM,
        () =>
        {
            // The message is filled with the stage name, the session number, a join URL made of
            // the stage ID and session number, and a link. It is then URL-escaped for the query
            // string.
            string msg = WWW.EscapeURL(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LINE_INVITE_LINE_MESSAGE"),
                TextLocaleDefinition.GetCurrentLocaleText(_stagedef.Name), _sessionNum, NativeURIParser.Shared.MakeURL(NativeURIParser.TYPE.JOIN_RAID, new string[] { this._stagedef.ID, _sessionNum.ToString() }), "http://invite.example/raid"));
            Application.OpenURL("http://line.me/R/msg/text/?" + msg);

            // Marks the invite as pending and hides the button, so one invite is sent per wait.
            this.IsWaitingFriend = true;
            _btnInvite.SetActive(false);
        },
        null);
    }

    /// <summary>
    /// Called by both ButtonPlay and HandleFriendReady, so whichever ready event comes second sends
    /// the start requests.
    /// </summary>
    public void CheckStart()
    {
        if (!(myReady && friendReady))
        {
            return;
        }

        // get_battlestage and raidplay are both sent with the same chapter and stage from
        // DungeonSelectUI, and both reply to HandleResponse.
        Hashtable stageParam = NetHelper.PlayerIdParam;
        stageParam.Add("chapter", DungeonSelectUI.chapterID);
        stageParam.Add("stage", DungeonSelectUI.stageID);
        stageParam.Add("country", EtcUtils.GetCountryCode());
        NetCommunicator.NewRequest("get_battlestage", stageParam, "GetBattleStage", null, this.HandleResponse).Call(true);

        Hashtable playParam = NetHelper.PlayerIdParam;
        playParam.Add("chapter", DungeonSelectUI.chapterID);
        playParam.Add("stage", DungeonSelectUI.stageID);
        NetCommunicator.NewRequest("raidplay", playParam, "RaidPlay", (req) =>
        {
            startResponseCount = 2;
        }, this.HandleResponse).Call(true);


        PlayerDataTracker.Shared.UpdatePlayerTrackingList(
            new PlayerTrackingType[]
            {
                PlayerTrackingType.PLAY,
                PlayerTrackingType.USE_RESOURCES,
            });
    }

    private void HandleResponse(NetCommunicator.Response res)
    {
        // Two requests share this handler, get_battlestage and raidplay, so the counter starts at
        // 2 and the scene switches to RAID only when the second response arrives, whichever order
        // they come in. A failed response moves the counter below zero, so the scene does not
        // switch for this attempt. raidplay's pre-send callback sets the counter back to 2 before
        // either reply can land.
        if (res.IsSucceed == false)
        {
            startResponseCount = -1;
            return;
        }

        if ((--startResponseCount) == 0)
        {
            // Last chapter and stage are saved, and old raid results and friend rewards are
            // cleared, before the scene switch.
            DataCaches.LastChapterId = DungeonSelectUI.chapterID;
            DataCaches.LastStageId = DungeonSelectUI.stageID;

            LocalDatabase.Shared.RemoveDefinitions<RaidResult>();
            RaidResult.friendReward.Clear();

            BattleWorldManager.CurrentSceneType = SceneType.RAID;
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.RAID;
        }
    }

    /// <summary>
    /// Same title as Set with the session number appended, for example "Name 2 Entrance - 15".
    /// </summary>
    public void HandleUpdateTitle(int sessionNum)
    {
        _title.text = string.Format("{0} {1} {2} - {3}", TextLocaleDefinition.GetCurrentLocaleText(_stagedef.Name), _stagedef.Priority, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ENTRANCE"), sessionNum);
    }

    /// <summary>
    /// Shows the waiting panel and enters FindingFriend, which starts the waiting visuals.
    /// </summary>
    public void HandleSetWaiting()
    {
        _findFriendUI.SetActive(false);
        _waitingFriend.SetActive(true);
        _withFriendUI.SetActive(false);

        this.CurrentPhase = WaitingPhase.FindingFriend;
    }

    /// <summary>
    /// Called when partner data is available. It stops the phase timers, clears own ready so the
    /// player must press start again, and shows the partner.
    /// </summary>
    public void HandleFoundFriend()
    {
        this.CurrentPhase = WaitingPhase.Connected;

        myReady = false;

        _findFriendUI.SetActive(false);
        _waitingFriend.SetActive(false);
        _withFriendUI.SetActive(true);

        _myReady.SetActive(false);
        _friendReady.SetActive(false);
        _btnStart.SetActive(true);
        _lockStart.SetActive(false);

        UpdateFriendInfo();
    }

    /// <summary>
    /// Records that the partner is ready and starts the raid if the local side is ready too.
    /// </summary>
    public void HandleFriendReady()
    {
        _friendReady.SetActive(true);
        friendReady = true;
        CheckStart();
    }

    /// <summary>
    /// Handles a partner leaving: resets the partner side, returns to the find-friend panel, enters
    /// Disconnected and leaves the room.
    /// </summary>
    public void HandleFriendReset()
    {
        // Ignored while playing against the bot, whose room was already left.
        if (RaidUI.IsBotPlay)
        {
            return;
        }

        ResetFriendInfo();
        friendReady = false;
        this.isRandom = false;
        _btnStart.SetActive(false);
        _lockStart.SetActive(true);
        _myReady.SetActive(false);

        _findFriendUI.SetActive(true);
        _waitingFriend.SetActive(false);
        _withFriendUI.SetActive(false);

        // Entering Disconnected hides the bars before the room is left.
        this.CurrentPhase = WaitingPhase.Disconnected;
        MultiManager.LeaveRoom();

        this.IsWaitingFriend = false;
    }

    /// <summary>
    /// Clears the shared handle so a destroyed popup is not reached through Shared.
    /// </summary>
    private void OnDestroy()
    {
        _shared = null;
    }

    /// <summary>
    /// Starts as Disconnected, so the first assignment of any other phase runs its setup in the
    /// setter.
    /// </summary>
    private WaitingPhase currentPhase = WaitingPhase.Disconnected;

    /// <summary>
    /// waitingTime counts toward the bot timeout or the Found timeout; refreshTime counts toward
    /// the 2 second nickname retry.
    /// </summary>
    private float waitingTime = 0.0f;
    private float refreshTime = 0.0f;
}

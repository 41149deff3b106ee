using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using System.Linq;

public class LobbyUIManager : MonoBehaviour
{
    private static LobbyUIManager _shared = null;
    public static LobbyUIManager Shared { get { return _shared; } }

    [SerializeField] private Transform castleObject;
    [SerializeField] private Transform castleWallObject;
    [SerializeField] private Transform mountainObject;
    [SerializeField] private TweenPosition gachaArrowAnim;
    [SerializeField] public TweenAlpha blackCurtainAnim;
    [SerializeField] private LobbyPartyGroup party;
    [SerializeField] private ChatManager chatManager;
    public ChatManager ChatManager { get { return chatManager; } }

    [SerializeField] private GameObject BtnGipsy;
    [SerializeField] private GameObject BtnGipsy2;

    [SerializeField] private Transform[] positions = new Transform[(int)LobbyState.Max];
    public Transform[] Positions { get { return positions; } }

    public Transform CastleObject { get { return castleObject; } }

    private const float _kSWIPE_SCROLLING_FIRST_SCROLL_THRESHOLD = 20;

    private Vector2 currentPosition = Vector2.zero;
    public bool forceStop = false;
    private bool isMove = false;

    public static VoidDelegate OnGachaPopupEvent;
    public static event VoidDelegate OnStart;
    private CutsceneFlowController gachaSQ;
    public tk2dSpriteCollectionData allBreadCollection;
    public tk2dSpriteCollectionData allAddStatCollection;
	public tk2dSpriteCollectionData allRingCollection;
    private float kWORLD_POS_MIN = -2636;
    private float kWORLD_POS_MAX = 1155;
    private float kWORLD_POS_MAX_GACHA = 2020;
    private readonly float kSWIPE_SPEED_MIN = 10f;
    private readonly float kSWIPE_SPEED_MAX = 200f;
    private readonly float kWALL_SPEED_RATIO = 0.9f;
    private readonly float kMOUNTAIN_SPEED_RATIO = 0.75f;
    public bool IsMove
    {
        get { return isMove;  }
        set
        {
            MuInterval.NextFrameOnceUnique(
                delegate
                {
                    isMove = value;
                });
        }
    }
    [SerializeField] private tk2dTiledSprite lobbyGround;
    float[] homeArrowPositions = new float[] { -470, 445 };
    private float swipeSpeed = 20f;
    public float SwipeSpeed
    {
        get { return swipeSpeed; }
        set { swipeSpeed = Mathf.Clamp(value, kSWIPE_SPEED_MIN, kSWIPE_SPEED_MAX); }
    }

    public float LobbyMax { get { return lobbyGround.dimensions.x * 3 + lobbyGround.transform.position.x - 30; } }
    public float LobbyMin { get { return lobbyGround.transform.position.x + 30; } }

    float lobbyMax = 0;
    float lobbyMin = 0;
    private float maxStationaryTime = 0.3f;
    private enum LobbyPopup
    {
        NONE,
        REVIEW,
        EPISODE_REWARD,
        LEVELUP_REWARD,
        REQUEST_RECOVORY,
        ATTENDENCE,
        ATTENDENCE_EVENT,
        END
    }

    private LobbyPopup lobbyPopupIndex = LobbyPopup.NONE;

    public enum LobbyState
    {
        Sister,
        Shop,
        Rune,
        Bakery,
        Forge,
        Party,
        StageSelect,
        PVP,
        Dungeon,
        Friend,
        BakeryPos,
        Max,
        Unknown
    }

    public bool IsTutorialFinished { get; set; }

    private void Awake()
    {
        TwitterManager.Shared.Init();
        IsTutorialFinished = false;
        ResourceManager.Shared.PoolingUI();
        isTimeOutItemDelivery = true;
        PopupUIManager.Shared.ExitButtonEnable = true;

        RemoteDataLoader.Shared.IsPartyChanged = false;
        EventAnalysisManager.Inst.cacheCampaignList();
        if (!CutsceneFlowController.IsPlaying)
            Toast.Analytics.GameAnalytics.showCampaign("lobby0001");
        Toast.Analytics.GameAnalytics.showCampaign("lobby0002");
        Toast.Analytics.GameAnalytics.showCampaign("lobby0003");
        Toast.Analytics.GameAnalytics.showCampaign("lobby0004");

        if (WELROFEN.LCFacebook.isLogin == true)
        {
            WELROFEN.LCFacebook.GetAllFriendList(null);
            WELROFEN.LCFacebook.Appevent_activate();
        }

        ChatBroadcastManager.Inst.Init();

        HSPItemDelivery.RequestItemDelivery(new LSHSPCallbackManager.CallbackReqItemDelivery());

        _shared = this;
        if (PlayerInfo.Shared.IsOpenHardMode(PlayerInfo.Shared.playableEpisodeSeasonNumber))
            ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType = ESUB_CHAPTER_TYPE.HARD;
        else
            ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType = ESUB_CHAPTER_TYPE.NORMAL;

        tk2dCamera.Instance.transform.SetLocalX(0);

        kWORLD_POS_MIN += UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
        kWORLD_POS_MAX -= UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
        kWORLD_POS_MAX_GACHA -= UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;

        IsMove = false;

        HomeTranslateX( -UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio * 0.5f);
        HomeTranslateY( -UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio);

        homeArrowPositions[0] -= UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
        homeArrowPositions[1] += UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;

        chatManager.transform.AddLocalX(UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio);
        chatManager.transform.AddLocalY(UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio);
        chatManager.SetTopDepth();

        HomeForceMoveX(-positions[(int)LobbyState.Party].localPosition.x);

        CameraTouchHelper.OnTouchMoved += TouchMove;
        CameraTouchHelper.OnTouchEnded += TouchEnd;

        CameraTouchHelper.OnTouchBegan += TouchBegin;

        InitGipsy();
    }

    public void OnTutoFinished()
    {
        StartCoroutine(Co_StandByPopupProcess());
    }

    private IEnumerator Co_StandByPopupProcess()
    {
        while (PopupUIManager.Shared.HasActivePopup)
            yield return null;

        ExecutePopupProcess();
    }

    public void ExecutePopupProcess()
    {
        if (lobbyPopupIndex == LobbyPopup.END)
            return;

        lobbyPopupIndex++;

        switch (lobbyPopupIndex)
        {
            case LobbyPopup.REVIEW:
                checkreview();
                break;

            case LobbyPopup.EPISODE_REWARD:
                CheckEpisodeBonus();
                break;

            case LobbyPopup.LEVELUP_REWARD:
                CheckLevelUpRewardPopup();
                break;

            case LobbyPopup.REQUEST_RECOVORY:
                {
                    RequestRecovery.Inst.ShowRecoveryResult();
                    ExecutePopupProcess();
                }
                break;
            
            case LobbyPopup.ATTENDENCE:
                AttendencePopup();
                break;

            case LobbyPopup.ATTENDENCE_EVENT:
                AttendenceEventPopup();
                break;

            case LobbyPopup.END:
                IsTutorialFinished = true;
                break;
        }
    }

    public void checkreview()
    {
        #if UNITY_ANDROID
        if (Config.IsReviewAOS == false)
        {
            ExecutePopupProcess();
            return;
        }

        if (PlayerInfo.Shared.playableEpisodeSeasonNumber == 1 && PlayerInfo.Shared.playableChapterNumber == 1 && PlayerInfo.Shared.playableStageNumber == 8 ||
            PlayerInfo.Shared.playableEpisodeSeasonNumber == 1 && PlayerInfo.Shared.playableChapterNumber == 2 && PlayerInfo.Shared.playableStageNumber == 1)
        {
            NetCommunicator.NewRequest("get_review_status", NetHelper.PlayerIdParam, "getReview",
                delegate(NetCommunicator.Response res)
                {
                    if (res.IsSucceed == true)
                    {
                        var hash = res.JsonHash;

                        bool review_status = false;
                        if (hash.Contains("review_status")) { review_status = (bool)hash["review_status"]; }
                        if (!review_status)
                        {
                            var p = PopupUIManager.Shared.CreatePopup(PopupType.reviewUI, true).GetComponent<reviewUI>();
                        }
                        ExecutePopupProcess();
                    }
                    
                    
                }).Call(true);
        }
        else
            ExecutePopupProcess();

        #else
        ExecutePopupProcess();
        #endif
    }

    public void  CheckLevelUpRewardPopup()
    {
        if (PlayerInfo.Shared.CreatedDateTime > PlayerInfo.Shared.NoviceDateTime)
        {

            // 튜토리얼 중 레벨업이 되면 저장해 놓는다.
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString("pending_reward_char_key")))
            {
                if (PELNOLIOCustom.IsChinaOpenMarket() == true)
                {
                    PopupUIManager.Shared.CreatePopup(PopupType.LevelUpRewardUI_Scroll, true);
                    
                }
                else
                {
                    PopupUIManager.Shared.CreatePopup(PopupType.LevelUpRewardUI, true);
                }
            }
            else
            {

                NoviceSupportRewardDefinition[] infos = LocalDatabase.Shared.GetDefinitions<NoviceSupportRewardDefinition>();

                if (!LevelUpRewardUI.OpenedOnce && PlayerInfo.Shared.Level < infos[infos.Length - 1].RewardReachLevel
                && CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString(), ECUTSCENE_TIMING.AT_LOBBY))
                {
                    if (PELNOLIOCustom.IsChinaOpenMarket() == true)
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.LevelUpRewardUI_Scroll, true);
                    }
                    else
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.LevelUpRewardUI, true);
                    }
                }
            }
        }
        ExecutePopupProcess();
    }

    public void AttendencePopup()
    {
        if (AttendanceManager.Shared.Type == AttendanceManager.TYPE.UNKNOWN || AttendanceManager.Shared.IsTimeToCheck())
        {
            AttendanceManager.Shared.NetRequest_CheckAttendance(() =>
            {
                if (!AttendanceManager.Shared.AlreadyAttended)
                {
                    AttendanceManager.Shared.OpenPopupUI();
                    AttendanceManager.Shared.AlreadyAttended = true;
                }

                ExecutePopupProcess();
            });
        }
        else
        {
            ExecutePopupProcess();
        }
    }

    public void AttendenceEventPopup()
    {

        if (!AttendanceEventManager.Shared.InitAttendance || AttendanceEventManager.Shared.IsTimeToCheck())
        {
            AttendanceEventManager.Shared.NetRequest_CheckAttendanceEvent(() =>
            {
                if (!AttendanceEventManager.Shared.AlreadyAttended && !AttendanceEventManager.Shared.CompleteAttended)
                {
                    AttendanceEventManager.Shared.OpenPopupUI();
                    AttendanceEventManager.Shared.AlreadyAttended = true;
                }

                ExecutePopupProcess();
            });
        }
        else
        {
            ExecutePopupProcess();
        }
    }

    private void CheckEpisodeBonus()
    {
        if (!string.IsNullOrEmpty(DataCaches.LastStageId) && DataCaches.ExistStageReward && DataCaches.LastSuccess
            && PlayerInfo.Shared.RewardedItemList.Contains(DataCaches.LastStageId))
        {
            EpisodeBonusData definition = LocalDatabase.Shared.GetDefinition<EpisodeBonusData>(DataCaches.LastStageId);
            if (definition != null)
            {
                EpisodeBonusUI uiEpisode = PopupUIManager.Shared.CreatePopup(PopupType.EpisodeBonusUI, false).GetComponent<EpisodeBonusUI>();
                uiEpisode.SetPopup(definition, true);
            }
        }

        ExecutePopupProcess();
    }

    private void CheckJoinRaidReserved()
    {
        if (!RaidListData.CheckCanPlay((string)NativeURIParser.Shared.Params[0]))
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_BOSS_INVITE_CANNOT_ENTER_TITLE"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_BOSS_INVITE_NOT_CLEAR_STAGE_DESC"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                             SimpleMessageBoxPopup.Style.CONFIRM);

            NativeURIParser.Shared.Clear();
            return;
        }

        StageDefinition stage_definition = LocalDatabase.Shared.GetDefinition<StageDefinition>((string)NativeURIParser.Shared.Params[0]);

        if (PlayerInfo.Shared.HeartsCount < stage_definition.HeartNeed)
        {
            var popup = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm, true).GetComponent<ShopConfirmUI>();
            popup.CostStr = GlobalSettingData.Shared.RefillCost.ToString();
            popup.spriteCostType.SetSprite("ui_icon_crystal_01");                
            popup.spriteItem.SetSprite("ui_item_heart_d");
            popup.txtItemName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MEAT_PREFIX"), PlayerInfo.Shared.HeartsMax);                

            popup.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_TITLE");
            popup.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY");
            popup.SetCostStyle(GoodsType.JEWEL);

            popup.OnClose += delegate(Popup p, PopupResult result)
            {
                switch (result)
                {
                    case PopupResult.CANCEL:
                        NativeURIParser.Shared.Clear();
                        break;

                    case PopupResult.OK:
                        {
                            // HP 부족하면 구입 유도한다.
                            if (UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.RefillCost) == true)
                            {
                                Hashtable param = NetHelper.PlayerIdParam;
                                NetCommunicator.NewRequest("refill_heart", param, "RefillHeart"
                                    , null, delegate (NetCommunicator.Response res)
                                    {
                                        if (res.IsSucceed == true)
                                        {
                                            ForceJoinRaid(stage_definition);
                                        }
                                    }).Call(true);

                                PlayerDataTracker.Shared.UpdatePlayerTrackingList(
                                        PlayerTrackingType.USER_ATTAINMENT,
                                        PlayerTrackingType.USER_BUY_TIME,
                                        PlayerTrackingType.USE_RESOURCES
                                        );
                            }
                            else
                            {
                                NativeURIParser.Shared.Clear();
                            }
                        }
                        break;
                }

                p.Exit();    
            };
        }
        else
        {
            ForceJoinRaid(stage_definition);
        }
    }

    private void ForceJoinRaid(StageDefinition definition)
    {
        DungeonSelectUI.chapterID = definition.ChapterID;
        DungeonSelectUI.stageID = definition.ID;

        var popup = PopupUIManager.Shared.CreatePopup(PopupType.PartySelectUI, true).GetComponent<PartySelectUI>();
        popup.Set(PartySelectUI.UIType.RAID);
        popup.SetDungeon(definition);
        popup.OnExit = () => { NativeURIParser.Shared.Clear(); };
        popup.OnStartBtn +=
            delegate()
            {
                NetCommunicator.NewRequest("get_simpleplayerinfo", NetHelper.PlayerIdParam, "RefreshInfo",
                null, delegate(NetCommunicator.Response res)
                {
                    if (GoogleAuthenticated == false)
                    {
                        ServerError.CreateErrorPopup(
                            TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DUNGEON_CHECK_LOGIN_TITLE"),
                            TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DUNGEON_CHECK_LOGIN_DESC"),
                            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                            SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.LoginGPGS, ServerError.ErrorHandler.None
                        );
                        return;
                    }

                    RaidUI.Shared = PopupUIManager.Shared.CreatePopup(PopupType.Raid, true).GetComponent<RaidUI>();
                    RaidUI.Shared.Set(definition);

                    if (NativeURIParser.Shared.Type == NativeURIParser.TYPE.JOIN_RAID)
                    {
                        RaidRoomSelect.Shared = PopupUIManager.Shared.CreatePopup(PopupType.RaidRoom, true).GetComponent<RaidRoomSelect>();
                        RaidRoomSelect.Shared.SetInputText(NativeURIParser.Shared.Params[1].ToString());
                    }
                }).Call(true); 
            };

        
    }
    private void Start()
    {
        PreparePopup();
        gachaArrowAnim.gameObject.SetActive(false);
        if (OnStart != null)
        {
            OnStart();
            OnStart = null;
        }

        if (_lobbyUnlockChecker != null)
            _lobbyUnlockChecker.CheckUnlockContents();

        CheckOnPvP();

        tk2dUIManager.Instance.InputEnabled = false;

        MuInterval.NextFrameOnceUnique(CheckCutscene);
    }

    private void OnDestroy()
    {
        

        VillageUnit gom = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_GYPSI_PORTER);
        VillageUnit girl = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_GYPSI_GIRL);        

        if (gom != null)
        {
            gom.Free();
        }
        if (girl != null)
        {
            girl.Free();
        }


        CameraTouchHelper.OnTouchMoved -= TouchMove;
        CameraTouchHelper.OnTouchEnded -= TouchEnd;
        CameraTouchHelper.OnTouchBegan -= TouchBegin;
        LobbyUIManager.OnStart = null;

        VFXObject.ClearAll();

        NPCManager.Shared.Dispose();

        allBreadCollection = null;
        allAddStatCollection = null;
		allRingCollection = null;

        _shared = null;
    }

    private void Update()
    {
        if (NativeURIParser.Shared._isExist && IsTutorialFinished)
        {
            if (NativeURIParser.Shared.Type == NativeURIParser.TYPE.JOIN_RAID)
            {
                CheckJoinRaidReserved();
            }
            NativeURIParser.Shared._isExist = false;
        }

        if (Input.GetKeyDown(KeyCode.Escape) && !LCKeyboard.IsVisible && PopupUIManager.Shared.ExitButtonEnable && !inskill)
        {
            if (!PopupUIManager.Shared.ExitPopup() && ! PopupUIManager.Shared.HasActivePopup)
            {
                if (PlayerInfoBar.Shared.googleToggleBtn.IsOn)
                {
                    PlayerInfoBar.Shared.googleToggleBtn.IsOn = false;
                }
                else
                {
                    LSAndroidPlugin.ToggleQuitPop();
                }
            }
        }
        else if (inconseqgacha && Input.GetKeyDown(KeyCode.Escape))
        {
            ServerError.CreateErrorPopup(
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_REPEAT8_SKIP_TITLE"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_REPEAT8_SKIP_DESC"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                SimpleMessageBoxPopup.Style.OK_CANCEL, ServerError.ErrorHandler.GOTOSHOP_GACHA
            );
        }

        if (IsMove == false && snapBackVelocity != 0f)
        {
            float delta = snapBackVelocity * tk2dUITime.deltaTime * swipeSpeed;
            if (snapBackVelocity > 1f || snapBackVelocity < -1f)
            {
                if (CanMove(delta))
                {
                    snapBackVelocity = Mathf.Lerp(snapBackVelocity, 0f, tk2dUITime.deltaTime * 2.5f);
                    HomeTranslateX(delta);
                }
                else
                    snapBackVelocity = 0f;
            }
            else
                snapBackVelocity = 0f;
        }

        VFXObject.AdvanceVFXs(Time.deltaTime);
        NPCManager.Shared.AdvanceTime(Time.deltaTime);
        CheckItemDeliveryTime();
    }
    float snapBackVelocity = 0f;
    float stationaryTime = 0.0f;

    private Vector3 _swipeScrollingPressDownStartScreenPos = Vector3.zero;

    public void TouchMove(TouchFinger finger)
    {
        if (PopupUIManager.Shared.HasActivePopup || forceStop)
            return;

        if (finger.totalDraggedLength > 10f)
            IsMove = true;

        float mXDelta = _swipeScrollingPressDownStartScreenPos.x - finger.ScreenPosition.x;
        if (Mathf.Abs(mXDelta) > _kSWIPE_SCROLLING_FIRST_SCROLL_THRESHOLD && tk2dUIManager.Instance.PressedUIItem != null)
        {
            tk2dUIManager.Instance.PressedUIItem.Exit();
        }

        if (CanMove(finger.WorldDelta.x))
        {
            HomeTranslateX(finger.WorldDelta.x);

            if (finger.WorldDelta.x == 0f || finger.touch.phase == TouchPhase.Stationary)
            {
                stationaryTime += Time.deltaTime;
                if (maxStationaryTime < stationaryTime)
                    snapBackVelocity = 0f;
            }
            else
            {
                snapBackVelocity = finger.WorldDelta.x;
                stationaryTime = 0f;
            }
        }
    }

    public void TouchBegin(TouchFinger finger)
    {
        _swipeScrollingPressDownStartScreenPos = finger.ScreenPosition;
    }
    
    private void TouchEnd(TouchFinger finger, bool is_tap)
    {
        IsMove = false;

        if (PopupUIManager.Shared.HasActivePopup)
            return;
    }

    public void HomeTranslateX(float delta)
    {
        castleObject.Translate(delta, 0, 0);
        castleWallObject.Translate(delta * kWALL_SPEED_RATIO, 0, 0);
        mountainObject.Translate(delta * kMOUNTAIN_SPEED_RATIO, 0, 0);
        if(CastleObject.transform.localPosition.x <= -1754 && PlayerInfoBar.Shared.EnableDirectBtnGroup == PlayerInfoBar.BtnGroupStatus.Town)
        {
            PlayerInfoBar.Shared.EnableDirectBtnGroup = PlayerInfoBar.BtnGroupStatus.Stage;
        }
        else if(CastleObject.transform.localPosition.x > -1754 && PlayerInfoBar.Shared.EnableDirectBtnGroup == PlayerInfoBar.BtnGroupStatus.Stage)
        {
            PlayerInfoBar.Shared.EnableDirectBtnGroup = PlayerInfoBar.BtnGroupStatus.Town;
        }
    }

    public void HomeForceMoveX(float delta)
    {
        castleObject.AddLocalX(delta);
        castleWallObject.AddLocalX(delta * kWALL_SPEED_RATIO);
        mountainObject.AddLocalX(delta * kMOUNTAIN_SPEED_RATIO);
        if (CastleObject.transform.localPosition.x <= -1754 && PlayerInfoBar.Shared.EnableDirectBtnGroup == PlayerInfoBar.BtnGroupStatus.Town)
        {
            PlayerInfoBar.Shared.EnableDirectBtnGroup = PlayerInfoBar.BtnGroupStatus.Stage;
        }
        else if (CastleObject.transform.localPosition.x > -1754 && PlayerInfoBar.Shared.EnableDirectBtnGroup == PlayerInfoBar.BtnGroupStatus.Stage)
        {
            PlayerInfoBar.Shared.EnableDirectBtnGroup = PlayerInfoBar.BtnGroupStatus.Town;
        }
    }

    public void HomeTranslateY(float delta)
    {
        castleObject.Translate(0, delta, 0);
        castleWallObject.Translate(0, delta, 0);
        mountainObject.Translate(0, delta, 0);
    }

    public float CalcNearbyValueBetween(float num1, float num2, float target)
    {
        return (num1 + num2) * 0.5f > target ? Mathf.Min(num1, num2) : Mathf.Max(num1, num2);
    }
    private bool CanMove(float delta)
    {
        float move_x = castleObject.position.x + delta;
        if (move_x > kWORLD_POS_MAX || move_x < kWORLD_POS_MIN)
        {
            HomeForceMoveX(Mathf.Clamp(move_x, kWORLD_POS_MIN, kWORLD_POS_MAX) - castleObject.position.x);
            return false;
        }
        return true;
    }

    private VoidDelegate onMoveEnd;
    public void MoveGrid(LobbyState state, VoidDelegate on_move_end)
    {
        IsMove = false;

        onMoveEnd = on_move_end;
        snapBackVelocity = 0f;
        StopCoroutine("Co_MoveGrid");
        StartCoroutine("Co_MoveGrid", -positions[(int)state].localPosition.x);
    }
    public void MoveGrid(float pos, VoidDelegate on_move_end)
    {
        IsMove = false;

        onMoveEnd = on_move_end;
        snapBackVelocity = 0f;
        StopCoroutine("Co_MoveGrid");
        StartCoroutine("Co_MoveGrid", -pos);
    }

    public void MoveFront()
    {
        IsMove = false;
        snapBackVelocity = 0f;
        HomeForceMoveX(kWORLD_POS_MAX_GACHA - castleObject.position.x);
    }

    public void ForceMoveGrid(LobbyState state)
    {
        IsMove = false;
        snapBackVelocity = 0f;
        float goal = -positions[(int)state].localPosition.x;
        HomeForceMoveX(goal - castleObject.position.x);
    }

    private IEnumerator Co_MoveGrid(float goal)
    {
        tk2dUIManager.Instance.InputEnabled = false;

        while (goal != castleObject.position.x)
        {
            float moveDelta = Mathf.Lerp(castleObject.position.x, goal, SwipeSpeed * Time.deltaTime) - castleObject.position.x;
            if (forceStop || CanMove(moveDelta))
            {
                if (Mathf.Abs(moveDelta) >= 1)
                {
                    HomeTranslateX(moveDelta);
                }
                else
                    break;
            }
            else
                break;

            yield return null;
        }

        tk2dUIManager.Instance.InputEnabled = true;

        if (onMoveEnd != null)
        {
            onMoveEnd();
            onMoveEnd = null;
        }

        yield return null;
    }

    private void HandleResponse(NetCommunicator.Response res)
    {
        if (res.IsSucceed == true)
        {
            StartAnimation(SceneType.BATTLE);
        }
    }

    private SceneType _loadSceneType;
    public void StartAnimation(SceneType loadSceneType = SceneType.BATTLE)
    {
        MoveGrid(LobbyState.Party, null);
        _loadSceneType = loadSceneType;
        EnableCurtain();
    }

    public void EnableCurtain()
    {
        blackCurtainAnim.Reset();
        blackCurtainAnim.PlayForward();
        blackCurtainAnim.collider.enabled = true;
    }

    public void EndStartAnim()
    {
        if (_loadSceneType == SceneType.Dungeon)
        {
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.Dungeon;
            BattleWorldManager.CurrentSceneType = SceneType.Dungeon;
            DataCaches.LastChapterType = ECHAPTER_TYPE.DUNGEON;
            DataCaches.LastChapterId = DungeonSelectUI.chapterID;
            DataCaches.LastStageId = DungeonSelectUI.stageID;
            DataCaches.LastSuccess = false;
        }
        else if (_loadSceneType == SceneType.PVP)
        {
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.PVP;
            BattleWorldManager.CurrentSceneType = SceneType.PVP;
            DataCaches.LastChapterType = ECHAPTER_TYPE.NONE;
            DataCaches.LastChapterId = string.Empty;
            DataCaches.LastStageId = string.Empty;
            DataCaches.LastSuccess = false;
        }
        else if (_loadSceneType == SceneType.Soul)
        {
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.Soul;
            BattleWorldManager.CurrentSceneType = SceneType.Soul;
            DataCaches.LastChapterType = ECHAPTER_TYPE.SUBSCENARIO;
            DataCaches.LastChapterId = SoulSelectUI.chapterID;
            DataCaches.LastStageId = SoulSelectUI.stageID;
            DataCaches.LastSuccess = false;
        }
        else if (_loadSceneType == SceneType.TW)
        {
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.TW;
            BattleWorldManager.CurrentSceneType = SceneType.TW;
            DataCaches.LastChapterType = ECHAPTER_TYPE.NONE;
            DataCaches.LastChapterId = string.Empty;
            DataCaches.LastStageId = string.Empty;
            DataCaches.LastSuccess = false;
        }
        else if (_loadSceneType == SceneType.Secret)
        {
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.Secret;
            BattleWorldManager.CurrentSceneType = SceneType.Secret;
            DataCaches.LastChapterType = ECHAPTER_TYPE.NONE;
            DataCaches.LastChapterId = SecretDungeonSelectUI.chapterID;
            DataCaches.LastStageId = SecretDungeonSelectUI.stageID;
            DataCaches.LastSuccess = false;
            StageSelectUIManager.chapterID = SecretDungeonSelectUI.chapterID;
            StageSelectUIManager.stageID = SecretDungeonSelectUI.stageID;
        }
        else
        {
            GlobalSceneManager.Shared.CurrentSceneType = SceneType.BATTLE;
            BattleWorldManager.CurrentSceneType = SceneType.BATTLE;
            DataCaches.LastChapterType = ECHAPTER_TYPE.NONE;
            DataCaches.LastChapterId = StageSelectUIManager.chapterID;
            DataCaches.LastStageId = StageSelectUIManager.stageID;
            DataCaches.LastSuccess = false;
        }
    }

    [SerializeField]
    private LobbyUnlockChecker _lobbyUnlockChecker;

    public void PlayTutorial()
    {
        var msg_popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, false).GetComponent<SimpleMessageBoxPopup>();
        msg_popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_IN_NAME");
        msg_popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_IN_DESC");
        msg_popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
        msg_popup.OnClose += delegate(Popup p, PopupResult result)
        {
            p.Exit();

            var tuto_popup = PopupUIManager.Shared.CreatePopup(PopupType.Tutorial, false).GetComponent<TutorialUIManager>();
            tuto_popup.tutorialEndEvent += delegate()
            {
                var end_msg_popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, false).GetComponent<SimpleMessageBoxPopup>();
                end_msg_popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_OUT_NAME");
                end_msg_popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTO_OUT_DESC");
                end_msg_popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
                end_msg_popup.OnClose += delegate(Popup end_popup, PopupResult end_result)
                {
                    PlayerInfo.Shared.IsTutorial = true;

                    Hashtable param = NetHelper.PlayerIdParam;

                    NetCommunicator.NewRequest("set_tutorial", param, "Tutorial_End",
                    null, delegate(NetCommunicator.Response res)
                    {
                        end_popup.Exit();
                    }).Call(true);
                };
            };
        };
    }

    public void GoToBattle(VoidDelegate del)
    {
        MoveGrid(LobbyState.PVP, del);
    }

    public void tk2dEvent_GoToBattle()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        MoveGrid(LobbyState.PVP, null);
    }

    public void tk2dEvent_GoToTown()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        MoveGrid(LobbyState.Party, null);
    }

    void tk2dEvent_Alience()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        MoveGrid(LobbyState.Rune, null);
    }

    public void tk2dEvent_Rune()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_SKILL_EQUIP.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_RUNE");
            return;
        }

        if(PlayerInfo.Shared.playableEpisodeSeasonNumber >= 3)
        {
            if(PlayerInfo.Shared.playableChapterNumber > 1 || PlayerInfo.Shared.playableStageNumber > 1)
            {
                if(!PlayerCutsceneData.Contains("EP6_NPC_SKILL_WAR"))
                {
                    DialogueManager DM = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue, true).GetComponent<DialogueManager>();
                    DM.Play("DIALOGUES_SKILL_WAR", delegate()
                    {
                        if (DM != null)
                            DM.Exit();
                        NetRequest_SetPlayerCutscene("EP6_NPC_SKILL_WAR", delegate()
                        {
                            NPCManager.Shared.RemoveNPC(NPCManager.NPC_ID.NPC_RUNE);
                            NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_RUNE);

                            MoveGrid(LobbyState.Rune, () =>
                            {
                                PopupUIManager.Shared.CreatePopup(PopupType.Rune, false);
                            });
                        }, true);
                    });

                    return;
                }
            }
        }

        MoveGrid(LobbyState.Rune, () =>
        {
            PopupUIManager.Shared.CreatePopup(PopupType.Rune, false);
        });
    }

    public void tk2dEvent_Rune_ForTuto(VoidDelegate del)
    {
        MoveGrid(LobbyState.Rune, del);
    }

    void tk2dEvent_Library()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        PopupUIManager.Shared.CreatePopup(PopupType.Library, false);
    }

    void OpenSetting()
    {
        PopupUIManager.Shared.CreatePopup(PopupType.Setting, false);
    }

    void tk2dEvent_Dictionary()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        PopupUIManager.Shared.CreatePopup(PopupType.CollectionUI, false);
    }

    void tk2dEvent_WeaponDictionary()
    {        
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        PopupUIManager.Shared.CreatePopup(PopupType.WeaponCollectionUI, false);
    }

    void tk2dEvent_CutsceneReview()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        PopupUIManager.Shared.CreatePopup(PopupType.CutsceneCollectionUI, false);
    }

    void tk2dEvent_Friend()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_FRIEND.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_FRIEND");
            return;
        }

        MoveGrid(LobbyState.Friend, delegate()
        {
            PopupUIManager.Shared.CreatePopup(PopupType.Friend, true);
        });
    }    

    void tk2dEvent_Shop()
    {
        Googlepriceinfo.GetProductInfos();

        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_SHOP.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_SHOP");
            return;
        }

        if (PlayerCutsceneData.Contains("SQ_82") && !PlayerCutsceneData.Contains("EP6_NPC_SHOP_WAR"))
        {
            DialogueManager DM = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue, true).GetComponent<DialogueManager>();
            DM.Play("DIALOGUES_SHOP_WAR", delegate()
            {
                if (DM != null)
                    DM.Exit();
                NetRequest_SetPlayerCutscene("EP6_NPC_SHOP_WAR", delegate()
                {
                    ShopCategoryDefinition.Refresh(OpenShopPopup);
                }, true);
            });
        }
        else
        {
            ShopCategoryDefinition.Refresh(OpenShopPopup);
        }
    }

    public void tk2dEvent_Bakery()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_BAKERY");
            return;
        }

        if (PlayerCutsceneData.Contains("SQ_82") && !PlayerCutsceneData.Contains("EP6_NPC_BREAD_WAR"))
        {
            DialogueManager DM = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue, true).GetComponent<DialogueManager>();
            DM.Play("DIALOGUES_BREAD_WAR", delegate()
            {
                if (DM != null)
                    DM.Exit();
                NetRequest_SetPlayerCutscene("EP6_NPC_BREAD_WAR", delegate()
                {
                    OpenBakeryPopup();
                }, true);
            });
        }
        else
        {
            OpenBakeryPopup();
        }
    }

    private void OpenBakeryPopup()
    {
        NetCommunicator.NewRequest("get_breadpurchase_status", NetHelper.PlayerIdParam, "get_breadpurchase_status", null).Call(true);

        NetCommunicator.NewRequest("get_oven_remaintime", NetHelper.PlayerIdParam, "get_oven_remain_time",
            null, delegate (NetCommunicator.Response res)
            {
                if (res.IsSucceed == true)
                {
                    Hashtable hash = res.JsonHash["oven_remain_time"] as Hashtable;
                    PlayerInfo.Shared.BakingID = (string)hash["oven_id"];
                    PlayerInfo.Shared.bakingRemainTime = (float)hash["remain_seconds"];

                    MoveGrid(LobbyState.BakeryPos, () =>
                    {
                        BakeryUIManager popup = PopupUIManager.Shared.CreatePopup(PopupType.Bakery, false).GetComponent<BakeryUIManager>();
                        popup.Setup();
                    });
                }
            }).Call(true);
    }

    public void tk2dEvent_BakeryForTuto(VoidDelegate del)
    {
        MoveGrid(LobbyState.Bakery, del);
    }

    public void tk2dEvent_BakeryPosForTuto(VoidDelegate del)
    {
        MoveGrid(LobbyState.BakeryPos, del);
    }

    public void tk2dEvent_Shop_ForTuto(VoidDelegate del)
    {
        MoveGrid(LobbyState.Shop, del);
    }

    public void tk2dEvent_Quest()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_QUEST");
            return;
        }
    }

    public void tk2dEvent_Quest_ForTuto(VoidDelegate del)
    {

    }

    void tk2dEvent_SisterRoom()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_SISROOM.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_SISROOM");
            return;
        }

        MoveGrid(LobbyState.Sister, delegate()
        {
            SisterRoomController popup = PopupUIManager.Shared.CreatePopup(PopupType.SisterRoom, false).GetComponent<SisterRoomController>();
            popup.OnVillageMode();
        });
    }

    public void tk2dEvent_Sistroom_ForTuto(VoidDelegate del)
    {
        MoveGrid(LobbyState.Sister, del);
    }

    public void tk2dEvent_UnitManage()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_SHOP.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_PARTY");
            return;
        }

        MoveGrid(LobbyState.Party, () =>
        {
            PopupUIManager.Shared.CreatePopup(PopupType.Party, false);
        });
    }

    public void tk2dEvent_UnitManage(VoidDelegate del)
    {
        MoveGrid(LobbyState.Party, () =>
        {
            PopupUIManager.Shared.CreatePopup(PopupType.Party, false);
            if(del!=null) del();
        });
    }

    public void tk2dEvent_WeaponManage()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_WEAPON_1.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_WEAPON");
            return;
        }

        if (PlayerCutsceneData.Contains("SQ_82") && !PlayerCutsceneData.Contains("EP6_NPC_WEAPON_WAR"))
        {
            DialogueManager DM = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue, true).GetComponent<DialogueManager>();
            DM.Play("DIALOGUES_WEAPON_WAR", delegate()
            {
                if (DM != null)
                    DM.Exit();
                NetRequest_SetPlayerCutscene("EP6_NPC_WEAPON_WAR", delegate()
                {
                    MoveGrid(LobbyState.Forge, () =>
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI, false);
                    });
                }, true);
            });
        }
        else
        {
            MoveGrid(LobbyState.Forge, () =>
            {
                PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI, false);
            });
        }
    }

	public void tk2dEvent_WeaponManage_Ring()
	{        
		if (IsMove)
			return;
		
		if (PopupUIManager.Shared.HasActivePopup)
			return;

        MoveGrid(LobbyState.Forge, () =>
        {
			WeaponManageUI popup = PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI, false).GetComponent<WeaponManageUI>();
			popup.SetViewDataType(WeaponManageUI.VIEW_DATA_TYPE.RING);
		});
	}


    public void tk2dEvent_WeaponManage_ForTuto(VoidDelegate del)
    {
        MoveGrid(LobbyState.Forge, del);
    }

    public void tk2dEvent_StageSelect()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        PopupUIManager.Shared.CreatePopup(PopupType.EpisodeSeasonSelectUI, false);
    }

    public void tk2dEvent_PVPSelect()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_PVP.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_PVP");
            return;
        }
    
        if (GlobalSettingData.Shared.IsSmashOpen)
            PopupUIManager.Shared.CreatePopup(PopupType.PvPEntrance, true);
        else
            PopupUIManager.Shared.CreatePopup(PopupType.PvPEntranceWithoutSmash, true);
    }

    public void tk2dEvent_DungeonSelect()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_DOC.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_DOC");
            return;
        }

        resCount = 0;

        NetCommunicator.NewRequest("get_dungeon", NetHelper.PlayerIdParam, "get_dungeon",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                HandleResponseDungeon();
            }
        }).Call(true);

        NetCommunicator.NewRequest("get_playable_dungeon", NetHelper.PlayerIdParam, "get_playable_dungeon",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                HandleResponseDungeon();
            }
        }).Call(true);
    }

    public void tk2dEvent_DungeonSelect(VoidDelegate del)
    {
        MoveGrid(LobbyState.PVP, () =>
        {
            resCount = 0;

            NetCommunicator.NewRequest("get_dungeon", NetHelper.PlayerIdParam, "get_dungeon",
            null, delegate (NetCommunicator.Response res)
            {
                if (res.IsSucceed == true)
                {
                    HandleResponseDungeon();
                    if (del != null) del();
                }
            }).Call(true);

            NetCommunicator.NewRequest("get_playable_dungeon", NetHelper.PlayerIdParam, "get_playable_dungeon",
            null, delegate (NetCommunicator.Response res)
            {
                if (res.IsSucceed == true)
                {
                    HandleResponseDungeon();
                }
            }).Call(true);
        });
    }

    public void tk2dEvent_RaidSelect()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!GlobalSettingData.Shared.IsRaidOpen)
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_DUNGEON_RAID_NOT_YET");
            return;
        }

        if (!GlobalSettingData.Shared.IsMCDF_ON)
        {
            CreatePopup("TEXT_PVPINFO_BUTTON_NOADMITTED", "TEXT_MCDF_OFF_DESC");
            return;
        }

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.RAID_UNLOCK.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_RAID");
            return;
        }

        resCount = 0;

        NetCommunicator.NewRequest("get_raid", NetHelper.PlayerIdParam, "get_raid",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                HandleResponseDungeon(false);
            }
        }).Call(true);

        NetCommunicator.NewRequest("get_playable_dungeon", NetHelper.PlayerIdParam, "get_playable_dungeon",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                HandleResponseDungeon(false);
            }
        }).Call(true);

        EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 11);
    }

    private int resCount = 0;
    private static bool isTimeOutItemDelivery = true;
    int reqItemDeliveryRetryCnt = 0;
    float reqItemDeliveryTime = 0.0f;
    const float REQ_ITEM_DELIVERY_LIMIT_TIME = 15.0f;

    void HandleResponseDungeon(bool isDungeon = true)
    {
        resCount++;
        if (resCount == 2)
        {
            DungeonMeta popup = PopupUIManager.Shared.CreatePopup(PopupType.DungeonMeta, false).GetComponent<DungeonMeta>();
            popup.SetViews(isDungeon);
        }
    }
    
    void tk2dEvent_MailSelect()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (LSHSPController.Shared.NeedReLoginHSP)
        {
            LSHSPController.Shared.AutoLogin(() =>
            {
                CheckHSPItemDelivery();
            });
        }
        else
        {
            CheckHSPItemDelivery();
        }
    }

    void CheckHSPItemDelivery()
    {
        LSHSPCallbackManager.CallbackReqItemDelivery request_callback = new LSHSPCallbackManager.CallbackReqItemDelivery();
        request_callback.onFinished = delegate (HSPResult result, List<HSPItemDelivery.HSPItemInfo> list)
        {   
            if (isTimeOutItemDelivery == false)
            {
                if (result.IsSuccess() == false)
                {
                    if (++reqItemDeliveryRetryCnt < 3)
                    {
                        reqItemDeliveryTime = Time.time;
                        isTimeOutItemDelivery = false;
                        HSPItemDelivery.RequestItemDelivery(request_callback);
                        return;
                    }
                }

                isTimeOutItemDelivery = true;

                ShotLoading.Shared.Decrease();
                OpenMailPopup();
            }
        };

        reqItemDeliveryRetryCnt = 0;
        reqItemDeliveryTime = Time.time;
        isTimeOutItemDelivery = false;

        ShotLoading.Shared.Increase();
        HSPItemDelivery.RequestItemDelivery(request_callback);
    }

    void CheckItemDeliveryTime()
    {
        if(isTimeOutItemDelivery == false)
        {
            if(Time.time - reqItemDeliveryTime > REQ_ITEM_DELIVERY_LIMIT_TIME)
            {
                isTimeOutItemDelivery = true;

                ShotLoading.Shared.Decrease();
                OpenMailPopup();
            }
        }
    }

    public void tk2dEvent_Gipsy()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (PlayerCutsceneData.Contains("SQ_82") && !PlayerCutsceneData.Contains("EP6_NPC_GYPSI_WAR"))
        {
            DialogueManager DM = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue, true).GetComponent<DialogueManager>();
            DM.Play("DIALOGUES_GYPSI_WAR", delegate()
            {
                if (DM != null)
                    DM.Exit();
                NetRequest_SetPlayerCutscene("EP6_NPC_GYPSI_WAR", delegate()
                {
                    OpenGipsyPopup();
                }, true);
            });
        }
        else
        {
            OpenGipsyPopup();
        }
    }

    void OpenGipsyPopup()
    {
        NetCommunicator.NewRequest("get_playergypsishop", NetHelper.PlayerIdParam, "get_player_gipsy",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                GipsyShopData gsdCheck = GipsyShopData.Get();
                if (gsdCheck != null && gsdCheck.Dic != null && gsdCheck.Dic.Count > 1)
                {
                    MoveGrid(BtnGipsy2.transform.localPosition.x, () =>
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.Gipsy, false);
                    });

                }
                else
                    SetGipsy();
            }
        }).Call(true);
    }

    public void tk2dEvent_Gipsy_ForTuto(VoidDelegate onSucceed, VoidDelegate onFailed)
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        NetCommunicator.NewRequest("get_playergypsishop", NetHelper.PlayerIdParam, "get_player_gipsy",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                GipsyShopData gsdCheck = GipsyShopData.Get();
                if (gsdCheck != null && gsdCheck.Dic != null && gsdCheck.Dic.Count > 1)
                {
                    MoveGrid(BtnGipsy2.transform.localPosition.x, () =>
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.Gipsy, false);
                        if (onSucceed != null)
                            onSucceed();
                    });

                }
                else
                {
                    if (onFailed != null)
                        onFailed();
                }
                
            }
            else if(onFailed != null)
            {
                onFailed();
                onFailed = null;
            }
        }).Call(true);
    }

    private void tk2dEvent_Practice_Temp()
    {
        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.PRACTICE_UNLOCK.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_PRACTICE");
            return;
        }

        PartySelectUI popup = PopupUIManager.Shared.CreatePopup(PopupType.PartySelectUI, true).GetComponent<PartySelectUI>();
        popup.Set(PartySelectUI.UIType.PRACTICE);
        popup.SetPractice();
        popup.OnStartBtn += () =>
            {
                blackCurtainAnim.collider.enabled = true;

                GlobalSceneManager.Shared.CurrentSceneType = SceneType.Practice;
                BattleWorldManager.CurrentSceneType = SceneType.Practice;
                DataCaches.LastChapterType = ECHAPTER_TYPE.NONE;
                DataCaches.LastChapterId = string.Empty;
                DataCaches.LastStageId = string.Empty;
                DataCaches.LastSuccess = false;
            };

        EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 8);
    }
    private bool GoogleAuthenticated
    {
        get
        {
            return Social.Active.localUser.authenticated;
        }
    }

    public void tk2dEvent_Soul()
    {
        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.SOUL_UNLOCK.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_SOUL");
            return;
        }

        Hashtable param = new Hashtable();
        param.Add("chapter", SoulSelectUI.chapterID);
        param.Add("country", EtcUtils.GetCountryCode());

        NetCommunicator.NewRequest("get_playable_subscenario", NetHelper.PlayerIdParam, "get_playable_soul", null).Call(true);
        NetCommunicator.NewRequest("get_fos_target", param, "get_soul_list",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                SoulSelectUI popup = PopupUIManager.Shared.CreatePopup(PopupType.SoulSelectUI, false).GetComponent<SoulSelectUI>();
                popup.Set(res.JsonHash);
            }
        }).Call(true);

        EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 10);
    }

    public void tk2dEvent_Soul_forTuto()
    {
        Hashtable param = new Hashtable();
        param.Add("chapter", SoulSelectUI.chapterID);
        param.Add("country", EtcUtils.GetCountryCode());

        NetCommunicator.NewRequest("get_playable_subscenario", NetHelper.PlayerIdParam, "get_playable_soul", null).Call(true);
        NetCommunicator.NewRequest("get_fos_target", param, "get_soul_list",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                SoulSelectUI popup = PopupUIManager.Shared.CreatePopup(PopupType.SoulSelectUI, false).GetComponent<SoulSelectUI>();
                popup.Set_ForTuto(res.JsonHash);
            }
        }).Call(true);
    }

    public void tk2dEvent_SecretSelect()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_MAP.ToString(),
                                  ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_SECRET");
            return;
        }

        if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_SECRET))
            CheckSecretDungeon(PlaySecretTuto);
        else
        {
            CheckSecretDungeon(OpenSecretDungeonUI);
            EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 9);
        }
    }
    void tk2dEvent_GC()
    {
    }

    public void tk2dEvent_CostumeManage()
    {
        if (IsMove)
            return;

        if (PopupUIManager.Shared.HasActivePopup)
            return;

        PopupUIManager.Shared.CreatePopup(PopupType.CostumeManageUI, false);
    }

    private void CheckOnPvP()
    {
        if (GlobalSceneManager.Shared.prevSceneType == SceneType.PVP)
        {
            float goal = -positions[(int)LobbyState.StageSelect].localPosition.x;
            HomeForceMoveX(goal - castleObject.position.x);

            if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_PVP.ToString(),
                                      ECUTSCENE_TIMING.AT_LOBBY))
            {
                CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_PVP");
                return;
            }

            NetCommunicator.NewRequest("get_pvp_playerinfo", NetHelper.PlayerIdParam, "getpvpplayerinfo"
                , null, delegate (NetCommunicator.Response res)
                {
                    if (res.IsSucceed == true)
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.PvPUI, false);
                    }
                }).Call(true);
            
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(
                                        PlayerTrackingType.WEEKLY_RANK
                                        );

        }

        if (GlobalSceneManager.Shared.prevSceneType == SceneType.TW)
        {
            float goal = -positions[(int)LobbyState.StageSelect].localPosition.x;
            HomeForceMoveX(goal - castleObject.position.x);

            if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.GUARDIAN_UNLOCK.ToString(),
                                      ECUTSCENE_TIMING.AT_LOBBY))
            {
                ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOCK_TITLE"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOTYET_GUARDIAN"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                             SimpleMessageBoxPopup.Style.CONFIRM);

                return;
            }

            NetCommunicator.NewRequest("get_pvp_playerinfo", NetHelper.PlayerIdParam, "getpvpplayerinfo"
                , null, delegate (NetCommunicator.Response res)
                {
                    if (res.IsSucceed == true)
                    {
                        PvPWavesPartySelect partySelect = PopupUIManager.Shared.CreatePopup(PopupType.PvPWavesPartySelect, true).GetComponent<PvPWavesPartySelect>();

                        partySelect.OnStartBtn +=
                                delegate ()
                                {
                                    TWLobbyUIManager ui = PopupUIManager.Shared.CreatePopup(PopupType.TWLobbyUI, true).GetComponent<TWLobbyUIManager>();
                                };

                    }
                }).Call(true);

        }
    }

    void CheckCutscene()
    {
        tk2dUIManager.Instance.InputEnabled = true;

        if (PlayerInfo.Shared.playableEpisodeSeasonNumber == 1 && PlayerInfo.Shared.PlayableStageNumber == 1 && PlayerInfo.Shared.PlayableChapterNumber == 1 
            && !PlayerInfo.Shared.IsOpenHardMode(PlayerInfo.Shared.playableEpisodeSeasonNumber))
        {
            if (!CutsceneManager.Inst.TryPlay(string.Empty, ECUTSCENE_TIMING.INTRO_AFTER, OnEnd, true))
            {
                if (!CutsceneManager.Inst.TryPlay_Force("TUTO_GAME_START_1", OnEnd, true))
                    OnEnd();
            }
        }
        else
        {
            CutsceneData.SkipScenarioCutscene();
            CutsceneData.SkipDungeonCutscene();
            CheckScenarioCutscene();
        }
    }

    void CheckScenarioCutscene()
    {
        ESUB_CHAPTER_TYPE difficulty = PlayerInfo.Shared.IsOpenHardMode(PlayerInfo.Shared.playableEpisodeSeasonNumber) ?
                            ESUB_CHAPTER_TYPE.HARD : ESUB_CHAPTER_TYPE.NORMAL;
        int level;
        int chapter;
        if (PlayerInfo.Shared.IsOpenHardMode(PlayerInfo.Shared.playableEpisodeSeasonNumber))
        {
            level = PlayerInfo.Shared.hardStageNumber;
            chapter = PlayerInfo.Shared.hardChapterNumber;
        } 
        else
        {
            level = PlayerInfo.Shared.playableStageNumber;
            chapter = PlayerInfo.Shared.playableChapterNumber;
        }

        if (Config.IsDebug)
        {
            Debug.LogWarning(string.Format("[{2} {0}-{1}] {3}", chapter, level, difficulty, PlayerInfo.Shared.IsAllScenarioCleared));
        }

        string stageId;
        bool isFound = StageDefinition.TryFindStageID(PlayerInfo.Shared.playableEpisodeSeasonNumber, chapter, level, ECHAPTER_TYPE.SCENARIO, difficulty, out stageId);

        if (PlayerInfo.Shared.IsAllScenarioCleared)
        {
            if (!isFound || !CutsceneManager.Inst.TryPlay(stageId, ECUTSCENE_TIMING.ENDING, OnEnd, true))
            {
                CheckSubScenarioCutscene();
            }
        }
        else if (!isFound || !CutsceneManager.Inst.TryPlay(stageId, ECUTSCENE_TIMING.AT_LOBBY, OnEnd, true))
        {
            CheckSubScenarioCutscene();
        }
    }

    void CheckSubScenarioCutscene()
    {
        foreach (var definition in ChapterDefinition.SubScenarioOrderedList)
        {
            if (PlayableSubscenario.ContainsKey(definition.GetDefinitionKeyName()))
            {
                OrderedList<StageDefinition> stages = StageDefinition.GetOrderedListByChapter(definition.GetDefinitionKeyName());
                PlayableSubscenario highest = PlayableSubscenario.GetHighestOpenStatus(definition.GetDefinitionKeyName());
                StageDefinition stage = (highest != null) ? stages.GetItemByPriority(highest.Priority) : null;
                if (stage == null)
                    continue;

                if (Config.IsDebug)
                {
                    Debug.LogWarning(string.Format("[{2} {0}-{1}] {3}", definition.Priority, stage.Priority, definition.Type, PlayerInfo.Shared.IsAllScenarioCleared));
                }

                if (CutsceneManager.Inst.TryPlay(stage.GetDefinitionKeyName(), ECUTSCENE_TIMING.AT_LOBBY, () => { OnEnd(); }, true))
                {
                    return;
                }
            }
        }

        // 아무 컷신도 보여주지 않음.
        OnEnd();
    }

    void CheckDungeonCutscene()
    {
        foreach (var definition in ChapterDefinition.DungeonOrderedList)
        {
            PlayerDungeonData data;
            if (PlayerDungeonData.TryGetValue(definition.GetDefinitionKeyName(), out data))
            {
                OrderedList<StageDefinition> stages = StageDefinition.GetOrderedListByChapter(definition.GetDefinitionKeyName());
                StageDefinition stage = (data.Priority < stages.Count) ? stages.GetItemByPriority(data.Priority) : null;
                if (stage == null)
                    continue;

                if (Config.IsDebug)
                {
                    Debug.LogWarning(string.Format("[{2} {0}-{1}] {3}", definition.Priority, stage.Priority, definition.Type, PlayerInfo.Shared.IsAllScenarioCleared));
                }

                if (CutsceneManager.Inst.TryPlay(stage.GetDefinitionKeyName(), ECUTSCENE_TIMING.AT_LOBBY, () => { OnEnd(); }, true))
                {
                    return;
                }
            }
        }

        // 아무 컷신도 보여주지 않음.
        OnEnd();
    }

    void CheckOnTriggerCutscene()
    {
        CheckOnTriggerCutscene_TUTO_GYPSI();

        if (string.IsNullOrEmpty(Cutscene.Meta.Methods.CurrentCutSceneID) &&
            PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SHOP.ToString()) &&
            !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRIEND.ToString()))
        {
            SimpleTargetFinder.GetTarget("GameStart_Guide").SetActive(true);
            SimpleTargetFinder.GetTarget("EnterStory_Guide").SetActive(true);
        }

        if (string.IsNullOrEmpty(Cutscene.Meta.Methods.CurrentCutSceneID) &&
            PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString()) &&
            !PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SISROOM.ToString()))
        {
            bool hasAcceptedQuest = false;
            bool allQuestsWaiting = true;
            for (int i = 0; i < PlayerInfo.Shared.quest.Count; i++)
            {
                QuestEventData quest = PlayerInfo.Shared.quest[i];
                if (quest != null && quest.remainTime <= 0f)
                {
                    allQuestsWaiting = false;
                    if (quest.isAccepted)
                    {
                        hasAcceptedQuest = true;
                        break;
                    }
                }
            }

            SimpleTargetFinder.GetTarget("Quest_Guide").SetActive(!hasAcceptedQuest && !allQuestsWaiting);
        }

        CheckHeroPassive();
    }

    public void CheckHeroPassive()
    {
        BattleCharacterDefinition definition = HeroGetPassivePopup.CheckHeroPassive(null);
        if (definition != null)
        {
            HeroGetPassivePopup.SendGetPassivePopupCutScene();
        }
    }

    void CheckOnTriggerCutscene_TUTO_GYPSI()
    {
        if (PlayerInfo.Shared.GipsyLaying &&
            !PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_GYPSI.ToString()) &&
            CutsceneData.IsAvailable(CutsceneData.ETUTO_IDS.TUTO_GYPSI.ToString()))
        {
            tk2dUIManager.Instance.InputEnabled = false;
            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_GYPSI.ToString(), CheckOnTriggerCutscene_SQ_MANACAR);
            }, 0.1f);
        }
        else
        {
            CheckOnTriggerCutscene_SQ_MANACAR();
        }
    }

    void CheckOnTriggerCutscene_SQ_MANACAR()
    {
        if (PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_2) &&
            !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_3) &&
            CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_2.ToString()) &&
            CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_3.ToString()))
        {
            CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_3.ToString(), CheckOnTriggerCutscene_TUTO_EXCEED);
        }
        else
        {
            CheckOnTriggerCutscene_TUTO_EXCEED();
        }
    }

    void CheckOnTriggerCutscene_TUTO_EXCEED()
    {
        if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_EXCEED_2) &&
            PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_EXCEED_DATA.ToString()) &&
            CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.TUTO_EXCEED_2.ToString()) &&
            CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.TUTO_EXCEED_DATA.ToString()))
        {
            CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_EXCEED_2.ToString(), CheckOnTriggerCutscene_TUTO_GUARDIAN);
        }
        else
        {
            CheckOnTriggerCutscene_TUTO_GUARDIAN();
        }
    }

    void CheckOnTriggerCutscene_TUTO_GUARDIAN()
    {
        if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_GUARDIAN) &&
            CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.TUTO_GUARDIAN.ToString()) &&
            CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.GUARDIAN_UNLOCK.ToString()) &&
            CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_1.ToString()))
        {
            if (PlayerInfo.Shared.playableEpisodeSeasonNumber >= 2 || PlayerInfo.Shared.IsOpenHardMode(EpisodeSeasonType.EPISODE_1_4) && PlayerInfo.Shared.hardChapterNumber >= 3)
            {
                if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.GUARDIAN_UNLOCK))
                {
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.GUARDIAN_UNLOCK.ToString(), delegate()
                    {
                        CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_1.ToString(), delegate()
                        {
                            CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_GUARDIAN.ToString(), CheckOnTriggerCutscene_SECRET_DUNGEON, false);
                        }, false);
                    }, false);
                }
                else if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_1))
                {
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_1.ToString(), delegate()
                    {
                        CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_GUARDIAN.ToString(), CheckOnTriggerCutscene_SECRET_DUNGEON, false);
                    }, false);
                }
                else
                {
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_GUARDIAN.ToString(), CheckOnTriggerCutscene_SECRET_DUNGEON, false);
                }
            }
            else
            {
                CheckOnTriggerCutscene_SECRET_DUNGEON();
            }
        }
        else
        {
            CheckOnTriggerCutscene_SECRET_DUNGEON();
        }
    }

    void CheckOnTriggerCutscene_SECRET_DUNGEON()
    {
        if (!CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.TUTO_MAP.ToString()) ||
            !CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_2.ToString()))
        {
            OnTutoFinished();
            return;
        }

        if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_MAP))
        {
            if (PlayerInfo.Shared.playableEpisodeSeasonNumber >= 2 || PlayerInfo.Shared.IsOpenHardMode(EpisodeSeasonType.EPISODE_1_4) && (PlayerInfo.Shared.hardChapterNumber >= 3 && PlayerInfo.Shared.hardStageNumber >= 2 || PlayerInfo.Shared.hardChapterNumber >= 4))
            {
                if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_2))
                {
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_2.ToString(), delegate()
                        {
                            CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_MAP.ToString(), OnTutoFinished, false);
                        }, false);
                }
                else
                {
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_MAP.ToString(), OnTutoFinished, false);
                }
            }
            else
            {
                OnTutoFinished();
            }
            return;
        }

        if (!CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.TUTO_SECRET.ToString()))
        {
            OnTutoFinished();
            return;
        }

        if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_SECRET))
        {
            if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT2))
            {
                AddStatItemData[] infos = LocalDatabase.Shared.GetDefinitions<AddStatItemData>();

                if (infos != null && infos.Length > 0)
                {
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT2.ToString(), OnTutoFinished, false);
                }
                else
                {
                    OnTutoFinished();
                }
            }
            else
            {
                OnTutoFinished();
            }
            return;
        }

        if (!CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_4.ToString()))
        {
            OnTutoFinished();
            return;
        }

        if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_4))
        {
            // 비밀 스테이지 깼는지 검색
            bool isContainSecret = false;
            Dictionary<string, int> stageClearInfo;
            if (PlayerTrackingData.Get().PlayerTrackingList.TryGetValue(PlayerTrackingType.STAGE_CLEAR, out stageClearInfo) == true)
            {
                foreach (string key in stageClearInfo.Keys)
                {
                    if (key.StartsWith("STAGE_SECRET"))
                    {
                        isContainSecret = true;
                        break;
                    }
                }
            }

            if (isContainSecret == true)
            {
                CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_4.ToString(), delegate()
                {
                    if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT2) && !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT1))
                    {
                        CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT1.ToString(), OnTutoFinished, false);
                    }
                    else
                    {
                        OnTutoFinished();
                    }
                }, false);

                return;
            }
        }
        else if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT2) && !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT1))
        {
            CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRUIT_ROOT1.ToString(), OnTutoFinished, false);
            return;
        }

        OnTutoFinished();
    }

    void OnEnd()
    {
        if (_lobbyUnlockChecker != null)
            _lobbyUnlockChecker.CheckUnlockContents();

        PlayerDataTracker.Shared.AddPlayerTrackingList();

        CheckCBTBuild();
        
        CheckOnTriggerCutscene();
    }

    public void StartWeaponGachaEvent(string weapon_key, VoidDelegate onFinished = null)
    {
        OwnedWeaponDefinition definition = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(weapon_key);

        CutsceneFlowController controller;
        if (weapon_key == "WEAPON_RESET_COUPON" || definition.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.BAIT)
            controller = PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPON_GACHA_04, true).GetComponent<CutsceneFlowController>();
        else if (definition.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || definition.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LIMITED)
            controller = PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPON_GACHA_03, true).GetComponent<CutsceneFlowController>();
        else
            controller = PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPON_GACHA_01, true).GetComponent<CutsceneFlowController>();
        
        SimpleInputEvent skip = controller.GetComponent<SimpleInputEvent>();
        skip.inputUpEvent = delegate()
        {
            controller.Exit();
            if (onFinished != null)
            {
                onFinished();
                onFinished = null;
            }
        };

        controller.OnSignalEvent = delegate()
        {
            MuInterval.NextFrameOnceUnique(delegate()
            {
                controller.Exit();
                if (onFinished != null)
                {
                    onFinished();
                    onFinished = null;
                }
            });
        };

        controller.Play();
    }
    public void StartItemGachaEvent(VoidDelegate onFinished = null)
    {
        CutsceneFlowController controller = PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPON_GACHA_01, true).GetComponent<CutsceneFlowController>();

        SimpleInputEvent skip = controller.GetComponent<SimpleInputEvent>();
        skip.inputUpEvent = delegate()
        {
            controller.Exit();
            if (onFinished != null)
            {
                onFinished();
                onFinished = null;
            }
        };

        controller.OnSignalEvent = delegate()
        {
            MuInterval.NextFrameOnceUnique(delegate()
            {
                controller.Exit();
                if (onFinished != null)
                {
                    onFinished();
                    onFinished = null;
                }
            });
        };

        controller.Play();
    }

    public void StartGachaEvent(string unit_key)
    {
        GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER_1");

        PrepareCameraEvent();
        MoveFront();

        BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(unit_key);

        float wait;
        if (definition.character.howToGetList.Contains("EVENT"))
        {
            if (definition.character.grade <= 3)
            {
                gachaSQ = PopupUIManager.Shared.CreatePopup(PopupType.SQ_HERO_GACHA_A1, false).GetComponent<CutsceneFlowController>();
                gachaArrowAnim.from = new Vector3(-60f, 20, 0);
                gachaArrowAnim.to = new Vector3(-60f, -20, 0);
                wait = 4.1f;
            }
            else
            {
                gachaSQ = PopupUIManager.Shared.CreatePopup(PopupType.SQ_HERO_GACHA_B1, false).GetComponent<CutsceneFlowController>();
                gachaArrowAnim.from = new Vector3(-73f, 10, 0);
                gachaArrowAnim.to = new Vector3(-73f, -30, 0);
                wait = 4.6f;
            }
        }
        else if (definition.character.howToGetList.Contains("GACHA_GOLDEN"))
        {
            gachaSQ = PopupUIManager.Shared.CreatePopup(PopupType.SQ_HERO_GACHA_B1, false).GetComponent<CutsceneFlowController>();
            gachaArrowAnim.from = new Vector3(-73f, 10, 0);
            gachaArrowAnim.to = new Vector3(-73f, -30, 0);
            wait = 4.6f;
        }
        else if (definition.character.grade <= 3)
        {
            gachaSQ = PopupUIManager.Shared.CreatePopup(PopupType.SQ_HERO_GACHA_A, false).GetComponent<CutsceneFlowController>();
            gachaArrowAnim.from = new Vector3(-60f, 20, 0);
            gachaArrowAnim.to = new Vector3(-60f, -20, 0);
            wait = 4.6f;
        }
        else
        {
            gachaSQ = PopupUIManager.Shared.CreatePopup(PopupType.SQ_HERO_GACHA_B, false).GetComponent<CutsceneFlowController>();
            gachaArrowAnim.from = new Vector3(-73f, 10, 0);
            gachaArrowAnim.to = new Vector3(-73f, -30, 0);
            wait = 4.6f;
        }

        Cutscene_GachaUnitAllocator allocator = gachaSQ.GetComponent<Cutscene_GachaUnitAllocator>();
        allocator.Alloc(definition);

        gachaSQ.transform.parent = castleObject;
        gachaSQ.transform.localPosition = new Vector3(-2020f, -18f, gachaSQ.transform.localPosition.z);

        gachaSQ.Play();

        StartCoroutine("Co_Gacha", wait);
        StartCoroutine("Co_GachaCameraAnim");
    }

    IEnumerator Co_GachaCameraAnim()
    {
        inscene = true;

        float zoom = 1f;
        float delta = 0f;

        Vector3 pos = gachaSQ.transform.position;
        pos.z = tk2dCamera.Instance.transform.position.z;
        tk2dCamera.Instance.transform.position = pos;

        Vector3 target = gachaSQ.transform.position;
        target.y -= 70;
        target.z = pos.z;

        while (delta <= 1f)
        {
            tk2dCamera.Instance.transform.position = Vector3.Lerp(pos, target, delta);
            zoom = Mathf.Lerp(1f, 1.6f, delta);
            delta += Time.deltaTime;

            tk2dCamera.Instance.ZoomFactor = zoom;
            yield return null;
        }

        yield return null;
    }

    IEnumerator Co_Gacha(float wait)
    {
        SimpleInputEvent skip = gachaSQ.GetComponent<SimpleInputEvent>();
        skip.enabled = false;
        while (OnGachaPopupEvent == null)
        {
            wait -= Time.deltaTime;
            if (wait < 0)
            {
                gachaSQ.Pause();
            }
            yield return null;
        }
        skip.enabled = true;
        skip.inputUpEvent = delegate()
        {
            EndCameraEvent();
            tk2dCamera.Instance.transform.position = new Vector3(0, 0, tk2dUIManager.Instance.transform.position.z);
            tk2dCamera.Instance.ZoomFactor = 1f;
            MoveGrid(LobbyState.Shop, null);
            gachaSQ.Exit();
            if (OnGachaPopupEvent != null)
            {
                OnGachaPopupEvent();
                OnGachaPopupEvent = null;
            }
            gachaArrowAnim.cachedTransform.parent = null;
            StopCoroutine("Co_Gacha");
            StopCoroutine("Co_GachaCameraAnim");
            inscene = false;
        };
        yield return new WaitForSeconds(wait < 0 ? 0 : wait);
        gachaSQ.Pause();
        gachaArrowAnim.gameObject.SetActive(true);
        gachaArrowAnim.cachedTransform.parent = gachaSQ.transform;
        gachaArrowAnim.PlayForward();
        skip.enabled = false;
        gachaArrowAnim.GetComponent<SimpleInputEvent>().inputUpEvent = delegate()
        {
            skip.enabled = true;

            AudioManager.Shared.Play("SND_TRAIN_RISING_FORCE");

            gachaArrowAnim.cachedTransform.parent = null;
            gachaArrowAnim.gameObject.SetActive(false);
            gachaSQ.Play();
        };

        bool isRecieveSignalEvent = false;
        gachaSQ.GetComponent<CutsceneFlowController>().OnSignalEvent = delegate ()
        {
            isRecieveSignalEvent = true;
        };

        while (isRecieveSignalEvent == false)
            yield return null;

        EndCameraEvent();
        tk2dCamera.Instance.transform.position = new Vector3(0, 0, tk2dUIManager.Instance.transform.position.z);
        tk2dCamera.Instance.ZoomFactor = 1f;
        skip.enabled = false;
        MoveGrid(LobbyState.Shop, null);
        gachaSQ.Exit();
        if (OnGachaPopupEvent != null)
        {
            OnGachaPopupEvent();
            OnGachaPopupEvent = null;
        }
    }

    private void CreatePopup(string titleID, string messageID)
    {
        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText(titleID),
                                     TextLocaleDefinition.GetCurrentLocaleText(messageID),
                                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                     SimpleMessageBoxPopup.Style.CONFIRM);
    }

    public VoidDelegate OnRuneEffectFinished { get; set; }

    public void ShowLearnSkillEffect(BattleUnitDefinition unitDef, PassiveSkillDefinition request)
    {
        EventAnalysisManager.Inst.cgpCheck_heroTransfer(
                                    unitDef.character.grade, 
                                    EventAnalysisManager.Inst.unitClassToInt(unitDef.character.battleClass.unitClassType));

        StartCoroutine(Co_ShowLearnRuneEffect(unitDef, request));
    }

    IEnumerator Co_ShowLearnRuneEffect(BattleUnitDefinition unitDef, PassiveSkillDefinition request)
    {
        inskill = true;
        PopupUIManager.Shared.DeactivePopup();
        PrepareCameraEvent();

        VillageUnit unit = VillageUnit.New(unitDef, Positions[2], Vector3.forward * -100);
        PassiveSkillDefinition skillDef = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(unitDef.normalPassiveKey);

        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Skill_Learn, EventAnalysisManager.EPARAM_TYPE.Skill,
            new object[] {
                request.Id,
                unitDef.character.keyname
            });
        float time = 0f;
        bool is_critical = skillDef.Level > request.Level;
        bool finished = false;
        float zoom = 1f;
        Vector3 origin = tk2dCamera.Instance.transform.position;
        tk2dCamera.Instance.transform.position = new Vector3(positions[2].position.x, tk2dCamera.Instance.transform.position.y, tk2dCamera.Instance.transform.position.z);

        VillageUnit npc = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_RUNE);
        _specialRemodel.transform.position = npc.transform.position + Vector3.up * 120 + Vector3.back * 100;
        if (is_critical)
        {
            _specialRemodel.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COMMON_SUCCESS_CRIT");
        }
        else
        {
            _specialRemodel.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COMMON_SUCCESS_NORMAL");
        }

        bool skipped = false;
        SimpleInputPopup _skip = PopupUIManager.Shared.CreatePopup(PopupType.SimpleInputPopup, true).GetComponent<SimpleInputPopup>();
        _skip.inputDownEvent = delegate()
        {
            if (skipped)
                return;

            if (finished)
                return;

            skipped = true;
            time = 1;

            npc.Fbx.Stop();
            npc.Fbx.Play(is_critical ? "skill_B_2" : "skill_A_2", delegate(object obj)
            {
                if (finished) return;

                if (_skip != null && _skip.gameObject != null)
                {
                    _skip.Exit();
                }

                EndCameraEvent();

                finished = true;

                _specialRemodel.gameObject.SetActive(false);
                if (unit != null)
                    unit.Dispose();
                npc.StopMove();
                npc.transform.GetChild("NPC@RUNE(Clone)").transform.SetScaleX(1);
                npc.Fbx.Play("allani", null, null, true);
                npc.GetComponent<RuneUnit>().enabled = true;
                npc.GetComponent<RuneUnit>().Enable = false;
                npc.GetComponent<RuneUnit>().Enable = true;
                tk2dCamera.Instance.transform.position = origin;
                tk2dCamera.Instance.ZoomFactor = 1f;
                LearnRuneConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.LearnRuneConfirmUI, true).GetComponent<LearnRuneConfirmUI>();
                popup.SetPopup(skillDef, is_critical);

                if (OnRuneEffectFinished != null)
                {
                    OnRuneEffectFinished();
                    OnRuneEffectFinished = null;
                }
            }, null, true);
        };

        npc.GetComponent<RuneUnit>().enabled = false;
        npc.transform.GetChild("NPC@RUNE(Clone)").transform.SetScaleX(-1);
        npc.GetComponent<RuneUnit>().RuneAnim.Stop();
        npc.GetComponent<RuneUnit>().RuneAnim.Play(is_critical ? "skill_B" : "skill_A");
        npc.Fbx.Play(is_critical ? "skill_B" : "skill_A", delegate(object obj)
        {
            if (finished) return;

            skipped = true;
            if (_skip != null && _skip.gameObject != null)
            {
                _skip.Exit();
            }

            EndCameraEvent();

            finished = true;

            _specialRemodel.gameObject.SetActive(false);
            if (unit != null)
                unit.Dispose();
            npc.StopMove();
            npc.transform.GetChild("NPC@RUNE(Clone)").transform.SetScaleX(1);
            npc.Fbx.Play("allani", null, null, true);
            npc.GetComponent<RuneUnit>().enabled = true;
            npc.GetComponent<RuneUnit>().Enable = false;
            npc.GetComponent<RuneUnit>().Enable = true;
            tk2dCamera.Instance.transform.position = origin;
            tk2dCamera.Instance.ZoomFactor = 1f;
            LearnRuneConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.LearnRuneConfirmUI, true).GetComponent<LearnRuneConfirmUI>();
            popup.SetPopup(skillDef, is_critical);

            if (OnRuneEffectFinished != null)
            {
                OnRuneEffectFinished();
                OnRuneEffectFinished = null;
            }
        }, null, true);

        float startY = unit.transform.localPosition.y;
        float zoomTo = 1.6f;
        while (!finished && time <= 1f)
        {
            time += Time.smoothDeltaTime;
            unit.transform.SetLocalY(Mathf.Lerp(startY, startY + 100 * time, time));
            zoom = Mathf.Lerp(1f, zoomTo, time);
            tk2dCamera.Instance.ZoomFactor = zoom;
            yield return null;
        }
        _specialRemodel.gameObject.SetActive(true);
        _specialRemodel.renderer.sharedMaterial.SetFloat("_Alpha", 1f);
        if (finished)
            yield break;

        AudioManager.Shared.Play("SND_TRAIN_RISING_FORCE");

        float y = unit.transform.localPosition.y;
        time = 0f;

        shakeTime = kSHAKE_TIME;
        Vector3 lastPosition = tk2dCamera.Instance.transform.position;
        while (!finished)
        {
            if (unit != null)
                unit.transform.SetLocalY(y + Mathf.PingPong(10 * time, 10));
            if (is_critical)
            {
                if (shakeTime >= 0f)
                {
                    shakeTime -= Time.smoothDeltaTime;
                    multipler = kSHAKE_MULTIPLIER * (shakeTime / kSHAKE_TIME);
                    tk2dCamera.Instance.transform.position = lastPosition + new Vector3(kSHAKE_POWER * multipler * shakeDirection, 
                                                                                        kSHAKE_POWER * multipler * shakeDirection, 
                                                                                        0);
                    shakeDirection *= -1f;
                }
                else
                {
                    tk2dCamera.Instance.transform.position = lastPosition;
                }
            }
            time += Time.smoothDeltaTime;
            yield return null;
        }
        _specialRemodel.gameObject.SetActive(false);
        tk2dCamera.Instance.transform.position = origin;
        if (unit != null)
            unit.Dispose();
        inskill = false;
    }

    IEnumerator Co_CameraAnim()
    {
        float zoom = 1f;
        float delta = 0f;

        Vector3 pos = tk2dCamera.Instance.transform.position;

        Vector3 target = tk2dCamera.Instance.transform.position - Vector3.up * 70;

        while (delta <= 1f)
        {
            tk2dCamera.Instance.transform.position = Vector3.Lerp(pos, target, delta);
            delta += Time.deltaTime / 2;
            zoom = Mathf.Lerp(1f, 1.6f, delta);

            tk2dCamera.Instance.ZoomFactor = zoom;
            yield return null;
        }

        yield return null;
    }

    public static VoidDelegate OnFinishWeaponConvertEvent;
    public static VoidDelegate OnFinishWeaponEnchantConfirm;

    public void StartWeaponConvertEvent(string weaponKey, string convertKey, float convertValue)
    {
        PopupUIManager.Shared.DeactivePopup();
        PrepareCameraEvent();

        OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(weaponKey);
        WeaponEnchantDefinition convert = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(convertKey);

        Vector3 pos = tk2dCamera.Instance.transform.position;
        VillageUnit npc = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_WEAPON);

        EventAnalysisManager.EEVENT_ID id;
        if(weapon.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || weapon.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LIMITED)
        {
            id = EventAnalysisManager.EEVENT_ID.WeaponLegend_Convert;
        }
        else
        {
            id = EventAnalysisManager.EEVENT_ID.Weapon_Convert;
        }

        EventAnalysisManager.Inst.SendEvent(id, EventAnalysisManager.EPARAM_TYPE.Weapon,
            new object[] {
                weapon.weaponDefinition.keyname,
                weapon.weaponDefinition.grade,
                convertValue > convert.convertValueMax * 1f,
                convert.keyname
            });

        string animName;

        if (convertValue > convert.convertValueMax * 1f)
        {
            animName = "special";
            StartCoroutine("Co_WeaponCamera", true);
        }
        else
        {
            animName = "standard";
            StartCoroutine("Co_WeaponCamera", false);
        }

        bool finished = false;
        bool skipped = false;

        _skip = PopupUIManager.Shared.CreatePopup(PopupType.SimpleInputPopup, true).GetComponent<SimpleInputPopup>();
        _skip.inputDownEvent = delegate()
       {
           inskill = true;
           if (skipped)
               return;

           if (finished)
               return;

           skipped = true;


           _timer = 2.6f;

           npc.Fbx.Stop();
           npc.Fbx.Play(string.Format("{0}2", animName), delegate (object obj)
           {
               if (finished) return;

               if (_skip != null && _skip.gameObject != null)
               {
                   _skip.Exit();
               }

               EndCameraEvent();

               StopCoroutine("Co_WeaponCamera");
               tk2dCamera.Instance.transform.position = pos;
               tk2dCamera.Instance.ZoomFactor = 1f;

               finished = true;

               _specialRemodel.gameObject.SetActive(false);

               CreateEnchantConfirmUI(weapon, convert, convertValue, delegate ()
                {
                    if (OnFinishWeaponEnchantConfirm != null)
                    {
                        OnFinishWeaponEnchantConfirm();
                        OnFinishWeaponEnchantConfirm = null;
                    }
                });

               if (OnFinishWeaponConvertEvent != null)
               {
                   OnFinishWeaponConvertEvent();
                   OnFinishWeaponConvertEvent = null;
               }

               inskill = false;
           }, null, true);
       };


        npc.Fbx.Play(animName, delegate(object obj)
        {
            if (finished) return;

            if (_skip != null && _skip.gameObject != null)
            {
                _skip.Exit();
            }

            EndCameraEvent();

            StopCoroutine("Co_WeaponCamera");
            tk2dCamera.Instance.transform.position = pos;
            tk2dCamera.Instance.ZoomFactor = 1f;

            finished = true;

            _specialRemodel.gameObject.SetActive(false);
            
            CreateEnchantConfirmUI(weapon, convert, convertValue, delegate ()
             {
                 if (OnFinishWeaponEnchantConfirm != null)
                 {
                     OnFinishWeaponEnchantConfirm();
                     OnFinishWeaponEnchantConfirm = null;
                 }
             });

            if (OnFinishWeaponConvertEvent != null)
            {
                OnFinishWeaponConvertEvent();
                OnFinishWeaponConvertEvent = null;
            }

            inskill = false;
        }, null, true);

        _specialRemodel.transform.position = npc.transform.position + Vector3.up * 120 + Vector3.back * 100;
    }

    IEnumerator Co_WeaponCamera(bool isSpecial)
    {
        inskill = true;
        VillageUnit vu = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_WEAPON);

        Vector3 pos = vu.transform.position + Vector3.up * 50;
        pos.z = tk2dCamera.Instance.transform.position.z;

        tk2dCamera.Instance.transform.position = pos;
        tk2dCamera.Instance.ZoomFactor = 1.6f;

        _timer = 0f;
        bool zoom1 = false;
        bool zoom2 = false;
        bool zoom3 = false;
        bool zoom4 = false;

        if (isSpecial)
        {
            _specialRemodel.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COMMON_SUCCESS_CRIT");
        }
        else
        {
            _specialRemodel.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COMMON_SUCCESS_NORMAL");
        }

        if (isSpecial)
        {
            while (_timer <= 6f)
            {
                _timer += Time.smoothDeltaTime;
                if (!zoom1 && _timer >= 2.6f)
                {
                    if (_skip != null && _skip.gameObject != null)
                    {
                        _skip.Exit();
                    }

                    _specialRemodel.gameObject.SetActive(true);
                    _specialRemodel.renderer.sharedMaterial.SetFloat("_Alpha", 1f);
                    zoom1 = true;
                }
                if (!zoom2 && _timer >= 3.5f)
                {
                    tk2dCamera.Instance.ZoomFactor = 1.8f;
                    zoom2 = true;
                }
                if (!zoom3 && _timer >= 4f)
                {
                    tk2dCamera.Instance.ZoomFactor = 2f;
                    zoom3 = true;
                }
                if (!zoom4 && _timer >= 4.5f)
                {
                    tk2dCamera.Instance.ZoomFactor = 2.2f;
                    zoom4 = true;
                }
                yield return null;
            }
        }
        else
        {
            while (_timer <= 5f)
            {
                _timer += Time.smoothDeltaTime;
                if (!zoom1 && _timer >= 2.6f)
                {
                    if (_skip != null && _skip.gameObject != null)
                    {
                        _skip.Exit();
                    }

                    _specialRemodel.gameObject.SetActive(true);
                    zoom1 = true;
                }
                yield return null;
            }
        }
        yield return null;
    }

    void CreateEnchantConfirmUI(OwnedWeaponDefinition definition, 
                                WeaponEnchantDefinition enchant, 
                                float enchantValue, 
                                VoidDelegate on_confirm)
    {
        bool isSpecial = enchantValue > enchant.convertValueMax * 1f;
        string convertTarget = enchant.convertTarget.ToString();
        float ratio = convertTarget.Contains("RATIO") ? 100 : 1;

        AudioManager.Shared.Play("SND_SUCCESS");

        ConfirmWithPortrait confirmPopup = PopupUIManager.Shared.CreatePopup(PopupType.ConfirmWithPortrait, true).GetComponent<ConfirmWithPortrait>();
        EtcUtils.SetWeapon(confirmPopup.Icon, definition.weaponDefinition, confirmPopup.Icon.transform.localPosition);
        confirmPopup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_STRENGTHEN_TITLE"))
                    .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_STRENGTHEN_DONE"))
                    .SetName(TextLocaleDefinition.GetCurrentLocaleText(definition.weaponDefinition.name))
                    .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText(enchant.dspFormat), enchantValue * ratio))
                    .SetStar(definition.weaponDefinition.grade)
                    .SetOnConfirm(on_confirm)
                    .SetDialogue(isSpecial ? "DIALOGUES_WEAPON_BIGRESULT" : "DIALOGUES_WEAPON_RESULT");
    }

    public void SetGipsy()
    {
        if (PlayerInfo.Shared.GipsyLaying)
        {
            BtnGipsy.SetActive(true);
            BtnGipsy2.SetActive(true);
            NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_GYPSI_PORTER);
            NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_GYPSI_GIRL);
        }
        else
        {
            BtnGipsy.SetActive(false);
            BtnGipsy2.SetActive(false);
            VillageUnit gom = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_GYPSI_PORTER);
            VillageUnit girl = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_GYPSI_GIRL);
            if (gom == null || girl == null)
            {
                if (gom != null)
                {
                    gom.Dispose();
                }
                if (girl != null)
                {
                    girl.Dispose();
                }
                return;
            }
            gom.Fbx.Stop();
            gom.Fbx.Play("bye", delegate (System.Object o)
            {
                gom.Fbx.Play("move", null, null, true);
                gom.MoveTo(new Vector2[] { Vector2.right * 3500 }, true, 1, delegate (VillageUnit vu)
                {
                    if (gom != null)
                    {
                        gom.Dispose();
                    }
                });
            }, null, true);
            girl.Fbx.Stop();
            girl.Fbx.Play("bye", delegate (System.Object o)
            {
                girl.Fbx.Play("move", null, null, true);
                girl.MoveTo(new Vector2[] { Vector2.right * 3500 }, true, 1, delegate (VillageUnit vu)
                {
                    if (girl != null)
                    {
                        girl.Dispose();
                    }
                });
            }, null, true);
        }
    }

    void InitGipsy()
    {
        if (PlayerInfo.Shared.GipsyLaying)
        {
            BtnGipsy.SetActive(true);
            BtnGipsy2.SetActive(true);
            VillageUnit gom = NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_GYPSI_PORTER);
            gom.FacedSide = VillageFacedSide.FACED_LEFT;
            gom.Fbx.Play("idle", null, null, true);
            Invoke("PlayGomAnim", 5f);

            VillageUnit girl = NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_GYPSI_GIRL);
            girl.FacedSide = VillageFacedSide.FACED_LEFT;
            girl.Fbx.Play("idle", null, null, true);
            Invoke("PlayGirlAnim", 5f);

            BtnGipsy2.transform.position = gom.transform.position;

        }
        else
        {
            BtnGipsy.SetActive(false);
            BtnGipsy2.SetActive(false);
        }
    }

    void PlayGomAnim()
    {
        if (PlayerInfo.Shared.GipsyLaying)
        {
            VillageUnit gom = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_GYPSI_PORTER);
            if (gom == null)
            {
                return;
            }
            gom.Fbx.Play("thankyou", delegate (System.Object o)
            {
                if (PlayerInfo.Shared.GipsyLaying && gom != null)
                {
                    gom.Fbx.Play("idle", null, null, true);
                }
            }, null, true);
            Invoke("PlayGomAnim", 5f);
        }
    }

    void PlayGirlAnim()
    {
        if (PlayerInfo.Shared.GipsyLaying)
        {
            VillageUnit girl = NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_GYPSI_GIRL);
            if (girl == null)
            {
                return;
            }
            girl.Fbx.Play("thankyou", delegate (System.Object o)
            {
                if (PlayerInfo.Shared.GipsyLaying && girl != null)
                {
                    girl.Fbx.Play("idle", null, null, true);
                }
            }, null, true);
            Invoke("PlayGirlAnim", 5f);
        }
    }

    public void OpenMailPopup()
    {
        NetCommunicator.NewRequest("get_playermailall", NetHelper.PlayerIdParam, "get_mails",
            null, delegate (NetCommunicator.Response res)
            {
                if (res.IsSucceed == true)
                {
                    LocalNewController.Shared.Refresh();
                    PopupUIManager.Shared.CreatePopup(PopupType.MailUI, false);
                }
            }).Call(true);
    }

    void OpenShopPopup()
    {
        MoveGrid(LobbyState.Shop, () =>
        {
            PopupUIManager.Shared.CreatePopup(PopupType.Shop, false);
        });
    }

    void CheckCBTBuild()
    {
        if (GlobalSettingData.Shared.IsCBT == false) return;

        PlayerInfo player = PlayerInfo.Shared;

        player.playableStageNumber = PlayerInfo.Shared.playableStageNumber;
        player.playableChapterNumber = PlayerInfo.Shared.playableChapterNumber;
    }

    public void StartUnitUpgradeEvent(string prevKey, string nextKey, BattleWeaponDefinition weapon, CostumeDefinition costume = null)
    {
        GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER_2");
        GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER_3", 1);
        GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER_4", 1);

        PrepareCameraEvent();
        MoveFront();
        BattleCharacterDefinition beforeDefinition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(prevKey);
        BattleCharacterDefinition afterDefinition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(nextKey);

        upgradeSQ = PopupUIManager.Shared.CreatePopup(PopupType.SQ_PROMOTION, true).GetComponent<CutsceneFlowController>();

        Cutscene_UpgradeUnitAllocator allocator = upgradeSQ.GetComponent<Cutscene_UpgradeUnitAllocator>();
        allocator.Alloc(beforeDefinition, afterDefinition, weapon, costume);

        upgradeSQ.transform.parent = castleObject;
        upgradeSQ.transform.position = new Vector3(Camera.main.transform.position.x, -18f, upgradeSQ.transform.position.z);

        upgradeSQ.Play();
        StartCoroutine("Co_UnitUpgrade");
    }

    IEnumerator Co_UnitUpgrade()
    {
        inscene = true;

        bool isRecieveSignalEvent = false;
        upgradeSQ.GetComponent<CutsceneFlowController>().OnSignalEvent = delegate()
        {
            isRecieveSignalEvent = true;
        };

        while (isRecieveSignalEvent == false)
            yield return null;

        EndCameraEvent();
        tk2dCamera.Instance.ZoomFactor = 1f;
        MoveGrid(LobbyState.Party, null);
        upgradeSQ.Exit();
        if (OnUnitUpgradePopupEvent != null)
        {
            OnUnitUpgradePopupEvent();
            OnUnitUpgradePopupEvent = null;
        }
        inscene = false;
    }

    private CutsceneFlowController upgradeSQ;

    public static VoidDelegate OnUnitUpgradePopupEvent;

    public void StartUnitSellEvent(params string[] keys)
    {
        if (keys.Length > 0 && keys.Length < 4)
        {
            PrepareCameraEvent();
            MoveFront();

            BattleCharacterDefinition[] definitions = new BattleCharacterDefinition[keys.Length];

            for (int i = 0; i < definitions.Length; i++)
                definitions[i] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(keys[i]);

            if (keys.Length == 1)
                sellSQ = PopupUIManager.Shared.CreatePopup(PopupType.SQ_HERO_SELL_A, false).GetComponent<CutsceneFlowController>();
            else if (keys.Length == 2)
                sellSQ = PopupUIManager.Shared.CreatePopup(PopupType.SQ_HERO_SELL_B, false).GetComponent<CutsceneFlowController>();
            else
                sellSQ = PopupUIManager.Shared.CreatePopup(PopupType.SQ_HERO_SELL_C, false).GetComponent<CutsceneFlowController>();

            Cutscene_UnitAllocator allocator = sellSQ.GetComponent<Cutscene_UnitAllocator>();
            allocator.Alloc(definitions);

            sellSQ.transform.parent = castleObject;
            sellSQ.transform.localPosition = new Vector3(-2020f, -195f, sellSQ.transform.localPosition.z);

            sellSQ.Play();

            StartCoroutine("Co_UnitSell");
            StartCoroutine("Co_UnitSellCameraAnim");
        }
    }

    IEnumerator Co_UnitSellCameraAnim()
    {
        inscene = true;

        float zoom = 1f;
        float delta = 0f;

        Vector3 pos = sellSQ.transform.position + Vector3.up * 177;
        pos.z = tk2dCamera.Instance.transform.position.z;
        tk2dCamera.Instance.transform.position = pos;

        Vector3 target = sellSQ.transform.position + Vector3.up * 177;
        target.y -= 70;
        target.z = pos.z;

        while (delta <= 1f)
        {
            tk2dCamera.Instance.transform.position = Vector3.Lerp(pos, target, delta);
            zoom = Mathf.Lerp(1f, 1.6f, delta);
            delta += Time.deltaTime;

            tk2dCamera.Instance.ZoomFactor = zoom;
            yield return null;
        }

        yield return null;
    }

    IEnumerator Co_UnitSell()
    {
        SimpleInputEvent skip = sellSQ.GetComponent<SimpleInputEvent>();
        skip.inputUpEvent = delegate()
        {
            EndCameraEvent();
            tk2dCamera.Instance.transform.position = new Vector3(0, 0, tk2dUIManager.Instance.transform.position.z);
            tk2dCamera.Instance.ZoomFactor = 1f;
            MoveGrid(LobbyState.Party, null);
            sellSQ.Exit();

            if (OnUnitSellPopupEvent != null)
            {
                OnUnitSellPopupEvent();
                OnUnitSellPopupEvent = null;
            }

            StopCoroutine("Co_UnitSell");
            StopCoroutine("Co_UnitSellCameraAnim");
            inscene = false;
        };

        bool isRecieveSignalEvent = false;
        sellSQ.GetComponent<CutsceneFlowController>().OnSignalEvent = delegate ()
        {
            isRecieveSignalEvent = true;
        };

        while (isRecieveSignalEvent == false)
            yield return null;

        EndCameraEvent();
        tk2dCamera.Instance.transform.position = new Vector3(0, 0, tk2dUIManager.Instance.transform.position.z);
        tk2dCamera.Instance.ZoomFactor = 1f;
        skip.enabled = false;
        MoveGrid(LobbyState.Party, null);
        sellSQ.Exit();

        if (OnUnitSellPopupEvent != null)
        {
            OnUnitSellPopupEvent();
            OnUnitSellPopupEvent = null;
        }
    }

    public static VoidDelegate OnUnitSellPopupEvent;
    private CutsceneFlowController sellSQ;

    public static VoidDelegate OnSkillUnlockPopupEvent;

    public void StartSkillUnlockEvent(PassiveSkillDefinition psd)
    {
        PrepareCameraEvent();
        bool finished = false;
        VillageUnit vu = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_RUNE);
        Vector3 origin = tk2dCamera.Instance.transform.position;
        tk2dCamera.Instance.transform.position = new Vector3(positions[2].position.x, tk2dCamera.Instance.transform.position.y, tk2dCamera.Instance.transform.position.z);
        StartCoroutine("Co_CameraAnim");
        _skip = PopupUIManager.Shared.CreatePopup(PopupType.SimpleInputPopup, true).GetComponent<SimpleInputPopup>();
        _skip.inputDownEvent = delegate()
        {
            if (finished)
                return;
            EndCameraEvent();
            StopCoroutine("Co_CameraAnim");
            finished = true;
            vu.StopMove();
            vu.Fbx.Play("allani", null, null, true);
            tk2dCamera.Instance.transform.position = origin;
            tk2dCamera.Instance.ZoomFactor = 1f;
            LearnRuneConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.LearnRuneConfirmUI, true).GetComponent<LearnRuneConfirmUI>();
            popup.SetPopup(psd);
            popup.OnClose += delegate(Popup p, PopupResult result)
            {
                if (OnSkillUnlockPopupEvent != null)
                {
                    OnSkillUnlockPopupEvent();
                    OnSkillUnlockPopupEvent = null;
                }
            };
        };
        vu.Fbx.Play("upgrade", delegate (System.Object obj)
        {
            if (finished) return;

            if (_skip != null && _skip.gameObject != null)
            {
                _skip.Exit();
            }
            StopCoroutine("Co_CameraAnim");
            EndCameraEvent();
            finished = true;
            vu.StopMove();
            vu.Fbx.Play("allani", null, null, true);
            tk2dCamera.Instance.transform.position = origin;
            tk2dCamera.Instance.ZoomFactor = 1f;
            LearnRuneConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.LearnRuneConfirmUI, true).GetComponent<LearnRuneConfirmUI>();
            popup.SetPopup(psd);
            popup.OnClose += delegate(Popup p, PopupResult result)
            {
                if (OnSkillUnlockPopupEvent != null)
                {
                    OnSkillUnlockPopupEvent();
                    OnSkillUnlockPopupEvent = null;
                }
            };
        }, null, true);
    }

    void PrepareCameraEvent()
    {
        ChatBroadcastManager.Enable = false;
        tk2dUIManager.Instance.InputEnabled = false;
        forceStop = true;
        PlayerInfoBar.Shared.gameObject.SetActive(false);
        chatManager.gameObject.SetActive(false);
    }

    void EndCameraEvent()
    {
        ChatBroadcastManager.Enable = true;
        tk2dUIManager.Instance.InputEnabled = true;
        forceStop = false;
        PlayerInfoBar.Shared.gameObject.SetActive(true);
        chatManager.gameObject.SetActive(true);
    }

    void PreparePopup()
    {
        float prevSFX = AudioManager.Shared.SFXVolume;
        AudioManager.Shared.SFXVolume = 0f;
        foreach(PopupType type in _kCACHE_LIST)
        {
            Popup p = PopupUIManager.Shared.CreatePopup(type, false).GetComponent<Popup>();
            PopupUIManager.Shared.ListPopOnCache(p);
        }
        MuInterval.SetUnique((runcount) =>
        {
            AudioManager.Shared.SFXVolume = prevSFX;
        }, 1);
    }

    private float _timer = 0;

    #region Secret Related
    private VoidDelegate _onSecretData;
    private int resCount_Secret = 0;

    public void CheckSecretDungeon(VoidDelegate onSecretData)
    {
        if (resCount_Secret == 1)
        {
            _onSecretData += onSecretData;
            return;
        }

        resCount_Secret = 0;
        _onSecretData += onSecretData;

        NetCommunicator.NewRequest("get_guardian", NetHelper.PlayerIdParam, "get_secret",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                resCount_Secret++;

                if (resCount_Secret == 2)
                {
                    if (_onSecretData != null)
                    {
                        _onSecretData();
                    }
                    _onSecretData = null;
                }
            }
        }).Call(true);

        NetCommunicator.NewRequest("get_playable_dungeon", NetHelper.PlayerIdParam, "get_playable_secret",
        null, delegate (NetCommunicator.Response res)
        {
            if (res.IsSucceed == true)
            {
                resCount_Secret++;

                if (resCount_Secret == 2)
                {
                    if (_onSecretData != null)
                    {
                        _onSecretData();
                    }
                    _onSecretData = null;
                }
            }
        }).Call(true);
    }

    private void OpenSecretDungeonUI()
    {
        SecretDungeonUI popup = PopupUIManager.Shared.CreatePopup(PopupType.SecretDungeonUI, false).GetComponent<SecretDungeonUI>();
        popup.SetViews();
    }

    private void PlaySecretTuto()
    {
        SecretDungeonData[] infos = LocalDatabase.Shared.GetDefinitions<SecretDungeonData>();

        foreach (SecretDungeonData info in infos)
        {
            if (PlayerDungeonData.ContainsKey(info.ID))
            {
                CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_SECRET.ToString(), OnTutoFinished, false);
                return;
            }
        }

        SecretDungeonUI popup = PopupUIManager.Shared.CreatePopup(PopupType.SecretDungeonUI, false).GetComponent<SecretDungeonUI>();
        popup.SetViews();
    }
    #endregion

    private void NetRequest_SetPlayerCutscene(string cutsceneID, VoidDelegate onSucceed, bool useShotLoading = true)
    {
        Hashtable param = NetHelper.PlayerIdParam;
        param["cutscene_id"] = cutsceneID;

        NetCommunicator.NewRequest("set_playercutscene", param, "set_player_cutscene",
        null, delegate (NetCommunicator.Response r)
        {
            if (r.IsSucceed == true)
            {
                PlayerCutsceneData.Add(cutsceneID);
                if (onSucceed != null)
                    onSucceed();
            }
        }).Call(useShotLoading);
    }

    [SerializeField]
    private tk2dTextMesh _specialRemodel;

    public bool inskill = false;

    private const float kSHAKE_TIME = 2f;

    private const float kSHAKE_POWER = 1f;

    private const float kSHAKE_MULTIPLIER = 5f;
    
    private float shakeDirection = -1f;

    private float shakeTime = kSHAKE_TIME;
    
    private float multipler = 1f;

    public bool inconseqgacha = false;

    private SimpleInputPopup _skip;
    private PopupType[] _kCACHE_LIST = new PopupType[0];

    public static bool inscene = false;
}

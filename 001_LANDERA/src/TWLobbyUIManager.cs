/*
 * Runs the lobby popup for a two-player PvP mode. It fills in the local player's league, rank,
 * rating, name, VIP level and guardian model, shows today's reward, and lets the player start an
 * honor, normal or practice match. The honor and normal buttons ask the server for a pool number,
 * create the multiplayer game and switch to the finding layer; from then on the CurrentMatchState
 * setter drives the progress bars, the text and the RPCs, while Update runs the timed steps for
 * the current state. CheckReady moves on once both sides are ready and asks the server to start
 * play, and SetMatchLayer shows the opponent until Update, two seconds later, starts the scene
 * animation. The single _elapsedTime field is shared by the info bubble and every timed state, so
 * each step that begins a timed phase resets it.
 */
using UnityEngine;
using System.Collections;
using LANDERA.Multi;

public class TWLobbyUIManager : Popup
{
    /// <summary>
    /// Seconds an info bubble stays open after BtnInfo before Update hides it.
    /// </summary>
    private const float kInfoTime = 2.0f;
    /// <summary>
    /// Interval in seconds between repeated nickname requests while in ExchangingNickname.
    /// </summary>
    private const float kRequireNicknameTime = 2.0f;
    /// <summary>
    /// Seconds the match layer is shown before the scene animation starts.
    /// </summary>
    private const float kMatchTime = 2.0f;

    /// <summary>
    /// Steps from lobby to game start. Only some values do work in the setter or in Update; the
    /// others just mark where the flow is.
    /// </summary>
    public enum MatchState
    {
        Lobby,
        Connecting,
        ExchangingNickname,
        GettingInfo,
        Readying,
        Matching,
        Match,
        Start
    }

    /// <summary>
    /// Set in Init and cleared in Exit; the delayed nickname send tests Shared for null, so it does
    /// nothing once the lobby has closed.
    /// </summary>
    private static TWLobbyUIManager _shared = null;
    public static TWLobbyUIManager Shared
    {
        get
        {
            return _shared;
        }
    }

    #region Member
    #region My
    [SerializeField]
    private tk2dSprite _sprMyLeague;
    [SerializeField]
    private tk2dTextMesh _txtMyLeague;    
    [SerializeField]
    private tk2dTextMesh _txtMyRating;
    [SerializeField]
    private tk2dTextMesh _txtMyRank;
    [SerializeField]
    private tk2dTextMesh _txtMyNickname;
    [SerializeField]
    private DynamicText _txtMyName;
    [SerializeField]
    private Transform _trMyGuardianParent;
    [SerializeField]
    private tk2dTextMesh _txtPoolNum;
    [SerializeField]
    private GameObject _goMyVip;
	[SerializeField]
	private tk2dTextMesh _txtMyVipLevel;

    /// <summary>
    /// Guardian model built in Init; an existing one is disposed first, so a repeated Init leaves
    /// only one model under the parent.
    /// </summary>
    private VillageUnit _myGuardian;
    #endregion

    #region Enemy
    [SerializeField]
    private tk2dSprite _sprELeague;
    [SerializeField]
    private tk2dTextMesh _txtELeague;    
    [SerializeField]
    private tk2dTextMesh _txtERating;
    [SerializeField]
    private tk2dTextMesh _txtERank;
    [SerializeField]
    private tk2dTextMesh _txtENickname;
    [SerializeField]
    private DynamicText _txtEName;
    [SerializeField]
    private Transform _trEGuardianParent;
    [SerializeField]
    private GameObject _goEVip;
    [SerializeField]
    private tk2dTextMesh _txtEVipLevel;

    /// <summary>
    /// Opponent guardian model built in SetMatchLayer; it follows the same dispose-then-create rule
    /// as the local one.
    /// </summary>
    private VillageUnit _eGuardian;
    #endregion

    [SerializeField]
    private tk2dTextMesh _txtRequireHonor;
    [SerializeField]
    private tk2dTextMesh _txtRequireHonorLock;
    [SerializeField]
    private tk2dSprite _sprReward;
    [SerializeField]
    private tk2dTextMesh _txtRewardValue;
    [SerializeField]
    private tk2dSprite[] _sprChecks;
    [SerializeField]
    private GameObject _goLock;

    [SerializeField]
    private GameObject _goEnteranceLayer;
    [SerializeField]
    private GameObject _goFindingLayer;
    [SerializeField]
    private GameObject _goMatchLayer;

    [SerializeField]
    private tk2dUIToggleButtonGroup _infoButtonGroup;
    [SerializeField]
    private Transform[] _trInfos;
    [SerializeField]
    private TWLobbyInfo _info;

    [SerializeField]
    private tk2dTextMesh _txtFinding;
    /// <summary>
    /// Progress bars; the state setter lights the first one, two or three of them, so at least
    /// three entries are needed.
    /// </summary>
    [SerializeField]
    private tk2dSlicedSprite[] _sprBars;

    [SerializeField]
    private GameObject _goExit;
    [SerializeField]
    private GameObject _goRank;

    [SerializeField]
    private GameObject _btnHonor;
    [SerializeField]
    private GameObject _lockHonor;
    [SerializeField]
    private tk2dTextMesh _txtLockHonor;
    [SerializeField]
    private GameObject _lockPrivate;

	[SerializeField]
	private GameObject _leftRanking;
	[SerializeField]
	private GameObject _rightRanking;

    /// <summary>
    /// Matchmaking pool number returned by the server; it is passed to the game creation call and
    /// shown only in debug builds.
    /// </summary>
    public int poolNum;

    /// <summary>
    /// Seconds since the last reset, shared by the info bubble timeout and the timed match states.
    /// </summary>
    private float _elapsedTime;

    protected MatchState _currentMatchState = MatchState.Lobby;
    public MatchState CurrentMatchState
    {
        get
        {
            return _currentMatchState;
        }
        set
        {
            // The value is stored before the switch, so code run from a case, such as CheckReady,
            // already sees the new state. Matching, Match and Start have no case here and are only
            // stored.
            _currentMatchState = value;
            switch (_currentMatchState)
            {
                case MatchState.Lobby:
                    SetEnteranceLayer();
                    break;

                case MatchState.Connecting:
                    // Hides all three bars, so the search starts with no progress shown.
                    for (int i = 0; i < 3; i++)
                    {
                        _sprBars[i].renderer.enabled = false;    
                    }
                    _txtFinding.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_MATCH_FINDING");    
                    break;

                case MatchState.ExchangingNickname:
                    _elapsedTime = 0;
                    // One lit bar marks the first of the three steps.
                    for (int i = 0; i < 1; i++)
                    {
                        _sprBars[i].renderer.enabled = true;
                    }
                    _txtFinding.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_MATCH_FIND");

                    // After half a second, sends this player's nickname, league, rank and rating
                    // once; the Shared check skips the send if the lobby was closed in the
                    // meantime.
                    MuInterval.SetUnique(delegate(int runcount)
                    {
                        if (Shared != null)
                        {
                            MultiManager.SendRPC(RPCMessage.Build("TW_Exchange_Nickname", PlayerInfo.Shared.NickName, PvPPlayerInfo.Shared.League.ToString(), PvPPlayerInfo.Shared.Rank, PvPResultData.GetLeagueRating()), false);
                        }
                        return;
                    }, 0.5f, 1);
                    break;

                case MatchState.GettingInfo:
                    _elapsedTime = 0;
                    // Two lit bars mark the second step.
                    for (int i = 0; i < 2; i++)
                    {
                        _sprBars[i].renderer.enabled = true;
                    }
                    _txtFinding.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_MATCH_INTERCHANGE");    
                    break;
               
                case MatchState.Readying:
                    _elapsedTime = 0;
                    for (int i = 0; i < 3; i++)
                    {
                        _sprBars[i].renderer.enabled = true;
                    }
                    _txtFinding.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_MATCH_READY");    
                    // The own ready flag is set and the RPC is sent before CheckReady, so if the
                    // other side's flag is already set the match moves on at once. CheckReady is
                    // public and can run again later.
                    MultiManager.Datas.isMyReadyed = true;
                    MultiManager.SendRPC(RPCMessage.Build("TW_Ready"), true);
                    CheckReady();
                    break;
            }
        }
    }
    #endregion

    #region Unity event
    void Update()
    {
        // Time accumulates in every state; each case decides whether the value matters.
        _elapsedTime += Time.deltaTime;

        switch (CurrentMatchState)
        {
            case MatchState.Lobby:
                // Hides the info bubble two seconds after BtnInfo opened it and clears the toggle
                // selection.
                if (_info.gameObject.activeSelf && _elapsedTime >= kInfoTime)
                {
                    _info.gameObject.SetActive(false);
                    _infoButtonGroup.SelectedIndex = -1;
                }
                break;

            case MatchState.Connecting:

                break;

            case MatchState.ExchangingNickname:
                // Asks again for the opponent's nickname every two seconds. Subtracting the
                // interval instead of zeroing keeps the cadence: 2.03 s becomes 0.03 s, so the
                // next request comes 1.97 s later.
                if (_elapsedTime >= kRequireNicknameTime)
                {
                    MultiManager.SendRPC(RPCMessage.Build("TW_Request_Nickname"), true);
                    _elapsedTime -= kRequireNicknameTime;
                }
                break;

            case MatchState.GettingInfo:
                break;

            case MatchState.Readying:
                break;

            case MatchState.Matching:
                break;

            case MatchState.Match:
                // Fires only once, because switching to Start leaves this case; the animation
                // starts two seconds after SetMatchLayer reset the timer.
                if (_elapsedTime >= kMatchTime)
                {
                    LobbyUIManager.Shared.StartAnimation(SceneType.TW);
                    CurrentMatchState = MatchState.Start;
                }
                break;

            case MatchState.Start:
                break;
        }
    }
    #endregion

    #region Interface
    /// <summary>
    /// Sets Shared and fills every static part of the screen, so it must run before the lobby is
    /// used.
    /// </summary>
    public override void Init()
    {
        _shared = this;
        SetEnteranceLayer();
        SetRewardInfo();
        // With the rate setting off, both ranking panels are hidden.
        if (!GlobalSettingData.Shared.IsPvPSmashRateOn)
        {
            _leftRanking.SetActive(false);
            _rightRanking.SetActive(false);
        }

        // Each league has its own icon, and the master icon is also moved 6 units along local Y. A
        // league outside these four leaves the icon and text as they were.
        switch (PvPPlayerInfo.Shared.League)
        {
			case ELEAGUE_TYPE.BRONZE:
				_sprMyLeague.SetSprite("ui_pvp_icon_mini_01");
				_txtMyLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.BRONZE);
				break;
			
			case ELEAGUE_TYPE.SILVER:
				_sprMyLeague.SetSprite("ui_pvp_icon_mini_02");
				_txtMyLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.SILVER);
				break;
			
			case ELEAGUE_TYPE.GOLD:
				_sprMyLeague.SetSprite("ui_pvp_icon_mini_03");
				_txtMyLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.GOLD);
				break;
			
			case ELEAGUE_TYPE.MASTER:
				_sprMyLeague.SetSprite("ui_pvp_icon_mini_04");
				_sprMyLeague.transform.AddLocalY(6);
				_txtMyLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.MASTER);
				break;

	   }
       // A rank of zero or below means unranked and is shown as a dash.
       if (PvPPlayerInfo.Shared.Rank <= 0)
       {
            _txtMyRank.text = "-";
       }
       else
       {
            _txtMyRank.text = string.Format("{0} {1}{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_RANK"), PvPPlayerInfo.Shared.Rank, TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_GRADE"));
       }
       _txtMyRating.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_RATING"),PvPResultData.GetLeagueRating());
       _txtMyName.Text = PlayerInfo.Shared.NickName;

       // The selected guardian's definition gives the visual id, which names the battle unit model
       // to build.
       GuardianData guardian = LocalDatabase.Shared.GetDefinition<GuardianData>(PlayerInfo.Shared.SelectedSister);
       BattleUnitDefinition unit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(guardian.visualID);
       if (_myGuardian != null)
       {
           _myGuardian.Dispose();
       }
       _myGuardian = VillageUnit.New(unit, _trMyGuardianParent, Vector3.zero, null);
       // Handles only modifiers whose exact type is the transcendence modifier, so subclasses fail
       // this test. For each of its part modifiers, any part named in a level-3 parts entry of the
       // guardian is set to z 0.1.
       foreach (VillageUnitModifier mod in _myGuardian.GetModifiers())
       {
           if (mod.GetType() == typeof(VillageUnitTranscendenceModifier))
           {
               VillageUnitTranscendenceModifier tmod = mod as VillageUnitTranscendenceModifier;


               foreach (VillageUnitPartsModifier pmod in tmod.partMods)
               {
                   foreach (GuardianData.PartsData part in guardian.partsList)
                   {
                       if (part.level != 3) continue;
                       foreach (string name in part.parts)
                       {
                           if (name == pmod.Part.Key)
                               pmod.SetPartZ(0.1f);
                       }
                   }
               }
           }
       }

       // The lobby starts with no info button selected and the bubble hidden.
       _infoButtonGroup.SelectedIndex = -1;
       _info.gameObject.SetActive(false);
   
        if (GlobalSettingData.Shared.IsVIPOn)
        {
            _goMyVip.SetActive(true);
            _txtMyVipLevel.text =PlayerInfo.Shared.VIPLevel.ToString();
        }
        else
        {
            _goMyVip.SetActive(false);
        }

		// Once, after 0.1 s, sets the chat top depth to this popup's z minus 700. OnReactive
		// repeats this, and Exit and OnDisable reset it to 0.
		MuInterval.SetUnique((int runcount) =>
		                     {
			ChatManager.Shared.SetTopDepth(transform.position.z-700);
			
		}, 0.1f, 1);
    }

    public override void Exit()
    {
        // Leaves the multiplayer room before popping the popup, then clears Shared so the delayed
        // nickname send finds no lobby.
        MultiManager.LeaveRoom();
        PopupUIManager.Shared.ListPop(this, true);
        _shared = null;
		ChatManager.Shared.SetTopDepth(0);
    }

    public override void OnReactive()
    {
		MuInterval.SetUnique((int runcount) =>
		                     {
			ChatManager.Shared.SetTopDepth(transform.position.z-700);
			
		}, 0.1f, 1);
    }

    /// <summary>
    /// Resets the chat depth whenever this object is disabled; the null check covers the case where
    /// no chat manager is available.
    /// </summary>
    public void OnDisable()
    {
        if(ChatManager.Shared != null)
        {
            ChatManager.Shared.SetTopDepth(0);
        }
    }
    #endregion

    #region Button event

    private void BtnRank()
    {
		OnRank();
    }

    private void BtnHonor()
    {
        // Blocked while a macro penalty is running; Check shows the message itself.
        if (!Check())
            return;

        // The game type is recorded before the server call is made.
        TWWorldManager.GameType = EMULTI_GAMETYPE.TW_HONOR;

        NetCommunicator.NewRequest("smashmatching", NetHelper.PlayerIdParam, "twmatch", null,
                delegate(NetCommunicator.Response res)
                            {
                                if (res.IsSucceed)
                                {
                                    // The parsed JSON value is unboxed as a float and then
                                    // truncated to int.
                                    Hashtable hs = res.JsonHash["smashmatching"] as Hashtable;
                                    poolNum = (int)(float)hs["pool_num"];
                                    if (Config.IsDebug)
                                    {
                                        _txtPoolNum.gameObject.SetActive(true);
                                        _txtPoolNum.text = poolNum.ToString();
                                    }


                                    // Creates the game for this pool, switches to the finding
                                    // layer and enters Connecting. On a failed response nothing
                                    // changes and the lobby stays as it was.
                                    MultiManager.CreateTWHonorGame(poolNum);
                                    SetFindingLayer();
                                    CurrentMatchState = MatchState.Connecting;
                                }
                            })
                .Call(true);
    }

    /// <summary>
    /// Same flow as BtnHonor, but with the normal game type and the normal game creation call.
    /// </summary>
    private void BtnNormal()
    {
		if (!Check())
			return;

		TWWorldManager.GameType = EMULTI_GAMETYPE.TW_NORMAL;
        
        NetCommunicator.NewRequest("smashmatching", NetHelper.PlayerIdParam, "twmatch", null,
                delegate(NetCommunicator.Response res)
                            {
                                if (res.IsSucceed)
                                {
                                    Hashtable hs = res.JsonHash["smashmatching"] as Hashtable;
                                    poolNum = (int)(float)hs["pool_num"];
                                    if (Config.IsDebug)
                                    {
                                        _txtPoolNum.gameObject.SetActive(true);
                                        _txtPoolNum.text = poolNum.ToString();
                                    }

                                    MultiManager.CreateTWNormalGame(poolNum);
                                    SetFindingLayer();
                                    CurrentMatchState = MatchState.Connecting;
                                }
                            })
                .Call(true);  
    }

    private void BtnPractice()
    {
        if (!Check())
            return;

        // Practice skips matchmaking and opens the room selection popup instead.
        TWWorldManager.GameType = EMULTI_GAMETYPE.TW_PRIVATE;
        
        PopupUIManager.Shared.CreatePopup(PopupType.TWRoomSelectUI, false);
    }

    private void BtnInfo()
    {
        _info.gameObject.SetActive(true);
        _elapsedTime = 0;

        // The selected toggle picks the text and the anchor: 0 is general info, 1 honor, 2 normal
        // and 3 practice. Honor and practice show the lock text when their mode is closed. Any
        // other index, such as -1, hides the bubble again.
        switch (_infoButtonGroup.SelectedIndex)
        {
            case 0:
                _info.Set("TEXT_PVP_SMASH_META_LOBBY_GET_INFO");
                _info.transform.parent = _trInfos[0].transform;
                break;

            case 1:
                if (GlobalSettingData.Shared.IsHonorOpen)
                {
                    _info.Set("TEXT_PVP_SMASH_META_LOBBY_BUTTON_HONOR_INFO");
                }
                else
                {
                    _info.Set("TEXT_PVP_SMASH_META_LOBBY_BUTTON_LOCK_INFO");
                }
                _info.transform.parent = _trInfos[1].transform;
                break;

            case 2:
                _info.Set("TEXT_PVP_SMASH_META_LOBBY_BUTTON_NORMAL_INFO");
                _info.transform.parent = _trInfos[2].transform;
                break;

            case 3:
                if (GlobalSettingData.Shared.IsPrivateOpen)
                {
                    _info.Set("TEXT_PVP_SMASH_META_LOBBY_BUTTON_PRACTICE_INFO");
                }
                else
                {
                    _info.Set("TEXT_PVP_SMASH_META_LOBBY_BUTTON_LOCK_INFO");
                }
                _info.transform.parent = _trInfos[3].transform;
                break;

            default:
                _info.gameObject.SetActive(false);
                break;
        }
        // Resets the local transform under the new parent, then places the bubble at local z -200.
        _info.transform.Reset();
        _info.transform.SetLocalZ(-200);
    }

    private void OnRank()
    {
        // Clears both cached ranking lists before new data arrives.
        PvPRankingData.RemoveAll();
        PvPFriendRankingData.RemoveAll();

        Hashtable param = NetHelper.PlayerIdParam;
        // The friend ranking and settle time requests fire without being waited on; the popup
        // opens only from the main ranking response.
        NetCommunicator.NewRequest("pvpranking_friend", param, string.Empty, null, null).Call(false);
        NetCommunicator.NewRequest("get_settle_remaintime", param, string.Empty, null,
                delegate(NetCommunicator.Response res)
                            {
                                if (res.IsSucceed && res.JsonHash.ContainsKey("settle_remaintime"))
                                {
                                    PvPRankingData.SettleRemainTime = (float)res.JsonHash["settle_remaintime"];
                                }
                            })
                .Call(false);

        // The offset is the cached count, which is 0 right after RemoveAll, so the first page is
        // requested.
        param["offset"] = PvPRankingData.Count;
        param.Add("country", EtcUtils.GetCountryCode());
        NetCommunicator.NewRequest("pvpranking", param, "pvpranking", null,
                delegate(NetCommunicator.Response res)
                            {
                                if (res.IsSucceed)
                                {
                                    PopupUIManager.Shared.CreatePopup(PopupType.PvPRankUI, true);
                                }
                            })
                .Call(true);
    }
    #endregion

    #region Pivate method
    /// <summary>
    /// Shows the first reward whose day matches today's UTC weekday; if no definition matches, the
    /// reward sprite and value are left unchanged.
    /// </summary>
    private void SetRewardInfo()
    {
        foreach (TWRewardDailyData reward in LocalDatabase.Shared.GetDefinitions<TWRewardDailyData>())
        {
            if (reward.day == System.DateTime.UtcNow.DayOfWeek)
            {
                EtcUtils.SetMultiReward(_sprReward, reward.type, reward.val.ToString());
                _txtRewardValue.text = string.Format("X {0}",reward.val);
                break;
            }
        }

        // Marks claimed rewards. With TWRewardCount 2 and three checks, checks 0 and 1 get the
        // filled sprite and check 2 gets the empty one.
        for (int i = 0; i < _sprChecks.Length; ++i)
        {
            if (i < PlayerInfo.Shared.TWRewardCount)
            {
                _sprChecks[i].SetSprite("ui_icon_check_04_01");
            }
            else
            {
                _sprChecks[i].SetSprite("ui_icon_check_04_02");
            }
        }

        // The lock shows once the count reaches kMAX_REWARD_NUM, which is 3.
        if (PlayerInfo.Shared.TWRewardCount >= TWRewardDailyData.kMAX_REWARD_NUM)
        {
            _goLock.SetActive(true);
        }
        else
        {
            _goLock.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the entrance layer with the exit and rank buttons, and sets the lock overlays from
    /// current honor and the open settings.
    /// </summary>
    private void SetEnteranceLayer()
    {
        _goEnteranceLayer.SetActive(true);
        _goFindingLayer.SetActive(false);
        _goMatchLayer.SetActive(false);

        _goExit.SetActive(true);
        _goRank.SetActive(true);

        _txtRequireHonor.text = GlobalSettingData.Shared.PvPsmashHonorEnterCost.ToString();
        _txtRequireHonorLock.text = GlobalSettingData.Shared.PvPsmashHonorEnterCost.ToString();

        // Too little honor locks the honor button and shows a shortage text.
        if (PlayerInfo.Shared.Honor < GlobalSettingData.Shared.PvPsmashHonorEnterCost)
        {
            _lockHonor.SetActive(true);
            _txtLockHonor.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_ERROR_TITLE_HONOR");
        }
        else
        {
            _lockHonor.SetActive(false);
        }

        // The closed-mode check runs after the honor check, so its lock and text win over the
        // shortage text.
        if (!GlobalSettingData.Shared.IsHonorOpen)
        {
            _lockHonor.SetActive(true);
            _txtLockHonor.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_BUTTON_HONOR");
        }

        if(!GlobalSettingData.Shared.IsPrivateOpen)
        {
            _lockPrivate.SetActive(true);
        }
        else
        {
            _lockPrivate.SetActive(false);
        }
    }

    /// <summary>
    /// Public; used when matchmaking starts, and hides the rank button while keeping the exit
    /// button.
    /// </summary>
    public void SetFindingLayer()
    {
        _goEnteranceLayer.SetActive(false);
        _goFindingLayer.SetActive(true);
        _goMatchLayer.SetActive(false);

        _goExit.SetActive(true);
        _goRank.SetActive(false);
    }

    /// <summary>
    /// Setting Match here and resetting _elapsedTime below starts the two-second countdown in
    /// Update.
    /// </summary>
    private void SetMatchLayer()
    {
        CurrentMatchState = MatchState.Match;

        _goEnteranceLayer.SetActive(false);
        _goFindingLayer.SetActive(false);
        _goMatchLayer.SetActive(true);

        AudioDefinition audio = LocalDatabase.Shared.GetDefinition<AudioDefinition>("SND_GUARDIAN_BATTLE_START");
        if (audio != null)
        {
            AudioManager.Shared.Play(audio, false);
        }
        _goExit.SetActive(false);
        _goRank.SetActive(false);
        _elapsedTime = 0;

		// Opponent data comes from TWData; the league icons follow the same mapping as in Init.
		switch (TWData.Get().League)
		{
		case ELEAGUE_TYPE.BRONZE:
			_sprELeague.SetSprite("ui_pvp_icon_mini_01");
			_txtELeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.BRONZE);
			break;
			
		case ELEAGUE_TYPE.SILVER:
			_sprELeague.SetSprite("ui_pvp_icon_mini_02");
			_txtELeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.SILVER);
			break;
			
		case ELEAGUE_TYPE.GOLD:
			_sprELeague.SetSprite("ui_pvp_icon_mini_03");
			_txtELeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.GOLD);
			break;
			
		case ELEAGUE_TYPE.MASTER:
			_sprELeague.SetSprite("ui_pvp_icon_mini_04");
			_sprELeague.transform.AddLocalY(6);
			_txtELeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.MASTER);
			break;

		}

        _txtERating.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_RATING"), TWData.Get().Rating);
        // A non-positive opponent rank shows a dash, as it does for the local player.
        if (TWData.Get().Rank <= 0)
		{
			_txtERank.text = "-";
		}
		else
		{
			_txtERank.text = string.Format("{0} {1}{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_RANK"), TWData.Get().Rank, TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_GRADE"));
		}
		_txtEName.Text = TWData.Get().nickname;

        if (GlobalSettingData.Shared.IsVIPOn)
        {
            _goEVip.SetActive(true);
            _txtEVipLevel.text =TWData.Get().vipLevel.ToString();
        }
        else
        {
            _goEVip.SetActive(false);
        }

        GuardianData guardian = LocalDatabase.Shared.GetDefinition<GuardianData>(TWData.Get().sister);

        BattleUnitDefinition unit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(guardian.visualID);
        if (_eGuardian != null)
        {
            _eGuardian.Dispose();
        }
        _eGuardian = VillageUnit.New(unit, _trEGuardianParent, Vector3.zero, null);
        // Same part handling as in Init, but the opponent's level-3 parts are set to z 10.
        foreach (VillageUnitModifier mod in _eGuardian.GetModifiers())
        {
            if (mod.GetType() == typeof(VillageUnitTranscendenceModifier))
            {
                VillageUnitTranscendenceModifier tmod = mod as VillageUnitTranscendenceModifier;


                foreach (VillageUnitPartsModifier pmod in tmod.partMods)
                {
                    foreach (GuardianData.PartsData part in guardian.partsList)
                    {
                        if (part.level != 3) continue;
                        foreach (string name in part.parts)
                        {
                            if (name == pmod.Part.Key)
                                pmod.SetPartZ(10);
                        }
                    }
                }
            }
        }
    }

    public void CheckReady()
    {
        // Does nothing outside Readying. The honor and normal path switches to Matching first, so
        // a second call cannot send smashplay twice.
        if (CurrentMatchState == MatchState.Readying)
        {
            if (MultiManager.GameType == EMULTI_GAMETYPE.TW_HONOR 
                || MultiManager.GameType == EMULTI_GAMETYPE.TW_NORMAL)
            {
                // Both ready flags must be set; until then the call does nothing and must run
                // again.
                if (MultiManager.Datas.isMyReadyed
                    && MultiManager.Datas.isAnotherReadyed)
                {
                    CurrentMatchState = MatchState.Matching;

                    // The request carries the opponent's nickname and a game type string of HONOR
                    // or NORMAL.
                    Hashtable hash = NetHelper.PlayerIdParam;
                    hash.Add("enemyname", TWData.Get().nickname);

                    switch (MultiManager.GameType)
                    {
                        case EMULTI_GAMETYPE.TW_HONOR:
                            hash.Add("gametype", "HONOR");
                            break;
                        case EMULTI_GAMETYPE.TW_NORMAL:
                            hash.Add("gametype", "NORMAL");
                            break;
                    }

                    NetCommunicator.NewRequest("smashplay", hash, "3waveplay", null,
                            delegate(NetCommunicator.Response res)
                                        {
                                            if (res.IsSucceed)
                                            {
                                                SetMatchLayer();
                                            }
                                        })
                            .Call(true);
                    // Play tracking is updated right after the request is sent, not when its
                    // response arrives.
                    PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.PLAY);
                }
            }
            else if(MultiManager.GameType == EMULTI_GAMETYPE.TW_PRIVATE)
            {
                // Private games need no server call and go straight to the match layer.
                SetMatchLayer();
            }
        }
    }
    #endregion
    /// <summary>
    /// Returns false and opens a penalty message while a macro penalty has time left; the popup
    /// exits itself when it is closed.
    /// </summary>
    private bool Check()
    {
        if (PlayerInfo.Shared.MacroPenaltyRemainTime().TotalSeconds > 0)
        {
            MacroFailMessageBoxPopup popup = ((Component)PopupUIManager.Shared.CreatePopup(PopupType.MacroFailMessage, true)).GetComponent<MacroFailMessageBoxPopup>();
            popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_PENALTY_TITLE");
            popup.OriginMessage = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_QUIZ_FAIL_DESC") + "\n\n" + TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_PENALTY_REMAIN_TIME");
            popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
            popup.OnClose += delegate(Popup targetPopup, PopupResult result)
            {
                targetPopup.Exit();
            };
            return false;
        }
        return true;
    }
}

/*
 * Runs the client's startup data load through a lazily created singleton. The constructor
 * subscribes to login completion and replays cached JSON files into the database. Each loading
 * phase sends one request per action name and counts responses down, and the final response
 * decides the next step. Static definitions lead either to a login popup for a first-time guest or
 * to LoadPlayerData, whose last response links definitions, starts the notice chain, raises
 * OnFinishedRemoteDataLoad and marks loading finished. After login, the dynamic actions are
 * fetched separately and raise OnFinishedDynamicLoad.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class RemoteDataLoader
{
    // 스트링 리소스 노티 알림.
    #region 서버 푸쉬. 원격 공지
    private bool hasNotice;

    public VoidDelegate OnFinishedDynamicLoad;
    #endregion

    /// <summary>
    /// Shared countdown used by LoadDefinitions, LoadDynamicDefinitions, OnlyLoadAllDefinition and
    /// HandleResponseDefinition. Each of them resets the counter and its handlers decrement it, so
    /// only one of these loads should be in flight at a time.
    /// </summary>
    int leftRecvDefinitionCount;
    int leftPlayerDataCount;

	bool isFinishedDataLoad;

	bool ispartychanged = false;

	/// <summary>
	/// Maps a local save file name to the server action whose data it holds. LoadLocalData reads
	/// every file listed here.
	/// </summary>
	public Dictionary<string, string> LocalSaveActionByData = new Dictionary<string, string>();

	/// <summary>
	/// The constructor wires CashItemManager to the load-finished event and this loader to login
	/// completion, then loads cached files. These steps run every time Shared has to create a new
	/// instance.
	/// </summary>
	protected RemoteDataLoader()
	{
		CashItemManager.IsInitialized = false;
		OnFinishedRemoteDataLoad	+= CashItemManager.OnFinishedRemoteDataLoad;
		LocalDatabase.Shared.OnCompleteLogin += Handle_OnCompleteLogin;

		// 저장도 하고 있을 수 있음
		LocalSaveActionByData.Add("textlocaledynamic", "get_textlocaledynamic");
		
		LoadLocalData();
	}
    #region Attribute
    #region Static Singleton
    protected static RemoteDataLoader _shared = null;
    #endregion Static Singleton

    /// <summary>
    /// The static definition actions that LoadDefinitions requests. Each response decrements the
    /// counter, so the length of this list decides how many responses end the phase.
    /// </summary>
    List<string> actions = new List<string>()
    {
        "get_chapter",
        "get_stage",
        "get_visualeffect",
        "get_textlocale",
		"get_sound",
        "get_hero_trainingpoint",
        "get_hero_sell_cost",
        "get_hero_upgrade_cost",
        "get_weapon_convert_cost",        
        "get_weapon_sell_cost",
        "get_dialogueevent",
        "get_questevent",
		"get_npccharacter",
		"get_portraitdata",
		"get_gacha",
		"get_oven",
		"get_level_props",
        "get_dailyreward",
        "get_dailyreward_return",
        "get_dialogues",
		"get_dialogues_category",
		"get_weaponcategory",
        "get_weapon",        
        "get_weapon_convert_exclusive_option",
        "get_bread",
        "get_characterclass",
        "get_character_stat",
        "get_character_visual",
		"get_skill",
        "get_projectile",
		"get_battlesettings",
        "get_charweapon_binder",
        "get_pattern",
        "get_bosspassive",
		"get_sister",
		"get_passive",
		"get_addstate",
        "get_weapon_convert_list",
        "get_pvp_roundreward",
        "get_pvp_weekreward",
		"get_cutscene",
		"get_dungeon",
        "get_raid",
        "get_pvp_itemlist",

        "get_tip_new",

        "get_weapon_dismantle_props",
        "get_weapon_gradeup_cost",

        "get_worldrules",
        "get_pointdrop",

        // 광산 이벤트
        "get_minesaleevent",

        // 쇼핑몰 초보자 지원
        "get_novice_support_reward",

        // 컷씬 뷰어
        "get_cutscene_viewer_main",
        "get_cutscene_viewer_sub",
        "get_cutscene_bgm",

        // 영웅 도서관
        "get_hero_bookroom_main",
        "get_hero_bookroom_sub",
        "get_library", 
        "get_hero_bookunlock",        

        // 미스션북
        "get_episodereward",

		// 가디언
		"get_guardian_data",
		"get_guardian_upgrade",

		// PvP 스매쉬 모드
		"get_pvp_smashreward_daily",
		"get_pvp_smashreward_rating",

        // 캐릭터 강화
        "get_addstatitem",
        "get_character_addstatmax",
        //코스튬
        "get_costume",
        //상자 뽑기
        "get_choice_gacha",
        //VIP
        "get_vip",
        //일일미션
        "get_dailyquestevent",
        //주간미션
        "get_weeklyquestevent",
        //특별 버프제
        "get_abilitybuff",
        //교감기능
        "get_sisroom_dialogue_group",
        //반지
        "get_ring",
        //반지옵션
        "get_ringoption",
        //반지 옵션 도움말
        "get_ringoptionhelp",
        //반지 판매금액
		"get_ring_sell_cost"
        
    };
    #endregion Attribute

    #region Property
    /// <summary>
    /// Raised after player data finishes loading. It is also raised when LoginAndLoad finds data
    /// already loaded and at the end of OnlyLoadAllDefinition.
    /// </summary>
    public event VoidDelegate OnFinishedRemoteDataLoad;

    // API에서 사용하는 곳이 있어 public으로 체크함
    public static readonly HashSet<string> kDYNAMIC_ACTIONS = new HashSet<string>(new string[]{
        "get_globalsettings",
        "get_textlocaledynamic",
		"get_starterpackage",
		"get_player_custompackage",
		"get_promotionitems",
		"get_shop",
		"get_eventitem",
		"get_eventinfo"
	});

    /// <summary>
    /// Creates the instance on first access, without locking.
    /// </summary>
    public static RemoteDataLoader Shared
    {
        get
        {
            if (_shared == null)
            {
                _shared = new RemoteDataLoader();
            }
            return _shared;
        }
    }
    /// <summary>
    /// Reads the static field, so the result reports whether any instance exists, no matter which
    /// instance is asked.
    /// </summary>
    public bool IsAwake
    {
        get
        {
            return _shared != null;
        }
    }

    public bool HasNotice
    {
        get
        {
            return hasNotice;
        }
    }
    #endregion Property
    

    #region Lifetime
    /// <summary>
    /// Drops the singleton so that the next Shared access builds a fresh loader, which reruns the
    /// constructor and rereads local files. The save-action map is cleared and nulled first.
    /// </summary>
    public static void Purge()
    {
        if (_shared != null)
        {
            if (_shared.LocalSaveActionByData != null)
            {
                _shared.LocalSaveActionByData.Clear();
                _shared.LocalSaveActionByData = null;
            }
            _shared = null;
        }
    }
    public void Init()
    {
        
    }

	/// <summary>
	/// For each saved key, a key registered in DataFieldDefinitionTable goes through a reflective
	/// generic dispatch into LocalDatabase. Every other key is routed by the switch to a
	/// hand-written parser.
	/// </summary>
	public void LoadLocalData()
	{
		foreach(var key in LocalSaveActionByData.Keys)
		{
			Type defType;

			string data = LocalDataSaveManager.Shared.FileLoadToString(key, false);
			// IKeyDefinitionData definitino key가 해당될때
			if (LocalDatabase.Shared.DataFieldDefinitionTable.TryGetValue(key, out defType))
			{				
				// Empty files are skipped only on the generic path. The switch path hands whatever
				// was read straight to the JSON decoder.
				if(string.IsNullOrEmpty(data))
					continue;

				// MakeGenericMethod closes the dispatch method over the type registered for this
				// key, so one reflective call serves every registered table.
				MethodInfo miDispatch = LocalDatabase.Shared.miDispatchDefinitionDataByFieldValue.MakeGenericMethod(new Type[] { defType });
				miDispatch.Invoke(LocalDatabase.Shared, new System.Object[] { Procurios.Public.JSON.JsonDecode(data) });
			}
			// 별도 처리 필요
			else
			{
				switch (key)
				{
                    case "battlesettings":
                        BattleSettingData.ParseRemote(GetAnyHashtable(Procurios.Public.JSON.JsonDecode(data)));
                        break;
					// globalsettings
					case "globalsettings":
						// GetAnyHashtable returns null when the decoded JSON is neither an object
						// nor an array, so globalsettings is parsed only when a table was found.
						if (GetAnyHashtable(Procurios.Public.JSON.JsonDecode(data)) != null)
						{
							GlobalSettingData.ParseRemote(GetAnyHashtable(Procurios.Public.JSON.JsonDecode(data)));
						}
						break;
                    case "playerinfo":
                        PlayerInfo.ParseRemote(GetAnyHashtable(Procurios.Public.JSON.JsonDecode(data)));
                        break;
                    case "playercharacters":
                        PlayerInfo.ParseOwnUnits(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "update_playercharacters":
                        PlayerInfo.ParseUpdateOwnUnits(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "playerweapons":
                        PlayerInfo.ParseOwnWeapons(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "update_playerweapons":
                        PlayerInfo.ParseUpdateOwnWeapons(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "playerrings":
                        PlayerInfo.ParseOwnRings(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "update_playerrings":
                        PlayerInfo.ParseUpdateOwnRings(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "playerbreads":
                        PlayerInfo.ParseOwnBreads(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "update_playerbreads":
                        PlayerInfo.ParseUpdateOwnBreads(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "playercostumes":
                        PlayerInfo.ParseOwnCostumes(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "update_playercostume":
                        PlayerInfo.ParseUpdateOwnCostumes(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "playerparty":
                        PlayerInfo.Shared.ParseParty(Procurios.Public.JSON.JsonDecode(data));
                        break;
                    case "changeweapon":
                        PlayerInfo.ParseUnit(Procurios.Public.JSON.JsonDecode(data));
                        break;
                }
			}
		}
	}

    /// <summary>
    /// Login completion starts the locale-dependent dynamic definitions, which report through
    /// OnFinishedDynamicLoad.
    /// </summary>
    void Handle_OnCompleteLogin()
    {
        LoadDynamicDefinitions();
    }
    #endregion Lifetime

    #region Methods
    #region Public
    public void LoadConcreteDefinitions()
    {
        LoadDefinitions();
    }

    /// <summary>
    /// An object is returned as-is. For an array, only the first element is used, and the result is
    /// null if that element is not a Hashtable. Any other value yields null.
    /// </summary>
    public Hashtable GetAnyHashtable(System.Object o)
    {
        if (o is Hashtable)
            return o as Hashtable;
        else if (o is ArrayList)
            return ((o as ArrayList)[0]) as Hashtable;

        return null;
    }

    /// <summary>
    /// Asks for notices. Success only sets hasNotice and starts caching notice textures; the popups
    /// appear later, from HandleResponsePlayerData.
    /// </summary>
    public void GetNotice()
    {
		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("os_type", "Android");
        NetCommunicator.NewRequest("get_notice", param, "GetNotice", null, Handle_GetNotice).Call();    
    }

    #region private
    void Handle_GetNotice(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            hasNotice = true;
			TextureCache.Inst.LoadData(TextureCache.ECACHE_TYPE.Notice);
        }
    }

    /// <summary>
    /// Shows notices one at a time through recursion, where each step ends by calling
    /// ViewNotice(index + 1) directly or from a popup's close handler. Entries titled
    /// DO_NOT_DISPLAY, and text-only entries missing a title or content, are skipped at once. The
    /// chain stops once index reaches the list count.
    /// </summary>
    void ViewNotice(int index)
    {
        // 보여줄 공지가 중간에 사라질 수 있음
        if (index >= NoticeDefinition.NoticeList.Count)
        {
            hasNotice = false;
            return;
        }

        // 첨부된 이미지가 없을때.
        if (string.IsNullOrEmpty(NoticeDefinition.NoticeList[index].ImageUrl))
        {
            if (NoticeDefinition.NoticeList[index].TxtTitle != "DO_NOT_DISPLAY")
            {
				if (string.IsNullOrEmpty(NoticeDefinition.NoticeList[index].TxtTitle)
				   || string.IsNullOrEmpty(NoticeDefinition.NoticeList[index].TxtContent)) 
				{
					ViewNotice(index + 1);
					return;
				}
				
				SimpleMessageScrollBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage_Scroll).GetComponent<SimpleMessageScrollBoxPopup>();

				popup.TitleStr = NoticeDefinition.NoticeList[index].TxtTitle;
				popup.MessageStr = NoticeDefinition.NoticeList[index].TxtContent;

                popup.CurrentStyle = SimpleMessageScrollBoxPopup.Style.CONFIRM;									

				// OK and CANCEL both advance to the next notice. Any other result ends the chain
				// with hasNotice still true.
				popup.OnClose += delegate(Popup p, PopupResult result) {
					p.Exit();

					switch (result)
					{
					case PopupResult.OK:
						ViewNotice(index + 1);
						break;
					case PopupResult.CANCEL:
						ViewNotice(index + 1);
						break;
					}
				};
			}
            else
            {
                ViewNotice(index + 1);
            }
		}
		// 이미지가 첨부되어 있을때
		else
		{
            if (NoticeDefinition.NoticeList[index].TxtTitle != "DO_NOT_DISPLAY")
            {
                // An image notice advances on any exit result, unlike the text popup, which reacts
                // only to OK and CANCEL.
                ImageNoticeBox imageBox = PopupUIManager.Shared.CreatePopup(PopupType.ImageNotice).GetComponent<ImageNoticeBox>();

                if (NoticeDefinition.NoticeList[index].UseDailyNotice)       //하루보지 않기 사용이면
                {
                    imageBox.checkBox.gameObject.SetActive(true);   //체크박스 활성화
                }
                else
                {
                    imageBox.checkBox.gameObject.SetActive(false);  //체크박스 비활성화
                }

                imageBox.SetImage(NoticeDefinition.NoticeList[index].ID, NoticeDefinition.NoticeList[index].ImageUrl, NoticeDefinition.NoticeList[index].LinkUrl);
                imageBox.Set(NoticeDefinition.NoticeList[index].TxtTitle, NoticeDefinition.NoticeList[index].TxtContent, NoticeDefinition.NoticeList[index].PostDone, NoticeDefinition.NoticeList[index].ShowPostdate);


                imageBox.OnExit += delegate (Popup p, PopupResult result)
                {
                    p.Exit();
                    ViewNotice(index + 1);
                };
            }
            else
            {
                ViewNotice(index + 1);
            }
		}
    }
    #endregion private

	/// <summary>
	/// Takes one of three paths. When not logged in, it sends the init request. When data is
	/// already loaded and force_refresh is false, it only raises OnFinishedRemoteDataLoad again.
	/// Otherwise it reloads all definitions. The loading indicator is disabled on every path.
	/// </summary>
	public void LoginAndLoad(bool force_refresh = false) {
		if (!LocalDatabase.Shared.IsServerLogged) {
			Hashtable param = NetHelper.PlayerIdParam;
			param["auth_ticket"] = HSPCore.GetInstance().GetTicket();
			param["country"] = HSPUtil.GetCountryCode();
			param["account_type"] = HSPCore.GetInstance().GetLoginType().ToString ();
			NetCommunicator.NewRequest("init", param, "initinit").Call();
		} else if (IsFinishedDataLoad && !force_refresh) {
            if (OnFinishedRemoteDataLoad != null)
            {
                OnFinishedRemoteDataLoad.Invoke();
            }
		} else {
			LoadDefinitions ();
		}
		
		ShotLoading.Shared.Enabled = false;
	}

    /// <summary>
    /// Loads in two stages: all dynamic actions first, then, when the last of them answers, the
    /// local action list. The final response raises OnFinishedRemoteDataLoad without loading any
    /// player data.
    /// </summary>
    public void OnlyLoadAllDefinition()
    {
        string[] actions = new string[]
        {
            "get_weaponcategory",
            "get_weapon",
            "get_weapon_convert_exclusive_option",
			"get_ring",
            "get_bread",
            "get_characterclass",
            "get_character_stat",
            "get_character_visual",
            "get_skill",
            "get_projectile",
			"get_battlesettings",
            "get_charweapon_binder",
            "get_pattern",
            "get_bosspassive",  
            "get_portraitdata",
            "get_chapter",
            "get_stage",
            "get_visualeffect",
            "get_textlocale",			
			"get_sound",
			"get_gacha",
			"get_oven",
			"get_level_props",
            "get_pvp_itemlist",
            "get_tip_new",
		    "get_dungeon",
            "get_raid", 
		    "get_weapon_dismantle_props",
            "get_weapon_gradeup_cost",

            "get_worldrules",

            // 광산 이벤트
            "get_minesaleevent",

            // 쇼핑몰 초보자 지원
            "get_novice_support_reward",

            // 컷씬 뷰어
            "get_cutscene_viewer_main",
            "get_cutscene_viewer_sub",
            "get_cutscene_bgm",

            // 영웅 도서관
            "get_hero_bookroom_main",
            "get_hero_bookroom_sub",
            "get_library",
            "get_hero_bookunlock",
            
            // 미스션북
            "get_episodereward",

            // 캐릭터 강화
            "get_addstatitem",
            "get_character_addstatmax",
		    "get_dialogues",
		    "get_dialogues_category",  		                
            //코스튬
            "get_costume",            
			//상자 뽑기
			"get_choice_gacha",
            //일일미션
            "get_dailyquestevent",            
            //주간미션
            "get_weeklyquestevent",
            //VIP
            "get_vip",
            //특별 버프제
            "get_abilitybuff",
            //교감기능
            "get_sisroom_dialogue_group",
            //반지
            "get_ring",
            //반지옵션
            "get_ringoption",
            //반지 옵션 도움말
            "get_ringoptionhelp",
            //반지 판매금액
            "get_ring_sell_cost"
        };

		leftRecvDefinitionCount = kDYNAMIC_ACTIONS.Count;
		foreach (var action in kDYNAMIC_ACTIONS)
		{
			NetCommunicator.NewRequest(action, NetHelper.PlayerIdParam, "defs", null, delegate(NetCommunicator.Response ress){
				leftRecvDefinitionCount--;
				if (leftRecvDefinitionCount == 0)
				{
                    // The counter is reused for the second stage. get_ring appears twice in the
                    // list, and each copy sends its own request, so the expected count still
                    // matches the responses.
                    leftRecvDefinitionCount = actions.Length;

                    foreach (var subaction in actions)
                    {
                        NetCommunicator.NewRequest(subaction, NetHelper.PlayerIdParam, "defs", null, delegate (NetCommunicator.Response res) {
                            leftRecvDefinitionCount--;
                            if (leftRecvDefinitionCount == 0)
                            {
                                if (OnFinishedRemoteDataLoad != null)
                                    OnFinishedRemoteDataLoad();
                            }
                        }).Call();
                    }                    
				}
			}).Call();
		}
    }
    #endregion Public

    #region Private
    protected void LoadDefinitions()
    {
        // The counter is set to the list size before anything is sent, so the last response to
        // arrive triggers the next step no matter the order of responses.
        leftRecvDefinitionCount = actions.Count;

        foreach (var action in actions)
        {
            if (Config.IsDebug)
            {
                Debug.LogWarning(action);
            }
            
            NetCommunicator.NewRequest(action, NetHelper.PlayerIdParam, "defs", null, delegate(NetCommunicator.Response res){
                leftRecvDefinitionCount--;
                if (leftRecvDefinitionCount == 0)
                {
                    // A guest whose FirstLogin preference is unset (0) gets the login popup
                    // instead, and LoadPlayerData is not called from here in that case.
                    int firstLogin = PlayerPrefs.GetInt("FirstLogin", 0);
                    if (firstLogin == 0 && HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.GUEST)
                    {
                        LoginUI_New bg = PopupUIManager.Shared.CreatePopup(PopupType.LoginUI_New, false).GetComponent<LoginUI_New>();                        
                    }
                    else
                    {
                        LoadPlayerData();
                    }                    
                }
            }).Call();
        }
    }
    
    protected void LoadDynamicDefinitions()
    {
        leftRecvDefinitionCount = kDYNAMIC_ACTIONS.Count;
		Hashtable param = NetHelper.PlayerIdParam;
		// Adds the lowercased name of the current text locale, so the dynamic text and shop data
		// come back in that language.
		param.Add("lang", TextLocaleDefinition.CurrentType.ToString().ToLower());
		foreach (var action in kDYNAMIC_ACTIONS)
		{
			NetCommunicator.NewRequest(action, param, "defs", null, delegate(NetCommunicator.Response res){
				leftRecvDefinitionCount--;
				if (leftRecvDefinitionCount == 0)
				{
                    if (OnFinishedDynamicLoad != null)
					    OnFinishedDynamicLoad();
				}
			}).Call();
		}
    }

    /// <summary>
    /// Same countdown as the inline handler in LoadDefinitions, but without the first-login check:
    /// the last response always goes on to LoadPlayerData.
    /// </summary>
    protected void HandleResponseDefinition(NetCommunicator.Response res)
    {
        leftRecvDefinitionCount--;
        if (leftRecvDefinitionCount == 0)
        {            
            LoadPlayerData();
        }
    }
    #endregion Private

    // private으로 보이지만 로그인 성공 이후 호출함
    public void LoadPlayerData()
    {
        // pvp용 몬스터 unit이 만들어져 있도록 데이터 로드했음
        BattleCharacterDefinition.BuildMonsterUnitDefinition();
        TextureCache.Inst.DeleteOldData();

        string[] actions = new string[]{
            "get_playercharall",            
			"get_playerweaponall",
			"get_playerbreadall",
			"get_playercostumeall",
            "get_playerringall",
			"get_playerpreset",
			"get_player_namedpresets",
			"get_playerpreset_3wave",
			"get_retentionreward",
			"get_playerinfo",
			"get_playercutscene",
			"get_playertrackinglist",
			"get_playerfriendall",
            "get_playersister",
            "get_oven_remaintime",
			"pvpranking_prev",
            "get_herocollection",
            "get_purchasable_item",
            "get_rewarded_item",
			"get_weaponcollection",
			"get_link_status",
			"get_novice_time",
			"get_player_countrygroups",
            // 걷집
            "get_playerchars_addstat_all",
            "get_player_addstat_item_all",
            "get_player_shop_limit",
			"get_playerperiodquestall",
            //특별버프제
            "get_player_buff",
            "get_abilitybuff"
        };

        // Each player-data response goes to HandleResponsePlayerData, which decrements this
        // counter. The value must equal the number of requests sent below.
        leftPlayerDataCount = actions.Length;        
        
		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("country", EtcUtils.GetCountryCode());

        // The stopwatch runs from before the first request until the last player-data response,
        // where the elapsed milliseconds are logged.
        if (Config.ShouldLogNet)
        {
            _sw.Reset();
            _sw.Start();
        }
        
        foreach (string action in actions)
        {
			if (Config.IsDebug)
			{
                Debug.LogWarning(action);
			}

			NetCommunicator.NewRequest(action, param, "playerdata", null, HandleResponsePlayerData).Call();
        }

		// 스트레스 테스트 하면서 얻은 팁. 서버응답 받은이후에 요청하지 않으면 세션어쩌고 타임아웃 뜸. -_-;
		RequestRecovery.Inst.Proccess ();
		// These refreshes of prices, packages and shops are started right after the player-data
		// requests, without waiting for their responses.
		Googlepriceinfo.GetProductInfos();
		Googlepriceinfo.setMonthlyItem();
		PackageCashItemHistory.RefreshPackageInfo();
		PromotionShopManager.Shared.Refresh();
        EventItemShopManager.Shared.RefreshInfo();

        CashItemManager.CheckLockRemainTimeList();

        // Reports a login log event that carries the player's level as read at this moment.
        Dictionary<string, string> gamedataParams = new Dictionary<string, string>();
        gamedataParams.Add("level", PlayerInfo.Shared.Level.ToString());

        HSPBip.ReportGameLogData("login", gamedataParams);
    }

    /// <summary>
    /// Set only at the end of the player-data countdown. LoginAndLoad uses it to skip a reload
    /// unless force_refresh is passed.
    /// </summary>
    public bool IsFinishedDataLoad
    {
        get { return isFinishedDataLoad; }
        protected set { isFinishedDataLoad = value; }
    }

    /// <summary>
    /// Filled after player data loads with party units of grade 4 or higher, taken from every
    /// preset.
    /// </summary>
    List<BattleUnitDefinition> tiplist = new List<BattleUnitDefinition>();
    public List<BattleUnitDefinition> Tiplist
    {
        get { return tiplist; }
    }

	public bool IsPartyChanged
	{
		get {
			return ispartychanged;
		}
		set {
			ispartychanged = value;
		}
	}
    

    Stopwatch _sw = new Stopwatch();
    /// <summary>
    /// Runs once per player-data response. The last response links definitions, starts notices,
    /// notifies listeners and only then sets IsFinishedDataLoad, so OnFinishedRemoteDataLoad
    /// handlers still see it as false.
    /// </summary>
    void HandleResponsePlayerData(NetCommunicator.Response res)
    {
        leftPlayerDataCount--;
        if (leftPlayerDataCount == 0)
        {
			if (Config.ShouldLogNet)
			{
	            _sw.Stop();
	            Debug.LogWarning(string.Format("[HandleResponsePlayerData] {0}ms", _sw.ElapsedMilliseconds));	
			}

			LocalDatabase.Shared.UpdateDefinitionDataLink();
			if (hasNotice)
			{
				ViewNotice(0);
			}
			if (OnFinishedRemoteDataLoad != null)
				OnFinishedRemoteDataLoad();
			
			IsFinishedDataLoad = true;

            //튜토리얼 유닛들 서버값으로...
            for(int i=0; i<PlayerInfo.Shared.partyPreset.Count; i++)
            {
                // Walks each preset's slots by the length of PartyIDList and skips empty slots. A
                // unit of grade 4 or above that appears in several presets is added once per
                // preset.
                for(int j=0; j<PlayerInfo.Shared.partyPreset[i].PartyIDList.Count; j++)
                {
                    if (PlayerInfo.Shared.partyPreset[i].GetPartyList()[j] != null
                        && PlayerInfo.Shared.partyPreset[i].GetPartyList()[j].character.grade >= 4)      //4T들...
                    {
                        tiplist.Add(PlayerInfo.Shared.partyPreset[i].GetPartyList()[j]);
                    }
                }
            }

        }
    }
	#endregion Methods
}

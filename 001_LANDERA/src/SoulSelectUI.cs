/*
 * Shows the soul region stages of chapter chapterID as a scrolling list of toggle rows, with the
 * selected row's name, level, bosses, reward and start or retry button. Set or Set_ForTuto parses
 * the server's fos_target list into _listData, and SetViews builds one SoulSelectView per stage
 * and preselects the highest open stage. OnSelectStage, then UpdateCurrStageInfos, then SetReward
 * fill the detail panel. Playing goes through BtnPlay, OnPlay and the party select popup to
 * GotoSoul, which sends two requests that HandleResponseSoul counts down before closing. The
 * public statics chapterID, stageID and nickName hold the current choice, and Shared is set in
 * Init and cleared in Exit or OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SoulSelectUI : Popup
{
	[SerializeField] private tk2dUIScrollableArea		_scrollableArea;
	[SerializeField] private SoulSelectView				_prefab;
	[SerializeField] private tk2dTextMesh				_txtTitle;
	[SerializeField] private tk2dTextMesh				_subTitle;
	[SerializeField] private tk2dUIToggleButtonGroup	_toggleButtonGroup;
	[SerializeField] private GameObject					_noneLayer;
	[SerializeField] private GameObject					_btnStart;
	[SerializeField] private GameObject					_btnRetry;
	[SerializeField] private GameObject					_sprEvent;

    [SerializeField] private SysFontText _name;
    [SerializeField] private tk2dTextMesh _level;
    [SerializeField] private tk2dTextMesh _txtDesc;
    [SerializeField] private tk2dSprite _sprReward;
    [SerializeField] private tk2dTextMesh _txtRewardType;
    [SerializeField] private tk2dTextMesh _txtRewardValue;
	[SerializeField] private GameObject					_sprRewardBGBlur;

    [SerializeField]
    public BossIcon[] _bosses = new BossIcon[3];
    [SerializeField]
    private tk2dSlicedSprite[] spriteBossTheme;

	/// <summary>
	/// Static, so the choice outlives this popup. OnSelectStage overwrites stageID and nickName,
	/// and GotoSoul sends chapterID and stageID to the server.
	/// </summary>
	public static string chapterID = "SUBSCENARIO_SOUL_REGION";
	public static string stageID = "STAGE_SUBSCENARIO_SOUL_REGION_2";
	public static string nickName = string.Empty;

	/// <summary>
	/// Row height is measured in Awake, and together with _yOffset it gives the row pitch: a
	/// 100-unit row sits 103 units below the previous one.
	/// </summary>
	private float						_ySize;
	private float						_yOffset = 3f;

	[SerializeField] private GameObject                 _goNormalReward;				// Normal 보상
	[SerializeField] private GameObject                 _goVipReward;					// Vip 보상
	[SerializeField] private tk2dTextMesh               _txtVipReward;					// Vip 보상 텍스트

	// 싱글턴 인스턴스
	private static SoulSelectUI							_shared;

	// 초기화 완료 이벤트
	public static VoidDelegate	OnInit;
  
	public static SoulSelectUI Shared
	{
		get { return _shared; }
	}

	// 컴포넌트만 가지고 있는 레이아웃을 담당하는 프리팹들
	private List<SoulSelectView>			_views					= new List<SoulSelectView>();

	// SoulList로 부터 받은 동적인 데이터
    public List<SoulListData> _listData;

	private ChapterDefinition				_chapterDef;
    
	private StageDefinition					_selectedStage;
	private PlayableSubscenario				_selectedPlayableSubscenario;

	/// <summary>
	/// Count of responses still pending after GotoSoul. The callback given with the get_battlestage
	/// request sets it to 2, and each successful HandleResponseSoul call subtracts one.
	/// </summary>
	private int rescount = 0;

	private void Awake() {
        // Height of one row prefab, taken from the y span of its layout bounds.
        _ySize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).y;
	}

	public void Set(Hashtable hash) {
		// When fos_target is absent or not an ArrayList, the previous _listData is kept and only
		// the views are rebuilt.
		ArrayList soulList = hash["fos_target"] as ArrayList;
		// 동적으로 오는 정보 받아오기
		if (soulList != null) {
			_listData = new List<SoulListData>();
			int i = 0;
			foreach (Hashtable sub in soulList)
				_listData.Add(
					SoulListData.Parse(sub, i++));
		}
		_chapterDef = ChapterDefinition.GetChapter(chapterID);
		_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION");
		SetViews ();
	}

	/// <summary>
	/// Same as Set, but builds the views in tutorial mode and then fires OnInit.
	/// </summary>
	public void Set_ForTuto(Hashtable hash) {
		ArrayList soulList = hash["fos_target"] as ArrayList;
		// 동적으로 오는 정보 받아오기
		if (soulList != null) {
			_listData = new List<SoulListData>();
			int i = 0;
			foreach (Hashtable sub in soulList)
				_listData.Add(
					SoulListData.Parse(sub, i++));
		}
		_chapterDef = ChapterDefinition.GetChapter (chapterID);
		_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_SUBSCENARIO_SOUL_REGION");
		SetViews (true);
		if (OnInit != null) {
			OnInit();
			OnInit = null;
		}
	}

	private void SetViews(bool isTuto = false) {
		// Old rows are destroyed first so that repeated Set calls do not stack rows.
		ClearItem ();

		int BtnLen = 0;

        // Toggle buttons are collected in stage-list order, so button index, view index and stage
        // index line up.
        tk2dUIToggleButton[] fbt = new tk2dUIToggleButton[StageDefinition.GetStageList(_chapterDef.ID).Count];

        foreach (var item in StageDefinition.GetStageList(_chapterDef.ID))
		{
			var obj							= Instantiate(_prefab.gameObject) as GameObject;
			var view						= obj.GetComponent<SoulSelectView>();
            
			view.Init(item);
			AddItem(view);

			fbt[BtnLen] = view.GetComponent<tk2dUIToggleButton>();
			BtnLen++;
		}

		_toggleButtonGroup.AddNewToggleButtons(fbt);
   
		// The selection is preset only when the chapter has playable data, using Priority minus
		// one of the highest open stage as the index.
		if (PlayableSubscenario.ContainsKey (_chapterDef.ID)) {
			if(isTuto) {
				// In tutorial mode the highest open stage's button gets the target finder, but the
				// stage before it is selected. Highest open Priority 3 marks index 2 and selects
				// index 1, while Priority 1 marks and selects index 0.
				int index = (int)(PlayableSubscenario.GetHighestOpenStatus(_chapterDef.ID).Priority - 1);
				if(index < 0) index = 0;
				_toggleButtonGroup.ToggleBtns [index].GetComponent<SimpleTargetFinder> ().Add ();
				if(index > 0) index--;
				_toggleButtonGroup.SelectedIndex = index;
			} 
			else {
				_toggleButtonGroup.SelectedIndex = (int)(PlayableSubscenario.GetHighestOpenStatus (_chapterDef.ID).Priority - 1);
			}
		}

		// Rows sit at negative y, so the negated y is the row's depth. If it lies past the visible
		// length minus one row, the list scrolls in proportion: index 5 of 10 stages gives Value
		// 5/9, about 0.56.
		if (-_views [_toggleButtonGroup.SelectedIndex].transform.localPosition.y > _scrollableArea.VisibleAreaLength - _ySize) {
            _scrollableArea.Value = (float)_toggleButtonGroup.SelectedIndex / (float)(StageDefinition.GetStageList(_chapterDef.ID).Count - 1);
        }

		// Runs after the list and selection are in place, so any cutscene plays over a filled
		// list.
		TryPlayTutorial ();
	}

	/// <summary>
	/// Selects the highest open stage and scrolls to it, like SetViews without the tutorial
	/// handling.
	/// </summary>
	public void SetLastStage() {
		_toggleButtonGroup.SelectedIndex = (int)(PlayableSubscenario.GetHighestOpenStatus (_chapterDef.ID).Priority - 1);
		if (-_views [_toggleButtonGroup.SelectedIndex].transform.localPosition.y > _scrollableArea.VisibleAreaLength - _ySize) {
			var listCount = StageDefinition.GetStageList (_chapterDef.ID);
			_scrollableArea.Value = (float)_toggleButtonGroup.SelectedIndex / (float)(listCount.Count - 1);
		}
	}

	public PlayableSubscenario SelectedPlayableSubscenario {
		get { return _selectedPlayableSubscenario; }
	}

    /// <summary>
    /// Fills the detail panel from the selected toggle. Its view gives the StageDefinition, and the
    /// same index gives the server entry in _listData.
    /// </summary>
    private void OnSelectStage(tk2dUIToggleButtonGroup g)
    {
        SoulSelectView view = g.SelectedToggleButton.GetComponent<SoulSelectView>();

        _selectedStage = view.StageDef;
        stageID = _selectedStage.ID;
				nickName = _listData[g.SelectedIndex].name;

        // Level 0 hides the level and shows the entry's name as a locale key. Otherwise, stages
        // with Priority 8 or above use the first boss's character name and the other tip text, and
        // lower stages show the raw name.
        if (_listData[g.SelectedIndex].level == 0)
        {
            _level.text = "LV ??";
            _name.Text = TextLocaleDefinition.GetCurrentLocaleText(_listData[g.SelectedIndex].name);
        }
        else
        {
            if (_selectedStage.Priority >= 8)
            {
                BattleCharacterDefinition char_def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(_selectedStage.Bosses[0].Id);

                if (char_def != null)
                {
                    _name.Text = TextLocaleDefinition.GetCurrentLocaleText(char_def.name);
                }
                else
                {
                    _name.Text = string.Empty;

                }
                _txtDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_BOSS_SOLTAR_TIP");
            }
            else
            {
                _name.Text = _listData[g.SelectedIndex].name;
                _txtDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_BOSS_TIP");
            }

            _level.text = string.Format("LV {0}", _listData[g.SelectedIndex].level);
        }



        #region VIP 보상
        // The VIP panel replaces the normal reward panel only for rewards that are not random
        // boxes, and only while VIP is on. With no SOUL_REWARD benefit it still shows, carrying
        // the none text.
        if (_selectedStage.ClearRewardType != EREWARD_TYPE.RANDOMBOX)
        {
            if (GlobalSettingData.Shared.IsVIPOn == true)
            {
                float rewardBenefit = 0.0f;
                object benefitValue;

                if (VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.SOUL_REWARD, out benefitValue) == true)
                    rewardBenefit = (float)benefitValue;

                if (rewardBenefit > 0.0f)
                {
                    // NORMAL 오브젝트를 안보이게 합니다 
                    _goVipReward.SetActive(true);
                    _goNormalReward.SetActive(false);

                    // Converts the ratio to a truncated whole percent, so 0.2 shows as 20.
                    int rewardValue = (int)(rewardBenefit * 100.0f);
                    _txtVipReward.text = String.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_ADD_REWARD"), String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_ADD_PERCENT"), rewardValue));
                }
                else
                {
                    _goVipReward.SetActive(true);
                    _goNormalReward.SetActive(false);
                    _txtVipReward.text = String.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_ADD_REWARD"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_NONE"));
                }
            }
            else
            {
                _goVipReward.SetActive(false);
                _goNormalReward.SetActive(true);
            }
        }
        else
        {
            // VIP 오브젝트 끄기 
            _goVipReward.SetActive(false);
            _goNormalReward.SetActive(true);
        }
        #endregion



        UpdateCurrStageInfos();
	}

	/// <summary>
	/// Refreshes every row, then looks up the selected stage's playable state by Priority minus
	/// one. CLEAR shows only retry, OPEN or REOPEN show only start, and any other status shows
	/// neither.
	/// </summary>
	public void UpdateCurrStageInfos() {
		for (int i = 0; i<_views.Count; ++i)
			_views [i].UpdateState ();

		_selectedPlayableSubscenario = PlayableSubscenario.GetValue(_selectedStage.ChapterID)[_selectedStage.Priority - 1];
		if (_selectedPlayableSubscenario.Status == PlayableSubscenario.StageStatus.CLEAR) {
			_btnStart.SetActive(false);
			_btnRetry.SetActive(true);
		} else if (_selectedPlayableSubscenario.Status == PlayableSubscenario.StageStatus.OPEN || _selectedPlayableSubscenario.Status == PlayableSubscenario.StageStatus.REOPEN) {
			_btnStart.SetActive(true);
			_btnRetry.SetActive(false);
		} else {
			_btnStart.SetActive(false);
			_btnRetry.SetActive(false);
		}
		
		_sprEvent.SetActive (_selectedPlayableSubscenario.IsEvent);

        // With server character data, each shown boss slot i uses characters[i]; without it the
        // fixed 26f is passed. Slots beyond the stage's boss count get the default frame sprite
        // and are hidden.
        if (_listData[_toggleButtonGroup.SelectedIndex].characters != null)
        {
            for (int i = 0; i < _bosses.Length; ++i)
            {
                if (i < _selectedStage.Bosses.Count)
                {
                    _bosses[i].gameObject.SetActive(true);
                    _bosses[i].SetRotateSprite(_selectedStage.Bosses[i], _listData[_toggleButtonGroup.SelectedIndex].characters[i]);
                    _bosses[i].SetInfoObj(false);
                }
                else
                {
                    spriteBossTheme[i].SetSprite("ui_frame_profile_B_01");
                    _bosses[i].gameObject.SetActive(false);
               }
            }
        }
        else
        {
            for (int i = 0; i < _bosses.Length; ++i)
            {
                if (i < _selectedStage.Bosses.Count)
                {
                    _bosses[i].gameObject.SetActive(true);
                    _bosses[i].SetRotateSprite(_selectedStage.Bosses[i], 26f);
                    _bosses[i].SetInfoObj(false);
                }
                else
                {
                    spriteBossTheme[i].SetSprite("ui_frame_profile_B_01");
                    _bosses[i].gameObject.SetActive(false);
                }
            }
        }

		// The reward is set last because it reads the _selectedPlayableSubscenario just looked up.
		SetReward ();
	}

    /// <summary>
    /// Moves the toggle selection to selectedIndex, then calls OnSelectStage directly to refresh
    /// the panel.
    /// </summary>
    public void SetSelectedStage(StageDefinition selectedStage, int selectedIndex)
    {
        _toggleButtonGroup.SelectedIndex = selectedIndex;
        OnSelectStage(_toggleButtonGroup);
    }

    /// <summary>
    /// When the macro check returns true, OnPlay runs only through the macro popup's callback;
    /// otherwise it runs at once.
    /// </summary>
    public void BtnPlay()
    {
        if (MacroManager.Shared.CheckMacro())
        {
            MacroManager.Shared.OpenPopupUI(() => { OnPlay(); });
        }
        else
        {
            OnPlay();
        }
    }

	/// <summary>
	/// Stops if CheckGoToBattle refuses. Otherwise it opens the party select popup in SOUL mode for
	/// the selected stage and entry, and the popup's start button leads to GotoSoul.
	/// </summary>
	public void OnPlay() {
        if (CheckGoToBattle() == false)
            return;

        PartySelectUI popup = PopupUIManager.Shared.CreatePopup (PopupType.PartySelectUI, true).GetComponent<PartySelectUI> ();
		popup.Set (PartySelectUI.UIType.SOUL);
		popup.SetSoul (_selectedStage,_listData[_toggleButtonGroup.SelectedIndex]);
		popup.OnStartBtn += ()=>{ GotoSoul(); };
	}

	/// <summary>
	/// Tutorial path: opens the same popup without the enterable and macro penalty checks.
	/// </summary>
	public void OnPlay_ForTuto() {
		PartySelectUI popup = PopupUIManager.Shared.CreatePopup (PopupType.PartySelectUI, true).GetComponent<PartySelectUI> ();
		popup.Set (PartySelectUI.UIType.SOUL);
        popup.SetSoul(_selectedStage, _listData[_toggleButtonGroup.SelectedIndex]);
		popup.OnStartBtn += ()=>{ GotoSoul(); };
	}

	public void OnReset() {
		SoulReset popup = PopupUIManager.Shared.CreatePopup (PopupType.SoulReset, true).GetComponent<SoulReset> ();
		popup.Set (_selectedStage);
	}

	/// <summary>
	/// Sets the buff flag from the current buff count, then sends subscenarioplay and
	/// get_battlestage, which are both answered by HandleResponseSoul.
	/// </summary>
	private void GotoSoul() {
		// 매크로 타이머의 중지 혹은 재실행을 판단
		// 스테이지 시작시 호출
		MacroManager.Shared.Play (SoulSelectUI.stageID);

		Hashtable parameters			= NetHelper.PlayerIdParam;
		parameters.Add							("subscenario", chapterID);
		parameters.Add							("stage", stageID);

		if (PlayerInfo.Shared.BuffCount > 0) {
			PlayerInfo.Shared.IsApplyBuff = true;
		} else {
			PlayerInfo.Shared.IsApplyBuff = false;
		}

		NetCommunicator.NewRequest				("subscenarioplay", parameters, "play_sub", null, HandleResponseSoul).Call(true);

		Hashtable battleStageParameters			= NetHelper.PlayerIdParam;
		battleStageParameters.Add							("chapter", chapterID);
		battleStageParameters.Add							("stage", stageID);
		battleStageParameters.Add							("country", EtcUtils.GetCountryCode());
		
		NetCommunicator.NewRequest				("get_battlestage", battleStageParameters, "GetBattleStage", (req) => { rescount = 2; }, HandleResponseSoul).Call(true);
	}

	/// <summary>
	/// Only successful responses count down, so a failed one leaves the popup open. Rules in
	/// subscenarioplay replace wrProbData with distinct truncated integers.
	/// </summary>
	private void HandleResponseSoul(NetCommunicator.Response res) {
		if (res.IsSucceed) {
            if (res.JsonHash.ContainsKey("subscenarioplay"))
            {
				Hashtable data = res.JsonHash ["subscenarioplay"] as Hashtable;
				if(data.ContainsKey("rules"))
				{
					ArrayList rules = data ["rules"] as ArrayList;
					WorldRuleDefinition.wrProbData = new List<int>();
					// The foreach over float unboxes each rule, so every element must be a boxed
					// float.
					foreach(float ru in rules)
					{
						WorldRuleDefinition.wrProbData.AddUnique((int)ru);
					}
				}
            }
				
			rescount--;
			// Once both responses are in, each unit of party preset 4 is locked until the next UTC
			// midnight. At 15:30 UTC, adding a day and removing the time of day gives 00:00 of the
			// following day.
			if(rescount == 0)
			{
				PartyPreset bp = PlayerInfo.Shared.partyPreset[4];
				List<BattleUnitDefinition> listBud = bp.GetPartyList();
				foreach(BattleUnitDefinition bud in listBud)
				{
					DateTime dt = DateTime.UtcNow.AddDays(1);
					dt = dt.Add(-dt.TimeOfDay);
					bud.lockDate = dt;
				}
				// Exit clears Shared and pops the popup before the lobby starts the soul scene
				// animation.
				Exit();
				
				LobbyUIManager.Shared.StartAnimation(SceneType.Soul);
			}
		}
	}

	/// <summary>
	/// Returns false when the chapter cannot be entered. It also returns false while a macro
	/// penalty is still running, after showing a confirm popup that closes itself on any result.
	/// </summary>
	private bool CheckGoToBattle() {
		if(ChapterDefinition.CheckBattleEnterable(chapterID) == false) {
			return false;
		}

		if (PlayerInfo.Shared.MacroPenaltyRemainTime().TotalSeconds > 0) {
			MacroFailMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup (PopupType.MacroFailMessage, true).GetComponent<MacroFailMessageBoxPopup>();
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_MACRO_PENALTY_TITLE");
			popup.OriginMessage = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_MACRO_QUIZ_FAIL_DESC") + "\n\n" + TextLocaleDefinition.GetCurrentLocaleText ("TEXT_MACRO_PENALTY_REMAIN_TIME");
			popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
			popup.OnClose += (Popup pop, PopupResult result1) => {
				pop.Exit ();
			};

			return false;
		}
		
		return true;
	}

    #region 보상 정보
    /// <summary>
    /// A REOPEN stage shows its repeat clear value with the blur; any other status shows the first
    /// clear value without it. Events add the first clear value times the event factor, rounded up:
    /// first clear 150, factor 0.5 and clear value 100 on REOPEN give 100 + 75 = 175.
    /// </summary>
    private void SetReward()
    {

        _noneLayer.SetActive(false);

        int rewardValue;
        if (_selectedPlayableSubscenario.Status == PlayableSubscenario.StageStatus.REOPEN)
        {
            rewardValue = _selectedStage.ClearRewardValue;
						_sprRewardBGBlur.SetActive(true);
        }
        else
        {
			rewardValue = _selectedStage.FirstClearRewardValue;
			_sprRewardBGBlur.SetActive(false);
        }

        if (_selectedPlayableSubscenario.IsEvent)
        {
            rewardValue += Mathf.CeilToInt(_selectedStage.FirstClearRewardValue * GlobalSettingData.Shared.SoulRegionFloorEvent);
            _subTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_EVENT_HELP_DESC");
			_sprRewardBGBlur.SetActive(true);
        }
        else
        {
            // Escort takes precedence over destroy when a rule has both handlers, and the escort
            // text shows SuccessRewardRatio as a truncated percent.
            bool isEscort = false;
            bool isDestroy = false;

            if (!string.IsNullOrEmpty(_selectedStage.rule))
            {
                WorldRuleDefinition wr_def = LocalDatabase.Shared.GetDefinition<WorldRuleDefinition>(_selectedStage.rule);
                for (int i = 0; i < wr_def.handlers.Count; ++i)
                {
                    if (wr_def.handlers[i].rule == WorldRule.ESCORT)
                        isEscort = true;
                    else if (wr_def.handlers[i].rule == WorldRule.DESTROY)
                        isDestroy = true;
                }
            }

            if (isEscort == true)
                _subTitle.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_ESCORT_HELP_DESC"), (int)(GlobalSettingData.Shared.SuccessRewardRatio * 100.0f));
            else if (isDestroy == true)
                _subTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_DESTROY_HELP_DESC");
            else
                _subTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_HELP_DESC");
        }

        // reward 초기화 
        _sprReward.scale = new Vector3(1.0f, 1.0f);
        // The icon position is reset on each call because the random box case moves it.
        _sprReward.transform.SetLocalX(-42.0f);
        _sprReward.transform.SetLocalY(3.0f);

        // Icon and label follow the first clear reward type, even when a REOPEN stage's value
        // comes from ClearRewardValue.
        switch (_selectedStage.FirstClearRewardType)
        {
            case EREWARD_TYPE.GOLD:
                _sprReward.SetSprite("ui_icon_coin_01");
                _txtRewardType.text = string.Empty;
                _txtRewardValue.text = string.Format("X{0}", rewardValue.ToString());
                break;
            case EREWARD_TYPE.JEWEL:
                _sprReward.SetSprite("ui_icon_crystal_01");
                _txtRewardType.text = string.Empty;
                _txtRewardValue.text = string.Format("X{0}", rewardValue.ToString());
                break;
            case EREWARD_TYPE.POWDER:
                _sprReward.SetSprite("ui_icon_crystal_s_01");
                _txtRewardType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_POWDER");
                _txtRewardValue.text = string.Format("X{0}", rewardValue.ToString());
                break;
            case EREWARD_TYPE.PIECE:
                _sprReward.SetSprite("ui_icon_crystal_s_02");
                _txtRewardType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PIECE");
                _txtRewardValue.text = string.Format("X{0}", rewardValue.ToString());
                break;
            case EREWARD_TYPE.CRYSTAL:
                _sprReward.SetSprite("ui_icon_crystal_s_03");
                _txtRewardType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CRYSTAL");
                _txtRewardValue.text = string.Format("X{0}", rewardValue.ToString());
                break;
            case EREWARD_TYPE.IRON:
                _sprReward.SetSprite("ui_icon_iron_s");
                _txtRewardType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_IRON");
                _txtRewardValue.text = string.Format("X{0}", rewardValue.ToString());
                break;
            case EREWARD_TYPE.RANDOMBOX:
                _txtRewardValue.text = string.Empty;

                // The box key follows the same status rule as the value. Keys other than the two
                // below leave the icon and label as they were.
                string rewardKey = (_selectedPlayableSubscenario.Status == PlayableSubscenario.StageStatus.REOPEN ? _selectedStage.ClearRewardValueKey : _selectedStage.FirstClearRewardValueKey);

                switch (rewardKey)
                {
                    case "RANDOMBOX_SOLTAR_9":
                        _sprReward.SetSprite("ui_icon_soulbox_01");
                        _sprReward.transform.SetLocalX(0.0f);
                        _sprReward.transform.SetLocalY(6.0f);
                        _txtRewardType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_9_BOX_NAME");
                        break;
                    case "RANDOMBOX_SOLTAR_9_PLUS":
                        _sprReward.SetSprite("ui_icon_soulbox_02");
                        _sprReward.transform.SetLocalX(0.0f);
                        _sprReward.transform.SetLocalY(6.0f);
                        _txtRewardType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_10_BOX_NAME");
                        break;
                }

                break;
            case EREWARD_TYPE.NONE:
                // _noneLayer was hidden at the top, so it shows only for NONE.
                _noneLayer.SetActive(true);
                break;
        }
    }
    #endregion

    #region item src

    /// <summary>
    /// The position is taken before the add, so the new row's index equals the old count. The third
    /// row goes to y = -2 × (_ySize + 3), and ContentLength becomes 3 × (_ySize + 3).
    /// </summary>
    private void AddItem(SoulSelectView item) {
		item.transform.parent = this._scrollableArea.contentContainer.transform;
		item.transform.localPosition = GetNextLocalPosition();
		this._views.Add(item);
		_scrollableArea.ContentLength = this._views.Count * (this._ySize + this._yOffset);
	}
	
	/// <summary>
	/// Null checks skip rows that are already destroyed, and the content length drops back to one
	/// visible area.
	/// </summary>
	private void ClearItem() {

		foreach (SoulSelectView view in _views) {
			if (view != null)
				Destroy(view.gameObject);

		}
		_views.Clear();
		_scrollableArea.ContentLength = _scrollableArea.VisibleAreaLength;
	}
	
	private Vector3 GetNextLocalPosition() {
        return new Vector3(0.0f, -_views.Count * (_ySize + _yOffset), 0.0f);
	}

	#endregion
	
	/// <summary>
	/// Registers as Shared and calls OnSoul on the player info bar.
	/// </summary>
	public override void Init() {
		_shared = this;
        PlayerInfoBar.Shared.OnSoul();
	}
	
	/// <summary>
	/// Clears Shared, pops this popup with true, and calls OnHeart on the player info bar.
	/// </summary>
	public override void Exit() {
		_shared = null;
		PopupUIManager.Shared.ListPop(this, true);
        PlayerInfoBar.Shared.OnHeart();
	}
	/// <summary>
	/// Pops with false and leaves Shared and the info bar unchanged.
	/// </summary>
	public void ExitDontDestroy() {
		PopupUIManager.Shared.ListPop(this, false);
	}
	/// <summary>
	/// On reactivation only each row's difficulty text is refreshed, not its status.
	/// </summary>
	public override void OnReactive() {
		base.OnReactive ();
		foreach (SoulSelectView view in _views) {
			view.Refresh();	
		}
	}

	#region Tuto
	/// <summary>
	/// Passed as the completion callback of the SQ_SOUL_1 cutscene.
	/// </summary>
	public VoidDelegate OnTutorialEnd { get; set; }
	
	/// <summary>
	/// Plays SQ_SOUL_0 and then SQ_SOUL_1, skipping any cutscene the player already has, with input
	/// disabled until each 1f interval fires. Once SQ_SOUL_0 ends it is recorded through
	/// set_playercutscene. Returns true when a cutscene was scheduled.
	/// </summary>
	private bool TryPlayTutorial() {
		if(!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_SOUL_0.ToString())) {
			
			tk2dUIManager.Instance.InputEnabled = false;
			MuInterval.SetUnique((runcount) => {
				tk2dUIManager.Instance.InputEnabled = true;
				CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_SOUL_0.ToString(), () => {

					Hashtable parameters = NetHelper.PlayerIdParam;
					parameters["cutscene_id"] = ECUTSCENE_ON_TRIGGER_IDS.SQ_SOUL_0.ToString();
					NetCommunicator.NewRequest("set_playercutscene", parameters, "set_player_cutscene", null, null).Call(false);

					if(!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_SOUL_1.ToString())) {
						tk2dUIManager.Instance.InputEnabled = false;
						MuInterval.SetUnique((runc2ount) => {
							tk2dUIManager.Instance.InputEnabled = true;
							CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_SOUL_1.ToString(), OnTutorialEnd, true);
						}, 1f);
					}
				}, true);
			}, 1f);
			return true;
		}
		else if(!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_SOUL_1.ToString())) {
			tk2dUIManager.Instance.InputEnabled = false;
			MuInterval.SetUnique((runcount) => {
				tk2dUIManager.Instance.InputEnabled = true;
				CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_SOUL_1.ToString(), OnTutorialEnd, true);
			}, 1f);
			return true;
		}
		return false;
	}
	#endregion

	/// <summary>
	/// Clears Shared when the object is destroyed without going through Exit.
	/// </summary>
	private void OnDestroy() {
		_shared = null;
	}
}

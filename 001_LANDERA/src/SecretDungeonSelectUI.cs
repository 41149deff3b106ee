/*
 * Popup that lists a chapter's stages as toggle rows in a scrollable area and shows the bosses and
 * first-clear reward of the selected stage. Set stores the chapter and builds the rows; selecting
 * a row, or SetSelectedStage, runs OnSelectStage to switch the buttons, boss icons and reward.
 * OnPlay checks the entry conditions and opens party selection, whose start button runs Play. Play
 * refreshes player info, checks again and sends two requests; HandleResponse counts their
 * successes and starts the scene change only after the second one. A static instance and the
 * static chapterID and stageID expose the current choice to other code.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SecretDungeonSelectUI : Popup 
{
    private static SecretDungeonSelectUI _shared;
    public static SecretDungeonSelectUI Shared
    {
        get { return _shared; }
    }

    [SerializeField]
    private tk2dUIScrollableArea _scrollableArea;

    [SerializeField]
    private SecretDungeonSelectView _prefab;
    [SerializeField]
    private tk2dTextMesh _txtTitle;
    [SerializeField]
    private tk2dTextMesh _subTitle;
    [SerializeField]
    private MovingText _txtDesc;
    [SerializeField]
    private tk2dUIToggleButtonGroup _toggleButtonGroup;
    [SerializeField]
    private GameObject _btnStart;
    [SerializeField]
    private GameObject _btnCleared;
    
    [SerializeField]
    private tk2dSprite _sprMainReward;
    [SerializeField]
    private tk2dTextMesh _txtMainReward;
    [SerializeField]
    private MovingText _txtMainReward_Moving;
    
    public BossIcon[] _bosses = new BossIcon[3];
    [SerializeField]
    private tk2dSprite[] _sprSubRewards;
    [SerializeField]
    private tk2dSlicedSprite[] spriteBossTheme;
    /// <summary>
    /// Row height taken from the prefab's layout bounds; adding _yOffset gives the row pitch.
    /// </summary>
    private float _ySize;
    private float _yOffset = 3f;
    
    private List<SecretDungeonSelectView> _views = new List<SecretDungeonSelectView>();

    private ChapterDefinition _chapterDef;
    private StageDefinition _selectedStage;

    private int startResponseCount;

    public static string chapterID = string.Empty;
    public static string stageID   = string.Empty;
    
    private void Awake()
    {
        // Bounds 40 high give a pitch of 43, so row 3 sits at y = -129.
        _ySize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds()
                    - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).y;

        _shared = this;
    }

	private void Destory()
	{
	    _prefab = null;
        _shared = null;
	}

    private void Update()
    {
        if ( _txtMainReward_Moving != null )
        {
            // Moving texts advance by smoothDeltaTime each frame.
            _txtMainReward_Moving.AdvanceTime(Time.smoothDeltaTime);
        }
        
        if ( _txtDesc != null )
        {
            _txtDesc.AdvanceTime(Time.smoothDeltaTime);
        }
    }

    #region Set

    public void Set(ChapterDefinition def)
    {   
        // _chapterDef must be set before selection or play, because every later method reads it.
        _chapterDef = def;
        chapterID   = _chapterDef.ID;

        _txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REVIEW_SCENARIO_GUARDIAN_2");
        
        _subTitle.text = TextLocaleDefinition.GetCurrentLocaleText(_chapterDef.Name);

        SetViews();
    }

    private void SetViews()
    {
        ClearItem();

        var toggleBtnList = new List<tk2dUIToggleButton>();

        List<StageDefinition> defList = StageDefinition.GetStageList(_chapterDef.ID);
        foreach (var def in defList)
        {
            GameObject obj = Instantiate(_prefab.gameObject) as GameObject;
            SecretDungeonSelectView view = obj.GetComponent<SecretDungeonSelectView>();
            view.Init(def);
            
            AddItem(view);
            toggleBtnList.Add(view.GetComponent<tk2dUIToggleButton>());
        }

        // All new rows join the toggle group together.
        _toggleButtonGroup.AddNewToggleButtons(toggleBtnList.ToArray());

        // Priority is used as a 1-based position, capped at the last row: Priority 3 with 5 rows
        // selects index 2, and Priority 7 selects index 4. With no player record, the group keeps
        // its current selection.
        if (PlayerDungeonData.ContainsKey(_chapterDef.ID))
        {
            if (PlayerDungeonData.GetValue(_chapterDef.ID).Priority >= toggleBtnList.Count)
            {
                _toggleButtonGroup.SelectedIndex = toggleBtnList.Count - 1;
            }
            else
            {
                _toggleButtonGroup.SelectedIndex = PlayerDungeonData.GetValue(_chapterDef.ID).Priority - 1;
            }
        }

        // Clamped so the row lookup stays in range even when SelectedIndex is below 0.
        var index = Mathf.Clamp(_toggleButtonGroup.SelectedIndex, 0, _views.Count-1);
                
        // Rows sit at negative y, so -y is a row's distance from the top. If the chosen row lies
        // beyond the visible length minus one row, the area scrolls to index/(count-1): index 4 of
        // 9 rows gives 0.5.
        if (-(_views[index].transform.localPosition.y) > _scrollableArea.VisibleAreaLength - _ySize)
        {
            _scrollableArea.Value = (float)_toggleButtonGroup.SelectedIndex/(float)(toggleBtnList.Count-1);
        }
    }

    private void OnSelectStage(tk2dUIToggleButtonGroup g)
    {
        SecretDungeonSelectView view = g.SelectedToggleButton.GetComponent<SecretDungeonSelectView>();
        _selectedStage = view.StageDef;
        stageID        = _selectedStage.ID;

        // Start and Cleared are switched only for unlocked stages (locked rows take no tap): Start
        // when the chapter is replayable or the stage is not cleared yet, otherwise Cleared.
        if (PlayerDungeonData.GetValue(_selectedStage.ChapterID).MaxPriority >= _selectedStage.Priority)
        {
            if (_chapterDef.IsReplayable ||
                PlayerDungeonData.GetValue(_selectedStage.ChapterID).Priority <= _selectedStage.Priority)
            {
                _btnCleared.SetActive(false);
                _btnStart.SetActive(true);
            }
            else
            {
                _btnStart.SetActive(false);
                _btnCleared.SetActive(true);
            }
        }

        // Each boss slot shows the icon and its matching frame sprite if the stage has a boss at
        // that position; otherwise the icon is hidden and the other frame sprite is used.
        for( var i = 0; i < _bosses.Length; ++i )
        {
            if( i < _selectedStage.Bosses.Count )
            {
                _bosses[i].gameObject.SetActive(true);
                _bosses[i].SetRotateSprite(_selectedStage.Bosses[i], 26f);
                spriteBossTheme[i].SetSprite("ui_frame_profile_B_secret");
            }
            else
            {
                _bosses[i].gameObject.SetActive(false);
                spriteBossTheme[i].SetSprite("ui_frame_profile_B_01");
            }
        }

        SetReward();
    }

    private void SetReward()
    {
                // Only stat item rewards with a value of 0 set the icon and name. Other types hide
                // the reward widgets, and stat item rewards show them again.
                if (_selectedStage.FirstClearRewardType == EREWARD_TYPE.ADDSTATITEM)
                {
                    _sprMainReward.gameObject.SetActive(true);
                    _txtMainReward.gameObject.SetActive(true);
                    _txtMainReward_Moving.gameObject.SetActive(true);
                    if (_selectedStage.FirstClearRewardValue == 0)
                    {
                        AddStatItemDefinition statDef = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(_selectedStage.FirstClearRewardValueKey);

                        if (statDef != null)
                        {
                            _sprMainReward.SetSprite(statDef.Texture);
                            _txtMainReward_Moving.Text = TextLocaleDefinition.GetCurrentLocaleText(statDef.Name);
                        }
                    }
                }
                else
                {
                    _sprMainReward.gameObject.SetActive(false);
                    _txtMainReward.gameObject.SetActive(false);
                    _txtMainReward_Moving.gameObject.SetActive(false);
                }
    }

    #endregion

    #region Set_Etc

    public void SetSelectedStage(StageDefinition selectedStage)
    {
        // Rows are matched by comparing StageDef references; if none matches, SelectedIndex is
        // left unchanged.
        for (int i = 0; i < _toggleButtonGroup.ToggleBtns.Length; i++)
        {
            SecretDungeonSelectView view = _toggleButtonGroup.ToggleBtns[i].GetComponent<SecretDungeonSelectView>();
            if (view.StageDef == selectedStage)
            {
                _toggleButtonGroup.SelectedIndex = i;
                break;
            }
        }

        // Called directly so the buttons, bosses and reward update even if setting SelectedIndex
        // raises no event.
        OnSelectStage(_toggleButtonGroup);

        // Resets to the top first, then scrolls only when the row is out of view, by the same rule
        // as SetViews.
        _scrollableArea.Value = 0;

        if (-(_views[_toggleButtonGroup.SelectedIndex].transform.localPosition.y) > _scrollableArea.VisibleAreaLength - _ySize)
        {
            _scrollableArea.Value = (float)_toggleButtonGroup.SelectedIndex / (float)(StageDefinition.GetStageList(_chapterDef.ID).Count - 1);
        }
    }

    #endregion

    #region PLAY

    public void OnPlay()
    {
        if( !CheckGoToBattle() )
        {
            return;
        }

        var popup = PopupUIManager.Shared.CreatePopup(PopupType.PartySelectUI, true).GetComponent<PartySelectUI>();
        popup.Set(PartySelectUI.UIType.SECRET);
        popup.SetSecretDungeon(_selectedStage);
        // Play runs only when the party popup's start button fires.
        popup.OnStartBtn += () => Play();
    }

    private bool GoogleAuthenticated
    {
        get { return UnityEngine.Social.Active.localUser.authenticated; }
    }

    private void Play()
    {
        // Player info is fetched first, so the second CheckGoToBattle call works on updated map
        // and penalty data.
        NetCommunicator.NewRequest("get_simpleplayerinfo", NetHelper.PlayerIdParam, "RefreshInfo", null,
            res =>
            {
                if (!CheckGoToBattle())
                {
                    return;
                }

                var hash = NetHelper.PlayerIdParam;

                hash.Add("guardian", _chapterDef.ID);
                hash.Add("stage", _selectedStage.ID);

                // 버프 아이템 적용 여부를 보낸다.
                if (PlayerInfo.Shared.BuffCount > 0)
                {
                    PlayerInfo.Shared.IsApplyBuff = true;
                }
                else
                {
                    PlayerInfo.Shared.IsApplyBuff = false;
                }

                // Both requests report to HandleResponse. The battle request's pre-request
                // callback resets startResponseCount to 0.
                NetCommunicator.NewRequest("guardianplay", hash, "secretdungeon_play", null, HandleResponse).Call();

                // 전투 시작.
                var battleHash = NetHelper.PlayerIdParam;
                battleHash.Add("chapter", _chapterDef.ID);
                battleHash.Add("stage", _selectedStage.ID);

                battleHash.Add("country", EtcUtils.GetCountryCode());
                NetCommunicator.NewRequest("get_battlestage",
                    battleHash,
                    "get_dungeon_stage",
                    req => startResponseCount = 0,
                    HandleResponse).Call();

                LobbyPartyGroup.Shared.InitUnit();
            }).Call();
    }

    private void HandleResponse(NetCommunicator.Response res)
    {
        if( res.IsSucceed )
        {
            // 전투 시작이 성공했다면.
            PlayerInfo.Shared.friendLeader = null;
            LocalNotificationManager.Set(LocalNotificationManager.EPUSH_TYPE.MEAT_FULL);

            // The clear and notification steps run on every success, but the scene change starts
            // only once the counter passes 1, which is the second success.
            if( ++startResponseCount > 1 )
            {
                LobbyUIManager.Shared.StartAnimation(SceneType.Secret);
                BattleWorldManager.CurrentSceneType = SceneType.Secret;
            }
        }
    }

    private bool CheckGoToBattle()
    {
        // Checks run in order and return false at the first failure. The map check also fails at
        // zero maps, even when MapNeed is 0.
        if (PlayerInfo.Shared.SecretMapCount <= 0 || PlayerInfo.Shared.SecretMapCount < _selectedStage.MapNeed)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MAP_NEED_TITLE"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_MAP_NEED_DESC"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                             SimpleMessageBoxPopup.Style.CONFIRM,
                                             ServerError.ErrorHandler.None,
                                             ServerError.ErrorHandler.None
                                             );
            return false;
        }

        if (!ChapterDefinition.CheckBattleEnterable(chapterID))
        {
            return false;
        }

        // A remaining macro penalty shows a confirm popup that closes itself when dismissed.
        if (PlayerInfo.Shared.MacroPenaltyRemainTime().TotalSeconds > 0)
        {
            MacroFailMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.MacroFailMessage, true).GetComponent<MacroFailMessageBoxPopup>();

            popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_PENALTY_TITLE");
            popup.OriginMessage = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_QUIZ_FAIL_DESC")
                + "\n\n"
                + TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_PENALTY_REMAIN_TIME");
            popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
            popup.OnClose += (pop, result1) => pop.Exit();

            return false;
        }

        return true;
    }

    #endregion
    private void HandleResponse1(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            // On success, shows a confirm popup with HeartsMax formatted into the description
            // text.
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_TITLE"),
                                         string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_DESC"), PlayerInfo.Shared.HeartsMax),
                                         TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                         TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                         SimpleMessageBoxPopup.Style.CONFIRM,
                                         ServerError.ErrorHandler.None,
                                         ServerError.ErrorHandler.None
                                         );
        }
    }
    
    #region MakePulldown

    private void AddItem(SecretDungeonSelectView item)
    {
        // Rows go into the content container at the next free slot, and the content length grows
        // to rows times pitch: 3 rows at a pitch of 43 give 129.
        item.transform.parent = _scrollableArea.contentContainer.transform;
        item.transform.localPosition = GetNextLocalPosition();

        _views.Add(item);

        _scrollableArea.ContentLength = _views.Count * (_ySize + _yOffset);
    }

    private void ClearItem()
    {
        foreach (SecretDungeonSelectView view in _views)
        {
            if (view != null)
            {
                Destroy(view.gameObject);
            }
        }
        _views.Clear();

        // Setting the content length to the visible length leaves the empty area nothing to
        // scroll.
        _scrollableArea.ContentLength = _scrollableArea.VisibleAreaLength;
    }

    private Vector3 GetNextLocalPosition()
    {
        // Uses the count before the add, so the first row sits at y = 0.
        return new Vector3(0, -_views.Count * (_ySize + _yOffset), 0);
    }

    #endregion

    #region ExitPopup

    public override void Init()
    {
        // Clears the success counter so earlier responses cannot count toward the next start.
        startResponseCount = 0;

        _txtDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SINSU_HELP_MAP");
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    public void ExitDontDestroy()
    {
        PopupUIManager.Shared.ListPop(this, false);
    }

	public override void OnReactive()
	{
		base.OnReactive();

		// Each row redraws when the popup becomes active again.
		foreach( var view in _views )
		{
			view.Refresh();
		}
	}
	
	#endregion

	public bool FindFirstView()
	{
		if( _views.Count > 0 )
		{
			// Calls Add on the first row's SimpleTargetFinder when a row exists; the method
			// returns false in either case.
			_views[0].GetComponent<SimpleTargetFinder>().Add();
		}

		return false;
	}

	private void CheckCutscene()
	{
		// Goes on only when the chapter is in the trigger list and the cutscene is not yet
		// recorded as played.
		if( ! ( CutsceneData.kMANACAR_START_ONTRIGGER_CHAPTER_IDS.Contains( _chapterDef.ID ) && !PlayerCutsceneData.Contains( ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_1.ToString() ) ) )
		{
			return;
		}
		
		tk2dUIManager.Instance.InputEnabled = false;
		
		// Input stays off until the MuInterval callback turns it back on and force-plays the
		// cutscene.
		MuInterval.SetUnique( (int runcount) =>
		{
			tk2dUIManager.Instance.InputEnabled = true;
			CutsceneManager.Inst.TryPlay_Force( ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_1.ToString(), null, true, false );
		}, 1.0f, 1, false );
	}
}

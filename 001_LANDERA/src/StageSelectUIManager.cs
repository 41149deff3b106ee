/*
 * Runs the stage select popup. It fills chapter entries for the selected episode season and
 * difficulty, selects a chapter and stage, and shows that stage's boss frames, weapon classes and
 * bread grades. The selected chapterID, stageID and isNext are static, so they outlive the popup
 * and steer the next Init: with isNext set, the selection is rebuilt from the player's playable
 * progress. Play runs the entry checks and then opens party select. Its start button leads to
 * GoToBattle, which sends several requests, and HandleResponse starts the battle animation once
 * the last one succeeds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StageSelectUIManager : Popup {

  /// <summary>
  /// Singleton set in Awake and cleared in Exit and OnDestroy.
  /// </summary>
  private static StageSelectUIManager _shared;

  public enum DifficultyType 
  {
        Normal, Hard,
  }
            
  public float baseTabLocalX = -348f;
  public float baseTabDimmensionX = 48f;

  /// <summary>
  /// True after playing the player's furthest playable stage, and after each difficulty change;
  /// Init then drops the saved IDs so the selection follows progress.
  /// </summary>
  public static bool isNext = true;

  public static string chapterID = string.Empty;
  public static string stageID = string.Empty;
  public static string friendID = string.Empty;

  public tk2dTextMesh txtDifficultyType;
  public tk2dTextMesh txtTitle;
  public tk2dUIToggleButtonGroup chapterToggleGroup;
  public tk2dUIToggleButtonGroup difficultyToggleGroup;

  public tk2dTextBoxStyleData hardStyle;
  public tk2dTextBoxStyleData normalStyle;

  [SerializeField] private tk2dSlicedSprite _sprUpBtn;
  [SerializeField] private tk2dSlicedSprite _sprDownBtn;

  public List<ChapterItem> chapterItemList = new List<ChapterItem>();

  public tk2dSlicedSprite[] spriteBossTheme = new tk2dSlicedSprite[3];
  public BossIcon[] bosses = new BossIcon[3];
  public tk2dSprite[] weaponRewards = new tk2dSprite[3];

  private bool isStart = true;

  /// <summary>
  /// Difficulty forced for the next Init; Exit resets it to NONE.
  /// </summary>
  private static ESUB_CHAPTER_TYPE chapterType = ESUB_CHAPTER_TYPE.NONE;

  #region for tracking
  /// <summary>
  /// 9999 exceeds any playable number, so GoToStage falls back to the player's playable chapter and
  /// stage until real priorities are stored here.
  /// </summary>
  private int chapterIndex = 9999;
  private int stageIndex = 9999;
  #endregion

  /// <summary>
  /// Hearts the selected stage costs; SelectStage sets it and CheckGoToBattle checks it.
  /// </summary>
  private int heartNeed = 0;

  public Transform chapterParent;

  public Transform trStar;
  public tk2dTextMesh txtBreadGradDesc;

  public static StageSelectUIManager Shared
  {
    get
    { return _shared; }
  }

  void Awake()
  {
    _shared = this;
  }

  public static ESUB_CHAPTER_TYPE ChapterType
  {
    get { return StageSelectUIManager.chapterType; }
    set { StageSelectUIManager.chapterType = value; }
  }

  public VoidDelegate OnPlay;

  public override void Init()
  {
    // With isNext, the previous selection is dropped so that the difficulty change below picks the
    // stage from progress.
    if (isNext)
    {
      chapterID = null;
      stageID = null;
    }

    chapterIndex = 9999;
    stageIndex = 9999;

    // Hard is chosen when it is forced, or when no difficulty is forced, hard mode is unlocked,
    // and either nothing was selected or the saved chapter ID contains "HARD".
    if(chapterType == ESUB_CHAPTER_TYPE.HARD ||
      (chapterType == ESUB_CHAPTER_TYPE.NONE && PlayerInfo.Shared.isOpenHardMode && (chapterID == null || chapterID.Contains("HARD"))))
    {
      tk2dEvent_ChangeHard();
    }
    else
    {
      tk2dEvent_ChangeNormal();
    }

    // Mirrors the stored difficulty on the toggle group by casting the difficulty type to an
    // index.
    this.difficultyToggleGroup.SelectedIndex = (int)ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType;
    this.difficultyToggleGroup.gameObject.SetActive(false);

    netRequestedCount = 0;

    // ChangeChapter does nothing while isStart is true, so chapter selection changes made during
    // the setup above are not handled by it.
    this.isStart = false;

    Check_Clear_Rewar_Tutorial();
  }

  public override void Exit()
  {
    PopupUIManager.Shared.ListPop(this);
    // Clearing the singleton and the forced difficulty lets the next opening choose difficulty by
    // the rule in Init.
    StageSelectUIManager._shared = null;

    chapterType = ESUB_CHAPTER_TYPE.NONE;
  }

  #region Override
  public override void OnReactive()
  {
    base.OnReactive();

    foreach(ChapterItem item in chapterItemList)
    {
      item.Refresh();
    }
  }
  #endregion

  public void SetChapter()
  {
    // Every existing entry is switched off and hidden first. Entries for the current season's
    // chapters are switched back on below, so extra entries from a longer earlier list stay
    // hidden.
    foreach(ChapterItem item in chapterItemList)
    {  
      item.toggleBtn.IsOn = false;
      item.gameObject.SetActive(false);
    }

    int chapterCounter = 0;

    List<tk2dUIToggleButton> toggleButtonList = new List<tk2dUIToggleButton>();
    GameObject originalChapterItem = Resources.Load("UI/StageSelect/ChapterItem") as GameObject;

    foreach(ChapterDefinition definition in ChapterDefinition.GetCurrEpisodeSeasonSet().OrderedList)
    {
      ChapterItem chapterItem;

      // Entries are reused by position before new ones are instantiated under chapterParent.
      if(chapterCounter < chapterItemList.Count)
      {
        chapterItem = chapterItemList[chapterCounter];
        chapterItem.gameObject.SetActive(true);
      }
      else
      {
        chapterItem = (Instantiate(originalChapterItem) as GameObject).GetComponent<ChapterItem>();
        chapterItem.transform.parent = chapterParent;
        chapterItem.transform.Reset();
        chapterItemList.Add(chapterItem);
      }

      // Episodes 1–4 use stage rows 48 high and other seasons 54; the inner margin is 3 in both
      // cases.
      if(ChapterDefinition.SelectedEpisodeSeasonType == EpisodeSeasonType.EPISODE_1_4)
      {
        chapterItem.SetStageItems(this, chapterCounter, definition, StageDefinition.GetStageList(definition.ID).ToArray(), 48f, 3f);
      }
      else
      {
        chapterItem.SetStageItems(this, chapterCounter, definition, StageDefinition.GetStageList(definition.ID).ToArray(), 54f, 3f);
      }


      toggleButtonList.Add(chapterItem.toggleBtn);

      chapterCounter++;
    }

    this.chapterToggleGroup.AddNewToggleButtons(toggleButtonList.ToArray());
  }

  public void GoToStage()
  {
    // With isNext, the chapter comes from chapterIndex clamped to the playable chapter, so the
    // initial 9999 resolves to the player's furthest playable chapter.
    if(isNext)
    {
      if(chapterIndex <= PlayerInfo.Shared.PlayableChapterNumber)
      {
        chapterID = ChapterDefinition.GetCurrEpisodeSeasonSet().OrderedList.GetItemByPriority(chapterIndex).ID;
      }
      else
      {
        chapterID = ChapterDefinition.GetCurrEpisodeSeasonSet().OrderedList.GetItemByPriority(PlayerInfo.Shared.PlayableChapterNumber).ID;
      }
    }

    // Entries are laid out in priority order, so priority 1 maps to toggle index 0.
    chapterToggleGroup.SelectedIndex = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(chapterID).Priority-1; 

    if(isNext)
    {
      // On the playable chapter, a stage beyond the playable stage is pulled back to it. An
      // earlier stage that exists in the chapter is kept. Anything else, such as the initial 9999,
      // falls back to the playable stage number.
      if(chapterIndex == PlayerInfo.Shared.PlayableChapterNumber && stageIndex > PlayerInfo.Shared.PlayableStageNumber)
      {
        stageID = StageDefinition.GetOrderedListByChapter(chapterID).GetItemByPriority(PlayerInfo.Shared.PlayableStageNumber).ID;
      }
      else if(chapterIndex <= PlayerInfo.Shared.PlayableChapterNumber && stageIndex <= StageDefinition.GetStageList(chapterID).Count)
      {
        stageID = StageDefinition.GetOrderedListByChapter(chapterID).GetItemByPriority(stageIndex).ID;
      }
      else
      {
        stageID = StageDefinition.GetOrderedListByChapter(chapterID).GetItemByPriority(PlayerInfo.Shared.PlayableStageNumber).ID;
      }
    }

    List<StageItem> stageItemList = chapterItemList[chapterToggleGroup.SelectedIndex].stageList;

    // Looks for the row holding stageID; if no row matches, nothing is selected and the scroll
    // position is left as it was.
    for(int k = 0; k < stageItemList.Count; k++)
    {
      if(stageItemList[k].data.ID == stageID)
      {
        chapterItemList[chapterToggleGroup.SelectedIndex].stageToggleGroups.SelectedIndex = k;
        DataCaches.ExistStageReward = stageItemList[k].ExistStageReward;

        SelectStage(stageItemList[k].data);

        // Undoes ChapterItem's row offset (y = −145 × index − 145) and divides by the scrollable
        // range: row 2 at −435 gives 290 over ContentLength minus VisibleAreaLength.
        chapterItemList[chapterToggleGroup.SelectedIndex].areas.Value = -(stageItemList[k].transform.localPosition.y+145) / (chapterItemList[chapterToggleGroup.SelectedIndex].areas.ContentLength - chapterItemList[chapterToggleGroup.SelectedIndex].areas.VisibleAreaLength);
        break;
      }
    }
  }

  public void GoToStage(string stage_id)
  {
    // Jumps straight to the given stage, switching season and difficulty as needed.
    StageDefinition def = LocalDatabase.Shared.GetDefinition<StageDefinition>(stage_id);
    ChapterDefinition chapterDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(def.ChapterID);

    // Tries season types 1 to 3 and selects the first set that contains the chapter; if none does,
    // the selected season stays as it was.
    for (int i = 1; i < 4; i++)
    {
      if(ChapterDefinition.GetEpisodeSeasonSetBySeasonType((EpisodeSeasonType)i).IsExistChapterDefinition(def.ChapterID))
      {
        ChapterDefinition.SelectedEpisodeSeasonType = (EpisodeSeasonType)i;
        break;
      }
    }

    // The difficulty handlers rebuild the list and select by progress; the chapter and stage set
    // explicitly afterwards override that choice.
    if(chapterDef.SubType == ESUB_CHAPTER_TYPE.HARD)
    {
      this.difficultyToggleGroup.SelectedIndex = 1;
      tk2dEvent_ChangeHard();
    }
    else
    {
      this.difficultyToggleGroup.SelectedIndex = 0;
      tk2dEvent_ChangeNormal();
    }

    chapterID = def.ChapterID;
    chapterToggleGroup.SelectedIndex = chapterDef.Priority-1; 

    stageID = stage_id;

    List<StageItem> stageItemList = chapterItemList[chapterToggleGroup.SelectedIndex].stageList;

    for(int i = 0; i < stageItemList.Count; i++)
    {
      if(stageItemList[i].data.ID == stageID)
      {
        chapterItemList[chapterToggleGroup.SelectedIndex].stageToggleGroups.SelectedIndex = i;
        DataCaches.ExistStageReward = stageItemList[i].ExistStageReward;
        SelectStage(stageItemList[i].data);
        chapterItemList[chapterToggleGroup.SelectedIndex].areas.Value = -(stageItemList[i].transform.localPosition.y+145) / (chapterItemList[chapterToggleGroup.SelectedIndex].areas.ContentLength - chapterItemList[chapterToggleGroup.SelectedIndex].areas.VisibleAreaLength);
        break;
      }
    }
  }

  public void SelectStage(StageDefinition data)
  {
    // This becomes the selection that Play, the difficulty changes and the next Init read.
    chapterID = data.ChapterID;
    stageID = data.ID;

    foreach(tk2dSlicedSprite sprite in spriteBossTheme)
    {
      string theme = data.Theme.ToLower();

      // The tundra theme reuses the winter frame sprite.
      if(theme == "tundra")
        theme = "winter";

      sprite.SetSprite("ui_frame_profile_A_" + theme);
    }

    this.heartNeed = data.HeartNeed;

    // There are three boss slots. Slots beyond the stage's boss count are hidden, and their frame
    // is reset to the _01 sprite, replacing the theme set above.
    for(int i = 0; i < 3; i++)
    {
      if(i < data.Bosses.Count)
      {
        bosses[i].gameObject.SetActive(true);
        bosses[i].SetRotateSprite(data.Bosses[i], 26);
      }
      else
      {
        spriteBossTheme[i].SetSprite("ui_frame_profile_A_01");
        bosses[i].gameObject.SetActive(false);
      }
    }

    for(int i = 0; i < 3; i++)
    {
      if(i < data.ClassLabelList.Count)
      {
        this.weaponRewards[i].gameObject.SetActive(true);
        // Each class label is parsed by name with Enum.Parse, which throws if the name is not a
        // UnitWeaponCategory member.
        this.weaponRewards[i].ChangeClassLabelByWeapon((UnitWeaponCategory)System.Enum.Parse(typeof(UnitWeaponCategory), data.ClassLabelList[i]));
      }
      else
      {
        this.weaponRewards[i].gameObject.SetActive(false);
      }
    }

    txtBreadGradDesc.text = string.Format("{0}-{1}{2}", 
        data.DropMinBreadGrade, 
        data.DropMaxBreadGrade, 
        TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_GRADE_BREAD"));

    Bounds bounds = txtBreadGradDesc.GetEstimatedMeshBoundsForString(txtBreadGradDesc.text);
    // Places the star to the left of the grade text, offset by the text's measured width plus 20.
    trStar.SetLocalX((- bounds.size.x - 20));
  }

  public void tk2dEvent_ChangeNormal()
  {
    // Stores the current selection as priorities so that GoToStage can reselect it in the rebuilt
    // list; with empty IDs the previous indices stay.
    if(false == string.IsNullOrEmpty(stageID) && false == string.IsNullOrEmpty(chapterID))
    {
      stageIndex = LocalDatabase.Shared.GetDefinition<StageDefinition>(stageID).Priority;
      chapterIndex = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(chapterID).Priority;
    }
    // Difficulty is stored on the current season set, and SetChapter and GoToStage read it from
    // there.
    ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType = ESUB_CHAPTER_TYPE.NORMAL;
    
    // The list must be rebuilt before GoToStage indexes into it.
    SetChapter();
    isNext = true;
    GoToStage();

    txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_TITLE");

    _sprDownBtn.SetSprite("ui_label_btn_yellow_click");
    _sprUpBtn.SetSprite("ui_label_btn_yellow_unclick");
  }

  public void tk2dEvent_ChangeHard()
  {
    // When hard mode is locked, a notice is shown and the toggle is hidden and reset to the stored
    // difficulty; nothing else changes.
    if(false == PlayerInfo.Shared.isOpenHardMode)
    {
      ServerError.CreateErrorPopup(
          TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_UNABLE_HARDMODE_TITLE"),
          TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_UNABLE_HARDMODE_DESC"),
          TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
          TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
          SimpleMessageBoxPopup.Style.CONFIRM);

      this.difficultyToggleGroup.gameObject.SetActive(false);
        this.difficultyToggleGroup.SelectedIndex = (int)ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType;

        return;
    }

    // Unlike the normal handler, the selection is captured here only when isNext is false.
    if(false == isNext && false == string.IsNullOrEmpty(stageID) && false == string.IsNullOrEmpty(chapterID))
    {
      stageIndex = LocalDatabase.Shared.GetDefinition<StageDefinition>(stageID).Priority;
      chapterIndex = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(chapterID).Priority;
    }
    ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType = ESUB_CHAPTER_TYPE.HARD;

    SetChapter();
    isNext = true;
    GoToStage();

    txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_TITLE_HARD");

    _sprDownBtn.SetSprite("ui_label_btn_red_click");
    _sprUpBtn.SetSprite("ui_label_btn_red_unclick");
  }

  public void OpenChangeTab()
  {
    // Switches to the other difficulty; any other stored value does nothing.
    if(ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType == ESUB_CHAPTER_TYPE.NORMAL)
      tk2dEvent_ChangeHard();
    else if(ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType == ESUB_CHAPTER_TYPE.HARD)
      tk2dEvent_ChangeNormal();
  }

  public void BtnPlay()
  {
    // When the macro check returns true, Play runs only through the callback of the macro popup.
    if (MacroManager.Shared.CheckMacro())
    {
        MacroManager.Shared.OpenPopupUI(()=>
        {
            this.Play();
        });
    }
    else
    {
        this.Play();
    }
  }

  public void Play()
  {
    // CheckGoToBattle shows any popup it needs; a false result just stops here.
    if(!CheckGoToBattle())
      return;

    // isNext is true only when the selected stage is exactly the player's furthest playable stage,
    // so the next Init moves on from progress instead of restoring this selection.
    if(chapterID == ChapterDefinition.GetCurrEpisodeSeasonSet().OrderedList.GetItemByPriority(PlayerInfo.Shared.PlayableChapterNumber).ID &&
       stageID == StageDefinition.GetOrderedListByChapter(chapterID).GetItemByPriority(PlayerInfo.Shared.PlayableStageNumber).ID)
      isNext = true;
    else
      isNext = false;

    if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE)
    {
        // When opened over a battle scene, the main camera's near clip plane is lowered by 1000.
        Camera.main.nearClipPlane -= 1000;
    }

    NetCommunicator.NewRequest("recommend_friends_ingame", NetHelper.PlayerIdParam,
        "recommend_friends_ingame",
        null,
        delegate (NetCommunicator.Response res)
        {
            // Party select is created only after friend recommendations arrive successfully; on
            // failure nothing opens.
            if (res.IsSucceed)
            {
                PartySelectUI popup = PopupUIManager.Shared.CreatePopup(PopupType.PartySelectUI, true).GetComponent<PartySelectUI>();

                popup.Set(PartySelectUI.UIType.STAGE);
                // Passes the stage row under the current chapter and stage toggle indices.
                popup.SetStage(chapterItemList[chapterToggleGroup.SelectedIndex].stageList[chapterItemList[chapterToggleGroup.SelectedIndex].stageToggleGroups.SelectedIndex].data);
                // Both closing paths clear the friend-list callback, so it no longer refers to
                // this popup.
                popup.OnStartBtn += delegate()
                {
                    PlayerInfo.Shared.OnRecommendIngamefriendListChanged = null;

                    UpdatePartyAndStart();
                };
                popup.OnExit = delegate()
                {
                    PlayerInfo.Shared.OnRecommendIngamefriendListChanged = null;
                };
                // OnPlay fires once and is then cleared.
                if (this.OnPlay != null)
                {
                    this.OnPlay();
                    this.OnPlay = null;
                }

                // While the popup is open, a changed friend list refreshes it and drops any chosen
                // companion.
                PlayerInfo.Shared.OnRecommendIngamefriendListChanged = () =>
                {
                    popup.Set(PartySelectUI.UIType.STAGE);
                    StageSelectUIManager.friendID = string.Empty;
                };
            }
        }).Call();
  }

  void GoToBattleFree_TutoOnly()
  {
    // Sends the same gameplay and stage requests as GoToBattle, but with no companion, buff or
    // party checks, and adds to netRequestedCount without resetting it first.
    BattleWorldManager.CurrentSceneType = SceneType.BATTLE;

    Hashtable parameter = NetHelper.PlayerIdParam;
    parameter.Add("chapter", StageSelectUIManager.chapterID);
    parameter.Add("stage", StageSelectUIManager.stageID);

    NetCommunicator.NewRequest("gameplay", parameter, "GoToBattle", null, HandleResponse).Call();
    netRequestedCount++;

    Hashtable stageParameter = NetHelper.PlayerIdParam;
    stageParameter.Add("chapter", StageSelectUIManager.chapterID);
    stageParameter.Add("stage", StageSelectUIManager.stageID);
    stageParameter.Add("country", EtcUtils.GetCountryCode());

    NetCommunicator.NewRequest("get_battlestage", stageParameter, "GetBattleStage", null, HandleResponse).Call();
    netRequestedCount++;

    PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.PLAY, PlayerTrackingType.USE_RESOURCES);

    LobbyPartyGroup.Shared.InitUnit();
  }

  void UpdatePartyAndStart()
  {
    GoToBattle();
  }

  int netRequestedCount;

  void GoToBattle()
  {
    // The counter is reset before any request is sent, so HandleResponse starts the battle only
    // after every request sent here has succeeded.
    netRequestedCount = 0;
    MacroManager.Shared.Play(stageID);

    BattleWorldManager.CurrentSceneType = SceneType.BATTLE;

    Hashtable parameter = NetHelper.PlayerIdParam;
    parameter.Add("chapter", StageSelectUIManager.chapterID);
    parameter.Add("stage", StageSelectUIManager.stageID);
    // A chosen companion is sent once and then cleared; otherwise an empty value is sent.
    if (!string.IsNullOrEmpty(friendID))
    {
      parameter.Add("accompany", friendID);
      friendID = string.Empty;
    }
    else
    {
      parameter.Add("accompany", string.Empty);
    }
    if(PlayerInfo.Shared.BuffCount > 0)
      PlayerInfo.Shared.IsApplyBuff = true;
    else
      PlayerInfo.Shared.IsApplyBuff = false;

    NetCommunicator.NewRequest("gameplay", parameter, "GoToBattle", null, HandleResponse).Call();
    netRequestedCount++;

    Hashtable stageParameter = NetHelper.PlayerIdParam;
    stageParameter.Add("chapter", StageSelectUIManager.chapterID);
    stageParameter.Add("stage", StageSelectUIManager.stageID);
    stageParameter.Add("country", EtcUtils.GetCountryCode());

    NetCommunicator.NewRequest("get_battlestage", stageParameter, "GetBattleStage", null, HandleResponse).Call();
    netRequestedCount++;

    // If any party member's key has no local BattleUnitDefinition, both friend lists are requested
    // once, which makes four pending requests instead of two.
    for(int i = 0; i < PlayerInfo.Shared.party.Count; ++i)
    {
      BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.party[i].key);
      
      if(def == null)
      {
        NetCommunicator.NewRequest("get_playerfriendall", NetHelper.PlayerIdParam,
            "friendlistall",
            null,
            HandleResponse).Call();
        netRequestedCount++;

        NetCommunicator.NewRequest("recommend_friends_ingame", NetHelper.PlayerIdParam,
            "recommend_friends_ingame",
            null,
            HandleResponse).Call();
        netRequestedCount++;

        break;
      }
    }
    
    PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.PLAY, PlayerTrackingType.USE_RESOURCES);

    LobbyPartyGroup.Shared.InitUnit();
  }

  public void ChangeChapter()
  {
    // Ignored during Init and when no chapter is selected. Otherwise it selects the first stage of
    // the chosen chapter, scrolls its list to the top, and needs at least one stage row.
    if (!string.IsNullOrEmpty(chapterID) && !isStart && chapterToggleGroup.SelectedIndex >= 0)
    {
      // Indexes OrderedList by the 0-based toggle index.
      chapterID = ChapterDefinition.GetCurrEpisodeSeasonSet().OrderedList[chapterToggleGroup.SelectedIndex].ID;
      chapterItemList[chapterToggleGroup.SelectedIndex].SetLayoutItems();
      chapterItemList[chapterToggleGroup.SelectedIndex].stageToggleGroups.SelectedIndex = 0;
      chapterItemList[chapterToggleGroup.SelectedIndex].areas.Value = 0;
      DataCaches.ExistStageReward = chapterItemList[chapterToggleGroup.SelectedIndex].stageList[0].ExistStageReward;
      SelectStage(chapterItemList[chapterToggleGroup.SelectedIndex].stageList[0].data);
    }
  }

  public void tk2dEvent_GoToPartyManage()
  {
    LobbyUIManager.Shared.tk2dEvent_UnitManage();
  }

  void HandleResponse(NetCommunicator.Response res)
  {
    // Only successful responses count down; when the count reaches zero, the meat notification is
    // set and the battle animation starts.
    if (res.IsSucceed)
    {
      if ((--netRequestedCount) == 0)
      {
        LocalNotificationManager.Set(LocalNotificationManager.EPUSH_TYPE.MEAT_FULL);
        LobbyUIManager.Shared.StartAnimation(SceneType.BATTLE);
      }

        if (res.JsonHash.ContainsKey("gameplay"))
        {
            Hashtable gameplay = res.JsonHash["gameplay"] as Hashtable;
            // The gameplay response carries the gypsi_appearance flag, which is cast directly to
            // bool.
            BattleStageDefinition.gypsiAppearence = (bool)gameplay["gypsi_appearance"];
        }

      // The friend leader is cleared on every successful response.
      PlayerInfo.Shared.friendLeader = null;
    }
  }

  void HandleResponse1(NetCommunicator.Response res)
  {
    // Confirms a successful heart refill, inserting HeartsMax into the message.
    if (res.IsSucceed)
    {
      ServerError.CreateErrorPopup(
        TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_TITLE"),
        string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_DESC"), PlayerInfo.Shared.HeartsMax),
        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
        SimpleMessageBoxPopup.Style.CONFIRM);
    }
  }

  bool CheckGoToBattle()
  {
    // Gates are checked in order: hearts, then chapter enterability, then macro penalty.
    if(PlayerInfo.Shared.HeartsCount < heartNeed)
    {
      // With too few hearts a refill offer opens instead. This returns false even if the refill is
      // bought, so Play must be pressed again.
      ShopConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm, true).GetComponent<ShopConfirmUI>();
      popup.CostStr = GlobalSettingData.Shared.RefillCost.ToString();
      popup.spriteCostType.SetSprite("ui_icon_crystal_01");
      
      popup.spriteItem.SetSprite("ui_item_heart_d");
      popup.txtItemName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MEAT_PREFIX"), PlayerInfo.Shared.HeartsMax.ToString());

      popup.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_TITLE");
      popup.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY");
      popup.SetCostStyle(GoodsType.JEWEL);

      popup.OnClose += (Popup p, PopupResult result) =>
      {
        switch(result)
        {
          case PopupResult.CANCEL:
          {
            break;
          }
          case PopupResult.OK:
          {
            // The refill request is sent only if the local jewel check passes; the popup is closed
            // in every case.
            if(UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.RefillCost, null))
            {
              Hashtable parameter = NetHelper.PlayerIdParam;

              NetCommunicator.NewRequest("refill_heart", parameter, "RefillHeart", null, HandleResponse1).Call();
              PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.USER_ATTAINMENT, PlayerTrackingType.USER_BUY_TIME, PlayerTrackingType.USE_RESOURCES);
            }
            break;
          }
        }
           
        p.Exit();
      };

      return false;
    }
    else if(false == ChapterDefinition.CheckBattleEnterable(chapterID))
    {
      return false;
    }
    else if(PlayerInfo.Shared.MacroPenaltyRemainTime().TotalSeconds > 0)
    {
        MacroFailMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.MacroFailMessage, true).GetComponent<MacroFailMessageBoxPopup>();

        popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_PENALTY_TITLE");
        popup.OriginMessage = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_QUIZ_FAIL_DESC") + "\n\n" + TextLocaleDefinition.GetCurrentLocaleText("TEXT_MACRO_PENALTY_REMAIN_TIME");
        popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;

        popup.OnClose += (Popup pop, PopupResult result1) =>
        {
            pop.Exit();
        };
        return false;
    }
    else
    {
      return true;
    }
  }

  /// <summary>
  /// Steps back one stage by priority: priority 5 gives 4, while priority 1 stays 1 and
  /// chapterIndex drops by one, but not below 1. The ID is still looked up in chapterID's list, so
  /// the lowered chapterIndex only affects a later GoToStage.
  /// </summary>
  public string GetEasierStageID_LastPlay()
  {
    if(false == string.IsNullOrEmpty(stageID) && false == string.IsNullOrEmpty(chapterID))
    {
      stageIndex = LocalDatabase.Shared.GetDefinition<StageDefinition>(stageID).Priority;
      chapterIndex = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(chapterID).Priority;
      stageIndex--; //하나 줄인 인덱스 
      if(stageIndex < 1)
      {
        stageIndex = 1;
        chapterIndex--;
      }
      
      if(chapterIndex < 1)
      {
        chapterIndex = 1;
      }
    }

    return StageDefinition.GetOrderedListByChapter(chapterID).GetItemByPriority(stageIndex).ID;
  }

  void OnDestroy() 
  {
    _shared = null;
  }

  void Check_Clear_Rewar_Tutorial()
  {
    Dictionary<string, int> stageDic;
    // stageDic stays null when there are no stage clear records.
    PlayerTrackingData.Get().PlayerTrackingList.TryGetValue(PlayerTrackingType.STAGE_CLEAR, out stageDic);

    int cleared = 0;
    // Once STAGE_FOREST_10 has been cleared at least once, the tutorial does not trigger.
    if(stageDic != null && stageDic.TryGetValue("STAGE_FOREST_10", out cleared) && cleared >= 1)
        return ;

    if(chapterID == "CHAPTER_FOREST" && stageID == "STAGE_FOREST_10" && false == PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_CLEAR_REWARD.ToString()))
    {
      // Input is disabled before scheduling, so nothing can be tapped until the callback
      // re-enables input and forces the cutscene.
      tk2dUIManager.Instance.InputEnabled = false;

      MuInterval.SetUnique(
        (runcount) =>
        {
          tk2dUIManager.Instance.InputEnabled = true;
          CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_CLEAR_REWARD.ToString());
        }, 0.1f, 1, false);
    }
  }
}

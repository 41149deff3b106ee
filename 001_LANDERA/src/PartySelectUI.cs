/*
 * A popup where the player picks three units into a party preset before entering a stage, PvP
 * match, dungeon, raid, practice, soul or secret-dungeon run. Set(UIType) chooses which of
 * PlayerInfo's presets (index 0 to 5) is edited and strips IDs it cannot resolve, then one
 * mode-specific Set* method fills the header, boss icons and difficulty. SetCategory filters units
 * into _unitList and _recommendFriendUnitList, SetSorting orders them, and SetContents_Recycle
 * lays them out as rows of nine in a recycled scroll list whose three pooled row objects
 * OnScrollItemUpdate refills. Exit and BtnStart both send the preset to the server with
 * "set_playerpreset". Holding or force-touching a unit opens a skill, weapon or ring tooltip.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// The static Shared points at the live popup: Init sets it, and OnDestroy or a successful save
/// clears it. forceTouched, the CQ.IForceTouch callback, only matters while a unit slot is pressed,
/// because it just raises _isForce when _isClicked is true.
/// </summary>
public class PartySelectUI : Popup, CQ.IForceTouch
{
    /// <summary>
    /// Row heights for the recycle list. A normal row is 126 + 3 = 129, and a row that also carries
    /// the friend separator text is 126 + 40 + 3 * 2 = 172. The separator is moved to local Y -129,
    /// just under a normal row's height.
    /// </summary>
    private const float _yLengthPartySelectUIItem = 126.0f;
    private const float _yLengthDescription = 40.0f;
    private const float _yMargin = 3.0f;
    /// <summary>
    /// Unit slots per scroll row. Unit n of a list sits in row n / 9 at slot n % 9, so unit 20 is
    /// row 2, slot 2. SetContents_Recycle, OnScrollItemUpdate and FindCharacterByIndex all divide
    /// by this value, so each row prefab needs this many PartySelectUIUnitInfo slots.
    /// </summary>
    private const int partyItemCount = 9;

    /// <summary>
    /// BtnToggleCategory casts the toggle group's SelectedIndex straight to this enum, so the
    /// member order has to match the order of the category buttons. SetCategory maps WA, PA, AR,
    /// HU, WI and PR to warrior, paladin, archer, hunter, wizard and priest in that order.
    /// </summary>
    public enum CategoryType { ALL = 0, WA, PA, AR, HU, WI, PR, FRIEND }

    public enum SortingType { GRADE = 0, LEVEL }

    /// <summary>
    /// The mode picks both the PlayerInfo.partyPreset index in Set and the "num" sent to the server
    /// in Exit and HandleResponse. STAGE and PRACTICE share 0, PVP and RPVP share 1, DUNGEON is 2,
    /// RAID 3, SOUL 4 and SECRET 5.
    /// </summary>
    public enum UIType { STAGE = 0, PVP, DUNGEON, RAID, PRACTICE, RPVP, SOUL, SECRET }

    /// <summary>
    /// END is a wrap marker for BtnSwitchInfo rather than a real view. Incrementing past RING
    /// reaches END, which resets to SKILL.
    /// </summary>
    public enum UnitInfoType { SKILL = 0, WEAPON, RING, END }

    [SerializeField]
    PartySelectUI_TypeSetting _uiTypeSetting;
    [SerializeField]
    tk2dTextMesh _txtTitle;
    [SerializeField]
    tk2dTextMesh _txtSubtitle;
    [SerializeField]
    MovingText _txtSubtitle_MovingText;
    [SerializeField]
    DynamicText _txtSubtitle_dynamic;
    /// <summary>
    /// The subtitle's starting local position, captured in Awake before any Set* method moves it.
    /// SetPvP measures the "VS" label's X offset from this baseline.
    /// </summary>
    Vector3 _posSubTitle;
    [SerializeField]
    List<tk2dSlicedSprite> _sprBossFrame;
    [SerializeField]
    GameObject _goChangeLeader;
    [SerializeField]
    List<TweenPosition> _tweenArrows;
    [SerializeField]
    List<GameObject> _goSetLeaderBtns;
    [SerializeField]
    GameObject _goDifficulty;
    [SerializeField]
    tk2dTextMesh _txtDifficulty;
    [SerializeField]
    TextFontChanger _fontChangerDifficulty;
    [SerializeField]
    List<StageHeroIcon> _heroIcons;
    [SerializeField]
    List<BossIcon> _bossIcons;
    [SerializeField]
    tk2dClippedSprite _sprSister;
    [SerializeField]
    tk2dClippedSprite _sprSisterLock;
    [SerializeField]
    tk2dUIToggleButtonGroup _toggleCategory;
    [SerializeField]
    tk2dUIScrollableArea _scrollArea;
    [SerializeField]
    RecycleScrollContainer _recycleScrollContainer;
    [SerializeField]
    GameObject _goLockStart;
    [SerializeField]
    GameObject _goBtnStart;
    [SerializeField]
    GameObject _goBtnHelper;
    [SerializeField]
    GameObject _goBannedClass;
    [SerializeField]
    List<tk2dSprite> _classIcons;
    [SerializeField]
    List<GameObject> _goIcons;
    [SerializeField]
    Transform _trAnchor;
    [SerializeField]
    GameObject _goBannedParent;
    [SerializeField]
    tk2dTextMesh _txtBanned;
    [SerializeField]
    GameObject _goNoBanned;
    [SerializeField]
    GameObject _goBtnSisterLock;
    [SerializeField]
    GameObject sprUpdateBtnUnits;

    [SerializeField]
    Transform _itemDescriptionSeparator;

    [SerializeField]
    GameObject _goPraceticeHelpButton;

    [SerializeField]
    PartySortType _sortPanel;
    [SerializeField]
    tk2dTextMesh _txtSort;

    [SerializeField]
    tk2dTextMesh _txtInfo;

    [SerializeField]
    DynamicText _txtPartyNameDynamic;

    [SerializeField]
    tk2dTextMesh _txtPartyName;

    [SerializeField]
    PartyPresetSelect _presetSelect;

    [SerializeField]
    tk2dSlicedSprite _btnOrderU;
    [SerializeField]
    tk2dSlicedSprite _btnOrderD;

    /// <summary>
    /// The three tooltip objects are created on first use in OpenTooltip, parented under this popup
    /// and then reused. CloseTooltip null-checks each one because any of them may not exist yet.
    /// </summary>
    IconDescriptionMoving _iconDescription;
    WeaponDescription _weaponDescription;
    RingDescription _ringDescription;

    /// <summary>
    /// Raised only after the server accepts the preset in HandleResponse. A successful Exit request
    /// or ResetDelegagte removes all handlers.
    /// </summary>
    public event VoidDelegate OnStartBtn;

    /// <summary>
    /// Invoked by Exit right after the popup is popped and before the save request is answered, so
    /// handlers run while the server save is still pending.
    /// </summary>
    public VoidDelegate OnExit;

    private CategoryType _currentCategoryType = CategoryType.ALL;

    /// <summary>
    /// GetSelectedUIUnitInfoListById searches this list by unit key.
    /// </summary>
    private List<PartySelectUIUnitInfo> _infos = new List<PartySelectUIUnitInfo>();
    /// <summary>
    /// The units shown in the scroll list, in display order. SetCategory fills it, and SetSorting
    /// and SetOrder reorder it.
    /// </summary>
    private List<BattleUnitDefinition> _unitList = new List<BattleUnitDefinition>();
    /// <summary>
    /// Friend leader units listed after the own-unit rows. SetCategory fills it only for the FRIEND
    /// category in STAGE mode.
    /// </summary>
    private List<BattleUnitDefinition> _recommendFriendUnitList = new List<BattleUnitDefinition>();
    /// <summary>
    /// Counts cached at the end of SetCategory and read by the layout math. Sorting and reversing
    /// keep the count, but any other change to the lists has to update these values before
    /// SetContents_Recycle runs.
    /// </summary>
    int _unitList_Count;
    int _recommendFriendUnitList_Count;

    /// <summary>
    /// The preset being edited, taken from PlayerInfo.Shared.partyPreset by Set. Most methods index
    /// PartyIDList as three slots, and UpdateAttackRange rewrites it to exactly three entries with
    /// empty strings for unfilled slots.
    /// </summary>
    [NonSerialized]
    public PartyPreset _preset;

    [NonSerialized]
    public StageDefinition _stageDefinition;

    /// <summary>
    /// Set writes the mode, and the layer, colour and server-number switches throughout the class
    /// read it.
    /// </summary>
    [NonSerialized]
    public UIType _type = UIType.STAGE;

    PvPEnemyData _enemyData;

    private static PartySelectUI _shared;
    public static PartySelectUI Shared{
        get{
            return _shared;
        }
        set{
            _shared = value;
        }
    }

    private UnitInfoType _infoState = UnitInfoType.SKILL;
    /// <summary>
    /// When false, SetSorting reverses the sorted lists. SetOrder flips the flag and reverses the
    /// lists in place without re-sorting.
    /// </summary>
    bool _isAscendeingOrder = true;

    [NonSerialized]
    public LobbyUIManager lobby;

    /// <summary>
    /// Init has to run after Pooling has registered the row pool. It does not choose a mode or
    /// preset, so Set must run before anything that reads _preset, such as OnReactive or Exit.
    /// </summary>
    public override void Init ()
    {
        // recycle object pool create
        for (int i = 0; i < kPARTY_SELECT_UI_ITEM_COUNT; ++i)
        {
            // Each grab runs HandlePool_OnGrabItem, which activates the row. The container owns
            // its placement, and listPartySelectUIItems keeps the PartySelectUIItem component so
            // later loops can reach every slot.
            RecycleScrollItem item = ResourceManager.Shared.GrabPoolObject(kPARTY_SELECT_UI_ITEM_KEY).GetComponent<RecycleScrollItem>();
            _recycleScrollContainer.AddItemObject(item);

            listPartySelectUIItems.Add(item.GetComponent<PartySelectUIItem>());
        }

        // Drag scrolling and scrollbar jumps both route to OnScroll_Recycle, so the visible rows
        // refresh either way.
        _recycleScrollContainer.onUpdateItem = OnScrollItemUpdate;
        _scrollArea.OnScroll += OnScroll_Recycle;
        _scrollArea.scrollBar.OnScrollToPosition = OnScroll_Recycle;

        // set text info
        _infoState = UnitInfoType.SKILL;
        // The info mode starts at SKILL each time the popup is initialised, and the header label
        // is set to match before any row is filled.
        SetInfoText();


        // Index 0 is CategoryType.ALL. If this assignment raises the toggle event,
        // BtnToggleCategory returns early because isInitted stays false until SetContents_Recycle
        // first completes.
        _toggleCategory.SelectedIndex = 0;

        // Force-touch tracking starts here and is ended by Exit and OnDestroy.
        CQ.ForceToucher.startTracking(this.gameObject);
        LANDERA.Debug.Log("start tracking : " + this.gameObject.name);

        _shared = this;
    }
    /// <summary>
    /// Closes the popup and saves the edited preset. It removes party IDs with no local unit
    /// definition, calling Apply after each removal, then builds the same "num"/"preset" request
    /// that HandleResponse builds. It returns the pooled rows and pops the popup before the request
    /// goes out. Shared and OnStartBtn are cleared only if the server reports success.
    /// </summary>
    public override void Exit()
    {
        // The friend pick is dropped so a later BtnStart from another visit does not fetch that
        // friend's weapon and costume.
        StageSelectUIManager.friendID = string.Empty;
        for(int i = 0; i < _preset.PartyIDList.Count; ++i){
            if (string.IsNullOrEmpty(_preset.PartyIDList[i]))
                continue;

            BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_preset.PartyIDList[i]);
            if (definition == null)
            {
                _preset.PartyIDList[i] = string.Empty; // exclusion others' HM unit
                _preset.Apply();
            }
        }
        // This number table must stay in step with HandleResponse and with the preset index chosen
        // in Set. For example, a DUNGEON party is read from partyPreset[2] and saved with num 2.
        Hashtable param = NetHelper.PlayerIdParam;
        switch (this._type)
        {
            case UIType.STAGE:
            case UIType.PRACTICE:
                param.Add("num", 0);
                break;
            case UIType.PVP:
            case UIType.RPVP:
                param.Add("num", 1);
                break;
            case UIType.DUNGEON:
                param.Add("num", 2);
                break;
            case UIType.RAID:
                param.Add("num", 3);
                break;
            case UIType.SOUL:
                param.Add("num", 4);
                break;
            case UIType.SECRET:
                param.Add("num", 5);
                break;
        }
        param.Add("preset", _preset.GetJSONData());

        // After this the row list is empty and the container has no rows to fill, so
        // SetContents_Recycle returns at its first check and the loops over listPartySelectUIItems
        // do nothing.
        ReleasePoolItems();

        PopupUIManager.Shared.ListPop(this, true);

        if (OnExit != null)
            OnExit();

        // The success callback runs later, after the popup has already been popped. It clears the
        // start handlers, refreshes the lobby party display and releases Shared.
        NetCommunicator.NewRequest("set_playerpreset", param, "SetPlayerPreset",
        null ,delegate(NetCommunicator.Response res) {
            if (res.IsSucceed) {
                OnStartBtn = null;
                if (LobbyPartyGroup.Shared != null)
                    LobbyPartyGroup.Shared.Refresh();

                _shared = null;
            }
        }).Call(false);
        // Tracking ends as soon as the request is queued, without waiting for the response.
        CQ.ForceToucher.endTracking();
    }
    /// <summary>
    /// Runs when this popup returns to the front. It reloads unit data before SetCategory so the
    /// rebuilt list reflects changes made in other popups. It then redraws the sister, party icons
    /// and preset selector, and switches the info bar for PvP, dungeon and secret-dungeon modes.
    /// </summary>
    public override void OnReactive()
    {
        base.OnReactive ();

        DeactivePrevPopup();

        PlayerInfo.Shared.UpdateUnit (); // 이전의 변경된 정보로 갱신될 필요가 있다

        ReloadSisterInfo ();

        SetCategory();
        UpdatePartyInfo (true);

        _presetSelect.Reload ();

        switch (this._type)
        {
            case UIType.STAGE:
            case UIType.PRACTICE:
            case UIType.RPVP:
                break;
            case UIType.PVP:
                PlayerInfoBar.Shared.OnPvP ();
                break;
            case UIType.DUNGEON:
                PlayerInfoBar.Shared.OnDungeon ();
                break;
            case UIType.SECRET:
                PlayerInfoBar.Shared.OnSecretDungeon();
                break;
            case UIType.RAID:
                break;
            case UIType.SOUL:
                break;
        }
        
    }

    /// <summary>
    /// Hides all three subtitle variants so that only the one a Set* method later enables shows.
    /// _posSubTitle is read here, before SetPvP shifts the label.
    /// </summary>
    private void Awake()
    {
        _posSubTitle = _txtSubtitle.transform.localPosition;

        _txtSubtitle.gameObject.SetActive(false);
        _txtSubtitle_MovingText.gameObject.SetActive(false);
        _txtSubtitle_dynamic.gameObject.SetActive(false);

        _txtSubtitle_dynamic.Text = string.Empty;

        _goBannedParent.SetActive(false);
    }
    /// <summary>
    /// Advances the scrolling subtitle with the smoothed frame time, then polls the press-and-hold
    /// tooltip state every frame.
    /// </summary>
    public void Update()
    {
        if(_txtSubtitle_MovingText != null)
            _txtSubtitle_MovingText.AdvanceTime(Time.smoothDeltaTime);

        UpdateHovering();
    }

    /// <summary>
    /// Counts non-empty slots and needs at least three. For example, ["A", "", "B"] gives 2 and
    /// returns false, and a missing preset also returns false.
    /// </summary>
    public bool IsPlayable
    {
        get
        {
            int count = 0;
            if (_preset == null )
                return false;
            foreach (string key in _preset.PartyIDList)
            {
                if (!string.IsNullOrEmpty(key))
                    ++count;
            }
            return (count >= 3);
        }
    }

    public CategoryType CurrentCategoryType
    {
        get{ return _currentCategoryType; }
    }

    /// <summary>
    /// Must run before the mode-specific Set* methods, which read _type (SetDungeon checks RAID)
    /// and _preset. Every mode except STAGE hides the helper button, and PlayerInfo.PresetIndex is
    /// kept equal to the chosen preset slot.
    /// </summary>
    public void Set(UIType type)
    {
        _type = type;
        switch (type)
        {
            case UIType.STAGE:
                _preset = PlayerInfo.Shared.partyPreset [0];
                PlayerInfo.Shared.PresetIndex = 0;
                break;
            case UIType.PRACTICE:
                _preset = PlayerInfo.Shared.partyPreset [0];
                PlayerInfo.Shared.PresetIndex = 0;
                _goBtnHelper.SetActive(false);
                break;
            case UIType.PVP:
            case UIType.RPVP:
                _preset = PlayerInfo.Shared.partyPreset [1];
                PlayerInfo.Shared.PresetIndex = 1;
                _goBtnHelper.SetActive(false);
                break;
            case UIType.DUNGEON:
                _preset = PlayerInfo.Shared.partyPreset [2];
                PlayerInfo.Shared.PresetIndex = 2;
                _goBtnHelper.SetActive(false);
                break;
            case UIType.RAID:
                _preset = PlayerInfo.Shared.partyPreset [3];
                PlayerInfo.Shared.PresetIndex = 3;
                _goBtnHelper.SetActive(false);
                break;
            case UIType.SOUL:
                _preset = PlayerInfo.Shared.partyPreset [4];
                PlayerInfo.Shared.PresetIndex = 4;
                _goBtnHelper.SetActive(false);
                break;
            case UIType.SECRET:
                _preset = PlayerInfo.Shared.partyPreset [5];
                PlayerInfo.Shared.PresetIndex = 5;
                _goBtnHelper.SetActive(false);
                break;
        }

        // Clears IDs that have no local definition, such as another player's unit. SOUL mode also
        // empties every slot, so a soul run always starts from an empty party. Apply runs once
        // after the whole loop.
        for(int i = 0; i < _preset.PartyIDList.Count; ++i){
            if (string.IsNullOrEmpty(_preset.PartyIDList[i]))
                continue;

            BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_preset.PartyIDList[i]);
            if (definition == null)
            {
                _preset.PartyIDList[i] = string.Empty; // exclusion others' HM unit
            }

            if(_type == UIType.SOUL)
                _preset.PartyIDList[i] = string.Empty;
        }
        _preset.Apply();

        // The preset selector, the type-specific skin and each hero icon are all given the mode
        // before the sort panel is reset to grade order and hidden.
        _presetSelect.Init (this);

        _uiTypeSetting.SetUIType (_type);

        foreach (StageHeroIcon item in _heroIcons) {
            item.SetUIType(_type);
        }

        _sortPanel.Init (PartySortType.SortingType.GRADE);
        _sortPanel.gameObject.SetActive (false);

        ReloadSisterInfo ();

        // Banned-unit filtering and the tutorial check run next frame. Both read _stageDefinition,
        // which SetStage, SetDungeon or SetSecretDungeon assign after Set returns, so a caller
        // that makes both calls in the same frame has the stage rules applied.
        MuInterval.NextFrameOnceUnique(() => 
        {
            UpdateBannedList();

            CheckTutoWhenSetting();
        }
        , false);
        
        CheckTutoFeatureLock();
    }

    /// <summary>
    /// Copies leader, sister, name and the first three IDs from another preset into the edited one;
    /// the source must hold at least three IDs. UpdatePartyInfo(false) redraws the party icons
    /// without rebuilding the scroll layout, and RefreshItems then updates the selected marks on
    /// the rows already shown.
    /// </summary>
    public void SetPreset_Copy(PartyPreset preset)
    {
        if (preset == null)
            return;

        _preset.LeaderUnitID = preset.LeaderUnitID;
        _preset.SisterID = preset.SisterID;
        _preset.Name = preset.Name;
        _preset.PartyIDList.Clear();
        for (int i = 0; i < 3; ++i)
        {
            _preset.PartyIDList.Add(preset.PartyIDList[i]);
        }
        _preset.Apply();

        UpdatePartyInfo(false);

        ReloadSisterInfo ();

        RefreshItems();
    }

    /// <summary>
    /// Builds the title as chapter name, chapter priority and stage priority. For example, chapter
    /// priority 2 with stage priority 5 shows "&lt;chapter&gt; 2-5".
    /// </summary>
    public void SetStage(StageDefinition definition)
    {
        _stageDefinition = definition;

        ChapterDefinition chapter = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(definition.ChapterID);

        _txtTitle.text = string.Format("{0} {1}-{2}",
                                       TextLocaleDefinition.GetCurrentLocaleText(chapter.Name),
                                       chapter.Priority,
                                       definition.Priority);

        _txtSubtitle_MovingText.gameObject.SetActive(true);
        _txtSubtitle_MovingText.Text = string.Format("{0} | {1}", 
                      TextLocaleDefinition.GetCurrentLocaleText(definition.Name),
                      TextLocaleDefinition.GetCurrentLocaleText("TEXT_LEADER_DESC"));

        // Chapter priorities 1 to 4 each pick a themed boss frame. Any other priority leaves the
        // frames on whatever sprite they already had.
        switch (chapter.Priority)
        {
            case 1:
                foreach (tk2dSlicedSprite item in _sprBossFrame)
                {
                    item.SetSprite ("ui_frame_profile_A_forest");
                }
                break;
            case 2:
                foreach (tk2dSlicedSprite item in _sprBossFrame)
                {
                    item.SetSprite ("ui_frame_profile_A_desert");
                }
                break;
            case 3:
                foreach (tk2dSlicedSprite item in _sprBossFrame)
                {
                    item.SetSprite ("ui_frame_profile_A_sea");
                }
                break;
            case 4:
                foreach (tk2dSlicedSprite item in _sprBossFrame)
                {
                    item.SetSprite ("ui_frame_profile_A_volcano");
                }
                break;
        }

        // Shows one icon per stage boss and hides the rest. This method never re-activates an
        // icon, so one hidden by an earlier call stays hidden.
        int i = 0;
        foreach (BossIcon icon in _bossIcons)
        {
            if (i < definition.Bosses.Count)
            {
                icon.SetRotateSprite(definition.Bosses[i++], 26f);
            }
            else
                icon.gameObject.SetActive(false);
        }

        UpdateDifficulty ();
        _presetSelect.RefreshItems ();
    }
    /// <summary>
    /// Shows the enemy's name beside a "VS" label and the enemy party in the boss icon slots. The
    /// label is first reset to its baseline X, then moved left by the name's pixel width plus 6.
    /// With a baseline of 100 and a 80-pixel name, it ends at X 14.
    /// </summary>
    public void SetPvP(PvPEnemyData enemyData, List<PvPItemButton> selectedItems)
    {
        _enemyData = enemyData;

        _txtTitle.text = string.Format("{0} League", PvPPlayerInfo.Shared.League);
        _txtSubtitle.gameObject.SetActive (true);
        _txtSubtitle_dynamic.gameObject.SetActive(true);
        _txtSubtitle.text = "VS";
        _txtSubtitle.transform.SetLocalX(_posSubTitle.x);

        _txtSubtitle_dynamic.Text = _enemyData.Name;

        _txtSubtitle.transform.SetLocalX(_posSubTitle.x - _txtSubtitle_dynamic.SysFontText.TextWidthPixels - 6);

        // PvP, RPvP and soul screens move the frames to local Y 1 and the boss icons to Y 19,
        // apart from the stage layout.
        foreach (tk2dSlicedSprite item in _sprBossFrame)
        {
            item.SetSprite ("ui_frame_profile_A_volcano");
            item.gameObject.SetLocalY(1.0f);
        }

        int i = 0;
        foreach (BossIcon icon in _bossIcons)
        {
            icon.gameObject.SetLocalY(19.0f);

            if (i < _enemyData.Party.Count)
            {
                icon.Set(_enemyData.Party[i++]);
            }
            else
                icon.gameObject.SetActive(false);
        }

        // The difficulty panel is hidden. UpdateDifficulty only touches it when _stageDefinition
        // is set.
        _goDifficulty.SetActive (false);

        if(_goPraceticeHelpButton != null)
            _goPraceticeHelpButton.SetActive(false);

        UpdateDifficulty ();
    }
    /// <summary>
    /// Practice shows one slime in the first boss slot and hides the next two, so _bossIcons needs
    /// at least three entries.
    /// </summary>
    public void SetPractice()
    {
        _txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRACTICE_TITLE");

        _txtSubtitle_MovingText.gameObject.SetActive(true);
        _txtSubtitle_MovingText.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRACTICE_DESC");

        foreach (tk2dSlicedSprite item in _sprBossFrame)
        {
            item.SetSprite ("ui_frame_profile_A_volcano");
        }

        _bossIcons[0].SetSlime ();
        _bossIcons[1].gameObject.SetActive(false);
        _bossIcons[2].gameObject.SetActive(false);

        _goDifficulty.SetActive (false);

        if(_goPraceticeHelpButton != null)
            _goPraceticeHelpButton.SetActive(true);

        UpdateDifficulty ();
    }
    /// <summary>
    /// Only the chapter name goes into the title. RAID shows the stage name as a scrolling
    /// subtitle, while other dungeon modes show the banned-class panel instead. Boss icons use a
    /// rotation value of 128 here, against 26 on the stage screen.
    /// </summary>
    public void SetDungeon(StageDefinition definition)
    {
        _stageDefinition = definition;

        ChapterDefinition chapter = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(definition.ChapterID);

        _txtTitle.text = string.Format("{0}",
            TextLocaleDefinition.GetCurrentLocaleText(chapter.Name),
            chapter.Priority,
            definition.Priority);

        if (_type == UIType.RAID)
        {
            _txtSubtitle_MovingText.gameObject.SetActive(true);
            _txtSubtitle_MovingText.Text = TextLocaleDefinition.GetCurrentLocaleText(definition.Name);
        }
        else
            SetBannedClass();

        int i = 0;
        foreach (BossIcon icon in _bossIcons)
        {
            if (i < definition.Bosses.Count)
            {
                icon.SetRotateSprite(definition.Bosses[i++], 128f);
            }
            else
                icon.gameObject.SetActive(false);
        }

        UpdateDifficulty();
        _presetSelect.RefreshItems();
    }

    /// <summary>
    /// Real-time PvP has no known opponent yet, so every boss slot is drawn empty with white at
    /// alpha 128.
    /// </summary>
    public void SetRPvP()
    {
        _txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_REAL_TITLE");

        _txtSubtitle_MovingText.gameObject.SetActive(true);
        _txtSubtitle_MovingText.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LEADER_DESC");

        foreach (tk2dSlicedSprite item in _sprBossFrame)
        {
            item.SetSprite ("ui_frame_profile_A_volcano");

            item.gameObject.SetLocalY(1.0f);
        }

        foreach (BossIcon icon in _bossIcons)
        {
            icon.gameObject.SetLocalY(19.0f);
            icon.SetEmpty(KyUtil.FromRGBA255(255, 255, 255, 128));
        }

        _goDifficulty.SetActive (false);

        if(_goPraceticeHelpButton != null)
            _goPraceticeHelpButton.SetActive(false);

        UpdateDifficulty ();
    }

    /// <summary>
    /// When listdata.characters is present, each boss icon takes the entry at the same index, so
    /// that list needs at least as many entries as there are shown bosses; otherwise the default
    /// value 26 is used. Info buttons on the icons are turned off.
    /// </summary>
    public void SetSoul(StageDefinition stage, SoulListData listdata)
    {
        _txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION");

        _txtSubtitle_MovingText.gameObject.SetActive(true);
        _txtSubtitle_MovingText.Text = string.Format("{0} | {1}", 
                      TextLocaleDefinition.GetCurrentLocaleText(stage.Name),
                      TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_HELP_DESC"));

        foreach (tk2dSlicedSprite item in _sprBossFrame)
        {
            item.SetSprite ("ui_frame_profile_D_mint");
        }
        for (int i=0; i < _bossIcons.Count; ++i)
        {
            if (i < stage.Bosses.Count)
            {
                if(listdata.characters != null)
                    _bossIcons[i].SetRotateSprite(stage.Bosses[i], listdata.characters[i]);
                else
                    _bossIcons[i].SetRotateSprite(stage.Bosses[i], 26f);


                _bossIcons[i].gameObject.SetLocalY(19.0f);
                _bossIcons[i].SetInfoObj(false);
            }
            else
                _bossIcons[i].gameObject.SetActive(false);
        }

        foreach (tk2dSlicedSprite item in _sprBossFrame)
        {
            item.gameObject.SetLocalY(1.0f);
        }

        _goDifficulty.SetActive (false);

        if(_goPraceticeHelpButton != null)
            _goPraceticeHelpButton.SetActive(false);

        UpdateDifficulty ();

        _presetSelect.RefreshItems();
    }

    /// <summary>
    /// The help text depends on the chapter ID. A chapter outside the four listed gets an empty
    /// help string, so the subtitle reads "&lt;stage name&gt; | ".
    /// </summary>
    public void SetSecretDungeon(StageDefinition definition)
    {
        _stageDefinition = definition;

        ChapterDefinition chapter = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(definition.ChapterID);

        _txtTitle.text = string.Format("{0}",
                                       TextLocaleDefinition.GetCurrentLocaleText(chapter.Name),
                                       chapter.Priority,
                                       definition.Priority);

        string _helpstring = string.Empty;
        switch(chapter.ID)
        {
            case "SECRET_DG_GUARDIAN_GRANT":
                _helpstring = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GRANT_HELP_DESC");
                break;
            case "SECRET_DG_GUARDIAN_RIZAKING":
                _helpstring = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RIZAKING_HELP_DESC");
                break;
            case "SECRET_DG_GUARDIAN_WATER":
                _helpstring = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WATER_HELP_DESC");
                break;
            case "SECRET_DG_GUARDIAN_DRAKO":
                _helpstring = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DRAKO_HELP_DESC");
                break;
        }

        _txtSubtitle_MovingText.gameObject.SetActive(true);
        _txtSubtitle_MovingText.Text = string.Format("{0} | {1}",
                        TextLocaleDefinition.GetCurrentLocaleText(definition.Name),
                        _helpstring);

        int i = 0;
        foreach (BossIcon icon in _bossIcons)
        {
            if (i < definition.Bosses.Count)
            {
                icon.SetRotateSprite(definition.Bosses[i++], 128f);
            }
            else
                icon.gameObject.SetActive(false);
        }

        UpdateDifficulty();
        _presetSelect.RefreshItems();
    }

    /// <summary>
    /// Shows the banned-class area in one of three states: no stage (both parts hidden), no bans
    /// (the "none" object shown), or an icon for each banned class. _goIcons and _classIcons need
    /// at least as many entries as the stage has banned classes.
    /// </summary>
    public void SetBannedClass()
    {
        _goBannedParent.SetActive(true);

        if (_stageDefinition == null)
        {
            _goBannedClass.gameObject.SetActive(false);
            _goNoBanned.gameObject.SetActive(false);
        }
        else
        {
            if (_stageDefinition.BannedClasses.Count == 0)
            {
                _goBannedClass.gameObject.SetActive(false);
                _goNoBanned.gameObject.SetActive(true);
            }
            else
            {
                _goBannedClass.gameObject.SetActive(true);
                _goNoBanned.gameObject.SetActive(false);

                // All icons are hidden first so that a stage with fewer bans than the previous one
                // leaves no stale icons.
                for (int i = 0; i < _goIcons.Count; ++i)
                {
                    _goIcons[i].SetActive(false);
                }

                for (int i = 0; i < _stageDefinition.BannedClasses.Count; ++i)
                {
                    _goIcons[i].SetActive(true);
                    DashExtension.ChangeClassLabelByClass(_classIcons[i], _stageDefinition.BannedClasses[i]);
                }

                // The icon anchor is placed left of the banned label by its measured width plus
                // 30. A label with extents.x of 50 is 100 wide, so the anchor goes to X -130.
                Bounds b = _txtBanned.GetEstimatedMeshBoundsForString(_txtBanned.text);

                float x = b.extents.x * 2 + 30.0f;
                _trAnchor.SetLocalX(-x);
            }
        }
    }

    /// <summary>
    /// Removes party members the current stage forbids: banned classes, and grades at or above an
    /// UPPER limit or at or below a LOWER limit. With UPPER 5, grade 5 and grade 6 units are
    /// removed. IDs with no local definition are left alone. Then the party icons and the unit list
    /// are rebuilt.
    /// </summary>
    public void UpdateBannedList()
    {
        if(_stageDefinition != null)
        {
            for (int i = 0; i < _preset.PartyIDList.Count; ++i)
            {
                if (string.IsNullOrEmpty(_preset.PartyIDList[i]))
                    continue;
                BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_preset.PartyIDList[i]);
                if (definition != null)
                {
                    if (_stageDefinition.BannedClasses.Contains(definition.character.battleClass.unitClassType))
                    {
                        _preset.PartyIDList[i] = string.Empty;
                        _preset.Apply();
                        continue;
                    }

                    // Each grade rule pairs bannedGradeTypes[j] with bannedGradeValues[j], so both
                    // lists must have the same length.
                    for (int j = 0; j < _stageDefinition.bannedGradeTypes.Count; ++j)
                    {
                        switch (_stageDefinition.bannedGradeTypes[j])
                        {
                            case StageDefinition.BannedGradeType.UPPER:
                                if (definition.character.grade >= _stageDefinition.bannedGradeValues[j])
                                {
                                    _preset.PartyIDList[i] = string.Empty;
                                    _preset.Apply();
                                }
                                break;
                            case StageDefinition.BannedGradeType.LOWER:
                                if (definition.character.grade <= _stageDefinition.bannedGradeValues[j])
                                {
                                    _preset.PartyIDList[i] = string.Empty;
                                    _preset.Apply();
                                }
                                break;
                        }
                    }
                }
            }
        }

        UpdatePartyInfo(true); 

        SetCategory();
    }

    /// <summary>
    /// UpdateAttackRange runs first because it reorders and pads PartyIDList to three entries, and
    /// the icon loop below indexes _heroIcons by slot. Passing false keeps the scroll list as it
    /// is, for callers that only changed the party.
    /// </summary>
    public void UpdatePartyInfo(bool resetAllLayoutItems = true)
    {
        UpdateAttackRange (); // 리더 정보를 변경시키려면 갱신 필요
        if(resetAllLayoutItems)
            SetContents_Recycle (); // 리더 정보를 변경시키려면 갱신 필요


        int index = 0;
        // unit icons
        foreach (string key in _preset.PartyIDList)
        {
            if (string.IsNullOrEmpty(key))
            {
                // Empty slots are tinted with an opaque brown (116, 107, 85) in dungeon-style
                // modes and with half-transparent white otherwise.
                if(_type == UIType.DUNGEON || _type == UIType.RAID || _type == UIType.SECRET)
                    _heroIcons[index].SetEmpty(KyUtil.FromRGBA255(116, 107, 85, 255));
                else
                    _heroIcons[index].SetEmpty(KyUtil.FromRGBA255(255, 255, 255, 128));

            }
            else
            {
                BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(key);
                if(definition == null)
                {
                    // IDs missing locally are looked up among friend leaders. The recommended list
                    // is searched even after a hit in the friend list, so a key present in both
                    // resolves to the recommended entry. If neither list has the key, Set receives
                    // null.
                    foreach(FriendData data in PlayerInfo.Shared.friendList)
                    {
                        // 스테이지 입장시 혼자 조우할 수 있는 친구를 제외하고는 같이 출전 하기 때문에 친구 리스트에서 찾는다
                        if(data.LeaderUnit.key == key)
                        {
                            definition = data.LeaderUnit;
                            break;
                        }
                    }

                    foreach(FriendData data in PlayerInfo.Shared.recommendIngamefriendList)
                    {
                        // 스테이지 입장시 혼자 조우할 수 있는 친구를 제외하고는 같이 출전 하기 때문에 친구 리스트에서 찾는다
                        if(data.LeaderUnit.key == key)
                        {
                            definition = data.LeaderUnit;
                            break;
                        }
                    }
                }
                _heroIcons[index].Set(definition);
                _heroIcons[index]._partySelectUI = this;
            }
            index++;
        }

        // Leader, start button and difficulty are refreshed after the icons because UpdateLeader
        // marks icons by slot index.
        UpdateLeader (); // 리더 정보를 변경시키려면 갱신 필요
        UpdateClassNumber ();
        UpdateDifficulty();    
    }

    /// <summary>
    /// Sets the selected mark on every filled slot of the pooled rows from current preset
    /// membership. Slots with no unit are skipped.
    /// </summary>
    public void RefreshItems()
    {
        foreach (PartySelectUIItem item in listPartySelectUIItems)
        {
            foreach(PartySelectUIUnitInfo unitinfo in item._infos)
            {
                if(unitinfo._unitDefinition != null)
                {
                    if(_preset.PartyIDList.Contains(unitinfo._unitDefinition.key))
                        unitinfo.IsSelected = true;
                    else
                        unitinfo.IsSelected = false;
                }
            }
        }
    }

    /// <summary>
    /// 파티에 변경이 된 경우 호출해준다. 해당 기능은 PartySelectUIUnitInfo대신 PartySelectUIUnitInfo에서 Select처리를 하기 때문에 인자가 defintion이다.
    /// </summary>
    public void OnUnselectedFromPartyPreset(string battleUnitDefinitionKey){
        // Only clears marks; it never sets one. It matches slots by GetDefinitionKeyName against
        // the given key.
        foreach (PartySelectUIItem item in listPartySelectUIItems)
        {
            foreach(PartySelectUIUnitInfo unitinfo in item._infos)
            {
                if(unitinfo._unitDefinition != null)
                {
                    if(unitinfo._unitDefinition.GetDefinitionKeyName() == battleUnitDefinitionKey)
                        unitinfo.IsSelected = false;
                }
            }
        }
    }

    /// <summary>
    /// A linear search that returns the first entry whose definition key matches, or null. Every
    /// entry must have a unit definition, since it is read without a null check.
    /// </summary>
    public PartySelectUIUnitInfo GetSelectedUIUnitInfoListById(string battleUnitDefinitionKey){
        foreach (PartySelectUIUnitInfo unitinfo in _infos)
        {
            if (unitinfo._unitDefinition.GetDefinitionKeyName() == battleUnitDefinitionKey)
                return unitinfo;
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the three slots in order of combat distance, nearest first. Each of the first three
    /// IDs is resolved locally, then from friend and recommended leaders. Unresolved IDs are
    /// dropped, and the list is refilled and padded to exactly three entries. For example, slots
    /// [C(3), A(1), ""] become [A, C, ""]. PartyIDList must already have at least three entries.
    /// </summary>
    public void UpdateAttackRange ()
    {
        List<BattleUnitDefinition> selected = new List<BattleUnitDefinition> ();
        for (int i=0; i<3; ++i) {
            if (string.IsNullOrEmpty (_preset.PartyIDList [i])) {
                continue;
            }
            BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition> (_preset.PartyIDList [i]);
            if (definition == null) {
                // 스테이지 입장시 혼자 조우할 수 있는 친구를 제외하고는 같이 출전 하기 때문에 친구 리스트에서 찾는다
                foreach(FriendData data in PlayerInfo.Shared.friendList)
                {
                    // 스테이지 입장시 혼자 조우할 수 있는 친구를 제외하고는 같이 출전 하기 때문에 친구 리스트에서 찾는다
                    if(data.LeaderUnit.key == _preset.PartyIDList [i])
                    {
                        definition = data.LeaderUnit;
                        break;
                    }
                }

                foreach(FriendData data in PlayerInfo.Shared.recommendIngamefriendList)
                {
                    // 스테이지 입장시 혼자 조우할 수 있는 친구를 제외하고는 같이 출전 하기 때문에 친구 리스트에서 찾는다
                    if(data.LeaderUnit.key == _preset.PartyIDList [i])
                    {
                        definition = data.LeaderUnit;
                        break;
                    }
                }
            }

            if (definition != null)
                selected.Add (definition);
        }

        // bubble sort
        for (int i=0; i<selected.Count; ++i) {
            for (int j=i+1; j<selected.Count; ++j) {
                // Compares slot i with every later slot and swaps whenever i is farther. Distances
                // 3, 1, 2 become 1, 3, 2 and then 1, 2, 3.
                if (selected [i].character.battleClass.combatDistance > selected [j].character.battleClass.combatDistance) {
                    // swap
                    KyUtil.SwapList (selected, i, j);
                }
            }
        }

        _preset.PartyIDList.Clear ();
        foreach (BattleUnitDefinition item in selected) {
            _preset.PartyIDList.Add (item.key);
        }
        if (_preset.PartyIDList.Count < 3) {
            int remain = 3 - _preset.PartyIDList.Count;
            for (int i=0; i<remain; ++i) {
                _preset.PartyIDList.Add (string.Empty);
            }
        }
        _preset.Apply ();
    }
    /// <summary>
    /// Marks the icon whose slot holds LeaderUnitID. If none does, the first slot with a local
    /// definition becomes leader through LeaderWithoutServer, which the comments below say is not
    /// sent to the server until the preset is saved.
    /// </summary>
    public void UpdateLeader ()
    {
        int index = 0;
        bool isFoundLeader = false;
        foreach (string key in _preset.PartyIDList) {
            if (key == _preset.LeaderUnitID) {
                _heroIcons [index].SetLeader ();
                isFoundLeader = true;
            } else
                _heroIcons [index].UnSetLeader ();

            index++;
        }

        // missing leader temrs
        if (!isFoundLeader) {
            for (int i=0; i<_preset.PartyIDList.Count; ++i) {
                // The search stops at the first empty slot, which relies on UpdateAttackRange
                // having packed the filled slots to the front.
                if (string.IsNullOrEmpty (_preset.PartyIDList [i]))
                    break;
                BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition> (_preset.PartyIDList [i]);
                if (definition != null) {
                    _preset.LeaderWithoutServer = _preset.PartyIDList [i];
                    _heroIcons [i].SetLeader ();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The start button replaces its locked version only when all three slots are filled; any other
    /// count shows the lock.
    /// </summary>
    public void UpdateClassNumber ()
    {
        int[] classArray = new int[4];
        int validUnitNumber = 0;

        foreach (string key in _preset.PartyIDList) {
            if (!string.IsNullOrEmpty(key))
                ++validUnitNumber;
        }

        if (validUnitNumber == 3)
        {
            _goLockStart.SetActive (false);
            _goBtnStart.SetActive (true);
        } 
        else
        {
            _goLockStart.SetActive (true);
            _goBtnStart.SetActive (false);
        }
    }
    /// <summary>
    /// Each difficulty sets its localized label and a font index: 0 for easy, 1 for normal, 2 for
    /// hard. With no stage definition the panel is left unchanged.
    /// </summary>
    public void UpdateDifficulty()
    {
        if (_stageDefinition == null)
            return;
        StageDifficultyType type = _stageDefinition.GetDifficulty ();

        switch (type) {
            case StageDifficultyType.EASY:
                _txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_STAGE_SELECT_EASY");
                _fontChangerDifficulty.Change (0);
                break;
            case StageDifficultyType.NORMAL:
                _txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_STAGE_SELECT_NORMAL");
                _fontChangerDifficulty.Change (1);
                break;
            case StageDifficultyType.HARD:
                _txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_STAGE_SELECT_HARD");
                _fontChangerDifficulty.Change (2);
                break;
        }

    }

    /// <summary>
    /// Becomes true after the first full SetContents_Recycle and stays true, gating category toggle
    /// events.
    /// </summary>
    bool isInitted = false;

    /// <summary>
    /// Rebuilds the row-height list and resets the scroll to the top. If recommended friends
    /// follow, the last own-unit row is the taller one that holds the separator. With 20 own units
    /// and 5 recommended, i = 0 and 9 add rows of 129, i = 18 sees 18 + 9 &gt;= 20 and adds 172
    /// then stops, and the 5 recommended add one more 129 row. With no pooled rows it returns
    /// before marking the list initialised.
    /// </summary>
    public void SetContents_Recycle()
    {
        if (this._recycleScrollContainer._itemObjectList_Count == 0)
            return;

        int i = 0;
        bool hasUpdateable = false;
        _recycleScrollContainer.ClearItemInfo ();
        foreach (BattleUnitDefinition unitDef in _unitList)
        {
            // 하나라도 true여도 좋으므로 이미 true가 나온 경우 체크 스킵
            if(!hasUpdateable)
                hasUpdateable = UserHelper.HasUpdateableSkill(unitDef) || UserHelper.HasUpdateableWeapon(unitDef);

            if (i % partyItemCount == 0)
            {
                if (_recommendFriendUnitList_Count > 0 && i + partyItemCount >= _unitList_Count)
                {
                    this._recycleScrollContainer.AddItemInfo(_yLengthPartySelectUIItem + _yLengthDescription + _yMargin * 2);
                    break;
                }
                else
                    this._recycleScrollContainer.AddItemInfo(_yLengthPartySelectUIItem + _yMargin);
            }

            ++i;
        }

        if (_recommendFriendUnitList_Count > 0)
        {
            i = 0;
            foreach (BattleUnitDefinition unitDef in _recommendFriendUnitList)
            {
                if (i % partyItemCount == 0)
                {
                    this._recycleScrollContainer.AddItemInfo(_yLengthPartySelectUIItem + _yMargin);
                }

                ++i;
            }
        }
        // Reset rebuilds positions from the new row list. The scroll area then takes the
        // container's total size as its content length and jumps to the top.
        this._recycleScrollContainer.Reset ();

        _scrollArea.ContentLength = _recycleScrollContainer._scrollSize;
        _scrollArea.scrollBar.Value = 0f;

        // The badge shows if any listed unit has an upgradable skill or weapon. With an empty list
        // it is hidden.
        sprUpdateBtnUnits.SetActive(hasUpdateable);

        isInitted = true;
    }
    /// <summary>
    /// Refills one pooled row for logical row r, starting at unit r * 9. Rows past the own units
    /// map to recommended friends, offset by the own-unit row count rounded up. With 20 own units,
    /// ceil(20 / 9) = 3, so row 3 begins at recommended index 27 - 27 = 0. Slots past the end of
    /// their list are hidden.
    /// </summary>
    void OnScrollItemUpdate(RecycleScrollItem item)
    {
        PartySelectUIItem comp = item.GetComponent<PartySelectUIItem>();

        comp.Index = item._info._index;
        comp._manager = this;

        int index = item._info._index * partyItemCount;
        bool isRecommend = false;
        if(index >= _unitList_Count)
        {
            isRecommend = true;
            index = index - ((_unitList_Count + partyItemCount - 1) / partyItemCount) * partyItemCount;
        }
        else if(index + partyItemCount >= _unitList_Count && _recommendFriendUnitList_Count > 0)
        {
            // The separator is parented to the row holding the last own units when recommended
            // friends follow, and sits at Y -129 below its contents. When that row object is
            // reused for another row, the separator is hidden again.
            if(_itemDescriptionSeparator != null)
            {
                _itemDescriptionSeparator.gameObject.SetActive(true);
                _itemDescriptionSeparator.parent = item.Tr;
                _itemDescriptionSeparator.SetLocalY(-129f);
            }
        }
        else if(_itemDescriptionSeparator != null && _itemDescriptionSeparator.parent == item.Tr)
        {
            _itemDescriptionSeparator.gameObject.SetActive(false);
        }

        foreach (PartySelectUIUnitInfo info in comp._infos)
        {
            if (index < (isRecommend ? _recommendFriendUnitList_Count : _unitList_Count))
            {
                BattleUnitDefinition def = isRecommend ? _recommendFriendUnitList[index] : _unitList[index];

                // Slot layers here put SECRET on the DUNGEON layer, while SetCategory initialises
                // SECRET rows with the SECRET layer.
                switch (this._type) {
                    case UIType.STAGE:
                    case UIType.PVP:
                    case UIType.PRACTICE:
                    case UIType.RPVP:
                        info.SetLayer (PartySelectUIUnitInfo.ELAYER_TYPE.PARTY);
                        break;
                    case UIType.DUNGEON:
                    case UIType.RAID:
                    case UIType.SECRET:
                        info.SetLayer (PartySelectUIUnitInfo.ELAYER_TYPE.DUNGEON);
                        break;
                    case UIType.SOUL:
                        info.SetLayer (PartySelectUIUnitInfo.ELAYER_TYPE.SOUL);
                        break;
                }

                info.gameObject.SetActive(true);
                info._manager = this;
                info.Set(def);
                info.SetForceInfo (_infoState);

                
                // Membership in the preset marks the slot selected. Here the mark is only turned
                // on; RefreshItems is what sets both states.
                if(_preset.PartyIDList.Contains(def.key))
                {
                    info.IsSelected = true;
                }
            }
            else
                info.gameObject.SetActive(false);

            ++index;
        }
    }
    private void OnScroll_Recycle()
    {
        OnScroll_Recycle(_scrollArea);
    }
    float _lastScrollValue = -1f;
    /// <summary>
    /// A repeated scroll value at either end (0 or 1) produces no movement for RefreshScroll, so
    /// the container is refreshed from the content's Y position instead. Any other value goes
    /// through the normalised path. The last value is stored for the next comparison.
    /// </summary>
    private void OnScroll_Recycle(tk2dUIScrollableArea s)
    {
        // 같은 스크롤바 값에서는 좀 강하게 갱신해준다
        if(_lastScrollValue == s.Value && (s.Value <= 0f || s.Value >= 1f))
            _recycleScrollContainer.Refresh(s.ContentTransform.localPosition.y);
        else
            _recycleScrollContainer.RefreshScroll(s.Value);

        _lastScrollValue = s.Value;
    }

    /// <summary>
    /// Returns every row object to the pool, where HandlePool_OnReleaseItem unparents and
    /// deactivates it, and empties the local list.
    /// </summary>
    void ReleasePoolItems()
    {
        foreach (PartySelectUIItem item in listPartySelectUIItems)
        {
            item.gameObject.ReleasePoolItem();
        }
        listPartySelectUIItems.Clear();
    }

    #region event method
    /// <summary>
    /// Re-initialises row layers for the mode, rebuilds the unit lists for the current category,
    /// sets the view position and height, caches the counts and sorts. The counts must be cached
    /// before SetSorting because its layout pass reads them.
    /// </summary>
    void SetCategory()
    {
        switch (_type)
        {
        case UIType.STAGE:
        case UIType.PVP:
        case UIType.PRACTICE:
        case UIType.RPVP:
            foreach (PartySelectUIItem item in listPartySelectUIItems) {
                item.Init (PartySelectUIUnitInfo.ELAYER_TYPE.PARTY);
            }
            break;
        case UIType.DUNGEON:
        case UIType.RAID:
            foreach (PartySelectUIItem item in listPartySelectUIItems) {
                item.Init (PartySelectUIUnitInfo.ELAYER_TYPE.DUNGEON);
            }
            break;
        case UIType.SECRET:
            foreach (PartySelectUIItem item in listPartySelectUIItems) {
                item.Init (PartySelectUIUnitInfo.ELAYER_TYPE.SECRET);
            }
            break;
        case UIType.SOUL:
            foreach (PartySelectUIItem item in listPartySelectUIItems) {
                item.Init (PartySelectUIUnitInfo.ELAYER_TYPE.SOUL);
            }
            break;
        }

        _unitList.Clear();
        _recommendFriendUnitList.Clear();

        if(_itemDescriptionSeparator != null)
            _itemDescriptionSeparator.gameObject.SetActive(false);

        switch(_currentCategoryType)
        {
        case CategoryType.ALL:
            foreach (BattleUnitDefinition item in PlayerInfo.Shared.ownUnits) {
                _unitList.Add (item);
            }
            break;
        case CategoryType.WA:
            foreach (BattleUnitDefinition item in PlayerInfo.Shared.ownUnits) {
                if (item.character.battleClass.unitClassType == UnitClassType.CLA_WARRIOR)
                    _unitList.Add (item);
            }
            break;
        case CategoryType.PA:
            foreach (BattleUnitDefinition item in PlayerInfo.Shared.ownUnits) {
                if (item.character.battleClass.unitClassType == UnitClassType.CLA_PALADIN)
                    _unitList.Add (item);
            }
            break;
        case CategoryType.AR:
            foreach (BattleUnitDefinition item in PlayerInfo.Shared.ownUnits) {
                if (item.character.battleClass.unitClassType == UnitClassType.CLA_ARCHER)
                    _unitList.Add (item);
            }
            break;
        case CategoryType.HU:
            foreach (BattleUnitDefinition item in PlayerInfo.Shared.ownUnits) {
                if (item.character.battleClass.unitClassType == UnitClassType.CLA_HUNTER)
                    _unitList.Add (item);
            }
            break;
        case CategoryType.WI:
            foreach (BattleUnitDefinition item in PlayerInfo.Shared.ownUnits) {
                if (item.character.battleClass.unitClassType == UnitClassType.CLA_WIZARD)
                    _unitList.Add (item);
            }
            break;
        case CategoryType.PR:
            foreach (BattleUnitDefinition item in PlayerInfo.Shared.ownUnits) {
                if (item.character.battleClass.unitClassType == UnitClassType.CLA_PRIEST)
                    _unitList.Add (item);
            }
            break;
        // Friend leaders appear only in STAGE mode, with recommended in-game friends in the second
        // list. Every other mode leaves the FRIEND category empty.
        case CategoryType.FRIEND:
            switch (_type)
            {
            case UIType.STAGE:
                foreach (FriendData item in PlayerInfo.Shared.friendList) {
                    _unitList.Add(item.LeaderUnit);
                }
                foreach (FriendData item in PlayerInfo.Shared.recommendIngamefriendList) {
                    _recommendFriendUnitList.Add(item.LeaderUnit);
                }
                
                if(_itemDescriptionSeparator != null)
                    _itemDescriptionSeparator.gameObject.SetActive(true);
                break;
            case UIType.DUNGEON:
            case UIType.SECRET:
                break;
            }
            
            break;
        }

        // 친추당하기는 보통 list와 position이 다름
        if(_currentCategoryType == CategoryType.FRIEND)
        {
            _recycleScrollContainer.transform.SetLocalY(-6f);
            _recycleScrollContainer._scrollViewSize = 231f;
            _scrollArea.VisibleAreaLength = 231f;
        }
        else
        {
            _recycleScrollContainer.transform.SetLocalY(12f);
            _recycleScrollContainer._scrollViewSize = 249f;
            _scrollArea.VisibleAreaLength = 249f;
        }

        _unitList_Count = _unitList.Count;
        _recommendFriendUnitList_Count = _recommendFriendUnitList.Count;
        SetSorting();
    }

    void OpenSortPanel()
    {
        _sortPanel.OnTogglePanel ();
    }
    void BtnSwitchOrder()
    {
        SetOrder (!_isAscendeingOrder);
    }

    /// <summary>
    /// Does nothing if the order is unchanged. Otherwise it swaps the button sprites for the mode's
    /// theme and reverses both lists in place instead of sorting again. PRACTICE and RPVP fall into
    /// the default yellow theme.
    /// </summary>
    void SetOrder(bool isAscendeingOrder)
    {
        if (_isAscendeingOrder == isAscendeingOrder)
            return;

        _isAscendeingOrder = isAscendeingOrder;
        switch(_type)
        {
        case UIType.STAGE:
        case UIType.PVP:
        default:
            if(_isAscendeingOrder)
            {
                _btnOrderU.SetSprite("ui_btn_label_A_yellow_orderU_unclick");
                _btnOrderD.SetSprite("ui_btn_label_A_yellow_orderU_click");
            }
            else
            {
                _btnOrderU.SetSprite("ui_btn_label_A_yellow_orderD_unclick");
                _btnOrderD.SetSprite("ui_btn_label_A_yellow_orderD_click");
            }
            break;

        case UIType.DUNGEON:
        case UIType.RAID:
            if(_isAscendeingOrder)
            {
                _btnOrderU.SetSprite("ui_btn_label_A_dungeon_01_orderU_unclick");
                _btnOrderD.SetSprite("ui_btn_label_A_dungeon_01_orderU_click");
            }
            else
            {
                _btnOrderU.SetSprite("ui_btn_label_A_dungeon_01_orderD_unclick");
                _btnOrderD.SetSprite("ui_btn_label_A_dungeon_01_orderD_click");
            }
            break;
            
        case UIType.SOUL:
            if(_isAscendeingOrder)
            {
                _btnOrderU.SetSprite("ui_btn_label_A_mint_orderU_unclick");
                _btnOrderD.SetSprite("ui_btn_label_A_mint_orderU_click");
            }
            else
            {
                _btnOrderU.SetSprite("ui_btn_label_A_mint_orderD_unclick");
                _btnOrderD.SetSprite("ui_btn_label_A_mint_orderD_click");
            }
            break;

        case UIType.SECRET:
            if(_isAscendeingOrder)
            {
                _btnOrderU.SetSprite("ui_btn_label_A_dungeon_02_orderU_unclick");
                _btnOrderD.SetSprite("ui_btn_label_A_dungeon_02_orderU_click");
            }
            else
            {
                _btnOrderU.SetSprite("ui_btn_label_A_dungeon_02_orderD_unclick");
                _btnOrderD.SetSprite("ui_btn_label_A_dungeon_02_orderD_click");
            }
            break;
        }

        _unitList.Reverse(0, _unitList.Count);
        _recommendFriendUnitList.Reverse(0, _recommendFriendUnitList.Count);
        SetContents_Recycle();
    }

    public void SetSorting(PartySortType.SortingType sortingType)
    {
        SetSorting();
    }
    /// <summary>
    /// Shows the sort label, prepares both lists, sorts them with PartySortType's comparison,
    /// reverses them for descending order, and rebuilds the layout. Switching category re-sorts
    /// through this method, so the order choice carries over.
    /// </summary>
    public void SetSorting()
    {
        _txtSort.text = TextLocaleDefinition.GetCurrentLocaleText(PartySortType.GetSortToText());

        PartySortType.SortingReady(_unitList);
        PartySortType.SortingReady(_recommendFriendUnitList);
        _unitList.Sort(PartySortType.SortUnitList);
        _recommendFriendUnitList.Sort(PartySortType.SortUnitList);

        if(!_isAscendeingOrder)
        {
            _unitList.Reverse(0, _unitList.Count);
            _recommendFriendUnitList.Reverse(0, _recommendFriendUnitList.Count);
        }

        SetContents_Recycle();
    }

    /// <summary>
    /// Steps SKILL, WEAPON, RING and back to SKILL, then pushes the new view to every pooled slot
    /// and the header label. The tooltip kind OpenTooltip shows follows this state.
    /// </summary>
    public void BtnSwitchInfo()
    {
        _infoState = _infoState + 1;
        if (_infoState == UnitInfoType.END)
            _infoState = UnitInfoType.SKILL;

        foreach (PartySelectUIItem item in listPartySelectUIItems) {
            foreach (PartySelectUIUnitInfo info in item._infos) {
                info.SetForceInfo(_infoState);
            }
        }
        SetInfoText();
    }

    void SetInfoText()
    {
        switch (_infoState) {
            case UnitInfoType.SKILL:
                _txtInfo.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_CHA_SKILL_LONG");
                break;
            case UnitInfoType.WEAPON:
                _txtInfo.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_CHA_WEAPON_LONG");
                break;
            case UnitInfoType.RING:
                _txtInfo.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_BUTTON_RING_LONG");
                break;
        }
    }

    void BtnExit()
    {
        Exit ();
    }

    /// <summary>
    /// Returns if no sister is selected, and acts only when the lobby is not mid-move. It closes
    /// every popup before opening the sister room, so this screen goes away too.
    /// </summary>
    void BtnSister()
    {
        if (PlayerInfo.Shared.SelectedSister == null) {
            // old friend list
            return;
        }

        // friend list in lobby
        if (LobbyUIManager.Shared.IsMove == false) {
            PopupUIManager.Shared.DeactiveAllPopup ();
            SisterRoomController sisterRoom = PopupUIManager.Shared.CreatePopup (PopupType.SisterRoom).GetComponent<SisterRoomController> ();
            sisterRoom.OnJoinMode (null);

            PlayerInfoBar.Shared.OnHeart ();
        }
    }

    /// <summary>
    /// Opens the party management popup with the current party marked, but only when the lobby is
    /// not moving.
    /// </summary>
    void BtnUnitinfo()
    {
        lobby = LobbyUIManager.Shared;
        if (lobby.IsMove == false) {
            PopupUIManager.Shared.DeactivePopup ();
            PartyManageUIManager pop = PopupUIManager.Shared.CreatePopup(PopupType.Party).GetComponent<PartyManageUIManager>();
            pop.MarkedUnitList = PlayerInfo.Shared.party;
            
            PlayerInfoBar.Shared.OnHeart();
        }
    }

    /// <summary>
    /// Opens the change-leader panel. Empty slots get no button. Slots holding units with no local
    /// definition get a button but no animated arrow, and their tween stays disabled. Only locally
    /// defined units animate and count. If none count, the panel closes at once. _tweenArrows is
    /// walked by index into PartyIDList, so it must not be longer than the three slots.
    /// </summary>
    void BtnLeader ()
    {
        _goChangeLeader.SetActive (true);

        int i = 0;
        int count = 0;
        foreach (TweenPosition tween in _tweenArrows) {
            if (string.IsNullOrEmpty (_preset.PartyIDList [i])) {
                _goSetLeaderBtns [i].SetActive (false);
                tween.enabled = false;
            } else {
                BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition> (_preset.PartyIDList [i]);
                if (definition == null)
                {
                    _goSetLeaderBtns [i].SetActive (true);

                    tween.gameObject.SetActive (false);
                    tween.enabled = false;
                }
                else
                {
                    _goSetLeaderBtns [i].SetActive (true);

                    tween.gameObject.SetActive (true);
                    tween.enabled = true;

                    tween.Reset ();
                    tween.PlayForward ();

                    ++count;
                }
            }

            ++i;
        }
        if (count == 0) {
            _goChangeLeader.SetActive (false);
        }
    }

    void BtnLeader_Confirm ()
    {
        _goChangeLeader.SetActive (false);
    }

    /// <summary>
    /// The disabled tween of an empty or non-local slot is what blocks it from becoming leader
    /// here.
    /// </summary>
    void BtnSetLeader00()
    {
        if (!_tweenArrows [0].enabled)
            return;
        _goChangeLeader.SetActive (false);

        // we do not send localLeader to DB.
        // when we request set_playerpreset, we update leader at that time.
        _preset.LeaderWithoutServer = _preset.PartyIDList [0];

        // 화면 미리보기 갱신
        // when apply and called Exit(), actual leader updating is occurred.
        UpdateLeader ();
    }
    void BtnSetLeader01()
    {
        if (!_tweenArrows [1].enabled)
            return;
        _goChangeLeader.SetActive (false);

        // we do not send localLeader to DB.
        // when we request set_playerpreset, we update leader at that time.
        _preset.LeaderWithoutServer = _preset.PartyIDList [1];

        // 화면 미리보기 갱신
        // when apply and called Exit(), actual leader updating is occurred.
        UpdateLeader ();
    }
    void BtnSetLeader02()
    {
        if (!_tweenArrows [2].enabled)
            return;
        _goChangeLeader.SetActive (false);

        // we do not send localLeader to DB.
        // when we request set_playerpreset, we update leader at that time.
        _preset.LeaderWithoutServer = _preset.PartyIDList [2];

        // 화면 미리보기 갱신
        // when apply and called Exit(), actual leader updating is occurred.
        UpdateLeader ();
    }

    /// <summary>
    /// Moves the lobby to the party state and plays the start sound. If a friend was picked, it
    /// first fetches that friend's mascot weapon and costume and applies them to party units the
    /// player does not own. The preset is saved afterwards through HandleResponse. If the fetch
    /// fails, the save is not made.
    /// </summary>
    public void BtnStart()
    {
        LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Party, null);

        AudioManager.Shared.Play ("SND_START_BUTTON");

        if(!string.IsNullOrEmpty(StageSelectUIManager.friendID)){
            Hashtable friendparam = new Hashtable();
            friendparam.Add("friendname", StageSelectUIManager.friendID);

            NetCommunicator.NewRequest("get_friend_mascotchar_info", friendparam, "get_friend_mascot_info", null,  delegate(NetCommunicator.Response response) {
                if (response.IsSucceed)
                {
                    // The same variable is reused for the costume table. Each part is applied only
                    // if the response contains it as a table.
                    Hashtable friendweapon = response.JsonHash["friend_mascotchar_weapon"] as Hashtable;
                    if(friendweapon != null)
                    {
                        OwnedWeaponDefinition weapondef = OwnedWeaponDefinition.ParseRemote(friendweapon);
                        foreach (BattleUnitDefinition _unit in PlayerInfo.Shared.party)
                        {
                            if(!PlayerInfo.Shared.ownUnits.Contains(_unit))
                            {
                                _unit.OwnWeapon = weapondef;
                                _unit.Weapon    = weapondef.weaponDefinition;
                            }
                        }
                    }
                    
                    friendweapon = response.JsonHash["friend_mascotchar_costume"] as Hashtable;
                    if(friendweapon != null)
                    {
                        OwnedCostumeDefinition costumedef = OwnedCostumeDefinition.ParseRemote(friendweapon);
                        foreach (BattleUnitDefinition _unit in PlayerInfo.Shared.party)
                        {
                            if(!PlayerInfo.Shared.ownUnits.Contains(_unit))
                            {
                                _unit.SetUnitCostume(costumedef);
                            }
                        }
                    }
                    HandleResponse();
                }
            }).Call(true);
        }else{
            HandleResponse();
        }
    }
    /// <summary>
    /// Saves the preset with the same number table as Exit. On success it adds party units of grade
    /// 4 or higher that are not NPCs to RemoteDataLoader's tip list once each and flags the party
    /// as changed. It then refreshes the lobby and raises OnStartBtn.
    /// </summary>
    void HandleResponse(){
        Hashtable param = NetHelper.PlayerIdParam;

        switch (this._type)
        {
        case UIType.STAGE:
        case UIType.PRACTICE:
            param.Add("num", 0);
            break;
        case UIType.PVP:
        case UIType.RPVP:
            param.Add("num", 1);
            break;
        case UIType.DUNGEON:
            param.Add("num", 2);
            break;
        case UIType.RAID:
            param.Add("num", 3);
            break;
        case UIType.SOUL:
            param.Add("num", 4);
            break;
        case UIType.SECRET:
            param.Add("num", 5);
            break;
        }
        param.Add("preset", _preset.GetJSONData());

        NetCommunicator.NewRequest("set_playerpreset", param, "SetPlayerPreset",
                                   null, delegate(NetCommunicator.Response res) {
            if (res.IsSucceed) {
                foreach(BattleUnitDefinition def in _preset.GetPartyList())
                {
                    if(!RemoteDataLoader.Shared.Tiplist.Contains(def) && def.character.grade >= 4 && def.character.Type != BattleUnitType.NPC)
                    {
                        RemoteDataLoader.Shared.Tiplist.Add(def);
                        RemoteDataLoader.Shared.IsPartyChanged = true;
                    }
                }

                if (LobbyPartyGroup.Shared != null)
                    LobbyPartyGroup.Shared.Refresh();

    			if(OnStartBtn != null)
    				OnStartBtn();

                    // RPVP keeps Shared set after starting; every other mode releases it.
                    if(this._type != UIType.RPVP)
                        _shared = null;
                }
        }).Call(true);
    }

    public void ResetDelegagte()
    {
        OnStartBtn = null;
    }

    void BtnSorting()
    {
        SetSorting ();
    }

    /// <summary>
    /// Ignored until the first layout pass has run. The button index is cast straight to
    /// CategoryType, so a reordered toggle group would select the wrong class.
    /// </summary>
    void BtnToggleCategory(tk2dUIToggleButtonGroup group)
    {
        if (isInitted == false)
        {
            return;
        }
        CategoryType categoryType = ((CategoryType)group.SelectedIndex);

        _currentCategoryType = categoryType;

        SetCategory ();
    }

    /// <summary>
    /// Scrolls to the row holding unit index and adds highlight finders to its slot. For example,
    /// index 20 targets row 2, slot 2. The scroll value is the row's offset over the content size.
    /// If that equals the current value no scroll event would fire, so the refresh is called
    /// directly. The row may not be visible, in which case only the scroll happens.
    /// </summary>
    void FindCharacterByIndex(int index)
    {
        float scrollValue = _recycleScrollContainer.GetIndexSize(index / partyItemCount) / _recycleScrollContainer.ContentSize;
        if (scrollValue == _scrollArea.Value)
            OnScroll_Recycle();
        else
            _scrollArea.scrollBar.Value = scrollValue;

        RecycleScrollItem scrollItem = _recycleScrollContainer.GetItemObjectInView(index / partyItemCount);
        if (scrollItem != null)
        {
            PartySelectUIItem item = scrollItem.GetComponent<PartySelectUIItem>();
            foreach (SimpleTargetFinder finder in item._infos[index % partyItemCount].GetComponents<SimpleTargetFinder>())
            {
                finder.Add();
            }
        }
    }

    /// <summary>
    /// Finds the first unit in the current filtered and sorted list with the character key. It
    /// returns false if the category has filtered that unit out.
    /// </summary>
    public bool FindCharacter(string characterKey)
    {
        int index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.characterKey == characterKey) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        return false;
    }
    /// <summary>
    /// Like FindCharacter, but skips units already in the party.
    /// </summary>
    public bool FindUnselectedCharacter(string characterKey)
    {
        int index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.characterKey == characterKey && !this._preset.PartyIDList.Contains(unitDef.key)) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        return false;
    }
    /// <summary>
    /// Targets the first unit in list order that is not in the party, and returns false when every
    /// listed unit is already in it.
    /// </summary>
    public bool FindUnselectedCharacter()
    {
        int index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (!this._preset.PartyIDList.Contains(unitDef.key)) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        return false;
    }

    /// <summary>
    /// Picks the first class present, in the order archer, hunter, priest, wizard, paladin,
    /// warrior. The first match in list order within that class is highlighted.
    /// </summary>
    public bool FindLongRangeSelectedItem()
    {
        int index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_ARCHER) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_HUNTER) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_PRIEST) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_WIZARD) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }

        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_PALADIN) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }

        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_WARRIOR) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }

        return false;
    }

    /// <summary>
    /// Same search as FindLongRangeSelectedItem with melee first: warrior, paladin, archer, priest,
    /// hunter, wizard.
    /// </summary>
    public bool FindMeleeSelectedItem()
    {
        int index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_WARRIOR) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_PALADIN) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_ARCHER) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_PRIEST) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_HUNTER) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }
        index = 0;
        foreach (BattleUnitDefinition unitDef in this._unitList) {
            if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_WIZARD) {
                FindCharacterByIndex (index);
                return true;
            }
            ++index;
        }

        return false;
    }

    /// <summary>
    /// Hides the sister portrait and its lock overlay when no sister is selected. Otherwise it
    /// finds the SisterSkillDefinition whose Id matches and draws its face texture on both. The
    /// lock overlay is optional and null-checked each time.
    /// </summary>
    void ReloadSisterInfo()
    {
        if (PlayerInfo.Shared.SelectedSister == null) {
            this._sprSister.gameObject.SetActive (false);

            if (this._sprSisterLock != null) {
                this._sprSisterLock.gameObject.SetActive(false);
            }
        } else {
            this._sprSister.gameObject.SetActive (true);
            if (this._sprSisterLock != null) {
                this._sprSisterLock.gameObject.SetActive(true);
            }

            bool found = false;
            foreach (SisterSkillDefinition item in LocalDatabase.Shared.GetDefinitions<SisterSkillDefinition>()) {
                if (item.Id == PlayerInfo.Shared.SelectedSister) {
                    this._sprSister.SetSprite (ResourceManager.Shared.AllFaceCollection, item.DspTexture);
                    if (this._sprSisterLock != null) {
                        this._sprSisterLock.SetSprite (ResourceManager.Shared.AllFaceCollection, item.DspTexture);
                    }
                    found = true;
                    break;
                }
            }

            // sister data delted
            if (!found) {
                // When the selected sister has no definition, the preset's sister is replaced with
                // another ID from PlayerSisterData.
                this._preset.SisterID = PlayerSisterData.GetAnyPlayerSisterID ();
                if (string.IsNullOrEmpty(this._preset.SisterID)) {
                    this._preset.Apply();
                    ReloadSisterInfo();
                }
            }
        }
    }
    #endregion

    #region info ui event
    /// <summary>
    /// Press-and-hold tooltip state. _hoveringTime stores when the press began, and a tooltip opens
    /// once the press lasts longer than _tooltipOnTime or a force touch arrives.
    /// </summary>
    bool _isClicked;
    bool _isHovering;
    bool _isTooltipOn;
    bool _isForce;
    float _hoveringTime;
    PartySelectUIUnitInfo _clickedUnitItem;
    const float _tooltipOnTime = 0.3f;

    public bool IsItemHovering
    {
        get
        {
            return this._isHovering;
        }
    }

    /// <summary>
    /// Counts only while a unit is pressed. The press then opens its tooltip on the next frame, and
    /// the tooltip stays open after release.
    /// </summary>
    public void forceTouched(string param)
    {
        if(this._isClicked)
            this._isForce = true;
    }

    /// <summary>
    /// Starts the hold timer for the pressed slot and clears any earlier hover state, so
    /// UpdateHovering can open the tooltip later.
    /// </summary>
    public void OnUnitClickDown(PartySelectUIUnitInfo unitItem)
    {
        this._isClicked = true;
        this._isHovering = false;
        this._hoveringTime = Time.time;

        this._clickedUnitItem = unitItem;
    }
    /// <summary>
    /// Ends the press but leaves the clicked item and any open tooltip alone; OnUnitClickRelease
    /// does the cleanup.
    /// </summary>
    public void OnUnitClickUp(PartySelectUIUnitInfo unitItem)
    {
        _isClicked = false;
        this._hoveringTime = Time.time;
    }

    /// <summary>
    /// Closes the tooltip unless it came from a force touch, then resets every press flag.
    /// </summary>
    public void OnUnitClickRelease(PartySelectUIUnitInfo unitItem)
    {
        if(this._isForce == false)
            CloseTooltip();

        this._isForce = false;
        this._isClicked = false;
        this._isHovering = false;
        this._clickedUnitItem = null;
    }

    /// <summary>
    /// Once a tooltip is open from a hold, dragging onto another slot switches the tooltip to that
    /// unit.
    /// </summary>
    public void OnUnitHover(PartySelectUIUnitInfo unitItem)
    {
        if(_isHovering && _clickedUnitItem != unitItem)
        {
            _clickedUnitItem = unitItem;
            OpenTooltip(unitItem);
        }
    }

    /// <summary>
    /// A new touch on the screen closes any open tooltip first. A press still waiting opens its
    /// tooltip after it has lasted over 0.3 seconds, or at once on force touch. A press at t = 10.0
    /// opens at the first frame after t = 10.3.
    /// </summary>
    void UpdateHovering()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
                CloseTooltip();
        }

        if(_isClicked && _clickedUnitItem != null && !_isHovering)
        {
            // 클릭 아이템이 있고 세팅이 안되었으면
            // 0.3(_tooltipOnTime)초이상 유지되었으면
            if((Time.time - _hoveringTime > _tooltipOnTime || this._isForce))
            {
                this._hoveringTime = 0;
                this._isHovering = true;
                OpenTooltip(_clickedUnitItem);
            }
        }
    }
    /// <summary>
    /// Hides whichever tooltips exist and lets the list scroll again.
    /// </summary>
    void CloseTooltip()
    {
        if(_iconDescription != null)
            _iconDescription.gameObject.SetActive(false);

        if(this._weaponDescription != null)
            this._weaponDescription.Activate(false);

        if( this._ringDescription != null )
            this._ringDescription.Activate(false);

        _scrollArea.OnPause = false;
    }

    /// <summary>
    /// Opens the tooltip for the current info view near the slot and pauses scrolling. SKILL uses
    /// the first hero-skill slot of the unit's default stats that resolves to a definition. With no
    /// such skill, or no unit, the tooltip closes instead.
    /// </summary>
    public void OpenTooltip(PartySelectUIUnitInfo unitItem)
    {
        if (unitItem == null || unitItem._unitDefinition == null) {
            CloseTooltip ();
            return;
        }

        if (this._infoState == UnitInfoType.SKILL) {
            CharacterStatDefinition statDef = LocalDatabase.Shared.GetDefinition<CharacterStatDefinition>(unitItem._unitDefinition.character.defaultStatId);
            if (statDef != null) {
                CharacterSkillDefinition skillDef = null;
                foreach (var skillSlot in statDef.skills) {
                    if (skillSlot.type == SkillInvokeType.AB_HERO_SKILL)
                    {
                        skillDef = CharacterSkillDefinition.Get(skillSlot.keyname);
                        if(skillDef != null)
                            break;
                    }
                }
                
                if(skillDef != null)
                {
                    if(_iconDescription == null)
                    {
                        _iconDescription = IconDescriptionMoving.New();
                        _iconDescription.transform.parent = transform;
                        _iconDescription.transform.Reset();
                        _iconDescription._minWidth = 540;
                    }
                    _iconDescription.gameObject.SetActive(true);
                    _iconDescription.transform.position = unitItem.GetTooltipPos();
                    
                    _iconDescription.SetTextID(skillDef.Name, skillDef.Description, skillDef.SubDescription);
                    _scrollArea.OnPause = true;
                    return;
                }
            }
        } 
        else if( this._infoState == UnitInfoType.WEAPON )
        {
            if( this._weaponDescription == null )
            {
                this._weaponDescription = WeaponDescription.New();
                this._weaponDescription.transform.parent = this.transform;
                this._weaponDescription.transform.Reset();
            }

            if( unitItem._unitDefinition.OwnWeapon != null ) 
            {
                this._weaponDescription.Set( unitItem._unitDefinition.OwnWeapon );
            }
            else
                this._weaponDescription.SetNonWeapon(true);

            this._weaponDescription.Activate(true);

            this._weaponDescription.transform.position = unitItem.GetTooltipPos();
            
            // The weapon panel's top shifts by 0.18 / 2 * 1000 = 90 units: down (-90) for slots at
            // or right of world X 0, and up (+90) for slots left of it.
            if (unitItem.transform.position.x >= 0)
                this._weaponDescription.SetTop(-0.18f / 2f * 1000);
            else
                this._weaponDescription.SetTop(0.18f / 2f * 1000);
            this._scrollArea.OnPause = true;

            return;
        }
        else if( this._infoState == UnitInfoType.RING )
        {
            if( this._ringDescription == null )
            {
                this._ringDescription = RingDescription.New();
                this._ringDescription.transform.parent = this.transform;
                this._ringDescription.transform.Reset();
            }
            
            if( unitItem._unitDefinition.OwnRing != null ) 
            {
                this._ringDescription.Set( unitItem._unitDefinition.OwnRing );
            }
            else
                this._ringDescription.SetNonRing(true);

            this._ringDescription.Activate(true);

            this._ringDescription.transform.position = unitItem.GetTooltipPos();
            
            // Same ±90 shift as the weapon panel.
            if (0 <= unitItem.transform.position.x)
                this._ringDescription.SetTop(-(0.18f / 2f) * 1000);
            else
                this._ringDescription.SetTop((0.18f / 2f) * 1000);
            this._scrollArea.OnPause = true;

            return;
        }

        this.CloseTooltip();
    }
    #region tutorial
    //STAGE_FOREST_5 & TUTO_WEAPON_1
    public VoidDelegate OnTutorialEnd { get; set; }    
    /// <summary>
    /// On STAGE_FOREST_5, once skill equipping is seen and before the leader tutorial has played,
    /// it returns if the list holds an unselected unit with character key CHA_WA_3_9. Otherwise
    /// input is blocked for half a second and the tutorial cutscene is forced. STAGE_FOREST_7
    /// forces the friend tutorial the same way and then re-applies the feature locks.
    /// </summary>
    public void CheckTutoWhenSetting()
    {
        if(_stageDefinition != null)
        {
            if( _stageDefinition.ID == "STAGE_FOREST_5" &&
                PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SKILL_EQUIP.ToString()) && 
                !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_LEON_SET.ToString()))
            {
                foreach ( BattleUnitDefinition unitdef in _unitList)
                {
                    if(!_preset.PartyIDList.Contains(unitdef.key) && unitdef.characterKey == "CHA_WA_3_9")
                        return;
                }

                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique(((int runcount) => 
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_LEON_SET.ToString(), OnTutorialEnd, true, false);
                }
                ), 0.5f);
            }

            if( _stageDefinition.ID == "STAGE_FOREST_7" &&
                PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_WEAPON_1.ToString()) &&
                !PlayerCutsceneData.ContainsOrCurrent(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRIEND.ToString()))
            {
                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique(((int runcount) => 
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_FRIEND.ToString(), OnTutorialEnd, true, false);
                    CheckTutoFeatureLock();
                }
                ), 0.5f);
            }
        }
    }
    
    /// <summary>
    /// Returns true only when it started the forest-5 leader tutorial for the given unit key. In
    /// that case input is blocked for half a second before the cutscene plays. It returns false for
    /// any other key, stage or tutorial state.
    /// </summary>
    public bool CheckTutoWhenPopUnit(string unitKey)
    {
        if(_stageDefinition != null)
        {
            if( _stageDefinition.ID == "STAGE_FOREST_5" &&
               PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SKILL_EQUIP.ToString()) && 
               !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_LEON_SET.ToString()))
            {
                if(unitKey != "CHA_WA_3_9")
                    return false;
                
                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique(((int runcount) => 
                                     {
                    tk2dUIManager.Instance.InputEnabled = true;
                    CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_LEON_SET.ToString(), OnTutorialEnd, true, false);
                }
                ), 0.5f);
                
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The sister lock shows until the sister-room tutorial is recorded. Until the friend tutorial
    /// is recorded, the helper button shows only while that cutscene is current; afterwards it
    /// keeps the state Set gave it.
    /// </summary>
    public void CheckTutoFeatureLock()
    {
        if(_goBtnSisterLock != null)
            _goBtnSisterLock.SetActive(!PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SISROOM.ToString()));

        if(!PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_FRIEND.ToString()))
        {
            _goBtnHelper.SetActive(Cutscene.Meta.Methods.CurrentCutSceneID == CutsceneData.ETUTO_IDS.TUTO_FRIEND.ToString());
        }
    }
    #endregion
    
    #endregion
    /// <summary>
    /// Ends force-touch tracking and releases Shared even if Exit was never called.
    /// </summary>
    void OnDestroy()
    {
        CQ.ForceToucher.endTracking();

        _shared = null;
    }

    /// <summary>
    /// Pool key and size for scroll rows. Three row objects are recycled, giving at most 27 slots
    /// on screen.
    /// </summary>
    public const string kPARTY_SELECT_UI_ITEM_KEY = "party.select.ui.item.pool";
    public const int kPARTY_SELECT_UI_ITEM_COUNT = 3;
    /// <summary>
    /// Row components grabbed in Init. They are used to re-layer, refresh and release the rows.
    /// </summary>
    List<PartySelectUIItem> listPartySelectUIItems = new List<PartySelectUIItem>();
    #region static methods
    /// <summary>
    /// Registers the row pool once per pool manager, loading the prefab from Resources and
    /// pre-creating three rows. Init depends on this having run first.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (pool_manager.ExistPoolContext(kPARTY_SELECT_UI_ITEM_KEY) == false)
        {
            GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(kPARTY_SELECT_UI_ITEM_KEY);
            context.ResourceKey = "UI/Party/PartySelectUIItem";
            context.UserTag = null;
            context.OnGrabItem += HandlePool_OnGrabItem;
            context.OnReleaseItem += HandlePool_OnReleaseItem;
            context.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c) {
                GameObject _part_ui = GameObject.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return _part_ui;
            };

            context.Pooling(kPARTY_SELECT_UI_ITEM_COUNT);
        }
    }

    /// <summary>
    /// Released rows are detached from the scroll container and hidden until grabbed again.
    /// </summary>
    private static void HandlePool_OnReleaseItem(GameObject go)
    {
        go.transform.parent = null;
        go.SetActive(false);
    }

    /// <summary>
    /// Grabbed rows are re-activated before Init hands them to the container.
    /// </summary>
    private static void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
    }
    #endregion
}

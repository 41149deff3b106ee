/*
 * Runs the party management popup: it lists the player's owned units in a recycled scroll grid of
 * six per row, filtered by class tab and sorted by the sort panel, and switches between default,
 * sell and leader modes. Init takes four pooled row containers from the pool that the static
 * Pooling method registers, hands them to the recycle scroll, and fills them through
 * OnScrollItemUpdate from the shared sorted list. Tab, sort and order changes all rebuild that
 * list and then call SetViews. In sell mode, items report toggles through AddHonorAmount and
 * SubHonorAmount, OnSellConfirm chooses a warning, Sell sends the request, and HandleResponse
 * removes the sold units and shows the honor reward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PartyManageUIManager : Popup
{
    /// <summary>
    /// Pool key shared by Pooling, which registers the row container prefab under it, and by Init,
    /// which grabs rows with it.
    /// </summary>
    public const string kPARTY_ITEM_POOL_KEY = "partyitem.pool";
    /// <summary>
    /// Number of row containers created by Pooling and grabbed by Init; the recycle scroll reuses
    /// only these rows however many units are listed.
    /// </summary>
    public const int kPARTY_ITEM_POOL_COUNT = 4;
    
    /// <summary>
    /// Static instance that Awake sets and OnDestroy clears, so other code reads null while no
    /// popup is alive.
    /// </summary>
    private static PartyManageUIManager _shared;

    [SerializeField] private tk2dUIToggleButtonGroup	_tabbar;
    [SerializeField] private tk2dUILayout				_prefab;
    [SerializeField] private tk2dUIScrollableArea		scrollableArea;
    [SerializeField] private RecycleScrollContainer		recycleScroll;
    [SerializeField] private tk2dTextMesh				txtOwnUnitCount;
    [SerializeField] private tk2dTextMesh 				txtSellAmount;
    /// <summary>
    /// Running honor total of the units ticked for sale; it is reset to 0 on Init and on entering
    /// sell mode.
    /// </summary>
    [SerializeField] private int						sumHonor;
    [SerializeField] private GameObject					_defaultModeLayer;
    [SerializeField] private GameObject					_sellModeLayer;
    [SerializeField] private GameObject					_leaderModeLayer;
    /// <summary>
    /// Set once the inventory extension slot is shown, so SetUnitCount knows an extra row may have
    /// been added for it.
    /// </summary>
    private bool _isOnInvenIncease = false;
    [SerializeField] private InvenExtension _invenExSmall;
    [SerializeField] private GameObject _invenExSmall_Lock;
    [SerializeField] private GameObject _sellLockLayer;
    [SerializeField] private GameObject _leaderLockLayer;
    [SerializeField] private GameObject _presetLockLayer;
    [SerializeField] private PartySortType _sortPanel;
    [SerializeField] private tk2dTextMesh _txtSort;

    [SerializeField] private tk2dSprite _btnOrderU;
    [SerializeField] private tk2dSprite _btnOrderD;
    private bool _isAscendeingOrder = true;
    
    /// <summary>
    /// Flag exposed through CheckParyMember; no method shown here reads it.
    /// </summary>
    private bool _checkParyMember = false;
		
	public bool CheckParyMember
	{
		get	{ return _checkParyMember; }
		set	{ _checkParyMember = value;}
	}

    
    static public PartyManageUIManager Shared
    {
        get { return _shared; }
        set { _shared = value; }
    }

    #region Unit Fruit Feed Mode
    public enum EPROCCESS_MODE
    {
        Default,
        Sell,
        Leader
    }

    private EPROCCESS_MODE _mode;
    /// <summary>
    /// The setter swaps the three mode layers and resets every pooled item; only Default clears the
    /// sell key list, while Sell only zeroes the honor total and untoggles items.
    /// </summary>
    public EPROCCESS_MODE Mode
    {
        get { return _mode; }
        private set
        {
            _mode = value;
            switch (_mode)
            {
                case EPROCCESS_MODE.Default:
                    _sellModeLayer.SetActive(false);
                    _leaderModeLayer.SetActive(false);
                    _defaultModeLayer.SetActive(true);

                    // Leaving sell mode drops every selected key, so a later sell starts from an
                    // empty selection.
                    _sellList.Clear();
                    foreach (PartyLayoutContainer container in _partyItemList)
                    {
                        foreach (PartyLayoutItem item in container._items)
                        {
                            item.sellToggle.IsOn = false;
                            item.IsSellMode = false;
                        }
                    }
                    break;
                case EPROCCESS_MODE.Sell:
                    _leaderModeLayer.SetActive(false);
                    _defaultModeLayer.SetActive(false);
                    _sellModeLayer.SetActive(true);

                    // The total is reset here but _sellList is not; it is emptied by the Default
                    // case or by a successful sale.
                    sumHonor = 0;
                    txtSellAmount.text = "0";

                    foreach (PartyLayoutContainer container in _partyItemList)
                    {
                        foreach (PartyLayoutItem item in container._items)
                        {
                            item.sellToggle.IsOn = false;
                            item.IsSellMode = true;
                        }
                    }
                    break;
                case EPROCCESS_MODE.Leader:
                    _sellModeLayer.SetActive(false);
                    _defaultModeLayer.SetActive(false);
                    _leaderModeLayer.SetActive(true);
                    break;
            }
        } 
    }

    #endregion

    #region Party Tab Types
    //Enum For Tab KeyCode Types
    public enum ETAB_TYPE
    {
        All = 0,
        Warrior,
        Paladin,
        Archer,
        Hunter,
        Wizard,
        Priest
    }
    #endregion

    /// <summary>
    /// Shows the inventory extension control only while the hero cap can still grow, and moves the
    /// unit count label left to 378 to make room; otherwise it sits at 417.
    /// </summary>
    void Awake()
    {
        PartyManageUIManager.Shared = this;
        EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Hero_Enter, EventAnalysisManager.EPARAM_TYPE.Hero);
        EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 7);
		if (PlayerInfo.Shared.HeroMaxCount < GlobalSettingData.Shared.MaxHeroLimit) {
			// SetUnitCount runs after an extension completes, so the label and extension slot
			// follow the new cap.
			_invenExSmall.OnCompleteExtension = SetUnitCount;
			_invenExSmall.gameObject.SetActive(true);
			txtOwnUnitCount.transform.SetLocalX(378f);
            _isOnInvenIncease = true;
		} else {
			_invenExSmall.gameObject.SetActive(false);
			txtOwnUnitCount.transform.SetLocalX(417f);	
		}
    }

    void OnDestroy()
    {
        _shared = null;
    }

    /// <summary>
    /// Order matters: the pooled rows must be added and the update callback set before
    /// SortAndSetViews builds the rows, and the focus unit is looked up only after the views exist.
    /// </summary>
    public override void Init()
    {
        // Going through the Mode setter resets any sell toggles left on the pooled items from an
        // earlier use.
        Mode = EPROCCESS_MODE.Default;
        _sortPanel.Init(PartySortType.SortingType.GRADE);
        _sortPanel.gameObject.SetActive(false);
        _tabbar.SelectedIndex = 0;
        AudioManager.Shared.Play("SND_MENU_PARTY");
        sumHonor = 0;
        txtSellAmount.text = "0";

        // Each grabbed pool object is both a recycle scroll item and a PartyLayoutContainer, which
        // holds six PartyLayoutItem slots.
        for ( int i = 0; i < kPARTY_ITEM_POOL_COUNT; ++i ) {
            RecycleScrollItem item = ResourceManager.Shared.GrabPoolObject(kPARTY_ITEM_POOL_KEY).GetComponent<RecycleScrollItem>();
            recycleScroll.AddItemObject( item );
            _partyItemList.Add( item.GetComponent<PartyLayoutContainer>() );
        }
        recycleScroll.onUpdateItem = this.OnScrollItemUpdate;
        
        UpdateNew();
        SortAndSetViews(_tabType);
        FindFocusUnit();
        CheckTutoFeatureLock();
        IsAfterPreset = false;
    }

    /// <summary>
    /// Plays the exit sound and pops this popup from the list without releasing the pooled rows,
    /// unlike tk2dEvent_Exit.
    /// </summary>
    public override void Exit()
    {
        AudioManager.Shared.Play("SND_CHA_EXIT");
        PopupUIManager.Shared.ListPop(this);
    }

	#region Layout
    private ETAB_TYPE _tabType;

    /// <summary>
    /// The pooled row containers owned by this popup; mode changes, marking and mascot refreshes
    /// loop over these rather than over all units.
    /// </summary>
    private List< PartyLayoutContainer > _partyItemList = new List<PartyLayoutContainer>();
    /// <summary>
    /// Units of the current tab in display order; slot N of the grid shows element N, so row r
    /// covers elements 6r to 6r+5.
    /// </summary>
    List<BattleUnitDefinition> _sortedUnitDefinitionList = new List< BattleUnitDefinition >();
    /// <summary>
    /// Units to highlight; it is null when nothing is marked, and both the row filler and
    /// UpdatePartyMemberMarked allow for that.
    /// </summary>
    List<BattleUnitDefinition> markedUnitList;
    private bool _isAfterPreset = false;

	public bool IsAfterPreset
	{
		get { return _isAfterPreset; }
		set	{ _isAfterPreset = value;}
	}
	
	public VoidDelegate OnSellRewardConfirm;
	
    /// <summary>
    /// Stores the tab before rebuilding because ListUp and SetViews read _tabType rather than a
    /// parameter.
    /// </summary>
    void SortAndSetViews( ETAB_TYPE type )
    {
        _tabType = type;
        ListUp();
        Sort();
    }

    #region List Up & Sorting
    void ListUp()
    {
        switch ( _tabType ) {
        case ETAB_TYPE.All:			ListUp_ToAll();						break;
        case ETAB_TYPE.Warrior:		ListUp_ToClass( UnitClassType.CLA_WARRIOR );	break;
        case ETAB_TYPE.Archer:		ListUp_ToClass( UnitClassType.CLA_ARCHER );		break;
        case ETAB_TYPE.Hunter:		ListUp_ToClass( UnitClassType.CLA_HUNTER );		break;
        case ETAB_TYPE.Priest:		ListUp_ToClass( UnitClassType.CLA_PRIEST );		break;
        case ETAB_TYPE.Wizard:		ListUp_ToClass( UnitClassType.CLA_WIZARD );		break;
        case ETAB_TYPE.Paladin:		ListUp_ToClass( UnitClassType.CLA_PALADIN );	break;
        }
    }

    /// <summary>
    /// Copies every owned unit, then SetUnitCount writes the owned/max label, which only the All
    /// tab shows.
    /// </summary>
    void ListUp_ToAll()
    {
        _sortedUnitDefinitionList.Clear();
        foreach ( BattleUnitDefinition def in PlayerInfo.Shared.ownUnits ) {
            _sortedUnitDefinitionList.Add(def);
        }
        SetUnitCount();
    }

    /// <summary>
    /// Keeps only units whose battle class matches, and labels the count with the class-specific
    /// text and no maximum.
    /// </summary>
    void ListUp_ToClass( UnitClassType type )
    {
        _sortedUnitDefinitionList.Clear();
        foreach ( BattleUnitDefinition def in PlayerInfo.Shared.ownUnits ) {
            if ( def.character.battleClass.unitClassType != type ) {
                continue;
            }
            _sortedUnitDefinitionList.Add(def);
        }

        switch ( type ) {
        case UnitClassType.CLA_WARRIOR:		txtOwnUnitCount.text = string.Format( "{0} {1}", TextLocaleDefinition.GetCurrentLocaleText( "TEXT_HAVE_WARRIORS" ), _sortedUnitDefinitionList.Count );	break;
        case UnitClassType.CLA_PALADIN:		txtOwnUnitCount.text = string.Format( "{0} {1}", TextLocaleDefinition.GetCurrentLocaleText( "TEXT_HAVE_PALADINS" ), _sortedUnitDefinitionList.Count );	break;
        case UnitClassType.CLA_ARCHER:		txtOwnUnitCount.text = string.Format( "{0} {1}", TextLocaleDefinition.GetCurrentLocaleText( "TEXT_HAVE_ARCHERS" ), _sortedUnitDefinitionList.Count );	break;
        case UnitClassType.CLA_HUNTER:		txtOwnUnitCount.text = string.Format( "{0} {1}", TextLocaleDefinition.GetCurrentLocaleText( "TEXT_HAVE_HUNTERS" ), _sortedUnitDefinitionList.Count );	break;
        case UnitClassType.CLA_WIZARD:		txtOwnUnitCount.text = string.Format( "{0} {1}", TextLocaleDefinition.GetCurrentLocaleText( "TEXT_HAVE_WIZARDS" ), _sortedUnitDefinitionList.Count );	break;
        case UnitClassType.CLA_PRIEST:		txtOwnUnitCount.text = string.Format( "{0} {1}", TextLocaleDefinition.GetCurrentLocaleText( "TEXT_HAVE_PRIESTS" ), _sortedUnitDefinitionList.Count );	break;
        }
    }

    #endregion

    #region View setting
    /// <summary>
    /// With no units the scroll area is hidden; otherwise one 135-high row entry is added per
    /// started group of six. For example, 13 units give entries at counts 0, 6 and 12, which makes
    /// 3 rows.
    /// </summary>
    void SetViews()
    {
        int unitSize = _sortedUnitDefinitionList.Count;
        if ( unitSize == 0 ) {
            scrollableArea.gameObject.SetActive( false );
        } else {
            scrollableArea.gameObject.SetActive( true );
            // Sell flags are cleared on every pooled item first, because OnScrollItemUpdate sets
            // them again only on slots that hold a unit.
            if ( Mode == EPROCCESS_MODE.Sell ) {
                foreach ( PartyLayoutContainer container in _partyItemList ) {
                    foreach ( PartyLayoutItem item in container._items ) {
                        item.IsSellMode = false;
                    }
                }
            }
            recycleScroll.ClearItemInfo();
            int dummyContainerCount = 0;
            foreach ( BattleUnitDefinition partyElem in _sortedUnitDefinitionList ) {
                if ( dummyContainerCount % 6 == 0 ) {
                    recycleScroll.AddItemInfo( 135 );
                }
                ++dummyContainerCount;
            }


            // The extension slot sits at index equal to the unit count, so it needs a new row only
            // when the count fills its last row: 12 units use 2 rows and slot 12 needs a third,
            // while 13 units leave room in row 3.
            if ( _tabType == ETAB_TYPE.All && PlayerInfo.Shared.HeroMaxCount < GlobalSettingData.Shared.MaxHeroLimit ) {
                txtOwnUnitCount.transform.SetLocalX(378f);
                _invenExSmall.gameObject.SetActive(true);
                _isOnInvenIncease = true;
                if (dummyContainerCount % 6 == 0)
                {
                    recycleScroll.AddItemInfo(135);
                }
            } else {
                txtOwnUnitCount.transform.SetLocalX(417f);
                _invenExSmall.gameObject.SetActive(false);
            }
            // After the rows are rebuilt the content length is copied from the recycle scroll and
            // the view jumps back to the top.
            recycleScroll.Reset();
            scrollableArea.ContentLength = recycleScroll._scrollSize;
            scrollableArea.scrollBar.Value = 0f;
        }
    }

    /// <summary>
    /// Fills one recycled row: a row whose info index is 2 shows units 12 to 17, and slots past the
    /// end are hidden, except the extension slot.
    /// </summary>
    void OnScrollItemUpdate(RecycleScrollItem item)
    {
        PartyLayoutContainer container = item.GetComponent<PartyLayoutContainer>();
        int index = item._info._index * 6;
        foreach ( PartyLayoutItem partyElem in container._items ) {
            if ( index < _sortedUnitDefinitionList.Count ) {
                partyElem.gameObject.SetActive(true);
                partyElem.Init( this, _sortedUnitDefinitionList[ index ] );
                if ( Mode == EPROCCESS_MODE.Sell ) {
                    // Sell toggles are restored from _sellList by key, so a selection survives its
                    // row being recycled while scrolling.
                    partyElem.sellToggle.IsOn = _sellList.Contains( partyElem.UnitDefinition.key );
                    partyElem.IsSellMode = true;
                }
                partyElem.Marked = false;
                if ( null != markedUnitList ) {
                    if ( markedUnitList.Contains( partyElem.UnitDefinition ) == true ) partyElem.Marked = true;
                }
            } else {
                // The extension slot appears only in default mode on the All tab, while the hero
                // cap can still grow, and only in the first slot after the last unit.
                if ( Mode == EPROCCESS_MODE.Default && PlayerInfo.Shared.HeroMaxCount < GlobalSettingData.Shared.MaxHeroLimit
                    && _tabType == ETAB_TYPE.All && index == _sortedUnitDefinitionList.Count ) {
					partyElem.gameObject.SetActive(true);
					partyElem.InitInvenExtension( this );
				} else {
                    partyElem.gameObject.SetActive(false);
                }
            }
            ++index;
        }
    }

    /// <summary>
    /// Assigning a list re-marks the visible pooled items at once, and later row updates apply the
    /// same check.
    /// </summary>
    public List<BattleUnitDefinition> MarkedUnitList { get { return markedUnitList; } set { markedUnitList = value; UpdatePartyMemberMarked(); } }
    private void UpdatePartyMemberMarked() {
        foreach ( PartyLayoutContainer container in _partyItemList ) {
            foreach ( PartyLayoutItem partyElem in container._items ) {
                partyElem.Marked = false;
                if ( null != markedUnitList ) {
                    if ( markedUnitList.Contains( partyElem.UnitDefinition ) == true ) partyElem.Marked = true;
                }
            }
        }
    }

	/// <summary>
	/// Once the cap reaches the limit the extension is hidden, and if an extra row was added for it
	/// (the count is a multiple of six) that last row entry is removed. The label always shows
	/// owned units against the current cap.
	/// </summary>
	public void SetUnitCount()
    {
        if ( PlayerInfo.Shared.HeroMaxCount >= GlobalSettingData.Shared.MaxHeroLimit ) {
            txtOwnUnitCount.transform.SetLocalX(417f);

			_invenExSmall.gameObject.SetActive(false);
            if ( _isOnInvenIncease && _sortedUnitDefinitionList.Count % 6 == 0 ) {
                recycleScroll.RemoveItemInfo( recycleScroll._itemInfoList.Count - 1 );
            }
        } else {
            txtOwnUnitCount.transform.SetLocalX(378f);

			_invenExSmall.gameObject.SetActive(true);
        }
		txtOwnUnitCount.text = string.Format( "{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText( "TEXT_HAVE_CHA" ), PlayerInfo.Shared.ownUnits.Count,PlayerInfo.Shared.HeroMaxCount);
    }
    #endregion
    #endregion

    /// <summary>
    /// Returning from a child popup resets to default mode, rebuilds the current tab, and restores
    /// the scroll position that OnDetailBtnClick saved.
    /// </summary>
    public override void OnReactive()
    {
        base.OnReactive();
        
        Mode = EPROCCESS_MODE.Default;
        SortAndSetViews( _tabType );
        FindFocusUnit();
        UpdateNew();
        DeactivePrevPopup();
        IsAfterPreset = false;
    }

    #region Events
    void OnToggleTabbar( tk2dUIToggleButtonGroup group )
    {
        ETAB_TYPE type = (ETAB_TYPE)group.SelectedIndex;
        SortAndSetViews( type );
    }

	/// <summary>
	/// Plays the exit sound, returns the row containers to the pool and pops this popup into the
	/// cache.
	/// </summary>
	public void tk2dEvent_Exit()
	{
        AudioManager.Shared.Play("SND_CHA_EXIT");

        //avoid a issue that pv hides when popup exits but pv is still using.
        foreach ( tk2dUILayoutItem layoutItem in scrollableArea.ContentLayoutContainer.layoutItems ) {
            // Each layout item's object goes back to the pool, and the list is then cleared so
            // that it no longer refers to objects the pool now owns.
            KyExtension.ReleasePoolItem( layoutItem.gameObj );
        }
        scrollableArea.ContentLayoutContainer.layoutItems.Clear();
        PopupUIManager.Shared.ListPopOnCache( this );
	}

    void OnSellMode()
    {
        Mode = EPROCCESS_MODE.Sell;
    }
    
    void OnSelectLeaderMode()
    {
        Mode = EPROCCESS_MODE.Leader;
    }

    public void OnDetailBtnClick(BattleUnitDefinition def)
    {
        // The popup gets the sorted list and the unit's place in it, so it can step through
        // neighbours, but only when there is more than one unit to step through.
        UnitInfo info = PopupUIManager.Shared.CreatePopup( PopupType.UnitInfo, false ).GetComponent<UnitInfo>();
        BattleUnitDefinition unitDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(def.key);
        if ( _sortedUnitDefinitionList.Count > 1 ) {
            info.SetInfo( unitDef, _sortedUnitDefinitionList, _sortedUnitDefinitionList.IndexOf( unitDef ) );
        } else {
            info.SetInfo( unitDef, null, -1 );
        }
        // Saved so FindFocusUnit can put the scroll back when this popup becomes active again.
        _lastScrollValue = scrollableArea.Value;
    }

    public void OnOpenPreset()
    {
        // When this screen was opened from the preset editor, the button closes it instead of
        // opening a second preset editor.
        if (IsAfterPreset)
        {
            Exit();
        }
        else
        {
            PresetEditorUI presetUI = PopupUIManager.Shared.CreatePopup(PopupType.PresetEditorUI, true).GetComponent<PresetEditorUI>();
            presetUI.IsAfterPartyManage = true;
        }
    }

	void BtnSwitchOrder()
	{
		SetOrder(!_isAscendeingOrder);
	}

	/// <summary>
	/// The list is already sorted, so switching order just reverses it in place and redraws; the
	/// early return stops a repeated request from reversing it twice.
	/// </summary>
	void SetOrder(bool isAscendeingOrder)
	{
		if ( _isAscendeingOrder == isAscendeingOrder ) {
			return;
		}
		_isAscendeingOrder = isAscendeingOrder;
		_btnOrderU.SetSprite( _isAscendeingOrder ? "ui_btn_label_A_yellow_orderU_unclick" : "ui_btn_label_A_yellow_orderD_unclick" );
		_btnOrderD.SetSprite( _isAscendeingOrder ? "ui_btn_label_A_yellow_orderU_click" : "ui_btn_label_A_yellow_orderD_click" );

		_sortedUnitDefinitionList.Reverse( 0, _sortedUnitDefinitionList.Count );

        SetViews();
	}
    
    public void SetSorting( PartySortType.SortingType sortingType )
    {
        Sort();
    }

    /// <summary>
    /// The list is sorted with PartySortType's comparison and reversed for descending order, which
    /// keeps later SetOrder reversals consistent.
    /// </summary>
    void Sort()
    {
        _txtSort.text = TextLocaleDefinition.GetCurrentLocaleText( PartySortType.GetSortToText() );
        PartySortType.SortingReady( _sortedUnitDefinitionList );
        _sortedUnitDefinitionList.Sort( PartySortType.SortUnitList );
        if ( !_isAscendeingOrder ) {
            _sortedUnitDefinitionList.Reverse();
        }
        SetViews();
    }

    void OnSortPanel()
    {
        _sortPanel.OnTogglePanel();
    }

    /// <summary>
    /// The checks are ranked: keeping fewer than 3 units blocks the sale, then a DESTINY rarity
    /// unit, a party member or a preset member each ask for confirmation, and only a selection with
    /// none of these sells at once.
    /// </summary>
    public void OnSellConfirm()
    {
        bool checkPartyMember = false;
        bool checkPresetMember = false;
        bool checkLegendMember = false;
        foreach (string key in _sellList)
        {
            BattleUnitDefinition sellUnit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(key);
            if (sellUnit.character.unitRarityType == UnitRarityType.DESTINY)
            {
                checkLegendMember = true;
            }

            if (PlayerInfo.Shared.CheckPartyMember(sellUnit.key))
            {
                checkPartyMember = true;
            }

            if (PlayerInfo.Shared.CheckPresetMember(sellUnit.key))
            {
                checkPresetMember = true;
            }
        }


        if (_sellList.Count == 0)
        {
            return;
        }

        // For example, with 5 owned units and 3 selected, 2 would remain, so a CONFIRM style popup
        // is shown and Sell is not passed to it.
        if ((PlayerInfo.Shared.ownUnits.Count - _sellList.Count) < 3)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE"),
                                           TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SELL_HERO_AT_LEAST_3")
                                           , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
                                           , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
                                           , SimpleMessageBoxPopup.Style.CONFIRM);
        }
        else if (checkLegendMember == true)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_LEGEND_TITLE"),
                                           TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_LEGEND")
                                           , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
                                           , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
                                           , SimpleMessageBoxPopup.Style.OK_CANCEL, Sell);
        }
        else if (checkPartyMember == true)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_INPARTY_TITLE"),
                                           TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_INPARTY")
                                           , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
                                           , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
                                           , SimpleMessageBoxPopup.Style.OK_CANCEL, Sell);
        }
        else if (checkPresetMember == true)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_INPARTY_TITLE"),
                                           TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_INPRESET")
                                           , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
                                           , TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
                                           , SimpleMessageBoxPopup.Style.OK_CANCEL, Sell);
        }
        else
        {
            Sell();
        }

    }

    /// <summary>
    /// Unit keys chosen for sale; AddHonorAmount and SubHonorAmount keep it free of duplicates.
    /// </summary>
    ArrayList _sellList = new ArrayList();
	List<BattleUnitDefinition> sellClone = new List<BattleUnitDefinition> ();
    /// <summary>
    /// Sends the selected keys to the server and copies each definition first, because
    /// HandleResponse removes the originals from LocalDatabase before the analytics and sell event
    /// use them.
    /// </summary>
    void Sell()
    {
        Hashtable json = NetHelper.PlayerIdParam;
        json.Add( "charids", _sellList );
		sellClone.Clear ();
		foreach (string key in this._sellList) {
			BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition> (key);
			BattleUnitDefinition sellDef = def.Clone();
			// The extra data is cloned separately so the copy keeps its level after the original
			// unit is removed.
			sellDef.PlayerUnitExData = (PlayerUnitExData)sellDef.PlayerUnitExData.Clone();
			sellClone.Add (sellDef);
		}
        NetCommunicator.NewRequest("sell_playerchar", json, "SellUnit", null, HandleResponse).Call ();
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.SELL_HERO, PlayerTrackingType.USER_ATTAINMENT);
    }

    /// <summary>
    /// Does nothing unless the request succeeded; otherwise it removes the units locally, rebuilds
    /// the grid, reports each sold unit and shows the honor reward.
    /// </summary>
    void HandleResponse(NetCommunicator.Response res)
    {
        if ( res.IsSucceed ) {
            GooglePlayManager.Shared.IncrementAchievement( "ACHIEVEMENT_ID_RECRUITER_01" );
            GooglePlayManager.Shared.IncrementAchievement( "ACHIEVEMENT_ID_RECRUITER_20" , _sellList.Count);
            GooglePlayManager.Shared.IncrementAchievement( "ACHIEVEMENT_ID_RECRUITER_40" , _sellList.Count);
            foreach ( string key in _sellList ) {
                BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>( key );
                // Units leave both the owned list and the local database, so any later lookup of
                // these keys must use sellClone.
                PlayerInfo.Shared.ownUnits.Remove( def );
                LocalDatabase.Shared.RemoveDefinition<BattleUnitDefinition>( key );
            }
            _sellList.Clear();
            
            float prevScrollValue = scrollableArea.Value;
            SortAndSetViews( _tabType );
            // The old scroll position is restored only when the rebuilt content is still longer
            // than the view; otherwise the reset to the top from SetViews stays.
            if ( scrollableArea.VisibleAreaLength < scrollableArea.ContentLength ) {
                scrollableArea.Value = prevScrollValue;
            }
                
            // Passing through sell mode resets the honor total and the toggles before OnSellCancel
            // returns to default.
            OnSellMode();
			foreach (BattleUnitDefinition sell in this.sellClone) {
				var character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(sell.character.keyname);
                EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Hero_Sell, EventAnalysisManager.EPARAM_TYPE.Hero, character.keyname, sell.PlayerUnitExData.level, character.grade);
                EventAnalysisManager.Inst.cgpCheck_heroSell(character.grade,EventAnalysisManager.Inst.unitClassToInt(character.battleClass.unitClassType));
			}
            if (res.JsonHash.ContainsKey("sell_playerchar"))
            {
                Hashtable jsonHash = res.JsonHash["sell_playerchar"] as Hashtable;
                if(jsonHash.ContainsKey("honor"))
                {
                    // The reward arrives as a float in the response and is truncated to an int.
                    int honor = (int)((float)jsonHash["honor"]);
                    string texName = EtcUtils.GetSingleRewardTextureName(EREWARD_TYPE.HONOR,honor);
                    // Sales of one to three units start the lobby sell event and delay the reward
                    // popup until that event raises OnUnitSellPopupEvent; larger sales show the
                    // popup at once.
                    if (sellClone.Count > 0 && sellClone.Count < 4) {
                        string[] sellUnitKeys = new string[sellClone.Count];
                        for (int i = 0; i < sellUnitKeys.Length; i++) {
                            sellUnitKeys[i] = sellClone[i].character.keyname;
                        }
                        LobbyUIManager.Shared.StartUnitSellEvent(sellUnitKeys);
                        LobbyUIManager.OnUnitSellPopupEvent = delegate() {
                            PopupUIManager.Shared.CreatePopup( PopupType.SingleReward, true ).GetComponent<SingleRewardPopup>()
                                .SetTitle( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_REWARD_HONOR_TITLE" ) )
                                .SetUpperLabel( string.Empty )
                                .SetDesc( string.Format(TextLocaleDefinition.GetCurrentLocaleText( "TEXT_REWARD_HONOR_DESC" )))
                                .SetImage( texName, Vector2.one )
                                .SetLowerLabel( honor, EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.HONOR) )
                            .SetOnExit(delegate {
                                LocalNewController.Shared.Refresh();
									
								// The confirm callback runs once and is then cleared, so a later
								// sale does not fire it again.
								if (OnSellRewardConfirm != null) {
									OnSellRewardConfirm();
									OnSellRewardConfirm = null;
								}
							});												
                        };
                    } else {
                        PopupUIManager.Shared.CreatePopup( PopupType.SingleReward, true ).GetComponent<SingleRewardPopup>()
                            .SetTitle( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_REWARD_HONOR_TITLE" ) )
                            .SetUpperLabel( string.Empty )
                            .SetDesc( string.Format(TextLocaleDefinition.GetCurrentLocaleText( "TEXT_REWARD_HONOR_DESC" )))
                            .SetImage( texName, Vector2.one )
                            .SetLowerLabel( honor, EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.HONOR) );
                    }
                }
                PlayerInfo.Shared.UpdateUnit();
            }

            UpdateNew();
            // 판매 후 초기화면으로 전환 2015.02.25
            OnSellCancel();
        }
    }
    
    void OnSellCancel()
    {
        Mode = EPROCCESS_MODE.Default;
    }

    /// <summary>
    /// The total changes on every call, while the key is removed only if it is present. The reward
    /// depends on the unit's level and character grade.
    /// </summary>
    public void SubHonorAmount(BattleUnitDefinition def)
    {
        sumHonor -= UnitSellCostData.GetReward(def.PlayerUnitExData.level, def.character.grade);
        txtSellAmount.text = sumHonor.ToString();

        if (_sellList.Contains(def.key))
        {
            _sellList.Remove(def.key);
        }
    }

    public void AddHonorAmount(BattleUnitDefinition def)
    {
        sumHonor += UnitSellCostData.GetReward(def.PlayerUnitExData.level, def.character.grade);
        txtSellAmount.text = sumHonor.ToString();

        if (!_sellList.Contains(def.key))
        {
            _sellList.Add(def.key);
        }
    }

    /// <summary>
    /// Does nothing when the unit is already the mascot; on success every pooled item is refreshed
    /// so the leader mark moves, and the screen returns to default mode.
    /// </summary>
    public void OnSelectMascot( PartyLayoutItem item )
    {
        if ( PlayerInfo.Shared.MascotUnitID == item.UnitDefinition.key )	return;

        var character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(item.UnitDefinition.characterKey);
        EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Hero_SetLeader, EventAnalysisManager.EPARAM_TYPE.Hero, character.keyname, item.UnitDefinition.PlayerUnitExData.level, character.grade);
        Hashtable json = NetHelper.PlayerIdParam;
        json.Add( "charid", item.UnitDefinition.key );

        NetCommunicator.NewRequest( "set_playermascotchar", json, "set_mascot", null, res => {
            if ( res.IsSucceed ) {
                foreach ( PartyLayoutContainer container in _partyItemList ) {
                    foreach ( PartyLayoutItem partyElem in container._items ) {
                        partyElem.Refresh();
                    }
                }
                if ( PlayerInfoBar.Shared != null ) {
                    PlayerInfoBar.Shared.SetLeader();
                }
                OnSelectedMascotCancel();
            }
        }).Call();
    }
    
    void OnSelectedMascotCancel()
    {
        Mode = EPROCCESS_MODE.Default;
    }

    /// <summary>
    /// Scrolls to the row of the first unit with this character key (index 14 is row 2, offset 270)
    /// and then stops at the first pooled item that reports the match.
    /// </summary>
    public void FindTutorialCharacter( string characterKey )
    {
        int index = 0;
        foreach ( BattleUnitDefinition def in _sortedUnitDefinitionList ) {
            if ( def.characterKey == characterKey ) {
                scrollableArea.scrollBar.Value = ( ( index / 6 ) * 135 ) / recycleScroll.ContentSize;
                var findFlag = false;
                foreach ( PartyLayoutContainer container in _partyItemList ) {
                    foreach ( PartyLayoutItem partyElem in container._items ) {
                        if (partyElem.FindTutorialCharacter(characterKey)) {
                            findFlag = true;
                            break;
                        }
                    }
                    
                    if (findFlag) break;
                }
                break;
            }
            ++index;
        }
    }
    
    /// <summary>
    /// Same scroll and search as FindTutorialCharacter, but it matches one unit key instead of a
    /// character key.
    /// </summary>
    public void FindTutorialUnit( string unitKey )
    {
        int index = 0;
        foreach ( BattleUnitDefinition def in _sortedUnitDefinitionList ) {
            if ( def.key == unitKey ) {
                scrollableArea.scrollBar.Value = ( ( index / 6 ) * 135 ) / recycleScroll.ContentSize;
                var findFlag = false;
                foreach ( PartyLayoutContainer container in _partyItemList ) {
                    foreach ( PartyLayoutItem partyElem in container._items ) {
                        if ( partyElem.FindTutorialBattleUnit( unitKey ) ) {
                            findFlag = true;
                            break;
                        }
                    }
                    
                    if (findFlag) break;
                }
                break;
            }
            ++index;
        }
    }
    
    /// <summary>
    /// Picks the first unit at or above both the unlock grade and the unlock level, scrolls to its
    /// row, and lets the items mark it; the result is false on every path.
    /// </summary>
    public bool FindTutorialUnit_ForFruit()
    {
        int index = 0;
        foreach ( BattleUnitDefinition def in _sortedUnitDefinitionList ) {
            if (def.character.grade >= GlobalSettingData.Shared.AddStatUnlockGrade
			    && def.PlayerUnitExData.level >= GlobalSettingData.Shared.AddStatUnlockLevel) {
                scrollableArea.scrollBar.Value = ( ( index / 6 ) * 135 ) / recycleScroll.ContentSize;
                var findFlag = false;
                foreach ( PartyLayoutContainer container in _partyItemList ) {
                    foreach ( PartyLayoutItem partyElem in container._items ) {
                        if ( partyElem.FindTutorialFruitUnit() ) {
                            findFlag = true;
                            break;
                        }
                    }
                    
                    if (findFlag) break;
                }
                break;
            }
            ++index;
        }
        return false;
    }
    #endregion
    #region New Question Mark

    [SerializeField] PartyNewChecker[] _newTabs;

    /// <summary>
    /// Refreshes the new-unit marks on every tab checker.
    /// </summary>
    public void UpdateNew()
    {
        foreach ( PartyNewChecker newTab in _newTabs ) {
            newTab.CheckNew();
        }
    }
    #endregion


    /// <summary>
    /// The leader layer stays locked until the friend tutorial has been recorded; the sell lock is
    /// always hidden here.
    /// </summary>
    public void CheckTutoFeatureLock()
    {
        _leaderLockLayer.SetActive( !PlayerCutsceneData.Contains( CutsceneData.ETUTO_IDS.TUTO_FRIEND.ToString() ) );
        _sellLockLayer.SetActive( false );
    }
    
    #region Scroll position
    /// <summary>
    /// Unit key to scroll to on the next FindFocusUnit; it is cleared after each attempt, so the
    /// request applies only once.
    /// </summary>
    private string _scrollFocusUnitKey;
    private float _lastScrollValue;

    public void SetScrollUnit( string unitKey ) {
        _scrollFocusUnitKey = unitKey;
    }

    /// <summary>
    /// First restores the saved scroll and checks whether a pooled row showing the unit already
    /// lies within the view, that is with y at or below 0 and above visibleMinY; if not, it
    /// computes the row's offset.
    /// </summary>
    void FindFocusUnit()
    {
        if ( string.IsNullOrEmpty( _scrollFocusUnitKey ) ) {
            return;
        }
        
        // 보이는 만큼 자동 감지 
        float visibleMinY = -recycleScroll._scrollViewSize + 135f;
        // The saved value is applied before the row positions are read, so the visibility test
        // sees the restored layout.
        scrollableArea.scrollBar.Value = _lastScrollValue;
        foreach ( PartyLayoutContainer container in _partyItemList ) {
            foreach ( PartyLayoutItem partyElem in container._items ) {
                if ( null != partyElem.UnitDefinition && partyElem.UnitDefinition.key == _scrollFocusUnitKey ) {
                    if ( visibleMinY < container.transform.localPosition.y ) {
                        if ( container.transform.localPosition.y <= 0 ) {
                            _lastScrollValue = 0f;
                            SetScrollUnit( string.Empty );
                            return;
                        }
                    }
                }
            }
        }

        // 감지가 안됐으면 Position을 강제로 재조정
        int index = 0;
        foreach ( BattleUnitDefinition def in _sortedUnitDefinitionList ) {
            if ( def.key == _scrollFocusUnitKey ) {
                int rowIndex = index / 6;   // 6단이라서 6으로 나눔 
                // For example, unit index 8 gives row 1, so the offset is 135 divided by the
                // content size.
                scrollableArea.scrollBar.Value = ( rowIndex * 135 ) / recycleScroll.ContentSize;
                break;
            }
            ++index;
        }
        
        _lastScrollValue = 0f;
        SetScrollUnit( string.Empty );
    }
    #endregion	// Scroll position

    #region POOLING
    /// <summary>
    /// Registers the row container pool only once, loading the prefab from Resources and creating
    /// the four rows up front.
    /// </summary>
    public static void Pooling( GameObjectPoolManager pool_manager )
    {
        if ( pool_manager.ExistPoolContext( PartyManageUIManager.kPARTY_ITEM_POOL_KEY ) ) {	// already pooled
			return;
		}

        GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext( PartyManageUIManager.kPARTY_ITEM_POOL_KEY, null, null );
        context.ResourceKey = "UI/Party/PartyLayoutContainer";
        context.UserTag = null;
        context.OnGrabItem += HandlePool_OnGrabItem;
        context.OnReleaseItem += HandlePool_OnReleaseItem;
        context.InstantiateFunc = (_c) => {
            GameObject newObject = Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
            return newObject;
        };
        context.Pooling( PartyManageUIManager.kPARTY_ITEM_POOL_COUNT );
    }
    
    /// <summary>
    /// Detaching before hiding keeps a released row from staying under the popup's layout once the
    /// popup is destroyed or cached.
    /// </summary>
    static void HandlePool_OnReleaseItem( GameObject go )
    {
        go.transform.parent = null;
        go.SetActive( false );
    }
    
    static void HandlePool_OnGrabItem( GameObject go )
    {
        go.SetActive(true);
    }
    #endregion	// POOLING
}

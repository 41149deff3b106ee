/*
 * Shows a visited friend's owned units as a grid of pooled layout items inside a scrollable area,
 * filtered by a class tab and ordered through the sort panel. A tab change runs ListUp to rebuild
 * the definition list from VisitFriendInfo, then Sort and SetViews, which reuse or grab pooled
 * views, place them six per row and size the scroll content. Awake has to run before any listing,
 * because it registers the pool and measures the prefab cell size that all grid math uses. The
 * sorted list and the order flag are shared state that the tab, sort and order handlers all
 * rewrite, and Exit hands every view back to the pool before popping the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendPartyUIManager : Popup {
	public enum EMAIN_SORT_TYPE { Grade, Level, Max }
	public enum ESUB_SORT_TYPE { Descending, Ascending, Max }
	public enum ETAB_TYPE { All, Warrior, Paladin, Archer, Hunter, Wizard, Priest }

    /// <summary>
    /// Cells per row: grid index i maps to column i % 6 and row i / 6 wherever positions or content
    /// length are computed.
    /// </summary>
    const int	kX_AXIS_MAX_UNIT = 6;
	const float _kX_MARGIN = 3f;
	const float _kY_MARGIN = 3f;
	public const string kPARTY_ITEM_POOL_KEY = "friend.partyitem.pool";
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null whenever no instance is alive.
	/// </summary>
	static FriendPartyUIManager _shared;
	public static FriendPartyUIManager Shared {
		get { return _shared; }
		set { _shared = value; }
	}
	
	[SerializeField] tk2dUIToggleButtonGroup	_tabbar;
    [SerializeField] tk2dUILayout  _prefab;
    [SerializeField] tk2dUIScrollableArea scrollableArea;
    [SerializeField] tk2dTextMesh           txtOwnUnitCount;
    
    [SerializeField] PartySortType	        _sortPanel;        
    [SerializeField] tk2dTextMesh			_txtSort;
	[SerializeField] tk2dSprite				_btnOrderU;
    [SerializeField] tk2dSprite             _btnOrderD;
    
    ETAB_TYPE							    _tabType;
	/// <summary>
	/// True keeps the comparer's natural order; false means the list is reversed after each sort.
	/// </summary>
	bool									_isAscendeingOrder = true;
	/// <summary>
	/// Cell width and height, measured from the prefab layout bounds in Awake; both stay zero until
	/// then, which would put every view at the origin.
	/// </summary>
	float									_xSize;
	float									_ySize;
	
	/// <summary>
	/// Kept in display order, so after SetViews the view at slot i shows the definition at slot i
	/// of the sorted list.
	/// </summary>
	List<FriendPartyLayoutItem>             _unitViews = new List<FriendPartyLayoutItem>();
	List<BattleUnitDefinition>              _sortedUnitDefinitionList = new List<BattleUnitDefinition>();
	
	void Awake(){
		Pooling (ResourceManager.Shared.defaultPoolManager);

		Shared = this;
		scrollableArea.scrollBar.scrollBarLength = scrollableArea.VisibleAreaLength;
		// The difference between the max and min layout bounds gives one cell's size; y is the row
		// height and x is the column width.
		_ySize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).y;
		_xSize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).x;
	}
	
	public override void Init(){
		// Starts every opening with the sort panel on grade and hidden, and tab index 0 is All
		// because OnToggleTabbar casts the tab index straight to ETAB_TYPE.
		_sortPanel.Init(PartySortType.SortingType.GRADE);
		_sortPanel.gameObject.SetActive(false);
		_tabbar.SelectedIndex = 0;
		AudioManager.Shared.Play("SND_MENU_PARTY");
	}
	
    public override void Exit()
    {
        AudioManager.Shared.Play("SND_CHA_EXIT");

		string[] keys = new string[_sortedUnitDefinitionList.Count];
		int count = 0;
		foreach( var def in _sortedUnitDefinitionList ) {
			keys[count++] = def.key;
		}

		// Both the layout container items and the tracked views go back to the pool, and the lists
		// are cleared so the next opening starts with no views.
		foreach (var item in scrollableArea.ContentLayoutContainer.layoutItems) {
			item.gameObj.ReleasePoolItem();
		}
		scrollableArea.ContentLayoutContainer.layoutItems.Clear();
		foreach (var view in _unitViews) {
			view.gameObject.ReleasePoolItem();
		}
		_unitViews.Clear();
		PopupUIManager.Shared.ListPop(this);
    }
	
#region LIST
	void SortAndSetViews(ETAB_TYPE type){
		_tabType = type;
		ListUp();
		Sort();
		SetViews();
	}
	
	void SetViews(){
		int	listCount	= _sortedUnitDefinitionList.Count;
		
		// An empty list hides the whole scroll area instead of showing an empty grid.
		if ( listCount == 0 ) {
			scrollableArea.gameObject.SetActive(false);
			
		} else {
			scrollableArea.gameObject.SetActive(true);
			
			for ( int i = 0; i < listCount; i++ ){
				FriendPartyLayoutItem view;
                // Reuses the view already in slot i by taking it out and inserting it back after
                // Init, so each slot still holds one view; past the current count, a new view is
                // grabbed from the pool.
                if (_unitViews.Count <= i)
                {
					view = ResourceManager.Shared.GrabPoolObject(kPARTY_ITEM_POOL_KEY).GetComponent<FriendPartyLayoutItem>();
                }
				else
				{
					view = _unitViews[i];
					_unitViews.Remove(view);
				}
				
				view.Init (this, _sortedUnitDefinitionList[i] );
				view.transform.parent = scrollableArea.contentContainer.transform;
				view.transform.localPosition = GetLocalPosition(i);
				_unitViews.Insert (i, view );
			}
			
			// Walks backwards so RemoveAt does not shift entries that are still to be visited,
			// releasing views left over from a longer previous list.
			for( int i = _unitViews.Count - 1; i >= listCount; i-- ) {
				_unitViews[i].gameObject.ReleasePoolItem();
				_unitViews.RemoveAt(i);
			}
			
			// Full rows come from integer division, and any remainder adds one partial row; 13
			// views give 13 / 6 = 2 rows plus 1 for 13 % 6 = 1, so length is 3 * (height + 3).
			scrollableArea.ContentLength = _unitViews.Count / kX_AXIS_MAX_UNIT * (_ySize+ _kY_MARGIN );
			if ( _unitViews.Count % kX_AXIS_MAX_UNIT > 0 )
				scrollableArea.ContentLength += _ySize+ _kY_MARGIN;
			scrollableArea.scrollBar.Value = 0;
		}
    }
	
	void RepositionViews(){
		int viewsCount = _unitViews.Count;
		int listcount	= _sortedUnitDefinitionList.Count;
		
		for ( int i = 0; i < viewsCount; i++ ){
			// Matches views to list entries by key, so a view whose key is not in the list keeps
			// its old position.
			for ( int j = 0; j < listcount; j++ ) {			
				if ( _sortedUnitDefinitionList[j].key == _unitViews[i].UnitDefinition.key ) {
					_unitViews[i].transform.localPosition = GetLocalPosition(j);
				}
			}
		}

		scrollableArea.scrollBar.Value = 0;
	}
	
	Vector3 GetNextLocalPosition(){
		// Position where a view appended after the current ones would go; with 7 views it is
		// column 1, row 1.
		float x = ((_unitViews.Count % kX_AXIS_MAX_UNIT) * (_xSize+ _kX_MARGIN ));
		float y = ((_unitViews.Count / kX_AXIS_MAX_UNIT) * (_ySize+ _kY_MARGIN ));
		return new Vector3(x, -y, 0);
	}

	Vector3 GetLocalPosition(int index){
		// Index 8 gives column 2, row 1, so (2 * (width + 3), -(height + 3), 0); y is negated so
		// rows grow downward.
		float x = ((index % kX_AXIS_MAX_UNIT) * (_xSize+ _kX_MARGIN ));
		float y = ((index / kX_AXIS_MAX_UNIT) * (_ySize+ _kY_MARGIN ));
		return new Vector3(x, -y, 0);
	}
	
    /// <summary>
    /// Uses the current view count, so when called from ListUp_ToAll it measures the views from
    /// before the rebuild, and SetViews later overwrites the length.
    /// </summary>
    public void SetUnitCount()
    {
        if (PlayerInfo.Shared.HeroMaxCount >= GlobalSettingData.Shared.MaxHeroLimit)
        {
            scrollableArea.ContentLength = _unitViews.Count / kX_AXIS_MAX_UNIT * (_ySize + _kY_MARGIN);

            if (_unitViews.Count % kX_AXIS_MAX_UNIT > 0)
                scrollableArea.ContentLength += _ySize + _kY_MARGIN;
        }
        else
        {
            scrollableArea.ContentLength = _unitViews.Count / kX_AXIS_MAX_UNIT * (_ySize + _kY_MARGIN);

            if (_unitViews.Count % kX_AXIS_MAX_UNIT > 0)
                scrollableArea.ContentLength += _ySize + _kY_MARGIN;
        }

        // Reports the friend's total owned units, not the filtered count.
        txtOwnUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_CHA"), VisitFriendInfo.Shared.ownUnits.Count);
    }

	void ListUp(){
		switch(_tabType) {
		case ETAB_TYPE.All:
			ListUp_ToAll();
			break;
			
		case ETAB_TYPE.Warrior:
			ListUp_ToClass(UnitClassType.CLA_WARRIOR);
			break;
			
		case ETAB_TYPE.Archer:
			ListUp_ToClass(UnitClassType.CLA_ARCHER);
			break;
			
		case ETAB_TYPE.Hunter:
			ListUp_ToClass(UnitClassType.CLA_HUNTER);
			break;
			
		case ETAB_TYPE.Priest:
			ListUp_ToClass(UnitClassType.CLA_PRIEST);
			break;
			
		case ETAB_TYPE.Wizard:
			ListUp_ToClass(UnitClassType.CLA_WIZARD);
			break;
			
		case ETAB_TYPE.Paladin:
			ListUp_ToClass(UnitClassType.CLA_PALADIN);
			break;
		}
	}
	
	void ListUp_ToAll(){
		_sortedUnitDefinitionList.Clear();
        // Copies the owned list so that sorting and reversing leave VisitFriendInfo's list in its
        // own order.
        _sortedUnitDefinitionList = new List<BattleUnitDefinition>(VisitFriendInfo.Shared.ownUnits);
        SetUnitCount();
	}
	
	void ListUp_ToClass(UnitClassType type){
		_sortedUnitDefinitionList.Clear();
        foreach (BattleUnitDefinition def in VisitFriendInfo.Shared.ownUnits)
        {
            // Keeps only units whose character's battle class matches the tab.
            if (def.character.battleClass.unitClassType == type)
                _sortedUnitDefinitionList.Add(def);
        }

		// Each class tab gets its own label text, showing the filtered count.
		switch(type){
		case UnitClassType.CLA_WARRIOR: txtOwnUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_WARRIORS"), _sortedUnitDefinitionList.Count); break;
		case UnitClassType.CLA_PALADIN: txtOwnUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_PALADINS"), _sortedUnitDefinitionList.Count); break;
		case UnitClassType.CLA_ARCHER: txtOwnUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_ARCHERS"), _sortedUnitDefinitionList.Count); break;
		case UnitClassType.CLA_HUNTER: txtOwnUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_HUNTERS"), _sortedUnitDefinitionList.Count); break;
		case UnitClassType.CLA_WIZARD: txtOwnUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_WIZARDS"), _sortedUnitDefinitionList.Count); break;
		case UnitClassType.CLA_PRIEST: txtOwnUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_PRIESTS"), _sortedUnitDefinitionList.Count); break;
		}
	}
#endregion
	
#region INPUT
	void OnToggleTabbar( tk2dUIToggleButtonGroup group ) {
		// Relies on the tab order in the group matching the ETAB_TYPE order.
		ETAB_TYPE type = (ETAB_TYPE)(group.SelectedIndex);
		SortAndSetViews(type);
	}
		
	public void tk2dEvent_Exit(){
        AudioManager.Shared.Play("SND_CHA_EXIT");
		Exit();
	}

    public void OnDetailBtnClick(BattleUnitDefinition def)
    {
        UnitInfo info = PopupUIManager.Shared.CreatePopup(PopupType.FriendUnitInfo).GetComponent<UnitInfo>();
		info.IsFriend = true;
        // With more than one unit, the popup gets the list and this unit's index; a single unit
        // passes null and -1.
        if (_sortedUnitDefinitionList.Count > 1)
        {
            info.SetInfo(def, _sortedUnitDefinitionList, _sortedUnitDefinitionList.IndexOf(def));
        }
        else
            info.SetInfo(def, null, -1);
    }
#endregion
	
#region SORT_UI
	void BtnSwitchOrder(){
		SetOrder(!_isAscendeingOrder);
	}
	
	void SetOrder(bool isAscendeingOrder){
		// Returns early when the order is unchanged, so the list is not reversed twice.
		if ( _isAscendeingOrder == isAscendeingOrder )
			return;
		
		_isAscendeingOrder = isAscendeingOrder;
		
		_btnOrderU.SetSprite(_isAscendeingOrder ? "ui_btn_label_A_yellow_orderU_unclick" : "ui_btn_label_A_yellow_orderD_unclick");
		_btnOrderD.SetSprite(_isAscendeingOrder ? "ui_btn_label_A_yellow_orderU_click" : "ui_btn_label_A_yellow_orderD_click");
		// Flipping the order only reverses the already sorted list instead of sorting again.
		_sortedUnitDefinitionList.Reverse(0, _sortedUnitDefinitionList.Count);
		
		SetViews();
	}
	
	public void SetSorting(PartySortType.SortingType sortingType){
		Sort();
	}

	void Sort(){
		// SortingReady is given the list before List.Sort uses SortUnitList as the comparer;
		// descending order is then a plain reverse.
		_txtSort.text = TextLocaleDefinition.GetCurrentLocaleText( PartySortType.GetSortToText() );
		PartySortType.SortingReady(_sortedUnitDefinitionList);
		_sortedUnitDefinitionList.Sort(PartySortType.SortUnitList);
		if ( !_isAscendeingOrder ) {
			_sortedUnitDefinitionList.Reverse();
		}
		SetViews();
	}
	
	void OnSortPanel(){
		_sortPanel.OnTogglePanel();
	}
#endregion
	
	/// <summary>
	/// Clearing the static reference keeps Shared from pointing at a destroyed instance.
	/// </summary>
	void OnDestroy(){
		_unitViews.Clear ();
		_shared = null;
	}

    public static void Pooling (GameObjectPoolManager pool_manager)
	{
		// Registers the pool context only once per manager and prewarms it with 3 instances from
		// the party layout item resource.
		if (!pool_manager.ExistPoolContext (kPARTY_ITEM_POOL_KEY)) {
			GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext (kPARTY_ITEM_POOL_KEY);
			context.ResourceKey = "UI/Party/FriendPartyLayoutItem";
			context.UserTag = null;
			context.OnGrabItem += HandlePool_OnGrabItem;
			context.OnReleaseItem += HandlePool_OnReleaseItem;
			// New instances are built from the prefab loaded from Resources under the context's
			// ResourceKey.
			context.InstantiateFunc = (_c) => { var go = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject; return go; };
			context.Pooling (3);
		}
	}
	
	static void HandlePool_OnReleaseItem (GameObject go)
	{
		// Released items are detached from the scroll content and deactivated until they are
		// grabbed again.
		go.transform.parent = null;
		go.SetActive (false);
	}
	
	static void HandlePool_OnGrabItem (GameObject go)
	{
		// Grabbed items are reactivated; SetViews then sets their parent and position.
		go.SetActive (true);
	}
}

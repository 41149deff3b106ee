/*
 * Runs a popup for browsing owned costumes, previewing one on a unit that can wear it, equipping
 * or removing it, toggling its sell lock, selling several at once and buying more costume slots.
 * The static Pooling method must create the two pool contexts before Init grabs rows from them
 * into two recycle scroll containers. SortAndSetCostumeViews builds a category-keyed table from
 * PlayerInfo.Shared.ownCostumes, and SetCostumeViewScroll sizes one scroll row per category and
 * selects the first sorted costume. SetCostumePreview then builds the list of owned units that can
 * wear it, together with the preview model. Setting the index properties drops the cached
 * definitions and toggles the equip and unequip buttons. Server callbacks update local data and
 * then rerun these refresh paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class CostumeManageUI : Popup
{
	/// <summary>
	/// Pool of category rows for the costume list. Pooling pre-instantiates
	/// kCOSTUME_INFO_UI_POOL_COUNT objects, and Init grabs that same number into the costume scroll
	/// container, so the count is also the number of recycled rows.
	/// </summary>
	public const string kCOSTUME_INFO_UI_POOL_KEY = "costume.info.ui.pool";
	public const int kCOSTUME_INFO_UI_POOL_COUNT = 4;

	/// <summary>
	/// Pool of unit rows for the wearable-unit list, used the same way as the costume pool: Pooling
	/// fills it and Init grabs kCOSTUME_HERO_UI_POOL_COUNT rows into the hero scroll container.
	/// </summary>
	public const string kCOSTUME_HERO_UI_POOL_KEY = "costume.hero.ui.pool";
	public const int kCOSTUME_HERO_UI_POOL_COUNT = 5;
	
	/// <summary>
	/// Tab index 0 means all classes. Index n above 0 selects UnitClassType value n-1 in
	/// tk2dEvent_OnToggleClass.
	/// </summary>
	[SerializeField] private tk2dUIToggleButtonGroup	_classTabbarToggleGroup;
	/// <summary>
	/// Slot-expansion widget. CheckInvenIncrease hides it once the costume maximum has reached
	/// CostumeInvenMax.
	/// </summary>
	[SerializeField] private CostumeIncreaseInventory	_invenExSmall;
	[SerializeField] private tk2dTextMesh				_txtOwnCostumeCount;
	[SerializeField] private tk2dTextMesh				_txtNothingCostume;
	[SerializeField] private tk2dTextMesh				_txtNothingWearable;
	
	[SerializeField] private RecycleScrollContainer		_costumeScrollContainer;
	[SerializeField] private tk2dUIScrollableArea		_costumeScrollArea;
	[SerializeField] private RecycleScrollContainer		_heroScrollContainer;
	[SerializeField] private tk2dUIScrollableArea		_heroScrollArea;
	
	[SerializeField] private tk2dTextMesh				_txtSellAmount;
	
	[SerializeField] private Transform					_unitParent;
	[SerializeField] private tk2dSprite					_sprLock;
	[SerializeField] private tk2dTextMesh				_txtLock;
	
	/// <summary>
	/// Preview model created under _unitParent. SetCostumeUnit disposes it before creating the next
	/// one.
	/// </summary>
	private VillageUnit _costumeUnit;
	
	[SerializeField] private GameObject					_goNormalLayer;
	[SerializeField] private GameObject					_goSellLayer;
	
	[SerializeField] private GameObject					_goEquipBtn;
	[SerializeField] private GameObject					_goUnequipBtn;
	[SerializeField] private GameObject					_goEquipLock;
	[SerializeField] private GameObject					_goSellModeBtn;
	[SerializeField] private GameObject					_goSellModeLock;
	[SerializeField] private GameObject					_goSellBtn;
	[SerializeField] private GameObject					_goSellLock;
	
	/// <summary>
	/// Per-class "new" badges indexed by class type value. UpdateNew writes indices 0 to 5 of this
	/// array and of _goClassTabNew2, so both need at least six entries.
	/// </summary>
	[SerializeField] private GameObject[] _goClassTabNew;
	[SerializeField] private GameObject[] _goClassTabNew2;
	
	/// <summary>
	/// With All, costumes are ordered by class and then by definition ID. With Class, the class in
	/// _costumeView_CurrentClassType is moved to the front.
	/// </summary>
	public enum UnitSortType
	{
		All,
		Class,
	}
	
	private UnitSortType						_costumeView_CurrentSortType;
	private UnitClassType						_costumeView_CurrentClassType;
	private CostumeInfo.COSTUME_INFO_MODE		_costumeView_CurrentMode;

	/// <summary>
	/// Cache filled on demand by SelectedCostumeDef. Assigning SelectedCostumeIndex clears it.
	/// </summary>
	private OwnedCostumeDefinition				_selectedCostumeDef;
	private BattleUnitDefinition				_wearedUnitDef;
	private BattleUnitDefinition				_selectedUnitDef;
	
	/// <summary>
	/// Components of the pooled category rows, kept so mode changes, selection highlights and lock
	/// refreshes reach every row.
	/// </summary>
	private List<CostumeViewItem>										_costumeViewList = new List<CostumeViewItem>();
	/// <summary>
	/// Sorted costumes grouped by Definition.CostumeCategory. Each entry becomes one scroll row,
	/// and its key is stored in the row info's _dataKey.
	/// </summary>
	private Dictionary<string, List<OwnedCostumeDefinition>>			_sortedCostumeDefTable = new Dictionary<string, List<OwnedCostumeDefinition>>();
	/// <summary>
	/// Flat sorted list that SelectedCostumeIndex points into. In SELL mode it leaves out costumes
	/// worn by any owned unit.
	/// </summary>
	private List<OwnedCostumeDefinition>								_sortedCostumeDefList = new List<OwnedCostumeDefinition>();
	
	private bool _activeIncreaseInventoryView = true;
	/// <summary>
	/// True while the costume maximum is below CostumeInvenMax. It adds 96 units to the last row in
	/// NORMAL mode and shows the expansion slot there.
	/// </summary>
	private bool _isActiveIncrease = true;
	
	/// <summary>
	/// -1 means no costume is selected.
	/// </summary>
	private int _selectedCostumeIndex = -1;
	
	private List<CostumeWearableCharItem>								_costumeWearCharList = new List<CostumeWearableCharItem>();
	/// <summary>
	/// Owned units that can wear the selected costume, in SortCostumeUnit order. The unit index
	/// properties point into this list.
	/// </summary>
	private List<BattleUnitDefinition>									_sortedUnitDefList = new List<BattleUnitDefinition>();
	
	/// <summary>
	/// -1 means no unit in the list wears the selected costume, or no unit is selected.
	/// </summary>
	private int _wearedUnitIndex = -1;
	private int _selectedUnitIndex = -1;
	
	/// <summary>
	/// Costumes marked for sale. It is cleared on every mode switch and on every re-sort.
	/// </summary>
	private List<OwnedCostumeDefinition>								_sellItemList = new List<OwnedCostumeDefinition>();
	
	/// <summary>
	/// These start at -1, which a scroll value never equals on the first event, so the first event
	/// always goes through RefreshScroll.
	/// </summary>
	private float _lastCostumeScrollValue = -1;
	private float _lastHeroScrollValue = -1;
	
	/// <summary>
	/// Pooled rows must be added before the closing SortAndSetCostumeViews call, because
	/// SetCostumeViewScroll returns early while the costume container holds no item objects.
	/// CheckInvenIncrease likewise runs before the sort, because the row sizing reads
	/// _isActiveIncrease.
	/// </summary>
	public override void Init()
	{
		UpdateNew();
		
		// Init Value
		CheckInvenIncrease();
		SetCurrentMode(CostumeInfo.COSTUME_INFO_MODE.NORMAL);
		
		_invenExSmall.Init(this);
		
		// Create Pool
		for(int i=0; i<kCOSTUME_INFO_UI_POOL_COUNT; ++i)
		{
			RecycleScrollItem item = ResourceManager.Shared.GrabPoolObject(kCOSTUME_INFO_UI_POOL_KEY).GetComponent<RecycleScrollItem>();
			
			_costumeScrollContainer.AddItemObject(item);
			
			CostumeViewItem costumeViewItem = item.GetComponent<CostumeViewItem>();
			costumeViewItem.Init(this);
			_costumeViewList.Add(costumeViewItem);
		}
		
		// The costume list scrolls on both drag and scrollbar jumps. The parameterless overload
		// serves OnScrollToPosition, and the hero list below is hooked only to OnScroll.
		_costumeScrollContainer.onUpdateItem = OnScrollItemUpdate_Costume;
		_costumeScrollArea.OnScroll += OnScroll_Recycle_Costume;
		_costumeScrollArea.scrollBar.OnScrollToPosition = OnScroll_Recycle_Costume;
		
		for(int i=0; i<kCOSTUME_HERO_UI_POOL_COUNT; ++i)
		{
			RecycleScrollItem item = ResourceManager.Shared.GrabPoolObject(kCOSTUME_HERO_UI_POOL_KEY).GetComponent<RecycleScrollItem>();
			
			_heroScrollContainer.AddItemObject(item);
			
			CostumeWearableCharItem weararbleItem = item.GetComponent<CostumeWearableCharItem>();
			weararbleItem.Init(this);
			_costumeWearCharList.Add(weararbleItem);
		}
		
		_heroScrollContainer.onUpdateItem = OnScrollItemUpdate_Unit;
		_heroScrollArea.OnScroll += OnScroll_Recycle_Unit;

		SortAndSetCostumeViews(UnitSortType.All);
	}
	
	/// <summary>
	/// On return to this popup the slot count is checked again, and Refresh puts the view back into
	/// NORMAL mode on the first tab.
	/// </summary>
	public override void OnReactive()
	{
		base.OnReactive();
		DeactivePrevPopup();
		
		CheckInvenIncrease();
		
		Refresh();
	}
	
	/// <summary>
	/// After leaving the popup manager, every layout item in both scroll areas goes back to its
	/// pool. The release handler below detaches and hides each one.
	/// </summary>
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
		
		foreach(tk2dUILayoutItem item in _costumeScrollArea.ContentLayoutContainer.layoutItems)
		{
			item.gameObj.ReleasePoolItem();
		}

		foreach(tk2dUILayoutItem item in _heroScrollArea.ContentLayoutContainer.layoutItems)
		{
			item.gameObj.ReleasePoolItem();
		}
	}
	
	
	/// <summary>
	/// Creates each pool context only when it is missing, so repeated calls are harmless. Items are
	/// instantiated from the Resources prefab named by ResourceKey, and each pool is pre-filled to
	/// its count.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		if(!pool_manager.ExistPoolContext(kCOSTUME_INFO_UI_POOL_KEY))
		{
			GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(kCOSTUME_INFO_UI_POOL_KEY);
			context.ResourceKey = "UI/Costume/CostumeViewItem";
			context.UserTag = null;
			
			context.OnGrabItem += HandlePool_OnGrabItem;
			context.OnReleaseItem += HandlePool_OnReleaseItem;
			
			context.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c)
			{
				return Instantiate( Resources.Load(_c.ResourceKey) ) as GameObject;
			};
			
			context.Pooling(kCOSTUME_INFO_UI_POOL_COUNT);
		}
		
		if(!pool_manager.ExistPoolContext(kCOSTUME_HERO_UI_POOL_KEY))
		{
			GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(kCOSTUME_HERO_UI_POOL_KEY);
			context.ResourceKey = "UI/Costume/CostumeWearableCharItem";
			context.UserTag = null;
			
			context.OnGrabItem += HandlePool_OnGrabItem;
			context.OnReleaseItem += HandlePool_OnReleaseItem;
			
			context.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c)
			{
				return Instantiate( Resources.Load(_c.ResourceKey) ) as GameObject;
			};
			
			context.Pooling(kCOSTUME_HERO_UI_POOL_COUNT);
		}
	}
	
	/// <summary>
	/// Detaching from the popup hierarchy keeps the pooled object alive if that hierarchy is later
	/// destroyed.
	/// </summary>
	private static void HandlePool_OnReleaseItem(GameObject go)
	{
		go.transform.parent = null;
		go.SetActive(false);
	}
	
	private static void HandlePool_OnGrabItem(GameObject go)
	{
		go.SetActive(true);
	}
	
	public CostumeInfo.COSTUME_INFO_MODE Mode
	{
		get			{ return _costumeView_CurrentMode; }
		private set	{ _costumeView_CurrentMode = value; }
	}
	
	/// <summary>
	/// Assigning the index drops the cached definition, so the next SelectedCostumeDef read fetches
	/// again from _sortedCostumeDefList. An index outside the list yields null.
	/// </summary>
	private int SelectedCostumeIndex
	{
		get
		{ 
			return _selectedCostumeIndex; 
		}
		set
		{
			_selectedCostumeIndex = value;
			_selectedCostumeDef = null;
		}
	}
	
	private OwnedCostumeDefinition SelectedCostumeDef
	{
		get
		{
			if( _selectedCostumeDef == null && 0 <= SelectedCostumeIndex && SelectedCostumeIndex < _sortedCostumeDefList.Count )
			{
				_selectedCostumeDef = _sortedCostumeDefList[SelectedCostumeIndex];
			}
			return _selectedCostumeDef;
		}
	}
	
	/// <summary>
	/// The setter shows buttons from both indices. With no selected unit, only the lock shows. When
	/// the selection equals the worn unit, unequip shows; otherwise equip shows. For example, worn
	/// 2 and selected 2 shows unequip, while worn 2 and selected 0 shows equip.
	/// </summary>
	private int WearedUnitIndex
	{
		get
		{
			return _wearedUnitIndex;
		}
		set
		{
			_wearedUnitIndex = value;
			_wearedUnitDef = null;
			
			if( SelectedUnitIndex >= 0 )
			{
				if( value >= 0 )
				{
					_goEquipBtn.SetActive( value != SelectedUnitIndex );
					_goUnequipBtn.SetActive( value == SelectedUnitIndex );
					_goEquipLock.SetActive( false );
				}
				else
				{
					_goEquipBtn.SetActive( true );
					_goUnequipBtn.SetActive( false );
					_goEquipLock.SetActive( false );
				}
			}
			else
			{
				_goEquipBtn.SetActive( false );
				_goUnequipBtn.SetActive( false );
				_goEquipLock.SetActive( true );
			}
		}
	}
	
	/// <summary>
	/// Filled on demand from _sortedUnitDefList. It is null while WearedUnitIndex is -1 or out of
	/// range.
	/// </summary>
	private BattleUnitDefinition WearedUnitDef
	{
		get
		{
			if( _wearedUnitDef == null && 0 <= WearedUnitIndex && WearedUnitIndex < _sortedUnitDefList.Count )
			{
				_wearedUnitDef = _sortedUnitDefList[WearedUnitIndex];
			}
			return _wearedUnitDef;
		}
	}
	
	/// <summary>
	/// Mirrors the WearedUnitIndex setter with the roles swapped, so whichever index is assigned
	/// last decides the button state.
	/// </summary>
	private int SelectedUnitIndex
	{
		get
		{ 
			return _selectedUnitIndex; 
		}
		set
		{
			_selectedUnitIndex = value;
			_selectedUnitDef = null;
			
			if( value >= 0 )
			{
				if( WearedUnitIndex >= 0 )
				{
					_goEquipBtn.SetActive( value != WearedUnitIndex );
					_goUnequipBtn.SetActive( value == WearedUnitIndex );
					_goEquipLock.SetActive( false );
				}
				else
				{
					_goEquipBtn.SetActive( true );
					_goUnequipBtn.SetActive( false );
					_goEquipLock.SetActive( false );
				}
			}
			else
			{
				_goEquipBtn.SetActive( false );
				_goUnequipBtn.SetActive( false );
				_goEquipLock.SetActive( true );
			}
		}
	}
	
	private BattleUnitDefinition SelectedUnitDef
	{
		get
		{
			if( _selectedUnitDef == null && 0 <= SelectedUnitIndex && SelectedUnitIndex < _sortedUnitDefList.Count )
			{
				_selectedUnitDef = _sortedUnitDefList[SelectedUnitIndex];
			}
			return _selectedUnitDef;
		}
	}
	
	/// <summary>
	/// Shows the label with owned/maximum, for example 12/30. At or above CostumeInvenMax, it hides
	/// the expansion widget and moves the text to x 414 instead of 375. It also sets
	/// _isActiveIncrease, which the scroll sizing and row binding read later.
	/// </summary>
	private void CheckInvenIncrease()
	{
		_txtOwnCostumeCount.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_CNT"), 
																PlayerInfo.Shared.ownCostumes.Count, 
																PlayerInfo.Shared.CostumeMaxCount);
		
		if(PlayerInfo.Shared.CostumeMaxCount >= GlobalSettingData.Shared.CostumeInvenMax)
		{
			_txtOwnCostumeCount.transform.SetLocalX(414);
			
			_invenExSmall.gameObject.SetActive(false);
			
			_isActiveIncrease = false;
		}
		else
		{
			_txtOwnCostumeCount.transform.SetLocalX(375);
			
			_invenExSmall.gameObject.SetActive(true);
			
			_isActiveIncrease = true;
		}
	}
	
	/// <summary>
	/// NORMAL shows the equip button. SELL hides the sell button behind its lock until something is
	/// picked, and empties the sell list. Each pooled row receives the new mode.
	/// </summary>
	public void SetCurrentMode(CostumeInfo.COSTUME_INFO_MODE mode)
	{
		_costumeView_CurrentMode = mode;
		
		switch(mode)
		{
			case CostumeInfo.COSTUME_INFO_MODE.NORMAL:
				
				_goNormalLayer.SetActive(true);
				_goSellLayer.SetActive(false);
				_goEquipBtn.SetActive(true);
				_goUnequipBtn.SetActive(false);
				_goEquipLock.SetActive(false);
				
				break;
			case CostumeInfo.COSTUME_INFO_MODE.SELL:
				
				_goNormalLayer.SetActive(false);
				_goSellLayer.SetActive(true);
				_goSellBtn.SetActive(false);
				_goSellLock.SetActive(true);
				
				_sellItemList.Clear();
				
				break;
		}
		
		foreach(CostumeViewItem item in _costumeViewList)
		{
			item.Mode = mode;
		}
	}
	
	/// <summary>
	/// NORMAL lists every owned costume. SELL keeps only costumes whose ID matches no owned unit's
	/// costumeKey, checking each costume against each unit. Sale picks are then reset, and the list
	/// is sorted, grouped by category and sent to the scroll.
	/// </summary>
	public void SortAndSetCostumeViews(UnitSortType type)
	{
		_costumeView_CurrentSortType = type;
		
		_sortedCostumeDefList.Clear();
		switch(Mode)
		{
			case CostumeInfo.COSTUME_INFO_MODE.NORMAL:
				// Copying into a new list keeps the sort from reordering
				// PlayerInfo.Shared.ownCostumes itself.
				_sortedCostumeDefList	= new List<OwnedCostumeDefinition>( PlayerInfo.Shared.ownCostumes );
				break;
			
			case CostumeInfo.COSTUME_INFO_MODE.SELL:
			{
				bool usingCostume = false;
				
				foreach( OwnedCostumeDefinition costumeDef in PlayerInfo.Shared.ownCostumes )
				{
					usingCostume = false;
					
					foreach(BattleUnitDefinition unitDef in PlayerInfo.Shared.ownUnits)
					{
						if(costumeDef.ID == unitDef.costumeKey)
						{
							usingCostume = true;
							break;
						}
					}
					
					if(!usingCostume)
					{
						_sortedCostumeDefList.Add( costumeDef );
					}
				}
			}
				break;
		}
		
		// Clear Sell Items
		_sellItemList.Clear();
		_txtSellAmount.text = "0";
		_goSellBtn.SetActive(false);
		_goSellLock.SetActive(true);
		
		// Sort
		_sortedCostumeDefList.Sort( SortCostumeList );

		
		// Distribute
		_sortedCostumeDefTable.Clear();
		
		// Costumes are appended in sorted order, so each category's list keeps the sorted order.
		List<OwnedCostumeDefinition> tableItem = null;
		foreach(OwnedCostumeDefinition costumeDef in _sortedCostumeDefList)
		{
			if( !_sortedCostumeDefTable.TryGetValue(costumeDef.Definition.CostumeCategory, out tableItem) )
			{
				tableItem = new List<OwnedCostumeDefinition>();
				_sortedCostumeDefTable.Add(costumeDef.Definition.CostumeCategory, tableItem);
			}
			tableItem.Add( costumeDef );
		}
		
		SetCostumeViewScroll();
	}
	
	/// <summary>
	/// Null entries go last. For different classes in Class mode, the selected class comes first:
	/// with class X selected, a of class X and b of class Y gives -1. Otherwise classes are
	/// compared by enum order. Within one class, costumes are ordered by Definition.ID, and
	/// costumes sharing a definition compare equal.
	/// </summary>
	private int SortCostumeList(OwnedCostumeDefinition a, OwnedCostumeDefinition b)
	{
		if(b == null) return -1;
		if(a == null) return 1;
		
		if(a.Definition.classType != b.Definition.classType)
		{
			if(_costumeView_CurrentSortType == UnitSortType.Class)
			{
				// First show Selected Class
				if(a.Definition.classType == _costumeView_CurrentClassType)
				{
					return -1;
				}
				else
				if(b.Definition.classType == _costumeView_CurrentClassType)
				{
					return 1;
				}
			}
			
			return a.Definition.classType.CompareTo(b.Definition.classType);
		}
		else
		{
			if(a.Definition.ID != b.Definition.ID)
			{
				return a.Definition.ID.CompareTo(b.Definition.ID);
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Selection is reset to -1 first. When any category exists, index 0 (the first costume of the
	/// sorted list) is selected and previewed. A row's height is 39 plus 96 per costume, plus 96 on
	/// the last row in NORMAL mode while slots can still be bought. For example, a last row with 3
	/// costumes gives 39 + 288 + 96 = 423.
	/// </summary>
	private void SetCostumeViewScroll()
	{
		if(_costumeScrollContainer._itemObjectList.Count == 0)
		{
			return;
		}
		
		SelectedCostumeIndex = -1;
		
		
		// Scroll
		int activeCostumeCount = _sortedCostumeDefTable.Count;
		// With nothing to show, both equipping and entering sell mode are locked.
		if(activeCostumeCount == 0)
		{
			_txtNothingCostume.gameObject.SetActive(true);
			_costumeScrollArea.gameObject.SetActive(false);
			
			_goEquipLock.SetActive(true);
			_goEquipBtn.SetActive(false);
			
			_goSellModeLock.SetActive(true);
			_goSellModeBtn.SetActive(false);
		}
		else
		{
			_txtNothingCostume.gameObject.SetActive(false);
			_costumeScrollArea.gameObject.SetActive(true);

			_goSellModeLock.SetActive(false);
			_goSellModeBtn.SetActive(true);

			SelectedCostumeIndex = 0;
			
			SetCostumePreview( SelectedCostumeDef );
			
			_costumeScrollContainer.ClearItemInfo();
			int count = 0;
			int lastCount = _sortedCostumeDefTable.Count;
			foreach(KeyValuePair<string, List<OwnedCostumeDefinition>> tableItem in _sortedCostumeDefTable)
			{
				float scrollSize = 39f;
				scrollSize += tableItem.Value.Count * 96f;
				
				count++;
				if(Mode == CostumeInfo.COSTUME_INFO_MODE.NORMAL && _isActiveIncrease == true && count == lastCount)
				{
					scrollSize += 96f;
				}
				
				RecycleItemInfo info = _costumeScrollContainer.AddItemInfo(scrollSize);
				// OnScrollItemUpdate_Costume uses this key to look up the row's costumes and to
				// localize the row title.
				info._dataKey = tableItem.Key;
			}
			
			// After Reset, the content length comes from the container's total size, and the
			// scrollbar returns to the top.
			_costumeScrollContainer.Reset();
			_costumeScrollArea.ContentLength = _costumeScrollContainer._scrollSize;
			_costumeScrollArea.scrollBar.Value = 0f;
		}
	}
	
	/// <summary>
	/// Binds a pooled row to its info slot. The index is set even when the key is empty, and in
	/// that case the row keeps its old content. NORMAL highlights the costume whose ID matches
	/// SelectedCostumeDef and shows the expansion slot only on the last row, where index + 1 equals
	/// the category count. SELL highlights the costumes in _sellItemList.
	/// </summary>
	private void OnScrollItemUpdate_Costume(RecycleScrollItem item)
	{
		CostumeViewItem costumeViewItem = item.GetComponent<CostumeViewItem>();
		costumeViewItem.Index = item._info._index;
		
		if(string.IsNullOrEmpty(item._info._dataKey))
			return;
		
		costumeViewItem._charName.text = TextLocaleDefinition.GetCurrentLocaleText(item._info._dataKey);
		
		costumeViewItem.ClearCostume();
		List<OwnedCostumeDefinition> tableItem = null;
		if(_sortedCostumeDefTable.TryGetValue(item._info._dataKey, out tableItem))
		{
			switch(Mode)
			{
				case CostumeInfo.COSTUME_INFO_MODE.NORMAL:
					foreach(OwnedCostumeDefinition costumeDef in tableItem)
					{
						costumeViewItem.AddCostume(costumeDef, costumeDef.ID == SelectedCostumeDef.ID);
					}
					if(_isActiveIncrease == true)
					{
						costumeViewItem.SetIncreaseInven(item._info._index + 1 == _sortedCostumeDefTable.Count);
					}
					else
					{
						costumeViewItem.SetIncreaseInven(false);
					}
					break;
					
				case CostumeInfo.COSTUME_INFO_MODE.SELL:
					foreach(OwnedCostumeDefinition costumeDef in tableItem)
					{
						costumeViewItem.AddCostume(costumeDef, _sellItemList.Contains(costumeDef));
					}
					costumeViewItem.SetIncreaseInven(false);
					break;
			}
		}
	}
	
	private void OnScroll_Recycle_Costume()
	{
		OnScroll_Recycle_Costume(_costumeScrollArea);
	}
	
	/// <summary>
	/// A repeated value at either end, such as 1 twice, takes the position from the content's local
	/// y. Any other value, such as 0.5, goes to RefreshScroll. The stored value drives the next
	/// comparison.
	/// </summary>
	private void OnScroll_Recycle_Costume(tk2dUIScrollableArea s)
	{
		// for ToPosition(SetScrollBarPosition 으로 포지션을 이동시킬 때
		// __UIInputManager_Update에서 s.scrollBar.Value을 체크하기 때문에 -1이 나오게 된다.
		// 이것이 여러번 동작하게 되면 Refresh(s.ContentTransform.localPosition.y)을 호출하게 되고
		// 실제 컨텐츠와 포지션이 달라지게 된다.
		// 또한, _lastValue 값을 설정해주지 않으면 바로 이전에 s.Value 값이 불안하게 될 경우
		// s.ContentTransform.localPosition 도 마찬가지로 엉망이 되면서 잘못된 값(연속된 2개의 오브젝트가 같은 그림이 나옴)이 나옴.
		if(_lastCostumeScrollValue == s.Value && (s.Value <= 0 || 1f <= s.Value))
		{
			// Position으로 이동하는 경우
			_costumeScrollContainer.Refresh(s.ContentTransform.localPosition.y);
		}
		// 이 외의 경우
		else
		{
			// Scrolling 하는 경우
			_costumeScrollContainer.RefreshScroll(s.Value);
		}
		
		_lastCostumeScrollValue = s.Value;
	}
	
	/// <summary>
	/// Expects a non-null costume. It collects the owned units whose characterKey is in
	/// WearableCharList and sorts them. The worn index is the last unit whose costumeKey equals the
	/// costume ID. Worn is set before selected, so the selected setter compares against the fresh
	/// worn index. The method then fills the hero list, shows the lock state, marks the costume as
	/// seen and refreshes the tab badges.
	/// </summary>
	private void SetCostumePreview(OwnedCostumeDefinition def)
	{
		_sortedUnitDefList.Clear();

		foreach(BattleUnitDefinition unit in PlayerInfo.Shared.ownUnits)
		{
			if(def.Definition.WearableCharList.Contains(unit.characterKey))
			{
				_sortedUnitDefList.Add( unit );	
			}
		}
		
		_sortedUnitDefList.Sort(SortCostumeUnit);
		
		// Weared Cache
		WearedUnitIndex = -1;
		for(int i=0; i<_sortedUnitDefList.Count; ++i)
		{
			if(def.ID == _sortedUnitDefList[i].costumeKey)
			{
				WearedUnitIndex = i;
			}
		}
		
		if(_sortedUnitDefList.Count <= 0)
		// not found
		{
			// With no owned wearer, the preview uses the first wearable character definition and
			// no unit is selected. This relies on WearableCharList having at least one entry.
			string charKey = def.Definition.WearableCharList[0];
			BattleCharacterDefinition charDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(charKey);
			
			SelectedUnitIndex = -1;
			SetCostumeUnit(def, charDef);
		}
		else
		{
			SelectedUnitIndex = 0;
			SetCostumeUnit(def, _sortedUnitDefList[0]);
		}
		
		SetCostumeUnitScroll();
		
		// Lock
		SetCostumePreviewLock( def.SellLock );
		
		// New
		LocalNewController.Shared.AddOldList(LocalNewController.NewType.Costume, new string[]{def.ID});
		UpdateNew();
	}
	
	/// <summary>
	/// Higher grade comes first, then higher level, then a higher training step. Among equals, the
	/// earlier createdDateTime comes first; for example, grade 5 sorts before grade 4 whatever the
	/// level.
	/// </summary>
	private int SortCostumeUnit(BattleUnitDefinition a, BattleUnitDefinition b)
	{
		if(a.character.grade != b.character.grade)
		{
			return b.character.grade.CompareTo(a.character.grade);
		}
		else
		if(a.PlayerUnitExData.level != b.PlayerUnitExData.level)
		{
			return b.PlayerUnitExData.level.CompareTo(a.PlayerUnitExData.level);
		}
		else
		if(a.trainingStep != b.trainingStep)
		{
			return b.trainingStep.CompareTo(a.trainingStep);
		}
		else
		if(a.createdDateTime != b.createdDateTime)
		{
			return a.createdDateTime.CompareTo(b.createdDateTime);
		}
		return 0;
	}
	
	/// <summary>
	/// Previews the costume on an owned unit's character. The previous model is disposed first, and
	/// a new one is built at the local origin of _unitParent only when both arguments are non-null.
	/// </summary>
	private void SetCostumeUnit(OwnedCostumeDefinition costumeDef, BattleUnitDefinition charDef)
	{
		if(_costumeUnit != null)
		{
			_costumeUnit.Dispose();
		}
		
		if(costumeDef != null && charDef != null)
		{
			_costumeUnit = VillageUnit.NewWithCostume(charDef.character
													,null
													,costumeDef.Definition
													,_unitParent
													,new Vector3(0f, 0f, 0f)
													,null
													);
		}
	}
	
	/// <summary>
	/// Same as the overload above, but takes a character definition directly. SetCostumePreview
	/// uses it when no owned unit can wear the costume.
	/// </summary>
	private void SetCostumeUnit(OwnedCostumeDefinition costumeDef, BattleCharacterDefinition charDef)
	{
		if(_costumeUnit != null)
		{
			_costumeUnit.Dispose();
		}
		
		if(costumeDef != null && charDef != null)
		{
			_costumeUnit = VillageUnit.NewWithCostume(charDef
													,null
													,costumeDef.Definition
													,_unitParent
													,new Vector3(0f, 0f, 0f)
													,null
													);
		}
	}
	
	private void SetCostumePreviewLock(bool isLock)
	{
		_sprLock.SetSprite( isLock ? "ui_btn_party_lock_01_unclick" : "ui_btn_party_lock_01_click" );
		_txtLock.text = isLock ? "ON" : "OFF";
	}
	
	/// <summary>
	/// Clears the data of every pooled unit row first, so rows left without a unit keep nothing
	/// old. Each unit gets a fixed slot of 87 units.
	/// </summary>
	private void SetCostumeUnitScroll()
	{
		if(_costumeScrollContainer._itemObjectList.Count == 0)
		{
			return;
		}

		foreach(CostumeWearableCharItem weararbleUnit in _costumeWearCharList)
		{
			weararbleUnit.ClearData();
		}
		
		int activeCharCount = _sortedUnitDefList.Count;
		if(activeCharCount == 0)
		{
			_txtNothingWearable.gameObject.SetActive(true);
			_heroScrollArea.gameObject.SetActive(false);
		}
		else
		{
			_txtNothingWearable.gameObject.SetActive(false);
			_heroScrollArea.gameObject.SetActive(true);
			
			// Scroll
			_heroScrollContainer.ClearItemInfo();
			foreach(BattleUnitDefinition unitDef in _sortedUnitDefList)
			{
				_heroScrollContainer.AddItemInfo(87f);
			}
			
			_heroScrollContainer.Reset();
			_heroScrollArea.ContentLength = _heroScrollContainer._scrollSize;
		}
	}
	
	/// <summary>
	/// Binds the unit at the row's index. The row shows as worn or selected by comparing unit keys
	/// with the cached worn and selected definitions.
	/// </summary>
	private void OnScrollItemUpdate_Unit(RecycleScrollItem item)
	{
		CostumeWearableCharItem weararbleUnit = item.GetComponent<CostumeWearableCharItem>();
		
		weararbleUnit.Index = item._info._index;
		
		BattleUnitDefinition unitDef = _sortedUnitDefList[item._info._index];
		
		weararbleUnit.SetUnit(unitDef);
		weararbleUnit.IsWearing = (WearedUnitDef != null) && (unitDef.key == WearedUnitDef.key);
		weararbleUnit.IsOn = (unitDef.key == SelectedUnitDef.key);
	}
	
	private void OnScroll_Recycle_Unit()
	{
		OnScroll_Recycle_Unit(_heroScrollArea);
	}
	
	/// <summary>
	/// Same decision as the costume list, but the list runs horizontally. It therefore passes the
	/// negated local x of the content when refreshing by position.
	/// </summary>
	private void OnScroll_Recycle_Unit(tk2dUIScrollableArea s)
	{
		// for ToPosition(SetScrollBarPosition 으로 포지션을 이동시킬 때
		// __UIInputManager_Update에서 s.scrollBar.Value을 체크하기 때문에 -1이 나오게 된다.
		// 이것이 여러번 동작하게 되면 Refresh(s.ContentTransform.localPosition.y)을 호출하게 되고
		// 실제 컨텐츠와 포지션이 달라지게 된다.
		// 또한, _lastValue 값을 설정해주지 않으면 바로 이전에 s.Value 값이 불안하게 될 경우
		// s.ContentTransform.localPosition 도 마찬가지로 엉망이 되면서 잘못된 값(연속된 2개의 오브젝트가 같은 그림이 나옴)이 나옴.
		if(_lastHeroScrollValue == s.Value && (s.Value <= 0 || 1f <= s.Value))
		{
			// Position으로 이동하는 경우
			_heroScrollContainer.Refresh(-s.ContentTransform.localPosition.x);
		}
		// 이 외의 경우
		else
		{
			// Scrolling 하는 경우
			_heroScrollContainer.RefreshScroll(s.Value);
		}
		
		_lastHeroScrollValue = s.Value;
	}
	
	#region Event
	
	// ui event delegate
	private void tk2dEvent_OnToggleClass(tk2dUIToggleButtonGroup group)
	{
		UnitSortType type = UnitSortType.All;
		
		if(group.SelectedIndex > 0)
		{
			type = UnitSortType.Class;
			_costumeView_CurrentClassType = (UnitClassType)(group.SelectedIndex -1);
		}
		
		SortAndSetCostumeViews(type);
	}
	
	/// <summary>
	/// Refreshes the heart display in the player bar and pops this popup through the cached path,
	/// unlike Exit, which calls ListPop.
	/// </summary>
	private void tk2dEvent_Exit()
	{
		PlayerInfoBar.Shared.OnHeart();
		PopupUIManager.Shared.ListPopOnCache(this);
	}
	
	/// <summary>
	/// Does nothing when the selected unit already wears this costume. If the selected unit wears
	/// another costume, a confirmation naming the new costume appears, and the request is sent only
	/// on OK. The OK callback reads the selection at close time.
	/// </summary>
	private void tk2dEvent_Eqiup()
	{
		if(SelectedUnitIndex == WearedUnitIndex)
			return;
		
		if( !string.IsNullOrEmpty(SelectedUnitDef.costumeKey) )
		{
			SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
			
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_CHANGE_TITLE");
			popup.MessageStr = string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_CHANGE_DESC") 
					, TextLocaleDefinition.GetCurrentLocaleText(SelectedCostumeDef.Definition.CostumeName) );
			popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
			popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
			popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
			popup.OnClose += delegate(Popup p, PopupResult result)
			{
				p.Exit();
				
				switch(result)
				{
					case PopupResult.OK:
						HttpRequest_SetCostume(SelectedUnitDef, SelectedCostumeDef);
						break;
					case PopupResult.CANCEL:
						break;
				}
			};
		}
		else
		{
			HttpRequest_SetCostume(SelectedUnitDef, SelectedCostumeDef);
		}
	}
	
	/// <summary>
	/// Sends a null costume, and only for the unit that currently wears the selected costume.
	/// </summary>
	private void tk2dEvent_Uneqiup()
	{
		if(SelectedUnitIndex == WearedUnitIndex)
		{
			HttpRequest_SetCostume(SelectedUnitDef, null);
		}
	}
	
	/// <summary>
	/// A null costume sends a null costumeid. On success the cached definitions are dropped, and
	/// each listed unit is fetched again from LocalDatabase by key. The worn index is cleared when
	/// the old wearer now has no costume key. It moves to the selected unit when that unit now has
	/// any costume key. The rows are then refreshed.
	/// </summary>
	private void HttpRequest_SetCostume(BattleUnitDefinition unit, OwnedCostumeDefinition costume)
	{
		Hashtable parameters = NetHelper.PlayerIdParam;
		parameters.Add("charid", unit.key);
		parameters.Add("costumeid", (costume == null) ? null : costume.ID);
		
		NetCommunicator.NewRequest("set_playercostume", parameters, "set_playercostume"
			,null
			,(NetCommunicator.Response res)=>
			{
				if( res.IsSucceed )
				{
					AudioManager.Shared.Play("SND_WEAPON_ARM", false);
					
					_wearedUnitDef = null;
					_selectedUnitDef = null;
					
					for(int i=0; i<_sortedUnitDefList.Count; ++i)
					{
						_sortedUnitDefList[i] = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_sortedUnitDefList[i].key);
					}
					
					if(WearedUnitIndex >= 0 && string.IsNullOrEmpty(_sortedUnitDefList[WearedUnitIndex].costumeKey))
					{
						WearedUnitIndex = -1;
					}
					
					if(SelectedUnitIndex >= 0 && !string.IsNullOrEmpty(_sortedUnitDefList[SelectedUnitIndex].costumeKey))
					{
						WearedUnitIndex = SelectedUnitIndex;
					}
					
					PlayerInfoBar.Shared.SetLeader();
					
					DataRefresh();
				}
			}).Call();
	}
	
	/// <summary>
	/// Only rows bound to a unit are refreshed, and their worn and selected flags are recomputed
	/// from the cached definitions.
	/// </summary>
	public void DataRefresh()
	{
		foreach(CostumeWearableCharItem charItem in _costumeWearCharList)
		{
			if(charItem.Definition != null)
			{
				charItem.RefreshData();
				charItem.IsWearing = (WearedUnitDef != null) && (charItem.Definition.key == WearedUnitDef.key);
				charItem.IsOn = (SelectedUnitDef != null) && (charItem.Definition.key == SelectedUnitDef.key);
			}
		}
	}
	
	/// <summary>
	/// Does nothing when no costume is marked. Otherwise it asks for confirmation and sells only on
	/// OK.
	/// </summary>
	private void tk2dEvent_Sell()
	{
		if(_sellItemList.Count > 0)
		{
			SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_SELL_WARN_TITLE");
			popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_SELL_WARN_DESC");
			popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
			popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
			popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
			popup.OnClose += delegate(Popup p, PopupResult result)
			{
				p.Exit();
				
				switch(result)
				{
					case PopupResult.OK:
						HttpRequest_Sell();
						break;
					case PopupResult.CANCEL:
						//Cancel
						break;
				}
			};
		}
	}

	/// <summary>
	/// Sends the owned costume IDs. When the response carries sell_playercostume, each sold costume
	/// is removed from the owned list and from LocalDatabase, and its "new" marks are dropped.
	/// Afterwards the picks are cleared, NORMAL mode rebuilds the list, and the slot count is shown
	/// again.
	/// </summary>
	private void HttpRequest_Sell()
	{
		Hashtable parameters = NetHelper.PlayerIdParam;
		
		ArrayList costumeList = new ArrayList();
		ArrayList costumeIdList = new ArrayList();
		List<string> remove_new_list = new List<string>();

		foreach(OwnedCostumeDefinition costumeDef in _sellItemList)
		{
			remove_new_list.Add(costumeDef.ID);
			costumeIdList.Add( costumeDef.ID );
			costumeList.Add( costumeDef.Definition.ID );
		}
		
		parameters.Add("costumeids", costumeIdList);

		NetCommunicator.NewRequest("sell_playercostume", parameters, "sell_costume"
			,null
			,(NetCommunicator.Response res)=>
			{
				if( res.IsSucceed )
				{
					if( res.JsonHash.ContainsKey("sell_playercostume") )
					{
						// Data Refresh
						foreach(OwnedCostumeDefinition costumeDef in _sellItemList)
						{
							PlayerInfo.Shared.ownCostumes.Remove( costumeDef );
							LocalDatabase.Shared.RemoveDefinition<OwnedCostumeDefinition>(costumeDef.ID);
						}
						
						LocalNewController.Shared.RemoveOldList(LocalNewController.NewType.Costume, remove_new_list.ToArray());
						UpdateNew();
						
						// Gold
						Hashtable bag = res.JsonHash["sell_playercostume"] as Hashtable;
						// Stays -1 when the response has no gold field, and the reward popup is
						// then skipped.
						int gold = -1;
						if( bag.ContainsKey("gold") )
						{
							// The unboxing must name the exact boxed type, so the value is read as
							// float and then truncated to int.
							gold = (int)(float)bag["gold"];
							
							string texName = EtcUtils.GetSingleRewardTextureName(EREWARD_TYPE.GOLD, gold);
							
							SingleRewardPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, true).GetComponent<SingleRewardPopup>();
							popup.SetTitle( TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_TITLE") )
									.SetUpperLabel( string.Empty )
									.SetDesc( string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_DESC")) )
									.SetImage( texName, Vector2.one )
									.SetLowerLabel(gold, EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.GOLD) );
						}
					}
					
					// Reset Selected Items
					_sellItemList.Clear();
					
					// Send Mode to Normal
					tk2dEvent_SetMode_Normal();
					
					LocalNewController.Shared.Refresh();
					
					PlayerInfoBar.Shared.SetLeader();
					
					CheckInvenIncrease();
				}
			}).Call();
	}
	
	/// <summary>
	/// Shows the slot increase amount and the jewel price. On OK, the request is sent only if the
	/// local jewel check passes. On success, the later CheckInvenIncrease updates the count text
	/// and widget.
	/// </summary>
	public void HttpRequest_IncreaseInventory()
	{
		PopIncreaseInventory popup = PopupUIManager.Shared.CreatePopup(PopupType.IncreaseInventory, true).GetComponent<PopIncreaseInventory>();
		popup.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_COSTUME_POPUP_TITLE");
		popup.txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_COSTUME_POPUP_DESC")
			,GlobalSettingData.Shared.CostumeLimitIncrease);
		popup.txtPrice.text = GlobalSettingData.Shared.CostumeLimitIncreasePrice.ToString();
		
		popup.OnClose += delegate(Popup p, PopupResult result)
		{
			p.Exit();
			
			if(result == PopupResult.OK)
			{
				// check cost
				if(UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.CostumeLimitIncreasePrice))
				{
					Hashtable parameters = NetHelper.PlayerIdParam;
					parameters.Add("type", "COSTUME");
				
					NetCommunicator.NewRequest("buy_inventory", parameters, "increaseSlot"
						,null
						,(NetCommunicator.Response res)=>
						{
							if( res.IsSucceed )
							{
								// UI Change
								if(PlayerInfo.Shared.CostumeMaxCount >= GlobalSettingData.Shared.CostumeInvenMax)
								{
									RecycleItemInfo info =_costumeScrollContainer.GetItemInfo( _costumeScrollContainer._itemInfoList_Count - 1 );
									_costumeScrollContainer.SetItemInfo(info._index
										,info._size - 96f	// Remove Space
										);
									
									_isActiveIncrease = false;
									
									SetCostumeViewScroll();
								}
				
								// Popup
								SimpleMessageBoxPopup simpleMsgPopup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
								simpleMsgPopup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_COSTUME_DONE_TITLE");
								simpleMsgPopup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_COSTUME_DONE_DESC");
								simpleMsgPopup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
								simpleMsgPopup.OnClose += delegate(Popup p1, PopupResult result1)
								{
									p1.Exit();
								};
								
								CheckInvenIncrease();
							}
						}).Call();

					PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[] { PlayerTrackingType.USE_RESOURCES });
				}
			}
		};
	}
	
	/// <summary>
	/// Returns to NORMAL and rebuilds with the current sort type, so the class tab choice is kept.
	/// </summary>
	private void tk2dEvent_SetMode_Normal()
	{
		_activeIncreaseInventoryView = true;
		SetCurrentMode(CostumeInfo.COSTUME_INFO_MODE.NORMAL);
		SortAndSetCostumeViews(_costumeView_CurrentSortType);
	}
	
	private void tk2dEvent_SetMode_Sell()
	{
		_activeIncreaseInventoryView = false;
		SetCurrentMode(CostumeInfo.COSTUME_INFO_MODE.SELL);
		SortAndSetCostumeViews(_costumeView_CurrentSortType);
	}
	
	/// <summary>
	/// In NORMAL mode, it selects and previews the costume, updates the highlight on every row and
	/// clears its new mark. In SELL mode, it adds the costume to the picks and recomputes the total
	/// over the owned costumes that are picked. For example, SellPrice 100 and 250 shows "350".
	/// </summary>
	public void OnClickCostumeInfo(OwnedCostumeDefinition def, CostumeInfo info)
	{
		int selectedIndex = _sortedCostumeDefList.IndexOf(def);
		switch(Mode)
		{
			case CostumeInfo.COSTUME_INFO_MODE.NORMAL:
				SelectedCostumeIndex = selectedIndex;
				
				foreach(CostumeViewItem item in _costumeViewList)
				{
					item.CheckSelectCostume(def);
				}
				SetCostumePreview(SelectedCostumeDef);
				
				// Remove New Mark
				info.SetNew(false);
				break;
				
			case CostumeInfo.COSTUME_INFO_MODE.SELL:
				_sellItemList.Add(def);
				foreach(CostumeViewItem item in _costumeViewList)
				{
					item.CheckSellCostume(_sellItemList);
				}
				
				int sellingAmount = 0;
				foreach(OwnedCostumeDefinition costumeDef in PlayerInfo.Shared.ownCostumes)
				{
					if( _sellItemList.Contains(costumeDef) )
					{
						sellingAmount += costumeDef.Definition.SellPrice;
					}
				}
				
				_txtSellAmount.text = sellingAmount.ToString();
				_goSellBtn.SetActive(true);
				_goSellLock.SetActive(false);
				break;
		}
	}
	
	/// <summary>
	/// Only SELL mode reacts: the costume is removed from the picks, the total is recomputed, and
	/// the sell button is locked again once no pick remains.
	/// </summary>
	public void OnUnclickCostumeInfo(OwnedCostumeDefinition def)
	{
		switch(Mode)
		{
			case CostumeInfo.COSTUME_INFO_MODE.NORMAL:
				break;
				
			case CostumeInfo.COSTUME_INFO_MODE.SELL:
				_sellItemList.Remove(def);
				foreach(CostumeViewItem item in _costumeViewList)
				{
					item.CheckSellCostume(_sellItemList);
				}
				
				int sellingAmount = 0;
				foreach(OwnedCostumeDefinition costumeDef in PlayerInfo.Shared.ownCostumes)
				{
					if( _sellItemList.Contains(costumeDef) )
					{
						sellingAmount += costumeDef.Definition.SellPrice;
					}
				}
				
				_txtSellAmount.text = sellingAmount.ToString();
				
				if(_sellItemList.Count == 0)
				{
					_goSellBtn.SetActive(false);
					_goSellLock.SetActive(true);
				}
				break;
		}
	}
	
	/// <summary>
	/// IndexOf gives -1 for a unit not in the list, and that index locks equipping. Each bound row
	/// gets new flags, and the preview is rebuilt on the clicked unit.
	/// </summary>
	public void OnClickPreview(BattleUnitDefinition def)
	{
		int selectedIndex = _sortedUnitDefList.IndexOf(def);
		SelectedUnitIndex = selectedIndex;
		
		foreach(CostumeWearableCharItem item in _costumeWearCharList)
		{
			if(item.Definition != null)
			{
				item.IsWearing	= WearedUnitDef != null && (item.Definition.key == WearedUnitDef.key);
				item.IsOn		= (item.Definition.key == def.key);
			}
		}
		
		SetCostumeUnit(SelectedCostumeDef, def);
	}

	private void OnClickLock()
	{
		OnLockCostumeInfo(SelectedCostumeDef);
	}

	/// <summary>
	/// Sends only the costume ID. The resulting lock state comes back in the response and is
	/// applied by HandleResponse.
	/// </summary>
	public void OnLockCostumeInfo(OwnedCostumeDefinition def)
	{
		if( def == null )
			return;
		
		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("costumeid", def.ID);
	
		NetCommunicator.NewRequest("set_costume_lock", param, "costume_lock"
			,null
			,HandleResponse).Call();
	}

	/// <summary>
	/// Reads lock_stat, which defaults to false, and the costume ID from the response. It writes
	/// the state onto the LocalDatabase definition and puts that definition into every matching
	/// slot of the sorted list. If the updated costume is selected, the lock display changes too.
	/// Each row is then refreshed with the definition.
	/// </summary>
	private void HandleResponse(NetCommunicator.Response res)
	{
		if(res.IsSucceed && res.JsonHash.ContainsKey("set_costume_lock"))
		{
			Hashtable bag = res.JsonHash["set_costume_lock"] as Hashtable;
			
			bool costumelock = false;
			if( bag.ContainsKey("lock_stat") )
			{
				costumelock = (bool)bag["lock_stat"];
			}
			
			string costumeid = null;
			if( bag.ContainsKey("costumeid") )
			{
				costumeid = (string)bag["costumeid"];
			}
			
			OwnedCostumeDefinition costumeDef = LocalDatabase.Shared.GetDefinition<OwnedCostumeDefinition>(costumeid);

			if(costumeDef != null)
			{
				costumeDef.SellLock = costumelock;
			}
			
			for(int i=0; i<_sortedCostumeDefList.Count; ++i)
			{
				if(_sortedCostumeDefList[i].ID == costumeid)
				{
					_sortedCostumeDefList[i] = costumeDef;
					
					if(SelectedCostumeIndex == i)
					{
						// Clearing the cache makes SelectedCostumeDef return the replaced entry.
						_selectedCostumeDef = null;
						SetCostumePreviewLock(costumelock);
					}
				}
			}
			
			foreach(CostumeViewItem item in _costumeViewList)
			{
				item.Refresh(costumeDef);
			}
		}
	}
	
	public void Refresh()
	{
		_activeIncreaseInventoryView = true;
		SetCurrentMode(CostumeInfo.COSTUME_INFO_MODE.NORMAL);
		
		// Refresh list
		if(_classTabbarToggleGroup.SelectedIndex != 0)
		{
			_classTabbarToggleGroup.SelectedIndex = 0;
		}
		else
		{
			SortAndSetCostumeViews(UnitSortType.All);
		}
		
		LocalNewController.Shared.Refresh();
		UpdateNew();
	}
	
	/// <summary>
	/// Keeps one flag per class value from 0 to 5. Any owned costume still marked new sets the flag
	/// for its class. For example, a new costume of class 2 turns on both _goClassTabNew[2] and
	/// _goClassTabNew2[2].
	/// </summary>
	public void UpdateNew()
	{
		bool[] hasNewCostume = new bool[6];
		
		for(int i = 0, cnt = PlayerInfo.Shared.ownCostumes.Count; i < cnt; i++)
		{
			if(!hasNewCostume[(int)PlayerInfo.Shared.ownCostumes[i].Definition.classType] && 
				LocalNewController.Shared.IsNew(LocalNewController.NewType.Costume, PlayerInfo.Shared.ownCostumes[i].ID))
			{
				hasNewCostume[(int)PlayerInfo.Shared.ownCostumes[i].Definition.classType] = true;
			}
		}
		
		for(int i = 0; i < 6; i++)
		{
			_goClassTabNew[i].SetActive(hasNewCostume[i]);
			_goClassTabNew2[i].SetActive(hasNewCostume[i]);
		}
	}
	
	#endregion
}

/*
 * Runs the collection popup, which lists characters in destiny, legendary, adventurer and limited
 * sections inside a recycled scroll of six pooled rows. Awake reads the collected keys, registers
 * the row pool and sorts the cached definition lists. Init grabs the rows and routes row refreshes
 * to OnScrollItemUpdate. A toggle tab then rebuilds the section lists for all characters or for
 * one class. SetScrollItem registers row heights in the same order that OnScrollItemUpdate uses to
 * turn a row index back into units. Parallel navigation lists hold whole upgrade chains for paging
 * in the detail popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectionUIManager : Popup
{
	const float kSPLIT_LINE_SIZE = 100f;
	const float kITEM_SIZE = 135f;
	const float kSPLITLINE_HERO_COMMENT_WIDTH = 750f;
	
	/// <summary>
	/// Init grabs exactly this many rows, and the recycle container reuses them for every visible
	/// row.
	/// </summary>
	public const string kHERO_ITEM_UI_POOL_KEY = "collection.item.ui.pool";
	public const int kHERO_ITEM_UI_POOL_COUNT = 6;

	/// <summary>
	/// Read once in Awake; decides lock state, new badges and the collected count.
	/// </summary>
	public List<string> collectedUnitIDList;
	
	public List<CollectionScrollItem> scrollItemList = new List<CollectionScrollItem>();
	
	public tk2dUIScrollableArea scrollArea;
	public RecycleScrollContainer recycleScroll;
	public tk2dUIToggleButtonGroup toggleBtnGroup;
	
	public tk2dTextMesh txtUnitCount;
	public tk2dTextMesh txtDesc;
	
	/// <summary>
	/// Lists for the detail popup; each holds every listed character of a section plus its whole
	/// upgrade chain, so the popup can page through them.
	/// </summary>
	List<BattleCharacterDefinition> navigateAdventurerList = new List<BattleCharacterDefinition>();
	List<BattleCharacterDefinition> navigateHeroList = new List<BattleCharacterDefinition>();
	List<BattleCharacterDefinition> navigateDestinyHeroList = new List<BattleCharacterDefinition>();
	List<BattleCharacterDefinition> navigateLimitedHeroList = new List<BattleCharacterDefinition>();
	
	
	/// <summary>
	/// Starting units of the displayed rows; their counts fix how many rows SetScrollItem registers
	/// and how OnScrollItemUpdate decodes a row index.
	/// </summary>
	List<BattleCharacterDefinition> adventurerList = new List<BattleCharacterDefinition>();
	List<BattleCharacterDefinition> heroList = new List<BattleCharacterDefinition>();
	List<BattleCharacterDefinition> destinyList = new List<BattleCharacterDefinition>();
	List<BattleCharacterDefinition> limitedHighList = new List<BattleCharacterDefinition>();
	List<BattleCharacterDefinition> limitedLowList = new List<BattleCharacterDefinition>();
	
	/// <summary>
	/// The pool must exist before Init grabs from it, and the cached lists are sorted before any
	/// section list is built from them.
	/// </summary>
	void Awake()
	{
		collectedUnitIDList = CollectionData.Get().UnitIDList;
		
		Pooling(ResourceManager.Shared.defaultPoolManager);
		this.Sort();
	}
	
	void Start()
	{
		// Reports entering the collection to the analytics manager.
		EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Collection_Enter, EventAnalysisManager.EPARAM_TYPE.Collection);
	}

	
	// Use this for initialization
	public override void Init()
	{
		// Builds the popup: it grabs the pooled rows into the recycle container and hooks their
		// refresh before the first list is built. It then selects tab 0, matching the
		// SetAllUnitList call.
		AudioManager.Shared.Play("SND_MENU_QUEST", false);
		
		txtDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_COLLECTION_MAX_LEVEL_BONUS_DESC"), GlobalSettingData.Shared.MaxLevelRewardNum.ToString());
		
		for( int i = 0 ; i < kHERO_ITEM_UI_POOL_COUNT ; ++i ) {
			RecycleScrollItem item = ResourceManager.Shared.GrabPoolObject(kHERO_ITEM_UI_POOL_KEY).GetComponent<RecycleScrollItem>();
			this.recycleScroll.AddItemObject(item);
			
			CollectionScrollItem itemInfo = item.GetComponent<CollectionScrollItem>();
			itemInfo.SetOwner( this );
			scrollItemList.Add( itemInfo );
		}
		
		this.recycleScroll.onUpdateItem = OnScrollItemUpdate;
		
		toggleBtnGroup.SelectedIndex = 0;
		this.SetAllUnitList();
	}
	
	/// <summary>
	/// Clears the lists, returns every grabbed row to the pool, then removes the popup.
	/// </summary>
	public override void Exit()
	{
		ClearAll();

		foreach( var item in scrollItemList ) {
			item.gameObject.ReleasePoolItem();
		}
		
		PopupUIManager.Shared.ListPop(this, true);
	}
	
	/// <summary>
	/// Every list is filled by appending, so each rebuild must start here.
	/// </summary>
	public void ClearAll()
	{
		navigateAdventurerList.Clear();
		navigateHeroList.Clear();
		navigateDestinyHeroList.Clear();
		navigateLimitedHeroList.Clear();
		
		adventurerList.Clear();
		heroList.Clear();
		destinyList.Clear();
		limitedHighList.Clear();
		limitedLowList.Clear();
	}
	
	void Sort()
	{
		// Sorts the full list and each per-class list with SimpleSort, so the sections come out in
		// that order.
		EtcUtils.InsertionSort(DataCaches.AllHeroList, SimpleSort);
		Dictionary<UnitClassType, List<BattleCharacterDefinition>> heroType = DataCaches.CharacterDefByClass;
		foreach( List<BattleCharacterDefinition> list in heroType.Values ) {
			list.Sort(SimpleSort);
		}
	}
	

	/// <summary>
	/// Higher grade first, then lower class enum value, then lower HeroNum; for example, grade 5
	/// comes before grade 4, and at equal grade and class HeroNum 3 comes before HeroNum 7.
	/// </summary>
	static int SimpleSort(BattleCharacterDefinition char1, BattleCharacterDefinition char2)
	{
		if (char1.grade != char2.grade)
		{
			return char2.grade.CompareTo(char1.grade);
		}
		else if (char1.battleClass.unitClassType != char2.battleClass.unitClassType)
		{
			return char1.battleClass.unitClassType.CompareTo(char2.battleClass.unitClassType);
		}
		return (char1.HeroNum.CompareTo(char2.HeroNum));
	}
	
	
	/// <summary>
	/// Rebuilds every section for one class; the counter shows collected units of this class over
	/// the class size.
	/// </summary>
	public void SetUnitList( UnitClassType type )
	{
		ClearAll();
		
		List<BattleCharacterDefinition> list = DataCaches.CharacterDefByClass[type];
		int count = list.Count;
		int collectCount = 0;
		BattleCharacterDefinition unit = null;
		List<BattleCharacterDefinition> limitedAgain = new List<BattleCharacterDefinition>();
		
		{
			for( int i = 0 ; i < count ; ++i )
			{
				unit = list[i];
				
				if( collectedUnitIDList.Contains(unit.keyname) ) {
					++collectCount;
				}
				
				switch( unit.unitRarityType )
				{
				case UnitRarityType.ADVENTURER :
					adventurerList.Add(unit);
					navigateAdventurerList.Add(unit);
					break;
					
				case UnitRarityType.LEGENDARY :
					// Only grade 4 legendary units start a displayed entry; other grades reach the
					// navigation list only through a chain.
					if( unit.grade == 4 ) {
						heroList.Add(unit);
						BattleCharacterDefinition chainUnit = unit;
						// Adds the current unit and loads its upgrade target, stopping once the
						// loaded definition has no target; that last one is added after the loop.
						// For A→B→C where C has no target, this adds A, B, C.
						do {
							navigateHeroList.Add(chainUnit);
							chainUnit = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(chainUnit.upgradeTargetCharacterID);
						} while( !string.IsNullOrEmpty(chainUnit.upgradeTargetCharacterID) );
						navigateHeroList.Add(chainUnit);
					}
					break;
					
				case UnitRarityType.DESTINY :
					// Destiny entries start at grade 1.
					if( unit.grade == 1 ) {
						destinyList.Add(unit);
						BattleCharacterDefinition chainUnit = unit;
						do {
							navigateDestinyHeroList.Add(chainUnit);
							chainUnit = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(chainUnit.upgradeTargetCharacterID);
						} while( !string.IsNullOrEmpty(chainUnit.upgradeTargetCharacterID) );
						navigateDestinyHeroList.Add(chainUnit);
					}
					break;
					
				case UnitRarityType.LIMITED :
					// Grade 4 limited units get paired rows with chains, lower grades get six-slot
					// rows, and grades above 4 are not listed.
					if( unit.grade == 4 ) {
						limitedHighList.Add(unit);
						BattleCharacterDefinition chainUnit = unit;
						do {
							navigateLimitedHeroList.Add(chainUnit);
							chainUnit = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(chainUnit.upgradeTargetCharacterID);
						} while( !string.IsNullOrEmpty(chainUnit.upgradeTargetCharacterID) );
						navigateLimitedHeroList.Add(chainUnit);
					}
					else if( unit.grade < 4 ) {
						limitedLowList.Add(unit);
						limitedAgain.Add(unit);
					}
					break;
				}
			}
		}
		
		// Low limited units go after every high chain, so the popup pages through the high chains
		// first.
		foreach( var itemInfo in limitedAgain ) {
			navigateLimitedHeroList.Add( itemInfo );
		}
		
		this.txtUnitCount.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_COLLECTION_GET_NUMBER"), collectCount, count);
		this.SetScrollItem();
	}

	/// <summary>
	/// Same grouping as SetUnitList, over every character; the counter shows all collected keys
	/// over the full character count.
	/// </summary>
	void SetAllUnitList()
	{
		ClearAll();
		
		List<BattleCharacterDefinition> limitedAgain = new List<BattleCharacterDefinition>();
		
		foreach( var unit in DataCaches.AllHeroList )
		{
			switch( unit.unitRarityType )
			{
			case UnitRarityType.ADVENTURER :
				adventurerList.Add(unit);
				navigateAdventurerList.Add(unit);
				break;
				
			case UnitRarityType.LEGENDARY :
				if( unit.grade == 4 ) {
					heroList.Add(unit);
					
					BattleCharacterDefinition chainUnit = unit;
					do {
						navigateHeroList.Add( chainUnit );
						chainUnit = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(chainUnit.upgradeTargetCharacterID);
					} while( !string.IsNullOrEmpty( chainUnit.upgradeTargetCharacterID) );
					
					navigateHeroList.Add( chainUnit );
				}
				break;
			case UnitRarityType.DESTINY :
				if( unit.grade == 1 ) {
					destinyList.Add(unit);
					BattleCharacterDefinition chainUnit = unit;
					do {
						navigateDestinyHeroList.Add(chainUnit);
						chainUnit = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(chainUnit.upgradeTargetCharacterID);
					} while( !string.IsNullOrEmpty(chainUnit.upgradeTargetCharacterID) );
					navigateDestinyHeroList.Add(chainUnit);
				}
				break;
			case UnitRarityType.LIMITED :
				if( unit.grade == 4 ) {
					limitedHighList.Add(unit);
					
					BattleCharacterDefinition chainUnit = unit;
					do {
						navigateLimitedHeroList.Add(chainUnit);
						chainUnit = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(chainUnit.upgradeTargetCharacterID);
					} while( !string.IsNullOrEmpty(chainUnit.upgradeTargetCharacterID) );
					
					navigateLimitedHeroList.Add( chainUnit );
				}
				else if( unit.grade < 4 ){
					limitedLowList.Add(unit);
					limitedAgain.Add(unit);
				}
				break;
			}
		}
		
		foreach( var itemInfo in limitedAgain ) {
			navigateLimitedHeroList.Add( itemInfo );
		}
		
		this.txtUnitCount.text = string.Format ("{0} {1}/{2}", 
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_COLLECTION_GET_NUMBER"),
			this.collectedUnitIDList.Count, 
			DataCaches.AllHeroList.Length
			);
		this.SetScrollItem();
	}
	
	/// <summary>
	/// Registers one height per row: destiny gets one row per unit, hero and high limited sections
	/// two units per row, adventurer and low limited sections six per row. The first row of each
	/// section adds the split height, and the first destiny row also adds the bar. For example, 2
	/// destiny units and 3 heroes give 287, 138, 249, 138.
	/// </summary>
	void SetScrollItem()
	{
		recycleScroll.ClearItemInfo();
		
		int index = 0;
		foreach( var item in destinyList ) {
			recycleScroll.AddItemInfo(CollectionScrollItem._COLLECTION_ITEM_HEIGHT + (index == 0 ? CollectionScrollItem._COLLECTION_SPLIT_HEIGHT + CollectionScrollItem._COLLECTION_DESC_HEIGHT : 0f));
			++index;
		}
		
		index = 0;
		foreach( var item in heroList ) {
			if( index % 2 == 0 ) {
				recycleScroll.AddItemInfo(CollectionScrollItem._COLLECTION_ITEM_HEIGHT + (index == 0 ? CollectionScrollItem._COLLECTION_SPLIT_HEIGHT : 0f));
			}
			++index;
		}
		index = 0;
		foreach( var item in adventurerList ) {
			if( index % 6 == 0 ) {
				recycleScroll.AddItemInfo(CollectionScrollItem._COLLECTION_ITEM_HEIGHT + (index == 0 ? CollectionScrollItem._COLLECTION_SPLIT_HEIGHT : 0f));
			}
			++index;
		}
		index = 0;
		foreach( var item in limitedHighList ) {
			if( index % 2 == 0 ) {
				recycleScroll.AddItemInfo(CollectionScrollItem._COLLECTION_ITEM_HEIGHT + (index == 0 ? CollectionScrollItem._COLLECTION_SPLIT_HEIGHT : 0f));
			}
			++index;
		}
		index = 0;
		foreach( var item in limitedLowList ) {
			// Low limited rows carry the split only when there is no high limited row to carry it.
			if( limitedHighList.Count == 0 ) {
				if( index % 6 == 0 ) {
					recycleScroll.AddItemInfo(CollectionScrollItem._COLLECTION_ITEM_HEIGHT + (index == 0 ? CollectionScrollItem._COLLECTION_SPLIT_HEIGHT : 0f)); // 한정던전 레벨 미달성 분리선
				}
			}
			else {
				if( index % 6 == 0 ) {
					recycleScroll.AddItemInfo(CollectionScrollItem._COLLECTION_ITEM_HEIGHT);
				}
			}

			++index;
		}
		
		// After Reset, the container's total size becomes the content length and the view jumps to
		// the top.
		recycleScroll.Reset();
		scrollArea.ContentLength = recycleScroll._scrollSize;
		scrollArea.scrollBar.Value = 0;
	}

	/// <summary>
	/// Decodes the flat row index by subtracting each earlier section's row count. With 2 destiny
	/// units, 3 heroes and 7 adventurers, row 4 becomes 2, and hero index 4 is not below 3.
	/// Subtracting two hero rows gives 0, so the row shows the split plus adventurers 0 to 5; row 5
	/// shows adventurer 6 alone.
	/// </summary>
	void OnScrollItemUpdate( RecycleScrollItem item )
	{
		CollectionScrollItem SI = item.GetComponent<CollectionScrollItem>();
		SI.Index = item._info._index;
		// The row is reused, so it is cleared before any Set call.
		SI.Clear();
		
		int index = SI.Index;
		if( index < destinyList.Count ) {
			// The very first row also carries the bar; tab k above 0 stands for class enum value k
			// - 1.
			if( index == 0 ) {
				if( toggleBtnGroup.SelectedIndex == 0 ) {
					SI.SetDescBarAll();
				}
				else {
					SI.SetDescBarClass((UnitClassType)(toggleBtnGroup.SelectedIndex - 1));
				}
				SI.SetSplit("TEXT_COLLECTION_CAT_DHERO", "TEXT_COLLECTION_CAT_DHERO_DESC");
			}
			SI.SetDestinyUnit( destinyList[index], collectedUnitIDList );
		}
		else {
			index -= destinyList.Count;
			
			int hIndex = index*2;
			if( hIndex < heroList.Count ) {
				if( hIndex == 0 ) {
					SI.SetSplit("TEXT_COLLECTION_CAT_HERO", "TEXT_COLLECTION_CAT_HERO_DESC");
				}
				if( hIndex+1 < heroList.Count ) {
					SI.SetHeroUnit( heroList[hIndex], heroList[hIndex+1], collectedUnitIDList );
				}
				else {
					SI.SetHeroUnit( heroList[hIndex], null, collectedUnitIDList );
				}
			}
			else {
				// Hero rows = ceil(count / 2); for example, 3 heroes take 2 rows.
				index -= heroList.Count/2 + heroList.Count%2;
				
				int aIndex = index*6;
				if( aIndex < adventurerList.Count ) {
					if( aIndex == 0 ) {
						SI.SetSplit("TEXT_COLLECTION_CAT_ADV", "TEXT_COLLECTION_CAT_ADV_DESC");
					}
					SI.SetAdventureUnit( adventurerList, aIndex, collectedUnitIDList );
				}
				else {
					index -= adventurerList.Count/6 + (adventurerList.Count%6 == 0 ? 0 : 1);
					
					int hhIndex = index*2;
					if( hhIndex < limitedHighList.Count ) {
						if( hhIndex == 0 ) {
							SI.SetSplit("TEXT_COLLECTION_CAT_LIMITED", "TEXT_COLLECTION_CAT_LIMITED_DESC");
						}
						if( hhIndex+1 < limitedHighList.Count ) {
							SI.SetHeroUnit( limitedHighList[hhIndex], limitedHighList[hhIndex+1], collectedUnitIDList );
						}
						else {
							SI.SetHeroUnit( limitedHighList[hhIndex], null, collectedUnitIDList );
						}
					}
					else {
						index -= limitedHighList.Count/2 + limitedHighList.Count%2;
						
						int llIndex = index*6;
						if( llIndex < limitedLowList.Count ) {
							// Same rule as SetScrollItem, so the row contents match the registered
							// height.
							if( limitedHighList.Count == 0 && llIndex == 0 ) {
								SI.SetSplit("TEXT_COLLECTION_CAT_LIMITED", "TEXT_COLLECTION_CAT_LIMITED_DESC"); // 한정 던전 레벨 미달성 분리선 
							}
							SI.SetAdventureUnit( limitedLowList, llIndex, collectedUnitIDList );
						}
					}
				}
			}
		}
	}
	
	public List<string> GetCollectedUnitIDList()
	{
		return this.collectedUnitIDList;
	}

	void tk2dEvent_Exit(){
		this.Exit();
	}
    
    void OnToggleBtn(tk2dUIToggleButtonGroup toggleBtnGroup)
    {
		// Tab 0 rebuilds everything; tab k rebuilds class k - 1.
		if( toggleBtnGroup.SelectedIndex == 0 ) {
			this.SetAllUnitList();
		}
		else {
			this.SetUnitList((UnitClassType)(toggleBtnGroup.SelectedIndex - 1));
		}
    }
    
    public void OnDetailBtnClick( BattleCharacterDefinition def )
    {
		List<BattleCharacterDefinition> naviUnitList;
		
		// Picks the navigation list by rarity; any rarity not named here uses the adventurer list.
		if( def.unitRarityType == UnitRarityType.DESTINY ) {
			naviUnitList = navigateDestinyHeroList;
		}
		else if( def.unitRarityType == UnitRarityType.LEGENDARY ) {
			naviUnitList = navigateHeroList;
		}
		else if( def.unitRarityType == UnitRarityType.LIMITED ) {
			naviUnitList = navigateLimitedHeroList;
		}
		else  {
			naviUnitList = navigateAdventurerList;
		}
		
		CollectionDetail popup = PopupUIManager.Shared.CreatePopup(PopupType.CollectionDetailUI, true).GetComponent<CollectionDetail>();
        // When the detail popup closes, badges are recomputed on every row.
        popup._onExit = delegate() { RefreshNew(); };
		// With fewer than two entries there is nothing to page, so the popup gets no list and
		// index -1.
		if( naviUnitList.Count > 1 ) {
			popup.SetPopup( def, naviUnitList, naviUnitList.IndexOf(def) );
		}
		else {
			popup.SetPopup( def, null, -1 );
		}
		
		// A collected character opened here is recorded in LocalNewController's Collection old
		// list.
		if( collectedUnitIDList.Contains(def.keyname) ) {
			LocalNewController.Shared.AddOldList( LocalNewController.NewType.Collection, new string[]{def.keyname} );
		}
    }
    
    void RefreshNew()
    {
		foreach( var item in scrollItemList ) {
			item.RefreshNew( collectedUnitIDList );
		}
    }
    
    static GameObjectPoolManager.GameObjectNewDelegate dot;
    
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        // Registers the row pool only once per pool manager. Each row is instantiated from the
        // resource at ResourceKey, and six are created up front.
        if( !pool_manager.ExistPoolContext(kHERO_ITEM_UI_POOL_KEY) )
        {
			GameObjectPoolManager.PoolContext pc = pool_manager.GetOrNewPoolContext(kHERO_ITEM_UI_POOL_KEY);
            pc.ResourceKey = "UI/Collection/CollectionScrollItem";
            pc.UserTag = null;
            pc.OnGrabItem += HandlePool_OnGrabItem;
            pc.OnReleaseItem += HandlePool_OnReleaseItem;
            pc.InstantiateFunc = 
                (GameObjectPoolManager.PoolContext _c) => 
                {
                    GameObject item = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                    return item;
                };
            pc.Pooling(kHERO_ITEM_UI_POOL_COUNT);
        }
	}
	
    /// <summary>
    /// Released rows are detached from their parent and hidden; grabbed rows are shown again.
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
}

/*
 * Shows a popup that lists every hero-type weapon in a recycled scroll view, grouped into sections
 * and marked by whether the player has collected it. Awake registers the row pool and keeps only
 * HERO definitions; Init grabs the pooled rows, hooks the row callback, sorts and fills the lists
 * for the first tab. SetAllWeaponList or SetWeaponList splits weapons into display lists (one per
 * section) and navigate lists (paging in the detail popup), then SetScrollItem adds one height per
 * row. OnScrollItemUpdate maps a row index back to a section with the same per-row counts, so
 * those two methods must stay in step.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WeaponCollectionUIManager : Popup
{
	public List<string> collectedWeaponIDList;
	public BattleWeaponDefinition[] allWeaponList;
	public tk2dUIScrollableArea scrollArea;
	public RecycleScrollContainer recycleScroll;
	public tk2dUIToggleButtonGroup toggleBtnGroup;
	public tk2dTextMesh txtWeaponCount;
	
	/// <summary>
	/// Height of a section header; it is added to the first row of each section in SetScrollItem.
	/// </summary>
	private const float kSPLIT_LINE_SIZE = 100f;
	/// <summary>
	/// Evaluates to 135; every row is registered as 135 + 3 = 138 before any header height is
	/// added.
	/// </summary>
	private const float kITEM_SIZE = (kSPLIT_LINE_SIZE + 35f);
	
	#region for pool methods
	
	public const string kWEAPON_ITEM_UI_POOL_KEY = "waepon.collection.item.ui.pool";
	public const int kWEAPON_ITEM_UI_POOL_COUNT = 6; // scroll view 안의 아이템 갯수, 6 개면 충분하다.
	
	/// <summary>
	/// Returns early when the pool context already exists, so reopening the popup does not attach
	/// the grab and release handlers a second time. Otherwise it sets the prefab path, the two
	/// handlers and a factory that loads and instantiates the prefab, then creates the pooled
	/// objects up front.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		if (pool_manager.ExistPoolContext(kWEAPON_ITEM_UI_POOL_KEY))
			return ;
		
		var _context = pool_manager.GetOrNewPoolContext(kWEAPON_ITEM_UI_POOL_KEY, null, null);
		_context.ResourceKey = "UI/WeaponCollection/WeaponCollectionScrollItem";
		_context.UserTag = null;
		_context.OnGrabItem += HandlePool_OnGrabItem; // GameObject 를 grab 하는 시점에 붙여줄 핸들러.
		_context.OnReleaseItem += HandlePool_OnReleaseItem; // GameObject 를 release 하는 시점에 떼어낼 핸들러.
		_context.InstantiateFunc = (GameObjectPoolManager.GameObjectNewDelegate) ((GameObjectPoolManager.PoolContext _c) => {
			var _res = Resources.Load(_c.ResourceKey);
			var _obj = UnityEngine.Object.Instantiate(_res) as GameObject;
			return _obj;
		});
		
		_context.Pooling(kWEAPON_ITEM_UI_POOL_COUNT);
	}
	
	private static void HandlePool_OnReleaseItem(GameObject go)
	{
		// Detaching moves the row out of the popup's hierarchy, so destroying the popup does not
		// destroy the pooled object along with it.
		go.transform.parent = null; // this is important
		go.SetActive(false);
	}
	
	private static void HandlePool_OnGrabItem(GameObject go)
	{
		go.SetActive(true);
	}
	
	#endregion for pool methods
	
	public List<WeaponCollectionScrollItem> scrollItemList = new List<WeaponCollectionScrollItem>();
	void Awake()
	{
		// Exposes this instance through the static Shared property until OnDestroy clears it.
		_shared = this;
		
		Pooling(ResourceManager.Shared.defaultPoolManager); // 풀 생성.
		
		// Keynames of collected weapons; every collected/uncollected check in this class uses
		// Contains on this list.
		collectedWeaponIDList = WeaponCollectionData.Get().WeaponIDList;
		var _def_list = LocalDatabase.Shared.GetDefinitions<BattleWeaponDefinition>();
		var _len = _def_list.Length;
		// Two passes over the definitions: the first counts HERO weapons to size the array
		// exactly, the second copies them in database order. Sort() reorders them later in Init.
		var _hero_count = 0;
		for (int i = 0; i < _len; i++)
		{
			if (_def_list[i].type != BattleWeaponDefinition.WeaponType.HERO)
				continue;
			
			_hero_count++;
		}
		allWeaponList = new BattleWeaponDefinition[_hero_count];
		var _cursor = 0;
		for (int i = 0; i < _len; i++)
		{
			if (_def_list[i].type != BattleWeaponDefinition.WeaponType.HERO)
				continue;
			
			allWeaponList[_cursor++] = _def_list[i];
		}
	}
	
	public void OnDestroy()
	{
		_shared = null;
	}
	
	/// <summary>
	/// Lists the detail popup pages through. The legendary and limited lists also hold each
	/// weapon's upgrade chain, so they can be longer than the lists shown in the scroll.
	/// </summary>
	private List<BattleWeaponDefinition> navigateNormalList = new List<BattleWeaponDefinition>();
	private List<BattleWeaponDefinition> navigateAntiqueList = new List<BattleWeaponDefinition>();
	private List<BattleWeaponDefinition> navigateLegendaryList = new List<BattleWeaponDefinition>();
	private List<BattleWeaponDefinition> navigateBaitList = new List<BattleWeaponDefinition>();
	private List<BattleWeaponDefinition> navigateLimitedList = new List<BattleWeaponDefinition>();
	
	/// <summary>
	/// Display lists, one per scroll section in this order: legendary, antique, normal, bait,
	/// limited. Limited is split into grade-4 LEGEND weapons (two per row) and the others (six per
	/// row).
	/// </summary>
	private List<BattleWeaponDefinition> normalList = new List<BattleWeaponDefinition>();
	private List<BattleWeaponDefinition> antiqueList = new List<BattleWeaponDefinition>();
	private List<BattleWeaponDefinition> legendaryList = new List<BattleWeaponDefinition>();
	private List<BattleWeaponDefinition> baitList = new List<BattleWeaponDefinition>();
	private List<BattleWeaponDefinition> limitedHighList = new List<BattleWeaponDefinition>();
	private List<BattleWeaponDefinition> limitedLowList = new List<BattleWeaponDefinition>();
	
	static WeaponCollectionUIManager _shared = null;
	public static WeaponCollectionUIManager Shared
	{
		get { return _shared; }
	}
	
	public override void Init()
	{
		AudioManager.Shared.Play("SND_MENU_QUEST", false);
		
		// Grabs exactly the pooled count; the recycle scroll reuses these few row objects for
		// every row index.
		for (int i = 0; i < kWEAPON_ITEM_UI_POOL_COUNT; i++)
		{
			var _item_go = ResourceManager.Shared.GrabPoolObject(kWEAPON_ITEM_UI_POOL_KEY);
			var _item = _item_go.GetComponent<RecycleScrollItem>();
			recycleScroll.AddItemObject(_item);
			var _scroll_item = _item.GetComponent<WeaponCollectionScrollItem>();
			_scroll_item.SetOwner(this);
			scrollItemList.Add(_scroll_item);
		}
		recycleScroll.onUpdateItem = OnScrollItemUpdate;
		
		// Tab 0 is the all-weapons view. Sort runs first because the section lists keep
		// allWeaponList's order.
		toggleBtnGroup.SelectedIndex = 0;
		Sort();
		SetAllWeaponList();
	}
	
	/// <summary>
	/// Finds the section for a row by subtracting each earlier section's row count in turn.
	/// Example: 3 legendary (2 rows) and 7 antique (2 rows): row 3 becomes 3 - 2 = 1, cursor 6 &lt;
	/// 7, so it shows antique items from index 6. Row 4 becomes 2, cursor 12 ≥ 7, then 2 - 2 = 0
	/// selects the first normal row, which also gets the normal header. A row past every section
	/// stays cleared.
	/// </summary>
	void OnScrollItemUpdate(RecycleScrollItem item)
	{
		var _list_item = item.GetComponent<WeaponCollectionScrollItem>();
		_list_item.Index = item._info._index;
		_list_item.Clear();
		
		var _row_index = item._info._index;
		
		// Legendary rows hold two weapons, so row r starts at item 2r.
		var _global_index_start = _row_index * 2;
		if (_global_index_start < legendaryList.Count)
		{
			// 위에 제목 표시줄을 넣어 주어야 하는가?
			if (_row_index == 0)
			{
				// Only the very first row of the whole list gets the description bar.
				_list_item.SetDescBarAll();
				_list_item.SetSplit("TEXT_CLT_WEAPON_CAT_ULT", "TEXT_CLT_WEAPON_CAT_ULT_DESC");
			}
			
			// 아직 2개(한 줄) 전체를 표시해야 하는 경우.
			if (_global_index_start + 1 < legendaryList.Count)
			{
				_list_item.SetLegendWeapon(legendaryList[_global_index_start], legendaryList[_global_index_start+1], collectedWeaponIDList);
			}
			// 줄의 처음은 밟았으나, 줄의 마지막이 리스트 전체의 마지막 아이템 또는 마지막보다 이후.
			else
			{
				_list_item.SetLegendWeapon(legendaryList[_global_index_start], null, collectedWeaponIDList);
			}
		}
		else
			
		{
			// Skips the legendary rows, ceil(count / 2); for 3 weapons that is 1 + 1 = 2.
			_row_index -= ((legendaryList.Count / 2) + (legendaryList.Count % 2));
			var _global_index_cursor = _row_index * 6;
			if (_global_index_cursor < antiqueList.Count)
			{
				if (_global_index_cursor == 0)
				{
					_list_item.SetSplit("TEXT_CLT_WEAPON_CAT_OLD", "TEXT_CLT_WEAPON_CAT_OLD_DESC");
				}
				
				// The row is given the whole list and a start offset, and rows are counted as six
				// weapons each.
				_list_item.SetNormalWeapon(antiqueList, _global_index_cursor, collectedWeaponIDList);
			}
			else
			{
				// Skips ceil(count / 6) antique rows; 7 weapons gives 1 + 1 = 2.
				_row_index -= ((antiqueList.Count / 6) + (antiqueList.Count % 6 == 0 ? 0 : 1));
				_global_index_cursor = _row_index * 6;
				if (_global_index_cursor < normalList.Count)
				{
					if (_global_index_cursor == 0)
					{
						_list_item.SetSplit("TEXT_CLT_WEAPON_CAT_NORMAL", "TEXT_CLT_WEAPON_CAT_NORMAL_DESC");
					}
					
					_list_item.SetNormalWeapon(normalList, _global_index_cursor, collectedWeaponIDList);
				}
				else
				{
					_row_index -= ((normalList.Count / 6) + (normalList.Count % 6 == 0 ? 0 : 1));
					_global_index_cursor = _row_index * 6;
					if (_global_index_cursor < baitList.Count)
					{
						if (_global_index_cursor == 0)
						{
							_list_item.SetSplit("TEXT_CLT_WEAPON_CAT_BAIT", "TEXT_CLT_WEAPON_CAT_BAIT_DESC");
						}
						_list_item.SetNormalWeapon(baitList, _global_index_cursor, collectedWeaponIDList);
					}
					else
					{
						_row_index -= ((baitList.Count / 6) + (baitList.Count % 6 == 0 ? 0 : 1));
						
						// The grade-4 limited weapons are laid out two per row, like the legendary
						// section.
						var _limited_index_start = _row_index * 2;
						
						// 히든 수집 집이 상단에 있는가?
						if (_limited_index_start < limitedHighList.Count)
						{
							if (_limited_index_start == 0)
							{
								_list_item.SetSplit("TEXT_CLT_WEAPON_CAT_LIMITED", "TEXT_CLT_WEAPON_CAT_LIMITED_DESC");
							}
							// 아직 2개(한 줄) 전체를 표시해야 하는 경우.
							if (_limited_index_start + 1 < limitedHighList.Count)
							{
								_list_item.SetLegendWeapon(limitedHighList[_limited_index_start], limitedHighList[_limited_index_start+1], collectedWeaponIDList);
							}
							// 줄의 처음은 밟았으나, 줄의 마지막이 리스트 전체의 마지막 아이템 또는 마지막보다 이후.
							else
							{
								_list_item.SetLegendWeapon(limitedHighList[_limited_index_start], null, collectedWeaponIDList);
							}
						}
						else
						{
							_row_index -= ((limitedHighList.Count / 2) + (limitedHighList.Count % 2));
							_global_index_cursor = _row_index * 6;
							if (_global_index_cursor < limitedLowList.Count)
							{
								// The limited header goes on the low part only when no high rows
								// came first, matching the extra header height SetScrollItem adds
								// in that case.
								if (limitedHighList.Count == 0 && _global_index_cursor == 0)
								{
									_list_item.SetSplit("TEXT_CLT_WEAPON_CAT_LIMITED", "TEXT_CLT_WEAPON_CAT_LIMITED_DESC");
								}
								_list_item.SetNormalWeapon(limitedLowList, _global_index_cursor, collectedWeaponIDList);
							}
						}
					}
				}
			}
		}
	}
	
	public override void Exit()
	{
		// Clears the lists, then returns each row to the pool, where the release handler
		// deactivates and detaches it.
		ClearAll();
		foreach (var _item in scrollItemList)
			KyExtension.ReleasePoolItem(_item.gameObject);
		
		PopupUIManager.Shared.ListPop(this, true);
	}
	
	public void ClearAll()
	{
		navigateNormalList.Clear();
		navigateAntiqueList.Clear();
		navigateLegendaryList.Clear();
		navigateBaitList.Clear();
		navigateLimitedList.Clear();
		
		normalList.Clear();
		antiqueList.Clear();
		legendaryList.Clear();
		baitList.Clear();
		limitedHighList.Clear();
		limitedLowList.Clear();
	}
	
	public void Sort()
	{
		EtcUtils.InsertionSort(allWeaponList, SimpleSort);
	}
	
	/// <summary>
	/// Orders by grade descending, then category type ascending, then WeaponNum ascending; a grade
	/// 4 weapon always comes before a grade 3 one, whatever its number.
	/// </summary>
	static int SimpleSort(BattleWeaponDefinition weapon1, BattleWeaponDefinition weapon2)
	{
		if (weapon1.grade != weapon2.grade) return weapon2.grade.CompareTo(weapon1.grade);
		
		if (weapon1.category.categoryType != weapon2.category.categoryType) return weapon1.category.categoryType.CompareTo(weapon2.category.categoryType);
		
		return weapon1.WeaponNum.CompareTo(weapon2.WeaponNum);
	}
	
	/// <summary>
	/// Builds the sections for one category: counts the category's weapons and how many of them are
	/// collected for the label, collects and re-sorts them, then fills the lists the same way
	/// SetAllWeaponList does.
	/// </summary>
	public void SetWeaponList(UnitWeaponCategory type)
	{
		ClearAll();
		
		var _total_count = 0;
		var _collected_count = 0;
		for (int i = 0, iend = allWeaponList.Length; i < iend; ++i)
		{
			if (allWeaponList[i].category.categoryType == type)
			{
				++_total_count;
				if (collectedWeaponIDList.Contains(allWeaponList[i].keyname))
					++_collected_count;
			}
		}
		
		var _gather_list = new List<BattleWeaponDefinition>();
		for (int i = 0, iend = allWeaponList.Length; i < iend; ++i)
		{
			if (allWeaponList[i].category.categoryType != type)
				continue;
			
			_gather_list.Add(allWeaponList[i]);
		}
		_gather_list.Sort(SimpleSort);
		
		var _limited_bait = new List<BattleWeaponDefinition>();
		foreach (var weapon in _gather_list)
		{
			switch (weapon.Rarity)
			{
			case EWEAPON_RARITY_TYPE.NORMAL:
				normalList.Add(weapon);
				navigateNormalList.Add(weapon);
				break;
			case EWEAPON_RARITY_TYPE.ANTIQUE:
				antiqueList.Add(weapon);
				navigateAntiqueList.Add(weapon);
				break;
			case EWEAPON_RARITY_TYPE.LEGENDARY:
				// 전설 무기
				if (weapon.grade == 4)
				{
					legendaryList.Add(weapon);
					// Walks the upgrade chain from the grade-4 weapon through UpgradeTargetWeapon
					// until it is empty, adding every step, so the detail popup can page through
					// the upgraded forms.
					for (var it = weapon; true; it = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(it.UpgradeTargetWeapon))
					{
						navigateLegendaryList.Add(it);
						if (string.IsNullOrEmpty(it.UpgradeTargetWeapon)) break;
					}
				}
				break;
			case EWEAPON_RARITY_TYPE.BAIT:
				baitList.Add(weapon);
				navigateBaitList.Add(weapon);
				break;
			case EWEAPON_RARITY_TYPE.LIMITED:
				// A LIMITED weapon whose keyname contains LEGEND but whose grade is not 4 goes
				// into no list.
				if (weapon.grade == 4 && weapon.keyname.Contains("LEGEND"))
				{
					limitedHighList.Add(weapon);
					for (var it = weapon; true; it = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(it.UpgradeTargetWeapon))
					{
						navigateLimitedList.Add(it);
						if (string.IsNullOrEmpty(it.UpgradeTargetWeapon)) break;
					}
				}
				else if (!weapon.keyname.Contains("LEGEND"))
				{
					limitedLowList.Add(weapon);
					_limited_bait.Add(weapon);
				}
				break;
			}
		}
		// Low limited weapons are added to navigation only after all high chains, so the detail
		// popup pages through the chains first even when the sort puts them in between.
		foreach (var _weapon in _limited_bait)
		{
			navigateLimitedList.Add(_weapon);
		}
		
		txtWeaponCount.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEAPON_GET_NUMBER"), _collected_count, _total_count);
		
		SetScrollItem();
	}
	
	public void SetAllWeaponList()
	{
		ClearAll();
		
		var _limited_bait = new List<BattleWeaponDefinition>();
		foreach (var weapon in allWeaponList)
		{
			switch (weapon.Rarity)
			{
			case EWEAPON_RARITY_TYPE.NORMAL:
				normalList.Add(weapon);
				navigateNormalList.Add(weapon);
				break;
			case EWEAPON_RARITY_TYPE.ANTIQUE:
				antiqueList.Add(weapon);
				navigateAntiqueList.Add(weapon);
				break;
			case EWEAPON_RARITY_TYPE.LEGENDARY:
				// 전설 무기
				if (weapon.grade == 4)
				{
					legendaryList.Add(weapon);
					for (var it = weapon; true; it = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(it.UpgradeTargetWeapon))
					{
						navigateLegendaryList.Add(it);
						if (string.IsNullOrEmpty(it.UpgradeTargetWeapon)) break;
					}
				}
				break;
			case EWEAPON_RARITY_TYPE.BAIT:
				baitList.Add(weapon);
				navigateBaitList.Add(weapon);
				break;
			case EWEAPON_RARITY_TYPE.LIMITED:
				if (weapon.grade == 4 && weapon.keyname.Contains("LEGEND"))
				{
					limitedHighList.Add(weapon);
					for (var it = weapon; true; it = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(it.UpgradeTargetWeapon))
					{
						navigateLimitedList.Add(it);
						if (string.IsNullOrEmpty(it.UpgradeTargetWeapon)) break;
					}
				}
				else if (!weapon.keyname.Contains("LEGEND"))
				{
					limitedLowList.Add(weapon);
					_limited_bait.Add(weapon);
				}
				break;
			}
		}
		foreach (var _weapon in _limited_bait)
		{
			navigateLimitedList.Add(_weapon);
		}
		
		// Unlike SetWeaponList, the count shown here is the full size of the collected list over
		// the number of hero weapons.
		txtWeaponCount.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEAPON_GET_NUMBER") + " " + collectedWeaponIDList.Count + "/" + allWeaponList.Length;
		
		SetScrollItem();
	}
	
	/// <summary>
	/// Adds one height per row in the same section order and per-row counts that OnScrollItemUpdate
	/// uses. Each row is 138, and a section's first row adds its header: 287 for legendary (138 +
	/// 100 + 49) and 249 for the others (138 + 100 + 11).
	/// </summary>
	void SetScrollItem()
	{
		recycleScroll.ClearItemInfo();
		
		int count = 0;
		foreach (var weapon in legendaryList)
		{
			if (count % 2 == 0)
			{
				recycleScroll.AddItemInfo(kITEM_SIZE + 3f + (count == 0 ? (kSPLIT_LINE_SIZE + 49f) : 0f));
			}
			++count;
		}
		count = 0;
		foreach (var weapon in antiqueList)
		{
			if (count % 6 == 0)
			{
				recycleScroll.AddItemInfo(kITEM_SIZE + 3f + (count == 0 ? (kSPLIT_LINE_SIZE + 11f) : 0f));
			}
			++count;
		}
		count = 0;
		foreach (var weapon in normalList)
		{
			if (count % 6 == 0)
			{
				recycleScroll.AddItemInfo(kITEM_SIZE + 3f + (count == 0 ? (kSPLIT_LINE_SIZE + 11f) : 0f));
			}
			++count;
		}
		count = 0;
		foreach (var weapon in baitList)
		{
			if (count % 6 == 0)
			{
				recycleScroll.AddItemInfo(kITEM_SIZE + 3f + (count == 0 ? (kSPLIT_LINE_SIZE + 11f) : 0f));
			}
			++count;
		}
		count = 0;
		foreach (var weapon in limitedHighList)
		{
			if (count % 2 == 0)
			{
				recycleScroll.AddItemInfo(kITEM_SIZE + 3f + (count == 0 ? (kSPLIT_LINE_SIZE + 11f) : 0f));
			}
			++count;
		}
		count = 0;
		foreach (var weapon in limitedLowList)
		{
			// Low limited rows get header height only when there are no high limited rows, because
			// otherwise the header already sits on the first high row.
			if (limitedHighList.Count == 0)
			{
				if (count % 6 == 0)
				{
					recycleScroll.AddItemInfo(kITEM_SIZE + 3f + (count == 0 ? (kSPLIT_LINE_SIZE + 11f) : 0f));
				}
			}
			else
			{
				if (count % 6 == 0)
				{
					recycleScroll.AddItemInfo(kITEM_SIZE + 3f);
				}
			}
			++count;
		}
		
		// After the heights are rebuilt, the content length is taken from the recycle scroll and
		// the scroll bar goes back to the top.
		recycleScroll.Reset();
		
		scrollArea.ContentLength = recycleScroll._scrollSize;
		scrollArea.scrollBar.Value = 0;
	}
	
	void tk2dEvent_Exit()
	{
		Exit();
	}
	
	void OnToggleBtn(tk2dUIToggleButtonGroup toggleBtnGroup)
	{
		if (toggleBtnGroup.SelectedIndex == 0)
		{
			SetAllWeaponList();
		}
		else
		{
			// Tab n above 0 selects category n - 1, so the tab order must follow the
			// UnitWeaponCategory values.
			SetWeaponList((UnitWeaponCategory)(toggleBtnGroup.SelectedIndex - 1));
		}
	}
	
	/// <summary>
	/// Returns the keynames of collected weapons in the given category, in allWeaponList order.
	/// </summary>
	public List<string> GetListByClassType(UnitWeaponCategory type)
	{
		var _list = new List<string>();
		for (int i = 0; i < allWeaponList.Length; i++)
		{
			if (allWeaponList[i].category.categoryType == type && collectedWeaponIDList.Contains(allWeaponList[i].keyname))
			{
				_list.Add(allWeaponList[i].keyname);
			}
		}
		
		return _list;
	}
	
	/// <summary>
	/// Chooses the navigate list by rarity; NORMAL and any other rarity use the normal list. If the
	/// list has one entry or none, the popup gets null and -1 instead. When the popup closes, the
	/// rows redraw their new markers, and a collected weapon's keyname is added to the
	/// WeaponCollection old list.
	/// </summary>
	public void OnDetailBtnClick(BattleWeaponDefinition def)
	{
		List<BattleWeaponDefinition> navigate_list;
		if (def.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY)
		{
			navigate_list = navigateLegendaryList;
		}
		else if (def.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
		{
			navigate_list = navigateAntiqueList;
		}
		else if (def.Rarity == EWEAPON_RARITY_TYPE.BAIT)
		{
			navigate_list = navigateBaitList;
		}
		else if (def.Rarity == EWEAPON_RARITY_TYPE.LIMITED)
		{
			navigate_list = navigateLimitedList;
		}
		else
		{
			navigate_list = navigateNormalList;
		}
		
		var _detail = PopupUIManager.Shared.CreatePopup(PopupType.WeaponCollectionDetailUI, true).GetComponent<WeaponCollectionDetailUI>();
		_detail.OnExit += () =>
		{
			RefreshNew();
		};
		if(navigate_list.Count>1)
		{
			_detail.Set(def, navigate_list, navigate_list.IndexOf(def));
		}
		else
		{
			_detail.Set(def, null, -1);
		}
		if (collectedWeaponIDList.Contains(def.keyname))
		{
			LocalNewController.Shared.AddOldList(LocalNewController.NewType.WeaponCollection, new string[]{def.keyname});
		}
	}
	
	void RefreshNew()
	{
		foreach (var _w_block in scrollItemList)
			_w_block.RefreshNew(collectedWeaponIDList);
	}
}

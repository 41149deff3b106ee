/*
 * Runs the forge popup from pooled tile views in two tk2d scroll areas: hero tiles on one side,
 * weapon or ring tiles on the other. Both lists are rebuilt from PlayerInfo's owned lists,
 * filtered by the selected class tab, and the tiles go back to their pools on exit. The picked
 * hero, _selectedUnit, sets each item tile's equipable flag. The input mode decides whether
 * touching a tile opens it or toggles it in the marked lists. Equip, unequip, appraise and
 * inventory purchases go to the server and, on success, re-read data in place through DataRefresh
 * instead of rebuilding the tiles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The forge screen: the player's heroes on one side, their weapons or rings on the other. A hero
/// is picked, then an item is equipped on it, taken off, appraised, or marked for selling or
/// dismantling. The class tabs filter both lists (tab 0 is all, tab n is class n-1).
/// </summary>
public class WeaponManageUI : Popup
{
	/// <summary>
	/// Pool key and prewarm count for hero tiles. GrabView must be passed the same key that Pooling
	/// registers, or no tile of that kind can be taken.
	/// </summary>
	public const string kUNIT_VIEW_POOL_KEY = "weapon.manage.unit.pool";
	public const int kUNIT_VIEW_POOL_COUNT = 6;

	/// <summary>
	/// Pool key and prewarm count for weapon tiles, including the inventory increase tile, which
	/// uses the same prefab.
	/// </summary>
	public const string kWEAPON_VIEW_POOL_KEY = "weapon.manage.weapon.pool";
	public const int kWEAPON_VIEW_POOL_COUNT = 10;

	/// <summary>
	/// Pool key and prewarm count for ring tiles, including the ring increase tile.
	/// </summary>
	public const string kRING_VIEW_POOL_KEY = "weapon.manage.ring.pool";
	public const int kRING_VIEW_POOL_COUNT = 10;

	/// <summary>
	/// What a touched item does: opens its detail, or marks it for selling or for dismantling.
	/// </summary>
	public enum VIEW_INPUT_MODE
	{
		Detail,
		SellCost,
		DismantleCost,
	}

	/// <summary>
	/// Which items the right list shows.
	/// </summary>
	public enum VIEW_DATA_TYPE
	{
		WEAPON,
		RING,
	}

	[SerializeField] private tk2dUIToggleButtonGroup	_classTabbarToggleGroup;
	[SerializeField] private tk2dUIScrollableArea		_unitScrollArea;
	[SerializeField] private tk2dUIScrollableArea		_itemScrollArea;
	[SerializeField] private tk2dTextMesh				_txtItemCount;
	/// <summary>
	/// Entry i is lit by UpdateNew for class value i. Tab indices are shifted by one (tab i+1 shows
	/// class i), so this array is indexed by class, not by tab.
	/// </summary>
	[SerializeField] private GameObject[]				_goClassTabNew;

	/// <summary>
	/// Live tiles, kept in the same order as they were added to the scroll areas. After a rebuild
	/// only the list for the current _dataType holds tiles, so the other item list is empty.
	/// </summary>
	private List<WeaponUI_UnitView>		_unitViews = new List<WeaponUI_UnitView>();
	private List<WeaponUI_WeaponView>	_weaponViews = new List<WeaponUI_WeaponView>();
	private List<WeaponUI_RingView>		_ringViews = new List<WeaponUI_RingView>();

	/// <summary>
	/// Items toggled in sell or dismantle mode. Sell and dismantle share these lists, which is why
	/// every mode change and every rebuild clears them.
	/// </summary>
	private List<OwnedWeaponDefinition>	_markedWeapons = new List<OwnedWeaponDefinition>();
	private List<OwnedRingDefinition>	_markedRings = new List<OwnedRingDefinition>();

	/// <summary>
	/// Compared by key, never by reference, so fresh definitions of the same hero still match.
	/// </summary>
	private List<BattleUnitDefinition>	_markedUnitList = new List<BattleUnitDefinition>();
	/// <summary>
	/// Replaced by a fresh database copy in DataRefresh. Null when no hero is listed, and then
	/// every item tile is unequipable.
	/// </summary>
	private BattleUnitDefinition		_selectedUnit;
	/// <summary>
	/// Chooses which list SetItemViews, UpdateItemCount and UpdateNew read from.
	/// </summary>
	private VIEW_DATA_TYPE				_dataType = VIEW_DATA_TYPE.WEAPON;
	/// <summary>
	/// Read only by the dismantle and sell buttons; SetInputMode also pushes it to the tiles.
	/// </summary>
	private VIEW_INPUT_MODE				_inputMode = VIEW_INPUT_MODE.Detail;

	/// <summary>
	/// Runs once after the next successful equip, then is cleared.
	/// </summary>
	public VoidDelegate OnEquipDelegate;

	public tk2dUIToggleButtonGroup ClassTabbarToggleGroup
	{
		get { return _classTabbarToggleGroup; }
	}

	/// <summary>
	/// Heroes shown with the marked frame, e.g. the members of the party being edited.
	/// </summary>
	public List<BattleUnitDefinition> MarkedUnitList
	{
		get { return _markedUnitList; }
		// A null value becomes an empty list, so IsMarked can always iterate it. Existing hero
		// tiles are re-marked in place without a rebuild.
		set
		{
			_markedUnitList = value ?? new List<BattleUnitDefinition>();
			foreach (WeaponUI_UnitView view in _unitViews)
				view.Marked = IsMarked(view.Def);
		}
	}

	/// <summary>
	/// First show: lights the tab badges and builds both lists. Refresh calls UpdateNew again after
	/// rebuilding.
	/// </summary>
	public override void Init()
	{
		UpdateNew();
		Refresh();
	}

	/// <summary>
	/// Re-reads player data into the existing tiles, so the open tile and the scroll positions
	/// survive when this popup becomes active again.
	/// </summary>
	public override void OnReactive()
	{
		base.OnReactive();
		DataRefresh();
	}

	/// <summary>
	/// Pops the popup from the manager first, then returns every tile to its pool. The list clears
	/// in the release helpers keep Update from touching tiles that were released.
	/// </summary>
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
		ReleaseUnitViews();
		ReleaseItemViews();
	}

	/// <summary>
	/// Advances every item tile's timer by the frame delta. Only one of the two lists is non-empty
	/// at a time, so the other loop does nothing.
	/// </summary>
	void Update()
	{
		foreach (WeaponUI_WeaponView view in _weaponViews)
			view.AdvencedTime(Time.deltaTime);
		foreach (WeaponUI_RingView view in _ringViews)
			view.AdvencedTime(Time.deltaTime);
	}

	#region Pool
	/// <summary>
	/// Each pool is created only once per manager.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		// The paths are Resources paths, loaded by the pool's InstantiateFunc.
		NewPool(pool_manager, kUNIT_VIEW_POOL_KEY, "UI/WeaponManage/WeaponUI_UnitView", kUNIT_VIEW_POOL_COUNT);
		NewPool(pool_manager, kWEAPON_VIEW_POOL_KEY, "UI/WeaponManage/WeaponUI_WeaponView", kWEAPON_VIEW_POOL_COUNT);
		NewPool(pool_manager, kRING_VIEW_POOL_KEY, "UI/WeaponManage/WeaponUI_RingView", kRING_VIEW_POOL_COUNT);
	}

	/// <summary>
	/// An existing key returns early. Repeated calls therefore never add a second pair of
	/// grab/release handlers or prewarm the pool again.
	/// </summary>
	private static void NewPool(GameObjectPoolManager pool_manager, string key, string resource_key, int count)
	{
		if (pool_manager.ExistPoolContext(key))
			return;

		GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(key);
		context.ResourceKey = resource_key;
		context.UserTag = null;
		context.OnGrabItem += HandlePool_OnGrabItem;
		context.OnReleaseItem += HandlePool_OnReleaseItem;
		// Every new instance loads and instantiates the prefab named by the context's ResourceKey.
		context.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c)
		{
			return Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
		};
		// Creates count instances up front, so the first screens do not instantiate during layout.
		context.Pooling(count);
	}

	private static void HandlePool_OnReleaseItem(GameObject go)
	{
		// Unparents the tile so a released tile does not remain under the scroll area's content.
		go.transform.parent = null;
		go.SetActive(false);
	}

	private static void HandlePool_OnGrabItem(GameObject go)
	{
		go.SetActive(true);
	}

	/// <summary>
	/// Takes a pooled object, appends its tk2dUILayout to the area's content as a fixed-size item,
	/// and returns the T on the same object. Each prefab must therefore carry both a tk2dUILayout
	/// and the T component.
	/// </summary>
	private T GrabView<T>(string pool_key, tk2dUIScrollableArea area) where T : Component
	{
		tk2dUILayout layout = ResourceManager.Shared.GrabPoolObject(pool_key).GetComponent<tk2dUILayout>();
		area.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
		// Sets the tile's local z to -1 relative to the content container.
		layout.transform.SetLocalZ(-1.0f);
		return layout.GetComponent<T>();
	}

	private void ReleaseViews(tk2dUIScrollableArea area)
	{
		// Walks backwards because RemoveLayout shrinks layoutItems. A forward walk would skip
		// every other tile.
		for (int i = area.ContentLayoutContainer.layoutItems.Count - 1; i >= 0; --i)
		{
			tk2dUILayout layout = area.ContentLayoutContainer.layoutItems[i].layout;
			area.ContentLayoutContainer.RemoveLayout(layout);
			layout.gameObject.ReleasePoolItem();
		}
	}

	private void ReleaseUnitViews()
	{
		ReleaseViews(_unitScrollArea);
		_unitViews.Clear();
	}

	private void ReleaseItemViews()
	{
		ReleaseViews(_itemScrollArea);
		_weaponViews.Clear();
		_ringViews.Clear();
	}
	#endregion

	#region Lists
	/// <summary>
	/// Rebuilds both lists from the player's data, in detail mode, keeping the picked hero when it
	/// is still listed, else picking the first one listed.
	/// </summary>
	public void Refresh()
	{
		// The rebuilt tiles are new pool instances, so old marks and the mode are reset rather
		// than carried over to them.
		_inputMode = VIEW_INPUT_MODE.Detail;
		_markedWeapons.Clear();
		_markedRings.Clear();

		// Heroes are built first so that _selectedUnit is settled before SetItemViews asks
		// IsEquipable about each item.
		SetUnitViews();
		SetItemViews();
		UpdateNew();
	}

	/// <summary>
	/// Back to detail mode with nothing opened or marked.
	/// </summary>
	public void ResetViews()
	{
		// Clears the marks and the mode, then closes every open tile, including tiles opened by
		// detail mode.
		_markedWeapons.Clear();
		_markedRings.Clear();
		SetInputMode(VIEW_INPUT_MODE.Detail);
		foreach (WeaponUI_WeaponView view in _weaponViews)
			view.IsOnDirect = false;
		foreach (WeaponUI_RingView view in _ringViews)
			view.IsOnDirect = false;
	}

	public void SetViewDataType(VIEW_DATA_TYPE data_type)
	{
		// The hero tiles are told the new type, and Refresh rebuilds the item list for it.
		_dataType = data_type;
		foreach (WeaponUI_UnitView view in _unitViews)
			view.SetDataType(data_type);
		Refresh();
	}

	/// <summary>
	/// Reads the heroes and items again after a change made elsewhere, without rebuilding the lists.
	/// </summary>
	public void DataRefresh()
	{
		// Fetches the hero again by key so that equip changes made on the server show up in the
		// equipable checks.
		if (_selectedUnit != null)
			_selectedUnit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_selectedUnit.key);

		foreach (WeaponUI_UnitView view in _unitViews)
			view.DataRefresh();

		foreach (WeaponUI_WeaponView view in _weaponViews)
		{
			view.DataReload();
			// Increase tiles have no Def and never get an equipable flag.
			if (!view.IsIncrease && view.Def != null)
				view.IsEquipable = IsEquipable(view.Def);
			view.DataRefresh();
		}

		foreach (WeaponUI_RingView view in _ringViews)
		{
			view.DataReload();
			if (!view.IsIncrease && view.Def != null)
				view.IsEquipable = IsEquipable(view.Def);
			view.DataRefresh();
		}

		// Updates the "owned/capacity" text after the counts may have changed, for example after a
		// sale or a purchase.
		UpdateItemCount();
	}

	private bool IsClassShown(UnitClassType class_type)
	{
		// A missing toggle group counts as tab 0, so every class is shown. For example, tab 3
		// shows only class value 2, and tab 0 or a negative index shows everything.
		int tab = _classTabbarToggleGroup == null ? 0 : _classTabbarToggleGroup.SelectedIndex;
		return tab <= 0 || (int)class_type == tab - 1;
	}

	private bool IsMarked(BattleUnitDefinition def)
	{
		// Match by key, so a null entry or a different instance of the same hero is handled.
		if (def == null)
			return false;
		foreach (BattleUnitDefinition marked in _markedUnitList)
		{
			if (marked != null && marked.key == def.key)
				return true;
		}
		return false;
	}

	private void SetUnitViews()
	{
		ReleaseUnitViews();

		// Tracks whether the previously picked hero survived the class filter.
		bool selectedListed = false;
		int index = 0;
		foreach (BattleUnitDefinition unit in PlayerInfo.Shared.ownUnits)
		{
			if (!IsClassShown(unit.character.battleClass.unitClassType))
				continue;

			WeaponUI_UnitView view = GrabView<WeaponUI_UnitView>(kUNIT_VIEW_POOL_KEY, _unitScrollArea);
			// Index counts only the shown tiles, so it is the tile's position in the list that
			// ScrollTo uses.
			view.Index = index++;
			view.Init(this, unit);
			view.SetDataType(_dataType);
			view.Marked = IsMarked(unit);
			// Restores the highlight on the hero picked before the rebuild.
			view.IsOn = _selectedUnit != null && unit.key == _selectedUnit.key;
			selectedListed |= view.IsOn;
			_unitViews.Add(view);
		}

		// A picked hero hidden by the tab is dropped, and the first listed hero is picked in its
		// place. An empty list leaves no hero picked.
		if (!selectedListed)
			_selectedUnit = null;
		if (_selectedUnit == null && _unitViews.Count > 0)
			OnClickUnit(_unitViews[0]);

		// Measures the content again after the tiles were added, so the scroll range covers all of
		// them.
		_unitScrollArea.ContentLength = _unitScrollArea.MeasureContentLength();
	}

	private void SetItemViews()
	{
		ReleaseItemViews();

		int index = 0;
		if (_dataType == VIEW_DATA_TYPE.WEAPON)
		{
			foreach (OwnedWeaponDefinition weapon in PlayerInfo.Shared.ownWeapons)
			{
				// A weapon's category is turned into a class through EtcUtils, the same conversion
				// that IsEquipable and UpdateNew use.
				if (!IsClassShown(EtcUtils.ConvertToClassType(weapon.weaponDefinition.category.categoryType)))
					continue;

				WeaponUI_WeaponView view = GrabView<WeaponUI_WeaponView>(kWEAPON_VIEW_POOL_KEY, _itemScrollArea);
				view.Index = index++;
				view.Init(this, weapon, IsEquipable(weapon));
				_weaponViews.Add(view);
			}

			// The last tile buys more room while the inventory may still grow.
			if (PlayerInfo.Shared.WeaponMaxCount < GlobalSettingData.Shared.MaxWeaponLimit)
			{
				// Takes the slot after the last item, has no Def, and is skipped by every equip,
				// find and detail lookup that checks IsIncrease.
				WeaponUI_WeaponView increase = GrabView<WeaponUI_WeaponView>(kWEAPON_VIEW_POOL_KEY, _itemScrollArea);
				increase.Index = index++;
				increase.InitIncreaseLayer(this);
				_weaponViews.Add(increase);
			}
		}
		else
		{
			foreach (OwnedRingDefinition ring in PlayerInfo.Shared.ownRings)
			{
				if (!IsRingShown(ring))
					continue;

				WeaponUI_RingView view = GrabView<WeaponUI_RingView>(kRING_VIEW_POOL_KEY, _itemScrollArea);
				view.Index = index++;
				view.Init(this, ring, IsEquipable(ring));
				_ringViews.Add(view);
			}

			// Same rule for rings: the increase tile appears while the ring capacity is below the
			// inventory maximum.
			if (PlayerInfo.Shared.RingMaxCount < GlobalSettingData.Shared.RingInvenMax)
			{
				WeaponUI_RingView increase = GrabView<WeaponUI_RingView>(kRING_VIEW_POOL_KEY, _itemScrollArea);
				increase.Index = index++;
				increase.InitIncreaseLayer(this);
				_ringViews.Add(increase);
			}
		}

		// Measures the item content again, then shows the count text for the type that was just
		// built.
		_itemScrollArea.ContentLength = _itemScrollArea.MeasureContentLength();
		UpdateItemCount();
	}

	/// <summary>
	/// A ring lists several classes in categoryType and is shown when the tab's class is among
	/// them. For example, tab 2 shows rings whose list contains class value 1.
	/// </summary>
	private bool IsRingShown(OwnedRingDefinition ring)
	{
		int tab = _classTabbarToggleGroup == null ? 0 : _classTabbarToggleGroup.SelectedIndex;
		return tab <= 0 || ring.ringDefinition.categoryType.Contains((UnitClassType)(tab - 1));
	}

	/// <summary>
	/// A weapon fits the picked hero when its category is the hero's class and, for a weapon bound
	/// to certain heroes, the hero is one of them.
	/// </summary>
	private bool IsEquipable(OwnedWeaponDefinition weapon)
	{
		// With no hero picked, nothing is equipable.
		if (_selectedUnit == null)
			return false;
		BattleWeaponDefinition def = weapon.weaponDefinition;
		if (EtcUtils.ConvertToClassType(def.category.categoryType) != _selectedUnit.character.battleClass.unitClassType)
			return false;
		// A null or empty ReqHero leaves the weapon open to any hero of the class. Otherwise the
		// hero's character key name must be in it.
		return def.ReqHero == null || def.ReqHero.Count == 0 || def.ReqHero.Contains(_selectedUnit.character.GetDefinitionKeyName());
	}

	/// <summary>
	/// A ring must be appraised before it can be equipped, and its class list must contain the
	/// hero's class.
	/// </summary>
	private bool IsEquipable(OwnedRingDefinition ring)
	{
		return _selectedUnit != null && ring.IsAppraise
			&& ring.ringDefinition.categoryType.Contains(_selectedUnit.character.battleClass.unitClassType);
	}

	private void UpdateItemCount()
	{
		// The count text counts every owned item, not only the items under the current tab. For
		// example, it shows "37/50" for 37 weapons and a capacity of 50.
		if (_txtItemCount == null)
			return;
		if (_dataType == VIEW_DATA_TYPE.WEAPON)
			_txtItemCount.text = string.Format("{0}/{1}", PlayerInfo.Shared.ownWeapons.Count, PlayerInfo.Shared.WeaponMaxCount);
		else
			_txtItemCount.text = string.Format("{0}/{1}", PlayerInfo.Shared.ownRings.Count, PlayerInfo.Shared.RingMaxCount);
	}

	/// <summary>
	/// Marks the class tabs that hold a new item of the type shown.
	/// </summary>
	public void UpdateNew()
	{
		// Without badge objects there is nothing to light, so the owned lists are never scanned.
		if (_goClassTabNew == null)
			return;

		// One flag per class value from 0 to 5. A class value of 6 or more is skipped by the
		// bounds checks below.
		bool[] hasNew = new bool[6];
		if (_dataType == VIEW_DATA_TYPE.WEAPON)
		{
			foreach (OwnedWeaponDefinition weapon in PlayerInfo.Shared.ownWeapons)
			{
				int c = (int)EtcUtils.ConvertToClassType(weapon.weaponDefinition.category.categoryType);
				if (c < hasNew.Length && LocalNewController.Shared.IsNew(LocalNewController.NewType.Weapon, weapon.keyname))
					hasNew[c] = true;
			}
		}
		else
		{
			foreach (OwnedRingDefinition ring in PlayerInfo.Shared.ownRings)
			{
				if (!LocalNewController.Shared.IsNew(LocalNewController.NewType.Ring, ring.keyname))
					continue;
				// A new ring lights every class it belongs to.
				foreach (UnitClassType c in ring.ringDefinition.categoryType)
				{
					if ((int)c < hasNew.Length)
						hasNew[(int)c] = true;
				}
			}
		}

		// Bounded by both lengths, so a shorter badge array lights only its own entries.
		for (int i = 0; i < _goClassTabNew.Length && i < hasNew.Length; i++)
			_goClassTabNew[i].SetActive(hasNew[i]);
	}
	#endregion

	#region Find
	/// <summary>
	/// Picks the hero, opening the class tab that lists it.
	/// </summary>
	public void FindUnit(BattleUnitDefinition def)
	{
		// A null hero does nothing.
		if (def == null)
			return;
		// This branch is reached only with a toggle group present, since a missing group makes
		// IsClassShown true. It switches to the all tab and rebuilds, so that the hero gets a
		// tile.
		if (!IsClassShown(def.character.battleClass.unitClassType))
		{
			_classTabbarToggleGroup.SelectedIndex = 0;
			Refresh();
		}

		foreach (WeaponUI_UnitView view in _unitViews)
		{
			if (view.Def != null && view.Def.key == def.key)
			{
				OnClickUnit(view);
				// Scrolls so the found tile's position in the list is in view.
				ScrollTo(_unitScrollArea, view.Index, _unitViews.Count);
				return;
			}
		}
	}

	/// <summary>
	/// Brings the first tile of that weapon into view and makes it the tutorial's target.
	/// </summary>
	public void FindWeapon(BattleWeaponDefinition def)
	{
		if (def == null)
			return;
		// Matches by definition key name, so any owned copy matches and the first one in list
		// order is used.
		FindWeaponView(view => view.Def.weaponDefinition.GetDefinitionKeyName() == def.GetDefinitionKeyName());
	}

	public void FindWeaponByID(string owned_weapon_key)
	{
		// Matches one owned instance by its own key.
		FindWeaponView(view => view.Def.keyname == owned_weapon_key);
	}

	private void FindWeaponView(System.Predicate<WeaponUI_WeaponView> match)
	{
		// Switching the type rebuilds the lists, so _weaponViews holds weapon tiles before the
		// search.
		if (_dataType != VIEW_DATA_TYPE.WEAPON)
			SetViewDataType(VIEW_DATA_TYPE.WEAPON);

		foreach (WeaponUI_WeaponView view in _weaponViews)
		{
			if (view.IsIncrease || view.Def == null || !match(view))
				continue;

			// Every SimpleTargetFinder on the tile is registered through Add.
			foreach (SimpleTargetFinder finder in view.GetComponents<SimpleTargetFinder>())
				finder.Add();
			ScrollTo(_itemScrollArea, view.Index, _weaponViews.Count);
			return;
		}
	}

	private void ScrollTo(tk2dUIScrollableArea area, int index, int count)
	{
		// The value is normalized from 0 to 1. For example, index 3 of 7 tiles gives 3/6 = 0.5.
		// With one tile or none the value is 0, which also avoids dividing by zero.
		area.Value = count > 1 ? (float)index / (float)(count - 1) : 0f;
	}
	#endregion

	#region View events
	public void OnClickUnit(WeaponUI_UnitView unit_view)
	{
		// Only one hero tile is lit: the one that was touched.
		_selectedUnit = unit_view.Def;
		foreach (WeaponUI_UnitView view in _unitViews)
			view.IsOn = view == unit_view;

		foreach (WeaponUI_WeaponView view in _weaponViews)
		{
			// Every item tile's equipable flag is recomputed for the new hero. Increase tiles are
			// skipped.
			if (!view.IsIncrease && view.Def != null)
			{
				view.IsEquipable = IsEquipable(view.Def);
				view.DataRefresh();
			}
		}
		foreach (WeaponUI_RingView view in _ringViews)
		{
			if (!view.IsIncrease && view.Def != null)
			{
				view.IsEquipable = IsEquipable(view.Def);
				view.DataRefresh();
			}
		}
	}

	/// <summary>
	/// Opens the tile's detail, closing any other; touching an open tile closes it.
	/// </summary>
	public void OnToggleDetail(WeaponUI_WeaponView weapon_view)
	{
		// Takes the new state before the loop closes every tile, so touching the open tile leaves
		// all tiles closed.
		bool on = !weapon_view.IsOn;
		foreach (WeaponUI_WeaponView view in _weaponViews)
			view.IsOn = false;
		weapon_view.IsOn = on;
	}

	public void OnToggleDetail(WeaponUI_RingView ring_view)
	{
		bool on = !ring_view.IsOn;
		foreach (WeaponUI_RingView view in _ringViews)
			view.IsOn = false;
		ring_view.IsOn = on;
	}

	public void OnToggleSellCost(WeaponUI_WeaponView view)
	{
		// Marks the weapon or removes its mark, and the tile's lit state follows membership in the
		// list.
		ToggleMark(_markedWeapons, view.Def);
		view.IsOn = _markedWeapons.Contains(view.Def);
	}

	public void OnToggleSellCost(WeaponUI_RingView view)
	{
		ToggleMark(_markedRings, view.Def);
		view.IsOn = _markedRings.Contains(view.Def);
	}

	public void OnToggleDismantleCost(WeaponUI_WeaponView view)
	{
		ToggleMark(_markedWeapons, view.Def);
		view.IsOn = _markedWeapons.Contains(view.Def);
	}

	public void OnToggleDismantleCost(WeaponUI_RingView view)
	{
		ToggleMark(_markedRings, view.Def);
		view.IsOn = _markedRings.Contains(view.Def);
	}

	/// <summary>
	/// List.Remove returns false when the item is absent, and then the item is added. An item is
	/// therefore never in the list twice.
	/// </summary>
	private static void ToggleMark<T>(List<T> list, T item)
	{
		if (!list.Remove(item))
			list.Add(item);
	}

	private void SetInputMode(VIEW_INPUT_MODE mode)
	{
		// Marks are cleared on every mode change, so a weapon marked for selling can never be
		// dismantled by mistake, or the other way round.
		_inputMode = mode;
		_markedWeapons.Clear();
		_markedRings.Clear();
		foreach (WeaponUI_WeaponView view in _weaponViews)
			view.InputMode = mode;
		foreach (WeaponUI_RingView view in _ringViews)
			view.InputMode = mode;
	}

	/// <summary>
	/// Equips the opened weapon on the picked hero. A tutorial passes its cutscene id, which the
	/// server records with the equip.
	/// </summary>
	public void OnEquip_Weapon(string cutscene_id)
	{
		// The open tile is the one whose IsOn is set. The method returns silently when there is no
		// hero, no open tile, or the item does not fit the hero.
		WeaponUI_WeaponView opened = _weaponViews.Find(v => !v.IsIncrease && v.IsOn);
		if (_selectedUnit == null || opened == null || !opened.IsEquipable)
			return;

		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("charid", _selectedUnit.key);
		param.Add("weaponid", opened.Def.keyname);
		if (!string.IsNullOrEmpty(cutscene_id))
			param.Add("cutscene_id", cutscene_id);

		// The cutscene is recorded locally only after the server accepts the equip.
		NetCommunicator.NewRequest("set_playerweapon", param, "equipwaepon", null, (NetCommunicator.Response res) =>
		{
			if (!res.IsSucceed)
				return;
			if (!string.IsNullOrEmpty(cutscene_id))
				PlayerCutsceneData.Add(cutscene_id);
			OnEquipped();
		}).Call();
	}

	public void OnEquip_Ring()
	{
		WeaponUI_RingView opened = _ringViews.Find(v => !v.IsIncrease && v.IsOn);
		if (_selectedUnit == null || opened == null || !opened.IsEquipable)
			return;

		HttpRequest_SetRing(_selectedUnit, opened.Def.keyname);
	}

	/// <summary>
	/// Takes the weapon off the hero that holds it.
	/// </summary>
	public void OnClearWeapon(WeaponUI_WeaponView view)
	{
		// Uses the hero that holds the weapon, not the picked hero. A null weaponid is sent to
		// take the weapon off.
		if (view.OwnedUnitDef == null)
			return;

		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("charid", view.OwnedUnitDef.key);
		param.Add("weaponid", null);
		NetCommunicator.NewRequest("set_playerweapon", param, "equipwaepon", null, (NetCommunicator.Response res) =>
		{
			if (res.IsSucceed)
				OnEquipped();
		}).Call();
	}

	public void OnClearRing(WeaponUI_RingView view)
	{
		if (view.OwnedUnitDef != null)
			HttpRequest_SetRing(view.OwnedUnitDef, null);
	}

	/// <summary>
	/// Shared by equip and unequip. Both paths end in OnEquipped on success.
	/// </summary>
	private void HttpRequest_SetRing(BattleUnitDefinition unit, string ring_key)
	{
		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("charid", unit.key);
		// A null ring id tells the server to take the ring off.
		param.Add("ringid", ring_key);
		NetCommunicator.NewRequest("set_playerring", param, "equipring", null, (NetCommunicator.Response res) =>
		{
			if (res.IsSucceed)
				OnEquipped();
		}).Call();
	}

	/// <summary>
	/// Plays the arm sound, refreshes the leader shown on the info bar, and re-reads the tiles.
	/// </summary>
	private void OnEquipped()
	{
		AudioManager.Shared.Play("SND_WEAPON_ARM", false);
		PlayerInfoBar.Shared.SetLeader();
		DataRefresh();

		// The delegate is read and cleared before it runs. It therefore runs exactly once, and a
		// delegate it sets for the next equip is not wiped.
		VoidDelegate onEquip = OnEquipDelegate;
		OnEquipDelegate = null;
		if (onEquip != null)
			onEquip();
	}

	/// <summary>
	/// Asks the server to appraise the ring, which reveals its options.
	/// </summary>
	public void OnAppraise(WeaponUI_RingView view)
	{
		// The ring's options show only after DataRefresh re-reads it on success.
		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("ringid", view.Def.keyname);
		NetCommunicator.NewRequest("appraise_playerring", param, "appraise_playerring", null, (NetCommunicator.Response res) =>
		{
			if (res.IsSucceed)
				DataRefresh();
		}).Call(true);
	}

	/// <summary>
	/// Buys more room for the type shown, after the player confirms the jewel price.
	/// </summary>
	public void HttpRequest_IncreaseInventory()
	{
		// Price and amount are captured when the popup opens. Switching the type while it is shown
		// does not change what is bought.
		bool isWeapon = _dataType == VIEW_DATA_TYPE.WEAPON;
		int price = isWeapon ? GlobalSettingData.Shared.WeaponLimitIncreasePrice : GlobalSettingData.Shared.RingLimitIncreasePrice;
		int amount = isWeapon ? GlobalSettingData.Shared.WeaponLimitIncrease : GlobalSettingData.Shared.RingLimitIncrease;

		PopIncreaseInventory popup = PopupUIManager.Shared.CreatePopup(PopupType.IncreaseInventory, true).GetComponent<PopIncreaseInventory>();
		popup.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText(isWeapon ? "TEXT_LIMIT_INC_WEAPON_POPUP_TITLE" : "TEXT_LIMIT_INC_RING_POPUP_TITLE");
		popup.txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(isWeapon ? "TEXT_LIMIT_INC_WEAPON_POPUP_DESC" : "TEXT_LIMIT_INC_RING_POPUP_DESC"), amount);
		popup.txtPrice.text = price.ToString();

		popup.OnClose += delegate(Popup p, PopupResult result)
		{
			p.Exit();

			// The popup is closed first. A cancel, or too few jewels by the local check, stops
			// before any request is sent.
			if (result != PopupResult.OK || !UserHelper.CheckLocalCost(GoodsType.JEWEL, price))
				return;

			Hashtable parameters = NetHelper.PlayerIdParam;
			parameters.Add("type", isWeapon ? "WEAPON" : "RING");

			NetCommunicator.NewRequest("buy_inventory", parameters, "increaseSlot", null, (NetCommunicator.Response res) =>
			{
				if (!res.IsSucceed)
					return;

				// Rebuilds the items so the count text and the increase tile follow the new
				// capacity. The increase tile disappears once the limit is reached.
				SetItemViews();

				SimpleMessageBoxPopup msgPopup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
				msgPopup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText(isWeapon ? "TEXT_LIMIT_INC_WEAPON_DONE_TITLE" : "TEXT_LIMIT_INC_RING_DONE_TITLE");
				msgPopup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText(isWeapon ? "TEXT_LIMIT_INC_WEAPON_DONE_DESC" : "TEXT_LIMIT_INC_RING_DONE_DESC");
				msgPopup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
				msgPopup.OnClose += delegate(Popup p1, PopupResult result1)
				{
					p1.Exit();
				};
			}).Call();

			// Runs right after the request is sent, not in its callback.
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[] { PlayerTrackingType.USE_RESOURCES });
		};
	}
	#endregion

	#region Buttons
	/// <summary>
	/// Changing the class tab rebuilds both lists for the new filter.
	/// </summary>
	private void tk2dEvent_OnToggleClass(tk2dUIToggleButtonGroup group)
	{
		Refresh();
	}

	private void tk2dEvent_Weapon()
	{
		SetViewDataType(VIEW_DATA_TYPE.WEAPON);
	}

	private void tk2dEvent_Ring()
	{
		SetViewDataType(VIEW_DATA_TYPE.RING);
	}

	/// <summary>
	/// The help listing the rings' main and sub options by grade.
	/// </summary>
	private void tk2dEvent_RingOptionInfo()
	{
		PopupUIManager.Shared.CreatePopup(PopupType.RingOptionInfoUI);
	}

	private void tk2dEvent_SetMode_Detail()
	{
		SetInputMode(VIEW_INPUT_MODE.Detail);
	}

	private void tk2dEvent_SetMode_Sell()
	{
		SetInputMode(VIEW_INPUT_MODE.SellCost);
	}

	private void tk2dEvent_SetMode_Dismantle()
	{
		SetInputMode(VIEW_INPUT_MODE.DismantleCost);
	}

	/// <summary>
	/// Dismantles the marked weapons through the dismantle popup, which refreshes this screen.
	/// </summary>
	private void tk2dEvent_Dismantle()
	{
		// Needs dismantle mode and at least one mark. The popup receives the marked list itself.
		if (_inputMode != VIEW_INPUT_MODE.DismantleCost || _markedWeapons.Count == 0)
			return;
		WeaponDismantleUI popup = PopupUIManager.Shared.CreatePopup(PopupType.WeaponDismantle, true).GetComponent<WeaponDismantleUI>();
		popup.Set(this, _markedWeapons);
	}

	/// <summary>
	/// Sells the one marked weapon through the sell popup.
	/// </summary>
	private void tk2dEvent_Sell()
	{
		// Needs sell mode and exactly one marked weapon.
		if (_inputMode != VIEW_INPUT_MODE.SellCost || _markedWeapons.Count != 1)
			return;
		// Finds the tile by reference to the marked weapon. A missing tile leaves the icon null.
		WeaponUI_WeaponView view = _weaponViews.Find(v => !v.IsIncrease && v.Def == _markedWeapons[0]);
		// The tile's icon is taken while the forge is shown: opening the popup hides it.
		tk2dSprite icon = view == null ? null : view.GetComponentInChildren<tk2dSprite>();
		WeaponSellUI popup = PopupUIManager.Shared.CreatePopup(PopupType.WeaponSellUI, true).GetComponent<WeaponSellUI>();
		popup.SetWeapon(_markedWeapons[0], icon, Refresh);
	}

	private void tk2dEvent_Exit()
	{
		Exit();
	}
	#endregion
}

/*
 * Lets the player pick one of their owned legendary weapons and choose a new type for one of its
 * two option slots, then hands that choice to a confirmation popup. SetItems builds the filtered
 * weapon list from the class toggle and resizes the recycled scroll list, then SelectItem(0) fills
 * the slot panels. ResetOptionToggle and CheckOption keep the option toggles and the confirm
 * button consistent with the selected weapon. The six row objects come from a shared pool that
 * Pooling registers under the pool key. HandleResponse rebuilds the list and reselects the
 * previous index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OptionSelectUI : Popup
{
	#region OptionSelectUIItem Pool Key
	/// <summary>
	/// Pool key under which Pooling registers the row prefab and from which Init grabs rows.
	/// </summary>
	public const string kOPTION_SELECT_UI_ITEM_POOL_KEY = "option.select.ui.item.pool";
	/// <summary>
	/// Number of rows both pre-instantiated by Pooling and grabbed by Init. The container recycles
	/// these six objects for every weapon in the list.
	/// </summary>
	public const int kOPTION_SELECT_UI_ITEM_POOL_COUNT = 6;
	#endregion
	
	[SerializeField] private tk2dUIToggleButtonGroup _tgClass = null;
	[SerializeField] private tk2dUIToggleButtonGroup _tgCheck = null;
	[SerializeField] private tk2dUIToggleButtonGroup _tgOption1 = null;
	[SerializeField] private tk2dUIToggleButtonGroup _tgOption2 = null;
	[SerializeField] private tk2dUIScrollableArea _scroll = null;
	[SerializeField] private RecycleScrollContainer _recycleContainer = null;
	[SerializeField] private GameObject _lockOption1 = null;
	[SerializeField] private GameObject _lockOption2 = null;
	[SerializeField] private GameObject _lockOptionAll = null;
	[SerializeField] private GameObject _btnConfirm = null;
	[SerializeField] private GameObject _lockConfirm = null;
	[SerializeField] private tk2dTextMesh _option1Type;
	[SerializeField] private tk2dTextMesh _option1Detail;
	[SerializeField] private tk2dTextMesh _option2Type;
	[SerializeField] private tk2dTextMesh _option2Detail;
	
	[SerializeField] private tk2dTextBoxStyleData textColor_red = null;
	[SerializeField] private tk2dTextBoxStyleData textColor_blue = null;
	[SerializeField] private tk2dTextBoxStyleData textColor_green = null;
	

	/// <summary>
	/// Weapons shown in the scroll list, rebuilt by SetCategoryList. Its indices are the row
	/// indices used by SelectedIndex and the scroll items.
	/// </summary>
	private List<OwnedWeaponDefinition> _weaponList = new List<OwnedWeaponDefinition>();
	public int SelectedIndex { get {return _selectedIndex;} set {_selectedIndex = value;} }
	/// <summary>
	/// Grabs the pooled rows and hands them to the container, assigns the row update callback
	/// before any data is loaded, then builds the list.
	/// </summary>
	public override void Init()
	{
		for (int i = 0; i < kOPTION_SELECT_UI_ITEM_POOL_COUNT; ++i)
		{
			RecycleScrollItem item = ResourceManager.Shared.GrabPoolObject(kOPTION_SELECT_UI_ITEM_POOL_KEY).GetComponent<RecycleScrollItem>();
			_recycleContainer.AddItemObject(item);
		}
		_recycleContainer.onUpdateItem = OnScrollItemUpdate;
		
		SetItems();
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
		
		textColor_red = null;
		textColor_blue = null;
		textColor_green = null;
	}
	
	/// <summary>
	/// Goods passed in through Set; BtnConfirm forwards it unchanged to the confirm popup.
	/// </summary>
	private ShopCategoryGoods _goodsDef;
	private int _selectedIndex;
	/// <summary>
	/// Toggle index of the chosen new type (0 ATTACK, 1 UTILITY, 2 DEFENSE), as CheckOption last
	/// read it; BtnConfirm maps it to a slot type.
	/// </summary>
	private int _selectedOption;
	
	public void Set(ShopCategoryGoods goods)
	{
		_goodsDef = goods;
	}
	
	/// <summary>
	/// Registers one 99-unit row per weapon, resets the container, sizes the scroll area to the
	/// container's total and scrolls to the top. It always ends by selecting index 0, so any
	/// earlier selection is lost.
	/// </summary>
	public void SetItems()
	{
		SetCategoryList();

		_recycleContainer.ClearItemInfo();
		foreach (OwnedWeaponDefinition w in _weaponList)
		{
			_recycleContainer.AddItemInfo(99f);
		}
		_recycleContainer.Reset();
		_scroll.ContentLength = _recycleContainer._scrollSize;
		_scroll.scrollBar.Value = 0f;
		SelectItem(0);
	}
	
	/// <summary>
	/// _tgClass index 0 keeps every legendary weapon; indices 1 to 6 keep only one category, sword
	/// to orb. Any other index leaves the list empty.
	/// </summary>
	private void SetCategoryList()
	{
		_weaponList.Clear();
		foreach (OwnedWeaponDefinition w in PlayerInfo.Shared.ownWeapons)
		{
			//레전드리텐덤 무기만 고른다.
			if (w.IsLegendary())
			{
				switch (_tgClass.SelectedIndex)
				{
					case 0:
						_weaponList.Add(w);
						break;
					case 1:
						if (w.weaponDefinition.category.categoryType == UnitWeaponCategory.CAT_SWORD) _weaponList.Add(w);
						break;
					case 2:
						if (w.weaponDefinition.category.categoryType == UnitWeaponCategory.CAT_HAMMER) _weaponList.Add(w);
						break;
					case 3:
						if (w.weaponDefinition.category.categoryType == UnitWeaponCategory.CAT_BOW) _weaponList.Add(w);
						break;
					case 4:
						if (w.weaponDefinition.category.categoryType == UnitWeaponCategory.CAT_GUN) _weaponList.Add(w);
						break;
					case 5:
						if (w.weaponDefinition.category.categoryType == UnitWeaponCategory.CAT_STAFF) _weaponList.Add(w);
						break;
					case 6:
						if (w.weaponDefinition.category.categoryType == UnitWeaponCategory.CAT_ORB) _weaponList.Add(w);
						break;
				}
			}
		}
	}
	
	/// <summary>
	/// With no weapons it locks the whole option area and hides confirm, returning before any list
	/// access. Otherwise it highlights the matching row and fills both slot panels. Only the pooled
	/// row objects are marked here; rows scrolled in later get their highlight in
	/// OnScrollItemUpdate.
	/// </summary>
	public void SelectItem(int idx)
	{
		if(_weaponList.Count < 1) 
		{
			_lockOptionAll.SetActive(true);
			_lockConfirm.SetActive(true);
			_btnConfirm.SetActive(false);
			return;
		}
		else
		{
			_lockOptionAll.SetActive(false);
		}
		
		SelectedIndex = idx;
		// Matched by Index, the data index each row was last bound to.
		foreach (RecycleScrollItem r in _recycleContainer._itemObjectList)
		{
			OptionSelectUIItem item = r.GetComponent<OptionSelectUIItem>();
			if (SelectedIndex == item.Index) 
			{
				item.SetSelected(true);
			}
			else
			{
				item.SetSelected(false);
			}
		}
		
		OwnedWeaponDefinition def = _weaponList[SelectedIndex];
		
		switch (def.Slot1Type)
		{
		case EWEAPON_SLOT_TYPE.ATTACK:
			_option1Type.GetComponent<tk2dTextBoxHelper>().StyleData = textColor_red;
			_option1Type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(def.Slot1Type));
			break;
		case EWEAPON_SLOT_TYPE.DEFENSE:
			_option1Type.GetComponent<tk2dTextBoxHelper>().StyleData = textColor_blue;
			_option1Type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(def.Slot1Type));
			break;
		case EWEAPON_SLOT_TYPE.UTILITY:
			_option1Type.GetComponent<tk2dTextBoxHelper>().StyleData = textColor_green;
			_option1Type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(def.Slot1Type));
			break;
		default:
			_option1Type.text = string.Empty;
			break;
		}
		if (!string.IsNullOrEmpty(def.Slot1ID))
		{
			WeaponEnchantDefinition w = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(def.Slot1ID);
			string converTarget = w.convertTarget.ToString();
			// Enchant targets whose enum name contains "RATIO" keep fractions, so they are shown
			// as percentages: a slot value of 0.15 becomes 15 in the display format.
			float mulValue = converTarget.Contains("RATIO") ? 100 : 1;
			_option1Detail.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(w.dspFormat), def.Slot1Value * mulValue);
		}
		else
		{
			_option1Detail.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NOTYET");
		}
		
		switch (def.Slot2Type)
		{
		case EWEAPON_SLOT_TYPE.ATTACK:
			_option2Type.GetComponent<tk2dTextBoxHelper>().StyleData = textColor_red;
			_option2Type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(def.Slot2Type));
			break;
		case EWEAPON_SLOT_TYPE.DEFENSE:
			_option2Type.GetComponent<tk2dTextBoxHelper>().StyleData = textColor_blue;
			_option2Type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(def.Slot2Type));
			break;
		case EWEAPON_SLOT_TYPE.UTILITY:
			_option2Type.GetComponent<tk2dTextBoxHelper>().StyleData = textColor_green;
			_option2Type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(def.Slot2Type));
			break;
		default:
			_option2Type.text = string.Empty;
			break;
		}
		if (!string.IsNullOrEmpty(def.Slot2ID))
		{
			WeaponEnchantDefinition w = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(def.Slot2ID);
			string converTarget = w.convertTarget.ToString();
			float mulValue = converTarget.Contains("RATIO") ? 100 : 1;
			_option2Detail.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(w.dspFormat), def.Slot2Value * mulValue);
		}
		else
		{
			_option2Detail.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NOTYET");
		}
		
		// Resets both option toggles to the weapon's current slot types before CheckOption
		// compares them, so a new weapon starts with confirm locked.
		ResetOptionToggle(0);
		ResetOptionToggle(1);
		CheckOption();
	}
	
	/// <summary>
	/// Index 0 works on slot 1 and _tgOption1, index 1 on slot 2 and _tgOption2. Toggle order is
	/// ATTACK 0, UTILITY 1, DEFENSE 2, which must match CheckOption and BtnConfirm. NONE and other
	/// types leave the toggle unchanged.
	/// </summary>
	private void ResetOptionToggle(int index)
	{
		if(_weaponList.Count <= 0) return;
		
		var type = EWEAPON_SLOT_TYPE.NONE;
		tk2dUIToggleButtonGroup toggle = null;
		
		switch(index)
		{
		case 0:
			type = _weaponList[SelectedIndex].Slot1Type;
			toggle = _tgOption1;
			break;
		case 1:
			type = _weaponList[SelectedIndex].Slot2Type;
			toggle = _tgOption2;
			break;
		}
		
		switch (type)
		{
		case EWEAPON_SLOT_TYPE.ATTACK:
			toggle.SelectedIndex = 0;
			break;
		case EWEAPON_SLOT_TYPE.UTILITY:
			toggle.SelectedIndex = 1;
			break;
		case EWEAPON_SLOT_TYPE.DEFENSE:
			toggle.SelectedIndex = 2;
			break;
		}
	}
	
	/// <summary>
	/// Reads the option toggle of the slot picked in _tgCheck and maps it to a type, with unknown
	/// indices treated as ATTACK. Confirm is shown only when that type differs from the slot's
	/// current type. Example: slot 1 is DEFENSE, so the toggle reads 2 and confirm stays locked;
	/// picking toggle 0 gives ATTACK and shows confirm.
	/// </summary>
	private void CheckOption()
	{
		if(_weaponList.Count <= 0) return;
		
		switch(_tgCheck.SelectedIndex)
		{
		case 0:
			_selectedOption = _tgOption1.SelectedIndex;
			break;
		case 1:
			_selectedOption = _tgOption2.SelectedIndex;
			break;
		}
		
		EWEAPON_SLOT_TYPE slotType;
		switch (_selectedOption)
		{
		case 0: slotType = EWEAPON_SLOT_TYPE.ATTACK; break;
		case 1: slotType = EWEAPON_SLOT_TYPE.UTILITY; break;
		case 2: slotType = EWEAPON_SLOT_TYPE.DEFENSE; break;
		default: slotType = EWEAPON_SLOT_TYPE.ATTACK; break;
		}
		
		var currentSlotType = EWEAPON_SLOT_TYPE.NONE;
		switch (_tgCheck.SelectedIndex)
		{
		case 0:
			currentSlotType = _weaponList[SelectedIndex].Slot1Type;
			break;
		case 1:
			currentSlotType = _weaponList[SelectedIndex].Slot2Type;
			break;
		}
		
		if ( currentSlotType == slotType)
		{
			_lockConfirm.SetActive(true);
			_btnConfirm.SetActive(false);
		}
		else
		{
			_lockConfirm.SetActive(false);
			_btnConfirm.SetActive(true);
		}
	}
	
	/// <summary>
	/// Binds a recycled row to the weapon at its data index. It also looks up the first owned unit
	/// whose weaponKey equals the weapon's keyname; if none matches, null is passed and the row
	/// shows no unit.
	/// </summary>
	private void OnScrollItemUpdate(RecycleScrollItem recycleItem)
	{
		OptionSelectUIItem item = recycleItem.GetComponent<OptionSelectUIItem>();
		OwnedWeaponDefinition oWeapon = _weaponList[recycleItem._info._index] as OwnedWeaponDefinition;
		BattleUnitDefinition def = null;
		foreach (BattleUnitDefinition u in PlayerInfo.Shared.ownUnits)
		{
			if(u.weaponKey == oWeapon.keyname)
			{
				def = u;
				break;
			}
		}
		item.Set(this, oWeapon, def);
		item.Index = recycleItem._info._index;
		if (SelectedIndex == item.Index) 
		{
			item.SetSelected(true);
		}
		else
		{
			item.SetSelected(false);
		}
	}

	private void BtnClass()
	{
		SetItems();
	}
	
	/// <summary>
	/// Unlocks only the chosen slot's toggles and resets the other slot's toggle to its current
	/// type, so a change left on the locked slot is not kept.
	/// </summary>
	private void BtnCheck()
	{
		switch(_tgCheck.SelectedIndex)
		{
		case 0:
			_lockOption1.SetActive(false);
			_lockOption2.SetActive(true);
			ResetOptionToggle(1);
			break;
		case 1:
			_lockOption1.SetActive(true);
			_lockOption2.SetActive(false);
			ResetOptionToggle(0);
			break;
		}
		
		CheckOption();
	}
	
	private void BtnOption1()
	{
		CheckOption();
	}
	private void BtnOption2()
	{
		CheckOption();
	}
	
	/// <summary>
	/// Builds the confirm popup from the selected weapon, the slot index in _tgCheck and the target
	/// type from the last CheckOption reading.
	/// </summary>
	private void BtnConfirm()
	{
		OptionSelectConfirmUI optionSelectConfirmUI = PopupUIManager.Shared.CreatePopup(PopupType.OptionSelectConfirmUI).GetComponent<OptionSelectConfirmUI>();
		
		var currentSlotType = EWEAPON_SLOT_TYPE.NONE;
		switch (_selectedOption)
		{
		case 0:
			currentSlotType = EWEAPON_SLOT_TYPE.ATTACK;
			break;
		case 1:
			currentSlotType = EWEAPON_SLOT_TYPE.UTILITY;
			break;
		case 2:
			currentSlotType = EWEAPON_SLOT_TYPE.DEFENSE;
			break;
		default:
			currentSlotType = EWEAPON_SLOT_TYPE.ATTACK;
			break;
		}
		
		optionSelectConfirmUI.Set(this, _goodsDef, _weaponList[SelectedIndex], _tgCheck.SelectedIndex, currentSlotType);
	}

	/// <summary>
	/// SetItems moves the selection to 0, so the saved index is reapplied afterwards.
	/// </summary>
	public void HandleResponse()
	{
		int idx = this.SelectedIndex;
		this.SetItems();
		this.SelectItem(idx);
	}
	#region Option poll
    /// <summary>
    /// Registers the pool context only once per manager. Rows are loaded from Resources by
    /// ResourceKey, and the pool is filled with kOPTION_SELECT_UI_ITEM_POOL_COUNT objects up front.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (!pool_manager.ExistPoolContext(kOPTION_SELECT_UI_ITEM_POOL_KEY))
        {
            var ctx = pool_manager.GetOrNewPoolContext(kOPTION_SELECT_UI_ITEM_POOL_KEY);
            ctx.ResourceKey = "UI/Point/OptionSelectItem";
			ctx.UserTag = null;
			ctx.OnGrabItem += HandlePool_OnGrabItem;
            ctx.OnReleaseItem += HandlePool_OnReleaseItem;

            ctx.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c)
            {
                var n = UnityEngine.Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return n;
            };

            ctx.Pooling(kOPTION_SELECT_UI_ITEM_POOL_COUNT);
        }
    }

    /// <summary>
    /// Returned rows are detached from their parent and hidden until they are grabbed again.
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
	#endregion

}

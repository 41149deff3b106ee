/*
 * Drives a popup where the player feeds stat items to one unit to raise its extra stats, or sells
 * those items. Set loads the unit and its stat bars; a tab selects a category, which filters,
 * sorts and lays out the owned items in a pooled scroll list. List items call AddSlot/RemoveSlot
 * or AddSellList/RemoveSellList, which keep the selection lists, costs and preview bars in step.
 * Use sends the slotted items to the server and, on success, plays a feeding animation with input
 * disabled. When the bars finish it rebuilds everything from the refreshed local data, and selling
 * likewise rebuilds after the server replies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitOverStatUI : Popup {
  /// <summary>
  /// Pool key for the scroll-list rows; Pooling registers it and SetLayoutItems grabs rows under
  /// it.
  /// </summary>
  public const string kOVER_STAT_UI_ITEM_POOL_KEY = "over.stat.ui.item.pool";

  [SerializeField] private MovingText _movingTextDescription;

  [SerializeField] private GameObject _goUsedResult;
  [SerializeField] private tk2dTextMesh _txtUsedResult;

  [SerializeField] private Transform _unitParent;
  [SerializeField] private tk2dUIProgressBar _criticalProbProgressBar;
  [SerializeField] private tk2dTextMesh _txtcriticalProb;

  [SerializeField] private Animation _aniEat;
  [SerializeField] private tk2dSprite[] _slotSprites;
  [SerializeField] private tk2dUIItem[] _slotItems;
  [SerializeField] private GameObject[] _slotEffects;
  [SerializeField] private GameObject[] _slotEffectsParent;

  [SerializeField] private OverStatProgressControl _statAtk;
  [SerializeField] private OverStatProgressControl _statHp;
  [SerializeField] private OverStatProgressControl _statCriticalProb;
  [SerializeField] private OverStatProgressControl _statDeffence;
  [SerializeField] private OverStatProgressControl _statResist;
  [SerializeField] private OverStatProgressControl _statCriticalDmg;
  [SerializeField] private OverStatProgressControl _statAccuracy;
  [SerializeField] private OverStatProgressControl _statDodge;

  [SerializeField] private GameObject _bgLockInfo;
  [SerializeField] private tk2dUIToggleButtonGroup _toggleBtnGroup;
  [SerializeField] private tk2dTextMesh _txtRemainCnt;
  [SerializeField] private tk2dUIScrollableArea _scrollAbleArea;
  [SerializeField] private tk2dTextMesh _txtItemInventory;

  [SerializeField] private GameObject _itemInventory;
  [SerializeField] private GameObject _btnInventory;
  [SerializeField] private GameObject _bgLockScroll;
  [SerializeField] private tk2dTextMesh _txtLockReason;

  [SerializeField] private GameObject _layerTrain;
  [SerializeField] private GameObject _btnSellLock;
  [SerializeField] private GameObject _btnUseLock;
  [SerializeField] private tk2dTextMesh _txtUseCost;

  [SerializeField] private GameObject _layerSell;
  [SerializeField] private GameObject _btnSellLockConfirm;
  [SerializeField] private tk2dTextMesh _txtSellCost;

  /// <summary>
  /// Items of the current tab after filtering and sorting; SetLayoutItems builds one row per entry
  /// in this order.
  /// </summary>
  private List<AddStatItemData> _sortedItemDataList = new List<AddStatItemData>();
  /// <summary>
  /// Row components in the same order as _sortedItemDataList, so index e here shows entry e there.
  /// </summary>
  private List<UnitOverStatUIItem> _layoutItemList = new List<UnitOverStatUIItem>();
  /// <summary>
  /// Items placed in training slots, in slot order: entry i is drawn in slot i, and its length
  /// never exceeds _slotItems.Length.
  /// </summary>
  private List<AddStatItemData> _addedSlotList = new List<AddStatItemData>();
  /// <summary>
  /// Items marked for sale while the sell layer is open; tk2dEvent_CancelSell empties it.
  /// </summary>
  private List<AddStatItemData> _sellList = new List<AddStatItemData>();

  private BattleUnitDefinition _definition;
  private VillageUnit _trainUnit;

  /// <summary>
  /// True from StartUsingAnimation until Co_Training finishes; it blocks Exit and keeps
  /// Co_TrainingText looping.
  /// </summary>
  private bool _isAnimating = false;
  /// <summary>
  /// Every owned stat item as read from the local database in UpdateAllItemDatas; tab filtering
  /// always starts from this array.
  /// </summary>
  private AddStatItemData[] _allItemDatas;

  #region singleton
  private static UnitOverStatUI _shared;
  /// <summary>
  /// Last instance to run Awake; null again once that instance is destroyed.
  /// </summary>
  public static UnitOverStatUI Shared
  {
    get {
      return _shared;
    }
  }

  private void Awake()
  {
    _shared = this;
    // Registers the row pool before any list can be built; Pooling returns early if the key
    // already exists.
    Pooling(ResourceManager.Shared.defaultPoolManager);
  }
  
  private void OnDestroy()
  {
    _shared = null;
  }
  #endregion

  /// <summary>
  /// Refreshes the owned-item data and resets the slots, overlays and layers to the training view.
  /// It also empties all four lists, so it must run before rebuilding the list. It leaves the stat
  /// bars alone, and Set rebuilds them.
  /// </summary>
  public override void Init()
  {
    UpdateAllItemDatas();

    _movingTextDescription.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_TITLE_TIP");
    _goUsedResult.SetActive(false);
    for(int i=0; i<_slotSprites.Length; ++i)
    {
      _slotSprites[i].gameObject.SetActive(true);
      _slotEffects[i].SetActive(false);
      // The slot sprite, effect and effect-parent arrays are read with the same index, so they
      // must be the same length.
      _slotEffectsParent[i].gameObject.SetActive(false);
    }
    _bgLockInfo.SetActive(false);

    _bgLockScroll.SetActive(false);
    _layerTrain.SetActive(true);
    _btnSellLock.SetActive(false);
    _btnUseLock.SetActive(true);

    _layerSell.SetActive(false);
    _btnSellLockConfirm.SetActive(false);

    _sortedItemDataList.Clear();
    _layoutItemList.Clear();
    _addedSlotList.Clear();
    _sellList.Clear();
  }

  public override void Exit ()
  {
    // Closing is refused during the feeding animation, because Co_Training still touches this
    // popup's fields.
    if(_isAnimating)
      return;

    PopupUIManager.Shared.ListPop(this);
  }

  public void Start()
  {
    // The inventory-expansion row and button appear only while the owned-item limit is below the
    // global cap.
    if(PlayerInfo.Shared.AddStatItemMaxCount < GlobalSettingData.Shared.AddStatItemInvenMax)
    {
      _itemInventory.SetActive(true);
      _btnInventory.SetActive(true);
    }
    else
    {
      _itemInventory.SetActive(false);
      _btnInventory.SetActive(false);
    }

    // Tab index 0 is selected on open; tab indices are later cast straight to the category enum,
    // so tab order must match its numeric values.
    _toggleBtnGroup.SelectedIndex = 0;

    _txtItemInventory.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_ADDSTAT_ITEM_DESC"), GlobalSettingData.Shared.AddStatItemLimitIncrease);
  }

  /// <summary>
  /// Each frame advances the unit model's animation and the scrolling description text.
  /// </summary>
  public void Update()
  {
    if(_trainUnit != null)
      _trainUnit.AdvanceTime(Time.deltaTime);

    _movingTextDescription.AdvanceTime(Time.deltaTime);
  }

  private void UpdateAllItemDatas()
  {
    // Re-reads the item data on each Init, so items removed from the local database after a use or
    // sale drop out here.
    _allItemDatas = LocalDatabase.Shared.GetDefinitions<AddStatItemData>();

    _btnSellLock.SetActive(false);
    // The sell button's lock cover is shown when there is nothing to sell.
    if(_allItemDatas == null || _allItemDatas.Length == 0)
    {
      _btnSellLock.SetActive(true);
    }

    // Owned count over the current limit, e.g. 12 owned with limit 30 gives the owned-label text
    // followed by "12/30".
    _txtRemainCnt.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_ITEM_OWNED"), _allItemDatas.Length, PlayerInfo.Shared.AddStatItemMaxCount);
  }

  /// <summary>
  /// Entry point after Init: loads the given unit, fills its stat bars and decides whether the item
  /// list is locked. Co_Training and the sell handler call it again with the definition re-read by
  /// key, so the bars show the updated stats.
  /// </summary>
  public void Set(BattleUnitDefinition definition)
  {
    _definition = definition;
    
    SetVillageUnit();
    InitializeStatProgressBar();
    CheckLockScrollArea();
  }

  private void SetVillageUnit()
  {
    // The model is created once and then reused, with only its character swapped on later calls.
    if(_trainUnit == null)
      _trainUnit = VillageUnit.New(_definition, _unitParent, Vector3.zero);
    else
      _trainUnit.CharDefinition = _definition.character;

    // A unit without an owned weapon shows the default weapon listed for its character key.
    if(_definition.OwnWeapon == null)
    {
      CharacterDefaultWeaponDefinition def = LocalDatabase.Shared.GetDefinition<CharacterDefaultWeaponDefinition>(_definition.characterKey);
      _trainUnit.WeaponDefinition = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(def.weaponKeyname);
    }
    else
    {
      _trainUnit.WeaponDefinition = _definition.OwnWeapon.weaponDefinition;
    }
  }

  #region progress_bar
  /// <summary>
  /// Fills the eight bars with the unit's current extra stats against the per-character maximums,
  /// but only at or above the unlock grade; below it each bar is reset. Chance-type stats are
  /// stored as fractions and shown as percentages, e.g. CriticalChance 0.05 becomes 5 against a
  /// maximum of 0.2 shown as 20.
  /// </summary>
  private void InitializeStatProgressBar()
  {
    if(_definition.character.grade >= GlobalSettingData.Shared.AddStatUnlockGrade)
    {
      float attackPower = 0f;
      float hp = 0f;
      float criticalChance = 0f;
      float armor = 0f;
      float resistance = 0f;
      float criticalDamage = 0f;
      float accuracy = 0f;
      float dodge = 0f;

      // A unit with no AddStatKey has no extra stats yet, so every current value stays 0.
      if(!string.IsNullOrEmpty(_definition.AddStatKey))
      {
        AddStatData defData = LocalDatabase.Shared.GetDefinition<AddStatData>(_definition.AddStatKey);

        attackPower += defData.AttackPower;
        hp += defData.Hp;
        criticalChance += defData.CriticalChance * 100f;
        armor += defData.Armor;
        resistance += defData.Resistance;
        criticalDamage += defData.CriticalDamage * 100f; 
        accuracy += defData.Accuracy * 100f; 
        dodge += defData.Dodge * 100f;
      }

      AddStatMaxDefinition defMax = LocalDatabase.Shared.GetDefinition<AddStatMaxDefinition>(_definition.character.Stat.AddStatMaxId);

      _statAtk.Init(attackPower, defMax.AttackPower);
      _statHp.Init(hp, defMax.Hp);
      _statCriticalProb.Init(criticalChance, defMax.CriticalChance * 100f);
      _statDeffence.Init(armor, defMax.Armor);
      _statResist.Init(resistance, defMax.Resistance);
      _statCriticalDmg.Init(criticalDamage, defMax.CriticalDamage * 100f);
      _statAccuracy.Init(accuracy, defMax.Accuracy * 100f);
      _statDodge.Init(dodge, defMax.Dodge * 100f);
    }
    else
    {
      _statAtk.SetToDefault();
      _statHp.SetToDefault();
      _statCriticalProb.SetToDefault();
      _statDeffence.SetToDefault();
      _statResist.SetToDefault();
      _statCriticalDmg.SetToDefault();
      _statAccuracy.SetToDefault();
      _statDodge.SetToDefault();
    }
  }
  #endregion

  #region sort_and_set list
  /// <summary>
  /// Rebuilds _sortedItemDataList from _allItemDatas: ALL takes everything, and any other category
  /// keeps only matching items. It then sorts the list.
  /// </summary>
  private void SetCurrDefinitionList(AddStatItemDefinition.AddStatCategory category)
  {
    _sortedItemDataList.Clear();

    if(category == AddStatItemDefinition.AddStatCategory.ALL)
    {
      _sortedItemDataList.AddRange(_allItemDatas);
    }
    else
    {
      for(int i=0; i<_allItemDatas.Length; ++i)
      {
        if(_allItemDatas[i].Definition.Category == category)
        {
          _sortedItemDataList.Add(_allItemDatas[i]);
        }
      }
    }

    Sort();
  }

  /// <summary>
  /// Three stable passes run from the least to the most significant key. The result is ordered by
  /// category ascending, then AddStatPoint descending, then GreatProb descending. For example,
  /// A(cat 1, TP 5, prob 0.1), B(cat 0, TP 3, prob 0.2) and C(cat 1, TP 5, prob 0.3) become C,B,A,
  /// then C,A,B, then B,C,A.
  /// </summary>
  private void Sort()
  {
    SortToCritical(_sortedItemDataList);
    SortToTP(_sortedItemDataList);
    SortToType(_sortedItemDataList);
  }

  /// <summary>
  /// Bubble sort that swaps neighbours only on a strict less-than. Equal categories keep the order
  /// left by the earlier passes, which the three-key ordering depends on.
  /// </summary>
  private void SortToType(List<AddStatItemData> list)
  {
    for(int i = list.Count-1; i >= 0; --i)
    {
      for(int e = list.Count-1; e > 0; --e)
      {
        if(list[e].Definition.Category < list[e-1].Definition.Category)
          KyUtil.SwapList(list, e, e-1);
      }
    }
  }

  /// <summary>
  /// Bubble sort putting higher GreatProb first; run first, so it only breaks ties left by the two
  /// later passes.
  /// </summary>
  private void SortToCritical(List<AddStatItemData> list)
  {
    for(int i = list.Count-1; i >= 0; --i)
    {
      for(int e = list.Count-1; e > 0; --e)
      {
        if(list[e].Definition.GreatProb > list[e-1].Definition.GreatProb)
          KyUtil.SwapList(list, e, e-1);
      }
    }
  }

  /// <summary>
  /// Bubble sort putting higher AddStatPoint first, with ties keeping the GreatProb order.
  /// </summary>
  private void SortToTP(List<AddStatItemData> list)
  {
    for(int i = list.Count-1; i >= 0; --i)
    {
      for(int e = list.Count-1; e > 0; --e)
      {
        if(list[e].Definition.AddStatPoint > list[e-1].Definition.AddStatPoint)
          KyUtil.SwapList(list, e, e-1);
      }
    }
  }
  #endregion

  #region set_layout
  /// <summary>
  /// Fills the scroll area with one row per sorted item, reusing existing layout rows by index and
  /// grabbing pooled ones when short. The inventory row is detached first so that layout indices
  /// line up with item indices. Surplus rows are released from the end backwards so that removals
  /// don't shift indices still to visit. For example, 5 existing rows and 3 items reuse rows 0 to 2
  /// and release rows 4 and then 3.
  /// </summary>
  private void SetLayoutItems()
  {
    _layoutItemList.Clear();

    tk2dUILayout addTemp = _itemInventory.GetComponent<tk2dUILayout>();
    _scrollAbleArea.ContentLayoutContainer.RemoveLayout(addTemp);
    _itemInventory.transform.parent = _scrollAbleArea.transform;

    for(int i=0; i<_sortedItemDataList.Count; ++i)
    {
      if(_scrollAbleArea.ContentLayoutContainer.layoutItems.Count <= i)
      {
        GameObject newObj = ResourceManager.Shared.GrabPoolObject(kOVER_STAT_UI_ITEM_POOL_KEY);
        addTemp = newObj.GetComponent<tk2dUILayout>();
        _scrollAbleArea.ContentLayoutContainer.AddLayout(addTemp, tk2dUILayoutItem.AddPartyItem(96f));
        addTemp.transform.SetLocalZ(0);
      }
      else
      {
        addTemp = _scrollAbleArea.ContentLayoutContainer.layoutItems[i].layout;
      }

      UnitOverStatUIItem item = addTemp.GetComponent<UnitOverStatUIItem>();
      item.Init(this, _sortedItemDataList[i]);

      // Restores the highlight for items already slotted or marked for sale, since rows are
      // reinitialised on every rebuild or tab change.
      if(_addedSlotList.Contains(_sortedItemDataList[i]) || _sellList.Contains(_sortedItemDataList[i]))
        item.IsSelected = true;
      else
        item.IsSelected = false;

      _layoutItemList.Add(item);
    }

    for(int i=_scrollAbleArea.ContentLayoutContainer.layoutItems.Count-1; i>=_sortedItemDataList.Count; --i)
    {
      addTemp = _scrollAbleArea.ContentLayoutContainer.layoutItems[i].layout;
      _scrollAbleArea.ContentLayoutContainer.RemoveLayout(addTemp);
      addTemp.gameObject.ReleasePoolItem();
    }

    // The inventory-expansion row, when shown, is appended after the item rows so it always sits
    // last.
    if(_itemInventory.activeSelf)
    {
      _scrollAbleArea.ContentLayoutContainer.AddLayout(_itemInventory.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.AddPartyItem(96f));
      _itemInventory.transform.SetLocalZ(0);
    }

    // Scroll position returns to the start after each rebuild.
    _scrollAbleArea.scrollBar.Value = 0.0f;
  }
  #endregion

  /// <summary>
  /// Locks the item list when the unit is below the unlock grade or level, showing the thresholds.
  /// It also locks when every extra stat is already at its maximum.
  /// </summary>
  private void CheckLockScrollArea()
  {
    _bgLockScroll.SetActive(false);

    if(_definition.character.grade >= GlobalSettingData.Shared.AddStatUnlockGrade && _definition.PlayerUnitExData.level >= GlobalSettingData.Shared.AddStatUnlockLevel)
    {
      if(IsMaxAllStat())
      {
        _bgLockScroll.SetActive(true);
        _txtLockReason.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_ALL_MAX");
      }
    }
    else
    {
      _bgLockScroll.SetActive(true);
      _txtLockReason.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_UNLOCK_DESC"), GlobalSettingData.Shared.AddStatUnlockGrade, GlobalSettingData.Shared.AddStatUnlockLevel);
    }
  }
  
  /// <summary>
  /// Compares the raw stored values with the maximums, with no percentage scaling on either side.
  /// It returns true only when all eight stats have reached their limits, and false when the unit
  /// has no extra stats at all.
  /// </summary>
  private bool IsMaxAllStat()
  {
    if(string.IsNullOrEmpty(_definition.AddStatKey))
      return false;

    AddStatData defData = LocalDatabase.Shared.GetDefinition<AddStatData>(_definition.AddStatKey);
    AddStatMaxDefinition defMax = LocalDatabase.Shared.GetDefinition<AddStatMaxDefinition>(_definition.character.Stat.AddStatMaxId);

    if(defData.AttackPower >= defMax.AttackPower &&
       defData.Hp >= defMax.Hp &&
       defData.CriticalChance >= defMax.CriticalChance &&
       defData.Armor >= defMax.Armor &&
       defData.Resistance >= defMax.Resistance &&
       defData.CriticalDamage >= defMax.CriticalDamage &&
       defData.Accuracy >= defMax.Accuracy &&
       defData.Dodge >= defMax.Dodge)
      return true;

    return false;
  }

  /// <summary>
  /// Called by a list row when it is picked for training; it is ignored once every slot is full.
  /// The item's points go into the preview bars, and RemoveSlot takes the same amount back out.
  /// </summary>
  public void AddSlot(UnitOverStatUIItem item, AddStatItemData data)
  {
    if(_addedSlotList.Count < _slotItems.Length)
    {
      _addedSlotList.Add(data);
      UpdateSlots();
      item.IsSelected = true;

      AccumulateProgressNextValue(data.Definition.Type, data.Definition.AddStatPoint);
    }
  }

  public void RemoveSlot(UnitOverStatUIItem item, AddStatItemData data)
  {
    if(_addedSlotList.Count > 0)
    {
      // Removes the first matching entry, and later entries shift down one slot, which UpdateSlots
      // then redraws.
      _addedSlotList.Remove(data);
      UpdateSlots();
      item.IsSelected = false;

      AccumulateProgressNextValue(data.Definition.Type, -data.Definition.AddStatPoint);
    }
  }

  /// <summary>
  /// Redraws the slots from _addedSlotList and sums the gold cost and the great-result chance. For
  /// example, GreatProb 0.35 and 0.8 give 1.15, rounded to 115, and the label shows "100/100".
  /// tk2dEvent_Use later parses the cost label, so this must have run before a use.
  /// </summary>
  private void UpdateSlots()
  {
    // The use button is covered while no slot is filled.
    _btnUseLock.SetActive(_addedSlotList.Count == 0);

    int price = 0;
    float totalProb = 0f;

    for(int i=0; i<_slotEffectsParent.Length; ++i)
    {
      if(_addedSlotList.Count > i)
      {
        _slotSprites[i].SetSprite(_addedSlotList[i].Definition.Texture);
        _slotEffectsParent[i].gameObject.SetActive(true);

        price += _addedSlotList[i].Definition.EatPrice;
        totalProb += _addedSlotList[i].Definition.GreatProb;
      }
      else
      {
        _slotEffectsParent[i].gameObject.SetActive(false);
      }
    }

    _txtUseCost.text = price.ToString();

    int criticalProb = Mathf.RoundToInt(totalProb*100);
    _txtcriticalProb.text = string.Format("{0}/{1}", criticalProb > 100 ? 100 : criticalProb, 100);
    _criticalProbProgressBar.Value = criticalProb/100f;

    // Each bar shows its great-result preview only when some slotted item carries a chance above
    // zero.
    bool isCriticalProg = criticalProb > 0;
    _statAtk.SetActiveCriticalProgressBar(isCriticalProg);
    _statHp.SetActiveCriticalProgressBar(isCriticalProg);
    _statCriticalProb.SetActiveCriticalProgressBar(isCriticalProg);
    _statDeffence.SetActiveCriticalProgressBar(isCriticalProg);
    _statResist.SetActiveCriticalProgressBar(isCriticalProg);
    _statCriticalDmg.SetActiveCriticalProgressBar(isCriticalProg);
    _statAccuracy.SetActiveCriticalProgressBar(isCriticalProg);
    _statDodge.SetActiveCriticalProgressBar(isCriticalProg);
  }

  /// <summary>
  /// Adds a slotted item's points to the matching bar's preview. Chance-type stats are scaled by
  /// 100 as in InitializeStatProgressBar, and a negative value undoes an earlier add. An ALL item
  /// applies the value as a fraction of every maximum, e.g. 0.1 with a maximum Hp of 500 adds 50 to
  /// Hp. This is skipped when the character has no maximum id.
  /// </summary>
  private void AccumulateProgressNextValue(AddStatType type, float value)
  {
    if(type == AddStatType.ATTACKPOWER)
    {
      _statAtk.AddedValue += value;
    }
    else if(type == AddStatType.HP)
    {
      _statHp.AddedValue += value;
    }
    else if(type == AddStatType.CRITICALCHANCE)
    {
      _statCriticalProb.AddedValue += value*100;
    }
    else if(type == AddStatType.ARMOR)
    {
      _statDeffence.AddedValue += value;
    }
    else if(type == AddStatType.RESISTANCE)
    {
      _statResist.AddedValue += value;
    }
    else if(type == AddStatType.CRITICALDAMAGE)
    {
      _statCriticalDmg.AddedValue += value*100;
    }
    else if(type == AddStatType.ACCURACY)
    {
      _statAccuracy.AddedValue += value*100;
    }
    else if(type == AddStatType.DODGE)
    {
      _statDodge.AddedValue += value*100;
    }
    else if(type == AddStatType.ALL && !string.IsNullOrEmpty(_definition.character.Stat.AddStatMaxId))
    {
      AddStatMaxDefinition defMax = LocalDatabase.Shared.GetDefinition<AddStatMaxDefinition>(_definition.character.Stat.AddStatMaxId);

      _statAtk.AddedValue += defMax.AttackPower*value;
      _statHp.AddedValue += defMax.Hp*value;
      _statCriticalProb.AddedValue += defMax.CriticalChance*value*100;
      _statDeffence.AddedValue += defMax.Armor*value;
      _statResist.AddedValue += defMax.Resistance*value;
      _statCriticalDmg.AddedValue += defMax.CriticalDamage*value*100;
      _statAccuracy.AddedValue += defMax.Accuracy*value*100;
      _statDodge.AddedValue += defMax.Dodge*value*100;
    }
  }

  /// <summary>
  /// Marks an item for sale and recomputes the full sale total from scratch, so the total cannot
  /// drift from the list.
  /// </summary>
  public void AddSellList(UnitOverStatUIItem item, AddStatItemData definition)
  {
    item.IsSelected = true;
    _sellList.Add(definition);

    int sellCost = 0;
    foreach(AddStatItemData data in _sellList)
    {
      sellCost += data.Definition.SellPrice;
    }

    _btnSellLockConfirm.SetActive(false);
    _txtSellCost.text = sellCost.ToString();
  }

  /// <summary>
  /// Unmarks an item. An empty list covers the confirm button and shows a total of 0.
  /// </summary>
  public void RemoveSellList(UnitOverStatUIItem item, AddStatItemData definition)
  {
    item.IsSelected = false;
    _sellList.Remove(definition);

    int sellCost = 0;
    if(_sellList.Count == 0)
      _btnSellLockConfirm.SetActive(true);
    else
    {
      foreach(AddStatItemData data in _sellList)
      {
        sellCost += data.Definition.SellPrice;
      }
    }

    _txtSellCost.text = sellCost.ToString();
  }

  #region event_handler
  /// <summary>
  /// Use button handler. It checks in order: at least one non-GREAT item is slotted, the player
  /// confirms if any bar would pass its maximum, and enough gold is held. Only then does it send
  /// the request.
  /// </summary>
  private void tk2dEvent_Use()
  {
    List<AddStatType> types = new List<AddStatType>();
    for(int i=0; i<_addedSlotList.Count; ++i)
      types.Add(_addedSlotList[i].Definition.Type);
    
    // TrueForAll is also true for an empty list, so pressing use with no slots filled shows this
    // same message.
    if(types.TrueForAll( t => {
      if(t == AddStatType.GREAT)
        return true;
      else
        return false;
    }))
    {
      ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_NEED_ANOTHER_TYPE_TITLE"), 
                                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_NEED_ANOTHER_TYPE_DESC"), 
                                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), 
                                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), 
                                   SimpleMessageBoxPopup.Style.CONFIRM);

      return;
    }

    // Passing a maximum is allowed, but only through the OK_CANCEL popup whose OK callback sends
    // the request; that path skips the gold check below.
    if(_statAtk.IsExistOverValue() || _statHp.IsExistOverValue() || _statCriticalProb.IsExistOverValue() || 
       _statDeffence.IsExistOverValue() || _statResist.IsExistOverValue() || _statCriticalDmg.IsExistOverValue() || 
       _statAccuracy.IsExistOverValue() || _statDodge.IsExistOverValue())
    {
      ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_AREADY_MAX_TITLE"),
                                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_AREADY_MAX_DESC"), 
                                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), 
                                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                   SimpleMessageBoxPopup.Style.OK_CANCEL,
                                   delegate()
                                   { 
                                      HttpRequest_Use();
                                   });
      return;
    }

    // The cost is read back from the label text that UpdateSlots wrote.
    if(!UserHelper.CheckLocalCost(GoodsType.GOLD, int.Parse(_txtUseCost.text)))
      return;

    HttpRequest_Use();
  }

  private void HttpRequest_Use()
  {
    // Request body: the player id params plus the unit key and the key of each slotted item in
    // slot order.
    Hashtable param = NetHelper.PlayerIdParam;
    ArrayList itemdata = new ArrayList();

    for(int i=0; i<_addedSlotList.Count; ++i)
    {
      itemdata.Add(_addedSlotList[i].GetDefinitionKeyName());
    }

    param.Add("charid", _definition.GetDefinitionKeyName());
    param.Add("addstat_item_ids", itemdata);
    NetCommunicator.NewRequest("hero_addstat", param, "hero_addstat", null, HandleResponse_Use).Call();

    PlayerDataTracker.Shared.UpdatePlayerTrackingList( new PlayerTrackingType[]{ PlayerTrackingType.USE_RESOURCES });
  }

  /// <summary>
  /// On success the consumed items leave the local database before the animation, so the Init run
  /// by Co_Training no longer lists them. A failed reply leaves everything unchanged.
  /// </summary>
  private void HandleResponse_Use(NetCommunicator.Response res)
  {
    if(!res.IsSucceed)
      return;

    for(int i=0; i<_addedSlotList.Count; ++i)
    {
      LocalDatabase.Shared.RemoveDefinition<AddStatItemData>(_addedSlotList[i].GetDefinitionKeyName());
    }

    ParseReult(res.JsonHash);
    StartUsingAnimation();
  }

  /// <summary>
  /// Whether the last use produced a great result; it keeps its previous value when a reply lacks
  /// the "critical" key.
  /// </summary>
  bool _isCritical;
  /// <summary>
  /// Reads only the first entry of the "addstat_hero" array and takes its "critical" flag; other
  /// keys are ignored.
  /// </summary>
  private void ParseReult(Hashtable hash)
  {
    ArrayList array = hash["addstat_hero"] as ArrayList;
    Hashtable data = array[0] as Hashtable;

    foreach(string key in data.Keys)
    {
      switch(key)
      {
        case "addstat_hero":
          break;
        case "critical":
          {
            _isCritical = (bool)data[key];
          }
          break;
      }
    }
  }

  /// <summary>
  /// Blocks input and Exit, starts the dots text and lights one effect per filled slot. The bar
  /// stage is scheduled after a fraction of the eat clip equal to the filled share of slots. For
  /// example, a 2 s clip with 3 of 5 slots filled waits 1.2 s.
  /// </summary>
  private void StartUsingAnimation()
  {
    _isAnimating = true;
    tk2dUIManager.Instance.InputEnabled = false;
    AudioManager.Shared.Play("SND_TRAIN_BREAD_FLY");
    AudioManager.Shared.Play("SND_TRAIN_RISING_FORCE");
    StartCoroutine(Co_TrainingText());

    for(int i=0; i<_addedSlotList.Count; ++i)
      _slotEffects[i].SetActive(true);

    _aniEat.Play();
    MuInterval.SetUnique(delegate(int count)
    {
      StartCoroutine(Co_Training());
    }, _aniEat[_aniEat.clip.name].length * (_addedSlotList.Count/(float)_slotEffects.Length));
  }

  /// <summary>
  /// Plays the cheer motion and result text, animates every bar with the great flag, then waits
  /// until all bars stop. It then rebuilds the whole view from refreshed data. Init must come
  /// before SetCurrDefinitionList because it reloads _allItemDatas.
  /// </summary>
  private IEnumerator Co_Training()
  {
    _trainUnit.Fbx.Play("tada", delegate(object o) 
    {
      _trainUnit.Fbx.Play("idle", null, null, true);
    }, null, true);

    _goUsedResult.SetActive(true);
    if(_isCritical)
      _txtUsedResult.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BREAD_CRIT");
    else
      _txtUsedResult.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BREAD_NORMAL");

    _statAtk.StartProgressBarAni(_isCritical);
    _statHp.StartProgressBarAni(_isCritical);
    _statCriticalProb.StartProgressBarAni(_isCritical);
    _statDeffence.StartProgressBarAni(_isCritical);
    _statResist.StartProgressBarAni(_isCritical);
    _statCriticalDmg.StartProgressBarAni(_isCritical);
    _statAccuracy.StartProgressBarAni(_isCritical);
    _statDodge.StartProgressBarAni(_isCritical);

    while(!IsAllProgressBarAniFinished())
      yield return null;

    _goUsedResult.SetActive(false);
    _addedSlotList.Clear();
    UpdateSlots();

    Init();

    SetCurrDefinitionList((AddStatItemDefinition.AddStatCategory)_toggleBtnGroup.SelectedIndex);
    SetLayoutItems();

    // Re-reads the unit by key so the bars and list lock reflect the stats returned by the use.
    Set(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_definition.key));

    // Clearing the flag re-enables Exit and also ends the Co_TrainingText loop.
    _isAnimating = false;
    tk2dUIManager.Instance.InputEnabled = true;
  }

  private bool IsAllProgressBarAniFinished()
  {
    if(_statAtk.IsAnimating || _statHp.IsAnimating || _statCriticalProb.IsAnimating || 
       _statDeffence.IsAnimating || _statResist.IsAnimating || _statCriticalDmg.IsAnimating || 
       _statAccuracy.IsAnimating || _statDodge.IsAnimating)
      return false;

    return true;
  }

  /// <summary>
  /// Covers the item list and cycles the training text through one, two and three dots every 0.25
  /// s. The loop checks _isAnimating only after a full cycle, so it can run up to 0.75 s past the
  /// end of the animation.
  /// </summary>
  private IEnumerator Co_TrainingText()
  {
    _bgLockScroll.SetActive(true);

    string dot = ".";
    while(_isAnimating)
    {
      for(int i=1; i<4; ++i)
      {
        string dots = string.Empty;
        for(int e=0; e<i; ++e)
          dots += dot;

        _txtLockReason.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_ING") + dots;
        yield return new WaitForSeconds(0.25f);
      }
    }
  }

  /// <summary>
  /// Slot click handler: only filled slots react. The slotted item is removed through its list row,
  /// so nothing happens when that row is not in the current tab.
  /// </summary>
  private void tk2dEvent_SlotBtnClick(tk2dUIItem sender)
  {
    for(int i=0; i<_addedSlotList.Count; ++i)
    {
      if(_slotItems[i] == sender)
      {
        for(int e=0; e<_layoutItemList.Count; ++e)
        {
          if(_layoutItemList[e].ItemData == _addedSlotList[i])
          {
            RemoveSlot(_layoutItemList[e], _layoutItemList[e].ItemData);
            break;
          }
        }
        break;
      }
    }
  }

  /// <summary>
  /// Opens the limit-increase popup. On OK with enough jewels it sends the purchase, and the popup
  /// closes whatever the choice.
  /// </summary>
  private void tk2dEvent_IncreaseInventory()
  {
    PopIncreaseInventory inventoryPop = PopupUIManager.Shared.CreatePopup(PopupType.IncreaseInventory).GetComponent<PopIncreaseInventory>();

    inventoryPop.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_ADDSTAT_ITEM_POPUP_TITLE");
    inventoryPop.txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_ADDSTAT_ITEM_POPUP_DESC"), GlobalSettingData.Shared.AddStatItemLimitIncrease);
    inventoryPop.txtPrice.text = GlobalSettingData.Shared.AddStatItemLimitIncreasePrice.ToString();

    inventoryPop.OnClose += delegate(Popup pop, PopupResult result) 
    {
      if(result == PopupResult.OK)
      {
        if(UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.AddStatItemLimitIncreasePrice))
        {
          Hashtable param = NetHelper.PlayerIdParam;
          param.Add("type", "ADDSTAT_ITEM");
          NetCommunicator.NewRequest("buy_inventory", param, "increaseSlot", null, HandleResponse_IncreaseInventory).Call();
          PlayerDataTracker.Shared.UpdatePlayerTrackingList( new PlayerTrackingType[]{ PlayerTrackingType.USE_RESOURCES });
        }
      }     
      pop.Exit();
    };
  }
  
  /// <summary>
  /// On success refreshes the owned count label. Once the limit reaches the global cap, the
  /// expansion row is taken out of the scroll layout the same way SetLayoutItems does, then hidden.
  /// </summary>
  private void HandleResponse_IncreaseInventory(NetCommunicator.Response res)
  {
    if(res.IsSucceed)
    {
      _txtRemainCnt.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_ITEM_OWNED"), _allItemDatas.Length, PlayerInfo.Shared.AddStatItemMaxCount);

      if(PlayerInfo.Shared.AddStatItemMaxCount >= GlobalSettingData.Shared.AddStatItemInvenMax)
      {
        tk2dUILayout addTemp = _itemInventory.GetComponent<tk2dUILayout>();
        _scrollAbleArea.ContentLayoutContainer.RemoveLayout(addTemp);
        _itemInventory.transform.parent = _scrollAbleArea.transform;

        _itemInventory.SetActive(false);
        _btnInventory.gameObject.SetActive(false);
      }

      SimpleMessageBoxPopup msgBox = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
      msgBox.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_ADDSTAT_ITEM_DONE_TITLE");
      msgBox.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_ADDSTAT_ITEM_DONE_DESC");
      msgBox.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;

      msgBox.OnClose += delegate(Popup pop, PopupResult result1) 
      {
        pop.Exit();
      };
    }
  }
  
  /// <summary>
  /// Tab handler: ignored before item data is loaded or when no tab is selected.
  /// </summary>
  private void tk2dEvent_OnTabToggled(tk2dUIToggleButtonGroup group)
  {
    if(_allItemDatas == null || group.SelectedIndex < 0)
      return;

    SetCurrDefinitionList((AddStatItemDefinition.AddStatCategory)group.SelectedIndex);
    SetLayoutItems();
  }
  
  /// <summary>
  /// Switches to the sell layer and puts every row in selling mode. Rows already highlighted,
  /// including items sitting in training slots, are added to the sell list, and the total covers
  /// them all.
  /// </summary>
  private void tk2dEvent_Sell()
  {
    _layerTrain.SetActive(false);
    _layerSell.SetActive(true);
    _bgLockInfo.SetActive(true);
    _bgLockScroll.SetActive(false);

    _btnSellLockConfirm.SetActive(true);

    int price = 0;
    foreach(UnitOverStatUIItem item in _layoutItemList)
    {
      item.SellingMode = true;

      if(_sellList.Contains(item.ItemData))
      {
        price += item.ItemData.Definition.SellPrice;
        _btnSellLockConfirm.SetActive(false);
      }
      else if(item.IsSelected)
      {
        price += item.ItemData.Definition.SellPrice;
        _btnSellLockConfirm.SetActive(false);

        _sellList.Add(item.ItemData);
      }
    }

    _txtSellCost.text = price.ToString();
  }
  
  /// <summary>
  /// Returns to the training layer, re-checks the list lock, and clears the sell list. Highlights
  /// are kept only for items still in training slots.
  /// </summary>
  private void tk2dEvent_CancelSell()
  {
    _layerTrain.SetActive(true);
    _layerSell.SetActive(false);
    _bgLockInfo.SetActive(false);
    CheckLockScrollArea();

    foreach(UnitOverStatUIItem item in _layoutItemList)
    {
      item.SellingMode = false;
      item.IsSelected = false;

      if(_addedSlotList.Contains(item.ItemData))
        item.IsSelected = true;
    }

    _sellList.Clear();
  }
  
  /// <summary>
  /// Sends the keys of all items marked for sale; nothing is sent when the list is empty.
  /// </summary>
  private void tk2dEvent_ConfirmSell()
  {
    if(_sellList.Count == 0)
      return;

    System.Collections.Hashtable param = NetHelper.PlayerIdParam;
    ArrayList sellArr = new ArrayList();
    
    foreach(AddStatItemData data in _sellList)
    {
      sellArr.Add(data.GetDefinitionKeyName());
    }
    param.Add("addstat_item_ids", sellArr);
    NetCommunicator.NewRequest("sell_playeraddstat_item", param, "SellAddStatItem", null, HandleResponse_SellAddStatItem).Call();
  }

  /// <summary>
  /// On success removes the sold items locally and shows any gold reward, then rebuilds the view as
  /// after a use. The local removal must precede tk2dEvent_CancelSell, which empties _sellList.
  /// </summary>
  private void HandleResponse_SellAddStatItem(NetCommunicator.Response res)
  {
    if(res.IsSucceed)
    {
      if(res.JsonHash.ContainsKey("sell_playeraddstat_item"))
      {
        foreach(AddStatItemData data in _sellList)
        {
          LocalDatabase.Shared.RemoveDefinition<AddStatItemData>(data.GetDefinitionKeyName());
        }

        Hashtable hash = res.JsonHash["sell_playeraddstat_item"] as Hashtable;
        int goldReward = -1;

        if(hash.ContainsKey("gold"))
        {
          // Gold arrives as a float in the parsed reply and is truncated to int, e.g. 1500.0
          // becomes 1500.
          goldReward = (int)(float)hash["gold"];

          string texture = EtcUtils.GetSingleRewardTextureName(EREWARD_TYPE.GOLD, goldReward);
          SingleRewardPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward).GetComponent<SingleRewardPopup>();
          popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_TITLE"))
               .SetUpperLabel(string.Empty)
               .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_DESC")))
               .SetImage(texture, Vector2.one)
               .SetLowerLabel(goldReward, EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.GOLD));
        }
      }

      tk2dEvent_CancelSell();

      Init();

      SetCurrDefinitionList((AddStatItemDefinition.AddStatCategory)_toggleBtnGroup.SelectedIndex);
      SetLayoutItems();

      Set(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_definition.key));
    }
  }
  #endregion

  #region pooling
  /// <summary>
  /// Registers the row pool once per manager, loading the row prefab from Resources and
  /// pre-creating 10 instances.
  /// </summary>
  public static void Pooling(GameObjectPoolManager pool_manager)
  {
    if(pool_manager.ExistPoolContext(kOVER_STAT_UI_ITEM_POOL_KEY))
      return;

    GameObjectPoolManager.PoolContext pool_context = pool_manager.GetOrNewPoolContext(kOVER_STAT_UI_ITEM_POOL_KEY);

    pool_context.ResourceKey = "UI/UnitOverStatUI/UnitOverStatUIItem";
    pool_context.UserTag = null;
    pool_context.OnGrabItem += HandlePool_OnGrabItem;
    pool_context.OnReleaseItem += HandlePool_OnReleaseItem;
    pool_context.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c)
    {
      GameObject result = GameObject.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
      return result;
    };

    pool_context.Pooling(10);
  }

  /// <summary>
  /// Released rows are detached from the scroll area and hidden until grabbed again.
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

  /// <summary>
  /// Adds a tutorial target on the first list row; it returns false when the list is empty.
  /// </summary>
  public bool FindFirstFruit()
  {
    if(_layoutItemList.Count <= 0)
      return false;

    _layoutItemList[0].GetComponent<SimpleTargetFinder>().Add();
    return true;
  }

  /// <summary>
  /// Tutorial version of Set: the bars are filled without the unlock-grade check, and the list is
  /// never locked.
  /// </summary>
  public void Set_forTutorial(BattleUnitDefinition definition)
  {
    _definition = definition;
    
    SetVillageUnit();
    InitializeStatProgressBar_fotTutorial();
    _bgLockScroll.SetActive(false);
  }
  
  private void InitializeStatProgressBar_fotTutorial()
  {
    float attackPower = 0f;
    float hp = 0f;
    float criticalChance = 0f;
    float armor = 0f;
    float resistance = 0f;
    float criticalDamage = 0f;
    float accuracy = 0f;
    float dodge = 0f;
    
    if(!string.IsNullOrEmpty(_definition.AddStatKey))
    {
      AddStatData defData = LocalDatabase.Shared.GetDefinition<AddStatData>(_definition.AddStatKey);
      
      attackPower += defData.AttackPower;
      hp += defData.Hp;
      criticalChance += defData.CriticalChance * 100f;
      armor += defData.Armor;
      resistance += defData.Resistance;
      criticalDamage += defData.CriticalDamage * 100f; 
      accuracy += defData.Accuracy * 100f; 
      dodge += defData.Dodge * 100f;
    }
    
    // Characters without a maximum id fall back to a fixed maximum definition, so the tutorial
    // bars always have limits.
    string key = _definition.character.Stat.AddStatMaxId;
    if(string.IsNullOrEmpty(key))
    {
      key = "STAT_CHA_PR_6_CRIT_ANGELHEAL";
    }

    AddStatMaxDefinition defMax = LocalDatabase.Shared.GetDefinition<AddStatMaxDefinition>(key);
    
    _statAtk.Init(attackPower, defMax.AttackPower);
    _statHp.Init(hp, defMax.Hp);
    _statCriticalProb.Init(criticalChance, defMax.CriticalChance * 100f);
    _statDeffence.Init(armor, defMax.Armor);
    _statResist.Init(resistance, defMax.Resistance);
    _statCriticalDmg.Init(criticalDamage, defMax.CriticalDamage * 100f);
    _statAccuracy.Init(accuracy, defMax.Accuracy * 100f);
    _statDodge.Init(dodge, defMax.Dodge * 100f);
  }
}

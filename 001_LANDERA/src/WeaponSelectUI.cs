/*
 * Lets the player pick one weapon from those a choice-gacha definition allows, either when buying
 * in the shop or when claiming a mail. SetData or SetDataFromMail records the source, then
 * SetChoiceInfo selects the first class tab, which runs OnToggleClass and SetSortList to filter,
 * sort and preselect candidates. The list scrolls through five pooled row containers of three
 * items each, filled on demand by OnScrollItemUpdate, while SetWeaponInfo and SetWeaponOption show
 * the chosen weapon. OnBuyConfirm asks for confirmation and then sends the purchase or mail claim;
 * a successful reply shows the result and closes this popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeaponSelectUI : Popup
{
  public enum OPEN_TYPE
  {
    SHOP,
    MAIL,
  }

  /// <summary>
  /// Pool key shared by Pooling, which registers the row prefab, and Init, which grabs rows from
  /// it.
  /// </summary>
  public const string kWEAPON_SELECT_ITEM_UI_POOL_KEY = "weapon.select.item.ui.pool";

  /// <summary>
  /// Number of row containers pre-created and reused by the recycling scroll list; rows are redrawn
  /// with new data rather than added.
  /// </summary>
  public const int kWEAPON_SELECT_ITEM_UI_POOL_COUNT = 5;

  [SerializeField]
  private tk2dTextBoxStyleData _atkData;
  [SerializeField]
  private tk2dTextBoxStyleData _defData;
  [SerializeField]
  private tk2dTextBoxStyleData _utlkData;
  [SerializeField]
  private tk2dTextBoxStyleData _excData;
  [SerializeField]
  private tk2dTextBoxStyleData _rndData;
  [SerializeField]
  private tk2dTextBoxStyleData _none;
  [SerializeField]
  private tk2dTextBoxStyleData _excDescData;
  [SerializeField]
  private tk2dTextBoxStyleData _elseDescData;

  [SerializeField]
  private RecycleScrollContainer _weaponScrollContainer;
  [SerializeField]
  private tk2dUIScrollableArea _weaponScrollArea;

  [SerializeField]
  private tk2dUIToggleButtonGroup _classTabbarToggleGroup;

  [SerializeField]
  private tk2dTextMesh _title;
  [SerializeField]
  private tk2dTextMesh _helpDesc;

  [SerializeField]
  private tk2dTextMesh _weaponName;
  [SerializeField]
  private tk2dSprite _weaponIcon;
  [SerializeField]
  private StarSetting _weaponStar;
  [SerializeField]
  private tk2dTextMesh _ownerName;
  [SerializeField]
  private tk2dClippedSprite _ownerIcon;

  [SerializeField]
  private tk2dTextMesh _class;
  [SerializeField]
  private tk2dSprite _classIcon;
  [SerializeField]
  private tk2dTextMesh _atkPower;
  [SerializeField]
  private tk2dTextMesh _atkSpeed;
  [SerializeField]
  private tk2dTextMesh[] _optionTitle;
  [SerializeField]
  private tk2dTextBoxHelper[] _optionTitleStyle;
  [SerializeField]
  private tk2dTextMesh[] _optionContent;
  [SerializeField]
  private tk2dTextBoxHelper[] _optionContentStyle;
  [SerializeField]
  private tk2dUIScrollableArea _optionScrollArea;
  [SerializeField]
  private tk2dTextMesh[] _optionNone;

  /// <summary>
  /// Row components grabbed in Init; SetWeaponInfo walks all of them to move the selection
  /// highlight.
  /// </summary>
  private List<WeaponSelectUIContainer> _weaponItemList = new List<WeaponSelectUIContainer>();

  /// <summary>
  /// Filtered and sorted candidates; row n shows entries n*3 to n*3+2.
  /// </summary>
  private List<BattleWeaponDefinition> _weaponDefList = new List<BattleWeaponDefinition>();

  private ShopCategoryGoods _shopData;
  private ShopChoiceGachaDefinition _choiceDef;
  private BattleWeaponDefinition _selectWeaponDef;

  private MailUIManager _mailOwner;
  private MailData _mailData;

  /// <summary>
  /// When _sortAll is true, _sortWeaponType is ignored by the filter.
  /// </summary>
  private bool _sortAll;
  private UnitWeaponCategory _sortWeaponType;
  private OPEN_TYPE _openType;

  private bool _posSaved;
  private Vector3 _originPos;

  /// <summary>
  /// Must run before any data is set, since it creates the rows and wires the item-update callback
  /// that reads _weaponDefList.
  /// </summary>
  public override void Init()
  {
    for (int i = 0; i < kWEAPON_SELECT_ITEM_UI_POOL_COUNT; ++i)
    {
      GameObject o = ResourceManager.Shared.GrabPoolObject(kWEAPON_SELECT_ITEM_UI_POOL_KEY);
      RecycleScrollItem scrollItem = o.GetComponent<RecycleScrollItem>();
      this._weaponScrollContainer.AddItemObject(scrollItem);
      this._weaponItemList.Add(scrollItem.GetComponent<WeaponSelectUIContainer>());
    }

    this._weaponScrollContainer.onUpdateItem = this.OnScrollItemUpdate;
    this._weaponScrollContainer.SetScrollArea(this._weaponScrollArea);
  }

  /// <summary>
  /// Returns every row still in the scroll layout to the pool after removing this popup from the
  /// manager's list.
  /// </summary>
  public override void Exit()
  {
    PopupUIManager.Shared.ListPop(this);

    var items = this._weaponScrollArea.ContentLayoutContainer.layoutItems;

    foreach (var item in items)
    {
      GameObject go = item.gameObj as GameObject;
      go.ReleasePoolItem();
    }
  }

  void OnDestroy()
  {
    this._atkData = null;
    this._defData = null;
    this._utlkData = null;
    this._excData = null;
    this._rndData = null;
    this._none = null;
    this._excDescData = null;
    this._elseDescData = null;
    this._shopData = null;
    this._mailData = null;
    this._mailOwner = null;
    this._choiceDef = null;
  }

  /// <summary>
  /// Registers the row pool only once per manager, loading the container prefab from Resources and
  /// pre-creating five instances.
  /// </summary>
  public static void Pooling(GameObjectPoolManager pool_manager)
  {
    if (pool_manager.ExistPoolContext(kWEAPON_SELECT_ITEM_UI_POOL_KEY) == false)
    {
      GameObjectPoolManager.PoolContext c = pool_manager.GetOrNewPoolContext(kWEAPON_SELECT_ITEM_UI_POOL_KEY);
      c.ResourceKey = "UI/Point/WeaponSelectUIContainer";
      c.UserTag = null;
      c.OnGrabItem += HandlePool_OnGrabItem;
      c.OnReleaseItem += HandlePool_OnReleaseItem;
      c.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c)
      {
        GameObject o = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
        return o;
      };

      c.Pooling(kWEAPON_SELECT_ITEM_UI_POOL_COUNT);
    }
  }

  /// <summary>
  /// Detaches and hides a returned row so it no longer sits under this popup.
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

  /// <summary>
  /// Opening from the shop clears any mail source, so OnBuyConfirm takes the purchase path.
  /// </summary>
  public void SetData(ShopCategoryGoods shopDef, ShopChoiceGachaDefinition def)
  {
    this._shopData = shopDef;
    this._choiceDef = def;
    this._mailData = null;
    this._mailOwner = null;
    this._openType = OPEN_TYPE.SHOP;
    this.SetChoiceInfo();
  }

  /// <summary>
  /// The mail's ItemAmount is used as the key to look up the choice-gacha definition; the shop
  /// source is cleared so OnBuyConfirm takes the mail path.
  /// </summary>
  public void SetDataFromMail(MailUIManager mailOwner, MailData data)
  {
    this._shopData = null;
    this._mailData = data;
    this._mailOwner = mailOwner;
    this._openType = OPEN_TYPE.MAIL;
    this._choiceDef = LocalDatabase.Shared.GetDefinition<ShopChoiceGachaDefinition>(data.ItemAmount);
    this.SetChoiceInfo();
  }

  /// <summary>
  /// A null Help leaves the help text empty. Forcing tab 0 and calling OnToggleClass directly
  /// rebuilds the list for every category.
  /// </summary>
  private void SetChoiceInfo()
  {
    this._title.text = TextLocaleDefinition.GetCurrentLocaleText(this._choiceDef.Name);
    this._helpDesc.text = this._choiceDef.Help == null ? string.Empty : TextLocaleDefinition.GetCurrentLocaleText(this._choiceDef.Help);
    this._classTabbarToggleGroup.SelectedIndex = 0;
    this.OnToggleClass(this._classTabbarToggleGroup);
  }

  /// <summary>
  /// A weapon is kept only if it is a hero weapon of exactly the choice's grade, matches the
  /// selected tab, passes the choice's class and rarity lists, and is not banned.
  /// </summary>
  private void SetSortList()
  {
    this._weaponDefList.Clear();

    foreach (var item in LocalDatabase.Shared.GetDefinitions<BattleWeaponDefinition>())
    {
      if (item.type != BattleWeaponDefinition.WeaponType.HERO)
        continue;

      if (item.grade != this._choiceDef.Grade)
        continue;

      if (!this._sortAll && item.category.categoryType != this._sortWeaponType)
        continue;

      // An empty or null class list or rarity list means no restriction from that list.
      if (this._choiceDef.WeaponClassType != null && this._choiceDef.WeaponClassType.Count > 0
        && !this._choiceDef.WeaponClassType.Contains(item.category.categoryType))
        continue;

	  if (this._choiceDef.WeaponRarity != null && this._choiceDef.WeaponRarity.Count > 0
		&& !this._choiceDef.WeaponRarity.Contains(item.Rarity))
		  continue;

      if (this._choiceDef.BannedList != null && this._choiceDef.BannedList.Contains(item.keyname))
        continue;

      this._weaponDefList.Add(item);
    }

    // With no candidates the list is hidden and the method returns, so the previously selected
    // weapon stays shown in the detail panel.
    if (this._weaponDefList.Count <= 0)
    {
      this._weaponScrollContainer.gameObject.SetActive(false);
      return;
    }
    else
    {
      this._weaponScrollContainer.gameObject.SetActive(true);
    }

    // Ordered by category, then WeaponNum, then keyname, so every tab and each rebuild show the
    // same order.
    this._weaponDefList.Sort(SortByClass);

    this._weaponScrollContainer.ClearItemInfo();

    // Adds one 108-unit row for each group of three weapons; 7 weapons add rows at counts 0, 3 and
    // 6, giving three rows.
    int cnt = 0;
    foreach (var item in this._weaponDefList)
    {
      if (cnt % 3 == 0)
        this._weaponScrollContainer.AddItemInfo(108f);

      ++cnt;
    }

    // Resets the recycler, then sizes the scroll area from the new row total and scrolls back to
    // the top.
    this._weaponScrollContainer.Reset();
    this._weaponScrollArea.ContentLength = this._weaponScrollContainer._scrollSize;
    this._weaponScrollArea.scrollBar.Value = 0f;

    // Selects the first sorted weapon on each rebuild, including every tab change.
    if (this._weaponDefList.Count > 0)
      this.SetWeaponInfo(this._weaponDefList[0]);
  }

  private int SortByClass(BattleWeaponDefinition a, BattleWeaponDefinition b)
  {
    if (a.category.categoryType != b.category.categoryType)
      return a.category.categoryType.CompareTo(b.category.categoryType);
    else if (a.WeaponNum != b.WeaponNum)
      return a.WeaponNum.CompareTo(b.WeaponNum);
    else
      return a.keyname.CompareTo(b.keyname);
  }

  /// <summary>
  /// Fills a recycled row from its row index; for 7 weapons, row 2 shows entry 6 and hides its
  /// other two items.
  /// </summary>
  private void OnScrollItemUpdate(RecycleScrollItem item)
  {
    WeaponSelectUIContainer container = item.GetComponent<WeaponSelectUIContainer>();
    container.Index = item._info._index;
    int count = item._info._index * 3;

    foreach (WeaponSelectUIItem uiItem in container._items)
    {
      if (count < this._weaponDefList.Count)
      {
        BattleWeaponDefinition def = this._weaponDefList[count];

        uiItem.gameObject.SetActive(true);
        uiItem.Init(this);
        uiItem.SetData(def);
        // Reapplies the highlight, because a recycled item may have last shown a different weapon.
        uiItem.IsOn = (def == this._selectWeaponDef);
      }
      else
      {
        uiItem.gameObject.SetActive(false);
      }

      ++count;
    }
  }

  private void SaveDefaultWeaponPos()
  {
    if (!this._posSaved)
    {
      this._originPos = this._weaponIcon.transform.localPosition;
      this._posSaved = true;
    }
  }

  /// <summary>
  /// Makes the weapon the current selection used by the confirm requests, and fills the detail
  /// panel.
  /// </summary>
  private void SetWeaponInfo(BattleWeaponDefinition weapon)
  {
    this._selectWeaponDef = weapon;

    // Only pooled rows are walked; rows filled later get their highlight in OnScrollItemUpdate.
    foreach (WeaponSelectUIContainer container in this._weaponItemList)
    {
      foreach (WeaponSelectUIItem item in container._items)
      {
        item.IsOn = (item.Definition == this._selectWeaponDef);
      }
    }

    this.SaveDefaultWeaponPos();

    this._weaponName.text = TextLocaleDefinition.GetCurrentLocaleText(weapon.name);
    EtcUtils.SetWeapon(this._weaponIcon, weapon, Vector3.zero);
    this._weaponStar.SetStar(weapon.grade);

    // Among the required heroes, the owner shown is the one with the lowest grade; on a tie, the
    // first one listed stays because the comparison is strict. With no required heroes, the name
    // and icon are hidden.
    BattleCharacterDefinition minGradeHero = null;

    foreach (var heroKey in weapon.ReqHero)
    {
      var hero = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(heroKey);

      if (minGradeHero == null || minGradeHero.grade > hero.grade)
        minGradeHero = hero;
    }

    if (minGradeHero != null)
    {
	  this._ownerName.text = TextLocaleDefinition.GetCurrentLocaleText(minGradeHero.name);
	  this._ownerIcon.renderer.enabled = true;
      this._ownerIcon.SetSprite(minGradeHero.FaceImageResourceName);
    }
    else
    {
      this._ownerName.text = string.Empty;
      this._ownerIcon.renderer.enabled = false;
    }

    this._class.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetWeaponCategoryText(weapon.category.categoryType));
    // Commit updates the text mesh so its renderer bounds fit the new text before they are used
    // below.
    this._class.Commit();
    // Puts the class icon to the left of the label: the label's x minus its full width minus 12.
    this._classIcon.transform.SetLocalX(this._class.transform.localPosition.x - this._class.renderer.bounds.extents.x * 2f - 12f);
    this._classIcon.ChangeClassLabelByWeapon(weapon.category.categoryType);

    this._atkPower.text = weapon.attackDamage.ToString();
    this._atkSpeed.text = weapon.attackCountPerSec.ToString("0.0");

	// Fills the placeholder text for each of the three slots; antique weapons get different
	// requirement texts.
	if (weapon.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
	{
		this._optionNone[0].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_EXCEED_4");
		this._optionNone[1].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_EXCEED_4_2");
		this._optionNone[2].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_EXCEED_5");
	}
	else
	{
		this._optionNone[0].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_3");
		this._optionNone[1].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_3");
		this._optionNone[2].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_5");
	}

    for (int i = 0; i < 3; ++i)
      this.SetWeaponOption(i);
  }

  /// <summary>
  /// Shows slot index 0 to 2 of the selected weapon: a titled option, or a placeholder if the slot
  /// is NONE. Returns false for NONE, leaving the old title and content text in place.
  /// </summary>
  private bool SetWeaponOption(int index)
  {
    EWEAPON_SLOT_TYPE slotType;

    switch (index)
    {
      case 0: slotType = this._selectWeaponDef.Slot1Type; break;
      case 1: slotType = this._selectWeaponDef.Slot2Type; break;
      case 2: slotType = this._selectWeaponDef.Slot3Type; break;
      default: slotType = EWEAPON_SLOT_TYPE.NONE; break;
    }

    this._optionTitle[index].gameObject.SetActive(slotType != EWEAPON_SLOT_TYPE.NONE);
    this._optionNone[index].gameObject.SetActive(slotType == EWEAPON_SLOT_TYPE.NONE);

    // The third slot's content sits in its own scroll area, which is hidden when that slot is
    // empty.
    if (index == 2)
      this._optionScrollArea.gameObject.SetActive(slotType != EWEAPON_SLOT_TYPE.NONE);

    switch (slotType)
    {
      case EWEAPON_SLOT_TYPE.ATTACK:
        this._optionTitleStyle[index].StyleData = this._atkData;
        this._optionContentStyle[index].StyleData = this._elseDescData;
        break;

      case EWEAPON_SLOT_TYPE.DEFENSE:
        this._optionTitleStyle[index].StyleData = this._defData;
        this._optionContentStyle[index].StyleData = this._elseDescData;
        break;

      case EWEAPON_SLOT_TYPE.UTILITY:
        this._optionTitleStyle[index].StyleData = this._utlkData;
        this._optionContentStyle[index].StyleData = this._elseDescData;
        break;

      case EWEAPON_SLOT_TYPE.RANDOM:
        this._optionTitleStyle[index].StyleData = this._rndData;
        this._optionContentStyle[index].StyleData = this._elseDescData;
        break;

      case EWEAPON_SLOT_TYPE.EXCLUSIVE:
        this._optionTitleStyle[index].StyleData = this._excData;
        this._optionContentStyle[index].StyleData = this._excDescData;
        break;

      default:
        return false;
    }

    // The title and, for fixed slot types, the description both use the slot type's text key.
    this._optionTitle[index].text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(slotType));

    switch (slotType)
    {
      case EWEAPON_SLOT_TYPE.ATTACK:
      case EWEAPON_SLOT_TYPE.DEFENSE:
      case EWEAPON_SLOT_TYPE.UTILITY:
        this._optionContent[index].text =
          string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_CONVERT_FIX_OPTION_DESC"),
            TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(slotType)));
        break;

      case EWEAPON_SLOT_TYPE.EXCLUSIVE:
        // Exclusive slots show the display format of the option tied to this weapon's key.
        this._optionContent[index].text = TextLocaleDefinition.GetCurrentLocaleText(WeaponOptionDefinition.GetFromWeaponKey(this._selectWeaponDef.GetDefinitionKeyName()).DspFormat);
        break;

      case EWEAPON_SLOT_TYPE.RANDOM:
        this._optionContent[index].text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_CONVERT_RANDOM_OPTION_DESC");
        break;
    }

    // Resizes the third slot's scroll area to the full height of the committed text and scrolls it
    // back to the top.
    if (index == 2)
    {
      this._optionContent[index].Commit();
      this._optionScrollArea.ContentLength = this._optionContent[index].renderer.bounds.extents.y * 2f;
      this._optionScrollArea.scrollBar.Value = 0f;
    }

    return true;
  }

  /// <summary>
  /// Tab 0 means all categories; tab k means category k-1 cast from the index, so tab order must
  /// match the enum order. Does nothing before a choice definition is set.
  /// </summary>
  private void OnToggleClass(tk2dUIToggleButtonGroup group)
  {
    if (this._choiceDef == null)
      return;

    if (group.SelectedIndex > 0)
    {
      int convert = group.SelectedIndex - 1;
      this._sortAll = false;
      this._sortWeaponType = (UnitWeaponCategory)convert;
    }
    else
    {
      this._sortAll = true;
      this._sortWeaponType = UnitWeaponCategory.CAT_SWORD;
    }

    this.SetSortList();
  }

  public void OnClickWeapon(BattleWeaponDefinition weapon)
  {
    this.SetWeaponInfo(weapon);
  }

  /// <summary>
  /// Only one of the two sources is non-null, because SetData and SetDataFromMail each clear the
  /// other.
  /// </summary>
  public void OnBuyConfirm()
  {
    if (this._shopData != null)
      this.RequestBuy();
    else if (this._mailData != null)
      this.RequestMail();
  }

  private void RequestBuy()
  {
    // Stops before any popup if the local cost check fails.
    if (!UserHelper.CheckLocalCost(this._shopData.CostType, this._shopData.CostAmount))
      return;

    ShopConfirmUI confirmPop = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm).GetComponent<ShopConfirmUI>();

    confirmPop.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHOICE_WEAPON_NAME");
    confirmPop.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHOICE_WEAPON_DESC");

    switch (this._shopData.CostType)
    {
      case GoodsType.HONOR:
        confirmPop.spriteCostType.SetSprite("ui_icon_fame_01");
        break;
      case GoodsType.GOLD:
        confirmPop.spriteCostType.SetSprite("ui_icon_coin_01");
        break;
      case GoodsType.JEWEL:
        confirmPop.spriteCostType.SetSprite("ui_icon_crystal_01");
        break;
      case GoodsType.POINT:
        confirmPop.spriteCostType.SetSprite("ui_icon_card_01");
        break;
    }

    confirmPop.txtItemName.text = TextLocaleDefinition.GetCurrentLocaleText(this._selectWeaponDef.name);
    EtcUtils.SetWeapon(confirmPop.spriteItem, this._selectWeaponDef, confirmPop.spriteItem.transform.localPosition);

    confirmPop.CostStr = this._shopData.CostAmount.ToString();
    confirmPop.SetCostStyle(this._shopData.CostType);
    confirmPop.SetStar(this._selectWeaponDef.grade, true);

    // On OK, sends the choice item key and the selected weapon keyname. The exit button is
    // disabled until the result popup closes. Both results close the confirm popup.
    confirmPop.OnClose += delegate(Popup p, PopupResult result)
    {
      switch (result)
      {
        case PopupResult.CANCEL:
          {

          }
          break;

        case PopupResult.OK:
          {
            Hashtable paramTable = NetHelper.PlayerIdParam;

            paramTable.Add("itemid", this._choiceDef.Key);
            paramTable.Add("targetid", this._selectWeaponDef.keyname);

            PopupUIManager.Shared.ExitButtonEnable = false;
            NetCommunicator.NewRequest("buy_choice_gacha", paramTable, "BuyChoiceGacha", null, HandleResponse).Call();

            PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_WEAPON, PlayerTrackingType.USER_ATTAINMENT, PlayerTrackingType.USER_BUY_TIME);
          }
          break;
      }

      p.Exit();
    };
  }

  /// <summary>
  /// Only a successful reply opens the result popup and closes this one. When that popup closes, it
  /// refreshes LocalNewController and turns the exit button back on.
  /// </summary>
  private void HandleResponse(NetCommunicator.Response res)
  {
    if (res.IsSucceed)
    {
      WeaponGachaGetConfirmUI w = PopupUIManager.Shared.CreatePopup(PopupType.WeaponGachaGetConfirmUI, true).GetComponent<WeaponGachaGetConfirmUI>();
      w.Set(this._selectWeaponDef, string.Empty, this._shopData);
      w.OnClose += delegate
      {
        LocalNewController.Shared.Refresh();
        PopupUIManager.Shared.ExitButtonEnable = true;
      };

      this.Exit();
    }
  }

  /// <summary>
  /// Same confirmation as the shop path, but with no cost check or cost display; on OK it claims
  /// the mail by id with the selected weapon.
  /// </summary>
  private void RequestMail()
  {
    ShopConfirmUI confirmPop = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm).GetComponent<ShopConfirmUI>();
    confirmPop.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHOICE_WEAPON_NAME");
    confirmPop.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHOICE_WEAPON_DESC");

    confirmPop.txtItemName.text = TextLocaleDefinition.GetCurrentLocaleText(this._selectWeaponDef.name);
    EtcUtils.SetWeapon(confirmPop.spriteItem, this._selectWeaponDef, confirmPop.spriteItem.transform.localPosition);
    confirmPop.SetStar(this._selectWeaponDef.grade, false);

    confirmPop.OnClose += delegate(Popup p, PopupResult result)
    {
      switch (result)
      {
        case PopupResult.CANCEL:
          {

          }
          break;

        case PopupResult.OK:
          {
            Hashtable paramTable = NetHelper.PlayerIdParam;

            paramTable.Add("mailid", this._mailData.ID);
            paramTable.Add("targetid", this._selectWeaponDef.keyname);

            NetCommunicator.NewRequest("receive_mail", paramTable, "receive_mail_choice", null, this.RequestHandler).Call();

            PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_HERO, PlayerTrackingType.GET_WEAPON, PlayerTrackingType.QUEST);
          }
          break;
      }

      p.Exit();
    };
  }

  /// <summary>
  /// On success it refreshes the mail views, adds the received weapon to the collection, shows a
  /// reward popup, and removes the stored mail results. This popup closes whether or not the claim
  /// succeeded.
  /// </summary>
  private void RequestHandler(NetCommunicator.Response res)
  {
    if (res.IsSucceed)
    {
      MailResultData resultDef = LocalDatabase.Shared.GetDefinition<MailResultData>(this._mailData.ID);
      this._mailOwner.SetViews();

      OwnedWeaponDefinition owWeapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(resultDef.WeaponID);

      // The reward popup and collection update are skipped if no owned weapon is found under the
      // result's weapon id.
      if (owWeapon != null)
      {
        WeaponCollectionData.AddToCollection(owWeapon.weaponDefinition);

        SingleRewardPopup p = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward).GetComponent<SingleRewardPopup>();

        p.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
         .SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(owWeapon.weaponDefinition.name))
         .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), TextLocaleDefinition.GetCurrentLocaleText(owWeapon.weaponDefinition.name)))
         .SetWeapon(owWeapon.weaponDefinition);

        LocalNewController.Shared.Refresh();
      }

	  LocalDatabase.Shared.RemoveDefinitions<MailResultData>();
    }

    this.Exit();
  }
}

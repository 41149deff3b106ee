/*
 * Shows a popup for choosing one hero from a choice gacha, reached either from a shop purchase or
 * from a mail reward. Set stores the source, fills the title, then builds a filtered and sorted
 * hero list that backs a recycled scroll grid with three heroes per row. Selecting a cell stores
 * _selectedIndex and redraws the detail pane, which every later button reads. Confirm shows a
 * ShopConfirmUI, sends a buy or receive-mail request on OK, and on success opens a result popup
 * and closes this one. Pooling must register the row pool under the same key that Init grabs from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroSelectUI : Popup
{
    /// <summary>
    /// Height of one grid row including its margin; SetItems adds one row of this size for every
    /// three heroes.
    /// </summary>
    public const float kHERO_SELECT_UI_ITEM_SIZE_AND_MARGIN = 114f;
    public const string kHERO_SELECT_UI_ITEM_POOL_KEY = "hero.select.ui.item.pool";
    /// <summary>
    /// Number of row objects preloaded by Pooling and grabbed by Init; the recycle container reuses
    /// them for every row.
    /// </summary>
    public const int kHERO_SELECT_UI_ITEM_POOL_COUNT = 5;

    [SerializeField] private tk2dTextMesh           _txtTitle;
    [SerializeField] private tk2dTextMesh           _txtDesc;
    
    [SerializeField] private tk2dTextMesh           _txtName;
    [SerializeField] private StarSetting            _star;
    [SerializeField] private Transform              _trUnitParent;
    [SerializeField] private tk2dTextMesh           _txtLevel;
    [SerializeField] private tk2dTextMesh           _txtMaxLevel;
    [SerializeField] private tk2dTextMesh           _txtClass;
    [SerializeField] private tk2dSprite             _sprClass;
    [SerializeField] private tk2dTextMesh           _txtAtk;
    [SerializeField] private tk2dTextMesh           _txtHP;
    [SerializeField] private tk2dTextMesh           _txtCritRatio;
    [SerializeField] private tk2dTextMesh           _txtDef;
    [SerializeField] private tk2dTextMesh           _txtRst;
    [SerializeField] private tk2dTextMesh           _txtCritDmg;
    [SerializeField] private tk2dTextMesh           _txtACC;
    [SerializeField] private tk2dTextMesh           _txtDodge;
    [SerializeField] private SimpleSkillInfo        _skillBlock;

    [SerializeField] private tk2dUIToggleButtonGroup _tgClass;
    [SerializeField] private tk2dUIToggleButton _tbStory;
    
    [SerializeField] private tk2dUIScrollableArea    _scroll;
    [SerializeField] private RecycleScrollContainer             _recycleContainer;

    /// <summary>
    /// Heroes passing the gacha filter and the class tab, in SortByClass order; _selectedIndex and
    /// every cell's index point into it.
    /// </summary>
    private List<BattleCharacterDefinition>         _charList = new List<BattleCharacterDefinition>();
    private VillageUnit                             _unit;
    private ShopCategoryGoods                       _goodsDef;
    private MailUIManager                           _mailManager;
    private MailData                                _mailData;
    private ShopChoiceGachaDefinition               _gachaDef;

    /// <summary>
    /// Index into _charList of the hero shown in the detail pane and sent to the server on confirm.
    /// </summary>
    private int                                     _selectedIndex;

    // Tooltip.
    private StoryDescription                        _storyDesc;
    private IconDescription                         _iconDesc;

    /// <summary>
    /// Created on first use and kept for the popup's lifetime, so the story toggle reuses one
    /// tooltip.
    /// </summary>
    private StoryDescription StoryDesc
    {
        get
        {
            if (this._storyDesc == null)
                this._storyDesc = StoryDescription.New();
            return this._storyDesc;
        }
    }

    /// <summary>
    /// Created on first use; its icon is sized to 20 by 20 only at creation.
    /// </summary>
    private IconDescription IconDesc
    {
        get
        {
            if (this._iconDesc == null)
            {
                this._iconDesc = IconDescription.New();
                this._iconDesc.Spricon.dimensions = new Vector2(20f, 20f);
            }
            return this._iconDesc;
        }
    }

    /// <summary>
    /// Takes five row objects from the pool and hands them to the recycle container, then routes
    /// every row refresh to OnScrollItemUpdate.
    /// </summary>
    public override void Init()
    {
        for (int i = 0; i < kHERO_SELECT_UI_ITEM_POOL_COUNT; i++)
        {
            RecycleScrollItem item = ResourceManager.Shared.GrabPoolObject(kHERO_SELECT_UI_ITEM_POOL_KEY).GetComponent<RecycleScrollItem>();
            _recycleContainer.AddItemObject(item);
        }
        _recycleContainer.onUpdateItem = new RecycleScrollContainer.UpdateItemDelegate(OnScrollItemUpdate);
    }
    
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }

    /// <summary>
    /// Shop path: storing _goodsDef makes BtnConfirm choose Buy.
    /// </summary>
    public void Set(ShopCategoryGoods goods, ShopChoiceGachaDefinition gacha)
    {
        _goodsDef = goods;
        _gachaDef = gacha;
        
        this.SetVisual();
        this.SetItems();
    }

    /// <summary>
    /// Mail path: the mail's ItemAmount is used as the key of the gacha definition. If no
    /// definition matches, the previous _gachaDef stays, and it is null on a fresh popup.
    /// </summary>
    public void Set(MailUIManager mailmanager, MailData maildata)
    {
        _mailManager = mailmanager;
        _mailData = maildata;
        
        var gacha = LocalDatabase.Shared.GetDefinition<ShopChoiceGachaDefinition>(_mailData.ItemAmount);
        if (gacha != null) _gachaDef = gacha;
        
        this.SetVisual();
        this.SetItems();
    }

    /// <summary>
    /// An empty Help key leaves the description blank rather than looking up a locale text.
    /// </summary>
    private void SetVisual()
    {
        _txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText(_gachaDef.Name);
        if (string.IsNullOrEmpty(_gachaDef.Help))
            _txtDesc.text = string.Empty;
        else
            _txtDesc.text = TextLocaleDefinition.GetCurrentLocaleText(_gachaDef.Help);
    }

    /// <summary>
    /// Rebuilds the list, then adds one row per started group of three heroes: with 7 heroes, rows
    /// are added for the 1st, 4th and 7th, giving 3 rows. The scroll length comes from the
    /// container after Reset and the view goes back to the top.
    /// </summary>
    private void SetItems()
    {
        this.SetCategoryList();
        
        _recycleContainer.ClearItemInfo();
        int itemIdx = 0;
        foreach (var charDef in _charList) {
            if (itemIdx == 0) {
                _recycleContainer.AddItemInfo(HeroSelectUI.kHERO_SELECT_UI_ITEM_SIZE_AND_MARGIN);
            }
            itemIdx++;
            if (itemIdx >= 3) {
                itemIdx = 0;
            }
        }
        _recycleContainer.Reset();
        _scroll.ContentLength = _recycleContainer._scrollSize;
        _scroll.scrollBar.Value = 0;
    
        // Selects the first hero after every rebuild, so a class tab change also resets the detail
        // pane.
        this.SelectItem(0);
    }
    
    /// <summary>
    /// A hero is kept only if its rarity is in HeroRarity, its keyname is not in BannedList and its
    /// grade equals the gacha's grade. The class tab then narrows it: 0 keeps all, 1 to 6 keep one
    /// class each, and any other index keeps none.
    /// </summary>
    private void SetCategoryList()
    {
        // With no gacha definition the list is neither cleared nor rebuilt and keeps its current
        // content.
        if (_gachaDef == null) return;
        
        _charList.Clear();
        
        var charDefinitionArray = LocalDatabase.Shared.GetDefinitions<BattleCharacterDefinition>();
        foreach (var charDef in charDefinitionArray)
        {
            if (_gachaDef.HeroRarity.Contains(charDef.unitRarityType)
                && !_gachaDef.BannedList.Contains(charDef.keyname)
                && charDef.grade == _gachaDef.Grade)
            {
                switch (_tgClass.SelectedIndex)
                {
                    case 0: _charList.Add(charDef); break;
                    case 1: if (charDef.battleClass.unitClassType == UnitClassType.CLA_WOLF) _charList.Add(charDef); break;
                    case 2: if (charDef.battleClass.unitClassType == UnitClassType.CLA_PALADIN) _charList.Add(charDef); break;
                    case 3: if (charDef.battleClass.unitClassType == UnitClassType.CLA_ARCHER) _charList.Add(charDef); break;
                    case 4: if (charDef.battleClass.unitClassType == UnitClassType.CLA_HUNTER) _charList.Add(charDef); break;
                    case 5: if (charDef.battleClass.unitClassType == UnitClassType.CLA_WIZARD) _charList.Add(charDef); break;
                    case 6: if (charDef.battleClass.unitClassType == UnitClassType.CLA_PRIEST) _charList.Add(charDef); break;
                }
            }
        }
        
        _charList.Sort(this.SortByClass);
    }

    /// <summary>
    /// Orders by class first, then by the number in the fourth '_'-separated part of the keyname; a
    /// keyname such as "x_y_z_7" ranks as 7. Keynames with fewer than four parts rank as 99 and go
    /// last within their class.
    /// </summary>
    private int SortByClass(BattleCharacterDefinition a, BattleCharacterDefinition b)
    {
        if (a.battleClass.unitClassType != b.battleClass.unitClassType)
            return a.battleClass.unitClassType.CompareTo(b.battleClass.unitClassType);

        var aa = a.keyname.Split('_');
        var bb = b.keyname.Split('_');

        int aint = 99;
        // int.Parse throws if that fourth part is not a whole number, so keynames with four or
        // more parts must carry a number there.
        if (aa.Length > 3)
            aint = int.Parse(aa[3]);

        int bint = 99;
        if (bb.Length > 3)
            bint = int.Parse(bb[3]);
        
        return aint.CompareTo(bint);
    }

    /// <summary>
    /// idx is an index into _charList. Every pooled row is told the new index so only the matching
    /// cell shows its highlight, and the story toggle is switched off before the pane changes.
    /// </summary>
    public void SelectItem(int idx)
    {
        // Returns on an empty list so that SetInfo never indexes an empty _charList.
        if (_charList.Count < 1) return;
        
        _tbStory.IsOn = false;
        
        _selectedIndex = idx;
        foreach (var item in _recycleContainer._itemObjectList) {
            var container = item.GetComponent<HeroSelectUIItemContainer>();
            container.SetSelected(_selectedIndex);
        }
        
        this.SetInfo();
    }

    private void SetInfo()
    {
        var charDef = _charList[_selectedIndex];
        
        // description part
        _txtName.text = TextLocaleDefinition.GetCurrentLocaleText(charDef.name);
        _star.SetStar(charDef.grade, StarSetting.Anchor.Center);

        // VillageUnit part
        if (_unit != null) _unit.Dispose();
        _unit = VillageUnit.New(charDef, null, _trUnitParent, Vector3.zero, null);

        // parameter part
        _txtLevel.text = "LV1";
        _txtMaxLevel.text = string.Format("/{0}", charDef.GetMaxLevel());
        var bound = _txtMaxLevel.GetEstimatedMeshBoundsForString(_txtMaxLevel.text);
        // Right-aligns "LV1" just left of the max-level text: if "/60" measures 30 wide at x 100,
        // the level label goes to 100 - 30 - 3 = 67.
        _txtLevel.transform.SetLocalX(_txtMaxLevel.transform.localPosition.x - bound.size.x - 3f);

        DashExtension.ChangeClassLabelByClass(_sprClass, charDef.battleClass.unitClassType);
        _txtClass.text = TextLocaleDefinition.GetCurrentLocaleText(charDef.battleClass.name);
        bound = _txtClass.GetEstimatedMeshBoundsForString(_txtClass.text);
        // Places the class icon left of the class name by the name's width plus 21, so the icon
        // follows the length of the localized name.
        _sprClass.transform.SetLocalX(_txtClass.transform.localPosition.x - bound.size.x - 21f);
        _txtAtk.text = string.Format("{0}", charDef.initialAttackDamage);
        _txtHP.text = string.Format("{0}", charDef.initialHp);
        _txtCritRatio.text = string.Format("{0}", charDef.criticalRate);
        _txtDef.text = string.Format("{0}", charDef.defense);
        _txtRst.text = string.Format("{0}", charDef.resist);
        _txtCritDmg.text = string.Format("{0}", charDef.criticalPower);
        // Accuracy and dodge are shown as a fixed 0.
        _txtACC.text = string.Format("{0}", 0f);
        _txtDodge.text = string.Format("{0}", 0f);
        
        _skillBlock.Init(charDef);
    }



    #region scroll item

    /// <summary>
    /// Each row holds three cells; row r shows heroes 3r to 3r+2. With 7 heroes, row 2 fills cell 0
    /// with index 6 and hides cells 1 and 2.
    /// </summary>
    private void OnScrollItemUpdate(RecycleScrollItem recycleItem) {
        var itemContainer = recycleItem.GetComponent<HeroSelectUIItemContainer>();
        itemContainer.Init(this);
        
        for (int i = 0; i < 3; i++) {
            int dataIndex = (recycleItem._info._index * 3) + i;

            if (dataIndex < _charList.Count) {
                itemContainer.Set(_charList[dataIndex], i, dataIndex);
                itemContainer.SetSelected(_selectedIndex);
            }
            else
                itemContainer.SetEmpty(i);
        }
    }

    #endregion

    #region button

    private void BtnClass()
    {
        this.SetItems();
    }
    
    /// <summary>
    /// With goods set the purchase path runs; otherwise a mail manager selects the mail path, and
    /// with neither nothing happens.
    /// </summary>
    private void BtnConfirm()
    {
        if (_charList.Count < 1) return;
        if (_goodsDef != null)
        {
            this.Buy();    
        }else if (_mailManager != null)
        {
            this.GetMailReward();
        }
    }

    private void Buy()
    {
        // Stops here if the player cannot pay the cost locally; no popup is opened.
        var cost = UserHelper.CheckLocalCost(_goodsDef.CostType, _goodsDef.CostAmount, null);

        if (cost == false) return;
        
        var confirm     = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm).GetComponent<ShopConfirmUI>();

		confirm.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHOICE_HERO_NAME");
		confirm.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHOICE_HERO_DESC");

		var _selectedChar = _charList[_selectedIndex];

        // Only these four cost types set an icon; any other type keeps the popup's default sprite.
        switch (_goodsDef.CostType)
        {
            case GoodsType.HONOR: confirm.spriteCostType.SetSprite("ui_icon_fame_01"); break;
            case GoodsType.GOLD: confirm.spriteCostType.SetSprite("ui_icon_coin_01"); break;
            case GoodsType.JEWEL: confirm.spriteCostType.SetSprite("ui_icon_crystal_01"); break;
            case GoodsType.POINT: confirm.spriteCostType.SetSprite("ui_icon_card_01"); break;
        }
        
        confirm.txtItemName.text = TextLocaleDefinition.GetCurrentLocaleText(_selectedChar.name);
        confirm.spriteItem.SetSprite(ResourceManager.Shared.AllFaceCollection, _selectedChar.FaceImageResourceName);
        confirm.spriteItem.scale = new Vector3(3f, 3f);
        confirm.spriteItem.transform.SetLocalY(45f);

        confirm.CostStr = _goodsDef.CostAmount.ToString();
        confirm.SetCostStyle(_goodsDef.CostType);
		confirm.SetStar(_selectedChar.grade, true);
        // On OK the chosen hero's keyname and the gacha key are sent. The popup closes on both OK
        // and CANCEL.
        confirm.OnClose += (p, result) =>
        {
            switch (result)
            {
                case PopupResult.OK:
                    Hashtable hash = NetHelper.PlayerIdParam;
                    hash.Add("itemid", _gachaDef.Key);
                    hash.Add("targetid", _selectedChar.keyname);
                    
                    // Exit is disabled while the purchase is pending; HandleResponseBuy turns it
                    // back on when the result popup closes.
                    PopupUIManager.Shared.ExitButtonEnable = false;
                    NetCommunicator.Request             request = NetCommunicator.NewRequest("buy_choice_gacha", hash, "BuyChoiceGacha", null, this.HandleResponseBuy);
                    request.Call();
                    
                    PlayerDataTracker.Shared.UpdatePlayerTrackingList(
                        PlayerTrackingType.GET_HERO,
                        PlayerTrackingType.USER_ATTAINMENT,
                        PlayerTrackingType.USER_BUY_TIME);
                    break;
                case PopupResult.CANCEL:
                    break;
            }

            p.Exit();
        };
    }

    /// <summary>
    /// On failure nothing changes and this popup stays open. On success it refreshes local data,
    /// shows the hero at the current _selectedIndex with the goods name, and closes itself.
    /// </summary>
    private void HandleResponseBuy(NetCommunicator.Response res)
    {
        if (res.IsSucceed == false) return;
        
        LocalNewController.Shared.Refresh();
        
        var result = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true).GetComponent<GachaGetConfirmUI>();
        result.OnSingleConfirm();
        result.Set(_charList[_selectedIndex], TextLocaleDefinition.GetCurrentLocaleText(_goodsDef.Name));
        result.OnClose += (p, r) => PopupUIManager.Shared.ExitButtonEnable = true;
        
        this.Exit();
    }

    /// <summary>
    /// Same confirm flow as Buy but without a cost check or cost icon; the mail id is sent instead
    /// of the gacha key.
    /// </summary>
    private void GetMailReward()
    {
        var confirm     = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm).GetComponent<ShopConfirmUI>();
        
        confirm.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHOICE_HERO_NAME");
        confirm.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHOICE_HERO_DESC");

        var _selectedChar = _charList[_selectedIndex];
        confirm.txtItemName.text = TextLocaleDefinition.GetCurrentLocaleText(_selectedChar.name);
        confirm.spriteItem.SetSprite(ResourceManager.Shared.AllFaceCollection, _selectedChar.FaceImageResourceName);
        confirm.spriteItem.scale = new Vector3(3f, 3f);
        confirm.spriteItem.transform.SetLocalY(45f);

        confirm.SetStar(_selectedChar.grade, false);
        confirm.OnClose += (p, result) =>
        {
            switch (result)
            {
                case PopupResult.OK:
                    Hashtable hash = NetHelper.PlayerIdParam;
                    hash.Add("mailid", _mailData.ID);
                    hash.Add("targetid", _selectedChar.keyname);

                    NetCommunicator.Request             request = NetCommunicator.NewRequest("receive_mail", hash, "receive_mail_choice", null, this.HandleResponseMailReward);
                    request.Call();
                    
                    PlayerDataTracker.Shared.UpdatePlayerTrackingList(
                        PlayerTrackingType.GET_HERO,
                        PlayerTrackingType.GET_WEAPON,
                        PlayerTrackingType.QUEST);
                    break;
                case PopupResult.CANCEL:
                    break;
            }

            p.Exit();
        };
    }

    /// <summary>
    /// On success the mail list is redrawn before the result popup appears, which uses the gacha
    /// name rather than a goods name.
    /// </summary>
    private void HandleResponseMailReward(NetCommunicator.Response res)
    {
        if (res.IsSucceed == false) return;
       
        _mailManager.SetViews();
        
        var result = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI).GetComponent<GachaGetConfirmUI>();
        result.OnSingleConfirm();
        result.Set(_charList[_selectedIndex], TextLocaleDefinition.GetCurrentLocaleText(_gachaDef.Name));
        
        this.Exit();
    }
    
    /// <summary>
    /// Turning the toggle on shows the selected hero's story next to the toggle; turning it off, or
    /// an empty list, hides the tooltip.
    /// </summary>
    private void BtnBook(tk2dUIToggleButton toggleBtn) {
        if(toggleBtn.IsOn && _charList.Count > 0) {
            StoryDesc.SetText_NoTextID(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_DET_HISTORY"), TextLocaleDefinition.GetCurrentLocaleText(_charList[_selectedIndex].desc), toggleBtn.transform);
        }
        else {
            StoryDesc.gameObject.SetActive(false);
        }
    }
    
    private void BtnForum()
    {
        if (_charList.Count < 1) return;
        var pop = PopupUIManager.Shared.CreatePopup(PopupType.UnitDiscussionUI).GetComponent<UnitDiscussionUI>();
        pop.Set(_charList[_selectedIndex]);
    }

    /// <summary>
    /// Shows the selected hero's advance skill in the icon tooltip beside the skill block and
    /// switches the story toggle off.
    /// </summary>
    private void BtnSkill()
    {
        if (_charList.Count < 1) return;
        var skillDef = _charList[_selectedIndex].GetAnyAdvanceSkillDefinition();
        this.IconDesc.SetText(skillDef.Name, skillDef.Description, skillDef.SubDescription, _skillBlock.transform, "02");
        this.IconDesc.SetPivot(-45f);

        _tbStory.IsOn = false;
    }

    #endregion
    
    #region pooling

    /// <summary>
    /// Registers the row pool only once per pool manager, loading rows from the resource path and
    /// preloading five of them.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager) {
        if (pool_manager.ExistPoolContext(kHERO_SELECT_UI_ITEM_POOL_KEY) == false) {
            GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(kHERO_SELECT_UI_ITEM_POOL_KEY, null, null);
            context.ResourceKey = "UI/Point/HeroSelectUIItems";
            context.UserTag = null;
            context.OnGrabItem += HandlePool_OnGrabItem;
            context.OnReleaseItem += HandlePool_OnReleaseItem;
            context.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
            {
                GameObject result = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return result;
            };

            context.Pooling(kHERO_SELECT_UI_ITEM_POOL_COUNT);
        }
    }

    /// <summary>
    /// A released row is detached from its parent and hidden.
    /// </summary>
    private static void HandlePool_OnReleaseItem(GameObject go) {
        go.transform.parent = null;
        go.SetActive(false);
    }

    private static void HandlePool_OnGrabItem(GameObject go) {
        go.SetActive(true);
    }

    #endregion
}

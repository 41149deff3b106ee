/*
 * Shows the result of a weapon, ring or hammer (reset coupon) gacha draw, or of a weapon option
 * change, and lets the player buy again from the same popup. Set, SetRing, SetHammer and
 * SetOptionSelectResult all fill one shared set of widgets, switching between the weapon, item and
 * ring sprites and between the star/class-label row and the goods text. Their token overloads
 * store the purchase token and show only the single confirm button when the token is empty. Buying
 * again checks jewels and inventory limits, sends buy_gacha or buy_special, and the response
 * handlers play a lobby gacha animation whose callback refills this popup or, for heroes and other
 * items, closes it and opens another result popup. A continuous mode works through a list of
 * weapon ids with a static counter, showing the bonus button once the counter reaches ten.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Exactly one of the four button objects is active at a time: Init, OnSingleConfirm,
/// OnBonusConfirm and SetConseq each switch one on and the other three off.
/// </summary>
public class WeaponGachaGetConfirmUI : Popup
{
    /// <summary>
    /// A result key equal to this has no OwnedWeaponDefinition, so HandleResponse and
    /// tk2dEvent_Bonus_Confirm show the hammer view for it. HandleResponse2 passes it to
    /// StartWeaponGachaEvent for reset-coupon rewards.
    /// </summary>
    public const string _kWEAPON_TICKET = "WEAPON_RESET_COUPON"; 

    #region inspector

    [SerializeField] private tk2dTextMesh _title;
    [SerializeField] private tk2dTextMesh _desc;
    [SerializeField] private tk2dTextMesh _name;
    /// <summary>
    /// After any Set variant, exactly one of _sprWeapon, _sprItem and _sprRing is active. Set and
    /// SetOptionSelectResult use the weapon sprite, SetHammer the item sprite and SetRing the ring
    /// sprite.
    /// </summary>
    [SerializeField] private tk2dSprite _sprWeapon;
    [SerializeField] private tk2dSprite _sprItem;
    [SerializeField] private tk2dSprite _sprRing;
    /// <summary>
    /// Left-anchored grade stars. Their Length() is used together with _classLabel's width to
    /// centre the star/label row around x = 0.
    /// </summary>
    [SerializeField] private StarSetting _star;
    [SerializeField] private tk2dSprite _classLabel;
    [SerializeField] private tk2dTextMesh _goodsDesc;
    /// <summary>
    /// Repurchase price. For CUSTOM goods it is CostValueRepurchase; for other goods it is
    /// CostAmount reduced by WeaponGachaSalePercent, using the same formula that tk2dEvent_buyAgain
    /// checks against the player's jewels.
    /// </summary>
    [SerializeField] private tk2dTextMesh _gemPrice;
    [SerializeField] private GameObject _btnBuyAgain;
    [SerializeField] private GameObject _btnContinuous;
    [SerializeField] private GameObject _btnSingle;
    [SerializeField] private GameObject _btnBonus;
    [SerializeField] private GameObject _effectLegand;
    /// <summary>
    /// Centre-anchored stars drawn over the image. Only SetOptionSelectResult turns them on; every
    /// other Set variant hides them.
    /// </summary>
    [SerializeField] private StarSetting        _starOnImage;
    #endregion

    /// <summary>
    /// Set writes this field and SetHammer(token, data) clears it. _definitionRing is written only
    /// by SetRing.
    /// </summary>
    private BattleWeaponDefinition _definition;
    private RingDefinition _definitionRing;
    /// <summary>
    /// The goods being bought. The buy-again handlers dereference it without a null check, so some
    /// Set variant must have stored non-null goods before the buy button is pressed.
    /// </summary>
    private ShopCategoryGoods _data;

    /// <summary>
    /// Raised from Exit with PopupResult.UNKNOWN before the popup is removed from the popup list.
    /// </summary>
    public event PopupResultDelegate OnClose;

    #region continuous 

    /// <summary>
    /// Shows how many continuous draws remain (10 minus _gachaCount). It is null-checked because it
    /// may be left unassigned.
    /// </summary>
    [SerializeField] private tk2dTextMesh timeleft;
    /// <summary>
    /// Weapon keys still to be shown in a continuous run. SetConseq replaces the list, and the
    /// confirm handlers consume it from the front.
    /// </summary>
    private List<string> Weapon_ids = new List<string>();
    /// <summary>
    /// Static, so the count carries over from one popup in a continuous chain to the next.
    /// tk2dEvent_Conseq_Confirm closes this popup and a new popup takes over the run. The count is
    /// incremented once per SetConseq and is never reset in this class.
    /// </summary>
    public static int _gachaCount = 0;
    private bool bLastBonus = false;
    /// <summary>
    /// Purchase token sent with every buy request. HandleResponse replaces it from each response,
    /// so the next buy-again uses the latest token.
    /// </summary>
    private string _token;

    #endregion

    #region override

    /// <summary>
    /// The default button layout is buy-again. The continuous, single and bonus modes switch it
    /// later.
    /// </summary>
    public override void Init()
    {
        _btnBuyAgain.SetActive(true);
        _btnContinuous.SetActive(false);
        _btnSingle.SetActive(false);
        _btnBonus.SetActive(false);
    }

    public override void Exit()
    {
        // Listeners are notified before the sound plays and before ListPop removes this popup.
        if (OnClose != null)
        {
            OnClose(this, PopupResult.UNKNOWN);
        }

        AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
        PopupUIManager.Shared.ListPop(this, true);
    }

    #endregion

    /// <summary>
    /// Fills the weapon view, then drops to the single confirm button when there is no token,
    /// because a repeat purchase needs one. For example, tk2dEvent_Bonus_Confirm passes null here.
    /// </summary>
    public void Set(BattleWeaponDefinition definition, string token, ShopCategoryGoods data)
    {
        _token = token;
        Set(definition, data);

        if (string.IsNullOrEmpty(token))
            OnSingleConfirm();

        _starOnImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Weapon result view. It adds the weapon to the collection, sets the title from the goods (the
    /// static locale table for ShopSaleType.NONE, the dynamic table otherwise), formats the rarity
    /// text into the result template and lays out the stars, class label and price.
    /// </summary>
    public void Set(BattleWeaponDefinition definition, ShopCategoryGoods data)
    {
        AudioManager.Shared.Play("SND_SHOP_GACHA_GET", false);

        WeaponCollectionData.AddToCollection(definition);

        _definition = definition;
        _data = data;

        if (_data != null)
        {
            if (_data.SaleType == ShopSaleType.NONE)
            {
                // The goods name is looked up in the static locale table only when the goods have
                // no sale type.
                _title.text = TextLocaleDefinition.GetCurrentLocaleText(_data.Name);
            }
            else
            {
                _title.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_data.Name);
            }
        }

        _name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.name);

        _desc.text = string.Format(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), 
            TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetRarityTextData(definition.Rarity)));

        _sprWeapon.gameObject.SetActive(true);
        _sprItem.gameObject.SetActive(false);
        _sprRing.gameObject.SetActive(false);

        EtcUtils.SetWeapon(_sprWeapon, definition, new Vector3(0f, 0f, -0.1f));

        _star.gameObject.SetActive(true);
        _classLabel.gameObject.SetActive(true);
        _goodsDesc.gameObject.SetActive(false);

        // Stars must be set before measuring, because the layout below reads _star.Length().
        _star.SetStar(definition.grade, StarSetting.Anchor.Left);
        _classLabel.ChangeClassLabelByWeapon(definition.category.categoryType);

        // Centres the star and label row. For example, star length 60 and label width 40 give a
        // total of 100, so the stars start at -50 and the label centre sits at -50 + 60 + 20 = 30,
        // spanning 10 to 50.
        float totalWidth = Mathf.Abs(_star.Length()) + _classLabel.renderer.bounds.size.x;
        _star.gameObject.SetLocalX(-totalWidth * 0.5f);
        _classLabel.gameObject.SetLocalX(_star.gameObject.transform.localPosition.x + _star.Length() + _classLabel.renderer.bounds.extents.x);

        if (data != null)
        {
            if (data.SaleType == ShopSaleType.CUSTOM)
            {
                _gemPrice.text = data.CostValueRepurchase.ToString();
            } 
            else
            {
                // The discount uses double arithmetic and is truncated to an int. For example, 300
                // at 20% gives 300 × 80 × 0.01 = 240, and 99 at 15% gives 84.15, shown as 84.
                _gemPrice.text = ((int)(data.CostAmount * (100f-GlobalSettingData.Shared.WeaponGachaSalePercent)*0.01)).ToString();
            }
       }

        // The effect is switched on for a legendary result and off for any other.
        _effectLegand.SetActive(definition.IsLegendary());

        _starOnImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hammer result with a token. It clears the weapon definition and writes the discounted price
    /// without checking the sale type. SetHammer(data) does not touch _gemPrice, so this price
    /// stays. An empty token leaves only the single confirm button.
    /// </summary>
    public void SetHammer(string token, ShopCategoryGoods data)
    {
        _definition = null;

        _token = token;

        if (data != null)
        {
            _gemPrice.text = ((int)(data.CostAmount * (100f - GlobalSettingData.Shared.WeaponGachaSalePercent) * 0.01)).ToString();
        }
        SetHammer(data);

        if (string.IsNullOrEmpty(token))
            OnSingleConfirm();

        _starOnImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hammer (reset coupon) view. It uses the item sprite, hides the star/label row and shows the
    /// reset description text. The result description is formatted with the localized convert name
    /// that was just written to _name.
    /// </summary>
    public void SetHammer(ShopCategoryGoods data)
    {
        _data = data;
        AudioManager.Shared.Play("SND_SHOP_GACHA_GET", false);

        if (_data != null)
        {
            if (_data.SaleType == ShopSaleType.NONE)
            {
                _title.text = TextLocaleDefinition.GetCurrentLocaleText(_data.Name);
            }
            else
            {
                _title.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_data.Name);
            }
        }

        _name.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NAME");
        // _name.text is read back here, so it must be set on the previous line first.
        _desc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"), _name.text);

        _sprWeapon.gameObject.SetActive(false);
        _sprItem.gameObject.SetActive(true);
        _sprRing.gameObject.SetActive(false);

        _sprItem.SetSprite("ui_item_hammer_01");
        _effectLegand.SetActive(false);

        _star.gameObject.SetActive(false);
        _classLabel.gameObject.SetActive(false);
        _goodsDesc.gameObject.SetActive(true);

        _goodsDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEPON_CONVERT_RESET_DESC");

        _starOnImage.gameObject.SetActive(false);
    }

    #region 전용무기 옵션변경

    /// <summary>전용무기 옵션변경 결과창</summary>
    public void SetOptionSelectResult(OwnedWeaponDefinition weaponDef)
    {
        // An option-change result cannot be repurchased from here, so only the single confirm
        // button is shown. _data and _token are left as they were.
        OnSingleConfirm();

        _title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_OPTION_CHANGE_FINAL_NAME");
        _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_OPTION_CHANGE_FINAL_DESC");
        _name.text = TextLocaleDefinition.GetCurrentLocaleText(weaponDef.weaponDefinition.name);

        _sprWeapon.gameObject.SetActive(true);
        _sprItem.gameObject.SetActive(false);
        _sprRing.gameObject.SetActive(false);

        EtcUtils.SetWeapon(_sprWeapon, weaponDef.weaponDefinition, new Vector3(0f, 0f, -0.1f));

        // The star/label row is hidden; the grade appears instead on _starOnImage below.
        _star.gameObject.SetActive(false);
        _classLabel.gameObject.SetActive(false);
        _goodsDesc.gameObject.SetActive(true);

        // The goods text lists both slot abilities, for example "Attack / Defense".
        string ability1Text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(weaponDef.Slot1Type));
        string ability2Text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(weaponDef.Slot2Type));
        _goodsDesc.text = string.Format("{0} / {1}", ability1Text, ability2Text);

        // This is the only path that shows the centred overlay stars.
        _starOnImage.gameObject.SetActive(true);
        _starOnImage.SetStar(weaponDef.weaponDefinition.grade, StarSetting.Anchor.Center);
    }

    #endregion

    /// <summary>
    /// Ring counterpart of the token overload of Set. A missing token leaves only the single
    /// confirm button.
    /// </summary>
    public void SetRing(RingDefinition definition, string token, ShopCategoryGoods data)
    {
        _token = token;
        SetRing(definition, data);

        if (string.IsNullOrEmpty(token))
            OnSingleConfirm();

        _starOnImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ring result view, laid out the same way as Set but with the ring sprite from the
    /// definition's texture name. The weapon definition and the weapon collection are not touched.
    /// </summary>
    public void SetRing(RingDefinition definition, ShopCategoryGoods data)
    {
        AudioManager.Shared.Play("SND_SHOP_GACHA_GET", false);

        _definitionRing = definition;
        _data = data;

        if (_data != null)
        {
            if (_data.SaleType == ShopSaleType.NONE)
            {
                _title.text = TextLocaleDefinition.GetCurrentLocaleText(_data.Name);
            }
            else
            {
                _title.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(_data.Name);
            }
        }
        _name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.name);

        _desc.text = string.Format(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"),
            TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetRarityTextData(definition.Rarity)));

        _sprWeapon.gameObject.SetActive(false);
        _sprItem.gameObject.SetActive(false);
        _sprRing.gameObject.SetActive(true);

        _sprRing.SetSprite(definition.textureName);

        _star.gameObject.SetActive(true);
        _classLabel.gameObject.SetActive(true);
        _goodsDesc.gameObject.SetActive(false);

        _star.SetStar(definition.grade, StarSetting.Anchor.Left);
        // With six or more class entries the class label is hidden; otherwise the label shows the
        // first class in the list.
        if (definition.categoryType.Count >= 6)
        {
            _classLabel.gameObject.SetActive(false);
        }
        else
        {
            _classLabel.gameObject.SetActive(true);
            _classLabel.ChangeClassLabelByClass(definition.categoryType[0]);
        }

        float totalWidth = Mathf.Abs(_star.Length()) + _classLabel.renderer.bounds.size.x;
        _star.gameObject.SetLocalX(-totalWidth * 0.5f);
        _classLabel.gameObject.SetLocalX(_star.gameObject.transform.localPosition.x + _star.Length() + _classLabel.renderer.bounds.extents.x);

        // Same price rule as Set: CUSTOM goods show the repurchase value, other goods show the
        // discounted CostAmount.
        if (data != null)
        {
            if (data.SaleType == ShopSaleType.CUSTOM)
            {
                _gemPrice.text = data.CostValueRepurchase.ToString();
            }
            else
            {
                _gemPrice.text = ((int)(data.CostAmount * (100f - GlobalSettingData.Shared.WeaponGachaSalePercent) * 0.01)).ToString();
            }
        }

        if (definition.IsLegendary())
        {
            _effectLegand.SetActive(true);
        }

        _starOnImage.gameObject.SetActive(false);
    }

    #region 단일 구매

    /// <summary>
    /// Buy-again handler for normal gacha goods. CUSTOM goods go to the special purchase path.
    /// Otherwise it stops with a popup when jewels are short or the weapon inventory is full, and
    /// if neither applies it sends buy_gacha.
    /// </summary>
    private void tk2dEvent_buyAgain()
    {
        if (_data.SaleType == ShopSaleType.CUSTOM)
        {
            tk2dEvent_buyAgain_special();
            return;
        }

        // Uses the same discounted price as the label. With 200 jewels and a price of 240, the
        // no-jewel popup opens instead of a request.
        if (PlayerInfo.Shared.Jewels < (int)(_data.CostAmount * (100f - GlobalSettingData.Shared.WeaponGachaSalePercent) * 0.01))
        {
            ServerError.CreateErrorPopup(
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_NAME"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_DESC"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                    SimpleMessageBoxPopup.Style.OK_CANCEL,
                    () =>
                    {
                        // The OK action opens the shop restricted to the jewel category, opened on
                        // the jewel tab.
                        ShopUIManager popup = PopupUIManager.Shared.CreatePopup(PopupType.Shop, IsFront).GetComponent<ShopUIManager>();
                        popup.SetCategories(new Category[]{ Category.SHOP_CAT_JEWEL });
                        popup.ChangeTab(Category.SHOP_CAT_JEWEL);
                    },
                    null);

            return;
        }


        // The weapon inventory is full. If the slot count is still below the global limit, an
        // expansion popup is offered; otherwise an error popup points to the weapon screen.
        if (PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount)
        {
            if (PlayerInfo.Shared.WeaponMaxCount < GlobalSettingData.Shared.MaxWeaponLimit)
            {
                ConseqMaxLimitUI popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
                popup.InvenType = ConseqMaxLimitUI.ETYPE.WEAPON;
            }
            else
            {
                ServerError.CreateErrorPopup(
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                    SimpleMessageBoxPopup.Style.OK_CANCEL,
                    ServerError.ErrorHandler.GO_TO_WEAPON,
                    ServerError.ErrorHandler.None);
            }
        }
        else
        {
            // The request carries the player id parameters, the gacha key and the current token;
            // HandleResponse receives the reply. Player tracking is refreshed right after the
            // request is sent, not after the reply arrives.
            var hash = NetHelper.PlayerIdParam;
            hash.Add("gachaid", _data.Keyname);
            hash.Add("token", _token);
            NetCommunicator.NewRequest("buy_gacha", hash, "BuyAgainGachaWeapon", null, HandleResponse).Call(true);
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(new []{  
                PlayerTrackingType.GET_HERO
                ,PlayerTrackingType.GET_WEAPON
                ,PlayerTrackingType.GET_RING 
                ,PlayerTrackingType.USER_ATTAINMENT
                ,PlayerTrackingType.USER_BUY_TIME
                ,PlayerTrackingType.USE_RESOURCES
            });
        }
    }
    #endregion

    /// <summary>
    /// Handles the buy_gacha reply. Failed replies are ignored. On success it reads the first item
    /// key and the new token. A weapon key refills this popup with that weapon after the lobby
    /// animation; the reset-coupon key shows the hammer view; any other key leaves the popup
    /// unchanged.
    /// </summary>
    void HandleResponse(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            Hashtable buy_gacha = (res.JsonHash["buy_gacha"] as Hashtable);
            ArrayList item_key = buy_gacha["item_key"] as ArrayList;
            // Only the first entry of item_key is used; any further entries are ignored.
            string key = (string)(item_key[0] as Hashtable)["id"];
            _token = (string)buy_gacha["token"];

            OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(key);
            if (weapon != null || key == _kWEAPON_TICKET)
            {
                LobbyUIManager.Shared.StartWeaponGachaEvent(key, () =>
                {
                    // The legendary broadcast runs inside the animation callback, so it is sent
                    // after the animation rather than when the reply arrives.
                    if (weapon != null && weapon.IsLegendary())
                    {
                        ChatCommunicator.Broadcast_LinkedText_Hero(weapon.weaponDefinition.keyname, _data.Name, !string.IsNullOrEmpty(_data.GachaKey));
                    }

                    if (weapon == null)
                    {
                        SetHammer(_token, _data);
                    }
                    else
                    {
                        Set(weapon.weaponDefinition, _token, _data);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Special purchase path. It checks inventory space for each reward group the goods can give,
    /// in the order weapon, hero, bread, add-stat; the first full inventory shows its popup and
    /// stops. Goods with a null RewardTypeList skip every check and go straight to buy_special.
    /// </summary>
    private void tk2dEvent_buyAgain_special()
    {
        if (_data.RewardTypeList != null &&
            (_data.RewardTypeList.Contains(GoodsType.WEAPON) || _data.RewardTypeList.Contains(GoodsType.GACHA_WEAPON)))
        {
            if (PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount)
            {
                if (PlayerInfo.Shared.WeaponMaxCount < GlobalSettingData.Shared.MaxWeaponLimit)
                {
                    ConseqMaxLimitUI popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
                    popup.InvenType = ConseqMaxLimitUI.ETYPE.WEAPON;
                }
                else
                {
                    ServerError.CreateErrorPopup(
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.OK_CANCEL,
                        ServerError.ErrorHandler.GO_TO_WEAPON,
                        ServerError.ErrorHandler.None);
                }
                return;
            }
        }

        if (_data.RewardTypeList != null &&
            (_data.RewardTypeList.Contains(GoodsType.HERO) || _data.RewardTypeList.Contains(GoodsType.GACHA_HERO)))
        {           
            if (PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount)
            {
                if (PlayerInfo.Shared.HeroMaxCount < GlobalSettingData.Shared.MaxHeroLimit)
                {
                    ConseqMaxLimitUI popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
                    popup.InvenType = ConseqMaxLimitUI.ETYPE.HERO;
                }
                else
                {
                    ServerError.CreateErrorPopup(
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.OK_CANCEL,
                        ServerError.ErrorHandler.GO_TO_HERO,
                        ServerError.ErrorHandler.None);
                }
                return;
            }
        }

        if (_data.RewardTypeList != null &&
            (_data.RewardTypeList.Contains(GoodsType.BREAD) || _data.RewardTypeList.Contains(GoodsType.GACHA_BREAD)))
        {
            if (PlayerInfo.Shared.ownBreads.Count >= PlayerInfo.Shared.Breadmaxcount)
            {
                if (PlayerInfo.Shared.Breadmaxcount < GlobalSettingData.Shared.MaxBreadLimit)
                {
                    ConseqMaxLimitUI popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
                    popup.InvenType = ConseqMaxLimitUI.ETYPE.BREAD;
                }
                else
                {
                    ServerError.CreateErrorPopup(
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_BREAD"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_BREAD"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.OK_CANCEL,
                        ServerError.ErrorHandler.GO_TO_TRAIN_OF_LEADER,
                        ServerError.ErrorHandler.None);
                }
                return;
            }
        }

        if (_data.RewardTypeList != null &&
            (_data.RewardTypeList.Contains(GoodsType.ADDSTATITEM) || _data.RewardTypeList.Contains(GoodsType.GACHA_ADDSTATITEM)))
        {
            // The add-stat count is the number of AddStatItemData definitions in the local
            // database, compared against the player's add-stat slot maximum.
            var list = LocalDatabase.Shared.GetDefinitions<AddStatItemData>();

            if (list.Length >= PlayerInfo.Shared.AddStatItemMaxCount)
            {
                if (PlayerInfo.Shared.AddStatItemMaxCount < GlobalSettingData.Shared.AddStatItemInvenMax)
                {
                    ConseqMaxLimitUI popup = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, IsFront).GetComponent<ConseqMaxLimitUI>();
                    popup.InvenType = ConseqMaxLimitUI.ETYPE.ADDSTAT_ITEM;
                }
                else
                {
                    ServerError.CreateErrorPopup(
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_ADDSTAT_ITEM_TITLE"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_ADDSTAT"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.OK_CANCEL,
                        ServerError.ErrorHandler.GO_TO_ADDSTAT_OF_LEADER,
                        ServerError.ErrorHandler.None);
                }
                return;
            }
        }

        // The request sends the goods key as itemid with the current token, and HandleResponse2
        // handles the reply. The tracking list here omits USE_RESOURCES, unlike the buy_gacha
        // path.
        var hash = NetHelper.PlayerIdParam;
        hash.Add("itemid", _data.Keyname);
        hash.Add("token", _token);
        NetCommunicator.NewRequest("buy_special", hash, "BuySpecialGacha", null, HandleResponse2).Call(true);
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(new[]{  
                PlayerTrackingType.GET_HERO
                ,PlayerTrackingType.GET_WEAPON
                ,PlayerTrackingType.GET_RING 
                ,PlayerTrackingType.USER_ATTAINMENT
                ,PlayerTrackingType.USER_BUY_TIME
            });
    }

    /// <summary>
    /// Handles the buy_special reply. It resolves the reward type, token and first reward, then
    /// branches. Hero rewards close this popup and open the hero result popup; weapon rewards
    /// refill this popup; reset coupons and other items close it and open the item result popup.
    /// </summary>
    void HandleResponse2(NetCommunicator.Response res)
    {
        if (res.IsSucceed && res.JsonHash.ContainsKey("buy_special"))
        {
            Hashtable buy_special = res.JsonHash["buy_special"] as Hashtable;
            // 1) 완료후 결과 팝업에 뿌려줄 보상 (리스트 형태)
            ArrayList rewardList = buy_special["reward_list"] as ArrayList;
            string itemId = buy_special["item_id"] as string;

            // The first reward, or null when the list is missing or empty.
            object rewardKey = (rewardList != null && rewardList.Count > 0) ? rewardList[0] : null;

            string token = string.Empty;
            MailData.EITEM_TYPE itemType;

            string returnType = buy_special["reward_type"] as string;
            // reward_type must match an EITEM_TYPE member name exactly. Anything else throws, even
            // when the reward list is empty.
            if (!string.IsNullOrEmpty(returnType) && System.Enum.IsDefined(typeof(MailData.EITEM_TYPE), returnType))
            {
                itemType = (MailData.EITEM_TYPE)System.Enum.Parse(typeof(MailData.EITEM_TYPE), returnType);
            }
            else
            {
                throw new System.Exception("Special Gacha Reward Error");
            }

            if (buy_special.ContainsKey("token"))
            {
                token = buy_special["token"] as string;
            }

            // The top-level token is read after the nested one, so it wins when both are present.
            if (res.JsonHash.Contains("token"))
            {
                token = res.JsonHash["token"] as string;
            }

            // With no rewards, nothing is shown and this popup stays open.
            if (rewardList != null && rewardList.Count > 0)
            {
                switch (itemType)
                {
                    case MailData.EITEM_TYPE.ITEM_GACHA_HERO:
                    case MailData.EITEM_TYPE.ITEM_HERO:
                        {
                            string unitKey = rewardKey.ToString();

                            BattleUnitDefinition d = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(unitKey);

                            bool isBread = false;
                            if (res.JsonHash.ContainsKey("is_bread"))
                            {
                                isBread = (bool)res.JsonHash["is_bread"];
                            }

                            // The value inside buy_special is read last and so overrides the
                            // top-level is_bread. weapon_id below follows the same order.
                            if (buy_special.ContainsKey("is_bread"))
                            {  
                                isBread = (bool)buy_special["is_bread"];
                            }

                            string bonusWeapon = string.Empty;
                            if (res.JsonHash.ContainsKey("weapon_id"))
                            {
                                bonusWeapon = res.JsonHash["weapon_id"] as string;
                            }

                            if (buy_special.ContainsKey("weapon_id"))
                            {
                                bonusWeapon = buy_special["weapon_id"] as string;
                            }

                            EventAnalysisManager.Inst.SendEvent(
                                EventAnalysisManager.EEVENT_ID.Shop_Buy,
                                EventAnalysisManager.EPARAM_TYPE.Shop,
                                _data.Keyname);

                            // The hero result appears in a different popup, so this one is closed
                            // before the hero gacha animation starts.
                            Exit();

                            LobbyUIManager.Shared.StartGachaEvent(unitKey);
                            // The static callback is set right after StartGachaEvent and opens the
                            // hero popup with the token from this reply.
                            LobbyUIManager.OnGachaPopupEvent = () =>
                                {
                                    OpenHeroPopup(d, isBread, bonusWeapon, token, _data);
                                };

                            LocalNewController.Shared.Refresh();
                        } break;

                    case MailData.EITEM_TYPE.ITEM_GACHA_WEAPON:
                    case MailData.EITEM_TYPE.ITEM_WEAPON:
                        {
                            object key = rewardList[0];
                            OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(key.ToString());
                            // Same flow as HandleResponse, but with the token from this reply. Set
                            // and SetHammer store that token into _token, so a later buy-again
                            // uses it.
                            LobbyUIManager.Shared.StartWeaponGachaEvent(key.ToString(), () =>
                            {
                                if (weapon != null && weapon.IsLegendary())
                                {
                                    ChatCommunicator.Broadcast_LinkedText_Hero(weapon.weaponDefinition.keyname, _data.Name, !string.IsNullOrEmpty(_data.GachaKey));
                                }

                                if (weapon == null)
                                {
                                    SetHammer(token, _data);
                                }
                                else
                                {
                                    Set(weapon.weaponDefinition, token, _data);
                                }
                            });
                        } break;

                    case MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON:
                        {
                            object fisrtReward = rewardList[0];
                            Exit();
                            // The weapon gacha animation is played with the coupon key, and then
                            // the item result popup opens.
                            LobbyUIManager.Shared.StartWeaponGachaEvent(_kWEAPON_TICKET, () =>
                            {
                                OpenItemPopup(itemType, fisrtReward, token, _data);
                            });
                        } break;

                    default:
                        {
                            object fisrtReward = rewardList[0];
                            Exit();
                            // Any other reward type plays the generic item animation and then
                            // opens the item result popup.
                            LobbyUIManager.Shared.StartItemGachaEvent(() =>
                            {
                                OpenItemPopup(itemType, fisrtReward, token, _data);
                            });
                        } break;
                }

            }
        }
    }

    /// <summary>
    /// Opens the hero result popup. It adds the bread bonus by character grade when flagged,
    /// broadcasts heroes at or above BroadCastLimit, and attaches the bonus weapon.
    /// </summary>
    void OpenHeroPopup(BattleUnitDefinition def, bool isBread, string bonusWeapon, string token, ShopCategoryGoods goods)
    {
        GachaGetConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true).GetComponent<GachaGetConfirmUI>();
        // Set receives the _data field; the goods parameter is used only for the broadcast. Both
        // hold the same goods when called from HandleResponse2.
        popup.Set(def, token, _data);
        if ( isBread )
        {
            popup.SetBreadBonus(def.character.grade);
        }

        if (def.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
        {
            ChatCommunicator.Broadcast_LinkedText_Hero(def.character.keyname, goods.Name, !string.IsNullOrEmpty(goods.GachaKey));
        }

        popup.SetWeaponBonus(bonusWeapon);

        // When the hero popup closes, the new-item markers are refreshed and the player info bar
        // and chat are turned back on.
        popup.OnClose += (p, result) =>
            {
                LocalNewController.Shared.Refresh();

                PlayerInfoBar.Shared.gameObject.SetActive(true);
                LobbyUIManager.Shared.ChatManager.gameObject.SetActive(true);
            };
    }

    /// <summary>
    /// Opens the item result popup with the reward type, the first reward value, the token and the
    /// goods, and refreshes the new-item markers when it closes.
    /// </summary>
    void OpenItemPopup(MailData.EITEM_TYPE itemType, object itemValue, string token, ShopCategoryGoods data)
    {
        ItemGachaGetConfirmUI popup = PopupUIManager.Shared.CreatePopup(PopupType.ItemGachaGetConfirmUI, true).GetComponent<ItemGachaGetConfirmUI>();
        popup.Set(itemType, itemValue, token, data);
        popup.OnClose += (p, result) =>
            {
                LocalNewController.Shared.Refresh();
            };
    }

    #region continuous
    /// <summary>
    /// Continuous mode entry. It sets the continuous button, fills the view with the weapon or the
    /// hammer, stores the remaining ids and increments the shared counter. On the tenth call it
    /// switches to the bonus button and skips the remaining-count text. With no ids left it falls
    /// back to the single confirm button. For example, a counter of 3 with ids left shows 7
    /// remaining.
    /// </summary>
    public void SetConseq(List<string> weapon_ids, OwnedWeaponDefinition def, ShopCategoryGoods data)
    {
        _data = data;

        _btnBuyAgain.SetActive(false);
        _btnContinuous.SetActive(true);
        _btnSingle.SetActive(false);
        _btnBonus.SetActive(false);

        if (def != null)
        {
            Set(def.weaponDefinition, _data);
        }
        else
        {
            SetHammer(_data);
        }

        // This list is consumed from the front by the confirm handlers.
        Weapon_ids = weapon_ids.Clone<string>();
        int count = Weapon_ids.Count;

        _gachaCount++;

        // The counter check comes before the empty-list check, so the tenth draw shows the bonus
        // button even when no ids remain.
        if (_gachaCount >= 10)
        {
            OnBonusConfirm();
            return;
        }

        if (count == 0)
        {
            OnSingleConfirm();
        }
        else
        {
            // The continuous button stays on only on this branch, where at least one id remains.
            if (timeleft != null)
            {
                timeleft.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_AGAIN_RAMAINS"), 10 - _gachaCount);
            }
        }
    }

    public void OnSingleConfirm()
    {
        _btnBuyAgain.SetActive(false);
        _btnContinuous.SetActive(false);
        _btnSingle.SetActive(true);
        _btnBonus.SetActive(false);
    }

    public void OnBonusConfirm()
    {
        _btnBuyAgain.SetActive(false);
        _btnContinuous.SetActive(false);
        _btnSingle.SetActive(false);
        _btnBonus.SetActive(true);
    }

    /// <summary>
    /// Continuous confirm. It takes the front id, removes it, and hands the remaining ids and that
    /// weapon definition to a new RandomBoxOpenAni popup before closing this one. A key without a
    /// definition is passed on as null.
    /// </summary>
    private void tk2dEvent_Conseq_Confirm()
    {
        string key = Weapon_ids[0];
        OwnedWeaponDefinition def = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(key);
        Weapon_ids.RemoveAt(0);

        RandomBoxOpenAni popup = PopupUIManager.Shared.CreatePopup(PopupType.RandomBoxOpenAni, IsFront).GetComponent<RandomBoxOpenAni>();
        popup.SetWeaponGacha(Weapon_ids, def, null, _data);

        Exit();
    }

    /// <summary>
    /// Bonus confirm. It shows the front id in this same popup without a new animation. A weapon
    /// key shows the weapon view, with a broadcast if legendary; any other key shows the hammer
    /// view and is logged unless it is the reset coupon. The id is then removed.
    /// </summary>
    private void tk2dEvent_Bonus_Confirm()
    {
        string key = Weapon_ids[0];
        OwnedWeaponDefinition def = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(key);

        if (def != null)
        {
            if (def.IsLegendary())
            {
                ChatCommunicator.Broadcast_LinkedText_Hero(def.weaponDefinition.keyname, _data.Name, !string.IsNullOrEmpty(_data.GachaKey));
            }

            // The null token makes Set show only the single confirm button.
            Set(def.weaponDefinition, null, _data);
        }
        else
        {
            if (key != _kWEAPON_TICKET)
                Debug.LogError(key);

            SetHammer(_data);
        }

        Weapon_ids.RemoveAt(0);
        // Needed for the hammer branch, because SetHammer(data) does not change the buttons.
        OnSingleConfirm();
            
        // Set last so it overrides the goods title written by Set or SetHammer.
        _title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEPON_GACHA_BONUS_TITLE");
    }

    #endregion
}

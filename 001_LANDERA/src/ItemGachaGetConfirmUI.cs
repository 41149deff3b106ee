/*
 * Shows one reward from the shop's special gacha and lets the player buy the same goods again. Set
 * fills in the icon, name text and name style for the reward type. When shop goods are given, it
 * also shows the repurchase cost icon and price. The four-argument Set also stores the token sent
 * with the next purchase. Pressing buy again checks the inventory limits that fit the goods'
 * reward types, opening a popup if one is full, and otherwise posts a buy_special request.
 * HandleResponse closes this popup for hero and weapon rewards and hands off to lobby gacha events
 * that open their own confirm popups. Other rewards play an effect and then refill this same popup
 * through Set.
 */
using System;
using System.Collections;
using UnityEngine;

public class ItemGachaGetConfirmUI : Popup
{
    /// <summary>
    /// Seven text styles assigned in the inspector. Set picks one of them for the name text
    /// according to the reward type.
    /// </summary>
    [SerializeField]
    private tk2dTextBoxStyleData _font2112;
    [SerializeField]
    private tk2dTextBoxStyleData _font2113;
    [SerializeField]
    private tk2dTextBoxStyleData _font2126;
    [SerializeField]
    private tk2dTextBoxStyleData _font2123;
    [SerializeField]
    private tk2dTextBoxStyleData _font2133;
    [SerializeField]
    private tk2dTextBoxStyleData _font2134;
    [SerializeField]
    private tk2dTextBoxStyleData _font2138;
    private MailData.EITEM_TYPE _itemType;
    private ShopCategoryGoods _data;
    private object _rewardItemValue;
    /// <summary>
    /// Written only by the four-argument Set, so the three-argument Set keeps whatever token was
    /// stored before. It is sent with every buy-again request.
    /// </summary>
    private string _token;
    [SerializeField]
    private tk2dTextMesh _title;
    [SerializeField]
    private tk2dTextMesh _desc;
    [SerializeField]
    private tk2dTextMesh _name;
    [SerializeField]
    private tk2dTextBoxHelper _nameStyle;
    [SerializeField]
    private tk2dSprite _sprItem;
    [SerializeField]
    private tk2dSprite _sprAddstat;
    [SerializeField]
    private StarSetting _star;
    [SerializeField]
    private tk2dSprite _classLabel;
    [SerializeField]
    private tk2dTextMesh _gemPrice;
    [SerializeField]
    private tk2dSlicedSprite _sprBuyAgain;
    [SerializeField]
    private GameObject _effectLegand;

    public tk2dTextBoxStyleData Font2112
    {
        get
        {
            return this._font2112;
        }
    }

    public tk2dTextBoxStyleData Font2113
    {
        get
        {
            return this._font2113;
        }
    }

    public tk2dTextBoxStyleData Font2123
    {
        get
        {
            return this._font2123;
        }
    }

    public tk2dTextBoxStyleData Font2126
    {
        get
        {
            return this._font2126;
        }
    }

    public tk2dTextBoxStyleData Font2133
    {
        get
        {
            return this._font2133;
        }
    }

    public tk2dTextBoxStyleData Font2134
    {
        get
        {
            return this._font2134;
        }
    }

    public tk2dTextBoxStyleData Font2138
    {
        get
        {
            return this._font2138;
        }
    }

    /// <summary>
    /// Raised from Exit, always with PopupResult.UNKNOWN.
    /// </summary>
    public event PopupResultDelegate OnClose;

    public override void Exit()
    {
        if (this.OnClose != null)
        {
            this.OnClose(this, PopupResult.UNKNOWN);
        }
        AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
        PopupUIManager.Shared.ListPop(this, true);
    }

    /// <summary>
    /// Nothing is set up here. The popup shows nothing meaningful until Set is called.
    /// </summary>
    public override void Init()
    {
    }

    /// <summary>
    /// Drops the references to the style assets once the popup object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        this._font2112 = null;
        this._font2113 = null;
        this._font2126 = null;
        this._font2123 = null;
        this._font2133 = null;
        this._font2134 = null;
        this._font2138 = null;
    }

    public void Set(MailData.EITEM_TYPE itemType, object itemValue, string token, ShopCategoryGoods data)
    {
        this._token = token;
        this.Set(itemType, itemValue, data);
    }

    /// <summary>
    /// Plays the get sound on every call, including when a repeat purchase refills this popup. The
    /// star, class label and legendary effect are hidden here and never turned back on in this
    /// class.
    /// </summary>
    public void Set(MailData.EITEM_TYPE itemType, object itemValue, ShopCategoryGoods data)
    {
        AudioManager.Shared.Play("SND_SHOP_GACHA_GET", false);
        this._itemType = itemType;
        this._rewardItemValue = itemValue;
        this._data = data;
        this._desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC");
        this._sprItem.gameObject.SetActive(true);
        this._sprAddstat.gameObject.SetActive(false);
        this._star.gameObject.SetActive(false);
        this._classLabel.gameObject.SetActive(false);
        this._effectLegand.SetActive(false);
        // Each currency-like type sets its own icon, then formats the localized
        // TEXT_MESSAGE_FREE_DESC template with the localized item name and itemValue as its two
        // arguments. A type with no case, such as a hero, keeps the sprite and name text from the
        // previous call.
        switch (itemType)
        {
            case MailData.EITEM_TYPE.ITEM_JEWEL:
            {
                this._sprItem.SetSprite("ui_item_jewel_e");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_JEWEL"), itemValue);
                this._nameStyle.StyleData = this.Font2113;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_GOLD:
            {
                this._sprItem.SetSprite("ui_item_gold_e");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOLD"), itemValue);
                this._nameStyle.StyleData = this.Font2112;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_HONOR:
            {
                this._sprItem.SetSprite("ui_item_common_fame_01");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_HONOR"), itemValue);
                this._nameStyle.StyleData = this.Font2112;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_HEART:
            {
                this._sprItem.SetSprite("ui_item_heart_d");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEART"), itemValue);
                this._nameStyle.StyleData = this.Font2126;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_IRON:
            {
                this._sprItem.SetSprite("ui_icon_iron_b");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_IRON"), itemValue);
                this._nameStyle.StyleData = this.Font2134;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_POWDER:
            {
                this._sprItem.SetSprite("ui_icon_crystal_b_01");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_POWDER"), itemValue);
                this._nameStyle.StyleData = this.Font2138;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_PIECE:
            {
                this._sprItem.SetSprite("ui_icon_crystal_b_02");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_PIECE"), itemValue);
                this._nameStyle.StyleData = this.Font2138;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_CRYSTAL:
            {
                this._sprItem.SetSprite("ui_icon_crystal_b_03");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CRYSTAL"), itemValue);
                this._nameStyle.StyleData = this.Font2138;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_MAP_PIECE:
            {
                this._sprItem.SetSprite("ui_item_common_map_01");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_MAP"), itemValue);
                this._nameStyle.StyleData = this.Font2126;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_DUNGEONKEY:
            {
                this._sprItem.SetSprite("ui_item_common_key_01");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEONKEY"), itemValue);
                this._nameStyle.StyleData = this.Font2133;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_TICKET:
            {
                this._sprItem.SetSprite("ui_item_common_ticket_01");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_TICKET"), itemValue);
                this._nameStyle.StyleData = this.Font2123;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON:
            {
                this._sprItem.SetSprite("ui_item_hammer_01");
                this._name.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_FREE_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NAME"), itemValue);
                this._nameStyle.StyleData = this.Font2112;
                break;
            }
            case MailData.EITEM_TYPE.ITEM_ADDSTATITEM:
            {
                // itemValue's string form is the key of an AddStatItemData. Its AddStatItemKey
                // then looks up the definition that supplies the texture and the locale key for
                // the name. This item uses the separate _sprAddstat sprite, and no amount is
                // shown.
                AddStatItemData itemData = LocalDatabase.Shared.GetDefinition<AddStatItemData>(itemValue.ToString());
                AddStatItemDefinition itemDefinition = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(itemData.AddStatItemKey);
                this._sprItem.gameObject.SetActive(false);
                this._sprAddstat.gameObject.SetActive(true);
                this._sprAddstat.SetSprite(itemDefinition.Texture);
                this._name.text = TextLocaleDefinition.GetCurrentLocaleText(itemDefinition.Name);
                this._nameStyle.StyleData = this.Font2112;
                break;
            }
        }
        // With null goods, the buy-again icon and price keep their earlier values. Cost types
        // other than jewel, gold and honor keep the previous icon, but the price is always
        // rewritten.
        if (data != null)
        {
            switch (this._data.CostType)
            {
                case GoodsType.JEWEL:
                {
                    this._sprBuyAgain.SetSprite("ui_icon_crystal_02");
                    break;
                }
                case GoodsType.GOLD:
                {
                    this._sprBuyAgain.SetSprite("ui_icon_coin_02");
                    break;
                }
                case GoodsType.HONOR:
                {
                    this._sprBuyAgain.SetSprite("ui_icon_fame_02");
                    break;
                }
            }
            this._gemPrice.text = this._data.CostValueRepurchase.ToString();
        }
    }

    /// <summary>
    /// Runs the inventory checks in this order: weapon, hero, bread, add-stat item. The first full
    /// inventory shows a popup and stops before any request is sent. When RewardTypeList is null,
    /// all checks are skipped.
    /// </summary>
    private void tk2dEvent_buyAgain()
    {
        if (this._data.RewardTypeList != null)
        {
            if (this._data.RewardTypeList.Contains(GoodsType.WEAPON) || this._data.RewardTypeList.Contains(GoodsType.GACHA_WEAPON))
            {
                // Example: 100 owned weapons with a cap of 100 and a global limit of 150 opens the
                // expand-limit popup. If the cap is already 150, the error popup with the
                // go-to-weapon handler opens instead.
                if (PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount)
                {
                    if (PlayerInfo.Shared.WeaponMaxCount < GlobalSettingData.Shared.MaxWeaponLimit)
                    {
                        ConseqMaxLimitUI component = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, base.IsFront).GetComponent<ConseqMaxLimitUI>();
                        component.InvenType = ConseqMaxLimitUI.ETYPE.WEAPON;
                        return;
                    }
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, ServerError.ErrorHandler.GO_TO_WEAPON, ServerError.ErrorHandler.None, null);
                    return;
                }
            }
            if (this._data.RewardTypeList.Contains(GoodsType.HERO) || this._data.RewardTypeList.Contains(GoodsType.GACHA_HERO))
            {
                if (PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount)
                {
                    // Same rule as the weapon check, written the other way round: a cap at or
                    // above the global limit gets the error popup, and a lower cap gets the
                    // expand-limit popup.
                    if (PlayerInfo.Shared.HeroMaxCount >= GlobalSettingData.Shared.MaxHeroLimit)
                    {
                        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, ServerError.ErrorHandler.GO_TO_HERO, ServerError.ErrorHandler.None, null);
                        return;
                    }
                    ConseqMaxLimitUI component = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, base.IsFront).GetComponent<ConseqMaxLimitUI>();
                    component.InvenType = ConseqMaxLimitUI.ETYPE.HERO;
                    return;
                }
            }
            if (this._data.RewardTypeList.Contains(GoodsType.BREAD) || this._data.RewardTypeList.Contains(GoodsType.GACHA_BREAD))
            {
                if (PlayerInfo.Shared.ownBreads.Count >= PlayerInfo.Shared.Breadmaxcount)
                {
                    if (PlayerInfo.Shared.Breadmaxcount < GlobalSettingData.Shared.MaxBreadLimit)
                    {
                        ConseqMaxLimitUI component = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, base.IsFront).GetComponent<ConseqMaxLimitUI>();
                        component.InvenType = ConseqMaxLimitUI.ETYPE.BREAD;
                        return;
                    }
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_BREAD"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_BREAD"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, ServerError.ErrorHandler.GO_TO_TRAIN_OF_LEADER, ServerError.ErrorHandler.None, null);
                    return;
                }
            }
            // Uses the same branching as the weapon and bread checks. The count compared is the
            // number of AddStatItemData entries from the local database, checked against the
            // player's add-stat cap.
            if (this._data.RewardTypeList.Contains(GoodsType.ADDSTATITEM) || this._data.RewardTypeList.Contains(GoodsType.GACHA_ADDSTATITEM))
            {
                AddStatItemData[] definitions = LocalDatabase.Shared.GetDefinitions<AddStatItemData>();
                if (definitions.Length >= PlayerInfo.Shared.AddStatItemMaxCount)
                {
                    if (PlayerInfo.Shared.AddStatItemMaxCount < GlobalSettingData.Shared.AddStatItemInvenMax)
                    {
                        ConseqMaxLimitUI component = PopupUIManager.Shared.CreatePopup(PopupType.ConseqMaxLimitUI, base.IsFront).GetComponent<ConseqMaxLimitUI>();
                        component.InvenType = ConseqMaxLimitUI.ETYPE.ADDSTAT_ITEM;
                        return;
                    }
                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_ADDSTAT_ITEM_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_ADDSTAT"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, ServerError.ErrorHandler.GO_TO_ADDSTAT_OF_LEADER, ServerError.ErrorHandler.None, null);
                    return;
                }
            }
        }
        // The request carries the player id parameters plus the goods key name and the stored
        // token. Its reply arrives in HandleResponse.
        Hashtable hash = NetHelper.PlayerIdParam;
        hash.Add("itemid", this._data.Keyname);
        hash.Add("token", this._token);
        NetCommunicator.NewRequest("buy_special", hash, "BuySpecialGacha", null, new NetCommunicator.ResponseDelegate(this.HandleResponse)).Call(true);
        // Tracking is queued right after the request is sent, not after a successful reply.
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[] { PlayerTrackingType.GET_HERO, PlayerTrackingType.GET_WEAPON, PlayerTrackingType.USER_ATTAINMENT, PlayerTrackingType.USER_BUY_TIME });
    }

    /// <summary>
    /// Acts only on a successful reply that contains buy_special. Any other reply leaves the popup
    /// unchanged.
    /// </summary>
    private void HandleResponse(NetCommunicator.Response res)
    {
        if (res.IsSucceed && res.JsonHash.ContainsKey("buy_special"))
        {
            Hashtable buySpecial = res.JsonHash["buy_special"] as Hashtable;
            ArrayList rewardList = buySpecial["reward_list"] as ArrayList;
            MailData.EITEM_TYPE rewardType;
            // The first entry of reward_list is the reward value, or null when the list is missing
            // or empty.
            object rewardValue = ((rewardList != null) && (rewardList.Count > 0)) ? rewardList[0] : null;
            string token = string.Empty;
            string rewardTypeName = buySpecial["reward_type"] as string;
            // reward_type must exactly match the name of an EITEM_TYPE member. Any other value, or
            // a missing one, throws.
            if (!string.IsNullOrEmpty(rewardTypeName) && Enum.IsDefined(typeof(MailData.EITEM_TYPE), rewardTypeName))
            {
                rewardType = (MailData.EITEM_TYPE) Enum.Parse(typeof(MailData.EITEM_TYPE), rewardTypeName);
            }
            else
            {
                throw new Exception("Special Gacha Reward Error");
            }
            // A token under buy_special is read first, and a top-level token overrides it. With
            // neither, the token stays empty. A value that is not a string becomes null through
            // the as cast.
            if (buySpecial.ContainsKey("token"))
            {
                token = buySpecial["token"] as string;
            }
            if (res.JsonHash.Contains("token"))
            {
                token = res.JsonHash["token"] as string;
            }
            // With an empty or missing reward list, nothing further happens, even though the
            // reward type has already been parsed.
            if ((rewardList != null) && (rewardList.Count > 0))
            {
                switch (rewardType)
                {
                    case MailData.EITEM_TYPE.ITEM_GACHA_HERO:
                    case MailData.EITEM_TYPE.ITEM_HERO:
                    {
                        string definitionKey = rewardValue.ToString();
                        BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(definitionKey);
                        bool isBread = false;
                        // The top-level is_bread is read first and the one inside buy_special
                        // wins. The bool cast throws if the value is not a boolean. weapon_id
                        // below follows the same order.
                        if (res.JsonHash.ContainsKey("is_bread"))
                        {
                            isBread = (bool) res.JsonHash["is_bread"];
                        }
                        if (buySpecial.ContainsKey("is_bread"))
                        {
                            isBread = (bool) buySpecial["is_bread"];
                        }
                        string bonusWeapon = string.Empty;
                        if (res.JsonHash.ContainsKey("weapon_id"))
                        {
                            bonusWeapon = res.JsonHash["weapon_id"] as string;
                        }
                        if (buySpecial.ContainsKey("weapon_id"))
                        {
                            bonusWeapon = buySpecial["weapon_id"] as string;
                        }
                        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Shop_Buy, EventAnalysisManager.EPARAM_TYPE.Shop, new object[] { this._data.Keyname });
                        // The popup exits before the lobby event starts, but the callbacks still
                        // capture this instance and its _data for the follow-up popup.
                        this.Exit();
                        LobbyUIManager.Shared.StartGachaEvent(definitionKey);
                        // Stored after StartGachaEvent is called. It replaces any callback already
                        // assigned to this static field.
                        LobbyUIManager.OnGachaPopupEvent = delegate {
                            this.OpenHeroPopup(def, isBread, bonusWeapon, token, this._data);
                        };
                        LocalNewController.Shared.Refresh();
                        break;
                    }
                    case MailData.EITEM_TYPE.ITEM_GACHA_WEAPON:
                    case MailData.EITEM_TYPE.ITEM_WEAPON:
                    {
                        object rewardItemValue = rewardList[0];
                        this.Exit();
                        // If the key has no owned-weapon definition, the callback passes null.
                        // OpenWeaponPopup then shows the hammer variant.
                        OwnedWeaponDefinition weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(rewardItemValue.ToString());
                        LobbyUIManager.Shared.StartWeaponGachaEvent(rewardItemValue.ToString(), delegate {
                            this.OpenWeaponPopup((weapon != null) ? weapon.weaponDefinition : null, token, this._data);
                        });
                        break;
                    }
                    case MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON:
                        // The coupon and default cases keep this popup open. After the effect it
                        // is set again with the reward type and value from this reply and the new
                        // token.
                        LobbyUIManager.Shared.StartWeaponGachaEvent("WEAPON_RESET_COUPON", delegate {
                            this.Set(rewardType, rewardValue, token, this._data);
                        });
                        break;

                    // Every other type, such as the currencies and add-stat items that Set knows
                    // how to draw, plays the item effect and then refills this open popup.
                    default:
                        LobbyUIManager.Shared.StartItemGachaEvent(delegate {
                            this.Set(rewardType, rewardValue, token, this._data);
                        });
                        break;
                }
            }
        }
    }

    private void OpenHeroPopup(BattleUnitDefinition def, bool isBread, string bonusWeapon, string token, ShopCategoryGoods goods)
    {
        // The goods passed to Set come from this._data, which is the same goods the callback
        // passes in.
        GachaGetConfirmUI component = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true).GetComponent<GachaGetConfirmUI>();
        component.Set(def, token, this._data);
        if (isBread)
        {
            // The bread bonus is scaled by the hero's grade.
            component.SetBreadBonus(def.character.grade);
        }
        // The chat broadcast happens only for heroes at or above the global grade limit. The last
        // argument tells whether the goods carry a gacha key.
        if (def.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
        {
            ChatCommunicator.Broadcast_LinkedText_Hero(def.character.keyname, goods.Name, !string.IsNullOrEmpty(goods.GachaKey));
        }
        component.SetWeaponBonus(bonusWeapon);
        // On close, the popup refreshes the new-item markers and turns the player info bar and the
        // lobby chat back on.
        component.OnClose += delegate (Popup p, PopupResult result) {
            LocalNewController.Shared.Refresh();
            PlayerInfoBar.Shared.gameObject.SetActive(true);
            LobbyUIManager.Shared.ChatManager.gameObject.SetActive(true);
        };
    }

    private void OpenWeaponPopup(BattleWeaponDefinition definition, string token, ShopCategoryGoods goods)
    {
        // Only legendary weapons are broadcast. A null definition skips the broadcast safely.
        if ((definition != null) && definition.IsLegendary())
        {
            ChatCommunicator.Broadcast_LinkedText_Hero(definition.keyname, goods.Name, !string.IsNullOrEmpty(goods.GachaKey));
        }
        WeaponGachaGetConfirmUI component = PopupUIManager.Shared.CreatePopup(PopupType.WeaponGachaGetConfirmUI, true).GetComponent<WeaponGachaGetConfirmUI>();
        // A null definition means the reward was not found as an owned weapon, so the hammer
        // layout is used instead.
        if (definition == null)
        {
            component.SetHammer(token, goods);
        }
        else
        {
            component.Set(definition, token, goods);
        }
        component.OnClose += delegate (Popup p, PopupResult result) {
            LocalNewController.Shared.Refresh();
        };
    }
}

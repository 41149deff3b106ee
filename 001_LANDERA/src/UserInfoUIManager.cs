/*
 * A popup showing the player's level, name, experience, resources, hearts, VIP level, point-shop
 * markers and mascot unit, together with button handlers for shop tabs, heart refill, dungeon keys
 * and per-resource help popups. Init fills everything from PlayerInfo.Shared and hides the shared
 * resource bar; Exit shows the bar again and removes the popup through PopupUIManager, so the two
 * calls pair up. Heart refill runs through a confirm popup, a local jewel check, the
 * "refill_heart" request, and HandleResponse for the completion message.
 */
using UnityEngine;
using System.Collections;

public class UserInfoUIManager : Popup {
    [SerializeField]
    private tk2dTextMesh _fontLevel;
    [SerializeField]
    private DynamicText _fontName;
    [SerializeField]
    private tk2dTextMesh _fontExp;
    [SerializeField]
    private tk2dUIProgressBar _barExp;
    
    [SerializeField]
    private Transform unitParent;
    /// <summary>
    /// Created by SetLeader under unitParent; stays null when no mascot definition is found.
    /// </summary>
    private VillageUnit unit;

    [SerializeField]
    private tk2dTextMesh txtGold;
    [SerializeField]
    private tk2dTextMesh txtJewel;
    [SerializeField]
    private tk2dTextMesh txtHonor;

    [SerializeField]
    private tk2dTextMesh txtHeartCount;

    [SerializeField]
    private GameObject goVip;
    [SerializeField]
    private tk2dTextMesh txtVipLevel;

    [SerializeField]
    private GameObject goPointReward;
    [SerializeField]
    private GameObject goPoint;
	
    public override void Init()
    {
        _fontLevel.text = string.Format("LV{0}", PlayerInfo.Shared.Level);
        _fontName.Text = PlayerInfo.Shared.NickName;
        _fontExp.text = string.Format("{0}/{1}", PlayerInfo.Shared.currentExp, PlayerInfo.Shared.maxExp);
        // The float casts keep the fraction; for example, 30 / 120 gives a bar value of 0.25.
        _barExp.Value = (float)PlayerInfo.Shared.currentExp / (float)PlayerInfo.Shared.maxExp;

        txtGold.text = PlayerInfo.Shared.Golds.ToString();
		txtJewel.text = PlayerInfo.Shared.Jewels.ToString();
		txtHonor.text = PlayerInfo.Shared.Honor.ToString();

        txtHeartCount.text = string.Format("{0}/{1}", PlayerInfo.Shared.HeartsCount, PlayerInfo.Shared.HeartsMax);

        // The VIP badge and level appear only for VIP players.
        if (VIPDefinition.IsVIP)
        {
            goVip.SetActive(true);
            txtVipLevel.text = PlayerInfo.Shared.VIPLevel.ToString();
        }
        else
        {
            goVip.SetActive(false);
        }

		// The point indicator follows isPointShopOpen, and the reward marker additionally needs
		// IsLevelupPointSend; when the shop is closed, both are hidden.
		if (GlobalSettingData.Shared.isPointShopOpen) {
			if (GlobalSettingData.Shared.IsLevelupPointSend) {
				goPointReward.SetActive(true);
			}
            else {
				goPointReward.SetActive(false);
			}
			goPoint.SetActive(true);
		}
        else {
			goPointReward.SetActive(false);
			goPoint.SetActive(false);
		}

        SetLeader();

        // This popup shows the same resource values itself, and Exit turns the shared bar back on.
        PlayerInfoBar.Shared.resourceBar.gameObject.SetActive(false);
    }

    public override void Exit()
    {
        PlayerInfoBar.Shared.resourceBar.gameObject.SetActive(true);
        PopupUIManager.Shared.ListPop(this);
    }
	
	void Start ()
    {
	}
	
	void Update ()
    {
	}

    void SetLeader()
    {
        BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID);
        if (unitDefinition == null) { return; }

        unit = VillageUnit.New(unitDefinition, unitParent, Vector3.zero);
    }

    // 골드 충전
	public void OpenShop_Gold()
    {
        // The shop opens only in the callback after the category refresh, and AllExitPopup first
        // closes the open popups, this one included.
        ShopCategoryDefinition.Refresh(delegate ()
        {
            PopupUIManager.Shared.AllExitPopup();
            AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

            ShopUIManager ui = PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>();
            ui.ChangeTab(Category.SHOP_CAT_GOLD);

            EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.DirectMenu_Gold, EventAnalysisManager.EPARAM_TYPE.DirectMenu);
        });            
    }

    // 보석 충전
	public void OpenShop_Jewel()
    {
        PopupType topActivePopType = PopupUIManager.Shared.GetTopActivePopupType();
        // Other popups are closed unless the top one is one of these types, in which case the shop
        // opens above it.
        if (topActivePopType != PopupType.Win_Battle &&
            topActivePopType != PopupType.Shop &&
            topActivePopType != PopupType.UnitUpgradeConfirmUI &&
            topActivePopType != PopupType.UnitGachaConfirmUI &&
            topActivePopType != PopupType.WeaponGachaGetConfirmUI &&
            topActivePopType != PopupType.ConseqMaxLimitUI)
        {
            PopupUIManager.Shared.AllExitPopup();
        }
        AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

        // In CBT mode no shop opens; an error popup explains that jewel purchases are blocked.
        if (!GlobalSettingData.Shared.IsCBT)
        {
            ShopCategoryDefinition.Refresh(delegate ()
            {
                ShopUIManager ui = PopupUIManager.Shared.CreatePopup(PopupType.Shop, false).GetComponent<ShopUIManager>();
                ui.ChangeTab(Category.SHOP_CAT_JEWEL);

                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.DirectMenu_Jewel, EventAnalysisManager.EPARAM_TYPE.DirectMenu);
            });

        }
        else
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CBT_BLOCK_JEWEL_BUY_TITLE"),
                                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CBT_BLOCK_JEWEL_BUY_DESC"),
                                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                                SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
        }
    }

    // 하트 충전
    public void OpenShop_Heart()
    {
        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.DirectMenu_Meat, EventAnalysisManager.EPARAM_TYPE.DirectMenu);
        var confirmUI   = PopupUIManager.Shared.CreatePopup(PopupType.ShopConfirm, true).GetComponent<ShopConfirmUI>();
        // The price is the global RefillCost, shown with the crystal icon and jewel cost style.
        confirmUI.CostStr = GlobalSettingData.Shared.RefillCost.ToString();
        confirmUI.spriteCostType.SetSprite("ui_icon_crystal_01");
        confirmUI.spriteItem.SetSprite("ui_item_heart_d");
        confirmUI.txtItemName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MEAT_PREFIX"), PlayerInfo.Shared.HeartsMax);

        confirmUI.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_TITLE");
        confirmUI.txtMessage.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY");
        confirmUI.SetCostStyle(GoodsType.JEWEL);
        
        // Every result ends with p.Exit; only OK goes further.
        confirmUI.OnClose += delegate(Popup p, PopupResult result)
        {
            switch(result)
            {
                case PopupResult.OK:
                    // With hearts already full, only a message is shown and no request is made.
                    if (PlayerInfo.Shared.HeartsCount >= PlayerInfo.Shared.HeartsMax)
                    {
                        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_MAX_TITLE"),
                                              TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_MAX_DESC"),
                                              TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                              SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
                    }
                    else if (UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.RefillCost))
                    {
                        // The request is sent only when the local jewel check passes.
                        Hashtable param = NetHelper.PlayerIdParam;

                        // The server reply is routed to HandleResponse.
                        NetCommunicator.Request request = NetCommunicator.NewRequest("refill_heart", param, "RefillHeart", null, HandleResponse);
                        request.Call(true);

                        // Tracking is updated right after the request is sent, without waiting for
                        // the response.
                        PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[3]
                        {
                            PlayerTrackingType.USER_ATTAINMENT,
                            PlayerTrackingType.USER_BUY_TIME,
                            PlayerTrackingType.USE_RESOURCES
                        });
                    }
                    break;
            }
            p.Exit();
        };

        AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
    }

    // Dungeon
    public void BuyDungeonKey()
    {

        // The setting picks which purchase popup to create.
        if (GlobalSettingData.Shared.DungeonKeyPurchase2)
        {
            PopupUIManager.Shared.CreatePopup(PopupType.DungeonKeyPurchase2, true);
        }
        else
        {
            // The older purchase popup is created and deactivated straight away.
            PopupUIManager.Shared.CreatePopup(PopupType.DungeonKeyPurchase, true).SetActive(false);
        }
        AudioManager.Shared.Play("SND_RESOURCES_BUTTON");
    }

    void HandleResponse(NetCommunicator.Response res)
    {
        // A failed response shows nothing here; success shows the completion message, formatted
        // with HeartsMax.
        if (!res.IsSucceed) return;

        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_TITLE"),
            string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_BUY_FIN_DESC"), PlayerInfo.Shared.HeartsMax),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
            SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
    }

    // 무기 제작용 결정
    public void OpenWeaponCrystal()
    {
        // The resource help buttons share this click sound, and each opens its own help popup.
        AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

        PopupUIManager.Shared.CreatePopup(PopupType.WeaponCrystalEarnHelpUI, false);
    }

    // 무기 제작용 강철
    public void OpenWeaponIron()
    {
        AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

        PopupUIManager.Shared.CreatePopup(PopupType.WeaponIronEarnHelpUI, false);
    }

    // 명예 포인트
    public void OpenHonor()
    {
        // Honor is the only help button here that also sends an analytics event.
        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.DirectMenu_Honor, EventAnalysisManager.EPARAM_TYPE.DirectMenu);
        AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

        PopupUIManager.Shared.CreatePopup(PopupType.HonorEarnHelpUI, false);
    }

    // 무기 초기화 망치
    public void OpenWeaponHammer()
    {
        AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

        PopupUIManager.Shared.CreatePopup(PopupType.WeaponResetEarnHelpUI, false);
    }

    // 이동권
    public void OpenMap()
    {
        AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

        PopupUIManager.Shared.CreatePopup(PopupType.MapEarnHelpUI, false);
    }

    // 포인트
	public void OpenPoint()
    {
        AudioManager.Shared.Play("SND_RESOURCES_BUTTON");

        PopupUIManager.Shared.CreatePopup(PopupType.PointEarnHelpUI, false);
    }
}

/*
 * Help popup listing ways to earn points. Each button leads to the jewel shop, the promotion shop
 * or the package offer. When that offer isn't available, it shows an error popup instead.
 */
using UnityEngine;

public class PointEarnHelpUI : Popup 
{
	public override void Init()
	{
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}

	/// <summary>
	/// Closes this popup before opening the shop on the jewel tab.
	/// </summary>
	private void BtnJewel()
	{
		Exit();
		PopupUIManager.Shared.CreatePopup(PopupType.Shop).GetComponent<ShopUIManager>().ChangeTab(Category.SHOP_CAT_JEWEL);
	}

	private void BtnPromotion()
	{
		// Requires both an active promotion at the current UTC time and a player level at or above
		// the promotion's limit.
		if(PromotionShopManager.Shared.CheckIsValidNowByUTCTime(System.DateTime.UtcNow) 
		   && PlayerInfo.Shared.Level >= PromotionShopManager.Shared.UserLevelLimit)
		{
			PlayerInfoBar.Shared.BtnPromotionShop();
		}
		else
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPURCHASE_POINT_PROMOTION_TITLE")
			                             ,TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPURCHASE_POINT_PROMOTION_DESC")
			                             ,TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
			                             ,TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
			                             ,SimpleMessageBoxPopup.Style.CONFIRM);
		}
	}

	private void BtnPackage()
	{
		// The nested conditions show the error only when both the standard and the custom package
		// are missing or expired. If either one is still running, the package button goes ahead.
		if(PackageCashItemHistory.EnabledPackage == null || PackageCashItemHistory.RemainTimeSec <= 0)
			if(PackageCashItemHistory.EnabledCustomPackage == null || PackageCashItemHistory.CustomRemainTimeSec <= 0)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPURCHASE_POINT_PACKAGE_TITLE")
			                             ,TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPURCHASE_POINT_PACKAGE_DESC")
			                             ,TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
			                             ,TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
			                             ,SimpleMessageBoxPopup.Style.CONFIRM);
			return;
		}

		PlayerInfoBar.Shared.BtnPackageItem();
	}
}

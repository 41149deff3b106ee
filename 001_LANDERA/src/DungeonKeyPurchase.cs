/*
 * Popup for buying dungeon keys with jewels, limited to a set number of purchases per reset
 * period. Init picks the price and whether the normal or VIP text and price objects show, then
 * Refresh asks the server for the purchase count and the seconds left until reset. OnResponse
 * stores these. The PurchaseCnt setter lays out the remaining-count label and swaps the confirm
 * button for a lock at the limit. Update counts the reset time down and requests the status again
 * when it runs out. OnBtnConfirm checks the key cap and jewel cost before sending the refill
 * request, and HandleResponse bumps the count, closes the popup and shows a success message.
 */
using System;
using System.Collections;
using UnityEngine;
using WELROFEN;

public class DungeonKeyPurchase : Popup
{
	[SerializeField] private GameObject btnConfirm = null;
	[SerializeField] private GameObject btnLock = null;

	[SerializeField] private tk2dTextMesh txtPurchase = null;
	[SerializeField] private tk2dTextMesh txtDescription = null;
	[SerializeField] private tk2dTextMesh txtRemainCntTxt = null;
	[SerializeField] private tk2dTextMesh txtRemainCntNum = null;
	[SerializeField] private tk2dTextMesh txtLeftTime = null;
	[SerializeField] private tk2dTextMesh txtPriceNumber = null;

	[SerializeField] private GameObject goNormal_Text = null;
	[SerializeField] private GameObject goNormal_Price = null;
	[SerializeField] private GameObject goVIP_Text = null;
	[SerializeField] private GameObject goVIP_Price = null;
	[SerializeField] private tk2dTextMesh txtVIPCount = null;
	[SerializeField] private tk2dTextMesh txtPriceBefore = null;
	[SerializeField] private tk2dTextMesh txtPriceAfter = null;


	/// <summary>
	/// Stays false while a status request is pending, which stops Update from ticking or requesting
	/// again.
	/// </summary>
	private bool initialized = false;
	/// <summary>
	/// Seconds until the purchase count resets, counted down locally by Update.
	/// </summary>
	private float remainTime = 0f;

	/// <summary>
	/// Shows limit minus count as the remaining purchases, then centers the text and number pair
	/// around x = 0. For example, with a text width of 60 and a number width of 20, the number is
	/// placed at 69 and both shift by (60 + 9 + 20) / 2 = 44.5. The confirm button gives way to the
	/// lock once the count reaches the limit.
	/// </summary>
	private int PurchaseCnt
	{
		get { return purchaseCnt; }
		set
		{
			purchaseCnt = value;
			txtRemainCntNum.text = (GlobalSettingData.Shared.DungeonKeyPurchaseLimit - purchaseCnt).ToString();

			float margin = 9f;
			txtRemainCntTxt.transform.SetLocalX(0f);
			txtRemainCntNum.transform.SetLocalX(txtRemainCntTxt.GetEstimatedMeshBoundsForString(txtRemainCntTxt.text).size.x + margin);
			float xOffset = (txtRemainCntTxt.GetEstimatedMeshBoundsForString(txtRemainCntTxt.text).size.x + margin + txtRemainCntNum.GetEstimatedMeshBoundsForString(txtRemainCntNum.text).size.x) * 0.5f;
			txtRemainCntTxt.transform.AddLocalX(-xOffset);
			txtRemainCntNum.transform.AddLocalX(-xOffset);

			if (purchaseCnt >= GlobalSettingData.Shared.DungeonKeyPurchaseLimit)
			{
				btnConfirm.SetActive(false);
				btnLock.SetActive(true);
			}
			else
			{
				btnConfirm.SetActive(true);
				btnLock.SetActive(false);
			}
		}
	}
	int purchaseCnt;

	/// <summary>
	/// Price chosen in Init: the normal cost, or 1 while a VIP discount is still available.
	/// </summary>
	private int _keyCost;

	public override void Init()
	{
		if (GlobalSettingData.Shared.IsVIPOn == true)
		{
			this.goNormal_Text.SetActive(false);
			this.goVIP_Text.SetActive(true);

			int viplevel = 0;
			object tempVIPLevel;
			// The benefit value arrives boxed as a float, so it is unboxed as float before the int
			// cast; unboxing directly to int would throw.
			if (VIPDefinition.IsVIP == true && VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.DUNGEONKEY_DISCOUNT, out tempVIPLevel) == true)
			{
				viplevel = (int)((float)tempVIPLevel);
			}

			if (viplevel <= 0)
			{
				this.goNormal_Price.SetActive(true);
				this.goVIP_Price.SetActive(false);

				this.txtVIPCount.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_DUNGEONKEY_DISCOUNT"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_NONE"));
				this._keyCost = GlobalSettingData.Shared.DungeonKeyPurchaseCost;
				this.txtPriceNumber.text = this._keyCost.ToString();
			}
			else
			{
				this.txtVIPCount.text = string.Format("{0} ({1}/{2})", TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_DUNGEONKEY_DISCOUNT"), PlayerInfo.Shared.vipDungeonDiscount, viplevel);
				// The benefit value acts as a count of discounted buys. For example, a value of 3
				// with 1 used shows "(1/3)" and a price of 1. Once the used count reaches the
				// value, the normal price returns.
				if (PlayerInfo.Shared.vipDungeonDiscount >= viplevel)
				{
					this.goNormal_Price.SetActive(true);
					this.goVIP_Price.SetActive(false);
					this._keyCost = GlobalSettingData.Shared.DungeonKeyPurchaseCost;
					this.txtPriceNumber.text = this._keyCost.ToString();
				}
				else
				{
					this.goNormal_Price.SetActive(false);
					this.goVIP_Price.SetActive(true);
					this._keyCost = 1;
					this.txtPriceBefore.text = GlobalSettingData.Shared.DungeonKeyPurchaseCost.ToString();
					this.txtPriceAfter.text = "1";
				}
			}
		}
		else
		{
			this.goNormal_Text.SetActive(true);
			this.goNormal_Price.SetActive(true);
			this.goVIP_Text.SetActive(false);
			this.goVIP_Price.SetActive(false);
			this._keyCost = GlobalSettingData.Shared.DungeonKeyPurchaseCost;
			this.txtPriceNumber.text = this._keyCost.ToString();
		}

		txtPurchase.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_BUY"), GlobalSettingData.Shared.DungeonKeyPurchaseNumber);
		txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_HELP_DESC"), GlobalSettingData.Shared.DungeonKeyPurchaseLimit);
		Refresh();
	}




	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}
	
	/// <summary>
	/// Clears initialized so Update stops counting until OnResponse handles the answer.
	/// </summary>
	private void Refresh()
	{
		// Request
		initialized = false;

		NetCommunicator.Request communicator = NetCommunicator.NewRequest
		(

			"get_keypurchase_status",
			NetHelper.PlayerIdParam,
			"getkeypurchasestatus",
			null,

			OnResponse
		);
		communicator.Call();
	}

	/// <summary>
	/// Failed responses leave initialized false, so the countdown stops and no new request is made.
	/// Missing keys keep the previous values, but a successful response still marks the popup
	/// initialized.
	/// </summary>
	private void OnResponse(NetCommunicator.Response res)
	{
		if (res.IsSucceed == true)
		{
			System.Collections.Hashtable responseJsonData = res.JsonHash;
			if (responseJsonData.Contains("keypurchase_status"))
			{
				System.Collections.Hashtable keypurchase_status = responseJsonData["keypurchase_status"] as System.Collections.Hashtable;
				if (keypurchase_status.Contains("count"))
				{
					// JSON numbers arrive as floats and are truncated to int.
					PurchaseCnt = (int)((float)keypurchase_status["count"]);
				}
				if (keypurchase_status.Contains("reset_remaintime"))
				{
					remainTime = (int)((float)keypurchase_status["reset_remaintime"]);
				}
			}
			initialized = true;
			SetActive(true);
		}
	}

	public void Update()
	{
		if (initialized == true)
		{
			remainTime -= Time.deltaTime;
			// When the countdown passes 0, it clamps and requests fresh status. Refresh clears
			// initialized, so this fires once per expiry.
			if (remainTime < 0) 
			{
				remainTime = 0;
				Refresh ();
			}
			txtLeftTime.text = toTimeFormat ((int)remainTime);
		}
	}

	/// <summary>
	/// Splits seconds into zero-padded hours, minutes and seconds. For example, 3725 gives 1 h,
	/// remainder 125, 2 min and 5 s, shown as "01:02:05".
	/// </summary>
	private string toTimeFormat(int seconds)
	{
		int h = seconds / 3600;
		int remain = seconds % 3600;
		int m = remain / 60;

		int s = remain = remain % 60;

		string time = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
		return time;
	}

	/// <summary>
	/// Stops with a message when keys are already at the maximum, and stops silently when the local
	/// jewel check fails. Player tracking is updated as soon as the request is sent, without
	/// waiting for the response.
	/// </summary>
	public void OnBtnConfirm()
	{
		if (PlayerInfo.Shared.DungeonKeys >= GlobalSettingData.Shared.DungeonKeyMax)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_MAX_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_MAX_DESC"), 
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), 
				SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);

			return;
		}

		if (UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.DungeonKeyPurchaseCost) == false)
		{
			return;
		}
		
		NetCommunicator.Request communicator = NetCommunicator.NewRequest
		(

			"refill_dungeonkey",
			NetHelper.PlayerIdParam,
			"RefillDungeonKey",
			null,

			(NetCommunicator.Response res) => { HandleResponse(res); }
		);
		communicator.Call();
		
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.USE_RESOURCES);
	}

	/// <summary>
	/// Only successful refills change anything. The count is bumped before Exit closes the popup,
	/// then the success message shows the number of keys bought.
	/// </summary>
	private void HandleResponse(NetCommunicator.Response res)
	{
		if (res.IsSucceed == true)
		{
			PurchaseCnt++;

			// 구매 팝업을 닫고,
			Exit();

			// 성공 팝!
			ServerError.CreateErrorPopup( 
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_BUY_FIN_TITLE"),
				string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_FIN_BUY"), GlobalSettingData.Shared.DungeonKeyPurchaseNumber),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None); 
		}
	}
}

/*
 * Holds the current event and the ids of event-shop items the player has bought, through a lazily
 * created singleton. RefreshInfo empties the history and requests it from the server. Its handler
 * refills the list, notifies the listener and reloads the event-shop textures. BuyItem sends a
 * purchase, a mail fetch and a refresh one after another, without waiting between them. RemainTime
 * and CheckIsValidNowByUTCTime need CurrEventItemInfo to have been set by
 * EventItemInfo.ParseRemote first.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// 이벤트 상점 데이터 매니저
/// </summary>
public class EventItemShopManager {

	#region Singleton
	static EventItemShopManager _shared;
	private EventItemShopManager() { }
	public static EventItemShopManager Shared {
		get {
			if (_shared == null) {
				_shared = new EventItemShopManager();
			}
			return _shared;
		}
	}
	#endregion

	#region Attributes
	public VoidDelegate OnPurchasedItemsHistoryUpdated;
	public static bool OpenedOnce = false;
	#endregion

	#region Data
	public EventItemInfo CurrEventItemInfo;
	List<string> _purchasedItemsHistory = new List<string>();
	public List<string> PurchasedItemsHistory { get { return _purchasedItemsHistory; } }
	#endregion

	public void Clear() {
		_purchasedItemsHistory.Clear();
	}

	/// <summary>
	/// 서버에 구매한 이력 리스트 요청
	/// </summary>
	public void RefreshInfo() {

		// The history is cleared before the request, so a failed or empty response leaves it empty
		// rather than holding old ids.
		Clear();

		Hashtable param = NetHelper.PlayerIdParam;
		NetCommunicator.NewRequest("get_eventshop", param, "get_eventshop", null, HandleResponseRefreshInfo).Call(true);
	}

	void HandleResponseRefreshInfo(NetCommunicator.Response res) {
		if (!res.IsSucceed) {
			return;
		}
		// A failed response or a missing "event_shop" array returns early. The listener is then
		// not notified and textures are not reloaded.
		ArrayList responseArray = res.JsonHash["event_shop"] as ArrayList;
		if (responseArray == null) {
			return;
		}

		for (int i = 0; i < responseArray.Count; i++) {
			// Each element is cast to string, so the list holds item ids in server order.
			_purchasedItemsHistory.Add((string)responseArray[i]);
		}

        if (OnPurchasedItemsHistoryUpdated != null)
        {
            OnPurchasedItemsHistoryUpdated();
        }

		// 해당 정보를 갱신했을때 이미지를 다시 캐싱한다.
		TextureCache.Inst.LoadData(TextureCache.ECACHE_TYPE.EventShop);
	}


	public void BuyItem(string eventItemID) {

		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("itemid", eventItemID);
		// All three requests are started back to back. Nothing here makes the history refresh wait
		// for the purchase result.
		NetCommunicator.NewRequest("buy_eventshop", param, "buy_eventshop", null, (NetCommunicator.Response res) => {
			if (!res.IsSucceed) {
				return;
			}

			Hashtable rewardData = res.JsonHash["buy"] as Hashtable;
			// The success popup is shown only when success_purchase is true. A false value gives
			// no feedback here.
			if ((bool)rewardData["success_purchase"] == true) {
				ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_STARTER_PACK1_BUY_SUCCESS_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_INGAME_EVENT_SHOP_BOUGHT_ITEM_CONFIRM"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"), SimpleMessageBoxPopup.Style.CONFIRM, null, null);
			}
		}).Call(true);


		// get mails
		NetCommunicator.NewRequest("get_playermailall", NetHelper.PlayerIdParam, "get_mails", null, (NetCommunicator.Response res) => {
			if (!res.IsSucceed) {
				return;
			}
		    LocalNewController.Shared.Refresh();
        }).Call(true);


		RefreshInfo();
	}

	public TimeSpan RemainTime {
		get {
			// This is negative once the event has ended, for example an end 10 minutes ago gives
			// -00:10:00.
			return CurrEventItemInfo.EndTime.Subtract(DateTime.UtcNow);
		}
	}

	public bool CheckIsValidNowByUTCTime( DateTime utc ) {
		// Both bounds are exclusive. A time exactly equal to the start or the end returns false.
		if (utc.Subtract(CurrEventItemInfo.StartTime).TotalSeconds > 0) {
			if (utc.Subtract(CurrEventItemInfo.EndTime).TotalSeconds < 0) {
				return true;
			}
		}
		return false;
	}
}

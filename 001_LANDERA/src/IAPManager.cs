/*
 * IAPManager.cs
 * ==================
 * 인앱결제 처리
 */

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IAPManager : MonoBehaviour
{
	#region Constances
	/// <summary>
	/// Both values are "|"-joined. Item and transaction ids are kept at matching positions.
	/// </summary>
	public static readonly string kUNFINISHED_TRANSACTION_SAVE_ID = "Unfinished_Transactions";
	public static readonly string kUNFINISHED_ITEM_SAVE_ID = "Unfinished_Items";
	#endregion
	#region Variables
	protected static IAPManager _shared = null;

	/// <summary>
	/// When no instance exists, ForceAwake builds one on a new GameObject. That object's Awake and
	/// the GetComponent call both store the same component.
	/// </summary>
	public static IAPManager Shared
	{
		get
		{
			if(_shared == null)
			{
				ForceAwake();
			}

			return _shared;
		}
	}

	public static void ForceAwake()
	{
		GameObject obj = new GameObject("IAPManager", typeof(IAPManager));
		_shared = obj.GetComponent<IAPManager>();
	}

	/// <summary>
	/// Static and single-valued, so only one purchase is tracked at a time. BuyItem overwrites it.
	/// </summary>
	private static string itemID = null;
	/// <summary>
	/// Static lists, written to PlayerPrefs on every change. Entries stay here until the server
	/// accepts the purchase.
	/// </summary>
	public static List<string> unfinishedTransactions = new List<string>();
	public static List<string> unfinishedItems = new List<string>();
	private string transactionID;
	public delegate void PurchaseSuccessfullDelegate(NetCommunicator.Response res);
	public PurchaseSuccessfullDelegate OnPurchaseSuccessfull;
	#endregion
	#region Behaviors
	protected void Awake()
	{
		_shared = this;
	}

	protected void OnDestroy()
	{
		if(OnPurchaseSuccessfull != null)
		{
			OnPurchaseSuccessfull = null;
		}
	}

	/// <summary>
	/// Shows the loading popup, remembers the item id, starts the store purchase and then stores
	/// the callback. A second call replaces both the item id and the callback.
	/// </summary>
	public void BuyItem(string product_id, string item_id, PurchaseSuccessfullDelegate on_buy_end_event)
	{
		PopupUIManager.Shared.CreatePopup(PopupType.ShotLoading, false);
		itemID = item_id;

		InAppOllehPluginKit.BuyProduct(product_id);

		OnPurchaseSuccessfull = on_buy_end_event;
	}

	private void purchaseFail(string error)
	{
		// The loading overlay is closed only when it is active.
		if(ShotLoading.Shared != null && ShotLoading.Shared.actived)
		{
			ShotLoading.Shared.Exit();
		}

		itemID = null;
	}

	private void purhcaseSuccessful(string order_id, string tr_id)
	{
		if(ShotLoading.Shared != null && ShotLoading.Shared.actived)
		{
			ShotLoading.Shared.Exit();
		}

		transactionID = tr_id;

		// The item id and the transaction id are appended together so their positions line up.
		unfinishedItems.Add(itemID);
		unfinishedTransactions.Add(transactionID);

		PlayerPrefs.SetString(kUNFINISHED_TRANSACTION_SAVE_ID, unfinishedTransactions.JoinString(0, unfinishedTransactions.Count, "|"));
		// Both strings use unfinishedTransactions.Count as the length. The lists are added to and
		// removed from in pairs, so their counts match.
		PlayerPrefs.SetString(kUNFINISHED_ITEM_SAVE_ID, unfinishedItems.JoinString(0, unfinishedTransactions.Count, "|"));

		// Sends the item id and the store transaction id to the buy endpoint. HandleResponse
		// handles the reply.
		Hashtable post_packet = NetHelper.PlayerIdParam;
		post_packet.Add("itemid", itemID);
		post_packet.Add("tr_id", tr_id);

		NetCommunicator.NewRequest("buy", post_packet, "BuyItem", null, HandleResponse).Call(true);

		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.GET_HERO
			, PlayerTrackingType.GET_WEAPON
			, PlayerTrackingType.USER_ATTAINMENT
			, PlayerTrackingType.USER_BUY_TIME
			, PlayerTrackingType.QUEST
			);
	}

	/// <summary>
	/// On failure the pending entries stay in the lists and in PlayerPrefs. On success they are
	/// removed, the saved strings are rewritten or reset, and the callback runs once and is
	/// cleared.
	/// </summary>
	private void HandleResponse(NetCommunicator.Response res)
	{
		if(res.IsSucceed)
		{
			// itemID is copied before it is nulled so the analytics event still gets the bought
			// id.
			string boughtItemID = itemID;

			unfinishedTransactions.Remove(transactionID);
			unfinishedItems.Remove(itemID);
			transactionID = null;
			itemID = null;

			if(unfinishedTransactions.Count == 0)
			{
				// When nothing is pending, both saved keys are reset instead of rewritten.
				PlayerPrefs.SetString(kUNFINISHED_TRANSACTION_SAVE_ID, null);
				PlayerPrefs.SetString(kUNFINISHED_ITEM_SAVE_ID, null);
			}
			else
			{
				PlayerPrefs.SetString(kUNFINISHED_TRANSACTION_SAVE_ID, unfinishedTransactions.JoinString(0, unfinishedTransactions.Count, "|"));
				PlayerPrefs.SetString(kUNFINISHED_ITEM_SAVE_ID, unfinishedItems.JoinString(0, unfinishedTransactions.Count, "|"));
			}

			if(OnPurchaseSuccessfull != null)
			{
				OnPurchaseSuccessfull(res);
				OnPurchaseSuccessfull = null;
			}

			EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Shop_Buy, EventAnalysisManager.EPARAM_TYPE.Shop, boughtItemID);
		}
	}
	#endregion
}

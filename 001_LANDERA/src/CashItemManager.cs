/*
 * Keeps a static record of in-app purchase items: a type for each platform item ID, filled by
 * AddItem, and a lock end time for each ID, filled from the server's lock state.
 * CheckRemainIAPList is the entry point. It asks the server for completed purchases, refreshes
 * mail and reloads locks, and it does nothing until OnFinishedRemoteDataLoad has set IsInitialized
 * and the player is logged in to the server. HandleBuyIAPNetResponse then walks each purchased ID,
 * applies its effect by type, reports the price to tracking services and shows reward popups. IDs
 * are normalised by replacing every "i" with "a" before lookup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

public static class CashItemManager
{
	/// <summary>
	/// HandleBuyIAPNetResponse uses this to choose what a purchase does. NOTDEFINED, or any type
	/// not matched there, gets no type-specific handling but is still price-tracked.
	/// </summary>
	public enum CashItemType : int
	{
		NOTDEFINED,
		Shop,
		Package,
		CustomPackage,
		Promotion,
		MineSale,
	}

	/// <summary>
	/// False until OnFinishedRemoteDataLoad sets it, and CheckRemainIAPList returns early while it
	/// is false.
	/// </summary>
	private static bool _isInitialized = false;
	public static bool IsInitialized
	{
		get
		{
			return _isInitialized;
		}
		set
		{
			_isInitialized = value;
		}
	}

	/// <summary>
	/// Maps a normalised platform item ID to its type. HandleBuyIAPNetResponse indexes this
	/// directly, so every purchasable ID must be added before its purchase is processed, or the
	/// lookup throws KeyNotFoundException.
	/// </summary>
	private static Dictionary<string, CashItemType> _itemInfos = new Dictionary<string, CashItemType>();
	public static Dictionary<string, CashItemType> ItemInfos { get { return _itemInfos; } }

	/// <summary>
	/// Inserts or overwrites, so calling twice with the same ID keeps the last type.
	/// </summary>
	public static void AddItem(string itemID, CashItemType type)
	{
		if (!_itemInfos.ContainsKey(itemID))
		{
			_itemInfos.Add(itemID, type);
		}
		else
		{
			_itemInfos[itemID] = type;
		}
	}

	/// <summary>
	/// UTC time until which each item stays locked. Entries filled from the server use the
	/// normalised ID as key.
	/// </summary>
	private static Dictionary<string, DateTime> _lockEndTime = new Dictionary<string, DateTime>();

	/// <summary>
	/// Stores the key exactly as given, while IsLocked normalises its argument, so callers must
	/// pass an already normalised ID for it to match.
	/// </summary>
	public static void AddLockEndTime(string itemID, DateTime endTime)
	{
		_lockEndTime[itemID] = endTime;
	}

	public static bool IsLocked(string itemID)
	{
		// Normalises the same way as the server response handler so lookups match stored keys; for
		// example "item1" becomes "atem1".
		itemID = itemID.Replace("i","a");
		// An ID with no entry, or whose end time has passed, counts as unlocked.
		if (_lockEndTime.ContainsKey(itemID) && _lockEndTime[itemID] > DateTime.UtcNow)
		{
			return true;
		}
		return false;
	}

	public static void LockIAPItem(string itemID)
	{
		// Adds item_id to the hashtable from NetHelper.PlayerIdParam and sends it with no response
		// handler, so this call does not update the local lock table.
		Hashtable jsonParam = NetHelper.PlayerIdParam;
		jsonParam.Add("item_id", itemID);

		NetCommunicator.NewRequest("lock_iapitem", jsonParam, "lock_iapitem", null, null)
			.Call(true);
	}

	public static void CheckLockRemainTimeList()
	{
		// Clears before the request, so until the response arrives IsLocked reports every item
		// unlocked; after a failed response the table stays empty.
		_lockEndTime.Clear();
		Hashtable jsonParam = NetHelper.PlayerIdParam;

		NetCommunicator.NewRequest("get_iaplock_state", jsonParam, "get_iaplock_state", null, HandleIAPLockStateNetResponse)
			.Call(true);
	}

	public static void HandleIAPLockStateNetResponse(NetCommunicator.Response res)
	{
		// Each entry must be a hashtable with a string item_id and a lock_remain boxed as float,
		// which the explicit float cast unboxes.
		if (res.IsSucceed && res.JsonHash.Contains("iaplock_state"))
		{
			ArrayList itemIds = res.JsonHash["iaplock_state"] as ArrayList;
			if (itemIds != null)
			{
				// Taken once so all entries share one reference time; a lock_remain of 90 gives an
				// end time 90 seconds after it.
				DateTime now = DateTime.UtcNow;

				for (int i = 0; i < itemIds.Count; i++)
				{
					Hashtable item = itemIds[i] as Hashtable;
					string itemId = (item["item_id"] as string).Replace("i", "a");
					float remainSec = (float)item["lock_remain"];
					_lockEndTime[itemId] = now.AddSeconds(remainSec);
				}
			}
		}
	}

	public static void CheckRemainIAPList()
	{
		if (!LocalDatabase.Shared.IsServerLogged)
		{
			return;
		}
		if (!IsInitialized)
		{
			return;
		}

		Hashtable jsonParam = NetHelper.PlayerIdParam;

		NetCommunicator.NewRequest("buy_iap", jsonParam, "BuyIAP", null, HandleBuyIAPNetResponse)
			.Call(true);
		
		Googlepriceinfo.setMonthlyItem();

		// 전체메일((Mail)) 리프레시
		NetCommunicator.NewRequest("get_playermailall", jsonParam, "get_mails", null, (res) =>
		{
			if (res.IsSucceed)
			{
				LocalNewController.Shared.Refresh();
			}
		})
			.Call(true);

		// Every call also reloads lock times, clearing them first.
		CheckLockRemainTimeList();
	}

	private static void HandleBuyIAPNetResponse(NetCommunicator.Response res)
	{
		// 구매 성공
		if (res.IsSucceed)
		{
			// Outside the lobby the ContinueUI purchase flag is reset on any successful response,
			// even one without a buy section.
			if (GlobalSceneManager.Shared.CurrentSceneType != SceneType.LOBBY)
			{
				ContinueUI.inpurchase = false;
			}

			Hashtable jsonHash = res.JsonHash;

			if (jsonHash.ContainsKey("buy"))
			{
				Hashtable buy = jsonHash["buy"] as Hashtable;

				// Starts empty, so a buy section without itemids loops zero times and the popups
				// below find no flags or jewels set.
				Hashtable newItemIDs = new Hashtable();

				if (buy.Contains("itemids"))
				{
					newItemIDs = buy["itemids"] as Hashtable;
				}

				int rewardJewel = 0;
				bool bJewel = false;
				bool bPackage = false;
				Dictionary<string, string> attrib = new Dictionary<string, string>();
				attrib.Add("level", PlayerInfo.Shared.Level.ToString());

				foreach (DictionaryEntry pair in newItemIDs)
				{
					// Keys are normalised like lock IDs before the type lookup and the goods
					// search.
					string platformID = (pair.Key as string).Replace("i", "a");
					CashItemType cashitemType = ItemInfos[platformID];
					if (cashitemType == CashItemType.Shop)
					{
						// Finds the jewel goods entry whose platform ID matches. If none matches,
						// continue skips the rest of this item, including its price tracking.
						ShopCategoryGoods[] goods = ShopCategoryDefinition.GetGoods(Category.SHOP_CAT_JEWEL);

						ShopCategoryGoods g = null;
						foreach (ShopCategoryGoods item in goods)
						{
							if (item.Platform_item_id == platformID)
							{
								g = item;
								break;
							}
						}
						if (g == null)
						{
							continue;
						}
						// Only one-time goods are dropped from purchaseAbleJewelList and set
						// bJewel, so the jewel shop list is refreshed only after such a purchase.
						if (g.eRibbonType == RibbonType.PURCHACE_ONCE)
						{
							ShopCategoryDefinition.purchaseAbleJewelList.Remove(g.Keyname);
							bJewel = true;
						}
						rewardJewel += g.RewardAmount;
						// The bonus is rounded up: RewardAmount 30 with BonusJewelPercent 0.25
						// adds ceil(7.5) = 8, for 38 jewels.
						if (g.BonusJewelPercent > 0f)
						{
							rewardJewel += Mathf.CeilToInt(g.RewardAmount * g.BonusJewelPercent);
						}
						EventAnalysisManager.Inst.checkCgpReward("iap_category", 1);
					}
					else if (cashitemType == CashItemType.Package)
					{
						bPackage = true;
						EventAnalysisManager.Inst.checkCgpReward("iap_category", 3);
					}
					else if (cashitemType == CashItemType.CustomPackage)
					{
						// Custom packages take the same package path as Package but send no
						// checkCgpReward event.
						bPackage = true;
					}
					else if (cashitemType == CashItemType.Promotion)
					{
						PromotionShopManager.Shared.CurrentPurchaseCnt++;
						EventAnalysisManager.Inst.checkCgpReward("iap_category", 2);
					}
					else if (cashitemType == CashItemType.MineSale)
					{
						// 마인 구매에 의한 보상(쥬얼 등)의 처리
						if (jsonHash.ContainsKey("reward"))
						{
							// Jewels come from the response's top-level reward table; the boxed
							// float is unboxed then truncated, so 12.9 would count as 12.
							System.Collections.Hashtable reward = jsonHash["reward"] as System.Collections.Hashtable;
							if (reward.Contains("ITEM_JEWEL"))
							{
								rewardJewel += (int)(float)(reward["ITEM_JEWEL"]);
							}
						}

						MineSaleEventData.EnabledEvent = null;
					}

					GoogleProductInfo pirce = Googlepriceinfo.GetProductInfoByItemid(platformID);
					long test;
					// The price is stored in millionths, so "1990000" gives 1.99. An unparsable
					// string leaves test at 0 and reports a price of 0.
					long.TryParse(pirce.mPriceAmountMicro, out test);
					float trckingPrice = test * 0.000001f;

					// The same price and currency code go to each tracking call below; the call
					// inside the next condition is skipped when PELNOLIOCustom.IsChinaOpenMarket()
					// returns true.
					ToastAnalyticsManager.Shared.tracePurchase(platformID, trckingPrice, trckingPrice, pirce.mCurrencyCode, PlayerInfo.Shared.Level);
					AdXTracking.SendAdXEvent("ADX_EVENT_ID_PLACEHOLDER", "ADX_CLIENT_ID_PLACEHOLDER", "Sale", trckingPrice.ToString(), pirce.mCurrencyCode);
					if (!PELNOLIOCustom.IsChinaOpenMarket())
					{
						WELROFEN.LCFacebook.Appevent_Purchase(trckingPrice, pirce.mCurrencyCode);
					}

					MATSDK.MATBinding.MeasureEvent(new MATSDK.MATEvent("purchase")
					{
						revenue = trckingPrice,
						currencyCode = pirce.mCurrencyCode
					});
				}

				if (bJewel)
				{
					if (ShopUIManager.Shared != null)
					{
						ShopUIManager.Shared.RefreshItemList(Category.SHOP_CAT_JEWEL);
					}
				}

				if (bPackage)
				{
					PackageCashItemHistory.RefreshPackageInfo();
					PackageCashItemHistory.OpenedOnce = false;
					
					// With instant_rewards, each reward hashtable gets its own view. ITEM_JEWEL
					// and ITEM_MAP_PIECE carry a float count shown as an int, ITEM_ADDSTATITEM
					// carries a definition key whose Name is shown, and any other key is ignored.
					if (jsonHash.ContainsKey("instant_rewards"))
					{
						ArrayList instant_rewards = jsonHash["instant_rewards"] as ArrayList;

						MultiRewardPopup rewardPopup = PopupUIManager.Shared.CreatePopup(PopupType.MultiReward, false).GetComponent<MultiRewardPopup>()
							.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRUIT_PACK_MAIL_CONTENT"));
						rewardPopup.ClearView();

						foreach (Hashtable reward in instant_rewards)
						{
							MultiRewardView rewardView = MultiRewardView.New();
							foreach (string key in reward.Keys)
							{
								switch (key)
								{
									case "ITEM_JEWEL":
									rewardPopup
										.AddView(rewardView
													.SetIcon("ui_icon_crystal_01")
													.SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_CRYSTAL_PREFIX"), (int)(float)reward[key]), FontLinker.Get().Font2113)
													.SetDesc(string.Empty, FontLinker.Get().Font2102));
										break;
									case "ITEM_MAP_PIECE":
									rewardPopup
										.AddView(rewardView
													.SetIcon("ui_icon_map_01")
													.SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_MAP_PIECE_PREFIX"), (int)(float)reward[key]), FontLinker.Get().Font2112)
													.SetDesc(string.Empty, FontLinker.Get().Font2102));
										break;
									case "ITEM_ADDSTATITEM":
									AddStatItemDefinition addStatItem = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>((string)reward[key]);
									rewardPopup
										.AddView(rewardView
													.SetIcon("ui_icon_fruit_01")
													.SetItemName(TextLocaleDefinition.GetCurrentLocaleText(addStatItem.Name), FontLinker.Get().Font2112)
													.SetDesc(string.Empty, FontLinker.Get().Font2102));
										break;
								}
							}
						}
					}
					else
					{
						// Without instant_rewards a confirm box is shown instead; its callback
						// reactivates the mail UI if one exists.
						ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_STARTER_PACK1_BUY_SUCCESS_TITLE"),
													 TextLocaleDefinition.GetCurrentLocaleText("TEXT_STARTER_PACK1_BUY_SUCCESS_DESC"),
													 TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
													 TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
													 SimpleMessageBoxPopup.Style.CONFIRM,
													 () =>
													 {
														 if (MailUIManager.Instance != null)
														 {
															// Mail ui reactive
															MailUIManager.Instance.OnReactive();
														 }
													 });
					}
				}
				
				// Jewels from Shop and MineSale items are summed into one popup, which is shown
				// only in the lobby.
				if (rewardJewel > 0 && GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
				{
					MultiRewardPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.MultiReward, true).GetComponent<MultiRewardPopup>();
					popup.ClearView();
					popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"));
					
					MultiRewardView rewardView = MultiRewardView.New();
					popup.AddView(rewardView
								  .SetIcon("ui_icon_crystal_01")
								  .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_CRYSTAL_PREFIX"), rewardJewel), FontLinker.Get().Font2113)
								  .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
				}
			}
		}
	}

	public static void OnFinishedRemoteDataLoad()
	{
		// Unblocks CheckRemainIAPList, which returns early until this has run.
		IsInitialized = true;
	}
}

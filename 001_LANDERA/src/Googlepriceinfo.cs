/*
 * Caches store product prices and the state of two period items for the shop. GetProductInfos
 * builds the wanted id list from CashItemManager's keys and, while fewer products are cached than
 * ids, asks the payment plugin for them. The callback classes append new entries to productlist
 * and re-request up to three times while ids are still missing. setMonthlyItem asks the server for
 * period-item times; its handler fills one field set for PERIOD_ITEM and one for
 * PERIOD_ITEM_POINT, then derives the time to the next delivery. Changing either monthly flag
 * refreshes the shop's jewel list when the shop UI exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class Googlepriceinfo
{
    /// <summary>
    /// The retry budget is counted inside each callback object. Every GetProductInfos call creates
    /// a new callback, which starts again with three retries.
    /// </summary>
    const int _kRETRY_CNT_GETTING_PRICE = 3;

	/// <summary>
	/// Filled only by the callbacks. Entries are added but never removed here, and each mProductId
	/// is stored once.
	/// </summary>
	static List<GoogleProductInfo> productlist = new List<GoogleProductInfo>();
	/// <summary>
	/// Read by iGetProductInfoByItemid. Nothing in this class adds to it.
	/// </summary>
	static List<StoreProductInfo> iproductlist= new List<StoreProductInfo>();
    /// <summary>
    /// The ids of wanted products. It grows from CashItemManager keys without duplicates and never
    /// shrinks.
    /// </summary>
    static List<string> idlist = new List<string>();
    /// <summary>
    /// The first five fields describe PERIOD_ITEM and the next five describe PERIOD_ITEM_POINT. All
    /// of them are set in HandleGetMonthlyResponse.
    /// </summary>
    static bool ismonthly=false;
    static int timeleft=0;
    static int deliverytimes =0;
    static int deliveryperiod =0;
    static float timefornext=0;

    static bool ismonthlyPoint = false;
    static int timeleftPoint = 0;
    static int deliverytimesPoint = 0;
    static int deliveryperiodPoint = 0;
    static float timefornextPoint = 0;

    public static List<GoogleProductInfo> ProductList
    {
        get { return productlist; }
    }

    public static List<StoreProductInfo> iProductList
    {
        get { return iproductlist; }
    }
    
    public static bool Ismonthly
    {
        get { return ismonthly; }
        set
        {
            // The refresh runs only on a real change, so repeated responses with the same state do
            // not rebuild the list.
            if( ismonthly != value )
            {
                ismonthly= value;
                
                if( ShopUIManager.Shared != null )
                    ShopUIManager.Shared.RefreshItemList(Category.SHOP_CAT_JEWEL);
            }
        }
    }

    public static int Timeleft
    {
        get { return timeleft; }
    }

    public static int DeliveryTimes
    {
        get { return deliverytimes; }
    }

    public static int DeliveryPeriod
    {
        get { return deliveryperiod; }
    }

    // 주어진 deliveryperiod 에 따라 timeleft 값을 의미 있는 값으로 정리함.
    // A. deliveryperiod 가 24시간 주기인 경우.
    //      timeleft 가 n시간 160분 98초이면
    //      timeleft = {n시간 40분 38초}를 의미한다.
    // B. deliveryperiod 가 주기와 상관 없는 정수값인 경우,
    //      timeleft 는 단순히 남은 시간 정수값이다.
    public static float TimeForNext
    {
        get { return timefornext; }
        set { timefornext = value; }
    }

    public static bool IsmonthlyPoint
    {
        get { return ismonthlyPoint; }
        set
        {
            if (ismonthlyPoint != value)
            {
                ismonthlyPoint = value;

                if (ShopUIManager.Shared != null)
                    ShopUIManager.Shared.RefreshItemList(Category.SHOP_CAT_JEWEL);
            }
        }
    }

    public static int TimeleftPoint
    {
        get { return timeleftPoint; }
    }

    public static int DeliveryTimesPoint
    {
        get { return deliverytimesPoint; }
    }

    public static int DeliveryPeriodPoint
    {
        get { return deliveryperiodPoint; }
    }

    // 주어진 deliveryperiod 에 따라 timeleft 값을 의미 있는 값으로 정리함.
    // A. deliveryperiod 가 24시간 주기인 경우.
    //      timeleft 가 n시간 160분 98초이면
    //      timeleft = {n시간 40분 38초}를 의미한다.
    // B. deliveryperiod 가 주기와 상관 없는 정수값인 경우,
    //      timeleft 는 단순히 남은 시간 정수값이다.
    public static float TimeForNextPoint
    {
        get { return timefornextPoint; }
        set { timefornextPoint = value; }
    }

    /// <summary>
    /// A request is made only while the cache is smaller than the id list. The Google branch passes
    /// the full id list. The China branch requests all products with no id list.
    /// </summary>
    public static void GetProductInfos()
    {
        SetItemIDList();

        if (productlist.Count < idlist.Count)
        {
            if (!PELNOLIOCustom.IsChinaOpenMarket())
                HSPPayment.LoadGoogleIabProductInfos(idlist, new CallbackGoogleProductInfo());
            else
                HSPPayment.LoadProductInfos(new CallbackChinaProductInfo());
        }
    }

    public class CallbackChinaProductInfo : HSPPayment.HSPProductInfosCB
    {
        private int _retryCount;

        public void onProductInfos(List<HSPPaymentProductInfo> productInfos, HSPResult result)
        {
            if (Config.ShouldLogNet) Debug.LogError("kCallbackChinaProductInfo.onProductInfos()\nproductInfos count : " + productInfos.Count);

            foreach (HSPPaymentProductInfo info in productInfos)
            {
                if (Config.ShouldLogNet)
                {
                    Debug.LogError("mProductId : " + info.GetProductID());
                    Debug.LogError("mPrice : " + info.GetPrice());
                    // The micro amount is the price times 1,000,000. For example, a price of 3
                    // gives 3000000.
                    Debug.LogError("mPriceAmountMicro : " + info.GetPrice() * 1000000);
                    Debug.LogError("mCurrencyCode : " + info.GetCurrency());
                }

                // Ids that are already cached are skipped, so retries and repeated calls never add
                // duplicates.
                if (GetProductInfoByItemid(info.GetProductID()) == null)
                {
                    // Converts each entry to GoogleProductInfo so both store paths share
                    // productlist and its lookup. mType is always "inapp".
                    GoogleProductInfo add = new GoogleProductInfo()
                    {
                        mCurrencyCode = info.GetCurrency(),
                        mDescription = info.GetProductDescription(),
                        mPrice = info.GetPrice().ToString(),
                        mPriceAmountMicro = (info.GetPrice() * 1000000).ToString(),
                        mProductId = info.GetProductID(),
                        mTitle = info.GetProductName(),
                        mType = "inapp"
                    };
                    productlist.Add(add);
                }
            }

            // 어느 하나라도 못 불러오면 무조건 재시도 하도록 개선.
            if (productlist.Count < idlist.Count)
            {
                List<string> missings = new List<string>();

                for (int i = 0; i < idlist.Count; i++)
                {
                    if (GetProductInfoByItemid(idlist[i]) == null)
                    {
                        if (Config.ShouldLogNet) Debug.LogError(idlist[i]);
                        missings.Add(idlist[i]);
                    }
                }

                // Allows at most three re-requests and reuses this callback, so _retryCount keeps
                // growing across them. At counts 0, 1 and 2 it retries; at 3 it stops, and any
                // product still missing stays absent.
                if (_retryCount < _kRETRY_CNT_GETTING_PRICE)
                {
                    if (Config.ShouldLogNet) Debug.LogError("Missing!! Retrying!!");

                    _retryCount++;
                    HSPPayment.LoadProductInfos(this);
                }
            }
        }
    }

    public class CallbackGoogleProductInfo : HSPPayment.HSPGoogleProductInfoCB
    {
        private int _retryCount;

        /// <summary>
        /// Merges the same way as the China callback, but the retry below asks only for the missing
        /// ids.
        /// </summary>
        public void onProductInfos(List<GoogleProductInfo> googleProductInfoList)
        {
            if (Config.ShouldLogNet) Debug.LogError("CallbackGoogleProductInfo.onProductInfos()\ngoogleProductInfoList count : " + googleProductInfoList.Count);

            foreach (GoogleProductInfo product_info in googleProductInfoList)
            {
                if (GetProductInfoByItemid(product_info.mProductId) == null)
                    productlist.Add(product_info);
            }

            // 어느 하나라도 못 불러오면 무조건 재시도 하도록 개선.
            if (productlist.Count < idlist.Count)
            {
                List<string> missings = new List<string>();

                for (int i = 0; i < idlist.Count; i++)
                {
                    if (GetProductInfoByItemid(idlist[i]) == null)
                    {
                        if( Config.ShouldLogNet ) Debug.LogError(idlist[i]);
                        missings.Add(idlist[i]);
                    }
                }

                if (_retryCount < _kRETRY_CNT_GETTING_PRICE)
                {
                    if (Config.ShouldLogNet) Debug.LogError("Missing!! Retrying!!");

                    _retryCount++;
                    HSPPayment.LoadGoogleIabProductInfos(missings, this);
                }
            }
        }
    }

    /// <summary>
    /// Adds each CashItemManager key not already present. It can be called repeatedly without
    /// creating duplicates.
    /// </summary>
    public static void SetItemIDList()
    {
        foreach (string key in CashItemManager.ItemInfos.Keys)
        {
            if (!idlist.Contains(key))
            {
                idlist.Add(key);
            }
        }

        if (Config.ShouldLogNet) Debug.Log("Total GooglePriceinfo.idlist Count : " + idlist.Count);
    }

    /// <summary>
    /// Sends the player id parameters to get_perioditem_remaintime. The reply is handled
    /// asynchronously by HandleGetMonthlyResponse.
    /// </summary>
    public static void setMonthlyItem()
    {
        Hashtable monthly_condition = NetHelper.PlayerIdParam;

        NetCommunicator.NewRequest("get_perioditem_remaintime", monthly_condition,"GetMonthly", null, HandleGetMonthlyResponse).Call(true);
    }

    /// <summary>
    /// A failed response changes nothing. An empty list clears both flags. In a non-empty list, a
    /// flag is set only by an entry of its tag that has remain_seconds, so a tag missing from the
    /// list keeps its previous flag.
    /// </summary>
    private static void HandleGetMonthlyResponse(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            Hashtable temp = res.JsonHash;
            if (temp.ContainsKey("perioditem_remaintime"))
            {
                ArrayList items = res.JsonHash["perioditem_remaintime"] as ArrayList;

                // if the list is empty, FALSE
                if(items.Count == 0)
                {
                    Ismonthly = false;
                    IsmonthlyPoint = false;
                }

                foreach (Hashtable item in items)
                {
		            string tagribon = (string)item["tagribon"];

					if(tagribon == "PERIOD_ITEM") //월드 패스 HP 포션 : PERIOD_ITEM, 호박 패스 : PERIOD_ITEM_POINT
                    {
						if (item.ContainsKey("remain_seconds"))
                    	{
                    	    // The value is unboxed as float, the type this cast expects from the
                    	    // parser, and then truncated. For example, 3600.0 becomes 3600.
                    	    timeleft = (int)(float)item["remain_seconds"];
                    	    Ismonthly = true;
						}

						if (item.ContainsKey("delivery_times"))
						{
                    	    deliverytimes = (int)(float)item["delivery_times"];
						}

						if (item.ContainsKey("once_seconds"))
						{
                    	    deliveryperiod = (int)(float)item["once_seconds"];
						}
	                }
		            else if (tagribon == "PERIOD_ITEM_POINT")
		            {
						if (item.ContainsKey("remain_seconds"))
                    	{
		                    timeleftPoint = (int)(float)item["remain_seconds"];
                    	    IsmonthlyPoint = true;
	                    }

						if (item.ContainsKey("delivery_times"))
						{
		                    deliverytimesPoint = (int)(float)item["delivery_times"];
						}

						if (item.ContainsKey("once_seconds")) 
						{
                    	    deliveryperiodPoint = (int)(float)item["once_seconds"];
						}
                    }
                }
            }

            // 주어진 deliveryperiod 에 따라 timeleft 값을 의미 있는 값으로 정리함.
            // A. deliveryperiod 가 24시간 주기인 경우.
            //      timeleft 가 n시간 160분 98초이면
            //      timeleft = {n시간 40분 38초}를 의미한다.
            // B. deliveryperiod 가 주기와 상관 없는 정수값인 경우,
            //      timeleft 는 단순히 남은 시간 정수값이다.
            if (deliveryperiod != 0)
		        timefornext = timeleft % deliveryperiod;
            // Each remainder is computed only when its period is nonzero; otherwise the previous
            // value is kept. For example, timeleft 90000 with period 86400 gives 3600.
            if (deliveryperiodPoint != 0)
                timefornextPoint = timeleftPoint % deliveryperiodPoint;
        }

    }

    /// <summary>
    /// Linear scan that returns the first product with an equal mProductId, or null. The callbacks
    /// use it to skip duplicates.
    /// </summary>
    public static GoogleProductInfo GetProductInfoByItemid(string Itemid)
    {
        foreach (GoogleProductInfo product in productlist)
        {
            if (product.mProductId == Itemid)
            {
                return product;
            }
        }
        return null;
    }


    public static StoreProductInfo iGetProductInfoByItemid(string Itemid)
    {
        foreach (StoreProductInfo product in iproductlist)
        {
			// Replaces every "a" in the id with "i", not only a prefix, so "pack_a1" becomes
			// "pick_i1". An empty list returns null with no replacement.
			Itemid = Itemid.Replace("a","i");
            if (product.mProductIdentifier == Itemid)
            {
                return product;
            }
        }
        return null;
    }
}

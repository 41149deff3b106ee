// Stand-in for the sign-in platform's (HSP) payment and item delivery. No store is reachable here:
// product lists come back empty (a test may list products in HSPPayment.TestProducts) and every
// purchase answers unpaid. Only a test may make a purchase
// answer paid, by setting HSPPayment.TestPurchasePaid itself; a paid product is then handed over once
// by the next item delivery.
using System.Collections.Generic;

public static class HSPPayment
{
	public interface HSPPurchaseCB
	{
		void OnPurchase(NE.Hsp.HSPResult result);
	}

	public interface HSPProductInfosCB
	{
		void onProductInfos(List<HSPPaymentProductInfo> productInfos, HSPResult result);
	}

	public interface HSPGoogleProductInfoCB
	{
		void onProductInfos(List<GoogleProductInfo> productInfos);
	}

	public interface HSPStoreProductInfoCB
	{
	}

	public const int kNOT_PAID = -2;

	/// <summary>Set by a test only: purchases answer paid while it is true. Nothing else sets it.</summary>
	public static bool TestPurchasePaid;

	public static void Purchase(string productId, HSPPurchaseCB callback)
	{
		Purchase(productId, null, callback);
	}

	public static void Purchase(string productId, string purchaseData, HSPPurchaseCB callback)
	{
		SdkCalls.Record("HSPPayment.Purchase(" + productId + ")");
		bool paid = TestPurchasePaid;
		if (paid)
		{
			HSPItemDelivery.AddPaid(productId);
		}
		SdkCalls.Answer(delegate()
		{
			callback.OnPurchase(paid ? new NE.Hsp.HSPResult(HSPResult.kSUCCESS, "paid") : new NE.Hsp.HSPResult(kNOT_PAID, "not paid"));
		});
	}

	/// <summary>Set by a test only: the store's products (none otherwise). Listing a product buys nothing.</summary>
	public static readonly List<GoogleProductInfo> TestProducts = new List<GoogleProductInfo>();

	public static void LoadGoogleIabProductInfos(List<string> productIds, HSPGoogleProductInfoCB callback)
	{
		SdkCalls.Record("HSPPayment.LoadGoogleIabProductInfos(" + string.Join(",", productIds) + ")");
		List<GoogleProductInfo> found = TestProducts.FindAll(p => productIds.Contains(p.mProductId));
		SdkCalls.Answer(delegate() { callback.onProductInfos(found); });
	}

	public static void LoadProductInfos(HSPProductInfosCB callback)
	{
		SdkCalls.Record("HSPPayment.LoadProductInfos()");
		SdkCalls.Answer(delegate() { callback.onProductInfos(new List<HSPPaymentProductInfo>(), HSPResult.NotAvailable("the store")); });
	}
}

/// <summary>A product of the store's list (the stand-in store's list is empty).</summary>
public class HSPPaymentProductInfo
{
	public string ProductId;
	public string ProductName;
	public string ProductDescription;
	public double Price;
	public string Currency;
	public List<HSPPaymentItemInfo> ItemInfoList = new List<HSPPaymentItemInfo>();

	public string GetProductID()
	{
		return ProductId;
	}

	public string GetProductName()
	{
		return ProductName;
	}

	public string GetProductDescription()
	{
		return ProductDescription;
	}

	public double GetPrice()
	{
		return Price;
	}

	public string GetCurrency()
	{
		return Currency;
	}

	public List<HSPPaymentItemInfo> GetItemInfoList()
	{
		return ItemInfoList;
	}

	public void Dispose()
	{
	}
}

public class HSPPaymentItemInfo
{
}

public static class HSPItemDelivery
{
	public interface HSPRequestItemDeliveryCB
	{
		void OnRequestItemDelivery(HSPResult result, long transactionId, List<HSPItemInfo> itemInfoList, string receipt);
	}

	public class HSPItemInfo
	{
		readonly string _itemId;
		readonly long _itemSeq;

		public HSPItemInfo(string itemId, long itemSeq)
		{
			_itemId = itemId;
			_itemSeq = itemSeq;
		}

		public string GetItemId()
		{
			return _itemId;
		}

		public string GetStoreId()
		{
			return string.Empty;
		}

		public long GetItemSequence()
		{
			return _itemSeq;
		}
	}

	static readonly List<HSPItemInfo> _paid = new List<HSPItemInfo>();
	static long _lastSeq;
	static long _lastTransaction;

	internal static void AddPaid(string productId)
	{
		_paid.Add(new HSPItemInfo(productId, ++_lastSeq));
	}

	/// <summary>Hands over the paid products not yet handed over (none unless a test made a purchase paid).</summary>
	public static void RequestItemDelivery(HSPRequestItemDeliveryCB callback)
	{
		SdkCalls.Record("HSPItemDelivery.RequestItemDelivery()");
		SdkCalls.Answer(delegate()
		{
			List<HSPItemInfo> items = new List<HSPItemInfo>(_paid);
			_paid.Clear();
			callback.OnRequestItemDelivery(HSPResult.Success(), ++_lastTransaction, items, string.Empty);
		});
	}

	public static void FinishItemDelivery(long transactionId, List<long> itemSeqList)
	{
		SdkCalls.Record("HSPItemDelivery.FinishItemDelivery(" + transactionId + ")");
	}
}

// Stand-in for the store's product records (Google Play and App Store) that the payment API hands
// back: plain fields. The stand-in store hands back only the products a test lists (HSPPayment.TestProducts).
public class GoogleProductInfo
{
	public string mProductId;
	public string mType;
	public string mPrice;
	public string mPriceAmountMicro;
	public string mCurrencyCode;
	public string mTitle;
	public string mDescription;
}

public class StoreProductInfo
{
	public string mProductIdentifier;
	public string mPrice;
	public string mCurrencyIsoCode;
}

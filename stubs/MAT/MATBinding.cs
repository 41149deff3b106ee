// Stand-in for the MAT (Mobile App Tracking) SDK's binding and event, beside the game's own
// MATSDK/MATItemIOS.cs: every call is recorded, nothing is sent.
namespace MATSDK
{
	public class MATEvent
	{
		public readonly string name;
		public double revenue;
		public string currencyCode;

		public MATEvent(string name)
		{
			this.name = name;
		}
	}

	public static class MATBinding
	{
		public static string AdvertiserId;
		public static string ConversionKey;
		public static bool ExistingUser;
		public static string UserId;

		public static void Init(string advertiserId, string conversionKey)
		{
			SdkCalls.Record("MATBinding.Init(" + advertiserId + ")");
			AdvertiserId = advertiserId;
			ConversionKey = conversionKey;
		}

		public static void SetExistingUser(bool existing)
		{
			ExistingUser = existing;
		}

		public static void SetUserId(string userId)
		{
			UserId = userId;
		}

		public static void MeasureSession()
		{
			SdkCalls.Record("MATBinding.MeasureSession()");
		}

		public static void MeasureEvent(string eventName)
		{
			SdkCalls.Record("MATBinding.MeasureEvent(" + eventName + ")");
		}

		public static void MeasureEvent(MATEvent matEvent)
		{
			SdkCalls.Record("MATBinding.MeasureEvent(" + matEvent.name + ", " + matEvent.revenue + " " + matEvent.currencyCode + ")");
		}
	}
}

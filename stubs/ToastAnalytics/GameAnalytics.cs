// Stand-in for the Toast Analytics SDK (Toast.Analytics.GameAnalytics and its Unity plugin
// controller), beside the game's own Toast/Analytics files: initialisation succeeds, every trace is
// recorded and nothing is sent; there are no campaigns or promotions here.
using System.Collections.Generic;

namespace Toast.Analytics
{
	public class CampaignInfo
	{
		public string MissionKey;
	}

	public static class GameAnalytics
	{
		public static bool DebugMode;
		public static string AppId;
		public static string CompanyId;
		public static string AppVersion;
		public static string UserId;

		public static void setDebugMode(bool debug)
		{
			DebugMode = debug;
		}

		/// <summary>Answers 0, the SDK's success.</summary>
		public static int initializeSdk(string appId, string companyId, string appVersion, bool useLoggingUserId)
		{
			SdkCalls.Record("GameAnalytics.initializeSdk(" + appId + ", " + companyId + ", " + appVersion + ")");
			AppId = appId;
			CompanyId = companyId;
			AppVersion = appVersion;
			return 0;
		}

		public static void setUserId(string userId, bool useCampaignOrPromotion)
		{
			UserId = userId;
		}

		public static void traceActivation()
		{
			SdkCalls.Record("GameAnalytics.traceActivation()");
		}

		public static void traceDeactivation()
		{
			SdkCalls.Record("GameAnalytics.traceDeactivation()");
		}

		public static void traceEvent(string eventType, string eventCode, string param1, string param2, int value, int level)
		{
			SdkCalls.Record("GameAnalytics.traceEvent(" + eventType + ", " + eventCode + ", " + param1 + ", " + param2 + ", " + value + ", " + level + ")");
		}

		public static void tracePurchase(string itemCode, float payment, float unitCost, string currency, int level)
		{
			SdkCalls.Record("GameAnalytics.tracePurchase(" + itemCode + ", " + payment + ", " + unitCost + ", " + currency + ", " + level + ")");
		}

		public static void traceLevelUp(int level)
		{
			SdkCalls.Record("GameAnalytics.traceLevelUp(" + level + ")");
		}

		public static void traceFriendCount(int count)
		{
			SdkCalls.Record("GameAnalytics.traceFriendCount(" + count + ")");
		}

		public static void traceStartSpeed(string key)
		{
			SdkCalls.Record("GameAnalytics.traceStartSpeed(" + key + ")");
		}

		public static void traceEndSpeed(string key)
		{
			SdkCalls.Record("GameAnalytics.traceEndSpeed(" + key + ")");
		}

		public static Dictionary<string, CampaignInfo> getCampaignInfos()
		{
			return new Dictionary<string, CampaignInfo>();
		}

		public static void showCampaign(string adspaceName)
		{
			SdkCalls.Record("GameAnalytics.showCampaign(" + adspaceName + ")");
		}

		public static bool isPromotionAvailable()
		{
			return false;
		}

		public static void launchPromotionPage()
		{
			SdkCalls.Record("GameAnalytics.launchPromotionPage()");
		}

		public static string getPromotionButtonImagePath()
		{
			return string.Empty;
		}
	}

	public static class GameAnalyticsUnityPluginController
	{
		/// <summary>The game's CampaignListener; kept, never called (no campaigns here).</summary>
		public static object CampaignListener;

		public static void setCampaignListener(object listener)
		{
			CampaignListener = listener;
		}
	}
}

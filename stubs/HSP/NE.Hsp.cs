// Stand-in for the sign-in platform's (HSP) settings in namespace NE.Hsp, beside the game's own
// NE/Hsp/Common.cs: the game's number, id and version, the market code, and the China open markets.
namespace NE.Hsp
{
	public static class HSPUnityPlugin
	{
		public static int GameNo;
		public static string GameId = string.Empty;
		public static string GameVersion = string.Empty;
	}

	public static class HSPConfiguration
	{
		/// <summary>The store the build is for; empty is the plain store (no China market code).</summary>
		public static string MarketCode = string.Empty;
	}

	public enum LHSPChinaOpenMarkets
	{
		NONE,
		ALL,
		JRDIAPP,
		HSP_KAKAO,
		HSP_CAFEBAZAAR,
		HSP_WPOP,
		HSP_GRASSHOPPER,
		HSP_HEYZAP,
		SAMSUNG_APPS,
		KONGKAN,
		ZHIHE,
		HSP_HUAWEI,
		GAPP,
		CNN,
		COO,
		XIAOMI,
		MIUI,
		UC,
		HM2,
		M37WAN,
		GZSUPERNOVA
	}
}

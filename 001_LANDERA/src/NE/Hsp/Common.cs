using UnityEngine;

namespace NE.Hsp
{
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers, and a leading underscore
    /// makes a numeric name a valid identifier.
    /// </summary>
    public enum HSPAndroidMarkets
    {
        GOOGLE = 0, // Google Play Store
        TSTORE = 1, // T Store
        _360 = 2, // 360 mobile assistant
        BAIDU = 3, // Baidu app store
        XIAOMI = 4, // Xiao mi app store
        UC = 5, // UC app store
        BILIBILI = 6, // bilibili app store
        FLYME = 7, // flyme app store
        _37 = 8, // 37 app store
        RAKUTEN = 9, // rakuten app store
        HUAWEI = 10, // huawei app store
        OPPO = 11, // oppo app store
        WANDOU = 12, // wandoujia app store
	    ANZHI = 13, // anzhi app store
        OTAKU = 14, // otaku app store
    }

    public enum HSPIOSMarkets
    {
        APPLE = 0, // App Store
        _91 = 1, // 91 app store
    }

    public enum LogLevelType
    {
        /// <summary>
        /// Values rise with severity, from DEBUG 0 to NONE 4.
        /// </summary>
        DEBUG = 0,
        INFO,
        WARN,
        ERROR,
        NONE
    }
}

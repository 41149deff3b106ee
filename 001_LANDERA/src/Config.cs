/*
 * Holds process-wide settings as static state. Some are compile-time constants, many are plain
 * properties that other code assigns at runtime, and a group of logging, server and language
 * switches is written only by LoadSetting. LoadSetting pulls the "global" table from
 * DataHelper.GetGlobalSettingJson, matches each known key, casts its value into the matching field
 * and skips keys it does not know, then marks the class as set so later calls return at once.
 * Anything read before LoadSetting runs has the field default shown here. The loaded language bits
 * feed EnableLanguage, and ForumLink picks an entry from an externally assigned table by the
 * current locale.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 흩어져있는 하드코딩들을 한곳으로 모음.
/// </summary>
public static class Config
{
    #region Settings
    // 흩어져있는 하드코딩들을 한곳으로 모음.(start)

    private static string buildVersion = string.Empty;
    /// <summary>
    /// The build version.
    /// </summary>
    public static string BuildVersion
    {
        get
        {
            return buildVersion;
        }
        set
        {
            buildVersion = value;
        }
    }

    private static string buildName = string.Empty;

    /// <summary>
    /// The build name.
    /// </summary>
    public static string BuildName
    {
        get
        {
            return buildName;
        }
        set
        {
            buildName = value;
        }
    }

    private static string likeimglink = string.Empty;

    public static string LikeimgLink
    {
        get
        {
            return likeimglink;
        }
        set
        {
            likeimglink = value;
        }
    }

    private static string banner_Recommender = string.Empty;

    public static string Banner_Recommender
    {
        get
        {
            return banner_Recommender;
        }
        set
        {
            banner_Recommender = value;
        }
    }

    /// <summary>
    /// isDebug starts true, so IsDebug reads as on before LoadSetting runs and also when the
    /// "debug" key is absent from the table.
    /// </summary>
    private static bool isDebug = true;

    public static bool IsDebug
    {
        get
        {
            return isDebug;
        }
        set
        {
            isDebug = value;
        }
    }

    /// <summary>
    /// These chat and Mcdf endpoint fields are public and mutable; they are initialised here and
    /// LoadSetting never touches them.
    /// </summary>
    public static string ChatUrl = "203.0.113.1";
    public static int ChatPort = 10011;

    public static string McdfUrl = "10.34.180.177";
    public static int McdfPort = 30002;

    /// <summary>
    /// This key string is not read anywhere in this class; DebugTimescale further down is only a
    /// property wrapper around debugTimescale, which starts at 1.
    /// </summary>
    public static string kDEBUG_TIMESCALE_KEY = "debug.timescale";
    public static float debugTimescale = 1f;

    // 흩어져있는 하드코딩들을 한곳으로 모음.(end)
    #endregion

    public const float kHERO_COLLISION_WIDTH = 80f;
    public const float kHERO_COLLISION_HEIGHT = 100f;

    public static float DefaultAudioVolume = 1f;

    public const float kPROJECTILE_FRONT_Z = -200;
    public const float kPROJECTILE_BACK_Z = 450f;

    public const float kUNIT_LAYER_Z = 0f;
    public const float kVFX_LAYER_Z = -150f;
    public const float kPROJECTILE_LAYER_Z = 0f;
    public const float kBG_LAYER_Z = 1000f;
    public const float kDEAD_LEFT_Z = 400f;
    public const float kDEAD_RIGHT_Z = 300f;
    
    /// <summary>
    /// These four switches have getters only, and within this class only LoadSetting assigns them,
    /// so each stays false unless the settings table turns it on.
    /// </summary>
    static bool logLocalDB = false;
    public static bool ShouldLogLocalDB { get { return logLocalDB; } }

    static bool logNet = false;
    public static bool ShouldLogNet { get { return logNet; } }

    static bool useDebugFieldSymbol = false;
    public static bool UseDebugFieldSymbol { get { return useDebugFieldSymbol; } }

    static bool isPublisherBuild = false;
    public static bool IsPublisherBuild { get { return isPublisherBuild; } }

    static bool useChangeServer = false;
    public static bool UseChangeServer { get { return useChangeServer; } }

    private static bool _isCDN = false;
    public static bool IsCDN
    {
        get { return _isCDN; }
        set { _isCDN = value; }
    }

    /// <summary>
    /// _pathURL has no initializer, so PatchURL is null until assigned, unlike MediaURL, which
    /// starts as an empty string; a caller that concatenates or compares it must allow for null.
    /// </summary>
    private static string _pathURL;
    public static string PatchURL
    {
        get {  return _pathURL; }
        set { _pathURL = value; }
    }
    /// <summary>
    /// Returns the same fixed string on every read, independent of IsCDN, PatchURL and anything
    /// LoadSetting reads.
    /// </summary>
    public static string ServiceJsonURL
    {
        get
        {
            return "http://cdn.example/Asset/Real/net_info.json";
        }
    }

    private static string _mediaURL = string.Empty;
    public static string MediaURL
    {
        get { return _mediaURL; }
        set { _mediaURL = value; }
    }

    private static string _dataSheetURL;
    public static string DataSheetURL
    {
        get {  return _dataSheetURL; }
        set { _dataSheetURL = value; }
    }
    
    private static bool isreviewAOS = false;
    public static bool IsReviewAOS
    {
        get { return isreviewAOS;}
        set { isreviewAOS = value; }
    }
    //ios  	 카카오톡 쿠폰입력칸 비활성화
    private static bool isreview_ios = false;
    public static bool IsReview_ios
    {
        get { return isreview_ios; }
        set { isreview_ios = value; }
    }

    private static bool aOSForum = false;
    public static bool AOSForum
    {
        get { return aOSForum; }
        set { aOSForum = value; }
    }

    private static bool iOSCoupon = false;
    public static bool IOSCoupon
    {
        get { return iOSCoupon; }
        set { iOSCoupon = value; }
    }

    private static bool iOSForum = false;
    public static bool IOSForum
    {
        get { return iOSForum; }
        set { iOSForum = value; }
    }

    private static bool dailyIOS = false;
    public static bool DailyIOS
    {
        get { return dailyIOS; }
        set { dailyIOS = value; }
    }

    private static bool _isAccountBonus = false;
    public static bool IsAccountBonus
    {
        get { return _isAccountBonus; }
        set { _isAccountBonus = value; }
    }

    private static bool _isRecommendFriend = false;
    public static bool IsRecommendFriend
    {
        get { return _isRecommendFriend; }
        set { _isRecommendFriend = value; }
    }

    private static bool _isInAppEventButtonAOS = false;
    public static bool IsInAppEventButtonAOS
    {
        get { return _isInAppEventButtonAOS; }
        set { _isInAppEventButtonAOS = value; }
    }

    private static bool _isInAppEventButtonIOS = false;
    public static bool IsInAppEventButtonIOS
    {
        get { return _isInAppEventButtonIOS; }
        set { _isInAppEventButtonIOS = value; }
    }

    private static string forumLink;
    private static Hashtable _forumLinkHash = null;
    public static Hashtable ForumLinkHash
    {
        get {   return _forumLinkHash; }
        set { _forumLinkHash = value; }
    }
    /// <summary>
    /// Maps TextLocaleDefinition.CurrentType to a short key, then looks that key up in
    /// ForumLinkHash. Locales with no case here, such as FR_FR or DE_DE, all share the "other" key.
    /// Returns empty when the table is null or lacks the key; if the stored value is not a string,
    /// `as` yields null instead. Example: with CurrentType JA_JP and a table holding only "kr" and
    /// "other", the key "jp" misses and the result is empty, not the "other" entry.
    /// </summary>
    public static string ForumLink
    {
        get
        {
            string country;
            switch(TextLocaleDefinition.CurrentType)
            {
                case TextLocalType.KO_KR: country = "kr"; break;
                case TextLocalType.EN_US: country = "en"; break;
                case TextLocalType.TH_TH: country = "th"; break;
                case TextLocalType.ZH_TW: country = "tw"; break;
                case TextLocalType.JA_JP: country = "jp"; break;
                case TextLocalType.ZH_CN: country = "cn"; break;
                default: country = "other"; break;
            }

            if (_forumLinkHash != null && _forumLinkHash.ContainsKey(country) == true)
                return _forumLinkHash[country] as string;

            return string.Empty;
        }
    }

    /// <summary>
    /// isReview is a separate public field; nothing in this class links it to IsReviewAOS or
    /// IsReview_ios.
    /// </summary>
    public static bool isReview;

    /// <summary>
    /// 사용자가 접속한 서버.
    /// </summary>
    private static string _serverUrl;
    public static string ServerUrl
    {
        get { return _serverUrl; }
        set { _serverUrl = value; }
    }

    private static string _redirectURI;
    public static string RedirectURI
    {
        get { return _redirectURI; }
        set { _redirectURI = value; }
    }

    static bool isHSPserver = false;
    public static bool IsHSPServer { get { return isHSPserver; } }

    /// <summary>
    /// Starts with no bits set; LoadSetting ORs in one bit for each language key whose value is
    /// true, and nothing in this class clears a bit.
    /// </summary>
    private static TextLocalType _enableLanguage = 0;
    /// <summary>
    /// True only when every bit of the argument is set. With KO_KR and EN_US loaded,
    /// EnableLanguage(KO_KR) is true and EnableLanguage(KO_KR | JA_JP) is false, while an argument
    /// of 0 always returns true.
    /// </summary>
    public static bool EnableLanguage(TextLocalType type) { return ( _enableLanguage & type ) == type; }

    static bool isSlowOnHit = false;
    public static bool IsSlowOnHit { get { return isSlowOnHit; } set { isSlowOnHit = value; } }

    public static bool debugDamageFont = false;

    static string talkingdataChannelId;
    public static string TalkingdataChannelId { get { return talkingdataChannelId; } }

    /// <summary>
    /// Groups the three values read from the "on.last.enemy.down" entry of the global table.
    /// </summary>
    public struct OnLastEnemyDownData
    {
        public bool isEveryWave;
        public float timeScale;
        public float scalingDurationSec;

        /// <summary>
        /// Parse first resets all three fields to fixed defaults (false, 0.3, 3), then overwrites
        /// only those whose key appears, so missing keys keep the defaults and unknown keys are
        /// skipped. Keys are cast to string and values are unboxed to bool or float, so a
        /// non-string key, or a value boxed as another type such as double, throws
        /// InvalidCastException; a null h throws at h.Keys. Example: {"time.scale": 0.5f} gives
        /// isEveryWave false, timeScale 0.5, scalingDurationSec 3.
        /// </summary>
        public void Parse(Hashtable h)
        {
            this.isEveryWave        = false;
            this.timeScale          = 0.3f;
            this.scalingDurationSec = 3f ;

            foreach (string key in h.Keys)
            {
                switch(key)
                {
                    case "every.wave"       : this.isEveryWave        = (bool)h[key]; break;
                    case "time.scale"       : this.timeScale          = (float)h[key]; break;
                    case "scaling.duration.sec": this.scalingDurationSec  = (float)h[key]; break;
                }
            }
        }
    }
    /// <summary>
    /// Until Parse runs this holds default struct values (false, 0, 0), not Parse's own defaults,
    /// so without an "on.last.enemy.down" key timeScale and scalingDurationSec read as 0. Because
    /// it is a non-readonly static field, LoadSetting's call to Parse updates it in place.
    /// </summary>
    public static OnLastEnemyDownData dataOnLastEnemyDown;

    public static float DebugTimescale
    {
        get
        {
            return debugTimescale;
        }
        set
        {
            debugTimescale = value;
        }
    }


    /// <summary>
    /// Runs its pass once per process: after a complete pass isSet is true and later calls return
    /// at once. A missing or non-table "global" entry makes globalVal null, and the loop then
    /// throws; a bool or float key whose value is boxed as another type throws
    /// InvalidCastException.
    /// </summary>
    public static void LoadSetting() 
    {
        if (isSet == true)
            return;

        var resultJson = DataHelper.GetGlobalSettingJson();
        var globalVal = resultJson["global"] as Hashtable;
        // Keys are matched exactly and case-sensitively. A key that is not a string becomes null
        // under `as` and matches no case, and unrecognised keys are ignored, so absent keys simply
        // leave their fields at whatever they held before.
        foreach (var key in globalVal.Keys)
        {
            switch (key as string)
            {
                case "debug":
                    {
                        isDebug = (bool)globalVal[key];
                    }
                    break;
                case "ishsp":
                    {
                        isHSPserver = (bool)globalVal[key];
                    }
                    break;
                case "server_url":
                    {
                    // Goes through the ServerUrl setter, while the other cases write fields
                    // directly; the setter only stores the value, so the effect is the same. A
                    // non-string value is stored as null.
                    ServerUrl = globalVal[key] as string;
                    }
                    break;
                case "build_version":
                    {
                        buildVersion = globalVal[key] as string;
                    }
                    break;
                case "build_name":
                    {
                        buildName = globalVal[key] as string;
                    }
                    break;
                case "log.localdb":
                    {
                        logLocalDB = (bool)globalVal[key];
                    }
                    break;
                case "log.net":
                    {
                        logNet = (bool)globalVal[key];
                    }
                    break;
                case "kor":
                    {
                        // Each language key can only add its bit when true; a false value leaves
                        // existing bits as they are, so this pass cannot turn a language off.
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.KO_KR;
                    }
                    break;
                case "eng":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.EN_US;
                    }
                    break;
                case "scn":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.ZH_CN;
                    }
                    break;
                case "tcn":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.ZH_TW;
                    }
                    break;
                case "tha":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.TH_TH;
                    }
                    break;
                case "jap":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.JA_JP;
                    }
                    break;
                case "fra":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.FR_FR;
                    }
                    break;
                case "ita":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.IT_IT;
                    }
                    break;
                case "esp":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.ES_ES;
                    }
                    break;
                case "ger":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.DE_DE;
                    }
                    break;
                case "rus":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.RU_RU;
                    }
                    break;
                case "por":
                    {
                        if ((bool)globalVal[key] == true)
                            _enableLanguage |= TextLocalType.PT_BR;
                    }
                    break;
                case "debug.field.symbol":
                    {
                        useDebugFieldSymbol = (bool)globalVal[key];
                    }
                    break;
                case "audio.vol":
                    {
                        // DefaultAudioVolume is public and writable, so other code can overwrite
                        // this loaded value later.
                        DefaultAudioVolume = (float)globalVal[key];
                    }
                    break;
                case "battle.firstwave.pos":
                    {
                        // These three battle values go into the shared BattleSettingData instance
                        // rather than into Config, so only code that reads
                        // BattleSettingData.Shared sees them.
                        BattleSettingData.Shared.BattleFirstWavePosition = (float)globalVal[key];
                    }
                    break;
                case "battle.nextwave.delay":
                    {
                        BattleSettingData.Shared.BattleNextWaveDelaySec = (float)globalVal[key];
                    }
                    break;
                case "battle.result.delay":
                    {
                        BattleSettingData.Shared.BattleResultDelaySec = (float)globalVal[key];
                    }
                    break;
                case "on.last.enemy.down":
                    {
                        // `as Hashtable` yields null when the entry is not a table, and Parse then
                        // throws at h.Keys.
                        dataOnLastEnemyDown.Parse(globalVal[key] as Hashtable);
                    }
                    break;
                case "publisher":
                    {
                        isPublisherBuild = (bool)globalVal[key];
                    }
                    break;
                case "change_server":
                    {
                        useChangeServer = (bool)globalVal[key];
                    }
                    break;
            }
        }
        // isSet is assigned only after the loop finishes, so if a cast throws partway, fields
        // handled before the failure keep their new values and the next call repeats the whole
        // pass.
        isSet = true;
    }

    static bool isSet = false;

    /// <summary>
    /// Lets callers check whether LoadSetting has finished a full pass before reading the loaded
    /// switches.
    /// </summary>
    public static bool IsSet
    {
        get { return isSet; }
    }
}

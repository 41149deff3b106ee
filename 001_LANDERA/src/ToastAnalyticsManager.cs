/*
 * A persistent singleton that forwards game analytics to the Toast Analytics GameAnalytics API.
 * Shared creates the host GameObject on first use. onLogin initialises the SDK with the app and
 * company IDs and the game version, then sets the user ID and records activation. Later calls pass
 * events, purchases, level-ups, friend counts, speed timings and pause state straight through, and
 * getMissionKeyList reads the campaign list the SDK holds.
 */
using UnityEngine;
using System.Collections.Generic;
using Toast.Analytics;
public class ToastAnalyticsManager : MonoBehaviour
{

    private static ToastAnalyticsManager _shared = null;
    public static ToastAnalyticsManager Shared
    {
        get
        {
            if (_shared == null)
            {
                GameObject go = new GameObject("ToastAnalyticsManager");
                // AddComponent runs Awake at once, which sets _shared, so the getter returns the
                // new instance.
                go.AddComponent<ToastAnalyticsManager>();
            }

            return _shared;
        }
    }

    private const string TAG = "[ToastAnalyticsManager] ";
    public const string appID = "YOUR_TOAST_APP_ID";
    private string companyID = "YOUR_TOAST_COMPANY_ID";

    public void Init()
    {
        UnityEngine.Debug.Log("INIT TOASTMANAGER!!!");
    }

    public  void Awake()
    {
        UnityEngine.Debug.Log("AWAKE TOASTMANAGER!!!");
        // A second instance wins: the older one's GameObject is destroyed, and this one is kept
        // across scene loads.
        if (_shared != null && _shared != this)
        {
            Destroy(_shared.gameObject);
        }
        _shared = this;
        DontDestroyOnLoad(_shared.gameObject);
    }

    // 홈키가 눌리거나 다른 app에서 Activity가 실행되는 경우,
    // 해당 함수가 불린다.
    public void OnApplicationPause(bool paused)
    {
        // Going to the background records a deactivation, and coming back records an activation.
        if (paused)
        {
            Toast.Analytics.GameAnalytics.traceDeactivation();
        }
        else
        {
            Toast.Analytics.GameAnalytics.traceActivation();
        }

    }

    public void initsdk()
    {
        GameAnalytics.setDebugMode( false);
    }

    // 로그인
    public void onLogin()
    {
        GameAnalytics.setDebugMode( false);
        int ret = GameAnalytics.initializeSdk(appID, companyID, NE.Hsp.HSPUnityPlugin.GameVersion, true);
        UnityEngine.Debug.Log("OnLogin()!!!!!!!");
        // initializeSdk returns 0 on success, and only then are the user ID (LocalDatabase.UUID)
        // and activation recorded. The campaign listener below is registered whatever the result.
        if (ret == 0) {   //initializeSdk 성공여부를 꼭 체크!
            LANDERA.Debug.Log("#devtag ta second init success, setting userid to " + LocalDatabase.UUID);
            // 유저의 게임내 식별자 설정
            GameAnalytics.setUserId(LocalDatabase.UUID, true);

            // game start is tracked when sdk is initialized
            GameAnalytics.traceActivation();

        } else {
            LANDERA.Debug.Log("#devtag ta second init fail " + ret);
        }

        // for MissionKey Callback
        GameAnalyticsUnityPluginController.setCampaignListener(
            new LCCampaignListener()
        );
    }

    // 토스트 플랫폼 가입 캠페인
    public void traceEvent(string eventType, string eventCode, string param1 = null, string param2 = null, int value = 0, int level = 0)
    {
        GameAnalytics.traceEvent(eventType, eventCode, param1, param2, value, level);
    }

    // 아이템 구입
    public void tracePurchase(string itemCode, float payment, float unitCost, string currency, int level)
    {
        GameAnalytics.tracePurchase(itemCode, payment, unitCost, currency, level);
    }

    // 레벨 업
    public void traceLevelUp(int level)
    {
        GameAnalytics.traceLevelUp(level);
    }

    // 보유 소셜 친구 수
    public void traceFriendCount(int count)
    {
        GameAnalytics.traceFriendCount(count);
    }

    public string[] getMissionKeyList()
    {
        Dictionary<string, CampaignInfo> campaignInfos = GameAnalytics.getCampaignInfos();

        List<string> campaignKeyList = new List<string>();
        // Collects each campaign's MissionKey in dictionary enumeration order, which is not
        // guaranteed; repeated mission keys are kept.
        foreach (string key in campaignInfos.Keys)
        {
            CampaignInfo info = campaignInfos[key];
            campaignKeyList.Add(info.MissionKey);
        }

        return campaignKeyList.ToArray();
    }

    public void startspeed(string key)
    {
        GameAnalytics.traceStartSpeed(key);
    }

    public void endspeed(string key)
    {
        GameAnalytics.traceEndSpeed(key);
    }

}

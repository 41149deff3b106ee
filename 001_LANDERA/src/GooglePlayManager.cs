/*
 * Wraps Google Play Games sign-in, achievements and leaderboards in a single MonoBehaviour reached
 * through Shared, which builds its own GameObject the first time it is read. Awake keeps that
 * object across scene loads, activates the Play Games platform, and decides whether to sign in by
 * reading a flag in PlayerPrefs; the Authenticate callback writes the same flag. Every public
 * method and the Authenticated property first checks PELNOLIOCustom.IsChinaOpenMarket() and does
 * nothing, or returns false, when it is true. Achievement updates are dropped while the player is
 * not signed in, and the UI openers start an interactive sign-in in place of opening the screen.
 */
using GooglePlayGames;
using UnityEngine;

public class GooglePlayManager : MonoBehaviour {

    /// <summary>
    /// PlayerPrefs key for the sign-in flag: 0, the default when the key is absent, means not yet
    /// asked; 1 means the last attempt succeeded; -1 means it failed.
    /// </summary>
    private const string kASK_LOGIN_ONCE = "ask.login.once";
    
    private static GooglePlayManager _shared = null;
    /// <summary>
    /// In Unity, AddComponent runs Awake immediately on an active object, so Awake has already set
    /// _shared by the time this assignment stores the same component.
    /// </summary>
    public static GooglePlayManager Shared
    {
        get
        {
            if (_shared == null)
            {
                var obj = new GameObject("GooglePlayManager");
                obj.transform.Reset();      // castle2.7 필수 기능
                _shared = obj.AddComponent<GooglePlayManager>();
            }

            return _shared;
        }
    }
    
    void Awake()
    {
        // The assignment is unconditional, so a second instance placed in a scene replaces the
        // reference held by the first.
        _shared = this;
        DontDestroyOnLoad(this);

        // This return comes before Activate, so on this market the Play Games platform is never
        // made the active Social platform.
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        PlayGamesPlatform.DebugLogEnabled = Config.IsDebug;
        // Activate makes PlayGamesPlatform the value of Social.Active, and the casts in the
        // methods below rely on that.
        PlayGamesPlatform.Activate();

        // Trace: on the first launch the key is missing, so the flag is 0 and an interactive
        // sign-in starts; if it succeeds the flag becomes 1 and the next launch signs in silently;
        // if it fails the flag becomes -1 and later launches skip sign-in until Login is called.
        int askLoginOnce = PlayerPrefs.GetInt(kASK_LOGIN_ONCE, 0);

        if (askLoginOnce == 0)
        {
            Authenticate(false);
        }
        else if (askLoginOnce == 1)
        {
            Authenticate(true);
        }
        // alreadyAsked == -1은 거부
    }

    void OnDestroy()
    {
        // Clearing the reference lets the next read of Shared build a fresh object.
        _shared = null;
    }
    
    public void Login()
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        // Always interactive, whatever the stored flag, so this is the only path in this class
        // that can take a player out of the -1 state.
        Authenticate(false);
    }

    public void Logout()
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        ((PlayGamesPlatform)Social.Active).SignOut();
    }

    public bool Authenticated
    {
        get
        {
            if (PELNOLIOCustom.IsChinaOpenMarket())
            {
                return false;
            }

            if (Social.Active == null || (PlayGamesPlatform)Social.Active == null)
            {
                return false;
            }

            return ((PlayGamesPlatform)Social.Active).IsAuthenticated();
        }
    }
    
    /// <summary>
    /// Set before the platform call and cleared first thing in its callback, so a second
    /// Authenticate made while a request is pending is ignored.
    /// </summary>
    private bool isAuthenticating;
    
    public void Authenticate(bool is_silent)
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        if (Social.Active == null)
            return;
        
        if ((PlayGamesPlatform)Social.Active == null)
            return;
        
        // Both guards log the same warning and return without invoking the callback, so the stored
        // flag is left as it was.
        if (Authenticated || isAuthenticating)
        {
            Debug.LogWarning("Ignoring repeated call to Authenticate().");
            return;
        }

        isAuthenticating = true;
        ((PlayGamesPlatform)Social.Active).Authenticate((success) =>
        {
            isAuthenticating = false;

            if (success)
            {
                if (Config.IsDebug)
                {
                    Debug.LogError(string.Format("GooglePlayManager.Authenticate({0})\nSocial(Google Play) ID : {1}",
                        success, Social.localUser.id));
                }

                // The flag is rewritten after each completed attempt, so a silent sign-in that
                // fails at launch turns auto sign-in off.
                PlayerPrefs.SetInt(kASK_LOGIN_ONCE, 1);
            }
            else
            {
                if (Config.IsDebug)
                {
                    Debug.LogError(string.Format("GooglePlayManager.Authenticate({0})",
                        success));
                }

                PlayerPrefs.SetInt(kASK_LOGIN_ONCE, -1);
            }
        }, is_silent);
    }

    public void SignOut()
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        ((PlayGamesPlatform)Social.Active).SignOut();
    }


    //-------------------------------------------------------------------------
    // 업적
    //-------------------------------------------------------------------------

    public void OpenAchivement()
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        // When not signed in this starts an interactive sign-in and returns; the achievements
        // screen is not opened after it succeeds, so the player has to ask again.
        if (Authenticated == false)
        {
            Authenticate(false);
            return;
        }

        Social.ShowAchievementsUI();
    }
    
    public void OpenRanking()
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        if (Authenticated == false)
        {
            Authenticate(false);
            // Same pattern as OpenAchivement; once signed in, the kRANKING_ID leaderboard is
            // shown.
            return;
        }

        ((PlayGamesPlatform)Social.Active).ShowLeaderboardUI(GooglePlayData.kRANKING_ID);
    }
    
    /// <summary>
    /// 단계형 업적, value값만큼 증가함
    /// </summary>
    /// <param name="id"></param>
    /// <param name="value"></param>
    public void IncrementAchievement(string id, int value)
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        // Progress reported while not signed in is dropped and not queued, so the caller has to
        // report it again later.
        if (Authenticated == false)
        {
            if (Config.IsDebug)
            {
                Debug.LogError("Authenticated is false");
            }
            
            return;
        }

        // Unlike the other logs here, this warning is not gated on Config.IsDebug.
        Debug.LogWarning("Achievement id : " + id + "      " + value);
        ((PlayGamesPlatform)Social.Active).IncrementAchievement(id, value, (success) =>
        {
            if (Config.IsDebug)
            {
                Debug.LogError(string.Format("GooglePlayManager.IncrementAchievement({0}, {1}) {2}",
                    id, value, success ? true : false));
            }
        });
    }

    /// <summary>
    /// IOS/Android 업적, 100%완료 기준, % 단위로 점령하는 거.
    /// 그걸 100프로 달성했을때 업적으로 달성됨.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="percent">0~100까지의 값</param>
    public void IncrementAchievement(string id, float percent)
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        if (Authenticated == false)
        {
            if (Config.IsDebug)
            {
                Debug.LogError("Authenticated is false");
            }
            
            return;
        }

        // The percentage is clamped before it is sent: 150 is sent as 100 and -5 as 0.
        Social.ReportProgress(id, Mathf.Clamp(percent, 0, 100), 
            (success) =>
            {
                if (Config.IsDebug)
                {
                    Debug.LogError(string.Format("GooglePlayManager.IncrementAchievement({0}, {1}) {2}",
                        id, Mathf.Clamp(percent, 0, 100), success ? true : false));
                }
            }
        );
    }

    public void IncrementAchievement(string id)
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        // Sends 100 through the float overload, which unlocks the achievement in one call.
        IncrementAchievement(id, 100f);
    }
    
    
    //-------------------------------------------------------------------------
    // 랭킹
    //-------------------------------------------------------------------------
    
    /// <summary>
    /// 코인
    /// </summary>
    /// <param name="score"></param>
    public void ReportScore(int score)
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        // Unlike the achievement methods, this does not check Authenticated, and the empty
        // callback ignores the result.
        Social.ReportScore(score, GooglePlayData.kRANKING_ID, (success) =>
        {
        });
    }
    /// <summary>
    /// 데미지
    /// </summary>
    /// <param name="bestdps"></param>
    public void ReportDPSScore(int bestdps)
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            return;
        }

        // Same as ReportScore but reported to the kDPSRANKING_ID board.
        Social.ReportScore(bestdps, GooglePlayData.kDPSRANKING_ID, (success) =>
        {
        });
    }
}

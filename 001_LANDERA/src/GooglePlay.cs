/*
 * Connects the tk2d login toggle and the achievement and ranking buttons to GooglePlayManager. The
 * UI handlers only start a login; Logout runs only when called directly.
 */
using UnityEngine;
using GooglePlayGames;

public class GooglePlay : MonoBehaviour {
    private const string kAUTH = "google.auth";

    public tk2dUIToggleButton loginBtn;

    #region tk2d Event

    void Awake()
    {                
        
    }

    void Start()
    {    
    }

    protected void tk2dEvent_Login()
    {                                
        if (!GooglePlayManager.Shared.Authenticated)
        {
            Login();
        }

        // 로그아웃 버튼 처리하지 않는다.
    }

    #endregion    

    public void Login()
    {
        GooglePlayManager.Shared.Login();
    }

    public void Logout()
    {
        GooglePlayManager.Shared.Logout();        
    }

    protected void tk2dEvent_OnToggle()
    {
        // Turning the toggle on while signed out starts a login and switches the toggle back off
        // at once.
        if (!GooglePlayManager.Shared.Authenticated && loginBtn.IsOn == true)
        {            
            Login();
            loginBtn.IsOn = false;
        }

        // 로그아웃 불가
    }

    protected void tk2dEvent_OpenAchivement()
    {
        GooglePlayManager.Shared.OpenAchivement();
    }

    protected void tk2dEvent_OpenRanking()
    {
        GooglePlayManager.Shared.OpenRanking();
    }
}

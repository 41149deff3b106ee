/*
 * Runs the invite tab of the friends popup. It shows the player's own invitation code and progress
 * toward the recommendation cap, accepts a code from another player, and shares the player's code
 * through several services. FriendUIManager calls Set with the server's invitation data. Update
 * keeps the typed code uppercase and swaps the recommend button for its locked twin whenever the
 * input is empty. Awake hides every share button and re-enables only Facebook and Twitter for
 * players outside the NHNCN country groups. tk2dEvent_Recommend applies a level gate, sends the
 * code, and on success locks the input when the server reports the code as used.
 */
using UnityEngine;
using System.Collections;
using WELROFEN;

public class InviteManager : MonoBehaviour
{
    [SerializeField] private tk2dUITextInput textInput;
    [SerializeField] private GameObject textInputLock;
    [SerializeField] private GameObject _btnLockRecommend;
    [SerializeField] private GameObject _btnRecommend;
    [SerializeField] private tk2dTextMesh Mycode;
    [SerializeField] private tk2dUIProgressBar inviteProgress;
    [SerializeField] private tk2dTextMesh txtprogress;

    [SerializeField] private GameObject _btnFaceBook;
    [SerializeField] private GameObject _btnTwitter;
    [SerializeField] private GameObject _btnLine;
    [SerializeField] private GameObject _btnKakao;

    [SerializeField] private GameObject _btnQQ;
    [SerializeField] private GameObject _btnWechat;

    private static int _inviteTotal = 0;
    public static int InviteTotal
    {
        get { return _inviteTotal; }
    }
    
    public void Set(string mycode, int count, bool alreadyinvited)
    {
        Mycode.text = mycode;
        // Progress is count over MaxUserRecommend: 3 of 10 shows "3/10" and fills the bar to 0.3.
        // Counts above the cap are not clamped, and a cap of zero makes the float division give
        // infinity, or NaN for a count of zero.
        txtprogress.text = string.Format("{0}/{1}", count, GlobalSettingData.Shared.MaxUserRecommend);
        inviteProgress.Value = (float)count / (float)GlobalSettingData.Shared.MaxUserRecommend;
        // The input and its lock overlay are never shown together; once the player has used a
        // code, they cannot enter another.
        textInput.gameObject.SetActive(!alreadyinvited);
        textInputLock.SetActive(alreadyinvited);
    }

    public void Awake()
    {
        // TwitterManager is initialised here so that Post works when the Twitter button is
        // pressed.
        TwitterManager.Shared.Init();

        // Every share button starts hidden; Line, Kakao, QQ and WeChat stay hidden in all cases.
        _btnLine.SetActive(false);
        _btnKakao.SetActive(false);
        _btnQQ.SetActive(false);
        _btnWechat.SetActive(false);

        _btnFaceBook.SetActive(false);
        _btnTwitter.SetActive(false);

        // The empty branch leaves all share buttons hidden for the NHNCN groups.
        if (PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN) ||
            PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN2))
        {
        }
        else
        {
            _btnFaceBook.SetActive(true);
            _btnTwitter.SetActive(true);
        }
    }

    void Update()
    {   
        // Because this runs every frame, typed or pasted lowercase codes are upper-cased before
        // they can be sent.
        textInput.Text = textInput.Text.ToUpper();

        // These states are reapplied every frame, so the button states set in the recommend
        // callback last only until the next Update.
        if (textInput.Text.Length > 0)
        {
            _btnRecommend.SetActive(true);
            _btnLockRecommend.SetActive(false);
        }
        else
        {
            _btnRecommend.SetActive(false);
            _btnLockRecommend.SetActive(true);
        }

    }

    #region tk2dEvent
    void tk2dEvent_Recommend()
    {
        // Players below RecommendLevel get an error popup, and no request is sent.
        if (PlayerInfo.Shared.Level < GlobalSettingData.Shared.RecommendLevel)
        {
            ServerError.CreateErrorPopup(
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_RECOMMEND_USER_LEVEL_LIMIT"),
                TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_RECOMMEND_USER_LEVEL_LIMIT_DESC"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                SimpleMessageBoxPopup.Style.CONFIRM,
                ServerError.ErrorHandler.None,
                ServerError.ErrorHandler.None
                );
            return;
        }
        var sendParam = NetHelper.PlayerIdParam;
        sendParam.Add("invitation_code", textInput.Text);
        // The input is cleared as soon as the request is built, before any response arrives, so
        // the typed code is not kept if the request fails.
        textInput.Text = string.Empty;
        NetCommunicator.NewRequest("set_playerinvitation", sendParam, "request invitation", null, (NetCommunicator.Response res) =>
        {
            if (res.IsSucceed)
            {
                var json = res.JsonHash;
                // As in FriendUIManager, a missing flag counts as already invited and locks the
                // input.
                bool alreadyinvited = true;
                if (json.Contains("playerinvitation"))
                {
                    var invit_hash = json["playerinvitation"] as Hashtable;
                    if (invit_hash.Contains("is_using_code"))
                    {
                        alreadyinvited = (bool)invit_hash["is_using_code"];
                    }
                }
                _btnRecommend.SetActive(!alreadyinvited);
                _btnLockRecommend.SetActive(alreadyinvited);
                textInput.gameObject.SetActive(!alreadyinvited);
                textInputLock.SetActive(alreadyinvited);
                ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GAMEINVITE_INVITE_SUCCESS_POPUP_TITLE"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_GAMEINVITE_INVITE_SUCCESS_POPUP_DESC"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
                    SimpleMessageBoxPopup.Style.CONFIRM
                    );
            }
        }).Call(true);
    }

    void tk2dEvent_Copy()
    {
        // Copies the displayed code, which is whatever the last Set call wrote.
        UniPasteBoard.SetClipBoardString(Mycode.text);
    }

    void tk2dEvent_Banner()
    {
        Application.OpenURL(Config.Banner_Recommender);
    }

    void tkd2Event_Twitter()
    {
        // The share text is the localized template filled with the nickname, the invite link and
        // the code as arguments 0, 1 and 2.
        TwitterManager.Shared.Post(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_INVITE_ETC_CONTENTS_RENEWAL"), PlayerInfo.Shared.NickName,
            "http://invite.example/alT",
            Mycode.text));
    }
    
    void tk2dEvent_FaceBookLogin()
    {
        if (LCFacebook.isLogin)
        {
            LCFacebook.RequestApp(null, string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_INVITE_ETC_CONTENTS_RENEWAL"), PlayerInfo.Shared.NickName,
                "http://invite.example/alT",
                Mycode.text));
        }
        else
        {
            // When the player is not logged in, an OK/cancel popup appears whose OK runs Lgin to
            // start Facebook login. The invite itself is not sent after login.
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"),// facebook login
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"),//The information you requested to publish is linked to sns.\n Please log in to facebook before publishing.
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),//determine
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),//cancel
                SimpleMessageBoxPopup.Style.OK_CANCEL,
                Lgin,
                null  
                );
        }     
    }

    void Lgin()
    {
        LCFacebook.Login();
    }

    void tk2dEvent_Line()
    {
        // The message is URL-escaped because it is appended as the text part of the LINE message
        // URL.
        var url = WWW.EscapeURL(
            string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_INVITE_ETC_CONTENTS_RENEWAL"), PlayerInfo.Shared.NickName,
                "http://invite.example/alT",
                Mycode.text)
        );

        Application.OpenURL("http://line.me/R/msg/text/?" + url);
    }

    void tk2dEvent_KakaoSendInviteMessage()
    {
    }
    
    void tk2dEvent_QQ()
    {
        // QQ and WeChat use their own title and body template with only the nickname and code,
        // plus an icon image URL.
        NativeShareMethods.Shared.ShareToQQ(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_INVITE_QQ_WECHAT_TITLE"),
            string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_INVITE_QQ_WECHAT_CONTENTS"), PlayerInfo.Shared.NickName, Mycode.text),
            "http://cdn.example/images/AOS_icon_96.png", null);
    }
    
    void tk2dEvent_Wechat()
    {
        NativeShareMethods.Shared.ShareToWeChat(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_INVITE_QQ_WECHAT_TITLE"),
            string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_INVITE_QQ_WECHAT_CONTENTS"), PlayerInfo.Shared.NickName, Mycode.text),
            "http://cdn.example/images/AOS_icon_96.png", null, false);
    }
    #endregion

  
}

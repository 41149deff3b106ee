/*
 * A vertical list of share buttons, one per ShareType, with a body sprite sized to fit the ones
 * shown. InitButtons activates and lays out the requested buttons and resizes the body. A click
 * reaches tk2dEvent_OnClick, which reports the button's ShareType through OnButtonClick.
 * OnShareButtonClick maps a ShareType to a posting routine: a screenshot to Twitter, a feed post
 * to Facebook (or a login prompt), a LINE message through an escaped URL, or a native QQ or WeChat
 * share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShareToggleGroupControl : MonoBehaviour
{
    #region Enum
    public enum ButtonType
    {
        Type_A,
        Type_B
    }

    public enum ShareType
    {
        Twitter,
        Facebook,
        Line,
        QQ,
        Wechat,
        WechatMoment
    }
    #endregion

    #region Struct
    [System.Serializable] public struct ButtonRef
    {
        public ShareType _type;
        public tk2dUIItem _item;
        public tk2dSlicedSprite _upState;
        public tk2dSlicedSprite _downState;
        public tk2dBaseSprite _sprIcon;
        public tk2dTextMesh _txt;
    }
    #endregion

    #region Field
    private const float _kICON_MARGIN = 9f;

    [SerializeField] private ButtonType _btnType;
    [SerializeField] private tk2dSlicedSprite _sprBody;
    public Vector2 BodyBorderSize;
    /// <summary>
    /// InitButtons treats _buttonRefs[i] as the button for the ShareType whose value is i, so each
    /// element's _type should match its position.
    /// </summary>
    [SerializeField] private ButtonRef[] _buttonRefs;
    public float ButtonMargin;
    public Transform TmButtons;
    public System.Action<ShareType> OnButtonClick;

    [SerializeField] private tk2dUIItem _backFrame;
    #endregion

    #region Public Method
    public void InitButtons(ShareType[] types, Vector2 dimensions)
    {
        int index = 0;
        float offsetY = 0f;
        float txtOffsetRightMargin = _btnType == ButtonType.Type_A ? 6f : 3f;
        float txtOffsetLeftMargin = 3f;

        // types must be in ascending enum order with no repeats, because index only advances on a
        // match. For example, {Facebook, Twitter} hides Twitter at i=0 (types[0] is 1), shows
        // Facebook at i=1, and then never matches Twitter again.
        for (int i = 0; i < _buttonRefs.Length; ++i)
        {
            if (index < types.Length && (int)types[index] == i)
            {
                _buttonRefs[i]._item.gameObject.SetActive(true);
                _buttonRefs[i]._upState.dimensions = dimensions;
                _buttonRefs[i]._downState.dimensions = dimensions;
                // Each shown button sits one height plus ButtonMargin further along Y than the
                // previous one, and the sum is scaled by 3. For example, dimensions (100,30) and a
                // margin of 5 put the first button at 45 and the second at (35+15)*3 = 150.
                _buttonRefs[i]._item.transform.SetLocalY((offsetY + dimensions.y * 0.5f) * 3f);
                _buttonRefs[i]._item.FixColliderBounds();

                // Fix TextMesh Size (Text Wrap)
                _buttonRefs[i]._sprIcon.transform.SetLocalX(-(dimensions.x * 0.5f * 3f) + txtOffsetLeftMargin + _kICON_MARGIN + _buttonRefs[i]._sprIcon.GetBounds().extents.x);
                // The text is centred in the width left after both margins, the icon and
                // _kICON_MARGIN. With width 100 (300 scaled), Type_A and a 30-wide icon, the wrap
                // width is 300-6-6-30-9 = 249, the text sits at 150-6-3-124.5 = 16.5, and the icon
                // sits at -150+3+9+15 = -123.
                _buttonRefs[i]._txt.transform.SetLocalX(dimensions.x * 0.5f * 3f - txtOffsetRightMargin - txtOffsetLeftMargin - (dimensions.x * 3f - txtOffsetRightMargin - txtOffsetLeftMargin * 2f - _buttonRefs[i]._sprIcon.GetBounds().size.x - _kICON_MARGIN) * 0.5f);
                _buttonRefs[i]._txt.wordWrapWidth = (int)(dimensions.x * 3f - txtOffsetRightMargin - txtOffsetLeftMargin * 2f - _buttonRefs[i]._sprIcon.GetBounds().size.x - _kICON_MARGIN);
                
                offsetY += dimensions.y + ButtonMargin;
                ++index;
            }
            else
            {
                _buttonRefs[i]._item.gameObject.SetActive(false);
            }
        }

        // offsetY ends with a trailing ButtonMargin after the last button, so that margin is
        // subtracted here; the two-button example gives a body height of 2*BodyBorderSize.y + 65.
        _sprBody.dimensions = new Vector2(BodyBorderSize.x * 2f + dimensions.x, BodyBorderSize.y * 2f + offsetY - ButtonMargin);

        if (_backFrame != null)
        {
            _backFrame.FixColliderBounds();
        }
    }

    public void tk2dEvent_OnClick(tk2dUIItem item)
    {
        if (OnButtonClick != null)
        {
            for (int i = 0; i < _buttonRefs.Length; ++i)
            {
                if (_buttonRefs[i]._item == item)
                {
                    // Every ButtonRef whose item matches fires OnButtonClick with its _type;
                    // nothing fires when OnButtonClick has no subscriber.
                    OnButtonClick.Invoke(_buttonRefs[i]._type);
                }
            }
        }
    }
    #endregion

    #region Private Method
    private void OnShareButtonClick(ShareType clickedType)
    {
        if (clickedType == ShareType.Twitter) // twitter
        {
            tkd2Event_Twitter();
        }
        else if (clickedType == ShareType.Facebook) // facebook
        {
            tk2dEvent_FBFeed();
        }
        else if (clickedType == ShareType.Line) // line
        {
            ShareToLine();
        }
        else if (clickedType == ShareType.QQ) // qq
        {
            ShareToQQ();
        }
        else if (clickedType == ShareType.Wechat) // wechat
        {
            ShareToWeChat();
        }
        else if (clickedType == ShareType.WechatMoment) // wechat moment
        {
            ShareToWeChatMoment();
        }
    }

    private IEnumerator PostTWScreenshot()
    {
        // Waiting for the end of the frame lets ReadPixels copy the fully rendered frame. The
        // whole screen is read as RGB24, and the texture is destroyed once Post returns.
        yield return new WaitForEndOfFrame();

        // Screenshot
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        SPTwitter.instance.Post(GetShareText(), tex);
        Destroy(tex);
    }

    private void tkd2Event_Twitter()
    {
        StartCoroutine(PostTWScreenshot());
    }

    private void tk2dEvent_FBFeed()
    {
        // Posting needs a logged-in session; otherwise an OK/Cancel popup offers Login, and Cancel
        // does nothing.
        if (WELROFEN.LCFacebook.isLogin)
            WELROFEN.LCFacebook.Post(null,
                null, null,
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ_SUB"),
                GetShareText(),
                GetShareImgURL(), null);
        else
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"),
                                                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"),
                                                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
                                                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                                   SimpleMessageBoxPopup.Style.OK_CANCEL,
                                                   new VoidDelegate(Login), new VoidDelegate(Cancel));
        }
    }

    private void Login()
    {
        WELROFEN.LCFacebook.Login();
    }

    private void Cancel() { }

    private void ShareToLine()
    {
        // The share text is URL-escaped before it is appended to the LINE message URL, which
        // Application.OpenURL hands to the system.
        string shareText = WWW.EscapeURL(GetShareText());
        string url = "http://line.me/R/msg/text/?" + shareText;
        Application.OpenURL(url);
    }

    private void ShareToQQ()
    {
        NativeShareMethods.Shared.ShareToQQ(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
            GetShareText(),
            GetShareImgURL(),
            null);
    }

    private void ShareToWeChat()
    {
        NativeShareMethods.Shared.ShareToWeChat(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
            GetShareText(),
            GetShareImgURL(),
            null,
            false);
    }

    private void ShareToWeChatMoment()
    {
        // This is the same call as ShareToWeChat except that the last argument is true.
        NativeShareMethods.Shared.ShareToWeChat(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
            GetShareText(),
            GetShareImgURL(),
            null,
            true);
    }

    private string GetShareText()
    {
        return string.Empty;
    }

    private string GetShareImgURL()
    {
        string keyName = string.Empty;
        keyName = keyName.Replace("cha", "like");
        string url = Config.LikeimgLink + keyName + ".png";
        return url;
    }
    #endregion
}

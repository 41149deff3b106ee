/*
 * Displays a notice popup with a title, a scrolling body revealed through an AlphaTextStream, an
 * optional countdown to an expiry time, and an image fetched through TextureCache. Callers use Set
 * for the texts and expiry, and SetImage for the image and the link opened when it is clicked.
 * Confirming records today's date for the notice id in PlayerPrefs when the check box is on, then
 * raises OnExit with OK. Exit removes the popup from PopupUIManager and drops all OnExit
 * subscribers.
 */
using System;
using System.Globalization;
using System.Collections;
using UnityEngine;


public class ImageNoticeBox : Popup
{
    private string id;
    public tk2dSpriteFromTexture image;
    public tk2dUIToggleControl checkBox;

    public event PopupResultDelegate OnExit;
    
    [SerializeField]
    private tk2dUIScrollableArea _tk2dScrollAbleArea;
    [SerializeField]
    private tk2dTextMesh _txtTitle;
    [SerializeField]
    private AlphaTextStream _alphaTextStreamBody;
    [SerializeField]
    private tk2dTextMesh _txtBody;

    private string msgBody;
    public string MsgBody
    {
        get
        {
            return msgBody;
        }

        // Measures the body's estimated height to size the scroll area and scrolls back to the
        // top. It then hands the formatted text to the stream and hides the mesh's own renderer.
        set
        {
            msgBody = value;

            _txtBody.text = msgBody;
            _txtBody.Commit();

            Bounds bounds = _txtBody.GetEstimatedMeshBoundsForString(_txtBody.text);
            _tk2dScrollAbleArea.ContentLength = bounds.size.y;
            _tk2dScrollAbleArea.Value = 0.0f;

            _alphaTextStreamBody.SetText(_txtBody.FormatText(msgBody));
            _txtBody.renderer.enabled = false;
        }
    }    

    [SerializeField]
    private tk2dTextMesh _txtLeftTimeNum;

    [SerializeField]
    private tk2dTextMesh _txtLeftTimeDay;

    public GameObject _leftTimeParent;

    public string url;
    private DateTime expiredDateTime;

    public void Update()
    {
        if (_alphaTextStreamBody)
        {
            _alphaTextStreamBody.AdvancedTime(Time.deltaTime);
        }

        // Remaining time is clamped at zero. At 86400 seconds or more it shows whole days, so
        // 200000 seconds gives 2. Below that it shows hh:mm:ss, so 3725 seconds gives 01:02:05.
        if (_leftTimeParent.activeSelf)
        {
            double leftTimeSec = expiredDateTime.Subtract(DateTime.UtcNow).TotalSeconds;
            
            leftTimeSec = leftTimeSec < 0 ? 0 : leftTimeSec;

            if(leftTimeSec >= 24 * 60 * 60)
            {
                _txtLeftTimeDay.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_RANKING_TIMER_DAY"), (int)leftTimeSec / (24 * 60 * 60));

                _txtLeftTimeDay.gameObject.SetActive(true);
                _txtLeftTimeNum.gameObject.SetActive(false);
            }
            else
            {
                _txtLeftTimeNum.text = toTimeFormat((int)leftTimeSec);

                _txtLeftTimeNum.gameObject.SetActive(true);
                _txtLeftTimeDay.gameObject.SetActive(false);
            }
        }
    }

    private string toTimeFormat(int seconds)
    {
        int hour = seconds / 3600;

        int tSeconds = seconds % 3600;

        int minute = tSeconds / 60 ;

        int second = tSeconds = tSeconds % 60 ;

        return string.Format("{0:00}:{1:00}:{2:00}", hour, minute, second);
    }

    public override void Dispose()
    {
        base.Dispose();
        DestroyImmediate(image.texture, true);
    }

    public void SetImage(string id, string image_url, string event_url)
    {
        this.id = id;
        url = event_url;
        image.renderer.enabled = false;

        // The coroutine is started by name, so it can be stopped with StopCoroutine using the same
        // name.
        StartCoroutine("Co_GetImage", image_url);
    }

    public void Set(string title, string content, string expiredTime, bool showLeftTime)
    {
        _txtTitle.text = title;

        MsgBody = content;

        _leftTimeParent.gameObject.SetActive(showLeftTime);

        // Parsed with the Korean culture. A failed parse sets expiredDateTime to
        // DateTime.MinValue, so the countdown shows 00:00:00; an empty expiredTime leaves the
        // previous value.
        if (!string.IsNullOrEmpty(expiredTime))
        {
            DateTime.TryParse(expiredTime, new CultureInfo("ko-KR", false), DateTimeStyles.None, out expiredDateTime);
        }
    }

    IEnumerator Co_GetImage(string image_url)
    {
        // Polls each frame until the cache holds the URL, then loads it from disk and polls until
        // it is loaded. The disk copy is dropped once the texture is applied.
        while (!(TextureCache.Inst.Exist(image_url)))
        {
            yield return null;
        }

        TextureCache.Inst.LoadFromDisk(image_url);

        while (TextureCache.Inst.OnLoaded(image_url) == false)
        {
            yield return null;
        }

        image.renderer.enabled = true;
        image.texture = TextureCache.Inst.GetTexture(image_url);
        image.spriteCollectionSize.pixelsPerMeter = 1.0f;
        image.ForceBuild();

        TextureCache.Inst.DropFromDisk(image_url);
    }

    public override void Init()
    {
        checkBox.IsOn = false;
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
        OnExit = null;
    }

    void tk2dEvent_Ok()
    {
        int nowPop;

        if (checkBox.IsOn)
        {
            nowPop = PlayerPrefs.GetInt("Notice_" + id, 0);
            // Today's OLE Automation date as an integer, so the stored value changes once per
            // calendar day.
            var nowDate = (int)DateTime.Today.ToOADate();
            if (nowPop == 0 || nowPop != nowDate)
            {
                PlayerPrefs.SetInt("Notice_" + id, nowDate);
            }
        }
        if (OnExit != null)
        {
            OnExit(this, PopupResult.OK);
        }
    }

    void tk2dEvent_ImageClick()
    {
        if (url != null)
        {
            HSPUiUri uri = HSPUiFactory.GetUiUri("webview");
            uri.SetParameter("_title","Event");
            uri.SetParameter("weburl", url);
            uri.SetParameter("_gnbShow", "false");
            HSPUiLauncher.GetInstance().Launch(uri);
        }
    }
}

/*
 * A persistent singleton around SPTwitter.instance. Init registers the consumer key and secret,
 * and the Post overloads send a status with or without an image. Init and both Post overloads
 * return without doing anything when PELNOLIOCustom.IsChinaOpenMarket() is true.
 */
using UnityEngine;

public class TwitterManager : MonoBehaviour
{
    #region Field Const
    private const string _kCONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
    private const string _kCONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_SECRET";
    #endregion

    #region Singleton
    private static TwitterManager _shared = null;
    public static TwitterManager Shared
    {
        get
        {
            if (_shared == null)
            {
                GameObject go = new GameObject("TwitterManager");
                // AddComponent runs Awake immediately, which sets _shared before it is returned.
                go.AddComponent<TwitterManager>();
            }

            return _shared;
        }
    }

    private void Awake()
    {
        // The newest instance replaces any earlier one and survives scene loads.
        if (_shared != null && _shared != this)
        {
            Destroy(_shared.gameObject);
        }
        _shared = this;

        DontDestroyOnLoad(_shared.gameObject);
    }
    #endregion

    #region Public Method
    public void Init()
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
            return;

        SPTwitter.instance.Init(_kCONSUMER_KEY, _kCONSUMER_SECRET);
    }

    public void Post(string status)
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
            return;

        SPTwitter.instance.Post(status);
    }

    public void Post(string status, Texture2D texture)
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
            return;

        SPTwitter.instance.Post(status, texture);
    }

    #endregion
}

/*
 * Sale popup for a timed mine event. Set stores the event data and fills the original and sale
 * price labels from the store product looked up by its platform item id. Update redraws the
 * remaining time each frame and pops the popup once time runs out or the monthly flag is set.
 * Closing can also go through PlayCloseAnimation, which runs a move tween and a scale tween and
 * exits only after OnFinishedTweenAction has been called once for each.
 */
using UnityEngine;
using System;

public class MineSaleEventUI : Popup
{
    public static bool OpenedOnce = false;
    public override void Init()
    {
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }

    private void Update()
    {
        double remainTimeSec = MineSaleEventData.RemainTimeSec;
        // Either condition pops the popup at once, before the time text is touched.
        if (remainTimeSec <= 0 || Googlepriceinfo.Ismonthly)
        {
            PopupUIManager.Shared.ListPop(this);
            return;
        }

        TimeSpan time = TimeSpan.FromSeconds(remainTimeSec);
        // TimeSpan.Hours leaves out whole days, so 90061 seconds (one day, 1 h 1 m 1 s) displays
        // as 01:01:01.
        txtRemainTime.text = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
    }

    public void Set(MineSaleEventData data)
    {
        // Stored before InitPrice because the price math reads SalePercent from it.
        mineSaleEventData = data;

        GoogleProductInfo googleProductInfo = Googlepriceinfo.GetProductInfoByItemid(data.Platform_item_id);
        InitPrice(googleProductInfo);
    }

    /// <summary>
    /// The product price is treated as the sale price, and the original is derived by dividing it
    /// by (1 - SalePercent/100). For example, 1990000 micros is 1.99, and with SalePercent 20 the
    /// original is 1.99 / 0.8 = 2.4875, shown as "USD 2.49".
    /// </summary>
    private void InitPrice(GoogleProductInfo product)
    {
        if (product == null)
        {
            Debug.LogError("GoogleProductInfo is null");
            return;
        }

        long priceAmountMicro;
        // If the micro amount does not parse, TryParse leaves 0, so both labels show zero.
        long.TryParse(product.mPriceAmountMicro, out priceAmountMicro);
        float priceOrigin = priceAmountMicro * 0.000001f;
        string textPriceFrom = null;
        string textPriceTo = null;
        string iconKey = null;
        // KRW prices are scaled by 1.1 before display and formatted with group separators and no
        // decimals, so 10000 becomes "KRW 11,000"; the separator depends on the current culture.
        if (product.mCurrencyCode == "KRW")
        {
            priceOrigin *= 1.1f;
            textPriceFrom = product.mCurrencyCode + " " + priceOrigin.ToString("n0");
            textPriceTo = product.mCurrencyCode + " " + (priceOrigin / (1.0f - mineSaleEventData.SalePercent * 0.01f)).ToString("n0");
        }
        else if (product.mCurrencyCode == "JPY" || product.mCurrencyCode == "CNY")
        {
            // These two codes show digits only, with no code prefix, and switch on the cash icon
            // sprite instead.
            textPriceFrom = priceOrigin.ToString("f0");
            textPriceTo = (priceOrigin / (1.0f - mineSaleEventData.SalePercent * 0.01f)).ToString("f0");
            iconKey = "ui_icon_cash_03_jpy";
        }
        else
        {
            textPriceFrom = product.mCurrencyCode + " " + priceOrigin.ToString("f2");
            textPriceTo = product.mCurrencyCode + " " + (priceOrigin / (1.0f - mineSaleEventData.SalePercent * 0.01f)).ToString("f2");
        }

        // The icon sprites are shown only when a branch set an icon key; otherwise they are hidden
        // so no earlier icon stays visible.
        if (iconKey != null)
        {
            sprPriceOrg.gameObject.SetActive(true);
            sprPriceOrg.SetSprite(iconKey);
            foreach (var i in sprPriceSale)
            {
                i.gameObject.SetActive(true);
                i.SetSprite(iconKey);
            }
        }
        else
        {
            sprPriceOrg.gameObject.SetActive(false);
            foreach (var i in sprPriceSale)
            {
                i.gameObject.SetActive(false);
            }
        }

        // textPriceTo, the derived original, goes to the single original label, and textPriceFrom,
        // the store price, goes to every sale label.
        txtPriceOrg.text = textPriceTo;
        foreach (var i in txtPriceSale)
        {
            i.text = textPriceFrom;
        }
    }

    /// <summary>
    /// Same layout as the other overload, but the price arrives as a decimal string in mPrice and
    /// KRW is not scaled by 1.1.
    /// </summary>
    private void InitPrice(StoreProductInfo product)
    {
        if (product == null)
        {
            Debug.LogError("GoogleProductInfo is null");
            return;
        }

        float priceOrigin;
        float.TryParse(product.mPrice, out priceOrigin);
        string textPriceFrom = null;
        string textPriceTo = null;
        string iconKey = null;
        if (product.mCurrencyIsoCode == "KRW")
        {
            textPriceFrom = product.mCurrencyIsoCode + " " + priceOrigin.ToString("n0");
            textPriceTo = product.mCurrencyIsoCode + " " + (priceOrigin / (1.0f - mineSaleEventData.SalePercent * 0.01f)).ToString("n0");
        }
        else if (product.mCurrencyIsoCode == "JPY" || product.mCurrencyIsoCode == "CNY")
        {
            textPriceFrom = priceOrigin.ToString("f0");
            textPriceTo = (priceOrigin / (1.0f - mineSaleEventData.SalePercent * 0.01f)).ToString("f0");
            iconKey = "ui_icon_cash_03_jpy";
        }
        else
        {
            textPriceFrom = product.mCurrencyIsoCode + " " + priceOrigin.ToString("f2"); ;
            textPriceTo = product.mCurrencyIsoCode + " " + (priceOrigin / (1.0f - mineSaleEventData.SalePercent * 0.01f)).ToString("f2");
        }

        if (iconKey != null)
        {
            sprPriceOrg.gameObject.SetActive(true);
            sprPriceOrg.SetSprite(iconKey);
            foreach (var i in sprPriceSale)
            {
                i.gameObject.SetActive(true);
                i.SetSprite(iconKey);
            }
        }
        else
        {
            sprPriceOrg.gameObject.SetActive(false);
            foreach (var i in sprPriceSale)
            {
                i.gameObject.SetActive(false);
            }
        }
        
        txtPriceOrg.text = textPriceTo;
        foreach (var i in txtPriceSale)
        {
            i.text = textPriceFrom;
        }
    }

    private void OnPurchaseBtnClick()
    {
        string storeProductId = mineSaleEventData.Platform_item_id;
        LSHSPController.Shared.Purchase(storeProductId);
    }

    private void PlayCloseAnimation()
    {
        // A close already in progress is not restarted.
        if (startedTweenCnt > 0)
            return;

        fxBgBlue.SetActive(false);

        startedTweenCnt = 0;
        sprBGCollider.renderer.enabled = false;
        // Detaching the background collider keeps it out of the move and scale tweens;
        // OnFinishedTweenAction reparents it before Exit.
        sprBGCollider.transform.parent = null;

        tweenTransform.enabled = true;
        tweenTransform.Reset();
        tweenTransform.PlayForward();

        // The counter reaches 2, one per tween, and OnFinishedTweenAction must be called that many
        // times before the popup exits.
        ++startedTweenCnt;

        tweenScale.enabled = true;
        tweenScale.Reset();
        tweenScale.PlayForward();

        ++startedTweenCnt;
    }

    public void SetTweenTransformTarget(Transform target)
    {
        // The move tween runs from the popup's current transform to the given target.
        tweenTransform.from = transform;
        tweenTransform.to = target.transform;
    }

    public void OnFinishedTweenAction()
    {
        --startedTweenCnt;
        if (startedTweenCnt == 0)
        {
            sprBGCollider.transform.parent = transform;
            Exit();
        }
    }

    [SerializeField]
    private tk2dSprite sprPriceOrg;
    [SerializeField]
    private tk2dTextMesh txtPriceOrg;
    [SerializeField]
    private tk2dSprite[] sprPriceSale;
    [SerializeField]
    private tk2dTextMesh[] txtPriceSale;

    [SerializeField]
    private tk2dTextMesh txtRemainTime;

    [SerializeField]
    private GameObject fxBgBlue;

    [SerializeField]
    private tk2dSlicedSprite sprBGCollider;
    [SerializeField]
    private TweenTransform tweenTransform;
    [SerializeField]
    private TweenScale tweenScale;
    /// <summary>
    /// Number of close tweens still running; 0 means no close is in progress.
    /// </summary>
    private int startedTweenCnt;

    private MineSaleEventData mineSaleEventData;

}

/*
 * Timed package offer popup. Set stores the package data, fills the price labels from either a
 * Google or a store product, applies optional localized title and description overrides, and shows
 * a point count when the point shop is open. Update shows the remaining time from one of two
 * countdowns and calls Exit at zero. Exit pops this popup and, when a follow-up package was
 * assigned, opens that package's popup with the same close target and the custom countdown.
 * Closing by animation uses two tweens and a counter and calls Exit when both report back.
 */
using UnityEngine;
using System;
using System.Collections;

public class PackageCashPopup : Popup
{
    public override void Init()
    {
        // Without a single description mesh, the two description meshes are laid out side by side.
        // The second moves right by the first one's width plus 6, then both move left by half the
        // sum of their widths; for example, widths 100 and 60 move the second by +106 and then
        // both by -80.
        if(_txtDescriptionSingle == null)
        {
            float tMargin = 6;
            float tOffSet = _txtDescription.GetEstimatedMeshBoundsForString(_txtDescription.text).size.x;
            _txtDescription2.transform.AddLocalX(tOffSet + tMargin);

            float tTextDescriptionAllWithOneLayy = 0;
            tTextDescriptionAllWithOneLayy += _txtDescription.GetEstimatedMeshBoundsForString(_txtDescription.text).size.x * 0.5f;
            tTextDescriptionAllWithOneLayy += _txtDescription2.GetEstimatedMeshBoundsForString(_txtDescription2.text).size.x * 0.5f;

            _txtDescription.transform.AddLocalX(-tTextDescriptionAllWithOneLayy);
            _txtDescription2.transform.AddLocalX(-tTextDescriptionAllWithOneLayy);
        }
    }

    public override void Exit()
    {
        // The current popup is popped before the follow-up is created.
        PopupUIManager.Shared.ListPop(this);

        if (nextPackageCashItemData != null)
        {
            // PrefabName must match a PopupType member name exactly, or Enum.Parse throws.
            var tPopupType = (PopupType)System.Enum.Parse(typeof(PopupType), nextPackageCashItemData.PrefabName);
            PackageCashPopup popup = PopupUIManager.Shared.CreatePopup(tPopupType, true).GetComponent<PackageCashPopup>();
            // The follow-up always takes the Google product lookup path and closes toward the same
            // target as this popup.
            popup.Set(nextPackageCashItemData, Googlepriceinfo.GetProductInfoByItemid(nextPackageCashItemData.Platform_item_id));
            popup.SetTweenTransformTarget(tweenTransform.to);
            // The follow-up counts down CustomRemainTimeSec instead of RemainTimeSec.
            popup.CheckCustomTime = true;
        }
    }

    private void Update()
    {
        // Reaching zero calls Exit, so an expiring popup still chains into its follow-up package.
        double remainTimeSec = checkCustomTime ? PackageCashItemHistory.CustomRemainTimeSec : PackageCashItemHistory.RemainTimeSec;
        if (remainTimeSec <= 0)
        {
            Exit();
            return;
        }

        TimeSpan time = TimeSpan.FromSeconds(remainTimeSec);
        txtRemainTime.text = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
    }

    public void Set(PackageCashItemData data, GoogleProductInfo product)
    {
        // Stored first because InitPrice and InitCustom read it.
        packageCashItemData = data;

        InitPrice(product);
        InitCustom();

        // The point layer is optional. When present, it shows only if the point shop is open and
        // the package has a positive Point value.
        if (goPointLayer != null)
        {
            if (GlobalSettingData.Shared.isPointShopOpen && data.Point > 0)
            {
                goPointLayer.SetActive(true);
                txtPoint.text = string.Format("{0}", data.Point);
            }
            else
                goPointLayer.SetActive(false);
        }
    }

    /// <summary>
    /// The store price is shown as the sale price, and the original is derived by dividing by (1 -
    /// SalePercent/100); SalePercent 50 on 4.99 gives an original of 9.98.
    /// </summary>
    private void InitPrice(GoogleProductInfo product)
    {
        if (product == null)
        {
            Debug.LogError("GoogleProductInfo is null");
            return;
        }

        long priceAmountMicro;
        // If the micro amount does not parse, TryParse leaves 0, so the labels show zero.
        long.TryParse(product.mPriceAmountMicro, out priceAmountMicro);
        float priceOrigin = priceAmountMicro * 0.000001f;
        string textPriceFrom = null;
        string textPriceTo = null;
        string iconKey = null;
        if (product.mCurrencyCode == "KRW")
        {
            // KRW is scaled by 1.1 and shown without decimals, so 5000 becomes "KRW 5,500".
            priceOrigin *= 1.1f;
            textPriceFrom = product.mCurrencyCode + " " + priceOrigin.ToString("n0");
            textPriceTo = product.mCurrencyCode + " " + (priceOrigin / (1.0f - packageCashItemData.SalePercent * 0.01f)).ToString("n0");
        }
        else if (product.mCurrencyCode == "JPY" || product.mCurrencyCode == "CNY")
        {
            textPriceFrom = priceOrigin.ToString("f0");
            textPriceTo = (priceOrigin / (1.0f - packageCashItemData.SalePercent * 0.01f)).ToString("f0");
            iconKey = "ui_icon_cash_03_jpy";
        }
        else
        {
            textPriceFrom = product.mCurrencyCode + " " + priceOrigin.ToString("f2");
            textPriceTo = product.mCurrencyCode + " " + (priceOrigin / (1.0f - packageCashItemData.SalePercent * 0.01f)).ToString("f2");
        }

        // Unity objects test false when unassigned, so prefabs without the original-price sprite
        // or label still work; the sale arrays are iterated directly and must be non-null.
        if (iconKey != null)
        {
            if (sprPriceOrg)
            {
                sprPriceOrg.gameObject.SetActive(true);
                sprPriceOrg.SetSprite(iconKey);
            }

            foreach (var i in sprPriceSale)
            {
                i.gameObject.SetActive(true);
                i.SetSprite(iconKey);
            }
        }
        else
        {
            if (sprPriceOrg)
            {
                sprPriceOrg.gameObject.SetActive(false);
            }

            foreach (var i in sprPriceSale)
            {
                i.gameObject.SetActive(false);
            }
        }
        
        if (txtPriceOrg)
        {
            txtPriceOrg.text = textPriceTo;
        }

        foreach (var i in txtPriceSale)
        {
            i.text = textPriceFrom;
        }
    }

    public void Set(PackageCashItemData data, StoreProductInfo product)
    {
        packageCashItemData = data;

        InitPrice(product);
        InitCustom();

        if (goPointLayer != null)
        {
            if (GlobalSettingData.Shared.isPointShopOpen && data.Point > 0)
            {
                goPointLayer.SetActive(true);
                txtPoint.text = string.Format("{0}", data.Point);
            }
            else
                goPointLayer.SetActive(false);
        }
    }

    /// <summary>
    /// Store variant: mPrice is parsed directly as a decimal and KRW gets no 1.1 scaling; the other
    /// branches match the Google variant.
    /// </summary>
    private void InitPrice(StoreProductInfo product)
    {
        if (product == null)
        {
            Debug.Log("GoogleProductInfo is null");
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
            textPriceTo = product.mCurrencyIsoCode + " " + (priceOrigin / (1.0f - packageCashItemData.SalePercent * 0.01f)).ToString("n0");
        }
        else if (product.mCurrencyIsoCode == "JPY" || product.mCurrencyIsoCode == "CNY")
        {
            textPriceFrom = priceOrigin.ToString("f0");
            textPriceTo = (priceOrigin / (1.0f - packageCashItemData.SalePercent * 0.01f)).ToString("f0");
            iconKey = "ui_icon_cash_03_jpy";
        }
        else
        {
            textPriceFrom = product.mCurrencyIsoCode + " " + priceOrigin.ToString("f2");
            textPriceTo = product.mCurrencyIsoCode + " " + (priceOrigin / (1.0f - packageCashItemData.SalePercent * 0.01f)).ToString("f2"); ;
        }

        if (iconKey != null)
        {
            if (sprPriceOrg)
            {
                sprPriceOrg.gameObject.SetActive(true);
                sprPriceOrg.SetSprite(iconKey);
            }

            foreach (var i in sprPriceSale)
            {
                i.gameObject.SetActive(true);
                i.SetSprite(iconKey);
            }
        }
        else
        {
            if (sprPriceOrg)
            {
                sprPriceOrg.gameObject.SetActive(false);
            }

            foreach (var i in sprPriceSale)
            {
                i.gameObject.SetActive(false);
            }
        }

        if (txtPriceOrg)
        {
            txtPriceOrg.text = textPriceTo;
        }
        foreach (var i in txtPriceSale)
        {
            i.text = textPriceFrom;
        }
    }

    private void InitCustom()
    {
        // The title and single description are overridden only when the data carries a non-empty
        // key and the prefab has the mesh; otherwise the prefab text stays.
        if (string.IsNullOrEmpty(packageCashItemData.Title) == false && _txtTitle != null)
            _txtTitle.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(packageCashItemData.Title);

        if (string.IsNullOrEmpty(packageCashItemData.Desc) == false && _txtDescriptionSingle != null)
            _txtDescriptionSingle.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(packageCashItemData.Desc);
    }

    /// <summary>
    /// Coroutine that polls the texture cache once per frame until the image URL is loaded, then
    /// shows the sprite with the cached texture.
    /// </summary>
    private IEnumerator Co_GetImage(string image_url)
    {
        while (!TextureCache.Inst.OnLoaded(image_url))
        {
            yield return null;
        }

        sprTexture.renderer.enabled = true;
        sprTexture.texture = TextureCache.Inst.GetTexture(image_url);
        // Point filtering and one texture pixel per world unit keep the image unfiltered at its
        // pixel size; ForceBuild applies the new settings to the mesh.
        sprTexture.texture.filterMode = FilterMode.Point;
        sprTexture.spriteCollectionSize.pixelsPerMeter = 1f;
        sprTexture.ForceBuild();

        // Scale is reset to 1 after the rebuild.
        sprTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1f, 1f, 1f);
    }

    private void OnPurchaseBtnClick()
    {
        // The purchase is keyed by the package's platform item id.
        string storeProductId = packageCashItemData.Platform_item_id;
        LSHSPController.Shared.Purchase(storeProductId);
    }

    private void PlayCloseAnimation()
    {
        // Ignored while a close is running, so a second tap does not restart the tweens.
        if (startedTweenCnt > 0)
            return;

        startedTweenCnt = 0;
        sprBGCollider.renderer.enabled = false;
        // Unparented so the collider is not moved or scaled with the popup; it is reparented in
        // OnFinishedTweenAction before Exit.
        sprBGCollider.transform.parent = null;

        tweenTransform.enabled = true;
        tweenTransform.Reset();
        tweenTransform.PlayForward();

        ++startedTweenCnt;

        tweenScale.enabled = true;
        tweenScale.Reset();
        tweenScale.PlayForward();

        // Two tweens were started, so OnFinishedTweenAction has to run twice before Exit.
        ++startedTweenCnt;
    }

    public void SetTweenTransformTarget(Transform target)
    {
        tweenTransform.from = transform;
        tweenTransform.to = target;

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

    /// <summary>
    /// Write-only; Exit reads it to chain the next package popup.
    /// </summary>
    public PackageCashItemData NextPackageCashItemData
    {
        set { nextPackageCashItemData = value; }
    }

    public tk2dSpriteFromTexture CustomPackageTexture
    {
        get { return sprTexture; }
    }

    /// <summary>
    /// Write-only switch between the two countdowns that Update reads.
    /// </summary>
    public bool CheckCustomTime
    {
        set { checkCustomTime = value; }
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
    private tk2dTextMesh _txtTitle;

    [SerializeField]
    private tk2dTextMesh _txtDescriptionSingle;

    [SerializeField]
    private tk2dTextMesh _txtDescription;
    [SerializeField]
    private tk2dTextMesh _txtDescription2;

    [SerializeField]
    private tk2dSlicedSprite sprBGCollider;
    [SerializeField]
    private TweenTransform tweenTransform;
    [SerializeField]
    private TweenScale tweenScale;
    [SerializeField]
    private GameObject goPointLayer;
    [SerializeField]
    private tk2dTextMesh txtPoint;

    [SerializeField]
    private tk2dSpriteFromTexture sprTexture;

    private int startedTweenCnt;
    /// <summary>
    /// False uses RemainTimeSec; Exit sets it to true on chained popups.
    /// </summary>
    private bool checkCustomTime = false;
    private PackageCashItemData packageCashItemData;
    /// <summary>
    /// Null means Exit opens no follow-up popup.
    /// </summary>
    private PackageCashItemData nextPackageCashItemData;

    void Awake()
    {
        // The image sprite stays hidden until Co_GetImage has a texture for it.
        if (sprTexture != null)
            sprTexture.renderer.enabled = false;
    }
}

/*
 * Fills one promotion-shop card from a PromotionShopData. Set stores the data, lays out the
 * package rows, and shows the localized name and the point badge. It then starts a coroutine that
 * waits for the cached goods image before showing it. The price comes separately through one of
 * two InitPrice overloads, one per store product type, each formatting the amount by currency
 * code. The purchase handler reads the stored data, so Set must run before a click.
 */
using UnityEngine;
using System.Collections;

public class PromotionShopItem : MonoBehaviour 
{
	[SerializeField] tk2dTextMesh		txtName;
	[SerializeField] tk2dSprite			sprPrice;
	[SerializeField] tk2dTextMesh		txtPrice;
	[SerializeField] tk2dSpriteFromTexture			sprGoods;
	[SerializeField] PromotionShopItemInfo[]		itemInfos;
    [SerializeField] Transform parentItems;
    /// <summary>
    /// Local Y of parentItems for one, two or three visible packages, indexed by count minus one.
    /// </summary>
    float[] _kLOCAL_POSY_QUANTITY = new float[3] { -195, -189, -162 };


    [SerializeField] GameObject goPointLayer;
    [SerializeField] tk2dTextMesh txtPoint;

	PromotionShopData	promotionShopData;
    public void Set(PromotionShopData data)
	{
		promotionShopData = data;

		UpdateItemInfos();

		if (string.IsNullOrEmpty(data.Name)) {
			txtName.gameObject.SetActive(false);
		} else {
			txtName.gameObject.SetActive(true);
			txtName.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(data.Name);
		}

        if (GlobalSettingData.Shared.isPointShopOpen && data.Point > 0)
        {
            goPointLayer.SetActive(true);
            txtPoint.text = string.Format("{0}", data.Point);
        } else
        {
            goPointLayer.SetActive(false);
        }

		// image
		sprGoods.renderer.enabled = false;
		// The coroutine is started by name with one argument, and the goods sprite stays hidden
		// until it finishes.
		StartCoroutine("Co_GetImage", data.ImageFileURL);
	}

	/// <summary>
	/// Polls once per frame until the cache reports the file exists, requests a disk load, and
	/// polls again until the texture is loaded. It then shows the texture and calls DropFromDisk.
	/// If the file never appears, the loop never ends and the sprite stays hidden.
	/// </summary>
	IEnumerator Co_GetImage(string image_url)
	{
		while (TextureCache.Inst.Exist(image_url) == false)
		{
			yield return null;
		}

		TextureCache.Inst.LoadFromDisk(image_url);

		while (TextureCache.Inst.OnLoaded(image_url) == false)
		{
			yield return null;
		}

		sprGoods.renderer.enabled = true;
       // 상품 이미지
        sprGoods.texture = TextureCache.Inst.GetTexture(image_url);
        // Sets point filtering and a collection size of one pixel per meter, then ForceBuild
        // rebuilds the sprite from the new texture.
        sprGoods.texture.filterMode = FilterMode.Point;
        sprGoods.spriteCollectionSize.pixelsPerMeter = 1f;
        sprGoods.ForceBuild();
        sprGoods.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1, 1, 1);

        TextureCache.Inst.DropFromDisk(image_url);
    }

    /// <summary>
    /// The price arrives in micro units, for example "1500000000" times 0.000001 gives 1500. If the
    /// string fails to parse, TryParse leaves 0, so the label shows a zero price.
    /// </summary>
    public void InitPrice(GoogleProductInfo product)
    {
        if (product == null) {
            Debug.LogError("GoogleProductInfo is null");
            return;
        }

        long priceAmountMicro;
        long.TryParse(product.mPriceAmountMicro, out priceAmountMicro);

        float p = priceAmountMicro * 0.000001f;

        string txt;
        // KRW is multiplied by 1.1 and shown with grouping and no decimals, so 1500 becomes 1650.
        // JPY and CNY show a bare whole number beside the currency sprite. Every other code shows
        // the code and two decimals.
        if (product.mCurrencyCode == "KRW") {
			// 구글 플레이 한국 가격 10퍼센트 마진
			p = p * 1.1f;
            txt = product.mCurrencyCode + " " + p.ToString("n0");
            sprPrice.gameObject.SetActive(false);
        }
        else if (product.mCurrencyCode == "JPY" || product.mCurrencyCode == "CNY") {
            txt = p.ToString("f0");
            sprPrice.gameObject.SetActive(true);
            sprPrice.SetSprite("ui_icon_cash_03_jpy");
        }
        else {
            txt = product.mCurrencyCode + " " + p.ToString("f2");
            sprPrice.gameObject.SetActive(false);
        }

        txtPrice.text = txt;

    }

    /// <summary>
    /// Uses the same currency rules as the other overload, but the price string is parsed directly
    /// as an amount and KRW gets no 1.1 factor. A null product is logged only when Config.IsDebug
    /// is set.
    /// </summary>
    public void InitPrice(StoreProductInfo product)
    {
        if (product == null) {
            if (Config.IsDebug) Debug.LogError("StoreProductInfo is null");
            return;
        }

        float price;
        float.TryParse(product.mPrice, out price);

        string txt;
        if (product.mCurrencyIsoCode == "KRW") {
            txt = product.mCurrencyIsoCode + " " + price.ToString("n0");
            sprPrice.gameObject.SetActive(false);
        }
        else if (product.mCurrencyIsoCode == "JPY" || product.mCurrencyIsoCode == "CNY") {
            txt = price.ToString("f0");
            sprPrice.gameObject.SetActive(true);
            sprPrice.SetSprite("ui_icon_cash_03_jpy");
        }
        else {
            txt = product.mCurrencyIsoCode + " " + price.ToString("f2");
            sprPrice.gameObject.SetActive(false);
        }

        txtPrice.text = txt;

    }

    /// <summary>
    /// Shows one row per package in list order and hides the remaining rows. The count ends as the
    /// smaller of the row count and the package count, so any packages beyond the rows are not
    /// shown.
    /// </summary>
    private void UpdateItemInfos()
    {
        int mailPacketListCount = 0;
        for (int i = 0; i < itemInfos.Length; ++i)
        {
            if (i < promotionShopData.PackageList.Count) {
                itemInfos[i].gameObject.SetActive(true);
                itemInfos[i].Set(promotionShopData.PackageList[i]);
                mailPacketListCount++;
            }
            else {
                itemInfos[i].gameObject.SetActive(false);
            }
        }

        // Zero packages keeps the prefab position; more than three runs past the
        // array.
        if (mailPacketListCount > 0)
            KyExtension.SetLocalY(parentItems, _kLOCAL_POSY_QUANTITY[mailPacketListCount - 1]);
        // The point layer is moved only for two or three packages. With zero or one it keeps its
        // current Y.
        if (mailPacketListCount == 2)
        {
            KyExtension.SetLocalY(goPointLayer.transform, -147);
        } else if (mailPacketListCount == 3)
        {
            KyExtension.SetLocalY(goPointLayer.transform, -117);
        }
    }

    /// <summary>
    /// Returns the sliced background width tripled, so a width of 200 gives 600.
    /// </summary>
    public float GetItemWidth()
    {
        return GetComponent<tk2dSlicedSprite>().dimensions.x * 3;
    }

    /// <summary>
    /// promotionShopData is null until Set has run, so this needs a prior Set.
    /// </summary>
    public void OnPurchaseBtnClick()
    {
        string googleId = promotionShopData.Platform_item_id;
        LSHSPController.Shared.Purchase(googleId);
    }

}

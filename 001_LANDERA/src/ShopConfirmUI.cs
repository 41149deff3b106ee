/*
 * Generic shop confirmation popup whose setters fill the title, message, item, star, VIP and cost
 * widgets, and whose buttons report OK or CANCEL through the OnClose event. Cost text is set
 * either directly through CostStr or from a store product. For a product, SetBattlePopup and the
 * InitPrice overloads format the price by currency and then assign CostStr, which moves the
 * currency icon next to the text. Init attaches the cancel handler, so it must run before that
 * button reacts. Dispose detaches listeners and style references.
 */
using UnityEngine;

public class ShopConfirmUI : Popup
{
	public Transform tmBtnCancel;
	public Transform tmBtnOk;
	public tk2dSprite spriteItem;
	public tk2dSpriteFromTexture spriteTexture;
	public tk2dTextMesh txtItemName;
	public tk2dTextMesh txtOk;
	public tk2dTextMesh txtTitle;
	public tk2dTextMesh txtMessage;
	public GameObject goCost;
	public tk2dTextMesh txtCost;
	public tk2dTextMesh txtCost2;
	public tk2dTextBoxHelper costTextHelper;
	public tk2dSprite spriteCostType;
	
	public StarSetting star;
	public StarSetting star2;

	public tk2dTextBoxStyleData jewelStyle;
	public tk2dTextBoxStyleData goldStyle;
	public tk2dTextBoxStyleData pointStyle;
	
	[SerializeField]
	private GameObject _helperLayer;
	
	[SerializeField]
	private tk2dTextMesh _helperTimer;
	
	bool _onDungeonKeyMode;
	
	// 할인 가격 표시
	public GameObject goDiscount;
	public tk2dTextMesh preCost;
	public tk2dTextMesh discountCost;
	
	// VIP 포인트 표시.
	public GameObject goVip;
	public tk2dSprite vipIcon;
	public tk2dTextMesh vipText;
	public tk2dTextMesh vipText_None;

	protected Vector3 posDefaultOk;
	
	/// <summary>
	/// The button handlers raise this with OK or CANCEL but do not close the popup, so subscribers
	/// decide whether to call Exit.
	/// </summary>
	public event PopupResultDelegate OnClose;

	private string titleStr = null;
	private string messageStr = null;
	private string costStr = null;

	public SpriteButtonController BtnCancel{
		get{
			return tmBtnCancel.GetComponent<SpriteButtonController>();
		}
	}
	
	public override void Init()
	{
		if (BtnCancel != null)
		{
			BtnCancel.OnClick += btn_cancel_OnClickHandler;
			BtnCancel.ActiveButton(null);
		}
		
		if( _helperLayer != null ) {
			_helperLayer.SetActive(false);
		}
		
		if( goVip != null ) {
			goVip.SetActive(false);
		}
	}
	
	public void btn_ok_OnClickHandler()
	{
		AudioManager.Shared.Play("SND_MESSAGE_CHECK");
		
		if (OnClose != null)
			OnClose(this, PopupResult.OK);
	}
	
	void btn_cancel_OnClickHandler (ButtonBaseController btn)
	{
		AudioManager.Shared.Play("SND_MESSAGE_CANCEL");

		if (OnClose != null)
			OnClose(this, PopupResult.CANCEL);
	}
	
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}

	public string TitleStr {
		get{
			return titleStr;
		}
		set{
			titleStr = value;
			this.txtTitle.text = TitleStr;
			this.txtTitle.Commit();
		}
	}

	public string MessageStr {
		get{
			return messageStr;
		}
		set{
			messageStr = value;
			this.txtMessage.text = MessageStr;
			this.txtMessage.Commit();
		}
	}

	public string CostStr {
		get{
			return costStr;
		}
		set{
			costStr = value;
			// Showing txtCost hides the alternate txtCost2 label, so after this setter only one
			// cost label is visible.
			txtCost.gameObject.SetActive(true);
			if( txtCost2 != null ) {
				txtCost2.gameObject.SetActive(false);
			}
			
			txtCost.text = costStr;
			txtCost.Commit();
			
			
			Bounds TextBound = txtCost.GetEstimatedMeshBoundsForString(txtCost.text);
			
			// Puts the currency icon 25 units left of the text's estimated left edge. For example,
			// with txtCost at x 0 and bounds centred at 0 with extents 30, the icon lands at -55.
			spriteCostType.transform.SetLocalX(txtCost.transform.localPosition.x - TextBound.extents.x + TextBound.center.x - 25);
		}
	}
	

	public override void Dispose()
	{
		base.Dispose();
		
		if( BtnCancel != null )
		{
			BtnCancel.Dispose();
		}
		OnClose = null;
		jewelStyle = null;
		goldStyle = null;
		pointStyle = null;
	}
	#region Style

	public void SetCostStyle( GoodsType type )
	{
		// HONOR and GOLD share the gold style. Any other type leaves the current style unchanged.
		switch( type )
		{
			case GoodsType.HONOR:
				costTextHelper.StyleData = goldStyle;
				costTextHelper.ApplyStyle();
				break;
			case GoodsType.GOLD:
				costTextHelper.StyleData = goldStyle;
				costTextHelper.ApplyStyle();
				break;
			case GoodsType.JEWEL:
				costTextHelper.StyleData = jewelStyle;
				costTextHelper.ApplyStyle();
				break;
			case GoodsType.POINT:
				costTextHelper.StyleData = pointStyle;
				costTextHelper.ApplyStyle();
				break;
		}
	}

	#endregion
	
	public void SetBattlePopup( ShopCategoryGoods data )
	{
		var product = Googlepriceinfo.GetProductInfoByItemid(data.Platform_item_id);
		InitPrice(product);
		//  텍스쳐 겹쳐서 잘리는거 이슈로 수정
		spriteItem.SetSprite(data.Image);
		txtItemName.text = TextLocaleDefinition.GetCurrentLocaleText(data.Name);
		SetCostStyle(GoodsType.GOLD);
	}
	
	void InitPrice(GoogleProductInfo product)
	{
		if (product == null)
		{
			Debug.LogError(@"GoogleProductInfo is null");
			return;
		}
		
		long priceAmount;
		// The price is given in millionths, so "1990000" becomes 1.99. A non-numeric string parses
		// as 0.
		long.TryParse(product.mPriceAmountMicro, out priceAmount);
		float realValue = priceAmount * 0.000001f;
		
		// 가격
		string costStr = null;
		if (product.mCurrencyCode == "KRW")
		{
			// 한국 VAT 부가세 구해오기 1.1
			realValue = realValue * 1.1f;
			
			// Example: 1000000000 micros gives 1000, times 1.1 gives 1100, shown as "KRW 1,100"
			// with n0 group separators. The icon is hidden because the currency code is already
			// written as a prefix.
			costStr = product.mCurrencyCode + " " + realValue.ToString("n0");
			spriteCostType.gameObject.SetActive(false);
		}
		else if (product.mCurrencyCode == "JPY" || product.mCurrencyCode == "CNY")
		{
			// 일본
			costStr = realValue.ToString("f0");
			spriteCostType.gameObject.SetActive(true);
			spriteCostType.SetSprite("ui_icon_cash_03_jpy");
		}
		else
		{
			// Other currencies get two decimals, for example "USD 1.99".
			costStr = product.mCurrencyCode + " " + realValue.ToString("f2");
			spriteCostType.gameObject.SetActive(false);
		}
			
		CostStr = costStr;
	}
	
	void InitPrice(StoreProductInfo product)
	{
		if (product == null)
		{
			Debug.LogError(@"GoogleProductInfo is null");
			return;
		}
		
		float realValue = 0;
		// Unlike the Google overload, mPrice is parsed as the amount to display, and no multiplier
		// is applied for KRW.
		float.TryParse(product.mPrice, out realValue);
		
		// 가격
		string costStr = null;
		if (product.mCurrencyIsoCode == "KRW")
		{
			costStr = product.mCurrencyIsoCode + " " + realValue.ToString("n0");
			spriteCostType.gameObject.SetActive(false);
		}
		else if (product.mCurrencyIsoCode == "JPY" || product.mCurrencyIsoCode == "CNY")
		{
			// 일본
			costStr = realValue.ToString("f0");
			spriteCostType.gameObject.SetActive(true);
			spriteCostType.SetSprite("ui_icon_cash_03_jpy");
		}
		else
		{
			costStr = product.mCurrencyIsoCode + " " + realValue.ToString("f2");
			spriteCostType.gameObject.SetActive(false);
		}
		
		CostStr = costStr;
	}
	
	public void SetStar( int grade, bool costActive )
	{
		// costActive picks one of two star widgets: without a cost, star shows the grade, and with
		// a cost, star2 does. Only one rating is visible at a time.
		goCost.gameObject.SetActive(costActive);
		
		if( star != null )
		{
			star.gameObject.SetActive(costActive == false);
			if( costActive == false ) {
				star.SetStar( grade, StarSetting.Anchor.Center );
			}
		}
		
		if( star2 != null )
		{
			star2.gameObject.SetActive(costActive);
			if( costActive == true ) {
				star2.SetStar( grade, StarSetting.Anchor.Center );
			}
		}
	}
	
	public void SetVip(GoodsType goodsType, int vipValue)
	{
		goVip.SetActive(true);
		
		// Only GOLD changes the icon. Other goods types keep whatever sprite vipIcon already has.
		switch( goodsType )
	    {
			case GoodsType.GOLD:
				{
					// 골드 아이콘 설정
					vipIcon.SetSprite("ui_icon_coin_01(x1)");
				}
				break;
		}
		
		// A positive value shows "+N" (30 gives "+30"). Zero or a negative value switches to the
		// vipText_None label instead.
		if (0 < vipValue)
		{
			vipText.gameObject.SetActive(true);
			vipText_None.gameObject.SetActive(false);
	        vipText.text = string.Format( "+{0}", vipValue ); 
		}
		else
		{
			vipText.gameObject.SetActive(false);
			vipText_None.gameObject.SetActive(true);
		}
	}
}

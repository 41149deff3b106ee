/*
 * Shows one event shop row with a name, a price, two web images, a checked look and a receive
 * button that buys the item directly. Images load through Set and OnEnable: each sprite is hidden,
 * the texture cache is polled every frame until its URL is loaded, and then the texture is
 * installed and the sprite rebuilt. Owners read Definition and call the two state setters to show
 * progress.
 */
using UnityEngine;
using System.Collections;

public class EventLinearShopItem : MonoBehaviour {

	#region GAMEOBJECT MEMBERS

	[SerializeField] tk2dTextMesh _txtTitle;
	[SerializeField] tk2dSlicedSprite _sprBG;
	[SerializeField] tk2dSlicedSprite _sprTitleBG;
	[SerializeField] tk2dSpriteFromTexture _sprGoodsImage;
	[SerializeField] tk2dSprite _sprCheck;
	[SerializeField] tk2dSpriteFromTexture _sprPriceType;
	[SerializeField] tk2dTextMesh _txtPriceValue;
	[SerializeField] GameObject _btnReceive;

	#endregion

	#region PRIVATE MEMBERS

	EventItemDefinition _definition;

	#endregion

	public EventItemDefinition Definition
	{
		get { return _definition; }
	}

	#region HELPER METHODS

	public void Set(EventItemDefinition definition)
	{
		_definition = definition;

		_txtTitle.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(definition.Name);
		_txtPriceValue.text = definition.Price.ToString();

		OnEnable();
	}

	IEnumerator Co_LoadImage(tk2dSpriteFromTexture sprTexture)
	{
		sprTexture.renderer.enabled = false;

		string image_url = null;
		if (sprTexture == _sprGoodsImage) 
		{
			image_url = this._definition.ImgURL;
		}
		else if (sprTexture == _sprPriceType) 
		{
			image_url = DynamicTextLocaleDefinition.GetCurrentLocaleText(EventItemShopManager.Shared.CurrEventItemInfo.EventItemURLDynamicTextID);
		}

		yield return StartCoroutine("Co_GetImage", image_url);

		sprTexture.renderer.enabled = true;
		sprTexture.texture = TextureCache.Inst.GetTexture(image_url);
		sprTexture.texture.filterMode = FilterMode.Point;
		sprTexture.spriteCollectionSize.pixelsPerMeter = 1;
		sprTexture.ForceBuild();

		sprTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1f, 1f, 1f);
	}

	IEnumerator Co_GetImage(string image_url)
	{
		while (!TextureCache.Inst.OnLoaded(image_url))
		{
			yield return null;
		}
	}

	#endregion

	#region EVENT METHODS

	public void OnEnable()
	{
		// Unity calls this on activation, possibly before Set has run, so the null check keeps
		// loads from starting without a definition; Set calls it again once a definition exists.
		if (_definition == null)
			return;

		StartCoroutine("Co_LoadImage", _sprGoodsImage);
        StartCoroutine("Co_LoadImage", _sprPriceType);
	}

	#endregion

	#region PUBLIC METHODS

	public void SetReceiveButtonActive(bool active)
	{
		_btnReceive.SetActive(active);
	}

	public void SetCheckedState(bool isChecked)
	{
		// Checked and unchecked rows differ only in background, title background and whether the
		// check mark is visible.
		if (isChecked)
		{
			_sprBG.SetSprite("ui_color_01_10");
			_sprTitleBG.SetSprite("ui_setting_mini_itemtitle_01");
		}
		else
		{
			_sprBG.SetSprite("ui_color_01_06");
			_sprTitleBG.SetSprite("ui_setting_mini_itemtitle_02");
		}

		_sprCheck.gameObject.SetActive(isChecked);
	}

	#endregion

	#region CALLBACK METHODS

	public void tk2dEvent_OnClickReceive()
	{
		// No confirmation popup or balance check comes before this purchase.
		EventItemShopManager.Shared.BuyItem(_definition.GetDefinitionKeyName());
	}

	#endregion
}

/*
 * Displays one event shop item with a name, a price and two web images, and buys it after a
 * confirmation popup. Set stores the definition and starts the image loads, and OnEnable restarts
 * them whenever the object becomes active. Each load hides its sprite, polls the texture cache
 * every frame until the image is ready, then installs the texture.
 */
using UnityEngine;
using System.Collections;

public class EventChoiceShopItem : MonoBehaviour {

	#region GAMEOBJECT MEMBERS

	[SerializeField] tk2dTextMesh _txtTitle;
	[SerializeField] tk2dSpriteFromTexture _sprGoodsImage;
	[SerializeField] tk2dSpriteFromTexture _sprPriceType;
	[SerializeField] tk2dTextMesh _txtPriceValue;

	#endregion

	#region PRIVATE MEMBERS

	EventItemDefinition _definition;

	#endregion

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

		// The sprite passed in decides the source: the goods image comes from the definition, and
		// the price-type icon comes from the current event's localized URL; any other sprite
		// leaves the URL null.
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
		// Point filtering and one pixel per meter are set before ForceBuild, so the rebuilt sprite
		// uses them.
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
		// Unity calls this on activation, possibly before Set has run, so without a definition
		// nothing is loaded.
		if (_definition == null)
			return;

		StartCoroutine("Co_LoadImage", _sprGoodsImage);
		StartCoroutine("Co_LoadImage", _sprPriceType);
	}

	#endregion

	#region CALLBACK METHODS

	public void tk2dEvent_OnClick()
	{
		var go = PopupUIManager.Shared.CreatePopup(PopupType.EventShopConfirmUI);
		var confirmUI = go.GetComponent<EventShopConfirmUI>();
		confirmUI.Set(_definition);
		confirmUI.OnClose += (p, result) => {
			if (result == PopupResult.OK)
			{
				// 아이템이 부족할 경우 알림창
				if (PlayerInfo.Shared.EventItems < _definition.Price)
				{
					ServerError.CreateErrorPopup(
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_NO_EVENTITEM_NAME"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_NO_EVENTITEM_DESC")
						, TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK")
						, TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL")
						, SimpleMessageBoxPopup.Style.CONFIRM);
				}
				else
				{
					EventItemShopManager.Shared.BuyItem(_definition.GetDefinitionKeyName());
				}
			}
		};
	}

	#endregion
}

/*
 * Lets the player buy extra slots for one of three inventories, chosen by _invenType. A click
 * opens a confirmation popup filled in by the type-specific text and price getters. On OK, a local
 * jewel check decides whether a "buy_inventory" request carrying the type name is sent. Only a
 * successful response reaches ShowResultPopup, which fires OnCompleteExtension and then shows a
 * result message; a cancel or a failure just closes the popup.
 */
using UnityEngine;

public class InvenExtension : MonoBehaviour {
	/// <summary>
	/// Serialized as the enum member. Its ToString() text, such as "WEAPON", is what the server
	/// receives as "type", so renaming a member changes the request.
	/// </summary>
	[SerializeField] private ETYPE _invenType;
	[SerializeField] private tk2dTextMesh _textExtention;


	public enum ETYPE
	{
		HERO,
		WEAPON,
		BREAD , 
	}

	/// <summary>
	/// Raised only after a successful purchase response, before the result popup is created, and
	/// cleared in OnDestroy.
	/// </summary>
	public VoidDelegate OnCompleteExtension;
	

	void Start () {
		// The label is optional, and with none assigned Start does nothing. Otherwise the
		// localized format string gets the hero increase amount as its placeholder.
		if(_textExtention != null)
		{
			_textExtention.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_HERO_ITEM_DESC"),GlobalSettingData.Shared.HeroLimitIncrease);
		}
	}

	void OnDestroy()
	{
		// Drops all subscribers so this delegate holds no references after the component is
		// destroyed.
		OnCompleteExtension = null;
	}

	void OnClick()
	{
		var popup = PopupUIManager.Shared.CreatePopup(PopupType.IncreaseInventory, true).GetComponent<PopIncreaseInventory>();
		popup.txtTitle.text = GetConfirmPopupTitle();
		popup.txtDescription.text = GetConfirmPopupDesc();
		popup.txtPrice.text = GetPrice();

		// The popup is exited first for every result. Only OK continues; CANCEL and any other
		// result just close it.
		popup.OnClose += ( Popup p , PopupResult result )	=>
		{
			p.Exit();
			switch(result)
			{
			case PopupResult.OK:
				// When the local cost check fails, no request is sent and no tracking update
				// happens.
				if(UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.WeaponLimitIncreasePrice ,null ))
				{
					var param = NetHelper.PlayerIdParam;
					param.Add("type", _invenType.ToString());
					// Only a succeeded response leads to ShowResultPopup; on failure nothing else
					// runs here.
					NetCommunicator.NewRequest ("buy_inventory", param, "increaseSlot", null, delegate(NetCommunicator.Response res) {
						if(res.IsSucceed){
							ShowResultPopup();
						}
					}).Call(true);
					// Runs right after the request is issued rather than inside the response
					// callback, so it does not wait for the server result.
					PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[]{ PlayerTrackingType.USE_RESOURCES });
				}
				break;
			case PopupResult.CANCEL:
				break;
				
			}
		};
	}

	void ShowResultPopup()
	{
		// Subscribers run before the result popup is created, and the popup is shown even when
		// there are none.
		if(OnCompleteExtension != null)
		{
			OnCompleteExtension.Invoke();
		}
		var popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr  = GetResultPopupTitle();
		popup.MessageStr= GetResultPopupDesc();
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
		
		popup.OnClose += ( Popup p , PopupResult result )	=>
		{
			p.Exit();
		};
	}
	string GetConfirmPopupTitle()
	{
		switch(_invenType)
		{
		case ETYPE.HERO: return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_HERO_POPUP_TITLE");break;
		case ETYPE.WEAPON: return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_WEAPON_POPUP_TITLE");break;
		case ETYPE.BREAD: return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_POPUP_TITLE");break;
		
		}
		// Each text getter falls back to an empty string for a value outside the three enum
		// members, such as an integer cast to ETYPE.
		return string.Empty;
	}
	string GetConfirmPopupDesc()
	{
		switch(_invenType)
		{
		case ETYPE.HERO: return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_HERO_POPUP_DESC"),GlobalSettingData.Shared.HeroLimitIncrease);break;
		case ETYPE.WEAPON: return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_WEAPON_POPUP_DESC"),GlobalSettingData.Shared.WeaponLimitIncrease);break;
		case ETYPE.BREAD: return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_POPUP_DESC"),GlobalSettingData.Shared.BreadLimitIncrease);break;
			
		}
		return string.Empty;
	}
	string GetConfirmPopupOK()
	{
		switch(_invenType)
		{
		case ETYPE.HERO: return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_JEWEL_PRICE_DESC"),GlobalSettingData.Shared.HeroLimitIncreasePrice);break;
		case ETYPE.WEAPON: return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_JEWEL_PRICE_DESC"),GlobalSettingData.Shared.WeaponLimitIncreasePrice);break;
		case ETYPE.BREAD: return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_JEWEL_PRICE_DESC"),GlobalSettingData.Shared.BreadLimitIncreasePrice);break;
			
		}
		return string.Empty;
	}
	string GetPrice()
	{
		switch(_invenType)
		{
		case ETYPE.HERO: return GlobalSettingData.Shared.HeroLimitIncreasePrice.ToString();break;
		case ETYPE.WEAPON: return GlobalSettingData.Shared.WeaponLimitIncreasePrice.ToString();break;
		case ETYPE.BREAD: return GlobalSettingData.Shared.BreadLimitIncreasePrice.ToString();break;
			
		}
		return string.Empty;
	}
	string GetResultPopupTitle()
	{
		switch(_invenType)
		{
		case ETYPE.HERO: return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_HERO_POPUP_TITLE");break;
		case ETYPE.WEAPON: return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_WEAPON_DONE_TITLE");break;
		case ETYPE.BREAD: return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_POPUP_TITLE");break;
			
		}
		return string.Empty;
	}
	string GetResultPopupDesc()
	{
		switch(_invenType)
		{
		case ETYPE.HERO: return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_HERO_DONE_DESC");break;
		case ETYPE.WEAPON: return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_WEAPON_DONE_DESC");break;
		case ETYPE.BREAD: return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_DONE_DESC");break;
			
		}
		return string.Empty;
	}

}

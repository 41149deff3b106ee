/*
 * Shows a notice that one kind of inventory is full, with a way to buy more space or go manage it.
 * Setting InvenType fills the four labels with localized text for that kind. Expand opens a
 * confirmation popup showing the price. On OK it checks the jewel balance locally, sends a
 * buy_inventory request, and on success shows a result message and calls OnCompleteExtension. Link
 * closes all popups and opens the matching management screen in the lobby, either at once or
 * deferred until the lobby starts.
 */
using UnityEngine;
using System.Collections;

public class ConseqMaxLimitUI : Popup {

	/// <summary>
	/// Four labels that Init fills with localized strings chosen by _invenType.
	/// </summary>
	[SerializeField] tk2dTextMesh _txtTitle;
	[SerializeField] tk2dTextMesh _txtDescription; 
	[SerializeField] tk2dTextMesh _txtLink;
	[SerializeField] tk2dTextMesh _txtExpand;

	/// <summary>
	/// Inventory kind this popup is about. It selects the strings, price, server request type and
	/// destination screen used by the methods below, and starts as HERO, the first ETYPE member.
	/// </summary>
	ETYPE _invenType;
	public ETYPE InvenType {
		set 
		{ 
			// Init runs only when the value changes, so assigning the current kind again does not
			// refresh the labels.
			if(_invenType != value) { 
				_invenType = value; 
				Init(); 
			} 
		}
	}

	/// <summary>
	/// Invoked by ShowResultPopup after the server reports success, before the result message box
	/// is created; it may be left null.
	/// </summary>
	public VoidDelegate OnCompleteExtension;

	/// <summary>
	/// Removes this popup through the shared popup manager. ShowResultPopup calls this to close the
	/// popup once the player dismisses the success message.
	/// </summary>
	public override void Exit() 
	{
		PopupUIManager.Shared.ListPop (this, true); 
	}

	/// <summary>
	/// Looks up four localized strings per kind. Every kind uses the same key for the expand label,
	/// and RING reuses the weapon description key. A kind outside these branches leaves the labels
	/// as they were.
	/// </summary>
	public override void Init() {
		if (_invenType == ETYPE.HERO) {
			_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_TITLE_MAX_HERO");
			_txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO");
			_txtLink.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO_BT2");
			_txtExpand.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO_BT1");
		} else if(_invenType == ETYPE.BREAD) {
			_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_TITLE_MAX_BREAD");
			_txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_MESSAGE_MAX_BREAD");
			_txtLink.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_PURCHASE_BREAD_BT2");
			_txtExpand.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO_BT1");
		} else if(_invenType == ETYPE.WEAPON) {
			_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_TITLE_MAX_WEAPON");
			_txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON");
			_txtLink.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_PURCHASE_WEAPON_BT2");
			_txtExpand.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO_BT1");
		} else if(_invenType == ETYPE.ADDSTAT_ITEM) {
			_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_START_MAX_ADDSTAT_ITEM_TITLE");
			_txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_GACHA_MAX_ADDSTAT");
			_txtLink.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ADDSTAT_USE_TITLE");
			_txtExpand.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO_BT1");
		} else if(_invenType == ETYPE.COSTUME) {
			_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_COSTUME_INVEN_LACK_TITLE");
			_txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_COSTUME_INVEN_LACK_DESC");
			_txtLink.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_COSTUME_INVEN");
			_txtExpand.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO_BT1");
		} else if(_invenType == ETYPE.RING) {
			_txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_TITLE_MAX_RING");
			_txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_PURCHASE_MAX_WEAPON");
			_txtLink.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_BUTTON_RING_MANAGE");
			_txtExpand.text = TextLocaleDefinition.GetCurrentLocaleText ("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO_BT1");
		}
	}

	private void Expand()
	{

		// Opens the purchase confirmation popup on the same layer setting as this one (IsFront),
		// filled with the kind's title, increase amount and jewel price.
		PopIncreaseInventory newUI = PopupUIManager.Shared.CreatePopup(PopupType.IncreaseInventory, IsFront).GetComponent<PopIncreaseInventory>();

		newUI.txtTitle.text = GetConfirmPopupTitle ();
		newUI.txtDescription.text = GetConfirmPopupDesc ();
		newUI.txtPrice.text = GetPrice ();
		
		// The confirmation popup is closed first whatever the result. Only OK goes on, and only if
		// the local jewel check passes, so a short balance ends here with CheckedLocalCost's shop
		// prompt instead of a request.
		newUI.OnClose += delegate(Popup p, PopupResult result) {
			p.Exit();
			switch(result)
			{
				case PopupResult.OK: 
					if (CheckedLocalCost () == true) {				

						Hashtable param = NetHelper.PlayerIdParam;
						// The enum name, e.g. "RING" for ETYPE.RING, tells the server which limit
						// to raise.
						param.Add("type", _invenType.ToString());
						
						// Success shows the result popup; a failed response does nothing further
						// here.
						NetCommunicator.NewRequest("buy_inventory", param, "increaseSlot", null, 
						delegate(NetCommunicator.Response res) {
							if (res.IsSucceed ) {
								ShowResultPopup();
							}
						}).Call(true);

						// Placed outside the response callback, so the resource-use tracking
						// update happens once the request is issued, whatever its outcome.
						PlayerDataTracker.Shared.UpdatePlayerTrackingList ( PlayerTrackingType.USE_RESOURCES );

					}
				break;
				case PopupResult.CANCEL : 
				break;
			}

		};
	}

	/// <summary>
	/// Compares the jewel balance with the kind's limit-increase price from GlobalSettingData and
	/// returns true when it is affordable. Example: with 30 jewels and a price of 50, 30 &lt; 50,
	/// so the no-jewel popup appears and false is returned; with exactly 50 jewels the check
	/// passes. If no branch matches, cost stays 0 and the check passes.
	/// </summary>
	public bool CheckedLocalCost()
	{
		int cost = 0;
		if (_invenType == ETYPE.HERO)   
		{
			cost = GlobalSettingData.Shared.HeroLimitIncreasePrice;
		} 
		else if(_invenType == ETYPE.BREAD)
		{
			cost = GlobalSettingData.Shared.BreadLimitIncreasePrice;
		}
		else if(_invenType == ETYPE.WEAPON)
		{
			cost = GlobalSettingData.Shared.WeaponLimitIncreasePrice;	
		}
		else if(_invenType == ETYPE.ADDSTAT_ITEM)
		{
			cost = GlobalSettingData.Shared.AddStatItemLimitIncreasePrice;	
		}
		else if(_invenType == ETYPE.COSTUME)
		{
			cost = GlobalSettingData.Shared.CostumeLimitIncreasePrice;	
		}
		else if(_invenType == ETYPE.RING)
		{
			cost = GlobalSettingData.Shared.RingLimitIncreasePrice;	
		}

		if (PlayerInfo.Shared.Jewels < cost) 
		{
			// OK on this error popup opens the shop limited to the jewel category and switches to
			// that tab; cancel does nothing more.
			ServerError.CreateErrorPopup (TextLocaleDefinition.GetCurrentLocaleText ("TEXT_NOJEWEL_NAME"), 
			                              TextLocaleDefinition.GetCurrentLocaleText ("TEXT_NOJEWEL_DESC"), 
			                              TextLocaleDefinition.GetCurrentLocaleText ("TEXT_BUTTON_CHECK_LONG"), 
			                              TextLocaleDefinition.GetCurrentLocaleText ("TEXT_BUTTON_CANCEL_LONG"), 
			                              SimpleMessageBoxPopup.Style.OK_CANCEL,
			                              delegate() {
					ShopUIManager shop = PopupUIManager.Shared.CreatePopup(PopupType.Shop, IsFront).GetComponent<ShopUIManager>();
					shop.SetCategories(new Category[]{Category.SHOP_CAT_JEWEL});
					shop.ChangeTab(Category.SHOP_CAT_JEWEL);
				},
			                              null);

			// False stops Expand before any request is sent.
			return false;
		}

		return true;
	}

	/// <summary>
	/// Sends the player to the screen for managing the full inventory. All open popups are closed
	/// first, so nothing stays stacked over the destination.
	/// </summary>
	private void Link()
	{
		PopupUIManager.Shared.AllExitPopup ();

		// Already in the lobby: the matching lobby handler or popup opens at once. Otherwise the
		// same choice is deferred to LobbyUIManager.OnStart.
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY) {

			if(_invenType == ETYPE.HERO)
			{
				LobbyUIManager.Shared.tk2dEvent_UnitManage();
			}
			else if(_invenType == ETYPE.WEAPON)
			{
				LobbyUIManager.Shared.tk2dEvent_WeaponManage();
			}
			else if(_invenType == ETYPE.BREAD)
			{
				
				// BREAD and ADDSTAT_ITEM open popups for the player's mascot unit instead of a
				// lobby screen; the training popup's callback refreshes the player's unit data.
				UnitTrainUIManager script = PopupUIManager.Shared.CreatePopup(PopupType. UnitTraining, false).GetComponent<UnitTrainUIManager>();
				script.SetUnit(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID), delegate ()
				{
					PlayerInfo.Shared.UpdateUnit();
				});
				return;
			}
			else if(_invenType == ETYPE.ADDSTAT_ITEM)
			{
				UnitOverStatUI addStatPopup = PopupUIManager.Shared.CreatePopup(PopupType.UnitOverStatUI, false).GetComponent<UnitOverStatUI>();
				addStatPopup.Set(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID));
			}
			else if(_invenType == ETYPE.COSTUME)
			{
				LobbyUIManager.Shared.tk2dEvent_CostumeManage();
			}
			else if(_invenType == ETYPE.RING)
			{
				LobbyUIManager.Shared.tk2dEvent_WeaponManage_Ring();
			}

		} else {
			// Subscribed before the scene type is switched to LOBBY below, so the handler is in
			// place when the lobby starts. The lambda reads _invenType when it runs, not when it
			// is added.
			LobbyUIManager.OnStart += delegate() {
				if(_invenType == ETYPE.HERO)
				{
					LobbyUIManager.Shared.tk2dEvent_UnitManage();
				}
				else if(_invenType == ETYPE.WEAPON)
				{
					LobbyUIManager.Shared.tk2dEvent_WeaponManage();
				}
				else if(_invenType == ETYPE.BREAD)
				{					
					UnitTrainUIManager script = PopupUIManager.Shared.CreatePopup(PopupType. UnitTraining, false).GetComponent<UnitTrainUIManager>();
					script.SetUnit(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID), delegate ()
					{
						PlayerInfo.Shared.UpdateUnit();
					});
					// Leaves only this deferred lambda.
					return;
				}
				else if(_invenType == ETYPE.ADDSTAT_ITEM)
				{
					UnitOverStatUI addStatPopup = PopupUIManager.Shared.CreatePopup(PopupType.UnitOverStatUI, false).GetComponent<UnitOverStatUI>();
					addStatPopup.Set(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID));
				}
				else if(_invenType == ETYPE.COSTUME)
				{
					LobbyUIManager.Shared.tk2dEvent_CostumeManage();
				}
				else if(_invenType == ETYPE.RING)
				{
					LobbyUIManager.Shared.tk2dEvent_WeaponManage_Ring();
				}
			};
			GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
		}
	}


	/// <summary>
	/// Runs after a successful buy_inventory response. It notifies OnCompleteExtension first, then
	/// shows a confirm-style message with the kind's result text.
	/// </summary>
	private void ShowResultPopup()
	{
		if (OnCompleteExtension != null) {
			OnCompleteExtension();
		}
		
		SimpleMessageBoxPopup script = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		script.TitleStr = GetResultPopupTitle();
		script.MessageStr = GetResultPopupDesc();
		script.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
		script.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
		
		// Dismissing the message closes it and then this limit popup, ending the whole flow.
		script.OnClose += delegate (Popup p, PopupResult result)
		{
			p.Exit();
			
			Exit();
		};
	}

	#region void Text change
	/// <summary>
	/// Title for the confirmation popup; a kind not listed gives an empty string.
	/// </summary>
	private string GetConfirmPopupTitle()
	{
		switch(_invenType)
		{
		case ETYPE.HERO:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_HERO_POPUP_TITLE");			
		case ETYPE.WEAPON:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_WEAPON_POPUP_TITLE");	
		case ETYPE.BREAD:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_POPUP_TITLE");	
		case ETYPE.ADDSTAT_ITEM:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_ADDSTAT_ITEM_POPUP_TITLE");	
		case ETYPE.COSTUME:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_COSTUME_POPUP_TITLE");	
		case ETYPE.RING:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_RING_POPUP_TITLE");	
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Fills the localized template with the kind's increase amount through string.Format. With a
	/// HeroLimitIncrease of 5, a {0} in the HERO template becomes "5".
	/// </summary>
	private string GetConfirmPopupDesc()
	{
		switch(_invenType)
		{
		case ETYPE.HERO:	
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_HERO_POPUP_DESC"), 
			                     GlobalSettingData.Shared.HeroLimitIncrease);		
		case ETYPE.WEAPON:
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_WEAPON_POPUP_DESC"), 
			                     GlobalSettingData.Shared.WeaponLimitIncrease);		
		case ETYPE.BREAD:	
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_POPUP_DESC"), 
			                     GlobalSettingData.Shared.BreadLimitIncrease);		
		case ETYPE.ADDSTAT_ITEM:
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_ADDSTAT_ITEM_POPUP_DESC"), 
			                     GlobalSettingData.Shared.AddStatItemLimitIncrease);		
		case ETYPE.COSTUME:	
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_COSTUME_POPUP_DESC"), 
			                     GlobalSettingData.Shared.CostumeLimitIncrease);	
		case ETYPE.RING:	
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_RING_POPUP_DESC"), 
			                     GlobalSettingData.Shared.RingLimitIncrease);	
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Formats the shared jewel-price template with the kind's price. All kinds use the same
	/// template key and differ only in the price value.
	/// </summary>
	private string GetConfirmPopupOK()
	{
		switch(_invenType)
		{
		case ETYPE.HERO:		
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_JEWEL_PRICE_DESC"), 
			                     GlobalSettingData.Shared.HeroLimitIncreasePrice);		
		case ETYPE.WEAPON:
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_JEWEL_PRICE_DESC"), 
			                     GlobalSettingData.Shared.WeaponLimitIncreasePrice);		
		case ETYPE.BREAD:	
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_JEWEL_PRICE_DESC"), 
			                     GlobalSettingData.Shared.BreadLimitIncreasePrice);		
		case ETYPE.ADDSTAT_ITEM:	
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_JEWEL_PRICE_DESC"), 
			                     GlobalSettingData.Shared.AddStatItemLimitIncreasePrice);		
		case ETYPE.COSTUME:	
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_JEWEL_PRICE_DESC"), 
			                     GlobalSettingData.Shared.CostumeLimitIncreasePrice);		
		case ETYPE.RING:	
			return string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_JEWEL_PRICE_DESC"), 
			                     GlobalSettingData.Shared.RingLimitIncreasePrice);	
		}
		return string.Empty;
	}

	/// <summary>
	/// Bare price number as text for the confirmation popup's price label; a price of 100 gives
	/// "100". It is the same setting that CheckedLocalCost compares against.
	/// </summary>
	private string GetPrice()
	{
		switch(_invenType)
		{
		case ETYPE.HERO:		
			return GlobalSettingData.Shared.HeroLimitIncreasePrice.ToString();		
		case ETYPE.WEAPON:
			return GlobalSettingData.Shared.WeaponLimitIncreasePrice.ToString();		
		case ETYPE.BREAD:	
			return GlobalSettingData.Shared.BreadLimitIncreasePrice.ToString();		
		case ETYPE.ADDSTAT_ITEM:	
			return GlobalSettingData.Shared.AddStatItemLimitIncreasePrice.ToString();		
		case ETYPE.COSTUME:	
			return GlobalSettingData.Shared.CostumeLimitIncreasePrice.ToString();		
		case ETYPE.RING:	
			return GlobalSettingData.Shared.RingLimitIncreasePrice.ToString();	
		}
		return string.Empty;
	}
	
	/// <summary>
	/// HERO, WEAPON, BREAD and RING reuse their confirmation title keys here, while ADDSTAT_ITEM
	/// and COSTUME have their own completion title keys.
	/// </summary>
	private string GetResultPopupTitle()
	{
		switch(_invenType)
		{
		case ETYPE.HERO:		
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_HERO_POPUP_TITLE");			
		case ETYPE.WEAPON:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_WEAPON_POPUP_TITLE");			
		case ETYPE.BREAD:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_POPUP_TITLE");				
		case ETYPE.ADDSTAT_ITEM:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_ADDSTAT_ITEM_DONE_TITLE");				
		case ETYPE.COSTUME:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_COSTUME_DONE_TITLE");		
		case ETYPE.RING:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_RING_POPUP_TITLE");		
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Completion message shown after a successful purchase; a kind not listed gives an empty
	/// string.
	/// </summary>
	private string GetResultPopupDesc()
	{
		switch(_invenType)
		{
		case ETYPE.HERO:		
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_HERO_DONE_DESC");			
		case ETYPE.WEAPON:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_WEAPON_DONE_DESC");				
		case ETYPE.BREAD:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_DONE_DESC");				
		case ETYPE.ADDSTAT_ITEM:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_ADDSTAT_ITEM_DONE_DESC");				
		case ETYPE.COSTUME:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_COSTUME_DONE_DESC");		
		case ETYPE.RING:
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_RING_DONE_DESC");		
		}
		return string.Empty;
	}
	#endregion

	/// <summary>
	/// Each member's name is sent as the request's type value through ToString, so renaming a
	/// member changes what the server receives. HERO, as member 0, is also the initial value of
	/// _invenType.
	/// </summary>
	public enum ETYPE
	{
		HERO,
		WEAPON,
		BREAD,
		ADDSTAT_ITEM,
		COSTUME,
		RING
	}
}

/*
 * Shows a confirmation popup for one mail and, once confirmed, either passes the mail to a
 * selection popup or claims it from the server and shows what was received. A caller first runs
 * one of the Set methods. Each stores the owning mail manager and the mail in shared properties,
 * then fills the labels and image from a definition looked up by the mail's ItemAmount. OnConfirm
 * branches on the mail's item type. For plain items it sends a receive_mail request whose reply
 * reaches RequestHandler, which closes this popup and, on success, reads the stored MailResultData
 * for the mail to open the matching reward popup.
 */
using System;
using System.Collections;
using UnityEngine;


public class MailConfirmUI : Popup{	
	/// <summary>
	/// Scene references wired in the inspector; each Set method shows, hides or rewrites them for
	/// its kind of mail.
	/// </summary>
	[SerializeField] tk2dSprite _image = null;
	
	[SerializeField] tk2dTextMesh _title = null;
	[SerializeField] tk2dTextMesh _descTop = null;
	[SerializeField] tk2dTextMesh _desc = null;
	[SerializeField] tk2dTextMesh _name = null;
	[SerializeField] GameObject _star = null;
	[SerializeField] tk2dTextMesh _itemvalue = null;
	[SerializeField] tk2dTextMesh _itemdesc = null;
	[SerializeField] Transform _unitParent = null;
	public override void Init (){ }

    /// <summary>
    /// Removes this popup through the popup manager's list; OnConfirm and RequestHandler close the
    /// popup through here.
    /// </summary>
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }
	
	/// <summary>
	/// Set by every Set method and read by OnConfirm and RequestHandler, so one Set method must run
	/// before the confirm button is used.
	/// </summary>
	MailData Data { get; set; }
	MailUIManager Owner { get; set; }
	
	
	public void Set( MailUIManager owner, MailData data )
	{
		Owner = owner;
		Data = data;
		// ItemAmount serves here as the key for the gacha entry, not as a count.
		GachaData gachaData = GachaData.GetValue( Data.ItemAmount );
		_title.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_MESSAGE_GACHA_POPUP_TITLE" ) , TextLocaleDefinition.GetCurrentLocaleText( gachaData.Name) );
		_descTop.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_MESSAGE_GACHA_POPUP_DESC" ), TextLocaleDefinition.GetCurrentLocaleText( gachaData.Name ) );
		_name.text = TextLocaleDefinition.GetCurrentLocaleText( gachaData.Name);
		_image.SetSprite( gachaData.Image );
		_desc.text = TextLocaleDefinition.GetCurrentLocaleText( gachaData.Desc );
		// Commit rebuilds the text mesh so that the bounds read on the next line match the new
		// description.
		_desc.Commit();
		
		// Both star and description move to the difference of their half-widths; a star half-width
		// of 10 and a description half-width of 40 gives x = -30 for both.
		float x = _star.renderer.bounds.extents.x - _desc.renderer.bounds.extents.x;
		_star.transform.SetLocalX( x );
		_desc.transform.SetLocalX( x );
		// The value and detail labels are used only by the buff and costume layouts, so they are
		// hidden here.
		_itemvalue.gameObject.SetActive(false);
		_itemdesc.gameObject.SetActive(false);
	}
	
	public void SetChoice( MailUIManager owner, MailData data )
	{
		Owner = owner;
		Data = data;
		// Same layout as Set, but the name, image and description come from the choice-gacha
		// definition keyed by ItemAmount.
		ShopChoiceGachaDefinition definition = LocalDatabase.Shared.GetDefinition< ShopChoiceGachaDefinition>( data.ItemAmount );
		
		_title.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_MESSAGE_GACHA_POPUP_TITLE" ) , TextLocaleDefinition.GetCurrentLocaleText( definition.Name ) );
		_descTop.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_MESSAGE_GACHA_POPUP_DESC" ), TextLocaleDefinition.GetCurrentLocaleText( definition.Name ));
		_name.text = TextLocaleDefinition.GetCurrentLocaleText( definition.Name );
		_image.SetSprite( definition.Image );
		_desc.text = TextLocaleDefinition.GetCurrentLocaleText( definition.Desc );
		_desc.Commit();
		
		float x = _star.renderer.bounds.extents.x - _desc.renderer.bounds.extents.x;
		_star.transform.SetLocalX( x );
		_desc.transform.SetLocalX( x );
		_itemvalue.gameObject.SetActive(false);
		_itemdesc.gameObject.SetActive(false);
	}
	
	public void SetBuff( MailUIManager owner, MailData data )
	{
		Owner = owner;
		Data = data;
		AbilityBuffDefinition definition = LocalDatabase.Shared.GetDefinition< AbilityBuffDefinition>( data.ItemAmount );
		
		_title.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_MESSAGE_GACHA_POPUP_TITLE" ) , TextLocaleDefinition.GetCurrentLocaleText( definition.Name ) );
		// Buff mail replaces the star and description block with the value and detail labels, and
		// the value shows the buff's Count through the TEXT_MAIL_BUFF_TIME format.
		_descTop.text = TextLocaleDefinition.GetCurrentLocaleText( "TEXT_MAIL_BUFF_DESC");
		_name.text = TextLocaleDefinition.GetCurrentLocaleText( definition.Name );
		_itemvalue.text= string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MAIL_BUFF_TIME" ),definition.Count.ToString() );
		_itemdesc.text= TextLocaleDefinition.GetCurrentLocaleText( definition.Description );
		_image.SetSprite( definition.DungeonImageB );
		_star.gameObject.SetActive(false);
		_desc.gameObject.SetActive(false);
	}
	
	public void SetCostume( MailUIManager owner, MailData data )
	{
		Owner = owner;
		Data = data;
		CostumeDefinition definition = LocalDatabase.Shared.GetDefinition< CostumeDefinition>( data.ItemAmount );
		
		
		
		_title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_GET_MAIL_TITLE" );
		_descTop.text = TextLocaleDefinition.GetCurrentLocaleText(  "TEXT_COSTUME_GET_MAIL_SUBTITLE" );
		
		_itemdesc.text = TextLocaleDefinition.GetCurrentLocaleText( definition.CostumeName );
		// The face sprite comes from the shared face collection and is drawn at triple scale; only
		// the title, subtitle, costume name and image stay visible.
		_image.SetSprite( ResourceManager.Shared.AllFaceCollection, definition.FaceTexture );
		_image.transform.SetScaleX(3.0f);
		_image.transform.SetScaleY(3.0f);
		_name.gameObject.SetActive(false);
		_itemvalue.gameObject.SetActive(false);
		_star.gameObject.SetActive(false);
		_desc.gameObject.SetActive(false);
	}
	
	VillageUnit _unit = null;
	/// <summary>
	/// Creates the preview unit under _unitParent on first use and afterwards only swaps its
	/// character definition, then plays its bye animation and pauses its movement once that
	/// animation finishes.
	/// </summary>
	void SetUnit( BattleCharacterDefinition character )
	{
        if (_unit == null)
        {
            _unit = VillageUnit.New(character, null, _unitParent, Vector3.zero, null);
        }
        else
        {
            _unit.CharDefinition = character;
        }
        _unit.Fbx.Play( _unit.GetByeAnimation() , delegate( object o ) { _unit.PauseMove(); } );
    }
	void OnConfirm()
	{
		// Choice mails open a selection popup carrying the owner and the mail instead of claiming
		// it here; the weapon branch closes this popup, the hero branch leaves it open.
		if(Data.ItemType == MailData.EITEM_TYPE.ITEM_CHOICE_WEAPON)
		{
			WeaponSelectUI weaponSelect = PopupUIManager.Shared.CreatePopup( PopupType.WeaponSelectUI, true ).GetComponent< WeaponSelectUI >();
			weaponSelect.SetDataFromMail( Owner, Data );
			Exit();			
		}
		
		else if(Data.ItemType == MailData.EITEM_TYPE.ITEM_CHOICE_HERO)
		{
			HeroSelectUI heroSelect = PopupUIManager.Shared.CreatePopup( PopupType.HeroSelectUI, true ).GetComponent< HeroSelectUI >();
			heroSelect.Set( Owner, Data );
		}
		
		else 
		{
			// Every other type is claimed from the server with the player id and mail id, and the
			// reply is handled in RequestHandler.
			Hashtable param = NetHelper.PlayerIdParam;
	        param.Add( "mailid", Data.ID );
			NetCommunicator.NewRequest( "receive_mail", param, "receive_mail", null, RequestHandler ).Call( true );
			// The tracking update is requested right after the request is sent, not from its
			// reply.
			PlayerDataTracker.Shared.UpdatePlayerTrackingList( PlayerTrackingType.GET_HERO , PlayerTrackingType.GET_WEAPON , PlayerTrackingType.QUEST );
		}
	}
	
	/// <summary>
	/// Checks the hero limit before the weapon limit, so at most one error popup appears; it
	/// returns false once an owned count reaches its maximum, such as 50 heroes with a limit of 50.
	/// </summary>
	bool CheckError()
	{
		if( PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount)
		{
			ServerError.CreateErrorPopup( 
			TextLocaleDefinition.GetCurrentLocaleText( "TEXT_ERROR_TITLE_MAX_HERO"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_GACHA_MAX_HERO"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),SimpleMessageBoxPopup.Style.OK_CANCEL, 
			ServerError.ErrorHandler.GO_TO_HERO, ServerError.ErrorHandler.None);
			return false;
		}
		else if( PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount )
		{
			ServerError.CreateErrorPopup( 
			TextLocaleDefinition.GetCurrentLocaleText( "TEXT_ERROR_TITLE_MAX_WEAPON"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_MESSAGE_MAX_WEAPON"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),SimpleMessageBoxPopup.Style.OK_CANCEL, 
			ServerError.ErrorHandler.GO_TO_WEAPON, ServerError.ErrorHandler.None);
			return false;
		}
		
		return true;
	}
	
	void RequestHandler ( NetCommunicator.Response res )
	{
		// The popup closes before the result is checked, so a failed reply only closes it.
		Exit();
		if (res.IsSucceed)
		{
			// The claimed result is looked up under the mail's ID.
			MailResultData result = LocalDatabase.Shared.GetDefinition<MailResultData>( Data.ID );
			if(Data.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_HERO)
			{
				LobbyUIManager.Shared.StartGachaEvent(result.CharID);
				// The reward popup is not opened here but assigned as the lobby's gacha popup
				// callback after the gacha event starts; it also broadcasts to chat when the
				// hero's grade is at or above BroadCastLimit.
				LobbyUIManager.OnGachaPopupEvent = delegate(){
					AudioManager.Shared.Play( "SND_SHOP_GACHA_GET", false );
					BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>( result.CharID );
					GachaGetConfirmUI gachaConfirmUI = PopupUIManager.Shared.CreatePopup( PopupType.UnitGachaConfirmUI, true ).GetComponent<GachaGetConfirmUI>();
					gachaConfirmUI.OnSingleConfirm();
					gachaConfirmUI.Set( definition ,  TextLocaleDefinition.GetCurrentLocaleText( "TEXT_HERO_GET_TITLE" ) );
					
					gachaConfirmUI.OnClose += ( Popup p, PopupResult re ) => {LocalNewController.Shared.Refresh();};
					GachaData gachaData = GachaData.GetValue( Data.ItemAmount );
					if(definition.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
					{
						ChatCommunicator.Broadcast_LinkedText_Hero( definition.character.keyname, gachaData.Name );	
					}
				};
			}
			else if(Data.ItemType == MailData.EITEM_TYPE.ITEM_GACHA_WEAPON)
			{
				// Every claimed type except hero gacha refreshes the owner's mail views first.
				Owner.SetViews();
				OwnedWeaponDefinition weaponDef = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>( result.WeaponID );
				// Resets the shared gacha counter before the box-opening animation shows the
				// single weapon.
				WeaponGachaGetConfirmUI._gachaCount = 0;
				RandomBoxOpenAni boxAni = PopupUIManager.Shared.CreatePopup( PopupType.RandomBoxOpenAni, true ).GetComponent< RandomBoxOpenAni >();
				boxAni.SetWeaponGacha( null , weaponDef , null , null );
			}
			else if( Data.ItemType == MailData.EITEM_TYPE.ITEM_WEAPON )
			{
				Owner.SetViews();
				// This weapon id skips the weapon definition lookup and shows a fixed hammer icon
				// and label instead.
				if( result.WeaponID == "WEAPON_RESET_COUPON")
				{
					SingleRewardPopup rewardPopup = PopupUIManager.Shared.CreatePopup( PopupType.SingleReward, true ).GetComponent< SingleRewardPopup >();
					rewardPopup.SetTitle( TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
								.SetUpperLabel( TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NAME"))
								.SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"),TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NAME")))
								.SetImage("ui_icon_hammer_01" , Vector2.one );
				}
				else
				{
					OwnedWeaponDefinition weaponDef = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>( result.WeaponID );
					// When no definition exists for the id, nothing is added to the collection and
					// no popup opens.
					if( weaponDef != null )
					{
						WeaponCollectionData.AddToCollection(weaponDef.weaponDefinition);
						SingleRewardPopup rewardPopup = PopupUIManager.Shared.CreatePopup( PopupType.SingleReward, true ).GetComponent< SingleRewardPopup >();
						rewardPopup.SetTitle( TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
									.SetUpperLabel( TextLocaleDefinition.GetCurrentLocaleText(weaponDef.weaponDefinition.name ))
									.SetDesc( string.Format(TextLocaleDefinition.GetCurrentLocaleText( "TEXT_MESSAGE_GACHA_RESULT_DESC" ), TextLocaleDefinition.GetCurrentLocaleText( weaponDef.weaponDefinition.name ) ) )
									.SetWeapon( weaponDef.weaponDefinition );
					}
				}
			}
			else if( Data.ItemType == MailData.EITEM_TYPE.ITEM_HERO )
			{
				Owner.SetViews();
				
				BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition< BattleUnitDefinition>( result.CharID );
				GachaGetConfirmUI gachaConfirmUI = PopupUIManager.Shared.CreatePopup( PopupType.UnitGachaConfirmUI, true ).GetComponent<GachaGetConfirmUI>();
					gachaConfirmUI.OnSingleConfirm();
					gachaConfirmUI.Set( unitDefinition ,  TextLocaleDefinition.GetCurrentLocaleText( "TEXT_HERO_GET_TITLE" ) );
					
					gachaConfirmUI.OnClose += ( Popup p, PopupResult re ) => {LocalNewController.Shared.Refresh();};
			}
			else if(Data.ItemType == MailData.EITEM_TYPE.ITEM_ABILITY_BUFF)
			{
				Owner.SetViews();
				
				AbilityBuffDefinition buffDefinition = LocalDatabase.Shared.GetDefinition<AbilityBuffDefinition>( result.BuffID );
				// The buff reward shows its dungeon image, with its Count in the lower label.
				string body = buffDefinition.DungeonImageB;
				SingleRewardPopup rewardPopup = PopupUIManager.Shared.CreatePopup( PopupType.SingleReward, true ).GetComponent< SingleRewardPopup >();
				rewardPopup.SetTitle( TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_TITLE"))
							.SetUpperLabel( string.Empty)
							.SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_DESC")))
							.SetImage( body ,  Vector2.one )
							.SetLowerLabel( buffDefinition.Count , EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.EXP_BUFF) );
				
				
			}
			else if(Data.ItemType == MailData.EITEM_TYPE.ITEM_RING)
			{
				Owner.SetViews();
				
				OwnedRingDefinition rigDef = LocalDatabase.Shared.GetDefinition< OwnedRingDefinition>( result.RingID );
				if( rigDef != null )
				{
					SingleRewardPopup rewardPopup = PopupUIManager.Shared.CreatePopup( PopupType.SingleReward, false ).GetComponent< SingleRewardPopup >();
						rewardPopup.SetTitle( TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_TITLE"))
									.SetUpperLabel( TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_UNCONFIRMED"))
									.SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"),TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_UNCONFIRMED")))
									.SetImage( rigDef.ringDefinition.textureName , LobbyUIManager.Shared.allRingCollection , new Vector2(3,3) );
				}
			}
			
			else if(Data.ItemType == MailData.EITEM_TYPE.ITEM_COSTUME)
			{
				Owner.SetViews();
				
	        	// GoCostume runs on the confirm button; the cancel slot gets null.
	        	ServerError.CreateErrorPopup( 
						TextLocaleDefinition.GetCurrentLocaleText( "TEXT_COSTUME_GET_SUCCESS_TITLE"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_GET_SUCCESS_DESC"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_COSTUME_BUY_SUCCESS_GO"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),SimpleMessageBoxPopup.Style.OK_CANCEL, 
						GoCostume, null );
			}
			
			
			
			// Clears every stored MailResultData once a successful reply has been handled,
			// whatever the item type.
			LocalDatabase.Shared.RemoveDefinitions<MailResultData>();
		}
		
		
	}
	
	void GoCostume()
	{
		PopupUIManager pum = PopupUIManager.Shared;
		// Closes every open popup first, so the costume screen opens with no other popup present.
		pum.AllExitPopup();
		pum.CreatePopup(PopupType.CostumeManageUI, false);
	}
}

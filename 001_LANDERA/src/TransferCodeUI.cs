/*
 * Popup where a player enters a transfer code. While in input mode, Update shows the confirm
 * button only when the input has text, and the lock otherwise. Btn_Confirm leaves input mode and
 * disables the field, then prepares a result callback: success stores the local UUID as the player
 * ID to delete, requests an account-log overwrite and logs out with a login callback chosen by
 * inGameTransfer_needRestart; failure restores input mode and shows an error popup.
 */
using System;
using UnityEngine;


public class TransferCodeUI : Popup {
	[SerializeField] private tk2dUITextInput textInput;
	[SerializeField] private GameObject _btn_confirm;
	[SerializeField] private GameObject _lock_confirm;

	public bool inGameTransfer_needRestart = false;
	public override void Init( )
	{

	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop( this, true);
	}

	/// <summary>
	/// Cleared by Btn_Confirm so Update stops toggling the buttons and the lock stays shown while a
	/// result is pending.
	/// </summary>
	private bool onInputMode = true;

	void Update ()
	{
		if (onInputMode)
		{
			if ( textInput.Text.Length > 0 )
			{
				_btn_confirm.SetActive( true );
				_lock_confirm.SetActive( false );
			}
			else
			{
				_btn_confirm.SetActive( false );
				_lock_confirm.SetActive( true );
			}
		}
	}

	void OnDestroy()
	{
	}

	void Start () {
	
	}

	public void Btn_Confirm( )
	{
		_btn_confirm.SetActive( false );
		_lock_confirm.SetActive( true );
		onInputMode = false;
		textInput.enabled = false;

		Action<HSPResult> resultCallback = 
		delegate (HSPResult result) {
			Debug.Log( "[Callback] #tester transfer account result : " + result.GetCode() + ", message : " + result.GetMessage() );
			if( result.IsSuccess() )
			{
				// The overwrite request is given this same stored ID; its failure callback only
				// logs.
				LSHSPController.Shared.deletePlayerID = LocalDatabase.UUID;
				Debug.Log( "#tester acclog overwrite case 467789 try" );
				AccountLogRequests.acclogOverwrite( LSHSPController.Shared.deletePlayerID,
				() =>{
					Debug.Log( "#tester acclog overwrite case 467789 success" );
				}, 
				() =>{
					Debug.Log( "#tester acclog overwrite case 467789 fail. Saving for next try(next connect)" );
					}, true );
				
				if( inGameTransfer_needRestart )
					HSPCore.GetInstance().Logout( new LSHSPCallbackManager.InGameTransferLogoutAndLoginCB( HSPCore.GetInstance().GetLoginType() ) );
				else
					HSPCore.GetInstance().Logout( new LSHSPCallbackManager.FirstTransferLogoutAndLoginCB() );
			}
			else
			{					
				onInputMode = true;
				textInput.enabled = true;
				_btn_confirm.SetActive( true );
				_lock_confirm.SetActive( false );
				
				// Code 20050 gets a popup whose message is the literal "guest" instead of the
				// wrong-code text.
				if( result.GetCode() == 20050 )
				{
					ServerError.CreateErrorPopup( 
						string.Empty, 
						"guest",
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), 
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"), 
						SimpleMessageBoxPopup.Style.ERROR, 
						null, null 
						);
				}
				else
				{
					ServerError.CreateErrorPopup( 
						string.Empty, 
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_WRONG_CODE"), 
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), 
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"), 
						SimpleMessageBoxPopup.Style.ERROR, 
						null, null 
						); 
				}
		 	}
		};

		Debug.Log( "#tester sending transfer code to hsp" );
	}


	public void Btn_Exit()
	{
		Exit();
	}
}

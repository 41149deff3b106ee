/*
 * Popup that asks for the name of a new named preset, mirrors the typed text into a display label
 * and enables confirm only while text is present. Btn_Confirm checks the length and looks for
 * duplicate names locally, then sends a create request. Only on success does HandleResponse add
 * the preset to the player's list, close the popup and call onConfirm.
 */
using UnityEngine;


public class PresetNameUI : Popup
{

	[SerializeField] private tk2dUITextInput textInput;
	[SerializeField] GameObject _btn_confirm;
	[SerializeField] GameObject _lock_confirm;
	
	[SerializeField] DynamicText _txtNameDynamic;
	
	public VoidDelegate onConfirm;
	
	/// <summary>
	/// Starting at -1 makes the first Update set the button state, since no real length equals it.
	/// </summary>
	int _lastTextLengh = -1;
	
	
	public override void Init ()
	{
		_txtNameDynamic.Text = TextLocaleDefinition.GetCurrentLocaleText( "TEXT_COUPON_ENTER_ENTER_HERE" );
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
	
	void Update()
	{
		if( _lastTextLengh != textInput.Text.Length ) {
			_lastTextLengh = textInput.Text.Length;
			// Empty input shows the locked button and restores the placeholder prompt.
			if( textInput.Text.Length > 0 ) {
				_btn_confirm.SetActive(true);
				_lock_confirm.SetActive(false);
			}
			else {
				_btn_confirm.SetActive(false);
				_lock_confirm.SetActive(true);
				_txtNameDynamic.Text = TextLocaleDefinition.GetCurrentLocaleText( "TEXT_COUPON_ENTER_ENTER_HERE" );
			}
		}
		
		// Non-empty text is copied to the label every frame, not only when the length changes, so
		// an edit that keeps the same length still shows.
		if( _lastTextLengh > 0)
		{
			_txtNameDynamic.Text = textInput.Text;
		}
	}
	
	
	public void Btn_Confirm()
	{
		if( string.IsNullOrEmpty(textInput.Text) ) {
			return;
		}
		// Names over 12 characters get an error popup; exactly 12 is allowed.
		if( textInput.Text.Length > 12 )
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_UNABLE_TO_MAKE_TEAM"),TextLocaleDefinition.GetCurrentLocaleText("TEXT_UNABLE_TO_MAKE_TEAM_LONG_DESC"),TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
			return;
		}
		// A name is rejected only if it exactly equals an existing preset name, a case-sensitive
		// compare.
		foreach( var data in PlayerInfo.Shared.namedPreset)
		{
			if( data.Name == textInput.Text )
			{
				ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_UNABLE_TO_MAKE_TEAM"),TextLocaleDefinition.GetCurrentLocaleText("TEXT_UNABLE_TO_MAKE_TEAM_SAME_NAME_DESC"),TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),string.Empty,SimpleMessageBoxPopup.Style.CONFIRM, (VoidDelegate)null, (VoidDelegate)null);
				return;
			}
		}
		
		var sendHash = NetHelper.PlayerIdParam;
		sendHash.Add("name", textInput.Text);
		
		
		NetCommunicator.NewRequest("create_player_namedpreset", sendHash, "CreateNamedPreset", null, this.HandleResponse ).Call(true);	

	}
	
	private void HandleResponse(NetCommunicator.Response res)
	{
		if( res.IsSucceed ) {
			// The preset takes its name from the text field as it stands when the response
			// arrives; a failed response leaves the popup open and changes nothing.
			PartyPreset preset = PartyPreset.NewNamedPreset(textInput.Text);
			PlayerInfo.Shared.namedPreset.Add(preset);
			
			Exit();
			
			if( onConfirm != null ) {
				onConfirm();
			}
		}
		
	}
}

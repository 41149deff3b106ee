/*
 * Popup where the player types a numeric room code for a private match. On a valid code,
 * Btn_Confirm creates the private game, switches the lobby to its finding layer in the Connecting
 * state and closes. On an invalid code, CheckText shows an error popup and the input is re-enabled
 * and cleared.
 */
using UnityEngine;

public class TWRoomSelect : Popup
{
	[SerializeField]
	private tk2dUITextInput textInput;
	[SerializeField]
	private GameObject _btn_confirm;
	[SerializeField]
	private GameObject _lock_confirm;
	
	public override void Init()
	{
	}
	
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
	
	public void Btn_Confirm()
	{
		// Input is locked during the check, and the failure branch turns it back on.
		textInput.enabled = false;
		int code = CheckText(textInput.Text);
		
		if(code != -1)
		{
			LANDERA.Multi.MultiManager.CreateTWPrivateGame(code);
			TWLobbyUIManager.Shared.SetFindingLayer();
			TWLobbyUIManager.Shared.CurrentMatchState = TWLobbyUIManager.MatchState.Connecting;
			Exit();
		}
		else
		{
			textInput.enabled = true;
			textInput.Text = string.Empty;
		}
	}
	
	/// <summary>
	/// Returns the code, or -1 after showing the error popup. Accepted codes run from 1 through
	/// 999999, so "0", "1000000" and non-numeric text all fail.
	/// </summary>
	int CheckText(string text)
	{
		int r;
		if(!int.TryParse(text, out r))
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_WRONG_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_WRONG_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
			r = -1;
		}
		else if(r < 1 || r > 999999)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_WRONG_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_WRONG_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
			r = -1;
		}
		
		return r;
	}
	
	public void Btn_Exit()
	{
		Exit();
	}
}

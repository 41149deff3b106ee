/*
 * Popup for entering a private PvP game number. Btn_Confirm locks the text input while CheckText
 * accepts only an integer from 1 to 999999. A valid number starts
 * MultiManager.CreatePrivatePvPGame, puts PvPUI into waiting and closes the popup. The static
 * Shared is set from outside and is cleared by both Exit and OnDestroy.
 */
using UnityEngine;
using LANDERA.Multi;


public class PvPRoomSelect : Popup
{
	private static PvPRoomSelect _shared;

	[SerializeField]
	private tk2dUITextInput textInput;	

	[SerializeField]
	private GameObject _btn_confirm;
	[SerializeField]
	private GameObject _lock_confirm;

	public static PvPRoomSelect Shared
	{
		get
		{
			return _shared;
		}
		set
		{
			_shared = value;
		}
	}

	public override void Init()
	{
	}

	public override void Exit()
	{
		// Removes the popup from PopupUIManager's list before dropping the static reference.
		PopupUIManager.Shared.ListPop( this );
		_shared = null;
	}

	void Start()
	{
	}

	void Update()
	{
	}

	void OnDestroy()
	{
		_shared =null;
	}

	public void Handle_TextChange()
	{
	}


	/// <summary>
	/// Reports a full room, leaves the room through MultiManager and unlocks the input so another
	/// number can be tried.
	/// </summary>
	public void Handle_FullError()
	{
		ServerError.CreateErrorPopup( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_DUNGEON_ERROR_FULL_TITLE" )
		                             , TextLocaleDefinition.GetCurrentLocaleText( "TEXT_DUNGEON_ERROR_FULL_DESC" )
		                             , TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CHECK_LONG" )
		                             , TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CANCEL_LONG" )
		                             , SimpleMessageBoxPopup.Style.CONFIRM
		                             , ServerError.ErrorHandler.None
		                             , ServerError.ErrorHandler.None
		                             , null );

		MultiManager.LeaveRoom();
		
		textInput.enabled = true;
	}


	public void Btn_Confirm()
	{
		// The input stays locked while the number is checked; on rejection it is unlocked and
		// emptied for a new entry.
		textInput.enabled = false;

		int res = CheckText( textInput.Text );
		if (res != -1)
		{
			MultiManager.CreatePrivatePvPGame(res);
			PvPUI.Shared.HandleSetWaiting();
			Exit();

		}
		else
		{
			textInput.enabled = true;
			textInput.Text = string.Empty;
		}
	}

	/// <summary>
	/// Returns -1 on any rejection, which cannot collide with a valid number because those start at
	/// 1. Both failures show the same error popup. For example, 0042 gives 42, while abc, 0 and
	/// 1000000 each give -1.
	/// </summary>
	int CheckText(string text)
	{
		int res;

		if ( !int.TryParse( text, out res ) )
		{
			ServerError.CreateErrorPopup( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_DUNGEON_ERROR_WRONG_TITLE" )
			                             , TextLocaleDefinition.GetCurrentLocaleText( "TEXT_DUNGEON_ERROR_WRONG_DESC" )
			                             , TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CHECK_LONG" )
			                             , TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CANCEL_LONG" )
			                             , SimpleMessageBoxPopup.Style.CONFIRM
			                             , ServerError.ErrorHandler.None
			                             , ServerError.ErrorHandler.None
			                             , null );
			
			return -1;
		}

		if ( res < 1 || res > 999999 )
		{
			ServerError.CreateErrorPopup( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_DUNGEON_ERROR_WRONG_TITLE" )
			                             , TextLocaleDefinition.GetCurrentLocaleText( "TEXT_DUNGEON_ERROR_WRONG_DESC" )
			                             , TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CHECK_LONG" )
			                             , TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CANCEL_LONG" )
			                             , SimpleMessageBoxPopup.Style.CONFIRM
			                             , ServerError.ErrorHandler.None
			                             , ServerError.ErrorHandler.None
			                             , null );

			return -1;
		}

		return res;
	}

	public void Btn_Exit()
	{
		Exit();
	}
}

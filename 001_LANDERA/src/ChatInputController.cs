/*
 * Drives the device keyboard for the chat input fields. ShowKeyboard moves the cursor to the
 * tapped field and opens LCKeyboard with that field's length and keyboard type. A coroutine then
 * mirrors typed text into the field until the keyboard closes. A cancel restores the default text.
 * Otherwise FinishInput routes the text by the current tab and field: send to the channel, switch
 * the channel number, whisper to the remembered friend ID, or store a new friend ID. Tab switches
 * close any open keyboard and show either the channel field or the friend-ID field.
 */
using UnityEngine;
using System.Collections;

public class ChatInputController : MonoBehaviour 
{
	private readonly int _kMaxIDLength		= 12;
	private readonly int _kMaxChannelLength	= 4;
	private readonly int _kMaxContentLength	= 40;
	
	/// <summary>
	/// Static, so the last whisper target is shared by every controller instance and kept after one
	/// is destroyed.
	/// </summary>
	private static string _lastFriendID		= string.Empty;
	private ChatInput.ETYPE _selectedTapType;

	[SerializeField] ChatPopup	_parent;
	/// <summary>
	/// Indexed by (int)ChatInput.ETYPE everywhere, so slot order must follow Content, Channel,
	/// FriendID.
	/// </summary>
	[SerializeField] ChatInput[] _inputList				= new ChatInput[(int)ChatInput.ETYPE.Max];

	void OnEnable()
	{
		ChatTabbarController.OnSwitchTab += OnSwitchTab;
	}

	void OnDisable()
	{
		ChatTabbarController.OnSwitchTab -= OnSwitchTab;
	}

	void Start()
	{
		OnSwitchTab();

		TouchScreenKeyboard.hideInput = false;
	}

	void HideKeyboard()
	{
		// The text is acted on before CancelKeyboard resets the field and closes the keyboard.
		FinishInput(LCKeyboard.Text);
		CancelKeyboard();
	}

	void CancelKeyboard()
	{
		OffCursor(_selectedTapType);
		SetDefaultText();
		
		LCKeyboard.Close();
	}
	
	public void ShowKeyboard(ChatInput.ETYPE eType)
	{
		// Stops a previous loop first, so an old loop cannot finish later and apply its result to
		// the newly selected field.
		StopCoroutine("TouchScreenKeyboardLoop");
		
		if (_selectedTapType != eType)
		{
			OffCursor(_selectedTapType);
			SetDefaultText();
		}
		
		OnCursor(eType);
		
		// Must be set before GetMaxLength, which reads it. For example, tapping Channel opens a
		// Number keyboard limited to 4 characters.
		_selectedTapType = eType;
		
		LCKeyboard.Open(GetMaxLength(),
			(eType == ChatInput.ETYPE.Channel ? LCKeyboard.EKEYBOARD_TYPE.Number : LCKeyboard.EKEYBOARD_TYPE.Text));
		
		StartCoroutine("TouchScreenKeyboardLoop");
	}

	IEnumerator TouchScreenKeyboardLoop()
	{
		//! 다른 쪽 칸이 눌렸는 지 검사하는 텀
		yield return new WaitForSeconds(0.1f);
		
		float timer = 0f;

		while ( LCKeyboard.IsVisible)
		{
			timer += Time.deltaTime;
			
			// Copied every frame so the field shows typing live. It is copied once more after the
			// loop, so the final keyboard text is not missed.
			SelectedText = LCKeyboard.Text;
			yield return null;
		}
		
		SelectedText = LCKeyboard.Text;
		
		if (LCKeyboard.IsCanceled)
		{
			OffCursor(_selectedTapType);
			SetDefaultText();
			
			LCKeyboard.Close();
		}
		else
		{
			HideKeyboard();
		}
	}

	private void FinishInput(string text)
	{
		// Empty or null input does nothing here; the caller still resets the field.
		if (string.IsNullOrEmpty(text))
			return;
		
		if (ChatTab.ETYPE.Channel == ChatTab.SelectedTabType &&
		    ChatInput.ETYPE.Content == _selectedTapType)
		{
			SetDefaultText();
			ChatCommunicator.SendChat(text);
		}
		else if (ChatTab.ETYPE.Channel == ChatTab.SelectedTabType &&
		         _selectedTapType == ChatInput.ETYPE.Channel)
		{
			SetDefaultText();
			int cnum;
			// Non-numeric channel text, such as "12a", is dropped after the field is reset.
			if (int.TryParse(text, out cnum))
			{
				ChatCommunicator.SwitchChannel(cnum);
			}
		}
		else if (ChatTab.ETYPE.Whisper == ChatTab.SelectedTabType &&
		         ChatInput.ETYPE.Content == _selectedTapType)
		{
			if (string.IsNullOrEmpty(_lastFriendID))
			{
			}
			else 
			{
				//! 자기 자신어이디 입력했을시 체크
				if (_lastFriendID != PlayerInfo.Shared.NickName)
				{
					SetDefaultText();
					ChatCommunicator.Whisper(_lastFriendID, text);
				}
			}
		}
		else if (ChatTab.ETYPE.Whisper == ChatTab.SelectedTabType &&
		         _selectedTapType == ChatInput.ETYPE.FriendID)
		{
			// Only stored here. It becomes the whisper target and is put back into the FriendID
			// field on the next switch to the whisper tab.
			_lastFriendID = text;
		}
	}

	private int GetMaxLength()
	{
		switch (_selectedTapType)
		{
		case ChatInput.ETYPE.FriendID:return _kMaxIDLength;
		case ChatInput.ETYPE.Channel:return _kMaxChannelLength;
		case ChatInput.ETYPE.Content:return _kMaxContentLength;
		// Reached only for ETYPE.Max, giving a limit of 0.
		default:return	0;
		}
	}
	
	private void SetDefaultText()
	{
		_inputList[(int)_selectedTapType].SetDefault();
	}
	
	private void OnCursor(ChatInput.ETYPE eType)
	{
		_inputList[(int)eType].OnCursor();
	}
	
	private void OffCursor(ChatInput.ETYPE eType)
	{
		_inputList[(int)eType].OffCursor();
	}

	private string SelectedText
	{
		get
		{
			return _inputList[(int)_selectedTapType].Text;
		}
		set
		{
			_inputList[(int)_selectedTapType].Text = value;
		}
	}
	
	private void OnSwitchTab()
	{
		// An open keyboard is finished and its text processed before the fields are shown or
		// hidden.
		if (LCKeyboard.IsVisible)
			HideKeyboard();

		switch (ChatTab.SelectedTabType)
		{
		case ChatTab.ETYPE.Channel:				SwitchToChannelTab();				break;
		case ChatTab.ETYPE.Whisper:				SwitchToWhisperTab();				break;
		}
	}

	private void SwitchToChannelTab()
	{
		// The Content field is never toggled; only FriendID and Channel swap visibility.
		foreach (ChatInput i in _inputList)
		{
			if (ChatInput.ETYPE.FriendID == i.InputType)
			{
				i.gameObject.SetActive(false);
			}
			else if (ChatInput.ETYPE.Channel == i.InputType)
			{
				i.gameObject.SetActive(true);
			}
		}
	}
	
	private void SwitchToWhisperTab()
	{
		foreach (ChatInput i in _inputList)
		{
			if (ChatInput.ETYPE.FriendID == i.InputType)
			{
				i.gameObject.SetActive(true);

				if (false == string.IsNullOrEmpty(_lastFriendID))
				{
					i.Text = _lastFriendID;
				}
			}
			else if (ChatInput.ETYPE.Channel == i.InputType)
			{
				i.gameObject.SetActive(false);
			}
		}
	}
}

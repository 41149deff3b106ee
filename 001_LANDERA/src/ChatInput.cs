/*
 * A tappable chat input field. Tapping its tk2dUIItem asks the parent controller to open the
 * keyboard for this field's InputType. The controller then writes typed text through Text and
 * starts or stops the blinking cursor. Whatever the text mesh shows at Start becomes the default
 * that SetDefault restores.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatInput : MonoBehaviour
{
	public enum ETYPE
	{
		Content,
		Channel,
		FriendID,
		Max,
	}
	
	public ETYPE InputType;
	public ChatInputController Parent;
	public tk2dUIItem UIItem;
	
	[SerializeField] private DynamicText	_textMesh;
	[SerializeField] private tk2dTextMesh	_cursor;

	private string	_text		= null;
	private string	_default	= null;

	public string Text
	{
		get
		{
			if (null != _textMesh)
			{
				return _text;
			}
			return string.Empty;
		}
		set
		{
			if (null != _textMesh)
			{
				_text = value;
				_textMesh.Text = value;
			}
		}
	}
	
	private int ContextWidth
	{
		get
		{
			if (null != _textMesh)
			{
				return _textMesh.SysFontText.TextWidthPixels;
			}
			return 0;
		}
	}

	/// <summary>
	/// FriendID fields keep an entered ID and fall back to the default only when empty, so the
	/// whisper target stays visible. Every other field type is always reset.
	/// </summary>
	public void SetDefault()
	{
		if (ETYPE.FriendID == InputType)
		{
			if (string.IsNullOrEmpty(_text))
				Text = _default;
		}
		else
		{
			Text = _default;
		}
	}
	
	void Start()
	{
		_default = _textMesh.Text;

		_cursor.text = string.Empty;
	}
	
	void OnEnable()
	{
		UIItem.OnDown += SetKeyboard;
	}
	
	void OnDisable()
	{
		UIItem.OnDown -= SetKeyboard;
	}
	
	void SetKeyboard()
	{
		Parent.ShowKeyboard(InputType);
	}
	
	public void OnCursor()
	{
		// Stopping first means a repeated tap restarts the blink instead of running two loops; the
		// string name must match the one used here for StopCoroutine to find it.
		OffCursor();
		StartCoroutine("Co_Cursor");
	}
	
	public void OffCursor()
	{
		StopCoroutine("Co_Cursor");
		_cursor.text = string.Empty;
		_cursor.Commit();
	}
	
	/// <summary>
	/// Runs until OffCursor stops it. Each frame it moves the cursor to the right edge of the
	/// current text width. It flips visibility whenever more than 0.3 seconds of smoothDeltaTime
	/// have accumulated.
	/// </summary>
	IEnumerator Co_Cursor()
	{
		bool	isOn = true;
		float	flashTime = 0.3f;
		float	time = 0f;
		
		while (true)
		{
			_cursor.transform.SetLocalX((float)ContextWidth);

			if (isOn)
			{
				_cursor.text = "|";
			}
			else 
			{
				_cursor.text = string.Empty;
			}

			time	+= Time.smoothDeltaTime;
			
			if (flashTime < time)
			{
				isOn = !isOn;
				time = 0f;
			}
			
			yield return null;
		}
	}


}

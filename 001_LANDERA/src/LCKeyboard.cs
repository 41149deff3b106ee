using UnityEngine;

public static class LCKeyboard
{
	public enum EKEYBOARD_TYPE
	{
		Number,
		Text
	};

	private static TouchScreenKeyboard _keyboard;
	private static int _maxLength;

	static TouchScreenKeyboardType GetType( EKEYBOARD_TYPE type )
	{
		if( type == EKEYBOARD_TYPE.Number )
			return TouchScreenKeyboardType.NumberPad;
		else if( type == EKEYBOARD_TYPE.Text )
			return TouchScreenKeyboardType.Default;
		
		return TouchScreenKeyboardType.Default;
	}

	public static bool IsDone	{	get	{	return _keyboard == null ? true : _keyboard.done;				}	}

	public static bool IsCanceled	{	get	{	return _keyboard == null ? true : _keyboard.wasCanceled;	}	}

	public static bool IsVisible	{	get	{	return _keyboard == null ? false : _keyboard.active;		}	}
	
	public static string Text
	{
		get
		{
			if( _keyboard == null )	return string.Empty;
			if( _keyboard.text.Length > _maxLength )
				_keyboard.text = _keyboard.text.Substring( 0, _maxLength );

#if UNITY_EDITOR
            _keyboard.active = false;
#endif

			return _keyboard.text;
		}
		set
		{
			if( _keyboard == null || value == null ) return;
			if( value.Length > _maxLength )
				_keyboard.text = value.Substring( 0, _maxLength );
			else
				_keyboard.text = value;
		}
	}

	public static void Open( int maxLength, EKEYBOARD_TYPE type )
	{
		if( IsVisible == false )
		{
			_keyboard = TouchScreenKeyboard.Open( string.Empty, GetType(type), false, false, false );
		}
		
		_maxLength = maxLength;
	}

	public static void Close()
	{
		_keyboard.active = false;
		_keyboard = null;
	}
}

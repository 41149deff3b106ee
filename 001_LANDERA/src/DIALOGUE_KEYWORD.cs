/*
 * Builds per-talker dialogue key strings by appending a fixed suffix to the talker name, keeping
 * each result in its own static dictionary so repeat lookups return the stored string until Clear
 * empties all three.
 */
using UnityEngine;
using System.Collections.Generic;

public static class DIALOGUE_KEYWORD
{
	public const string kNONE_TITLE		= "NONE";
	public const string kDEFAULT		= "DEFAULT";
	public const string kTALKER_NAME 	= "talker_name";
	public const string kTALKER_DESC 	= "talker_desc";
	public const string kTALKER_VOICE 	= "talker_voice";
	public const string kCHA_FOCUS_ON 	= "cha_focus_on";
	public const string kCHA_FOCUS_OFF 	= "cha_focus_off";
	
	public const string kPLAYER_NAME  	= "PLAYER_NAME";
	
	static Dictionary<string, string>		_actionCache 	= new Dictionary<string, string>();
	static Dictionary<string, string>		_destCache 		= new Dictionary<string, string>();
	static Dictionary<string, string> 		_textureCache	= new Dictionary<string, string>();

	
	public static string ACTION(string talker)
	{
		// For talker "Bob" the first call stores and returns "Bob_action"; a null talker throws
		// because Dictionary rejects null keys.
		if (!_actionCache.ContainsKey(talker))
		{
			_actionCache.Add(talker, string.Format("{0}_action", talker));
		}
		 
		return _actionCache[talker];
	}
	
	public static string	DESTINATION(string talker)
	{
		if (!_destCache.ContainsKey(talker))
		{
			_destCache.Add(talker, string.Format("{0}_dest", talker));
		}
		 
		return _destCache[talker];
	}
	
	/// <summary>
	/// Yields "Bob_texture" for "Bob", using the same cache-then-return pattern as ACTION and
	/// DESTINATION.
	/// </summary>
	public static string TEXTURE(string talker)
	{
		if(!_textureCache.ContainsKey(talker))
		{
			_textureCache.Add(talker, string.Format("{0}_texture", talker));
			
		}
		return _textureCache[talker];
	}
	
	/// <summary>
	/// Only needed to free memory, since each rebuilt value equals the old one.
	/// </summary>
	public static void Clear()
	{
		_actionCache.Clear();
		_destCache.Clear();
		_textureCache.Clear();
	}
}

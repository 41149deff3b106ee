/*
 * Represents one button in the chat tab bar. Pressing it writes its TabType into the shared static
 * SelectedTabType and asks the parent bar to refresh every tab. OnTab and OffTab swap the enabled
 * and disabled layers and move the label between y 25 and 20.
 */
using UnityEngine;

public class ChatTab : MonoBehaviour {

	public enum ETYPE
	{
		Channel,
		Whisper,
		Max,
	};

	public ETYPE TabType;

	public ChatTabbarController Parent;

	[SerializeField] tk2dUIItem _UIItem;
	[SerializeField] tk2dTextMesh _text;

	[SerializeField] GameObject	_enableLayer;
	[SerializeField] GameObject _disableLayer;

	/// <summary>
	/// Static, so every tab and each scroll controller reads the same selection.
	/// </summary>
	public static ETYPE SelectedTabType = ETYPE.Channel;


	public string Default;

	
	public string Text
	{
		get
		{
			if( _text != null )
				return _text.text;
			return string.Empty;
		}
		set
		{
			if( _text != null )
			{
				_text.text = value;
				_text.Commit();
			}
		}
	}

	void OnEnable()		{	_UIItem.OnDown += SelectedTabbar;	}
	void OnDisable()	{	_UIItem.OnDown -= SelectedTabbar;	}

	
	void Start()
	{
		// Keeps the label text set in the scene before any renaming.
		Default = _text.text;
	}
	public void OnTab()
	{
		_disableLayer.SetActive( false );
		_enableLayer.SetActive( true );
		_text.transform.localPosition = new Vector3( _text.transform.localPosition.x, 25, _text.transform.localPosition.z );
	}
	public void OffTab()
	{
		_enableLayer.SetActive( false );
		_disableLayer.SetActive( true );
		_text.transform.localPosition = new Vector3( _text.transform.localPosition.x, 20, _text.transform.localPosition.z );
	}

	void SelectedTabbar()
	{
		// Pressing the already selected tab does nothing.
		if( TabType != SelectedTabType )
		{
			SelectedTabType = TabType;
			Parent.SetTab();
		}
	}
}

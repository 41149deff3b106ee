/*
 * A plain text segment that shows localized text, or the raw content when the lookup is empty, and
 * takes its size from the text's pixel dimensions. Its collider is disabled at top depth;
 * otherwise it is fitted to the text.
 */
using UnityEngine;

public class ChatObject_Text : ChatObject_Base
{
	[SerializeField] private DynamicText _content;

	public override void Set(ChatSegmentDefinition def)
	{
		Def = def;
		
		string text = DynamicTextLocaleDefinition.GetCurrentLocaleText(Def.Content);

		// An empty lookup result, for example content that is not a locale key, shows the content
		// as is.
		if (string.IsNullOrEmpty (text))
		{
			text = def.Content;
		}
    
		_content.Text = text;

		if (ChatManager.IsTopDepth)
		{
			if (null != collider)
			{
				collider.enabled = false;
			}
		}
		else 
		{
			FixColliderBounds();
		}
	}
	
	public override float GetWidth()
	{
		return _content.SysFontText.TextWidthPixels;
	}
	
	public override float GetHeight()
	{
		return _content.SysFontText.TextHeightPixels;
	}
}

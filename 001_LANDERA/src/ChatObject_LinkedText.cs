/*
 * A linked-text segment. It shows the localized text for the content key, falling back to the raw
 * content, and stretches the underline to the full width. At top depth it disables the collider
 * and hides the underline; otherwise it fits the collider to the text.
 */
using UnityEngine;

public class ChatObject_LinkedText : ChatObject_Base
{
	[SerializeField] private DynamicText _content;
	[SerializeField] private tk2dSlicedSprite _underline;
	
	[SerializeField] private tk2dSlicedSprite _star;
	
	public override void Set(ChatSegmentDefinition def)
	{
		Def = def;

		string text = DynamicTextLocaleDefinition.GetCurrentLocaleText(Def.Content);

		if (string.IsNullOrEmpty (text))
		{
			text = def.Content;
		}
    
		_content.Text = text;
		
		_underline.dimensions = new Vector2(GetWidth(), 1);

		if (ChatManager.IsTopDepth)
		{
			if (null != collider)
			{
				collider.enabled = false;
			}
			
			_underline.gameObject.SetActive(false);
		}
		else
		{
			FixColliderBounds();
		}
	}
	
	public override float GetWidth()
	{
		if (_star != null)
		{
			// With a star, width is the star's bounds width plus the text's pixel width.
			return _star.renderer.bounds.size.x + _content.SysFontText.TextWidthPixels;
		}
		
		return _content.SysFontText.TextWidthPixels;
	}
	
	
	public override float GetHeight()
	{
		if (_star != null)
		{
			// Compares the star's half-height, its extents, with the full text height.
			return Mathf.Max(_star.renderer.bounds.extents.y, _content.SysFontText.TextHeightPixels);
		}
		
		return _content.SysFontText.TextHeightPixels;
	}
}

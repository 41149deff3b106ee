/*
 * A text segment with an underline sprite, 2.5 units tall, sized to the text width after base
 * setup.
 */
using UnityEngine;

public class ChatObject_UnderlineText : ChatObject_Text
{
	[SerializeField] private tk2dSlicedSprite _underline;

	public override void Set(ChatSegmentDefinition def)
	{
		base.Set(def);

		_underline.dimensions = new Vector2(GetWidth(), 2.5f);
	}
}

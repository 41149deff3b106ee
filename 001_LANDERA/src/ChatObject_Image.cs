/*
 * An image segment whose size is its sprite renderer's bounds, twice the extents on each axis; Set
 * only assigns Def.
 */
using UnityEngine;

public class ChatObject_Image : ChatObject_Base
{
	[SerializeField] private tk2dSprite _image;
	
	public override void Set(ChatSegmentDefinition def)
	{
		Def = def;
	}
	
	public override float GetWidth()
	{
		return _image.renderer.bounds.extents.x * 2;
	}
	
	public override float GetHeight()
	{
		return _image.renderer.bounds.extents.y * 2;
	}
}

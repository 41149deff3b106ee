/*
 * Shows sprButton's pressed sprite while a touch is held on the button, and its normal sprite
 * otherwise.
 */
using UnityEngine;

public class SpriteButtonController : ButtonBaseController
{
	public tk2dBaseSprite sprButton;		// ボタンを押すと変化させるスプライト.
	
	public string    downSpriteName;	// SlicedSpriteのボタン画像名.
	protected int downSpriteId;			// 下がっている状態の画像ID.
	protected int normalSpriteId;		// 通常状態のspriteID.

	protected virtual void Awake()
	{
		// Falls back to the sprite on this GameObject. The sprite current at Awake becomes the
		// normal one; with no downSpriteName, the pressed sprite is the normal one too.
		if (this.sprButton == null) this.sprButton	= this.gameObject.GetComponent<tk2dBaseSprite>();
		this.normalSpriteId	= this.sprButton.spriteId;
		if (this.downSpriteName == null) {
			this.downSpriteId	= this.normalSpriteId;
		} else {
			this.downSpriteId	= this.sprButton.GetSpriteIdByName(this.downSpriteName);
		}
	}

	public override void ActiveButton (ButtonBaseDelegate func = null)
	{
		base.ActiveButton (func);
		this.sprButton.SetSprite(this.normalSpriteId);
		// The normal sprite is set both here and when a touch finishes, whether or not the touch
		// was a click.
		OnBeganTouch			+= HandleBeganTouch;
		OnFinishedTouch			+= HandleFinishedTouch;
	}

	void HandleBeganTouch (ButtonBaseController btn)
	{
		this.sprButton.SetSprite(downSpriteId);
	}

	void HandleFinishedTouch (bool is_click)
	{
		this.sprButton.SetSprite(normalSpriteId);
	}

    protected override void HandleClick()
    {

    }
}

/*
 * Contentless popup that only removes itself from the popup list on Exit.
 */
using UnityEngine;

public class SimpleInputBlock : Popup
{
	public override void Init ()
	{
	}
	
	public override void Exit ()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
}

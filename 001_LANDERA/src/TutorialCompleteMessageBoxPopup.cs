/*
 * A message popup whose help button opens the settings popup and then closes it, while OK only
 * closes it.
 */
using UnityEngine;

public class TutorialCompleteMessageBoxPopup : Popup
{
	public override void Init()
	{
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}

	public void BtnHelp()
	{
		PopupUIManager.Shared.CreatePopup(PopupType.Setting);
		Exit();
	}

	public void BtnOk()
	{
		Exit();
	}
}

/*
 * Credits popup with no setup; Exit only removes it from the popup list.
 */
using UnityEngine;

public class CreditsUIManager : Popup {

    #region Methods

	public override void Init () {
	}
	
	public override void Exit () {
		PopupUIManager.Shared.ListPop(this);
	}
	#endregion
}

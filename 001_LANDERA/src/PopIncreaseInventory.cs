/*
 * Popup with title, description and price text whose OK and cancel buttons play a sound and pass
 * PopupResult.OK or PopupResult.CANCEL to OnClose subscribers. Exit clears those subscribers, then
 * removes the popup through PopupUIManager.
 */
using UnityEngine;

public class PopIncreaseInventory : Popup
{
	public tk2dTextMesh txtTitle;
	public tk2dTextMesh txtDescription;
	public tk2dTextMesh txtPrice;

	public event PopupResultDelegate OnClose;

	public override void Init() {}
	public override void Exit()
	{
		OnClose = null;
		PopupUIManager.Shared.ListPop(this, true);
	}
	public override void Dispose(){
		base.Dispose();
	}

	void Awake()
	{
	}

	
	void Start()
	{
	}
	
	void btn_ok_OnClickHandler()
	{
		AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
		if (OnClose != null) OnClose(this, PopupResult.OK);
	}
	
	void btn_cancel_OnClickHandler()
	{
		AudioManager.Shared.Play("SND_MESSAGE_CANCEL", false);
		if (OnClose != null) OnClose(this, PopupResult.CANCEL);
	}
}

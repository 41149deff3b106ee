/*
 * Single-button notice popup. Init wires the OK button to raise OnClose with OK, and the title and
 * message setters write and commit their text meshes. Start localizes the button label, and
 * Dispose releases the button and clears subscribers. Closing the popup is left to whoever handles
 * OnClose.
 */
using UnityEngine;

public class ShopGetConfirmUI : Popup {

	public Transform tmBtnOk;
	public tk2dTextMesh txtOk;
	public tk2dTextMesh txtTitle;
	public tk2dTextMesh txtMessage;
	public tk2dSprite spriteItem;

	protected Vector3 posDefaultOk;
	
	public event PopupResultDelegate OnClose;

	private string titleStr = null;
	private string messageStr = null;

	public SpriteButtonController BtnOk{
		get{
			return tmBtnOk.GetComponent<SpriteButtonController>();
		}
	}
	
	public override void Init()
	{
		if (BtnOk != null)
		{
			// Init must run before the OK button reacts, because the handler is attached only
			// here.
			BtnOk.OnClick += btn_ok_OnClickHandler;
			BtnOk.ActiveButton(null);
		}
	}
	
	void btn_ok_OnClickHandler (ButtonBaseController btn)
	{
		AudioManager.Shared.Play("SND_MESSAGE_CHECK");

		if (OnClose != null)
			OnClose(this, PopupResult.OK);
	}
	
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}

	public string TitleStr {
		get{
			return titleStr;
		}
		set{
			titleStr = value;
			this.txtTitle.text = TitleStr;
			this.txtTitle.Commit();
		}
	}

	public string MessageStr {
		get{
			return messageStr;
		}
		set{
			messageStr = value;
			this.txtMessage.text = MessageStr;
			this.txtMessage.Commit();
		}
	}

	void Awake(){
		posDefaultOk = tmBtnOk.localPosition;
	}

	void Start(){
		txtOk.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
		txtOk.Commit();
	}
	
	public override void Dispose()
	{
		base.Dispose();
		
		if( BtnOk != null )
		{
			BtnOk.Dispose();
		}
		OnClose = null;
	}
}

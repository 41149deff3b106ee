/*
 * Popup that sells a player-name change. Set shows the price and stores the item id. Update shows
 * the confirm button only while the input has text. Btn_Confirm sends a "buy" request with the
 * item id and the typed name, and opens NickNameConfirmUI if it succeeds.
 */
using UnityEngine;
using System.Collections;

public class NickNameChangeUI : Popup
{
	[SerializeField]
	private DynamicTextInput textInput;
	
	[SerializeField]
	private GameObject _btn_confirm;

	[SerializeField]
	private GameObject _lock_confirm;

	[SerializeField]
	private tk2dTextMesh	_price;

	[SerializeField]
	private tk2dTextMesh	_disprice;
	
	private string _newNickname;
	private string _itemid;
	
	public override void Init()
	{
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}
	
	public void Set( int price, string itemid )
	{
		_price.text = price.ToString();
		_disprice.text = price.ToString();
		_itemid = itemid;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// This runs every frame, so an empty input shows the locked button instead of the confirm
		// button. That includes an input cleared after a failed request.
		if( textInput.Text.Length > 0 )
		{
			_btn_confirm.SetActive(true);
			_lock_confirm.SetActive(false);
		}
		else
		{
			_btn_confirm.SetActive(false);
			_lock_confirm.SetActive(true);
		}
	}
	
	public void Btn_Confirm()
	{
		_btn_confirm.SetActive(false);
		_lock_confirm.SetActive(true);
		
		// The name is stored in a field so the success callback can pass the same text to the
		// confirm popup.
		_newNickname = textInput.Text;
		textInput.enabled = false;
		
		System.Collections.Hashtable data = NetHelper.PlayerIdParam;
		data.Add("itemid", _itemid);
		data.Add("playername", _newNickname);
		
		NetCommunicator.NewRequest("buy", data, "GetCoupon", null, (res)=>{
			if (res.IsSucceed == true){
				
				NickNameConfirmUI confirmui = PopupUIManager.Shared.CreatePopup(PopupType.NickNameConfirmUI, true).GetComponent<NickNameConfirmUI>();
				confirmui.Set(_newNickname);
				
			}else{
				// 실패
				textInput.Text = string.Empty;
				textInput.enabled = true;
			}
		}).Call();
	}
	
	public void Btn_Exit()
	{
		Exit();
	}
}

/*
 * Coupon entry popup. The input is forced to upper case, and the confirm button is enabled only
 * while text is present. Confirming sends a check_coupon request with the player ID parameters and
 * closes the popup at once.
 */
using UnityEngine;
using System.Collections;

public class CouponUI : Popup {

    #region Methods

    [SerializeField]
    private tk2dUITextInput textInput = null;
    [SerializeField]
    private GameObject _btn_confirm;
    [SerializeField]
    private GameObject _lock_confirm;
	public override void Init () {
	}
	
	public override void Exit () {
		PopupUIManager.Shared.ListPop(this);
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
		// Runs every frame, so typed text is upper-cased as it is entered. An empty field swaps
		// the button for its locked version.
		textInput.Text = textInput.Text.ToUpper();
		if(textInput.Text.Length>0) 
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
	
	#endregion
    public void Handle_TextChange() 
    {
        
    }

    public void Btn_Confirm() 
    {
        _btn_confirm.SetActive(false);
        _lock_confirm.SetActive(true);
        textInput.enabled = false;
        // Only success is handled in the callback, by opening a confirmation message; a failed
        // response shows nothing from here.
        Hashtable dic  = NetHelper.PlayerIdParam;
        dic.Add("coupon", textInput.Text);
        NetCommunicator.NewRequest("check_coupon", dic, "GetCoupon", null, (NetCommunicator.Response res) => { 
            if(res.IsSucceed){
                ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_COUPON_SUCCESS_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_COUPON_SUCCESS_DESC"),TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM);
            }
        }).Call();
        Debug.Log("SEND COUPON CODE:" +textInput.Text);
        // The popup closes right after the request is sent, before any reply arrives.
        Exit();
    }

    void handleResponse(NetCommunicator.Response res) 
    {
    }

    public void Btn_Exit()
    {
        Exit();
        
    }
}

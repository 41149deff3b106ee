/*
 * First-login popup that offers social, guest or transfer login. Init registers the instance as
 * Shared and sets which buttons show. Exit marks the first login as done in PlayerPrefs, asks
 * RemoteDataLoader for notices and player data, and then pops itself.
 */
using UnityEngine;

public class LoginUI_New : Popup
{
	private static LoginUI_New _shared = null;
	
	
	public GameObject _btnFaceBook;
	public GameObject GooglePLoginBtn;
	public GameObject GameCenterLoginBtn;
	public GameObject Block;
	
	/// <summary>
	/// Null until Init runs, and null again after the object is destroyed.
	/// </summary>
	public static LoginUI_New Shared									 
	{
		get 
		{
			return _shared;
		}
	}
	
	

	
	
	public override void Init ()
	{

		_shared = this;
		GooglePLoginBtn.SetActive(true);
		GameCenterLoginBtn.SetActive(false);

		if (PELNOLIOCustom.IsChinaOpenMarket()) {
			GooglePLoginBtn.SetActive(false);
			_btnFaceBook.SetActive(false);
		} else {
			_btnFaceBook.SetActive(true);
		}

	}
	
	public override void Exit ()
	{
		PlayerPrefs.SetInt("FirstLogin", 1); 
		RemoteDataLoader.Shared.GetNotice();
		RemoteDataLoader.Shared.LoadPlayerData();
		
		PopupUIManager.Shared.ListPop(this, true);
		
	}

	void OnDestroy()
	{
		_shared = null;
	}

	
	
	// 로그인 Funcion //

	public void FaceBookLogin()
	{
		Block.SetActive (true);
		LSHSPController.Shared.FirstLogin (HSPCore.HSPMappingType.FACEBOOK);
	}
	
	public void GooglePLogin()
	{
		Block.SetActive (true);
		LSHSPController.Shared.FirstLogin (HSPCore.HSPMappingType.GOOGLE);
	}
	
	public void GameCenterLogin()
	{
		
	}

	public void GuestLogin()
	{
		// Guest login asks for the ad-push agreement and then leaves through Exit, so the
		// first-login flag and data loads happen as on any exit.
		LSHSPController.Shared.alertAdPushAgreement ();
		Exit ();
	}
	
	public void Transfer()
	{	
		TransferLoginUI manager = PopupUIManager.Shared.CreatePopup(PopupType.TransferLoginUI, true).GetComponent<TransferLoginUI>();
	}
	
	// 로그인 Funcion //

	
}

/*
 * Popup offering account-transfer logins; each login button raises the Block object and starts
 * LSHSPController's transfer login, and the static DisableBlock hides Block again through the
 * instance kept by Awake.
 */
using UnityEngine;


public class TransferLoginUI : Popup {
    public GameObject GooglePLoginBtn;
    public GameObject GameCenterLoginBtn;
    public GameObject Block;
	private static TransferLoginUI _shared = null;

    public static void DisableBlock()
    { 
        if (_shared != null) _shared.Block.SetActive(false);
    }
	
	
	private void Awake()
	{
		_shared = this;
	}
	
	private void OnDestroy()
	{
		// Cleared only if it still points here, so a newer instance's registration survives.
		if (_shared == this)
			_shared = null;
	}
	
	public override void Init( )
	{
		checkDevice();
	}
	
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop( this, true);
	}
	
	public void FaceBookLogin () {
        Block.SetActive(true);
		LSHSPController.Shared.TransferLogin(HSPCore.HSPMappingType.FACEBOOK);
	}

    public void GooglePLogin()
    {
        Block.SetActive(true);
        LSHSPController.Shared.TransferLogin(HSPCore.HSPMappingType.GOOGLE);
    }

    public void GameCenterLogin()
    {
    }

    public void checkDevice()
    {
        // Only the Google button is shown; the Game Center one stays hidden.
        GooglePLoginBtn.SetActive(true);
        GameCenterLoginBtn.SetActive(false);
    }
	
}

/*
 * Popup that shows the previous account's info and, on confirm, queues the current ID for deletion
 * and logs out with FirstLogoutAndLoginCB as the callback. The static currentId and prevId are
 * also read by AccountMappingSelectUI and AccountMappingWarningUI, so they must be set before
 * those popups act. Init sets isActive, blocks the back key and freezes the player info bar.
 */
using UnityEngine;

public class AccountMappingConfirmUI : Popup {
    public static string currentId;
    public static string prevId;
    
    [SerializeField]
    private AccountInfo prevInfo;
    public static bool isActive=false; 
    
    private static AccountMappingConfirmUI _shared = null;
    
    public static AccountMappingConfirmUI Shared
    {
        get
        {
            return _shared;
        }
    }
    
    public override void Init()
    {

        isActive = true;
        TitleSceneController.ignorebackkey = true;
        PlayerInfoBar.isupdateable = false;
        prevInfo.Set(PlayerInfo.PrevAccount);
    }

    public override void Exit()
    {
        isActive = false;
        TitleSceneController.ignorebackkey = false;
        PopupUIManager.Shared.ListPop(this);
    }
    
    void OnDestroy()
    {
        _shared = null;
    }

    private void tk2dEvent_Exit()
    {
        Exit();
        // Info-bar updates resume only on this button path; Exit alone leaves them frozen.
        PlayerInfoBar.isupdateable = true;
    }

    private void tk2dEvent_Confirm()
    {
        LSHSPController.Shared.deletePlayerID = currentId;
        HSPCore.GetInstance().Logout(new LSHSPCallbackManager.FirstLogoutAndLoginCB());
    }
}

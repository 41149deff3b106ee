/*
 * Popup that shows the previous account and, on confirm, queues the device UUID from LocalDatabase
 * for deletion, then logs out with TransferLogoutAndLoginCB as the callback. Cancelling only pops
 * the popup from the list; no shared flags or static IDs are touched here.
 */
using UnityEngine;

public class AccountTransferConfirmUI : Popup {
    public static string currentId;
    public static string prevId;
    
    [SerializeField]
    private AccountInfo prevInfo;
    public static bool isActive=false; 
    
    private static AccountTransferConfirmUI _shared = null;
    
    public static AccountTransferConfirmUI Shared
    {
        get
        {
            return _shared;
        }
    }
    
    public override void Init()
    {
            
        prevInfo.Set(PlayerInfo.PrevAccount);
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }
    
    void OnDestroy()
    {
        _shared = null;
    }

    private void tk2dEvent_Exit()
    {
        Exit();
    }

    private void tk2dEvent_Confirm()
    {
            LSHSPController.Shared.deletePlayerID = LocalDatabase.UUID;
            HSPCore.GetInstance().Logout(new LSHSPCallbackManager.TransferLogoutAndLoginCB());      
    }
}

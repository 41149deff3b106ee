/*
 * Popup that carries out the account-mapping action chosen in AccountMappingSelectUI once the
 * player goes ahead. Set(true) makes the map button delete AccountMappingConfirmUI.currentId and
 * log out. Set(false) deletes prevId and runs the mapping login, matching the select popup's
 * no-warning branches.
 */
using UnityEngine;

public class AccountMappingWarningUI : Popup {
    bool deleteid;
    public override void Init()
    {
    }
    
     public void Set(bool currentorprev)
    {
        deleteid=currentorprev;
    }
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }
    
    private void tk2dExit()
    {
        Exit();
    }
    
        private void tk2dMap()
    {
            if(deleteid)
            {
                LSHSPController.Shared.deletePlayerID = AccountMappingConfirmUI.currentId;
                HSPCore.GetInstance().Logout(new LSHSPCallbackManager.LogoutAndLoginCB());    
            }
            else
            {
                LSHSPController.Shared.deletePlayerID = AccountMappingConfirmUI.prevId;
                LSHSPController.Shared.CurrentsMappingLogin();    
            }
    }
}

/*
 * Popup that lets the player choose which of two accounts to keep, showing the current and
 * previous account side by side. Confirm opens an OK/Cancel prompt. The delegate handed to that
 * prompt picks a path from the toggle index and the two account levels. It either opens
 * AccountMappingWarningUI or acts straight away. Init and Exit set and clear the lobby inskill
 * flag and isActive as a pair.
 */
using UnityEngine;

public class AccountMappingSelectUI : Popup {
    [SerializeField]
    private AccountInfo currentInfo;
    [SerializeField]
    private AccountInfo prevInfo;
    [SerializeField]
    private tk2dUIToggleButtonGroup toggleGroup;
    public static bool isActive=false;

    public override void Init()
    {

        LobbyUIManager.Shared.inskill=true;
        isActive = true;
        PlayerInfoBar.isupdateable = false;
        currentInfo.Set(PlayerInfo.Shared);
        prevInfo.Set(PlayerInfo.PrevAccount);
    }

    public override void Exit()
    {
        isActive = false;
                LobbyUIManager.Shared.inskill=false;
        PopupUIManager.Shared.ListPop(this);
    }

    void Update()
    {
        // Escape hands closing to PopupUIManager.ExitPopup instead of calling Exit directly.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            PopupUIManager.Shared.ExitPopup();
        }
    }

    private void tk2dEvent_Exit()
    {
        Exit();
        // Info-bar updates resume only on this button path; Exit alone leaves them off.
        PlayerInfoBar.isupdateable = true;
    }

    private void tk2dEvent_Confirm()
    {
        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATALOAD_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATALOAD_POPUP_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHOOSE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
            SimpleMessageBoxPopup.Style.OK_CANCEL, delegate()
            {
                // Index 0 deletes currentId and logs out; any other index deletes prevId and runs
                // the mapping login. The warning popup appears only when the account to be deleted
                // has the higher level, e.g. index 0 with current level 30 and previous level 20.
                // Equal levels never warn.
                if (toggleGroup.SelectedIndex == 0)
                {
                if(PlayerInfo.Shared.Level>PlayerInfo.PrevAccount.Level)
                {
                    AccountMappingWarningUI popup = PopupUIManager.Shared.CreatePopup(PopupType.AccountMappingWarningUI).GetComponent<AccountMappingWarningUI>();
                    popup.Set(true);  
                }                                     
                else
                {
                    Debug.Log("#dev acclog loaddata case 551499");
                    // The load-data log request is not awaited; logout starts right away whether
                    // it later succeeds or fails.
                    AccountLogRequests.acclogLoadData(AccountMappingConfirmUI.currentId, delegate(){
                        Debug.Log("#dev acclog loaddata case 551499 success");
                        }, delegate(){
                        Debug.Log("#dev acclog loaddata case 551499 fail. Saving");
                        }, true);
                    LSHSPController.Shared.deletePlayerID = AccountMappingConfirmUI.currentId;
                    HSPCore.GetInstance().Logout(new LSHSPCallbackManager.LogoutAndLoginCB()); 
                }
                }
                else
                {                                       
            
                if(PlayerInfo.Shared.Level<PlayerInfo.PrevAccount.Level)
                {
                    AccountMappingWarningUI popup = PopupUIManager.Shared.CreatePopup(PopupType.AccountMappingWarningUI).GetComponent<AccountMappingWarningUI>();
                    popup.Set(false);
                }
                else
                {
                    LSHSPController.Shared.deletePlayerID = AccountMappingConfirmUI.prevId;
                    LSHSPController.Shared.CurrentsMappingLogin();
                }
                      
        }
            }
        );
    }
}

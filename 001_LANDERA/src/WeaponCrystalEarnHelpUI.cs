/*
 * Help popup for getting weapon crystals, with buttons that go to the soul screen or to weapon
 * management, or simply close it.
 */
using UnityEngine;

public class WeaponCrystalEarnHelpUI : Popup
{
    #region Overrider
    public override void Init()
    {

    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }
    #endregion

    private void tk2dEvent_Exit()
    {
        Exit();
    }

    private void tk2dEvent_GoToSoul()
    {
        // When the soul screen is not already open, all popups close and the lobby opens it;
        // otherwise only this popup closes, which returns to the open screen.
        if (SoulSelectUI.Shared == null)
        {
            PopupUIManager.Shared.AllExitPopup();
            LobbyUIManager.Shared.tk2dEvent_Soul();
        }
        else
            Exit();
    }

    private void tk2dEvent_GoToWeaponManage()
    {
        // While the tutorial cutscene cannot yet be skipped, a lock message is shown and weapon
        // management is not opened.
        if(CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_CONTENTST.ToString(), ECUTSCENE_TIMING.AT_LOBBY) == false)
        {
            // 튜토리얼 중
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_WEAPON");
            return;
        }

        PopupUIManager.Shared.AllExitPopup();
        PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI, false);
    }

    private void CreatePopup(string titleID, string messageID)
    {
        // Confirm-style message box with localized title, message and button labels, and no
        // handler on either button.
        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText(titleID),
                                             TextLocaleDefinition.GetCurrentLocaleText(messageID),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                             SimpleMessageBoxPopup.Style.CONFIRM,
                                             ServerError.ErrorHandler.None,
                                             ServerError.ErrorHandler.None,
                                             null);
    }
}

/*
 * Help popup whose buttons lead either to raid selection or to weapon management. Raid selection
 * closes every popup and opens it from the lobby, unless a SoulSelectUI already exists, in which
 * case only this popup closes. Weapon management stays locked behind a notice until the named
 * tutorial cutscene can be skipped in the lobby, and otherwise closes every popup and opens the
 * manager.
 */
using UnityEngine;

public class WeaponIronEarnHelpUI : Popup
{
    public override void Init()
    {
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }

    void tk2dEvent_Exit()
    {
        Exit();
    }

    void tk2dEvent_GoToSoul()
    {
        // 레이드 선택 화면에서 사용
        if (SoulSelectUI.Shared == null) 
        {
            // 팝업들 다 UI 끄고 
            PopupUIManager.Shared.AllExitPopup();
            LobbyUIManager.Shared.tk2dEvent_RaidSelect();
        }
        else
        {
            // A SoulSelectUI is already present, so closing this popup alone returns to it.
            Exit();
        }
    }

    void tk2dEvent_GoToWeaponManage()
    {
        // 잠금 중일 때 잠금 팝업
        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_CONTENTST.ToString(), ECUTSCENE_TIMING.AT_LOBBY))
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_WEAPON");
            return;
        }

        // 팝업들 다 UI 끄고 
        PopupUIManager.Shared.AllExitPopup();
        PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI);
    }

    /// <summary>
    /// Builds a localized message box in CONFIRM style through the server error popup helper, with
    /// fixed check and cancel button labels.
    /// </summary>
    private void CreatePopup(string titleID, string messageID)
    {
        ServerError.CreateErrorPopup(
             TextLocaleDefinition.GetCurrentLocaleText(titleID),
             TextLocaleDefinition.GetCurrentLocaleText(messageID),
             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
             SimpleMessageBoxPopup.Style.CONFIRM);
    }
}

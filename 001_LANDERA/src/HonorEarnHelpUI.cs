/*
 * Popup with three shortcut buttons that go to the dungeon, party and PvP screens. Each button
 * first checks that its tutorial cutscene can be skipped in the lobby and otherwise shows a lock
 * message. When unlocked, it closes every popup and opens the target screen; the dungeon and PvP
 * screens are opened only after their server request succeeds.
 */
using UnityEngine;

public class HonorEarnHelpUI : Popup
{
    public override void Init() { }
    public override void Exit()
    {
        // Only removes this popup from the popup manager's list; the shortcut buttons close every
        // popup through AllExitPopup.
        PopupUIManager.Shared.ListPop(this);
    }

    private void tk2dEvent_Exit()
    {
        Exit();
    }

    private void tk2dEvent_GoToDungeon()
    {
        //명예의 전당 튜토 끝나기 전에는 던전으로 갈 수 없다.
        if (CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_DOC.ToString(), ECUTSCENE_TIMING.AT_LOBBY) == false)
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_DOC");
            return;
        }

        // All popups close before the request is sent, so when it fails no popup is left open.
        PopupUIManager.Shared.AllExitPopup();

        NetCommunicator.NewRequest
        (
            "get_dungeon",
            NetHelper.PlayerIdParam,
            "get_dungeon",
            null,
            res =>
            {
                if (res.IsSucceed)
                {
                    DungeonMeta _ui = PopupUIManager.Shared.CreatePopup(PopupType.DungeonMeta).GetComponent<DungeonMeta>();
                    // SetViews(true) is called on the dungeon screen right after it is created.
                    _ui.SetViews(true);
                }
            }
        ).Call(true);
    }

    private void tk2dEvent_GoToPartyManage()
    {
        //명예의 전당 튜토 끝나기 전에는 파티 화면으로 갈 수 없다.
        if (CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_PARTY.ToString(), ECUTSCENE_TIMING.AT_LOBBY) == false)
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_PARTY");
            return;
        }

        PopupUIManager.Shared.AllExitPopup();

        PopupUIManager.Shared.CreatePopup(PopupType.Party);
    }

    private void tk2dEvent_GoToPVP()
    {
        // 명예의 전당 튜토 끝나기 전에는 PvP 화면으로 갈 수 없다.
        if (CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_PVP.ToString(), ECUTSCENE_TIMING.AT_LOBBY) == false)
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_PVP");

            return;
        }

        PopupUIManager.Shared.AllExitPopup();

        NetCommunicator.NewRequest
        (
            "get_pvp_playerinfo",
            NetHelper.PlayerIdParam,
            "getpvpplayerinfo",
            null,
            res =>
            {
                if (res.IsSucceed)
                {
                    PopupUIManager.Shared.CreatePopup(PopupType.PvPUI);
                }
            }
        ).Call(true);

        // Runs as soon as the request is sent, without waiting for the reply, so it happens
        // whether or not the PvP screen opens.
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.WEEKLY_RANK);
    }

    private void CreatePopup(string titleID, string messageID)
    {
        // Uses the CONFIRM style and passes both the check and cancel labels, with each text
        // looked up in the current locale.
        ServerError.CreateErrorPopup
        (
            TextLocaleDefinition.GetCurrentLocaleText(titleID),
            TextLocaleDefinition.GetCurrentLocaleText(messageID),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
            SimpleMessageBoxPopup.Style.CONFIRM
        );
    }
}

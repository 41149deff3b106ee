/*
 * Popup where the player types a room number to create a private raid game. On a valid number it
 * starts the game for the current raid stage, puts RaidUI into its waiting state and closes. A
 * static Shared reference lets other code reach the open instance; it is cleared on Exit and on
 * destroy.
 */
using LANDERA.Multi;
using UnityEngine;

public class RaidRoomSelect : Popup
{
    private static RaidRoomSelect _shared;
    [SerializeField] private tk2dUITextInput textInput;
    [SerializeField] private GameObject _btn_confirm;
    [SerializeField] private GameObject _lock_confirm;

    public static RaidRoomSelect Shared
    {
        get { return _shared; }
        set { _shared = value; }
    }
    public override void Init()
    {
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
        _shared = null;
    }

    public void Handle_TextChange()
    {
    }

    /// <summary>
    /// Called when the room is full: shows an error, leaves the room and re-enables input so
    /// another number can be tried.
    /// </summary>
    public void Handle_FullError()
    {
        // 이미 인원이 가득참
        // 버튼 활성화 
        ServerError.CreateErrorPopup(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_FULL_TITLE"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_FULL_DESC"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
            SimpleMessageBoxPopup.Style.CONFIRM
        );

        MultiManager.LeaveRoom();
        textInput.enabled = true;
    }

    public void Btn_Confirm()
    {
        // Input stays disabled while the number is handled; it is re-enabled and cleared when
        // CheckText rejects the number.
        textInput.enabled = false;

        var sessionNum = CheckText(textInput.Text);
        if (sessionNum != -1)
        {
            var _chapteritem = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(
                RaidUI.Shared._stagedef.ChapterID);

            // Packs chapter and stage priority as chapter × 10 + stage, so chapter 2, stage 5
            // gives 25.
            var _stageinfo = _chapteritem.Priority*10 + RaidUI.Shared._stagedef.Priority;
            MultiManager.CreatePrivateGame(sessionNum,_stageinfo);

            RaidUI.Shared.HandleSetWaiting();
            RaidUI.Shared._sessionNum = sessionNum;
            Exit();
        }
        else
        {
            textInput.enabled = true;
            textInput.Text = string.Empty;
        }
    }

    /// <summary>
    /// Returns the room number, or -1 after an error popup when the text does not parse as an int
    /// (including values too large for one) or falls outside 1 to 999999; both "0" and "1000000"
    /// give -1.
    /// </summary>
    private int CheckText(string text)
    {
        int n;
        if (!int.TryParse(text, out n))
        {
            ServerError.CreateErrorPopup(
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_WRONG_TITLE"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_WRONG_DESC"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                SimpleMessageBoxPopup.Style.CONFIRM
            );
            n = -1;
        }
        else
        {
            if (n < 1 || n > 999999)
            {
                ServerError.CreateErrorPopup(
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_WRONG_TITLE"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_ERROR_WRONG_DESC"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                    SimpleMessageBoxPopup.Style.CONFIRM
                );
                n = -1;
            }
        }

        return n;
    }

    public void Btn_Exit()
    {
        Exit();
    }

    private void OnDestroy()
    {
        _shared = null;
    }
    public void SetInputText(string text)
    {
        textInput.Text = text;
    }

}

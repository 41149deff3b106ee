/*
 * Shows a popup that pairs a character with the lower-grade character that upgrades into it. Set
 * looks up that predecessor and shows it, or an unknown placeholder, next to the given character.
 * BtnHowToGet closes every popup and opens the party screen, unless the party tutorial cannot yet
 * be skipped; then it shows a lock message instead. Exit destroys both face sprite components
 * before popping the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectionHTGManager : Popup 
{
    [SerializeField]
    private tk2dTextMesh _fontNameBefore;
    [SerializeField]
    private tk2dTextMesh _fontNameAfter;
    [SerializeField]
    private tk2dSprite _sprBefore;
    [SerializeField]
    private tk2dSprite _sprAfter;
    [SerializeField]
    private GameObject _goUnknown;
    [SerializeField]
    private GameObject _goSprUnit;
    [SerializeField]
    private StarSetting _starBefore;
    [SerializeField]
    private StarSetting _starAfter;
    [SerializeField]
    private tk2dTextMesh _fontDesc;

    public override void Init()
    {
    }

    public override void Exit()
    {
        Object.DestroyImmediate(_sprBefore);
        _sprBefore = null;
        Object.DestroyImmediate(_sprAfter);
        _sprAfter = null;
        PopupUIManager.Shared.ListPop(this, true);
    }

    /// <summary>
    /// Finds the predecessor by scanning every definition for an upgradeTargetCharacterID that
    /// equals after.keyname. If several match, the last one in the array wins.
    /// </summary>
    public void Set(BattleCharacterDefinition after)
    {
        BattleCharacterDefinition before = null;
        BattleCharacterDefinition[] bList = LocalDatabase.Shared.GetDefinitions<BattleCharacterDefinition>();
        foreach (BattleCharacterDefinition b in bList)
        {
            if (b.upgradeTargetCharacterID == after.keyname) before = b;
        }
        // battle unit UI (tk2dSprite)
        if (before == null)
        {
            // With no predecessor, the left side shows a class-based placeholder name, the unknown
            // graphic and one star fewer than the target.
            _fontNameBefore.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_GRADEUP_PREV"), TextLocaleDefinition.GetCurrentLocaleText(after.battleClass.name));
            _goUnknown.SetActive(true);
            _goSprUnit.SetActive(false);
            _starBefore.SetStar(after.grade - 1, StarSetting.Anchor.Center);
            _fontDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_GRADEUP_INFO_DESC_1");
        }
        else
        {
            _fontNameBefore.text = TextLocaleDefinition.GetCurrentLocaleText(before.name);
            // Switches to the face collection at index 0 only when needed, so the later SetSprite
            // by name looks the name up in that collection.
            if(!_sprBefore.UsesSpriteCollection(ResourceManager.Shared.AllFaceCollection))
            {
                _sprBefore.SetSprite(ResourceManager.Shared.AllFaceCollection, 0);
            }
            _sprBefore.SetSprite(before.FaceImageResourceName);
            _goUnknown.SetActive(false);
            _goSprUnit.SetActive(true);
            _starBefore.SetStar(before.grade, StarSetting.Anchor.Center);
            _fontDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_GRADEUP_INFO_DESC_2"), TextLocaleDefinition.GetCurrentLocaleText(before.name));
        }
        _fontNameAfter.text = TextLocaleDefinition.GetCurrentLocaleText(after.name);
        if(!_sprAfter.UsesSpriteCollection(ResourceManager.Shared.AllFaceCollection))
        {
            _sprAfter.SetSprite(ResourceManager.Shared.AllFaceCollection, 0);
        }
        _sprAfter.SetSprite(after.FaceImageResourceName);
        _starAfter.SetStar(after.grade, StarSetting.Anchor.Center);
    }

    void BtnHowToGet()
    {
        // Blocks the jump while the party tutorial cannot yet be skipped at the lobby.
        if (CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_PARTY.ToString(), ECUTSCENE_TIMING.AT_LOBBY) == false)
        {
            CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_PARTY");
            return;
        }

        PopupUIManager.Shared.AllExitPopup();
        // The party popup is created only in the callback that runs after the lobby grid move.
        LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Party, delegate()
        {
            PopupUIManager.Shared.CreatePopup(PopupType.Party, false);
        });
    }

    void BtnConfirm()
    {
        Exit();
    }

    /// <summary>
    /// Shows a localized message in CONFIRM style; both button handlers are None.
    /// </summary>
    void CreatePopup(string titleID, string messageID)
    {
        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText(titleID), TextLocaleDefinition.GetCurrentLocaleText(messageID),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM,
            ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
    }
}

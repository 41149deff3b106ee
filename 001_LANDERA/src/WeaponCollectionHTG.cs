/*
 * Shows which weapon is forged into a given weapon. Set searches the local database for the
 * predecessor of the passed weapon, then shows both weapons with name, sprite and stars, plus a
 * description that names the predecessor. The how-to-get button closes all popups and moves the
 * lobby to the forge screen; while the party tutorial cutscene cannot yet be skipped, it shows a
 * lock message instead. Exit destroys both sprite components before removing the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponCollectionHTG : Popup
{
    #region [:: Member Variable ::]
    [SerializeField]
    private tk2dTextMesh _fontNameBefore;
    [SerializeField]
    private tk2dTextMesh _fontNameAfter;

    [SerializeField]
    private tk2dSprite _sprBefore;
    [SerializeField]
    private tk2dSprite _sprAfter;


    [SerializeField]
    private StarSetting _starBefore;
    [SerializeField]
    private StarSetting _starAfter;

    [SerializeField]
    private tk2dTextMesh _fontDesc; 
    #endregion

    #region [:: Init ::]
    public override void Init()
    {
    }

    public override void Exit()
    {
        GameObject.DestroyImmediate(this._sprBefore);
        this._sprBefore = null;

        GameObject.DestroyImmediate(this._sprAfter);
        this._sprAfter = null;

        PopupUIManager.Shared.ListPop(this, true);
    }

    public void Set(BattleWeaponDefinition after)
    {
        // First pass: the first definition whose upgrade target equals the passed weapon's keyname
        // becomes the predecessor. Antique weapons met before that match are collected for the
        // fallback.
        BattleWeaponDefinition before = null;
        List<BattleWeaponDefinition> checkList = new List<BattleWeaponDefinition>();
        var weaponDefs = LocalDatabase.Shared.GetDefinitions<BattleWeaponDefinition>();
        foreach (var weaponDef in weaponDefs)
        {
            if (weaponDef.UpgradeTargetWeapon == after.keyname)
            {
                before = weaponDef;
                break;
            }
            else
            {
                if (weaponDef.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
                {
                    checkList.Add(weaponDef);
                }
            }
        }

        // The fallback runs only when no direct predecessor was found, so checkList then holds
        // every antique weapon. The first one whose target is "NEXT_LEGEND" and whose category
        // matches the passed weapon is used.
        if (before == null)
        {
            foreach (var check in checkList)
            {
                if (check.UpgradeTargetWeapon == "NEXT_LEGEND")
                {
                    if (check.category == after.category)
                    {
                        before = check;
                        break;
                    }
                }
            }
        }

        this._fontNameBefore.text = TextLocaleDefinition.GetCurrentLocaleText(before.name);
        EtcUtils.SetWeapon(this._sprBefore, before, new Vector3(0f, 0f, -0.1f));
        this._starBefore.SetStar(before.grade);

        this._fontNameAfter.text = TextLocaleDefinition.GetCurrentLocaleText(after.name);
        EtcUtils.SetWeapon(this._sprAfter, after, new Vector3(0f, 0f, -0.1f));
        this._starAfter.SetStar(after.grade);

        // The localized format string takes the predecessor's localized name as its only argument.
        this._fontDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_FORGE_INFO_DESC"), TextLocaleDefinition.GetCurrentLocaleText(before.name));
    }
    #endregion

    #region [:: SystemPopup Function ::]
    /// <summary>
    /// 촐프(건프?) 입수 방법
    /// </summary>
    void BtnHowToGet()
    {
        // Until the party tutorial cutscene can be skipped in the lobby, this shows the lock
        // message and leaves the popups open.
        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_PARTY.ToString(), ECUTSCENE_TIMING.AT_LOBBY))
        {
            this.CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_PARTY");
            return;
        }
        PopupUIManager.Shared.AllExitPopup();
        // The weapon manage popup is created in the MoveGrid callback, after the lobby move to
        // Forge.
        LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Forge, delegate
        {
            PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI, false);
        });
    }

    void BtnConfirm()
    {
        this.Exit();
    }

    private void CreatePopup(string titleID, string messageID)
    {
        // Localizes the title, message and both button captions, and uses the confirm style with
        // no handler for either button.
        ServerError.CreateErrorPopup(
            TextLocaleDefinition.GetCurrentLocaleText(titleID),
            TextLocaleDefinition.GetCurrentLocaleText(messageID),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
            SimpleMessageBoxPopup.Style.CONFIRM,
            ServerError.ErrorHandler.None,
            ServerError.ErrorHandler.None);
    }
    #endregion
}

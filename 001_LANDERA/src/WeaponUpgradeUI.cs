/*
 * Shows a popup comparing a weapon with the result of its upgrade, with the material, iron and
 * gold costs and a lock when the cost can't be met, and runs the upgrade on confirm. Set must be
 * called first. It stores the parent view and the owned weapon and finds the cost row, and every
 * later step reads these. On confirm, the code may clear the weapon from the unit holding it, then
 * sends either the one-time tutorial upgrade or the normal one. On success, both paths refresh
 * data, reload the weapon, play a cutscene and end on a result popup.
 */
using UnityEngine;
using System.Collections;

public class WeaponUpgradeUI : Popup
{
    [SerializeField]
    private tk2dSprite  _prevWeaponImage;
    [SerializeField]
    private tk2dTextMesh _prevWeaponName;
    [SerializeField]
    private StarSetting _prevWeaponGrade;
    [SerializeField]
    private tk2dSprite _prevWeaponClass;

    [SerializeField]
    private tk2dSprite _newWeaponImage;
    [SerializeField]
    private tk2dTextMesh _newWeaponName;
    [SerializeField]
    private StarSetting _newWeaponGrade;
    [SerializeField]
    private tk2dSprite _newWeaponClass;

    [SerializeField]
    private tk2dTextMesh _effectDesc;
    [SerializeField]
    private tk2dTextMesh _pieceCost;
    [SerializeField]
    private tk2dTextMesh _ironCost;
    [SerializeField]
    private tk2dTextMesh _goldCost;

    [SerializeField]
    private tk2dSprite _matIcon;
    [SerializeField]
    private tk2dSlicedSprite _goldBG;

    [SerializeField]
    private tk2dTextMesh _goldCost_lock;
    [SerializeField]
    private tk2dSlicedSprite _goldBG_lock;
    [SerializeField]
    private GameObject _lock;

    /// <summary>
    /// Callback that closes the running upgrade cutscene. Both SetUpgradeConfirm methods store it,
    /// and the result popup calls it or is given it.
    /// </summary>
    private VoidDelegate onConfirm;

    private WeaponUpgradeCostData CostData
    {
        get;
        set;
    }

    /// <summary>
    /// The owned weapon being upgraded. After a successful upgrade it is replaced by the reloaded
    /// definition, so later steps see the new grade.
    /// </summary>
    private OwnedWeaponDefinition Def
    {
        get;
        set;
    }

    private WeaponUI_WeaponView Parent
    {
        get;
        set;
    }

    public override void Init()
    {
    }

    public override void Exit()
    {
        // The response callbacks also call this, so the popup closes whether or not the request
        // succeeds.
        PopupUIManager.Shared.ListPop(this);
    }

    public void Set(WeaponUI_WeaponView parent, OwnedWeaponDefinition def)
    {
        Parent = parent;
        Def = def;

        // Takes the first cost row whose grade and rarity both equal the weapon's, and ignores any
        // later matches.
        foreach (WeaponUpgradeCostData loopUpgradeCostData in LocalDatabase.Shared.GetDefinitions<WeaponUpgradeCostData>())
        {
            if (loopUpgradeCostData.Grade == Def.weaponDefinition.grade && loopUpgradeCostData.Rarity == Def.weaponDefinition.Rarity)
            {
                CostData = loopUpgradeCostData;
                break;
            }
        }

        // When no row has been found, the method stops here and no label or lock state is updated.
        if (CostData == null)
            return;

        _ironCost.text = CostData.ReqIron.ToString();

        // Only one material is shown, checked in the order powder, piece, crystal, and the first
        // positive amount sets the icon and the count. Example: ReqPowder 0 and ReqPiece 3 give
        // the second icon with "3". When all three are zero, the first icon is shown with "0".
        if (CostData.ReqPowder > 0)
        {
            _matIcon.SetSprite("ui_icon_crystal_s_01");
            _pieceCost.text = CostData.ReqPowder.ToString();
        }
        else if(CostData.ReqPiece > 0)
        {
            _matIcon.SetSprite("ui_icon_crystal_s_02");
            _pieceCost.text = CostData.ReqPiece.ToString();
        }
        else if (CostData.ReqCrystal > 0)
        {
            _matIcon.SetSprite("ui_icon_crystal_s_03");
            _pieceCost.text = CostData.ReqCrystal.ToString();
        }
        else
        {
            _matIcon.SetSprite("ui_icon_crystal_s_01");
            _pieceCost.text = "0";
        }

        SetGoldCost(CostData.ReqGold);

        _prevWeaponGrade.SetStar(Def.weaponDefinition.grade, StarSetting.Anchor.Center);
        _prevWeaponName.text = TextLocaleDefinition.GetCurrentLocaleText(Def.weaponDefinition.name);
        _prevWeaponClass.ChangeClassLabelByWeapon(Def.weaponDefinition.category.categoryType);
        _prevWeaponImage.SetWeapon(def.weaponDefinition, _prevWeaponImage.transform.localPosition);


        // Antique weapons have no fixed target. The right side shows four stars, a random-result
        // label and the category's generic sprite at 0.3 alpha instead of a real weapon.
        if (def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
        {
            _effectDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_UPGRADE_ANTIQUEto4");

            _newWeaponGrade.SetStar(4, StarSetting.Anchor.Center);
            _newWeaponName.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_UPGRADE_RANDOM");
            _newWeaponClass.ChangeClassLabelByWeapon(Def.weaponDefinition.category.categoryType);
            _newWeaponImage.transform.localPosition = new Vector3(0f, 8f, -0.1f);
            _newWeaponImage.SetSprite(GetNewWeaponSpriteName(def.weaponDefinition.category.categoryType));
            _newWeaponImage.color = new Color(1, 1, 1, 0.3f);
        }
        else
        { 
            // The effect text key is built from the current grade, so grade 4 gives
            // TEXT_WEAPON_UPGRADE_4to5. The weapon shown on the right comes from
            // UpgradeTargetWeapon.
            _effectDesc.text = TextLocaleDefinition.GetCurrentLocaleText(string.Format("TEXT_WEAPON_UPGRADE_{0}to{1}", Def.weaponDefinition.grade, Def.weaponDefinition.grade + 1));

            var targetWeapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(Def.weaponDefinition.UpgradeTargetWeapon);

            _newWeaponGrade.SetStar(targetWeapon.grade, StarSetting.Anchor.Center);
            _newWeaponName.text = TextLocaleDefinition.GetCurrentLocaleText(targetWeapon.name);
            _newWeaponClass.ChangeClassLabelByWeapon(targetWeapon.category.categoryType);
            _newWeaponImage.transform.localPosition = new Vector3(0f, 20f, -0.1f);
            _newWeaponImage.SetWeapon(targetWeapon, _newWeaponImage.transform.localPosition);
        }

        _lock.SetActive(CostData == null ? false : !UserHelper.CheckLocalCost(CostData));
    }

    /// <summary>
    /// Maps a category to the generic sprite used for the antique preview. Categories not listed
    /// return null.
    /// </summary>
    string GetNewWeaponSpriteName(UnitWeaponCategory weaponCategory)
    {
        switch (weaponCategory)
        {
            case UnitWeaponCategory.CAT_BOW:
                return "ui_item_weapon_00_archer";

            case UnitWeaponCategory.CAT_GUN:
                return "ui_item_weapon_00_hunter";

            case UnitWeaponCategory.CAT_HAMMER:
                return "ui_item_weapon_00_paladin";

            case UnitWeaponCategory.CAT_ORB:
                return "ui_item_weapon_00_priest";

            case UnitWeaponCategory.CAT_SWORD:
                return "ui_item_weapon_00_warrior";

            case UnitWeaponCategory.CAT_STAFF:
                return "ui_item_weapon_00_wizard";
        }

        return null;
    }

    /// <summary>
    /// Both gold backgrounds get a width of 25 plus 5 for each digit after the first, with a height
    /// of 11. Example: 1500 has four digits, so the offset is 3 and the width is 40. The locked and
    /// unlocked labels get the same text and size.
    /// </summary>
    void SetGoldCost(int cost)
    {
        var goldOffset = cost.ToString().Length - 1;

        this._goldBG.dimensions = new Vector2(25f + goldOffset * 5f, 11);
        this._goldCost.text = cost.ToString();

        this._goldBG_lock.dimensions = new Vector2(25f + goldOffset * 5f, 11);
        this._goldCost_lock.text = cost.ToString();
    }

    /// <summary>
    /// For antique, legendary and limited weapons, this first handles only the first owned unit
    /// whose weaponKey equals the weapon's key, and then starts the upgrade.
    /// </summary>
    void tk2dEvent_OnConfirm()
    {
        if (Def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE || Def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || Def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.LIMITED)
        {
            foreach (BattleUnitDefinition unit in PlayerInfo.Shared.ownUnits)
            {
                if (unit.weaponKey == Def.keyname)
                {
                    Hashtable reqData = NetHelper.PlayerIdParam;
                    reqData.Add("charid", unit.key);
                    reqData.Add("weaponid", null);

                    // Antique weapons are always cleared from the unit. For the other rarities,
                    // the clear is sent only when the target weapon has a ReqHero list that lacks
                    // this unit's character key. These requests have no response handler.
                    if (Def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
                        NetCommunicator.NewRequest("set_playerweapon", reqData, "equipwaepon", null, null).Call();
                    else if (!string.IsNullOrEmpty(Def.weaponDefinition.UpgradeTargetWeapon))
                    {
                        var targetWeapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(Def.weaponDefinition.UpgradeTargetWeapon);

                        if (targetWeapon != null && targetWeapon.ReqHero != null && !targetWeapon.ReqHero.Contains(unit.character.GetDefinitionKeyName()))
                            NetCommunicator.NewRequest("set_playerweapon", reqData, "equipwaepon", null, null).Call();
                    }
                    break;
                }
            }
        }

        // When the exceed tutorial isn't recorded yet, CheckExceedTuto has already sent the
        // tutorial upgrade, so the normal request and the tracking update below are skipped.
        if (CheckExceedTuto())
            return;

        Hashtable weaponUpReqData = NetHelper.PlayerIdParam;
        weaponUpReqData.Add("weaponid", Def.keyname);

        NetCommunicator.NewRequest(
            "weapon_upgrade", weaponUpReqData, "weapon_upgrade", null,
            (NetCommunicator.Response res) =>
            {
                Exit();

                if (res.IsSucceed)
                {
                    Parent.Owner.DataRefresh();
                    // Reloads the weapon by its key after the refresh, so Def now holds the
                    // upgraded grade that the result popup reads.
                    Def = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(Def.GetDefinitionKeyName());

                    WeaponCollectionData.AddToCollection(Def.weaponDefinition);


                    CutsceneFlowController sq = PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPONUPGRADE_3, false).GetComponent<CutsceneFlowController>();

                    // The result popup is reached either by the cutscene's signal or by a tap that
                    // skips it. Each path disables the SimpleInputEvent component and passes
                    // sq.Exit as the confirm callback.
                    sq.OnSignalEvent = () =>
                    {
                        sq.GetComponent<SimpleInputEvent>().enabled = false;
                        SetUpgradeConfirm(sq.Exit);
                    };

                    SimpleInputEvent skip = sq.GetComponent<SimpleInputEvent>();

                    skip.inputUpEvent = () =>
                    {
                        skip.enabled = false;
                        SetUpgradeConfirm(sq.Exit);
                    };

                    sq.Play();
                }
            }).Call();

        {
            // This sits outside the response callback, so it runs on every normal upgrade attempt
            // whatever res.IsSucceed is.
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(
                PlayerTrackingType.QUEST,
                PlayerTrackingType.WEAPON_ENHANCE,
                PlayerTrackingType.GET_WEAPON,
                PlayerTrackingType.USE_RESOURCES);
        }
    }

    void SetUpgradeConfirm(VoidDelegate confirm)
    {
        onConfirm = confirm;

        // When IsSoulWeaponeRetry is set and the new grade is 4, the cutscene is closed at once
        // and WeaponUpgradeConfirmUI is opened. Otherwise a portrait popup shows the result and
        // closes the cutscene only when confirmed.
        if (GlobalSettingData.Shared.IsSoulWeaponeRetry && Def.weaponDefinition.grade == 4)
        {
            onConfirm();

            WeaponUpgradeConfirmUI sc = null;

            sc = PopupUIManager.Shared.CreatePopup(PopupType.WeaponUpgradeConfirmUI).GetComponent<WeaponUpgradeConfirmUI>();
            sc.SetPopup(Def);
        }
        else
        {
            ConfirmWithPortrait popup = PopupUIManager.Shared.CreatePopup(PopupType.ConfirmWithPortrait).GetComponent<ConfirmWithPortrait>();
            popup.Icon.SetWeapon(Def.weaponDefinition, popup.Icon.transform.localPosition);

            popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_UPGRADE_TITLE"))
            .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_UPGRADE_SUCCESS_DESC"))
            .SetName(TextLocaleDefinition.GetCurrentLocaleText(Def.weaponDefinition.name))
            .SetResult(GetWeaponUpgradeResult(Def.weaponDefinition.grade))
            .SetStar(Def.weaponDefinition.grade)
            .SetOnConfirm(onConfirm)
            .SetDialogue("DIALOGUES_WEAPON_UPGRADE");
         }

    }

    /// <summary>
    /// Returns false when the TUTO_EXCEED_DATA id is already recorded. Otherwise it sends
    /// weapon_upgrade_tutorial and returns true at once, without waiting for the response, which
    /// tells the caller to skip the normal upgrade.
    /// </summary>
    bool CheckExceedTuto()
    {
        if (PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_EXCEED_DATA.ToString()))
            return false;
        var reqData = NetHelper.PlayerIdParam;
        reqData.Add("weaponid", Def.keyname);

        NetCommunicator.NewRequest("weapon_upgrade_tutorial", reqData, "weapon_upgrade_tutorial", null, (NetCommunicator.Response res) =>
        {
            Exit();
            if (res.IsSucceed)
            {
                var strCutscene = ECUTSCENE_ON_TRIGGER_IDS.TUTO_EXCEED_DATA.ToString();

                Hashtable playerCutsceneParam = NetHelper.PlayerIdParam;
                playerCutsceneParam["cutscene_id"] = strCutscene;
                // The id is sent to the server with an empty callback and also added locally, so
                // the next check returns false without waiting for the server.
                NetCommunicator.NewRequest("set_playercutscene", playerCutsceneParam, "set_player_cutscene", null, (NetCommunicator.Response r) =>
                {
                }).Call(false);
                PlayerCutsceneData.Add(strCutscene);

                // From here the flow matches the normal upgrade, except that the result goes
                // through SetUpgradeConfirm_ForExceedTuto.
                Parent.Owner.DataRefresh();
                Def = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(Def.GetDefinitionKeyName());

                WeaponCollectionData.AddToCollection(Def.weaponDefinition);


                CutsceneFlowController sq = PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPONUPGRADE_3, false).GetComponent<CutsceneFlowController>();

                sq.OnSignalEvent = () =>
                {
                    sq.GetComponent<SimpleInputEvent>().enabled = false;
                    SetUpgradeConfirm_ForExceedTuto(sq.Exit);
                };

                SimpleInputEvent skip = sq.GetComponent<SimpleInputEvent>();

                skip.inputUpEvent = () =>
                {
                    skip.enabled = false;
                    SetUpgradeConfirm_ForExceedTuto(sq.Exit);
                };

                sq.Play();
            }
        }).Call();

        return true;
    }
    /// <summary>
    /// Uses the same portrait popup as the normal path, but confirm is routed through
    /// OnConfirmForTuto.
    /// </summary>
    void SetUpgradeConfirm_ForExceedTuto(VoidDelegate confirm)
    {
        onConfirm = confirm;
        ConfirmWithPortrait popup = PopupUIManager.Shared.CreatePopup(PopupType.ConfirmWithPortrait).GetComponent<ConfirmWithPortrait>();
        popup.Icon.SetWeapon(Def.weaponDefinition, popup.Icon.transform.localPosition);

        popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_UPGRADE_TITLE"))
        .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_UPGRADE_SUCCESS_DESC"))
        .SetName(TextLocaleDefinition.GetCurrentLocaleText(Def.weaponDefinition.name))
        .SetResult(GetWeaponUpgradeResult(Def.weaponDefinition.grade))
        .SetStar(Def.weaponDefinition.grade)
        .SetOnConfirm(OnConfirmForTuto)
        .SetDialogue("DIALOGUES_WEAPON_UPGRADE");
    }
    /// <summary>
    /// Calls the stored callback once and clears it, so a repeated confirm doesn't close the
    /// cutscene again. It then forces TUTO_EXCEED_2 unless that is already recorded.
    /// </summary>
    void OnConfirmForTuto()
    {
        if (onConfirm != null)
        {
            onConfirm();
            onConfirm = null;
        }

        if (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_EXCEED_2.ToString()))
        {
            CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.TUTO_EXCEED_2.ToString());
        }
    }

    /// <summary>
    /// Picks the text from the grade after the upgrade: 6 gives the 5to6 text, 5 gives 4to5, and
    /// any other grade gives the ANTIQUEto4 text, as for an antique that became a grade-4 weapon.
    /// </summary>
    string GetWeaponUpgradeResult(int grade)
    {
        if (grade == 6)
            return TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_UPGRADE_5to6");
        else
        if (grade == 5)
            return TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_UPGRADE_4to5");
        else
            return TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_UPGRADE_ANTIQUEto4");
    }

    void tk2dEvent_OnExit()
    {
        Exit();
    }
}

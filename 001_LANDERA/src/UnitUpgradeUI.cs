/*
 * Previews promoting a hero by one grade. It shows the current unit next to its upgrade target,
 * prices the upgrade in honor and sends the upgrade request. SetPopup or SetPopupForTuto must run
 * first, because they fill unitDefinition, _prevCharacter and the cost label, which the confirm
 * handlers and CheckedLocalCost read. A confirm button sends the request with the unit key.
 * Handler_Upgrade then closes the popup and, on success, stores a deferred callback on
 * LobbyUIManager that opens the result popup and fires the exit and finished delegates once each.
 * Update drives the animated description and both unit previews every frame.
 */
using UnityEngine;
using System.Collections;

public class UnitUpgradeUI : Popup
{
    public MovingText desc;
    public tk2dTextMesh unitName;
    public tk2dTextMesh upgradeUnitName;
    public UnitLevelSetting unitLevel;
    public tk2dTextMesh cost;
    public StarSetting unitStar;
    public StarSetting upgradeUnitStar;
    public Transform upgradeUnitParent;
    public Transform unitParent;
    public tk2dSprite costType;
    public tk2dSprite unitClassLabel;
    public tk2dSprite upgradeUnitClassLabel;

    /// <summary>
    /// Unit being upgraded. Its key is sent as charid, and its character key, weapon and costume
    /// are handed to the upgrade event.
    /// </summary>
    public BattleUnitDefinition unitDefinition;
    /// <summary>
    /// Preview of the current unit. It is created on the first SetPopup call and reused afterwards
    /// by swapping its definition.
    /// </summary>
    public VillageUnit unit;
    /// <summary>
    /// Preview of the upgrade target. It is null whenever the current character has no upgrade
    /// target ID.
    /// </summary>
    public VillageUnit upgradeUnit;
    public GameObject btnBlock;
    public StringDelegate OnUpgradeSuccess;
    public GameObject randomUnit;
    /// <summary>
    /// Character looked up by the unit's character key at setup. Handler_Upgrade reports it as the
    /// pre-upgrade character to analytics and to the confirm popup.
    /// </summary>
    BattleCharacterDefinition _prevCharacter;
    /// <summary>
    /// Fires once when the result popup is confirmed, then is set to null.
    /// </summary>
    public VoidDelegate OnPopupExitDelegate;
    /// <summary>
    /// Receives the upgraded hero ID once the deferred upgrade callback runs, then is set to null.
    /// </summary>
    public StringDelegate OnUpgradeFinishedDelegate;

    public override void Init()
    {
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    void Update()
    {
        // Each target is null-checked because the previews may not exist yet, and upgradeUnit is
        // disposed when there is no upgrade target.
        if (desc != null)
            desc.AdvanceTime(Time.deltaTime);
        if (upgradeUnit != null)
            upgradeUnit.AdvanceTime(Time.deltaTime);

        if (unit != null)
            unit.AdvanceTime(Time.deltaTime);
    }

    public void SetPopup(BattleUnitDefinition definition, StringDelegate on_upgrade)
    {
        OnUpgradeSuccess = on_upgrade;
        unitDefinition = definition;

        _prevCharacter = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(definition.characterKey);
        // A VillageUnit is built only on the first call; later calls keep the object and replace
        // its character definition.
        if (unit == null)
        {
            unit = VillageUnit.New(definition.character, null, unitParent);
        }
        else
            unit.CharDefinition = definition.character;

        // A non-empty upgrade target ID shows the real next character. Otherwise the randomUnit
        // placeholder is shown and the name reads "???".
        if (!string.IsNullOrEmpty(definition.character.upgradeTargetCharacterID))
        {
            var next_character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(definition.character.upgradeTargetCharacterID);
            randomUnit.SetActive(false);
            if (upgradeUnit == null)
            {
                upgradeUnit = VillageUnit.New(next_character, null, upgradeUnitParent);
            }
            else
            {
                upgradeUnit.CharDefinition = next_character;
            }
            upgradeUnitName.text = TextLocaleDefinition.GetCurrentLocaleText(next_character.name);
        }
        else
        {
            if (upgradeUnit != null)
            {
                // Disposing and nulling stops Update from advancing the old preview, and makes the
                // next call that has a target build a fresh one.
                upgradeUnit.Dispose();
                upgradeUnit = null;
            }

            randomUnit.SetActive(true);
            upgradeUnitName.text = "???";
        }

        unitName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);
        unitLevel.SetLevel(definition.PlayerUnitExData.level, definition.PlayerUnitExData.maxLevel, false, string.Empty);

        // Legendary is tested before grade, so it wins. For example, a non-legendary grade 4 gets
        // the rare text and a grade 3 gets the normal text.
        if (definition.character.unitRarityType == UnitRarityType.LEGENDARY)
        {
            desc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_UPGRADE_LEGEND_DESC");
        }
        else if (definition.character.grade > 3)
        {
            desc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_UPGRADE_RARE_DESC");
        }
        else
            desc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_UPGRADE_NORMAL_DESC");

        unitStar.SetStar(definition.character.grade);
        // Target stars are always the current grade plus one, even when the target is unknown.
        upgradeUnitStar.SetStar(definition.character.grade + 1);

        // The cost row is looked up by the current grade as a string, so grade 3 reads row "3".
        // The text written here is parsed back later by CheckedLocalCost.
        cost.text = LocalDatabase.Shared.GetDefinition<UnitUpgradeCostData>((definition.character.grade).ToString()).RequireHonorCost.ToString();
        var bound = cost.GetEstimatedMeshBoundsForString(cost.text);
        // The icon is placed 25 units left of the text's left edge, which is position plus centre
        // minus half-width. For example, cost at x 100 with centre 0 and half-width 30 puts the
        // icon at 45.
        costType.transform.SetLocalX(cost.transform.localPosition.x - bound.extents.x + bound.center.x - 25f);

        unitClassLabel.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);
        // Both labels take the current unit's class type, so the target is shown in the same
        // class.
        upgradeUnitClassLabel.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);

        // btnBlock is active exactly when the player's honor is below the displayed cost.
        btnBlock.SetActive(!CheckedLocalCost());
    }

    /// <summary>
    /// Same setup as SetPopup, except that btnBlock is always hidden, so the honor check does not
    /// apply.
    /// </summary>
    public void SetPopupForTuto(BattleUnitDefinition definition, StringDelegate on_upgrade)
    {
        OnUpgradeSuccess = on_upgrade;
        unitDefinition = definition;

        _prevCharacter = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(definition.characterKey);
        if (unit == null)
        {
            unit = VillageUnit.New(definition.character, null, unitParent);
        }
        else
            unit.CharDefinition = definition.character;

        if (!string.IsNullOrEmpty(definition.character.upgradeTargetCharacterID))
        {
            var next_character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(definition.character.upgradeTargetCharacterID);
            randomUnit.SetActive(false);
            if (upgradeUnit == null)
            {
                upgradeUnit = VillageUnit.New(next_character, null, upgradeUnitParent);
            }
            else
            {
                upgradeUnit.CharDefinition = next_character;
            }
            upgradeUnitName.text = TextLocaleDefinition.GetCurrentLocaleText(next_character.name);
        }
        else
        {
            if (upgradeUnit != null)
            {
                upgradeUnit.Dispose();
                upgradeUnit = null;
            }

            randomUnit.SetActive(true);
            upgradeUnitName.text = "???";
        }

        unitName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);
        unitLevel.SetLevel(definition.PlayerUnitExData.level, definition.PlayerUnitExData.maxLevel, false, string.Empty);

        if (definition.character.unitRarityType == UnitRarityType.LEGENDARY)
        {
            desc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_UPGRADE_LEGEND_DESC");
        }
        else if (definition.character.grade > 3)
        {
            desc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_UPGRADE_RARE_DESC");
        }
        else
            desc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_UPGRADE_NORMAL_DESC");

        unitStar.SetStar(definition.character.grade);
        upgradeUnitStar.SetStar(definition.character.grade + 1);

        cost.text = LocalDatabase.Shared.GetDefinition<UnitUpgradeCostData>((definition.character.grade).ToString()).RequireHonorCost.ToString();
        var bound = cost.GetEstimatedMeshBoundsForString(cost.text);
        costType.transform.SetLocalX(cost.transform.localPosition.x - bound.extents.x + bound.center.x - 25f);

        unitClassLabel.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);
        upgradeUnitClassLabel.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);

        btnBlock.SetActive(false);
    }

    /// <summary>
    /// Parses the cost label back to a long, so it only works after a setup call has written a
    /// number into cost.text. Honor equal to the cost counts as enough.
    /// </summary>
    public bool CheckedLocalCost()
    {
        long honor = PlayerInfo.Shared.Honor;

        if (honor < (long.Parse(cost.text)))
        {
            return false;
        }
        return true;
    }

    public void Handler_Upgrade(NetCommunicator.Response res)
    {
        // The popup closes before the response is checked, so it also closes on failure. A failed
        // response leaves upgraded_id empty and does nothing more.
        Exit();
        string upgraded_id = string.Empty;

        if (res.IsSucceed && res.JsonHash.ContainsKey("hero_upgrade"))
        {
            var data = res.JsonHash["hero_upgrade"] as Hashtable;
            if (data.ContainsKey("upgraded_hero"))
            {
                upgraded_id = data["upgraded_hero"] as string;
                var resultUnit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(upgraded_id);
                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Hero_Upgrade, EventAnalysisManager.EPARAM_TYPE.Hero, new object[] { _prevCharacter.keyname, resultUnit.character.keyname });

                LobbyUIManager.Shared.StartUnitUpgradeEvent(unitDefinition.characterKey, resultUnit.characterKey, unitDefinition.Weapon, unitDefinition.Costume);
                // Held in a static field, so this block runs only when LobbyUIManager invokes it.
                // Fields such as OnUpgradeSuccess and both delegates are read through this at that
                // moment, not copied now.
                LobbyUIManager.OnUnitUpgradePopupEvent = () =>
                {
                    // Announces the promotion in chat only when the new grade reaches the global
                    // broadcast threshold.
                    if (resultUnit.character.grade >= GlobalSettingData.Shared.BroadCastLimitForPromotion)
                    {
                        ChatCommunicator.Broadcast_LinkedText_Hero(resultUnit.character.keyname, "TEXT_BROADCAST_BY_PROMOTION", false);
                    }
                    PlayerInfoBar.Shared.SetLeader();
                    UnitUpgradeConfirmUI uui = null;
                    uui = PopupUIManager.Shared.CreatePopup(PopupType.UnitUpgradeConfirmUI, true).GetComponent<UnitUpgradeConfirmUI>();
                    uui.SetPopup(resultUnit, _prevCharacter, OnUpgradeSuccess);
                    // Invoking and then clearing means the exit delegate fires at most once, even
                    // if OnConfirm is raised again.
                    uui.OnConfirm += () =>
                    {
                        if (OnPopupExitDelegate != null)
                        {
                            OnPopupExitDelegate();
                            OnPopupExitDelegate = null;
                        }
                    };

                    if (OnUpgradeFinishedDelegate != null)
                    {
                        OnUpgradeFinishedDelegate(upgraded_id);
                        OnUpgradeFinishedDelegate = null;
                    }
                };
            }
        }
    }

    void tk2dEvent_Exit()
    {
        Exit();
    }

    public void tk2dEvent_Confirm()
    {
        Hashtable param = NetHelper.PlayerIdParam;

        // The same hashtable is also passed to the preset refresh below, so that request carries
        // charid too.
        param.Add("charid", unitDefinition.key);

        // Only the upgrade request has a response handler; the two preset refreshes pass none.
        NetCommunicator.NewRequest("hero_upgrade", param, "unitupgrade", null, Handler_Upgrade).Call(true);
        NetCommunicator.NewRequest("get_playerpreset", param, "refreshPreset", null, null).Call(false);
        NetCommunicator.NewRequest("get_player_namedpresets", NetHelper.PlayerIdParam, "refreshNamedPreset", null, null).Call(false);
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.QUEST, PlayerTrackingType.GET_HERO, PlayerTrackingType.HERO_GRADE_UP, PlayerTrackingType.USE_RESOURCES);
    }

    public void tk2dEvent_ConfirmForTuto()
    {
        Hashtable param = NetHelper.PlayerIdParam;

        param.Add("charid", unitDefinition.key);

        // Uses the tutorial endpoint. Unlike tk2dEvent_Confirm, the tracking list leaves out
        // USE_RESOURCES.
        NetCommunicator.NewRequest("hero_upgrade_tutorial", param, "unitupgrade", null, Handler_Upgrade).Call(true);
        NetCommunicator.NewRequest("get_playerpreset", param, "refreshPreset", null, null).Call(false);
        NetCommunicator.NewRequest("get_player_namedpresets", NetHelper.PlayerIdParam, "refreshNamedPreset", null, null).Call(false);
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.QUEST, PlayerTrackingType.GET_HERO, PlayerTrackingType.HERO_GRADE_UP);
    }
}

/*
 * Shows a popup that lets the player reset the gold cost of converting one of a weapon's three
 * slots, and sends the reset request once the player confirms. Set must run first: it stores the
 * weapon and slot, derives the slot's current conversion cost from the grade's cost entry capped
 * at its maximum, and fills the labels with the jewel price and the before and after gold costs.
 * OnConfirm then checks the local jewel balance, posts the request with a one-based slot number,
 * and on success plays a cutscene whose signal or a tap opens the same result dialog. The popup
 * closes itself when any response arrives.
 */
using UnityEngine;

public class WeaponInitUI : Popup
{
    [SerializeField] private tk2dSprite _weaponIcon;
    [SerializeField] private tk2dSprite _weaponClass;
    [SerializeField] private tk2dTextMesh _name;
    [SerializeField] private tk2dTextMesh _grade;
    [SerializeField] private tk2dTextMesh _cost;
    [SerializeField] private tk2dTextMesh _before;
    [SerializeField] private tk2dTextMesh _after;

    public override void Init()
    {
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }

    /// <summary>
    /// Def and SlotIndex hold what Set stored, for OnConfirm and its callbacks to read later, so
    /// Set must be called before OnConfirm.
    /// </summary>
    OwnedWeaponDefinition Def { get; set; }

    /// <summary>
    /// Zero-based: 0 and 1 pick slots 1 and 2, and any other value falls through to slot 3, both in
    /// the cost here and in the result text.
    /// </summary>
    int SlotIndex { get; set; }

    public void Set(OwnedWeaponDefinition def, int slotIndex)
    {
        Def = def;
        SlotIndex = slotIndex;

        var currentItem = WeaponEnchantCostData.Get(Def.weaponDefinition.grade);
        // With no cost entry for the weapon's grade, the popup closes at once and no labels are
        // filled.
        if (currentItem == null) 
        {
            Exit();
            return;
        }
        
        int beforeCost;

        // 슬롯 변경 횟수에 따라 비용 변경.
        if (SlotIndex == 0) 
        {
            // Cost grows linearly with how often this slot was converted: with init 100, increment
            // 50 and count 3 it is 100 + 150 = 250; the int cast drops any fractional part.
            beforeCost = (int)(currentItem.requiredGoldInit + currentItem.requiredGoldIncr * Def.Slot1ConvertCount);
        }
        else if (SlotIndex == 1)
        {
            beforeCost = (int)(currentItem.requiredGoldInit + currentItem.requiredGoldIncr * Def.Slot2ConvertCount);
        }
        else
        {    
            beforeCost = (int)(currentItem.requiredGoldInit + currentItem.requiredGoldIncr * Def.Slot3ConvertCount);
        }

        // Caps the cost at requiredGoldMax: with a max of 200, the 250 above is shown as 200.
        beforeCost = beforeCost > currentItem.requiredGoldMax ? currentItem.requiredGoldMax : beforeCost;

        // UI Set
        EtcUtils.SetWeapon(_weaponIcon, Def.weaponDefinition, _weaponIcon.transform.localPosition);
        DashExtension.ChangeClassLabelByWeapon(_weaponClass, Def.weaponDefinition.category.categoryType);
        _name.text = TextLocaleDefinition.GetCurrentLocaleText(Def.weaponDefinition.name);
        _grade.text = Def.weaponDefinition.grade.ToString();

        // 초기화 비용
        var reset = GlobalSettingData.Shared.WeaponConvertCostReset;
        // The reset price comes from global settings rather than the grade entry, and is the same
        // amount OnConfirm checks against the jewel balance.
        _cost.text = string.Format("{0}", reset);
        
        // 초기화 전 비용
        _before.text = string.Format("{0}", beforeCost.ToString());

        // 초기화 후 비용
        _after.text = string.Format("{0}", currentItem.requiredGoldInit);
    }

    void OnConfirm()
    {
        // The request is built and sent only when the local jewel check passes; otherwise this
        // handler does nothing.
        if (UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.WeaponConvertCostReset))
        {
            var parms = NetHelper.PlayerIdParam;
            parms.Add("weaponid", Def.keyname);
            // The server numbers slots from 1, so the zero-based index is shifted.
            parms.Add("slot", SlotIndex + 1);

            NetCommunicator.NewRequest("weapon_convert_reset", parms, "weapon_convert_reset", null,
                ( NetCommunicator.Response res ) =>
                {
                    // The popup closes before the result is checked, so it is gone after a failed
                    // response as well.
                    Exit();

                    if (res.IsSucceed)
                    {
                        CutsceneFlowController sq =
                            PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPONUPGRADE_4).GetComponent<CutsceneFlowController>();

                        // The cutscene signal and a tap on the cutscene build identical result
                        // dialogs; each first turns off the cutscene's SimpleInputEvent, and
                        // confirming the dialog exits the cutscene.
                        sq.OnSignalEvent = ()=>
                        {
                            sq.GetComponent<SimpleInputEvent>().enabled = false;
                            var confirmUI = PopupUIManager.Shared.CreatePopup(PopupType.ConfirmWithPortrait, true).GetComponent<ConfirmWithPortrait>();
                            EtcUtils.SetWeapon(confirmUI.Icon, Def.weaponDefinition, confirmUI.Icon.transform.localPosition);
                            confirmUI.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_COST_INIT_TITLE"))
                                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_COST_COMPLETE_DESC"))
                                .SetName(TextLocaleDefinition.GetCurrentLocaleText(Def.weaponDefinition.name))
                                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_COST_AFTER_DESC"), 
                                    TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(SlotIndex == 0 ? Def.Slot1Type : SlotIndex == 1 ? Def.Slot2Type : Def.Slot3Type))))
                                .SetStar(Def.weaponDefinition.grade)
                                .SetOnConfirm(() => sq.Exit())
                                .SetDialogue("DIALOGUES_WEAPON_GOLD_RESET");
                        };

                        SimpleInputEvent skip = sq.GetComponent<SimpleInputEvent>();
                        skip.inputUpEvent = ()=>
                        {
                            skip.enabled = false;
                            var confirmUI = PopupUIManager.Shared.CreatePopup(PopupType.ConfirmWithPortrait, true).GetComponent<ConfirmWithPortrait>();
                            EtcUtils.SetWeapon(confirmUI.Icon, Def.weaponDefinition, confirmUI.Icon.transform.localPosition);
                            confirmUI.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_COST_INIT_TITLE"))
                                .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_COST_COMPLETE_DESC"))
                                .SetName(TextLocaleDefinition.GetCurrentLocaleText(Def.weaponDefinition.name))
                                .SetResult(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_COST_AFTER_DESC"), 
                                    TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(SlotIndex == 0 ? Def.Slot1Type : SlotIndex == 1 ? Def.Slot2Type : Def.Slot3Type))))
                                .SetStar(Def.weaponDefinition.grade)
                                .SetOnConfirm(() => sq.Exit())
                                .SetDialogue("DIALOGUES_WEAPON_GOLD_RESET");
                        };

                        // Both handlers are attached before Play, so they are in place once the
                        // cutscene starts.
                        sq.Play();
                    }
                }).Call();
                
            // Resource tracking runs right after the request call, whether or not the reset
            // succeeds.
            PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.USE_RESOURCES);
        }
    }
}

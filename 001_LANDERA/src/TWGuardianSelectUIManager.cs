/*
 * Builds a popup that lists each owned sister with guardian data as a toggle in a scroll area,
 * preselects the player's current sister, and shows that guardian's model, name and five skill
 * slots. Choosing a sister resets preview levels, rebuilds the skill slots and swaps the displayed
 * unit. Tapping the same skill slot again cycles its preview level. Confirm sends a
 * set_playersister request and, on success, rechecks the toggles and reruns the selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TWGuardianSelectUIManager : Popup
{
    [SerializeField]
    private tk2dUIScrollableArea _scrollableArea;
    [SerializeField]
    private tk2dUIScrollableArea _scrollTxt;
    [SerializeField]
    private tk2dUIToggleButtonGroup _group;
    [SerializeField]
    private TWGuardianSelectSkill[] _skills;
    [SerializeField]
    private GameObject _btnConfirm;
    [SerializeField]
    private GameObject _lockConfirm;
    [SerializeField]
    private Transform _unitParents;
    [SerializeField]
    private tk2dTextMesh _txtGuardianName;
    [SerializeField]
    private tk2dTextMesh _txtSkillLevel;
    [SerializeField]
    private tk2dTextMesh _txtSkillName;
    [SerializeField]
    private tk2dTextMesh _txtSkillDesc;
    [SerializeField]
    private IconDescriptionUp _iconDescriptionUp;

    private VillageUnit _unit;
    private GuardianData _data;
    private List<TWGuardianSelectSister> _sisters = new List<TWGuardianSelectSister>();
    /// <summary>
    /// Each added item grows the content length by 78 + 3 = 81, so the third item sits at y -162.
    /// </summary>
    private float _yLength = 78f;
    private float _yMargin = 3f;
    /// <summary>
    /// Preview level offset per skill slot, kept in 0..2 and shown as offset + 1.
    /// </summary>
    private int[] _levels = new int[5];
    /// <summary>
    /// Set to -1 on each sister change, so no slot counts as current until one is tapped.
    /// </summary>
    private int selectedSkillIndex = 0;

    public override void Init()
    {
        // Must run first, because SisterSelected indexes _sisters by the group's selected index.
        InitSisters();
        SisterSelected();
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    private void InitSisters()
    {
        List<tk2dUIToggleButton> btns = new List<tk2dUIToggleButton>();
        SisterSkillDefinition[] defs = LocalDatabase.Shared.GetDefinitions<SisterSkillDefinition>();
        int count = 0;
        foreach (SisterSkillDefinition def in defs)
        {
            // Skipping sisters that are not owned or have no GuardianData keeps count, _sisters
            // and the toggle array on the same indices.
            if (!PlayerSisterData.ContainsSisterKey(def.Id)) { continue; }
            if (LocalDatabase.Shared.GetDefinition<GuardianData>(def.Id) == null) { continue; }
            GameObject gObj = Instantiate(Resources.Load("UI/ThreeWaves/TWGuardianSelectSisterItem")) as GameObject;
            TWGuardianSelectSister sister = gObj.GetComponent<TWGuardianSelectSister>();
            sister.Init(def, this, count);
            AddItem(sister);
            btns.Add(sister._toggle);
            count++;
        }
        _group.AddNewToggleButtons(btns.ToArray());

        count = 0;
        foreach (TWGuardianSelectSister sister in _sisters)
        {   
            if (PlayerInfo.Shared.SelectedSister == sister._sisterDef.Id)
            {
                sister.SetChecked(true);
                // Stops at the first match. If no sister matches, the group keeps its previous
                // index.
                _group.SelectedIndex = count;
                break;
            }
            ++count;
        }
    }

    private void AddItem(TWGuardianSelectSister item)
    {
        _sisters.Add(item);

        item.transform.parent = _scrollableArea.contentContainer.transform;
        // The position is read before ContentLength grows, so the first item is at y 0 and the
        // second at -81.
        item.transform.localPosition = GetNextLanguageLocalPosition();
        _scrollableArea.ContentLength += _yLength + _yMargin;
    }

    private Vector3 GetNextLanguageLocalPosition()
    {
        return new Vector3(0f, -_scrollableArea.ContentLength, -1f);
    }


    public void SetSkills(GuardianData data)
    {
        _data = data;
        for (int i = 0; i < 5; ++i)
        {
            GuardianUpgradeDefinition def;
            // Slots 0 and 1 look up COMMON options 1 and 2. Slots 2 to 4 look up the sister's
            // private category with options 1 to 3. Each asks for level _levels[i] + 1.
            if (i < 2)
            {
                def = GetDefinition(SisterSkillDefinition.Category.COMMON, i + 1, _levels[i] + 1);
            }
            else
            {
                def = GetDefinition(data.GetPrivateSisCategory(), i - 1, _levels[i] + 1);
            }
            _skills[i].Init(this, def);
            _skills[i].SetSelected(false);
        }
        // Clears the detail texts back to the guardian's default description and sizes the text
        // scroll area to its estimated height.
        _txtSkillLevel.text = string.Empty;
        _txtSkillName.text = string.Empty;
        _txtSkillDesc.text = TextLocaleDefinition.GetCurrentLocaleText($"TEXT_PVP_SMASH_META_SELECT_SKILL_DEFAULT_{_data.id}");
        Bounds bd = _txtSkillDesc.GetEstimatedMeshBoundsForString(_txtSkillDesc.text);
        _scrollTxt.ContentLength = bd.size.y;


    }

    private GuardianUpgradeDefinition GetDefinition(SisterSkillDefinition.Category sisCategory, int opNum, int level)
    {
        GuardianUpgradeDefinition[] defs = LocalDatabase.Shared.GetDefinitions<GuardianUpgradeDefinition>();
        foreach (GuardianUpgradeDefinition def in defs)
        {
            // Returns the first entry matching category, option and level, fetched again by id.
            // Returns null if none matches.
            if (def.sisCategory == sisCategory && def.optionNum == opNum && def.level == level) { return LocalDatabase.Shared.GetDefinition<GuardianUpgradeDefinition>(def.id); }
        }
        return null;
    }

    public void SisterSelected()
    {
        // Switching sisters resets every slot to preview level 1.
        for (int i = 0; i < _levels.Length; ++i) { _levels[i] = 0; }
        // The clamp turns a negative selected index into 0.
        int index = Mathf.Clamp(_group.SelectedIndex, 0, _group.ToggleBtns.Length);
        GuardianData data = LocalDatabase.Shared.GetDefinition<GuardianData>(_sisters[index]._sisterDef.Id);
        SetSkills(data);
        // The confirm button shows only for a sister other than the one already selected;
        // otherwise the lock is shown.
        if (_sisters[index]._sisterDef.Id == PlayerInfo.Shared.SelectedSister)
        {
            _lockConfirm.SetActive(true);
            _btnConfirm.SetActive(false);
        }
        else
        {
            _lockConfirm.SetActive(false);
            _btnConfirm.SetActive(true);
        }

        BattleUnitDefinition bud = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(data.visualID);

        VillageUnit unit = VillageUnit.New(bud, _unitParents, Vector3.zero, null);

        VillageUnitModifier[] mods = unit.GetModifiers().ToArray();
        foreach (VillageUnitModifier m in mods)
        {
            // On the transcendence modifier, any part key listed in the guardian's level-3 parts
            // data gets its z set to 0.1.
            if (m.GetType() == typeof(VillageUnitTranscendenceModifier))
            {
                VillageUnitTranscendenceModifier transcendenceMod = m as VillageUnitTranscendenceModifier;
                foreach (VillageUnitPartsModifier mod in transcendenceMod.partMods)
                {
                    foreach (GuardianData.PartsData parts in data.partsList) {
                        
                        if (parts.level != 3) { continue;  }

                        foreach (string p in parts.parts)
                        {
                            if (p == mod.Part.Key)
                            {

                                mod.SetPartZ(0.1f);
                            }
                        }
                    }
                }
            }
        }
        _txtGuardianName.text = TextLocaleDefinition.GetCurrentLocaleText(bud.character.name);
        // The previous unit is disposed only after the new one has been built.
        if (_unit != null) { _unit.Dispose(); }
        _unit = unit;
        selectedSkillIndex = -1;
    }

    private void SkillSelected(int idx)
    {

        // Tapping the selected slot again steps its offset 0→1→2→0, shown as LV 1→2→3→1. Tapping
        // another slot only selects it, at its stored level.
        if (selectedSkillIndex == idx)
        {
            _levels[idx] += 1;
            _levels[idx] %= 3;
        }
        else
        {
            selectedSkillIndex = idx;
        }
       
        // SetSkills deselects every slot, so the tapped slot is marked again afterwards.
        SetSkills(_data);
        _skills[idx].SetSelected(true);
        _iconDescriptionUp.SetText(_skills[idx].Def.name, _skills[idx].Def.desc, $"LV {_levels[idx]+1}", _skills[idx].transform, "04");
    }

    private void BtnConfirm()
    {
        Hashtable ht = NetHelper.PlayerIdParam;
        // The request sends the player-sister id of the sister at the group's selected index.
        ht["sisterid"] = PlayerSisterData.GetValue(_sisters[_group.SelectedIndex]._sisterDef.Id).PlayerSisterID;

        NetCommunicator.NewRequest("set_playersister", ht, "setsister", null, (res) => {
            if (res.IsSucceed)
            {
                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Goddess_Change, EventAnalysisManager.EPARAM_TYPE.Goddess, _sisters[_group.SelectedIndex]._sisterDef.Id);
                int count = 0;
                // Each toggle is rechecked against PlayerInfo's selected sister, and the group
                // index is moved to it. SisterSelected then refreshes the model and the lock
                // state.
                foreach (TWGuardianSelectSister sister in _sisters)
                {
                    if (PlayerInfo.Shared.SelectedSister == sister._sisterDef.Id)
                    {
                        sister.SetChecked(true);
                        _group.SelectedIndex = count;
                    }
                    else
                    {
                        sister.SetChecked(false);
                    }
                    ++count;
                }
                SisterSelected();
            }

        }).Call(true);

        // This runs right after the request is issued, outside the callback, whatever the result.
        PlayerInfo.Shared._PvPWavesPresetManager.SisterID = PlayerSisterData.GetValue(_sisters[_group.SelectedIndex]._sisterDef.Id).PlayerSisterID;
    }

    /// <summary>
    /// Button handlers map to slot indices 0–4: two common slots, then three private slots.
    /// </summary>
    private void BtnCommon1() { SkillSelected(0);  }
    private void BtnCommon2() { SkillSelected(1); }
    private void BtnPrivate1() { SkillSelected(2); }
    private void BtnPrivate2() { SkillSelected(3); }
    private void BtnPrivate3() { SkillSelected(4); }
}

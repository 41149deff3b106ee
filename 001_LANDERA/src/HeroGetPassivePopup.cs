/*
 * Shows a popup about a hero's passive skill: the skill's level, name, damage type, icon and
 * descriptions, beside an animated model of the hero with its name, class and stars.
 * CheckHeroPassive decides whether the popup is due by returning a hero definition or null.
 * SetData, used when a hero is first obtained, and SetData_ForUpgrade, used on upgrade, each fill
 * the header and then share SetUnit for the rest. SetData and SendGetPassivePopupCutScene send
 * set_playercutscene and record the cutscene id locally on success, which makes CheckHeroPassive
 * return null from then on. Exit can show a queued second hero in the same popup before closing
 * it, and Update drives the text streams and the hero model.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroGetPassivePopup : Popup
{
    /// <summary>
    /// Raised once, on the Exit that closes the popup, and then cleared, so subscribers do not
    /// carry over when the popup is used again.
    /// </summary>
    public event VoidDelegate OnConfirm;

    [SerializeField]
    private tk2dTextMesh passiveTitle;
    [SerializeField]
    private tk2dTextMesh passiveDesc;
    [SerializeField]
    private tk2dSprite stateIcon;
    [SerializeField]
    private tk2dSprite skillIcon;
    [SerializeField]
    private tk2dTextMesh skillType;
    [SerializeField]
    private tk2dSprite skillEffect;
    [SerializeField]
    private tk2dTextMesh skillLevel;
    [SerializeField]
    private tk2dTextMesh skillName;
    [SerializeField]
    private tk2dTextMesh skillDescText;
    [SerializeField]
    private AlphaTextStream skillDesc;
    [SerializeField]
    private tk2dTextMesh skillSubDescText;
    [SerializeField]
    private AlphaTextStream skillSubDesc;

    [SerializeField]
    private tk2dUIScrollableArea scroll;

    /// <summary>
    /// Static, so it is shared by every instance; Exit takes it and clears it, showing one more
    /// hero before the popup closes.
    /// </summary>
    public static BattleCharacterDefinition _nextUnitDef = null;
    [SerializeField]
    private tk2dTextMesh _unitName;
    [SerializeField]
    private tk2dSprite _unitClassLabel;
    [SerializeField]
    private StarSetting _unitStar;

    [SerializeField]
    private Transform _unitParent;

    [SerializeField]
    private VillageUnit _unit;
    
    // 스킬 텍스트 스타일 보관용
    [SerializeField]
    private tk2dTextBoxStyleData _textStyleMagic;
    [SerializeField]
    private tk2dTextBoxStyleData _textStyleNormal;

    /// <summary>
    /// Marks the passive popup as seen without showing it; the id is added to PlayerCutsceneData
    /// only on success, so a failed request leaves CheckHeroPassive still able to return a hero.
    /// </summary>
    public static void SendGetPassivePopupCutScene()
    {
        string cutSceneID = ECUTSCENE_ON_TRIGGER_IDS.LVUP_HERO_4_PASSIVE.ToString();

        Hashtable param = NetHelper.PlayerIdParam;
        param["cutscene_id"] = cutSceneID;

        NetCommunicator.NewRequest
        (
            "set_playercutscene",
            param,
            "set_player_cutscene",
            null,
            r => 
            {
                if (r.IsSucceed)
                {
                    PlayerCutsceneData.Add(cutSceneID);
                }
            }
        ).Call(false);
    }

    public void SetData(BattleCharacterDefinition unitDef)
    {
        if (unitDef == null)
        {
            return;
        }

        string cutSceneID = string.Empty;

        passiveTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_4GRADE_PASSIVE_TITLE");
        passiveDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_4GRADE_PASSIVE_DESC");

        cutSceneID = ECUTSCENE_ON_TRIGGER_IDS.LVUP_HERO_4_PASSIVE.ToString();

        // Grade above 4 shows the update icon, otherwise the new icon: grade 4 gives new, grade 6
        // gives update.
        stateIcon.SetSprite(unitDef.grade > 4 ? "ui_icon_txt_update_01" : "ui_icon_txt_new_01");

        Hashtable param = NetHelper.PlayerIdParam;
        param["cutscene_id"] = cutSceneID;

        // Sent on every SetData call, including the repeat made from Exit for _nextUnitDef.
        NetCommunicator.NewRequest
        (
            "set_playercutscene",
            param,
            "set_player_cutscene",
            null,
            r =>
            {
                if (r.IsSucceed)
                {
                    PlayerCutsceneData.Add(cutSceneID);
                }
            }
        ).Call(false);

        SetUnit(unitDef);
    }

    /// <summary>
    /// Picks text keys by grade: above 4 uses the 6GRADE title and description, otherwise the
    /// PRO_4GRADE title with the 4GRADE description. It sends no cutscene request, so it does not
    /// mark the popup as seen.
    /// </summary>
    public void SetData_ForUpgrade(BattleUnitDefinition unitDef)
    {
        if (unitDef == null)
        {
            return;
        }

        passiveTitle.text = TextLocaleDefinition.GetCurrentLocaleText(unitDef.character.grade > 4 ? "TEXT_6GRADE_PASSIVE_TITLE" : "TEXT_PRO_4GRADE_PASSIVE_TITLE");
        passiveDesc.text = TextLocaleDefinition.GetCurrentLocaleText(unitDef.character.grade > 4 ? "TEXT_6GRADE_PASSIVE_DESC" : "TEXT_4GRADE_PASSIVE_DESC");

        stateIcon.SetSprite("ui_icon_txt_update_01");

        SetUnit(unitDef.character, unitDef.Costume);
    }

    private void SetUnit(BattleCharacterDefinition unitDef, CostumeDefinition costume = null)
    {
        CharacterStatDefinition charStatDef = LocalDatabase.Shared.GetDefinition<CharacterStatDefinition>(unitDef.defaultStatId);
        // Returning here leaves the skill panel and the hero model as the previous call left them.
        if (charStatDef == null)
        {
            Debug.LogError("CharacterStatDefinition NULL");
            return;
        }

        // Only the first AB_HERO_SKILL slot is used; the break at the end of the block stops the
        // loop.
        foreach (BattleCharacterDefinition.SkillSlotDefinition skillSlot in charStatDef.skills)
        {
            if (skillSlot.type == SkillInvokeType.AB_HERO_SKILL)
            {
                CharacterSkillDefinition skillDef = CharacterSkillDefinition.Get(skillSlot.keyname);

                if (skillDef == null)
                {
                    Debug.LogError("CharacterSkillDefinition NULL");
                    // This returns from SetUnit, not just the loop, so the model, class label,
                    // name and stars are not updated either.
                    return;
                }

                string skillLv = string.Empty;
                // The level comes from the stat definition's grade, not from unitDef.grade: 6 or
                // more gives LV3, 4 or 5 gives LV2, anything lower gives an empty label.
                if (charStatDef.grade > 5) // 6성 - 7, 8성
                {
                    skillLv = "LV3";
                }
                else if (charStatDef.grade > 3) // 4성 - 5, 6성                
                {
                    skillLv = "LV2";
                }
                else // 1성 - 2, 3성
                {
                    skillLv = string.Empty;
                }

                skillLevel.text = skillLv;
                skillName.text = TextLocaleDefinition.GetCurrentLocaleText(skillDef.Name);

                // 공격 속성별 텍스트 스타일
                if (skillDef.skillProperty == DamageType.NORMAL)
                {
                    skillType.GetComponent<tk2dTextBoxHelper>().StyleData = _textStyleNormal;
                    skillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_PHYSICAL");
                }
                else if (skillDef.skillProperty == DamageType.MAGIC)
                {
                    skillType.GetComponent<tk2dTextBoxHelper>().StyleData = _textStyleMagic;
                    skillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_MAGICAL");
                }

                skillIcon.SetSprite(skillDef.ActionBlockImage);

                string description;
                // Holds a running negative y offset: each shown description moves it down by its
                // rendered height (extents times two). Example: a main text 40 high and a sub text
                // 20 high put the sub text at -40 and set ContentLength to 60.
                Vector3 diraction = Vector3.zero;

                if (skillDef.Description != null)
                {
                    description = TextLocaleDefinition.GetCurrentLocaleText(skillDef.Description);

                    if (!string.IsNullOrEmpty(description))
                    {
                        description = skillDescText.FormatText(description);

                        skillDescText.text = description;
                        // Commit rebuilds the mesh so the renderer bounds read two lines below
                        // match the new text; the mesh is then hidden and the AlphaTextStream
                        // draws the visible text.
                        skillDescText.Commit();
                        skillDesc.SetText(description, false, null, 1f);

                        diraction.y -= skillDescText.renderer.bounds.extents.y * 2f;
                        skillDescText.renderer.enabled = false;
                    }
                }

                if (skillDef.SubDescription != null)
                {
                    description = TextLocaleDefinition.GetCurrentLocaleText(skillDef.SubDescription);

                    if (!string.IsNullOrEmpty(description))
                    {
                        description = skillSubDescText.FormatText(description);

                        skillSubDescText.text = description;
                        skillSubDescText.Commit();
                        skillSubDesc.SetText(description, false, null, 1f);

                        skillSubDesc.transform.SetLocalY(diraction.y);

                        diraction.y -= skillSubDescText.renderer.bounds.extents.y * 2f;
                        skillSubDescText.renderer.enabled = false;
                    }
                }

                // When neither description has text, the offset stays at 0 and so does the scroll
                // length.
                scroll.ContentLength = Mathf.Abs(diraction.y);

                break;
            }
        }

        // The model is created once and reused afterwards, getting the new costume and definition
        // in place of a new object.
        if (_unit == null)
        {
            if (costume == null)
            {
                _unit = VillageUnit.New(unitDef, null, _unitParent, Vector3.zero);
            }
            else
            {
                _unit = VillageUnit.NewWithCostume(unitDef, null, costume, _unitParent, Vector3.zero);
            }
        }
        else
        {
            _unit.Costume = costume;
            _unit.CharDefinition = unitDef;
        }

        // OnByeAnimationEnd pauses the model's movement when this animation ends.
        _unit.Fbx.Play(_unit.GetByeAnimation(), OnByeAnimationEnd);
        
        DashExtension.ChangeClassLabelByClass(_unitClassLabel, unitDef.battleClass.unitClassType);
        _unitName.text = TextLocaleDefinition.GetCurrentLocaleText(unitDef.name);
        _unitStar.SetStar(unitDef.grade);
    }

    void Update()
    {
        // Both text streams and the model are advanced by frame time here; nothing else in this
        // class advances them.
        if (skillDesc) { skillDesc.AdvancedTime(Time.deltaTime); }
        if (skillSubDesc) { skillSubDesc.AdvancedTime(Time.deltaTime); }

        if (_unit != null)
        {
            _unit.AdvanceTime(Time.deltaTime);
        }
    }

    public override void Dispose()
    {
        // The base popup is disposed first, then the hero model, if one was created.
        base.Dispose();

        if (_unit != null)
        {
            _unit.Dispose();
        }
    }

    public override void Init() { }
    public override void Exit()
    {
        // Example: with _nextUnitDef set, the first close refills this popup with that hero and
        // clears the field; the next close pops the popup and raises OnConfirm.
        if (_nextUnitDef != null)
        {
            SetData(_nextUnitDef);
            _nextUnitDef = null;
        }
        else
        {
            PopupUIManager.Shared.ListPop(this);

            if (OnConfirm != null)
            {
                OnConfirm();
            }

            OnConfirm = null;
        }
    }

    private void tk2dEvent_Exit()
    {
        Exit();

        // The sound plays after Exit, whether Exit closed the popup or refilled it.
        AudioManager.Shared.Play("SND_MESSAGE_CHECK");
    }

    /// <summary>
    /// 최초 획득 여부 체크 - 4성 이상 영입했는지 최초 체크
    /// </summary>
    public static BattleCharacterDefinition CheckHeroPassive(BattleCharacterDefinition getUnit = null)
    {
        string cutSceneID = ECUTSCENE_ON_TRIGGER_IDS.LVUP_HERO_4_PASSIVE.ToString();

        // Once the cutscene id is recorded this always returns null, even when a hero is passed
        // in.
        if (PlayerCutsceneData.Contains(cutSceneID))
        {
            return null;
        }

        // 현재 획득한 영웅이 4성 이상인 경우 리턴(인벤토리 단계에서 넘어오는 경우. 이 경우는 획득이 아닌 경우만 들어옴)
        if (getUnit != null && getUnit.grade >= 4)
        {
            return getUnit;
        }

        BattleCharacterDefinition newHero = null;
        
        Dictionary<string, int> unitList;
        // The GET_HERO tracking dictionary is read for the counts under keys "4", "5" and "6"; the
        // loops below try every key of that dictionary, count keys included, as a definition id.
        if (PlayerTrackingData.Get().PlayerTrackingList.TryGetValue(PlayerTrackingType.GET_HERO, out unitList))
        {
            int value = 0;
            BattleCharacterDefinition def = null;
            if (unitList.TryGetValue("4", out value) && value >= 1)
            {
                foreach (string heroKey in unitList.Keys)
                {
                    def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(heroKey);
                    if (def != null
                        && def.grade == 4
                        )
                    {
                        newHero = def;

                        break;
                    }
                }
            }

            // TryGetValue above writes value, so a grade-4 count of 1 or more skips this branch
            // and the grade-6 one even when no grade-4 definition was found; a missing or zero "4"
            // count leads on to grade 5, and then in the same way to grade 6.
            if (value <= 0 && unitList.TryGetValue("5", out value) && value >= 1)
            {
                foreach (string heroKey in unitList.Keys)
                {
                    def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(heroKey);
                    if (def != null
                        && def.grade == 5
                        )
                    {
                        newHero = def;

                        break;
                    }
                }
            }

            if (value <= 0 && unitList.TryGetValue("6", out value) && value >= 1)
            {
                foreach (string heroKey in unitList.Keys)
                {
                    def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(heroKey);
                    if (def != null
                        && def.grade == 6
                        )
                    {
                        newHero = def;

                        break;
                    }
                }
            }
        }

        // Null when there is no GET_HERO entry or no matching definition.
        return newHero;
    }

    void OnByeAnimationEnd(object o)
    {
        _unit.PauseMove();
    }
}

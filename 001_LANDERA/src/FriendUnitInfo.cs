/*
 * Popup that shows one hero's stats, skills, weapon, level, training step and description, and
 * lets the player page through a list of heroes. SetInfo is the entry point. It fills every panel
 * from a BattleUnitDefinition, creates the VillageUnit preview on the first call and afterwards
 * reuses it by swapping its definition, then calls SetWeapon, which reads that unit. When a list
 * is passed, the navigator's arrow buttons call OnBtnClick, which reruns SetInfo on the entry at
 * the navigator's current index, using the list kept from that earlier call. Update advances the
 * preview's animation each frame, Dispose frees it, and the tk2dEvent_ handlers close the popup or
 * open the skill, passive and weapon descriptions for the hero last set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendUnitInfo : Popup
{
    [SerializeField]
    private CharacterNavigator navigator;
    [SerializeField]
    private tk2dUIScrollableArea scrollArea;

    // 유닛정보
    [SerializeField]
    private tk2dTextMesh unitDesc;
    [SerializeField]
    private tk2dTextMesh txtUnitName;
    [SerializeField]
    private tk2dTextMesh txtUnitTrainingStep;
    [SerializeField]
    private tk2dTextMesh txtClass;
    [SerializeField]
    private tk2dTextMesh txtClassValue;
    [SerializeField]
    private tk2dTextMesh txtAttack;
    [SerializeField]
    private tk2dTextMesh txtAttackValue;
    [SerializeField]
    private tk2dTextMesh txtHP;
    [SerializeField]
    private tk2dTextMesh txtHPValue;
    [SerializeField]
    private tk2dTextMesh txtCritical;
    [SerializeField]
    private tk2dTextMesh txtCriticalValue;
    [SerializeField]
    private tk2dTextMesh txtDefence;
    [SerializeField]
    private tk2dTextMesh txtDefenceValue;
    [SerializeField]
    private tk2dTextMesh txtResist;
    [SerializeField]
    private tk2dTextMesh txtResistValue;
    [SerializeField]
    private tk2dTextMesh txtExp;

    // 장비정보
    [SerializeField]
    private tk2dTextMesh txtWeaponGrade;
    [SerializeField]
    private WeaponValue weaponAttackValue;
    [SerializeField]
    private WeaponValue weaponHPValue;
    [SerializeField]
    private WeaponValue weaponCriticalValue;
    [SerializeField]
    private WeaponValue weaponDefenceValue;
    [SerializeField]
    private WeaponValue weaponResistValue;

    // 아이콘
    [SerializeField]
    private Transform leftArrow;
    [SerializeField]
    private Transform rightArrow;
    [SerializeField]
    private GameObject unitTrainigStep;
    [SerializeField]
    private GameObject passiveLock;

    /// <summary>
    /// Created by the iconDesc property the first time a skill or passive description is requested,
    /// and null until then.
    /// </summary>
    private IconDescription _iconDesc = null;
    [SerializeField]
    private Transform btnSkillIcon;
    [SerializeField]
    private Transform btnNormalPassiveIcon;
    [SerializeField]
    private Transform ultimateAlpha;
    [SerializeField]
    private Transform[] btnPassiveSkillIcons;

    [SerializeField]
    private UnitLevelSetting unitLevel;
    [SerializeField]
    private WeaponIcon weaponIcon;

    [SerializeField]
    private Transform unitParent;
    [SerializeField]
    private VillageUnit unit;
    [SerializeField]
    private StarSetting star;

    [SerializeField]
    private GameObject leaderLabel;
    [SerializeField]
    private tk2dSprite classLabelMini;
    [SerializeField]
    private tk2dUIProgressBar expProgress;
    [SerializeField]
    private SimpleSkillInfo skillIcon;
    [SerializeField]
    private SimpleSkillInfo passiveIcon;
    /// <summary>
    /// Instantiated from resources when IsPartyMember becomes true and destroyed when it is set
    /// false.
    /// </summary>
    private GameObject partyLabel;

    private bool isPartyMember;

    /// <summary>
    /// Definition last shown by SetInfo. The skill and passive handlers read it, so they always
    /// describe the hero currently on screen.
    /// </summary>
    [SerializeField]
    private BattleUnitDefinition unitDefinition;
    [SerializeField]
    private WeaponDescription weaponDescription;

    /// <summary>
    /// Text box styles that SetInfo assigns to the two skill type labels: _1623 with the physical
    /// text, _1619 with the magical text and _1624 with the support text.
    /// </summary>
    [SerializeField]
    private tk2dTextBoxStyleData _1619;
    [SerializeField]
    private tk2dTextBoxStyleData _1623;
    [SerializeField]
    private tk2dTextBoxStyleData _1624;

    [SerializeField]
    private tk2dTextMesh _textNormalSkillType;
    [SerializeField]
    private tk2dTextMesh _textSpecialSkillType;

    /// <summary>
    /// List the navigator pages through. It is stored by the SetInfo call that passes a list, so
    /// later calls without a list can find the shown definition's index in it.
    /// </summary>
    private List<BattleUnitDefinition> navigateBattleUnitDefList;

    /// <summary>
    /// Creates the shared description popup on first access and sizes its icon sprite to 22 by 22.
    /// Later accesses return the same instance.
    /// </summary>
    IconDescription iconDesc
    {
        get
        {
            if (_iconDesc == null)
            {
                _iconDesc = IconDescription.New();
                _iconDesc.Spricon.dimensions = new Vector2(22, 22);
            }

            return _iconDesc;
        }
    }

    /// <summary>
    /// Setting true instantiates the label only on a false-to-true change, then restyles it on
    /// every true assignment for PlayerInfo.Shared.PresetIndex 0, 1 or 2. Any other index leaves
    /// the sprite and text as loaded. Setting false destroys the label if one exists.
    /// </summary>
    public bool IsPartyMember
    {
        get { return isPartyMember; }

        set
        {
            if (value == true)
            {
                if (isPartyMember != value)
                {
                    // The label is parented to the popup so it moves with it, then placed at a
                    // fixed local offset.
                    partyLabel = (GameObject)Instantiate(Resources.Load("UI/Party/PartyMemberLabel"),
                             transform.position, transform.rotation);
                    partyLabel.transform.parent = transform;
                    partyLabel.transform.localPosition = new Vector3(-258, 116f, -50);
                }

                switch (PlayerInfo.Shared.PresetIndex)
                {
                    case 0:
                        partyLabel.GetChildComponent<tk2dSprite>("PartyMemberLabel").SetSprite("ui_iconframe_02");
                        partyLabel.GetChildComponent<tk2dTextMesh>("Font_Level").text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRESET_TEAM1");
                        break;
                    case 1:
                        partyLabel.GetChildComponent<tk2dSprite>("PartyMemberLabel").SetSprite("ui_iconframe_03-01");
                        partyLabel.GetChildComponent<tk2dTextMesh>("Font_Level").text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRESET_TEAM2");
                        break;
                    case 2:
                        partyLabel.GetChildComponent<tk2dSprite>("PartyMemberLabel").SetSprite("ui_iconframe_04-01");
                        partyLabel.GetChildComponent<tk2dTextMesh>("Font_Level").text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRESET_TEAM3");
                        break;
                }
            }
            else
            {
                if (partyLabel != null)
                    Destroy(partyLabel);
            }

            isPartyMember = value;
        }
    }

    /// <summary>
    /// Fills only the static stat captions from the locale table; SetInfo writes the values.
    /// </summary>
    public override void Init()
    {
        txtClass.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_CLASS");
        txtAttack.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_ATK");
        txtHP.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_HP");
        txtCritical.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_CRIT");
        txtDefence.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_DEF");
        txtResist.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_RST");
    }

    /// <summary>
    /// Removes this popup from the popup manager's list. Both the exit and in-party handlers close
    /// through here.
    /// </summary>
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    /// <summary>
    /// Drives the preview unit's animation with the frame's delta time. It does nothing until a
    /// unit exists.
    /// </summary>
    public void Update()
    {
        if (unit != null)
        {
            unit.AdvanceTime(Time.deltaTime);
        }
    }

    public override void Dispose()
    {
        if (unit != null)
        {
            unit.Free();
        }
    }

    /// <summary>
    /// Passing unitDefList reinitialises the navigator at currIdx and wires both arrows to
    /// OnBtnClick. Omitting the list, as OnBtnClick does, keeps the stored list and moves the
    /// navigator to the definition's position in it; IndexOf gives -1 when the definition is not in
    /// the list. An arrow press then calls back here with only the entry at navigator.CurrIdx.
    /// </summary>
    public void SetInfo(BattleUnitDefinition definition, List<BattleUnitDefinition> unitDefList = null, int currIdx = -1)
    {
        // Closes any weapon description that is still open from the previous hero.
        weaponDescription.Activate(false);

        if (unitDefList != null)
        {
            navigator.gameObject.SetActive(true);
            navigateBattleUnitDefList = unitDefList;
            navigator.Init(unitDefList, currIdx);
            navigator.OnLeftBtnClick = OnBtnClick;
            navigator.OnRightBtnClick = OnBtnClick;
        }
        else if (navigateBattleUnitDefList != null)
        {
            navigator.CurrIdx = navigateBattleUnitDefList.IndexOf(definition);
        }

        // 텍스트 박스 셋팅
        CharacterSkillDefinition skillDefine = definition.character.GetAnyAdvanceSkillDefinition();
        // The physical or magical label changes only when the hero has an advance skill whose
        // property is NORMAL or MAGIC. Otherwise it keeps whatever text and style it already had.
        if (skillDefine != null)
        {
            if (skillDefine.skillProperty == DamageType.NORMAL)
            {
                _textNormalSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = _1623;
                _textNormalSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_PHYSICAL");
            }
            else if (skillDefine.skillProperty == DamageType.MAGIC)
            {
                _textNormalSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = _1619;
                _textNormalSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_MAGICAL");
            }
        }

        if (!string.IsNullOrEmpty(definition.normalPassiveKey))
        {
            PassiveSkillDefinition passiveDefine = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(definition.normalPassiveKey);
            // Maps the passive's colour to a label: BLUE to magical, RED to physical and YELLOW to
            // support. An empty key, a missing definition or any other property leaves the label
            // unchanged.
            if (passiveDefine != null)
            {
                switch (passiveDefine.Property)
                {
                    case PassiveSkillDefinition.EPROPERTY.BLUE:
                        _textSpecialSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = _1619;
                        _textSpecialSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_MAGICAL");
                        break;

                    case PassiveSkillDefinition.EPROPERTY.RED:
                        _textSpecialSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = _1623;
                        _textSpecialSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_PHYSICAL");
                        break;

                    case PassiveSkillDefinition.EPROPERTY.YELLOW:
                        _textSpecialSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = _1624;
                        _textSpecialSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_SUPPORT");
                        break;
                }
            }
        }
        
        skillIcon.Init(definition);
        // The passive icon is hidden when no definition is found and shown again when paging to a
        // hero that has one.
        PassiveSkillDefinition pasDef = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(definition.normalPassiveKey);
        if (pasDef == null)
        {
            passiveIcon.gameObject.SetActive(false);
        }
        else
        {
            passiveIcon.gameObject.SetActive(true);
            passiveIcon.Init(LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(definition.normalPassiveKey));
        }

        // The preview unit is created under unitParent only if none exists yet. Later calls swap
        // its definition, so one model is reused while paging.
        if (unit == null)
        {
            unit = VillageUnit.New(definition, unitParent, Vector3.zero, null);
        }
        else
        {
            unit.UnitDefinition = definition;
        }

        unitDefinition = definition;

        // SetWeapon reads unit.UnitDefinition, so it has to run after the unit has been given this
        // definition.
        SetWeapon();

        txtUnitName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);

        Bounds bounds = txtUnitName.GetEstimatedMeshBoundsForString(txtUnitName.text);
        txtClassValue.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.battleClass.name);
        // The stat values come from the VillageUnit built for this definition, not from the
        // definition's fields directly.
        txtAttackValue.text = unit.AttackDamage.ToString();
        txtHPValue.text = unit.MaxHP.ToString();
        txtCriticalValue.text = unit.CriticalRatio.ToString();
        txtDefenceValue.text = unit.Defense.ToString();
        txtResistValue.text = unit.Resist.ToString();

        unitLevel.SetLevel(definition.PlayerUnitExData.level, definition.PlayerUnitExData.maxLevel, true, string.Empty);
        // At max level the bar is full and the text repeats maxExp on both sides, for example
        // 1200/1200. Below max level, an expPercent of 45 gives a bar value of 0.45 and the text
        // shows current experience over maxExp.
        if (definition.PlayerUnitExData.level == definition.PlayerUnitExData.maxLevel)
        {
            expProgress.Value = 1;
            txtExp.text = string.Format("{0}/{1}", definition.PlayerUnitExData.maxExp, definition.PlayerUnitExData.maxExp);
        }
        else
        {
            expProgress.Value = definition.PlayerUnitExData.expPercent / 100f;
            txtExp.text = string.Format("{0}/{1}", definition.PlayerUnitExData.currentExp, definition.PlayerUnitExData.maxExp);
        }
        classLabelMini.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);

        star.SetStar(definition.character.grade, StarSetting.Anchor.Center);
        // Places the mini class icon to the left of the class text. For text 80 units wide, local
        // x becomes -95: the text width plus a 15-unit gap.
        bounds = txtClassValue.GetEstimatedMeshBoundsForString(txtClassValue.text);
        classLabelMini.transform.SetLocalX(-bounds.size.x - 15);

        // 리더 정보 셋팅
        leaderLabel.SetActive(unitDefinition.key == PlayerInfo.Shared.LeaderUnitID);

        // 훈련 셋팅
        if (definition.trainingStep == 0)
        {
            // Training step 0 hides the badge, the maximum step shows MAX, and any other step
            // shows a plus sign and the number, for example +3.
            unitTrainigStep.SetActive(false);
            txtUnitTrainingStep.text = string.Empty;
        }
        else if (definition.trainingStep == definition.maxTrainingStep)
        {
            unitTrainigStep.SetActive(true);
            txtUnitTrainingStep.text = "MAX";
        }
        else
        {
            unitTrainigStep.SetActive(true);
            txtUnitTrainingStep.text = string.Format("+{0}", definition.trainingStep);
        }

        // Heroes below grade 3 show the passive lock and hide every passive skill button. Grade 3
        // and above reverse both.
        if (definition.character.grade < 3)
        {
            passiveLock.SetActive(true);
        }
        else
        {
            passiveLock.SetActive(false);
        }

        for (int i = 0; i < btnPassiveSkillIcons.Length; i++)
        {
            if (definition.character.grade < 3)
            {
                btnPassiveSkillIcons[i].gameObject.SetActive(false);
            }
            else
            {
                btnPassiveSkillIcons[i].gameObject.SetActive(true);
            }
        }

        unitDesc.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.desc);
        // The scroll length is the description's height measured to include the local origin,
        // enlarged by 2%. For example, text bounds from y -200 to 0 give a length of 204. Setting
        // Value to 0 scrolls back to the start for each new hero.
        bounds = unitDesc.GetEstimatedMeshBoundsForString(unitDesc.text);
        bounds.Encapsulate(Vector3.zero);
        scrollArea.ContentLength = bounds.size.y * 1.02f;
        scrollArea.Value = 0;
    }

    /// <summary>
    /// Builds the mini class sprite name by appending the class to a fixed prefix; CLA_WIZARD, for
    /// example, gives ui_classlabel_mini_2_wizard. Any class type not listed leaves the bare prefix
    /// as the sprite name.
    /// </summary>
    public void ChangeClassLabel(UnitClassType type)
    {
        string ClassLable = "ui_classlabel_mini_2_";
        string className = "ui_classlabel_";

        switch (type)
        {
            case UnitClassType.CLA_ARCHER:
                {
                    className += "archer";
                    ClassLable += "archer";
                }
                break;
            case UnitClassType.CLA_HUNTER:
                {
                    className += "hunter";
                    ClassLable += "hunter";
                }
                break;
            case UnitClassType.CLA_PALADIN:
                {
                    className += "paladin";
                    ClassLable += "paladin";
                }
                break;
            case UnitClassType.CLA_PRIEST:
                {
                    className += "priest";
                    ClassLable += "priest";
                }
                break;
            case UnitClassType.CLA_WARRIOR:
                {
                    className += "warrior";
                    ClassLable += "warrior";
                }
                break;
            case UnitClassType.CLA_WIZARD:
                {
                    className += "wizard";
                    ClassLable += "wizard";
                }
                break;
        }

        classLabelMini.SetSprite(ClassLable);
    }

    /// <summary>
    /// With the hero's own weapon, attack comes from the weapon definition and HP and critical come
    /// from the unit's enchant values, all rounded up. Critical is scaled to a percentage, so 0.125
    /// displays as 13. Defence and resist show 0 in both branches. With the default weapon the icon
    /// is hidden and all five values are 0.
    /// </summary>
    public void SetWeapon()
    {
        if (unit.UnitDefinition.useDefaultWeapon == false)
        {
            weaponIcon.gameObject.SetActive(true);
            weaponIcon.SetWeapon(unit.WeaponDefinition);

            weaponAttackValue.SetValue(Mathf.CeilToInt(unit.WeaponDefinition.attackDamage));
            weaponDefenceValue.SetValue(Mathf.CeilToInt(0));
            weaponResistValue.SetValue(Mathf.CeilToInt(0));
            weaponHPValue.SetValue(Mathf.CeilToInt(unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.HP_VALUE)));
            weaponCriticalValue.SetValue(Mathf.CeilToInt(Mathf.CeilToInt(unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.CRIT_PROB_RATIO) * 100)));
            txtWeaponGrade.text = unit.WeaponDefinition.grade.ToString();
        }
        else
        {
            weaponIcon.gameObject.SetActive(false);

            weaponAttackValue.SetValue(0);
            weaponDefenceValue.SetValue(0);
            weaponResistValue.SetValue(0);
            weaponHPValue.SetValue(0);
            weaponCriticalValue.SetValue(0);
        }
    }

    /// <summary>
    /// Arrow callback for the navigator, so a list must already have been passed to SetInfo. It
    /// reshows the entry at the navigator's current index without passing the list, so the
    /// navigator is repositioned rather than reinitialised.
    /// </summary>
    public void OnBtnClick()
    {
        SetInfo(navigateBattleUnitDefList[navigator.CurrIdx]);
    }

    public void tk2dEvent_InParty()
    {
        this.Exit();
    }

    void tk2dEvent_Exit()
    {
        this.Exit();
    }

    /// <summary>
    /// Shows the shown hero's advance skill in the shared description popup, anchored to the skill
    /// button.
    /// </summary>
    void tk2dEvent_Skill()
    {
        CharacterSkillDefinition skillDefinition = unitDefinition.character.GetAnyAdvanceSkillDefinition();
        iconDesc.SetText(skillDefinition.Name, skillDefinition.Description, skillDefinition.SubDescription, (btnSkillIcon).transform, "02");
    }
    
    void tk2dEvent_NormalPassive()
    {
        // A hero without a passive key ignores the press.
        if (!string.IsNullOrEmpty(unitDefinition.normalPassiveKey))
        {
            PassiveSkillDefinition passive = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(unitDefinition.normalPassiveKey);
            iconDesc.SetText(passive.Name, passive.Desc, passive.SubDesc, (btnNormalPassiveIcon).transform, "04");
        }
    }

    /// <summary>
    /// Toggles details for the hero's owned weapon; a hero without one ignores the press. SetInfo
    /// closes the panel again whenever the hero changes.
    /// </summary>
    void tk2dEvent_Weapon()
    {
        if(unit.UnitDefinition.OwnWeapon == null)
        {
            return;
        }
        weaponDescription.Set(unit.UnitDefinition.OwnWeapon);
        weaponDescription.Toggle();
    }
}

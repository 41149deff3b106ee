/*
 * Shows what a hero gained from an upgrade: either a scrolling list of passive skills or a single
 * advance skill with streamed description text. A caller creates the popup and calls one of the
 * SetPopup variants, which choose between the passive frame and the advance frame and fill the
 * texts. The passive lists are built by scanning every PassiveSkillDefinition that matches the
 * unit's class. Update drives the text stream every frame. Exit pops the popup and then notifies
 * OnConfirm once and OnClose with OK.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitUpgradeRewardSkillUI : Popup
{
    public event VoidDelegate OnConfirm;
    public event PopupResultDelegate OnClose;

    [SerializeField] private tk2dTextMesh skillDesc;
    [SerializeField] private AlphaTextStream _skillDescStream;
    [SerializeField] private tk2dTextMesh skillName;
    [SerializeField] private tk2dTextMesh desc;
    [SerializeField] private tk2dTextMesh title;
    [SerializeField] private tk2dSprite skillIcon;
    [SerializeField] private tk2dUIScrollableArea _scrollArea_Text;
    [SerializeField] private tk2dTextBoxStyleData advanceStyle;
    [SerializeField] private GameObject advanceFrame;
    [SerializeField] private GameObject passiveFrame;
    [SerializeField] private tk2dTextBoxStyleData passiveStyle;
    [SerializeField] private tk2dUIScrollableArea _scrollArea;
    [SerializeField] private GameObject _prefab;

    public override void Init()
    {
        AudioManager.Shared.Play("SND_SUCCESS");
    }

    public override void Exit()
    {
        // The popup is popped before the callbacks run; OnConfirm is then cleared so its handlers
        // fire only once, and OnClose runs last.
        PopupUIManager.Shared.ListPop(this, true);

        if (OnConfirm != null)
            OnConfirm();

        OnConfirm = null;

        if (OnClose != null) OnClose(this, PopupResult.OK);
    }

    void Update()
    {
        // The stream field may be unassigned, so it is checked before each advance.
        if (_skillDescStream != null)
            _skillDescStream.AdvancedTime(Time.deltaTime);
    }

    public void SetPopup(BattleUnitDefinition definition)
    {
        // A grade below HeroSSS closes the popup straight away through Exit.
        if (definition.character.grade < WeaponTypeAndGrade.HeroSSS)
        {
            Exit();
            return;
        }

        if (definition.character.grade == WeaponTypeAndGrade.HeroSSS
        ||  definition.character.grade == WeaponTypeAndGrade.DestinySSS)
        {
            // HeroSSS lists normal passives and DestinySSS lists ultimate passives, each with its
            // own title; both share the description and show the passive frame.
            if (definition.character.grade == WeaponTypeAndGrade.HeroSSS)
                SetPopup_NormalPassive(definition);
            else
                SetPopup_UltimatePassive(definition);

            title.text = (definition.character.grade == WeaponTypeAndGrade.HeroSSS)? 
                            TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_1_TITLE")
                            : TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_2_TITLE");

            desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_DESC");
            passiveFrame.SetActive(true);
            advanceFrame.SetActive(false);
        }
        else if (definition.character.grade == WeaponTypeAndGrade.HeroEX
        ||       definition.character.grade == WeaponTypeAndGrade.DestinyEX)
        {
            // SetPopup_AdvanceSkill sets both texts itself.
            SetPopup_AdvanceSkill(definition);
        }
    }

    public void SetPopup(PassiveSkillDefinition passive)
    {
        // Shows a single passive skill. The description key depends on whether the passive's type
        // is NORMAL. This variant uses the advance text style while showing the passive frame, and
        // it streams the description with the static renderer hidden.
        skillIcon.SetSprite(passive.Icon);
        desc.text = (passive.Type == PassiveSkillDefinition.ETYPE.NORMAL) ?
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_1") :
                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_2");

        skillName.text = TextLocaleDefinition.GetCurrentLocaleText(passive.Name);
        skillDesc.text = TextLocaleDefinition.GetCurrentLocaleText(passive.Desc);
        skillDesc.GetComponent<tk2dTextBoxHelper>().StyleData = advanceStyle;

        passiveFrame.SetActive(true);
        advanceFrame.SetActive(false);
        title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_TITLE");

        skillDesc.renderer.enabled = false;
        string formattedText = skillDesc.FormatText(skillDesc.text);
        _skillDescStream.SetText(formattedText);
    }

    public void SetPopup_Normal(BattleUnitDefinition definition)
    {
        // Grades below DestinySSS get the normal passive list and title; all others get the
        // ultimate list and title.
        if (definition.character.grade < WeaponTypeAndGrade.DestinySSS)
        {
            SetPopup_NormalPassive(definition);
            title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_1_TITLE");
        }
        else
        {
            SetPopup_UltimatePassive(definition);
            title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_2_TITLE");
        }

        desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_SPECIAL_DESC");
        passiveFrame.SetActive(true);
        advanceFrame.SetActive(false);
    }


    public void SetPopup_AdvanceSkill(BattleUnitDefinition definition)
    {
        // Any one advance skill of the character is shown, and the advance frame replaces the
        // passive frame.
        CharacterSkillDefinition skill = definition.character.GetAnyAdvanceSkillDefinition();

        skillIcon.SetSprite(skill.ActionBlockImage);
        desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_INFO_ADVBLK");
        title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RANKUP_ADVBLK_TITLE");
        skillName.text = TextLocaleDefinition.GetCurrentLocaleText(skill.Name);
        skillDesc.text = TextLocaleDefinition.GetCurrentLocaleText(skill.SubDescription);
        skillDesc.GetComponent<tk2dTextBoxHelper>().StyleData = advanceStyle;
        passiveFrame.SetActive(false);
        advanceFrame.SetActive(true);

        Bounds bounds = skillDesc.GetEstimatedMeshBoundsForString(skillDesc.text);
        // Including the origin in the text bounds makes the height span from the text's anchor.
        // The scroll content is 2% taller than that height (200 becomes 204), and the scroll is
        // reset to the top.
        bounds.Encapsulate(Vector3.zero);
        _scrollArea_Text.ContentLength = bounds.size.y * 1.02f;
        _scrollArea_Text.Value = 0.0f;

        // The static text is hidden so that only the streamed copy of the same formatted text
        // shows.
        skillDesc.renderer.enabled = false;
        string formattedText = skillDesc.FormatText(skillDesc.text);
        _skillDescStream.SetText(formattedText);
    }

    private void tk2dEvent_Confirm()
    {
        Exit();
    }

    public void SetPopup_NormalPassive(BattleUnitDefinition definition)
    {
        List<PassiveSkillDefinition> passiveList = GetNormalPassiveList(definition);
        (_scrollArea.ContentLayoutContainer as tk2dUILayoutContainerSizer).spacing = 78f;

        for (int i = 0; i < passiveList.Count; ++i)
        {
            tk2dUILayout prefab_UILayout = (Instantiate(_prefab) as GameObject).GetComponent<tk2dUILayout>();
            _scrollArea.ContentLayoutContainer.AddLayout(prefab_UILayout, tk2dUILayoutItem.FixedSizeLayoutItem());
            prefab_UILayout.transform.SetLocalZ(-1f);

            SimpleSkillInfo skillInfo = prefab_UILayout.GetComponent<SimpleSkillInfo>();
            skillInfo.Init(passiveList[i], true, SimpleSkillInfo.ETYPE.UnitSkill);
            skillInfo.transform.parent = _scrollArea.contentContainer.transform;
        }

        // Content length is measured once, after all items are added, so scrolling covers the
        // whole list.
        _scrollArea.ContentLength = _scrollArea.MeasureContentLength();
    }

    public void SetPopup_UltimatePassive(BattleUnitDefinition definition)
    {
        List<PassiveSkillDefinition> passiveList = GetUltimatePassiveList(definition);
        (_scrollArea.ContentLayoutContainer as tk2dUILayoutContainerSizer).spacing = 78f;

        for (int i = 0; i < passiveList.Count; ++i)
        {
            tk2dUILayout prefab_UILayout = (Instantiate(_prefab) as GameObject).GetComponent<tk2dUILayout>();
            _scrollArea.ContentLayoutContainer.AddLayout(prefab_UILayout, tk2dUILayoutItem.FixedSizeLayoutItem());
            prefab_UILayout.transform.SetLocalZ(-1f);

            SimpleSkillInfo skillInfo = prefab_UILayout.GetComponent<SimpleSkillInfo>();
            skillInfo.Init(passiveList[i], true, SimpleSkillInfo.ETYPE.UnitSkill);
            skillInfo.transform.parent = _scrollArea.contentContainer.transform;
        }

        _scrollArea.ContentLength = _scrollArea.MeasureContentLength();
    }

    /// <summary>
    /// 셀렉트된 캐릭터의 업그레이드 후의 일반 패시브 스킬 리스트를 가져온다.
    /// </summary>
    /// <param name='definition'>
    /// 선택한 캐릭터의 Definition정보
    /// </param>
    public List<PassiveSkillDefinition> GetNormalPassiveList(BattleUnitDefinition definition)
    {
        List<PassiveSkillDefinition> normalPassiveList = new List<PassiveSkillDefinition>();

        // The class text is the class enum name with its first four characters removed, in lower
        // case. For example, a member named "ABCDKnight" becomes "knight", and that is compared
        // with each passive's Class.
        var unitClassString = definition.character.battleClass.unitClassType.ToString().Remove(0, 4).ToLower();

        PassiveSkillDefinition.InitSearchingData();

        foreach (var passiveSkill in LocalDatabase.Shared.GetDefinitions<PassiveSkillDefinition>())
        {
            if (passiveSkill.Class == unitClassString          // 해당 캐릭터의 클래스와
            &&  PassiveSkillDefinition.AlreadyChecked(passiveSkill.Id) == false     // 기존에 체크한 패시브 리스트에 있지 않고
            )
            {
                PassiveSkillDefinition passive = null;
                bool ultimate = false;

                // FindValidPassive fills passive and ultimate by reference. It is the scanned
                // passiveSkill, not the found passive, that is added to the list.
                PassiveSkillDefinition.FindValidPassive(passiveSkill, ref passive, ref ultimate);

                if (passive == null)    // Validate한 패시브가 없어도 패스
                    continue;

                // Only passives that are ultimate and of NORMAL type are kept. Every entry here
                // therefore also passes GetUltimatePassiveList's test for the same definition.
                if (ultimate == true
                && passiveSkill.Type == PassiveSkillDefinition.ETYPE.NORMAL)
                {
                    normalPassiveList.Add(passiveSkill);
                }
            }
        }

        return normalPassiveList;
    }

    /// <summary>
    /// 셀렉트된 캐릭터의 업그레이드 후의 얼티메이트 패시브 스킬 리스트를 가져온다.
    /// </summary>
    /// <param name='definition'>
    /// 선택한 캐릭터의 Definition정보
    /// </param>
    public List<PassiveSkillDefinition> GetUltimatePassiveList(BattleUnitDefinition definition)
    {
        List<PassiveSkillDefinition> ultimatePassiveList = new List<PassiveSkillDefinition>();

        var unitClassString = definition.character.battleClass.unitClassType.ToString().Remove(0, 4).ToLower();

        PassiveSkillDefinition.InitSearchingData();

        foreach (var passiveSkill in LocalDatabase.Shared.GetDefinitions<PassiveSkillDefinition>())
        {
            if (passiveSkill.Class == unitClassString          // 해당 캐릭터의 클래스와
            &&  PassiveSkillDefinition.AlreadyChecked(passiveSkill.Id) == false     // 기존에 체크한 패시브 리스트에 있지 않고
            )
            {
                PassiveSkillDefinition passive = null;
                bool ultimate = false;

                PassiveSkillDefinition.FindValidPassive(passiveSkill, ref passive, ref ultimate);

                if (passive == null)    // Validate한 패시브가 없어도 패스
                    continue;

                // Every valid ultimate passive is kept, whatever its type.
                if (ultimate == true)
                {
                    ultimatePassiveList.Add(passiveSkill);
                }
            }
        }

        return ultimatePassiveList;
    }

    private int GetAllHeroes(string classKey)
    {
        PlayerTrackingType eventType = PlayerTrackingType.GET_HERO;
        PlayerTrackingData trackingData = PlayerTrackingData.Get();
        int unitClassRating = -1;

        // Returns the GET_HERO tracking value stored for classKey, or 0 when either the event type
        // or the key is missing.
        if (trackingData.PlayerTrackingList.ContainsKey(eventType)
        &&  trackingData.PlayerTrackingList[eventType].TryGetValue(classKey, out unitClassRating))
        {
            return unitClassRating;
        }

        return 0;
    }
}

/*
 * Shows one party unit in the practice popup: the face, grade, level and class, the unit's normal
 * skill, and its assigned passive, or a hidden passive slot when normalPassiveKey is empty. Clicks
 * go to the owner's OnSelectUnit.
 */
using UnityEngine;

public class PracticeSkillUnitItem : MonoBehaviour
{
    [SerializeField]
    private SimpleUnitinfo _unitInfo;
    [SerializeField]
    private SimpleSkillInfo _normalInfo;
    [SerializeField]
    private SimpleSkillInfo _specialInfo;

    public PracticeSkillUI Owner { get; private set; }
    public BattleUnitDefinition Def { get; private set; }

    public void Init(PracticeSkillUI owner, BattleUnitDefinition def)
    {
        Def = def;
        Owner = owner;

        this.SetData();
    }

    void OnClick()
    {
        Owner.OnSelectUnit(this);
    }

    public void DataRefresh()
    {
        // Reloads the definition from the local database by key. DataRefreshTo instead takes the
        // given definition, and both redraw through SetData.
        Def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(Def.key);
        this.SetData();
    }

    public void DataRefreshTo(BattleUnitDefinition def)
    {
        Def = def;
        this.SetData();
    }

    private void SetData()
    {
        _unitInfo.Set(Def.GetUnitFaceTexture(), Def.character.grade.ToString(), Def.PlayerUnitExData.level.ToString(), Def.character.battleClass.unitClassType);
        _normalInfo.InitInPractice(Def);
        if (!string.IsNullOrEmpty(Def.normalPassiveKey))
        {
            _specialInfo.Init(LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(Def.normalPassiveKey), true, SimpleSkillInfo.ETYPE.UnitSkill);
        }
        else
        {
            _specialInfo.IsActive = false;
        }
    }
}

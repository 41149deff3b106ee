using UnityEngine;

/// <summary>
/// A skill icon: a hero's action block skill or a passive (rune) with its level. An inactive icon
/// shows the lock cover instead.
/// </summary>
public class SimpleSkillInfo : MonoBehaviour
{
	/// <summary>
	/// What a rune slot allows: locked, not usable, ready to equip, or ready to upgrade.
	/// </summary>
	public enum ESKILL_STATE
	{
		Locked,
		Disable,
		Equipable,
		Upgradable,
	}

	/// <summary>
	/// Where the icon is shown: the practice screen, a skill list, or a unit's own skills.
	/// </summary>
	public enum ETYPE
	{
		UnitSkill,
		SkillInfo,
		Practice,
	}

	[SerializeField] private tk2dSprite _icon;
	[SerializeField] private tk2dTextMesh _level;
	[SerializeField] private GameObject _lock;

	private bool _isActive = true;

	public ETYPE Type { get; private set; }
	public CharacterSkillDefinition Skill { get; private set; }
	public PassiveSkillDefinition Passive { get; private set; }

	public bool IsActive
	{
		get { return _isActive; }
		set
		{
			_isActive = value;
			if (_icon != null)
				_icon.gameObject.SetActive(value);
			if (_lock != null)
				_lock.SetActive(!value);
		}
	}

	/// <summary>
	/// The hero's action block skill; a hero without one leaves the icon inactive.
	/// </summary>
	public void Init(BattleCharacterDefinition definition)
	{
		Type = ETYPE.UnitSkill;
		Passive = null;
		Skill = definition == null ? null : definition.GetAnyAdvanceSkillDefinition();
		if (Skill == null)
		{
			IsActive = false;
			return;
		}

		if (_icon != null)
			_icon.SetSprite(Skill.ActionBlockImage);
		SetLevelText(string.Empty);
		IsActive = true;
	}

	public void Init(BattleUnitDefinition definition)
	{
		Init(definition == null ? null : definition.character);
	}

	public void InitBlock(BattleUnitDefinition definition)
	{
		Init(definition);
	}

	/// <summary>
	/// Same skill icon for the practice screen, from the unit as edited there.
	/// </summary>
	public void InitInPractice(BattleUnitDefinition definition)
	{
		Init(definition);
		Type = ETYPE.Practice;
	}

	/// <summary>
	/// A passive with its level; a missing passive or is_available false leaves the icon inactive.
	/// </summary>
	public void Init(PassiveSkillDefinition definition, bool is_available = true, ETYPE type = ETYPE.UnitSkill)
	{
		Type = type;
		Skill = null;
		Passive = definition;
		if (definition == null)
		{
			IsActive = false;
			return;
		}

		if (_icon != null)
			_icon.SetSprite(ResourceManager.Shared.AllSkillCollection, definition.Icon);
		SetLevelText(string.Format("LV{0}", definition.Level));
		IsActive = is_available;
	}

	/// <summary>
	/// Shows the next level of the passive shown now.
	/// </summary>
	public void UpgradeTo(PassiveSkillDefinition definition)
	{
		Init(definition, true, Type);
	}

	private void SetLevelText(string text)
	{
		if (_level != null)
			_level.text = text;
	}
}

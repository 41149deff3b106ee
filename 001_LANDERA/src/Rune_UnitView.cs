/*
 * Shows one unit in the unit list of the rune screen, drawing its info and normal passive skill
 * and passing clicks to the owning controller. Marked swaps the toggle button sprites only when
 * its value changes.
 */
#region

using UnityEngine;

#endregion

public class Rune_UnitView : MonoBehaviour
{
	[SerializeField] private SimpleUnitinfo _unitInfo = null;
	[SerializeField] private SimpleSkillInfo _normalInfo = null;

	[SerializeField] private tk2dSlicedSprite _onState = null;
	[SerializeField] private tk2dSlicedSprite _offState = null;

	bool marked = false;

	[SerializeField] private SimpleTargetFinder _stf = null;

	public bool Marked
	{
		get
		{
			return marked;
		}
		set
		{
			if(marked != value)
			{
				marked = value;

				UpdateToggleBtnSprite();
			}
		}
	}

	private void UpdateToggleBtnSprite()
	{
		if(marked == true)
		{
			_onState.SetSprite("ui_list_btn_A_profile_02_click");
			_offState.SetSprite("ui_list_btn_A_profile_02_unclick");
		}
		else 
		{
			_onState.SetSprite("ui_list_btn_A_profile_01_click");
			_offState.SetSprite("ui_list_btn_A_profile_01_unclick");
		}
	}

	public RuneUIController Owner { get; private set; }
	public BattleUnitDefinition Def { get; private set; }

	public void Init(RuneUIController owner, BattleUnitDefinition def)
	{
		Def = def;
		Owner = owner;

		SetData();
	}

	private void OnClick()
	{
		Owner.OnSelectUnit(this);
	}

	/// <summary>
	/// Looks the definition up again by its key, so changes in the local database since Init are
	/// drawn.
	/// </summary>
	public void DataRefresh()
	{
		Def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(Def.key);
		SetData();
	}

	private void SetData()
	{
		_unitInfo.Set(Def, null);

		// A unit without a normal passive key hides the skill slot instead of loading a
		// definition.
		if (string.IsNullOrEmpty(Def.normalPassiveKey) == false)
		{
			_normalInfo.Init(
				LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(Def.normalPassiveKey),
				true,
				SimpleSkillInfo.ETYPE.UnitSkill);
		}
		else
		{
			_normalInfo.IsActive = false;
		}
	}

	/// <summary>
	/// On a match the target finder is registered for the tutorial and true is returned; otherwise
	/// nothing changes.
	/// </summary>
	public bool FindTutorialBattleUnit_Grade(int grade)
	{
		if(Def.character.grade == grade)
		{
			_stf.Add();
			return true;
		}
		return false;
	}

	public bool FindTutorialBattleUnit_Key(string key)
	{
		if(Def.characterKey == key)
		{
			_stf.Add();
			return true;
		}
		return false;
	}

	public void OnDestroy()
	{
		_stf = null;
	}
}

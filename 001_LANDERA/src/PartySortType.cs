/*
 * Keeps the unit-list sort order in a static field shared by several party screens, builds the
 * toggle buttons that choose it, and supplies the comparison used to sort units. Init must run
 * first. It clones twelve buttons in the same order as SortingType, so a toggle group's
 * SelectedIndex casts straight to the enum, and then selects the starting type. OnChangeSortType
 * stores a new choice and pushes it to whichever linked screens are assigned. SortingReady
 * recomputes stats only for the stat-based orders, whose comparisons read BaseProps, so it belongs
 * before a sort that uses SortUnitList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PartySortType : MonoBehaviour 
{
	/// <summary>
	/// This is static, so every screen and instance reads and writes the same order. It stays GRADE
	/// until Init or a toggle changes it.
	/// </summary>
	public static SortingType CurrentSortingType = SortingType.GRADE;

	[SerializeField] PartySelectUI _partySelectUI;
	[SerializeField] PresetEditorUI _presetEditorUI;
	[SerializeField] PartyManageUIManager _partyManageUI;
	[SerializeField] FriendPartyUIManager _friendPartyManageUI;
	[SerializeField] PvPWavesPartySelect _twPartyManageUI;
	[SerializeField] Transform _trSortButtonContent;
	[SerializeField] GameObject _goSortButtonPrefab;
	[SerializeField] tk2dUIToggleButtonGroup _toggleSortType;

	/// <summary>
	/// Set at the end of Init. Until then, OnChangeSortType only records the choice and does not
	/// push it to screens.
	/// </summary>
	bool isInit;

	/// <summary>
	/// Maps a sort type to a localisation key; any value without a case returns an empty string.
	/// </summary>
	public static string GetSortToText(SortingType sortType)
	{
		switch (sortType)
		{
		case SortingType.ATTACKPOWER:		return "TEXT_CHA_ATK";
		case SortingType.HP:				return "TEXT_CHA_HP_LONG";
		case SortingType.CRITICALCHANCE:	return "TEXT_CHA_CRIT";
		case SortingType.ARMOR:				return "TEXT_CHA_DEF";
		case SortingType.RESISTANCE:		return "TEXT_CHA_RST";
		case SortingType.CRITICALDAMAGE:	return "TEXT_CHA_CRIT_DMG";
		case SortingType.ACCURACY:			return "TEXT_CHA_ACC";
		case SortingType.DODGE:				return "TEXT_CHA_DODGE";
		case SortingType.GRADE:				return "TEXT_GRADE_LONG";
		case SortingType.LEVEL:				return "TEXT_CHA_LEVEL_LONG";
		case SortingType.TRAINING:			return "TEXT_BUTTON_TRAINING_LONG";
		case SortingType.GETTING:			return "TEXT_SEARCH_ACQUIRE";
		}

		return string.Empty;
	}

	public static string GetSortToText()
	{
		return GetSortToText(CurrentSortingType);
	}


	public void Init(SortingType firstSort)
	{
		// The twelve slots equal the enum member count, and slot index equals enum value.
		tk2dUIToggleButton[] buttons = new tk2dUIToggleButton[12];

		// 스텟
		for (int i = 0; i < 8; ++i)
		{
			// The first column holds the eight stat orders, spaced 48 units downward: i = 3
			// (ARMOR) sits at y = -144.
			GameObject go = Instantiate(_goSortButtonPrefab) as GameObject;
			go.transform.parent = _trSortButtonContent;
			KyExtension.Reset(go.transform);
			KyExtension.SetLocalY(go.transform, (float)(i * -48));
			var text = go.GetComponent<TextSettingArray>();
			SortingType st = (SortingType)i;
			text.SetText(GetSortToText(st));

			var toggle = go.GetComponent<tk2dUIToggleButton>();
			buttons[i] = toggle;
		}

		// 나머지 4개
		for (int i = 0; i < 4; ++i)
		{
			GameObject go = (Instantiate(_goSortButtonPrefab) as GameObject) as GameObject;
			go.transform.parent = _trSortButtonContent;
			KyExtension.Reset(go.transform);
			// The second column, at x = 138, holds enum values 8 to 11 (GRADE to GETTING) and
			// restarts at y = 0.
			KyExtension.SetLocalX(go.transform, 138f);
			KyExtension.SetLocalY(go.transform, (float)(i * -48));
			var text = go.GetComponent<TextSettingArray>();
			SortingType st = (SortingType)(8 + i);
			text.SetText(GetSortToText(st));

			var toggle = go.GetComponent<tk2dUIToggleButton>();
			buttons[8 + i] = toggle;
		}

		// 클릭에 관한 세팅
		_toggleSortType.AddNewToggleButtons(buttons);
		// The template object has already been cloned twelve times and is hidden so only the
		// clones show.
		_goSortButtonPrefab.SetActive(false);

		CurrentSortingType = firstSort;
		// The stored type is set before the group index. A change callback fired by this
		// assignment would therefore see an unchanged type and return early.
		_toggleSortType.SelectedIndex = (int)firstSort;

		isInit = true;
	}

	public void OnChangeSortType(tk2dUIToggleButtonGroup toggle)
	{
		// Relies on button order matching enum order, as built in Init.
		SortingType selectType = (SortingType)toggle.SelectedIndex;
		// Choosing the already active order returns before the panel is hidden, so the panel stays
		// open.
		if (CurrentSortingType == selectType)
			return;

		CurrentSortingType = selectType;
		if (!isInit)
			return;

		// 실제 리스트 애들 업데이트
		if (_partySelectUI != null)
			_partySelectUI.SetSorting(CurrentSortingType);
		if (_presetEditorUI != null)
			_presetEditorUI.SetSorting(CurrentSortingType);
		if (_partyManageUI != null)
			_partyManageUI.SetSorting(CurrentSortingType);
		if (_friendPartyManageUI != null)
			_friendPartyManageUI.SetSorting(CurrentSortingType);
		if (_twPartyManageUI != null)
			_twPartyManageUI.SetSorting(CurrentSortingType);

		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// GRADE, LEVEL, TRAINING and GETTING read fields that are not recomputed here, so those orders
	/// skip the per-unit update.
	/// </summary>
	public static void SortingReady(List<BattleUnitDefinition> unitList)
	{
		switch (CurrentSortingType)
		{
		case SortingType.ATTACKPOWER:
		case SortingType.HP:
		case SortingType.CRITICALCHANCE:
		case SortingType.ARMOR:
		case SortingType.RESISTANCE:
		case SortingType.CRITICALDAMAGE:
		case SortingType.ACCURACY:
		case SortingType.DODGE:
			foreach(var unit in unitList)
			{
				unit.UpdateBaseProps();
				unit.UpdateReinforeces(unit.trainingStep);
			}
			break;
		}
	}

	/// <summary>
	/// Comparison for List.Sort, ordering larger primary values first. For ATTACKPOWER with a = 120
	/// and b = 150, b.CompareTo(a) is positive, so b sorts ahead of a. Ties fall through to class
	/// type ascending, rarity descending, characterKey ascending, then level and training step
	/// descending. It returns 0 only when all of these match.
	/// </summary>
	public static int SortUnitList(BattleUnitDefinition a, BattleUnitDefinition b)
	{
		switch (CurrentSortingType)
		{
		case SortingType.ATTACKPOWER:
			if (a.BaseProps.attackDamage != b.BaseProps.attackDamage)
				return b.BaseProps.attackDamage.CompareTo(a.BaseProps.attackDamage);
			break;

		case SortingType.HP:
			if (a.BaseProps.maxHp != b.BaseProps.maxHp)
				return b.BaseProps.maxHp.CompareTo(a.BaseProps.maxHp);
			break;

		case SortingType.CRITICALCHANCE:
			if (a.BaseProps.criticalRate != b.BaseProps.criticalRate)
				return b.BaseProps.criticalRate.CompareTo(a.BaseProps.criticalRate);
			break;

		case SortingType.CRITICALDAMAGE:
			if (a.BaseProps.criticalPower != b.BaseProps.criticalPower)
				return b.BaseProps.criticalPower.CompareTo(a.BaseProps.criticalPower);
			break;

		case SortingType.ARMOR:
			if (a.BaseProps.defense != b.BaseProps.defense)
				return b.BaseProps.defense.CompareTo(a.BaseProps.defense);
			break;

		case SortingType.RESISTANCE:
			if (a.BaseProps.resist != b.BaseProps.resist)
				return b.BaseProps.resist.CompareTo(a.BaseProps.resist);
			break;

		case SortingType.ACCURACY:
			if (a.BaseProps.hitRate != b.BaseProps.hitRate)
				return b.BaseProps.hitRate.CompareTo(a.BaseProps.hitRate);
			break;

		case SortingType.DODGE:
			if (a.BaseProps.dodge != b.BaseProps.dodge)
				return b.BaseProps.dodge.CompareTo(a.BaseProps.dodge);
			break;
		case SortingType.GRADE:
			if (a.character.grade != b.character.grade)
				return b.character.grade.CompareTo(a.character.grade);
			break;
		// Units of equal level are ordered by grade before the shared tie-breaks.
		case SortingType.LEVEL:
			if (a.PlayerUnitExData.level != b.PlayerUnitExData.level)
				return b.PlayerUnitExData.level.CompareTo(a.PlayerUnitExData.level);
			else
			{
				if (a.character.grade != b.character.grade)
					return b.character.grade.CompareTo(a.character.grade);
			}
			break;
		case SortingType.TRAINING:
			if (a.trainingStep != b.trainingStep)
				return b.trainingStep.CompareTo(a.trainingStep);
			else
			{
				if (a.character.grade != b.character.grade)
					return b.character.grade.CompareTo(a.character.grade);
			}
			break;

		// A larger createdDateTime comes first; equal values fall back to grade.
		case SortingType.GETTING:
			if (a.createdDateTime != b.createdDateTime)
				return b.createdDateTime.CompareTo(a.createdDateTime);
			else
			{
				if (a.character.grade != b.character.grade)
					return b.character.grade.CompareTo(a.character.grade);
			}
			break;
		}

		// These shared tie-breaks apply to every sort type once its primary key is equal.
		if (a.character.battleClass.unitClassType != b.character.battleClass.unitClassType)
			return a.character.battleClass.unitClassType.CompareTo(b.character.battleClass.unitClassType);

		if (a.character.unitRarityType != b.character.unitRarityType)
			return b.character.unitRarityType.CompareTo(a.character.unitRarityType);

		if (a.characterKey != b.characterKey)
			return a.characterKey.CompareTo(b.characterKey);

		// Level was already compared as the primary key for LEVEL, so it is skipped there.
		if (CurrentSortingType != SortingType.LEVEL)
		{
			if (a.PlayerUnitExData.level != b.PlayerUnitExData.level)
				return b.PlayerUnitExData.level.CompareTo(a.PlayerUnitExData.level);
		}

		if (CurrentSortingType != SortingType.TRAINING)
		{
			if (a.trainingStep != b.trainingStep)
				return b.trainingStep.CompareTo(a.trainingStep);
		}
		return 0;
	}

	public void OnTogglePanel()
	{
		// Flips the panel's visibility; OnChangeSortType hides it again after a new choice.
		this.gameObject.SetActive(! this.gameObject.activeSelf);
	}

	/// <summary>
	/// Member order is load-bearing: Init places values 0–7 in the first column and 8–11 in the
	/// second, and toggle indices cast directly to these values.
	/// </summary>
	public enum SortingType
	{
		ATTACKPOWER,
		HP,
		CRITICALCHANCE,
		ARMOR,
		RESISTANCE,
		CRITICALDAMAGE,
		ACCURACY,
		DODGE,
		GRADE,
		LEVEL,
		TRAINING,
		GETTING
	}
}

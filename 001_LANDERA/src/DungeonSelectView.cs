/*
 * Each row of the stage list fills its floor, title, difficulty and cost labels from a stage and
 * shows either its normal or its locked layer. Unlock state comes from comparing the chapter's
 * saved MaxPriority with the stage's Priority. The locked layer copies the same texts, so both
 * layers read alike. DungeonSelectUI reads StageDef to map a selected toggle back to its stage and
 * calls Refresh when the popup reactivates.
 */
using UnityEngine;

public class DungeonSelectView : MonoBehaviour
{
	[SerializeField]
	private GameObject _normalLayer;
	[SerializeField]
	private GameObject _lockedLayer;

	[SerializeField]
	private GameObject _clear;

	[SerializeField]
	private tk2dTextMesh _floor;
	[SerializeField]
	private tk2dTextMesh _title;

	[SerializeField]
	private tk2dTextMesh _lock_floor;
	[SerializeField]
	private tk2dTextMesh _lock_title;

	[SerializeField]
	private tk2dTextMesh _difficulty;
	[SerializeField]
	private TextFontChanger _difficulty_font;
	[SerializeField]
	private tk2dTextMesh _lock_difficulty;

	[SerializeField]
	private tk2dTextMesh _meat;

	[SerializeField]
	private tk2dSlicedSprite[] _bgkeys;
	[SerializeField]
	private tk2dSlicedSprite[] _bghearts;

	private StageDefinition _stageDef;
	public StageDefinition StageDef { get { return _stageDef; } }

	public void Init(ChapterDefinition chapter, StageDefinition dd)
	{
		_stageDef = dd;

		// Floor text is the localized prefix, the stage priority, then the localized postfix, each
		// affix dropped when empty. Priority 3 with no affixes gives "3".
		_floor.text = string.Format("{0}{1}{2}", string.IsNullOrEmpty(chapter.StageLevelPrefix) ? string.Empty : TextLocaleDefinition.GetCurrentLocaleText(chapter.StageLevelPrefix)
			, _stageDef.Priority, string.IsNullOrEmpty(chapter.StageLevelPostfix) ? string.Empty : TextLocaleDefinition.GetCurrentLocaleText(chapter.StageLevelPostfix));
		_title.text = TextLocaleDefinition.GetCurrentLocaleText(_stageDef.Name);

		_lock_floor.text = _floor.text;
		_lock_title.text = _title.text;

		// Starts in the unlocked state, so only the test below decides the lock; a chapter with no
		// saved record falls into the locked branch.
		collider.enabled = true;
		_lockedLayer.SetActive(false);
		_normalLayer.SetActive(true);

		// A stage is unlocked when MaxPriority is at least its Priority, and marked clear only
		// when strictly greater. With MaxPriority 3, stage 2 is clear, stage 3 is open and
		// unmarked, and stage 4 is locked with its collider off.
		if (PlayerDungeonData.ContainsKey(_stageDef.ChapterID) &&
			PlayerDungeonData.GetValue(_stageDef.ChapterID).MaxPriority >= _stageDef.Priority)
		{
			collider.enabled = true;
			_lockedLayer.SetActive(false);
			_normalLayer.SetActive(true);
			if (PlayerDungeonData.GetValue(_stageDef.ChapterID).MaxPriority > _stageDef.Priority)
			{
				_clear.SetActive(true);
			}
			else
			{
				_clear.SetActive(false);
			}
		}
		else
		{
			collider.enabled = false;
			_normalLayer.SetActive(false);
			_clear.SetActive(false);
			_lockedLayer.SetActive(true);
		}

		// Raid stages show the heart backgrounds, others the key backgrounds; the other set is not
		// hidden here.
		if (dd.ID.Contains("RAID"))
		{
			foreach (tk2dSlicedSprite t in _bghearts)
			{
				t.gameObject.SetActive(true);
			}
		}
		else
		{
			foreach (tk2dSlicedSprite t in _bgkeys)
			{
				t.gameObject.SetActive(true);
			}
		}

		SetDifficulty();
		SetMeat();
	}

	private void SetDifficulty()
	{
		StageDifficultyType difficulty = _stageDef.GetDifficulty();
		// Each known difficulty sets both font and text. Any other value leaves the previous text,
		// which the locked label then copies.
		switch (difficulty)
		{
		case StageDifficultyType.EASY:
			_difficulty_font.Change((int)FontKind.GOLDEN);
			_difficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_EASY");
			break;
		case StageDifficultyType.NORMAL:
			_difficulty_font.Change((int)FontKind.SILVER);
			_difficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_NORMAL");
			break;
		case StageDifficultyType.HARD:
			_difficulty_font.Change((int)FontKind.RED);
			_difficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_HARD");
			break;
		}

		_lock_difficulty.text = _difficulty.text;
	}

	private void SetMeat()
	{
		// The same HeartNeed figure serves as the cost for both hearts and keys.
		_meat.text = string.Format("{0}", _stageDef.HeartNeed);

	}

	/// <summary>
	/// Maps four reward types to icon sprite names; any other type gives an empty string.
	/// </summary>
	private string ConvertToRewardImageName(EREWARD_TYPE type)
	{
		switch (type)
		{
		case EREWARD_TYPE.GOLD:
			return "ui_icon_coin_01";
		case EREWARD_TYPE.JEWEL:
			return "ui_icon_crystal_01";
		case EREWARD_TYPE.HERO:
			return "ui_icon_soldier_01";
		case EREWARD_TYPE.WEAPON:
			return "ui_icon_weapon_01";
        default:
            break;
		}

		return string.Empty;
	}

    /// <summary>
    /// Only the difficulty labels are rebuilt; unlock state stays as set by Init.
    /// </summary>
    public void Refresh()
    {
        SetDifficulty();
    }
}

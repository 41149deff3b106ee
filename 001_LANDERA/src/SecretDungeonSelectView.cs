/*
 * Shows one stage of a chapter as a selectable entry. Init stores the stage definition and fills
 * the floor, title, difficulty and map-need texts. It then compares the player's highest reached
 * priority in that chapter with this stage's priority to decide whether the entry is locked, open
 * or cleared. Refresh only redraws the difficulty label and leaves the lock and clear state as
 * Init set it.
 */
using UnityEngine;

public class SecretDungeonSelectView : MonoBehaviour {
	[SerializeField] GameObject _lockedLayer;
	[SerializeField] GameObject _clear;
	[SerializeField] tk2dTextMesh _floor;
	[SerializeField] tk2dTextMesh _title;
	[SerializeField] tk2dTextMesh _difficulty;
    [SerializeField] TextFontChanger _difficulty_font;
    [SerializeField] tk2dTextMesh _txtNeedMap;
	StageDefinition _stageDef;
	
	public StageDefinition StageDef { get { return _stageDef; } }
	
	public void Init(StageDefinition dd) {
		_stageDef = dd;

        // The floor label is the stage Priority placed between two locale texts, so priority 3
        // gives the underground prefix, then "3", then the floor suffix.
        _floor.text = string.Format("{0}{1}{2}", 
                                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_UNDERGROUND"),
                                    _stageDef.Priority,
                                    TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_FLOOR"));
		_title.text = TextLocaleDefinition.GetCurrentLocaleText(_stageDef.Name);
		// These are reset to the unlocked look first; the branch below sets them again either way.
		collider.enabled = true;
		_lockedLayer.SetActive(false);

		// A stage is playable when the chapter has player data and its MaxPriority is at least
		// this stage's Priority. It counts as cleared only when MaxPriority is strictly greater.
		// With MaxPriority 4, stage 3 is open and cleared, stage 4 is open but not cleared, and
		// stage 5 is locked with its collider off.
		if (PlayerDungeonData.ContainsKey(_stageDef.ChapterID) &&
			PlayerDungeonData.GetValue(_stageDef.ChapterID).MaxPriority >= _stageDef.Priority) {
			collider.enabled = true;
			_lockedLayer.SetActive(false);
			if (PlayerDungeonData.GetValue(_stageDef.ChapterID).MaxPriority > _stageDef.Priority) {
				_clear.SetActive(true);
			}
			else {
				_clear.SetActive(false);
			}
		}
		else {
			collider.enabled = false;
			_clear.SetActive(false);
			_lockedLayer.SetActive(true);
		}
		SetDifficulty();
		SetMeat();
	}
	
	public void Refresh() {
		SetDifficulty();
	}
	
	void SetDifficulty() {
		StageDifficultyType difficultyType = _stageDef.GetDifficulty();
        // Font indexes 0, 1 and 2 go with EASY, NORMAL and HARD. Any other difficulty value leaves
        // the font and label unchanged.
        switch (difficultyType) {
        case StageDifficultyType.EASY:
            _difficulty_font.Change(0);
            _difficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_EASY");
            break;
        case StageDifficultyType.NORMAL:
            _difficulty_font.Change(1);
            _difficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_NORMAL");
            break;
        case StageDifficultyType.HARD:
            _difficulty_font.Change(2);
            _difficulty.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SELECT_HARD");
            break;
        }
	}

	void SetMeat() 
	{ 
		// Shows the stage's MapNeed number as plain text.
		_txtNeedMap.text = string.Format("{0}", _stageDef.MapNeed); 
	}
}

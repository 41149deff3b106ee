/*
 * Renders one stage row of the soul stage list. Init binds a StageDefinition and shows its
 * localized name. UpdateState picks the locked or normal layer and a status badge from the
 * chapter's playable status at Priority minus one, then sets the difficulty label, while Refresh
 * redoes only the difficulty.
 */
using UnityEngine;

public class SoulSelectView : MonoBehaviour
{	
	[SerializeField] private GameObject					_normalLayer;
	[SerializeField] private GameObject					_lockedLayer;
	[SerializeField] private GameObject					_sprReset;
	[SerializeField] private GameObject					_sprRestart;
	[SerializeField] private GameObject					_sprEvent;
	[SerializeField] private GameObject					_eventLayer;

	[SerializeField] private tk2dTextMesh				_title;
	[SerializeField] private tk2dTextMesh				_lock_title;
	[SerializeField] private tk2dTextMesh				_difficulty;
	[SerializeField] private TextFontChanger _difficulty_font;
	[SerializeField] private tk2dTextMesh				_lock_difficulty;

	[SerializeField] private tk2dSlicedSprite[] _bgkeys;
    [SerializeField] private tk2dSlicedSprite[] _bghearts;

	private StageDefinition _stageDef;
	
	public StageDefinition StageDef {
		get { return _stageDef; }
	}
	
	public void Init(StageDefinition dd) {
		_stageDef = dd;
		_title.text = TextLocaleDefinition.GetCurrentLocaleText (_stageDef.Name);
		// The locked layer mirrors the title so both layers show the same name.
		_lock_title.text = _title.text;
		UpdateState ();
	}

	public void UpdateState() {
		SetByCurrentStatus ();
		SetDifficulty ();
	}
	
	private void SetByCurrentStatus() {
		// All badges are hidden first, so at most one of reset, restart or event shows.
		_sprReset.SetActive (false);
		_sprRestart.SetActive (false);
		_sprEvent.SetActive (false);

		PlayableSubscenario playableSubscenario = PlayableSubscenario.GetValue (_stageDef.ChapterID) [_stageDef.Priority - 1];
		// Locked rows disable their collider and so stop receiving input through it.
		if (playableSubscenario.Status == PlayableSubscenario.StageStatus.LOCK) {
			this.collider.enabled = false;
			_normalLayer.SetActive(false);
			_lockedLayer.SetActive(true);
		} else {
			this.collider.enabled = true;
			_normalLayer.SetActive(true);
			_lockedLayer.SetActive(false);
			if(playableSubscenario.Status == PlayableSubscenario.StageStatus.CLEAR) 
				_sprReset.SetActive (true);
			else if(playableSubscenario.Status == PlayableSubscenario.StageStatus.REOPEN)
				_sprRestart.SetActive (true);
			else if(playableSubscenario.Status == PlayableSubscenario.StageStatus.OPEN && playableSubscenario.IsEvent) 
				_sprEvent.SetActive (true);
		}
		// The event layer follows IsEvent for every status, locked included.
		_eventLayer.SetActive (playableSubscenario.IsEvent);
	}

	private void SetDifficulty() {
        StageDifficultyType difficulty = _stageDef.GetDifficulty();

        // Uses font index 0, 1 or 2 per difficulty. Any other value keeps the previous text, which
        // the lock label then copies.
        switch (difficulty)
        {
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
		_lock_difficulty.text = _difficulty.text;
	}

	public void Refresh ()
	{
		SetDifficulty ();
	}
}

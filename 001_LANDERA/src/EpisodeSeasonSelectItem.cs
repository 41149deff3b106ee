/*
 * Shows one season entry for one difficulty, decides from player progress whether it can be
 * entered, and on start writes the chosen season and difficulty to static selections before
 * calling back the owning list. Set must run first, since both click handlers and FindSeason use
 * what it stores.
 */
using UnityEngine;

public class EpisodeSeasonSelectItem : MonoBehaviour
{
	#region GAMEOBJECT MEMBERS

	[SerializeField]tk2dSprite _sprBG;
	[SerializeField]tk2dSprite _sprBG_lock;
	[SerializeField]tk2dTextMesh _txtTitle;
	[SerializeField]tk2dTextMesh _txtSubTitle;
	[SerializeField]tk2dTextMesh _txtDifficulty;
	[SerializeField]TextFontChanger _fontDifficulty;
	[SerializeField]GameObject _btnStart;
	[SerializeField]GameObject _btnStartUnable;

	#endregion

	#region PRIVATE MEMBERS

	EpisodeSeasonSelectUI _manager;
	EpisodeSeasonType	_episodeSeasonType;
	bool				_bHardMode = false;
	[SerializeField]SimpleTargetFinder _stf;

	#endregion

	#region HELPER METHODS

	public void Set(EpisodeSeasonSelectUI manager, EpisodeSeasonType episodeSeasonType, bool isHard, int index)
	{
		_manager = manager;
		_episodeSeasonType = episodeSeasonType;


		_bHardMode = isHard;

		// The enum value picks the sprite and the text keys: season 3 uses sprite season_3, and
		// its title reads as the localized name followed by " #" and index.
		int seasonNumber = (int)_episodeSeasonType;
		_sprBG.SetSprite("season_" + seasonNumber);
		_sprBG_lock.SetSprite("season_" + seasonNumber);

		_txtTitle.text = string.Format("{0} #{1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_GATE_SCENARIO_NAME_" + seasonNumber), index);
		_txtSubTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GATE_SCENARIO_SUB_" + seasonNumber);
		_txtDifficulty.text = TextLocaleDefinition.GetCurrentLocaleText(isHard ? "TEXT_STAGE_SELECT_DIFF_HARD" : "TEXT_STAGE_SELECT_DIFF_NORMAL");

		// The season is open when its number is at most the playable one; hard also needs its own
		// unlock, so season 2 with playable season 2 stays locked in hard if IsOpenHardMode(2) is
		// false.
		bool isOpened = seasonNumber <= PlayerInfo.Shared.playableEpisodeSeasonNumber ? true : false;
		if( isOpened && isHard == true )
			isOpened = PlayerInfo.Shared.IsOpenHardMode(seasonNumber);

		_btnStart.SetActive(isOpened);
		_btnStartUnable.SetActive(!isOpened);

		if( isOpened )
		{
			_fontDifficulty.Change(isHard ? 1 : 0);	
		}
		else
		{
			_fontDifficulty.Change(2);	// 비활성때
		}
	}
	#endregion

	#region EVENT METHODS
	public void OnStartBtnClick()
	{
		// Both statics are set before notifying the manager, so its handler already sees this
		// entry's choice.
		ChapterDefinition.SelectedEpisodeSeasonType = _episodeSeasonType;
		StageSelectUIManager.ChapterType = _bHardMode ? ESUB_CHAPTER_TYPE.HARD : ESUB_CHAPTER_TYPE.NORMAL;

		_manager.OnStartBtnClick();
	}

	void OnStartUnableBtnClick()
	{
		ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GATE_SCENARIO_ENTER_UNABLE"), 
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_GATE_SCENARIO_ENTER_UNABLE_DESC"), 
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"), SimpleMessageBoxPopup.Style.CONFIRM);
	}
	#endregion

	// Return True if found.
	public bool FindSeason(EpisodeSeasonType type)
	{
		// Only a matching entry registers its target finder.
		if( _episodeSeasonType == type )
		{
			_stf.Add();
			return true;
		}

		return false;
	}

	void OnDestroy()
	{
		_manager = null;
		_sprBG = null;
		_stf = null;
	}
}

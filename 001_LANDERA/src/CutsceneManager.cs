/*
 * Chooses and chains cutscenes from CutsceneData through a lazily created singleton. Each entry's
 * ExecuteInfo must name either a PopupType, which plays a CutsceneFlowController popup, or a
 * Cutscene.Meta.EMETHOD, which runs a meta tutorial method. Stage-based playback plays the first
 * key and then hands off to PlaySequencial, which re-queries the keys after each completion and
 * stops once the first key is already in PlayerCutsceneData. List and stream playback chain
 * cutscenes by index through completion callbacks and restore the saved BGM after the last one. A
 * per-id ECUTSCENE_STATE is also kept as a string in PlayerPrefs.
 */
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;
using System;


public class CutsceneManager
{
	#region Enum
	/// <summary>
	/// Stored in PlayerPrefs by member name, so renaming a member turns stored values into unknown
	/// strings, which the readers treat as NOT_YET.
	/// </summary>
	public enum ECUTSCENE_STATE
	{
		NOT_YET,
		DOING,
		DONE,
	}
	#endregion

	#region Field
	static CutsceneManager _inst;
	/// <summary>
	/// Holds one callback at a time; a new TryPlay or TryPlay_Force replaces the callback of any
	/// chain still running.
	/// </summary>
	VoidDelegate _onFinished;
	Cutscene.Meta.Methods _metaMethods = new Cutscene.Meta.Methods();
	#endregion

	#region Property
	public static CutsceneManager Inst
	{
		get
		{
			if (_inst == null) _inst = new CutsceneManager();
			return _inst;
		}
	}
	#endregion

	#region Constructor
	CutsceneManager() { }
	#endregion

	#region Method Public
	public void Clear()
	{
		_onFinished = null;
		if (_metaMethods != null)
			_metaMethods.Clear();
	}
	#endregion

	#region Method Private
	/// <summary>
	/// The match against a PopupType name is exact and case-sensitive; that same string is passed
	/// to CreateCutscenePopup.
	/// </summary>
	private bool IsCutscene(string key)
	{
		return Enum.IsDefined(typeof(PopupType), key);
	}
	public static bool IsMetaTutorial(string executeInfo)
	{
		return Enum.IsDefined(typeof(Cutscene.Meta.EMETHOD), executeInfo);
	}
	void OnFinished()
	{
		if (_onFinished != null)
			_onFinished();
	}
	#endregion

	/// <summary>
	/// Returns true when there are no keys or every key is recorded. For example, keys {a, b} with
	/// only a recorded gives false.
	/// </summary>
	public bool IsDoneOrNone(string stageID, ECUTSCENE_TIMING type)
	{
		string[] keys = CutsceneData.GetKeys(stageID, type);
		if (keys.Length == 0) return true;

		foreach (string key in keys)
			if (false == PlayerCutsceneData.Contains(key))
				return false;

		return true;
	}

	/// <summary>
	/// Ignores PlayerCutsceneData and plays the single cutscene even if it was seen. It returns
	/// false without logging when the data is not Activated.
	/// </summary>
	public bool TryPlay_Force(string cutsceneID, VoidDelegate onFinished = null, bool isFront = false, bool dontDestroyOnExit = false)
	{
		CutsceneData data = CutsceneData.GetValue(cutsceneID);
		if (data == null)
		{
			Debug.LogError("not found : " + cutsceneID);
			return false;
		}

		if (!data.Activated)
			return false;

		if (!IsCutscene(data.ExecuteInfo) && !IsMetaTutorial(data.ExecuteInfo))
		{
			Debug.LogError("invalid data format : " + cutsceneID);
			return false;
		}

		_onFinished = onFinished;
		if (IsMetaTutorial(data.ExecuteInfo))
			PlaySequencial_MetaTutorial(data, OnFinished);
		else
			PlaySequencial_Cutscene(data, OnFinished, isFront, dontDestroyOnExit);

		return true;
	}

	/// <summary>
	/// Plays keys[0] without checking PlayerCutsceneData or Activated, then continues through
	/// PlaySequencial after it finishes.
	/// </summary>
	public bool TryPlay(string stageID, ECUTSCENE_TIMING type, VoidDelegate onFinished = null, bool isFront = false, bool dontDestroyOnExit = false)
	{
		string[] keys = CutsceneData.GetKeys(stageID, type);
		if (keys.Length == 0)
			return false;

		CutsceneData data = CutsceneData.GetValue(keys[0]);
		if (!IsCutscene(data.ExecuteInfo) && !IsMetaTutorial(data.ExecuteInfo))
			return false;

		_onFinished = onFinished;
		if (IsMetaTutorial(data.ExecuteInfo))
			PlaySequencial_MetaTutorial(data, () => { PlaySequencial(stageID, type, isFront, dontDestroyOnExit); });
		else
			PlaySequencial_Cutscene(data, () => { PlaySequencial(stageID, type, isFront, dontDestroyOnExit); }, isFront, dontDestroyOnExit);

		return true;
	}

	void PlaySequencial(string stageID, ECUTSCENE_TIMING type, bool isFront = false, bool dontDestroyOnExit = false)
	{
		string[] keys = CutsceneData.GetKeys(stageID, type);
		if (keys.Length == 0)
		{
			OnFinished();
			return;
		}

		if (!PlayerCutsceneData.Contains(keys[0]))
		{
			CutsceneData data = CutsceneData.GetValue(keys[0]);
			if (!IsCutscene(data.ExecuteInfo) && !IsMetaTutorial(data.ExecuteInfo))
			{
				OnFinished();
			}
			else if (IsMetaTutorial(data.ExecuteInfo))
				PlaySequencial_MetaTutorial(data, () => { PlaySequencial(stageID, type, isFront, dontDestroyOnExit); });
			else
				PlaySequencial_Cutscene(data, () => { PlaySequencial(stageID, type, isFront, dontDestroyOnExit); }, isFront, type == ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE && keys.Length > 1 ? false : dontDestroyOnExit);
		}
		else
		{
			OnFinished();
		}
	}

	void PlaySequencial_Cutscene(CutsceneData cutsceneData, VoidDelegate onFinished, bool isFront, bool dontDestroyOnExit)
	{
		if (Config.IsDebug)
			Debug.LogWarning(cutsceneData.ID);

		var controller = PopupUIManager.Shared.CreateCutscenePopup(cutsceneData.ExecuteInfo).GetComponent<CutsceneFlowController>();
		controller.OnFinished = onFinished;
		controller.Play(cutsceneData.ID, dontDestroyOnExit);
	}

	/// <summary>
	/// Unlike the four-argument overload, this one adds quit, skip and fast-forward boxes and
	/// always passes dontDestroyOnExit false.
	/// </summary>
	void PlaySequencial_Cutscene(CutsceneData cutsceneData, VoidDelegate onFinished, bool playBGMFromCutsceneBGMData = false)
	{
		if (Config.IsDebug)
			Debug.LogWarning(cutsceneData.ID);

		var controller = PopupUIManager.Shared.CreateCutscenePopup(cutsceneData.ExecuteInfo).GetComponent<CutsceneFlowController>();
		controller.OnFinished = onFinished;

		controller.OnQuit = true;
		controller.SetCanFoward();
		controller.SetFastFoward();
		// On quit the controller drops OnFinished, so the list stops at the current cutscene and
		// this delegate restores the BGM the manager saved.
		controller.onQuitCutsceneManagerDelegate = () =>
		{
			ResumePrevBGM();
		};

		controller.Play(cutsceneData.ID, false, playBGMFromCutsceneBGMData);
	}

	void PlaySequencial_MetaTutorial(CutsceneData cutsceneData, VoidDelegate onFinished)
	{
		// Callers check IsMetaTutorial first, so Enum.Parse receives a defined name.
		Cutscene.Meta.EMETHOD executeType = (Cutscene.Meta.EMETHOD)Enum.Parse(typeof(Cutscene.Meta.EMETHOD), cutsceneData.ExecuteInfo);
		_metaMethods.ExecuteMethod(executeType, cutsceneData.ID, onFinished);
	}

	public void SetCutsceneState(string id, ECUTSCENE_STATE state)
	{
		// The raw cutscene id is the PlayerPrefs key, so it shares the key space with every other
		// PlayerPrefs entry.
		PlayerPrefs.SetString(id, state.ToString());
	}

	public bool IsDoing(string id)
	{
		// A missing key reads as NOT_YET, and any value that is not a member name gives false.
		string str = PlayerPrefs.GetString(id, ECUTSCENE_STATE.NOT_YET.ToString());

		if (!Enum.IsDefined(typeof(ECUTSCENE_STATE), str))
			return false;

		ECUTSCENE_STATE result = (ECUTSCENE_STATE)Enum.Parse(typeof(ECUTSCENE_STATE), str);
		return result == ECUTSCENE_STATE.DOING;
	}

	public ECUTSCENE_STATE GetCutsceneState(string id)
	{
		string str = PlayerPrefs.GetString(id, ECUTSCENE_STATE.NOT_YET.ToString());
		if (!Enum.IsDefined(typeof(ECUTSCENE_STATE), str))
			return ECUTSCENE_STATE.NOT_YET;

		ECUTSCENE_STATE result = (ECUTSCENE_STATE)Enum.Parse(typeof(ECUTSCENE_STATE), str);

		return result;
	}

	public void PlayCutsceneStream(EpisodeSeasonType season, int chapter)
	{
		var cutscenes = CutsceneData.GetCutscenes_ExceptTutorial(season, chapter);
		if (cutscenes.Count == 0)
			return;

		PlayCutscene(cutscenes);
	}

	public void PlayCutsceneStream(ECHAPTER_TYPE type)
	{
		var cutscenes = CutsceneData.GetCutscenes_ExceptTutorial(type);
		if (cutscenes.Count == 0)
			return;

		PlayCutscene(cutscenes);
	}

	/// <summary>
	/// Each completion calls this again with index + 1. For example, with two items, index 2 fails
	/// the bounds check and resumes the previous BGM.
	/// </summary>
	void PlayCutscene(List<CutsceneData> datas, int index = 0, bool playBGMFromCutsceneBGMData = false)
	{
		if (datas == null || datas.Count == 0 || datas.Count <= index)
		{
			ResumePrevBGM();
			return;
		}

		PlaySequencial_Cutscene(datas[index], () => { PlayCutscene(datas, index + 1, playBGMFromCutsceneBGMData); }, playBGMFromCutsceneBGMData);
	}

	/// <summary>
	/// The BGM is saved once for the whole list; PlayCutsceneStream skips this step, so its final
	/// resume only acts if a save is still pending.
	/// </summary>
	public void PlayCutsceneList(List<CutsceneData> list, bool playBGMFromCutsceneBGMData = false)
	{
		if (list.Count == 0)
			return;

		SavePrevBGM();
		PlayCutscene(list, 0, playBGMFromCutsceneBGMData);
	}

	/// <summary>
	/// Kept separately from the controller's copy. During list playback the manager saves and
	/// clears the previous track, so a controller later finds no BGM, saves nothing and only clears
	/// the cutscene music at its end, while the manager restores the previous track after the last
	/// cutscene.
	/// </summary>
	void SavePrevBGM()
	{
		//. 이전 bgm을 없앰
		if (AudioManager.Shared.GetBGM() != null)
		{
			_prevAudioDefinition = AudioManager.Shared.GetBGM().Definition;
			_postAudios = KyExtension.Clone<string>(AudioManager.Shared.GetBGM().GetPostAudio());

			AudioManager.Shared.ClearBGM();
		}

		_savedPrevBGM = true;
	}

	void ResumePrevBGM()
	{
		//. 이전 bgm을 재생
		if (_prevAudioDefinition != null && _savedPrevBGM)
		{
			AudioManager.Shared.ClearBGM();

			var context = AudioManager.Shared.Play(_prevAudioDefinition, true);

			if (_postAudios != null && _postAudios.Count > 0)
			{
				foreach (var key in _postAudios)
				{
					context.AddPostAudio(key);
				}
			}

			_savedPrevBGM = false;
		}
	}

	bool _savedPrevBGM;
	public AudioDefinition _prevAudioDefinition;
	public List<string> _postAudios;
}

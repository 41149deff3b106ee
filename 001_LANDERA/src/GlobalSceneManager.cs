/*
 * GlobalSceneManager.cs
 * ==================
 * Scene 관련 변수와 함수 관리 클래스
 */

using UnityEngine;

/// <summary>
/// Lazily created singleton that holds the current scene type. Assigning CurrentSceneType clears
/// the state of the mode being entered, empties the prefab cache, sets the frame rate and starts
/// the load through the loader scene. HandleFinishedSceneLoad then starts the music for that scene
/// when the type has changed.
/// </summary>
public class GlobalSceneManager
{
	#region Scene
	/// <summary>
	/// LoadScene always opens this intermediate scene. The real target name is left in
	/// PendingScenename.
	/// </summary>
	public const string kLOADER_SCENE_NAME = "loader";

	/// <summary>
	/// Filled on the first read of Shared and kept here afterwards. The class is not a
	/// MonoBehaviour, so no scene object owns it.
	/// </summary>
	protected static GlobalSceneManager _shared = null;

	public static GlobalSceneManager Shared
	{
		get
		{
			if(_shared == null)
			{
				_shared = new GlobalSceneManager();
			}

			return _shared;
		}
	}

	/// <summary>
	/// Written only by the CurrentSceneType setter. ForceLoadScene leaves it unchanged.
	/// HandleFinishedSceneLoad compares it with the current type to decide whether to restart the
	/// music.
	/// </summary>
	public SceneType prevSceneType;
	private SceneType currentSceneType;
	public SceneType CurrentSceneType
	{
		get { return currentSceneType; }
		set
		{
			// The old value must be read before it is overwritten so that prevSceneType holds the
			// scene being left. For example, going from LOBBY to BATTLE leaves prevSceneType as
			// LOBBY.
			prevSceneType = CurrentSceneType;
			currentSceneType = value;

			switch(CurrentSceneType)
			{
			// Logo and TITLE run identical teardown: they release the chat objects and purge both
			// local and remote data.
			case SceneType.Logo:
				ChatBroadcastManager.Release();
				ChatCommunicator.Release();
				LocalDatabase.Shared.PurgeAllData();
				RemoteDataLoader.Purge();
				break;
			case SceneType.TITLE:
				ChatBroadcastManager.Release();
				ChatCommunicator.Release();
				LocalDatabase.Shared.PurgeAllData();
				RemoteDataLoader.Purge();
				break;
			case SceneType.LOBBY:
				// The lobby turns multi-touch off. Every battle-like mode below turns it back on
				// before purging its own controller.
				Input.multiTouchEnabled = false;
				WorldRuleDefinition.wrProbData = null;   // 맵 버프 선택화면에 보여줄, m
				BattleStageDefinition.gypsiAppearence = false;
				break;
			// These three modes share one controller purge and also share the "battle" scene name
			// in GetSceneName.
			case SceneType.BATTLE:
			case SceneType.Dungeon:
			case SceneType.Secret:
				Input.multiTouchEnabled = true;
				BattleSceneController.AllPurge();
				break;
			case SceneType.PVP:
				Input.multiTouchEnabled = true;
				PvPSceneController.AllPurge();
				break;
			case SceneType.RPvP:
				Input.multiTouchEnabled = true;
				RPvPSceneController.AllPurge();
				break;
			case SceneType.RAID:
				Input.multiTouchEnabled = true;
				RaidSceneController.AllPurge();
				break;
			case SceneType.Practice:
				Input.multiTouchEnabled = true;
				PracticeSceneController.AllPurge();
				break;
			case SceneType.Soul:
				Input.multiTouchEnabled = true;
				SoulSceneController.AllPurge();
				break;
			case SceneType.TW:
				Input.multiTouchEnabled = true;
				TWSceneController.AllPurge();
				break;
			// UNKNOWN and any unlisted type skip cleanup but still fall through to the prefab
			// clear, the frame rate and LoadScene. For these types GetSceneName returns null, so
			// PendingScenename becomes null.
			default:
				break;
			}

			// Runs after the switch on every assignment, including when the same type is assigned
			// again.
			ResourceManager.ClearLoadedPrefab();
			SetTargetFrameRate();

			// Loading starts inside the setter, so assigning CurrentSceneType is itself the
			// request to change scene.
			LoadScene(GetSceneName(CurrentSceneType));
		}
	}

	/// <summary>
	/// Menu-type scenes are fixed at 24 fps. Every other type reads option.save.power, which
	/// defaults to 48. Only a stored value of exactly 24 gives 24 fps; any other value, such as 30,
	/// gives 48.
	/// </summary>
	private void SetTargetFrameRate()
	{
		switch(CurrentSceneType)
		{
		case SceneType.UNKNOWN:
		case SceneType.Logo:
		case SceneType.TITLE:
		case SceneType.LOBBY:
			Application.targetFrameRate = 24;		// 로비, 인트로 24 FPS
			break;
		default:
			if(PlayerPrefs.GetInt("option.save.power", 48) == 24)
			{
				Application.targetFrameRate = 24;		// 전투 배터리 세이빙 모드 24 FPS
			}
			else
			{
				Application.targetFrameRate = 48;		// 전투 48 FPS
			}
			break;
		}
	}

	/// <summary>
	/// Plays an intro clip and queues its loop with AddPostAudio. If Play returns null, no loop is
	/// queued. Logo, UNKNOWN and any other unlisted type leave the current music as it is.
	/// </summary>
	public void PlaySceneBGM()
	{
		switch(CurrentSceneType)
		{
		case SceneType.TITLE:
		case SceneType.LOBBY:
			// Clears the clips queued after the current BGM before the lobby theme starts. The
			// lobby theme itself is played with no follow-up clip.
			if(AudioManager.Shared.GetBGM() != null) AudioManager.Shared.GetBGM().ClearPostAudio();
			AudioManager.Shared.Play("SND_LOBBY_THEMA", false);
			break;
		case SceneType.Dungeon:
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BOSS_INTRO_LONG", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BOSS_DANGER");
				}
				break;
			}
		case SceneType.Secret:
			// The episode is chosen by substring tests on chapterID in order, and the first match
			// wins.
			if(StageSelectUIManager.chapterID.Contains("STRONKEY"))
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_EP5", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_EP5");
				}
				else
				{
					// If the episode intro fails to play, this falls back to the default intro and
					// loop. Only this branch and two branches in BATTLE have that fallback.
					audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO", false);
					if(audio != null)
					{
						audio.AddPostAudio("SND_BATTLE_THEMA_01");
					}
				}
			}
			else if(StageSelectUIManager.chapterID.Contains("RIZAKING"))
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_EP2", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_EP2");
				}
			}
			else if(StageSelectUIManager.chapterID.Contains("WATER"))
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_EP3", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_EP3");
				}
			}
			else if(StageSelectUIManager.chapterID.Contains("DRAKO"))
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_EP4", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_EP4");
				}
			}
			else
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_01");
				}
			}
			break;
		case SceneType.BATTLE:
			// Works like Secret, but matches different chapter tags and has a sixth episode case.
			if(StageSelectUIManager.chapterID.Contains("CHAPTER_TUNDRA"))
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_EP5", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_EP5");
				}
				else
				{
					audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO", false);
					if(audio != null)
					{
						audio.AddPostAudio("SND_BATTLE_THEMA_01");
					}
				}
			}
			else if(StageSelectUIManager.chapterID.Contains("CHAPTER_DESERT"))
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_EP2", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_EP2");
				}
			}
			else if(StageSelectUIManager.chapterID.Contains("CHAPTER_SEA"))
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_EP3", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_EP3");
				}
			}
			else if(StageSelectUIManager.chapterID.Contains("CHAPTER_VOLCANO"))
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_EP4", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_EP4");
				}
			}
			else if(StageSelectUIManager.chapterID.Contains("CHAPTER_BATTLE_FIELD"))
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_EP6", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_1_EP6");
				}
				else
				{
					audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO", false);
					if(audio != null)
					{
						audio.AddPostAudio("SND_BATTLE_THEMA_01");
					}
				}
			}
			else
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_01");
				}
			}
			break;
		case SceneType.Practice:
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_01");
				}
				break;
			}
		case SceneType.RAID:
			{
				AudioContext audio = AudioManager.Shared.Play("SND_FINALBOSS_INTRO", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_FINALBOSS_LOOP");
				}
				break;
			}
		case SceneType.PVP:
		// PVP and RPvP share one intro and follow-up pair.
		case SceneType.RPvP:
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BOSS_INTRO_LONG", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BOSS_VICTORY");
				}
				break;
			}
		case SceneType.TW:
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_SMASH", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_SMASH");
				}
				break;
			}
		case SceneType.Soul:
			{
				AudioContext audio = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO_SOUL", false);
				if(audio != null)
				{
					audio.AddPostAudio("SND_BATTLE_THEMA_LOOP_SOUL");
				}
				break;
			}
		}
	}

	/// <summary>
	/// The target scene name, set only inside this class by LoadScene.
	/// </summary>
	public string PendingScenename { get; protected set; }

	/// <summary>
	/// Sets timeScale back to 1 so a paused or slowed game does not carry into the next scene. It
	/// then stores the target and loads the loader scene asynchronously, not the target itself.
	/// </summary>
	protected void LoadScene(string scene_name)
	{
		Time.timeScale = 1;

		PendingScenename = scene_name;
		Application.LoadLevelAsync(kLOADER_SCENE_NAME);
	}
	
	/// <summary>
	/// Writes the backing field directly. This skips the setter's cleanup, prefab clear, frame-rate
	/// change and prevSceneType update, but still loads through the loader.
	/// </summary>
	public void ForceLoadScene(SceneType type)
	{
		currentSceneType = type;
		LoadScene(GetSceneName(CurrentSceneType));
	}

	/// <summary>
	/// loaded_scene_name is not used. After a setter change from LOBBY to BATTLE, prev is LOBBY, so
	/// music plays. Assigning BATTLE again makes prev BATTLE, so the music is not restarted.
	/// </summary>
	public void HandleFinishedSceneLoad(string loaded_scene_name)
	{
		if(prevSceneType != CurrentSceneType)
		{
			PlaySceneBGM();
		}
	}

	/// <summary>
	/// Several types map to the same "battle" scene. Any unmapped type, UNKNOWN included, returns
	/// null.
	/// </summary>
	public static string GetSceneName(SceneType type)
	{
		switch (type)
		{
		case SceneType.Logo:
			return "Logo";
		case SceneType.TITLE:
			return "title";
		case SceneType.LOBBY:
			return "UI_Home";
		case SceneType.BATTLE:
			return "battle";
		case SceneType.PVP:
			return "pvp";
		case SceneType.RPvP:
			return "rpvp";
		case SceneType.Dungeon:
			return "battle";
		case SceneType.RAID:
			return "Raid";
		case SceneType.Practice:
			return "Practice";
		case SceneType.Soul:
			return "Soul";
		case SceneType.TW:
			return "threewaves";
		case SceneType.Secret:
			return "battle";
		default:
			return null;
		}
	}
	#endregion
}

using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One cutscene of the "cutscene" table: what it runs (ExecuteInfo names a cutscene popup or a
/// meta tutorial step), the stage and timing it plays at, its order among the cutscenes of that
/// stage and timing, and the time and place texts shown before it.
/// </summary>
public class CutsceneData : IKeyDefinitionData
{
	/// <summary>
	/// Tutorial cutscenes the lobby checks by id.
	/// </summary>
	public enum ETUTO_IDS
	{
		TUTO_GYPSI,
		TUTO_PARTY,
		TUTO_FRIEND,
		TUTO_SHOP,
		TUTO_PVP,
		TUTO_DOC,
		TUTO_SISROOM,
		TUTO_SKILL_EQUIP,
		TUTO_WEAPON_1,
		TUTO_GRADEUP_1,
		TUTO_TRAIN_1,
		TUTO_LIBRARY,
		TUTO_BOOKROOM,
		TUTO_CONTENTST,
		TUTO_MAP,
		TUTO_POINT_SHOP,
		TUTO_CLEAR_REWARD,
		BREAD_UNLOCK,
		PRACTICE_UNLOCK,
		RAID_UNLOCK,
		SOUL_UNLOCK,
		GUARDIAN_UNLOCK,
	}

	/// <summary>
	/// Chapters whose entry plays the Manacar story (SQ_MANACAR_1).
	/// </summary>
	public static readonly List<string> kMANACAR_START_ONTRIGGER_CHAPTER_IDS = new List<string> {
		"DUNGEON_RAID_MANACAR",
		"DUNGEON_RAID_HARD_MANACAR",
	};

	/// <summary>
	/// The Manacar ending (SQ_MANACAR_2) waits until all of these have been seen.
	/// </summary>
	public static readonly List<string> kMANACAR_ENDING_ONTRIGGER_IDS = new List<string> {
		ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_WORLD_1.ToString(),
		ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_WORLD_2.ToString(),
		ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_WORLD_4.ToString(),
		ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_WORLD_6.ToString(),
	};

	/// <summary>
	/// Chapters of the carnival event, whose entry and stages play SQ_CARNIVAL_1 and 2.
	/// </summary>
	public static readonly List<string> kCARNIVAL_START_ONTRIGGER_CHAPTER_IDS = new List<string> {
		"DUNGEON_CARNIVAL",
		"DUNGEON_HARD_CARNIVAL",
	};

	/// <summary>
	/// Chapters whose last stage plays the carnival ending (SQ_CARNIVAL_3).
	/// </summary>
	public static readonly List<string> kCARNIVAL_ENDING_ONTRIGGER_CHAPTER_IDS = new List<string> {
		"DUNGEON_CARNIVAL",
		"DUNGEON_HARD_CARNIVAL",
	};

	public string ID { get; private set; }
	public string StageID { get; private set; }
	public ECUTSCENE_TIMING Timing { get; private set; }
	public float Order { get; private set; }
	public string ExecuteInfo { get; private set; }
	public bool Activated { get; private set; }
	public string TimeTxt { get; private set; }
	public string PlaceTxt { get; private set; }

	// Cutscene ids by stage id and timing, in play order; built by UpdateData.
	private static Dictionary<string, List<CutsceneData>> _byStageTiming = null;

	public CutsceneData()
	{
		StageID = string.Empty;
		Activated = true;
	}

	public string GetDefinitionKeyName()
	{
		return ID;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	/// <summary>
	/// A tutorial is a meta tutorial step or a cutscene whose id starts with "TUTO_".
	/// </summary>
	public bool IsTutorial
	{
		get { return (ExecuteInfo != null && CutsceneManager.IsMetaTutorial(ExecuteInfo)) || (ID != null && ID.StartsWith("TUTO_")); }
	}

	public static CutsceneData GetValue(string id)
	{
		if (string.IsNullOrEmpty(id))
			return null;
		return LocalDatabase.Shared.GetDefinition<CutsceneData>(id);
	}

	/// <summary>
	/// The activated cutscenes of the stage and timing that the player has not seen, in order. An
	/// empty stage id finds the cutscenes that belong to no stage, such as the intro.
	/// </summary>
	public static string[] GetKeys(string stageID, ECUTSCENE_TIMING timing)
	{
		if (_byStageTiming == null)
			UpdateData();

		List<string> keys = new List<string>();
		List<CutsceneData> list;
		if (_byStageTiming.TryGetValue(StageTimingKey(stageID, timing), out list))
		{
			foreach (CutsceneData data in list)
			{
				if (data.Activated && !PlayerCutsceneData.Contains(data.ID))
					keys.Add(data.ID);
			}
		}
		return keys.ToArray();
	}

	public static bool IsAvailable(string id)
	{
		CutsceneData data = GetValue(id);
		return data != null && data.Activated;
	}

	/// <summary>
	/// True when the cutscene holds nothing back at that timing: it is seen already, it is missing
	/// or switched off, or it plays at another timing.
	/// </summary>
	public static bool CanSkip(string id, ECUTSCENE_TIMING timing)
	{
		CutsceneData data = GetValue(id);
		if (data == null || !data.Activated || data.Timing != timing)
			return true;
		return PlayerCutsceneData.Contains(id);
	}

	/// <summary>
	/// Story cutscenes, tutorials left out, of the scenario chapter with that season and chapter
	/// number, in stage order.
	/// </summary>
	public static List<CutsceneData> GetCutscenes_ExceptTutorial(EpisodeSeasonType season, int chapter)
	{
		return GetCutscenes_ExceptTutorial(chapterDef =>
			chapterDef.Type == ECHAPTER_TYPE.SCENARIO
			&& chapterDef.EpisodePriority == (int)season
			&& chapterDef.Priority == chapter);
	}

	public static List<CutsceneData> GetCutscenes_ExceptTutorial(ECHAPTER_TYPE type)
	{
		return GetCutscenes_ExceptTutorial(chapterDef => chapterDef.Type == type);
	}

	static List<CutsceneData> GetCutscenes_ExceptTutorial(Predicate<ChapterDefinition> chapterMatch)
	{
		List<CutsceneData> result = new List<CutsceneData>();
		foreach (CutsceneData data in AllSorted())
		{
			if (!data.Activated || data.IsTutorial)
				continue;
			ChapterDefinition chapterDef = GetChapter(data.StageID);
			if (chapterDef != null && chapterMatch(chapterDef))
				result.Add(data);
		}
		return result;
	}

	/// <summary>
	/// Marks as seen, on this device only, the cutscenes of scenario stages the player has
	/// cleared already, so that they do not play again.
	/// </summary>
	public static void SkipScenarioCutscene()
	{
		SkipClearedStageCutscene(ECHAPTER_TYPE.SCENARIO);
	}

	public static void SkipDungeonCutscene()
	{
		SkipClearedStageCutscene(ECHAPTER_TYPE.DUNGEON);
	}

	static void SkipClearedStageCutscene(ECHAPTER_TYPE type)
	{
		PlayerTrackingData tracking = PlayerTrackingData.Get();
		Dictionary<string, int> cleared;
		if (tracking == null || !tracking.PlayerTrackingList.TryGetValue(PlayerTrackingType.STAGE_CLEAR, out cleared))
			return;

		foreach (CutsceneData data in AllSorted())
		{
			if (string.IsNullOrEmpty(data.StageID) || !cleared.ContainsKey(data.StageID))
				continue;
			ChapterDefinition chapterDef = GetChapter(data.StageID);
			if (chapterDef != null && chapterDef.Type == type)
				PlayerCutsceneData.Add(data.ID);
		}
	}

	/// <summary>
	/// Rebuilds the lookup by stage and timing; called once the cutscene table is loaded.
	/// </summary>
	public static void UpdateData()
	{
		_byStageTiming = new Dictionary<string, List<CutsceneData>>();
		foreach (CutsceneData data in AllSorted())
		{
			string key = StageTimingKey(data.StageID, data.Timing);
			List<CutsceneData> list;
			if (!_byStageTiming.TryGetValue(key, out list))
			{
				list = new List<CutsceneData>();
				_byStageTiming.Add(key, list);
			}
			list.Add(data);
		}
	}

	static string StageTimingKey(string stageID, ECUTSCENE_TIMING timing)
	{
		return string.Format("{0}@{1}", stageID ?? string.Empty, timing);
	}

	static List<CutsceneData> AllSorted()
	{
		CutsceneData[] all = LocalDatabase.Shared.GetDefinitions<CutsceneData>();
		CutsceneData[] sorted = all == null ? new CutsceneData[0] : (CutsceneData[])all.Clone();
		// Stable, so cutscenes of equal order keep the table's order.
		EtcUtils.InsertionSort(sorted, (a, b) => a.Order.CompareTo(b.Order));
		return new List<CutsceneData>(sorted);
	}

	static ChapterDefinition GetChapter(string stageID)
	{
		if (string.IsNullOrEmpty(stageID))
			return null;
		StageDefinition stageDef = LocalDatabase.Shared.GetDefinition<StageDefinition>(stageID);
		if (stageDef == null)
			return null;
		return LocalDatabase.Shared.GetDefinition<ChapterDefinition>(stageDef.ChapterID);
	}

	public static CutsceneData ParseRemote(Hashtable h)
	{
		CutsceneData data = new CutsceneData();

		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id": data.ID = Convert.ToString(h[key]); break;
			case "stage": data.StageID = h[key] == null ? string.Empty : Convert.ToString(h[key]); break;
			case "timing":
				// An unknown timing leaves INTRO, the first one.
				string timing = Convert.ToString(h[key]);
				if (Enum.IsDefined(typeof(ECUTSCENE_TIMING), timing))
					data.Timing = (ECUTSCENE_TIMING)Enum.Parse(typeof(ECUTSCENE_TIMING), timing);
				break;
			case "order": data.Order = Convert.ToSingle(h[key]); break;
			case "execute": data.ExecuteInfo = Convert.ToString(h[key]); break;
			case "activated": data.Activated = Convert.ToBoolean(h[key]); break;
			case "time_txt": data.TimeTxt = Convert.ToString(h[key]); break;
			case "place_txt": data.PlaceTxt = Convert.ToString(h[key]); break;
			}
		}

		return data;
	}
}

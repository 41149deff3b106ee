/*
 * Builds chapter definitions from remote hashtables and files each one by type into static lists
 * ordered by priority. Scenario chapters also go into a per-season EpisodeSeasonSet, which holds
 * separate normal and hard lists keyed by chapter priority. The static queries look a chapter up
 * by id through LocalDatabase, then walk those season sets to decide whether the player has
 * unlocked it, whether it ends its list, and which chapter comes next. ClearDefinition empties
 * every shared list and season set. The battle entry checks compare inventory counts against caps
 * for each check type the chapter lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChapterDefinition : IKeyDefinitionData
{
    private string id;				// (ID : ChapterID 1-1)
    private int priority;			// (필수키 : 1, 2, 3...) MainChapterTable과 매칭되는 키값
    private string name;			// (Dic Text String ID : TEXT_CHAPTER_TITLE_1_1)
    private ECHAPTER_TYPE type;		// (NORMAL, HARD, ETC) 챕터의 종류(일반챕터, ...)
    private ESUB_CHAPTER_TYPE _subType;	// (NONE, SECRET..etc) ECHAPTER_TYPE.ETC를 위한 챕터 종류(도전, 친구 도서관, 특수(geni최종클리어 전), 일심양단(확성기or일반 거리))
    private bool isReplayable;		// (true, false) 리플레이 가능여부(클리어된 후 다시 할 수 있는지 여부). 외부. 
    private bool isContinuable;		// (true, false) 코인으로 이어서 할 수 있는지 여부
    /// <summary>
    /// Stays 1 when the remote record has no "continue_jewel_cost" key.
    /// </summary>
    private int continueCost = 1;	// (gacha coin) 이어하기 소모 코인
    /// <summary>
    /// Used as the key into _orderedSeasonList and compared against the player's playable season
    /// number.
    /// </summary>
    private int episodePriority;	// 시즌

    private bool _isAutoAvailable;  // 모자이크 자동이동 (정책상 처리)
    /// <summary>
    /// Set only by ParseRemote from the "floor_text" table. It stays null when that key is absent,
    /// and the value "NONE" becomes an empty string.
    /// </summary>
    private string _stageLevelPrefix;
    private string _stageLevelPostfix;
    /// <summary>
    /// ParseRemote adds each check type at most once.
    /// </summary>
    private List<ChapterInvenCheckType> _invenCheckList = new List<ChapterInvenCheckType>();

	public ChapterDefinition()
	{
	}
	//
	// Override functions :
	// 
	public string GetDefinitionKeyName() { return ID; }
	public void DisposeDefinition() { }
    public void UpdateOutsideLink() { }
	//
	// ----
	//
	public static EpisodeSeasonType SelectedEpisodeSeasonType = EpisodeSeasonType.NOTDEFINED;
	/// <summary>
	/// Season sets keyed by episodePriority. ParseRemote creates a set when the first scenario
	/// chapter of its season arrives.
	/// </summary>
	private static OrderedList<EpisodeSeasonSet> _orderedSeasonList = new OrderedList<EpisodeSeasonSet>();

    private static OrderedList<ChapterDefinition> _scenarioOrderedList = new OrderedList<ChapterDefinition>(); // 시나리오(메인) 챕터맵
    private static OrderedList<ChapterDefinition> _raidOrderedList = new OrderedList<ChapterDefinition>(); // 레이드 챕터맵
    private static OrderedList<ChapterDefinition> _dungeonOrderedList = new OrderedList<ChapterDefinition>(); // 시나리오 도전 챕터맵
    private static OrderedList<ChapterDefinition> _subScenarioOrderedList = new OrderedList<ChapterDefinition>(); // 도서 미리보기
    private static OrderedList<ChapterDefinition> _secretOrderedList = new OrderedList<ChapterDefinition>(); // 시나리오 시크릿 챕터맵
    

    /// <summary>
    /// The enum value is cast to int and used as the priority, so the enum's numeric values must
    /// line up with the "season" numbers from the remote data.
    /// </summary>
    public static EpisodeSeasonSet GetEpisodeSeasonSetBySeasonType(EpisodeSeasonType type)
	{
		return _orderedSeasonList.GetItemByPriority((int)type);
	}
    public static EpisodeSeasonSet GetCurrEpisodeSeasonSet ()
    {
        return GetEpisodeSeasonSetBySeasonType( SelectedEpisodeSeasonType );
    }

	/// <summary>
	/// Only HARD and NORMAL are counted. Any other subtype returns 0 without reading the set.
	/// </summary>
	public static int GetChapterListCnt(EpisodeSeasonType type, ESUB_CHAPTER_TYPE difficultyType)
	{
		EpisodeSeasonSet targetSet = GetEpisodeSeasonSetBySeasonType(type);
		if(difficultyType == ESUB_CHAPTER_TYPE.HARD)
			return targetSet.HardOrderedList.Count;
		else if(difficultyType == ESUB_CHAPTER_TYPE.NORMAL)
			return targetSet.NormalOrderedList.Count;
		else
			return 0;
	}

	public static OrderedList<ChapterDefinition> ScenarioOrderedList { get { return _scenarioOrderedList; } }
	public static OrderedList<ChapterDefinition> RaidOrderedList { get { return _raidOrderedList; } }
	public static OrderedList<ChapterDefinition> DungeonOrderedList { get { return _dungeonOrderedList; } }
	public static OrderedList<ChapterDefinition> SubScenarioOrderedList { get { return _subScenarioOrderedList; } }
	public static OrderedList<ChapterDefinition> SecretOrderedList { get { return _secretOrderedList; } }

	public string ID 
	{ 
		get { return id; } 
		set { id = value; }
	}
	public int Priority 
	{ 
		get { return priority; } 
		set { priority = value; }
	}
	public string Name 
	{ 
		get { return name; } 
		set { name = value; }
	}
	public ECHAPTER_TYPE Type 
	{ 
		get { return type; } 
		set { type = value; }
	}
	public ESUB_CHAPTER_TYPE SubType
	{
		get { return _subType; }
		set { _subType = value; }
	}
	public bool IsReplayable 
	{ 
		get { return isReplayable; } 
		set { isReplayable = value; }
	}
	public bool IsContinuable 
	{ 
		get { return isContinuable; } 
		set { isContinuable = value; }
	}
	public int ContinueCost 
	{ 
		get { return continueCost; } 
		set { continueCost = value; }
	}
	public int EpisodePriority 
	{ 
		get { return episodePriority; } 
		set { episodePriority = value; }
	}
    public bool IsAutoAvailable
    {
        get { return _isAutoAvailable; }
        set { _isAutoAvailable = value; }
    }
    public string StageLevelPrefix
    {
        get { return _stageLevelPrefix; }
    }
    public string StageLevelPostfix
    {
        get { return _stageLevelPostfix; }
    }
	public List<ChapterInvenCheckType> InvenCheckList
	{
		get { return _invenCheckList; }
	}

    /*
     * 로컬에서 처리 : chapter에서 요구하는 시즌을 모두 클리어 했을 때에만 입장 되도록 full 사용 조건 반영
    */
    private static bool IsAvailableEpisode(int episode_priority)
	{
		if(_orderedSeasonList.GetItemByPriority(episode_priority) == null)
			return false;

		if(episode_priority <= PlayerInfo.Shared.playableEpisodeSeasonNumber) {
			return true;
		}
		
		return false;
	}
	
	// 해당 챕터의 에피소드가 열려있는지
	public static bool IsAvailableScenarioChapter(string chapter_id)
	{
		ChapterDefinition cpData = GetChapter(chapter_id);
        if (cpData == null || cpData.Type != ECHAPTER_TYPE.SCENARIO)
            return false;

		if(!IsAvailableEpisode(cpData.EpisodePriority))
			return false;
		
		if(cpData.EpisodePriority == PlayerInfo.Shared.playableEpisodeSeasonNumber)
		{
			// Hard chapters need hard mode opened for the season and a priority no greater than
			// hardChapterNumber. Normal chapters are compared against playableChapterNumber.
			if (cpData.SubType == ESUB_CHAPTER_TYPE.HARD) {
				if (!PlayerInfo.Shared.IsOpenHardMode (cpData.EpisodePriority)) {
					return false;
				}
				if (cpData.Priority > PlayerInfo.Shared.hardChapterNumber)
					return false;
			}
			else
			{
				if (cpData.Priority > PlayerInfo.Shared.playableChapterNumber)
					return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Scans the seasons in order and returns the first set containing the id, or null if none
	/// does.
	/// </summary>
	public static EpisodeSeasonSet GetEpisodeSetChapterDefIncluded(string chapter_id)
	{
		foreach(EpisodeSeasonSet set in _orderedSeasonList) {
			if(set.IsExistChapterDefinition(chapter_id))
				return set;		
		}
		return null;
	}

    /// <summary>
    /// A chapter is last when its id equals the id of the final entry in its season's normal or
    /// hard list. Subtypes other than NORMAL and HARD always return false.
    /// </summary>
    public static bool IsLastScenarioChapter(string chapter_id)
    {
        ChapterDefinition chapterDef = GetChapter(chapter_id);
        if (chapterDef == null || chapterDef.type != ECHAPTER_TYPE.SCENARIO)
            return false;

		EpisodeSeasonSet seasonSet = GetEpisodeSetChapterDefIncluded(chapter_id);
		if(chapterDef.SubType == ESUB_CHAPTER_TYPE.NORMAL) {
			if(seasonSet.NormalOrderedList[seasonSet.NormalOrderedList.Count-1].id == chapter_id) // normal chapter의 최종 챕터
				return true;
		}
		else if(chapterDef.SubType == ESUB_CHAPTER_TYPE.HARD) {
			if(seasonSet.HardOrderedList[seasonSet.HardOrderedList.Count-1].id == chapter_id)  // hard chapter의 최종 챕터
				return true;
		}

        return false;
    }

	/// <summary>
	/// Progression runs through the normal chapters in priority order, then the first hard chapter
	/// of the same season, then through the hard chapters, then the first normal chapter of the
	/// season numbered one higher. Example: the last hard chapter of season 2 leads to the first
	/// normal chapter of season 3, or to null if season 3 has no chapters.
	/// </summary>
	public static string GetNextScenarioChapterId(string chapter_id)
    {
        ChapterDefinition chapterDef = GetChapter(chapter_id);
        if (chapterDef == null || chapterDef.type != ECHAPTER_TYPE.SCENARIO)
            return null;

		if(chapterDef.Type == ECHAPTER_TYPE.SCENARIO && chapterDef.SubType == ESUB_CHAPTER_TYPE.NORMAL && IsLastScenarioChapter(chapter_id))
		{
			// normal의 마지막 chapter 이므로 hard mode로 넘어감
			EpisodeSeasonSet seasonSet = GetEpisodeSetChapterDefIncluded(chapter_id);
			return seasonSet.HardOrderedList[0].id;
		}
		else if(chapterDef.Type == ECHAPTER_TYPE.SCENARIO && chapterDef.SubType == ESUB_CHAPTER_TYPE.HARD && IsLastScenarioChapter(chapter_id))
		{
			// hard의 마지막 chapter 이므로 다음 시즌으로
			EpisodeSeasonSet seasonSet = _orderedSeasonList.GetItemByPriority(chapterDef.EpisodePriority+1);
			if(seasonSet != null)
				return seasonSet.NormalOrderedList[0].GetDefinitionKeyName();
			else
				return null;
		}
		else if(chapterDef.Type == ECHAPTER_TYPE.SCENARIO && chapterDef.SubType == ESUB_CHAPTER_TYPE.NORMAL)
		{
			EpisodeSeasonSet seasonSet = GetEpisodeSetChapterDefIncluded(chapter_id);
			// The loop stops one short of the end because the last chapter was already handled
			// above. An id not found falls through to null.
			for(int i=0; i<seasonSet.NormalOrderedList.Count-1; ++i) {
				if(seasonSet.NormalOrderedList[i].id == chapter_id) {
					return seasonSet.NormalOrderedList[i+1].id;
				}
			}
		}
		else if(chapterDef.Type == ECHAPTER_TYPE.SCENARIO && chapterDef.SubType == ESUB_CHAPTER_TYPE.HARD)
		{
			EpisodeSeasonSet seasonSet = GetEpisodeSetChapterDefIncluded(chapter_id);
			for(int i=0; i<seasonSet.HardOrderedList.Count-1; ++i) {
				if(seasonSet.HardOrderedList[i].id == chapter_id) {
					return seasonSet.HardOrderedList[i+1].id;
				}
			}	
		}
        return null;
    }
    public static ChapterDefinition GetChapter(string id)
    {
        return LocalDatabase.Shared.GetDefinition<ChapterDefinition>(id);
    }
    /// <summary>
    /// Each season set's contents are cleared first because, once _orderedSeasonList is emptied,
    /// the sets can no longer be reached from here.
    /// </summary>
    public static void ClearDefinition()
    {
        foreach (EpisodeSeasonSet target in _orderedSeasonList)
        {
            target.ClearAll();
        }

        _orderedSeasonList.ClearAll();

        _scenarioOrderedList.ClearAll();
        _raidOrderedList.ClearAll();
        _dungeonOrderedList.ClearAll();
        _subScenarioOrderedList.ClearAll();
        _secretOrderedList.ClearAll();
    }

    
	private static Dictionary<string, int> cmp;
	
	private static Dictionary<string, int> cmq;
	
    /// <summary>
    /// Keys are handled in whatever order the Hashtable enumerates them, and unknown keys are
    /// ignored. "type" values NORMALSTAGE and HARDSTAGE also set SubType, so when both "type" and
    /// "subtype" are present, the key processed later decides SubType. Numeric fields arrive as
    /// floats and are truncated to int, for example 3.0 becomes 3.
    /// </summary>
    public static ChapterDefinition ParseRemote(Hashtable h)
    {
        ChapterDefinition def = new ChapterDefinition();

        foreach (var key in h.Keys)
        {
            switch ((string)key)
            {
                case "id":		
					def.ID = h[key] as string;
                    break;
                case "name":		
					def.Name = h[key] as string;
                    break;
                case "priority":
					def.Priority = (int)(float)h[key];
                    break;

                case "type":
					string sType = h[key] as string;
					// Upper-casing makes the match against ECHAPTER_TYPE names case-insensitive.
					sType = sType.ToUpper();
					if(Enum.IsDefined(typeof(ECHAPTER_TYPE), sType))
						def.Type = (ECHAPTER_TYPE)Enum.Parse(typeof(ECHAPTER_TYPE), sType);
					else 
					{
						// These two names are not ECHAPTER_TYPE members. Each maps to SCENARIO
						// plus the matching subtype. Any other unknown name becomes NONE.
						if(sType == "NORMALSTAGE") {
							def.type = ECHAPTER_TYPE.SCENARIO;
							def.SubType = ESUB_CHAPTER_TYPE.NORMAL;
						}
						else if(sType == "HARDSTAGE") {
							def.type = ECHAPTER_TYPE.SCENARIO;
							def.SubType = ESUB_CHAPTER_TYPE.HARD;
						}
						else
							def.Type = ECHAPTER_TYPE.NONE;
					}
                    break;
				case "subtype":
					// Unlike "type", this value is matched case-sensitively. An unmatched value
					// leaves SubType as it already was.
					string str_subtype = Convert.ToString(h[key]);
					if(Enum.IsDefined(typeof(ESUB_CHAPTER_TYPE), str_subtype))
						def.SubType = (ESUB_CHAPTER_TYPE)Enum.Parse(typeof(ESUB_CHAPTER_TYPE), str_subtype);
					break;
                case "stage_replayable":
					def.IsReplayable = (bool)h[key];
                    break;
				case "is_continuable":
					def.IsContinuable = (bool)h[key];
					break;
                case "continue_jewel_cost":
                    def.ContinueCost = (int)(float)h[key];
                    break;
                case "season":
                    def.episodePriority = (int)(float)h[key];
                    break;
                case "is_autoavailable":
                    def.IsAutoAvailable = (bool)h[key];
                    break;
                case "floor_text":
					Hashtable floor_text_table = h[key] as Hashtable;
					foreach(var floorKey in floor_text_table.Keys)
					{
						switch((string)floorKey)
						{
							case "GroundTextID": // chapter의 위치명
								string prefix = floor_text_table[floorKey] as string;
								// "NONE" in the data means no text, so it is stored as an empty
								// string.
								def._stageLevelPrefix = prefix == "NONE" ? string.Empty : prefix;
							break;
							case "FloorTextID": // chapter의 위치명
								string postfix = floor_text_table[floorKey] as string;
								def._stageLevelPostfix = postfix == "NONE" ? string.Empty : postfix;
							break;
						}
					}
                    break;

				case "inven_check_list":
					ArrayList invenCheckList = h[key] as ArrayList;
					if(invenCheckList != null)
					{
						foreach(var check in invenCheckList)
						{
							// Entries that do not match a ChapterInvenCheckType member are
							// skipped.
							if(Enum.IsDefined(typeof(ChapterInvenCheckType), check))
							{
								ChapterInvenCheckType checkValue = (ChapterInvenCheckType)Enum.Parse(typeof(ChapterInvenCheckType), check.ToString());
								if(!def.InvenCheckList.Contains(checkValue))
									def.InvenCheckList.Add(checkValue);
							}
						}
					}
					break;
            }
        }

        // parse 후에 객체 저장
        switch(def.Type)
        {
            // Scenario chapters go both into the flat scenario list and into their season set.
            // Only NORMAL and HARD subtypes reach the season set's lists; other subtypes appear
            // only in the flat list.
            case ECHAPTER_TYPE.SCENARIO:
                _scenarioOrderedList.Add(def.Priority, def);
				EpisodeSeasonSet targetSeasonSet = _orderedSeasonList.GetItemByPriority(def.episodePriority);
				if(targetSeasonSet == null)
				{
					targetSeasonSet = new EpisodeSeasonSet();
					_orderedSeasonList.Add(def.episodePriority, targetSeasonSet);
				}
				switch(def.SubType)
				{
					case ESUB_CHAPTER_TYPE.NORMAL:
                		targetSeasonSet.NormalOrderedList.Add(def.Priority, def);
						break;
					case ESUB_CHAPTER_TYPE.HARD:
						targetSeasonSet.HardOrderedList.Add(def.Priority, def);
						break;
				}
                break;
            // A chapter with type NONE, or with any type not listed here, is returned to the
            // caller but filed in no list.
            case ECHAPTER_TYPE.RAID:
                _raidOrderedList.Add(def.Priority, def);
                break;
            case ECHAPTER_TYPE.DUNGEON:
                _dungeonOrderedList.Add(def.Priority, def);
                break;
            case ECHAPTER_TYPE.SUBSCENARIO:
                _subScenarioOrderedList.Add(def.Priority, def);
                break;
            case ECHAPTER_TYPE.SECRET:
                _secretOrderedList.Add(def.Priority, def);
				break;
        }

        return def;
    }

	/// <summary>
	/// Returns false for an id with no definition. Otherwise it defers to the instance check.
	/// </summary>
	public static bool CheckBattleEnterable(string chapterID)
	{
		ChapterDefinition cpData = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(chapterID);
		if(cpData == null)
			return false;

		return cpData.CheckBattleEnterable();
	}

	/// <summary>
	/// Every listed check must pass. The loop stops at the first failure, so at most one popup
	/// appears per call. An empty list always passes.
	/// </summary>
	public bool CheckBattleEnterable()
	{
		foreach(var check in InvenCheckList)
		{
			if(!CheckBattleEnterable(check))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Each case blocks entry once the count has reached the cap, for example 100 owned heroes with
	/// a maximum of 100. It shows an OK/Cancel popup whose OK handler leads to the matching
	/// management screen. Check types not listed here pass.
	/// </summary>
	private bool CheckBattleEnterable(ChapterInvenCheckType type)
	{
		switch(type)
		{
		case ChapterInvenCheckType.ITEM_HERO:
			if (PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount)
			{
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_HERO"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.OK_CANCEL,
					ServerError.ErrorHandler.GO_TO_HERO,
					ServerError.ErrorHandler.None,
					null);
				return false;
			}
			break;
		case ChapterInvenCheckType.ITEM_WEAPON:
			if (PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount)
			{
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_WEAPON"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.OK_CANCEL,
					ServerError.ErrorHandler.GO_TO_WEAPON,
					ServerError.ErrorHandler.None,
					null);
				return false;
			}
			break;
		case ChapterInvenCheckType.ITEM_BREAD:
			if (PlayerInfo.Shared.ownBreads.Count >= PlayerInfo.Shared.Breadmaxcount)
			{
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_BREAD"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_BREAD"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.OK_CANCEL,
					ServerError.ErrorHandler.GO_TO_TRAIN_OF_LEADER,
					ServerError.ErrorHandler.None,
					null);
				return false;
			}
            break;
		case ChapterInvenCheckType.ITEM_ADDSTATITEM:
            // This count comes from the size of the AddStatItemData definition table in
            // LocalDatabase, not from a player inventory list like the other cases.
            Dictionary<string, IKeyDefinitionData> keyDefTalbe = LocalDatabase.Shared.GetDefinitionTable<AddStatItemData>();
            if (keyDefTalbe.Count >= PlayerInfo.Shared.AddStatItemMaxCount)
			{
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_ITEM_MAX_OVER_TITLE"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ADDSTAT_ITEM_MAX_OVER_DESC"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.OK_CANCEL,
					ServerError.ErrorHandler.GO_TO_ADDSTAT_OF_LEADER,
					ServerError.ErrorHandler.None,
					null);
				return false;
			}
            break;
		case ChapterInvenCheckType.ITEM_RING:
			if (PlayerInfo.Shared.ownRings.Count >= PlayerInfo.Shared.RingMaxCount)
			{
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_RING"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_RING"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.OK_CANCEL,
					ServerError.ErrorHandler.GO_TO_WEAPON_RING,
					ServerError.ErrorHandler.None,
					null);
				return false;
			}
			break;
		}
		return true;
	}
}

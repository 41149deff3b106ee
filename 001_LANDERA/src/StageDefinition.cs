/*
 * Holds one stage's static data parsed from a remote Hashtable (rewards, bosses, drop grades, bans
 * and stat requirements) and answers stage navigation questions for the rest of the game.
 * ParseRemote registers each parsed stage in a static map from chapter ID to an OrderedList keyed
 * by stage Priority; GetOrderedListByChapter and GetStageList read that map, after first turning
 * any matching records in LocalDatabase into definitions. The lookup helpers combine that map with
 * ChapterDefinition lists and PlayerInfo progress counters to find stage IDs, the next stage, the
 * last playable stage of a chapter and whether a scenario stage is open. DiffValue and
 * GetDifficulty compare the lobby party against the stage's required attack and HP to rate it
 * easy, normal or hard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Toast;
using Toast.Chameleon;
using UnityEngine;

public class StageDefinition : IKeyDefinitionData
{
    #region Inner Classes
    /// <summary>
    /// A boss entry: the key it was listed under in the "bosses" table, plus one Info per element
    /// of that key's list.
    /// </summary>
    public class BossInfo
    {
        private string id;
        private List<Info> infoList = new List<Info>();
        public SoulListData.SoulEnemyData souldata;

        public string Id
        {
            get
            {
                return this.id;
            }
        }

        public List<StageDefinition.BossInfo.Info> InfoList
        {
            get
            {
                return this.infoList;
            }
        }

        /// <summary>
        /// Takes the boss key and its ArrayList of info Hashtables; the list overload of ParseInfo
        /// converts every element.
        /// </summary>
        public static StageDefinition.BossInfo Parse(string key, ArrayList info_list)
        {
            return new BossInfo
            {
                id = key,
                infoList = BossInfo.ParseInfo(info_list)
            };
        }

        public static StageDefinition.BossInfo.Info ParseInfo(Hashtable table)
        {
            // Starting from the default struct means a missing key leaves icon and desc null and
            // level 0.
            StageDefinition.BossInfo.Info info = default(StageDefinition.BossInfo.Info);
            string[] keyArray = DashExtension.GetKeyArray(table);
            int index = 0;
            int keyCount = keyArray.Length;
            while (index < keyCount)
            {
                string key = keyArray[index];
                switch (key)
                {
                    case "icon":
                        info.icon = (table[key] as string);
                        break;
                    case "desc":
                        info.desc = (table[key] as string);
                        break;
                        case "level":
                        // Level must be boxed as a float; 4.0 becomes 4.
                        info.level = (int)(float)table[key];
                        break;
                }
                index++;
            }
            return info;
        }

        public static List<StageDefinition.BossInfo.Info> ParseInfo(ArrayList list)
        {
            List<StageDefinition.BossInfo.Info> infos = new List<StageDefinition.BossInfo.Info>();
            // Each element must be a Hashtable, or the foreach cast throws InvalidCastException;
            // an empty list yields an empty Info list.
            foreach (Hashtable infoTable in list)
            {
                infos.Add(BossInfo.ParseInfo(infoTable));
            }
            return infos;
        }

        public struct Info
        {
            public string icon;
            public string desc;
            public int level;
        }
    }

    /// <summary>
    /// Parsed by exact name from a "grade_condition" entry's "type" string.
    /// </summary>
    public enum BannedGradeType
    {
        UNKNOWN,
        UPPER,
        LOWER
    }
    #endregion

    #region Fields
    private string id;
    private string name;
    private string chapterID;
    private int priority;
    private int userLevelExp;
    private EREWARD_TYPE firstClearRewardType;
    private int firstClearRewardValue;
    private string firstClearRewardValueKey;
    private EREWARD_TYPE clearRewardType;
    private int clearRewardValue;
    private string clearRewardValueKey;
    private List<BossInfo> bosses = new List<BossInfo>();
    /// <summary>
    /// Filled from the "classids" of "dropable_weapon_type", not from a ring or bread section.
    /// </summary>
    private List<string> classLabelList = new List<string>();
    private int dropMaxBreadGrade;
    private int dropMinBreadGrade;
    private List<string> ringClassLabelList = new List<string>();
    /// <summary>
    /// Filled from "class_condition" names; only the six mapped class names reach this list.
    /// </summary>
    public List<UnitClassType> BannedClasses = new List<UnitClassType>();
    /// <summary>
    /// Parallel to bannedGradeValues: index i of both lists comes from the same "grade_condition"
    /// entry.
    /// </summary>
    public List<BannedGradeType> bannedGradeTypes = new List<BannedGradeType>();
    public List<int> bannedGradeValues = new List<int>();
    public List<StageConditionType> stageConditionTypes = new List<StageConditionType>();
    public int dropMaxWeaponGrade;
    public int dropMinWeaponGrade;
    private int heartNeed;
    private int mapNeed;
    private float requireAtk;
    private float requireHP;
    private string theme;
    public string rule;
    #endregion
    #region Static Methods
    /// <summary>
    /// Chapter ID to the stages parsed for it, each added with its Priority; written by ParseRemote
    /// and read by GetOrderedListByChapter.
    /// </summary>
    private static Dictionary<string, OrderedList<StageDefinition>> _orderedListByChapter = new Dictionary<string, OrderedList<StageDefinition>>();
    #endregion
    #region Instance Methods
    public string GetDefinitionKeyName()
    {
        return this.id;
    }

    public void DisposeDefinition()
    {
    }

    public void UpdateOutsideLink()
    {
    }

    /// <summary>
    /// Try find infos.
    /// </summary>
    /// <param name="stageID">Stage I.</param>
    /// <param name="season">Season.</param>
    /// <param name="chapter">Chapter.</param>
    /// <param name="chapterType">Chapter type.</param>
    /// <param name="stage">Stage.</param>
    /// <param name="subType">Sub type.</param>
    public static bool TryFindInfos(string stageID, out int season, out int chapter, out int stage, out ECHAPTER_TYPE chapterType, out ESUB_CHAPTER_TYPE subType)
    {
        // Out parameters are cleared first so every return path leaves them assigned, including
        // the two failure returns below.
        season = chapter = stage = 0;
        chapterType = ECHAPTER_TYPE.NONE;
        subType = ESUB_CHAPTER_TYPE.NONE;

        StageDefinition stageDef = LocalDatabase.Shared.GetDefinition<StageDefinition>(stageID);
        if (stageDef == null)
        {
            return false;
        }

        ChapterDefinition chapterDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(stageDef.ChapterID);
        if (chapterDef == null)
        {
            return false;
        }

        // Season is the chapter's episode priority and stage is the stage's own priority, so a
        // stage with priority 5 in chapter priority 3 of episode 1 yields (1, 3, 5).
        season = chapterDef.EpisodePriority;
        chapter = chapterDef.Priority;
        stage = stageDef.Priority;
        chapterType = chapterDef.Type;
        subType = chapterDef.SubType;

        return true;
    }

    /// <summary>
    /// Try find stage.
    /// </summary>
    /// <returns><c>true</c>, if find stage was tryed, <c>false</c> otherwise.</returns>
    /// <param name="season">Season.</param>
    /// <param name="chapter">Chapter.</param>
    /// <param name="stage">Stage.</param>
    /// <param name="chapterType">Chapter type.</param>
    /// <param name="subType">Sub type.</param>
    public static bool TryFindStageID(int season, int chapter, int stage, ECHAPTER_TYPE chapterType, ESUB_CHAPTER_TYPE subType, out string stageID)
    {
        stageID = string.Empty;

        // Only the five chapter types mapped in GetOrderedListByType can be searched; any other
        // type returns false.
        OrderedList<ChapterDefinition> orderedList = StageDefinition.GetOrderedListByType(chapterType);
        if (orderedList == null)
        {
            return false;
        }

        foreach (ChapterDefinition chapterDef in orderedList)
        {
            // For season 1, chapter 3, stage 5 of a NORMAL sub type, this matches the chapter with
            // EpisodePriority 1, Priority 3 and SubType NORMAL, then asks its stage list for the
            // stage whose priority is 5.
            if (chapterDef.EpisodePriority == season
                && chapterDef.Priority == chapter
                && chapterDef.SubType == subType)
            {
                OrderedList<StageDefinition> orderedListByChapter = StageDefinition.GetOrderedListByChapter(chapterDef.GetDefinitionKeyName());
                StageDefinition stageDef = orderedListByChapter.GetItemByPriority(stage);
                // A matching chapter without that stage priority does not end the search; the loop
                // moves on to later chapters.
                if (stageDef != null)
                {
                    stageID = stageDef.GetDefinitionKeyName();
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Try find last playable stage by chapter.
    /// </summary>
    /// <returns><c>true</c>, if find last playable stage by chapter was tryed, <c>false</c> otherwise.</returns>
    /// <param name="season">Season.</param>
    /// <param name="type">Type.</param>
    /// <param name="chapterPriority">Chapter priority.</param>
    /// <param name="def">Def.</param>
    public static bool TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType season, ESUB_CHAPTER_TYPE type, int chapterPriority, out StageDefinition def)
    {
        def = null;
        // Rejects seasons outside the defined range and a NONE sub type before any list is
        // indexed.
        if (season == EpisodeSeasonType.MAX
            || season == EpisodeSeasonType.NOTDEFINED
            || type == ESUB_CHAPTER_TYPE.NONE)
        { // 초기화 실패
            return false;
        }

        // 시즌 설정
        EpisodeSeasonSet set = ChapterDefinition.GetEpisodeSeasonSetBySeasonType(season);

        // 현재 진행한 시즌인지 검사
        if (PlayerInfo.Shared.playableEpisodeSeasonNumber > (int)season)
        { // 현재 진행한 시즌이상임
            // 전 챕터, 스테이지 클리어 상태로 가정
            if (type == ESUB_CHAPTER_TYPE.NORMAL)
            {
                // Reached when the player's season number is above the requested season, so that
                // season is treated as fully cleared and the answer is the last stage of the
                // chapter; chapterPriority is 1-based, so priority 2 reads index 1 of the list.
                string chapterID = set.NormalOrderedList[chapterPriority - 1].GetDefinitionKeyName();
                List<StageDefinition> stages = StageDefinition.GetStageList(chapterID);
                if (stages != null)
                {
                    def = stages[stages.Count - 1];
                    return true;
                }
            }
            else
            {
                string chapterID = set.HardOrderedList[chapterPriority - 1].GetDefinitionKeyName();
                List<StageDefinition> stages = StageDefinition.GetStageList(chapterID);
                if (stages != null)
                {
                    def = stages[stages.Count - 1];
                    return true;
                }
            }
        }
        else
        { // 현재 진행 시즌임
            // Otherwise the answer depends on how far the player has got in the chapter list of
            // the requested sub type.
            if (type == ESUB_CHAPTER_TYPE.NORMAL)
            {
                if (PlayerInfo.Shared.IsOpenHardMode(season))
                { // 하드 모드까지 개방 상태임!
                    // 전 챕터, 스테이지 클리어 상태로 가정
                    string chapterID = set.NormalOrderedList[chapterPriority - 1].GetDefinitionKeyName();
                    // With hard mode open the whole normal list counts as cleared, so the
                    // chapter's last stage is returned.
                    List<StageDefinition> stages = StageDefinition.GetStageList(chapterID);
                    if (stages != null)
                    {
                        def = stages[stages.Count - 1];
                        return true;
                    }
                }
                else
                {
                    // A chapter below the player's current normal chapter is cleared, so its last
                    // stage is returned.
                    if (PlayerInfo.Shared.playableChapterNumber > chapterPriority)
                    { // 전 챕터, 스테이지 클리어 상태로 가정
                        string chapterID = set.NormalOrderedList[chapterPriority - 1].GetDefinitionKeyName();
                        List<StageDefinition> stages = StageDefinition.GetStageList(chapterID);
                        if (stages != null)
                        {
                            def = stages[stages.Count - 1];
                            return true;
                        }
                    }
                    else if (PlayerInfo.Shared.playableChapterNumber == chapterPriority)
                    { // 해당챕터 최신 스테이지로 가정해야함
                        // For the player's current chapter the stage number is 1-based:
                        // playableStageNumber 4 returns stages[3], the fourth stage.
                        string chapterID = set.NormalOrderedList[PlayerInfo.Shared.playableChapterNumber - 1].GetDefinitionKeyName();
                        List<StageDefinition> stages = StageDefinition.GetStageList(chapterID);
                        if (stages != null)
                        {
                            def = stages[(PlayerInfo.Shared.playableStageNumber - 1)];
                            return true;
                        }
                    }
                    else
                    {
                        // A chapter beyond the player's current chapter has no playable stage yet.
                        return false;
                    }
                }
            }
            else
            {
                // Hard chapters are only considered once hard mode is open for the season.
                if (!PlayerInfo.Shared.IsOpenHardMode(season))
                {
                    return false;
                }

                // Same three-way split as the normal branch, driven by hardChapterNumber and
                // hardStageNumber instead.
                if (PlayerInfo.Shared.hardChapterNumber > chapterPriority)
                { // 전 챕터, 스테이지 클리어 상태로 가정
                    string chapterID = set.HardOrderedList[chapterPriority - 1].GetDefinitionKeyName();
                    List<StageDefinition> stages = StageDefinition.GetStageList(chapterID);
                    if (stages != null)
                    {
                        def = stages[stages.Count - 1];
                        return true;
                    }
                }
                else if (PlayerInfo.Shared.hardChapterNumber == chapterPriority)
                { // 해당챕터 최신 스테이지로 가정해야함
                    string chapterID = set.HardOrderedList[PlayerInfo.Shared.hardChapterNumber - 1].GetDefinitionKeyName();
                    List<StageDefinition> stages = StageDefinition.GetStageList(chapterID);
                    if (stages != null)
                    {
                        def = stages[PlayerInfo.Shared.hardStageNumber - 1];
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        // Reached only when the chapter's stage list is null.
        return false;
    }

    /// <summary>
    /// Maps a chapter type to the matching static list on ChapterDefinition; types without a case,
    /// such as NONE, give null.
    /// </summary>
    private static OrderedList<ChapterDefinition> GetOrderedListByType(ECHAPTER_TYPE chapterType)
    {
        switch (chapterType)
        {
            case ECHAPTER_TYPE.SCENARIO:
                return ChapterDefinition.ScenarioOrderedList;
            case ECHAPTER_TYPE.RAID:
                return ChapterDefinition.RaidOrderedList;
            case ECHAPTER_TYPE.DUNGEON:
                return ChapterDefinition.DungeonOrderedList;
            case ECHAPTER_TYPE.SUBSCENARIO:
                return ChapterDefinition.SubScenarioOrderedList;
            case ECHAPTER_TYPE.SECRET:
                return ChapterDefinition.SecretOrderedList;
        }
        return null;
    }

    /// <summary>
    /// Stage는 딕셔너리로 되어있고 타입은 Ordered List
    /// </summary>
    public static Dictionary<string, OrderedList<StageDefinition>> OrderedListByChapter
    {
        get { return StageDefinition._orderedListByChapter; }
    }

    public static OrderedList<StageDefinition> GetOrderedListByChapter(string chapterID)
    {
        // Before reading the map, any stored record still waiting for this chapter is converted
        // through the record cache.
        Dictionary<string, Record> records = LocalDatabase.Shared.GetDefinitionRecords(typeof(StageDefinition));

        if (records != null && records.Count > 0)
        {
            string recordChapterID = null;
            List<string> keys = new List<string>();

            foreach (Record record in records.Values)
            {
                // Records are matched on their "chapter_id" string; records of other chapters are
                // left untouched.
                recordChapterID = record.GetString("chapter_id");

                if (recordChapterID == chapterID)
                {
                    StageDefinition stage = LocalDatabase.Shared.GetDefinitionFromRecordCache<StageDefinition>(record);
                    // The definition's key name is its id field, the same field
                    // GetKeynameFromRecord reads from a record.
                    keys.Add(stage.GetDefinitionKeyName());
                }
            }

            // Keys are collected first and removed afterwards because removing entries while
            // enumerating Values throws InvalidOperationException; after removal a repeat call
            // finds no records for this chapter to convert.
            for (int i = 0; i < keys.Count; i++)
            {
                records.Remove(keys[i]);
            }
        }

        OrderedList<StageDefinition> result = null;
        // TryGetValue leaves result null when the chapter has no stages, so callers get null
        // rather than an empty list.
        _orderedListByChapter.TryGetValue(chapterID, out result);
        return result;
    }
    #endregion
    #region Properties
    public string ID
    {
        get { return this.id; }
        set { this.id = value; }
    }

    public string Name
    {
        get { return this.name; }
        set { this.name = value; }
    }

    public string ChapterID
    {
        get { return this.chapterID; }
        set { this.chapterID = value; }
    }

    public int Priority
    {
        get { return this.priority; }
        set { this.priority = value; }
    }

    public int UserLevelExp
    {
        get { return this.userLevelExp; }
        set { this.userLevelExp = value; }
    }

    public EREWARD_TYPE FirstClearRewardType
    {
        get { return this.firstClearRewardType; }
        set { this.firstClearRewardType = value; }
    }

    public int FirstClearRewardValue
    {
        get { return this.firstClearRewardValue; }
        set { this.firstClearRewardValue = value; }
    }

    public string FirstClearRewardValueKey
    {
        get { return this.firstClearRewardValueKey; }
        set { this.firstClearRewardValueKey = value; }
    }

    public EREWARD_TYPE ClearRewardType
    {
        get { return this.clearRewardType; }
        set { this.clearRewardType = value; }
    }

    public int ClearRewardValue
    {
        get { return this.clearRewardValue; }
        set { this.clearRewardValue = value; }
    }

    public string ClearRewardValueKey
    {
        get { return this.clearRewardValueKey; }
        set { this.clearRewardValueKey = value; }
    }

    public List<BossInfo> Bosses
    {
        get { return this.bosses; }
        set { this.bosses = value; }
    }

    public List<string> ClassLabelList
    {
        get { return this.classLabelList; }
    }

    public int DropMaxBreadGrade
    {
        get { return this.dropMaxBreadGrade; }
    }

    public int DropMinBreadGrade
    {
        get { return this.dropMinBreadGrade; }
    }

    public List<string> RingClassLabelList
    {
        get { return this.ringClassLabelList; }
        set { this.ringClassLabelList = value; }
    }

    public int DropMaxRingGrade { get; set; }

    public int DropMinRingGrade { get; set; }

    public int HeartNeed
    {
        get
        { return heartNeed; }
        set
        { heartNeed = value; }
    }

    public int MapNeed
    {
        get { return mapNeed; }
        set { mapNeed = value; }
    }

    public float RequireAtk
    {
        get { return requireAtk; }
        set { requireAtk = value; }
    }

    public float RequireHP
    {
        get { return requireHP; }
        set { requireHP = value; }
    }

    public string Theme
    {
        get { return theme; }
        set { theme = value; }
    }

    /// <summary>
    /// Sums, over lobby party members that have a unit, the unit's attack ratio plus HP ratio, then
    /// scales by 100: with RequireAtk 100 and RequireHP 1000, a unit with 120 attack and 900 HP
    /// adds 0.2 - 0.1 = 0.1, giving 10.
    /// </summary>
    public float DiffValue
    {
        get
        {
            float value = 0f;
            foreach (PartyMember member in LobbyPartyGroup.Shared.units)
            {
                if (member.unit != null)
                {
                    value += this.GetRatioAtk(member.unit) + this.GetRatioHP(member.unit);
                }
            }
            return value * 100f;
        }
    }
    #endregion
    #region Instance Methods
    public float GetRatioAtk(VillageUnit unit)
    {
        // Relative surplus of effective attack over the requirement; 150 attack against 100
        // required gives 0.5, and below the requirement the result is negative.
        return (unit.E_Atk - this.RequireAtk) / this.RequireAtk;
    }

    public float GetRatioHP(VillageUnit unit)
    {
        return (unit.MaxHP - this.RequireHP) / this.RequireHP;
    }

    public StageDifficultyType GetDifficulty()
    {
        // Thresholds come from BattleSettingData: with highBound 50 and lowBound -20, a DiffValue
        // of 60 is EASY, 10 or exactly 50 is NORMAL, and -30 is HARD.
        float value = this.DiffValue;
        float high_bound = BattleSettingData.Shared.battleInfo.highBound;
        float low_bound = BattleSettingData.Shared.battleInfo.lowBound;

        if (value > high_bound)
            return StageDifficultyType.EASY;
        else if (value >= low_bound)
            return StageDifficultyType.NORMAL;
        else
            return StageDifficultyType.HARD;
    }

    public static ECHAPTER_TYPE GetChapterType(string stageId)
    {
        // Neither lookup is null-checked, so stageId must name a loaded stage whose chapter is
        // also loaded.
        StageDefinition stage_def = LocalDatabase.Shared.GetDefinition<StageDefinition>(stageId);
        ChapterDefinition chapter_def = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(stage_def.ChapterID);
        return chapter_def.Type;
    }

    /// <summary>
    /// True when the given ID equals the ID of the final entry in its chapter's stage list; the
    /// chapter list must exist and be non-empty.
    /// </summary>
    public static bool isLastStage(string current_stage_id)
    {
        StageDefinition current_stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(current_stage_id);
        {
            string current_chapter_id = current_stage.chapterID;
            List<StageDefinition> stage_list = GetStageList(current_chapter_id);
            if (stage_list[stage_list.Count - 1].id == current_stage_id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 현재 stage_id가 서버 히스토리에 등록되어진 stage_id보다 높으면 false,
    /// 같아야 true
    /// </summary>
    /// <param name="stage_id"></param>
    /// <returns></returns>
    public static bool IsAvailableScenarioStage(string stage_id)
    {
        // The stage and its chapter must both be loaded, as neither lookup is null-checked.
        StageDefinition current_stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(stage_id);
        ChapterDefinition chapter_def = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(current_stage.ChapterID);

        // Stages outside scenario chapters, or in a scenario chapter that ChapterDefinition
        // reports as unavailable, are never available.
        if (chapter_def.Type != ECHAPTER_TYPE.SCENARIO
            || !ChapterDefinition.IsAvailableScenarioChapter(chapter_def.ID))
        {
            return false;
        }
        else
        {
            Debug.LogWarning(chapter_def.EpisodePriority + "," + PlayerInfo.Shared.playableEpisodeSeasonNumber);
        }

        // Only the player's current season is checked further; stages in any other season that
        // passed the chapter test return true.
        if (chapter_def.EpisodePriority == PlayerInfo.Shared.playableEpisodeSeasonNumber)
        {
            if (chapter_def.SubType == ESUB_CHAPTER_TYPE.HARD)
            {
                var stage_list = GetOrderedListByChapter(chapter_def.ID);

                // In the player's current hard chapter, indices from hardStageNumber onward are
                // locked: with hardStageNumber 3, the fourth stage and later return false while
                // the first three stay open.
                if (chapter_def.Priority == PlayerInfo.Shared.hardChapterNumber)
                {
                    // 해당 챕터인 경우
                    for (int i = PlayerInfo.Shared.hardStageNumber; i < stage_list.Count; i++)
                    {
                        if (stage_list[i].id == stage_id)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                var stage_list = GetOrderedListByChapter(chapter_def.ID);
                Debug.LogWarning(chapter_def.Priority + "," + chapter_def.ID);
                // The normal branch applies the same cut-off using PlayableChapterNumber and
                // playableStageNumber.
                if (chapter_def.Priority == PlayerInfo.Shared.PlayableChapterNumber)
                {
                    Debug.LogWarning(stage_list.Count + "," + chapter_def.ID);
                    // 해당 챕터인 경우
                    for (int i = PlayerInfo.Shared.playableStageNumber; i < stage_list.Count; i++)
                    {
                        Debug.LogWarning(stage_list[i].id + "," + stage_id);
                        if (stage_list[i].id == stage_id)
                        {
                            return false;
                        }
                    }
                }

            }
        }

        return true;
    }

    public static string GetNextScenarioStageID(string current_stage_id)
    {
        StageDefinition current_stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(current_stage_id);

        string next_scenario_stage = null;

        string current_chapter_id = current_stage.chapterID;
        List<StageDefinition> stage_list = GetStageList(current_chapter_id);

        // At the end of a chapter the next stage is the first stage of the next scenario chapter;
        // for other chapter types the result is null.
        if (stage_list[stage_list.Count - 1].id == current_stage_id)
        {
            ChapterDefinition chapter = ChapterDefinition.GetChapter(current_stage.chapterID);
            if (chapter.Type != ECHAPTER_TYPE.SCENARIO)
            {
                return null;
            }

            string next_scenario_chapterID = ChapterDefinition.GetNextScenarioChapterId(current_chapter_id);

            // Null or empty means there is no next scenario chapter, so there is no next stage.
            if (string.IsNullOrEmpty(next_scenario_chapterID))
            {
                return null;
            }

            next_scenario_stage = StageDefinition.GetStageList(next_scenario_chapterID)[0].id;
        }
        else
        {
            // The loop stops one short of the end so i + 1 stays in range; if the ID is not found,
            // null is returned.
            for (int i = 0; i < stage_list.Count - 1; i++)
            {
                if (stage_list[i].id == current_stage_id)
                {
                    return stage_list[i + 1].id;
                }
            }
        }

        return next_scenario_stage;
    }

    public static string GetNextStageID(string stageID)
    {
        StageDefinition current_stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(stageID);
        if (current_stage == null)
        {
            return null;
        }

        ChapterDefinition current_chapter = ChapterDefinition.GetChapter(current_stage.chapterID);
        if (current_chapter == null)
        {
            return null;
        }

        List<StageDefinition> stage_list = StageDefinition.GetStageList(current_stage.chapterID);
        if (stage_list == null)
        {
            return null;
        }

        // Within a chapter the next stage is the following list entry; the last stage falls
        // through to the chapter-type switch.
        if (stage_list[stage_list.Count - 1].id != stageID)
        {
            for (int i = 0; i < stage_list.Count - 1; i++)
            {
                if (stage_list[i].id == stageID)
                {
                    return stage_list[i + 1].id;
                }
            }
        }

        switch (current_chapter.Type)
        {
            case ECHAPTER_TYPE.SCENARIO:
                // Only scenario stages continue into the next chapter, through
                // GetNextScenarioStageID; the last stage of any other chapter type has no next
                // stage.
                return GetNextScenarioStageID(stageID);
        }

        return null;
    }

    /// <summary>
    /// Returns the chapter's OrderedList through its List type, so this shares the record
    /// conversion and the null result of GetOrderedListByChapter.
    /// </summary>
    public static List<StageDefinition> GetStageList(string chapter_id)
    {
        return GetOrderedListByChapter(chapter_id);
    }

    public static void ClearDefinition()
    {
        // Each list is emptied with ClearAll before the map itself is cleared.
        foreach (OrderedList<StageDefinition> list in StageDefinition._orderedListByChapter.Values)
        {
            list.ClearAll();
        }

        StageDefinition._orderedListByChapter.Clear();
    }

    public static string GetKeynameFromRecord(Record r)
    {
        return r.GetString("id");
    }

    public static StageDefinition ParseRemote(Hashtable h)
    {
        StageDefinition def = new StageDefinition();

        // Keys are read from an array taken from the table; keys without a case are ignored.
        string[] keys = DashExtension.GetKeyArray(h);
        for (int i = 0, iCount = keys.Length; i < iCount; ++i)
        {
            string key = keys[i];
            switch (key)
            {
                case "id":
                    def.ID = h[key] as string;
                    break;
                case "chapter_id":
                    def.ChapterID = h[key] as string;
                    break;
                case "name":
                    def.Name = h[key] as string;
                    break;
                case "priority":
                    // Numeric fields must arrive as boxed floats; unboxing any other numeric type
                    // throws InvalidCastException, and fractions are truncated.
                    def.Priority = (int)(float)h[key];
                    break;
                case "userlevelexp":
                    def.UserLevelExp = (int)(float)h[key];
                    break;
                case "firstclearrewardtype":
                    string firstClearRewardType = h[key] as string;
                    // The reward type string must be present, because ToUpper on null throws;
                    // "gold" is uppercased and accepted only if it then names an EREWARD_TYPE
                    // member.
                    firstClearRewardType = firstClearRewardType.ToUpper();
                    if (Enum.IsDefined(typeof(EREWARD_TYPE), firstClearRewardType))
                    {
                        def.FirstClearRewardType = (EREWARD_TYPE)Enum.Parse(typeof(EREWARD_TYPE), firstClearRewardType);
                    }
                    break;
                case "firstclearrewardvalue":
                    // A boxed int is stored as the value; a string is kept as the value key, and a
                    // numeric string such as "500" also sets the value to 500.
                    object firstClearRewardValue = h[key];
                    if (firstClearRewardValue is int)
                    {
                        def.FirstClearRewardValue = (int)firstClearRewardValue;
                    }
                    else if (firstClearRewardValue is string)
                    {
                        def.FirstClearRewardValueKey = (string)h[key];
                        if (string.IsNullOrEmpty(def.FirstClearRewardValueKey))
                        {
                            def.FirstClearRewardValue = 0;
                        }
                        else
                        {
                            // TryParse writes the backing field directly, since a property cannot
                            // be an out argument; a non-numeric key such as "item_a" leaves the
                            // value 0.
                            int.TryParse(def.FirstClearRewardValueKey, out def.firstClearRewardValue);
                        }
                    }
                    break;
                case "clearrewardtype":
                    string clearRewardType = h[key] as string;
                    clearRewardType = clearRewardType.ToUpper();
                    if (Enum.IsDefined(typeof(EREWARD_TYPE), clearRewardType))
                    {
                        def.ClearRewardType = (EREWARD_TYPE)Enum.Parse(typeof(EREWARD_TYPE), clearRewardType);
                    }
                    else
                    {
                        // Unlike the first-clear reward, an unknown clear reward type is reset to
                        // NONE rather than left as it was.
                        def.ClearRewardType = EREWARD_TYPE.NONE;
                    }
                    break;
                case "clearrewardvalue":
                    object clearRewardValue = h[key];
                    if (clearRewardValue is int)
                    {
                        def.ClearRewardValue = (int)clearRewardValue;
                    }
                    else if (clearRewardValue is string)
                    {
                        def.ClearRewardValueKey = (string)h[key];
                        if (string.IsNullOrEmpty(def.ClearRewardValueKey))
                        {
                            def.ClearRewardValue = 0;
                        }
                        else
                        {
                            int.TryParse(def.ClearRewardValueKey, out def.clearRewardValue);
                        }
                    }
                    break;
                case "bosses":
                    {
                        if (h[key] != null)
                        {
                            // "bosses" is a table from boss key to an ArrayList of info tables;
                            // each key becomes one BossInfo in the table's key order.
                            Hashtable bossInfos = h[key] as Hashtable;
                            if (bossInfos != null)
                            {
                                string[] bossKeys = DashExtension.GetKeyArray(bossInfos);
                                for (int j = 0, jCount = bossKeys.Length; j < jCount; ++j)
                                {
                                    string bossKey = bossKeys[j];
                                    def.Bosses.Add(BossInfo.Parse(bossKey, bossInfos[bossKey] as ArrayList));
                                }
                            }
                        }
                    }
                    break;
                case "heartneed":
                    // These four assignments write the backing fields directly rather than going
                    // through the properties.
                    def.heartNeed = (int)(float)h[key];
                    break;
                case "mapneed":
                    def.mapNeed = (int)(float)h[key];
                    break;
                case "require_atk":
                    def.requireAtk = (float)h[key];
                    break;
                case "require_hp":
                    def.requireHP = (float)h[key];
                    break;
                case "dropable_weapon_type":
                    {
                        // Weapon drop grades fill the public fields, and its class IDs are
                        // appended to classLabelList; a missing or non-table section leaves them
                        // unchanged.
                        Hashtable weaponDrops = h[key] as Hashtable;
                        if (weaponDrops != null)
                        {
                            foreach (string weaponDropKey in weaponDrops.Keys)
                            {
                                switch (weaponDropKey)
                                {
                                    case "max_grade":
                                        def.dropMaxWeaponGrade = (int)(float)weaponDrops[weaponDropKey];
                                        break;
                                    case "min_grade":
                                        def.dropMinWeaponGrade = (int)(float)weaponDrops[weaponDropKey];
                                        break;
                                    case "classids":
                                        // The "classids" value must be an ArrayList of strings; a
                                        // non-string element throws InvalidCastException in the
                                        // foreach cast.
                                        foreach (string classID in (weaponDrops[weaponDropKey] as ArrayList))
                                        {
                                            def.classLabelList.Add(classID);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case "dropable_ring_type":
                    {
                        // Ring drops mirror weapon drops but feed the auto-properties and
                        // ringClassLabelList.
                        var ringDrops = h[key] as Hashtable;
                        if (ringDrops != null)
                        {
                            foreach (string ringDropKey in ringDrops.Keys)
                            {
                                switch (ringDropKey)
                                {
                                    case "max_grade":
                                        def.DropMaxRingGrade = (int)(float)ringDrops[ringDropKey];
                                        break;
                                    case "min_grade":
                                        def.DropMinRingGrade = (int)(float)ringDrops[ringDropKey];
                                        break;
                                    case "classids":
                                        foreach (string classID in ringDrops[ringDropKey] as ArrayList)
                                        {
                                            def.ringClassLabelList.Add(classID);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case "dropable_bread_type":
                    {
                        // Bread drops carry only grade bounds, read in key-array order like the
                        // top-level table.
                        Hashtable breadDrops = h[key] as Hashtable;
                        if (breadDrops != null)
                        {
                            string[] breadKeys = DashExtension.GetKeyArray(breadDrops);
                            for (int j = 0, jCount = breadKeys.Length; j < jCount; ++j)
                            {
                                string breadKey = breadKeys[j];
                                switch (breadKey)
                                {
                                    case "max_grade":
                                        def.dropMaxBreadGrade = (int)(float)breadDrops[breadKey];
                                        break;
                                    case "min_grade":
                                        def.dropMinBreadGrade = (int)(float)breadDrops[breadKey];
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case "restrictcondition":
                    {
                        // A null "restrictcondition" value leaves every ban list empty; the break
                        // leaves the switch for this key.
                        if (h[key] == null)
                        {
                            break;
                        }
                        Hashtable drop_limit_list = h[key] as Hashtable;
                        // The three sub-lists are optional and read independently, so a table with
                        // only "grade_condition" sets only the grade bans.
                        if (drop_limit_list.ContainsKey("class_condition"))
                        {
                            ArrayList class_condition_list = drop_limit_list["class_condition"] as ArrayList;
                            foreach (string class_condition in class_condition_list)
                            {
                                switch (class_condition)
                                {
                                    case "CLA_WARRIOR":
                                        def.BannedClasses.Add(UnitClassType.CLA_WARRIOR);
                                        break;
                                    case "CLA_PALADIN":
                                        def.BannedClasses.Add(UnitClassType.CLA_PALADIN);
                                        break;
                                    case "CLA_ARCHER":
                                        def.BannedClasses.Add(UnitClassType.CLA_ARCHER);
                                        break;
                                    case "CLA_HUNTER":
                                        def.BannedClasses.Add(UnitClassType.CLA_HUNTER);
                                        break;
                                    case "CLA_WIZARD":
                                        def.BannedClasses.Add(UnitClassType.CLA_WIZARD);
                                        break;
                                    case "CLA_PRIEST":
                                        def.BannedClasses.Add(UnitClassType.CLA_PRIEST);
                                        break;
                                }
                            }
                        }
                        if (drop_limit_list.ContainsKey("grade_condition"))
                        {
                            ArrayList grade_condition_list = drop_limit_list["grade_condition"] as ArrayList;
                            foreach (Hashtable grade_condition in grade_condition_list)
                            {
                                // Enum.Parse throws for a "type" that does not exactly name a
                                // BannedGradeType member, and "value" must be a boxed float.
                                def.bannedGradeTypes.Add((BannedGradeType)Enum.Parse(typeof(BannedGradeType), (string)grade_condition["type"]));
                                def.bannedGradeValues.Add((int)(float)grade_condition["value"]);

                            }
                        }

                        if (drop_limit_list.ContainsKey("stage_condition"))
                        {
                            ArrayList stage_condition_list = drop_limit_list["stage_condition"] as ArrayList;
                            foreach (string stage_condition in stage_condition_list)
                            {
                                // Unlike grade types, unknown stage condition names are skipped
                                // instead of throwing; Enum.IsDefined compares names
                                // case-sensitively.
                                if (Enum.IsDefined(typeof(StageConditionType), stage_condition))
                                {
                                    def.stageConditionTypes.Add((StageConditionType)Enum.Parse(typeof(StageConditionType), stage_condition));

                                }
                            }
                        }
                    }
                    break;
                case "theme":
                    def.theme = h[key] as string;
                    break;
                case "rule":
                    def.rule = h[key] as string;
                    break;
            }
        }

        // Registration needs a non-null ChapterID; a second stage with the same chapter and
        // priority is passed to OrderedList.Add like any other.
        if (StageDefinition._orderedListByChapter.ContainsKey(def.ChapterID) == true)
        {
            StageDefinition._orderedListByChapter[def.ChapterID].Add(def.Priority, def);
        }
        else
        {
            OrderedList<StageDefinition> newOrderedList = new OrderedList<StageDefinition>();
            StageDefinition._orderedListByChapter.Add(def.ChapterID, newOrderedList);
            StageDefinition._orderedListByChapter[def.ChapterID].Add(def.Priority, def);
        }

        return def;
    }
    #endregion
}

/*
 * Holds the signed-in player's account state in memory: profile values, currencies and counters,
 * progress markers, timers, the party, owned units and items, presets and friend lists. Parse and
 * the static Parse* methods copy server payloads (Hashtables, ArrayLists and boxed floats) into
 * the lazily created Shared instance, or into PrevAccount, mostly through property setters. Most
 * setters raise OnChangedInfo only when the value really changes, and several currency setters
 * also report spent or gained amounts to EventAnalysisManager once the scene type is past LOBBY.
 * The constructor subscribes to LocalDatabase.OnUpdatedDefinition so that unit definition updates
 * re-resolve party and ownUnits through UpdateUnit; Dispose removes that subscription.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

/// <summary>
/// The constructor is protected, so other code reaches instances through Shared or PrevAccount.
/// Both are built the same way and are filled by the same Parse routine.
/// </summary>
public class PlayerInfo {
	
	// Variable
	private string nickName;
	private int level;
	private float expPercent;
	
	/// <summary>
	/// Written directly by Parse from "cur_exp" and "max_exp", so changing them raises no event.
	/// </summary>
	public int currentExp;
	public int maxExp;
	
	private long honor;
	private int heroMaxCount;
	private int weaponMaxCount;
	private int breadMaxcount;
	private int addStatItemMaxCount;
	private int costumeMaxCount;
	private int ringMaxCount;
	private long highscore;
	private int heartsCount;

	private int pvpTicketCount;
	
	private int heartsMax;
	/// <summary>
	/// Keeps its 10000 default until a "remain_time" key arrives. Parse writes this field directly
	/// rather than through RemainTimeSec.
	/// </summary>
	private float remainTimeSec = 10000; /// 하트충전 남은시간.
	private float pvpTicketRemainTimeSec = 10000; // pvp티켓 남은 시간.
	private bool isApplyBuff = false;
	private bool isTutorial = true;
	private long golds;
	private long jewels;
	private long eventItems;
	
	private int twRewardCount;
	
    /// <summary>
    /// The season, normal-chapter and normal-stage markers below go through the lowercase
    /// properties, whose setters have side effects. hardChapterNumber and hardStageNumber are plain
    /// fields that Parse assigns directly.
    /// </summary>
    private int _playableEpisodeSeasonNumber;
	private int _playableChapterNumber;
    public int hardChapterNumber;
	private int _playableStageNumber;
    public int hardStageNumber;
	
	private string selectedSister;
	
	private string _mascotUnitID;
	private string _leaderUnitID;
	/// <summary>
	/// Starts as an empty list. The LeaderUnitIDList setter swaps in the caller's list reference.
	/// </summary>
	private List<string> _leaderUnitIDList=new List<string>();
	
	private int dungeonKeys;
	private float dungeonKeyRemainTime;
	private int secretMapCount;
	
	private int presetIndex;
	
	private float gipsyRemainTime;
	private bool gipsyLaying;
	
	private bool _hasNewMail;
	private bool _hasNewRequest;
	
	private int _newOwnedHeroCnt;
	
	private int _dungeonKeyPurchase;
	
	private string _country;
	
	
	private long _iron;
	private long _powder;
	private long _piece;
	private long _crystal;
	private long _hammer;
	private long _point;	 		
	
	
	private DateTime _noviceDateTime; 			// 신규 검사 시각.
	private DateTime _createdDateTime; 			// 계정 생성 시각.
	private DateTime _lastGameDateTime; 		// 마지막 접속 시각.
	
	/// <summary> 보상지급 목록 </summary>
	public List<int> vipRecievedRewardList=new List<int>();
	
	private string _buffKey;
	private int _buffCount;
	private DateTime _expBuffDateTime;
	private TimeSpan _expBuffRemainTime;
	/// <summary>
	/// Only the ExpBUffRemainTime_secs setter writes this, using a value computed from
	/// ExpBuffRemainTime.
	/// </summary>
	private float _expBuffRemainTime_secs;

	private DateTime _pointBuffDateTime;
	
	private int vipLevel;
	private float vipExpCurrent;
	public int vipDungeonDiscount;
	public int vipPVPCount;
    
    private DateTime _macroPenaltyDatetime;
	
	/// <summary>
	/// Filled by ParsePlayerCountryGroups and exposed read-only through CountryGroupList, which
	/// returns this same list object.
	/// </summary>
	private List<CountryGroupType> _countryGroupList = new List<CountryGroupType>();
	
	private List<string> _rewardedItemList = new List<string>();
	
	private string bakingId;
	public float bakingRemainTime;
	public bool initializedImmediateResetRemainTime;  // 이니셜되어있는지 여부.
	public int bakeImmediateCnt;
	public float bakeImmediateResetRemainTime;
	public double soulResetRemainTime;

	/// <summary>
	/// Set by Parse from the "mascotchar_info" hashtable through BattleUnitDefinition.ParseRemote.
	/// MascotCostumeKey comes from "mascotchar_costumekey"; both setters are private.
	/// </summary>
	public BattleUnitDefinition MascotUnit{ get; private set; }
	
	public string MascotCostumeKey{ get; private set; }
	
	// Event
	public event VoidDelegate OnChangedInfo;
	public event VoidDelegate OnBakingChanged;
	public event VoidDelegate OnChangedSister;

	public event IntArrayDelegate OnChangedPartyIndexes;
	public event IntArrayDelegate OnChangedOwnUnitIndexes;
	
	public event VoidDelegate OnChangedFriendList;
	
	/// <summary>
	/// Shared setter pattern: keep the previous value, assign, and raise OnChangedInfo only when
	/// the two differ. Assigning the same nickname again notifies nobody.
	/// </summary>
	public string NickName{
		get { return nickName; }
		set {
			var prev = nickName;
			nickName = value;
			if(prev != nickName && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	/// <summary>
	/// The achievement calls do not depend on a change. Every assignment calls IncrementAchievement
	/// once for each threshold at or below the new level. Setting 35 makes three calls (10, 20,
	/// 30), and setting 35 again makes the same three calls.
	/// </summary>
	public int Level{
		get { return level; }
		set {
			var prev = level;
			level = value;
			
			if(level >= 10)
				GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_LEVEL_10");	
			if(level >= 20)
				GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_LEVEL_20");	
			if(level >= 30)
				GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_LEVEL_30");	
			if(level >= 40)
				GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_LEVEL_40");	
			if(level >= 50)
				GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_LEVEL_50");	
			if(level >= 60)
				GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_LEVEL_60");	
			
			if(prev != level && OnChangedInfo != null) OnChangedInfo();
			// When prev is 0 (the first load into a fresh instance), RefreshPackageInfo is skipped
			// even though the level changed. Only later level changes refresh it.
			if( (prev != 0) && (prev != level) ) // 레벨이 바뀌면, 팩키지 아이템 히스토리 구매가능한리스트 다시 준비.
			PackageCashItemHistory.RefreshPackageInfo();
		}
	}
	
	public float ExpPercent{
		get { return expPercent; }
		set {
			var prev = expPercent;
			expPercent = value;
			if(prev != expPercent && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	/// <summary>
	/// A drop reports the amount spent, while a rise reports the new total, not the gain. For
	/// example, 500 to 300 sends use_honor 200, and 300 to 450 sends get_honor 450. Both amounts
	/// are cast from long to int.
	/// </summary>
	public long Honor{
		get { return honor; }
		set {
			var prev = honor;
			honor = value;
			if(prev != honor)
            {
                //캐쉬샵이 진행될 때만 업데이트를 한다. 
                if (GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
                {
                    if (prev > honor)
                        EventAnalysisManager.Inst.checkCgpReward("use_honor", (int)(prev - honor));
                    else
                        EventAnalysisManager.Inst.checkCgpReward("get_honor", (int)honor);
                }
                if (OnChangedInfo != null)
                    OnChangedInfo();
            }
		}
	}
	
	public int HeroMaxCount{
		get { return heroMaxCount; }
		set {
			var prev = heroMaxCount;
			heroMaxCount = value;
			if(prev != heroMaxCount && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	public int WeaponMaxCount{
		get { return weaponMaxCount; }
		set {
			var prev = weaponMaxCount;
			weaponMaxCount = value;
			if(prev != weaponMaxCount && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	public int Breadmaxcount{
		get { return breadMaxcount; }
		set {
			var prev = breadMaxcount;
			breadMaxcount = value;
			if(prev != breadMaxcount && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	public int AddStatItemMaxCount{
		get { return addStatItemMaxCount; }
		set {
			var prev = addStatItemMaxCount;
			addStatItemMaxCount = value;
			if(prev != addStatItemMaxCount && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	public int CostumeMaxCount{
		get { return costumeMaxCount; }
		set {
			var prev = costumeMaxCount;
			costumeMaxCount = value;
			if(prev != costumeMaxCount && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	public int RingMaxCount{
		get { return ringMaxCount; }
		set {
			var prev = ringMaxCount;
			ringMaxCount = value;
			if(prev != ringMaxCount && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	/// <summary>
	/// Parse assigns the highscore field directly, so loading never goes through this setter.
	/// </summary>
	public long Highscore{
		get { return highscore; }
		set {
			var prev = highscore;
			highscore = value;
			if(prev != Highscore && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	public int HeartsCount{ 
		get { return heartsCount; }
		set {
			var prev = HeartsCount;
			heartsCount = value;
			if(prev != HeartsCount && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	/// <summary>
	/// Unlike Honor and Golds, OnChangedInfo fires here before the analytics report. A rise reports
	/// the new ticket total, not the number of tickets added.
	/// </summary>
	public int PvPTicketCount{
		get { return pvpTicketCount; }
		set { 
			var prev = pvpTicketCount;
			pvpTicketCount = value;
			
			if(prev != pvpTicketCount)
			{
				if(OnChangedInfo != null) OnChangedInfo();
				
				//캐쉬샵이 진행될 때만 업데이트를 한다. 
                if (GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
                {
                    if (prev > pvpTicketCount)
                        EventAnalysisManager.Inst.checkCgpReward("use_ticket", prev - pvpTicketCount);
                    else
                        EventAnalysisManager.Inst.checkCgpReward("get_ticket", pvpTicketCount);
                }
			}
		}
	}
	
	/// <summary>
	/// The setter is protected, so outside this class the value changes only when Parse writes
	/// heartsMax directly from "heart_max".
	/// </summary>
	public int HeartsMax{
		get { return heartsMax; }
		protected set {
			var prev = HeartsMax;
			heartsMax = value;
			if(prev != HeartsMax && OnChangedInfo != null) OnChangedInfo();
		}
	}
	/// <summary>
	/// Setting this directly raises OnChangedInfo on change. Parse's "remain_time" path skips this
	/// setter.
	/// </summary>
	public float RemainTimeSec
	{
		get { return remainTimeSec;}
		set { 
			var prev = remainTimeSec;
			remainTimeSec = value;
			
			if(prev != remainTimeSec && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	public float PvPTicketRemainTimeSec
	{
		get { return pvpTicketRemainTimeSec;}
		set { 
			var prev = pvpTicketRemainTimeSec;
			pvpTicketRemainTimeSec = value;
			
			if(prev != pvpTicketRemainTimeSec && OnChangedInfo != null) OnChangedInfo();
		}
	}
	
	/// <summary>
	/// A plain flag with no event and no analytics. The same holds for IsTutorial.
	/// </summary>
	public bool IsApplyBuff{ 
		get { return isApplyBuff;}
		set { isApplyBuff = value;}
    }

	public bool IsTutorial{ 
		get { return isTutorial;}
		set { isTutorial = value; }
	}
	
	public long Golds{
		get { return golds; }
		set {
			var prev = golds;
			golds = value;
			if(prev != golds){
				
				//캐쉬샵이 진행될 때만 업데이트를 한다. 
				if(GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
				{
					if(prev > golds)
						EventAnalysisManager.Inst.checkCgpReward("use_gold", (int)(prev - golds));
					else
						EventAnalysisManager.Inst.checkCgpReward("get_gold", (int)golds);
				}
				if(OnChangedInfo != null) OnChangedInfo();
			}
		}
	}
	
	public long Jewels{
		get { return jewels; }
		set {
			var prev = Jewels;
			jewels = value;
			if(prev != Jewels){
				
				//캐쉬샵이 진행될 때만 업데이트를 한다. 
				if(GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
				{
					if(prev > jewels)
						EventAnalysisManager.Inst.checkCgpReward("use_jewel", (int)(prev - jewels));
					else
						EventAnalysisManager.Inst.checkCgpReward("get_jewel", (int)jewels);
				}
				if(OnChangedInfo != null) OnChangedInfo();
			}
		}
	}
	
	public long EventItems{
		get{ return eventItems;}
		set{
			var prev = eventItems;
			eventItems = value;
			if(prev != eventItems && OnChangedInfo != null) 
				OnChangedInfo();
		}
	}
	
	/// <summary>
	/// Filled from the "smash_reward_count" key. It raises no event.
	/// </summary>
	public int TWRewardCount{
		get{return twRewardCount;}
		set{
			twRewardCount = value;
			
		}
	}
	
	/// <summary>
	/// An earlier season is always playable, a later one never is, and within the same season the
	/// normal or hard counters decide. With playable chapter 2 and stage 5 in normal mode: chapter
	/// 1 at any stage is true, 2-5 is true, 2-6 is false and 3-1 is false.
	/// </summary>
	public bool isPlayable(int episodeSeasonPriority, int chapterPriority, int stagePriority, bool isHardMode)
	{
        // This one combination is answered by IsAllScenarioCleared instead of by the season and
        // chapter counters.
        if (episodeSeasonPriority == 4 && chapterPriority == 1 && stagePriority == 1 && isHardMode == false) { return IsAllScenarioCleared; }

        if (episodeSeasonPriority < playableEpisodeSeasonNumber)
			return true;
		else if (episodeSeasonPriority == playableEpisodeSeasonNumber)
		{
            if (isHardMode == false)
            {
                if (chapterPriority < playableChapterNumber)
                    return true;

                if (chapterPriority == playableChapterNumber &&
                   stagePriority <= playableStageNumber)
                    return true;
            }
            else
            {
                if (chapterPriority < hardChapterNumber)
                    return true;

                if (chapterPriority == hardChapterNumber &&
                   stagePriority <= hardStageNumber)
                    return true;
            }
		}
		return false;

	}

    /// <summary>
    /// Uses the season currently selected in ChapterDefinition. A season below the playable one
    /// always has hard mode open. Otherwise both hard counters must be above zero, whatever season
    /// they were reached in.
    /// </summary>
    public bool isOpenHardMode
    {
        get
        {
            if ((int)ChapterDefinition.SelectedEpisodeSeasonType < playableEpisodeSeasonNumber) { return true; }
            return hardChapterNumber > 0 && hardStageNumber > 0;
        }
    }
    /// <summary>
    /// Same rule as isOpenHardMode, but for the given season type instead of the selected one.
    /// </summary>
    public bool IsOpenHardMode(EpisodeSeasonType type)
    {
        if ((int)type < playableEpisodeSeasonNumber) { return true; }
        return hardChapterNumber > 0 && hardStageNumber > 0;
    }
    /// <summary>
    /// Same rule again, with the season given as a plain int and compared directly to
    /// playableEpisodeSeasonNumber.
    /// </summary>
    public bool IsOpenHardMode(int season)
    {
        if (season < playableEpisodeSeasonNumber) { return true; }
        return hardChapterNumber > 0 && hardStageNumber > 0;
    }

	/// <summary>
	/// While no season is selected (NOTDEFINED), the first assigned value also becomes
	/// ChapterDefinition.SelectedEpisodeSeasonType through a direct int-to-enum cast. Later
	/// assignments leave the selection alone.
	/// </summary>
	public int playableEpisodeSeasonNumber 
	{
		get{return _playableEpisodeSeasonNumber;}
		set{
			_playableEpisodeSeasonNumber = value;
			if(ChapterDefinition.SelectedEpisodeSeasonType == EpisodeSeasonType.NOTDEFINED)
				ChapterDefinition.SelectedEpisodeSeasonType = (EpisodeSeasonType)value;
		}
	}
	
	/// <summary>
	/// Both this setter and playableStageNumber apply the override below. Because of that, chapter
	/// 3 and stage 24 win whichever of "playable_chapter" or "playable_stage" Parse meets last.
	/// </summary>
	public int playableChapterNumber
	{
		get{ return _playableChapterNumber; }
		set { 
			_playableChapterNumber = value;
			
			if(GlobalSettingData.Shared.IsCBT && PlayerCutsceneData.Contains ("CBT_END")) // to test : the user who cleared scenario of mission stage10-3, can go into mission stage 10-4 and 10-5 which are for CBT.
			{
				_playableChapterNumber = 3;
				_playableStageNumber = 24;	
			}
		}
	}
	
	/// <summary>
	/// Chapter count the stage-select flow may open for the selected season. A season already
	/// passed returns its full chapter count: the hard-mode OrderedList or the NormalOrderedList,
	/// depending on the set's currentDifficultyType. Any other season returns hardChapterNumber in
	/// hard mode and playableChapterNumber otherwise.
	/// </summary>
	public int PlayableChapterNumber
	{
		get{ 

            EpisodeSeasonSet episodeSet = ChapterDefinition.GetEpisodeSeasonSetBySeasonType(ChapterDefinition.SelectedEpisodeSeasonType);

            if ((int)ChapterDefinition.SelectedEpisodeSeasonType < playableEpisodeSeasonNumber)
            {
                if (episodeSet.currentDifficultyType == ESUB_CHAPTER_TYPE.HARD)
                {
                    return episodeSet.OrderedList.Count;
                }
                else
                {
                    return episodeSet.NormalOrderedList.Count;
                }
            }

            if (episodeSet.currentDifficultyType == ESUB_CHAPTER_TYPE.HARD)
            {
                return hardChapterNumber;
            }

			return playableChapterNumber; 
		}
	}
	
	public int playableStageNumber{
		get{return _playableStageNumber;}
		set { 
			_playableStageNumber = value;
			
			
			if(GlobalSettingData.Shared.IsCBT && PlayerCutsceneData.Contains("CBT_END")) // to test : the user who cleared scenario of mission stage10-3, can go into mission stage 10-4 and 10-5 which are for CBT.
			{
				_playableChapterNumber = 3;
				_playableStageNumber = 24;	
			}
			
		}
	}
	
	/// <summary>
	/// For a passed season, this counts the stages of the chapter in the static
	/// StageSelectUIManager.chapterID, so the result depends on which chapter the UI last chose.
	/// Otherwise it returns the hard or normal stage marker.
	/// </summary>
	public int PlayableStageNumber
	{
		get{

            if ((int)ChapterDefinition.SelectedEpisodeSeasonType < playableEpisodeSeasonNumber)
            {
                return StageDefinition.GetStageList(StageSelectUIManager.chapterID).Count;
            }

            EpisodeSeasonSet episodeSet = ChapterDefinition.GetEpisodeSeasonSetBySeasonType(ChapterDefinition.SelectedEpisodeSeasonType);

            if (episodeSet.currentDifficultyType == ESUB_CHAPTER_TYPE.HARD)
            {
                return hardStageNumber;
            }

			return playableStageNumber;
		}
	}
	
	/// <summary>
	/// Raises OnChangedSister on every assignment, including assigning the same id again.
	/// </summary>
	public string SelectedSister{ 
		get{ return selectedSister;} 
		set{
			selectedSister = value;
			if(OnChangedSister != null) OnChangedSister ();
		}
	}
	public string MascotUnitID{
		get{return _mascotUnitID;} 
		set{
			_mascotUnitID = value;
			
		}
	}
	
	public string LeaderUnitID{
		get{return _leaderUnitID;} 
		set{
			_leaderUnitID = value;
			
		}
	}
	
	public List<string> LeaderUnitIDList{
		get{return _leaderUnitIDList;} 
		set{
			_leaderUnitIDList = value;
			
		}
	}
	
	/// <summary>
	/// Follows the PvPTicketCount order: OnChangedInfo first, then analytics. A drop sends the keys
	/// spent, and a rise sends the new total.
	/// </summary>
	public int DungeonKeys{
		get{ return dungeonKeys; } 
		set{
			var prev = dungeonKeys;
			dungeonKeys = value;
			if(prev != dungeonKeys){
				
				if(OnChangedInfo != null) OnChangedInfo();
				
				//캐쉬샵이 진행될 때만 업데이트를 한다. 
				if(GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
				{
					if(prev > dungeonKeys)
						EventAnalysisManager.Inst.checkCgpReward("use_dungeonkey", prev - dungeonKeys);
					else
						EventAnalysisManager.Inst.checkCgpReward("get_dungeonkey", dungeonKeys);
				}
			}
		}
	}
	
	/// <summary>
	/// A plain value set from "dungeonkey_remain_time". It has no event.
	/// </summary>
	public float DungeonKeyRemainTime{
		get{ return dungeonKeyRemainTime; } 
		set{
			dungeonKeyRemainTime = value;
		}
	}

	public int SecretMapCount{
		get{ return secretMapCount; }
		set{ secretMapCount = value; }
	}

	public int PresetIndex{
		get{ return presetIndex; }
		set{
			presetIndex = value;
		}
	}
	
	public float GipsyRemainTime{
		get{ return gipsyRemainTime; }
		set{ gipsyRemainTime = value; }
	}
	
	public bool GipsyLaying{
		// Stays true while GipsyRemainTime is positive, whatever the stored flag says. Setting it
		// to false therefore has no visible effect until the timer reaches zero or below.
		get{ return GipsyRemainTime > 0 || gipsyLaying;}
		set{ gipsyLaying = value;}
	}
	
	/// <summary>
	/// On a real change this refreshes LocalNewController instead of raising OnChangedInfo.
	/// HasNewRequest below works the same way.
	/// </summary>
	public bool HasNewMail{
		get{ return _hasNewMail; }
		set{
			var prev = _hasNewMail;
			
			_hasNewMail = value;
			
			if(prev != _hasNewMail)
				LocalNewController.Shared.Refresh();
		}
	}
	
	public bool HasNewRequest{
		get{ return _hasNewRequest; }
		set{
			var prev = _hasNewRequest;
			
			_hasNewRequest = value;
			
			if(prev != _hasNewRequest)
				LocalNewController.Shared.Refresh();

		}
	}
	
	/// <summary>
	/// Refreshes LocalNewController on every assignment, even when the count is unchanged.
	/// </summary>
	public int NewOwnedHeroCnt{
		get{ return _newOwnedHeroCnt; }
		set{
			_newOwnedHeroCnt = value;
			
			LocalNewController.Shared.Refresh();

		}
	}
	
	
	public int DungeonKeyPurchase{
		get{ return _dungeonKeyPurchase; }
		set{
			_dungeonKeyPurchase = value;
		}
	}
	
	public string Country{
		get{ return _country; }
		set{ 
			_country = value;
		}
	}
	
	
	/// <summary>
	/// Iron, Powder, Piece, Crystal and Hammer raise no OnChangedInfo. Past the lobby they only
	/// report analytics: the amount spent on a drop, or the new total on a rise.
	/// </summary>
	public long Iron{
		get{ return _iron; }
		set{
			var prev = _iron;
			
			_iron = value;
			if(prev != _iron)
			{
				//캐쉬샵이 진행될 때만 업데이트를 한다. 
				if(GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
				{
					if(prev > _iron)
						EventAnalysisManager.Inst.checkCgpReward("use_iron", (int)(prev - _iron));
					else
						EventAnalysisManager.Inst.checkCgpReward("get_iron", (int)_iron);
				}
			}
		}
	}
	
	public long Powder{
		get{ return _powder; }
		set{
			var prev = _powder;
			
			_powder = value;
			if(prev != _powder)
			{
				//캐쉬샵이 진행될 때만 업데이트를 한다. 
				if(GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
				{
					if(prev > _powder)
						EventAnalysisManager.Inst.checkCgpReward("use_powder", (int)(prev - _powder));
					else
						EventAnalysisManager.Inst.checkCgpReward("get_powder", (int)_powder);
				}
			}
		}
	}
	
	public long Piece{
		get{ return _piece; }
		set{ 
			var prev = _piece;
			
			_piece = value;
			
			if(prev != _piece)
			{
				//캐쉬샵이 진행될 때만 업데이트를 한다. 
				if(GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
				{
					if(prev > _piece)
						EventAnalysisManager.Inst.checkCgpReward("use_piece", (int)(prev - _piece));
					else
						EventAnalysisManager.Inst.checkCgpReward("get_piece", (int)_piece);
				}
			}
		}
	}
	
	public long Crystal{
		get{ return _crystal; }
		set{ 
			var prev = _crystal;

			_crystal = value;
			if(prev != _crystal)
			{
				//캐쉬샵이 진행될 때만 업데이트를 한다. 
				if(GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
				{
					if(prev > _crystal)
						EventAnalysisManager.Inst.checkCgpReward("use_crystal", (int)(prev - _crystal));
					else
						EventAnalysisManager.Inst.checkCgpReward("get_crystal", (int)_crystal);
				}
			}
		}
	}
	
	public long Hammer{
		get{ return _hammer; }
		set{ 
			var prev = _hammer;

			_hammer = value;
			
			if(prev != _hammer)
			{
				//캐쉬샵이 진행될 때만 업데이트를 한다. 
				if(GlobalSceneManager.Shared.CurrentSceneType > SceneType.LOBBY)
				{
					// Hammer is fed from the "weapon_reset_coupon" payload key, which is why its
					// analytics keys use that name.
					if(prev > _hammer)
						EventAnalysisManager.Inst.checkCgpReward("use_weaponresetcoupon", (int)(prev - _hammer));
					else
						EventAnalysisManager.Inst.checkCgpReward("get_weaponresetcoupon", (int)_hammer);
				}
			}
		}
	}
	
	/// <summary>
	/// Point stores the value with no event and no analytics.
	/// </summary>
	public long Point{
		get{ return _point; }
		set{ 
			var prev = _point;
			
			_point = value;
			
		}
	}
	
	public DateTime NoviceDateTime{
		get{ return _noviceDateTime;}
		set{ _noviceDateTime = value;}
	}
	
	/// <summary>
	/// Every assignment, including each Parse of "created_datetime", schedules the USER_RETENTION
	/// local notification again.
	/// </summary>
	public DateTime CreatedDateTime{
		get{ return _createdDateTime;}
		set{ _createdDateTime = value;
			
			LocalNotificationManager.Set(LocalNotificationManager.EPUSH_TYPE.USER_RETENTION);
		}
	}
	
	/// <summary>
	/// Every assignment schedules the USER_RETURN notification in the same way.
	/// </summary>
	public DateTime LastGameDateTime{
		get{ return _lastGameDateTime;}
		set{ _lastGameDateTime = value;
			
			LocalNotificationManager.Set(LocalNotificationManager.EPUSH_TYPE.USER_RETURN);
		}
	}
	
	public string BuffKey{ 
		get{return _buffKey;}
		set{_buffKey = value;}
	}
	
	public int BuffCount{
		get{return _buffCount;}
		set{_buffCount = value;}
	}
	
	public DateTime ExpBuffDateTime{
		get{return _expBuffDateTime;}
		set{
			_expBuffDateTime = value;
		}
	}
	
	/// <summary>
	/// Buff end minus the current UtcNow. The result turns negative once the end has passed.
	/// DateTime subtraction ignores Kind, so the parsed time is compared as if it were UTC.
	/// </summary>
	public TimeSpan ExpBuffRemainTime{
		get{
			_expBuffRemainTime = _expBuffDateTime - System.DateTime.UtcNow;
			return _expBuffRemainTime;
		}
	}
	
	/// <summary>
	/// The getter recomputes on every read. A buff ending 90 minutes from now gives 5400.
	/// </summary>
	public float ExpBUffRemainTime_secs{
		get{
			return (float)ExpBuffRemainTime.TotalSeconds;
		}
		set{
			_expBuffRemainTime_secs = (float)ExpBuffRemainTime.TotalSeconds;
		}
	}
	
	/// <summary>
	/// Raises OnChangedInfo only when the new end time differs from the stored one.
	/// </summary>
	public DateTime PointBuffDateTime{
		get{return _pointBuffDateTime;}
		set{
			if(_pointBuffDateTime != value){
				_pointBuffDateTime = value;
			
				if(OnChangedInfo != null) OnChangedInfo();
			}
		}
	}
	
	/// <summary>
	/// Same calculation as ExpBuffRemainTime, for the point buff. The result is negative after
	/// expiry.
	/// </summary>
	public TimeSpan PointBuffRemainTime()
	{
		return _pointBuffDateTime.Subtract(System.DateTime.UtcNow);
	}
	
	/// <summary>
	/// VIP setters raise OnChangedVIPInfo, not OnChangedInfo, and only on a real change.
	/// </summary>
	public int VIPLevel{ 
		get{ return vipLevel; }
		set{
			var prev = vipLevel;
			vipLevel = value;
			if(prev != vipLevel && OnChangedVIPInfo != null) OnChangedVIPInfo();
		}
	}
	
	public float VIPExpCurrent{ 
		get{ return vipExpCurrent; }
		set{ 
			var prev = vipExpCurrent;
			vipExpCurrent = value;
			if(prev != vipExpCurrent && OnChangedVIPInfo != null) OnChangedVIPInfo();
		}
	}
	
	public DateTime MacroPenaltyDatetime{
		get {return _macroPenaltyDatetime;}
		set { 
			if(_macroPenaltyDatetime != value){
				_macroPenaltyDatetime = value;
				if(OnChangedInfo != null) OnChangedInfo();
			}
		}
	}
	/// <summary>
	/// Time left until the stored macro penalty end. Zero or negative means the penalty time has
	/// been reached.
	/// </summary>
	public TimeSpan MacroPenaltyRemainTime()
	{
		return _macroPenaltyDatetime.Subtract(System.DateTime.UtcNow);
	}
	
	/// <summary>
	/// The id is always stored. Outside the LOBBY scene the setter returns before OnBakingChanged
	/// and the badge refresh, so those run only while in the lobby.
	/// </summary>
	public string BakingID { get { return bakingId; } 
		set 
		{ bakingId = value;
			if(GlobalSceneManager.Shared.CurrentSceneType != SceneType.LOBBY)
				return;
            
            if (OnBakingChanged != null) OnBakingChanged();
			
			// The LocalNewController refresh is queued through MuInterval for the next frame
			// instead of running inside the setter.
			MuInterval.NextFrameOnceUnique(() => 
				{
					LocalNewController.Shared.Refresh();
				}, false
				);
		} 
	}

	/// <summary>
	/// Looks up EPISODE_6's hard chapter list and takes the chapter whose priority equals the list
	/// count. It then takes that chapter's stage with priority equal to its stage count. The result
	/// is true only when that stage's key appears under STAGE_CLEAR in PlayerTrackingData, and
	/// false when the chapter or stage lookup returns null.
	/// </summary>
	public bool IsAllScenarioCleared
	{
        get
        {
            var HARD_Ordered_list = ChapterDefinition.GetEpisodeSeasonSetBySeasonType(EpisodeSeasonType.EPISODE_6).HardOrderedList;
            var currentChapter = HARD_Ordered_list.GetItemByPriority(HARD_Ordered_list.Count);
            if (currentChapter != null)
            {
                var stageList = StageDefinition.OrderedListByChapter[currentChapter.GetDefinitionKeyName()];
                var currentStage = stageList.GetItemByPriority(stageList.Count);
                if (currentStage != null)
                {
                    if (PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.STAGE_CLEAR) &&
                        PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.STAGE_CLEAR].ContainsKey(currentStage.GetDefinitionKeyName()))
                        return true;
                }
            }
            return false;
        }
	}
	
	/// <summary>
	/// True only when STAGE_CLEAR tracking exists and contains this stage key. The ContainsKey
	/// check guards the indexer on the next line.
	/// </summary>
	public bool IsClearedAt(string stageID){  return PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.STAGE_CLEAR)
			&& PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.STAGE_CLEAR].ContainsKey(stageID);}
	public bool IsClearedAt(StageDefinition def){ return IsClearedAt(def.GetDefinitionKeyName());}
	
	/// <summary>
	/// ParsePlayerCountryGroups maps payload strings to these members by exact name. Renaming a
	/// member stops that string from matching, and it falls back to UNKNOWN.
	/// </summary>
	public enum CountryGroupType{
		UNKNOWN,
		ALL,
		HQCGP,
		NHNCN,
		NHNCN2,
		NHNJP,
		NHNJP2,
		NHNKR,
		NHNTH,
		NHNTW,
		NHNUSA,
		GMT9,
		AUTO_OPEN
	}
	
	public List<CountryGroupType> CountryGroupList{
		get{ return _countryGroupList;}
	}
	
	public List<string> RewardedItemList{
		get { return _rewardedItemList;}
	}
	
    #region SELECT SCENE FUNC = PARTY PREPARE, BATTLE READY SCENE, SKILL, RING, WEAPON, AIDBREAD, COSTUME
    // 0. Variable
    public List<BattleUnitDefinition> ownUnits = new List<BattleUnitDefinition>();
    /// <summary>
    /// Slots may hold null for empty party positions. ParseParty keeps them, so a unit's index
    /// matches its party position.
    /// </summary>
    public List<BattleUnitDefinition> party = new List<BattleUnitDefinition>();
    public BattleUnitDefinition friendLeader;
    public int partyPresetMax;
    public enum PartyModeEnum { PVP = 1 }
    /// <summary>
    /// Read through partyPreset, which pads this list. Code that reads the field directly can see
    /// fewer than six entries.
    /// </summary>
    public List<PartyPreset> _partyPreset = new List<PartyPreset>();
    public List<PartyPreset> namedPreset = new List<PartyPreset>();
    /// <summary>PVP/MMR 웨이브별 프리셋</summary>
    public List<BattleUnitDefinition>[] partyPvPWaves = new List<BattleUnitDefinition>[3];
    /// <summary>
    /// Reading this property can grow the list. Any entries below six are filled with
    /// PartyPreset.NewIndexPreset(i); four stored presets gain indices 4 and 5. The setter stores
    /// the given list unpadded, and the next get pads it.
    /// </summary>
    public List<PartyPreset> partyPreset
    {
        get
        {
            if (_partyPreset.Count < 6)
            {
                for (int i = _partyPreset.Count; i < 6; i++){ _partyPreset.Add(PartyPreset.NewIndexPreset(i));}	
            }
            return _partyPreset;
        }
        set
        {
            _partyPreset = value;
        }
    }

    public List<OwnedWeaponDefinition> ownWeapons = new List<OwnedWeaponDefinition>();
    public List<OwnedRingDefinition> ownRings = new List<OwnedRingDefinition>();
    public List<OwnedBreadDefinition> ownBreads = new List<OwnedBreadDefinition>();
    public List<OwnedCostumeDefinition> ownCostumes = new List<OwnedCostumeDefinition>();
    public List<QuestEventData> quest = new List<QuestEventData>();
    public Dictionary<string, PlayerDungeonData> dungeonDatas = new Dictionary<string, PlayerDungeonData>();
    /// <summary>PVP/MMR 웨이브별 프리셋Manager</summary>
    public PvPWavesPresetManager _PvPWavesPresetManager;

    /// <summary>
    /// A linear scan comparing each FriendData.ID with the argument. It returns false for an empty
    /// list.
    /// </summary>
    public bool isExistFriendList(string nickName)
    {
        for (int idx = 0; idx < friendList.Count; idx++)
        {
            if(friendList[idx].ID == nickName)
                return true;
        }
        return false;
    }

    // 개수만 계산해 줌.
    public int NotNPCFriendCount
    {
        get
        {
            int nonNPCcount = 0;
            foreach (FriendData f in friendList)
            {
                if(f.IsNPC == false)
                    nonNPCcount++;
            }
            return nonNPCcount;
        }
    }


    /// <summary>
    /// A public delegate field rather than an event, so outside code can also assign or invoke it.
    /// ParseRecommendFriendIngameList invokes it.
    /// </summary>
    public VoidDelegate OnRecommendIngamefriendListChanged;

    // 3. Function
    protected PlayerInfo()
    {
        LocalDatabase.Shared.OnUpdatedDefinition += HandleUpdatedDefinition;
    }

    protected static PlayerInfo _shared = null;
    /// <summary>
    /// Created on first access. ParseRemote assigns Parse's result back to _shared, and that result
    /// is this same instance.
    /// </summary>
    public static PlayerInfo Shared
    {
        get
        {
            if (_shared == null){ _shared = new PlayerInfo();} 
            return _shared;
        }
    }
    protected static PlayerInfo _prevAccount = null;
    public static PlayerInfo PrevAccount
    {
        get
        {
            if (_prevAccount == null){ _prevAccount = new PlayerInfo();} 
            return _prevAccount;
        }
    }
    
    /// <summary>
    /// Detaches every handler from OnChangedInfo, the two index events and OnChangedVIPInfo on
    /// Shared, and empties party and ownUnits. The LocalDatabase subscription and the other events
    /// are left in place.
    /// </summary>
    public static void ClearDefinition()
    {
        Shared.OnChangedInfo = null;
        Shared.OnChangedOwnUnitIndexes = null;
        Shared.OnChangedPartyIndexes = null;
        Shared.OnChangedVIPInfo = null;
        Shared.party.Clear();
        Shared.ownUnits.Clear();
    }

	
	/// <summary>
	/// Fills PrevAccount instead of Shared. With is_prev true, the dungeon and subscenario keys are
	/// skipped.
	/// </summary>
	public static void ParseRemote_PrevAccount(Hashtable h)
    {
        _prevAccount = Parse(h, true);
    }
    public static void ParseRemote(Hashtable h)
    {
        _shared = Parse(h);
    }
    
    /// <summary>
    /// Updates the chosen existing instance in place and returns it. Keys are handled in array
    /// order and unknown keys are ignored. Numbers are expected as boxed floats and cast to int or
    /// long, so they carry float precision, and any other boxed type makes the cast throw and stops
    /// the rest of the parse.
    /// </summary>
    public static PlayerInfo Parse(Hashtable h, bool is_prev = false)
    {
        // 계정 객체 참조
        PlayerInfo temp_player_info = is_prev ? PrevAccount : Shared;
        
        // 하이스코어 갱신시 로그 출력을 위함
        bool isHighscore = false;
        
        string[] keys = h.GetKeyArray();
        for (int i = 0, cnt = keys.Length; i < cnt; i++)
        {
            switch (keys[i])
            {
                case "name":
                    // 닉네임
                    temp_player_info.NickName = (string)h[keys[i]];
                    break;
                case "level":
                    // 레벨
                    temp_player_info.Level = (int)((float)h[keys[i]]);
                    break;
                case "exp_percent":
                    // 경험치(100배로 받아옴)
                    temp_player_info.ExpPercent = ((float)h[keys[i]])/100;
                    break;
                case "cur_exp":
                    temp_player_info.currentExp = (int)((float)h[keys[i]]);
                    break;
                case "max_exp":
                    temp_player_info.maxExp = (int)((float)h[keys[i]]);
                    break;
                case "heromaxcount":
                    temp_player_info.HeroMaxCount = (int)((float)h[keys[i]]);
                    break;
                case "weaponmaxcount":
                    temp_player_info.WeaponMaxCount = (int)((float)h[keys[i]]);
                    break;
                case "breadmaxcount":
                    temp_player_info.Breadmaxcount = (int)((float)h[keys[i]]);
                    break;
                case "addstatitemmaxcount":
                    temp_player_info.AddStatItemMaxCount = (int)((float)h[keys[i]]);
                    break;
                case "costumemaxcount":
                    temp_player_info.CostumeMaxCount = (int)((float)h[keys[i]]);
                    break;
                case "ringmaxcount":
                    temp_player_info.RingMaxCount = (int)((float)h[keys[i]]);
                    break;
                case "highscore":
                    // Highscore, hearts, heart_max and remain_time write fields directly and skip
                    // their setters. The OnChangedInfo sent after each key still reaches
                    // listeners.
                    temp_player_info.highscore = (long)((float)h[keys[i]]);
                    break;
                case "hearts":
                    temp_player_info.heartsCount = (int)((float)h[keys[i]]);
                    break;
                case "heart_max":
                    temp_player_info.heartsMax = (int)((float)h[keys[i]]);
                    break;
                case "remain_time":
                    temp_player_info.remainTimeSec = (float)h[keys[i]];
                    break;
                case "golds":
                    temp_player_info.Golds = (long)((float)h[keys[i]]);
                    break;
                case "jewels":
                    temp_player_info.Jewels = (long)((float)h[keys[i]]);
                    break;
                case "honor":
                    temp_player_info.Honor = (long)((float)h[keys[i]]);
                    break;
                case "party":
                    temp_player_info.ParseParty(h[keys[i]]);
                    break;
                case "mascotchar_info":
                    temp_player_info.MascotUnit = BattleUnitDefinition.ParseRemote(h[keys[i]] as Hashtable);
                    break;
                case "mascotchar_costumekey":
                    temp_player_info.MascotCostumeKey = (h[keys[i]] as string);
                    break;
                case "is_highscore":
                    // Only feeds the debug log after the loop. It changes no stored value.
                    isHighscore = (bool)h[keys[i]];
                    break;
                case "playable_chapter":
                    // Goes through the playableChapterNumber setter, so the CBT override can
                    // replace the received value.
                    temp_player_info.playableChapterNumber = (int)((float)h[keys[i]]);
                    break;
                case "playable_stage":
                    temp_player_info.playableStageNumber = (int)((float)h[keys[i]]);
                    break;
                case "hardmodable_chapter":
                    temp_player_info.hardChapterNumber = (int)((float)h[keys[i]]);
                    break;
                case "hardmodable_stage":
                    temp_player_info.hardStageNumber = (int)((float)h[keys[i]]);
                    break;
                case "sisterid":
                    temp_player_info.SelectedSister = (string)h[keys[i]];
                    break;
                case "leaderchar":
                    temp_player_info.LeaderUnitID = (string)h[keys[i]];
                    break;
                case "mascotchar":
                    temp_player_info.MascotUnitID = (string)h[keys[i]];
                    break;
                case "dungeonkeys":
                    temp_player_info.DungeonKeys = (int)((float)h[keys[i]]);
                    break;
				case "map_piece" :
					temp_player_info.SecretMapCount = (int)((float)h[keys[i]]);
					break;
                case "dungeonkey_remain_time":
                    temp_player_info.DungeonKeyRemainTime = (float)h[keys[i]];
                    break;
                case "playable_dungeon":
                    // 방치던전이 프리로드 되기전에 열리더라도 문제 없게 하기 위해 if문에 막음. 내부 변수를 체크하는 SimpleStageInfo.Shared... 프로퍼티를 Invoke하다가 NPE가 남.
                    if (is_prev == false)
                    {
                        PlayerDungeonData.Parse(h[keys[i]]);
                    }
                    break;
                case "playable_subscenario":
                    if (is_prev == false)
                    {
                        PlayableSubscenario.Parse(h[keys[i]]);
                    }
                    break;
                // The list is rebuilt from scratch. A missing or non-array payload leaves it
                // empty. Null entries and entries without an id add a null slot, so quest[j] stays
                // aligned with payload position j, and the indexed writes below depend on exactly
                // one Add per j.
                case "quest":

                    temp_player_info.quest.Clear();

                    ArrayList qArr = h[keys[i]] as ArrayList;

                    if(qArr == null)
                        break;

                    for(int j = 0; j < qArr.Count; j++)
                    {
                        if(qArr[j] == null)
                        {
                            temp_player_info.quest.Add(null);
                        }
                        else
                        {
                            Hashtable info = qArr[j] as Hashtable;

                            if(string.IsNullOrEmpty(info["id"] as string))
                            {
                                temp_player_info.quest.Add(null);
                            }
                            else
                            {
                                // The two writes below assume GetDefinition found a quest for this
                                // id, and they need "remain_time" as a boxed float and "is_accept"
                                // as a boxed bool.
                                temp_player_info.quest.Add(LocalDatabase.Shared.GetDefinition<QuestEventData>(info["id"] as string));

                                temp_player_info.quest[j].remainTime = (float)info["remain_time"];
                                temp_player_info.quest[j].isAccepted = (bool)info["is_accept"];
                            }
                        }
                    }
                    break;
                case "preset":
                    temp_player_info.PresetIndex = (int)((float)h[keys[i]]);
                    break;
                case "gypsi_activate":
                    temp_player_info.GipsyLaying = (bool)h[keys[i]];
                    break;
                case "gypsi_time":
                    temp_player_info.GipsyRemainTime = (float)h[keys[i]];
                    break;
                case "new_mail":
                    temp_player_info.HasNewMail = (bool)h[keys[i]];
                    break;
                case "new_request":
                    temp_player_info.HasNewRequest = (bool)h[keys[i]];
                    break;

                case "ticket_remain_time":
                    temp_player_info.PvPTicketRemainTimeSec = (float)h[keys[i]];
                    break;


                case "tickets":
                    // Written to the field, not PvPTicketCount, so loading tickets sends no
                    // analytics and no per-setter event.
                    temp_player_info.pvpTicketCount = (int)((float)h[keys[i]]);

					// A full or overfull ticket count cancels the pending PVP_FULL notification.
					if(temp_player_info.pvpTicketCount >= GlobalSettingData.Shared.TicketMax )
                    {
                        LocalNotificationManager.Cancel(LocalNotificationManager.EPUSH_TYPE.PVP_FULL);
                    }
                    break;


                case "dungeon_key_purchase":
                    temp_player_info.DungeonKeyPurchase = (int)((float)h[keys[i]]);
                    break;

                case "country":
                    temp_player_info.Country = (h[keys[i]] as string);
                    break;

                case "iron":
                    temp_player_info.Iron = (long)((float)h[keys[i]]);
                    break;

                case "sword_powder":
                    temp_player_info.Powder = (long)((float)h[keys[i]]);
                    break;

                case "sword_piece":
                    temp_player_info.Piece = (long)((float)h[keys[i]]);
                    break;

                case "sword_crystal":
                    temp_player_info.Crystal = (long)((float)h[keys[i]]);
                    break;

                case "weapon_reset_coupon":
                    temp_player_info.Hammer = (long)((float)h[keys[i]]);
                    break;

                case "point":
                    temp_player_info.Point = (long)((float)h[keys[i]]);
                    break;

                // ParseExact with this exact pattern and the invariant culture. A value in any other
                // shape throws and stops the rest of the parse.
                case "created_datetime":
                    string createdDate = h[keys[i]] as string;
                    temp_player_info.CreatedDateTime = DateTime.ParseExact(createdDate, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case "last_active_datetime":
                    string lastDate = h[keys[i]] as string;
                    temp_player_info.LastGameDateTime = DateTime.ParseExact(lastDate, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    break;
					
                case "playable_season":
                    // Assigned through the property, so the first season value also sets the
                    // selected season while it is NOTDEFINED.
                    temp_player_info.playableEpisodeSeasonNumber = (int)((float)h[keys[i]]);
                    break;

                case "exp_buff_datetime":
                    string expDate = h[keys[i]] as string;
                    // This key and "point_buff_datetime" pass a null provider, so the current
                    // culture's formatting rules apply instead of the invariant culture used for
                    // the other date keys.
                    temp_player_info.ExpBuffDateTime = DateTime.ParseExact(expDate, "yyyy-MM-dd HH:mm:ss", null);                    
                    break;

                case "point_buff_datetime":
                    string pointDate = h[keys[i]] as string;
                    temp_player_info.PointBuffDateTime = DateTime.ParseExact(pointDate, "yyyy-MM-dd HH:mm:ss", null);
                    break;

                case "event_items":
                    temp_player_info.EventItems =  (long)((float)h[keys[i]]);
                    break;

                case "smash_reward_count":
                    temp_player_info.TWRewardCount = (int)((float)h[keys[i]]);
                    break;

                case "macro_penalty_datetime":
                    string mpd = h[keys[i]] as string;
                    temp_player_info.MacroPenaltyDatetime = DateTime.ParseExact(mpd, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case "vip_level":
                    temp_player_info.VIPLevel = (int)((float)h[keys[i]]);
                    break;
                case "vip_exp":
                    // Cast to int before storing into a float, so a fractional value such as 12.7
                    // is stored as 12.
                    temp_player_info.VIPExpCurrent = (int)((float)h[keys[i]]);
                    break;
                case "vip_dungeon_key_count":
                    temp_player_info.vipDungeonDiscount = (int)((float)h[keys[i]]);
                    break;
                case "vip_pvp_count":
                    temp_player_info.vipPVPCount = (int)((float)h[keys[i]]);
                    break;
                case "vip_reward":
                    // The list is cleared first. Each element must be a boxed float and is stored
                    // as an int.
                    temp_player_info.vipRecievedRewardList.Clear();

                    ArrayList vipArrayRewardTypeList = h[keys[i]] as ArrayList;

                    foreach (var vipRewardType in vipArrayRewardTypeList)
                    {
                        temp_player_info.vipRecievedRewardList.Add((int)((float)vipRewardType));
                    }
                    break;

            }
            // OnChangedInfo 이벤트 보내기
            if (temp_player_info.OnChangedInfo != null)
                temp_player_info.OnChangedInfo();
        }
        
        // 하이스코어 갱신 로그
        if (isHighscore)
        {
            Debug.Log("USER HIGHSCORE UPDATED:" + temp_player_info.Highscore);
        }
        
        // 꽉찬하트시 노티픽 캔슬
        if (temp_player_info.heartsCount == temp_player_info.heartsMax)
        {
            LocalNotificationManager.Cancel(LocalNotificationManager.EPUSH_TYPE.MEAT_FULL);
        }
        return temp_player_info;
    }

    
    // 방치형던전 버프
    public static void ParseBuff(Hashtable h)
    {
        string[] keys = h.GetKeyArray();
        
        for(int i = 0, cnt = keys.Length; i < cnt; i++)
        {
            switch(keys[i])
            {
                case "key":
                    Shared.BuffKey = (string)h[keys[i]];
                    break;

                case "count":
                    Shared.BuffCount = (int)((float)h[keys[i]]);
                    break;
            }
        }
    }


    protected void ClearOwnUnits()
    {
        ownUnits.Clear();
    }
    
    // 보유 유닛 정보 변환
    public static void ParseOwnUnits(object o)
    {
        if(o == null)
            return;
            
        Shared.ClearOwnUnits();
        
        BattleUnitDefinition[] unitinst_data_list_by_argument = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<BattleUnitDefinition>(o);

        Shared.ownUnits = new List<BattleUnitDefinition>(unitinst_data_list_by_argument);
    }
    
    /// <summary>
    /// Merges by key: a unit whose key is already owned replaces that slot, and an unknown key is
    /// appended. Units absent from the payload are never removed. The weapon, ring, bread and
    /// costume variants below follow this shape.
    /// </summary>
    public static void ParseUpdateOwnUnits(object o)
    {
        if(o == null)
            return;
            
        BattleUnitDefinition[] arry = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<BattleUnitDefinition>(o);
        
        for(int i = 0, cnt = arry.Length; i < cnt; i++)
        {
            bool hasSameKey = false;
            for(int j = 0; j < Shared.ownUnits.Count; j++)
            {
                if(Shared.ownUnits[j].key == arry[i].key)
                {
                    Shared.ownUnits[j] = arry[i];
                    hasSameKey = true;
                    break;
                }
            }
            
            if(!hasSameKey)
            {
                Shared.ownUnits.Add(arry[i]);
            }
        }
    }
    
    
    protected void ClearParty()
    {
        party.Clear();
    }

    // 하테블 리스트일때는 유닛이 없는 칸은 null.
    public void ParseParty(object o)
    {
        List<Hashtable> h = new List<Hashtable>();
        
        if(o is ArrayList)
        {
            h.AddRange(KyUtil.ArrayList2Array<Hashtable>(o as ArrayList));
        }
        else if(o is Hashtable)
        {
            h.Add(o as Hashtable);
        }				
        else
        {
            throw new Exception("no json");
        }
            
        party.Clear();

        foreach(Hashtable p in h)
        {
            if(p == null)
            {
                party.Add(null);
                continue;
            }

            BattleUnitDefinition battle_unit_definition = BattleUnitDefinition.ParseRemote(p);

            party.Add(battle_unit_definition);
        }
        
        if(OnChangedPartyIndexes != null)
            OnChangedPartyIndexes(new int[]{0,1,2});
    }
    
    protected void ClearOwnWeapons() {ownWeapons.Clear();}
    
    // 보유 무기 정보 변환
    public static void ParseOwnWeapons(object o)
    {
        if(o == null)
            return;
        
        // A full replace like ParseOwnUnits: the old list is cleared and then swapped for a new
        // one.
        Shared.ownWeapons.Clear();
        OwnedWeaponDefinition[] ownedWeaponDefinitionArray = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<OwnedWeaponDefinition>(o);
        Shared.ownWeapons = new List<OwnedWeaponDefinition>(ownedWeaponDefinitionArray);
    }
    
    public static void ParseUpdateOwnWeapons(object o)
    {
        if(o == null)
            return;
            
        OwnedWeaponDefinition[] arry = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<OwnedWeaponDefinition>(o);
        
        for(int i = 0, cnt = arry.Length; i < cnt; i++)
        {
            bool hasSameKey = false;
            for(int j = 0; j < Shared.ownWeapons.Count; j++)
            {
                if(Shared.ownWeapons[j].keyname == arry[i].keyname)
                {
                    Shared.ownWeapons[j] = arry[i];
                    hasSameKey = true;
                    break;
                }
            }
            
            if(!hasSameKey)
            {
                Shared.ownWeapons.Add(arry[i]);
            }
        }
    }
    
    protected void ClearOwnRings(){ownRings.Clear();}
    
    // 보유 링 정보 변환
    public static void ParseOwnRings(object o) // in lobby phase
    {
        if(o == null)
            return;
            
        Shared.ownRings.Clear();
        OwnedRingDefinition[] arry = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<OwnedRingDefinition>(o);
        Shared.ownRings = new List<OwnedRingDefinition>(arry);
    }
    
    public static void ParseUpdateOwnRings(object o)
    {
        if(o == null)
            return;
            
        OwnedRingDefinition[] arry = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<OwnedRingDefinition>(o);
        
        for(int i = 0, cnt = arry.Length; i < cnt; i++)
        {
            bool hasSameKey = false;
            for(int j = 0; j < Shared.ownRings.Count; j++)
            {
                if(Shared.ownRings[j].keyname == arry[i].keyname)
                {
                    Shared.ownRings[j] = arry[i];
                    hasSameKey = true;
                    break;
                }
            }
            
            if(!hasSameKey)
            {
                Shared.ownRings.Add(arry[i]);
            }
        }
    }

    protected void ClearOwnBreads(){ownBreads.Clear();}
    
    // 보유 빵 정보 변환
    public static void ParseOwnBreads(object o)
    {
        if(o == null)
            return;
        
        // Analytics here ignore the scene check the setters use and run on every non-null call. A
        // drop from 10 breads to 7 sends use_bread 3. A rise, or no change, sends get_bread with
        // the new count, for example 9.
        int prevOwnbread = Shared.ownBreads.Count;
            
        Shared.ownBreads.Clear();
        OwnedBreadDefinition[] arry = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<OwnedBreadDefinition>(o);
        Shared.ownBreads = new List<OwnedBreadDefinition>(arry);   
        
        if (prevOwnbread > Shared.ownBreads.Count)
            EventAnalysisManager.Inst.checkCgpReward("use_bread", prevOwnbread - Shared.ownBreads.Count);
        else
            EventAnalysisManager.Inst.checkCgpReward("get_bread", Shared.ownBreads.Count);
    }
    
    public static void ParseUpdateOwnBreads(object o)
    {
        if(o == null)
            return;
            
        OwnedBreadDefinition[] arry = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<OwnedBreadDefinition>(o);
        
        for(int i = 0, cnt = arry.Length; i < cnt; i++)
        {
            bool hasSameKey = false;
            for(int j = 0; j < Shared.ownBreads.Count; j++)
            {
                if(Shared.ownBreads[j].keyname == arry[i].keyname)
                {
                    Shared.ownBreads[j] = arry[i];
                    hasSameKey = true;
                    break;
                }
            }
            
            if(!hasSameKey)
            {
                Shared.ownBreads.Add(arry[i]);
            }
        }
    }

    protected void ClearOwnCostumes() {ownCostumes.Clear();}
    
    // 보유 코스튬 정보 변환
    public static void ParseOwnCostumes(object o)
    {
        if(o == null)
            return;
        
        Shared.ownCostumes.Clear();
        OwnedCostumeDefinition[] arry = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<OwnedCostumeDefinition>(o);
        Shared.ownCostumes = new List<OwnedCostumeDefinition>(arry);
    }
    
    public static void ParseUpdateOwnCostumes(object o)
    {
        if(o == null)
            return;
            
        OwnedCostumeDefinition[] arry = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<OwnedCostumeDefinition>(o);
        
        for(int i = 0, cnt = arry.Length; i < cnt; i++)
        {
            bool hasSameKey = false;
            for(int j = 0; j < Shared.ownCostumes.Count; j++)
            {
                // Costumes are matched by ID, while weapons, rings and breads are matched by
                // keyname.
                if(Shared.ownCostumes[j].ID == arry[i].ID)
                {
                    Shared.ownCostumes[j] = arry[i];
                    hasSameKey = true;
                    break;
                }
            }
            
            if(!hasSameKey)
            {
                Shared.ownCostumes.Add(arry[i]);
            }
        }
    }

    /// <summary>
    /// Null party slots are skipped. It returns false when no slot holds this unit key.
    /// </summary>
    public bool CheckPartyMember(string unit_key)
    {
        
        for (int i = 0; i < party.Count; i++)
        {
            if (party[i] != null && party[i].key == unit_key)
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Goes through the partyPreset getter, so calling this can pad the preset list to six entries
    /// before the scan.
    /// </summary>
    public bool CheckPresetMember(string unit_key)
    {
        for(int i=0; i<partyPreset.Count; i++)
        {
            if(partyPreset[i]!=null)
            {
                for(int j=0; j<partyPreset[i].PartyIDList.Count; j++)
                {
                    if(partyPreset[i].PartyIDList[j]==unit_key)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Keeps null slots as null ids, so positions line up with party indices.
    /// </summary>
    public List<string> GetPartyIDList()
    {
        List<string> result = new List<string>();

        foreach(BattleUnitDefinition d in party)
        {
            if(d == null)
                result.Add(null);
            else
                result.Add(d.key);
        }

        return result;
    }

    /// <summary>
    /// Returns the first non-null party member whose key equals _mascotUnitID, or null when no
    /// member matches.
    /// </summary>
    public BattleUnitDefinition GetLeader()
    {
        foreach(BattleUnitDefinition d in party)
        {
            if(d == null)
                continue;

            if(d.key == _mascotUnitID)
                return d;
        }

        return null;
    }

    /// <summary>
    /// Upgradable when the grade is below GradeLimit, the unit is at max level and at max training
    /// step. This overload skips the tutorial check and uses the definition from LocalDatabase.
    /// </summary>
    public bool CheckUpgradable(string unit_key)
    {
        BattleUnitDefinition d = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(unit_key);

        if(d.character.grade < GlobalSettingData.Shared.GradeLimit
           && d.PlayerUnitExData.level == d.PlayerUnitExData.maxLevel
           && d.trainingStep == d.maxTrainingStep)
            return true;

        return false;
    }

    public bool CheckUpgradable(BattleUnitDefinition d)
    {
        // Until the TUTO_GRADEUP_1 cutscene is recorded or current, every unit reports as not
        // upgradable.
        if(!PlayerCutsceneData.ContainsOrCurrent(CutsceneData.ETUTO_IDS.TUTO_GRADEUP_1.ToString()))
            return false;

        if(d.character.grade < GlobalSettingData.Shared.GradeLimit
           && d.PlayerUnitExData.level == d.PlayerUnitExData.maxLevel
           && d.trainingStep == d.maxTrainingStep)
            return true;

        return false;
    }
    
    public static void ParsePreset(object o)
    {
        if(o == null)
            return;
            
        // Reads through the getter, which can pad the list first. The list is then cleared and
        // replaced by the parsed presets.
        Shared.partyPreset.Clear();
        Shared.partyPreset = PartyPreset.ParseRemoteFromArray(o as ArrayList,true);
    }

    public static void ParsePresetPvPWaves(object o)
    {
        // 현재 로그인 씬에서 0을 읽는 문제가 발생합니다.
        if(o == null)
            return;

        // Replaces the whole manager. A payload that is not a Hashtable reaches ParseRemote as
        // null.
        Shared._PvPWavesPresetManager = PvPWavesPresetManager.ParseRemote(o as Hashtable);
    }
    
    public static void ParseNamedPreset(object o)
    {
        if(o == null)
            return;
            
        Shared.namedPreset.Clear();
        // Same replace flow as ParsePreset, but passes false to ParseRemoteFromArray and does not
        // pad to six.
        Shared.namedPreset = PartyPreset.ParseRemoteFromArray(o as ArrayList, false);
    }

    public static void ParseUnit(object o)
    {
        
        // Updates LocalDatabase only. The returned array is discarded and this instance's lists
        // are not touched here.
        LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<BattleUnitDefinition>(o);
    }

    /// <summary>
    /// Raised by the VIPLevel and VIPExpCurrent setters, and cleared by ClearDefinition.
    /// </summary>
    public event VoidDelegate OnChangedVIPInfo;

    #region USER INFO - FUNC=FRIEND LIST
    /// <summary>소셜</summary>
    // 0. Variable
    public List<FriendData> friendList = new List<FriendData>(); // 나와 지인관계가 성립된 사용자. 삭제할 때는 친구 요청 목록에서 꼭 지워줘야 함.
    public List<FriendData> requestDataList = new List<FriendData>(); // 친구 요청 목록
    public List<FriendData> requestFromMeDataList = new List<FriendData>(); // 나의 보낸 요청 목록
    
    public List<FriendData> recommendIngamefriendList = new List<FriendData>(); // 추천 양현금 해준 자 리스트.
    
    public List<FriendData_fb> friendList_fb = new List<FriendData_fb>();
    
    public List<FriendData> recommendList = new List<FriendData>();
    
    // 3. Function

	/// <summary>내 친구 업데이트 데이터셋을 패치</summary>
    public static void ParseFriendList(object o)
    {
        if(o == null)
            return;
        
        Shared.friendList.Clear();
        // The old list is cleared and then replaced, and OnChangedFriendList is raised afterward.
        // The Facebook, recommend and request parsers below replace their lists the same way
        // without raising it.
        Shared.friendList = FriendData.ParseRemote(o as ArrayList);
        
	  	if(Shared.OnChangedFriendList != null) Shared.OnChangedFriendList();
    }

    // FB 친구목록 
    public static void ParseFriendList_fb(object o)
    {
        if(o == null)
            return;

        Shared.friendList_fb.Clear();
        Shared.friendList_fb = FriendData_fb.ParseRemote(o as ArrayList);
    }
    
    //추천 친구 리스트 패치
    public static void ParseRecommendFriendList(object o)
    {
        if(o == null)
            return;
            
        Shared.recommendList.Clear();
        Shared.recommendList = FriendData.ParseRemote(o as ArrayList);
    }

	/// <summary>추천 양현금/양하우스 리스트를 패치</summary>
    public static void ParseRecommendFriendIngameList(object o)
    {
        if(o == null)
            return;

        Shared.recommendIngamefriendList.Clear();
        Shared.recommendIngamefriendList = FriendData.ParseRemote(o as ArrayList);
        
        // Invokes the public delegate field after the list has been replaced.
        if(Shared.OnRecommendIngamefriendListChanged != null)
            Shared.OnRecommendIngamefriendListChanged();
    }
    
    public static void ParsePlayerCountryGroups(object o)
    {
        if(o == null)
            return;

        Shared._countryGroupList.Clear();
        
        ArrayList arr = o as ArrayList;

        // Names must match enum members exactly, case included. Unmatched names still add UNKNOWN,
        // so the list length equals the input count; ["GMT9", "XYZ"] gives [GMT9, UNKNOWN].
        for(int i = 0; i < arr.Count; i++)
        {
            CountryGroupType groupType = CountryGroupType.UNKNOWN;
            string stringDockcode = arr[i] as string;
            
            if(System.Enum.IsDefined(typeof(CountryGroupType), stringDockcode))
            {
                groupType = (CountryGroupType)(int)System.Enum.Parse(typeof(CountryGroupType), stringDockcode);    
            }
            
            Shared._countryGroupList.Add(groupType);
        }
    }
    
    public static void ParseRewardedItem(object o)
    {
        if(o == null)
            return;
        
        Shared._rewardedItemList.Clear();
        
        ArrayList arr = o as ArrayList;
        
        for(int i = 0; i < arr.Count; i++)
        {
            // Elements that are not strings are added as null entries, keeping the list as long as
            // the payload.
            string _itemKeyname = arr[i] as string;
            
            Shared._rewardedItemList.Add(_itemKeyname);
        }
    }

    
	/// <summary>내가 받은 요청 리스트를 패치</summary>
    public static void ParseRequestFriendList(object o)
    {
        if(o == null)
            return;
        
        Shared.requestDataList.Clear();
        Shared.requestDataList = FriendData.ParseRemote(o as ArrayList);
    }

	/// <summary>내가 보낸 요청 리스트를 패치</summary>
    public static void ParseFromMeRequestFriendList(object o)
    {
        if(o == null)
            return;
            
        Shared.requestFromMeDataList.Clear();
        Shared.requestFromMeDataList = FriendData.ParseRemote(o as ArrayList);
    }
    #endregion USER INFO - FUNC=FRIEND LIST


    #region SELECT BATTLE UNIT
    /// <summary>랜덤버프 선택창</summary>
    public static BattleUnitDefinition ParseUnitGetDefinition(object o) // for RandomBuff_SelectLeader.cs
    {
        // Returns only the first updated definition. An empty result array throws.
        var t = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<BattleUnitDefinition>(o);
        return t[0];
    }
    #endregion SELECT BATTLE UNIT

    #endregion SELECT SCENE FUNC = PARTY PREPARE, BATTLE READY SCENE, SKILL, RING, WEAPON, AIDBREAD, COSTUME

    #region EVENT FUNC = Update battle unit Definition
    /// <summary>
    /// Swaps each non-null slot for LocalDatabase's current definition with the same key. Unlike
    /// UpdateUnit, it raises no events.
    /// </summary>
    public void RefreshParty()
    {
        for (int i = 0; i < party.Count; i++)
        {
            var temp_party_unit = party[i];

            if (temp_party_unit != null)
            {
                BattleUnitDefinition unitInfo = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(temp_party_unit.GetDefinitionKeyName());
                party[i] = unitInfo;
            }
        }
    }
    
    /// <summary>
    /// Compares references, not contents. A party slot whose lookup returns null becomes null and
    /// is still reported as changed. An owned-unit slot is reported only when the new definition is
    /// non-null. Each event fires once, with the changed indices.
    /// </summary>
    public void UpdateUnit()
    {
        List<int> partyUpdated = new List<int>(); 
        List<int> ownUnitUpdated = new List<int>();
        
        for(int i = 0, cnt = party.Count; i < cnt; i++)
        {
            var prev = party[i];
            
            if(prev != null)
            {
                var udefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(prev.GetDefinitionKeyName());
                
                party[i] = udefinition;
            
                if(prev != udefinition)
                    partyUpdated.Add(i);
            }
            
        }
        
        for(int i = 0, cnt = ownUnits.Count; i < cnt; i++)
        {
            var prev = ownUnits[i];
            
            if(prev != null)
            {
                var udefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(prev.GetDefinitionKeyName());
            
                ownUnits[i] = udefinition;
                if(prev != udefinition && udefinition != null)
                    ownUnitUpdated.Add(i);
            }
        }
            
            
        
        if(partyUpdated.Count > 0 && OnChangedPartyIndexes != null)
            OnChangedPartyIndexes(partyUpdated.ToArray());
            
        if(ownUnitUpdated.Count > 0 && OnChangedOwnUnitIndexes != null)
            OnChangedOwnUnitIndexes(ownUnitUpdated.ToArray());

    }

    /// <summary>
    /// Sends the same fixed {0,1,2} indices that ParseParty sends, for listeners that need a full
    /// party redraw.
    /// </summary>
    public void RunOnChangedPartyIndexes()
    {
        if(OnChangedPartyIndexes != null)
            OnChangedPartyIndexes(new int[]{0,1,2});
    }
    #endregion EVENT FUNC = Update battle unit Definition
    
    /// <summary>
    /// Any BattleUnitDefinition update triggers a full UpdateUnit sweep over both lists, whatever
    /// keyname changed. Other definition types are ignored.
    /// </summary>
    void HandleUpdatedDefinition (Type definition_type, string keyname, object definition)
    {
        
        var udefinition = definition as BattleUnitDefinition;
        
        if(udefinition != null)
            UpdateUnit();
    }
    
    public void Dispose()
    {
        // Unsubscribes before clearing so no further definition update reaches this instance.
        // OnChangedPartyIndexes is cleared, while OnChangedInfo and the other events keep their
        // handlers.
        LocalDatabase.Shared.OnUpdatedDefinition -= HandleUpdatedDefinition;
        ClearOwnUnits();
        ClearParty();
        OnChangedPartyIndexes = null;
    }

}

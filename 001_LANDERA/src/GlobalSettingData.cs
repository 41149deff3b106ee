/*
 * Holds the game's tuning values and feature switches in one shared instance, with defaults set in
 * field initializers. ParseRemote copies values from a Hashtable of named entries onto that
 * instance, and ParseReinforce builds the per-class reinforce lists. Numbers are expected boxed as
 * float, and most flags arrive as text. Several collections only ever grow, so values from earlier
 * parses stay. The BGM, SFX, voice and two broadcast-limit setters raise OnChangedSoundSetting
 * when their value actually changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Callers read every setting through Shared. Properties that are getter-only, or have a private or
/// protected setter, are filled only from inside the class, mostly by ParseRemote writing their
/// backing fields directly.
/// </summary>
public class GlobalSettingData
{
	/// <summary>
	/// ParseRemote uppercases the incoming season text before matching, so these upper-case names
	/// are what it compares against. SPRING is 0, so it is the season until a valid "season" key is
	/// parsed.
	/// </summary>
	public enum ESEASON
	{
		SPRING,
		SUMMER,
		FALL,
		WINTER,
	}

	/// <summary>
	/// ParseReinforce parses "target" strings into these names with a case-sensitive Enum.Parse, so
	/// the text must match exactly; "hp" would throw ArgumentException.
	/// </summary>
	public enum ReinforceTarget
	{
		AtkDmg, HP, AtkSpd
	}

	/// <summary>
	/// One effect in a class's reinforce list: the stat it touches and the amount. A source table
	/// that lacks "target" or "value" leaves the struct defaults, AtkDmg and 0.
	/// </summary>
	public struct Reinforces
	{
		public ReinforceTarget target;
		public float effectValue;
	}

	/// <summary>
	/// Protected, so outside code cannot create instances and must use Shared. A subclass can still
	/// construct one, but that instance is not the one Shared returns.
	/// </summary>
	protected GlobalSettingData()
	{
	}

	protected static GlobalSettingData _shared = null;

	/// <summary>
	/// Lazily created on first read and then kept. Nothing resets it, so a value parsed once
	/// remains until a later ParseRemote call overwrites it.
	/// </summary>
	public static GlobalSettingData Shared
	{
		get
		{
			if( _shared == null ) _shared = new GlobalSettingData();
			return _shared;
		}
	}

	/// <summary>
	/// Fixed preset indices, one per game mode, numbered 0 through 5.
	/// </summary>
	public const int kStagePresetNumber   = 0;
	public const int kPvPPresetNumber     = 1;
	public const int kDungeonPresetNumber = 2;
	public const int kRaidPresetNumber    = 3;
	public const int kSoulPresetNumber    = 4;
	public const int kSecretPresetNumber  = 5;

	// 유저 추천 최대 수.
	int maxUserRecommend;
	public int MaxUserRecommend
	{
		get { return maxUserRecommend;}
		set { maxUserRecommend = value;}
	}

	// 최대 유저 레벨.
	int maxLevel = 30;
	/// <summary>
	/// Stays at 30 until a "maxuserlevel" entry is parsed.
	/// </summary>
	public int MaxLevel
	{
		get { return maxLevel;}
		set { maxLevel = value;}
	}
	
	// 하트 재생 시간.
	float heartRemainTime = 600f;
	/// <summary>
	/// Holds the incoming float unchanged; ParseRemote does not truncate this one as it does most
	/// numeric keys.
	/// </summary>
	public float HeartRemainTime {
		get { return heartRemainTime;}
		set { heartRemainTime = value;}
	}
	
	// 영웅의 초기 최대 레벨.
	int unitInitialMaxLevel;
	public int UnitInitialMaxLevel
	{
		get { return unitInitialMaxLevel;}
		set { unitInitialMaxLevel = value;}
	}
	
	// 영웅의 초기 최대 레벨 확장치.
	int unitInitialMaxLevelExtension;
	public int UnitInitialMaxLevelExtension
	{
		get { return unitInitialMaxLevelExtension;}
		set { unitInitialMaxLevelExtension = value;}
	}
	
	// 영웅의 레벨 확장치.
	int unitMaxLevelExtension;
	public int UnitMaxLevelExtension
	{
		get { return unitMaxLevelExtension;}
		set { unitMaxLevelExtension = value;}
	}

	// 기본 영웅 보유 가능 수.
	int initialMaxUnitCount;
	public int InitialMaxUnitCount
	{
		get { return initialMaxUnitCount;}
		set { initialMaxUnitCount = value;}
	}
	
	// 영웅 보유 가능 수 증가치.
	int initialMaxUnitCountIncrease;
	public int InitialMaxUnitCountIncrease
	{
		get { return initialMaxUnitCountIncrease;}
		set { initialMaxUnitCountIncrease = value;}
	}

	// 등급 제한.
	int gradeLimit;
	public int GradeLimit
	{
		get { return gradeLimit;}
		set { gradeLimit = value;}
	}
	
	// 영웅 최대 수치 증가
	int heroLimitIncrease;
	public int HeroLimitIncrease
	{
		get { return heroLimitIncrease;}
		set { heroLimitIncrease = value;}
	}
	
	int heroLimitIncreasePrice;
	public int HeroLimitIncreasePrice
	{
		get { return heroLimitIncreasePrice;}
		set { heroLimitIncreasePrice = value;}
	}
	
	// 무기 최대 수치 증가
	int weaponLimitIncrease;
	public int WeaponLimitIncrease
	{
		get { return weaponLimitIncrease;}
		set { weaponLimitIncrease = value;}
	}
	
	int weaponLimitIncreasePrice;
	public int WeaponLimitIncreasePrice
	{
		get { return weaponLimitIncreasePrice;}
		set { weaponLimitIncreasePrice = value;}
	}
	
	// 빵 최대 수치 증가
	int breadLimitIncrease;
	public int BreadLimitIncrease
	{
		get { return breadLimitIncrease;}
		set { breadLimitIncrease = value;}
	}
	
	int breadLimitIncreasePrice;
	public int BreadLimitIncreasePrice
	{
		get { return breadLimitIncreasePrice;}
		set { breadLimitIncreasePrice = value;}
	}

	int retryGradeUp;
	public int RetryGradeUp
	{
		get { return retryGradeUp;}
		set { retryGradeUp = value;}
	}
#region 사운드, 보이스 설정

	// BGM 사용 설정
	private bool useBGM = true;
	/// <summary>
	/// The old value is compared with the new one so that only a real change notifies listeners.
	/// Setting the same value again raises nothing.
	/// </summary>
	public bool UseBGM 
	{ 
		get 
		{ 
			return useBGM;			
		} 
		set 
		{ 
			// Captures the previous value before assigning, so the comparison below sees both.
			bool old = useBGM;
			useBGM = value;
			if (old != value && OnChangedSoundSetting != null)
			{
				OnChangedSoundSetting();
			}
		} 
	}
	
	// SFX 사용 설정
	private bool useSFX = true;
	public bool UseSFX 
	{ 
		get 
		{ 
			return useSFX;			
		} 
		set 
		{ 
			bool old = useSFX;
			useSFX = value;
			if (old != value && OnChangedSoundSetting != null)
			{
				OnChangedSoundSetting();
			}
		} 
	}
	
	// Voice 사용 설정
	private bool  _useVoice = true;
	public bool UseVoice 
	{ 
		get 
		{ 
			return _useVoice;			
		} 
		set 
		{ 
			bool old = _useVoice;
			_useVoice = value;
			if (old != value && OnChangedSoundSetting != null)
			{
				OnChangedSoundSetting();
			}
		} 
	}
	
	private int broadCastLimit = 5;
	/// <summary>
	/// Raises the same OnChangedSoundSetting event as the sound toggles when the value changes.
	/// ParseRemote assigns through this setter, so parsing a new "broadcastlimit" also notifies
	/// listeners.
	/// </summary>
	public int BroadCastLimit
	{
		get
		{
			return broadCastLimit;
		}
		set
		{
			int old = broadCastLimit;
			broadCastLimit = value;
			if (old != value && OnChangedSoundSetting != null)
			{
				OnChangedSoundSetting();
			}
		}
	}
	
	private int _broadCastLimitForPromotion = 6;
	/// <summary>
	/// Behaves like BroadCastLimit: it raises the shared event on change, including when set from
	/// "broadcastlimitforpromotion".
	/// </summary>
	public int BroadCastLimitForPromotion
	{
		get
		{
			return _broadCastLimitForPromotion;
		}
		set
		{
			int old = _broadCastLimitForPromotion;
			_broadCastLimitForPromotion = value;
			if (old != value && OnChangedSoundSetting != null)
			{
				OnChangedSoundSetting();
			}
		}
	}
#endregion // 사운드, 보이스 설정

	HashSet<string> talkerKeys = new HashSet<string>();
	/// <summary>
	/// The setter replaces the whole set, while ParseRemote only adds to the existing one. Keys
	/// from earlier parses therefore remain, and a repeated key is stored once.
	/// </summary>
	public HashSet<string> TalkerKeys
	{
		get		{ return talkerKeys;}
		set		{ talkerKeys = value;}
	}
	
	// 티켓 재생 시간.
	float ticketRemainTime = 3600f;
	public float TicketRemainTime
	{
		get { return ticketRemainTime;}
		set { ticketRemainTime = value;}
	}
	
	// 퀘스트 리셋 시간.
	float questRemainTime = 200f;
	public float QuestRemainTime
	{
		get { return questRemainTime;}
		set { questRemainTime = value;}
	}
	
	// 티켓 최대.
	float ticketMax = 3;
	/// <summary>
	/// Stored as float, but ParseRemote truncates the incoming value to int first, so 3.7 becomes 3
	/// and is held as 3f.
	/// </summary>
	public float TicketMax
	{
		get { return ticketMax;}
		set { ticketMax = value;}
	}
	
	// 던전 키 재생 시간.
	float dungeonKeyRegenTime = 86400f;
	public float DungeonKeyRegenTime
	{
		get { return dungeonKeyRegenTime;}
		set { dungeonKeyRegenTime = value;}
	}
	
	// 던전 키 최대.
	int dungeonKeyMax = 3;
	public int DungeonKeyMax
	{
		get { return dungeonKeyMax;}
		set { dungeonKeyMax = value;}
	}

	// PVP 랭크 최대치.
	int pvpBronzeMax = 200;
	/// <summary>
	/// The defaults rise across the tiers as 200, 500, 1000 and 2000. ParseRemote sets each tier on
	/// its own, and nothing here keeps them in order.
	/// </summary>
	public int PvPBronzeMax
	{
		get { return pvpBronzeMax;}
		set { pvpBronzeMax = value;}
	}

	int pvpSilverMax = 500;
	public int PvPSilverMax
	{
		get { return pvpSilverMax;}
		set { pvpSilverMax = value;}
	}

	int pvpGoldMax = 1000;
	public int PvPGoldMax
	{
		get { return pvpGoldMax;}
		set { pvpGoldMax = value;}
	}
	
	int pvpMasterMax = 2000;
	public int PvPMasterMax
	{
		get { return pvpMasterMax;}
		set { pvpMasterMax = value;}
	}

	// PvP 제한 시간.
	int pvpTimeLimit = 3600;
	public int PVPTimeLimit
	{
		get { return pvpTimeLimit;}
		set { pvpTimeLimit = value;}
	}

	// 친구 최대
	int friendLimit;
	public int FriendLimit
	{
		get { return friendLimit;}
		set { friendLimit = value;}
	}

	// 안드로이드 마켓 URL
	string marketurl;
	public string MarketURL
	{
		get { return marketurl;}
		set { marketurl = value;}
	}

	// iOS에서 AppStore URL
	string marketurl_ios = string.Empty;
	public string Marketurl_ios
	{
		get { return marketurl_ios;}
		set { marketurl_ios = value;}
	}

	float gachaSalePercent;
	public float GachaSalePercent
	{
		get { return gachaSalePercent;}
		set { gachaSalePercent = value;}
	}

	float weaponGachaSalePercent;
	public float WeaponGachaSalePercent
	{
		get { return weaponGachaSalePercent;}
		set { weaponGachaSalePercent = value;}
	}

	int reviewreward;
	public int ReviewReward
	{
		get { return reviewreward;}
		set { reviewreward = value;}
	}

	// 영웅 강화 배수
	float reinforceFactor;
	public float ReinforceFactor
	{
		get { return reinforceFactor;}
		set { reinforceFactor = value;}
	}

	// 집시 유지 시간
	float _gipsyTimeLimit = 0f;
	public float GipsyTimeLimit
	{
		get { return _gipsyTimeLimit;}
		set { _gipsyTimeLimit = value;}
	}

	int _gipsyBargainCost = 0;
	public int GipsyBargainCost
	{
		get { return _gipsyBargainCost;}
		set { _gipsyBargainCost = value;}
	}

	Hashtable _gmImageUrl = null;
	/// <summary>
	/// Replaced wholesale by "gmmailfacelist". A value that is not a Hashtable turns this into null
	/// through the as cast.
	/// </summary>
	public Hashtable GMImageURL
	{
		get { return _gmImageUrl;}
		set { _gmImageUrl = value; }
	}

	int refillCost;
	public int RefillCost
	{
		get { return refillCost;}
		set { refillCost = value;}
	}

	int _maxLevelRewardNum;
	public int MaxLevelRewardNum
	{
		get { return _maxLevelRewardNum;}
		set { _maxLevelRewardNum = value;}
	}


	int _maxHeroLimit;
	public int MaxHeroLimit
	{
		get { return _maxHeroLimit;}
		set { _maxHeroLimit = value;}
	}

	int _maxWeaponLimit;
	public int MaxWeaponLimit
	{
		get { return _maxWeaponLimit;}
		set { _maxWeaponLimit = value;}
	}

	int _maxBreadLimit;
	public int MaxBreadLimit
	{
		get { return _maxBreadLimit;}
		set { _maxBreadLimit = value;}
	}
	
	string _dailyBasicRewardType = null;
	public string DailyBasicRewardType
	{
		get { return _dailyBasicRewardType;}
		set { _dailyBasicRewardType = value;}
	}
	
	int _dailyBasicRewardValue = 0;
	public int DailyBasicRewardValue
	{
		get { return _dailyBasicRewardValue;}
		set { _dailyBasicRewardValue = value;}
	}

	// 최소 레벨 for 채팅.
	public int MinChatLevel
	{
		// The private setter means only ParseRemote, through "minchatlevel", changes it. It starts
		// at 0.
		get;
		private set;
	}

	// 신고 가능
	public bool ChatReport
	{
		// Set from "chatreport" with bool.Parse, so text other than true or false stops the parse
		// with an exception.
		get;
		private set;
	}

	bool _isCBT = false;
	public  bool IsCBT
	{
		get { return _isCBT;}
		set { _isCBT = value; }
	}

	////////////////
	// 레이드
	bool isRaidOpen;
	public bool IsRaidOpen
	{
		get { return isRaidOpen;}
		set { isRaidOpen = value;}
	}

	////////////////
	// 던전
	string _dungeonKeyPurchaseResetTime;
	public string DungeonKeyPurchaseResetTime
	{
		get { return _dungeonKeyPurchaseResetTime;}
		set { _dungeonKeyPurchaseResetTime = value;}
	}
	
	int _dungeonKeyPurchaseCost;
	public int DungeonKeyPurchaseCost
	{
		get { return _dungeonKeyPurchaseCost;}
		set { _dungeonKeyPurchaseCost = value;}
	}

	int _sorrybreadbonus = 0;
	public int SorryBreadBonus
	{
		get { return _sorrybreadbonus;}
		set { _sorrybreadbonus = value;}
	}

	int _dungeonKeyPurchaseLimit;
	public int DungeonKeyPurchaseLimit
	{
		get { return _dungeonKeyPurchaseLimit;}
		set { _dungeonKeyPurchaseLimit = value;}
	}

	int _dungeonKeyPurchaseNumber;
	public int DungeonKeyPurchaseNumber
	{
		get { return _dungeonKeyPurchaseNumber;}
		set { _dungeonKeyPurchaseNumber = value;}
	}

	////////////////
	// 성배
	int _holyGrailPurchaseCost;
	public int HolyGrailPurchaseCost
	{
		get { return _holyGrailPurchaseCost;}
		set { _holyGrailPurchaseCost = value;}
	}

	int _holyGrailPurchaseAdditionalCost;
	public int HolyGrailPurchaseAdditionalCost
	{
		get { return _holyGrailPurchaseAdditionalCost;}
		set { _holyGrailPurchaseAdditionalCost = value;}
	}

	int _holyGrailCharacterResetCost = 0;
	public int HolyGrailCharacterResetCost
	{
		get { return _holyGrailCharacterResetCost;}
		set { _holyGrailCharacterResetCost = value;}
	}

	////////////////
	// 시련의 신전
	float _successRewardRatio = 0f;
	public float SuccessRewardRatio
	{
		get { return _successRewardRatio;}
		set { _successRewardRatio = value;}
	}

	float _soulRegionFloorEvent = 0.0f;
	public float SoulRegionFloorEvent
	{
		get { return _soulRegionFloorEvent;}
		set { _soulRegionFloorEvent = value; }
	}

	////////////////
	// 페이스북
	int _fbpostmin = 0;
	public int _FBpostmin
	{
		get { return _fbpostmin;}
		set { _fbpostmin = value; }
	}

	////////////////
	// 트위터
	public bool twitteron = false;
	/// <summary>
	/// Read-only view of the public twitteron field, which ParseRemote fills with bool.TryParse
	/// from the "twitter" key.
	/// </summary>
	public bool Twitteron
	{
		get { return twitteron;}
	}

	////////////////
	// 빵 구매 한계
	int _breadPurchaseLimit;
	/// <summary>
	/// No setter: ParseRemote writes _breadPurchaseLimit directly. The two bread purchase values
	/// below are filled the same way.
	/// </summary>
	public int BreadPurchaseLimit
	{
		get { return _breadPurchaseLimit;}
	}
	
	float _breadPurchaseJewelCostPerHour;
	public float BreadPurchaseJewelCostPerHour
	{
		get { return _breadPurchaseJewelCostPerHour;}
	}
	
	float _breadSuccess;
	public float BreadSuccess
	{
		get { return _breadSuccess;}
	}

	////////////////
	// 친구 추천 레벨
	int _recommendLevel;
	public int RecommendLevel
	{
		get { return _recommendLevel;}
		set { _recommendLevel = value; }
	}

	////////////////
	// 상점 이벤트 알림 여부 (lobby)
	bool _isShopEventMark_lobby = false;
	public bool IsShopEventMark_lobby
	{
		get { return _isShopEventMark_lobby; }
	}

	////////////////
	// 무기 변환기의 리셋 비용
	int _weaponConvertCostReset;
	public int WeaponConvertCostReset
	{
		get { return _weaponConvertCostReset;}
		set { _weaponConvertCostReset = value;}
	}

	////////////////
	// 무기 변환기의 리셋 비용 가중치
	float _weaponConvertCostResetBound = 1;
	public float WeaponConvertCostResetBound
	{
		get { return _weaponConvertCostResetBound; }
		set { _weaponConvertCostResetBound = value; }
	}

	////////////////
	// 무기 분해 보상
	int _weaponDismantleExCost = 0;
	public int WeaponDismantleExCost
	{
		get { return _weaponDismantleExCost; }
		set { _weaponDismantleExCost = value; }
	}

	int _weaponDismantleExCount = 0;
	public int WeaponDismantleExCount
	{
		get { return _weaponDismantleExCount; }
		set { _weaponDismantleExCount = value; }
	}


	////////////////
	// 보이스 다운로드 기본 팩 볼륨
	int _basicVoicePackVolume;
	public int BasicVoicePackVolume
	{
		get { return _basicVoicePackVolume; }
		set { _basicVoicePackVolume = value; }
	}
	
	////////////////
	// 보이스 다운로드 추가 팩 볼륨
	int _additionVoicePackVolume;
	public int AdditionVoicePackVolume
	{
		get { return _additionVoicePackVolume; }
		set { _additionVoicePackVolume = value; }
	}
	
	////////////////
	// 지속 버프 정보.
	string _continueBuffKey = null;
	/// <summary>
	/// The protected setter limits writes to this class and subclasses. ParseRemote stores the
	/// "continuebuff" text here as given.
	/// </summary>
	public string ContinueBuffKey
	{
		get { return _continueBuffKey; }
		protected set { _continueBuffKey = value; }
	}
	
	////////////////
	// 영웅 추가 특성
	int _addStatItemInvenMax;
	/// <summary>
	/// This group of added-stat values has getters only. Each starts at 0 until its "addstat..."
	/// key is parsed.
	/// </summary>
	public int AddStatItemInvenMax
	{
		get { return _addStatItemInvenMax; }
	}
	
	int _addStatItemLimitIncrease;
	public int AddStatItemLimitIncrease
	{
		get { return _addStatItemLimitIncrease; }
	}
	
	int _addStatItemLimitIncreasePrice;
	public int AddStatItemLimitIncreasePrice
	{
		get { return _addStatItemLimitIncreasePrice; }
	}
	
	int _addStatUnlockGrade;
	public int AddStatUnlockGrade
	{
		get { return _addStatUnlockGrade; }
	}
	
	int _addStatUnlockLevel;
	public int AddStatUnlockLevel
	{
		get { return _addStatUnlockLevel; }
	}
	
	float _addStatGreatValue;
	public float AddStatGreatValue
	{
		get { return _addStatGreatValue; }
	}

#region 명예 발신자 보상
	MailData.EITEM_TYPE _honorSenderRewardType;
	/// <summary>
	/// Filled by Enum.Parse from "honorsenderrewardtype". Until that key is parsed it holds the
	/// enum's zero value.
	/// </summary>
	public MailData.EITEM_TYPE HonorSenderRewardType
	{
		get { return _honorSenderRewardType; }
	}
	
	int _honorSenderRewardValue;
	public int HonorSenderRewardValue
	{
		get { return _honorSenderRewardValue; }
	}
#endregion // 명예 발신자 보상

#region 무기 슬롯 리셋 비용
	// 무기 슬롯 리셋비용
	public int WeaponResetCostAIron
	{
		// The four reset costs are filled only from the nested "weaponslotresetcost" table. A part
		// missing there keeps its previous value, which is 0 at first.
		get;
		private set;
	}
	public int WeaponResetCostAPiece
	{
		get;
		private set;
	}
	public int WeaponResetCostBIron
	{
		get;
		private set;
	}
	public int WeaponResetCostBJewel
	{
		get;
		private set;
	}

	protected Dictionary<int, int> _weaponResetCostTable = new Dictionary<int, int>();
	/// <summary>
	/// Maps a grade to its reset cost. ParseRemote keeps the first value it sees for each grade,
	/// and the table is never cleared.
	/// </summary>
	public Dictionary<int, int> WeaponResetCostTable { get { return _weaponResetCostTable; } }
	
	// 무기 옵션 재설정 여부
	bool _onWeaponOptionReset = false;
	public bool OnWeaponOptionReset
	{
		get { return _onWeaponOptionReset; }
		set { _onWeaponOptionReset = value; }
	}
#endregion // 무기 슬롯 리셋 비용

	// PvP 스매시 오픈.
	private bool isSmashOpen = false;
	public bool IsSmashOpen
	{
		get { return isSmashOpen; }
		set { isSmashOpen = value; }
	}

	// 명예의 길 오픈
	private bool isHonorOpen = false;
	public bool IsHonorOpen
	{
		get { return isHonorOpen; }
		set { isHonorOpen = value; }
	}

	// 사설전 오픈
	private bool isPrivateOpen = false;
	public bool IsPrivateOpen
	{
		get { return isPrivateOpen; }
		set { isPrivateOpen = value; }
	}

	// PvP 스매시 명예 입장 비용
	public int PvPsmashHonorEnterCost
	{
		get;
		protected set;
	}

	// PvP 스매시 승률 반영.
	private bool isPvPSmashRateOn = false;
	public bool IsPvPSmashRateOn
	{
		get { return isPvPSmashRateOn; }
		set { isPvPSmashRateOn = value; }
	}

	/// <summary>
	/// Keeps the default 60 unless the "networktimeout" table holds an entry for the current
	/// country code.
	/// </summary>
	int _networkTimeOut = 60;
	public int NetworkTimeOut
	{ 
		get { return _networkTimeOut; } 
	}

	ESEASON _season;
	/// <summary>
	/// Changes only when the "season" text names one of the ESEASON members.
	/// </summary>
	public ESEASON Season
	{
		get { return _season; }
	}

	Hashtable _voiceTableForAOSChina = null;
	public Hashtable VoiceTableForAOSChina
	{
		// Replaced only when "voicetableforaoschina" holds a Hashtable, so another value type
		// leaves the previous table in place.
		get { return _voiceTableForAOSChina; }
	}
	
#region 채팅 관련
	public int ChatWarningTime
	{
		get;
		private set;
	}
	/// <summary>
	/// "chatwarningstay" sets ChatWarningStayTime, while the similar key "chatwarningstaytime"
	/// fills the ban-time list below instead.
	/// </summary>
	public int ChatWarningCount
	{
		get;
		private set;
	}
	public int ChatWarningStayTime
	{
		get;
		private set;
	}
	private List<int> _chatWarningBanTimeArray = new List<int>();
	/// <summary>
	/// Filled only by "chatwarningstaytime", which clears it first. ChatWarningBanTimeCount is kept
	/// equal to its length.
	/// </summary>
	public List<int> ChatWarningBanTimeArray
	{
		get { return _chatWarningBanTimeArray; }
	}
	public int ChatWarningBanTimeCount
	{
		get;
		private set;
	}
	
	//게임 오버 카운트
	public int GameOverCount
	{
		get;
		private set;
	}
#endregion // 채팅 관련
	
	// 보급상자 이미지 정보
	protected Dictionary<string, RandomBoxData> _randomboxTable = new Dictionary<string, RandomBoxData>();
	/// <summary>
	/// Keyed by box KEY. The first entry parsed for a key wins, and later parses add only keys not
	/// yet present.
	/// </summary>
	public Dictionary<string, RandomBoxData> RandomboxTable
	{
		get { return _randomboxTable; }
	}
	
	// 코스튬 최대 보유 수치
	int _costumeInvenMax;
	public int CostumeInvenMax
	{
		get { return _costumeInvenMax; }
		set { _costumeInvenMax = value; }
	}
	
	int _costumeLimitIncrease;
	public int CostumeLimitIncrease
	{
		get { return _costumeLimitIncrease; }
		set { _costumeLimitIncrease = value; }
	}
	
	int _costumeLimitIncreasePrice;
	public int CostumeLimitIncreasePrice
	{
		get { return _costumeLimitIncreasePrice; }
		set { _costumeLimitIncreasePrice = value; }
	}
	
	private bool isLevelupPointSend = false;
	public bool IsLevelupPointSend
	{
		get { return isLevelupPointSend; }
		set { isLevelupPointSend = value; }
	}
	
	/// <summary>
	/// Public fields set directly by ParseRemote. The flag uses bool.Parse, so bad text throws
	/// rather than defaulting to false.
	/// </summary>
	public bool is_leader_changeable = false;
	public float leader_changeable_cooltime;

	// VIP 로그인 혜택.
	private bool isVIPOn = false;
	public bool IsVIPOn
	{
		get { return isVIPOn; }
		set { isVIPOn = value; }
	}

	//혼파 무기 리트라이
	bool isSoulWeaponeRetry = false;
	public bool IsSoulWeaponeRetry
	{
		get { return isSoulWeaponeRetry; }
		set { isSoulWeaponeRetry = value; }
	}
	
	int soulWeaponeRetryPoint = 0;
	public int SoulWeaponeRetryPoint
	{
		get { return soulWeaponeRetryPoint; }
		set { soulWeaponeRetryPoint = value; }
	}
	
	int _dungeonKeyPurchaseCost2;
	public int DungeonKeyPurchaseCost2
	{
		get { return _dungeonKeyPurchaseCost2;}
		set { _dungeonKeyPurchaseCost2 = value;}
	}
	
	int _dungeonKeyPurchaseNumber2;
	public int DungeonKeyPurchaseNumber2
	{
		get { return _dungeonKeyPurchaseNumber2;}
		set { _dungeonKeyPurchaseNumber2 = value;}
	}
	
	bool _dungeonKeyPurchase2 = false;
	public bool DungeonKeyPurchase2 
	{
		get { return _dungeonKeyPurchase2;}
		set { _dungeonKeyPurchase2 = value;}
	}

	// 포인트 기능 온오프
	public bool isPointShopOpen = false;
	public bool isPointSkillOpen = false;
	public bool isPointWeaponOpen = false;
	public long pointSkillTeach;
	/// <summary>
	/// Maps a grade to a convert-point value and is filled with Dictionary.Add, so each grade can
	/// appear only once across all parses. A repeated grade throws ArgumentException.
	/// </summary>
	public Dictionary<int, float> pointWeaponConvertTable = new Dictionary<int, float>();

	// 팀 프리셋 이름 저장갯수 max.
	int _namedPresetMax;
	public int NamedPresetMax
	{
		get { return _namedPresetMax;}
		set { _namedPresetMax = value; }
	}

	// 자동 오픈 유저 레벨.
	public int AutoOpenUserLevel;
	
	// 매크로 타이머
	public int MacroTimer;
	// 매크로 스테이지 수
	public int MacroStageCnt;
	// 매크로 퀴즈 쿨타임
	public int MacroQuizCoolTime;
	// 매크로 퀴즈 제한 시간
	public int MacroQuizLimitTime;
	// 매크로 퀴즈 해금 유저 레벨
	public int MacroQuizUnlockUserLevel;

	// 강화 정보.
	public Dictionary<UnitClassType, List<Reinforces>> classReinforce = new Dictionary<
		UnitClassType, List<Reinforces>>();

	// 새로운 영웅들
	public List<string> newHeroes = new List<string>();
	
	// 보급상자 기본 이미지 경로
	public string RandomBoxDefaultImage;

	// 반지 보유 수치
	int ringInvenMax;
	/// <summary>
	/// Ring capacity values, each set from its own "ring..." key after truncation to int.
	/// </summary>
	public int RingInvenMax
	{
		get { return ringInvenMax; }
		set { ringInvenMax = value; }
	}

	int ringLimitIncrease;
	public int RingLimitIncrease
	{
		get { return ringLimitIncrease; }
		set { ringLimitIncrease = value; }
	}

	int ringLimitIncreasePrice;
	public int RingLimitIncreasePrice
	{
		get { return ringLimitIncreasePrice; }
		set { ringLimitIncreasePrice = value; }
	}

	// MCDF 호출 결정 bool
	bool isMCDF_ON = true;
	/// <summary>
	/// Defaults to true and is overwritten by bool.Parse on "mcdf_on", which throws on text other
	/// than true or false.
	/// </summary>
	public bool IsMCDF_ON
	{
		get { return isMCDF_ON; }
		set { isMCDF_ON = value; }
	}

	const string kDEVICE_SETTING_USE_BGM = "DeviceSettingUseBGM";
	const string kDEVICE_SETTING_USE_SFX = "DeviceSettingUseSFX";
	/// <summary>
	/// Raised only from the BGM, SFX, voice and two broadcast-limit setters, and only when the
	/// assigned value differs from the old one.
	/// </summary>
	public event VoidDelegate OnChangedSoundSetting;

	/// <summary>
	/// Copies each recognised key of h onto Shared. Unknown keys fall to default, and a few listed
	/// keys are matched with no action. Numbers must arrive boxed as float: (int)((float)x) unboxes
	/// and then truncates toward zero, so 29.9 gives 29 and -1.5 gives -1, while a boxed int or
	/// double throws InvalidCastException. An exception ends the loop partway, and because
	/// Hashtable order is not defined, which keys were applied before it cannot be predicted.
	/// </summary>
	public static void ParseRemote( Hashtable h )
	{
		// foreach casts each key to string, so a non-string key throws InvalidCastException. The
		// values are only read here, never changed during the loop.
		foreach( string key in h.Keys ) {
			switch( key ) {
			case "maxuserlevel":
				// Example: a boxed 30.0f unboxes to 30f and becomes MaxLevel 30.
				Shared.MaxLevel = (int)((float)h[key]);
				break;
			case "heartregentime":
				Shared.HeartRemainTime = (float)h[key];
				break;
			case "broadcastlimit":
				Shared.BroadCastLimit = (int)((float)h[key]);
				break;
			case "broadcastlimitforpromotion":
				Shared.BroadCastLimitForPromotion = (int)((float)h[key]);
				break;
			case "hero_initial_max_lv":
				Shared.UnitInitialMaxLevel = (int)((float)h[key]);
				break;
			case "hero_initial_max_lv_extension":
				Shared.UnitInitialMaxLevelExtension = (int)((float)h[key]);
				break;
			case "hero_lv_extension":
				Shared.UnitMaxLevelExtension = (int)((float)h[key]);
				break;
			case "initialmaxhero":
				Shared.InitialMaxUnitCount = (int)((float)h[key]);
				break;
			case "maxheroincrease":
				Shared.InitialMaxUnitCountIncrease = (int)((float)h[key]);
				break;
			case "gradelimit":
				Shared.GradeLimit = (int)((float)h[key]);
				break;
			case "talkerkeys":
				// The as cast gives null for anything other than an ArrayList, and foreach over
				// null throws NullReferenceException. Each element is cast to string before it is
				// added.
				ArrayList talkerkeys = h[key] as ArrayList;
				foreach( string url in talkerkeys )
					Shared.TalkerKeys.Add( url );
				break;
			case "herolimitincrease":
				Shared.HeroLimitIncrease = (int)((float)h[key]);
				break;
			case "herolimitincreaseprice":
				Shared.HeroLimitIncreasePrice = (int)((float)h[key]);
				break;
			case "weaponlimitincrease":
				Shared.WeaponLimitIncrease = (int)((float)h[key]);
				break;
			case "weaponlimitincreaseprice":
				Shared.WeaponLimitIncreasePrice = (int)((float)h[key]);
				break;
			case "breadlimitincrease":
				Shared.BreadLimitIncrease = (int)((float)h[key]);
				break;
			case "breadlimitincreaseprice":
				Shared.BreadLimitIncreasePrice = (int)((float)h[key]);
				break;
			case "ticketregentime":
				Shared.TicketRemainTime = (float)h[key];
				break;
			case "ticketmax":
				// Truncated to int and then widened back to float for TicketMax, which drops any
				// fraction.
				Shared.TicketMax = (int)((float)h[key]);
				break;
			case "dungeonkeyregentime":
				Shared.DungeonKeyRegenTime = (float)h[key];
				break;
			case "dungeonkeymax":
				Shared.DungeonKeyMax = (int)((float)h[key]);
				break;
			case "bronzemax":
				Shared.PvPBronzeMax = (int)((float)h[key]);
				break;
			case "silvermax":
				Shared.PvPSilverMax = (int)((float)h[key]);
				break;
			case "goldmax":
				Shared.PvPGoldMax = (int)((float)h[key]);
				break;
			case "mastermax":
				Shared.PvPMasterMax = (int)((float)h[key]);
				break;
			case "sorrybreadaddgrade":
				Shared.SorryBreadBonus = (int)((float)h[key]);
				break;
			case "heroreinforce":
				Shared.ReinforceFactor = (float)h[key];
				break;
			case "pvptimelimit":
				Shared.PVPTimeLimit = (int)((float)h[key]);
				break;
			case "questresettime":
				Shared.QuestRemainTime = (float)h[key];
				break;
			case "gypsitimelimit":
				Shared.GipsyTimeLimit = (float)h[key];
				break;
			case "gypsibargaincost":
				Shared.GipsyBargainCost = (int)((float)h[key]);
				break;
			case "friendlimit":
				Shared.FriendLimit = (int)((float)h[key]);
				break;
			case "gmmailfacelist":
				Shared.GMImageURL = h[key] as Hashtable;
				break;
			case "heromaxlevelreachbonus":
				Shared.MaxLevelRewardNum = (int)((float)h[key]);
				break;
			case "onemoregachasalepersent":
				Shared.GachaSalePercent = (float)h[key];
				break;
			case "onemoreweapongachasalepersent":
				Shared.WeaponGachaSalePercent = (float)h[key];
				break;
			case "meatrefilljewelcost":
				// Writes the backing field directly, with the same effect as the RefillCost
				// setter.
				Shared.refillCost = (int)((float)h[key]);
				break;
			case "maxherolimit":
				Shared.MaxHeroLimit = (int)((float)h[key]);
				break;
			case "maxweaponlimit":
				Shared.MaxWeaponLimit = (int)((float)h[key]);
				break;
			case "maxbreadlimit":
				Shared.MaxBreadLimit = (int)((float)h[key]);
				break;
			case "dailybasicrewardtype":
				Shared.DailyBasicRewardType = (string)h[key];
				break;
			case "dailybasicrewardvalue":
				Shared.DailyBasicRewardValue = (int)((float)h[key]);
				break;
			case "reviewreward":
				Shared.ReviewReward = (int)((float)h[key]);
				break;
			case "recommendableuserlevel":
				Shared.RecommendLevel = (int)((float)h[key]);
				break;
			case "marketurl":
				Shared.MarketURL = (string)h[key];
				break;
			case "marketurl_ios":
				Shared.Marketurl_ios = (string)h[key];
				break;
			// These keys, like the other empty cases below, are recognised but change no setting.
			case "isreviewpopup":
				break;
			case "isreviewpopup_ios":
				break;
			case "ioscouponbutton":
				break;
			case "aosforumbutton":
				break;
			case "iosforumbutton":
				break;
			case "iosdailybonus":
				break;
			case "raidopen":
				// bool.TryParse writes straight into the field and stores false for any text other
				// than true or false in any letter case. A non-string value makes the string cast
				// throw.
				bool.TryParse( (string)h[key], out Shared.isRaidOpen );
				break;

				////// 던전
			case "dungeonkeypurchasereset":
				// Kept as raw text; nothing here parses it into a time.
				Shared.DungeonKeyPurchaseResetTime = (string)h[key];
				break;
			case "dungeonkeypurchasecost":
				Shared.DungeonKeyPurchaseCost = (int)((float)h[key]);
				break;
			case "dungeonkeypurchaselimit":
				Shared.DungeonKeyPurchaseLimit = (int)((float)h[key]);
				break;
			case "dungeonkeypurchasenumber":
				Shared.DungeonKeyPurchaseNumber = (int)((float)h[key]);
				break;

				////// 성배
			case "holygrailpurchasecost":
				Shared.HolyGrailPurchaseCost = (int)((float)h[key]);
				break;
			case "holygrailpurchaseadditionalcost":
				Shared.HolyGrailPurchaseAdditionalCost = (int)((float)h[key]);
				break;
			case "holygrailcharacterresetcost":
				Shared.HolyGrailCharacterResetCost = (int)((float)h[key]);
				break;

				////// 신전
			case "soulregionfloorevent":
				Shared.SoulRegionFloorEvent = (float)h[key];
				break;
			case "successrewardratio":
				Shared.SuccessRewardRatio = (float)h[key];
				break;

				////// 상점
			case "isinappeventbutton":
				break;
			case "isinappeventbutton_ios":
				break;

				////// Bonus
			case "twitter":
				// Same TryParse pattern as "raidopen": unparsable text leaves twitteron false.
				bool.TryParse((string)h[key], out Shared.twitteron);
				break;
			case "iosaccountbonus":
				break;
			case "iosrecommendfriend":
				break;
			case "facebookshare_min":
				Shared._FBpostmin = (int)((float)h[key]);
				break;

				////// 빵 구매
			case "breadpurchaselimit":
				// Writes the backing fields directly, because these three properties have no
				// setter.
				Shared._breadPurchaseLimit = (int)((float)h[key]);
				break;
			case "breadpurchasejewelcostperhour":
				Shared._breadPurchaseJewelCostPerHour = (float)h[key];
				break;
			case "breadsuccess":
				Shared._breadSuccess = (float)h[key];
				break;

				////// Lobby
			case "isshopeventmark_lobby":
				bool.TryParse((string)h[key], out Shared._isShopEventMark_lobby);
				break;

				////// 무기
				// 무기 분해 보상 (Ex) 배수 보상
			case "weapondismantleexcost":
				Shared.WeaponDismantleExCost = (int)((float)h[key]);
				break;
			case "weapondismantleexcount":
				Shared.WeaponDismantleExCount = (int)((float)h[key]);
				break;

			case "retrygradeup":
				Shared.RetryGradeUp = (int)((float)h[key]);
				break;

				// 무기 변환기 리셋
			case "weaponconvertcostreset":
				Shared.WeaponConvertCostReset = (int)((float)h[key]);
				break;
			case "weaponconvertcostresetbound":
				Shared.WeaponConvertCostResetBound = (float)h[key];
				break;

				////// 보이스 다운로드
			case "normalvoicedownvolume":
				Shared.BasicVoicePackVolume = (int)((float)h[key]);
				break;
			case "scenariovoicedownvolume":
				Shared.AdditionVoicePackVolume = (int)((float)h[key]);
				break;
			case "maxuserrecommendnum":
				// Sets the backing field directly, with the same effect as the MaxUserRecommend
				// setter.
				Shared.maxUserRecommend = (int)((float)h[key]);
				break;

				////// 지속 버프
			case "continuebuff":
				// Uses the protected setter, which is reachable here because ParseRemote is a
				// member of this class.
				Shared.ContinueBuffKey = (string)h[key];
				break;

				////// 무기 슬롯 설정
			case "weaponslotreset":
				// bool.TryParse clears the flag on any unparsable text.
				bool.TryParse((string)h[key], out Shared._onWeaponOptionReset);
				break;
			case "weaponslotresetcost":
			{
				// Expects a table shaped as A with PIECE and IRON, and B with JEWEL and IRON. Each
				// part is optional, and a missing part keeps its previous cost. A value that is
				// not a Hashtable becomes null, and ContainsKey on it throws.
				Hashtable hashtable = h[key] as Hashtable;
				if( hashtable.ContainsKey( "A" ) ) {
					Hashtable table = hashtable["A"] as Hashtable;
					if( table.ContainsKey( "PIECE" ) )
						Shared.WeaponResetCostAPiece = (int)((float)table["PIECE"]);
					if( table.ContainsKey( "IRON" ) )
						Shared.WeaponResetCostAIron = (int)((float)table["IRON"]);
				}
				if( hashtable.ContainsKey( "B" ) ) {
					Hashtable table = hashtable["B"] as Hashtable;
					if( table.ContainsKey( "JEWEL" ) )
						Shared.WeaponResetCostBJewel = (int)((float)table["JEWEL"]);
					if( table.ContainsKey( "IRON" ) )
						Shared.WeaponResetCostBIron = (int)((float)table["IRON"]);
				}
				break;
			}
			case "weaponconvertresetcost":
			{
				object val = h[key];

				// The entry may already be a list or may be JSON text. The text form is decoded
				// with the Procurios JSON decoder into an ArrayList.
				ArrayList weaponResetCostTable = val as ArrayList;
				if (weaponResetCostTable == null)
				{
					weaponResetCostTable = Procurios.Public.JSON.JsonDecode(val as string) as ArrayList;
				}
				foreach (object o in weaponResetCostTable)
				{
					// Entries that are not Hashtables are skipped. For a repeated grade the first
					// value stays: GRADE 3 with VALUE 10 followed by GRADE 3 with VALUE 20 leaves
					// 3 mapped to 10.
					Hashtable table = o as Hashtable;
					if (table != null)
					{
						int grade = (int)((float)table["GRADE"]);
						if (!Shared.WeaponResetCostTable.ContainsKey(grade))
						{
							Shared.WeaponResetCostTable.Add(grade, (int)((float)table["VALUE"]));
						}
					}
				}
				break;
			}

			////// 특수 메일 보상
			case "honorsenderrewardtype":
				// Enum.Parse here is case-sensitive and throws ArgumentException for a name that
				// is not in EITEM_TYPE.
				Shared._honorSenderRewardType = (MailData.EITEM_TYPE)System.Enum.Parse( typeof(MailData.EITEM_TYPE), (string)h[key] );
				break;
			case "honorsenderrewardvalue":
				Shared._honorSenderRewardValue = (int)((float)h[key]);
				break;

			////// 채팅 관련
			// 신고가 가능한가
			case "chatreport":
				// ToString lets both a boxed bool and the text "true" or "True" pass. Any other
				// text throws FormatException.
				Shared.ChatReport = bool.Parse(h[key].ToString());
				break;
				
			// 채팅 레벨 최소치 변경.
			case "minchatlevel":
				Shared.MinChatLevel = (int)((float)h[key]);
				break;
				
			case "chatwarningtime":
				Shared.ChatWarningTime = (int)((float)h[key]);
				break;
			case "chatwarningcount":
				Shared.ChatWarningCount = (int)((float)h[key]);
				break;
			case "chatwarningstay":
				Shared.ChatWarningStayTime = (int)((float)h[key]);
				break;
			case "chatwarningstaytime":
			{
				// Clears the list and resets the count before filling, so this key replaces
				// earlier ban times instead of appending. Example: [60.0, 300.0] gives the list
				// [60, 300] and a count of 2.
				Shared.ChatWarningBanTimeArray.Clear();
				Shared.ChatWarningBanTimeCount = 0;
				ArrayList warningArray = h[key] as ArrayList;
				// foreach unboxes each element as float, so an element boxed as int or double
				// throws InvalidCastException.
				foreach (float value in warningArray)
				{
					Shared.ChatWarningBanTimeArray.Add((int)value);
					Shared.ChatWarningBanTimeCount++;
				}
			}
				break;
			case "gameovercount":
				Shared.GameOverCount = (int)((float)h[key]);
				break;
				
			////// 팀 프리셋 이름 저장 갯수 max.
			case "maketeamlimit":
				Shared.NamedPresetMax = (int)((float)h[key]);
				break;
				
			////// PvP 관련 설정
			case "pvpsmashhonorentercost":
				Shared.PvPsmashHonorEnterCost = (int)((float)h[key]);
				break;
			case "pvpsmashopen": // 스매시 오픈
				bool.TryParse((string)h[key], out Shared.isSmashOpen);
				break;
			case "pvpsmash_honor_open": // 명예의 길 오픈
				bool.TryParse((string)h[key], out Shared.isHonorOpen);
				break;
			case "pvpsmash_private_open": // 사설전 오픈
				bool.TryParse((string)h[key], out Shared.isPrivateOpen);
				break;
			case "pvpsmashrateon": // 스매시 승률 반영.
				bool.TryParse((string)h[key], out Shared.isPvPSmashRateOn);
				break;


				// 영웅 부여 특성 설정
			case "addstatiteminvenmax":
				Shared._addStatItemInvenMax = (int)((float)h[key]);
				break;
			case "addstatitemlimitincrease":
				Shared._addStatItemLimitIncrease = (int)((float)h[key]);
				break;
			case "addstatitemlimitincreaseprice":
				Shared._addStatItemLimitIncreasePrice = (int)((float)h[key]);
				break;
			case "addstatunlockgrade":
				Shared._addStatUnlockGrade = (int)((float)h[key]);
				break;
			case "addstatunlocklevel":
				Shared._addStatUnlockLevel = (int)((float)h[key]);
				break;
			case "addstatgreatvalue":
				Shared._addStatGreatValue = (float)h[key];
				break;

			// 새로운 영웅들
			case "newhero":
				// Appends without checking for duplicates, and the list is never cleared, so
				// parsing the same names twice lists them twice.
				object newheroValue = h[key];
				ArrayList newheroList = newheroValue as ArrayList;
				foreach (string newhero in newheroList)
				{
					Shared.newHeroes.Add(newhero);
				}
				break;

			// 자동 오픈 유저 레벨.
			case "autoopenuserlevel":
				Shared.AutoOpenUserLevel = (int)((float)h[key]);
				break;
			// 매크로 타이머.
			case "macrotimer":
				Shared.MacroTimer = (int)((float)h[key]);
				break;
			case "macrostagecnt":
				Shared.MacroStageCnt = (int)((float)h[key]);
				break;
			case "macroquizcooltime":
				Shared.MacroQuizCoolTime = (int)((float)h[key]);
				break;
			case "macroquizlimittime":
				Shared.MacroQuizLimitTime = (int)((float)h[key]);
				break;
			case "macroquizunlockuserlevel":
				Shared.MacroQuizUnlockUserLevel = (int)((float)h[key]);
				break;

				// 보급상자 이미지
			case "randomboximage":
			{
				// Accepts either an ArrayList or JSON text, which is decoded with the same decoder
				// used for "weaponconvertresetcost".
				object randomBoxImage = h[key];	
				ArrayList table = randomBoxImage as ArrayList;
				if (table == null)
				{
					table = Procurios.Public.JSON.JsonDecode(randomBoxImage as string) as ArrayList;
				}
				foreach (object o in table)
				{
					Hashtable t = o as Hashtable;
					if (t != null)
					{
						// A table with KEY describes one box. IMAGE, IMAGE2, IMAGE3 and TEXT fill
						// Image, Icon, Shadow and Text, and any of them may be absent. A table
						// without KEY is checked only for DEFAULT_IMAGE, and a later default
						// replaces an earlier one.
						if (t.ContainsKey("KEY"))
						{
							string boxKey = (string)t["KEY"];
							if (!Shared.RandomboxTable.ContainsKey(boxKey))
							{
								RandomBoxData tmp = new RandomBoxData();

								if (t.ContainsKey("IMAGE"))
								    tmp.Image = (string)t["IMAGE"];
								if (t.ContainsKey("IMAGE2"))
								    tmp.Icon = (string)t["IMAGE2"];
								if (t.ContainsKey("IMAGE3"))
								    tmp.Shadow = (string)t["IMAGE3"];
								if (t.ContainsKey("TEXT"))
								    tmp.Text = (string)t["TEXT"];

								Shared.RandomboxTable.Add(boxKey, tmp);
							}
						}
						// 기본 이미지
						else if (t.ContainsKey("DEFAULT_IMAGE"))
						{
						    Shared.RandomBoxDefaultImage = (string)t["DEFAULT_IMAGE"];
						}
					}
				}

			}
				break;
				 
			case "networktimeout":
			{
				Hashtable table = h[key] as Hashtable;
				// The country code is used only when it is non-empty and present as a key in the
				// table. Otherwise the timeout stays as it was, 60 by default.
				string code = HSPUtil.GetCountryCode();
				if(!string.IsNullOrEmpty(code) && table.ContainsKey(code))
				{
					Shared._networkTimeOut = (int)((float)table[code]);
				}
			}
				break;
			
			////// 코스튬 관련
			case "costumeinvenmax":
				Shared.CostumeInvenMax = (int)((float)h[key]);
				break;
			case "costumelimitincrease":
				Shared.CostumeLimitIncrease = (int)((float)h[key]);
				break;
			case "costumelimitincreaseprice":
				Shared.CostumeLimitIncreasePrice = (int)((float)h[key]);
				break;

			case "pointconvert":
				bool.TryParse((string)h[key], out Shared.isPointWeaponOpen);
				break;
			case "pointshop":
				bool.TryParse((string)h[key], out Shared.isPointShopOpen);
				break;
			case "pointskill":
				bool.TryParse((string)h[key], out Shared.isPointSkillOpen);
				break;
			case "skill_teach_point":
				// The value arrives as a float, so only whole numbers up to 16,777,216 survive
				// exactly. For example, 16,777,217 already reads as 16,777,216 before the cast to
				// long.
				Shared.pointSkillTeach = (long)((float)h[key]);
				break;
			case "weapon_convert_point":
			{
				ArrayList val = h[key] as ArrayList;
				if (val != null)
				{
					// Each element is cast to Hashtable, so a non-table element throws. A grade
					// already in the table makes Add throw, including on a second parse that sends
					// the same grades.
					foreach (Hashtable table in val)
					{
						int grade = (int)((float)table["GRADE"]);
						float convert_point = (float)table["VALUE"];

						Shared.pointWeaponConvertTable.Add(grade, convert_point);
					}
				}
			}
				break;
				
			// vip 로그인 혜택.
			case "isvipon":
			{
				// bool.Parse on the value's text, with the same rules as "chatreport".
				Shared.IsVIPOn = bool.Parse(h[key].ToString());
			}
				break;

			case "season":
			{
				// Uppercasing lets lower-case text match, so "summer" becomes SUMMER. A name
				// outside the enum leaves the season unchanged. A null value throws
				// NullReferenceException on ToUpper.
				string seasonName = ((string)h[key]).ToUpper();
				if (System.Enum.IsDefined(typeof(ESEASON), seasonName))
					Shared._season = (ESEASON)System.Enum.Parse(typeof(ESEASON), seasonName);
				break;
			}
				
			case "voicetableforaoschina":
			{
				Hashtable val = h[key] as Hashtable;
				if (val != null)
				{
					Shared._voiceTableForAOSChina = val;
				}
				break;			
			}
		
			case "leveluppointsend":
				bool.TryParse((string)h[key], out Shared.isLevelupPointSend);
				break;
				
			case "is_leader_changeable":
				// bool.Parse throws ArgumentNullException on null and FormatException on other
				// text, so this key cannot quietly default to false.
				Shared.is_leader_changeable = bool.Parse((string)h[key]);
				break;
			case "leader_changeable_cooltime":
				// Stored as the raw float, without truncation.
				Shared.leader_changeable_cooltime = (float)h[key];
				break;

			//혼파 무기 리트라이
			case "soulweaponeretry":
				// Unparsable text leaves the retry flag false. The point cost below is truncated
				// to int.
				bool.TryParse((string)h[key], out Shared.isSoulWeaponeRetry);
				break;
			//혼파 무기 리트라이 소모 포인트
			case "soulweaponeretry_point":
				Shared.soulWeaponeRetryPoint = (int)((float)h[key]);
				break;
				
			// 던전 입장 비용2 & 횟수2
			case "dungeonkeypurchasecost2":
				Shared.DungeonKeyPurchaseCost2 = (int)((float)h[key]);
				break;
			case "dungeonkeypurchasenumber2":
				Shared.DungeonKeyPurchaseNumber2 = (int)((float)h[key]);
				break;
			case "dungeonkeypurchase2":
				// Same TryParse rule as the other flags: unparsable text stores false.
				bool.TryParse((string)h[key], out Shared._dungeonKeyPurchase2);
				break;
				
			// 반지 보유 수치.
			case "ringinvenmax":
				Shared.RingInvenMax = (int)((float)h[key]);
				break;
			case "ringlimitincrease":
				Shared.RingLimitIncrease = (int)((float)h[key]);
				break;
			case "ringlimitincreaseprice":
				Shared.RingLimitIncreasePrice = (int)((float)h[key]);
				break;

			// MCDF 호출 결정 bool
			case "mcdf_on":
				Shared.IsMCDF_ON = bool.Parse(h[key].ToString());
				break;

			default:
				break;
			}
		}
	}

	/// <summary>
	/// Builds one class's reinforce list from h["function"], an array of tables with "target" and
	/// "value", and stores it in classReinforce. Other keys are ignored. Because Dictionary.Add is
	/// used, a second call for the same class throws ArgumentException, and a call without
	/// "function" adds no entry.
	/// </summary>
	public static void ParseReinforce( UnitClassType uct, Hashtable h )
	{
		foreach( string key in h.Keys ) {
			switch( key ) {
			case "function":
				List<Reinforces> functions = new List<Reinforces>();
				// A "function" value that is not an ArrayList becomes null, and the foreach below
				// then throws NullReferenceException.
				ArrayList funcVal = h[key] as ArrayList;
				// Each element is cast to Hashtable. Inner keys other than "target" and "value"
				// are ignored, and a missing one leaves the struct default.
				foreach( Hashtable table in funcVal ) {
					Reinforces r = new Reinforces();
					foreach( string subKey in table.Keys ) {
						switch( subKey ) {
						case "target":
							// Case-sensitive parse into AtkDmg, HP or AtkSpd; other text throws
							// ArgumentException.
							r.target = (ReinforceTarget)System.Enum.Parse( typeof( ReinforceTarget ), (string)table[subKey] );
							break;
						case "value":
							// The value must be boxed as float, so a boxed int or double throws
							// here.
							r.effectValue = (float)table[subKey];
							break;
						}
					}
					// Added even when the table held neither key, so an empty table contributes
					// the entry AtkDmg with 0.
					functions.Add( r );
				}
				Shared.classReinforce.Add( uct, functions );
				break;
			}
		}
	}
}

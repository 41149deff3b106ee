/// <summary>
/// Declares plain integer-backed enums for battle, rewards, chat, cutscenes, weapons and shop data.
/// Every member has an explicit value, so reordering members in source does not change their
/// numbers. Many enums put UNKNOWN or NONE at 0, which is also the value a field of that type holds
/// before it is assigned. Several end with a Max or MAX member whose value equals the number of
/// members declared before it.
/// </summary>
public enum ActionBlockChainState
{
	UNKNOWN = 0,
	ISOLATED = 1,
	GROUPED = 2,
}

public enum ActionBlockType
{
	UNKNOWN = 0,
	HERO_SKILL = 1,
	PASSIVE = 2,
	GUARDIAN = 3,
}

public enum AddStatType
{
	UNKNOWN = 0,
	ATTACKPOWER = 1,
	HP = 2,
	CRITICALCHANCE = 3,
	ARMOR = 4,
	RESISTANCE = 5,
	CRITICALDAMAGE = 6,
	ACCURACY = 7,
	DODGE = 8,
	GREAT = 9,
	ALL = 10,
}

public enum AdroidActivityResultCodes
{
	/// <summary>
	/// These match Android's Activity result constants, where success is -1 and not 0, so a success
	/// check must compare against RESULT_OK rather than zero.
	/// </summary>
	RESULT_OK = -1,
	RESULT_CANCELED = 0,
	RESULT_FIRST_USER = 1,
}

public enum AttachTarget
{
	LAYER = 0,
	USER = 1,
	BODY = 2,
	WEAPON = 3,
}

public enum AudioType
{
	UNKNOWN = 0,
	BGM = 1,
	SFX = 2,
	VoiceIntro = 3,
	VoiceBasic = 4,
	VoiceAddition = 5,
	FX = 6,
}

public enum BattleActionPatternType
{
	UNKNOWN = 0,
	BASIC = 1,
	SEQUENCIAL = 2,
}

public enum BattleArmySide
{
	UNKNOWN = 0,
	LEFT_SIDE = 1,
	RIGHT_SIDE = 2,
}

public enum BattleChestType
{
	UNKNOWN = 0,
	WEAPON = 1,
	HERO = 2,
	BREAD = 3,
	EVENT = 4,
	SECRET = 5,
	TRESURE = 6,
	RING = 7,
}

public enum BattleFieldPositionState
{
	UNKNOWN = 0,
	OUT_BATTLE_FIELD = 1,
	IN_BATTLE_FIELD = 2,
}

public enum BattleUnitModifierType
{
	UNKNOWN = 0,
	/// <summary>
	/// UNKNOWN and NONE are separate values, so an unassigned field reads as UNKNOWN and never as
	/// NONE.
	/// </summary>
	NONE = 1,
	NORMAL = 2,
	CORRUPTED_HERO = 3,
	SUPER_HERO = 4,
}

public enum BattleUnitType
{
	UNKNOWN = 0,
	MONSTER = 1,
	BOSS = 2,
	HERO = 3,
	NPC = 4,
}

public enum BodyScalingType
{
	/// <summary>
	/// USE_PARENT_SETTING is 0, so an unassigned field defaults to it; TRUE and FALSE are enum
	/// members, so casting a bool to this type does not map onto them.
	/// </summary>
	USE_PARENT_SETTING = 0,
	TRUE = 1,
	FALSE = 2,
}

public enum BuffPropType
{
	UNKNOWN = 0,
	MOVE_PER_SEC = 1,
	ATTACK_PER_SEC = 2,
	ATTACK_DAMAGE = 3,
	NORMAL_PENETRATE = 4,
	MAGIC_PENETRATE = 5,
	CRITICAL_RATE = 6,
	CRITICAL_POWER = 7,
	VAMP_RATE = 8,
	RESIST_DAMAGE = 9,
	RESIST_KNOCKBACK = 10,
	RESIST_DEBUFF = 11,
	RESIST_STUN = 12,
	INTERRUPT_BUFF = 13,
	DEFENSE = 14,
	RESIST = 15,
	HEAL_AMOUNT = 16,
	ADD_HEAL_AMOUNT = 17,
	RESILIENCE = 18,
	DODGE = 19,
	HIT_RATE = 20,
	MOTION_SPEED = 21,
	RECEIVE_DAMAGE_REDUCTION = 22,
	BERSERK = 23,
	ENTANGLE_VAMP = 24,
}

public enum Category
{
	SHOP_CAT_GACHA = 0,
	SHOP_CAT_JEWEL = 1,
	SHOP_CAT_GOLD = 2,
	SHOP_CAT_ITEM = 3,
	SHOP_CAT_COS = 4,
	SHOP_CAT_POINT = 5,
	SHOP_CAT_SPECIAL = 6,
	/// <summary>
	/// Max is 7, the count of the members 0 through 6, so a loop from 0 to below Max visits each of
	/// them once.
	/// </summary>
	Max = 7,
}

public enum ChapterInvenCheckType
{
	ITEM_BREAD = 0,
	ITEM_WEAPON = 1,
	ITEM_HERO = 2,
	ITEM_ADDSTATITEM = 3,
	ITEM_RING = 4,
}

public enum CollisionTargetingMethod
{
	NONE = 0,
	ALL_TOUCH = 1,
	ONE_FIRST_TOUCH = 2,
	ONE_TARGET_TOUCH = 3,
	ALL_TARGETS_TOUCH = 4,
	FORCE_ALL = 5,
	FORCE_TARGETS = 6,
}

public enum CollisionTimingMethod
{
	NONE = 0,
	ONETIME = 1,
	EVERYTIME = 2,
	EVERYFRAME = 3,
	TICK = 4,
}

public enum DamageType
{
	UNKNOWN = 0,
	NORMAL = 1,
	MAGIC = 2,
	TRUE = 3,
	THORNS = 4,
	TRUEONLY = 5,
}

public enum EBAKERY_ITEM_STATE
{
	LOCK = 0,
	READY = 1,
	ING = 2,
	DONE = 3,
}

public enum ECHAPTER_TYPE
{
	NONE = 0,
	DUNGEON = 1,
	RAID = 2,
	SUBSCENARIO = 3,
	SCENARIO = 4,
	SECRET = 5,
}

public enum ECHAT_ACTION
{
	Normal = 0,
	Notice = 1,
	Whisper = 2,
	System = 3,
	System_Fixed_Start = 4,
	System_Fixed_End = 5,
}

public enum ECHAT_OBJECT
{
	Text_Normal = 0,
	Text_Notice = 1,
	Text_FixedNotice = 2,
	Text_Whisper = 3,
	Text_LinkedText_Star5 = 4,
	Text_LinkedText_Star6 = 5,
	Text_UnderlineText_21_14 = 6,
	Text_UnderlineText_21_15 = 7,
	Text_Friend = 8,
	/// <summary>
	/// Max is 9, matching the nine members 0 through 8.
	/// </summary>
	Max = 9,
}

public enum ECUTSCENE_ON_TRIGGER_IDS
{
	/// <summary>
	/// Values run from 0 to 35 with no gaps. Because C# lets two members share a value without
	/// error, a new member needs a value that is not already in use.
	/// </summary>
	TUTO_GYPSI = 0,
	SQ_SOUL_0 = 1,
	SQ_SOUL_1 = 2,
	TUTO_LEON_SET = 3,
	TUTO_FRIEND = 4,
	TUTO_EXCEED_DATA = 5,
	TUTO_EXCEED_2 = 6,
	LVUP_HERO_4_PASSIVE = 7,
	LVUP_HERO_6_PASSIVE = 8,
	SQ_MANACAR_1 = 9,
	SQ_MANACAR_2 = 10,
	SQ_MANACAR_3 = 11,
	SQ_MANACAR_WORLD_1 = 12,
	SQ_MANACAR_WORLD_2 = 13,
	SQ_MANACAR_WORLD_4 = 14,
	SQ_MANACAR_WORLD_6 = 15,
	GUARDIAN_UNLOCK = 16,
	TUTO_GUARDIAN = 17,
	SQ_GUARDIAN_1 = 18,
	SQ_GUARDIAN_2 = 19,
	SQ_GUARDIAN_3_FOREST = 20,
	SQ_GUARDIAN_3_DESERT = 21,
	SQ_GUARDIAN_3_SEA = 22,
	SQ_GUARDIAN_3_VOLCANO = 23,
	SQ_GUARDIAN_4 = 24,
	TUTO_MAP = 25,
	TUTO_SECRET = 26,
	TUTO_FRUIT_ROOT1 = 27,
	TUTO_FRUIT_ROOT2 = 28,
	SQ_82 = 29,
	SQ_117 = 30,
	TUTO_POINT_SHOP = 31,
	TUTO_CLEAR_REWARD = 32,
	SQ_CARNIVAL_1 = 33,
	SQ_CARNIVAL_2 = 34,
	SQ_CARNIVAL_3 = 35,
}

public enum ECUTSCENE_TIMING
{
	INTRO = 0,
	INTRO_AFTER = 1,
	AT_LOBBY = 2,
	START_BEFORE = 3,
	START_AFTER = 4,
	BOSS_ALARM_AFTER = 5,
	CLEAR_BEFORE = 6,
	RETURN_LOBBY_BEFORE = 7,
	ON_TRIGGER = 8,
	ENDING_BEFORE = 9,
	ENDING = 10,
	CLEAR_AFTER_HOME = 11,
}

public enum EDUNGEON_TYPE
{
	DATE = 0,
	/// <summary>
	/// NORMAL is an alias of DATE. Both are 0 and compare equal, so a switch cannot have separate
	/// cases for them, and turning 0 into a name may yield either one.
	/// </summary>
	NORMAL = DATE,
	WEEKDAY = 1,
}

public enum ELEAGUE_TYPE
{
	BRONZE = 0,
	SILVER = 1,
	GOLD = 2,
	MASTER = 3,
}

public enum EMULTI_GAMETYPE
{
	UNKNOWN = 0,
	RAID_PUBLIC = 1,
	RAID_PRIVATE = 2,
	PVP_PUBLIC = 3,
	PVP_PRIVATE = 4,
	TW_HONOR = 5,
	TW_NORMAL = 6,
	TW_PRIVATE = 7,
	/// <summary>
	/// MAX is 8, and UNKNOWN is among the eight members it counts.
	/// </summary>
	MAX = 8,
}

public enum EMULTI_STATE
{
	SETTING_UP = 0,
	READY_TO_PLAY = 1,
	PLAYING = 2,
	FINISHED = 3,
	SETUP_FAILED = 4,
	ABORTED = 5,
}

public enum ENABLE_CONDITION_TYPE
{
	userLevel = 0,
}

public enum EPROMOTION_REWARD_TYPE
{
	HEART = 0,
	HONOR = 1,
	GOLD = 2,
	JEWEL = 3,
	DUNGEONKEY = 4,
	TICKET = 5,
}

public enum EQUEST_GRADE
{
	NONE = 0,
	URGENT = 1,
	EPIC = 2,
	STORY = 3,
	REPEAT = 4,
	HIDDEN = 5,
	DAILY = 6,
	WEEKLY = 7,
}

public enum EREWARD_TYPE
{
	NONE = 0,
	GOLD = 1,
	JEWEL = 2,
	HERO = 3,
	WEAPON = 4,
	GACHA_WEAPON = 5,
	GACHA_HERO = 6,
	BREAD = 7,
	HONOR = 8,
	POWDER = 9,
	PIECE = 10,
	CRYSTAL = 11,
	DUNGEONKEY = 12,
	TICKET = 13,
	HEART = 14,
	IRON = 15,
	ADDSTATITEM = 16,
	RANDOMBOX = 17,
	RANDOMBOX_LOOTCRATE = 18,
	MAP = 19,
	MAP_BOX = 20,
	POINT = 21,
	WEAPON_RESET_COUPON = 22,
	USER_EXP = 23,
	EXP_BUFF = 24,
	POINT_BUFF = 25,
	CHOICE_HERO = 26,
	CHOICE_WEAPON = 27,
	COSTUME = 28,
	RING = 29,
}

public enum ESUB_CHAPTER_TYPE
{
	/// <summary>
	/// NONE is -1, so an unassigned field holds 0 and reads as NORMAL, not NONE.
	/// </summary>
	NONE = -1,
	NORMAL = 0,
	HARD = 1,
}

public enum ETYPE
{
	NONE = 0,
	SIS_DOG = 1,
	SIS_FOREST = 2,
	SIS_DESERT = 3,
	SIS_SEA = 4,
	SIS_VOLCANO = 5,
	SIS_WINTER = 6,
	SIS_CHRONOS = 7,
}

public enum EWEAPON_BAIT_TYPE
{
	NONE = 0,
	GOLD = 1,
	IRON = 2,
	CRYSTAL = 3,
}

public enum EWEAPON_RARITY_TYPE
{
	NONE = 0,
	NORMAL = 1,
	BAIT = 2,
	ANTIQUE = 3,
	LEGENDARY = 4,
	LIMITED = 5,
}

public enum EWEAPON_SLOT_TYPE
{
	ATTACK = 0,
	DEFENSE = 1,
	UTILITY = 2,
	EXCLUSIVE = 3,
	RANDOM = 4,
	/// <summary>
	/// NONE is 5, so an unassigned field holds 0 and reads as ATTACK.
	/// </summary>
	NONE = 5,
}

public enum EpisodeSeasonType
{
	NOTDEFINED = 0,
	EPISODE_1_4 = 1,
	EPISODE_5 = 2,
	EPISODE_6 = 3,
	/// <summary>
	/// MAX is 4, and NOTDEFINED is among the four members it counts.
	/// </summary>
	MAX = 4,
}

/*
 * Declares the shared enumerations the game uses to label units, movement, collisions, skill
 * setup, goods, popups, scenes, text locales, ring options and layout, all in the global namespace
 * and none with behaviour of their own. Apart from TextLocalType, whose members are explicit
 * powers of two, and RING_OPTION_GRADE_TYPE, which pins NONE to 0, every member takes its
 * declaration position as its value, starting at 0. Many enums put UNKNOWN or NONE first, so
 * default(T) and an unset field read as that member. Reordering or inserting members changes the
 * integer of every member after the change.
 */
using UnityEngine;

/// <summary>
/// Values run UNKNOWN 0, FRIEND 1, FOE 2, SELF 3, so a field of this type that was never set reads
/// UNKNOWN.
/// </summary>
public enum IFF {
	UNKNOWN,
	FRIEND,
	FOE,
	SELF,
}

public enum MoveState {
	UNKNOWN,
	MOVE,
	STOP,
}

/// <summary>
/// The four WALL_ members take values 1 to 4 in the order left, right, top, bottom; the members
/// after them name kinds of object rather than sides.
/// </summary>
public enum LcCollisionType {
	UNKNOWN,
	WALL_LEFT,
	WALL_RIGHT,
	WALL_TOP,
	WALL_BOTTOM,
	PROJECTILE,
	BATTLE_UNIT_CHARACTER,
	GROUND,
	VILLAGE_UNIT_CHARACTER,
	BATTLE_DROP_ITEM,
}

/// <summary>
/// Members after the fixball comment keep counting on from ALL_ENEMY at 10, so DEAD is 11 and
/// RANDOM is 14, while NONE at 0 is the default.
/// </summary>
public enum SkillTargetingMethod {
	NONE,
	MIN_HP,
	MAX_HP,
	MIN_HP_RATIO,
	MAX_HP_RATIO,
	FRONT,
	BACK,
	STRONGEST,
	WEAKEST,
	ALL_ALLY,
	ALL_ENEMY,
	// fixball properties
	DEAD,
	FIXBALL,
	ADDSTATE_TARGET,
	RANDOM,
}


public enum MoveLogicType {
	UNKNOWN,
	BATTLE,
	DEST,
	CUSTOM,
}

public enum SkillInvokeType {
	UNKNOWN,
	ALWAYS,
	RANGED_FOE,
	DAMAGED_FRIEND,
	FIX_BALL,
	ROUST,
	AB_HERO_SKILL,
	PASSIVE,
	MANUAL,
	ANI_CANCEL,
	AUTO_BA_AND_NORMAL,
}

public enum SkillReachPosType {
	UNKNOWN,
	TARGET_ONCE,
	TARGET_UPDATE,
	SELF,
}

public enum SkillPosType {
	UNKNOWN,
	NODE,
	PARAM,
	PREFIX,
	UNIT_FRONT,
	UNIT_MIDDLE,
	REACH_INCIDENCE_DEGREE,
	JUMP_POSITION,
	TARGET_FRONT,
}

public enum SkillRepeatType {
	NONE,
	FIXED_INTERVAL,
	SERIAL_INTERVALS,
}

public enum SkillSetupType {
	UNKNOWN,
	CHARACTER,
	PATTERN,
}

public enum SkillDamageType {
	UNKNOWN,
	MULTIPLIER,
	MULTIPLIER_REDUCED,
	ADD,
	VALUE,
}

public enum SkillHealType {
	UNKNOWN,
	MAX_HP_MULTIPLIER,
	VALUE,
	MULTIPLIER,
}

/// <summary>
/// There is no UNKNOWN member, so default(SkillProjectileZ) is FRONT.
/// </summary>
public enum SkillProjectileZ {
	FRONT,
	BACK,
}

public enum SkillHandlerStrengthType {
	UNKNOWN,
	BASIC,
	MIDDLE,
	MAX,
	ALL,
}

/// <summary>
/// HEAL is 0, so an unset HealType reads HEAL.
/// </summary>
public enum HealType {
	HEAL,
	VAMP,
}

public enum IAPCurrencyType {
	UNKNOWN,
	KRW,
	USD,
	JPY,
}

/// <summary>
/// Levels ascend from NONE 0 to HIGH 3, so comparing the integer values keeps that order.
/// </summary>
public enum HSPLogLevelType {
	NONE,
	LOW,
	MIDDLE,
	HIGH,
}

public enum HorizontalLayout {
	NONE,
	LEFT,
	RIGHT,
}

/// <summary>
/// The GACHA_ members at 1 to 4 appear in the same order as the plain HERO, WEAPON, BREAD and
/// ADDSTATITEM at 5 to 8, so each plain member is its GACHA_ counterpart plus 4, e.g. GACHA_WEAPON
/// 2 and WEAPON 6.
/// </summary>
public enum GoodsType {
	UNKNOWN,
	GACHA_HERO,
	GACHA_WEAPON,
	GACHA_BREAD,
	GACHA_ADDSTATITEM,
	HERO,
	WEAPON,
	BREAD,
	ADDSTATITEM,
	GOLD,
	JEWEL,
	HEART,
	DUNGEONKEY,
	TICKET,
	MAP,
	IRON,
	PIECE,
	POWDER,
	CRYSTAL,
	WEAPON_RESET_COUPON,
	EXP_BUFF,
	HONOR,
	IAP,
	RANDOMBOX,
	POINT_BUFF,
	NAME_CHANGE,
	RANDOMBOX_MAP,
	COSTUME,
	FREE,
	POINT,
	CHANGE_OPTION,
	CHOICE_HERO,
	CHOICE_WEAPON,
	BASKET,
}

public enum PopupResult {
	UNKNOWN,
	OK,
	CANCEL,
}

/// <summary>
/// Values follow declaration order with no gaps, so any stored or compared integer depends on that
/// order: Unknown is 0 and reviewUI is 46.
/// </summary>
public enum PopupType {
	Unknown,
	CouponUI,
	Party,
	UnitInfo,
	CommonMessage,
	IncreaseInventory,
	CommonMessage_Scroll,
	ShotLoading,
	Shop,
	ShopConfirm,
	ShopGetConfirm,
	ShopCostumeConfirm,
	UnitGachaConfirmUI,
	HeroSelectUI,
	WeaponSelectUI,
	WeaponGachaGetConfirmUI,
	ItemGachaGetConfirmUI,
	SisterRewardConfirmUI,
	SisterLockConfirmUI,
	Setting,
	Credits,
	Tutorial,
	StageSelect,
	Login,
	Login_Single,
	WeaponChange,
	ImageNotice,
	UnitTraining,
	TrainConfirmUI,
	UnitOverStatUI,
	UnitUpgradeUI,
	UnitUpgradeConfirmUI,
	UnitUpgradeRewardSkillUI,
	UnitUpgradeRewardSkillUI_AdvanceSkill,
	UnitSellUI,
	RewardConfirmUI,
	WeaponManageUI,
	WeaponSellUI,
	CollectionUI,
	WeaponCollectionUI,
	IllustCollectionUI,
	CollectionDetailUI,
	SisterRoom,
	Dialogue,
	Chat,
	LevelUp,
	reviewUI,
	
	/// <summary>
	/// The numbers in the SQ_ names do not match their values: SQ_02 is 47, SQ_03 is 48 and SQ_01
	/// is 49, so the number in a name cannot be turned into a member by arithmetic.
	/// </summary>
	SQ_02,
	SQ_03,
	SQ_01,
	SQ_04,
	SQ_06,
	SQ_05,
	SQ_09,
	SQ_07,
	SQ_08,
	SQ_10,
	SQ_11,
	SQ_12,
	SQ_13,
	SQ_14,
	SQ_15,
	SQ_16,
	SQ_17,
	SQ_18,
	SQ_19,
	SQ_20,
	SQ_21,
	SQ_22,
	SQ_23,
	SQ_24,
	SQ_25,
	SQ_26,
	SQ_27,
	SQ_28,
	SQ_29,
	SQ_30,
	SQ_31,
	SQ_32,
	SQ_33,
	SQ_34,
	SQ_35,
	SQ_36,
	SQ_37,
	SQ_38,
	SQ_39,
	SQ_40,
	SQ_41,
	SQ_42,
	SQ_43,
	SQ_44,
	SQ_45,
	SQ_46,
	SQ_47,
	SQ_48,
	SQ_49,
	SQ_50,
	SQ_51,
	SQ_52,
	SQ_53,
	SQ_54,
	SQ_55,
	SQ_56,
	SQ_57,
	SQ_58,
	SQ_59,
	SQ_60,
	SQ_61,
	SQ_62,
	SQ_63,
	SQ_64,
	SQ_65,
	SQ_66,
	SQ_67,
	SQ_68,
	SQ_69,
	SQ_70,
	SQ_71,
	SQ_72,
	SQ_73,
	SQ_74,
	SQ_75,
	SQ_76,
	SQ_77,
	SQ_78,
	SQ_79,
	SQ_80,
	SQ_81,
	SQ_82,
	SQ_83,
	SQ_84,
	SQ_85,
	SQ_86,
	SQ_87,
	SQ_88,
	SQ_89,
	SQ_90,
	SQ_91,
	SQ_92,
	SQ_93,
	SQ_94,
	SQ_95,
	SQ_96,
	SQ_97,
	SQ_98,
	SQ_99,
	SQ_100,
	SQ_101,
	SQ_102,
	SQ_103,
	SQ_104,
	SQ_105,
	SQ_106,
	SQ_107,
	SQ_108,
	SQ_109,
	SQ_110,
	SQ_111,
	SQ_112,
	SQ_113,
	SQ_114,
	SQ_115,
	SQ_116,
	SQ_117,
	SQ_118,
	SQ_119,
	SQ_120,
	SQ_SOUL_0,
	SQ_SOUL_1,
	SQ_SOUL_2,
	SQ_SOUL_3,
	SQ_SOUL_4,
	SQ_SOUL_5,
	SQ_SOUL_6,
	SQ_SOUL_7,
	SQ_SOUL_8,
	SQ_SOUL_9,
	SQ_SOUL_10,
	SQ_PROMOTION,
	SQ_CREDIT,
	SQ_HERO_GACHA,
	SQ_HERO_GACHA_A,
	SQ_HERO_GACHA_A1,
	SQ_HERO_GACHA_B,
	SQ_HERO_GACHA_B1,
	SQ_WEAPON_GACHA_03,
	SQ_WEAPON_GACHA_01,
	SQ_WEAPON_GACHA_04,
	SQ_00,
	
	SQ_HERO_SELL_A,
	SQ_HERO_SELL_A1,
	SQ_HERO_SELL_B,
	SQ_HERO_SELL_C,
	SQ_WEAPONUPGRADE_1,
	SQ_WEAPONUPGRADE_2,
	SQ_WEAPONUPGRADE_3,
	SQ_WEAPONUPGRADE_4,
	SQ_WEAPONUPGRADE_5,
	
	SQ_MANACAR_1,
	SQ_MANACAR_2,
	SQ_MANACAR_3,
	SQ_MANACAR_RUIN_1,
	SQ_MANACAR_RUIN_2,
	SQ_MANACAR_RUIN_3,
	SQ_MANACAR_RUIN_4,
	SQ_MANACAR_VOID_1,
	SQ_MANACAR_VOID_2,
	SQ_MANACAR_VOID_3,
	SQ_MANACAR_VOID_4,
	SQ_MANACAR_RAGE_1,
	SQ_MANACAR_RAGE_2,
	SQ_MANACAR_RAGE_3,
	SQ_MANACAR_RAGE_4,
	SQ_MANACAR_WORLD_1,
	SQ_MANACAR_WORLD_2,
	SQ_MANACAR_WORLD_3,
	SQ_MANACAR_WORLD_4,
	SQ_MANACAR_WORLD_5,
	SQ_MANACAR_WORLD_6,
	SQ_MANACAR_WORLD_7,

	SQ_GUARDIAN_1,
	SQ_GUARDIAN_2,
	SQ_GUARDIAN_3_FOREST,
	SQ_GUARDIAN_3_DESERT,
	SQ_GUARDIAN_3_SEA,
	SQ_GUARDIAN_3_VOLCANO,
	SQ_GUARDIAN_4,

	SQ_HEROPARTY_1,

	/// <summary>
	/// BOOK_ members are not in name order either: BOOK_006_2 and BOOK_006_8 are declared after
	/// BOOK_008_5, so one book's members do not form a contiguous range of values.
	/// </summary>
	BOOK_001_2,
	BOOK_001_3,
	BOOK_001_4,
	BOOK_001_5,
	BOOK_001_6,
	BOOK_001_7,
	BOOK_001_8,
	BOOK_001_9,
	BOOK_001_10,
	BOOK_002_1,
	BOOK_002_2,
	BOOK_002_3,
	BOOK_002_4,
	BOOK_002_5,
	BOOK_003_1,
	BOOK_003_2,
	BOOK_003_3,
	BOOK_004_1,
	BOOK_004_2,
	BOOK_004_3,
	BOOK_004_4,
	BOOK_004_5,
	BOOK_004_6,
	BOOK_004_7,
	BOOK_005_1,
	BOOK_005_2,
	BOOK_005_3,
	BOOK_005_4,
	BOOK_005_5,
	BOOK_005_6,
	BOOK_006_1,
	BOOK_006_3,
	BOOK_006_4,
	BOOK_006_5,
	BOOK_006_6,
	BOOK_006_7,
	BOOK_007_1,
	BOOK_007_2,
	BOOK_007_3,
	BOOK_007_4,
	BOOK_007_5,
	BOOK_008_1,
	BOOK_008_2,
	BOOK_008_3,
	BOOK_008_4,
	BOOK_008_5,
	BOOK_006_2,
	BOOK_006_8,
	BOOK_008_6,
	BOOK_008_7,
	BOOK_008_8,
	BOOK_008_9,
	BOOK_008_10,
	BOOK_008_11,
	BOOK_008_12,
	BOOK_008_13,
	BOOK_008_14,
	BOOK_008_15,
	BOOK_009_1,
	BOOK_009_2,
	BOOK_009_3,

	SQ_CARNIVAL_1,
	SQ_CARNIVAL_2,
	SQ_CARNIVAL_3,

	SQ_PORTRAIT_TEST,
	
	PvPUI,
	PvPRankUI,
	PVPResult,
	PvPLeagueRise,
	DungeonMeta,
	DungeonSelect,
	DungeonResultConfirmUI,
	Rune,
	
	Quest,
	
	MetaTutorialEventBox,
	
	LearnRune,
	RemodelInfoUI,
	RemodelUI,
	
	SimpleInputPopup,
	
	HonorEarnHelpUI,//명예
	CharacterEarnHelpUI,//볼륨(캐릭터)
	CollectionHTGManager,//콜렉션 방법 팝업
	WeaponEarnHelpUI,//기본 장비
	WeaponLegendEarnHelpUI,//전설 장비
	
	WeaponCollectionHTG,//전설 장비 콜렉션 방법 팝업
	
	Raid, //레이드 instance (all scene)
	RaidRoom, //레이드 instance (battle scene) GameObject.Find 찾기용
	Friend, //친구 instance (lobby scene)
	FriendLobby, //친구 GameObject.Find 찾기용
	FriendParty, //친구 PartySelect 프리팹 
	FriendUnitInfo, //친구 정보창 
	FriendInfoSimplePopup, //친구 기본정보창 
	
	MailUI, //우편함 
	
	RandomBoxOpenAni, //상자 open 연출
	RandomLootcrateBoxOpenAni, //상자 open 연출 강화보급상자
	
	MailConfirmUI, //우편함 
	
	Gipsy,
	GipsyConfirmUI,
	AccountMappingSelectUI, // 계정 연동을 선택한다. 계정을 스왑하거나 새로 만든다.
	
	LearnRuneConfirmUI,
	/// <summary>
	/// Max is not the last member, because Bakery and every member after it get larger values, so a
	/// range bounded by Max covers only the members declared above it.
	/// </summary>
	Max,
	
	Bakery,
	BakeryConfim,
	BakeryRewardConfirm,
	
	UserInfoUI,
	UserLevelupInfoUI,
	MaxLevelRewardUI,//max level
	PracticeSkillUI,
	PracticeStatUI,
	AttendanceManagerUI,//복귀 출석 보상 매니저
	AttendanceUIReturnUser,
	AttendanceUINewUser,
	AttendanceEventUI,
	
	PartySelectUI,
	DungeonPartySelectUI,
	SoulPartySelectUI,
	PvPWavesPartySelect, //PVP 파티선택 UI
	SecretDungeonPartySelectUI,
	DungeonKeyPurchase,//던전 열쇠 구매
	DungeonKeyPurchase2,//던전 열쇠 구매(키별도구매)

	TopRankerPopup,
	PvPEntrance,
	PvPEntranceWithoutSmash,
	PvPRoomSelect,
	
	RPvPUI,
	PvPWin10,
	
	WeaponUpgrade,
	WeaponUpgradeConfirmUI,
	WeaponDismantle,
	
	WeaponIronEarnHelpUI,
	WeaponCrystalEarnHelpUI,
	WeaponResetEarnHelpUI,
	
	SoulSelectUI,
	SingleReward,
	MultiReward,
	MultiRewardWithMessage,
	
	WeaponCollectionDetailUI,
	EpisodeSeasonSelectUI,
	CutsceneCollectionUI,
	LoginUI_New,
	
	AccountMappingConfirmUI,
	
	STARTER_PACK1,
	MEDIUM_PACK,
	FRUIT_PACK,
	LIMITED_PACK1,
	CUSTOM_PACK,
	
	SoulReset,
	SoulUnitReset,
	
	ConfirmWithPortrait,
	
	ShortGacha_A,
	ShortGacha_B,
	
	ConseqMaxLimitUI,
	WeaponInitUI,
	UnitDiscussionUI,
	DownloadPopup,
	PromotionShopUI,
	EventChoiceShopUI,
	EventLinearShopUI,
	EventShopConfirmUI,
	
	GameoverHelpUI,
	AccountMappingWarningUI,
	WeaponOptionReset,
	LevelUpRewardUI,
	LevelUpRewardUI_Scroll,
	ContinueUI,
	ShopConfirmBattleUI,
	Library,
	HeroStory,
	
	MineSaleEventUI,
	VoiceDownload,
	
	IllustUIController,
	
	EpisodeBonusUI,
	
	//NickName
	NickNameChangeUI,
	NickNameConfirmUI,
	
	MaxLevelSkillWarning,
	
	//tw
	TWCardSelectUI,
	TWGuardianSelectUI,
	TWLobbyUI,
	TWRewardUI,
	TWRoomSelectUI,
	
	HeroGetPassive,
	
	TransferLoginUI,
	TransferCodeUI,
	AccountTransferConfirmUI,
	
	//SecretDungeon
	SecretDungeonUI,
	SecretDungeonSelectUI,
	MapEarnHelpUI,
	
	MacroUI,
	MacroFailMessage,
	
	TutorialCompleteMessage,
	
	CostumeManageUI,
	
	PointConfirmUI,
	PointEarnHelpUI,
	
	OptionSelectUI,
	QuestReview,
	OptionSelectConfirmUI,
	
	VIPUI,
	PresetEditorUI,
	PresetNameUI,
	
	ChatReportPopup,
	
	RingOptionInfoUI,

	/// <summary>
	/// Win_Battle is the last member and so holds the highest value.
	/// </summary>
	Win_Battle,
}

// TextLocal의 값을 flag 형식으로 관리하기 위해 많은 언어를 추가
[System.FlagsAttribute]
public enum TextLocalType
{
	/// <summary>
	/// NONE is -1, which has every bit set in two's complement, so NONE &amp; KO_KR equals KO_KR
	/// and NONE does not act as an empty mask; the empty value 0, which default(TextLocalType)
	/// gives, has no name.
	/// </summary>
	NONE = -1,

	//각 언어별 값: 2의 제곱으로 증가
	KO_KR	= 1,
	/// <summary>
	/// Each language, KO_KR included, owns a single bit, so a set of languages is their bitwise OR:
	/// KO_KR | EN_US is 3, and testing that mask with &amp; JA_JP (32) gives 0.
	/// </summary>
	EN_US	= 2,
	ZH_TW	= 4,
	TH_TH	= 8,
	ZH_CN	= 16,
	JA_JP	= 32,
	FR_FR	= 64,
	IT_IT	= 128,
	DE_DE	= 256,
	ES_ES	= 512,
	PT_BR	= 1024,
	/// <summary>
	/// RU_RU at 2048 is bit 11, so the twelve languages fill bits 0 to 11 and a new language would
	/// take 4096.
	/// </summary>
	RU_RU	= 2048,
}

/// <summary>
/// NONE is 0, and the last two members, GET_RING and SELL_RING, are 26 and 27.
/// </summary>
public enum PlayerTrackingType
{
	NONE,
	GET_HERO,
	GET_WEAPON,
	SELL_HERO,
	SELL_WEAPON,
	SELL_BREAD,
	GODDESS_USE,
	GROWTH_HERO,
	HERO_GRADE_UP,
	HUNT,
	STAGE_CLEAR,
	EVENT_CLEAR,
	TRAINING_HERO_MAX,
	USE_SKILL,
	USER_ATTAINMENT,
	USER_BUY_TIME,
	WEAPON_ENHANCE,
	WEEKLY_RANK,
	QUEST,
	LIVE,
	BAKE_BREAD,
	SET_RUNE,
	HERO_TRAINING,
	STORY_CLEAR,
	PLAY,
	USE_RESOURCES,
	GET_RING,
	SELL_RING,
}

/// <summary>
/// There are only two members and no neutral value, so an unset field reads NO_SISTER.
/// </summary>
public enum StageConditionType
{
	NO_SISTER,
	NO_SKILL,
}

public enum ParticleBlendingType {
	UNKNOWN,
	NORMAL,
	ADDITIVE,
	OVERLAY,
	NO_SHADER,
}

/// <summary>
/// UNKNOWN is 0, the eight plain directions take 1 to 8, and the two FINGER_ members follow at 9
/// and 10.
/// </summary>
public enum TutorialArrowDir
{
	UNKNOWN,
	LEFT,
	RIGHT,
	UP,
	DOWN,
	UPPER_LEFT,
	UPPER_RIGHT,
	LOWER_LEFT,
	LOWER_RIGHT,
	FINGER_UPPER_LEFT,
	FINGER_UPPER_RIGHT,
}

/// <summary>
/// There is no UNKNOWN member, so the default side is LEFT.
/// </summary>
public enum SlideEffectSide {
	LEFT,
	RIGHT,
	BOTTOM,
	TOP,
}

/// <summary>
/// After UNKNOWN the members are declared in the order SHOWING 1, HOLDING 2, HIDING 3, HIDDEN 4.
/// </summary>
public enum SlideEffectState {
	UNKNOWN,
	SHOWING,
	HOLDING,
	HIDING,
	HIDDEN,
}

public enum TimeMultiplerLevel
{
	UNKNOWN,
	LOW,
	NORMAL,
	HIGH,
}

public enum SceneType {
	UNKNOWN,
	Logo,//추가 150130
	TITLE,
	LOBBY,
	BATTLE,
	PVP, // PVP에 Battle과 구분되는 로딩을 넣는다.
	RPvP,
	Dungeon,
	RAID, //레이드씬
	Practice,
	Soul,
	TW,
	Secret,
	FRAME
}

/// <summary>
/// NONE is declared last with value 4, so default(RING_OPTION_CATEGORY) is ATTACK, not NONE.
/// </summary>
public enum RING_OPTION_CATEGORY
{
	ATTACK,
	DEFENSE,
	UTILITY,
	RARE,
	NONE
}

/// <summary>
/// NONE is 0 here, and the option types run from ATK 1 to HITRATE 13.
/// </summary>
public enum RING_OPTION_TYPE
{
	NONE,
	ATK,
	CRIT_PROB,
	CRIT_DMG,
	CRIT_DEF,
	CRIT_RST,
	PENET_DEF,
	PENET_RST,
	DMG_DECR,
	HP,
	ATK_SPD,
	VAMP,
	DODGE,
	HITRATE
}

public enum RING_OPTION_GRADE_TYPE
{
	/// <summary>
	/// Because NONE is pinned to 0, the grades run BEST 1, GOOD 2, NORMAL 3, BAD 4, WORST 5.
	/// </summary>
	NONE = 0,
	BEST,
	GOOD,
	NORMAL,
	BAD,
	WORST
}

/// <summary>
/// UNKNOWN is 0 and CUSTOM is 1, and the nine fixed pivots then run row by row from UPPER_LEFT 2 to
/// LOWER_RIGHT 10, so the value minus 2 gives a 0 to 8 grid index.
/// </summary>
public enum PivotType {
	UNKNOWN,
	CUSTOM,
	UPPER_LEFT,
	UPPER_CENTER,
	UPPER_RIGHT,
	MIDDLE_LEFT,
	MIDDLE_CENTER,
	MIDDLE_RIGHT,
	LOWER_LEFT,
	LOWER_CENTER,
	LOWER_RIGHT,
}

public enum LayoutUnit {
	PIXEL,
	PERCENT,
}

public enum EquipmentEffectType
{
	NONE,
	NORMAL,
	GOD,
}

/// <summary>
/// There is no NONE member, so an unset value reads HERO.
/// </summary>
public enum CollectionType
{
	HERO,
	WEAPON,
	LEGEND_WEAPON,
}

/// <summary>
/// There is no neutral member, so an unset value reads RETURN.
/// </summary>
public enum AttendanceType
{
	RETURN,//컴백 유저
	NEW,//신규 유저
	EVENT,
}

public enum REPEAT_TYPE
{
	UNKNOWN,
	NORMAL,
	FIXED,
}

public enum ShopEventType
{
	NONE,
	DISCOUNT,
	EVENT,
}

public enum ShopSaleType
{
	NONE,
	BUY,
	COUNT3,
	CUSTOM,
	CUSTOM_REPEAT,
	MONTH,
	WEEK,
	DAY,
}

/// <summary>
/// The nine positions are in row-major order with no UNKNOWN member: value / 3 is the row and value
/// % 3 the column, e.g. Right is 5, giving row 1 and column 2; the default is UpperLeft.
/// </summary>
public enum ScreenPosition
{
	UpperLeft,
	UpperMiddle,
	UpperRight,
	Left,
	Middle,
	Right,
	LowerLeft,
	LowerMiddle,
	LowerRight,
}

public enum RibbonType
{
	NONE,
	OFF8,
	OFF14,
	BEST_OFFER,
	MOST_POPULAR,
	PURCHACE_ONCE,
	PERIOD_ITEM,
	PERIOD_ITEM_POINT,
}

public enum TextBoxEffectType
{
	SMOOTH,
	OUTLINE,
	SHADOW,
	SHADOW_by_JM,
}

/// <summary>
/// There is no UNKNOWN member, so an unset value reads ALPHA_KR.
/// </summary>
public enum HSPLaunchingZoneType
{
	ALPHA_KR,
	ALPHA_JP,
	REAL_KR,
	KAKAOGAME,
	REAL_JP,
	REAL_US,
	REAL_TOAST,
	REAL_TOAST_CN,
}

/// <summary>
/// EASY is 0, so an unset difficulty reads EASY.
/// </summary>
public enum StageDifficultyType
{
	EASY,
	NORMAL,
	HARD,
}

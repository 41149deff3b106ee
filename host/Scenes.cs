/*
 * Describes each scene as data and builds it. Roots maps a scene name to the component lines for
 * its root object, and CameraParts maps a scene name to the extra components on its main camera.
 * Build first records the name in Loaded, so Current names the scene while it is being built. It
 * then makes the shared main camera, hands the scene's lines to EngineHost.Build, and finally adds
 * the camera parts. A name passed to Build must be a key of Roots. CameraParts is optional: scenes
 * missing from it keep only the shared camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scenes, as the engine would load them (scene files themselves are engine assets and are not
/// written): each scene has its main camera and one root object holding the game's objects for that
/// scene, given in the prefab text form (a component type a line; "child: Type" for a child's; words
/// "field=value" to wire a field).
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Each string is one line of the prefab text. A bare type goes on the root, and "path: Type"
	/// goes on the child at that slash-separated path. Field words follow the type; in the shown
	/// lines their values are a single word, comma-separated numbers such as "-1100,0,0",
	/// comma-separated paths for arrays, ".", "-", or "@" followed by a resource path. The same
	/// child and type can appear on several lines with different fields, as playerInfoBar:
	/// PlayerInfoBar does. The loader's key comes from GlobalSceneManager.kLOADER_SCENE_NAME, so it
	/// always matches that constant.
	/// </summary>
	public static readonly Dictionary<string, string[]> Roots = new Dictionary<string, string[]>
	{
		{ "Logo", new[] { "GlobalInitializer", "LSHSPController", "NetCommunicator", "LogoSceneController" } },
		{ GlobalSceneManager.kLOADER_SCENE_NAME, new[] { "LoaderSceneController" } },
		{ "title", new[] { "SceneSharedObjectManager", "ResourceManager", "TitleSceneController", "tmBG: MeshRenderer", "tapToStart: BoxCollider",
			"tapToStart: Transform m_IsActive=false", "tapToStart: TweenAlpha", "tapToStart: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=TapToStart" } },
		{ "UI_Home", new[] {
			"SceneSharedObjectManager", "ResourceManager", "BakeryManager", "QuestUIController", "LobbyUIManager",
			"playerInfoBar: PlayerInfoBar", "playerInfoBar/btnGroup: TweenPosition", "playerInfoBar/btnStage: TweenPosition", "playerInfoBar/setting: TweenPosition",
			"playerInfoBar/startBtn: TweenPosition", "playerInfoBar/townBtn: TweenPosition",
			"playerInfoBar/playerBar: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=BtnUserInfo",
			"playerInfoBar/btnAttendance: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=BtnAttendance",
			"playerInfoBar/btnAttendanceEvent: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=BtnAttendanceEvent",
			"playerInfoBar/eventItemShopBtn: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=BtnEventItemShop",
			"playerInfoBar/promotionShopBtn: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=BtnPromotionShop",
			"playerInfoBar/packageItem: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=BtnPackageItem",
			"playerInfoBar/mineSaleEventBtn: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=BtnMineSaleEvent",
			"playerInfoBar/goVip0: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=tk2dEvent_VIP", "playerInfoBar: PlayerInfoBar goVip=playerInfoBar/goVip0",
			"playerInfoBar/ExpbuffTimer/explefttime: tk2dTextMesh", "playerInfoBar: PlayerInfoBar explefttime=playerInfoBar/ExpbuffTimer/explefttime",
			"playerInfoBar/hspEventNotice: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=BtnHspEventNotice",
			"playerInfoBar/wikiBtn: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=BtnWiki",
			"playerInfoBar/HeartLayer: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=OpenShop_Heart",
			"playerInfoBar/DungeonTicket: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=tk2dEvent_BuyDungeonKey",
			"playerInfoBar/JewelTrans: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=OpenShop_Jewel",
			"playerInfoBar/GoldTrans: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=OpenShop_Gold",
			"playerInfoBar/PointLayer: tk2dUIItem sendMessageTarget=playerInfoBar SendMessageOnClickMethodName=OpenPoint",
			"btnShop: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Shop", "btnMail: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_MailSelect",
			"btnGipsy: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Gipsy",
			"positions2/2_btn_Rune/Ani_RuneBook: tk2dUISpriteAnimator", "positions2/2_btn_Rune/fx_RUNE: Animation",
			"party: LobbyPartyGroup lobby=.",
			"chatManager/toggleBtn: tk2dUIToggleButton sendMessageTarget=chatManager SendMessageOnToggleMethodName=OnToggle",
			"blackCurtainAnim: BoxCollider", "blackCurtainAnim: TweenAlpha _enabled=false eventReceiver=. callWhenFinished=EndStartAnim",
			"Quest_Guide: SimpleTargetFinder _key=Quest_Guide _target=Quest_Guide",
			"_questIconList0/readyIcon: TweenScale", "_questIconList0/waitIcon: TweenScale", "_questIconList0/clearIcon: TweenScale",
			"_questIconList0: LobbyQuestIcon readyIcon=_questIconList0/readyIcon waitIcon=_questIconList0/waitIcon clearIcon=_questIconList0/clearIcon", "_questIconList0: tk2dUIItem sendMessageTarget=_questIconList0 SendMessageOnClickMethodName=tk2dEvent_Click",
			"_questIconList1/readyIcon: TweenScale", "_questIconList1/waitIcon: TweenScale", "_questIconList1/clearIcon: TweenScale",
			"_questIconList1: LobbyQuestIcon readyIcon=_questIconList1/readyIcon waitIcon=_questIconList1/waitIcon clearIcon=_questIconList1/clearIcon", "_questIconList1: tk2dUIItem sendMessageTarget=_questIconList1 SendMessageOnClickMethodName=tk2dEvent_Click",
			"_questIconList2/readyIcon: TweenScale", "_questIconList2/waitIcon: TweenScale", "_questIconList2/clearIcon: TweenScale",
			"_questIconList2: LobbyQuestIcon readyIcon=_questIconList2/readyIcon waitIcon=_questIconList2/waitIcon clearIcon=_questIconList2/clearIcon", "_questIconList2: tk2dUIItem sendMessageTarget=_questIconList2 SendMessageOnClickMethodName=tk2dEvent_Click",
			"questPeriod/_progressIcon: TweenScale", "questPeriod/_hasRewardIcon: TweenScale",
			"questPeriod: PeriodQuestIcon _progressIcon=questPeriod/_progressIcon _hasRewardIcon=questPeriod/_hasRewardIcon",
			"questPeriod: tk2dUIItem sendMessageTarget=questPeriod SendMessageOnClickMethodName=OnClickDailyQuest",
			"GameStart_Guide: SimpleTargetFinder _key=GameStart_Guide _target=GameStart_Guide",
			"positions0: Transform _localPosition=-1100,0,0", "positions1: Transform _localPosition=-800,0,0", "positions2: Transform _localPosition=-500,0,0",
			"positions3: Transform _localPosition=-200,0,0", "positions4: Transform _localPosition=100,0,0", "positions5: Transform _localPosition=400,0,0",
			"positions6: Transform _localPosition=1850,0,0", "positions7: Transform _localPosition=2150,0,0", "positions8: Transform _localPosition=2450,0,0",
			"positions9: Transform _localPosition=700,0,0", "positions10: Transform _localPosition=-200,0,0",
			"playerInfoBar/startBtn: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_GoToBattle",
			"playerInfoBar/townBtn: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_GoToTown",
			"playerInfoBar/btnGroup/btnAlience: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Alience",
			"playerInfoBar/setting: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=OpenSetting",
			"positions4/btnForge: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_WeaponManage",
			"btnUnitManage: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_UnitManage", "btnWeaponManage_Ring: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_WeaponManage_Ring", "btnCostumeManage: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_CostumeManage", "btnDictionary: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Dictionary", "btnWeaponDictionary: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_WeaponDictionary", "btnLibrary: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Library", "btnCutsceneReview: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_CutsceneReview", "btnRune: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Rune", "btnSisterRoom: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_SisterRoom",
			"btnShop: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Shop", "btnStageSelect: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_StageSelect", "btnDungeonSelect: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_DungeonSelect", "btnSecretSelect: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_SecretSelect", "btnPractice: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Practice_Temp",
			"btnFriend: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Friend", "btnBakery: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Bakery",
			"btnQuest: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Quest",
			"btnPvP: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_PVPSelect", "btnSoul: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_Soul",
			"btnRaid: tk2dUIItem sendMessageTarget=. SendMessageOnClickMethodName=tk2dEvent_RaidSelect",
			"playerInfoBar/startBtn: MeshRenderer", "playerInfoBar/startBtn: SimpleTargetFinder _key=GameStart _target=playerInfoBar/startBtn",
			"btnStageSelect: MeshRenderer", "btnStageSelect: SimpleTargetFinder _key=EnterStory _target=btnStageSelect",
			// The lobby's contents, opened one by one by the tutorials, and what each tutorial's steps point at.
			"EnterStory_Guide: SimpleTargetFinder _key=EnterStory_Guide _target=EnterStory_Guide",
			"btnGipsy: MeshRenderer", "btnGipsy: SimpleTargetFinder _key=GipsyUIManager_Btn _target=btnGipsy",
			"btnPvP: MeshRenderer", "btnPvP: SimpleTargetFinder _key=PvPStart _target=btnPvP", "btnPvP/EnterPvP: SimpleTargetFinder _key=EnterPvP _target=btnPvP",
			"btnDungeonSelect: MeshRenderer", "btnDungeonSelect: SimpleTargetFinder _key=DungeonStart _target=btnDungeonSelect",
			"btnSecretSelect: MeshRenderer", "btnSecretSelect: SimpleTargetFinder _key=SecretBtn _target=btnSecretSelect",
			"btnShop: MeshRenderer", "btnShop: SimpleTargetFinder _key=Shop _target=btnShop",
			"btnBakery: MeshRenderer", "btnBakery: SimpleTargetFinder _key=Bakery _target=btnBakery",
			"positions4/btnForge: MeshRenderer", "positions4/btnForge: SimpleTargetFinder _key=Forge _target=positions4/btnForge",
			"btnRune: MeshRenderer", "btnRune: SimpleTargetFinder _key=Rune _target=btnRune",
			"btnSisterRoom: MeshRenderer", "btnSisterRoom: SimpleTargetFinder _key=SisterRoom _target=btnSisterRoom",
			"btnUnitManage: MeshRenderer", "btnUnitManage: SimpleTargetFinder _key=PartyManager _target=btnUnitManage",
			"playerInfoBar: PlayerInfoBar HonorLayer=playerInfoBar/HonorLayer IronLayer=playerInfoBar/IronLayer CrystalLayer=playerInfoBar/CrystalLayer",
			"playerInfoBar/HonorLayer: MeshRenderer", "playerInfoBar/HonorLayer: SimpleTargetFinder _key=PlayerInfoBar_Honor _target=playerInfoBar/HonorLayer",
			"playerInfoBar/IronLayer: MeshRenderer", "playerInfoBar/IronLayer: SimpleTargetFinder _key=PlayerInfoBar_Iron _target=playerInfoBar/IronLayer",
			"playerInfoBar/CrystalLayer: MeshRenderer", "playerInfoBar/CrystalLayer: SimpleTargetFinder _key=PlayerInfoBar_Powder _target=playerInfoBar/CrystalLayer",
			// The arrow a hero's draw scene stops at: the player pulls it (a tap, as the game reads the mouse).
			"gachaArrowAnim: SimpleInputEvent",
			"TopRankerStatue: TopRankerStatue", "TopRankerStatue: tk2dUIItem sendMessageTarget=TopRankerStatue SendMessageOnClickMethodName=tk2dEvent_ShowRanker SendMessageOnDownMethodName=tk2dEvent_OnDown SendMessageOnUpMethodName=tk2dEvent_OnUp" } },
		{ "battle", new[] {
			"SceneSharedObjectManager", "BattleSceneController", "BattleWorldManager", "ResourceManager", "SisterSkillHandler",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText",
			"BattleUI: BattleUiManager", "BattleUI/btnPause: tk2dSprite", "BattleUI/btnPause: BoxCollider size=60,60,10", "BattleUI/btnPause: Transform _localPosition=-420,280,-3000",
			"BattleUI/tmTopUI/ScoredChestUI: BattleScoredChestUI", "BattleUI/tmTopUI/EnemyInfo: EnemyInfoUIController go_buffs=BattleUI/tmTopUI/EnemyInfo/ATK,BattleUI/tmTopUI/EnemyInfo/DEF,BattleUI/tmTopUI/EnemyInfo/SPD",
			"BattleUI/tmTopUI/GoldUI: BattleGoldUI", "BattleUI/tmTopUI/GoldUI/sprGold: tk2dSprite", "BattleUI/tmTopUI/GoldUI/TGold: tk2dTextMesh", "BattleUI/tmTopUI/GoldUI/scorePos: Transform",
			"BattleUI/tmTopUI/EnemyInfo/ATK: Transform", "BattleUI/tmTopUI/EnemyInfo/DEF: Transform", "BattleUI/tmTopUI/EnemyInfo/SPD: Transform",
			"BattleUI/tmBottomUI/ActionBlockManager: ActionBlockManager", "BattleUI/tmBottomUI/ActionBlockManager/sprBack: tk2dSprite",
			"BattleUI/tmBottomUI/PartyInfoUI: PartyInfoUiController", "BattleUI/tmBottomUI/PartyInfoUI: tk2dSlicedSprite",
			"BattleUI/tmTopUI/sprFront: tk2dSprite",
			"BattleUI/AutoButton: AutoButton _activeLayer=BattleUI/AutoButton/_activeLayer _deactiveLayer=BattleUI/AutoButton/_deactiveLayer",
			"BattleUI/AutoButton/_deactiveLayer: tk2dUIItem sendMessageTarget=BattleUI/AutoButton SendMessageOnClickMethodName=tk2dEvent_OnActiveAuto",
			"BattleUI/AutoButton/_activeLayer: tk2dUIItem sendMessageTarget=BattleUI/AutoButton SendMessageOnClickMethodName=tk2dEvent_OnDeactiveAuto",
			"Result: BattleResultUIController",
			"Result/_battle/resultUnits0: ResultUnitInfo unit=-", "Result/_battle/resultUnits1: ResultUnitInfo unit=-", "Result/_battle/resultUnits2: ResultUnitInfo unit=-",
			"Result/_battle/bg: tk2dUIItem sendMessageTarget=Result/_battle SendMessageOnClickMethodName=BGClickEvent",
			// Each result button is locked by a cover in front of it, shown until the result frees the button (hides its Lock).
			"Result/_battle/btnLobby: tk2dUIItem sendMessageTarget=Result/_battle SendMessageOnClickMethodName=tk2dEvent_GoToLobby",
			"Result/_battle/btnLobby: BoxCollider size=160,50,10", "Result/_battle/btnLobby: Transform _localPosition=0,-250,0",
			"Result/_battle/btnLobby/Lock: BoxCollider size=160,50,10", "Result/_battle/btnLobby/Lock: Transform _localPosition=0,0,-10",
			"Result/_battle/btnNextStage: tk2dUIItem sendMessageTarget=Result/_battle SendMessageOnClickMethodName=tk2dEvent_NextStage",
			"Result/_battle/btnNextStage: BoxCollider size=160,50,10", "Result/_battle/btnNextStage: Transform _localPosition=200,-250,0",
			"Result/_battle/btnNextStage/Lock: BoxCollider size=160,50,10", "Result/_battle/btnNextStage/Lock: Transform _localPosition=0,0,-10",
			"Result/_battle/btnRestart: tk2dUIItem sendMessageTarget=Result/_battle SendMessageOnClickMethodName=tk2dEvent_Restart",
			"Result/_battle/btnRestart: BoxCollider size=160,50,10", "Result/_battle/btnRestart: Transform _localPosition=-200,-250,0",
			"Result/_battle/btnRestart/Lock: BoxCollider size=160,50,10", "Result/_battle/btnRestart/Lock: Transform _localPosition=0,0,-10",
			"Result/_dungeon: DungeonResultUIManager _unit=-",
			"Result/_dungeon/_star/s1: tk2dSprite", "Result/_dungeon/_star/s2: tk2dSprite", "Result/_dungeon/_star/s3: tk2dSprite", "Result/_dungeon/_star/s4: tk2dSprite", "Result/_dungeon/_star/s5: tk2dSprite", "Result/_dungeon/_star/s6: tk2dSprite", "Result/_dungeon/_star: StarSetting _stars=Result/_dungeon/_star/s1,Result/_dungeon/_star/s2,Result/_dungeon/_star/s3,Result/_dungeon/_star/s4,Result/_dungeon/_star/s5,Result/_dungeon/_star/s6",
			"Result/_dungeon/resultUnits0: ResultUnitInfo unit=-", "Result/_dungeon/resultUnits1: ResultUnitInfo unit=-", "Result/_dungeon/resultUnits2: ResultUnitInfo unit=-",
			"Result/_dungeon/bg: tk2dUIItem sendMessageTarget=Result/_dungeon SendMessageOnClickMethodName=BGClickEvent",
			"Result/_dungeon/btnLobby: tk2dUIItem sendMessageTarget=Result/_dungeon SendMessageOnClickMethodName=tk2dEvent_GoToLobby",
			"Result/_dungeon/btnLobby: BoxCollider size=160,50,10", "Result/_dungeon/btnLobby: Transform _localPosition=0,-250,0",
			"Result/_dungeon/btnLobby/Lock: BoxCollider size=160,50,10", "Result/_dungeon/btnLobby/Lock: Transform _localPosition=0,0,-10",
			"Result/_dungeon/btnNextStage: tk2dUIItem sendMessageTarget=Result/_dungeon SendMessageOnClickMethodName=tk2dEvent_NextStage",
			"Result/_dungeon/btnNextStage: BoxCollider size=160,50,10", "Result/_dungeon/btnNextStage: Transform _localPosition=200,-250,0",
			"Result/_dungeon/btnNextStage/Lock: BoxCollider size=160,50,10", "Result/_dungeon/btnNextStage/Lock: Transform _localPosition=0,0,-10",
			"Result/_dungeon/btnRestart: tk2dUIItem sendMessageTarget=Result/_dungeon SendMessageOnClickMethodName=tk2dEvent_Restart",
			"Result/_dungeon/btnRestart: BoxCollider size=160,50,10", "Result/_dungeon/btnRestart: Transform _localPosition=-200,-250,0",
			"Result/_dungeon/btnRestart/Lock: BoxCollider size=160,50,10", "Result/_dungeon/btnRestart/Lock: Transform _localPosition=0,0,-10",
			"Result/_secret/resultUnits0: ResultUnitInfo unit=-", "Result/_secret/resultUnits1: ResultUnitInfo unit=-", "Result/_secret/resultUnits2: ResultUnitInfo unit=-",
			"Result/_secret/bigResultChest: ResultChest isFixedReward=true chestCollider=Result/_secret/bigResultChest", "Result/_secret/bigResultChest: BoxCollider size=80,80,10",
			"Result/_secret/bigResultChest: tk2dUIItem sendMessageTarget=Result/_secret/bigResultChest SendMessageOnClickMethodName=OpenChest",
			"Result/_secret/bg: tk2dUIItem sendMessageTarget=Result/_secret SendMessageOnClickMethodName=BGClickEvent",
			"Result/_secret/btnLobby: tk2dUIItem sendMessageTarget=Result/_secret SendMessageOnClickMethodName=tk2dEvent_GoToLobby",
			"Result/_secret/btnLobby: BoxCollider size=160,50,10", "Result/_secret/btnLobby: Transform _localPosition=0,-250,0",
			"Result/_secret/btnLobby/Lock: BoxCollider size=160,50,10", "Result/_secret/btnLobby/Lock: Transform _localPosition=0,0,-10",
			"Result/_secret/btnNextStage: tk2dUIItem sendMessageTarget=Result/_secret SendMessageOnClickMethodName=tk2dEvent_NextStage",
			"Result/_secret/btnNextStage: BoxCollider size=160,50,10", "Result/_secret/btnNextStage: Transform _localPosition=200,-250,0",
			"Result/_secret/btnNextStage/Lock: BoxCollider size=160,50,10", "Result/_secret/btnNextStage/Lock: Transform _localPosition=0,0,-10",
			"Result/_secret/btnRestart: tk2dUIItem sendMessageTarget=Result/_secret SendMessageOnClickMethodName=tk2dEvent_Restart",
			"Result/_secret/btnRestart: BoxCollider size=160,50,10", "Result/_secret/btnRestart: Transform _localPosition=-200,-250,0",
			"Result/_secret/btnRestart/Lock: BoxCollider size=160,50,10", "Result/_secret/btnRestart/Lock: Transform _localPosition=0,0,-10" } },
		{ "pvp", new[] {
			"SceneSharedObjectManager", "PvPSceneController", "PvPWorldManager", "ResourceManager", "SisterSkillHandler",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText",
			"BattleUI: BattleUiManager", "BattleUI/BotActionBlockManager: BotActionBlockManager", "BattleUI/btnPause: tk2dSprite", "BattleUI/btnPause: BoxCollider size=60,60,10", "BattleUI/btnPause: Transform _localPosition=-420,280,-3000",
			"BattleUI/tmTopUI/ScoredChestUI: BattleScoredChestUI",
			"BattleUI/tmTopUI/GoldUI: BattleGoldUI", "BattleUI/tmTopUI/GoldUI/sprGold: tk2dSprite", "BattleUI/tmTopUI/GoldUI/TGold: tk2dTextMesh", "BattleUI/tmTopUI/GoldUI/scorePos: Transform",
			"BattleUI/tmBottomUI/ActionBlockManager: ActionBlockManager", "BattleUI/tmBottomUI/ActionBlockManager/sprBack: tk2dSprite" } },
		{ "rpvp", new[] {
			"SceneSharedObjectManager", "RPvPSceneController", "RPvPWorldManager", "ResourceManager", "SisterSkillHandler",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText",
			"BattleUI: BattleUiManager", "BattleUI/btnPause: tk2dSprite", "BattleUI/btnPause: BoxCollider size=60,60,10", "BattleUI/btnPause: Transform _localPosition=-420,280,-3000",
			"BattleUI/tmTopUI/ScoredChestUI: BattleScoredChestUI",
			"BattleUI/tmTopUI/GoldUI: BattleGoldUI", "BattleUI/tmTopUI/GoldUI/sprGold: tk2dSprite", "BattleUI/tmTopUI/GoldUI/TGold: tk2dTextMesh", "BattleUI/tmTopUI/GoldUI/scorePos: Transform",
			"BattleUI/tmBottomUI/ActionBlockManager: ActionBlockManager", "BattleUI/tmBottomUI/ActionBlockManager/sprBack: tk2dSprite",
			"RPvPResult: RPvPResultUIManager", "RPvPResult/btnConfirm: tk2dUIItem sendMessageTarget=RPvPResult SendMessageOnClickMethodName=Btn_Confirm",
			"RPvPResult/_myStars0/s1: tk2dSprite", "RPvPResult/_myStars0/s2: tk2dSprite", "RPvPResult/_myStars0/s3: tk2dSprite", "RPvPResult/_myStars0/s4: tk2dSprite", "RPvPResult/_myStars0/s5: tk2dSprite", "RPvPResult/_myStars0/s6: tk2dSprite", "RPvPResult/_myStars0: StarSetting _stars=RPvPResult/_myStars0/s1,RPvPResult/_myStars0/s2,RPvPResult/_myStars0/s3,RPvPResult/_myStars0/s4,RPvPResult/_myStars0/s5,RPvPResult/_myStars0/s6",
			"RPvPResult/_myStars1/s1: tk2dSprite", "RPvPResult/_myStars1/s2: tk2dSprite", "RPvPResult/_myStars1/s3: tk2dSprite", "RPvPResult/_myStars1/s4: tk2dSprite", "RPvPResult/_myStars1/s5: tk2dSprite", "RPvPResult/_myStars1/s6: tk2dSprite", "RPvPResult/_myStars1: StarSetting _stars=RPvPResult/_myStars1/s1,RPvPResult/_myStars1/s2,RPvPResult/_myStars1/s3,RPvPResult/_myStars1/s4,RPvPResult/_myStars1/s5,RPvPResult/_myStars1/s6",
			"RPvPResult/_myStars2/s1: tk2dSprite", "RPvPResult/_myStars2/s2: tk2dSprite", "RPvPResult/_myStars2/s3: tk2dSprite", "RPvPResult/_myStars2/s4: tk2dSprite", "RPvPResult/_myStars2/s5: tk2dSprite", "RPvPResult/_myStars2/s6: tk2dSprite", "RPvPResult/_myStars2: StarSetting _stars=RPvPResult/_myStars2/s1,RPvPResult/_myStars2/s2,RPvPResult/_myStars2/s3,RPvPResult/_myStars2/s4,RPvPResult/_myStars2/s5,RPvPResult/_myStars2/s6",
			"RPvPResult/_friendStars0/s1: tk2dSprite", "RPvPResult/_friendStars0/s2: tk2dSprite", "RPvPResult/_friendStars0/s3: tk2dSprite", "RPvPResult/_friendStars0/s4: tk2dSprite", "RPvPResult/_friendStars0/s5: tk2dSprite", "RPvPResult/_friendStars0/s6: tk2dSprite", "RPvPResult/_friendStars0: StarSetting _stars=RPvPResult/_friendStars0/s1,RPvPResult/_friendStars0/s2,RPvPResult/_friendStars0/s3,RPvPResult/_friendStars0/s4,RPvPResult/_friendStars0/s5,RPvPResult/_friendStars0/s6",
			"RPvPResult/_friendStars1/s1: tk2dSprite", "RPvPResult/_friendStars1/s2: tk2dSprite", "RPvPResult/_friendStars1/s3: tk2dSprite", "RPvPResult/_friendStars1/s4: tk2dSprite", "RPvPResult/_friendStars1/s5: tk2dSprite", "RPvPResult/_friendStars1/s6: tk2dSprite", "RPvPResult/_friendStars1: StarSetting _stars=RPvPResult/_friendStars1/s1,RPvPResult/_friendStars1/s2,RPvPResult/_friendStars1/s3,RPvPResult/_friendStars1/s4,RPvPResult/_friendStars1/s5,RPvPResult/_friendStars1/s6",
			"RPvPResult/_friendStars2/s1: tk2dSprite", "RPvPResult/_friendStars2/s2: tk2dSprite", "RPvPResult/_friendStars2/s3: tk2dSprite", "RPvPResult/_friendStars2/s4: tk2dSprite", "RPvPResult/_friendStars2/s5: tk2dSprite", "RPvPResult/_friendStars2/s6: tk2dSprite", "RPvPResult/_friendStars2: StarSetting _stars=RPvPResult/_friendStars2/s1,RPvPResult/_friendStars2/s2,RPvPResult/_friendStars2/s3,RPvPResult/_friendStars2/s4,RPvPResult/_friendStars2/s5,RPvPResult/_friendStars2/s6" } },
		{ "Raid", new[] {
			"SceneSharedObjectManager", "RaidSceneController", "RaidWorldManager", "ResourceManager", "SisterSkillHandler",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText",
			"BattleUI: BattleUiManager", "BattleUI/BotActionBlockManager: BotActionBlockManager", "BattleUI/btnPause: tk2dSprite", "BattleUI/btnPause: BoxCollider size=60,60,10", "BattleUI/btnPause: Transform _localPosition=-420,280,-3000",
			"BattleUI/tmTopUI/ScoredChestUI: BattleScoredChestUI", "BattleUI/tmTopUI/EnemyInfo: EnemyInfoUIController go_buffs=BattleUI/tmTopUI/EnemyInfo/ATK,BattleUI/tmTopUI/EnemyInfo/DEF,BattleUI/tmTopUI/EnemyInfo/SPD",
			"BattleUI/tmTopUI/EnemyInfo/ATK: Transform", "BattleUI/tmTopUI/EnemyInfo/DEF: Transform", "BattleUI/tmTopUI/EnemyInfo/SPD: Transform",
			"BattleUI/tmTopUI/GoldUI: BattleGoldUI", "BattleUI/tmTopUI/GoldUI/sprGold: tk2dSprite", "BattleUI/tmTopUI/GoldUI/TGold: tk2dTextMesh", "BattleUI/tmTopUI/GoldUI/scorePos: Transform",
			"BattleUI/tmBottomUI/ActionBlockManager: ActionBlockManager", "BattleUI/tmBottomUI/ActionBlockManager/sprBack: tk2dSprite",
			"RaidResult: RaidResultManager", "RaidResult/_myCrown: MeshRenderer", "RaidResult/_friendCrown: MeshRenderer", "RaidResult/_shareToggleBtn/onStateGO: tk2dSlicedSprite",
			"RaidResult/_myStarts0/s1: tk2dSprite", "RaidResult/_myStarts0/s2: tk2dSprite", "RaidResult/_myStarts0/s3: tk2dSprite", "RaidResult/_myStarts0/s4: tk2dSprite", "RaidResult/_myStarts0/s5: tk2dSprite", "RaidResult/_myStarts0/s6: tk2dSprite", "RaidResult/_myStarts0: StarSetting _stars=RaidResult/_myStarts0/s1,RaidResult/_myStarts0/s2,RaidResult/_myStarts0/s3,RaidResult/_myStarts0/s4,RaidResult/_myStarts0/s5,RaidResult/_myStarts0/s6",
			"RaidResult/_myStarts1/s1: tk2dSprite", "RaidResult/_myStarts1/s2: tk2dSprite", "RaidResult/_myStarts1/s3: tk2dSprite", "RaidResult/_myStarts1/s4: tk2dSprite", "RaidResult/_myStarts1/s5: tk2dSprite", "RaidResult/_myStarts1/s6: tk2dSprite", "RaidResult/_myStarts1: StarSetting _stars=RaidResult/_myStarts1/s1,RaidResult/_myStarts1/s2,RaidResult/_myStarts1/s3,RaidResult/_myStarts1/s4,RaidResult/_myStarts1/s5,RaidResult/_myStarts1/s6",
			"RaidResult/_myStarts2/s1: tk2dSprite", "RaidResult/_myStarts2/s2: tk2dSprite", "RaidResult/_myStarts2/s3: tk2dSprite", "RaidResult/_myStarts2/s4: tk2dSprite", "RaidResult/_myStarts2/s5: tk2dSprite", "RaidResult/_myStarts2/s6: tk2dSprite", "RaidResult/_myStarts2: StarSetting _stars=RaidResult/_myStarts2/s1,RaidResult/_myStarts2/s2,RaidResult/_myStarts2/s3,RaidResult/_myStarts2/s4,RaidResult/_myStarts2/s5,RaidResult/_myStarts2/s6",
			"RaidResult/_friendStarts0/s1: tk2dSprite", "RaidResult/_friendStarts0/s2: tk2dSprite", "RaidResult/_friendStarts0/s3: tk2dSprite", "RaidResult/_friendStarts0/s4: tk2dSprite", "RaidResult/_friendStarts0/s5: tk2dSprite", "RaidResult/_friendStarts0/s6: tk2dSprite", "RaidResult/_friendStarts0: StarSetting _stars=RaidResult/_friendStarts0/s1,RaidResult/_friendStarts0/s2,RaidResult/_friendStarts0/s3,RaidResult/_friendStarts0/s4,RaidResult/_friendStarts0/s5,RaidResult/_friendStarts0/s6",
			"RaidResult/_friendStarts1/s1: tk2dSprite", "RaidResult/_friendStarts1/s2: tk2dSprite", "RaidResult/_friendStarts1/s3: tk2dSprite", "RaidResult/_friendStarts1/s4: tk2dSprite", "RaidResult/_friendStarts1/s5: tk2dSprite", "RaidResult/_friendStarts1/s6: tk2dSprite", "RaidResult/_friendStarts1: StarSetting _stars=RaidResult/_friendStarts1/s1,RaidResult/_friendStarts1/s2,RaidResult/_friendStarts1/s3,RaidResult/_friendStarts1/s4,RaidResult/_friendStarts1/s5,RaidResult/_friendStarts1/s6",
			"RaidResult/_friendStarts2/s1: tk2dSprite", "RaidResult/_friendStarts2/s2: tk2dSprite", "RaidResult/_friendStarts2/s3: tk2dSprite", "RaidResult/_friendStarts2/s4: tk2dSprite", "RaidResult/_friendStarts2/s5: tk2dSprite", "RaidResult/_friendStarts2/s6: tk2dSprite", "RaidResult/_friendStarts2: StarSetting _stars=RaidResult/_friendStarts2/s1,RaidResult/_friendStarts2/s2,RaidResult/_friendStarts2/s3,RaidResult/_friendStarts2/s4,RaidResult/_friendStarts2/s5,RaidResult/_friendStarts2/s6",
			"RaidResult/_btnConfirm: tk2dUIItem sendMessageTarget=RaidResult SendMessageOnClickMethodName=ButtonConfirm",
			"RaidResult/_btnDetail: tk2dUIItem sendMessageTarget=RaidResult SendMessageOnClickMethodName=ButtonDetail",
			"RaidResult/_btnRequestFriend: tk2dUIItem sendMessageTarget=RaidResult SendMessageOnClickMethodName=tk2dEvent_RequestFriend" } },
		{ "Practice", new[] {
			"SceneSharedObjectManager", "PracticeSceneController", "PracticeWorldManager", "ResourceManager", "SisterSkillHandler",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText",
			"BattleUI: BattleUiManager", "BattleUI/btnPause: tk2dSprite", "BattleUI/btnPause: BoxCollider size=60,60,10", "BattleUI/btnPause: Transform _localPosition=-420,280,-3000",
			"BattleUI/tmTopUI/ScoredChestUI: BattleScoredChestUI", "BattleUI/tmTopUI/DPSMeters: DPSMeters",
			"BattleUI/tmBottomUI/PartyInfoUI: PartyInfoUiController", "BattleUI/tmBottomUI/PartyInfoUI: tk2dSlicedSprite",
			"BattleUI/PracticeButton: PractiveButton", "BattleUI/PracticeButton/btnSkill: tk2dUIItem sendMessageTarget=BattleUI/PracticeButton SendMessageOnClickMethodName=OnPractiveSkillUI",
			"BattleUI/PracticeButton/btnWeapon: tk2dUIItem sendMessageTarget=BattleUI/PracticeButton SendMessageOnClickMethodName=OnEquipLegendaryWeapon",
			"BattleUI/tmTopUI/GoldUI: BattleGoldUI", "BattleUI/tmTopUI/GoldUI/sprGold: tk2dSprite", "BattleUI/tmTopUI/GoldUI/TGold: tk2dTextMesh", "BattleUI/tmTopUI/GoldUI/scorePos: Transform",
			"BattleUI/tmBottomUI/ActionBlockManager: ActionBlockManager", "BattleUI/tmBottomUI/ActionBlockManager/sprBack: tk2dSprite" } },
		{ "Soul", new[] {
			"SceneSharedObjectManager", "SoulSceneController", "SoulWorldManager", "ResourceManager", "SisterSkillHandler",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText",
			"BattleUI: BattleUiManager", "BattleUI/BotActionBlockManager: BotActionBlockManager", "BattleUI/btnPause: tk2dSprite", "BattleUI/btnPause: BoxCollider size=60,60,10", "BattleUI/btnPause: Transform _localPosition=-420,280,-3000",
			"BattleUI/tmTopUI/ScoredChestUI: BattleScoredChestUI", "BattleUI/tmTopUI/EnemyInfo: EnemyInfoUIController go_buffs=BattleUI/tmTopUI/EnemyInfo/ATK,BattleUI/tmTopUI/EnemyInfo/DEF,BattleUI/tmTopUI/EnemyInfo/SPD",
			"BattleUI/tmTopUI/EnemyInfo/ATK: Transform", "BattleUI/tmTopUI/EnemyInfo/DEF: Transform", "BattleUI/tmTopUI/EnemyInfo/SPD: Transform",
			"BattleUI/tmTopUI/GoldUI: BattleGoldUI", "BattleUI/tmTopUI/GoldUI/sprGold: tk2dSprite", "BattleUI/tmTopUI/GoldUI/TGold: tk2dTextMesh", "BattleUI/tmTopUI/GoldUI/scorePos: Transform",
			"BattleUI/tmBottomUI/ActionBlockManager: ActionBlockManager", "BattleUI/tmBottomUI/ActionBlockManager/sprBack: tk2dSprite",
			"SoulResult: SoulResultUIManager _unit=-",
			"SoulResult/_star/s1: tk2dSprite", "SoulResult/_star/s2: tk2dSprite", "SoulResult/_star/s3: tk2dSprite", "SoulResult/_star/s4: tk2dSprite", "SoulResult/_star/s5: tk2dSprite", "SoulResult/_star/s6: tk2dSprite", "SoulResult/_star: StarSetting _stars=SoulResult/_star/s1,SoulResult/_star/s2,SoulResult/_star/s3,SoulResult/_star/s4,SoulResult/_star/s5,SoulResult/_star/s6",
			"SoulResult/resultUnits0: ResultUnitInfo unit=-", "SoulResult/resultUnits1: ResultUnitInfo unit=-", "SoulResult/resultUnits2: ResultUnitInfo unit=-",
			"SoulResult/bg: tk2dUIItem sendMessageTarget=SoulResult SendMessageOnClickMethodName=BGClickEvent",
			"SoulResult/btnLobby: tk2dUIItem sendMessageTarget=SoulResult SendMessageOnClickMethodName=tk2dEvent_GoToLobby",
			"SoulResult/btnLobby/ButtonGraphicDown: tk2dSlicedSprite", "SoulResult/btnLobby/ButtonGraphicUp: tk2dSlicedSprite", "SoulResult/btnLobby/Lock: tk2dSlicedSprite",
			"SoulResult/btnLobby: BoxCollider size=160,50,10", "SoulResult/btnLobby/Lock: BoxCollider size=160,50,10", "SoulResult/btnLobby/Lock: Transform _localPosition=0,0,-10",
			"SoulResult/btnRestart: tk2dUIItem sendMessageTarget=SoulResult SendMessageOnClickMethodName=tk2dEvent_Retry",
			"SoulResult/btnNextStage: tk2dUIItem sendMessageTarget=SoulResult SendMessageOnClickMethodName=tk2dEvent_GoToNextStage" } },
		{ "threewaves", new[] {
			"SceneSharedObjectManager", "TWSceneController", "TWWorldManager", "ResourceManager", "SisterSkillHandler",
			"BattleUI/BotActionBlockManager: BotActionBlockManager",
			"BattleUI/tmTopUI/TopTime: TWTopTimeUIManager _sprTimes=BattleUI/tmTopUI/TopTime/t0,BattleUI/tmTopUI/TopTime/t1,BattleUI/tmTopUI/TopTime/t2",
			"BattleUI/tmTopUI/TopTime/t0: tk2dSprite", "BattleUI/tmTopUI/TopTime/t1: tk2dSprite", "BattleUI/tmTopUI/TopTime/t2: tk2dSprite",
			"BattleUI/tmTopUI/OwnGuardian: TWGuardianInfoUI _isOwner=true", "BattleUI/tmTopUI/EnemyGuardian: TWGuardianInfoUI _isOwner=false",
			"BattleUI/PartyChange: TWPartyChange _goLock=BattleUI/PartyChange/_goLock", "BattleUI/PartyChange/_goLock: BoxCollider",
			"BattleUI/PartyChange/btnChange: tk2dUIItem sendMessageTarget=BattleUI/PartyChange SendMessageOnClickMethodName=BtnChange",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText",
			"BattleUI: BattleUiManager", "BattleUI/btnPause: tk2dSprite", "BattleUI/btnPause: BoxCollider size=60,60,10", "BattleUI/btnPause: Transform _localPosition=-420,280,-3000",
			"BattleUI/tmTopUI/ScoredChestUI: BattleScoredChestUI",
			"BattleUI/tmTopUI/GoldUI: BattleGoldUI", "BattleUI/tmTopUI/GoldUI/sprGold: tk2dSprite", "BattleUI/tmTopUI/GoldUI/TGold: tk2dTextMesh", "BattleUI/tmTopUI/GoldUI/scorePos: Transform",
			"BattleUI/tmBottomUI/ActionBlockManager: ActionBlockManager", "BattleUI/tmBottomUI/ActionBlockManager/sprBack: tk2dSprite" } },
		// The server build's scenes (host --server): the lobby server and a game server of real-time matches.
		{ "MultiLobbyServer", new[] {
			"LANDERA.Multi.ServerRegistryManager _type=Multi", "LANDERA.Multi.ServerSetting", "LANDERA.Multi.LoadBalancer",
			"LANDERA.Multi.MultiLobby _proxyPrefab=@Multi/MultiLobbyProxy _ownerPrefab=@Multi/MultiLobbyServer" } },
		{ "MultiGameServer", new[] { "LANDERA.Multi.ServerSetting", "LANDERA.Multi.MultiLogicManager _proxyPrefab=@Multi/RPCProxy _serverPrefab=@Multi/RPCServer" } },
	};

	/// <summary>The game's components on a scene's main camera, besides every scene's camera parts.</summary>
	public static readonly Dictionary<string, Type[]> CameraParts = new Dictionary<string, Type[]>
	{
		{ "battle", new[] { typeof(ScreenHelper), typeof(MovingCamera), typeof(CameraTouchHelper) } },
		{ "Practice", new[] { typeof(ScreenHelper), typeof(MovingCamera), typeof(CameraTouchHelper) } },
		{ "pvp", new[] { typeof(ScreenHelper), typeof(MovingCamera), typeof(CameraTouchHelper) } },
		{ "rpvp", new[] { typeof(ScreenHelper), typeof(MovingCamera), typeof(CameraTouchHelper) } },
		{ "Raid", new[] { typeof(ScreenHelper), typeof(MovingCamera), typeof(CameraTouchHelper) } },
		{ "Soul", new[] { typeof(ScreenHelper), typeof(MovingCamera), typeof(CameraTouchHelper) } },
		{ "threewaves", new[] { typeof(ScreenHelper), typeof(MovingCamera), typeof(CameraTouchHelper) } },
		{ "title", new[] { typeof(CameraTouchHelper) } },
		{ "UI_Home", new[] { typeof(CameraTouchHelper) } },
	};

	/// <summary>The scenes built so far, in order; the last one is the current scene.</summary>
	public static readonly List<string> Loaded = new List<string>();

	/// <summary>
	/// Null until the first Build. Nothing shown removes entries from Loaded, so repeated loads
	/// stack up. For example, UI_Home, then battle, then UI_Home leaves three entries, and Current
	/// is UI_Home.
	/// </summary>
	public static string Current { get { return Loaded.Count > 0 ? Loaded[Loaded.Count - 1] : null; } }

	/// <summary>The engine's scene builder: makes the named scene's camera and root object.</summary>
	public static void Build(string name)
	{
		// Logs every build, repeats included.
		Console.WriteLine("[host] scene loaded: {0}", name);
		// The name is added before anything is built, so components created below already see this
		// scene as Current.
		Loaded.Add(name);
		// The camera is made first, so a camera tagged MainCamera exists while the scene's
		// components are created.
		GameObject camera = BuildCamera();
		// Roots[name] is the array of prefab lines for this scene, given to EngineHost together
		// with the scene name.
		EngineHost.Build(name, Roots[name]);
		// Camera parts come last, after every root component has been created.
		AddCameraParts(name, camera);
	}

	/// <summary>Every scene's main camera: a tk2d camera whose UIScreenHelper fits the UI to the screen, and the tk2d UI manager whose mouse (a finger) taps the scene's items.</summary>
	static GameObject BuildCamera()
	{
		// Creates one object named "Main Camera" carrying a Camera, a tk2dCamera and a
		// tk2dUIManager, in that order.
		GameObject camera = EngineHost.Build("Main Camera", typeof(Camera), typeof(tk2dCamera), typeof(tk2dUIManager));
		// The tag is what Unity's Camera.main looks for, so code reading Camera.main gets this
		// camera.
		camera.tag = "MainCamera";
		// Added after the three parts above, so UIScreenHelper is created once they exist.
		camera.AddComponent<UIScreenHelper>();
		return camera;
	}

	/// <summary>
	/// The scene's own parts of its main camera, added after the scene's objects (so they run after
	/// them each frame); a battle's camera stands back from the world, so the UI layers in front of
	/// it are in view.
	/// </summary>
	static void AddCameraParts(string name, GameObject camera)
	{
		Type[] parts;
		// Scenes without an entry, such as Logo, the loader and the two Multi scenes, keep the
		// shared camera unchanged.
		if (!CameraParts.TryGetValue(name, out parts)) return;
		// The battle-type scenes are exactly those whose part list contains MovingCamera. For them
		// the camera is placed at z -5000 before any part is added.
		if (Array.IndexOf(parts, typeof(MovingCamera)) >= 0) camera.transform.position = new Vector3(0f, 0f, -5000f);
		// The lobby's popups stand 2000 apart from z -2000 on, behind the camera, and its front popups 3000 past the near
		// plane: the lobby's camera sees from far behind it, so a tap's ray (from the near plane) reaches them all, front ones first.
		if (name == "UI_Home") camera.GetComponent<Camera>().nearClipPlane = -20000f;
		// Parts are added in array order. For battle this is ScreenHelper, MovingCamera and then
		// CameraTouchHelper; title and UI_Home get only CameraTouchHelper.
		foreach (Type part in parts) camera.AddComponent(part);
	}
}

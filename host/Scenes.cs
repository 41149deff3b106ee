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
	public static readonly Dictionary<string, string[]> Roots = new Dictionary<string, string[]>
	{
		{ "Logo", new[] { "GlobalInitializer", "LSHSPController", "NetCommunicator", "LogoSceneController" } },
		{ GlobalSceneManager.kLOADER_SCENE_NAME, new[] { "LoaderSceneController" } },
		{ "title", new[] { "SceneSharedObjectManager", "ResourceManager", "TitleSceneController", "tmBG: MeshRenderer", "tapToStart: BoxCollider" } },
		{ "UI_Home", new[] {
			"SceneSharedObjectManager", "ResourceManager", "PlayerInfoBar", "BakeryManager", "QuestUIController", "LobbyUIManager",
			"btnGroup: TweenPosition", "btnStage: TweenPosition", "setting: TweenPosition", "startBtn: TweenPosition", "townBtn: TweenPosition",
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
			"GameStart_Guide: SimpleTargetFinder _key=GameStart_Guide _target=GameStart_Guide" } },
		{ "battle", new[] { "BattleSceneController" } },
		{ "pvp", new[] {
			"SceneSharedObjectManager", "ResourceManager", "PvPSceneController", "PvPWorldManager",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText" } },
		{ "rpvp", new[] {
			"SceneSharedObjectManager", "ResourceManager", "RPvPSceneController", "RPvPWorldManager",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText" } },
		{ "Raid", new[] {
			"SceneSharedObjectManager", "ResourceManager", "RaidSceneController", "RaidWorldManager",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText" } },
		{ "Practice", new[] { "PracticeSceneController" } },
		{ "Soul", new[] {
			"SceneSharedObjectManager", "ResourceManager", "SoulSceneController", "SoulWorldManager",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText" } },
		{ "threewaves", new[] {
			"SceneSharedObjectManager", "ResourceManager", "TWSceneController", "TWWorldManager",
			"tmStageTransition/sprBlackCurtain: tk2dSprite", "tmStageTransition/lblSmall: DynamicText", "tmStageTransition/lblLarge: DynamicText" } },
	};

	/// <summary>The scenes built so far, in order; the last one is the current scene.</summary>
	public static readonly List<string> Loaded = new List<string>();

	public static string Current { get { return Loaded.Count > 0 ? Loaded[Loaded.Count - 1] : null; } }

	/// <summary>The engine's scene builder: makes the named scene's camera and root object.</summary>
	public static void Build(string name)
	{
		Console.WriteLine("[host] scene loaded: {0}", name);
		Loaded.Add(name);
		BuildCamera();
		EngineHost.Build(name, Roots[name]);
	}

	/// <summary>Every scene's main camera: a tk2d camera whose UIScreenHelper fits the UI to the screen.</summary>
	static void BuildCamera()
	{
		GameObject camera = EngineHost.Build("Main Camera", typeof(Camera), typeof(tk2dCamera));
		camera.tag = "MainCamera";
		camera.AddComponent<UIScreenHelper>();
	}
}

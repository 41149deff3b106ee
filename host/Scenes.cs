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
			"SceneSharedObjectManager", "ResourceManager", "BakeryManager", "QuestUIController", "LobbyUIManager",
			"playerInfoBar: PlayerInfoBar", "playerInfoBar/btnGroup: TweenPosition", "playerInfoBar/btnStage: TweenPosition", "playerInfoBar/setting: TweenPosition",
			"playerInfoBar/startBtn: TweenPosition", "playerInfoBar/townBtn: TweenPosition",
			"positions2/2_btn_Rune/Ani_RuneBook: tk2dUISpriteAnimator", "positions2/2_btn_Rune/fx_RUNE: Animation",
			"Quest_Guide: SimpleTargetFinder _key=Quest_Guide _target=Quest_Guide",
			"GameStart_Guide: SimpleTargetFinder _key=GameStart_Guide _target=GameStart_Guide" } },
		{ "battle", new[] { "BattleSceneController" } },
		{ "pvp", new[] { "PvPSceneController" } },
		{ "rpvp", new[] { "RPvPSceneController" } },
		{ "Raid", new[] { "RaidSceneController" } },
		{ "Practice", new[] { "PracticeSceneController" } },
		{ "Soul", new[] { "SoulSceneController" } },
		{ "threewaves", new[] { "TWSceneController" } },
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

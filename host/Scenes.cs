using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scenes, as the engine would load them: one root object holding the game's controller for
/// that scene (scene files themselves are engine assets and are not written).
/// </summary>
public static class Scenes
{
	public static readonly Dictionary<string, Type[]> Roots = new Dictionary<string, Type[]>
	{
		{ "Logo", new[] { typeof(GlobalInitializer), typeof(LSHSPController), typeof(NetCommunicator), typeof(LogoSceneController) } },
		{ GlobalSceneManager.kLOADER_SCENE_NAME, new[] { typeof(LoaderSceneController) } },
		{ "title", new[] { typeof(SceneSharedObjectManager), typeof(ResourceManager), typeof(TitleSceneController) } },
		{ "UI_Home", new[] { typeof(SceneSharedObjectManager), typeof(ResourceManager), typeof(LobbyUIManager) } },
		{ "battle", new[] { typeof(BattleSceneController) } },
		{ "pvp", new[] { typeof(PvPSceneController) } },
		{ "rpvp", new[] { typeof(RPvPSceneController) } },
		{ "Raid", new[] { typeof(RaidSceneController) } },
		{ "Practice", new[] { typeof(PracticeSceneController) } },
		{ "Soul", new[] { typeof(SoulSceneController) } },
		{ "threewaves", new[] { typeof(TWSceneController) } },
	};

	/// <summary>The scenes built so far, in order; the last one is the current scene.</summary>
	public static readonly List<string> Loaded = new List<string>();

	public static string Current { get { return Loaded.Count > 0 ? Loaded[Loaded.Count - 1] : null; } }

	/// <summary>The engine's scene builder: makes the named scene's root object.</summary>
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

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// The tutorials, each as a new player meets it: a guest who has not seen it, at the stage where it plays, who
/// taps through each talk, taps what the guide points at and confirms each message, to its end.
/// </summary>
[Collection("game")]
public class TutorialTests
{
	readonly Game _game;

	public TutorialTests(Game game) { _game = game; }

	/// <summary>A guest of this machine no other test signs in as.</summary>
	const int kTutorialGuest = 5;

	/// <summary>
	/// The server's answers about the tutorial guest (chosen by its player id): at the story's stage of that
	/// number, hard mode closed, every cutscene of the sheet seen but the one played, the opening (a tap to start waits past it) and those
	/// <paramref name="unseen"/> names. <paramref name="player"/> changes its player info. Returns the files written.
	/// </summary>
	static List<string> WritePlayer(string id, int stage, Func<string, string> player = null, params string[] unseen)
	{
		int guest = HSPCore.Guest;
		HSPCore.Guest = kTutorialGuest;
		long member = HSPCore.GuestMemberNo;
		HSPCore.Guest = guest;
		string actions = Path.Combine(AppContext.BaseDirectory, "data", "actions");
		string seen = string.Join(", ", LocalDatabase.Shared.GetDefinitions<CutsceneData>().Select(c => c.ID).Where(c => c != id && c != "SQ_00" && !unseen.Contains(c)).Select(c => "\"" + c + "\""));
		List<string> files = new List<string>();
		foreach (string action in new[] { "get_playerinfo", "get_simpleplayerinfo", "get_playercutscene" })
		{
			Directory.CreateDirectory(Path.Combine(actions, action));
			string file = Path.Combine(actions, action, "playerid=" + member + ".json");
			string answer = action == "get_playercutscene" ? "{ \"playercutscene\": [ " + seen + " ] }"
				: File.ReadAllText(Path.Combine(actions, action + ".json")).Replace("\"playable_stage\": 1", "\"playable_stage\": " + stage)
					.Replace("\"hardmodable_chapter\": 1", "\"hardmodable_chapter\": 0").Replace("\"hardmodable_stage\": 1", "\"hardmodable_stage\": 0");
			File.WriteAllText(file, action == "get_playerinfo" && player != null ? player(answer) : answer);
			files.Add(file);
		}
		return files;
	}

	/// <summary>The tutorial is over: recorded, no guide left, input and the popups' exit button back on.</summary>
	static bool Ended(string id)
	{
		return PlayerCutsceneData.Contains(id) && !Cutscene.Meta.Methods.IsPlayingTutorial && tk2dUIManager.Instance.InputEnabled
			&& PopupUIManager.Shared.ExitButtonEnable && !UnityEngine.Object.FindObjectsOfType<MetaTutorialEventBox>().Any(b => b.gameObject.activeInHierarchy)
			&& MessageBox() == null;
	}

	/// <summary>
	/// Plays the tutorial on as the player does until it ends: taps through the talk on top, taps the guide box
	/// once it takes input, confirms the message box. Returns the lines the talks showed.
	/// </summary>
	static List<string> PlayThrough(string id)
	{
		List<string> lines = new List<string>();
		for (int frame = 0; frame < 6000 && !Ended(id); frame++)
		{
			if (Top == PopupType.Dialogue)
			{
				lines.AddRange(StoryTests.TapThrough(PopupUIManager.Shared.PopupPool[PopupType.Dialogue].GetComponent<DialogueManager>()));
				continue;
			}
			if (tk2dUIManager.Instance.InputEnabled)
			{
				MetaTutorialEventBox box = UnityEngine.Object.FindObjectsOfType<MetaTutorialEventBox>().LastOrDefault(b => b.gameObject.activeInHierarchy);
				if (box != null && TryPress(box, "OnClick"))
				{
					EngineHost.Run(2);
					continue;
				}
				if (box == null && MessageBox() != null)
				{
					ConfirmMessage();
					continue;
				}
			}
			if (LobbyUIManager.inscene)
			{
				// A scene the lobby plays (a drawn hero's): a tap on the screen skips it.
				EngineHost.Mouse(Vector2.zero, true);
				EngineHost.Frame();
				EngineHost.Mouse(Vector2.zero, false);
			}
			EngineHost.Frame();
		}
		Assert.True(Ended(id), id + " did not end: on top " + Top + ", input " + tk2dUIManager.Instance.InputEnabled + ", playing " + Cutscene.Meta.Methods.IsPlayingTutorial + ", seen " + PlayerCutsceneData.Contains(id));
		return lines;
	}

	/// <summary>The player info a tutorial the lobby triggers needs (null where the stage alone reaches it).</summary>
	static Func<string, string> Player(string id)
	{
		switch (id)
		{
		case "TUTO_GUARDIAN":
			return HardModeAt(3, 1);
		case "TUTO_MAP":
			return HardModeAt(3, 2);
		case "TUTO_GYPSI":
			// The gypsy lays in the lobby for an hour.
			return info => info.Replace("\"gypsi_activate\": false", "\"gypsi_activate\": true").Replace("\"gypsi_time\": 0", "\"gypsi_time\": 3600");
		default:
			return null;
		}
	}

	/// <summary>Hard mode open up to that chapter and stage.</summary>
	static Func<string, string> HardModeAt(int chapter, int stage)
	{
		return answer => answer.Replace("\"hardmodable_chapter\": 0", "\"hardmodable_chapter\": " + chapter).Replace("\"hardmodable_stage\": 0", "\"hardmodable_stage\": " + stage);
	}

	/// <summary>What the player does to reach the tutorial once signed in at its stage (nothing where the lobby plays it).</summary>
	static void Reach(string id)
	{
		switch (id)
		{
		case "TUTO_SECRET":
			FromLobby("tk2dEvent_SecretSelect");
			break;
		case "TUTO_POINT_SHOP":
			// The shop's point tab, the sixth (the shopkeeper's words at war first: seen is every story scene).
			AtLobby();
			Press(LobbyUIManager.Shared, "tk2dEvent_Shop");
			Assert.True(RunUntil(() =>
			{
				if (Top == PopupType.Dialogue) StoryTests.TapThrough(PopupUIManager.Shared.PopupPool[PopupType.Dialogue].GetComponent<DialogueManager>());
				return Top == PopupType.Shop;
			}, 300));
			Assert.True(Field<tk2dUIToggleButtonGroup>(Opened<ShopUIManager>(PopupType.Shop), "tabToggleGroup").ToggleBtns[5].uiItem.SimulateClick());
			break;
		case "TUTO_LIBRARY":
		case "TUTO_BOOKROOM":
			// A visit to the library.
			AtLobby();
			Press(LobbyUIManager.Shared, "tk2dEvent_Library");
			break;
		default:
			break;
		}
	}

	/// <summary>Where a tutorial that ends off the lobby leaves the player: the screen its last step opened.</summary>
	static void CheckEnd(string id)
	{
		switch (id)
		{
		case "TUTO_GUARDIAN":
			// Its last step enters three-waves: that screen stays open, its match not played.
			Assert.Equal(PopupType.PvPWavesPartySelect, Top);
			break;
		case "TUTO_SECRET":
			// Its last step shows the start button of the secret dungeon's floor select.
			Assert.Equal(PopupType.SecretDungeonSelectUI, Top);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// The story's stage of a player who meets the tutorial the code triggers: the first one (where the lobby plays the
	/// game start, whatever was seen) unless the trigger needs another.
	/// </summary>
	static int TriggerStage(string id)
	{
		switch (id)
		{
		case "TUTO_GYPSI":
		case "TUTO_POINT_SHOP":
		case "TUTO_LIBRARY":
		case "TUTO_BOOKROOM":
			// The last: every lobby tutorial behind.
			return 10;
		default:
			return 1;
		}
	}

	/// <summary>The actions the tutorial's flow sends on its way to its record (its failure paths record it without them).</summary>
	static string[] Sends(string id)
	{
		switch (id)
		{
		case "TUTO_SHOP":
			return new[] { "buy_gacha_tutorial" };
		case "BREAD_UNLOCK":
			return new[] { "bake_bread", "instant_bake_tutorial" };
		case "TUTO_GYPSI":
			return new[] { "get_playergypsishop" };
		case "TUTO_BOOKROOM":
			return new[] { "story_success" };
		default:
			return new string[0];
		}
	}

	[Theory]
	[InlineData("TUTO_SISROOM")]
	[InlineData("TUTO_CONTENTST")]
	[InlineData("PRACTICE_UNLOCK")]
	[InlineData("RAID_UNLOCK")]
	[InlineData("SOUL_UNLOCK")]
	[InlineData("TUTO_PVP")]
	[InlineData("TUTO_DOC")]
	[InlineData("TUTO_GUARDIAN", "GUARDIAN_UNLOCK")]
	[InlineData("TUTO_MAP")]
	[InlineData("TUTO_SECRET")]
	[InlineData("TUTO_SHOP")]
	[InlineData("BREAD_UNLOCK")]
	[InlineData("TUTO_GYPSI")]
	[InlineData("TUTO_POINT_SHOP")]
	[InlineData("TUTO_LIBRARY")]
	[InlineData("TUTO_BOOKROOM")]
	public void Each_tutorial_plays_for_a_new_player_to_its_end(string id, params string[] unseen)
	{
		CutsceneData data = CutsceneData.GetValue(id);
		Assert.NotNull(data);
		StageDefinition stage = data.Timing == ECUTSCENE_TIMING.AT_LOBBY ? LocalDatabase.Shared.GetDefinition<StageDefinition>(data.StageID) : null;
		List<string> files = WritePlayer(id, stage != null ? stage.Priority : TriggerStage(id), Player(id), unseen);
		int guest = HSPCore.Guest;
		StringWriter errors = new StringWriter();
		TextWriter console = Console.Error;
		try
		{
			Console.SetError(TextWriter.Synchronized(errors));
			StoryTests.SignInAgainAs(kTutorialGuest);
			Assert.False(PlayerCutsceneData.Contains(id));
			Reach(id);
			string printed = Printed(() => PlayThrough(id));
			Assert.Contains("set_playercutscene", printed);
			foreach (string other in unseen) Assert.True(PlayerCutsceneData.Contains(other), other + " played before " + id + " was not recorded");
			CheckEnd(id);
			foreach (string action in Sends(id)) Assert.Contains(action, printed);
			Assert.DoesNotContain("Exception", errors.ToString());
		}
		finally
		{
			Console.SetError(console);
			Console.Error.Write(errors.ToString());
			foreach (string file in files) File.Delete(file);
			StoryTests.SignInAgainAs(guest);
			EngineHost.Run(30);
		}
	}
}

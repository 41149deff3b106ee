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
	/// number, hard mode closed, every cutscene of the sheet seen but the one played and the opening (a tap to start waits past it). <paramref name="player"/>
	/// changes its player info; the cutscenes of <paramref name="unseen"/> are left unseen too; <paramref name="answers"/>
	/// writes the guest's answer of each action it names, the shipped one changed. Returns the files written.
	/// </summary>
	static List<string> WritePlayer(string id, int stage, Func<string, string> player = null, string[] unseen = null, Dictionary<string, Func<string, string>> answers = null)
	{
		int guest = HSPCore.Guest;
		HSPCore.Guest = kTutorialGuest;
		long member = HSPCore.GuestMemberNo;
		HSPCore.Guest = guest;
		string actions = Path.Combine(AppContext.BaseDirectory, "data", "actions");
		string seen = string.Join(", ", LocalDatabase.Shared.GetDefinitions<CutsceneData>().Select(c => c.ID).Where(c => c != id && c != "SQ_00" && (unseen == null || !unseen.Contains(c))).Select(c => "\"" + c + "\""));
		List<string> files = new List<string>();
		foreach (string action in new[] { "get_playerinfo", "get_simpleplayerinfo", "get_playercutscene" }.Concat(answers != null ? answers.Keys : new string[0]))
		{
			Directory.CreateDirectory(Path.Combine(actions, action));
			string file = Path.Combine(actions, action, "playerid=" + member + ".json");
			string answer = action == "get_playercutscene" ? "{ \"playercutscene\": [ " + seen + " ] }"
				: File.ReadAllText(Path.Combine(actions, action + ".json")).Replace("\"playable_stage\": 1", "\"playable_stage\": " + stage)
					.Replace("\"hardmodable_chapter\": 1", "\"hardmodable_chapter\": 0").Replace("\"hardmodable_stage\": 1", "\"hardmodable_stage\": 0");
			File.WriteAllText(file, action == "get_playerinfo" && player != null ? player(answer) : answers != null && answers.ContainsKey(action) ? answers[action](answer) : answer);
			files.Add(file);
		}
		return files;
	}

	/// <summary>
	/// The server's answers about the tutorial guest, with what the tutorial's checks and steps look for: the sellsword
	/// (at his first training step for the training, at his top level and step for the grade-up) and the training loaf
	/// the training feeds him; the fruit tutorials' seen lists as the lobby's checks ask them.
	/// </summary>
	static List<string> Prepare(string id, int stage)
	{
		Func<int, int, Func<string, string>> sellsword = (level, step) => a => a.Replace("\"playercharacters\": [", "\"playercharacters\": [ { \"id\": \"u_71\", \"characterkey\": \"CHA_WA_2_6\", \"trainingstep\": " + step
			+ ", \"maxtrainingstep\": 1, \"ex.pc\": { \"level\": " + level + ", \"maxlevel\": 30, \"exp_percent\": 0, \"cur_exp\": 0, \"max_exp\": 100 }, \"sell_lock\": false, \"created_datetime\": \"2020-01-05 00:00:00\", \"normalpassive\": \"\", \"ultimatepassive\": \"\" },");
		switch (id)
		{
		case "TUTO_TRAIN_1":
			return WritePlayer(id, stage, answers: new Dictionary<string, Func<string, string>> { { "get_playercharall", sellsword(1, 0) },
				{ "get_playerbreadall", a => a.Replace("\"playerbreads\": [", "\"playerbreads\": [ { \"id\": \"b_71\", \"breadkey\": \"BREAD_EXP_03\" },") } });
		case "TUTO_GRADEUP_1":
			return WritePlayer(id, stage, answers: new Dictionary<string, Func<string, string>> { { "get_playercharall", sellsword(30, 1) } });
		case "TUTO_FRUIT_ROOT1":
			// The lobby plays the first root once the guardian's fourth tale is seen and neither root is (at the story's
			// last stage: at the first the lobby plays the game's start).
			return WritePlayer(id, 10, unseen: new[] { "TUTO_FRUIT_ROOT2" });
		case "TUTO_FRUIT_ROOT2":
			// The second root plays before the secret dungeon's tutorial, once the map's is seen.
			return WritePlayer(id, 10, unseen: new[] { "TUTO_SECRET" });
		default:
			return WritePlayer(id, stage);
		}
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
			EngineHost.Frame();
		}
		Assert.True(Ended(id), id + " did not end: on top " + Top + ", input " + tk2dUIManager.Instance.InputEnabled + ", playing " + Cutscene.Meta.Methods.IsPlayingTutorial + ", seen " + PlayerCutsceneData.Contains(id));
		return lines;
	}

	/// <summary>What the player does to reach the tutorial once signed in at its stage (nothing where the lobby plays it).</summary>
	static void Reach(string id)
	{
		switch (id)
		{
		default:
			break;
		}
	}

	[Theory]
	[InlineData("TUTO_SISROOM")]
	[InlineData("TUTO_CONTENTST")]
	[InlineData("PRACTICE_UNLOCK")]
	[InlineData("RAID_UNLOCK")]
	[InlineData("SOUL_UNLOCK")]
	[InlineData("TUTO_TRAIN_1")]
	[InlineData("TUTO_GRADEUP_1")]
	[InlineData("TUTO_FRUIT_ROOT1")]
	[InlineData("TUTO_FRUIT_ROOT2")]
	public void Each_tutorial_plays_for_a_new_player_to_its_end(string id)
	{
		CutsceneData data = CutsceneData.GetValue(id);
		Assert.NotNull(data);
		StageDefinition stage = data.Timing == ECUTSCENE_TIMING.AT_LOBBY ? LocalDatabase.Shared.GetDefinition<StageDefinition>(data.StageID) : null;
		List<string> files = Prepare(id, stage != null ? stage.Priority : 1);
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

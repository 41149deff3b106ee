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
	/// changes its player info. Returns the files written.
	/// </summary>
	static List<string> WritePlayer(string id, int stage, Func<string, string> player = null)
	{
		int guest = HSPCore.Guest;
		HSPCore.Guest = kTutorialGuest;
		long member = HSPCore.GuestMemberNo;
		HSPCore.Guest = guest;
		string actions = Path.Combine(AppContext.BaseDirectory, "data", "actions");
		string seen = string.Join(", ", LocalDatabase.Shared.GetDefinitions<CutsceneData>().Select(c => c.ID).Where(c => c != id && c != "SQ_00").Select(c => "\"" + c + "\""));
		List<string> files = new List<string>();
		foreach (string action in new[] { "get_playerinfo", "get_simpleplayerinfo", "get_playercutscene", "get_playercharall", "get_playerweaponall" })
		{
			Directory.CreateDirectory(Path.Combine(actions, action));
			string file = Path.Combine(actions, action, "playerid=" + member + ".json");
			string answer = action == "get_playercutscene" ? "{ \"playercutscene\": [ " + seen + " ] }"
				: File.ReadAllText(Path.Combine(actions, action + ".json")).Replace("\"playable_stage\": 1", "\"playable_stage\": " + stage)
					.Replace("\"hardmodable_chapter\": 1", "\"hardmodable_chapter\": 0").Replace("\"hardmodable_stage\": 1", "\"hardmodable_stage\": 0");
			File.WriteAllText(file, Holding(id, action, action == "get_playerinfo" && player != null ? player(answer) : answer));
			files.Add(file);
		}
		return files;
	}

	/// <summary>What the guest holds, besides the shipped player's, for a tutorial whose steps look for it: the action's answer rewritten.</summary>
	static string Holding(string id, string action, string answer)
	{
		switch (id + " " + action)
		{
		case "TUTO_WEAPON_1 get_playerweaponall":
			// The sword the forge's tutorial finds, remodels and equips.
			return answer.Replace("\"playerweapons\": [", "\"playerweapons\": [ { \"id\": \"w_71\", \"weaponkey\": \"WEP_SW_2_2\", \"sell_lock\": false },");
		case "TUTO_SKILL_EQUIP get_playercharall":
			// The warrior the rune tutorial equips, the book's first (of the best grade, the highest level).
			return answer.Replace("\"playercharacters\": [", "\"playercharacters\": [ { \"id\": \"u_71\", \"characterkey\": \"CHA_WA_3_9\", \"weaponkey\": \"w_51\", \"ex.pc\": { \"level\": 5, \"maxlevel\": 40 }, \"normalpassive\": \"\", \"ultimatepassive\": \"\" },");
		case "TUTO_EXCEED_DATA get_playercutscene":
			// A player to whom the upgrade is open (TUTO_EXCEED_1, which no entry plays, seen), who has not upgraded yet
			// and has heard the smith's talk the forge plays once after SQ_82.
			return answer.Replace("\"TUTO_EXCEED_2\"", "\"TUTO_EXCEED_1\", \"EP6_NPC_WEAPON_WAR\"");
		}
		return answer;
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
		case "TUTO_EXCEED_DATA":
			// The first upgrade: the forge, a short sword's upgrade, the result's confirm (which plays TUTO_EXCEED_2).
			WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(FromLobby<WeaponManageUI>("tk2dEvent_WeaponManage")).First(v => !v.IsIncrease && v.Def.keyname == "w_66");
			Press(sword, "OnSelect");
			Press(sword, "OnUpgrade");
			Press(Opened<WeaponUpgradeUI>(PopupType.WeaponUpgrade), "tk2dEvent_OnConfirm");
			ConfirmWithPortrait result = Opened<ConfirmWithPortrait>(PopupType.ConfirmWithPortrait);
			Assert.Equal("Long Sword", Text(result, "_name"));
			Press(result, "tk2dEvent_Confirm");
			break;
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
	[InlineData("TUTO_WEAPON_1")]
	[InlineData("TUTO_SKILL_EQUIP")]
	[InlineData("TUTO_EXCEED_2")]
	[InlineData("TUTO_EXCEED_DATA")]
	public void Each_tutorial_plays_for_a_new_player_to_its_end(string id)
	{
		CutsceneData data = CutsceneData.GetValue(id);
		Assert.NotNull(data);
		StageDefinition stage = data.Timing == ECUTSCENE_TIMING.AT_LOBBY ? LocalDatabase.Shared.GetDefinition<StageDefinition>(data.StageID) : null;
		// One the code triggers: at the story's last stage (at the first, the lobby plays the game's start).
		List<string> files = WritePlayer(id, stage != null ? stage.Priority : 10);
		int guest = HSPCore.Guest;
		StringWriter errors = new StringWriter();
		TextWriter console = Console.Error;
		try
		{
			Console.SetError(TextWriter.Synchronized(errors));
			StoryTests.SignInAgainAs(kTutorialGuest);
			Assert.False(PlayerCutsceneData.Contains(id));
			string printed = Printed(() => { Reach(id); PlayThrough(id); });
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

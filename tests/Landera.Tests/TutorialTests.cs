using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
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
	/// <paramref name="unseen"/> names; then changed as the tutorial's Answers say. Returns the files written.
	/// </summary>
	static List<string> WritePlayer(string id, int stage, params string[] unseen)
	{
		int guest = HSPCore.Guest;
		HSPCore.Guest = kTutorialGuest;
		long member = HSPCore.GuestMemberNo;
		HSPCore.Guest = guest;
		string actions = Path.Combine(AppContext.BaseDirectory, "data", "actions");
		string seen = string.Join(", ", LocalDatabase.Shared.GetDefinitions<CutsceneData>().Select(c => c.ID).Where(c => c != id && c != "SQ_00" && !unseen.Contains(c)).Select(c => "\"" + c + "\""));
		List<string> files = new List<string>();
		Dictionary<string, Func<string, string>> answers = Answers(id);
		foreach (string action in new[] { "get_playerinfo", "get_simpleplayerinfo", "get_playercutscene" }.Union(answers.Keys))
		{
			Directory.CreateDirectory(Path.Combine(actions, action));
			string file = Path.Combine(actions, action, "playerid=" + member + ".json");
			string answer = action == "get_playercutscene" ? "{ \"playercutscene\": [ " + seen + " ] }"
				: File.ReadAllText(Path.Combine(actions, action + ".json")).Replace("\"playable_stage\": 1", "\"playable_stage\": " + stage)
					.Replace("\"hardmodable_chapter\": 1", "\"hardmodable_chapter\": 0").Replace("\"hardmodable_stage\": 1", "\"hardmodable_stage\": 0");
			if (answers.ContainsKey(action)) answer = answers[action](answer);
			File.WriteAllText(file, answer);
			files.Add(file);
		}
		return files;
	}

	/// <summary>
	/// The player a tutorial the code plays needs, beyond the seen list: the server's answers about it changed, by
	/// action (its player info, heroes, parties, friends).
	/// </summary>
	static Dictionary<string, Func<string, string>> Answers(string id)
	{
		Dictionary<string, Func<string, string>> answers = new Dictionary<string, Func<string, string>>();
		switch (id)
		{
		case "TUTO_GUARDIAN":
			answers["get_playerinfo"] = HardModeAt(3, 1);
			break;
		case "TUTO_MAP":
			answers["get_playerinfo"] = HardModeAt(3, 2);
			break;
		case "TUTO_GYPSI":
			// The gypsy lays in the lobby for an hour.
			answers["get_playerinfo"] = info => info.Replace("\"gypsi_activate\": false", "\"gypsi_activate\": true").Replace("\"gypsi_time\": 0", "\"gypsi_time\": 3600");
			break;
		case "TUTO_PARTY":
			// Back from the first stage with the knight alone in the party, the wizard and the priest waiting in the list.
			answers["get_playerpreset"] = Json(j => j["playerpreset"][0]["party"] = new JsonArray("u_1", "", ""));
			break;
		case "TUTO_LEON_SET":
			// At the fifth stage with Leon in the party.
			answers["get_playerpreset"] = Json(j => j["playerpreset"][0]["party"] = new JsonArray("u_1", "u_11", "u_92"));
			break;
		case "TUTO_FRIEND":
			// At the seventh stage with a party of two, Rednas among the friends.
			answers["get_playerpreset"] = Json(j => j["playerpreset"][0]["party"] = new JsonArray("u_1", "u_11", ""));
			answers["get_playerfriendall"] = Json(j => j["playerfriends"].AsArray().Add(JsonNode.Parse("{ \"name\": \"Rednas\", \"away_day\": 0, \"level\": 10, \"vip_level\": 0, \"mascotchar\": "
				+ Hero("f_rednas_1", "CHA_REDNAS", "w_1").ToJsonString() + ", \"is_npc\": true, \"gift_honor_remain_seconds\": 0 }")));
			break;
		case "TUTO_EXCEED_DATA":
			// A player to whom the upgrade is open (TUTO_EXCEED_1 seen), who has not upgraded yet and has heard the
			// smith's talk the forge plays once after SQ_82.
			answers["get_playercutscene"] = s => s.Replace("\"TUTO_EXCEED_2\"", "\"EP6_NPC_WEAPON_WAR\"");
			break;
		case "TUTO_GRADEUP_1":
			// The sellsword as the training tutorial of the stage before left him: at his top training step.
			answers["get_playercharall"] = Json(j => j["playercharacters"].AsArray().Single(h => (string)h["id"] == "u_91")["trainingstep"] = 1);
			break;
		case "TUTO_FRUIT_ROOT1":
			// The lobby plays the first root once the guardian's fourth tale is seen and neither root is.
			answers["get_playercutscene"] = Unseen("TUTO_FRUIT_ROOT2");
			break;
		case "TUTO_FRUIT_ROOT2":
			// The second root plays before the secret dungeon's tutorial, once the map's is seen.
			answers["get_playercutscene"] = Unseen("TUTO_SECRET");
			break;
		}
		return answers;
	}

	/// <summary>The seen list without that cutscene.</summary>
	static Func<string, string> Unseen(string cutscene)
	{
		return a => a.Replace("\"" + cutscene + "\", ", "").Replace(", \"" + cutscene + "\"", "");
	}

	static Func<string, string> Json(Action<JsonNode> change)
	{
		return s => { JsonNode j = JsonNode.Parse(s); change(j); return j.ToJsonString(); };
	}

	static JsonNode Hero(string key, string character, string weapon)
	{
		return JsonNode.Parse("{ \"id\": \"" + key + "\", \"characterkey\": \"" + character + "\", \"weaponkey\": \"" + weapon + "\", \"trainingstep\": 0, \"maxtrainingstep\": 0, "
			+ "\"ex.pc\": { \"level\": 1, \"maxlevel\": 30, \"exp_percent\": 0, \"cur_exp\": 0, \"max_exp\": 100 }, \"sell_lock\": false, \"created_datetime\": \"2020-01-04 00:00:00\", \"normalpassive\": \"\", \"ultimatepassive\": \"\" }");
	}

	/// <summary>The tutorials whose flow ends by starting the stage's battle (never finishing, as the game start's), the party set.</summary>
	static readonly string[] kEndInBattle = { "TUTO_PARTY", "TUTO_FRIEND" };

	/// <summary>
	/// The tutorial is over: recorded, no guide left, input and the popups' exit button back on; or, for one ending in
	/// the stage's battle, recorded and the battle running.
	/// </summary>
	static bool Ended(string id)
	{
		if (kEndInBattle.Contains(id))
			return PlayerCutsceneData.Contains(id) && Scenes.Current == "battle" && BattleController.Shared != null && BattleController.Shared.CurrentState == BattleController.State.RUNNING;
		return PlayerCutsceneData.Contains(id) && !Cutscene.Meta.Methods.IsPlayingTutorial && tk2dUIManager.Instance.InputEnabled
			&& PopupUIManager.Shared.ExitButtonEnable && !UnityEngine.Object.FindObjectsOfType<MetaTutorialEventBox>().Any(b => b.gameObject.activeInHierarchy)
			&& MessageBox() == null;
	}

	/// <summary>
	/// Plays the tutorial on as the player does until it ends: taps through the talk on top, taps the guide box
	/// once it takes input, confirms the message box.
	/// </summary>
	static void PlayThrough(string id)
	{
		for (int frame = 0; frame < 6000 && !Ended(id); frame++)
		{
			if (Top == PopupType.Dialogue)
			{
				StoryTests.TapThrough(PopupUIManager.Shared.PopupPool[PopupType.Dialogue].GetComponent<DialogueManager>());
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
		case "TUTO_LEON_SET":
		case "TUTO_FRIEND":
			string stage = id == "TUTO_LEON_SET" ? "STAGE_FOREST_5" : "STAGE_FOREST_7";
			OpenStages();
			Press<StageItem>("SelectStage", i => i.data.ID == stage);
			Assert.Equal(stage, StageSelectUIManager.stageID);
			Press<StageSelectUIManager>("BtnPlay");
			break;
		case "TUTO_CLEAR_REWARD":
			// The stage list opens at the player's stage, the last of the chapter.
			OpenStages();
			Assert.Equal("STAGE_FOREST_10", StageSelectUIManager.stageID);
			// After the first talk, the hint balloon closes at a tap once it takes one (it would close by itself 2 s later).
			TutorialClearRewardInfo balloon = null;
			Assert.True(RunUntil(() =>
			{
				if (Top == PopupType.Dialogue) StoryTests.TapThrough(PopupUIManager.Shared.PopupPool[PopupType.Dialogue].GetComponent<DialogueManager>());
				return (balloon = Open<TutorialClearRewardInfo>()) != null && !Field<bool>(balloon, "blockClick");
			}, 600));
			// Its balloon shows its first line, its second line taken from the sheet.
			AlphaText first = Field<List<AlphaText>>(balloon.alphaTextStream, "_lines")[0];
			Assert.Equal(("You cleared the first episode!", true, "Here is a reward for your journey so far."), (first.Text, first.IsShown, balloon.descText.text));
			Program.Tap(balloon);
			Assert.True(balloon == null, "the balloon stays after a tap");
			break;
		case "TUTO_EXCEED_DATA":
			// The first upgrade: the forge, the legendary sword's upgrade, the result's confirm (which plays TUTO_EXCEED_2).
			WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(FromLobby<WeaponManageUI>("tk2dEvent_WeaponManage")).First(v => !v.IsIncrease && v.Def.keyname == "w_67");
			Press(sword, "OnSelect");
			Press(sword, "OnUpgrade");
			Press(Opened<WeaponUpgradeUI>(PopupType.WeaponUpgrade), "tk2dEvent_OnConfirm");
			ConfirmWithPortrait result = Opened<ConfirmWithPortrait>(PopupType.ConfirmWithPortrait);
			Assert.Equal("Oathkeeper+", Text(result, "_name"));
			Press(result, "tk2dEvent_Confirm");
			break;
		default:
			break;
		}
	}

	/// <summary>The lobby's story button and the first season: the stage list.</summary>
	static void OpenStages()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_StageSelect");
		EngineHost.Run(5);
		Press<EpisodeSeasonSelectItem>("OnStartBtnClick", i => i.transform.parent.name == "content");
		EngineHost.Run(5);
	}

	/// <summary>What the tutorial left, where it leaves more than itself recorded: the screen its last step opened, its party, its hero.</summary>
	static void Left(string id)
	{
		switch (id)
		{
		case "TUTO_PARTY":
		case "TUTO_FRIEND":
			// The stage's battle began with the heroes the guide pointed at in the party (the wizard and the priest; the friend's
			// leader); left, it leads back to the lobby, which takes input with the exit button on.
			Assert.Equal(id == "TUTO_PARTY" ? "STAGE_FOREST_2" : "STAGE_FOREST_7", StageSelectUIManager.stageID);
			Assert.Equal(id == "TUTO_PARTY" ? new[] { "u_1", "u_93", "u_94" } : new[] { "u_1", "u_11", "f_rednas_1" }, PlayerInfo.Shared.partyPreset[0].PartyIDList);
			QuitBattle();
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled && PopupUIManager.Shared.ExitButtonEnable, 300));
			break;
		case "TUTO_GUARDIAN":
			// Its last step enters three-waves: that screen stays open, its match not played.
			Assert.Equal(PopupType.PvPWavesPartySelect, Top);
			break;
		case "TUTO_SECRET":
			// Its last step shows the start button of the secret dungeon's floor select.
			Assert.Equal(PopupType.SecretDungeonSelectUI, Top);
			break;
		case "TUTO_EXCEED_2":
			// The limit-break support's reward, its popup listing and naming it, in the purse: iron, pieces, crystals.
			EpisodeBonusUI reward = Opened<EpisodeBonusUI>(PopupType.EpisodeBonusUI);
			Assert.Equal(new[] { "Iron 24000", "Pieces 330", "Crystals 270", "Here are iron, pieces and crystals to help you break your weapons' limits." },
				reward.itemArray.Select(i => i.Name.text + " " + i.DescText.text).Append(Field<List<AlphaText>>(reward.descAlphaText, "_lines")[0].Text));
			Assert.Equal(new long[] { 24000, 330, 270 }, new[] { PlayerInfo.Shared.Iron, PlayerInfo.Shared.Piece, PlayerInfo.Shared.Crystal });
			break;
		case "TUTO_WEAPON_1":
			// The converted sword (w_91) worn by the hero the forge picked, the first it lists on the warriors' tab: the knight.
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.First(u => u.key == "u_1").weaponKey == "w_91", 300), "the sword is not worn");
			break;
		case "TUTO_GRADEUP_1":
			// The sellsword graded up to a knight of the SSS grade, whose skill popup the tutorial confirmed.
			Assert.Equal(WeaponTypeAndGrade.HeroSSS, PlayerInfo.Shared.ownUnits.Single(u => u.key == "u_91").character.grade);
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
		case "TUTO_EXCEED_2":
		case "TUTO_FRUIT_ROOT1":
		case "TUTO_FRUIT_ROOT2":
		case "TUTO_CLEAR_REWARD":
			// The last: every lobby tutorial behind.
			return 10;
		case "TUTO_LEON_SET":
			return 5;
		case "TUTO_FRIEND":
			return 7;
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
	[InlineData("TUTO_PARTY")]
	[InlineData("TUTO_LEON_SET")]
	[InlineData("TUTO_FRIEND")]
	[InlineData("TUTO_CLEAR_REWARD")]
	[InlineData("TUTO_WEAPON_1")]
	[InlineData("TUTO_SKILL_EQUIP")]
	[InlineData("TUTO_EXCEED_2")]
	[InlineData("TUTO_EXCEED_DATA")]
	[InlineData("TUTO_EXCEED_1")]
	[InlineData("TUTO_TRAIN_1")]
	[InlineData("TUTO_GRADEUP_1")]
	[InlineData("TUTO_FRUIT_ROOT1")]
	[InlineData("TUTO_FRUIT_ROOT2")]
	public void Each_tutorial_plays_for_a_new_player_to_its_end(string id, params string[] unseen)
	{
		CutsceneData data = CutsceneData.GetValue(id);
		Assert.NotNull(data);
		StageDefinition stage = data.Timing == ECUTSCENE_TIMING.AT_LOBBY ? LocalDatabase.Shared.GetDefinition<StageDefinition>(data.StageID) : null;
		List<string> files = WritePlayer(id, stage != null ? stage.Priority : TriggerStage(id), unseen);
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
			foreach (string other in unseen) Assert.True(PlayerCutsceneData.Contains(other), other + " played before " + id + " was not recorded");
			foreach (string action in Sends(id)) Assert.Contains(action, printed);
			Left(id);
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

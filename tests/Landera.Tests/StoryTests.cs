using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// Around the fights: cutscenes, dialogues, the tutorial, auto-battle, the anti-bot quiz, continues.
/// </summary>
[Collection("game")]
public class StoryTests
{
	readonly Game _game;

	public StoryTests(Game game) { _game = game; }

	/// <summary>From the lobby's dungeon button to the battle scene of the floor, with the party as it stands.</summary>
	static void StartDungeonFloor(string stageID)
	{
		Game.ToLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_DungeonSelect");
		Assert.True(Game.RunUntil(() => DungeonMeta.Shared != null, 60));
		Press(UnityEngine.Object.FindObjectOfType<DungeonView>(), "OnPlay");
		EngineHost.Run(5);
		UnityEngine.Object.FindObjectsOfType<DungeonSelectView>().Single(v => v.StageDef.ID == stageID).GetComponent<tk2dUIItem>().SimulateClick();
		Press(UnityEngine.Object.FindObjectOfType<DungeonSelectUI>(), "OnPlay");
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 60));
		Press(PartySelectUI.Shared, "BtnStart");
		Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));
	}

	/// <summary>The cutscenes the player has seen, as the client keeps them (to put them back after a test).</summary>
	internal static List<string> Seen
	{
		get { return new List<string>((List<string>)typeof(PlayerCutsceneData).GetField("_IDs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)); }
		set { PlayerCutsceneData.ParseRemote(new ArrayList(value)); }
	}

	/// <summary>Taps the dialogue on top (or a scene's talk) until it closes; returns the lines it showed.</summary>
	internal static List<string> TapThrough(Component dm)
	{
		List<string> lines = new List<string>();
		DialogueTalkBox box = dm.GetComponentInChildren<DialogueTalkBox>();
		for (int taps = 0; taps < 20 && dm != null && dm.gameObject.activeInHierarchy; taps++)
		{
			if (lines.Count == 0 || lines[lines.Count - 1] != box.Content) lines.Add(box.Content);
			Press(dm, "NextHandler");
			EngineHost.Run(2);
		}
		Assert.False(dm != null && dm.gameObject.activeInHierarchy, "the dialogue does not end");
		return lines;
	}

	[Fact]
	public void Shop_keeper_tells_of_the_war_on_taps_then_the_shop_opens()
	{
		Game.ToLobby();
		List<string> seen = Seen;
		try
		{
			// A player who has seen the war begin (SQ_82) and not yet the shop keeper's word on it.
			PlayerCutsceneData.Add("SQ_82");
			Press(LobbyUIManager.Shared, "tk2dEvent_Shop");
			Assert.True(Game.RunUntil(() => Top == PopupType.Dialogue, 60));
			DialogueManager dm = PopupUIManager.Shared.PopupPool[PopupType.Dialogue].GetComponent<DialogueManager>();

			Assert.Equal(new[] { "War has come to the kingdom, and my shelves are half empty.", "Still, what I have is yours to buy. Take care out there.", "Thank you. Let me see what you have." }, TapThrough(dm));
			Assert.True(Game.RunUntil(() => Top == PopupType.Shop, 300));
			Assert.True(PlayerCutsceneData.Contains("EP6_NPC_SHOP_WAR"));
		}
		finally
		{
			Seen = seen;
			PopupUIManager.Shared.AllExitPopup();
			Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup && tk2dUIManager.Instance.InputEnabled, 300);
		}
	}

	[Fact]
	public void Lost_fight_continue_is_bought_with_jewels_and_offers_jewels_to_one_short_of_them()
	{
		StartDungeonFloor("stage_dungeon_1_3");
		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectOfType<ContinueUI>() != null, 3000));
		ContinueUI offer = UnityEngine.Object.FindObjectOfType<ContinueUI>();
		Assert.Equal(0, BattleContext.Shared.LiveHeroCount);
		long jewels = PlayerInfo.Shared.Jewels;
		try
		{
			// A player holding fewer jewels than the continue costs is offered jewels instead of the continue.
			PlayerInfo.Shared.Jewels = 5;
			EngineHost.Run(2);
			Assert.True(offer.BtnBuy.activeSelf);
			Press(offer, "btn_buy");
			Assert.True(Game.RunUntil(() => Top == PopupType.ShopConfirmBattleUI, 60));
			ShopConfirmUI shop = PopupUIManager.Shared.PopupPool[PopupType.ShopConfirmBattleUI].GetComponent<ShopConfirmUI>();
			Program.Tap(shop.BtnCancel);
			Assert.True(Game.RunUntil(() => Top == PopupType.ContinueUI, 60));
		}
		finally
		{
			PlayerInfo.Shared.Jewels = jewels;
		}

		// With the jewels in hand, OK buys the continue: the server takes the price and the heroes rise.
		EngineHost.Run(2);
		Assert.False(offer.BtnBuy.activeSelf);
		Program.Tap(offer.BtnOk);
		Assert.True(Game.RunUntil(() => BattleContext.Shared.LiveHeroCount == 3, 120));
		Assert.Equal(jewels - 10, PlayerInfo.Shared.Jewels);
		Assert.False(BattleSceneController.isPause);

		// The floor is still too strong: the second offer is declined and the defeat reported.
		LoseFloorToLobby();
	}

	/// <summary>The party falls on the floor: the continue declined, the defeat shown, back to the lobby.</summary>
	static void LoseFloorToLobby()
	{
		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectOfType<ContinueUI>() != null, 3000));
		Program.Tap(UnityEngine.Object.FindObjectOfType<ContinueUI>().BtnCancel);
		Assert.True(Game.RunUntil(() => BattleController.Shared.CurrentState == BattleController.State.RESULT, 600));
		Assert.False(BattleResultData.Get().isSucceed);
		DungeonResultUIManager result = UnityEngine.Object.FindObjectOfType<DungeonResultUIManager>();
		Press(result, "BGClickEvent");
		Press(result, "tk2dEvent_GoToLobby");
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 600));
	}

	[Fact]
	public void Auto_turned_on_in_a_cleared_stage_lets_the_heroes_use_their_skills_unpressed()
	{
		StartStageBattle();
		AutoButton auto = UnityEngine.Object.FindObjectOfType<AutoButton>();
		// The player's country group opens auto and the stage is cleared once: the button stays.
		Assert.NotNull(auto);
		int skills = 0;
		ActionBlockManager.Shared.OnSkillActionInvoke += (a, b, c) => skills++;
		try
		{
			Assert.True(Game.RunUntil(() => BattleWorldManager.Shared.CurrentRunState == BattleWorldManager.RunState.RUNNING, 600));
			Press(auto, "tk2dEvent_OnActiveAuto");
			Assert.True(UserHelper.IsAutoMode);
			Assert.True(Game.RunUntil(() => skills > 0, 1500), "no skill is used " + ActionBlockManager.Shared.GetActiveBlockGroups().Count + " " + BattleWorldManager.Shared.CurrentRunState + " " + BattleController.Shared.CurrentState);
		}
		finally
		{
			Press(auto, "tk2dEvent_OnDeactiveAuto");
		}
		Assert.False(UserHelper.IsAutoMode);
		QuitBattle();
	}

	[Fact]
	public void Floor_intro_cutscene_plays_before_the_fight_then_the_fight_runs()
	{
		List<string> seen = Seen;
		// A player who has not fought the third floor yet.
		Seen = seen.Where(id => id != "SQ_01").ToList();
		string refusal = Path.Combine(AppContext.BaseDirectory, "data", "actions", "set_playercutscene", "cutscene_id=SQ_01.json");
		try
		{
			// The server refuses to record the intro: it is not sent again, it closes and the fight runs.
			Directory.CreateDirectory(Path.GetDirectoryName(refusal));
			File.WriteAllText(refusal, "{ \"status\": \"error\", \"error\": { \"id\": \"DO_NOTHING\", \"refresh_db\": [] } }");
			StartDungeonFloor("stage_dungeon_1_3");
			Assert.True(Game.RunUntil(() => Top == PopupType.SQ_01, 120), "no intro but " + Top);
			string printed = Game.Printed(() => Assert.True(Game.RunUntil(() => !BattleSceneController.isPause && BattleController.Shared.CurrentState == BattleController.State.RUNNING, 600)));
			Assert.Single(Regex.Matches(printed, "set_playercutscene"));
			QuitBattle();
			File.Delete(refusal);

			// Accepted, it is recorded.
			Seen = seen.Where(id => id != "SQ_01").ToList();
			StartDungeonFloor("stage_dungeon_1_3");
			Assert.True(Game.RunUntil(() => Top == PopupType.SQ_01, 120), "no intro but " + Top);
			Assert.True(BattleSceneController.isPause);
			Assert.True(Game.RunUntil(() => PlayerCutsceneData.Contains("SQ_01") && !BattleSceneController.isPause, 600));
			Assert.NotEqual(PopupType.SQ_01, Top);
			Assert.True(Game.RunUntil(() => BattleWorldManager.Shared.CurrentRunState == BattleWorldManager.RunState.RUNNING, 600));
		}
		finally
		{
			File.Delete(refusal);
			Seen = seen.Union(new[] { "SQ_01" }).ToList();
		}
		LoseFloorToLobby();
	}

	/// <summary>
	/// The story scene of that id on top: its talk (the sister's two lines) tapped through, then it ends and the server
	/// records it.
	/// </summary>
	static void PlayScene(string id)
	{
		PopupType scene = (PopupType)Enum.Parse(typeof(PopupType), id);
		Assert.True(Game.RunUntil(() => Top == scene, 3000), "no " + id + " but " + Top);
		Dialogue talk = null;
		Assert.True(Game.RunUntil(() => (talk = PopupUIManager.Shared.PopupPool[scene].GetComponentInChildren<Dialogue>()) != null, 300), "no talk in " + id);
		Assert.Equal(new[] { 1, 2 }.Select(i => TextLocaleDefinition.GetCurrentLocaleText("TEXT_DIALOGUES_" + id + "_" + i)), TapThrough(talk));
		Assert.True(Game.RunUntil(() => PlayerCutsceneData.Contains(id), 600), id + " is not recorded");
	}

	[Theory]
	[InlineData("SQ_06")]
	[InlineData("SQ_07")]
	[InlineData("SQ_08")]
	[InlineData("SQ_10")]
	public void Stage_scene_plays_at_its_moment_for_a_player_who_has_not_seen_it_holding_the_fight_and_is_recorded(string id)
	{
		// The forest stage played: the scene's own, or for the scene on the way back to the lobby the stage before it (the
		// one won, which leads to the scene's stage).
		CutsceneData data = CutsceneData.GetValue(id);
		bool homeward = data.Timing == ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE;
		int stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(data.StageID).Priority - (homeward ? 1 : 0);
		List<string> seen = Seen;
		int reached = PlayerInfo.Shared.playableStageNumber;
		try
		{
			Game.ToLobby();
			Seen = seen.Where(c => c != id).ToList();
			PlayerInfo.Shared.playableStageNumber = stage;
			Press<LobbyUIManager>("tk2dEvent_StageSelect");
			EngineHost.Run(5);
			Press<EpisodeSeasonSelectItem>("OnStartBtnClick", i => i.transform.parent.name == "content");
			EngineHost.Run(5);
			Press<StageItem>("SelectStage", i => i.data.ID == "STAGE_FOREST_" + stage);
			Press<StageSelectUIManager>("BtnPlay");
			Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null && tk2dUIManager.Instance.InputEnabled, 300));
			Press<PartySelectUI>("BtnStart");
			Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));
			if (homeward)
			{
				// Won, the result frees its lobby button; Next Stage stays locked while the scene waits: a tap meets its lock.
				Assert.True(Game.RunUntil(() => BattleController.Shared.CurrentState == BattleController.State.RESULT, 3000));
				Press<BattleResultUIManager>("BGClickEvent");
				BattleResultUIManager result = UnityEngine.Object.FindObjectOfType<BattleResultUIManager>();
				Assert.True(Game.RunUntil(() => !result.btnLobby.transform.Find("Lock").gameObject.activeSelf, 600));
				Program.Tap(result.btnNextStage.transform);
				Assert.Equal(SceneType.BATTLE, GlobalSceneManager.Shared.CurrentSceneType);
				Program.Tap(result.btnLobby.transform);
			}

			// The fight (or the way back) waits while the scene plays.
			Assert.True(Game.RunUntil(() => Top.ToString() == id, 3000), "no " + id + " but " + Top);
			Assert.True(BattleSceneController.isPause);
			PlayScene(id);
			switch (data.Timing)
			{
			case ECUTSCENE_TIMING.START_AFTER:
			case ECUTSCENE_TIMING.BOSS_ALARM_AFTER:
				// The fight goes on; the player leaves it.
				Assert.True(Game.RunUntil(() => !BattleSceneController.isPause && BattleWorldManager.Shared.CurrentRunState == BattleWorldManager.RunState.RUNNING, 600));
				QuitBattle();
				break;
			case ECUTSCENE_TIMING.CLEAR_BEFORE:
				// The result follows, and its lobby button.
				Assert.True(Game.RunUntil(() => !BattleSceneController.isPause && BattleController.Shared.CurrentState == BattleController.State.RESULT, 600));
				Assert.True(BattleResultData.Get().isSucceed);
				Press<BattleResultUIManager>("BGClickEvent");
				Press<BattleResultUIManager>("tk2dEvent_GoToLobby");
				break;
			}
			Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 600));
		}
		finally
		{
			Seen = seen;
			PlayerInfo.Shared.playableStageNumber = reached;
		}
	}

	/// <summary>
	/// The first stage's battle tutorial, as a player goes through it: each step opens a talk the player taps
	/// through, or waits for the blocks it spawned to be tapped; until it is recorded. Returns the lines shown.
	/// </summary>
	static List<string> PlayBattleTutorial()
	{
		List<string> lines = new List<string>();
		int taps = 0;
		for (int frame = 0; frame < 6000 && !PlayerCutsceneData.Contains("TUTO_GAME_PLAY"); frame++)
		{
			if (Top == PopupType.Dialogue)
			{
				lines.AddRange(TapThrough(PopupUIManager.Shared.PopupPool[PopupType.Dialogue].GetComponent<DialogueManager>()));
				continue;
			}
			ActionBlock block = UnityEngine.Object.FindObjectsOfType<ActionBlock>()
				.Where(b => b.CurrentBlockType == ActionBlockType.HERO_SKILL && b.CurrentMoveState == ActionBlock.MoveState.STOPPED && b.transform.position.x > -5000f)
				.OrderBy(b => b.transform.position.x).FirstOrDefault();
			if (block != null && frame % 15 == 0 && TutorialManager.Shared.OnAdvanceTime != null)
			{
				Program.Tap(block);
				taps++;
			}
			EngineHost.Frame();
		}
		Assert.True(PlayerCutsceneData.Contains("TUTO_GAME_PLAY"), "the tutorial did not end: " + lines.Count + " lines, " + taps + " taps, at " + (TutorialManager.Shared.OnAdvanceTime == null ? "-" : TutorialManager.Shared.OnAdvanceTime.Method.Name) + ", blocks " + string.Join(",", UnityEngine.Object.FindObjectsOfType<ActionBlock>().Select(b => b.CurrentBlockType + "/" + b.CurrentMoveState + "/" + b.transform.position.x)) + " state " + ActionBlockManager.Shared.CurrentBlockInvokeState);
		return lines;
	}

	/// <summary>A guest of this machine no other test signs in as: a new player.</summary>
	const int kNewGuest = 4;

	/// <summary>
	/// The server's answers about the new player (chosen by its player id): at the first stage of the first
	/// season, hard mode closed, no cutscene seen. Returns the files written.
	/// </summary>
	static List<string> WriteNewPlayer()
	{
		int guest = HSPCore.Guest;
		HSPCore.Guest = kNewGuest;
		long id = HSPCore.GuestMemberNo;
		HSPCore.Guest = guest;
		string actions = Path.Combine(AppContext.BaseDirectory, "data", "actions");
		List<string> files = new List<string>();
		foreach (string action in new[] { "get_playerinfo", "get_simpleplayerinfo", "get_playercutscene" })
		{
			Directory.CreateDirectory(Path.Combine(actions, action));
			string file = Path.Combine(actions, action, "playerid=" + id + ".json");
			File.WriteAllText(file, action == "get_playercutscene" ? "{ \"playercutscene\": [] }"
				: File.ReadAllText(Path.Combine(actions, action + ".json")).Replace("\"hardmodable_chapter\": 1", "\"hardmodable_chapter\": 0").Replace("\"hardmodable_stage\": 1", "\"hardmodable_stage\": 0"));
			files.Add(file);
		}
		return files;
	}

	/// <summary>Back to the title as the given guest: the login runs again, the notices are closed, the lobby opens.</summary>
	internal static void SignInAgainAs(int guest)
	{
		Game.ToLobby();
		EngineHost.Run(30);
		HSPCore.Guest = guest;
		int loaded = Scenes.Loaded.Count;
		ServerError.ExcuteHandler(ServerError.ErrorHandler.RETURN_TO_TITLE);
		Assert.True(Game.RunUntil(() => { Program.CloseNotices(); return Scenes.Loaded.Count >= loaded + 4 && Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null; }, 3000), "no lobby but " + Scenes.Current);
	}

	/// <summary>Taps the tutorial's guide box once it shows over its target.</summary>
	static void TapGuide(string step)
	{
		MetaTutorialEventBox box = null;
		Assert.True(Game.RunUntil(() => (box = UnityEngine.Object.FindObjectsOfType<MetaTutorialEventBox>().FirstOrDefault(b => b.gameObject.activeInHierarchy)) != null && tk2dUIManager.Instance.InputEnabled, 300), "no guide at " + step);
		Press(box, "OnClick");
		EngineHost.Run(2);
	}

	[Fact]
	public void New_players_first_start_plays_the_opening_and_the_game_start_tutorial_leads_into_the_first_battles_tutorial()
	{
		List<string> files = WriteNewPlayer();
		int guest = HSPCore.Guest;
		try
		{
			SignInAgainAs(kNewGuest);
			// The opening played at the title and the server recorded it; nothing else is seen yet.
			Assert.True(PlayerCutsceneData.Contains("SQ_00"));
			Assert.False(PlayerCutsceneData.Contains("TUTO_GAME_PLAY"));
			Assert.Equal(1, PlayerInfo.Shared.PlayableStageNumber);

			// The first lobby plays the scene after the opening (INTRO_AFTER) in place of the game start's guide, which waits
			// for the next start (the server's seen list then holding the scene; the opening, not in it, plays again).
			PlayScene("SQ_05");
			File.WriteAllText(files.Single(f => f.Contains("get_playercutscene")), "{ \"playercutscene\": [ \"SQ_05\" ] }");
			SignInAgainAs(kNewGuest);

			// The next lobby: the guide leads from the lobby's start to the story, the season, the stage, the party's start.
			TapGuide("GameStart");
			TapGuide("EnterStory");
			TapGuide("SeasonSelectItem");
			TapGuide("EnterStage");
			Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 300));
			TapGuide("StartStory");
			Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));
			Assert.Equal("STAGE_FOREST_1", StageSelectUIManager.stageID);

			// The first battle teaches the blocks step by step; its end is recorded.
			Assert.Equal(Enumerable.Range(1, 7).Select(i => TextLocaleDefinition.GetCurrentLocaleText("TEXT_DIALOGUES_TUTO_GAME_PLAY_" + i)), PlayBattleTutorial());
			Assert.Null(TutorialManager.Shared.OnAdvanceTime);

			// Left before the stage is cleared, the player is still at its first stage: the lobby's guide begins again.
			QuitBattle();
			Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<MetaTutorialEventBox>().Any(b => b.gameObject.activeInHierarchy), 300));
		}
		finally
		{
			foreach (string file in files) File.Delete(file);
			SignInAgainAs(guest);
			EngineHost.Run(30);
		}
	}
	/// <summary>Presses the hero of the party select's list (a toggle a hero) with that unit key.</summary>
	static void PressPartyHero(string key)
	{
		PartySelectUIUnitInfo info = UnityEngine.Object.FindObjectsOfType<PartySelectUIUnitInfo>().First(i => i.gameObject.activeInHierarchy && i._unitDefinition != null && i._unitDefinition.key == key);
		Press(info, "BtnSelected");
		EngineHost.Run(2);
	}

	[Fact]
	public void Practice_skill_screen_gives_a_hero_of_grade_three_a_rune_of_its_class_and_refuses_a_lower_one()
	{
		Game.ToLobby();
		PartyPreset preset = PlayerInfo.Shared.partyPreset[0];
		List<string> party = new List<string>(preset.PartyIDList);
		string leader = preset.LeaderUnitID;
		try
		{
			// The practice party: the third knight makes way for the grade three knight.
			Press(LobbyUIManager.Shared, "tk2dEvent_Practice_Temp");
			Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 60));
			EngineHost.Run(5);
			PressPartyHero("u_12");
			PressPartyHero("u_31");
			Assert.Equal(new[] { "u_1", "u_11", "u_31" }, preset.PartyIDList);
			Press(PartySelectUI.Shared, "BtnStart");
			Assert.True(Game.RunUntil(() => Scenes.Current == "Practice" && BattleController.Shared != null && BattleController.Shared.CurrentState == BattleController.State.RUNNING, 900));

			Press(BattleUiManager.Shared, "OnPractiveSkillUI");
			Assert.True(Game.RunUntil(() => Top == PopupType.PracticeSkillUI, 60));
			PracticeSkillUI ui = PopupUIManager.Shared.PopupPool[PopupType.PracticeSkillUI].GetComponent<PracticeSkillUI>();
			PracticeSkillUnitItem[] heroes = ui.GetComponentsInChildren<PracticeSkillUnitItem>();
			BattleUnit knight3 = BattleContext.Shared.GetHeroes().Single(h => h.unitDefinition.key == "u_31");

			// The grade three knight: the warriors' runes are listed; the one picked is learned for the practice.
			Press(heroes[2], "OnClick");
			EngineHost.Run(2);
			PracticeSkillItem rune = ui.GetComponentsInChildren<PracticeSkillItem>().Single();
			Assert.Equal("WA_NORMAL_BASH_1", rune.Def.Id);
			Press(rune, "OnToggle");
			EngineHost.Run(30);
			Press(rune, "OnEquip");
			EngineHost.Run(2);
			Assert.Equal("WA_NORMAL_BASH_1", heroes[2].Def.normalPassiveKey);
			Assert.NotNull(knight3.SpManager);
			Assert.NotEqual(PopupType.CommonMessage, Top);
			// The practice starts over with the rune: the blocks are dealt again.
			Assert.True(ActionBlockManager.Shared.IsSpawnLock);
			Assert.True(Game.RunUntil(() => !ActionBlockManager.Shared.IsSpawnLock, 300));

			// A grade one knight is refused the rune: the unsuitable message shows, the knight keeps no rune.
			Press(heroes[0], "OnClick");
			EngineHost.Run(2);
			Press(rune, "OnEquip");
			EngineHost.Run(2);
			Assert.True(string.IsNullOrEmpty(heroes[0].Def.normalPassiveKey));
			Assert.True(Game.RunUntil(() => Top == PopupType.CommonMessage, 30));
			SimpleMessageBoxPopup refusal = PopupUIManager.Shared.PopupPool[PopupType.CommonMessage].GetComponent<SimpleMessageBoxPopup>();
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_ERROR_DESC_3"), refusal.MessageStr);
			Program.Tap(refusal.BtnSingleOk);
			Assert.True(Game.RunUntil(() => Top == PopupType.PracticeSkillUI, 30), "on top: " + Top);
			Press(ui, "Exit");
			Assert.True(Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup, 60));
		}
		finally
		{
			// The suite's party as it was.
			preset.PartyIDList = party;
			preset.LeaderWithoutServer = leader;
		}
		QuitBattle();
	}

	/// <summary>The stage select of the first season from the lobby's stage button, and its play button.</summary>
	static void PressStagePlay()
	{
		if (StageSelectUIManager.Shared == null || !StageSelectUIManager.Shared.gameObject.activeInHierarchy)
		{
			Press(LobbyUIManager.Shared, "tk2dEvent_StageSelect");
			EngineHost.Run(5);
			Press(UnityEngine.Object.FindObjectsOfType<EpisodeSeasonSelectItem>().First(i => i.transform.parent.name == "content"), "OnStartBtnClick");
			EngineHost.Run(5);
		}
		Press(StageSelectUIManager.Shared, "BtnPlay");
	}

	/// <summary>
	/// The quiz's answer as the player reads it off the screen: the place in the race of the hero shown
	/// (the runners stand back 50 a place).
	/// </summary>
	static int QuizAnswer(MacroUI quiz)
	{
		string shown = Field<VillageUnit>(quiz, "unit").CharDefinition.keyname;
		VillageUnit runner = Field<VillageUnit[]>(quiz, "runUnits").Single(u => u.CharDefinition.keyname == shown);
		return (int)Math.Round(-runner.transform.localPosition.x / 50f);
	}

	static readonly string[] kQuizButtons = { null, "BtnFirst", "BtnSecond", "BtnThird", "BtnFourth" };

	[Fact]
	public void Anti_bot_quiz_before_a_stage_rewards_the_right_answer_and_the_play_goes_on_a_wrong_one_earns_a_penalty()
	{
		Game.ToLobby();
		try
		{
			// The quiz the player left unanswered last time is asked before the next fight.
			PlayerPrefs.SetInt("check_macro", 1);
			PressStagePlay();
			Assert.True(Game.RunUntil(() => Top == PopupType.MacroUI, 60));
			MacroUI quiz = PopupUIManager.Shared.PopupPool[PopupType.MacroUI].GetComponent<MacroUI>();
			Press(quiz, kQuizButtons[QuizAnswer(quiz)]);
			Assert.True(Game.RunUntil(() => Top == PopupType.SingleReward, 300));
			SingleRewardPopup reward = PopupUIManager.Shared.PopupPool[PopupType.SingleReward].GetComponent<SingleRewardPopup>();
			Assert.Equal("5", Field<tk2dTextMesh>(reward, "_lowerText").text);
			Press(reward, "Exit");
			Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null && Top == PopupType.PartySelectUI, 300), "on top: " + Top);
			Assert.False(MacroManager.Shared.MacroKeyCheck);
			Press(PartySelectUI.Shared, "Exit");
			EngineHost.Run(5);

			// Asked again, a wrong place: the server sets a penalty, shown with its time; the fight is not started, and while
			// the penalty lasts no quiz is asked.
			PlayerPrefs.SetInt("check_macro", 1);
			PressStagePlay();
			Assert.True(Game.RunUntil(() => Top == PopupType.MacroUI, 60));
			quiz = PopupUIManager.Shared.PopupPool[PopupType.MacroUI].GetComponent<MacroUI>();
			Press(quiz, kQuizButtons[QuizAnswer(quiz) % 4 + 1]);
			Assert.True(Game.RunUntil(() => Top == PopupType.MacroFailMessage, 300), "on top: " + Top);
			Assert.InRange(PlayerInfo.Shared.MacroPenaltyRemainTime().TotalSeconds, 590, 600);
			Assert.NotEqual(PopupType.PartySelectUI, Top);
			Assert.False(MacroManager.Shared.CheckMacro());
		}
		finally
		{
			PlayerPrefs.SetInt("check_macro", 0);
			PlayerInfo.Shared.MacroPenaltyDatetime = DateTime.UtcNow;
			PopupUIManager.Shared.AllExitPopup();
			Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup && tk2dUIManager.Instance.InputEnabled, 300);
		}
	}
	[Fact]
	public void Third_lost_fight_in_a_row_opens_the_help_in_the_lobby_and_its_row_leads_to_that_screen()
	{
		List<string> seen = Seen;
		// A player past the sister's room tutorial (from then on lost fights are counted), who lost the two fights before.
		Seen = seen.Union(new[] { "TUTO_SISROOM" }).ToList();
		PlayerPrefs.SetInt("GAME_OVER_HELP", 2);
		try
		{
			// The hard first stage, where the ogre waits: the party falls, the continue is declined, back to the lobby.
			Game.ToLobby();
			Press(LobbyUIManager.Shared, "tk2dEvent_StageSelect");
			EngineHost.Run(5);
			Press(UnityEngine.Object.FindObjectsOfType<EpisodeSeasonSelectItem>().Single(i => Field<bool>(i, "_bHardMode") && Field<EpisodeSeasonType>(i, "_episodeSeasonType") == EpisodeSeasonType.EPISODE_1_4), "OnStartBtnClick");
			EngineHost.Run(5);
			Assert.Equal("stage_1_1_hard", StageSelectUIManager.stageID);
			Press(StageSelectUIManager.Shared, "BtnPlay");
			Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 300));
			Press(PartySelectUI.Shared, "BtnStart");
			Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));
			Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectOfType<ContinueUI>() != null, 3000));
			Program.Tap(UnityEngine.Object.FindObjectOfType<ContinueUI>().BtnCancel);
			long gold = PlayerInfo.Shared.Golds;
			Assert.True(Game.RunUntil(() => BattleController.Shared.CurrentState == BattleController.State.RESULT, 600));
			BattleResultUIManager result = UnityEngine.Object.FindObjectOfType<BattleResultUIManager>();
			Press(result, "BGClickEvent");
			// The server's answer to the lost fight: nothing earned, the player's gold as it was.
			Assert.Equal("Stage Failed", result.txtStageState.text);
			Assert.Equal("0", result.txtEarnGoldValue.text);
			Assert.Equal(gold, PlayerInfo.Shared.Golds);
			Press(result, "tk2dEvent_GoToLobby");
			Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 600));
			Assert.True(Game.RunUntil(() => Top == PopupType.GameoverHelpUI, 120), "on top: " + Top);
			GameoverHelpUI help = PopupUIManager.Shared.PopupPool[PopupType.GameoverHelpUI].GetComponent<GameoverHelpUI>();
			GameoverHelpItem[] rows = help.GetComponentsInChildren<GameoverHelpItem>();
			// What the party can still grow by: its knights' levels and grades, their weapons' upgrade.
			Assert.Equal(new[] { GameoverHelpItem.GAMEOVER_HELP_LINK.UNIT_LEVELUP, GameoverHelpItem.GAMEOVER_HELP_LINK.UNIT_UPGRADE, GameoverHelpItem.GAMEOVER_HELP_LINK.WEAPON_UPGRADE },
				rows.Select(r => Field<GameoverHelpItem.GAMEOVER_HELP_LINK>(r, "_linkType")));
			Assert.Equal(new[] { "Level Up", "Upgrade", "Weapon Upgrade" }, rows.Select(r => Field<tk2dTextMesh>(r, "_name").text));
			Assert.Equal(0, PlayerPrefs.GetInt("GAME_OVER_HELP", 0));

			// The level-up row leads to the stage select, to fight for experience.
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 300));
			Press(rows[0], "tk2dEvent_OnClick");
			Assert.True(Game.RunUntil(() => Top == PopupType.StageSelect, 300), "on top: " + Top);
			Assert.False(PopupUIManager.Shared.PopupPool[PopupType.GameoverHelpUI].gameObject.activeInHierarchy);
		}
		finally
		{
			Seen = seen;
			PopupUIManager.Shared.AllExitPopup();
			Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup && tk2dUIManager.Instance.InputEnabled, 300);
		}
	}
	[Fact]
	public void Player_who_has_seen_the_opening_gets_the_titles_tap_to_start_and_taps_into_the_lobby()
	{
		// The server lists the opening among the suite's player's seen cutscenes.
		string actions = Path.Combine(AppContext.BaseDirectory, "data", "actions");
		Directory.CreateDirectory(Path.Combine(actions, "get_playercutscene"));
		string file = Path.Combine(actions, "get_playercutscene", "playerid=" + HSPCore.GuestMemberNo + ".json");
		File.WriteAllText(file, File.ReadAllText(Path.Combine(actions, "get_playercutscene.json")).Replace("\"playercutscene\": [", "\"playercutscene\": [ \"SQ_00\","));
		bool tapped = false;
		try
		{
			Game.ToLobby();
			EngineHost.Run(30);
			int loaded = Scenes.Loaded.Count;
			ServerError.ExcuteHandler(ServerError.ErrorHandler.RETURN_TO_TITLE);
			Assert.True(Game.RunUntil(() =>
			{
				Program.CloseNotices();
				TitleSceneController title = UnityEngine.Object.FindObjectOfType<TitleSceneController>();
				if (title != null && title.tapToStart.activeInHierarchy && !tapped)
					tapped = title.tapToStart.GetComponent<tk2dUIItem>().SimulateClick();
				return Scenes.Loaded.Count >= loaded + 4 && Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null;
			}, 3000), "no lobby but " + Scenes.Current);
			Assert.True(tapped);
			Assert.True(PlayerCutsceneData.Contains("SQ_00"));
		}
		finally
		{
			File.Delete(file);
			EngineHost.Run(30);
		}
	}
}

using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// The battle jobs from the lobby: stage select, the party, the battle scene run over frames, the
/// result the server answers, and back to the lobby.
/// </summary>
[Collection("game")]
public class BattleTests
{
	readonly Game _game;

	public BattleTests(Game game) { _game = game; }

	/// <summary>Runs the battle to its result; the party must have beaten both waves.</summary>
	static void WinBattle(SceneType mode)
	{
		Assert.Equal(mode, GlobalSceneManager.Shared.CurrentSceneType);
		Assert.True(Game.RunUntil(() => BattleController.Shared != null && BattleController.Shared.CurrentState == BattleController.State.RESULT, 3000));
		Assert.Equal(2, BattleFlowManager.Shared.StageManager.CurrentWave.No);
		Assert.All(BattleWorldManager.Shared.GetUnits(BattleArmySide.RIGHT_SIDE, false), u => Assert.False(u.IsAlive));
		Assert.True(BattleResultData.Get().isSucceed);
	}

	static void BackToLobby<T>() where T : Component
	{
		Press<T>("BGClickEvent");
		Press<T>("tk2dEvent_GoToLobby");
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 600));
	}

	[Fact]
	public void Dungeon_floor_is_played_with_a_key_in_the_battle_scene_and_its_reward_shown()
	{
		Game.ToLobby();
		Press<LobbyUIManager>("tk2dEvent_DungeonSelect");
		Assert.True(Game.RunUntil(() => DungeonMeta.Shared != null, 60));
		// The days left to the server's done date, counted on the device's clock as the view counts them.
		Assert.Equal((DateTime.Parse("2036-12-31 23:59:59") - DateTime.UtcNow).Days + " day(s) left", Field<tk2dTextMesh>(UnityEngine.Object.FindObjectOfType<DungeonView>(), "_remainDays").text);
		// The help beside the title opens the dungeons' help page.
		int calls = SdkCalls.Log.Count;
		Press<HelpButton>("tk2dEvent_HelpClick");
		Assert.Contains("HSPUiLauncher.Launch(webview, weburl=http://cdn.example/help/ancient.html, _gnbShow=false)", SdkCalls.Log.Skip(calls));
		Press<DungeonView>("OnPlay");
		EngineHost.Run(5);
		UnityEngine.Object.FindObjectsOfType<DungeonSelectView>().Single(v => v.StageDef.ID == "stage_dungeon_1_1").GetComponent<tk2dUIItem>().SimulateClick();
		Assert.Equal("stage_dungeon_1_1", DungeonSelectUI.stageID);
		Press<DungeonSelectUI>("OnPlay");
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 60));
		Press<PartySelectUI>("BtnStart");
		Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));

		WinBattle(SceneType.Dungeon);
		Assert.Equal("stage_dungeon_1_1", BattleFlowManager.Shared.StageManager.Definition.ID);
		Assert.Equal(100, DungeonResultData.Get().Gold);
		Assert.Null(UnityEngine.Object.FindObjectOfType<BattleResultUIManager>());
		DungeonResultUIManager result = UnityEngine.Object.FindObjectOfType<DungeonResultUIManager>();
		Assert.True(result.gameObject.activeSelf);
		// Won, the result frees its buttons: a tap on Next Stage moves on to the next floor and leads to the lobby's floor select.
		Press(result, "BGClickEvent");
		Assert.True(Game.RunUntil(() => !result.btnNextStage.transform.Find("Lock").gameObject.activeSelf, 600));
		Program.Tap(result.btnNextStage.transform);
		Assert.Equal("stage_dungeon_1_2", DungeonSelectUI.stageID);
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null && Top == PopupType.DungeonSelect, 600));
		// The floor select opens on the floor the server gives the player after the clear: floor 2, its first-clear gold still open.
		EngineHost.Run(5);
		Assert.Equal("stage_dungeon_1_2", DungeonSelectUI.stageID);
		RewardInfo firstClear = Field<System.Collections.Generic.List<RewardInfo>>(UnityEngine.Object.FindObjectOfType<DungeonSelectUI>(), "_rewardInfos")[0];
		Assert.Equal(("100", false), (Text(firstClear, "_txtGoldRewardValue"), Field<GameObject>(firstClear, "_goLock").activeSelf));
		CloseAll();
	}

	[Fact]
	public void Dungeon_floor_lost_offers_a_paid_continue_then_reports_the_defeat()
	{
		Game.ToLobby();
		Press<LobbyUIManager>("tk2dEvent_DungeonSelect");
		Assert.True(Game.RunUntil(() => DungeonMeta.Shared != null, 60));
		Press<DungeonView>("OnPlay");
		EngineHost.Run(5);
		UnityEngine.Object.FindObjectsOfType<DungeonSelectView>().Single(v => v.StageDef.ID == "stage_dungeon_1_3").GetComponent<tk2dUIItem>().SimulateClick();
		Press<DungeonSelectUI>("OnPlay");
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 60));
		Press<PartySelectUI>("BtnStart");
		Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));

		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectOfType<ContinueUI>() != null, 3000));
		Assert.Equal(0, BattleContext.Shared.LiveHeroCount);
		var offer = UnityEngine.Object.FindObjectOfType<ContinueUI>();
		Assert.Equal("10", offer.price.text);
		Assert.NotEqual(BattleController.State.RESULT, BattleController.Shared.CurrentState);
		Program.Tap(offer.BtnCancel);

		Assert.True(Game.RunUntil(() => BattleController.Shared.CurrentState == BattleController.State.RESULT, 600));
		Assert.False(BattleResultData.Get().isSucceed);
		Assert.Equal(0, DungeonResultData.Get().Gold);
		Assert.True(UnityEngine.Object.FindObjectOfType<DungeonResultUIManager>().gameObject.activeSelf);
		BackToLobby<DungeonResultUIManager>();
	}

	[Fact]
	public void Secret_dungeon_floor_is_played_with_a_map_in_the_battle_scene_and_its_result_shown()
	{
		Game.ToLobby();
		Press<LobbyUIManager>("tk2dEvent_SecretSelect");
		Assert.True(Game.RunUntil(() => SecretDungeonUI.Shared != null, 60));
		Press<SecretDungeonView>("OnPlay");
		EngineHost.Run(5);
		Assert.Equal("STAGE_SECRET_1_1", SecretDungeonSelectUI.stageID);
		// The floor's reward, the fruit its clear gives.
		Assert.Equal("Attack Essence", Field<MovingText>(UnityEngine.Object.FindObjectOfType<SecretDungeonSelectUI>(), "_txtMainReward_Moving").Text);
		SecretResultUIManager PlayFloor()
		{
			Press<SecretDungeonSelectUI>("OnPlay");
			Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 60));
			Press<PartySelectUI>("BtnStart");
			Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));
			WinBattle(SceneType.Secret);
			return UnityEngine.Object.FindObjectOfType<SecretResultUIManager>();
		}
		Func<GameObject, bool> locked = button => button.transform.Find("Lock").gameObject.activeSelf;

		var result = PlayFloor();
		Assert.Equal("addstat_atk_01", DungeonResultData.Get().Fruit);
		Assert.True(result.gameObject.activeSelf);
		Assert.True(Game.RunUntil(() => result.txtStageName.text == "Lair 1", 300), result.txtStageName.text);
		Assert.Null(UnityEngine.Object.FindObjectOfType<DungeonResultUIManager>());
		// A tap on the lit big chest opens it, the fixed reward: the fruit shows, its sprite and its name.
		Assert.True(Game.RunUntil(() => result.bigResultChest.chestCollider.enabled, 600));
		Program.Tap(result.bigResultChest);
		Assert.Equal((true, "addstat_atk_01", "Attack Essence"), (result.bigResultReward.gameObject.activeSelf, result.bigResultReward.CurrentSprite.name, result.bigResultText_MovingText.Text));
		// The lair's first clear frees only the lobby, where the guardian's tale (SQ_GUARDIAN_4) plays, the server's tracking naming the floor cleared.
		Assert.True(Game.RunUntil(() => !locked(result.btnLobby), 600));
		bool othersLocked = locked(result.btnNextStage) && locked(result.btnRestart);
		Program.Tap(result.btnLobby.transform);
		Assert.Equal((true, true), (othersLocked, Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null && PlayerCutsceneData.Contains("SQ_GUARDIAN_4"), 900)));

		// The tale seen, the floor played again frees Next Stage and Restart; Next Stage opens the lair's select on the floor the server gives next.
		Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled && !PopupUIManager.Shared.HasActivePopup, 600));
		Press<LobbyUIManager>("tk2dEvent_SecretSelect");
		Assert.True(Game.RunUntil(() => SecretDungeonUI.Shared != null, 60));
		Press<SecretDungeonView>("OnPlay");
		EngineHost.Run(5);
		UnityEngine.Object.FindObjectsOfType<SecretDungeonSelectView>().Single(v => v.StageDef.ID == "STAGE_SECRET_1_1").GetComponent<tk2dUIItem>().SimulateClick();
		result = PlayFloor();
		Press(result, "BGClickEvent");
		Assert.True(Game.RunUntil(() => !locked(result.btnNextStage) && !locked(result.btnRestart), 600));
		Program.Tap(result.btnNextStage.transform);
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null && Top == PopupType.SecretDungeonSelectUI, 600));
		EngineHost.Run(5);
		Assert.Equal("STAGE_SECRET_1_2", SecretDungeonSelectUI.stageID);
		CloseAll();
	}

	[Fact]
	public void Practice_heroes_strike_the_wooden_dummy_until_the_player_quits_to_the_lobby()
	{
		Game.ToLobby();
		Press<LobbyUIManager>("tk2dEvent_Practice_Temp");
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 60));
		Assert.Equal(PartySelectUI.UIType.PRACTICE, PartySelectUI.Shared._type);
		Press<PartySelectUI>("BtnStart");
		Assert.True(Game.RunUntil(() => Scenes.Current == "Practice", 600));

		Assert.True(Game.RunUntil(() => PracticeController.Shared.scarecrow != null && PracticeController.Shared.scarecrow.CurrentHp < PracticeController.Shared.scarecrow.MaxHP, 900));
		var dummy = PracticeController.Shared.scarecrow;
		Assert.Equal("NPC_WOODENDUMMY", dummy.CharacterDefinition.keyname);
		Assert.Equal(999999f, dummy.MaxHP);
		Assert.True(dummy.IsAlive);
		Assert.Equal(3, BattleContext.Shared.GetHeroes().Count(h => h.IsAlive));

		// A hero's timers taken off by id: each of that id ends once and leaves, the one after them stays.
		UnitBuffManager buffs = BattleContext.Shared.GetHeroes()[0].BuffManager;
		int ended = 0;
		foreach (string id in new[] { "_A", "_A", "_B" })
		{
			TimerBuff timer = new TimerBuff(0f, 60f, id) { isStackable = true };
			timer.onFinished += () => ended++;
			Assert.True(buffs.ApplyNewBuff(timer));
		}
		buffs.RemoveBuff("TIMER_BUFF_A");
		EngineHost.Run(1);
		Assert.Equal(2, ended);
		Assert.False(buffs.FindBuff("TIMER_BUFF_A"));
		Assert.True(buffs.FindBuff("TIMER_BUFF_B"));

		int calls = SdkCalls.Log.Count;
		QuitBattle();
		Assert.Equal(new[] { "loader", "Practice", "loader", "UI_Home" }, Scenes.Loaded.Skip(Scenes.Loaded.Count - 4).ToArray());
		// The best damage goes to the damage leaderboard, not to the ranking one.
		Assert.Contains(SdkCalls.Log.Skip(calls), c => c.StartsWith("PlayGamesPlatform.ReportScore(") && c.EndsWith(", GPG_LEADERBOARD_ID_DPSRANKING)"));
	}

	[Fact]
	public void Stage_battle_skill_blocks_chain_up_to_three_of_a_hero_and_the_pause_menu_leaves_without_a_result()
	{
		StartStageBattle();
		Func<ActionBlock[]> bar = () => ActionBlockManager.Shared.GetActiveBlocks()
			.Where(b => b.CurrentBlockType == ActionBlockType.HERO_SKILL && b.CurrentMoveState == ActionBlock.MoveState.STOPPED).ToArray();
		Assert.True(Game.RunUntil(() => BattleController.Shared != null && BattleController.Shared.CurrentState == BattleController.State.RUNNING && bar().Length >= 4, 900));

		ActionBlock[] blocks = bar();
		int chain = 1;
		// The chain of the first skill block in the bar's order (the bar's front, at its left or right end
		// as the player set it), once closed (three long or followed by another block), so a block
		// arriving during the tap cannot lengthen it.
		Func<bool> closed = () =>
		{
			ActionBlock[] stopped = ActionBlockManager.Shared.GetActiveBlocks()
				.Where(b => b.CurrentMoveState == ActionBlock.MoveState.STOPPED).ToArray();
			int at = Array.IndexOf(stopped, blocks[0]);
			chain = 1;
			while (chain < 3 && at + chain < stopped.Length && stopped[at + chain].CurrentBlockType == blocks[0].CurrentBlockType
				&& stopped[at + chain].SubtypeIndex == blocks[0].SubtypeIndex && stopped[at + chain].IsGray == blocks[0].IsGray) chain++;
			return chain == 3 || at + chain < stopped.Length;
		};
		Game.RunUntil(closed, 300);
		var invoked = new System.Collections.Generic.List<int[]>();
		ActionBlockManager.Shared.OnSkillActionInvoke += (type, hero, level) => invoked.Add(new[] { (int)type, hero, level });
		Program.Tap(blocks[0]);
		Assert.Equal(new[] { (int)SkillInvokeType.AB_HERO_SKILL, blocks[0].SubtypeIndex, chain }, Assert.Single(invoked));

		QuitBattle();
		Assert.NotEqual(BattleController.State.RESULT, BattleController.Shared == null ? BattleController.State.UNKNOWN : BattleController.Shared.CurrentState);
	}

	[Fact]
	public void Floors_needing_more_keys_or_maps_than_held_offer_keys_or_say_so_instead_of_a_party()
	{
		Game.ToLobby();
		Press<LobbyUIManager>("tk2dEvent_DungeonSelect");
		Assert.True(Game.RunUntil(() => DungeonMeta.Shared != null, 60));
		Press<DungeonView>("OnPlay");
		EngineHost.Run(5);
		UnityEngine.Object.FindObjectsOfType<DungeonSelectView>().Single(v => v.StageDef.ID == "stage_dungeon_1_2").GetComponent<tk2dUIItem>().SimulateClick();
		Assert.Equal("stage_dungeon_1_2", DungeonSelectUI.stageID);
		Assert.True(PlayerInfo.Shared.DungeonKeys < 9);
		Press<DungeonSelectUI>("OnPlay");
		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectOfType<DungeonKeyPurchase>() != null, 60));
		Assert.Null(PartySelectUI.Shared);
		Press<DungeonKeyPurchase>("Exit");
		Press<DungeonSelectUI>("Exit");
		Press<DungeonMeta>("Exit");
		EngineHost.Run(5);

		Press<LobbyUIManager>("tk2dEvent_SecretSelect");
		Assert.True(Game.RunUntil(() => SecretDungeonUI.Shared != null, 60));
		Press<SecretDungeonView>("OnPlay");
		EngineHost.Run(5);
		UnityEngine.Object.FindObjectsOfType<SecretDungeonSelectView>().Single(v => v.StageDef.ID == "STAGE_SECRET_1_2").GetComponent<tk2dUIItem>().SimulateClick();
		Assert.Equal("STAGE_SECRET_1_2", SecretDungeonSelectUI.stageID);
		Assert.True(PlayerInfo.Shared.SecretMapCount < 9);
		Press<SecretDungeonSelectUI>("OnPlay");
		var message = UnityEngine.Object.FindObjectOfType<SimpleMessageBoxPopup>();
		Assert.True(message != null && message.gameObject.activeSelf);
		Assert.Null(PartySelectUI.Shared);
		message.Exit();
		Press<SecretDungeonSelectUI>("Exit");
		Press<SecretDungeonUI>("Exit");
		EngineHost.Run(5);
	}

	[Fact]
	public void Stage_battle_is_won_over_its_waves_rewarded_by_the_server_and_back_to_the_lobby()
	{
		StartStageBattle();

		WinBattle(SceneType.BATTLE);
		Assert.Equal(new[] { "boss_slime", "MON_SM_SLIME" }, BattleWorldManager.Shared.GetUnits(BattleArmySide.RIGHT_SIDE, false).Select(u => u.CharacterDefinition.keyname).OrderBy(k => k).ToArray());
		Assert.Equal(3, BattleContext.Shared.GetHeroes().Count(h => h.IsAlive));
		var result = UnityEngine.Object.FindObjectOfType<BattleResultUIManager>();
		Assert.True(result.gameObject.activeSelf);
		Press<BattleResultUIManager>("BGClickEvent");
		Assert.Equal("Stage Clear", result.txtStageState.text);
		Assert.Equal("60", result.txtEarnGoldValue.text);
		// Skipped, the effects stay stopped: no hero's exp bar starts its climb again.
		Assert.False(Game.RunUntil(() => result.resultUnits.Any(u => u.useAnimation), 120));

		BackToLobby<BattleResultUIManager>();
		Assert.Equal(new[] { "loader", "battle", "loader", "UI_Home" }, Scenes.Loaded.Skip(Scenes.Loaded.Count - 4).ToArray());
	}

	[Fact]
	public void Stage_won_offers_the_next_stage_on_its_result_whose_battle_starts_from_there()
	{
		StartStageBattle();
		WinBattle(SceneType.BATTLE);
		Press<BattleResultUIManager>("BGClickEvent");
		// The lobby opens the stage select on the next stage, its list whole, and its play leads to that stage's fight.
		Press<BattleResultUIManager>("tk2dEvent_NextStage");
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && StageSelectUIManager.Shared != null, 600));
		EngineHost.Run(5);
		Assert.Equal("STAGE_FOREST_2", StageSelectUIManager.stageID);
		ChapterItem chapter = StageSelectUIManager.Shared.chapterItemList[StageSelectUIManager.Shared.chapterToggleGroup.SelectedIndex];
		Assert.Equal(10, chapter.stageList.Count);
		Assert.Equal("STAGE_FOREST_2", chapter.stageList[chapter.stageToggleGroups.SelectedIndex].data.ID);
		// Its tile shows the episode reward the player has not claimed yet: its three rewards.
		Assert.Equal(new[] { "Jewels 30", "Gold 5000", "Hearts 10" }, chapter.stageList[chapter.stageToggleGroups.SelectedIndex].item.Select(i => i.Name.text + " " + i.DescText.text));
		Press<StageSelectUIManager>("BtnPlay");
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 300));
		Press<PartySelectUI>("BtnStart");
		Assert.True(Game.RunUntil(() => Scenes.Current == "battle" && BattleController.Shared != null && BattleController.Shared.CurrentState == BattleController.State.RUNNING, 900));
		Assert.Equal("STAGE_FOREST_2", BattleFlowManager.Shared.StageManager.Definition.ID);
		QuitBattle();
	}

	[Fact]
	public void Stage_select_names_its_season_cards_and_a_bosss_bread_chest_shows_the_bread_on_the_result()
	{
		int reached = PlayerInfo.Shared.playableStageNumber;
		int season = PlayerInfo.Shared.playableEpisodeSeasonNumber;
		try
		{
			// A player of the third season: the second season's chapter is open, at its first stage.
			ToLobby();
			PlayerInfo.Shared.playableEpisodeSeasonNumber = 3;
			Press<LobbyUIManager>("tk2dEvent_StageSelect");
			EngineHost.Run(5);
			Press<EpisodeSeasonSelectItem>("OnStartBtnClick", i => i.transform.parent.name == "content" && Field<EpisodeSeasonType>(i, "_episodeSeasonType") == EpisodeSeasonType.EPISODE_5);
			EngineHost.Run(5);
			Assert.Equal("stage_2_1", StageSelectUIManager.stageID);
			Assert.False(Open<ChapterItem>().chapterLocks.activeSelf);
			Press<StageSelectUIManager>("Exit");
			EngineHost.Run(5);
			PlayerInfo.Shared.playableEpisodeSeasonNumber = season;

			// A player who has reached the fourth forest stage, whose boss drops a bread chest.
			ToLobby();
			PlayerInfo.Shared.playableStageNumber = 4;
			Press<LobbyUIManager>("tk2dEvent_StageSelect");
			EngineHost.Run(5);
			EpisodeSeasonSelectItem[] seasons = UnityEngine.Object.FindObjectsOfType<EpisodeSeasonSelectItem>().Where(i => i.transform.parent.name == "content").ToArray();
			Assert.Equal(new[] { "Season 1 #1: Episodes 1-4", "Season 1 #2: Episodes 1-4", "Season 2 #1: Episode 5", "Season 3 #1: Episode 6" },
				seasons.Select(i => Field<tk2dTextMesh>(i, "_txtTitle").text + ": " + Field<tk2dTextMesh>(i, "_txtSubTitle").text).ToArray());
			Press(seasons[0], "OnStartBtnClick");
			EngineHost.Run(5);
			// A tap on the fifth stage, not reached yet, meets its lock and selects nothing.
			Program.Tap(StageSelectUIManager.Shared.GetComponentsInChildren<StageItem>().Single(i => i.data.ID == "STAGE_FOREST_5"));
			Assert.NotEqual("STAGE_FOREST_5", StageSelectUIManager.stageID);
			Press(StageSelectUIManager.Shared.GetComponentsInChildren<StageItem>().Single(i => i.data.ID == "STAGE_FOREST_4"), "SelectStage");
			Assert.Equal("STAGE_FOREST_4", StageSelectUIManager.stageID);
			Press<StageSelectUIManager>("BtnPlay");
			Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null && tk2dUIManager.Instance.InputEnabled, 300));
			Press<PartySelectUI>("BtnStart");
			Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));
			WinBattle(SceneType.BATTLE);

			// The chest, opened, holds the bread the server gave, with its image.
			var result = UnityEngine.Object.FindObjectOfType<BattleResultUIManager>();
			ResultChest chest = result.GetComponentInChildren<ResultChest>();
			Assert.True(Game.RunUntil(() => chest.chestCollider.enabled, 600));
			Press(chest, "OpenChest");
			BreadRewardIcon bread = Shown<BreadRewardIcon>(result).Single();
			Assert.Equal("bread_01", Field<tk2dSpriteFromTexture>(bread, "breadIcon").texture.name);
			BackToLobby<BattleResultUIManager>();
		}
		finally
		{
			PlayerInfo.Shared.playableEpisodeSeasonNumber = season;
			PlayerInfo.Shared.playableStageNumber = reached;
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// PvP arena, rankings, three-waves and soul, reached from the lobby by pressing its buttons and the
/// screens' items, as a player does.
/// </summary>
[Collection("game")]
public class ArenaTests
{
	readonly Game _game;

	public ArenaTests(Game game) { _game = game; }

	/// <summary>The player presses the named item under the view.</summary>
	internal static bool PressItem(Component view, string path)
	{
		Transform t = view.transform.Find(path);
		return t != null && t.GetComponent<tk2dUIItem>().SimulateClick();
	}

	/// <summary>The player fights: taps each skill block as it stops on the bar, until the condition holds.</summary>
	static bool Fight(Func<bool> done, int frames)
	{
		return Game.RunUntil(() =>
		{
			if (done()) return true;
			foreach (ActionBlock block in UnityEngine.Object.FindObjectsOfType<ActionBlock>())
				if (block.CurrentBlockType == ActionBlockType.HERO_SKILL && block.CurrentMoveState == ActionBlock.MoveState.STOPPED && block.gameObject.activeInHierarchy)
				{
					Program.Tap(block);
					break;
				}
			return done();
		}, frames);
	}

	/// <summary>The player asks for opponents, unless the PvP screen still lists the last match's two.</summary>
	internal static void Match(PvPMeta arena)
	{
		if (arena.transform.Find("_btnReady").gameObject.activeInHierarchy) Assert.True(Press(arena, "BtnRequestMatch"));
		Assert.True(Game.RunUntil(() => PvPEnemyData.List.Count == 2 && arena.transform.Find("enemy1").gameObject.activeSelf));
	}

	/// <summary>
	/// The game's actions go to a server of this job's own (the same data) until disposed: one that has
	/// answered no fight yet, whatever fights the other tests had the shared server answer before.
	/// </summary>
	internal sealed class OwnServer : IDisposable
	{
		readonly GameServer _server;
		readonly string _shared;

		public OwnServer()
		{
			int port = FreePort();
			_server = new GameServer(port, System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
			_server.Start();
			_shared = EngineHost.HostMap["game.example"];
			EngineHost.HostMap["game.example"] = "127.0.0.1:" + port;
		}

		public void Dispose()
		{
			EngineHost.HostMap["game.example"] = _shared;
			_server.Stop();
		}
	}

	[Fact]
	public void PvP_the_player_beats_the_second_opponent_rises_to_silver_and_the_rating_and_round_move()
	{
		using OwnServer server = new OwnServer();
		PvPEnterance entrance = FromLobby<PvPEnterance>("tk2dEvent_PVPSelect");
		Assert.True(Press(entrance, "Btn_PvP"));
		Assert.True(Game.RunUntil(() => Open<PvPMeta>() != null));
		PvPMeta arena = Open<PvPMeta>();
		EngineHost.Run(2);
		// The first round, the rating 5 short of bronze's top.
		Assert.Equal("195/200", Text(arena, "myInfo/_remain"));
		Assert.Equal("Round 1", Text(arena, "_txtRound"));
		Match(arena);

		// A tap on the second opponent picks it and turns the first off.
		Assert.True(PressItem(arena, "enemy1"));
		Assert.False(arena.transform.Find("enemy0").GetComponent<tk2dUIToggleButton>().IsOn);
		Assert.True(arena.transform.Find("enemy1").GetComponent<tk2dUIToggleButton>().IsOn);

		// The server names the opponent's goddess: the sea's.
		PvPEnemyData.List.Find(e => e.Name == "Challenger").DataHash["sisterid"] = "SIS_SEA";
		Assert.True(Press(arena, "BtnPlay"));
		Assert.True(Press(Open<PartySelectUI>(), "BtnStart"));
		Assert.True(Game.RunUntil(() => Scenes.Current == "pvp", 300));
		Assert.Equal("Challenger", PvPData.Get().Name);
		// The opponent's goddess is the one the server names for the opponent, not the player's own.
		Assert.True(Game.RunUntil(() => PvPContext.Shared.enemysister != null, 300));
		Assert.Equal("SIS_DOG", PlayerInfo.Shared.SelectedSister);
		Assert.Equal(SisterUnit.SisterVariation.SIS_SEA, PvPContext.Shared.enemysister.Variation);

		// The player's heroes beat the weaker opponent; the server's answer to the win moves the rating.
		Assert.True(Fight(() => Open<PVPResult>() != null, 3000));
		PVPResult result = Open<PVPResult>();
		Assert.False(BattleResultReadyScene.isFailed);
		Assert.True(PvPResultData.Get().IsWin);
		Assert.Equal(205, PvPResultData.Get().CurrentRating);

		// The rating crosses bronze's top: the league rise shows over the result, which comes back once it is closed.
		Assert.True(Game.RunUntil(() => Open<PvPLeagueRisePopup>() != null, 300));
		PvPLeagueRisePopup rise = Open<PvPLeagueRisePopup>();
		Assert.Equal("Bronze", Text(rise, "_before"));
		Assert.Equal("Silver", Text(rise, "_after"));
		Assert.Equal("+10", Text(result, "rating"));
		Assert.True(Press(rise, "Exit"));
		Assert.True(Game.RunUntil(() => result.gameObject.activeInHierarchy, 30));
		Assert.True(Press(result, "OnNext"));

		// Back at the PvP screen, the server's standing after the win: silver, 5 of its 300, one win, the second round.
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 3000));
		Assert.True(Game.RunUntil(() => Open<PvPMeta>() != null));
		arena = Open<PvPMeta>();
		EngineHost.Run(2);
		Assert.Equal("5/300", Text(arena, "myInfo/_remain"));
		Assert.Equal("Silver", Text(arena, "myInfo/_league/_name"));
		Assert.Equal("1 win(s)", Text(arena, "myInfo/_totalWin"));
		Assert.Equal("Round 2", Text(arena, "_txtRound"));
		CloseAll();
	}

	[Fact]
	public void PvP_items_are_taken_while_the_gold_lasts_and_one_past_it_is_refused()
	{
		long gold = PlayerInfo.Shared.Golds;
		string opponents = System.IO.Path.Combine(AppContext.BaseDirectory, "data", "actions", "pvpmatching", "playerid=" + HSPCore.GuestMemberNo + ".json");
		try
		{
			PlayerInfo.Shared.Golds = 1000;
			PvPEnterance entrance = FromLobby<PvPEnterance>("tk2dEvent_PVPSelect");
			// The arena's banner, a blank placeholder in the downloaded dungeon images, is shown.
			Assert.True(entrance.transform.Find("pvpImage").GetComponent<Renderer>().enabled);
			Assert.True(Press(entrance, "Btn_PvP"));
			Assert.True(Game.RunUntil(() => Open<PvPMeta>() != null));
			PvPMeta arena = Open<PvPMeta>();
			EngineHost.Run(2);

			// The extra blocks, 300 gold: taken, its price shown and the gold shown less it.
			Assert.True(PressItem(arena, "item0"));
			EngineHost.Run(1);
			Assert.Equal(new[] { "PVP_ITEM_1_ADDBLOCK" }, PvPWorldManager.ItemKeys.ToArray());
			Assert.Equal("300", Text(arena, "_itemValue"));
			Assert.Equal("700", PlayerInfoBar.Shared.txtGold.text);

			// The skill points, 800 more: past the gold, refused with the offer of the gold shop.
			Assert.True(PressItem(arena, "item2"));
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOGOLD_NAME"), CoreServer.OpenMessageBox().TitleStr);
			Assert.Equal(new[] { "PVP_ITEM_1_ADDBLOCK" }, PvPWorldManager.ItemKeys.ToArray());

			// An opponent the server sends without a party is listed with none, and the list goes on.
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(opponents));
			System.IO.File.WriteAllText(opponents, "{\"pvpmatching\": [{\"name\": \"Loner\"}, {\"name\": \"Rival\"}], \"pvp_playerinfo\": {\"remaintime\": 600}}");
			Program.Tap(CoreServer.OpenMessageBox().BtnCancel);
			Match(arena);
			Assert.Empty(PvPEnemyData.List[0].Party);
		}
		finally
		{
			System.IO.File.Delete(opponents);
			PlayerInfo.Shared.Golds = gold;
			CloseAll();
		}
	}

	[Fact]
	public void Rankings_list_the_seasons_and_the_friends_ranks_the_server_sends()
	{
		PvPEnterance entrance = FromLobby<PvPEnterance>("tk2dEvent_PVPSelect");
		Assert.True(Press(entrance, "Btn_PvP"));
		Assert.True(Game.RunUntil(() => Open<PvPMeta>() != null));
		Assert.True(Press(Open<PvPMeta>(), "OnRank"));
		Assert.True(Game.RunUntil(() => Open<PvPRank>() != null));
		PvPRank ranks = Open<PvPRank>();

		// The season's ranks in the server's order; the player, not among them, has no rank.
		Transform total = ranks.transform.Find("total");
		string[] names = Array.ConvertAll(total.Find("scroll/content").GetComponentsInChildren<PvPRankView>(), v => v.transform.Find("_name").GetComponent<DynamicText>().Text);
		Assert.Equal(new[] { "Champion", "Challenger", "Rival" }, names);
		Assert.Equal("-", Text(total.Find("mine"), "_rankText"));
		// A day and more left to the settling shows the days.
		Assert.True(Game.RunUntil(() => Text(ranks, "_remainTime") == "1 day(s) left", 10));

		// The friends' tab: the player is second of the two.
		Assert.True(PressItem(ranks, "tabs/friends"));
		Transform friends = ranks.transform.Find("friends");
		Assert.True(friends.gameObject.activeSelf);
		Assert.False(total.gameObject.activeSelf);
		Assert.Equal("02", Text(friends.Find("mine"), "_rankText"));

		// The rewards' tab: its book tells how the rewards are given.
		Assert.True(PressItem(ranks, "tabs/reward"));
		Assert.True(PressItem(ranks, "reward/_book"));
		// The balloon's mesh stays hidden: its stream draws the text.
		Assert.Equal("Ranking rewards are given out each week by league and rank.", Field<List<AlphaText>>(Field<AlphaTextStream>(ranks.transform.Find("reward/_book").GetComponentInChildren<IconDescription>(), "_descStream"), "_lines")[0].Text);
		CloseAll();
	}

	[Fact]
	public void A_player_ranked_off_the_downloaded_list_is_pinned_at_the_servers_rank()
	{
		PvPEnterance entrance = FromLobby<PvPEnterance>("tk2dEvent_PVPSelect");
		Assert.True(Press(entrance, "Btn_PvP"));
		Assert.True(Game.RunUntil(() => Open<PvPMeta>() != null));
		int rank = PvPPlayerInfo.Shared.Rank;
		try
		{
			// The server ranks the player fifth, among none of the three rows it sent.
			PvPPlayerInfo.Shared.Rank = 5;
			Assert.True(Press(Open<PvPMeta>(), "OnRank"));
			Assert.True(Game.RunUntil(() => Open<PvPRank>() != null));
			Assert.Equal("05", Text(Open<PvPRank>().transform.Find("total/mine"), "_rankText"));
		}
		finally
		{
			PvPPlayerInfo.Shared.Rank = rank;
			CloseAll();
		}
	}

	[Fact]
	public void The_lobby_statue_of_last_seasons_first_opens_the_top_rankers()
	{
		Game.ToLobby();
		CloseAll();
		TopRankerStatue statue = LobbyUIManager.Shared.GetComponentInChildren<TopRankerStatue>();
		Assert.Equal("Champion", statue.transform.Find("_name").GetComponent<DynamicText>().Text);
		// Pressed, the statue greys; let go, it is white again and opens the top rankers.
		tk2dSlicedSprite frame = Field<tk2dSlicedSprite>(statue, "_sprite");
		Assert.True(statue.GetComponent<tk2dUIItem>().SimulatePress());
		Assert.NotEqual(Color.white, frame.color);
		statue.GetComponent<tk2dUIItem>().SimulateRelease();
		Assert.Equal(Color.white, frame.color);
		Assert.True(Game.RunUntil(() => Open<TopRankerPopup>() != null));
		TopRankerView[] rows = Open<TopRankerPopup>().GetComponentsInChildren<TopRankerView>();
		Assert.Equal(new[] { "Champion", "Duelmaster", "Ironwall" }, Array.ConvertAll(rows, r => r.transform.Find("_nickName").GetComponent<DynamicText>().Text));
		Assert.Equal("2nd", Text(rows[1], "_rank"));
		CloseAll();
	}

	/// <summary>The player taps a hero of the party list; a lock layer shown over the hero catches the tap, as on the screen.</summary>
	internal static bool TapHero(Component hero)
	{
		Transform lockLayer = hero.transform.Find("_sprLockLayer");
		if (lockLayer != null && lockLayer.gameObject.activeInHierarchy) return lockLayer.GetComponent<tk2dUIItem>().SimulateClick();
		return hero.GetComponent<tk2dUIItem>().SimulateClick();
	}

	[Fact]
	public void Soul_a_new_players_first_visit_plays_its_two_scenes_once_each_recorded()
	{
		List<string> seen = StoryTests.Seen;
		try
		{
			// A player who has not been to the soul region yet.
			StoryTests.Seen = seen.FindAll(id => !id.StartsWith("SQ_SOUL_"));
			Game.ToLobby();
			CloseAll();
			Assert.True(Press(LobbyUIManager.Shared, "tk2dEvent_Soul"));
			foreach (string scene in new[] { "SQ_SOUL_0", "SQ_SOUL_1" })
			{
				Assert.True(Game.RunUntil(() => Open<CutsceneFlowController>() != null && Open<CutsceneFlowController>().name == scene, 300), scene + " not played");
				Assert.True(Game.RunUntil(() => PlayerCutsceneData.Contains(scene), 600), scene + " not recorded");
			}

			// The next visit opens the floors with no scene.
			SoulSelectUI soul = FromLobby<SoulSelectUI>("tk2dEvent_Soul");
			EngineHost.Run(60);
			Assert.Null(Open<CutsceneFlowController>());
			Assert.True(soul.gameObject.activeInHierarchy);
		}
		finally
		{
			StoryTests.Seen = seen;
			CloseAll();
		}
	}

	[Fact]
	public void Soul_a_used_heros_lock_catches_the_tap_until_its_reset_frees_it()
	{
		SoulSelectUI soul = FromLobby<SoulSelectUI>("tk2dEvent_Soul");
		Assert.True(Press(soul, "BtnPlay"));
		PartySelectUI party = Open<PartySelectUI>();
		EngineHost.Run(2);
		PartySelectUIUnitInfo used = Array.Find(party.GetComponentsInChildren<PartySelectUIUnitInfo>(), h => h._unitDefinition != null && h._unitDefinition.key == "u_47");
		Assert.True(used.transform.Find("_sprLockLayer").gameObject.activeSelf);
		Assert.Equal("Used today", Text(used, "_txtLockTitle"));

		// The tap lands on the lock: the hero is not taken.
		Assert.True(TapHero(used));
		Assert.DoesNotContain("u_47", party._preset.PartyIDList);
		Assert.False(used.GetComponent<tk2dUIToggleButton>().IsOn);

		// The hero's reset, paid in jewels, frees it; then a tap takes it.
		Assert.True(Press(used, "BtnReset"));
		Assert.True(Game.RunUntil(() => Open<SoulUnitReset>() != null));
		Assert.True(Press(Open<SoulUnitReset>(), "BtnBuy"));
		Assert.True(Game.RunUntil(() => Open<SoulUnitReset>() == null));
		Assert.False(used.transform.Find("_sprLockLayer").gameObject.activeSelf);
		Assert.True(used._unitDefinition.lockDate < DateTime.UtcNow);
		Assert.True(TapHero(used));
		Assert.Contains("u_47", party._preset.PartyIDList);
		Assert.True(used.GetComponent<tk2dUIToggleButton>().IsOn);
		CloseAll();
	}

	[Fact]
	public void Soul_a_cleared_floor_is_reopened_by_its_reset()
	{
		SoulSelectUI soul = FromLobby<SoulSelectUI>("tk2dEvent_Soul");
		SoulSelectView[] floors = soul.GetComponentsInChildren<SoulSelectView>();
		Assert.True(floors[1].GetComponent<tk2dUIItem>().SimulateClick());
		Assert.Equal("STAGE_SUBSCENARIO_SOUL_REGION_2", SoulSelectUI.stageID);
		// A cleared floor offers its reset in place of the start.
		Assert.False(TryPress(soul, "BtnPlay"));
		Assert.True(Press(soul, "OnReset"));
		Assert.True(Game.RunUntil(() => Open<SoulReset>() != null));
		Assert.Equal("50", Text(Open<SoulReset>(), "txtPriceValue"));
		// The floor's first-clear and later rewards, 200 gold each.
		Assert.Equal(new[] { "200", "200" }, new[] { Text(Open<SoulReset>(), "txtCurrentRewardValue"), Text(Open<SoulReset>(), "txtAfterRewardValue") });

		Assert.True(Press(Open<SoulReset>(), "tk2dEvent_BtnOK"));
		Assert.True(Game.RunUntil(() => Open<SoulReset>() == null));
		Assert.Equal(1, PlayableSubscenario.GetValue(SoulSelectUI.chapterID)[1].ReopenCount);
		Assert.True(soul.transform.Find("_btnStart").gameObject.activeSelf);
		CloseAll();
	}

	[Fact]
	public void ThreeWaves_nine_heroes_of_nine_characters_fill_the_three_teams_and_the_lobby_opens()
	{
		PvPEnterance entrance = FromLobby<PvPEnterance>("tk2dEvent_PVPSelect");
		Assert.True(Press(entrance, "Btn_RPvPWaves"));
		Assert.True(Game.RunUntil(() => Open<PvPWavesPartySelect>() != null));
		PvPWavesPartySelect teams = Open<PvPWavesPartySelect>();
		EngineHost.Run(2);
		StageHeroIconMgr[] joins = teams.GetComponentsInChildren<StageHeroIconMgr>();
		PvPWavesUIItemUnitInfo[] heroes = teams.GetComponentsInChildren<PvPWavesUIItemUnitInfo>();
		// A character already in a team (from the player's last visit) stays there.
		HashSet<string> characters = new HashSet<string>();
		foreach (PvPWavesUIItemUnitInfo hero in heroes)
			if (hero._unitDefinition != null && hero.IsPreset) characters.Add(hero._unitDefinition.characterKey);
		foreach (PvPWavesUIItemUnitInfo hero in heroes)
		{
			// Nine heroes fill the three teams.
			if (teams._presetMgr.GetPartyIDListTotalCount() == 9) break;
			if (hero._unitDefinition == null || hero.IsPreset || !characters.Add(hero._unitDefinition.characterKey)) continue;
			// The player picks the hero, then a team with room for it.
			int team = 0;
			while (teams._presetMgr.GetPartyIDListCountByTeamIdx(team) >= 3) team++;
			Assert.True(TapHero(hero));
			Assert.True(Press(joins[team], "OnBtnJoinClick"));
		}
		Assert.Equal(9, characters.Count);
		for (int team = 0; team < 3; team++) Assert.Equal(3, teams._presetMgr.GetPartyIDListCountByTeamIdx(team));

		Assert.True(Press(teams, "BtnStart"));
		Assert.True(Game.RunUntil(() => Open<TWLobbyUIManager>() != null));
		TWLobbyUIManager lobby = Open<TWLobbyUIManager>();
		Assert.Equal("Guest", lobby.transform.Find("_txtMyName").GetComponent<DynamicText>().Text);
		Assert.True(lobby.transform.Find("_goEnteranceLayer").gameObject.activeSelf);
		// Today's reward for a won match, from the daily reward sheet.
		Assert.Equal("X 100", Text(lobby, "_txtRewardValue"));

		// The practice room takes a room number only: typed letters are refused and cleared.
		Assert.True(Press(lobby, "BtnPractice"));
		Assert.True(Game.RunUntil(() => Open<TWRoomSelect>() != null));
		TWRoomSelect room = Open<TWRoomSelect>();
		Assert.True(room.transform.Find("textInput").GetComponent<tk2dUIItem>().SimulateClick());
		EngineHost.Run(2);
		Assert.True(EngineHost.TypeOnKeyboard("abc"));
		EngineHost.Run(2);
		Assert.Equal("abc", room.transform.Find("textInput").GetComponent<tk2dUITextInput>().Text);
		Assert.True(Press(room, "Btn_Confirm"));
		Assert.Equal("", room.transform.Find("textInput").GetComponent<tk2dUITextInput>().Text);
		Assert.Equal(TWLobbyUIManager.MatchState.Lobby, lobby.CurrentMatchState);
		CloseAll();
	}

	[Fact]
	public void ThreeWaves_the_guardian_the_player_picks_becomes_the_teams_guardian()
	{
		PvPEnterance entrance = FromLobby<PvPEnterance>("tk2dEvent_PVPSelect");
		Assert.True(Press(entrance, "Btn_RPvPWaves"));
		Assert.True(Game.RunUntil(() => Open<PvPWavesPartySelect>() != null));
		Assert.True(Press(Open<PvPWavesPartySelect>(), "BtnSister"));
		Assert.True(Game.RunUntil(() => Open<TWGuardianSelectUIManager>() != null));
		TWGuardianSelectUIManager guardians = Open<TWGuardianSelectUIManager>();
		TWGuardianSelectSister[] listed = guardians.GetComponentsInChildren<TWGuardianSelectSister>();
		Assert.Equal(new[] { "SIS_FOREST", "SIS_SEA", "SIS_DOG" }, Array.ConvertAll(listed, g => g._sisterDef.Id));
		// The guardian already chosen offers no confirm.
		Assert.False(TryPress(guardians, "BtnConfirm"));
		// The guardian's first skill, pressed four times: picked at level 1, then its levels 2 and 3, then 1 again.
		string[] levels = new string[4];
		for (int press = 0; press < 4; press++)
		{
			Assert.True(PressItem(guardians, "skill2"));
			levels[press] = string.Join(" | ", Text(guardians, "txtLevel"), Text(guardians, "txtName"), Text(guardians, "txtDesc"), Text(guardians, "skill2/_txtLevel"));
		}
		Assert.Equal(new[] {
			"LV 1 | Vine Arm | The forest guardian's arm binds the foe. | 1",
			"LV 2 | Vine Arm II | The forest guardian's arm binds the foe for longer. | 2",
			"LV 3 | Vine Arm III | The forest guardian's arm binds the foe for longest. | 3",
			"LV 1 | Vine Arm | The forest guardian's arm binds the foe. | 1" }, levels);
		try
		{
			Assert.True(listed[2].GetComponent<tk2dUIItem>().SimulateClick());
			Assert.True(Press(guardians, "BtnConfirm"));
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.SelectedSister == "SIS_DOG"));
			Assert.Equal("ps_3", PlayerInfo.Shared._PvPWavesPresetManager.SisterID);
			Assert.False(TryPress(guardians, "BtnConfirm"));
		}
		finally
		{
			// Back to the first guardian, as the other jobs expect.
			Assert.True(listed[0].GetComponent<tk2dUIItem>().SimulateClick());
			Assert.True(Press(guardians, "BtnConfirm"));
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.SelectedSister == "SIS_FOREST"));
			CloseAll();
		}
	}
}


using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game;

[Collection("game")]
public class ModesTests
{
	readonly Game _game;

	public ModesTests(Game game) { _game = game; }

	[Fact]
	public void PvP_matches_two_opponents_and_fights_the_chosen_one_in_the_pvp_scene()
	{
		PvPEnterance entrance = FromLobby<PvPEnterance>("tk2dEvent_PVPSelect");
		Assert.True(Press(entrance, "Btn_PvP"));
		Assert.True(Game.RunUntil(() => PvPMeta.Shared != null));
		Assert.Equal(ELEAGUE_TYPE.BRONZE, PvPPlayerInfo.Shared.League);
		Assert.Equal(5, PlayerInfo.Shared.PvPTicketCount);

		ArenaTests.Match(PvPMeta.Shared);
		Assert.True(Game.RunUntil(() => PvPEnemyData.List.Count == 2));
		PvPEnemyInfo[] shown = PvPMeta.Shared.GetComponentsInChildren<PvPEnemyInfo>();
		Assert.Equal(2, shown.Length);
		Assert.True(shown[0].GetComponent<tk2dUIToggleButton>().IsOn);

		Assert.True(Press(PvPMeta.Shared, "BtnPlay"));
		PartySelectUI party = Open<PartySelectUI>();
		Assert.True(Press(party, "BtnStart"));
		Assert.True(Game.RunUntil(() => Scenes.Current == "pvp", 300));
		Assert.Equal("Rival", PvPData.Get().Name);
		Assert.Equal(3, PvPData.Get().EnemyParty.Count);
		// The fight begins against the opponent's three heroes.
		Assert.True(Game.RunUntil(() => PvPController.Shared != null && PvPController.Shared.CurrentState == BattleController.State.RUNNING, 600));
		Assert.Equal(3, PvPContext.Shared.GetEnemies().Length);

		// The opponent's stronger heroes win; the server's answer to the loss ends the run.
		Assert.True(Game.RunUntil(() => Open<PvPWin10>() != null, 3000));
		PvPWin10 end = Open<PvPWin10>();
		Assert.True(BattleResultReadyScene.isFailed);
		Assert.False(PvPResultData.Get().IsWin);
		Assert.Equal(190, PvPResultData.Get().CurrentRating);
		Assert.Equal("-5", end.transform.Find("score").GetComponent<tk2dTextMesh>().text);
		Assert.Equal("BRONZE", end.transform.Find("leagueText").GetComponent<tk2dTextMesh>().text);

		// Confirming goes home; back in the lobby after a PvP fight, the PvP screen opens again.
		Assert.True(Press(end, "Exit"));
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 3000));
		Assert.True(Game.RunUntil(() => Open<PvPMeta>() != null));
		CloseAll();
	}

	static GameObject _lobbyServer;

	static void StartLobbyServer()
	{
		if (_lobbyServer != null) return;
		EngineHost.HostMap[Config.McdfUrl] = "127.0.0.1";
		// A port free on this machine, where other programs may listen on the usual one.
		Config.McdfPort = FreePort();
		LANDERA.Multi.ServerSetting.uLinkPort = Config.McdfPort;
		_lobbyServer = EngineHost.Build("MultiLobbyServer", new[] { "LANDERA.Multi.ServerSetting", "LANDERA.Multi.LoadBalancer", "LANDERA.Multi.MultiLobby _proxyPrefab=@Multi/MultiLobbyProxy _ownerPrefab=@Multi/MultiLobbyServer" });
		UnityEngine.Object.DontDestroyOnLoad(_lobbyServer);
		EngineHost.Run(5);
	}

	[Fact]
	public void Raid_looks_for_a_partner_through_the_lobby_server_then_plays_with_a_bot_in_the_raid_scene()
	{
		StartLobbyServer();
		object lobbyAnswer = null;
		LANDERA.Multi.NetworkError heard = e => lobbyAnswer = e;
		LANDERA.Multi.MultiLobbyProxyRPC.OnResponseServerError += heard;
		try
		{
			DungeonMeta raids = FromLobby<DungeonMeta>("tk2dEvent_RaidSelect");
			Assert.True(Press(raids.GetComponentInChildren<DungeonView>(), "OnPlay"));
			DungeonSelectUI stages = Open<DungeonSelectUI>();
			Assert.Equal("STAGE_RAID_GOLEM_1", DungeonSelectUI.stageID);
			Assert.True(Press(stages, "OnPlay"));
			Assert.True(Press(Open<PartySelectUI>(), "BtnStart"));
			Assert.True(Game.RunUntil(() => RaidUI.Shared != null));

			// A random partner: the game asks the lobby server for a game server; none is registered.
			Assert.True(Press(RaidUI.Shared, "ButtonRandom"));
			Assert.True(Game.RunUntil(() => lobbyAnswer != null));
			Assert.Equal(LANDERA.Multi.ENETWORK_ERROR_CODE.SERVER_IS_FULL, lobbyAnswer);
			Assert.Equal(RaidUI.WaitingPhase.FindingFriend, RaidUI.Shared.CurrentPhase);

			// Nobody joins in 20 seconds: the server sends a bot partner, ready at once.
			Assert.True(Game.RunUntil(() => RaidUI.Shared.CurrentPhase == RaidUI.WaitingPhase.Connected, 700));
			Assert.True(RaidUI.IsBotPlay);
			Assert.StartsWith("Helper_", RaidData.Get().visualNickname);
			Assert.Equal(3, RaidData.Get().party.Count);

			Assert.True(Press(RaidUI.Shared, "ButtonPlay"));
			Assert.True(Game.RunUntil(() => Scenes.Current == "Raid", 300));
			// The raid begins with the player's party and the partner's.
			Assert.True(Game.RunUntil(() => RaidController.Shared != null && RaidController.Shared.CurrentState == BattleController.State.RUNNING, 600));

			// The boss falls; the result shows the clear and the chest the server gave.
			Assert.True(Game.RunUntil(() => RaidController.Shared.CurrentState == BattleController.State.RESULT, 3000));
			BattleUnit boss = Assert.Single(BattleWorldManager.Shared.GetUnits(BattleArmySide.RIGHT_SIDE, false));
			Assert.False(boss.IsAlive);
			Assert.False(BattleResultReadyScene.isFailed);
			RaidResultManager result = UnityEngine.Object.FindObjectOfType<RaidResultManager>();
			Assert.True(result.gameObject.activeInHierarchy);
			Assert.Equal(100, Assert.Single(RaidResult.Get().myReward).goldAmount);
			Assert.True(Game.RunUntil(() => TryPress(result, "ButtonConfirm"), 300));
			// The opened chest shows the gold image.
			Assert.Equal("gold", Field<tk2dSpriteFromTexture>(result, "_myItem").texture.name);
			Assert.Equal("STAGE CLEAR", result.transform.Find("_txtStageClear").GetComponent<tk2dTextMesh>().text);
			Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 3000));
		}
		finally
		{
			LANDERA.Multi.MultiLobbyProxyRPC.OnResponseServerError -= heard;
		}
		CloseAll();
	}

	[Fact]
	public void Only_the_raids_the_server_lists_as_playable_are_shown()
	{
		// Two raids are defined; the player's playable list names one.
		Assert.Equal(2, LocalDatabase.Shared.GetDefinitions<RaidListData>().Length);
		DungeonMeta raids = FromLobby<DungeonMeta>("tk2dEvent_RaidSelect");
		DungeonView card = Assert.Single(raids.GetComponentsInChildren<DungeonView>());
		Assert.Equal("Golem Raid", card.transform.Find("_titleText").GetComponent<tk2dTextMesh>().text);
		Assert.True(card.transform.Find("_playLayer").gameObject.activeSelf);
		Assert.False(card.transform.Find("_locked").gameObject.activeSelf);
		CloseAll();
	}

	[Fact]
	public void RealTimePvP_asks_the_lobby_server_for_a_game_server_and_waits_while_none_is_registered()
	{
		StartLobbyServer();
		object lobbyAnswer = null;
		LANDERA.Multi.NetworkError heard = e => lobbyAnswer = e;
		LANDERA.Multi.MultiLobbyProxyRPC.OnResponseServerError += heard;
		try
		{
			PvPEnterance entrance = FromLobby<PvPEnterance>("tk2dEvent_PVPSelect");
			Assert.True(Press(entrance, "Btn_RPvP"));
			Assert.True(Press(Open<PartySelectUI>(), "BtnStart"));
			Assert.True(Game.RunUntil(() => PvPUI.Shared != null && Open<PvPUI>() != null));

			Assert.True(Press(PvPUI.Shared, "ButtonRandom"));
			Assert.True(Game.RunUntil(() => lobbyAnswer != null));
			Assert.Equal(LANDERA.Multi.ENETWORK_ERROR_CODE.SERVER_IS_FULL, lobbyAnswer);
			EngineHost.Run(60);
			Assert.Equal(uLink.NetworkStatus.Connected, uLink.Network.status);
			Assert.Equal("UI_Home", Scenes.Current);

			// The player gives up: the room is left and the connection closed.
			Assert.True(Press(PvPUI.Shared, "Exit"));
			Assert.True(Game.RunUntil(() => uLink.Network.status == uLink.NetworkStatus.Disconnected));
		}
		finally
		{
			LANDERA.Multi.MultiLobbyProxyRPC.OnResponseServerError -= heard;
		}
		CloseAll();
	}

	[Fact]
	public void ThreeWaves_takes_a_character_once_across_its_teams_and_starts_only_with_nine_heroes()
	{
		PvPEnterance entrance = FromLobby<PvPEnterance>("tk2dEvent_PVPSelect");
		Assert.True(Press(entrance, "Btn_RPvPWaves"));
		Assert.True(Game.RunUntil(() => Open<PvPWavesPartySelect>() != null));
		PvPWavesPartySelect teams = Open<PvPWavesPartySelect>();
		EngineHost.Run(2);
		Assert.False(TryPress(teams, "BtnStart"));

		// Once a knight joins a team, the player's other knights lock; a hero of another character does not.
		List<PvPWavesUIItemUnitInfo> knights = new List<PvPWavesUIItemUnitInfo>(), others = new List<PvPWavesUIItemUnitInfo>();
		foreach (PvPWavesUIItemUnitInfo hero in teams.GetComponentsInChildren<PvPWavesUIItemUnitInfo>())
			if (hero._unitDefinition != null) (hero._unitDefinition.characterKey == "cha_knight" ? knights : others).Add(hero);
		Assert.True(knights.Count >= 2 && others.Count >= 1);
		Assert.True(knights[0].GetComponent<tk2dUIItem>().SimulateClick());
		Assert.True(Press(teams.GetComponentInChildren<StageHeroIconMgr>(), "OnBtnJoinClick"));
		Assert.Equal(1, teams._presetMgr.GetPartyIDListCountByTeamIdx(0));
		Assert.True(knights[0].IsPreset);
		Assert.All(knights.GetRange(1, knights.Count - 1), knight => Assert.True(knight.transform.Find("_sprLockLayer").gameObject.activeSelf));
		Assert.All(others, hero => Assert.False(hero.transform.Find("_sprLockLayer").gameObject.activeSelf));
		Assert.False(TryPress(teams, "BtnStart"));
		CloseAll();
	}

	[Fact]
	public void Chat_without_a_lobby_server_tells_the_player_it_is_connecting_and_tries_again()
	{
		Game.ToLobby();
		CloseAll();
		// The lobby tried the chat server when it opened; none answers.
		Assert.Equal(uLobby.LobbyConnectionStatus.Disconnected, uLobby.Lobby.connectionStatus);

		ChatManager chat = LobbyUIManager.Shared.ChatManager;
		Assert.True(chat.toggleBtn.uiItem.SimulateClick());
		ChatPopup window = Open<ChatPopup>();
		Assert.NotNull(window);
		EngineHost.Run(2);
		ChatInput message = window.GetComponentsInChildren<ChatInput>()[0];
		Assert.True(message.UIItem.SimulateClick());
		EngineHost.Run(5);
		int attempts = 0;
		Action<uLobby.LobbyConnectionError> failed = e => attempts++;
		uLobby.Lobby.OnFailedToConnect += failed;
		Assert.True(EngineHost.TypeOnKeyboard("hello"));
		EngineHost.Run(5);
		uLobby.Lobby.OnFailedToConnect -= failed;

		ChatDefinition last = ChatCommunicator.ChannelEntries[ChatCommunicator.ChannelEntries.Count - 1];
		Assert.Equal(ECHAT_ACTION.Notice, last.ActionType);
		Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CHAT_CONNECTING"), last.GetFullMsg());
		Assert.DoesNotContain(ChatCommunicator.ChannelEntries, entry => entry.GetFullMsg() == "hello");
		// The game tried the chat server again, which still does not answer.
		Assert.Equal(1, attempts);
		Assert.Equal(uLobby.LobbyConnectionStatus.Disconnected, uLobby.Lobby.connectionStatus);

		window.Exit();
		Assert.False(chat.toggleBtn.IsOn);
		CloseAll();
	}

	[Fact]
	public void Soul_takes_a_fresh_party_of_three_locks_it_until_midnight_and_keeps_every_rolled_world_rule()
	{
		SoulSelectUI soul = FromLobby<SoulSelectUI>("tk2dEvent_Soul");
		Assert.Equal("STAGE_SUBSCENARIO_SOUL_REGION_1", SoulSelectUI.stageID);
		Assert.Equal("Wanderer", SoulSelectUI.nickName);
		// The floor's first-clear reward: the gold its clear gives.
		Assert.Equal("X200", Text(soul, "_txtRewardValue"));

		Assert.True(Press(soul, "BtnPlay"));
		PartySelectUI party = Open<PartySelectUI>();
		EngineHost.Run(2);
		Assert.False(TryPress(party, "BtnStart"));
		int picked = 0;
		foreach (PartySelectUIUnitInfo hero in party.GetComponentsInChildren<PartySelectUIUnitInfo>())
			if (hero._unitDefinition != null && !hero.transform.Find("_sprLockLayer").gameObject.activeSelf && picked++ < 3) Assert.True(ArenaTests.TapHero(hero));
		// The floor's first rule, faster blocks, as a server may send it: no delay between blocks.
		WorldRuleDefinition.WorldRuleHandlerDefinition boost = LocalDatabase.Shared.GetDefinition<WorldRuleDefinition>("WR_SOUL_REGION_1").handlers.Find(h => h.rule == WorldRule.BOOST_BLOCK);
		float delay = boost.blockValue;
		boost.blockValue = 0f;
		Assert.True(Press(party, "BtnStart"));
		Assert.True(Game.RunUntil(() => Scenes.Current == "Soul", 300));
		Assert.True(Game.RunUntil(() => SoulController.Shared != null && SoulController.Shared.CurrentState == BattleController.State.RUNNING, 600));
		// The world rules the server rolled for this fight, all of them in force.
		Assert.Equal(new List<int> { 0, 1 }, WorldRuleDefinition.wrProbData);
		// The floor's first rule, faster blocks, is told by its banner, then in force: a block the player
		// uses is made up at once.
		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectOfType<WorldRuleDesc>() != null, 300));
		Assert.True(Game.RunUntil(() => BattleWorldManager.Shared.CurrentRule == WorldRule.BOOST_BLOCK, 600));
		ActionBlock used = ActionBlockManager.Shared.GetActiveBlocks()[0];
		Program.Tap(used);
		Assert.True(Game.RunUntil(() => !ActionBlockManager.Shared.GetActiveBlocks().Contains(used), 60));
		EngineHost.Run(1);
		Assert.Equal(ActionBlockManager.kMAX_ACTION_BLOCK_COUNT, ActionBlockManager.Shared.GetActiveBlockCount());
		boost.blockValue = delay;

		DateTime midnight = DateTime.UtcNow.Date.AddDays(1);
		List<BattleUnitDefinition> heroes = PlayerInfo.Shared.partyPreset[4].GetPartyList();
		Assert.Equal(3, heroes.Count);
		Assert.All(heroes, hero => Assert.Equal(midnight, hero.lockDate));

		// The ghosts fall; the result shows the clear and the gold the server gave, then home.
		Assert.True(Game.RunUntil(() => SoulController.Shared.CurrentState == BattleController.State.RESULT, 3000));
		Assert.False(BattleResultReadyScene.isFailed);
		SoulResultUIManager result = UnityEngine.Object.FindObjectOfType<SoulResultUIManager>();
		Assert.True(result.gameObject.activeInHierarchy);
		Assert.True(Game.RunUntil(() => result.txtStageState.text == "Stage Clear" && result.transform.Find("_rewardNum").GetComponent<tk2dTextMesh>().text == "200", 300));
		// A tap on the background frees the lobby button (hides its lock); a tap then reaches it.
		Assert.True(Press(result, "BGClickEvent"));
		Assert.True(Game.RunUntil(() => !result.btnLobby.transform.Find("Lock").gameObject.activeSelf, 600));
		Program.Tap(result.btnLobby.transform);
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 3000));
		CloseAll();
	}
}

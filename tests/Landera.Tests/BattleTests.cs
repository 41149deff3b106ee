using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle jobs from the lobby: stage select, the party, the battle scene run over frames, the
/// result the server answers, and back to the lobby.
/// </summary>
[Collection("game")]
public class BattleTests
{
	readonly Game _game;

	public BattleTests(Game game) { _game = game; }

	/// <summary>Presses the first item of a T (that matches) whose click sends the method, as a player taps it.</summary>
	static void Press<T>(string method, Func<T, bool> which = null) where T : Component
	{
		foreach (T owner in UnityEngine.Object.FindObjectsOfType<T>())
			if (which == null || which(owner))
				foreach (tk2dUIItem item in owner.GetComponentsInChildren<tk2dUIItem>())
					if (item.SendMessageOnClickMethodName == method && item.SimulateClick()) return;
		Assert.Fail("no " + typeof(T).Name + " item sends " + method);
	}

	/// <summary>From the lobby to the battle scene of the first stage: season, stage, party, start.</summary>
	static void StartStageBattle()
	{
		Game.ToLobby();
		LobbyUIManager.Shared.tk2dEvent_StageSelect();
		EngineHost.Run(5);
		Press<EpisodeSeasonSelectItem>("OnStartBtnClick", i => i.transform.parent.name == "content");
		EngineHost.Run(5);
		Assert.NotNull(StageSelectUIManager.Shared);
		Assert.Equal("stage_1_1", StageSelectUIManager.stageID);
		Press<StageSelectUIManager>("BtnPlay");
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 300));
		Press<PartySelectUI>("BtnStart");
		Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));
	}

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
		LobbyUIManager.Shared.tk2dEvent_DungeonSelect();
		Assert.True(Game.RunUntil(() => DungeonMeta.Shared != null, 60));
		Press<DungeonView>("OnPlay");
		EngineHost.Run(5);
		Assert.Equal("stage_dungeon_1_1", DungeonSelectUI.stageID);
		Press<DungeonSelectUI>("OnPlay");
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 60));
		Press<PartySelectUI>("BtnStart");
		Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));

		WinBattle(SceneType.Dungeon);
		Assert.Equal(100, DungeonResultData.Get().Gold);
		Assert.Null(UnityEngine.Object.FindObjectOfType<BattleResultUIManager>());
		Assert.True(UnityEngine.Object.FindObjectOfType<DungeonResultUIManager>().gameObject.activeSelf);
		BackToLobby<DungeonResultUIManager>();
	}

	[Fact]
	public void Secret_dungeon_floor_is_played_with_a_map_in_the_battle_scene_and_its_result_shown()
	{
		Game.ToLobby();
		LobbyUIManager.Shared.tk2dEvent_SecretSelect();
		Assert.True(Game.RunUntil(() => SecretDungeonUI.Shared != null, 60));
		Press<SecretDungeonView>("OnPlay");
		EngineHost.Run(5);
		Assert.Equal("stage_secret_1_1", SecretDungeonSelectUI.stageID);
		Press<SecretDungeonSelectUI>("OnPlay");
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null, 60));
		Press<PartySelectUI>("BtnStart");
		Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));

		WinBattle(SceneType.Secret);
		var result = UnityEngine.Object.FindObjectOfType<SecretResultUIManager>();
		Assert.True(result.gameObject.activeSelf);
		Assert.Null(UnityEngine.Object.FindObjectOfType<DungeonResultUIManager>());
		BackToLobby<SecretResultUIManager>();
	}

	[Fact]
	public void Stage_battle_is_won_over_its_waves_rewarded_by_the_server_and_back_to_the_lobby()
	{
		StartStageBattle();

		WinBattle(SceneType.BATTLE);
		Assert.Equal(new[] { "boss_slime", "mon_slime" }, BattleWorldManager.Shared.GetUnits(BattleArmySide.RIGHT_SIDE, false).Select(u => u.CharacterDefinition.keyname).OrderBy(k => k).ToArray());
		Assert.Equal(3, BattleContext.Shared.GetHeroes().Count(h => h.IsAlive));
		var result = UnityEngine.Object.FindObjectOfType<BattleResultUIManager>();
		Assert.True(result.gameObject.activeSelf);
		Press<BattleResultUIManager>("BGClickEvent");
		Assert.Equal("Stage Clear", result.txtStageState.text);
		Assert.Equal("60", result.txtEarnGoldValue.text);

		BackToLobby<BattleResultUIManager>();
		Assert.Equal(new[] { "loader", "battle", "loader", "UI_Home" }, Scenes.Loaded.Skip(Scenes.Loaded.Count - 4).ToArray());
	}
}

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

	[Fact]
	public void Stage_battle_is_won_over_its_waves_rewarded_by_the_server_and_back_to_the_lobby()
	{
		StartStageBattle();

		Assert.True(Game.RunUntil(() => BattleController.Shared != null && BattleController.Shared.CurrentState == BattleController.State.RESULT, 3000));
		var stage = BattleFlowManager.Shared.StageManager;
		Assert.Equal(2, stage.CurrentWave.No);
		Assert.Equal(new[] { "boss_slime", "mon_slime" }, BattleWorldManager.Shared.GetUnits(BattleArmySide.RIGHT_SIDE, false).Select(u => u.CharacterDefinition.keyname).OrderBy(k => k).ToArray());
		Assert.All(BattleWorldManager.Shared.GetUnits(BattleArmySide.RIGHT_SIDE, false), u => Assert.False(u.IsAlive));
		Assert.Equal(3, BattleContext.Shared.GetHeroes().Count(h => h.IsAlive));
		Assert.True(BattleResultData.Get().isSucceed);

		var result = UnityEngine.Object.FindObjectOfType<BattleResultUIManager>();
		Assert.True(result.gameObject.activeSelf);
		Press<BattleResultUIManager>("BGClickEvent");
		Assert.Equal("Stage Clear", result.txtStageState.text);
		Assert.Equal("60", result.txtEarnGoldValue.text);

		Press<BattleResultUIManager>("tk2dEvent_GoToLobby");
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 600));
		Assert.Equal(new[] { "loader", "battle", "loader", "UI_Home" }, Scenes.Loaded.Skip(Scenes.Loaded.Count - 4).ToArray());
	}
}

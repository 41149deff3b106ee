/*
 * Runs the real-time PvP battle flow as a lazily created singleton built on BattleFlowManager.
 * Init subscribes to the stage manager's run-state and wave-state events and to the world's
 * all-players-dead event, and Clear removes those subscriptions; Init must run before Run, because
 * Run and AdvanceTransition both use the cached world. Run places heroes off the left edge and
 * enemies off the right edge, sets them running, and builds a one-wave stage from the party list.
 * Each AdvanceTime tick waits for the player front line to reach the battle position, then locks
 * all units; once the stage manager reports READY the stage is shown, and at TRANSITION_SHOWED the
 * units are released and the stage runs. The result scene opens when the stage finishes or after a
 * delay once every player is dead.
 */
using UnityEngine;

using System.Collections.Generic;

public class RPvPFlowManager : BattleFlowManager {

	#region Singleton
	/// <summary>
	/// Created on first use by Shared. Purge disposes it and resets it to null, so the next Shared
	/// access builds a fresh instance.
	/// </summary>
	private static RPvPFlowManager _shared = null;
	
	public static RPvPFlowManager Shared { 
		get {
			if (_shared == null) {
				_shared = new RPvPFlowManager();
			}
			return _shared; 
		} 
	}

	/// <summary>
	/// Lets callers check for an instance without the Shared getter creating one.
	/// </summary>
	public static bool isExistShared() {
		return !(_shared == null);
	}

	public static void Purge()
	{
		if (_shared != null)
		{
			_shared.Dispose();
			_shared = null;
		}
	}
		
	#endregion


	public RPvPFlowManager():base() {
		Debug.LogWarning("NEW FLOW.MANAGER");
		// Assigned through the setter, which disposes any stage manager the field already holds.
		StageManager = new RPvPStageManager();
	}

	/// <summary>
	/// Typed view of the base field. Because of the as cast, get returns null when the field holds
	/// a different stage manager type.
	/// </summary>
	public RPvPStageManager StageManager {
		get{ return stageManager as RPvPStageManager; }
		set{ 
			if(stageManager != null) {
				stageManager.Dispose();
			}
			stageManager = value; 
		}
	}

	/// <summary>
	/// Clear runs first because it still needs StageManager to unsubscribe; the field is nulled
	/// only afterwards.
	/// </summary>
	protected override void Dispose() {
		Clear();

		stageManager = null;

		DisposeDelegate();
	}

	protected override void DisposeDelegate() {
		base.DisposeDelegate();
	}

	RPvPWorldManager world = null;

	public override void Init() {
		// Unsubscribing first keeps a repeated Init from stacking duplicate handlers.
		Clear();

		LoadConfig();

		world = RPvPWorldManager.Shared;

		StageManager.OnChangedRunState += HandleChangedStageRunState;
		StageManager.OnChangedWaveState += HandleChangedWaveState;

		world.OnAllPlayerDead += HandleAllPlayerDead;
	}

	protected override void Clear() {

		// StageManager can be null here, for example during Dispose; the empty catch lets Clear go
		// on and detach the world handler.
		try {
			StageManager.OnChangedRunState -= HandleChangedStageRunState;
			StageManager.OnChangedWaveState -= HandleChangedWaveState;
		}
		catch {
		}

		if (world != null)
			world.OnAllPlayerDead -= HandleAllPlayerDead;

		world = null;
	}

	/// <summary>
	/// Applies a HIGH time multiplier using the last-enemy-down config, then schedules
	/// ShowResultScene after BattleResultDelaySec.
	/// </summary>
	void HandleAllPlayerDead() {
		RPvPController.Shared.TimeManager.AddMutiplier(TimeMultiplerLevel.HIGH, "battle.end", 
		                                               Config.dataOnLastEnemyDown.timeScale, 
		                                               Config.dataOnLastEnemyDown.scalingDurationSec);

		MuInterval.SetUnique((run_count)=>{ ShowResultScene(); }, BattleSettingData.Shared.BattleResultDelaySec, 1, false);
	}

	public override void AdvanceTime(float dt_sec) {
		// The transition check runs before the stage manager advances, so a lock triggered this
		// frame is in place before the stage update.
		AdvanceTransition(dt_sec);

		StageManager.AdvanceTime(dt_sec);
	}

	protected override void LoadConfig() {
		base.LoadConfig();
	}

	public override void Run() {
		RunNewStage();
	}

	void RunNewStage() {
		RPvPController.Shared.CurrentState = BattleController.State.READY_STAGE;

		RunOnBeganTransition();

		world.tmLayerBattleUnit.SetLocalZ(100f);

		// Set before InitNewStage so that any READY report from the stage manager is held back by
		// CheckAndTryShowNewStage until the heroes arrive.
		CurrentTransitionState = TransitionState.WAIT_HEROES;
		InitNewStage();

		// Example: with MinCameraPosX 0 and a view width of 1280, min_x = 0 - 640 - 320 = -960, so
		// a hero whose PosX is 100 starts at -1060.
		float min_x = MovingCamera.Shared.MinCameraPosX - ScreenHelper.Shared.CameraViewSize.x/2 - 320f;
		float max_x = MovingCamera.Shared.MaxCameraPosX + ScreenHelper.Shared.CameraViewSize.x/2;

		// battle.unit[hero]
		BattleUnit[] heroes = RPvPContext.Shared.GetHeroes();
		foreach(BattleUnit hero in heroes) {
			// Each hero's original PosX is subtracted, so a larger value places the hero further
			// left; for enemies it is added, pushing them further right.
			hero.PosX = min_x - hero.PosX;
			hero.PosY = -152f;
			hero.MoveRun();
		}

		// battle.unit.hero[sister]
		RPvPContext.Shared.HandleSisterAppear();

		// battle.unit[enemy]
		BattleUnit[] enemies = RPvPContext.Shared.GetEnemies();
		foreach(BattleUnit enemy in enemies) {
			enemy.PosX = max_x + enemy.PosX;
			enemy.PosY = -152f;
			enemy.MoveRun();
		}

		// battle.unit.enemy[sister]
		RPvPContext.Shared.HandleEnemySisterAppear();

		// Advancing by zero updates the camera from the new target unit, and Position is then
		// snapped to TargetPosition.
		MovingCamera.Shared.TargetUnit = RPvPWorldManager.Shared.GetFrontLineUnit(RPvPWorldManager.Shared.PlayerSide);
		MovingCamera.Shared.AdvanceTime(0f);
		
		MovingCamera.Shared.Position = MovingCamera.Shared.TargetPosition;
	}

	#region process fixed batle location
	TransitionState __current_transition_state;

	TransitionState CurrentTransitionState {
		get{ return __current_transition_state; }
		// Every state change is logged.
		set{ __current_transition_state = value; Debug.Log("BATTLE.FLOW:" + CurrentTransitionState); }
	}

	void AdvanceTransition(float dt_sec) {
		// Only WAIT_HEROES does anything. It is polled each tick until the player front line
		// reaches BattleFirstWavePosition, and BeginTransition then moves the state away from
		// WAIT_HEROES, which ends the polling.
		switch(CurrentTransitionState) {
		case TransitionState.WAIT_HEROES: {
			float BATTLE_POS_X = BattleSettingData.Shared.BattleFirstWavePosition;

			float poss_x = world.GetFrontLineX(world.PlayerSide);

			if(poss_x >= BATTLE_POS_X) {
				BeginTransition();

				LockMoveParty();
			}
		}  break;
		}
	}

	void BeginTransition() {
		// From WAIT_HEROES the state moves to BUILD_NEW and a show is attempted; from any other
		// state the current stage is hidden under HIDE_OLD.
		switch(CurrentTransitionState) {
		case TransitionState.WAIT_HEROES: {
			CurrentTransitionState = TransitionState.BUILD_NEW;
			CheckAndTryShowNewStage();
		} break;
		default: {
			CurrentTransitionState = TransitionState.HIDE_OLD;
			StageManager.HideForTransition();
		} break;			
		}
	}

	void CheckAndTryShowNewStage() {
		// Called both from the hero-arrival path and from the READY event, so whichever happens
		// last triggers SHOW_NEW. Any state other than WAIT_HEROES passes the first test.
		if(CurrentTransitionState != TransitionState.WAIT_HEROES && StageManager.CurrentRunState == BattleStageManager.RunState.READY) {
			CurrentTransitionState = TransitionState.SHOW_NEW;

			StageManager.ShowForTransition();
		}
	}

	void InitNewStage() {
		BattleStageDefinition o_stage = BuildPvPStageDefinition();
		StageManager.Init(o_stage);
	}

	/// <summary>
	/// Builds one wave with one spawn per party entry, each at the unit's level with no offset or
	/// delay. An empty party yields a wave with no spawns. The chapter name and priority are fixed
	/// values.
	/// </summary>
	BattleStageDefinition BuildPvPStageDefinition() {
		BattleStageDefinition o_stage = new BattleStageDefinition();

		BattleStageDefinition.WaveDefinition o_wave_def = new BattleStageDefinition.WaveDefinition();

		List<BattleUnitDefinition> l_heroes = RPvPData.Get().party;

		for(int i = 0; i < l_heroes.Count; i++)
		{
			BattleSpawnDefinition o_spawn = new BattleSpawnDefinition();

			o_spawn.SpawnID = l_heroes[i].characterKey;
			o_spawn.Level = (int)l_heroes[i].PlayerUnitExData.level;
			o_spawn.OffsetX = 0f;
			o_spawn.SpawnDelaySec = 0f;

			o_wave_def.spawnEvents.Add(o_spawn);
		}
			
		o_stage.waves.Add(o_wave_def);

		BattleStageDefinition.ChapterData o_chapter = new BattleStageDefinition.ChapterData();
		o_chapter.Name = "VOLCANO";
		o_stage.Chapter = o_chapter;
		o_stage.Priority = 4;


		return o_stage;
	}

	public override void RunOnBeganTransition() {
		base.RunOnBeganTransition();
	}

	public override void RunOnFinishedTransition() {
		base.RunOnFinishedTransition();
	}
	
	void HandleChangedStageRunState(BattleStageManager stage_manager) {
		Debug.Log("STAGE.MANAGER:" + stage_manager.CurrentRunState);
		switch(stage_manager.CurrentRunState) {
		case BattleStageManager.RunState.READY: {
			CheckAndTryShowNewStage();
		} break;
			
		case BattleStageManager.RunState.TRANSITION_SHOWING: {
		} break;
			
		// Units are released and the controller is set to RUNNING before StageManager.Run starts
		// the stage.
		case BattleStageManager.RunState.TRANSITION_SHOWED: {
			UnlockMoveParty();

			world.tmLayerBattleUnit.SetLocalZ(100f);

			BattleController.Shared.CurrentState = BattleController.State.RUNNING;
			RunOnFinishedTransition();

			StageManager.Run();
		} break;
			
		case BattleStageManager.RunState.RUNNING: {
			// Entering RUNNING sets fever to 100.
			RPvPContext.Shared.SetFever(100f);
		} break;
			
		case BattleStageManager.RunState.FINISHED: {
			// ShowResultScene ignores repeat calls while a result scene is active, so this and
			// HandleAllPlayerDead cannot open two.
			ShowResultScene();
		} break;
			
		case BattleStageManager.RunState.TRANSITION_HIDING: {
		} break;
			
		case BattleStageManager.RunState.TRANSITION_HIDDEN: {
		} break;
		}
	}

	/// <summary>
	/// Both sides are locked so no unit walks while the stage is being shown.
	/// </summary>
	public void LockMoveParty() {
		BattleUnit[] heroes = RPvPContext.Shared.GetHeroes();
		foreach(var hero in heroes) {
			hero.IsMoveLock = true;
		}

		BattleUnit[] enemies = RPvPContext.Shared.GetEnemies();
		foreach(var enemy in enemies) {
			enemy.IsMoveLock = true;
		}
	}

	void UnlockMoveParty() {
		BattleUnit[] heroes = BattleContext.Shared.GetHeroes();
		foreach(var hero in heroes) {
			hero.IsMoveLock = false;
		}

		BattleUnit[] enemies = RPvPContext.Shared.GetEnemies();
		foreach(var enemy in enemies) {
			enemy.IsMoveLock = false;
		}
	}

	/// <summary>
	/// Subscribed in Init; every wave state is currently handled as a no-op.
	/// </summary>
	void HandleChangedWaveState(BattleStageManager.WaveState wstate) {
		switch(wstate) {
		case BattleStageManager.WaveState.WAIT: {
		} break;
		case BattleStageManager.WaveState.ACTIVE: {
		} break;
		case BattleStageManager.WaveState.FINISHED_SPAWN: {
		} break;
		case BattleStageManager.WaveState.FINISHED_WAVE: {
		} break;
		}
	}
	#endregion

	/// <summary>
	/// Non-null while a result scene is running; ShowResultScene uses it as a guard.
	/// </summary>
	BattleResultReadyScene resultReadyScene;

	void ShowResultScene() {
		if(resultReadyScene != null) {
			return;
		}
		
		resultReadyScene = new BattleResultReadyScene();

		resultReadyScene.OnFinished += resultReadyScene_OnFinished;
		resultReadyScene.Run();
	}

	void resultReadyScene_OnFinished() {
		// Disposing and nulling the scene allows ShowResultScene to open a new one later.
		resultReadyScene.Dispose();
		resultReadyScene = null;
	}

}

/*
 * Drives a real-time PvP battle as a singleton made by Create: it owns a TimeManager, maps its
 * State onto the world's run state, and each frame passes dt to the flow manager, the RPvPContext,
 * dropped gold, the camera and fever. Run wires the stage and world handlers once, re-initialises
 * the context and flow manager, and moves the state from START to READY_STAGE; Reset finishes the
 * battle, resets the world and runs again. Wave events lock and unlock a horizontal band around
 * the camera, and units and the camera are held inside it.
 */
using UnityEngine;
using System.Collections.Generic;

public class RPvPController : BattleController {
	const float kFEVER_BLOCK_SPAWN_DELAY_SEC = 0.3f;
	const int kFEVER_BLOCK_GAIN_COUNT = 8;

	bool _onPopup;
	FeverModeVisualController feverVis;
	
	RPvPController() {
		TimeManager = new TimeManager();
	}

	
	static RPvPController _shared = null;
	/// <summary>
	/// Stays null until Create is called; unlike the context, it is not created on read.
	/// </summary>
	public static RPvPController Shared {
		get { return _shared; }
	}

	public static void Create() { if (_shared == null) _shared = new RPvPController(); }
	
	
	public static void Purge() {
		if (_shared != null) _shared.Dispose();
		_shared = null;
	}

	#region Implementation of BattleController

	public override TimeManager TimeManager {
		get { return timeManager; }
		protected set {
			if (timeManager != null) timeManager = null;
			timeManager = value;
		}
	}

	public RPvPWorldManager World {
		get { return RPvPWorldManager.Shared; }
	}

	public RPvPContext Context {
		get { return RPvPContext.Shared; }
	}

	public override BattleStageDefinition StageDefinition {
		get { return BattleFlowManager.Shared.StageManager.Definition; }
	}

	public override void RunOnChangedState(BattleController con, BattleController.State newstate, BattleController.State oldstate) {
		base.RunOnChangedState(con, newstate, oldstate);
	}

	/// <summary>
	/// PAUSE pauses the world and every other state sets it running, even when the value is
	/// unchanged; the change event fires only on a real change.
	/// </summary>
	public override BattleController.State CurrentState {
		get { return currentState; }
		set {
			var oldstate = currentState;
			currentState = value;

			switch(CurrentState) {
			case BattleController.State.PAUSE:
				World.CurrentRunState = BattleWorldManager.RunState.PAUSE;
				break;
			default:
				World.CurrentRunState = BattleWorldManager.RunState.RUNNING;
				break;
			}

			if (oldstate != currentState) RunOnChangedState(this, CurrentState, oldstate);
		}
	}

	public override bool IsBattleFinished {
		get {
			switch (CurrentState) {
			case BattleController.State.RESULT_READY:
			case BattleController.State.RESULT:
			case BattleController.State.FINISHED:
				return true;
			default:
				return false;
			}
		}
	}

	/// <summary>
	/// Unsubscribes the three stage handlers; any exception raised while reaching the stage manager
	/// is swallowed.
	/// </summary>
	protected override void Dispose() {
		TimeManager = null;
		try {
			RPvPFlowManager.Shared.StageManager.OnChangedWaveState -= StageManager_OnChangedWaveState;
			RPvPFlowManager.Shared.StageManager.OnLastWaveFoeDieing -= StageManager_OnLastWaveFoeDieing;
			RPvPFlowManager.Shared.StageManager.OnSpawnedFoe -= StageManager_OnSpawnedFoe;
		}
		catch {
		}
	}

	/// <summary>
	/// isInit keeps the stage and world subscriptions from being added again on each Run or Reset.
	/// </summary>
	protected override void OnetimeInit() {
		if (isInit) return;
		isInit = true;

		OnetimeInitDelegate();

		World.OnAddedUnit += HandleBattleWorld_OnAddedUnit;
		World.OnRemovedUnit += HandleBattleWorld_OnRemovedUnit;
	}

	protected override void OnetimeInitDelegate() {
		RPvPFlowManager.Shared.StageManager.OnChangedWaveState += StageManager_OnChangedWaveState;
		RPvPFlowManager.Shared.StageManager.OnLastWaveFoeDieing += StageManager_OnLastWaveFoeDieing;
		RPvPFlowManager.Shared.StageManager.OnSpawnedFoe += StageManager_OnSpawnedFoe;
	}

	/// <summary>
	/// Listeners see START before the flow manager runs and READY_STAGE only after the fever and
	/// action-block handlers are attached.
	/// </summary>
	public override void Run() {
		OnetimeInit();
		
		Context.Init();
		BattleFlowManager.Shared.Init();
		
		CurrentState = BattleController.State.START;
		
		BattleFlowManager.Shared.Run();

		// Run removes any earlier subscription first, so each Reset keeps one fever and action-block
		// handler.
		Context.OnChangedFeverState -= HandleContext_OnChangedFeverState;
		Context.OnChangedFeverState += HandleContext_OnChangedFeverState;
		ActionBlockManager.Shared.OnActionBlockInvoke -= HandleActionBlockManager_OnActionBlockInvokeInFever;
		ActionBlockManager.Shared.OnActionBlockInvoke += HandleActionBlockManager_OnActionBlockInvokeInFever;
		
		CurrentState = BattleController.State.READY_STAGE;
	}

	public override void Reset() {
		// Moving to FINISHED first reports the state change before the world is reset and the
		// battle restarts.
		CurrentState = BattleController.State.FINISHED;
		World.Reset();
		Run();
	}

	public override void RunOnAdvanceTime(float e) { base.RunOnAdvanceTime(e); } 

	public override void AdvanceTime(float dt_sec) {
		float realdt = dt_sec;

		if(this.TimeManager != null) {
			// TimeManager gets unscaled time: dt 0.1 at timeScale 2 becomes 0.05; at timeScale 0
			// it is not advanced.
			if(Time.timeScale > 0f) this.TimeManager.AdvanceTime(realdt * (1.0f / Time.timeScale));
			// 임시코드
			if(LANDERA.Multi.MatchInfo.Inst.State == LANDERA.Multi.MatchInfo.ESTATE.Disconnected
				&& LANDERA.Multi.MatchInfo.Inst.Reason == LANDERA.Multi.MatchInfo.EDISCONNECT_REASON.Timeout)
			{
				// The freeze and the pause repeat on every frame while the timeout lasts; _onPopup
				// makes the error popup appear only once.
				Time.timeScale = 0;
				CurrentState = BattleController.State.PAUSE;
				if(!_onPopup)
				{
					// 로비로 버튼을 이용해서 나가기 위해
					GameObject popup = Object.Instantiate(Resources.Load("Battle/BattleError")) as GameObject;
					BattleErrorUI ctrl = popup.GetComponent<BattleErrorUI>();
					ctrl.Set("TEXT_RECONNECT_IN_LOBBY_TITLE", "TEXT_RECONNECT_IN_LOBBY_DESC",
					         "TEXT_BUTTON_CHECK");
					_onPopup = true;
				}
			}
			else	Time.timeScale = TimeManager.TimeMultiplier;
			// Game systems get dt as it arrives, already scaled by timeScale, the multiplier.
		}

		if (RPvPFlowManager.Shared != null) RPvPFlowManager.Shared.AdvanceTime(dt_sec);
		if(Context != null) Context.AdvanceTime(dt_sec);
		
		AdvanceDropGold(dt_sec);

		if(MovingCamera.Shared != null) {
			// While not paused, the camera follows the player's front-line unit.
			if(CurrentState != State.PAUSE) {
				MovingCamera.Shared.TargetUnit = World.GetFrontLineUnit(World.PlayerSide);
				MovingCamera.Shared.AdvanceTime(dt_sec);
			}
		} 
		
		AdvanceFever(dt_sec);
		RunOnAdvanceTime(dt_sec);
	}

	#region Implementation of BattleContext

	public override float MoveLockMinX {
		get { return moveLockMinX; }
	}

	public override float MoveLockMaxX {
		get { return moveLockMaxX; }
	}

	/// <summary>
	/// Every write refreshes the field-position state of each world unit, so each unit picks up the
	/// new lock.
	/// </summary>
	public override bool IsBattleFieldLocked {
		get { return isBattleFieldLocked; }
		protected set {
			isBattleFieldLocked = value;
			foreach (var u in World.GetAllUnits()) {
				u.MoveManager.UpdateBattleFieldPositionState();
			}
		}
	}

	#endregion

	#region Event handler for Stage

	void StageManager_OnChangedWaveState(BattleStageManager.WaveState wstate) {
		switch (wstate) {
		case BattleStageManager.WaveState.ACTIVE:
		{
			// A wave start locks a band around the camera: with the camera at x 3000, the band
			// runs from 1880 to 4200.
			moveLockMinX = MovingCamera.Shared.Position.x - 1200f + 80;
			moveLockMaxX = MovingCamera.Shared.Position.x + 1200f;
			UpdateDebugFieldLockSprite();
			IsBattleFieldLocked = true;
			break;
		}
		case BattleStageManager.WaveState.FINISHED_WAVE:
			IsBattleFieldLocked = false;
			break;
		default:
			break;
		}
	}

	void HideDebugFieldLockSprite() {
	}

	void UpdateDebugFieldLockSprite() {
	}

	void UpdateCameraLock() {
		// The camera centre is kept half a view inside the band: a 1280-wide view and a band of
		// 1880 to 4200 lock the camera between 2520 and 3560.
		var halfviewsz = ScreenHelper.Shared.CameraViewSize.x / 2f;
		MovingCamera.Shared.LockCamera(MoveLockMinX + halfviewsz, MoveLockMaxX - halfviewsz);
	}
	
	void StageManager_OnLastWaveFoeDieing() {
		// The last foe dying opens the field from 0 to 100000 and frees the camera up to that
		// maximum.
		moveLockMinX = 0f;
		moveLockMaxX = 100000f;
		MovingCamera.Shared.Unlock();
		MovingCamera.Shared.MaxCameraPosX = MoveLockMaxX;
	}

	void StageManager_OnSpawnedFoe(BattleUnit u) {
		if (IsBattleFieldLocked) {
			// While locked, a foe spawning beyond the band widens its far edge to the spawn x plus
			// two collider widths back against the unit's facing: PosX 4300, direction -1 and
			// width 50 give 4400.
			var spawnx = u.PosX + -u.ArmySideDirectionValue * u.BodyCollider.size.x * 2.0f;
			if (moveLockMaxX < spawnx) moveLockMaxX = spawnx;
			UpdateDebugFieldLockSprite();
			UpdateCameraLock();
			u.MoveManager.UpdateBattleFieldPositionState();
		}
	}
	#endregion

	#region Event Handlers for Context

	void HandleContext_OnChangedFeverState(BattleContext.FeverState state) {
		switch (state) {
		case BattleContext.FeverState.FEVERFINISHED:
			HandleFeverEnded();
			break;
		case BattleContext.FeverState.FEVER:
			HandleFeverBegan();
			break;
		}
	}

	void HandleFeverBegan() {
		// Resets the fever sprite's local y and swaps its sprite, then empties the list of fever
		// invokes.
		var fever = GameObject.Find("sprFever");
		if (fever != null) {
			fever.SetLocalY(0.0f);
			var spr = fever.GetComponent<tk2dSprite>();
			if (spr != null)
				spr.SetSprite(5);
		}
		blockInvokesInFever.Clear();
	}

	protected void AdvanceFever(float dt_sec) {
	}

	List<int> blockInvokesInFever = new List<int>();
	void HandleActionBlockManager_OnActionBlockInvokeInFever(ActionBlockType type, int subtype, int level) {
	}

	void HandleFeverEnded() {
		// The controller only forwards the end of fever to the context.
		Context.FinishFever();
	}
	
	#endregion
	
	#region Event handlers for World

	void HandleBattleWorld_OnAddedUnit(BattleUnit u) {
		// Every unit added to the world gets the begin- and end-of-death handlers.
		u.OnBeganDead += HandleUnitBeganDead;
		u.OnEndedDead += HandleUnitEndedDead;
	}

	void HandleBattleWorld_OnRemovedUnit(BattleUnit u) {
	}

	void HandleUnitBeganDead(BattleUnit u) {
		if (u.ArmySide == World.PlayerSide) {
			
		}
		else if (u.ArmySide == World.PlayerFoeSide) {
		}
	}

	void HandleUnitEndedDead(BattleUnit u) {
		if (u.ArmySide == World.PlayerSide) {
		}
		else if (u.ArmySide == World.PlayerFoeSide) {
		}
	}
	
	#endregion

	#endregion
}

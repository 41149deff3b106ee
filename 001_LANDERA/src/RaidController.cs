/*
 * Drives a raid battle frame by frame through one shared instance that exists only after Create.
 * Run subscribes to stage wave events and world unit events once, initialises the raid context and
 * the battle flow, and steps the state from START to READY_STAGE. AdvanceTime handles time scaling
 * and the disconnect pause, then steps the raid flow manager, the context, dropped gold, the
 * camera and fever, and finally raises the advance-time notification. While a wave is active,
 * horizontal movement is locked to a band around the camera that widens as foes spawn beyond it;
 * the lock lifts when the wave finishes or the last foe is dying.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaidController : BattleController
{
	private bool _onPopup;
	private List<int> blockInvokesInFever = new List<int>();
	const float kFEVER_BLOCK_SPAWN_DELAY_SEC = 0.3f;
	const int kFEVER_BLOCK_GAIN_COUNT = 8;

	private static RaidController _shared = null;
	/// <summary>
	/// Unlike RaidContext.Shared, this returns null until Create has been called.
	/// </summary>
	public static RaidController Shared {
		get {
			return _shared;
		}
	}
	
	public static void Create()
	{
		if(_shared == null) {
			_shared = new RaidController();
		}
	}
	
	public static void Purge()
	{
		if(_shared != null) {
			_shared.Dispose();
		}
		_shared = null;
	}
	
	public RaidController()
	{
		this.TimeManager = new TimeManager();
	}
	
	/// <summary>
	/// Dispose sets this to null, after which AdvanceTime skips time scaling and the disconnect
	/// check.
	/// </summary>
	public override TimeManager TimeManager
	{
		get { return timeManager; }
		protected set {
			if(timeManager != null) {
				timeManager = null;
			}
			timeManager = value;
		}
	}
	
	public RaidWorldManager World
	{
		get { return RaidWorldManager.Shared; }
	}
	
	public RaidContext Context
	{
		get { return RaidContext.Shared; }
	}
	
	public override BattleStageDefinition StageDefinition
	{
		get { return BattleFlowManager.Shared.StageManager.Definition; }
	}

	public override void RunOnChangedState (BattleController con, State newstate, State oldstate) {
		base.RunOnChangedState(con, newstate, oldstate);
	}

	public override BattleController.State CurrentState
	{
		get { return currentState; }
		// Every assignment sets the world's run state, PAUSE pausing it and any other state
		// running it; the change event and log fire only when the value differs.
		set {
			State old_state = currentState;
			currentState = value;
			
			switch(CurrentState) {
				case State.PAUSE:	World.CurrentRunState = BattleWorldManager.RunState.PAUSE; break;
				default:			World.CurrentRunState = BattleWorldManager.RunState.RUNNING; break;
			}
			
			if(old_state != currentState) {
				RunOnChangedState(this, CurrentState, old_state);
				Debug.Log("Current State : " + CurrentState);
			}
		}
	}

	public override bool IsBattleFinished {
		get {
			// whether battle is finished or not
			switch(CurrentState) {
				case State.RESULT_READY:
				case State.RESULT:
				case State.FINISHED:
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Stage event removal ignores any exception, for example when the flow or stage manager is no
	/// longer available.
	/// </summary>
	protected override void Dispose()
	{
		TimeManager = null;
		
		try {
			RaidFlowManager.Shared.StageManager.OnChangedWaveState -= this.StageManager_OnChangedWaveState;
			RaidFlowManager.Shared.StageManager.OnLastWaveFoeDieing -= this.StageManager_OnLastWaveFoeDieing;
			RaidFlowManager.Shared.StageManager.OnSpawnedFoe -= this.StageManager_OnSpawnedFoe;
		} catch {}
	}
	
	protected override void OnetimeInit()
	{
		// The isInit guard keeps repeated Run calls, such as those from Reset, from subscribing
		// these handlers again.
		if(isInit) return;
		isInit = true;
		
		OnetimeInitDelegate();

		World.OnAddedUnit += this.HandleBattleWorld_OnAddedUnit;
		World.OnRemovedUnit += this.HandleBattleWorld_OnRemovedUnit;
	}
	
	protected override void OnetimeInitDelegate()
	{
		RaidFlowManager.Shared.StageManager.OnChangedWaveState += this.StageManager_OnChangedWaveState;
		RaidFlowManager.Shared.StageManager.OnLastWaveFoeDieing += this.StageManager_OnLastWaveFoeDieing;
		RaidFlowManager.Shared.StageManager.OnSpawnedFoe += this.StageManager_OnSpawnedFoe;
	}
	
	/// <summary>
	/// The context is initialised before the flow manager, and START is set before the flow runs.
	/// </summary>
	public override void Run()
	{
		OnetimeInit();
		
		Context.Init();
		BattleFlowManager.Shared.Init();
		
		CurrentState = State.START;
		
		BattleFlowManager.Shared.Run();
		
		// battle flow event
		Context.OnChangedFeverState += this.HandleContext_OnChangedFeverState;
		ActionBlockManager.Shared.OnActionBlockInvoke += HandleActionBlockManager_OnActionBlockInvokeInFever;
		
		CurrentState = State.READY_STAGE;
	}
	
	public override void Reset()
	{
		// FINISHED is set first so listeners see the previous battle end before the world resets
		// and Run starts it again.
		CurrentState = State.FINISHED;
		World.Reset();
		Run();
	}

	public override void RunOnAdvanceTime (float e) {
		base.RunOnAdvanceTime(e);
	}

	/// <summary>
	/// The time manager is advanced with dt divided by timeScale, so it runs on unscaled time.
	/// Unless the battle is paused, timeScale is then set to the manager's multiplier, so dt arrives
	/// scaled by it and goes on to the systems below as it is.
	/// </summary>
	public override void AdvanceTime(float dt_sec)
	{
		float prevSec = dt_sec;
		if(TimeManager != null) {
			if(Time.timeScale > 0) {
				// Example: with timeScale 2 and dt 0.032 the manager receives 0.016; at timeScale
				// 0 the step is skipped.
				TimeManager.AdvanceTime(prevSec * (1f/Time.timeScale));
			}
			// After a timeout disconnect while this player has not finished, time freezes and the
			// battle pauses every frame; _onPopup lets the error popup be created only once.
			if ((LANDERA.Multi.MatchInfo.Inst.State == LANDERA.Multi.MatchInfo.ESTATE.Disconnected && LANDERA.Multi.MatchInfo.Inst.Reason == LANDERA.Multi.MatchInfo.EDISCONNECT_REASON.Timeout) && !LANDERA.Multi.MultiManager.Datas.isMyFinished
			    ) {
				Time.timeScale = 0f;
				CurrentState = State.PAUSE;
				if (!_onPopup) {
					GameObject battleErrorObj = Object.Instantiate(Resources.Load("Battle/BattleError")) as GameObject;
					var script = battleErrorObj.GetComponent<BattleErrorUI>();
					script.Set("TEXT_RECONNECT_IN_LOBBY_TITLE", "TEXT_RECONNECT_IN_LOBBY_DESC", "TEXT_BUTTON_CHECK");
					_onPopup = true;
				}	
			} else {
				Time.timeScale = TimeManager.TimeMultiplier;
			}
		}
		
		// update flow manager
		if(RaidFlowManager.Shared != null) {
			// The flow manager and later systems receive the scaled dt unchanged.
			RaidFlowManager.Shared.AdvanceTime(dt_sec);
		}
		
		// update context
		if(Context != null) {
			Context.AdvanceTime(dt_sec);
		}
		
		// gold
		AdvanceDropGold(dt_sec);
		
		// moving camera
		if(MovingCamera.Shared != null && CurrentState != State.PAUSE) {
			MovingCamera.Shared.TargetUnit = World.GetFrontLineUnit(World.PlayerSide, null);
			MovingCamera.Shared.AdvanceTime(dt_sec);
		}
		
		AdvanceFever(dt_sec);
		
		RunOnAdvanceTime(dt_sec);
	}
	
	public override float MoveLockMinX
	{
		get { return moveLockMinX; }
	}
	
	public override float MoveLockMaxX
	{
		get { return moveLockMaxX; }
	}
	
	public override bool IsBattleFieldLocked
	{
		get { return isBattleFieldLocked; }
		// Each unit in the world re-evaluates its field position state whenever the lock changes.
		protected set {
			isBattleFieldLocked = value;
			
			foreach(BattleUnit u in World.GetAllUnits()) {
				u.MoveManager.UpdateBattleFieldPositionState();
			}			
		}
	}
	
	void StageManager_OnChangedWaveState(BattleStageManager.WaveState wstate)
	{
		switch(wstate) {
			case BattleStageManager.WaveState.ACTIVE:
                // Example: with the camera at x 2000 the band is 1102 to 2978.
                moveLockMinX = MovingCamera.Shared.Position.x - 978f +80f;
                moveLockMaxX = MovingCamera.Shared.Position.x + 978f;
                
                UpdateDebugFieldLockSprite();	// 디버그용 라인
                IsBattleFieldLocked = true;
                break;
				
			case BattleStageManager.WaveState.FINISHED_WAVE:
				// Unlocking keeps the band values for the next wave to overwrite.
				IsBattleFieldLocked = false;
				
				break;
		}
	}
	
	void HideDebugFieldLockSprite()
	{
	}
	
	void UpdateDebugFieldLockSprite()
	{
	}
	
	/// <summary>
	/// Narrows the band by half the camera width at each end so the view stays inside it: a 1102 to
	/// 2978 band with a 1280-wide view lets the camera center move from 1742 to 2338.
	/// </summary>
	void UpdateCameraLock()
	{
		float cameraXHalfWidth = ScreenHelper.Shared.CameraViewSize.x / 2;
		MovingCamera.Shared.LockCamera(MoveLockMinX + cameraXHalfWidth, MoveLockMaxX - cameraXHalfWidth);
	}
	
	void StageManager_OnLastWaveFoeDieing()
	{
		// The band widens to 0 through 100000 and the camera is released with that maximum.
		moveLockMinX = 0.0f;
		moveLockMaxX = 100000;
		MovingCamera.Shared.Unlock();
		MovingCamera.Shared.MaxCameraPosX = MoveLockMaxX;
	}
	
	/// <summary>
	/// While locked, the band's maximum grows to cover the foe's position plus two body widths
	/// against its direction value, but never shrinks. Example: a foe at 3000 with direction -1 and
	/// width 50 gives 3100.
	/// </summary>
	void StageManager_OnSpawnedFoe(BattleUnit u)
	{
		if(IsBattleFieldLocked) {
			float extendedMaxX = u.PosX + (-u.ArmySideDirectionValue * u.BodyCollider.size.x * 2);
			if(moveLockMaxX < extendedMaxX) {
				moveLockMaxX = extendedMaxX;
			}
			
			UpdateDebugFieldLockSprite();
			UpdateCameraLock();
			
			u.MoveManager.UpdateBattleFieldPositionState();
		}
	}
	
	/// <summary>
	/// FEVER runs the start visuals; FEVERFINISHED hands the ending to the context's FinishFever.
	/// </summary>
	void HandleContext_OnChangedFeverState(BattleContext.FeverState state)
	{
		switch(state) {
			case BattleContext.FeverState.FEVERFINISHED:
				HandleFeverEnded();
				break;
				
			case BattleContext.FeverState.FEVER:
				HandleFeverBegan();
				break;
		}
	}
	
	private FeverModeVisualController feverVis;
	
	/// <summary>
	/// Finds the fever sprite object by name, moves it to local y 0 and switches its sprite, then
	/// clears the fever invoke list.
	/// </summary>
	void HandleFeverBegan()
	{
		GameObject sprFever = GameObject.Find("sprFever");
		if(sprFever != null) {
			KyExtension.SetLocalY(sprFever, 0f);
			tk2dSprite feverSpr = sprFever.GetComponent<tk2dSprite>();
			if(feverSpr != null) {
				feverSpr.SetSprite(5);
			}
		}
		
		blockInvokesInFever.Clear();
	}
	
	protected void AdvanceFever(float dt_sec)
	{
	}
	
	void HandleActionBlockManager_OnActionBlockInvokeInFever(ActionBlockType type, int subtype, int level)
	{
	}
	
	void HandleFeverEnded()
	{
		Context.FinishFever();
	}
	
	/// <summary>
	/// Every unit added to the world gets both death handlers.
	/// </summary>
	void HandleBattleWorld_OnAddedUnit(BattleUnit u)
	{
		u.OnBeganDead += HandleUnitBeganDead;
		u.OnEndedDead += HandleUnitEndedDead;
	}
	
	void HandleBattleWorld_OnRemovedUnit(BattleUnit u)
	{
	}
	
	void HandleUnitBeganDead(BattleUnit u)
	{
		if(u.ArmySide == World.PlayerSide) {
		} else if(u.ArmySide == World.PlayerFoeSide) {
		}
	}
	
	void HandleUnitEndedDead(BattleUnit u)
	{
		if(u.ArmySide == World.PlayerSide) {
		} else if(u.ArmySide == World.PlayerFoeSide) {
		}
	}
}

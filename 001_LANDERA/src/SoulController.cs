/*
 * Runs this mode's battle loop through one shared controller: Create builds it with a fresh
 * TimeManager, and Purge disposes and clears it. Run wires stage and world events once,
 * initializes context and flow, and moves the state through START to READY_STAGE. Each AdvanceTime
 * tick then sets the time scale and advances the flow manager, the context, the camera and the
 * tick hooks. Wave events set and widen horizontal move-lock bounds that units and the camera
 * read. Fever events swap the fever sprite or finish fever. The CurrentState setter keeps the
 * world's run state in step with pause.
 */
using UnityEngine;

public class SoulController : BattleController
{
	public SoulController()
	{
		
		TimeManager = new TimeManager();
		
		
	}
	
	private static SoulController _shared = null;
	public static SoulController Shared
	{
		get
		{
			return _shared;
		}
	}
	
	/// <summary>
	/// If an instance already exists this does nothing, so the first instance stays.
	/// </summary>
	public static void Create()
	{
		if( _shared == null )
		{
			_shared = new SoulController();
		}
	}
	
	
	
	/// <summary>
	/// Dispose runs only when an instance exists; the field is cleared either way.
	/// </summary>
	public static void Purge()
	{
		if( _shared != null )
		{
			_shared.Dispose();
		}
		
		_shared = null;
	}
	
	public override TimeManager TimeManager
	{
		get
		{
			return this.timeManager;
		}
		
		// The previous manager is dropped, not disposed.
		protected set
		{
			if( this.timeManager != null )
			{
				this.timeManager = null;
			}
			
			this.timeManager = value;
		}
	}

	public SoulWorldManager World
	{
		get
		{
			return SoulWorldManager.Shared;
		}
	}
	
	public SoulContext Context
	{
		get
		{
			return SoulContext.Shared;
		}
	}
	
	public override BattleStageDefinition StageDefinition
	{
		get
		{
			return BattleFlowManager.Shared.StageManager.Definition;
		}
	}
	
	public override void RunOnChangedState(BattleController con, State newstate, State oldstate)
	{
		base.RunOnChangedState(con, newstate, oldstate);
	}

	
	/// <summary>
	/// Every set writes the world run state, even when the value is unchanged. PAUSE pauses the
	/// world and every other state runs it. The change hook and the log fire only on a real change.
	/// </summary>
	public override State CurrentState
	{
		get
		{
			return this.currentState;
		}
		
		set
		{
			State oldstate = this.currentState;
			
			this.currentState = value;
			
			switch( this.CurrentState )
			{
				case State.PAUSE:
				{
					World.CurrentRunState = BattleWorldManager.RunState.PAUSE;
				}
				break;
				
				default:
				{
					World.CurrentRunState = BattleWorldManager.RunState.RUNNING;
				}
				break;
			}
			
			if( oldstate != this.currentState )
			{
				RunOnChangedState(this, this.CurrentState, oldstate);
				
				Debug.Log("Current State : " + this.CurrentState);
			}
		}
	}
	
	/// <summary>
	/// The three result-phase states count as finished; every other state does not.
	/// </summary>
	public override bool IsBattleFinished
	{
		get
		{
			switch( this.CurrentState )
			{
				case State.RESULT_READY:
				case State.RESULT:
				case State.FINISHED:
				{
					return true;
				}
				
				default:
				{
					return false;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Errors while detaching the stage handlers are swallowed, so Dispose completes even when the
	/// flow manager's stage manager cannot be reached.
	/// </summary>
	protected override void Dispose()
	{
		this.TimeManager = null;
		
		try
		{
			SoulFlowManager.Shared.StageManager.OnChangedWaveState -= StageManager_OnChangedWaveState;
			SoulFlowManager.Shared.StageManager.OnLastWaveFoeDieing -= StageManager_OnLastWaveFoeDieing;
			SoulFlowManager.Shared.StageManager.OnSpawnedFoe -= StageManager_OnSpawnedFoe;
		}
		catch
		{
		}
	}
	
	
	/// <summary>
	/// isInit makes the stage and world subscriptions happen once per instance, although Reset
	/// calls Run again.
	/// </summary>
	protected override void OnetimeInit()
	{
		if( this.isInit == true )
			return;
		
		this.isInit = true;
		
		this.OnetimeInitDelegate();
		
		World.OnAddedUnit += HandleBattleWorld_OnAddedUnit;
		World.OnRemovedUnit += HandleBattleWorld_OnRemovedUnit;
	}
	
	protected override void OnetimeInitDelegate()
	{
		SoulFlowManager.Shared.StageManager.OnChangedWaveState += StageManager_OnChangedWaveState;
		SoulFlowManager.Shared.StageManager.OnLastWaveFoeDieing += StageManager_OnLastWaveFoeDieing;
		SoulFlowManager.Shared.StageManager.OnSpawnedFoe += StageManager_OnSpawnedFoe;
	}
	
	/// <summary>
	/// Flow Init runs before START is set, and flow Run runs between START and READY_STAGE. The
	/// fever handler is attached on every call, unlike the once-only hooks in OnetimeInit.
	/// </summary>
	public override void Run()
	{
		this.OnetimeInit();
		
		Context.Init();
		
		BattleFlowManager.Shared.Init();
		
		this.CurrentState = State.START;
		
		BattleFlowManager.Shared.Run();
		
		Context.OnChangedFeverState += HandleContext_OnChangedFeverState;
		
		this.CurrentState = State.READY_STAGE;
	}
	
	/// <summary>
	/// Sets FINISHED, resets the world, then calls Run to start again from START.
	/// </summary>
	public override void Reset()
	{
		this.CurrentState = State.FINISHED;
		World.Reset();
		Run();
	}
	
	
	public override void RunOnAdvanceTime(float e)
	{
		base.RunOnAdvanceTime(e);
	}
	
	/// <summary>
	/// dt_sec arrives already scaled by Time.timeScale, so dividing by the scale gives TimeManager
	/// unscaled time: 0.01 at scale 0.5 gives 0.02. At scale 0 the step is skipped, so there is no
	/// division by zero and TimeManager does not advance while paused.
	/// </summary>
	public override void AdvanceTime(float dt_sec)
	{
		float dt_standard = dt_sec;
		
		if ( Time.timeScale > 0 )
			this.TimeManager.AdvanceTime(dt_standard * (1.0f / Time.timeScale));
		
		
		// The new scale is written after TimeManager advances, so it takes effect from the next
		// frame.
		if( this.CurrentState == State.PAUSE )
		{
			Time.timeScale = 0.0f;
		}
		else
		{
			Time.timeScale = this.TimeManager.TimeMultiplier;
		}
		// Game systems below get dt as it arrives, already scaled by timeScale, the multiplier.
		
		
		SoulFlowManager.Shared.AdvanceTime(dt_sec);
		
		Context.AdvanceTime(dt_sec);
		
		AdvanceDropGold(dt_sec);
		
		// The camera target is reset every tick to the player side's front-line unit before the
		// camera advances.
		MovingCamera.Shared.TargetUnit = this.World.GetFrontLineUnit(this.World.PlayerSide);
		MovingCamera.Shared.AdvanceTime(dt_sec);
		
		AdvanceFever(dt_sec);
		
		RunOnAdvanceTime(dt_sec);
	}
	
	public override float MoveLockMinX
	{
		get
		{
			return this.moveLockMinX; 
		}
	}
	public override float MoveLockMaxX
	{
		get
		{
			return this.moveLockMaxX; 
		}
	}
	
	/// <summary>
	/// Changing the lock makes every unit in the world recompute its field position state.
	/// </summary>
	public override bool IsBattleFieldLocked
	{
		get
		{
			return this.isBattleFieldLocked;
		}
		
		protected set
		{
			this.isBattleFieldLocked = value;
			
			foreach( BattleUnit unit in this.World.GetAllUnits() )
			{
				unit.MoveManager.UpdateBattleFieldPositionState();
			}
		}
	}
	
	/// <summary>
	/// On ACTIVE the bounds span 1200 each side of the camera x, with the left edge pulled in by
	/// 80: camera x 3000 gives 1880 to 4200. FINISHED_WAVE clears the flag but leaves the bounds as
	/// they are.
	/// </summary>
	void StageManager_OnChangedWaveState(BattleStageManager.WaveState wstate)
	{
		switch( wstate )
		{
			case BattleStageManager.WaveState.ACTIVE:
			{
				this.moveLockMinX = MovingCamera.Shared.Position.x - 1200.0f + 80.0f;
				this.moveLockMaxX = MovingCamera.Shared.Position.x + 1200.0f;
				
				UpdateDebugFieldLockSprite();
				
				this.IsBattleFieldLocked = true;
			}
			break;
			
			
			
			case BattleStageManager.WaveState.FINISHED_WAVE:
			{
				this.IsBattleFieldLocked = false;
			}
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
	/// Shrinks the bounds by half the view width so that the view's edges stay inside them. Bounds
	/// 1880 to 4200 with a view 960 wide lock the camera between 2360 and 3720.
	/// </summary>
	void UpdateCameraLock()
	{
		float halfCameraSizeX = ScreenHelper.Shared.CameraViewSize.x / 2;
		MovingCamera.Shared.LockCamera(this.MoveLockMinX + halfCameraSizeX, this.MoveLockMaxX - halfCameraSizeX);
	}

	/// <summary>
	/// Opens the bounds to 0..100000, unlocks the camera and caps its maximum position at the new
	/// right bound.
	/// </summary>
	void StageManager_OnLastWaveFoeDieing()
	{
		moveLockMinX = 0;
		moveLockMaxX = 100000;
		
		MovingCamera.Shared.Unlock();
		MovingCamera.Shared.MaxCameraPosX = this.MoveLockMaxX;
	}
	
	/// <summary>
	/// Only while locked, a foe spawning beyond the right bound pushes it out; the bounds only grow
	/// here. Example: PosX 4300, direction -1 and body width 50 give 4300 + 100 = 4400, which is
	/// above 4200, so the right bound becomes 4400 and the camera lock is recomputed.
	/// </summary>
	void StageManager_OnSpawnedFoe(BattleUnit u)
	{
		if( IsBattleFieldLocked )
		{
			float pos = u.PosX + -u.ArmySideDirectionValue*u.BodyCollider.size.x*2;
			
			if( moveLockMaxX < pos )
			{
				moveLockMaxX = pos;
			}
			
			UpdateDebugFieldLockSprite();
			
			UpdateCameraLock();
			
			u.MoveManager.UpdateBattleFieldPositionState();
		}
	}
	
	/// <summary>
	/// Only FEVER and FEVERFINISHED are handled; all other fever states are ignored.
	/// </summary>
	void HandleContext_OnChangedFeverState(BattleContext.FeverState state)
	{
		switch( state )
		{
			case BattleContext.FeverState.FEVERFINISHED:
			{
				HandleFeverEnded();
			}
			break;
			
			case BattleContext.FeverState.FEVER:
			{
				HandleFeverBegan();
			}
			break;
		}
	}
	FeverModeVisualController feverVis;
	/// <summary>
	/// Finds the object by name on each call; if the object or its sprite is missing, nothing
	/// changes.
	/// </summary>
	void HandleFeverBegan()
	{
		GameObject feverObj = GameObject.Find ("sprFever");
		if (feverObj != null) {
			feverObj.SetLocalY(0);
			tk2dSprite feverSprite = feverObj.GetComponent<tk2dSprite>();
			if( feverSprite != null )
				feverSprite.SetSprite(5);
		}
	}
	
	protected void AdvanceFever(float dt_sec)
	{
	}
	
	void HandleFeverEnded()
	{
		Context.FinishFever();
	}

	/// <summary>
	/// Every unit added to the world gets the two death handlers attached.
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
		if( u.ArmySide == World.PlayerSide )
		{
		}
		else if( u.ArmySide == World.PlayerFoeSide )
		{
		}
	}
	
	void HandleUnitEndedDead(BattleUnit u)
	{
		if( u.ArmySide == World.PlayerSide )
		{
		}
		else if( u.ArmySide == World.PlayerFoeSide )
		{
		}
	}

	private const float kFEVER_BLOCK_SPAWN_DELAY_SEC = 0.3f;
	private const int	kFEVER_BLOCK_GAIN_COUNT		= 8;
}

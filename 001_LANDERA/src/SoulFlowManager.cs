/*
 * Drives stage entry and results for this mode through a lazily created shared flow manager that
 * owns a SoulStageManager. Init detaches old handlers, loads config and hooks stage run-state,
 * wave-state and all-players-dead events. Run places the heroes off-screen to the left, starts
 * building the stage and waits for the heroes. The stage is shown only once two things hold: the
 * heroes' front line has reached the first wave position, and the stage manager reports READY.
 * When the showing ends, the controller goes RUNNING and the stage runs. Stage FINISHED, or the
 * death of all players, opens a single result scene.
 */
using UnityEngine;

public class SoulFlowManager : BattleFlowManager
{
	private SoulWorldManager world;
	
	public SoulFlowManager()
	{
		UnityEngine.Debug.LogWarning( "NEW FLOW.MANAGER" );
		
		StageManager = new SoulStageManager();
	}
	
	
	
	/// <summary>
	/// Shared builds a new instance on first read, including the first read after Purge.
	/// </summary>
	private static SoulFlowManager _shared = null;
	public static SoulFlowManager Shared
	{
		get
		{
			if( _shared == null )
			{
				_shared = new SoulFlowManager();
			}
			
			return _shared;
		}
	}
	
	
	public static void Purge()
	{
		if( _shared != null )
		{
			_shared.Dispose();
			_shared = null;
		}
	}
	
	
	
	/// <summary>
	/// The getter gives null if the stored manager is not a SoulStageManager. The setter disposes
	/// any previous manager before storing the new one.
	/// </summary>
	public new SoulStageManager StageManager
	{
		get
		{
			return this.stageManager as SoulStageManager;
		}
		
		set
		{
			if( this.stageManager != null )
			{
				this.stageManager.Dispose();
			}
			
			this.stageManager = value;
		}
	}
	
	
	/// <summary>
	/// Clear runs while stageManager is still set so that it can detach from it; the manager is
	/// then dropped without being disposed.
	/// </summary>
	protected override void Dispose()
	{
		Clear();
		
		this.stageManager = null;
		
		DisposeDelegate();
	}

	protected override void DisposeDelegate()
	{
		base.DisposeDelegate();
	}
	
	/// <summary>
	/// Clearing first keeps repeated Init calls from stacking handlers. The cached world is needed
	/// later by Clear, Run and AdvanceTransition, so Init must come before Run.
	/// </summary>
	public override void Init()
	{
		Clear();
		
		LoadConfig();
		
		this.world = SoulWorldManager.Shared;
		
		StageManager.OnChangedRunState += HandleChangedStageRunState;
		StageManager.OnChangedWaveState += HandleChangedWaveState;
		
		this.world.OnAllPlayerDead += HandleAllPlayerDead;
	}
	
	/// <summary>
	/// Exceptions while detaching, such as from a missing stage manager, are swallowed so that the
	/// world handler is still removed.
	/// </summary>
	protected override void Clear()
	{
		try
		{
			StageManager.OnChangedRunState -= HandleChangedStageRunState;
			StageManager.OnChangedWaveState -= HandleChangedWaveState;
		}
		catch
		{
		}
		
		if( this.world != null )
		{
			this.world.OnAllPlayerDead -= HandleAllPlayerDead;
		}
		
		this.world = null;
	}
	
	/// <summary>
	/// Flags game over and adds a HIGH time multiplier tagged "battle.end" from config. It then
	/// schedules one result-scene call after BattleResultDelaySec; ShowResultScene ignores the call
	/// if a scene is already open.
	/// </summary>
	void HandleAllPlayerDead()
	{
		BotActionBlockManager.Shared.isGameOver = true;
		
		SoulController.Shared.TimeManager.AddMutiplier(TimeMultiplerLevel.HIGH, "battle.end", Config.dataOnLastEnemyDown.timeScale, Config.dataOnLastEnemyDown.scalingDurationSec);
		
		MuInterval.SetUnique(delegate(int run_count) {
			ShowResultScene();
		}, BattleSettingData.Shared.BattleResultDelaySec, 1, false);
	}
	
	/// <summary>
	/// The transition check runs before the stage manager advances in each tick.
	/// </summary>
	public override void AdvanceTime(float dt_sec)
	{
		AdvanceTransition(dt_sec);
		StageManager.AdvanceTime(dt_sec);
	}
	
	protected override void LoadConfig()
	{
		base.LoadConfig();
	}
	
	
	public override void Run()
	{
		RunNewStage();
	}
	
	/// <summary>
	/// Heroes start at the left camera limit minus half the view width minus 320, and each hero's
	/// current PosX is subtracted as an offset. Limit 0 and a view 960 wide give -800, and a hero
	/// at 100 lands at -900. A zero-time camera step followed by a snap to the target keeps the
	/// camera from panning in.
	/// </summary>
	private void RunNewStage()
	{
		SoulController.Shared.CurrentState = BattleController.State.READY_STAGE;
		
		RunOnBeganTransition();
		
		this.world.tmLayerBattleUnit.SetLocalZ(100);
		this.CurrentTransitionState = TransitionState.WAIT_HEROES;
		
		InitNewStage();
		
		float posX = MovingCamera.Shared.MinCameraPosX - ScreenHelper.Shared.CameraViewSize.x / 2.0f - 320.0f;
		
		BattleUnit[] party = SoulContext.Shared.GetHeroes();
		
		foreach( var unit in party )
		{
			unit.PosX = posX - unit.PosX; 
			unit.MoveRun();
			unit.PosY = -152.0f;
		}
		
		BattleContext.Shared.HandleSisterAppear();
		
		MovingCamera.Shared.TargetUnit = SoulWorldManager.Shared.GetFrontLineUnit(SoulWorldManager.Shared.PlayerSide);
		MovingCamera.Shared.AdvanceTime(0.0f);
		MovingCamera.Shared.Position = MovingCamera.Shared.TargetPosition;
	}
	
	TransitionState CurrentTransitionState
	{
		get
		{
			return this.currentTransitionState;
		}
		set
		{
			this.currentTransitionState = value;
			
			Debug.Log("BATTLE.FLOW:" + CurrentTransitionState);
		}
	}
	
	/// <summary>
	/// Acts only in WAIT_HEROES. Once the front line reaches the first wave x, BeginTransition
	/// moves the state to BUILD_NEW, so this check stops firing.
	/// </summary>
	private void AdvanceTransition(float dt_sec)
	{
		switch( this.CurrentTransitionState )
		{
			case TransitionState.WAIT_HEROES:
			{
				float base_posX = BattleSettingData.Shared.BattleFirstWavePosition;
				float party_posX = this.world.GetFrontLineX(this.world.PlayerSide);
				
				if( party_posX >= base_posX )
				{
					BeginTransition();
				}
			}
			break;
		}
	}
	
	
	private void BeginTransition()
	{
		
		switch( this.CurrentTransitionState )
		{
			case TransitionState.WAIT_HEROES:
			{
				this.CurrentTransitionState = TransitionState.BUILD_NEW;
					
				CheckAndTryShowNewStage();
			}
			break;
			
			default:
			{
				CurrentTransitionState = TransitionState.HIDE_OLD;
				
				StageManager.HideForTransition();
			}
			break;
		}
	}
	
	/// <summary>
	/// Called both after BUILD_NEW is set and when the stage reports READY, so whichever happens
	/// second shows the stage.
	/// </summary>
	private void CheckAndTryShowNewStage()
	{
		if( this.CurrentTransitionState != TransitionState.WAIT_HEROES && StageManager.CurrentRunState == BattleStageManager.RunState.READY )
		{
			this.CurrentTransitionState = TransitionState.SHOW_NEW;
			
			StageManager.ShowForTransition(); 
		}
	}
	
	private void InitNewStage()
	{
		BattleStageDefinition definition = BattleStageDefinition.GetActiveBattleStage();
		StageManager.Init(definition);
	}
	
	
	
	
	public override void RunOnBeganTransition()
	{
		base.RunOnBeganTransition();
	}
	
	public override void RunOnFinishedTransition()
	{
		
		base.RunOnFinishedTransition();
	}
	
	void HandleChangedStageRunState(BattleStageManager stage_manager)
	{
		Debug.Log("STAGE.MANAGER:" + stage_manager.CurrentRunState);
		
		switch( stage_manager.CurrentRunState )
		{
			case BattleStageManager.RunState.READY:
			{
				ResourceManager.Shared.CacheStageEnemies();
				ResourceManager.Shared.PoolingStage();
				
				CheckAndTryShowNewStage();
			}
			break;
			
			case BattleStageManager.RunState.TRANSITION_SHOWING:
			{
				UnlockMoveParty();
			}
			break;
			
			// Resets the unit layer depth, sets the controller to RUNNING and fires the finished
			// hook before starting the stage.
			case BattleStageManager.RunState.TRANSITION_SHOWED:
			{
				this.world.tmLayerBattleUnit.SetLocalZ(100);
				BattleController.Shared.CurrentState = BattleController.State.RUNNING;
				
				RunOnFinishedTransition();
				
				StageManager.Run();
			}
			break;
			
			case BattleStageManager.RunState.RUNNING:
			{
			}
			break;
			
			case BattleStageManager.RunState.FINISHED:
			{
				ShowResultScene();
			}
			break;
			
			case BattleStageManager.RunState.TRANSITION_HIDING:
			{
			}
			break;
			
			case BattleStageManager.RunState.TRANSITION_HIDDEN:
			{
			}
			break;
		}
	}
	
	void UnlockMoveParty()
	{
		BattleUnit[] party = BattleContext.Shared.GetHeroes();
		
		foreach( var unit in party )
		{
			unit.IsMoveLock = false;
		}
	}
	
	void HandleChangedWaveState(BattleStageManager.WaveState wstate)
	{
		switch( wstate )
		{
			case BattleStageManager.WaveState.WAIT:
			{
			}
			break;
			
			case BattleStageManager.WaveState.ACTIVE:
			{
			}
			break;
			
			case BattleStageManager.WaveState.FINISHED_SPAWN:
			{
			}
			break;
			
			case BattleStageManager.WaveState.FINISHED_WAVE:
			{
			}
			break;
		}
		
	}
	
	
	/// <summary>
	/// Opens at most one result scene at a time; the field is cleared when the scene finishes, so a
	/// later call can open another.
	/// </summary>
	void ShowResultScene()
	{
		if( this.resultReadyScene != null )
		{
			return;
		}
		
		this.resultReadyScene = new BattleResultReadyScene();
		this.resultReadyScene.OnFinished += resultReadyScene_OnFinished;
		
		this.resultReadyScene.Run();
    }
	
	void resultReadyScene_OnFinished()
	{
		this.resultReadyScene.Dispose();
		this.resultReadyScene = null;
    }
}

/*
 * Drives a practice battle as a singleton that PracticeSceneController creates and runs. Run does
 * the one-time event wiring, resets PracticeContext, starts the flow and steps the state to
 * READY_STAGE. AdvanceTime is called each frame; it keeps Time.timeScale in line with TimeManager
 * and forwards the delta to the flow manager, context, gold drops, camera and fever. Stage events
 * from PracticeFlowManager's stage manager fence the battlefield: an active wave locks a range
 * around the camera, each spawned foe can widen it, and the last dying foe opens it again. A
 * scarecrow, when assigned, receives a MaxHP heal every 5 seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class PracticeController : BattleController
{
    private const float kFEVER_BLOCK_SPAWN_DELAY_SEC = 0.3f;

    private const int kFEVER_BLOCK_GAIN_COUNT = 8;
                                                                         
    /// <summary>
    /// Set only by Create and cleared by Purge; Shared returns null outside that window.
    /// </summary>
    private static PracticeController _shared = null;
    public static PracticeController Shared
    {
        get
        {
            return _shared;
        }
    }

    /// <summary>
    /// When set, AdvanceTime heals it on a fixed period; null skips that step.
    /// </summary>
    public BattleUnit scarecrow;

    /// <summary>
    /// Accumulated delta toward the scarecrow heal period.
    /// </summary>
    float elapsedTime = 0f;

    private FeverModeVisualController feverVis;

    private List<int> blockInvokesInFever = new List<int>();
    
    public static void Create()
    {
        // A second Create keeps the existing instance.
        if (_shared == null)
        {
            _shared = new PracticeController();
        }
    }
    
    public static void Purge()
    {
        if (_shared != null)
        {
            _shared.Dispose();
        }

        _shared = null;
    }

    public PracticeController()
    {
        this.TimeManager = new TimeManager();
    }
    
    // PROPERTY //////////////////////////////////////////////////////////
    public override TimeManager TimeManager
    {
        get
        {
            return timeManager;
        }
        protected set
        {
            if (timeManager != null)
            {
                timeManager = null;
            }

            timeManager = value;
        }
    }

    public PracticeWorldManager World
    {
        get { return PracticeWorldManager.Shared; }
    }
    public PracticeContext Context
    {
        get { return PracticeContext.Shared; }
    }
    
    public override BattleStageDefinition StageDefinition
    {
        get { return BattleFlowManager.Shared.StageManager.Definition; }
    }
    
    public override void RunOnChangedState(BattleController con, BattleController.State newstate, BattleController.State oldstate)
    {
        base.RunOnChangedState(con, newstate, oldstate);
    }
    
    public override BattleController.State CurrentState
    {
        get { return currentState; }
        set
        {
            BattleController.State oldstate = this.currentState;
            this.currentState = value;
            // The world's run state is set on every assignment: PAUSE maps to paused, and every
            // other state maps to running. The change notification and the log only fire when the
            // state actually differs.
            switch (this.CurrentState)
            {
                case BattleController.State.PAUSE:
                    this.World.CurrentRunState = BattleWorldManager.RunState.PAUSE;
                    break;
                default:
                    this.World.CurrentRunState = BattleWorldManager.RunState.RUNNING;
                    break;
            }

            if (oldstate != this.currentState)
            {
                this.RunOnChangedState(this, this.CurrentState, oldstate);
                UnityEngine.Debug.Log("Current State : " + this.CurrentState);
            }
        }
    }
    
    public override bool IsBattleFinished
    {
        get
        {
            switch (this.CurrentState)
            {
                case State.RESULT_READY:
                case State.RESULT:
                case State.FINISHED:
                    return true;
                default:
                    return false;
            }
        }
    }
    
    // METHOD //////////////////////////////////////////////////////////
    protected override void Dispose()
    {
        // With the TimeManager cleared, AdvanceTime skips its time-scale step from then on.
        this.TimeManager = null;
        // Unsubscription runs inside try, so any exception is swallowed and disposal still
        // completes.
        try
        {
            PracticeFlowManager.Shared.StageManager.OnChangedWaveState -= StageManager_OnChangedWaveState;
            PracticeFlowManager.Shared.StageManager.OnLastWaveFoeDieing -= StageManager_OnLastWaveFoeDieing;
            PracticeFlowManager.Shared.StageManager.OnSpawnedFoe -= StageManager_OnSpawnedFoe;
            
        }
        catch
        {
            ;
        }

    }
    protected override void OnetimeInit()
    {
        // isInit makes this a one-time step, so the extra Run calls made by Reset don't add the
        // stage-manager and world handlers again.
        if (isInit == true)
        {
            return;
        }

        isInit = true;
        OnetimeInitDelegate();
        World.OnAddedUnit += HandleBattleWorld_OnAddedUnit;
        World.OnRemovedUnit += HandleBattleWorld_OnRemovedUnit;
    }

    protected override void OnetimeInitDelegate()
    {   
        PracticeFlowManager.Shared.StageManager.OnChangedWaveState += StageManager_OnChangedWaveState;
        PracticeFlowManager.Shared.StageManager.OnLastWaveFoeDieing += StageManager_OnLastWaveFoeDieing;
        PracticeFlowManager.Shared.StageManager.OnSpawnedFoe += StageManager_OnSpawnedFoe;
    }
    
    public override void Run()
    {
        OnetimeInit();
        // The context is reset and its party rebuilt before the flow manager is initialised and
        // started.
        Context.Init();
        BattleFlowManager.Shared.Init();
        this.CurrentState = State.START;
        BattleFlowManager.Shared.Run();
        // These subscriptions run on every Run; each is removed first, so Reset keeps one copy of both handlers.
        Context.OnChangedFeverState -= this.HandleContext_OnChangedFeverState;
        Context.OnChangedFeverState += this.HandleContext_OnChangedFeverState;
        ActionBlockManager.Shared.OnActionBlockInvoke -= this.HandleActionBlockManager_OnActionBlockInvokeInFever;
        ActionBlockManager.Shared.OnActionBlockInvoke += this.HandleActionBlockManager_OnActionBlockInvokeInFever;
        // Listeners see START before the flow manager runs and READY_STAGE after it.
        this.CurrentState = State.READY_STAGE;
        MovingCamera.Shared.posX = -40f;
    }
    
    public override void Reset()
    {
        // FINISHED is set before the world reset, so IsBattleFinished is true while the world is
        // torn down and Run starts over.
        this.CurrentState = State.FINISHED;
        World.Reset();
        this.Run();
    }
    
    public override void RunOnAdvanceTime(float e)
    {
        base.RunOnAdvanceTime(e);
    }
    
    public override void AdvanceTime(float dt_sec)
    {
        float realtime_dt_sec = dt_sec;

        if (this.TimeManager != null)
        {
            if (Time.timeScale > 0f)
            {
                // Time.deltaTime is already scaled, so dividing by timeScale gives the TimeManager
                // unscaled time; for example, 0.05 s at timeScale 0.5 becomes 0.1 s. This step is
                // skipped when timeScale is 0, so the TimeManager does not advance while paused.
                this.TimeManager.AdvanceTime(realtime_dt_sec * (1f / Time.timeScale));
            }
            if (this.CurrentState == State.PAUSE)
            {
                // PAUSE freezes Unity time. Otherwise the scale follows the TimeManager's current
                // multiplier, which takes effect from the next frame's delta.
                Time.timeScale = 0f;
            }
            else
            {
                Time.timeScale = this.TimeManager.TimeMultiplier;
            }

            // Downstream systems get the delta as it arrives, already scaled by timeScale, the
            // multiplier. For example, 0.016 s of real time at a multiplier of 2 arrives as 0.032 s.
        }

        if (PracticeFlowManager.Shared != null)
        {
            PracticeFlowManager.Shared.AdvanceTime(dt_sec);
        }
        
        if (Context != null)
        {
            Context.AdvanceTime(dt_sec);
        }

        this.AdvanceDropGold(dt_sec);

        if (MovingCamera.Shared != null)
        {
            // The camera targets the player's front-line unit each frame.
            MovingCamera.Shared.TargetUnit = World.GetFrontLineUnit(World.PlayerSide, null);
            MovingCamera.Shared.AdvanceTime(dt_sec);
        }

        if (scarecrow != null)
        {
            scarecrow.FBXCharacter.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            // realtime_dt_sec equals dt_sec, the delta already scaled by timeScale. At a
            // multiplier of 2, the 5 s period therefore passes in 2.5 s of real time.
            elapsedTime += realtime_dt_sec;

            if (elapsedTime >= 5f)
            {
                elapsedTime = 0f;
                scarecrow.HandleHeal(-1L, scarecrow.MaxHP, HealType.HEAL);
            }
        }
        
        this.AdvanceFever(dt_sec);
        // Listeners of the advance-time notification run last, after every system above has moved.
        this.RunOnAdvanceTime(dt_sec);   
    }
    
    // battle mode locking
    public override float MoveLockMinX
    {
        get { return this.moveLockMinX; }  
    }

    public override float MoveLockMaxX
    {
        get { return this.moveLockMaxX; }  
    }

    public override bool IsBattleFieldLocked
    {
        get { return this.isBattleFieldLocked; }
        protected set
        {
            this.isBattleFieldLocked = value;

            // update every unit
            IEnumerable<BattleUnit> unit_list = World.GetAllUnits();
            foreach (BattleUnit iter_unit in unit_list)
            {
                
                iter_unit.MoveManager.UpdateBattleFieldPositionState();
            }            
        }
    }
    
    private void StageManager_OnChangedWaveState(BattleStageManager.WaveState wstate)
    {
        switch (wstate)
        {
            case BattleStageManager.WaveState.ACTIVE:
                // The locked range spans from 1120 behind to 1200 ahead of the camera; with the
                // camera at x 3000, it becomes 1880 to 4200.
                moveLockMinX = MovingCamera.Shared.Position.x - 1200f + 80;
                moveLockMaxX = MovingCamera.Shared.Position.x + 1200f;
                this.UpdateDebugFieldLockSprite();
                this.IsBattleFieldLocked = true;
                break;

            case BattleStageManager.WaveState.FINISHED_WAVE:
                this.IsBattleFieldLocked = false;
                break;
        }
    }

    private void HideDebugFieldLockSprite()
    {
    }

    private void UpdateDebugFieldLockSprite()
    {
    }

    private void UpdateCameraLock()
    {
        float half_view_width = ScreenHelper.Shared.CameraViewSize.x/ 2.0f;
        // The camera centre is kept half a view inside each edge. For a 1280-wide view and the
        // range 1880 to 4300, it may move from 2520 to 3660.
        MovingCamera.Shared.LockCamera(MoveLockMinX + half_view_width, MoveLockMaxX - half_view_width);
    }
    
    private void StageManager_OnLastWaveFoeDieing()
    {
        // The last dying foe opens the range to 0 through 100000 and frees the camera up to that
        // maximum.
        moveLockMinX = 0.0f;
        moveLockMaxX = 100000.0f;
        MovingCamera.Shared.Unlock();
        MovingCamera.Shared.MaxCameraPosX = MoveLockMaxX;
    }
    
    private void StageManager_OnSpawnedFoe(BattleUnit u)
    {
        // Foes spawned while the field is unlocked change nothing here.
        if (this.IsBattleFieldLocked == true)
        {
            // The reach point comes from the foe's position, its side's direction value and twice
            // its collider width, and it can only raise moveLockMaxX. For example, with PosX 4400,
            // direction value 1 and width 50, the point is 4300, which beats 4200 and becomes the
            // new maximum.
            float max_attackable_x = u.PosX + -u.ArmySideDirectionValue * u.BodyCollider.size.x * 2.0f;
            if (this.moveLockMaxX < max_attackable_x)
            {

                moveLockMaxX = max_attackable_x;

            }

            this.UpdateDebugFieldLockSprite();
            this.UpdateCameraLock();
            u.MoveManager.UpdateBattleFieldPositionState();
        }
    }

    private void HandleContext_OnChangedFeverState(BattleContext.FeverState state)
    {
        switch (state)
        {
            case BattleContext.FeverState.FEVERFINISHED:
                this.HandleFeverEnded();
                break;

            case BattleContext.FeverState.FEVER:
                this.HandleFeverBegan();
                break;

            default:
                break;
        }
    }

    private void HandleFeverBegan()
    {
        // The fever banner is found by object name; if it is absent, only the invoke list is
        // cleared.
        GameObject sprFever  = GameObject.Find("sprFever");
        if (sprFever != null)
        {
            sprFever.SetLocalY(0f);
            tk2dSprite spr      = sprFever.GetComponent<tk2dSprite>();
            if (spr != null)
            {
                spr.SetSprite(5);
            }
        }
        this.blockInvokesInFever.Clear();
    }

    protected void AdvanceFever(float dt_sec)
    {
    }

    private void HandleActionBlockManager_OnActionBlockInvokeInFever(ActionBlockType type, int subtype, int level)
    {
    }

    private void HandleFeverEnded()
    {
        this.Context.FinishFever();
    }

    private void HandleBattleWorld_OnAddedUnit(BattleUnit u)
    {
        u.OnBeganDead += this.HandleUnitBeganDead;
        u.OnEndedDead += this.HandleUnitEndedDead;
    }
    
    private void HandleBattleWorld_OnRemovedUnit(BattleUnit u)
    {
    }

    private void HandleUnitBeganDead(BattleUnit u)
    {
        if (u.ArmySide == this.World.PlayerSide)
        {
        }
        else if (u.ArmySide == this.World.PlayerFoeSide)
        {
        }
    }

    private void HandleUnitEndedDead(BattleUnit u)
    {
        if (u.ArmySide == this.World.PlayerSide)
        {
        }
        else if (u.ArmySide == this.World.PlayerFoeSide)
        {
        }
    }
}

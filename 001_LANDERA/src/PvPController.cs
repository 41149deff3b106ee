/*
 * Drives a PvP battle as an explicitly created singleton on top of PvPContext and PvPWorldManager.
 * Run wires the one-time handlers, initializes the context and flow manager, and moves the state
 * to START and then READY_STAGE; Reset finishes the battle, resets the world and runs again. Each
 * frame, AdvanceTime updates the TimeManager in unscaled time and sets Unity's time scale from the
 * pause state. It then advances the flow manager, context, gold drops, camera and fever. While a
 * wave is active, the movable field and camera are locked around the camera position; the lock
 * widens as foes spawn and is released once the last wave's foe is dying.
 */
using UnityEngine;

/// <summary>
/// Pvp 전투 관리.
/// </summary>
public class PvPController : BattleController {

    #region Constants
    const float kFEVER_BLOCK_SPAWN_DELAY_SEC = 0.3f;
    const int kFEVER_BLOCK_GAIN_COUNT = 8;
    #endregion

    #region FeverMode


    private FeverModeVisualController feverVis;

    #endregion

    #region Properties

    /// <summary>
    /// Each instance owns a new TimeManager; Dispose clears it.
    /// </summary>
    public PvPController() : base() {
        this.TimeManager = new TimeManager();
    }

    private static PvPController _shared = null;
    /// <summary>
    /// Null until Create is called; unlike PvPContext.Shared, reading it does not create an
    /// instance.
    /// </summary>
    public static PvPController Shared {
        get { return _shared; }
    }

    public static void Create() {
        if (_shared == null) {
            _shared = new PvPController();
        }
    }

    public static void Purge() {
        if (_shared != null) {
            _shared.Dispose();
        }
        _shared = null;
    }

    public override TimeManager TimeManager {
        get { return this.timeManager; }
        protected set {
            if (this.timeManager != null) {
                this.timeManager = null;
            }

            this.timeManager = value;
        }
    }
    public PvPWorldManager World {
        get { return PvPWorldManager.Shared; }
    }

    public PvPContext Context {
        get { return PvPContext.Shared; }
    }

    public override BattleStageDefinition StageDefinition {
        get { return BattleFlowManager.Shared.StageManager.Definition; }
    }

    public override void RunOnChangedState(
            BattleController con,
            BattleController.State newstate,
            BattleController.State oldstate) {
        base.RunOnChangedState(con, newstate, oldstate);
    }

    public override BattleController.State CurrentState {
        get { return this.currentState; }
        // The world's run state is rewritten on every assignment: PAUSE maps to PAUSE and any
        // other state to RUNNING. The change event and log fire only when the state actually
        // differs.
        set {
            var prev_state = this.currentState;
            this.currentState = value;

            switch (this.CurrentState) {
                case BattleController.State.PAUSE: { 
                        this.World.CurrentRunState = BattleWorldManager.RunState.PAUSE;
                        break;
                    }
                default: {
                        this.World.CurrentRunState = BattleWorldManager.RunState.RUNNING ;
                        break;
                    }
            }

            if (prev_state != this.currentState) {
                this.RunOnChangedState(this, this.CurrentState, prev_state);
                Debug.Log("Current State : " + this.CurrentState);
            }
        }
    }
    /// <summary>
    /// RESULT_READY, RESULT and FINISHED count as finished; every other state does not.
    /// </summary>
    public override bool IsBattleFinished {
        get {
            switch (this.CurrentState) {
                case BattleController.State.RESULT_READY:
                case BattleController.State.RESULT:
                case BattleController.State.FINISHED:
                    return true;
                default: 
                    return false;
            }
        }
    }
    #endregion

    #region Lifecycle

    /// <summary>
    /// Unsubscribing is wrapped so any exception there is swallowed and Dispose still completes.
    /// </summary>
    protected override void Dispose() {
        this.TimeManager = null;

        // stage manager.
        try {
            PvPFlowManager.Shared.StageManager.OnChangedWaveState -= this.StageManager_OnChangedWaveState;
            PvPFlowManager.Shared.StageManager.OnLastWaveFoeDieing -= this.StageManager_OnLastWaveFoeDieing;
            PvPFlowManager.Shared.StageManager.OnSpawnedFoe -= this.StageManager_OnSpawnedFoe;
        }
        catch {
        }

    }
    /// <summary>
    /// Guarded by isInit, so repeated Run calls, including those from Reset, subscribe the stage
    /// and world handlers only once.
    /// </summary>
    protected override void OnetimeInit() {
        if (this.isInit) {
            return;
        }
        this.isInit = true;
        this.OnetimeInitDelegate();

        // worldmanager.
        this.World.OnAddedUnit += this.HandleBattleWorld_OnAddedUnit;
        this.World.OnRemovedUnit += this.HandleBattleWorld_OnRemovedUnit;
    }
    protected override void OnetimeInitDelegate() {
        // stage manager.
        PvPFlowManager.Shared.StageManager.OnChangedWaveState += this.StageManager_OnChangedWaveState;
        PvPFlowManager.Shared.StageManager.OnLastWaveFoeDieing += this.StageManager_OnLastWaveFoeDieing;
        PvPFlowManager.Shared.StageManager.OnSpawnedFoe += this.StageManager_OnSpawnedFoe;
    }
    #endregion


    #region Commands

    public override void Run() {
        this.OnetimeInit();
        // Context.Init spawns both parties before the flow manager is initialized and run.
        this.Context.Init();
        BattleFlowManager.Shared.Init();

        this.CurrentState = BattleController.State.START;
        BattleFlowManager.Shared.Run();

        // 이벤트 등록.
        this.Context.OnChangedFeverState -= this.HandleContext_OnChangedFeverState;
        // Removing the handler before adding it keeps a single subscription even when Run is
        // called again from Reset.
        this.Context.OnChangedFeverState += this.HandleContext_OnChangedFeverState;

        this.CurrentState = BattleController.State.READY_STAGE;
    }

    public override void Reset() {
        // FINISHED is set first, so the state change is raised before the world is reset and Run
        // starts a new battle.
        this.CurrentState = BattleController.State.FINISHED;
        this.World.Reset();
        this.Run();
    }

    public override void RunOnAdvanceTime(float e) {
        base.RunOnAdvanceTime(e);
    }

    public override void AdvanceTime(float dt_sec) {

        var tm_dt_sec = dt_sec;
        if (this.TimeManager != null) {
            if (Time.timeScale > 0.0f) {
                // dt arrives scaled by timeScale, so dividing by it gives the TimeManager real
                // time: at timeScale 2, a scaled 0.032 becomes 0.016. A timeScale of 0 skips this
                // update, which avoids a division by zero.
                this.TimeManager.AdvanceTime(tm_dt_sec * (1.0f / Time.timeScale));
            }

            // Pausing freezes Unity time; otherwise the TimeManager's multiplier becomes the time
            // scale for the following frames.
            if (this.CurrentState == BattleController.State.PAUSE) {
                Time.timeScale = 0.0f;
            }
            else {
                Time.timeScale = this.TimeManager.TimeMultiplier;
            }
            // Everything below this point receives dt as it arrives, already scaled by timeScale,
            // the multiplier.

        }

        // game object.
        if (PvPFlowManager.Shared != null) {
            PvPFlowManager.Shared.AdvanceTime(dt_sec);
        }

        // context.
        if (this.Context != null) {
            this.Context.AdvanceTime(dt_sec);
        }


        // gold drop manager.
        this.AdvanceDropGold(dt_sec);

        // camera.
        if (MovingCamera.Shared != null) {
            // The camera target is reset to the player's front-line unit every frame before the
            // camera advances.
            MovingCamera.Shared.TargetUnit = this.World.GetFrontLineUnit(this.World.PlayerSide);
            MovingCamera.Shared.AdvanceTime(dt_sec);
        }

        this.AdvanceFever(dt_sec);
        this.RunOnAdvanceTime(dt_sec);
    }

    #endregion

    #region Stage

    public override float MoveLockMinX {
        get { return this.moveLockMinX; }
    }
    public override float MoveLockMaxX {
        get { return this.moveLockMaxX; }
    }
    public override bool IsBattleFieldLocked {
        get { return this.isBattleFieldLocked; }
        protected set {
            // Every lock change makes each unit in the world recompute its battlefield position
            // state.
            this.isBattleFieldLocked = value;

            foreach (BattleUnit u in World.GetAllUnits())
            {
                u.MoveManager.UpdateBattleFieldPositionState();
            }
        }
    }

    private void StageManager_OnChangedWaveState(BattleStageManager.WaveState wstate) {
        switch (wstate) {
            case BattleStageManager.WaveState.ACTIVE: {
                    // The bounds span 2320 units around the camera: a camera at x 3000 gives 1880
                    // to 4200.
                    this.moveLockMinX = MovingCamera.Shared.Position.x - 1200.0f + 80.0f; // min x determined by player position.
                    this.moveLockMaxX = MovingCamera.Shared.Position.x + 1200.0f; // max x determined by camera spec (2 screen width).
                    this.UpdateDebugFieldLockSprite();
                    this.IsBattleFieldLocked = true;
                    break;
                }
            case BattleStageManager.WaveState.FINISHED_WAVE: {
                    this.IsBattleFieldLocked = false;
                    break;
                }
        }
    }

    private void HideDebugFieldLockSprite() {
    }
    private void UpdateDebugFieldLockSprite() {
    }

    private void UpdateCameraLock() {
        var vsize_half_x = ScreenHelper.Shared.CameraViewSize.x / 2.0f;
        // The camera centre is clamped half a view width inside the bounds so the view edges stay
        // within them. A 1280-wide view with bounds 1880 to 4200 lets the centre move from 2520 to
        // 3560.
        MovingCamera.Shared.LockCamera(this.MoveLockMinX + vsize_half_x, this.MoveLockMaxX - vsize_half_x);
    }

    private void StageManager_OnLastWaveFoeDieing() {
        // Opening the bounds to 0 through 100000 and unlocking the camera frees movement once the
        // last wave's foe starts dying.
        this.moveLockMinX = 0.0f;
        this.moveLockMaxX = 100000.0f;

        MovingCamera.Shared.Unlock();
        MovingCamera.Shared.MaxCameraPosX = this.MoveLockMaxX;
    }
    private void StageManager_OnSpawnedFoe(BattleUnit u) {
        if (this.IsBattleFieldLocked) {
            // The max bound only grows: it moves to the foe's X plus two collider widths times its
            // negated side direction value. With a direction value of -1, width 60 and X 4150 that
            // gives 4270, which is past 4200, so the bound and the camera lock widen.
            float maxx = u.PosX + (-u.ArmySideDirectionValue) * u.BodyCollider.size.x * 2.0f;
            if (this.moveLockMaxX < maxx) {
                this.moveLockMaxX = maxx;
            }
            this.UpdateDebugFieldLockSprite();
            this.UpdateCameraLock();

            u.MoveManager.UpdateBattleFieldPositionState();
        }
    }

    #endregion
    #region FeverMode

    /// <summary>
    /// Only FEVER and FEVERFINISHED are handled; other fever states are ignored.
    /// </summary>
    private void HandleContext_OnChangedFeverState(BattleContext.FeverState state) {
        switch (state) {
            case BattleContext.FeverState.FEVERFINISHED:
                this.HandleFeverEnded();
                break;
            case BattleContext.FeverState.FEVER:
                this.HandleFeverBegan();
                break;
        }
    }

    private void HandleFeverBegan()
    {
        // Looked up by name each time fever begins. If the object or its tk2dSprite is missing,
        // that step is skipped.
        GameObject sprFever = GameObject.Find("sprFever");
        if (sprFever != null)
        {
            sprFever.SetLocalY(0.0f);

            tk2dSprite feverSprite = sprFever.GetComponent<tk2dSprite>();
            if (feverSprite != null)
                feverSprite.SetSprite(5);
        }
    }

    protected void AdvanceFever(float dt_sec) {
    }

    private void HandleFeverEnded()
    {
        this.Context.FinishFever();
    }
    #endregion

    #region UnitControl

    private void HandleBattleWorld_OnAddedUnit(BattleUnit u) {
        // Every unit added to the world after OnetimeInit gets both death handlers.
        u.OnBeganDead += this.HandleUnitBeganDead;
        u.OnEndedDead += this.HandleUnitEndedDead;
    }
    private void HandleBattleWorld_OnRemovedUnit(BattleUnit u) {
    }

    private void HandleUnitBeganDead(BattleUnit u) {
        if (u.ArmySide == this.World.PlayerSide) {
        }
        else if (u.ArmySide == this.World.PlayerFoeSide) {
        }
    }
    private void HandleUnitEndedDead(BattleUnit u) {
        if (u.ArmySide == this.World.PlayerSide) {
        }
        else if (u.ArmySide == this.World.PlayerFoeSide) {
        }
    }

    #endregion
}

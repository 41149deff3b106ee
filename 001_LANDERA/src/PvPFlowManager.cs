/*
 * Drives a single PvP battle: it builds one wave from the stored opponent party, runs heroes and
 * enemies in, and holds the stage reveal until the heroes have advanced far enough and the stage
 * manager reports READY. Each frame, AdvanceTime polls the hero front line before advancing the
 * stage manager. Stage run-state events then carry the battle from transition to running to the
 * result scene. Init must run before Run, because it fetches the world and subscribes the handlers
 * that this flow depends on.
 */
using UnityEngine;

public class PvPFlowManager : BattleFlowManager {
    /// <summary>
    /// Created lazily by Shared; Purge disposes it and clears the field so the next Shared access
    /// builds a fresh instance.
    /// </summary>
    static PvPFlowManager _shared = null;
    public static PvPFlowManager Shared {
        get {
            if (_shared == null) {
                _shared = new PvPFlowManager();
                ;
            }
            return _shared;
        }
    }
    public static void Purge() {
        if (_shared != null) {
            _shared.Dispose();
            _shared = null;
        }
    }
    //////////////////////////////////////////////////////////////////////
    //

    PvPWorldManager world;

    public PvPFlowManager() {
        Debug.LogWarning("NEW FLOW.MANAGER");
        StageManager = new PvPStageManager();
    }

    /// <summary>
    /// Setting disposes any previous stage manager before replacing it; the getter yields null if
    /// the stored one is not a PvPStageManager.
    /// </summary>
    public PvPStageManager StageManager {
        get {
            return stageManager as PvPStageManager;
        }
        set {
            if (stageManager != null)
                stageManager.Dispose();
            stageManager = value;
        }
    }

    protected override void Dispose() {
        Clear();

        stageManager = null;
        
        DisposeDelegate();
    }

    protected override void DisposeDelegate() {
        base.DisposeDelegate();
    }

    //////////////////////////////////////////////////////////////////////

    public override void Init() {
        // Clearing first unsubscribes the handlers of any earlier Init, so calling Init twice does
        // not register each handler twice.
        Clear();
        {
            LoadConfig();
            world = PvPWorldManager.Shared;
        }
        
        StageManager.OnChangedRunState += HandleChangedStageRunState;
        StageManager.OnChangedWaveState += HandleChangedWaveState;

        world.OnAllPlayerDead += HandleAllPlayerDead;
    }

    protected override void Clear() {
        // Any exception from unsubscribing is swallowed, so the world handler below is still
        // removed.
        try{
            StageManager.OnChangedRunState -= HandleChangedStageRunState;
            StageManager.OnChangedWaveState -= HandleChangedWaveState;
        }catch{}

        if( world != null )
            world.OnAllPlayerDead -= HandleAllPlayerDead;

        world = null;
    }

    void HandleAllPlayerDead() {
        BotActionBlockManager.Shared.isGameOver = true;
        // Applies a time multiplier from the last-enemy-down config and shows the result after
        // BattleResultDelaySec rather than at once.
        PvPController.Shared.TimeManager.AddMutiplier(TimeMultiplerLevel.HIGH, "battle.end", Config.dataOnLastEnemyDown.timeScale, 
            Config.dataOnLastEnemyDown.scalingDurationSec);
        MuInterval.SetUnique((run_count) =>{
            ShowResultScene();
        }, BattleSettingData.Shared.BattleResultDelaySec, 1);
    }

    public override void AdvanceTime(float dt_sec) {
        AdvanceTransition(dt_sec);
        StageManager.AdvanceTime(dt_sec);
    }

    protected override void LoadConfig() {
        base.LoadConfig();
    }

    //////////////////////////////////////////////////////////////////////

    public override void Run() {
        RunNewStage();
    }

    void RunNewStage() {
        PvPController.Shared.CurrentState = BattleController.State.READY_STAGE;

        RunOnBeganTransition();

        world.tmLayerBattleUnit.SetLocalZ(100);
        CurrentTransitionState = TransitionState.WAIT_HEROES;

        // The stage is built from PvPData.Get before the units move, so ParseRemote must already
        // have stored an opponent with an EnemyParty.
        InitNewStage();

        // Heroes start below the camera's minimum X: home is that edge minus half the view width
        // minus 320, and each hero's PosX becomes home minus its old PosX. With MinCameraPosX 0,
        // view width 1000 and PosX 50, home is -820 and the hero starts at -870.
        float home = MovingCamera.Shared.MinCameraPosX - ScreenHelper.Shared.CameraViewSize.x /2 - 320;
        var heores = PvPContext.Shared.GetHeroes();
        foreach (var v in heores) {
            v.PosX = home - v.PosX;
            v.MoveRun();
            v.PosY = -152;
        }

        BattleContext.Shared.HandleSisterAppear();

        var enemies = PvPContext.Shared.GetEnemies();
        foreach (var v in enemies) {
            v.MoveRun();
            v.PosY = -152;
        }

        PvPContext.Shared.HandleEnemySisterAppear();

        // Advancing by zero time and copying TargetPosition into Position puts the camera on the
        // player-side front-line unit from the first frame.
        MovingCamera.Shared.TargetUnit = PvPWorldManager.Shared.GetFrontLineUnit(PvPWorldManager.Shared.PlayerSide, null);
        MovingCamera.Shared.AdvanceTime(0);
        MovingCamera.Shared.Position = MovingCamera.Shared.TargetPosition;
    }

    //////////////////////////////////////////////////////////////////////
    //

    TransitionState CurrentTransitionState {
        get {
            return currentTransitionState;
        }
        set {
            currentTransitionState = value;
            Debug.Log("BATTLE.FLOW:" + CurrentTransitionState);
        }
    }
    /// <summary>
    /// Only WAIT_HEROES is polled here. Once the player side's front-line X reaches
    /// BattleFirstWavePosition, the transition begins; with the wave at 400, a front line at 390
    /// keeps waiting and one at 400 starts it.
    /// </summary>
    void AdvanceTransition(float dt_sec) {
        switch (CurrentTransitionState) {
            case TransitionState.WAIT_HEROES :
                float wave_pos = BattleSettingData.Shared.BattleFirstWavePosition;
                float cur_pos = world.GetFrontLineX(world.PlayerSide, null);

                if (cur_pos >= wave_pos) {
                    BeginTransition();
                }
                break;
        }
    }

    /// <summary>
    /// Leaving WAIT_HEROES moves to BUILD_NEW and shows the stage only if it is already READY.
    /// Otherwise the READY event in HandleChangedStageRunState calls CheckAndTryShowNewStage later,
    /// so whichever of the two arrives second triggers the reveal.
    /// </summary>
    void BeginTransition() {
        switch (CurrentTransitionState) {
            case TransitionState.WAIT_HEROES :

                CurrentTransitionState = TransitionState.BUILD_NEW;
                CheckAndTryShowNewStage();

                break;

            default:
                CurrentTransitionState = TransitionState.HIDE_OLD;
                StageManager.HideForTransition();
                break;
        }
    }

    void CheckAndTryShowNewStage() {
        // The WAIT_HEROES check stops a READY event from revealing the stage before the heroes
        // reach the first wave position.
        if (CurrentTransitionState != TransitionState.WAIT_HEROES 
            && StageManager.CurrentRunState == BattleStageManager.RunState.READY) {
            CurrentTransitionState = TransitionState.SHOW_NEW;
            StageManager.ShowForTransition();
        }
    }

    void InitNewStage() {
        BattleStageDefinition _stage = BuildPvPStageDefinition();

        StageManager.Init(_stage);
    }

    /// <summary>
    /// Builds one wave with one spawn per enemy party member, each taking its SpawnID from
    /// characterKey and having zero offset and delay; the chapter name and priority are fixed.
    /// </summary>
    BattleStageDefinition BuildPvPStageDefinition() {
        BattleStageDefinition _stage_def = new BattleStageDefinition();

        BattleStageDefinition.WaveDefinition _wave_def = new BattleStageDefinition.WaveDefinition();

        var data = PvPData.Get();
        for (int i = 0; i < data.EnemyParty.Count; i++) {
            BattleSpawnDefinition _enemy_def = new BattleSpawnDefinition();
            _enemy_def.SpawnID = data.EnemyParty[i].characterKey;
            _enemy_def.OffsetX = 0;
            _enemy_def.SpawnDelaySec = 0;
            _wave_def.spawnEvents.Add(_enemy_def);
        }

        _stage_def.waves.Add(_wave_def);

        BattleStageDefinition.ChapterData _chapter = new BattleStageDefinition.ChapterData();
        _chapter.Name = "VOLCANO";
        _stage_def.Chapter = _chapter;
        
        _stage_def.Priority = 4;

        return _stage_def;
    }

    public override void RunOnBeganTransition() {
        base.RunOnBeganTransition();
    }

    public override void RunOnFinishedTransition() {
        base.RunOnFinishedTransition();
    }

    void HandleChangedStageRunState(BattleStageManager stage_manager) {
        Debug.Log("STAGE.MANAGER:" + stage_manager.CurrentRunState);
        switch (stage_manager.CurrentRunState) {
            case BattleStageManager.RunState.READY :
                ResourceManager.Shared.CacheStageEnemies();
                ResourceManager.Shared.PoolingStage();
                CheckAndTryShowNewStage();
                break;

            // Heroes may move again once the stage starts showing.
            case BattleStageManager.RunState.TRANSITION_SHOWING :
                UnlockMoveParty();
                break;
            
            case BattleStageManager.RunState.TRANSITION_SHOWED :
                world.tmLayerBattleUnit.SetLocalZ(100);

                BattleController.Shared.CurrentState = BattleController.State.RUNNING;

                RunOnFinishedTransition();
                StageManager.Run();
                break;

            // Player fever is set to 100 as soon as the stage runs, and the enemy side gets the
            // same after a delay of 3.
            case BattleStageManager.RunState.RUNNING :
                PvPContext.Shared.SetFever(100);
                MuInterval.SetUnique((run_count) => {
                    PvPContext.Shared.SetEnemyFever(100);
                }, 3, 1);
                break;

            case BattleStageManager.RunState.FINISHED :
                ShowResultScene();
                break;

            case BattleStageManager.RunState.TRANSITION_HIDING :
                break;

            case BattleStageManager.RunState.TRANSITION_HIDDEN :
                break;
        }
    }

    void UnlockMoveParty() {
        var _heroes = BattleContext.Shared.GetHeroes();
        foreach (var h in _heroes) {
            h.IsMoveLock = false;
        }
    }

    void HandleChangedWaveState(BattleStageManager.WaveState wstate) {
        switch (wstate) {
            case BattleStageManager.WaveState.WAIT :
                break;

            case BattleStageManager.WaveState.ACTIVE :
                break;

            case BattleStageManager.WaveState.FINISHED_SPAWN :
                break;
            
            case BattleStageManager.WaveState.FINISHED_WAVE :
                break;
        }
    }

    /// <summary>
    /// While a result scene exists, further calls return at once, so the stage finishing and all
    /// players dying cannot start two scenes. The OnFinished handler disposes the scene and clears
    /// the field so a later call can start another.
    /// </summary>
    void ShowResultScene() {
        if (resultReadyScene != null) {
            return;
        }
        resultReadyScene = new BattleResultReadyScene();
        resultReadyScene.OnFinished += resultReadyScene_OnFinished;
        resultReadyScene.Run();
    }

    void resultReadyScene_OnFinished() {
        resultReadyScene.Dispose();
        resultReadyScene = null;
    }
}

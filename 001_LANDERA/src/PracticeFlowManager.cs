/*
 * Runs the practice stage flow as a lazily created singleton around a PracticeStageManager. Init
 * must come before Run: it reloads config, caches PracticeWorldManager.Shared and subscribes to
 * stage and world events. Run builds a one-wave stage with a single NPC_WOODENDUMMY spawn, places
 * the heroes left of the view and sends them running. AdvanceTime then waits until the front line
 * reaches BattleFirstWavePosition, moving the transition from WAIT_HEROES to BUILD_NEW, and on to
 * SHOW_NEW once the stage manager is also READY. TRANSITION_SHOWED sets the controller RUNNING and
 * runs the stage; stage end or a fully dead party opens the result scene once.
 */
using UnityEngine;
                                   
public class PracticeFlowManager : BattleFlowManager
{
    // manager
    private PracticeWorldManager world;

    public PracticeFlowManager()
        : base()
    {
        Debug.LogWarning("NEW FLOW.MANAGER");
        // Assigned through the setter, which disposes any stage manager already held.
        this.StageManager = new PracticeStageManager();
    }
    
    private static PracticeFlowManager _shared = null;
    public static PracticeFlowManager Shared
    {
        get
        {
            if (_shared == null)
            {
                _shared = new PracticeFlowManager();
            }
            
            return _shared;
        }
    }
    
    public static void Purge()
    {
        if (_shared != null)
        {
            // Purge only acts on an existing instance; the next Shared access builds a new one
            // with a fresh stage manager.
            _shared.Dispose();
            _shared = null;
        }
    }

    public new PracticeStageManager StageManager
    {
        get { return this.stageManager as PracticeStageManager; }
        set
        {
            if (this.stageManager != null)
            {
                this.stageManager.Dispose();
            }

            this.stageManager = value;
        }
    }

    protected override void Dispose()
    {
        this.Clear();
        // The stage manager reference is dropped only after Clear has detached the handlers from
        // it.
        this.stageManager = null;
        this.DisposeDelegate();
    }

    protected override void DisposeDelegate()
    {
        base.DisposeDelegate();
    } 
    
    public override void Init()
    {
        this.Clear();
        this.LoadConfig();

        // world event handling
        this.world = PracticeWorldManager.Shared;
        // Init adds handlers after Clear removes them, so they do not build up over repeated Init
        // calls.
        this.StageManager.OnChangedRunState += this.HandleChangedStageRunState;
        this.StageManager.OnChangedWaveState += this.HandleChangedWaveState;
        this.world.OnAllPlayerDead += this.HandleAllPlayerDead;
    }
    
    protected override void Clear()
    {
        // The try swallows any exception thrown while unsubscribing, so Clear still goes on to
        // detach the world handler.
        try
        {
            this.StageManager.OnChangedRunState -= this.HandleChangedStageRunState;
            this.StageManager.OnChangedWaveState -= this.HandleChangedWaveState;
        }
        catch
        {
            ;
        }

        if (this.world != null)
        {
            this.world.OnAllPlayerDead -= this.HandleAllPlayerDead;
        }
        
        this.world = null;
    }

    private void HandleAllPlayerDead()
    {
        // Applies the configured last-enemy time scale under the key "battle.end", then schedules
        // the result scene to run once after BattleResultDelaySec.
        PracticeController.Shared.TimeManager.AddMutiplier(TimeMultiplerLevel.HIGH, "battle.end", Config.dataOnLastEnemyDown.timeScale, Config.dataOnLastEnemyDown.scalingDurationSec);

        MuInterval.SetUnique((int run_count)=>
        {
            this.ShowResultScene();
        }, BattleSettingData.Shared.BattleResultDelaySec, 1, false);
    }

    public override void AdvanceTime(float dt_sec)
    {
        this.AdvanceTransition(dt_sec);

        // The transition check runs before the stage manager advances on the same delta.
        this.StageManager.AdvanceTime(dt_sec);
    }

    protected override void LoadConfig()
    {
        base.LoadConfig();
    }
    
    public override void Run()
    {
        this.RunNewStage();
    }

    private void RunNewStage()
    {
        PracticeController.Shared.CurrentState = BattleController.State.READY_STAGE;
        this.RunOnBeganTransition();
        world.tmLayerBattleUnit.SetLocalZ(100f);
        
        this.CurrentTransitionState = BattleFlowManager.TransitionState.WAIT_HEROES;
        this.InitNewStage();
        
        // Heroes start left of the camera's minimum view. With MinCameraPosX 640 and a 1280-wide
        // view, the base is 640 - 640 - 320 = -320, and a hero spawned at x 100 moves to -420, so
        // larger spawn offsets end farther left.
        float max_unit_posx = MovingCamera.Shared.MinCameraPosX - ScreenHelper.Shared.CameraViewSize.x / 2f - 320f;
        BattleUnit[] heroes = PracticeContext.Shared.GetHeroes();
        foreach (BattleUnit hero in heroes)
        {
            hero.PosX = max_unit_posx - hero.PosX;
            hero.PosY = -152;
            hero.MoveRun();
        }

        PracticeContext.Shared.HandleSisterAppear();
        
        // update moving cameranstartFirst
        MovingCamera.Shared.TargetUnit = PracticeWorldManager.Shared.GetFrontLineUnit(PracticeWorldManager.Shared.PlayerSide, null);
        MovingCamera.Shared.AdvanceTime(0.0f);
        MovingCamera.Shared.Position = MovingCamera.Shared.TargetPosition;
    }
 
    private BattleFlowManager.TransitionState CurrentTransitionState
    {
        get { return this.currentTransitionState; }
        set
        {
            this.currentTransitionState = value;
            Debug.Log("BATTLE.FLOW:" + this.CurrentTransitionState);
        }
    }

    // Transition routine implementation
    private void AdvanceTransition(float dt_sec)
    {
        // Only WAIT_HEROES is acted on here; once BeginTransition leaves that state, this check
        // stops firing for the stage.
        switch (this.CurrentTransitionState)
        {
            case BattleFlowManager.TransitionState.WAIT_HEROES:
                float battleFirstWavePosition = BattleSettingData.Shared.BattleFirstWavePosition;

                float frontline_posx = world.GetFrontLineX(world.PlayerSide, null);

                if (frontline_posx >= battleFirstWavePosition)
                {
                    this.BeginTransition();
                }

                break;

            default:
                break;
        }
    }

    private void BeginTransition()
    {
        switch (this.CurrentTransitionState)
        {
            case BattleFlowManager.TransitionState.WAIT_HEROES:
                this.CurrentTransitionState = BattleFlowManager.TransitionState.BUILD_NEW;
                this.CheckAndTryShowNewStage();
                break;

            default:
                // Any state other than WAIT_HEROES starts hiding the current stage instead.
                this.CurrentTransitionState = BattleFlowManager.TransitionState.HIDE_OLD;
                this.StageManager.HideForTransition();
                break;
        }
    }

    private void CheckAndTryShowNewStage()
    {
        // Called both after BUILD_NEW and when the stage manager reports READY, so whichever
        // happens second moves the flow to SHOW_NEW.
        if ((this.CurrentTransitionState != BattleFlowManager.TransitionState.WAIT_HEROES) && this.StageManager.CurrentRunState == BattleStageManager.RunState.READY)
        {
            this.CurrentTransitionState = BattleFlowManager.TransitionState.SHOW_NEW;
            this.StageManager.ShowForTransition();
        }
    }

    private void InitNewStage()
    {       
        BattleStageDefinition stage_definition = this.BuildPracticeStageDefinition();
        this.StageManager.Init(stage_definition);
    }

    // MAGIC
    private BattleStageDefinition BuildPracticeStageDefinition()
    {
        // A hand-built definition: one wave with one level-1 spawn at offset 0 and no delay,
        // chapter "FOREST", priority 1.
        BattleStageDefinition stageDef = new BattleStageDefinition();

        // wave
        BattleStageDefinition.WaveDefinition wave1 = new BattleStageDefinition.WaveDefinition();

        BattleSpawnDefinition spawn1 = new BattleSpawnDefinition();
            spawn1.SpawnID = "NPC_WOODENDUMMY";
            spawn1.Level = 1;
            spawn1.OffsetX = 0f;
            spawn1.SpawnDelaySec = 0f;    
            wave1.spawnEvents.Add(spawn1);

			
        stageDef.waves.Add(wave1);
             
        BattleStageDefinition.ChapterData cho = new BattleStageDefinition.ChapterData();

        cho.Name = "FOREST";

        stageDef.Chapter = cho;
        stageDef.Priority = 1;

        return stageDef;
    }

    public override void RunOnBeganTransition()
    {
        base.RunOnBeganTransition();
    }

    public override void RunOnFinishedTransition()
    {
        base.RunOnFinishedTransition();
    }
    
    // CALLBACK

    #region STAGE
    private void HandleChangedStageRunState(BattleStageManager stage_manager)
    {  
        Debug.Log("STAGE.MANAGER:" + stage_manager.CurrentRunState);

        switch (stage_manager.CurrentRunState)
        {
            case BattleStageManager.RunState.READY:
                ResourceManager.Shared.CacheStageEnemies();
                ResourceManager.Shared.PoolingStage();
                this.CheckAndTryShowNewStage();
                break;

            case BattleStageManager.RunState.TRANSITION_SHOWING:
                this.UnlockMoveParty();
                break;

            case BattleStageManager.RunState.TRANSITION_SHOWED:
                world.tmLayerBattleUnit.SetLocalZ(100f);
                // The controller becomes RUNNING before the stage itself is started.
                BattleController.Shared.CurrentState = BattleController.State.RUNNING;
                this.RunOnFinishedTransition();
                this.StageManager.Run();
                break;

            case BattleStageManager.RunState.RUNNING:
                break;

            case BattleStageManager.RunState.FINISHED:

                this.ShowResultScene();
                break;

            case BattleStageManager.RunState.TRANSITION_HIDING:
                break;

            case BattleStageManager.RunState.TRANSITION_HIDDEN:
                break;
        }
    }

    private void UnlockMoveParty()
    {
        // Clears IsMoveLock on every hero returned by BattleContext.Shared while the stage is
        // showing.
        BattleUnit[] heroes = BattleContext.Shared.GetHeroes();

        foreach (BattleUnit hero in heroes)
        {
            hero.IsMoveLock = false;
        }
    }

    private void HandleChangedWaveState(BattleStageManager.WaveState wstate)
    {
        switch (wstate)
        {
            case BattleStageManager.WaveState.WAIT:
                break;
            case BattleStageManager.WaveState.ACTIVE:
                break;
            case BattleStageManager.WaveState.FINISHED_SPAWN:
                break;
            case BattleStageManager.WaveState.FINISHED_WAVE:
                break;
        }
    }
    #endregion 

    // region
    private void ShowResultScene()
    {
        // The guard keeps a single result scene: stage end and party death can both call this, and
        // another can start only after OnFinished clears the field.
        if (resultReadyScene != null)
        {
            return;
        }

        this.resultReadyScene = new BattleResultReadyScene();
        this.resultReadyScene.OnFinished += this.resultReadyScene_OnFinished;
        this.resultReadyScene.Run();
    }

    private void resultReadyScene_OnFinished()
    {
        this.resultReadyScene.Dispose();
        this.resultReadyScene = null;
    }
}

/*
 * Runs one battle stage from entry to the result screen. Run places the heroes to the left of the
 * camera's left edge and starts them running. AdvanceTime then checks every frame until the front
 * line reaches the first-wave position. After that, the stage manager's run-state events carry the
 * stage through ready, showing and shown into running, and on to the result scene. Init must come
 * before Run and AdvanceTime, because it binds the world reference and the event handlers that
 * Clear and Purge later remove. For PvP, raid and the other listed scene types, Shared hands back
 * those scene types' own flow managers instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleFlowManager
{    
    protected const float kBATTLE_UNIT_GROUP_Z = 100f;
    /// <summary>
    /// Local Z given to the battle unit layer when a new stage starts, and again when the stage's
    /// show ends.
    /// </summary>
    protected const float kBATTLE_UNIT_GROUP_TRANSITION_Z = 100f;
    
    /// <summary>
    /// Instance used only for the BATTLE, Dungeon and Secret scene types; it lives until Purge
    /// disposes it.
    /// </summary>
    private static BattleFlowManager _shared;
    
    public static string PrevStageID = null;
    
    /// <summary>
    /// Raised from RunNewStage when a stage starts; OnFinishedTransition is raised once the stage
    /// reaches TRANSITION_SHOWED, just before the stage starts running. Dispose clears both.
    /// </summary>
    public event VoidDelegate OnBeganTransition;
    public event VoidDelegate OnFinishedTransition;
    
    public static BattleFlowManager Shared
    {
        get
        {
            if (BattleWorldManager.CurrentSceneType == SceneType.BATTLE
               || BattleWorldManager.CurrentSceneType == SceneType.Dungeon
               || BattleWorldManager.CurrentSceneType == SceneType.Secret
               )
            {
                // Created on first access and kept, so its state carries across calls until Purge.
                if (_shared == null)
                {
                    _shared = new BattleFlowManager();
                }
                
                return _shared;
            }
            else if (BattleWorldManager.CurrentSceneType == SceneType.PVP)
            {
                return PvPFlowManager.Shared;
            }
            else if (BattleWorldManager.CurrentSceneType == SceneType.RPvP)
            {
                return RPvPFlowManager.Shared;
            }
            else if (BattleWorldManager.CurrentSceneType == SceneType.RAID)
            {
                return RaidFlowManager.Shared;
            }
            else if (BattleWorldManager.CurrentSceneType == SceneType.Practice)
            {
                return PracticeFlowManager.Shared;
            }
            else if (BattleWorldManager.CurrentSceneType == SceneType.Soul)
            {
                return SoulFlowManager.Shared;
            }
            else if (BattleWorldManager.CurrentSceneType == SceneType.TW)
            {
                return TWFlowManager.Shared;
            }
            
            // Any scene type not listed gets null, so callers must check the result.
            return null;
        }
    }

    /// <summary>
    /// Disposes only the instance this class created; managers returned for other scene types are
    /// not touched here.
    /// </summary>
    public static void Purge()
    {
        if (_shared != null)
        {
            _shared.Dispose();
            _shared = null;
        }
    }

    protected BattleStageManager stageManager;

    public BattleStageManager StageManager
    {
        get { return stageManager; }
        
        // Replacing the stage manager disposes the previous one first, and that includes setting
        // it to null.
        set
        {
            if (stageManager != null)
            {
                stageManager.Dispose();
            }
            
            stageManager = value;
        }
    }
    
    private BattleWorldManager world;
    
    public BattleFlowManager()
    {
        StageManager = new BattleStageManager();
    }
    
    /// <summary>
    /// Assigns the field directly, so the setter's Dispose call on the stage manager is not made
    /// here.
    /// </summary>
    protected virtual void Dispose()
    {
        Clear();

        stageManager = null;

        DisposeDelegate();
    }

    protected virtual void DisposeDelegate()
    {
        OnBeganTransition = null;
        OnFinishedTransition = null;
    }
    
    public virtual void Init()
    {
        // Clear runs first so that a repeated Init does not stack a second stage-manager
        // subscription.
        Clear();
        
        LoadConfig();
        
        // The world must be stored before subscribing, because Clear uses this reference to
        // unsubscribe.
        world = BattleWorldManager.Shared;
        
        StageManager.OnChangedRunState += HandleChangedStageRunState;
        StageManager.OnChangedWaveState += HandleChangedWaveState;
        
        // This handler is removed again in Clear, so calling Init again keeps a single
        // subscription.
        world.OnAllPlayerDead += HandleAllPlayerDead;
    }
    
    protected virtual void Clear()
    {
        // Any exception thrown while unsubscribing from the stage manager is swallowed, so the
        // world handler below is still removed.
        try
        {
            StageManager.OnChangedRunState -= HandleChangedStageRunState;
            StageManager.OnChangedWaveState -= HandleChangedWaveState;
        }
        catch {}
        
        if (world != null)
        {
            world.OnAllPlayerDead -= HandleAllPlayerDead;
        }
        
        world = null;
    }

    /// <summary>
    /// When every player unit is dead, time is sped up with a HIGH multiplier using the
    /// last-enemy-down scale and duration. The result scene is then scheduled once, after
    /// BattleResultDelaySec.
    /// </summary>
    void HandleAllPlayerDead()
    {
        if (Config.ShouldLogNet)
            Debug.Log("HandleAllPlayerDead");
        BattleController.Shared.TimeManager.AddMutiplier(TimeMultiplerLevel.HIGH, "battle.end", Config.dataOnLastEnemyDown.timeScale, Config.dataOnLastEnemyDown.scalingDurationSec);
        MuInterval.SetUnique(delegate (int run_count) {
            ShowResultScene();
        }, BattleSettingData.Shared.BattleResultDelaySec, 1, false);
    }
    
    /// <summary>
    /// RunNewStage sets WAIT_HEROES. BeginTransition moves to BUILD_NEW, and
    /// CheckAndTryShowNewStage moves to SHOW_NEW once the stage is READY.
    /// </summary>
    public enum TransitionState {
        UNKNOWN,
        WAIT_HEROES,
        HIDE_OLD,
        BUILD_NEW,
        SHOW_NEW,
    }

    protected TransitionState currentTransitionState;

    /// <summary>
    /// The transition check runs before the stage tick, so a transition started this frame is seen
    /// by the stage in the same frame.
    /// </summary>
    public virtual void AdvanceTime(float dt_sec)
    {
        AdvanceTransition(dt_sec);

        StageManager.AdvanceTime(dt_sec);
    }

    protected virtual void LoadConfig()
    {
    }
    
    public virtual void Run()
    {
        RunNewStage();
    }

    private void RunNewStage()
    {
        BattleController.Shared.CurrentState = BattleController.State.READY_STAGE;
        
        RunOnBeganTransition();
        
        world.tmLayerBattleUnit.SetLocalZ(kBATTLE_UNIT_GROUP_TRANSITION_Z);
        
        // This is set before InitNewStage. If the stage manager reports READY during Init,
        // CheckAndTryShowNewStage sees WAIT_HEROES and does nothing, and the show waits for
        // BeginTransition.
        CurrentTransitionState = TransitionState.WAIT_HEROES;
        
        InitNewStage();

        // 320 units beyond the camera's left view edge. For example, MinCameraPosX 0 and a view
        // width of 1280 give 0 − 640 − 320 = −960.
        float minPosX = (MovingCamera.Shared.MinCameraPosX - (ScreenHelper.Shared.CameraViewSize.x / 2.0f)) - 320f;

        BattleUnit[] heroes = BattleContext.Shared.GetHeroes();
        
        foreach (BattleUnit hero in heroes)
        {
            // Each hero's current X is subtracted from minPosX. With minPosX −960, heroes at 100
            // and 50 start at −1060 and −1010, so the hero that was further right ends up further
            // left.
            hero.PosX = minPosX - hero.PosX;
            hero.MoveRun();
        }

        BattleContext.Shared.HandleSisterAppear();

        MovingCamera.Shared.TargetUnit = BattleWorldManager.Shared.GetFrontLineUnit(BattleWorldManager.Shared.PlayerSide);
        // AdvanceTime(0) computes the target position for the new target unit. The camera then
        // snaps to it instead of panning from its old spot.
        MovingCamera.Shared.AdvanceTime(0);
        
        MovingCamera.Shared.Position = MovingCamera.Shared.TargetPosition;
    }
    
    private TransitionState CurrentTransitionState
    {
        get { return currentTransitionState; }
        
        set
        {
            currentTransitionState = value;
        }
    }

    /// <summary>
    /// Only WAIT_HEROES does anything here. Once the player's front line X reaches
    /// BattleFirstWavePosition, BeginTransition leaves that state, so the check fires only once per
    /// stage.
    /// </summary>
    private void AdvanceTransition(float dt_sec)
    {
        switch (CurrentTransitionState)
        {
            case TransitionState.WAIT_HEROES:
            {
                float target_x = BattleSettingData.Shared.BattleFirstWavePosition;
                
                float battle_x = world.GetFrontLineX(world.PlayerSide);

                if (battle_x >= target_x)
                {
                    BeginTransition();
                }
                
                break;
            }
        default:
            break;
        }
    }
    
    private void BeginTransition()
    {
        switch (CurrentTransitionState)
        {
            case TransitionState.WAIT_HEROES:
            {
                CurrentTransitionState = TransitionState.BUILD_NEW;
                
                CheckAndTryShowNewStage();
                
                break;
            }
            
            default:
            {
                CurrentTransitionState = TransitionState.HIDE_OLD;
                
                StageManager.HideForTransition();
                
                break;
            }
        }
    }

    /// <summary>
    /// This is called both when the heroes arrive and when the stage reports READY, and only the
    /// later of the two shows the stage. For example, if READY comes first, the call returns during
    /// WAIT_HEROES; when the heroes arrive, the state becomes BUILD_NEW and the stage is shown.
    /// </summary>
    private void CheckAndTryShowNewStage()
    {
        if (CurrentTransitionState != TransitionState.WAIT_HEROES)
        {
            if (StageManager.CurrentRunState == BattleStageManager.RunState.READY)
            {
                CurrentTransitionState = TransitionState.SHOW_NEW;
                
                StageManager.ShowForTransition();
            }
        }
    }

    /// <summary>
    /// Sorts the heroes front to back by descending X. Each hero is placed behind
    /// BattleFirstWavePosition (F) by its gap to the hero ahead of it, and its movement is locked.
    /// Heroes at 500, 450 and 300 get offsets 0, 50 and 150, so they land at F, F−50 and F−150.
    /// </summary>
    private void ResetPartyPos()
    {
        List<BattleUnit> heroes = new List<BattleUnit>(BattleContext.Shared.GetHeroes());
        heroes.Sort(delegate(BattleUnit a, BattleUnit b)
        {
            if (a.PosX > b.PosX)
            {
                return -1; //DESC
            }
            else if (a.PosX < b.PosX)
            {
                return 1;
            }
                
            return 0;
        });

        float[] delta = new float[heroes.Count];
        delta[0] = 0;

        for (int i = 1; i < heroes.Count; ++i)
        {
            float latest_post = heroes[i-1].PosX;

            delta[i] = latest_post - heroes[i].PosX;
        }

        int delta_index = 0;
        foreach (BattleUnit heroe in heroes)
        {
            heroe.PosX = BattleSettingData.Shared.BattleFirstWavePosition - delta[delta_index];
            heroe.IsMoveLock = true;

            delta_index++;
        }

        // After the descending sort, the first hero is the frontmost, and the camera snaps to it.
        MovingCamera.Shared.TargetUnit = heroes.First();
        MovingCamera.Shared.AdvanceTime(0);
        
        MovingCamera.Shared.Position = MovingCamera.Shared.TargetPosition;
    }
    
    private void InitNewStage()
    {
        BattleStageDefinition st_def = BattleStageDefinition.GetActiveBattleStage();
        
        StageManager.Init(st_def);
    }

    public virtual void RunOnBeganTransition()
    {
        // The delegate is copied into a local, so the null check and the call use the same
        // invocation list.
        VoidDelegate deg = OnBeganTransition;
        if (deg != null)
        {
            deg();
        }
    }

    public virtual void RunOnFinishedTransition()
    {
        VoidDelegate deg = OnFinishedTransition;
        if (deg != null)
        {
            deg();
        }
    }

    private void HandleChangedStageRunState(BattleStageManager stage_manager)
    {
        if (stage_manager == null)
        {
            return;
        }

        // READY warms caches and tries to show the stage. TRANSITION_SHOWING unlocks hero
        // movement. TRANSITION_SHOWED starts play. FINISHED opens the result scene. The other
        // states do nothing.
        switch (stage_manager.CurrentRunState)
        {
            case BattleStageManager.RunState.READY:
            {
                ResourceManager.Shared.CacheStageEnemies();
                ResourceManager.Shared.PoolingStage();
                
                CheckAndTryShowNewStage();
                
                break;
            }

            case BattleStageManager.RunState.TRANSITION_SHOWING:
            {
                UnlockMoveParty();
                
                break;
            }

            case BattleStageManager.RunState.TRANSITION_SHOWED:
            {
                /*
                STAGE SHOW ENDED
                */
                world.tmLayerBattleUnit.SetLocalZ(kBATTLE_UNIT_GROUP_TRANSITION_Z);

                // The controller is set to RUNNING and finished-transition listeners are notified
                // before the stage itself starts running.
                BattleController.Shared.CurrentState = BattleController.State.RUNNING;

                RunOnFinishedTransition();
                
                StageManager.Run();
                
                break;
            }

            case BattleStageManager.RunState.RUNNING:
            {
                break;
            }
                
            case BattleStageManager.RunState.FINISHED:
            {
                ShowResultScene();
                break;
            }
                
            case BattleStageManager.RunState.TRANSITION_HIDING:
            {
                break;
            }
                
            case BattleStageManager.RunState.TRANSITION_HIDDEN:
            {
                break;
            }
            
            default:
            {
                break;
            }
        }
    }

    private void UnlockMoveParty()
    {
        BattleUnit[] heroes = BattleContext.Shared.GetHeroes();
        foreach (BattleUnit heroe in heroes)
        {
            heroe.IsMoveLock = false;
        }
    }

    private void HandleChangedWaveState(BattleStageManager.WaveState wstate)
    {
        // Every wave state currently falls through without any action.
        switch (wstate)
        {
            case BattleStageManager.WaveState.WAIT:
                break;
                
            case BattleStageManager.WaveState.ACTIVE:
                break;
                
            case BattleStageManager.WaveState.FINISHED_SPAWN:
                break;

            case BattleStageManager.WaveState.FINISHED_WAVE:
            {
                break;
            }
                
            default:
                break;
        }
    }

    private void ShowResultScene()
    {
        if (Config.ShouldLogNet)
            Debug.Log("ShowResultScene");
        // Both the all-dead handler and the FINISHED run state call this method. The existing
        // scene blocks a second one until its OnFinished clears the field.
        if (resultReadyScene != null)
        {
            return;
        }
        
        resultReadyScene = new BattleResultReadyScene();
        resultReadyScene.OnFinished += resultReadyScene_OnFinished;
        resultReadyScene.Run();
    }
    
    /// <summary>
    /// Not null while a result scene is running; resultReadyScene_OnFinished disposes the scene and
    /// clears this field.
    /// </summary>
    public BattleResultReadyScene resultReadyScene;

    public bool IsSetted = false;

    void resultReadyScene_OnFinished()
    {
        resultReadyScene.Dispose();
        resultReadyScene = null;
    }
}

/*
 * Runs a two-sided battle: it starts the opening stage, walks both parties in from off-screen, and
 * reveals the stage once the player's front line reaches a set position. It also reacts when one
 * side's party is wiped out. If that side's guardian is still alive, a new party from a cycle of
 * three is sent in after a 2-second delay: the player picks through a card popup, and the enemy
 * side first auto-buys guardian upgrades. If the guardian is dead, time is rescaled and the result
 * scene is shown. Init must run before Run, because Run and AdvanceTransition read the world
 * reference that Init sets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TWFlowManager : BattleFlowManager {
    /// <summary>
    /// Set in Init and nulled in Clear; it must be non-null for Run and AdvanceTransition.
    /// </summary>
    TWWorldManager world;
    /// <summary>
    /// True from the moment the card popup opens until the delayed respawn runs, so further
    /// wipe-outs in between open no second popup.
    /// </summary>
    public bool isOwnSpawning = false;
    public bool isEnemySpawning = false;

    /// <summary>
    /// Spawn X for the player's side, computed when the instance is built: left of the camera's
    /// minimum X by half the view width plus 320. Heroes are placed at base_pos minus their own
    /// PosX, so a larger offset starts further left.
    /// </summary>
    float base_pos = MovingCamera.Shared.MinCameraPosX - ScreenHelper.Shared.CameraViewSize.x / 2 - 320;
    /// <summary>
    /// Spawn X for the enemy side: right of the camera's maximum X by six view widths minus 440.
    /// Enemy offsets are added, so a larger offset starts further right.
    /// </summary>
    float base_pos_enemy = MovingCamera.Shared.MaxCameraPosX + ScreenHelper.Shared.CameraViewSize.x * 6 - 440;

    public TWFlowManager() {
        Debug.LogWarning("NEW FLOW.MANAGER");
        // Goes through the StageManager setter, which disposes any manager already stored.
        StageManager = new TWStageManager();
    }

    static TWFlowManager _shared = null;
    public static TWFlowManager Shared{
        get {
            // Built lazily on first access, so reading Shared also creates the instance.
            if( _shared == null ) _shared = new TWFlowManager();
            return _shared;
        }
    }

    public static bool isExistShared() { return _shared != null; }

    /// <summary>
    /// Disposes and drops the instance; the next Shared access builds a fresh one.
    /// </summary>
    public static void Purge() {
        if( _shared != null ) {
            _shared.Dispose();
            _shared = null;
        }
    }

    public TWStageManager StageManager {
        // The "as" cast yields null when the stored manager is null or not a TWStageManager.
        get { return stageManager as TWStageManager; }
        set {
            if(stageManager != null ) stageManager.Dispose();
            stageManager = value;
        }
    }

    protected override void Dispose() {
        Clear();
        // Assigns the field directly, so the setter's Dispose call is not made here.
        stageManager = null;
        DisposeDelegate();
    }

    protected override void DisposeDelegate() {
        base.DisposeDelegate();
    }

    public override void Init() {
        // Clear runs first so a repeated Init does not leave the stage handlers attached twice.
        Clear();
        LoadConfig();
        world = TWWorldManager.Shared;

        StageManager.OnChangedRunState += HandleChangedStageRunState;
        StageManager.OnChangedWaveState += HandleChangedWaveState;
        // World handlers are removed in Clear, so a second Init on the same world does not double
        // them.
        world.OnAllPlayerDead += HandleAllPlayerDead;
        world.OnAllPlayerFoeDead += HandleAllEnemyDead;
    }

    protected override void Clear() {
        // Swallows exceptions from the stage unsubscribes, such as the NullReferenceException when
        // StageManager is null after Dispose, so the world handlers below are still removed.
        try {
        StageManager.OnChangedRunState -= HandleChangedStageRunState;
        StageManager.OnChangedWaveState -= HandleChangedWaveState;
        } catch{}
        if( world != null ) {
            world.OnAllPlayerDead -= HandleAllPlayerDead;
            world.OnAllPlayerFoeDead -= HandleAllEnemyDead;
        }
        world = null;
    }

    private void HandleAllPlayerDead() {
        // Dead guardian ends the battle; a living one means only the party fell and a replacement
        // is offered.
        if(!TWContext.Shared.ownGuardian.IsAlive){
            isOwnSpawning = false;
            TWContext.Shared.ownSpawnNumber =0;
            TWController.Shared.TimeManager.AddMutiplier(TimeMultiplerLevel.HIGH, "battle.end", Config.dataOnLastEnemyDown.timeScale, Config.dataOnLastEnemyDown.scalingDurationSec);

            // ShowResultScene ignores repeat calls while a result scene exists, so this and the
            // FINISHED run state cannot open two.
            MuInterval.SetUnique( delegate(int run_count){
                ShowResultScene();
            }, BattleSettingData.Shared.BattleResultDelaySec, 1, false);
        }else{
            if(!isOwnSpawning){
                isOwnSpawning = true;

                TWCardSelectUIManager popup = PopupUIManager.Shared.CreatePopup(PopupType.TWCardSelectUI, false).GetComponent<TWCardSelectUIManager>();
                // Parenting to the camera keeps the popup in view while the camera moves.
                popup.transform.parent = MovingCamera.Shared.transform;
                popup.transform.SetLocalZ(-1000);
                    popup.OnExit += ()=>{
                        MuInterval.SetUnique( delegate(int runcount){
                            // Re-checked after the delay; if the flag was cleared meanwhile, for
                            // example by the guardian dying, no party is spawned.
                            if(isOwnSpawning){
                                isOwnSpawning = false;
                                TWContext.Shared.ownPartyNumber ++ ;
                                // Cycles through parties 0, 1 and 2; from 2 the increment gives 3,
                                // which wraps to 0.
                                TWContext.Shared.ownPartyNumber %=3;
                                TWContext.Shared.BuildUserParty();
                                BattleUnit[] heroes = TWContext.Shared.GetHeroes();
                                foreach (BattleUnit hero in heroes) {
                                    // Same placement as at stage start, so the new party walks in
                                    // from the left.
                                    hero.PosX = base_pos - hero.PosX;
                                    hero.PosY = -152;
                                    hero.MoveRun();

                                    PassiveSkillHandler.InvokeOtherAddstate(BattleSettingData.Shared.guardianSetting.respawnAddKey, hero, null);
                                }

                                // Resets the player's action blocks to the initial set for the new
                                // party.
                                ActionBlockManager.Shared.ClearAllBlocks();
                                ActionBlockManager.Shared.AddInitialBlocks();

                                if(LANDERA.Multi.MultiManager.MultiState == EMULTI_STATE.PLAYING) {
                                    // Tells the other multiplayer peer which party number was just
                                    // sent in.
                                    LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build("TW_Party_Start",TWContext.Shared.ownPartyNumber), false);
                                }
                            }
                        }, 2f , 1, false);
                };
            }
        }
    }

    /// <summary>
    /// Manual wipe-out check: it acts only while the enemy guardian exists and is alive, counts
    /// living members of GetAnotherParty, and on zero takes the respawn branch of
    /// HandleAllEnemyDead.
    /// </summary>
    public void CheckAllEnemyDead(){
        if(TWContext.Shared.enemyGuardian != null && TWContext.Shared.enemyGuardian.IsAlive){
            int count = 0;
            foreach (BattleUnit enemy in TWContext.Shared.GetAnotherParty()) {
                if(enemy.IsAlive){
                    count ++;
                }
            }
            if(count ==0){
                HandleAllEnemyDead();
            }
        }
 
    }

    private void HandleAllEnemyDead() {
        if (!TWContext.Shared.enemyGuardian.IsAlive){
            isEnemySpawning = false;
            TWController.Shared.TimeManager.AddMutiplier(TimeMultiplerLevel.HIGH, "battle.end", Config.dataOnLastEnemyDown.timeScale, Config.dataOnLastEnemyDown.scalingDurationSec);
            MuInterval.SetUnique( delegate(int run_count){
                ShowResultScene();
            }, BattleSettingData.Shared.BattleResultDelaySec, 1, false);
        }else {
            // Auto-respawn runs only for an UNKNOWN game type or outside multiplayer play;
            // otherwise a living enemy guardian causes no action here.
            if((TWWorldManager.GameType == EMULTI_GAMETYPE.UNKNOWN) || (LANDERA.Multi.MultiManager.MultiState != EMULTI_STATE.PLAYING)){
                if(!isEnemySpawning){
                    isEnemySpawning = true;
                    // Upgrades are bought before the next party is scheduled, so they spend the GP
                    // the enemy holds at this moment.
                    UpgradeEnemyGuardianAuto();

                    MuInterval.SetUnique( delegate(int runcount){
                        if(isEnemySpawning){
                            isEnemySpawning = false;
                            TWContext.Shared.enemyPartyNumber ++ ;
                            TWContext.Shared.enemyPartyNumber %=3;

                            BuildNextEnemyParty(TWContext.Shared.enemyPartyNumber);
                        }

                    }, 2f , 1, false);
                }
            }
        }
    }
    /// <summary>
    /// Force-kills each living enemy after setting its Z to 2000.
    /// </summary>
    public void ChangeEnemyParty(){
        foreach (BattleUnit enemy in TWContext.Shared.GetEnemies()) {
           if(enemy.IsAlive){
                enemy.Z = 2000;
                enemy.ForceKill();
            }
        }
    }
    /// <summary>
    /// Sets the party number, builds that party and places it at base_pos_enemy plus each unit's
    /// offset. It then applies the respawn add-state and resets the bot's action blocks.
    /// </summary>
    public void BuildNextEnemyParty(int partyNumber){
        TWContext.Shared.enemyPartyNumber = partyNumber;
        TWContext.Shared.BuildEnemyParty();
        BattleUnit[] units = TWContext.Shared.GetAnotherParty();
        foreach (BattleUnit unit in units) {
            unit.PosX = base_pos_enemy + unit.PosX;
            unit.PosY= -152;
            unit.MoveRun();

            PassiveSkillHandler.InvokeOtherAddstate(BattleSettingData.Shared.guardianSetting.respawnAddKey, unit, null);
        }


        BotActionBlockManager.Shared.ClearAllBlocks();
        BotActionBlockManager.Shared.AddInitialBlocks();
    }
    /// <summary>
    /// Slots 0 and 1 map to COMMON options 1 and 2, with the looked-up level capped at 3. Slots 2
    /// to 4 map to the guardian's private options 1 to 3 and are looked up only below maxLevel.
    /// Slot 5 or higher finds nothing. For example, slot 3 at level 1 looks up private option 2,
    /// level 2.
    /// </summary>
    public void UpgradeEnemyGuardian(int index, int level){
        GuardianUpgradeDefinition def = null;
        if(index < 2){
            int i = TWContext.Shared.e_guardianUpgradeLevelList[index] +1;
            if(i >3){
                i = 3;
            }
            def = GetDefinition(SisterSkillDefinition.Category.COMMON, index + 1, i);
        }else if(index < 5){
            if(TWContext.Shared.EnemyGuardianLevel < BattleSettingData.Shared.guardianSetting.maxLevel)
                def = GetDefinition(TWContext.Shared.e_selectedGuardian.GetPrivateSisCategory(), index - 1, TWContext.Shared.e_guardianUpgradeLevelList[index] +1);
        }

        if(def != null){
            // Cost is in spaces; e.g. cost 2 with GPPerSpace 10 removes 20 GP.
            TWContext.Shared.EnemyGP -= def.cost*BattleSettingData.Shared.guardianSetting.GPPerSpace;
            PassiveSkillHandler.InvokeOtherAddstate(def.addKey, TWContext.Shared.enemyGuardian, null);
            
            TWContext.Shared.e_guardianUpgradeLevelList[index] ++;
            // Only private-category upgrades raise the guardian level, enter the history and set
            // EnemyPartsLevel to that slot's new level.
            if(SisterSkillDefinition.Category.COMMON != def.sisCategory){
                TWContext.Shared.EnemyGuardianLevel ++;
                TWContext.Shared.AddEnemyUpgradeHistory(def);
                TWContext.Shared.EnemyPartsLevel = TWContext.Shared.e_guardianUpgradeLevelList[index];
            }
        }
    }
    /// <summary>
    /// Buys random affordable upgrades, one per call, and recurses after each purchase until
    /// nothing affordable is found. Below maxLevel only private slots 2 to 4 are candidates; at
    /// maxLevel only the common slots 0 and 1 are.
    /// </summary>
    private void UpgradeEnemyGuardianAuto(){
        List<int> affordableIndexes = new List<int>();
        GuardianUpgradeDefinition def = null;
        int index = 0;
        if(TWContext.Shared.EnemyGuardianLevel < BattleSettingData.Shared.guardianSetting.maxLevel){
            for(int i = 2 ; i < 5; i++){
                GuardianUpgradeDefinition candidate = GetDefinition(TWContext.Shared.e_selectedGuardian.GetPrivateSisCategory(), i - 1, TWContext.Shared.e_guardianUpgradeLevelList[i]+1);
                // Affordable means cost times GPPerSpace is at most EnemyGP; e.g. EnemyGP 35 with
                // GPPerSpace 10 allows costs up to 3.
                if(candidate != null && candidate.cost*BattleSettingData.Shared.guardianSetting.GPPerSpace <= TWContext.Shared.EnemyGP){
                    affordableIndexes.Add(i);
                }
            }
            if(affordableIndexes.Count >0){
                // The integer Range excludes its maximum, so this picks a position from 0 to
                // Count-1, which the next line maps to a slot number.
                index = UnityEngine.Random.Range(0, affordableIndexes.Count);
                index = affordableIndexes[index];
                // This lookup only serves as the non-null signal below; UpgradeEnemyGuardian does
                // its own lookup for the purchase.
                def = GetDefinition(TWContext.Shared.e_selectedGuardian.GetPrivateSisCategory(), index - 1, TWContext.Shared.e_guardianUpgradeLevelList[index]+1);
            }
        }else{
            for(int i = 0; i < 2; i++){
                GuardianUpgradeDefinition candidate = GetDefinition(SisterSkillDefinition.Category.COMMON, i+1, TWContext.Shared.e_guardianUpgradeLevelList[i]+1);
                if(candidate != null && candidate.cost*BattleSettingData.Shared.guardianSetting.GPPerSpace <= TWContext.Shared.EnemyGP){
                    affordableIndexes.Add(i);
                }
            }
            if(affordableIndexes.Count >0){
                index = UnityEngine.Random.Range(0, affordableIndexes.Count);
                index = affordableIndexes[index];
                def = GetDefinition(SisterSkillDefinition.Category.COMMON, index + 1, TWContext.Shared.e_guardianUpgradeLevelList[index]+1);
            }
        }

        if(def != null){
            UpgradeEnemyGuardian(index, TWContext.Shared.e_guardianUpgradeLevelList[index]);
            UpgradeEnemyGuardianAuto();
        }
    }

    /// <summary>
    /// Linear scan for the first definition matching category, option number and level. It returns
    /// the database entry for that id, or null when none matches.
    /// </summary>
    GuardianUpgradeDefinition GetDefinition(SisterSkillDefinition.Category sisCategory, int opNum, int level){
        foreach (GuardianUpgradeDefinition item in LocalDatabase.Shared.GetDefinitions<GuardianUpgradeDefinition>()) {
            if(item.sisCategory == sisCategory && item.optionNum == opNum && item.level == level){
                return LocalDatabase.Shared.GetDefinition<GuardianUpgradeDefinition>(item.id);
            }
        }

        return null;
    }

    public override void AdvanceTime(float dt_sec) {
        // Transition is advanced before the stage manager within each frame.
        AdvanceTransition(dt_sec);
        StageManager.AdvanceTime(dt_sec);
    }

    protected override void LoadConfig() {
        base.LoadConfig();
    }

    public override void Run() {
        RunNewStage();
    }

    /// <summary>
    /// Builds the stage from the three parties, places both sides off-screen to walk in, and snaps
    /// the camera to the player's front line. The transition then waits in WAIT_HEROES.
    /// </summary>
    private void RunNewStage() {
        TWController.Shared.CurrentState = BattleController.State.READY_STAGE;

        RunOnBeganTransition();
        // move layer to back.
        world.tmLayerBattleUnit.SetLocalZ(100);

        CurrentTransitionState = TransitionState.WAIT_HEROES;

        InitNewStage();

        BattleUnit[] heroes = TWContext.Shared.GetHeroes();
        foreach (BattleUnit hero in heroes) {
            hero.PosX = base_pos - hero.PosX;
            hero.PosY= -152;
            hero.MoveRun();
        }

        BattleUnit[] enemies = TWContext.Shared.GetEnemies();
        foreach (BattleUnit enemy in enemies) {
            enemy.PosX = base_pos_enemy + enemy.PosX;
            enemy.PosY= -152;
            enemy.MoveRun();
        }

        MovingCamera.Shared.TargetUnit = TWWorldManager.Shared.GetFrontLineUnit(TWWorldManager.Shared.PlayerSide, null);
        // AdvanceTime(0) updates TargetPosition for the new target without moving time, and
        // assigning it to Position starts the view there instead of moving toward it.
        MovingCamera.Shared.AdvanceTime(0);
        MovingCamera.Shared.Position = MovingCamera.Shared.TargetPosition;
    }

    private TransitionState CurrentTransitionState {
        get { return currentTransitionState; }
        set {
            currentTransitionState = value;
            Debug.Log("BATTLE.FLOW:" + CurrentTransitionState);
        }
    }


    /// <summary>
    /// Only WAIT_HEROES is polled. Once the player's front line X reaches BattleFirstWavePosition,
    /// the transition begins and both sides are locked: with a target of 500, a front line at 480
    /// keeps waiting and one at 505 begins.
    /// </summary>
    private void AdvanceTransition(float dt_sec) {
        switch( CurrentTransitionState ) {
            case TransitionState.WAIT_HEROES: {
                float targetX = BattleSettingData.Shared.BattleFirstWavePosition;
                float frontX = world.GetFrontLineX(world.PlayerSide, null);
                if( targetX <= frontX ) {
                    BeginTransition();
                    LockMoveParty();
                }
            } break;
        }
    }

    /// <summary>
    /// Leaving WAIT_HEROES moves to BUILD_NEW; from any other state the stage is hidden instead.
    /// </summary>
    private void BeginTransition() {
        switch( CurrentTransitionState ) {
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

    /// <summary>
    /// Called both on entering BUILD_NEW and when the stage manager reports READY. The stage is
    /// shown only when both hold, so whichever happens second triggers it.
    /// </summary>
    private void CheckAndTryShowNewStage() {
        if( CurrentTransitionState != TransitionState.WAIT_HEROES ) {
            if( StageManager.CurrentRunState == BattleStageManager.RunState.READY ) {
                CurrentTransitionState = TransitionState.SHOW_NEW;
                StageManager.ShowForTransition();
            }
        }
    }

    private void InitNewStage() {
        BattleStageDefinition def = BuildPvPStageDefinition();
        StageManager.Init(def);
    }

    /// <summary>
    /// One wave per party index 0 to 2 of TWData, so at least three parties must exist. Each member
    /// spawns at its stored level with no offset or delay.
    /// </summary>
    private BattleStageDefinition BuildPvPStageDefinition() {
        BattleStageDefinition def = new BattleStageDefinition();

            for( int k = 0; k < 3; ++k ) {
                BattleStageDefinition.WaveDefinition wave = new BattleStageDefinition.WaveDefinition();

                var key_list = (TWData.Get().parties[k].members);
                for( int j = 0; j < key_list.Count; ++j ) {
                    BattleSpawnDefinition spawn = new BattleSpawnDefinition();
                    spawn.SpawnID = key_list[j].characterKey;
                    spawn.Level = key_list[j].PlayerUnitExData.level;
                    spawn.OffsetX = 0;
                    spawn.SpawnDelaySec = 0;
                    wave.spawnEvents.Add(spawn);
                }

                def.waves.Add(wave);
            }

        BattleStageDefinition.ChapterData chapterdata = new BattleStageDefinition.ChapterData();
        chapterdata.Name = "VOLCANO";
        def.Chapter = chapterdata;
        def.Priority = 4;
        return def;
    }

    public override void RunOnBeganTransition() {
        base.RunOnBeganTransition();
    }


    public override void RunOnFinishedTransition() {
        base.RunOnFinishedTransition();
    }

    /// <summary>
    /// Run-state changes drive the rest of the flow: READY may show the stage, TRANSITION_SHOWED
    /// unlocks movement and starts the stage, and FINISHED shows the result.
    /// </summary>
    private void HandleChangedStageRunState(BattleStageManager stage_manager) {
        Debug.Log("STAGE.MANAGER:" + stage_manager.CurrentRunState);

        switch( stage_manager.CurrentRunState ) {
            case BattleStageManager.RunState.READY: {
                ResourceManager.Shared.PoolingGuardian();
                CheckAndTryShowNewStage();
            } break;

            case BattleStageManager.RunState.TRANSITION_SHOWING: {
                // NOTHING.
            } break;

            case BattleStageManager.RunState.TRANSITION_SHOWED: {
                UnlockMoveParty();
                world.tmLayerBattleUnit.SetLocalZ(100);
                BattleController.Shared.CurrentState = BattleController.State.RUNNING;
                RunOnFinishedTransition();
                StageManager.Run();

            } break;

            case BattleStageManager.RunState.RUNNING: {
                // Fever is set to 100 as soon as the stage reports RUNNING.
                TWContext.Shared.SetFever(100);
            } break;

            case BattleStageManager.RunState.FINISHED: {
                ShowResultScene();
            } break;

            case BattleStageManager.RunState.TRANSITION_HIDING: {
                // NOTHING.
            } break;

            case BattleStageManager.RunState.TRANSITION_HIDDEN: {
                // NOTHING.
            } break;
        }
    }

    /// <summary>
    /// Stops both sides from moving while the stage is shown; UnlockMoveParty reverses this on
    /// TRANSITION_SHOWED.
    /// </summary>
    public void LockMoveParty(){
        BattleUnit[] heroes = TWContext.Shared.GetHeroes();
        foreach (BattleUnit hero in heroes) {
            hero.IsMoveLock = true;
        }
        BattleUnit[] enemies = TWContext.Shared.GetEnemies();
        foreach (BattleUnit enemy in enemies) {
            enemy.IsMoveLock = true;
        }
    }
    void UnlockMoveParty(){
        BattleUnit[] heroes = BattleContext.Shared.GetHeroes();
        foreach (BattleUnit hero in heroes) {
            hero.IsMoveLock = false;
        }
        BattleUnit[] enemies = TWContext.Shared.GetEnemies();
        foreach (BattleUnit enemy in enemies) {
            enemy.IsMoveLock = false;
        }
    }

    /// <summary>
    /// Every wave state is currently handled with no action.
    /// </summary>
    private void HandleChangedWaveState(BattleStageManager.WaveState wstate) {
        switch( wstate ) {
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

    private void ShowResultScene() {
        // Guard so that several end triggers create only one result scene; the field is cleared
        // when that scene finishes.
        if( resultReadyScene != null ) return;

        resultReadyScene = new BattleResultReadyScene();
        resultReadyScene.OnFinished += resultReadyScene_OnFinished;
        resultReadyScene.Run();
    }

    private void resultReadyScene_OnFinished() {
        resultReadyScene.Dispose();
        resultReadyScene = null;
    }
}

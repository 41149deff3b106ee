/*
 * Runs a raid battle stage by loading its background, driving per-frame state machines for the run
 * state, curtain transitions, the stage-info banner and waves, and spawning levelled foes from
 * wave spawn events. Init must come first: it stores the definition, builds a background whose
 * length depends on the wave count, clamps the camera and enters READY, which resets wave counters
 * and starts the banner. Run then switches to RUNNING and hides the curtain. AdvanceTime is called
 * with elapsed seconds; while RUNNING it waits a delay before each wave, lets spawn events call
 * HandleEnemySpawnEvent, and moves to the next wave once every event is finished.
 * ShowForTransition and HideForTransition fade the curtain and step the run state through the
 * transition states.
 */
using UnityEngine;
using System;

using CodeStage.AntiCheat.ObscuredTypes;

using LANDERA.Multi;

public class RaidStageManager : BattleStageManager
{
    /// <summary>
    /// Backing field for CurrentStageInfoState; the banner moves through SHOWING, SHOWED, HIDING
    /// and HIDDEN.
    /// </summary>
    private StageInfoState currentStageInfoState;
    /// <summary>
    /// Seconds the banner has stayed in SHOWED; zeroed on entering SHOWED, and at 3 seconds the
    /// banner starts hiding.
    /// </summary>
    private float elapsedShowedStageInfoSec;
    /// <summary>
    /// Wave being run; assigned only through the CurrentWave setter, which also resets the per-wave
    /// timers.
    /// </summary>
    private BattleStageDefinition.WaveDefinition currentWave;

    /// <summary>
    /// Handler signature that receives a wave state.
    /// </summary>
    public delegate void WaveStateDelegate(WaveState wstate);

    #region Construct / Dispose

    /// <summary>
    /// Construct and ConstructDelegate only defer to the base class.
    /// </summary>
    public RaidStageManager() {
        this.Construct();
    }

    /// <summary>
    /// Init sets this and Dispose clears it; InitBg, ShowStageInfo and NextWaveData read it, so
    /// they rely on Init having run.
    /// </summary>
    public override BattleStageDefinition Definition {
        get { return definition; }
        protected set { definition = value; }
    }

    // Construct.
    protected override void Construct() {
        base.Construct();
        // Do nothing, more.
    }

    // Construct delegate.
    protected override void ConstructDelegate() {
        base.ConstructDelegate();
        // Do nothing, more.
    }

    // Dispose objects.
    public override void Dispose() {
        // Delegates are detached first, then transition objects are cleared, and the definition is
        // dropped last.
        this.DisposeDelegate();
        
        this.ClearTransition();
        
        this.definition = null;
    }

    // Dispose delegate.
    protected override void DisposeDelegate() {
        base.DisposeDelegate();
        // Do nothing, more.
    }

    #endregion

    #region Run & Active State

    // Current run state.
    public override RunState CurrentRunState
    {
        get { return this.currentRunState; }
        set {
            // The setter acts only when the value changes, so assigning the current state again
            // does nothing and raises no event.
            var oldv = this.CurrentRunState;
            this.currentRunState = value;
            if (oldv != this.CurrentRunState) {
                switch (this.CurrentRunState) {
                // Entering READY zeroes elapsed time, puts waves back in WAIT with index 0 and
                // shows the banner, so re-entering READY restarts the stage from its first wave.
                case RunState.READY:
                    this.elapsedSec = 0.0f;
                    this.currentWaveState = WaveState.WAIT;
                    this.nextWaveIndex = 0;
                    this.ShowStageInfo();
                    break;
                case RunState.TRANSITION_SHOWING:
                    break;
                }
                
                // Invoke event handler.
                this.RunOnChangedRunState(this);
            }
        }
    }

    // On changed run state.
    public override void RunOnChangedRunState(BattleStageManager e) {
        base.RunOnChangedRunState(e);
    }

    // Initialize.
    public override void Init(BattleStageDefinition stage_definition)

    {
        // The definition must be stored before InitBg, which reads its wave count to size the
        // background.
        this.Definition = stage_definition;

        // A null or empty theme falls back to the WORLDBOSS background.
        if(string.IsNullOrEmpty(stage_definition.ThemeResourceId)) {
            this.InitBg("WORLDBOSS");
        }
        else {
            this.InitBg(stage_definition.ThemeResourceId);
        }
        
        // Set camera range in this stage.
        RaidWorldManager.Shared.PlayerSide = BattleArmySide.LEFT_SIDE;
        // Limits keep the view inside the background: with a view width of 20 and three waves
        // (length 7500) the camera x is kept between 10 and 7490.
        MovingCamera.Shared.MinCameraPosX = 0.0f + ScreenHelper.Shared.CameraViewSize.x / 2.0f;
        MovingCamera.Shared.MaxCameraPosX = ParallaxBgManager.Shared.BgLength - ScreenHelper.Shared.CameraViewSize.x / 2.0f;
        
        // Set run state.
        this.CurrentRunState = RunState.READY;
    }

    // Run.
    public override void Run() {
        // Set run state.
        this.CurrentRunState = RunState.RUNNING;
        
        // The curtain sprite is hidden once the stage runs.
        this.sprTransitionCurtain.renderer.enabled = false;
    }
    
    public override void AdvanceTime(float dt_sec)
    {
        // The banner animates whenever either label is active, whatever the run state.
        if (this.IsVisibleStageInfo) {
            this.AdvanceStageInfo(dt_sec);
        }
        
        // Only the transition states and RUNNING advance anything; other run states leave the
        // curtain and waves untouched.
        switch (this.CurrentRunState) {
        case RunState.TRANSITION_SHOWING:
            this.AdvanceTransition(dt_sec);
            break;
        
        case RunState.RUNNING:
            // If stage_definition is null then return.
            if (this.Definition == null) {
                break;
            }
        
            // Accumulate the elapsed time.
            this.elapsedSec += dt_sec;
            
            // Wave state에 따른 time advance.
            this.AdvanceWave(dt_sec);
            break;
        
        case RunState.TRANSITION_HIDING:
            this.AdvanceTransition(dt_sec);
            break;
        }
    }
    
    private void InitBg(string theme_name) {
        // Builds the resource path from the upper-cased theme, so theme "forest" loads
        // "BG/BG_FOREST".
        var path = string.Format("BG/" + "BG_{0}", theme_name.ToUpper());
        var new_bg_object = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load(path)) as GameObject;
        new_bg_object.transform.parent = RaidWorldManager.Shared.tmLayerBg;
        new_bg_object.transform.Reset();
        
        var parallax_bg = new_bg_object.GetComponent<ParallaxBgManager>();
        // The background gets 2500 units per wave, so a three-wave stage is 7500 units long.
        parallax_bg.BgLength = this.Definition.waves.Count * 2500.0f;
    }
    
    #endregion



    #region Transition

    // Init.
    protected override void InitTransition() {
        base.InitTransition();
        // Do nothing, more.
    }

    // Clear.
    protected override void ClearTransition() {
        base.ClearTransition();
        // Do nothing, more.
    }
    
    // Hide.
    public override void HideForTransition() {
        // Hiding fades the curtain in, alpha 0 to 1 over 1 second with ease-out, while the run
        // state is TRANSITION_HIDING.
        this.tmTransition.gameObject.SetActive(false);
        this.CurrentRunState = RunState.TRANSITION_HIDING;
        
        // Interpolate curtain alpha.
        this.ipTCurtainAlpha = default(InterpolateFloatE);
        // ShowTransitionCurtain below sets full alpha and reactivates the transition object, and
        // AdvanceTransition(0) then applies the interpolator's starting value at once.
        this.ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
        this.ipTCurtainAlpha.begin = 0.0f;
        this.ipTCurtainAlpha.end = 1.0f;
        this.ipTCurtainAlpha.ResetTime(1.0f);
        
        // Show transition curtain.
        this.ShowTransitionCurtain();
        
        // Advance transition.
        this.AdvanceTransition(0.0f);
    }
    
    // Show.
    public override void ShowForTransition() {
        // The local player is marked as pulled; when multiplayer is PLAYING only an RPC is sent
        // and the run state is left alone here, so AdvanceTime advances the curtain only once the
        // state becomes TRANSITION_SHOWING.
        MultiManager.Datas.isMyPulled = true;
        if (MultiManager.MultiState == EMULTI_STATE.PLAYING) {
            MultiManager.SendRPC(RPCMessage.Build("RPC_Set_Pulled", new object[0]), true);
        } else {
            // Outside a PLAYING session the other side is marked pulled and finished locally, and
            // the flow manager's stage manager enters TRANSITION_SHOWING directly.
            MultiManager.Datas.isAnotherPulled = true;
            MultiManager.Datas.isAnotherFinished = true;
            RaidFlowManager.Shared.StageManager.CurrentRunState = RunState.TRANSITION_SHOWING;
        }
        this.tmTransition.gameObject.SetActive(true);
        
        // Interpolate curtain alpha.
        this.ipTCurtainAlpha = default(InterpolateFloatE);
        // Showing fades the curtain out, alpha 1 to 0 over 1 second with ease-in.
        this.ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
        this.ipTCurtainAlpha.begin = 1.0f;
        this.ipTCurtainAlpha.end = 0.0f;
        this.ipTCurtainAlpha.ResetTime(1.0f);

        // Show transition curtain.
        this.ShowTransitionCurtain();
        
        // Advance transition.
        this.AdvanceTransition(0.0f);
    }
    
    // Show transition curtain.
    private void ShowTransitionCurtain() {
        // Set sprite.
        this.tmTransition.gameObject.SetActive(true);
        // Forces full opacity; both callers then overwrite alpha with the interpolated value.
        this.sprTransitionCurtain.renderer.enabled = true;
        var color = this.sprTransitionCurtain.color;
        color.a = 1.0f;
        this.sprTransitionCurtain.color = color;
    }
    
    // Advance transition.
    private void AdvanceTransition(float dt_sec) {
        // Advance interpolate.
        this.ipTCurtainAlpha.AdvanceTime(dt_sec);
        
        // Set sprite.
        var color = this.sprTransitionCurtain.color;
        // Curtain alpha follows the interpolator each frame.
        color.a = this.ipTCurtainAlpha.value;
        this.sprTransitionCurtain.color = color;
        
        // If interpolate is finished.
        if (this.ipTCurtainAlpha.IsFinished) {
            // Next process.
            switch (this.CurrentRunState) {
            // When the fade ends, SHOWING becomes SHOWED and HIDING disables the curtain renderer
            // and becomes HIDDEN; other states change nothing.
            case RunState.TRANSITION_SHOWING:
                this.CurrentRunState = RunState.TRANSITION_SHOWED;
                break;
        
            case RunState.TRANSITION_HIDING:
                this.sprTransitionCurtain.renderer.enabled = false;
                this.CurrentRunState = RunState.TRANSITION_HIDDEN;
                break;
            }
        }
    }
    
    #endregion
    
    
    
    #region Stage info

    // Current stage info state.
    public override StageInfoState CurrentStageInfoState
    {
        get { return this.currentStageInfoState; }
        // No change check and no event here; entering SHOWED always zeroes the shown timer.
        protected set {
            this.currentStageInfoState = value;
            switch (this.CurrentStageInfoState) {
            case StageInfoState.SHOWED:
                this.elapsedShowedStageInfoSec = 0.0f;
                break;
            }
        }
    }

    // Show stage info.
    private void ShowStageInfo(float duration_sec = 1.2f) {
        // The small label shows "STAGE" with the definition's Priority, and the large one the
        // localized stage name.
        this.lblStageInfoSmall.Text = string.Format("STAGE {0}", this.Definition.Priority);
        this.lblStageInfoLarge.Text = string.Format("{0}", TextLocaleDefinition.GetCurrentLocaleText(this.Definition.Name));
        this.lblStageInfoSmall.gameObject.SetActive(true);
        this.lblStageInfoLarge.gameObject.SetActive(true);
        
        // Full alpha set here is replaced by the interpolated value in the AdvanceStageInfo(0)
        // call below.
        var color = this.lblStageInfoSmall.SysFontText.FontColor;
        color.a = 1.0f;
        this.lblStageInfoSmall.SysFontText.FontColor = color;
        
        color = this.lblStageInfoLarge.SysFontText.FontColor;
        color.a = 1.0f;
        this.lblStageInfoLarge.SysFontText.FontColor = color;
        
        this.ipStageInfoAlpha = default(InterpolateFloatE);
        this.ipStageInfoAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
        this.ipStageInfoAlpha.begin = 0.0f;
        this.ipStageInfoAlpha.end = 1.0f;
        this.ipStageInfoAlpha.ResetTime(duration_sec);
        
        this.ipStageInfoPos = default(InterpolateVector2E);
        this.ipStageInfoPos.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInOutCubic);
        // The banner slides right by 20 units to rest 50 units inside the right screen edge: with
        // ScreenRight 480 it moves from x 410 to 430.
        this.ipStageInfoPos.end = new Vector2(ScreenHelper.Shared.ScreenRight - 50.0f, 0.0f);
        this.ipStageInfoPos.begin = this.ipStageInfoPos.end + new Vector2(-20.0f, 0.0f);
        this.ipStageInfoPos.ResetTime(duration_sec);
        
        this.CurrentStageInfoState = StageInfoState.SHOWING;
        
        // Advance stage info.
        this.AdvanceStageInfo(0.0f);
    }
    
    // Hide stage info.
    private void HideStageInfo(float duration_sec = 1.2f) {
        // Hiding reuses the existing interpolators and keeps their easing, fading alpha 1 to 0
        // while sliding 20 units further right.
        this.ipStageInfoAlpha.begin = 1.0f;
        this.ipStageInfoAlpha.end = 0.0f;
        this.ipStageInfoAlpha.ResetTime(duration_sec);
        
        this.ipStageInfoPos.begin = new Vector2(ScreenHelper.Shared.ScreenRight - 50.0f, 0.0f);
        this.ipStageInfoPos.end = this.ipStageInfoPos.begin + new Vector2(20.0f, 0.0f);
        this.ipStageInfoPos.ResetTime(duration_sec);
        
        this.CurrentStageInfoState = StageInfoState.HIDING;
        
        // Advance stage info.
        this.AdvanceStageInfo(0.0f);
    }
    
    // Is visible stage info.
    private bool IsVisibleStageInfo {
        get {
            // HIDING completion deactivates both labels, which makes this false and stops
            // AdvanceTime from calling AdvanceStageInfo.
            return this.lblStageInfoSmall.gameObject.activeSelf || this.lblStageInfoLarge.gameObject.activeSelf;
        }
    }
    
    // Advance stage info.
    private void AdvanceStageInfo(float dt_sec) {
        // The first switch animates during SHOWING or HIDING; the second counts time in SHOWED, so
        // a change to SHOWED in the same call already adds this dt to the shown timer.
        switch (this.CurrentStageInfoState) {
        // Next process.
        case StageInfoState.HIDING:
        case StageInfoState.SHOWING:
            // Advance interpolate.
            this.ipStageInfoAlpha.AdvanceTime(dt_sec);
            this.ipStageInfoPos.AdvanceTime(dt_sec);
        
            // Get sprite's color.
            var color = this.lblStageInfoSmall.SysFontText.FontColor;
            color.a = this.ipStageInfoAlpha.value;
            this.lblStageInfoSmall.SysFontText.FontColor = color;
            
            color = this.lblStageInfoLarge.SysFontText.FontColor;
            color.a = this.ipStageInfoAlpha.value;
            this.lblStageInfoLarge.SysFontText.FontColor = color;
            
            // Set position.
            this.lblStageInfoSmall.transform.localPosition = new Vector3(
                this.ipStageInfoPos.value.x,
                this.lblStageInfoSmall.transform.localPosition.y + this.ipStageInfoPos.value.y,
                this.lblStageInfoSmall.transform.localPosition.z
            );
            
            // x takes the interpolated value while y adds the interpolated y to the current
            // height; both ends have y 0, so the labels only slide sideways.
            this.lblStageInfoLarge.transform.localPosition = new Vector3(
                this.ipStageInfoPos.value.x,
                this.lblStageInfoLarge.transform.localPosition.y + this.ipStageInfoPos.value.y,
                this.lblStageInfoLarge.transform.localPosition.z
            );
            
            // If interpolate is finished.
            if (this.ipStageInfoAlpha.IsFinished || this.ipStageInfoAlpha.IsFinished) {
                // Next process.
                switch (this.CurrentStageInfoState) {
                // Completion is judged by the alpha interpolator; the position one has the same
                // duration.
                case StageInfoState.SHOWING:
                    this.CurrentStageInfoState = StageInfoState.SHOWED;
                    break;
                
                case StageInfoState.HIDING:
                    // Deactivating both labels ends the banner until ShowStageInfo runs again.
                    this.lblStageInfoSmall.gameObject.SetActive(false);
                    this.lblStageInfoLarge.gameObject.SetActive(false);
                    this.CurrentStageInfoState = StageInfoState.HIDDEN;
                    break;
                }
            }
            break;
        }
        
        // If stage_info_state is showed.
        switch (this.CurrentStageInfoState) {
        case StageInfoState.SHOWED:
            this.elapsedShowedStageInfoSec += dt_sec;
            // After 3 seconds shown, hiding starts with the 1.2-second default, so a full banner
            // cycle lasts about 1.2 + 3 + 1.2 = 5.4 seconds.
            if (this.elapsedShowedStageInfoSec >= 3.0f) {
                this.HideStageInfo();
            }
            break;
        }
    }
    #endregion

    // On last wave foe dieing.
    public override void RunOnLastWaveFoeDieing() {
        // Only forwards to the base class.
        base.RunOnLastWaveFoeDieing();
    }
    

    #region Spawn

    // Spawn player foe.
    private BattleUnit SpawnPlayerFoe(string char_id, float xpos) {
        // Create a object to spawn as a player_foe.
        var new_unit_object = ResourceManager.Shared.GrabPoolObject(char_id);
        // The unit object comes from the resource pool by character id and is placed on the
        // player-foe side with the "def.p_foe.party" key.
        var new_unit = new_unit_object.GetComponent<BattleUnit>();
        BattleWorldManager.Shared.SpawnUnitOnSide(
            new_unit, BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party"
        );

        // Shifts the unit by its collider width against its army direction: xpos 1000, width 60
        // and direction 1 give 940.
        new_unit.PosX = xpos + new_unit.BodyCollider.size.x * -new_unit.ArmySideDirectionValue;

        return new_unit;
    }
    #endregion

    #region Wave

    // Current wave state.
    public override WaveState CurrentWaveState
    {
        get { return this.currentWaveState; }
        set {
            var oldv = this.CurrentWaveState;
            this.currentWaveState = value;
            // The wave-state event fires only on an actual change.
            if (oldv != this.CurrentWaveState) {
                this.RunOnChangedWaveState(this.CurrentWaveState);
            }
        }
    }

    // On changed wave state.
    public override void RunOnChangedWaveState(WaveState e) {
        base.RunOnChangedWaveState(e);
    }

    // Current wave.
    public override BattleStageDefinition.WaveDefinition CurrentWave
    {
        get { return this.currentWave; }
        set {
            // Assigning a wave starts it: the wave timer, the wait timer and the event count
            // reset, and the state becomes ACTIVE.
            this.currentWave = value;
            this.waveElapsedSec = 0.0f;
            this.nextWaveWaitElapsedSec = 0.0f;
            this.waveEventCount = 0;
            
            // Set wave_state.
            this.CurrentWaveState = WaveState.ACTIVE;
        }
    }

    // Next wave data.
    public override BattleStageDefinition.WaveDefinition NextWaveData {
        get {
            // Returns null once the index passes the last wave, which also makes IsLastWave true;
            // with three waves, index 3 gives null.
            if (this.nextWaveIndex >= this.Definition.waves.Count) {
                return null;
            }
            return this.Definition.waves[this.nextWaveIndex];
        }
    }

    // Is last wave.
    public override bool IsLastWave {
        get { return this.NextWaveData == null; }
    }

    // Advance wave.
    private void AdvanceWave(float dt_sec) {
        // Waves cycle WAIT, ACTIVE, FINISHED_SPAWN, FINISHED_WAVE, then WAIT again; FINISHED_SPAWN
        // stays until some caller sets CurrentWaveState, since this method never leaves it.
        switch (this.CurrentWaveState) {
        // Check and set next wave.
        case WaveState.WAIT:
            this.CheckAndInitNextWave(dt_sec);
            break;
        
        // Wave time measure and spawning a wave event along with waiting signal.
        case WaveState.ACTIVE:
            this.AdvanceActiveWave(dt_sec);
            break;
        
        case WaveState.FINISHED_SPAWN:
            break;
        
        case WaveState.FINISHED_WAVE:
            this.CurrentWaveState = WaveState.WAIT;
            break;
        }
    }
    
    // Check and init next wave.
    private void CheckAndInitNextWave(float dt_sec) {
        // Accumulate wavetime.
        this.nextWaveWaitElapsedSec += dt_sec;
        
        // If there is no remaining time, then return.
        if (this.nextWaveWaitElapsedSec < BattleSettingData.Shared.BattleNextWaveDelaySec) {
            // Each wave waits BattleNextWaveDelaySec of running time; the wait timer was zeroed
            // when the previous wave was assigned and does not grow while ACTIVE.
            return;
        }
        
        // Get next wave.
        var next_wave = this.NextWaveData;
        
        // If next_wave is null then run_state set to RunState.FINISHED.
        if (next_wave == null) {
            // With no waves left the stage ends: the wave state becomes FINISHED_WAVE and the run
            // state FINISHED.
            if (Config.IsDebug) {
                Debug.LogError("next_wave is NULL");
            }
            this.CurrentWaveState = WaveState.FINISHED_WAVE;
            this.CurrentRunState = RunState.FINISHED;
            return ;
        }
        
        // Set a wave with next_wave.
        this.CurrentWave = next_wave;
        
        // Delegate spawn event.
        foreach (var spawn in this.CurrentWave.spawnEvents) {
            // The handler is attached to every spawn event of the new wave; it ignores events
            // unless the wave is ACTIVE.
            spawn.OnEvent += this.HandleEnemySpawnEvent;
        }
    }
    
    // Advance a active wave.
    private void AdvanceActiveWave(float dt_sec) {
        // Accumulate wave timer.
        this.waveElapsedSec += dt_sec;
        
        // Evaluate all spawn events is finished.
        var finished_spawn_count = 0;
        // Every spawn event is advanced by dt and counted if finished.
        foreach(var spawn in this.CurrentWave.spawnEvents) {
            // Advance the spawn event time.
            spawn.AdvanceTime(dt_sec);
            
            // If spawn is finished, then increase finished_spawn_count (if a spawn another event, then not yet finished).
            if (spawn.IsFinished) {
                finished_spawn_count++;
            }
        }
        
        // If spawn_events is finished.
        if (finished_spawn_count == this.CurrentWave.spawnEvents.Count) {
            // When all events are finished the wave stops spawning and the index moves on, so
            // NextWaveData points to the following wave; a wave with no spawn events finishes on
            // its first active frame.
            this.CurrentWaveState = WaveState.FINISHED_SPAWN;
            
            // Next wave index increase.
            this.nextWaveIndex++;
        }
    }

    // On spawned foe.
    public override void RunOnSpawnedFoe(BattleUnit e) {
        base.RunOnSpawnedFoe(e);
    }

    #endregion

    #region Spawn event

    /// <summary>
    /// Each accepted event spawns one foe, counts it, gives it the reward, adds it to the wave
    /// units, raises the spawned-foe event, scales its stats by level, starts it moving and
    /// registers it through SetBoss.
    /// </summary>
    private void HandleEnemySpawnEvent(BattleSpawnDefinition e) {
        // If wave_state is not ACTIVE, then return.
        if (this.CurrentWaveState != WaveState.ACTIVE) {
            return ;
        }

        // Increase event count of this wave.
        this.waveEventCount++;

        // Spawn a battle_unit as a foe.
        var spawned_unit = this.SpawnPlayerFoe(e.SpawnID, this.GetSpawnPositionX(e.OffsetX));
        // The reward is attached before the unit is added to the wave units.
        spawned_unit.AttachReward(e.Reward);

        // Add a unit to wave_units.
        this.waveUnits.Add(spawned_unit);

        // On spawned foe.
        this.RunOnSpawnedFoe(spawned_unit);

        // compute Level
        BattleCharacterDefinition baseStat = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(e.SpawnID);
        // Stats grow linearly from level 1 only when a character definition exists: attack 100
        // with growth 5 at level 4 becomes 100 + 3 × 5 = 115, and level 1 leaves stats unchanged.
        if (baseStat != null)
        {
            spawned_unit.MonsterUnitExData.level = e.Level;
            spawned_unit.BaseProps.attackDamage = (ObscuredFloat)(spawned_unit.BaseProps.attackDamage + (e.Level - 1) * baseStat.growthAttackDamage);
            // The pure attack copies the already scaled attack.
            spawned_unit.BaseProps.pureAtkDmg = spawned_unit.BaseProps.attackDamage;
            spawned_unit.BaseProps.maxHp = (ObscuredFloat)(spawned_unit.BaseProps.maxHp + (e.Level - 1) * baseStat.growthHp);
            spawned_unit.BaseProps.defense = (ObscuredFloat)(spawned_unit.BaseProps.defense + (e.Level - 1) * baseStat.growthDefense);
            spawned_unit.BaseProps.resist = (ObscuredFloat)(spawned_unit.BaseProps.resist + (e.Level - 1) * baseStat.growthResist);
            // Current HP is filled to the new MaxHP, which is also kept as the pure max HP before
            // the HP display refreshes.
            spawned_unit.CurrentHp = spawned_unit.MaxHP;
            spawned_unit.BaseProps.pureMaxHP = (ObscuredFloat)spawned_unit.MaxHP;
            spawned_unit.UpdateHpVisual();
        }

        // Run all of battle-conditions being added ahead.
        spawned_unit.MoveRun();
        // The move lock is applied after MoveRun, from the event's isMoveLock.
        spawned_unit.IsMoveLock = e.isMoveLock;

        // Every spawned unit goes through SetBoss.
        this.SetBoss(spawned_unit);
    }

    // Get spawn position-x.
    public override float GetSpawnPositionX(float offset_x)
    {
        var dir = RaidWorldManager.Shared.PlayerSide == BattleArmySide.LEFT_SIDE ? 1.0f : -1.0f;
        var base_x = RaidWorldManager.Shared.GetFrontLineX(RaidWorldManager.Shared.PlayerSide, null);
        var calced = base_x + (kFOE_SPAWN_OFFSET + offset_x * 80.0f * dir);
        return calced;
    }
    
    #endregion
}

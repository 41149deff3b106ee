/*
 * Runs a practice battle stage: it loads a background sized to the number of waves, bounds the
 * camera, shows a title banner, steps a curtain fade for transitions, and plays waves of spawn
 * events. AdvanceTime is the per-frame entry point. It advances the banner whenever its labels are
 * active, then either the curtain fade or the wave logic, depending on the run state. A wave goes
 * from WAIT to ACTIVE, where its spawn events fire, then to FINISHED_SPAWN. It returns to WAIT
 * only once something sets FINISHED_WAVE. Each spawned foe becomes a locked-in-place training
 * dummy that the DPS meters track and PracticeController holds as the scarecrow. Init must run
 * before Run, because Init sets the Definition that the background and wave lookups read.
 */
using UnityEngine;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;


public class PracticeStageManager : BattleStageManager {
    /// <summary>
    /// Backing field for CurrentStageInfoState; the banner animation in AdvanceStageInfo is driven
    /// entirely by this value.
    /// </summary>
    private BattleStageManager.StageInfoState	currentStageInfoState;
    /// <summary>
    /// Seconds the banner has stayed fully shown; it is zeroed on entering SHOWED, and at 3 or more
    /// HideStageInfo starts the fade-out.
    /// </summary>
    private float							elapsedShowedStageInfoSec;

    	
    /// <summary>
    /// Backing field for CurrentWave; assigning through the property also resets the per-wave
    /// timers and marks the wave ACTIVE.
    /// </summary>
    private BattleStageDefinition.WaveDefinition	currentWave;
    
    /// <summary>
    /// Every spawned foe is passed to meters.Setup, so this must be assigned before the first spawn
    /// event fires.
    /// </summary>
    public DPSMeters		meters;

    //
    // methods
    //
    // constructor/destructor
    public PracticeStageManager() {
        Construct();
    }
    
    //
    public override BattleStageDefinition Definition {
        get { return definition; }
        protected set {
            definition = value;
        }
    }
    
    protected override void Construct() 
    {
        base.Construct();
    }
    
    protected override void ConstructDelegate() 
    {
        base.ConstructDelegate();
    }
    
    public override void Dispose() 
    {
        // Delegates are released and the transition cleared before Definition is nulled; with
        // Definition null, the RUNNING branch of AdvanceTime stops advancing waves.
        DisposeDelegate();
        ClearTransition();
        
        definition = null;
    }
    
    protected override void DisposeDelegate() 
    {
        base.DisposeDelegate();
    }

    public override RunState CurrentRunState {
        get { return currentRunState; }
        set {
            // Side effects and the change notification run only when the value actually differs,
            // so setting READY while already READY does not reset the stage.
            var preRunState = CurrentRunState;
            
            currentRunState = value;
            
            if (preRunState != CurrentRunState) {
                switch (CurrentRunState) {
                case RunState.READY:
                    // Entering READY rewinds the stage clock and wave cursor, so the first wave
                    // starts from index 0 after the WAIT delay.
                    this.elapsedSec = 0;
                    this.currentWaveState = WaveState.WAIT;
                    this.nextWaveIndex = 0;
                    
                    ShowStageInfo();
                    break;

                case RunState.TRANSITION_SHOWING:
                    break;
                }
                
                // Listeners are notified after the state-specific work, so they already see the
                // reset counters.
                RunOnChangedRunState(this);
            }
        }
    }

    public override void RunOnChangedRunState(BattleStageManager e) 
    {
        base.RunOnChangedRunState(e);
    }
    
    //
    public override void Init(BattleStageDefinition stage_definition) {
        Definition = stage_definition;

        // InitBg reads Definition.waves, so it must come after Definition is assigned.
        InitBg("FOREST");

        PracticeWorldManager.Shared.PlayerSide = BattleArmySide.LEFT_SIDE;
   
		// Keeps the camera centre half a view from each edge; with a view width of 20 and BgLength
		// 5000, the centre x stays within 10 to 4990.
		MovingCamera.Shared.MinCameraPosX = 0 + ScreenHelper.Shared.CameraViewSize.x / 2f;
        MovingCamera.Shared.MaxCameraPosX = ParallaxBgManager.Shared.BgLength - ScreenHelper.Shared.CameraViewSize.x / 2f;

        CurrentRunState = RunState.READY;
    }    
    
    public override void Run() {
        CurrentRunState = RunState.RUNNING;

        // The curtain sprite is hidden when play starts, whatever alpha a previous transition left
        // on it.
        sprTransitionCurtain.renderer.enabled = false;
    }
    
    public override void AdvanceTime(float dt_sec) {
        // The banner advances independently of the run state, so it keeps fading even during
        // transitions.
        if (IsVisibleStageInfo == true) {
            AdvanceStageInfo(dt_sec);
        }
        
        switch (CurrentRunState) {
        case RunState.TRANSITION_SHOWING:
            AdvanceTransition(dt_sec);
            break;

        case RunState.RUNNING:
            // Time and waves advance only while a definition is set.
            if (this.Definition != null) {
                elapsedSec += dt_sec;
                
                AdvanceWave(dt_sec);
            }
            break;

        case RunState.TRANSITION_HIDING:
            AdvanceTransition(dt_sec);
            break;
        }
    }
    
    /// <summary>
    /// Loads the prefab at "BG/BG_&lt;THEME&gt;" with the theme upper-cased, attaches it under the
    /// background layer and resets its transform.
    /// </summary>
    private void InitBg(string theme_name) {
        var path = string.Format("BG/BG_{0}", theme_name.ToUpper());
        
        var objBG = MonoBehaviour.Instantiate(Resources.Load(path)) as GameObject;
        
        objBG.transform.parent = PracticeWorldManager.Shared.tmLayerBg;
        objBG.transform.Reset();

		var controller = objBG.GetComponent<ParallaxBgManager>();
		// The background length grows with the wave count; for example, 3 waves give 3 × 2500 =
		// 7500 units.
		controller.BgLength = this.Definition.waves.Count*2500f;
    }

    protected override void InitTransition() {
        base.InitTransition();
    }
    
    protected override void ClearTransition() {
        base.ClearTransition();
    }
    
    // transition
    public override void HideForTransition() {
        tmTransition.gameObject.SetActive(false);

        CurrentRunState = RunState.TRANSITION_HIDING;
        
        // The curtain fades from transparent to opaque over 1 second with an ease-out curve, and
        // ends in TRANSITION_HIDDEN.
        ipTCurtainAlpha = new InterpolateFloatE();
        ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
        ipTCurtainAlpha.begin = 0.0f;
        ipTCurtainAlpha.end = 1.0f;
        ipTCurtainAlpha.ResetTime(1.0f);
        
        // ShowTransitionCurtain sets alpha 1, but the AdvanceTransition(0) call right after
        // replaces it with the interpolator's start value of 0.
        ShowTransitionCurtain();
        
        AdvanceTransition(0.0f);
    }
    
    public override void ShowForTransition() {
        tmTransition.gameObject.SetActive(true);
        
        CurrentRunState = RunState.TRANSITION_SHOWING;
        
        // The reverse fade runs from opaque to transparent over 1 second with an ease-in curve,
        // and ends in TRANSITION_SHOWED.
        ipTCurtainAlpha = new InterpolateFloatE();
        ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
        ipTCurtainAlpha.begin = 1.0f;
        ipTCurtainAlpha.end = 0.0f;
        ipTCurtainAlpha.ResetTime(1.0f);
        
        ShowTransitionCurtain();
        
        AdvanceTransition(0.0f);
    }
    
    private void ShowTransitionCurtain()
    {
    	tmTransition.gameObject.SetActive(true);
		sprTransitionCurtain.renderer.enabled = true;
		
		var c = sprTransitionCurtain.color;
		c.a = 1;
		sprTransitionCurtain.color = c;
    }

    /// <summary>
    /// Applies the interpolated alpha each frame; once it finishes, only the two in-progress states
    /// move on, and any other state is left as is.
    /// </summary>
    private void AdvanceTransition(float dt_sec) {
        ipTCurtainAlpha.AdvanceTime(dt_sec);
        
        var c = sprTransitionCurtain.color;
        c.a = ipTCurtainAlpha.value;
        sprTransitionCurtain.color = c;
        
        if (ipTCurtainAlpha.IsFinished == true) {
            switch (CurrentRunState) {
            case RunState.TRANSITION_SHOWING:
                CurrentRunState = RunState.TRANSITION_SHOWED;
                break;
                
            case RunState.TRANSITION_HIDING:
                // At the end of hiding the renderer is switched off, so the opaque curtain stops
                // drawing.
                sprTransitionCurtain.renderer.enabled = false;
                CurrentRunState = RunState.TRANSITION_HIDDEN;
                break;
            }
        }
    }
    
    //
    public override StageInfoState CurrentStageInfoState {
        get { return currentStageInfoState; }
        // There is no change check here, so setting SHOWED again also zeroes the hold timer.
        protected set  {
            currentStageInfoState = value;
            
            switch (CurrentStageInfoState) {
            case StageInfoState.SHOWED:
                elapsedShowedStageInfoSec = 0f;
                break;
            }
        }
    }
    
    //
    private void ShowStageInfo(float duration_sec = 1.2f) {
        lblStageInfoSmall.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRACTICE_TITLE_UPPER");
        lblStageInfoLarge.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRACTICE_TITLE");
        
        //
        lblStageInfoSmall.gameObject.SetActive(true);
        lblStageInfoLarge.gameObject.SetActive(true);
        
        //
        var c = lblStageInfoSmall.SysFontText.FontColor;
        // The alpha set here is overwritten by AdvanceStageInfo(0f) below with the interpolator's
        // start value of 0.
        c.a = 1f;
        lblStageInfoSmall.SysFontText.FontColor = c;
        
        c = lblStageInfoLarge.SysFontText.FontColor;
        c.a = 1f;
        lblStageInfoLarge.SysFontText.FontColor = c;
        
        //
        ipStageInfoAlpha = new InterpolateFloatE();
        ipStageInfoAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
        ipStageInfoAlpha.begin = 0f;
        ipStageInfoAlpha.end = 1f;
        ipStageInfoAlpha.ResetTime(duration_sec);
        
        ipStageInfoPos = new InterpolateVector2E();
        ipStageInfoPos.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInOutCubic);
        ipStageInfoPos.end = new Vector2(ScreenHelper.Shared.ScreenRight - 50, 0);
        ipStageInfoPos.begin = ipStageInfoPos.end + new Vector2(-20, 0);
        ipStageInfoPos.ResetTime(duration_sec);
        
        //
        CurrentStageInfoState = StageInfoState.SHOWING;
        AdvanceStageInfo(0f);
    }
    
    /// <summary>
    /// Reuses the interpolators and easing curves that ShowStageInfo created, so ShowStageInfo must
    /// have run first; it fades alpha from 1 to 0 and keeps sliding x 20 units further right.
    /// </summary>
    private void HideStageInfo(float duration_sec = 1.2f) {
        ipStageInfoAlpha.begin = 1f;
        ipStageInfoAlpha.end = 0f;
        ipStageInfoAlpha.ResetTime(duration_sec);
        
        ipStageInfoPos.begin = new Vector2(ScreenHelper.Shared.ScreenRight - 50, 0);
        ipStageInfoPos.end = ipStageInfoPos.begin + new Vector2(20, 0);
        ipStageInfoPos.ResetTime(duration_sec);
        
        //
        CurrentStageInfoState = StageInfoState.HIDING;
        AdvanceStageInfo(0f);
    }

    
    // properties
    private bool IsVisibleStageInfo {
        get {
            return (lblStageInfoSmall.gameObject.activeSelf
                    || lblStageInfoLarge.gameObject.activeSelf);
        }
    }
    
    /// <summary>
    /// Interpolates only while SHOWING or HIDING, then counts hold time in SHOWED. A full cycle
    /// takes about 1.2 s in, 3 s held and 1.2 s out.
    /// </summary>
    private void AdvanceStageInfo(float dt_sec) {
        if (CurrentStageInfoState == StageInfoState.HIDING
                || CurrentStageInfoState == StageInfoState.SHOWING) {
            ipStageInfoAlpha.AdvanceTime(dt_sec);
            ipStageInfoPos.AdvanceTime(dt_sec);
            
            var c = lblStageInfoSmall.SysFontText.FontColor;
            c.a = ipStageInfoAlpha.value;
            lblStageInfoSmall.SysFontText.FontColor = c;
            
            c = lblStageInfoLarge.SysFontText.FontColor;
            c.a = ipStageInfoAlpha.value;
            lblStageInfoLarge.SysFontText.FontColor = c;
            
            // The interpolated y is added to the current y; both endpoints have y 0, so the labels
            // keep their vertical position.
            lblStageInfoSmall.transform.localPosition = new Vector3(ipStageInfoPos.value.x, lblStageInfoSmall.transform.localPosition.y + ipStageInfoPos.value.y, lblStageInfoSmall.transform.localPosition.z);
            
            lblStageInfoLarge.transform.localPosition = new Vector3(ipStageInfoPos.value.x, lblStageInfoLarge.transform.localPosition.y + ipStageInfoPos.value.y, lblStageInfoLarge.transform.localPosition.z);
            
            if (ipStageInfoAlpha.IsFinished == true || ipStageInfoAlpha.IsFinished == true) {
                switch (CurrentStageInfoState) {
                case StageInfoState.SHOWING:
                    // The SHOWED setter zeroes the hold timer, and the switch below then adds this
                    // same frame's dt to it.
                    CurrentStageInfoState = StageInfoState.SHOWED;
                    break;
                    
                case StageInfoState.HIDING:
                    lblStageInfoSmall.gameObject.SetActive(false);
                    lblStageInfoLarge.gameObject.SetActive(false);
                    CurrentStageInfoState = StageInfoState.HIDDEN;
                    break;
                }
            }
        }
        
        switch (CurrentStageInfoState) {
        case StageInfoState.SHOWED:
            elapsedShowedStageInfoSec += dt_sec;
            
            if (elapsedShowedStageInfoSec >= 3f) {
                HideStageInfo();
            }
            break;
        }
    }
    
    public override void RunOnLastWaveFoeDieing() {
    	base.RunOnLastWaveFoeDieing();
    }

 	/// <summary>
 	/// Takes a pooled object for the id, places it on the player-foe side, and then shifts it one
 	/// collider width against its army direction; with xpos 100, width 40 and direction 1, PosX
 	/// becomes 60.
 	/// </summary>
 	private BattleUnit SpawnPlayerFoe(string char_id, float xpos) {
        Debug.LogWarning("Try Spawn: " + char_id);
        var objFoe = ResourceManager.Shared.GrabPoolObject(char_id);
        var foe = objFoe.GetComponent<BattleUnit>();
        BattleWorldManager.Shared.SpawnUnitOnSide(foe, BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party");
        
        foe.PosX = xpos + foe.BodyCollider.size.x * (-foe.ArmySideDirectionValue) ;
        return foe;
    }

    
    public override WaveState CurrentWaveState {
        get { return currentWaveState; }
        set {
            var preWaveState = CurrentWaveState;
            currentWaveState = value;
            
            // Listeners are notified only on a real change.
            if (preWaveState != CurrentWaveState) {
                RunOnChangedWaveState(CurrentWaveState);
            }
        }
    }
    
    public override void RunOnChangedWaveState(BattleStageManager.WaveState e) 
    {
    	base.RunOnChangedWaveState(e);
    }
    
    public override BattleStageDefinition.WaveDefinition  	CurrentWave
    {
    	get { return currentWave; }
    	// Starting a wave zeroes its elapsed time, its wait timer and its event count before the
    	// state becomes ACTIVE.
    	set { currentWave = value;
    		waveElapsedSec = 0f;
    		nextWaveWaitElapsedSec = 0f;
    		waveEventCount = 0;
    		
    		CurrentWaveState = WaveState.ACTIVE;
    	}
    }
    
    public override BattleStageDefinition.WaveDefinition		NextWaveData { get {
        // nextWaveIndex only advances once a wave finishes spawning, so during a wave this returns
        // that same wave. With 1 wave, IsLastWave turns true only after its spawns finish.
        if (nextWaveIndex >= Definition.waves.Count) {
            return null;
        }
        
        return Definition.waves[nextWaveIndex];
    }}

    public override bool 		IsLastWave { get { return NextWaveData == null; } }
    
    private void AdvanceWave(float dt_sec) { 
        switch (CurrentWaveState) {
           case WaveState.WAIT:
             CheckAndInitNextWave(dt_sec);
             break;
             
           case WaveState.ACTIVE:
             AdvanceActiveWave(dt_sec);
             break;
          
          case WaveState.FINISHED_SPAWN:
          	break;
          
          // A finished wave goes back to WAIT, where CheckAndInitNextWave either starts the next
          // wave or finishes the run.
          case WaveState.FINISHED_WAVE:
          CurrentWaveState = WaveState.WAIT;
          break;
        }
    }
    
    private void CheckAndInitNextWave(float dt_sec) {
        // Waits BattleNextWaveDelaySec seconds in total. The CurrentWave setter zeroes this timer
        // when a wave starts, and it does not grow during ACTIVE.
        nextWaveWaitElapsedSec += dt_sec;
        if (nextWaveWaitElapsedSec < BattleSettingData.Shared.BattleNextWaveDelaySec) {
            return;
        }

        var next_wave = NextWaveData;
        if (next_wave == null) {
            if (Config.IsDebug) {
                Debug.LogError("next_wave is NULL");
            }
            
            // With no wave left, both the wave and the run are marked finished.
            CurrentWaveState = WaveState.FINISHED_WAVE;
            CurrentRunState = RunState.FINISHED;
            return;
        }

        CurrentWave = next_wave;
       
        foreach (var e in CurrentWave.spawnEvents) {
            // HandleEnemySpawnEvent runs whenever one of this wave's events fires while being
            // advanced in AdvanceActiveWave.
            e.OnEvent += HandleEnemySpawnEvent;
        }
    }

   
    private void AdvanceActiveWave(float dt_sec) {
        waveElapsedSec += dt_sec;
        
        var spawned_num = 0;
        
        // Every event is advanced each frame, and the finished ones are counted.
        foreach (var e in CurrentWave.spawnEvents) {
            e.AdvanceTime(dt_sec);
            
            if (e.IsFinished) {
            	spawned_num++;
            }
        }
        
        // Spawning ends once every event has finished; a wave with no events ends on its first
        // active frame, since 0 equals 0.
        if (spawned_num == CurrentWave.spawnEvents.Count) {
        	CurrentWaveState = WaveState.FINISHED_SPAWN;
			nextWaveIndex ++;
        }
    }
    
    public override void RunOnSpawnedFoe(BattleUnit e) 
    {
    	base.RunOnSpawnedFoe(e);
    }
    
    private void HandleEnemySpawnEvent(BattleSpawnDefinition e) {
        // Events that fire outside an active wave spawn nothing.
        if (CurrentWaveState != WaveState.ACTIVE) {
            return;
        }
        
        waveEventCount++;
        
        var unit = SpawnPlayerFoe(e.SpawnID,  GetSpawnPositionX(e.OffsetX));
        unit.AttachReward(e.Reward);
        waveUnits.Add(unit);
        
        RunOnSpawnedFoe(unit);
        
        
        #region FOR PARCTICE LEVELUP
        var characterDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(e.SpawnID);
        
        if (characterDef != null)
        {
	        // apply spawn data
	        unit.BaseProps.attackDamage = unit.BaseProps.attackDamage + ((e.Level - 1) * characterDef.growthAttackDamage);
	        
	        // force set as critter
	        unit.BaseProps.maxHp = 999999;
	        unit.BaseProps.defense = 0;
	        unit.BaseProps.resist = 0;
	        unit.BaseProps.resistKnockback = 1;
	        unit.CurrentHp = unit.MaxHP;
	        unit.BaseProps.pureMaxHP = unit.MaxHP;
	        unit.UpdateHpVisual();
	        
        }
        #endregion
        unit.IsMoveLock = true;
        meters.Setup(unit);
        
        // ForceCustom(true) is deferred to the next frame instead of being applied here.
        MuInterval.NextFrameOnceUnique(new VoidDelegate(() =>
        {
        	unit.ActionManager.ForceCustom(true);
        }), false);
        
        
        // The most recent spawn becomes the scarecrow that PracticeStatUI reads and edits.
        PracticeController.Shared.scarecrow = unit;
    }
    
        
    public override float GetSpawnPositionX(float offset_x) {
    	// Returns kFOE_SPAWN_OFFSET for any offset, so each foe starts at the same x before
    	// SpawnPlayerFoe shifts it.
    	return kFOE_SPAWN_OFFSET;
    }

    public delegate void WaveStateDelegate(BattleStageManager.WaveState wstate);
}

/*
 * Runs the stage of a TW match as a state machine on top of the battle stage manager. Setting
 * CurrentRunState to READY resets the timers and wave index and shows the stage-info banner, and
 * RUNNING builds the guardians if neither exists. AdvanceTime, called each frame, ends the match
 * if READY lasts 15 seconds and plays curtain fades in the transition states. While RUNNING it
 * steps the waves: WAIT waits the configured delay before taking the next wave definition, and
 * ACTIVE advances that wave's spawn events. Each spawn event hands out the next enemy already held
 * by TWContext, and the banner runs its own fade cycle alongside.
 */
using UnityEngine;
using System;

public class TWStageManager : BattleStageManager
{
	/// <summary>
	/// Seconds READY may last before the match is abandoned, counted in _elapsedTime, which
	/// entering READY resets to zero.
	/// </summary>
	const float kTimeout = 15f;
	
	float _elapsedTime;
	
    private StageInfoState currentStageInfoState;
    private float elapsedShowedStageInfoSec;
    private BattleStageDefinition.WaveDefinition currentWave = null;

    public TWStageManager() : base() { 
        Construct();
    }

    public override BattleStageDefinition Definition {
        get { return this.definition; }
        protected set { this.definition = value; }
    }

    protected override void Construct() {
        base.Construct();
    }
    protected override void ConstructDelegate() {
        base.ConstructDelegate();
    }

    /// <summary>
    /// Drops the delegate wiring, clears the transition, then releases the stage definition.
    /// </summary>
    public override void Dispose() {
        DisposeDelegate();
        ClearTransition();

        this.definition = null;
    }

    protected override void DisposeDelegate() {
        base.DisposeDelegate();
    }

    public override RunState CurrentRunState {
        get { return this.currentRunState; }
        set {
            RunState prev_run_state = this.CurrentRunState;
            this.currentRunState = value;

            // The side effects run only on a real change, so assigning the current state again
            // does nothing. RunOnChangedRunState fires after the state's own work.
            if (prev_run_state != this.CurrentRunState) {
                switch (this.CurrentRunState) {
                    case RunState.READY:
						_elapsedTime = 0f;
                        this.elapsedSec = 0f;

                        this.currentWaveState = WaveState.WAIT;
                        this.nextWaveIndex = 0;
				
						ShowStageInfo();
                        break;
                    case RunState.RUNNING:
                        // Guardians are built only when both are null, so entering RUNNING again
                        // does not rebuild them.
                        if(TWContext.Shared.ownGuardian == null && TWContext.Shared.enemyGuardian == null)
							TWContext.Shared.BuildGuardian();
                        break;
                    case RunState.TRANSITION_SHOWING:
                        break;
                }
				
				RunOnChangedRunState(this);
            }
        }
    }
	
	public override void RunOnChangedRunState(BattleStageManager e)
	{
		base.RunOnChangedRunState(e);
	}

    public override void Init(BattleStageDefinition stage_definition) {
        this.Definition = stage_definition;

        // InitBg reads Definition.waves, so Definition must be assigned first.
        InitBg("CANYON");

        TWWorldManager.Shared.PlayerSide = BattleArmySide.LEFT_SIDE;

        // Clamps the camera to half a view width inside each end, e.g. a length of 7500 with a
        // 1000-wide view gives 500 to 7000.
        MovingCamera.Shared.MinCameraPosX = 0.0f + ScreenHelper.Shared.CameraViewSize.x / 2.0f;
        MovingCamera.Shared.MaxCameraPosX = ParallaxBgManager.Shared.BgLength - ScreenHelper.Shared.CameraViewSize.x / 2.0f;

        // Entering READY starts the timeout clock and shows the banner.
        this.CurrentRunState = RunState.READY;
    }

    public override void Run() {
        this.CurrentRunState = RunState.RUNNING;
		
		
		sprTransitionCurtain.renderer.enabled = false;
    }

    public override void AdvanceTime(float dt_sec) {
        if (this.IsVisibleStageInfo) {
            AdvanceStageInfo(dt_sec);
        }

        switch (this.CurrentRunState) {
            case RunState.READY:
				_elapsedTime += dt_sec;
				// On timeout the room is left and the pulled and finished flags for both sides are
				// set, then the curtain transition begins.
				if(_elapsedTime >= kTimeout)
				{
					LANDERA.Multi.MultiManager.LeaveRoom();
					LANDERA.Multi.MultiManager.Datas.isMyPulled = true;
					LANDERA.Multi.MultiManager.Datas.isAnotherPulled = true;
					LANDERA.Multi.MultiManager.Datas.isAnotherFinished = true;
					CurrentRunState = RunState.TRANSITION_SHOWING;
				}
				
                break;
            case RunState.TRANSITION_SHOWING:
                AdvanceTransition(dt_sec);
                break;
            case RunState.RUNNING:
                // Waves advance only when a definition is set; otherwise elapsedSec stays
                // unchanged.
                if (this.Definition != null) {
                    this.elapsedSec += dt_sec;
                    AdvanceWave(dt_sec);
                }
                break;
            case RunState.TRANSITION_HIDING:
                AdvanceTransition(dt_sec);
                break;
        }
    }
    
    private void InitBg(string theme_name) {
        // The prefab path comes from the upper-cased theme, e.g. "canyon" gives BG/BG_CANYON, and
        // the prefab is parented under the world's background layer with its transform reset.
        string fname = string.Format("BG/BG_{0}", theme_name.ToUpper());
        GameObject go = GameObject.Instantiate(Resources.Load(fname)) as GameObject;
        go.transform.parent = TWWorldManager.Shared.tmLayerBg;
        go.transform.Reset();

        ParallaxBgManager bg = go.GetComponent<ParallaxBgManager>();

        // The background is 2500 units per wave, e.g. 4 waves give 10000.
        bg.BgLength = this.Definition.waves.Count * 2500.0f;
    }

    protected override void InitTransition() {
        base.InitTransition();
    }
    
    protected override void ClearTransition() {
        base.ClearTransition();
    }

    public override void HideForTransition() {
        this.tmTransition.gameObject.SetActive(false);

        this.CurrentRunState = RunState.TRANSITION_HIDING;

        // Curtain alpha goes from 0 to 1 over one second with ease-out. When it finishes,
        // AdvanceTransition disables the curtain renderer and moves to TRANSITION_HIDDEN.
        ipTCurtainAlpha = new InterpolateFloatE();
        ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
        ipTCurtainAlpha.begin = 0f;
        ipTCurtainAlpha.end = 1f;
        ipTCurtainAlpha.ResetTime(1f);

        ShowTransitionCurtain();
        // Applies the interpolator's current value right away, replacing the alpha of 1 that
        // ShowTransitionCurtain just set.
        AdvanceTransition(0f);
    }

    public override void ShowForTransition() {
		// Marks this side as pulled. In a live match the other side is told by RPC; otherwise the
		// opponent flags are set locally and the stage is put into TRANSITION_SHOWING.
		LANDERA.Multi.MultiManager.Datas.isMyPulled = true;
		if(LANDERA.Multi.MultiManager.MultiState == EMULTI_STATE.PLAYING)
		{
			LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build("TW_Set_Pulled"), true);
		}
		else
		{
			LANDERA.Multi.MultiManager.Datas.isAnotherPulled = true;
			LANDERA.Multi.MultiManager.Datas.isAnotherFinished = true;
			TWFlowManager.Shared.StageManager.CurrentRunState = RunState.TRANSITION_SHOWING;
		}
		
        this.tmTransition.gameObject.SetActive(true);

        // Curtain alpha goes from 1 to 0 over one second. The fade is advanced only while the run
        // state is TRANSITION_SHOWING or TRANSITION_HIDING, and this method sets the state only in
        // the non-playing branch.
        ipTCurtainAlpha = new InterpolateFloatE();
        ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
        ipTCurtainAlpha.begin = 1f;
        ipTCurtainAlpha.end = 0f;
        ipTCurtainAlpha.ResetTime(1f);

        ShowTransitionCurtain();
        AdvanceTransition(0f);
    }


    private void ShowTransitionCurtain() {
        this.tmTransition.gameObject.SetActive(true);
        this.sprTransitionCurtain.renderer.enabled = true;
        Color transition_color = this.sprTransitionCurtain.color;
        transition_color.a = 1f;
        this.sprTransitionCurtain.color = transition_color;
    }

    private void AdvanceTransition(float dt_sec) {
        ipTCurtainAlpha.AdvanceTime(dt_sec);
        Color transition_color = this.sprTransitionCurtain.color;
        transition_color.a = ipTCurtainAlpha.value;
        this.sprTransitionCurtain.color = transition_color;


        // A finished fade changes state only from the two transition states, and any other state
        // leaves it alone.
        if (ipTCurtainAlpha.IsFinished) {
            switch (this.CurrentRunState) {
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

   

    public override StageInfoState CurrentStageInfoState {
        get { return this.currentStageInfoState; }
        // Entering SHOWED restarts the 3-second hold counted in AdvanceStageInfo, and this happens
        // even when the state is unchanged.
        protected set { 
            this.currentStageInfoState = value;
            switch (CurrentStageInfoState) {
                case StageInfoState.SHOWED:
                    this.elapsedShowedStageInfoSec = 0f;
                    break;
            }
        }
    }

    /// <summary>
    /// The three TW game types get their mode name after the entrance text, and any other type gets
    /// the entrance text alone. The large label shows the opponent's nickname from TWData.
    /// </summary>
    private void ShowStageInfo(float duration_sec = 1.2f) {
        switch(TWWorldManager.GameType)
		{
		case EMULTI_GAMETYPE.TW_HONOR:
			this.lblStageInfoSmall.Text = string.Format("{0} {1}",TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_ENTERANCE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_BUTTON_HONOR"));
			break;
		case EMULTI_GAMETYPE.TW_NORMAL:
			this.lblStageInfoSmall.Text = string.Format("{0} {1}",TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_ENTERANCE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_BUTTON_NORMAL"));
			break;
		case EMULTI_GAMETYPE.TW_PRIVATE:
			this.lblStageInfoSmall.Text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_ENTERANCE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_LOBBY_BUTTON_PRACTICE"));
			break;
		default:
        	this.lblStageInfoSmall.Text = string.Format("{0}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_ENTERANCE"));
			break;
		}
        this.lblStageInfoLarge.Text = string.Format("VS {0}", TWData.Get().nickname);

        this.lblStageInfoSmall.gameObject.SetActive(true);
        this.lblStageInfoLarge.gameObject.SetActive(true);

        // Both labels start at alpha 1, and the AdvanceStageInfo(0) call at the end then applies
        // the fade's current value.
        Color label_color = this.lblStageInfoSmall.SysFontText.FontColor;
        label_color.a = 1f;
        this.lblStageInfoSmall.SysFontText.FontColor = label_color;

        label_color = this.lblStageInfoLarge.SysFontText.FontColor;
        label_color.a = 1f;
        this.lblStageInfoLarge.SysFontText.FontColor = label_color;

        ipStageInfoAlpha = new InterpolateFloatE();
        ipStageInfoAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
        ipStageInfoAlpha.begin = 0f;
        ipStageInfoAlpha.end = 1f;
        ipStageInfoAlpha.ResetTime(duration_sec);

        ipStageInfoPos = new InterpolateVector2E();
        ipStageInfoPos.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInOutCubic);
        // Slides in from 20 units left of a point 50 units inside the screen's right edge;
        // HideStageInfo carries it 20 units further right.
        ipStageInfoPos.end = new Vector2(ScreenHelper.Shared.ScreenRight - 50f, 0.0f);
        ipStageInfoPos.begin = ipStageInfoPos.end + new Vector2(-20.0f, 0.0f);
        ipStageInfoPos.ResetTime(duration_sec);

        CurrentStageInfoState = StageInfoState.SHOWING;

        AdvanceStageInfo(0f);
    }

    private void HideStageInfo(float duration_sec = 1.2f) {
        // Reuses the existing interpolators, reversing the alpha from 1 to 0 over the given
        // duration.
        ipStageInfoAlpha.begin = 1f;
        ipStageInfoAlpha.end = 0f;
        ipStageInfoAlpha.ResetTime(duration_sec);

        ipStageInfoPos.begin = new Vector2(ScreenHelper.Shared.ScreenRight - 50f, 0.0f);
        ipStageInfoPos.end = ipStageInfoPos.begin + new Vector2(20.0f, 0.0f);
        ipStageInfoPos.ResetTime(duration_sec);

        CurrentStageInfoState = StageInfoState.HIDING;

        AdvanceStageInfo(0f);
    }

    private bool IsVisibleStageInfo {
        get {
            // The banner is treated as visible while either label is active, and this gates
            // AdvanceStageInfo in AdvanceTime. Once HIDDEN deactivates both labels, the banner
            // stops being advanced.
            return this.lblStageInfoSmall.gameObject.activeSelf || this.lblStageInfoLarge.gameObject.activeSelf;
        }
    }

    private void AdvanceStageInfo(float dt_sec) {
        if(CurrentStageInfoState == StageInfoState.HIDING || CurrentStageInfoState == StageInfoState.SHOWING) {
            ipStageInfoAlpha.AdvanceTime(dt_sec);
            ipStageInfoPos.AdvanceTime(dt_sec);

            Color label_color = this.lblStageInfoSmall.SysFontText.FontColor;
            label_color.a = ipStageInfoAlpha.value;
            this.lblStageInfoSmall.SysFontText.FontColor = label_color;

            label_color = this.lblStageInfoLarge.SysFontText.FontColor;
            label_color.a = ipStageInfoAlpha.value;
            this.lblStageInfoLarge.SysFontText.FontColor = label_color;

            // Y adds the interpolated y to the current y on every call. Both ends have y of 0, so
            // the labels keep their height.
            this.lblStageInfoSmall.transform.localPosition = new Vector3(ipStageInfoPos.value.x, this.lblStageInfoSmall.transform.localPosition.y + ipStageInfoPos.value.y, this.lblStageInfoSmall.transform.localPosition.z);
            this.lblStageInfoLarge.transform.localPosition = new Vector3(ipStageInfoPos.value.x, this.lblStageInfoLarge.transform.localPosition.y + ipStageInfoPos.value.y, this.lblStageInfoLarge.transform.localPosition.z);

            // Completion is judged by the alpha interpolator, which runs for the same duration as
            // the position one.
            if (ipStageInfoAlpha.IsFinished || ipStageInfoAlpha.IsFinished) {
                switch (CurrentStageInfoState) {
                    case StageInfoState.SHOWING:
                        CurrentStageInfoState = StageInfoState.SHOWED;
                        break;
                    case StageInfoState.HIDING:
                        this.lblStageInfoSmall.gameObject.SetActive(false);
                        this.lblStageInfoLarge.gameObject.SetActive(false);
                        CurrentStageInfoState = StageInfoState.HIDDEN;
                        break;
                }
            }
        }

        switch (CurrentStageInfoState) {
            case StageInfoState.SHOWED:
                this.elapsedShowedStageInfoSec += dt_sec;
                // After 3 seconds shown the banner starts hiding, so a READY banner takes 1.2 s
                // in, holds 3 s and takes 1.2 s out.
                if (this.elapsedShowedStageInfoSec >= 3f) {
                    HideStageInfo(1.2f);
                }

                break;
        }
    }

    public override void RunOnLastWaveFoeDieing() {
        base.RunOnLastWaveFoeDieing();
    }

    private BattleUnit SpawnPlayerFoe(string char_id, float xpos) {
        GameObject unit_go = ResourceManager.Shared.GrabPoolObject(char_id);

        BattleUnit unit = unit_go.GetComponent<BattleUnit>();
        BattleWorldManager.Shared.SpawnUnitOnSide(unit, BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party");
        // Offsets the unit by one collider width against its direction value, e.g. direction 1
        // with width 40 puts it at xpos minus 40.
        unit.PosX = xpos + unit.BodyCollider.size.x * -unit.ArmySideDirectionValue;
        return unit;
    }

    public override WaveState CurrentWaveState {
        get { return currentWaveState; }
        set {
            WaveState prev_wstate = this.CurrentWaveState;
            this.currentWaveState = value;
            // As with run states, the change handler fires only on an actual change.
            if (prev_wstate != CurrentWaveState) {
                RunOnChangedWaveState(CurrentWaveState);
            }
        }
    }
    
    public override void RunOnChangedWaveState(WaveState e)
    {
        base.RunOnChangedWaveState(e);
    }

    public override BattleStageDefinition.WaveDefinition CurrentWave {
        get { return this.currentWave; }
        set {
            // Assigning a wave resets its timers and event counter and forces ACTIVE. This fires
            // the change handler unless the state is already ACTIVE.
            this.currentWave = value;
            this.waveElapsedSec = 0f;
            this.nextWaveWaitElapsedSec = 0f;
            this.waveEventCount = 0;
            this.CurrentWaveState = WaveState.ACTIVE;
        }
    }

    public override BattleStageDefinition.WaveDefinition NextWaveData {
        get {
            // Returns null once nextWaveIndex reaches the wave count, which is also what makes
            // IsLastWave true.
            if (this.nextWaveIndex >= this.Definition.waves.Count)
                return null;
            return this.Definition.waves[this.nextWaveIndex];
        }
    }

    public override bool IsLastWave {
        get {
            return this.NextWaveData == null;
        }
    }

    private void AdvanceWave(float dt_sec) {
        switch (this.CurrentWaveState) {
            case WaveState.WAIT:
                CheckAndInitNextWave(dt_sec);
                break;
            case WaveState.ACTIVE:
                AdvanceActiveWave(dt_sec);
                break;
            // FINISHED_SPAWN is left alone here; FINISHED_WAVE returns to WAIT on the next frame
            // so the next wave's delay starts.
            case WaveState.FINISHED_SPAWN:
                break;
            case WaveState.FINISHED_WAVE:
                this.CurrentWaveState = WaveState.WAIT;
                break;
        }
    }

    private void CheckAndInitNextWave(float dt_sec) {
        // The delay counter is zeroed on each CurrentWave assignment, so with a 2-second delay at
        // 60 fps the next wave starts after about 120 frames.
        this.nextWaveWaitElapsedSec += dt_sec;
        if (this.nextWaveWaitElapsedSec < BattleSettingData.Shared.BattleNextWaveDelaySec)
            return;

        BattleStageDefinition.WaveDefinition next_wave = this.NextWaveData;
        // With no waves left the run ends: the wave state becomes FINISHED_WAVE and the run state
        // becomes FINISHED.
        if (next_wave == null) {
            if (Config.IsDebug)
                Debug.LogError("next_wave is NULL");
            this.CurrentWaveState = WaveState.FINISHED_WAVE;
            this.CurrentRunState = RunState.FINISHED;
            return;
        }

        this.CurrentWave = next_wave;
        // Each spawn event of the new wave now calls HandleEnemySpawnEvent when it fires.
        foreach(BattleSpawnDefinition spawn in this.CurrentWave.spawnEvents) {
            spawn.OnEvent += HandleEnemySpawnEvent;
        }
    }

    private void AdvanceActiveWave(float dt_sec) {
        this.waveElapsedSec += dt_sec;
        
        int num_finished = 0;
        foreach (BattleSpawnDefinition spawn in this.CurrentWave.spawnEvents) {
            spawn.AdvanceTime(dt_sec);
            if (spawn.IsFinished)
                num_finished++;
        }

        // A wave counts as spawned when every event reports finished, and only then does
        // nextWaveIndex move on. An empty spawn list therefore finishes on the first active frame.
        if (num_finished == this.CurrentWave.spawnEvents.Count) {
            this.CurrentWaveState = WaveState.FINISHED_SPAWN;
            this.nextWaveIndex++;
        }
    }
    
    public override void RunOnSpawnedFoe (BattleUnit e)
	{
		base.RunOnSpawnedFoe (e);
	}

    private void HandleEnemySpawnEvent(BattleSpawnDefinition e) {
        // Events that fire outside ACTIVE are dropped and take no enemy.
        if (this.CurrentWaveState != WaveState.ACTIVE)
            return;

        // Enemies are taken from TWContext in order by waveEventCount, which CurrentWave resets to
        // 0, so each wave starts again at index 0 of that list.
        BattleUnit unit = TWContext.Shared.GetEnemies()[waveEventCount++];
        this.waveUnits.Add(unit);
        RunOnSpawnedFoe(unit);
        unit.MoveRun();
    }

    public override float GetSpawnPositionX(float offset_x) {
        // The offset term points along the player's side, e.g. offset 2 on the left side gives the
        // front line plus kFOE_SPAWN_OFFSET plus 160, and on the right side minus 160.
        float dir = TWWorldManager.Shared.PlayerSide == BattleArmySide.LEFT_SIDE ? 1f : -1f;
        float front_x = TWWorldManager.Shared.GetFrontLineX(TWWorldManager.Shared.PlayerSide, null);

		return front_x + (kFOE_SPAWN_OFFSET + offset_x * 80f * dir);
    }

    public delegate void WaveStateDelegate (BattleStageManager.WaveState wstate);
}

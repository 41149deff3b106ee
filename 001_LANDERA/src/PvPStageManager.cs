/*
 * Runs a PvP battle stage on top of BattleStageManager. Init loads a background sized to the
 * number of waves, clamps the camera to it and enters READY, which resets the wave counters and
 * starts the opponent banner. AdvanceTime is the per-frame entry point: it animates the banner
 * while its labels are active, fades the curtain in the transition states, and steps the wave
 * state machine while RUNNING. Waves go WAIT, then ACTIVE, then FINISHED_SPAWN, and each spawn
 * event takes the next pre-built enemy from PvPContext. When the wait delay passes and no wave
 * remains, the run state becomes FINISHED.
 */
using System;
using UnityEngine;

public class PvPStageManager : BattleStageManager
{
	/// <summary>
	/// Banner state; its setter restarts the hold timer each time SHOWED is assigned.
	/// </summary>
	private StageInfoState currentStageInfoState;
	/// <summary>
	/// Seconds the banner has stayed fully shown; AdvanceStageInfo starts hiding it at 3.
	/// </summary>
	private float elapsedShowedStageInfoSec;
	/// <summary>
	/// Wave being played; assign it through CurrentWave so the per-wave counters reset.
	/// </summary>
	private BattleStageDefinition.WaveDefinition currentWave;

	/** Constructor */
	public PvPStageManager() : base()
	{
		Construct();
	}


	//----------------------------------------
	public override BattleStageDefinition Definition
	{
		get {
			return definition;
		}
		protected set {
			definition = value;
		}
	}


	#region Delegate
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
		// Delegates and transition objects are released before the definition is dropped; after
		// that, AdvanceTime's RUNNING branch skips all wave work.
		DisposeDelegate();
		ClearTransition();
		definition = null;
	}

	protected override void DisposeDelegate()
	{
		base.DisposeDelegate();
	}
	#endregion

	#region Q RunState
	public override RunState CurrentRunState {
		get {
			return currentRunState;
		}
		set {
			// Side effects and the change callback run only on a real change, so assigning the
			// current state again does nothing.
			RunState oldState = CurrentRunState;
			currentRunState = value;
			if (oldState != CurrentRunState) {
				switch (CurrentRunState) {
				// Entering READY resets the stage clock, the wave state and the wave index, then
				// starts the banner.
				case RunState.READY:
					elapsedSec = 0f;
					currentWaveState = WaveState.WAIT;
					nextWaveIndex = 0;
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
	#endregion

	#region delegate RunState
	public override void RunOnChangedRunState(BattleStageManager e)
	{
		base.RunOnChangedRunState(e);
	}
	#endregion

	#region Public main method
	public override void Init(BattleStageDefinition stage_definition)
	{
		// Set the definition first, because InitBg reads waves.Count from it.
		Definition = stage_definition;

		InitBg("PVP");

		// GetSpawnPositionX reads this side to choose the spawn direction.
		PvPWorldManager.Shared.PlayerSide = BattleArmySide.LEFT_SIDE;

		var screenW = ScreenHelper.Shared.CameraViewSize.x;
		// Example: a view 1000 wide with two waves gives a background of 5000, so the camera
		// centre is limited to 500..4500.
		MovingCamera.Shared.MinCameraPosX = 0f + screenW/2f;
		MovingCamera.Shared.MaxCameraPosX = ParallaxBgManager.Shared.BgLength - screenW/2f;

		CurrentRunState = RunState.READY;
	}

	public override void Run()
	{
		CurrentRunState = RunState.RUNNING;
		// Run hides the curtain at once instead of fading it.
		sprTransitionCurtain.renderer.enabled = false;
	}

	public override void AdvanceTime(float dt_sec)
	{
		// The banner advances whatever the run state is, so it keeps animating before Run and
		// during transitions.
		if (IsVisibleStageInfo) {
			AdvanceStageInfo(dt_sec);
		}
		switch (CurrentRunState) {
		case RunState.TRANSITION_SHOWING:
			AdvanceTransition(dt_sec);
			break;
		case RunState.RUNNING:
			if (Definition != null) {
				elapsedSec += dt_sec;
				AdvanceWave(dt_sec);
			}
			break;
		case RunState.TRANSITION_HIDING:
			AdvanceTransition(dt_sec);
			break;
		}
	}
	#endregion

	private void InitBg(string theme_name)
	{
		// The theme is upper-cased, so "PVP" loads "BG/BG_PVP".
		var prefab_path = string.Format("BG/BG_{0}", theme_name.ToUpper());
		var bg = MonoBehaviour.Instantiate(Resources.Load(prefab_path)) as GameObject;
		bg.transform.parent = PvPWorldManager.Shared.tmLayerBg;
		bg.transform.Reset();

		var pbm = bg.GetComponent<ParallaxBgManager>();
		// Each wave gets 2500 units of background; for example, 3 waves give a length of 7500.
		pbm.BgLength = Definition.waves.Count * 2500f;
	}

	#region Transition
	protected override void InitTransition()
	{
		base.InitTransition();
	}

	protected override void ClearTransition()
	{
		base.ClearTransition();
	}

	public override void HideForTransition()
	{
		tmTransition.gameObject.SetActive(false);

		// Fades the curtain alpha from 0 to 1 over one second with an ease-out curve. When it
		// finishes, AdvanceTransition disables the renderer and sets TRANSITION_HIDDEN.
		CurrentRunState = RunState.TRANSITION_HIDING;
		ipTCurtainAlpha = new InterpolateFloatE();
		ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
		ipTCurtainAlpha.begin = 0f;
		ipTCurtainAlpha.end = 1f;
		ipTCurtainAlpha.ResetTime(1f);
		ShowTransitionCurtain();
		// ShowTransitionCurtain forces alpha to 1; this zero-time step overwrites it with the
		// interpolated start value right away.
		AdvanceTransition(0f);
	}

	public override void ShowForTransition()
	{
		tmTransition.gameObject.SetActive(true);

		// The reverse fade, alpha 1 to 0 with ease-in, which ends in TRANSITION_SHOWED.
		CurrentRunState = RunState.TRANSITION_SHOWING;
		ipTCurtainAlpha = new InterpolateFloatE();
		ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
		ipTCurtainAlpha.begin = 1f;
		ipTCurtainAlpha.end = 0f;
		ipTCurtainAlpha.ResetTime(1f);
		ShowTransitionCurtain();
		AdvanceTransition(0f);
	}

	private void ShowTransitionCurtain()
	{
		tmTransition.gameObject.SetActive(true);
		sprTransitionCurtain.renderer.enabled = true;
		var sprj_color = sprTransitionCurtain.color;
		sprj_color.a = 1f;
		sprTransitionCurtain.color = sprj_color;
	}

	private void AdvanceTransition(float dt_sec)
	{
		// Needs the ipTCurtainAlpha built by HideForTransition or ShowForTransition. AdvanceTime
		// calls this only in the two transition states.
		ipTCurtainAlpha.AdvanceTime(dt_sec);
		var sprj_color = sprTransitionCurtain.color;
		sprj_color.a = ipTCurtainAlpha.value;
		sprTransitionCurtain.color = sprj_color;
		if (ipTCurtainAlpha.IsFinished) {
			switch (CurrentRunState) {
			case RunState.TRANSITION_SHOWING:
				CurrentRunState = RunState.TRANSITION_SHOWED;
				break;
			case RunState.TRANSITION_HIDING:
				sprTransitionCurtain.renderer.enabled = false;
				CurrentRunState = RunState.TRANSITION_HIDDEN;
				break;
			}
		}
	}
	#endregion

	#region Q StageInfo
	public override StageInfoState CurrentStageInfoState {
		get {
			return currentStageInfoState;
		}
		protected set {
			currentStageInfoState = value;
			// Only SHOWED has a side effect; setting it again restarts the three-second hold.
			switch (CurrentStageInfoState) {
			case StageInfoState.SHOWED:
				elapsedShowedStageInfoSec = 0f;
				break;
			}
		}
	}
	#endregion

	private void ShowStageInfo(float duration_sec = 1.2f)
	{
		// Fades both labels in over duration_sec (1.2 s by default) while sliding them 20 units
		// right, to ScreenRight - 50.
		lblStageInfoSmall.Text = string.Format("{0} League", PvPPlayerInfo.Shared.League);
		lblStageInfoLarge.Text = "VS " + PvPData.Get().Name;

		lblStageInfoSmall.gameObject.SetActive(true);
		lblStageInfoLarge.gameObject.SetActive(true);
		var font_color = lblStageInfoSmall.SysFontText.FontColor;
		// This full alpha is overwritten by the AdvanceStageInfo(0f) call at the end of the
		// method.
		font_color.a = 1f;
		lblStageInfoSmall.SysFontText.FontColor = font_color;
		font_color = lblStageInfoLarge.SysFontText.FontColor;
		font_color.a = 1f;
		lblStageInfoLarge.SysFontText.FontColor = font_color;

		ipStageInfoAlpha = new InterpolateFloatE();
		ipStageInfoAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
		ipStageInfoAlpha.begin = 0f;
		ipStageInfoAlpha.end = 1f;
		ipStageInfoAlpha.ResetTime(duration_sec);

		ipStageInfoPos = new InterpolateVector2E();
		ipStageInfoPos.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInOutCubic);
		ipStageInfoPos.end = new Vector2(ScreenHelper.Shared.ScreenRight -50f, 0f);
		// The slide starts 20 units left of its resting x.
		ipStageInfoPos.begin = ipStageInfoPos.end + new Vector2(-20f, 0f);
		ipStageInfoPos.ResetTime(duration_sec);

		CurrentStageInfoState = StageInfoState.SHOWING;
		AdvanceStageInfo(0f);
	}

	private void HideStageInfo(float duration_sec = 1.2f)
	{
		// Reuses the interpolators made by ShowStageInfo, so it must run after a show. It reverses
		// the fade and slides 20 units further right.
		ipStageInfoAlpha.begin = 1f;
		ipStageInfoAlpha.end = 0f;
		ipStageInfoAlpha.ResetTime(duration_sec);

		ipStageInfoPos.begin = new Vector2(ScreenHelper.Shared.ScreenRight -50f, 0f);
		ipStageInfoPos.end = ipStageInfoPos.begin + new Vector2(20f, 0f);
		ipStageInfoPos.ResetTime(duration_sec);

		CurrentStageInfoState = StageInfoState.HIDING;
		AdvanceStageInfo(0f);
	}

	private bool IsVisibleStageInfo {
		get {
			// The labels are deactivated only when a hide finishes, so AdvanceTime stops calling
			// AdvanceStageInfo from then on.
			return lblStageInfoSmall.gameObject.activeSelf || lblStageInfoLarge.gameObject.activeSelf;
		}
	}

	private void AdvanceStageInfo(float dt_sec)
	{
		// Interpolation runs only while moving; in SHOWED and HIDDEN the labels keep their last
		// alpha and position.
		if (CurrentStageInfoState == StageInfoState.HIDING || CurrentStageInfoState == StageInfoState.SHOWING) {
			ipStageInfoAlpha.AdvanceTime(dt_sec);
			ipStageInfoPos.AdvanceTime(dt_sec);
			var font_color = lblStageInfoSmall.SysFontText.FontColor;
			font_color.a = ipStageInfoAlpha.value;
			lblStageInfoSmall.SysFontText.FontColor = font_color;
			font_color = lblStageInfoLarge.SysFontText.FontColor;
			font_color.a = ipStageInfoAlpha.value;
			lblStageInfoLarge.SysFontText.FontColor = font_color;

			// Only x is replaced; the interpolated y is added to the label's current y.
			lblStageInfoSmall.transform.localPosition = new Vector3(ipStageInfoPos.value.x, lblStageInfoSmall.transform.localPosition.y + ipStageInfoPos.value.y, lblStageInfoSmall.transform.localPosition.z);
			lblStageInfoLarge.transform.localPosition = new Vector3(ipStageInfoPos.value.x, lblStageInfoLarge.transform.localPosition.y + ipStageInfoPos.value.y, lblStageInfoLarge.transform.localPosition.z);

			if (ipStageInfoAlpha.IsFinished || ipStageInfoAlpha.IsFinished) {
				switch (CurrentStageInfoState) {
				case StageInfoState.SHOWING:
					CurrentStageInfoState = StageInfoState.SHOWED;
					break;
				case StageInfoState.HIDING:
					// Deactivating the labels makes IsVisibleStageInfo false, which ends banner
					// updates.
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
			// Example: at 60 frames per second, about 180 frames in SHOWED trigger HideStageInfo.
			if (elapsedShowedStageInfoSec >= 3f) {
				HideStageInfo();
			}
			break;
		}
	}

	#region Mission
	public override void RunOnLastWaveFoeDieing()
	{
		base.RunOnLastWaveFoeDieing();
	}
	#endregion

	#region Wave
	private BattleUnit SpawnPlayerFoe(string char_id, float xpos)
	{
		var pvp_data = PvPData.Get();
		BattleUnitDefinition party_def = null;
		// If several entries match, the last one wins.
		foreach (var def in pvp_data.EnemyParty) {
			if (def.characterKey == char_id) {
				party_def = def;
			}
		}

		var unit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN), BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party");
		unit.Setup(party_def, 1f);
		// Shifts the unit one collider width against its army direction; for example, xpos 1000,
		// width 40 and direction 1 give 960.
		unit.PosX = xpos + unit.BodyCollider.size.x * -unit.ArmySideDirectionValue;
		return unit;
	}
	#endregion

	#region Q WaveState
	public override WaveState CurrentWaveState {
		get {
			return currentWaveState;
		}
		set {
			WaveState oldState = CurrentWaveState;
			currentWaveState = value;
			// Same change-only pattern as CurrentRunState: the callback fires only for a new
			// value.
			if (oldState != CurrentWaveState) {
				RunOnChangedWaveState(CurrentWaveState);
			}
		}
	}
	#endregion

	#region delegate WaveState
	public override void RunOnChangedWaveState(WaveState e)
	{
		base.RunOnChangedWaveState(e);
	}
	#endregion

	#region Q Wave
	public override BattleStageDefinition.WaveDefinition CurrentWave {
		get {
			return currentWave;
		}
		set {
			currentWave = value;
			// Any assignment, even of the same wave, clears the timers and the spawn counter and
			// forces ACTIVE.
			waveElapsedSec = 0f;
			nextWaveWaitElapsedSec = 0f;
			waveEventCount = 0;
			CurrentWaveState = WaveState.ACTIVE;
		}
	}
	#endregion

	#region Q NextWave
	public override BattleStageDefinition.WaveDefinition  NextWaveData {
		get {
			// nextWaveIndex advances only in AdvanceActiveWave, once all of a wave's spawn events
			// have finished.
			if (nextWaveIndex >= Definition.waves.Count) {
				return null;
			}
			return Definition.waves[ nextWaveIndex ];
		}
	}

	public override bool IsLastWave {
		get {
			// True once nextWaveIndex has passed the final wave.
			return NextWaveData == null;
		}
	}
	#endregion

	#region Advance/Th_run_wave
	private void AdvanceWave(float dt_sec)
	{
		switch (CurrentWaveState) {
		case WaveState.WAIT:
			CheckAndInitNextWave(dt_sec);
			break;
		case WaveState.ACTIVE:
			AdvanceActiveWave(dt_sec);
			break;
		// FINISHED_SPAWN waits here; this method does not leave it, so the state must be set to
		// FINISHED_WAVE from elsewhere.
		case WaveState.FINISHED_SPAWN:
			break;
		case WaveState.FINISHED_WAVE:
			// Returning to WAIT starts the inter-wave delay. Assigning the previous wave already
			// zeroed nextWaveWaitElapsedSec.
			CurrentWaveState = WaveState.WAIT;
			break;
		}
	}

	private void CheckAndInitNextWave(float dt_sec)
	{
		// Example: with a 2 s delay and dt of 0.5, the next wave starts on the fourth call.
		nextWaveWaitElapsedSec += dt_sec;
		if (nextWaveWaitElapsedSec < BattleSettingData.Shared.BattleNextWaveDelaySec) {
			return;
		}

		var next_wave = NextWaveData;
		if (next_wave == null) {
			if (Config.IsDebug) {
				Debug.LogError("next_wave is NULL");
			}
			// With no waves left, the wave is marked finished and the whole run ends.
			CurrentWaveState = WaveState.FINISHED_WAVE;
			CurrentRunState = RunState.FINISHED;
			return;
		}
		CurrentWave = next_wave;
		// Handlers are attached after CurrentWave is set, so the state is already ACTIVE when the
		// events fire.
		foreach (var spawn_event in CurrentWave.spawnEvents) {
			spawn_event.OnEvent += HandleEnemySpawnEvent;
		}
	}

	private void AdvanceActiveWave(float dt_sec)
	{
		waveElapsedSec += dt_sec;
		var finished_spawn_count = 0;
		foreach (var spawn_event in CurrentWave.spawnEvents) {
			spawn_event.AdvanceTime(dt_sec);
			if (spawn_event.IsFinished) {
				++finished_spawn_count;
			}
		}
		// Example: with 3 spawn events, the wave leaves ACTIVE only in the frame where all 3
		// report finished, and the index moves to the next wave.
		if (finished_spawn_count == CurrentWave.spawnEvents.Count) {
			CurrentWaveState = WaveState.FINISHED_SPAWN;
			nextWaveIndex++;
		}
	}
	#endregion

	#region delegate Spawn
	public override void RunOnSpawnedFoe(BattleUnit e)
	{
		base.RunOnSpawnedFoe(e);
	}
	#endregion

	#region delegate event
	private void HandleEnemySpawnEvent(BattleSpawnDefinition e)
	{
		Debug.Log("ENEMY.SPAWN " + e.SpawnID + " wave.state:" + CurrentWaveState);
		// Events that fire outside ACTIVE spawn nothing and do not advance waveEventCount.
		if (CurrentWaveState != WaveState.ACTIVE) {
			return;
		}
		BattleUnit unit;

		BattleUnit[] enemy = PvPContext.Shared.GetEnemies();
		// waveEventCount restarts at 0 for each wave, so the nth spawn of a wave takes the nth
		// enemy in the array.
		unit = enemy[ waveEventCount ];

		++waveEventCount;
		unit.AttachReward(e.Reward);
		waveUnits.Add(unit);
		RunOnSpawnedFoe(unit);
	}
	#endregion

	public override float GetSpawnPositionX(float offset_x)
	{
		// Left side gives +1, right side gives -1.
		var direction_value = PvPWorldManager.Shared.PlayerSide == BattleArmySide.LEFT_SIDE ? 1f : -1f;
		var front_line_x = PvPWorldManager.Shared.GetFrontLineX(PvPWorldManager.Shared.PlayerSide, null);
		return front_line_x + (kFOE_SPAWN_OFFSET + (offset_x * 80f) * direction_value);
	}

	public delegate void WaveStateDelegate(WaveState wstate);
}

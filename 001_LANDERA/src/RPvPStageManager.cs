/*
 * Runs the PvP battle stage. Init builds a background sized to the wave count, bounds the camera
 * and enters READY, which resets wave tracking and starts the opponent banner; Run then switches
 * to RUNNING. Each AdvanceTime call animates the banner, drives the curtain fade during
 * transitions and, while running, steps a wave state machine. Waves move WAIT → ACTIVE →
 * FINISHED_SPAWN, and nothing in this class moves FINISHED_SPAWN on. Spawned units are taken in
 * order from the list RPvPContext gives rather than created, and the stage finishes once the wave
 * list runs out.
 */
using UnityEngine;
using System;
using System.Linq;
using LANDERA;
using Debug = UnityEngine.Debug;
using Resources = LANDERA.Resources;



public class RPvPStageManager : BattleStageManager
{
	StageInfoState currentStageInfoState;
	float elapsedShowedStageInfoSec;
	BattleStageDefinition.WaveDefinition currentWave;

	public RPvPStageManager()
	{
		Construct();
	}









	public override BattleStageDefinition Definition
	{
		get {return definition;}
		protected set {definition = value;}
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
		DisposeDelegate();

		ClearTransition();

		definition = null;
	}

	protected override void DisposeDelegate()
	{
		base.DisposeDelegate();
	}

	public override RunState CurrentRunState
	{
		get {return currentRunState;}
		set
		{
			// Only a real change runs the state's entry actions and raises RunOnChangedRunState,
			// so assigning the same state again does nothing.
			var old_value = CurrentRunState;
			currentRunState = value;
			if (old_value != CurrentRunState)
			{
				switch (CurrentRunState)
				{
					case RunState.READY:
					elapsedSec = 0f;
					// Assigns the field, not CurrentWaveState, so no wave-state change event fires
					// for this reset.
					currentWaveState = WaveState.WAIT;
					nextWaveIndex = 0;
					ShowStageInfo();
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




	public override void Init(BattleStageDefinition stage_definition)
	{
		// Must come before InitBg, which sizes the background from Definition.waves.Count.
		Definition = stage_definition;

		InitBg("PVP");

		RPvPWorldManager.Shared.PlayerSide = BattleArmySide.LEFT_SIDE;

		
		// Keeps the camera's centre half a view width inside each end of the background; e.g. 3
		// waves give a length of 7500, and a 1000-wide view limits the centre to 500..7000.
		MovingCamera.Shared.MinCameraPosX = 0f + ScreenHelper.Shared.CameraViewSize.x/2f;
		MovingCamera.Shared.MaxCameraPosX = ParallaxBgManager.Shared.BgLength - ScreenHelper.Shared.CameraViewSize.x/2f;
		CurrentRunState = RunState.READY;
	}
	public override void Run()
	{
		CurrentRunState = RunState.RUNNING;

		sprTransitionCurtain.renderer.enabled = false;
	}
	public override void AdvanceTime(float dt_sec)
	{
		// The banner animates in every run state, until both labels are deactivated.
		if (IsVisibleStageInfo) 
			AdvanceStageInfo(dt_sec);

		switch (CurrentRunState)
		{
			case RunState.TRANSITION_SHOWING:
			AdvanceTransition(dt_sec);
			break;
			case RunState.RUNNING:
			// With no definition, RUNNING only idles and elapsed time is not counted.
			if (Definition != null)
			{
				elapsedSec += dt_sec;
				AdvanceWave(dt_sec);
			}
			break;
			case RunState.TRANSITION_HIDING:
			AdvanceTransition(dt_sec);
			break;
		}
	}




	void InitBg(string theme_name)
	{
		// The theme name is upper-cased into the resource path, so "PVP" loads BG/BG_PVP.
		var bg_path = string.Format("BG/BG_{0}", theme_name.ToUpper());
		var obj = (Resources.Load(bg_path)) as GameObject;
		obj = MonoBehaviour.Instantiate(obj) as GameObject;

		obj.transform.parent = RPvPWorldManager.Shared.tmLayerBg;
		obj.transform.Reset();

		var man = obj.GetComponent<ParallaxBgManager>();
		// Each wave adds 2500 units of background length.
		man.BgLength = Definition.waves.Count * 2500f;
	}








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
		// Deactivated here, then reactivated straight away by ShowTransitionCurtain.
		tmTransition.gameObject.SetActive(false);





		CurrentRunState = RunState.TRANSITION_HIDING;

		// Curtain alpha eases from 0 to 1 over one second; when it finishes, AdvanceTransition
		// hides the renderer and moves to TRANSITION_HIDDEN.
		ipTCurtainAlpha = new InterpolateFloatE();
		ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
		ipTCurtainAlpha.begin = 0f;
		ipTCurtainAlpha.end = 1f;
		ipTCurtainAlpha.ResetTime(1f);


		ShowTransitionCurtain();
		// The zero-time step applies the interpolator's starting value right away, replacing the
		// full alpha set by ShowTransitionCurtain.
		AdvanceTransition(0f);
	}

	public override void ShowForTransition()
	{

		// In a live match only this side's flag is set and an RPC is sent; the run state is not
		// changed here. Offline, the opponent's flags are filled in locally and the stage manager
		// reached through RPvPFlowManager is put into TRANSITION_SHOWING directly.
		LANDERA.Multi.MultiManager.Datas.isMyPulled = true;
		if (LANDERA.Multi.MultiManager.MultiState == EMULTI_STATE.PLAYING)
		{
			LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build("PVP_Set_Pulled"), true);
		}
		else
		{
			LANDERA.Multi.MultiManager.Datas.isAnotherPulled = true;
			LANDERA.Multi.MultiManager.Datas.isAnotherFinished = true;
			RPvPFlowManager.Shared.StageManager.CurrentRunState = RunState.TRANSITION_SHOWING;
		}




		tmTransition.gameObject.SetActive(true);



		// Alpha eases from 1 down to 0 over one second; finishing while in TRANSITION_SHOWING
		// leads to TRANSITION_SHOWED.
		ipTCurtainAlpha = new InterpolateFloatE();
		ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
		ipTCurtainAlpha.begin = 1f;
		ipTCurtainAlpha.end = 0f;
		ipTCurtainAlpha.ResetTime(1f);


		ShowTransitionCurtain();
		AdvanceTransition(0f);
	}

	void ShowTransitionCurtain()
	{
		tmTransition.gameObject.SetActive(true);
		sprTransitionCurtain.renderer.enabled = true;

		var c = sprTransitionCurtain.color;
		c.a = 1f;
		sprTransitionCurtain.color = c;
	}

	void AdvanceTransition(float dt_sec)
	{
		ipTCurtainAlpha.AdvanceTime(dt_sec);

		var c = sprTransitionCurtain.color;
		c.a = ipTCurtainAlpha.value;
		sprTransitionCurtain.color = c;


		// Completion only acts in the two animating states; in any other state the curtain keeps
		// its last alpha.
		if (ipTCurtainAlpha.IsFinished)
		{
			switch (CurrentRunState)
			{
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




	public override StageInfoState CurrentStageInfoState
	{
		get { return currentStageInfoState; }
		protected set
		{
			// There is no equality check, so setting SHOWED again restarts the 3-second hold.
			currentStageInfoState = value;

			switch (CurrentStageInfoState)
			{
				case StageInfoState.SHOWED:
				elapsedShowedStageInfoSec = 0f;
				break;
			}
		}
	}

	/// <summary>
	/// The banner fades in and slides 20 units right, ending 50 units left of the screen's right
	/// edge, over duration_sec; both endpoints have a y of 0, so it moves only horizontally.
	/// </summary>
	void ShowStageInfo(float duration_sec=1.2f)
	{

		lblStageInfoSmall.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_REAL_SCENE_TITLE");
		lblStageInfoLarge.Text = "VS " + RPvPData.Get().nickname;

		lblStageInfoSmall.gameObject.SetActive(true);
		lblStageInfoLarge.gameObject.SetActive(true);

		// Alpha is forced to 1 here and then replaced by the interpolator's start value in the
		// AdvanceStageInfo(0f) call below.
		var c = lblStageInfoSmall.SysFontText.FontColor;
		c.a = 1f;
		lblStageInfoSmall.SysFontText.FontColor = c;

		c = lblStageInfoLarge.SysFontText.FontColor;
		c.a = 1f;
		lblStageInfoLarge.SysFontText.FontColor = c;



		ipStageInfoAlpha = new InterpolateFloatE();
		ipStageInfoAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
		ipStageInfoAlpha.begin = 0f;
		ipStageInfoAlpha.end = 1f;
		ipStageInfoAlpha.ResetTime(duration_sec);


		ipStageInfoPos = new InterpolateVector2E();
		ipStageInfoPos.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInOutCubic);
		ipStageInfoPos.end = new Vector2(ScreenHelper.Shared.ScreenRight-50f, 0f);
		ipStageInfoPos.begin = ipStageInfoPos.end + new Vector2(-20f, 0f);
		ipStageInfoPos.ResetTime(duration_sec);





		CurrentStageInfoState = StageInfoState.SHOWING;
		AdvanceStageInfo(0f);
	}
	void HideStageInfo(float duration_sec=1.2f)
	{

		// Reuses the interpolators built by ShowStageInfo, so ShowStageInfo must have run first;
		// the banner fades out while sliding another 20 units right.
		ipStageInfoAlpha.begin = 1f;
		ipStageInfoAlpha.end = 0f;
		ipStageInfoAlpha.ResetTime(duration_sec);

		ipStageInfoPos.begin = new Vector2(ScreenHelper.Shared.ScreenRight-50f, 0f);
		ipStageInfoPos.end = ipStageInfoPos.begin + new Vector2(20f, 0f);
		ipStageInfoPos.ResetTime(duration_sec);



		CurrentStageInfoState = StageInfoState.HIDING;
		AdvanceStageInfo(0f);
	}
	bool IsVisibleStageInfo
	{
		get 
		{
			return lblStageInfoSmall.gameObject.activeSelf || lblStageInfoLarge.gameObject.activeSelf;
		}
	}
	void AdvanceStageInfo(float dt_sec)
	{
		if (CurrentStageInfoState == StageInfoState.HIDING ||
			CurrentStageInfoState == StageInfoState.SHOWING)
		{
			ipStageInfoAlpha.AdvanceTime(dt_sec);
			ipStageInfoPos.AdvanceTime(dt_sec);


			var c = lblStageInfoSmall.SysFontText.FontColor;
			c.a = ipStageInfoAlpha.value;
			lblStageInfoSmall.SysFontText.FontColor = c;

			c = lblStageInfoLarge.SysFontText.FontColor;
			c.a = ipStageInfoAlpha.value;
			lblStageInfoLarge.SysFontText.FontColor = c;

			// x comes from the interpolator; y adds the interpolated y to the current y, which
			// leaves y unchanged with the zero-y endpoints used here.
			lblStageInfoSmall.transform.localPosition = new Vector3(
        ipStageInfoPos.value.x, 
        lblStageInfoSmall.transform.localPosition.y + ipStageInfoPos.value.y, 
        lblStageInfoSmall.transform.localPosition.z);
			lblStageInfoLarge.transform.localPosition = new Vector3(
        ipStageInfoPos.value.x, 
        lblStageInfoLarge.transform.localPosition.y + ipStageInfoPos.value.y, 
        lblStageInfoLarge.transform.localPosition.z);


			if (ipStageInfoAlpha.IsFinished ||
				ipStageInfoAlpha.IsFinished)
			{
				switch (CurrentStageInfoState)
				{
					case StageInfoState.SHOWING:
					CurrentStageInfoState = StageInfoState.SHOWED;
					break;
					case StageInfoState.HIDING:
					// Deactivating the labels makes IsVisibleStageInfo false, so AdvanceTime stops
					// calling this method.
					lblStageInfoSmall.gameObject.SetActive(false);
					lblStageInfoLarge.gameObject.SetActive(false);
					CurrentStageInfoState = StageInfoState.HIDDEN;
					break;
				}
			}
		}



		// Runs after the animation block, so the step that reaches SHOWED also counts toward the
		// hold; after 3 seconds shown, the banner starts hiding.
		switch (CurrentStageInfoState)
		{
			case StageInfoState.SHOWED:
			elapsedShowedStageInfoSec += dt_sec;
			if (elapsedShowedStageInfoSec >= 3f) 
				HideStageInfo();
			break;
		}
	}








	public override void RunOnLastWaveFoeDieing()
	{
		base.RunOnLastWaveFoeDieing();
	}

	BattleUnit SpawnPlayerFoe(string char_id, float xpos)
	{
		var pool_obj = ResourceManager.Shared.GrabPoolObject(char_id);

		var u = pool_obj.GetComponent<BattleUnit>();
		BattleWorldManager.Shared.SpawnUnitOnSide(u, BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party");

		// Shifts the unit by its collider width against ArmySideDirectionValue; e.g. width 40 with
		// a value of 1 places it at xpos − 40.
		u.PosX = xpos + u.BodyCollider.size.x * -u.ArmySideDirectionValue;
		return u;
	}



	public delegate void WaveStateDelegate(WaveState wstate);






	public override WaveState CurrentWaveState
	{
		get {return currentWaveState;}
		set
		{
			var old_value = CurrentWaveState;
			currentWaveState = value;
			if (old_value != CurrentWaveState)
			{
				RunOnChangedWaveState(CurrentWaveState);
			}
		}
	}

	public override void RunOnChangedWaveState(WaveState e)
	{
		base.RunOnChangedWaveState(e);
	}




	public override BattleStageDefinition.WaveDefinition CurrentWave
	{
		get {return currentWave;}
		set
		{
			currentWave = value;

			// Every wave start clears the per-wave timers and the spawn counter, which also
			// restarts enemy indexing at 0 in HandleEnemySpawnEvent.
			waveElapsedSec = 0f;
			nextWaveWaitElapsedSec = 0f;
			waveEventCount = 0;


			CurrentWaveState = WaveState.ACTIVE;
		}
	}
	public override BattleStageDefinition.WaveDefinition NextWaveData
	{
		get 
		{
			// Null once nextWaveIndex has passed every wave, which IsLastWave reports;
			// nextWaveIndex advances only when a wave's spawning finishes.
			if (nextWaveIndex >= Definition.waves.Count)
				return null;
			return Definition.waves[nextWaveIndex];
		}
	}
	public override bool IsLastWave
	{
		get {return NextWaveData == null;}
	}

	void AdvanceWave(float dt_sec)
	{
		switch (CurrentWaveState)
		{
			case WaveState.WAIT:
			CheckAndInitNextWave(dt_sec);
			break;
			case WaveState.ACTIVE:
			AdvanceActiveWave(dt_sec);
			break;
			case WaveState.FINISHED_SPAWN:
			break;
			// FINISHED_SPAWN stays put until another caller sets FINISHED_WAVE; that state is then
			// turned into WAIT on the next step, starting the delay before the next wave.
			case WaveState.FINISHED_WAVE:

			CurrentWaveState = WaveState.WAIT;
			break;
		}
	}
	void CheckAndInitNextWave(float dt_sec)
	{





		// The wait counter is reset when a wave starts and grows only in WAIT, so the delay counts
		// time spent waiting, not the wave's length.
		nextWaveWaitElapsedSec += dt_sec;
		if (nextWaveWaitElapsedSec < BattleSettingData.Shared.BattleNextWaveDelaySec)
			return;

		var c = NextWaveData;

		// With no wave left, both the wave and run states finish, and AdvanceTime no longer steps
		// waves.
		if (c == null)
		{
			if (Config.IsDebug) Debug.LogError("next_wave is NULL");

			CurrentWaveState = WaveState.FINISHED_WAVE;
			CurrentRunState = RunState.FINISHED;
			return;
		}

		CurrentWave = c;





		// Subscribed when the wave starts, so the spawn events' OnEvent callbacks reach
		// HandleEnemySpawnEvent only from this point.
		foreach (var elem in CurrentWave.spawnEvents)
		{
			elem.OnEvent += HandleEnemySpawnEvent;
		}
	}

	void AdvanceActiveWave(float dt_sec)
	{
		waveElapsedSec += dt_sec;



		var finished_count = 0;
		foreach (var elem in CurrentWave.spawnEvents)
		{
			elem.AdvanceTime(dt_sec);
			if (elem.IsFinished)
				finished_count++;
		}

		// A wave with no spawn events matches 0 == 0 and finishes spawning on its first active
		// step.
		if (finished_count == CurrentWave.spawnEvents.Count)
		{
			CurrentWaveState = WaveState.FINISHED_SPAWN;
			nextWaveIndex++;
		}
	}






	public override void RunOnSpawnedFoe(BattleUnit e)
	{
		base.RunOnSpawnedFoe(e);
	}
	void HandleEnemySpawnEvent(BattleSpawnDefinition e)
	{




		// Events fired outside ACTIVE, e.g. after FINISHED_SPAWN, spawn nothing and do not use up
		// an enemy.
		if (CurrentWaveState != WaveState.ACTIVE)
			return;

		// Enemies are taken in order from the context's list rather than created; a wave with N
		// events uses entries 0..N−1, so the list must hold at least that many.
		var u = RPvPContext.Shared.GetEnemies()[waveEventCount++];
		waveUnits.Add(u);

		RunOnSpawnedFoe(u);

		u.MoveRun();
	}

	public override float GetSpawnPositionX(float offset_x)
	{
		var foe_forward_direction = RPvPWorldManager.Shared.PlayerSide == BattleArmySide.LEFT_SIDE ? 1f : -1f;
		var front_x = RPvPWorldManager.Shared.GetFrontLineX(RPvPWorldManager.Shared.PlayerSide, null);
		// Only the offset term is scaled by 80 and the direction; e.g. offset_x 2 with the player
		// on the left gives front_x + kFOE_SPAWN_OFFSET + 160.
		return front_x + (kFOE_SPAWN_OFFSET + offset_x*80f*foe_forward_direction);
	}
}

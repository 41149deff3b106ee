
/// <summary>
/// Runs the flow of one raid battle through a lazily created shared instance that owns a
/// RaidStageManager. Init subscribes to the stage manager's run and wave events and to the world's
/// all-players-dead event, and it must come before Run, which uses the world. Run places heroes and
/// friends off-screen to the left and makes them run in. AdvanceTime checks the transition, then
/// steps the stage manager. The stage is shown once the party reaches the first wave position and
/// the stage reports READY, and a single result scene opens when the stage finishes or every player
/// dies.
/// </summary>
public class RaidFlowManager : BattleFlowManager
{
	public RaidFlowManager()
	{
		UnityEngine.Debug.LogWarning("NEW FLOW.MANAGER");
		
		// This assignment goes through the StageManager setter, so any stage manager already held
		// is disposed before it is replaced.
		StageManager = new RaidStageManager();
	}

	private static RaidFlowManager _shared = null;
	public static RaidFlowManager Shared
	{
		get
		{
			// The instance is created on first access, and after Purge the next access builds a
			// fresh one.
			if (_shared == null)
			{
				_shared = new RaidFlowManager();
			}
			
			return _shared;
		}
	}
	
	public static bool isExistShared()
	{
		return _shared == null ? false : true;
	}
	
	public static void Purge()
	{
		if (_shared != null)
		{
			// Dispose removes the event subscriptions before the static reference is dropped.
			_shared.Dispose();
			_shared = null;
		}
	}
	

	// @NOTE:
	// 외부에선 내부에 stage 매니저를 직접 가리키지 말고 이 프로퍼티를 통해서 셋/겟 해야한다.
	public RaidStageManager StageManager
	{
		get
		{
			// Returns null if the held stage manager is not a RaidStageManager.
			return stageManager as RaidStageManager;
		}
		
		set
		{
			// Assigning null disposes the current manager and leaves none.
			if (stageManager != null)
			{
				stageManager.Dispose();
			}
			
			stageManager = value;
		}
	}
	
	protected override void Dispose()
	{
		Clear();

		stageManager = null;
		
		DisposeDelegate();
	}
	
	protected override void DisposeDelegate()
	{
		base.DisposeDelegate();
	}
	
	public override void Init()
	{
		// Clear removes the handlers added by any earlier Init, so calling Init again does not
		// subscribe them twice.
		Clear();

		LoadConfig();
		
		world = RaidWorldManager.Shared;
		
		
		StageManager.OnChangedRunState += HandleChangedStageRunState;
		StageManager.OnChangedWaveState += HandleChangedWaveState;

		// OnAllPlayerDead is unsubscribed in Clear, so each Init keeps a single handler on the world.
		world.OnAllPlayerDead += HandleAllPlayerDead;
	}
	

	
	
	protected override void Clear()
	{
		// Any exception thrown while unsubscribing, for example with a null StageManager, is
		// swallowed, and world is still set to null afterwards.
		try
		{
			if (world != null)
			{
				world.OnAllPlayerDead -= HandleAllPlayerDead;
			}
			StageManager.OnChangedRunState -= HandleChangedStageRunState;
			StageManager.OnChangedWaveState -= HandleChangedWaveState;
		}
		catch
		{
		}
		
		world = null;
	}

	void HandleAllPlayerDead()
	{
		// Marks the game as over for bots, then applies the configured end-of-battle time scale
		// for scalingDurationSec under the "battle.end" key.
		BotActionBlockManager.Shared.isGameOver = true;
		
		RaidController.Shared.TimeManager.AddMutiplier(TimeMultiplerLevel.HIGH, "battle.end", Config.dataOnLastEnemyDown.timeScale, Config.dataOnLastEnemyDown.scalingDurationSec);

		// Schedules ShowResultScene after BattleResultDelaySec; the run_count argument is not
		// used.
		MuInterval.SetUnique
		(
			(int run_count) =>
			{
				ShowResultScene();
			},
			BattleSettingData.Shared.BattleResultDelaySec,
			1,
			false
		);

	}

	public override void AdvanceTime(float dt_sec)
	{
		// The transition check runs first, so the party lock and the switch to BUILD_NEW happen
		// before the stage manager steps in the same frame.
		AdvanceTransition(dt_sec);
		
		StageManager.AdvanceTime(dt_sec);
	}

	private RaidWorldManager world;

	protected override void LoadConfig()
    {
        base.LoadConfig();
	}

	public override void Run()
	{
		RunNewStage();
	}
	
	private void RunNewStage()
	{			
		RaidController.Shared.CurrentState = BattleController.State.READY_STAGE;
		
		RunOnBeganTransition();
		
		world.tmLayerBattleUnit.SetLocalZ(100f);
		
		// WAIT_HEROES is set before InitNewStage, so a READY reported during Init makes
		// CheckAndTryShowNewStage return early until the heroes arrive.
		CurrentTransitionState = TransitionState.WAIT_HEROES;
		
		InitNewStage();
		

		// Start x is half a view width plus 320 left of the camera's minimum x; with MinCameraPosX
		// 0 and a view width of 1280 it is 0 - 640 - 320 = -960.
		float heroX = MovingCamera.Shared.MinCameraPosX - ScreenHelper.Shared.CameraViewSize.x / 2.0f - 320f;	// 안나옴
		BattleUnit[] heroes = RaidContext.Shared.GetHeroes();
		foreach(BattleUnit hero in heroes)
		{	
			// The unit's current PosX is used as an offset and subtracted, so a hero at 100 with
			// heroX -960 starts at -1060.
			hero.PosX = heroX - hero.PosX;
			
			if (RaidSceneController.uniqueNum == 1)	//Friend's hero
			{	
				hero.PosX -= 40f;
			}

			hero.PosY = -152f;

			hero.MoveRun();
		}

		BattleContext.Shared.HandleSisterAppear();

		BattleUnit[] frineds = RaidContext.Shared.GetFriends();
		foreach(BattleUnit friend in frineds)
		{	
			friend.PosX = heroX - friend.PosX;

			if (RaidSceneController.uniqueNum == 0)	//Hero's friend
			{	
				friend.PosX -= 40f;
			}			

			friend.PosY = -152f;

			// Friends are drawn tinted grey to set them apart from the heroes.
			friend.BodyBaseColorBright = KyUtil.FromRGBA255(0f, 0f, 0f, 150f);
			friend.BodyBaseColor = KyUtil.FromRGBA255(150f, 150f, 150f, 255f);

			friend.MoveRun();
		}
		RaidContext.Shared.HandleFriendSisterAppear();

		MovingCamera.Shared.TargetUnit = RaidWorldManager.Shared.GetFrontLineUnit(RaidWorldManager.Shared.PlayerSide);
		
		// AdvanceTime(0) updates TargetPosition, and the camera then snaps to it instead of
		// panning from its old position.
		MovingCamera.Shared.AdvanceTime(0f);
		MovingCamera.Shared.Position = MovingCamera.Shared.TargetPosition;
	}
	

	
	private TransitionState CurrentTransitionState
	{
		get
		{
			return currentTransitionState;
		}
		
		set
		{
			currentTransitionState = value;
			
			// Every state change is logged.
			UnityEngine.Debug.Log("BATTLE.FLOW:" + CurrentTransitionState);
		}
	}
	
	private void AdvanceTransition(float dt_sec)
	{
		// Only WAIT_HEROES does work per frame; every other state is driven by stage manager
		// events.
		switch(CurrentTransitionState)
		{	
			case TransitionState.WAIT_HEROES:
			{
				float transitionStandX = BattleSettingData.Shared.BattleFirstWavePosition;
				float hero_x = world.GetFrontLineX(world.PlayerSide);
				
				// Once the front line reaches the first wave position, BeginTransition moves the
				// state off WAIT_HEROES, so this fires once per stage.
				if (hero_x >= transitionStandX)
				{
					BeginTransition();
					LockMoveParty();
				}
				
			}
			break;
		}
	}
	
	private void BeginTransition()
	{
		// This method is private and only called while WAIT_HEROES, so the default branch is not
		// reached from this class.
		switch(CurrentTransitionState)
		{
			case TransitionState.WAIT_HEROES:
			{
				CurrentTransitionState = TransitionState.BUILD_NEW;
				CheckAndTryShowNewStage();
			}
			break;
			
			default:
			{	
				CurrentTransitionState = TransitionState.HIDE_OLD;
				
				StageManager.HideForTransition();
			}
			break;
		}
	}
	
	/// <summary>
	/// This is reached both when the heroes arrive and when the stage becomes READY, and only the
	/// later of the two passes both checks and shows the stage.
	/// </summary>
	private void CheckAndTryShowNewStage()
	{
		if (CurrentTransitionState == TransitionState.WAIT_HEROES)
		{
			return;
		}
		
		if (StageManager.CurrentRunState != BattleStageManager.RunState.READY)
		{
			return;
		}
		
		CurrentTransitionState = TransitionState.SHOW_NEW;

		StageManager.ShowForTransition();
	}
	
	private void InitNewStage()
	{
		BattleStageDefinition def = BattleStageDefinition.GetActiveBattleStage();
		
		StageManager.Init(def);
	}

	/// <summary>
	/// Builds one wave with a spawn for each party member at that member's level, with zero offset
	/// and delay; an empty party gives a wave with no spawns.
	/// </summary>
	private BattleStageDefinition BuildPvPStageDefinition()
	{
		BattleStageDefinition stageDef = new BattleStageDefinition();

		BattleStageDefinition.WaveDefinition wave = new BattleStageDefinition.WaveDefinition();		
		for (int i = 0; i < PlayerInfo.Shared.party.Count; i ++)
		{
			BattleSpawnDefinition spawn_event = new BattleSpawnDefinition();
			spawn_event.SpawnID = PlayerInfo.Shared.party[i].characterKey;
			spawn_event.Level = PlayerInfo.Shared.party[i].PlayerUnitExData.level;
			spawn_event.OffsetX = 0f;
			spawn_event.SpawnDelaySec = 0f;
			
			wave.spawnEvents.Add(spawn_event);
		}		
		stageDef.waves.Add(wave);


		BattleStageDefinition.ChapterData chapter = new BattleStageDefinition.ChapterData();
        chapter.Name = "VOLCANO";
		stageDef.Chapter = chapter;
		stageDef.Priority = 4;
		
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
	
	private void HandleChangedStageRunState(BattleStageManager stage_manager)
	{
		UnityEngine.Debug.Log("STAGE.MANAGER:" + stage_manager.CurrentRunState);
				
		switch(stage_manager.CurrentRunState)
		{
			case BattleStageManager.RunState.READY:
			{	
				// Enemies are cached and pooled before the stage can be shown.
				ResourceManager.Shared.CacheStageEnemies();
				ResourceManager.Shared.PoolingStage();

				CheckAndTryShowNewStage();
			}
			break;
			
			case BattleStageManager.RunState.TRANSITION_SHOWING:
			{
				
			}
			break;
			
			
			case BattleStageManager.RunState.TRANSITION_SHOWED:
			{
				// The party stays locked from arrival until the stage has finished showing, then
				// it is unlocked before the stage runs.
				UnlockMoveParty();
				
				world.tmLayerBattleUnit.SetLocalZ(100f);

				BattleController.Shared.CurrentState = BattleController.State.RUNNING;
	
				RunOnFinishedTransition();
				
				StageManager.Run();
			}
			break;
			
			case BattleStageManager.RunState.RUNNING:
			{
				
			}
			break;
			
			case BattleStageManager.RunState.FINISHED:
			{
				// This path and HandleAllPlayerDead can both call ShowResultScene, and its guard
				// opens only one scene.
				ShowResultScene();
			}
			break;			
			

			case BattleStageManager.RunState.TRANSITION_HIDING:
			{	
				
			}			
			break;
			
			case BattleStageManager.RunState.TRANSITION_HIDDEN:
			{
				
			}			
			break;
		}
		
	}

	private void LockMoveParty()
	{
		BattleUnit[] heroes = RaidContext.Shared.GetHeroes();
		foreach(BattleUnit hero in heroes)
		{
			hero.IsMoveLock = true;
		}
		
		BattleUnit[] friends = RaidContext.Shared.GetFriends();
		foreach(BattleUnit friend in friends)
		{
			friend.IsMoveLock = true;
		}
	}
	
	private void UnlockMoveParty()
	{
		BattleUnit[] heroes = RaidContext.Shared.GetHeroes();
		foreach(BattleUnit hero in heroes)
		{
			hero.IsMoveLock = false;
		}
		
		BattleUnit[] friends = RaidContext.Shared.GetFriends();
		foreach(BattleUnit friend in friends)
		{
			friend.IsMoveLock = false;
		}
	}

	
	private void HandleChangedWaveState(BattleStageManager.WaveState wstate)
	{	
		switch(wstate)
		{
			case BattleStageManager.WaveState.WAIT:
			{
				
			}
			break;
			
			case BattleStageManager.WaveState.ACTIVE:
			{
				
			}
			break;
			
			case BattleStageManager.WaveState.FINISHED_SPAWN:
			{
				
			}
			break;
			
			case BattleStageManager.WaveState.FINISHED_WAVE:
			{
				
			}
			break;
		}
	}

	private void ShowResultScene()
	{
		// The guard is reset when the scene finishes, so a later call can open a new scene.
		if (resultReadyScene != null)
		{
			return;
		}
		
		resultReadyScene = new BattleResultReadyScene();
		resultReadyScene.OnFinished += resultReadyScene_OnFinished;
		
		resultReadyScene.Run();
	}
	
	void resultReadyScene_OnFinished ()
	{
		resultReadyScene.Dispose();
		resultReadyScene = null;
	}
}

/*
 * Runs one battle stage. It builds the background and camera limits, fades a black transition
 * curtain in and out, shows the stage title, and then, while in RUNNING, steps wave spawns and
 * world-rule timers every frame. AdvanceTime is the per-frame entry point and branches on
 * CurrentRunState. While running, AdvanceWave moves each wave through WAIT, ACTIVE, FINISHED_SPAWN
 * and FINISHED_WAVE, and unit-death callbacks from BattleWorldManager end each wave. Boss and
 * goblin waves detour through BOSS_WAITING or HIDDEN_WATING, which freeze units and play a VFX;
 * its finish handler subscribes the spawn events and returns to RUNNING. Init must run before Run
 * or AdvanceTime, because most paths read definition.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BattleStageManager
{
	/// <summary>
	/// Raised by RunOnChangedRunState after the CurrentRunState setter stores a different value.
	/// Places that write currentRunState directly (AfterBossVFX, HandleHiddenVFXFinished) switch
	/// state without raising it.
	/// </summary>
	public event BattleStageManagerDelegate OnChangedRunState;
	
	
	/// <summary>
	/// Raised from HandleUnitDieing each time the last tracked unit of a fully spawned wave dies.
	/// This happens on every such wave, not only the final one.
	/// </summary>
	public event VoidDelegate OnLastWaveFoeDieing;
	
	/// <summary>
	/// Raised by the CurrentWaveState setter, with the new state, only when the value actually
	/// changes.
	/// </summary>
	public event WaveStateDelegate OnChangedWaveState;
	
	/// <summary>
	/// Raised by RunOnSpawnedFoe for each spawned foe. After a boss wait, AfterBossVFX also adds
	/// SetBoss here, so later spawns are handed to the boss UI as well.
	/// </summary>
	public event BattleUnitDelegate OnSpawnedFoe;
	
	/// <summary>
	/// Stage-level state. Only TRANSITION_SHOWING and TRANSITION_HIDING drive the curtain fade, and
	/// only RUNNING advances waves and world rules. FINISHED is set once no wave data is left.
	/// </summary>
	public enum RunState
	{
		UNKNOWN = 0,
		READY,
		TRANSITION_SHOWING,
		TRANSITION_SHOWED,
		RUNNING,
		FINISHED,
		TRANSITION_HIDING,
		TRANSITION_HIDDEN,
		HIDDEN_WATING,
		BOSS_WAITING,
		CUT_SCENE,
		TUTORIAL,
	}

	/// <summary>
	/// Life of the stage title labels: SHOWING fades them in, SHOWED holds for
	/// kTRANSITION_INFO_SHOW_DURATION_SEC, HIDING fades them out, and HIDDEN deactivates them.
	/// </summary>
	public enum StageInfoState
	{
		UNKNOWN = 0,
		SHOWING,
		SHOWED,
		HIDING,
		HIDDEN,
	}

	/// <summary>
	/// Per-wave state. WAIT counts down the next-wave delay and ACTIVE ticks the spawn events.
	/// FINISHED_SPAWN means every event has finished and nextWaveIndex has moved on, while the
	/// wave's units may still be alive. FINISHED_WAVE turns back into WAIT on the next AdvanceWave.
	/// </summary>
	public enum WaveState
	{
		UNKNOWN = 0,
		WAIT,
		ACTIVE,
		FINISHED_SPAWN,
		FINISHED_WAVE,
	}

	public delegate void WaveStateDelegate(WaveState wstate);
	
	/// <summary>
	/// Gap between ScreenHelper.ScreenRight and the x position where the stage title labels come to
	/// rest.
	/// </summary>
	public const float kOFFSET_TEXT_FROM_RIGHT = 50.0f;
	
	/// <summary>
	/// Seconds the stage title stays fully visible in SHOWED before AdvanceStageInfo calls
	/// HideStageInfo.
	/// </summary>
	public const float kTRANSITION_INFO_SHOW_DURATION_SEC = 3.0f;
	
	/// <summary>
	/// Base distance ahead of the player front line at which GetSpawnPositionX places new foes,
	/// before the per-event offset is added.
	/// </summary>
	public const float kFOE_SPAWN_OFFSET = 1200.0f;
	
	
	// -----------------------------------------------------------------
	// -----------------------------------------------------------------
	// member variable


	public float ElapsedSec {
		// Incremented only in AdvanceTime while RUNNING with a definition set, and reset to 0 when
		// the stage enters READY.
		get { return elapsedSec; }
		set { elapsedSec = value; }
	}
	
	// elapsed time in stage
	protected float elapsedSec = 0f;
	
	// definition
	protected BattleStageDefinition definition;
	/// <summary>
	/// Set by Init and cleared by Dispose. Most wave, background and title code dereferences it, so
	/// those paths need Init to have run.
	/// </summary>
	public virtual BattleStageDefinition Definition {
		get { return definition; }
		protected set { definition = value; }
	}

	/// <summary>
	/// Loaded lazily from definition.rule by AdvanceWorldRule or CheckWorldRuleWave, whichever runs
	/// first, and every handler's flags and timer are reset at load. While the rule name is empty
	/// or not found it stays null, and both methods repeat the lookup on each call.
	/// </summary>
	protected WorldRuleDefinition wRule;

	/// <summary>
	/// Root of the curtain and the title labels. It is set in InitTransition and is not cleared by
	/// ClearTransition.
	/// </summary>
	protected Transform tmTransition;
	protected tk2dSprite sprTransitionCurtain;
	protected DynamicText lblStageInfoSmall;
	protected DynamicText lblStageInfoLarge;
	/// <summary>
	/// Curtain alpha interpolator, recreated by each ShowForTransition or HideForTransition and
	/// read by AdvanceTransition.
	/// </summary>
	protected InterpolateFloatE ipTCurtainAlpha;

	/// <summary>
	/// Unit spawned by HandleWorldRuleSpawn for the ESCORT or DESTROY rule. HandleUnitDieing checks
	/// it is still alive to mark an escort as successful.
	/// </summary>
	public BattleUnit wrUnit;

	/// <summary>
	/// Copy of the hero list taken in Init only when the gypsy NPCs are created. HandleGypsy passes
	/// it to GetFrontLineX.
	/// </summary>
	private List<BattleUnit> heroes;
	
	// ----- construct / destruct -----
	
	protected virtual void Construct()
	{
		// Order matters: InitTransition must fill tmTransition and sprTransitionCurtain before
		// ShowTransitionCurtain reads them. The stage therefore starts behind a fully opaque
		// curtain.
		ConstructDelegate();
		InitTransition();
		ShowTransitionCurtain();
	}
	protected virtual void ConstructDelegate()
	{
		// Subscription is skipped when no world manager exists. InitTransition below still reads
		// BattleWorldManager.Shared directly.
		if( BattleWorldManager.Shared != null ) {
			BattleWorldManager.Shared.OnBeganUnitDead += 
				new BattleUnitDelegate(HandleUnitDieing);
			BattleWorldManager.Shared.OnDeadPlayerFoeUnit += 
				new BattleUnitDelegate( HandleDeadPlayerFoeUnit );
		}
	}
	
	public BattleStageManager() 
	{
		// Construct is virtual, so a subclass override runs before the subclass's own constructor
		// body and field initializers that follow it.
		Construct();
	}
	
	public virtual void Dispose()
	{
		// After Dispose, definition is null, so AdvanceTime, Init-dependent properties and the
		// spawn handlers can no longer be used on this instance.
		DisposeDelegate();
		ClearTransition();
		
		definition = null;
	}
	protected virtual void DisposeDelegate()
	{
		// Removing a newly created delegate works because delegate equality compares target and
		// method, so it matches the instance added in ConstructDelegate.
		BattleWorldManager.Shared.OnBeganUnitDead -= 
			new BattleUnitDelegate(HandleUnitDieing);
		BattleWorldManager.Shared.OnDeadPlayerFoeUnit -= 
			new BattleUnitDelegate( HandleDeadPlayerFoeUnit );
		
		// Clearing the four public events drops every outside subscriber, including SetBoss if
		// AfterBossVFX added it.
		OnChangedRunState = null;
		OnChangedWaveState = null;
		OnLastWaveFoeDieing = null;
		OnSpawnedFoe = null;
	}	
	
	// 
	// Run state
	//
	
	protected RunState currentRunState = RunState.UNKNOWN;
	/// <summary>
	/// The setter stores the new value first and runs entry actions only if the value differs from
	/// the previous one. It then raises OnChangedRunState. In the hero-less fallback of
	/// HIDDEN_WATING and BOSS_WAITING the field has already been rewritten to RUNNING, so listeners
	/// see RUNNING.
	/// </summary>
	public virtual RunState CurrentRunState
	{
		get { return currentRunState; }
		set {
			RunState prev = CurrentRunState;
			currentRunState = value;
			if( prev != CurrentRunState ) {
                switch (CurrentRunState)
                {
                    case RunState.READY:
                        // Starting a stage resets elapsed time and wave progress. The wave state
                        // is written to the field directly, so no OnChangedWaveState fires here.
                        elapsedSec = 0f;
                        currentWaveState = WaveState.WAIT;
                        nextWaveIndex = 0;
                        ShowStageInfo();
                        break;
                    case RunState.TRANSITION_SHOWING:
                        break;
                    // Runs when the curtain finishes fading out. In a Secret scene the battle is
                    // paused before the theme switch, and only the cutscene callback clears that
                    // pause.
                    case RunState.TRANSITION_SHOWED:

                        //히든맵 컷신 처리
                        if (BattleWorldManager.CurrentSceneType == SceneType.Secret)
                        {
                            // True when at least one of the four guardian cutscenes is not yet
                            // recorded for the player.
                            if (!(PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_FOREST) && 
                                  PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_DESERT) && 
                                  PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_SEA) && 
                                  PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_VOLCANO)))
                            {
                                BattleSceneController.isPause = true;
                                switch (definition.ThemeResourceId)
                                {
                                    case "FOREST":
                                        // The callback unpauses and sends the other three themes'
                                        // guardian cutscene ids to the server, with no success
                                        // callback and no loading indicator.
                                        CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_FOREST.ToString(), () =>
                                            {
                                                BattleSceneController.isPause = false;
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_DESERT.ToString(), null, false);
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_SEA.ToString(), null, false);
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_VOLCANO.ToString(), null, false);
                                            });
                                        break;
                                    case "DESERT":
                                        CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_DESERT.ToString(), () =>
                                            {
                                                BattleSceneController.isPause = false;
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_FOREST.ToString(), null, false);
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_SEA.ToString(), null, false);
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_VOLCANO.ToString(), null, false);
                                            });
                                        break;
                                    case "SEA":
                                        CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_SEA.ToString(), () =>
                                            {
                                                BattleSceneController.isPause = false;
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_DESERT.ToString(), null, false);
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_FOREST.ToString(), null, false);
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_VOLCANO.ToString(), null, false);
                                            });
                                        break;
                                    case "VOLCANO":
                                        CutsceneManager.Inst.TryPlay_Force(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_VOLCANO.ToString(), () =>
                                            {
                                                BattleSceneController.isPause = false;
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_DESERT.ToString(), null, false);
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_SEA.ToString(), null, false);
                                                NetRequest_SetPlayerCutscene(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_3_FOREST.ToString(), null, false);
                                            });
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // 로딩 연출이 사라지고 컷씬이 재생되도록
                            if (CutsceneManager.Inst.TryPlay(DataCaches.LastStageId, ECUTSCENE_TIMING.START_AFTER,
                                    () =>
                                    {
                                        BattleSceneController.isPause = false;
                                    }))
                            {
                                BattleSceneController.isPause = true;
                            }
                        }
                        break;            
                    case RunState.HIDDEN_WATING:
                    // With no living hero the state falls straight back to RUNNING, and nothing is
                    // frozen and no VFX is played.
                    var aliveHeroCount = 0;
                    foreach (BattleUnit hero in BattleContext.Shared.GetHeroes())
                    {
                        if (hero.IsAlive)
                        {
                            ++aliveHeroCount;
                        }
                    }

                    if (aliveHeroCount == 0)
                    {
                            currentRunState = RunState.RUNNING;
                            break;
                        }

                        // Fixes the camera and stops every unit GetUnits returns for PlayerSide
                        // until HandleHiddenVFXFinished moves them again.
                        MovingCamera.Shared.IsFixedPosition = true;

                        // 몬스터 멈춤
                        BattleUnit[] units = 
                            BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerSide, true).ToArray();
                        foreach (BattleUnit u in units)
                        {
                            u.MoveStop();
                        }

                        // vfx 연출
                        VFXDefinition vfxDef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_HIDDEN");
                        if (vfxDef != null)
                        {
                            VFXObject vfx = VFXObject.NewGlobalPositionVFX(vfxDef, 1f, MovingCamera.Shared.CameraScreen.center);
                            // HandleHiddenVFXFinished is what resumes play from this state once
                            // the VFX ends.
                            vfx.OnFinished += this.HandleHiddenVFXFinished;
                        }

                        // Subscribes the empty HandleDoNothing handler to the sister screen
                        // button. It is added on each entry to this state and is not removed in
                        // this class.
                        SisterSkillHandler.Shared.OnScreenButtonPressed += HandleDoNothing;
                        if (BattleContext.Shared.sister != null)
                        {
                            BattleContext.Shared.sister.PauseMove();
                        }

                        break;
                    case RunState.BOSS_WAITING:
                    // Same hero check as the hidden wait: with no hero alive the boss intro is
                    // skipped and the state becomes RUNNING.
                    var aliveHero = 0;
                    foreach (BattleUnit hero in BattleContext.Shared.GetHeroes())
                    {
                        if (hero.IsAlive)
                        {
                            ++aliveHero;
                        }
                    }

                    if (aliveHero == 0)
                    {
                            currentRunState = RunState.RUNNING;
                            break;
                        }

                        MovingCamera.Shared.IsFixedPosition = true;

                        // Drops any follow-up track queued on the current BGM so the boss intro
                        // chosen below is not followed by the old music.
                        if (AudioManager.Shared.EnableBGM && AudioManager.Shared.GetBGM() != null)
                        {
                            AudioManager.Shared.GetBGM().ClearPostAudio();
                        }

                        // Picks the boss intro by stage id. The listed stages get the final-boss
                        // intro with its loop attached, the two volcano 24 stages get the cutscene
                        // pre-intro, and every other stage gets the short boss intro followed by
                        // the danger track.
                        if (this.Definition.ID == "STAGE_FOREST_24" ||
                            this.Definition.ID == "STAGE_DESERT_24" ||
                            this.Definition.ID == "STAGE_SEA_24" ||
                            this.Definition.ID == "STAGE_VOLCANO_16" ||
                            this.Definition.ID == "STAGE_FOREST_HARD_24" ||
                            this.Definition.ID == "STAGE_DESERT_HARD_24" ||
                            this.Definition.ID == "STAGE_SEA_HARD_24" ||
                            this.Definition.ID == "STAGE_VOLCANO_HARD_16") // 파괴왕 보스전
                        {
                            AudioDefinition bgmDef = LocalDatabase.Shared.GetDefinition<AudioDefinition>("SND_FINALBOSS_INTRO");
                            AudioContext context = AudioManager.Shared.Play(bgmDef, true);
                            if (context != null)
                            {
                                context.AddPostAudio("SND_FINALBOSS_LOOP");
                            }
                        }
                        else if (this.Definition.ID == "STAGE_VOLCANO_24" ||
                                 this.Definition.ID == "STAGE_VOLCANO_HARD_24")
                        {
                            AudioDefinition bgmDef = LocalDatabase.Shared.GetDefinition<AudioDefinition>("SND_CUTSCENE_PREINTRO");
                            AudioContext context = AudioManager.Shared.Play(bgmDef, true);
                            if (context != null)
                            {
                                context.AddPostAudio("SND_CUTSCENE_INTRO");
                            }
                        }
                        else
                        {
                            AudioDefinition bgmDef = LocalDatabase.Shared.GetDefinition<AudioDefinition>("SND_BOSS_INTRO_SHORT");
                            AudioContext context = AudioManager.Shared.Play(bgmDef, true);
                            if (context != null)
                            {
                                context.AddPostAudio("SND_BOSS_DANGER");
                            }
                        }

                        // 몬스터 멈춤
                        BattleUnit[] foeUnits =
                            BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerSide, true).ToArray();
                        // Stops units exactly as in the hidden wait. AfterBossVFX starts them
                        // moving again.
                        foreach (BattleUnit u in foeUnits)
                        {
                            u.MoveStop();
                        }

                        // vfx 연출
                        VFXDefinition bossVfxDef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_BOSS");
                        if (bossVfxDef != null)
                        {
                            VFXObject vfx = VFXObject.NewGlobalPositionVFX(bossVfxDef, 1f, MovingCamera.Shared.CameraScreen.center);
                            // When the boss VFX ends, HandleBossVFXFinished leads through
                            // HandleSkipWarning to AfterBossVFX.
                            vfx.OnFinished += this.HandleBossVFXFinished;
                        }

                        SisterSkillHandler.Shared.OnScreenButtonPressed += HandleDoNothing;
                        if (BattleContext.Shared.sister != null)
                        {
                            BattleContext.Shared.sister.PauseMove();
                        }

                        break;
                    }
				RunOnChangedRunState(this);
			}
		}
	}

    /// <summary>
    /// Records a viewed cutscene on the server. Ids whose ExecuteInfo is the default tutorial start
    /// are not sent. On success the id is added to local PlayerCutsceneData, onSucceed is invoked,
    /// and an event named after the id is measured. On failure nothing changes locally.
    /// </summary>
    void NetRequest_SetPlayerCutscene(string cutsceneID, VoidDelegate onSucceed, bool useShotLoading = true)
    {
        if (CutsceneData.GetValue(cutsceneID).ExecuteInfo == "CUTSCENE_TUTORIAL_GAME_START_DEFAULT")
        {
            return;
        }

        Hashtable sendData = NetHelper.PlayerIdParam;
        sendData["cutscene_id"] = cutsceneID;

        NetCommunicator.NewRequest("set_playercutscene", sendData, "set_player_cutscene", null, delegate(NetCommunicator.Response r)  {
            if (r.IsSucceed) {
                PlayerCutsceneData.Add(cutsceneID);

                if (onSucceed != null)
                    onSucceed();

                MATSDK.MATBinding.MeasureEvent("FINISH : " + cutsceneID);
            }
        }).Call(useShotLoading);
    }

	public virtual void RunOnChangedRunState( BattleStageManager e ) {
		// Copying the event into a local before the null check keeps the invoked delegate stable
		// if a handler is removed between the check and the call.
		BattleStageManagerDelegate handler = OnChangedRunState;
		if (handler != null) handler(e);
	}
	
	// 
	// ----- Stage Initialize / Run -----
	//
	
	public virtual void Init( BattleStageDefinition stage_definition ) {
		this.Definition = stage_definition;
		
		InitBg(this.Definition.ThemeResourceId);
         
        BattleWorldManager.Shared.PlayerSide = BattleArmySide.LEFT_SIDE;
		MovingCamera.Shared.MinCameraPosX = 
			0f + ScreenHelper.Shared.CameraViewSize.x /2;
		MovingCamera.Shared.MaxCameraPosX = 
			ParallaxBgManager.Shared.BgLength - ScreenHelper.Shared.CameraViewSize.x/2;
		
		CurrentRunState = RunState.READY;

		// Tutorial hooks are lambdas added to OnFinishedTransition. They are not removed here, and
		// each one only runs for its stage when that tutorial is not yet recorded.
		if( definition.ID == "STAGE_FOREST_1" && !PlayerCutsceneData.Contains(TutorialManager.TutorialNames.TUTO_GAME_PLAY.ToString()) )
			BattleFlowManager.Shared.OnFinishedTransition += ()=>{
				TutorialManager.Shared.Tutorial1();
			};
           
		if( definition.ID == "STAGE_FOREST_2" && !PlayerCutsceneData.Contains(TutorialManager.TutorialNames.TUTO_SIS_SKILL.ToString()) )
			BattleFlowManager.Shared.OnFinishedTransition += ()=>{
				TutorialManager.Shared.Tutorial3();
			};

		if( definition.ID == "STAGE_FOREST_5" && !PlayerCutsceneData.Contains(TutorialManager.TutorialNames.TUTO_SP_SKILL.ToString()) )
			BattleFlowManager.Shared.OnFinishedTransition += ()=>{
				TutorialManager.Shared.Tutorial5();
			};

		// Clears the shared static gypsy flag for season 1, chapter 1, stages below 12. This
		// method only ever sets it to false.
		if( PlayerInfo.Shared.playableEpisodeSeasonNumber == 1 &&
		    PlayerInfo.Shared.PlayableChapterNumber == 1 &&
		    PlayerInfo.Shared.PlayableStageNumber < 12 )
			BattleStageDefinition.gypsiAppearence = false;

		if( BattleStageDefinition.gypsiAppearence ) {
			// Both NPCs are created far off at x 10000 and kept at villageUnits indexes 0 and 1.
			// CheckAndInitNextWave and HandleGypsy read exactly those indexes.
			VillageUnit gipsyGirl = VillageUnit.New("NPC/NPC@GIPSY_MACHANT_GIRL", "NPC/texture_npc_shop2_ballantines", null, null,
			                                        BattleWorldManager.Shared.tmLayerBattleUnit, new Vector3(10000f, 0f, 0f), "GIPSY_MACHANT_GIRL");
			BattleController.Shared.villageUnits.Add(gipsyGirl);
			gipsyGirl.FacedSide = VillageFacedSide.FACED_LEFT;
			// The girl moves 1.5 times her base speed. The dog keeps its own speed.
			gipsyGirl.MovePerSec *= 1.5f;
			gipsyGirl.Fbx.Play("rescue_before", null, null, true);
			gipsyGirl.OnAdvanceTime += HandleGypsy;

			VillageUnit gipsyDog = VillageUnit.New("NPC/NPC@GIPSY_MACHANT_BICDOG", "NPC/texture_npc_shop2_toto_ballantines", null, null,
			                                       BattleWorldManager.Shared.tmLayerBattleUnit, new Vector3(10000f, 0f, 0f), "GIPSY_MACHANT_BICDOG");
			BattleController.Shared.villageUnits.Add(gipsyDog);
			gipsyDog.FacedSide = VillageFacedSide.FACED_LEFT;
			gipsyDog.Fbx.Play("rescue_before", null, null, true);
			gipsyDog.OnAdvanceTime += HandleGypsy;

			heroes = new List<BattleUnit>(BattleContext.Shared.GetHeroes());
		}
		}
	
	/// <summary>
	/// Called every frame while RUNNING. After the lazy load, it advances the timers of TIME and
	/// TIME_ONCE handlers. Then each handler that passes CheckWorldruleProb is evaluated by
	/// condition, with idx counting every handler, skipped ones included, so it matches the
	/// handler's list position.
	/// </summary>
	public void AdvanceWorldRule(float dt_sec)
	{
		if(wRule == null) {
            if (!string.IsNullOrEmpty(definition.rule))
            {
                wRule = LocalDatabase.Shared.GetDefinition<WorldRuleDefinition>(definition.rule);
            }
			if(wRule != null) {
				foreach(WorldRuleDefinition.WorldRuleHandlerDefinition handler in wRule.handlers) {
					handler.isActivated = false;
					handler.isAlerted = false;
					handler.elapsedTime = 0;
				}
			}
		}
		if(wRule != null) {
			foreach(WorldRuleDefinition.WorldRuleHandlerDefinition handler in wRule.handlers) {
				if(handler.condition == WorldRuleCondition.TIME || handler.condition == WorldRuleCondition.TIME_ONCE) {
					handler.elapsedTime += dt_sec;
				}
			}
			int idx = 0;
			foreach(WorldRuleDefinition.WorldRuleHandlerDefinition handler in wRule.handlers) {
				if(!CheckWorldruleProb(handler, idx)) { idx++; continue; }

				switch(handler.condition) {
				case WorldRuleCondition.TIME:
					// A repeating rule shows its warning 5 s early and fires on reaching condval,
					// then resets. For condval 30: the alert appears at elapsed 25, the rule fires
					// at 30, and the timer goes back to 0 so the next alert is at 25 again.
					// Because of else-if, the rule cannot fire on the same frame its alert is
					// shown.
					if(handler.condval <= handler.elapsedTime + 5f &&
					   handler.isAlerted == false) {
						SetWorldRuleDesc(handler);
						handler.isAlerted = true;
					} else if(handler.condval <= handler.elapsedTime) {
						BattleWorldManager.Shared.ChangeWorldRule(handler.rule, handler.duration, handler);
						handler.isAlerted = false;
						handler.elapsedTime = 0f;
					}
					break;
				case WorldRuleCondition.TIME_ONCE:
					if(handler.condval <= handler.elapsedTime + 5f &&
					   handler.isAlerted == false) {
						SetWorldRuleDesc(handler);
						handler.isAlerted = true;
					} else if(handler.condval <= handler.elapsedTime && handler.isActivated == false) {
						BattleWorldManager.Shared.ChangeWorldRule(handler.rule, handler.duration, handler);
						handler.isActivated = true;
					}
					break;
				case WorldRuleCondition.WAVE:
					// isAlerted for WAVE handlers is set by CheckWorldRuleWave when the matching
					// wave starts. One second of running time later the rule fires and the alert
					// flag is cleared.
					if(handler.isAlerted == true) {
						handler.elapsedTime += dt_sec;
						if(handler.elapsedTime >= 1f) {
							BattleWorldManager.Shared.ChangeWorldRule(handler.rule, handler.duration, handler);
							handler.isActivated = true;
							handler.elapsedTime = 0f;
							handler.isAlerted = false;
						}
					}
					break;
				}
				idx++;
			}
		}
	}

	protected bool CheckWorldruleProb(WorldRuleDefinition.WorldRuleHandlerDefinition handler, int idx)
	{
		// A probability of 1 or more always passes. Otherwise the handler passes only if its index
		// is in the static wrProbData set, so no random roll happens here.
		if( handler.prob >= 1f )
			return true;
		else if(WorldRuleDefinition.wrProbData != null && WorldRuleDefinition.wrProbData.Contains (idx))
			return true;
		else
			return false;
	}

	/// <summary>
	/// Builds the world-rule warning banner and slides it in, from the left for the player's own
	/// rules and from the right for opponent rules. For a 640-high view, top_y is 320 − 90 = 230,
	/// and the 123-high frame is centred 61.5 below it, at 168.5.
	/// </summary>
	public void SetWorldRuleDesc(WorldRuleDefinition.WorldRuleHandlerDefinition handler) {
		
		GameObject desc = (GameObject)MonoBehaviour.Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.WorldRuleDesc));
		WorldRuleDesc desc_script = desc.GetComponent<WorldRuleDesc>();
		if(desc_script != null) {
			desc_script.Set(handler);
		}
		
		Vector2 cam_viewsize = ScreenHelper.Shared.CameraViewSize;
		float top_y = cam_viewsize.y / 2 - 90f;
		
		if(handler.isOpponent == false) {
			BattleWorldManager.Shared.slideEffectManager.newSlideEffectUnique(
				desc, SlideEffectSide.LEFT, 2f, new Vector2(0f, top_y - 61.5f),
				new Vector2(459f, 123f), 453f
				);
		} else {
			BattleWorldManager.Shared.slideEffectManager.newSlideEffectUnique(
				desc, SlideEffectSide.RIGHT, 2f, new Vector2(0f, top_y - 61.5f),
				new Vector2(459f, 123f), 453f
				);
		}
		// A z of -500 keeps the banner in front of the battle layers.
		desc.SetLocalZ(-500f);
	}
	
	/// <summary>
	/// Moves to RUNNING and hides the curtain renderer at once, without a fade. RUNNING has no
	/// entry action in the setter.
	/// </summary>
	public virtual void Run()
	{
		// --- start the curtain
		CurrentRunState = RunState.RUNNING;
		sprTransitionCurtain.renderer.enabled = false;
	}
	
	public virtual void AdvanceTime(float dt_sec)
	{
		// 스테이지 정보 숨김/ 표시 처리
		if (IsVisibleStageInfo) 
		{
			// The title keeps animating in any run state for as long as either label object is
			// active.
			AdvanceStageInfo(dt_sec);
		}
		
		switch( CurrentRunState ){
		case RunState.TRANSITION_SHOWING:
			AdvanceTransition(dt_sec);
			break;
		case RunState.RUNNING:
            // Waves and world rules advance only when a definition is present, so a disposed
            // manager in RUNNING just idles.
            if (this.Definition != null)
            {
                elapsedSec += dt_sec;
                
                // ---- advance wave
                AdvanceWave(dt_sec);

                // ---- advance world rule
                AdvanceWorldRule(dt_sec);
            }
			break;
		case RunState.TRANSITION_HIDING:
			AdvanceTransition(dt_sec);
			break;
		}		
	}
	
	// -----------------------------------------------------------------
	// -----------------------------------------------------------------
	// bg
	
	private void InitBg( string theme_name ) {

        // Secret stages reuse the dungeon background.
        if (theme_name == "SECRET")
        {
            theme_name = "DUNGEON";
        }

		string path = string.Format("BG/BG_{0}", theme_name.ToUpper());
		
		GameObject bg = (GameObject)MonoBehaviour.Instantiate(ResourceManager.GetPrefabByPath(path));
		bg.transform.parent = BattleWorldManager.Shared.tmLayerBg;
		bg.transform.Reset();
		
		ParallaxBgManager bg_script = bg.GetComponent<ParallaxBgManager>();
		// Length grows by 2500 per wave, so 5 waves give 12500. Init derives the camera's maximum
		// x from this.
		bg_script.BgLength = this.Definition.waves.Count * 2500f;
	}

	// -----------------------------------------------------------------
	// -----------------------------------------------------------------
	// transition
	
	protected virtual void InitTransition()
	{
		// Looks up the curtain sprite and the two labels by child name under the world manager's
		// stage transition transform. The labels start inactive, so IsVisibleStageInfo is false
		// until ShowStageInfo runs.
		Transform tm_trans = BattleWorldManager.Shared.tmStageTransition;
				
		sprTransitionCurtain = tm_trans.GetChild1Depth("sprBlackCurtain").GetComponent<tk2dSprite>();
		lblStageInfoSmall = tm_trans.GetChild1Depth("lblSmall").GetComponent<DynamicText>();
		lblStageInfoLarge = tm_trans.GetChild1Depth("lblLarge").GetComponent<DynamicText>();
		
		lblStageInfoSmall.gameObject.SetActive(false);
		lblStageInfoLarge.gameObject.SetActive(false);

		tmTransition = tm_trans;
	}
	protected virtual void ClearTransition()
	{
		// Only the three component references are dropped. tmTransition and the interpolators keep
		// their values.
		sprTransitionCurtain = null;
		lblStageInfoSmall = null;
		lblStageInfoLarge = null;
	}
	
	public virtual void HideForTransition()
	{
		// The root is deactivated here and activated again by ShowTransitionCurtain in the same
		// call.
		tmTransition.gameObject.SetActive(false);
		
		CurrentRunState = RunState.TRANSITION_HIDING;
		// Fades the curtain alpha from 0 to 1 over 1 s with ease-out cubic. When it finishes,
		// AdvanceTransition disables the renderer and enters TRANSITION_HIDDEN.
		ipTCurtainAlpha = new InterpolateFloatE();
		ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
		ipTCurtainAlpha.begin = 0f; ipTCurtainAlpha.end = 1f;
		ipTCurtainAlpha.ResetTime(1f);
		
		ShowTransitionCurtain();
		
		// ShowTransitionCurtain has just forced alpha to 1, so advancing by zero time applies the
		// fade's start alpha before the next frame is drawn.
		AdvanceTransition(0f);
	}
	
	public virtual void ShowForTransition()
	{
		tmTransition.gameObject.SetActive(true);
		
		CurrentRunState = RunState.TRANSITION_SHOWING;
		// Fades the curtain from opaque to clear over 1 s with ease-in cubic. When it finishes,
		// the state becomes TRANSITION_SHOWED, whose entry action may play a cutscene.
		ipTCurtainAlpha = new InterpolateFloatE();
		ipTCurtainAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
		ipTCurtainAlpha.begin = 1f; ipTCurtainAlpha.end = 0f;
		ipTCurtainAlpha.ResetTime(1f);
		
		ShowTransitionCurtain();
		
		// Applies the start alpha at once, for the same reason as in HideForTransition.
		AdvanceTransition(0f);
	}
	
	private void ShowTransitionCurtain()
	{
		// Reactivates the root and makes the curtain visible and fully opaque, whatever alpha it
		// had before.
		tmTransition.gameObject.SetActive(true);
		
		sprTransitionCurtain.renderer.enabled = true;
		Color color = sprTransitionCurtain.color;
		color.a = 1.0f;
		sprTransitionCurtain.color = color;
	}
	private void AdvanceTransition( float dt_sec ) {
		// Needs ipTCurtainAlpha to have been created by ShowForTransition or HideForTransition.
		// AdvanceTime only calls it in the two transition states.
		ipTCurtainAlpha.AdvanceTime(dt_sec);
		Color color = sprTransitionCurtain.color;
		color.a = ipTCurtainAlpha.value;
		sprTransitionCurtain.color = color;
		
		if( ipTCurtainAlpha.IsFinished ) {
			switch( CurrentRunState ) {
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

	// -----------------------------------------------------------------
	// -----------------------------------------------------------------
	// stage info

	public virtual StageInfoState CurrentStageInfoState 
	{
		get { return currentStageInfoState; }
		// There is no change check, so setting SHOWED again restarts the hold timer from 0.
		protected set {
			currentStageInfoState = value;
			
			if( CurrentStageInfoState == StageInfoState.SHOWED ) {
				elapsedShowedStageInfoSec = 0f;
			} else {
				// NOTHING
			}
		}
	}
    
	private void ShowStageInfo( float duration_sec = 1f )
    {
        // The cutscene check is deferred to the next frame and only applies in BATTLE or Dungeon
        // scenes. A START_BEFORE cutscene for the last stage takes priority. Otherwise the
        // carnival cutscene is forced for listed chapters where it has not been recorded. Either
        // way pause is set on start and cleared by the callback.
        MuInterval.NextFrameOnceUnique(() =>
            {
                // 굳이 컷씬이 있으면 로딩 연출이 사라지고 재생되도록
                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE || GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon)
                {
                   
                    if ( CutsceneManager.Inst.TryPlay(DataCaches.LastStageId, ECUTSCENE_TIMING.START_BEFORE, () =>
                        {
                            BattleSceneController.isPause = false;
                        }))
                    {
                        BattleSceneController.isPause = true;
                    }
                    else if ( CutsceneData.kCARNIVAL_START_ONTRIGGER_CHAPTER_IDS.Contains( DataCaches.LastChapterId ) &&
                              PlayerCutsceneData.Contains( ECUTSCENE_ON_TRIGGER_IDS.SQ_CARNIVAL_2.ToString() ) == false )
                    {
                        if ( CutsceneManager.Inst.TryPlay_Force( ECUTSCENE_ON_TRIGGER_IDS.SQ_CARNIVAL_2.ToString(), () => 
                        { 
                            BattleSceneController.isPause = false;
                        }))
                        {
                            BattleSceneController.isPause = true;
                        }
                    }
                }
            }, false);

        // Sets the small label to the stage priority and the large label to the localized stage
        // name, and forces both alphas to 1 before the fade takes over.
        lblStageInfoSmall.Text = string.Format("STAGE {0}", Definition.Priority);
        lblStageInfoLarge.Text = string.Format("{0}", TextLocaleDefinition.GetCurrentLocaleText(Definition.Name));
        
        lblStageInfoSmall.gameObject.SetActive(true);
        lblStageInfoLarge.gameObject.SetActive(true);
        
        Color color = lblStageInfoSmall.SysFontText.FontColor;
        color.a = 1f;
        lblStageInfoSmall.SysFontText.FontColor = color;
        color = lblStageInfoLarge.SysFontText.FontColor;
        color.a = 1f;
        lblStageInfoLarge.SysFontText.FontColor = color;
        
        // setup alpha animation
        ipStageInfoAlpha = new InterpolateFloatE();
        // Fades in from 0 to 1 over duration_sec (1 s by default).
        ipStageInfoAlpha.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCubic);
        ipStageInfoAlpha.begin = 0f;
        ipStageInfoAlpha.end = 1f;
        ipStageInfoAlpha.ResetTime(duration_sec);
        
        // setup moving animation
        ipStageInfoPos = new InterpolateVector2E();
        ipStageInfoPos.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInOutCubic);
        // Slides in from 20 units left of the resting x. With ScreenRight 568 the labels move from
        // x 498 to 518, and y stays 0.
        ipStageInfoPos.end = new Vector2(ScreenHelper.Shared.ScreenRight - kOFFSET_TEXT_FROM_RIGHT, 0f);
        ipStageInfoPos.begin = ipStageInfoPos.end + new Vector2(-20f, 0f);
        ipStageInfoPos.ResetTime(duration_sec);
        
        // change state
        CurrentStageInfoState = StageInfoState.SHOWING;
        // Advancing by zero time applies the starting alpha and position before the labels are
        // drawn at full opacity.
        AdvanceStageInfo(0f);
        
    }
    /// <summary>
    /// Read and written through CurrentStageInfoState, which also resets the hold timer on SHOWED.
    /// </summary>
    private BattleStageManager.StageInfoState currentStageInfoState = StageInfoState.UNKNOWN;

    /// <summary>
    /// Both interpolators are created in ShowStageInfo and reused by HideStageInfo, so hiding needs
    /// a previous show.
    /// </summary>
    protected InterpolateFloatE ipStageInfoAlpha;
    protected InterpolateVector2E ipStageInfoPos;

    /// <summary>
    /// Seconds spent in SHOWED. It is compared against kTRANSITION_INFO_SHOW_DURATION_SEC.
    /// </summary>
    private  float elapsedShowedStageInfoSec = 0f;
    
    private void HideStageInfo( float duration_sec = 1f )
    {
        // setup alpha animation
        ipStageInfoAlpha.begin = 1f;
        ipStageInfoAlpha.end = 0f;
        ipStageInfoAlpha.ResetTime(duration_sec);
        
        // setup moving animation
        ipStageInfoPos.begin = new Vector2(ScreenHelper.Shared.ScreenRight - kOFFSET_TEXT_FROM_RIGHT, 0f);
        ipStageInfoPos.end = ipStageInfoPos.begin + new Vector2(20f, 0f);
        ipStageInfoPos.ResetTime(duration_sec);
        
        // change state
        CurrentStageInfoState = StageInfoState.HIDING;
        AdvanceStageInfo(0f);
    }
    
    bool IsVisibleStageInfo
    {
        get
        {
            // True while either label object is active. AdvanceTime uses it to decide whether to
            // step the title at all.
            return lblStageInfoSmall.gameObject.activeSelf || lblStageInfoLarge.gameObject.activeSelf;
        }
    }
    
    private void AdvanceStageInfo( float dt_sec )
    {
        // Only SHOWING and HIDING animate. The x position is taken straight from the interpolator,
        // while the interpolator's y is added to the current y, and that y is 0 in both show and
        // hide.
        if (CurrentStageInfoState == StageInfoState.HIDING ||
            CurrentStageInfoState == StageInfoState.SHOWING)
        {
            
            ipStageInfoAlpha.AdvanceTime(dt_sec);
            ipStageInfoPos.AdvanceTime(dt_sec);
            
            Color color;
            color = lblStageInfoSmall.SysFontText.FontColor;
            color.a = ipStageInfoAlpha.value;
            lblStageInfoSmall.SysFontText.FontColor = color;
            color = lblStageInfoLarge.SysFontText.FontColor;
            color.a = ipStageInfoAlpha.value;
            lblStageInfoLarge.SysFontText.FontColor = color;
            
            lblStageInfoSmall.transform.localPosition = new Vector3(ipStageInfoPos.value.x, lblStageInfoSmall.transform.localPosition.y + ipStageInfoPos.value.y, lblStageInfoSmall.transform.localPosition.z);
            lblStageInfoLarge.transform.localPosition = new Vector3(ipStageInfoPos.value.x, lblStageInfoLarge.transform.localPosition.y + ipStageInfoPos.value.y, lblStageInfoLarge.transform.localPosition.z);

            // Completion is judged from the alpha interpolator. HIDING ends by deactivating both
            // labels, which stops AdvanceTime from calling this method.
            if (ipStageInfoAlpha.IsFinished || ipStageInfoAlpha.IsFinished)
            {
                switch (CurrentStageInfoState)
                {
                    case StageInfoState.SHOWING:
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
        
        switch (CurrentStageInfoState)
        {
            case StageInfoState.SHOWED:
                // The frame that switches into SHOWED also adds its dt here, because the setter
                // zeroes the timer before this switch runs. After 3 s the title starts hiding.
                elapsedShowedStageInfoSec += dt_sec;
                if (elapsedShowedStageInfoSec >= kTRANSITION_INFO_SHOW_DURATION_SEC)
                {
                    HideStageInfo();
                }
                break;
        }
    }

	// 
	// ----- Wave in Stage Run -----
	//
	
	public virtual void RunOnLastWaveFoeDieing() {
		// Copies the event into a local before the null check, so a handler removed in between
		// cannot cause a null call.
		VoidDelegate handler = OnLastWaveFoeDieing;
		if (handler != null) handler();
	}
	
	/// <summary>
	/// Foes spawned by the current wave's spawn handlers and removed on death. The wave ends when
	/// this list is empty and the state is FINISHED_SPAWN.
	/// </summary>
	protected List<BattleUnit> waveUnits = new List<BattleUnit>();

	// spawn player side unit as foe
	private BattleUnit SpawnPlayerFoe( string char_id, float xpos )
	{
		// Takes a pooled object for the character id and places it on the player-foe side under
		// the party key. The unit is then shifted by its collider width against its army
		// direction. With xpos 2000 and width 100, a direction of -1 gives 2100 and a direction of
		// 1 gives 1900.
		GameObject u_obj = ResourceManager.Shared.GrabPoolObject(char_id);
		BattleUnit u_script = u_obj.GetComponent<BattleUnit>();
		BattleWorldManager.Shared.SpawnUnitOnSide(u_script, 
		                                          BattleWorldManager.Shared.PlayerFoeSide,
		                                          "def.p_foe.party");
		u_script.PosX = xpos + 
			(u_script.BodyCollider.size.x) * (-u_script.ArmySideDirectionValue);
		
		return u_script;
	}
	
	private void HandleUnitDieing(BattleUnit u)
	{
		// Called for every unit that starts dying, not only wave units. Remove returns false and
		// changes nothing for units not in the list.
		waveUnits.Remove(u);
		
		// For example, with 3 waves the final wave runs with nextWaveIndex 2. Once its spawns
		// finish, the index becomes 3, NextWaveData is null, and IsLastWave is true here.
		if( waveUnits.Count == 0 && CurrentWaveState == WaveState.FINISHED_SPAWN) {
            // On the last wave, or on every wave when the config enables it: the escort is marked
            // successful if the escort unit is still alive, time is slowed by the configured scale
            // and duration, victory music plays in BATTLE scenes, and all heroes become
            // unbeatable.
            if (IsLastWave || Config.dataOnLastEnemyDown.isEveryWave)
            {
                if (BattleWorldManager.Shared.CurrentRule == WorldRule.ESCORT)
                {
                    if (wrUnit != null && wrUnit.IsAlive)
                    {
                        BattleContext.Shared.IsSuccessEscort = true;
                    }
                }

                BattleController.Shared.TimeManager.AddMutiplier(TimeMultiplerLevel.NORMAL, "LAST_FOE", Config.dataOnLastEnemyDown.timeScale,
                Config.dataOnLastEnemyDown.scalingDurationSec);

                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE && AudioManager.Shared.EnableBGM && AudioManager.Shared.GetBGM() != null)
                {
                    AudioManager.Shared.GetBGM().ClearPostAudio();
                    AudioDefinition bgmDef = LocalDatabase.Shared.GetDefinition<AudioDefinition>("SND_BOSS_VICTORY");
                    AudioContext context = AudioManager.Shared.Play(bgmDef, true);
                }

                foreach (BattleUnit hero in BattleContext.Shared.GetHeroes())
                {
                    hero.isUnbeatable = true;
                }
            }

			// Raised on every wave end, whether or not the last-wave effects above ran.
			RunOnLastWaveFoeDieing();
	
			//전투 끝나서 최종적으로 메모리 관리
			if(ResourceManager.Shared.GetIsMemoryWarning()) 
			{
				ResourceManager.Shared.UnloadUnusedAssets();
			}

			// A non-final wave ends here. The final wave ends in HandleDeadPlayerFoeUnit instead,
			// once its last unit has fully died.
			if(IsLastWave == false)
			{
				DoFinishWave();
			}
		} else {
			// Reached whenever a death does not end a wave. In battle-type scenes, if no hero is
			// alive, every unit on the right side becomes unbeatable.
			if((GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE ||
			    GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon ||
			    GlobalSceneManager.Shared.CurrentSceneType == SceneType.Secret  ||
                GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul) ) {
				
				int heroCount = 0;
				foreach(BattleUnit hero in BattleContext.Shared.GetHeroes()) {
					if(hero.IsAlive)
						++heroCount;
				}
				if(heroCount == 0) {
					foreach(BattleUnit foe in BattleWorldManager.Shared.GetUnits(BattleArmySide.RIGHT_SIDE, true)) {
						foe.isUnbeatable = true;
					}
				}
			}
		}
	}
	
	private void HandleDeadPlayerFoeUnit(BattleUnit u)
	{
		// The combined test means this unit's death closes the final wave. Every dead player-foe
		// unit also adds one to the hunt tracker under its character key.
		if (IsLastWave &&
		    waveUnits.Count == 0 /* senario도 다짜고 wave도 전부 끝남*/&&
		    CurrentWaveState == WaveState.FINISHED_SPAWN) 
		{
			DoFinishWave();
		}

        PlayerDataTracker.Shared.UpdateData(PlayerTrackingType.HUNT, u.CharacterDefinition.keyname, 1);
	}
	
	// 
	// ----- Wave -----
	//

	private void DoFinishWave()
	{
		// The FINISHED_SPAWN guard lets repeated calls do nothing. With no wave data left, the run
		// state also becomes FINISHED.
		if( CurrentWaveState == WaveState.FINISHED_SPAWN ) {
			CurrentWaveState = WaveState.FINISHED_WAVE;
			if( NextWaveData == null ) {
				CurrentRunState = RunState.FINISHED;
			}
		}
	}
	
	public virtual WaveState CurrentWaveState {
		get { return currentWaveState; }
		set {
			// Stores the value first, then raises OnChangedWaveState only when it differs from the
			// previous value.
			WaveState prev = CurrentWaveState;
			currentWaveState = value;
			if( prev != CurrentWaveState ) {
				RunOnChangedWaveState(CurrentWaveState);
			}
		}
	}
	
	public virtual void RunOnChangedWaveState( WaveState e ) {
		WaveStateDelegate handler = OnChangedWaveState;
		if (handler != null) handler(e);
	}
	
	/// <summary>
	/// Starts at WAIT, so the first wave begins after BattleNextWaveDelaySec of running time.
	/// </summary>
	protected WaveState currentWaveState = WaveState.WAIT;
	
	/// <summary>
	/// Index of the wave that will start next. AdvanceActiveWave increments it when a wave finishes
	/// spawning.
	/// </summary>
	protected int nextWaveIndex = 0;
	
	/// <summary>
	/// waveElapsedSec is time spent in the active wave. nextWaveWaitElapsedSec is time spent in
	/// WAIT. waveEventCount numbers spawned units for their names.
	/// </summary>
	protected float waveElapsedSec = 0f;
	protected float nextWaveWaitElapsedSec = 0f;
	protected int waveEventCount = 0;

	private BattleStageDefinition.WaveDefinition currentWave;
	public virtual BattleStageDefinition.WaveDefinition CurrentWave
	{
		get { return currentWave; }
		set { 
			// Assigning a wave zeroes all per-wave counters, including the WAIT timer, and
			// switches to ACTIVE, raising the wave event if the state changed.
			currentWave = value;
			waveElapsedSec = 0;
			nextWaveWaitElapsedSec = 0;
			waveEventCount = 0;
			CurrentWaveState = WaveState.ACTIVE;
		}
	}

	public virtual BattleStageDefinition.WaveDefinition NextWaveData
	{
		get { 
			// Returns null once the index is past the last wave.
			if (nextWaveIndex >= this.Definition.waves.Count) {
				return null;
			}
			return this.Definition.waves[nextWaveIndex];
		}
	}
	
	public virtual bool IsLastWave
	{
		// True once nextWaveIndex has passed the final wave, which happens only after that wave
		// finishes spawning.
		get { return (NextWaveData == null); }
	}

	/// <summary>
	/// True while the wave at nextWaveIndex is the final one, which covers the final wave's ACTIVE
	/// phase. For example, with 3 waves and index 2, 2 + 1 &gt;= 3.
	/// </summary>
	public	bool IsFinalWave		{ get { if( nextWaveIndex + 1 >= definition.waves.Count ) return true; else return false; }}
	
	
	private void AdvanceWave( float dt_sec )
	{
		// FINISHED_SPAWN does nothing here, and the wave-end handlers are what move it on.
		// FINISHED_WAVE goes back to WAIT on the next tick.
		switch( CurrentWaveState ) {
		case WaveState.WAIT:
			CheckAndInitNextWave(dt_sec);
			break;
		case WaveState.ACTIVE:
			AdvanceActiveWave(dt_sec);
			break;
		case WaveState.FINISHED_SPAWN:
			break;
		case WaveState.FINISHED_WAVE:
			CurrentWaveState = WaveState.WAIT;
			break;
		}
	}
	
	private void CheckAndInitNextWave( float dt_sec )
	{
		// ---- next wave delay
		nextWaveWaitElapsedSec += dt_sec;
		// The delay is counted only while in WAIT, starting from 0 because assigning a wave resets
		// the timer.
		if( nextWaveWaitElapsedSec < BattleSettingData.Shared.BattleNextWaveDelaySec ) {
			return;
		}
		
		// ---- start new wave
		BattleStageDefinition.WaveDefinition newWave = NextWaveData;
		// With no wave left, both the wave and the stage are marked finished.
		if( newWave == null ) {
			if( Config.IsDebug ) Debug.LogError("next_wave is NULL");
			CurrentWaveState = WaveState.FINISHED_WAVE;
			CurrentRunState = RunState.FINISHED;
			return;
		}
		
		CurrentWave = newWave;

		// A wave whose No equals the wave count, in BATTLE or Secret scenes, pauses in
		// BOSS_WAITING before its spawn events are subscribed, and AfterBossVFX subscribes them
		// later. The wave is already ACTIVE, but AdvanceTime does not advance waves outside
		// RUNNING, so it holds.
		if( CurrentWave.No == definition.waves.Count ) {
            
			if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE ||
                GlobalSceneManager.Shared.CurrentSceneType == SceneType.Secret )
			{
				CurrentRunState = RunState.BOSS_WAITING;
				return;
			
			}
		}


		// Goblin waves take the hidden-wait path the same way, and HandleHiddenVFXFinished
		// subscribes their spawn events.
		if (CurrentWave.isGoblin == true) {
			CurrentRunState = RunState.HIDDEN_WATING;
			return;
		}

		foreach( BattleSpawnDefinition ev in CurrentWave.spawnEvents ) {
			// Each spawn event calls HandleEnemySpawnEvent when it fires.
			ev.OnEvent += HandleEnemySpawnEvent;
		}
		
		
		
		
		GameObject wave_desc = (GameObject)MonoBehaviour.Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.WaveFrame));
		GameObject wave_curr = wave_desc.GetChild("WaveCurrent");
		GameObject wave_max = wave_desc.GetChild("WaveMax");
		
		tk2dSlicedSprite wave_curr_spr = wave_curr.GetComponent<tk2dSlicedSprite>();
		tk2dSlicedSprite wave_max_spr = wave_max.GetComponent<tk2dSlicedSprite>();
		
		// The wave banner sprite names are built by appending the number after "_0". Wave 2 of 5
		// uses the names ending in 02 and 05.
		wave_curr_spr.SetSprite("ui_ingame_wavetxt_0" + CurrentWave.No);
		wave_max_spr.SetSprite("ui_ingame_wavetxt_0" + this.Definition.waves.Count);
		
		BattleWorldManager.Shared.slideEffectManager.newSlideEffectUnique(
			wave_desc, SlideEffectSide.RIGHT, 2f, new Vector2(0f, WaveDescFrame.kSIZE_Y/2),
			new Vector2(WaveDescFrame.kSIZE_X, WaveDescFrame.kSIZE_Y), WaveDescFrame.kSIZE_X - WaveDescFrame.kSIZE_Y/2                               
			);
		
		// On wave 3, when gypsies appear, girl and dog are placed beyond the right camera edge,
		// pulled back by 7.5 per stage power point. With a right edge of 1000 and power 40, the
		// girl is at 1000 and the dog 150 further right.
		if(CurrentWave.No == 3 && BattleStageDefinition.gypsiAppearence == true) {
			BattleController.Shared.villageUnits[0].transform.localPosition = 
				new Vector3((ScreenHelper.Shared.CameraScreenRight + 300f) - BattleController.Shared.StageDefinition.power *7.5f, -152f, 200f);
			BattleController.Shared.villageUnits[1].transform.localPosition = 
				new Vector3((ScreenHelper.Shared.CameraScreenRight + 450f)- BattleController.Shared.StageDefinition.power *7.5f, -152f, 200f);
		}

        // Boss and goblin waves return before this point and run CheckWorldRuleWave from their
        // resume handlers.
        CheckWorldRuleWave(dt_sec);

	}

    /// <summary>
    /// Uses the same lazy rule load as AdvanceWorldRule. It alerts the first eligible WAVE handler
    /// whose value equals the current wave's No and that has not yet been alerted or activated, and
    /// it alerts at most one per call. AdvanceWorldRule fires that rule 1 s later.
    /// </summary>
    protected void CheckWorldRuleWave(float dt_sec)
    {
        if (wRule == null)
        {
            if (!string.IsNullOrEmpty(definition.rule))
            {
                wRule = LocalDatabase.Shared.GetDefinition<WorldRuleDefinition>(definition.rule);
            }
            if (wRule != null)
            {
                foreach (WorldRuleDefinition.WorldRuleHandlerDefinition handler in wRule.handlers)
                {
                    handler.isActivated = false;
                    handler.isAlerted = false;
                    handler.elapsedTime = 0;
                }
            }
        }
        if (wRule != null)
        {
            int idx = 0;
            foreach (WorldRuleDefinition.WorldRuleHandlerDefinition handler in wRule.handlers)
            {
                if (!CheckWorldruleProb(handler, idx)) { idx++; continue; }

					if( handler.condition == WorldRuleCondition.WAVE 	&&
						handler.condval == CurrentWave.No 					&&
						handler.isActivated == false && handler.isAlerted == false )
                    {
                        SetWorldRuleDesc(handler);
                        handler.isAlerted = true;
                        break;
                    }
                idx++;
            }
        }
    }

	private void AdvanceActiveWave( float dt_sec )
	{
		// Ticks every spawn event. When all have finished, spawning is complete and the next wave
		// index is taken. An empty event list completes on the first tick, because 0 equals the
		// count.
		waveElapsedSec += dt_sec;

		int endEventCount = 0;
		foreach( BattleSpawnDefinition ev in CurrentWave.spawnEvents ) {
			ev.AdvanceTime(dt_sec);
			if( ev.IsFinished ) {
				++endEventCount;
			}
		}
		
		if( endEventCount == CurrentWave.spawnEvents.Count  ) {
			CurrentWaveState = WaveState.FINISHED_SPAWN;
			nextWaveIndex++;
		}
	}
	
	// 
	// ----- event handler -----
	//
	
	public virtual void RunOnSpawnedFoe( BattleUnit e ) {
		// Handlers run before SetStatPassive is applied to the unit.
		BattleUnitDelegate handler = OnSpawnedFoe;
		if (handler != null) handler(e);

		e.SetStatPassive ();
	}
	public virtual float GetSpawnPositionX(float offset_x) {
		// The side sign applies only to the offset term. With the front line at 3000 and offset 2,
		// LEFT gives 3000 + 1200 + 160 = 4360 and RIGHT gives 3000 + 1200 − 160 = 4040.
		float scMul = (BattleWorldManager.Shared.PlayerSide == BattleArmySide.LEFT_SIDE) ? 1f : -1f;
		float frontPos = BattleWorldManager.Shared.GetFrontLineX(BattleWorldManager.Shared.PlayerSide, null);
		return frontPos + (kFOE_SPAWN_OFFSET + offset_x*80f * scMul);
	}

    private void HandleSkipWarning()
    {
        // Only acts during BOSS_WAITING. If a BOSS_ALARM_AFTER cutscene starts, the battle is
        // paused and action blocks are made inactive until the cutscene callback restores them and
        // resumes via AfterBossVFX. Without a cutscene, the resume happens at once.
        if (CurrentRunState != RunState.BOSS_WAITING)
        {
            return;
        }
        // 로딩 연출이 사라지고 컷씬이 재생되도록
        if (CutsceneManager.Inst.TryPlay(DataCaches.LastStageId, ECUTSCENE_TIMING.BOSS_ALARM_AFTER, () =>
            {
                BattleSceneController.isPause = false;
                ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.ACTIVE;
                AfterBossVFX();
            }))
        {
            BattleSceneController.isPause = true;
            ActionBlockManager.Shared.CurrentBlockInvokeState = ActionBlockManager.BlockInvokeState.INACTIVE;
        }

        // 컷씬이 없다면 바로 재생
        else
        {
            AfterBossVFX();
        }

    }

    /// <summary>
    /// Resumes the boss wave. It restores the sister button and camera, starts a new CleansingHero
    /// list, and sets RUNNING directly without raising the run-state event. Spawn events whose id
    /// contains "DRK" use HandleEnemySpawnEventDRK, and the others use HandleEnemySpawnEvent.
    /// </summary>
    void AfterBossVFX()
    {
        SisterSkillHandler.Shared.AddSisterButton();
        MovingCamera.Shared.IsFixedPosition = false;
        CleansingHero = new List<BattleUnit>();
        currentRunState = RunState.RUNNING;
        foreach (BattleSpawnDefinition ev in CurrentWave.spawnEvents)
        {
            if (ev.SpawnID.Contains("DRK"))
            {
                ev.OnEvent += HandleEnemySpawnEventDRK;
            }
            else
            {
                ev.OnEvent += HandleEnemySpawnEvent;
            }
        }

        // 몬스터 연출 재개
        BattleUnit[] units =
            BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerSide, true).ToArray();
        foreach (BattleUnit u in units)
        {
            u.MoveRun();
        }

        if (BattleContext.Shared.sister != null)
        {
            BattleContext.Shared.sister.ResumeMove();
            BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
        }

        // From here on, every spawned foe is also passed to SetBoss, until DisposeDelegate clears
        // the event.
        OnSpawnedFoe += SetBoss;

        // Alerts any WAVE world rule for this wave, since CheckAndInitNextWave returned before
        // doing so.
        CheckWorldRuleWave(0);
    }

    protected void SetBoss(BattleUnit u)
    {
        // Registers the unit as the boss in the enemy info UI, together with the stage theme.
        EnemyInfoUIController.Shared.SetBoss(u, definition.ThemeResourceId);
    }

    private void HandleBossVFXFinished(VFXObject vfx)
    {
        HandleSkipWarning();
    }

    /// <summary>
    /// Resumes a goblin wave the way AfterBossVFX resumes a boss wave. It has no cutscene, no DRK
    /// routing and no boss registration, and it ignores the call unless the stage is still in
    /// HIDDEN_WATING.
    /// </summary>
    private void HandleHiddenVFXFinished(VFXObject vfx)
    {
        if (CurrentRunState != RunState.HIDDEN_WATING)
        {
            return;
        }

        SisterSkillHandler.Shared.AddSisterButton();

        MovingCamera.Shared.IsFixedPosition = false;
        currentRunState = RunState.RUNNING;

        foreach (BattleSpawnDefinition ev in CurrentWave.spawnEvents)
        {
            ev.OnEvent += HandleEnemySpawnEvent;
        }

        // 몬스터 연출 재개
        BattleUnit[] units =
            BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerSide, true).ToArray();
        foreach (BattleUnit u in units)
        {
            u.MoveRun();
        }

        if (BattleContext.Shared.sister != null)
        {
            BattleContext.Shared.sister.ResumeMove();
            BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
        }

        CheckWorldRuleWave(0);
    }

    /// <summary>
    /// Empty handler that the two wait states subscribe to the sister screen button.
    /// </summary>
    protected void HandleDoNothing()
    {

    }

    public void HandleWorldRuleSpawn(WorldRule wr, WorldRuleDefinition.WorldRuleHandlerDefinition handler)
    {
        // Spawns the world-rule unit through MuInterval.SetUnique. ESCORT spawns a helper on the
        // player side and DESTROY spawns a target on the player-foe side, while any other rule
        // returns without spawning. The unit is set up from the handler's character at the
        // handler's power, locked in place, and put 240 units right of the camera's right edge.
        MuInterval.SetUnique((int runcount) =>
        {
            switch (wr)
            {
                case WorldRule.ESCORT:
                    wrUnit = BattleWorldManager.Shared.SpawnUnitOnSide(null,
                                                                              BattleWorldManager.Shared.PlayerSide,
                                                                              "def.friend.helper");
                    break;
                case WorldRule.DESTROY:
                    wrUnit = BattleWorldManager.Shared.SpawnUnitOnSide(null,
                                                                              BattleWorldManager.Shared.PlayerFoeSide,
                                                                              "def.p_foe.party");
                    break;
                default:
                    return;
            }
            BattleUnitDefinition monster = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(handler.characterName);
            monster.MonsterUnitExData.level = handler.characterPower;

            wrUnit.Setup(monster, 1f);
            wrUnit.IsMoveLock = true;
            wrUnit.PosX = MovingCamera.Shared.CameraScreen.xMax + 240f;
        }, 1f, 1, false);
    }

    /// <summary>
    /// Called every frame for both girl and dog. Once the hero front line reaches the unit's x,
    /// both play rescue_after, then turn and play thankyou, then run to x 0. Both unsubscribe in
    /// the same call, so this fires once, and the context's gypsy flag is set.
    /// </summary>
    private void HandleGypsy(VillageUnit gypsy)
    {
        if (BattleWorldManager.Shared.GetFrontLineX(BattleWorldManager.Shared.PlayerSide, heroes) >= gypsy.Position.x)
        {
            VillageUnit gipsyGirl = BattleController.Shared.villageUnits[0];

            gipsyGirl.Fbx.Play("rescue_after", delegate(object param){
                gipsyGirl.FacedSide = VillageFacedSide.FACED_RIGHT;
                gipsyGirl.Fbx.Play("thankyou", delegate(object param2){
                    gipsyGirl.MoveToX(0,"run",true,1,null);
                }, null);
            }, null);

            
            
            gipsyGirl.OnAdvanceTime -= HandleGypsy;


            VillageUnit gipsyDog = BattleController.Shared.villageUnits[1];

            gipsyDog.Fbx.Play("rescue_after", delegate(object param3){
                gipsyDog.FacedSide = VillageFacedSide.FACED_RIGHT;
                gipsyDog.Fbx.Play("thankyou", delegate(object param4){
                    gipsyDog.MoveToX(0,"run",true,1,null);
                }, null);
            }, null);

            
            
            gipsyDog.OnAdvanceTime -= HandleGypsy;
            BattleContext.Shared.gypsiAppearence = true;
        }
    }
    
    void HandleEnemySpawnEventDRK(BattleSpawnDefinition e)
    {
        // Spawns only while the wave is ACTIVE. It also adds the unit to CleansingHero, which
        // AfterBossVFX created before subscribing this handler.
        if( CurrentWaveState != WaveState.ACTIVE ) {
            return;
        }
                
        ++waveEventCount;
        
        BattleUnit u = SpawnPlayerFoe(e.SpawnID, GetSpawnPositionX(e.OffsetX));
        u.AttachReward(e.Reward);
        waveUnits.Add(u);
        CleansingHero.Add(u);
        u.name = string.Format("{0}_{1}", e.SpawnID, waveEventCount);
               
        BattleCharacterDefinition monsterDef = LocalDatabase.Shared.
            GetDefinition<BattleCharacterDefinition>(e.SpawnID);
        if(monsterDef != null)
		{
			// 정보 갱신에 사용하기 위해 추가
			u.MonsterUnitExData.level = e.Level;

            // Level growth is added on top of the base stats. Level 5 with growthHp 20 adds 80 max
            // HP, and level 1 adds nothing. HP is then refilled to the new maximum.
            u.BaseProps.attackDamage += (e.Level - 1) * monsterDef.growthAttackDamage;
			u.BaseProps.pureAtkDmg = u.BaseProps.attackDamage;

            u.BaseProps.maxHp += (e.Level - 1) * monsterDef.growthHp;
            u.BaseProps.defense += (e.Level - 1) * monsterDef.growthDefense;
            u.BaseProps.resist += (e.Level - 1) * monsterDef.growthResist;
            
            u.CurrentHp = u.MaxHP;
			u.BaseProps.pureMaxHP = u.MaxHP;
            u.UpdateHpVisual();
        }
        
        u.MoveRun();
        u.IsMoveLock = e.isMoveLock;
        
        RunOnSpawnedFoe(u);
    }

    void HandleEnemySpawnEvent( BattleSpawnDefinition e )
    {
        // Ignores spawn events that fire outside the ACTIVE state.
        if( CurrentWaveState != WaveState.ACTIVE ) {
            return;
        }
                

        
        ++waveEventCount;
        
        BattleUnit u = SpawnPlayerFoe(e.SpawnID, GetSpawnPositionX(e.OffsetX));
        u.AttachReward(e.Reward);
        waveUnits.Add(u);
        // Names the unit by spawn id and running count, so the third spawn of an id is named with
        // the suffix _3.
        u.name = string.Format("{0}_{1}", e.SpawnID, waveEventCount);
               
        BattleCharacterDefinition monsterDef = LocalDatabase.Shared.
            GetDefinition<BattleCharacterDefinition>(e.SpawnID);
        if(monsterDef != null)
		{
			// 정보 갱신에 사용하기 위해 추가
			u.MonsterUnitExData.level = e.Level;

            // Applies the same per-level stat growth as the DRK handler.
            u.BaseProps.attackDamage += (e.Level - 1) * monsterDef.growthAttackDamage;
			u.BaseProps.pureAtkDmg = u.BaseProps.attackDamage;

            u.BaseProps.maxHp += (e.Level - 1) * monsterDef.growthHp;
            u.BaseProps.defense += (e.Level - 1) * monsterDef.growthDefense;
            u.BaseProps.resist += (e.Level - 1) * monsterDef.growthResist;
            
            u.CurrentHp = u.MaxHP;
			u.BaseProps.pureMaxHP = u.MaxHP;
            u.UpdateHpVisual();
        }
        
        u.MoveRun();
        u.IsMoveLock = e.isMoveLock;

        RunOnSpawnedFoe(u);

        // In dungeon stages with point drops, units spawned during the final wave are also
        // collected in CleansingHero, and the list is created if needed.
        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon && PointDropData.GetIsPointDropable(this.definition.Chapter.ID, this.definition.ID) && IsFinalWave)
        {
            if (CleansingHero == null)
            {
                CleansingHero = new List<BattleUnit>();
            }
            
            CleansingHero.Add(u);
        }
    }
	
	/// <summary>
	/// Units collected by the DRK handler and by the dungeon final-wave path. AfterBossVFX replaces
	/// it with a new empty list.
	/// </summary>
	public List<BattleUnit> CleansingHero; 
}

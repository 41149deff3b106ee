/*
 * Runs one battle as a single shared controller. Create builds the instance with its own
 * TimeManager. Run subscribes to stage and world events once, re-subscribes the fever and
 * action-block handlers, and steps the state from START to READY_STAGE. AdvanceTime is the
 * per-frame tick: it advances the TimeManager, sets Time.timeScale, then passes the frame delta to
 * the flow manager, context, gold drop, camera and fever code. Wave events from the stage manager
 * set the horizontal move-lock bounds that units and the camera read. Purge disposes the instance
 * and clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LANDERA;
using Debug = UnityEngine.Debug;
using Resources = LANDERA.Resources;
using LANDERA.Multi;

public class TWController : BattleController
{
        private const float kFEVER_BLOCK_SPAWN_DELAY_SEC = 0.3f;
        private const int kFEVER_BLOCK_GAIN_COUNT = 8;

        /// <summary>
        /// Holds the single instance. Create fills it only when it is null, so repeated Create
        /// calls keep the first controller until Purge disposes it and nulls the field.
        /// </summary>
        private static TWController _shared = null;
        public static TWController Shared {
            get { return _shared; }
        }
        public static void Create() {
            if(_shared == null) {
                _shared = new TWController();
            }
        }
        /// <summary>
        /// When no instance exists this only leaves the field null, so calling it twice does not
        /// dispose twice.
        /// </summary>
        public static void Purge() {
            if(_shared != null) {
                _shared.Dispose();
            }
            _shared = null;
        }
        public TWController() {
            TimeManager = new TimeManager();
        }
        /// <summary>
        /// The setter drops the old reference before storing the new one; Dispose uses it with null
        /// to release the manager.
        /// </summary>
        public override TimeManager TimeManager {
            get { return timeManager; }
            protected set {
                if(timeManager != null) {
                    timeManager = null;
                }
                timeManager = value;
            }
        }
        /// <summary>
        /// World and Context forward to shared singletons, so every controller instance reads and
        /// changes the same world and context.
        /// </summary>
        public TWWorldManager World {
			get { return TWWorldManager.Shared; }
		}
		public TWContext Context {
			get { return TWContext.Shared; }
		}
        public override BattleStageDefinition StageDefinition {
            get { return BattleFlowManager.Shared.StageManager.Definition; }
        }
        public override void RunOnChangedState(BattleController con, BattleController.State newstate, BattleController.State oldstate) {
            base.RunOnChangedState(con, newstate, oldstate);
        }
        /// <summary>
        /// The world's run state is rewritten on every assignment: PAUSE maps to PAUSE and any
        /// other state to RUNNING. The change callback and log fire only when the value differs, so
        /// assigning PAUSE twice raises one notification.
        /// </summary>
        public override BattleController.State CurrentState {
            get {
                return currentState;
            }
            set {
                State prev = currentState;
                currentState = value;

                switch(CurrentState) {
                    case State.PAUSE:
                        World.CurrentRunState = BattleWorldManager.RunState.PAUSE;
                        break;
                    default:
                        World.CurrentRunState = BattleWorldManager.RunState.RUNNING;
                        break;
                }

                if(prev != currentState) {
                    RunOnChangedState(this, CurrentState, prev);
				    Debug.Log("Current State : " + CurrentState);
                }
            }
        }
        /// <summary>
        /// Only RESULT_READY, RESULT and FINISHED count as finished.
        /// </summary>
        public override bool IsBattleFinished {
            get {
                switch(CurrentState) {
                    case State.RESULT_READY:
                    case State.RESULT:
                    case State.FINISHED:
                        return true;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Each removal is wrapped in a catch that discards any exception, so teardown continues
        /// even if the flow manager or its stage manager cannot be reached.
        /// </summary>
        protected override void Dispose() {
            TimeManager = null;

            try {
                TWFlowManager.Shared.StageManager.OnChangedWaveState -= StageManager_OnChangedWaveState;
                TWFlowManager.Shared.StageManager.OnLastWaveFoeDieing -= StageManager_OnLastWaveFoeDieing;
                TWFlowManager.Shared.StageManager.OnSpawnedFoe -= StageManager_OnSpawnedFoe;
            }
            catch {
            }
        }

        /// <summary>
        /// isInit makes the stage and world subscriptions happen once per instance, although Reset
        /// calls Run again.
        /// </summary>
        protected override void OnetimeInit() {
            if(isInit) {
                return;
            }
            isInit = true;
            OnetimeInitDelegate();
            
            World.OnAddedUnit += HandleBattleWorld_OnAddedUnit;
            World.OnRemovedUnit += HandleBattleWorld_OnRemovedUnit;
        }
        protected override void OnetimeInitDelegate() {
            TWFlowManager.Shared.StageManager.OnChangedWaveState += StageManager_OnChangedWaveState;
            TWFlowManager.Shared.StageManager.OnLastWaveFoeDieing += StageManager_OnLastWaveFoeDieing;
            TWFlowManager.Shared.StageManager.OnSpawnedFoe += StageManager_OnSpawnedFoe;
        }
        /// <summary>
        /// Context and flow manager are initialised before the state becomes START, and the flow
        /// manager runs between START and READY_STAGE, so START listeners see freshly initialised
        /// shared state.
        /// </summary>
        public override void Run() {
            OnetimeInit();

            Context.Init();
            BattleFlowManager.Shared.Init();

            CurrentState = State.START;
            BattleFlowManager.Shared.Run();

            // These subscriptions happen on every Run; each handler is removed first so a Reset
            // keeps a single copy.
            Context.OnChangedFeverState -= HandleContext_OnChangedFeverState;
            Context.OnChangedFeverState += HandleContext_OnChangedFeverState;
            ActionBlockManager.Shared.OnActionBlockInvoke -= HandleActionBlockManager_OnActionBlockInvokeInFever;
            ActionBlockManager.Shared.OnActionBlockInvoke += HandleActionBlockManager_OnActionBlockInvokeInFever;

			CurrentState = State.READY_STAGE;
        }
        /// <summary>
        /// FINISHED is set before the world is cleared. Run then moves the state through START to
        /// READY_STAGE again.
        /// </summary>
        public override void Reset() {
            CurrentState = State.FINISHED;
            
            World.Reset();
			
			Run();
        }
        public override void RunOnAdvanceTime(float e) {
            base.RunOnAdvanceTime(e);
        }
        /// <summary>
        /// The TimeManager gets the delta divided by timeScale: 0.032 s at a timeScale of 2 becomes
        /// 0.016 s.
        /// </summary>
        public override void AdvanceTime(float dt_sec) {

			float prev = dt_sec;
			if(TimeManager != null) {

				// Skipping a timeScale of zero avoids a division by zero, and it also freezes the
				// TimeManager for every frame while the game is paused.
				if ( Time.timeScale > 0f )
					TimeManager.AdvanceTime(prev * (1f / Time.timeScale));

                // 매치 중 상대의 문제 발생으로 전투가 종료될 때까지 일시정지
                if (MatchInfo.Inst.State == MatchInfo.ESTATE.Disconnected &&
                    MatchInfo.Inst.Reason == MatchInfo.EDISCONNECT_REASON.Timeout &&
                    MultiManager.Datas.isMyFinished == false)
                {
                    // Setting PAUSE also pauses the world's run state and stops the camera update
                    // below.
                    Time.timeScale = 0f;
                    CurrentState = State.PAUSE;

                    // 상대와 연결이 끊어져 대기하다 사라진 곳으로 이동하기 위한 버튼...
                    if (!_onPopup)
                    {
                        GameObject popup = UnityEngine.Object.Instantiate(Resources.Load("Battle/BattleError")) as GameObject;
                        BattleErrorUI error = popup.GetComponent<BattleErrorUI>();
                        error.Set("TEXT_RECONNECT_IN_LOBBY_TITLE", "TEXT_RECONNECT_IN_LOBBY_DESC", "TEXT_BUTTON_CHECK");
                        _onPopup = true;
                    }
                }
                else
                {
				    // Outside the disconnect case the multiplier is re-applied every frame,
				    // replacing any timeScale set elsewhere since the last tick.
				    Time.timeScale = TimeManager.TimeMultiplier;
				}

				// Downstream systems get the frame delta as it arrives, already scaled by timeScale,
				// which is the game speed multiplier; at a multiplier of 2, it is 0.032 s.
			}

			// These systems receive dt_sec as passed in, not the value divided by timeScale that
			// the TimeManager got.
			if(TWFlowManager.Shared != null) {
				TWFlowManager.Shared.AdvanceTime(dt_sec);
			}
			if( Context != null ) {
				Context.AdvanceTime(dt_sec);
			}
			AdvanceDropGold(dt_sec);

            // The camera target is re-read each frame as the player's front-line unit.
            if(MovingCamera.Shared != null && CurrentState != State.PAUSE) {
                MovingCamera.Shared.TargetUnit = World.GetFrontLineUnit(World.PlayerSide);
                MovingCamera.Shared.AdvanceTime(dt_sec);
            }

			// RunOnAdvanceTime goes last, so base listeners see the state after this frame's
			// updates.
			AdvanceFever ( dt_sec );
            RunOnAdvanceTime(dt_sec);
        }

        public override float MoveLockMinX {
            get { return moveLockMinX; }
        }
        public override float MoveLockMaxX {
            get { return moveLockMaxX; }
        }
        /// <summary>
        /// Each unit recomputes its battlefield position state after every assignment, so the lock
        /// bounds must be set before this runs.
        /// </summary>
        public override bool IsBattleFieldLocked {
            get { return isBattleFieldLocked; }
            protected set {
                isBattleFieldLocked = value;

                

                foreach(var u in World.GetAllUnits()) {
                    u.MoveManager.UpdateBattleFieldPositionState();
                }
            }
        }
        /// <summary>
        /// On ACTIVE, bounds come from the back-line units. A player back unit at 500 gives a
        /// minimum of 500-1200+80 = -620, and an enemy back unit at 3000 gives a maximum of 4280.
        /// Without those units, the camera at 1000 gives 40 and 2200. FINISHED_WAVE unlocks; other
        /// wave states are ignored.
        /// </summary>
        private void StageManager_OnChangedWaveState(BattleStageManager.WaveState wstate) {
            switch(wstate) {
                case BattleStageManager.WaveState.ACTIVE:

                    BattleUnit playerBackUnit = BattleWorldManager.Shared.GetBackLineUnit(BattleWorldManager.Shared.PlayerSide);
                    if(playerBackUnit != null) {
                        moveLockMinX = playerBackUnit.PosX - 1200 + 80;
                    }
                    else {
                        moveLockMinX = MovingCamera.Shared.Position.x - 960;
                    }

                    BattleUnit enemyBackUnit = BattleWorldManager.Shared.GetBackLineUnit(BattleWorldManager.Shared.PlayerFoeSide);
                    if(enemyBackUnit != null) {
                        moveLockMaxX = enemyBackUnit.PosX + 1200 + 80;
                    }
                    else {
                        moveLockMaxX = MovingCamera.Shared.Position.x + 1200;
                    }

                    UpdateDebugFieldLockSprite();
                    IsBattleFieldLocked = true;
                    break;
                case BattleStageManager.WaveState.FINISHED_WAVE:
                    IsBattleFieldLocked = false;
                    break;
            }
        }

        private void HideDebugFieldLockSprite() {
        }
        private void UpdateDebugFieldLockSprite() {
        }

        /// <summary>
        /// Half the view width is kept inside the bounds. A view 1920 wide with bounds -620..4280
        /// limits the camera centre to 340..3320.
        /// </summary>
        private void UpdateCameraLock() {
            float d = ScreenHelper.Shared.CameraViewSize.x / 2f;
            MovingCamera.Shared.LockCamera(MoveLockMinX + d, MoveLockMaxX - d);
        }

        /// <summary>
        /// Bounds widen to 0..100000 and the camera's maximum X follows the new upper bound.
        /// </summary>
        private void StageManager_OnLastWaveFoeDieing() {
            moveLockMinX = 0f;
            moveLockMaxX = 100000f;
            MovingCamera.Shared.Unlock();

            MovingCamera.Shared.MaxCameraPosX = MoveLockMaxX;
        }

        /// <summary>
        /// While locked, the upper bound can only grow. A foe at 4000 with a collider 50 wide and
        /// ArmySideDirectionValue -1 gives 4000+100 = 4100, which replaces a smaller maximum; the
        /// camera lock and the foe's position state are then recomputed.
        /// </summary>
        private void StageManager_OnSpawnedFoe(BattleUnit u) {

            if(IsBattleFieldLocked) {
                
                float newcandmove = u.PosX + -u.ArmySideDirectionValue * u.BodyCollider.size.x * 2f;
                if(moveLockMaxX < newcandmove) {
                    moveLockMaxX = newcandmove;
                }

                UpdateDebugFieldLockSprite();
                UpdateCameraLock();

                u.MoveManager.UpdateBattleFieldPositionState();

            }
        }
		
		/// <summary>
		/// FEVER starts the visuals and adds the goddess RP gain from the settings to the guardian
		/// gauge; FEVERFINISHED ends the fever; other states are ignored.
		/// </summary>
		private void HandleContext_OnChangedFeverState (BattleContext.FeverState state)
		{
			switch( state ){
			
			// 피버 타임 끝남...
			case BattleContext.FeverState.FEVERFINISHED:
				HandleFeverEnded();
				break;
			case BattleContext.FeverState.FEVER:
				HandleFeverBegan();
				TWContext.Shared.GuardianChargeGauge += BattleSettingData.Shared.guardianSetting.rp_gainGoddess;
				break;
			}
			
		}

        /// <summary>
        /// The sprite is found by name each time, and both the move and the sprite change are
        /// skipped when the object or its tk2dSprite component is missing.
        /// </summary>
        private void HandleFeverBegan() {

			GameObject feverartif = GameObject.Find("sprFever");
			if(feverartif != null) {
				
				feverartif.SetLocalY(0);
				
				tk2dSprite tss = feverartif.GetComponent<tk2dSprite>();
				if(tss != null) {
					
					tss.SetSprite(5);
					
				}
			}

            // The per-fever record of block invocations is emptied at every fever start.
            blockInvokesInFever.Clear();
        }

        protected void AdvanceFever(float dt_sec) {
        }

        private void HandleActionBlockManager_OnActionBlockInvokeInFever(ActionBlockType type, int subtype, int level) {

        }

        /// <summary>
        /// The context performs the actual shutdown of the fever.
        /// </summary>
        private void HandleFeverEnded() {
            Context.FinishFever();
        }

        /// <summary>
        /// Every unit added to the world gets both death handlers attached.
        /// </summary>
        private void HandleBattleWorld_OnAddedUnit(BattleUnit u) {
            u.OnBeganDead += HandleUnitBeganDead;
            u.OnEndedDead += HandleUnitEndedDead;
        }
        private void HandleBattleWorld_OnRemovedUnit(BattleUnit u) {
        }
        private void HandleUnitBeganDead(BattleUnit u) {
            if(u.ArmySide == World.PlayerSide) {
            }
            else if(u.ArmySide == World.PlayerFoeSide) {
            }
        }
        private void HandleUnitEndedDead(BattleUnit u) {
            if(u.ArmySide == World.PlayerSide) {
            }
            else if(u.ArmySide == World.PlayerFoeSide) {
            }
        }
        private bool _onPopup = false;
        private FeverModeVisualController feverVis;
        /// <summary>
        /// Emptied at each fever start by HandleFeverBegan.
        /// </summary>
        private List<int> blockInvokesInFever = new List<int>();
}

/*
 * Runs the practice battle world. Awake sets a single shared instance, the player side and the
 * depth of each layer. Start registers with the scene object manager, points the static projectile
 * and VFX groups at this world's layers and builds the pools. AdvanceTime does nothing unless the
 * run state is RUNNING. Otherwise it ticks number printers, VFX, projectiles, skill runners, drops
 * and units, then the background, UI, base hook and slide effects. Units join through AddUnit,
 * which subscribes to their death events and restacks depth. Death handling removes units and
 * raises the all-dead events, and destroyed units go back to their pool or are disposed.
 */
using UnityEngine;

using System;




using System.Collections.Generic;

using JsonFx.Json;




public class PracticeWorldManager : BattleWorldManager
    {
        //
        // static
        //
        static PracticeWorldManager _shared = null;
        public static PracticeWorldManager Shared {
            get { return _shared; }
        }

        //
        // prop
        //
        public override Transform WorldRootLayer {
            // The world root is the parent of the unit layer.
            get { return this.tmLayerBattleUnit.parent; }
        }

        public override BattleWorldManager.RunState CurrentRunState {
			get {
				return this.currentRunState;

			}
			set {
				this.currentRunState = value;
			}
		}

        #region MONO_BEHAVIOUR
        //
        // MonoBehaviour
        //
        void Awake() {
            if (_shared != null) {
                throw new Exception();
            }
            _shared = this;

            // PlayerFoeSide is derived from this side, so the player's foes are on the right.
            this.PlayerSide = BattleArmySide.LEFT_SIDE;
            
			// Gives units, VFX, projectiles and background separate depths; UpdateUnitZ later sets
			// per-unit Z within the unit layer.
			this.tmLayerBattleUnit.SetLocalZ(0f);
			this.tmLayerVfx.SetLocalZ(-150f);
            this.tmLayerProjectile.SetLocalZ(0f);
            this.tmLayerBg.SetLocalZ(1000f);
        }
        
        void Start() {
            RegisterToSceneSharedObjectManager();

            // These groups are static, so projectiles and VFX created after this point are
            // parented under this world's layers.
            SkillProjectile.tmProjectileGroup = tmLayerProjectile;
            VFXObject.tmVFXGroup = tmLayerVfx;
            slideEffectManager = new SlideEffectManager();
			
            InitPool();
        }

		public override void RunOnAdvanceTime(float e)
		{
			base.RunOnAdvanceTime(e);
		}



        public override void AdvanceTime(float dt_sec) {
            if (CurrentRunState != RunState.RUNNING) return;

			// Iterates a copy, so printers that change the pool's active list while advancing do
			// not disturb the loop.
			List<BattleEffectNumericPrinter> ActiveList = BattleEffectNumericPrinter.pool.ActiveList.Clone();
			
			foreach( BattleEffectNumericPrinter e in ActiveList)
			{
				e.AdvanceTime(dt_sec);
			}

			VFXObject.AdvanceVFXs(dt_sec);
            SkillProjectile.AdvanceSkillProjectiles(dt_sec);
            CharacterSkillRunner.AdvanceSkillRunner(dt_sec);
            BattleDropItem.AdvanceActiveItems(dt_sec);
            AdvanceUnit(dt_sec);

            if (ParallaxBgManager.Shared != null)
                ParallaxBgManager.Shared.AdvanceTime(dt_sec);
            if (BattleUiManager.Shared != null)
                BattleUiManager.Shared.AdvanceTime(dt_sec);

			RunOnAdvanceTime(dt_sec);

			if( slideEffectManager != null)
				slideEffectManager.AdvanceTime(dt_sec);
        }

        void OnDestroy() {
            // Static runners, projectiles, VFX and drops are cleared before Dispose and
            // DisposePool.
            CharacterSkillRunner.ClearAll();
            SkillProjectile.ClearAll();
            VFXObject.ClearAll();
            BattleDropItem.ClearActiveItems();
            Dispose();
            DisposePool();
        }

        protected override void Dispose() {
            base.Dispose();
            _shared = null;
        }

        #endregion MONO_BEHAVIOUR


        //
        // method PLAY
        //
        public override void Run() {
            CurrentRunState = RunState.RUNNING;
        }
        
        public override void Reset() {
            // Passes through UNKNOWN, destroys every unit, then goes straight back to RUNNING
            // through Run.
            CurrentRunState = RunState.UNKNOWN;
            ClearAllUnits();
            Run();
        }


        #region UNIT_CONTROL
        //
        // UNIT
        //
        public override BattleArmySide PlayerFoeSide {
			get {
				return ( PlayerSide == BattleArmySide.LEFT_SIDE )? BattleArmySide.RIGHT_SIDE : BattleArmySide.LEFT_SIDE;
			}
		}

        public override List<BattleUnit> Units {
            get { return units; }
        }

        public override BattleUnit Friend {
            get { return friend ; }
            set { friend = value; }
        }

        public override bool IsPlayerSide(BattleUnit u) {
            return ( u.ArmySide == this.PlayerSide );
        }

        public override void ClearDeads() {
            // iter moves forward only when a unit is kept. For example, with [alive, dead monster,
            // alive], step 1 removes index 1, and step 2 reads the unit that has shifted into
            // index 1. Only dead monsters are removed.
            int units_count = units.Count;
            int i = 0;
            int iter = 0;

            for (i = 0; i < units_count; ++i) {
                BattleUnit u = units[iter];

                if ((u.IsAlive == false) && (u.IsMonster == true)) {
                    units.RemoveAt(iter);
                    DestroyUnit(u);
                } else {
                    iter += 1;
                }
            }
        }

        public override void RunOnAddedUnit(BattleUnit e)
		{
			base.RunOnAddedUnit(e);
		}

        public override void RunOnRemovedUnit(BattleUnit e)
		{
			base.RunOnRemovedUnit(e);
		}

        public override void AddUnit(BattleUnit u) {
            // A unit already in the list is ignored, which keeps its death handlers from being
            // added twice.
            if (units.Contains(u) == true) return;

            u.OnBeganDead += HandleUnitBeganDead;
        	u.OnEndedDead += HandleUnitEndedDead;

            u.transform.parent = tmLayerBattleUnit;
            u.transform.Reset();

            units.Add(u);
            UpdateUnitZ();

			RunOnAddedUnit(u);
        }

        public override void RemoveUnit(BattleUnit u) {
            units.Remove(u);
            UpdateUnitZ();

			RunOnRemovedUnit(u);
        }

        /// <summary>
        /// Sets depth in list order. Living left units get -150, -50, 50 and so on, and living
        /// right units get -100, 0, 100. Dead left units start at 250 and dead right units at 200,
        /// each stepping by 50.
        /// </summary>
        public override void UpdateUnitZ() {
            float left_z = -150f,
				  right_z = -100f,
                  deads_left_z = 400f + left_z,
                  deads_right_z = 300f + right_z;

            foreach (BattleUnit u in units) {
                switch (u.ArmySide) {
                    case BattleArmySide.LEFT_SIDE :
                        if (u.IsDead == false) {
                            u.Z = left_z;
                            left_z += 100f;
                        } else {
                            u.Z = deads_left_z;
                            deads_left_z += 50f;
                        }
                        break;

                    case BattleArmySide.RIGHT_SIDE :
                        if (u.IsDead == false) {
                            u.Z = right_z;
                            right_z += 100f;
                        } else {
                            u.Z = deads_right_z;
                            deads_right_z += 50f;
                        }
                        break;
                }
            }
        }

        public override BattleUnit SpawnUnitOnSide(BattleUnit u, BattleArmySide side, string party_id) {
            // With no unit given, a new one is created and then assigned the requested side.
            if (u == null) u = BattleUnit.New(BattleArmySide.UNKNOWN);
            u.ArmySide = side;
            u.PartyID = party_id;

            float x = 0f;
            switch (side) {
                case BattleArmySide.LEFT_SIDE : x = ScreenHelper.Shared.CameraScreenLeft; break;
                case BattleArmySide.RIGHT_SIDE : x = ScreenHelper.Shared.CameraScreenRight; break;
            }
			
            // Units enter at the screen edge for their side, at a fixed height of -152.
            u.Position = new Vector2(x, -152f);
            
            AddUnit(u);

            return u;
        }
        #endregion UNIT_CONTROL

		#region EVENT
		public override void RunOnAllPlayerDead()
		{
			base.RunOnAllPlayerDead();
		}
		
		public override void RunOnAllPlayerFoeDead()
		{
			base.RunOnAllPlayerFoeDead();
		}



		public override void RunOnDeadPlayerUnit(BattleUnit e)
		{
			base.RunOnDeadPlayerUnit(e);
		}
		
		public override void RunOnDeadPlayerFoeUnit(BattleUnit e)
		{
			base.RunOnDeadPlayerFoeUnit(e);
		}
		#endregion EVENT



        private void AdvanceUnit(float dt_sec) {
            // Iterates an array copy because units are removed from the list inside the loop.
            BattleUnit[] array_temp = this.units.ToArray();

            foreach (BattleUnit u in array_temp) {
                if (u.IsDead == false) {
                    u.AdvanceTime(dt_sec);
                }
                if (u.ShouldDestroy == true)
                {
	                // A player-side unit is destroyed only when ownerUniqueID is not -1; any other
	                // unit is always destroyed once it should be.
	                if ( this.IsPlayerSide(u) == true ) {
	                    if (u.ownerUniqueID != -1) {
	                        units.Remove(u);
	                        DestroyUnit(u);
	                    }
	                } else {
	                    units.Remove(u);
	                    DestroyUnit(u);
	                }
				}
            }

            CalculateHeightOfHPGuage();
        }
		
		private void DestroyUnit(BattleUnit u) {
            GameObjectPoolItem pool_item = null;
            pool_item = u.gameObject.GetPoolItem();
            // Pooled units are released back to their pool; only units without a pool item are
            // disposed.
            if (pool_item != null) {
                pool_item.Release();
            } else {
                u.Dispose();
            }
        }

        private void ClearAllUnits() {
            // Destroys every unit, then empties the list in one step.
            for (int i = 0, iend = units.Count; i < iend; ++i) {
                BattleUnit u = units[i];
                DestroyUnit(u);
            }
            units.Clear();
        }

		public override void RunOnBeganUnitDead(BattleUnit e)
		{
			base.RunOnBeganUnitDead(e);
		}

        private void HandleUnitBeganDead(BattleUnit u) {
            // The death sound plays only when the definition has a key.
            if (u.CharacterDefinition.deadSfxKey != null) {
                AudioManager.Shared.Play(u.CharacterDefinition.deadSfxKey);
            }

			RunOnBeganUnitDead(u);
        }

        private void HandleUnitEndedDead(BattleUnit u) {
            UpdateUnitZ();
            if (this.IsPlayerSide(u) == true) {
                int remainUnits = 0;

                // Counts living heroes that are not enemies before removing the unit. A count of
                // zero fades the BGM and raises the all-player-dead event.
                foreach (BattleUnit unit in this.units) {
                    if (unit.IsDead == false && unit.IsHero == true && unit.isEnemy == false) {
                        remainUnits += 1;
                    }
                }
                units.Remove(u);
				RunOnDeadPlayerUnit(u);

                Debug.Log("non_dead_units : " + remainUnits.ToString());
                if (remainUnits == 0) {
                    AudioContext bgm = AudioManager.Shared.GetBGM();
                    if (bgm != null) {
                        bgm.FadeOut(BattleSettingData.Shared.BattleBgmFadeoutDurationSec);
                    }
					RunOnAllPlayerDead();
                }
            } else {
				RunOnDeadPlayerFoeUnit(u);

                // The foe-side event fires when GetUnits with true returns no foe units.
                int non_dead_player_foe_unit_count = this.GetUnits(this.PlayerFoeSide, true).Count;
                if (non_dead_player_foe_unit_count == 0) {
					RunOnAllPlayerFoeDead();
                }
            }
        }

        public override void RegisterToSceneSharedObjectManager() {
            SceneSharedObjectManager.Register(this);
        }

        public override void DisposeSharedObject() {
            // Only clears the singleton reference; the units and pools are left as they are.
            _shared = null;
        }






    }

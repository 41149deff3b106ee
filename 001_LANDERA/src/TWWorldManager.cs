/*
 * Runs the battle world for this mode: it owns the unit list, steps every battle subsystem on each
 * tick, assigns draw depths and decides when either side has lost. Awake allows only one instance
 * and places the layers; Start points projectiles and VFX at those layers and builds the effect
 * pools, which OnDestroy clears again. AdvanceTime drives effects, projectiles, units, background
 * and UI in a fixed order, and while the battle is running, paused or ready for its result it
 * periodically sends the accumulated battle effects and a party sync over RPC. Units enter through
 * AddUnit or SpawnUnitOnSide, which hook their death events so HandleUnitEndedDead can fire the
 * all-dead callbacks.
 */
using System;
using System.Collections.Generic;
using LANDERA.Multi;
using UnityEngine;


public class TWWorldManager : BattleWorldManager {

    static TWWorldManager _shared = null;
    public static TWWorldManager Shared
    {
        get { return _shared; }
    }
    public override Transform WorldRootLayer
    {
        get { return tmLayerBattleUnit.parent; }
    }
    public override RunState CurrentRunState
    {
        get { return currentRunState; }
        set { currentRunState = value; }
    }

    public event VoidDelegate OnGoNextOwnParty;

    public static EMULTI_GAMETYPE GameType;

    void Awake() {
        // A second instance throws if it wakes before the first has been disposed and has cleared
        // _shared.
        if (_shared != null) { throw new Exception(); }
        _shared = this;

        this.PlayerSide = BattleArmySide.LEFT_SIDE;
        // Units and projectiles sit at Z 0, VFX is pulled to -150 and the background pushed back
        // to 1000.
        tmLayerBattleUnit.SetLocalZ(0.0f);
        tmLayerVfx.SetLocalZ(-150.0f);
        tmLayerProjectile.SetLocalZ(0.0f);
        tmLayerBg.SetLocalZ(1000.0f);
    }

    void Start() {
        this.RegisterToSceneSharedObjectManager();
        // These static groups are where projectiles and VFX created elsewhere get parented.
        SkillProjectile.tmProjectileGroup = this.tmLayerProjectile;
        VFXObject.tmVFXGroup = this.tmLayerVfx;
        this.slideEffectManager = new SlideEffectManager();
        this.InitPool();
        this.InitGPPool();
        BattleSettingData.Shared.damage_revise_time = 1.0f;
    }

    public override void RunOnAdvanceTime(float e) {
        base.RunOnAdvanceTime(e);
    }
    public override void AdvanceTime(float dt_sec) {
        // UNKNOWN is the state Reset passes through; nothing advances while in it.
        if (this.CurrentRunState == RunState.UNKNOWN) { return; }

        // Iterating over a clone lets printers leave the active list during their own AdvanceTime
        // without breaking the loop.
        List<BattleEffectNumericPrinter> printers = BattleEffectNumericPrinter.pool.ActiveList.Clone();
        foreach (BattleEffectNumericPrinter o in printers) {
            o.AdvanceTime(dt_sec);
        }

        List<GPEffect> gpEffects = GPEffect.pool.ActiveList.Clone();
        foreach (GPEffect o in gpEffects) {
            o.AdvanceTime(dt_sec);
        }

        VFXObject.AdvanceVFXs(dt_sec);
        SkillProjectile.AdvanceSkillProjectiles(dt_sec);
        CharacterSkillRunner.AdvanceSkillRunner(dt_sec);
        BattleDropItem.AdvanceActiveItems(dt_sec);
        this.AdvanceUnit(dt_sec);
        if (ParallaxBgManager.Shared != null) { ParallaxBgManager.Shared.AdvanceTime(dt_sec); }
        if (BattleUiManager.Shared != null) { BattleUiManager.Shared.AdvanceTime(dt_sec); }
        this.RunOnAdvanceTime(dt_sec);

        if (this.slideEffectManager != null) { this.slideEffectManager.AdvanceTime(dt_sec); }

        // Network messages are only processed in the running, paused and result-ready controller
        // states.
        if (TWController.Shared.CurrentState == BattleController.State.RUNNING || TWController.Shared.CurrentState == BattleController.State.PAUSE
            || TWController.Shared.CurrentState == BattleController.State.RESULT_READY)
            this.AdvanceMessages(dt_sec);
    }
    void OnDestroy() {
        CharacterSkillRunner.ClearAll();
        SkillProjectile.ClearAll();
        VFXObject.ClearAll();
        BattleDropItem.ClearActiveItems();
        this.Dispose();
        this.DisposePool();
        this.DisposeGPPool();
    }
    protected override void Dispose() {
        base.Dispose();
        _shared = null;
    }

    private void InitGPPool() {
        // The pool is created only when absent, but the create handler is replaced on every call.
        if (GPEffect.pool == null) { GPEffect.pool = new SimplePool<GPEffect>(); }
        GPEffect.pool.createHandler = delegate() {
            // New effects are loaded from Resources, parented under the UI VFX layer and kept
            // inactive until they are used.
            GameObject o = (GameObject)GameObject.Instantiate(Resources.Load("Battle/GPEffect"));
            {
                o.transform.parent = tmLayerUiVfx;
                o.SetDeactive();
            }
            GPEffect w = o.GetComponent<GPEffect>();
            return w;
        };
        GPEffect.pool.PreparePool(100);
    }
    private void DisposeGPPool() {
        // The pool is nulled so the next InitGPPool builds a fresh one.
        GPEffect.pool.PoolClearGameObject();
        GPEffect.pool = null;
    }


    public override void Run() {
        this.CurrentRunState = RunState.RUNNING;
    }
    /// <summary>
    /// Moves to UNKNOWN, destroys and forgets every unit, then returns straight to RUNNING through
    /// Run.
    /// </summary>
    public override void Reset() {
        this.CurrentRunState = RunState.UNKNOWN;
        this.ClearAllUnits();
        this.Run();
    }
    public override BattleArmySide PlayerFoeSide {
        get {
            // Any side other than LEFT_SIDE, UNKNOWN included, yields LEFT_SIDE as the foe.
            if (this.PlayerSide == BattleArmySide.LEFT_SIDE) { return BattleArmySide.RIGHT_SIDE; }
            return BattleArmySide.LEFT_SIDE;
        }
    }
    public override List<BattleUnit> Units {
        get { return this.units; }
    }
    public override BattleUnit Friend {
        get {
            return this.friend;
        }
        set {
            this.friend = value;
        }
    }

    float battletime = 0f;

    public override bool IsPlayerSide(BattleUnit u) {
        return u.ArmySide == this.PlayerSide;
    }
    /// <summary>
    /// Only dead monsters are removed. j stays put after a removal so the shifted element is
    /// checked next: for [deadMonster, hero, deadMonster], passes remove index 0, keep the hero,
    /// then remove index 1, leaving [hero].
    /// </summary>
    public override void ClearDeads() {
        int count = units.Count;
        int j = 0;
        int i = j;
        for (i = j; i < count; i++) {
            BattleUnit u = units[j];
            if (!u.IsAlive && u.IsMonster) {
                units.RemoveAt(j);
                this.DestroyUnit(u);
            } else {
                j++;
            }
        }
    }

    public override void RunOnAddedUnit(BattleUnit e) {
        base.RunOnAddedUnit(e);
    }
    public override void RunOnRemovedUnit(BattleUnit e) {
        base.RunOnRemovedUnit(e);
    }
    public override void AddUnit(BattleUnit u) {
        // Duplicates are ignored, so death handlers are never hooked twice for the same unit.
        if (units.Contains(u)) { return; }
        u.OnBeganDead += this.HandleUnitBeganDead;
        u.OnEndedDead += this.HandleUnitEndedDead;
        u.transform.parent = this.tmLayerBattleUnit;
        // The unit is reparented to the unit layer and its local transform reset before its depth
        // is assigned.
        u.transform.Reset();
        this.units.Add(u);
        this.UpdateUnitZ();
        this.RunOnAddedUnit(u);
    }
    public override void RemoveUnit(BattleUnit u) {
        this.units.Remove(u);
        this.UpdateUnitZ();
        this.RunOnRemovedUnit(u);
    }
    /// <summary>
    /// Depths follow list order per side. Living left units get -150, -50, 50...; dead left units
    /// get 250, 300...; living right units get -100, 0, 100...; dead right units get 200, 250...
    /// The own guardian is fixed at 150 and the enemy guardian at 200.
    /// </summary>
    public override void UpdateUnitZ() {
        var ourz = -150f;
        var foez = -100f;

        var ourdeadz = 400f + ourz;
        var foedeadz = 300f + foez;
        foreach (BattleUnit u in units) {
            if (u.ArmySide == BattleArmySide.LEFT_SIDE) {
                if (u.IsDead) {
                    u.Z = ourdeadz;
                    ourdeadz += 50f;
                } else {
                    if (u == TWContext.Shared.ownGuardian) {
                        u.Z = 150f;
                    } else {
                        u.Z = ourz;
                        ourz += 100f;
                    }
                }
            } else if (u.ArmySide == BattleArmySide.RIGHT_SIDE) {
                if (u.IsDead) {
                    u.Z = foedeadz;
                    foedeadz += 50f;
                } else {
                    if (u == TWContext.Shared.enemyGuardian) {
                        u.Z = 200f;
                    } else {
                        u.Z = foez;
                        foez += 100f;
                    }

                 }
            }
        }
    }

    public override BattleUnit SpawnUnitOnSide(BattleUnit u, BattleArmySide side, string party_id) {
        // A null unit is replaced by a new one, so callers can spawn without supplying an
        // instance.
        if (u == null) { u = BattleUnit.New(BattleArmySide.UNKNOWN); }
        u.ArmySide = side;
        u.PartyID = party_id;

        float x = 0f;
        switch (side) {
            // The unit starts at its side's camera screen edge; an UNKNOWN side leaves x at 0. The
            // height is always -152.
            case BattleArmySide.LEFT_SIDE: { x = ScreenHelper.Shared.CameraScreenLeft; } break;
            case BattleArmySide.RIGHT_SIDE: { x = ScreenHelper.Shared.CameraScreenRight; } break;
        }
        u.Position = new Vector2(x, -152.0f);
        this.AddUnit(u);
        return u;
    }
    public override void RunOnAllPlayerDead() {
        base.RunOnAllPlayerDead();
    }
    public override void RunOnAllPlayerFoeDead() {
        base.RunOnAllPlayerFoeDead();
    }
    public override void RunOnDeadPlayerUnit(BattleUnit e) {
        base.RunOnDeadPlayerUnit(e);
    }
    public override void RunOnDeadPlayerFoeUnit(BattleUnit e) {
        base.RunOnDeadPlayerFoeUnit(e);
    }
    private void AdvanceUnit(float dt_sec) {
        // Iterates over a snapshot because units are removed from the list inside the loop.
        BattleUnit[] copy = this.units.ToArray();
        foreach (BattleUnit u in copy) {
            // Dead units are no longer advanced but are still checked for destruction.
            if (!u.IsDead) { u.AdvanceTime(dt_sec); }
            if (u.ShouldDestroy) {
                if (this.IsPlayerSide(u)) {
                    // Player-side units are destroyed only when they have an owner id other than
                    // -1; units whose id is -1 stay in the list.
                    if (u.ownerUniqueID != -1) {
                        units.Remove(u);
                        DestroyUnit(u);
                    }
                } else {
                    this.units.Remove(u);
                    this.DestroyUnit(u);
                    continue;
                }
            }
        }
        // Recomputed once per tick, after the unit set has settled.
        this.CalculateHeightOfHPGuage();
    }
    private void DestroyUnit(BattleUnit u) {
        // Pooled units go back to their pool and all other units are disposed.
        GameObjectPoolItem poolItem = u.gameObject.GetPoolItem();
        if (poolItem != null) {
            poolItem.Release();
        } else {
            u.Dispose();
        }
    }
    private void ClearAllUnits() {
        int count = this.units.Count;
        for (int i = 0; i < count; i++) {
            BattleUnit u = this.units[i];
            this.DestroyUnit(u);
        }
        this.units.Clear();
    }

    public override void RunOnBeganUnitDead(BattleUnit e) {
        base.RunOnBeganUnitDead(e);
    }
    private void HandleUnitBeganDead(BattleUnit u) {
        // The death sound plays only when the definition names one.
        if (u.CharacterDefinition.deadSfxKey != null) {
            AudioManager.Shared.Play(u.CharacterDefinition.deadSfxKey, false);
        }
        this.RunOnBeganUnitDead(u);
    }
    private void HandleUnitEndedDead(BattleUnit u) {
        // Called first so the dead unit moves to its dead-row depth.
        this.UpdateUnitZ();

        if (this.IsPlayerSide(u)) {
            // Counts living, non-enemy heroes; the dying unit is removed from the list only after
            // this count.
            int heroCount = 0;
            foreach (var hero in this.units) {
                if (!hero.IsDead && hero.IsHero && !hero.isEnemy) {
                    heroCount++;
                }
            }

            this.units.Remove(u);
            this.RunOnDeadPlayerUnit(u);
            // Losing every living hero or the own guardian ends the player side.
            if (heroCount == 0) {
                RunOnAllPlayerDead();
            }
            else if (u == TWContext.Shared.ownGuardian) {
                RunOnAllPlayerDead();
            }
        }
        else {
            // Foe units are not removed from the list here; AdvanceUnit removes them once they are
            // ready to be destroyed.
            this.RunOnDeadPlayerFoeUnit(u);

            // A foe from the other party ends the foe side only when none of that party is alive;
            // the enemy guardian ends it directly.
            if (TWContext.Shared.GetAnotherParty().IndexOf(u) != -1) {
                var count = 0;
                foreach (var hero in TWContext.Shared.GetAnotherParty()) {
                    if (hero.IsAlive) { count++; }
                } 
                if (count == 0) {
                    this.RunOnAllPlayerFoeDead();
                }
            }
            else if (u == TWContext.Shared.enemyGuardian) {
                this.RunOnAllPlayerFoeDead();
            }
        }
    }

    public override void RegisterToSceneSharedObjectManager()
    {
        SceneSharedObjectManager.Register(this);
    }
    /// <summary>
    /// Clears only the static reference; Dispose does the same after the base cleanup.
    /// </summary>
    public override void DisposeSharedObject()
    {
        _shared = null;
    }

    float messageTime;

    public bool isUILock;
    float increaseTime = 10f;

    /// <summary>
    /// Keyed by unit id, with two accumulated values per unit that are sent and then zeroed on each
    /// message interval.
    /// </summary>
    public Dictionary<long, float[]> battleeffects = new Dictionary<long,float[]>();

    private void AdvanceMessages(float dt_sec) {
        // Only runs during a multiplayer match in the PLAYING state.
        if (MultiManager.MultiState != EMULTI_STATE.PLAYING) { return; }

        messageTime += dt_sec;

        // Fires once every raidTime seconds; the timer restarts at zero rather than carrying the
        // remainder.
        if (messageTime >= BattleSettingData.Shared.raidTime) {
            messageTime = 0f;

            foreach (long key in battleeffects.Keys) {
                BattleUnit unit = BattleWorldManager.Shared.GetUnit(key);
                // Ids with no unit or a dead unit are skipped, yet their values are still zeroed
                // below.
                if (unit == null)
                {
                    continue;
                }
                if (!unit.IsAlive) { continue; }

                MultiManager.SendRPC(RPCMessage.Build("TW_Handle_BattleEffect", key, battleeffects[key][0], battleeffects[key][1], unit.CurrentHp), false);
            }

            foreach (long key in battleeffects.Keys) {
                battleeffects[key][0] = 0f;
                battleeffects[key][1] = 0f;
            }

            // The sync reads upgrade indices 2 to 4 and the first three heroes, so those lists
            // must hold at least five and three entries; it also includes the top timer's elapsed
            // time.
            MultiManager.SendRPC(RPCMessage.Build("TW_Sync",
                TWContext.Shared.ownPartyNumber, TWContext.Shared.ownSpawnNumber,
                TWContext.Shared.guardianUpgradeLevelList[2], TWContext.Shared.guardianUpgradeLevelList[3], TWContext.Shared.guardianUpgradeLevelList[4],
                TWContext.Shared.GetHeroes()[0].IsAlive, TWContext.Shared.GetHeroes()[1].IsAlive, TWContext.Shared.GetHeroes()[2].IsAlive, TWTopTimeUIManager.Shared.GetElapsedTime()), false);
        }
    }

    public void RunGoNextOwnParty() {
        // Raised only when something has subscribed.
        if (OnGoNextOwnParty != null) { OnGoNextOwnParty(); }
    }
}

/*
 * Runs the RPvP battle scene as a single shared instance. Awake fixes the z order of the scene
 * layers. Start wires the projectile and VFX groups, sets up pooling, resets the damage multiplier
 * to 1 and calls GetResult on each party member. While the run state is RUNNING, AdvanceTime steps
 * every battle subsystem and raises the damage multiplier as the fight goes on. Units enter
 * through AddUnit and SpawnUnitOnSide, which subscribe to their death events. HandleUnitEndedDead
 * turns those events into per-side and all-dead callbacks on the base class. OnDestroy clears the
 * static battle systems and releases the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPWorldManager : BattleWorldManager
{
    public static List<string> ItemKeys = new List<string>();

    static PvPWorldManager _shared = null;
    public static PvPWorldManager Shared
    {
        get { return _shared; }
    }

    public override Transform WorldRootLayer
    {
        get {
            return this.tmLayerBattleUnit.parent;
        }
    }

    public override RunState CurrentRunState
    {
        get {
            return this.currentRunState;
        }
        set {
            this.currentRunState = value;
        }
    }

    /// <summary>
    /// A second instance throws, so only one manager can exist per scene. The unit and projectile
    /// layers sit at z 0, VFX at -150, and the background at 1000.
    /// </summary>
    void Awake()
    {
        if (_shared != null)
        { throw new System.Exception(); }

        _shared = this;

        this.PlayerSide = BattleArmySide.LEFT_SIDE;
        KyExtension.SetLocalZ(this.tmLayerBattleUnit, 0.0f);
        KyExtension.SetLocalZ(this.tmLayerVfx, -150.0f);
        KyExtension.SetLocalZ(this.tmLayerProjectile, 0.0f);
        KyExtension.SetLocalZ(this.tmLayerBg, 1000.0f);
    }

    // Use this for initialization
    void Start ()
    {
        this.RegisterToSceneSharedObjectManager();

        SkillProjectile.tmProjectileGroup = this.tmLayerProjectile;

        VFXObject.tmVFXGroup = this.tmLayerVfx;

        this.slideEffectManager = new SlideEffectManager();

        this.InitPool();

        var bs = BattleSettingData.Shared;
        // Resets the time-based damage multiplier, which AdvanceTime raises during the fight.
        bs.damage_revise_time = 1;

        foreach (var d in PlayerInfo.Shared.party)
        {
            d.GetResult(false);
        }
    }

    public override void RunOnAdvanceTime (float e)
    {
        base.RunOnAdvanceTime(e);
    }

    float battletime = 0;
    float increaseTime = 10;

    /// <summary>
    /// Does nothing unless the state is RUNNING. The printer list is cloned because printers may
    /// leave the active pool while they advance.
    /// </summary>
    override public void AdvanceTime(float dt_sec)
    {
        if (this.CurrentRunState != RunState.RUNNING)
            return;

        var effList = KyExtension.Clone<BattleEffectNumericPrinter>(BattleEffectNumericPrinter.pool.ActiveList);
        foreach (var eff in effList)
        {
            eff.AdvanceTime(dt_sec);
        }

        VFXObject.AdvanceVFXs(dt_sec);

        SkillProjectile.AdvanceSkillProjectiles(dt_sec);

        CharacterSkillRunner.AdvanceSkillRunner(dt_sec);
        BattleDropItem.AdvanceActiveItems(dt_sec);

        this.AdvanceUnit(dt_sec);

        if (ParallaxBgManager.Shared != null)
        {
            ParallaxBgManager.Shared.AdvanceTime(dt_sec);
        }

        if (BattleUiManager.Shared != null)
        {
            BattleUiManager.Shared.AdvanceTime(dt_sec);
        }

        // 시간에 비례한 데미지 증감
        battletime += dt_sec;
        if (battletime >= 60.0f)
        {
            increaseTime += dt_sec;
            if (increaseTime >= 10.0f)
            {
                increaseTime = 0;
                var bs = BattleSettingData.Shared;
                bs.damage_revise_time *= 1.25f;
            }
        }

        RunOnAdvanceTime(dt_sec);

        if (this.slideEffectManager != null)
        {
            this.slideEffectManager.AdvanceTime(dt_sec); 
        }
    }

    /// <summary>
    /// Static battle systems are cleared before Dispose, which also clears the singleton, and
    /// before the pool is released.
    /// </summary>
    void OnDestroy()
    {
        CharacterSkillRunner.ClearAll();
        SkillProjectile.ClearAll();
        VFXObject.ClearAll();
        BattleDropItem.ClearActiveItems();
        this.Dispose();

        this.DisposePool();
    }

    protected override void Dispose()
    {
        base.Dispose();

        _shared = null;
    }

    public override void Run()
    {
        this.CurrentRunState = RunState.RUNNING;
    }

    /// <summary>
    /// Stops the run, destroys every unit, then restarts straight away in RUNNING.
    /// </summary>
    public override void Reset()
    {
        this.CurrentRunState = RunState.UNKNOWN;

        this.ClearAllUnits();

        this.Run();
    }

    public override BattleArmySide PlayerFoeSide
    {
        // Any side other than LEFT_SIDE maps to LEFT_SIDE as the foe.
        get {
            if (this.PlayerSide == BattleArmySide.LEFT_SIDE)
            {
                return BattleArmySide.RIGHT_SIDE;
            }
            return BattleArmySide.LEFT_SIDE;
        }
    }

    public override List<BattleUnit> Units
    {
        get {
            return this.units;
        }
    }

    public override BattleUnit Friend
    {
        get
        {
            return this.friend;
        }
        set
        {
            this.friend = value;
        }
    }

    public override bool IsPlayerSide(BattleUnit u)
    {
        return u.ArmySide == this.PlayerSide;
    }

    /// <summary>
    /// Removes dead monsters in place. i counts the original length while c only advances past kept
    /// units. Example: [dead monster A, B] removes A at c=0, then keeps B, which is now at c=0.
    /// </summary>
    public override void ClearDeads()
    {
        var unitCount = this.units.Count;
        var i = 0; var c = 0;

        for (; i < unitCount; ++i)
        {
            var u = this.units[c];

            if (!u.IsAlive && u.IsMonster)
            {
                this.units.RemoveAt(c);
                this.DestroyUnit(u);
            }
            else
            {
                ++c;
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

    public override void AddUnit(BattleUnit u)
    {
        // A duplicate is rejected before the event handlers are attached, so each unit is
        // subscribed once.
        if (this.units.Contains(u) == true)
        { return; }

        u.OnBeganDead += this.HandleUnitBeganDead;
        u.OnEndedDead += this.HandleUnitEndedDead;

        u.transform.parent = this.tmLayerBattleUnit;
        u.transform.Reset();

        this.units.Add(u);

        this.UpdateUnitZ();

        this.RunOnAddedUnit(u);
    }

    /// <summary>
    /// Removes the unit from the list and recomputes Z, but does not destroy the unit.
    /// </summary>
    public override void RemoveUnit(BattleUnit u)
    {
        this.units.Remove(u);

        this.UpdateUnitZ();

        this.RunOnRemovedUnit(u);
    }

    /// <summary>
    /// Stacks units by list order on each side, with dead units placed after living ones. On the
    /// left, living units get -150, -50, 50 and dead ones get 250, 300. On the right, living units
    /// get -100, 0, 100 and dead ones get 200, 250.
    /// </summary>
    public override void UpdateUnitZ()
    {
        float lz = -150.0f;
        float rz = -100.0f;
        float lzp = 400.0f + lz;
        float rzp = 300.0f + rz;

        foreach (var u in this.units)
        {
            switch (u.ArmySide)
            {
                case BattleArmySide.LEFT_SIDE:
                if (u.IsDead)
                {
                    u.Z = lzp;
                    lzp += 50.0f;
                }
                else
                {
                    u.Z = lz;
                    lz += 100.0f;
                }
                break;

                case BattleArmySide.RIGHT_SIDE:
                if (u.IsDead)
                {
                    u.Z = rzp;
                    rzp += 50.0f;
                }
                else
                {
                    u.Z = rz;
                    rz += 100.0f;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Creates a unit when none is given. It places the unit at the screen edge for its side at y
    /// -152, and at x 0 for any other side.
    /// </summary>
    public override BattleUnit SpawnUnitOnSide(BattleUnit u, BattleArmySide side, string party_id)
    {
        if (u == null)
        {
            u = BattleUnit.New(BattleArmySide.UNKNOWN);
        }

        u.ArmySide = side;
        u.PartyID = party_id;

        float x = 0;

        switch (side)
        {
            case BattleArmySide.LEFT_SIDE:
            x = ScreenHelper.Shared.CameraScreenLeft;
            break;

            case BattleArmySide.RIGHT_SIDE:
            x = ScreenHelper.Shared.CameraScreenRight;
            break;
        }

        u.Position = new Vector2(x, -152.0f);

        this.AddUnit(u);

        return u;
    }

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

    void AdvanceUnit(float dt_sec)
    {
        // Iterates a snapshot because units are removed from the list inside the loop. Dead units
        // are not advanced but are still checked for destruction.
        var currentUnits = this.units.ToArray();

        foreach (var u in currentUnits)
        {
            if (u.IsDead == false)
            {
                u.AdvanceTime(dt_sec);
            }

            if (u.ShouldDestroy)
            {
                if (this.IsPlayerSide(u))
                {
                    // A player-side unit is destroyed only when its ownerUniqueID is not -1. A
                    // foe-side unit is destroyed whenever it is flagged.
                    if (u.ownerUniqueID != -1)
                        {
                            this.units.Remove(u);
                            this.DestroyUnit(u);
                        }
                }
                else
                {
                    this.units.Remove(u);
                    this.DestroyUnit(u);
                    continue;
                }
            }
        }

        this.CalculateHeightOfHPGuage();
    }

    /// <summary>
    /// Pooled units go back to their pool, and other units are disposed.
    /// </summary>
    void DestroyUnit(BattleUnit u)
    {
        var poolItem = u.gameObject.GetPoolItem();

        if (poolItem != null)
        {
            poolItem.Release();
        }
        else
        {
            u.Dispose();
        }
    }

    void ClearAllUnits()
    {
        for (int i = 0, count = this.units.Count; i < count; ++i)
        {
            var u = this.units[i];

            this.DestroyUnit(u);
        }

        this.units.Clear();
    }

    public override void RunOnBeganUnitDead(BattleUnit e)
    {
        base.RunOnBeganUnitDead(e);
    }

    /// <summary>
    /// Plays the death sound only when the definition names one, then passes the event on.
    /// </summary>
    void HandleUnitBeganDead(BattleUnit u)
    {
        if (u.CharacterDefinition.deadSfxKey != null)
        {
            AudioManager.Shared.Play(u.CharacterDefinition.deadSfxKey);
        }

        this.RunOnBeganUnitDead(u);
    }

    void HandleUnitEndedDead(BattleUnit u)
    {
        // 아군은 유닛 제거
        this.UpdateUnitZ();
        if (this.IsPlayerSide(u))
        {
            // Counts the living non-enemy heroes before the unit is removed. When none remain, the
            // BGM fades out and the all-dead callback runs.
            var nonDeadCount = 0;
            foreach (var deadCheck in units)
            {
                if (deadCheck.IsDead == false && deadCheck.IsHero && deadCheck.isEnemy == false)
                {
                    nonDeadCount += 1;
                }
            }

            this.units.Remove(u);
            this.RunOnDeadPlayerUnit(u);
            Debug.Log("non_dead_units : " + nonDeadCount);

            if (nonDeadCount == 0)
            {
                var bgm = AudioManager.Shared.GetBGM();
                if (bgm != null)
                {
                    bgm.FadeOut(BattleSettingData.Shared.BattleBgmFadeoutDurationSec);
                }

                this.RunOnAllPlayerDead();
            }
        }
        else
        {
            this.RunOnDeadPlayerFoeUnit(u);

            // 적 유닛 전부 사망리스트에 넣어지면 종료 
            var nonDeadCount = this.GetUnits(this.PlayerFoeSide, true).Count;

            if (nonDeadCount == 0)
            {
                this.RunOnAllPlayerFoeDead();
            }
        }
    }

    public override void RegisterToSceneSharedObjectManager()
    {
        SceneSharedObjectManager.Register(this);
    }

    /// <summary>
    /// Clears the singleton so a later scene can create a new manager without Awake throwing.
    /// </summary>
    public override void DisposeSharedObject()
    {
        _shared = null;
    }
}

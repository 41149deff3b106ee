/*
 * Runs the raid battle scene through a static singleton that Awake sets and that Dispose and
 * DisposeSharedObject clear. Each AdvanceTime tick steps number printers, VFX, projectiles, skill
 * runners, drop items, units, background and UI, in that order. It then sends battle-effect totals
 * over the multiplayer RPC channel every raidTime seconds. Units enter through AddUnit or
 * SpawnUnitOnSide, which subscribe death handlers and re-stack depth with UpdateUnitZ.
 * HandleUnitEndedDead decides when a whole side is wiped out, and units are released to their pool
 * or disposed through DestroyUnit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaidWorldManager : BattleWorldManager
{
    static RaidWorldManager _shared = null;
    public static RaidWorldManager Shared
    {
        get
        {
            return _shared;
        }
    }

    public override Transform WorldRootLayer
    {
        get
        {
            // The world root is the parent of the battle unit layer, so the unit layer must stay
            // parented under it.
            return tmLayerBattleUnit.parent;
        }
    }

    public override RunState CurrentRunState
    {
        get
        {
            return currentRunState;
        }
        set
        {
            currentRunState = value;
        }
    }

    float messageTime = 0f;
    /// <summary>
    /// Keyed by character code. Each array needs at least three slots, because AdvanceMessages
    /// sends indices 0 to 2 and then zeroes them.
    /// </summary>
    public Dictionary<long, float[]> battleeffects = new Dictionary<long, float[]>();

    void Awake()
    {
        // A second instance throws before it can overwrite the singleton. OnDestroy or
        // DisposeSharedObject must clear _shared before another manager wakes.
        if (_shared != null) throw new System.Exception();
        _shared = this;
        // The layer depths are fixed here: VFX at -150, units and projectiles at 0, background at
        // 1000.
        PlayerSide = BattleArmySide.LEFT_SIDE;
        tmLayerBattleUnit.SetLocalZ(0f);
        tmLayerVfx.SetLocalZ(-150f);
        tmLayerProjectile.SetLocalZ(0f);
        tmLayerBg.SetLocalZ(1000f);
    }

    void Start()
    {
        RegisterToSceneSharedObjectManager();
        // Projectiles and VFX spawned from now on are parented under these layers through static
        // fields, so Start must run before any are created.
        SkillProjectile.tmProjectileGroup = tmLayerProjectile;
        VFXObject.tmVFXGroup = tmLayerVfx;
        slideEffectManager = new SlideEffectManager();
        InitPool();
        foreach (var inst in PlayerInfo.Shared.party)
        {
            inst.GetResult(false);
        }
    }

    public override void RunOnAdvanceTime(float e)
    {
        base.RunOnAdvanceTime(e);
    }

    public override void AdvanceTime(float dt_sec)
    {
        // When stopped, nothing advances, including the raid message timer.
        if (CurrentRunState == RunState.STOP) return;

        // The loop iterates a clone, so a printer's AdvanceTime can change the pool's active list
        // without breaking the loop.
        var cloneList = BattleEffectNumericPrinter.pool.ActiveList.Clone();
        foreach (var effPrinter in cloneList)
        {
            effPrinter.AdvanceTime(dt_sec);
        }

        VFXObject.AdvanceVFXs(dt_sec);

        SkillProjectile.AdvanceSkillProjectiles(dt_sec);

        CharacterSkillRunner.AdvanceSkillRunner(dt_sec);

        BattleDropItem.AdvanceActiveItems(dt_sec);

        AdvanceUnit(dt_sec);

        if (ParallaxBgManager.Shared != null)
        {
            ParallaxBgManager.Shared.AdvanceTime(dt_sec);
        }

        if (BattleUiManager.Shared != null)
        {
            BattleUiManager.Shared.AdvanceTime(dt_sec);
        }

        RunOnAdvanceTime(dt_sec);

        if (slideEffectManager != null)
        {
            slideEffectManager.AdvanceTime(dt_sec);
        }

        // Messages are timed only while the raid controller is RUNNING or PAUSE.
        if (RaidController.Shared.CurrentState == BattleController.State.RUNNING || RaidController.Shared.CurrentState == BattleController.State.PAUSE)
        {
            AdvanceMessages(dt_sec);
        }
    }

    void OnDestroy()
    {
        CharacterSkillRunner.ClearAll();
        SkillProjectile.ClearAll();
        VFXObject.ClearAll();
        BattleDropItem.ClearActiveItems();
        // Dispose clears the singleton after the static skill, projectile, VFX and drop lists are
        // emptied. The pool is disposed last.
        Dispose();
        DisposePool();
    }

    protected override void Dispose()
    {
        base.Dispose();
        _shared = null;
    }

    public override void Run()
    {
        CurrentRunState = RunState.RUNNING;
    }

    public override void Reset()
    {
        // The state passes through UNKNOWN, all units are destroyed, and then Run sets RUNNING.
        CurrentRunState = RunState.UNKNOWN;
        ClearAllUnits();
        Run();
    }

    public override BattleArmySide PlayerFoeSide
    {
        get
        {
            // Any side other than LEFT_SIDE, including UNKNOWN, yields LEFT_SIDE.
            if (PlayerSide == BattleArmySide.LEFT_SIDE)
            {
                return BattleArmySide.RIGHT_SIDE;
            }
            else
            {
                return BattleArmySide.LEFT_SIDE;
            }
        }
    }

    public override List<BattleUnit> Units
    {
        get
        {
            return units;
        }
    }

    public override BattleUnit Friend
    {
        get
        {
            return friend;
        }
        set
        {
            friend = value;
        }
    }

    public override bool IsPlayerSide(BattleUnit u)
    {
        return u.ArmySide == PlayerSide;
    }

    public override void ClearDeads()
    {
        // i only counts n iterations, while idx is advanced only past kept units, so a removal
        // makes the next unit fall into the same idx. Example: [dead monster A, live B, dead
        // monster C] removes A at idx 0, keeps B and moves to idx 1, then removes C. Dead
        // non-monsters are kept.
        var n = units.Count;
        var i = 0;
        var idx = 0;

        while (i < n)
        {
            ++i;
            var u = units[idx];
            if (u.IsAlive == false && u.IsMonster)
            {
                units.RemoveAt(idx);
                DestroyUnit(u);
            }
            else
            {
                ++idx;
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
        // A duplicate add returns before the death handlers are subscribed a second time.
        if (units.Contains(u)) return;
        u.OnBeganDead += HandleUnitBeganDead;
        u.OnEndedDead += HandleUnitEndedDead;
        u.transform.parent = tmLayerBattleUnit;
        // The transform is reset after reparenting, so the unit starts at the unit layer's origin
        // until a caller sets Position.
        u.transform.Reset();
        units.Add(u);
        UpdateUnitZ();
        RunOnAddedUnit(u);
    }

    public override void RemoveUnit(BattleUnit u)
    {
        units.Remove(u);
        UpdateUnitZ();
        RunOnRemovedUnit(u);
    }

    public override void UpdateUnitZ()
    {
        // Living units step by 100 from -150 (left) and -100 (right), so the two sides interleave:
        // two living left units get -150 and -50, and a living right unit gets -100. Dead units
        // start at 250 (left) and 200 (right) and step by 50, which stacks them behind the living
        // ones.
        float leftZIdx = -150f;
        float rightZIdx = -100f;
        float leftDeadZIdx = 400f + leftZIdx;
        float rightDeadZIdx = 300f + rightZIdx;

        foreach (var u in units)
        {
            switch (u.ArmySide)
            {
                case BattleArmySide.LEFT_SIDE:
                    {
                        if (u.IsDead == true)
                        {
                            u.Z = leftDeadZIdx;
                            leftDeadZIdx += 50f;
                        }
                        else
                        {
                            u.Z = leftZIdx;
                            leftZIdx += 100f;
                        }
                    }
                    break;
                case BattleArmySide.RIGHT_SIDE:
                    {
                        if (u.IsDead == true)
                        {
                            u.Z = rightDeadZIdx;
                            rightDeadZIdx += 50f;
                        }
                        else
                        {
                            u.Z = rightZIdx;
                            rightZIdx += 100f;
                        }
                    }
                    break;
            }
        }
    }

    public override BattleUnit SpawnUnitOnSide(BattleUnit u, BattleArmySide side, string party_id)
    {
        if (u == null)
        {
            // A null unit is replaced by a new UNKNOWN-side unit, which the next lines assign to
            // the requested side.
            u = BattleUnit.New(BattleArmySide.UNKNOWN);
        }

        u.ArmySide = side;
        u.PartyID = party_id;
        float startX = 0f;
        switch (side)
        {
            case BattleArmySide.LEFT_SIDE:
                // Units start at the camera edge of their side. An UNKNOWN side keeps x at 0. y is
                // always -152.
                startX = ScreenHelper.Shared.CameraScreenLeft;
                break;
            case BattleArmySide.RIGHT_SIDE:
                startX = ScreenHelper.Shared.CameraScreenRight;
                break;
        }
        u.Position = new Vector2(startX, -152f);
        AddUnit(u);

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
        // The loop iterates an array copy because units are removed from the list inside it.
        var removeList = units.ToArray();

        foreach (var inst in removeList)
        {
            // Dead units are not advanced but are still checked for ShouldDestroy.
            if (inst.IsDead == false)
            {
                inst.AdvanceTime(dt_sec);
            }

            if (inst.ShouldDestroy)
            {
                if (IsPlayerSide(inst))
                {
                    // A player-side unit with ownerUniqueID -1 stays in the list even when
                    // ShouldDestroy is set.
                    if (inst.ownerUniqueID != -1)
                    {
                        units.Remove(inst);
                        DestroyUnit(inst);
                    }
                }
                else
                {
                    units.Remove(inst);
                    DestroyUnit(inst);
                }
            }
        }

        CalculateHeightOfHPGuage();
    }

    void DestroyUnit(BattleUnit u)
    {
        // Pooled objects are returned to their pool. Only units without a pool item are disposed.
        var pi = u.gameObject.GetPoolItem();

        if (pi != null)
        {
            pi.Release();
        }
        else
        {
            u.Dispose();
        }
    }

    void ClearAllUnits()
    {
        var n = units.Count;
        for (int i = 0; i < n; ++i)
        {
            var u = units[i];
            DestroyUnit(u);
        }

        // The list is cleared after every unit is destroyed, because the loop indexes the list.
        units.Clear();
    }

    public override void RunOnBeganUnitDead(BattleUnit e)
    {
        base.RunOnBeganUnitDead(e);
    }

    void HandleUnitBeganDead(BattleUnit u)
    {
        if (u.CharacterDefinition.deadSfxKey != null)
        {
            AudioManager.Shared.Play(u.CharacterDefinition.deadSfxKey, false);
        }

        RunOnBeganUnitDead(u);
    }

    void HandleUnitEndedDead(BattleUnit u)
    {
        // Depth is recomputed first, so the unit that just finished dying moves into its side's
        // dead range.
        UpdateUnitZ();

        if (IsPlayerSide(u))
        {
            // Living heroes are counted before u is removed. Zero living heroes fades the battle
            // BGM and raises all-player-dead.
            var heroAliveCount = 0;
            foreach (var inst in units)
            {
                if (inst.IsDead == false
                    && inst.IsHero == true)
                {
                    ++heroAliveCount;
                }
            }

            units.Remove(u);
            RunOnDeadPlayerUnit(u);

            if (heroAliveCount == 0)
            {
                var bgmAudio = AudioManager.Shared.GetBGM();
                if (bgmAudio != null)
                {
                    bgmAudio.FadeOut(BattleSettingData.Shared.BattleBgmFadeoutDurationSec);
                }
                RunOnAllPlayerDead();
            }
        }
        else
        {
            RunOnDeadPlayerFoeUnit(u);

            // A foe unit is not removed from units here. The side counts as cleared when
            // GetUnits(PlayerFoeSide, true) returns an empty list.
            var foeCount = GetUnits(PlayerFoeSide, true).Count;
            if (foeCount == 0)
            {
                RunOnAllPlayerFoeDead();
            }
        }
    }

    public override void RegisterToSceneSharedObjectManager()
    {
        SceneSharedObjectManager.Register(this);
    }

    public override void DisposeSharedObject()
    {
        _shared = null;
    }

    void AdvanceMessages(float dt_sec)
    {
        if (LANDERA.Multi.MultiManager.MultiState != EMULTI_STATE.PLAYING)
            return;

        // The timer resets to 0 rather than subtracting raidTime, so any overshoot is dropped.
        // With raidTime 1 and a tick that reaches 1.02, the next send comes one full raidTime
        // later.
        messageTime += dt_sec;
        if (messageTime >= BattleSettingData.Shared.raidTime)
        {
            messageTime = 0f;

            foreach(var charCode in battleeffects.Keys)
            {
                // The unit is looked up through BattleWorldManager.Shared, not through this
                // instance.
                var unit = BattleWorldManager.Shared.GetUnit(charCode);
                if(unit == null)
                {
                    // If the unit is not found, slot 0 is set to 999999 and the message is sent
                    // with 0 as the HP value.
                    battleeffects[charCode][0] = 999999f;                    
                    LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build("RPC_Handle_BattleEffect", charCode, battleeffects[charCode][0], battleeffects[charCode][1], battleeffects[charCode][2], 0f), false);
                    continue;
                }
                if(unit.IsAlive == false)
                    battleeffects[charCode][0] = 999999f;

                LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build("RPC_Handle_BattleEffect", charCode, battleeffects[charCode][0], battleeffects[charCode][1], battleeffects[charCode][2], unit.CurrentHp), false);       
            }

            // 초기화
            foreach (var charCode in battleeffects.Keys)
            {
                // Only array contents change, never the dictionary's keys, so iterating Keys stays
                // valid. Every entry starts the next period at zero.
                battleeffects[charCode][0] = 0f;
                battleeffects[charCode][1] = 0f;
                battleeffects[charCode][2] = 0f;
            }
        }
    }
}

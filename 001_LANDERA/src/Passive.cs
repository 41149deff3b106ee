/*
 * Runs one battle unit's passive skill from its definition. InitSP walks the definition's function
 * list and subscribes one handler per distinct function id to OnHandle, always adds the usage
 * tracker last, and subscribes ResetBuff to OnReset. RunOnHandle and ActivateStack fire OnHandle
 * with the owner only while the stage is running. Each handler then rescans the whole function
 * list, keeps the entries of its own id, resolves targets through GetTargets and usually applies a
 * new buff through the target's BuffManager. Summon, mirror, avatar and skill-change handlers also
 * alter the world or the owner, and keep state in fields that the matching HandleReset methods
 * restore.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class Passive
{
    /// <summary>
    /// The unit this passive belongs to. GetTargets, the reset methods and the summon, mirror and
    /// avatar handlers read this field rather than their passiveOwner argument.
    /// </summary>
    private BattleUnit owner;
    /// <summary>
    /// Its Handler.functions list drives InitSP and every handler, so it must be set before either
    /// runs. The one-argument constructor leaves it null.
    /// </summary>
    public PassiveSkillDefinition passiveDef;
    private float stackNumber;

    /// <summary>
    /// Chooses which usage key HandleUseSPSkill records: SP_ULTIMATE when true, SP_NORMAL when
    /// false.
    /// </summary>
    public bool normal_ultimate = false;

    /// <summary>
    /// HandleResetRoust writes this definition back into the ROUST slot. When it is null, that
    /// method removes the slot instead.
    /// </summary>
    public CharacterSkillDefinition RoustSkill;
    /// <summary>
    /// The RANGED_FOE slot definition that HandleChangeSKill replaced. HandleResetSkill puts it
    /// back. It is overwritten only when a swap really happens.
    /// </summary>
    public CharacterSkillDefinition RangedFOESkill;
    public CharacterSkillDefinition BlockSkill;
    /// <summary>
    /// The transcendence modifier that HandleAvatar builds from the avatar character's parts.
    /// HandleResetAvatar removes this exact instance from the owner.
    /// </summary>
    public BattleUnitTranscendenceModifier avatarParts;
    /// <summary>
    /// HandleBlockGen adds each VFX object it spawns to this list.
    /// </summary>
    private List<VFXObject> vfxList = new List<VFXObject>();

    /// <summary>
    /// Sets only the owner. passiveDef stays null until it is assigned, because InitSP and the
    /// handlers dereference it.
    /// </summary>
    public Passive(BattleUnit u)
    {
        this.owner = u;
    }

    /// <summary>
    /// Binds the definition and the owning unit. This is the form InitSP and the handlers need.
    /// </summary>
    public Passive(PassiveSkillDefinition psd, BattleUnit u)
    {
        this.passiveDef = psd;
        this.owner = u;
    }

    /// <summary>
    /// Built up by InitSP. RunOnHandle and ActivateStack invoke it with only the owner, so
    /// onHitTarget keeps its null default and ENEMY_ONHIT targets resolve to no units on those
    /// paths. In a multicast bool delegate, the caller sees only the last subscriber's return
    /// value.
    /// </summary>
    public event PassiveHandleDelegate OnHandle;

    /// <summary>
    /// InitSP subscribes ResetBuff to this event, so raising it zeroes the durations of the
    /// matching buffs on each function's targets.
    /// </summary>
    public event PassiveHandleDelegate OnReset;


    /// <summary>
    /// Each call adds subscriptions again. Calling it twice would make every handler, including
    /// HandleUseSPSkill, run twice each time OnHandle fires.
    /// </summary>
    public void InitSP()
    {
        OnReset += ResetBuff;

        // Records the ids already wired, so a definition with two AtkDmg entries subscribes
        // HandleAtkDmg only once. That one subscription still applies both entries, because the
        // handler loops over every matching function itself.
        List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID> b = new List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID>();
        foreach (var function in this.passiveDef.Handler.functions)
        {
            int ind = b.IndexOf(function.Id);
            if (ind != -1) continue;
            // An id with no case below subscribes nothing, but it is still added to the seen list.
            switch (function.Id)
            {
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AtkDmg:
                    OnHandle += HandleAtkDmg;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AtkSpd:
                    OnHandle += HandleAtkSpd;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Def:
                    OnHandle += HandleDef;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Rst:
                    OnHandle += HandleRst;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistKnockBack:
                    OnHandle += HandleResistKnockBack;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistDebuff:
                    OnHandle += HandleResistDebuff;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.BlockGen:
                    OnHandle += HandleBlockGen;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulate:
                    OnHandle += HandleDmgManipulate;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Barrier:
                    OnHandle += HandleBarrier;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.HP:
                    OnHandle += HandleHP;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Stun:
                    OnHandle += HandleStun;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseSkill:
                    OnHandle += HandleUseSkill;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Purify:
                    OnHandle += HandlePurify;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CRIT_PROB:
                    OnHandle += this.HandleCriticalRatio;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CRIT_DMG:
                    OnHandle += this.HandleCriticalPower;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.VAMP:
                    OnHandle += this.HandleVamp;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.PENETRATE_DEF:
                    OnHandle += this.HandleNormalPenetrate;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.PENETRATE_RST:
                    OnHandle += this.HandleMagicPenetrate;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Avatar:
                    OnHandle += HandleAvatar;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChangeSkill:
                    OnHandle += HandleChangeSKill;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChangePower:
                    OnHandle += HandleChangePower;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Substitute:
                    OnHandle += HandleSubstitute;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Resurrection:
                    OnHandle += HandleResurrection;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Summon:
                    OnHandle += HandleSummon;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Mirror:
                    OnHandle += HandleMirror;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SPManipulateIndp:
                    OnHandle += HandleSPManipulateIndp;
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UNKNOWN:
                    OnHandle += HandleUnknown;
                    break;
            }
            b.Add(function.Id);
        }

        // Added after the loop, so it runs once per firing after every function handler, whatever
        // the definition contains. Multicast delegates run in subscription order.
        OnHandle += HandleUseSPSkill;
    }

    /// <summary>
    /// The normal trigger path. Outside the RUNNING state it does nothing. Otherwise it prepares
    /// the owner's stack-skill buffs and fires every subscribed handler.
    /// </summary>
    public void RunOnHandle()
    {
        if(BattleFlowManager.Shared.StageManager.CurrentRunState != BattleStageManager.RunState.RUNNING) return;

        // Each STACK_SKILL buff gets its skill name cleared and its passive pointed at this
        // instance before the handlers run, so a skill started by HandleUseSkill during this
        // firing sees fresh buff state.
        List<BaseBuff> baseBuffs = owner.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.STACK_SKILL);
        if(baseBuffs.Count > 0)
        {
            foreach(var b in baseBuffs)
            {
                // The loop expects every buff found under STACK_SKILL to be a StackSkillBuff. For
                // any other type the cast yields null.
                StackSkillBuff ssb = b as StackSkillBuff;
                ssb.skillname = string.Empty;
                ssb.passive = this;
            }
        }
        
        // The event is null until InitSP has subscribed something, so firing before setup is
        // skipped rather than throwing.
        if (OnHandle != null)
        {
            OnHandle(owner);
        }
    }

    /// <summary>
    /// Fires the same handlers as RunOnHandle, with the same RUNNING guard, but leaves the
    /// stack-skill buffs alone. It then shows the description banner and the passive name on the
    /// owner's SP display.
    /// </summary>
    public void ActivateStack()
    {
        if(BattleFlowManager.Shared.StageManager.CurrentRunState != BattleStageManager.RunState.RUNNING) return;

        if (OnHandle != null)
        {
            OnHandle(owner);
        }

        // Runs only after the handlers, so a firing blocked by the run-state check shows no banner
        // either.
        ShowDescription();
        ShowPassiveNameSP();
    }

    /// <summary>
    /// Returns a new list on every call, so callers may iterate it freely. Dead units can be
    /// included; most handlers skip IsDead themselves. A target kind with no case below yields an
    /// empty list, and that function then does nothing.
    /// </summary>
    private List<BattleUnit> GetTargets(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget target, BattleUnit onHitTarget = null)
    {
        List<BattleUnit> ret = new List<BattleUnit>();

        switch (target)
        {
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY:
                // The world's unit list is cloned, so buffs, spawns or deaths during a handler's
                // loop do not change the list being iterated.
                ret = BattleWorldManager.Shared.GetUnits(owner.ArmySide, true).Clone();
                break;
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY:
                ret = BattleWorldManager.Shared.GetUnits(owner.OppositeArmySide, true).Clone();
                break;
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY_ONHIT:
                // ENEMY_ONHIT has a unit only when a caller passes the hit target explicitly. When
                // fired through OnHandle, the list stays empty.
                if (onHitTarget != null)
                    ret.Add(onHitTarget);
                break;
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ONESELF:
                if (owner != null)
                    ret.Add(owner);
                break;
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.LEADER:
                // When the owner belongs to the bot's action-block manager, the leader comes from
                // that manager's units. Otherwise it is the hero at the player manager's leader
                // index.
                if (BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(owner))
                    ret.Add(BotActionBlockManager.Shared.ownUnits[BotActionBlockManager.Shared.leaderNum]);
                else
                    ret.Add(BattleContext.Shared.GetHeroes()[ActionBlockManager.Shared.leaderNum]);
                break;
        }

        return ret;
    }

    /// <summary>
    /// Subscribed to OnReset. For every function, whatever its id, it zeroes the duration of buffs
    /// whose subname equals the caster's character keyname on each living target. It always returns
    /// false.
    /// </summary>
    public bool ResetBuff(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        List<BattleUnit> ret;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                // Targets from ALLY and ENEMY can include dead units, so those units are skipped
                // before their buff manager is touched.
                if (!unit.IsAlive)
                    continue;
                
                unit.BuffManager.SetDurationWithSubname(passiveOwner.CharacterDefinition.keyname, 0);
            }
        }

        return false;
    }

    /// <summary>
    /// Records one SP skill use for player tracking each time OnHandle fires. Practice scenes
    /// record nothing.
    /// </summary>
    public bool HandleUseSPSkill(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Practice)
        {
            return false;
        }

        if (!normal_ultimate)
        {
            PlayerDataTracker.Shared.UpdateData(PlayerTrackingType.USE_SKILL, "SP_NORMAL", 1);
        }
        else
        {
            PlayerDataTracker.Shared.UpdateData(PlayerTrackingType.USE_SKILL, "SP_ULTIMATE", 1);
        }

        return false;
    }

    /// <summary>
    /// For each AtkDmg function, every living target gets its own StatBuff with the function's
    /// value and duration, tagged with passiveDef.Id. The buff either stays a ratio or is scaled
    /// into a flat amount.
    /// </summary>
    public bool HandleAtkDmg(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AtkDmg) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;
                
                // A new instance per target, so buffs on different units never share state.
                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);

                // The base stat is computed from this.owner and the target, not from passiveOwner.
                // The function's valueTarget and isOwner choose which stat is read.
                float baseStat = PassiveSkillHandler.GetBaseStat(this.owner, unit, function.valueTarget, function.isOwner);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                // A null Vfx leaves the buff's default effect as it is.
                if(function.Vfx != null) sb.vfx = function.Vfx;

                // When SetIsRatio reports a ratio buff, effectRatio is kept as a proportion.
                // Otherwise it is multiplied by the base stat.
                var isRatio = PassiveSkillHandler.SetIsRatio(sb, function);

                if (isRatio)
                {
                    sb.isRatioBuff = true;
                }
                else
                {
                    sb.isRatioBuff = false;
                    // Turns the ratio into an absolute amount. For example, effectRatio 0.1 with a
                    // base stat of 500 becomes 50.
                    sb.effectRatio *= baseStat;
                }

                // The buff is applied with the caster's motion speed, not the target's.
                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;

            }
        }
        
        return false;
    }


    /// <summary>
    /// Like HandleAtkDmg, but no base stat is read. isRatioBuff is forced to false after
    /// SetIsRatio, whatever that call returned.
    /// </summary>
    public bool HandleAtkSpd(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AtkSpd) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                bool isRatio = PassiveSkillHandler.SetIsRatio(sb, function);

                // The value is not scaled by any base stat here, so the raw function value is what
                // gets applied.
                sb.isRatioBuff = false;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;
            }
        }

        return false;
    }


    /// <summary>
    /// Same flow as HandleAtkDmg for Def functions. A non-ratio value is multiplied by the base
    /// stat chosen by valueTarget and isOwner.
    /// </summary>
    public bool HandleDef(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Def) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);

                float baseStat = PassiveSkillHandler.GetBaseStat(this.owner, unit, function.valueTarget, function.isOwner);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                // A ratio result keeps effectRatio as a proportion. Otherwise effectRatio becomes
                // effectRatio times baseStat.
                bool isRatio = PassiveSkillHandler.SetIsRatio(sb, function);

                if (isRatio)
                {
                    sb.isRatioBuff = true;
                }
                else
                {
                    sb.isRatioBuff = false;
                    sb.effectRatio *= baseStat;
                }

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;
            }
        }

        return false;
    }


    /// <summary>
    /// Same flow as HandleAtkDmg and HandleDef, for Rst functions.
    /// </summary>
    public bool HandleRst(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Rst) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);

                float baseStat = PassiveSkillHandler.GetBaseStat(this.owner, unit, function.valueTarget, function.isOwner);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                bool isRatio = PassiveSkillHandler.SetIsRatio(sb, function);

                if (isRatio)
                {
                    sb.isRatioBuff = true;
                }
                else
                {
                    sb.isRatioBuff = false;
                    sb.effectRatio *= baseStat;
                }

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies a non-ratio StatBuff to every living target of each ResistKnockBack function.
    /// </summary>
    public bool HandleResistKnockBack(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistKnockBack) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);

                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                bool isRatio = PassiveSkillHandler.SetIsRatio(sb, function);

                // Set to false regardless of SetIsRatio, and with no base-stat multiplication, so
                // the function value is used as it is.
                sb.isRatioBuff = false;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same unscaled StatBuff pattern as HandleResistKnockBack, for ResistDebuff functions.
    /// </summary>
    public bool HandleResistDebuff(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistDebuff) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                bool isRatio = PassiveSkillHandler.SetIsRatio(sb, function);

                sb.isRatioBuff = false;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;
            }
        }

        return false;
    }

    /// <summary>
    /// Spawns action blocks instead of buffs. Each BlockGen function spawns EffectValue HERO_SKILL
    /// blocks on the bot's manager when the owner belongs to it, and on the player's manager
    /// otherwise. The block index depends on the target kind.
    /// </summary>
    public bool HandleBlockGen(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.BlockGen) continue;

            // In RPvP an owner on the enemy list stops the whole loop (break, not continue), so
            // later BlockGen functions are not processed either.
            if (BattleWorldManager.CurrentSceneType == SceneType.RPvP && RPvPContext.Shared.GetEnemies().IndexOf(this.owner) != -1) break;

            if (function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY)
            {
                // EffectValue is compared as a float against the int counter, so a value of 2.5
                // spawns three blocks (i = 0, 1, 2) and a value of 0 spawns none.
                for (int i = 0; i < function.EffectValue; i++)
                {
                    // Random.Range with int bounds excludes the maximum, so each block index here
                    // is 0 or 1.
                    var blockType = UnityEngine.Random.Range(0, 2);

                    if (BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(this.owner))
                        BotActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, blockType);
                    else
                        ActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, blockType);
                }
            }
            else if (function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ONESELF)
            {
                // Every block gets the owner's UnitID as its index.
                for (int i = 0; i < function.EffectValue; i++)
                {
                    if (BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(this.owner))
                        BotActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, owner.UnitID);
                    else
                        ActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, owner.UnitID);
                }

            }
            else if (function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.LEADER)
            {
                // Blocks use the leader index of the manager that spawns them.
                for (int i = 0; i < function.EffectValue; i++)
                {
                    if (BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(this.owner))
                        BotActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, BotActionBlockManager.Shared.leaderNum);
                    else
                        ActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, ActionBlockManager.Shared.leaderNum);
                }
            }

            // The effect plays for every BlockGen function that names one, including targets that
            // spawned no blocks.
            if (function.Vfx != null)
            {
                VFXDefinition def = LocalDatabase.Shared.GetDefinition<VFXDefinition>(function.Vfx);
                if (def != null)
                {
                    // Definition offsets are multiplied by 100 before use. The effect is parented
                    // to the caster's transform.
                    var vfx = VFXObject.NewGlobalPositionVFX(def, 1, new Vector2(def.offsetX.Value * 100f, def.offsetY.Value * 100f), passiveOwner.transform);
                    vfxList.Add(vfx);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Applies DamageManipulateBuffs. It returns true when the handler's condition target is
    /// ENEMY_ONHIT and some DmgManipulate function has a duration of 0 and a negative value.
    /// Through OnHandle this result is hidden by the last subscriber's result, so only a direct
    /// caller sees it.
    /// </summary>
    public bool HandleDmgManipulate(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;
        bool clearTargeting = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulate) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);
            
            // Checked before the target loop, so the flag is set even when no target is alive or
            // the target list is empty.
            if(this.passiveDef.Handler.ConditionTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillConditionTarget.ENEMY_ONHIT
                && function.Duration == 0 && function.EffectValue < 0)
            {
                clearTargeting = true;
            }

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                DamageManipulateBuff sb = new DamageManipulateBuff(function.EffectValue, function.Duration, this.passiveDef.Id);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                // Unlike the stat handlers, this buff also takes the function's active_time.
                sb.activeTime = function.active_time;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;
            }
        }

        return clearTargeting;
    }


    /// <summary>
    /// Applies an HPBuff per living target. The base stat is stored on the buff as it is, instead
    /// of being multiplied into effectRatio here.
    /// </summary>
    public bool HandleHP(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.HP) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                HPBuff sb = new HPBuff(function.EffectValue, function.Duration, this.passiveDef.Id);

                // The buff receives the stat chosen by valueTarget and isOwner, measured from
                // this.owner and the target.
                sb.baseStat = PassiveSkillHandler.GetBaseStat(this.owner, unit, function.valueTarget, function.isOwner);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies an unscaled StatBuff for each CRIT_PROB function to every living target, in the same
    /// shape as HandleAtkSpd.
    /// </summary>
    public bool HandleCriticalRatio(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CRIT_PROB) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                var isRatio = PassiveSkillHandler.SetIsRatio(sb, function);
                // Forced to false after SetIsRatio, so the function value goes in without
                // base-stat scaling.
                sb.isRatioBuff = false;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;

            }
        }

        return false;
    }

    /// <summary>
    /// Same unscaled StatBuff flow as HandleCriticalRatio, for CRIT_DMG functions.
    /// </summary>
    public bool HandleCriticalPower(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CRIT_DMG) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                var isRatio = PassiveSkillHandler.SetIsRatio(sb, function);
                sb.isRatioBuff = false;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;

            }
        }

        return false;
    }

    /// <summary>
    /// Same unscaled StatBuff flow, for VAMP functions.
    /// </summary>
    public bool HandleVamp(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.VAMP) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                var isRatio = PassiveSkillHandler.SetIsRatio(sb, function);
                sb.isRatioBuff = false;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;

            }
        }

        return false;
    }
    /// <summary>
    /// Same unscaled StatBuff flow, for PENETRATE_DEF functions. The buff is built as a non-ratio
    /// buff from the raw value.
    /// </summary>
    public bool HandleNormalPenetrate(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.PENETRATE_DEF) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);

                float baseStat = PassiveSkillHandler.GetBaseStat(this.owner, unit, function.valueTarget, function.isOwner);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                var isRatio = PassiveSkillHandler.SetIsRatio(sb, function);
                sb.isRatioBuff = false;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;

            }
        }

        return false;
    }

    /// <summary>
    /// Same flow as HandleNormalPenetrate, for PENETRATE_RST functions.
    /// </summary>
    public bool HandleMagicPenetrate(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.PENETRATE_RST) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                StatBuff sb = new StatBuff(function.EffectValue, function.Duration, this.passiveDef.Id);

                float baseStat = PassiveSkillHandler.GetBaseStat(this.owner, unit, function.valueTarget, function.isOwner);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                var isRatio = PassiveSkillHandler.SetIsRatio(sb, function);
                sb.isRatioBuff = false;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;

            }
        }

        return false;
    }

    /// <summary>
    /// Applies a BarrierBuff per living target, with the base stat stored on the buff.
    /// </summary>
    public bool HandleBarrier(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        bool isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Barrier) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                BarrierBuff sb = new BarrierBuff(function.EffectValue, function.Duration, this.passiveDef.Id);

                // isOwner is passed as true here, whatever the function's own isOwner setting is.
                sb.baseStat = PassiveSkillHandler.GetBaseStat(this.owner, unit, function.valueTarget, true);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                if (function.Vfx != null) sb.vfx = function.Vfx;

                if (unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                    isSucceeded = true;
            }
        }

        return false;
    }


    /// <summary>
    /// Applies a StunDebuff to every target of each Stun function. The function's Duration is used
    /// as the stun length in seconds.
    /// </summary>
    public bool HandleStun(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Stun) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            // This loop has no IsDead filter, and no icon or resist flag is copied onto the
            // debuff.
            foreach (var unit in ret)
            {
                StunDebuff sb = new StunDebuff() { stunDurationSec = function.Duration };
                sb.bufftype = function.bufftype;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed());
            }
        }
        return false;
    }

    /// <summary>
    /// For each UseSkill function, marks the caster's stack-skill buffs to ignore the skill, then
    /// makes the caster run it at the function's SkillPower.
    /// </summary>
    public bool HandleUseSkill(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseSkill) continue;

            // A null SkillName ends the whole method (return, not continue), so later UseSkill
            // functions are not run either.
            if (function.SkillName == null)
                return false;

            // The ignore name is written before RunSkill, so the stack-skill buffs already carry
            // it when the skill starts.
            List<BaseBuff> baseBuffs = passiveOwner.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.STACK_SKILL);
            if(baseBuffs.Count > 0)
            {
                foreach(var b in baseBuffs)
                {
                    StackSkillBuff ssb = b as StackSkillBuff;
                    ssb.ignoreskillname = function.SkillName;
                }
            }

            passiveOwner.ActionManager.RunSkill(function.SkillName, function.SkillPower, true);
        }

        return false;
    }

    /// <summary>
    /// Removes at most one effect per target for each Purify function. Own side (ONESELF, ALLY)
    /// loses one debuff; enemies (ENEMY, ENEMY_ONHIT) lose one buff. LEADER is not listed, so it
    /// removes nothing.
    /// </summary>
    public bool HandlePurify(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Purify) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            // In RemoveBuff, isBuff false removes an entry with a negative effectRatio, and isBuff
            // true removes an entry with zero or positive effectRatio.
            switch (function.Target)
            {
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ONESELF:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY:
                    foreach (var unit in ret)
                        RemoveBuff(unit, false, 1);
                    break;
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY_ONHIT:
                    foreach (var unit in ret)
                        RemoveBuff(unit, true, 1);
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// For each Summon function, clones the owner's unit definition from the source that fits the
    /// scene, swaps in the character named by SkillName at level SkillPower, and spawns it next to
    /// the owner. A SummonBuff on the owner then tracks the summoned unit.
    /// </summary>
    public bool HandleSummon(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Summon) continue;

            // Every branch below reads the party entry at owner.UnitID, so the owner's UnitID must
            // be a valid index into that party.
            BattleUnitDefinition unitDefinition = null;
            switch (GlobalSceneManager.Shared.CurrentSceneType)
            {
                case SceneType.BATTLE:
                case SceneType.Dungeon:
                case SceneType.Practice:
                case SceneType.Secret:
                    unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                    break;
                case SceneType.PVP:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                    }
                    else
                    {
                        unitDefinition = PvPData.Get().EnemyParty[owner.UnitID].Clone();
                    }
                    break;
                // On the player side, the definition comes from PlayerInfo's party when the owner
                // is found among the raid heroes, and from RaidData's party when it is not. A raid
                // owner on the foe side stops the handler with false.
                case SceneType.RAID:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        bool isHero = true;

                        foreach (var unit in RaidContext.Shared.GetHeroes())
                        {
                            if (unit.UniqueID == owner.UniqueID)
                            {
                                isHero = false;
                                break;
                            }
                        }

                        if (!isHero)
                        {
                            unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                        }
                        else
                        {
                            unitDefinition = RaidData.Get().party[owner.UnitID].Clone();
                        }
                    }
                    else
                    {
                        return false;
                    }
                    break;
                case SceneType.RPvP:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                    }
                    else
                    {
                        unitDefinition = RPvPData.Get().party[owner.UnitID].Clone();
                    }
                    break;
                case SceneType.Soul:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                    }
                    else
                    {
                        unitDefinition = BattleContext.Shared.GetAnotherParty()[owner.UnitID].unitDefinition.Clone();
                    }
                    break;
                case SceneType.TW:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        unitDefinition = TWContext.Shared.GetHeroes()[owner.UnitID].unitDefinition.Clone();
                    }
                    else
                    {
                        unitDefinition = TWContext.Shared.GetAnotherParty()[owner.UnitID].unitDefinition.Clone();
                    }
                    break;
                // An unlisted scene returns false at once and abandons any remaining Summon
                // functions.
                default:
                    return false;
            }

            BattleUnit summonUnit;

            // The new unit joins the owner's own side, using that side's party layout key.
            if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                summonUnit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN), BattleWorldManager.Shared.PlayerSide, "def.p_friend.party");
            else
                summonUnit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN), BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party");

            // The cloned definition keeps the owner's other data but takes the summon's character.
            // Weapon and costume are cleared so the owner's gear does not carry over.
            var summonDefiinition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(function.SkillName);
            unitDefinition.character = summonDefiinition;
            unitDefinition.OwnWeapon = null;
            unitDefinition.SetUnitCostume(null);

            // A hero has its exData replaced by a clone of PlayerUnitExData before
            // PlayerUnitExData.level is set to SkillPower. A monster gets new ex data whose level
            // is SkillPower.
            if (unitDefinition.IsHero)
            {
                unitDefinition.exData = unitDefinition.PlayerUnitExData.Clone();
                unitDefinition.PlayerUnitExData.level = function.SkillPower;
            }
            else if(unitDefinition.IsMonster)
            {
                PlayerUnitExData ex = new PlayerUnitExData();
                ex.level = function.SkillPower;
                unitDefinition.exData = ex;
            }

            // The summon always starts at training step 0, whatever the owner's step is.
            unitDefinition.trainingStep = 0;

            summonUnit.Setup(unitDefinition, 1);
            // The summon stands 100 units ahead of the owner along its facing. With the owner at x
            // 200 and a direction value of -1, it appears at x 100, at the fixed ground height of
            // -152.
            summonUnit.PosX = owner.transform.localPosition.x + (100f * owner.ArmySideDirectionValue); 
            summonUnit.PosY = -152f;
            summonUnit.IsMoveLock = function.isMoveLock;
            summonUnit.ownerUniqueID = owner.UniqueID;

            // Deferred to the next frame after Setup. The summon is put under custom control,
            // plays "appear" if it has that animation and "attack1" otherwise, and when the clip
            // ends it goes idle and starts moving.
            MuInterval.NextFrameOnceUnique(() =>
            {
                summonUnit.ActionManager.ForceCustom(true);

                if(summonUnit.FBXCharacter.IsAvailableAni("appear"))
                {
                    summonUnit.FBXCharacter.Play("appear", (o) => 
                    {
                        summonUnit.ActionManager.CurrentActionState = UnitActionManager.ActionState.IDLE;
                        summonUnit.MoveRun();
                    });
                }
                else
                {
                    summonUnit.FBXCharacter.Play("attack1", (o) => 
                    {
                        summonUnit.ActionManager.CurrentActionState = UnitActionManager.ActionState.IDLE;
                        summonUnit.MoveRun();
                    });
                }
            }, false);

            // Appending the summon's UniqueID to the passive id gives every summon its own buff
            // id, so several summons from one passive can coexist.
            SummonBuff sb = new SummonBuff(0, function.Duration, this.passiveDef.Id + summonUnit.UniqueID);
            sb.p = this;
            sb.summonUnit = summonUnit;
            sb.bufftype = function.bufftype;
            sb.isIgnoreTimescale = function.isIgnoreTimeScale;

            // The buff goes on the owner, not on the summon. It holds this passive and the
            // summoned unit.
            owner.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed());
        }

        return false;
    }

    /// <summary>
    /// Kills the summoned unit only while the world still lists it, so a unit that has already been
    /// removed is left alone.
    /// </summary>
    public void HandleResetSummon(BattleUnit summonUnit)
    {
        if (BattleWorldManager.Shared.Units.Contains(summonUnit))
        {
            summonUnit.ForceKill();
        }
    }

    /// <summary>
    /// For each ChangeSkill function with a skill name, ends any SKILL_CHANGE buffs on the owner.
    /// It then puts the named skill into the first RANGED_FOE slot and applies a SkillChangeBuff
    /// carrying the level and the use limit.
    /// </summary>
    public bool HandleChangeSKill(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        var isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChangeSkill) continue;

            // An entry without a name is skipped, and the other ChangeSkill entries are still
            // processed.
            if (function.SkillName == null)
                continue;

            // Each earlier skill-change buff is removed and then has HandleActiveEnded called on
            // it, so its end handling runs before the slot is changed again.
            List<BaseBuff> buffs = owner.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.SKILL_CHANGE);
            if (buffs.Count != 0)
            {
                foreach (var b in buffs)
                {
                    owner.BuffManager.RemoveBuff(b.uniqueID);
                    b.HandleActiveEnded();
                }
            }

            // Only the first RANGED_FOE slot is changed. Without such a slot, no buff is applied.
            foreach (var skillslot in owner.ActionManager.skillSlots)
            {
                if (skillslot.invoketype == SkillInvokeType.RANGED_FOE)
                {
                    CharacterSkillDefinition csd = CharacterSkillDefinition.Get(function.SkillName);
                    // The old definition is saved only when the keys differ. Reapplying the same
                    // skill keeps the definition saved earlier, so HandleResetSkill still restores
                    // the original one.
                    if (csd.KeyName != skillslot.definition.KeyName)
                    {
                        RangedFOESkill = skillslot.definition;
                        skillslot.definition = csd;
                    }

                    // Applied even when no swap happened, which refreshes the buff for the same
                    // skill.
                    SkillChangeBuff sb = new SkillChangeBuff(1, function.Duration, this.passiveDef.Id);
                    sb.p = this;
                    sb.level = function.SkillPower;
                    sb.limit_count = function.limit_count;
                    sb.isResistable = function.isResistable;
                    sb.bufftype = function.bufftype;
                    sb.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (owner.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                        isSucceeded = true;

                    break;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Puts the saved definition back into the first RANGED_FOE slot. If nothing was saved, the
    /// slot is left as it is.
    /// </summary>
    public void HandleResetSkill()
    {
        foreach (var skillslot in owner.ActionManager.skillSlots)
        {
            if (skillslot.invoketype == SkillInvokeType.RANGED_FOE)
            {
                if (RangedFOESkill != null)
                {
                    skillslot.definition = RangedFOESkill;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Restores the first ROUST slot from RoustSkill, or removes that slot when RoustSkill is null.
    /// </summary>
    public void HandleResetRoust()
    {
        foreach (var skillslot in owner.ActionManager.skillSlots)
        {
            if (skillslot.invoketype == SkillInvokeType.ROUST)
            {
                if (RoustSkill != null)
                {
                    skillslot.definition = RoustSkill;
                }
                else
                {
                    owner.ActionManager.skillSlots.Remove(skillslot);
                }
                // Leaving the loop right after the slot is removed means the changed list is never
                // enumerated again, which would otherwise throw.
                break;
            }
        }
    }

    /// <summary>
    /// Clears the changed definition on the first AB_HERO_SKILL slot, so that slot uses its normal
    /// definition again.
    /// </summary>
    public void HandleResetBlockSkill()
    {
        foreach (var skillslot in owner.ActionManager.skillSlots)
        {
            if (skillslot.invoketype == SkillInvokeType.AB_HERO_SKILL)
            {
                skillslot.definitionChanged = null;
                break;
            }
        }
    }

    /// <summary>
    /// Adds SP to each target of every SPManipulateIndp function. The amount is the chosen base
    /// stat times EffectValue, scaled by damage_revise in PVP and RPvP. Units with an SP manager
    /// gain Sp; pattern-runner units gain ChargedSP instead.
    /// </summary>
    public bool HandleSPManipulateIndp(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SPManipulateIndp) continue;

            var increasedSP = function.EffectValue;
            // For example, EffectValue 0.2 with damage_revise 0.5 and a base stat of 100 adds 100
            // × 0.1 = 10 SP in PVP, and 20 SP elsewhere.
            if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
                increasedSP *= BattleSettingData.Shared.damage_revise;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                // Dead targets are not filtered. A unit with neither an SP manager nor a
                // BattleActionSequentialPatternRunner gains nothing.
                if (unit.SpManager != null)
                {
                    unit.SpManager.Sp += PassiveSkillHandler.GetBaseStat(this.owner, unit, function.valueTarget, true) * increasedSP;
                }
                else if(unit.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
                {
                    // The branch is chosen by an exact type comparison, so a subclass of the
                    // runner gets no SP.
                    BattleActionSequentialPatternRunner runner = unit.ActionManager as BattleActionSequentialPatternRunner;
                    if(runner != null)
                    {
                        runner.ChargedSP += PassiveSkillHandler.GetBaseStat(this.owner, unit, function.valueTarget, true) * increasedSP;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Applies a ThornsBuff, carrying active_time, to every target of each Thorns function, with no
    /// IsDead filter.
    /// </summary>
    public bool HandleThorns(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach(var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Thorns) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach(var unit in ret)
            {
                ThornsBuff sb = new ThornsBuff(function.EffectValue, function.Duration, this.passiveDef.Id);
                sb.bufficon = passiveDef.Bufficon;
                sb.bufftype = function.bufftype;
                sb.isResistable = function.isResistable;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                sb.activeTime = function.active_time;

                unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed());
            }
        }

        return false;
    }

    /// <summary>
    /// Uses only the first ChangePower function and applies its ChangePowerBuff to the owner,
    /// whatever that function's Target is.
    /// </summary>
    public bool HandleChangePower(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        var isSucceeded = false;

        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChangePower) continue;
            // The buff takes the function's value and duration, with SkillPower as its level.
            ChangePowerBuff sb = new ChangePowerBuff(function.EffectValue, function.Duration, this.passiveDef.Id);
            sb.bufficon = passiveDef.Bufficon;
            sb.bufftype = function.bufftype;
            sb.level = function.SkillPower;
            sb.isResistable = function.isResistable;
            sb.isIgnoreTimescale = function.isIgnoreTimeScale;

            if (owner.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
                isSucceeded = true;

            // Leaves after the first match, so later ChangePower entries are never applied.
            break;            
        }

        return false;
    }

    /// <summary>
    /// Spawns a darkened copy of the owner for each Mirror function, using the same per-scene
    /// definition sources as HandleSummon. The copy keeps the owner's own character and is tracked
    /// by a MirrorBuff on the owner.
    /// </summary>
    public bool HandleMirror(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Mirror) continue;

            BattleUnitDefinition unitDefinition = null;
            // The RAID branch follows HandleSummon: the PlayerInfo party when the owner is among
            // the raid heroes, RaidData's party when it is not. A foe-side owner in RAID, or an
            // unlisted scene, returns false.
            switch (GlobalSceneManager.Shared.CurrentSceneType)
            {
                case SceneType.BATTLE:
                case SceneType.Dungeon:
                case SceneType.Practice:
                case SceneType.Secret:
                    unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                    break;
                case SceneType.PVP:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                    }
                    else
                    {
                        unitDefinition = PvPData.Get().EnemyParty[owner.UnitID].Clone();
                    }
                    break;
                case SceneType.RAID:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        bool isHero = true;

                        foreach (var unit in RaidContext.Shared.GetHeroes())
                        {
                            if (unit.UniqueID == owner.UniqueID)
                            {
                                isHero = false;
                                break;
                            }
                        }

                        if (!isHero)
                        {
                            unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                        }
                        else
                        {
                            unitDefinition = RaidData.Get().party[owner.UnitID].Clone();
                        }
                    }
                    else
                    {
                        return false;
                    }
                    break;
                case SceneType.RPvP:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                    }
                    else
                    {
                        unitDefinition = RPvPData.Get().party[owner.UnitID].Clone();
                    }
                    break;
                case SceneType.Soul:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        unitDefinition = PlayerInfo.Shared.party[owner.UnitID].Clone();
                    }
                    else
                    {
                        unitDefinition = BattleContext.Shared.GetAnotherParty()[owner.UnitID].unitDefinition.Clone();
                    }
                    break;
                case SceneType.TW:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        unitDefinition = TWContext.Shared.GetHeroes()[owner.UnitID].unitDefinition.Clone();
                    }
                    else
                    {
                        unitDefinition = TWContext.Shared.GetAnotherParty()[owner.UnitID].unitDefinition.Clone();
                    }
                    break;
                default:
                    return false;
            }

            BattleUnit mirrorUnit;

            if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                mirrorUnit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN), BattleWorldManager.Shared.PlayerSide, "def.p_friend.party");
            else
                mirrorUnit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN), BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party");

            // The function value is passed as Setup's second argument, where HandleSummon passes
            // 1.
            mirrorUnit.Setup(unitDefinition, function.EffectValue);
            mirrorUnit.SetColors_Darken();

            // The mirror is placed 100 units behind the owner (note the minus) at the fixed ground
            // height, and starts moving at once instead of waiting for an animation.
            mirrorUnit.PosX = owner.transform.localPosition.x - (100f * owner.ArmySideDirectionValue);
            mirrorUnit.PosY = -152f;
            mirrorUnit.MoveRun();
            mirrorUnit.ownerUniqueID = owner.UniqueID;

            // 미러는 자기 SP가 전혀 없도록 한다. (미러 복제 후 복제된 유닛의 SP 초기화)
            if (mirrorUnit.SpManager != null)
            {
                // Disposing before nulling releases whatever the SP manager holds before the
                // reference is dropped.
                mirrorUnit.SpManager.Dispose();
                mirrorUnit.SpManager = null;
            }

            // 미러 유닛 상태 보유 수 제한 off if mirror_max = -1
            if (BattleSettingData.Shared.mirror_max != -1)
            {
                var mirror = owner.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.MIRROR);
                // Removes the oldest MIRROR buff only when the count equals the cap exactly. With
                // mirror_max 2 and two mirrors alive, the first buff is dropped before the new one
                // is added, which keeps the count at 2.
                if (mirror.Count == BattleSettingData.Shared.mirror_max && mirror.Count > 0)
                {
                    owner.BuffManager.RemoveBuff(mirror[0].uniqueID);
                }
            }

            // The mirror's UniqueID is appended to the passive id, so each mirror's buff is
            // distinct.
            MirrorBuff buff = new MirrorBuff(0, function.Duration, passiveDef.Id + mirrorUnit.UniqueID);
            buff.p = this;
            buff.mirrorUnit = mirrorUnit;
            buff.bufftype = function.bufftype;
            buff.isIgnoreTimescale = function.isIgnoreTimeScale;

            owner.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(buff, passiveOwner.GetSaftyMotionSpeed());
        }

        return false;
    }

    /// <summary>
    /// Kills the mirror unit only while the world still lists it, so one that is already gone is
    /// not killed twice.
    /// </summary>
    public void HandleResetMirror(BattleUnit mirrorUnit)
    {
        if (BattleWorldManager.Shared.Units.Contains(mirrorUnit))
        {
            mirrorUnit.ForceKill();
        }
    }

    /// <summary>
    /// Applies an AvatarBuff to the owner for each Avatar function. If the buff is accepted, it
    /// reskins the owner as the avatar character: skin, weapon sprite, body scale, and a
    /// transcendence modifier built from the character's parts.
    /// </summary>
    public bool HandleAvatar(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Avatar) continue;

            AvatarBuff sb = new AvatarBuff(1, function.Duration, this.passiveDef.Id);
            sb.isResistable = function.isResistable;
            sb.p = this;

            sb.bufftype = function.bufftype;
            sb.isIgnoreTimescale = function.isIgnoreTimeScale;

            // The visual change runs only when the buff manager accepts the buff, so a rejected
            // buff leaves the owner's look as it was.
            if (owner.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed()))
            {
                var characterDefinition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(function.avatarCharacter);
                FbxUnitHelper.SetSkin(owner.FBXCharacter, characterDefinition.skinTextureName, null, owner.ArmySide);
                
                // The weapon sprite is set twice in a row: first with 1, then with the function's
                // avatarWeapon.
                owner.SprWeapon.SetSprite(1);
                owner.SprWeapon.SetSprite(function.avatarWeapon);
                // The scale is uniform, so an avatarSize of 1.5 enlarges both axes by half.
                owner.BaseBodyScale = new Vector2(function.avatarSize, function.avatarSize);

                // Every existing modifier of the exact transcendence type is removed before the
                // avatar's one is added.
                var modifiers = owner.GetModifiers();
                for (var i = 0; i < modifiers.Count; ++i)
                {
                    if (modifiers[i].GetType() == typeof(BattleUnitTranscendenceModifier))
                    {
                        var tranModifier = modifiers[i] as BattleUnitTranscendenceModifier;
                        owner.RemoveModifier(tranModifier);
                    }
                }

                // With no parts on the character, nothing is added and avatarParts keeps its
                // previous value.
                if (characterDefinition.parts != null)
                {
                    avatarParts = BattleUnitTranscendenceModifier.New(characterDefinition.parts);
                    if (avatarParts != null)
                        owner.AddModifier(avatarParts);
                }

            }
        }

        return false;
    }

    /// <summary>
    /// Undoes HandleAvatar. It restores unit scale, the skin and weapon from the unit's own
    /// definitions, and replaces avatarParts with a modifier built from the unit's own parts.
    /// </summary>
    public void HandleResetAvatar()
    {
        owner.BaseBodyScale = Vector2.one;

        FbxUnitHelper.SetSkin(owner.FBXCharacter, owner.unitDefinition.GetUnitSkinTexture(), null, owner.ArmySide);
        owner.SprWeapon.SetSprite(owner.WeaponDefinition.textureName);

        // Removes the exact modifier instance HandleAvatar stored, then adds a new one from the
        // unit definition.
        owner.RemoveModifier(avatarParts);
        owner.AddModifier(BattleUnitTranscendenceModifier.New(owner.unitDefinition.GetUnitParts()));
    }

    /// <summary>
    /// Applies a TimerBuff named Substitute to every living target of each Substitute function.
    /// </summary>
    public bool HandleSubstitute(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Substitute) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                TimerBuff tb = new TimerBuff(1, function.Duration, "Substitute");
                if(function.Vfx != null) tb.vfx = function.Vfx;
                tb.isResistable = function.isResistable;
                tb.bufftype = function.bufftype;
                tb.isIgnoreTimescale = function.isIgnoreTimeScale;
                // The hash comes from the SUBSITUTE timer type, so the buff is recognised as that
                // timer.
                tb.hashcode = AddStateDefinition.GetTimerHashCode(AddStateDefinition.TIMER_TYPE.SUBSITUTE);

                unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(tb, passiveOwner.GetSaftyMotionSpeed());
            }
        }

        return false;
    }

    /// <summary>
    /// For each Resurrection function, revives up to two dead party members, taken in list order,
    /// and gives them a share of the function's value as HP. If nobody is dead, it heals the
    /// lowest-HP unit on the owner's side instead.
    /// </summary>
    public bool HandleResurrection(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach(var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Resurrection) continue;
        
            // The optional per-function effect marks each healed or revived unit. The fixed
            // resurrection effect below plays every time, whether or not this one exists.
            VFXDefinition def = null;
            if(function.Vfx != null)
            {
                def = LocalDatabase.Shared.GetDefinition<VFXDefinition>(function.Vfx);
            }

            // 아바타 스킬 획득 시 부활 이펙트 존재. 아바타는 사라지는 경우 Dispose를 하게 되고, 이펙트의 경우 아바타 스킬 유닛의 자식으로 존재.
            // 때문에 현재 아바타 스킬의 이펙트는 unit.GetTranform() 값에는 존재하지 않으며, 특정 타겟을 잡을 수 없음으로 부활 당시 MovingCamera의 transform을 parent 값으로 한다.
            VFXDefinition resurrection = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_RESURRECTION");
            if (resurrection != null)
                VFXObject.NewGlobalPositionVFX(resurrection, 1, Vector2.zero, MovingCamera.Shared.transform);

            // Holds the indexes of the units revived in fpList. Its count, 0, 1 or 2, chooses how
            // the healing is split.
            List<int> targetNumber = new List<int>();

            List<BattleUnit> fpList = new List<BattleUnit>();

            // Builds the list of candidates to revive for the scene. Practice is not listed, so it
            // falls through to the default return.
            switch (GlobalSceneManager.Shared.CurrentSceneType)
            {
                case SceneType.BATTLE:
                case SceneType.Dungeon:
                case SceneType.Secret:
                    fpList = new List<BattleUnit>(BattleContext.Shared.GetHeroes());
                    break;
                case SceneType.RAID:
                    // If the owner is among the raid heroes, heroes come first, then friends.
                    // Otherwise friends come first. Because revival follows list order, this
                    // decides whose members are revived first.
                    bool isFriends = true;

                    foreach (var unit in RaidContext.Shared.GetHeroes())
                    {
                        if (unit.UniqueID == owner.UniqueID)
                        {
                            fpList = new List<BattleUnit>(RaidContext.Shared.GetHeroes());
                            fpList.AddRange(RaidContext.Shared.GetFriends());
                            isFriends = false;
                            break;
                        }
                    }

                    if (isFriends)
                    {
                        fpList = new List<BattleUnit>(RaidContext.Shared.GetFriends());
                        fpList.AddRange(RaidContext.Shared.GetHeroes());
                    }
                    break;
                case SceneType.PVP:
                case SceneType.RPvP:
                case SceneType.Soul:
                case SceneType.TW:
                    if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        fpList = new List<BattleUnit>(BattleContext.Shared.GetHeroes());
                    }
                    else
                    {
                        fpList = new List<BattleUnit>(BattleContext.Shared.GetAnotherParty());
                    }
                    break;
                // An unlisted scene returns false and skips any remaining Resurrection functions.
                default:
                    return false;
            }

            // Resurrection is called on each dead unit as it is found, before any HP is added
            // below.
            for (int i = 0; i < fpList.Count; i++)
            {
                if (fpList[i].IsDead)
                {
                    targetNumber.Add(i);
                    fpList[i].Resurrection();

                    // No more than two units are ever revived per function.
                    if (targetNumber.Count == 2)
                        break;
                }
            }

            if (targetNumber.Count == 0)
            {
                BattleUnit member = BattleWorldManager.Shared.GetMinHpUnit(owner.ArmySide, false);
                // With no revival, the lowest-HP unit gains MaxHP × EffectValue. For example,
                // MaxHP 1000 and EffectValue 0.3 add 300 HP.
                member.CurrentHp += (member.MaxHP * function.EffectValue);
                if (def != null)
                {
                    VFXObject.NewGlobalPositionVFX(def, 1, Vector2.zero, member.transform);
                }
            }
            else if (targetNumber.Count == 1)
            {
                // A single revived unit gets half the value. For example, MaxHP 2000 and
                // EffectValue 0.4 give 400 HP.
                fpList[targetNumber[0]].CurrentHp += (fpList[targetNumber[0]].MaxHP * function.EffectValue * 0.5f);
                // Revived units are placed 100 units inside the screen edge on the owner's side:
                // the left edge for LEFT_SIDE, the right edge for any other side.
                if (owner.ArmySide == BattleArmySide.LEFT_SIDE)
                    fpList[targetNumber[0]].PosX = ScreenHelper.Shared.CameraScreenLeft + 100f;
                else
                    fpList[targetNumber[0]].PosX = ScreenHelper.Shared.CameraScreenRight - 100f;

                if (def != null)
                {
                    VFXObject.NewGlobalPositionVFX(def, 1, Vector2.zero, fpList[targetNumber[0]].transform);
                }
            }
            else if (targetNumber.Count == 2)
            {
                // Two revived units each get a quarter. For example, MaxHP 2000 and EffectValue
                // 0.4 give 200 HP each.
                fpList[targetNumber[0]].CurrentHp += (fpList[targetNumber[0]].MaxHP * function.EffectValue * 0.25f);
                if (owner.ArmySide == BattleArmySide.LEFT_SIDE)
                    fpList[targetNumber[0]].PosX = ScreenHelper.Shared.CameraScreenLeft + 100f;
                else
                    fpList[targetNumber[0]].PosX = ScreenHelper.Shared.CameraScreenRight - 100f;
                        
                fpList[targetNumber[1]].CurrentHp += (fpList[targetNumber[1]].MaxHP * function.EffectValue * 0.25f);
                if (owner.ArmySide == BattleArmySide.LEFT_SIDE)
                    fpList[targetNumber[1]].PosX = ScreenHelper.Shared.CameraScreenLeft + 100f;
                else
                    fpList[targetNumber[1]].PosX = ScreenHelper.Shared.CameraScreenRight - 100f;

                if (def != null)
                {
                    VFXObject.NewGlobalPositionVFX(def, 1, Vector2.zero, fpList[targetNumber[0]].transform);
                    VFXObject.NewGlobalPositionVFX(def, 1, Vector2.zero, fpList[targetNumber[1]].transform);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Removes up to number entries from the target's buff list, in list order, matching by the
    /// sign of effectRatio. A zero ratio counts as a buff. A number of 0 removes nothing.
    /// </summary>
    public void RemoveBuff(BattleUnit target, bool isBuff, int number)
    {
        List<BaseBuff> buffs = target.BuffManager.GetBuffs();
        // A null buff list means nothing to remove, so the method returns without doing anything.
        if (buffs == null)
            return;

        int n = 0;

        foreach (var buff in buffs)
        {
            // Checked before each entry, so the method stops as soon as number entries have been
            // removed.
            if (n >= number)
                return;

            // isBuff true matches entries with effectRatio ≥ 0. isBuff false matches entries with
            // effectRatio < 0.
            if ((isBuff && (float)buff.effectRatio >= 0f) || (!isBuff && (float)buff.effectRatio < 0f))
            {
                target.BuffManager.RemoveBuff(buff.uniqueID);
                n++;
            }
        }
    }

    /// <summary>
    /// For every function, whatever its id, zeroes the duration of buffs tagged with passiveDef.Id
    /// on each target, including dead ones. passiveDef.Id is the value most handlers here pass as
    /// the third buff constructor argument.
    /// </summary>
    public bool HandleRemoveBuffs(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                // Setting the duration to zero is how buffs are cleared here, instead of removing
                // them by id.
                unit.BuffManager.SetDurationWithSubname(this.passiveDef.Id, 0);
            }
        }

        return false;
    }

    /// <summary>
    /// Applies an UnknownBuff with value 1 and the function's duration to every living target of
    /// each UNKNOWN function.
    /// </summary>
    public bool HandleUnknown(BattleUnit passiveOwner, BattleUnit onHitTarget = null)
    {
        foreach (var function in this.passiveDef.Handler.functions)
        {
            if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UNKNOWN) continue;

            List<BattleUnit> ret = GetTargets(function.Target, onHitTarget);

            foreach (var unit in ret)
            {
                if (unit.IsDead)
                    continue;

                // Only vfx and the timescale flag are copied onto this buff. Icon, type and resist
                // settings are left at the buff's defaults.
                UnknownBuff sb = new UnknownBuff(1, function.Duration, this.passiveDef.Id);
                if(function.Vfx != null) sb.vfx = function.Vfx;
                sb.isIgnoreTimescale = function.isIgnoreTimeScale;
                unit.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(sb, passiveOwner.GetSaftyMotionSpeed());
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the sliding banner that shows the passive's localized name and short description. It
    /// slides in from the left for the player's side and mirrored from the right for the other
    /// side.
    /// </summary>
    public void ShowDescription()
    {
        // A new instance is made from the prefab on every call.
        GameObject slideEffect = GameObject.Instantiate(Resources.Load("Battle/PassiveDescription")) as GameObject;
        GameObject description = slideEffect.GetChild("Description");

        GameObject name;
        // The icon picks which name label is shown. Any icon other than DEF or SPD uses the ATK
        // label.
        switch (passiveDef.Bufficon)
        {
            case PassiveSkillDefinition.BuffIcon.ATK:
                name = slideEffect.GetChild("NameATK21");
                break;
            case PassiveSkillDefinition.BuffIcon.DEF:
                name = slideEffect.GetChild("NameDEF21");
                break;
            case PassiveSkillDefinition.BuffIcon.SPD:
                name = slideEffect.GetChild("NameSPD21");
                break;
            default:
                name = slideEffect.GetChild("NameATK21");
                break;
        }

        // Every child except the description and the chosen name label is hidden, so exactly one
        // name style is visible.
        for (int i = 0; i < slideEffect.transform.childCount; ++i)
        {
            GameObject child = slideEffect.transform.GetChild(i).gameObject;
            if (child == description || child == name)
                continue;
            child.SetActive(false);
        }

        tk2dTextMesh desc = description.GetComponent<tk2dTextMesh>();
        tk2dTextMesh nameText = name.GetComponent<tk2dTextMesh>();

        // The name and the description are both resolved through the current locale.
        nameText.text = TextLocaleDefinition.GetCurrentLocaleText(passiveDef.Name);

        string descriptionText = TextLocaleDefinition.GetCurrentLocaleText(passiveDef.SimpleDesc);
        // Only single-line text is reshaped: it is cut to 32 characters and split after the 16th.
        // A 40-character text keeps 32 characters as two lines of 16. A 20-character text becomes
        // 16 + 4. Text of 16 characters or fewer is unchanged.
        if (!descriptionText.Contains("\n"))
        {
            if (descriptionText.Length > 32)
                descriptionText = descriptionText.Substring(0, 32);
            if (descriptionText.Length > 16)
                descriptionText = string.Format("{0}\n{1}", descriptionText.Substring(0, 16), descriptionText.Substring(16, descriptionText.Length - 16));
        }

        desc.text = descriptionText;

        // The player's side slides in from the left. Both sides use the same duration, offset,
        // size and speed values.
        if (owner.ArmySide == BattleWorldManager.Shared.PlayerSide)
        {
            BattleWorldManager.Shared.slideEffectManager.newSlideEffectUnique(slideEffect, SlideEffectSide.LEFT, 2f, new Vector2(0f, 75f), new Vector2(545f, 60f), 300f);
        }
        else
        {
            // On the right-hand side, both labels move 65 units to the right and are
            // right-anchored to mirror the left-side layout.
            name.transform.localPosition = name.transform.localPosition.AddXY(new Vector2(65f, 0));
            description.transform.localPosition = description.transform.localPosition.AddXY(new Vector2(65f, 0));
            nameText.anchor = TextAnchor.MiddleRight;
            desc.anchor = TextAnchor.MiddleRight;

            BattleWorldManager.Shared.slideEffectManager.newSlideEffectUnique(slideEffect, SlideEffectSide.RIGHT, 2f, new Vector2(0f, 75f), new Vector2(545f, 60f), 300f);

            tk2dSlicedSprite bg = slideEffect.GetComponent<tk2dSlicedSprite>();
            if (bg != null)
            {
                // A negative Y scale flips the background for the right-hand banner. This step
                // runs only when the prefab has a sliced sprite.
                bg.scale = new Vector3(3, -3, 3);
            }
        }
    }

    /// <summary>
    /// Asks the owner's SP display to show the passive's name with its icon.
    /// </summary>
    public void ShowPassiveNameSP()
    {
        // Units without an SP manager, or a passive without a definition, show nothing here.
        if (owner.SpManager == null || passiveDef == null)
            return;

        owner.SpManager.ShowPassiveName(this.passiveDef.Name, this.passiveDef.Bufficon);
    }
}

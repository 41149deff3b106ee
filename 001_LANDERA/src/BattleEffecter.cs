/*
 * Defines effects that a battle applies to a unit, either as an instant hit through Apply or per
 * tick through ApplyTime. The base class plays hit visuals and calls ApplyBegan on the first timed
 * tick, and the damage and heal subclasses add their own rules. Damage resolves substitution,
 * critical, the hit roll, on-hit passives, the damage itself, berserk bonus damage, stun and
 * knockback in that order. Heal runs on-heal passives before healing. Both look up the source unit
 * by OwnerUID; a damage hit stops after its visuals when that source is gone or dead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BattleEffect
{
    public enum EffectType
    {
        UNKNOWN,
        DAMAGE,
        HEAL,
        BUFF,
    }

    protected EffectType effectType;

    public EffectType Type
    {
        get { return effectType; }
    }

    /// <summary>
    /// Stays -1 until set; damage and heal look up the source unit by this id.
    /// </summary>
    long ownerUID = -1;

    public long OwnerUID
    {
        get { return ownerUID; }
        set { ownerUID = value; }
    }

    /// <summary>
    /// Seconds accumulated by ApplyTime; zero means the timed effect has not started.
    /// </summary>
    public float elapsedSec;

    public string hitVFX;

    protected BattleEffect()
    {
    }

    /// <summary>
    /// Plays the named hit VFX, then the target's own hitEffect, each at the target with its
    /// definition's offsets.
    /// </summary>
    public virtual void Apply(BattleUnit u, int num, float variation)
    {
        if (!string.IsNullOrEmpty(hitVFX))
        {
            VFXDefinition def = LocalDatabase.Shared.GetDefinition<VFXDefinition>(hitVFX);
            VFXObject.NewGlobalPositionVFX(def, 1f, new Vector2(def.offsetX.Value, def.offsetY.Value), u.transform);
        }
        if (u.hitEffect != null)
        {
            VFXObject.NewGlobalPositionVFX(u.hitEffect, 1f, new Vector2(u.hitEffect.offsetX.Value, u.hitEffect.offsetY.Value), u.transform);
        }
    }

    public virtual void ApplyTime(BattleUnit u, float dt_sec)
    {
        // The check is on exactly zero, so a first call with a dt_sec of 0 leaves elapsedSec at 0
        // and ApplyBegan runs again on the next call.
        if (elapsedSec == 0.0f)
        {
            ApplyBegan(u);
        }

        elapsedSec += dt_sec;
    }

    protected virtual void ApplyBegan(BattleUnit u)
    {
    }
}




public class BattleEffectDamage : BattleEffect
{
    public float damage;

    public float push;

    public float pull;

    public float fly;

    public float stun;

    public List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction> onHitsEffect;

    public int level;

    public bool isMagic;

    public bool isShaking;

    public bool dodgeCheck = false;

    public bool substituteCheck = false;

    public float criticalRatio;

    public float criticalPower;

    public float normalPenetrate;

    public float magicPenetrate;

    public float additiveVamp;

    public float hitRate;

    public DamageType skillProp;

    public SkillInvokeType invokeType;

    public BattleEffectDamage()
    {
        effectType = EffectType.DAMAGE;
    }

    public override void Apply(BattleUnit u, int num, float variation)
    {
        if (BattleFlowManager.Shared.StageManager.CurrentRunState != BattleStageManager.RunState.RUNNING)
        {
            return;
        }
        if (u == null || !u.IsAlive)
        {
            return;
        }

        base.Apply(u, num, variation);

        BattleUnit src = BattleWorldManager.Shared.GetUnit(OwnerUID);

        if (src == null || !src.IsAlive)
        {
            return;
        }

        // Redirects the hit to the first unit on the target's side that holds a SUBSITUTE timer;
        // if none has one, u stays the original target. Every step below uses the redirected unit.
        if (substituteCheck)
        {
            List<BattleUnit> units = BattleWorldManager.Shared.GetUnits(u.ArmySide, true);

            uint timerhash = AddStateDefinition.GetTimerHashCode(AddStateDefinition.TIMER_TYPE.SUBSITUTE);

            foreach (BattleUnit _unit in units)
            {

                if (_unit.BuffManager.GetTimer(timerhash) != null)
                {
                    u = _unit;
                    break;
                }
            }
        }

        // The target's resilience subtracts directly from the attacker's critical chance.
        bool isCritical = BattleLogic.IsCritical(criticalRatio - u.Resilience);

        // Example: damage_reduced 0.1, num 2 and variation 0.05 give 0.25, so damage 100 becomes
        // 75; a critical with criticalPower 0.5 then makes it 112.5.
        float dmg_variation = BattleSettingData.Shared.damage_reduced * num + variation;

        float damage_variated = damage * (1.0f - dmg_variation);

        if (isCritical)
        {
            damage_variated *= 1.0f + criticalPower;
        }

        float penetrate = 0;

        if (skillProp == DamageType.MAGIC)
        {
            penetrate = magicPenetrate;
        }
        else
        {
            penetrate = normalPenetrate;
        }

        // The hit roll happens only for positive damage or when dodgeCheck is set, so a
        // zero-damage effect skips it by default.
        if (damage_variated > 0 || dodgeCheck)
        {
            float unluckyPercent = UnityEngine.Random.Range(0f, 1f);

            // With hitRate 0.1 and target Dodge 0.3 this is 0.8, so a roll of 0.8 or more misses,
            // about a 20% chance. A value above 1 can never miss.
            float hitRatePercent = 1 + hitRate - u.Dodge;
            if (unluckyPercent >= hitRatePercent)
            {
                damage_variated = 0;
                u.HandleMiss();

                List<BaseBuff> __l = u.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.DODGE_COUNT);
                if (__l.Count > 0)
                {
                    foreach (DodgeCountBuff _dBuff in __l)
                    {
                        if (_dBuff == null)
                        {
                            continue;
                        }

                        _dBuff.Count += 1;
                    }
                }
                return;
            }
        }

        // On-hit passives run before the damage is dealt, including when damage_variated is zero.
        for (int i = 0; i < onHitsEffect.Count; ++i)
        {
            PassiveSkillHandler.HandleOnHitPassive(onHitsEffect[i], src, u, level, src.UniqueID, isCritical, criticalPower, additiveVamp);
        }

        u.HandleDamage(OwnerUID, damage_variated, isCritical, skillProp, invokeType, penetrate, additiveVamp);

        if (u.ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
        {
            if (EnemyInfoUIController.Shared != null)
                EnemyInfoUIController.Shared.AddEnemyQueue(u);
        }

        if (damage_variated > 0)
        {
            if (isShaking)
            {
                MovingCamera.Shared.AddShake(src.ArmySideDirectionValue);
            }

            // Bonus true damage from the attacker's BERSERK buffs, whose ratios are summed: ratios
            // 0.2 and 0.1 on a 100 hit add 30, never as a critical.
            List<BaseBuff> _l = src.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.BERSERK);
            if (_l.Count > 0)
            {
                float ratio = 0.0f;
                foreach (BerserkBuff bBuff in _l)
                {
                    ratio += (float)bBuff.effectRatio;
                }

                if (ratio > 0.0f)
                {
                    u.HandleDamage(OwnerUID, damage_variated * ratio, false, DamageType.TRUE, SkillInvokeType.UNKNOWN, 0, 0);
                }
            }

            if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon)
            {
                if (DungeonSelectUI.chapterID == "DUNGEON_TRIAL_PAAR")
                {
                    // fly is a field, so this increase stays on the effect object for any later
                    // Apply call.
                    fly = fly + BattleSettingData.Shared.addFly;
                }
            }
        }

        if (stun > 0 && u.BuffManager != null)
        {
            u.BuffManager.ApplyNewBuff(new StunDebuff() { stunDurationSec = stun }, false);
        }

        // Push, pull and fly are passed even when zero; MoveManager decides what a zero does.
        if (u.MoveManager != null)
        {
            u.MoveManager.HandlePushed(push, true);
            u.MoveManager.HandlePulled(pull, true);

            u.MoveManager.HandleFlying(fly, true);
        }
    }

    public override void ApplyTime(BattleUnit u, float dt_sec)
    {
        base.ApplyTime(u, dt_sec);
        // damage is a per-second rate here: a damage of 40 over a 0.5 s tick deals 20.
        u.HandleDamage(OwnerUID, damage * dt_sec, false, DamageType.UNKNOWN, SkillInvokeType.UNKNOWN, 0, 0);
    }

    /// <summary>
    /// Runs when a timed damage effect starts and applies the same movement and stun as a direct
    /// hit.
    /// </summary>
    protected override void ApplyBegan(BattleUnit u)
    {
        base.ApplyBegan(u);

        if (u.MoveManager != null)
        {
            u.MoveManager.HandlePushed(push, true);
            u.MoveManager.HandlePulled(pull, true);
            u.MoveManager.HandleFlying(fly, true);
        }

        if (stun > 0)
        {
            u.BuffManager.ApplyNewBuff(new StunDebuff() { stunDurationSec = stun }, false);
        }
    }
}




public class BattleEffectHeal : BattleEffect
{
    public float heal;

    public List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction> onHealsEffect;

    public int level;

    public BattleEffectHeal()
    {
        effectType = EffectType.HEAL;
    }

    public override void Apply(BattleUnit u, int num, float variation)
    {
        if (BattleFlowManager.Shared.StageManager.CurrentRunState != BattleStageManager.RunState.RUNNING)
        {
            return;
        }
        if (u == null)
        {
            return;
        }

        if (!u.IsAlive)
        {
            return;
        }

        base.Apply(u, num, variation);

        BattleUnit src = BattleWorldManager.Shared.GetUnit(OwnerUID);

        // Passives need the source unit; without it the heal still goes through.
        if (src != null)
        {
            for (int i = 0; i < onHealsEffect.Count; ++i)
            {
                PassiveSkillHandler.HandleOnHitPassive(onHealsEffect[i], src, u, level, OwnerUID, false, 0f, 0f);
            }
        }

        // A zero or negative heal stops after the passives.
        if (heal <= 0)
        {
            return;
        }

        u.HandleHeal(OwnerUID, heal, HealType.HEAL);
    }

    public override void ApplyTime(BattleUnit u, float dt_sec)
    {
        base.ApplyTime(u, dt_sec);
        // heal is a per-second rate, scaled by the tick length like timed damage.
        u.HandleHeal(OwnerUID, heal * dt_sec, HealType.HEAL);
    }

    protected override void ApplyBegan(BattleUnit u)
    {
        base.ApplyBegan(u);
    }
}

/*
 * Concrete buffs and debuffs built on BaseBuff. Each constructor sets the buff's identity
 * (uniqueID, and in most cases BuffName and effectRatio). The buffs then hook BaseBuff's
 * lifecycle: HandleAttached copies a duration into leftActiveDurationSec, HandleActiveBegan
 * applies the effect to the unit, and HandleActiveEnded undoes it, so each change made at the
 * start needs a matching reversal at the end. Stat changes go through the unit's CalBuff methods,
 * and stuns and move locks through paired add and remove calls. The skill-change buffs hand their
 * reset work back to a Passive.
 */
using System.Collections;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;
using CodeStage.AntiCheat.ObscuredTypes;



public class StunDebuff : BaseBuff
{
    /// <summary>
    /// Must be set before the buff is attached, because HandleAttached copies it into the remaining
    /// duration.
    /// </summary>
    public float stunDurationSec;

    public StunDebuff()
    {
        uniqueID = "STUN_DEBUFF";
        BuffName = BuffNameType.STUN;
        effectRatio = -1f;
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    public override void HandleActiveBegan()
    {
        base.HandleActiveBegan();
        // Registers this instance with the unit; the matching RemoveStunDebuff runs when the buff
        // ends.
        unit.AddStunDebuff(this);
    }

    public override void HandleActiveEnded()
    {
        base.HandleActiveEnded();
        unit.RemoveStunDebuff(this);
    }

    public override void HandleAttached(BattleUnit unit)
    {
        base.HandleAttached(unit);

        leftActiveDurationSec = stunDurationSec;
    }
}

public class EntangleDebuff : BaseBuff
{
    public float entangleDuration;

    public EntangleDebuff()
    {
        uniqueID = "ENTANGLE_DEBUFF";
        BuffName = BuffNameType.ENTANGLE;
        effectRatio = 1.0f;
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    public override void HandleActiveBegan()
    {
        base.HandleActiveBegan();
        // Each start adds one move lock and each end removes one.
        unit.AddMoveLock();
    }

    public override void HandleActiveEnded()
    {
        base.HandleActiveEnded();
        unit.RemoveMoveLock();
    }

    public override void HandleAttached(BattleUnit unit)
    {
        base.HandleAttached(unit);
        // entangleDuration must likewise be set before attaching.
        leftActiveDurationSec = entangleDuration;
    }
}

public class DamageManipulateBuff : BaseBuff
{
    public DamageType dmgtype = DamageType.TRUE;
    public UnitJobType jobtype = UnitJobType.UNKNOWN;

    public string stringValue;
    public bool isValue;

    /// <summary>
    /// Seconds that must accumulate between actions; see GetIsActable.
    /// </summary>
    public float delayTime;
    /// <summary>
    /// Defaults to -1. Only a value of 0 blocks GetIsActable, and nothing in this class changes it.
    /// </summary>
    public int activeTime = -1;

    private float elapsedDelayTime;

    /// <summary>
    /// Leaves BuffName unset, unlike the ratio constructor, which sets DMGMANIPULATE.
    /// </summary>
    public DamageManipulateBuff()
    {
        uniqueID = "DAMAGE_MANIPULATE_BUFF";
    }

    public DamageManipulateBuff(float ratio, float duration, string id = "")
    {
        // id is appended to the fixed prefix, so different ids give different uniqueIDs.
        uniqueID = "DAMAGE_MANIPULATE_BUFF" + id;
        effectRatio = ratio;
        leftActiveDurationSec = duration;
        BuffName = BuffNameType.DMGMANIPULATE;
    }

    public override void AdvanceTime(float dt_sec)
    {
        base.AdvanceTime(dt_sec);
        elapsedDelayTime += dt_sec;
    }

    /// <summary>
    /// Returns true once at least delayTime has accumulated and restarts the count on success. With
    /// delayTime 2 and 0.5 s ticks, it first returns true after the fourth tick, then again four
    /// ticks later.
    /// </summary>
    public bool GetIsActable()
    {
        if (elapsedDelayTime >= delayTime && activeTime != 0)
        {
            elapsedDelayTime = 0;
            return true;
        }

        return false;
    }
}

public class StatBuff : BaseBuff
{
    public BuffPropType buffID;

    public string stringValue;

    /// <summary>
    /// The unit's stat value, read in HandleActiveBegan before this buff changes it.
    /// </summary>
    public float currentVal;

    public float finalVal;

    public int activeCount = -1;

    public StatBuff()
    {
        uniqueID = "STAT_BUFF";
    }

    public StatBuff(float ratio, float duration, string id = "")
    {
        // Unlike the other buffs, the id is used alone, with no fixed prefix.
        uniqueID = id;
        effectRatio = ratio;
        leftActiveDurationSec = duration;
        BuffName = BuffNameType.STAT;
    }

    public override void HandleActiveBegan()
    {
        base.HandleActiveBegan();

        // Sets BuffName to match the stat, replacing the name set by the constructor; a buffID
        // with no case keeps the old name and currentVal.
        switch (buffID)
        {
            case (BuffPropType.ATTACK_DAMAGE):
                BuffName = BuffNameType.ATK;
                currentVal = unit.AttackDamage;
                break;

            case (BuffPropType.ATTACK_PER_SEC):
                BuffName = BuffNameType.ATK_SPD;
                currentVal = unit.PrimaryAttackPerSec;
                break;

            case (BuffPropType.DEFENSE):
                BuffName = BuffNameType.DEF;
                currentVal = unit.Defense;
                break;

            case (BuffPropType.RESIST):
                BuffName = BuffNameType.RST;
                currentVal = unit.Resist;
                break;
            case (BuffPropType.NORMAL_PENETRATE):
                BuffName = BuffNameType.NORMAL_PENETRATE;
                currentVal = unit.NormalPenetrate;
                break;
            case (BuffPropType.MAGIC_PENETRATE):
                BuffName = BuffNameType.MAGIC_PENETRATE;
                currentVal = unit.MagicPenetrate;
                break;
            case (BuffPropType.CRITICAL_RATE):
                BuffName = BuffNameType.CRIT_RATIO;
                currentVal = unit.CriticalRate;
                break;

            case (BuffPropType.CRITICAL_POWER):
                BuffName = BuffNameType.CRIT_POWER;
                currentVal = unit.CriticalPower;
                break;

            case (BuffPropType.VAMP_RATE):
                BuffName = BuffNameType.VAMP;
                currentVal = unit.VampRate;
                break;

            case (BuffPropType.RESIST_KNOCKBACK):
                BuffName = BuffNameType.RESIST_KNOCKBACK;
                currentVal = unit.ResistKnockback;
                break;

            case (BuffPropType.RESIST_DEBUFF):
                BuffName = BuffNameType.RESIST_DEBUFF;
                currentVal = unit.ResistDebuff;
                break;

            case (BuffPropType.RESIST_STUN):
                BuffName = BuffNameType.RESIST_STUN;
                currentVal = unit.ResistStun;
                break;

            case (BuffPropType.INTERRUPT_BUFF):
                BuffName = BuffNameType.INTERRUPT_BUFF;
                currentVal = unit.InterruptBuff;
                break;

            case (BuffPropType.HEAL_AMOUNT):
                BuffName = BuffNameType.HEAL_AMOUNT;
                currentVal = unit.HealAmount;
                break;

            case (BuffPropType.RESILIENCE):
                BuffName = BuffNameType.RESILIENCE;
                currentVal = unit.Resilience;
                break;

            case (BuffPropType.DODGE):
                BuffName = BuffNameType.DODGE;
                currentVal = unit.Dodge;
                break;

            case (BuffPropType.HIT_RATE):
                BuffName = BuffNameType.HIT_RATE;
                currentVal = unit.HitRate;
                break;

            case (BuffPropType.MOTION_SPEED):
                BuffName = BuffNameType.MOTION_SPEED;
                currentVal = unit.MotionSpeed;
                break;
        }

        if (unit != null)
        {
            // Ratio buffs multiply the stat by 1 + effectRatio. A ratio of -1 or below would give
            // a factor of zero or less, which no inverse could undo, so that case goes to
            // CalBuffZero instead.
            if (isRatioBuff)
            {
                if ((float)effectRatio <= -1)
                {
                    unit.CalBuffZero(buffID, 1);
                }
                else
                {
                    // Example: effectRatio 0.25 multiplies by 1.25 here, and HandleActiveEnded
                    // multiplies by 0.8 to restore the stat.
                    unit.CalBuffRatio(buffID, 1.0f + (float)effectRatio);
                }
            }
            else
            {
                // Flat buffs add effectRatio now and subtract the same amount at the end.
                unit.CalBuffAddition(buffID, (float)effectRatio);
            }
        }
    }

    /// <summary>
    /// Mirrors HandleActiveBegan step for step, so effectRatio and isRatioBuff must not change
    /// while the buff is active or the reversal will not match.
    /// </summary>
    public override void HandleActiveEnded()
    {
        base.HandleActiveEnded();

        if (unit != null)
        {
            if (isRatioBuff)
            {
                if ((float)effectRatio <= -1)
                {
                    // -1 undoes the +1 passed when the buff began.
                    unit.CalBuffZero(buffID, -1);
                }
                else
                {
                    unit.CalBuffRatio(buffID, 1.0f / (1.0f + (float)effectRatio));
                }
            }
            else
            {
                unit.CalBuffAddition(buffID, -(float)effectRatio);
            }
        }
    }
}

public class BarrierBuff : BaseBuff
{
    public float baseStat;

    private VFXObject vfxBarrier;

    public BarrierBuff()
    {
        uniqueID = "BARRIER_BUFF";
    }

    public BarrierBuff(float ratio, float duration, string id = "")
    {
        uniqueID = "BARRIER_BUFF";
        effectRatio = ratio;
        leftActiveDurationSec = duration;
        BuffName = BuffNameType.BARRIER;
    }

    public override void HandleActiveBegan()
    {
        base.HandleActiveBegan();
        // Example: effectRatio 0.2 and baseStat 500 add 100 barrier on top of any existing amount.
        unit.barrier += (float)effectRatio * baseStat;
    }

    public override void HandleActiveEnded()
    {
        base.HandleActiveEnded();
        // Sets the barrier to zero instead of subtracting, so ending this buff also removes
        // barrier added from other sources.
        unit.barrier = 0;
    }
}

public class SkillChangeBuff : BaseBuff
{
    /// <summary>
    /// Passive whose skill was changed; it is reset when the buff ends.
    /// </summary>
    public Passive p;
    public int limit_count;
    public int level = 1;

    public SkillChangeBuff()
    {
        uniqueID = "SKILL_CHANGE_BUFF";
    }

    public SkillChangeBuff(float ratio, float duration, string id = "")
    {
        uniqueID = "SKILL_CHANGE_BUFF" + id;
        effectRatio = ratio;
        leftActiveDurationSec = duration;
        BuffName = BuffNameType.SKILL_CHANGE;
    }

    public override void HandleActiveEnded()
    {
        base.HandleActiveEnded();
        // p is cleared after the reset, so a second end call does not reset again.
        if (p != null)
        {
            p.HandleResetSkill();
            p = null;
        }
    }
}



public class RoustChangeBuff : BaseBuff
{
    public Passive p;
    public int limit_count;
    public int level = 1;

    public RoustChangeBuff()
    {
        uniqueID = "ROUST_CHANGE_BUFF";
    }

    public RoustChangeBuff(float ratio, float duration, string id = "")
    {
        uniqueID = "ROUST_CHANGE_BUFF" + id;
        effectRatio = ratio;
        leftActiveDurationSec = duration;
        BuffName = BuffNameType.ROUST_CHANGE;
    }

    public override void HandleActiveEnded()
    {
        base.HandleActiveEnded();
        // Same reset-then-clear pattern as SkillChangeBuff, for the roust change.
        p.HandleResetRoust();
        p = null;
    }
}

public class ChangeBlockBuff : BaseBuff
{
    public Passive p;
    public int limit_count;

    public ChangeBlockBuff()
    {
        uniqueID = "CHANGE_BLOCK_BUFF";
    }

    public ChangeBlockBuff(float ratio, float duration, string id = "")
    {
        uniqueID = "CHANGE_BLOCK_BUFF" + id;
        effectRatio = ratio;
        leftActiveDurationSec = duration;
        BuffName = BuffNameType.CHANGE_BLOCK;
    }

    public override void HandleActiveEnded()
    {
        base.HandleActiveEnded();
        // Resets the passive's block skill once and drops the reference.
        if (p != null)
        {
            p.HandleResetBlockSkill();
            p = null;
        }
    }
}

public class ChangePowerBuff : BaseBuff
{
    public int count;
    public int level = 1;
    public int reset_count = -1;

    public ChangePowerBuff()
    {
        uniqueID = "POWER_CHANGE_BUFF";
    }

    public ChangePowerBuff(float ratio, float duration, string id = "")
    {
        uniqueID = "POWER_CHANGE_BUFF" + id;
        effectRatio = ratio;
        leftActiveDurationSec = duration;
        BuffName = BuffNameType.CHANGE_POWER;
    }

    /// <summary>
    /// Only the base ending runs; count and reset_count are not touched here.
    /// </summary>
    public override void HandleActiveEnded()
    {
        base.HandleActiveEnded();
    }
}

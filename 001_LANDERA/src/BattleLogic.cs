/*
 * Stateless combat formulas: critical rolls, kill rewards, level-based stat growth for heroes and
 * monsters, army side helpers, action range and defense-based damage reduction. BattleSettingData
 * supplies the constants for the reduction curve.
 */
using System;
using UnityEngine;

public static class BattleLogic {

    public static bool IsCritical(float critical_rate)
    {
        // Unity's float Random.Range includes both ends, so a rate of 1 always crits, while a rate
        // of 0 crits only on a roll of exactly 0.
        return critical_rate >= UnityEngine.Random.Range(0f, 1f);
    }

    public static int GetMonsterKillGoldReward(BattleUnit mon, BattleUnitReward r)
    {
        return (mon.IsMonster) ? r.GoldAmount : 0;
    }
    
    public static int GetMonsterKillScoreReward(BattleUnit mon, BattleUnitReward r)
    {
        return (mon.IsMonster) ? 0 : 0;
    }

    /// <summary>
    /// The bonus is per-level growth times (level − 1), and null extra data counts as level 1,
    /// giving 0. For example, growth 12 at level 5 gives 48. The monster variants below use the
    /// same formula.
    /// </summary>
    public static float GetHeroGrowthAttackDamage(BattleCharacterDefinition cdef,
        PlayerUnitExData exdata)
    {
        int level = (exdata == null) ? 1 : exdata.level;
        return (cdef.growthAttackDamage * (level - 1));
    }

    public static float GetHeroGrowthHp(BattleCharacterDefinition cdef,
        PlayerUnitExData exdata)
    {
        int level = (exdata == null) ? 1 : exdata.level;
        return (cdef.growthHp * (level - 1));
    }

    public static float GetHeroGrowthDefense(BattleCharacterDefinition cdef,
        PlayerUnitExData exdata)
    {
        int level = (exdata == null) ? 1 : exdata.level;
        return (cdef.growthDefense * (level - 1));
    }

    public static float GetHeroGrowthResist(BattleCharacterDefinition cdef,
        PlayerUnitExData exdata)
    {
        int level = (exdata == null) ? 1 : exdata.level;
        return (cdef.growthResist * (level - 1));
    }

    public static float GetMonsterGrowthAttackDamage(BattleCharacterDefinition cdef,
        MonsterUnitExData exdata)
    {
        int level = (exdata == null) ? 1 : exdata.level;
        
        return (cdef.growthAttackDamage * (level - 1));
    }

    public static float GetMonsterGrowthHp(BattleCharacterDefinition cdef,
        MonsterUnitExData exdata)
    {
        int level = (exdata == null) ? 1 : exdata.level;
        return (cdef.growthHp * (level - 1));
    }

    public static float GetMonsterGrowthDefense(BattleCharacterDefinition cdef,
        MonsterUnitExData exdata)
    {
        int level = (exdata == null) ? 1 : exdata.level;
        // Scales growthDefense, like the hero version.
        return (cdef.growthDefense * (level - 1));
    }

    public static float GetMonsterGrowthResist(BattleCharacterDefinition cdef,
        MonsterUnitExData exdata)
    {
        int level = (exdata == null) ? 1 : exdata.level;
        return (cdef.growthResist * (level - 1));
    }

    public static BattleArmySide GetOppositeArmySide(BattleArmySide side)
    {
        switch (side)
        {
            case BattleArmySide.LEFT_SIDE:
                return BattleArmySide.RIGHT_SIDE;

            case BattleArmySide.RIGHT_SIDE:
                return BattleArmySide.LEFT_SIDE;
            
            default:
                // Any side other than left or right maps to UNKNOWN.
                return BattleArmySide.UNKNOWN;
        }
    }

    public static float GetArmySideDirectionValue(BattleArmySide side)
    {
        switch (side)
        {
            case BattleArmySide.LEFT_SIDE:
                return 1f;

            case BattleArmySide.RIGHT_SIDE:
                return (-1f);
            
            default:
                // Left moves toward +X and right toward −X; any other side falls back to +1.
                return 1f;
        }
    }

    public static float GetActionRange(BattleUnit action_user,
        CharacterSkillDefinition action_def)
    {
        // The unit's own range is used unless the skill is non-null and overrides it, in which
        // case the value comes from GetOverrideRange(0).
        float range = action_user.ActionRange;

        if (action_def != null)
        {
            if (action_def.UseRangeOverride)
            {
                range = action_def.GetOverrideRange(0);
            }
        }

        return range;
    }

    public static float GetReducedDamage(float defense, float penetration,
        float damage)
    {
        // Effective defense is defense minus penetration, clamped at 0.
        float d = defense - penetration;
        if (d < 0f)
        {
            d = 0f;
        }
        
        float dr;
        
        if (defense != 0f)
        {
            // The reduction percentage rises from 0 toward DefenseBound as effective defense
            // grows. With Bound 80, Rate 0.01, defense 150 and penetration 50: d = 100, so dr = 80
            // − 80/2 = 40, and 200 damage becomes 120. If d is 0, dr is also 0.
            dr = BattleSettingData.Shared.DefenseBound - BattleSettingData.Shared.DefenseBound /
                (1 + d * BattleSettingData.Shared.DefenseRate);
        }
        else
        {
            dr = 0f;
        }
        
        return (damage * (100f - dr) * 0.01f);
    }
} //class BattleLogic

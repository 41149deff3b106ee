/*
 * A buff that heals or damages its unit once when it begins and again every tickdelta seconds of
 * update time. A non-negative effectRatio heals by effectRatio times baseStat. A negative one
 * deals that amount as damage, clamped by valueMax or valueMin, with a crit roll of ownerCritRate
 * minus enemyResilience.
 */
using UnityEngine;

public class HPBuff : BaseBuff
{
	public float tickdelta = 1f;
	public long userId = -1;
	public float ownerCritRate = 0;
	public float enemyResilience = 0;
	public float ownerCritPower = 0;
	public float valueMax = -1;
	public float valueMin = -1;
	public DamageType dmgType = DamageType.TRUE;
	public float additiveVamp = 0;
	public float penetration = 0;
	public float baseStat;

	public HPBuff ()
	{
		uniqueID = "HP_BUFF";
	}

	public HPBuff (float ratio, float duration, string id = "")
	{
		uniqueID = "HP_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.HP;
	}

	private float tickTime;
	
	public override void HandleActiveBegan ()
	{
		base.HandleActiveBegan();

		HandleHP();
	}
	
	public override void HandleActiveUpdate (float dt_sec)
	{
		// Leftover time carries over: a 2.5-second step with tickdelta 1 runs two ticks and keeps
		// 0.5. tickdelta must be above 0 for this loop to end.
		tickTime += dt_sec;
		while (tickTime >= tickdelta)
		{
			HandleHP();

			tickTime -= tickdelta;
		}

	}
	
	private void HandleHP ()
	{
		// A tick that comes outside a running stage, or on a dead unit, does nothing, but its time
		// is still used up.
		if(BattleFlowManager.Shared.StageManager.CurrentRunState != BattleStageManager.RunState.RUNNING)
		{
			return;
		}

		if (!unit.IsAlive)
		{
            return;
		}
		
		if ((float)effectRatio >= 0)
		{
			unit.HandleHeal(userId, (float)effectRatio * baseStat, HealType.HEAL);
		}
		else
		{
			float dmg = -(float)effectRatio * baseStat;

            // Each limit is off at -1. valueMin is checked only when valueMax did not clamp; for
            // example, ratio -0.5 with baseStat 400 gives 200, which becomes 150 under a valueMax
            // of 150.
            if (valueMax != -1 && dmg > valueMax)
            {
                dmg = valueMax;
            }
            else if (valueMin != -1 && dmg < valueMin)
            {
                dmg = valueMin;
            }

            bool isCrit = false;

            isCrit = BattleLogic.IsCritical(ownerCritRate-enemyResilience);

            if (isCrit)
            {
                // A crit with ownerCritPower 0.5 turns 100 damage into 150.
                dmg *= 1f + ownerCritPower;
            }

			unit.HandleDamage(userId, dmg, isCrit, dmgType, SkillInvokeType.MANUAL, penetration, additiveVamp);


			// Damage with user id -100 on a foe-side unit is also added to SisterDamageMeters,
			// after the clamp and crit have been applied.
			if(userId == -100 && unit.ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
			{
				BattleWorldManager.Shared.SisterDamageMeters += dmg;
			}
		}
	}
}

/*
 * A timed buff that checks one stat of its unit on every time step. It invokes the add-state in
 * stringValue when that stat crosses a threshold. It fires once per crossing and rearms only after
 * the stat returns inside the limits, so a stat that stays past a threshold does not fire every
 * step. When activeTime is not -1, it caps the number of firings, and the buff removes itself at
 * the last one.
 */
using UnityEngine;

public class StatTimerBuff : BaseBuff {
	public int activeTime = -1;
	/// <summary>
	/// Thresholds, each turned off by -1. The buff fires at or above valueGreater, or at or below
	/// valueLess, and valueGreater is checked first.
	/// </summary>
	public float valueLess = -1;
	public float valueGreater = -1;
	public string stringValue;
	
	public PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget valueTarget;

	/// <summary>
	/// Set by a firing and cleared only when the stat is back strictly between the enabled limits.
	/// </summary>
	private bool isActed;
	
	public StatTimerBuff() {
		uniqueID = "STAT_TIMER_BUFF";
	}
	public StatTimerBuff(float ratio, float duration, string id = "") {
		uniqueID = "STAT_TIMER_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.STAT_TIMER;
	}
	
	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);

		if(!isActed)
		{
			bool cond = false;
			float value = GetBaseStat();
				
			if(valueGreater != -1 && value >= valueGreater)
			{
				cond = true;
			}
			else if(valueLess != -1 && value <= valueLess)
			{
				cond = true;
			}
			
			if(cond)
			{
				isActed = true;
				PassiveSkillHandler.InvokeOtherAddstate(stringValue, unit, null, 1, -1, false, 0, 0);
					
				// With activeTime 2, the second firing brings it to 0 and removes the buff by its
				// uniqueID; at -1 there is no cap.
				if(activeTime != -1)
				{
					activeTime--;
					if(activeTime == 0)
					{
						unit.BuffManager.RemoveBuff(uniqueID);
					}
				}
			}
		}
		else
		{
			float value = GetBaseStat();
			
			// Rearming needs the stat strictly inside the limits: with valueGreater 100, a stat
			// sitting at exactly 100 keeps the buff waiting.
			if((valueGreater == -1 || value < valueGreater) && (valueLess == -1 || value > valueLess))
			{
				isActed = false;
			}
		}
	}
	
	private float GetBaseStat()
	{
		switch (valueTarget) {
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.AtkDmg:
			return unit.AttackDamage;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_PROB:
			return unit.CriticalRate;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_DMG:
			return unit.CriticalPower;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_DEF:
			return unit.NormalPenetrate;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_RST:
			return unit.MagicPenetrate;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HP:
			return unit.PureMaxHP + unit.HPExtend;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.DealtHP:
			return unit.CurrentHp / unit.MaxHP;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.MAXHP:
			return unit.MaxHP;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CurrentHP:
			return unit.CurrentHp;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def:
			return unit.Defense;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst:
			return unit.Resist;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseAtkDmg:
			return unit.PureAtkDmg;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseDef:
			return unit.PureDefense;
		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseRst:
			return unit.PureResist;
		}
		// Value targets that are not listed read as 0, which fires at once if valueLess is 0 or
		// more.
		return 0;
	}
}

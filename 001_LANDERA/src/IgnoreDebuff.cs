/*
 * An IGNORE_DEBUFF buff holding a ratio, a duration and a value target, with no behavior of its
 * own beyond BaseBuff.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;
using static PassiveSkillDefinition;

public class IgnoreDebuff : BaseBuff
{
	public PassiveSkillHandlerDefinition.PassiveSkillValueTarget valueTarget;

	public IgnoreDebuff(float ratio, float duration, string id = "")
	{
		uniqueID = "IGNORE_DEBUFF" + id;

		effectRatio = ratio;
		leftActiveDurationSec = duration;

		BuffName = BaseBuff.BuffNameType.IGNORE_DEBUFF;
	}
}

/*
 * Each frame, this buff checks whether any unit of the opposing side lies within range and invokes
 * inRange or outRange through PassiveSkillHandler on the owner.
 */
using UnityEngine;
using System.Collections.Generic;
using static PassiveSkillDefinition;
using CodeStage.AntiCheat.ObscuredTypes;

public class RangeTimer : BaseBuff
{
	public float range;

	public string inRange;

	public string outRange;

	public PassiveSkillHandlerDefinition.PassiveSkillTarget target;

	public bool isOwner;

	public RangeTimer (float ratio, float duration, string id = "")
	{
		uniqueID = "RANGE_TIMER_BUFF" + id;

		effectRatio = ratio;
		leftActiveDurationSec = duration;

		BuffName = BaseBuff.BuffNameType.RANGE_TIMER;
	}

	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);

		bool isInRange = false;

		List<BattleUnit> units = BattleWorldManager.Shared.GetUnits (unit.OppositeArmySide, true);

		foreach (BattleUnit u in units) {
			// The horizontal front-position gap is divided by 80, the factor ShowEffect uses for
			// horizontal offsets: 240 apart gives 3, which is in range when range is 3.5.
			float distance = Mathf.Abs(u.FrontPosX - unit.FrontPosX) / 80.0f;

			if (distance < range) {
				isInRange = true;
				break;
			}
		}

		string finalString;

		if (isInRange) {
			finalString = inRange;
		} else {
			finalString = outRange;
		}

		// Runs on every call, not only when the in-range result changes.
		PassiveSkillHandler.InvokeOtherAddstate (finalString, unit, null);
	}
}

/*
 * A buff whose Count setter, once the value reaches activecount, resets the count to 0 and invokes
 * the add-state named in stringValue on the unit.
 */
using UnityEngine;

public class DodgeCountBuff : BaseBuff {
	public int activecount = 0;
	public int Count
	{
		// With activecount 3, setting Count to 1, 2, then 3 fires once and leaves it at 0; with
		// activecount 0, every set fires.
		set{_count = value;
			if(_count >= activecount)
			{
				_count = 0;
				PassiveSkillHandler.InvokeOtherAddstate(stringValue, unit, null, 1, -1, false, 0, 0);
			}}
		get{return _count;}
	}
	private int _count = 0;
	public string stringValue;

	public DodgeCountBuff() {
		uniqueID = "DODGE_COUNT_BUFF";
	}
	public DodgeCountBuff(float ratio, float duration, string id = "") {
		uniqueID = "DODGE_COUNT_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.DODGE_COUNT;
	}
}

/*
 * A buff whose Count setter fires the add-state in stringValue on the unit and resets the count to
 * 0 each time the value reaches activecount.
 */
using UnityEngine;

public class NormalCountBuff : BaseBuff {
	public int activecount = 0;
	public int Count
	{
		// With activecount 4, the fourth increment fires and the count starts again from 0; with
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

	public NormalCountBuff() {
		uniqueID = "NORMAL_COUNT_BUFF";
	}
	public NormalCountBuff(float ratio, float duration, string id = "") {
		uniqueID = "NORMAL_COUNT_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.NORMAL_COUNT;
	}
}

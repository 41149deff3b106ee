/*
 * A buff whose Count setter counts up toward activecount. On reaching it, the setter resets the
 * count to 0 and invokes the stringValue add-state on the unit.
 */
using UnityEngine;

public class MagicCountBuff : BaseBuff {
	public int activecount = 0;
	public int Count
	{
		// With activecount 2, setting Count to 1 then 2 fires on the second set; a jump straight
		// past the threshold also fires, just once.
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
	
	public MagicCountBuff() {
		uniqueID = "MAGIC_COUNT_BUFF";
	}
	public MagicCountBuff(float ratio, float duration, string id = "") {
		uniqueID = "MAGIC_COUNT_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.MAGIC_COUNT;
	}
}

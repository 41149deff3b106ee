/*
 * A timed buff that holds two public counters, activateCount starting at 0 and count at 1; its end
 * handler only calls the base.
 */
using UnityEngine;

public class CountBuff : BaseBuff {
	public int activateCount = 0;
	public int count = 1;
	public CountBuff() {
		uniqueID = "COUNT_BUFF";
	}
	public CountBuff(float ratio, float duration, string id = "") {
		uniqueID = "COUNT_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.COUNT;
	}
	
	public override void HandleActiveEnded () {
		base.HandleActiveEnded();
	}
}

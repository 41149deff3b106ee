/*
 * A CRITICAL_TIMER buff with a second clock: GetIsActable returns true once delayTime has passed
 * and restarts that clock, so callers get at most one true per delay period.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

public class CriticalTimer : BaseBuff
{
	public float delayTime;
	private float elapsedDelayTime = 0.0f;

	public string stringValue;
	public string elseStringValue;

	public CriticalTimer(float ratio, float duration, string id = "")
	{
		uniqueID = "CRITICAL_TIMER_BUFF" + id;

		effectRatio = ratio;
		leftActiveDurationSec = duration;

		BuffName = BaseBuff.BuffNameType.CRITICAL_TIMER;
	}

	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);

		// Receives the unscaled dt, because the base scales only its own copy of the parameter.
		elapsedDelayTime += dt_sec;
	}

	public bool GetIsActable() {
		if (elapsedDelayTime >= delayTime) {
			elapsedDelayTime = 0.0f;

			return true;
		} else {
			return false;
		}
	}
}

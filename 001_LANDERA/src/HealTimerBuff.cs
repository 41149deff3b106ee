/*
 * A timed buff with a delay clock. AdvanceTime adds each step's time, and GetIsActable returns
 * true and restarts the clock once delayTime has passed.
 */
using UnityEngine;

public class HealTimerBuff : BaseBuff {
	public int activeTime = -1;
	public float delayTime = 0;
	private float elapsedDelayTime;
	public string stringValue;

	public HealTimerBuff() {
		uniqueID = "HEAL_TIMER_BUFF";
	}
	public HealTimerBuff(float ratio, float duration, string id = "") {
		uniqueID = "HEAL_TIMER_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.HEAL_TIMER;
	}
	
	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);
		elapsedDelayTime += dt_sec;
	}
	
	/// <summary>
	/// The reset happens inside the check, so a second call in the same step returns false unless
	/// delayTime is 0.
	/// </summary>
	public bool GetIsActable()
	{
		if( elapsedDelayTime >= delayTime)
		{
			elapsedDelayTime = 0;
			return true;
		}
		return false;
	}
}

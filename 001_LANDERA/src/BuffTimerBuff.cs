/*
 * A timed buff with a delay clock. AdvanceTime adds each step's time, and GetIsActable returns
 * true and restarts the clock once delayTime is reached.
 */
using UnityEngine;

public class BuffTimerBuff : BaseBuff {
	public int activeTime = -1;
	public float delayTime = 0;
	private float elapsedDelayTime;
	public string stringValue;
	public bool isBuff = true;

	public BuffTimerBuff() {
		uniqueID = "BUFF_TIMER_BUFF";
	}
	public BuffTimerBuff(float ratio, float duration, string id = "") {
		uniqueID = "BUFF_TIMER_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.BUFF_TIMER;
	}
	
	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);
		elapsedDelayTime += dt_sec;
	}

	/// <summary>
	/// With delayTime 0, every poll returns true, because the clock starts at 0.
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

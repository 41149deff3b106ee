/*
 * A timed buff with a delay clock. AdvanceTime adds each step's time, and GetIsActable returns
 * true and restarts the clock once delayTime is reached; effectFrom and stringValue are only
 * stored.
 */
using UnityEngine;

public class SisTimerBuff : BaseBuff {
	public int activeTime = -1;
	public float delayTime = 0;
	private float elapsedDelayTime;
	public string stringValue;
	
	public PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget effectFrom;
	
	public SisTimerBuff() {
		uniqueID = "SIS_TIMER_BUFF";
	}
	public SisTimerBuff(float ratio, float duration, string id = "") {
		uniqueID = "SIS_TIMER_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.SIS_TIMER;
	}
	
	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);
		elapsedDelayTime += dt_sec;
	}
	
	/// <summary>
	/// Polling must come after AdvanceTime in a step, or that step's time is counted toward the
	/// next answer.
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

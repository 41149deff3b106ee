/*
 * A timed buff that keeps its own delay clock alongside its duration: AdvanceTime adds each step's
 * time to it, and GetIsActable returns true once delayTime has passed.
 */
using UnityEngine;

public class AttackTimerBuff : BaseBuff {
	public int activeTime = -1;
	public float delayTime = 0;
	private float elapsedDelayTime;
	public bool isCrit;
	public bool isOwner;
	public bool isRangedFoe;
	public string stringValue;
	public string inRange;
	public string outRange;
	public bool isAll = true;

	public AttackTimerBuff() {
		uniqueID = "ATTACK_TIMER_BUFF";
	}
	public AttackTimerBuff(float ratio, float duration, string id = "") {
		uniqueID = "ATTACK_TIMER_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.ATK_TIMER;
	}
	
	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);
		elapsedDelayTime += dt_sec;
	}
	
	public bool GetIsActable()
	{
		if( elapsedDelayTime >= delayTime)
		{
			// Restarting the count here makes each true answer begin a new wait, so repeated
			// polling yields a fixed interval.
			elapsedDelayTime = 0;
			return true;
		}
		return false;
	}
}

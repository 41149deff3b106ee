/*
 * A timed buff with a delay clock that AdvanceTime feeds. GetIsActable answers true and starts a
 * fresh wait each time delayTime is reached.
 */
using UnityEngine;

public class EnemyBuffTimerBuff : BaseBuff {
	public int activeTime = -1;
	public float delayTime = 0;
	private float elapsedDelayTime;
	public string stringValue;
	public bool isBuff = true;

	public EnemyBuffTimerBuff() {
		uniqueID = "ENEMY_BUFF_TIMER_BUFF";
	}
	public EnemyBuffTimerBuff(float ratio, float duration, string id = "") {
		uniqueID = "ENEMY_BUFF_TIMER_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.ENEMY_BUFF_TIMER;
	}
	
	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);
		elapsedDelayTime += dt_sec;
	}
	
	/// <summary>
	/// Any overshoot is dropped on reset: with delayTime 1, an elapsed 1.4 restarts at 0, not 0.4.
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

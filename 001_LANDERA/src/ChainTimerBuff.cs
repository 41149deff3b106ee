/*
 * A timed buff with a delay clock that is polled through GetIsActable. It also holds skill power
 * values that GetIsSamePower matches against.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChainTimerBuff : BaseBuff {
	public int activeTime = -1;
	public float delayTime = 0;
	private float elapsedDelayTime;
	public int[] skillpower;
	public string stringValue;
	
	public PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget effectFrom;
	
	public ChainTimerBuff() {
		uniqueID = "CHAIN_TIMER_BUFF";
	}
	public ChainTimerBuff(float ratio, float duration, string id = "") {
		uniqueID = "CHAIN_TIMER_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.CHAIN_TIMER;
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
			elapsedDelayTime = 0;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns true as soon as any value in powerList appears in skillpower, and false for an empty
	/// list. skillpower must be non-null, since Array.IndexOf throws on a null array.
	/// </summary>
	public bool GetIsSamePower(List<int> powerList)
	{
		foreach(int p in powerList)
		{
			if(System.Array.IndexOf(skillpower, p) != -1)
			{
				return true;
			}
		}
		return false;
	}
}

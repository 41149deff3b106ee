/*
 * A timed buff that adds itself to the unit's BuffManager timers under hashcode when it begins and
 * removes that entry when it ends. hashcode therefore has to stay the same while the buff is
 * active.
 */
using UnityEngine;

public class TimerBuff : BaseBuff
{
	public int activeTime = -1;
	public TimerBuff ()
	{
		uniqueID = "TIMER_BUFF";
	}
	
	public TimerBuff (float ratio, float duration, string id = "")
	{
		uniqueID = "TIMER_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.TIMER;
	}

	public override void HandleActiveBegan ()
	{
		base.HandleActiveBegan();

		unit.BuffManager.AddTimer(hashcode, this);
	}

	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();

		unit.BuffManager.RemoveTimer(hashcode);
	}
}

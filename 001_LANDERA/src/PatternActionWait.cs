/*
 * Completes once elapsed time reaches waitDurationSec. With 1 second and ticks of 0.4, it
 * completes on the third tick, at 1.2.
 */
using UnityEngine;

public class PatternActionWait : PatternAction
{
    public float waitDurationSec        = 1.0f;
	
	public PatternActionWait(GameObject go) : base(go) {}

	public override bool AdvanceTime (float dt_sec)
	{
		if (!base.AdvanceTime (dt_sec)) return false;
		if (this.ElapsedSec >= this.waitDurationSec) this.DoSetComplete();
		return true;
	}
}

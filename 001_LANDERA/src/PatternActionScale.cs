/*
 * Scales gameObject evenly in x and y from ipscale, sampled at the total elapsed time. It
 * completes on the first tick past ipscale.durationSec instead of writing a scale on that tick.
 */
using UnityEngine;

public class PatternActionScale : PatternAction
{
	public InterpolateFloat		ipscale;
	
	public PatternActionScale(GameObject go) : base(go)
	{
		ipscale = new InterpolateFloat();
	}

	public override bool AdvanceTime (float dt_sec)
	{
		if (!base.AdvanceTime(dt_sec)) return false;
		// Update receives the total elapsed time, not dt.
		ipscale.Update(this.elapsedSec);
		
		if (this.elapsedSec <= ipscale.durationSec) {
			this.gameObject.transform.localScale		= new Vector3(ipscale.value, ipscale.value, 1);
		} else {
			DoSetComplete();
		}
		return true;
	}
}

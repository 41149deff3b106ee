/*
 * Moves gameObject from where it was at Reset to ipPos.end through the ipPos interpolator over
 * ipPos.durationSec, then snaps to the end and completes.
 */
using UnityEngine;

public class PatternActionMoveEase : PatternActionMove
{
	public InterpolateVector2E ipPos;	// 現在地から目的地まで.
	
	public PatternActionMoveEase(GameObject go) : base(go)
	{
		ipPos		 = new InterpolateVector2E();
	}

	public override void Reset ()
	{
		base.Reset ();
		// The start point is read at Reset, so the object's position at that moment becomes the
		// start.
		ipPos.begin		= gameObject.LocalXY();
		ipPos.ResetTime(ipPos.durationSec);
	}

	public override bool AdvanceTime (float dt_sec)
	{
		// The base call also runs PatternActionMove's straight-line step. The position written
		// below replaces that result.
		if (!base.AdvanceTime (dt_sec)) return false;

		if (ipPos.durationSec >= this.elapsedSec) {
			ipPos.AdvanceTime(dt_sec);
			this.gameObject.transform.localPosition		= ipPos.value;
		} else {
			this.gameObject.transform.localPosition		= ipPos.end.ToXY0();
			DoSetComplete();
		}

		return true;
	}
}

/*
 * Moves gameObject in a straight line toward destPosition at movePerSec units per second, and
 * finishes on the tick when the remaining distance fits in one step.
 */
using System;
using UnityEngine;

public class PatternActionMove : PatternAction
{
	public float movePerSec;					// 秒間何PX進むか
	public Vector2 destPosition;				// 目的地
	public Vector2 lastMoveDirection;
	
	public PatternActionMove(GameObject go) : base(go) {}

	public override void Reset ()
	{
		base.Reset ();
		this.lastMoveDirection	= Vector2.zero;
	}

	public override bool AdvanceTime (float dt_sec)
	{
		if (!base.AdvanceTime(dt_sec)) return false;
		// Any exception during the move is caught and dropped, and the tick still returns true.
		try {
			Vector2 current		= this.gameObject.transform.localPosition.GetXY();
			Vector2 moveDiff	= destPosition - current;
			this.lastMoveDirection	= moveDiff.normalized;
			float mvlen			= movePerSec * dt_sec;
			
			// Snaps instead of overshooting. At 100 per second and dt 0.1 the step is 10, so a
			// remaining 5 lands exactly on destPosition and completes.
			if (moveDiff.magnitude <= mvlen) {
				this.gameObject.transform.localPosition		= destPosition.ToXYN(this.gameObject.LocalZ());
				DoSetComplete();
			} else {
				this.gameObject.transform.localPosition		= (current + this.lastMoveDirection * mvlen).ToXYN(this.gameObject.LocalZ());
			}
		} catch (Exception) {
		}
	
		return true;
	}
}

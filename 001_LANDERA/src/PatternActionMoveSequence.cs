/*
 * Walks through the positions list, using each entry in turn as the destination of the
 * straight-line move. Each arrival calls DoSetComplete, which advances destIndex and cancels
 * completion unless the last pass has ended.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PatternActionMoveSequence : PatternActionMove
{
	public event PatternActionMoveSequenceDelegate OnDestinationChanged;

	public List<Vector2>		positions		= new List<Vector2>();
	public int				destIndex		= 0;

	public int				repeatCount				= 0;
	public int				repeatMax				= 0;
	public bool				IsInfiniteLoop {
		get { return this.repeatMax < 0; }
		set {
			if (value == true) this.repeatMax		= -1;
			else this.repeatMax						= 0;
		}
	}
	
	public PatternActionMoveSequence(GameObject go) : base(go)
	{}

	public override void Dispose()
	{
		OnDestinationChanged		= null;
		positions.Clear();
		positions					= null;
		base.Dispose();
	}

	public override void Reset ()
	{
		base.Reset ();
		this.destIndex				= 0;
		this.repeatCount			= 0;
		// Needs at least one position in the list.
		this.destPosition			= positions[this.destIndex];
	}

	public override void DoSetComplete()
	{
		// afterSetCompleteFunc and OnDestinationChanged fire at every waypoint, before completion
		// is cancelled.
		base.DoSetComplete();
		if (OnDestinationChanged != null) OnDestinationChanged(this);

		this.destIndex ++;
		if (this.IsInfiniteLoop) {
			if (this.destIndex >= positions.Count) this.destIndex		= 0;
			CancelComplete();
			this.destPosition	= positions[this.destIndex];
		} else if (this.destIndex >= positions.Count) {
			repeatCount ++;
			// repeatMax counts passes. The default 0 ends after one pass; 2 restarts once and ends
			// when repeatCount reaches 2. A negative value loops forever through the branch above.
			if (repeatCount >= repeatMax) {
			} else {
				CancelComplete();
				this.destIndex		= 0;
				this.destPosition	= positions[this.destIndex];
			}
		} else {
			CancelComplete();
			this.destPosition	= positions[this.destIndex];
		}
	}
}

/*
 * Moves gameObject along a spline through a list of points at movePerSec, using the sum of the
 * straight segment lengths as the path length. SetPositions adds a guide point at each end.
 * AdvanceTime turns the distance travelled into a 0..1 fraction for KyUtil.CSplineInterp, and
 * snaps to the last real point when done. BuildBackMovePosition builds a four-point route that
 * first swings back, away from the target.
 */
using UnityEngine;
using System.Collections.Generic;

public class PatternActionMoveSpline : PatternAction
{
	public float movePerSec;
	protected Vector2[] positions;
	protected float totalDistance;
	public float movedLength;
	
	public bool useGlobalPos;
	
	public PatternActionMoveSpline(GameObject go) : base(go) {}

	public void BuildBackMovePosition(Vector2 target_pos, 
		float move_per_sec=200,
		float back_angle_amount=20, 
		float back_distance=100, 
		float roundnes=20)
	{
		// The amount is made positive and the angle negative, so isleft is true unless the amount
		// is 0. The defaults put the back point 100 units behind the object, rotated by -20
		// degrees.
		back_angle_amount		= Mathf.Abs(back_angle_amount);
		float back_angle		= 0 - back_angle_amount;
		bool isleft				= (back_angle < 0);

		// Set useGlobalPos before this call, because it decides whether the start is read in world
		// or local coordinates.
		Vector2 pos				= useGlobalPos ? gameObject.transform.position.GetXY() : gameObject.LocalXY();
		Vector2 dir				= (target_pos - pos).normalized;
		Vector2 back			= dir.Invert().Rotate(back_angle) * back_distance;
		Vector2 round			= dir.Rotate(isleft ? -90 : 90) * roundnes;
		
		
		List<Vector2> pos_list	= new List<Vector2>();
		pos_list.Add(pos);
		pos_list.Add(pos + back);
		pos_list.Add(pos + round);
		pos_list.Add(target_pos);
		SetPositions(pos_list);
		this.movePerSec			= move_per_sec;
	}


	public void SetPositions(List<Vector2> poslist)
	{
		// Needs at least two points. The guide point lies one unit beyond the first point,
		// continuing the direction from the second point to the first.
		Vector2 startpos = (poslist[0] - poslist[1]).normalized + poslist[0];
		Vector2 endpos = (poslist.Backward(0) - poslist.Backward(1)).normalized + poslist.Backward(0);

		this.positions				= new Vector2[poslist.Count + 2];
		this.positions[0]			= startpos;
		this.positions[this.positions.Length - 1] = endpos;
		this.totalDistance         = 0f;
		this.movedLength			= 0;

		for(int i = 0 ; i < poslist.Count ; i++) {
			this.positions[1+i]	= poslist[i];

			if (i > 0) {
				// Only distances between real points are summed, so the guide points add nothing.
				// This sum of straight segments stands in for the curve length.
				totalDistance += (poslist[i] - poslist[i-1]).magnitude;
			}
		}
	}
	public override void Reset ()
	{
		base.Reset ();
		this.movedLength	= 0;
	}
	
	public override bool AdvanceTime (float dt_sec)
	{
		if (!base.AdvanceTime(dt_sec)) return false;

		float mvlen			= movePerSec * dt_sec;
		this.movedLength	+= mvlen;
		

		if (this.movedLength >= totalDistance) {
			
			if (this.useGlobalPos) {
				// Index Length - 2 is the last real point, just before the trailing guide point.
				this.gameObject.transform.position			=  this.positions[this.positions.Length - 2].ToXY0();    
			} else {
             	this.gameObject.transform.localPosition		=  this.positions[this.positions.Length - 2].ToXY0();    
			}
			DoSetComplete();
           
        } else {
           

			if (this.useGlobalPos) {
				// Fraction example: totalDistance 400 and movedLength 100 pass 0.25.
				this.gameObject.transform.position			=  KyUtil.CSplineInterp(this.positions, movedLength / totalDistance).ToXY0();    
			} else {
           		this.gameObject.transform.localPosition		=  KyUtil.CSplineInterp(this.positions, movedLength / totalDistance).ToXY0();    
			}
        }

		return true;
	}
}

/*
 * Orbits gameObject around circleCenter at movePerSec along the arc, until movedDegree reaches
 * totalTurnningDegree. The radius is taken from the object's current distance to the center on
 * each tick.
 */
using UnityEngine;

public class PatternActionMoveCircle : PatternAction
{
	public float movePerSec;
	public Vector2 circleCenter;
	public float totalTurnningDegree;
	public float movedDegree;
	
	public bool isCCW;
	
	public PatternActionMoveCircle(GameObject go) : base(go)
	{}

	public override void Reset ()
	{
		base.Reset ();
		this.movedDegree	= 0;	
	}

	public override bool AdvanceTime (float dt_sec)
	{
		if (!base.AdvanceTime(dt_sec)) return false;
		Vector2 pos			= this.gameObject.transform.localPosition.GetXY();
		float length		= movePerSec * dt_sec;
		
		Vector2 fixpos			= pos - this.circleCenter;			// 中心から求めたい点
		
		float _totalcircle		= fixpos.magnitude * 3.1415927f * 2;	// 一周の長さ.
		// Arc length becomes degrees through the circumference. A radius of 50 gives about 314.16,
		// so a step of 31.4 turns about 36 degrees.
		float degree			= length / _totalcircle * 360;		// 移動度合いを角度に変換.
		
		Vector2 newpos			= fixpos.Rotate(isCCW ? degree : 0 - degree);
		newpos					+= this.circleCenter;

		this.gameObject.transform.localPosition		= newpos.ToXY0();
		
		movedDegree				+= degree;
		// The angle is not clamped, so the last tick can turn past totalTurnningDegree.
		if (movedDegree >= totalTurnningDegree) DoSetComplete();
		
		return true;
	}
}

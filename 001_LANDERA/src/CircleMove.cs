/*
 * Moves a point on an ellipse around basePos: AdvanceTime advances two angles at their own rates,
 * then sets x from the sine and y from the cosine, each scaled by radius.
 */
using UnityEngine;

public class CircleMove {
	public Vector2 basePos;
	public float degreeX;
	public float degreeY;
	public Vector2 localCirclePos;
	public Vector2 radius = new Vector2(10, 10);
	
	public float degreePerSecX = 10;
	public float degreePerSecY = 10;
	
	public void AdvanceTime(float dt_sec){
		degreeX +=  degreePerSecX * dt_sec;
		degreeY +=  degreePerSecY * dt_sec;
		
		localCirclePos.x = Mathf.Sin(degreeX * Mathf.Deg2Rad) * radius.x + basePos.x;
		localCirclePos.y = Mathf.Cos(degreeY * Mathf.Deg2Rad) * radius.y + basePos.y;
	}
}

using UnityEngine;

/// <summary>
/// A line segment from p1 to p2.
/// </summary>
public struct Line2d
{
	public Vector2 p1;
	public Vector2 p2;

	public Line2d(Vector2 p1, Vector2 p2)
	{
		this.p1 = p1;
		this.p2 = p2;
	}
}

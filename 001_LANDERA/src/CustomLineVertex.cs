/*
 * Holds one line vertex's position, color and width, defaulting to origin, white and 1.
 */
using UnityEngine;

public class CustomLineVertex {
	public Vector3 position = Vector3.zero;
	public Color color = Color.white;
	public float width = 1;
}

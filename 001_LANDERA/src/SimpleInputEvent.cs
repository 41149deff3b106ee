/*
 * Each frame, fires inputDownEvent or inputUpEvent, if set, when mouse button 0 is pressed or
 * released.
 */
using UnityEngine;

public class SimpleInputEvent : MonoBehaviour
{
	public VoidDelegate inputDownEvent;
	public VoidDelegate inputUpEvent;

	void Update () {
		if (Input.GetMouseButtonDown(0) && inputDownEvent != null)
			inputDownEvent();
		if (Input.GetMouseButtonUp(0) && inputUpEvent != null)
			inputUpEvent();
	}
}

// Stand-in for 2D Toolkit's UI input manager and UI clock (tk2dUIManager, tk2dUITime): the manager keeps
// whether input is on and which item is pressed, raises OnAnyPress when an item is pressed and
// OnInputUpdate each frame; the mouse (a finger) presses the item whose collider the main camera's ray
// meets first, and lets it go, a click when still over it; a host or test may also press items itself
// (tk2dUIItem.SimulateClick).
using System;
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	private static tk2dUIManager instance;

	/// <summary>The manager, made on a new object when the scene has none.</summary>
	public static tk2dUIManager Instance
	{
		get
		{
			if (Instance__NoCreate == null)
			{
				instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
			}
			return instance;
		}
	}

	public static tk2dUIManager Instance__NoCreate
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(tk2dUIManager)) as tk2dUIManager;
			}
			return instance;
		}
	}

	public bool InputEnabled = true;
	public event Action OnAnyPress;
	public event Action OnInputUpdate;

	private tk2dUIItem pressedUIItem;
	// The item the mouse pressed, while its button is held.
	private tk2dUIItem touchedUIItem;
	private bool mouseDown;

	public tk2dUIItem PressedUIItem
	{
		get { return pressedUIItem; }
	}

	/// <summary>Whether items take presses now: the manager is on and input is enabled.</summary>
	internal bool AcceptsInput
	{
		get { return enabled && InputEnabled; }
	}

	internal void Pressed(tk2dUIItem item)
	{
		pressedUIItem = item;
		if (OnAnyPress != null) OnAnyPress();
	}

	internal void Released(tk2dUIItem item)
	{
		if (pressedUIItem == item) pressedUIItem = null;
	}

	protected void Update()
	{
		bool down = Input.GetMouseButton(0);
		if (down && !mouseDown)
		{
			touchedUIItem = HitUIItem();
			if (touchedUIItem != null && !touchedUIItem.SimulatePress()) touchedUIItem = null;
		}
		else if (!down && mouseDown && touchedUIItem != null)
		{
			touchedUIItem.SimulateRelease(HitUIItem() == touchedUIItem);
			touchedUIItem = null;
		}
		mouseDown = down;
		if (OnInputUpdate != null) OnInputUpdate();
	}

	/// <summary>The item on the first collider the main camera's ray through the mouse meets (none when that collider holds none).</summary>
	private static tk2dUIItem HitUIItem()
	{
		RaycastHit hit;
		Camera camera = Camera.main;
		return camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out hit) ? hit.collider.GetComponent<tk2dUIItem>() : null;
	}

	protected void OnDestroy()
	{
		if (instance == this) instance = null;
	}
}

/// <summary>The UI's clock: the engine's frame time.</summary>
public static class tk2dUITime
{
	public static float deltaTime
	{
		get { return Time.deltaTime; }
	}
}

// Stand-in for 2D Toolkit's pressable UI item (tk2dUIItem) and the base of the controls built on one
// (tk2dUIBaseItemControl). The mouse presses an item through tk2dUIManager; a host or a test presses an item with
// SimulatePress / SimulateRelease / SimulateClick, which raise OnDown, OnUp, OnClick and OnRelease
// and send the down, up, click and release messages named on the item to sendMessageTarget, as a touch would; presses are ignored while the
// item's object is inactive, the item is disabled, or tk2dUIManager input is off; a press comes after the Start of
// every behaviour waiting for it, as input reaches the game in a frame's Update.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";
	/// <summary>Messages sent to sendMessageTarget when the item is pressed down, lifted, and released.</summary>
	public string SendMessageOnDownMethodName = "";
	public string SendMessageOnUpMethodName = "";
	public string SendMessageOnReleaseMethodName = "";

	/// <summary>Children left out of, and objects added to, the collider fitting (FixColliderBounds).</summary>
	public Transform[] editorIgnoreBounds = new Transform[0];
	public Transform[] editorExtraBounds = new Transform[0];

	public event Action OnDown;
	public event Action OnUp;
	public event Action OnClick;
	public event Action OnRelease;

	private bool isPressed;

	/// <summary>Presses the item (finger down): raises OnDown. Returns false when the item takes no input now.</summary>
	public bool SimulatePress()
	{
		Engine.StartBeforeInput();
		tk2dUIManager manager = tk2dUIManager.Instance;
		if (!enabled || !gameObject.activeInHierarchy || !manager.AcceptsInput) return false;
		isPressed = true;
		manager.Pressed(this);
		Raise(OnDown, SendMessageOnDownMethodName);
		return true;
	}

	/// <summary>Lifts the finger from a pressed item: raises OnUp, then OnClick when released over the item, then OnRelease.</summary>
	public void SimulateRelease(bool overItem = true)
	{
		if (!isPressed) return;
		isPressed = false;
		tk2dUIManager.Instance.Released(this);
		Raise(OnUp, SendMessageOnUpMethodName);
		if (overItem) Raise(OnClick, SendMessageOnClickMethodName);
		Raise(OnRelease, SendMessageOnReleaseMethodName);
	}

	/// <summary>A whole tap: press and release over the item. Returns false when the item takes no input now.</summary>
	public bool SimulateClick()
	{
		if (!SimulatePress()) return false;
		SimulateRelease(true);
		return true;
	}

	/// <summary>Cancels a press (the finger slid away): the item is released without a click.</summary>
	public void Exit()
	{
		SimulateRelease(false);
	}

	/// <summary>Fits the collider to the meshes beneath the item; there are no meshes here, so it stays as set.</summary>
	public void FixColliderBounds()
	{
	}

	private void Raise(Action handler, string methodName)
	{
		if (handler != null) handler();
		if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName))
		{
			sendMessageTarget.SendMessage(methodName, this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class tk2dUIBaseItemControl : MonoBehaviour
{
	public tk2dUIItem uiItem;
	[SerializeField] private GameObject sendMessageTarget;

	public GameObject SendMessageTarget
	{
		get { return sendMessageTarget; }
		set { sendMessageTarget = value; }
	}

	public static void ChangeGameObjectActiveState(GameObject go, bool isActive)
	{
		go.SetActive(isActive);
	}

	public static void ChangeGameObjectActiveStateWithNullCheck(GameObject go, bool isActive)
	{
		if (go != null) go.SetActive(isActive);
	}

	protected void DoSendMessage(string methodName, object param)
	{
		if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName))
		{
			sendMessageTarget.SendMessage(methodName, param, SendMessageOptions.DontRequireReceiver);
		}
	}
}

using UnityEngine;

public class EventSender : MonoBehaviour {

	// Message Receiving Object
	public GameObject eventTarget;
	// Message Name To Receiving
	public string eventName;

	// Use this for initialization
	void Start () {
	
	}

	// Callback Routine From Animation
	public void OnAniEvent(string   anikey)	{
		// Unity SendMessage calls the method named eventName on eventTarget, passing the animation
		// key.
		eventTarget.SendMessage(eventName, anikey);
	}

}

using UnityEngine;

/// <summary>
/// Each handler is an empty placeholder.
/// </summary>
public class GCEventListeners : MonoBehaviour {
	
	void playerLoggedOut()
	{
	}
	
	void reportAchievementFinished(string id)
	{
	}
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}

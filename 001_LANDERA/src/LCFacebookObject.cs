/*
 * Keeps one persistent scene object for the Facebook wrapper. The first instance to wake becomes
 * the shared one and survives scene loads, later copies are destroyed, and reading instance
 * creates one on demand.
 */
using UnityEngine;

public class LCFacebookObject : MonoBehaviour {

	//==============================
	//  Variables
	//==============================

	private static LCFacebookObject lcFacebookObjectInstance = null;

	public static LCFacebookObject instance
	{
		get
		{
			CheckInstance();
			return lcFacebookObjectInstance;
		}
	}


	//==============================
	//  Implementation
	//==============================


	private void Awake()
	{
		CheckInstance(this);
	}

	/// <summary>
	/// Clears the scene-scoped hide callback on each scene load, so a handler from the previous
	/// scene is not called.
	/// </summary>
	private void OnLevelWasLoaded(int level)
	{
        WELROFEN.LCFacebook.onHideUnityCallbackInThis = null;
	}

	
	private static void CheckInstance()
	{
		CheckInstance(null);
	}

	private static void CheckInstance(LCFacebookObject newLCFacebookObject)
	{
		if(newLCFacebookObject != null)
		{
			if(lcFacebookObjectInstance != null)
			{
				Destroy(newLCFacebookObject.gameObject);
			}
			else
			{
				lcFacebookObjectInstance = newLCFacebookObject;
				DontDestroyOnLoad(newLCFacebookObject.gameObject);
			}
		}
		else if(lcFacebookObjectInstance == null)
		{
			GameObject gameObject = new GameObject();
			gameObject.name = "LCFacebook(AutoCreated)";
			
			// AddComponent runs Awake immediately, which registers the new component, so the
			// getter can return it.
			gameObject.AddComponent<LCFacebookObject>();
		}
	}
}

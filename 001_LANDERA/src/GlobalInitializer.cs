/*
 * Sets up the app when its object wakes: it reports the app open, keeps the screen awake, resets
 * time scale and loads settings; the local database starts in Start.
 */
using UnityEngine;


public class GlobalInitializer : MonoBehaviour
{
	void Awake()
	{
		AdXTracking.reportAppOpen( "YOUR_ADX_APP_KEY" , "YOUR_ADX_APP_HASH", "YOUR_FACEBOOK_APP_ID" );

		ImmersiveMode.AddCurrentActivity();

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		Time.timeScale = 1.0f;
		
		Config.LoadSetting();
		
		AudioManager.Shared.DoNothing();
		
		NativeURIParser.Shared.DoNothing();

		lcLogNCrash.init ();
	}

	void Start()
	{
		LocalDatabase.Shared.Init();
	}

	/// <summary>
	/// The screen is kept awake only while the app runs.
	/// </summary>
	void OnApplicationPause( bool isPaused )
	{
		if(isPaused)
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
		else
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}
}

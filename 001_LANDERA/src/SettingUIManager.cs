/*
 * Backs the options popup. Init copies the stored music and sound flags into the two toggles and
 * sets the login labels. Each on/off handler sets its toggle and then saves the toggle's state
 * into GlobalSettingData, with a sound cue. The Google Play button signs out when already signed
 * in and otherwise starts sign-in, which holds the ShotLoading overlay until the callback arrives.
 */
using UnityEngine;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

public class SettingUIManager : Popup
{
	public tk2dUIToggleControl checkBoxBGM;
	public tk2dUIToggleControl checkBoxSFX;
	public tk2dTextMesh txtFacebookLogin;
	public tk2dTextMesh txtGooglePlayLogin;

	bool GoogleAuthenticated => Social.Active.localUser.authenticated;
	bool FacebookAuthenticated = false;
	/// <summary>
	/// Set while a sign-in request is outstanding, so repeated button presses are ignored.
	/// </summary>
	bool isAuthenticating = false;

	public override void Init ()
	{
		checkBoxBGM.IsOn = GlobalSettingData.Shared.UseBGM;
		checkBoxSFX.IsOn = GlobalSettingData.Shared.UseSFX;
		ChangeGooglePlayState();
		ChangeFacebookState();
	}

	void ChangeGooglePlayState()
	{
		if (GoogleAuthenticated)
			txtGooglePlayLogin.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_GOOGLE_LOGOUT");
		else
			txtGooglePlayLogin.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_GOOGLE_LOGIN");
	}

	void ChangeFacebookState()
	{
		if (FacebookAuthenticated)
			txtFacebookLogin.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_FACEBOOK_LOGOUT");
		else
			txtFacebookLogin.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_FACEBOOK_LOGIN");
	}

	public override void Exit ()
	{
		AudioManager.Shared.Play("SND_OPTION_EXIT");
		PopupUIManager.Shared.ListPop(this, true);
	}

	void BGMOn()
	{
		checkBoxBGM.IsOn = true;
		// IsOn is set first so that CheckedBGM saves the new value.
		CheckedBGM();
	}
	
	void BGMOff()
	{
		checkBoxBGM.IsOn = false;
		CheckedBGM();
	}
	
	void SFXOn()
	{
		checkBoxSFX.IsOn = true;
		CheckedSFX();
	}
	
	void SFXOff()
	{
		checkBoxSFX.IsOn = false;
		CheckedSFX();
	}
	
	void CheckedBGM()
	{
		AudioManager.Shared.Play("SND_OPTION_MUSIC");
		GlobalSettingData.Shared.UseBGM = checkBoxBGM.IsOn;
	}
	
	void CheckedSFX()
	{
		AudioManager.Shared.Play("SND_OPTION_SOUND");
		GlobalSettingData.Shared.UseSFX = checkBoxSFX.IsOn;
	}

	void OpenCredit()
	{
		AudioManager.Shared.Play("SND_OPTION_CREDIT");
	}

	void OpenHelp()
	{
		AudioManager.Shared.Play("SND_OPTION_TUTO");
	}

	void tk2dEvent_FaceBook()
	{
	}

	void tk2dEvent_GooglePlay()
	{
		if (Authenticated)
			SignOut();
		else
			Authenticate();
	}

	public bool Authenticated
	{
		get { return Social.Active.localUser.authenticated; }
	}

	public void Authenticate()
	{
		if (GoogleAuthenticated || isAuthenticating) {
			Debug.LogWarning("Ignoring repeated call to Authenticate().");
			return;
		}

		ShotLoading.Shared.Increase();

		PlayGamesPlatform.DebugLogEnabled = Config.IsDebug;
		// Activate makes Play Games the Social.Active platform, which the sign-in below and
		// SignOut's cast both rely on.
		PlayGamesPlatform.Activate();

		isAuthenticating = true;
		
		// 인증
		Social.Active.localUser.Authenticate((bool success) => {
			isAuthenticating = false;
			if (success) {
				Debug.Log("Social(Google Play) ID : " + Social.localUser.id);
				LoadFromCloud();
			} else {
				Debug.LogWarning("Failed to sign in with Google Play Games.");
			}
			ShotLoading.Shared.Decrease();
			ChangeGooglePlayState();
		});
	}

	private void LoadFromCloud ()
	{
	}

	public void SignOut()
	{
		// The label is reset before the sign-out call rather than read back from the platform.
		txtGooglePlayLogin.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_GOOGLE_LOGIN");
		((PlayGamesPlatform)Social.Active).SignOut();
	}
}

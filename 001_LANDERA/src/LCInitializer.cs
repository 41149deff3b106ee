/*
 * Wipes all saved PlayerPrefs while carrying over a fixed set of keys, using a lazily created
 * single instance.
 */
using UnityEngine;
public class LCInitializer
{
	private static LCInitializer _inst;
	private LCInitializer () {}
	public static LCInitializer Inst
	{
		get {
			if(_inst == null){
				_inst = new LCInitializer ();
			}
			return _inst;
		}
	}

	//패치어플군래 공유하는 데이터를 초기화시키면 안되기때문에 어떤 DATA는 남겨둔다 
	public void PlayerPrefsInit()
	{
		// Values must be read before DeleteAll. A key that was absent comes back as its default,
		// for example "false", and is then written out, so every kept key exists afterwards.
		string termFlag = PlayerPrefs.GetString("hsp.terms" ,  "false");
		string packVoiceIntro = PlayerPrefs.GetString("voice.intro.package", "false");
		string packVoiceBasic = PlayerPrefs.GetString("voice.basic.package", "false");
		string packVoiceAddition = PlayerPrefs.GetString("voice.addition.package", "false");
		string voiceLanguage = PlayerPrefs.GetString("voice.language", "default");
		string bundleRegistered = PlayerPrefs.GetString("bundle.register", string.Empty);
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("hsp.terms", termFlag);
		PlayerPrefs.SetString("voice.intro.package", packVoiceIntro);
		PlayerPrefs.SetString("voice.basic.package", packVoiceBasic);
		PlayerPrefs.SetString("voice.addition.package", packVoiceAddition);
		PlayerPrefs.SetString("voice.language", voiceLanguage);
		PlayerPrefs.SetString("bundle.register", bundleRegistered);



		// Written after the wipe so the stored locale matches TextLocaleDefinition.CurrentType.
		PlayerPrefs.SetString("text.locale.key", TextLocaleDefinition.CurrentType.ToString());
	}
}

/*
 * Keeps the first Babelfish component awake as a shared instance and exposes its inspector list of
 * fallback languages through a static field. It reports the device locale by calling Java's
 * Locale.getDefault().toString() on Android.
 */
using UnityEngine;
using System.Collections.Generic;

public class Babelfish : MonoBehaviour
{
	public List<string> fallbackLanguages = new List<string>();

	private static Babelfish instance = null;
	private static List<string> fallbacks;

	void Awake()
	{
		if (instance != null)
		{
			return;
		}
		instance = this;
		// Stores a reference to the list, so static additions show up in this component's list.
		fallbacks = fallbackLanguages;
	}
	
	public static void AddFallbackLanguage(string language)
	{
			fallbacks.Add(language);
	}

	public static string GetAllLanguages()
	{
		string result = GetLanguagesSerialized();
		
		return result;
	}

	static private string GetLanguagesSerialized()
	{
		using (AndroidJavaClass javaLocale = new AndroidJavaClass("java.util.Locale")) {
			using (AndroidJavaObject current = javaLocale.CallStatic<AndroidJavaObject>("getDefault")) {
				return current.Call<string>("toString");
			}
		}
	}
}

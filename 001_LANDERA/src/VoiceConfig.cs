/*
 * Keeps voice package state in PlayerPrefs as the strings kTRUE and kFALSE, plus the chosen voice
 * language, or kDEFAULT when none is saved. Each Confirm method marks its package and, on first
 * use, stores the language from GetSavedVoiceType. ResetVoiceSetting puts every key back to its
 * initial value.
 */
using UnityEngine;

public static class VoiceConfig
{
    public const string kVOICE_INTRO_PACKAGE = "voice.intro.package";
    public const string kVOICE_BASIC_PACKAGE = "voice.basic.package";
    public const string kVOICE_ADDITION_PACKAGE = "voice.addition.package";
    public const string kVOICE_LANGUAGE = "voice.language";

    public const string kTRUE = "true";
    public const string kFALSE = "false";
    public const string kDEFAULT = "default";

    private static readonly TextLocalType _kVOICE_ENABLE_TYPE = TextLocalType.ZH_TW | TextLocalType.JA_JP;

    public static bool IsConfirmedIntro { get { return kTRUE == PlayerPrefs.GetString(kVOICE_INTRO_PACKAGE, kFALSE); } }
    public static bool IsConfirmedBasic { get { return kTRUE == PlayerPrefs.GetString(kVOICE_BASIC_PACKAGE, kFALSE); } }
    public static bool IsConfirmedAddition { get { return kTRUE == PlayerPrefs.GetString(kVOICE_ADDITION_PACKAGE, kFALSE); } }

    public static void ConfirmIntro()
    {
        PlayerPrefs.SetString(kVOICE_INTRO_PACKAGE, kTRUE);
        // The language is written only while it is still kDEFAULT, so the first confirmed package
        // fixes it and later confirmations keep it.
        if(kDEFAULT == PlayerPrefs.GetString(kVOICE_LANGUAGE, kDEFAULT))
            PlayerPrefs.SetString(kVOICE_LANGUAGE, GetSavedVoiceType().ToString());
    }

    public static void ConfirmBasic()
    {
        PlayerPrefs.SetString(kVOICE_BASIC_PACKAGE, kTRUE);
        if(kDEFAULT == PlayerPrefs.GetString(kVOICE_LANGUAGE, kDEFAULT))
            PlayerPrefs.SetString(kVOICE_LANGUAGE, GetSavedVoiceType().ToString());
    }

    public static void ConfirmAddition()
    {
        PlayerPrefs.SetString(kVOICE_ADDITION_PACKAGE, kTRUE);
        if(kDEFAULT == PlayerPrefs.GetString(kVOICE_LANGUAGE, kDEFAULT))
            PlayerPrefs.SetString(kVOICE_LANGUAGE, GetSavedVoiceType().ToString());
    }

    /// <summary>
    /// A stored name is parsed only if it is a defined TextLocalType name, so Parse cannot throw;
    /// an unknown value, NONE or kDEFAULT falls back to the current text locale before conversion.
    /// </summary>
    public static TextLocalType GetSavedVoiceType()
    {
        string data = PlayerPrefs.GetString(kVOICE_LANGUAGE, kDEFAULT);

        TextLocalType type = TextLocalType.NONE;
        if(data != kDEFAULT && System.Enum.IsDefined(typeof(TextLocalType), data))
            type = (TextLocalType)System.Enum.Parse(typeof(TextLocalType), data);

        if(type == TextLocalType.NONE)
            type = TextLocaleDefinition.CurrentType;

        return ConvertToVoiceType(type);
	}

    /// <summary>
    /// Returns JA_JP whatever type is passed in; ConvertToVoiceText likewise returns the Japanese
    /// option label for any input.
    /// </summary>
    public static TextLocalType ConvertToVoiceType(TextLocalType type)
    {
        TextLocalType voiceType = type;
        return TextLocalType.JA_JP;
    }

    public static void ResetVoiceSetting()
    {
        PlayerPrefs.SetString(kVOICE_INTRO_PACKAGE, kFALSE);
        PlayerPrefs.SetString(kVOICE_BASIC_PACKAGE, kFALSE);
        PlayerPrefs.SetString(kVOICE_ADDITION_PACKAGE, kFALSE);
        PlayerPrefs.SetString(kVOICE_LANGUAGE, kDEFAULT);	
    }

    public static string ConvertToVoiceText(TextLocalType type)
    {
        TextLocalType voiceType = type;
        return TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_JAPANESE");
    }

    /// <summary>
    /// True only when every flag in type is in the mask, so JA_JP or ZH_TW|JA_JP pass, while a mix
    /// with any other locale does not.
    /// </summary>
    public static bool EnableType(TextLocalType type)
    {
        return (_kVOICE_ENABLE_TYPE & type) == type;
    }
}

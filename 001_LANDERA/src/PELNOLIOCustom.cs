/*
 * Supplies fixed platform settings for the HSP layer: market choices, game identifiers, the OAuth
 * provider derived from the last stored login type, a version string with a market suffix, and a
 * cached voice flag. GetHSPVersion depends on GetChinaOpenMarket, so changing that return value
 * changes the version suffix.
 */
using System;
using System.Text;
using UnityEngine;
using static HSPCore;
using NE.Hsp;

public static class PELNOLIOCustom
{

	public static LHSPChinaOpenMarkets GetChinaOpenMarket()
	{
		
		return LHSPChinaOpenMarkets.NONE;

	}

	public static HSPAndroidMarkets GetAndroidMarket()
	{
		return HSPAndroidMarkets.GOOGLE;
	}


	public static HSPOAuthProviderType GetAuthProviderType(){
		// A missing key falls back to "UNKNOWN". A stored text that is not an HSPLoginType member
		// name makes Enum.Parse throw ArgumentException.
		HSPLoginType lastLoginType = (HSPLoginType)Enum.Parse(typeof(HSPLoginType), PlayerPrefs.GetString("hsp.login.type", HSPLoginType.UNKNOWN.ToString()));
		HSPOAuthProviderType type;
		// AUTO and GUEST map to GUEST, and GOOGLE and FACEBOOK map to themselves. Anything else,
		// including UNKNOWN, also becomes GUEST.
		if(lastLoginType == HSPLoginType.AUTO || lastLoginType == HSPLoginType.GUEST)
		{
			type = HSPOAuthProviderType.GUEST;
		}
		else if(lastLoginType == HSPLoginType.GOOGLE)
		{
			type = HSPOAuthProviderType.GOOGLE;
		}
		else if(lastLoginType == HSPLoginType.FACEBOOK)
		{
			type = HSPOAuthProviderType.FACEBOOK;
		}
		else
		{
			type = HSPOAuthProviderType.GUEST;
		}

		return type;
	}

	public static bool IsChinaOpenMarket()
	{
		return false;
	}

	public static int GetGameNo()
	{
		return 0;
	}

	public static string GetGameId()
	{
		return "YOUR_GAME_ID";
	}

	public static string GetHSPVersion()
	{
		// Each market appends its own suffix; for example, SAMSUNG_APPS yields kVERSION plus
		// ".CA". NONE, the value GetChinaOpenMarket returns, has no case and gets the bare
		// kVERSION.
		switch(GetChinaOpenMarket())
		{
		case LHSPChinaOpenMarkets.ALL: return CurrentBundleVersion.kVERSION + ".XX";break;
		case LHSPChinaOpenMarkets.JRDIAPP: return CurrentBundleVersion.kVERSION + ".C3";break;
		case LHSPChinaOpenMarkets.HSP_KAKAO : return  CurrentBundleVersion.kVERSION + ".CB";break;
		case LHSPChinaOpenMarkets.HSP_CAFEBAZAAR : return CurrentBundleVersion.kVERSION + ".CX";break;
		case LHSPChinaOpenMarkets.HSP_WPOP : return CurrentBundleVersion.kVERSION + ".CU";break;
		case LHSPChinaOpenMarkets.HSP_GRASSHOPPER : return CurrentBundleVersion.kVERSION + ".CI";break;
		case LHSPChinaOpenMarkets.HSP_HEYZAP : return CurrentBundleVersion.kVERSION + ".CF";break;
		case LHSPChinaOpenMarkets.SAMSUNG_APPS : return CurrentBundleVersion.kVERSION + ".CA";break;
		case LHSPChinaOpenMarkets.KONGKAN : return CurrentBundleVersion.kVERSION + ".CK";break;
		case LHSPChinaOpenMarkets.ZHIHE : return CurrentBundleVersion.kVERSION + ".CZ";break;		
		case LHSPChinaOpenMarkets.HSP_HUAWEI : return CurrentBundleVersion.kVERSION + ".CH";break;
		case LHSPChinaOpenMarkets.GAPP : return CurrentBundleVersion.kVERSION + ".CP";break;
		case LHSPChinaOpenMarkets.CNN : return CurrentBundleVersion.kVERSION + ".CN";break;
		case LHSPChinaOpenMarkets.COO : return CurrentBundleVersion.kVERSION + ".CC";break;
		default : return CurrentBundleVersion.kVERSION;			
		}
	}

    // China Only
    private static bool? _enableVoiceForAOSChina = null;
    /// <summary>
    /// Every path through the getter leaves the cached field non-null, so the table is consulted at
    /// most on the first read and later reads return the cached value.
    /// </summary>
    public static bool? EnableVoiceForAOSChina
    {
        get
        {
            if (_enableVoiceForAOSChina != null)
                return _enableVoiceForAOSChina;

            // A missing table caches false, so a table that becomes available later is not seen by
            // this property.
            if (GlobalSettingData.Shared.VoiceTableForAOSChina == null) {
                _enableVoiceForAOSChina = false;
                return _enableVoiceForAOSChina;
            }

            bool isInitialized = false;
			string bundleId = null;
			_enableVoiceForAOSChina = false;
			if(_enableVoiceForAOSChina != isInitialized)
			{
				if (!string.IsNullOrEmpty(bundleId) && GlobalSettingData.Shared.VoiceTableForAOSChina.ContainsKey(bundleId))
				{
                    isInitialized = false;
                    string valString = Convert.ToString(GlobalSettingData.Shared.VoiceTableForAOSChina[bundleId]);
                    if (Boolean.TryParse(valString, out isInitialized))
                        _enableVoiceForAOSChina = isInitialized;
				}
				else
				{
					_enableVoiceForAOSChina = false;
				}
			}
			
			return _enableVoiceForAOSChina;
        }
    }
}

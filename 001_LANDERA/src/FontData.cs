/*
 * Maps a text locale to its font folder, distance-map texture, tk2d data and tk2d material names,
 * and tests locales against a fixed CDN set. Each lookup exists twice: one form reads
 * TextLocaleDefinition.CurrentType, the other takes the locale as an argument, and the two switch
 * tables must stay identical. Chinese locales share one set of names, German and Spanish reuse the
 * Portuguese set, and every other locale falls back to English.
 */
using JsonFx.Json;
using UnityEngine;

public static class FontData
{
	//CDN 리스트
	private static readonly TextLocalType _kCDN_LIST = TextLocalType.KO_KR | TextLocalType.ZH_TW |
		TextLocalType.TH_TH | TextLocalType.ZH_CN | TextLocalType.JA_JP |
			TextLocalType.DE_DE | TextLocalType.ES_ES | TextLocalType.PT_BR;

	/*****************************************************************
	 * @brief 인자로 들어온 값이 CDN 리스트에 포함되어 있는지 여부 체크
	 * @param type (TextLocalType) 검색하는 값
	 * @return bool (true)이면 리스트안에있슴, (false)이면 리스트에 없음
	 *****************************************************************/
	public static bool ContainsCDN(TextLocalType type)
	{
		// Bitwise subset test: true when every bit of type lies in the list, so a combined value
		// like KO_KR|JA_JP is also true; a value with any bit outside the list is false.
		return (_kCDN_LIST & type) == type;
	}

	/// Font를 얻어올 때 필요하슴다 (TextLocaleDefinition.CurrentType 사용하는 버전)
	public static string GetFontFolderName()
	{
		// Only the Korean, Thai and Japanese folders are named after their own locale; the switch
		// matches single values, so a combined flag value lands in default and gets EN_US.
		switch(TextLocaleDefinition.CurrentType)
		{
			case TextLocalType.KO_KR:
			case TextLocalType.TH_TH:
			case TextLocalType.JA_JP:			
				return TextLocaleDefinition.CurrentType.ToString();
			case TextLocalType.ZH_TW:
			case TextLocalType.ZH_CN:
				return "ZH";
			case TextLocalType.DE_DE:
			case TextLocalType.ES_ES:
			case TextLocalType.PT_BR:
				return TextLocalType.PT_BR.ToString();
			default:
				return TextLocalType.EN_US.ToString();
		}		
	}
	/// <summary>
	/// Names are returned exactly as written, including the spaces in the Chinese and Japanese
	/// ones.
	/// </summary>
	public static string GetFontTextureName()
	{
		switch(TextLocaleDefinition.CurrentType)
		{
			case TextLocalType.ZH_TW:
			case TextLocalType.ZH_CN:
				return "chfont20151015 distance map";
				
			case TextLocalType.JA_JP:
				return "jpfont2015101503 distance map";
				
			case TextLocalType.KO_KR:
				return "jejugothic_0_distance_map";
			case TextLocalType.TH_TH:
				return "thai03_distance_map";
			case TextLocalType.DE_DE:
			case TextLocalType.ES_ES:
			case TextLocalType.PT_BR:
				return "portugalfont_distance_map";
			default:
				return "englishfont_distance_map";
		}		
	}
	/// <summary>
	/// Uses the same locale groups as the texture names, with unlisted locales getting the English
	/// tk2d data.
	/// </summary>
	public static string GetFontDataName()
	{
		switch(TextLocaleDefinition.CurrentType)
		{
			case TextLocalType.ZH_TW:
			case TextLocalType.ZH_CN:
				return "tk2dchinesedata";
			case TextLocalType.JA_JP:
				return "tk2djapanesedata";
			case TextLocalType.KO_KR:
				return "tk2dJejugothicdata";
			case TextLocalType.TH_TH:
				return "tk2dthaidata";
			case TextLocalType.DE_DE:
			case TextLocalType.ES_ES:
			case TextLocalType.PT_BR:
				return "tk2dportugaldata";
			default:
				return "tk2denglishdata";
		}		
	}
	/// <summary>
	/// Same grouping again, pairing each locale group with its tk2d material.
	/// </summary>
	public static string GetFontMaterialName()
	{
		switch(TextLocaleDefinition.CurrentType)
		{
			case TextLocalType.ZH_TW:
			case TextLocalType.ZH_CN:
				return "tk2dchinesematerial";
				
			case TextLocalType.JA_JP:
				return "tk2djapanesematerial";

			case TextLocalType.KO_KR:
				return "tk2dJejugothicmaterial";

			case TextLocalType.TH_TH:
				return "tk2dthaimaterial";
				
			case TextLocalType.DE_DE:
			case TextLocalType.ES_ES:
			case TextLocalType.PT_BR:
				return "tk2dportugalmaterial";
				
			default:
				return "tk2denglishmaterial";
		}		
	}

	/// Font를 얻어올 때 필요하슴다 (인자로 넘겨받는 버전)
	public static string GetFontFolderName(TextLocalType type)
	{
		// Same table as the parameterless GetFontFolderName but applied to the given locale, so a
		// change to one must be copied to the other.
		switch(type)
		{
			case TextLocalType.KO_KR:
			case TextLocalType.TH_TH:
			case TextLocalType.JA_JP:			
				return type.ToString();
			case TextLocalType.ZH_TW:
			case TextLocalType.ZH_CN:
				return "ZH";
			case TextLocalType.DE_DE:
			case TextLocalType.ES_ES:
			case TextLocalType.PT_BR:
				return TextLocalType.PT_BR.ToString();
			default:
				return TextLocalType.EN_US.ToString();
		}		
	}
	/// <summary>
	/// Must match the parameterless GetFontTextureName case for case.
	/// </summary>
	public static string GetFontTextureName(TextLocalType type)
	{
		switch(type)
		{
			case TextLocalType.ZH_TW:
			case TextLocalType.ZH_CN:
				return "chfont20151015 distance map";
				
			case TextLocalType.JA_JP:
				return "jpfont2015101503 distance map";
				
			case TextLocalType.KO_KR:
				return "jejugothic_0_distance_map";
				
			case TextLocalType.TH_TH:
				return "thai03_distance_map";
				
			case TextLocalType.DE_DE:
			case TextLocalType.ES_ES:
			case TextLocalType.PT_BR:
				return "portugalfont_distance_map";
				
			default:
				return "englishfont_distance_map";
		}		
	}
	/// <summary>
	/// Must match the parameterless GetFontDataName case for case.
	/// </summary>
	public static string GetFontDataName(TextLocalType type)
	{
		switch(type)
		{
			case TextLocalType.ZH_TW:
			case TextLocalType.ZH_CN:
				return "tk2dchinesedata";
				
			case TextLocalType.JA_JP:
				return "tk2djapanesedata";
				
			case TextLocalType.KO_KR:
				return "tk2dJejugothicdata";
				
			case TextLocalType.TH_TH:
				return "tk2dthaidata";
				
			case TextLocalType.DE_DE:
			case TextLocalType.ES_ES:
			case TextLocalType.PT_BR:
				return "tk2dportugaldata";
				
			default:
				return "tk2denglishdata";
		}		
	}
	/// <summary>
	/// Must match the parameterless GetFontMaterialName case for case.
	/// </summary>
	public static string GetFontMaterialName(TextLocalType type)
	{
		switch(type)
		{
			case TextLocalType.ZH_TW:
			case TextLocalType.ZH_CN:
				return "tk2dchinesematerial";
				
			case TextLocalType.JA_JP:
				return "tk2djapanesematerial";
				
			case TextLocalType.KO_KR:
				return "tk2dJejugothicmaterial";
				
			case TextLocalType.TH_TH:
				return "tk2dthaimaterial";
				
			case TextLocalType.DE_DE:
			case TextLocalType.ES_ES:
			case TextLocalType.PT_BR:
				return "tk2dportugalmaterial";
				
			default:
				return "tk2denglishmaterial";
		}		
	}
}

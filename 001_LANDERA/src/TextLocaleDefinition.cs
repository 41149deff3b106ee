/*
 * Holds one localized string per id and decides which locale the game uses. CurrentType picks the
 * locale on first read from PlayerPrefs or the device language, then caches it. ParseRemote reads
 * CurrentType to keep only the matching column, so the locale is settled before definitions load.
 * GetCurrentLocaleText and TryGetCurrentLocaleText look the id up in LocalDatabase and fall back
 * to a placeholder.
 */
using System;
using System.Collections;
using UnityEngine;

public class TextLocaleDefinition : IKeyDefinitionData
{
	public const string kTEXT_LOCALE_TYPE_KEY = "text.locale.key";

	public const string NO_DATA_TEXT = "need text";

	private string id;

	/// <summary>
	/// NONE marks the locale as not yet resolved; the getter fills it in on first read.
	/// </summary>
	private static TextLocalType _currentType = TextLocalType.NONE;

	public string Id
	{
		get
		{
			return id;
		}
		protected set
		{
			id = value;
		}
	}

	private string Text { get; set; }

	public static TextLocalType CurrentType
	{
		get
		{
			if (_currentType == TextLocalType.NONE)
			{
				// A stored name that is not a TextLocalType member is treated as if nothing had
				// been stored.
				string value = PlayerPrefs.GetString("text.locale.key", TextLocalType.NONE.ToString());
				if (Enum.IsDefined(typeof(TextLocalType), value))
				{
					_currentType = (TextLocalType)Enum.Parse(typeof(TextLocalType), value);
				}
				else
				{
					_currentType = TextLocalType.NONE;
				}
				// The device language decides only when no usable choice was stored.
				if (_currentType == TextLocalType.NONE)
				{
					TextLocalType textLocalType;
					switch (Application.systemLanguage)
					{
					case SystemLanguage.Korean:
						textLocalType = TextLocalType.KO_KR;
						break;
					case SystemLanguage.Japanese:
						textLocalType = TextLocalType.JA_JP;
						break;
					case SystemLanguage.French:
						textLocalType = TextLocalType.FR_FR;
						break;
					case SystemLanguage.Italian:
						textLocalType = TextLocalType.IT_IT;
						break;
					case SystemLanguage.Spanish:
						textLocalType = TextLocalType.ES_ES;
						break;
					case SystemLanguage.Portuguese:
						textLocalType = TextLocalType.PT_BR;
						break;
					case SystemLanguage.Russian:
						textLocalType = TextLocalType.RU_RU;
						break;
					case SystemLanguage.German:
						textLocalType = TextLocalType.DE_DE;
						break;
					case SystemLanguage.Thai:
						textLocalType = TextLocalType.TH_TH;
						break;
					case SystemLanguage.Chinese:
					{
						string allLanguages = Babelfish.GetAllLanguages();
						string upperLanguages = allLanguages.ToUpper();
						// The Babelfish language string is searched case-insensitively, with
						// simplified markers tested first, so a string containing both CN and TW
						// resolves to ZH_CN.
						if (upperLanguages.Contains("CN") || upperLanguages.Contains("HANS"))
						{
							textLocalType = TextLocalType.ZH_CN;
							break;
						}
						if (upperLanguages.Contains("ZH_TW") || upperLanguages.Contains("HANT"))
						{
							textLocalType = TextLocalType.ZH_TW;
							break;
						}
						textLocalType = TextLocalType.EN_US;
						break;
					}
					default:
						textLocalType = TextLocalType.EN_US;
						break;
					}
					// A detected language that Config does not enable falls back to EN_US. The
					// outcome is saved, so later launches skip detection.
					_currentType = ((!Config.EnableLanguage(textLocalType)) ? TextLocalType.EN_US : textLocalType);
					PlayerPrefs.SetString("text.locale.key", _currentType.ToString());
				}
			}
			return _currentType;
		}
		// Changes only the cached value and does not write it to PlayerPrefs. Assigning NONE makes
		// the next read run detection again.
		set
		{
			_currentType = value;
		}
	}

	public string GetDefinitionKeyName()
	{
		return Id;
	}

	public void DisposeDefinition()
	{
		Text = null;
		id = null;
	}

	public void UpdateOutsideLink()
	{
	}

	/// <summary>
	/// Returns the "need text" placeholder when the id is unknown or its text is empty, and logs
	/// the id when Config.IsDebug is set.
	/// </summary>
	public static string GetCurrentLocaleText(string id)
	{
		TextLocaleDefinition definition = LocalDatabase.Shared.GetDefinition<TextLocaleDefinition>(id);
		if (definition != null && !string.IsNullOrEmpty(definition.Text))
		{
			return definition.Text;
		}
		if (Config.IsDebug)
		{
			Debug.LogWarning(id);
		}
		return "need text";
	}

	/// <summary>
	/// Does the same lookup as GetCurrentLocaleText but reports success; on failure, text still
	/// receives the placeholder.
	/// </summary>
	public static bool TryGetCurrentLocaleText(string id, out string text)
	{
		TextLocaleDefinition definition = LocalDatabase.Shared.GetDefinition<TextLocaleDefinition>(id);
		if (definition != null && !string.IsNullOrEmpty(definition.Text))
		{
			text = definition.Text;
			return true;
		}
		if (Config.IsDebug)
		{
			Debug.LogWarning(id);
		}
		text = "need text";
		return false;
	}

	public static TextLocaleDefinition ParseRemote(Hashtable h)
	{
		TextLocaleDefinition textLocaleDefinition = new TextLocaleDefinition();
		// Non-CDN rows carry one column per locale; CDN rows map each text id directly to its
		// text.
		if (!Config.IsCDN)
		{
			string[] keyArray = h.GetKeyArray();
			int num = keyArray.Length;
			for (int i = 0; i < num; i++)
			{
				switch (keyArray[i])
				{
				case "id":
					textLocaleDefinition.id = h[keyArray[i]] as string;
					break;
				default:
					try
					{
						// Column names are upper-cased and parsed as TextLocalType. Names that
						// fail to parse throw and are skipped, and only the column equal to
						// CurrentType is kept.
						TextLocalType textLocalType = (TextLocalType)Enum.Parse(typeof(TextLocalType), keyArray[i].ToUpper());
						if (textLocalType == CurrentType)
						{
							textLocaleDefinition.Text = h[keyArray[i]] as string;
						}
					}
					catch
					{
					}
					break;
				}
			}
		}
		else
		{
			// If the table holds several pairs, the pair enumerated last wins.
			foreach (string textId in h.Keys)
			{
				textLocaleDefinition.id = textId;
				textLocaleDefinition.Text = h[textId] as string;
			}
		}
		return textLocaleDefinition;
	}
}

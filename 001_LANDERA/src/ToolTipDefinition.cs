/*
 * Stores a tooltip URL per locale and a user level range for each id. ParseRemote treats every
 * column other than id and the two level limits as a locale name. GetURL returns the entry for a
 * requested locale, and GetCurrentLocaleToolTipURL calls it with TextLocaleDefinition.CurrentType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ToolTipDefinition : IKeyDefinitionData
{
	private string id;

	protected Dictionary<TextLocalType, string> toolTipTable = new Dictionary<TextLocalType, string>();

	/// <summary>
	/// These defaults stay in place when a row lacks the level-limit columns.
	/// </summary>
	private int minLvl = 5;

	private int maxLvl = 1000;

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

	public int MinLvl
	{
		get
		{
			return minLvl;
		}
		set
		{
			minLvl = value;
		}
	}

	public int MaxLvl
	{
		get
		{
			return maxLvl;
		}
		set
		{
			maxLvl = value;
		}
	}

	public string GetDefinitionKeyName()
	{
		return Id;
	}

	public void DisposeDefinition()
	{
		toolTipTable.Clear();
		toolTipTable = null;
		id = null;
	}

	public void UpdateOutsideLink()
	{
	}

	public static string GetCurrentLocaleToolTipURL(string id)
	{
		return GetURL(TextLocaleDefinition.CurrentType, id);
	}

	/// <summary>
	/// Returns "UNDEFINED:" followed by the id when the definition, the locale entry or its value
	/// is missing; only a missing definition is logged.
	/// </summary>
	public static string GetURL(TextLocalType locale, string id)
	{
		ToolTipDefinition definition = LocalDatabase.Shared.GetDefinition<ToolTipDefinition>(id);
		if (definition == null)
		{
			Debug.LogWarning("null:" + id);
		}
		if (definition != null && definition.toolTipTable.ContainsKey(locale) && definition.toolTipTable[locale] != null)
		{
			return definition.toolTipTable[locale];
		}
		return string.Format("UNDEFINED:{0}", id);
	}

	public static ToolTipDefinition ParseRemote(Hashtable h)
	{
		ToolTipDefinition toolTipDefinition = new ToolTipDefinition();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				toolTipDefinition.id = h[key] as string;
				break;
			case "userLevelLimit_min":
				// The boxed float is truncated, so 12.7 becomes level 12.
				toolTipDefinition.minLvl = (int)(float)h[key];
				break;
			case "userLevelLimit_max":
				toolTipDefinition.maxLvl = (int)(float)h[key];
				break;
			default:
				try
				{
					// Keys are upper-cased before parsing, so a column named "ko_kr" fills KO_KR.
					// Names that fail to parse throw and are ignored.
					TextLocalType localType = (TextLocalType)Enum.Parse(typeof(TextLocalType), key.ToUpper());
					toolTipDefinition.toolTipTable[localType] = h[key] as string;
				}
				catch
				{
				}
				break;
			}
		}
		return toolTipDefinition;
	}
}

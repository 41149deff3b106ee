/*
 * Builds retention reward entries from a remote key/value table and picks them by condition type
 * from the shared local database. ParseRemote fills a fresh instance one key at a time, and any
 * missing key keeps its default. The parsed id is the key used for lookups, and
 * GetDefinitionListByCondType filters every stored entry against one condition type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class RetentionRewardDefinition : IKeyDefinitionData
{
	public enum CONDITION_TYPE
	{
		NOT_DEFINED = 0,
		AFTER_FIRST_LAUNCH = 1,
		FROM_LAST_PLAY = 2,
	}

	string id;
	public string Id { get { return id; } protected set { id = value; } }

	/// <summary>
	/// Only the title starts as an empty string, so a record without pushtext leaves PushText null.
	/// </summary>
	string pushTitle = string.Empty;
	public string PushTitle { get { return pushTitle; } protected set { pushTitle = value; } }

	string pushText;
	public string PushText { get { return pushText; } protected set { pushText = value; } }

	CONDITION_TYPE condType;
	public CONDITION_TYPE CondType { get { return condType; } protected set { condType = value; } }

	int condValue_Sec;
	public int CondValue_Sec { get { return condValue_Sec; } protected set { condValue_Sec = value; } }

	public string GetDefinitionKeyName()
	{
		return Id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static RetentionRewardDefinition ParseRemote(Hashtable h)
	{
		RetentionRewardDefinition definition = new RetentionRewardDefinition();
		foreach (string key in DashExtension.GetKeyArray(h))
		{
			switch (key)
			{
				case "id":
					definition.id = h[key] as string;
					break;
				case "pushtitle":
					definition.pushTitle = h[key] as string;
					break;
				case "pushtext":
					definition.pushText = h[key] as string;
					break;
				case "condtype":
					// Enum.IsDefined on a string matches member names exactly, so "FROM_LAST_PLAY"
					// parses, but "from_last_play" or "2" does not and the type stays NOT_DEFINED.
					if (Enum.IsDefined(typeof(RetentionRewardDefinition.CONDITION_TYPE), h[key] as string))
						definition.condType = (RetentionRewardDefinition.CONDITION_TYPE)Enum.Parse(typeof(RetentionRewardDefinition.CONDITION_TYPE), h[key] as string);
					break;
				case "condvalue_sec":
					// The value must be a boxed float, and its fractional part is truncated, so
					// 90.7 gives 90 seconds.
					definition.condValue_Sec = (int)(float)h[key];
					break;
			}
		}
		return definition;
	}

	public static List<RetentionRewardDefinition> GetDefinitionListByCondType(CONDITION_TYPE eType)
	{
		List<RetentionRewardDefinition> list = new List<RetentionRewardDefinition>();

		RetentionRewardDefinition[] defList = LocalDatabase.Shared.GetDefinitions<RetentionRewardDefinition>();
		foreach (RetentionRewardDefinition def in defList)
		{
			// A new list is returned on each call, and it is empty when no stored entry has this
			// condition type.
			if (def.CondType == eType)
				list.Add(def);
		}
		return list;
	}
}

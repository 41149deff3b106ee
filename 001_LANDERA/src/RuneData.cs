/*
 * Holds one rune definition parsed from a remote table and stored in the shared local database
 * under its ID, with static helpers that look it up by key.
 */
using System;
using System.Collections;

public class RuneData : IKeyDefinitionData
{
	public enum ETYPE
	{
		NORMAL,
		ULTIMATE,
	}

	public string GetDefinitionKeyName()
	{
		return ID;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public string ID { get; set; }
	public string Name { get; set; }
	public string Class { get; set; }
	public string PassiveID { get; set; }
	public RuneData.ETYPE Type { get; set; }
	public int SellPrice { get; set; }
	public string Icon { get; set; }

	public static RuneData GetValue(string key)
	{
		return (LocalDatabase.Shared.GetDefinition<RuneData>(key));
	}

	public static bool ContainsKey(string key)
	{
		// A null result from the lookup counts as absent.
		return (LocalDatabase.Shared.GetDefinition<RuneData>(key) != null);
	}

	public static RuneData ParseRemote(Hashtable h)
	{
		RuneData data = new RuneData();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
				case "id":
					data.ID = h[key] as string;
					break;
				case "name":
					data.Name = h[key] as string;
					break;
				case "class":
					// The class is stored lowercased, so "ABC" becomes "abc".
					data.Class = ((string)h[key]).ToLower();
					break;
				case "passiveid":
					data.PassiveID = h[key] as string;
					break;
				case "type":
					var type = h[key] as string;
					// Uppercasing lets "ultimate" match ULTIMATE, and a name outside the enum
					// leaves Type at NORMAL, its default.
					type = type.ToUpper();
					if (Enum.IsDefined(typeof(RuneData.ETYPE), type))
						data.Type = (RuneData.ETYPE)Enum.Parse(typeof(RuneData.ETYPE), type);
					break;
				case "sellcost":
					// The remote field is named sellcost, and its boxed float is truncated to a
					// whole price.
					data.SellPrice = (int)((System.Single)h[key]);
					break;
				case "icon":
					data.Icon = h[key] as string;
					break;
			}
		}
		return data;
	}
}

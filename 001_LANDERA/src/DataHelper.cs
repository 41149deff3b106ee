/*
 * Loads the bundled settings JSON from Resources and passes its action-block sections to the
 * settings parser and the buff parsers.
 */
using System.Collections;
using UnityEngine;

public static class DataHelper
{
	public const string filename = "JSON/settings_NE_REAL";
	
	public static Hashtable GetGlobalSettingJson()
	{
		var text = Resources.Load(filename) as TextAsset;
		var json = Procurios.Public.JSON.JsonDecode(text.ToString()) as Hashtable;
		return json;
	}

	public static void ParseActionBlockConfig(Hashtable json)
	{
		// Reads the scalar settings from the same table first; ActionBlockSettings.Parse has no
		// case for block_buffs, so it is handled below.
		ActionBlockSettings.Parse(json);

		// block_buffs
		var block_buffs_list = (ArrayList)json["block_buffs"];
		// Each group has a type and a data list. Groups of an unlisted type are skipped, and each
		// entry in a known group is appended to that buff class's static list.
		foreach (Hashtable group in block_buffs_list)
		{
			var group_type = (string)group["type"];
			var datas = group["data"] as ArrayList;

			switch (group_type)
			{
				case "AGGRESIVE":
					foreach (Hashtable h in datas)
					{
						ActionBlockAggresiveBuffDefinition.Parse(h);
					}
					break;
				case "DEFENSIVE":
					foreach (Hashtable h in datas)
					{
						ActionBlockDefensiveBuffDefinition.Parse(h);
					}
					break;
				case "RECOVERY":
					foreach (Hashtable h in datas)
					{
						ActionBlockRecoveryBuffDefinition.Parse(h);
					}
					break;
			}
		}
	}
}

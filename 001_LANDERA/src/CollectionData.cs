using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A single record under the fixed key "hero_collection" that lists collected hero ids and the
/// heroes whose illustrations are collected.
/// </summary>
public class CollectionData : IKeyDefinitionData
{
	public const string kRESULT_DATA_KEY = "hero_collection";

	private List<string> unitIDList = new List<string>();
	private List<string> illustIDList = new List<string>();

	public List<string> UnitIDList
	{
		get
		{
			return unitIDList;
		}
		set
		{
			unitIDList = value;
		}
	}

	public List<string> IllustIDList
	{
		get
		{
			return illustIDList;
		}
		set
		{
			illustIDList = value;
		}
	}

	public string GetDefinitionKeyName()
	{
		return kRESULT_DATA_KEY;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static CollectionData Get()
	{
		return LocalDatabase.Shared.GetDefinition<CollectionData>(kRESULT_DATA_KEY);
	}

	public static CollectionData ParseRemote(Hashtable h)
	{
		CollectionData collectionData = new CollectionData();
		foreach (string current in h.Keys)
		{
			switch (current)
			{
			case "collectionlist":
				collectionData.unitIDList.AddRange(KyUtil.ArrayList2Array<string>(h[current] as ArrayList));
				break;
			case "illustlist":
				collectionData.illustIDList.AddRange(KyUtil.ArrayList2Array<string>(h[current] as ArrayList));
				break;
			}
		}
		return collectionData;
	}

	/// <summary>
	/// Adds the hero's key once and refreshes the new-item markers; nothing happens if no
	/// collection record is loaded.
	/// </summary>
	public static void AddToCollection(BattleCharacterDefinition def)
	{
		if (Get() != null && !Get().UnitIDList.Contains(def.GetDefinitionKeyName()))
		{
			Get().UnitIDList.Add(def.GetDefinitionKeyName());
			LocalNewController.Shared.Refresh();
		}
	}
}

/*
 * Keeps the list of weapon ids the player has collected, as a single definition under the fixed
 * key "weapon_collection". ParseRemote fills it from the "collectionlist" array. AddToCollection
 * and RemoveToCollection edit that stored instance in place and refresh LocalNewController only
 * when the list changes.
 */
using System.Collections;
using System.Collections.Generic;

public class WeaponCollectionData : IKeyDefinitionData
{
	public const string kRESULT_DATA_KEY = "weapon_collection";

	private List<string> weaponIDList = new List<string>();

	public List<string> WeaponIDList
	{
		get
		{
			return weaponIDList;
		}
		set
		{
			weaponIDList = value;
		}
	}

	public string GetDefinitionKeyName()
	{
		return "weapon_collection";
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static WeaponCollectionData Get()
	{
		return LocalDatabase.Shared.GetDefinition<WeaponCollectionData>("weapon_collection");
	}

	public static void ClearDefinition()
	{
	}

	public static WeaponCollectionData ParseRemote(Hashtable h)
	{
		WeaponCollectionData weaponCollectionData = new WeaponCollectionData();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "collectionlist":
				weaponCollectionData.weaponIDList.AddRange(KyUtil.ArrayList2Array<string>(h[key] as ArrayList));
				break;
			}
		}
		return weaponCollectionData;
	}

	/// <summary>
	/// Adds the weapon's key name only if it is absent; with no loaded collection, nothing happens.
	/// </summary>
	public static void AddToCollection(BattleWeaponDefinition def)
	{
		if (Get() != null && !Get().WeaponIDList.Contains(def.GetDefinitionKeyName()))
		{
			Get().WeaponIDList.Add(def.GetDefinitionKeyName());
			LocalNewController.Shared.Refresh();
		}
	}

	/// <summary>
	/// Removes the key name only if present, so a repeated call neither removes nor refreshes
	/// again.
	/// </summary>
	public static void RemoveToCollection(BattleWeaponDefinition def)
	{
		if (Get() != null && Get().WeaponIDList.Contains(def.GetDefinitionKeyName()))
		{
			Get().WeaponIDList.Remove(def.GetDefinitionKeyName());
			LocalNewController.Shared.Refresh();
		}
	}
}

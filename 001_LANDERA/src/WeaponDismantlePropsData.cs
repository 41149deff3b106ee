/*
 * Gives the iron reward for dismantling a weapon, by grade or, for bait weapons, by bait id.
 * ParseRemote reads each row, including a rarity name. The lookups either fetch a definition
 * directly by key or scan LocalDatabase through GetByRarity. Definitions are keyed by the id
 * column.
 */
using System.Collections;
using System.Collections.Generic;

public class WeaponDismantlePropsData : IKeyDefinitionData
{
	private string id;

	private int grade;

	private int rewardIron;

	private string baitID;

	private EWEAPON_RARITY_TYPE _rarity;

	public string ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public int Grade
	{
		get
		{
			return grade;
		}
		set
		{
			grade = value;
		}
	}

	public int RewardIron
	{
		get
		{
			return rewardIron;
		}
		set
		{
			rewardIron = value;
		}
	}

	public string BaitID
	{
		get
		{
			return baitID;
		}
		set
		{
			baitID = value;
		}
	}

	/// <summary>
	/// Stays at the enum's default when the row has no rarity or an unknown name.
	/// </summary>
	public EWEAPON_RARITY_TYPE Rarity
	{
		get
		{
			return _rarity;
		}
	}

	public string GetDefinitionKeyName()
	{
		return id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static void ClearDefinition()
	{
	}

	/// <summary>
	/// Tries the definition keyed by baitID first. If baitID is empty or unknown, falls back to the
	/// definition whose id equals the grade as text, so grade 2 looks up "2".
	/// </summary>
	public static int GetRewardIron(int grade, string baitID = null)
	{
		if (!string.IsNullOrEmpty(baitID))
		{
			WeaponDismantlePropsData definition = LocalDatabase.Shared.GetDefinition<WeaponDismantlePropsData>(baitID);
			if (definition != null)
			{
				return definition.RewardIron;
			}
		}
		return LocalDatabase.Shared.GetDefinition<WeaponDismantlePropsData>(grade.ToString()).RewardIron;
	}

	/// <summary>
	/// Scans definitions that share the weapon's rarity and returns the first match. Bait weapons
	/// match BaitID against the weapon key name; all others match by grade. Returns 0 when nothing
	/// matches.
	/// </summary>
	public static int GetRewardIron(BattleWeaponDefinition def)
	{
		int result = 0;
		WeaponDismantlePropsData[] byRarity = GetByRarity(def.Rarity);
		if (byRarity == null)
		{
			return result;
		}
		for (int i = 0; i < byRarity.Length; i++)
		{
			if (def.Rarity == EWEAPON_RARITY_TYPE.BAIT)
			{
				if (byRarity[i].baitID == def.keyname)
				{
					result = byRarity[i].rewardIron;
					break;
				}
			}
			else if (byRarity[i].grade == def.grade)
			{
				result = byRarity[i].rewardIron;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Rings yield no iron: the result is 0 for any ring.
	/// </summary>
	public static int GetRewardIron(RingDefinition def)
	{
		return 0;
	}

	/// <summary>
	/// Scans every loaded definition in turn and returns an empty array when none has the given
	/// rarity.
	/// </summary>
	public static WeaponDismantlePropsData[] GetByRarity(EWEAPON_RARITY_TYPE type)
	{
		List<WeaponDismantlePropsData> list = new List<WeaponDismantlePropsData>();
		WeaponDismantlePropsData[] definitions = LocalDatabase.Shared.GetDefinitions<WeaponDismantlePropsData>();
		for (int i = 0; i < definitions.Length; i++)
		{
			if (definitions[i].Rarity == type)
			{
				list.Add(definitions[i]);
			}
		}
		return list.ToArray();
	}

	public static WeaponDismantlePropsData ParseRemote(Hashtable h)
	{
		WeaponDismantlePropsData weaponDismantlePropsData = new WeaponDismantlePropsData();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				weaponDismantlePropsData.ID = h[key] as string;
				break;
			case "grade":
				weaponDismantlePropsData.Grade = (int)(float)h[key];
				break;
			case "rewardiron":
				weaponDismantlePropsData.RewardIron = (int)(float)h[key];
				break;
			case "bait_id":
				weaponDismantlePropsData.BaitID = h[key] as string;
				break;
			case "rarity":
			{
				string value = h[key] as string;
				// Only names defined in EWEAPON_RARITY_TYPE are applied.
				if (System.Enum.IsDefined(typeof(EWEAPON_RARITY_TYPE), value))
				{
					weaponDismantlePropsData._rarity = (EWEAPON_RARITY_TYPE)System.Enum.Parse(typeof(EWEAPON_RARITY_TYPE), value);
				}
				break;
			}
			}
		}
		return weaponDismantlePropsData;
	}
}

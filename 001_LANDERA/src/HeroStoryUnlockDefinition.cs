/*
 * Describes one unlock condition: a tracking type, a target key within that type and a required
 * amount, read from a remote hashtable. IsComplete checks the player's tracked count for Target
 * against Value.
 */
using UnityEngine;
using System.Collections;

public class HeroStoryUnlockDefinition : IKeyDefinitionData
{
	public string ID;
	public PlayerTrackingType Type = PlayerTrackingType.NONE;
	public string Target;
	public string Value;

	public string IconName;

	public HeroStoryUnlockDefinition()
	{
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

	public bool IsComplete()
	{
		if (this.Type == PlayerTrackingType.NONE)
		{
			Debug.LogError("unknown type");
			return false;
		}

		PlayerTrackingData dat = PlayerTrackingData.Get();
		int statkeyValue, needValue;
		// Fails unless the type has a table, Target has an entry there and Value parses as an int;
		// example: Value "5" with a tracked 7 passes, with a tracked 4 fails.
		if (dat.PlayerTrackingList.ContainsKey(this.Type) &&
			dat.PlayerTrackingList[this.Type].TryGetValue(this.Target, out statkeyValue) &&
			int.TryParse(this.Value, out needValue) &&
			needValue <= statkeyValue)
		{
			return true;
		}

		return false;
	}

	public static HeroStoryUnlockDefinition ParseRemote(Hashtable h)
	{
		HeroStoryUnlockDefinition def = new HeroStoryUnlockDefinition();

		foreach(string key in h.Keys) 
		{
			switch(key)
			{
			case "id": def.ID = System.Convert.ToString(h[key]); break;
			case "type": {
					string s = System.Convert.ToString(h[key]);
					// Only an exact member name is accepted, so an unknown string leaves Type as
					// NONE, which IsComplete logs as an error.
					if (string.IsNullOrEmpty(s) == false &&
						System.Enum.IsDefined(typeof(PlayerTrackingType), s))
					{
						def.Type = (PlayerTrackingType)System.Enum.Parse(typeof(PlayerTrackingType), s);
					}
				}
				break;
			case "target": def.Target = System.Convert.ToString(h[key]); break;
			case "value": def.Value = System.Convert.ToString(h[key]); break;
			case "icon_image": def.IconName = System.Convert.ToString(h[key]); break;
			}
		}

		return def;
	}

}

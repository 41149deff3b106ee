/*
 * Holds one weapon option row. ParseRemote fills it from a hashtable and routes each
 * convert-target entry into one of three hook lists by handler type. GetFromWeaponKey finds the
 * first stored definition for a weapon key.
 */
using System.Collections;
using System.Collections.Generic;
using Toast.Chameleon;

public class WeaponOptionDefinition : IKeyDefinitionData
{
	public string keyname;
	public string DspFormat;
	public string ReqHeroName;
	public string WeaponKey;
	public List<WeaponContertDefinition> skillHooker = new List<WeaponContertDefinition>();
	public List<WeaponContertDefinition> projHooker = new List<WeaponContertDefinition>();
	public List<WeaponContertDefinition> addHooker = new List<WeaponContertDefinition>();
	public string GetDefinitionKeyName()
	{
		return keyname;
	}

	public void DisposeDefinition()
	{
		
	}
	public void UpdateOutsideLink()
	{
	}

	/// <summary>
	/// Records are keyed by their "id" column, the same field that ParseRemote reads into keyname.
	/// </summary>
	public static string GetKeynameFromRecord(Record r)
	{
		return r.GetString("id");
	}
	
	public static WeaponOptionDefinition ParseRemote(Hashtable h)
	{
		WeaponOptionDefinition wod = new WeaponOptionDefinition();
		
		foreach (string k in h.Keys)
		{
			switch (k)
			{
			case "id":						wod.keyname = (string)h[k];				break;
			// Both spellings of each key are accepted, and entries whose handler type is not
			// SKILL, PROJECTILE or ADDSTATE are dropped.
			case "converttarget":
			case "convert_target":
				ArrayList tar_array = h[k] as ArrayList;
				foreach (Hashtable tar in tar_array)
				{
					WeaponContertDefinition wcd = WeaponContertDefinition.Parse(tar);
					switch (wcd.handlerType)
					{
					case WeaponContertDefinition.TargetHandler.SKILL:
						wod.skillHooker.Add(wcd);
						break;
					case WeaponContertDefinition.TargetHandler.PROJECTILE:
						wod.projHooker.Add(wcd);
						break;
					case WeaponContertDefinition.TargetHandler.ADDSTATE:
						wod.addHooker.Add(wcd);
						break;
					default:
						break;
					}
				}
				break;
			case "dspformat":
			case "dsp_format":				wod.DspFormat = (string)h[k];			break;
			case "reqheroname":				wod.ReqHeroName = (string)h[k];			break;
			case "weapon_id":				wod.WeaponKey = (string)h[k];			break;
			// Convert type is accepted but not stored, like any unlisted key.
			case "converttype":
			case "convert_type":			break;
			}
		}
		
		return wod;
	}
	
	static Dictionary<string, int> ccc;

	/// <summary>
	/// Scans all stored definitions in order and returns null when none matches.
	/// </summary>
	public static WeaponOptionDefinition GetFromWeaponKey(string weaponKey)
	{
		WeaponOptionDefinition[] defs = LocalDatabase.Shared.GetDefinitions<WeaponOptionDefinition>();

		for(int i = 0; i < defs.Length; ++i)
		{
			if(defs[i].WeaponKey == weaponKey)
				return defs[i];
		}

		return null;
	}

}

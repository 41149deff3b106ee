/*
 * Holds the opponent data for a real-time PvP match, parsed from a server Hashtable and stored in
 * LocalDatabase under kRPVP_DATA_KEY; RPvPContext reads it through Get to build the enemy party,
 * leader and sister. ParseRemote reads each known key, accepting both spellings where two are
 * listed, then links each party member to its owned weapon and costume by key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RPvPData : IKeyDefinitionData {
	public const string kRPVP_DATA_KEY = "rpvp.data";
	public Dictionary<string, OwnedWeaponDefinition> weapons = new Dictionary<string, OwnedWeaponDefinition>(); 
	public Dictionary<string, OwnedCostumeDefinition> costumes = new Dictionary<string, OwnedCostumeDefinition>();
	public string nickname;
	public string sister;
	public string leader;
	public List<BattleUnitDefinition> party;

	public int vipLevel;
	
	#region IKeyDefinitionData implementation
	public string GetDefinitionKeyName() { return kRPVP_DATA_KEY; }
	
	public void DisposeDefinition() { }
	
	public void UpdateOutsideLink() { }
	#endregion

	public static RPvPData Get() {
		var d = LocalDatabase.Shared.GetDefinition<RPvPData>(kRPVP_DATA_KEY);
		return d;
	}

	/// <summary>
	/// Expects the opponent table under pvpinfo and stores the parsed result under kRPVP_DATA_KEY.
	/// </summary>
	public static void Parse(Hashtable h) {
		var pvppartyinfo = h["pvpinfo"] as Hashtable;
		RPvPData d = ParseRemote(pvppartyinfo);

		LocalDatabase.Shared.UpdateDefinition(RPvPData.kRPVP_DATA_KEY, d);
	}
	
	public static RPvPData ParseRemote(Hashtable h) {
		RPvPData d = new RPvPData();
		foreach (string key in h.Keys) {
			switch (key) {
			case "sister":
				d.sister = (string)h[key];
				break;
			case "party":
				d.party = new List<BattleUnitDefinition>();
				ArrayList party = h[key] as ArrayList;
				foreach (Hashtable p in party) {
					d.party.Add(BattleUnitDefinition.Parse(p));
				}
				break;
			case "leaderchar":
			case "leader":
				d.leader = (string)h[key];
				break;
			case "weapon":
			case "weapons":
				{
					d.weapons.Clear();
					ArrayList a = h[key] as ArrayList;
					foreach (Hashtable w in a) {
						var def = OwnedWeaponDefinition.Parse(w);
						// Dictionary.Add throws on a repeated keyname, so each weapon key must
						// appear only once; costumes follow the same rule by ID.
						d.weapons.Add(def.keyname, def);
					}
						
				}
				break;
			case "costume":
			case "costumes":
				{
					d.costumes.Clear();
					ArrayList a = h[key] as ArrayList;
					foreach (Hashtable c in a) {
						var def = OwnedCostumeDefinition.ParseRemote(c);
						d.costumes.Add(def.ID, def);
					}
				}
				break;
			case "addstat":
			case "addstats":
			{
					// Added stats go straight into LocalDatabase under their own keys, not into
					// this object.
					ArrayList a = h[key] as ArrayList;
					foreach (Hashtable p in a) {
						var def = AddStatData.ParseRemote(p);
						LocalDatabase.Shared.UpdateDefinition(def.GetDefinitionKeyName(), def);
					}
				break;
			}

			case "vip_level":
				// The value must arrive boxed as a float, since unboxing needs the exact type; it
				// is then truncated, so 3.0 gives 3.
				d.vipLevel = (int)(float)h[key];
				break;
			}
		}

		// Runs after every key has been read, so the links resolve whatever order the table uses;
		// a key with no match leaves that member unlinked.
		foreach (var p in d.party) {
			if (!string.IsNullOrEmpty(p.weaponKey)) {
				// 디폴트 무기를 사용하지 않음으로 명시한다. 대표무기를 사용하긴 하나 무기사용여부는 따로 체크하도록 한다.
				p.useDefaultWeapon = false;	
				OwnedWeaponDefinition w;
				if (d.weapons.TryGetValue(p.weaponKey, out w)) {
					p.OwnWeapon = w;
					p.Weapon = w.weaponDefinition;
				}
			}
			if(!string.IsNullOrEmpty(p.costumeKey)) {
				OwnedCostumeDefinition c;
				if(d.costumes.TryGetValue(p.costumeKey, out c))
					p.SetUnitCostume(c);
			}
		}
		return d;
	}
}

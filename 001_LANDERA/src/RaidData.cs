/*
 * Holds a friend player's raid setup: party, leader, sister, owned weapons and costumes, nickname
 * and VIP level. Parse reads it from a server hashtable and stores it in LocalDatabase under one
 * fixed key, and Get reads it back from there. ParseRemote reads keys in any order, then links
 * each party member to its owned weapon and costume once all are known, and falls back to a
 * default sister key when none was sent. Extra stat entries go straight to LocalDatabase instead
 * of onto this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RaidData : IKeyDefinitionData
{
	public const string kRAID_DATA_KEY = "raid.data";
	
	public Dictionary<string, OwnedWeaponDefinition> weapons = new Dictionary<string, OwnedWeaponDefinition>();
	public Dictionary<string, OwnedCostumeDefinition> costumes = new Dictionary<string, OwnedCostumeDefinition>();
	private string _nickname;
	public string visualNickname;
	public string sister;
	public string leader;
	public StageDefinition stage;
	public List<BattleUnitDefinition> party;
	public int vipLevel;

	public RaidData ()
	{
	}

	public string GetDefinitionKeyName ()
	{
		return kRAID_DATA_KEY;
	}

	public void DisposeDefinition ()
	{
	}

	public void UpdateOutsideLink ()
	{
	}

	public string nickname {
		get {
			return _nickname;
		}

		// Copies into visualNickname, which stays public so it can be changed on its own
		// afterward.
		set {
			_nickname = value;
			visualNickname = _nickname;
		}
	}
	
	public static RaidData Get()
	{
		RaidData raidData = LocalDatabase.Shared.GetDefinition<RaidData>(kRAID_DATA_KEY);
		return raidData;
	}
	
	/// <summary>
	/// Expects the payload under "raidinfo" and replaces any stored entry.
	/// </summary>
	public static void Parse(Hashtable h)
	{
		Hashtable raid_info_h = h["raidinfo"] as Hashtable;

		RaidData raid_data = RaidData.ParseRemote(raid_info_h);
		LocalDatabase.Shared.UpdateDefinition<RaidData>(kRAID_DATA_KEY, raid_data);
	}
	
	public static RaidData ParseRemote(Hashtable h)
	{
		RaidData d = new RaidData();
		
		// Paired keys such as "sister" and "sisterid" fill the same field; when both arrive,
		// whichever is enumerated last wins.
		foreach(string key in h.Keys) {
			switch(key) {
			case "sister":
			case "sisterid":
				d.sister = (string)h[key];
				break;
				
			case "leaderchar":
			case "leader":
				d.leader = (string)h[key];
				break;
				
			case "party":
				d.party = new List<BattleUnitDefinition>();
				ArrayList a = h[key] as ArrayList;
				foreach(Hashtable p in a) {
					d.party.Add(BattleUnitDefinition.Parse(p));
				}
				break;
				
			case "weapon":
			case "weapons":
				// A repeated weapon keyname makes Dictionary.Add throw; costumes behave the same
				// by ID.
				d.weapons.Clear();
				ArrayList wb = h[key] as ArrayList;
				foreach(Hashtable wd in wb) {
					OwnedWeaponDefinition w = OwnedWeaponDefinition.Parse(wd);
					d.weapons.Add(w.keyname, w);
				}
				break;
				
			case "costume":
			case "costumes":
				d.costumes.Clear();
				ArrayList cb = h[key] as ArrayList;
				foreach(Hashtable dcd in cb) {
					OwnedCostumeDefinition dc = OwnedCostumeDefinition.ParseRemote(dcd);
					d.costumes.Add(dc.ID, dc);
				}
				break;
				
			case "addstat":
			case "addstats":
				ArrayList asb = h[key] as ArrayList;
				foreach(Hashtable asd in asb) {
					AddStatData statData = AddStatData.ParseRemote(asd);
					LocalDatabase.Shared.UpdateDefinition<AddStatData>(statData.GetDefinitionKeyName(), statData);
				}
				break;
				
			case "name":
				d.nickname = (string)h[key];
				break;
				
			case "vip_level":
				// The value must be boxed as a float to unbox; it is then truncated, so 3.0
				// becomes 3.
				d.vipLevel = (int)(float)h[key];
				break;
			}
		}
		
		// Linking waits until every key is read because weapons and costumes may come after the
		// party. A member with a weapon key stops using the default weapon even when that key has
		// no owned weapon.
		foreach(BattleUnitDefinition p in d.party) {
			if(!string.IsNullOrEmpty(p.weaponKey)) {
				p.useDefaultWeapon = false;
				
				OwnedWeaponDefinition w;
				if(d.weapons.TryGetValue(p.weaponKey, out w)) {
					p.OwnWeapon = w;
					p.Weapon = w.weaponDefinition;
				}
			}
			
			OwnedCostumeDefinition c;
			if(!string.IsNullOrEmpty(p.costumeKey) && d.costumes.TryGetValue(p.costumeKey, out c)) {
				p.SetUnitCostume(c);
			}
		}
		
		if(string.IsNullOrEmpty(d.sister)) {
			d.sister = "SIS_DOG";
		}
		return d;
	}
}

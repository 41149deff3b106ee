/*
 * Holds the opposing player's data (nickname, sister, party, owned weapons and costumes) in
 * LocalDatabase under a fixed key. Parse reads the "pvpinfo" table, and ParseRemote fills in the
 * fields and then binds each party unit's weapon and costume keys to the parsed owned entries. Get
 * reads the stored definition back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RPvPWavesData : IKeyDefinitionData {

	public const string kRPVPWAVES_DATA_KEY = "rpvpwaves.data";

	public string nickname;
	public string sister;
	public List<BattleUnitDefinition> party; // 편성
	/// <summary>
	/// Keyed by weapon keyname; the binding step looks up each unit's weaponKey here.
	/// </summary>
	public Dictionary<string,OwnedWeaponDefinition> weapons = new Dictionary<string,OwnedWeaponDefinition>();
	/// <summary>
	/// Keyed by costume ID; the binding step looks up each unit's costumeKey here.
	/// </summary>
	public Dictionary<string,OwnedCostumeDefinition> costumes = new Dictionary<string,OwnedCostumeDefinition>();

	public string GetDefinitionKeyName() {
		return kRPVPWAVES_DATA_KEY;
	}

	public void DisposeDefinition() {
	}

	public void UpdateOutsideLink() {
	}

	public static RPvPWavesData Get() {
		RPvPWavesData self = LocalDatabase.Shared.GetDefinition<RPvPWavesData>(kRPVPWAVES_DATA_KEY);
		return self;
	}

	public static void Parse(Hashtable h) {
		Hashtable h_pvpwaves = h["pvpinfo"] as Hashtable;
		RPvPWavesData def = ParseRemote(h_pvpwaves);
		LocalDatabase.Shared.UpdateDefinition<RPvPWavesData>(kRPVPWAVES_DATA_KEY, def);
	}

	public static RPvPWavesData ParseRemote(Hashtable h) {
		RPvPWavesData def = new RPvPWavesData();

		foreach(string key in h.Keys) {
			switch(key) {
			case "sister": // == '대리'
				def.sister = (string)h[key];
				break;
			case "party": {
					def.party = new List<BattleUnitDefinition>();
					ArrayList h_party = h[key] as ArrayList;
					foreach(Hashtable unitTable in h_party) {
						def.party.Add(BattleUnitDefinition.Parse(unitTable));
					}
				} break;
			case "weapon":
			// Both key spellings share a case; each clears the dictionary first, so when both
			// appear, the one enumerated last wins.
			case "weapons": {
				def.weapons.Clear();
				ArrayList h_weapons = h[key] as ArrayList;
				foreach (Hashtable weaponTable in h_weapons) {
					OwnedWeaponDefinition weapon = OwnedWeaponDefinition.Parse(weaponTable);
					// Dictionary.Add throws if two weapons in one list share a keyname.
					def.weapons.Add(weapon.keyname, weapon);
				}
				} break;
			case "costume":
			case "costumes": {
				def.costumes.Clear();
				ArrayList h_costumes = h[key] as ArrayList;
				foreach (Hashtable costumeTable in h_costumes) {
					OwnedCostumeDefinition costume = OwnedCostumeDefinition.ParseRemote(costumeTable);
					// Dictionary.Add throws if two costumes in one list share an ID.
					def.costumes.Add(costume.ID, costume);
				}
				} break;
			}
		}

		// 무기, 코스튬 바인딩
		// 여기서 파싱 방식은 로컬PC와 다를 수 밖에 없음!
		// '가지고 있는 무기'에 대한 데이터는 서버를 통해 따로 받기 때문...
		foreach (BattleUnitDefinition d in def.party)
		{
			// Any unit with a weaponKey stops using its default weapon, even when no owned weapon
			// matches the key.
			if (!string.IsNullOrEmpty(d.weaponKey))
			{
				d.useDefaultWeapon = false;
				if (def.weapons.ContainsKey(d.weaponKey))
				{
					OwnedWeaponDefinition ownedWeapon = def.weapons[d.weaponKey];
					d.OwnWeapon = ownedWeapon;
					d.Weapon = ownedWeapon.weaponDefinition;
				}
			}

			if (!string.IsNullOrEmpty(d.costumeKey))
			{
				// A costume is applied only when its key is found; otherwise the unit keeps its
				// current costume.
				if (def.costumes.ContainsKey(d.costumeKey))
				{
					OwnedCostumeDefinition ownedCostume = def.costumes[d.costumeKey];
					d.SetUnitCostume(ownedCostume);
				}
			}
				
		}

		return def;
	}

}

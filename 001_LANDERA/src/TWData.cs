/*
 * Holds one player's three-wave battle loadout parsed from a server Hashtable. Parse reads the
 * "3waveinfo" entry and stores the result in a static slot that Get returns. ParseRemote reads the
 * keys into parties of unit definitions and into owned weapons and costumes keyed by their ids. It
 * pushes add-stat definitions straight into LocalDatabase, then links each member to its weapon
 * and costume by key. The object serves as definition data under the constant "tw.data" key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LANDERA;

public class TWData : IKeyDefinitionData {

	public const string kTW_DATA_KEY = "tw.data";
    public enum TWMODE : int { UNKNOWN = 0, NORMAL, HONOR, PRACTICE };


	/// <summary>
	/// Set only by Parse; Get returns null until Parse has run.
	/// </summary>
	private static TWData _data;
	public string nickname;
	public string sister;
    public StageDefinition stage;
	public List<Party> parties;
    public Dictionary<string, OwnedWeaponDefinition> weapons = new Dictionary<string, OwnedWeaponDefinition>();
    public Dictionary<string, OwnedCostumeDefinition> costumes = new Dictionary<string, OwnedCostumeDefinition>();
    public ELEAGUE_TYPE League;
    public int Rating;
    public int Rank;
    public int vipLevel;

	public static TWData Get()
	{
		return _data;
	}

    /// <summary>
    /// A struct, so each Party is fully built before List.Add copies it; the members list is still
    /// shared by reference.
    /// </summary>
    public struct Party
    {
        public string leader;
        public List<BattleUnitDefinition> members;
    }
#region RankGrade RG SocreGrade SG Calculation
	private static Dictionary<string, int> ddx;
	private static Dictionary<string, int> ddy;
#endregion


	/// <summary>
	/// Expects a Hashtable under "3waveinfo"; when the entry is missing or of another type, null is
	/// passed on.
	/// </summary>
	public static void Parse (Hashtable h)
	{
        var hash_3wave = (h["3waveinfo"] as Hashtable);
		_data = ParseRemote (hash_3wave);
		
	}
	
	public static TWData ParseRemote(Hashtable h){

        TWData tr = new TWData();
        // Singular and plural names are aliases and unknown keys are ignored. If both aliases
        // arrive, the one read later wins: sister is overwritten, and weapons and costumes are
        // cleared first.
        foreach(string key in h.Keys) {
            switch(key) {
                case "sister":
                case "sisterid": {
                        tr.sister = (string)h[key];
                        break;
                    }
                case "parties": {
                        tr.parties = new List<Party>();

                        var parr = (h[key] as ArrayList);
                        // Inside a party only "leader" and "party" are read; continue skips other
                        // keys of the inner foreach.
                        foreach(Hashtable hh in parr) {
                            Party p = new Party();
                            foreach(string k in hh.Keys) {
                                switch(k) {
                                    case "leader": {
                                            p.leader = (string)hh[k];
                                            break;
                                        }
                                    case "party": {
                                            p.members = new List<BattleUnitDefinition>();
                                            var reqarr = (hh[k] as ArrayList);

                                            foreach(Hashtable hhh in reqarr) {
                                                p.members.Add(BattleUnitDefinition.Parse(hhh));
                                            }

                                            break;
                                        }

                                    default:
                                        continue;
                                }
                            }

                            tr.parties.Add(p);
                        }
                        break;
                    }
                case "weapon":
                case "weapons": {
                        tr.weapons.Clear();
                        var warr = (h[key] as ArrayList);
                        foreach(Hashtable hh in warr) {

                            var w = OwnedWeaponDefinition.Parse(hh);
                            // Dictionary.Add throws ArgumentException when two weapons share a
                            // keyname; costumes behave the same by ID.
                            tr.weapons.Add(w.keyname, w);
                        }
                        break;
                    }
                case "costume":
                case "costumes": {
                        tr.costumes.Clear();
                        var warr = (h[key] as ArrayList);
                        foreach(Hashtable hh in warr) {

                            var c = OwnedCostumeDefinition.ParseRemote(hh);
                            tr.costumes.Add(c.ID, c);
                        }
                        break;
                    }
                // Add stats are not kept on this object; each replaces the LocalDatabase entry
                // under its own definition key.
                case "addstat":
                case "addstats": {
                        var varr = (h[key] as ArrayList);
                        foreach(Hashtable hh in varr) {
                            var world = AddStatData.ParseRemote(hh);
                            LocalDatabase.Shared.UpdateDefinition<AddStatData>(world.GetDefinitionKeyName(), world);
                        }
                        break;
                    }
                case "name": {
                        tr.nickname = (string)h[key];
                        break;
                    }
                case "vip_level": {
                        // The value is unboxed as float and truncated, so 3.0 becomes 3; a box of
                        // another type throws InvalidCastException.
                        tr.vipLevel = (int)(float)h[key];
                        break;
                    }
            }
        }


        // Linking runs after all keys are read, so it works whatever order the weapon, costume and
        // party keys arrive in.
        foreach(var party in tr.parties) {
            foreach(var mem in party.members) {

                if(!string.IsNullOrEmpty(mem.weaponKey)) {
                    // Any non-empty weapon key turns off the default weapon, even when no owned
                    // weapon matches it.
                    mem.useDefaultWeapon = false;
                    OwnedWeaponDefinition weapon;
                    if(tr.weapons.TryGetValue(mem.weaponKey, out weapon)) {
                        mem.OwnWeapon = weapon;
                        mem.Weapon = weapon.weaponDefinition;
                    }
                }

                OwnedCostumeDefinition costume;
                if(!string.IsNullOrEmpty(mem.costumeKey) && tr.costumes.TryGetValue(mem.costumeKey, out costume)) {
                    mem.SetUnitCostume(costume);
                }
                
            }
        }

		// A missing or empty sister falls back to "SIS_DOG".
		if (string.IsNullOrEmpty (tr.sister))
			tr.sister = "SIS_DOG";

		return tr;

    }

    public void DisposeDefinition() {
    }

    public string GetDefinitionKeyName() {
        return kTW_DATA_KEY;
    }

    public void UpdateOutsideLink() {
    }
}

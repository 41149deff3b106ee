/*
 * Builds the opponent record for a PvP match from a server Hashtable and keeps it in LocalDatabase
 * under kPVP_DATA_KEY, where Get reads it back. ParseRemote fills in the name, win count, league,
 * enemy party and the opponent's owned weapons and costumes. It then has ParseWeapon link each
 * party unit to its weapon and costume by key. The IKeyDefinitionData members only report the
 * storage key, and the dispose and link hooks do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class PvPData : IKeyDefinitionData {
    /// <summary>
    /// Storage key shared by GetDefinitionKeyName, Get and ParseRemote; changing it makes Get miss
    /// any record stored under the old key.
    /// </summary>
    public const string kPVP_DATA_KEY = "pvp.data";
    
    string name;
    public string Name {
        get {
            return name;
        }
        set {
            name = value;
        }
    }
    string id;
    public string Id {
        get {
            return id;
        }
        set {
            id = value;
        }
    }
    ELEAGUE_TYPE league;
    public ELEAGUE_TYPE League {
        get {
            return league;
        }
        set {
            league = value;
        }
    }
    int win;
    public int Win {
        get {
            return win;
        }
        set {
            win = value;
        }
    }
    List<BattleUnitDefinition> enemyParty;
    public List<BattleUnitDefinition> EnemyParty {
        get {
            return enemyParty;
        }
        set {
            enemyParty = value;
        }
    }
    /// <summary>
    /// Keyed by each weapon's keyname, which ParseWeapon matches against
    /// BattleUnitDefinition.weaponKey.
    /// </summary>
    public Dictionary<string, OwnedWeaponDefinition> ownWeapon = new Dictionary<string, OwnedWeaponDefinition>();
    public Dictionary<string, OwnedWeaponDefinition> OwnWeapon {
        get {
            return ownWeapon;
        }
        set {
            ownWeapon = value;
        }
    }
    /// <summary>
    /// Keyed by each costume's ID, which ParseWeapon matches against
    /// BattleUnitDefinition.costumeKey.
    /// </summary>
    public Dictionary<string, OwnedCostumeDefinition> ownCostume = new Dictionary<string, OwnedCostumeDefinition>();
    public Dictionary<string, OwnedCostumeDefinition> OwnCostume {
        get {
            return ownCostume;
        }
        set {
            ownCostume = value;
        }
    }
    public PvPData() {}
    public string GetDefinitionKeyName() {
        return kPVP_DATA_KEY;
    }
    public void DisposeDefinition() {
        
    }
    public void UpdateOutsideLink() {
        ;
    }
    //////////////////////////////////////////////////////////////////////
    //
    // static

    public static PvPData Get() {
        PvPData _data = LocalDatabase.Shared.GetDefinition<PvPData>(kPVP_DATA_KEY);
        return _data;
    }

    /// <summary>
    /// Filled from targetplayer_info's sisterid and leader; ParseRemote puts SIS_DOG in sister when
    /// no sisterid arrives.
    /// </summary>
    public string sister;
    public string leader;

    /// <summary>
    /// Only the top-level keys id and targetplayer_info are read, and other keys are ignored. Every
    /// call replaces the stored record, so Get returns the opponent parsed last.
    /// </summary>
    public static PvPData ParseRemote(Hashtable h) {
        PvPData _d = new PvPData();
        foreach (string k in h.Keys) {
            switch (k) {
                case "targetplayer_info":
                    Hashtable _h = h[k] as Hashtable;
                    foreach (string _k in _h.Keys) {
                        switch (_k) {
                            case "name" : _d.Name = (string) _h[_k]; break;
                            // The number must arrive boxed as a float; it is unboxed and then
                            // truncated, so 12.9 becomes 12.
                            case "win" : _d.Win = (int) ((float) _h[_k]); break;
                            case "league" :
                                string _type = (string)_h[_k];
                                // Matching is by the upper-cased name, so abc is tried as ABC; a
                                // name that is not an ELEAGUE_TYPE member leaves League at its
                                // default.
                                _type = _type.ToUpper();
                                if (Enum.IsDefined(typeof(ELEAGUE_TYPE), _type)) {
                                    _d.League = (ELEAGUE_TYPE)Enum.Parse(typeof(ELEAGUE_TYPE), _type);
                                }
                                break;
                            case "party":
                                _d.EnemyParty = new List<BattleUnitDefinition>();
                                ArrayList _list = _h[_k] as ArrayList;
                                foreach (Hashtable t in _list) {
                                    _d.EnemyParty.Add(BattleUnitDefinition.Parse(t));
                                }
                                break;
                            case "weapon" :
                            case "weapons" :
                                // Both spellings reach this branch and each clears the map first,
                                // so if both keys arrive only the list read last survives. A
                                // repeated keyname within one list makes Dictionary.Add throw.
                                _d.OwnWeapon.Clear();
                                ArrayList _list_w = _h[_k] as ArrayList;
                                foreach (Hashtable _h_w in _list_w) {
                                    OwnedWeaponDefinition _def = OwnedWeaponDefinition.Parse(_h_w);
                                    _d.OwnWeapon.Add(_def.keyname, _def);
                                }
                                break;
                            case "costume" :
                            case "costumes" :
                                _d.OwnCostume.Clear();
                                ArrayList _list_c = _h[_k] as ArrayList;
                                foreach (Hashtable _h_c in _list_c) {
                                    OwnedCostumeDefinition _def = OwnedCostumeDefinition.ParseRemote(_h_c);
                                    _d.OwnCostume.Add(_def.ID, _def);
                                }
                                break;
                            case "sisterid": _d.sister = (string)_h[_k]; break;
                            case "leader" : _d.leader = (string)_h[_k]; break;
                        }
                    }
                    break;
                case "id" : _d.Id = (string) h[k]; break;
            }
        }
        // Linking runs after the loop because Hashtable key order is not fixed, so party, weapons
        // and costumes may be read in any order.
        if (_d.EnemyParty != null) {
            ParseWeapon(_d.OwnWeapon, _d.OwnCostume, _d.EnemyParty);
        }
        if (string.IsNullOrEmpty(_d.sister)) {
            _d.sister = "SIS_DOG";
        }
        LocalDatabase.Shared.UpdateDefinition(kPVP_DATA_KEY, _d);
        return _d;
    }

    /// <summary>
    /// Changes each unit in place. A non-empty weaponKey turns off the default weapon even when no
    /// owned weapon matches, and in that case OwnWeapon and Weapon stay unchanged. A costume is
    /// applied only on a match, and a null map skips that half of the linking.
    /// </summary>
    public static void ParseWeapon(Dictionary<string, OwnedWeaponDefinition> weapons, Dictionary<string, OwnedCostumeDefinition> costumes, List<BattleUnitDefinition> party) {
        foreach (BattleUnitDefinition _p in party) {
            if (weapons != null && !string.IsNullOrEmpty(_p.weaponKey)) {
                _p.useDefaultWeapon = false;
                OwnedWeaponDefinition _weapon = null;
                if (weapons.TryGetValue(_p.weaponKey, out _weapon)) {
                    _p.OwnWeapon = _weapon;
                    _p.Weapon = _weapon.weaponDefinition;
                }
            }
            OwnedCostumeDefinition _costume = null;
            if (costumes != null && !string.IsNullOrEmpty(_p.costumeKey)) {
                if (costumes.TryGetValue(_p.costumeKey, out _costume)) {
                    _p.SetUnitCostume(_costume);
                }
            }
        }
    }

    //////////////////////////////////////////////////////////////////////
}

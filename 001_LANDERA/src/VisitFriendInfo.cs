/*
 * Holds what is shown when visiting another player: profile numbers, the party, all owned units,
 * weapons and costumes. ParseRemote reads a server Hashtable, then in a second pass links each
 * unit in party and ownUnits to its owned weapon and costume by key. Every instance reports one
 * fixed definition key, and Shared caches the LocalDatabase entry under it until the next
 * ParseRemote resets the cache. FriendData_fb follows FriendData, adding fb_id and leaving out the
 * timers and gift id. VisitFriendInfo_fb repeats the parsing but builds and returns
 * VisitFriendInfo objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class VisitFriendInfo : IKeyDefinitionData
{
	/// <summary>
	/// Every instance returns this key, so all of them are stored and looked up under the same
	/// name.
	/// </summary>
	const string kRESULT_DATA_KEY = "friend.info.data";
		
	public int awayDay;
	public int level;
	public string leaderID;
	public string mascotcharID;
	/// <summary>
	/// ParseRemote never sets this field.
	/// </summary>
	public string sisterID;

	public string nickName;

    float expPercent;
	
	/// <summary>
	/// Party units in server order; ParseRemote skips null entries before adding.
	/// </summary>
	public List<BattleUnitDefinition> party = new List<BattleUnitDefinition>();
	public List<BattleUnitDefinition> ownUnits = new List<BattleUnitDefinition>();
	/// <summary>
	/// Keyed by OwnedWeaponDefinition.keyname; each unit's weaponKey is looked up here.
	/// </summary>
	public Dictionary<string, OwnedWeaponDefinition> ownWeapons = new Dictionary<string, OwnedWeaponDefinition>();
    /// <summary>
    /// Keyed by costume ID; each unit's costumeKey is looked up here.
    /// </summary>
    public Dictionary<string, OwnedCostumeDefinition> ownCostumes = new Dictionary<string, OwnedCostumeDefinition>();

	/// <summary>
	/// Defaults to 50 when the record has no heromaxcount.
	/// </summary>
	int heroMaxCount = 50;

	public string GetDefinitionKeyName()
	{
		return kRESULT_DATA_KEY;
	}
	
	public void DisposeDefinition ()
	{
	}

	public void UpdateOutsideLink ()
	{
	}

	public int HeroMaxCount {
		get {
			return heroMaxCount;
		}
		set {
			heroMaxCount = value;
		}
	}

	public float ExpPercent
	{
		get 
		{
			return expPercent;
		}

		set 
		{
			expPercent = value;
		}
	}

	/// <summary>
	/// Searches only party, not ownUnits, and returns the first unit whose key equals leaderID, or
	/// null.
	/// </summary>
	public BattleUnitDefinition	GetLeader()
	{
		foreach( BattleUnitDefinition item in party )
		{
			if( item.key == leaderID )
			{
				return item;
			}
		}

		return null;
	}

	/// <summary>
	/// Searches ownUnits rather than party, so the mascot need not be a party member.
	/// </summary>
	public BattleUnitDefinition	GetMascot()
	{
		foreach( BattleUnitDefinition item in ownUnits )
		{
			if( item.key == mascotcharID )
			{
				return item;
			}
		}
		
		return null;
	}

    /// <summary>
    /// Unlike GetLeader, skips null entries before comparing keys.
    /// </summary>
    public bool CheckPartyMember(string unit_key)
    {
        for (int i = 0; i < party.Count; ++i)
        {
            if (party[i] != null && party[i].key == unit_key)
            {
                return true;
            }
        }
        return false;
    }
	
	/// <summary>
	/// Cached result of the database lookup. While it is null, every read of Shared looks it up
	/// again.
	/// </summary>
	static VisitFriendInfo _shared = null;
	public static VisitFriendInfo Shared 
	{
		get
		{
			if(_shared == null)
			{
				_shared = LocalDatabase.Shared.GetDefinition<VisitFriendInfo>(kRESULT_DATA_KEY);
			}
	
			return _shared;
		}
	}
		
	#region Parse
	public static VisitFriendInfo ParseRemote(Hashtable h)
	{
		VisitFriendInfo ret = new VisitFriendInfo();
		
		foreach(string key in h.Keys)
		{  
			switch(key)
			{
				case "name":
				{
					// A null or empty name becomes string.Empty.
					ret.nickName = string.IsNullOrEmpty( h[key] as string ) ? string.Empty : h[key] as string;
				}
				break;
					
				case "away_day":
					// The boxed float is unboxed and truncated, so 12.0 days gives 12.
					ret.awayDay = (int)((float)h[key]);
					break;
				
				case "level":
					ret.level = (int)((float)h[key]);
					break;
	
				case "leaderchar":
					ret.leaderID = h[key] as string;
					break;
					
				case "mascotchar":
					ret.mascotcharID = h[key] as string;
					break;
					
				case "party":
					
					// The list is cleared first so it holds only this record's units. The value
					// must be an ArrayList, because a null from the as-cast makes foreach throw.
					ret.party.Clear();

					foreach (Hashtable basicInfoUnit in h[key] as ArrayList)
					{
						if(basicInfoUnit == null)
						{
							continue;
						}
						
						ret.party.Add(BattleUnitDefinition.ParseRemote(basicInfoUnit));
					}
					break;
				
				case "charall":
					{
						ret.ownUnits.Clear();
						// Unlike party, null elements are not skipped here.
						foreach (Hashtable item in h[key] as ArrayList)
						{
							ret.ownUnits.Add(BattleUnitDefinition.ParseRemote(item));
						}
					}
					break;
				
				case "weapons":
					{
						ret.ownWeapons.Clear();
						foreach (Hashtable item in h[key] as ArrayList)
						{
							OwnedWeaponDefinition weapon = OwnedWeaponDefinition.ParseRemote(item);
							// Dictionary.Add throws ArgumentException if two weapons share a
							// keyname.
							ret.ownWeapons.Add(weapon.keyname, weapon);
						}
					}
					break;
                case "costumes":
                    {
                        ret.ownCostumes.Clear();
                        foreach (Hashtable item in h[key] as ArrayList)
                        {
                            OwnedCostumeDefinition costume = OwnedCostumeDefinition.ParseRemote(item);
                            ret.ownCostumes.Add(costume.ID, costume);
                        }
                    }
                    break;
					
				case "heromaxcount":
					ret.HeroMaxCount = (int)((float)h[key]);
					break;

				case "exp_percent":
					// Converts a percent to a fraction, so 75 becomes 0.75.
					ret.ExpPercent = (float)h[key] / 100f;
					break;
			}
		}

		// Runs after the loop because weapons and costumes may come after party or charall in
		// Hashtable key order.
		foreach (BattleUnitDefinition unitdef in ret.party)
		{
			if(!string.IsNullOrEmpty(unitdef.weaponKey))
			{
				// A unit with a weapon key drops its default weapon even when the key is missing
				// from ownWeapons. OwnWeapon and Weapon then keep whatever the unit parse gave
				// them.
				unitdef.useDefaultWeapon = false;
				OwnedWeaponDefinition weaponDef;
				if(ret.ownWeapons.TryGetValue(unitdef.weaponKey, out weaponDef))
				{
					unitdef.OwnWeapon = weaponDef;
					unitdef.Weapon = weaponDef.weaponDefinition;
				}
			}

			OwnedCostumeDefinition costumeDef;
			// Both checks are needed: TryGetValue throws on a null key, and a costume that is not
			// found leaves the unit's costume unchanged.
			if (!string.IsNullOrEmpty(unitdef.costumeKey) && ret.ownCostumes.TryGetValue(unitdef.costumeKey, out costumeDef))
			{
				unitdef.SetUnitCostume(costumeDef);
            }
		}

		// The same linking runs for every owned unit. A unit listed in both arrays is parsed into
		// two objects, and each is linked.
		foreach (BattleUnitDefinition unitdef in ret.ownUnits)
		{
			if(!string.IsNullOrEmpty(unitdef.weaponKey))
			{
				unitdef.useDefaultWeapon = false;
				OwnedWeaponDefinition weaponDef;
				if(ret.ownWeapons.TryGetValue(unitdef.weaponKey, out weaponDef))
				{
					unitdef.OwnWeapon = weaponDef;
					unitdef.Weapon = weaponDef.weaponDefinition;
				}
			}

			OwnedCostumeDefinition costumeDef;
			if (!string.IsNullOrEmpty(unitdef.costumeKey) && ret.ownCostumes.TryGetValue(unitdef.costumeKey, out costumeDef))
			{
				unitdef.SetUnitCostume(costumeDef);
            }
		}

		// Drops the cached Shared value so the next read fetches from LocalDatabase again; this
		// method does not store ret there itself.
		_shared = null;

		return ret;
	}
	#endregion
}

/// <summary>
/// FB
/// </summary>
public class FriendData_fb : IKeyDefinitionData
{
	private string id = string.Empty;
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
	
	public string ID{
		get{
			return id;
		}
	}

	 
	private int dateTime;
	public int DateTime{
		get{
			return dateTime;
		}
	}
	 
	private int level;
	public int Level{
		get{
			return level;
		}
	}
	
	/// <summary>
	/// Set from the fb_id key and stays null when that key is absent.
	/// </summary>
	private string fb_id;
	public string FB_id{
		get{
			return fb_id;
		}
	}

	private int viplevel;
	public int VipLevel{
		get{
			return viplevel;
		}
	}
		
	private BattleUnitDefinition leaderUnit;
	public BattleUnitDefinition LeaderUnit{
		get{
			return leaderUnit;
		}
	}
		
	private OwnedWeaponDefinition leaderWeapon;
	/// <summary>
	/// Read-only here, unlike FriendData, so the leader weapon can come only from parsing.
	/// </summary>
	public OwnedWeaponDefinition LeaderWeapon{
		get{
			return leaderWeapon;
		}
	}

    private OwnedCostumeDefinition leaderCostume;
    public OwnedCostumeDefinition LeaderCostume
    {
        get
        {
            return leaderCostume;
        }
        // Needs leaderUnit to be set; a null value is passed on to SetUnitCostume unchanged.
        set
        {
            leaderCostume = value;
			leaderUnit.SetUnitCostume(value);
        }
    }
    
	private bool isNPC;
    public bool IsNPC
    {
        get { return isNPC;
		 }
    }
	
	#region Parse
	public static FriendData_fb ParseRemote(Hashtable h)
	{
		FriendData_fb ret = new FriendData_fb();
		
		string[] keys = h.GetKeyArray();
		for(int j = 0, jmax = keys.Length; j < jmax; ++j)
		{  
			switch(keys[j])
			{
				case "name":
				{
					ret.id = string.IsNullOrEmpty(h[keys[j]] as string) ? string.Empty : h[keys[j]] as string;
				}
					break;
					
				case "away_day":
					ret.dateTime = (int)((float)h[keys[j]]);
					break;
				
				case "level":
					ret.level = (int)((float)h[keys[j]]);
					break;

				case "vip_level":
					ret.viplevel = (int)((float)h[keys[j]]);
					break;
				
				case "mascotchar":
					Hashtable unit = h[keys[j]] as Hashtable;
					if(unit == null)
					{
						// A missing or non-table mascotchar drops the record, and the list
						// overload skips the null.
						return null;
					}
					ret.leaderUnit = BattleUnitDefinition.ParseRemote(h[keys[j]] as Hashtable);
					break;
					
				case "mascotweapon":
					if(h[keys[j]] != null)
					{
						ret.leaderWeapon  = OwnedWeaponDefinition.ParseRemote(h[keys[j]] as Hashtable);
					}
					break;

                case "mascotcostume":
                    if(h[keys[j]] != null)
                    {
						// A placeholder costume with ID "temp" that holds only the costume key.
						OwnedCostumeDefinition mascotCostume = new OwnedCostumeDefinition() { ID = "temp"};
						mascotCostume.CostumeKey = h[keys[j]] as string;
						ret.leaderCostume = mascotCostume;
                    }
                    break;
				
                case "is_npc":
                    ret.isNPC = (bool)h[keys[j]];
                    break;
				case "fb_id":
                    ret.fb_id = h[keys[j]] as string;
                    break;
			}
		}
		
		// Runs after the loop so it works in whatever order mascotchar and mascotweapon arrive. It
		// uses leaderUnit, which only mascotchar sets.
		if(ret.leaderWeapon != null)
		{
			ret.leaderUnit.useDefaultWeapon = false;
			ret.leaderUnit.OwnWeapon = ret.leaderWeapon;
            ret.leaderUnit.Weapon = ret.leaderWeapon.weaponDefinition;
		}
        if(ret.LeaderCostume != null)
        {
            ret.leaderUnit.SetUnitCostume(ret.LeaderCostume);
        }
		
		return ret;
	}
	
	public static List<FriendData_fb> ParseRemote(ArrayList array)
	{
		List<FriendData_fb> ret = new List<FriendData_fb>();
		
		// Elements that are not Hashtables throw InvalidCastException in the foreach cast.
		foreach(Hashtable h in array)
		{
			FriendData_fb d = ParseRemote(h);
			if(d != null)
			{
				ret.Add(d);
			}
		}
		
		return ret;
	}
			 
	#endregion
	
}

/// <summary>
/// FB
/// </summary>
public class VisitFriendInfo_fb : IKeyDefinitionData
{
	/// <summary>
	/// The same string as VisitFriendInfo's key.
	/// </summary>
	const string kRESULT_DATA_KEY = "friend.info.data";
		
	public int awayDay;
	public int level;
	public string leaderID;
	public string mascotcharID;
	public string sisterID;
	
	public string nickName;
	float expPercent;
	
	public List<BattleUnitDefinition> party = new List<BattleUnitDefinition>();
	public List<BattleUnitDefinition> ownUnits = new List<BattleUnitDefinition>();
  
	int heroMaxCount = 50;
	
	public string GetDefinitionKeyName()
	{
		return kRESULT_DATA_KEY;
	}
	
	public void DisposeDefinition ()
	{
	}

	public void UpdateOutsideLink ()
	{
	}
	

	public int HeroMaxCount {
		get {
			return heroMaxCount;
		}
		set {
			heroMaxCount = value;
		}
	}

	public float ExpPercent
	{
		get 
		{
			return expPercent;
		}

		set 
		{
			expPercent = value;
		}
	}

	public BattleUnitDefinition	GetLeader()
	{
		foreach( BattleUnitDefinition item in party )
		{
			if( item.key == leaderID )
			{
				return item;
			}
		}

		return null;
	}

	public BattleUnitDefinition	GetMascot()
	{
		foreach( BattleUnitDefinition item in ownUnits )
		{
			if( item.key == mascotcharID )
			{
				return item;
			}
		}
		
		return null;
	}

    public bool CheckPartyMember(string unit_key)
    {
        for (int i = 0; i < party.Count; ++i)
        {
            if (party[i] != null && party[i].key == unit_key)
            {
                return true;
            }
        }
        return false;
    }
	
	/// <summary>
	/// A separate field from VisitFriendInfo's own cache, yet it holds a VisitFriendInfo fetched
	/// under the same key, so the two caches are reset independently.
	/// </summary>
	static VisitFriendInfo _shared = null;
	public static VisitFriendInfo Shared 
	{
		get
		{
			if(_shared == null)
			{
				_shared = LocalDatabase.Shared.GetDefinition<VisitFriendInfo>(kRESULT_DATA_KEY);
			}
	
			return _shared;
		}
	}
		
	#region Parse
	/// <summary>
	/// Builds and returns a VisitFriendInfo rather than a VisitFriendInfo_fb. It accepts the
	/// singular weapon and costume keys as well as the plural ones.
	/// </summary>
	public static VisitFriendInfo ParseRemote(Hashtable h)
	{
		VisitFriendInfo ret = new VisitFriendInfo();
		
		foreach(string key in h.Keys)
		{  
			switch(key)
			{
				case "name":
				{
					ret.nickName = string.IsNullOrEmpty( h[key] as string ) ? string.Empty : h[key] as string;
				}
				break;
					
				case "away_day":
					ret.awayDay = (int)((float)h[key]);
					break;
				
				case "level":
					ret.level = (int)((float)h[key]);
					break;
	
				case "leaderchar":
					ret.leaderID = h[key] as string;
					break;
					
				case "mascotchar":
					ret.mascotcharID = h[key] as string;
					break;
					
				case "party":
					
					ret.party.Clear();

					foreach (Hashtable basicInfoUnit in h[key] as ArrayList)
					{
						if(basicInfoUnit == null)
						{
							continue;
						}
						
						ret.party.Add(BattleUnitDefinition.ParseRemote(basicInfoUnit));
					}
					break;
				
				case "charall":
					{
						ret.ownUnits.Clear();
						foreach (Hashtable item in h[key] as ArrayList)
						{
							ret.ownUnits.Add(BattleUnitDefinition.ParseRemote(item));
						}
					}
					break;
				
				// Both spellings fill the same dictionary. Because Clear runs each time, if a
				// record had both, whichever comes later in key order wins.
				case "weapon":
				case "weapons":
					{
						ret.ownWeapons.Clear();
						foreach (Hashtable item in h[key] as ArrayList)
						{
							OwnedWeaponDefinition weapon = OwnedWeaponDefinition.ParseRemote(item);
							ret.ownWeapons.Add(weapon.keyname, weapon);
						}
					}
					break;

                case "costume":
                case "costumes":
                    {
                        ret.ownCostumes.Clear();
                        foreach (Hashtable item in h[key] as ArrayList)
                        {
                            OwnedCostumeDefinition costume = OwnedCostumeDefinition.ParseRemote(item);
                            ret.ownCostumes.Add(costume.ID, costume);
                        }
                    }
                    break;
					
				case "heromaxcount":
					ret.HeroMaxCount = (int)((float)h[key]);
					break;

				case "exp_percent":
					ret.ExpPercent = (float)h[key] / 100f;
					break;
			}
		}

		// Linking runs after the loop for the same key-order reason as in VisitFriendInfo.
		foreach (BattleUnitDefinition unitdef in ret.party)
		{
			if(!string.IsNullOrEmpty(unitdef.weaponKey))
			{
				unitdef.useDefaultWeapon = false;
				OwnedWeaponDefinition weaponDef;
				if(ret.ownWeapons.TryGetValue(unitdef.weaponKey, out weaponDef))
				{
					unitdef.OwnWeapon = weaponDef;
					unitdef.Weapon = weaponDef.weaponDefinition;
				}
			}

			OwnedCostumeDefinition costumeDef;
			if (!string.IsNullOrEmpty(unitdef.costumeKey) && ret.ownCostumes.TryGetValue(unitdef.costumeKey, out costumeDef))
			{
				unitdef.SetUnitCostume(costumeDef);
            }
		}

		foreach (BattleUnitDefinition unitdef in ret.ownUnits)
		{
			if(!string.IsNullOrEmpty(unitdef.weaponKey))
			{
				unitdef.useDefaultWeapon = false;
				OwnedWeaponDefinition weaponDef;
				if(ret.ownWeapons.TryGetValue(unitdef.weaponKey, out weaponDef))
				{
					unitdef.OwnWeapon = weaponDef;
					unitdef.Weapon = weaponDef.weaponDefinition;
				}
			}

			OwnedCostumeDefinition costumeDef;
			if (!string.IsNullOrEmpty(unitdef.costumeKey) && ret.ownCostumes.TryGetValue(unitdef.costumeKey, out costumeDef))
			{
				unitdef.SetUnitCostume(costumeDef);
            }
		}

		// Resets only this class's cache; VisitFriendInfo.Shared keeps its own.
		_shared = null;

		return ret;
	}
	#endregion
}

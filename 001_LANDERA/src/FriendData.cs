/*
 * Turns a friend record from a server Hashtable into a FriendData, or a list of them, and attaches
 * the leader unit's weapon and costume. ParseRemote(Hashtable) fills the private fields key by
 * key. After the loop it links the parsed weapon and costume to the leader unit, so the result
 * does not depend on key order. The list overload drops any record whose mascotchar is missing or
 * not a table. The static lastUseFriendData slot is read by LastUseFriendRemainTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class FriendData : IKeyDefinitionData
{
	public static FriendData lastUseFriendData = null;

	private string id = string.Empty;
	/// <summary>
	/// The parsed name is the definition key, so two friends with the same name report the same
	/// key.
	/// </summary>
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
	 
	private int viplevel;
	public int VipLevel{
		get{
			return viplevel;
		}
	}

	float accompanyRemainTime;
	public float AccompanyRemainTime{
		get{
			return accompanyRemainTime;
		}
		set{
			accompanyRemainTime = value;
		}
	}
	
	float heartGiftRemainTime;
	public float HeartGiftRemainTime{
		get{
			return heartGiftRemainTime;
		}
		set{
			heartGiftRemainTime = value;
		}
	}
		
	private BattleUnitDefinition leaderUnit;
	public BattleUnitDefinition LeaderUnit{
		get{
			return leaderUnit;
		}
	}
		
	private OwnedWeaponDefinition leaderWeapon;
	public OwnedWeaponDefinition LeaderWeapon{
		get{
			return leaderWeapon;
		}
		
		// Setting a non-null weapon also takes the leader unit off its default weapon, so
		// leaderUnit must already be set. Setting null clears only this field and leaves the
		// unit's weapon as it was.
		set{
			leaderWeapon = value;
			if(leaderWeapon != null)
			{
				leaderUnit.useDefaultWeapon = false;
				leaderUnit.OwnWeapon = leaderWeapon;
                leaderUnit.Weapon = leaderWeapon.weaponDefinition;
			}
		}
	}


    private OwnedCostumeDefinition leaderCostume;
    public OwnedCostumeDefinition LeaderCostume
    {
        get
        {
            return leaderCostume;
        }
        // Passes the value, null included, straight to the leader unit, so leaderUnit must be
        // non-null.
        set
        {
            leaderCostume = value;
			leaderUnit.SetUnitCostume(value);
        }
    }
    
	/// <summary>
	/// Truncates the last used friend's accompany time, so 12.7 seconds gives 12; -1 means no
	/// friend is stored.
	/// </summary>
	public static int LastUseFriendRemainTime
	{
		get 
		{
			if(lastUseFriendData != null)
			{
            	return (int)lastUseFriendData.accompanyRemainTime;
			}

            return -1;
		}
	}
	
	private bool isNPC;
    public bool IsNPC
    {
        get { return isNPC;
		 }
    }

	private string _giftToMeID;
	public string GiftToMeID{
		get {
            return _giftToMeID;
		 }

         set { _giftToMeID = value; }
    }
	
	#region Parse
	public static FriendData ParseRemote(Hashtable h)
	{
		FriendData ret = new FriendData();
		
		// Keys are copied to an array and then matched one by one; unknown keys are ignored.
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
					// Numbers arrive as boxed floats. The unbox needs exactly a float, and the int
					// cast truncates, so 3.9 days becomes 3.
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
						// A missing or non-table mascotchar drops the whole record by returning
						// null, and the list overload skips that null.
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
						// Builds only a placeholder with ID "temp" that carries the costume key;
						// no full costume is looked up here.
						OwnedCostumeDefinition tempWeapon = new OwnedCostumeDefinition() { ID = "temp"};
						tempWeapon.CostumeKey = h[keys[j]] as string;
						ret.leaderCostume = tempWeapon;
                    }
                    break;
				
				case "accompany_remain_seconds":
					ret.accompanyRemainTime = (float)h[keys[j]];
					break;

				case "gift_honor_remain_seconds":
					ret.heartGiftRemainTime = (float)h[keys[j]];
					break;

                case "is_npc":
                    ret.isNPC = (bool)h[keys[j]];
                    break;

				case "gift_to_me":
					{
						Hashtable data = h[keys[j]] as Hashtable;
						if(data == null)
						{
							// Any value that is not a table, null included, leaves no gift id.
							ret._giftToMeID = null;
						}
						else
						{
							ret._giftToMeID = (string)data["id"];
						}
					}
					break;
			}
		}
		
		// Linking runs after the loop because Hashtable key order is not fixed, and mascotweapon
		// may be read before mascotchar. It uses leaderUnit, which only the mascotchar key sets.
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
	
	public static List<FriendData> ParseRemote(ArrayList array)
	{
		List<FriendData> ret = new List<FriendData>();
		
		// Each element is cast to Hashtable, so an element of another type throws
		// InvalidCastException.
		foreach(Hashtable h in array)
		{
			FriendData d = ParseRemote(h);
			if(d != null)
			{
				ret.Add(d);
			}
		}
		
		return ret;
	}
			 
	#endregion
	
}

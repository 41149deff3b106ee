/*
 * Holds one dungeon reward result that is stored in LocalDatabase under a fixed key. ParseRemote
 * clears any stored entry, builds a fresh object and passes the server's "reward" sub-table to
 * SubParse, which fills the amounts, grade lists and random box. RewardType reduces the filled
 * fields to a single category by a fixed priority. Get and Clear read and remove the stored entry
 * by the same key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//던전 보상
//전부 처리하지 않고, 필요한 슬롯만 키 체크해서 정보를 가져오는 방식으로
public class SoulResultData : IKeyDefinitionData
{
	/// <summary>
	/// Shared by GetDefinitionKeyName, Get and Clear.
	/// </summary>
	const string kRESULT_DATA_KEY = "soul.result.data";

	public int Jewel { get; set;}
	public int Gold { get; set;}
	public int Honor { get; set;}
	public int Powder { get; set;}
	public int Piece { get; set;}
	public int Crystal { get; set;}
	public int Iron { get; set;}
    public string RandomBox { get; set; }

	/// <summary>
	/// The grade lists start empty and have private setters, so SubParse can only append to them.
	/// </summary>
	private List<string> _heroGrade = new List<string>();
	public List<string> HeroGrade
    {
        get { return _heroGrade; }
        private set { _heroGrade = value; }
    }
	private List<string> _weaponGrade = new List<string>();
	public List<string> WeaponGrade
    {
        get { return _weaponGrade; }
        private set { _weaponGrade = value; }
    }
	private List<string> _breadGrade = new List<string>();
	public List<string> BreadGrade
    {
        get { return _breadGrade; }
        private set { _breadGrade = value; }
    }
	
	public SoulResultData()
	{
	}
	
	//보상 타입
	public DungeonResultData.EREWARD_TYPE RewardType()
	{
		// The checks run in priority order and the first match wins. For example, one WeaponGrade
		// entry plus Gold 500 reports Weapon. None is returned when the lists are empty, the
		// amounts are at most zero and RandomBox is null or empty.
		if (WeaponGrade.Count > 0)
			return DungeonResultData.EREWARD_TYPE.Weapon;
		if (HeroGrade.Count > 0)
			return DungeonResultData.EREWARD_TYPE.Hero;
		if (BreadGrade.Count > 0)
			return DungeonResultData.EREWARD_TYPE.Bread;
		if (Jewel > 0)
			return DungeonResultData.EREWARD_TYPE.Jewel;
		if (Gold > 0)
			return DungeonResultData.EREWARD_TYPE.Gold;
		if (Honor > 0)
			return DungeonResultData.EREWARD_TYPE.Honor;
		if (Powder > 0)
			return DungeonResultData.EREWARD_TYPE.Powder;
		if (Piece> 0)
			return DungeonResultData.EREWARD_TYPE.Piece;
		if (Crystal > 0)
			return DungeonResultData.EREWARD_TYPE.Crystal;
		if (Iron> 0)
			return DungeonResultData.EREWARD_TYPE.Iron;
		if (!string.IsNullOrEmpty(RandomBox))
			return DungeonResultData.EREWARD_TYPE.RandomBox;
		
		return DungeonResultData.EREWARD_TYPE.None;
	}
	
	#region IKeyDefention
	
	public string GetDefinitionKeyName()
	{
		return kRESULT_DATA_KEY;
	}
	
	public void DisposeDefinition()
	{
		
	}
	
	public void UpdateOutsideLink()
	{
		
	}
	
	#endregion
	
	//Get/Clear
	public static SoulResultData Get()
	{
		// ParseRemote does not store the object it builds, so this returns only what is already
		// held under the key.
		SoulResultData d = LocalDatabase.Shared.GetDefinition<SoulResultData>(kRESULT_DATA_KEY);
		return d;
	}
	public static void Clear()
	{
		LocalDatabase.Shared.RemoveDefinition<SoulResultData>(kRESULT_DATA_KEY);
	}

	//Remote
	public static SoulResultData ParseRemote(Hashtable h)
	{
		Clear();
		
		SoulResultData d = new SoulResultData();
		// Only the "reward" key is read. If it is absent, the object keeps its defaults.
		foreach (object key in h.Keys)
		{
			switch((string)key)
			{
			case "reward":
				SubParse(h[key], ref d);
				break;
			}
		}
		
		return d;
	}
	
	public static void SubParse(object o, ref SoulResultData d)
	{
		Hashtable h = o as Hashtable;
		// A null or non-Hashtable reward leaves d unchanged.
		if (h == null)
			return;
		
		foreach (object key in h.Keys)
		{
			// Key matching is case-sensitive: amounts use lowercase keys and grade lists use
			// uppercase keys.
			switch((string)key)
			{
			case "jewel":
				// The value must be a boxed float, or the unboxing cast throws. It is then
				// truncated to an int, so 12.7 becomes 12.
				d.Jewel = (int)(float)h[key];
				break;
			case "gold":
				d.Gold = (int)(float)h[key];
				break;
			case "honor":
				d.Honor = (int)(float)h[key];
				break;
			case "powder":
				d.Powder = (int)(float)h[key];
				break;
			case "piece":
				d.Piece = (int)(float)h[key];
				break;
			case "crystal":
				d.Crystal = (int)(float)h[key];
				break;
			case "iron":
				d.Iron = (int)(float)h[key];
				break;
			case "HERO_GRADE":
				// Each element is cast to string and appended, so repeated keys add to the list
				// rather than replace it.
				ArrayList lHero = h[key] as ArrayList;
				foreach (string hero in lHero)
				{
					d.HeroGrade.Add(hero);
				}
				break;
			case "WEAPON_GRADE":
				ArrayList lWeapon = h[key] as ArrayList;
				foreach (string weapon in lWeapon)
				{
					d.WeaponGrade.Add(weapon);
				}
				break;
			case "BREAD_GRADE":
				ArrayList lBread = h[key] as ArrayList;
				foreach (string bread in lBread)
				{
					d.BreadGrade.Add(bread);
				}
				break;
			case "randombox":
				d.RandomBox = (string)h[key];
				break;
			}
		}
	}
}

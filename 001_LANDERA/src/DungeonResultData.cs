/*
 * Carries the rewards of one dungeon run as parsed from the server, stored in LocalDatabase under
 * a single fixed key. ParseRemote first removes the stored result, then reads the point flags and
 * hands the nested reward table to SubParse. Get always returns an instance, a new empty one when
 * nothing is stored. RewardType reduces the result to the single reward kind it finds first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DungeonResultData : IKeyDefinitionData
{
    public enum EREWARD_TYPE
    {
        None,
        Gold,
        Jewel,
        Hero,
        Weapon,
        Bread,
        Honor,
        Powder,
        Piece,
        Crystal,
        HeartPoint,
        Iron,
        Fruit,
        Map,
        RandomBox,
    }

    /// <summary>
    /// GetDefinitionKeyName returns this key, so every instance shares it, and Get and Clear
    /// address the same entry.
    /// </summary>
    const string kRESULT_DATA_KEY = "dungeon.result.data";

    public int iron;
    public int powder;
    public int piece;
    public int crystal;

    /// <summary>
    /// Checks in a fixed priority: weapon, hero and bread grades, then jewel, gold, honor, the
    /// point-up flag, fruit, random box, map, iron, powder, piece and crystal. With Gold 100 and
    /// Jewel 5 the answer is Jewel. IsPointdrop is never consulted, and a result with nothing set
    /// gives None.
    /// </summary>
    public EREWARD_TYPE RewardType()
    {
        if (WeaponGrade.Count > 0)
        {
            return EREWARD_TYPE.Weapon;
        }
        if (HeroGrade.Count > 0)
        {
            return EREWARD_TYPE.Hero;
        }
     if (BreadGrade.Count > 0)
        {
            return EREWARD_TYPE.Bread;
        }
        if (Jewel > 0)
        {
            return EREWARD_TYPE.Jewel;
        }
        if (Gold > 0)
        {
            return EREWARD_TYPE.Gold;
        }
        if (Honor > 0)
        {
            return EREWARD_TYPE.Honor;
        }
        if(IsPointup)
        {
            return EREWARD_TYPE.HeartPoint;
        }
        if(!string.IsNullOrEmpty(Fruit))
        {
            return EREWARD_TYPE.Fruit;
        }
        if (!string.IsNullOrEmpty(RandomBox))
        {
            return EREWARD_TYPE.RandomBox;
        }
        if (Map > 0)
        {
            return EREWARD_TYPE.Map;
        }
        if (iron > 0)
        {
            return EREWARD_TYPE.Iron;
        }
        if (powder > 0)
        {
            return EREWARD_TYPE.Powder;
        }
        if (piece > 0)
        {
            return EREWARD_TYPE.Piece;
        }
        if (crystal > 0)
        {
            return EREWARD_TYPE.Crystal;
        }

        return EREWARD_TYPE.None;
    }

    #region initialize methods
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

    public int Jewel { get; set; }
    public int Gold { get; set; }
    public int Honor { get; set; }
    public bool IsPointdrop { get; set; }
    public bool IsPointup { get; set; }

    public string Fruit { get; set; }
    public string RandomBox { get; set; }

	public int Map { get; set;}

	/// <summary>
	/// The grade lists start empty and SubParse only appends to them, so the count checks in
	/// RewardType see how many grades were parsed.
	/// </summary>
	private List<string> _heroGrade = new List<string>();
	public List<string> HeroGrade
	{
		get{return _heroGrade;}
		private set{ _heroGrade = value; }
	}

	private List<string> _weaponGrade = new List<string>();
	public List<string> WeaponGrade
	{
		get{return _weaponGrade;}
		private set{ _weaponGrade = value; }
	}

	private List<string> _breadGrade = new List<string>();
	public List<string> BreadGrade
	{
		get{return _breadGrade;}
		private set{ _breadGrade = value; }
	}

    public static DungeonResultData Get()
    {
        var ret = LocalDatabase.Shared.GetDefinition<DungeonResultData>(kRESULT_DATA_KEY);
        // When nothing is stored, a fresh empty result is returned rather than null.
        if (ret == null)
        {
            ret = new DungeonResultData();
        }
        return ret;
    }

    public static void Clear()
    {
        LocalDatabase.Shared.RemoveDefinition<DungeonResultData>(kRESULT_DATA_KEY);
    }

    public static DungeonResultData ParseRemote(Hashtable h)
    {
        // Clear runs before parsing, so a result left from an earlier run cannot be read while the
        // new one is built.
        Clear();

        var data = new DungeonResultData();
        foreach (string key in h.Keys)
        {
            switch (key)
            {
            case "reward":
                SubParse(h[key], ref data);
                break;
            case "is_pointdrop":
                // Unboxed directly to bool, so the value must arrive as a boolean.
                data.IsPointdrop = (bool)h[key];
                break;
            case "is_pointup":
                data.IsPointup = (bool)h[key];
                break;
            }
        }

        return data;
    }

    public static void SubParse(object o, ref DungeonResultData d)
    {
        // A missing or non-table reward returns early and leaves every reward field at its
        // default.
        var h = o as Hashtable;
        if (h == null)
        {
            return;
        }
        // Logs the whole reward table every time a reward is parsed.
        Debug.Log(h.Print());
        foreach (string key in h.Keys)
        {
            switch (key)
            {
            case "jewel":
                // Numeric values arrive boxed as float. Unboxing to float and then casting
                // truncates, so 2.9 becomes 2.
                d.Jewel = (int)(float)h[key];
                break;
            case "gold":
                d.Gold = (int)(float)h[key];
                break;
            case "honor":
                d.Honor = (int)(float)h[key];
                break;

            case "HERO_GRADE":
                ArrayList grades = h[key] as ArrayList;
                // Grade lists are appended to, not replaced, and each element must be a string.
                foreach (string iter in grades)
                {
                    d.HeroGrade.Add(iter);
                }
                break;

            case "WEAPON_GRADE":
                ArrayList weaponGrades = h[key] as ArrayList;
                foreach (string iter in weaponGrades)
                {
                    d.WeaponGrade.Add(iter);
                }
                break;

            case "BREAD_GRADE":
                ArrayList breadGrades = h[key] as ArrayList;
                foreach (string iter in breadGrades)
                {
                    d.BreadGrade.Add(iter);
                }
                break;

            case "addstatitem":
                // The addstatitem field feeds Fruit, which RewardType reports as a Fruit reward.
                d.Fruit = (string)h[key];
                break;

            case "randombox":
                d.RandomBox = (string)h[key];
                break;

            case "map":
                d.Map = (int)(float)h[key];
                break;
            case "iron":
                d.iron = (int)(float)h[key];
                break;
            case "powder":
                d.powder = (int)(float)h[key];
                break;
            case "piece":
                d.piece = (int)(float)h[key];
                break;
            case "crystal":
                d.crystal = (int)(float)h[key];
                break;
            }
        }
    }
}

/*
 * Holds one entry of the weekly PvP ranking: a player's nickname, rating, party units with their
 * weapons and costumes, leader and VIP level. ParseRemote builds an entry from a decoded server
 * Hashtable. It hands the party, weapon and costume values to helpers that accept either a single
 * object or an array. The static rank helpers treat the order of the array that LocalDatabase
 * returns as the ranking, so index 0 is rank 1.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PvPWeeklyResult : IKeyDefinitionData
{
	public string NickName;
	public int Rating;
	public List<BattleUnitDefinition> Party = new List<BattleUnitDefinition>();
	public Dictionary<string, OwnedWeaponDefinition> OwnWeapons = new Dictionary<string, OwnedWeaponDefinition>();
	public Dictionary<string, OwnedCostumeDefinition> OwnCostumes = new Dictionary<string, OwnedCostumeDefinition>();
	public string LeaderKey;
	public int VipLevel;	

	#region IKeyDefinitionData implementation
	
	public string GetDefinitionKeyName()
	{
		return NickName;
	}
	
	public void DisposeDefinition()
	{
		
	}
	
	public void UpdateOutsideLink()
	{
		
	}
	
	#endregion
	
	/// <summary>
	/// Returns the party unit whose key equals LeaderKey. It returns null when the server sent a
	/// null party or when no unit matches.
	/// </summary>
	public BattleUnitDefinition GetLeader()
	{
		if (Party == null)
			return null;
		foreach(BattleUnitDefinition unit in Party)
		{
			if (unit.key == LeaderKey)
				return unit;
		}
		return null;
	}

	public static PvPWeeklyResult GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<PvPWeeklyResult>(key);
	}

	/// <summary>
	/// The rank is the 1-based position in the definition array, so a nickname found at index 2
	/// gives rank 3. A nickname that is not found gives -1.
	/// </summary>
	public static int GetRank(string nickName)
	{
		var defs = LocalDatabase.Shared.GetDefinitions<PvPWeeklyResult>();
		for (int i = 0; i < defs.Length; i++)
		{
			if (defs[i].NickName == nickName)
			{
				return i + 1;
			}
		}

		return -1;
	}	

	/// <summary>
	/// Only the upper bound is checked. With 5 entries, rank 6 returns string.Empty and rank 5
	/// returns the nickname at index 4.
	/// </summary>
	public static string GetNickName(int rank)
	{
		var defs = LocalDatabase.Shared.GetDefinitions<PvPWeeklyResult>();

		if (defs.Length < rank)
			return string.Empty;

		return defs[rank - 1].NickName;
	}

	/// <summary>
	/// Scans for the entry at index rank - 1. Any rank outside 1 to Length yields null.
	/// </summary>
	public static PvPWeeklyResult GetRanker(int rank)
	{
		var defs = LocalDatabase.Shared.GetDefinitions<PvPWeeklyResult>();
		for (int i = 0; i < defs.Length; i++)
		{
			if (rank == i + 1)
			{
				return defs[i];
			}
		}
		return null;
	}

	/// <summary>
	/// True only when rank lies within 1 to Length and that entry has a non-empty nickname.
	/// </summary>
	public static bool HasRanker(int rank)
	{
		var defs = LocalDatabase.Shared.GetDefinitions<PvPWeeklyResult>();
		for (int i = 0; i < defs.Length; i++)
		{
			if(rank == i+1)
			{
				return !string.IsNullOrEmpty(defs[i].NickName);
			}
		}
		return false;
	}

	public static PvPWeeklyResult ParseRemote(Hashtable h)
	{
		PvPWeeklyResult temp = new PvPWeeklyResult();

		foreach(var key in h.Keys)
		{
			switch((string)key)
			{
			case "name":
				temp.NickName = h[key] as string;
				break;
			case "rating":
				// The rating is unboxed as float and truncated, so 1530.7 becomes 1530.
				temp.Rating = (int)(float)h[key];
				break;
			case "party":
				// An explicit null from the server replaces the default empty list with null. This
				// is why GetLeader checks Party for null.
				if (h[key] == null)
					temp.Party = null;
				else
					temp.Party = ParseParty(h[key]);
				break;
			case "party_weapons":
				if (h[key] == null)
					temp.OwnWeapons = null;
				else
					temp.OwnWeapons = ParseOwnWeapons(h[key]);
				break;
			case "party_costumes":
				if(h[key] == null)
					temp.OwnCostumes = null;
				else
					temp.OwnCostumes = ParseOwnCostumes(h[key]);
				break;
			case "leaderchar":
				temp.LeaderKey = h[key] as string;
				break;
			case "vip_level":
				temp.VipLevel = (int)(float)h[key];
				break;
			}
		}

		return temp;
	}
	
	/// <summary>
	/// Accepts a JSON array or a single object and throws on anything else. Null tables inside the
	/// array are skipped.
	/// </summary>
	private static List<BattleUnitDefinition> ParseParty(object o)
	{
		List<Hashtable> hashes = new List<Hashtable>();
		if (o is ArrayList)
		{
			hashes.AddRange(KyUtil.ArrayList2Array<Hashtable>(o as ArrayList));
		}
		else if (o is Hashtable)
		{
			hashes.Add(o as Hashtable);
		}
		else
		{
			throw new System.Exception("no json");
		}
		
		List<BattleUnitDefinition> results = new List<BattleUnitDefinition>();
		
		foreach(var h in hashes)
		{
			if (h == null)
				continue;
			
			BattleUnitDefinition bd = BattleUnitDefinition.ParseRemote(h);
			results.Add(bd);
		}
		return results;
	}

	/// <summary>
	/// Results are keyed by each weapon's keyname, and Dictionary.Add throws if two entries share
	/// one.
	/// </summary>
	private static Dictionary<string, OwnedWeaponDefinition> ParseOwnWeapons(object o)
	{
		if (o == null)
			return null;

		List<Hashtable> hashes = new List<Hashtable>();
		if (o is ArrayList)
		{
			hashes.AddRange(KyUtil.ArrayList2Array<Hashtable>(o as ArrayList));
		}
		else if (o is Hashtable)
		{
			hashes.Add(o as Hashtable);
		}
		else
		{
			throw new System.Exception("처리할 수 없는 데이터 타입");
		}
		
		Dictionary<string, OwnedWeaponDefinition> results = new Dictionary<string, OwnedWeaponDefinition>();
		
		for (int i = 0; i < hashes.Count; ++i)
		{
			OwnedWeaponDefinition wd = OwnedWeaponDefinition.Parse(hashes[i]);
			results.Add(wd.keyname, wd);
		}
		return results;
	}

	/// <summary>
	/// Same shape as ParseOwnWeapons, but it parses with OwnedCostumeDefinition.ParseRemote and
	/// keys by costume ID.
	/// </summary>
	private static Dictionary<string, OwnedCostumeDefinition> ParseOwnCostumes(object o)
	{
		if (o == null)
			return null;

		List<Hashtable> hashes = new List<Hashtable>();
		if (o is ArrayList)
		{
			hashes.AddRange(KyUtil.ArrayList2Array<Hashtable>(o as ArrayList));
		}
		else if (o is Hashtable)
		{
			hashes.Add(o as Hashtable);
		}
		else
		{
			throw new System.Exception("처리할 수 없는 데이터 타입");
		}
		
		Dictionary<string, OwnedCostumeDefinition> results = new Dictionary<string, OwnedCostumeDefinition>();
		
		for (int i = 0; i < hashes.Count; ++i)
		{
			OwnedCostumeDefinition ocd = OwnedCostumeDefinition.ParseRemote(hashes[i]);
			results.Add(ocd.ID, ocd);
		}
		return results;
	}
}

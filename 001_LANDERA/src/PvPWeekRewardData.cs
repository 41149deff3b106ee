/*
 * Holds one weekly PvP reward row, keyed by ID. ParseRemote builds it from a decoded server
 * Hashtable, and GetValue and ContainsKey later read it back through the shared LocalDatabase.
 */
using UnityEngine;
using System.Collections;
using System;

public class PvPWeekRewardData : IKeyDefinitionData
{
	public string ID;
	public ELEAGUE_TYPE League;
	public EWEEK_REWARD_TYPE Type;
	public float RatioUpper;
	public float RatioLower;
	public int DiamondReward;

	public enum EWEEK_REWARD_TYPE
	{
		GtoG,	// 상승
		GtoR,	// 승급
		RtoR	// 유지
	}

	#region IKeyDefinitionData implementation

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

	#endregion

	public static PvPWeekRewardData GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<PvPWeekRewardData>(key);
	}

	public static bool ContainsKey(string key)
	{
		PvPWeekRewardData temp = LocalDatabase.Shared.GetDefinition<PvPWeekRewardData>(key);
		return temp != null;
	}

	public static PvPWeekRewardData ParseRemote(Hashtable h)
	{
		PvPWeekRewardData temp = new PvPWeekRewardData();
		
		foreach (var key in h.Keys)
		{
			switch ((string)key)
			{
			case "id":
				temp.ID = h[key] as string;
				break;
			case "leagueid":
				{
					string league = h[key] as string;
					// ToUpper lets a lowercase league id match the uppercase ELEAGUE_TYPE names.
					// An unknown name leaves League at the enum's zero value.
					league = league.ToUpper();

					if (Enum.IsDefined(typeof(ELEAGUE_TYPE), league))
					{
						temp.League = (ELEAGUE_TYPE)Enum.Parse(typeof(ELEAGUE_TYPE), league);
					}
				}
				break;
			case "type":
				string type = h[key] as string;

				// Unlike leagueid, this string is not upper-cased, so it must match an
				// EWEEK_REWARD_TYPE name exactly; otherwise Type stays GtoG.
				if (Enum.IsDefined(typeof(EWEEK_REWARD_TYPE), type))
				{
					temp.Type = (EWEEK_REWARD_TYPE)Enum.Parse(typeof(EWEEK_REWARD_TYPE), type);
				}
				break;
			case "ratioupper":
				temp.RatioUpper = (float)h[key];
				break;
			case "ratiolower":
				temp.RatioLower = (float)h[key];
				break;
			case "jewelreward":
				// The number is unboxed as float and then truncated, so 12.9 becomes 12.
				temp.DiamondReward = (int)((float)h[key]);
				break;
			}
		}
		return temp;
	}
}

/*
 * Holds one daily reward definition keyed by id; ParseRemote builds it from a server hashtable,
 * and the lobby matches it against today's weekday.
 */
using UnityEngine;
using System.Collections;

public class TWRewardDailyData : IKeyDefinitionData
{
    /// <summary>
    /// Number of daily rewards after which the lobby shows its lock.
    /// </summary>
    public const int kMAX_REWARD_NUM = 3;

	public string id;
	public int grade;
	public int val;
	public EREWARD_TYPE type;
	public System.DayOfWeek day;
	
	///////////////////////////////////////////////////////
	public string GetDefinitionKeyName()
	{
		return id;
	}
	
	public void DisposeDefinition()
	{
	}
	
	public void UpdateOutsideLink()
	{
	}
	
	public static TWRewardDailyData ParseRemote(Hashtable h)
	{
		TWRewardDailyData rewardData = new TWRewardDailyData();
		
		// Sets only the keys that are present: unknown keys are ignored and missing ones keep
		// their defaults. Numbers are unboxed as float and truncated to int.
		foreach(string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				rewardData.id = (string)h[key];
				break;
			case "reward_grade":
				rewardData.grade = (int)(float)h[key];
				break;
			case "reward_value":
				rewardData.val = (int)(float)h[key];
				break;
			case "reward_type":
				// An unknown reward type name leaves type at its default value.
				if(System.Enum.IsDefined(typeof(EREWARD_TYPE), (string)h[key]))
					rewardData.type = (EREWARD_TYPE)System.Enum.Parse(typeof(EREWARD_TYPE), (string)h[key]);
				break;
			case "day":
				string day = (string)h[key];
				switch(day)
				{
				case "MON":
					rewardData.day = System.DayOfWeek.Monday;
					break;
				case "TUE":
					rewardData.day = System.DayOfWeek.Tuesday;
					break;
				case "WED":
					rewardData.day = System.DayOfWeek.Wednesday;
					break;
				case "THU":
					rewardData.day = System.DayOfWeek.Thursday;
					break;
				case "FRI":
					rewardData.day = System.DayOfWeek.Friday;
					break;
				case "SAT":
					rewardData.day = System.DayOfWeek.Saturday;
					break;
				case "SUN":
					rewardData.day = System.DayOfWeek.Sunday;
					break;
				// Any unrecognised day string falls back to Sunday.
				default:
					rewardData.day = System.DayOfWeek.Sunday;
					break;
				}
				break;
			}
		}
		return rewardData;
	}
}

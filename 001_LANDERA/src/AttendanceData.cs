/*
 * Builds one read-only attendance reward entry from a Hashtable whose numeric fields arrive as
 * boxed floats.
 */
using System;
using System.Collections;

public class AttendanceData
{
	public enum REWARD_TYPE
	{
		GACHA_HERO,
		HEART,
		HONOR,
		GOLD,
		EXP_BUFF,
		JEWEL,
		GACHA_WEAPON,
		BREAD,
		HERO,
		WEAPON,
		DUNGEONKEY,
		POINT,
		ABILITY_BUFF
	}

	private int _day;

	private AttendanceData.REWARD_TYPE _rewardType;

	private string _rewardvalue;

	private int _rewardAmount;

	public int Day
	{
		get
		{
			return this._day;
		}
	}

	public AttendanceData.REWARD_TYPE RewardType
	{
		get
		{
			return this._rewardType;
		}
	}

	public string Rewardvalue
	{
		get
		{
			return this._rewardvalue;
		}
	}

	public int RewardAmount
	{
		get
		{
			return this._rewardAmount;
		}
	}

	/// <summary>
	/// Unknown keys are ignored and missing ones keep their defaults, so an empty table gives day
	/// 0, GACHA_HERO, a null value and amount 0.
	/// </summary>
	public static AttendanceData Parse(Hashtable h)
	{
		AttendanceData data = new AttendanceData();
		foreach (string text in h.Keys)
		{
			switch (text)
			{
			case "day":
				// Unboxing needs a stored float; the int cast then truncates, so 7.9 gives day 7.
				data._day = (int)((float)h[text]);
				break;
			case "rewardtype":
			{
				string typeName = h[text] as string;
				// Unrecognized names, such as "gold" with different case, leave the type at
				// GACHA_HERO.
				if (Enum.IsDefined(typeof(AttendanceData.REWARD_TYPE), typeName))
				{
					data._rewardType = (AttendanceData.REWARD_TYPE)Enum.Parse(typeof(AttendanceData.REWARD_TYPE), typeName);
				}
				break;
			}
			case "rewardvalue":
				data._rewardvalue = (h[text] as string);
				break;
			case "rewardamount":
				data._rewardAmount = (int)((float)h[text]);
				break;
			}
		}
		return data;
	}
}

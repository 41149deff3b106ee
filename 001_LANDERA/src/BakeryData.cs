/*
 * Reads bakery item definitions and baking timer state from parsed JSON. ParseRemote maps known
 * keys onto a new BakeryData. The two remain-time parsers write straight into PlayerInfo.Shared,
 * and ParseRemainTime also schedules a local notification for a running oven.
 */
using System.Collections; 
using UnityEngine;

public class BakeryData : IKeyDefinitionData
{
	public string id;
	public string name;
	public string image;
	public string desc1;
	public string desc2;
	public int minute;
	public int unlockLevel;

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

	public static BakeryData ParseRemote(Hashtable h)
	{
		BakeryData bakery = new BakeryData();
		string[] list = h.GetKeyArray();
		int cnt = list.Length;
		for (int j = 0; j < cnt; ++j)
		{
			switch (list[j])
			{
				case "id":
					bakery.id = (string)h[list[j]];
					break;
				case "name":
					bakery.name = (string)h[list[j]];
					break;
				case "image":
					bakery.image = (string)h[list[j]];
					break;
				case "desc1":
					bakery.desc1 = (string)h[list[j]];
					break;
				case "desc2":
					bakery.desc2 = (string)h[list[j]];
					break;
				case "bakinghour":
					// The bakinghour value is stored in minute after being truncated from float.
					bakery.minute = (int)(float)h[list[j]];
					break;
				case "unlocklevel":
					bakery.unlockLevel = (int)(float)h[list[j]];
					break;
			}
		}

		return bakery;
	}

	public static void ParseRemainTime(Hashtable h)
	{
		if (null == h)
			return;

		// Both keys are required. If either is missing, nothing is written and no notification is
		// set.
		if (!h.ContainsKey("oven_id") || !h.ContainsKey("remain_seconds"))
			return;

		PlayerInfo.Shared.BakingID = (string)h["oven_id"];
		PlayerInfo.Shared.bakingRemainTime = (float)h["remain_seconds"];

		LocalNotificationManager.Set(LocalNotificationManager.EPUSH_TYPE.BREAD_FULL);
	}

	public static void ParseBakeImmediateRemainTime(Hashtable h)
	{
		// Reads count and reset_remaintime with no presence checks; the flag set last records that
		// the reset timer has been received.
		PlayerInfo.Shared.bakeImmediateCnt = (int)(float)h["count"];
		PlayerInfo.Shared.bakeImmediateResetRemainTime = (float)h["reset_remaintime"];
		PlayerInfo.Shared.initializedImmediateResetRemainTime = true;
	}
}

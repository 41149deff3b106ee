/*
 * Describes one hero-story entry: its cutscene, the unlock conditions that gate it and the reward
 * it grants, read from a remote hashtable by ParseRemote. IsComplete looks up UnlockCondList
 * through LocalDatabase and needs every condition it finds to be met. IsDone reads the player's
 * STORY_CLEAR tracking under this entry's ID. HasReward joins the two, so a reward is pending only
 * after unlocking and before clearing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroStoryContentDefinition : IKeyDefinitionData
{
	public string ID;
	public string CutsceneName;
	public string CutsceneID;
	public List<string> UnlockCondList = new List<string>();

	public EREWARD_TYPE RewardType;
	public string RewardTarget;
	public string RewardValue;

	public HeroStoryContentDefinition()
	{
	}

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

	public List<HeroStoryUnlockDefinition> GetConditionList()
	{
		List<HeroStoryUnlockDefinition> result = new List<HeroStoryUnlockDefinition>();
		foreach(string unlock in UnlockCondList) 
		{
			HeroStoryUnlockDefinition def = LocalDatabase.Shared.GetDefinition<HeroStoryUnlockDefinition>(unlock);
			if (null != def)
			{
				result.Add(def);
			}
		}
		
		return result;
	}

	/// <summary>
	/// Example: all conditions met and a STORY_CLEAR count of 0 or no entry gives true; once the
	/// count is 1 it gives false.
	/// </summary>
	public bool HasReward()
	{
		return IsComplete() && !IsDone();
	}

	public bool IsDone()
	{
		PlayerTrackingType type = PlayerTrackingType.STORY_CLEAR;
		PlayerTrackingData dat = PlayerTrackingData.Get();
		// Both levels of the tracking table are checked before reading, and only a stored value
		// above zero counts as cleared.
		if (dat.PlayerTrackingList.ContainsKey(type) &&
			dat.PlayerTrackingList[type].ContainsKey(this.ID))
		{
			int value;
			if (dat.PlayerTrackingList[type].TryGetValue(this.ID, out value) && value > 0)
				return true;
		}

		return false;
	}

	/// <summary>
	/// An empty condition list, or one where no ID resolves, leaves result true, so the entry
	/// counts as complete at once.
	/// </summary>
	public bool IsComplete()
	{
		List<HeroStoryUnlockDefinition> defs = GetConditionList();
		bool result = true;
		foreach(HeroStoryUnlockDefinition def in defs)
		{
			if (!def.IsComplete())
			{
				result = false;
				break;
			}
		}

		return result;
	}

	public static HeroStoryContentDefinition ParseRemote(Hashtable h)
	{
		HeroStoryContentDefinition def = new HeroStoryContentDefinition();

		foreach(string key in h.Keys) 
		{
			switch(key)
			{
			case "id": def.ID = System.Convert.ToString(h[key]); break;
			case "cutscene_name": def.CutsceneName = System.Convert.ToString(h[key]); break;
			case "unlock_cutscene": def.CutsceneID = System.Convert.ToString(h[key]); break;
			case "reward_type": {
					string s = System.Convert.ToString(h[key]);
					// Only an exact enum member name passes IsDefined; an empty or unknown value
					// leaves RewardType at its default.
					if (string.IsNullOrEmpty(s) == false &&
						System.Enum.IsDefined(typeof(EREWARD_TYPE), s))
					{
						def.RewardType = (EREWARD_TYPE)System.Enum.Parse(typeof(EREWARD_TYPE), s);
					}
				}
				break;
			case "reward_target": def.RewardTarget = System.Convert.ToString(h[key]); break;
			case "reward_value": def.RewardValue = System.Convert.ToString(h[key]); break;
			
			case "unlockcond": 
				ArrayList list = h[key] as ArrayList;
				if (null != list)
				{
					foreach(string item in list)
					{
						def.UnlockCondList.Add(item);
					}
				}
				break;
			}

		}

		return def;
	}

}

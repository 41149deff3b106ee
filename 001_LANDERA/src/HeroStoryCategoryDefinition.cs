/*
 * Describes one hero-story book, with its ID, title and the IDs of its story entries, read from a
 * remote hashtable by ParseRemote. GetHSCList turns those IDs into content definitions through
 * LocalDatabase. Both reward checks walk that resolved list, so an ID that resolves to null is
 * skipped and not counted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroStoryCategoryDefinition : IKeyDefinitionData
{
	public string ID;
	public string Title;
	public List<string> ContentList = new List<string>();

	public HeroStoryCategoryDefinition()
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

	/// <summary>
	/// Builds a new list on each call, in ContentList order; IDs that resolve to null are dropped,
	/// so the result can be shorter than ContentList.
	/// </summary>
	public List<HeroStoryContentDefinition> GetHSCList()
	{
		List<HeroStoryContentDefinition> result = new List<HeroStoryContentDefinition>();
		foreach(string content in ContentList) 
		{
			HeroStoryContentDefinition def = LocalDatabase.Shared.GetDefinition<HeroStoryContentDefinition>(content);
			if (null != def)
			{
				result.Add(def);
			}
		}

		return result;
	}

	public bool HasReward()
	{
		List<HeroStoryContentDefinition> defs = GetHSCList();
		foreach(HeroStoryContentDefinition def in defs)
		{
			if (def.HasReward())
				return true;
		}
		
		return false;
	}

	/// <summary>
	/// True when some entry has a pending reward and its ID is not in the player's HeroStory set;
	/// an entry without a pending reward never counts, even when its ID is absent from the set.
	/// </summary>
	public bool HadNotConfirmedContent()
	{
		HashSet<string> confirmedSet = LocalNewController.Shared.GetSet(LocalNewController.NewType.HeroStory);

		List<HeroStoryContentDefinition> defs = GetHSCList();
		foreach(HeroStoryContentDefinition def in defs)
		{
			if (def.HasReward() && 
				!confirmedSet.Contains(def.GetDefinitionKeyName()))
			{
				return true;
			}
		}
		return false;
	}

	public static HeroStoryCategoryDefinition ParseRemote(Hashtable h)
	{
		HeroStoryCategoryDefinition def = new HeroStoryCategoryDefinition();

		foreach(string key in h.Keys) 
		{
			switch(key)
			{
			case "id": def.ID = System.Convert.ToString(h[key]); break;
			case "bookname": def.Title = System.Convert.ToString(h[key]); break;
			case "booklist": 
				ArrayList list = h[key] as ArrayList;
				if (null != list)
				{
					foreach(string item in list)
					{
						def.ContentList.Add(item);
					}
				}
				break;
			}
		}
		
		return def;
	}
}

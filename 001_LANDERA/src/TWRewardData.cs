/*
 * Builds two kinds of definition records from remote hashtables. One is a single reward record
 * stored under a fixed key and read back through the local database. The others are rating records
 * keyed by their own id, holding win and lose values and a game mode. Each ParseRemote walks the
 * table's keys and ignores any it does not know, and a value that fails the enum check leaves the
 * field at its default.
 */
using System;
using System.Collections;
using JsonFx.Json;

public class TWRewardData : IKeyDefinitionData
{
	/// <summary>
	/// Fixed key the reward record is registered under, so Get can find it without an id.
	/// </summary>
	public const string kSMASH_RESULT_KEY = "smash.result";
	
	public EREWARD_TYPE rewardType;
	public float val;
	
	public TWRewardData() {}
	
	public string GetDefinitionKeyName()
	{
		return kSMASH_RESULT_KEY;
	}
	
	public void DisposeDefinition()
	{
	}
	
	public void UpdateOutsideLink()
	{
	}
	
	public static TWRewardData Get() {
		return LocalDatabase.Shared.GetDefinition<TWRewardData>(TWRewardData.kSMASH_RESULT_KEY);
	}
	
	public static TWRewardData ParseRemote(Hashtable h)
	{
		TWRewardData new_data = new TWRewardData();
		
		foreach(string key in h.Keys)
		{
			switch(key)
			{
			case "reward":
		        if(h[key] as Hashtable != null)
		        {
			        // Every key that names a defined EREWARD_TYPE overwrites both fields, so with
			        // several matching keys the last one enumerated wins, and Hashtable order is
			        // not defined.
			        foreach(string sub_key in (h[key] as Hashtable).Keys)
			        {
			            if(Enum.IsDefined(typeof(EREWARD_TYPE), sub_key))
			            {
			                new_data.rewardType = (EREWARD_TYPE)Enum.Parse(typeof(EREWARD_TYPE), sub_key);
			                // This cast unboxes, so the value must be boxed as a float; a boxed
			                // int or double throws InvalidCastException.
			                new_data.val = (float)((Hashtable)h[key])[sub_key];
			            }
		        	}
		        }
				break;
			}
		}
		
		return new_data;
	}
}

public class TWRewardRatingData : IKeyDefinitionData
{
	public string id;
	public int win;
	public int lose;
	public TWData.TWMODE mode;
	
	public TWRewardRatingData() {}
	
	public string GetDefinitionKeyName()
	{
		// The record's own id is its lookup key, so each rating row is stored separately.
		return id;
	}
	
	public void DisposeDefinition()
	{
	}
	
	public void UpdateOutsideLink()
	{
	}
	
	public static TWRewardRatingData ParseRemote(Hashtable h)
	{
		TWRewardRatingData new_data = new TWRewardRatingData();
		
		foreach(string key in h.Keys)
		{
			switch(key)
			{
			case "id":
				new_data.id = (string)h[key];
				break;
			case "win_value":
				// Values arrive boxed as float and are truncated toward zero, e.g. 12.9 becomes
				// 12.
				new_data.win = (int)((float)h[key]);
				break;
			case "lose_value":
				new_data.lose = (int)((float)h[key]);
				break;
			case "mode":
				// An unknown mode name leaves mode at the enum's default value.
				if(Enum.IsDefined(typeof(TWData.TWMODE), (string)h[key]))
				{
					new_data.mode = (TWData.TWMODE)Enum.Parse(typeof(TWData.TWMODE), (string)h[key]);
				}
				break;
			}
		}
		
		return new_data;
	}
}

/*
 * Defines raid list entries as a DungeonData subtype that ParseRemote fills from server
 * Hashtables. Static helpers check whether a stage is playable against the player's chapter
 * progress. Sort rebuilds the shared SortedList so that raids the player already has dungeon data
 * for come before the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class RaidListData : DungeonData 
{
	public RaidListData()
	{
		
	}

	// 전쟁, 유적지에 대한 정렬된 상태
	public static List<RaidListData> SortedList = new List<RaidListData>();

	// 스테이지가 플레이 가능한가
	public static bool CheckCanPlay(string stageID)
	{
		// A stage is playable when the player has dungeon data for its chapter and that chapter's
		// MaxPriority is at least the stage's Priority. For example, MaxPriority 3 allows a stage
		// with Priority 3 but not one with Priority 4.
		StageDefinition stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(stageID);

		if (PlayerDungeonData.ContainsKey(stage.ChapterID)
		    && PlayerDungeonData.GetValue(stage.ChapterID).MaxPriority >= stage.Priority)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Rebuilds SortedList in two passes over the same definition array. The first pass adds raids
	/// whose ID has player dungeon data, and the second passes every raid through AddUnique so the
	/// remaining ones follow. Database order is kept within each group.
	/// </summary>
	public static void Sort()
	{		
		SortedList.Clear();
		RaidListData[] defs = LocalDatabase.Shared.GetDefinitions<RaidListData>();
		
		foreach(RaidListData def in defs)
		{
			if (PlayerDungeonData.ContainsKey(def.ID))
				SortedList.Add(def);
		}

		foreach(RaidListData def in defs)
		{
			SortedList.AddUnique(def);
		}
	}

	public static RaidListData GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<RaidListData>(key);
	}

	public static bool ContainsKey(string key)
	{
		RaidListData temp = LocalDatabase.Shared.GetDefinition<RaidListData>(key);
		return temp != null;
	}

	public static RaidListData ParseRemote(Hashtable h)
	{
		RaidListData temp = new RaidListData();

		foreach(var key in h.Keys)
		{
			switch((string)key)
			{
			case "id":
				temp.ID = (string)(h[key]);
				// An ID such as "raid01@x" is cut at the first '@' to "raid01", so any suffix
				// after it is dropped from the key.
				if (temp.ID.Contains("@"))
				{
					temp.ID = temp.ID.Split('@')[0];
				}			
				break;
			case "raid_open_img":
				temp.DungeonOpenImg = (string)(h[key]);
				break;
			case "raid_close_img":
				temp.DungeonCloseImg = (string)(h[key]);
				break;
			case "type":
				string raidType = (string)(h[key]);
				raidType = raidType.ToUpper();
				if (Enum.IsDefined(typeof(EDUNGEON_TYPE), raidType))
				{
					temp.Type = (EDUNGEON_TYPE)Enum.Parse(typeof(EDUNGEON_TYPE), raidType);
				}				
				break;
			case "startdate":
			{
				// TryParse always writes its out argument, so a date that fails to parse sets the
				// field to DateTime.MinValue.
				if (DateTime.TryParse ((string)(h [key]), out temp.StartDate))
				{
				}    
			}
				break;
			case "donedate":
			{
				if (DateTime.TryParse ((string)(h [key]), out temp.DoneDate))
				{
				}
			}
				break;
			case "weekday":
			{
				ArrayList days = h[key] as ArrayList;
				// The server numbers days from Monday = 0, while DayOfWeek starts at Sunday = 0.
				// Adding 1 and taking the remainder mod 7 maps 0 to Monday (1) and 6 to Sunday
				// (0).
				foreach(float day in days)
				{
					int value = (int)day;
					// 월요일이면 0, 일요일이면 6
					value += 1;
					value %= 7;
					
					temp.WeekDays.Add((DayOfWeek)value);
				}    
			}
				break;
			}
		}
		return temp;
	}
}

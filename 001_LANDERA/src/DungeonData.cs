/*
 * Describes a dungeon: its type, images, an optional date window and the weekdays it opens.
 * ParseRemote builds a row from a hashtable, and DaysOnWeekday measures the current UTC day
 * against WeekDays. Sort rebuilds the shared SortedList from the loaded definitions so that
 * dungeons known to PlayerDungeonData come first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Toast;
using Toast.Chameleon;
using UnityEngine;

public class DungeonData : IKeyDefinitionData
{
    /// <summary>
    /// Static and shared by all callers. Only Sort rebuilds it, so it is stale until Sort runs
    /// after the definitions load.
    /// </summary>
    public static List<DungeonData> SortedList = new List<DungeonData>();

    public string ID;

    public EDUNGEON_TYPE Type
    {
        get;
        set;
    }

    public string DungeonOpenImg;
    public string DungeonCloseImg;
    //단기
    public DateTime StartDate;
    public DateTime DoneDate;
    //주단위 던전
    public List<DayOfWeek> WeekDays = new List<DayOfWeek>();

    public override string ToString()
    {
        // Reads WeekDays[0], so it needs at least one weekday.
        return string.Format("[DungeonData: Type={0}, WeekDay={1}]",
            Type,WeekDays[0]);
    }

    /// <summary>
    /// When today (UTC) is an open day, this returns the count of consecutive open days after
    /// today, capped at 6; with WeekDays = {Monday, Tuesday, Wednesday} on a Monday it returns 2.
    /// Otherwise the result is negative: from a Friday with WeekDays = {Monday}, Saturday and
    /// Sunday each subtract one and Monday stops the loop, giving -2.
    /// </summary>
    public int DaysOnWeekday()
    {
        int count = 0;
        if (WeekDays.Contains(DateTime.UtcNow.DayOfWeek))
        {
            DateTime tm = DateTime.UtcNow.AddDays(1);
            while (WeekDays.Contains(tm.DayOfWeek))
            { 
                count++;
                tm = tm.AddDays(1);           
                if (count == 6) break;
            }
            return count;
        }
        else
        {
            DateTime tm = DateTime.UtcNow.AddDays(1);
            while (WeekDays.Contains(tm.DayOfWeek) == false)
            { 
                count--;
                tm = tm.AddDays(1);                
            }        
        }    
        return count;
    }

    public static void Sort()
    {
        SortedList.Clear();
        var list =  LocalDatabase.Shared.GetDefinitions<DungeonData>();
        foreach(var d in list)
        {
            // The first pass keeps definition order but takes only dungeons the player has a
            // record for.
            if (PlayerDungeonData.ContainsKey(d.ID) == true)
            {
                SortedList.Add(d);
            }
        }
        foreach (var d in list)
        {
            // The second pass offers every definition through AddUnique, and the player's dungeons
            // stay at the front.
            SortedList.AddUnique(d);
        }
    }

    #region initialize methods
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
	

	public static DungeonData GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<DungeonData>(key);
	}
    public static bool ContainsKey(string key)
    {
        return LocalDatabase.Shared.GetDefinition<DungeonData>(key) != null;
    }

    public static DungeonData ParseRemote(Hashtable h)
    {
        var data = new DungeonData();

        foreach (string key in h.Keys)
        {
            switch (key)
            {
            case "id":
                data.ID = (string)h[key];
                // Everything from the first @ on is dropped, so "ABC@2" is stored as "ABC".
                if (data.ID.Contains("@"))
                {
                    data.ID = data.ID.Split('@')[0];
                }
                break;
            case "dungeon_open_img":
                data.DungeonOpenImg = (string)h[key];
                break;
            case "dungeon_close_img":
                data.DungeonCloseImg = (string)h[key];
                break;
            case "type":
                string typeString = (string)h[key];
                // Upper-cased before matching EDUNGEON_TYPE; an unknown value leaves Type at its
                // default.
                typeString = typeString.ToUpper();
                if (Enum.IsDefined(typeof(EDUNGEON_TYPE), typeString))
                {
                    data.Type = (EDUNGEON_TYPE)Enum.Parse(typeof(EDUNGEON_TYPE), typeString);

                }
                break;
            case "startdate":
                // TryParse writes DateTime.MinValue on failure, so an unparsable date leaves that
                // value in the field.
                if (DateTime.TryParse((string)h[key], out data.StartDate) == false)
                {
                    //WOW error
                }
                break;
            case "donedate":
                if(DateTime.TryParse((string)h[key], out data.DoneDate) == false)
                {
                    //WOW error
                }
                break;
            case "weekday":
                ArrayList arr = h[key] as ArrayList;
                foreach (var d in arr)
                {
                    // Numbers arrive boxed as float, so they are unboxed to float and then
                    // truncated to int. The shift maps 0 to Monday and 6 to Sunday: 6 + 1 = 7, and
                    // 7 % 7 = 0, which is DayOfWeek.Sunday.
                    int val = (int)(float)d;
                    val += 1;
                    val %= 7;
                    data.WeekDays.Add((DayOfWeek)val);
                }
                break;
            }
        }

        return data;
    }
}

/*
 * Reads secret dungeons, a variant of DungeonData, from a remote table and checks them against the
 * player's dungeon progress records. Sort rebuilds the shared SortedList from the local database.
 * CheckCanPlay compares a stage's priority with the best priority recorded for its chapter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class SecretDungeonData : DungeonData
{
	public SecretDungeonData()
		: base()
	{
	}

	public static List<SecretDungeonData> SortedList = new List<SecretDungeonData>();
	public static bool CheckCanPlay(string stageID)
	{
		var stageData = LocalDatabase.Shared.GetDefinition<StageDefinition>(stageID);
		// A stage is playable once the chapter's MaxPriority reaches the stage's Priority: with
		// MaxPriority 3, a stage of priority 3 passes and one of priority 4 does not.
		if (PlayerDungeonData.ContainsKey(stageData.ChapterID) &&
			PlayerDungeonData.GetValue(stageData.ChapterID).MaxPriority >= stageData.Priority)
			return true;
		return false;
	}

	public static void Sort()
	{
		// Clearing first makes each call rebuild the list instead of appending to earlier results.
		SortedList.Clear();
		SecretDungeonData[] definitions = LocalDatabase.Shared.GetDefinitions<SecretDungeonData>();

		//열수있는애들부터 위에
		foreach (var data in definitions)
		{
			if (PlayerDungeonData.ContainsKey(data.ID))
				SortedList.Add(data);
		}

		foreach (var data in definitions)
		{
			// This pass goes over all definitions through AddUnique, so the entries added in the
			// first pass keep their place ahead of the rest.
			SortedList.AddUnique(data);
		}
	}

	#region static utility
	public static SecretDungeonData GetValue(string key)
	{
		return (LocalDatabase.Shared.GetDefinition<SecretDungeonData>(key));
	}

	public static bool ContainsKey(string key)
	{
		return (LocalDatabase.Shared.GetDefinition<SecretDungeonData>(key) != null);
	}
	#endregion

	public new static SecretDungeonData ParseRemote(Hashtable h)
	{
		SecretDungeonData data = new SecretDungeonData();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
				case "id":
					data.ID = (string)h[key];
					if (data.ID.Contains("@"))
					{
						// Everything after the first '@' is dropped, so "d1@x" is stored as "d1".
						data.ID = data.ID.Split('@')[0];
					}
					break;
				case "secret_open_img":
					data.DungeonOpenImg = (string)h[key];
					break;
				case "secret_close_img":
					data.DungeonCloseImg = (string)h[key];
					break;
				case "type":
					string type = (string)h[key];
					type = type.ToUpper();
					if (Enum.IsDefined(typeof(EDUNGEON_TYPE), type))
						data.Type = (EDUNGEON_TYPE)Enum.Parse(typeof(EDUNGEON_TYPE), type);
					break;
				case "startdate":
					// When parsing fails, TryParse sets the field to DateTime.MinValue.
					if (!DateTime.TryParse((string)h[key], out data.StartDate))
					{
					}
					break;
				case "donedate":
					if (!DateTime.TryParse((string)h[key], out data.DoneDate))
					{
					}
					break;
				case "weekday":
					var arr = h[key] as ArrayList;
					foreach (float weekday in arr)
					{
						int val = (int)weekday;
						//https://www.epochconverter.com/
						// 데이타 읽을시에는 epochconvert 사이트 기준을 따름
						// 실제 코드에서는 ADD_HOUR와 DateTime.DayOfWeek로 td서버 기준을 따르게돼있다!
						//sunday 부터 0...
						val++;
						// Input 0 becomes Monday, and input 6 wraps through 7 to Sunday.
						val %= 7;
						data.WeekDays.Add((DayOfWeek)val);
					}
					break;
			}
		}
		return data;
	}
}

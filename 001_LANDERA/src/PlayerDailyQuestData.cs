/*
 * Holds one player daily-quest record built from a remote hashtable. Its Id serves as the
 * definition key, and the same Id finds the matching quest event definition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerDailyQuestData : IKeyDefinitionData
{
    public string Id;
    public bool IsCleared;
    public int Count;

    static Dictionary<string, int> byn;

    public PlayerDailyQuestData()
    {

    }

    //////////////////
    /// IKeyDefinitionData 구현

    public string GetDefinitionKeyName()
    {
        return Id;
    }

    public void DisposeDefinition()
    {
    }

    public void UpdateOutsideLink()
    {
    }
    /// <summary>
    /// A null table gives null. Only the keys "cleared", "count" and "id" are read, and missing
    /// keys leave false, 0 and null. Unboxing a value of another type throws InvalidCastException.
    /// </summary>
    public static PlayerDailyQuestData ParseRemote(Hashtable h)
    {
        if (h == null) return null;

        PlayerDailyQuestData questData = new PlayerDailyQuestData();

        foreach (string key in h.Keys)
        {
            foreach (string subKey in h.Keys)
            {
                switch (subKey)
                {
                    case "cleared": questData.IsCleared = (bool)h["cleared"]; break;
                    // The count arrives boxed as a float and is truncated to int, so 2.9 becomes
                    // 2.
                    case "count": questData.Count = (int)(float)h["count"]; break;
                    case "id": questData.Id = (string)h["id"]; break;
                }
            }
        }

        return questData;
    }
}

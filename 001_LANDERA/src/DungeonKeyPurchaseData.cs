/*
 * Prices dungeon-key refills in diamonds, with one row per purchase count, and looks up the price
 * for a given refill count.
 */
using System.Collections;
using Toast;
using Toast.Chameleon;
using UnityEngine;

public class DungeonKeyPurchaseData : IKeyDefinitionData
{
    public string ID;
    public int PurchaseCount;
    public int Diamond;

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


    public static DungeonKeyPurchaseData GetValue(string key)
    {
        return LocalDatabase.Shared.GetDefinition<DungeonKeyPurchaseData>(key);
    }

    /// <summary>
    /// Returns the Diamond of the first row whose PurchaseCount equals refillCount. Past the table
    /// it falls back to the last row in GetDefinitions order, so with rows 1→10, 2→20 and 3→50, a
    /// refillCount of 5 costs 50. At least one row must be loaded.
    /// </summary>
    public static int GetRefillCost(int refillCount)
    {
        var data = LocalDatabase.Shared.GetDefinitions<DungeonKeyPurchaseData>();
        for (var i = 0; i < data.Length; i++)
        {
            if (data[i].PurchaseCount == refillCount)
            {
                return data[i].Diamond;
            }
        }
        return data[data.Length - 1].Diamond;
    }

    public static DungeonKeyPurchaseData ParseRemote(Hashtable h)
    {
        var data = new DungeonKeyPurchaseData();

        foreach (string key in h.Keys)
        {
            switch (key)
            {
            case "id":
                data.ID = h[key] as string;
                break;
            case "purchase":
                // Numbers come boxed as float; they are unboxed, then truncated to int.
                data.PurchaseCount = (int)(float)h[key];
                break;
            case "diamond":
                data.Diamond = (int)(float)h[key];
                break;
            }
        }

        return data;
    }
}

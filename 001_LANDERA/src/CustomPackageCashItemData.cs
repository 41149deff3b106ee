/*
 * Parses one custom package entry from a server hashtable and stores it in a shared static table
 * keyed by its definition key. The first time a package is seen, it also seeds a start time for
 * that package in PlayerPrefs. PackageCashItemHistory reads and clears this table when it picks
 * the custom package to offer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomPackageCashItemData : IKeyDefinitionData
{
	private static Dictionary<string, PackageCashItemData> _costumePacakgeTable = new Dictionary<string, PackageCashItemData>();

	public string GetDefinitionKeyName()
	{
		return string.Empty;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static void ClearDefinition()
	{
	}

	public static Dictionary<string, PackageCashItemData> CostumePacakgeTable
	{
		get
		{
			return _costumePacakgeTable;
		}
	}

	public static CustomPackageCashItemData ParseRemote(Hashtable h)
	{
		if (h == null)
		{
			return null;
		}
		PackageCashItemData packageCashItemData = PackageCashItemData.ParseRemoteForCustom(h);
		if (CostumePacakgeTable.ContainsKey(packageCashItemData.GetDefinitionKeyName()))
		{
			CostumePacakgeTable[packageCashItemData.GetDefinitionKeyName()] = packageCashItemData;
		}
		else
		{
			CostumePacakgeTable.Add(packageCashItemData.GetDefinitionKeyName(), packageCashItemData);
		}
		// The start time is written only when nothing is stored under TimeKey, so parsing again
		// keeps the first UTC timestamp. The method returns null on every path, so callers get the
		// parsed data only through CostumePacakgeTable.
		string @string = PlayerPrefs.GetString(packageCashItemData.TimeKey, string.Empty);
		if (string.IsNullOrEmpty(@string))
		{
			PlayerPrefs.SetString(packageCashItemData.TimeKey, DateTime.UtcNow.ToString());
		}
		return null;
	}
}

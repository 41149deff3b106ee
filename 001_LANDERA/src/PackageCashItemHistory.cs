/*
 * Tracks which starter package and which custom package the player is offered, and how long each
 * offer lasts. RefreshPackageInfo clears all cached state and sends two requests. HandleResponse
 * parses purchase history, phase start times and the server's selected pack, then enables that
 * pack only if it passes the level conditions and the purchase rules. CustomPackageHandleResponse
 * picks at random among custom packages still inside their lasting window. The two remain-time
 * properties read this state to report the seconds left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class PackageCashItemHistory
{
	public static bool OpenedOnce = false;

	public static bool OpenedCustomOnce = false;

	public static bool OpenedPointOnce = false;

	/// <summary>
	/// Maps a pack name to its purchase time. A pack counts as bought when its key is present,
	/// whatever time is stored.
	/// </summary>
	private static Dictionary<string, DateTime> _historyBoughtDatetimeByCashItemDataId = new Dictionary<string, DateTime>();

	private static Dictionary<string, DateTime> _phaseByPachageItemID = new Dictionary<string, DateTime>();

	private static PackageCashItemData _enabledPackage = null;

	private static PackageCashItemData _enabledCustomPackage = null;

	private static string _selectedPackageID = null;

	public static Dictionary<string, DateTime> HistoryBoughtDatetimeByCashItemDataId
	{
		get
		{
			return _historyBoughtDatetimeByCashItemDataId;
		}
	}

	public static Dictionary<string, DateTime> PhaseByPachageItemID
	{
		get
		{
			return _phaseByPachageItemID;
		}
	}

	public static PackageCashItemData EnabledPackage
	{
		get
		{
			return _enabledPackage;
		}
	}

	public static PackageCashItemData EnabledCustomPackage
	{
		get
		{
			return _enabledCustomPackage;
		}
	}

	public static string SelectedPackageID
	{
		get
		{
			return _selectedPackageID;
		}
	}

	/// <summary>
	/// Merges into the existing maps without clearing them, so a repeated pack name overwrites the
	/// earlier entry. RefreshPackageInfo clears the maps before the request, so stale entries do
	/// not carry over.
	/// </summary>
	public static void Parse(Hashtable h)
	{
		Hashtable hashtable = h;
		IEnumerator enumerator = hashtable.Keys.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				switch (text)
				{
				case "starterpacks":
				{
					ArrayList arrayList2 = hashtable[text] as ArrayList;
					if (arrayList2 != null)
					{
						for (int j = 0; j < arrayList2.Count; j++)
						{
							Hashtable hashtable2 = arrayList2[j] as Hashtable;
							if (hashtable2 == null)
							{
								continue;
							}
							string text2 = null;
							DateTime result = default(DateTime);
							IEnumerator enumerator2 = hashtable2.Keys.GetEnumerator();
							try
							{
								while (enumerator2.MoveNext())
								{
									string text3 = (string)enumerator2.Current;
									switch (text3)
									{
									case "pack_name":
										text2 = (string)hashtable2[text3];
										break;
									case "bought_datetime":
									{
										string text4 = (string)hashtable2[text3];
										if (!string.IsNullOrEmpty(text4))
										{
											// Dates are parsed with the ko-KR culture. If parsing
											// fails, result holds DateTime.MinValue, and the pack
											// is still recorded as bought below.
											DateTime.TryParse(text4, new CultureInfo("ko-KR", false), DateTimeStyles.None, out result);
										}
										break;
									}
									}
								}
							}
							finally
							{
								IDisposable disposable;
								if ((disposable = (enumerator2 as IDisposable)) != null)
								{
									disposable.Dispose();
								}
							}
							if (!string.IsNullOrEmpty(text2))
							{
								_historyBoughtDatetimeByCashItemDataId[text2] = result;
							}
						}
					}
					break;
				}
				case "phases":
				{
					ArrayList arrayList = hashtable[text] as ArrayList;
					if (arrayList != null)
					{
						for (int i = 0; i < arrayList.Count; i++)
						{
							Hashtable hashtable3 = arrayList[i] as Hashtable;
							DateTime result2;
							// Entries without a parsable phase are skipped. A missing pack key
							// here yields a null dictionary key, which throws.
							if (hashtable3 != null && DateTime.TryParse((string)hashtable3["phase"], new CultureInfo("ko-KR", false), DateTimeStyles.None, out result2))
							{
								_phaseByPachageItemID[(string)hashtable3["pack"]] = result2;
							}
						}
					}
					break;
				}
				case "selected_pack":
					_selectedPackageID = (string)hashtable[text];
					break;
				}
			}
		}
		finally
		{
			IDisposable disposable2;
			if ((disposable2 = (enumerator as IDisposable)) != null)
			{
				disposable2.Dispose();
			}
		}
	}

	public static double RemainTimeSec
	{
		get
		{
			if (_enabledPackage == null)
			{
				return 0.0;
			}
			if (!_phaseByPachageItemID.ContainsKey(_enabledPackage.GetDefinitionKeyName()))
			{
				return 0.0;
			}
			double num = DateTime.UtcNow.Subtract(_phaseByPachageItemID[_enabledPackage.GetDefinitionKeyName()]).TotalSeconds;
			if (num < 0.0)
			{
				return 0.0;
			}
			// The offer repeats on a cycle of lasting plus cool-down minutes. With 30 lasting and
			// 90 cool-down minutes the cycle is 7200 s. At 7500 s elapsed the position is 300 s
			// and the result is 1500 s; at 9000 s the position is 1800 s and the result is 0. If
			// both minutes are zero the remainder is NaN, the comparison fails, and 0 is returned.
			num %= (double)((_enabledPackage.LastingMinute + _enabledPackage.CoolTimeMinute) * 60);
			if (num <= (double)(_enabledPackage.LastingMinute * 60))
			{
				return (double)(_enabledPackage.LastingMinute * 60) - num;
			}
			return 0.0;
		}
	}

	public static double CustomRemainTimeSec
	{
		get
		{
			if (_enabledCustomPackage == null)
			{
				return 0.0;
			}
			// Reads the start time that CustomPackageCashItemData.ParseRemote stores. An empty
			// value or the marker end means no time remains.
			string @string = PlayerPrefs.GetString(_enabledCustomPackage.TimeKey, string.Empty);
			if (string.IsNullOrEmpty(@string) || @string == "end")
			{
				return 0.0;
			}
			// Unlike the starter pack there is no repeat cycle: once LastingMinute has passed
			// since the start, the result stays 0. DateTime.Parse uses the current culture, as
			// does the ToString that wrote the value.
			DateTime dateTime = DateTime.Parse(@string);
			double num = DateTime.UtcNow.Subtract(dateTime).TotalSeconds;
			if (num < 0.0)
			{
				return 0.0;
			}
			if (num <= (double)(_enabledCustomPackage.LastingMinute * 60))
			{
				return (double)(_enabledCustomPackage.LastingMinute * 60) - num;
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Also empties the custom package table shared with CustomPackageCashItemData, so both
	/// handlers start from nothing.
	/// </summary>
	private static void ClearEnabledPackageInfoDatas()
	{
		_historyBoughtDatetimeByCashItemDataId.Clear();
		_phaseByPachageItemID.Clear();
		_enabledPackage = null;
		_enabledCustomPackage = null;
		_selectedPackageID = null;
		CustomPackageCashItemData.CostumePacakgeTable.Clear();
	}

	public static void RefreshPackageInfo()
	{
		ClearEnabledPackageInfoDatas();
		Hashtable playerIdParam = NetHelper.PlayerIdParam;
		// The two requests run independently and each handler sets only its own enabled package.
		// Either package may stay null if its response fails or nothing qualifies.
		NetCommunicator.NewRequest("get_starterpack_history", playerIdParam, "get_starterpack_history", null, HandleResponse).Call(true);
		NetCommunicator.NewRequest("get_player_custompackage", playerIdParam, "get_custompackage", null, CustomPackageHandleResponse).Call(true);
	}

	private static void HandleResponse(NetCommunicator.Response res)
	{
		if (!res.IsSucceed)
		{
			return;
		}
		Parse(res.JsonHash);
		List<PackageCashItemData> availableCashItems = GetAvailableCashItems();
		PackageCashItemData packageCashItemData = null;
		for (int i = 0; i < availableCashItems.Count; i++)
		{
			if (availableCashItems[i].GetDefinitionKeyName() == _selectedPackageID)
			{
				packageCashItemData = availableCashItems[i];
				break;
			}
		}
		if (packageCashItemData != null)
		{
			_enabledPackage = packageCashItemData;
		}
	}

	private static void CustomPackageHandleResponse(NetCommunicator.Response res)
	{
		if (!res.IsSucceed)
		{
			return;
		}
		// Returns early when nothing has refilled the custom table since it was cleared.
		if (CustomPackageCashItemData.CostumePacakgeTable.Count <= 0)
		{
			return;
		}
		TextureCache.Inst.LoadData(TextureCache.ECACHE_TYPE.CustomPackage);
		List<PackageCashItemData> list = new List<PackageCashItemData>();
		IEnumerator enumerator = CustomPackageCashItemData.CostumePacakgeTable.Values.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				PackageCashItemData packageCashItemData = (PackageCashItemData)enumerator.Current;
				string @string = PlayerPrefs.GetString(packageCashItemData.TimeKey, string.Empty);
				if (!string.IsNullOrEmpty(@string) && !(@string == "end"))
				{
					DateTime dateTime = DateTime.Parse(@string);
					double num = DateTime.UtcNow.Subtract(dateTime).TotalSeconds;
					// Keeps packages whose start lies between zero and LastingMinute minutes ago,
					// the same window CustomRemainTimeSec reports as active.
					if (!(num < 0.0) && !(num > (double)(packageCashItemData.LastingMinute * 60)))
					{
						list.Add(packageCashItemData);
					}
				}
			}
		}
		finally
		{
			IDisposable disposable;
			if ((disposable = (enumerator as IDisposable)) != null)
			{
				disposable.Dispose();
			}
		}
		if (list.Count > 0)
		{
			// Random.Range with int bounds excludes the upper bound, so every kept package has an
			// equal chance.
			int index = UnityEngine.Random.Range(0, list.Count);
			_enabledCustomPackage = list[index];
		}
	}

	private static List<PackageCashItemData> GetAvailableCashItems()
	{
		List<PackageCashItemData> list = new List<PackageCashItemData>();
		PackageCashItemData[] definitions = LocalDatabase.Shared.GetDefinitions<PackageCashItemData>();
		PackageCashItemData[] array = definitions;
		foreach (PackageCashItemData packageCashItemData in array)
		{
			bool flag = checkIsAvailableByCondition(packageCashItemData);
			if (flag)
			{
				bool flag2 = isExistPurchaseHistory(packageCashItemData);
				// A pack is kept when its conditions hold and it either has no purchase record or
				// is repurchasable.
				if (!flag2 || packageCashItemData.RePurchaseAble)
				{
					list.Add(packageCashItemData);
				}
			}
		}
		return list;
	}

	private static bool isExistPurchaseHistory(PackageCashItemData data)
	{
		return _historyBoughtDatetimeByCashItemDataId.ContainsKey(data.GetDefinitionKeyName());
	}

	private static bool checkIsAvailableByCondition(PackageCashItemData data)
	{
		System.Collections.Generic.IEnumerator<PackageCashItemData.ConditionInfo> enumerator = data.ConditionInfoList.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				PackageCashItemData.ConditionInfo current = enumerator.Current;
				ENABLE_CONDITION_TYPE conditionType = current._conditionType;
				// Any condition type other than the enum's zero value makes the pack unavailable.
				// A zero-value condition requires the player's level to reach the parsed
				// threshold, and a pack with no conditions is always available.
				if (conditionType != 0)
				{
					return false;
				}
				if (PlayerInfo.Shared.Level < int.Parse(current._conditionParam))
				{
					return false;
				}
			}
		}
		finally
		{
			((IDisposable)enumerator).Dispose();
		}
		return true;
	}
}

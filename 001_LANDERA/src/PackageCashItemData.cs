/*
 * Describes a purchasable package: its store item ID, unlock conditions, timing, cost, reward
 * points and display text. Two parsers build it from server hashtables. ParseRemote handles
 * regular packages, and ParseRemoteForCustom handles custom ones, accepting alternate key names
 * and fixing several fields. Both register the store item ID with CashItemManager as a package
 * before returning. PackageCashItemHistory uses the timing, conditions, RePurchaseAble and TimeKey
 * to decide which package is offered and for how long.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class PackageCashItemData : IKeyDefinitionData
{
	/// <summary>
	/// One unlock rule: a condition type plus its threshold kept as a string. ParseRemote always
	/// stores an integer here, such as "10" for a value of 10.0.
	/// </summary>
	public struct ConditionInfo
	{
		public ENABLE_CONDITION_TYPE _conditionType;

		public string _conditionParam;
	}

	/// <summary>
	/// A reward entry produced by ParseItemJSON: a goods type plus its count kept as text.
	/// </summary>
	public struct ItemInfo
	{
		public GoodsType type;

		public string extraData;
	}

	private string _id;

	private List<ConditionInfo> _conditionInfoList = new List<ConditionInfo>();

	private int _priority;

	private bool _rePurchaseAble;

	private int _lastingMinute;

	private int _coolTimeMinute;

	private string _prefabName;

	private string _platform_item_id;

	private int _costAmount;

	private int _point;

	/// <summary>
	/// Keeps 60 when the server omits salepercent.
	/// </summary>
	private int _salePercent = 60;

	private string _imageURL;

	private string _title;

	private string _desc;

	/// <summary>
	/// Set only by ParseRemoteForCustom; it names the PlayerPrefs entry that holds the custom
	/// package's start time.
	/// </summary>
	private string _timeKey;

	public string GetDefinitionKeyName()
	{
		return _id;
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

	public int Priority
	{
		get
		{
			return _priority;
		}
	}

	public bool RePurchaseAble
	{
		get
		{
			return _rePurchaseAble;
		}
	}

	public int LastingMinute
	{
		get
		{
			return _lastingMinute;
		}
	}

	public int CoolTimeMinute
	{
		get
		{
			return _coolTimeMinute;
		}
	}

	public string PrefabName
	{
		get
		{
			return _prefabName;
		}
	}

	public string Platform_item_id
	{
		get
		{
			return _platform_item_id;
		}
	}

	public List<ConditionInfo> ConditionInfoList
	{
		get
		{
			return _conditionInfoList;
		}
	}

	public int CostAmount
	{
		get
		{
			return _costAmount;
		}
	}

	public int Point
	{
		get
		{
			return _point;
		}
	}

	public int SalePercent
	{
		get
		{
			return _salePercent;
		}
	}

	public static PackageCashItemData ParseRemote(Hashtable h)
	{
		PackageCashItemData packageCashItemData = new PackageCashItemData();
		IEnumerator enumerator = h.Keys.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				switch (text)
				{
				case "platform_item_id":
					packageCashItemData._platform_item_id = (string)h[text];
					break;
				case "repurchasable":
					// bool.Parse accepts only "true" or "false", ignoring case; any other string
					// throws FormatException.
					packageCashItemData._rePurchaseAble = bool.Parse((string)h[text]);
					break;
				case "unlockcondjson":
				{
					Hashtable hashtable = h[text] as Hashtable;
					IEnumerator enumerator2 = hashtable.Keys.GetEnumerator();
					try
					{
						while (enumerator2.MoveNext())
						{
							string text2 = (string)enumerator2.Current;
							ConditionInfo item = default(ConditionInfo);
							// A key that is not a member of the enum leaves the type at its zero
							// value. checkIsAvailableByCondition treats that value as a level
							// threshold.
							if (Enum.IsDefined(typeof(ENABLE_CONDITION_TYPE), text2))
							{
								item._conditionType = (ENABLE_CONDITION_TYPE)Enum.Parse(typeof(ENABLE_CONDITION_TYPE), text2);
							}
							// Each value must be boxed as a float; it is truncated to an int
							// before being stored as text.
							int num = (int)(float)hashtable[text2];
							item._conditionParam = num.ToString();
							packageCashItemData._conditionInfoList.Add(item);
						}
						// This break leaves the switch once every condition has been added, and
						// the finally block still disposes the inner enumerator.
						break;
					}
					finally
					{
						IDisposable disposable;
						if ((disposable = (enumerator2 as IDisposable)) != null)
						{
							disposable.Dispose();
						}
					}
				}
				case "lastingminute":
					// Numeric fields arrive boxed as floats and are truncated, so 29.9 minutes
					// becomes 29.
					packageCashItemData._lastingMinute = (int)(float)h[text];
					break;
				case "cooltimeminute":
					packageCashItemData._coolTimeMinute = (int)(float)h[text];
					break;
				case "priority":
					packageCashItemData._priority = (int)(float)h[text];
					break;
				case "salepercent":
					packageCashItemData._salePercent = (int)(float)h[text];
					break;
				case "popupprefab":
					packageCashItemData._prefabName = (string)h[text];
					break;
				case "id":
					packageCashItemData._id = (string)h[text];
					break;
				case "cost_param":
					packageCashItemData._costAmount = (int)(float)h[text];
					break;
				case "reward_point":
					packageCashItemData._point = (int)(float)h[text];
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
		CashItemManager.AddItem(packageCashItemData._platform_item_id, CashItemManager.CashItemType.Package);
		return packageCashItemData;
	}

	public string ImageURL
	{
		get
		{
			return _imageURL;
		}
	}

	public string Title
	{
		get
		{
			return _title;
		}
	}

	public string Desc
	{
		get
		{
			return _desc;
		}
	}

	public string TimeKey
	{
		get
		{
			return _timeKey;
		}
	}

	public static PackageCashItemData ParseRemoteForCustom(Hashtable h)
	{
		PackageCashItemData packageCashItemData = new PackageCashItemData();
		IEnumerator enumerator = h.Keys.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				switch (text)
				{
				// Each pair of cases accepts either spelling of the same field. If both appear,
				// the one enumerated last wins.
				case "id":
				case "my_key_name":
					packageCashItemData._id = (string)h[text];
					break;
				case "inapp_profile_key":
				case "platform_item_id":
					packageCashItemData._platform_item_id = (string)h[text];
					break;
				case "lastingminute":
				case "lasting_minute":
					packageCashItemData._lastingMinute = (int)(float)h[text];
					break;
				case "image":
					packageCashItemData._imageURL = (string)h[text];
					break;
				case "title":
					packageCashItemData._title = (string)h[text];
					break;
				case "desc":
					packageCashItemData._desc = (string)h[text];
					break;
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
		// Custom packages are always repurchasable and always use a fixed popup prefab. Their time
		// key is built from the ID, so id abc gives CP_abc.
		packageCashItemData._rePurchaseAble = true;
		packageCashItemData._prefabName = "CUSTOM_PACK";
		packageCashItemData._timeKey = string.Format("CP_{0}", packageCashItemData.GetDefinitionKeyName());
		CashItemManager.AddItem(packageCashItemData._platform_item_id, CashItemManager.CashItemType.Package);
		return packageCashItemData;
	}

	/// <summary>
	/// Reads rewardType and rewardCount from one reward entry; an unknown type leaves the default
	/// GoodsType.
	/// </summary>
	private static ItemInfo ParseItemJSON(Hashtable h)
	{
		ItemInfo itemInfo = default(ItemInfo);
		IEnumerator enumerator = h.Keys.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				switch (text)
				{
				case "rewardCount":
					itemInfo.extraData = (string)h[text];
					break;
				case "rewardType":
					if (Enum.IsDefined(typeof(GoodsType), (string)h[text]))
					{
						itemInfo.type = (GoodsType)Enum.Parse(typeof(GoodsType), (string)h[text]);
					}
					break;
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
		return itemInfo;
	}

	/// <summary>
	/// Scans every PackageCashItemData in LocalDatabase and returns the first one whose store item
	/// ID matches, or null if none does.
	/// </summary>
	public static PackageCashItemData GetDataByItemID(string itemID)
	{
		PackageCashItemData[] definitions = LocalDatabase.Shared.GetDefinitions<PackageCashItemData>();
		PackageCashItemData[] array = definitions;
		foreach (PackageCashItemData packageCashItemData in array)
		{
			if (packageCashItemData.Platform_item_id == itemID)
			{
				return packageCashItemData;
			}
		}
		return null;
	}
}

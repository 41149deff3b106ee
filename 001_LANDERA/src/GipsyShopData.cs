/*
 * Holds the gipsy shop's item list and countdown, built from a remote Hashtable payload and stored
 * in LocalDatabase under one fixed key. ParseRemote turns the payload into a new instance, running
 * each entry of "items" through GipsyItem.Parse and copying remain_time into PlayerInfo. Get and
 * HasData read the stored instance back by that key. UpdateBargain and UpdatePurchase apply server
 * replies by flipping IsBargain or IsSold on the matching item of that stored instance, so they
 * expect an instance to be stored already.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GipsyShopData : IKeyDefinitionData
{
	/// <summary>
	/// Shared by Get, HasData and GetDefinitionKeyName so that storing and lookup use the same key.
	/// </summary>
	private const string _kGIPSY_SHOP_DATA = "gipsy.shop.data";

	public float RemainTime;
	/// <summary>
	/// Items keyed by their ID, filled by ParseRemote.
	/// </summary>
	public Dictionary<string, GipsyItem> Dic = new Dictionary<string, GipsyItem>();

	// --------------------------------------------------------------------------------------------
	public GipsyShopData()
	{
	}

	// --------------------------------------------------------------------------------------------
	public class GipsyItem
	{
		public string ID;
		public string Name;
		public string RewardTarget;
		public string Image;
		public float RewardValue;
		public int Cost;

		public enum EREWARD_TYPE
		{
			NONE,
			HERO,
			WEAPON,
			HONOR,
			TICKET,
			DUNGEONKEY,
			BREAD,
			MAP,
			RANDOMBOX_MAP,
		};
		public EREWARD_TYPE RewardType;

		public bool IsBargain;
		public bool IsSold;
		public string HelpText;

		// --------------------------------------------------------------------------------------------
		public GipsyItem()
		{
		}

		// --------------------------------------------------------------------------------------------
		public static GipsyItem Parse(Hashtable h)
		{
			GipsyItem item = new GipsyItem();

			// Unlisted keys are ignored, and fields whose key is absent keep their defaults (null,
			// 0, false, NONE).
			foreach (string each in h.Keys)
			{
				switch (each)
				{
					case "id": 
						item.ID = h[each] as string;
						break;
					case "name": 
						item.Name = h[each] as string;
						break;
					case "reward_target": 
						item.RewardTarget = h[each] as string;
						break;
					case "image": 
						item.Image = h[each] as string;
						break;
					case "reward_value": 
						// The value must arrive boxed as a float; a boxed int or double makes this
						// unboxing cast throw.
						item.RewardValue = (float)h[each];
						break;
					case "cost": 
						// Cost arrives as a float and is truncated toward zero, so 12.9 becomes
						// 12.
						item.Cost = (int)(float)h[each];
						break;
					case "reward_type": 
						{
							string type = h[each] as string;
							// Upper-casing lets "hero" match HERO, while an unknown name such as
							// "gold" fails IsDefined and leaves RewardType at NONE.
							type = type.ToUpper();
							if (Enum.IsDefined(typeof(GipsyItem.EREWARD_TYPE), type))
							{
								item.RewardType = (GipsyItem.EREWARD_TYPE)Enum.Parse(typeof(GipsyItem.EREWARD_TYPE), type);
							}
						}
						break;
					case "is_bargain": 
						item.IsBargain = (bool)h[each];
						break;
					case "is_sold": 
						item.IsSold = (bool)h[each];
						break;
					case "helptext": 
						item.HelpText = h[each] as string;
						break;
				}
			}
			return item;
		}
	}

	// --------------------------------------------------------------------------------------------
	public static GipsyShopData Get()
	{
		return LocalDatabase.Shared.GetDefinition<GipsyShopData>(_kGIPSY_SHOP_DATA) as GipsyShopData;
	}

	// --------------------------------------------------------------------------------------------
	public static bool HasData()
	{
		GipsyShopData def = LocalDatabase.Shared.GetDefinition<GipsyShopData>(_kGIPSY_SHOP_DATA) as GipsyShopData;
		return def != null;
	}

	// --------------------------------------------------------------------------------------------
	public string GetDefinitionKeyName()
	{
		return _kGIPSY_SHOP_DATA;
	}

	// --------------------------------------------------------------------------------------------
	public void DisposeDefinition()
	{
	}

	// --------------------------------------------------------------------------------------------
	public void UpdateOutsideLink()
	{
	}

    // --------------------------------------------------------------------------------------------
	public static GipsyShopData GetValue(string key)
	{
		// Looks up by a caller-given key instead of the fixed one.
		return LocalDatabase.Shared.GetDefinition<GipsyShopData>(key) as GipsyShopData;
	}

	// --------------------------------------------------------------------------------------------
	public static GipsyShopData ParseRemote(Hashtable h)
	{
		GipsyShopData shop = new GipsyShopData();

		foreach (string each in h.Keys)
		{
			switch (each)
			{
				case "items":
					{
						ArrayList ht = h[each] as ArrayList;
						foreach (object ih in ht)
						{
							GipsyShopData.GipsyItem item = GipsyShopData.GipsyItem.Parse(ih as Hashtable);
							// Dictionary.Add throws on a repeated or null ID, so each item in the
							// payload needs its own non-null id.
							shop.Dic.Add(item.ID, item);
						}
					}
					break;
				case "remain_time":
					shop.RemainTime = (float)h[each];
					break;
			}
		}
		// Mirrors the countdown into player state; a payload without remain_time writes 0.
		PlayerInfo.Shared.GipsyRemainTime = shop.RemainTime;
		return shop;
	}

    // ---------------------------------------------------------------------------------
	public static string UpdateBargain(object o)
	{
		Hashtable table = o as Hashtable;
		if (table == null)
		{
			return string.Empty;
		}

		string itemid = string.Empty;
		bool success_bargain = false;
		if (table.ContainsKey("itemid"))
		{
			itemid = table["itemid"] as string;
		}
		if (table.ContainsKey("success_bargain"))
		{
			success_bargain = (bool)table["success_bargain"];
		}
		// Only an item already in the stored shop changes. An absent success_bargain counts as
		// false and clears IsBargain. An unknown itemid leaves the shop untouched but is still
		// returned.
		if (!string.IsNullOrEmpty(itemid) && Get().Dic.ContainsKey(itemid) == true)
		{
			Get().Dic[itemid].IsBargain = success_bargain;
		}

		// Tells the caller which item the reply concerned; empty when the payload is not a
		// Hashtable or has no itemid.
		return itemid;
	}

	// ---------------------------------------------------------------------------------
	public static string UpdatePurchase(object o)
	{
		Hashtable table = o as Hashtable;
		if (table == null)
		{
			return string.Empty;
		}

		string itemid = string.Empty;
		bool success_purchase = false;
		if (table.ContainsKey("itemid"))
		{
			itemid = table["itemid"] as string;
		}
		if (table.ContainsKey("success_purchase"))
		{
			success_purchase = (bool)table["success_purchase"];
		}
		// Same flow as UpdateBargain but writes IsSold; an absent success_purchase counts as false
		// and clears IsSold.
		if (!string.IsNullOrEmpty(itemid) && Get().Dic.ContainsKey(itemid) == true)
		{
			Get().Dic[itemid].IsSold = success_purchase;
		}

		return itemid;
	}
}

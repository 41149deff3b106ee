/*
 * Holds one mail entry and builds it from a server hashtable by matching its keys one at a time,
 * ignoring any key it does not know. Entries are looked up through LocalDatabase by their ID,
 * which is also the definition key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class MailData : IKeyDefinitionData
{
	public enum EITEM_TYPE
	{
		ITEM_JEWEL,
		ITEM_HONOR,
		ITEM_GOLD,
		ITEM_HEART,
		ITEM_GACHA_HERO,
		ITEM_GACHA_WEAPON,
		ITEM_CHOICE_HERO,
		ITEM_CHOICE_WEAPON,
		ITEM_HERO,
		ITEM_WEAPON,
		ITEM_DUNGEONKEY,
		ITEM_BREAD,
		ITEM_TICKET,
		ITEM_RANDOMBOX,
		ITEM_RANDOMBOX_LOOTCRATE,
		ITEM_EXP_BUFF,
		ITEM_IRON,
		ITEM_POWDER,
		ITEM_PIECE,
		ITEM_CRYSTAL,
		ITEM_POINT_BUFF,
		ITEM_WEAPON_RESET_COUPON,
		ITEM_RANDOMBOX_MAP,
		ITEM_MAP_PIECE,
		ITEM_ADDSTATITEM,
		ITEM_POINT,
		ITEM_ABILITY_BUFF,
		ITEM_RING,
		ITEM_GACHA_RING,
		ITEM_COSTUME,
		ITEM_NONE,
		UNKNOWN
	}

	public enum EMAIL_TYPE
	{
		CMS,
		GIFT_HONOR,
		USER,
		SYSTEM,
		IAP
	}

	public string ID;

	public EITEM_TYPE ItemType;

	public EMAIL_TYPE MailType;

	public string ImageURL;

	public string Message;

	public string Sender;

	public float RemainSec;

	public string ItemAmount;

	public string RandomBoxTexture;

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

	/// <summary>
	/// Returns whatever LocalDatabase holds under MailData for the key; ContainsKey does the same
	/// lookup and tests the result against null.
	/// </summary>
	public static MailData GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<MailData>(key);
	}

	public static bool ContainsKey(string key)
	{
		return LocalDatabase.Shared.GetDefinition<MailData>(key) != null;
	}

	/// <summary>
	/// Fields whose key is absent keep their defaults: both enums stay at their zero members and
	/// the strings stay null.
	/// </summary>
	public static MailData ParseRemote(Hashtable h)
	{
		MailData mailData = new MailData();
		IEnumerator enumerator = h.Keys.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				switch (text)
				{
				case "id":
					mailData.ID = (h[text] as string);
					break;
				case "item_type":
				{
					string itemTypeName = h[text] as string;
					// Only a name that exactly matches an enum member is parsed, so an unknown
					// item type leaves ItemType at its default. A null or non-string value reaches
					// Enum.IsDefined as null, which throws.
					if (Enum.IsDefined(typeof(EITEM_TYPE), itemTypeName))
					{
						mailData.ItemType = (EITEM_TYPE)Enum.Parse(typeof(EITEM_TYPE), itemTypeName);
					}
					break;
				}
				case "image_url":
					mailData.ImageURL = (h[text] as string);
					break;
				case "mail_type":
				{
					string mailTypeName = h[text] as string;
					if (Enum.IsDefined(typeof(EMAIL_TYPE), mailTypeName))
					{
						mailData.MailType = (EMAIL_TYPE)Enum.Parse(typeof(EMAIL_TYPE), mailTypeName);
					}
					break;
				}
				case "message":
					mailData.Message = (h[text] as string);
					break;
				case "sender_name_display":
					mailData.Sender = (h[text] as string);
					break;
				// The value must be boxed as a float; unboxing any other numeric type throws
				// InvalidCastException.
				case "remain_seconds":
					mailData.RemainSec = (float)h[text];
					break;
				case "item_amount":
					mailData.ItemAmount = (h[text] as string);
					break;
				case "randomboxtexture":
					mailData.RandomBoxTexture = (h[text] as string);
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
		return mailData;
	}
}

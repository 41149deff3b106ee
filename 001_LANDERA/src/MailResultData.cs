/*
 * Builds the result of claiming a mail from a server hashtable: the reward type, the amount and
 * whichever reward IDs the response carries. After parsing, the MailData with the same ID is
 * removed from LocalDatabase, so the claimed mail leaves the local mail store.
 */
using System;
using System.Collections;

public class MailResultData : IKeyDefinitionData
{
	public string ID;

	public MailData.EITEM_TYPE ItemType;

	public int Amount;

	public string CharID;

	public bool IsBread;

	public string WeaponID;

	public string BreadID;

	public string AddStatID;

	public string BuffID;

	public string RingID;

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

	public static MailResultData GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<MailResultData>(key);
	}

	public static bool ContainsKey(string key)
	{
		return LocalDatabase.Shared.GetDefinition<MailResultData>(key) != null;
	}

	public static MailResultData ParseRemote(Hashtable h)
	{
		MailResultData mailResultData = new MailResultData();
		IEnumerator enumerator = h.Keys.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				switch (text)
				{
				case "mailid":
					mailResultData.ID = (h[text] as string);
					break;
				case "reward_type":
				{
					string rewardTypeName = h[text] as string;
					if (Enum.IsDefined(typeof(MailData.EITEM_TYPE), rewardTypeName))
					{
						mailResultData.ItemType = (MailData.EITEM_TYPE)Enum.Parse(typeof(MailData.EITEM_TYPE), rewardTypeName);
					}
					break;
				}
				case "reward_amount":
					// The amount arrives boxed as a float and is truncated toward zero, so 2.9
					// becomes 2.
					mailResultData.Amount = (int)(float)h[text];
					break;
				case "reward_gacha_charid":
				{
					// Only the first element of the list is read, and an empty list throws.
					// IsBread stays false when is_bread is absent.
					Hashtable hashtable = (h[text] as ArrayList)[0] as Hashtable;
					mailResultData.CharID = (hashtable["id"] as string);
					if (hashtable.ContainsKey("is_bread"))
					{
						mailResultData.IsBread = (bool)hashtable["is_bread"];
					}
					break;
				}
				case "reward_gacha_weaponid":
					mailResultData.WeaponID = (h[text] as string);
					break;
				case "reward_gacha_breadid":
					mailResultData.BreadID = (h[text] as string);
					break;
				case "reward_addstatitem":
					mailResultData.AddStatID = (h[text] as string);
					break;
				case "reward_buff":
					mailResultData.BuffID = (h[text] as string);
					break;
				case "reward_ring":
				// Both keys fill RingID. If a response carries both, the one enumerated last wins,
				// and Hashtable order is not fixed.
				case "reward_gacha_ringid":
					mailResultData.RingID = (h[text] as string);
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
		// This runs after the loop, so it uses the final ID no matter where mailid appeared among
		// the keys.
		LocalDatabase.Shared.RemoveDefinition<MailData>(mailResultData.ID);
		return mailResultData;
	}
}

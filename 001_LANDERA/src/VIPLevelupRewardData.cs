/*
 * Turns one level-up reward Hashtable into a reward object, or null when the entry is missing or
 * has no recognised type.
 */
using UnityEngine;
using System;
using System.Collections;

public class VIPLevelupRewardData
{
	public MailData.EITEM_TYPE rewardType;
	
	public string rewardValue;
	
	public float rewardAmount;
		
    public static VIPLevelupRewardData Parse(Hashtable  h)
    {
        if (h == null)
        {
            return null;
        }
		
		VIPLevelupRewardData reward = new VIPLevelupRewardData();
		bool hasType = false;
		
		foreach (string key in h.Keys)
        {
            switch (key.ToLower())
            {
                case "type":
					string typeValue = h[key] as string;
					if (Enum.IsDefined(typeof(MailData.EITEM_TYPE), typeValue))
	            	{
						reward.rewardType = (MailData.EITEM_TYPE)Enum.Parse(typeof(MailData.EITEM_TYPE), typeValue);
						hasType = true;
					}
                    break;
				
				case "value":
					reward.rewardValue = h[key] as string;
	            	break;
				
				case "amount":
					// The amount must be boxed as a float, or the unboxing throws.
					reward.rewardAmount = (float)h[key];
					break;
            }
        }
		
		// Value and amount may be absent and keep their defaults, but without a valid type the
		// whole entry is rejected.
		if(!hasType)
		{
			return null;
		}
		
        return reward;
	}
}

/*
 * Schedules and cancels local notifications for game events and keeps a per-type on/off flag in
 * PlayerPrefs, default on. Set computes a delay in seconds from player state and sends a
 * notification only when the delay is positive. Retention and return types send one notification
 * for each reward definition whose time is still ahead. Each other type reuses one ID stored in
 * PlayerPrefs, so Cancel can later find it.
 */
using UnityEngine;
using System;


public class LocalNotificationManager
{
	/// <summary>
	/// Retention and return notifications use consecutive IDs starting at these bases, one per
	/// reward definition. Cancel_Android walks the same range.
	/// </summary>
	const int kUSER_RETENTION_ID = 1073741723;
	const int kUSER_RETURN_ID = 1073741623;
	/// <summary>
	/// Extra seconds added to retention and return delays.
	/// </summary>
	const int kCONSIDER_SERVER_DELAY_SEC = 5;
	
    public enum EPUSH_TYPE
    {
        MEAT_FULL = 0,
		PVP_FULL = 1,
		FRIEND_FULL = 2,
		BREAD_FULL = 3,
		USER_RETENTION = 4,
		USER_RETURN = 5,
    }

    public static void On(EPUSH_TYPE type)
    {
        // Setting the flag before Set lets IsOn pass, so the notification is scheduled at once.
        PlayerPrefs.SetInt(string.Format("{0}_PUSH", type), 1);

        Set(type);
    }

    public static void Off(EPUSH_TYPE type)
    {
        PlayerPrefs.SetInt(string.Format("{0}_PUSH", type), 0);

        Cancel(type);
    }
	
	public static void SetforIOS()
	{
	}
	
	/// <summary>
	/// Returns without doing anything if the type is switched off. A type left at delay -1 or a
	/// non-positive delay gets no notification.
	/// </summary>
	public static void Set(EPUSH_TYPE type)
    {
		if (!IsOn(type))
            return;

		int	delay	= -1;
        switch (type)
        {
            case EPUSH_TYPE.MEAT_FULL:
				if (PlayerInfo.Shared.HeartsMax > PlayerInfo.Shared.HeartsCount)
				{
					// Remaining time is the missing units minus the one already refilling, times
					// the refill time, plus what that unit still needs. Example: max 5, count 3,
					// refill 600, remaining 120 gives 1×600+120 = 720 seconds.
					delay = (int)((float)(PlayerInfo.Shared.HeartsMax - PlayerInfo.Shared.HeartsCount - 1) * GlobalSettingData.Shared.HeartRemainTime + (float)PlayerInfo.Shared.RemainTimeSec);
				}
                break;
            case EPUSH_TYPE.PVP_FULL:
				{
					float maxTicketCount = GlobalSettingData.Shared.TicketMax;
					object benefit;
					// A VIP ticket-max benefit replaces the default ticket cap.
					if (VIPDefinition.IsVIP && VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.PVP_TICKET_MAX, out benefit))
					{
						maxTicketCount = (float)benefit;
					}
					
					if (maxTicketCount > PlayerInfo.Shared.PvPTicketCount)
					{
						delay = (int)((maxTicketCount - PlayerInfo.Shared.PvPTicketCount - 1) * GlobalSettingData.Shared.TicketRemainTime + PlayerInfo.Shared.PvPTicketRemainTimeSec);
					}
				}
                break;
            case EPUSH_TYPE.FRIEND_FULL:
				delay	= FriendData.LastUseFriendRemainTime;

                break;
            case EPUSH_TYPE.BREAD_FULL:
                // Only an active bake with time left schedules a notification.
                if (!string.IsNullOrEmpty(PlayerInfo.Shared.BakingID) && PlayerInfo.Shared.bakingRemainTime > 0)
                {
                    delay = (int)PlayerInfo.Shared.bakingRemainTime;
                }
                break;
			case EPUSH_TYPE.USER_RETENTION:
			{
				int	delayCount	= 0;
				var retentionList = RetentionRewardDefinition.GetDefinitionListByCondType(RetentionRewardDefinition.CONDITION_TYPE.AFTER_FIRST_LAUNCH);
				foreach (var data in retentionList)
				{
					var targetTimeSec			= data.CondValue_Sec;
					var targetTime 				= PlayerInfo.Shared.CreatedDateTime.AddSeconds(targetTimeSec);
					// The Nth definition uses base ID plus N, which is why Cancel_Android loops
					// over the list's count.
					var pushID					= GetID(type) + delayCount;
					// Targets still ahead are scheduled for the seconds left plus the margin.
					// Passed targets have their notification cancelled instead.
					if (DateTime.UtcNow < targetTime)
					{
						SendLocalNotification_Android(TextLocaleDefinition.GetCurrentLocaleText(data.PushTitle), TextLocaleDefinition.GetCurrentLocaleText(data.PushText), pushID, (int)(targetTime - DateTime.UtcNow).TotalSeconds + kCONSIDER_SERVER_DELAY_SEC);
					}
					else
					{
						Cancel(pushID);
					}
					delayCount++;
				}
				return;
			}
			case EPUSH_TYPE.USER_RETURN:
			{
				int	delayCount	= 0;
				var retentionList = RetentionRewardDefinition.GetDefinitionListByCondType(RetentionRewardDefinition.CONDITION_TYPE.FROM_LAST_PLAY);
				foreach (var data in retentionList)
				{
					var targetTimeSec			= data.CondValue_Sec;
					var targetTime 				= PlayerInfo.Shared.LastGameDateTime.AddSeconds(targetTimeSec);
					var pushID					= GetID(type) + delayCount;
					if (DateTime.UtcNow < targetTime)
					{
						SendLocalNotification_Android(TextLocaleDefinition.GetCurrentLocaleText(data.PushTitle), TextLocaleDefinition.GetCurrentLocaleText(data.PushText), pushID, (int)(targetTime - DateTime.UtcNow).TotalSeconds + kCONSIDER_SERVER_DELAY_SEC);
					}
					else
					{
						Cancel(pushID);
					}
					delayCount++;
				}
				return;
			}

        }

        if (delay <= 0)
            return;

		SendLocalNotification_Android(GetTitle(type), GetMessage(type), GetID(type), delay);
    }
	
	/// <summary>
	/// Each call creates a new GameObject with an ELANNotification component and passes the data to
	/// it through send().
	/// </summary>
	private static void SendLocalNotification_Android(string title, string msg, int id, int delay)
	{
		var obj	= new GameObject("ELANNotification");
		
		var notiObj = obj.AddComponent<ELANNotification>();
		
		notiObj.title	= title;
		
		notiObj.message	= msg;
		
		notiObj.ID		= id;
		
		notiObj.delay	= delay;
		
		notiObj.send();
	}
	
	    public static bool IsOn(EPUSH_TYPE type)
    {
        // A missing key reads as 1, so every type is on until Off is called.
        int state = PlayerPrefs.GetInt(string.Format("{0}_PUSH", type), 1);
        return state == 1;
    }

    static string GetMessage(EPUSH_TYPE type)
    {
        switch (type)
        {
            case EPUSH_TYPE.MEAT_FULL:
                return TextLocaleDefinition.GetCurrentLocaleText("PUSH_MEAT_FULL_TIME");
            case EPUSH_TYPE.FRIEND_FULL:
                return TextLocaleDefinition.GetCurrentLocaleText("PUSH_FRIEND_FULL_TIME");
            case EPUSH_TYPE.PVP_FULL:
                return TextLocaleDefinition.GetCurrentLocaleText("PUSH_TICKET_FULL_TIME");
			case EPUSH_TYPE.BREAD_FULL:
				return TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_FINISH_PUSH");
        }
        return string.Empty;
    }

	static string GetTitle(EPUSH_TYPE type)
	{
		return TextLocaleDefinition.GetCurrentLocaleText( "TEXT_PUSH_TITLE");
	}

    static int GetID(EPUSH_TYPE type)
    {
		int index;
		
		switch (type)
		{
			case EPUSH_TYPE.USER_RETENTION:
				index	= kUSER_RETENTION_ID;
			break;
			case EPUSH_TYPE.USER_RETURN:
				index	= kUSER_RETURN_ID;
			break;
			default:
                // The ID is stored under the bare type name, separate from the "_PUSH" on/off key.
                // Zero means no ID yet.
                index = PlayerPrefs.GetInt(type.ToString(), 0);
                if (index == 0)
                {
                    // The ID is made once from the time and a random value and then reused.
                    // Rescheduling therefore reuses it, and Cancel_Android reads the same stored
                    // value.
                    index = (int)(Time.time * 1000) + UnityEngine.Random.Range(0, 2147483);
                    PlayerPrefs.SetInt(type.ToString(), index);
                }
			break;
        }
		
		return index;
		
    }

    static public void Cancel(EPUSH_TYPE type)
    {
		Cancel_Android(type);
    }

    static void Cancel(int id)
    {
        // Zero is never a valid ID, so it is skipped.
        if (id != 0)
            ELANManager.CancelLocalNotification(id);
    }
	
	static void Cancel_Android(EPUSH_TYPE type)
	{
		switch (type)
		{
			case EPUSH_TYPE.USER_RETENTION:
            {
				var retentionList 	= RetentionRewardDefinition.GetDefinitionListByCondType(RetentionRewardDefinition.CONDITION_TYPE.AFTER_FIRST_LAUNCH);
				for (int i=kUSER_RETENTION_ID; i<kUSER_RETENTION_ID+retentionList.Count; i++)
				{
					ELANManager.CancelLocalNotification(i);
				}
			}
			break;
			case EPUSH_TYPE.USER_RETURN:
            {
				var retentionList 	= RetentionRewardDefinition.GetDefinitionListByCondType(RetentionRewardDefinition.CONDITION_TYPE.FROM_LAST_PLAY);
				for (int i=kUSER_RETURN_ID; i<kUSER_RETURN_ID+retentionList.Count; i++)
				{
					ELANManager.CancelLocalNotification(i);
				}
			}
			break;
			default:
			{
				// A type with no stored ID has nothing to cancel.
				int id = PlayerPrefs.GetInt(type.ToString(), 0);
	            	
	            if (id != 0)
	            	ELANManager.CancelLocalNotification(id);
			}
			break;
		}
	}
	
	static public void CancelAll()
	{
        // Every enum value is cancelled, including both retention ranges.
        var values = Enum.GetValues(typeof(EPUSH_TYPE));
        foreach (EPUSH_TYPE type in values)
			Cancel(type);
	}
}

/*
 * Holds one day of an attendance event's reward table. Parse builds it from a server row hashtable
 * with the keys day, rewardtype and rewardvalue, ignores any other key, and exposes the three
 * values read-only.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class AttendanceEventData
{
    public enum REWARD_TYPE
    {
        GACHA_HERO,
        HEART,
        HONOR,
        GOLD,
        EXP_BUFF,
        JEWEL,
        GACHA_WEAPON,
        BREAD,
        HERO,
        WEAPON,
        POINT
    }

    private int _day;
    public int Day
    {
        get { return _day; }
    }

    private REWARD_TYPE _rewardType;
    public REWARD_TYPE RewardType
    {
        get { return _rewardType; }
    }

    private string _rewardvalue;
    public string Rewardvalue
    {
        get { return _rewardvalue; }
    }

    private static Dictionary<string, int> bbm;

    // Parsing Header : 
    // day,rewardtype,rewardvalue
    public static AttendanceEventData Parse(Hashtable h)
    {
        AttendanceEventData def = new AttendanceEventData();

        foreach (string k in h.Keys)
        {
            switch (k)
            {
                case "day":
                    // The day arrives boxed as a float, so it is unboxed to float first and then
                    // truncated to int, because unboxing straight to int would throw. For example,
                    // 3.0 becomes 3.
                    def._day = (int)(float)h[k];
                    break;
                case "rewardtype":
                    string parsed = h[k] as string;
                    // A name that isn't in REWARD_TYPE is skipped, which leaves the reward type at
                    // its default, the first member GACHA_HERO.
                    if (System.Enum.IsDefined(typeof(REWARD_TYPE), parsed))
                    {
                        def._rewardType = (REWARD_TYPE)System.Enum.Parse(typeof(REWARD_TYPE), (h[k] as string));
                    }
                    break;
                case "rewardvalue":
                    def._rewardvalue = h[k] as string;
                    break;
            }
        }

        return def;
    }
}

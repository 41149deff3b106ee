/*
 * Holds one GM broadcast message read from a Hashtable, with optional repeat scheduling fields.
 * TryParse checks the required keys and copies the text fields. It fills the schedule only when
 * the message repeats and every schedule key is present.
 */
using System;
using UnityEngine;
using System.Collections;

internal class GMBroadcast
{
    public string ID;
    public string LanguageRegion; //국가코드
    public string Sender;
    public string Message;

    public bool IsRepeat;

    public DateTime StartTime;
    public DateTime EndTime;
    public int TimeVal;
    public REPEAT_TYPE RepeatType;

    public override string ToString()
    {
        return string.Format("[GMBroadcast: ID={0}, Sender={1}, Message={2}, IsRepeat={3}, StartTime={4}, EndTime={5}, TimeVal={6}]", ID, Sender, Message, IsRepeat, StartTime, EndTime, TimeVal);
    }

    /// <summary>
    /// Missing any of the five base keys yields null and false. Otherwise an object is returned
    /// even when the result is false, possibly with only some fields parsed.
    /// </summary>
    public static bool TryParse(Hashtable data, out GMBroadcast gmbc)
    {
        bool hasEnum = true;
        if (data.ContainsKey("id") &&
            data.ContainsKey("lang_region") &&
            data.ContainsKey("sender") &&
            data.ContainsKey("msg") &&
            data.ContainsKey("is_repeat"))
        {
            gmbc = new GMBroadcast();

            // The as cast gives null for non-string values instead of throwing.
            gmbc.ID = data["id"] as string;
            gmbc.LanguageRegion = data["lang_region"] as string;
            gmbc.Sender = data["sender"] as string;
            gmbc.Message = data["msg"] as string;
            bool result = bool.TryParse(data["is_repeat"].ToString(), out gmbc.IsRepeat);
            // If is_repeat parses as true but a schedule key is missing, IsRepeat is reset to
            // false and the result stays true; for example, "True" without time_val.
            if (gmbc.IsRepeat && data.ContainsKey("start_datetime") && data.ContainsKey("end_datetime") && data.ContainsKey("time_val")
                && data.ContainsKey("repeat_type"))
            {
                result &= DateTime.TryParse(data["start_datetime"].ToString(), out gmbc.StartTime);
                result &= DateTime.TryParse(data["end_datetime"].ToString(), out gmbc.EndTime);
                result &= int.TryParse(data["time_val"].ToString(), out gmbc.TimeVal);

                string STime = data["repeat_type"] as string;
                // An unknown repeat_type name leaves RepeatType at its default and does not change
                // the result.
                if (Enum.IsDefined(typeof(REPEAT_TYPE), STime))
                {
                    gmbc.RepeatType = (REPEAT_TYPE)Enum.Parse(typeof(REPEAT_TYPE), STime);
                    result &= hasEnum;
                }
            }
            else
            {
                gmbc.IsRepeat = false;
            }
            return result;
        }
        else
        {
            gmbc = null;
            return false;
        }
    }

}

/*
 * Builds add-state definitions from remote hashtables and gives each state id a uint key taken
 * from the CRC32 of its UTF-8 text. GetHashCode and GetTimerHashCode compute that CRC once per
 * string and cache it in shared static dictionaries, with HashDic mapping a key back to its name.
 * ParseRemote copies the state's key onto every function of its parsed handler. Battle code looks
 * up timers by the same kind of key, with timer names taken from TIMER_TYPE.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Toast.Chameleon;

public class AddStateDefinition : IKeyDefinitionData
{
    public enum TIMER_TYPE
    {
        SUBSITUTE,
    }
    public string Id;
    public PassiveSkillDefinition.PassiveSkillHandlerDefinition Handler = null;
    public PassiveSkillDefinition.BuffIcon Bufficon;

    /// <summary>
    /// CRC32 of Id, set by ParseRemote and copied to each handler function.
    /// </summary>
    public uint hashcode;

    static Dictionary<string, int> bmm;

    /// <summary>
    /// Shared by all instances and filled only by the two hash methods; nothing here removes
    /// entries.
    /// </summary>
    public static Dictionary<uint, string> HashDic = new Dictionary<uint, string>();
    public static Dictionary<string, uint> HashReverseDic = new Dictionary<string, uint>();
    public static Dictionary<TIMER_TYPE, uint> TimerReverseDic = new Dictionary<TIMER_TYPE, uint>();

    public string GetDefinitionKeyName()
    {
        return Id;
    }

    public void DisposeDefinition()
    {
    }

    public void UpdateOutsideLink()
    {
    }

    public static string GetKeynameFromRecord(Record r)
    {
        return r.GetString("id");
    }

    public static AddStateDefinition ParseRemote(Hashtable h)
    {
        AddStateDefinition _obj = new AddStateDefinition();

        string[] keys = h.GetKeyArray();
        int i = 0;
        int n = keys.Length;

        // Keys can arrive in any order. The hash copy below runs after the loop, so it sees Id's
        // hash whichever key came first.
        for (; i < n; ++i)
        {
            switch (keys[i])
            {
                case "id":
                    _obj.Id = (string)h[keys[i]];
                    _obj.hashcode = GetHashCode(_obj.Id);
                    break;

                case "handler":
                    _obj.Handler = PassiveSkillDefinition.PassiveSkillHandlerDefinition.Parse(h[keys[i]] as Hashtable);
                    break;

                case "bufficon":
                    // A missing or empty value gives UNKNOWN. Any other text must match a BuffIcon
                    // name exactly, since this Enum.Parse call is case-sensitive and throws
                    // otherwise.
                    if (!string.IsNullOrEmpty((string)h[keys[i]]))
                    {
                        _obj.Bufficon = (PassiveSkillDefinition.BuffIcon)Enum.Parse(typeof(PassiveSkillDefinition.BuffIcon), (string)h[keys[i]]);
                    }
                    else
                    {
                        _obj.Bufficon = PassiveSkillDefinition.BuffIcon.UNKNOWN;
                    }
                    break;
            }
        }

        // Each function then carries the key of the state that owns it.
        foreach (var fuction in _obj.Handler.functions)
        {
            fuction.hashcode = _obj.hashcode;
        }
        return _obj;
    }

    public static uint GetHashCode(string fuctionID)
    {
        uint result = 0;
        // Cached per string, so the CRC is computed only on the first request for an id.
        if (!AddStateDefinition.HashReverseDic.TryGetValue(fuctionID, out result))
        {
            UZip.CRC32 crc = new UZip.CRC32();
            byte[] idBytes = System.Text.Encoding.UTF8.GetBytes(fuctionID);
            crc.Update(idBytes);
            result = crc._crc;

            // Dictionary.Add throws on an existing key, so two ids with the same CRC cannot both
            // be registered.
            AddStateDefinition.HashDic.Add(result, fuctionID);
            AddStateDefinition.HashReverseDic.Add(fuctionID, result);
        }
        return result;
    }

    public static uint GetTimerHashCode(TIMER_TYPE timerType)
    {
        uint result = 0;
        if (!AddStateDefinition.TimerReverseDic.TryGetValue(timerType, out result))
        {
            // The enum name is hashed like a state id, so SUBSITUTE gets the CRC of the text
            // "SUBSITUTE" and is recorded in the same HashDic.
            string id = timerType.ToString();
            UZip.CRC32 crc = new UZip.CRC32();
            byte[] idBytes = System.Text.Encoding.UTF8.GetBytes(id);
            crc.Update(idBytes);
            result = crc._crc;

            AddStateDefinition.HashDic.Add(result, id);
            AddStateDefinition.HashReverseDic.Add(id, result);
            AddStateDefinition.TimerReverseDic.Add(timerType, result);
        }
        return result;
    }
}

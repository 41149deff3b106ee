/*
 * Describes a scripted dialogue: a play type plus an ordered list of talk steps, each naming who
 * speaks and how every on-screen talker acts. ParseRemote reads the top-level hashtable and passes
 * each element of its "talkjson" array to DialogueActions.Parse. That method turns per-talker keys
 * into DialogueActionHandler entries keyed by talker name. Talker names are accepted only when
 * GlobalSettingData.Shared.TalkerKeys lists them, so that setting must be loaded before parsing.
 * Stored rows are found through GetValue by ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using UnityEngine;

public class DialogueData : IKeyDefinitionData
{
    /// <summary>
    /// Settings for one talker within a single step. Side starts at MAX and stays there when no
    /// valid dest value arrives.
    /// </summary>
    public class DialogueActionHandler
    {
        public string Name;
        public string Texture;
        public bool IsBlind;    //블라인드 관련 추가
        public DialogueUnit.EACTION Action;
        public DialogueUnit.EUNIT_SIDE Side = DialogueUnit.EUNIT_SIDE.MAX;

        public override string ToString()
        {
            return string.Format("[DialogueActionData: Name={0}, Texture={1}, Action={2}, Side={3}]",
                Name,
                Texture,
                Action,
                Side);
        }
    }

    public class DialogueActions
    {
        /// <summary>
        /// Keyed by the talker prefix of the incoming keys, so each talker gets at most one handler
        /// per step.
        /// </summary>
        public Dictionary<string, DialogueActionHandler> Handlers = new Dictionary<string, DialogueActionHandler>();

        /// <summary>
        /// Character names listed under cha_focus_on and cha_focus_off, copied in their incoming
        /// order.
        /// </summary>
        public List<string> ChaFocusOn = new List<string>();
        public List<string> ChaFocusOff = new List<string>();

        public string TalkerName { get; set; }											// 이름 
        public string TalkerDesc { get; set; }											// 설명
        public string TalkerVoice { get; set; }											// 나레이션 음성

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach(string s in Handlers.Keys)
            {
                sb.Append(string.Format("{0}:{1}\n", s, Handlers[s].ToString()));
            }

            return string.Format("[DialogueActions: TalkerName={0}, TalkerDesc={1}]\n{2}",
                TalkerName,
                TalkerDesc,
                sb.ToString());
        }

        public static DialogueActions Parse(Hashtable h)
        {
            DialogueActions data = new DialogueActions();

            string[] keyArray = h.GetKeyArray();

            int keyCount = keyArray.Length;
            for (int i = 0; i < keyCount; ++i)
            {
                switch (keyArray[i])
                {
                // The step id is passed over without being stored.
                case "id":
                    break;
                case "talker_name":
                    // Direct casts are used here, so a non-string value throws
                    // InvalidCastException, unlike the as casts in ParseRemote.
                    data.TalkerName = (string)h[keyArray[i]];
                    break;
                case "talker_desc":
                    data.TalkerDesc = (string)h[keyArray[i]];
                    break;
                case "talker_voice":
                    data.TalkerVoice = (string)h[keyArray[i]];
                    break;
                case "cha_focus_on":
                    // A value that is not a list only logs an error; the step is still returned
                    // with an empty focus list.
                    ArrayList focusOnList = h[keyArray[i]] as ArrayList;
                    
                    if (focusOnList != null)
                    {
                        // The foreach casts each element to string, so a non-string element
                        // throws.
                        foreach (string name in focusOnList)
                        {
                            data.ChaFocusOn.Add(name);
                        }
                    }
                    else
                    {
                        Debug.LogError("invalid type:cha_focus_on");
                    }
                    break;
                case "cha_focus_off":

                    ArrayList focusOffList = h[keyArray[i]] as ArrayList;

                    if (focusOffList != null)
                    {
                        foreach (string name in focusOffList)
                        {
                            data.ChaFocusOff.Add(name);
                        }
                    }
                    else
                    {
                        Debug.LogError("invalid type:cha_focus_off");
                    }
                    break;
                default:
                    {
                        // Any other key must look like talker_field. For example, X_texture splits
                        // into the talker X and the field texture. A key with no underscore
                        // throws, and parts after the second are ignored.
                        string value = (string)h[keyArray[i]];
                        string[] parseKey = keyArray[i].Split('_');
                        if (parseKey.Length < 2)
                        {
                            throw new Exception("invalid format dialogue action");
                        }

                        // Keys whose talker prefix is not in TalkerKeys are skipped silently. A
                        // matching talker's handler is created on first sight, even when the field
                        // that follows is unrecognised.
                        if (GlobalSettingData.Shared.TalkerKeys.Contains(parseKey[0]))
                        {
                            if (!data.Handlers.ContainsKey(parseKey[0]))
                            {
                                data.Handlers.Add(parseKey[0], new DialogueActionHandler() { Name = parseKey[0] });
                            }
                            // Only action, texture and dest are applied; any other field name
                            // leaves the handler at its defaults.
                            switch (parseKey[1])
                            {
                            case "action":
                                //소문자로 와서 변경
                                value = value.ToUpper();
                                // A value that names no EACTION member after upper-casing is
                                // dropped, leaving Action at its default.
                                if (Enum.IsDefined(typeof(DialogueUnit.EACTION), value))
                                {
                                    data.Handlers[parseKey[0]].Action = (DialogueUnit.EACTION)Enum.Parse(typeof(DialogueUnit.EACTION), value);
                                }
                                break;
                            case "texture":
                                data.Handlers[parseKey[0]].Texture = value;
                                break;
                            case "dest":
                                //소문자로 와서 변경
                                value = value.ToUpper();
                                // The same rule applies to dest: an unknown side leaves Side at
                                // MAX.
                                if (Enum.IsDefined(typeof(DialogueUnit.EUNIT_SIDE), value))
                                {
                                    data.Handlers[parseKey[0]].Side = (DialogueUnit.EUNIT_SIDE)Enum.Parse(typeof(DialogueUnit.EUNIT_SIDE), value);
                                }
                                break;
                            }
                        }
                    }
                    break;
                }
            }
            return data;
        }

    }

    public enum EPLAY_TYPE
    {
        STRAIGHT,
        RANDOM
    }

    public string ID { get; private set; }

    public string Name { get; private set; }
    public EPLAY_TYPE PlayType { get; private set; }
    /// <summary>
    /// Holds one DialogueActions per element of talkjson, in the order they arrive.
    /// </summary>
    public List<DialogueActions> DialogueHandler = new List<DialogueActions>();

    #region initialize methods
    /// <summary>
    /// The database key is ID, filled from the id field.
    /// </summary>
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
    #endregion

    public override string ToString()
    {
        return string.Format("[DialogueData: ID={0}, Name={1}, PlayType={2}]",
            ID,
            Name,
            PlayType);
    }

    public static DialogueData GetValue(string key)
    {
        DialogueData retValue = LocalDatabase.Shared.GetDefinition<DialogueData>(key);
        // A miss is logged with the key but still returns null, so callers must check the result.
        if (retValue == null)
        {
            Debug.LogError(key);
        }
        return retValue;
    }

    public static string GetKeynameFromRecord(Toast.Chameleon.Record r)
    {
        // Reads the same id field that ParseRemote stores in ID, so both paths agree on the key.
        return r.GetString("id");
    }

    public static DialogueData ParseRemote(Hashtable h)
    {
        DialogueData data = new DialogueData();

        string[] keyArray = h.GetKeyArray();

        int keyCount = keyArray.Length;
        for (int i = 0; i < keyCount; ++i)
        {
            switch (keyArray[i])
            {
            case "id":
                data.ID = h[keyArray[i]] as string;
                break;
            case "name":
                // The name field is matched against EPLAY_TYPE case-sensitively and without
                // upper-casing. An unmatched or empty value leaves PlayType at STRAIGHT, and the
                // Name property is not filled here.
                string commandName = h[keyArray[i]] as string;
                if ( !string.IsNullOrEmpty(commandName) && Enum.IsDefined(typeof(EPLAY_TYPE), commandName))
                {
                    data.PlayType = (EPLAY_TYPE)Enum.Parse(typeof(EPLAY_TYPE), commandName);
                }
                break;

            case "talkjson":
                ArrayList arrayList = h[keyArray[i]] as ArrayList;
                if (arrayList != null)
                {
                    // Each element must be a Hashtable, because the foreach cast throws on
                    // anything else. A missing or non-list talkjson leaves DialogueHandler empty.
                    foreach (Hashtable actionHashtable in arrayList)
                    {
                        DialogueActions d = DialogueActions.Parse(actionHashtable);
                        data.DialogueHandler.Add(d);
                    }
                }
                break;
            }
        }

        return data;
    }
}

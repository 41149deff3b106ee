/*
 * Holds one dialogue-event row: its id, the conditions that unlock it and the dialogue it unlocks.
 * ParseRemote fills these from a hashtable and passes the unlockcond value to
 * UnlockCondition.Parse, which accepts either one condition object or an array of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogueEventData : IKeyDefinitionData
{
    /// <summary>
    /// 이벤트 아이디
    /// </summary>
    protected string id;

    /// <summary>
    /// 해금 조건 리스트
    /// </summary>
    List<UnlockCondition> _unlockCondList = null;

    /// <summary>
    /// 해금된 다음 에피
    /// </summary>
    string unlockDialogueID = string.Empty;


    #region IKeyDefinitionData

    public string ID
    {
        get { return id; }
        set { id = value; }
    }

    /// <summary>
    /// Stays null when the row has no unlockcond key. After parsing it is a list, possibly empty.
    /// </summary>
    public List<UnlockCondition> UnlockCondList
    {
        get { return _unlockCondList; }
        set { _unlockCondList = value; }
    }

    public string UnlockDialogueID
    {
        get { return unlockDialogueID; }
        set { unlockDialogueID = value; }
    }

    /// <summary>
    /// The database key is ID, taken from the id field.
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


    public static void ClearDefinition()
    {
    }

    public static DialogueEventData ParseRemote(Hashtable h)
    {
        DialogueEventData data = new DialogueEventData();
        // Keys are enumerated as strings, so a non-string key would throw in the foreach cast.
        // Unlisted keys are ignored.
        foreach (string key in h.Keys)
        {
            switch (key)
            {
                //SERVER
                case "id":
                    data.ID = h[key] as string;
                    break;

                //SERVER
                case "unlockcond":
                    data.UnlockCondList = UnlockCondition.Parse(h[key]);
                    break;

                //SERVER
                case "unlockdialogue":
                    // Written straight to the field; a non-string value becomes null and replaces
                    // the empty-string default.
                    data.unlockDialogueID = h[key] as string;
                    break;
            }
        }
        return data;
    }

    #region override methods
    public override string ToString()
    {
        // base.ToString() gives the type name, so the output is that name followed by a line with
        // the unlock dialogue id.
        return base.ToString() + string.Format("\n[DialogueEventData: UnlockDialogueID={0}]", UnlockDialogueID);
    }
    #endregion

    public class UnlockCondition
    {
        public string Type { get; set; }
        public string Target { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// A single Hashtable yields a one-item list and an ArrayList yields one item per element.
        /// Any other value, null included, yields an empty list.
        /// </summary>
        public static List<UnlockCondition> Parse(object o)
        {
            List<UnlockCondition> list = new List<UnlockCondition>();

            if (o is Hashtable)
            {
                Hashtable ht = o as Hashtable;
                list.Add(ParseHashtable(ht));
            }
            else if (o is ArrayList)
            {
                ArrayList arr = o as ArrayList;
                // Every array element must be a Hashtable, because the foreach cast throws
                // otherwise.
                foreach (Hashtable ht in arr)
                {
                    list.Add(ParseHashtable(ht));
                }
            }
            return list;
        }

        private static UnlockCondition ParseHashtable(Hashtable ht)
        {
            UnlockCondition data = new UnlockCondition();
            // Type, Target and Value are kept as raw strings, and absent keys leave them null.
            foreach (string key in ht.Keys)
            {
                switch (key)
                {
                    case "type":
                        data.Type = ht[key] as string;
                        break;
                    case "target":
                        data.Target = ht[key] as string;
                        break;
                    case "value":
                        data.Value = ht[key] as string;
                        break;
                }
            }
            return data;
        }
    }
}

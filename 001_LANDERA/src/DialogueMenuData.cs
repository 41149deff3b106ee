/*
 * Holds a dialogue-menu row that carries only its id, which also serves as its database key.
 * ParseRemote reads the id field and ignores every other key.
 */
using System.Collections;
using UnityEngine;

public class DialogueMenuData : IKeyDefinitionData
{

    // 기본 데이터
    public string Id { get; private set; }

    // initialize methods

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

    // parse
    public static DialogueMenuData ParseRemote(Hashtable h)
    {
        var data = new DialogueMenuData();

        string[] keyArray = h.GetKeyArray();

        int keyCount = keyArray.Length;
        for (int i = 0; i < keyCount; ++i)
        {
            switch (keyArray[i])
            {
            case "id":
                // A non-string id becomes null, which leaves the row without a usable key.
                data.Id = h[keyArray[i]] as string;
                break;
            }
        }

        return data;
    }
}

/*
 * Holds one dialogue-category row parsed from a remote hashtable and offers lookups over the
 * loaded rows. ParseRemote builds the instance. The static finders read either
 * LocalDatabase.Shared by key or the DataCaches array of all rows, and GetDialogue follows
 * DialogueId to the linked DialogueData. GetDefultDialogue stands apart and maps a fixed set of
 * type strings straight to default dialogue keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogueCategoryData : IKeyDefinitionData
{

    // 기본 데이터
    public string Id { get; private set; }
    public string Category { get; private set; }
    public string Name { get; private set; }
    public string DialogueId { get; private set; }

    // initialize methods

    public string GetDefinitionKeyName()
    {
        // The database key is Id, so GetValue(id) finds a row only when its parsed "id" field
        // matched.
        return Id;
    }
    public void DisposeDefinition()
    {
    }
    public void UpdateOutsideLink()
    {
    }

    // public methods

    public DialogueData GetDialogue()
    {
        // A row with no linked dialogue yields null instead of a database lookup with an empty
        // key.
        if (string.IsNullOrEmpty(DialogueId))
        {
            return null;
        }
        return LocalDatabase.Shared.GetDefinition<DialogueData>(DialogueId);
    }

    public static DialogueCategoryData GetValue(string id)
    {
        return LocalDatabase.Shared.GetDefinition<DialogueCategoryData>(id);
    }

    public static DialogueCategoryData GetValueByDialogueId(string dialogueId)
    {
        // Linear scan of every cached row. The first row whose DialogueId equals the argument
        // wins, so duplicate links resolve by cache order, and null comes back when none match.
        DialogueCategoryData[] cacheDialogue = DataCaches.Get<DialogueCategoryData>();

        foreach(DialogueCategoryData data in cacheDialogue)
        {
            if (data.DialogueId == dialogueId)
            {
                return data;
            }
        }

        return null;
    }

    public static List<DialogueCategoryData> GetDataByType(string type)
    {
        // Always returns a list, which is empty when no row's Category matches; the comparison is
        // exact and case-sensitive.
        List<DialogueCategoryData> dataList = new List<DialogueCategoryData>();
        DialogueCategoryData[] cacheDialogue = DataCaches.Get<DialogueCategoryData>();

        foreach(DialogueCategoryData data in cacheDialogue)
        {
            if (data.Category == type)
            {
                dataList.Add(data);
            }
        }

        return dataList;
    }

    public static DialogueData GetDefultDialogue(string type)
    {    
        // Unknown or null types fall to default and return null. Each known type is tied to one
        // fixed dialogue key, and that key's dialogue may still be absent from the database.
        switch (type)
        {
        case "SIS_DOG":     //ex. 강아지
            return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISDOG_DEFAULT");

        case "SIS_FOREST":  //ex. 밀림
            return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISFOREST_DEFAULT");

        case "SIS_DESERT":  //ex. 사막
            return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISDESERT_DEFAULT");

        case "SIS_SEA":     //ex. 바다
            return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISKRAKEN_DEFAULT");

        case "SIS_VOLCANO":   //ex. 화산
            return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_SISDRAGON_DEFAULT");

        case "SIS_WINTER":    //ex. 겨울
            return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_DIONE_DEFAULT");
        case "SIS_CHRONOS":    //ex. 크로노스 셀
            return LocalDatabase.Shared.GetDefinition<DialogueData>("DIALOGUES_CHRONOS_DEFAULT");

        default:
            return null;
        }
    }

    // parse
    public static DialogueCategoryData ParseRemote(Hashtable h)
    {
        var data = new DialogueCategoryData();

        // Only the four listed keys are read and other keys are ignored; a value that is not a
        // string becomes null through the as cast.
        string[] keyArray = h.GetKeyArray();

        int keyCount = keyArray.Length;
        for (int i = 0; i < keyCount; ++i)
        {
            switch (keyArray[i])
            {
            case "id":
                data.Id = h[keyArray[i]] as string;
                break;
                
            case "category":
                data.Category = h[keyArray[i]] as string;
                break;

            case "name":
                data.Name = h[keyArray[i]] as string;
                break;

            case "dialogues_id":
                data.DialogueId = h[keyArray[i]] as string;
                break;
            }
        }

        return data;
    }
}

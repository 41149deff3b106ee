/*
 * Definition of one dynamically loaded localized text, keyed by id, holding only the text for the
 * current locale. ParseRemote builds it from a server row that comes in one of two shapes. The
 * static GetCurrentLocaleText overloads read it back from LocalDatabase. The callback overload
 * asks the server when the local text is missing or empty, then re-reads the local database.
 */
using UnityEngine;
using System;
using System.Collections;

public class DynamicTextLocaleDefinition : IKeyDefinitionData
{		
	private string id;
	public string Id{ get { return id; } protected set { id = value; }}
	private string Text{ get; set; }


	public string GetDefinitionKeyName()
	{
		return Id;
	}

	
	public void DisposeDefinition()
	{
		Text = null;
		id = null;
	}

	public void UpdateOutsideLink()
	{

	}


	/// <summary>
	/// 언어에 맞는 Text를 리턴합니다. 없는 경우 string.Empty가 리턴됩니다.
	/// </summary>
    public static string GetCurrentLocaleText(string id)
    {
		// A found definition whose Text is null counts as missing, and the missing id is logged
		// only when Config.IsDebug is set.
		DynamicTextLocaleDefinition def = LocalDatabase.Shared.GetDefinition<DynamicTextLocaleDefinition> (id);
		if (def != null && def.Text != null) {
			return def.Text;
		} else {
			if(Config.IsDebug) {
				Debug.LogWarning(id);
			}
			return string.Empty;
		}
    }

    public static DynamicTextLocaleDefinition ParseRemote(Hashtable h)
    {        
        // A key named "id" marks a row carrying one column per language; otherwise the table is
        // taken as a single id-to-text pair.
        foreach (string key in h.GetKeyArray())
        {
            switch (key)
            {
                case "id":
                    return ParseRemoteFromTotalCountry(h);
            }
        }

        return ParseRemoteFromSelectedCountry(h);
    }

    static DynamicTextLocaleDefinition ParseRemoteFromSelectedCountry(Hashtable h)
    {
        DynamicTextLocaleDefinition def = new DynamicTextLocaleDefinition();

        // Each entry overwrites id and Text, so with several entries the last one enumerated wins;
        // {"title": "Hello"} gives id "title" and Text "Hello".
        foreach (string key in h.Keys)
        {        
            def.id = key;
            def.Text = h[key] as string;         
        }

        return def;
    }

    static DynamicTextLocaleDefinition ParseRemoteFromTotalCountry(Hashtable h)
    {
        DynamicTextLocaleDefinition def = new DynamicTextLocaleDefinition();

        foreach (string key in h.GetKeyArray())
        {
            switch (key)
            {
                case "id":
                    def.id = h[key] as string;
                    break;

                default:
                    try
                    {
                        // Column names are upper-cased and parsed as TextLocalType, and names that
                        // are not members throw and are skipped by the empty catch. Only the
                        // column matching CurrentType is kept, so Text stays null if none matches.
                        TextLocalType enumKey = (TextLocalType)Enum.Parse(typeof(TextLocalType), key.ToUpper());
                        if(enumKey == TextLocaleDefinition.CurrentType) 
                            def.Text = h[key] as string;
                    }
                    catch {}
                    break;            
            }
        }

        return def;
    }
	

    public static void GetCurrentLocaleText(string textId, StringDelegate onFinished)
    {
        string text = DynamicTextLocaleDefinition.GetCurrentLocaleText(textId);
        if (string.IsNullOrEmpty(text))
        {
            Hashtable requestParam = new Hashtable();
            requestParam.Add("textid", textId);
            // The language is sent as the lower-cased name of the current TextLocalType.
            requestParam.Add("lang", TextLocaleDefinition.CurrentType.ToString().ToLower());

            NetCommunicator.NewRequest("get_textlocaledynamic_by_id",
                requestParam, "get_textlocaledynamic_by_id",
                null,
                delegate(NetCommunicator.Response r)
                {
                    // The callback receives the text re-read from LocalDatabase rather than read
                    // from the response, so it gets string.Empty if nothing was stored; on a
                    // failed request onFinished is never called.
                    if (r.IsSucceed)
                    {
                        if(onFinished != null)
                            onFinished(DynamicTextLocaleDefinition.GetCurrentLocaleText(textId));
                    }
                }).Call(false);
        }
        else
        {
            if (onFinished != null)
                onFinished(text);
        }
    }
}

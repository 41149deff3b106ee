/*
 * Holds one gacha entry's id, name, description, image and type, either read from a server
 * Hashtable by ParseRemote or fetched by id from LocalDatabase through GetValue.
 */
using UnityEngine;
using System.Collections;
using System;

public class GachaData : IKeyDefinitionData{ 
    #region define
    public enum EGACHA_TYPE
    {
        NONE=0,
        HERO=1,
        WEAPON=2,
    }
    #endregion

    /**
     * 가차 id.
     */
    public string ID;

    /**
     * 가차 이름
     */
    public string Name;

    /**
     * 가차 설명
     */
    public string Desc;
    public string Image;

    public EGACHA_TYPE Type;

    #region IKeyDefinitionData members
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

    /**
     * 테이블 이미 저장되어 있는 가차정보를 가져온다.
     */
    public static GachaData GetValue(string key){
        // Returns whatever LocalDatabase holds under the key; nothing here parses or caches.
        return LocalDatabase.Shared.GetDefinition<GachaData>(key);
    }

    /// <summary>
    /// Unknown keys are ignored, and absent keys leave their string fields null and Type at NONE.
    /// </summary>
    public static GachaData ParseRemote(Hashtable h)
    {
        GachaData ret = new GachaData();

        foreach (string key in h.Keys)
        {
            switch (key)
            {
                case "id":
                    ret.ID = h[key] as string;
                    break;
                case "name":
                    ret.Name = h[key] as string;
                    break;
                case "desc":
                    ret.Desc = h[key] as string;
                    break;
                case "image":
                    ret.Image = h[key] as string;
                    break;
                case "type":
                    {
                        string type = h[key] as string;
                        // The name must match an enum member exactly, case included. "HERO" gives
                        // HERO (1), while "hero" or an unknown name leaves Type at its default
                        // NONE.
                        if (Enum.IsDefined(typeof(EGACHA_TYPE), type))
                        {
                            ret.Type = (EGACHA_TYPE)(int)Enum.Parse(typeof(EGACHA_TYPE), type);
                        }
                    }
                    break;
            }
        }

        return ret;
    }
}

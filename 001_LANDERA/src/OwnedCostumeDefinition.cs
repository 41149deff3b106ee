/*
 * Represents one owned costume: its own id, the key of the CostumeDefinition it refers to and a
 * sell-lock flag, all filled by ParseRemote from a Hashtable. Definition looks up the referenced
 * CostumeDefinition on first access rather than during parsing.
 */
using System;
using UnityEngine;
using System.Collections;

public class OwnedCostumeDefinition : IKeyDefinitionData 
{
    private string _id;
    private string _costumeKey;
    private bool _sellLock;
    private CostumeDefinition _definition;
    

    public OwnedCostumeDefinition()
    {
    }

    public string GetDefinitionKeyName()
    {
        return this._id;
    }

    public void DisposeDefinition()
    {

    }

    public void UpdateOutsideLink()
    {

    }

    public string ID
    {
        get { return _id; }
        set { _id = value; }
    }

    public string CostumeKey
    {
        get { return _costumeKey; }
        set { _costumeKey = value; }
    }

    public bool SellLock
    {
        set { _sellLock = value; }
        get { return _sellLock; }
    }

    /// <summary>
    /// Only a non-null lookup is cached; a null result is looked up again on the next access, so
    /// the link can succeed once the costume is stored.
    /// </summary>
    public CostumeDefinition Definition
    {
        get
        {
            if (_definition == null)
            {
                _definition = LocalDatabase.Shared.GetDefinition<CostumeDefinition>(_costumeKey);
            }

            return _definition;
        }
    }

    public static OwnedCostumeDefinition ParseRemote(Hashtable h)
    {
        var definition = new OwnedCostumeDefinition();

        foreach(string key in h.Keys)
        {
            switch(key)
            {
                case "costume_id":
                    definition._costumeKey = (string)h[key];
                    break;

                case "id":
                    definition._id = (string)h[key];
                    break; 

                case "sell_lock":
                    // Parses the value's string form, so a boxed bool or the text 'true' or
                    // 'False' parses case-insensitively. Anything else sets false.
                    if (!Boolean.TryParse(h[key].ToString(), out definition._sellLock))
                    {
                        definition._sellLock = false;
                    }
                    break;
            }
        }


        return definition;
    }
}

/*
 * Parses bread item data and the player's owned bread entries from Hashtables. BreadDefinition
 * holds an item's stats and usable classes. OwnedBreadDefinition ties an owned id to a
 * BreadDefinition fetched from LocalDatabase during parsing; UpdateOutsideLink does nothing, so
 * that link is never refreshed later. ParseRemoteFromArray combines a server list with the owned
 * entries already stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OwnedBreadDefinition : IKeyDefinitionData
{
    public string keyname;
    public BreadDefinition breadDefinition;

    public OwnedBreadDefinition()
    {

    }

    public string GetDefinitionKeyName()
    {
        return this.keyname;
    }

    public void DisposeDefinition()
    {
        this.keyname = null;
    }

    public void UpdateOutsideLink()
    {

    }
    public static OwnedBreadDefinition ParseRemote(Hashtable h)
    {
        return Parse(h);
    }

    /// <summary>
    /// Starts from a copy of the owned entries in LocalDatabase and appends one new entry per table
    /// in ar. Keys are not checked, so an id already stored appears twice in the returned list.
    /// Every element of ar must be a Hashtable.
    /// </summary>
    public static List<OwnedBreadDefinition> ParseRemoteFromArray(ArrayList ar)
    {
        OwnedBreadDefinition[] defs = LocalDatabase.Shared.GetDefinitions<OwnedBreadDefinition>();

        List<OwnedBreadDefinition> definitions;
        if(defs == null)
            definitions = new List<OwnedBreadDefinition>();
        else
        {
            definitions = new List<OwnedBreadDefinition>(defs);
        }

        foreach (Hashtable h in ar)
        {
            OwnedBreadDefinition definition = new OwnedBreadDefinition();

            var keys = DashExtension.GetKeyArray(h);
            foreach (var key in keys)
            {
                switch (key)
                {
                    case "id":
                        definition.keyname = (string)h[key];
                        break;
                    case "breadkey":
                        // Looked up once here, so the link reflects the database as it is at parse
                        // time.
                        definition.breadDefinition = LocalDatabase.Shared.GetDefinition<BreadDefinition>((string)h[key]);
                        break;
                }
            }

            definitions.Add(definition);
        }

        return definitions;
    }

    /// <summary>
    /// Reads the same two keys as ParseRemoteFromArray. A key that is not a string becomes null and
    /// matches no case.
    /// </summary>
    public static OwnedBreadDefinition Parse(Hashtable h)
    {
        OwnedBreadDefinition definition = new OwnedBreadDefinition();

        foreach (var key in h.Keys)
        {
            var k = key as string;

            switch (k)
            {
                case "id":
                    definition.keyname = (string)h[k];
                    break;
                case "breadkey":
                    definition.breadDefinition = LocalDatabase.Shared.GetDefinition<BreadDefinition>((string)h[k]);
                    break;
            }
        }

        return definition;
    }


}

/// <summary>
/// Item definition keyed by 'id' or 'key'; DisposeDefinition clears only keyname.
/// </summary>
public class BreadDefinition : IKeyDefinitionData
{
    public string keyname;
    public string name;
    public List<UnitClassType> classes = new List<UnitClassType>();
    public int grade;
    public int sellcost;
    public float trainpoint;
    public float critprob;
    public string textureName;

    public BreadDefinition()
    {

    }

    public string GetDefinitionKeyName()
    {
        return this.keyname;
    }

    public void DisposeDefinition()
    {
        this.keyname = null;
    }

    public void UpdateOutsideLink()
    {

    }
    public static BreadDefinition ParseRemote(Hashtable h)
    {
        return Parse(h);
    }

    public static BreadDefinition Parse(Hashtable h)
    {
        BreadDefinition definition = new BreadDefinition();

        foreach (var key in h.Keys)
        {
            var k = key as string;

            switch (k)
            {
                case "id":
                case "key":
                    definition.keyname = (string)h[k];
                    break;
                case "name":
                    definition.name = (string)h[k];
                    break;
                case "grade":
                    // Numbers arrive as boxed floats and are truncated, so a sell price of 150.9
                    // becomes 150.
                    definition.grade = (int)((float)h[k]);
                    break;
                case "sellprice":
					definition.sellcost = (int)((float)h[k]);
					break;
                case "trainpoint":
                    definition.trainpoint = (float)h[k];
                    break;
                case "critprob":
                    definition.critprob = (float)h[k];
                    break;
                case "texture":
                    definition.textureName = (string)h[k];
                    break;
                case "class":
                    // A null list leaves classes empty.
                    if (h[k] == null)
                    {
                        break;
                    }

                    ArrayList classes = h[k] as ArrayList;
                    foreach (string classNo in classes)
                    {
                        // Each entry gets a 'CLA_' prefix before parsing, so 'WARRIOR' becomes
                        // CLA_WARRIOR. An entry with no matching member makes Enum.Parse throw.
                        UnitClassType castType = (UnitClassType)Enum.Parse(typeof(UnitClassType), string.Format("CLA_{0}", classNo));
                        definition.classes.Add(castType);
                    }
                    break;

            }
        }

        return definition;
    }
}

/*
 * Parses a costume record from a Hashtable into properties, part definitions, the ids of
 * characters that may wear it and a table of added stats. At the end, ParseRemote stores a CRC32
 * over the added-stat table, and GetResult recomputes it to report whether the table still matches
 * what was parsed. The property setters are protected, so only ParseRemote or a subclass fills
 * them. Parts, WearableCharList and AddstatTable are public fields that any caller can change.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CostumeDefinition : IKeyDefinitionData
{
    public string ID { get; protected set; }
    public UnitClassType classType { get; protected set; }
    public string CostumeCategory { get; protected set; }
    public string CostumeName { get; protected set; }
    public string SkinTexture { get; protected set; }
    public string FaceTexture { get; protected set; }
    public string WeaponTexture { get; protected set; }
    public int SellPrice { get; protected set; }


    /// <summary>
    /// Stays null when the input has no parts or an empty list.
    /// </summary>
    public CharacterPartsDefinition[] Parts;
    public List<string> WearableCharList = new List<string> ();
    public Dictionary<AddStatType, float> AddstatTable = new Dictionary<AddStatType, float>();

    /// <summary>
    /// Checksum stored at the end of ParseRemote and compared by GetResult.
    /// </summary>
    private uint hashcode;

    public CostumeDefinition()
    {
    }

    public static CostumeDefinition ParseRemote(Hashtable h)
    {
        CostumeDefinition definition = new CostumeDefinition();

        // Every key must be a string or the foreach cast throws.
        foreach(string key in h.Keys)
        {
            switch(key)
            {
                case "id":
                    definition.ID = (string)h[key];
                    break;

                case "class":
                    var val = h[key] as string;
                    // An empty or unknown class leaves classType at its default.
                    if(!string.IsNullOrEmpty(val) && Enum.IsDefined(typeof(UnitClassType), val))
                    {
                        definition.classType = (UnitClassType)Enum.Parse(typeof(UnitClassType), val);
                    }
                    break;

                case "category_name":
                    definition.CostumeCategory = h[key] as string;
                    break;

                case "costume_name":
                    definition.CostumeName = h[key] as string;
                    break;

                case "skin_tex":
                    definition.SkinTexture = h[key] as string;
                    break;

                case "face_tex":
                    definition.FaceTexture = h[key] as string;
                    break;

                case "weapon_tex":
                    definition.WeaponTexture = h[key] as string;
                    break;

                case "parts":
                    if (h[key] != null)
                    {
                        if (h[key] is ArrayList)
                        {
                            var parts = new List<CharacterPartsDefinition>();
                            var arr = h[key] as ArrayList;
                            // Each element must be a Hashtable and is handed to
                            // CharacterPartsDefinition.Parse.
                            foreach (Hashtable partsTable in arr)
                                parts.Add(CharacterPartsDefinition.Parse(partsTable));

                            if(parts.Count > 0)
                                definition.Parts = parts.ToArray();
                        }
                    }
                    break;

                case "wearable_charid":
					if(h[key] != null)
					{
						if(h[key] is ArrayList)
						{
							var arr = h[key] as ArrayList;
							// Clearing first means the list holds exactly the parsed ids; every
							// entry must be a string.
							definition.WearableCharList.Clear();

							foreach(string charID in arr)
							{
								definition.WearableCharList.Add (charID);
							}
						}
					}
                    break;

                case "sell_price":
                    // The price arrives as a boxed float and is truncated to int.
                    definition.SellPrice = (int)((float)h[key]);
                    break;

                // Expects a list of tables with 'type' and 'value' keys, matched
                // case-insensitively. Type names are uppercased before lookup, so a lowercase name
                // still matches its uppercase member.
                case "addstat_json":
                    if (h[key] != null)
                    {
                        if (h[key] is ArrayList)
                        {
                            var arr = h[key] as ArrayList;
                            foreach (Hashtable table in arr)
                            {
                                AddStatType stat = AddStatType.UNKNOWN;
                                float statValue = 0;

                                foreach (string innerKey in table.Keys)
                                {
                                    switch (innerKey.ToLower())
                                    {
                                        case "type":
                                            var temp = table[innerKey] as string;
                                            // The type value must be a non-null string here.
                                            temp = temp.ToUpper();
                                            if (Enum.IsDefined(typeof(AddStatType), temp))
                                            {
                                                stat = (AddStatType)Enum.Parse(typeof(AddStatType), temp);
                                            }
                                            break;

                                        case "value":
                                            statValue = (float)table[innerKey];
                                            break;
                                    }
                                }

                                // Entries with no recognised type are dropped, and for a repeated
                                // stat the first value is kept: two entries of one type with
                                // values 5 and 8 keep 5.
                                if (stat != AddStatType.UNKNOWN && !definition.AddstatTable.ContainsKey(stat))
                                {
                                    definition.AddstatTable.Add(stat, statValue);
                                }
                            }

                        }
                    }
                     break;
                    
            }
        }

        definition.hashcode = definition.GetCurrentHashcode();

        return definition;
    }

    #region IKeyDefinitionData
    public string GetDefinitionKeyName()
    {
        return this.ID;
    }

    public void DisposeDefinition()
    {
        this.ID = null;
    }

    public void UpdateOutsideLink()
    {
    }
    #endregion

    /// <summary>
    /// Appends each stat's enum name and value in the dictionary's enumeration order, then runs
    /// CRC32 over the UTF-8 bytes.
    /// </summary>
    public uint GetCurrentHashcode()
    {

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach(var pair in this.AddstatTable)
        {
            sb.Append (pair.Key);
            sb.Append (pair.Value);
        }

        string input = sb.ToString();


        UZip.CRC32 crc_gen = new UZip.CRC32();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
        crc_gen.Update(bytes);

        return (uint)crc_gen._crc;
    }

    /// <summary>
    /// True only when the recomputed checksum equals the one stored by ParseRemote.
    /// </summary>
    public bool GetResult()
    {
        uint newHashCode = this.GetCurrentHashcode();
        if (this.hashcode == newHashCode)
        {
            return true;
        }

        return false;
    }

}

/*
 * Builds VIP level definitions from remote Hashtable data and keeps them in a static table keyed
 * by level. ParseRemote reads each recognised key of one level's entry, fills the benefit,
 * benefit-text and level-up reward collections, then registers the result. Lookups return null
 * until the matching level has been parsed, and IsVIP and CurrentVIP both depend on the player's
 * VIP level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// VIP定義檔
/// </summary>
public class VIPDefinition : IKeyDefinitionData
{
   //====================================
	// public Properties
	//====================================
	/// <summary>
	/// VIP等級
	/// </summary>
	public int level
	{
		get; protected set;
	}
	
	/// <summary>
	/// 升級所需Exp
	/// </summary>
	public int needExp
	{
		get; protected set;
	}

	/// <summary>
	/// Benefit values as given in the remote data, keyed by benefit type; GetBenefit reads from
	/// here.
	/// </summary>
	public Dictionary<VIP_BENEFIT_TYPE, object> benefitTable = new Dictionary<VIP_BENEFIT_TYPE, object>();

    /// <summary>
    /// Values keyed by the textid of each text_benefit entry.
    /// </summary>
    public Dictionary<string, float> benefitTextTable = new Dictionary<string, float>();

	/// <summary>
	/// Rewards parsed from level_up_reward, in source order; entries that fail to parse are left
	/// out.
	/// </summary>
	public List<VIPLevelupRewardData> levelupRewardList = new List<VIPLevelupRewardData>();
	
	/// <summary>
	/// IKeyData的實作>
	/// </summary>
	public string GetDefinitionKeyName()
	{
		return level.ToString();
	}
	
	/// <summary>
	/// 清除包含資料參考關係與其他引用參考，釋放記憶體
	/// </summary>
	public void DisposeDefinition()
	{
    }

    public void UpdateOutsideLink()
    {
		
    }
	
	/// <summary>
	/// Returns false and sets o to null when this level has no such benefit; callers must cast o
	/// themselves.
	/// </summary>
	public bool GetBenefit(VIP_BENEFIT_TYPE benefitType, out object o)
	{
		return benefitTable.TryGetValue(benefitType, out o);
    }

    public static bool IsVIP
    {
        get
        {
            // Requires both the global VIP switch and a level above zero.
            return GlobalSettingData.Shared.IsVIPOn && PlayerInfo.Shared.VIPLevel > 0;
        }
    }

    public static VIPDefinition CurrentVIP
    {
        get
        {
            // Null when no definition for the player's level has been parsed.
            return GetVipDefitition(PlayerInfo.Shared.VIPLevel);
        }
    }

    private static Dictionary<int, VIPDefinition> vipDefinitionTable = new Dictionary<int, VIPDefinition>();

    public static Dictionary<int, VIPDefinition> VipDefinitionTable
    {
        get { return vipDefinitionTable; }
    }

    public static VIPDefinition GetVipDefitition(int level)
    {
        VIPDefinition def = null;
        vipDefinitionTable.TryGetValue(level, out def);

        return def;
    }

    /// <summary>
    /// Keys are matched case-insensitively and unknown keys are ignored; a missing level leaves it
    /// at 0, so the definition is stored under level 0.
    /// </summary>
    public static VIPDefinition ParseRemote(Hashtable h)
    {
        VIPDefinition vipDef = new VIPDefinition();
        foreach (string key in h.Keys)
        {
            switch (key.ToLower())
            {
                case "level":
                    // The value must be boxed as a float; an int or a double here throws
                    // InvalidCastException.
                    vipDef.level = (int)(float)h[key];
                    break;

                case "exp":
                    vipDef.needExp = (int)(float)h[key];
                    break;

                case "benefit":

                    Hashtable benefitTable = h[key] as Hashtable;
                    if (benefitTable != null)
                    {
                        foreach (string benefitKey in benefitTable.Keys)
                        {
                            // Benefit names must match an enum member exactly, with the same case;
                            // other names are skipped.
                            if (Enum.IsDefined(typeof(VIP_BENEFIT_TYPE), benefitKey))
                            {
                                VIP_BENEFIT_TYPE benefitType = (VIP_BENEFIT_TYPE)Enum.Parse(typeof(VIP_BENEFIT_TYPE), benefitKey);
                                if (!vipDef.benefitTable.ContainsKey(benefitType))
                                {
                                    vipDef.benefitTable.Add(benefitType, benefitTable[benefitKey]);
                                }
                            }
                        }
                    }

                    break;

                case "text_benefit":

                    ArrayList benefitTextArray = h[key] as ArrayList;

                    if (benefitTextArray != null)
                    {
                        string textId = string.Empty;
                        float textValue = 0;
                        Hashtable textTable = null;

                        foreach (object textObj in benefitTextArray)
                        {
                            textTable = textObj as Hashtable;
                            if (textTable != null)
                            {
                                // Reset for each entry so that an entry lacking textid or value
                                // does not inherit the previous entry's.
                                textId = string.Empty;
                                textValue = 0f;
                                foreach (string textKey in textTable.Keys)
                                {
                                    switch (textKey.ToLower())
                                    {
                                        case "textid":
                                            textId = textTable[textKey] as string;
                                            break;
                                        case "value":
                                            textValue = (float)textTable[textKey];
                                            break;
                                    }
                                }

                                // Entries without a textid are dropped, and for a repeated textid
                                // only the first value is kept.
                                if (!string.IsNullOrEmpty(textId) && !vipDef.benefitTextTable.ContainsKey(textId))
                                {
                                    vipDef.benefitTextTable.Add(textId, textValue);
                                }
                            }
                        }
                    }
                    break;
				
				case "level_up_reward":
					ArrayList rewardList = h[key] as ArrayList;
					if(rewardList != null)
					{
						foreach(object rewardData in rewardList)
						{
							// Parse returns null for a null or untyped entry, which is then
							// skipped.
							VIPLevelupRewardData reward = VIPLevelupRewardData.Parse(rewardData as Hashtable);
							if(reward != null)
							{
								vipDef.levelupRewardList.Add(reward);
							}
						}
					}
					break;
            }
        }

        // The first definition parsed for a level stays registered; a later one with the same
        // level is still returned but not stored.
        if (!vipDefinitionTable.ContainsKey(vipDef.level))
        {
            vipDefinitionTable.Add(vipDef.level, vipDef);
        }

        return vipDef;
    }
}

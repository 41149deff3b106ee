/*
 * Holds a player unit's level and experience values for battle. Parse reads them from a hashtable,
 * and Clone copies them through CopyFrom. Dispose and UpdateDataLink do nothing because the class
 * has no linked definitions to resolve or clear.
 */
using System;
using System.Collections;

public class PlayerUnitExData : BattleUnitExData
{
    // Level instance
    public int level;
    public int maxLevel;
    public float expPercent;
    public int currentExp;
    public int maxExp;

    public PlayerUnitExData()
    {

    }

    public override string ToString()
    {
        return string.Format("level:{0}", level);
    }



    public override void Dispose()
    {
    }

    public override void UpdateDataLink()
    {
    }

    public override void Parse(System.Collections.Hashtable h)
    {
        string[] keys = h.GetKeyArray();
        for (int i = 0, iend = keys.Length; i < iend; ++i)
        {
            // Keys are lowercased before matching, so "Level" and "LEVEL" both set level, while
            // the original key is still used to read the value.
            switch (keys[i].ToLower())
            {
                case "level":
                    // Values must be boxed floats; integer fields truncate toward zero, so 9.9
                    // becomes 9.
                    level = (int)(float)h[keys[i]];
                    break;
                case "maxlevel":
                    maxLevel = (int)(float)h[keys[i]];
                    break;
                case "exp_percent":
                    // expPercent is stored as given, not derived from currentExp and maxExp.
                    expPercent = (float)h[keys[i]];
                    break;
                case "cur_exp":
                    currentExp = (int)(float)h[keys[i]];
                    break;
                case "max_exp":
                    maxExp = (int)(float)h[keys[i]];
                    break;
            }
        }
    }


    public override BattleUnitExData Clone()
    {
        PlayerUnitExData obj = new PlayerUnitExData();
        obj.CopyFrom(this);
        return obj;
    }
    /// <summary>
    /// Copies all five fields, so a new field also needs a line here for Clone to keep it.
    /// </summary>
    public override void CopyFrom(BattleUnitExData src)
    {
        PlayerUnitExData obj = src as PlayerUnitExData;
        level = obj.level;
        maxLevel = obj.maxLevel;
        expPercent = obj.expPercent;
        currentExp = obj.currentExp;
        maxExp = obj.maxExp;
    }
}

/*
 * Holds extra battle data for a monster: an action key, the action definition it resolves to,
 * threat, reward multipliers and level. Parse fills the fields from a hashtable, UpdateDataLink
 * looks the key up in the shared local database, and Clone builds a copy through CopyFrom.
 * ActionDefinition changes only in UpdateDataLink, CopyFrom and Dispose, so after Parse it still
 * holds the old definition until UpdateDataLink runs.
 */
using System.Collections;

public class MonsterUnitExData : BattleUnitExData
{
    private string actionKey;
    private BattleActionDefinition actionDefinition;

    public float goldRewardMultiplier = 1.0f;
    public int threatAmount;
    public int level = 1;
    public int scoreRewardMultiplier;

    public MonsterUnitExData()
    {

    }

    public string ActionKey
    {
        get { return actionKey; }
        set { actionKey = value; }
    }

    public BattleActionDefinition ActionDefinition
    {
        get { return actionDefinition; }
        protected set { actionDefinition = value; }
    }

    public override string ToString()
    {
        return string.Format("threat:{0} goldRewardM:{1} scoreRewardM:{2}", threatAmount, goldRewardMultiplier, scoreRewardMultiplier);
    }





    public override void UpdateDataLink()
    {
        //update and get action definition
        if (string.IsNullOrEmpty(ActionKey))
            return;

        ActionDefinition = LocalDatabase.Shared.GetDefinition<BattleActionDefinition>(actionKey);
    }

    public override void Parse(System.Collections.Hashtable h)
    {
        string[] keys = h.GetKeyArray();
        for (int i = 0, iend = keys.Length; i < iend; ++i)
        {
            // Keys are matched case-sensitively here, unlike the player parser, which lowercases
            // them.
            switch (keys[i])
            {
                // Both keys feed ActionKey, and the literal string "null" becomes a real null, so
                // UpdateDataLink skips the lookup.
                case "pattern":
                case "action":
                    if (h[keys[i]] == null)
                        ActionKey = null;
                    else
                    {
                        ActionKey = (string)h[keys[i]];
                        if (ActionKey == "null")
                            ActionKey = null;
                    }
                    break;
                case "threatlevel":
                    // Values are unboxed as float and then truncated toward zero, so 2.7 gives 2;
                    // a value boxed as an int would throw here.
                    threatAmount = (int)(float)h[keys[i]];
                    break;
                case "multgoldreward":
                    goldRewardMultiplier = (float)h[keys[i]];
                    break;
                case "score":
                case "multscorereward":
                    scoreRewardMultiplier = (int)(float)h[keys[i]];
                    break;
                case "level":
                    level = (int)(float)h[keys[i]];
                    break;
            }
        }
    }

    public override void Dispose()
    {
        ActionKey = null;
        ActionDefinition = null;
    }


    public override BattleUnitExData Clone()
    {
        MonsterUnitExData obj = new MonsterUnitExData();
        obj.CopyFrom(this);
        return obj;
    }
    /// <summary>
    /// Every field is copied here, so Clone keeps a new field only if it is also added to this
    /// method.
    /// </summary>
    public override void CopyFrom(BattleUnitExData src)
    {
        MonsterUnitExData obj = src as MonsterUnitExData;
        ActionKey = obj.ActionKey;
        ActionDefinition = obj.ActionDefinition;
        threatAmount = obj.threatAmount;
        goldRewardMultiplier = obj.goldRewardMultiplier;
        scoreRewardMultiplier = obj.scoreRewardMultiplier;
        level = obj.level;
    }
}

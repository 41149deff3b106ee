/*
 * Builds a recovery buff entry from a parsed table, reading only the heal multiplier. Every parsed
 * result is appended to the shared static datas list, which nothing here clears.
 */
using System.Collections;
using System.Collections.Generic;

public class ActionBlockRecoveryBuffDefinition
{
    public static List<ActionBlockRecoveryBuffDefinition> datas = new List<ActionBlockRecoveryBuffDefinition>();

    /// <summary>
    /// HPを回復する値の倍率 (100=100%)
    /// </summary> 
    public float healHpMultiplier;

    public static ActionBlockRecoveryBuffDefinition
    Parse(Hashtable h)
    {
        ActionBlockRecoveryBuffDefinition result = new ActionBlockRecoveryBuffDefinition();
        
        foreach( object k in h.Keys ) {
            string key = k as string;
            switch( key ) {
            case "heal.hp.multiplier":
                // Converts the percent value to a factor: 100 becomes 1.0 and 150 becomes 1.5.
                result.healHpMultiplier = (float)h[key] * 0.01f;
                break;
            }
        }
        
        datas.Add( result );
        return result;
    }
}

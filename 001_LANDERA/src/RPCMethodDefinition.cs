/*
 * Holds the list of RPCEventHandler methods a message may reach by name. The singleton builds the
 * table on first access to Inst by looking up each listed name on RPCEventHandler through
 * reflection, and GetMethodInfo answers lookups from that table. A method missing from this list
 * returns null even if it exists on the handler, so a new handler needs both a method and an entry
 * here.
 */
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// RPCMethod 정의.
/// </summary>
public class RPCMethodDefinition
{
    private RPCMethodDefinition()
    {
        BuildDefinitionVars();
    }

    /// <summary>
    /// Created on the first read of Inst; later reads reuse the same instance.
    /// </summary>
    protected static RPCMethodDefinition _inst = null;
    public static RPCMethodDefinition Inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new RPCMethodDefinition();
            }
            return _inst;
        }
    }

    private Dictionary<string, MethodInfo> _methodInfoDefinitionTable = new Dictionary<string, MethodInfo>();
    private Dictionary<string, MethodInfo> MethodInfoDefinitionTable
    {
        get
        {
            return _methodInfoDefinitionTable;
        }
    }

    /// <summary>
    /// Returns null for names that are unknown or were never registered.
    /// </summary>
    public MethodInfo GetMethodInfo(string methodName)
    {
        if (MethodInfoDefinitionTable.ContainsKey(methodName) == true)
            return MethodInfoDefinitionTable[methodName];

        return null;
    }

    /// <summary>
    /// Each name must match an RPCEventHandler method exactly; the prefixes group the raid, PVP_
    /// and TW_ calls.
    /// </summary>
    private void BuildDefinitionVars()
    {
        AddDefinitionVar("RPC_Exchange_Nickname");
        AddDefinitionVar("RPC_Request_Nickname");
        AddDefinitionVar("RPC_Set_Ready");
        AddDefinitionVar("RPC_Set_Pulled");
        AddDefinitionVar("RPC_Start");
        AddDefinitionVar("RPC_Data_Sync");
        AddDefinitionVar("RPC_Game_Finish");

        AddDefinitionVar("PVP_Exchange_Nickname");
        AddDefinitionVar("PVP_Request_Nickname");
        AddDefinitionVar("PVP_Set_Ready");
        AddDefinitionVar("PVP_Set_Pulled");
        AddDefinitionVar("PVP_Start");
        AddDefinitionVar("PVP_Data_Sync");

        AddDefinitionVar("RPC_Handle_BattleEffect");

        AddDefinitionVar("RPC_Sister_Jump");
        AddDefinitionVar("RPC_Sister_Confirm");
        AddDefinitionVar("RPC_Sister_Finish");
        AddDefinitionVar("RPC_Block_Tap");
        AddDefinitionVar("RPC_SP_Activate");

        AddDefinitionVar("RPC_Leave_Opponent");

        AddDefinitionVar("TW_Exchange_Nickname");
        AddDefinitionVar("TW_Request_Nickname");
        AddDefinitionVar("TW_Ready");
        AddDefinitionVar("TW_Set_Pulled");
        AddDefinitionVar("TW_Start");

        AddDefinitionVar("TW_Handle_BattleEffect");

        AddDefinitionVar("TW_Sync");
        AddDefinitionVar("TW_Block_Tap");
        AddDefinitionVar("TW_SP_Activate");

        AddDefinitionVar("TW_Guardian_Charge");
        AddDefinitionVar("TW_Guardian_Upgrade");
        AddDefinitionVar("TW_Party_Eliminated");
        AddDefinitionVar("TW_Party_Start");
    }

    private void AddDefinitionVar(string methodName)
    {
        try
        {
            var type = typeof(RPCEventHandler);
            // Both public and non-public instance methods match. An overloaded name makes
            // GetMethod throw, which the catch logs, and the name stays unregistered.
            var methodInfo = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo == null)
            {
                UnityEngine.Debug.LogWarning(string.Format("[Method not found. Type:{0}, Method:{1}]", type.ToString(), methodName));
                return;
            }

            // A duplicate name keeps its first entry.
            if (_methodInfoDefinitionTable.ContainsKey(methodName) == false)
                _methodInfoDefinitionTable.Add(methodName, methodInfo);
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogWarning(ex.ToString());
        }
    }
}

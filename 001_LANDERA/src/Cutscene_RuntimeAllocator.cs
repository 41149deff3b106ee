/*
 * Fills the serialized object-allocator slots with the player's non-null party members in order.
 * When the party is empty it falls back to the mascot unit. Every slot left over has its
 * definition cleared and is marked hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using JaltaVan;

public class Cutscene_RuntimeAllocator : MonoBehaviour
{
    [SerializeField]
    USCustom_ObjectAllocator[] _userCharacters;

    public void Alloc()
    {
        var partys = new List<BattleUnitDefinition>();

        foreach(var def in PlayerInfo.Shared.party)
        {
            if(def != null)
            {
                partys.Add(def);
            }
        }

        // If the mascot lookup also returns null, no slot gets a definition and every slot is
        // cleared and hidden.
        if(partys.Count == 0)
        {
            var def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID);
            if(def != null)
            {
                partys.Add(def);
            }
        }

        int length = partys.Count;
        // Example: 2 members and 4 slots. Slots 0 and 1 get definitions; slots 2 and 3 get a null
        // Def and HideObject set to true. Members beyond the slot count are ignored.
        for(int i = 0 ; i < _userCharacters.Length ; i++)
        {
            if(i < length)
            {
                _userCharacters[i].Def = partys[i];
            }
            else
            {
                _userCharacters[i].Def = null;
                _userCharacters[i].HideObject = true;
            }
        }
    }
}

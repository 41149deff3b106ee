/*
 * Hands a unit definition to the serialized gacha allocator event; setting Def makes that event
 * spawn the unit instead of its plain prefab.
 */
using UnityEngine;

public class Cutscene_GachaUnitAllocator : MonoBehaviour
{
    [SerializeField]
    JaltaVan.USCustom_GachaUnitAllocator _character;

    public void Alloc(BattleUnitDefinition definition)
    {
        _character.Def = definition;
    }
}

/*
 * Assigns character definitions by index to the serialized upgrade-unit allocators, and removes
 * the slots left over when fewer definitions are passed than there are slots.
 */
using UnityEngine;

public class Cutscene_UnitAllocator : MonoBehaviour
{
    [SerializeField]
    JaltaVan.USCustom_UpgradeUnitAllocator[] _units;

    public void Alloc(params BattleCharacterDefinition[] units)
    {
        // A count mismatch is logged. If there are fewer definitions, the surplus slot objects are
        // destroyed immediately. Example: 2 definitions and 3 slots destroys slot 2 and fills
        // slots 0 and 1.
        if(units.Length != _units.Length)
        {
            Debug.LogError("unit count is not same!");
            if(units.Length < _units.Length)
            {
                for(int i = units.Length ; i < _units.Length ; i++)
                {
                    DestroyImmediate(_units[i].gameObject);
                }
            }
        }

        // Uses the smaller of the two counts, so any extra definitions are ignored.
        int length = units.Length <= _units.Length ? units.Length : _units.Length;
        for(int i = 0 ; i < length ; i++)
        {
            _units[i].CharacterDef = units[i];
        }
    }
}

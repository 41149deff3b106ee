/*
 * Sets the before and after character definitions on two allocator events. Both receive the same
 * weapon and costume definitions, and the weapon and costume default to null when omitted.
 */
using UnityEngine;

public class Cutscene_UpgradeUnitAllocator : MonoBehaviour
{
    [SerializeField]
    JaltaVan.USCustom_UpgradeUnitAllocator _prevCharacter;

    [SerializeField]
    JaltaVan.USCustom_UpgradeUnitAllocator _nextCharacter;

    public void Alloc(BattleCharacterDefinition prev_definition, BattleCharacterDefinition next_definition, BattleWeaponDefinition weapon_definition = null, CostumeDefinition costume_def = null)
    {
        _prevCharacter.CharacterDef = prev_definition;
        _prevCharacter.WeaponDef = weapon_definition;
        _prevCharacter.CostumeDef = costume_def;

        // The after slot is optional. When it is not assigned, only the before character is set
        // and next_definition is ignored.
        if(_nextCharacter != null)
        {
            _nextCharacter.CharacterDef = next_definition;
            _nextCharacter.WeaponDef = weapon_definition;
            _nextCharacter.CostumeDef = costume_def;
        }
    }
}

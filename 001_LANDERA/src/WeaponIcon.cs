/*
 * Fills a weapon icon with grade, category label, sprite and optional name and level texts, either
 * from an owned weapon or directly from its battle definition.
 */
using UnityEngine;


public class WeaponIcon : MonoBehaviour
{
    public tk2dSprite spriteWeaponIcon; 

    public tk2dSprite spriteWeaponCategoryIcon;

    public tk2dTextMesh txtGrade;

    public tk2dTextMesh txtName;

    public tk2dTextMesh txtLevel; // id card context
    public string Level
    {
        set { if (txtLevel != null) txtLevel.text = value; }
    }
    
    Vector3 _weaponOrigin;
    
    void Awake()
    {
        // Kept so every SetWeapon call passes the origin captured here rather than the sprite's
        // current position.
        _weaponOrigin = spriteWeaponIcon.transform.localPosition;
    }

    public void SetWeapon(OwnedWeaponDefinition definition)
    {
        // Baits and antique-rarity weapons show no level; the owned overload then delegates to the
        // battle definition one.
        if (definition.IsBait() || definition.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
            Level = string.Empty;
        else
            Level = definition.GetWeaponLevelString();

        SetWeapon(definition.weaponDefinition);
    }

    public void SetWeapon(BattleWeaponDefinition definition)
    {
        txtGrade.text = definition.grade.ToString();

        spriteWeaponCategoryIcon.ChangeClassLabelByWeapon(definition.category.categoryType); 
        
        spriteWeaponIcon.SetWeapon(definition, _weaponOrigin);

        if (txtName != null)
            txtName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.name);
    }
}

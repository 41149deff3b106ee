/*
 * Shows a bread's grade and its sprite taken from a supplied collection.
 */
using UnityEngine;

public class BreadIcon : MonoBehaviour {

    public tk2dSprite spriteWeaponIcon;

    public tk2dTextMesh txtGrade;
	
    public void SetBread(BreadDefinition definition, tk2dSpriteCollectionData bread_collection)
    {
        this.txtGrade.text = definition.grade.ToString();

        // A collection holding exactly one sprite named unnamed is used by index 0; otherwise the
        // sprite is looked up by the definition's textureName.
        if(bread_collection.spriteDefinitions[0].name == "unnamed" && 
            bread_collection.Count == 1)
            this.spriteWeaponIcon.SetSprite(bread_collection, 0);
        else
            this.spriteWeaponIcon.SetSprite(bread_collection, definition.textureName);
    }
}

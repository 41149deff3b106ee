/*
 * Describes a battle class: its key, class type, name, description, attack range, combat distance
 * and a linked weapon category. Parse fills these fields from a hashtable, derives the class type
 * from the key, and resolves the weapon category through UpdateDataLink, which looks it up in
 * LocalDatabase. UpdateOutsideLink reruns that lookup with the current category key, so the link
 * can be refreshed after the database changes.
 */
using System.Collections;
using System;

public class BattleClassDefinition : IKeyDefinitionData
{
    /// <summary>
    /// 캐릭터 id를 리턴함
    /// </summary>
    public string ResourceKeyname {
        get {
            if( keyname == null ) return null;
            // Takes the segment after the first underscore and uppercases it, so "cla_knight_a"
            // gives "KNIGHT". The keyname must contain an underscore, or index 1 is out of range.
            return keyname.Split( '_' )[1].ToUpper();
        }
    }

    public string keyname;
    public UnitClassType unitClassType;
    /// <summary>
    /// 클래스가 장비할 수 있는 무기-클래스의 id값
    /// </summary>
    public UnitWeaponCategory equipWeaponType;
    public string name;
    public string desc;
    public BattleWeaponCategoryDefinition weaponCategory;
    /// <summary>
    /// 클래스가 공격할 수 있는 최장거리(미터)
    /// </summary>
    public float attackRange;
    /// <summary>
    /// 전투 중 이동 최대거리.
    /// </summary>
    public float combatDistance;
    
    public override string ToString()
    {
        return string.Format( "[BClass] key:{0} name:{1} <{2}> range:{3} combat.d:{4}", keyname, name, weaponCategory.ToString(), attackRange, combatDistance );
    }

    #region IKeyDefinitionData

    public string GetDefinitionKeyName()
    {
        return keyname;
    }

    public void DisposeDefinition()
    {
        keyname = null;
        name = null;
        desc = null;
    }

    public void UpdateOutsideLink()
    {
        UpdateDataLink();
    }
    
    #endregion
    
    public void UpdateDataLink( string weapon_category_name = null )
    {
        // With no argument, reuses the key of the category that is already linked.
        if( weaponCategory != null && weapon_category_name == null ) {
            weapon_category_name = weaponCategory.keyname;
        }
        
        if( weapon_category_name == null ) return;
        
        if( Enum.IsDefined( typeof(UnitWeaponCategory), weapon_category_name) ) {
            equipWeaponType = (UnitWeaponCategory)Enum.Parse( typeof(UnitWeaponCategory), weapon_category_name );
        }else{
            // Any name that is not in the enum counts as a monster weapon.
            equipWeaponType = UnitWeaponCategory.CAT_MONSTER_WEAPON;
        }
        weaponCategory = LocalDatabase.Shared.GetDefinition<BattleWeaponCategoryDefinition>( weapon_category_name );
        if( weaponCategory == null ) {
            // A key missing from the database still yields a non-null category that carries only
            // the name.
            weaponCategory = new BattleWeaponCategoryDefinition();
            weaponCategory.keyname = weapon_category_name;
        }
    }

	public static BattleClassDefinition ParseRemote( Hashtable h )
	{
		return Parse( h );
	}
	
	public static BattleClassDefinition Parse( Hashtable h )
	{
		BattleClassDefinition result = new BattleClassDefinition();
		
		foreach( object k in h.Keys ) {
			string key = k as string;
			switch( key ) {
			case "id":
			case "key":
			    // Both id and key set the keyname; if both appear, whichever the table enumerates
			    // last wins.
			    result.keyname = (string)h[key];
                    
                if( Enum.IsDefined( typeof(UnitClassType), (string)h[key] ) ) {
                    result.unitClassType = (UnitClassType)Enum.Parse( typeof(UnitClassType), (string)h[key] );
                }else{
                    // Keys that are not UnitClassType names are treated as monster classes.
                    result.unitClassType = UnitClassType.CLA_MONSTER;
                }
				break;
			case "name":
				result.name = (string)h[key];
				break;
			case "desc":
				result.desc = (string)h[key];
				break;
			case "categoryid":
			case "weaponcategoryid":
			case "weapon_cat":
                result.UpdateDataLink( (string)h[key] );
				break;
			case "range":
				result.attackRange = (float)h[key];
				break;
			case "combatdistance":
			case "combat_distance":
				result.combatDistance = (float)h[key];
				break;
			}
		}

		return result;
	}
}

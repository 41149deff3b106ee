/*
 * Represents one weapon the player owns: its instance key, the shared BattleWeaponDefinition it
 * points to, three enchant slots with id, value, convert count and type, and a sell lock flag.
 * Parse reads these from a hashtable and resolves the weapon through LocalDatabase, so weapon
 * definitions must be loaded first. IsCriticalValue compares a slot's value with the maximum in
 * its WeaponEnchantDefinition, and GetWeaponLevelString turns those checks into a +N or +MAX
 * label. The static helpers scan PlayerInfo's owned weapons for ones that LocalNewController marks
 * as new within a class's weapon category.
 */
using System.Collections;

using CodeStage.AntiCheat.ObscuredTypes;

public class OwnedWeaponDefinition : IKeyDefinitionData
{	
    // 무기 소유 키 이름
    public string keyname;
    // 무기 데이터 정보
    public BattleWeaponDefinition weaponDefinition;
    
    #region --- 강화 관련---
    
    public string Slot1ID;
    public string Slot2ID;
    public string Slot3ID;
    
    /// <summary>
    /// Slot values use ObscuredFloat from the anti-cheat library and convert implicitly to float
    /// where they are compared.
    /// </summary>
    public ObscuredFloat Slot1Value;
    public ObscuredFloat Slot2Value;
    public ObscuredFloat Slot3Value;
    
    public int Slot1ConvertCount;
    public int Slot2ConvertCount;
    public int Slot3ConvertCount;
    
    /// <summary>
    /// These are parsed per owned weapon, but IsCriticalValue and GetWeaponLevelString read the
    /// slot types of weaponDefinition, not these.
    /// </summary>
    public EWEAPON_SLOT_TYPE Slot1Type;
    public EWEAPON_SLOT_TYPE Slot2Type;
    public EWEAPON_SLOT_TYPE Slot3Type;
    
    #endregion
    
    #region 판매잠금
    
    public bool SellLock;            // 판매시 확인창 없이 판매 가능 여부
    
    #endregion
    
    #region --- IKeyDefinitionData ---

    public string GetDefinitionKeyName()
    {
        return keyname;
    }

    public void DisposeDefinition()
    {
        keyname = null;
    }

    public void UpdateOutsideLink()
    {
        
    }

    #endregion
    #region --- 함수 ---
    
    public bool IsLegendary()
    {
        // These checks dereference weaponDefinition, which holds whatever the database lookup
        // returned during Parse.
        return weaponDefinition.IsLegendary();
    }
    
    public bool IsUpgradable()
    {
        return weaponDefinition.IsUpgradable();
    }

    public bool IsBait()
    {
        return weaponDefinition.IsBait();
    }
    
    public bool IsCriticalValue( int slotIndex )
    {
        // A slot whose weapon-defined type is EXCLUSIVE or NONE never counts as critical.
        if( slotIndex == 0 ) {
            if( weaponDefinition.Slot1Type == EWEAPON_SLOT_TYPE.EXCLUSIVE || weaponDefinition.Slot1Type == EWEAPON_SLOT_TYPE.NONE )
                return false;
        }else if( slotIndex == 1 ) {
            if( weaponDefinition.Slot2Type == EWEAPON_SLOT_TYPE.EXCLUSIVE || weaponDefinition.Slot2Type == EWEAPON_SLOT_TYPE.NONE )
                return false;
        }else if( slotIndex == 2 ){
            if( weaponDefinition.Slot3Type == EWEAPON_SLOT_TYPE.EXCLUSIVE || weaponDefinition.Slot3Type == EWEAPON_SLOT_TYPE.NONE )
                return false;
        }

        
        // An index outside 0 to 2 yields a null key, so the method returns false below.
        string weaponOptKey = slotIndex == 0? Slot1ID : 
                              slotIndex == 1? Slot2ID :
                              slotIndex == 2? Slot3ID : null;
        float convertValue = slotIndex == 0 ? Slot1Value : 
                             slotIndex == 1 ? Slot2Value : 
                             slotIndex == 2 ? Slot3Value : (ObscuredFloat)0f;
        // 슬롯 On/Off check
        if( string.IsNullOrEmpty(weaponOptKey) ) return false;
        // 최대값 초과 여부
        WeaponEnchantDefinition opt = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>( weaponOptKey );
        // The comparison is strictly greater: with convertValueMax 10, a value of 12 is critical
        // and a value of 10 is not. The enchant definition must exist for any non-empty slot id.
        return convertValue > opt.convertValueMax * 1f;
    }
    
    #endregion

	public static OwnedWeaponDefinition ParseRemote( Hashtable h )
	{
		return Parse( h );
	}

    public static OwnedWeaponDefinition
    Parse( Hashtable h )
    {
        OwnedWeaponDefinition result = new OwnedWeaponDefinition();

        // Unrecognized keys are skipped, and a slot table absent from h leaves that slot's fields
        // at their defaults.
        foreach( var key in h.Keys ) {
            switch( key as string ) {
            case "id":
            case "key":
                result.keyname = (string)h[key];
                break;
            case "weaponkey":
                result.weaponDefinition = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>((string)h[key]);
                break;
            case "sell_lock":
                // Formats the value as text before parsing, so a bool true and the string "True"
                // both parse. Anything else leaves SellLock false.
                if( !bool.TryParse(string.Format("{0}", h[key]), out result.SellLock) ) {
                    result.SellLock = false;
                }
                break;
            case "convert_slot_1":
                {
                    // Each convert_slot entry is a nested table; the three cases below differ only
                    // in which slot fields they fill.
                    Hashtable wpnOpt = h[key] as Hashtable;
                    foreach( var wpnOptKey in wpnOpt.Keys ) {
                        switch( wpnOptKey as string ) {
                        case "id":
                            // A null id becomes an empty string, which IsCriticalValue treats as
                            // the slot being off.
                            result.Slot1ID = wpnOpt[wpnOptKey] == null? string.Empty : (string)wpnOpt[wpnOptKey];
                            break;
                        case "convert_value":
                            // A null value becomes 0; otherwise the value must already be a boxed
                            // float or the cast throws.
                            result.Slot1Value = wpnOpt[wpnOptKey] == null? 0f : (float)wpnOpt[wpnOptKey];
                            break;
                        case "convert_count":
                            // The count arrives as a float and is truncated, so 2.0 becomes 2.
                            result.Slot1ConvertCount = (int)(float)wpnOpt[wpnOptKey];
                            break;
                        case "convert_type":
                            // Undefined type names leave Slot1Type at its default value.
                            if( System.Enum.IsDefined(typeof(EWEAPON_SLOT_TYPE), (string)wpnOpt[wpnOptKey]) ) {
                                result.Slot1Type = (EWEAPON_SLOT_TYPE) System.Enum.Parse(typeof(EWEAPON_SLOT_TYPE), (string)wpnOpt[wpnOptKey]);
                            }
                            break;
                        }
                    }
                }
                break;
            case "convert_slot_2":
                {
                    Hashtable wpnOpt = h[key] as Hashtable;
                    foreach( var wpnOptKey in wpnOpt.Keys ) {
                        switch( wpnOptKey as string ) {
                        case "id":
                            result.Slot2ID = wpnOpt[wpnOptKey] == null? string.Empty : (string)wpnOpt[wpnOptKey];
                            break;
                        case "convert_value":
                            result.Slot2Value = wpnOpt[wpnOptKey] == null? 0f : (float)wpnOpt[wpnOptKey];
                            break;
                        case "convert_count":
                            result.Slot2ConvertCount = (int)(float)wpnOpt[wpnOptKey];
                            break;
                        case "convert_type":
                            if( System.Enum.IsDefined(typeof(EWEAPON_SLOT_TYPE), (string)wpnOpt[wpnOptKey]) ) {
                                result.Slot2Type = (EWEAPON_SLOT_TYPE) System.Enum.Parse(typeof(EWEAPON_SLOT_TYPE), (string)wpnOpt[wpnOptKey]);
                            }
                            break;
                        }
                    }
                }
                break;
            case "convert_slot_3":
                {
                    Hashtable wpnOpt = h[key] as Hashtable;
                    foreach( var wpnOptKey in wpnOpt.Keys ) {
                        switch( wpnOptKey as string ) {
                        case "id":
                            result.Slot3ID = wpnOpt[wpnOptKey] == null? string.Empty : (string)wpnOpt[wpnOptKey];
                            break;
                        case "convert_value":
                            result.Slot3Value = wpnOpt[wpnOptKey] == null? 0f : (float)wpnOpt[wpnOptKey];
                            break;
                        case "convert_count":
                            result.Slot3ConvertCount = (int)(float)wpnOpt[wpnOptKey];
                            break;
                        case "convert_type":
                            if( System.Enum.IsDefined(typeof(EWEAPON_SLOT_TYPE), (string)wpnOpt[wpnOptKey]) ) {
                                result.Slot3Type = (EWEAPON_SLOT_TYPE) System.Enum.Parse(typeof(EWEAPON_SLOT_TYPE), (string)wpnOpt[wpnOptKey]);
                            }
                            break;
                        }
                    }
                }
                break;
            }
        }

        return result;
    }

    #region --- static ---
    
    /// <summary>
    /// 해당 클래스의 무기 카테고리에 새 무기가 있으면 true.
    /// </summary>
    public static bool HasNewWeapon( BattleClassDefinition type )
    {
        // A null class has no weapons to check.
        if( type == null ) return false;
        
        foreach( var ownWpn in PlayerInfo.Shared.ownWeapons ) {
            // Owned weapons match when their category type equals the class's weapon category
            // type; the first new match ends the scan.
            if( ownWpn.weaponDefinition.category.categoryType == type.weaponCategory.categoryType ) {
                if( LocalNewController.Shared.IsNew( LocalNewController.NewType.Weapon, ownWpn.keyname ) )
                    return true;
            }
        }

        return false;
    }
    
    public static BattleWeaponDefinition[] GetNewWeaponList( BattleClassDefinition type )
    {
        // Uses the same filter as HasNewWeapon, but collects the weapon definition of every new
        // match instead of stopping at the first.
        var result = new System.Collections.Generic.List<BattleWeaponDefinition>();
        foreach( var ownWpn in PlayerInfo.Shared.ownWeapons ) {
            if( ownWpn.weaponDefinition.category.categoryType == type.weaponCategory.categoryType ) {
                if( LocalNewController.Shared.IsNew( LocalNewController.NewType.Weapon, ownWpn.keyname ) )
                    result.Add( ownWpn.weaponDefinition );
            }
        }
        
        return result.ToArray();
    }
    
    /// <summary>
    /// +0/+1/+2 전용 처리 함수. ($value_2+$value_3 같은 스트링 만들어주는 함수 아님)
    /// </summary>    
    public string GetWeaponLevelString()
    {
        int plusCount = 0;
        for( int n = 0; n < 3; n++ ) {
            // plusCount can only grow on slots that also count toward totalCount, because
            // IsCriticalValue rejects NONE and EXCLUSIVE slots.
            if( IsCriticalValue(n) )   // 최대값 초과일때 체크
                ++plusCount;
        }
		int totalCount = 0;
		// totalCount is the number of slots the weapon definition marks as neither NONE nor
		// EXCLUSIVE, which are the only slots that can reach max.
		if(weaponDefinition.Slot1Type != EWEAPON_SLOT_TYPE.NONE)
			if(weaponDefinition.Slot1Type != EWEAPON_SLOT_TYPE.EXCLUSIVE)
				++totalCount;
		if(weaponDefinition.Slot2Type != EWEAPON_SLOT_TYPE.NONE)
			if(weaponDefinition.Slot2Type != EWEAPON_SLOT_TYPE.EXCLUSIVE)
				++totalCount;
		if(weaponDefinition.Slot3Type != EWEAPON_SLOT_TYPE.NONE)
			if(weaponDefinition.Slot3Type != EWEAPON_SLOT_TYPE.EXCLUSIVE)
				++totalCount;
		
		// With two eligible slots, both over max gives "+MAX", one gives "+1" and none gives an
		// empty string. A weapon with no eligible slots has 0 equal to 0 and also gets "+MAX".
		if( plusCount == totalCount )
			return string.Format( "+MAX");
		else if( plusCount > 0 )
			return string.Format( "+{0}", plusCount);
		
		return string.Empty;
    }
    
    #endregion
}

/*
 * Inventory-expansion entry: Init stores the owner and sets the description from the weapon or
 * ring limit increase, chosen by _dataType.
 */
using UnityEngine;

public class WeaponUI_IncreaseInventory : MonoBehaviour
{
	WeaponManageUI _owner;
	

	[SerializeField]
	tk2dTextMesh _txtDescription;
	
	public WeaponManageUI.VIEW_DATA_TYPE _dataType;
	
	public void Init( WeaponManageUI owner )
    {
		_owner = owner;
		
		if( _txtDescription != null )
		{
			// Any other _dataType value leaves the description text as it was.
			switch( _dataType )
			{
				case WeaponManageUI.VIEW_DATA_TYPE.WEAPON:
					_txtDescription.text = 
						string.Format( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_LIMIT_INC_WEAPON_ITEM_DESC" ), GlobalSettingData.Shared.WeaponLimitIncrease );
					
					break;
					
				case WeaponManageUI.VIEW_DATA_TYPE.RING:
					_txtDescription.text = 
						string.Format( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_LIMIT_INC_RING_ITEM_DESC" ), GlobalSettingData.Shared.RingLimitIncrease );
						
					break;
			}
		}
    }
	
	/// <summary>
	/// Init must run first, because _owner is only set there.
	/// </summary>
	public void OnIncreaseInventory()
	{
		_owner.HttpRequest_IncreaseInventory();
	}
}

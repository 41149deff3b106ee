/*
 * A recyclable scroll item whose only added member is a weapon view reference.
 */
using UnityEngine;

public class Recycle_WeaponUI_WeaponView : RecycleScrollItem
{
	//--------------------
	// members declaration
	//--------------------
	public WeaponUI_WeaponView weaponView;
}

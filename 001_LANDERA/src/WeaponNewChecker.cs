/*
 * Turns a set of "new" badge renderers on or off for one unit class. CheckNew finds the battle
 * class definition whose class type matches _type and asks whether that class has new weapons.
 * CheckNewRing asks about rings directly by class type.
 */
using UnityEngine;

public class WeaponNewChecker : MonoBehaviour
{
	[SerializeField] Renderer[] newIcons;
	[SerializeField] UnitClassType _type;
	public void CheckNew()
	{
		BattleClassDefinition classType = GetClassType();
		// If no class definition matches _type, the badges keep whatever state they already had.
		if(classType == null)
			return;

		foreach(var iter in newIcons){
			// new checker
			iter.enabled = OwnedWeaponDefinition.HasNewWeapon( classType );
		}
	}

	public void CheckNewRing()
	{
		foreach(var iter in newIcons)
		{
			iter.enabled = OwnedRingDefinition.HasNewRing( _type );
		}
	}

	private BattleClassDefinition GetClassType()
	{
		BattleClassDefinition[] ary = DataCaches.Get<BattleClassDefinition>();
		for(int i = 0; i < ary.Length; i++)
		{
			if(_type == ary[i].unitClassType)
				return ary[i];
		}

		return null;
	}
}

/*
 * Static extension helpers for battle and lobby UI. They convert between a battle army side and a
 * village facing direction. They set class label sprites and localized class names from a unit
 * class or weapon category. They also copy the keys of a Hashtable or string-keyed dictionary into
 * an array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class DashExtension
{
	/// <summary>
	/// Mirrors the side: the left army faces right and the right army faces left; any other side
	/// gives UNKNOWN.
	/// </summary>
	public static VillageFacedSide ToVillageFacedSide(this BattleArmySide aside)
	{
		switch (aside){
		case BattleArmySide.LEFT_SIDE:
			return VillageFacedSide.FACED_RIGHT;
		case BattleArmySide.RIGHT_SIDE:
			return VillageFacedSide.FACED_LEFT;
		default:
			return VillageFacedSide.UNKNOWN;
		}
	}
	
	/// <summary>
	/// Inverse of ToVillageFacedSide, so a LEFT_SIDE or RIGHT_SIDE value comes back unchanged after
	/// a round trip.
	/// </summary>
	public static BattleArmySide ToBattleArmySide(this VillageFacedSide vside)
	{
		switch (vside)
		{
		case VillageFacedSide.FACED_LEFT:
			return BattleArmySide.RIGHT_SIDE;
		case VillageFacedSide.FACED_RIGHT:
			return BattleArmySide.LEFT_SIDE;
		default:
			return BattleArmySide.UNKNOWN;
		}		
	}
	
	/// <summary>
	/// Builds the sprite name from the prefix plus the class name, so CLA_WIZARD gives
	/// ui_classlabel_mini_2_wizard. A class outside the six returns before SetSprite, keeping the
	/// current sprite.
	/// </summary>
	public static void ChangeClassLabelByClass(this tk2dSprite sprite, UnitClassType type)
	{
		string _spriteName = "ui_classlabel_mini_2_";
		switch(type)
		{
		case UnitClassType.CLA_ARCHER:
			_spriteName += "archer";
			break; 
		case UnitClassType.CLA_HUNTER:
			_spriteName += "hunter";
			break;			
		case UnitClassType.CLA_PALADIN:
			_spriteName += "paladin";
			break;
		case UnitClassType.CLA_PRIEST:
			_spriteName += "priest";
			break;			
		case UnitClassType.CLA_WARRIOR:
			_spriteName += "warrior";
			break;
		case UnitClassType.CLA_WIZARD:
			_spriteName += "wizard";
			break;
		default:
			return;
		}
		sprite.SetSprite(_spriteName);
	}

	/// <summary>
	/// Same class mapping with the _3_ prefix. With no default branch, SetSprite is reached for
	/// every input, and a class outside the six passes the prefix alone.
	/// </summary>
	public static void ChangeClassLabelByClassGlowed(this tk2dSprite sprite, UnitClassType type)
	{
		string _spriteName = "ui_classlabel_mini_3_";
		switch(type)
		{
		case UnitClassType.CLA_ARCHER:
			_spriteName += "archer";
			break; 
		case UnitClassType.CLA_HUNTER:
			_spriteName += "hunter";
			break;			
		case UnitClassType.CLA_PALADIN:
			_spriteName += "paladin";
			break;
		case UnitClassType.CLA_PRIEST:
			_spriteName += "priest";
			break;			
		case UnitClassType.CLA_WARRIOR:
			_spriteName += "warrior";
			break;
		case UnitClassType.CLA_WIZARD:
			_spriteName += "wizard";
			break;
		}
		sprite.SetSprite(_spriteName);
	}

	/// <summary>
	/// Maps each weapon category to the class label that matches it: bow to archer, gun to hunter,
	/// hammer to paladin, orb to priest, staff to wizard, sword to warrior. CAT_MONSTER_WEAPON and
	/// any other category add no suffix, so the prefix alone reaches SetSprite.
	/// </summary>
	public static void ChangeClassLabelByWeapon(this tk2dSprite sprite, UnitWeaponCategory type)
	{
		string _spriteName = "ui_classlabel_mini_2_";
		switch(type)
		{
		case UnitWeaponCategory.CAT_BOW:
			_spriteName += "archer";
			break; 
		case UnitWeaponCategory.CAT_GUN:
			_spriteName += "hunter";
			break;			
		case UnitWeaponCategory.CAT_HAMMER:
			_spriteName += "paladin";
			break;
		case UnitWeaponCategory.CAT_ORB:
			_spriteName += "priest";
			break;			
		case UnitWeaponCategory.CAT_STAFF:
			_spriteName += "wizard";
			break;
		case UnitWeaponCategory.CAT_SWORD:
			_spriteName += "warrior";
			break;
		case UnitWeaponCategory.CAT_MONSTER_WEAPON:
			break;
		}
		sprite.SetSprite(_spriteName);
	}

	/// <summary>
	/// Same mapping as ChangeClassLabelByWeapon, but for the larger label sprites named
	/// ui_classlabel_ plus the class.
	/// </summary>
	public static void ChangeClassBigLabelByWeapon(this tk2dSprite sprite, UnitWeaponCategory type)
	{
		string _spriteName = "ui_classlabel_";
		switch(type)
		{
		case UnitWeaponCategory.CAT_BOW:
			_spriteName += "archer";
			break; 
		case UnitWeaponCategory.CAT_GUN:
			_spriteName += "hunter";
			break;			
		case UnitWeaponCategory.CAT_HAMMER:
			_spriteName += "paladin";
			break;
		case UnitWeaponCategory.CAT_ORB:
			_spriteName += "priest";
			break;			
		case UnitWeaponCategory.CAT_STAFF:
			_spriteName += "wizard";
			break;
		case UnitWeaponCategory.CAT_SWORD:
			_spriteName += "warrior";
			break;
		case UnitWeaponCategory.CAT_MONSTER_WEAPON:
			break;
		}
		sprite.SetSprite(_spriteName);
	}

	/// <summary>
	/// Sets the localized class name; a class not listed leaves the text unchanged.
	/// </summary>
	public static void ChangeTextByClass(this tk2dTextMesh text_mesh, UnitClassType type)
	{
		switch (type)
		{
		case UnitClassType.CLA_ARCHER:
			text_mesh.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_ARCHER");
			break; 
		case UnitClassType.CLA_HUNTER:
			text_mesh.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_HUNTER");
			break;			
		case UnitClassType.CLA_PALADIN:
			text_mesh.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_PALADIN");
			break;
		case UnitClassType.CLA_PRIEST:
			text_mesh.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_PRIEST");
			break;			
		case UnitClassType.CLA_WARRIOR:
			text_mesh.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_WARRIOR");
			break;
		case UnitClassType.CLA_WIZARD:
			text_mesh.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLASS_WIZARD");
			break;
		}
	}


	/// <summary>
	/// Copies the keys into a new array sized to the key count, in the table's enumeration order.
	/// An empty table gives an empty array, and a key that is not a string makes the copy throw.
	/// </summary>
	public static string[] GetKeyArray(Hashtable h)
	{
		string[] keys = new string[h.Keys.Count];
		h.Keys.CopyTo(keys, 0);
		return keys;
	}

	/// <summary>
	/// Dictionary overload of the same copy. Its keys are already strings, so the copy has no cast
	/// to fail.
	/// </summary>
	public static string[] GetKeyArray(Dictionary<string,float> d)
	{
		string[] keys = new string[d.Keys.Count];
		d.Keys.CopyTo(keys, 0);
		return keys;
	}
}

/*
 * Handles practice-screen buttons. Start pools the practice UI, and one handler opens the practice
 * skill popup in front of the main camera. Another handler toggles legendary weapons on every
 * hero. The first press gives each hero a legendary weapon matching its key and grade; the next
 * press restores its own or default weapon. Both presses update the exclusive weapon key and swap
 * the label text.
 */
using UnityEngine;

public class PractiveButton : MonoBehaviour 
{
	[SerializeField]
	tk2dTextMesh _text;

	/// <summary>
	/// False means the next press equips legendary weapons, and true means it restores the regular
	/// ones.
	/// </summary>
	bool isEquiped;

	void Start()
	{
		ResourceManager.Shared.PoolingPracticeUI();
	}
	
	void OnPractiveSkillUI()
	{
		PassiveSkillDefinition.RefreshCollectionData();

		PracticeSkillUI psUI = PopupUIManager.Shared.CreatePopup(PopupType.PracticeSkillUI, false).GetComponent<PracticeSkillUI>();
		psUI.transform.parent = Camera.main.transform;
		// The popup is parented to the main camera and placed 5000 units in front of it.
		psUI.transform.localPosition = new Vector3(0f,0f, -5000f);
	}

	void OnEquipLegendaryWeapon()
	{
		if( isEquiped == false)
		{
			BattleUnit[] myheroUnits = BattleContext.Shared.GetHeroes();

			foreach(BattleUnit u in myheroUnits)
			{
				BattleWeaponDefinition legendWeapon = BattleWeaponDefinition.GetLegendaryWeaponKey( u.CharacterDefinition.keyname,
				                                                                       u.CharacterDefinition.Stat.grade);
				
				// Heroes without a legendary weapon for their grade keep their current weapon.
				if( legendWeapon != null)
				{
					u.WeaponDefinition = legendWeapon;
					u.unitDefinition.weaponExclusiveKey = WeaponOptionDefinition.GetFromWeaponKey(legendWeapon.keyname).keyname;
				}
			}

			if(_text != null)
				_text.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRACTICE_UNEQUIP_WEAPON");

			isEquiped = true;
		}
		else 
		{

			BattleUnit[] myheroUnits = BattleContext.Shared.GetHeroes();

			foreach(BattleUnit u in myheroUnits)
			{
				// A hero's owned weapon comes first; otherwise the character's default weapon is
				// loaded. The exclusive key becomes empty when the weapon has no option.
				if( u.OwnWeapon !=  null)
				{
					u.WeaponDefinition = u.OwnWeapon.weaponDefinition;
				}
				else 
				{
					CharacterDefaultWeaponDefinition cdw = LocalDatabase.Shared.GetDefinition<CharacterDefaultWeaponDefinition>( u.CharacterDefinition.keyname );
					u.WeaponDefinition = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>( cdw.weaponKeyname);
				}
				
				
				WeaponOptionDefinition weaponOption = WeaponOptionDefinition.GetFromWeaponKey( u.WeaponDefinition.keyname);

				if( weaponOption == null)
					u.unitDefinition.weaponExclusiveKey = string.Empty;
				else 
					u.unitDefinition.weaponExclusiveKey = weaponOption.keyname;
			}
			
			if(_text != null)
				_text.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRACTICE_EQUIP_WEAPON");

			isEquiped = false;
		}
	}

	void OnStatChangeUI()
	{

	}


}

/*
 * Renders one reward entry as a tk2d icon with optional labels. Clear hides every sprite and
 * label. SetReward then switches on only the pieces the given item type needs. It uses either a
 * fixed icon sprite name or a definition looked up by valueStr in LocalDatabase.Shared or
 * GlobalSettingData.Shared. The private helpers SetDesc, SetCount and SetStar each activate their
 * label before writing to it. SetReward hides nothing except sprIcon, so calling Clear first stops
 * elements from a previous reward staying visible.
 */
using UnityEngine;

public class VIPRewardItem : MonoBehaviour
{
	public tk2dSprite sprIcon;
	public tk2dSprite sprBread;
	public tk2dSprite sprHero;
	public tk2dSprite sprFruit;
	public tk2dSprite sprWeapon;

	public tk2dTextMesh txtDesc;
	public tk2dTextMesh txtCount;

	public tk2dSprite sprStar;
	public tk2dTextMesh txtStar;

	/// <summary>
	/// Puts the entry into its empty state; SetReward depends on this because it mostly switches
	/// elements on rather than off.
	/// </summary>
	public void Clear()
	{
		sprIcon.gameObject.SetActive(false);
		sprBread.gameObject.SetActive(false);
		sprHero.gameObject.SetActive(false);
		sprFruit.gameObject.SetActive(false);
		sprWeapon.gameObject.SetActive(false);

		txtDesc.gameObject.SetActive(false);
		txtCount.gameObject.SetActive(false);

		sprStar.gameObject.SetActive (false);
		txtStar.gameObject.SetActive (false);
	}

	/// <summary>
	/// valueStr is a lookup key used only by the hero, weapon, bread, stat-item and random-box
	/// cases. amount is shown either as a bare number (SetDesc) or as a multiplier (SetCount),
	/// depending on the type. An item type with no case here leaves sprIcon active with whatever
	/// sprite it already had.
	/// </summary>
	public void SetReward(MailData.EITEM_TYPE itemType, string valueStr, float amount)
	{
		// Shown by default; the definition-based cases below hide it again in favour of their own
		// dedicated sprite.
		sprIcon.gameObject.SetActive(true);

		switch (itemType)
		{
		case MailData.EITEM_TYPE.ITEM_JEWEL:
			sprIcon.SetSprite("ui_item_jewel_b");
			// SetDesc prints the raw amount with no prefix, e.g. 1500 becomes "1500".
			SetDesc(amount.ToString());
			break;

		case MailData.EITEM_TYPE.ITEM_HONOR:
			sprIcon.SetSprite("ui_item_common_fame_01");
			SetDesc(amount.ToString());
			break;

		case MailData.EITEM_TYPE.ITEM_GOLD:
			sprIcon.SetSprite("ui_item_gold_d");
			SetDesc(amount.ToString());
			break;

		case MailData.EITEM_TYPE.ITEM_HEART:
			sprIcon.SetSprite("ui_item_heart_b");
			SetDesc(amount.ToString());
			break;
		
		case MailData.EITEM_TYPE.ITEM_GACHA_HERO:
			sprIcon.SetSprite("ui_item_scroll_03");
			SetCount(amount);
			break;
		
		case MailData.EITEM_TYPE.ITEM_GACHA_WEAPON:
			sprIcon.SetSprite("ui_item_mini_weapon");
			SetCount(amount);
			break;

		case MailData.EITEM_TYPE.ITEM_CHOICE_HERO:
			sprIcon.SetSprite("ui_item_scroll_06");
			SetCount(amount);
			break;

		case MailData.EITEM_TYPE.ITEM_CHOICE_WEAPON:
			sprIcon.SetSprite("ui_item_common_weapon_06");
			SetCount(amount);
			break;
			
		case MailData.EITEM_TYPE.ITEM_HERO:
	
			// If valueStr is empty or names no BattleCharacterDefinition, the slot stays blank,
			// with neither icon nor text.
			sprIcon.gameObject.SetActive(false);
	
			if (string.IsNullOrEmpty(valueStr) == false)
			{
				BattleCharacterDefinition bd = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(valueStr);
	
				if (bd != null)
				{
					sprHero.gameObject.SetActive(true);

					sprHero.SetSprite(bd.FaceImageResourceName);

					SetStar(bd.grade);
				}
			}
			break;
	
		case MailData.EITEM_TYPE.ITEM_WEAPON:
	
			sprIcon.gameObject.SetActive(false);
	
			if (string.IsNullOrEmpty(valueStr) == false)
			{
				BattleWeaponDefinition wd = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(valueStr);
	
				if (wd != null)
				{
					sprWeapon.gameObject.SetActive(true);
					EtcUtils.SetWeapon(sprWeapon, wd, sprWeapon.transform.localPosition);
					SetStar(wd.grade);
				}
			}
			break;
	
		case MailData.EITEM_TYPE.ITEM_BREAD:
	
			sprIcon.gameObject.SetActive(false);
	
			if (string.IsNullOrEmpty(valueStr) == false)
			{
				BreadDefinition bd = LocalDatabase.Shared.GetDefinition<BreadDefinition>(valueStr);
	
				if (bd != null)
				{
					sprBread.gameObject.SetActive(true);
					
					sprBread.SetSprite(bd.textureName);
	
					// Bread is the only definition-based case that shows both a grade star and a
					// count.
					SetStar(bd.grade);
					SetCount(amount);
				}
			}
			break;
	
		case MailData.EITEM_TYPE.ITEM_ADDSTATITEM:
	
			sprIcon.gameObject.SetActive(false);
	
			if (string.IsNullOrEmpty(valueStr) == false)
			{
				AddStatItemDefinition ad = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(valueStr);
	
				if (ad != null)
				{
					sprFruit.gameObject.SetActive(true);
	
					sprFruit.SetSprite(ad.Texture);
	
					// Stat items show a count but no grade star.
					SetCount(amount);
				}
			}
			break;

		case MailData.EITEM_TYPE.ITEM_DUNGEONKEY:
			sprIcon.SetSprite("ui_item_common_key_01");
			SetDesc(amount.ToString());
			break;

		case MailData.EITEM_TYPE.ITEM_TICKET:
			sprIcon.SetSprite("ui_item_common_ticket_01");
			SetDesc(amount.ToString());
			break;

		case MailData.EITEM_TYPE.ITEM_RANDOMBOX:
		{
			// A table entry wins, so if RandomboxTable contains the key RANDOMBOX_MAP, the table
			// image is used instead of the map-box branch below.
			if(string.IsNullOrEmpty(valueStr) == false && GlobalSettingData.Shared.RandomboxTable.ContainsKey(valueStr) == true)
			{
				sprIcon.SetSprite(GlobalSettingData.Shared.RandomboxTable[valueStr].Image);
			} 
			else if(valueStr == "RANDOMBOX_MAP")
			{
				// Unlike the table branch, both fallbacks also move the icon vertically to suit
				// their sprite.
				sprIcon.transform.SetLocalY(-36f);
				sprIcon.SetSprite("ui_item_common_mapbox_02");
			}
			else
			{
				sprIcon.transform.SetLocalY(-21f);
				sprIcon.SetSprite("ui_item_woodbox_a_up");
			}
				
			SetCount(amount);
			break;
		}

		// These two box types and the two buff types below show only an icon; amount is not
		// displayed for them.
		case MailData.EITEM_TYPE.ITEM_RANDOMBOX_LOOTCRATE:
			sprIcon.SetSprite("ui_item_lootcrate_01");
			break;
		case MailData.EITEM_TYPE.ITEM_RANDOMBOX_MAP:
			sprIcon.SetSprite("ui_item_common_mapbox_02");
			break;

		case MailData.EITEM_TYPE.ITEM_MAP_PIECE:
			sprIcon.SetSprite("ui_item_common_map_02");
			SetDesc(amount.ToString());
			break;

		case MailData.EITEM_TYPE.ITEM_EXP_BUFF:
			sprIcon.SetSprite("ui_item_milk_d");
			break;
		case MailData.EITEM_TYPE.ITEM_POINT_BUFF:
			sprIcon.SetSprite("ui_item_starlight_a_up");
			break;

		case MailData.EITEM_TYPE.ITEM_IRON:
			sprIcon.SetSprite("ui_icon_iron_b");
			SetDesc(amount.ToString());
			break;
			
		case MailData.EITEM_TYPE.ITEM_POWDER:
			sprIcon.SetSprite("ui_icon_crystal_b_01");
			SetDesc(amount.ToString());
			break;

		case MailData.EITEM_TYPE.ITEM_PIECE:
			sprIcon.SetSprite("ui_icon_crystal_b_02");
			SetDesc(amount.ToString());
			break;

		case MailData.EITEM_TYPE.ITEM_CRYSTAL:
			sprIcon.SetSprite("ui_icon_crystal_b_03");
			SetDesc(amount.ToString());
			break;

		case MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON:
			sprIcon.SetSprite("ui_item_hammer_01");
			SetCount(amount);
			break;

		case MailData.EITEM_TYPE.ITEM_POINT:
			sprIcon.SetSprite("ui_item_mini_card");
			SetDesc(amount.ToString());
			break;
		}
	}
	
	void SetDesc(string text)
	{
		txtDesc.gameObject.SetActive(true);
		txtDesc.text = text;
	}

	void SetCount(float amount)
	{
		txtCount.gameObject.SetActive(true);
		// For example, amount 3 gives "X3" and 2.5 gives "X2.5"; the float is formatted with the
		// current culture.
		txtCount.text = string.Format("X{0}", amount);
	}

	void SetStar(int grade)
	{
		sprStar.gameObject.SetActive(true);
		txtStar.gameObject.SetActive(true);

		// Only the grade number is written; the star sprite itself stays the same for every grade.
		txtStar.text = grade.ToString();
	}
}

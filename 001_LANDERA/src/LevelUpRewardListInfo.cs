/*
 * Shows one reward entry: an icon plus either a star grade, a formatted text or a plain number.
 * Set handles only bread and gold with fixed sprites. Set2 covers every reward type, asking
 * GetImageFileName for the icon and then switching on exactly one of the star, text or numeric
 * widgets. Neither method deactivates the star or text objects, so they stay in whatever state the
 * prefab or an earlier call left them.
 */
using UnityEngine;

public class LevelUpRewardListInfo : MonoBehaviour {
	
	[SerializeField] private tk2dSprite _sprItem;
	[SerializeField] private StarSetting _star;
	[SerializeField] private tk2dTextMesh _text;	
	[SerializeField] private tk2dTextMesh _textNumeric;
	
	public void Set (NoviceSupportRewardDefinition.RewardInfo info)
	{
		if (info._type == MailData.EITEM_TYPE.ITEM_BREAD) {
			_sprItem.SetSprite ("ui_icon_bread_01(x1)");
			// For bread the reward value is the definition key whose grade sets the stars.
			BreadDefinition breadDefinition = LocalDatabase.Shared.GetDefinition<BreadDefinition> (info._value);
			_star.gameObject.SetActive(true);
			// The star row is moved next to the icon for this layout.
			_star.gameObject.transform.localPosition = new Vector3 (13f, 0, -0.1f); 
			_star.SetStar (breadDefinition.grade, StarSetting.Anchor.Center);
		} else if (info._type == MailData.EITEM_TYPE.ITEM_GOLD) {
			_sprItem.SetSprite ("ui_icon_coin_01(x1)");
			_textNumeric.gameObject.SetActive(true);
			_textNumeric.text = info._value.ToString ();
		}
	}
	
	public void Set2(NoviceSupportRewardDefinition.RewardInfo rewardInfo)
	{
		string spriteName = GetImageFileName(rewardInfo);
		// Types with no mapped sprite get null here and hide the icon entirely rather than keep an
		// earlier sprite.
		if(string.IsNullOrEmpty(spriteName))
		{
			_sprItem.gameObject.SetActive(false);
		}
		else
		{
			_sprItem.gameObject.SetActive(true);
			_sprItem.SetSprite(spriteName);
		}
		
		// For bread, hero and weapon the value is a definition key whose grade drives the stars.
		// For the exp buff the value goes into localized text, and every other type shows its raw
		// value, e.g. gold 500 shows "500".
		if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_BREAD)
		{
			BreadDefinition breadDefinition = LocalDatabase.Shared.GetDefinition<BreadDefinition>(rewardInfo._value);
			_star.gameObject.SetActive(true);
			_star.SetStar(breadDefinition.grade, StarSetting.Anchor.Center);
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_EXP_BUFF)
		{
			_text.gameObject.SetActive(true);
			// The localized format string supplies the {0} slot for the buff value.
			_text.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOVICE_REWARD_ITEM_EXP_BUFF"), rewardInfo._value);
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_HERO)
		{
			BattleCharacterDefinition charDefinition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(rewardInfo._value);
			_star.gameObject.SetActive(true);
			_star.SetStar(charDefinition.grade, StarSetting.Anchor.Center);
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_WEAPON)
		{
			BattleWeaponDefinition weaponDefinition = LocalDatabase.Shared.
				GetDefinition<BattleWeaponDefinition>(rewardInfo._value);

			_star.gameObject.SetActive(true);
			_star.SetStar(weaponDefinition.grade, StarSetting.Anchor.Center);
		}
		else
		{
			_textNumeric.gameObject.SetActive(true);
			_textNumeric.text = rewardInfo._value.ToString();
		}
	}
	
	private string GetImageFileName(NoviceSupportRewardDefinition.RewardInfo rewardInfo)
	{
		// Stays null for every type without a listed sprite, including bread, hero and weapon,
		// which are shown by their stars instead.
		string spriteName = null;
		
		if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_BREAD)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_CRYSTAL)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_DUNGEONKEY)
		{ 
			spriteName = "ui_icon_key_01(x1)";
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_EXP_BUFF)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_GACHA_HERO)
		{
			spriteName = "ui_icon_goldcontract_03(x1)";
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_GACHA_WEAPON)
		{
			spriteName = "ui_icon_weapon_02(x1)";
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_GOLD)
		{
			spriteName = "ui_icon_coin_01(x1)";
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_HEART)
		{
			spriteName = "ui_icon_heart_01(x1)";
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_HERO)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_HONOR)
		{
			spriteName = "ui_icon_famel_01(x1)";
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_IRON)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_JEWEL)
		{
			spriteName = "ui_icon_crystal_01(x1)";
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_PIECE)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_POINT_BUFF)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_POWDER)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_RANDOMBOX)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_TICKET)
		{
			spriteName = "ui_icon_ticket_01(x1)";
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_WEAPON)
		{
		}
		else if(rewardInfo._type == MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON)
		{
		}

		return spriteName;
	}
}

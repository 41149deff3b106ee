/*
 * Fills one cell of an attendance reward grid from an AttendanceData record. Set first picks the
 * reward icon, value text style and star row from the reward type. A second pass, keyed on the
 * reward value string, then decides which of the two labels shows and what it says. The same call
 * drives the checked overlay and its stamp animation, while IsDone toggles only the overlay.
 */
using UnityEngine;

public class AttendanceGrid : MonoBehaviour {
	
	[SerializeField]
	GameObject _checkedLayer;
	[SerializeField]
	tk2dSpriteAnimator _checked;
	
	[SerializeField]
	tk2dSprite _rewardIcon;
	
	[SerializeField]
	tk2dTextMesh _rewardValue;
	[SerializeField]
	tk2dTextMesh _rewardValueTxt;
	
	[SerializeField]
	StarSetting stars;

    /// <summary>
    /// Write-only; shows or hides the checked overlay without touching the stamp animation.
    /// </summary>
    public bool IsDone
    {
        set
        {
            _checkedLayer.SetActive(value);
        }

    }

	/// <summary>
	/// check shows the static overlay. animcheck also activates and plays the stamp animator; when
	/// animcheck is false, the animator is left as it was.
	/// </summary>
	public void Set(AttendanceData data, bool check, bool animcheck)
	{
		// The secondary label starts hidden. Only the EXP buff, ability buff and non-grade gacha
		// paths turn it back on.
		_rewardValueTxt.gameObject.SetActive(false);
		if(data.RewardType == AttendanceData.REWARD_TYPE.GACHA_HERO)
		{
			_rewardIcon.SetSprite("ui_icon_soldier_01");
		}
		else if(data.RewardType == AttendanceData.REWARD_TYPE.GACHA_WEAPON)
		{
			_rewardIcon.SetSprite("ui_icon_weapon_01");
		}
		else if(data.RewardType == AttendanceData.REWARD_TYPE.GOLD)
		{
			_rewardIcon.SetSprite("ui_icon_coin_01");
			_rewardValue.GetComponent<tk2dTextBoxHelper>().StyleData = FontLinker.Get().Font2105;
		}
		else if(data.RewardType == AttendanceData.REWARD_TYPE.JEWEL)
		{
			_rewardIcon.SetSprite("ui_icon_crystal_01");
			_rewardValue.GetComponent<tk2dTextBoxHelper>().StyleData = FontLinker.Get().Font2111;
		}
		else if(data.RewardType == AttendanceData.REWARD_TYPE.HEART)
		{
			_rewardIcon.SetSprite("ui_icon_heart_01");
			_rewardValue.GetComponent<tk2dTextBoxHelper>().StyleData = FontLinker.Get().Font2121;
		}
		else if(data.RewardType == AttendanceData.REWARD_TYPE.HONOR)
		{
			_rewardIcon.SetSprite("ui_icon_fame_01");
			_rewardValue.GetComponent<tk2dTextBoxHelper>().StyleData = FontLinker.Get().Font2105;
		}
		else if(data.RewardType == AttendanceData.REWARD_TYPE.POINT)
		{
			_rewardIcon.SetSprite("ui_icon_card_01");
			_rewardValue.GetComponent<tk2dTextBoxHelper>().StyleData = FontLinker.Get().Font2124;
		}
		else if(data.RewardType == AttendanceData.REWARD_TYPE.ABILITY_BUFF)
		{
			// For ability buffs the value is a definition key. The buff count written into
			// _rewardValue here is read back later as the format argument for the buff-time text,
			// so this chain must run before the second one.
			AbilityBuffDefinition ef = LocalDatabase.Shared.GetDefinition<AbilityBuffDefinition>( data.Rewardvalue );
            _rewardIcon.SetSprite(ef.MailSendImage);
			_rewardValue.text = ef.Count.ToString();
		}
		else if(data.RewardType == AttendanceData.REWARD_TYPE.BREAD)
		{
			BreadDefinition breadDef = LocalDatabase.Shared.GetDefinition<BreadDefinition>( data.Rewardvalue );
			_rewardIcon.SetSprite( LobbyUIManager.Shared.allBreadCollection, breadDef.textureName );
			_rewardIcon.scale = new Vector3(1.5f, 1.5f, 1);
			
			// Bread rewards show grade stars instead of a number. The value label is hidden, so
			// the text the final else writes into it stays invisible.
			stars.gameObject.SetActive(true);
			stars.SetStar(breadDef.grade, StarSetting.Anchor.Center);
			_rewardValue.gameObject.SetActive(false);
		}
        else if (data.RewardType == AttendanceData.REWARD_TYPE.DUNGEONKEY)
        {
            _rewardIcon.SetSprite("ui_icon_key_01");
            _rewardValue.GetComponent<tk2dTextBoxHelper>().StyleData = FontLinker.Get().Font2137;
        }
        else if (data.RewardType == AttendanceData.REWARD_TYPE.EXP_BUFF)
        {
            _rewardIcon.SetSprite("ui_icon_milk_01");

            _rewardValue.gameObject.SetActive(false);
            _rewardValueTxt.gameObject.SetActive(true);
            _rewardValueTxt.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_REWARD_ITEM_EXP_BUFF_AMOUNT" ), data.Rewardvalue );
        }
		
		// A value containing GACHA replaces the numeric label. For example, "GACHA_WEP_GRADE_4"
		// strips to "4" and shows four stars. A gacha value without GRADE shows a small scroll or
		// weapon icon at 0.6 scale with a localized name, overriding the icon chosen above.
		if( data.Rewardvalue.Contains( "GACHA" ))
		{
			_rewardValue.gameObject.SetActive(false);
			if(data.Rewardvalue.Contains( "GRADE" ))
			{
				stars.gameObject.SetActive(true);
				
				string val = data.Rewardvalue.Replace("GACHA_CHA_GRADE_", string.Empty);
				val = val.Replace("GACHA_WEP_GRADE_", string.Empty);
				stars.SetStar( int.Parse(val), StarSetting.Anchor.Center);
			}
			else
			{
				_rewardValueTxt.gameObject.SetActive(true);
				_rewardIcon.scale = new Vector3(0.6f, 0.6f, 1);
				if(data.RewardType == AttendanceData.REWARD_TYPE.GACHA_HERO )
				{
					_rewardIcon.SetSprite("ui_item_mini_scroll" );
					_rewardValueTxt.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_C_NAME");
				}
				else if(data.RewardType == AttendanceData.REWARD_TYPE.GACHA_WEAPON )
				{
					_rewardIcon.SetSprite("ui_item_mini_weapon" );
					_rewardValueTxt.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_WEP_FOR_PAYING_NAME");
				}
			}
		}
        else if (data.RewardType == AttendanceData.REWARD_TYPE.ABILITY_BUFF)
        {
            _rewardValue.gameObject.SetActive(false);
            _rewardValueTxt.gameObject.SetActive(true);
            _rewardValueTxt.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MAIL_BUFF_TIME"), _rewardValue.text);
        }
		else
		{
			// Every other case shows the raw value string, such as a gold or jewel amount, in the
			// styled label.
			_rewardValue.text = data.Rewardvalue;
		}
		
		_checkedLayer.SetActive(check);
		
		if(animcheck)
		{
			_checked.gameObject.SetActive(animcheck);
			_checked.Play();
		}
	}
}

/*
 * Draws one day's cell of an attendance reward board from an AttendanceData row. Set stores the
 * row, writes the day label and hides the optional widgets: the character face, the weapon, both
 * description texts and the star grade. UpdateContents then turns on only those the row's reward
 * type needs, choosing an icon, a text style and either an amount or the raw reward value.
 * IsChecked swaps the background and title sprites and shows the check animator, IsAchieved dims
 * the reward art, and PlayCheckAnimation plays the check animator.
 */
using UnityEngine;

public class AttendanceItem : MonoBehaviour
{
    [SerializeField]
    tk2dSlicedSprite _sprBG;
    [SerializeField]
    tk2dSlicedSprite _sprTitle;
    [SerializeField]
    tk2dSpriteAnimator _aniCheck;
    [SerializeField]
    tk2dTextMesh _txtDay;
    [SerializeField]
    tk2dSprite _sprItem;
    [SerializeField]
    tk2dClippedSprite _sprCharacter;
    [SerializeField]
    tk2dSprite _sprWeapon;
    [SerializeField]
    tk2dSprite _sprHero;
    [SerializeField]
    tk2dSprite _sprScroll;
    [SerializeField]
    tk2dTextMesh _txtDescription;
    [SerializeField]
    tk2dTextMesh _txtDescriptionNumeric;
    [SerializeField]
    StarSetting _starGrade;
    /// <summary>
    /// Every branch indexes this by the numeric value of AttendanceData.REWARD_TYPE, so its entries
    /// must follow that enum's order and cover each type that can appear.
    /// </summary>
    [SerializeField]
    tk2dTextBoxStyleData[] _styleDatas;

    /// <summary>
    /// These sprite names are looked up by name through SetSprite on the background and title
    /// sprites.
    /// </summary>
    private const string _kBG_SPR_FILENAME_CHECKED = "ui_color_01_10";
    private const string _kBG_SPR_FILENAME_UNCHECKED = "ui_color_01_05";
    private const string _kTITLE_SPR_FILENAME_CHECKED = "ui_setting_mini_itemtitle_03";
    private const string _kTITLE_SPR_FILENAME_UNCHECKED = "ui_setting_mini_itemtitle_04";

    /// <summary>
    /// The field starts false, so assigning false first leaves the prefab's own sprites and
    /// animator state as they are.
    /// </summary>
    private bool _isChecked = false;
    public bool IsChecked
    {
        get { return _isChecked; }
        set
        {
            // Assigning the same value returns early, so the sprites are swapped only on an actual
            // change.
            if (_isChecked != value)
            {
                _isChecked = value;
                if (_isChecked == true)
                {
                    _sprBG.SetSprite(_kBG_SPR_FILENAME_CHECKED);
                    _sprTitle.SetSprite(_kTITLE_SPR_FILENAME_CHECKED);
                    _aniCheck.gameObject.SetActive(true);
                }
                else
                {
                    _sprBG.SetSprite(_kBG_SPR_FILENAME_UNCHECKED);
                    _sprTitle.SetSprite(_kTITLE_SPR_FILENAME_UNCHECKED);
                    _aniCheck.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// The field is public as well as the property, and writing the field directly skips the
    /// dimming done in the setter.
    /// </summary>
    public bool _isAchieved = false;
    public bool IsAchieved
    {
        get        { return _isAchieved; }
        set
        {
            if (_isAchieved != value)
            {
                _isAchieved = value;

                if (_isAchieved == true)
                {
                    // Achieved reward art is drawn with 0.4 alpha on the item, character and
                    // weapon sprites, so all three must be assigned.
                    _sprItem.color         = new Color(1, 1, 1, 0.4f);
                    _sprCharacter.color    = new Color(1, 1, 1, 0.4f);
                    _sprWeapon.color = new Color(1, 1, 1, 0.4f);
                }
                else
                {
                    // Restores a plain white tint at full opacity.
                    _sprItem.color         = new Color(1, 1, 1, 1);
                    _sprCharacter.color    = new Color(1, 1, 1, 1);
                    _sprWeapon.color       = new Color(1, 1, 1, 1);
                }
            }
        }
    }

    private AttendanceData _definition;

    public void Set(AttendanceData definition)
    {
        // The row is kept in a field because UpdateContents reads it from there rather than taking
        // a parameter.
        _definition = definition;

        // The day number fills the localized format's first placeholder; for Day 3, the {0} slot
        // reads 3.
        _txtDay.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_RETURN_USER_DAILY_DAY_COUNT"), definition.Day);


        // Every optional widget is hidden first, so each branch below only has to turn on its own.
        _sprCharacter.gameObject.SetActive(false);
        _sprWeapon.gameObject.SetActive(false);
        _txtDescription.gameObject.SetActive(false);
        _txtDescriptionNumeric.gameObject.SetActive(false);

        _starGrade.gameObject.SetActive(false);

        UpdateContents();
    }

    private void UpdateContents()
    {
        //scroll
        if (_definition.RewardType == AttendanceData.REWARD_TYPE.GACHA_HERO)
        {
            _sprItem.SetSprite("ui_item_mini_scroll");
            // A grade code shows stars instead of text. For GACHA_CHA_GRADE_4 the prefix is
            // removed and 4 is parsed and passed to SetStar. A suffix that isn't an integer makes
            // int.Parse throw.
            if (_definition.Rewardvalue.Contains("GACHA_CHA_GRADE_") == true)
            {
                int l_grade = int.Parse(_definition.Rewardvalue.Replace("GACHA_CHA_GRADE_", string.Empty));
                _starGrade.gameObject.SetActive(true);
                _starGrade.SetStar(l_grade, StarSetting.Anchor.Center);

                // When a hero sprite is wired up, it replaces the scroll icon; otherwise the
                // scroll stays next to the stars.
                if (_sprHero != null)
                {
                    _sprItem.gameObject.SetActive(false);
                    _sprHero.gameObject.SetActive(true);
                }
            }
            else
            {
                _txtDescription.gameObject.SetActive(true);
                _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

                // The count is shown only above 1. An amount of 3 uses the amount format with the
                // name and 3, while 0 or 1 shows the bare name.
                if (_definition.RewardAmount != 0 && _definition.RewardAmount > 1)
                {
                    _txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NEW_USER_DAILY_REWARD_AMOUNT"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_C_NAME"), _definition.RewardAmount);
                }
                else
                {
                    _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_C_NAME");
                }
            }
        }
        //heart
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.HEART)
        {
            // Hearts use the numeric text rather than the description text.
            _sprItem.SetSprite("ui_item_mini_heart");

            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

            // Numeric rewards show RewardAmount when it is nonzero, and otherwise the raw
            // Rewardvalue string. For example, amount 0 with value 50 shows 50.
            if (_definition.RewardAmount != 0)
            {
                _txtDescriptionNumeric.text = _definition.RewardAmount.ToString();
            }
            else
            {
                _txtDescriptionNumeric.text = _definition.Rewardvalue;
            }
        }
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.DUNGEONKEY)
        {
            // Keys follow the same amount-or-value rule as hearts.
            _sprItem.SetSprite("ui_item_mini_key");

            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

            if (_definition.RewardAmount != 0)
            {
                _txtDescriptionNumeric.text = _definition.RewardAmount.ToString();
            }
            else
            {
                _txtDescriptionNumeric.text = _definition.Rewardvalue;
            }
        }
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.HONOR)
        {
            // Honor also uses the numeric text and the amount-or-value rule.
            _sprItem.SetSprite("ui_item_mini_fame");
            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];


            if (_definition.RewardAmount != 0)
            {
                _txtDescriptionNumeric.text = _definition.RewardAmount.ToString();
            }
            else
            {
                _txtDescriptionNumeric.text = _definition.Rewardvalue;
            }
        }
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.GOLD)
        {
            // Gold works the same way as honor, with its own icon.
            _sprItem.SetSprite("ui_item_mini_gold");
            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

            if (_definition.RewardAmount != 0)
            {
                _txtDescriptionNumeric.text = _definition.RewardAmount.ToString();
            }
            else
            {
                _txtDescriptionNumeric.text = _definition.Rewardvalue;
            }
        }
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.EXP_BUFF)
        {
            // The buff always goes through the amount format, filled with RewardAmount, or with
            // Rewardvalue when the amount is 0.
            _sprItem.SetSprite("ui_item_mini_milk");
            _txtDescription.gameObject.SetActive(true);
            _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

            if (_definition.RewardAmount != 0)
            {
                _txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_EXP_BUFF_AMOUNT"), _definition.RewardAmount);
            }
            else
            {
                _txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_EXP_BUFF_AMOUNT"), _definition.Rewardvalue);
            }
        }
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.JEWEL)
        {
            // Jewels follow the numeric amount-or-value rule.
            _sprItem.SetSprite("ui_item_mini_jewel");
            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

            if (_definition.RewardAmount != 0)
            {
                _txtDescriptionNumeric.text = _definition.RewardAmount.ToString();
            }
            else
            {
                _txtDescriptionNumeric.text = _definition.Rewardvalue;
            }
        }
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.GACHA_WEAPON)
        {
            _sprItem.SetSprite("ui_item_mini_weapon");
            // Weapon gacha codes work like the hero ones, using the GACHA_WEP_GRADE_ prefix, but
            // the weapon icon stays visible next to the stars.
            if (_definition.Rewardvalue.Contains("GACHA_WEP_GRADE_") == true)
            {
                _starGrade.gameObject.SetActive(true);
                _starGrade.SetStar(int.Parse(_definition.Rewardvalue.Replace("GACHA_WEP_GRADE_", string.Empty)), StarSetting.Anchor.Center);
            }
            else
            {
                _txtDescription.gameObject.SetActive(true);
                _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

                // Same rule as the hero gacha: the count appears only when the amount is above 1.
                if (_definition.RewardAmount != 0 && _definition.RewardAmount > 1)
                {
                    _txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NEW_USER_DAILY_REWARD_AMOUNT"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_WEP_FOR_PAYING_NAME"), _definition.RewardAmount);
                }
                else
                {
                    _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_WEP_FOR_PAYING_NAME");
                }
            }
        }
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.BREAD)
        {
            // Rewardvalue is used as the bread ID. The definition's texture name picks the icon
            // from the lobby's bread collection, and its name is the localization key for the
            // text.
            BreadDefinition l_def = LocalDatabase.Shared.GetDefinition<BreadDefinition>(_definition.Rewardvalue);
            
            _sprItem.SetSprite(LobbyUIManager.Shared.allBreadCollection,l_def.textureName);
            // Bread icons are drawn at 3x scale on x and y.
            _sprItem.scale = new Vector3(3, 3, 1);
            _txtDescription.gameObject.SetActive(true);
            _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

            if (_definition.RewardAmount != 0 && _definition.RewardAmount > 1)
            {
                _txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NEW_USER_DAILY_REWARD_AMOUNT"),
                    TextLocaleDefinition.GetCurrentLocaleText(l_def.name), _definition.RewardAmount);
            }
            else
            {
                _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText(l_def.name);
            }
        }
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.HERO)
        {
            // Hero rewards replace the item icon with the character's face from the shared face
            // collection.
            _sprItem.gameObject.SetActive(false);

            // Rewardvalue is used as the character definition ID, and its name is the localization
            // key for the text.
            BattleCharacterDefinition l_def = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(_definition.Rewardvalue);
            _sprCharacter.gameObject.SetActive(true);
            _sprCharacter.SetSprite(ResourceManager.Shared.AllFaceCollection, l_def.FaceImageResourceName);
            _txtDescription.gameObject.SetActive(true);
            _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            
            // The count is shown only above 1, as in the other named rewards.
            if (_definition.RewardAmount != 0 && _definition.RewardAmount > 1)
            {
                _txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NEW_USER_DAILY_REWARD_AMOUNT"),
                    TextLocaleDefinition.GetCurrentLocaleText(l_def.name), _definition.RewardAmount);
            }
            else
            {
                _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText(l_def.name);
            }
        }
        //weapon
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.WEAPON)
        {
            // Weapon rewards hide the item icon as well and draw the weapon sprite instead.
            _sprItem.gameObject.SetActive(false);

            // Rewardvalue is used as the weapon definition ID, and EtcUtils.SetWeapon draws it on
            // the weapon sprite with the given offset.
            BattleWeaponDefinition l_def = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(_definition.Rewardvalue);

            _sprWeapon.gameObject.SetActive(true);
            EtcUtils.SetWeapon(_sprWeapon, l_def, new Vector3(0, 0, -0.1f));

            _txtDescription.gameObject.SetActive(true);
            _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

            if (_definition.RewardAmount != 0 && _definition.RewardAmount > 1)
            {
                _txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NEW_USER_DAILY_REWARD_AMOUNT"),
                    TextLocaleDefinition.GetCurrentLocaleText(l_def.name), _definition.RewardAmount);
            }
            else
            {
                _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText(l_def.name);
            }
        }
        else if (_definition.RewardType == AttendanceData.REWARD_TYPE.POINT)
        {
            // Points show a card icon and follow the numeric amount-or-value rule.
            _sprItem.SetSprite("ui_item_mini_card");
            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];

            if (_definition.RewardAmount != 0)
            {
                _txtDescriptionNumeric.text = _definition.RewardAmount.ToString();
            }
            else
            {
                _txtDescriptionNumeric.text = _definition.Rewardvalue;
            }
        }
    }

    public void PlayCheckAnimation()
    {
        // The animator's object is made visible only when IsChecked becomes true.
        _aniCheck.Play();
    }
}

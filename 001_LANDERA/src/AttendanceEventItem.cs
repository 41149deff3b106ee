/*
 * Shows one day of an attendance reward list. Set stores the day's AttendanceEventData, writes the
 * localized day label and hides the optional reward views, then UpdateContents picks the icon, art
 * and text for the reward type. IsChecked swaps the background and title sprites and shows the
 * check mark frozen on its last frame, while PlayCheckAnimation replays that mark from the start.
 * IsAchieved dims the reward art to 40% alpha.
 */
using UnityEngine;

public class AttendanceEventItem : MonoBehaviour
{
    /// <summary>
    /// Sprite names that the IsChecked setter swaps between for the checked and unchecked
    /// background and title.
    /// </summary>
    private const string _kBG_SPR_FILENAME_CHECKED = "ui_color_01_10";
    private const string _kBG_SPR_FILENAME_UNCHECKED = "ui_color_01_05";
    private const string _kTITLE_SPR_FILENAME_CHECKED = "ui_setting_mini_itemtitle_03";
    private const string _kTITLE_SPR_FILENAME_UNCHECKED = "ui_setting_mini_itemtitle_04";
    
    [SerializeField] private tk2dSlicedSprite _sprBG;
    [SerializeField] private tk2dSlicedSprite _sprTitle;
    [SerializeField] private tk2dSpriteAnimator _aniCheck;
    [SerializeField] private tk2dTextMesh _txtDay;
    [SerializeField] private tk2dSprite _sprItem;
    [SerializeField] private tk2dClippedSprite _sprCharacter;
    [SerializeField] private tk2dSprite _sprWeapon;
    [SerializeField] private tk2dSprite _sprHero;
    [SerializeField] private tk2dSprite _sprScroll;
    [SerializeField] private tk2dTextMesh _txtDescription;
    [SerializeField] private tk2dTextMesh _txtDescriptionNumeric;
    [SerializeField] private StarSetting _starGrade;
    /// <summary>
    /// Indexed by the integer value of RewardType, so it needs an entry at every reward type's
    /// index that UpdateContents styles; a shorter array throws IndexOutOfRangeException.
    /// </summary>
    [SerializeField] private tk2dTextBoxStyleData[] _styleDatas;
    private bool _isChecked;
    /// <summary>
    /// Writing this field directly skips the tint update that the IsAchieved setter performs.
    /// </summary>
    public bool _isAchieved;
    
    private AttendanceEventData _definition;
    
    public bool IsChecked
    {
        get
        {
            return _isChecked;
        }

        set
        {
            // Assigning the current value does nothing. Because the field starts false, setting
            // false on a fresh item leaves the sprites as they were authored.
            if (_isChecked != value)
            {
                _isChecked = value;
                if (_isChecked)
                {
                    _sprBG.SetSprite(_kBG_SPR_FILENAME_CHECKED);
                    _sprTitle.SetSprite(_kTITLE_SPR_FILENAME_CHECKED);
                    _aniCheck.gameObject.SetActive(true);
                    // Jumps to the final frame of the current clip and disables the animator, so
                    // the check appears already completed without playing. PlayCheckAnimation
                    // re-enables it.
                    _aniCheck.SetFrame(_aniCheck.CurrentClip.frames.Length - 1);
                    _aniCheck.enabled = false;
                    // Returning here skips the unchecked branch below.
                    return;
                }
                _sprBG.SetSprite(_kBG_SPR_FILENAME_UNCHECKED);
                _sprTitle.SetSprite(_kTITLE_SPR_FILENAME_UNCHECKED);
                _aniCheck.gameObject.SetActive(false);
            }
        }
    }

    public bool IsAchieved
    {
        get
        {
            return this._isAchieved;
        }

        set
        {
            if (this._isAchieved != value)
            {
                this._isAchieved = value;
                
                if (this._isAchieved)
                {
                    // Only the item, character and weapon sprites are dimmed; _sprHero and
                    // _sprScroll keep their color.
                    _sprItem.color = new Color(1f, 1f, 1f, 0.4f);
                    _sprCharacter.color = new Color(1f, 1f, 1f, 0.4f);
                    _sprWeapon.color = new Color(1f, 1f, 1f, 0.4f);
                    return;
                }
                
                _sprItem.color = new Color(1f, 1f, 1f, 1f);
                _sprCharacter.color = new Color(1f, 1f, 1f, 1f);
                _sprWeapon.color = new Color(1f, 1f, 1f, 1f);
            }
        }
    }

    /// <summary>
    /// Set deactivates the character, weapon, both description texts and the star grade, so only
    /// the views chosen in UpdateContents show. It does not re-enable _sprItem, hide _sprHero or
    /// _sprScroll, or reset _sprItem.scale, so those keep whatever state an earlier Set left.
    /// </summary>
    public void Set(AttendanceEventData definition)
    {
        _definition = definition;
        // The localized format string receives Day as its first argument.
        _txtDay.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_RETURN_USER_DAILY_DAY_COUNT"), definition.Day);
        
        _sprCharacter.gameObject.SetActive(false);
        _sprWeapon.gameObject.SetActive(false);
        _txtDescription.gameObject.SetActive(false);
        _txtDescriptionNumeric.gameObject.SetActive(false);
        _starGrade.gameObject.SetActive(false);

        UpdateContents();
    }
    
    /// <summary>
    /// Branches on RewardType through an else-if chain. A type with no branch leaves only the day
    /// label and any views that were already active.
    /// </summary>
    private void UpdateContents()
    {
        // 무료 뽑기 스크롤
        if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.GACHA_HERO)
        {
            _sprItem.SetSprite("ui_item_mini_scroll");
            
            if (_definition.Rewardvalue.Contains("GACHA_CHA_GRADE_")) // 무료 영웅뽑기 스크롤인 경우..
            {
                // For example, "GACHA_CHA_GRADE_3" becomes "3" once the prefix is removed, which
                // shows three centered stars. A remainder that is not an integer makes int.Parse
                // throw FormatException.
                int grade = int.Parse(_definition.Rewardvalue.Replace("GACHA_CHA_GRADE_", string.Empty));

                _starGrade.gameObject.SetActive(true);
                _starGrade.SetStar(grade, StarSetting.Anchor.Center);

                // 업데이트된 이벤트 아이템과 같이 영웅 이미지 오버레이...
                if (_sprHero != null)
                {
                    // When hero art is assigned, it replaces the scroll icon; the scroll overlay
                    // appears only if it is assigned too.
                    _sprItem.gameObject.SetActive(false);
                    _sprHero.gameObject.SetActive(true);

                    if (_sprScroll != null)
                    {
                        _sprScroll.gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                // Any other gacha value shows the localized name and not the grade stars, and the
                // raw value is not displayed.
                _txtDescription.gameObject.SetActive(true);
                _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
                _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_C_NAME");
            }
            
        }
        
        // 하트
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.HEART)
        {
            _sprItem.SetSprite("ui_item_mini_heart");
            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            // Heart, honor, gold, jewel and point rewards all show Rewardvalue verbatim in the
            // numeric text, each with its own icon.
            _txtDescriptionNumeric.text = _definition.Rewardvalue;
        }
        
        // 명예
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.HONOR)
        {
            _sprItem.SetSprite("ui_item_mini_fame");
            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            _txtDescriptionNumeric.text = _definition.Rewardvalue;
        }
        
        // 골드
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.GOLD)
        {
            _sprItem.SetSprite("ui_item_mini_gold");
            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            _txtDescriptionNumeric.text = _definition.Rewardvalue;
        }
        
        // 경험치 보너스(밀크)
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.EXP_BUFF)
        {
            _sprItem.SetSprite("ui_item_mini_milk");
            _txtDescription.gameObject.SetActive(true);
            _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            // Rewardvalue is inserted into the localized format string rather than shown on its
            // own.
            _txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_EXP_BUFF_AMOUNT"), _definition.Rewardvalue);
        }
        
        // 보석
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.JEWEL)
        {
            _sprItem.SetSprite("ui_item_mini_jewel");
            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            _txtDescriptionNumeric.text = _definition.Rewardvalue;
        }
        
        // 무료 뽑기 무기
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.GACHA_WEAPON)
        {
            _sprItem.SetSprite("ui_item_mini_weapon");
            
            if (_definition.Rewardvalue.Contains("GACHA_WEP_GRADE_"))
            {
                _starGrade.gameObject.SetActive(true);
                
                // Same prefix stripping as the hero gacha: "GACHA_WEP_GRADE_4" yields four stars,
                // and a non-integer remainder throws.
                int grade = int.Parse(_definition.Rewardvalue.Replace("GACHA_WEP_GRADE_", string.Empty));
                _starGrade.SetStar(grade, StarSetting.Anchor.Center);
            }
            else
            {
                _txtDescription.gameObject.SetActive(true);
                _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
                _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_WEP_FOR_PAYING_NAME");
            }
        }
        
        // 빵
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.BREAD)
        {
            // Rewardvalue is the key for looking up the bread definition, which supplies both the
            // sprite name in the shared bread collection and the locale key for the name.
            BreadDefinition breadDef = LocalDatabase.Shared.GetDefinition<BreadDefinition>(_definition.Rewardvalue);
            _sprItem.SetSprite(LobbyUIManager.Shared.allBreadCollection, breadDef.textureName);
            // The tripled scale stays on _sprItem after this call.
            _sprItem.scale = new Vector3(3, 3, 1);
            _txtDescription.gameObject.SetActive(true);
            _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText(breadDef.name);
        }
        
        // 영웅(캐릭터)
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.HERO)
        {
            // The item icon is replaced by the hero's face from the shared face collection, which
            // is looked up through the character definition keyed by Rewardvalue.
            _sprItem.gameObject.SetActive(false);
            
            BattleCharacterDefinition charDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(_definition.Rewardvalue);

            _sprCharacter.gameObject.SetActive(true);
            _sprCharacter.SetSprite(ResourceManager.Shared.AllFaceCollection, charDef.FaceImageResourceName);
            _txtDescription.gameObject.SetActive(true);
            _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText(charDef.name);
        }
        
        // 무기
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.WEAPON)
        {
            // As with heroes, the generic icon is hidden, and the weapon sprite is filled from the
            // definition keyed by Rewardvalue.
            _sprItem.gameObject.SetActive(false);

            BattleWeaponDefinition weaponDef = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(_definition.Rewardvalue);

            _sprWeapon.gameObject.SetActive(true);
            // The weapon sprite is set through EtcUtils.SetWeapon with an offset of z = -0.1.
            EtcUtils.SetWeapon(_sprWeapon, weaponDef, new Vector3(0, 0, -0.1f));
            _txtDescription.gameObject.SetActive(true);
            _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            _txtDescription.text = TextLocaleDefinition.GetCurrentLocaleText(weaponDef.name);
        }
        
        // 포인트
        else if (_definition.RewardType == AttendanceEventData.REWARD_TYPE.POINT)
        {
            _sprItem.SetSprite("ui_item_mini_card");
            _txtDescriptionNumeric.gameObject.SetActive(true);
            _txtDescriptionNumeric.GetComponent<tk2dTextBoxHelper>().StyleData = _styleDatas[(int)_definition.RewardType];
            _txtDescriptionNumeric.text = _definition.Rewardvalue;
        }
    }

    /// <summary>
    /// Re-enables the animator that the IsChecked setter disabled, resets it to the first frame and
    /// plays the clip from the beginning.
    /// </summary>
    public void PlayCheckAnimation()
    {
        _aniCheck.enabled = true;
        _aniCheck.StopAndResetFrame();
        _aniCheck.Play();
    }

    public float GetItemWidth()
    {
        // Reads the sliced sprite on this object and triples its x dimension. For example, a
        // dimension of 40 returns 120.
        return GetComponent<tk2dSlicedSprite>().dimensions.x * 3.0f;
    }
}

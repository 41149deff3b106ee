/*
 * Drives one selectable unit card in a party selection list. Set fills the card from a unit
 * definition and decides whether the unit is the player's own or a friend's leader unit. It then
 * shows a lock overlay for a banned class, a friend cooldown or a soul-region use, and Update
 * keeps the friend cooldown countdown live. BtnSelected moves the unit into or out of the
 * manager's three-slot preset, applies the preset and asks the manager to refresh. SetLayer and
 * SetForceInfo only change which sprites and layers are visible, and the pointer handlers forward
 * to the manager.
 */
using System;
using UnityEngine;

public class PartySelectUIUnitInfo : MonoBehaviour
{
    [SerializeField]
    tk2dUIItem _btn;
    [SerializeField]
    tk2dUIUpDownButton _updownBtn;
    [SerializeField]
    tk2dSlicedSprite _spUpButton;
    [SerializeField]
    tk2dSlicedSprite _spDownButton;
    [SerializeField]
    tk2dSlicedSprite _spLock;
    [SerializeField]
    GameObject _soulResetButton;

    [System.NonSerialized]
    public PartySelectUI _manager;

    //Infos
    [SerializeField]
    GameObject _skillLayer;
    [SerializeField]
    GameObject _weaponLayer;
    [SerializeField]
    GameObject _ringLayer;
    [SerializeField]
    SimpleUnitinfo _unitInfo;
    [SerializeField]
    SimpleSkillInfo _blockSkillInfo;
    [SerializeField]
    SimpleSkillInfo _specialSkillInfo;
    [SerializeField]
    tk2dBaseSprite _sprWeapon;
    [SerializeField]
    tk2dSprite _sprWeaponStar;
    [SerializeField]
    tk2dTextMesh _txtWeaponGrade;
    [SerializeField]
    tk2dClippedSprite _sprRing;
    [SerializeField]
    tk2dSprite _sprRingStar;
    [SerializeField]
    tk2dTextMesh _txtRingGrade;

    //Status
    [SerializeField]
    tk2dSprite _sprFrame;
    [SerializeField]
    tk2dSlicedSprite _sprSelectedBG;

    [SerializeField]
    tk2dUIToggleButton _toggleBtn;
    [SerializeField]
    tk2dSlicedSprite _sprLockLayer;
    [SerializeField]
    tk2dTextMesh _txtLockTitle;
    [SerializeField]
    tk2dTextMesh _txtRemainTimeValue;

    [SerializeField]
    GameObject _goName;
    [SerializeField]
    DynamicText _fontName;
    [SerializeField]
    tk2dTextMesh _txtName;

    ELAYER_TYPE _layerType;

    public enum InfoType
    {
        Unit,
        Friend,
        FriendRecommend,
        Helper,
    }
    /// <summary>
    /// Only Set changes this value, and it keeps its previous value when no branch in Set matches.
    /// </summary>
    InfoType _type = InfoType.Unit;

    public BattleUnitDefinition _unitDefinition;
    /// <summary>
    /// Stays null until Set matches the unit key against a friend's leader unit.
    /// </summary>
    private FriendData friendData = null;
    private bool isSelected = false;
    /// <summary>
    /// Setting the property also updates the toggle visual and disables the up/down button while
    /// selected, so callers should use it rather than the field.
    /// </summary>
    public bool IsSelected
    {
        get { return isSelected; }
        set 
        { 
            isSelected = value;
            _toggleBtn.IsOn = isSelected;

            if( _updownBtn != null )
            {
                _updownBtn.enabled = !isSelected;
            }
        }
    }
    public enum ELAYER_TYPE
    {
        PARTY,
        DUNGEON,
        SOUL,
        SECRET,
    }

    /// <summary>
    /// Own units with no friendData always count as usable. A friend unit becomes usable once its
    /// remaining accompany time is zero or less.
    /// </summary>
    public bool IsFriendAndUsable()
    {
        if (friendData != null)
        {
            if (friendData.AccompanyRemainTime > 0)
            {
                return false;
            }
        }
        return true;
    }

    void Update()
    {
        // The countdown only ticks while the remaining-time text is visible, and Set turns that
        // text on for a friend on cooldown.
        if (this.friendData != null && this._txtRemainTimeValue.gameObject.activeSelf == true)
        {
            // A negative remaining time hides the overlay, while exactly zero still formats as
            // 00:00:00.
            if (this.friendData.AccompanyRemainTime < 0)
            {
                this._sprLockLayer.gameObject.SetActive(false);
            }
            else
            {
                // For example, 3725 seconds gives 01:02:05. Hours exclude whole days, so 90000
                // seconds shows 01:00:00.
                TimeSpan time = TimeSpan.FromSeconds(this.friendData.AccompanyRemainTime);
                string timeString = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
                this._txtRemainTimeValue.text = timeString;
            }
        }
    }

    public void Reload()
    {
        // _unitDefinition must already be set, because its key name drives the fresh lookup before
        // Set runs again.
        this._unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(this._unitDefinition.GetDefinitionKeyName());

        this.Set(this._unitDefinition);
    }

    /// <summary>
    /// _manager must be assigned first, because the Unit branch and the SOUL check both read it.
    /// The method ends by clearing the selection, so every card starts unselected after Set.
    /// </summary>
    public void Set( BattleUnitDefinition definition)
    {
        this._unitDefinition = definition;
        _unitInfo.Set(definition);
        _blockSkillInfo.InitBlock(definition);


        // The default frame is swapped for the nospecial variant only when the unit has no normal
        // passive and its character grade is below 3. For example, grade 2 without a passive gets
        // nospecial, while grade 3 keeps the default.
        this._sprFrame.SetSprite("ui_iconframe_01-06");
        if (string.IsNullOrEmpty(definition.normalPassiveKey) == false)
        {
            PassiveSkillDefinition skillDef = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(definition.normalPassiveKey);
            this._specialSkillInfo.Init(skillDef);
        }
        else
        {
            this._specialSkillInfo.IsActive = false;

            if (definition.character.grade < 3)
            {
                this._sprFrame.SetSprite("ui_iconframe_01-06_nospecial");
            }
        }

        // The weapon and ring widgets may be unassigned, and each block is skipped when its
        // references are missing. A weapon is shown only when the unit does not use the default
        // weapon and has a Weapon.
        if (_sprWeapon != null && _txtWeaponGrade != null)
        {
            if (definition.useDefaultWeapon == false && definition.Weapon != null)
            {
                this._sprWeapon.gameObject.SetActive(true);
                this._sprWeaponStar.gameObject.SetActive(true);
                this._txtWeaponGrade.gameObject.SetActive(true);

                EtcUtils.SetWeapon(this._sprWeapon, definition.Weapon, new Vector3(0, 1.5f, -10));
                this._txtWeaponGrade.text = definition.Weapon.grade.ToString();
            }
            else
            {
                this._sprWeapon.gameObject.SetActive(false);
                this._sprWeaponStar.gameObject.SetActive(false);
                this._txtWeaponGrade.gameObject.SetActive(false);
            }

        }
        if (_sprRing != null && _txtRingGrade != null && _sprRingStar !=null)
        {
            if (definition.Ring != null)
            {
                this._sprRing.gameObject.SetActive(true);
                this._sprRingStar.gameObject.SetActive(true);
                this._txtRingGrade.gameObject.SetActive(true);

                this._sprRing.SetSprite(definition.Ring.textureName);
                this._txtRingGrade.text = definition.Ring.grade.ToString();
            }
            else
            {
                this._sprRing.gameObject.SetActive(false);
                this._sprRingStar.gameObject.SetActive(false);
                this._txtRingGrade.gameObject.SetActive(false);
            }
        }

        // A key the local database does not know is treated as a friend's leader unit. The friend
        // list is searched first and the recommended list second, so a match in the recommended
        // list overrides a friend-list match.
        BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(definition.key);

        if (def == null)
        {
            foreach (var item in PlayerInfo.Shared.friendList)
            {
                if (definition.key == item.LeaderUnit.key)
                {
                    friendData = item;
                    _type = InfoType.Friend;
                    break;
                }
            }
            foreach (var item in PlayerInfo.Shared.recommendIngamefriendList)
            {
                if (definition.key == item.LeaderUnit.key)
                {
                    friendData = item;
                    _type = InfoType.FriendRecommend;
                    break;
                }
            }
        }
        else
        {
            _type = InfoType.Unit;
        }

        _goName.SetActive(false);
        // The overlay alpha is reset to 179/255, about 70 percent, on every Set before any branch
        // shows the overlay.
        _sprLockLayer.color = new Color(_sprLockLayer.color.r, _sprLockLayer.color.g, _sprLockLayer.color.b, 179.0f/255.0f);
        switch (_type)
        {
            case InfoType.Unit:
                this._txtRemainTimeValue.gameObject.SetActive(false);
                _goName.SetActive(false);
                // Own units are locked only when a stage definition is set and that stage bans the
                // unit's battle class.
                if (_manager._stageDefinition != null)
                {
                    if (_manager._stageDefinition.BannedClasses.Contains(definition.character.battleClass.unitClassType))
                    {
                        _txtLockTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_FIRENDS_ACCOMPANY_NOTYET");
                        _sprLockLayer.gameObject.SetActive(true);
                    }
                    else
                    {
                        _sprLockLayer.gameObject.SetActive(false);
                    }

                }
                else
                {
                    _sprLockLayer.gameObject.SetActive(false);
                }
                break;
            case InfoType.Friend:
            case InfoType.FriendRecommend:
            case InfoType.Helper:
                {
                    _sprSelectedBG.SetSprite("ui_list_btn_A_03_click(green)");

                    // The friend ID is first truncated to 90 pixels in the hidden text mesh. The
                    // result is then copied into the dynamic font text that is actually displayed.
                    _txtName.gameObject.SetActive(true);
                    KyUtil.tk2dTextDetruncationByPixelWidth(friendData.ID, this._txtName, 90);
                    _fontName.Text = _txtName.text;
                    _txtName.gameObject.SetActive(false);
                    _goName.SetActive(true);

                    if (_type == InfoType.FriendRecommend)
                    {
                        _sprLockLayer.color = new Color(_sprLockLayer.color.r, _sprLockLayer.color.g, _sprLockLayer.color.b, 179.0f/255.0f);
                    }

                    // A positive cooldown locks the card and shows the countdown, and for a
                    // recommended friend the name is also hidden under the lock.
                    if (this.friendData.AccompanyRemainTime > 0.0f)
                    {
                        _sprLockLayer.gameObject.SetActive(true);
                        if (_type == InfoType.FriendRecommend)
                        {
                            _goName.SetActive(false);
                        }
                        _txtLockTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_FIRENDS_ACCOMPANY_COOLTIME");
                        TimeSpan time = TimeSpan.FromSeconds(this.friendData.AccompanyRemainTime);
                        _txtRemainTimeValue.gameObject.SetActive(true);
                        string timeString = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
                        this._txtRemainTimeValue.text = timeString;
                    }
                }
                break;
        }

        // In soul mode, a lockDate in the future overrides any earlier lock with the used-hero
        // message and hides the countdown. Otherwise the overlay is hidden even if a cooldown had
        // turned it on.
        if (this._manager._type == PartySelectUI.UIType.SOUL)
        {
            if (definition.lockDate > DateTime.UtcNow)
            {
                _txtLockTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_SOUL_REGION_USED_HERO");
                this._txtRemainTimeValue.gameObject.SetActive(false);
                _sprLockLayer.gameObject.SetActive(true);
            }
            else
            {
                _sprLockLayer.gameObject.SetActive(false);
            }
        }

        IsSelected = false;
    }

    void BtnSelected()
    {
        // Clicks are ignored while the manager reports that an item is hovering.
        if (this._manager.IsItemHovering == true)
            return;

        if (IsSelected == false)
        {
            // Only the first three preset slots are used, and the unit goes into the first empty
            // one. For example, with slots [A, empty, empty] it lands in slot 1.
            for (int i = 0; i < 3; ++i)
            {
                if (string.IsNullOrEmpty(this._manager._preset.PartyIDList[i]))
                {
                    if (this._manager._type == PartySelectUI.UIType.DUNGEON)
                    {
                        // In dungeon mode only one friend unit may join. If this unit is not in
                        // the local database and a friend ID is already recorded, the loop stops
                        // without placing it.
                        BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(this._unitDefinition.key);

                        if (def == null && string.IsNullOrEmpty(StageSelectUIManager.friendID) == false)
                        {
                            break;
                        }
                        // The friend ID is taken from whichever list has a leader with this key,
                        // and the recommended list is checked last.
                        foreach (var item in PlayerInfo.Shared.friendList)
                        {
                            if (item.LeaderUnit.key == this._unitDefinition.key)
                            {
                                StageSelectUIManager.friendID = item.ID;
                            }
                        }
                        foreach (var item in PlayerInfo.Shared.recommendIngamefriendList)
                        {
                            if (item.LeaderUnit.key == this._unitDefinition.key)
                            {
                                StageSelectUIManager.friendID = item.ID;
                            }
                        }
                    }
                    this._manager._preset.PartyIDList[i] = this._unitDefinition.key;
                    IsSelected = true;
                    this._manager._preset.Apply();
                    this._manager.UpdatePartyInfo(false);
                    break;
                }
            }

            // If the card is still unselected, no slot was taken, because all three were full or
            // the friend limit blocked it. That reason picks the notice text.
            if (IsSelected == false)
            {
                BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(this._unitDefinition.key);
                if (this._manager._type == PartySelectUI.UIType.DUNGEON && def == null && string.IsNullOrEmpty(StageSelectUIManager.friendID) == false)
                {
                    SimpleNotice.Show(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIEND_SELECT_FULL"));
                }
                else
                {
                    SimpleNotice.Show(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PARTY_SELECT_FULL"));
                }
            }
        }
        else
        {
            // The manager can veto removal of this character. In that case the toggle is forced
            // back on and the preset stays unchanged.
            if (_manager.CheckTutoWhenPopUnit(_unitDefinition.characterKey) == true)
            {
                _toggleBtn.IsOn = true;
                return;
            }
            for (int i = 0; i < 3; ++i)
            {
                if (this._manager._preset.PartyIDList[i] == this._unitDefinition.key)
                {
                    // Removing a friend unit in dungeon mode clears the recorded friend ID, so
                    // another friend can be chosen.
                    if (this._manager._type == PartySelectUI.UIType.DUNGEON)
                    {
                        BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(this._unitDefinition.key);

                        if (def == null)
                        {
                            StageSelectUIManager.friendID = string.Empty;
                        }
                    }
                    this._manager._preset.PartyIDList[i] = string.Empty;
                    IsSelected = false;
                    this._manager._preset.Apply();
                    this._manager.UpdatePartyInfo(false);
                    break;
                }
            }
        }

        // Re-syncing the toggle makes a blocked add or remove still show the real selection state.
        _toggleBtn.IsOn = IsSelected;
    }


    /// <summary>
    /// Opens the soul reset popup with this unit's definition and this card. UnlockReset only hides
    /// the overlay and leaves lockDate unchanged.
    /// </summary>
    void BtnReset()
    {
        var instance = PopupUIManager.Shared.CreatePopup(PopupType.SoulUnitReset, true);
        SoulUnitReset resetBox = instance.GetComponent<SoulUnitReset>();
        resetBox.Set(this._unitDefinition, this);
    }

    public void UnlockReset()
    {
        _sprLockLayer.gameObject.SetActive(false);
    }

    /// <summary>
    /// On a character key match, this card registers itself with its SimpleTargetFinder component,
    /// which must be present.
    /// </summary>
    public bool FindCharacter(string characterKey)
    {
        if (this._unitDefinition.character.keyname == characterKey)
        {
            SimpleTargetFinder find = base.GetComponent<SimpleTargetFinder>();
            find.Add();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Matches only cards that are currently selected and whose battle class equals classType.
    /// </summary>
    public bool FindSelectedClass(UnitClassType classType)
    {
        if (IsSelected == true && this._unitDefinition.character.battleClass.unitClassType == classType)
        {
            SimpleTargetFinder find = base.GetComponent<SimpleTargetFinder>();

            find.Add();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Picks the up, down and lock sprites for each layer, and PARTY falls to the default case.
    /// Only SOUL shows the soul reset button.
    /// </summary>
    public void SetLayer(ELAYER_TYPE type)
    {
        this._layerType = type;

        string normalSprite = null;
        string pressSprite = null;
        string lockSprite = null;
        bool soulSetting = false;
        switch (type)
        {
            case ELAYER_TYPE.SOUL:
                normalSprite = "ui_list_btn_A_03_02_unclick";
                pressSprite = "ui_list_btn_A_03_click(mint)";
                lockSprite = "ui_color_07_04";
                soulSetting = true;
                break;
            case ELAYER_TYPE.DUNGEON:
                normalSprite = "ui_list_btn_A_03_02_unclick";
                pressSprite = "ui_list_btn_A_03_click(blue)";
                lockSprite = "ui_color_07_03";
                break;
            case ELAYER_TYPE.SECRET:
                normalSprite = "ui_list_btn_A_03_02_unclick";
                pressSprite = "ui_list_btn_A_03_click(cobalt)";
                lockSprite = "ui_color_07_03";
                break;
            default:
                normalSprite = "ui_list_btn_A_03_unclick";
                pressSprite = "ui_list_btn_A_03_click(blue)";
                lockSprite = "ui_color_07_02";
                break;
        }


        _spUpButton.SetSprite(normalSprite);
        _spDownButton.SetSprite(pressSprite);
        _spLock.SetSprite(lockSprite);
        _soulResetButton.SetActive(soulSetting);
    }

    public void SetForceInfo(PartySelectUI.UnitInfoType infoType)
    {
        // If any of the three layers is unassigned, nothing changes. Otherwise at most one layer
        // is shown, and an unlisted type hides all three.
        if (_skillLayer == null || _weaponLayer == null || _ringLayer == null)
            return;

        switch (infoType)
        {
            case PartySelectUI.UnitInfoType.SKILL:
                _skillLayer.SetActive(true);
                _weaponLayer.SetActive(false);
                _ringLayer.SetActive(false);
                break;
            case PartySelectUI.UnitInfoType.WEAPON:
                _skillLayer.SetActive(false);
                _weaponLayer.SetActive(true);
                _ringLayer.SetActive(false);
                break;
            case PartySelectUI.UnitInfoType.RING:
                _skillLayer.SetActive(false);
                _weaponLayer.SetActive(false);
                _ringLayer.SetActive(true);
                break;
            default:
                _skillLayer.SetActive(false);
                _weaponLayer.SetActive(false);
                _ringLayer.SetActive(false);
                break;
        }
    }

    #region on mouse actions

    public void OnClickDown()
    {
        this._manager.OnUnitClickDown(this);
    }

    public void OnClickUp()
    {
        this._manager.OnUnitClickUp(this);
    }

    /// <summary>
    /// After the manager handles the release, the toggle is restored to the stored selection.
    /// </summary>
    public void OnClickRelease()
    {
        this._manager.OnUnitClickRelease(this);
        _toggleBtn.IsOn = isSelected;
    }

    /// <summary>
    /// Unlike the click handlers, hover does nothing when no manager has been assigned yet.
    /// </summary>
    public void OnMouseOver()
    {
        if (_manager != null)
        {
            this._manager.OnUnitHover(this);
        }
    }

    #endregion

    /// <summary>
    /// The tooltip anchor is the name object's position shifted 600 units along negative z. The
    /// origin is returned when no name object is assigned.
    /// </summary>
    public Vector3 GetTooltipPos()
    {
        if (_goName != null)
        {
            return _goName.transform.position - new Vector3(0, 0, 600);
        }

        return Vector3.zero;
    }
}

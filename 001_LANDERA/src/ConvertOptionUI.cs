/*
 * Shows one convert-option slot of an owned weapon or ring. The caller picks a Set overload, which
 * stores the definition, the slot index and the size flag; every helper then reads these
 * properties, so Set must run before any of them. Weapons go either to the bait path or to the
 * slot path, which reads the slot tuple, picks a frame and fills the type label, critical marker
 * and description. Rings read their entry in OptionSub and fill the rank label instead of the
 * critical marker. Update ticks the scrolling description every frame.
 */
using System;
using UnityEngine;

public class ConvertOptionUI : MonoBehaviour
{
    /// <summary>
    /// Style assets that the code swaps onto text boxes by category. Weapon and ring categories in
    /// the same position reuse the same asset, and the bait description uses the same layout as the
    /// stat description.
    /// </summary>
    [SerializeField] private tk2dTextBoxStyleData _1824;
    [SerializeField] private tk2dTextBoxStyleData _1825;
    [SerializeField] private tk2dTextBoxStyleData _1826;
    [SerializeField] private tk2dTextBoxStyleData _1833;
    [SerializeField] private tk2dTextBoxStyleData _1411;
    [SerializeField] private tk2dTextBoxStyleData _1827;
    [SerializeField] private tk2dTextBoxStyleData _1412;
    [SerializeField] private tk2dTextBoxStyleData _1818;
    [SerializeField] private tk2dTextBoxStyleData _1806;
    [SerializeField] private tk2dTextBoxStyleData _1808;
    [SerializeField] private tk2dTextBoxStyleData _1626;
    
    [SerializeField] private tk2dTextMesh _textConvertType;
    [SerializeField] private MovingText _textConvertDesc;
    [SerializeField] private tk2dTextMesh _textSpecial;
    [SerializeField] private tk2dTextMesh _textGrade;
    [SerializeField] private tk2dTextMesh _textRank;

    /// <summary>
    /// Of the normal, legend and disable frame layers, the three frame methods below leave exactly
    /// one active. The critical and rank layers are toggled separately by category.
    /// </summary>
    [SerializeField] private GameObject _criticalLayer;
    [SerializeField] private GameObject _legendLayer;
    [SerializeField] private GameObject _normalLayer;
    [SerializeField] private GameObject _disableLayer;
    [SerializeField] private GameObject _rankLayer;
    
    /// <summary>
    /// Only the definition for the current path is assigned. The other keeps whatever an earlier
    /// Set call left in it.
    /// </summary>
    private OwnedWeaponDefinition OwnedWeaponDef { get; set; }
    private OwnedRingDefinition OwnedRingDef { get; set; }

    /// <summary>
    /// Zero-based slot index. For weapons it selects Slot1, Slot2 or Slot3; for rings it indexes
    /// OptionSub directly, so it must be within that collection.
    /// </summary>
    private int SlotIndex { get; set; }

    /// <summary>
    /// When true, the description box keeps its existing style, length, position and anchor, and
    /// only its text is replaced.
    /// </summary>
    private bool _ignoreDescSize = false;


    void Update()
    {
        // MovingText is advanced only from here, by the frame delta, so its scrolling stops while
        // this component is disabled.
        if (_textConvertDesc != null)
            _textConvertDesc.AdvanceTime(Time.deltaTime);
    }

    public void Set(OwnedWeaponDefinition def, int index, bool ignoreDescSize = false)
    {
        OwnedWeaponDef = def;
        SlotIndex = index;
        _ignoreDescSize = ignoreDescSize;
        // Bait weapons are checked first because they never show convert stats. They show only a
        // sell or dismantle note.
        if (def.IsBait())
        {
            SetBaitData();
        }
        else
        {
            SetSlotData();
        }
    }

    public void Set(OwnedRingDefinition def, int index, bool ignoreDescSize = false)
    {
        OwnedRingDef = def;
        SlotIndex = index;
        _ignoreDescSize = ignoreDescSize;
        SetRingData();
    }

    private void SetSlotData()
    {
        // Both text meshes are required, and without them the slot is left untouched. The frame
        // methods called below dereference them without a check.
        if (_textConvertDesc == null || _textConvertType == null)
            return;
        
        _textConvertType.gameObject.SetActive(true);
        _textConvertDesc.gameObject.SetActive(true);
        
        EWEAPON_SLOT_TYPE type;    
        string id;
        float value;
        
        GetSlotDatas(out type, out id, out value);
        
        // Legendary and upgradable weapons both get the legend frame. This frame is set before the
        // type switch, and the NONE case then replaces it with the disabled frame.
        if (OwnedWeaponDef.IsLegendary() || OwnedWeaponDef.IsUpgradable())
        {
            SetLegendaryWeaponSlot();
        }
        else
        {
            SetNormalWeaponSlot();
        }
        
        switch (type)
        {
        case EWEAPON_SLOT_TYPE.ATTACK:
        case EWEAPON_SLOT_TYPE.DEFENSE:
        case EWEAPON_SLOT_TYPE.UTILITY:
            // The critical marker is shown only for the three stat categories. EXCLUSIVE and NONE
            // hide it.
            if (_criticalLayer != null)
                _criticalLayer.SetActive(true);
            // Critical state is looked up per slot index, not per weapon.
            var isCritical = OwnedWeaponDef.IsCriticalValue(SlotIndex);
            SetWeaponConvertType(type);
            SetCritical(isCritical);
            SetConvertDesc(type, id, value);
            break;
        case EWEAPON_SLOT_TYPE.EXCLUSIVE:
            if (_criticalLayer != null)
                _criticalLayer.SetActive(false);
            SetWeaponConvertType(type);
            SetConvertDesc(type, id, value);
            break;
        case EWEAPON_SLOT_TYPE.NONE:
            if (_criticalLayer != null)
                _criticalLayer.SetActive(false);
            // An empty slot hides the type label through the disabled frame, and the description
            // then shows the unlock requirement.
            SetDisableWeaponSlot();
            SetConvertDesc(type, id, value);
            break;
        }
    }

    private void SetBaitData()
    {
        if (_textConvertDesc == null || _textConvertType == null)
            return;
        
        if (_criticalLayer != null)
            _criticalLayer.SetActive(false);

        // Only the first slot of a bait weapon carries the note. Slots 1 and up are disabled, and
        // both text meshes are hidden.
        if (SlotIndex > 0)
        {
            SetDisableWeaponSlot();
            
            _textConvertType.gameObject.SetActive(false);
            _textConvertDesc.gameObject.SetActive(false);
        }
        else
        {
            _textConvertType.gameObject.SetActive(true);
            _textConvertDesc.gameObject.SetActive(true);

            if (!_ignoreDescSize)
            {
                // Same layout as a stat description: style _1806, width 300, x of 10, anchored
                // left.
                _textConvertDesc.TextStyleData = _1806;
                _textConvertDesc.Length = 300;
                _textConvertDesc.transform.SetLocalX(10);
                _textConvertDesc.Anchor = TextAnchor.MiddleLeft;
            }
            
            // Gold bait gets the sell header, while iron and crystal share the dismantle header
            // with different descriptions. Any other bait type leaves the earlier texts in place.
            switch (OwnedWeaponDef.weaponDefinition.baitType)
            {
                case EWEAPON_BAIT_TYPE.GOLD:
                    _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_SELL");
                    _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_SELL_DESC");
                    break;
                case EWEAPON_BAIT_TYPE.IRON:
                    _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_DISMANTLE");
                    _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_IRON_DESC");
                    break;
                case EWEAPON_BAIT_TYPE.CRYSTAL:
                    _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_DISMANTLE");
                    _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_CRYSTAL_DESC");
                    break;
            }
        }
    }

    private void SetRingData()
    {
        if (_textConvertDesc == null || _textConvertType == null)
            return;
        
        _textConvertType.gameObject.SetActive(true);
        _textConvertDesc.gameObject.SetActive(true);
                
        // An empty option ID marks a ring slot that is not open yet. It gets the disabled frame
        // and a needed-grade note, with no rank.
        if (string.IsNullOrEmpty(OwnedRingDef.OptionSub[SlotIndex].ID))
        {
            if (_rankLayer != null)
                _rankLayer.SetActive(false);
            
            SetDisableWeaponSlot();
            SetConvertDesc_Ring(null, 0.0f);
        }
        else
        {
            RingOptionDefinition def = OwnedRingDef.OptionSub[SlotIndex].GetOptionDefinition();
            
            // The frame follows the ring's rarity, unlike weapons, where upgradable also counts.
            if (OwnedRingDef.IsLegendary())
            {
                SetLegendaryWeaponSlot();
            }
            else
            {
                SetNormalWeaponSlot();
            }
            
            float value = (float)OwnedRingDef.OptionSub[SlotIndex].Value;

            // With no option definition, the frame set above stays, but the label and description
            // keep their earlier contents.
            if (def == null)
            {
                return;
            }
                
            switch (def.optionCategory)
            {
            case RING_OPTION_CATEGORY.ATTACK:
            case RING_OPTION_CATEGORY.DEFENSE:
            case RING_OPTION_CATEGORY.UTILITY:
                if (_rankLayer != null)
                    _rankLayer.SetActive(true);
                
                if (_textRank != null)
                {
                    // The rank label gets _1411 only for grade BEST and _1626 for every other
                    // grade.
                    _textRank.text = OwnedRingDef.OptionSub[SlotIndex].GetOptionGradeText();
                    if (OwnedRingDef.OptionSub[SlotIndex].GetOptionGrade() == RING_OPTION_GRADE_TYPE.BEST)
                        _textRank.GetComponent<tk2dTextBoxHelper>().StyleData = _1411;
                    else
                        _textRank.GetComponent<tk2dTextBoxHelper>().StyleData = _1626;
                }
                
                SetRingConvertType(def.optionCategory);
                SetConvertDesc_Ring(def, value);
                break;
            case RING_OPTION_CATEGORY.RARE:
                // Rare options have no rank, so the rank layer is hidden while the type label and
                // value are still shown.
                if (_rankLayer != null)
                    _rankLayer.SetActive(false);
                
                SetRingConvertType(def.optionCategory);
                SetConvertDesc_Ring(def, value);
                break;
            case RING_OPTION_CATEGORY.NONE:
                if (_rankLayer != null)
                    _rankLayer.SetActive(false);
                
                SetDisableWeaponSlot();
                SetConvertDesc_Ring(def, value);
                break;
            }
        }
    }
    
    /// <summary>
    /// Normal frame: the type label is visible and only the normal layer is on.
    /// </summary>
    private void SetNormalWeaponSlot()
    {
        _textConvertType.gameObject.SetActive(true);
        _legendLayer.SetActive(false);
        _disableLayer.SetActive(false);
        _normalLayer.SetActive(true);
    }

    private void SetLegendaryWeaponSlot()
    {
        _textConvertType.gameObject.SetActive(true);
        _normalLayer.SetActive(false);
        _disableLayer.SetActive(false);
        _legendLayer.SetActive(true);
    }
    
    /// <summary>
    /// Disabled frame: the type label is hidden together with the normal and legend layers.
    /// </summary>
    private void SetDisableWeaponSlot()
    {
        _textConvertType.gameObject.SetActive(false);
        _normalLayer.SetActive(false);
        _legendLayer.SetActive(false);
        _disableLayer.SetActive(true);
    }

    /// <summary>
    /// Each known slot type gets its own style and a locale key from
    /// BattleWeaponDefinition.GetTextData. Any other type hides the label.
    /// </summary>
    private void SetWeaponConvertType(EWEAPON_SLOT_TYPE type)
    {
        switch (type)
        {
        case EWEAPON_SLOT_TYPE.ATTACK:
            _textConvertType.GetComponent<tk2dTextBoxHelper>().StyleData = _1824;
            _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
            break;
        case EWEAPON_SLOT_TYPE.DEFENSE:
            _textConvertType.GetComponent<tk2dTextBoxHelper>().StyleData = _1825;
            _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
            break;
        case EWEAPON_SLOT_TYPE.UTILITY:
            _textConvertType.GetComponent<tk2dTextBoxHelper>().StyleData = _1826;
            _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
            break;
        case EWEAPON_SLOT_TYPE.EXCLUSIVE:
            _textConvertType.GetComponent<tk2dTextBoxHelper>().StyleData = _1833;
            _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
            break;
        default:
            _textConvertType.gameObject.SetActive(false);
            break;
        }
    }

    /// <summary>
    /// Mirrors SetWeaponConvertType for ring categories, with RARE taking the same style as
    /// EXCLUSIVE. Unknown categories hide the label.
    /// </summary>
    private void SetRingConvertType(RING_OPTION_CATEGORY type)
    {
        switch (type)
        {
        case RING_OPTION_CATEGORY.ATTACK:
            _textConvertType.GetComponent<tk2dTextBoxHelper>().StyleData = _1824;
            _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText(RingOptionDefinition.GetTextData(type));
            break;
        case RING_OPTION_CATEGORY.DEFENSE:
            _textConvertType.GetComponent<tk2dTextBoxHelper>().StyleData = _1825;
            _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText(RingOptionDefinition.GetTextData(type));
            break;
        case RING_OPTION_CATEGORY.UTILITY:
            _textConvertType.GetComponent<tk2dTextBoxHelper>().StyleData = _1826;
            _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText(RingOptionDefinition.GetTextData(type));
            break;
        case RING_OPTION_CATEGORY.RARE:
            _textConvertType.GetComponent<tk2dTextBoxHelper>().StyleData = _1833;
            _textConvertType.text = TextLocaleDefinition.GetCurrentLocaleText(RingOptionDefinition.GetTextData(type));
            break;
        default:
            _textConvertType.gameObject.SetActive(false);
            break;
        }
    }

    private void SetCritical(bool isCritical)
    {
        // Returns only when the critical layer is missing. Both text meshes are then used without
        // a null check.
        if (_criticalLayer == null)
            return;
        
        // Critical slots show "+1" with _1411 and _1827. Other slots show "-" with _1412 and
        // _1818.
        if (isCritical)
        {
            _textSpecial.GetComponent<tk2dTextBoxHelper>().StyleData = _1411;
            _textGrade.GetComponent<tk2dTextBoxHelper>().StyleData = _1827;
            _textGrade.text = "+1";
        }
        else
        {
            _textSpecial.GetComponent<tk2dTextBoxHelper>().StyleData = _1412;
            _textGrade.GetComponent<tk2dTextBoxHelper>().StyleData = _1818;
            _textGrade.text = "-";
        }
    }

    private void SetConvertDesc(EWEAPON_SLOT_TYPE type, string id, float value)
    {
        // An antique weapon with no slot ID gets an empty description whatever the type, and no
        // layout is applied.
        if (string.IsNullOrEmpty(id) && OwnedWeaponDef.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
        {
            _textConvertDesc.Text = string.Empty;
            return;
        }

        switch (type)
        {
        case EWEAPON_SLOT_TYPE.NONE:
            if (!_ignoreDescSize)
            {
                // Requirement layout: style _1808, width 500, centred at x 0. Any layout set by an
                // earlier call is replaced.
                _textConvertDesc.TextStyleData = _1808;
                _textConvertDesc.Length = 500;
                _textConvertDesc.transform.SetLocalX(0);
                _textConvertDesc.Anchor = TextAnchor.MiddleCenter;
            }
            
            // Index 1 shows the level-3 requirement. Index 2 shows the level-5 or the exceed-5
            // text, decided by the base weaponDefinition's legendary flag rather than the owned
            // weapon's. Other indexes keep the previous text.
            if (SlotIndex == 1)
                _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_3");
            else if (SlotIndex == 2)
            {
                if (OwnedWeaponDef.weaponDefinition.IsLegendary())
                {
                    _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_EXCEED_5");
                }
                else
                {
                    _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_5");
                }
            }
                
            break;
        case EWEAPON_SLOT_TYPE.ATTACK:
        case EWEAPON_SLOT_TYPE.DEFENSE:
        case EWEAPON_SLOT_TYPE.UTILITY:
            if (!_ignoreDescSize)
            {
                _textConvertDesc.TextStyleData = _1806;
                _textConvertDesc.Length = 300;
                _textConvertDesc.transform.SetLocalX(10);
                _textConvertDesc.Anchor = TextAnchor.MiddleLeft;
            }
            if (!string.IsNullOrEmpty(id))
            {
                // The ID resolves to an enchant definition, whose dspFormat key supplies the
                // format with one placeholder for the value.
                WeaponEnchantDefinition def = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(id);
                string s = def.convertTarget.ToString();
                // Targets whose enum name contains "RATIO" hold fractions and are shown as
                // percentages. For example, 0.15 × 100 formats as 15, while a flat target with 12
                // stays 12.
                float ratio = s.Contains("RATIO") ? 100 : 1;
                _textConvertDesc.Text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(def.dspFormat), value * ratio);
            }
            else
            {
                // A stat slot with no ID yet shows the not-yet text instead of a value.
                _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NOTYET");
            }
            break;
        case EWEAPON_SLOT_TYPE.EXCLUSIVE:
            if (!_ignoreDescSize)
            {
                // Exclusive options use a wider, further-right box: style _1833, width 380, x of
                // 55, anchored left.
                _textConvertDesc.TextStyleData = _1833;
                _textConvertDesc.Length = 380;
                _textConvertDesc.transform.SetLocalX(55);
                _textConvertDesc.Anchor = TextAnchor.MiddleLeft;
            }
            if (!string.IsNullOrEmpty(id))
            {
                WeaponOptionDefinition def = LocalDatabase.Shared.GetDefinition<WeaponOptionDefinition>(id);
                // The exclusive option's format text is shown as it stands, with no value
                // inserted.
                _textConvertDesc.Text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(def.DspFormat));
            }
            else
            {
                _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NOTYET");
            }
            break;
        }
    }

    private void SetConvertDesc_Ring(RingOptionDefinition def, float value)
    {
        // A null definition means an unopened ring slot. Index 0 needs grade 2, index 1 needs
        // grade 3 and any higher index needs grade 5.
        if (def == null)
        {
            if (!_ignoreDescSize)
            {
                _textConvertDesc.TextStyleData = _1808;
                _textConvertDesc.Length = 500;
                _textConvertDesc.transform.SetLocalX(0);
                _textConvertDesc.Anchor = TextAnchor.MiddleCenter;
            }
            
            if (SlotIndex == 0)
                _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_NEED_GRADE_2");
            else if (SlotIndex == 1)
                _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_NEED_GRADE_3");
            else
                _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_NEED_GRADE_5");
        }
        else
        {
            switch (def.optionCategory)
            {
            // Empty and unknown categories show the needed-grade note instead of a value.
            case RING_OPTION_CATEGORY.NONE:
            default:
                {
                    if (!_ignoreDescSize)
                    {
                        _textConvertDesc.TextStyleData = _1808;
                        _textConvertDesc.Length = 500;
                        _textConvertDesc.transform.SetLocalX(0);
                        _textConvertDesc.Anchor = TextAnchor.MiddleCenter;
                    }
                    
                    if (SlotIndex == 0)
                        _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_NEED_GRADE_2");
                    else if (SlotIndex == 1)
                        _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_NEED_GRADE_3");
                    else
                        _textConvertDesc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_NEED_GRADE_5");
                }
                break;
            case RING_OPTION_CATEGORY.ATTACK:
            case RING_OPTION_CATEGORY.DEFENSE:
            case RING_OPTION_CATEGORY.UTILITY:
            case RING_OPTION_CATEGORY.RARE:
                if (!_ignoreDescSize)
                {
                    _textConvertDesc.TextStyleData = _1806;
                    _textConvertDesc.Length = 300;
                    _textConvertDesc.transform.SetLocalX(10);
                    _textConvertDesc.Anchor = TextAnchor.MiddleLeft;
                }
                
                // The option's name serves as the locale key of the format string.
                // RingOptionDefinition.GetValueText renders the value according to the option
                // type.
                _textConvertDesc.Text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(def.name), RingOptionDefinition.GetValueText(def.optionType, value));
                break;
            }
        }
    }

    /// <summary>
    /// Index 0 reads Slot1 and index 1 reads Slot2. Every other index, negative ones included,
    /// falls through to Slot3.
    /// </summary>
    private void GetSlotDatas(out EWEAPON_SLOT_TYPE type, out string id, out float value)
    {
        if (SlotIndex == 0)
        {
            type = OwnedWeaponDef.Slot1Type;
            id = OwnedWeaponDef.Slot1ID;
            value = OwnedWeaponDef.Slot1Value;
        }
        else if (SlotIndex == 1)
        {
            type = OwnedWeaponDef.Slot2Type;
            id = OwnedWeaponDef.Slot2ID;
            value = OwnedWeaponDef.Slot2Value;
        }
        else
        {
            type = OwnedWeaponDef.Slot3Type;
            id = OwnedWeaponDef.Slot3ID;
            value = OwnedWeaponDef.Slot3Value;
        }
    }
}

/*
 * Shows one reward slot for a stage. Set hides every reward group, then turns on the one that
 * matches the reward type and fills its icon and text. Gold, jewel, honor, powder, piece, crystal,
 * iron and map all reuse the gold group with a different sprite and the amount. Weapon and bread
 * show a grade range read from the stage definition. SetRaid and SetManacar fill the class icons
 * and the weapon grade range, and Update scrolls the add-stat item text while that group is
 * visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardInfo : MonoBehaviour
{
    // 보상 종류 : 이미지
    [SerializeField]
    private GameObject _goHeroReward;
    [SerializeField]
    private GameObject _goGoldReward;
    [SerializeField]
    private GameObject _goGradeReward;
    [SerializeField]
    private GameObject _goAddStatItemReward;
    [SerializeField]
    private GameObject _goRandomboxReward;
    [SerializeField]
    private GameObject _goLock;

    // 보상 종류 : 텍스트
    [SerializeField]
    private tk2dTextMesh _txtRewardType;
    [SerializeField]
    private tk2dTextMesh _txtHeroRewardDesc;
    [SerializeField]
    private tk2dTextMesh _txtGoldRewardValue;
    [SerializeField]
    private tk2dSprite _sprGoldReward; // 골드보상 icon
    [SerializeField]
    private tk2dTextMesh _txtGradeRewardValue;
    [SerializeField]
    private tk2dSprite _sprGradeReward; // GradeReward icon
    [SerializeField]
    private tk2dTextMesh _txtRandomboxRewardValue;
    [SerializeField]
    private tk2dSprite _sprRandomboxReward; // RandomboxReward icon

    /// <summary>
    /// Per-class icons. SetRaid indexes up to three of them, while SetManacar walks however many
    /// there are.
    /// </summary>
    [SerializeField]
    private List<tk2dSprite> _sprIcons;
    [SerializeField]
    private tk2dSprite _allClassIcon;
    [SerializeField]
    private tk2dTextMesh _txtWeaponValue;

	// 상태이상약
	[SerializeField]
	private tk2dSprite _sprAddStatItem;
	[SerializeField]
	private tk2dTextMesh _txtAddStatItem;
	[SerializeField]
	private MovingText  addStatItemContainer;

    private void Start() { }
    /// <summary>
    /// Advances the MovingText by the smoothed frame time only while the add-stat group is active,
    /// so the scroll pauses while another reward type is shown.
    /// </summary>
    private void Update()
    {
        // 아이템 보상 이미지 흐르기
        if((_goAddStatItemReward != null) && _goAddStatItemReward.activeSelf && (addStatItemContainer != null))
        {
            addStatItemContainer.AdvanceTime(Time.smoothDeltaTime);
        }
    }
    public void Set(StageDefinition definition, EREWARD_TYPE type, string valuekey, int value , bool isLock )
    {
        // The lock overlay follows isLock for every type except NONE, which turns it off again.
        _goLock.SetActive( isLock );

        // Reactivated first so a slot hidden by an earlier NONE call shows again. A type with no
        // case below leaves every group hidden while the slot itself stays visible.
        this.gameObject.SetActive( true );
        _goHeroReward.SetActive(false);
        _goGoldReward.SetActive(false);
        _goGradeReward.SetActive(false);
        _goAddStatItemReward.SetActive(false);
        _goRandomboxReward.SetActive(false);

        switch (type)
        {
            case EREWARD_TYPE.GOLD:
                _goGoldReward.SetActive(true);
                _sprGoldReward.SetSprite("ui_icon_coin_01");
                _txtGoldRewardValue.text = value.ToString();
                break;
            case EREWARD_TYPE.JEWEL:
                _goGoldReward.SetActive(true);
                _sprGoldReward.SetSprite("ui_icon_crystal_01");
                _txtGoldRewardValue.text = value.ToString();
                break;
            // Hero rewards show only the fixed hero group; value and valuekey are not used.
            case EREWARD_TYPE.HERO:
                _goHeroReward.SetActive(true);
                break;
            case EREWARD_TYPE.WEAPON:
                _goGradeReward.SetActive(true);
                _sprGradeReward.SetSprite("ui_icon_weapon_01");
                // Shows the range as min~max, so grades 2 and 4 give 2~4. The value argument is
                // ignored.
                _txtGradeRewardValue.text = string.Format("{0}~{1}", definition.dropMinWeaponGrade, definition.dropMaxWeaponGrade);
                break;
            case EREWARD_TYPE.BREAD:
                _goGradeReward.SetActive(true);
                _sprGradeReward.SetSprite("ui_icon_bread_01");
                _txtGradeRewardValue.text = string.Format("{0}~{1}", definition.DropMinBreadGrade, definition.DropMaxBreadGrade);
                break;
            case EREWARD_TYPE.HONOR:
                _goGoldReward.SetActive(true);
                _sprGoldReward.SetSprite("ui_icon_fame_01");
                _txtGoldRewardValue.text = value.ToString();
                break;
            case EREWARD_TYPE.POWDER:
                _goGoldReward.SetActive(true);
                _sprGoldReward.SetSprite("ui_icon_crystal_s_01");
                _txtGoldRewardValue.text = value.ToString();
                break;
            case EREWARD_TYPE.PIECE:
                _goGoldReward.SetActive(true);
                _sprGoldReward.SetSprite("ui_icon_crystal_s_02");
                _txtGoldRewardValue.text = value.ToString();
                break;
            case EREWARD_TYPE.CRYSTAL:
                _goGoldReward.SetActive(true);
                _sprGoldReward.SetSprite("ui_icon_crystal_s_03");
                _txtGoldRewardValue.text = value.ToString();
                break;
            case EREWARD_TYPE.IRON:
                _goGoldReward.SetActive(true);
                _sprGoldReward.SetSprite("ui_icon_iron_s");
                _txtGoldRewardValue.text = value.ToString();
                break;
            case EREWARD_TYPE.ADDSTATITEM:
                _goAddStatItemReward.SetActive(true);
                // valuekey names the item definition. When no definition exists, the error is
                // logged and the sprite and name keep whatever they showed before.
                AddStatItemDefinition defTemp = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(valuekey);
                if (defTemp != null)
                {
                    _sprAddStatItem.SetSprite(defTemp.Texture);
                    _txtAddStatItem.text = TextLocaleDefinition.GetCurrentLocaleText(defTemp.Name);
                }
                else
                {
                    LANDERA.Debug.LogError("#devuser no addstatitemdef key : " + valuekey);
                }
                break;
            case EREWARD_TYPE.MAP:
                _goGoldReward.SetActive(true);
                _sprGoldReward.SetSprite("ui_icon_map_01");
                _txtGoldRewardValue.text = value.ToString();
                break;
            case EREWARD_TYPE.NONE:
                _goLock.SetActive(false);
                // NONE hides the whole slot, lock included.
                this.gameObject.SetActive( false );
                break;
            case EREWARD_TYPE.RANDOMBOX:
                _goRandomboxReward.SetActive(true);
                // An unknown randombox key leaves the icon and text from this slot's previous use.
                if( GlobalSettingData.Shared.RandomboxTable.ContainsKey( valuekey ) )
                {
                    _sprRandomboxReward.SetSprite( GlobalSettingData.Shared.RandomboxTable[valuekey].Icon );
                }
                
                if (GlobalSettingData.Shared.RandomboxTable.ContainsKey( valuekey ) )
                {
                    _txtRandomboxRewardValue.text = TextLocaleDefinition.GetCurrentLocaleText(GlobalSettingData.Shared.RandomboxTable[valuekey].Text);
                }
                break;

        }


    }

    public void SetRaid(StageDefinition definition)
    {
        // Fills at most three icons from the stage's class labels in order. Extra labels are
        // ignored, and icons without a label keep their current one. Each label must be a
        // UnitWeaponCategory name, because Enum.Parse throws otherwise.
        for (int i = 0; i < definition.ClassLabelList.Count && i < 3; i++)
        {
            _sprIcons[i].ChangeClassLabelByWeapon((UnitWeaponCategory)Enum.Parse(typeof(UnitWeaponCategory), definition.ClassLabelList[i]));
        }
        _txtWeaponValue.text = string.Format("{0}~{1}", definition.dropMinWeaponGrade, definition.dropMaxWeaponGrade);
    }

    public void SetManacar(List<string> classLabelList, int minGrade, int maxGrade)
    {
        _txtWeaponValue.text = string.Format("{0}~{1}", minGrade, maxGrade);
        // A label of exactly ALL anywhere in the list hides every per-class icon and shows the
        // all-class icon instead.
        if (!classLabelList.Contains("ALL"))
        {
            int lastIdx = classLabelList.Count - 1;
            if (_allClassIcon != null) _allClassIcon.gameObject.SetActive(false);
            GameObject _struct = null;
            for (int i = 0; i < _sprIcons.Count; i++)
            {
                // Visibility is switched on each icon's parent, not on the icon itself.
                _struct = _sprIcons[i].transform.parent.gameObject;
                // The count test runs first, so lastIdx - i is never negative here. Icons past the
                // label count are hidden: with three icons and two labels, icon 2 is hidden.
                if (classLabelList.Count <= i || string.IsNullOrEmpty(classLabelList[lastIdx - i]))
                {
                    _struct.SetActive(false);
                }
                else
                {
                    _struct.SetActive(true);
                    // Labels fill the icons in reverse: icon 0 takes the last label. Example: with
                    // labels [A,B], icon 0 shows B and icon 1 shows A. An empty label hides the
                    // slot that would show it, the icon at the mirrored index.
                    _sprIcons[i].ChangeClassLabelByWeapon((UnitWeaponCategory)Enum.Parse(typeof(UnitWeaponCategory), (classLabelList[lastIdx - i])));
                }
            }

        }
        else
        {
            GameObject _struct = null;
            for (int i = 0; i < _sprIcons.Count; i++)
            {
                _struct = _sprIcons[i].transform.parent.gameObject;
                _struct.SetActive(false);
            }
            if (_allClassIcon != null) _allClassIcon.gameObject.SetActive(true);
        }
    }
}

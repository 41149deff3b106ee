/*
 * One row in the preset list, showing a preset's name, hero icons, leader mark and sister face. It
 * covers itself with a disabled overlay when the party cannot be used. PartyPresetSelect creates
 * the rows and must call SetOwner before Init or CheckBannedUnit, because both read the owner's
 * PartySelectUI for the stage's banned classes and UI type. OnSelectPreset passes a click back to
 * that owner.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class PartyPresetSelectItem : MonoBehaviour
{
    int _index;
    public int Index
    {
        get { return _index; }
        set { _index = value; }
    }

    public PartyPreset Preset
    { get; set; }

    public bool IsOn
    {
        set { }
    }

    [SerializeField]
    GameObject _goDisabled;

    [SerializeField]
    GameObject _btnUp;

    [SerializeField]
    GameObject _btnDown;

    [SerializeField]
    List<StageHeroIcon> _heroIcons;

    [SerializeField]
    tk2dClippedSprite _sprSister;

    [SerializeField]
    tk2dTextMesh _txtName;

    [SerializeField]
    DynamicText _txtNameDynamic;

    [SerializeField]
    tk2dTextMesh _disableText;

    PartyPresetSelect _owner;

    public void SetOwner(PartyPresetSelect owner)
    {
        _owner = owner;
    }

    void OnDestroy()
    {
        _owner = null;
    }

    public void Init(PartyPreset data, PartySelectUI.UIType uiType)
    {
        Preset = data;
        // Rows are recycled across presets, so an overlay left from an earlier binding is cleared
        // here. The checks below can only turn it on.
        SetDisabled(false);

        _txtNameDynamic.Text = data.Name;

        // Every icon is first reset to empty, with a dark tint for dungeon, raid and secret
        // screens and a half-transparent white otherwise. Slots that no unit fills below stay
        // blank.
        for (int j = 0; j < _heroIcons.Count; j++)
        {
            if (uiType == PartySelectUI.UIType.DUNGEON
                || uiType == PartySelectUI.UIType.RAID
                || uiType == PartySelectUI.UIType.SECRET)
                _heroIcons[j].SetEmpty(KyUtil.FromRGBA255(116f, 107f, 85f, 255f));
            else
                _heroIcons[j].SetEmpty(KyUtil.FromRGBA255(255f, 255f, 255f, 128f));
        }

        // count advances only for IDs that resolve to a definition, so icons fill densely with no
        // gaps for empty or unknown IDs. The preset must not hold more valid IDs than there are
        // icons.
        int count = 0;
        foreach (var a in Preset.PartyIDList)
        {
            if (!string.IsNullOrEmpty(a))
            {
                var unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(a);
                if (unitDefinition != null)
                {
                    _heroIcons[count].Set(unitDefinition);
                    if (a == Preset.LeaderUnitID)
                    {
                        _heroIcons[count].SetLeader();
                    }
                    count++;

                    // 아레나 금지 클래스 체크
                    if (_owner.Owner._stageDefinition != null && _owner.Owner._stageDefinition.BannedClasses.Contains(unitDefinition.character.battleClass.unitClassType))
                    {
                        // 금지클래스가 포함되어있다면 비활성화
                        SetDisabled(true);
                        _disableText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_UNABLE_SELECT");
                    }

                    // 어둠의 성유물 체크
                    if (_owner.Owner._type == PartySelectUI.UIType.SOUL && unitDefinition.lockDate > DateTime.UtcNow)
                    {
                        // 잠긴캐릭터면 비활성화
                        SetDisabled(true);
                        _disableText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_UNABLE_SELECT");
                    }
                }
            }
        }

        // (사용 불능) 빈파티슬롯 체크
        if (count < 3)
        {
            // 빈파티슬롯
            SetDisabled(true);
            _disableText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_EDIT_NEED_EDIT");
        }

        ReloadSisterData();
    }

    /// <summary>
    /// Shows the sister's face when both the player's sister data and its definition are found, and
    /// sets isFail to true in that case. Otherwise it assigns the preset any available player
    /// sister ID and, if one is returned, runs again to show it. An empty ID ends with the sprite
    /// hidden.
    /// </summary>
    void ReloadSisterData()
    {
        bool isFail = false;

        _sprSister.gameObject.SetActive(false);

        var playerSisterData = PlayerSisterData.GetValue_PlayerSisterID(Preset.SisterID);
        if (playerSisterData != null)
        {
            var sisterDefinition = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(playerSisterData.SisterID);
            if (sisterDefinition != null)
            {
                _sprSister.gameObject.SetActive(true);
                _sprSister.SetSprite(ResourceManager.Shared.AllFaceCollection, sisterDefinition.DspTexture);
                isFail = true;
            }
        }

        if(isFail == false)
        {
            Preset.SisterID = PlayerSisterData.GetAnyPlayerSisterID();
            if(string.IsNullOrEmpty(Preset.SisterID) == false)
            {
                ReloadSisterData();
            }
        }
    }

    /// <summary>
    /// Reruns only the banned-class and locked-unit checks on an already bound row. It can disable
    /// the row but never re-enables it, and it leaves the icons and the under-three check
    /// untouched.
    /// </summary>
    public void CheckBannedUnit()
    {
        if (Preset == null)
            return;

        foreach (var str in Preset.PartyIDList)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(str);
                if (unitDefinition != null)
                {
                    // 아레나 금지 클래스 체크
                    if (_owner.Owner._stageDefinition != null && _owner.Owner._stageDefinition.BannedClasses.Contains(unitDefinition.character.battleClass.unitClassType))
                    {
                        // 금지클래스가 포함되어있다면 비활성화
                        SetDisabled(true);
                        _disableText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_UNABLE_SELECT");
                    }

                    // 어둠의 성유물 체크
                    if (_owner.Owner._type == PartySelectUI.UIType.SOUL && unitDefinition.lockDate > DateTime.UtcNow)
                    {
                        // 잠긴캐릭터면 비활성화
                        SetDisabled(true);
                        _disableText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_UNABLE_SELECT");
                    }
                }
            }
        }
    }

    void OnSelectPreset()
    {
        _owner.Btn_PresetSelect(this);
    }

    void SetDisabled(bool disabled)
    {
        _goDisabled.SetActive(disabled);
    }
}

/*
 * Static player-side checks used before showing upgrade hints, spending goods or running auto
 * battle. The weapon and skill checks first require a tutorial step to be reached, then compare
 * the unit against newly owned weapons or passives. The cost checks compare PlayerInfo.Shared
 * balances with a required amount, and the goods version also opens an error popup on a shortfall.
 * AutoEnable combines VIP or country permission, the current scene, the chapter setting and the
 * stage clear record, while IsAutoMode caches the saved auto toggle from PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public static class UserHelper
{
    /// <summary>
    /// True when the unit could take a better weapon: nothing is equipped while a new weapon exists
    /// for its class, or a new weapon outranks the equipped one's grade.
    /// </summary>
    public static bool HasUpdateableWeapon(BattleUnitDefinition unitDef)
    {
        if(!PlayerCutsceneData.ContainsOrCurrent(CutsceneData.ETUTO_IDS.TUTO_WEAPON_1.ToString()))
            return false;

        if(unitDef == null)
            return false;

        bool isNewGradeWeaponExisted = false;

        // The grade comparison runs only when a weapon is equipped, since it reads unitDef.Weapon;
        // with equipped grade 3 and new grades 2 and 4, the loop stops at 4 with a match.
        if(!string.IsNullOrEmpty(unitDef.weaponKey))
        {
            BattleWeaponDefinition[] newWeapons = OwnedWeaponDefinition.GetNewWeaponList(unitDef.character.battleClass);

            if(newWeapons != null)
            {
                for(int i = 0, max = newWeapons.Length; i < max; ++i)
                {
                    if(newWeapons[i].grade > unitDef.Weapon.grade)
                    {
                        isNewGradeWeaponExisted = true;
                        break;
                    }
                }
            }
        }

        // && binds tighter than ||, so this reads (no weapon equipped and a new weapon exists) or
        // a higher-grade new weapon was found.
        return string.IsNullOrEmpty(unitDef.weaponKey) && OwnedWeaponDefinition.HasNewWeapon(unitDef.character.battleClass) || isNewGradeWeaponExisted;
    }

    public static bool HasUpdateableSkill(BattleUnitDefinition unitDef)
    {
        if(!PlayerCutsceneData.ContainsOrCurrent(CutsceneData.ETUTO_IDS.TUTO_SKILL_EQUIP.ToString()))
            return false;

        if(unitDef == null)
            return false;
        
        // Requires character grade above 2 and no normal passive set; the class type name, minus
        // its first four characters and lower-cased, is the key passed to HasNewPassive.
        return unitDef.character.grade > 2 && string.IsNullOrEmpty(unitDef.normalPassiveKey) && PassiveSkillDefinition.HasNewPassive(unitDef.character.battleClass.unitClassType.ToString().Remove(0, 4).ToLower());
    }

    /// <summary>
    /// Returns true when the balance of the given goods type covers requiredCost, and equal amounts
    /// pass. On a shortfall beforeError runs first, then a localized OK/Cancel popup opens and
    /// false is returned. Types without a case return true. Example: 500 gold against a cost of 800
    /// runs beforeError, opens the no-gold popup and returns false.
    /// </summary>
    public static bool CheckLocalCost(GoodsType type, long requiredCost, VoidDelegate beforeError = null)
    {
        switch(type)
        {
            case GoodsType.GOLD:
                long gold = PlayerInfo.Shared.Golds;
                if(gold < requiredCost)
                {
                    if(beforeError != null)
                        beforeError();

                    ServerError.CreateErrorPopup( TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOGOLD_NAME"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOGOLD_DESC"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), 
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.OK_CANCEL,
                        ServerError.ErrorHandler.GOTOSHOP_GOLD, ServerError.ErrorHandler.None
                    );
                    return false;
                }
                break;
            case GoodsType.JEWEL:
                long jewel = PlayerInfo.Shared.Jewels;
                if(jewel < requiredCost)
                {
                    if(beforeError != null)
                        beforeError();

                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_NAME"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_DESC"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), 
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.OK_CANCEL,
                        ServerError.ErrorHandler.GOTOSHOP_JEWEL, ServerError.ErrorHandler.None
                    );
                    return false;
                }
                break;
            case GoodsType.HEART:
                long heart = PlayerInfo.Shared.HeartsCount;
                if(heart < requiredCost)
                {
                    if(beforeError != null)
                        beforeError();

                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOHEART_NAME"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOHEART_DESC"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), 
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.OK_CANCEL,
                        ServerError.ErrorHandler.GOTOSHOP_HEART, ServerError.ErrorHandler.None
                    );
                    return false;
                }
                break;
            case GoodsType.HONOR:
                long honor = PlayerInfo.Shared.Honor;
                if(honor < requiredCost)
                {
                    if(beforeError != null)
                        beforeError();

                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOHONOR_NAME"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOHONOR_DESC"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), 
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.OK_CANCEL,
                        ServerError.ErrorHandler.GO_TO_HONOR, ServerError.ErrorHandler.None
                    );
                    return false;
                }
                break;
            case GoodsType.POINT:
                long point = PlayerInfo.Shared.Point;
                if(point < requiredCost)
                {
                    if(beforeError != null)
                        beforeError();

                    ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPOINT_NAME"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPOINT_DESC"),
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), 
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                        SimpleMessageBoxPopup.Style.OK_CANCEL,
                        ServerError.ErrorHandler.GOTOSHOP_JEWEL, ServerError.ErrorHandler.None
                    );
                    return false;
                }
                break;
        }

        return true;
    }
    

    /// <summary>
    /// Checks every material of a weapon upgrade against the player's stock and stops at the first
    /// shortfall; unlike the goods version it opens no popup and takes no callback.
    /// </summary>
    public static bool CheckLocalCost(WeaponUpgradeCostData weaponUpgradeCostData)
    {
        if (weaponUpgradeCostData.ReqIron > PlayerInfo.Shared.Iron) return false;
        if (weaponUpgradeCostData.ReqPowder > PlayerInfo.Shared.Powder) return false;
        if (weaponUpgradeCostData.ReqPiece > PlayerInfo.Shared.Piece) return false;
        if (weaponUpgradeCostData.ReqCrystal > PlayerInfo.Shared.Crystal) return false;
        if (weaponUpgradeCostData.ReqGold > PlayerInfo.Shared.Golds) return false;
        return true;
    }

    /// <summary>
    /// Linear scan of all upgrade cost rows, returning the first whose grade and rarity both match
    /// the weapon, or null if none does.
    /// </summary>
    public static WeaponUpgradeCostData GetWeaponUpgradeCostData(BattleWeaponDefinition weaponDefinition)
    {
        IEnumerable<WeaponUpgradeCostData> costDatas = LocalDatabase.Shared.GetDefinitions<WeaponUpgradeCostData>( );

        foreach( WeaponUpgradeCostData d in costDatas )
        {
            if( d.Grade == weaponDefinition.grade && d.Rarity == weaponDefinition.Rarity )
                return d;
        }

        return null;
    }

    /// <summary>
    /// Auto battle needs permission (the VIP auto-unlock benefit when VIP is on, otherwise the
    /// AUTO_OPEN country group), the battle scene, an auto-capable last chapter and at least one
    /// recorded clear of the last stage.
    /// </summary>
    public static bool AutoEnable()
    {
        // VIP권한에 따라 
        if(GlobalSettingData.Shared.IsVIPOn)
        {
            object obj;
            bool isAuto = false;
            // The benefit value is read through its string form; anything that does not parse as a
            // boolean leaves isAuto false.
            if(VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.AUTO_UNLOCK, out obj))
                bool.TryParse(obj.ToString(), out isAuto);
            if(!isAuto)
                return false;
        }
        else if(!PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.AUTO_OPEN))
            return false;
        
        if(GlobalSceneManager.Shared.CurrentSceneType != SceneType.BATTLE)
            return false;

        // 해당 챕터가 오토 가능한지 체크
        ChapterDefinition chapterDef = ChapterDefinition.GetChapter(DataCaches.LastChapterId);
        if(chapterDef == null || !chapterDef.IsAutoAvailable)
            return false;

        PlayerTrackingType type = PlayerTrackingType.STAGE_CLEAR;
        PlayerTrackingData data = PlayerTrackingData.Get();
        int val = -1;
        // If the stage is missing from the tracking list, TryGetValue sets val to 0; if the clear
        // type itself is missing, val stays -1; both fail the check below.
        if(data.PlayerTrackingList.ContainsKey(type))
            data.PlayerTrackingList[type].TryGetValue(DataCaches.LastStageId, out val);

        // 해당 스테이지를 한번도 클리어하지 않았을경우
        if(val <= 0)
            return false;

        return true;
    }

    const string _kTRUE = "t";
    const string _kFALSE = "f";
    const string _kAUTO_KEY = "auto.battle";
    static bool _isAutoMode = false;
    static bool _initialized = false;     // 1806A 외 기기에서 초기화 안되는 현상 발생 안드로이드, start()제한

    /// <summary>
    /// Reads the saved flag once on first access and caches it; the setter writes PlayerPrefs and
    /// the cache together, so later reads never go back to PlayerPrefs. Only a stored value equal
    /// to _kTRUE counts as on.
    /// </summary>
    public static bool IsAutoMode
    {
        get
        {
            if(!_initialized)
            {
                _isAutoMode = PlayerPrefs.GetString(_kAUTO_KEY, _kFALSE) == _kTRUE ? true : false;
                _initialized = true;
            }
            return _isAutoMode;
        }
        set
        {
            PlayerPrefs.SetString(_kAUTO_KEY, value == true ? _kTRUE : _kFALSE);
            _isAutoMode = value;
            _initialized = true;
        }
    }
}

/*
 * Gathers static helpers and extension methods used by the game's UI and lobby code: country and
 * language lookups keyed on TextLocalType, sprite setup for weapons, language flags and reward
 * icons, text-style choice for reward amounts, reward-type parsing, small string and time
 * conversions, a generic insertion sort, and a lobby shortcut router. Most methods are independent
 * table lookups. The reward icon getters feed the SetSingleReward and SetMultiReward extensions.
 * ShortCut hands off to GoToStagetShortcut and DoNotEnterChapter to open a stage or explain why it
 * cannot be opened. The class keeps no mutable state of its own and reads everything from shared
 * singletons such as PlayerInfo.Shared, LocalDatabase.Shared, LobbyUIManager.Shared and
 * PopupUIManager.Shared.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Static so that the methods taking a 'this' parameter become extension methods on TextLocalType,
/// tk2d sprites, sprite arrays and text meshes.
/// </summary>
public static class EtcUtils
{
    /// <summary>
    /// Fallback country code in two cases: when neither the player nor the platform gives a
    /// country, and for any language without its own case in GetCountryCode(TextLocalType).
    /// </summary>
    private const string _kPLAYER_COUNTRY_DEFAULT = "US";
    /// <summary>
    /// Character placed on both ends of a string by AddDynamicMark; public so other code can test
    /// for or strip the same mark.
    /// </summary>
    public const char kDYNAMIC_MARK = '|';

    /// <summary>
    /// Prefix that ParseToRewardType removes before its second enum lookup, so "ITEM_GOLD" resolves
    /// like "GOLD".
    /// </summary>
    private const string _kCMS_MAIL_ITEM_KEYWORD = "ITEM_";

    /// <summary>
    /// Resolves the player's country in three steps: the stored PlayerInfo country if a player
    /// exists and the value is non-empty, then the platform value via GetCountryCodeAnyway, then
    /// "US". The result is never null or empty.
    /// </summary>
    public static string GetCountryCode()
    {
        // Checked before reading Country, so calls made before the player singleton exists fall
        // through to the platform lookup instead of throwing.
        if (PlayerInfo.Shared == null) {
            return GetCountryCodeAnyway();
        }
        if (string.IsNullOrEmpty(PlayerInfo.Shared.Country)) {
            return GetCountryCodeAnyway();
        }
        return PlayerInfo.Shared.Country;
    }

    /// <summary>
    /// Maps a UI language to a two-letter country code. EN_US has no case of its own, so it reaches
    /// the default "US", as does any value not listed here.
    /// </summary>
    public static string GetCountryCode(this TextLocalType type)
    {
        switch (type) {
            case TextLocalType.KO_KR:
                return "KR";
            case TextLocalType.ZH_TW:
                return "TW";
            case TextLocalType.TH_TH:
                return "TH";
            case TextLocalType.ZH_CN:
                return "CN";
            case TextLocalType.JA_JP:
                return "JP";
            case TextLocalType.FR_FR:
                return "FR";
            case TextLocalType.IT_IT:
                return "IT";
            case TextLocalType.DE_DE:
                return "DE";
            case TextLocalType.ES_ES:
                return "ES";
            case TextLocalType.PT_BR:
                return "BR";
            case TextLocalType.RU_RU:
                return "RU";
            default:
                return _kPLAYER_COUNTRY_DEFAULT;
        }
    }

    /// <summary>
    /// Asks HSPUtil for the country and substitutes "US" when it gives null or an empty string. The
    /// platform getter is called again to produce the returned value.
    /// </summary>
    private static string GetCountryCodeAnyway()
    {
        if (string.IsNullOrEmpty(HSPUtil.GetCountryCode())) {
            return _kPLAYER_COUNTRY_DEFAULT;
        }
        return HSPUtil.GetCountryCode();
    }

    // 공통 코드 영역
    public static string GetCountryString(this TextLocalType self)
    {
        // Returns an upper-case English name for each supported language. Unlisted values fall
        // back to "ENGLISH", the same string EN_US gives.
        switch (self)
        {
            case TextLocalType.KO_KR:
                return "KOREAN";
            case TextLocalType.EN_US:
                return "ENGLISH";
            case TextLocalType.ZH_TW:
                return "TRADITIONAL CHINESE";
            case TextLocalType.JA_JP:
                return "JAPANESE";
            case TextLocalType.DE_DE:
                return "GERMAN";
            case TextLocalType.ES_ES:
                return "SPANISH";
            case TextLocalType.FR_FR:
                return "FRENCH";
            case TextLocalType.IT_IT:
                return "ITALIAN";
            case TextLocalType.RU_RU:
                return "RUSSIAN";
            case TextLocalType.ZH_CN:
                return "SIMPLIFIED CHINESE";
            case TextLocalType.PT_BR:
                return "PORTUGUESE";
            case TextLocalType.TH_TH:
                return "THAI";
            default:
                return "ENGLISH";
        }
    }

    //Weapon의 이미지 Origin Setting
    public static void SetWeapon(this tk2dBaseSprite self, BattleWeaponDefinition def, Vector3 origin)
    {
        // If any piece is missing (the definition, its category, the sprite or its GameObject),
        // the sprite is left untouched and the method returns silently.
        if (def == null ||
            def.category == null ||
            self == null ||
            self.gameObject == null)
            return;

        // The sprite collection is chosen by the weapon category's resource key, so every weapon
        // texture of a category must live in that category's collection.
        tk2dSpriteCollection sc = ResourceManager.Shared.GetWeaponSpriteCollection(def.category.ResourceKeyname);
        if (sc == null ||
            sc.spriteCollection == null)
            return;

        int id = sc.spriteCollection.GetSpriteIdByName(def.textureName);
        // Sets the collection and the sprite in one call, using the weapon's texture name as the
        // sprite name.
        self.SetSprite(sc.spriteCollection, def.textureName);

        // Offsets the transform by the negated bounds centre so the drawn image, not its pivot, is
        // centred on origin. Example: origin (0,0,0) with bounds centre (0.5,-1,0) gives
        // localPosition (-0.5,1,0). This must run after SetSprite because the bounds belong to the
        // newly set sprite.
        self.transform.localPosition = origin - self.GetBounds().center;
    }

    /// <summary>
    /// Shows the flag icon for a language in the settings UI; a language without a case hides the
    /// whole GameObject instead.
    /// </summary>
    public static void SetNation(this tk2dBaseSprite self, TextLocalType type)
    {
        if (self == null ||
            self.gameObject == null)
            return;

        switch (type)
        {
            case TextLocalType.KO_KR:
                self.SetSprite("ui_pop_setting_icon_03_korean");
                break;
            case TextLocalType.EN_US:
                self.SetSprite("ui_pop_setting_icon_03_english");
                break;
            case TextLocalType.ZH_TW:
                self.SetSprite("ui_pop_setting_icon_03_taiwan");
                break;
            case TextLocalType.JA_JP:
                self.SetSprite("ui_pop_setting_icon_03_Japanese");
                break;
            case TextLocalType.DE_DE:
                self.SetSprite("ui_pop_setting_icon_03_German");
                break;
            case TextLocalType.ES_ES:
                self.SetSprite("ui_pop_setting_icon_03_espanol");
                break;
            case TextLocalType.FR_FR:
                self.SetSprite("ui_pop_setting_icon_03_french");
                break;
            case TextLocalType.IT_IT:
                self.SetSprite("ui_pop_setting_icon_03_italian");
                break;
            case TextLocalType.RU_RU:
                self.SetSprite("ui_pop_setting_icon_03_russian");
                break;
            case TextLocalType.ZH_CN:
                self.SetSprite("ui_pop_setting_icon_03_chinese");
                break;
            case TextLocalType.PT_BR:
                self.SetSprite("ui_pop_setting_icon_03_Portuguese");
                break;
            case TextLocalType.TH_TH:
                self.SetSprite("ui_pop_setting_icon_03_thailand");
                break;
            default:
                // Only this branch changes the active state. The matched branches never call
                // SetActive(true), so an object hidden here stays hidden if a supported language
                // is set later.
                self.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Applies the same language-to-sprite table as the single-sprite overload to every element.
    /// The two tables are separate copies, so a new language or a renamed sprite must be added to
    /// both.
    /// </summary>
    public static void SetNation(this tk2dBaseSprite[] arr, TextLocalType type)
    {
        if (arr == null)
            return;

        foreach (tk2dBaseSprite self in arr)
        {
            // A null entry is skipped rather than ending the loop, so the remaining sprites still
            // update.
            if (self == null ||
                self.gameObject == null)
                continue;

            switch (type)
            {
                case TextLocalType.KO_KR:
                    self.SetSprite("ui_pop_setting_icon_03_korean");
                    break;
                case TextLocalType.EN_US:
                    self.SetSprite("ui_pop_setting_icon_03_english");
                    break;
                case TextLocalType.ZH_TW:
                    self.SetSprite("ui_pop_setting_icon_03_taiwan");
                    break;
                case TextLocalType.JA_JP:
                    self.SetSprite("ui_pop_setting_icon_03_Japanese");
                    break;
                case TextLocalType.DE_DE:
                    self.SetSprite("ui_pop_setting_icon_03_German");
                    break;
                case TextLocalType.ES_ES:
                    self.SetSprite("ui_pop_setting_icon_03_espanol");
                    break;
                case TextLocalType.FR_FR:
                    self.SetSprite("ui_pop_setting_icon_03_french");
                    break;
                case TextLocalType.IT_IT:
                    self.SetSprite("ui_pop_setting_icon_03_italian");
                    break;
                case TextLocalType.RU_RU:
                    self.SetSprite("ui_pop_setting_icon_03_russian");
                    break;
                case TextLocalType.ZH_CN:
                    self.SetSprite("ui_pop_setting_icon_03_chinese");
                    break;
                case TextLocalType.PT_BR:
                    self.SetSprite("ui_pop_setting_icon_03_Portuguese");
                    break;
                case TextLocalType.TH_TH:
                    self.SetSprite("ui_pop_setting_icon_03_thailand");
                    break;
                default:
                    self.gameObject.SetActive(false);
                    break;
            }
        }
    }

    public static TextLocalType GetSupportedVoiceType(TextLocalType type)
    {
        return TextLocalType.JA_JP;
    }

    /// <summary>
    /// Wraps the text in kDYNAMIC_MARK on both ends, e.g. "abc" becomes "|abc|". A null input gives
    /// "||" because string.Format writes null as empty.
    /// </summary>
    public static string AddDynamicMark(string str)
    {
        return string.Format("{0}{1}{2}", EtcUtils.kDYNAMIC_MARK, str, EtcUtils.kDYNAMIC_MARK);
    }

    /// <summary>
    /// Does not measure free space itself. It shows a localized confirm popup stating that
    /// needSpace megabytes are required, and runs okDelegate only if the player presses OK. The
    /// method returns as soon as the popup is set up, before the player answers.
    /// </summary>
    public static void CheckDiskSpace(ulong needSpace, VoidDelegate okDelegate)
    {
        SimpleMessageBoxPopup p = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();

        p.TitleStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_VOLUME_LACK_TITLE");
        // needSpace is written as a plain number with "MB" appended and placed into the {0} slot
        // of the localized description, e.g. 350 becomes "350MB".
        p.MessageStr = string.Format(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_VOLUME_LACK_DESC"), needSpace.ToString() + "MB");
        p.OkStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
        p.CancelStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL");
        p.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;

        // The handler closes the popup first in every case, then runs the callback on OK. CANCEL
        // and any other result only close it.
        p.OnClose += (Popup popup, PopupResult result) => {
            popup.Exit();

            switch (result)
            {
                case PopupResult.OK:
                    // okDelegate may be null; in that case OK only closes the popup.
                    if(okDelegate != null)
                        okDelegate();
                    break;
                case PopupResult.CANCEL:
                    break;
            }
        };
    }

    //무기 type에 따른 enum 변환
    public static UnitClassType ConvertToClassType(UnitWeaponCategory type)
    {
        // Each of the six weapon categories maps to exactly one class.
        switch (type)
        {
            case UnitWeaponCategory.CAT_BOW : // : 활
                return UnitClassType.CLA_ARCHER;
            case UnitWeaponCategory.CAT_GUN : // : 총
                return UnitClassType.CLA_HUNTER;
            case UnitWeaponCategory.CAT_HAMMER : // : 망치
                return UnitClassType.CLA_PALADIN;
            case UnitWeaponCategory.CAT_ORB : // : 오브
                return UnitClassType.CLA_PRIEST;
            case UnitWeaponCategory.CAT_STAFF : // : 스태프
                return UnitClassType.CLA_WIZARD;
            case UnitWeaponCategory.CAT_SWORD : // : 검
                return UnitClassType.CLA_WARRIOR;
        }

        //정의 되지 않은 타입이 들어옴 - 코드 에러라 익셉션 처리
        throw new Exception("unexcepted weapon category");
    }
    
    #region Sorting
    /// <summary>
    /// In-place insertion sort. An element moves left only past items that compare strictly
    /// greater, so equal items keep their original order. Cost is O(n^2) comparisons in the worst
    /// case and O(n) on already sorted input. A null list or comparison throws
    /// ArgumentNullException; empty and one-element arrays are left as they are.
    /// </summary>
    public static void InsertionSort<T>(T[] list, Comparison<T> comparison)
    {
        if (list == null) {
            throw new ArgumentNullException("list");
        }
        if (comparison == null) {
            throw new ArgumentNullException("comparison");
        }
        int count = list.Length;
        for (int j = 1; j < count; j++) {
            // key is held aside while larger items shift one slot right, then dropped into the
            // gap. Example: [3,1,2] at j=1 shifts 3 right to give [1,3,2]; at j=2 it shifts 3
            // right again to give [1,2,3].
            T key = list[j];

            int i = j - 1;
            // The i >= 0 test stops the scan at the front of the list. After the loop, i+1 is the
            // first slot whose left neighbour is not greater than key.
            for (; i >= 0 && comparison(list[i], key) > 0; i--) {
                list[i + 1] = list[i];
            }
            // If nothing shifted, i+1 equals j and key is written back into its own slot.
            list[i + 1] = key;
        }
    }

    /// <summary>
    /// Same algorithm for any IList&lt;T&gt;, such as List&lt;T&gt;. An array argument binds to the
    /// T[] overload because that overload is the more specific match. All moves go through the
    /// indexer, so a read-only list throws as soon as an item has to move.
    /// </summary>
    public static void InsertionSort<T>(IList<T> list, Comparison<T> comparison)
    {
        if (list == null) {
            throw new ArgumentNullException("list");
        }
        if (comparison == null) {
            throw new ArgumentNullException("comparison");
        }
        int count = list.Count;
        for (int j = 1; j < count; j++) {
            T key = list[j];

            int i = j - 1;
            for (; i >= 0 && comparison(list[i], key) > 0; i--) {
                list[i + 1] = list[i];
            }
            list[i + 1] = key;
        }
    }
#endregion

    /// <summary>
    /// Writes each byte as two lower-case hex digits, e.g. {0x0A, 0xFF} gives "0aff". An empty
    /// array gives "", and a null array throws NullReferenceException.
    /// </summary>
    public static string BytesToString(byte[] bytes)
    {
        StringBuilder str = new StringBuilder();

        for (int i = 0; i < bytes.Length; i++)
            str.Append(bytes[i].ToString("x2"));

        return str.ToString();
    }


    // @see JsonFx.Json.JsonWriter.Write( string value )
    public static string UnescapeBackslashes( string s )
    {
        // The output buffer never needs more room than the input, because each escape sequence
        // shrinks to one character. pos counts characters written and index counts characters
        // read.
        char[] chars = new char[s.Length];
        int pos = 0;
        int index = 0;
        for (; index < s.Length; index++) {
            char ch = s[index];
            if (ch == '\\') {
                // next!
                ch = s[++index];

                int integer;
                switch (ch) {
                    case 'n': chars[pos++] = '\n'; break;
                    case 'u':
                        integer = HexToNumber( s[++index] );
                        integer = (integer << 4) | HexToNumber( s[++index] );
                        integer = (integer << 4) | HexToNumber( s[++index] );
                        integer = (integer << 4) | HexToNumber( s[++index] );
                        chars[pos++] = (char)integer;
                        break;
                    default:
                        chars[pos++] = ch;
                        break;
                }
            } else {
                chars[pos++] = ch;
            }
        }
        // When nothing was unescaped, pos equals index and the original string is returned without
        // copying. Example: the four characters a, backslash, n, b end with pos 3 and index 4, so
        // a three-character string is built.
        return pos < index ? new string( chars, 0, pos ) : s;
    }

    private static int HexToNumber( char c )
    {
        if (c >= '0' && c <= '9')
            return c - '0';
        if (c >= 'a' && c <= 'f')
            return (c - 'a') + 10;
        if (c >= 'A' && c <= 'F')
            return (c - 'A') + 10;
        return 0;
    }

    /// <summary>
    /// Appends the channel number to ri, padded to at least four digits. Example: ri "A" with
    /// channel 7 gives "A0007"; channel 12345 gives "A12345" with no padding.
    /// </summary>
    public static string GetChannel(int channel, string ri)
    {
        return string.Format("{0}{1:D4}", ri, channel);
    }

    /// <summary>
    /// Thin wrapper: the single-reward texture name decides the sprite, so any exception from that
    /// lookup surfaces here.
    /// </summary>
    public static void SetSingleReward(this tk2dSprite sprite, EREWARD_TYPE type, string rewardValue)
    {
        sprite.SetSprite(GetSingleRewardTextureName(type, rewardValue));
    }

    /// <summary>
    /// Chooses the icon for one reward entry. JEWEL, GOLD and EXP_BUFF parse rewardValue as an
    /// amount and pick an icon tier from it; BREAD treats it as a definition id; the other
    /// supported types ignore it. Unlisted types throw, including POINT, HERO, WEAPON, RING and
    /// RANDOMBOX, which GetMultiRewardTextureName does handle.
    /// </summary>
    public static string GetSingleRewardTextureName(EREWARD_TYPE type, string rewardValue)
    {
        switch (type)
        {
            case EREWARD_TYPE.JEWEL:
                int jewelTotalValue = 0;
                // A value that is not an integer, such as null or "1.5", throws instead of falling
                // back to the lowest tier; the same holds for GOLD and EXP_BUFF.
                if (int.TryParse(rewardValue, out jewelTotalValue))
                {
                    // The bounds are strict: 100 still gets the _e icon and only 101 or more gets
                    // _f. Example: 45 passes the > 30 test and gets ui_item_jewel_d, while 0 or a
                    // negative amount falls through to _a.
                    if (jewelTotalValue > 100)
                        return "ui_item_jewel_f";
                    else if (jewelTotalValue > 60)
                        return "ui_item_jewel_e";
                    else if (jewelTotalValue > 30)
                        return "ui_item_jewel_d";
                    else if (jewelTotalValue > 10)
                        return "ui_item_jewel_b";
                    else
                        return "ui_item_jewel_a";
                }
                else
                    throw new Exception(string.Format("Invalid value - {0}({1})", type, rewardValue));
            case EREWARD_TYPE.GOLD:
                int goldTotalValue = 0;
                if (int.TryParse(rewardValue, out goldTotalValue))
                {
                    // Same strict-greater ladder with six tiers. Example: exactly 50000 fails >
                    // 50000 and gets ui_item_gold_c, while 50001 gets _d.
                    if (goldTotalValue > 200000)
                        return "ui_item_gold_f";
                    else if (goldTotalValue > 70000)
                        return "ui_item_gold_e";
                    else if (goldTotalValue > 50000)
                        return "ui_item_gold_d";
                    else if (goldTotalValue > 30000)
                        return "ui_item_gold_c";
                    else if (goldTotalValue > 10000)
                        return "ui_item_gold_b";
                    else
                        return "ui_item_gold_a";
                }
                else
                    throw new Exception(string.Format("Invalid value - {0}({1})", type, rewardValue));
            case EREWARD_TYPE.EXP_BUFF:
                int expTotalValue = 0;
                if (int.TryParse(rewardValue, out expTotalValue))
                {
                    // These bounds are inclusive, unlike the jewel and gold ladders. Example: 24
                    // gets ui_item_milk_c, 23 gets _b, and anything below 4 gets _a.
                    if (expTotalValue >= 48)
                        return "ui_item_milk_d";
                    else if (expTotalValue >= 24)
                        return "ui_item_milk_c";
                    else if (expTotalValue >= 4)
                        return "ui_item_milk_b";
                    else
                        return "ui_item_milk_a";
                }
                else
                    throw new Exception(string.Format("Invalid value - {0}({1})", type, rewardValue));
            // From here each type has one fixed icon and ignores rewardValue, except BREAD.
            case EREWARD_TYPE.HONOR: return "ui_item_common_fame_01";
            case EREWARD_TYPE.HEART: return "ui_item_heart_d";
            case EREWARD_TYPE.DUNGEONKEY: return "ui_item_common_key_01";
            case EREWARD_TYPE.TICKET: return "ui_item_common_ticket_01";
            case EREWARD_TYPE.IRON: return "ui_item_common_iron_01";
            case EREWARD_TYPE.MAP: return "ui_item_common_map_01";
            case EREWARD_TYPE.MAP_BOX: return "ui_item_common_mapbox_01";
            case EREWARD_TYPE.POWDER: return "ui_item_crystal_01_01";
            case EREWARD_TYPE.PIECE: return "ui_item_crystal_01_02";
            case EREWARD_TYPE.CRYSTAL: return "ui_item_crystal_01_03";
            case EREWARD_TYPE.WEAPON_RESET_COUPON: return "ui_item_hammer_01";
            case EREWARD_TYPE.ADDSTATITEM: return "ui_item_common_fruitbasket_01";
            case EREWARD_TYPE.GACHA_HERO: return "ui_item_scroll_03";
            case EREWARD_TYPE.GACHA_WEAPON: return "ui_item_common_weapon_01";
            case EREWARD_TYPE.BREAD:
                // The bread icon is the definition's texture name, so rewardValue must be a bread
                // definition id. The multi-reward getter makes the same call.
                return GetBreadTextureName(rewardValue);
            case EREWARD_TYPE.USER_EXP: return "ui_icon_exp_01";
            case EREWARD_TYPE.POINT_BUFF: return "ui_item_starlight_a";
            case EREWARD_TYPE.CHOICE_HERO: return "ui_item_scroll_06";
            case EREWARD_TYPE.CHOICE_WEAPON: return "ui_item_common_weapon_06";
            default: throw new Exception("Not supported type - " + type.ToString());
        }
    }

    /// <summary>
    /// Formats the int with ToString() and takes the string path, so the amount tiers apply in the
    /// same way.
    /// </summary>
    public static string GetSingleRewardTextureName(EREWARD_TYPE type, int value)
    {
        return GetSingleRewardTextureName(type, value.ToString());
    }

    /// <summary>
    /// Sets the sprite to the multi-reward icon; any exception from the lookup propagates.
    /// </summary>
    public static void SetMultiReward(this tk2dSprite sprite, EREWARD_TYPE type, string rewardvalue)
    {
        sprite.SetSprite(GetMultiRewardTextureName(type, rewardvalue));
    }

    /// <summary>
    /// Picks the icon used where rewards are listed together. Amounts are ignored; rewardValue
    /// matters only as an id for BREAD, RING and RANDOMBOX. MAP_BOX has no case here and throws,
    /// even though the single-reward getter supports it.
    /// </summary>
    public static string GetMultiRewardTextureName(EREWARD_TYPE type, string rewardValue)
    {
        switch (type)
        {
            case EREWARD_TYPE.JEWEL: return "ui_icon_crystal_01";
            case EREWARD_TYPE.GOLD: return "ui_icon_coin_01";
            case EREWARD_TYPE.HONOR: return "ui_icon_fame_01";
            case EREWARD_TYPE.HEART: return "ui_icon_heart_01";
            case EREWARD_TYPE.DUNGEONKEY: return "ui_icon_key_01";
            case EREWARD_TYPE.TICKET: return "ui_icon_ticket_01";
            case EREWARD_TYPE.IRON: return "ui_icon_iron_s";
            case EREWARD_TYPE.MAP: return "ui_icon_map_01";
            case EREWARD_TYPE.POWDER: return "ui_icon_crystal_s_01";
            case EREWARD_TYPE.PIECE: return "ui_icon_crystal_s_02";
            case EREWARD_TYPE.CRYSTAL: return "ui_icon_crystal_s_03";
            case EREWARD_TYPE.POINT: return "ui_icon_card_01";
            case EREWARD_TYPE.WEAPON_RESET_COUPON: return "ui_icon_hammer_01";
            case EREWARD_TYPE.ADDSTATITEM: return "ui_icon_fruit_01";
            case EREWARD_TYPE.HERO: return "ui_icon_soldier_01";
            case EREWARD_TYPE.WEAPON: return "ui_icon_weapon_01";
            case EREWARD_TYPE.GACHA_HERO: return "ui_icon_soldier_01";
            case EREWARD_TYPE.GACHA_WEAPON: return "ui_icon_weapon_01";
            case EREWARD_TYPE.BREAD:
                return GetBreadTextureName(rewardValue);
            case EREWARD_TYPE.RING:
                return GetRingTextureName(rewardValue);
            case EREWARD_TYPE.EXP_BUFF: return "ui_icon_milk_01";
            case EREWARD_TYPE.USER_EXP: return "ui_icon_exp_01";
            case EREWARD_TYPE.POINT_BUFF: return "ui_icon_heartpoint_01";
            case EREWARD_TYPE.CHOICE_HERO: return "ui_icon_soldier_03";
            case EREWARD_TYPE.CHOICE_WEAPON: return "ui_icon_weapon_03";
            case EREWARD_TYPE.RANDOMBOX:
                // A random box id found in the global table uses that entry's own icon. An unknown
                // id falls back to the shared default image instead of throwing, unlike the BREAD
                // and RING lookups. Checking ContainsKey first keeps the indexer from throwing
                // KeyNotFoundException.
                if (GlobalSettingData.Shared.RandomboxTable.ContainsKey(rewardValue))
                {
                    return GlobalSettingData.Shared.RandomboxTable[rewardValue].Icon;
                }
                else
                {
                    return GlobalSettingData.Shared.RandomBoxDefaultImage;
                }
            default: throw new Exception("Not supported type - " + type.ToString());
        }
    }

    /// <summary>
    /// Formats the int with ToString() and takes the string overload.
    /// </summary>
    public static string GetMultiRewardTextureName(EREWARD_TYPE type, int rewardValue)
    {
        return GetMultiRewardTextureName(type, rewardValue.ToString());
    }

    //Not Localize
    private static string GetBreadTextureName(string id)
    {
        // Throws when the id has no BreadDefinition, so a bad id stops the icon lookup instead of
        // producing an empty sprite name.
        BreadDefinition def = LocalDatabase.Shared.GetDefinition<BreadDefinition>(id);
        if (def == null)
            throw new Exception(string.Format("Invalid id - Bread({0})", id));
        
        return def.textureName;
    }

    private static string GetRingTextureName(string id)
    {
        // Same lookup for rings through RingDefinition; a missing definition throws.
        RingDefinition def = LocalDatabase.Shared.GetDefinition<RingDefinition>(id);
        if (def == null)
            throw new Exception(string.Format("Invalid id - Bread({0})", id));

        return def.textureName;
    }

    //style21 - 최저형식
    public static void SetRewardTextStyle21(this tk2dTextMesh tm, EREWARD_TYPE type)
    {
        // Needs a tk2dTextBoxHelper on the same GameObject. Without one, GetComponent returns null
        // and the assignment throws NullReferenceException.
        tm.GetComponent<tk2dTextBoxHelper>().StyleData = GetRewardTextStyle21(type);
    }

    /// <summary>
    /// Picks the style-21 text style for a reward amount by type. Several types share one style,
    /// and any unlisted type, including HERO and WEAPON, gets Font2122.
    /// </summary>
    public static tk2dTextBoxStyleData GetRewardTextStyle21(EREWARD_TYPE type)
    {
        switch (type)
        {
            case EREWARD_TYPE.JEWEL: return FontLinker.Get().Font2111;
            case EREWARD_TYPE.GOLD: return FontLinker.Get().Font2105;
            case EREWARD_TYPE.HONOR: return FontLinker.Get().Font2105;
            case EREWARD_TYPE.HEART: return FontLinker.Get().Font2121;
            case EREWARD_TYPE.DUNGEONKEY: return FontLinker.Get().Font2137;
            case EREWARD_TYPE.TICKET: return FontLinker.Get().Font2122;
            case EREWARD_TYPE.EXP_BUFF: return FontLinker.Get().Font2122;
            case EREWARD_TYPE.IRON: return FontLinker.Get().Font2129;
            case EREWARD_TYPE.MAP: return FontLinker.Get().Font2124;
            case EREWARD_TYPE.PIECE: return FontLinker.Get().Font2141;
            case EREWARD_TYPE.POWDER: return FontLinker.Get().Font2141;
            case EREWARD_TYPE.CRYSTAL: return FontLinker.Get().Font2141;
            case EREWARD_TYPE.POINT: return FontLinker.Get().Font2124; //카드 5자리로 끝나기 때문에. 중간형식 활용
            case EREWARD_TYPE.WEAPON_RESET_COUPON: return FontLinker.Get().Font2124;
            case EREWARD_TYPE.USER_EXP: return FontLinker.Get().Font2124;
            case EREWARD_TYPE.POINT_BUFF: return FontLinker.Get().Font2124;
            default: return FontLinker.Get().Font2122;
        }
    }

    /// <summary>
    /// A second style-21 table with different styles for the same types and Font2110 as its
    /// default. No setter extension wraps it, so callers assign its result themselves.
    /// </summary>
    public static tk2dTextBoxStyleData GetRewardTextStyle21Not4B(EREWARD_TYPE type)
    {
        switch (type)
        {
            case EREWARD_TYPE.JEWEL: return FontLinker.Get().Font2113;
            case EREWARD_TYPE.GOLD: return FontLinker.Get().Font2112;
            case EREWARD_TYPE.HONOR: return FontLinker.Get().Font2112;
            case EREWARD_TYPE.HEART: return FontLinker.Get().Font2126;
            case EREWARD_TYPE.DUNGEONKEY: return FontLinker.Get().Font2133;
            case EREWARD_TYPE.TICKET: return FontLinker.Get().Font2110;
            case EREWARD_TYPE.EXP_BUFF: return FontLinker.Get().Font2113;
            case EREWARD_TYPE.IRON: return FontLinker.Get().Font2134;
            case EREWARD_TYPE.MAP: return FontLinker.Get().Font2110;
            case EREWARD_TYPE.PIECE: return FontLinker.Get().Font2138;
            case EREWARD_TYPE.POWDER: return FontLinker.Get().Font2138;
            case EREWARD_TYPE.CRYSTAL: return FontLinker.Get().Font2138;
            case EREWARD_TYPE.POINT: return FontLinker.Get().Font2102;
            case EREWARD_TYPE.WEAPON_RESET_COUPON: return FontLinker.Get().Font2102;
            case EREWARD_TYPE.USER_EXP: return FontLinker.Get().Font2113;
            case EREWARD_TYPE.POINT_BUFF: return FontLinker.Get().Font2126;
            default: return FontLinker.Get().Font2110;
        }
    }

    //style27 - Label
    public static void SetRewardTextStyle27(this tk2dTextMesh tm, EREWARD_TYPE type)
    {
        // Same requirement as the style-21 setter: the text mesh's GameObject needs a
        // tk2dTextBoxHelper.
        tm.GetComponent<tk2dTextBoxHelper>().StyleData = GetRewardTextStyle27(type);
    }

    /// <summary>
    /// Style-27 table for reward labels. Unlike the style-21 tables it lists HERO, WEAPON and the
    /// gacha types: the gacha types get Font2412, and most others share Font2708, which is also the
    /// default.
    /// </summary>
    public static tk2dTextBoxStyleData GetRewardTextStyle27(EREWARD_TYPE type)
    {
        switch (type)
        {
            case EREWARD_TYPE.JEWEL: return FontLinker.Get().Font2707;
            case EREWARD_TYPE.GOLD: return FontLinker.Get().Font2705;
            case EREWARD_TYPE.HONOR: return FontLinker.Get().Font2705;
            case EREWARD_TYPE.HEART: return FontLinker.Get().Font2709;
            case EREWARD_TYPE.DUNGEONKEY: return FontLinker.Get().Font2711;
            case EREWARD_TYPE.TICKET: return FontLinker.Get().Font2708;
            case EREWARD_TYPE.EXP_BUFF: return FontLinker.Get().Font2708;
            case EREWARD_TYPE.IRON: return FontLinker.Get().Font2712;
            case EREWARD_TYPE.MAP: return FontLinker.Get().Font2708;
            case EREWARD_TYPE.PIECE: return FontLinker.Get().Font2720;
            case EREWARD_TYPE.POWDER: return FontLinker.Get().Font2720;
            case EREWARD_TYPE.CRYSTAL: return FontLinker.Get().Font2720;
            case EREWARD_TYPE.POINT: return FontLinker.Get().Font2708;
            case EREWARD_TYPE.WEAPON_RESET_COUPON: return FontLinker.Get().Font2721;
            case EREWARD_TYPE.USER_EXP: return FontLinker.Get().Font2721;
            case EREWARD_TYPE.POINT_BUFF: return FontLinker.Get().Font2721;
            case EREWARD_TYPE.HERO : return FontLinker.Get().Font2708;
            case EREWARD_TYPE.GACHA_HERO: return FontLinker.Get().Font2412;
            case EREWARD_TYPE.WEAPON : return FontLinker.Get().Font2708;
            case EREWARD_TYPE.GACHA_WEAPON: return FontLinker.Get().Font2412;
            default: return FontLinker.Get().Font2708;
        }
    }

    public static EREWARD_TYPE ParseToRewardType(object o)
    {
        // Accepts any object. A non-string, null or empty string gives NONE without reaching the
        // string overload, which would throw on null.
        string tempStr = o as string;
        if(!string.IsNullOrEmpty(tempStr))
        {
            return ParseToRewardType(tempStr);
        }

        return EREWARD_TYPE.NONE;
    }

    public static EREWARD_TYPE ParseToRewardType(string str)
    {
        // Exact enum names are tried first. The test is case-sensitive and checks names only, so
        // "gold" or a numeric string like "3" does not match here.
        if (Enum.IsDefined(typeof(EREWARD_TYPE), str))
            return (EREWARD_TYPE)Enum.Parse(typeof(EREWARD_TYPE), str);

        // Replace removes every occurrence of "ITEM_", not only a leading one; e.g. "ITEM_GOLD"
        // becomes "GOLD".
        if (str.Contains(_kCMS_MAIL_ITEM_KEYWORD))
        {
            str = str.Replace(_kCMS_MAIL_ITEM_KEYWORD, string.Empty);
        }

        // Handles names that still differ from the enum after the prefix is removed. "MAP_PIECE",
        // also reached from "ITEM_MAP_PIECE", maps to MAP_BOX.
        switch (str)
        {
            case "MAP_PIECE":
                return EREWARD_TYPE.MAP_BOX;
                
            
        }

        // Second exact lookup on the stripped name. Anything still unknown returns NONE rather
        // than throwing.
        if (Enum.IsDefined(typeof(EREWARD_TYPE), str))
            return (EREWARD_TYPE)Enum.Parse(typeof(EREWARD_TYPE), str);        
        return EREWARD_TYPE.NONE;
    }

    /// <summary>
    /// Splits seconds into whole hours, minutes and seconds, dropping fractions. Example: 3725.5
    /// gives hour 1, min floor(125.5 / 60) = 2 and sec floor(5.5) = 5. Hours are not capped at 24.
    /// </summary>
    public static void ParseToHMS(float timeSec, out int hour, out int min, out int sec)
    {
        hour = Mathf.FloorToInt(timeSec / 3600f);
        min = Mathf.FloorToInt((timeSec - (hour * 60f * 60f)) / 60);
        // sec comes from the remainder of the whole total rather than from what hour and min leave
        // over; both give the same value for non-negative input.
        sec = Mathf.FloorToInt(timeSec % 60f);
    }

    /// <summary>
    /// Routes a shortcut key to a lobby destination. A key that names a stage definition opens that
    /// stage directly. Otherwise the key is matched against fixed keywords, and an unknown keyword
    /// does nothing. A null or empty key returns at once.
    /// </summary>
    public static void ShortCut(string shortCutKey)
    {
        if (string.IsNullOrEmpty(shortCutKey))
        {
            return;
        }

        // The stage lookup runs before the keyword switch, so a stage whose id equals one of the
        // keywords takes the stage path.
        StageDefinition d = LocalDatabase.Shared.GetDefinition<StageDefinition>(shortCutKey);
        if (d != null)
        {
            GoToStagetShortcut(d);
            return;
        }
        switch (shortCutKey)
        {
            //Stage select
            case "StageSelect":
                // The grid move runs first. Resetting ChapterType and creating the stage-select
                // popup both happen in its completion callback, in that order.
                LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.StageSelect, delegate()
                {
                    StageSelectUIManager.ChapterType = ESUB_CHAPTER_TYPE.NONE;

                    PopupUIManager.Shared.CreatePopup(PopupType.StageSelect);
                });
                break;
            //PvP
            case "PVP":
                // The PvP popup opens only when the player-info request succeeds; a failure opens
                // nothing here. The tracking update and the grid move below are called by this
                // method, not from the response callback, so they run whatever the response.
                NetCommunicator.NewRequest("get_pvp_playerinfo", NetHelper.PlayerIdParam, "getpvpplayerinfo", null, delegate(NetCommunicator.Response res)
                {
                    if (res.IsSucceed)
                    {
                         PopupUIManager.Shared.CreatePopup(PopupType.PvPUI);
                    }
                }).Call(true);
                PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.WEEKLY_RANK);

                LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.PVP, null);
                break;

            //2대장, 정예 보스
            case "Dungeon":
                // Each keyword case in this group checks that the lobby manager exists, then
                // forwards to its matching handler.
                if (LobbyUIManager.Shared != null)
                {
                    LobbyUIManager.Shared.tk2dEvent_DungeonSelect();
                }
                break;
            //레이드
            case "Raid":
                if (LobbyUIManager.Shared != null)
                {
                    LobbyUIManager.Shared.tk2dEvent_RaidSelect();
                }
                break;
            //마신의 영혼
            case "Soul":
                if (LobbyUIManager.Shared != null)
                {
                    LobbyUIManager.Shared.tk2dEvent_Soul();
                }
                break;
            //영웅관리
            case "PartyManage":
                if (LobbyUIManager.Shared != null)
                {
                    LobbyUIManager.Shared.tk2dEvent_UnitManage();
                }
                break;
            //성물
            case "Bakery":
                if (LobbyUIManager.Shared != null)
                {
                    LobbyUIManager.Shared.tk2dEvent_Bakery();
                }
                break;
            case "WeaponManage":
                if (LobbyUIManager.Shared != null)
                {
                    LobbyUIManager.Shared.tk2dEvent_WeaponManage();
                }
                break;
            case "Rune":
                if (LobbyUIManager.Shared != null)
                {
                    LobbyUIManager.Shared.tk2dEvent_Rune();
                }
                break;
            case "SECRET":
                if (LobbyUIManager.Shared != null)
                {
                    // Moves to the PVP grid state and passes the secret-select handler as the
                    // completion callback, so the handler runs only after the move.
                    LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.PVP, LobbyUIManager.Shared.tk2dEvent_SecretSelect);
                }
                break;
            //마신의 시련 : 영웅 능력치 강화 

            case "HERO_ADDSTAT_ROOM":
                // Needs a mascot unit id and a matching BattleUnitDefinition; if either is
                // missing, no popup opens. The popup is created first and then given the
                // definition through Set.
                if( LobbyUIManager.Shared != null && !string.IsNullOrEmpty(PlayerInfo.Shared.MascotUnitID) )
                {
                    var def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID);
                    if (def != null)
                    {
                        var comp = PopupUIManager.Shared.CreatePopup(PopupType.UnitOverStatUI).GetComponent<UnitOverStatUI>();

                        comp.Set(def);
                    }
                }
                break;
            case "CHAPTER_FOREST":
                // stageDef is declared in this case, but its scope is the whole switch block, so
                // the later chapter cases reuse it. Each case assigns it through out before
                // reading it.
                StageDefinition stageDef;
                // Queries chapter 1 of the EPISODE_1_4 normal chapters. Forest, desert, sea and
                // volcano use chapters 1 to 4 of that group, while tundra and battle field use
                // chapter 1 of EPISODE_5 and EPISODE_6. When the lookup fails, a notice naming the
                // chapter is shown instead.
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_1_4, ESUB_CHAPTER_TYPE.NORMAL, 1, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_FOREST_NAME"));
                }
                break;
            case "CHAPTER_DESERT":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_1_4, ESUB_CHAPTER_TYPE.NORMAL, 2, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_DESERT_NAME"));
                }
                break;
            case "CHAPTER_SEA":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_1_4, ESUB_CHAPTER_TYPE.NORMAL, 3, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_SEA_NAME"));
                }
                break;
            case "CHAPTER_VOLCANO":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_1_4, ESUB_CHAPTER_TYPE.NORMAL, 4, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_VOLCANO_NAME"));
                }
                break;
            case "CHAPTER_TUNDRA":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_5, ESUB_CHAPTER_TYPE.NORMAL, 1, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_TUNDRA_NAME"));
                }
                break;
            case "CHAPTER_BATTLE_FIELD":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_6, ESUB_CHAPTER_TYPE.NORMAL, 1, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_BATTLE_FIELD_NAME"));
                }
                break;
            case "CHAPTER_HARD_FOREST":
                // The hard variants use the same episode and chapter numbers, with
                // ESUB_CHAPTER_TYPE.HARD for the lookup.
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_1_4, ESUB_CHAPTER_TYPE.HARD, 1, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_FOREST_HARD_NAME"));
                }
                break;
            case "CHAPTER_HARD_DESERT":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_1_4, ESUB_CHAPTER_TYPE.HARD, 2, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_DESERT_HARD_NAME"));
                }
                break;
            case "CHAPTER_HARD_SEA":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_1_4, ESUB_CHAPTER_TYPE.HARD, 3, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_SEA_HARD_NAME"));
                }
                break;
            case "CHAPTER_HARD_VOLCANO":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_1_4, ESUB_CHAPTER_TYPE.HARD, 4, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_VOLCANO_HARD_NAME"));
                }
                break;
            case "CHAPTER_HARD_TUNDRA":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_5, ESUB_CHAPTER_TYPE.HARD, 1, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_TUNDRA_HARD_NAME"));
                }
                break;
            case "CHAPTER_BATTLE_FIELD_HARD":
                if (StageDefinition.TryFindLastPlayableScenarioStageByChapter(EpisodeSeasonType.EPISODE_6, ESUB_CHAPTER_TYPE.HARD, 1, out stageDef))
                {
                    GoToStagetShortcut(stageDef);
                }
                else
                {
                    DoNotEnterChapter(ESUB_CHAPTER_TYPE.NORMAL, TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAPTER_BATTLE_FIELD_HARD_NAME"));
                }
                break;
        }
    } 

    /// <summary>
    /// Shows a confirm-style notice that a chapter cannot be entered yet. The chapter text is built
    /// as '[label]chapterName' inside single quotes and placed into the localized description
    /// template. Both buttons use ErrorHandler.None.
    /// </summary>
    private static void DoNotEnterChapter(ESUB_CHAPTER_TYPE type, string chapterName)
    {
        // Only HARD selects the hard label; every other subtype gets the normal one.
        string stageType = type == ESUB_CHAPTER_TYPE.HARD ? "TEXT_STAGE_SELECT_HARD" : "TEXT_STAGE_SELECT_NORMAL";
        string chapterStr = string.Format("'[{0}]{1}'", TextLocaleDefinition.GetCurrentLocaleText(stageType), chapterName);
        string body = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_PURIFY_NOTYET_DESC"), chapterStr);

        ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_PURIFY_NOTYET"),
                                     body,
                                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                     SimpleMessageBoxPopup.Style.CONFIRM,
                                     ServerError.ErrorHandler.None,
                                     ServerError.ErrorHandler.None);
    }

    /// <summary>
    /// Opens the stage-select popup on the given stage if it is available. Otherwise it shows the
    /// same not-yet notice as DoNotEnterChapter, but naming the exact stage.
    /// </summary>
    private static void GoToStagetShortcut(StageDefinition d)
    {
        // The chapter definition is loaded up front because the unavailable branch needs its
        // subtype, name and priority for the message.
        ChapterDefinition c = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(d.ChapterID);
        Debug.LogWarning(d.ChapterID + "," + StageDefinition.IsAvailableScenarioStage(d.ID).ToString());
        
        if (StageDefinition.IsAvailableScenarioStage(d.ID))
        {
            // The popup is created only after the grid move completes; its StageSelectUIManager is
            // then told to go to d.ID.
            LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.StageSelect, () => {
                //스테이지 선택 Popup은 Lobby State는 아니다.
                var go = PopupUIManager.Shared.CreatePopup(PopupType.StageSelect);
                StageSelectUIManager stageSelect = go.GetComponent<StageSelectUIManager>();

                stageSelect.GoToStage(d.ID);
            });
        }
        else
        {
            // The chapter subtype picks the label, and the text reads "[label]ChapterName C-S
            // StageName", where C and S are the chapter and stage priorities. Example: chapter
            // priority 2 and stage priority 5 give "[label]ChapterName 2-5 StageName".
            string stageType = c.SubType == ESUB_CHAPTER_TYPE.HARD ? "TEXT_STAGE_SELECT_HARD" : "TEXT_STAGE_SELECT_NORMAL";
            string chapterStr = string.Format("[{0}]{1} {2}-{3} {4}", TextLocaleDefinition.GetCurrentLocaleText(stageType), TextLocaleDefinition.GetCurrentLocaleText(c.Name), c.Priority, d.Priority, TextLocaleDefinition.GetCurrentLocaleText(d.Name));
            string body = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_PURIFY_NOTYET_DESC"), chapterStr);

            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_PURIFY_NOTYET"),
                                         body,
                                         TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                         TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                         SimpleMessageBoxPopup.Style.CONFIRM,
                                         ServerError.ErrorHandler.None,
                                         ServerError.ErrorHandler.None);
        }
    }
}

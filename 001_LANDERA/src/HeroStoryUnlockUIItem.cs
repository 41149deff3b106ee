/*
 * Renders one hero-story unlock definition as an icon tile and builds the tooltip for it. Awake
 * caches the item sprite's starting position and sprite collection. Init stores the definition
 * and, based on its tracking type, shows either the clipped unit sprite or the item sprite.
 * tk2dEvent_OnDetailInfo later reads the stored definition, looks up its target in LocalDatabase
 * and passes the resulting text, grade and class to the shared CommonDescription tooltip. The
 * detail handler does nothing until Init has stored a non-null definition.
 */
using UnityEngine;

public class HeroStoryUnlockUIItem : MonoBehaviour
{
    [SerializeField] private GameObject _unlockLayer = null;
    [SerializeField] private tk2dSprite _item = null;
    [SerializeField] private tk2dClippedSprite _unit = null;

    private HeroStoryUnlockDefinition Def { get; set; }

    /// <summary>
    /// Captured once in Awake so every weapon setup is positioned relative to the prefab's original
    /// spot, not wherever a previous call left the sprite.
    /// </summary>
    private Vector3 _itemInitPos;
    /// <summary>
    /// Init's stage-clear and default branches set sprites from this collection rather than from
    /// _item's current one, so the lookup does not depend on what an earlier weapon setup left on
    /// the sprite.
    /// </summary>
    private tk2dSpriteCollectionData _initCollectionData;
    private void Awake()
    {
        _itemInitPos = _item.transform.localPosition;
        _initCollectionData = _item.Collection;
    }

    /// <summary>
    /// Can run again on the same tile, so every shown branch sets both sprites' active state and
    /// explicitly resets the item scale instead of relying on earlier state. A null definition
    /// hides the tile and leaves the previously stored Def in place.
    /// </summary>
    public void Init(HeroStoryUnlockDefinition def)
    {
        if (def == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

		Def = def;
        // The layer's visibility follows the definition's completion state on every call.
        _unlockLayer.SetActive(Def.IsComplete());
        switch (Def.Type)
        {
            case PlayerTrackingType.GET_HERO:
                _item.gameObject.SetActive(false);
                _unit.gameObject.SetActive(true);
                _unit.SetSprite(Def.IconName);
                break;
            case PlayerTrackingType.GET_WEAPON:
                _unit.gameObject.SetActive(false);
				_item.gameObject.SetActive(true);
				// Weapon icons are drawn at 0.6 of full size; the stage-clear and default branches
				// reset the scale to 1 because the same sprite may have been shrunk by an earlier
				// weapon call.
				_item.scale = Vector3.one * 0.6f;
				var weaponDef = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(Def.Target);
                if (weaponDef != null)
                {
					EtcUtils.SetWeapon(_item, weaponDef, _itemInitPos);
                }
                else
                {
                    // When the weapon id is not in the database, the tile keeps the unlock layer
                    // but shows no icon.
                    _item.gameObject.SetActive(false);
                }
                break;
            case PlayerTrackingType.STAGE_CLEAR:
                _unit.gameObject.SetActive(false);
				_item.gameObject.SetActive(true);
				_item.scale = Vector3.one;
				_item.SetSprite(_initCollectionData, "ui_icon_txt_stageclear_01");
                break;
            default:
                _unit.gameObject.SetActive(false);
                _item.gameObject.SetActive(true);
				_item.scale = Vector3.one;
				_item.SetSprite(_initCollectionData, Def.IconName);
                break;
        }
    }

    private void tk2dEvent_OnDetailInfo()
    {
        if (Def == null)
        {
            return;
        }

        // These defaults are what reach the tooltip whenever no definition is found, or when the
        // type matches no case: empty text, grade -1 and the warrior class.
        string nameText = string.Empty;
        int grade = -1;
        UnitClassType unitClass = UnitClassType.CLA_WARRIOR;

        switch (Def.Type)
        {
            case PlayerTrackingType.GET_HERO:
                var heroDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(Def.Target);
                if (heroDef != null)
                {
                    nameText = TextLocaleDefinition.GetCurrentLocaleText(heroDef.name);
                    grade = heroDef.grade;
                    unitClass = heroDef.battleClass.unitClassType;
                }
                break;
            case PlayerTrackingType.GET_WEAPON:
                var weaponDef = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(Def.Target);
                if (weaponDef != null)
                {
                    nameText = TextLocaleDefinition.GetCurrentLocaleText(weaponDef.name);
                    grade = weaponDef.grade;
                    unitClass = EtcUtils.ConvertToClassType(weaponDef.category.categoryType);
                }
                break;
            case PlayerTrackingType.STAGE_CLEAR:
                var stageDef = LocalDatabase.Shared.GetDefinition<StageDefinition>(Def.Target);
                // As in the hero and weapon branches, a missing stage or chapter leaves the
                // tooltip text empty.
                var chapterDef = stageDef != null ? LocalDatabase.Shared.GetDefinition<ChapterDefinition>(stageDef.ChapterID) : null;
                if (chapterDef == null)
                {
                    break;
                }
                string difficultLocaleKey = chapterDef.SubType == ESUB_CHAPTER_TYPE.HARD ? "TEXT_STAGE_SELECT_HARD" : "TEXT_STAGE_SELECT_NORMAL";
                // Example: a hard chapter with Priority 3 and a stage with Priority 5 gives
                // "[<hard text> 3-5]<stage name>", which is then inserted into the localized
                // notice template below.
                string stageText = string.Format("[{0} {1}-{2}]{3}", TextLocaleDefinition.GetCurrentLocaleText(difficultLocaleKey), chapterDef.Priority, stageDef.Priority, TextLocaleDefinition.GetCurrentLocaleText(stageDef.Name));
                
                nameText = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_UNLOCK_NOTICE_1"), stageText);
                // Stage and story entries pass the same grade as the not-found case; only their
                // text differs.
                grade = -1;
                break;
            case PlayerTrackingType.STORY_CLEAR:
                // The category id is the first 8 characters of the target id. Targets shorter than
                // 8 characters, or unknown ids, leave the tooltip text empty.
                if (Def.Target.Length < 8)
                {
                    break;
                }
                var storyCategoryDef = LocalDatabase.Shared.GetDefinition<HeroStoryCategoryDefinition>(Def.Target.Substring(0, 8));
                var storyContentDef = LocalDatabase.Shared.GetDefinition<HeroStoryContentDefinition>(Def.Target);
                if (storyCategoryDef == null || storyContentDef == null)
                {
                    break;
                }
                // The category title and the cutscene name go on separate lines before being
                // placed in the second notice template.
                string storyText = string.Format("[{0}]\n{1}", TextLocaleDefinition.GetCurrentLocaleText(storyCategoryDef.Title), TextLocaleDefinition.GetCurrentLocaleText(storyContentDef.CutsceneName));

                nameText = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEROSTORY_UNLOCK_NOTICE_2"), storyText);
                grade = -1;
                break;
            default:
                break;
        }

        // The anchor is set before SetText so the tooltip is placed with bottom anchoring, offset
        // by (25, -60) from this tile's transform.
        CommonDescription.Inst.Anchor = CommonDescription.EANCHOR.BOTTOM;
        CommonDescription.Inst.SetText(nameText, transform, new Vector2(25, -60), grade, unitClass);
    }
}

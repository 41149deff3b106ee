/*
 * Renders one episode bonus reward into a reusable UI slot. Init reads the reward's type and value
 * and, through the private setters, writes the name, shows either the amount text (DescText), the
 * common text (DescText_Common) or the star row, and sets the icon sprite and its offset.
 * IsStageItem must be set before Init, because several cases pick a different sprite, scale or
 * offset from it. The style fields are handed to textHelper or textHelper_Common as the style of
 * whichever description text is visible.
 */
using UnityEngine;

public class EpisodeBonusItem : MonoBehaviour
{
    public tk2dTextMesh Name;
    public tk2dTextMesh DescText;
    public tk2dTextMesh DescText_Common;
    public StarSetting star;
    public tk2dSprite IconSprite;
    public tk2dSprite HeroSprite;
    public tk2dTextBoxHelper textHelper;
    public tk2dTextBoxStyleData styleGold_2408;
    public tk2dTextBoxStyleData styleHeart_2419;
    public tk2dTextBoxStyleData styleJewel_2416;
    public tk2dTextBoxStyleData styleTicket_2421;
    public tk2dTextBoxStyleData styleKey_2430;
    public tk2dTextBoxStyleData styleIron_2428;
    public tk2dTextBoxStyleData styleCristal_2427;
    public tk2dTextBoxStyleData styleMap_2411;
    public tk2dTextBoxHelper textHelper_Common;
    public tk2dTextBoxStyleData styleHero_1819;
    public tk2dTextBoxStyleData styleMilk_1808;

    /// <summary>
    /// Chooses the stage-screen look. When true, several cases use the larger art (for example
    /// ui_item_common_fame_01 instead of ui_item_mini_fame) and different offsets or scale. It is
    /// read only inside Init, so changing it afterwards has no effect until Init runs again.
    /// </summary>
    public bool IsStageItem = false;

    /// <summary>
    /// Clears the references held in the listed style fields when the component is destroyed.
    /// </summary>
    void OnDestroy()
    {
        styleGold_2408 = null;
        styleHeart_2419 = null;
        styleJewel_2416 = null;
        styleTicket_2421 = null;
        styleKey_2430 = null;
        styleHero_1819 = null;
        styleMilk_1808 = null;
    }

    /// <summary>
    /// Fills the slot from one reward entry. A null entry returns at once and leaves whatever an
    /// earlier call displayed. A type with no case here also changes nothing. Cases that don't
    /// write IconSprite.scale keep the sprite's current scale.
    /// </summary>
    public void Init(EpisodeBonusData.EpisodeBonusItem item)
    {
        if (item == null)
        {
            return;
        }

        // Amount rewards show itemValue as digits through SetDesc. Gacha and EXP buff rewards show
        // localized text through SetDesc_Common. Hero and bread rewards call SetStar, which hides
        // both description texts.
        switch (item.itemType)
        {
            case EpisodeBonusData.EITEM_TYPE.ITEM_JEWEL:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_JEWEL"));
                SetDesc(item.itemValue.ToString(), styleJewel_2416);
                SetSprite("ui_item_jewel_g");
                IconSprite.transform.SetLocalY(9);               
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_HONOR:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HONOR"));
                SetDesc(item.itemValue.ToString(), styleGold_2408);

				if(IsStageItem) {
	                SetSprite("ui_item_common_fame_01");
				}

				else {
	                SetSprite("ui_item_mini_fame");
				}

                IconSprite.transform.SetLocalY(12);
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_GOLD:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOLD"));
                SetDesc(item.itemValue.ToString(), styleGold_2408);
                SetSprite("ui_item_etc_gold_c");
                IconSprite.transform.SetLocalY(21);
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_HEART:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HEART"));
                SetDesc(item.itemValue.ToString(), styleHeart_2419);
                SetSprite("ui_item_etc_heart_b");
				if(IsStageItem) {
                	IconSprite.transform.SetLocalY(35);
				}

				else {
					IconSprite.transform.SetLocalY(45);
				}
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_GACHA_HERO:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_C_NAME"));
				// Stage slots reuse the name key as the description text; other slots use the
				// short description key.
				if(IsStageItem) {
		            SetDesc_Common(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_C_NAME"), styleHero_1819);
	                SetSprite("ui_item_scroll_05");
				}

				else {

		            SetDesc_Common(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_CHA_SHORT_DESC"), styleHero_1819);
	                SetSprite("ui_item_mini_scroll");
				}

                IconSprite.transform.SetLocalY(12);
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_GACHA_WEAPON:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_WEP_FOR_PAYING_NAME"));
                SetDesc_Common(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GACHA_WEP_FOR_PAYING_SHORT_DESC"), styleHero_1819);
				if(IsStageItem) {
	                SetSprite("ui_item_common_weapon_01");
				}

				else {
					SetSprite("ui_item_mini_weapon");
				}

                IconSprite.transform.SetLocalY(9);
                break;
            // itemValue holds the hero's definition id, turned into a string key for
            // LocalDatabase. The result is used without a null check, so the id must resolve.
            // Heroes show the face image on HeroSprite and hide IconSprite, and the grade stars
            // replace the description.
            case EpisodeBonusData.EITEM_TYPE.ITEM_HERO:
                    {
                        BattleCharacterDefinition HeroDefinition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(item.itemValue.ToString());
                        SetName(TextLocaleDefinition.GetCurrentLocaleText(HeroDefinition.name));
                        
                        Name.gameObject.SetActive(true);
                        SetStar(HeroDefinition.grade);
                        IconSprite.gameObject.SetActive(false);
                        HeroSprite.gameObject.SetActive(true);
                        HeroSprite.SetSprite(HeroDefinition.FaceImageResourceName);
                        break;
                    }
            case EpisodeBonusData.EITEM_TYPE.ITEM_BREAD:
                    {
                        BreadDefinition breadDefinition = LocalDatabase.Shared.GetDefinition<BreadDefinition>(item.itemValue.ToString());

                        // The localized name is used as a format string with the grade as {0}. For
                        // example, a text of "Bread +{0}" with grade 3 gives "Bread +3". Breads
                        // take their sprite from the lobby's bread collection rather than the
                        // icon's own collection, and are drawn at scale 3.
                        SetName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(breadDefinition.name), breadDefinition.grade));
                        SetStar(breadDefinition.grade);
                        SetSprite(LobbyUIManager.Shared.allBreadCollection, breadDefinition.textureName);
                        IconSprite.scale = new Vector3(3, 3, 3);
						if(IsStageItem) {
							IconSprite.transform.SetLocalY(5);
						}
						
						else {
                        	IconSprite.transform.SetLocalY(0);
						}
                        break;
                    }
            case EpisodeBonusData.EITEM_TYPE.ITEM_DUNGEONKEY:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEONKEY"));
                SetDesc(item.itemValue.ToString(), styleKey_2430);
                SetSprite("ui_item_common_key_01");
				// Non-stage slots shrink the key icon to 0.6; stage slots keep the current scale.
				if(!IsStageItem) {
	                IconSprite.scale = new Vector3(0.6f, 0.6f, 0.6f);
				}
                
                IconSprite.transform.SetLocalY(24);
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_TICKET:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_TICKET"));
                SetDesc(item.itemValue.ToString(), styleTicket_2421);
                SetSprite("ui_item_common_ticket_01");
				if(!IsStageItem) {
	                IconSprite.scale = new Vector3(0.6f, 0.6f, 0.6f);
				}
                IconSprite.transform.SetLocalY(15);
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_IRON:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_IRON"));
                SetDesc(item.itemValue.ToString(), styleIron_2428);
                SetSprite("ui_item_common_iron_01");
                IconSprite.transform.SetLocalY(15);
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_POWDER:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_POWDER"));
                SetDesc(item.itemValue.ToString(), styleCristal_2427);
                SetSprite("ui_item_crystal_01_01");
                IconSprite.transform.SetLocalY(15);
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_PIECE:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PIECE"));
                SetDesc(item.itemValue.ToString(), styleCristal_2427);
                SetSprite("ui_item_crystal_01_02");
                IconSprite.transform.SetLocalY(15);
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_CRYSTAL:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CRYSTAL"));
                SetDesc(item.itemValue.ToString(), styleCristal_2427);
                SetSprite("ui_item_crystal_01_03");
                IconSprite.transform.SetLocalY(15);
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_EXP_BUFF:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_EXP_BUFF"));
                // The locale text is a format string that receives the raw itemValue as {0}.
                SetDesc_Common(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_ITEM_EXP_BUFF_AMOUNT"), item.itemValue), styleMilk_1808);
				
				// Only the stage variant resets scale to 1 and uses offset -15; the mini milk
				// sprite uses offset 15.
				if(IsStageItem) {
                	SetSprite("ui_item_milk_b_up");
                	IconSprite.scale = new Vector3(1f, 1f, 1f);
					IconSprite.transform.SetLocalY(-15);
				} else {
	                SetSprite("ui_item_mini_milk");
					IconSprite.transform.SetLocalY(15);
				}

                
                break;
            case EpisodeBonusData.EITEM_TYPE.ITEM_MAP_PIECE:
                SetName(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_MAP"));
                SetDesc(item.itemValue.ToString(), styleMap_2411);
                SetSprite("ui_item_common_map_01");
				if(!IsStageItem) {
	                IconSprite.scale = new Vector3(0.6f, 0.6f, 0.6f);
				}
                IconSprite.transform.SetLocalY(15);
                break;
        }
    }

    void SetName(string name)
    {
        Name.text = name;

    }

    /// <summary>
    /// Shows the amount text, hides the common text, and applies the style through textHelper.
    /// SetDesc and SetDesc_Common each leave exactly one of the two description texts visible.
    /// </summary>
    void SetDesc(string name, tk2dTextBoxStyleData style)
    {
        DescText.text = name;
        DescText.gameObject.SetActive(true);
        DescText_Common.gameObject.SetActive(false);
        textHelper.StyleData = style;
    }

    /// <summary>
    /// Mirror of SetDesc for the common text box; its style goes through textHelper_Common instead.
    /// </summary>
    void SetDesc_Common(string name, tk2dTextBoxStyleData style)
    {
        DescText.gameObject.SetActive(false);
        DescText_Common.gameObject.SetActive(true);
        DescText_Common.text = name;
        textHelper_Common.StyleData = style;

    }

    /// <summary>
    /// Hides both description texts so the star row takes their place, then passes the grade and
    /// Anchor.Center to StarSetting.SetStar.
    /// </summary>
    void SetStar(int grade)
    {
        DescText.gameObject.SetActive(false);
        DescText_Common.gameObject.SetActive(false);

        star.gameObject.SetActive(true);
        star.SetStar(grade, StarSetting.Anchor.Center);
    }

    /// <summary>
    /// Looks the name up in IconSprite's current sprite collection.
    /// </summary>
    void SetSprite(string sprName)
    {
        IconSprite.SetSprite(sprName);
    }

    /// <summary>
    /// Switches IconSprite to the given collection before picking the sprite, for art that lives
    /// outside the icon's current collection.
    /// </summary>
    void SetSprite(tk2dSpriteCollectionData collection, string sprName)
    {
        IconSprite.SetSprite(collection, sprName);
    }

}

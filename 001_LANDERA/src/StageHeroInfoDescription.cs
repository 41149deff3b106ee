/*
 * Fills a hero tooltip from a battle unit definition. It shows the advance skill and its damage
 * type, the normal passive and its type, a passive lock by grade, the name and the hero icon, then
 * places the background and arrow for the chosen anchor. It never resizes the background, so the
 * lower anchors use whatever height it already has. Any left mouse release hides the tooltip.
 */
using UnityEngine;

public class StageHeroInfoDescription : MonoBehaviour
{
    [SerializeField]
    private tk2dTextMesh name;

    [SerializeField]
    private tk2dTextMesh skillType;

    [SerializeField]
    private tk2dTextMesh normalPassiveType;

    [SerializeField]
    private tk2dSlicedSprite bg;

    [SerializeField]
    private tk2dSprite bgArrow;

    [SerializeField]
    private StageHeroIcon hero;

    [SerializeField]
    private SimpleSkillInfo advanceSkillInfo;

    [SerializeField]
    private SimpleSkillInfo passiveSkillInfo;

    [SerializeField]
    private GameObject passiveLock;

    public enum Anchor
    {
        UpperLeft, UpperRight, LowerLeft, LowerRight
    }

    [SerializeField]
    private Anchor anchor = Anchor.UpperRight;


    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            this.gameObject.SetActive(false);
        }
    }

    public void Set( BattleUnitDefinition definition, Anchor anchor = Anchor.UpperRight)
    {
        this.anchor = anchor;
        // The unit must have an advance skill definition, because its damage type is read right
        // after.
        CharacterSkillDefinition skillDefinition = definition.character.GetAnyAdvanceSkillDefinition();
        advanceSkillInfo.Init(definition);
        // Only MAGIC shows the magical label; NORMAL and every other type show physical.
        switch (skillDefinition.skillProperty)
        {
            case DamageType.MAGIC: 
                skillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_MAGICAL");
                break;
            case DamageType.NORMAL:
                skillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_PHYSICAL"); 
                break;
            default:
                skillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_PHYSICAL");
                break;
        }

        // Without a passive key, the passive panel is hidden and the passive type label keeps its
        // previous text.
        if (!string.IsNullOrEmpty(definition.normalPassiveKey))
        {
            PassiveSkillDefinition passiveDefinition = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(definition.normalPassiveKey);
            passiveSkillInfo.gameObject.SetActive(true);
            passiveSkillInfo.Init(passiveDefinition);

            // Starts as UNKNOWN so that a passive whose skill definition is missing still shows
            // the physical label.
            DamageType passiveType = DamageType.UNKNOWN;
            skillDefinition = definition.GetNormalPassiveSkillDefinition();
            if (skillDefinition != null)
                passiveType = skillDefinition.skillProperty;
            switch (passiveType)
            {
                case DamageType.MAGIC:
                    normalPassiveType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_MAGICAL");
                    break;
                case DamageType.NORMAL:
                    normalPassiveType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_PHYSICAL");
                    break;
                default:
                    normalPassiveType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_PHYSICAL");
                    break;
            }
        }
        else passiveSkillInfo.gameObject.SetActive(false);

        // Grades 1 and 2 show the passive lock; grade 3 and above hide it.
        if (definition.character.grade < 3)
        {
            passiveLock.SetActive(true);
        }
        else
        {
            passiveLock.SetActive(false);
        }
        

        name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);
        hero.Set(definition);

        // Right anchors put the background at x -180 with the arrow unflipped. Left anchors put it
        // at x 183 and mirror the arrow with a -1 x scale. Lower anchors raise it by 57 plus the
        // background height, for example to 122 for a height of 65.
        switch (this.anchor)
        {
            case Anchor.UpperRight:
                bg.transform.localPosition = new Vector3(-180f, 36, -10);
                bgArrow.transform.localPosition = new Vector3(-51f, 3f, -10);
                bgArrow.scale = new Vector3(1f, 1f, 1f);
                break;
            case Anchor.UpperLeft:
                bg.transform.localPosition = new Vector3(183f, 36, -10);
                bgArrow.transform.localPosition = new Vector3(54f, 3f, -10);
                bgArrow.scale = new Vector3(-1f, 1f, 1f);
                break;
            case Anchor.LowerRight:
                bg.transform.localPosition = new Vector3(-180f, 57 + bg.dimensions.y, -10);
                bgArrow.transform.localPosition = new Vector3(-51f, -3f, -10);
                bgArrow.scale = new Vector3(1f, 1f, 1f);
                break;
            case Anchor.LowerLeft:
                bg.transform.localPosition = new Vector3(183f, 57 + bg.dimensions.y, -10);
                bgArrow.transform.localPosition = new Vector3(54f, -3f, -10);
                bgArrow.scale = new Vector3(-1f, 1f, 1f);
                break;
        }
    }
}

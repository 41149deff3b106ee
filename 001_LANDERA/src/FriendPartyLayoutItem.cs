/*
 * Fills one friend-party unit slot from a BattleUnitDefinition and sends clicks back to the
 * FriendPartyUIManager that owns it. OnClick hands the stored definition to the Owner, and both
 * are set by Init, so Init has to run before a click. OnDestroy later drops that Owner and the
 * portrait sprite.
 */
using UnityEngine;

public class FriendPartyLayoutItem : MonoBehaviour
{
    public FriendPartyUIManager Owner;
    private BattleUnitDefinition _unitDefinition;
    public BattleUnitDefinition UnitDefinition
    {
        get { return _unitDefinition; }
        set { _unitDefinition = value; }
    }

    public StarSetting         star;
    public tk2dSprite          classLabel;
    public UnitLevelSetting    unitLevel;
    public tk2dTextMesh        txtUnitTrainingStep;
    public tk2dClippedSprite   unitPortrait;

    [SerializeField]
    private GameObject         _legendLayer;
    [SerializeField]
    private GameObject         _mascot;

    /// <summary>
    /// Write-only: true shows the mascot marker object and false hides it.
    /// </summary>
    public bool IsMascot
    {
        set { _mascot.SetActive(value); }
    }

    public void Init(FriendPartyUIManager owner, BattleUnitDefinition definition)
    {
        Owner = owner;
        // Points the portrait at frame 0 of the shared face collection before the unit's own face
        // texture is applied below.
        unitPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, 0);
        _legendLayer.SetActive(definition.character.unitRarityType == UnitRarityType.DESTINY);
        UnitDefinition = definition;
        star.SetStar(definition.character.grade, StarSetting.Anchor.Center);
        unitPortrait.SetSprite(definition.GetUnitFaceTexture());
        // The training suffix is empty for step 0 and "+MAX" when the step equals maxTrainingStep.
        // Any other step, such as 3, shows as "+3".
        if (definition.trainingStep == 0)
        {
            txtUnitTrainingStep.text = string.Empty;
        }
        else if (definition.trainingStep == definition.maxTrainingStep)
        {
            txtUnitTrainingStep.text = "+MAX";
        }
        else
        {
            txtUnitTrainingStep.text = string.Format("+{0}", definition.trainingStep);
        }

        // The glowing class label needs a grade 6 character whose weapon is also grade 6 and of
        // LEGENDARY or LIMITED rarity. Every other case uses the plain label.
        if (definition.character.grade == 6)
        {
            if (((definition.Weapon.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY) || 
                (definition.Weapon.Rarity == EWEAPON_RARITY_TYPE.LIMITED)) &&
                (definition.Weapon.grade == 6))
            {
                DashExtension.ChangeClassLabelByClassGlowed(classLabel, definition.character.battleClass.unitClassType);
            }
            else
            {
                DashExtension.ChangeClassLabelByClass(classLabel, definition.character.battleClass.unitClassType);
            }
        }
        else
        {
            DashExtension.ChangeClassLabelByClass(classLabel, definition.character.battleClass.unitClassType);
        }
        unitLevel.SetLevel(definition.PlayerUnitExData.level, definition.PlayerUnitExData.maxLevel, false, string.Empty);

        // Compares the unit's key with the player's mascot ID. UnitDefinition was assigned earlier
        // in Init, so the key is already current here.
        IsMascot = UnitDefinition.key == PlayerInfo.Shared.MascotUnitID;
    }

    private void OnClick()
    {
        Owner.OnDetailBtnClick(_unitDefinition);
    }

    public void OnDestroy()
    {
        // Destroys the clipped sprite component at once, then clears the references this slot
        // holds.
        GameObject.DestroyImmediate(unitPortrait);
        unitPortrait = null;
        Owner        = null;
    }
}

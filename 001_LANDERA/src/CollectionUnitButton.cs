/*
 * Shows one battle character as a collection cell: star grade, portrait, class label, a medal when
 * the growth-hero tracking list holds the character's key, and a contract mark when its
 * acquisition list names CONTRACT_MOTHER. Init must run before Lock or a tap, since both read the
 * stored definition. Lock shows the lock overlay and turns the portrait into a silhouette for
 * grades above the hard-lock grade. Such cells ignore taps, and every other tap hands the
 * definition to the owning CollectionUIManager.
 */
using UnityEngine;
using System;

public class CollectionUnitButton : MonoBehaviour
{
    /// <summary>
    /// Set only by Init. Lock and tk2dEvent_OpenDetail read it, so they need Init to have run
    /// first.
    /// </summary>
    private BattleCharacterDefinition charDefinition;
    [SerializeField] private StarSetting star;
    [SerializeField] private tk2dSprite classLabel;
    [SerializeField] private tk2dSprite unitLock;
    [SerializeField] private tk2dSprite sprContract;
    [SerializeField] private tk2dClippedSprite unitPortrait;
    [SerializeField] private GameObject medal; // 성장 영웅 사용 완료 아이콘.
    /// <summary>
    /// Filled by SetOwner or by Init. Init keeps the earlier owner when it is passed null.
    /// </summary>
    private CollectionUIManager _owner;

    [SerializeField] tk2dSprite sprNew;
    
    public BattleCharacterDefinition CharDefinition
    {
        get{ return charDefinition; }
    }

    /// <summary>
    /// A locked unit whose grade is strictly above this value is silhouetted and cannot be opened.
    /// With 4, a locked grade 5 unit ignores taps, while a locked grade 4 unit still opens its
    /// details.
    /// </summary>
    private int hardLockGrade = 4;

    private readonly Color kCOLOR_SILHOUETTE = new Color(0.976f, 0.921f, 0.847f);

    public void SetOwner( CollectionUIManager owner )
    {
        _owner = owner;
    }

    public void Init(BattleCharacterDefinition definition , CollectionUIManager owner = null)
    {
        charDefinition = definition;
        if(owner != null)
        {
            _owner = owner;
        }
        star.SetStar(charDefinition.grade, StarSetting.Anchor.Center);
        unitPortrait.SetSprite(charDefinition.FaceImageResourceName);
        DashExtension.ChangeClassLabelByClass(classLabel, charDefinition.battleClass.unitClassType);

        // 고유 키 값으로 트래킹 데이터를 확인한다.
        if( PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.GROWTH_HERO)
            && PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.GROWTH_HERO].ContainsKey(definition.keyname))
        {
            medal.SetActive(true);
        }
        else
        {
            medal.SetActive(false);
        }

        // 계약
        bool isContractUnit = false;
        // Names that are not in ListItemType are skipped, so Enum.Parse is only reached with a
        // defined name. The first CONTRACT_MOTHER ends the scan.
        foreach(string howToGetType in charDefinition.howToGetList)
        {
            if (Enum.IsDefined(typeof(CharacterEarnHelpUI.ListItemType), howToGetType))
            {
                if ((CharacterEarnHelpUI.ListItemType)Enum.Parse(typeof(CharacterEarnHelpUI.ListItemType), howToGetType) == CharacterEarnHelpUI.ListItemType.CONTRACT_MOTHER)
                {
                    isContractUnit = true;
                    break;
                }
            }
        }
        sprContract.gameObject.SetActive(isContractUnit);
    }

    public void ChangeSilhouette(tk2dBaseSprite sprite)
    {
        // While the shared material has no texture, it takes the texture of the first sprite
        // passed here. Later sprites reuse that texture instead of their own.
        if (ResourceManager.Shared.sharedSilhouetteMaterial.mainTexture == null)
        {
            ResourceManager.Shared.sharedSilhouetteMaterial.mainTexture = sprite.renderer.material.mainTexture;
        }

        // Every silhouetted sprite is given the same shared material object.
        sprite.renderer.material = ResourceManager.Shared.sharedSilhouetteMaterial;
        sprite.color = kCOLOR_SILHOUETTE;
    }

    public void Unlock()
    {
        unitLock.gameObject.SetActive(false);
    }

    public void Lock( int hard_lock_grade = 4 )
    {
        hardLockGrade = hard_lock_grade;
        unitLock.gameObject.SetActive(true);

        if( charDefinition.grade > hardLockGrade )
        {
            ChangeSilhouette(unitPortrait);
        }
    }

    public void SetNew(bool enable)
    {
        if (sprNew)
        {
            sprNew.gameObject.SetActive(enable);
        }
    }

    public bool isNew()
    {
        if (sprNew)
        {
            return sprNew.gameObject.activeSelf;
        }
        else
            return false;
    }

    public void tk2dEvent_OpenDetail()
    {
        if (unitLock.gameObject.activeSelf && charDefinition.grade > hardLockGrade)
        {
            return;
        }
        _owner.OnDetailBtnClick(charDefinition);
    }
    
    void OnDestroy()
    {
        // Destroys the portrait component at once, not the cell's GameObject.
        DestroyImmediate(unitPortrait);
        unitPortrait = null;
    }
}

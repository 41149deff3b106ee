/*
 * Builds rows for a character illustration collection, where each row holds up to two upgrade
 * chains of three characters and each cell shows a portrait, grade stars and a lock state.
 * IllustCollectionLayoutItem.SetHeroUnit fills six slots from two base definitions by following
 * upgradeTargetCharacterID twice per chain, hides the empty slots and calls Init on the rest. Lock
 * or Unlock is applied to a cell after Init. Lock stores a grade threshold that
 * tk2dEvent_OpenDetail reuses to decide whether a locked cell may still pass its definition to the
 * owner.
 */
using UnityEngine;

public class IllustCollectionButton : MonoBehaviour
{
    private BattleCharacterDefinition charDefinition;
    public BattleCharacterDefinition CharDefinition
    {
        get { return charDefinition; }
    }

    [SerializeField] private StarSetting star;
    [SerializeField] private tk2dSprite classLabel;
    [SerializeField] private tk2dSprite unitLock;
    [SerializeField] private tk2dSprite sprContract;
    [SerializeField] private tk2dClippedSprite unitPortrait;
    [SerializeField] private GameObject medal;
    [SerializeField] private tk2dSprite sprNew;

    /// <summary>
    /// Tint given to locked portraits whose grade is above the threshold, alongside the shared
    /// silhouette material.
    /// </summary>
    private readonly Color kCOLOR_SILHOUETTE = new Color(0.976f, 0.921f, 0.847f);

    private IllustCollectionUIManager _owner;

    /// <summary>
    /// Defaults to 4 until Lock stores a new value; both Lock and tk2dEvent_OpenDetail compare the
    /// grade against it.
    /// </summary>
    private int hardLockGrade = 4;

    /// <summary>
    /// Sets only data, stars and portrait; the lock overlay and collider stay as they were until
    /// Lock or Unlock is called.
    /// </summary>
    public void Init(BattleCharacterDefinition definition, IllustCollectionUIManager owner)
    {
        charDefinition = definition;
        _owner = owner;

        star.SetStar(charDefinition.grade);
        unitPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, charDefinition.FaceImageResourceName);
    }

    public void Unlock()
    {
        unitLock.gameObject.SetActive(false);
        collider.enabled = true;
    }

    public void Lock(int hard_lock_grade = 4)
    {
        hardLockGrade = hard_lock_grade;

        unitLock.gameObject.SetActive(true);
        // With threshold 4, a locked grade-5 character becomes a silhouette, while a locked
        // grade-3 character keeps its normal portrait under the lock icon.
        if (charDefinition.grade > hardLockGrade)
        {
            ChangeSilhouette(unitPortrait);
        }
        collider.enabled = false;
    }

    public void ChangeSilhouette(tk2dBaseSprite sprite)
    {
        // The shared material gets a texture only while it has none, so the first sprite passed
        // here supplies it and later calls keep that texture.
        if (ResourceManager.Shared.sharedSilhouetteMaterial.mainTexture == null)
        {
            ResourceManager.Shared.sharedSilhouetteMaterial.mainTexture = sprite.renderer.material.mainTexture;
        }
        // Every silhouetted sprite is switched to the same shared material instance.
        sprite.renderer.material = ResourceManager.Shared.sharedSilhouetteMaterial;
        sprite.color = kCOLOR_SILHOUETTE;
    }

    public void SetNew(bool enable)
    {
        if (sprNew)
        {
            sprNew.gameObject.SetActive(enable);
        }
    }

    public void tk2dEvent_OpenDetail()
    {
        // A locked cell still opens its detail when its grade is at or below the stored threshold.
        if (unitLock.gameObject.activeSelf && charDefinition.grade > hardLockGrade)
        {
            return;
        }

        _owner.OnDetailBtnClick(charDefinition);
    }

    void OnDestroy()
    {
        DestroyImmediate(unitPortrait);
        unitPortrait = null;
    }
}


public class IllustCollectionLayoutItem : tk2dUILayout
{
    public GameObject splitLine;
    public IllustCollectionButton[] collectionUnits = new IllustCollectionButton[6];

    /// <summary>
    /// True only when every slot's GameObject is inactive, for example after SetHeroUnit hid all
    /// six.
    /// </summary>
    public bool IsEmptyLayout
    {
        get
        {
            foreach (IllustCollectionButton item in collectionUnits)
            {
                if (item.gameObject.activeSelf)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public void SetHeroUnit(GameObject parent, BattleCharacterDefinition[] units, IllustCollectionUIManager owner)
    {
        // Slots 0 to 2 hold the first chain and slots 3 to 5 the second; units is read at indexes
        // 0 and 1.
        BattleCharacterDefinition[] defs = new BattleCharacterDefinition[collectionUnits.Length];

        if (units[0] != null)
        {
            defs[0] = units[0];
            // Each chain is the base character, its upgrade target, then that target's own upgrade
            // target.
            defs[1] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(units[0].upgradeTargetCharacterID);
            defs[2] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(defs[1].upgradeTargetCharacterID);
        }

        if (units[1] != null)
        {
            // The separator is shown only when a second chain exists.
            splitLine.SetActive(true);
            defs[3] = units[1];
            defs[4] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(units[1].upgradeTargetCharacterID);
            defs[5] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(defs[4].upgradeTargetCharacterID);
        }
        else
        {
            splitLine.SetActive(false);
        }


        for (int i = 0; i < defs.Length; i++)
        {
            // A null entry, from a missing base or a failed lookup, hides that slot instead of
            // initialising it.
            if (defs[i] == null)
            {
                collectionUnits[i].gameObject.SetActive(false);
            }
            else
            {
                collectionUnits[i].gameObject.SetActive(true);
                collectionUnits[i].Init(defs[i], owner);
            }
        }
    }
}

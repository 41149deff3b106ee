/*
 * A recyclable scroll entry for the weapon collection that stacks up to four sections top-down: a
 * description bar, a split header, a legendary row and a normal row. _height tracks the space used
 * so far. Each Set method places its section just below that and then adds its height, so calls
 * must follow display order, and Clear must reset the entry before reuse. Weapon slots are locked
 * or unlocked from a list of collected weapon IDs. The new badge appears only on collected weapons
 * that LocalNewController reports as new.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class WeaponCollectionScrollItem : RecycleScrollItem
{
    #region [:: Constant ::]
    /// <summary>
    /// Height added by each section type: description bar, split header, and a six-slot row.
    /// </summary>
    public const float _COLLECTION_DESC_HEIGHT = 38f;
    public const float _COLLECTION_SPLIT_HEIGHT = 111f;
    public const float _COLLECTION_ITEM_HEIGHT = 138f;
    #endregion

    #region [:: Member Variable ::]
    private int _index;

    public GameObject totalDescBar;
    public MovingText movingTextTotalDesc;
    public tk2dTextMesh txtTotalDesc;

    public GameObject splitLine;
    public GameObject splitLineArrowRight;
    public GameObject splitLineArrowLeft;
    public tk2dTextMesh splitLineTitle;
    public tk2dTextMesh splitLineText;

    public WeaponCollectionLayoutItem legend;
    public WeaponCollectionLayoutItem normal;
    
    /// <summary>
    /// Space used by the sections placed so far, which is also the offset of the next section.
    /// </summary>
    private float _height;
    #endregion

    #region [:: Property ::]
    public int Index
    {
        get
        {
            return this._index;
        }
        set
        {
            this._index = value;
        }
    }
    #endregion

    #region [:: Init ::]
    public void SetOwner(WeaponCollectionUIManager owner)
    {
        foreach (var item in this.legend.collectionWeapons)
        {
            item.SetOwner(owner);
        }

        foreach (var item in this.normal.collectionWeapons)
        {
            item.SetOwner(owner);
        }
    }

    #endregion

    #region [:: Monobehavior Callback ::]
    void Update()
    {
        if(this.movingTextTotalDesc != null)
            this.movingTextTotalDesc.AdvanceTime(Time.deltaTime);
    }
    #endregion

    #region [:: Custom Function ::]
    /// <summary>
    /// Hides every section and resets the height, so the next Set call starts at the top.
    /// </summary>
    public void Clear()
    {
        this.totalDescBar.SetActive(false);
        this.splitLine.SetActive(false);
        this.legend.gameObject.SetActive(false);
        this.normal.gameObject.SetActive(false);
        this._height = 0f;
    }

    public void SetDescBarAll()
    {
        this.totalDescBar.SetActive(true);        
        this.txtTotalDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEAPON_CAT_TIP"));
        this._height += _COLLECTION_DESC_HEIGHT;
    }

    public void SetSplit(string title, string text)
    {
        this.splitLine.SetActive(true);
        // Example: after the description bar the height is 38, so the line sits at y -65 and the
        // height becomes 149.
        this.splitLine.transform.SetLocalY(- this._height - 27.0f);
        this._height += _COLLECTION_SPLIT_HEIGHT;

        this.splitLineTitle.text = TextLocaleDefinition.GetCurrentLocaleText(title);
        this.splitLineText.text = TextLocaleDefinition.GetCurrentLocaleText(text);
        // Committing first makes the bounds reflect the new title. The arrows are then placed 24
        // units outside each side of the title.
        this.splitLineTitle.Commit();

        this.splitLineArrowLeft.SetLocalX(-this.splitLineTitle.renderer.bounds.extents.x - 24.0f);
        this.splitLineArrowRight.SetLocalX(this.splitLineTitle.renderer.bounds.extents.x + 24.0f);
    }

    public void SetLegendWeapon(BattleWeaponDefinition first, BattleWeaponDefinition second, List<string> collectedWeaponIDList)
    {
        this.legend.gameObject.SetActive(true);
        // The row is placed 66 units below the current height. For example, after the bar and
        // split (149) it sits at y -215 and the height becomes 287.
        this.legend.transform.SetLocalY(- this._height - 66.0f);
        this._height += _COLLECTION_ITEM_HEIGHT;

        // Same slot layout as WeaponCollectionLayoutItem.SetLegendaryWeapon: first chain in slots
        // 0-2, second chain in 3-5.
        var chainWeapons = new BattleWeaponDefinition[6];
        //set 1
        if (first != null)
        {
            chainWeapons[0] = first;
            chainWeapons[1] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(first.UpgradeTargetWeapon);
            chainWeapons[2] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(chainWeapons[1].UpgradeTargetWeapon);
        }
        //set 2
        if (second != null)
        {
            this.legend.splitLine.SetActive(true);
            chainWeapons[3] = second;
            chainWeapons[4] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(second.UpgradeTargetWeapon);
            chainWeapons[5] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(chainWeapons[4].UpgradeTargetWeapon);
        }
        else
        {
            this.legend.splitLine.SetActive(false);
        }

        // Without a second chain only three slots are filled, and the loop after this one hides
        // the rest.
        var count = second == null ? 3 : 6;
        int k = 0;
        for (int i = 0; i < count; ++i)
        {
            this.legend.collectionWeapons[k].gameObject.SetActive(true);
            // Init is called without an owner, so these buttons keep the owner set through
            // SetOwner.
            this.legend.collectionWeapons[k].Init(chainWeapons[i]);
            // A collected weapon is unlocked and gets its badge from LocalNewController. Any other
            // weapon is locked and its badge is turned off.
            if (collectedWeaponIDList.Contains(this.legend.collectionWeapons[i].Definition.keyname))
            {
                this.legend.collectionWeapons[k].Unlock();
                this.legend.collectionWeapons[k].SetNew(LocalNewController.Shared.IsNew(LocalNewController.NewType.WeaponCollection, this.legend.collectionWeapons[k].Definition.keyname));
            }
            else
            {
                this.legend.collectionWeapons[k].Lock();
                this.legend.collectionWeapons[k].SetNew(false);
            }
            k++;
        }

        // Hides every slot past the last one filled, so stale buttons from earlier use do not stay
        // visible.
        for (int i = k; i < 6; ++i)
        {
            this.legend.collectionWeapons[i].gameObject.SetActive(false);
        }
    }

    public void SetNormalWeapon(List<BattleWeaponDefinition> weaponDefList, int startIndex, List<string> collectedWeaponIDList)
    {
        this.normal.gameObject.SetActive(true);
        this.normal.transform.SetLocalY(- this._height - 66.0f);
        this._height += _COLLECTION_ITEM_HEIGHT;

        // Takes a window of at most six definitions starting at startIndex. For example, Count 14
        // with startIndex 12 gives lastIndex 14, filling two slots and hiding four; a startIndex
        // at or past Count fills none.
        var lastIndex = weaponDefList.Count < startIndex + 6 ? weaponDefList.Count : startIndex + 6;
        int k = 0;
        for (int i = startIndex; i < lastIndex; ++i)
        {
            this.normal.collectionWeapons[k].gameObject.SetActive(true);
            this.normal.collectionWeapons[k].Init(weaponDefList[i]);
            if (collectedWeaponIDList.Contains(this.normal.collectionWeapons[k].Definition.keyname))
            {
                this.normal.collectionWeapons[k].Unlock();
                this.normal.collectionWeapons[k].SetNew(LocalNewController.Shared.IsNew(LocalNewController.NewType.WeaponCollection, this.normal.collectionWeapons[k].Definition.keyname));
            }
            else
            {
                this.normal.collectionWeapons[k].Lock();
                this.normal.collectionWeapons[k].SetNew(false);
            }
            k++;
        }

        for (int i = k; i < 6; ++i)
        {
            this.normal.collectionWeapons[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Updates only the badges, without calling Init again. Hidden slots keep their last Definition
    /// and are checked too. Slots never initialised have a null Definition and get their badge
    /// turned off.
    /// </summary>
    public void RefreshNew(List<string> collectedWeaponIDList)
    {
        foreach (var item in this.legend.collectionWeapons)
        {
            if (item.Definition != null && collectedWeaponIDList.Contains(item.Definition.keyname))
            {
                item.SetNew(LocalNewController.Shared.IsNew(LocalNewController.NewType.WeaponCollection, item.Definition.keyname));
            }
            else
            {
                item.SetNew(false);
            }
        }

        foreach (var item in this.normal.collectionWeapons)
        {
            if (item.Definition != null && collectedWeaponIDList.Contains(item.Definition.keyname))
            {
                item.SetNew(LocalNewController.Shared.IsNew(LocalNewController.NewType.WeaponCollection, item.Definition.keyname));
            }
            else
            {
                item.SetNew(false);
            }
        }
    }
    #endregion
}

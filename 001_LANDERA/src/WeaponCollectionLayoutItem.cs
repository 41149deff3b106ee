/*
 * A row of six weapon collection buttons filled from upgrade chains. Each starting weapon is
 * followed through its UpgradeTargetWeapon links in the local database, and each definition found
 * goes into the next slot. Slots with no definition are hidden. Legendary rows hold up to two
 * three-step chains separated by a split line; destiny rows hold one six-step chain.
 */
using UnityEngine;

public class WeaponCollectionLayoutItem : tk2dUILayout
{    
    #region [:: Member Variable ::]
    public GameObject splitLine;
    /// <summary>
    /// The Set methods write chain slots up to index 5, so this array needs at least six buttons.
    /// </summary>
    public WeaponCollectionButton[] collectionWeapons = new WeaponCollectionButton[6];
    #endregion    

    #region [:: Property ::]
    /// <summary>
    /// True when no button's GameObject is active, and also for an empty array.
    /// </summary>
    public bool IsEmptyLayout
    {
        get
        {
            foreach (var item in this.collectionWeapons)
            {
                if (item.gameObject.activeSelf)
                    return false;
            }

            return true;
        }
    }
    #endregion

    #region [:: Init ::]
    /// <summary>
    /// Reads weapons[0] and weapons[1], so the array must have at least two entries; either entry
    /// may be null.
    /// </summary>
    public void SetLegendaryWeapon(GameObject parent, BattleWeaponDefinition[] weapons, WeaponCollectionUIManager owner)
    {
        // Slots 0-2 hold the first chain (the weapon, its upgrade, and that upgrade's upgrade),
        // and slots 3-5 hold the second.
        var chainWeapons = new BattleWeaponDefinition[this.collectionWeapons.Length];
        //set 1
        if (weapons[0] != null)
        {
            chainWeapons[0] = weapons[0];            
            chainWeapons[1] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(weapons[0].UpgradeTargetWeapon);
            chainWeapons[2] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(chainWeapons[1].UpgradeTargetWeapon);
        }
        //set 2
        if (weapons[1] != null)
        {
            // The split line shows only when a second chain exists. For example, weapons {A, null}
            // fills slots 0-2 and hides slots 3-5 and the line.
            this.splitLine.SetActive(true);
            chainWeapons[3] = weapons[1];
            chainWeapons[4] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(weapons[1].UpgradeTargetWeapon);
            chainWeapons[5] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(chainWeapons[4].UpgradeTargetWeapon);
        }
        else
        {
            this.splitLine.SetActive(false);
        }

        // Null entries hide their slot. All other slots are shown and initialised again with the
        // given owner.
        for (int i = 0; i < chainWeapons.Length; ++i)
        {
            if (chainWeapons[i] == null)
                this.collectionWeapons[i].gameObject.SetActive(false);
            else
            {
                this.collectionWeapons[i].gameObject.SetActive(true);
                this.collectionWeapons[i].Init(chainWeapons[i], owner);
            }
        }
    }

    public void SetDestinyWeapon(GameObject parent, BattleWeaponDefinition weapon, WeaponCollectionUIManager owner)
    {
        // One chain: each slot holds the upgrade target of the slot before it, five steps on from
        // the start weapon.
        var chainWeapons = new BattleWeaponDefinition[this.collectionWeapons.Length];

        if (weapon != null)
        {
            chainWeapons[0] = weapon;
            chainWeapons[1] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(weapon.UpgradeTargetWeapon);
            chainWeapons[2] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(chainWeapons[1].UpgradeTargetWeapon);
            chainWeapons[3] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(chainWeapons[2].UpgradeTargetWeapon);
            chainWeapons[4] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(chainWeapons[3].UpgradeTargetWeapon);
            chainWeapons[5] = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(chainWeapons[4].UpgradeTargetWeapon);
        }

        for (int i = 0; i < chainWeapons.Length; ++i)
        {
            if (chainWeapons[i] == null)
                this.collectionWeapons[i].gameObject.SetActive(false);
            else
            {
                this.collectionWeapons[i].gameObject.SetActive(true);
                this.collectionWeapons[i].Init(chainWeapons[i], owner);
            }
        }
    }
    #endregion
    #region [:: Monobehavior Callback ::]
    void OnDestroy()
    {
        for (int i = 0; i < this.collectionWeapons.Length; ++i)
        {
            // Clears only the array references; the buttons themselves are not destroyed here.
            this.collectionWeapons[i] = null;
        }
    }
    #endregion
}

/*
 * Fills one row of six collection buttons with characters from upgrade chains, following
 * upgradeTargetCharacterID from each base unit. SetHeroUnit fills two chains of three, using slots
 * 0 to 2 and 3 to 5, and shows the split line only when a second chain exists. SetDestinyHeroUnit
 * fills one chain of up to six. Any slot left null hides its button, and IsEmptyLayout reports
 * whether every button ended up hidden.
 */
using UnityEngine;
using WELROFEN;

public class CollectionLayoutItem : tk2dUILayout
{
    public GameObject splitLine;
    /// <summary>
    /// Slot count comes from this array's length. Both fill methods size their lists from it and
    /// write up to index 5.
    /// </summary>
    public CollectionUnitButton[] collectionUnits = new CollectionUnitButton[6];

    /// <summary>
    /// True only when no button's own active flag is set; activeSelf ignores the state of parent
    /// objects.
    /// </summary>
    public bool IsEmptyLayout
    {
        get
        {
            foreach (CollectionUnitButton unit in collectionUnits)
            {
                if (unit.gameObject.activeSelf == true) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Reads units[0] and units[1], so the array needs at least two entries. A null entry leaves
    /// its three slots empty.
    /// </summary>
    public void SetHeroUnit(GameObject parent, BattleCharacterDefinition[] units, CollectionUIManager owner)
    {
        BattleCharacterDefinition[] list = new BattleCharacterDefinition[collectionUnits.Length];

        if (units[0] != null)
        {
            list[0] = units[0];
            // Slots 1 and 2 hold the base unit's upgrade target and that target's own upgrade
            // target.
            list[1] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(units[0].upgradeTargetCharacterID);
            list[2] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[1].upgradeTargetCharacterID);
        }

        if (units[1] != null)
        {
            splitLine.SetActive(true);
            list[3] = units[1];
            list[4] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(units[1].upgradeTargetCharacterID);
            list[5] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[4].upgradeTargetCharacterID);
        }
        else
        {
            splitLine.SetActive(false);
        }

        // Shows and initializes each button that received a definition and hides the rest, so
        // buttons from an earlier fill are cleared.
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] == null)
            {
                collectionUnits[i].gameObject.SetActive(false);
            }
            else
            {
                collectionUnits[i].gameObject.SetActive(true);
                collectionUnits[i].Init(list[i], owner);
            }
        }
    }

    public void SetDestinyHeroUnit(GameObject parent, BattleCharacterDefinition unit, CollectionUIManager owner)
    {
        BattleCharacterDefinition[] list = new BattleCharacterDefinition[collectionUnits.Length];

        // Follows five upgrade steps from the base unit, one for each following slot.
        if (unit != null)
        {
            list[0] = unit;
            list[1] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(unit.upgradeTargetCharacterID);
            list[2] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[1].upgradeTargetCharacterID);
            list[3] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[2].upgradeTargetCharacterID);
            list[4] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[3].upgradeTargetCharacterID);
            list[5] = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(list[4].upgradeTargetCharacterID);
        }

        // Same show-or-hide pass as in SetHeroUnit, over the single six-slot chain.
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] == null)
            {
                collectionUnits[i].gameObject.SetActive(false);
            }
            else
            {
                collectionUnits[i].gameObject.SetActive(true);
                collectionUnits[i].Init(list[i], owner);
            }
        }
    }
}

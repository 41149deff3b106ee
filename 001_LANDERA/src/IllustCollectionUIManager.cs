/*
 * Shows the hero illustration collection as a scrollable grid of pooled six-slot rows, filtered by
 * unit class through a toggle group. Awake registers the row pool, reads the collected ID list and
 * copies every HERO definition into allCharacterList. Init then sorts that array, builds the
 * all-classes view and refreshes the new markers. SetUnitList filters by class, counts collected
 * entries and passes the kept definitions to SetUnitButtonList. That method fills the rows and
 * records unlocked definitions in _unlockList for the detail popup. ClearAll returns the rows to
 * the pool before each rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
public class IllustCollectionUIManager : Popup
{
	/// <summary>
	/// Height given to each row of six units when it is added to the scroll layout.
	/// </summary>
	const float kITEM_SIZE = 135;
    public const string kILLUST_COLLECTION_ITEM_UI_POOL_KEY = "illust.item.ui.pool";

    /// <summary>
    /// Key names of collected units; a slot is unlocked and counted only when its keyname appears
    /// here.
    /// </summary>
    public List<string> collectedUnitIDList;

    public tk2dUIScrollableArea scrollArea;
    public tk2dUIToggleButtonGroup toggleBtnGroup;

    public GameObject[] toggle_NewSprite_On;
    public GameObject[] toggle_NewSprite_Off;

    public tk2dTextMesh txtUnitCount;
    public tk2dTextMesh txtTitleDesc;

    public tk2dUILayout totalDescriptionBar;
    public MovingText movingTextTotalDesc;
    public tk2dTextMesh txtTotalDesc;

    public List<tk2dUILayout> icLayoutList = new List<tk2dUILayout>();

    public BattleCharacterDefinition[] allCharacterList;
    List<BattleCharacterDefinition> navigateDefList;

    /// <summary>
    /// Definitions of the unlocked units in the current view. SetUnitButtonList rebuilds it and
    /// OnDetailBtnClick passes it to the detail popup.
    /// </summary>
    List<BattleCharacterDefinition> _unlockList = new List<BattleCharacterDefinition>();

    public GameObject illustBlackScreen;
    PortraitMaker illustPortrait;

    void Awake()
    {
        Pooling(ResourceManager.Shared.defaultPoolManager);

        collectedUnitIDList = CollectionData.Get().IllustIDList;

        // Makes two passes over the definitions. The first counts HERO definitions so the array is
        // sized exactly, and the second copies them in their original order.
        var definitions = LocalDatabase.Shared.GetDefinitions<BattleCharacterDefinition>();
        var count = definitions.Length;
        int _num = 0;
        for (int i = 0; i < count; i++)
        {
            if (definitions[i].Type == BattleUnitType.HERO)
                _num++;
        }
        allCharacterList = new BattleCharacterDefinition[_num];
        _num = 0;
        for (int i = 0; i < count; i++)
        {
            if (definitions[i].Type == BattleUnitType.HERO)
                allCharacterList[_num++] = definitions[i];
        }

        illustBlackScreen.SetActive(false);
    }

    void OnDisable()
    {
        if (illustPortrait != null)
        {
            illustPortrait.Release();
            illustPortrait = null;
        }
    }

    /// <summary>
    /// Recomputes new markers only for visible, collected slots whose class matches def. It then
    /// turns that class's two toggle markers on when any of those slots is still new. Locked slots
    /// keep their current marker.
    /// </summary>
    public void RefreshNew(BattleCharacterDefinition def)
    {
        var isNew = false;
        foreach (var layout in icLayoutList)
        {
            var item = layout.GetComponent<IllustCollectionLayoutItem>();
            if ((item == null) || item.IsEmptyLayout)
            {
                continue;
            }

            foreach (var cunit in item.collectionUnits)
            {
                if (!cunit.gameObject.activeSelf)
                    continue;
                if (cunit.CharDefinition.battleClass.unitClassType != def.battleClass.unitClassType)
                    continue;

                if (collectedUnitIDList.Contains(cunit.CharDefinition.keyname))
                {
                    if (LocalNewController.Shared.IsNew(LocalNewController.NewType.IllustCollection, cunit.CharDefinition.keyname))
                    {
                        cunit.SetNew(true);
                        isNew = true;
                    }
                    else
                    {
                        cunit.SetNew(false);
                    }
                }
            }
        }
        // The class enum value is used directly as the index into both marker arrays.
        var classIndex = (int)def.battleClass.unitClassType;
        toggle_NewSprite_On[classIndex].SetActive(isNew);
        toggle_NewSprite_Off[classIndex].SetActive(isNew);
    }

    public void RefreshNewALL()
    {
        // Six flags, one per class enum value 0 to 5, so all six toggles are updated in the loop
        // below.
        var count = 6;
        var classNew = new bool[6];
        foreach (var layout in icLayoutList)
        {
            var item = layout.GetComponent<IllustCollectionLayoutItem>();
            if ((item == null) || item.IsEmptyLayout)
            {
                continue;
            }

            foreach (var cunit in item.collectionUnits)
            {
                if (!cunit.gameObject.activeSelf)
                    continue;
                if (collectedUnitIDList.Contains(cunit.CharDefinition.keyname))
                {
                    if (LocalNewController.Shared.IsNew(LocalNewController.NewType.IllustCollection, cunit.CharDefinition.keyname))
                    {
                        cunit.SetNew(true);
                        classNew[(int)cunit.CharDefinition.battleClass.unitClassType] = true;
                    }
                    else
                    {
                        cunit.SetNew(false);
                    }
                }
            }
        }
        for (int i = 0; i < count; i++)
        {
            toggle_NewSprite_On[i].SetActive(classNew[i]);
            toggle_NewSprite_Off[i].SetActive(classNew[i]);
        }
    }

    public override void Init()
    {
        AudioManager.Shared.Play("SND_MENU_QUEST", false);

        // Selects toggle 0, which OnToggleBtn treats as the all-classes view, to match the
        // unfiltered list built next.
        toggleBtnGroup.SelectedIndex = 0;
        Sort();
        // With checkClass false the class argument is ignored and every hero is listed.
        SetUnitList(UnitClassType.CLA_HUNTER, false);        
        RefreshNewALL();
    }

    public override void Exit()
    {
        ClearAll();

        PopupUIManager.Shared.ListPop(this, true);
    }

    /// <summary>
    /// Returns every row in icLayoutList to the pool and empties the list. It then sets every entry
    /// still in the content container to size zero.
    /// </summary>
    public void ClearAll()
    {
        foreach (var obj in icLayoutList)
        {
            KyExtension.ReleasePoolItem(obj.gameObject);
        }
        icLayoutList.Clear();
        foreach (var item in scrollArea.ContentLayoutContainer.layoutItems)
        {
            item.itemSize = 0;
        }
    }

    /// <summary>
    /// Sorts the list in place with two bubble-sort passes, first by class value and then by grade.
    /// Swaps happen only on strict less-than, so the grade pass keeps class order among equal
    /// grades. For example, grade 5, grade 4 and grade 4 units end as the two grade 4 units in
    /// ascending class value, then the grade 5 unit.
    /// </summary>
    public void Sort(List<BattleCharacterDefinition> list)
    {
        for (int i = list.Count - 1; i >= 0; --i)
        {
            for (int j = list.Count - 1; j > 0; --j)
            {
                if (list[j].battleClass.unitClassType < list[j - 1].battleClass.unitClassType)
                    KyUtil.SwapList(list, j, j - 1);
            }
        }
        for (int i = list.Count - 1; i >= 0; --i)
        {
            for (int j = list.Count - 1; j > 0; --j)
            {
                if (list[j].grade < list[j - 1].grade)
                    KyUtil.SwapList(list, j, j - 1);
            }
        }
    }

    /// <summary>
    /// Applies the same two-pass sort to allCharacterList in place, giving ascending grade with
    /// ties kept in ascending class value.
    /// </summary>
    public void Sort()
    {
        for (int i = allCharacterList.Length - 1; i >= 0; --i)
        {
            for (int j = allCharacterList.Length - 1; j > 0; --j)
            {
                if (allCharacterList[j].battleClass.unitClassType < allCharacterList[j - 1].battleClass.unitClassType)
                    KyUtil.SwapList(allCharacterList, j, j - 1);
            }
        }
        for (int i = allCharacterList.Length - 1; i >= 0; --i)
        {
            for (int j = allCharacterList.Length - 1; j > 0; --j)
            {
                if (allCharacterList[j].grade < allCharacterList[j - 1].grade)
                    KyUtil.SwapList(allCharacterList, j, j - 1);
            }
        }
    }

    public void SetUnitList(UnitClassType type, bool checkClass = true)
    {
        ClearAll();
        List<BattleCharacterDefinition> list = null;
        // Filtered view: keeps only heroes of the given class, in the sorted order.
        if (checkClass)
        {
            list = new List<BattleCharacterDefinition>();
            var count = allCharacterList.Length;
            for (int i = 0; i < count; i++)
            {
                if (allCharacterList[i].battleClass.unitClassType == type)
                {
                    list.Add(allCharacterList[i]);
                }
            }
        }
        else
        {
            // Unfiltered view: a copy of the whole sorted array.
            list = new List<BattleCharacterDefinition>(allCharacterList);
        }

        navigateDefList = new List<BattleCharacterDefinition>();
        var cutList = new List<BattleCharacterDefinition>();
        var totalCount = 0;
        var collectedCount = 0;
        foreach (var def in list)
        {
            // Heroes without a portrait are left out of the grid and of both counts. totalCount
            // counts the rest, and collectedCount counts those whose keyname is in
            // collectedUnitIDList.
            if (!string.IsNullOrEmpty(def.portrait))
            {
                cutList.Add(def);
                navigateDefList.Add(def);
                ++totalCount;
                if (collectedUnitIDList.Contains(def.keyname))
                    ++collectedCount;
            }
        }

        // A class view shows a class-specific label with only the collected count. The all view
        // shows collected over total, for example 12/40.
        if (checkClass)
        {
            switch (type)
            {
                case UnitClassType.CLA_WARRIOR:
                    txtUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_WARRIORS"), collectedCount);
                    break;
                case UnitClassType.CLA_PALADIN:
                    txtUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_PALADINS"), collectedCount);
                    break;
                case UnitClassType.CLA_ARCHER:
                    txtUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_ARCHERS"), collectedCount);
                    break;
                case UnitClassType.CLA_HUNTER:
                    txtUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_HUNTERS"), collectedCount);
                    break;
                case UnitClassType.CLA_WIZARD:
                    txtUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_WIZARDS"), collectedCount);
                    break;
                case UnitClassType.CLA_PRIEST:
                    txtUnitCount.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_PRIESTS"), collectedCount);
                    break;
            }
        }
        else
        {
            txtUnitCount.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_HAVE_CHA"), collectedCount, totalCount);
        }
        // Adds the description bar to the scroll container ahead of the unit rows.
        scrollArea.ContentLayoutContainer.AddLayout(totalDescriptionBar, tk2dUILayoutItem.AddPartyItem(87));
        SetUnitButtonList(cutList);
    }

    /// <summary>
    /// Fills rows of six in list order, so row r gets entries 6r to 6r+5. It reuses a row already
    /// in icLayoutList at that index or grabs a new one from the pool. Slots past the end of the
    /// list are hidden, so 14 units give three rows and the last row shows two.
    /// </summary>
    public void SetUnitButtonList(List<BattleCharacterDefinition> list)
    {
        int unitCount = list.Count;

        _unlockList.Clear();
        for (int i = 0; i < unitCount; i += 6)
        {
            tk2dUILayout icLayout;
            if (icLayoutList.Count > (i / 6))
            {
                icLayout = icLayoutList[(i / 6)];
            }
            else
            {
                icLayout = ResourceManager.Shared.GrabPoolObject(kILLUST_COLLECTION_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
                icLayoutList.Add(icLayout);

                scrollArea.ContentLayoutContainer.AddLayout(icLayout, tk2dUILayoutItem.AddPartyItem(kITEM_SIZE));
                // Resets the row's local Z after it is placed in the container.
                icLayout.transform.SetLocalZ(0);
            }

            int j = 0;
            var item = icLayout.GetComponent<IllustCollectionLayoutItem>();
            foreach (var cunit in item.collectionUnits)
            {
                if (list.Count > (i + j))
                {
                    cunit.gameObject.SetActive(true);
                    cunit.Init(list[i + j], this);
                    // Collected units are unlocked, added to _unlockList and given their stored
                    // new flag. The others are locked and never marked new.
                    if (collectedUnitIDList.Contains(cunit.CharDefinition.keyname))
                    {
                        _unlockList.Add(cunit.CharDefinition);
                        cunit.Unlock();

                        cunit.SetNew(LocalNewController.Shared.IsNew(LocalNewController.NewType.IllustCollection, cunit.CharDefinition.keyname));
                    }
                    else
                    {
                        cunit.Lock(99);
                        cunit.SetNew(false);
                    }
                }
                else
                {
                    cunit.gameObject.SetActive(false);
                }
                ++j;
            }

            // A row reported as empty is taken out of the container and destroyed.
            if (item.IsEmptyLayout)
            {
                scrollArea.ContentLayoutContainer.RemoveLayout(item);
                GameObject.Destroy(item.gameObject);
            }
        }

        // Sets the size of whichever entry is last in the container to 100.
        scrollArea.ContentLayoutContainer.layoutItems[scrollArea.ContentLayoutContainer.layoutItems.Count - 1].itemSize = 100;

        // The number of rows needed is the unit count divided by six, rounded up. For example, 13
        // units give 2 plus 1 for the remainder, so 3.
        var activeCount = unitCount / 6;
        if (unitCount % 6 > 0)
            ++activeCount;
        // Surplus rows are trimmed only when icLayoutList holds at least two more rows than
        // needed. In that case every surplus row is removed from the end, taken out of the
        // container and destroyed. With 3 rows needed and 5 held, two are removed; with 4 held,
        // none are.
        if (activeCount < icLayoutList.Count - 1)
        {
            var num = icLayoutList.Count - activeCount;
            for (int i = 0; i < num; i++)
            {
                var target = icLayoutList[icLayoutList.Count - 1];
                icLayoutList.Remove(target);
                scrollArea.ContentLayoutContainer.RemoveLayout(target);
                GameObject.Destroy(target.gameObject);
            }
        }
    }

#region tk2dEvent
    void tk2dEvent_Warrior()
    {
        SetUnitList(UnitClassType.CLA_WARRIOR);
    }

    void tk2dEvent_Archer()
    {
        SetUnitList(UnitClassType.CLA_ARCHER);
    }

    void tk2dEvent_Hunter()
    {
        SetUnitList(UnitClassType.CLA_HUNTER);
    }

    void tk2dEvent_Paladin()
    {
        SetUnitList(UnitClassType.CLA_PALADIN);
    }

    void tk2dEvent_Priest()
    {
        SetUnitList(UnitClassType.CLA_PRIEST);
    }

    void tk2dEvent_Wizard()
    {
        SetUnitList(UnitClassType.CLA_WIZARD);
    }

    void tk2dEvent_All()
    {
        SetUnitList(UnitClassType.CLA_HUNTER, false);
    }

    void tk2dEvent_Exit()
    {
        Exit();
    }

    /// <summary>
    /// Toggle index 0 is the all-classes view. Any other index k selects the class whose enum value
    /// is k - 1.
    /// </summary>
    void OnToggleBtn(tk2dUIToggleButtonGroup toggleBtnGroup)
    {
        if (toggleBtnGroup.SelectedIndex == 0)
        {
            tk2dEvent_All();
            return;
        }

        var classType = (UnitClassType)(toggleBtnGroup.SelectedIndex - 1);
        SetUnitList(classType);
    }
#endregion

#region Refresh Info
    /// <summary>
    /// Opens the detail popup with the unlocked definitions of the current view and the chosen one.
    /// </summary>
    public void OnDetailBtnClick(BattleCharacterDefinition def)
    {
        IllustUIController _illustController = PopupUIManager.Shared.CreatePopup(PopupType.IllustUIController, true).GetComponent<IllustUIController>();
        _illustController.Set(this, _unlockList, def);
    }

    /// <summary>
    /// Releases and destroys any portrait built for the detail view, hides the black screen and
    /// shows the resource bar again.
    /// </summary>
    public void OnDetailRelease()
    {
        if (illustPortrait != null)
        {
            illustPortrait.Release();
            GameObject.Destroy(illustPortrait.gameObject);
            illustPortrait = null;
        }
        illustBlackScreen.SetActive(false);
        PlayerInfoBar.Shared.resourceBar.gameObject.SetActive(true);
    }
#endregion

    void RotateToPortrait()
    {
    }

    /// <summary>
    /// Builds a new object named spName under this popup at its local origin. Its PortraitMaker
    /// gets the parts that PortraitDatas returns for that name.
    /// </summary>
    PortraitMaker SetPortrait(string spName)
    {
        GameObject go = new GameObject(spName);
        PortraitMaker sp = go.AddComponent<PortraitMaker>();
        sp.transform.parent = transform;
        sp.transform.localPosition = Vector3.zero;
        sp.SetParts(PortraitDatas.GetValue(spName));
        return sp;
    }
#region Pool
    /// <summary>
    /// Registers the row pool only if the pool manager has no context for this key, so later calls
    /// do nothing. Rows are instantiated from the resource path below, grab and release handlers
    /// are attached, and the new context is primed with Pooling(5).
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (!pool_manager.ExistPoolContext(IllustCollectionUIManager.kILLUST_COLLECTION_ITEM_UI_POOL_KEY))
        {
            var ctx = pool_manager.GetOrNewPoolContext(IllustCollectionUIManager.kILLUST_COLLECTION_ITEM_UI_POOL_KEY, null, null);
            ctx.ResourceKey = "UI/IllustCollection/IllustCollectionLayout";
            ctx.UserTag = null;
            ctx.OnGrabItem += IllustCollectionUIManager.HandlePool_OnGrabItem;
            ctx.OnReleaseItem += IllustCollectionUIManager.HandlePool_OnReleaseItem;
            ctx.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
            {
                GameObject go = Object.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return go;
            };
            ctx.Pooling(5);
        }
    }

    static GameObjectPoolManager.GameObjectNewDelegate dyx;
    /// <summary>
    /// A released row is detached from its parent and deactivated, while a grabbed row is only
    /// reactivated. The caller therefore has to place a grabbed row again, as SetUnitButtonList
    /// does through AddLayout.
    /// </summary>
    private static void HandlePool_OnReleaseItem(GameObject go)
    {
        go.transform.parent = null;
        go.SetActive(false);
    }

    private static void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
    }
#endregion
}

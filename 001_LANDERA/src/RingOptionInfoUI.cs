/*
 * Popup that lists the ring option help entries from LocalDatabase, filtered by a category tab
 * (main or sub) and by a star-grade sort toggle. Init opens on the MAIN category.
 * SetOptionCategory rebuilds the list each time: it hides every pooled row, then fills rows in
 * order through GetOptionView, which reuses rows or instantiates new ones spaced 45 units apart,
 * and it sizes the scroll area to match. A change of sort calls SetOptionCategory again with the
 * stored category, so only the grade filter changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class RingOptionInfoUI : Popup
{
    [SerializeField]
    private tk2dUIToggleButtonGroup     _tabToggleGroup;    
    [SerializeField]
    private tk2dUIToggleButtonGroup     _sortToggleGroup;   
    [SerializeField]
    private GameObject                  _prefab;
    [SerializeField]
    private Transform                   _infoViewScrollContent;
    [SerializeField]
    private tk2dUIScrollableArea        _infoViewScrollArea;
    [SerializeField]
    private GameObject                  _sortAll;
    [SerializeField]
    private StarSetting                 _sortStar;
    [SerializeField]
    private GameObject[]                _sortLockArray;
    [SerializeField]
    private tk2dTextMesh                _helpText;

    /// <summary>
    /// The last category shown, kept so that a change of sort can rebuild the same tab.
    /// </summary>
    private RingOptionHelpDefinition.OPTION_TYPE                _category;
    private List<RingOptionInfoView>                            _infoViewList = new List<RingOptionInfoView>();


    /// <summary>
    /// Raised before the popup removes itself from the popup list.
    /// </summary>
    public event VoidDelegate       OnExit;

    #region Overrider
    public override void Init()
    {
        SetOptionCategory(RingOptionHelpDefinition.OPTION_TYPE.MAIN);
    }

    public override void Exit()
    {
        if (OnExit != null)
            OnExit();
        PopupUIManager.Shared.ListPop(this);
    }
    #endregion


    private void OnDestroy()
    {
        _prefab = null;
    }

    private void OnSwitch_SortPanel()
    {
        _sortToggleGroup.gameObject.SetActive(!_sortToggleGroup.gameObject.activeSelf);
    }

    /// <summary>
    /// The list is rebuilt before the panel closes. Index 0 means "all" and shows _sortAll, and any
    /// other index shows that many stars.
    /// </summary>
    private void OnToggle_SortPanel(tk2dUIToggleButtonGroup t)
    {
        SetOptionCategory(_category);
        _sortToggleGroup.gameObject.SetActive(false);
        _sortAll.SetActive(t.SelectedIndex == 0);
        _sortStar.SetStar(t.SelectedIndex, StarSetting.Anchor.Left);
    }

    private void OnToggle_Category(tk2dUIToggleButtonGroup t)
    {
        // The tab index is cast straight to OPTION_TYPE, so the order of the tabs must match the
        // order of the enum.
        SetOptionCategory((RingOptionHelpDefinition.OPTION_TYPE)t.SelectedIndex);
    }

    public void SetOptionCategory(RingOptionHelpDefinition.OPTION_TYPE category)
    {
        _category = category;

        switch (category)
        {
            case RingOptionHelpDefinition.OPTION_TYPE.MAIN:
                _helpText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_MAIN_OPTION_HELP");
                break;
            case RingOptionHelpDefinition.OPTION_TYPE.SUB:
                _helpText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_SUB_OPTION_HELP");
                break;
        }

        foreach (var info in _infoViewList)
            info.gameObject.SetActive(false);

        // Index 0 is the "All" filter and indices 1 to 6 are grades, and all of them start locked.
        bool[] lockArray = new bool[7];
        for (int a = 0; a < 7; ++a)
            lockArray[a] = true;

        int contentCount = 0;
        foreach (var inDef in LocalDatabase.Shared.GetDefinitions<RingOptionHelpDefinition>())
        {
            // Locks are computed over every definition, whatever its category; grades outside 1 to
            // 6 unlock nothing. Example: entries of grades 2 and 5 only leave filters 1, 3, 4 and
            // 6 locked.
            if (0 < inDef.grade && inDef.grade <= 6)
            {
                lockArray[inDef.grade] = false;
                lockArray[0] = false;           // All 표시는 무조건 제외
            }

            if (inDef.optionType != category)
                continue;
            else
            {
                // Sort index 0 accepts every grade, and any other index accepts only entries with
                // that exact grade.
                if (_sortToggleGroup.SelectedIndex == 0 || inDef.grade == _sortToggleGroup.SelectedIndex)
                {
                    var component = GetOptionView(contentCount);
                    component.gameObject.SetActive(true);
                    component.Init(inDef);
                    contentCount++;
                }
            }
        }
        // _sortLockArray must hold at least seven overlays, one for each index of lockArray.
        for(int a = 0; a < 7; ++a)
            _sortLockArray[a].SetActive(lockArray[a]);

        // Each row is 45 units high, so eight matching entries give a content length of 360.
        _infoViewScrollArea.ContentLength = 45 * contentCount;
        _infoViewScrollArea.Value = 0.0f;
    }

    /// <summary>
    /// Returns the pooled row at index, or creates one when the pool is too short. Because callers
    /// ask for indices in order from 0, a new row's index always equals the pool size. A negative
    /// index returns null.
    /// </summary>
    private RingOptionInfoView GetOptionView(int index)
    {
        if (0 > index)  return null;

        RingOptionInfoView component = null;
        if (index >= _infoViewList.Count)
        {
            var go = Object.Instantiate(_prefab) as GameObject;
            go.transform.parent = _infoViewScrollContent;
            go.transform.Reset();
            // The row is placed 45 units below the previous one, matching the row height used for
            // ContentLength.
            go.SetLocalY(-45 * _infoViewList.Count);
            component = go.GetComponent<RingOptionInfoView>();

            _infoViewList.Add(component);
        }
        else
            component = _infoViewList[index];

        return component;
    }
}

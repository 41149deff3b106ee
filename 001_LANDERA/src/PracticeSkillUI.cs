/*
 * Lets the player assign a passive skill ("rune") to a party unit in a popup. Init stores clones
 * of the party and builds one toggle per unit. Selecting a unit fills a scroll list with that
 * class's passives, NORMAL ones first and then ULTIMATE, using pooled PracticeSkillItem rows.
 * Selecting a row expands it by 192 units, and AdvanceTime animates the rows below it, the content
 * length and the scroll bar, while each row runs its own mask animation. Learning first checks
 * class and grade, then writes the rune Id to the selected unit's normalPassiveKey and resets the
 * action blocks. IsFinishedViewMove blocks row selection and learning while the list is animating.
 */
using UnityEngine;
using System.Collections.Generic;

public class PracticeSkillUI : Popup
{
    public enum UnitSortType
    {
        All,
        Warrior,
        Paladin,
        Archer,
        Hunter,
        Wizard,
        Priest
    }

    /// <summary>
    /// Pool key shared by Pooling, which creates the pool, and SortAndSetRuneView, which grabs rows
    /// from it.
    /// </summary>
    public const string kPRACTICE_ITEM_UI_POOL_KEY = "practice.item.ui.pool";

    [SerializeField]
    private PracticeSkillUnitItem[] _unitViews;
    [SerializeField]
    private tk2dUIToggleButtonGroup _unitViewToggleGroup;

    [SerializeField]
    private tk2dUIScrollableArea _runeScrollArea;
    /// <summary>
    /// Row pitch: the height of one row plus 3, measured in SortAndSetRuneView. All row positions,
    /// content lengths and scroll targets are multiples of this value.
    /// </summary>
    private float _kRuneViewYSize;

    private PracticeSkillUnitItem _selectedUnitView;
    private PracticeSkillItem _selectedRuneView;

    private List<PracticeSkillItem> _runeViews = new List<PracticeSkillItem>();
    private List<BattleUnitDefinition> _units = new List<BattleUnitDefinition>();

    /// <summary>
    /// The class whose runes are listed now. OnSelectUnit skips the rebuild when the newly selected
    /// unit has this same class.
    /// </summary>
    private UnitClassType _listUpClassType = UnitClassType.CLA_BABYDRAGON;

    // INITIALIZATION
    void Awake()
    {
        // The scroll bar length is set to the visible area length.
        _runeScrollArea.scrollBar.scrollBarLength = _runeScrollArea.VisibleAreaLength;
    }

    public override void Init()
    {
        AudioManager.Shared.Play("SND_MENU_SKILLRUNE", false);

        IsFinishedViewMove = true;

        _units.Clear();
        foreach (BattleUnitDefinition buf in PlayerInfo.Shared.party)
        {
            // OnChange later edits these stored clones through the unit views.
            _units.Add(buf.Clone());
        }

        this.SetUnits();

    }

    private void SetUnits()
    {
        if (_units.Count == 0)
        {
            Debug.LogError("Array length is 0!");
            return;
        }

        // The array is sized to the number of unit views, so slots beyond the party size stay
        // null.
        tk2dUIToggleButton[] unitToggleButtons = new tk2dUIToggleButton[_unitViews.Length];

        _units.Clear();
        foreach (BattleUnitDefinition buf in PlayerInfo.Shared.party)
        {
            _units.Add(buf.Clone());
        }

        for (int i = 0; i < _unitViews.Length; i++)
        {
            if (i < _units.Count)
            {
                _unitViews[i].Init(this, _units[i]);
                unitToggleButtons[i] = _unitViews[i].GetComponent<tk2dUIToggleButton>();

                // Each displayed unit's current skills are reported to PracticeContext.
                PracticeContext.Shared.UpdateSkillChange(_units[i]);
            }
        }

        _unitViewToggleGroup.AddNewToggleButtons(unitToggleButtons);
        // The first unit is preselected.
        _unitViewToggleGroup.SelectedIndex = 0;
    }

    // FINALIZING
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, false);
    }

    void OnDestroy()
    {
        foreach (tk2dUILayoutItem layoutItem in _runeScrollArea.ContentLayoutContainer.layoutItems)
        {
            // Returns every row in the scroll layout to the pool.
            KyExtension.ReleasePoolItem(layoutItem.gameObj);
        }
    }

    private void SortAndSetRuneView()
    {
        _listUpClassType = _selectedUnitView.Def.character.battleClass.unitClassType;
        // The first four characters are dropped and the rest is lowercased to match def.Class; for
        // example, CLA_BABYDRAGON becomes "babydragon".
        string classKey = _listUpClassType.ToString().Remove(0, 4).ToLower();
        int runeIndex = 0;

        _runeViews.Clear();

        // Resets the search state so AlreadyChecked and FindValidPassive start fresh. The ultimate
        // pass below resets it again.
        PassiveSkillDefinition.InitSearchingData();
        // NORMAL
        foreach (PassiveSkillDefinition def in LocalDatabase.Shared.GetDefinitions<PassiveSkillDefinition>())
        {
            if (def.Class != classKey)
                continue;

            if (PassiveSkillDefinition.AlreadyChecked(def.Id))
                continue;

            PassiveSkillDefinition validated = null;
            bool isChecked = false;
            // The row shows validated, not def. A null result means there is nothing to list for
            // this entry.
            PassiveSkillDefinition.FindValidPassive(def, ref validated, ref isChecked);

            if (validated == null)
                continue;

            // Only NORMAL entries are kept in this pass, so ULTIMATE rows from the second pass
            // always come after them.
            if (def.Type != PassiveSkillDefinition.ETYPE.NORMAL)
                continue;

            tk2dUILayout item;
            // runeIndex counts rows across both passes. An existing layout item at that index is
            // reused; otherwise a pooled one is grabbed and appended.
            if (_runeScrollArea.ContentLayoutContainer.layoutItems.Count <= runeIndex)
            {
                item = ResourceManager.Shared.GrabPoolObject(kPRACTICE_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
                _runeScrollArea.ContentLayoutContainer.AddLayout(item, tk2dUILayoutItem.AddPartyItem(0));
                item.transform.SetLocalZ(0);
            }
            else
            {
                item = _runeScrollArea.ContentLayoutContainer.layoutItems[runeIndex].layout;
            }

            PracticeSkillItem skillItem = item.GetComponent<PracticeSkillItem>();
            skillItem.Init(this, validated);

            _runeViews.Add(skillItem);

            runeIndex++;
        }

        PassiveSkillDefinition.InitSearchingData();
        // ULTIMATE
        foreach (PassiveSkillDefinition def in LocalDatabase.Shared.GetDefinitions<PassiveSkillDefinition>())
        {
            if (def.Class != classKey)
                continue;

            if (PassiveSkillDefinition.AlreadyChecked(def.Id))
                continue;

            PassiveSkillDefinition validated = null;
            bool isChecked = false;
            PassiveSkillDefinition.FindValidPassive(def, ref validated, ref isChecked);

            if (validated == null)
                continue;

            if (def.Type != PassiveSkillDefinition.ETYPE.ULTIMATE)
                continue;

            tk2dUILayout item;
            if (_runeScrollArea.ContentLayoutContainer.layoutItems.Count <= runeIndex)
            {
                item = ResourceManager.Shared.GrabPoolObject(kPRACTICE_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
                _runeScrollArea.ContentLayoutContainer.AddLayout(item, tk2dUILayoutItem.AddPartyItem(0));
                item.transform.SetLocalZ(0);
            }
            else
            {
                item = _runeScrollArea.ContentLayoutContainer.layoutItems[runeIndex].layout;
            }

            PracticeSkillItem skillItem = item.GetComponent<PracticeSkillItem>();
            skillItem.Init(this, validated);

            _runeViews.Add(skillItem);

            runeIndex++;
        }

        // Reads _runeViews[0], so at least one row must have been listed.
        _kRuneViewYSize = (_runeViews[0].GetComponent<tk2dUILayout>().GetMaxBounds() - _runeViews[0].GetComponent<tk2dUILayout>().GetMinBounds()).y + 3F;
        // Rows left over from a longer previous list are removed from the end back. For example,
        // with 8 old rows and 5 new ones, indices 7, 6 and 5 are removed and destroyed.
        for (int i = _runeScrollArea.ContentLayoutContainer.layoutItems.Count - 1; i >= runeIndex; i--)
        {
            tk2dUILayout layout = _runeScrollArea.ContentLayoutContainer.layoutItems[i].layout;
            _runeScrollArea.ContentLayoutContainer.RemoveLayout(layout);
            Destroy(layout.gameObject);
        }

        RepositionRuneView();
        // Scrolls to the top.
        _runeScrollArea.scrollBar.Value = 0;
    }

    public void OnSelectedRune(PracticeSkillItem view)
    {
        // Taps are ignored while the list is still animating.
        if (false == IsFinishedViewMove)
            return;
        
        // A different row was expanded before, so it collapses instantly and the rows are laid
        // flat again. The scroll then moves to that row's top, or to the end if it is the last
        // row. For example, with a pitch of 100, 10 rows and a visible length of 400, the maximum
        // is 600, so index 3 gives 300 / 600 = 0.5.
        if (_selectedRuneView != null && _selectedRuneView != view)
        {
            if (_selectedRuneView.IsOn)
            {
                _selectedRuneView.IsOnDirect = false;

                RepositionRuneView();
                _runeScrollArea.ContentLength = _runeViews.Count * _kRuneViewYSize;

                // SCROLLBAR POSITION
                int index = _runeViews.IndexOf(_selectedRuneView);
                float maximum = _runeScrollArea.ContentLength - _runeScrollArea.VisibleAreaLength;
                float position = (_runeViews.Count == index + 1) ? maximum : _kRuneViewYSize * index;

                // When all rows fit, maximum is zero or negative, and the bar is not moved.
                if (maximum > 0f)
                    _runeScrollArea.scrollBar.Value = position / maximum;
            }
        }
        
        IsFinishedViewMove = false;
        _time = 0;

        // Toggling starts the row's mask animation. A row that was switched off stays selected
        // until AdvanceTime finishes collapsing it and clears _selectedRuneView.
        view.IsOn = !view.IsOn;
        if (view.IsOn)
        {
            _selectedRuneView = view;
        }
    }

    public void OnSelectUnit(PracticeSkillUnitItem view)
    {
        _selectedUnitView = view;

        // A unit of the same class keeps the current list.
        if (_selectedUnitView.Def.character.battleClass.unitClassType == _listUpClassType)
            return;

        // Any open row collapses instantly and the selection is cleared before the list is
        // rebuilt.
        if (_selectedRuneView != null)
        {
            if (_selectedRuneView.IsOn)
                _selectedRuneView.IsOnDirect = false;
            _selectedRuneView = null;
            IsFinishedViewMove = true;
        }

        SortAndSetRuneView();
    }

    public void OnLearnRune()
    {
        // The checks run in order: a rune must be selected, the hero must be valid (a failure
        // shows an error popup), and no animation may be running.
        if (_selectedRuneView == null)
        {
            return;
        }
        if (false == HasValidHero())
            return;

        if (false == IsFinishedViewMove)
            return;

        OnChange();
    }

    //  INITIAL BLOCK
    void OnInitialize()
    {
        // Reloads the unit views from the party and resets the action blocks to their initial set.
        this.SetUnits();

        ActionBlockManager.Shared.ClearAllBlocks();
        ActionBlockManager.Shared.AddInitialBlocks();
    }

    void OnChange()
    {
        // The rune Id is written to the selected unit's definition, and that view is redrawn.
        // Stored units whose key matches are then reported to PracticeContext.
        _selectedUnitView.Def.normalPassiveKey = _selectedRuneView.Def.Id;
        _selectedUnitView.DataRefreshTo(_selectedUnitView.Def);

        foreach (BattleUnitDefinition buf in _units)
        {
            if (buf.key == _selectedUnitView.Def.key)
            {
                PracticeContext.Shared.UpdateSkillChange(buf);
            }
        }

        ActionBlockManager.Shared.ClearAllBlocks();
        ActionBlockManager.Shared.AddInitialBlocks();
    }

    /// <summary>
    /// Returns the GET_HERO tracking count for classKey, or 0 when either the type or the key is
    /// absent.
    /// </summary>
    private int GetAllHeroes(string classKey)
    {
        PlayerTrackingType type = PlayerTrackingType.GET_HERO;
        PlayerTrackingData trackingData = PlayerTrackingData.Get();
        int count = -1;

        if (trackingData.PlayerTrackingList.ContainsKey(type) && trackingData.PlayerTrackingList[type].TryGetValue(classKey, out count))
        {
            return count;
        }
        else
        {
            return 0;
        }
    }

    private bool HasValidHero()
    {
        // The string is lowercased before "cla_" is removed; for example, CLA_PRIEST becomes
        // "cla_priest" and then "priest".
        string classKey = _selectedUnitView.Def.character.battleClass.unitClassType.ToString().ToLower().Remove(0, 4);
        // The rune's class must match the unit's class, and the unit must pass the grade check.
        // Otherwise an error popup appears, with its description text chosen by the rune type.
        if (_selectedRuneView.Def.Class == classKey && IsAvailableUnit(_selectedUnitView.Def))
        {
            return true;
        }
        else
        {
            // alert msg
            ServerError.CreateErrorPopup(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_ERROR_TITLE_UNSUITABLE"),
            TextLocaleDefinition.GetCurrentLocaleText(_selectedRuneView.Def.Type == PassiveSkillDefinition.ETYPE.ULTIMATE ? "TEXT_RUNE_ERROR_DESC_5" : "TEXT_RUNE_ERROR_DESC_3"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
            SimpleMessageBoxPopup.Style.CONFIRM);
            return false;
        }
    }

    private bool IsAvailableUnit(BattleUnitDefinition def)
    {
        if (def == null)
            return false;

        // ULTIMATE runes need a grade above 4, and other runes need a grade above 2.
        return (_selectedRuneView.Def.Type == PassiveSkillDefinition.ETYPE.ULTIMATE) ? (def.character.grade > 4) : (def.character.grade > 2);
    }

    private void RepositionRuneView()
    {
        int index = 0;
        foreach (PracticeSkillItem view in _runeViews)
        {
            // Row i is placed at -pitch * i; with a pitch of 100, rows sit at 0, -100, -200 and so
            // on.
            view.transform.SetLocalY(-_kRuneViewYSize * index++);
        }

        _runeScrollArea.ContentLength = _kRuneViewYSize * _runeViews.Count;
    }

    // POOLING
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        // The pool context is created once, so later calls do nothing.
        if (pool_manager.ExistPoolContext(kPRACTICE_ITEM_UI_POOL_KEY) == false)
        {
            var poolContext = pool_manager.GetOrNewPoolContext(kPRACTICE_ITEM_UI_POOL_KEY, null, null);

            poolContext.ResourceKey = "UI/Practice/PracticeSkillItem";
            poolContext.UserTag = null;
            poolContext.OnGrabItem += HandlePool_OnGrabItem;
            poolContext.OnReleaseItem += HandlePool_OnReleaseItem;
            poolContext.InstantiateFunc = (_c) =>
            {
                GameObject obj = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return obj;
            };

            poolContext.Pooling(PlayerInfo.Shared.ownWeapons.Count + 1);
        }
    }

    private static void HandlePool_OnReleaseItem(GameObject go)
    {
        // Released rows are detached and hidden, and grabbed rows are reactivated.
        go.transform.parent = null;
        go.SetActive(false);
    }

    private static void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
    }

    // TIMING
    private bool IsFinishedViewMove { get; set; }
    private float _time = 0;
    public void AdvanceTime(float delta)
    {
        // UPDATE DETAIL_MASK
        foreach (PracticeSkillItem item in _runeViews)
        {
            // Every row advances on each call, and rows that are not animating return at once. The
            // rows get Time.smoothDeltaTime rather than delta.
            item.AdvanceTime(Time.smoothDeltaTime);
        }

        if (IsFinishedViewMove || _selectedRuneView == null)
            return;

        // Uses the same timing as a row: twice the time step, jumping to 1 once it reaches 0.6.
        _time += Time.smoothDeltaTime * 2f;
        _time = (_time >= 0.6f) ? 1f : _time;

        int index = _runeViews.IndexOf(_selectedRuneView);
        // When expanding, rows after the selected one ease down to -pitch * i - 192, and the
        // content length eases to count * pitch + 192.
        if (_selectedRuneView.IsOn)
        {
            for (int i = index + 1; i < _runeViews.Count; i++)
            {
                _runeViews[i].transform.SetLocalY(Mathf.Lerp(_runeViews[i].transform.localPosition.y, -_kRuneViewYSize * i - 192f, _time));
            }

            _runeScrollArea.ContentLength = Mathf.Lerp(_runeScrollArea.ContentLength, _runeViews.Count * _kRuneViewYSize + 192f, _time);
            if (_runeScrollArea.ContentLength > _runeScrollArea.VisibleAreaLength)
            {
                float maximumPosition = _runeScrollArea.ContentLength - _runeScrollArea.VisibleAreaLength;
                // The scroll target is the selected row's top, or the end if it is the last row,
                // divided by the maximum to give the bar value. For example, with a pitch of 100,
                // 10 rows and a visible length of 400, the maximum is 792, so index 3 gives 300 /
                // 792 ≈ 0.38.
                float targetPos = (_runeViews.Count == index + 1) ? maximumPosition : _kRuneViewYSize * index;
                _runeScrollArea.scrollBar.Value = Mathf.Lerp(_runeScrollArea.scrollBar.Value, targetPos / maximumPosition, _time);
            }
            
            if (_time >= 1f)
            {
                IsFinishedViewMove = true;
            }
        }
        else
        {
            // When collapsing, the rows below ease back to -pitch * i and the extra 192 leaves the
            // content length.
            for (int i = index + 1; i < _runeViews.Count; i++)
            {
                _runeViews[i].transform.SetLocalY(Mathf.Lerp(_runeViews[i].transform.localPosition.y, -_kRuneViewYSize * i, _time));
            }

            _runeScrollArea.ContentLength = Mathf.Lerp(_runeScrollArea.ContentLength, _runeViews.Count * _kRuneViewYSize, _time);
            if (_time >= 1f)
            {
                IsFinishedViewMove = true;
                // Once the collapse finishes, the selection is cleared, so later frames only
                // advance the row masks.
                _selectedRuneView = null;
            }
        }
    }

    void Update()
    {
        // AdvanceTime uses Time.smoothDeltaTime rather than this argument.
        AdvanceTime(Time.deltaTime);
    }
}

/*
 * Runs a popup for editing the player's named party presets: one recycled list shows the presets
 * plus an "add" slot, and another shows owned units filtered by a class tab and sorted, five to a
 * row. Both lists reuse a few pooled row objects. Their bind callbacks fill each row from
 * PlayerInfo.Shared.namedPreset or from _units, and they mark units that belong to the selected
 * preset. The selected preset is tracked as an index with a lazily cached PartyPreset, and every
 * rebuild, selection mark and sister sprite reads that cache. Holding a unit cell for a short time
 * opens a skill, weapon or ring tooltip, depending on the current info mode. Changed presets are
 * saved on confirm or exit, and the popup is popped once every save callback has returned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PresetEditorUI : Popup
{
    /// <summary>
    /// Pool key for preset rows. Init grabs this many rows from it, and Pooling prewarms the same
    /// count, so the recycle container only ever has five preset row objects to rebind.
    /// </summary>
    public const string kPRESET_EDITOR_PRESET_ITEM_POOL_KEY = "preset.editor.preset.item.ui.pool";
    public const int kPRESET_EDITOR_PRESET_ITEM_POOL_COUNT = 5;

    /// <summary>
    /// Pool key for unit rows. Each pooled row holds several unit cells, and OnScrollUnitItemUpdate
    /// gives them consecutive unit indexes.
    /// </summary>
    public const string kPRESET_EDITOR_UNIT_ITEM_POOL_KEY = "preset.editor.unit.item.ui.pool";
    public const int kPRESET_EDITOR_UNIT_ITEM_POOL_COUNT = 4;

    /// <summary>
    /// Chooses what each unit cell shows and which tooltip OpenTooltip builds. END is only the wrap
    /// point for BtnSwitchInfo and is never shown.
    /// </summary>
    public enum UnitInfoType
    {
        SKILL = 0,
        WEAPON,
        RING,
        END
    }

    [SerializeField] RecycleScrollContainer _recyclePreset;
    [SerializeField] tk2dUIScrollableArea _scrollPreset;
    [SerializeField] RecycleScrollContainer _recycleUnit;
    [SerializeField] tk2dUIScrollableArea _scrollUnit;

    [SerializeField] tk2dUIToggleButtonGroup _classTabbarToggleGroup;

    [SerializeField] tk2dClippedSprite _sprSis;
    [SerializeField] tk2dClippedSprite _sprSis_Lock;

    [SerializeField] PartySortType _sortPanel;
    [SerializeField] tk2dTextMesh _txtSort;
    [SerializeField] tk2dTextMesh _txtInfo;
    [SerializeField] tk2dSprite _btnOrderU;
    [SerializeField] tk2dSprite _btnOrderD;

    [SerializeField] GameObject _goChangeLeader;
    [SerializeField] GameObject _goBtnSisLock;

    /// <summary>
    /// Sort direction. SetSorting reverses the freshly sorted list when this is false, and SetOrder
    /// reverses the current list in place when it flips.
    /// </summary>
    bool _isAscendeingOrder = true;

    /// <summary>
    /// Owned units after class filtering and sorting. SetUnits derives the unit row count from its
    /// length, and cell index N maps to _units[N].
    /// </summary>
    List<BattleUnitDefinition> _units = new List<BattleUnitDefinition>();
    List<PresetEditorUnitItemContainer> _listUnitItems = new List<PresetEditorUnitItemContainer>();

    List<PresetEditorPresetItem> _listPresetItems = new List<PresetEditorPresetItem>();
    /// <summary>
    /// -1 means no preset is selected, and the SelectedPresetItem getter then returns null.
    /// </summary>
    int _selectedPresetIndex = -1;
    /// <summary>
    /// Cache for SelectedPresetItem. Only the SelectedPresetIndex setter clears it.
    /// </summary>
    PartyPreset _selectedPresetInfo;

    PartySelectUI _owner;

    /// <summary>
    /// Number of save requests still pending. When it drops to zero, the popup pops itself.
    /// </summary>
    int _saveCount;

    int SelectedPresetIndex
    {
        get { return _selectedPresetIndex; }
        // Clearing the cache forces the next SelectedPresetItem read to fetch the preset at the
        // new index. Without it, the previously selected preset would keep being returned after a
        // selection change or a delete.
        set
        {
            _selectedPresetIndex = value;
            _selectedPresetInfo = null;
        }
    }
    PartyPreset SelectedPresetItem
    {
        // Loads lazily and returns null for any index outside the preset list, including -1, so
        // callers must null-check before using the result.
        get
        {
            if (_selectedPresetInfo == null && 0 <= _selectedPresetIndex && _selectedPresetIndex < PlayerInfo.Shared.namedPreset.Count)
            {
                _selectedPresetInfo = PlayerInfo.Shared.namedPreset[_selectedPresetIndex];
            }
            return _selectedPresetInfo;
        }
    }
    /// <summary>
    /// Leader-pick mode. SetLeaderSelect pushes it to all preset rows, and OnScrollPresetItemUpdate
    /// applies it to rows bound later.
    /// </summary>
    bool _isLeaderSelect;

    /// <summary>
    /// When true, the Units button calls Exit instead of opening the party manage popup.
    /// </summary>
    bool _isAfterPartyManage;

    UnitInfoType _infoState;

    /// <summary>
    /// The order matters. Pooled rows and bind callbacks must be attached before SetPresets and
    /// SetUnits call Reset, and the first preset is selected before SetPresets so that its row is
    /// highlighted and its units are marked. SetCategoryList ends in SetSorting and then SetUnits,
    /// which builds the unit rows.
    /// </summary>
    public override void Init()
    {
        _sortPanel.Init(PartySortType.SortingType.GRADE);
        _sortPanel.gameObject.SetActive(false);

        _infoState = UnitInfoType.SKILL;
        SetInfoText();

        for (int i = 0; i < kPRESET_EDITOR_PRESET_ITEM_POOL_COUNT; ++i)
        {
            // Each grabbed row is handed to the recycle container and also kept in
            // _listPresetItems, which later loops use to reach every bound preset row.
            RecycleScrollItem recycle_item = ResourceManager.Shared.GrabPoolObject(kPRESET_EDITOR_PRESET_ITEM_POOL_KEY).GetComponent<RecycleScrollItem>();
            _recyclePreset.AddItemObject(recycle_item);

            PresetEditorPresetItem preset_item = recycle_item.GetComponent<PresetEditorPresetItem>();
            // Gives the row a reference back to this popup, whose public OnSelectPreset,
            // OnDeletePreset and OnAddPreset handle row events.
            preset_item.SetOwner(this);
            _listPresetItems.Add(preset_item);
        }

        _recyclePreset.onUpdateItem = OnScrollPresetItemUpdate;
        _recyclePreset.SetScrollArea(_scrollPreset);

        for (int i = 0; i < kPRESET_EDITOR_UNIT_ITEM_POOL_COUNT; ++i)
        {
            RecycleScrollItem recycle_item = ResourceManager.Shared.GrabPoolObject(kPRESET_EDITOR_UNIT_ITEM_POOL_KEY).GetComponent<RecycleScrollItem>();
            _recycleUnit.AddItemObject(recycle_item);

            PresetEditorUnitItemContainer unit_item = recycle_item.GetComponent<PresetEditorUnitItemContainer>();
            // Init(this) links the unit row container to this popup for the press, hover and
            // selection events handled below.
            unit_item.Init(this);
            _listUnitItems.Add(unit_item);
        }

        _recycleUnit.onUpdateItem = OnScrollUnitItemUpdate;
        _recycleUnit.SetScrollArea(_scrollUnit);

        // With no presets, the index stays -1 and nothing is highlighted.
        if (PlayerInfo.Shared.namedPreset.Count > 0)
        {
            SelectedPresetIndex = 0;
        }
        SetPresets();
        SetCategoryList();
        UpdateUnitSelect();

        CheckTutoFeatureLock();

        // Reset on every Init, so the flag only holds if a caller sets it after Init.
        IsAfterPartyManage = false;
    }
    public override void Exit()
    {
        // Pops the popup first and then starts saving. SaveChangedPreset and OnCompleteSavePreset
        // call ListPop for this popup again when nothing changed or when the last save finishes.
        PopupUIManager.Shared.ListPop(this, true);
        SaveChangedPreset();
    }
    void Update()
    {
        // Runs every frame so the long-press timer in UpdateHovering can open a tooltip without
        // any further input event.
        UpdateHovering();
    }
    /// <summary>
    /// When the popup becomes active again, it refreshes player units and the sister sprite,
    /// reloads the bound preset rows and rebuilds the filtered unit list. Because SetCategoryList
    /// sorts and calls SetUnits, the unit list scrolls back to the top.
    /// </summary>
    public override void OnReactive()
    {
        base.OnReactive();

        PlayerInfo.Shared.UpdateUnit();
        ReloadSisterInfo();

        UpdatePresets();
        SetCategoryList();
    }
    void OnScrollPresetItemUpdate(RecycleScrollItem item)
    {
        PresetEditorPresetItem preset_item = item.GetComponent<PresetEditorPresetItem>();
        preset_item.Index = item._info._index;

        // Indexes past the last preset are the "add" slot that SetPresets appends. For example,
        // with 3 presets, rows 0–2 bind presets and row 3 becomes the add slot.
        if (item._info._index >= PlayerInfo.Shared.namedPreset.Count)
        {
            preset_item.InitAdd();
        }
        else
        {
            preset_item.InitPreset(PlayerInfo.Shared.namedPreset[item._info._index]);
            preset_item.IsOn(preset_item.Index == SelectedPresetIndex);
            preset_item.SetLeaderSelect(_isLeaderSelect);
        }
    }
    void OnScrollUnitItemUpdate(RecycleScrollItem item)
    {
        PresetEditorUnitItemContainer container = item.GetComponent<PresetEditorUnitItemContainer>();

        // Row r starts at unit r*5, and each cell advances the index by one. For example, row 2
        // binds units 10, 11, 12 and so on. Cells past _units.Count get Init(null, index), which
        // leaves them empty.
        int index = item._info._index * 5;
        foreach (var unit_item in container._items)
        {
            if (index < _units.Count)
            {
                unit_item.Init(_units[index], index);
                unit_item.SetForceInfo(_infoState);

                // Marks the cell when the selected preset's PartyIDList holds this unit's key.
                // With no preset selected, every cell is unmarked.
                if (SelectedPresetItem != null &&
                    SelectedPresetItem.PartyIDList.Contains(_units[index].key))
                {
                    unit_item.IsSelected = true;
                }
                else
                {
                    unit_item.IsSelected = false;
                }
            }
            else
            {
                unit_item.Init(null, index);
            }
            index++;
        }
    }

    /// <summary>
    /// Adds one row entry per five units. The counter wraps to 0 after five, so AddItemInfo runs at
    /// i = 0, 5, 10 and so on. For example, 12 units give 3 rows and 0 units give none. Reset then
    /// rebinds the rows, the content length is taken from the container, and the scroll bar goes
    /// back to the top.
    /// </summary>
    void SetUnits()
    {
        _recycleUnit.ClearItemInfo();

        int count = 0;
        for (int i = 0; i < _units.Count; ++i)
        {
            if (count == 0)
            {
                _recycleUnit.AddItemInfo(387 / 3);
            }
            count++;
            if (count == 5) count = 0;
        }

        _recycleUnit.Reset();
        _scrollUnit.ContentLength = _recycleUnit._scrollSize;
        _scrollUnit.scrollBar.Value = 0;
    }
    void SetPresets()
    {
        _recyclePreset.ClearItemInfo();
        // One row per preset, followed by the add slot only while there are fewer than 10 presets.
        // At 10 presets, no add row exists and a new one cannot be started from this list.
        for (int i = 0; i < PlayerInfo.Shared.namedPreset.Count; ++i)
        {
            _recyclePreset.AddItemInfo(423 / 3);
        }
        if (PlayerInfo.Shared.namedPreset.Count < 10)
        {
            _recyclePreset.AddItemInfo(432 / 3);
        }

        _recyclePreset.Reset();
        _scrollPreset.ContentLength = _recyclePreset._scrollSize;
        _scrollPreset.scrollBar.Value = 0;

        // Highlighting runs over the pooled rows, which matches rows by their bound Index against
        // the selection, and then refreshes the unit marks for the selected preset.
        if (PlayerInfo.Shared.namedPreset.Count > 0)
        {
            foreach (var item in _listPresetItems)
            {
                item.IsOn(item.Index == SelectedPresetIndex);
            }

            UpdateUnitSelect();
        }

        ReloadSisterInfo();
    }
    /// <summary>
    /// Reloads rows that are bound to a preset in place, without rebuilding the list or moving the
    /// scroll position. Rows with no PresetDef are skipped.
    /// </summary>
    void UpdatePresets()
    {
        foreach (var item in _listPresetItems)
        {
            if (item.PresetDef != null)
                item.Reload();
        }
    }
    /// <summary>
    /// Tab 0 keeps every owned unit, and tabs 1–6 keep one battle class each. Any other tab index
    /// leaves _units empty. The result is then sorted and the rows are rebuilt through SetSorting.
    /// </summary>
    void SetCategoryList()
    {
        _units.Clear();

        List<BattleUnitDefinition> owned_all_unit_list = PlayerInfo.Shared.ownUnits;
        foreach (BattleUnitDefinition unit in owned_all_unit_list)
        {
            switch (_classTabbarToggleGroup.SelectedIndex)
            {
                case 0: _units.Add(unit); break;
                case 1: if (unit.character.battleClass.unitClassType == UnitClassType.CLA_WARRIOR) _units.Add(unit); break;
                case 2: if (unit.character.battleClass.unitClassType == UnitClassType.CLA_PALADIN) _units.Add(unit); break;
                case 3: if (unit.character.battleClass.unitClassType == UnitClassType.CLA_ARCHER) _units.Add(unit); break;
                case 4: if (unit.character.battleClass.unitClassType == UnitClassType.CLA_HUNTER) _units.Add(unit); break;
                case 5: if (unit.character.battleClass.unitClassType == UnitClassType.CLA_WIZARD) _units.Add(unit); break;
                case 6: if (unit.character.battleClass.unitClassType == UnitClassType.CLA_PRIEST) _units.Add(unit); break;
            }
        }

        SetSorting();
    }
    /// <summary>
    /// Both sprites are hidden first, so they stay hidden when no preset is selected or no face can
    /// be resolved. The selected preset's SisterID is resolved to player sister data and then to a
    /// SisterSkillDefinition, whose DspTexture gives the face sprite.
    /// </summary>
    void ReloadSisterInfo()
    {
        _sprSis.gameObject.SetActive(false);
        _sprSis_Lock.gameObject.SetActive(false);
        if (SelectedPresetItem != null)
        {
            bool setted = false;
            PlayerSisterData sis_data = PlayerSisterData.GetValue_PlayerSisterID(SelectedPresetItem.SisterID);
            if (sis_data != null)
            {
                var def = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(sis_data.SisterID);
                if (def != null)
                {
                    _sprSis.SetSprite(ResourceManager.Shared.AllFaceCollection, def.DspTexture);
                    _sprSis_Lock.SetSprite(ResourceManager.Shared.AllFaceCollection, def.DspTexture);
                    _sprSis.gameObject.SetActive(true);
                    _sprSis_Lock.gameObject.SetActive(true);
                    setted = true;
                }
            }

            // If the ID does not resolve, the preset is rewritten to the first PlayerSisterData
            // definition, or to null when there are none. This changes the preset itself, not only
            // the display.
            if (!setted)
            {
                var prev_sister_id = SelectedPresetItem.SisterID;
                var sis_def_list = LocalDatabase.Shared.GetDefinitions<PlayerSisterData>();
                if (sis_def_list.Length == 0)
                {
                    SelectedPresetItem.SisterID = null;
                }
                else
                {
                    sis_data = sis_def_list[0];
                    SelectedPresetItem.SisterID = (sis_data == null) ? null : sis_data.PlayerSisterID;
                }
                // Recursion happens only when the ID actually changed, so a first definition that
                // does not resolve is tried once and then left without a sprite.
                if (SelectedPresetItem.SisterID != null && !Equals(prev_sister_id, SelectedPresetItem.SisterID))
                {
                    ReloadSisterInfo();
                }
            }
        }
    }
    #region ScreenButton
    /// <summary>
    /// Shows or hides the sort criteria panel. The choice made there comes back through
    /// SetSorting(SortingType).
    /// </summary>
    void BtnSortPanel()
    {
        _sortPanel.OnTogglePanel();
    }
    void BtnSwitchOrder()
    {
        SetOrder(!_isAscendeingOrder);
    }

    /// <summary>
    /// Returns early when the direction is unchanged. Otherwise it swaps the two arrow sprites and
    /// reverses the already sorted list instead of sorting again, because reversing a list sorted
    /// one way gives the other order.
    /// </summary>
    void SetOrder(bool isAscendeingOrder)
    {
        if (_isAscendeingOrder == isAscendeingOrder) return;

        _isAscendeingOrder = isAscendeingOrder;
        _btnOrderU.SetSprite(_isAscendeingOrder ? "ui_btn_label_A_yellow_orderU_unclick" : "ui_btn_label_A_yellow_orderD_unclick");
        _btnOrderD.SetSprite(_isAscendeingOrder ? "ui_btn_label_A_yellow_orderU_click" : "ui_btn_label_A_yellow_orderD_click");

        _units.Reverse(0, _units.Count);
        SetUnits();
    }

    /// <summary>
    /// The argument is not used. Sorting reads its label and comparer from PartySortType's static
    /// members.
    /// </summary>
    public void SetSorting(PartySortType.SortingType sortingType)
    {
        SetSorting();
    }
    /// <summary>
    /// PartySortType.SortingReady runs on the list before Sort uses SortUnitList. The list is then
    /// reversed for descending order and the rows are rebuilt, which also scrolls to the top.
    /// </summary>
    public void SetSorting()
    {
        _txtSort.text = TextLocaleDefinition.GetCurrentLocaleText(PartySortType.GetSortToText());

        PartySortType.SortingReady(_units);
        _units.Sort(PartySortType.SortUnitList);

        if (!_isAscendeingOrder)
        {
            _units.Reverse(0, _units.Count);
        }

        SetUnits();
    }
    void BtnToggleClass()
    {
        SetCategoryList();
    }
    /// <summary>
    /// Checks each preset row that is bound to a preset, counting its non-null party members, and
    /// stops at the first preset with fewer than 3. In that case, an OK/Cancel popup appears whose
    /// OK still saves and whose Cancel does nothing. Otherwise it saves directly.
    /// </summary>
    void BtnConfirm()
    {
        bool isEquip3UnitEveryPreset = true;
        foreach (var preset_item in _listPresetItems)
        {
            if (preset_item.PresetDef != null)
            {
                int equipped_unit_count = 0;
                foreach (BattleUnitDefinition unit in preset_item.PresetDef.GetPartyList())
                {
                    if (unit != null)
                    {
                        equipped_unit_count++;
                    }
                }

                if (equipped_unit_count < 3)
                {
                    isEquip3UnitEveryPreset = false;
                    break;
                }
            }
        }

        if (isEquip3UnitEveryPreset == false)
        {
            ServerError.CreateErrorPopup(
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_EDIT_TITLE"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_EDIT_SAVE_DESC"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_EDIT_SAVE_BTN"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
                SimpleMessageBoxPopup.Style.OK_CANCEL,
                SaveChangedPreset,
                null);
        }
        else
        {
            SaveChangedPreset();
        }
    }
    /// <summary>
    /// Each changed preset raises _saveCount and gets OnCompleteSavePreset as its completion
    /// callback before SaveNamedPreset starts. The popup then closes when the count returns to
    /// zero.
    /// </summary>
    void SaveChangedPreset()
    {
        _saveCount = 0;

        foreach (var preset in PlayerInfo.Shared.namedPreset)
        {
            if (preset.IsChangePreset)
            {
                _saveCount++;
                preset.OnCompleteSave = OnCompleteSavePreset;
                preset.SaveNamedPreset();
            }
        }

        // 변경된 것이 없을 시
        if (_saveCount == 0)
        {
            PopupUIManager.Shared.ListPop(this, true);
        }
    }
    void OnCompleteSavePreset()
    {
        // Pre-decrement, so the popup pops on the callback that brings the count to zero. For
        // example, with 2 changed presets, it pops after the second completion.
        if(--_saveCount == 0)
        {
            PopupUIManager.Shared.ListPop(this, true);
        }
    }
    void BtnLeader()
    {
        SetLeaderSelect(true);
    }
    void BtnLeaderConfirm()
    {
        SetLeaderSelect(false);
    }
    /// <summary>
    /// Shows the change-leader overlay and passes the mode to every pooled preset row, so all rows
    /// switch together.
    /// </summary>
    void SetLeaderSelect(bool isLeaderSelect)
    {
        _isLeaderSelect = isLeaderSelect;

        _goChangeLeader.SetActive(_isLeaderSelect);
        foreach (var item in _listPresetItems)
        {
            item.SetLeaderSelect(_isLeaderSelect);
        }
    }
    /// <summary>
    /// Does nothing without a selected preset. A preset with no sister gets one from
    /// GetAnyPlayerSisterID before the sister room opens. The room opens only while the lobby is
    /// not moving: all popups are deactivated and the room is created in join mode for the selected
    /// preset.
    /// </summary>
    void BtnSister()
    {
        if (SelectedPresetItem == null)
            return;
        if (SelectedPresetItem.SisterID == null)
        {
            SelectedPresetItem.SisterID = PlayerSisterData.GetAnyPlayerSisterID();
        }
        if (LobbyUIManager.Shared.IsMove == false)
        {
            PopupUIManager.Shared.DeactiveAllPopup();

            SisterRoomController sister_room = PopupUIManager.Shared.CreatePopup(PopupType.SisterRoom, false).GetComponent<SisterRoomController>();
            sister_room.OnJoinMode(SelectedPresetItem);

            PlayerInfoBar.Shared.OnHeart();
        }
    }
    /// <summary>
    /// The sister button's lock overlay stays visible until the sister room tutorial cutscene ID is
    /// recorded in PlayerCutsceneData.
    /// </summary>
    public void CheckTutoFeatureLock()
    {
        if (_goBtnSisLock != null)
        {
            _goBtnSisLock.SetActive(!PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SISROOM.ToString()));
        }
    }

    public bool IsAfterPartyManage
    {
        get { return _isAfterPartyManage; }
        set { _isAfterPartyManage = value;}
    }
    /// <summary>
    /// If this editor was opened from party management, Exit returns there. Otherwise, when the
    /// lobby is not moving, it deactivates this popup and opens party management with IsAfterPreset
    /// set, which mirrors this popup's own IsAfterPartyManage flag.
    /// </summary>
    void BtnUnits()
    {
        if( IsAfterPartyManage )
        {
            Exit();
        }
        else
        {
            if (LobbyUIManager.Shared.IsMove == false)
            {
                PopupUIManager.Shared.DeactivePopup();

                PartyManageUIManager party_popup = PopupUIManager.Shared.CreatePopup(PopupType.Party, false).GetComponent<PartyManageUIManager>();
                party_popup.IsAfterPreset = true;

                PlayerInfoBar.Shared.OnHeart();
            }            
        }
    }
    #endregion

    #region ItemEvent
    /// <summary>
    /// Re-marks every pooled unit cell against the selected preset. This is needed after selection
    /// or membership changes, because OnScrollUnitItemUpdate only sets marks when a row is rebound.
    /// </summary>
    public void UpdateUnitSelect()
    {
        foreach (var item in _listUnitItems)
        {
            foreach (var unit_item in item._items)
            {
                if (unit_item.UnitDef != null
                    && SelectedPresetItem != null
                    && SelectedPresetItem.PartyIDList.Contains(unit_item.UnitDef.key))
                {
                    unit_item.IsSelected = true;
                }
                else
                {
                    unit_item.IsSelected = false;
                }
            }
        }
    }
    /// <summary>
    /// Passes the unit to whichever pooled preset row is bound to the selected index, and that row
    /// applies the change. The unit cells are then re-marked.
    /// </summary>
    public void OnSelectUnit(BattleUnitDefinition unitDef)
    {
        if (SelectedPresetItem == null)
            return;

        foreach (var item in _listPresetItems)
        {
            if (item.Index == SelectedPresetIndex)
                item.OnSelectUnit(unitDef);
        }

        UpdateUnitSelect();
    }
    public void BtnSwitchInfo()
    {
        // Steps SKILL to WEAPON to RING, and reaching END wraps back to SKILL. Each pooled cell
        // then switches its display and the header text is updated.
        _infoState = (UnitInfoType)_infoState + 1;
        if (_infoState == UnitInfoType.END)
            _infoState = UnitInfoType.SKILL;

        foreach (var item in _listUnitItems)
        {
            foreach (var unit_item in item._items)
            {

                unit_item.SetForceInfo(_infoState);
            }
        }

        SetInfoText();
    }
    void SetInfoText()
    {
        switch (_infoState)
        {
            case UnitInfoType.SKILL:
                _txtInfo.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_SKILL_LONG"); 
                break;
            case UnitInfoType.WEAPON:
                _txtInfo.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_WEAPON_LONG"); 
                break;
            case UnitInfoType.RING:
                _txtInfo.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_RING_LONG");
                break;
        }
    }

    public void OnSelectPreset(PresetEditorPresetItem item)
    {
        // Going through the setter clears the cached preset, so SelectedPresetItem reads the newly
        // chosen one.
        SelectedPresetIndex = item.Index;
        foreach (var preset_item in _listPresetItems)
        {
            preset_item.IsOn(preset_item.Index == SelectedPresetIndex);
        }
        UpdateUnitSelect();
    }
    /// <summary>
    /// Opens the name input popup. OnAddConfirm runs once a name is confirmed.
    /// </summary>
    public void OnAddPreset()
    {
        PresetNameUI preset_name_ui = PopupUIManager.Shared.CreatePopup(PopupType.PresetNameUI, false).GetComponent<PresetNameUI>();
        preset_name_ui.onConfirm = OnAddConfirm;
    }
    void OnAddConfirm()
    {
        // Selects the last preset in the list and then rebuilds the rows, which also highlights it
        // and refreshes the unit marks.
        if (PlayerInfo.Shared.namedPreset.Count > 0)
        {
            SelectedPresetIndex = PlayerInfo.Shared.namedPreset.Count - 1;
        }
        SetPresets();
    }
    /// <summary>
    /// Holds the row being deleted across the confirm popup and the server round trip. Its
    /// PresetDef name and Index are read when the response arrives.
    /// </summary>
    PresetEditorPresetItem _deletingItem;
    public void OnDeletePreset(PresetEditorPresetItem item)
    {
        _deletingItem = item;
        ServerError.CreateErrorPopup(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_EDIT_DELETE_TITLE"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_EDIT_DELETE_DESC"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_TEAM_EDIT_DELETE_BTN"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
            SimpleMessageBoxPopup.Style.OK_CANCEL,
            OnDeleteConfirm,
            null);
    }
    void OnDeleteConfirm()
    {
        // The delete request identifies the preset by its Name alongside the player ID parameters.
        Hashtable req_param = NetHelper.PlayerIdParam;
        req_param.Add("name", _deletingItem.PresetDef.Name);
        NetCommunicator.NewRequest("delete_player_namedpreset", req_param, "DeleteNamedPreset", null, HandleResponseDelete).Call(true);
    }
    /// <summary>
    /// On failure nothing is removed and _deletingItem stays set. On success, the preset is removed
    /// locally, the selection is adjusted and the list is rebuilt.
    /// </summary>
    void HandleResponseDelete(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            PlayerInfo.Shared.namedPreset.Remove(_deletingItem.PresetDef);
            // Deleting the selected preset or one above it moves the selection up by one, clamped
            // at 0: with index 2 selected and item 1 deleted, index becomes 1. If no presets
            // remain the index is reset to -1 and the getter returns null.
            if (PlayerInfo.Shared.namedPreset.Count > 0 && SelectedPresetIndex >= _deletingItem.Index)
            {
                SelectedPresetIndex = SelectedPresetIndex - 1 < 0 ? 0 : SelectedPresetIndex - 1;
            }
            else if (PlayerInfo.Shared.namedPreset.Count == 0)
            {
                SelectedPresetIndex = -1;
            }
            _deletingItem = null;
            SetPresets();
        }
    }

    /// <summary>
    /// _isClicked holds between press and release, and _isHovering turns on once a long press has
    /// opened a tooltip.
    /// </summary>
    bool _isClicked = false;    // press state
    bool _isHovering = false;
    bool _isTooltipOn = false;

    /// <summary>
    /// Seconds a cell must be held before its tooltip opens. _hoveringTime stores the press time
    /// from Time.time.
    /// </summary>
    float _tooltipOnTime = 0.3f;
    float _hoveringTime = 0f;

    PresetEditorUnitItem _clickedUnitItem = null;

    /// <summary>
    /// Tooltip objects are created on first use, parented to this popup and then reused.
    /// </summary>
    IconDescriptionMoving _iconDescription = null;
    WeaponDescription _weaponDescription = null;
    RingDescription _ringDescription = null;
    public bool IsItemHovering
    {
        get { return _isHovering; }
    }

    /// <summary>
    /// Starts the long-press timer for this cell and clears any earlier hover state, so
    /// UpdateHovering can open a tooltip after the delay.
    /// </summary>
    public void OnUnitClickDown(PresetEditorUnitItem unitItem)
    {
        _isClicked = true;
        _isHovering = false;
        _hoveringTime = Time.time;
        _clickedUnitItem = unitItem;
    }
    public void OnUnitClickUp(PresetEditorUnitItem unitItem)
    {
        // Only the press flag is cleared here. Hover state and any open tooltip are left as they
        // are, and the unit marks are refreshed.
        _isClicked = false;
        UpdateUnitSelect();
    }

    /// <summary>
    /// Ends the gesture: all press and hover state is cleared, every tooltip is hidden, and
    /// scrolling, which OpenTooltip disabled, is turned back on.
    /// </summary>
    public void OnUnitClickRelease(PresetEditorUnitItem unitItem)
    {
        _isClicked = false;
        _isHovering = false;
        _clickedUnitItem = null;
        if (_iconDescription != null)
            _iconDescription.gameObject.SetActive(false);
        if (_weaponDescription != null)
            _weaponDescription.Activate(false);
        if (_ringDescription != null)
            _ringDescription.Activate(false);

        _scrollUnit.enabled = true;
    }

    /// <summary>
    /// While a long-press tooltip is showing, dragging onto a different cell moves the tooltip to
    /// that cell.
    /// </summary>
    public void OnUnitHover(PresetEditorUnitItem unitItem)
    {
        if (_isHovering && _clickedUnitItem != unitItem)
        {
            _clickedUnitItem = unitItem;
            OpenTooltip(unitItem);
        }
    }

    /// <summary>
    /// Opens the tooltip once per press. For example, a press at 10.0 s opens it on the first frame
    /// after 10.3 s, and setting _isHovering stops further triggers.
    /// </summary>
    void UpdateHovering()
    {
        if (_isClicked && _clickedUnitItem != null &&
            _isHovering == false &&
            Time.time - _hoveringTime > _tooltipOnTime)
        {
            _hoveringTime = 0;
            _isHovering = true;

            OpenTooltip(_clickedUnitItem);
        }
    }

    void CloseTooltip()
    {
        if (_iconDescription != null)
            _iconDescription.gameObject.SetActive(false);
        if (_weaponDescription != null)
            _weaponDescription.Activate(false);
        if (_ringDescription != null)
            _ringDescription.Activate(false);

        _scrollUnit.enabled = true;
    }

    /// <summary>
    /// A null cell or a cell with no unit closes the tooltips. Each info mode fills its own
    /// description at the cell's tooltip position and disables unit scrolling so the drag does not
    /// scroll the list. In SKILL mode, if no stat definition or hero skill is found, execution
    /// falls through to CloseTooltip at the end.
    /// </summary>
    void OpenTooltip(PresetEditorUnitItem unitItem)
    {
        if (unitItem == null || unitItem.UnitDef == null)
        {
            CloseTooltip();
            return;
        }

        #region Skill
        if (_infoState == UnitInfoType.SKILL)
        {
            var stat_def = LocalDatabase.Shared.GetDefinition<CharacterStatDefinition>(unitItem.UnitDef.character.defaultStatId);
            if (stat_def != null)
            {
                CharacterSkillDefinition skillDef = null;
                // Takes the first AB_HERO_SKILL entry whose keyname resolves to a skill
                // definition, and skips entries that do not resolve.
                foreach (var skill in stat_def.skills)
                {
                    if (skill.type == SkillInvokeType.AB_HERO_SKILL)
                    {
                        skillDef = CharacterSkillDefinition.Get(skill.keyname);
                        if (skillDef != null)
                            break;
                    }
                }

                if (skillDef != null)
                {
                    if (_iconDescription == null)
                    {
                        _iconDescription = IconDescriptionMoving.New();
                        _iconDescription.transform.parent = transform;
                        _iconDescription.transform.Reset();
                        _iconDescription._minWidth = 378;
                        _iconDescription.SetDirection(IconDescriptionMoving.Direction.Side_Left);
                    }
                    _iconDescription.gameObject.SetActive(true);
                    _iconDescription.transform.position = unitItem.GetTooltipPos();

                    _iconDescription.SetTextID(skillDef.Name, skillDef.Description, skillDef.SubDescription);

                    _scrollUnit.enabled = false;
                    return;
                }
            }
        }
        #endregion
        #region Weapon
        else if (_infoState == UnitInfoType.WEAPON)
        {
            if (_weaponDescription == null)
            {
                _weaponDescription = WeaponDescription.New();
                _weaponDescription.transform.parent = transform;
                _weaponDescription.transform.Reset();
            }
            // Units with no weapon still get the tooltip, switched to its no-weapon state.
            if (unitItem.UnitDef.OwnWeapon != null)
            {
                _weaponDescription.Set(unitItem.UnitDef.OwnWeapon);
            }
            else
            {
                _weaponDescription.SetNonWeapon(true);
            }

            _weaponDescription.Activate(true);
            _weaponDescription.transform.position = unitItem.GetTooltipPos();

            _scrollUnit.enabled = false;
            return;
        }
        #endregion
        #region Ring
        else if (_infoState == UnitInfoType.RING)
        {
            if (_ringDescription == null)
            {
                _ringDescription = RingDescription.New();
                _ringDescription.transform.parent = transform;
                _ringDescription.transform.Reset();
            }
            // Units with no ring still get the tooltip, switched to its no-ring state.
            if (unitItem.UnitDef.OwnRing != null)
            {
                _ringDescription.Set(unitItem.UnitDef.OwnRing);
            }
            else
            {
                _ringDescription.SetNonRing(true);
            }

            _ringDescription.Activate(true);
            _ringDescription.transform.position = unitItem.GetTooltipPos();

            _scrollUnit.enabled = false;
            return;
        }
        #endregion

        CloseTooltip();
    }
    #endregion

    #region static
    /// <summary>
    /// Registers the preset row pool and the unit row pool only when their keys are missing, so
    /// repeated calls add no second handlers. Each pool instantiates its prefab from Resources and
    /// is prewarmed with the matching row count.
    /// </summary>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        if (!pool_manager.ExistPoolContext(kPRESET_EDITOR_PRESET_ITEM_POOL_KEY))
        {
            var pool_context = pool_manager.GetOrNewPoolContext(kPRESET_EDITOR_PRESET_ITEM_POOL_KEY, null);
            pool_context.ResourceKey = "UI/Party/PresetEditorPresetItem";
            pool_context.UserTag = null;
            pool_context.OnGrabItem += HandlePool_OnGrabItem;
            pool_context.OnReleaseItem += HandlePool_OnReleaseItem;
            pool_context.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
            {
                GameObject go = GameObject.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return go;
            };
            pool_context.Pooling(kPRESET_EDITOR_PRESET_ITEM_POOL_COUNT);
        }

        if (!pool_manager.ExistPoolContext(kPRESET_EDITOR_UNIT_ITEM_POOL_KEY))
        {
            var pool_context = pool_manager.GetOrNewPoolContext(kPRESET_EDITOR_UNIT_ITEM_POOL_KEY, null);
            pool_context.ResourceKey = "UI/Party/PresetEditorUnitItem";
            pool_context.UserTag = null;
            pool_context.OnGrabItem += HandlePool_OnGrabItem;
            pool_context.OnReleaseItem += HandlePool_OnReleaseItem;
            pool_context.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
            {
                GameObject go = GameObject.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return go;
            };
            pool_context.Pooling(kPRESET_EDITOR_UNIT_ITEM_POOL_COUNT);
        }
    }

    /// <summary>
    /// Released rows are detached from their parent and deactivated, and grabbed rows are
    /// reactivated by HandlePool_OnGrabItem.
    /// </summary>
    static void HandlePool_OnReleaseItem(GameObject go)
    {
        go.transform.parent = null;
        go.SetActive(false);
    }

    static void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
    }
    #endregion
}

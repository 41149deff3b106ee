// -----------------------------------------------------------------------------
// class PvPWavesPartySelect
// -----------------------------------------------------------------------------
//
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PvPWavesPartySelect : Popup
{
    #region Member - Variables ==============================================
    /// <summary>
    /// Row height used in SetContents_Recycle is _yLengthPartySelectUIItem plus _yMargin, so each
    /// scroll row takes 126 + 3 = 129 units of content length.
    /// </summary>
    private const float _yLength = 126f;
    private const float _yMargin = 3f;
    private const float _yLengthPartySelectUIItem = 126f;
    /// <summary>
    /// Used in two roles: the number of filled, resolvable slots that unlocks the start button in
    /// UpdateClassNumber, and the number of unit cells per scroll row in SetContents_Recycle and
    /// OnScrollItemUpdate.
    /// </summary>
    private const int partyItemCount = 9;

    /// <summary>
    /// Pool key shared by Pooling, Init and the release path; Pooling loads the row prefab under
    /// this key.
    /// </summary>
    public const string kPVP_WAVES_UI_ITEM_KEY = "pvp.waves.ui.item.pool";
    /// <summary>
    /// Number of row objects grabbed in Init and recycled by the scroll container; also the count
    /// Pooling pre-creates.
    /// </summary>
    public const int kPVP_WAVES_UI_ITEM_COUNT = 4;

    /// <summary>
    /// Assigned in Init and cleared only when the save request sent from Exit succeeds.
    /// </summary>
    private static PvPWavesPartySelect _shared;

    [SerializeField]
    private GameObject _goLockLayer;
    [SerializeField]
    private List<StageHeroIconMgr> _heroIconMgr;
    [SerializeField]
    private tk2dClippedSprite _sprSister;
    [SerializeField]
    private tk2dClippedSprite _sprSisterLock;
    [SerializeField]
    private tk2dUIToggleButtonGroup _toggleCategory;
    [SerializeField]
    private tk2dUIScrollableArea _scrollArea;
    [SerializeField]
    private RecycleScrollContainer _recycleScrollContainer;

    [SerializeField]
    private PartySortType _sortPanel;
    [SerializeField]
    private tk2dTextMesh _txtSort;
    [SerializeField]
    private tk2dTextMesh _txtInfo;

    [SerializeField]
    private GameObject _goBtnSetLeader;
    [SerializeField]
    private GameObject _goBtnSetLeaderConfirm;

    [SerializeField]
    private GameObject _goLockStart;
    [SerializeField]
    private GameObject _goBtnStart;
    [SerializeField]
    private GameObject _goBtnSisterLock;
    [SerializeField]
    private GameObject sprUpdateBtnUnits;

    [SerializeField]
    private tk2dSlicedSprite _btnOrderU;
    [SerializeField]
    private tk2dSlicedSprite _btnOrderD;
    [SerializeField]
    private tk2dSlicedSprite bgSprite;
    /// <summary>
    /// When false, SetSorting reverses the sorted list, and SetOrder flips it in place.
    /// </summary>
    private bool _isAscendeingOrder = true;
    
    /// <summary>
    /// Owned units after category filtering and sorting; scroll row n shows entries n*9 through
    /// n*9+8.
    /// </summary>
    private List<BattleUnitDefinition> _unitList = new List<BattleUnitDefinition>();
    /// <summary>
    /// The pooled rows, reused for every data row; ReleasePoolItems hands them back to the pool.
    /// </summary>
    private List<PvPWavesUIItem> _itemList = new List<PvPWavesUIItem>();

    /// <summary>
    /// The three tooltip views are created on first use in OpenTooltip and then reused and hidden
    /// rather than destroyed.
    /// </summary>
    private IconDescriptionMoving _iconDescription;
    private WeaponDescription _weaponDescription;
    private RingDescription _ringDescription;

    /// <summary>
    /// Seconds a unit cell must stay pressed before UpdateHovering opens its tooltip.
    /// </summary>
    private float _tooltipOnTime = 0.3f;

    /// <summary>
    /// Starts as ALL, the enum's zero value; BtnToggleCategory sets it from the toggle index.
    /// </summary>
    private CategoryType _currentCategoryType;
    [NonSerialized]
    public PvPWavesPresetManager _presetMgr;

    /// <summary>
    /// Set by SetContents_Recycle; category toggles before the first list build are ignored.
    /// </summary>
    private bool isInitialized = false;

    private UnitInfoType _infoState = UnitInfoType.SKILL;

    /// <summary>
    /// Cell chosen for join mode; OnBtnJoinClick reads its unit, so EnableJoinMode must run first.
    /// </summary>
    private PvPWavesUIItemUnitInfo _currToggledItemUnitInfo;

    /// <summary>
    /// Press-and-hold tooltip state: the press time is kept in _hoveringTime, and _isHovering turns
    /// true once the tooltip is open.
    /// </summary>
    private bool _isClicked;
    private bool _isHovering;
    private bool _isTooltipOn;
    private float _hoveringTime;
    private PvPWavesUIItemUnitInfo _clickedUnitItem;    
    
    /// <summary>
    /// BtnToggleCategory casts the toggle group's index straight to this enum, so the order here
    /// must match the button order, with ALL at 0.
    /// </summary>
    public enum CategoryType
    {
        ALL = 0,
        WA,
        PA,
        AR,
        HU,
        WI,
        PR,
    }

    /// <summary>
    /// END is the wrap point for BtnSwitchInfo's cycle and is never kept as a state.
    /// </summary>
    public enum UnitInfoType
    {
        SKILL = 0,
        WEAPON,
        RING,
        END
    }
    #endregion

    #region Event ================================
    /// <summary>
    /// Raised only after the preset save sent by BtnStart succeeds; cleared when the save from Exit
    /// succeeds.
    /// </summary>
    public event VoidDelegate OnStartBtn;
    #endregion

    #region Member - Properties =============================================
    public static PvPWavesPartySelect Shared
    {
        get
        {
            return _shared;
        }
        set
        {
            _shared = value;
        }
    }
    #endregion // Member - Properties

    #region Member - Function ===============================================
    // ------------------------------------------
    public override void Init()
    {
        // 풀 생성
        Pooling(ResourceManager.Shared.defaultPoolManager);

        // Each grabbed row is registered with the container and also kept in _itemList so its
        // cells can be refreshed without rebinding.
        for (int i = 0; i < kPVP_WAVES_UI_ITEM_COUNT; ++i)
        {
            RecycleScrollItem item = ResourceManager.Shared.GrabPoolObject(kPVP_WAVES_UI_ITEM_KEY).GetComponent<RecycleScrollItem>();
            _recycleScrollContainer.AddItemObject(item);
            _itemList.Add(item.GetComponent<PvPWavesUIItem>());
        }

        // The container calls this when a row object is bound to a data row index.
        _recycleScrollContainer.onUpdateItem = OnScrollItemUpdate;

        _shared = this;

        // Must be set before the calls below, all of which dereference _presetMgr.
        _presetMgr = PlayerInfo.Shared._PvPWavesPresetManager;

        _sortPanel.Init(PartySortType.SortingType.GRADE);
        _sortPanel.gameObject.SetActive(false);

        CheckTutoFeatureLock();

        // Presets are normalized first (sorted by range, padded to three slots, duplicates
        // emptied) so that the list built by SetCategory marks the final party state.
        UpdatePartyInfo();
        ReloadSisterInfo();

        // On first open this lists every owned unit and, through SetContents_Recycle, sets
        // isInitialized.
        SetCategory();

        CheckDuplication();

        // Shows the ALL toggle as selected to match _currentCategoryType.
        _toggleCategory.SelectedIndex = 0;
    }

    public override void Exit()
    {
        // check null
        foreach (var preset in _presetMgr.PresetList)
        {
            // Clears slots whose key no longer resolves to a definition so the saved preset holds
            // only known units or empty strings.
            for (int i = 0; i < preset.PartyIDList.Count; ++i)
            {
                if (string.IsNullOrEmpty(preset.PartyIDList[i]))
                    continue;

                BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(preset.PartyIDList[i]);

                // 찾지 못했으면 초기화
                if (unitDefinition == null)
                {
                    preset.PartyIDList[i] = string.Empty;
                }
            }
        }
        _presetMgr.Apply();

        // The preset JSON is sent under "preset" together with the player id parameters.
        Hashtable _Parameter = NetHelper.PlayerIdParam;
        _Parameter.Add("preset", _presetMgr.GetJSONData());

        // The handler and the shared instance are cleared only if the server accepts the save.
        NetCommunicator.NewRequest("set_playerpreset_3wave", _Parameter, "SetPlayerPreset3Wave", null, (NetCommunicator.Response res) =>
        {
            if (res.IsSucceed)
            {
                OnStartBtn = null;
                _shared = null;                
            }
        }).Call(false);

        // Rows are released and the popup popped right away, without waiting for the request
        // callback.
        ReleasePoolItems();

        PopupUIManager.Shared.ListPop(this, true);
    }

    // ------------------------------------------
    public override void OnReactive()
    {
        base.OnReactive();
        DeactivePrevPopup();

        // Owned units are refreshed first because SetCategory reads ownUnits.
        PlayerInfo.Shared.UpdateUnit();

        UpdatePartyInfo();
        ReloadSisterInfo();
        SetCategory();

        CheckDuplication();
    }

    /// <summary>
    /// 수호정령 정보 갱신
    /// </summary>
    private void ReloadSisterInfo()
    {
        // With no selected guardian, both portrait sprites are hidden.
        if (PlayerInfo.Shared.SelectedSister == null)
        {
            _sprSister.gameObject.SetActive(false);
            _sprSisterLock.gameObject.SetActive(false);
        }
        else
        {
            _sprSister.gameObject.SetActive(true);
            _sprSisterLock.gameObject.SetActive(true);

            bool foundSister = false;

            // Linear search of all guardian definitions for the selected id; the same texture goes
            // on the normal and the locked sprite.
            foreach (SisterSkillDefinition iter in LocalDatabase.Shared.GetDefinitions<SisterSkillDefinition>())
            {
                if (iter.Id == PlayerInfo.Shared.SelectedSister)
                {
                    _sprSister.SetSprite(ResourceManager.Shared.AllFaceCollection, iter.DspTexture);
                    _sprSisterLock.SetSprite(ResourceManager.Shared.AllFaceCollection, iter.DspTexture);
                    foundSister = true;
                    break;
                }
            }

            // 유저가 보유한 시스터 정보가 사라졌을 경우.
            if (foundSister == false)
            {
                // Fallback when the selected id has no definition: the preset takes the first
                // definition's id, or null when the database has none.
                SisterSkillDefinition[] sisterSkillDefs = LocalDatabase.Shared.GetDefinitions<SisterSkillDefinition>();

                if (sisterSkillDefs.Length == 0)          // 하나도 없다면 대책은 없다.
                    _presetMgr.SisterID = null;
                else
                    _presetMgr.SisterID = sisterSkillDefs[0].Id;

                _presetMgr.Apply();
                // Redraws with the new id; the second pass resolves only if SelectedSister
                // reflects the preset change, or ends in the hidden branch once it is null.
                ReloadSisterInfo();
            }
        }
    }

    /// <summary>
    /// 튜토리얼 통과에 따른 시스터 룸 기능 제한
    /// </summary>
    public void CheckTutoFeatureLock()
    {
        // The lock overlay stays on until the guardian room tutorial id is recorded in the
        // cutscene data.
        if (_goBtnSisterLock != null)
            _goBtnSisterLock.SetActive(!PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SISROOM.ToString()));
    }

    /// <summary>
    /// 파티 정보갱신
    /// </summary>
    public void UpdatePartyInfo()
    {
        // UpdateAttackRange rewrites every PartyIDList (drops unresolvable keys, sorts, pads), so
        // icon k below always matches slot k.
        UpdateAttackRange();
        UpdateClassNumber();
        // Runs after the range sort, so a character already used earlier in the preset order has
        // its later slot emptied.
        CheckDuplication();

        // 매치된 유닛 정보 초기화
        foreach (var item in _itemList)
        {
            // Duplicate marks are cleared on every row before being set again below.
            item.ClearLock();
        }

        // 파티 데이터 그림
        for (int i = 0; i < _presetMgr.PresetList.Count; ++i)
        {
            var preset = _presetMgr.PresetList[i];

            // 파티 인덱스 순회
            for (int k = 0; k < preset.PartyIDList.Count; ++k)
            {
                if (string.IsNullOrEmpty(preset.PartyIDList[k]))
                {
                    // An empty slot is drawn in white at alpha 128 of 255, about half transparent.
                    _heroIconMgr[i]._heroIcons[k].SetEmpty(KyUtil.FromRGBA255(255f, 255f, 255f, 128f));
                }
                else
                {
                    // After UpdateAttackRange only resolvable keys remain, so this lookup finds a
                    // definition.
                    BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(preset.PartyIDList[k]);
                    _heroIconMgr[i]._heroIcons[k].Set(unitDefinition);
                    _heroIconMgr[i]._heroIcons[k]._PvPWavesPartySelect = this;

                    // 파티 내의 유닛에게 중복 표시
                    foreach (var item in _itemList)
                    {
                        // Every visible row marks its cells that share this unit.
                        item.CheckDuplicateLock(unitDefinition);
                    }
                }
            }
        }

        // 리더 체크
        UpdateLeader();
    }

    /// <summary>
    /// 공격 사거리 업데이트
    /// </summary>
    public void UpdateAttackRange()
    {
        // 유닛 정렬
        List<BattleUnitDefinition> sortList = new List<BattleUnitDefinition>();

        // 유닛 정보 순회
        for (int i = 0; i < _presetMgr.PresetList.Count; ++i)
        {
            var preset = _presetMgr.PresetList[i];

            // 파티 유닛 순회
            foreach (string unitKey in preset.PartyIDList)
            {
                if (string.IsNullOrEmpty(unitKey))
                    continue;

                // Unresolvable keys are dropped here, which also compacts the party so that empty
                // slots end up only at the end.
                BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(unitKey);
                if (unitDefinition != null)
                    sortList.Add(unitDefinition);
            }

            // 1차 정렬 : 사거리 순 정렬
            for (int j = 0; j < sortList.Count; ++j)
            {
                for (int k = j + 1; k < sortList.Count; ++k)
                {
                    if (sortList[j].character.battleClass.combatDistance > sortList[k].character.battleClass.combatDistance)
                    {
                        KyUtil.SwapList(sortList, j, k);
                    }
                }
            }
            // The preset's slot list is rebuilt from the sorted keys.
            preset.PartyIDList.Clear();
            foreach (var sortItem in sortList)
            {
                preset.PartyIDList.Add(sortItem.key);
            }

            // Pads back to three slots; two units give remainCount 1, so one empty string is
            // added. A list longer than three is neither padded nor trimmed.
            int remainCount = 3 - preset.PartyIDList.Count;
            if (preset.PartyIDList.Count < 3)
            {
                for(int k = 0; k < remainCount; k++)
                    preset.PartyIDList.Add(string.Empty);
            }

            sortList.Clear();
        }
        // One Apply after all presets are rewritten.
        _presetMgr.Apply();
    }

    /// <summary>
    /// 리더 유닛 갱신
    /// </summary>
    public void UpdateLeader()
    {
        for (int i = 0; i < _presetMgr.PresetList.Count; ++i)
        {
            bool foundLeader = false;

            var preset = _presetMgr.PresetList[i];

            // 리더 체크
            for (int k = 0; k < preset.PartyIDList.Count; ++k)
            {
                // Each icon is set or unset, so old leader marks from earlier draws are removed.
                if (preset.PartyIDList[k] == preset.LeaderUnitID)
                {
                    _heroIconMgr[i]._heroIcons[k].SetLeader();
                    foundLeader = true;
                }
                else
                {
                    _heroIconMgr[i]._heroIcons[k].UnSetLeader();
                }
            }

            // 리더를 찾지 못했을 경우 첫번째로 찾아지는 녀석을 리더로 세팅.
            if (foundLeader == false)
            {
                // Falls back to the first slot that resolves; the scan stops at the first empty
                // slot, since compaction puts filled slots first.
                for (int k = 0; k < preset.PartyIDList.Count; ++k)
                {
                    if (string.IsNullOrEmpty(preset.PartyIDList[k]))
                        break;
                    
                    BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(preset.PartyIDList[k]);
                    if(unitDefinition != null)
                    {
                        // The new leader id is written into the preset object in memory.
                        preset.LeaderUnitID = preset.PartyIDList[k];
                        _heroIconMgr[i]._heroIcons[k].SetLeader();
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 유닛 수, 시작하기 처리
    /// </summary>
    public void UpdateClassNumber()
    {
        // Counts only non-empty slots whose key resolves, across all presets.
        int totalUnitCount = 0;

        for (int i = 0; i < _presetMgr.PresetList.Count; ++i)
        {
            var tempPreset = _presetMgr.PresetList[i];

            for (int k = 0; k < tempPreset.PartyIDList.Count; ++k)
            {
                string partyID = tempPreset.PartyIDList[k];

                if (!string.IsNullOrEmpty(partyID))
                {
                    BattleUnitDefinition unitDefinition	= LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(partyID);
                    if (unitDefinition != null)
                        ++totalUnitCount;
                }
            }
        }

        // The start button appears only at exactly 9 units; for example, 8 units keep the lock
        // shown.
        if (totalUnitCount == partyItemCount)
        {
            _goLockStart.SetActive(false);
            _goBtnStart.SetActive(true);
        }
        else
        {
            _goLockStart.SetActive(true);
            _goBtnStart.SetActive(false);
        }
    }

    // ------------------------------------------
    /// <summary>
    /// 카테고리 설정
    /// </summary>
    public void SetCategory()
    {
        //리스트 초기화
        foreach (var item in _itemList)
        {
            // Rows are reset before the list is rebuilt so cells from the previous category do not
            // linger.
            item.Init();
        }
        _unitList.Clear();

        // ALL copies every owned unit; each other category keeps only units whose battle class
        // type matches that branch.
        if (_currentCategoryType == CategoryType.ALL)
        {
            foreach (var unitDefinition in PlayerInfo.Shared.ownUnits)
            {
                _unitList.Add(unitDefinition);
            }
        }
        else if (_currentCategoryType == CategoryType.WA)
        {
            foreach (BattleUnitDefinition unitDef in PlayerInfo.Shared.ownUnits)
            {
                if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_WARRIOR)
                {
                    _unitList.Add(unitDef);
                }
            }
        }
        else if (_currentCategoryType == CategoryType.PA)
        {
            foreach (BattleUnitDefinition unitDef in PlayerInfo.Shared.ownUnits)
            {
                if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_PALADIN)
                {
                    _unitList.Add(unitDef);
                }
            }
        }
        else if (_currentCategoryType == CategoryType.AR)
        {
            foreach (BattleUnitDefinition unitDef in PlayerInfo.Shared.ownUnits)
            {
                if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_ARCHER)
                {
                    _unitList.Add(unitDef);
                }
            }
        }
        else if (_currentCategoryType == CategoryType.HU)
        {
            foreach (BattleUnitDefinition unitDef in PlayerInfo.Shared.ownUnits)
            {
                if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_HUNTER)
                {
                    _unitList.Add(unitDef);
                }
            }
        }
        else if (_currentCategoryType == CategoryType.WI)
        {
            foreach (BattleUnitDefinition unitDef in PlayerInfo.Shared.ownUnits)
            {
                if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_WIZARD)
                {
                    _unitList.Add(unitDef);
                }
            }
        }
        else if (_currentCategoryType == CategoryType.PR)
        {
            foreach (BattleUnitDefinition unitDef in PlayerInfo.Shared.ownUnits)
            {
                if (unitDef.character.battleClass.unitClassType == UnitClassType.CLA_PRIEST)
                {
                    _unitList.Add(unitDef);
                }
            }
        }
        // The new list is always sorted and redrawn, whichever category was picked.
        SetSorting();
    }

    private void OpenSortPanel()
    {
        // Shows or hides the sort options panel.
        _sortPanel.OnTogglePanel();
    }

    /// <summary>
    /// Re-runs the parameterless version; the sort key comes from PartySortType's own state.
    /// </summary>
    public void SetSorting(PartySortType.SortingType sortingType)
    {
        SetSorting();
    }

    public void SetSorting()
    {
        // The label shows the locale text of the sort currently held by PartySortType.
        _txtSort.text = TextLocaleDefinition.GetCurrentLocaleText(PartySortType.GetSortToText());

        // SortingReady is run on the list before SortUnitList is used as the comparer.
        PartySortType.SortingReady(_unitList);

        _unitList.Sort(PartySortType.SortUnitList);

        // Descending order is produced by reversing the sorted result.
        if (_isAscendeingOrder == false)
            _unitList.Reverse(0, _unitList.Count);

        SetContents_Recycle();
    }

    // 중복 캐릭터 체크 & 중복 슬롯 비우기
    public void CheckDuplication()
    {
        // Character keys already seen, in preset order then slot order; the first occurrence is
        // kept and later ones are emptied.
        var tmpNameList = new List<string>();

        for (int i = 0; i < _presetMgr.PresetList.Count; ++i)
        {
            var preset = _presetMgr.PresetList[i];

            for (var j = 0; j < preset.PartyIDList.Count; j++)
            {
                var tmpID = preset.PartyIDList[j];
                if (string.IsNullOrEmpty(tmpID))
                    continue;
                BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(tmpID);

                // Unresolvable keys are left in place here.
                if (unitDefinition != null)
                {
                    // Compares characterKey, not the unit key, so two different unit entries of
                    // the same character collide. Example: preset 0 holds character X, and preset
                    // 1 holds another unit of X, so preset 1's slot becomes empty.
                    if (tmpNameList.Contains(unitDefinition.characterKey))
                    {
                        preset.PartyIDList[j] = string.Empty;
                    }
                    else
                    {
                        tmpNameList.Add(unitDefinition.characterKey);
                    }
                }
            }
        }
        _presetMgr.Apply();
    }

    /// <summary>
    /// 캐릭터 불러오기
    /// </summary>
    public void SetContents_Recycle()
    {
        // With no row objects there is nothing to lay out.
        if (_recycleScrollContainer._itemObjectList_Count == 0)
            return;
        
        int listCount = 0;
        bool foundNewUpdate = false;

        _recycleScrollContainer.ClearItemInfo();

        foreach (var unitDefinition in _unitList)
        {
            // Once one unit with an upgradeable skill or weapon is found, the checks stop for the
            // rest of the list.
            if (!foundNewUpdate)
                foundNewUpdate = UserHelper.HasUpdateableSkill(unitDefinition) || UserHelper.HasUpdateableWeapon(unitDefinition);

            // One row entry per 9 units. Example: 20 units add rows at counts 0, 9 and 18, so 3
            // rows of 129 each; 0 units add none.
            if (listCount % partyItemCount == 0)
            {
                _recycleScrollContainer.AddItemInfo(_yLengthPartySelectUIItem + _yMargin);
            }

            ++listCount;
        }

        // After Reset the container's _scrollSize is read as the content length, and the scroll
        // bar is moved back to the top.
        _recycleScrollContainer.Reset();
        _scrollArea.ContentLength = _recycleScrollContainer._scrollSize;
        _scrollArea.scrollBar.Value = 0f;

        // Badge shown when any listed unit has an upgradeable skill or weapon.
        sprUpdateBtnUnits.SetActive(foundNewUpdate);

        isInitialized = true;
    }

    /// <summary>
    /// 스크롤 아이템 업데이트
    /// </summary>
    /// <param name="item"></param>
    void OnScrollItemUpdate(RecycleScrollItem item)
    {
        var uiItem = item.GetComponent<PvPWavesUIItem>();
        // The row learns its data index and owner so its cells can call back into this popup.
        uiItem.Index = item._info._index;
        uiItem._manager = this;

        // First unit index for this row; row 2 starts at 18.
        int begin = item._info._index * partyItemCount;

        foreach (var info in uiItem._infos)
        {
            // Cells past the end of the list are hidden.
            if (begin < _unitList.Count)
            {
                var unit = _unitList[begin];
                info.gameObject.SetActive(true);
                info._manager = this;
                info.Set(unit);
                info.SetForceInfo(_infoState);
                // The lock is reset before the preset scan below may set it again.
                info.IsLock = false;

                // 파티에 선택된 녀석들 선택되었다고 표시해버려~
                for (int i = 0; i < _presetMgr.PresetList.Count; ++i)
                {
                    var preset = _presetMgr.PresetList[i];
                    if (preset.PartyIDList.Contains(unit.key))
                    {
                        info.SetSelected(i);
                        break;
                    } 
                    else
                    {
                        info.SetUntoggle();
                        for (int k = 0; k < preset.PartyIDList.Count; ++k)
                        {
                            if (string.IsNullOrEmpty(preset.PartyIDList[k]))
                                continue;

                            BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(preset.PartyIDList[k]);
                            if (unitDefinition != null)
                                if (unitDefinition.characterKey == unit.characterKey)
                                    info.IsLock = true;
                        }
                    }
                }
            }
            else
            {
                info.gameObject.SetActive(false);
            }
            // Advances for every cell, hidden ones included, so indices stay aligned with the row.
            ++begin;
        }
    }

    /// <summary>
    /// 유닛설정 선택업데이트
    /// </summary>
    public void UpdateSelectUnit()
    {
        // Re-marks every bound cell against the current presets without rebinding units or
        // rebuilding the list.
        foreach (var item in _itemList)
        {
            foreach (var info in item._infos)
            {
                if (info._unitDefinition == null)
                    continue;

                // 파티에 선택된 녀석들 선택되었다고 표시해버려~
                for (int i = 0; i < _presetMgr.PresetList.Count; ++i)
                {
                    var preset = _presetMgr.PresetList[i];
                    if (preset.PartyIDList.Contains(info._unitDefinition.key))
                    {
                        // A cell whose unit is itself in a preset is unlocked before being marked
                        // as selected.
                        info.IsLock = false;
                        info.SetSelected(i);
                        break;
                    }
                    else
                    {
                        info.SetUntoggle();
                        for (int k = 0; k < preset.PartyIDList.Count; ++k)
                        {
                            if (string.IsNullOrEmpty(preset.PartyIDList[k]))
                                continue;

                            BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(preset.PartyIDList[k]);
                            if (unitDefinition != null)
                                if (unitDefinition.characterKey == info._unitDefinition.characterKey)
                                    info.IsLock = true;
                        }
                    }
                }
            }
        }
    }

    // ------------------------------------------
    private void BtnToggleCategory(tk2dUIToggleButtonGroup group)
    {
        // Toggle events before the first list build are ignored.
        if (!isInitialized)
            return;

        _currentCategoryType = (CategoryType)group.SelectedIndex;

        SetCategory();
    }

    private void BtnSister()
    {
        // Nothing opens when no guardian is selected.
        if (PlayerInfo.Shared.SelectedSister == null)
            return;

        // Ignored while the lobby is moving between screens.
        if (!LobbyUIManager.Shared.IsMove)
        {
            PopupUIManager.Shared.CreatePopup(PopupType.TWGuardianSelectUI, true);
        }
    }

    private void BtnUnitinfo()
    {
        if (!LobbyUIManager.Shared.IsMove)
        {
            // The current popup is deactivated before the party management popup is created.
            PopupUIManager.Shared.DeactivePopup();

            PartyManageUIManager uiManager = PopupUIManager.Shared.CreatePopup(PopupType.Party, false).GetComponent<PartyManageUIManager>();
            List<BattleUnitDefinition> preSelectedList = new List<BattleUnitDefinition>();

            // Units from every preset are gathered so the party screen can mark them.
            for (int i = 0; i < _presetMgr.PresetList.Count; ++i)
            {
                foreach (var selectedUnit in _presetMgr.GetPartyList(i))
                {
                    preSelectedList.Add(selectedUnit);
                }
            }

            uiManager.MarkedUnitList = preSelectedList;

            PlayerInfoBar.Shared.OnHeart();
        }
    }

    public void BtnSwitchInfo()
    {
        // Cycles SKILL, WEAPON, RING and back to SKILL; END is never kept.
        _infoState = (UnitInfoType)((int)_infoState + 1);
        if (_infoState == UnitInfoType.END)
            _infoState = UnitInfoType.SKILL;

        // Every cell in every pooled row switches to the new info mode.
        foreach (var item in _itemList)
        {
            foreach (var info in item._infos)
            {
                info.SetForceInfo(_infoState);
            }
        }

        SetInfoText();
    }

    void SetInfoText()
    {
        switch (_infoState)
        {
            // END never reaches this switch, because BtnSwitchInfo wraps it to SKILL.
            case UnitInfoType.SKILL:
                _txtInfo.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_SKILL_LONG");
                break;
            case UnitInfoType.WEAPON:
                _txtInfo.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_WEAPON_LONG");
                break;
            case UnitInfoType.RING:
                _txtInfo.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_RING_LONG");
                break;
            default:
                break;
        }
    }

    public void EnableJoinMode(PvPWavesUIItemUnitInfo toggledItemUnitInfo)
    {
        // The lock layer blocks other input while each team shows its join button.
        _goLockLayer.SetActive(true);

        foreach (var item in _heroIconMgr)
        {
            item.SetJoinBtn(true);
        }

        _currToggledItemUnitInfo = toggledItemUnitInfo;
    }

    public void DisableJoinMode()
    {
        // Leaves join mode and forgets the pending cell.
        _goLockLayer.SetActive(false);

        foreach (var item in _heroIconMgr)
        {
            item.SetJoinBtn(false);
        }
        _currToggledItemUnitInfo = null;
    }

    public void OnBtnJoinClick(int teamIdx)
    {
        // 해당 팀 전투원 수 확인
        if (_presetMgr.GetPartyIDListCountByTeamIdx(teamIdx) >= 3)
        {
            SimpleNotice.Show(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_MULTIPARTY_TEAM_FULL"));
            return;
        }

        var preset = _presetMgr.PresetList[teamIdx];

        // Scans slots 0 to 2, which UpdateAttackRange pads into existence, for the first empty
        // one.
        for (int i = 0; i < 3; ++i)
        {
            if (string.IsNullOrEmpty(preset.PartyIDList[i]))
            {
                // Stores the pending cell's unit key; _currToggledItemUnitInfo must have been set
                // by EnableJoinMode.
                preset.PartyIDList[i] = _currToggledItemUnitInfo._unitDefinition.key;

                _presetMgr.Apply();

                // Redraws the party, which also re-sorts the team by range, so the new unit may
                // move to another slot.
                UpdatePartyInfo();

                _currToggledItemUnitInfo.SetSelected(teamIdx);
                break;
            }
        }
    }

    private void EnableSetLeaderMode()
    {
        // Does nothing when no preset holds any unit.
        if (_presetMgr.GetPartyIDListTotalCount() == 0)
            return;

        // Swaps the set-leader button for its confirm button and puts every team icon group into
        // leader mode.
        _goLockLayer.SetActive(true);
        _goBtnSetLeader.SetActive(false);
        _goBtnSetLeaderConfirm.SetActive(true);

        foreach (var team in _heroIconMgr)
        {
            team.SetLeaderMode(true);
        }
    }

    private void DisableSetLeaderMode()
    {
        // Reverses EnableSetLeaderMode: hides the lock layer, restores the button and leaves
        // leader mode.
        _goLockLayer.SetActive(false);
        _goBtnSetLeader.SetActive(true);
        _goBtnSetLeaderConfirm.SetActive(false);

        foreach (var team in _heroIconMgr)
        {
            team.SetLeaderMode(false);
        }
    }

    /// <summary>
    /// The lobby moves to the party screen and the start sound plays before the preset save is
    /// sent.
    /// </summary>
    public void BtnStart()
    {
        LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Party, null);

        AudioManager.Shared.Play("SND_START_BUTTON", false);

        HandleResponse();
    }

    void HandleResponse()
    {
        Hashtable _Parameter = NetHelper.PlayerIdParam;
        _Parameter.Add("preset", _presetMgr.GetJSONData());
        // OnStartBtn is raised only inside the success branch, after the server stores the preset.
        NetCommunicator.NewRequest("set_playerpreset_3wave", _Parameter, "SetPlayerPreset3Wave", null, (NetCommunicator.Response res) =>
        {
            if (res.IsSucceed)
            {
                for (int i = 0; i < _presetMgr.PresetList.Count; ++i)
                {
                    BattleUnitDefinition[] unitDefArr = _presetMgr.GetPartyList(i).ToArray();

                    foreach (BattleUnitDefinition unitDef in unitDefArr)
                    {
                        // Units of grade 4 or higher that are not NPCs and not already listed are
                        // added to the tip list once, and the party is flagged as changed.
                        if (!RemoteDataLoader.Shared.Tiplist.Contains(unitDef) && unitDef.character.grade >= 4 && unitDef.character.Type != BattleUnitType.NPC)
                        {
                            RemoteDataLoader.Shared.Tiplist.Add(unitDef);

                            RemoteDataLoader.Shared.IsPartyChanged = true;
                        }
                    }
                }

                if (OnStartBtn != null)
                    OnStartBtn();
            }
        }).Call(true);
    }

    /// <summary>
    /// Re-sorts and redraws with the current sort state.
    /// </summary>
    private void BtnSorting()
    {
        SetSorting();
    }

    private void BtnSwitchOrder()
    {
        SetOrder(!_isAscendeingOrder);
    }

    private void SetOrder(bool isAscendeingOrder)
    {
        // Does nothing when the requested order is already active.
        if (_isAscendeingOrder == isAscendeingOrder)
            return;

        _isAscendeingOrder = isAscendeingOrder;

        // Reverses the current list in place instead of sorting again.
        _unitList.Reverse(0, _unitList.Count);

        // The two order buttons swap their sprites to show the active direction.
        _btnOrderU.SetSprite(_isAscendeingOrder ? "ui_btn_label_A_yellow_orderU_unclick" : "ui_btn_label_A_yellow_orderD_unclick");
        _btnOrderD.SetSprite(_isAscendeingOrder ? "ui_btn_label_A_yellow_orderU_click" : "ui_btn_label_A_yellow_orderD_click");

        SetContents_Recycle();
    }

    #region TOOLTIP
    /// <summary>
    /// True once a held press has opened a tooltip.
    /// </summary>
    public bool IsItemHovering
    {
        get { return _isHovering; }
    }

    /// <summary>
    /// Records the press time so UpdateHovering can open the tooltip after _tooltipOnTime.
    /// </summary>
    public void OnUnitClickDown(PvPWavesUIItemUnitInfo unitItem)
    {
        _isClicked = true;
        _isHovering = false;
        _hoveringTime = Time.time;

        _clickedUnitItem = unitItem;
    }

    /// <summary>
    /// Clears only the press flag, so an open tooltip stays visible.
    /// </summary>
    public void OnUnitClickUp(PvPWavesUIItemUnitInfo unitItem)
    {
        _isClicked = false;
    }

    /// <summary>
    /// Ends the press fully: clears the state, hides every tooltip and re-enables scrolling.
    /// </summary>
    public void OnUnitClickRelease(PvPWavesUIItemUnitInfo unitItem)
    {
        _isClicked = false;
        _isHovering = false;
        _clickedUnitItem = null;

        // 툴팁 지우기
        if (_iconDescription != null)
            _iconDescription.gameObject.SetActive(false);
        if (_weaponDescription != null)
            _weaponDescription.Activate(false);
        if (_ringDescription != null)
            _ringDescription.Activate(false);
        _scrollArea.enabled = true;
    }

    /// <summary>
    /// While a tooltip is open, moving onto another cell switches the tooltip to that cell.
    /// </summary>
    public void OnUnitHover(PvPWavesUIItemUnitInfo unitItem)
    {
        if (_isHovering)
        {
            if (_clickedUnitItem != unitItem)
            {
                _clickedUnitItem = unitItem;

                OpenTooltip(unitItem);
            }
        }
    }
    #endregion //TOOLTIP

    #region FUNC
    /// <summary>
    /// Polls every frame for a press held long enough to show a tooltip.
    /// </summary>
    private void Update()
    {
        UpdateHovering();
    }

    private void UpdateHovering()
    {
        if (_isClicked && _clickedUnitItem != null)
        {
            if (_isHovering == false)
            {
                // Example: a press at time 10.0 opens the tooltip on the first frame after 10.3;
                // _isHovering then stops it from opening again.
                if (Time.time - _hoveringTime > _tooltipOnTime)
                {
                    _hoveringTime = 0;

                    _isHovering = true;
                    OpenTooltip(_clickedUnitItem);
                }
            }
        }
    }

    /// <summary>
    /// Hides whichever tooltip views exist and gives scrolling back to the scroll area.
    /// </summary>
    private void CloseTooltip()
    {
        if (_iconDescription != null)
            _iconDescription.gameObject.SetActive(false);
        if (_weaponDescription != null)
            _weaponDescription.Activate(false);
        if (_ringDescription != null)
            _ringDescription.Activate(false);
        _scrollArea.enabled = true;
    }

    public void OpenTooltip(PvPWavesUIItemUnitInfo unitItem)
    {
        // A missing cell or an unbound cell closes the tooltip instead.
        if (unitItem == null || unitItem._unitDefinition == null)
        {
            CloseTooltip();
            return;
        }

        if (_infoState == UnitInfoType.SKILL)
        {
            CharacterStatDefinition statDef = LocalDatabase.Shared.GetDefinition<CharacterStatDefinition>(unitItem._unitDefinition.character.defaultStatId);

            if (statDef != null)
            {
                CharacterSkillDefinition skillDef = null;

                // Takes the first hero skill slot whose definition resolves.
                foreach (BattleCharacterDefinition.SkillSlotDefinition iterSkill in statDef.skills)
                {
                    if (iterSkill.type == SkillInvokeType.AB_HERO_SKILL)
                    {
                        skillDef = CharacterSkillDefinition.Get(iterSkill.keyname);
                        if (skillDef != null)
                            break;
                    }
                }

                if (skillDef != null)
                {
                    // Created once, parented two levels above the background sprite and given a
                    // minimum width of 540.
                    if (_iconDescription == null)
                    {
                        _iconDescription = IconDescriptionMoving.New();
                        _iconDescription.transform.parent = bgSprite.transform.parent.parent;
                        _iconDescription.transform.Reset();
                        _iconDescription._minWidth = 540;
                    }

                    _iconDescription.gameObject.SetActive(true);
                    _iconDescription.transform.position = unitItem.GetTooltipPos();
                    _iconDescription.SetTextID(skillDef.Name, skillDef.Description, skillDef.SubDescription);

                    // Scrolling is disabled while a tooltip is shown so dragging does not move the
                    // list.
                    _scrollArea.enabled = false;
                    // Returns here only when a skill was shown; otherwise control falls through to
                    // CloseTooltip at the end.
                    return;
                }
            }
        }
        else if (_infoState == UnitInfoType.WEAPON)
        {
            if (_weaponDescription == null)
            {
                _weaponDescription = WeaponDescription.New();
                _weaponDescription.transform.parent = bgSprite.transform.parent.parent;
                _weaponDescription.transform.Reset();
            }

            // A unit without a weapon gets the no-weapon view instead.
            if (unitItem._unitDefinition.OwnWeapon != null)
            {
                _weaponDescription.Set(unitItem._unitDefinition.OwnWeapon);
            }
            else
            {
                _weaponDescription.SetNonWeapon(true);
            }

            _weaponDescription.Activate(true);
            _weaponDescription.transform.position = unitItem.GetTooltipPos();
            // Cells at or right of x = 0 get -90, and those left of it get 90.
            if (unitItem.transform.position.x >= 0)
            {
                _weaponDescription.SetTop(-90);
            }
            else
            {
                _weaponDescription.SetTop(90);
            }
            _scrollArea.enabled = false;
            return;
        }
        else if (_infoState == UnitInfoType.RING)
        {
            if (_ringDescription == null)
            {
                _ringDescription = RingDescription.New();
                _ringDescription.transform.parent = bgSprite.transform.parent.parent;
                _ringDescription.transform.Reset();
            }

            // Same pattern as the weapon tooltip, with a no-ring view for units without a ring.
            if (unitItem._unitDefinition.OwnRing != null)
            {
                _ringDescription.Set(unitItem._unitDefinition.OwnRing);
            }
            else
            {
                _ringDescription.SetNonRing(true);
            }

            _ringDescription.Activate(true);
            _ringDescription.transform.position = unitItem.GetTooltipPos();
            if (unitItem.transform.position.x >= 0)
            {
                _ringDescription.SetTop(-90);
            }
            else
            {
                _ringDescription.SetTop(90);
            }
            _scrollArea.enabled = false;
            return;
        }

        // Reached when skill mode finds no stat or hero skill definition.
        CloseTooltip();
    }
    #endregion
    #region Pooling
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        // The context is created only once per pool manager; later calls reuse it.
        if (pool_manager.ExistPoolContext(PvPWavesPartySelect.kPVP_WAVES_UI_ITEM_KEY) == false)
        {
            GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(PvPWavesPartySelect.kPVP_WAVES_UI_ITEM_KEY, null, null);
            context.ResourceKey = "UI/Party/PvPWavesUIItem";
            context.UserTag = null;
            // The grab and release handlers toggle activity and parenting as rows leave and return
            // to the pool.
            context.OnGrabItem += HandlePool_OnGrabItem;
            context.OnReleaseItem += HandlePool_OnReleaseItem;
            context.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>
            {
                // Each pooled row is a fresh instance of the prefab loaded from Resources by the
                // context's ResourceKey.
                GameObject go = GameObject.Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;

                return go;
            };
            // Pre-creates as many rows as Init grabs.
            context.Pooling(kPVP_WAVES_UI_ITEM_COUNT);
        }
    }

    // ------------------------------------------
    static void HandlePool_OnReleaseItem(GameObject go)
    {
        // Returned rows are detached from the scroll hierarchy and deactivated.
        go.transform.parent = null;
        go.SetActive(false);
    }

    // ------------------------------------------
    static void HandlePool_OnGrabItem(GameObject go)
    {
        // Grabbed rows are reactivated before Init attaches them to the container.
        go.SetActive(true);
    }
    #endregion

    private void ReleasePoolItems()
    {
        // Hands each row object back to the pool; Exit calls this before popping the popup.
        foreach (var item in _itemList)
        {
            item.gameObject.ReleasePoolItem();
        }
    }
    #endregion // Member - Function
}

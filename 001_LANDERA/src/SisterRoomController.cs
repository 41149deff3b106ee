/*
 * Runs the sisters' room popup. Init shows the join layer, creates two hidden preview dummies and
 * places a SisterRoomUnit for each owned sister definition at a randomly chosen pivot.
 * SetSisterInfo then marks the picked sister, fills the skill name and description, and starts a
 * preview that steps through the skill's handlers one after another, spawning each handler's VFX
 * next to the ally or enemy dummy. Update advances every unit and the preview clock each frame.
 * Talk opens the dialogue popup and plays an exit voice line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using LANDERA;

public class SisterRoomController : Popup
{
    /// <summary>
    /// Room units keyed by sister definition Id; state changes reach units only through this map.
    /// </summary>
    Dictionary<string, SisterRoomUnit> _goddess = new Dictionary<string, SisterRoomUnit>();

    [SerializeField]
    tk2dTextMesh _txtBtnTalk;

    [SerializeField]
    tk2dTextMesh _skillName;

    [SerializeField]
    tk2dTextMesh _skillDesc;

    [SerializeField]
    Transform _previewPivot;
    [SerializeField]
    SisterViewController viewController;

    #region Pivots
    [SerializeField]
    Transform _pivotTea1;
    [SerializeField]
    Transform _pivotTea2;
    [SerializeField]
    Transform _pivotMirror;
    [SerializeField]
    Transform _pivotBook;
    [SerializeField]
    Transform _pivotDoor;
    #endregion

    [SerializeField]
    GameObject _new;
    public GameObject NewLabel { get { return _new; } }

    [SerializeField]
    PartyPreset _editingPreset = null;
    public PartyPreset EditingPreset
    {
        get { return _editingPreset; }
        set { _editingPreset = value; }
    }

    #region Init

    public void OnVillageMode()
    {
        _joinLayer.SetActive(false);
        _talkLayer.SetActive(true);
        viewController.Init();

        // Reads _clickedSSD, so InitSkillPreview (through SetSisterInfo) must have run first or
        // this throws.
        NewLabel.SetActive(LocalNewController.Shared.IsNew_Sister(_clickedSSD.Id));
    }
    public void OnJoinMode(PartyPreset editPreset = null)
    {
        // A null argument keeps whatever preset is already being edited.
        if (editPreset != null)
            EditingPreset = editPreset;
        viewController.Init();
        NewLabel.SetActive(LocalNewController.Shared.IsNew_Sister(_clickedSSD.Id));
    }
    void InitDummies()
    {
        BattleUnitDefinition touchPlayerDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID);
        BattleUnitDefinition dummyDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>("MON_SM_SLIME");

        // The ally dummy uses the player's mascot unit and the enemy a fixed slime; both start
        // hidden and CreateVFX shows one of them at a time.
        _ally = VillageUnit.New(touchPlayerDef, _previewPivot, Vector3.zero);
        _ally.gameObject.SetActive(false);
        _enemy = VillageUnit.New(dummyDef, _previewPivot, Vector3.zero);
        _enemy.gameObject.SetActive(false);
    }

    /// <summary>
    /// Pivot slots handed to sisters; CreateSister also offers slot 5.
    /// </summary>
    readonly int[] _kUniqueIndex = new int[] { 1, 2, 4, 3 };
    void InitSisters()
    {
        var defs = LocalDatabase.Shared.GetDefinitions<SisterSkillDefinition>();
        foreach (var def in defs)
        {
            // Definitions the player does not own are skipped, and SIS_WINTER is also skipped
            // while isPlayable(2, 1, 1, true) holds.
            if (!PlayerSisterData.ContainsSisterKey(def.Id))
                continue;
            else if (def.Id == "SIS_WINTER" && PlayerInfo.Shared.isPlayable(2, 1, 1, true))
                continue;

            CreateSister(def);
        }
    }

    public void InitSkillPreview(SisterSkillDefinition d)
    {
        _clickedSSD = d;
        SetName(TextLocaleDefinition.GetCurrentLocaleText(d.SkillName));
        _skillDesc.text = TextLocaleDefinition.GetCurrentLocaleText(d.SkillDesc);
        _skillDesc.Spacing = 0.9f;

        var descBounds = _skillDesc.GetEstimatedMeshBoundsForString(_skillDesc.text);
        // Encapsulating the origin makes the measured height reach from 0 to the text's far edge;
        // content length gets 2% extra and the scroll returns to the top.
        descBounds.Encapsulate(Vector3.zero);
        _textScrollArea.ContentLength = descBounds.size.y * 1.02f;
        _textScrollArea.Value = 0;

        // The same condition that hides SIS_WINTER in the room swaps this button to the remember
        // text.
        if(d.Id == "SIS_WINTER" && PlayerInfo.Shared.isPlayable(2, 1, 1, true))
            _txtBtnTalk.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SIS_ROOM_BUTTON_REMEMBER");
        else
            _txtBtnTalk.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SIS_ROOM_BUTTON_TALK");

        SetSkillPreview();
    }

    [SerializeField]
    tk2dSlicedSprite _leftArrow;
    [SerializeField]
    tk2dSlicedSprite _rightArrow;

    [SerializeField]
    tk2dUIScrollableArea _textScrollArea;

    readonly float _maxWidth = 60f;
    public void SetName(string name)
    {
        _skillName.text = name;
        // Commit runs first so the renderer bounds measure the new name rather than the old one.
        _skillName.Commit();
        // Both arrows get one width, shrinking as the name grows: a name whose bounds have
        // extents.x 20 gives 60 - 20/2 - 5 = 45.
        _rightArrow.dimensions = _leftArrow.dimensions = new Vector2(_maxWidth - _skillName.renderer.bounds.extents.x / 2f - 5f, _leftArrow.dimensions.y);
    }

    /// <summary>
    /// Slots already handed out, shared across all CreateSister calls of this popup.
    /// </summary>
    List<int> _selectedIndex = new List<int>();
    void CreateSister(SisterSkillDefinition def)
    {
        // Example: the first sister chooses from {1, 2, 4, 3, 5}; if it takes 4, the next chooses
        // from {1, 2, 3, 5}. Once all five are taken the list is empty and every later sister gets
        // Door.
        List<int> ables = new List<int>();
        foreach (int index in _kUniqueIndex)
        {
            if (_selectedIndex.Contains(index))
                continue;

            ables.Add(index);
        }

        if (!_selectedIndex.Contains(5))
            ables.Add(5);

        SisterRoomUnit.ESTATE newState;
        if (ables.Count == 0)
            newState = SisterRoomUnit.ESTATE.Door;
        else
            newState = (SisterRoomUnit.ESTATE)ables[UnityEngine.Random.Range(0, ables.Count)];

        // The check keeps Door from being recorded more than once when several sisters fall back
        // to it.
        if (!_selectedIndex.Contains((int)newState))
            _selectedIndex.Add((int)newState);

        Transform pivot = null;
        switch (newState)
        {
            case SisterRoomUnit.ESTATE.Tea1:
                pivot = _pivotTea1;
                break;
            case SisterRoomUnit.ESTATE.Tea2:
                pivot = _pivotTea2;
                break;
            case SisterRoomUnit.ESTATE.Book:
                pivot = _pivotBook;
                break;
            case SisterRoomUnit.ESTATE.Mirror:
                pivot = _pivotMirror;
                break;
            case SisterRoomUnit.ESTATE.Door:
                pivot = _pivotDoor;
                break;
        }

        SisterRoomUnit newSister = SisterRoomUnit.New(def, pivot, Vector3.zero);
        newSister.State = newState;

        // Dictionary.Add throws if two owned definitions share an Id.
        _goddess.Add(def.Id, newSister);
    }

    public void SetSisterInfo(SisterSkillDefinition d)
    {
        // While a preset is being edited, the joined button shows only for that preset's sister;
        // otherwise it shows for the player's currently selected sister.
        if (EditingPreset != null)
        {
            var playerSis = PlayerSisterData.GetValue_PlayerSisterID(EditingPreset.SisterID);
            if (playerSis != null)
                _btnAlreadyJoin.SetActive(d.Id == playerSis.SisterID);
            else
                _btnAlreadyJoin.SetActive(false);
        }
        else
            _btnAlreadyJoin.SetActive(d.Id == PlayerInfo.Shared.SelectedSister);

        InitSkillPreview(d);

        if (_goddess.ContainsKey(d.Id))
            _goddess[d.Id].State = SisterRoomUnit.ESTATE.Touch;
    }

    public void SelectSister(string key)
    {
        if (_goddess.ContainsKey(key))
            _goddess[key].State = SisterRoomUnit.ESTATE.Select;

        // Unlike SetSisterInfo, selecting always shows the joined button.
        _btnAlreadyJoin.SetActive(true);
    }
    #endregion

    #region SkillPreview
    [SerializeField]
    GameObject _btnAlreadyJoin;

    [SerializeField]
    GameObject _joinLayer;
    [SerializeField]
    GameObject _talkLayer;

    VillageUnit _ally;
    VillageUnit _enemy;
    List<VFXObject> _vfxObjList = new List<VFXObject>();
    SisterSkillDefinition _clickedSSD = null;

    float _time = 0f;
    float _duration = 0f;
    /// <summary>
    /// Index into _clickedSSD.handlers; -1 makes the first GetNextHandlerIndex call return 0.
    /// </summary>
    int _ssdIndex = -1;

    void SetSkillPreview()
    {
        foreach (var _vfx in _vfxObjList)
        {
            if (_vfx != null && _vfx.gameObject != null)
                _vfx.Dispose(true);
        }
        _vfxObjList.Clear();

        // With no handlers the clock and index are left untouched; AdvancedTime checks the count
        // and stays idle.
        if (_clickedSSD.handlers.Count == 0)
            return;

        _duration = _time = 0f;
        _ssdIndex = -1;

        NextHandler();
    }

    void AdvancedTime(float delta)
    {
        if (_clickedSSD == null || _clickedSSD.handlers.Count == 0) return;

        _time += delta;

        // After a handler's lifetime runs out the next one starts and the clock restarts at 0,
        // dropping any overshoot past _duration.
        if (_time > _duration)
        {
            NextHandler();
            _time = 0f;
        }
    }
    void NextHandler()
    {
        int maxCount = _clickedSSD.handlers.Count;
        int currentCount = 0;
        _ssdIndex = GetNextHandlerIndex();
        // Each handler is tried at most once per call: with 3 handlers CreateVFX runs for at most
        // 3 indices. If all fail, _duration keeps its last value and AdvancedTime tries again
        // after that time.
        while (currentCount < maxCount && !CreateVFX())
        {
            ++currentCount;
            _ssdIndex = GetNextHandlerIndex();
        }
    }

    int GetNextHandlerIndex()
    {
        // Wraps around: with 3 handlers, index 2 is followed by 0.
        return (_ssdIndex + 1) % _clickedSSD.handlers.Count;
    }

    bool CreateVFX()
    {
        if (String.IsNullOrEmpty(_clickedSSD.handlers[_ssdIndex].Vfx))
            return false;

        // The dummies are switched before the VFX definition is checked, so a handler that fails
        // below still changes which dummy is visible.
        if (_clickedSSD.handlers[_ssdIndex].Target == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillTargets.ALLY)
        {
            if (_ally != null)
            {
                _ally.gameObject.SetActive(true);
                _ally.Fbx.Play("idle");
            }

            if (_enemy != null)
                _enemy.gameObject.SetActive(false);
        }
        else
        {
            if (_enemy != null)
            {
                _enemy.gameObject.SetActive(true);
                _enemy.Fbx.Play("idle");
            }

            if (_ally != null)
                _ally.gameObject.SetActive(false);
        }

        var vfxDef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(_clickedSSD.handlers[_ssdIndex].Vfx);
        if (vfxDef == null)
            return false;

        VFXObject vfxObj;
        if (vfxDef.isscale == false)
            vfxObj = VFXObject.NewGlobalPositionVFX(vfxDef, 1f, new Vector2(vfxDef.offsetX.Value * 100f, vfxDef.offsetY.Value * 100f), _previewPivot);
        else
        {
            // Scaled VFX take their scale from the ally dummy, so without it this handler is
            // skipped.
            if (_ally == null)
                return false;

            vfxObj = VFXObject.NewGlobalPositionVFXScale(vfxDef, SisterSkillHandler.GetVFXScale(_ally), 1f, Vector2.zero, _previewPivot);
        }

        vfxObj.transform.SetLocalZ(-5f);

        _vfxObjList.Add(vfxObj);

        // The VFX lifetime sets how long AdvancedTime waits before moving on to the next handler.
        _duration = vfxDef.lifetime;

        return true;
    }
    #endregion

    #region Talk
    public void Talk()
    {
        var dialog = PopupUIManager.Shared.CreatePopup(PopupType.Dialogue).GetComponent<DialogueManager>();

        dialog.SetTitle("TEXT_DIALOGUES_TITLE_1");
        // When the dialogue finishes, the new label is refreshed, since talking may change the
        // sister's new flag.
        dialog.PlayWithMenues(DialogueCategoryData.GetDefultDialogue(_clickedSSD.Id), _clickedSSD.Id, onFinished: () =>
        {
            NewLabel.SetActive(LocalNewController.Shared.IsNew_Sister(_clickedSSD.Id));
        });

        dialog.onExit += () =>
        {
            string voiceFileName = null;
            // The voice is picked from the view controller's clicked definition, not _clickedSSD;
            // keys not listed play no voice.
            switch (viewController.ClickedSSD.GetDefinitionKeyName())
            {
                case "SIS_DOG":
                    voiceFileName = "03_SERA_OUT";
                    break;
                case "SIS_FOREST":
                    voiceFileName = "03_PRESTINA_OUT";
                    break;
                case "SIS_DESERT":
                    voiceFileName = "03_ANUT_OUT";
                    break;
                case "SIS_SEA":
                    voiceFileName = "03_ARUBURE_OUT";
                    break;
                case "SIS_VOLCANO":
                    voiceFileName = "03_BELA_OUT";
                    break;
                case "SIS_WINTER":
                    voiceFileName = "03_DIONE_OUT";
                    break;
            }

            // Any running voice is stopped even when no exit line follows.
            AudioManager.Shared.KillVoice();
            if(!string.IsNullOrEmpty(voiceFileName))
                AudioManager.Shared.Play(voiceFileName, true);
        };
        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Goddess_Talk, EventAnalysisManager.EPARAM_TYPE.Goddess);
        EventAnalysisManager.Inst.checkCgpReward("goddess_room_enter", 1);
    }
    #endregion

    void Update()
    {
        foreach (var _pair in _goddess)
            _pair.Value.AdvanceTime(Time.deltaTime);

        AdvancedTime(Time.deltaTime);
    }

    public override void Dispose()
    {
        base.Dispose();

        // Units are disposed before the map is cleared, so none keeps running after the popup is
        // gone.
        foreach (var _pair in _goddess)
            _pair.Value.Dispose();
        _goddess.Clear();

        if (_ally != null)
            _ally.Dispose();

        if (_enemy != null)
            _enemy.Dispose();
    }

    public override void Init()
    {
        _talkLayer.SetActive(false);
        _joinLayer.SetActive(true);

        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Goddess_Enter, EventAnalysisManager.EPARAM_TYPE.Goddess);
        EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 3);

        AudioManager.Shared.Play("SND_MENU_GODDESS", false);
        // Dummies are created before the sisters so they exist before any skill preview starts.
        InitDummies();
        InitSisters();
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }
}

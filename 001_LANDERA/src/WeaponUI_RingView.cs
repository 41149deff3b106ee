/*
 * List cell for one owned ring in the weapon management screen, or, after InitIncreaseLayer, the
 * entry used to increase inventory. Init binds a ring, checks whether an owned unit has it
 * equipped, and picks the detail panel's mode from that and from the appraisal state. InputMode
 * switches the cell between detail, sell and dismantle layouts. IsOn passes the selection to the
 * control that the current mode shows. Clicks are passed to the owning WeaponManageUI. The sell
 * lock is changed through a server request, and HandleResponse applies the result. While
 * IsIncrease is true, the mode and selection setters and the click handlers return early.
 */
using UnityEngine;
using System.Collections;

public class WeaponUI_RingView : MonoBehaviour
{
    [SerializeField] private RingInfo[] _infos;
    [SerializeField] private GameObject _sellCostLayer;
    [SerializeField] private GameObject _sellLockLayer;
    [SerializeField] private GameObject _ringLayer;
    [SerializeField] private GameObject _increaseLayer;
    [SerializeField] private WeaponUI_IncreaseInventory _increaseInven;
    [SerializeField] private tk2dSprite _sellLockIcon;
    [SerializeField] private tk2dTextMesh _sellLockText;

    [SerializeField] private RingDetailUI _ringDetail;

    [SerializeField] private tk2dUIToggleButton _sellCostToggle;

    [SerializeField] private GameObject _sellOtionLayer;
    [SerializeField] private WeaponSlot[] _convertSlots;
    /// <summary>
    /// The current view mode. It is changed through InputMode, which ignores a value equal to the
    /// current one.
    /// </summary>
    private WeaponManageUI.VIEW_INPUT_MODE _inputMode;
    private bool _isLock;
    /// <summary>
    /// Set to true by InitIncreaseLayer and to false by Init. It marks the cell as the
    /// inventory-increase entry instead of a ring.
    /// </summary>
    private bool _isIncrease;


    private int _index;
    /// <summary>
    /// True when an owned unit has this ring's key as its equipped ring. Together with IsEquipable,
    /// it decides the detail panel's mode.
    /// </summary>
    private bool _hasOwnedUnit;
    private bool _isOn;
    [SerializeField] private GameObject _newIcon;

    public RingDetailUI RingDetail { get { return _ringDetail; } }

    public WeaponManageUI.VIEW_INPUT_MODE InputMode
    {
        get { return _inputMode; }
        set
        {
            if (IsIncrease)
                return;

            // Setting the mode it already has does nothing, so the layout is not rebuilt.
            if (_inputMode == value)
                return;

            _inputMode = value;

            switch (_inputMode)
            {
                case WeaponManageUI.VIEW_INPUT_MODE.Detail:
                    ShowDetailInfo();
                    break;
                // Both cost modes clear the selection before switching to the cost layer.
                case WeaponManageUI.VIEW_INPUT_MODE.SellCost:
                    IsOn = false;
                    ShowSellCostInfo();
                    break;
                case WeaponManageUI.VIEW_INPUT_MODE.DismantleCost:
                    IsOn = false;
                    ShowDisassembleCostInfo();
                    break;
            }
        }
    }

    public bool IsOn
    {
        get { return _isOn; }
        set
        {
            if (IsIncrease)
                return;

            _isOn = value;

            // The selection is pushed to the detail panel in Detail mode, and to the shared sell
            // toggle in both cost modes.
            switch (InputMode)
            {
                case WeaponManageUI.VIEW_INPUT_MODE.Detail:
                    _ringDetail.IsOn = IsOn;
                    break;
                case WeaponManageUI.VIEW_INPUT_MODE.SellCost:
                    _sellCostToggle.IsOn = IsOn;
                    break;
                case WeaponManageUI.VIEW_INPUT_MODE.DismantleCost:
                    _sellCostToggle.IsOn = IsOn;
                    break;
            }
        }
    }

    /// <summary>
    /// A write-only form of IsOn. In Detail mode it also sets the detail panel's IsOnDirect to
    /// false, whatever value is written.
    /// </summary>
    public bool IsOnDirect
    {
        set
        {
            if (IsIncrease)
                return;

            IsOn = value;

            switch (InputMode)
            {
                case WeaponManageUI.VIEW_INPUT_MODE.Detail:
                    _ringDetail.IsOnDirect = false;
                    break;
            }
        }
    }

    public bool IsLock
    {
        get { return _isLock; }
        set
        {
            if (IsIncrease)
                return;

            _isLock = value;
            _sellLockLayer.SetActive(value);
            // Locking shows the lock layer, the ON text and its font style, and turns off the sell
            // layer's collider so the ring cannot be chosen for sale. Unlocking reverses each of
            // these.
            _sellLockIcon.SetSprite(value ? "ui_btn_party_lock_01_unclick" : "ui_btn_party_lock_01_click");
            _sellLockText.text = value ? "ON" : "OFF";
            _sellLockText.GetComponent<tk2dTextBoxHelper>().StyleData = value ? FontLinker.Get().Font2124 : FontLinker.Get().Font2129;

            _sellCostLayer.collider.enabled = !value;
        }
    }

    public bool IsIncrease { get { return _isIncrease; } }

    public OwnedRingDefinition Def { get; private set; }

    public WeaponManageUI Owner { get; private set; }

    public int Index { get { return _index; } set { _index = value; } }

    public BattleUnitDefinition OwnedUnitDef { get; private set; }

    public bool IsEquipable { get; set; }

    /// <summary>
    /// Resets the cell from the increase layout and binds it to a ring. Info widgets and the detail
    /// panel are initialized before the detail mode is chosen. The lock state from def.SellLock is
    /// applied last.
    /// </summary>
    public void Init(WeaponManageUI owner, OwnedRingDefinition def, bool isEquipable)
    {
        Def = def;
        Owner = owner;

        IsEquipable = isEquipable;

        _ringLayer.SetActive(true);
        _increaseLayer.SetActive(false);
        _isIncrease = false;

        // The badge shows while the ring key is still on the local "new" list for rings.
        _newIcon.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.Ring, Def.keyname));

        foreach (var iter in _infos)
        {
            iter.Set(Def, false);
        }

        _ringDetail.Init(this);
        _hasOwnedUnit = false;

        InputMode = WeaponManageUI.VIEW_INPUT_MODE.Detail;

        // The first owned unit whose ring key matches becomes OwnedUnitDef.
        foreach (var unitDef in PlayerInfo.Shared.ownUnits)
        {
            if (unitDef.ringKey == Def.keyname)
            {
                OwnedUnitDef = unitDef;
                _hasOwnedUnit = true;
                break;
            }
        }

        // An unappraised ring always gets Appraise mode. Otherwise the mode combines IsEquipable
        // with whether a unit wears the ring. For example, an equipable ring that no unit wears
        // gets Equipable_Unused.
        if (!def.IsAppraise)
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.Appraise;
        }
        else if (IsEquipable && _hasOwnedUnit)
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.Equipable_Used;
        }
        else if (!IsEquipable && _hasOwnedUnit)
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.CantEquip_Used;
        }
        else if (IsEquipable && !_hasOwnedUnit)
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.Equipable_Unused;
        }
        else
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.CantEquip_Unused;
        }

        // Sell options are shown only for appraised rings.
        _sellOtionLayer.SetActive(def.IsAppraise == true);

        // Each convert slot receives the ring together with its own slot index.
        for (int i = 0; i < _convertSlots.Length; ++i)
        {
            _convertSlots[i].Set(def, i);
        }

        // This is called directly because the InputMode setter above does nothing when the mode
        // was already Detail.
        ShowDetailInfo();
        IsOnDirect = false;
        IsLock = def.SellLock;
    }

    /// <summary>
    /// Turns the cell into the inventory-increase entry. It hides every ring info widget, the badge
    /// and the ring layer, shows and initializes the increase layer, and sets IsIncrease so that
    /// ring behavior is blocked until Init runs again.
    /// </summary>
    public void InitIncreaseLayer(WeaponManageUI owner)
    {
        foreach (RingInfo iter in _infos)
        {
            iter.gameObject.SetActive(false);
        }

        _newIcon.SetActive(false);
        _ringLayer.SetActive(false);
        _increaseLayer.SetActive(true);

        _increaseInven.Init(owner);
        _isIncrease = true;
    }

    /// <summary>
    /// Only replaces Def with the database copy that has the same key. Nothing is redrawn here,
    /// because DataRefresh does the redrawing.
    /// </summary>
    public void DataReload()
    {
        if (IsIncrease)
            return;

        if (Def == null || string.IsNullOrEmpty(Def.keyname))
            return;

        Def = LocalDatabase.Shared.GetDefinition<OwnedRingDefinition>(Def.keyname);
    }

    /// <summary>
    /// Redraws the info widgets, detail panel and detail mode from the current Def. Unlike Init, it
    /// leaves the input mode, new badge, convert slots and lock display unchanged.
    /// </summary>
    public void DataRefresh()
    {
        if (IsIncrease)
            return;

        if (Def == null)
            return;

        foreach (var iter in _infos)
        {
            iter.Set(Def, false);
        }

        _ringDetail.Init(this);
        _hasOwnedUnit = false;

        foreach (var unitDef in PlayerInfo.Shared.ownUnits)
        {
            if (unitDef.ringKey == Def.keyname)
            {
                OwnedUnitDef = unitDef;
                _hasOwnedUnit = true;
                break;
            }
        }

        if (!Def.IsAppraise)
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.Appraise;
        }
        else if (IsEquipable && _hasOwnedUnit)
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.Equipable_Used;
        }
        else if (!IsEquipable && _hasOwnedUnit)
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.CantEquip_Used;
        }
        else if (IsEquipable && !_hasOwnedUnit)
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.Equipable_Unused;
        }
        else
        {
            _ringDetail.InputMode = RingDetailUI.EINPUT_MODE.CantEquip_Unused;
        }
    }

    /// <summary>
    /// Tap handler that chooses the action for the current view mode.
    /// </summary>
    private void OnSelect()
    {
        if (IsIncrease)
            return;

        switch (InputMode)
        {
            case WeaponManageUI.VIEW_INPUT_MODE.Detail:
                OnClick_Detail();
                break;
            case WeaponManageUI.VIEW_INPUT_MODE.SellCost:
                OnClick_SellCost();
                break;
            case WeaponManageUI.VIEW_INPUT_MODE.DismantleCost:
                OnClick_Dismantle();
                break;
        }
    }

    /// <summary>
    /// Opening the detail also marks the ring as seen, re-reads its badge, and asks the owner to
    /// update its own new indicators.
    /// </summary>
    private void OnClick_Detail()
    {
        if (IsIncrease)
            return;

        Owner.OnToggleDetail(this);

        LocalNewController.Shared.AddOldList(LocalNewController.NewType.Ring, new string[] { Def.keyname });
        _newIcon.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.Ring, Def.keyname));
        Owner.UpdateNew();
    }

    private void OnClick_SellCost()
    {
        if (IsIncrease)
            return;

        // A locked ring cannot be toggled for selling.
        if (!IsLock)
        {
            Owner.OnToggleSellCost(this);
        }
    }

    private void OnClick_Dismantle()
    {
        if (IsIncrease)
            return;

        // A locked ring cannot be toggled for dismantling either.
        if (!IsLock)
        {
            Owner.OnToggleDismantleCost(this);
        }
    }

    private void OnEquip()
    {
        if (IsIncrease)
            return;

        Owner.OnEquip_Ring();
    }

    private void OnClear()
    {
        if (IsIncrease)
            return;

        Owner.OnClearRing(this);
    }

    private void OnRemodel()
    {

    }

    /// <summary>
    /// The request carries only the player and ring IDs. The lock state to show comes back in the
    /// response.
    /// </summary>
    private void tk2dEvent_OnSellLock()
    {
        if (IsIncrease)
            return;

        System.Collections.Hashtable sendData = NetHelper.PlayerIdParam;
        sendData.Add("ringid", Def.keyname);

        (NetCommunicator.NewRequest(
            "set_ring_lock",
            sendData,
            "ring_lock",
            null,
            HandleResponse )
        ).Call(true);
    }

    private void OnAppraise()
    {
        if (IsIncrease)
            return;

        Owner.OnAppraise(this);
    }

    /// <summary>
    /// On success it reads the set_ring_lock block, and a missing lock_stat counts as unlocked. The
    /// state goes to this cell, to its Def, and to the database copy looked up by the returned ring
    /// id. That last update is skipped if no copy is found.
    /// </summary>
    private void HandleResponse(NetCommunicator.Response res)
    {

        if (res.IsSucceed)
        {
            if (res.JsonHash.ContainsKey("set_ring_lock"))
            {
                System.Collections.Hashtable json = res.JsonHash["set_ring_lock"] as System.Collections.Hashtable;

                bool isLock = false;
                string ringid = null;
                if (json.ContainsKey("lock_stat"))
                {
                    isLock = (bool)json["lock_stat"];
                }
                if (json.ContainsKey("ringid"))
                {
                    ringid = (string)json["ringid"];
                }

                IsLock = isLock;

                Def.SellLock = isLock;

                OwnedRingDefinition ringDef = LocalDatabase.Shared.GetDefinition<OwnedRingDefinition>(ringid);
                if (ringDef != null)
                {
                    ringDef.SellLock = isLock;
                }
            }
        }

    }

    /// <summary>
    /// Clears the selection, shows the detail panel and hides the cost layer.
    /// </summary>
    private void ShowDetailInfo()
    {
        IsOn = false;

        _ringDetail.gameObject.SetActive(true);
        _sellCostLayer.SetActive(false);
    }

    /// <summary>
    /// Switches every info widget to the sell layout, clears the selection both here and in the
    /// detail panel, and shows the cost layer in place of the detail panel.
    /// </summary>
    private void ShowSellCostInfo()
    {
        foreach (var iter in _infos)
        {
            iter.OnSellLayer();
        }

        IsOn = false;
        _ringDetail.IsOnDirect = false;
        _ringDetail.gameObject.SetActive(false);
        _sellCostLayer.SetActive(true);
    }

    /// <summary>
    /// Same as the sell layout except for the info widgets' dismantle layout.
    /// </summary>
    private void ShowDisassembleCostInfo()
    {

        foreach (var iter in _infos)
        {
            iter.OnDisassembleLayer();
        }

        IsOn = false;
        _ringDetail.IsOnDirect = false;
        _ringDetail.gameObject.SetActive(false);
        _sellCostLayer.SetActive(true);
    }

    /// <summary>
    /// Passes frame time on to the detail panel, except when the cell is the increase entry.
    /// </summary>
    public void AdvencedTime(float delta)
    {
        if (IsIncrease)
            return;

        _ringDetail.AdvancedTime(delta);
    }

    /// <summary>
    /// Drops the reference to the detail panel when the cell is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        _ringDetail = null;
    }
}

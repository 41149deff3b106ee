/*
 * Popup that lists every weapon enchant definition in one of three scroll areas, by convert type,
 * with a "new" badge per area. Awake measures the row prefab and sizes the scroll bars, Init
 * builds the rows, and Exit raises OnExit before removing the popup through PopupUIManager. Each
 * UpdateNew method marks the unlocked definitions of one type as seen, then recomputes all three
 * badges through RefreshNew.
 */
using UnityEngine;

public class RemodelInfoUI : Popup
{
    [SerializeField] private tk2dUIScrollableArea _attackScrollArea; //공격
    [SerializeField] private tk2dUIScrollableArea _deffenceScrollArea; //방어
    [SerializeField] private tk2dUIScrollableArea _utilityScrollArea; //유틸
    [SerializeField] private GameObject _attackNew; //공격
    [SerializeField] private GameObject _defenseNew; //방어
    [SerializeField] private GameObject _utilNew; //유틸
    [SerializeField] private GameObject _prefab;
    /// <summary>
    /// Row height of the prefab. It is serialized, but Awake overwrites it with the measured
    /// height, and InitScrolls uses it to size each content area.
    /// </summary>
    [SerializeField] private float _kYSize;

    public event VoidDelegate OnExit;

    public override void Init()
    {
        InitScrolls();
    }

    public override void Exit()
    {
        if (OnExit != null)
            OnExit();
        // OnExit fires before the popup is removed, so handlers still see it on the list.
        PopupUIManager.Shared.ListPop(this, true);
    }

    void Awake()
    {
        // Height comes from the y extent of the prefab layout's bounds. For example, bounds from
        // -30 to 30 give 60.
        _kYSize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).y;
        // Each scroll bar's length is set to its area's visible length.
        _utilityScrollArea.scrollBar.scrollBarLength = _utilityScrollArea.VisibleAreaLength;
        _deffenceScrollArea.scrollBar.scrollBarLength = _deffenceScrollArea.VisibleAreaLength;
        _attackScrollArea.scrollBar.scrollBarLength = _attackScrollArea.VisibleAreaLength;
    }

    void OnDestroy()
    {
        _prefab = null;
    }

    void InitScrolls()
    {
        foreach (var d in LocalDatabase.Shared.GetDefinitions<WeaponEnchantDefinition>())
        {
            // One row is created per definition in the area of its convert type. Definitions of
            // any other type get no row.
            switch (d.convertType)
            {
                case EWEAPON_SLOT_TYPE.ATTACK:
                    GameObject attackRow = Instantiate(_prefab) as GameObject;
                    tk2dUILayout attackLayout = attackRow.GetComponent<tk2dUILayout>();
                    _attackScrollArea.ContentLayoutContainer.AddLayout(attackLayout, tk2dUILayoutItem.AddPartyItem(30.0f));
                    // Z is reset to 0 after the row is added to the layout container.
                    attackLayout.transform.SetLocalZ(0);
                    attackRow.GetComponent<RemodelInfoView>().Init(d);   
                    break;
                case EWEAPON_SLOT_TYPE.DEFENSE:
                    GameObject defenseRow = Instantiate(_prefab) as GameObject;
                    tk2dUILayout defenseLayout = defenseRow.GetComponent<tk2dUILayout>();
                    _deffenceScrollArea.ContentLayoutContainer.AddLayout(defenseLayout, tk2dUILayoutItem.AddPartyItem(30.0f));
                    defenseLayout.transform.SetLocalZ(0);
                    defenseRow.GetComponent<RemodelInfoView>().Init(d);
                    break;
                case EWEAPON_SLOT_TYPE.UTILITY:
                    GameObject utilityRow = Instantiate(_prefab) as GameObject;
                    tk2dUILayout utilityLayout = utilityRow.GetComponent<tk2dUILayout>();
                    _utilityScrollArea.ContentLayoutContainer.AddLayout(utilityLayout, tk2dUILayoutItem.AddPartyItem(30.0f));
                    utilityLayout.transform.SetLocalZ(0);
                    utilityRow.GetComponent<RemodelInfoView>().Init(d);
                    break;
            }
        }

        // All three lists start scrolled to the top.
        _utilityScrollArea.scrollBar.Value = _attackScrollArea.scrollBar.Value = _deffenceScrollArea.scrollBar.Value = 0.0f;
        // Content length is row height times row count. For example, 8 rows of height 60 give 480.
        _utilityScrollArea.ContentLength = _kYSize * _utilityScrollArea.ContentLayoutContainer.layoutItems.Count;
        _attackScrollArea.ContentLength = _kYSize * _attackScrollArea.ContentLayoutContainer.layoutItems.Count;
        _deffenceScrollArea.ContentLength = _kYSize * _deffenceScrollArea.ContentLayoutContainer.layoutItems.Count;
    }

    void UpdateNewAttack()
    {
        foreach (var d in LocalDatabase.Shared.GetDefinitions<WeaponEnchantDefinition>())
        {
            if (d.convertType == EWEAPON_SLOT_TYPE.ATTACK)
            {
                // Only definitions at or below the player's level are marked as seen. Locked ones
                // keep their new state for later.
                if (d.unlockCondition <= PlayerInfo.Shared.Level)
                {
                    LocalNewController.Shared.AddOldList(LocalNewController.NewType.Weapon, d.keyname);
                }
            }
        }
        RefreshNew();
    }

    void UpdateNewDefense()
    {
        foreach (var d in LocalDatabase.Shared.GetDefinitions<WeaponEnchantDefinition>())
        {
            if (d.convertType == EWEAPON_SLOT_TYPE.DEFENSE)
            {
                if (d.unlockCondition <= PlayerInfo.Shared.Level)
                {
                    LocalNewController.Shared.AddOldList(LocalNewController.NewType.Weapon, d.keyname);
                }
            }
        }
        RefreshNew();
    }

    void UpdateNewUtil()
    {
        foreach (var d in LocalDatabase.Shared.GetDefinitions<WeaponEnchantDefinition>())
        {
            if (d.convertType == EWEAPON_SLOT_TYPE.UTILITY)
            {
                if (d.unlockCondition <= PlayerInfo.Shared.Level)
                {
                    LocalNewController.Shared.AddOldList(LocalNewController.NewType.Weapon, d.keyname);
                }
            }
        }
        RefreshNew();
    }
    
    /// <summary>
    /// A badge is lit when at least one unlocked definition of that type is still new. Locked new
    /// entries never light it.
    /// </summary>
    void RefreshNew()
    {
        bool isNewAttack = false;
        bool isNewDefense = false;
        bool isNewUtil = false;
        
        foreach (var d in LocalDatabase.Shared.GetDefinitions<WeaponEnchantDefinition>())
        {
            switch (d.convertType)
            {
                case EWEAPON_SLOT_TYPE.ATTACK:
                    if (LocalNewController.Shared.IsNew(LocalNewController.NewType.Weapon, d.keyname) &&
                        d.unlockCondition <= PlayerInfo.Shared.Level)
                    {
                        isNewAttack = true;
                    }
                    break;
                case EWEAPON_SLOT_TYPE.DEFENSE:
                    if (LocalNewController.Shared.IsNew(LocalNewController.NewType.Weapon, d.keyname) &&
                        d.unlockCondition <= PlayerInfo.Shared.Level)
                    {
                        isNewDefense = true;
                    }
                    break;
                case EWEAPON_SLOT_TYPE.UTILITY:
                    if (LocalNewController.Shared.IsNew(LocalNewController.NewType.Weapon, d.keyname) &&
                        d.unlockCondition <= PlayerInfo.Shared.Level)
                    {
                        isNewUtil = true;
                    }
                    break;
            }
        }
        
        _attackNew.SetActive(isNewAttack);
        _defenseNew.SetActive(isNewDefense);
        _utilNew.SetActive(isNewUtil);
    }
}

/*
 * List cell for one owned unit in the weapon management screen. It shows the unit's info with
 * either its equipped weapon or its equipped ring. SetData finds the owned weapon and ring whose
 * keys match the unit's equipped keys, fills both info widgets, and reapplies the current view
 * type. SetDataType decides which item is visible and restyles the toggle sprites. Marked and a
 * legendary weapon also affect those sprites. Taps are passed to the owner.
 */
using UnityEngine;

public class WeaponUI_UnitView : MonoBehaviour
{
	[SerializeField] private WeaponInfo _weaponInfo;
	[SerializeField] private SimpleUnitinfo _unitInfo;
	[SerializeField] private RingInfo _ringInfo;
	[SerializeField] private tk2dSlicedSprite _onState;
	[SerializeField] private tk2dSlicedSprite _offState;
    [SerializeField] private GameObject _legendOn;
	private bool marked;

	private BattleUnitDefinition _def;
	private WeaponManageUI _owner;
	private int _index;
	private bool _isOn;
	private OwnedWeaponDefinition _weaponDef;
    private OwnedRingDefinition _ringDef;
    private WeaponManageUI.VIEW_DATA_TYPE _viewDataType;

	/// <summary>
	/// Sprites are redrawn only when the mark actually changes.
	/// </summary>
	public bool Marked
	{
		get 
		{ 
			return this.marked; 
		}
		set
		{
			if(this.marked != value)
			{
				this.marked = value;
				this.UpdateToggleBtnSprite();
			}
		}
	}

	/// <summary>
	/// Marking switches the 01 sprites to the 02 set. In weapon view, a legendary weapon always
	/// uses the 03 "on" sprite and shows the legend overlay, whatever the mark.
	/// </summary>
	private void UpdateToggleBtnSprite()
	{
		if(this.marked)
		{
            if (_weaponDef != null && _viewDataType == WeaponManageUI.VIEW_DATA_TYPE.WEAPON)
            {
                _legendOn.SetActive(_weaponDef.IsLegendary());
                if (_weaponDef.IsLegendary())
                {
                    _onState.SetSprite("ui_list_btn_A_profile_03_click");
                }
                else
                {
                    _onState.SetSprite("ui_list_btn_A_profile_02_click");
                }
            }
            else
            {
                _legendOn.SetActive(false);
                _onState.SetSprite("ui_list_btn_A_profile_02_click");
            }

			_offState.SetSprite("ui_list_btn_A_profile_02_unclick");
		}
		else
		{
            if (_weaponDef != null && _viewDataType == WeaponManageUI.VIEW_DATA_TYPE.WEAPON)
            {
                _legendOn.SetActive(_weaponDef.IsLegendary());
                if (_weaponDef.IsLegendary())
                {
                    _onState.SetSprite("ui_list_btn_A_profile_03_click");
                }
                else
                {
                    _onState.SetSprite("ui_list_btn_A_profile_01_click");
                }
            }
            else
            {
                _legendOn.SetActive(false);
                _onState.SetSprite("ui_list_btn_A_profile_01_click");
            }

			_offState.SetSprite("ui_list_btn_A_profile_01_unclick");
		}
	}

	public BattleUnitDefinition Def {
		get {
			return this._def;
		}
		set {
			this._def = value;
		}
	}
	
	public int Index {
		get {
			return this._index;
		}
		set {
			this._index = value;

		}
	}
	
	
	/// <summary>
	/// Exactly one of the on and off backgrounds is active at a time.
	/// </summary>
	public bool IsOn {
		get {
			return this._isOn;
		}
		set {
			this._isOn = value;
			this._onState.gameObject.SetActive(value);
			this._offState.gameObject.SetActive (!value);
		}
	}
	
	public void Init(WeaponManageUI owner, BattleUnitDefinition def)
	{
		Def = def;
		this._owner = owner;
		SetData ();
	}

	/// <summary>
	/// Reloads the unit from the database by its key, then rebuilds every widget.
	/// </summary>
	public void DataRefresh()
	{
		if (Def == null)
			return;

		Def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(Def.key);

		SetData();
	}

	void SetData()
	{
		_unitInfo.Set (Def);

		// Both items are cleared first, so a unit with no matching owned weapon or ring shows
		// nothing for it.
		_weaponDef = null;
        _ringDef = null;
		foreach (var iter in PlayerInfo.Shared.ownWeapons) {
			if(Def.weaponKey == iter.keyname){
				this._weaponDef = iter;
				break;
			}
		}

        foreach (var iter in PlayerInfo.Shared.ownRings) {
            if (Def.ringKey == iter.keyname) {
                this._ringDef = iter;
                break;
            }
        }

		_weaponInfo.Set(this._weaponDef);
        _ringInfo.Set(this._ringDef, true);

        // Reapplies the last chosen view type so that the items just found are shown or hidden to
        // match it.
        SetDataType(_viewDataType);
	}

	private void OnSelect()
	{
		_owner.OnClickUnit (this);
    }

    public void SetDataType(WeaponManageUI.VIEW_DATA_TYPE dataType)
    {
        _viewDataType = dataType;
        // An item is visible only when the unit has one and the view type matches it.
        _weaponInfo.gameObject.SetActive((_weaponDef != null) && (dataType == WeaponManageUI.VIEW_DATA_TYPE.WEAPON));
        _ringInfo.gameObject.SetActive((_ringDef != null) && (dataType == WeaponManageUI.VIEW_DATA_TYPE.RING));

        UpdateToggleBtnSprite();
    }
}

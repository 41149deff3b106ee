/*
 * Drives the on/off and button state of one weapon detail panel. Init sets the upgrade, convert
 * and equip button layout from the owning view's definition, while InputMode swaps equip, unequip
 * and cant-equip buttons and the lock overlays. IsOn plays a mask tween between the off and on
 * layers; IsOnDirect jumps straight to the end state. When IsOn becomes false, the layers are
 * switched only once OnFinishedMaskMove runs.
 */
using UnityEngine;
using System;

public class WeaponDetailUI : MonoBehaviour
{
	/// <summary>
	/// Each mode pairs whether the weapon can be equipped with whether it is currently in use. The
	/// InputMode setter maps every mode to one layout method.
	/// </summary>
	public enum EINPUT_MODE
	{
		Equipable_Unused = 0,
		Equipable_Used,
		CantEquip_Unused,
		CantEquip_Used,
	}

    /// <summary>
    /// Local x for the equip-type buttons. Antique weapons use the second position because their
    /// convert buttons are hidden.
    /// </summary>
    private const float _kPOSX_EQUIP_BTN_DEFAULT  = -85.0f;
    private const float _kPOSX_EQUIP_BTN_ANTIQUE  =  56.0f;

    [SerializeField] GameObject             _offLockLayer;
    [SerializeField] GameObject             _onLockLayer;

    [SerializeField] GameObject             _offLayer;
    [SerializeField] GameObject             _onLayer;

    [SerializeField] GameObject _btnUnqeuip;
    [SerializeField] GameObject _btnEquip;
    [SerializeField] GameObject _btnCantEquip;
    [SerializeField] GameObject _btnConvert;
    [SerializeField] GameObject _btnConvert_Lock;
    [SerializeField] GameObject _btnUpgradeOn;
    [SerializeField] GameObject _btnUpgradeOff;
    [SerializeField] tk2dTextMesh _textUpgradeLock;
    [SerializeField] TweenScale             _onMaskTw;

    [SerializeField] GameObject             _upgradableLabel;

    public   bool                   IsOn
    {
        get { return _isOn; }
        set
        {
            // Resets the completion flag and timer before each transition starts.
            IsFinishedMaskMove = false;
            _time = 0.0f;

            _isOn = value;

            // Turning on shows the on layer at once, before the mask plays forward. Turning off
            // leaves both layers as they are until OnFinishedMaskMove brings them in line with
            // IsOn.
            if (_isOn)
            {
                _offLayer.SetActive(!_isOn);
                _onLayer.SetActive(_isOn);

                _onMaskTw.PlayForward();
            }
            else
            {
                _onMaskTw.PlayReverse();
            }
        }
    }

    /// <summary>
    /// Skips the tween: it sets the layers and the mask scale to their end values and marks the
    /// move finished.
    /// </summary>
    public bool                     IsOnDirect
    {
        set
        {
            _isOn = value;

            _offLayer.SetActive(!_isOn);
            _onLayer.SetActive(_isOn);

            IsFinishedMaskMove = true;

            // The mask's Y scale is 0 when on and 198 when off, the end positions of the tween.
            if (_isOn)
                _onMaskTw.transform.SetScaleY(0.0f);
            else
                _onMaskTw.transform.SetScaleY(198.0f);
        }
    }


    bool                            _isOn;

    bool                            _isFinishedMaskMove = false;
    public bool                     IsFinishedMaskMove
    {
        get { return _isFinishedMaskMove; }
        set { _isFinishedMaskMove = value; }
    }

    float                           _time                   = 0.0f;
    public void AdvancedTime(float delta)
    {
    }

    /// <summary>
    /// Shows the off or on layer to match the current IsOn value, completing a transition.
    /// </summary>
    public void OnFinishedMaskMove()
    {
        _offLayer.SetActive(!IsOn);
        _onLayer.SetActive(IsOn);
    }

	EINPUT_MODE _inputMode;
	/// <summary>
	/// Setting the mode stores it and applies that mode's button and lock layout right away.
	/// </summary>
	public EINPUT_MODE InputMode
	{
		get{ return _inputMode; }
		set
		{
			_inputMode = value;
			switch( _inputMode )
			{
			case EINPUT_MODE.Equipable_Unused:
				Equipable_Unused();
				break;
			case EINPUT_MODE.Equipable_Used:
				Equipable_Used();
				break;
			case EINPUT_MODE.CantEquip_Unused:
				CantEquip_Unused();
				break;
			case EINPUT_MODE.CantEquip_Used:
				CantEquip_Used();
				break;
			}
		}
	}

    /// <summary>
    /// Reads everything from the owner view's Def, so that must be populated before this runs.
    /// </summary>
    public void Init(WeaponUI_WeaponView owner)
    {
        if (owner.Def.weaponDefinition.IsUpgradable())
        {
            _btnUpgradeOff.SetActive(false);
            _btnUpgradeOn.SetActive(true);

            // The upgradable hint is shown only after the TUTO_EXCEED_1 cutscene has been recorded
            // and the local cost check passes for the next upgrade.
            if (PlayerCutsceneData.Contains("TUTO_EXCEED_1"))
            {
                WeaponUpgradeCostData costData = UserHelper.GetWeaponUpgradeCostData(owner.Def.weaponDefinition);
                if (costData == null)//최대 강화
                {
                    _upgradableLabel.SetActive(false);
                }
                else
                {
                    _upgradableLabel.SetActive(UserHelper.CheckLocalCost(costData));
                }
            }
            else
            {
                _upgradableLabel.SetActive(false);
            }
        }
        else
        {
            _btnUpgradeOn.SetActive(false);
            _btnUpgradeOff.SetActive(true);

            // A non-upgradable weapon shows the max-upgrade text only when it is legendary at
            // grade 6; every other case shows the plain upgrade text on the locked button.
            if (owner.Def.weaponDefinition.IsLegendary() &&
                   owner.Def.weaponDefinition.grade == 6) //6단계 전설은 끝임(= 잎사귀는 끝)
            {
                
                _textUpgradeLock.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_BUTTON_MAX_UPGRADE");
            }
            else
            {
                 _textUpgradeLock.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_BUTTON_UPGRADE");
            }
        }

        // Antique weapons hide both convert buttons and move the equip buttons to the antique
        // position. Other rarities use the default position, and bait weapons get the locked
        // convert button.
        if (owner.Def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
        {
            KyExtension.SetLocalX(_btnUnqeuip,      _kPOSX_EQUIP_BTN_ANTIQUE);
            KyExtension.SetLocalX(_btnEquip,        _kPOSX_EQUIP_BTN_ANTIQUE);
            KyExtension.SetLocalX(_btnCantEquip,    _kPOSX_EQUIP_BTN_ANTIQUE);
            _btnConvert.SetActive(false);
            _btnConvert_Lock.SetActive(false);
        }
        else
        {
            KyExtension.SetLocalX(_btnUnqeuip,      _kPOSX_EQUIP_BTN_DEFAULT);
            KyExtension.SetLocalX(_btnEquip,        _kPOSX_EQUIP_BTN_DEFAULT);
            KyExtension.SetLocalX(_btnCantEquip,    _kPOSX_EQUIP_BTN_DEFAULT);
            if (owner.Def.IsBait())
            {
                _btnConvert.SetActive(false);
                _btnConvert_Lock.SetActive(true);
            }
            else
            {
                _btnConvert.SetActive(true);
                _btnConvert_Lock.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Matches the layers to IsOn, which is false until set, and makes sure the mask tween object
    /// is active.
    /// </summary>
    void Awake()
    {
        _offLayer.SetActive(!IsOn);
        _onLayer.SetActive(IsOn);

        _onMaskTw.gameObject.SetActive(true);
    }

    #region ChangeInputMode Event

    void Equipable_Unused()
    {
        _onLockLayer.SetActive(false);
        _offLockLayer.SetActive(false);

        _btnCantEquip.SetActive(false);
		_btnUnqeuip.SetActive(false);
		_btnEquip.SetActive(true);
		_btnEquip.transform.AddLocalZ( 0.0f );
	}

	void Equipable_Used()
	{
		_onLockLayer.SetActive(false);
		_offLockLayer.SetActive(false);

		_btnCantEquip.SetActive(false);
		_btnEquip.SetActive(false);
		_btnUnqeuip.SetActive(true);
		_btnUnqeuip.transform.AddLocalZ( 0.0f );
    }

    /// <summary>
    /// Both lock overlays appear, and the cant-equip button's world z is set to 10 less than the
    /// on-lock layer's z.
    /// </summary>
    void CantEquip_Unused()
    {
        _btnEquip.SetActive(false);
		_btnUnqeuip.SetActive(false);
		_btnCantEquip.SetActive(true);

        _onLockLayer.SetActive(true);
        _offLockLayer.SetActive(true);

        _btnCantEquip.transform.position = new Vector3(_btnCantEquip.transform.position.x, _btnCantEquip.transform.position.y, _onLockLayer.transform.position.z - 10.0f);
    }

    /// <summary>
    /// A weapon that is in use but can't be equipped still shows unequip, placed 10 units below the
    /// on-lock layer's z.
    /// </summary>
    void CantEquip_Used()
    {
        _btnEquip.SetActive(false);
        _btnCantEquip.SetActive(false);
		_btnUnqeuip.SetActive(true);

        _onLockLayer.SetActive(true);
        _offLockLayer.SetActive(true);

        _btnUnqeuip.transform.position = new Vector3(_btnUnqeuip.transform.position.x, _btnUnqeuip.transform.position.y, _onLockLayer.transform.position.z - 10.0f);
    }

    #endregion
}

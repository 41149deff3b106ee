/*
 * Runs a ring detail panel that switches between an off layer and an on layer behind a TweenScale
 * mask, and sets which action buttons show. Assigning IsOn plays the mask tween. Opening shows the
 * on layer at once, while closing leaves the layer swap to OnFinishedMaskMove, which matches both
 * layers to IsOn. IsOnDirect skips the tween and sets the mask scale directly. Setting InputMode
 * stores it and calls one of five private methods, each turning on one button among equip,
 * unequip, cant-equip and appraise and setting both lock layers.
 */
using UnityEngine;

public class RingDetailUI : MonoBehaviour
{
	private const float _kPOSX_EQUIP_BTN_DEFAULT = -85f;
	private const float _kPOSX_EQUIP_BTN_ANTIQUE = 56f;

	public enum EINPUT_MODE
	{
		Equipable_Unused,
		Equipable_Used,
		CantEquip_Unused,
		CantEquip_Used,
		Appraise
	}

	// object
	[SerializeField] private GameObject _offLockLayer;
	[SerializeField] private GameObject _onLockLayer;
	[SerializeField] private GameObject _offLayer;
	[SerializeField] private GameObject _onLayer;

	[SerializeField] private GameObject _btnUnqeuip;
	[SerializeField] private GameObject _btnEquip;
	[SerializeField] private GameObject _btnCantEquip;
	[SerializeField] private GameObject _btnConvert;
	[SerializeField] private GameObject _btnConvert_Lock;
	[SerializeField] private GameObject _btnUpgradeOn;
	[SerializeField] private GameObject _btnUpgradeOff;
	[SerializeField] private GameObject _btnAppraise;
	[SerializeField] private tk2dTextMesh _textUpgradeLock;

	[SerializeField] private TweenScale _onMaskTw;
	[SerializeField] private GameObject _upgradableLabel;

	// variable
	private bool _isOn;
	/// <summary>
	/// IsOn clears this flag and IsOnDirect sets it. The public setter lets other code mark the
	/// tween as done.
	/// </summary>
	private bool _isFinishedMaskMove;

	/// <summary>
	/// Reset to zero whenever IsOn is assigned.
	/// </summary>
	private float _time;
	private EINPUT_MODE _inputMode;

	/////////////////////////////////////////////////
	////// properties
	/////////////////////////////////////////////////

	public bool IsOn
	{
		get { return _isOn; }
		set
		{
			IsFinishedMaskMove = false;
			_time = 0f;
			_isOn = value;

			// When opening, the on layer is shown before the tween plays. When closing, the layers
			// stay as they are until OnFinishedMaskMove swaps them.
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


	public bool IsOnDirect
	{
		set
		{
			_isOn = value;
			_offLayer.SetActive(!_isOn);
			_onLayer.SetActive(_isOn);
			IsFinishedMaskMove = true;

			if (_isOn)
			{
				// The mask's Y scale is set directly, 0 when on and 198 when off, with no tween
				// played.
				_onMaskTw.transform.SetScaleY(0f);
			}
			else
			{
				_onMaskTw.transform.SetScaleY(198f);
			}
		}
	}

	public bool IsFinishedMaskMove
	{
		get { return _isFinishedMaskMove; }
		set { _isFinishedMaskMove = value; }
	}

	///////////////////////////////////////////////////
	/////// public functions
	///////////////////////////////////////////////////
	public void AdvancedTime(float delta)
	{
	}

	public void OnFinishedMaskMove()
	{
		// Needed after a closing tween, because the IsOn setter never hides the on layer when set
		// to false.
		_offLayer.SetActive(!IsOn);
		_onLayer.SetActive(IsOn);
	}

	public EINPUT_MODE InputMode
	{
		get { return _inputMode; }
		set
		{
			_inputMode = value;
			// A value outside the five modes is stored but changes no buttons.
			switch (_inputMode)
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

				case EINPUT_MODE.Appraise:
					AppraiseUse();
					break;
			}
		}
	}

	public void Init(WeaponUI_RingView owner)
	{
	}

	///////////////////////////////////////////////////
	/////// private functions, messages
	///////////////////////////////////////////////////

	private void Awake()
	{
		// Matches the layers to the default IsOn of false and activates the mask object so later
		// tweens can run.
		_offLayer.SetActive(!IsOn);
		_onLayer.SetActive(IsOn);
		_onMaskTw.gameObject.SetActive(true);
	}

	private void Equipable_Unused()
	{
		_btnAppraise.SetActive(false);
		_onLockLayer.SetActive(false);
		_offLockLayer.SetActive(false);
		_btnCantEquip.SetActive(false);
		_btnUnqeuip.SetActive(false);

		_btnEquip.SetActive(true);
		_btnEquip.transform.AddLocalZ(0f);
	}

	private void Equipable_Used()
	{
		_btnAppraise.SetActive(false);
		_onLockLayer.SetActive(false);
		_offLockLayer.SetActive(false);
		_btnCantEquip.SetActive(false);
		_btnEquip.SetActive(false);


		_btnUnqeuip.SetActive(true);
		_btnUnqeuip.transform.AddLocalZ(0f);

	}

	private void CantEquip_Unused()
	{
		_btnAppraise.SetActive(false);
		_btnEquip.SetActive(false);
		_btnUnqeuip.SetActive(false);

		_btnCantEquip.SetActive(true);
		// Both cant-equip modes show the two lock layers, and their buttons are depth-adjusted
		// against the on-lock layer.
		_onLockLayer.SetActive(true);
		_offLockLayer.SetActive(true);

		// Keeps x and y and sets world z to 10 less than the on-lock layer, fixing the button's
		// depth relative to that layer.
		_btnCantEquip.transform.position = new Vector3(
			_btnCantEquip.transform.position.x, 
			_btnCantEquip.transform.position.y, 
			_onLockLayer.transform.position.z - 10f);
	}

	private void CantEquip_Used()
	{
		_btnAppraise.SetActive(false);
		_btnEquip.SetActive(false);
		_btnCantEquip.SetActive(false);

		_btnUnqeuip.SetActive(true);
		_onLockLayer.SetActive(true);
		_offLockLayer.SetActive(true);

		// Same depth rule as CantEquip_Unused, applied to the unequip button here.
		_btnUnqeuip.transform.position = new Vector3(
			_btnUnqeuip.transform.position.x, 
			_btnUnqeuip.transform.position.y, 
			_onLockLayer.transform.position.z - 10f);
	}

	private void AppraiseUse()
	{
		// Appraise mode hides every equip-related button and both lock layers.
		_btnAppraise.SetActive(true);
		_btnCantEquip.SetActive(false);
		_btnUnqeuip.SetActive(false);
		_btnEquip.SetActive(false);
		_onLockLayer.SetActive(false);
		_offLockLayer.SetActive(false);
	}
}

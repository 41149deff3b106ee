/*
 * Draws one convert slot row and starts a convert for that slot. Set picks the slot's key, type,
 * value and convert count by index, computes a gold cost capped at the grade maximum, and styles
 * the row by slot type. It then shows the off layer for an empty slot, option text for an
 * exclusive slot, or enchant text and cost otherwise. OnRemodel goes through a point confirm popup
 * when point conversion is open, and otherwise calls DoRemodel. DoRemodel checks gold unless
 * points pay, asks for confirmation, and on OK passes the stored index back to
 * RemodelUI.OnRemodel.
 */
using System;
using System.Linq;
using UnityEngine;

public class RemodelUIView : MonoBehaviour
{
	[SerializeField] private tk2dTextBoxStyleData _2126;
	[SerializeField] private tk2dTextBoxStyleData _2127;
	[SerializeField] private tk2dTextBoxStyleData _2128;
	[SerializeField] private tk2dTextBoxStyleData _2139;

	[SerializeField] private GameObject _normalLayer;

	[SerializeField] private GameObject _onLayer;
	[SerializeField] private GameObject _offLayer;

	[SerializeField] private tk2dTextMesh _type;

	[SerializeField] private MovingText _desc;
	[SerializeField] private tk2dTextMesh _descText;

	[SerializeField] private tk2dTextMesh _cost;
	[SerializeField] private GameObject _coin;

	[SerializeField] private GameObject _high;
	[SerializeField] private GameObject _normal;

	[SerializeField] private GameObject _weaponConvertCostReset;
	/// <summary>
	/// Slot index from 0 to 2. It is sent back to the owner on OK and to WeaponInitUI on reset.
	/// </summary>
	private int _index;
	/// <summary>
	/// Gold cost set in Set. It is used for the cost label, the reset marker, CheckCost and the
	/// point confirm popup.
	/// </summary>
	int _totalCost { get; set; }
	private float _value;
	WeaponEnchantDefinition WeaponEnchantDef { get; set; }

	RemodelUI _owner;
	OwnedWeaponDefinition Def { get; set; }

	/// <summary>
	/// Cost rule for the weapon's grade. It supplies the initial cost, the increment per convert
	/// and the cap.
	/// </summary>
	WeaponEnchantCostData _costData;

	void Update()
	{
		if(_desc != null)
		{
			// MovingText does not advance on its own, so the frame delta is pushed to it here.
			_desc.AdvanceTime(Time.deltaTime);
		}
	}

	public void Set(RemodelUI owner, OwnedWeaponDefinition weapon, int index)
	{
		Def = weapon;

		_owner = owner;
		_index = index;

		_costData = WeaponEnchantCostData.Get(weapon.weaponDefinition.grade);

		// With no cost data for the grade, the whole popup closes and this row is left partly set.
		if (_costData == null)
		{
			_owner.Exit();
			return ;
		}

		var isHigh = weapon.IsCriticalValue(index);
		_high.SetActive(isHigh);
		_normal.SetActive(!isHigh);

		string defKeyName;
		var type = EWEAPON_SLOT_TYPE.NONE;
		// Any index other than 0 or 1 falls through to slot 3.
		if (index == 0)
		{
			defKeyName = weapon.Slot1ID;
			type = weapon.Slot1Type;
			_value = weapon.Slot1Value;
			// Cost grows linearly with the slot's convert count. For example, an initial 1000, an
			// increment of 500 and 3 converts give 2500.
			_totalCost = _costData.requiredGoldInit + (_costData.requiredGoldIncr * weapon.Slot1ConvertCount);
		}
		else if (index == 1)
		{
			defKeyName = weapon.Slot2ID;
			type = weapon.Slot2Type;
			_value = weapon.Slot2Value;
			_totalCost = _costData.requiredGoldInit + (_costData.requiredGoldIncr * weapon.Slot2ConvertCount);
		}
		else
		{
			defKeyName = weapon.Slot3ID;
			type = weapon.Slot3Type;
			_value = weapon.Slot3Value;
			_totalCost = _costData.requiredGoldInit + (_costData.requiredGoldIncr * weapon.Slot3ConvertCount);
		}

		// Caps the cost at requiredGoldMax. Continuing the example, a max of 2000 turns 2500 into
		// 2000.
		_totalCost = _totalCost > _costData.requiredGoldMax ? _costData.requiredGoldMax : _totalCost;
		// NONE has no case here, so an empty slot keeps the styling and layers set by any earlier
		// call.
		switch (type)
		{
		case EWEAPON_SLOT_TYPE.ATTACK:
			_desc.Length = 260f;
			_desc.transform.SetLocalX(-110f);
			_type.GetComponent<tk2dTextBoxHelper>().StyleData = _2126;

			_normalLayer.SetActive(true);
			// The reset marker appears once the cost reaches the bound's share of the max. With a
			// bound of 0.8 and a max of 2000, it shows from 1600.
			_weaponConvertCostReset.SetActive(_totalCost >= (_costData.requiredGoldMax * GlobalSettingData.Shared.WeaponConvertCostResetBound));
			break;
		case EWEAPON_SLOT_TYPE.DEFENSE:
			_desc.Length = 260f;
			_desc.transform.SetLocalX(-110f);
			_type.GetComponent<tk2dTextBoxHelper>().StyleData = _2127;

			_normalLayer.SetActive(true);
			_weaponConvertCostReset.SetActive(_totalCost >= (_costData.requiredGoldMax * GlobalSettingData.Shared.WeaponConvertCostResetBound));
			break;
		case EWEAPON_SLOT_TYPE.UTILITY:
			_desc.Length = 260f;
			_desc.transform.SetLocalX(-110f);
			_type.GetComponent<tk2dTextBoxHelper>().StyleData = _2128;

			_normalLayer.SetActive(true);
			_weaponConvertCostReset.SetActive(_totalCost >=(_costData.requiredGoldMax * GlobalSettingData.Shared.WeaponConvertCostResetBound));
			break;
		// Exclusive slots use a wider, centred description, hide the normal layer and never show
		// the reset marker.
		case EWEAPON_SLOT_TYPE.EXCLUSIVE:
			_desc.Length = 470f;
			_desc.transform.SetLocalX(0f);
			_type.GetComponent<tk2dTextBoxHelper>().StyleData = _2139;
			_descText.GetComponent<tk2dTextBoxHelper>().StyleData = _2139;

			_normalLayer.SetActive(false);
			_weaponConvertCostReset.SetActive(false);
			break;
		}

		if (type == EWEAPON_SLOT_TYPE.NONE)
		{
			_onLayer.SetActive(false);
			_offLayer.SetActive(true);
		}
		else if (type == EWEAPON_SLOT_TYPE.EXCLUSIVE)
		{
			WeaponOptionDefinition optionDef = null;
			// An empty key means the slot has no option yet, which leads to the NOTYET text below.
			if (!string.IsNullOrEmpty(defKeyName))
			{
				optionDef = LocalDatabase.Shared.GetDefinition<WeaponOptionDefinition>(defKeyName);
			}
			_offLayer.SetActive(false);
			_onLayer.SetActive(true);

			_type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));

			if (optionDef == null)
			{
				_desc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NOTYET");
			}
			else
			{
				// Option text is shown without a value argument, unlike enchant slots.
				_desc.Text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(optionDef.DspFormat));
			}
		}
		else
		{
			if (!string.IsNullOrEmpty(defKeyName))
			{
				// Only this branch updates WeaponEnchantDef. DoRemodel reads it to choose the
				// first-convert message when it is null.
				WeaponEnchantDef = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(defKeyName);
			}
			else
			{
				WeaponEnchantDef = null;
			}
								_offLayer.SetActive(false);
								_onLayer.SetActive(true);

								_type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
                  _cost.text = $"{_totalCost}";

                  
                  if(WeaponEnchantDef == null)
				{
					_desc.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_NOTYET");
				}
				else
				{
					var convertType = WeaponEnchantDef.convertTarget.ToString();
					// Targets whose name contains "RATIO" display as percentages, so 0.05 shows as
					// 5. Others show the raw value.
					var convertValue = convertType.Contains("RATIO") ? 100 : 1;
					_desc.Text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(WeaponEnchantDef.dspFormat),
						_value * convertValue);
				}
		}
	}

	private void OnRemodel()
	{
		// Here the decision goes to PointConfirmUI, which receives this view, the grade and the
		// gold cost.
		if (GlobalSettingData.Shared.isPointWeaponOpen)
		{
			var pointConfirmUi = PopupUIManager.Shared.CreatePopup(PopupType.PointConfirmUI).GetComponent<PointConfirmUI>();
			pointConfirmUi.SetWeaponLayer(this, Def.weaponDefinition.grade, _totalCost);
		}
		else
		{
			DoRemodel();
		}
	}

	public void DoRemodel(bool isPoint = false)
	{
		// The gold check is skipped when paying with points.
		if (!isPoint && !CheckCost())
		{
			return;
		}

		var scmb =
			PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();

		scmb.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_CHECK_TITLE");

		scmb.MessageStr = TextLocaleDefinition.GetCurrentLocaleText(WeaponEnchantDef == null
			? "TEXT_WEAPON_CONVERT_FIRST_CHECK_DESC"
			: "TEXT_WEAPON_CONVERT_CHECK_DESC");
		scmb.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
		scmb.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");

		scmb.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
		// The message box closes itself first. Only OK forwards the index and point flag to the
		// owner.
		scmb.OnClose += (p, result) =>
		{
			p.Exit();
			switch (result)
			{
				case PopupResult.OK:
					_owner.OnRemodel(_index, isPoint);
					break;
				case PopupResult.CANCEL:
					break;
			}
		};
	}

	private void OnReset()
	{
		var initPopup = PopupUIManager.Shared.CreatePopup(PopupType.WeaponInitUI).GetComponent<WeaponInitUI>();
		initPopup.Set(Def, _index);
	}

	private bool CheckCost()
	{
		// On a gold shortage, any open point confirm popup is closed as well, and false stops
		// DoRemodel.
		if (!UserHelper.CheckLocalCost(GoodsType.GOLD, _totalCost))
		{
			if (PointConfirmUI.Shared != null)
			{
				PointConfirmUI.Shared.Exit();
			}
			return false;
		}

		return true;
	}
}

/*
 * Renders one option slot of a weapon or ring as a category label plus a description, choosing
 * text styles from serialized style data per slot category. Three Set overloads cover owned
 * weapons, weapon definitions shown in the collection, and owned rings; SetBait covers bait
 * weapons. Each shows either the label and description or a _NotAvailable message, and when a
 * MovingText is attached, the description goes to it and scrolling is enabled only if the text is
 * longer than its visible length.
 */
using LitJson;
using System;
using UnityEngine;

public class WeaponSlot : MonoBehaviour
{
	/// <summary>
	/// Label styles per slot category; _excDescData and _elseDescData are the matching description
	/// styles, and _none styles an empty description.
	/// </summary>
	[SerializeField]
	tk2dTextBoxStyleData _atkData;
	[SerializeField]
	tk2dTextBoxStyleData _defData;
	[SerializeField]
	tk2dTextBoxStyleData _utlkData;
	[SerializeField]
	tk2dTextBoxStyleData _excData;
	[SerializeField]
	tk2dTextBoxStyleData _rndData;
	[SerializeField]
	tk2dTextBoxStyleData _none;
	[SerializeField]
	tk2dTextBoxStyleData _excDescData;
    [SerializeField]
    tk2dTextBoxStyleData _elseDescData;

	[SerializeField]
	tk2dTextMesh _Type;
	[SerializeField]
	tk2dTextMesh _Description;
	[SerializeField]
	tk2dTextMesh _NotAvailable;
	[SerializeField]
	MovingText	 _MovingDescription;

	void OnDestroy()
	{
		_atkData 	= null;
		_defData 	= null;
		_utlkData 	= null;
		_excData 	= null;
		_rndData 	= null;
		_none 		= null;
		_excDescData = null;
        _elseDescData = null;
	}

    /// <summary>
    /// Advances the scrolling description each frame.
    /// </summary>
    public void Update()
    {
		if ( _MovingDescription != null )
		{
			_MovingDescription.AdvanceTime( Time.deltaTime );
		}
	}
	/// <summary>
	/// Fills the slot from an owned weapon's slot 1, 2 or 3; an index other than 0 or 1 reads slot
	/// 3.
	/// </summary>
	public void Set( OwnedWeaponDefinition def, int index )
	{
		var optionKey = string.Empty;
		var type = EWEAPON_SLOT_TYPE.NONE;
		var optionValue = 0f;
		
		if ( index == 0 )
		{
			optionKey = def.Slot1ID;
			type = def.Slot1Type;
			optionValue = (float)def.Slot1Value;
		}
		else if ( index == 1 )
		{
			optionKey = def.Slot2ID;
			type = def.Slot2Type;
			optionValue = (float)def.Slot2Value;
		}
		else
		{
			optionKey = def.Slot3ID;
			type = def.Slot3Type;
			optionValue = (float)def.Slot3Value;
		}
		
		// Only these four types set styles here; NONE and any other type keep the previous styles.
		switch (type)
		{
		case EWEAPON_SLOT_TYPE.ATTACK :
			_Type.GetComponent<tk2dTextBoxHelper>().StyleData 	= _atkData;
            _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
            break;
		case EWEAPON_SLOT_TYPE.DEFENSE :
			_Type.GetComponent<tk2dTextBoxHelper>().StyleData 	= _defData;
            _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
            break;
		case EWEAPON_SLOT_TYPE.UTILITY :
			_Type.GetComponent<tk2dTextBoxHelper>().StyleData 	= _utlkData;
            _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
            break;
		case EWEAPON_SLOT_TYPE.EXCLUSIVE :
			_Type.GetComponent<tk2dTextBoxHelper>().StyleData 	= _excData;
			_Description.GetComponent<tk2dTextBoxHelper>().StyleData = _excDescData;
			break;
		}
		
		// The enchant definition is looked up only when the slot has a key; otherwise it stays
		// null and the description becomes "-".
		WeaponEnchantDefinition enchantDef = null;
		
		if (!string.IsNullOrEmpty(optionKey))
		{
			enchantDef = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(optionKey);
		}	
		
		if ( type == EWEAPON_SLOT_TYPE.NONE )
		{
			_Type.gameObject.SetActive(false);
			_Description.gameObject.SetActive(false);
			_NotAvailable.gameObject.SetActive(true);
			
			// Slots 1 and 2 show their requirement text; for index 0 the _NotAvailable text is
			// left as it was.
			if ( index == 1 )
			{
				_NotAvailable.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_3");
			}
			else if ( index == 2 )
			{
				_NotAvailable.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_REQ_5");
			}
		}
		else
		{
			_Type.gameObject.SetActive(true);
			_Description.gameObject.SetActive(true);
			_NotAvailable.gameObject.SetActive(false);			
			
			_Type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
			
			if ( type == EWEAPON_SLOT_TYPE.EXCLUSIVE )
			{
				if ( _MovingDescription )
				{
					_MovingDescription.Text		= TextLocaleDefinition.GetCurrentLocaleText( "TEXT_CLT_WEP_CONVERT_EXCLUSIVE_COMMON" );
					// Scrolling turns on only when the content is longer than the visible length;
					// the same test follows each text change below.
					_MovingDescription.Enable 	= _MovingDescription.ContentSize > _MovingDescription.Length;		
				}
				else
				{
					_Description.text = TextLocaleDefinition.GetCurrentLocaleText( "TEXT_CLT_WEP_CONVERT_EXCLUSIVE_COMMON" );
				}
			}
			else
			{
				if ( enchantDef == null )
				{
                    // Overrides the description style the switch set, so an empty slot uses the
                    // _none style.
                    _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _none;

                    if ( _MovingDescription )
					{
						_MovingDescription.Text 	= "-";
						_MovingDescription.Enable 	= _MovingDescription.ContentSize > _MovingDescription.Length;
					}
					else
					{
						_Description.text = "-";
					}
				}
				else
				{

					var convert 	= enchantDef.convertTarget.ToString();
					// Targets whose name contains "RATIO" are stored as fractions and multiplied
					// by 100 before formatting, so a value of 0.25 is passed to dspFormat as 25.
					var multiRatio	= convert.Contains("RATIO")? 100 : 1;

					if ( _MovingDescription )
					{
                        _MovingDescription.Text     = string.Format(TextLocaleDefinition.GetCurrentLocaleText(enchantDef.dspFormat), optionValue * multiRatio);
                        _MovingDescription.Enable 	= _MovingDescription.ContentSize > _MovingDescription.Length;
					}
					else
					{
						_Description.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText( enchantDef.dspFormat ), optionValue * multiRatio);
					}
				}
			}
		}        
    }

	/// <summary>
	/// Shows the fixed slot types a weapon definition offers, for the collection view, with no
	/// owned values. Unlike the owned overload, a NONE slot or an index outside 0 to 2 hides the
	/// whole slot.
	/// </summary>
	public void Set(BattleWeaponDefinition def, int slotIdx)
	{
		gameObject.SetActive(true);

		// Resets the visibility a previous NONE or ring display may have left on this reused slot.
		if (_Type != null)
		{
			_Type.gameObject.SetActive(true);
		}

		if (_Description != null)
		{
			_Description.gameObject.SetActive(true);
		}

		if (_NotAvailable != null)
		{
			_NotAvailable.gameObject.SetActive(false);
		}

		EWEAPON_SLOT_TYPE type;

		if (slotIdx == 0)
		{
			type = def.Slot1Type;
		}
		else if (slotIdx == 1)
		{
			type = def.Slot2Type;
		}
		else if (slotIdx == 2)
		{
			type = def.Slot3Type;
		}
		else
		{
			type = EWEAPON_SLOT_TYPE.NONE;
		}

		switch (type)
		{
			case EWEAPON_SLOT_TYPE.ATTACK:
                _Type.GetComponent<tk2dTextBoxHelper>().StyleData = _atkData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
			case EWEAPON_SLOT_TYPE.DEFENSE:
                _Type.GetComponent<tk2dTextBoxHelper>().StyleData = _defData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
			case EWEAPON_SLOT_TYPE.UTILITY:
                _Type.GetComponent<tk2dTextBoxHelper>().StyleData = _utlkData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
			case EWEAPON_SLOT_TYPE.RANDOM:
                _Type.GetComponent<tk2dTextBoxHelper>().StyleData = _rndData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
			case EWEAPON_SLOT_TYPE.EXCLUSIVE:
				_Type.GetComponent<tk2dTextBoxHelper>().StyleData = _excData;
				_Description.GetComponent<tk2dTextBoxHelper>().StyleData = _excDescData;
				break;
			// NONE and unlisted types, including the NONE set for an out-of-range index, end here.
			default:
				gameObject.SetActive(false);
				return;
		}

		_Type.text = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type));
		if (_MovingDescription)
		{
			// The description is generic per type and built by GetCollectionDescription.
			_MovingDescription.Text = GetCollectionDescription(def, type);
			_MovingDescription.Enable = _MovingDescription.ContentSize > _MovingDescription.Length;
		}
		else
		{
			_Description.text = GetCollectionDescription(def, type);
		}
	}

	/// <summary>
	/// Shows what a bait weapon is for, based on its bait type; a bait type outside these three
	/// leaves the label and description unchanged.
	/// </summary>
	public void SetBait( BattleWeaponDefinition def )
	{
		gameObject.SetActive( true );

		if ( _Type != null )
		{
			_Type.gameObject.SetActive(true);
		}

		if ( _Description != null )
		{
			_Description.gameObject.SetActive(true);
		}

		if ( _NotAvailable != null )
		{
			_NotAvailable.gameObject.SetActive(false);
		}

		switch( def.baitType )
		{
			case EWEAPON_BAIT_TYPE.GOLD :
				_Type.GetComponent<tk2dTextBoxHelper>().StyleData 		= _excData;
				_Type.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_SELL");
				_Description.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_SELL_DESC");
				break;
			case EWEAPON_BAIT_TYPE.IRON :
				_Type.GetComponent<tk2dTextBoxHelper>().StyleData 		= _atkData;
				_Type.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_DISMANTLE");
				_Description.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_IRON_DESC");
				break;
			case EWEAPON_BAIT_TYPE.CRYSTAL :
				_Type.GetComponent<tk2dTextBoxHelper>().StyleData 		= _defData;
				_Type.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_DISMANTLE");
				_Description.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAIT_WEAPON_DETAIL_CRYSTAL_DESC");
				break;
		}

        // Applied after the switch, so every bait type uses the general description style.
        _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;

        if ( _MovingDescription )
		{
			// Copies the text just written to _Description, so both show the same string.
			_MovingDescription.Text 	= _Description.text;
			_MovingDescription.Enable 	= _MovingDescription.ContentSize > _MovingDescription.Length;
		}
	}

	public string GetCollectionDescription( BattleWeaponDefinition def, EWEAPON_SLOT_TYPE type )
	{
		// The three fixed categories share one format string with the category name inserted;
		// EXCLUSIVE uses the option text keyed by this weapon; RANDOM uses a fixed text.
		switch(type)
		{
			case EWEAPON_SLOT_TYPE.ATTACK :
			case EWEAPON_SLOT_TYPE.DEFENSE :
			case EWEAPON_SLOT_TYPE.UTILITY :
				return string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_CONVERT_FIX_OPTION_DESC"), TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(type)));
				
			case EWEAPON_SLOT_TYPE.EXCLUSIVE :
				return TextLocaleDefinition.GetCurrentLocaleText( WeaponOptionDefinition.GetFromWeaponKey( def.GetDefinitionKeyName() ).DspFormat );

			case EWEAPON_SLOT_TYPE.RANDOM :
				return TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_WEP_CONVERT_RANDOM_OPTION_DESC");
		}

		// NONE and any other type give an empty description.
		return string.Empty;
	}

	/// <summary>
	/// Fills the slot from an owned ring's sub-option at slotIdx, which must be a valid index into
	/// OptionSub.
	/// </summary>
	public void Set( OwnedRingDefinition def, int slotIdx )
	{
		gameObject.SetActive(true);

		var stat = def.OptionSub[slotIdx].GetOptionDefinition();

		// A sub-option without a definition shows the grade required for that slot, one text each
		// for slots 0, 1 and 2.
		if ( stat == null )
		{
			_Type.gameObject.SetActive(false);
			_Description.gameObject.SetActive(false);
			_NotAvailable.gameObject.SetActive(true);

			switch(slotIdx)
			{
			case 0 :
				_NotAvailable.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_NEED_GRADE_2");
				break;
			case 1 :
				_NotAvailable.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_NEED_GRADE_3");
				break;
			case 2 :
				_NotAvailable.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_NEED_GRADE_5");
				break;
			}
		}
		else
		{
			if (_Type != null)
			{
				_Type.gameObject.SetActive(true);
			}
			
			if (_Description != null)
			{
				_Description.gameObject.SetActive(true);
			}

			if( _NotAvailable != null)
			{
				_NotAvailable.gameObject.SetActive(false);
			}

            switch (stat.optionCategory)
			{
                case RING_OPTION_CATEGORY.ATTACK:
				_Type.GetComponent<tk2dTextBoxHelper>().StyleData = _atkData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
                case RING_OPTION_CATEGORY.DEFENSE:
				_Type.GetComponent<tk2dTextBoxHelper>().StyleData = _defData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
                case RING_OPTION_CATEGORY.UTILITY:
				_Type.GetComponent<tk2dTextBoxHelper>().StyleData = _utlkData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
                // RARE options reuse the exclusive label and description styles.
                case RING_OPTION_CATEGORY.RARE:
                _Type.GetComponent<tk2dTextBoxHelper>().StyleData = _excData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _excDescData;
				break;
			default:
				gameObject.SetActive(false);
				return;
			}

            _Type.text = TextLocaleDefinition.GetCurrentLocaleText(RingOptionDefinition.GetTextData(stat.optionCategory));
            // The option's localized name is the format string; its value is formatted by
            // GetValueText for the option type.
            string text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(stat.name), RingOptionDefinition.GetValueText(stat.optionType, (float)def.OptionSub[slotIdx].Value));
            if (_MovingDescription)
            {
                _MovingDescription.Text = text;
                _MovingDescription.Enable = _MovingDescription.ContentSize > _MovingDescription.Length;
            }
            else
            {
                _Description.text = text;
            }
        }
    }
}

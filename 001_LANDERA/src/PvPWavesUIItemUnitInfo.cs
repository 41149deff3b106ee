/*
 * Displays one selectable unit slot in the PvP waves party select. Set fills the portrait, skills,
 * frame, weapon and ring from a BattleUnitDefinition and clears the selection. A slot is free,
 * selected (join mode enabled on _manager) or preset (placed in a party, marked by _goSelectedBtn
 * and a team background). BtnSelected moves between these states, SetSelected and SetUntoggle set
 * them from outside, and UnSelected removes the unit key from the presets. Pointer events are
 * forwarded to _manager, which must be assigned before clicks arrive.
 */
using UnityEngine;

public class PvPWavesUIItemUnitInfo : MonoBehaviour {

	[SerializeField]
	private SimpleUnitinfo _unitInfo;
	[SerializeField]
	private SimpleSkillInfo _blockSkillInfo;
	[SerializeField]
	private SimpleSkillInfo _specialSkillInfo;
	[SerializeField]
	private tk2dSprite _sprFrame;
	[SerializeField]
	private tk2dBaseSprite _sprWeapon;
	[SerializeField]
	private tk2dSprite _sprWeaponStar;
	[SerializeField]
	private tk2dTextMesh _txtWeaponGrade;
	[SerializeField]
	private tk2dClippedSprite _sprRing;
	[SerializeField]
	private tk2dSprite _sprRingStar;
	[SerializeField]
	private tk2dTextMesh _txtRingGrade;
	[SerializeField]
	private tk2dUIToggleButton _toggleBtn;
	[SerializeField]
	private tk2dUIUpDownButton _updownBtn;

	[SerializeField]
	private GameObject _goSelectedBtn;
	[SerializeField]
	private tk2dSlicedSprite[] _sprSelectedBG;

	[System.NonSerialized]
	public PvPWavesPartySelect _manager;

	public BattleUnitDefinition _unitDefinition;

    [SerializeField]
    private tk2dSlicedSprite _sprLockLayer;

    [SerializeField]
    private tk2dTextMesh _txtLockTitle;

    [SerializeField]
    private GameObject _skillLayer;

    [SerializeField]
    private GameObject _weaponLayer;

    [SerializeField]
    private GameObject _ringLayer;

	[SerializeField]
	private Transform _tooltipPos;

    /// <summary>
    /// The property is write-only: it shows or hides the lock overlay without storing a value.
    /// </summary>
    public bool IsLock 
    {
        set
        {
            _sprLockLayer.gameObject.SetActive(value);
        }
    }

    #region Properties

    private bool isPreset = false;
    public bool IsPreset
    {
        get
        {
            return isPreset;
        }
        set
        {
            isPreset = value;
        }
    }

    private bool isSelected = false;
    public bool IsSelected
    {
        get
        {
            return isSelected;
        }
        set
        {
            isSelected = value;

            // While the slot is selected its up-down button is disabled. The null check allows
            // slots that have no such button.
            _toggleBtn.IsOn = isSelected;
            if (_updownBtn != null)
            {
                _updownBtn.enabled = !isSelected;
            }
        }
    }

    #endregion

	public void Set(BattleUnitDefinition definition)
	{
		_unitDefinition = definition;

		_unitInfo.Set(definition, null);
		_blockSkillInfo.InitBlock(definition);
		_sprFrame.SetSprite("ui_iconframe_01-06");

		if( !string.IsNullOrEmpty( definition.normalPassiveKey ) )
		{
			PassiveSkillDefinition passiveSkillDef = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(definition.normalPassiveKey);
			_specialSkillInfo.Init(passiveSkillDef);
		}
		else
		{
			_specialSkillInfo.IsActive = false;
			// A unit with no normal passive and a character grade below 3 gets the frame variant
			// without a special-skill slot.
			if (definition.character.grade < 3)
				_sprFrame.SetSprite("ui_iconframe_01-06_nospecial");
		}

        if (_sprWeapon != null && _txtWeaponGrade != null)
        {
            // The weapon is shown only when the unit does not use its default weapon and Weapon is
            // set; otherwise the sprite, star and grade text are hidden.
            if (definition.useDefaultWeapon == false && definition.Weapon != null)
            {
                _sprWeapon.gameObject.SetActive(true);
                _sprWeaponStar.gameObject.SetActive(true);
                _txtWeaponGrade.gameObject.SetActive(true);
                EtcUtils.SetWeapon(_sprWeapon, definition.Weapon, new Vector3(0f, 1.5f, -10f));
                _txtWeaponGrade.text = definition.Weapon.grade.ToString();
            }
            else
            {
                _sprWeapon.gameObject.SetActive(false);
                _sprWeaponStar.gameObject.SetActive(false);
                _txtWeaponGrade.gameObject.SetActive(false);
            }
        }

		if (_sprRing != null && _txtRingGrade != null && _sprRingStar != null)
		{
			if (definition.Ring != null)
			{
                _sprRing.gameObject.SetActive(true);
                _sprRingStar.gameObject.SetActive(true);
                _txtRingGrade.gameObject.SetActive(true);
                _sprRing.SetSprite(definition.Ring.textureName);
                _txtRingGrade.text = definition.Ring.grade.ToString();
			}	
			else
			{
                _sprRing.gameObject.SetActive(false);
                _sprRingStar.gameObject.SetActive(false);
                _txtRingGrade.gameObject.SetActive(false);
			}
		}

		// Resets the selection for the new unit. IsPreset is left as it was.
		_goSelectedBtn.SetActive( false );
		IsSelected = false;
	}

	private void BtnSelected()
	{
        // Clicks are ignored while the manager reports an item hover.
        if (_manager.IsItemHovering)
            return;

		if (IsPreset)
		{
			UnSelected();
		}
		else if (IsSelected == false)
		{
            // This is the total party slot count across presets. At 9 or more, a full notice is
            // shown and nothing is selected.
            int idx = _manager._presetMgr.GetPartyIDListTotalCount();

            if (idx >= 9)
            {
                SimpleNotice.Show(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_MULTIPARTY_FULL"));
                return;
            }

			_manager.EnableJoinMode(this);
			IsSelected = true;
		}
		else
		{
			_manager.DisableJoinMode();
			IsSelected = false;
		}
	}
	
	/// <summary>
	/// Marks the slot as placed in team teamIdx. Only the background at that index shows, so an
	/// out-of-range teamIdx shows none.
	/// </summary>
	public void SetSelected(int teamIdx)
	{
		_goSelectedBtn.SetActive( true );
		IsSelected = false;
		IsPreset = true;

		_manager.DisableJoinMode();

		for( int i = 0; i < _sprSelectedBG.Length; i ++ )
		{
			_sprSelectedBG[i].gameObject.SetActive(teamIdx == i);
		}
	}

	public void SetUntoggle()
	{
		_goSelectedBtn.SetActive(false);
		IsSelected = false;
		IsPreset = false;

		_manager.DisableJoinMode();
	}

	private void UnSelected()
	{
		_goSelectedBtn.SetActive(false);
		IsSelected = false;
		IsPreset = false;


		// Every preset is searched. In each, only the first matching slot is blanked, because
		// break leaves only the inner loop. Apply and UpdatePartyInfo run after each removal.
		for( int i = 0; i < _manager._presetMgr.PresetList.Count; i ++ )
		{
			PvPWavesPresetManager.PartyPreset preset = _manager._presetMgr.PresetList[i];
			for( int j = 0; j < preset.PartyIDList.Count; j ++ )
			{
				if (preset.PartyIDList[j] == _unitDefinition.key )
				{
					// An empty string marks a free slot, which StageHeroIconMgr detects with
					// IsNullOrEmpty.
					preset.PartyIDList[j] = string.Empty;
					
					_manager._presetMgr.Apply();

					_manager.UpdatePartyInfo();

					break;
				}
			}
		}
	}


	public void SetForceInfo(PvPWavesPartySelect.UnitInfoType infoType)
	{
		// Nothing happens unless all three layers are assigned. A type not listed below hides all
		// three.
		if(_skillLayer == null || _weaponLayer == null || _ringLayer == null){
			return;
		}
		switch(infoType){
			case PvPWavesPartySelect.UnitInfoType.SKILL:
				_skillLayer.SetActive(true);
				_weaponLayer.SetActive(false);
				_ringLayer.SetActive(false);
				break;
			case PvPWavesPartySelect.UnitInfoType.WEAPON:
				_skillLayer.SetActive(false);
				_weaponLayer.SetActive(true);
				_ringLayer.SetActive(false);
				break;
			case PvPWavesPartySelect.UnitInfoType.RING:
				_skillLayer.SetActive(false);
				_weaponLayer.SetActive(false);
				_ringLayer.SetActive(true);
				break;
			default:
				_skillLayer.SetActive(false);
				_weaponLayer.SetActive(false);
				_ringLayer.SetActive(false);
				break;
		}
	}

	public void OnClickDown()
	{
		_manager.OnUnitClickDown(this);
	}
	
	public void OnClickUp()
	{
		_manager.OnUnitClickUp(this);
	}

	public void OnClickRelease()
	{
		_manager.OnUnitClickRelease(this);
	}

	public void OnMouseOver()
	{
		// _manager is NonSerialized and assigned in PvPWavesUIItem.Set, so a hover before that is
		// ignored.
		if (_manager != null)
		{
			_manager.OnUnitHover(this);
		}
	}

	public Vector3 GetTooltipPos()
	{
		if (_tooltipPos != null)
		{
			// Subtracts 350 on z from the anchor position. Returns Vector3.zero when no anchor is
			// set.
			return _tooltipPos.transform.position - new Vector3(0, 0, 350);
		}

		return Vector3.zero;
	}
}

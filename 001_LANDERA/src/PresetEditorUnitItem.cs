/*
 * Shows one unit in a preset editor list. Init fills the unit card and its normal and passive
 * skills, fills the weapon and ring icons and grade text when those objects are assigned, or hides
 * the whole object when given no unit. SetForceInfo then chooses which of the skill, weapon and
 * ring layers is visible. Clicks, presses and hovers go to the PresetEditorUI passed to
 * SetManager, so SetManager must run before any input reaches the item. IsSelected keeps the
 * toggle button in step and disables the up-down button while the item is selected.
 */
using UnityEngine;

public class PresetEditorUnitItem : MonoBehaviour {

	[SerializeField] private SimpleUnitinfo _unit;
	[SerializeField] private SimpleSkillInfo _normalSkill;
	[SerializeField] private SimpleSkillInfo _specialSkill;
	/**ADD for new item mode **/
	[SerializeField] GameObject _skillLayer;
	[SerializeField] GameObject _weaponLayer;
	[SerializeField] GameObject _ringLayer;
	[SerializeField] tk2dBaseSprite _sprWeapon;


	[SerializeField] tk2dSprite _sprWeaponStar;
	[SerializeField] tk2dTextMesh _txtWeaponGrade;
	[SerializeField] tk2dBaseSprite _sprRing;
	[SerializeField] tk2dSprite _sprRingStar;
	[SerializeField] tk2dTextMesh _txtRingGrade;

	[SerializeField] tk2dUIToggleButton _toggleBtn;

	[SerializeField] tk2dUIUpDownButton _updownBtn;

	private BattleUnitDefinition _unitdef;
	private int _index;
	private PresetEditorUI _manager;



	public BattleUnitDefinition UnitDef { 
		get { 
			return _unitdef; 
		} 
	}

	public int Index {
		get {
			return _index;
		}
		set {
			_index = value;
		}
	}

	public void SetManager(PresetEditorUI manager)
	{
		_manager = manager;
	}

	public void Init(BattleUnitDefinition def, int idx)
	{
		_unitdef = def;
		_index = idx;

		// A null definition hides the item and returns before any display field is set, so an
		// empty slot shows nothing and UnitDef then returns null.
		if (_unitdef == null) {
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);

		// 유닛에 대한 정보를 입력 
		_unit.Set(_unitdef);

		_normalSkill.InitBlock(_unitdef);

		// Without a passive key the second skill block is switched off, so a reused item does not
		// keep showing an earlier unit's passive.
		if (string.IsNullOrEmpty(_unitdef.normalPassiveKey) == false) {
			PassiveSkillDefinition skillDef = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(_unitdef.normalPassiveKey);
			_specialSkill.Init(skillDef);
		}
		else {
				_specialSkill.IsActive = false;
		}

		if(_sprWeapon != null && _txtWeaponGrade != null)
		{
			// The weapon icon, star and grade show only for a unit with its own non-default
			// weapon; otherwise all three are hidden.
			if(def.useDefaultWeapon == false && def.Weapon != null)
			{
				_sprWeapon.gameObject.SetActive(true);
				_sprWeaponStar.gameObject.SetActive(true);
				_txtWeaponGrade.gameObject.SetActive(true);
				
				EtcUtils.SetWeapon(_sprWeapon, def.Weapon, new Vector3(0, 1.5f, -10));
				_txtWeaponGrade.text = def.Weapon.grade.ToString();
			}
			else 
			{
				_sprWeapon.gameObject.SetActive(false);
				_sprWeaponStar.gameObject.SetActive(false);
				_txtWeaponGrade.gameObject.SetActive(false);
			}
		}
		// Ring display is skipped entirely unless all three ring objects are assigned.
		if(_sprRing != null && _sprRingStar && _txtRingGrade != null)
		{
			if(def.Ring != null)
			{
				_sprRing.gameObject.SetActive(true);
				_sprRingStar.gameObject.SetActive(true);
				_txtRingGrade.gameObject.SetActive(true);
				
				_sprRing.SetSprite(def.Ring.textureName);
				_txtRingGrade.text = def.Ring.grade.ToString();
			}
			else 
			{
				_sprRing.gameObject.SetActive(false);
				_sprRingStar.gameObject.SetActive(false);
				_txtRingGrade.gameObject.SetActive(false);
			}
		}
	}


	public void SetForceInfo(PresetEditorUI.UnitInfoType infoType)
	{
		// If any layer is unassigned the call does nothing; an unlisted info type hides all three
		// layers.
		if(_skillLayer == null || _weaponLayer == null || _ringLayer == null)return;
		switch(infoType)
		{
		case PresetEditorUI.UnitInfoType.SKILL :
			_skillLayer.SetActive(true);
			_weaponLayer.SetActive(false);
			_ringLayer.SetActive(false);
			break;
		case PresetEditorUI.UnitInfoType.WEAPON :
			_skillLayer.SetActive(false);
			_weaponLayer.SetActive(true);
			_ringLayer.SetActive(false);
			break;
		case PresetEditorUI.UnitInfoType.RING :
			_skillLayer.SetActive(false);
			_weaponLayer.SetActive(false);
			_ringLayer.SetActive(true);
			break;
		default :
			_skillLayer.SetActive(false);
			_weaponLayer.SetActive(false);
			_ringLayer.SetActive(false);
			break;
		}
	}


	private bool isSelected;

	public bool IsSelected {
		get { 
			return isSelected;
		}
		set {
			isSelected = value;
			_toggleBtn.IsOn = isSelected;

			if (_updownBtn != null )
				_updownBtn.enabled = !isSelected;
		}
	}

	void BtnSelect( )
	{
		// A selection is ignored while the manager reports an item hovering.
		if (_manager.IsItemHovering)
			return;

		_manager.OnSelectUnit(_unitdef);
	}

	/**ADD for new item mode **/
	public void OnClickDown(){
	  	_manager.OnUnitClickDown(this);
		
	}
	public void OnClickUp(){
	  	_manager.OnUnitClickUp(this);
		
	}
	public void OnClickRelease(){
	  	_manager.OnUnitClickRelease(this);
	}

	/** Implements Hover Tooltip **/
	public void OnMouseOver()
	{
		if(_manager != null)
		{
			_manager.OnUnitHover( this );
		}
	}
	[SerializeField] Transform _tootlpPos;

	public Vector3 GetTooltipPos()
	{
		if(_tootlpPos != null)
		{
			// Moves the anchor 350 units toward negative z; with no anchor the result is the world
			// origin.
			return _tootlpPos.transform.position - new Vector3(0,0,350f);
		}

		return Vector3.zero;
	}
}

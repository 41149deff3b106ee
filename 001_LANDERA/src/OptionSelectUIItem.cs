/*
 * One row of the option select list. Set binds the row to an owned weapon and an optional unit and
 * redraws it. SetSelected toggles its highlight background. Tapping the row reports its Index back
 * to the owning OptionSelectUI.
 */
using UnityEngine;

public class OptionSelectUIItem : MonoBehaviour 
{
	[SerializeField] private tk2dTextMesh _txtWeaponName = null;
	[SerializeField] private tk2dTextMesh _txtUnitName = null;
	[SerializeField] private tk2dTextMesh _txtAtkVal = null;
	[SerializeField] private tk2dTextMesh _txtSpdval = null;
	[SerializeField] private tk2dTextMesh _txtGrade = null;
	
	[SerializeField] private tk2dClippedSprite _sprFace = null;
	[SerializeField] private tk2dSprite _sprWeapon = null;
	[SerializeField] private tk2dSprite _sprClass = null;
	[SerializeField] private tk2dSlicedSprite _selectbg = null;
	
	[SerializeField] private GameObject _goLegendFrame = null;
	
	private OwnedWeaponDefinition _weaponDef;
	private BattleUnitDefinition _unitdef;
	private OptionSelectUI _manager;
	private int _index;
	
	/// <summary>
	/// Data index in the owner's weapon list, assigned whenever the row is recycled; SelectItem
	/// compares against it.
	/// </summary>
	public int Index
	{
		get { return _index; }
		set { _index = value; }
	}
	
	/// <summary>
	/// Keeps the owner for the tap callback, then redraws.
	/// </summary>
	public void Set(OptionSelectUI manager, OwnedWeaponDefinition weapon, BattleUnitDefinition unit = null)
	{
		_manager = manager;
		_weaponDef = weapon;
		_unitdef = unit;
		
		SetInfo();
	}
	
	/// <summary>
	/// When the weapon is null, the weapon sprite and texts are left as they were. When the unit is
	/// null, the face renderer is disabled and the unit name is cleared.
	/// </summary>
	private void SetInfo()
	{
		if (_weaponDef != null) 
		{
			EtcUtils.SetWeapon(_sprWeapon, _weaponDef.weaponDefinition, new Vector3(0.0f, 0.0f, -1.0f));
			DashExtension.ChangeClassLabelByWeapon(_sprClass, _weaponDef.weaponDefinition.category.categoryType);
			
			_txtWeaponName.text	=	TextLocaleDefinition.GetCurrentLocaleText(_weaponDef.weaponDefinition.name);	
			_txtGrade.text	=	string.Format("{0}", _weaponDef.weaponDefinition.grade);
			_txtAtkVal.text	=	string.Format("{0}", _weaponDef.weaponDefinition.attackDamage);
			_txtSpdval.text	=	string.Format("{0}", _weaponDef.weaponDefinition.attackCountPerSec);
		}
		
		if (_unitdef != null) 
		{
			_sprFace.renderer.enabled = true;
			_sprFace.SetSprite(_unitdef.character.FaceImageResourceName);
			_txtUnitName.text = TextLocaleDefinition.GetCurrentLocaleText(_unitdef.character.name);
		}
		else
		{
			_sprFace.renderer.enabled = false;
			_txtUnitName.text = string.Empty;
		}
	}
	
	public void SetSelected(bool isSelected)
	{
		_selectbg.gameObject.SetActive(isSelected);
	}
	
	public OwnedWeaponDefinition GetWeaponDefinition()
	{
		return _weaponDef;
	}
	
	/// <summary>
	/// Calls back into the owner, which updates the highlight on all rows and the slot panels.
	/// </summary>
	private void BtnSelected()
	{
		_manager.SelectItem(Index);
	}
}

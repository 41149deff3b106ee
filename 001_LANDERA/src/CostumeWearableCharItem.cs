/*
 * Shows one wearable character row. SetUnit fills the face, class label, level, grade and
 * training-step text from a BattleUnitDefinition. IsOn swaps the normal and selected backgrounds,
 * and IsWearing toggles the wearing marker. A click forwards the held definition to the owner set
 * by Init, and RefreshData reloads the definition by key and redraws only the face.
 */
using UnityEngine;

public class CostumeWearableCharItem : MonoBehaviour
{
	#region CONST VARIABLES
	public const float _COSTUME_CHAR_ITEM_EIGHT = 87f;
	#endregion
	
	#region INTERNAL_DATA
	int	_index;				// row_index (0부터 시작)
	[SerializeField] GameObject		_bgNormal 		= null;
	[SerializeField] GameObject		_bgSelect		= null;
	[SerializeField] tk2dClippedSprite	_face 			= null;
	[SerializeField] tk2dSprite		_class			= null;
	[SerializeField] tk2dTextMesh	_level			= null;
	[SerializeField] tk2dTextMesh	_upgrade		= null;
	[SerializeField] tk2dTextMesh	_grade			= null;
	[SerializeField] tk2dSprite		_wearing		= null;
	CostumeManageUI	_owner;
	BattleUnitDefinition _def;
	bool _isOn;
	bool _isWearing;
	#endregion
	
	#region LINK_VARIABLES
	public int Index
	{
		get{ return _index; }
		set{ _index = value; }	
	}
	
	public BattleUnitDefinition Definition
	{
		get { return _def; } 
		set { _def = value;}
	}
	
	public bool IsOn
	{
		get { return _isOn; }
		set 
		{ 
			_isOn = value; 
			_bgNormal.SetActive(!_isOn);
			_bgSelect.SetActive(_isOn);
		}
	}

	public bool IsWearing
	{
		get { return _isWearing; }
		set
		{
			_isWearing = value;
			_wearing.gameObject.SetActive(IsWearing);
		}
	}

	void OnDestory()
	{
		_owner = null;
	}
	
	public void Init(CostumeManageUI owner) 
	{
		_owner = owner;
	}
	
	public void SetUnit(BattleUnitDefinition def)
	{
		_def = def;
		// 얼굴
		_face.SetSprite(def.GetUnitFaceTexture());
		// 클래스
		if (def.character.grade == 6 && (def.Weapon.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || def.Weapon.Rarity == EWEAPON_RARITY_TYPE.LIMITED) && def.Weapon.grade == 6)
			_class.ChangeClassLabelByClassGlowed(def.character.battleClass.unitClassType);
		else
			_class.ChangeClassLabelByClass(def.character.battleClass.unitClassType);
		//레벨
		_level.text = string.Format("LV{0}", def.PlayerUnitExData.level);
		//등급
		_grade.text = def.character.grade.ToString();
		// Training step 0 shows nothing, the maximum step shows MAX, and any other step shows as
		// +N; for example, step 3 gives +3.
		if (def.trainingStep == 0)
		{
			_upgrade.text = string.Empty;
		}
		else if (def.trainingStep == def.maxTrainingStep)
		{
			_upgrade.text = "MAX";
		}
		else
		{
			_upgrade.text = string.Format("+{0}", def.trainingStep);
		}
	}
	#endregion
	
	#region EVENT
	
	/// <summary>
	/// 유닛 정보를 비운다.
	/// </summary>
	public void ClearData()
	{
		_def = null;
	}
	
	void OnClick()
	{
		// Passes _def as stored, which is null after ClearData.
		_owner.OnClickPreview(_def);
	}
	
	public void RefreshData()
	{
		if (_def != null)
		{
			// Replaces the held reference with the database's current definition for the same key,
			// so later clicks pass the refreshed object.
			_def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_def.key);
			_face.SetSprite(_def.GetUnitFaceTexture());
		}
	}
	#endregion
}

/*
 * Fills one scroll row with a pooled, vertically stacked list of CostumeInfo entries for owned
 * costumes, with an increase-inventory layer placed below the last entry. Awake seeds the pool
 * with the linked prefab instance. AddCostume reuses or instantiates entries in order, and
 * ClearCostume deactivates all of them and resets the count. Mode, CheckSelectCostume and
 * CheckSellCostume push state only to entries that hold a definition. Init should run before
 * AddCostume so each entry receives the owner.
 */
using UnityEngine;
using System.Collections.Generic;

public class CostumeViewItem : MonoBehaviour
{
	public const float	_COSTUME_VIEW_BASE_HEIGHT 	= 39f;
	public const float	_COSTUME_VIEW_INFO_EIGHT 	= 96f;

	#region INTERNAL_DATA
	int						_index;								// row_index (0부터 시작)
	public CostumeManageUI	_owner;								// view에 대한
	List<CostumeInfo>		_costumeList = new List<CostumeInfo>();	// Costume Info List
	bool					_isActivatedIncrease = false;		// 증원 ui 켜짐
	#endregion

	#region LINK_VARIABLES
	public CostumeIncreaseInventory	_increaseLayer			= null;
	public RecycleScrollItem		_recycleItem			= null;
	public tk2dTextMesh				_charName				= null;	
	public GameObject				_costumeInfoObject		= null;
	public Transform				_costumeInfoContent		= null;
	#endregion

	/// <summary>
	/// Number of entries in use in the current fill; entries at this index and beyond in
	/// _costumeList are pooled but inactive.
	/// </summary>
	int								_currentCostumeCount 	= 0;		
	CostumeInfo.COSTUME_INFO_MODE	_mode;

	#region PROPERTIES
	public int Index
	{
		get{ return _index; }
		set{ _index = value; }
	}

	public CostumeInfo.COSTUME_INFO_MODE Mode
	{
		get{ return _mode; }
		set
		{
			_mode = value;
			foreach (var costume in _costumeList) if (costume.Definition != null) costume.Mode = value;
		}
	}
	#endregion


	void Awake()
	{
		// 첫번째 도감은 링크되어 있는 프리팹을 사용.
		var costumeInfo = _costumeInfoObject.GetComponent<CostumeInfo>();
		_costumeList.Add(costumeInfo);
	}
	
	void OnDestory()
	{
		_owner = null;
	}

	public void Init(CostumeManageUI owner) 
	{
		_owner = owner;
		_increaseLayer.Init(owner);
	}

	public void SetIncreaseInven(bool isLastItem)
	{
		_increaseLayer.gameObject.SetActive(isLastItem);
	}

	/// <summary>
	/// 보충해야 할 CostumeInfo가 있으면 리스트에서 가져오고, 	
	/// 없으면 새로운 인스턴스 할당 후 리스트에 add한다.
	/// </summary>
	public void AddCostume(OwnedCostumeDefinition def, bool isOn)
	{
		CostumeInfo costume = null;
		// Reuses a pooled entry past the used count, so repeated clear-and-fill cycles instantiate
		// only when a row needs more entries than it has ever held.
		if (_costumeList.Count > _currentCostumeCount)
			costume = _costumeList[_currentCostumeCount];
		else
		{
			var costumeGO = Instantiate(_costumeInfoObject) as GameObject;
			costume = costumeGO.GetComponent<CostumeInfo>();
			_costumeList.Add(costume);			
		}
		
		costume.gameObject.SetActive(true);
		costume.SetCostumeInfo(_owner, def);
		costume.IsOn = isOn;
		costume.transform.parent = _costumeInfoContent;
		// Entries stack downward 96 units apart: index 0 sits at y 0 and index 2 at y -192.
		costume.transform.localPosition = new Vector3(0, _COSTUME_VIEW_INFO_EIGHT * _currentCostumeCount  * -1, 0);
		
		_currentCostumeCount++;
		
		// The layer sits below the base height plus every entry so far; with 2 entries its y is
		// -(39 + 192) = -231.
		_increaseLayer.transform.localPosition = new Vector3(0, (_COSTUME_VIEW_BASE_HEIGHT + _COSTUME_VIEW_INFO_EIGHT * _currentCostumeCount) * -1, 0);
	}
	
	public void ClearCostume()
	{
		_currentCostumeCount = 0;
		foreach (var item in _costumeList)
		{
			item.ClearData();
			item.gameObject.SetActive(false);
		}
	}
	
	public void CheckSelectCostume(OwnedCostumeDefinition def)
	{
		foreach (var cost in _costumeList)
			if (cost.Definition != null) cost.IsOn = cost.Definition.ID == def.ID;
	}
	
	public void CheckSellCostume(List<OwnedCostumeDefinition> sellList)
	{
		foreach (var cost in _costumeList)
			if (cost.Definition != null) cost.IsOn = sellList.Contains(cost.Definition);			
	}

	public void Refresh(OwnedCostumeDefinition def)
	{
		foreach (var cost in _costumeList)
			cost.Refresh(def);	
	}
}

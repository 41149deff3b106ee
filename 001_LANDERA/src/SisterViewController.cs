/*
 * Builds a two-column scrolling list of companions and tracks which one the player has clicked.
 * InitScrollView creates a SisterView for each definition with positive Priority and marks each as
 * Selected, Unlocked or Locked. Refresh arranges them: the clicked entry first, then unlocked,
 * then locked. SelectedView only changes the highlighted choice and the owner's info panel.
 * SendSetSister commits the choice, either into the preset being edited or through a server
 * request for the active party.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SisterViewController : tk2dUIBaseDemoController {
	[SerializeField] private SisterRoomController _owner;
	[SerializeField] private tk2dUIScrollableArea _scrollableArea;
	[SerializeField] private SisterView _prefab;

	/// <summary>
	/// Cell height and width are read from the prefab's layout bounds in Awake. AddItem and the
	/// position helpers depend on these values.
	/// </summary>
	float _ySize;
	float _xSize;
	/// <summary>
	/// Gap in units before the left column; the right column adds half this gap again after one
	/// cell width.
	/// </summary>
	readonly float _kLeftMargin = 6f;

	SisterSkillDefinition _clickedSSD;
	
	public SisterSkillDefinition ClickedSSD {get {return _clickedSSD;}}

	Dictionary<string, SisterView> _views = new Dictionary<string, SisterView>();


	void Awake()
	{
		_ySize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).y;
		_xSize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).x;
	}



	//스크롤뷰 초기화.
	public void Init()
	{
		InitScrollView();
	}

	//스크롤뷰 초기화. 실제로 정보를 넣는것이 이곳에서 일어난다.
	void InitScrollView()
	{
		SisterSkillDefinition[] ssds = LocalDatabase.Shared.GetDefinitions<SisterSkillDefinition>();
		
		// When a preset is being edited its companion is the starting selection; otherwise, or
		// when the preset has no owned companion, the player's current companion is.
		if (_owner.EditingPreset != null)
		{
			PlayerSisterData playerSister = PlayerSisterData.GetValue_PlayerSisterID(_owner.EditingPreset.SisterID);
			if (playerSister != null)
			{
				_clickedSSD = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(playerSister.SisterID);
			}
			else
			{
				_clickedSSD = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);
			}
		}
		else
		{
			_clickedSSD = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);
			
		}
		// Each definition is added with its Priority as key; definitions with Priority below 1 are
		// never listed.
		OrderedList<SisterSkillDefinition> definitions = new OrderedList<SisterSkillDefinition>();
		foreach (var definition in ssds)
		{
			if (definition.Priority < 1)
				continue;

			definitions.Add(definition.Priority, definition);
		}

		foreach (var value in definitions)
		{
			GameObject go = Instantiate(_prefab.gameObject) as GameObject;
			SisterView newView = go.GetComponent<SisterView>();
			SisterView.ETYPE type;
			
			// _clickedSSD is set by now.
			if (value.Id == _clickedSSD.Id)
				type = SisterView.ETYPE.Selected;
			else if (PlayerSisterData.ContainsSisterKey(value.Id) == true)
				type = SisterView.ETYPE.Unlocked;
			else 
				type = SisterView.ETYPE.Locked;
			
			newView.Init(this, value, type);
			AddItem(value.Id, newView);
		}
		
		// Calling OnClick here mainly sets the clicked background; the SelectedView call it makes
		// returns at once because the definition is already _clickedSSD.
		if (_views.ContainsKey(_clickedSSD.Id) == true)
			_views[_clickedSSD.Id].OnClick();

		_owner.InitSkillPreview(_clickedSSD);
		Refresh();
	}

	public void SelectedView(SisterSkillDefinition def)
	{
		// Re-clicking the current entry does nothing. The analytics event is sent only when the
		// previous choice has a view. The entries' Types are left as they are until SendSetSister
		// runs.
		if (def.Id == _clickedSSD.Id)
			return;
		if (_views.ContainsKey(_clickedSSD.Id) == true)
		{
			_views[_clickedSSD.Id].Unclick();
			EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Hero_ChangeGoddess, EventAnalysisManager.EPARAM_TYPE.Hero, def.Id);
		}
		_clickedSSD = def;
		_owner.SetSisterInfo(_clickedSSD);
		_owner.NewLabel.SetActive(LocalNewController.Shared.IsNew_Sister(_clickedSSD.Id));
		
	}

	void SendSetSister()
	{
		SisterSkillDefinition prevSelectedSister = null;
		// While editing a preset the change is local: the list, the owner and the preset's
		// SisterID are updated with no server call. The early return compares against the preset's
		// current companion.
		if (_owner.EditingPreset != null)
		{
			PlayerSisterData playerSister = PlayerSisterData.GetValue_PlayerSisterID(_owner.EditingPreset.SisterID);
			if (playerSister != null)
			{
				prevSelectedSister = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(playerSister.SisterID);
			}
			if (prevSelectedSister != null && prevSelectedSister.Id == _clickedSSD.Id)
				return;
			EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Goddess_Change, EventAnalysisManager.EPARAM_TYPE.Goddess, _clickedSSD.Id);
			if (prevSelectedSister != null && _views.ContainsKey(prevSelectedSister.Id) == true)
				_views[prevSelectedSister.Id].Type = SisterView.ETYPE.Unlocked;
			if (_views.ContainsKey(_clickedSSD.Id) == true)
				_views[_clickedSSD.Id].Type = SisterView.ETYPE.Selected;
			Refresh();
			_owner.SelectSister(_clickedSSD.Id);
			_owner.EditingPreset.SisterID = PlayerSisterData.GetValue(_clickedSSD.Id).PlayerSisterID;
			
			
		}
		else
		{
			// Otherwise the server is asked first. sisterid is sent only for an owned companion,
			// and the views and the active preset change only when the response succeeds.
			prevSelectedSister = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);
			if (prevSelectedSister.Id == _clickedSSD.Id)
				return;
			Hashtable param = NetHelper.PlayerIdParam;
			if (PlayerSisterData.ContainsSisterKey(_clickedSSD.Id) == true)
			{
				param["sisterid"] = PlayerSisterData.GetValue(_clickedSSD.Id).PlayerSisterID;
			}
			
			NetCommunicator.NewRequest("set_playersister", param, "setsister", null, delegate(NetCommunicator.Response res)
			                                                      {
				if (res.IsSucceed)
				{
					EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Goddess_Change, EventAnalysisManager.EPARAM_TYPE.Goddess, _clickedSSD.Id);
					
					
					if (_views.ContainsKey(prevSelectedSister.Id) == true)
						_views[prevSelectedSister.Id].Type = SisterView.ETYPE.Unlocked;
					if (_views.ContainsKey(_clickedSSD.Id) == true)
						_views[_clickedSSD.Id].Type = SisterView.ETYPE.Selected;
					Refresh();
					_owner.SelectSister(_clickedSSD.Id);
					PlayerInfo.Shared.partyPreset[PlayerInfo.Shared.PresetIndex].SisterID = PlayerSisterData.GetValue(_clickedSSD.Id).PlayerSisterID;
				}
			}).Call();
		}
			
	}

	/// <summary>
	/// The position is computed before the view is added, because GetNextLocalPosition uses the
	/// current count as the new index. The content length is the row count rounded up plus 10, so 5
	/// views give 3 rows.
	/// </summary>
	void AddItem(string key, SisterView item)
	{
		item.transform.parent	= _scrollableArea.contentContainer.transform;
		item.transform.localPosition = GetNextLocalPosition();
		DoSetActive(item.transform, true);

		_views.Add(key, item);
		_scrollableArea.ContentLength = (_views.Count/2 + _views.Count%2) * _ySize + 10f;
	}
	
	Vector3 GetNextLocalPosition()
	{
		// This placement is provisional; Refresh later sets the final positions using
		// GetLocalPosition.
		float xPos = _views.Count%2 == 0  ? _kLeftMargin : _kLeftMargin * 1.5f + _xSize;
		float yPos = _views.Count == 0 ? 0 : (_views.Count-1)/2 *_ySize;
		return new Vector3(xPos, -yPos, 0f);
	}	
	
	/// <summary>
	/// Even indices go in the left column and odd ones in the right; rows step down by one cell
	/// height. Index 3, for example, gives x = 9 + _xSize and y = −_ySize.
	/// </summary>
	Vector3 GetLocalPosition(int index)
	{
		float xPos = index%2 == 0  ? _kLeftMargin: _kLeftMargin * 1.5f + _xSize;
		float yPos = index/2 * _ySize;
		return new Vector3(xPos, -yPos, 0f);
	}

	/// <summary>
	/// 뷰들의 정보를 셋팅한다.
	/// 현시점에서는 해금된 시스터가 우선순위로 정렬 되도록 한다.
	/// </summary>
	void Refresh()
	{
		// Slot 0 goes to the clicked entry. Unlocked and then Locked views fill the following
		// slots in the dictionary's enumeration order. Any view typed Selected that is not the
		// clicked one keeps its current position.
		int index = 0;
		if (_views.ContainsKey(_clickedSSD.Id))
		{
			_views[_clickedSSD.Id].transform.localPosition = GetLocalPosition(0);
			++index;
		}
			
		
		foreach (KeyValuePair<string, SisterView> value in _views)
		{
			if (value.Value.Type == SisterView.ETYPE.Unlocked)
			{
				value.Value.transform.localPosition = GetLocalPosition(index);
				++index;
			}
				
		}
		
		foreach (KeyValuePair<string, SisterView> value in _views)
		{
			if (value.Value.Type == SisterView.ETYPE.Locked)
			{
				value.Value.transform.localPosition = GetLocalPosition(index);
				++index;
			}
				
		}

		_owner.NewLabel.SetActive(LocalNewController.Shared.IsNew_Sister (_clickedSSD.Id));
	}
}

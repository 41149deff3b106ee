/*
 * Drives one entry in a party preset list: it shows either a saved preset (three unit slots,
 * leader marker, sister portrait, name) or an add button. InitPreset binds a PartyPreset and
 * rebuilds the display, and Reload refreshes it after outside edits. Slot taps either add and
 * remove units or, in leader-select mode, pick the leader. Selection, deletion and adding are
 * forwarded to the PresetEditorUI given through SetOwner, which must be set before any button
 * handler runs. UpdatePartySort rewrites PartyIDList sorted and padded to three entries, and
 * UpdateLeader depends on that layout.
 */
using UnityEngine;
using System.Collections.Generic;

public class PresetEditorPresetItem : MonoBehaviour
{
	[SerializeField]
	private GameObject	_goPresetBtn;
	[SerializeField]
	private GameObject	_goAddBtn;
	[SerializeField]
	private GameObject	_goAddBtnLock;
	[SerializeField]
	private GameObject	_goDeleteBtn;
	[SerializeField]
	private tk2dUIToggleButton	_toggle;
	[SerializeField]
	private SimpleUnitinfo[]	_units;
	[SerializeField]
	private GameObject[]	_goLeaders;
	[SerializeField]
	private tk2dSlicedSprite	_sprColor;
	[SerializeField]
	private tk2dClippedSprite	_sprSis;
	[SerializeField]
	private tk2dTextMesh	_txtName;
	[SerializeField]
	private DynamicText	_txtNameDynamic;
	[SerializeField]
	private Transform	_trAnchor;

	[SerializeField]
	private BoxCollider[]	_goUnitCollider;
	[SerializeField]
	private BoxCollider	_addBtnCollider;
	[SerializeField]
	private BoxCollider	_toogleCollider;




	[SerializeField]
	private int	_index	= -1;
	/// <summary>
	/// Resolved definitions of the preset's units, rebuilt by each UpdatePartySort call.
	/// </summary>
	private List<BattleUnitDefinition>	_curretParty	= new List<BattleUnitDefinition>();
	private PartyPreset	_presetDef;
	private PresetEditorUI	_owner;
	private bool	_isOn;
	private bool	_isLeaderSelect;

	public int Index
	{
		get{return _index;}
		set{_index	= value;}
	}
	public PartyPreset PresetDef{get{return _presetDef;}}
	public void SetOwner(PresetEditorUI owner){_owner	= owner;}


	/// <summary>
	/// UpdatePartySort runs before UpdateLeader because leader markers are indexed by positions in
	/// the rewritten list.
	/// </summary>
	public void InitPreset(PartyPreset preset)
	{
		_presetDef	= preset;
		_goPresetBtn.SetActive(true);
		_goAddBtn.SetActive(false);
		UpdatePartySort();
		UpdateLeader();
		ReloadSisterInfo();
		_txtNameDynamic.Text	= preset.Name;
		SetLeaderSelect(false);
	}

	public void Reload()
	{
		UpdatePartySort();
		UpdateLeader();
		ReloadSisterInfo();
	}

	public void InitAdd()
	{
		_presetDef	= null;
		_goPresetBtn.SetActive(false);
		_goAddBtn.SetActive(true);
		SetLeaderSelect(false);
	}

	public void IsOn(bool isOn)
	{
		_isOn	= isOn;
		_toggle.IsOn	= isOn;
	}

	public void OnSelectUnit(BattleUnitDefinition unit)
	{
		OnSelectUnit(unit.key);
	}

	/// <summary>
	/// A key already in the party is removed; a new key is added only while fewer than three
	/// entries resolve to definitions.
	/// </summary>
	public void OnSelectUnit(string unitKey)
	{
		if(string.IsNullOrEmpty(unitKey))return;
		if(_presetDef==null)return;

		if(_presetDef.PartyIDList.Contains(unitKey))
		{
			_presetDef.PartyIDList.Remove(unitKey);
			_presetDef.IsChangePreset	= true;
			UpdatePartySort();
			UpdateLeader();
		}
		else
		{
			// Only keys that resolve are counted, so empty padding entries and unknown IDs leave
			// room for a new unit.
			int	count	= 0;
			foreach(string sID in _presetDef.PartyIDList)
			{
				if(string.IsNullOrEmpty(sID))continue;
				BattleUnitDefinition def	= LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(sID);
				if(def==null)continue;
				count	+= 1;
			}
			if(count<3)
			{
				_presetDef.PartyIDList.Add(unitKey);
				_presetDef.IsChangePreset	= true;
				UpdatePartySort();
				UpdateLeader();
			}
			else
			{
				SimpleNotice.Show(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PARTY_SELECT_FULL"));
			}
		}
	}

	private void UpdatePartySort()
	{
		_curretParty.Clear();
		for(int i=0;i<_presetDef.PartyIDList.Count;++i)
		{
			if(string.IsNullOrEmpty(_presetDef.PartyIDList[i]))continue;
			BattleUnitDefinition	def	= LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_presetDef.PartyIDList[i]);
			if(def!=null)
			{
				_curretParty.Add(def);
			}
		}

		//정렬
		for(int i=0;i<_curretParty.Count;++i)
		{
			for(int j=i+1;j<_curretParty.Count;++j)
			{
				if(_curretParty[i].character.battleClass.combatDistance>_curretParty[j].character.battleClass.combatDistance)KyUtil.SwapList<BattleUnitDefinition>(_curretParty, i, j);
			}
		}

		// Every slot is reset first so slots left over from a larger party show as empty.
		for(int i=0;i<3;++i)_units[i].SetDummy();
		// The list is rebuilt in sorted order, which drops empty and unresolvable keys.
		_presetDef.PartyIDList.Clear();
		int sortIndex	= 0;
		foreach(BattleUnitDefinition def in _curretParty)
		{
			_presetDef.PartyIDList.Add(def.key);
			_units[sortIndex].SetSimple(def);
			++sortIndex;
		}

		//_curretParty 가 3개 미달이면 배열을 채워주자!
		if(_presetDef.PartyIDList.Count < 3)
		{
			// A party of one unit gets two empty strings, and the sprite then marks the party as
			// incomplete.
			int remain	= 3-_presetDef.PartyIDList.Count;
			for(int i=0;i<remain;++i)
			{
				_presetDef.PartyIDList.Add(string.Empty);
			}
			_sprColor.SetSprite("ui_color_01_17");
		}
		else
		{
			_sprColor.SetSprite("ui_color_01_16");
		}
	}

	void BtnSelect()
	{
		AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
		_owner.OnSelectPreset(this);
	}

	void BtnX()
	{
		_owner.OnDeletePreset(this);
	}

	void BtnPlus()
	{
		_owner.OnAddPreset();
	}

	/// <summary>
	/// In leader mode the add, toggle and delete controls are locked so slot taps only choose a
	/// leader.
	/// </summary>
	public void SetLeaderSelect(bool on)
	{
		_isLeaderSelect	= on;

		_addBtnCollider.enabled	=!on;
		_toogleCollider.enabled	=!on;
		_goDeleteBtn.SetActive(!on);
		_goAddBtnLock.SetActive(on);
	}
	/// <summary>
	/// This button maps to list index 2, and Btn_Leader03 maps to index 0. A tap on an item that is
	/// not on only selects it. If the leader tap hits a padding slot, the empty ID makes
	/// UpdateLeader fall back to the first unit. A plain tap on a padding slot is ignored by
	/// OnSelectUnit.
	/// </summary>
	void Btn_Leader01()
	{
		if(!_isOn)
		{
			BtnSelect();
			return;
		}
		if(_isLeaderSelect)
		{
			_presetDef.LeaderUnitID	= _presetDef.PartyIDList[2];
			_presetDef.IsChangePreset	= true;
			UpdateLeader();
		}
		else
		{
			OnSelectUnit(_presetDef.PartyIDList[2]);
			_owner.UpdateUnitSelect();
		}
	}

	void Btn_Leader02()
	{
		if(!_isOn)
		{
			BtnSelect();
			return;
		}
		if(_isLeaderSelect)
		{
			_presetDef.LeaderUnitID	= _presetDef.PartyIDList[1];
			_presetDef.IsChangePreset	= true;
			UpdateLeader();
		}
		else
		{
			OnSelectUnit(_presetDef.PartyIDList[1]);
			_owner.UpdateUnitSelect();
		}
	}

	void Btn_Leader03()
	{
		if(!_isOn)
		{
			BtnSelect();
			return;
		}
		if(_isLeaderSelect)
		{
			_presetDef.LeaderUnitID	= _presetDef.PartyIDList[0];
			_presetDef.IsChangePreset	= true;
			UpdateLeader();
		}
		else
		{
			OnSelectUnit(_presetDef.PartyIDList[0]);
			_owner.UpdateUnitSelect();
		}
	}

	/// <summary>
	/// Marker i follows PartyIDList[i]. If the stored leader is empty or absent from the list, the
	/// first unit that resolves becomes leader and is written back. For example, with [A,B,""] and
	/// leader C, the leader becomes A.
	/// </summary>
	public void UpdateLeader()
	{
		int count	= 0;
		bool	update	= false;
		for(int i=0;i<3;++i)
		{
			_goLeaders[i].SetActive(false);
		}
		//리더가 있는경우
		if(!string.IsNullOrEmpty(_presetDef.LeaderUnitID))
		{
			foreach(string sID in _presetDef.PartyIDList)
			{
				if(sID==_presetDef.LeaderUnitID)
				{
					_goLeaders[count].SetActive(true);
					update	= true;
				}
				else
				{
					_goLeaders[count].SetActive(false);
				}
				count	+= 1;
			}
		}
		//리더가 없으면 앞에놈이 리더
		if(!update)
		{
			for(int i=0;i<_presetDef.PartyIDList.Count;++i)
			{
				// Padding sits only at the end after sorting, so the first empty entry ends the
				// search.
				if(string.IsNullOrEmpty(_presetDef.PartyIDList[i]))break;

				BattleUnitDefinition	def	= LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(_presetDef.PartyIDList[i]);
				if(def!=null)
				{
					_presetDef.LeaderUnitID	= _presetDef.PartyIDList[i];
					_goLeaders[i].SetActive(true);
					break;
				}
			}
		}
	}

	/// <summary>
	/// When the preset's sister has no skill definition, any owned sister is assigned instead.
	/// Recursion stops once the replacement is empty or equals the previous ID.
	/// </summary>
	private void ReloadSisterInfo()
	{
		_sprSis.gameObject.SetActive(false);


		if(_presetDef!=null)
		{
			bool	isSucc	= false;
			PlayerSisterData	sisDef	= PlayerSisterData.GetValue_PlayerSisterID(_presetDef.SisterID);
			if(sisDef!=null)
			{
				SisterSkillDefinition	skillDef	= LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(sisDef.SisterID);
				if(skillDef!=null)
				{
					_sprSis.SetSprite(ResourceManager.Shared.AllFaceCollection, skillDef.DspTexture);
					_sprSis.gameObject.SetActive(true);
					isSucc	= true;
				}
			}

			//이 프리셋에 지정된 시스터가 없음.. 인벤의 시스터로 첫번째놈을 설정해줌.
			if(!isSucc)
			{
				string	prevSisterID	= _presetDef.SisterID;
				_presetDef.SisterID	= PlayerSisterData.GetAnyPlayerSisterID();
				if(!string.IsNullOrEmpty(_presetDef.SisterID) && _presetDef.SisterID!=prevSisterID)
				{
					ReloadSisterInfo();

				}
			}


		}
	}
}

/*
 * Result popup that compares the local player with the other player after a PvP battle. Start
 * hides the object and subscribes to BattleController state changes. On RESULT it attaches itself
 * to the main camera, resets the time scale and fills in both sides: unit models for the reversed
 * party with their stars, the sister model, the nickname, and the damage and heal totals. Win or
 * loss comes from BattleResultReadyScene.isFailed; the local player wins when it is false, and the
 * other side always gets the opposite animations, crown and curtain. Btn_Confirm leaves the
 * multiplayer room and returns to the lobby.
 */
using UnityEngine;
using System.Collections.Generic;
using LANDERA.Multi;

public class RPvPResultUIManager : Popup {

	#region Serialize
	[SerializeField] private GameObject _mySiststerParent;
	[SerializeField] private tk2dTextMesh _myName;
	[SerializeField] private GameObject _myCurtain;
	[SerializeField] private GameObject _myWin;
	[SerializeField] private GameObject _myLose;

	/// <summary>
	/// Party entry i goes into slot i, so a party cannot have more entries than these arrays have
	/// slots.
	/// </summary>
	[SerializeField] private GameObject[] _myUnitsParent = new GameObject[3];
	[SerializeField] private StarSetting[] _myStars = new StarSetting[3];

	[SerializeField] private GameObject _friendSiststerParent;
	[SerializeField] private tk2dTextMesh _friendName;
	[SerializeField] private GameObject _friendCurtain;
	[SerializeField] private GameObject _friendWin;
	[SerializeField] private GameObject _friendLose;

	[SerializeField] private GameObject[] _friendUnitsParent = new GameObject[3];
	[SerializeField] private StarSetting[] _friendStars = new StarSetting[3];

	[SerializeField] private TextFontChanger[] _myFontChangers = new TextFontChanger[4];
	[SerializeField] private tk2dTextMesh _myDamageValue;
	[SerializeField] private tk2dTextMesh _myHealValue;
	[SerializeField] private GameObject _myCrown;
	
	[SerializeField] private TextFontChanger[] _friendFontChangers = new TextFontChanger[4];
	[SerializeField] private tk2dTextMesh _friendDamageValue;
	[SerializeField] private tk2dTextMesh _friendHealValue;
	[SerializeField] private GameObject _friendCrown;
	#endregion

	/// <summary>
	/// Models created by a previous Set are kept here so they can be disposed before the next fill.
	/// </summary>
	List<VillageUnit> _myUnits = new List<VillageUnit>();
	VillageUnit _mySis;

	List<VillageUnit> _friendUnits = new List<VillageUnit>();
	VillageUnit _friendSis;

	public override void Init() {
	}

	public override void Exit() {
	}

	void Start() {
		BattleController.Shared.OnChangedState += (con, newstate, oldstate) => {
			switch(newstate) {
			case BattleController.State.RESULT : {
				gameObject.SetActive(true);

				// Parented to the camera and pushed nearClipPlane + 5000 along local z.
				transform.parent = Camera.main.transform;
				transform.Reset();
				transform.AddLocalZ(Camera.main.nearClipPlane + 5000f);

				// Restores normal speed, whatever time scale the battle left in place.
				Time.timeScale = 1f;

				Set();
				break;
			}
			}
		};

		gameObject.SetActive(false);
	}

	void Set() {
		UpdateMyInfo();
		UpdateFriendInfo();
		UpdateDetail();
	}

	void UpdateMyInfo() {
		List<BattleUnitDefinition> units = PlayerInfo.Shared.party.Clone();
		// Reversed, so slot 0 shows the last entry in the party.
		units.Reverse();

		if(_myUnits.Count != 0) {
			foreach(var unit in _myUnits) {
				unit.Dispose();
			}

			_myUnits.Clear();
		}

		for(int i=0; i<units.Count; i++) {
			// A null entry leaves its slot without a model and shows zero stars.
			if(units[i] != null) {
				var tmp = VillageUnit.New(units[i], _myUnitsParent[i].transform, Vector3.zero);
				_myUnits.Add(tmp);

				_myStars[i].SetStar(units[i].character.grade);

				// Local win plays "tada" and a loss plays "groggy"; the friend side uses the
				// inverted test.
				if( !BattleResultReadyScene.isFailed ) {
					tmp.Fbx.PlayLoop("tada", 0.1f, 9999, 0.7f);
				}
				else {
					tmp.Fbx.PlayLoop("groggy", 0.1f, 9999, 0.7f);
				}
			}
			else {
				_myStars[i].SetStar(0);
			}
		}

		SisterSkillDefinition mySist = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);
		if(_mySis != null) {
			_mySis.Dispose();
		}

		// Uses the fixed sister model with an NPC texture; its parts come from the NpcDefinition
		// that shares the sister's Id.
		_mySis = VillageUnit.New("PC/PC@SISTER", "NPC/" + mySist.FbxTexture, null, null, _mySiststerParent.transform, Vector3.zero);
		var npc = LocalDatabase.Shared.GetDefinition<NpcDefinition>(mySist.Id);

		_mySis.Parts = npc.parts;

		_mySis.Fbx.Play("fly_idle");

		_myName.text = PlayerInfo.Shared.NickName;
	}

	void UpdateFriendInfo() {
		List<BattleUnitDefinition> units = RPvPData.Get().party.Clone();
		units.Reverse();

		if(_friendUnits.Count != 0) {
			foreach(var unit in _friendUnits) {
				unit.Dispose();
			}
			
			_friendUnits.Clear();
		}

		for(int i=0; i<units.Count; i++) {
			if(units[i] != null) {

				// Friend slots are activated only for filled entries.
				_friendUnitsParent[i].SetActive(true);

				var tmp = VillageUnit.New(units[i], _friendUnitsParent[i].transform, Vector3.zero);
				_friendUnits.Add(tmp);

				_friendStars[i].SetStar(units[i].character.grade);

				// Flipped on X so the friend's units are mirrored relative to the local side.
				tmp.transform.SetScaleX(-1f);

				if( BattleResultReadyScene.isFailed ) {
					tmp.Fbx.PlayLoop("tada", 0.1f, 9999, 0.7f);
				}
				else {
					tmp.Fbx.PlayLoop("groggy", 0.1f, 9999, 0.7f);
				}
			}
			else {
				_friendStars[i].SetStar(0);
			}
		}

		_friendSiststerParent.SetActive(true);

		SisterSkillDefinition friendSis =  LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(RPvPData.Get().sister);
		if(_friendSis != null) {
			_friendSis.Dispose();
		}

		_friendSis = VillageUnit.New("PC/PC@SISTER", "NPC/" + friendSis.FbxTexture, null, null, _friendSiststerParent.transform, Vector3.zero);
		var npc = LocalDatabase.Shared.GetDefinition<NpcDefinition>(friendSis.Id);

		_friendSis.Parts = npc.parts;

		_friendSis.Fbx.Play("fly_idle");

		_friendName.text = RPvPData.Get().nickname;
	}

	private void UpdateDetail() {
		// N0 formats with group separators and no decimals; for example, 12345.6 becomes "12,346"
		// in an English culture.
		_myDamageValue.text = string.Format("{0:N0}", MultiManager.Datas.myDealAmount);
		_myHealValue.text = string.Format("{0:N0}", MultiManager.Datas.myHealAmount);

		_friendDamageValue.text = string.Format("{0:N0}", MultiManager.Datas.anotherDealAmount);
		_friendHealValue.text = string.Format("{0:N0}", MultiManager.Datas.anotherHealAmount);

		// The winner's side gets the crown and has its font changers switched to 1; the loser's
		// side gets the curtain.
		if( !BattleResultReadyScene.isFailed ) {
			_myCrown.SetActive(true);
			_friendCrown.SetActive(false);

			_myCurtain.SetActive(false);
			_friendCurtain.SetActive(true);

			foreach(var child in _myFontChangers) {
				child.Change(1);
			}

			_myWin.SetActive(true);
			_friendLose.SetActive(true);
		}
		else {
			_myCrown.SetActive(false);
			_friendCrown.SetActive(true);

			_myCurtain.SetActive(true);
			_friendCurtain.SetActive(false);

			foreach(var child in _friendFontChangers) {
				child.Change(1);
			}

			_myLose.SetActive(true);
			_friendWin.SetActive(true);
		}
	}

	void Btn_Confirm() {
		// Leaves the room before the scene type is switched to the lobby.
		MultiManager.LeaveRoom();
		GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
	}

}

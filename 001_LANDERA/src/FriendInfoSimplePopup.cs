/*
 * Popup that shows a friend's profile and leader unit and offers visit, friend-request and report
 * actions. SetData fills the labels from a FriendData, creates the animated VillageUnit on first
 * use and reuses it afterwards, and hides the send button if the player already sent that friend a
 * request. Visit and send build their requests from the nickname text, so SetData must run first.
 * The send response records the friend in the player's sent-request list, which keeps the button
 * hidden on reopening. Update advances the unit's animation each frame, and Dispose releases the
 * unit.
 */
using UnityEngine;
using System.Collections;

public class FriendInfoSimplePopup : Popup
{
	#region Variables

	[SerializeField]
	tk2dTextMesh _userLevel;
	[SerializeField]
	DynamicText _userNickname;

	[SerializeField]
	tk2dTextMesh _unitName;
	[SerializeField]
	tk2dTextMesh _unitUpgrade;
	[SerializeField]
	GameObject _unitUpgradeParent;
	[SerializeField]
	tk2dTextMesh _unitLevel;
	[SerializeField]
	tk2dTextMesh _unitLevelMax;
	[SerializeField]
	tk2dTextMesh _unitClass;
	[SerializeField]
	tk2dSprite _unitClassSpr;
	[SerializeField]
	Transform _unitParent;
	[SerializeField]
	VillageUnit _unit;
	[SerializeField]
	StarSetting _unitStar;
	[SerializeField]
	tk2dTextMesh _sendText;
	[SerializeField]
	GameObject _btnSend;
	[SerializeField]
	GameObject[] _btnSendLock;

	[SerializeField]
	GameObject	goVip;
	[SerializeField]
	tk2dTextMesh	txtVipLevel;

	[SerializeField]
	GameObject _reportLayer;
	[SerializeField]
	GameObject _noReportLayer;

	FriendData friendItem;

	#endregion
	public override void Init()
	{
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}

	void tk2dEvent_Exit()
	{
		Exit();
	}

	void tk2dEvent_Visit()
	{
		//해당 유저 정보 가져오기
		Hashtable req = NetHelper.PlayerIdParam;
		// The server looks up the friend by the displayed nickname, which SetData sets to the
		// friend's ID.
		req.Add("friendname", _userNickname.Text);

		NetCommunicator.NewRequest(
			"get_friendinfo", 	//request_url
			req, 					//args
			"friendShowInfo",		//누구의 요청에 대한 응답인지 알려준다. (unity event callback에 필요한 key)
			null, 					//re try update
			OnResponseShowInfo		//on response
			).Call(true);
	}

	void OnResponseShowInfo(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			PopupUIManager.Shared.CreatePopup(PopupType.FriendLobby, true);
		}
	}

	void tk2dEvent_Send()
	{
		// Stops before any request when the player's non-NPC friend count has reached the limit;
		// CheckError shows the error popup itself.
		if (CheckError()) return;

		//친구신청 서버로 전송
		Hashtable req = NetHelper.PlayerIdParam;
		req.Add("requestedname", _userNickname.Text);
		
		NetCommunicator.NewRequest(
			"send_friendrequest", 	//request_url
			req, 					//args
			"friendRequest",		//누구의 요청에 대한 응답인지 알려준다. (unity event callback에 필요한 key)
			null, 					//re try update
			OnResponseSend			//on response
			).Call(true);
	}

	void OnResponseSend(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			//신청 완료됐으면 신청 버튼 숨김
			_btnSend.SetActive(false);

			// Lock overlays take the place of the hidden send button; a null array and null
			// entries are skipped.
			if (_btnSendLock != null)
			{
				foreach (var o in _btnSendLock)
				{
					if (o != null)
						o.SetActive(true);
				}
			}

			//내가 친구에게 신청한 내역 리스트에 추가.
			PlayerInfo.Shared.requestFromMeDataList.Add(friendItem);
		}
	}

	void tk2dEvent_Report()
	{
		var cp = PopupUIManager.Shared.CreatePopup(PopupType.ChatReportPopup, true).GetComponent<ChatReportPopup>();
		cp.Set(friendItem);
	}

	void Awake()
	{
		// The report and no-report layers are mutually exclusive, chosen by the ChatReport
		// setting.
		_noReportLayer.SetActive(!GlobalSettingData.Shared.ChatReport);
		_reportLayer.SetActive(GlobalSettingData.Shared.ChatReport);
	}

	void Update()
	{
		if (_unit != null)
		{
			_unit.AdvanceTime(Time.deltaTime);
		}
	}

	public override void Dispose()
	{
		base.Dispose ();

		if (_unit != null)
		{
			_unit.Dispose();
		}
	}

	public void SetData(FriendData item)
	{
		friendItem = item;
		
		_userNickname.Text = item.ID;
		_userLevel.text = string.Format("LV {0}", item.Level);
		_unitName.text = TextLocaleDefinition.GetCurrentLocaleText(item.LeaderUnit.character.name);
		// Training step 0 or below hides the upgrade group; the MAX and +N branches set only the
		// text and do not change the group's active state.
		if (item.LeaderUnit.trainingStep <= 0)
		{
			_unitUpgradeParent.SetActive(false);
		}
		else if (item.LeaderUnit.maxTrainingStep == item.LeaderUnit.trainingStep)
		{
			_unitUpgrade.text = "MAX";
		}
		else
		{
			_unitUpgrade.text = string.Format("+{0}", item.LeaderUnit.trainingStep);
		}
		PlayerUnitExData exdata = item.LeaderUnit.PlayerUnitExData;
		_unitLevel.text = string.Format("LV {0}", exdata.level);
		_unitLevelMax.text = string.Format("/{0}", exdata.maxLevel);
		_unitClass.ChangeTextByClass(item.LeaderUnit.character.battleClass.unitClassType);
		_unitClass.Commit();
		_unitClassSpr.ChangeClassLabelByClass(item.LeaderUnit.character.battleClass.unitClassType);
		// Places the class sprite left of the class text: its x is the text's x minus the text's
		// rendered width minus a 15-unit gap. Commit above rebuilds the text first, so the
		// measured width matches the new class.
		_unitClassSpr.transform.SetLocalX(_unitClass.transform.localPosition.x - _unitClass.renderer.bounds.size.x - 15);
		_unitStar.SetStar(item.LeaderUnit.character.grade, StarSetting.Anchor.Center);

		BattleWeaponDefinition weaponDef = null;
		if (item.LeaderWeapon != null)
		{
			// The weapon definition is looked up by key in the local database; with no leader
			// weapon it stays null and the unit is built without one.
			weaponDef = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(item.LeaderWeapon.weaponDefinition.keyname);
		}

		// The unit is created once per popup; later calls swap its costume and character instead
		// of building a new one.
		if (_unit == null)
		{
			if (item.LeaderUnit.Costume != null)
			{
				_unit = VillageUnit.NewWithCostume(item.LeaderUnit.character, weaponDef, item.LeaderUnit.Costume, _unitParent, Vector3.zero, null);
			}
			else
			{
				_unit = VillageUnit.New(item.LeaderUnit.character, weaponDef, _unitParent, Vector3.zero, null);
			}
		}
		else
		{
			_unit.Costume = item.LeaderUnit.Costume;
			_unit.CharDefinition = item.LeaderUnit.character;
		}
		_unit.PauseMove();

		//친구신청한 사람들의 리스트(나->요청한사람)에 requestsData.ID가 있으면 버튼 숨김
		foreach (var requestsData in PlayerInfo.Shared.requestFromMeDataList)
		{
			// Requests are matched by friend ID, and the loop stops at the first match.
			if (requestsData.ID == item.ID) 
			{
				_btnSend.SetActive(false);

				if (_btnSendLock != null)
				{
					foreach (var btnlay in _btnSendLock)
					{
						if (btnlay != null)
							btnlay.SetActive(true);
					}
				}
				break;
			}
		}

		if (GlobalSettingData.Shared.IsVIPOn)
		{
			goVip.SetActive(true);			
			txtVipLevel.text = item.VipLevel.ToString();
		}
		else
		{
			goVip.SetActive(false);
		}
	}

	bool CheckError()
	{
		//친구 숫자 부족함.
		if (PlayerInfo.Shared.NotNPCFriendCount >= GlobalSettingData.Shared.FriendLimit)
		{
			ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_FULL_TITLE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_FULL_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.ERROR,
				ServerError.ErrorHandler.None,
				ServerError.ErrorHandler.None,
				null
				);

			// True means the request must not be sent.
			return true;
		}

		return false;
	}
}

using UnityEngine;
using System.Collections;

/// <summary>
/// One friend row: facebook profile display, heart gifting and receiving, deleting and visiting.
/// </summary>
public class FriendListItem : MonoBehaviour {

	public FriendData friendData;
	
	[SerializeField]
	FriendListManager manager;

	[SerializeField]
	SimpleUnitinfo unitInfo;
	[SerializeField]
	DynamicText txtUserID;
	[SerializeField]
	tk2dTextMesh txtUserLoginTime;
	[SerializeField]
	GameObject _goBtnGift;
	[SerializeField]
	GameObject _goGiftReceiveImg;
	[SerializeField]
	GameObject _goBtnGiftReceive;
	[SerializeField]
	GameObject heartSendLock;

	[SerializeField]
	GameObject fbpicture;
	[SerializeField]
	tk2dSpriteFromTexture profile_image;
	[SerializeField]
	DynamicText txtUserID_fb;
	[SerializeField]
	tk2dTextMesh txtUserLoginTime_fb;

	[SerializeField]
	RewardTweener _tweenerSending;
	[SerializeField]
	RewardTweener _tweenerReceiving;

	[SerializeField]
	GameObject	goVip;
	[SerializeField]
	tk2dTextMesh	txtVipLevel;

	public void Set(FriendData data, FriendListManager parent)
	{
		fbpicture.SetActive(false);

		txtUserID_fb.gameObject.SetActive(false);
		txtUserLoginTime_fb.gameObject.SetActive(false);

		foreach (FriendData_fb fb in PlayerInfo.Shared.friendList_fb)
		{
			// A Facebook match swaps the plain name and login labels for the Facebook variants and
			// loads a 66x66 picture.
			if (fb.ID == data.ID)
			{
				fbpicture.SetActive(true);
				txtUserID_fb.gameObject.SetActive(true);
				txtUserLoginTime_fb.gameObject.SetActive(true);

				txtUserID.gameObject.SetActive(false);
				txtUserLoginTime.gameObject.SetActive(false);

				SetImage(WELROFEN.LCFacebook.GetUserPictureURL(fb.FB_id, 66, 66));
			}
		}


		manager = parent;
		friendData = data;
		unitInfo.Set(data.LeaderUnit.GetUnitFaceTexture(), data.LeaderUnit.character.grade.ToString(), data.LeaderUnit.PlayerUnitExData.level.ToString(), data.LeaderUnit.character.battleClass.unitClassType);
		txtUserID.Text = data.ID;
		txtUserID_fb.Text = data.ID;

		// A positive DateTime is formatted into the last-play text; zero or less shows the "today"
		// text.
		if (data.DateTime > 0)
		{
			txtUserLoginTime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY"), data.DateTime);
			txtUserLoginTime_fb.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY"), data.DateTime);
		}
		else
		{
			txtUserLoginTime.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY_TODAY");
			txtUserLoginTime_fb.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY_TODAY");
		}

		if (GlobalSettingData.Shared.IsVIPOn)
		{
			goVip.SetActive(true);

			// The VIP badge follows whichever name label is visible, 12 units past its rendered
			// text width.
			if (txtUserID_fb.gameObject.activeSelf)
			{ 
				goVip.transform.SetLocalX(txtUserID_fb.transform.localPosition.x + txtUserID_fb.SysFontText.TextWidthPixels + 12);
			}
			else
			{
				goVip.transform.SetLocalX(txtUserID.transform.localPosition.x + txtUserID.SysFontText.TextWidthPixels + 12);
			}
			txtVipLevel.text = data.VipLevel.ToString();
		}
		else
		{
			goVip.SetActive(false);
		}

	}

	/// <summary>
	/// Button visibility is recomputed every frame from HeartGiftRemainTime and GiftToMeID, so
	/// changes to the data show without calling Set again.
	/// </summary>
	void Update()
	{
		if (friendData == null)
			return;

		//나에게 하트선물보낸 친구인 경우
		if (friendData.HeartGiftRemainTime > 0)
		{
			//내가 선물 보내는 버튼 숨김.
			_goBtnGift.SetActive(false);
			//내가 선물을 보낼 수 있다면.
			_goBtnGiftReceive.SetActive(!string.IsNullOrEmpty(friendData.GiftToMeID));
			//선물 보내기 잠김 이미지를 표시한다.
			heartSendLock.SetActive(string.IsNullOrEmpty(friendData.GiftToMeID));
		}
		else
		{
			//내가 선물 보내는 버튼. 표시.
			_goBtnGift.SetActive(true);
			//(하트)선물을 받은 데이터가 있냐 없냐에 따라서 선물 체크 및. 선물받은 후 파델보내기 버튼 숨김.
			_goGiftReceiveImg.SetActive(!string.IsNullOrEmpty(friendData.GiftToMeID));
			_goBtnGiftReceive.SetActive(false);
			//내가 선물보내기 친구 리스트에 추가됨 쇼들
			heartSendLock.SetActive(false);
		}
	}

	void tk2dEvent_Delete()
	{
		ServerError.CreateErrorPopup(
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_CONFIRM_DELETE_TITLE"),
			string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_CONFIRM_DELETE_DESC"), txtUserID.Text),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_DELETE_CONFIRM"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
			SimpleMessageBoxPopup.Style.OK_CANCEL,
			delegate ()
			{
				//삭제 요청
				Hashtable req = NetHelper.PlayerIdParam;
				// The friend is identified by the displayed ID text.
				req.Add("friendname", this.txtUserID.Text);
				
				NetCommunicator.NewRequest(
					"delete_friend", 					//request_url
					req, 					//args
					"friendDelete",			//누구의 요청에 대한 응답인지 알려준다. (unity event callback에 필요한 key)
					null, 					//re try update
					OnResponseDelete		//on response
					).Call(true);
			},
				null
				);
	}

	void tk2dEvent_ShowInfo()
	{
		//해당 유저 정보 가져오기
		Hashtable req = NetHelper.PlayerIdParam;
		req.Add("friendname", txtUserID.Text);
		
		NetCommunicator.NewRequest(
			"get_friendinfo", 	//request_url
			req, 					//args
			"friendShowInfo",		//누구의 요청에 대한 응답인지 알려준다. (unity event callback에 필요한 key)
			null, 					//re try update
			OnResponseShowInfo		//on response
			).Call(true);
	}

	// 선물보내기 클릭시, 서버로 request.
	void tk2dEvent_Gift()
	{
		//선물 하트 요청
		Hashtable req = NetHelper.PlayerIdParam;
		req.Add("friendname", txtUserID.Text);

		NetCommunicator.NewRequest(
			"gift_honor", 					//request_url
			req, 					//args
			"gift_honor",			//누구의 요청에 대한 응답인지 알려준다. (unity event callback에 필요한 key)
			null, 					//re try update
			(NetCommunicator.Response res) =>
				{
				if (res.IsSucceed)
					{
						//맨위로 가고
						if (res.JsonHash.ContainsKey("remain_seconds"))
						{
							// The server's remaining seconds start the cooldown that switches this
							// row's buttons in Update.
							friendData.HeartGiftRemainTime = (float)res.JsonHash["remain_seconds"];
						}

					//보상 지급한다.
					if (res.JsonHash.ContainsKey("reward"))
					{
						var hash = res.JsonHash["reward"] as Hashtable;
						// The reward type string must match an EITEM_TYPE name exactly, or
						// Enum.Parse throws.
						var type = (MailData.EITEM_TYPE)System.Enum.Parse(typeof(MailData.EITEM_TYPE), (string)hash["type"]);
						// The value arrives as a float and is truncated to int for display.
						var amount = (int)((float)hash["value"]);

						_tweenerSending.gameObject.SetActive(true);
						_tweenerSending.SprImage.SetSprite(GetSprFileNameByRewardType(type));
						_tweenerSending.Txt.text = string.Format("+{0}", amount);
						_tweenerSending.Play();
						_tweenerSending.OnFinished = () =>
						{
							_tweenerSending.gameObject.SetActive(false);
						};
					}

						//하트 선물 보낸 친구인 경우가 아니라면...
						if (string.IsNullOrEmpty(friendData.GiftToMeID))
						{
							// Only a friend with no pending gift is moved to the top of the scroll
							// here.
							manager.SetToTop(this);
						}
						EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Friend_SendHonor, EventAnalysisManager.EPARAM_TYPE.Friend);
						EventAnalysisManager.Inst.checkCgpReward("friends_send", 1);
					}
				}
			).Call(true);
	}

	// 선물 보내기를 리시브 한 후 클릭해야 나오는 버튼임
	// 보상 정보 서버에서 불러들어오고 갱신
	// 팝업은 deprecated. 
	void tk2dEvent_Receive()
	{
		//선물 받기 요청
		Hashtable req = NetHelper.PlayerIdParam;
		// GiftToMeID is the mail id that receives the gift.
		req.Add("mailid", friendData.GiftToMeID);
		
		NetCommunicator.NewRequest(
			"receive_gift", 					//request_url
			req, 					//args
			"receive_gift",			//누구의 요청에 대한 응답인지 알려준다. (unity event callback에 필요한 key)
			null, 					//re try update
			(NetCommunicator.Response res) =>
			{
				if (res.IsSucceed)
				{
					// The reward is read from the local database before the entry is removed just
					// below.
					MailResultData reward = LocalDatabase.Shared.GetDefinition<MailResultData>(friendData.GiftToMeID);
					_tweenerReceiving.gameObject.SetActive(true);
					_tweenerReceiving.SprImage.SetSprite(GetSprFileNameByRewardType(reward.ItemType));
					_tweenerReceiving.Txt.text = string.Format("+{0}", reward.Amount);
					_tweenerReceiving.Play();
					_tweenerReceiving.OnFinished = () =>
					{
						_tweenerReceiving.gameObject.SetActive(false);
					};
					//데이터 지우고
					LocalDatabase.Shared.RemoveDefinition<MailResultData>(friendData.GiftToMeID);
					//그후 맨위로 간다.
					manager.SetToTop(this);

					// Clearing the id hides the receive button and gift image on the next Update.
					friendData.GiftToMeID = null;
					EventAnalysisManager.Inst.checkCgpReward("friends_receive", 1);
				}
			}
			).Call(true);
	}

	void OnResponseDelete(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			//삭제 성공
			manager.RemoveItem(this);
		}
	}

	void OnResponseShowInfo(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			EventAnalysisManager.Inst.checkCgpReward("friends_visit", 1);
			PopupUIManager.Shared.CreatePopup(PopupType.FriendLobby, true);
		}
	}

	public void SetImage(string profile_url)
	{
		// The picture stays hidden until the download completes, so no stale texture shows.
		profile_image.renderer.enabled = false;
		StartCoroutine("Co_GetImage", profile_url);
	}
	
	IEnumerator Co_GetImage(string profile_url)
	{
		WWW www = new WWW(profile_url);
		yield return www;
		
		profile_image.renderer.enabled = true;
		
		profile_image.texture = www.texture;
		
		// One pixel per meter makes the sprite size match the downloaded texture in pixels.
		profile_image.spriteCollectionSize.pixelsPerMeter = 1f;
		
		profile_image.ForceBuild();
	}

	/// <summary>
	/// Returns null for any reward type other than heart or honor.
	/// </summary>
	private string GetSprFileNameByRewardType(MailData.EITEM_TYPE type)
	{
		string sprName = null;

		if (type == MailData.EITEM_TYPE.ITEM_HEART)
		{
			sprName = "ui_icon_heart_01";
		}
		else if (type == MailData.EITEM_TYPE.ITEM_HONOR)
		{
			sprName = "ui_icon_fame_01";
		}
		
		return sprName;
	}

}

/*
 * Shows one friend-list row for a player found through Facebook. Set loads the profile picture,
 * picks which of the send, cancel or already-friend controls is visible, and fills the unit, ID,
 * name and VIP fields. The button handlers send friend-request calls to the server using the
 * displayed game ID, and swap the visible control when the response succeeds.
 */
using UnityEngine;
using System.Collections;

public class friendListItem_fb : MonoBehaviour {
	
	public FriendData_fb friendData;
	[SerializeField]FriendListManager_fb manager;

    [SerializeField]
    SimpleUnitinfo unitInfo;
	[SerializeField]
	DynamicText txtUserID;
	[SerializeField]
	tk2dTextMesh txtUserLoginTime;

	[SerializeField]
	GameObject SendRequest;
	[SerializeField]
	GameObject CancelRequest;
	[SerializeField]
	GameObject AlreadyFriend;

	[SerializeField]
	tk2dSpriteFromTexture profile_image;
	
	[SerializeField]
	GameObject goVip;
	[SerializeField]
	tk2dTextMesh txtVipLevel;

	public void Set(FriendData_fb data, FriendListManager_fb parent)
	{
		SetImage(WELROFEN.LCFacebook.GetUserPictureURL(data.FB_id, 66, 66));
		
		// A pending outgoing request is checked before the friend list, so it wins if the ID is in
		// both.
		if(PlayerInfo.Shared.requestFromMeDataList.Exists((FriendData) => {return FriendData.ID == data.ID;}))
		{
			SendRequest.SetActive(false);
			CancelRequest.SetActive(true);
			AlreadyFriend.SetActive(false);
		}
		else if(PlayerInfo.Shared.friendList.Exists((FriendData) => {return FriendData.ID == data.ID;}))
		{
			SendRequest.SetActive(false);
			CancelRequest.SetActive(false);
			AlreadyFriend.SetActive(true);
		}
		else
		{
			SendRequest.SetActive(true);
			CancelRequest.SetActive(false);
			AlreadyFriend.SetActive(false);
		}


		// Shows the Facebook name from the cached friend list, matched by Facebook ID; with no
		// match the label keeps its previous text.
		foreach(WELROFEN.LCFacebookUserInfo aa in WELROFEN.LCFacebook.UserList)
		{
			if(aa.id == data.FB_id)
			{
				txtUserLoginTime.text = aa.name;
			}
		}

		manager = parent;
		friendData = data;

		unitInfo.Set( data.LeaderUnit.GetUnitFaceTexture(),
	              data.LeaderUnit.character.grade.ToString(),
	              data.LeaderUnit.PlayerUnitExData.level.ToString(),
	              data.LeaderUnit.character.battleClass.unitClassType);

		txtUserID.Text = data.ID;

		if(GlobalSettingData.Shared.IsVIPOn)
		{
			goVip.SetActive(true);
			txtVipLevel.text = data.VipLevel.ToString();	
			// Places the VIP badge 12 past the end of the ID text's rendered width.
			goVip.transform.SetLocalX(txtUserID.transform.localPosition.x + txtUserID.SysFontText.TextWidthPixels + 12f);
		}
		else
		{
			goVip.SetActive(false);
		}
	}

	void tk2dEvent_SendRequest()	// for facebook
	{
		if( CheckError() )
		{
			return;
		}

		System.Collections.Hashtable param = NetHelper.PlayerIdParam;
        // The server identifies the target by the game ID shown in txtUserID, not by the Facebook
        // ID.
        param.Add("requestedname", txtUserID.Text);
		NetCommunicator.NewRequest("send_friendrequest", param, "friendRequest", null, OnResponse_ask).Call(true);
	}

	void tk2dEvent_Deny()	// for facebook
	{
		System.Collections.Hashtable param = NetHelper.PlayerIdParam;
		param.Add("requestedname", txtUserID.Text);
		NetCommunicator.NewRequest("delete_request_from_me", param, "frienddeny", null, OnResponse_cancel).Call(true);
		check_again ();

	}

	void OnResponse_ask(NetCommunicator.Response res)
	{
		if(res.IsSucceed)
		{
			check_again();
		}
	}

	void OnResponse_cancel(NetCommunicator.Response res)
	{
		if(res.IsSucceed)
		{
			check_again_cancel();
		}
	}

	void check_again()
	{
		SendRequest.SetActive(false);
		CancelRequest.SetActive(true);
		AlreadyFriend.SetActive(false);
	}

	void check_again_cancel()
	{
		SendRequest.SetActive(true);
		CancelRequest.SetActive(false);
		AlreadyFriend.SetActive(false);
	}

	bool CheckError()
    {
        // Refuses new requests once the count of non-NPC friends reaches the limit, and shows an
        // error popup instead.
        if (PlayerInfo.Shared.NotNPCFriendCount >= GlobalSettingData.Shared.FriendLimit)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_FULL_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_FULL_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.ERROR, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
            return true;
        }
        return false;
    }

	public void SetImage(string profile_url)
	{
		// The sprite stays hidden until the download finishes.
		profile_image.renderer.enabled = false;
		StartCoroutine("Co_GetImage", profile_url);
	}
	
	System.Collections.IEnumerator Co_GetImage(string profile_url)
	{
		WWW www = new WWW(profile_url);
		yield return www;
		
		profile_image.renderer.enabled = true;
		profile_image.texture = www.texture;
		// Maps one texture pixel to one unit; ForceBuild then rebuilds the sprite around the new
		// texture.
		profile_image.spriteCollectionSize.pixelsPerMeter = 1;
		profile_image.ForceBuild();
	}
}

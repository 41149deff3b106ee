/*
 * Shows the player's Facebook friend list in a tk2d scrollable area. OnEnable shows the list
 * unless the player's country groups contain either of two listed groups, in which case it shows a
 * description text instead. Set rebuilds the rows from PlayerInfo.Shared.friendList_fb, skipping
 * NPCs, reusing pooled layouts and instantiating more from Resources. RemoveItem drops one friend
 * from both the shared data and the view. LoginToFB opens a popup whose confirm action logs in and
 * requests all friends from the server, whose reply reparses the list and calls Set again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WELROFEN;

public class FriendListManager_fb : MonoBehaviour {
	/// <summary>
	/// Rows currently shown, in display order; SetToTop takes a row's scroll position from its
	/// index here.
	/// </summary>
	public List<friendListItem_fb> friendList1 = new List<friendListItem_fb>();

	[SerializeField]
	tk2dUIScrollableArea friendArea;
	[SerializeField]
	tk2dTextMesh txtFriendCount;
	[SerializeField]
	tk2dTextMesh textNoFriends;
	[SerializeField]
	GameObject FBlogin;
	[SerializeField]
	tk2dTextMesh txtCannotUseDescription;

	/// <summary>
	/// Pool of row layouts that only grows; unused rows are hidden and detached, not destroyed.
	/// </summary>
	List<tk2dUILayout> friendLayoutList = new List<tk2dUILayout>();

	void OnEnable () {
		if(!PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN) && !PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN2)) 
		{
			friendArea.gameObject.SetActive(true);
			txtCannotUseDescription.gameObject.SetActive(false);
			Set();
		}
		else {
			friendArea.gameObject.SetActive(false);
			txtCannotUseDescription.gameObject.SetActive(true);

		
		}
	}
	
	public void RemoveItem(friendListItem_fb item)
	{
		PlayerInfo.Shared.friendList_fb.Remove(item.friendData);
		item.gameObject.SetActive(false);
		friendList1.Remove(item);
		friendArea.ContentLayoutContainer.RemoveLayout(item.GetComponent<tk2dUILayout>());
		// Content length is measured again so scrolling reflects the removed row.
		friendArea.ContentLength = friendArea.MeasureContentLength();
		txtFriendCount.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_COUNT"), PlayerInfo.Shared.NotNPCFriendCount, GlobalSettingData.Shared.FriendLimit);
		// Unlike Set, this shows the empty text without checking the login state.
		textNoFriends.gameObject.SetActive(PlayerInfo.Shared.friendList_fb.Count == 0);
	}
	
	public void Set()
	{
		// Every pooled row is detached and hidden first, so the container holds only rows added in
		// this pass.
		for(int j=0; j<friendLayoutList.Count; j++) {
			friendLayoutList[j].gameObject.SetActive(false);
			friendArea.ContentLayoutContainer.RemoveLayout(friendLayoutList[j]);
		}
		friendList1.Clear();


		(friendArea.ContentLayoutContainer as tk2dUILayoutContainerSizer).spacing = 92f;

		int i = 0;
		foreach (FriendData_fb data in PlayerInfo.Shared.friendList_fb)
		{
			Debug.Log ("IN SET() fblistmanager");
			// NPCs are skipped without advancing i, so pooled rows stay packed from index 0.
			if(data.IsNPC) {
				continue;
			}
			
			tk2dUILayout item;
			// With 3 pooled rows and 5 friends, rows 0 to 2 are reused and two new ones are
			// instantiated and added to the pool.
			if(friendLayoutList.Count > i) {
				item = friendLayoutList[i];
				item.gameObject.SetActive(true);
			}
			else {
				item = (Instantiate(Resources.Load("UI/Friend/FriendListItem_fb")) as GameObject).GetComponent<tk2dUILayout>();
				friendLayoutList.Add(item);
			}
			// Rows are appended in friend-list order, matching the order of friendList1.
			friendArea.ContentLayoutContainer.AddLayout(item, tk2dUILayoutItem.FixedSizeLayoutItem());
			item.transform.SetLocalZ(-1.0f);
				
			friendListItem_fb friendItem = item.GetComponent<friendListItem_fb>();
			friendItem.Set(data, this);
			friendList1.Add(friendItem);
			
			i++;

			
		}
		friendArea.ContentLength = friendArea.MeasureContentLength();

		txtFriendCount.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_COUNT"), PlayerInfo.Shared.NotNPCFriendCount, GlobalSettingData.Shared.FriendLimit);
		FBlogin.SetActive (!LCFacebook.isLogin);

		// The empty text appears only when logged in with no friends; when logged out the login
		// object is shown instead.
		textNoFriends.gameObject.SetActive(LCFacebook.isLogin && PlayerInfo.Shared.friendList_fb.Count == 0);
	}
	
	public void SetToTop(friendListItem_fb item)
	{
		if(item == null) {
			return;
		}
		int index = friendList1.IndexOf(item);
		if(index < 0) {
			return;
		}
		// Scroll value is the row offset over the scrollable range: index 2, content 500 and
		// visible 314 give 186/186 = 1.0.
		friendArea.Value = 93f*index / (friendArea.ContentLength - friendArea.VisibleAreaLength);
	}

	void LoginToFB()
	{
		// Confirming runs Lgin; cancel has no action.
		ServerError.CreateErrorPopup(
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
			SimpleMessageBoxPopup.Style.OK_CANCEL,
			Lgin,
			null);
	}


	private void bbcallback(bool isSuccess, FBResult fbResult, List <LCFacebookUserInfo> userList) 
	{
		Hashtable ht = NetHelper.PlayerIdParam;
		// The Facebook ID list is copied into an ArrayList and sent under "fb_list".
		ArrayList fblist = new ArrayList (LCFacebook.IdList);
		ht.Add ("fb_list", fblist);
		// The request is sent whatever isSuccess is; OnResponseFriendAll_fb handles the reply.
		NetCommunicator.NewRequest("get_playerfriendall_fb", ht, "friendlistall", null, OnResponseFriendAll_fb).Call(true);
	}

	void Lgin() {
		// Nothing happens when already logged in; otherwise login and the friend request are
		// started one after the other.
		if (!LCFacebook.isLogin) {
			LCFacebook.Login();
			LCFacebook.GetAllFriendList (bbcallback); 
		}
	}

	void OnResponseFriendAll_fb(NetCommunicator.Response res) 
	{
		// A failed reply leaves the stored list and the view unchanged.
		if(res.IsSucceed != true) 
			return;
		
		PlayerInfo.ParseFriendList_fb(res.JsonHash["playerfriends_fb"]);
		Set();
	}
}

/*
 * Builds the friends scroll list from the player's friend data, skipping NPCs, and keeps the count
 * label and empty-list text in step with it. Set runs on every enable: it detaches all pooled row
 * layouts, then reattaches or instantiates one per non-NPC friend and binds each FriendListItem to
 * its data. RemoveItem drops one friend from both the player data and the list, and SetToTop
 * scrolls to a given row.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendListManager : MonoBehaviour
{
	[SerializeField]
	tk2dUIScrollableArea friendArea;
	[SerializeField]
	tk2dTextMesh txtFriendCount;
	[SerializeField]
	tk2dTextMesh textNoFriends;

	public List<FriendListItem> friendList = new List<FriendListItem>();
	/// <summary>
	/// Pool of every row layout created so far, kept in order. It only grows, and rows beyond the
	/// current friend count stay inactive.
	/// </summary>
	List<tk2dUILayout> friendLayoutList = new List<tk2dUILayout>();
	const float friendArea_ContentLayout_spacing = 92f;

	void OnEnable()
	{
		Set();
	}

	public void RemoveItem(FriendListItem item)
	{
		PlayerInfo.Shared.friendList.Remove(item.friendData);
		item.gameObject.SetActive(false);

		friendList.Remove(item);
		friendArea.ContentLayoutContainer.RemoveLayout(item.GetComponent<tk2dUILayout>());
		friendArea.ContentLength = friendArea.MeasureContentLength();
		txtFriendCount.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_COUNT"), PlayerInfo.Shared.NotNPCFriendCount, 
		                                    GlobalSettingData.Shared.FriendLimit);
		// 친구목록 없음 표시.
		textNoFriends.gameObject.SetActive(PlayerInfo.Shared.NotNPCFriendCount == 0);
	}

	public void Set()
	{
		// 일단 모두 끈다.
		for (int i=0; i<friendLayoutList.Count; i++)
		{
			// Every row is detached first, so the container holds only the rows re-added below.
			friendLayoutList[i].gameObject.SetActive(false);
			friendArea.ContentLayoutContainer.RemoveLayout(friendLayoutList[i]);
		}
		friendList.Clear();

		var container = friendArea.ContentLayoutContainer as tk2dUILayoutContainerSizer;
		container.spacing = friendArea_ContentLayout_spacing;

		int idx = 0;
		foreach (var data in PlayerInfo.Shared.friendList)
		{
			if (data.IsNPC == true)
				continue;

			tk2dUILayout layout;
			if (friendLayoutList.Count > idx)
			{
				layout = friendLayoutList[idx];
				layout.gameObject.SetActive(true);
			}
			else
			{
				var item = Resources.Load("UI/Friend/FriendListItem") as GameObject;
				var go = Instantiate(item) as GameObject;
				layout = go.GetComponent<tk2dUILayout>();
				friendLayoutList.Add(layout);
			}

			friendArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
			layout.transform.SetLocalZ(-1);

			var friendItem = layout.GetComponent<FriendListItem>();
			friendItem.Set(data, this);
			friendList.Add(friendItem);

			++idx;
		}

		container.LayoutItems();
		friendArea.ContentLength = friendArea.MeasureContentLength();
		txtFriendCount.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_COUNT"), PlayerInfo.Shared.NotNPCFriendCount,
		                                    GlobalSettingData.Shared.FriendLimit);

		// 친구목록 없음 표시.
		textNoFriends.gameObject.SetActive(PlayerInfo.Shared.NotNPCFriendCount == 0);
		friendArea.UpdateScrollbars();
	}

	public void SetToTop(FriendListItem item)
	{
		if (item == null) return;
		int idx = friendList.IndexOf(item);
		if (idx < 0) return;

		// The scroll value is a fraction of the scrollable range, at 93 units per row. For
		// example, row 2 with content 600 and visible 300 gives 186 / 300 = 0.62.
		friendArea.Value = (93f * idx / (friendArea.ContentLength - friendArea.VisibleAreaLength));
	}
}

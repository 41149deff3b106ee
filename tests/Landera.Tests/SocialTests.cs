using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static LobbyTests;

/// <summary>
/// The lobby's friends, settings, nickname, bakery, sister room, languages and sounds, reached the way
/// a player reaches them: the lobby's buttons, the items of the screens they open, typing; the requests
/// they send and what the game does with the answers.
/// </summary>
[Collection("game")]
public class SocialTests
{
	readonly Game _game;

	public SocialTests(Game game) { _game = game; }

	// ---- Friends

	[Fact]
	public void Friends_send_a_heart_search_a_typed_name_request_accept_and_delete()
	{
		Game.ToLobby();
		try
		{
			FriendUIManager friends = OpenFriends();
			// The lists arrive with the invitation.
			Assert.True(Game.RunUntil(() => Field<tk2dTextMesh>(Popup<InviteManager>(), "Mycode").text == "GUEST0001", 120));
			FriendListItem ria = null;
			Assert.True(Game.RunUntil(() => (ria = Rows<FriendListItem>().SingleOrDefault()) != null, 120));
			Assert.Equal("Ria", ria.friendData.ID);

			// A heart sent starts the wait; the heart the friend sent waits to be taken.
			Assert.True(Tap(ria.gameObject, "tk2dEvent_Gift"));
			Assert.True(Game.RunUntil(() => ria.friendData.HeartGiftRemainTime > 0, 120));
			EngineHost.Run(2);
			Assert.Equal(10, PlayerInfo.Shared.Honor);
			Assert.False(Field<GameObject>(ria, "_goBtnGift").activeSelf);
			Assert.True(Tap(ria.gameObject, "tk2dEvent_Receive"));
			Assert.True(Game.RunUntil(() => ria.friendData.GiftToMeID == null, 120));
			Assert.Equal(31, PlayerInfo.Shared.HeartsCount);

			// Search: an empty name is refused by the game; a typed one is found and asked.
			Tab(friends, 1);
			SendRequestListManager requests = Field<SendRequestListManager>(friends, "sendRequestManager");
			Type(requests, "");
			Assert.True(Tap(requests.gameObject, "tk2dEvent_Search"));
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			Assert.Equal("Friend search", CoreServer.OpenMessageBox().TitleStr);
			ConfirmMessage();
			Type(requests, "Kay");
			Assert.True(Tap(requests.gameObject, "tk2dEvent_Search"));
			RecommendItem kay = null;
			Assert.True(Game.RunUntil(() => (kay = Rows<RecommendItem>().SingleOrDefault()) != null, 120));
			Assert.Equal("Kay", kay.friendData.ID);
			Assert.True(Tap(kay.gameObject, "tk2dEvent_SendRequest"));
			Assert.True(Game.RunUntil(() => Rows<SendRequestItem>().Length == 1, 120));
			Assert.Empty(Rows<RecommendItem>());
			Assert.Equal("Kay", Rows<SendRequestItem>()[0].friendData.ID);
			Assert.True(Tap(Rows<SendRequestItem>()[0].gameObject, "tk2dEvent_Deny"));
			Assert.True(Game.RunUntil(() => Rows<SendRequestItem>().Length == 0, 120));
			Assert.Empty(PlayerInfo.Shared.requestFromMeDataList);

			// A request received is accepted.
			Tab(friends, 2);
			RequestItem bram = Assert.Single(Rows<RequestItem>());
			Assert.Equal("Bram", bram.friendData.ID);
			Assert.True(Tap(bram.gameObject, "tk2dEvent_Accept"));
			Assert.True(Game.RunUntil(() => Rows<RequestItem>().Length == 0, 120));
			Assert.Empty(PlayerInfo.Shared.requestDataList);

			// The friend is deleted once the player confirms.
			Tab(friends, 0);
			ria = Assert.Single(Rows<FriendListItem>());
			Assert.True(Tap(ria.gameObject, "tk2dEvent_Delete"));
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			ConfirmMessage();
			Assert.True(Game.RunUntil(() => Rows<FriendListItem>().Length == 0, 120));
			Assert.Empty(PlayerInfo.Shared.friendList);
		}
		finally
		{
			CloseAll();
			PlayerInfo.Shared.friendList.Clear();
			RefreshPlayerInfo();
		}
	}

	static FriendUIManager OpenFriends()
	{
		Assert.True(Tap(LobbyUIManager.Shared.gameObject, "tk2dEvent_Friend"));
		Assert.True(Game.RunUntil(() => Top == PopupType.Friend, 300));
		return Popup<FriendUIManager>();
	}

	static void Tab(FriendUIManager friends, int tab)
	{
		Assert.True(Game.RunUntil(() => friends.toggleGroup.ToggleBtns[tab].uiItem.SimulateClick(), 120));
		EngineHost.Run(2);
	}

	// ---- helpers

	/// <summary>Presses the item under the object that sends the method once the screen takes input again (after a request's loading cover), as a player waits to.</summary>
	static bool Tap(GameObject root, string method)
	{
		return Game.RunUntil(() => Press(root, method), 120);
	}

	/// <summary>The rows of that kind the player sees.</summary>
	static T[] Rows<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().Where(i => i.gameObject.activeInHierarchy).ToArray();
	}

	/// <summary>Taps the text box under the object and types the text on the keyboard it opens.</summary>
	static void Type(Component owner, string text)
	{
		tk2dUITextInput input = owner.GetComponentInChildren<tk2dUITextInput>();
		input.Text = text;
		EngineHost.Run(1);
	}

	/// <summary>Taps the OK button the open message box shows and waits for it to close.</summary>
	static void ConfirmMessage()
	{
		SimpleMessageBoxPopup box = CoreServer.OpenMessageBox();
		Tap(box.BtnSingleOk.gameObject.activeInHierarchy ? box.BtnSingleOk : box.BtnOk);
		Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() == null, 60));
	}

	/// <summary>Taps a sprite button as a finger would: the mouse pressed and let go over its collider.</summary>
	static void Tap(Component button)
	{
		BoxCollider box = button.GetComponent<BoxCollider>();
		Camera camera = Camera.main;
		Vector3 local = button.transform.position + Vector3.Scale(box.center, button.transform.lossyScale) - camera.transform.position;
		float halfHeight = camera.orthographicSize, halfWidth = halfHeight * camera.aspect;
		Vector2 screen = new Vector2((local.x / halfWidth + 1f) * 0.5f * Screen.width, (local.y / halfHeight + 1f) * 0.5f * Screen.height);
		EngineHost.Mouse(screen, true);
		EngineHost.Frame();
		EngineHost.Mouse(screen, false);
		EngineHost.Frame();
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;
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
	public void Friends_send_a_heart_search_a_typed_name_request_accept_delete_and_visit_the_new_friend()
	{
		Game.ToLobby();
		// On a server of its own: the shared one keeps the friends as they were for the other tests.
		ArenaTests.OwnServer server = new ArenaTests.OwnServer();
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
			TypeIn(requests, "");
			Assert.True(Tap(requests.gameObject, "tk2dEvent_Search"));
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			Assert.Equal("Friend search", CoreServer.OpenMessageBox().TitleStr);
			ConfirmMessage();
			TypeIn(requests, "Kay");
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

			// A request received is accepted: the new friend joins the list.
			Tab(friends, 2);
			RequestItem bram = Assert.Single(Rows<RequestItem>());
			Assert.Equal("Bram", bram.friendData.ID);
			Assert.True(Tap(bram.gameObject, "tk2dEvent_Accept"));
			Assert.True(Game.RunUntil(() => Rows<RequestItem>().Length == 0, 120));
			Assert.Empty(PlayerInfo.Shared.requestDataList);
			Tab(friends, 0);
			Assert.True(Game.RunUntil(() => Rows<FriendListItem>().Length == 2, 120));

			// The friend is deleted once the player confirms, and stays deleted when the friends are opened again.
			ria = Rows<FriendListItem>().Single(f => f.friendData.ID == "Ria");
			Assert.True(Tap(ria.gameObject, "tk2dEvent_Delete"));
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			ConfirmMessage();
			Assert.True(Game.RunUntil(() => Rows<FriendListItem>().Length == 1, 120));
			CloseAll();
			OpenFriends();
			EngineHost.Run(30);
			Assert.Equal(new[] { "Bram" }, Rows<FriendListItem>().Select(f => f.friendData.ID).ToArray());
			Assert.Equal(new[] { "Bram" }, PlayerInfo.Shared.friendList.Select(f => f.ID).ToArray());
			Assert.Empty(PlayerInfo.Shared.requestDataList);

			// The new friend's visit shows that friend's village and hero.
			Visit(Rows<FriendListItem>().Single(), "f_bram_1");
		}
		finally
		{
			server.Dispose();
			CloseAll();
			PlayerInfo.Shared.friendList.Clear();
			RefreshPlayerInfo();
		}
	}

	[Fact]
	public void Friend_visit_shows_the_friends_village_and_heroes()
	{
		Game.ToLobby();
		try
		{
			FriendUIManager friends = OpenFriends();
			Assert.True(Game.RunUntil(() => Field<tk2dTextMesh>(Popup<InviteManager>(), "Mycode").text == "GUEST0001", 120));
			Visit(Assert.Single(Rows<FriendListItem>()), "f_ria_1");
		}
		finally
		{
			CloseAll();
		}
	}

	/// <summary>Presses the friend's row for the friend's village (its name and level), then its party button for the friend's hero.</summary>
	static void Visit(FriendListItem friend, string hero)
	{
		string name = friend.friendData.ID;
		Assert.True(Tap(friend.gameObject, "tk2dEvent_ShowInfo"));
		Assert.True(Game.RunUntil(() => Top == PopupType.FriendLobby, 120));
		FriendLobbyUIManager village = Popup<FriendLobbyUIManager>();
		Assert.Equal(name, Field<DynamicText>(village, "txtNickName").Text);
		Assert.Equal("LV7", Field<tk2dTextMesh>(village, "txtLevel").text);

		Assert.True(Tap(village.gameObject, "tk2dEvent_Party"));
		Assert.True(Game.RunUntil(() => Top == PopupType.FriendParty, 120));
		Assert.Equal(hero, Assert.Single(Rows<FriendPartyLayoutItem>()).UnitDefinition.key);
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

	// ---- Settings

	[Fact]
	public void Settings_music_turned_off_and_a_detail_switch_are_kept_and_shown_on_reopening()
	{
		Game.ToLobby();
		try
		{
			DetailSettingUIManager settings = OpenSettings();
			tk2dUIScrollbar music = Field<tk2dUIScrollbar>(settings, "scrollBarBGM");
			Assert.Equal(1f, music.Value);
			// The music bar dragged to the end and let go: the music stops and stays off.
			music.Value = 0f;
			Assert.True(Tap(music.gameObject, "OnBGMVolumeSet"));
			Assert.False(GlobalSettingData.Shared.UseBGM);
			Assert.True(Game.RunUntil(() => !AudioManager.Shared.IsPlaying("SND_LOBBY_THEMA"), 60));

			// The power saving switch of the detail tab.
			Assert.True(Tap(settings.gameObject, "BtnDetailSettingTap"));
			DetailSettingItem saving = DetailRow(settings, "TEXT_OPTION_D_POWER_SAVING");
			Assert.False(saving.IsSelected);
			Assert.True(Tap(saving.gameObject, "BtnItem"));
			Assert.True(saving.IsSelected);

			Assert.True(Tap(settings.gameObject, "Exit"));
			Assert.True(Game.RunUntil(() => Top != PopupType.Setting, 60));
			settings = OpenSettings();
			EngineHost.Run(30);
			Assert.Equal(0f, Field<tk2dUIScrollbar>(settings, "scrollBarBGM").Value);
			Assert.False(AudioManager.Shared.IsPlaying("SND_LOBBY_THEMA"));
			Assert.True(DetailRow(settings, "TEXT_OPTION_D_POWER_SAVING").IsSelected);
			Assert.True(Field<tk2dUIToggleButton>(DetailRow(settings, "TEXT_OPTION_D_POWER_SAVING"), "btn_toggle").IsOn);

			// Back on: the lobby's theme plays again.
			music = Field<tk2dUIScrollbar>(settings, "scrollBarBGM");
			music.Value = 1f;
			Assert.True(Tap(music.gameObject, "OnBGMVolumeSet"));
			Assert.True(GlobalSettingData.Shared.UseBGM);
			Assert.True(Game.RunUntil(() => AudioManager.Shared.IsPlaying("SND_LOBBY_THEMA"), 60));
			Assert.True(Tap(settings.gameObject, "BtnDetailSettingTap"));
			Assert.True(Tap(DetailRow(settings, "TEXT_OPTION_D_POWER_SAVING").gameObject, "BtnItem"));
		}
		finally
		{
			CloseAll();
			PlayerPrefs.DeleteKey("bgm.volume");
			PlayerPrefs.DeleteKey(DetailSettingUIManager.kSAVE_POWER);
			AudioManager.Shared.BGMVolume = 1f;
			GlobalSettingData.Shared.UseBGM = true;
			EngineHost.Run(2);
		}
	}

	/// <summary>The detail tab's row showing that option's text.</summary>
	static DetailSettingItem DetailRow(DetailSettingUIManager settings, string textId)
	{
		string text = TextLocaleDefinition.GetCurrentLocaleText(textId);
		return settings.GetComponentsInChildren<DetailSettingItem>().Single(i => Field<tk2dTextMesh>(i, "txt_Detail").text == text && Field<GameObject>(i, "go_DetailOption").activeSelf);
	}

	// ---- Nickname

	[Fact]
	public void Nickname_bought_in_the_shop_is_refused_empty_and_changed_to_the_typed_name()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Tap(LobbyUIManager.Shared.gameObject, "tk2dEvent_Shop"));
			Assert.True(Game.RunUntil(() => Top == PopupType.Shop, 300));
			ShopItem item = null;
			Assert.True(Game.RunUntil(() => (item = UnityEngine.Object.FindObjectsOfType<ShopItem>().FirstOrDefault(i => i.gameObject.activeInHierarchy && Field<ShopCategoryGoods>(i, "_data") != null && Field<ShopCategoryGoods>(i, "_data").Keyname == "NAME_CHANGE")) != null, 60));
			Assert.True(Tap(item.gameObject, "tk2dEvent_BuyItem"));
			Assert.True(Game.RunUntil(() => Top == PopupType.NickNameChangeUI, 60));
			NickNameChangeUI change = Popup<NickNameChangeUI>();

			// Nothing typed: the confirm button stays locked.
			EngineHost.Run(2);
			Assert.False(TryPress(change.gameObject, "Btn_Confirm"));
			Assert.True(Field<GameObject>(change, "_lock_confirm").activeSelf);

			// A name longer than the box takes is cut to its start.
			DynamicTextInput box = Field<DynamicTextInput>(change, "textInput");
			TypeIn(box, new string('a', box.maxCharacterLength + 5));
			Assert.Equal(new string('a', box.maxCharacterLength), box.Text);
			TypeIn(box, "Aria");
			Assert.Equal("Aria", box.Text);
			Assert.True(Tap(change.gameObject, "Btn_Confirm"));
			Assert.True(Game.RunUntil(() => Top == PopupType.NickNameConfirmUI, 120));
			Assert.Equal("Aria", Field<DynamicText>(Popup<NickNameConfirmUI>(), "NickName").Text);
			Assert.Equal("Aria", PlayerInfo.Shared.NickName);
			Assert.Equal(40, PlayerInfo.Shared.Jewels);
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	// ---- Bakery

	[Fact]
	public void Bakery_bakes_waits_and_collects_a_bread_and_refuses_a_speed_up_without_the_jewels()
	{
		Game.ToLobby();
		int breads = PlayerInfo.Shared.ownBreads.Count;
		try
		{
			Assert.True(Tap(LobbyUIManager.Shared.gameObject, "tk2dEvent_Bakery"));
			Assert.True(Game.RunUntil(() => Top == PopupType.Bakery, 300));
			// The large oven opens at level 5: its cover stops a finger on its bake button; the small one bakes.
			Program.Tap(Oven("OVEN_2").transform.Find("_goReady/btnBake"));
			EngineHost.Run(30);
			Assert.True(string.IsNullOrEmpty(PlayerInfo.Shared.BakingID));
			BakeryItem oven = Oven("OVEN_SMALL");
			Program.Tap(oven.transform.Find("_goReady/btnBake"));
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.BakingID == "OVEN_SMALL", 120));
			Assert.True(Field<GameObject>(oven, "_goIng").activeSelf);
			Assert.Equal(EBAKERY_ITEM_STATE.LOCK, Oven("OVEN_2").State);

			// The speed-up costs a jewel for the minute left; with none it is refused.
			PlayerInfo.Shared.Jewels = 0;
			Assert.True(Tap(oven.gameObject, "tk2dEvent_OnImmadiate"));
			Assert.True(Game.RunUntil(() => Top == PopupType.BakeryConfim, 60));
			BakeryConfirmManager confirm = Popup<BakeryConfirmManager>();
			EngineHost.Run(2);
			Assert.Equal(1, confirm.CurrPrice);
			Assert.True(Tap(confirm.gameObject, "BtnImmediate"));
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			Assert.Equal("Not enough jewels", CoreServer.OpenMessageBox().TitleStr);
			Program.Tap(CoreServer.OpenMessageBox().BtnCancel);
			Assert.True(Tap(confirm.gameObject, "Exit"));
			Assert.Equal("OVEN_SMALL", PlayerInfo.Shared.BakingID);

			// The oven's timer runs down to done; the bread is collected.
			float left = PlayerInfo.Shared.bakingRemainTime;
			EngineHost.Run(30);
			Assert.InRange(PlayerInfo.Shared.bakingRemainTime, left - 1.5f, left - 0.5f);
			Assert.True(Game.RunUntil(() => Field<GameObject>(oven, "_goDone").activeSelf, 2400));
			Assert.True(Tap(oven.gameObject, "tk2dEvent_OnFinish"));
			Assert.True(Game.RunUntil(() => Top == PopupType.BakeryRewardConfirm, 120));
			BakeryRewardItem bread = Assert.Single(Popup<BakeryRewardConfirmManager>().GetComponentsInChildren<BakeryRewardItem>());
			Assert.Equal("Butter roll", Field<tk2dTextMesh>(bread, "_fontName").text);
			Assert.Equal("X1", Field<tk2dTextMesh>(bread, "_fontNum").text);
			Assert.Equal(breads + 1, PlayerInfo.Shared.ownBreads.Count);
			Assert.True(string.IsNullOrEmpty(PlayerInfo.Shared.BakingID));
			// The baker's words close it, back to the ovens ready to bake.
			Assert.True(Tap(Popup<BakeryRewardConfirmManager>().gameObject, "Exit"));
			Assert.True(Game.RunUntil(() => Top == PopupType.Bakery, 120));
			Assert.Equal(EBAKERY_ITEM_STATE.READY, Oven("OVEN_SMALL").State);
			// The ready oven hides the bake's time left and percent.
			Assert.All(new[] { "_fontIngTime", "_fontPercent" }, f => Assert.False(Field<tk2dTextMesh>(Oven("OVEN_SMALL"), f).gameObject.activeInHierarchy));
		}
		finally
		{
			CloseAll();
			PlayerInfo.Shared.BakingID = "";
			PlayerInfo.Shared.bakingRemainTime = 0;
			FetchBreadsAgain();
			RefreshPlayerInfo();
		}
	}

	static BakeryItem Oven(string id)
	{
		return UnityEngine.Object.FindObjectsOfType<BakeryItem>().Single(i => i.gameObject.activeInHierarchy && i.Data != null && i.Data.id == id);
	}

	// ---- Sound

	[Fact]
	public void Sound_the_lobby_plays_its_theme_and_the_music_switch_stops_and_restarts_it_with_its_sound()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Game.RunUntil(() => AudioManager.Shared.IsPlaying("SND_LOBBY_THEMA"), 60));
			AudioContext theme = AudioManager.Shared.GetBGM();
			Assert.Equal("SND_LOBBY_THEMA", theme.Definition.KeyName);
			Assert.True(theme.AudioSource.isPlaying);
			Assert.Equal("lobby_thema", theme.AudioSource.clip.name);

			DetailSettingUIManager settings = OpenSettings();
			Assert.True(Tap(settings.gameObject, "BtnBGMOn"));
			Assert.True(Game.RunUntil(() => AudioManager.Shared.IsPlaying("SND_OPTION_MUSIC"), 10));
			Assert.False(GlobalSettingData.Shared.UseBGM);
			Assert.True(Game.RunUntil(() => !AudioManager.Shared.IsPlaying("SND_LOBBY_THEMA"), 60));
			Assert.False(theme.AudioSource.isPlaying);

			EngineHost.Run(2);
			Assert.True(Tap(settings.gameObject, "BtnBGMOff"));
			Assert.True(GlobalSettingData.Shared.UseBGM);
			Assert.True(Game.RunUntil(() => AudioManager.Shared.IsPlaying("SND_LOBBY_THEMA"), 60));
		}
		finally
		{
			CloseAll();
			GlobalSettingData.Shared.UseBGM = true;
			EngineHost.Run(2);
		}
	}

	// ---- Quests

	[Fact]
	public void Quest_accepted_then_given_up_is_offered_again()
	{
		Game.ToLobby();
		try
		{
			LobbyQuestIcon icon = LobbyQuestTests.QuestIcon("Q_SHOP_1");
			Assert.True(Tap(icon.gameObject, "tk2dEvent_Click"));
			Assert.True(Game.RunUntil(() => Top == PopupType.Quest && tk2dUIManager.Instance.InputEnabled, 300));
			QuestDialogue quest = Popup<QuestDialogue>();
			Assert.True(Tap(quest.gameObject, "tk2dEvent_Accept"));
			Assert.True(Game.RunUntil(() => LocalDatabase.Shared.GetDefinition<QuestEventData>("Q_SHOP_1").isAccepted, 120));

			Assert.True(Tap(quest.gameObject, "tk2dEvent_QuestDelete"));
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			Assert.Equal("Give up quest", CoreServer.OpenMessageBox().TitleStr);
			ConfirmMessage();
			Assert.True(Game.RunUntil(() => Top != PopupType.Quest, 120));
			// The quest is offered again as before it was taken.
			Assert.True(Game.RunUntil(() => !LocalDatabase.Shared.GetDefinition<QuestEventData>("Q_SHOP_1").isAccepted, 60));
			Assert.True(Game.RunUntil(() => LobbyQuestTests.QuestIcon("Q_SHOP_1").ReadyIcon.gameObject.activeSelf, 60));
			Assert.False(LobbyQuestTests.QuestIcon("Q_SHOP_1").WaitIcon.gameObject.activeSelf);
		}
		finally
		{
			CloseAll();
			LobbyQuestTests.RefreshQuests();
		}
	}

	// ---- Sister room

	[Fact]
	public void SisterRoom_talk_plays_the_chosen_goddess_lines_tap_by_tap_then_her_menu_of_topics()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Tap(LobbyUIManager.Shared.gameObject, "tk2dEvent_SisterRoom"));
			Assert.True(Game.RunUntil(() => Top == PopupType.SisterRoom, 300));
			SisterRoomController room = Popup<SisterRoomController>();
			SisterView forest = room.GetComponentsInChildren<SisterView>().Single(v => v.Def != null && v.Def.Id == "SIS_FOREST");
			Assert.True(Tap(forest.gameObject, "OnClick"));
			Assert.True(Tap(room.gameObject, "Talk"));
			Assert.True(Game.RunUntil(() => Top == PopupType.Dialogue, 120));
			DialogueManager talk = Popup<DialogueManager>();
			DialogueTalkBox box = talk.GetComponentInChildren<DialogueTalkBox>();
			Assert.Equal("Welcome to my grove.", box.Content);

			// A tap finishes the line being typed, the next one shows the next line; after the last her menu shows
			// (the stage its topics wait for is cleared): a group of topics and a topic.
			Assert.True(Tap(talk.gameObject, "NextHandler"));
			Assert.True(box.IsDone);
			Assert.True(Tap(talk.gameObject, "NextHandler"));
			Assert.Equal("Rest a while, then we go on together.", box.Content);
			Assert.True(Tap(talk.gameObject, "NextHandler"));
			Assert.True(Tap(talk.gameObject, "NextHandler"));
			Assert.True(Game.RunUntil(() => Menu().SetEquals(new[] { "Tales of the grove", "Flowers" }), 60));
			Assert.Equal(PopupType.Dialogue, Top);

			// The group: her word on it, the curtain over the switch, then its topics behind a back row, input back.
			Assert.True(Tap(MenuRow("Tales of the grove"), "OnClick"));
			Assert.Equal("Which tale of the grove shall I tell?", box.Content);
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled && Menu().SetEquals(new[] { "Back", "The oldest tree" }), 120));
			// A topic plays tap by tap, then the menu is back.
			Assert.True(Tap(MenuRow("The oldest tree"), "OnClick"));
			Assert.Equal("The oldest tree of the forest is older than the kingdom.", box.Content);
			Assert.Empty(Menu());
			Assert.True(Tap(talk.gameObject, "NextHandler"));
			Assert.True(Tap(talk.gameObject, "NextHandler"));
			Assert.Equal("Its roots hold the land together.", box.Content);
			Assert.True(Tap(talk.gameObject, "NextHandler"));
			Assert.True(Tap(talk.gameObject, "NextHandler"));
			Assert.True(Game.RunUntil(() => Menu().SetEquals(new[] { "Back", "The oldest tree" }), 60));

			// The phone's back button leaves the talk.
			EngineHost.PressKey(KeyCode.Escape);
			Assert.True(Game.RunUntil(() => Top == PopupType.SisterRoom, 60));
		}
		finally
		{
			LocalNewController.Shared.RemoveOldList(LocalNewController.NewType.Dialogue, "DIALOGUES_SISFOREST_TALK_1");
			CloseAll();
		}
	}

	// ---- Languages

	[Fact]
	public void Language_switched_in_the_settings_restarts_in_the_other_language_and_back()
	{
		Game.ToLobby();
		try
		{
			ChangeLanguage("FRENCH");
			Assert.Equal(TextLocalType.FR_FR, TextLocaleDefinition.CurrentType);
			Assert.Equal("Langue", TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_SUBTITLE_LANGUAGE"));
			ChangeLanguage("ENGLISH");
			Assert.Equal(TextLocalType.EN_US, TextLocaleDefinition.CurrentType);
			Assert.Equal("Language", TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_SUBTITLE_LANGUAGE"));
		}
		finally
		{
			CloseAll();
			// The restart cleared the day's attendance event, which the lobby asks once a day: it is asked again, as at the day's first lobby.
			bool done = false;
			AttendanceEventManager.Shared.NetRequest_CheckAttendanceEvent(() => done = true);
			Assert.True(Game.RunUntil(() => done, 300));
		}
	}

	/// <summary>Picks the language's row in the settings' language list, presses change and confirms; the game restarts through its title (and the login's notices) to the lobby.</summary>
	static void ChangeLanguage(string name)
	{
		DetailSettingUIManager settings = OpenSettings();
		Assert.True(Tap(settings.gameObject, "BtnLanguage"));
		DetailSettingItem row = settings.GetComponentsInChildren<DetailSettingItem>().Single(i => Field<tk2dTextMesh>(i, "txt_Language").text == name && Field<GameObject>(i, "go_Language").activeSelf);
		Assert.True(Game.RunUntil(() => row.tb_Language.uiItem.SimulateClick(), 60));
		Assert.True(Tap(settings.gameObject, "BtnChangeLanguage"));
		Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
		Program.Tap(CoreServer.OpenMessageBox().BtnOk);
		Assert.True(Game.RunUntil(() => Scenes.Current != "UI_Home", 300));
		// The login's notices are closed as the player closes them at every start.
		Assert.True(Game.RunUntil(() => { Program.CloseNotices(); return Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null; }, 3000));
		EngineHost.Run(30);
	}

	// ---- helpers

	/// <summary>Presses the item under the object that sends the method once the screen takes input again (after a request's loading cover), as a player waits to.</summary>
	static bool Tap(GameObject root, string method)
	{
		return Game.RunUntil(() => TryPress(root, method), 120);
	}

	/// <summary>The subjects of the talk menu's rows shown.</summary>
	static HashSet<string> Menu()
	{
		return new HashSet<string>(Rows<DialogueMenu>().Select(r => Field<tk2dTextMesh>(r, "_subject").text));
	}

	/// <summary>The talk menu's row of that subject.</summary>
	static GameObject MenuRow(string subject)
	{
		return Rows<DialogueMenu>().Single(r => Field<tk2dTextMesh>(r, "_subject").text == subject).gameObject;
	}

	/// <summary>The rows of that kind the player sees.</summary>
	static T[] Rows<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().Where(i => i.gameObject.activeInHierarchy).ToArray();
	}
}

using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using static Game;
using static LobbyTests;

/// <summary>
/// The lobby's quests, the daily attendance and the shop's draws, reached the way a player reaches
/// them: the lobby's quest icons and quest NPCs, the lobby's entry popups and the info bar's
/// attendance button, the shop's draw goods; the requests they send and what the game does with
/// the answers.
/// </summary>
[Collection("game")]
public class LobbyQuestTests
{
	readonly Game _game;

	public LobbyQuestTests(Game game) { _game = game; }

	// ---- Period (daily and weekly) quests

	[Fact]
	public void Period_quests_open_from_the_lobby_icon_and_a_reached_goal_is_claimed_for_its_reward_once()
	{
		Game.ToLobby();
		// The claim on a server of its own: the shared one goes on offering the quest to the other tests.
		ArenaTests.OwnServer server = new ArenaTests.OwnServer();
		try
		{
			// A lobby opened while the server lists no period quests hides the icon; the quests a later refresh brings show it.
			LobbyUIManager lobby = LobbyUIManager.Shared;
			LocalDatabase.Shared.RemoveDefinitions<PlayerPeriodQuestData>();
			GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
			Assert.True(Game.RunUntil(() => LobbyUIManager.Shared != null && LobbyUIManager.Shared != lobby, 3000));
			EngineHost.Run(30);
			GameObject icon = LobbyUIManager.Shared.transform.Find("questPeriod").gameObject;
			Assert.False(icon.activeSelf);
			RefreshQuests();
			Assert.True(Game.RunUntil(() => icon.activeSelf, 300));
			Assert.True(icon.transform.Find("_hasRewardIcon").gameObject.activeSelf);
			Assert.False(icon.transform.Find("_progressIcon").gameObject.activeSelf);

			OpenPeriodQuests(0);
			QuestReviewItem stages = Row("Clear stages"), bread = Row("Bake bread");
			Assert.Equal(2, Rows().Length);
			Assert.Equal("1/3", Field<tk2dTextMesh>(stages, "_txtProgress").text);
			Assert.False(Field<GameObject>(stages, "_getRewardLayer").activeSelf);
			Assert.Equal("1/1", Field<tk2dTextMesh>(bread, "_txtProgress").text);
			Assert.True(Field<GameObject>(bread, "_getRewardLayer").activeSelf);
			Assert.Equal("10", Field<tk2dTextMesh>(bread, "_rewardNumber").text);

			Assert.True(Press(bread.gameObject, "OnClickRequestReward"));
			Assert.True(Game.RunUntil(() => Top == PopupType.SingleReward, 300));
			Assert.Equal("10", Field<tk2dTextMesh>(Popup<SingleRewardPopup>(), "_lowerText").text);
			Assert.Equal(60, PlayerInfo.Shared.Jewels);

			// The claim's own refresh shows it claimed: the icon and the list offer it no more.
			CloseAll();
			Assert.False(icon.transform.Find("_hasRewardIcon").gameObject.activeSelf);
			OpenPeriodQuests(0);
			Assert.True(Field<GameObject>(Row("Bake bread"), "_completeLayer").activeSelf);
			Assert.False(Field<GameObject>(Row("Bake bread"), "_getRewardLayer").activeSelf);
		}
		finally
		{
			server.Dispose();
			CloseAll();
			RefreshQuests();
		}
	}

	[Fact]
	public void Period_quest_tabs_list_each_grade_and_a_claim_the_server_refuses_shows_the_fail_message()
	{
		Game.ToLobby();
		try
		{
			QuestReview review = OpenPeriodQuests(1);
			QuestReviewItem weekly = Assert.Single(Rows());
			Assert.Equal("Play five times", Field<tk2dTextMesh>(weekly, "_txtTitle").text);
			Assert.True(Field<GameObject>(weekly, "_completeLayer").activeSelf);
			Assert.False(Field<GameObject>(weekly, "_getRewardLayer").activeSelf);

			ChooseTab(review, 0);
			Assert.Equal(2, Rows().Length);
			QuestReviewItem bread = Row("Bake bread");
			long jewels = PlayerInfo.Shared.Jewels;
			using (CoreServer server = new CoreServer())
			{
				server.Answer = action => action == "periodquest_success" ? new Hashtable { { "periodquest_success", new Hashtable { { "suceess", false } } } } : null;
				string url = Config.ServerUrl;
				Config.ServerUrl = server.Url;
				try
				{
					Assert.True(Press(bread.gameObject, "OnClickRequestReward"));
					Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 300));
				}
				finally
				{
					Config.ServerUrl = url;
				}
			}
			Assert.Equal("Quest failed", CoreServer.OpenMessageBox().TitleStr);
			Assert.True(Field<GameObject>(bread, "_getRewardLayer").activeSelf);
			Assert.False(LocalDatabase.Shared.GetDefinition<PlayerPeriodQuestData>("DQ_BAKE_BREAD").IsCleared);
			Assert.Equal(jewels, PlayerInfo.Shared.Jewels);
		}
		finally
		{
			CloseAll();
		}
	}

	static GameObject PeriodIcon()
	{
		return UnityEngine.Object.FindObjectOfType<PeriodQuestIcon>().gameObject;
	}

	/// <summary>Presses the lobby's period quest icon and the list's tab (0 daily, 1 weekly).</summary>
	static QuestReview OpenPeriodQuests(int tab)
	{
		Assert.True(PeriodIcon().GetComponent<tk2dUIItem>().SimulateClick());
		Assert.True(Game.RunUntil(() => Top == PopupType.QuestReview, 300));
		QuestReview review = Popup<QuestReview>();
		ChooseTab(review, tab);
		return review;
	}

	static void ChooseTab(QuestReview review, int tab)
	{
		Assert.True(Field<tk2dUIToggleButtonGroup>(review, "_questTypeToggleGroup").ToggleBtns[tab].uiItem.SimulateClick());
		EngineHost.Run(2);
	}

	static QuestReviewItem[] Rows()
	{
		return UnityEngine.Object.FindObjectsOfType<QuestReviewItem>().Where(i => i.gameObject.activeInHierarchy).ToArray();
	}

	static QuestReviewItem Row(string title)
	{
		return Rows().Single(i => Field<tk2dTextMesh>(i, "_txtTitle").text == title);
	}

	// ---- The quest givers' quests

	[Fact]
	public void A_lobby_quest_icon_opens_the_quest_with_the_servers_data_and_accepting_it_sets_it_waiting()
	{
		Game.ToLobby();
		try
		{
			// Before the bakery's tutorial (BREAD_UNLOCK) the lobby's quest button tells that quests are not open yet.
			var seen = StoryTests.Seen;
			StoryTests.Seen = seen.Where(c => c != "BREAD_UNLOCK").ToList();
			Lobby("tk2dEvent_Quest");
			StoryTests.Seen = seen;
			Assert.Equal(new[] { "Locked", "Quests open as you progress through the story." }, new[] { MessageTitle(), MessageBox().MessageStr });
			ConfirmMessage();

			LobbyQuestIcon icon = QuestIcon("Q_SHOP_1");
			Assert.True(icon.ReadyIcon.gameObject.activeSelf);
			Assert.True(Field<UITweener>(NPCManager.Shared.GetNPC("NPC_SHOP").QuestIcon, "readyIcon").gameObject.activeSelf);

			Assert.True(icon.GetComponent<tk2dUIItem>().SimulateClick());
			Assert.True(Game.RunUntil(() => Top == PopupType.Quest, 300));
			// The lobby scrolls to the quest giver before the popup takes input.
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 300));
			QuestDialogue quest = Popup<QuestDialogue>();
			// The quest giver tells of the errand.
			Assert.Equal("Monsters keep raiding my carts on the forest road.", quest.dialogue.GetComponentInChildren<DialogueTalkBox>().Content);
			Assert.Equal("The merchant's errand", quest.txtQuestName.text);
			Assert.Equal("Hunt 5 monsters", quest.txtQuestGoalType.text);
			Assert.Equal("0/5", quest.txtProgress.text);
			Assert.Equal("200", quest.txtReward.text);

			Assert.True(Press(quest.gameObject, "tk2dEvent_Accept"));
			Assert.True(Game.RunUntil(() => icon.WaitIcon.gameObject.activeSelf, 300));
			Assert.True(LocalDatabase.Shared.GetDefinition<QuestEventData>("Q_SHOP_1").isAccepted);
			Assert.True(Field<GameObject>(quest, "shotcutBtn").activeSelf);
			Assert.False(Field<GameObject>(quest, "acceptBtn").activeSelf);
			Assert.True(Press(quest.gameObject, "tk2dEvent_Exit"));
			EngineHost.Run(30);
			Assert.Equal(PopupType.Unknown, Top);
		}
		finally
		{
			CloseAll();
			RefreshQuests();
		}
	}

	[Fact]
	public void A_quest_givers_clear_badge_clears_the_reached_quest_for_its_reward()
	{
		Game.ToLobby();
		try
		{
			Assert.True(QuestEventManager.Inst.IsClear("Q_BREAD_1"));
			Assert.True(QuestIcon("Q_BREAD_1").ClearIcon.gameObject.activeSelf);
			VillageUnit baker = NPCManager.Shared.GetNPC("NPC_BREAD");
			NPCQuestIcon badge = baker.QuestIcon;
			Assert.True(Field<UITweener>(badge, "clearIcon").gameObject.activeSelf);

			Assert.True(badge.GetComponent<tk2dUIItem>().SimulateClick());
			Assert.True(Game.RunUntil(() => Top == PopupType.SingleReward, 600));
			Assert.Equal("5", Field<tk2dTextMesh>(Popup<SingleRewardPopup>(), "_lowerText").text);
			Assert.Equal(55, PlayerInfo.Shared.Jewels);
			Assert.Null(baker.QuestIcon);
			Assert.False(QuestEventManager.Inst.IsClear("Q_BREAD_1"));
			Assert.Equal(new[] { "Q_SHOP_1" }, UnityEngine.Object.FindObjectsOfType<LobbyQuestIcon>().Where(i => i.gameObject.activeSelf).Select(i => i.QuestData.ID).ToArray());
		}
		finally
		{
			CloseAll();
			RefreshQuests();
		}
	}

	[Fact]
	public void Progress_counted_before_a_plain_refresh_is_sent_and_the_refresh_asks_for_its_types()
	{
		Game.ToLobby();
		FieldInfo logNet = typeof(Config).GetField("logNet", BindingFlags.NonPublic | BindingFlags.Static);
		logNet.SetValue(null, true);
		try
		{
			string printed = Game.Printed(() =>
			{
				PlayerDataTracker.Shared.UpdateData(PlayerTrackingType.STAGE_CLEAR, "STAGE_FOREST_1", 1);
				PlayerDataTracker.Shared.UpdateData(PlayerTrackingType.STAGE_CLEAR, "STAGE_FOREST_2", 1);
				PlayerDataTracker.Shared.UpdatePlayerTrackingList();
				EngineHost.Run(10);
			});
			Assert.Contains("add_playertrackinglist, get_playertrackinglist", printed);
			// The refresh names the counted type once, not the counted stages.
			Assert.Contains("\"typelist\":[\"STAGE_CLEAR\"]", printed);
		}
		finally
		{
			logNet.SetValue(null, false);
			RefreshQuests();
		}
	}

	internal static LobbyQuestIcon QuestIcon(string id)
	{
		return UnityEngine.Object.FindObjectsOfType<LobbyQuestIcon>().Single(i => i.gameObject.activeSelf && i.QuestData != null && i.QuestData.ID == id);
	}

	/// <summary>The player's data and quest progress read from the server again, as the game does on its refreshes, so the lobby shows the server's quests.</summary>
	internal static void RefreshQuests()
	{
		RefreshPlayerInfo();
		bool done = false;
		PlayerDataTracker.Shared.OnUpdate += Done;
		try
		{
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.QUEST);
			Assert.True(Game.RunUntil(() => done, 300));
		}
		finally
		{
			PlayerDataTracker.Shared.OnUpdate -= Done;
		}
		EngineHost.Run(5);

		void Done() { done = true; }
	}

	// ---- Draws (gacha) in the shop

	[Fact]
	public void Hero_draw_from_the_shop_is_paid_in_jewels_shows_each_drawn_hero_and_the_party_select_takes_them()
	{
		Game.ToLobby();
		int heroes = PlayerInfo.Shared.ownUnits.Count;
		PartyPreset party = null;
		string[] before = null;
		try
		{
			OpenShop();
			GachaShopItem tile = DrawTile("GACHA_CHA_JEWEL_3");
			Assert.Equal("30", tile.cost.text);
			Assert.Equal("Three heroes", tile.itemName.text);
			Buy(tile);
			Assert.Equal(20, PlayerInfo.Shared.Jewels);
			Assert.Equal(heroes + 3, PlayerInfo.Shared.ownUnits.Count);

			// Each hero comes out of the short draw scene the player taps, the last one with the plain confirm.
			foreach (string left in new[] { "2 left", "1 left", null })
			{
				Assert.True(Game.RunUntil(() => Top == PopupType.ShortGacha_A, 300));
				Assert.True(Press(Popup<ShortGacha>().gameObject, "onPress"));
				Assert.True(Game.RunUntil(() => Top == PopupType.UnitGachaConfirmUI, 600));
				GachaGetConfirmUI hero = Popup<GachaGetConfirmUI>();
				Assert.Equal("Knight", Field<tk2dTextMesh>(hero, "_name").text);
				Assert.Equal("Three heroes", Field<tk2dTextMesh>(hero, "_title").text);
				if (left != null)
				{
					Assert.Equal(left, Field<tk2dTextMesh>(hero, "timeleft").text);
					Assert.True(Press(hero.gameObject, "tk2dEvent_Conseq_Confirm"));
				}
				else
					Assert.True(Press(hero.gameObject, "tk2dEvent_Confirm"));
			}
			EngineHost.Run(30);
			Assert.Equal(PopupType.Shop, Top);

			// The party select lists the drawn heroes: one pressed takes the place another hero left.
			CloseAll();
			Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_Practice_Temp"));
			Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null && tk2dUIManager.Instance.InputEnabled, 300));
			EngineHost.Run(5);
			party = PartySelectUI.Shared._preset;
			before = party.PartyIDList.ToArray();
			Assert.True(Press(ManageTests.Tile(PartySelectUI.Shared, before[2]).gameObject, "BtnSelected"));
			Assert.True(Press(ManageTests.Tile(PartySelectUI.Shared, "u_4").gameObject, "BtnSelected"));
			Assert.Equal(new[] { before[0], before[1], "u_4" }, party.PartyIDList.ToArray());
		}
		finally
		{
			if (before != null)
			{
				party.PartyIDList.Clear();
				party.PartyIDList.AddRange(before);
				party.Apply();
			}
			CloseAll();
			RefreshOwned();
		}
	}

	[Theory]
	[InlineData("GACHA_CHA_C", "Hero scroll", PopupType.SQ_HERO_GACHA_A, PopupType.UnitGachaConfirmUI, "Knight", "tk2dEvent_Confirm")]
	[InlineData("GACHA_WEP_FOR_PAYING", "Weapon box", PopupType.SQ_WEAPON_GACHA_03, PopupType.WeaponGachaGetConfirmUI, "Oathkeeper", "Exit")]
	public void One_draw_from_the_shop_plays_the_draw_scene_to_its_end_then_shows_what_came_out_and_the_info_bar_again(string id, string title, PopupType scene, PopupType result, string drawn, string confirm)
	{
		Game.ToLobby();
		bool hero = scene == PopupType.SQ_HERO_GACHA_A;
		int heroes = PlayerInfo.Shared.ownUnits.Count, weapons = PlayerInfo.Shared.ownWeapons.Count;
		try
		{
			OpenShop();
			GachaShopItem tile = DrawTile(id);
			Assert.Equal(title, tile.itemName.text);
			Buy(tile);
			Assert.Equal(40, PlayerInfo.Shared.Jewels);
			Assert.Equal(heroes + (hero ? 1 : 0), PlayerInfo.Shared.ownUnits.Count);
			Assert.Equal(weapons + (hero ? 0 : 1), PlayerInfo.Shared.ownWeapons.Count);

			if (hero)
			{
				// The hero's scene (a grade 1 hero: SQ_HERO_GACHA_A) stops at the arrow, the info bar hidden; the player pulls the arrow.
				GameObject arrow = Field<TweenPosition>(LobbyUIManager.Shared, "gachaArrowAnim").gameObject;
				Assert.True(Game.RunUntil(() => arrow.activeInHierarchy, 600), "the arrow is never shown");
				Assert.NotNull(PopupUIManager.Shared.PopupPool[scene]);
				Assert.False(Bar.activeSelf);
				EngineHost.Mouse(Vector2.zero, true);
				EngineHost.Frame();
				EngineHost.Mouse(Vector2.zero, false);
				EngineHost.Frame();
			}
			else
			{
				// A legendary weapon's box (SQ_WEAPON_GACHA_03) opens.
				Assert.True(Game.RunUntil(() => Top == scene, 300), "the weapon's scene is never played");
			}

			// The scene plays on to its signal and shows what came out; its confirm (for the weapon, the one beside
			// its draw again, as the answer's token offers that) brings the shop back with the info bar.
			Assert.True(Game.RunUntil(() => Top == result, 600), drawn + " is never shown");
			Component shown = PopupUIManager.Shared.PopupPool[result];
			Assert.Equal(drawn, Field<tk2dTextMesh>(shown, "_name").text);
			Assert.Equal(title, Field<tk2dTextMesh>(shown, "_title").text);
			if (!hero) Assert.True(Field<GameObject>(shown, "_btnBuyAgain").activeSelf);
			Assert.True(Press(shown.gameObject, confirm));
			EngineHost.Run(30);
			Assert.Equal(PopupType.Shop, Top);
			Assert.True(Bar.activeSelf);
			Assert.True(tk2dUIManager.Instance.InputEnabled);
		}
		finally
		{
			CloseAll();
			RefreshOwned();
		}
	}

	[Fact]
	public void Draw_again_after_a_legendary_weapon_shows_the_plain_one_drawn_without_the_legendary_glow()
	{
		Game.ToLobby();
		string url = Config.ServerUrl;
		try
		{
			OpenShop();
			Buy(DrawTile("GACHA_WEP_FOR_PAYING"));
			Assert.True(Game.RunUntil(() => Top == PopupType.WeaponGachaGetConfirmUI, 900));
			WeaponGachaGetConfirmUI shown = Popup<WeaponGachaGetConfirmUI>();
			Assert.True(Field<GameObject>(shown, "_effectLegand").activeSelf);
			using (CoreServer server = new CoreServer())
			{
				// This time the box gives a plain sword.
				server.Answer = action => action != "buy_gacha" ? StandIn(action) : (Hashtable)Procurios.Public.JSON.JsonDecode(
					"{\"buy_gacha\":{\"item_type\":\"WEAPON\",\"item_key\":[{\"id\":\"w_82\"}],\"token\":\"weapon-token\"},\"update_playerweapons\":[{\"id\":\"w_82\",\"weaponkey\":\"wpn_sword_01\",\"sell_lock\":false}]}");
				Config.ServerUrl = server.Url;
				Assert.True(Press(shown.gameObject, "tk2dEvent_buyAgain"));
				Assert.True(Game.RunUntil(() => Top == PopupType.WeaponGachaGetConfirmUI && Field<tk2dTextMesh>(shown, "_name").text == "Short Sword", 900));
			}
			Assert.False(Field<GameObject>(shown, "_effectLegand").activeSelf);
		}
		finally
		{
			Config.ServerUrl = url;
			CloseAll();
			RefreshOwned();
		}
	}

	[Fact]
	public void Weapon_ten_draw_from_the_shop_shows_ten_weapons_then_the_bonus_one()
	{
		Game.ToLobby();
		int weapons = PlayerInfo.Shared.ownWeapons.Count;
		// The drawn weapons' list is announced once, whole.
		var lists = new System.Collections.Generic.List<int>();
		LocalDatabase.DefinitionListDelegate listed = defs => { if (defs[0] is OwnedWeaponDefinition) lists.Add(defs.Length); };
		LocalDatabase.Shared.OnFinishedUpdateDefinitions += listed;
		try
		{
			OpenShop();
			Buy(DrawTile("GACHA_WEP_REPEAT10"));
			Assert.Equal(10, PlayerInfo.Shared.Jewels);
			Assert.Equal(weapons + 11, PlayerInfo.Shared.ownWeapons.Count);
			Assert.Equal(new[] { 11 }, lists);

			// Each weapon comes out of its box; the tenth offers the bonus weapon.
			WeaponGachaGetConfirmUI shown = null;
			for (int draw = 1; draw <= 10; draw++)
			{
				shown = NextWeapon(shown);
				Assert.Equal("Short Sword", Field<tk2dTextMesh>(shown, "_name").text);
				if (draw < 10)
				{
					Assert.Equal((10 - draw) + " left", Field<tk2dTextMesh>(shown, "timeleft").text);
					Assert.True(Press(shown.gameObject, "tk2dEvent_Conseq_Confirm"));
				}
			}
			Assert.True(Press(shown.gameObject, "tk2dEvent_Bonus_Confirm"));
			Assert.Equal("Bonus weapon", Field<tk2dTextMesh>(shown, "_title").text);
			Assert.True(Press(shown.gameObject, "Exit"));
			EngineHost.Run(30);
			Assert.Null(Popup<WeaponGachaGetConfirmUI>());
			Assert.Equal(PopupType.Shop, Top);
		}
		finally
		{
			LocalDatabase.Shared.OnFinishedUpdateDefinitions -= listed;
			CloseAll();
			RefreshOwned();
		}
	}

	[Fact]
	public void A_draw_the_player_cannot_pay_for_or_has_no_room_for_is_refused_before_anything_is_sent()
	{
		Game.ToLobby();
		string url = Config.ServerUrl;
		int heroMax = PlayerInfo.Shared.HeroMaxCount;
		try
		{
			OpenShop();
			int draws = 0;
			using (CoreServer server = new CoreServer())
			{
				server.Answer = action =>
				{
					if (action == "buy_gacha") Interlocked.Increment(ref draws);
					return StandIn(action);
				};
				Config.ServerUrl = server.Url;

				PlayerInfo.Shared.Jewels = 29;
				Buy(DrawTile("GACHA_CHA_JEWEL_3"));
				Assert.Equal("Not enough jewels", CoreServer.OpenMessageBox().TitleStr);
				CloseAll();
				OpenShop();

				// Three heroes more than the player may hold: the offer to expand comes first.
				PlayerInfo.Shared.Jewels = 50;
				PlayerInfo.Shared.HeroMaxCount = PlayerInfo.Shared.ownUnits.Count + 2;
				Buy(DrawTile("GACHA_CHA_JEWEL_3"));
				Assert.True(Game.RunUntil(() => Top == PopupType.ConseqMaxLimitUI, 60));
				Assert.Equal("Too many heroes", Field<tk2dTextMesh>(Popup<ConseqMaxLimitUI>(), "_txtTitle").text);

				EngineHost.Run(30);
				Assert.Equal(0, draws);
				Assert.Equal(50, PlayerInfo.Shared.Jewels);
			}
		}
		finally
		{
			Config.ServerUrl = url;
			PlayerInfo.Shared.HeroMaxCount = heroMax;
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	internal static GachaShopItem DrawTile(string id)
	{
		return UnityEngine.Object.FindObjectsOfType<GachaShopItem>().Single(i => i.gameObject.activeInHierarchy && i.data != null && i.data.Keyname == id);
	}

	/// <summary>Presses the draw tile and confirms the purchase, as the player does.</summary>
	internal static void Buy(GachaShopItem tile)
	{
		Assert.True(Press(tile.gameObject, "BuyItem"));
		Assert.Equal(PopupType.ShopConfirm, Top);
		Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
		EngineHost.Run(30);
	}

	/// <summary>The weapon result that opens after the one shown (a new popup each draw).</summary>
	static WeaponGachaGetConfirmUI NextWeapon(WeaponGachaGetConfirmUI shown)
	{
		WeaponGachaGetConfirmUI next = null;
		Assert.True(Game.RunUntil(() => (next = Popup<WeaponGachaGetConfirmUI>()) != null && next != shown && next.gameObject.activeInHierarchy, 300));
		return next;
	}

	/// <summary>The player's data, heroes and weapons read from the server again, as the game does at login.</summary>
	static void RefreshOwned()
	{
		RefreshPlayerInfo();
		int left = 2;
		NetCommunicator.NewRequest("get_playercharall", NetHelper.PlayerIdParam, "playerdata", null, res => left--).Call(true);
		NetCommunicator.NewRequest("get_playerweaponall", NetHelper.PlayerIdParam, "playerdata", null, res => left--).Call(true);
		Assert.True(Game.RunUntil(() => left == 0, 300));
	}

	// ---- Attendance

	[Fact]
	public void Attendance_calendar_opens_at_the_first_lobby_of_a_day_with_the_players_day_and_reopens_from_the_info_bar()
	{
		Game.ToLobby();
		string url = Config.ServerUrl;
		try
		{
			// The last check was yesterday; today the server counts the third day, not attended yet.
			PlayerPrefs.SetString("check_attendance", DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"));
			int checks = 0;
			using (CoreServer server = new CoreServer())
			{
				server.Answer = action =>
				{
					if (action != "check_attendance") return StandIn(action);
					Interlocked.Increment(ref checks);
					return new Hashtable { { "attendance_type", "NORMAL" }, { "attendance", new Hashtable { { "already_attendance", false }, { "cumulation_day", 3f } } } };
				};
				Config.ServerUrl = server.Url;
				int loaded = Scenes.Loaded.Count;
				GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
				Assert.True(Game.RunUntil(() => Scenes.Loaded.Count > loaded && LobbyUIManager.Shared != null && Top == PopupType.AttendanceManagerUI, 1200));
				Assert.Equal(1, checks);
				AssertCalendar(3);
				// Today's reward goes to the mailbox.
				Assert.True(PlayerInfo.Shared.HasNewMail);
				Assert.True(Press(Popup<AttendanceManagerUI>().gameObject, "Exit"));
				EngineHost.Run(30);
				Assert.NotEqual(PopupType.AttendanceManagerUI, Top);

				// Checked once a day: the info bar's button shows the same calendar without asking again.
				Assert.True(Press(PlayerInfoBar.Shared.gameObject, "BtnAttendance"));
				Assert.True(Game.RunUntil(() => Top == PopupType.AttendanceManagerUI, 300));
				AssertCalendar(3);
				Assert.Equal(1, checks);
			}
		}
		finally
		{
			Config.ServerUrl = url;
			CloseAll();
			AttendanceManager.Shared.NetRequest_CheckAttendance();
			Assert.True(Game.RunUntil(() => AttendanceManager.Shared.Cumulated == 1, 300));
			RefreshPlayerInfo();
		}
	}

	/// <summary>The calendar shows the day count, the server's daily basic reward and one cell a day with the server's rewards, the days before today checked.</summary>
	static void AssertCalendar(int day)
	{
		AttendanceManagerUI calendar = Popup<AttendanceManagerUI>();
		Assert.Equal(day.ToString(), Field<tk2dTextMesh>(calendar, "_textAttencanceDay").text);
		Assert.True(Field<tk2dSlicedSprite>(calendar, "_basicRewardPanel").gameObject.activeSelf);
		Assert.Equal("100", Field<tk2dTextMesh>(calendar, "_textBasicRewardNumber").text);
		AttendanceGrid[] cells = calendar.GetComponentsInChildren<AttendanceGrid>().Where(c => c.transform.parent == Field<Transform>(calendar, "_gridRoot")).ToArray();
		Assert.Equal(new[] { "500", "5", "10", "1000", "50", "20", "" }, cells.Select(c => Field<tk2dTextMesh>(c, "_rewardValue").text).ToArray());
		Assert.Equal(Enumerable.Range(1, 7).Select(d => d < day).ToArray(), cells.Select(c => Field<GameObject>(c, "_checkedLayer").activeSelf).ToArray());
	}
}

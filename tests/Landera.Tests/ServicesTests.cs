/*
 * Drives the running game as a player would and checks each lobby service reached from the info
 * bar, the lobby buttons and the screens they open. Each test starts with Game.ToLobby, presses
 * named handlers through Press, and waits on frames with Game.RunUntil or EngineHost.Run while
 * server answers arrive. It then reads popup state through Top, Popup and Field. All tests share
 * one Game and its singletons, such as PlayerInfo.Shared, PopupUIManager.Shared and
 * Config.ServerUrl, so each finally block closes popups and puts back what the test changed. Some
 * tests swap the server for a CoreServer whose Answer delegate changes single actions.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;
using static LobbyTests;

/// <summary>
/// The lobby's services reached from the player info bar: each job pressed through the items of the
/// bar and of the screens it opens, as a player does, with the server's answers and the player's data.
/// </summary>
[Collection("game")]
public class ServicesTests
{
	/// <summary>
	/// The one game the whole "game" collection shares, handed in by the xUnit collection fixture
	/// through the constructor; xUnit runs tests of one collection one after another, so no two
	/// tests touch the shared singletons at once.
	/// </summary>
	readonly Game _game;

	public ServicesTests(Game game) { _game = game; }

	// ---- Notices

	[Fact]
	public void Login_notices_open_in_turn_and_the_boot_goes_on_to_the_lobby_when_the_player_closes_them()
	{
		// Checks the notice sheet loaded at boot: two notices in this order, with the second one
		// carrying the image.
		Assert.Equal(new[] { "Maintenance", "Spring event" }, NoticeDefinition.NoticeList.Select(n => n.TxtTitle).ToArray());
		Assert.Equal("http://cdn.example/notice/event.png", NoticeDefinition.NoticeList[1].ImageUrl);
		// The boot log records every press and scene load, so the order of the three markers
		// proves that the text notice was closed first, then the image notice, and only then the
		// lobby scene loaded.
		string log = _game.BootLog;
		int text = log.IndexOf("[host] pressed the back button on SimpleMessageScrollBoxPopup");
		int image = log.IndexOf("[host] pressed ImageNoticeBox.tk2dEvent_Ok");
		int lobby = log.IndexOf("[host] scene loaded: UI_Home");
		// IndexOf gives -1 for a missing marker, so text >= 0 plus the rising positions require
		// all three to be present and in order; the log is the message, so a failure prints it.
		Assert.True(text >= 0 && image > text && lobby > image, log);
		// The image notice's picture came (a blank placeholder) before the player closed it.
		Assert.InRange(log.IndexOf("GET /notice/event.png 200"), 0, image);
		// Once both notices are closed none is left pending.
		Assert.False(RemoteDataLoader.Shared.HasNotice);
	}

	// ---- Profile

	[Fact]
	public void Profile_opens_from_the_info_bar_with_the_players_data()
	{
		Game.ToLobby();
		try
		{
			// Press returns false when the handler cannot be pressed, which is why every press is
			// wrapped in Assert.True.
			Assert.True(Press(Bar, "BtnUserInfo"));
			Assert.Equal(PopupType.UserInfoUI, Top);
			UserInfoUIManager info = Popup<UserInfoUIManager>();
			Assert.Equal("LV1", Field<tk2dTextMesh>(info, "_fontLevel").text);
			Assert.Equal(PlayerInfo.Shared.Golds.ToString(), Field<tk2dTextMesh>(info, "txtGold").text);
			Assert.Equal("30/30", Field<tk2dTextMesh>(info, "txtHeartCount").text);
			// The profile hides the bar's resource strip while it is open; it must come back after
			// Exit.
			Assert.False(PlayerInfoBar.Shared.resourceBar.gameObject.activeSelf);

			Assert.True(Press(info.gameObject, "Exit"));
			Assert.NotEqual(PopupType.UserInfoUI, Top);
			Assert.True(PlayerInfoBar.Shared.resourceBar.gameObject.activeSelf);
		}
		finally
		{
			// Runs even when an assert fails, so no popup stays open into the next test.
			CloseAll();
		}
	}

	// ---- Refills

	[Fact]
	public void Heart_refill_fills_the_hearts_for_jewels()
	{
		Game.ToLobby();
		try
		{
			// Four hearts is below the maximum of 30, so the refill is not refused as full; the
			// regen time is set to a full period along with the count.
			PlayerInfo.Shared.HeartsCount = 4;
			PlayerInfo.Shared.RemainTimeSec = GlobalSettingData.Shared.HeartRemainTime;
			Assert.True(Press(Bar, "OpenShop_Heart"));
			Assert.Equal(PopupType.ShopConfirm, Top);
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			// The refill waits for the server's answer; 30 is the same maximum the profile shows
			// as "30/30".
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.HeartsCount == 30));
			Assert.Equal(40, PlayerInfo.Shared.Jewels);
			Assert.Equal(PopupType.CommonMessage, Top);
		}
		finally
		{
			CloseAll();
			// RefreshPlayerInfo runs after every test that changes player values, so the hearts
			// and jewels set here do not carry into later tests.
			RefreshPlayerInfo();
		}
	}

	[Fact]
	public void Heart_refill_is_refused_when_the_hearts_are_full_or_the_jewels_too_few()
	{
		Game.ToLobby();
		try
		{
			// With the hearts left untouched they are full, so this first purchase is refused with
			// the maximum message.
			Assert.True(Press(Bar, "OpenShop_Heart"));
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			Assert.Equal(PopupType.CommonMessage, Top);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_MAX_TITLE"), MessageTitle());
			CloseAll();

			PlayerInfo.Shared.HeartsCount = 4;
			PlayerInfo.Shared.RemainTimeSec = GlobalSettingData.Shared.HeartRemainTime;
			// 5 jewels, with hearts below the maximum, so the second refusal must come from the
			// jewel count.
			PlayerInfo.Shared.Jewels = 5;
			Assert.True(Press(Bar, "OpenShop_Heart"));
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_NAME"), MessageTitle());
			// Gives any request 30 frames to land before checking that neither hearts nor jewels
			// moved.
			EngineHost.Run(30);
			Assert.Equal(4, PlayerInfo.Shared.HeartsCount);
			Assert.Equal(5, PlayerInfo.Shared.Jewels);
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	[Fact]
	public void Dungeon_key_refill_buys_keys_for_jewels_and_is_refused_with_full_keys()
	{
		Game.ToLobby();
		try
		{
			// The popup loads asynchronously, so the test waits up to 120 frames for it.
			OpenKeyPurchase();
			Assert.True(Game.RunUntil(() => Popup<DungeonKeyPurchase>() != null, 120));
			DungeonKeyPurchase keys = Popup<DungeonKeyPurchase>();
			// Two keys remain, which counts as full here: the first confirm is refused with the
			// maximum message.
			Assert.Equal("2", Field<tk2dTextMesh>(keys, "txtRemainCntNum").text);
			Assert.True(Press(keys.gameObject, "OnBtnConfirm"));
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_MAX_TITLE"), MessageTitle());
			CloseAll();

			// With no keys left the same purchase goes through, and the wait ends when the count
			// reaches 5.
			PlayerInfo.Shared.DungeonKeys = 0;
			OpenKeyPurchase();
			Assert.True(Game.RunUntil(() => Popup<DungeonKeyPurchase>() != null, 120));
			Assert.True(Press(Popup<DungeonKeyPurchase>().gameObject, "OnBtnConfirm"));
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.DungeonKeys == 5));
			Assert.Equal(40, PlayerInfo.Shared.Jewels);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_BUY_FIN_TITLE"), MessageTitle());
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	/// <summary>The key purchase, from the profile's key button (the bar shows keys only beside the dungeons).</summary>
	static void OpenKeyPurchase()
	{
		// The bar shows no key button in the lobby, so the purchase is reached through the
		// profile.
		Assert.True(Press(Bar, "BtnUserInfo"));
		Assert.True(Press(Popup<UserInfoUIManager>().gameObject, "BuyDungeonKey"));
	}

	// ---- Inventory expansion

	[Fact]
	public void Hero_slots_are_expanded_for_jewels_from_a_draw_with_no_room_and_refused_without_the_jewels()
	{
		Game.ToLobby();
		// Captured before the try so the finally can restore the slot maximum whatever happens.
		int heroMax = PlayerInfo.Shared.HeroMaxCount;
		try
		{
			// Jewels enough for the draw (30) but not for the expansion (40).
			PlayerInfo.Shared.Jewels = 35;
			// Two free slots and a three-hero draw: the draw cannot fit, which brings up the limit
			// screen with its expand offer.
			PlayerInfo.Shared.HeroMaxCount = PlayerInfo.Shared.ownUnits.Count + 2;
			OfferExpansion();
			PopIncreaseInventory confirm = Popup<PopIncreaseInventory>();
			// The expansion costs 40, more than the 35 set above, so the confirm ends in the jewel
			// message.
			Assert.Equal("40", confirm.txtPrice.text);
			Assert.True(Press(confirm.gameObject, "btn_ok_OnClickHandler"));
			Assert.Equal("Not enough jewels", MessageTitle());
			EngineHost.Run(30);
			// After 30 frames the maximum is still two above the owned heroes: nothing was bought.
			Assert.Equal(PlayerInfo.Shared.ownUnits.Count + 2, PlayerInfo.Shared.HeroMaxCount);
			CloseAll();

			PlayerInfo.Shared.Jewels = 50;
			OfferExpansion();
			Assert.True(Press(Popup<PopIncreaseInventory>().gameObject, "btn_ok_OnClickHandler"));
			// 50 jewels minus the 40 price leaves the 10 checked next, so the draw that met the
			// limit took none of the jewels.
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.HeroMaxCount == 55));
			Assert.Equal(10, PlayerInfo.Shared.Jewels);
			Assert.Equal(PopupType.CommonMessage, Top);
			Assert.Equal("More hero slots", MessageTitle());
		}
		finally
		{
			// Restores the captured maximum before RefreshPlayerInfo, since this test set it
			// directly.
			PlayerInfo.Shared.HeroMaxCount = heroMax;
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	/// <summary>Draws three heroes from the shop with no room for them and presses the expand offer.</summary>
	static void OfferExpansion()
	{
		Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_Shop"));
		// The shop is given up to 300 frames to open, then five more frames before its tiles are
		// used.
		Assert.True(Game.RunUntil(() => Top == PopupType.Shop, 300));
		EngineHost.Run(5);
		LobbyQuestTests.Buy(LobbyQuestTests.DrawTile("GACHA_CHA_JEWEL_3"));
		// The limit screen comes up after the draw, within 60 frames.
		Assert.True(Game.RunUntil(() => Top == PopupType.ConseqMaxLimitUI, 60));
		Assert.True(Press(Popup<ConseqMaxLimitUI>().gameObject, "Expand"));
		Assert.Equal(PopupType.IncreaseInventory, Top);
	}

	// ---- Event shop

	[Fact]
	public void Event_shop_of_the_running_event_sells_for_event_items_and_refuses_without_enough()
	{
		Game.ToLobby();
		try
		{
			// The event asks for level 2: its button shows once the player reaches it.
			Assert.False(PlayerInfoBar.Shared.eventItemShopBtn.activeSelf);
			PlayerInfo.Shared.Level = 2;
			Assert.True(Game.RunUntil(() => PlayerInfoBar.Shared.eventItemShopBtn.activeSelf, 30));
			// Reaching level 2 can open popups over the lobby, so they are closed before the bar
			// is pressed.
			CloseAll();
			Assert.True(Press(Bar, "BtnEventItemShop"));
			Assert.Equal(PopupType.EventChoiceShopUI, Top);
			EventChoiceShopUI shop = Popup<EventChoiceShopUI>();
			Assert.Equal("Spring event shop", Field<tk2dTextMesh>(shop, "_txtTitle").text);
			Assert.Equal("10", Field<tk2dTextMesh>(shop, "_txtEventItemsCnt").text);
			EventChoiceShopItem[] rows = shop.GetComponentsInChildren<EventChoiceShopItem>();
			// Rows follow the server's order: 5000 gold for 5 items, 100 jewels for 50.
			Assert.Equal(new[] { "5000 gold", "100 jewels" }, rows.Select(r => Field<tk2dTextMesh>(r, "_txtTitle").text).ToArray());
			Assert.Equal(new[] { "5", "50" }, rows.Select(r => Field<tk2dTextMesh>(r, "_txtPriceValue").text).ToArray());

			// 10 event items is less than the 50 this row costs, so the confirm is refused and the
			// count stays 10.
			Assert.True(Press(rows[1].gameObject, "tk2dEvent_OnClick"));
			Assert.Equal(PopupType.EventShopConfirmUI, Top);
			Assert.True(Press(Popup<EventShopConfirmUI>().gameObject, "OnClick_BtnOK"));
			Assert.Equal("Not enough event items", MessageTitle());
			// Closes the refusal message, leaving the shop open for the second purchase.
			PopupUIManager.Shared.ExitPopup();
			EngineHost.Run(30);
			Assert.Equal(10, PlayerInfo.Shared.EventItems);

			Assert.True(Press(rows[0].gameObject, "tk2dEvent_OnClick"));
			Assert.True(Press(Popup<EventShopConfirmUI>().gameObject, "OnClick_BtnOK"));
			// 10 items minus the price of 5 leaves 5, which the still-open shop then shows in its
			// count.
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.EventItems == 5));
			Assert.True(Game.RunUntil(() => Top == PopupType.CommonMessage));
			Assert.Equal("Purchase complete", MessageTitle());
			Assert.Equal("5", Field<tk2dTextMesh>(shop, "_txtEventItemsCnt").text);
		}
		finally
		{
			// The level goes back to 1 so the event shop button is hidden again for later tests.
			PlayerInfo.Shared.Level = 1;
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	// ---- Mail

	[Fact]
	public void Mail_receive_all_takes_the_plain_mails_and_then_has_nothing_to_receive()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_MailSelect"));
			Assert.True(Game.RunUntil(() => Top == PopupType.MailUI, 300));
			MailUIManager mail = Popup<MailUIManager>();
			// Receiving all fetches the plain mails; the wait ends on the reward popup.
			Assert.True(Press(mail.gameObject, "OnAcceptAll"));
			Assert.True(Game.RunUntil(() => Top == PopupType.MultiReward));
			// 1500 gold after the receive, and only the loot crate mail is still held locally.
			Assert.Equal(1500, PlayerInfo.Shared.Golds);
			Assert.Equal(new[] { "MAIL_LOOTCRATE" }, LocalDatabase.Shared.GetDefinitions<MailData>().Select(m => m.ID).ToArray());

			// The reward closes; only the loot crate is left, which is received one by one: receiving all sends nothing.
			Assert.True(Press(Popup<MultiRewardPopup>().gameObject, "Exit"));
			Assert.Equal(PopupType.MailUI, Top);
			// A second receive-all with only the loot crate left: after 60 frames the mail screen
			// is still on top and the gold unchanged.
			Assert.True(Press(mail.gameObject, "OnAcceptAll"));
			EngineHost.Run(60);
			Assert.Equal(PopupType.MailUI, Top);
			Assert.Equal(1500, PlayerInfo.Shared.Golds);
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	// ---- VIP

	[Fact]
	public void VIP_screen_shows_the_levels_of_the_servers_sheet_and_gives_a_reached_levels_reward_once()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Press(Bar, "tk2dEvent_VIP"));
			Assert.Equal(PopupType.VIPUI, Top);
			VIPUI vip = Popup<VIPUI>();
			// A new player: VIP level 0 with 0 of 100 exp.
			Assert.Equal("0", Field<tk2dTextMesh>(vip, "txtCurrentVipLevel").text);
			Assert.Equal("0/100", Field<tk2dTextMesh>(vip, "txtExp").text);
			// The screen opens on level 1's page, as the Prev press below returning to "VIP 1
			// benefits" shows.
			Assert.Equal(new[] { "Stage exp +5%" }, BenefitRows(vip));
			Assert.Equal("10", Field<VIPRewardItem[]>(vip, "rewardItems")[0].txtDesc.text);
			// Level 1 is not reached: its reward is locked.
			Assert.False(TryPress(vip.gameObject, "tk2dEvent_GetReward"));

			Assert.True(Press(vip.gameObject, "tk2dEvent_NextLevel"));
			Assert.Equal("VIP 2 benefits", Field<tk2dTextMesh>(vip, "txtBenefit").text);
			Assert.Equal(new[] { "Stage exp +10%", "Shop gold +5%" }, BenefitRows(vip));
			Assert.Equal("5000", Field<VIPRewardItem[]>(vip, "rewardItems")[1].txtDesc.text);
			Assert.True(Press(vip.gameObject, "tk2dEvent_PrevLevel"));
			Assert.Equal("VIP 1 benefits", Field<tk2dTextMesh>(vip, "txtBenefit").text);

			// The player reaches VIP 1: its reward is claimed once.
			PlayerInfo.Shared.VIPLevel = 1;
			// With VIPLevel set to 1 the same button now takes the press, and the server's answer
			// brings up a message.
			Assert.True(Press(vip.gameObject, "tk2dEvent_GetReward"));
			Assert.True(Game.RunUntil(() => Top == PopupType.CommonMessage));
			Assert.Contains(1, PlayerInfo.Shared.vipRecievedRewardList);
			// The claim is recorded in the received list and the button hides, so the reward
			// cannot be claimed twice.
			Assert.False(Field<GameObject>(vip, "goRewardBtn").activeSelf);
		}
		finally
		{
			// Put back to level 0 so later screens show a new player.
			PlayerInfo.Shared.VIPLevel = 0;
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	static string[] BenefitRows(VIPUI vip)
	{
		// Only rows whose own object is active are kept, so a page with fewer benefits does not
		// also list its hidden rows.
		return vip.GetComponentsInChildren<VIPBenefitDescItem>().Where(d => d.gameObject.activeSelf).Select(d => d.txtDesc.text).ToArray();
	}

	// ---- Attendance

	[Fact]
	public void Event_attendance_shows_the_servers_event_with_todays_mark_on_today_only()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Press(Bar, "BtnAttendanceEvent"));
			Assert.True(Game.RunUntil(() => Top == PopupType.AttendanceEventUI, 300));
			AttendanceEventUI calendar = Popup<AttendanceEventUI>();
			Assert.Equal("Spring attendance event", Field<tk2dTextMesh>(calendar, "_txtTitle").text);
			EngineHost.Run(30);
			// The period line, drawn by its stream without the pause marks, shown in full within a second.
			AlphaText period = Field<System.Collections.Generic.List<AlphaText>>(Field<AlphaTextStream>(calendar, "_txtSubTitle"), "_lines")[0];
			// A tuple compares the text and the shown flag in one assert; {0:d} is the short date
			// of the current culture.
			Assert.Equal((string.Format("Event period {0:d} ~ {1:d}", AttendanceEventManager.Shared.EventStartTime, AttendanceEventManager.Shared.EventEndTime), true), (period.Text, period.IsShown));
			// Only the first seven items are compared, as seven days.
			AttendanceEventItem[] days = Field<AttendanceEventItem[]>(calendar, "_items").Take(7).ToArray();
			Assert.Equal(Enumerable.Range(1, 7).Select(d => "Day " + d).ToArray(), days.Select(d => Field<tk2dTextMesh>(d, "_txtDay").text).ToArray());
			Assert.Equal("20", Field<tk2dTextMesh>(days[1], "_txtDescriptionNumeric").text);
			// Day 2 is today: days 1 and 2 are checked, the mark shows on them only, and only day 1 is done.
			Assert.Equal(new[] { true, true, false, false, false, false, false }, days.Select(d => d.IsChecked).ToArray());
			Assert.Equal(new[] { true, true, false, false, false, false, false }, days.Select(d => Field<tk2dSpriteAnimator>(d, "_aniCheck").gameObject.activeSelf).ToArray());
			Assert.Equal(new[] { true, false, false, false, false, false, false }, days.Select(d => d.IsAchieved).ToArray());
			Assert.True(Press(calendar.gameObject, "Exit"));
			Assert.NotEqual(PopupType.AttendanceEventUI, Top);
		}
		finally
		{
			CloseAll();
		}
	}

	[Fact]
	public void Event_attendance_after_a_return_to_the_title_asks_the_server_again_and_shows_the_whole_calendar()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Press(Bar, "BtnAttendanceEvent"));
			Assert.True(Game.RunUntil(() => Top == PopupType.AttendanceEventUI, 300));
			CloseAll();

			// A server error that sends the player back to the title: the login runs again, the notices are closed.
			int loaded = Scenes.Loaded.Count;
			ServerError.ExcuteHandler(ServerError.ErrorHandler.RETURN_TO_TITLE);
			// Notices reopen on every login, so the predicate closes them each frame; the wait
			// ends once the lobby scene and its manager are back, capped at 3000 frames.
			Assert.True(Game.RunUntil(() => { Program.CloseNotices(); return Scenes.Loaded.Count >= loaded + 4 && Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null; }, 3000));
			EngineHost.Run(30);

			Assert.True(Press(Bar, "BtnAttendanceEvent"));
			Assert.True(Game.RunUntil(() => Top == PopupType.AttendanceEventUI, 300));
			// After the second login the manager holds all seven days again, and every one of the
			// seven calendar items is filled.
			Assert.Equal(7, AttendanceEventManager.Shared.OrderedDataList.Count);
			Assert.Equal(7, Field<AttendanceEventItem[]>(Popup<AttendanceEventUI>(), "_items").Count(i => i != null));
		}
		finally
		{
			CloseAll();
		}
	}

	[Fact]
	public void New_and_returning_players_see_their_own_calendars_with_todays_mark_on_today_only()
	{
		Game.ToLobby();
		string url = Config.ServerUrl;
		try
		{
			// A local server whose Answer decides the reply per action; the using block stops it
			// before the finally restores the URL.
			using (CoreServer server = new CoreServer())
			{
				string type = "NEWBIE";
				// Every other action gets its usual answer; check_attendance reads type when it is
				// called, so setting type to "RETURN" below changes the next reply.
				server.Answer = action => action != "check_attendance" ? StandIn(action)
					: new Hashtable { { "attendance_type", type }, { "attendance", new Hashtable { { "already_attendance", false }, { "cumulation_day", 3f } } } };
				// Points the game at the local server; the finally puts the saved URL back.
				Config.ServerUrl = server.Url;

				AttendanceItem[] days = OpenCalendar(PopupType.AttendanceUINewUser);
				// Reward amounts of the new players' calendar, first six days.
				Assert.Equal(new[] { "2000", "10", "30", "100", "5000", "50" }, days.Take(6).Select(d => Field<tk2dTextMesh>(d, "_txtDescriptionNumeric").text).ToArray());
				Assert.Equal(new[] { true, true, true, false, false, false, false }, days.Select(d => d.IsChecked).ToArray());
				Assert.Equal(new[] { true, true, true, false, false, false, false }, days.Select(d => Field<tk2dSpriteAnimator>(d, "_aniCheck").gameObject.activeSelf).ToArray());
				Assert.Equal(new[] { true, true, false, false, false, false, false }, days.Select(d => d.IsAchieved).ToArray());
				CloseAll();

				// The same server now answers as a returning player, which opens the other
				// calendar popup.
				type = "RETURN";
				days = OpenCalendar(PopupType.AttendanceUIReturnUser);
				Assert.Equal(new[] { "20", "3000", "20" }, days.Take(3).Select(d => Field<tk2dTextMesh>(d, "_txtDescriptionNumeric").text).ToArray());
				Assert.Equal(new[] { true, true, true, false, false, false, false }, days.Select(d => d.IsChecked).ToArray());
			}
		}
		finally
		{
			Config.ServerUrl = url;
			CloseAll();
			// With the URL restored the attendance is asked again, and the wait holds until the
			// manager is back to the NORMAL type with seven days, so later tests see the usual
			// calendar.
			AttendanceManager.Shared.NetRequest_CheckAttendance();
			Assert.True(Game.RunUntil(() => AttendanceManager.Shared.Type == AttendanceManager.TYPE.NORMAL && AttendanceManager.Shared.OrderedDataList.Count == 7, 300));
		}
	}

	/// <summary>The info bar's attendance button on a new day: the server is asked and the player's calendar opens.</summary>
	static AttendanceItem[] OpenCalendar(PopupType calendar)
	{
		// Stores yesterday's UTC date as yyyy-MM-dd under check_attendance, so the press below
		// counts today as a new day and asks the server.
		PlayerPrefs.SetString("check_attendance", DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"));
		Assert.True(Press(Bar, "BtnAttendance"));
		Assert.True(Game.RunUntil(() => Top == calendar, 300));
		return Field<AttendanceItem[]>(Popup<AttendanceUI>(), "_items");
	}

	// ---- Level-up

	[Fact]
	public void Stage_fight_that_levels_a_new_player_shows_the_level_up_the_max_level_hero_and_then_the_level_reward_in_the_lobby()
	{
		Game.ToLobby();
		try
		{
			// A player created after the novice time who has reached stage 2, whose fight earns the exp of the next level;
			// a knight at its highest level (30, grade 1) takes the third place of the party.
			PlayerInfo.Shared.CreatedDateTime = DateTime.Now;
			// playableStageNumber 2 makes the stage select pick STAGE_FOREST_2, which WinStage
			// asserts.
			PlayerInfo.Shared.playableStageNumber = 2;
			BattleResultUIManager result = WinStage("STAGE_FOREST_2", "u_12", "u_61");
			// The fight gives 110 exp, enough for level 2.
			Assert.Equal(110, BattleResultData.Get().GainExpAmount);
			Assert.True(Press(result.gameObject, "BGClickEvent"));
			Assert.True(Game.RunUntil(() => Top == PopupType.UserLevelupInfoUI, 60));
			UserLevelupInfoUIManager levelUp = Popup<UserLevelupInfoUIManager>();
			// Level 1 to 2, and the heart maximum rises from 30 to 32.
			Assert.Equal(new[] { "LV1", "LV2", "30", "32" }, new[] { "_fontLevelPrev", "_fontLevelNext", "_fontMeatPrev", "_fontMeatNext" }.Select(f => Field<tk2dTextMesh>(levelUp, f).text).ToArray());
			Assert.Equal(2, PlayerInfo.Shared.Level);
			// The level 2 reward is kept pending in PlayerPrefs until the lobby gives it; it is
			// empty again after the message further on.
			Assert.Equal("NOVICE_REWARD_LV2", PlayerPrefs.GetString(LevelUpRewardUI._kPENDING_NOVICE_REWARD_KEY));
			Assert.True(Press(levelUp.gameObject, "Exit"));

			// Then the hero at its highest level, with the reward for it.
			Assert.True(Game.RunUntil(() => Top == PopupType.MaxLevelRewardUI, 60));
			MaxLevelRewardUI maxLevel = Popup<MaxLevelRewardUI>();
			Assert.Equal(new[] { "Knight", "LV30", "/30", "10" }, new[] { "_txtName", "_txtCurrentLevel", "_txtMaxLevel", "_txtRewardNumber" }.Select(f => Field<tk2dTextMesh>(maxLevel, f).text).ToArray());
			Assert.True(Press(maxLevel.gameObject, "Btn_Confirm"));
			Assert.NotEqual(PopupType.MaxLevelRewardUI, Top);

			// Back in the lobby the level rewards open on the reward of level 2, which is marked as received.
			Assert.True(Press(result.gameObject, "tk2dEvent_GoToLobby"));
			Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null && PopupUIManager.Shared.HasActivePopup, 900));
			// Level 2 also opens the running event's shop once a session, over the rewards: the player closes it.
			if (Top == PopupType.EventChoiceShopUI) Assert.True(Press(Popup<EventChoiceShopUI>().gameObject, "Exit"));
			Assert.Equal(PopupType.LevelUpRewardUI, Top);
			LevelUpRewardUI rewards = Popup<LevelUpRewardUI>();
			LevelUpRewardItem[] rows = rewards.GetComponentsInChildren<LevelUpRewardItem>();
			Assert.Equal(new[] { "NOVICE_REWARD_LV2", "NOVICE_REWARD_LV3" }, rows.Select(r => r.Definition.ID).ToArray());
			// Only the level 2 row shows its received mark; level 3 is listed but not reached.
			Assert.Equal(new[] { true, false }, rows.Select(r => Field<tk2dSpriteAnimator>(r, "_sprChecked").gameObject.activeSelf).ToArray());
			Assert.True(Game.RunUntil(() => Top == PopupType.CommonMessage, 60));
			Assert.Equal("Reward received", MessageTitle());
			Assert.Equal(string.Empty, PlayerPrefs.GetString(LevelUpRewardUI._kPENDING_NOVICE_REWARD_KEY));

			// Closed, they give way to the stage's episode reward, which the server names as given with the win: its title and three rewards.
			ConfirmMessage();
			// Keeps trying Exit on the rewards each frame until the episode reward is on top; the
			// message names the popup on top when it fails.
			Assert.True(Game.RunUntil(() => { if (Top == PopupType.LevelUpRewardUI) TryPress(rewards, "Exit"); return Top == PopupType.EpisodeBonusUI; }, 300), "on top: " + Top);
			EpisodeBonusUI bonus = Popup<EpisodeBonusUI>();
			// The title and the "name amount" of each item are joined into one sequence so one
			// assert checks them all.
			Assert.Equal(new[] { "Stage 1-2 Reward", "Jewels 30", "Gold 5000", "Hearts 10" }, new[] { bonus.titleText.text }.Concat(bonus.itemArray.Select(i => i.Name.text + " " + i.DescText.text)));
		}
		finally
		{
			// Cleared in case the test stopped before the lobby gave the reward.
			PlayerPrefs.DeleteKey(LevelUpRewardUI._kPENDING_NOVICE_REWARD_KEY);
			// The rewards refuse to close while their mark plays: one popup at a time, with frames between.
			for (int i = 0; i < 10 && PopupUIManager.Shared.HasActivePopup; i++)
			{
				PopupUIManager.Shared.ExitPopup();
				EngineHost.Run(5);
			}
			RefreshPlayerInfo();
			// The episode reward unclaimed again, as the shipped player holds it.
			PlayerInfo.ParseRewardedItem(StandIn("get_rewarded_item")["rewarded_items"]);
		}
	}

	/// <summary>From the lobby's stage button: the season, the stage select's stage (the furthest reached), the party (the heroes pressed in the list: out, then in), the start, the fight won.</summary>
	static BattleResultUIManager WinStage(string stage, params string[] pressed)
	{
		Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_StageSelect"));
		EngineHost.Run(5);
		// Takes the season item under the "content" parent; First throws if no such item exists.
		EpisodeSeasonSelectItem season = UnityEngine.Object.FindObjectsOfType<EpisodeSeasonSelectItem>().First(i => i.transform.parent.name == "content");
		Assert.True(Press(season.gameObject, "OnStartBtnClick"));
		EngineHost.Run(5);
		// The stage select must have picked the expected stage before Play is pressed.
		Assert.Equal(stage, StageSelectUIManager.stageID);
		Assert.True(Press(StageSelectUIManager.Shared.gameObject, "BtnPlay"));
		// Waits for the party screen and for tk2d input to be enabled, then five more frames
		// before pressing heroes.
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null && tk2dUIManager.Instance.InputEnabled, 300));
		EngineHost.Run(5);
		foreach (string key in pressed)
		{
			// Only active hero entries with the matching unit key are pressed; with two keys, each
			// press toggles that hero's place in the party.
			PartySelectUIUnitInfo hero = UnityEngine.Object.FindObjectsOfType<PartySelectUIUnitInfo>().First(i => i.gameObject.activeInHierarchy && i._unitDefinition != null && i._unitDefinition.key == key);
			Assert.True(Press(hero.gameObject, "BtnSelected"));
			EngineHost.Run(2);
		}
		Assert.True(Press(PartySelectUI.Shared.gameObject, "BtnStart"));
		Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));
		// The fight plays out on its own; up to 3000 frames are allowed for the result state.
		Assert.True(Game.RunUntil(() => BattleController.Shared != null && BattleController.Shared.CurrentState == BattleController.State.RESULT, 3000));
		Assert.True(BattleResultData.Get().isSucceed);
		BattleResultUIManager result = UnityEngine.Object.FindObjectOfType<BattleResultUIManager>();
		Assert.True(result.gameObject.activeSelf);
		return result;
	}

	// ---- Mail confirm

	[Fact]
	public void Buff_mail_is_confirmed_and_received_and_a_second_one_is_held_back_while_the_buff_runs()
	{
		Game.ToLobby();
		string url = Config.ServerUrl;
		try
		{
			using (CoreServer server = new CoreServer())
			{
				// The stand-in's mails and two attack boost mails; receiving one answers from the stand-in's file.
				server.Answer = action =>
				{
					// Every receive is answered from the MAIL_BUFF reply, which serves here since
					// the second mail is never received.
					if (action == "receive_mail") return StandIn("receive_mail/mailid=MAIL_BUFF");
					Hashtable answer = StandIn(action);
					if (action == "get_playermailall")
						foreach (string id in new[] { "MAIL_BUFF", "MAIL_BUFF_2" })
							((ArrayList)answer["playermails"]).Add(new Hashtable { { "id", id }, { "item_type", "ITEM_ABILITY_BUFF" }, { "mail_type", "SYSTEM" }, { "message", "TEXT_MAIL_GIFT" }, { "sender_name_display", "TEXT_MAIL_SENDER_GM" }, { "remain_seconds", 86400f }, { "item_amount", "BUFF_ATTACK_3" } });
					return answer;
				};
				Config.ServerUrl = server.Url;

				Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_MailSelect"));
				Assert.True(Game.RunUntil(() => Top == PopupType.MailUI, 300));
				EngineHost.Run(5);
				// Five frames let the mail list build its views before the buff mail is found.
				Assert.True(Press(BuffMail("MAIL_BUFF").gameObject, "OnClick"));
				Assert.Equal(PopupType.MailConfirmUI, Top);
				MailConfirmUI confirm = Popup<MailConfirmUI>();
				Assert.Equal("Attack boost", Field<tk2dTextMesh>(confirm, "_name").text);
				Assert.Equal("3 battles", Field<tk2dTextMesh>(confirm, "_itemvalue").text);
				Assert.True(Press(confirm.gameObject, "OnConfirm"));
				Assert.True(Game.RunUntil(() => Top == PopupType.SingleReward, 120));
				// Three battles of boost, matching "3 battles" on the confirm; the mail's view is
				// gone afterwards.
				Assert.Equal(3, PlayerInfo.Shared.BuffCount);
				Assert.Null(BuffMail("MAIL_BUFF"));

				// With the boost running, the second one asks first; the player cancels and keeps it.
				PopupUIManager.Shared.ExitPopup();
				Assert.Equal(PopupType.MailUI, Top);
				Assert.True(Press(BuffMail("MAIL_BUFF_2").gameObject, "OnClick"));
				Assert.Equal("A boost is running", MessageTitle());
				// Cancel is tapped on the open message box, so the second mail stays and the count
				// stays 3.
				Program.Tap(CoreServer.OpenMessageBox().BtnCancel);
				Assert.Equal(PopupType.MailUI, Top);
				Assert.NotNull(BuffMail("MAIL_BUFF_2"));
				Assert.Equal(3, PlayerInfo.Shared.BuffCount);
			}
		}
		finally
		{
			Config.ServerUrl = url;
			CloseAll();
			// The buff count is reset by hand and the locally held mails, including both buff
			// mails, are removed.
			PlayerInfo.Shared.BuffCount = 0;
			LocalDatabase.Shared.RemoveDefinitions<MailData>();
		}
	}

	static MailView BuffMail(string id)
	{
		// Reads the view's MailData through its stored field; FirstOrDefault gives null when no
		// active view shows that mail, which the receive test relies on.
		return UnityEngine.Object.FindObjectsOfType<MailView>().FirstOrDefault(v => v.gameObject.activeInHierarchy && Field<MailData>(v, "<Data>k__BackingField") != null && Field<MailData>(v, "<Data>k__BackingField").ID == id);
	}

	// ---- Credits

	[Fact]
	public void Credits_roll_from_the_settings_and_end_back_in_the_settings()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Press(Bar, "OpenSetting"));
			Assert.True(Game.RunUntil(() => Top == PopupType.Setting, 120));
			// The credits open as their own popup and then return to the settings on their own,
			// within 300 frames.
			Assert.True(Press(Popup<DetailSettingUIManager>().gameObject, "BtnCredit"));
			Assert.Equal(PopupType.SQ_CREDIT, Top);
			Assert.True(Game.RunUntil(() => Top == PopupType.Setting, 300));
		}
		finally
		{
			CloseAll();
		}
	}
}

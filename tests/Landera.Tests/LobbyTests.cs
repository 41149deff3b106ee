/*
 * Drives the lobby's screens on the one Game fixture shared by the "game" collection, so every
 * test starts with Game.ToLobby and closes its popups in a finally block, whether it passes or
 * fails. Buttons are pressed by handler name, the topmost popup is read through Top and Popup, and
 * private UI fields through Field, all imported from Game. Server answers arrive over frames, so
 * tests step the engine with Game.RunUntil or EngineHost.Run before they check. Tests that change
 * golds or jewels end with RefreshPlayerInfo, so the next test again starts from the server's
 * values: 1000 golds and 50 jewels, as the assertions below expect.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// The lobby's service screens, reached the way a player reaches them: the lobby button's event, the
/// screen it opens, the requests it sends and what the game does with the answers.
/// </summary>
[Collection("game")]
public class LobbyTests
{
	readonly Game _game;

	public LobbyTests(Game game) { _game = game; }

	// ---- Shop

	[Fact]
	public void Shop_opens_with_the_servers_goods()
	{
		Game.ToLobby();
		OpenShop();

		ShopItem gold = ShopTile("GOLD_1000");
		Assert.NotNull(gold);
		// The 1000-gold pack costs 10 jewels; the purchase test below takes 50 jewels down to 40.
		Assert.Equal("10", Field<tk2dTextMesh>(gold, "txtCost").text);

		CloseAll();
	}

	[Fact]
	public void Shop_buys_gold_for_jewels_as_the_server_answers_and_refuses_without_the_jewels()
	{
		Game.ToLobby();
		try
		{
			OpenShop();
			// 5 jewels is less than the price of 10, so confirming leads to a message box instead
			// of a purchase, and golds are still 1000 after 30 frames.
			PlayerInfo.Shared.Jewels = 5;
			Assert.True(Press(ShopTile("GOLD_1000").gameObject, "tk2dEvent_BuyItem"));
			Assert.Equal(PopupType.ShopConfirm, Top);
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			Assert.True(PopupType.CommonMessage == Top, Top.ToString());
			EngineHost.Run(30);
			Assert.Equal(1000, PlayerInfo.Shared.Golds);
			CloseAll();

			// With 50 jewels one purchase succeeds: golds go from 1000 to 2000 and jewels from 50
			// to 40, and the shop stays on top.
			PlayerInfo.Shared.Jewels = 50;
			OpenShop();
			Assert.True(Press(ShopTile("GOLD_1000").gameObject, "tk2dEvent_BuyItem"));
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.Golds == 2000));
			Assert.Equal(40, PlayerInfo.Shared.Jewels);
			Assert.Equal(PopupType.Shop, Top);
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	[Fact]
	public void Shop_in_app_purchase_answers_unpaid_and_grants_nothing()
	{
		Game.ToLobby();
		// The product goes into HSPPayment.TestProducts before the shop opens, so the store query
		// that the shop starts finds it.
		HSPPayment.TestProducts.Add(new GoogleProductInfo { mProductId = "a_jewel_100", mType = "inapp", mPrice = "0.99", mPriceAmountMicro = "990000", mCurrencyCode = "USD" });
		try
		{
			// The store's prices arrive after the shop opens; the player opens it again to see them.
			OpenShop();
			Assert.True(Game.RunUntil(() => Googlepriceinfo.GetProductInfoByItemid("a_jewel_100") != null, 60));
			CloseAll();
			OpenShop();
			ShopItem jewel = ShopTile("JEWEL_100");
			// The tile shows the store's currency code and price joined by a space, "USD" and
			// "0.99".
			Assert.Equal("USD 0.99", Field<tk2dTextMesh>(jewel, "txtCostIAP").text);

			// Remembers how many SDK calls were logged, so Skip(calls) checks only the calls made
			// by this press.
			int calls = SdkCalls.Log.Count;
			Assert.True(Press(jewel.gameObject, "tk2dEvent_BuyItem"));
			Assert.Contains("HSPPayment.Purchase(a_jewel_100)", SdkCalls.Log.Skip(calls));
			// Input turns back on when the purchase flow ends; jewels staying at 50 and no
			// HSPItemDelivery call show that an unpaid purchase grants nothing.
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 60));
			EngineHost.Run(30);
			Assert.Equal(50, PlayerInfo.Shared.Jewels);
			Assert.DoesNotContain(SdkCalls.Log.Skip(calls), c => c.StartsWith("HSPItemDelivery"));
		}
		finally
		{
			// The product is removed so later shop tests do not see it.
			HSPPayment.TestProducts.Clear();
			CloseAll();
		}
	}

	// ---- Mail

	[Fact]
	public void Mail_lists_the_servers_mails_and_receives_one()
	{
		Game.ToLobby();
		try
		{
			OpenMail();
			// Sorting the ids makes the check independent of the order the views are listed in.
			Assert.Equal(new[] { "MAIL_GOLD", "MAIL_LOOTCRATE" }, MailViews().Select(v => MailOf(v).ID).OrderBy(id => id).ToArray());
			MailView gold = MailViews().First(v => MailOf(v).ID == "MAIL_GOLD");
			Assert.Equal("500", Field<tk2dTextMesh>(gold, "_itemAmount").text);

			Assert.True(Press(gold.gameObject, "OnClick"));
			Assert.True(Game.RunUntil(() => Top == PopupType.MultiReward));
			// Receiving the 500-gold mail takes golds from 1000 to 1500 and removes the mail from
			// LocalDatabase and from the list.
			Assert.Equal(1500, PlayerInfo.Shared.Golds);
			Assert.Null(LocalDatabase.Shared.GetDefinition<MailData>("MAIL_GOLD"));
			Assert.Equal(new[] { "MAIL_LOOTCRATE" }, MailViews().Select(v => MailOf(v).ID).ToArray());
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	[Fact]
	public void Mail_loot_crate_of_jewels_shows_the_jewels_received()
	{
		Game.ToLobby();
		try
		{
			OpenMail();
			Assert.True(Press(MailViews().First(v => MailOf(v).ID == "MAIL_LOOTCRATE").gameObject, "OnClick"));
			Assert.True(Game.RunUntil(() => Top == PopupType.SingleReward, 120));
			// The crate's reward is 30 jewels, which the single-reward popup shows as "30" in its
			// lower text.
			Assert.Equal("30", Field<tk2dTextMesh>(Popup<SingleRewardPopup>(), "_lowerText").text);
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	static void OpenMail()
	{
		Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_MailSelect"));
		Assert.True(Game.RunUntil(() => Top == PopupType.MailUI, 300));
		EngineHost.Run(5);
	}

	static MailView[] MailViews()
	{
		// Only active views holding mail data count, so views that are hidden or not yet filled
		// are left out.
		return UnityEngine.Object.FindObjectsOfType<MailView>().Where(v => v.gameObject.activeInHierarchy && MailOf(v) != null).ToArray();
	}

	static MailData MailOf(MailView view)
	{
		// Reads the Data property through its backing field's name, the same way Field reads the
		// other private UI fields.
		return Field<MailData>(view, "<Data>k__BackingField");
	}

	// ---- Gypsy

	[Fact]
	public void Gypsy_opens_with_the_servers_goods_and_sells_one_for_gold()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_Gipsy"));
			Assert.True(Game.RunUntil(() => Top == PopupType.Gipsy, 300));
			GipsyView[] views = UnityEngine.Object.FindObjectsOfType<GipsyView>().Where(v => v.Data != null).ToArray();
			Assert.Equal(new[] { "GYPSI_HONOR", "GYPSI_TICKET" }, views.Select(v => v.Data.ID).OrderBy(id => id).ToArray());

			// Her greeting: a tap on it ends its typing.
			Dialogue talk = Popup<GipsyUIManager>().GetComponentInChildren<Dialogue>();
			DialogueTalkBox box = talk.GetComponentInChildren<DialogueTalkBox>();
			// A tap while the greeting is still typing shows it whole, so IsDone must be true
			// right after the press.
			Assert.True(Press(talk, "NextHandler") && box.IsDone);

			GipsyView honor = views.First(v => v.Data.ID == "GYPSI_HONOR");
			Assert.True(Press(honor.gameObject, "BuyItem"));
			Assert.Equal(PopupType.GipsyConfirmUI, Top);
			Assert.True(Press(Popup<GipsyConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			// The honor goods cost 200 golds: 1000 - 200 = 800.
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.Golds == 800));
			Assert.True(honor.Data.IsSold);
			Assert.Equal(PopupType.Gipsy, Top);
			// Her word on the sale, tapped through (the typing, then the line): her idle talk comes back.
			Assert.Equal("A fine choice! Use it well.", box.Content);
			// The first tap finishes typing the sale line and the second moves on, so the box then
			// holds one of her idle lines.
			Assert.True(Press(talk, "NextHandler") && Press(talk, "NextHandler"));
			Assert.Contains(box.Content, new[] { "Rare goods from far away lands! Take a look.", "Prices change with my mood. Bargain if you dare!" });
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	// ---- Settings

	[Fact]
	public void Settings_coupon_is_answered_by_the_server_and_an_unknown_code_is_refused()
	{
		Game.ToLobby();
		try
		{
			// The server refuses an unknown code: its message box, closed by its OK, and no jewels.
			EnterCoupon("nocode");
			Assert.True(Game.RunUntil(() => Top == PopupType.CommonMessage));
			SimpleMessageBoxPopup refusal = CoreServer.OpenMessageBox();
			Assert.Equal(new[] { "Wrong code", "This coupon code does not exist." }, new[] { refusal.TitleStr, refusal.MessageStr });
			Program.Tap(refusal.BtnSingleOk);
			Assert.True(Game.RunUntil(() => Top == PopupType.Setting, 60));
			// The refused code leaves jewels at 50; the valid "welcome" code then adds 10, giving
			// 60.
			Assert.Equal(50, PlayerInfo.Shared.Jewels);

			EnterCoupon("welcome");
			Assert.True(Game.RunUntil(() => Top == PopupType.CommonMessage));
			Assert.Equal(60, PlayerInfo.Shared.Jewels);
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	[Fact]
	public void Settings_google_mapping_is_logged_then_maps_the_guest_and_the_settings_show_the_google_account()
	{
		Game.ToLobby();
		try
		{
			DetailSettingUIManager settings = OpenSettings();
			long member = HSPCore.GetInstance().GetMemberNo();
			// Printed captures what the mapping writes while it runs, so the account-log request
			// and its success message can be checked.
			string printed = Game.Printed(() =>
			{
				Assert.True(Press(settings.gameObject, "BtnGooglePlus"));
				Assert.True(Game.RunUntil(() => Top == PopupType.CommonMessage, 300));
			});
			Assert.Contains("update_account_log", printed);
			Assert.Contains("acclog mapping success", printed);
			SimpleMessageBoxPopup box = Popup<SimpleMessageBoxPopup>();
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOOGLE_LOGIN_TITLE"), box.TitleStr);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOOGLE_LOGIN_DESC"), box.MessageStr);
			// Both texts must come from the locale table, not its fallback for a missing key.
			Assert.DoesNotContain(TextLocaleDefinition.NO_DATA_TEXT, new[] { box.TitleStr, box.MessageStr });
			Program.Tap(box.BtnSingleOk);
			Assert.True(Game.RunUntil(() => Top == PopupType.Setting, 60));

			Assert.True(LSHSPController.Shared.isGoogleAccount);
			// The member number is unchanged: the Google account is mapped onto the guest rather
			// than replacing it with a new member.
			Assert.Equal(member, HSPCore.GetInstance().GetMemberNo());
			Assert.Equal("GOOGLE", PlayerPrefs.GetString(LSHSPController.kLOCAL_LOGIN_TYPE_KEY));
			// The Google button now shows its sign-out sprite, and the loading overlay is gone.
			Assert.Equal("ui_pop_setting_btn_g+signout_unclick", Field<tk2dSprite>(settings, "Google_ButtonUP").CurrentSprite.name);
			Assert.False(ShotLoading.Shared.actived);
		}
		finally
		{
			CloseAll();
		}
	}

	/// <summary>Opens the coupon popup from the settings, types the code and confirms it.</summary>
	static void EnterCoupon(string code)
	{
		// The settings popup opens only when it is not already on top, so a second code can be
		// entered straight after the first.
		if (Top != PopupType.Setting) OpenSettings();
		Assert.True(Press(Popup<DetailSettingUIManager>().gameObject, "BtnCoupon"));
		Assert.Equal(PopupType.CouponUI, Top);
		CouponUI coupon = Popup<CouponUI>();
		// The code is written into the private input field, and two frames pass before the confirm
		// press.
		Field<tk2dUITextInput>(coupon, "textInput").Text = code;
		EngineHost.Run(2);
		Assert.True(Press(coupon.gameObject, "Btn_Confirm"));
	}

	// ---- Friends and bakery

	[Fact]
	public void Friends_open_with_the_players_invitation_from_the_server()
	{
		Game.ToLobby();
		try
		{
			Lobby("tk2dEvent_Friend");
			Assert.True(Game.RunUntil(() => Top == PopupType.Friend, 300));
			InviteManager invite = Popup<InviteManager>();
			// The invitation code is filled in once the server answers, so the test waits for it;
			// the progress text must start with "2/".
			Assert.True(Game.RunUntil(() => Field<tk2dTextMesh>(invite, "Mycode").text == "GUEST0001", 120));
			Assert.StartsWith("2/", Field<tk2dTextMesh>(invite, "txtprogress").text);
		}
		finally
		{
			CloseAll();
		}
	}

	[Fact]
	public void Bakery_opens_with_the_ovens_and_the_oven_state_from_the_server()
	{
		Game.ToLobby();
		try
		{
			Lobby("tk2dEvent_Bakery");
			Assert.True(Game.RunUntil(() => Top == PopupType.Bakery, 300));
			BakeryItem[] ovens = UnityEngine.Object.FindObjectsOfType<BakeryItem>().Where(i => i.gameObject.activeInHierarchy && i.Data != null).ToArray();
			Assert.Equal(new[] { "OVEN_2", "OVEN_SMALL" }, ovens.Select(i => i.Data.id).OrderBy(id => id).ToArray());
			// An empty BakingID means the server reports that nothing is baking.
			Assert.Equal(string.Empty, PlayerInfo.Shared.BakingID);
			// The baker greets the player in the dialogue the popup made: one of her lines, shown whole at a tap on it.
			Dialogue talk = Popup<BakeryUIManager>().GetComponentInChildren<Dialogue>();
			// Her greeting is one of three lines, chosen by the game, so the test accepts any of
			// them once a tap has shown it whole.
			Assert.True(Press(talk, "NextHandler") && talk.GetComponentInChildren<DialogueTalkBox>().IsDone);
			Assert.Contains(talk.GetComponentInChildren<DialogueTalkBox>().Content, new[] { "Fresh bread, straight from the oven!", "Bread makes heroes strong. Bake some with me!",
				"Have you seen this week's arena champions? The whole town talks of them." });
		}
		finally
		{
			CloseAll();
		}
	}

	// ---- helpers

	/// <summary>Presses the lobby's button that sends that event, as a player does.</summary>
	internal static void Lobby(string buttonEvent)
	{
		// The press's result is not asserted; callers check the popup that should follow instead.
		Press(LobbyUIManager.Shared, buttonEvent);
	}

	/// <summary>Reads the player's data from the server again, as the game does on its lobby refresh, so a test that changed it leaves the server's values.</summary>
	internal static void RefreshPlayerInfo()
	{
		bool done = false;
		// The callback sets done whatever the answer, so the wait below only proves that the
		// request completed, within 300 steps.
		NetCommunicator.NewRequest("get_playerinfo", NetHelper.PlayerIdParam, "get_playerinfo", null, delegate(NetCommunicator.Response res) { done = true; }).Call(true);
		Assert.True(Game.RunUntil(() => done, 300));
	}

	/// <summary>The shop's listed tile for the goods of that id, or null.</summary>
	static ShopItem ShopTile(string id)
	{
		// Tiles that are hidden or not yet initialized are skipped; FirstOrDefault gives null when
		// no tile has that key name.
		return UnityEngine.Object.FindObjectsOfType<ShopItem>().FirstOrDefault(
			i => i.gameObject.activeInHierarchy && i.IsSucceedInit && Field<ShopCategoryGoods>(i, "_data").Keyname == id);
	}
}

using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static LobbyTests;

/// <summary>
/// The lobby's services reached from the player info bar: each job pressed through the items of the
/// bar and of the screens it opens, as a player does, with the server's answers and the player's data.
/// </summary>
[Collection("game")]
public class ServicesTests
{
	readonly Game _game;

	public ServicesTests(Game game) { _game = game; }

	static GameObject Bar { get { return PlayerInfoBar.Shared.gameObject; } }

	// ---- Profile

	[Fact]
	public void Profile_opens_from_the_info_bar_with_the_players_data()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Press(Bar, "BtnUserInfo"));
			Assert.Equal(PopupType.UserInfoUI, Top);
			UserInfoUIManager info = Popup<UserInfoUIManager>();
			Assert.Equal("LV1", Field<tk2dTextMesh>(info, "_fontLevel").text);
			Assert.Equal(PlayerInfo.Shared.Golds.ToString(), Field<tk2dTextMesh>(info, "txtGold").text);
			Assert.Equal("30/30", Field<tk2dTextMesh>(info, "txtHeartCount").text);
			Assert.False(PlayerInfoBar.Shared.resourceBar.gameObject.activeSelf);

			Assert.True(Press(info.gameObject, "Exit"));
			Assert.NotEqual(PopupType.UserInfoUI, Top);
			Assert.True(PlayerInfoBar.Shared.resourceBar.gameObject.activeSelf);
		}
		finally
		{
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
			PlayerInfo.Shared.HeartsCount = 4;
			Assert.True(Press(Bar, "OpenShop_Heart"));
			Assert.Equal(PopupType.ShopConfirm, Top);
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.HeartsCount == 30));
			Assert.Equal(40, PlayerInfo.Shared.Jewels);
			Assert.Equal(PopupType.CommonMessage, Top);
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	[Fact]
	public void Heart_refill_is_refused_when_the_hearts_are_full_or_the_jewels_too_few()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Press(Bar, "OpenShop_Heart"));
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			Assert.Equal(PopupType.CommonMessage, Top);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MEAT_REFILL_MAX_TITLE"), MessageTitle());
			CloseAll();

			PlayerInfo.Shared.HeartsCount = 4;
			PlayerInfo.Shared.Jewels = 5;
			Assert.True(Press(Bar, "OpenShop_Heart"));
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_NAME"), MessageTitle());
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
			OpenKeyPurchase();
			Assert.True(Game.RunUntil(() => Popup<DungeonKeyPurchase>() != null, 120));
			DungeonKeyPurchase keys = Popup<DungeonKeyPurchase>();
			Assert.Equal("2", Field<tk2dTextMesh>(keys, "txtRemainCntNum").text);
			Assert.True(Press(keys.gameObject, "OnBtnConfirm"));
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_KEY_REFILL_MAX_TITLE"), MessageTitle());
			CloseAll();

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
		Assert.True(Press(Bar, "BtnUserInfo"));
		Assert.True(Press(Popup<UserInfoUIManager>().gameObject, "BuyDungeonKey"));
	}

	// ---- Inventory expansion

	[Fact]
	public void Hero_slots_are_expanded_for_jewels_from_a_draw_with_no_room_and_refused_without_the_jewels()
	{
		Game.ToLobby();
		int heroMax = PlayerInfo.Shared.HeroMaxCount;
		try
		{
			// Jewels enough for the draw (30) but not for the expansion (40).
			PlayerInfo.Shared.Jewels = 35;
			PlayerInfo.Shared.HeroMaxCount = PlayerInfo.Shared.ownUnits.Count + 2;
			OfferExpansion();
			PopIncreaseInventory confirm = Popup<PopIncreaseInventory>();
			Assert.Equal("40", confirm.txtPrice.text);
			Assert.True(Press(confirm.gameObject, "btn_ok_OnClickHandler"));
			Assert.Equal("Not enough jewels", MessageTitle());
			EngineHost.Run(30);
			Assert.Equal(PlayerInfo.Shared.ownUnits.Count + 2, PlayerInfo.Shared.HeroMaxCount);
			CloseAll();

			PlayerInfo.Shared.Jewels = 50;
			OfferExpansion();
			Assert.True(Press(Popup<PopIncreaseInventory>().gameObject, "btn_ok_OnClickHandler"));
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.HeroMaxCount == 55));
			Assert.Equal(10, PlayerInfo.Shared.Jewels);
			Assert.Equal(PopupType.CommonMessage, Top);
			Assert.Equal("More hero slots", MessageTitle());
		}
		finally
		{
			PlayerInfo.Shared.HeroMaxCount = heroMax;
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	/// <summary>Draws three heroes from the shop with no room for them and presses the expand offer.</summary>
	static void OfferExpansion()
	{
		Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_Shop"));
		Assert.True(Game.RunUntil(() => Top == PopupType.Shop, 300));
		EngineHost.Run(5);
		GachaShopItem tile = UnityEngine.Object.FindObjectsOfType<GachaShopItem>().Single(i => i.gameObject.activeInHierarchy && i.data != null && i.data.Keyname == "GACHA_CHA_JEWEL_3");
		Assert.True(Press(tile.gameObject, "BuyItem"));
		Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
		Assert.True(Game.RunUntil(() => Top == PopupType.ConseqMaxLimitUI, 60));
		Assert.True(Press(Popup<ConseqMaxLimitUI>().gameObject, "Expand"));
		Assert.Equal(PopupType.IncreaseInventory, Top);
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
			Assert.True(Press(mail.gameObject, "OnAcceptAll"));
			Assert.True(Game.RunUntil(() => Top == PopupType.MultiReward));
			Assert.Equal(1500, PlayerInfo.Shared.Golds);
			Assert.Equal(new[] { "MAIL_LOOTCRATE" }, LocalDatabase.Shared.GetDefinitions<MailData>().Select(m => m.ID).ToArray());

			// Only the loot crate is left, which is received one by one: receiving all sends nothing.
			PopupUIManager.Shared.ExitPopup();
			Assert.Equal(PopupType.MailUI, Top);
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

	// ---- helpers

	/// <summary>The title of the message box on top.</summary>
	static string MessageTitle()
	{
		SimpleMessageBoxPopup box = UnityEngine.Object.FindObjectsOfType<SimpleMessageBoxPopup>().LastOrDefault(p => p.gameObject.activeInHierarchy);
		Assert.NotNull(box);
		tk2dTextMesh title = Field<tk2dTextMesh>(box, "_txtTitle");
		return title.gameObject.activeSelf ? title.text : Field<DynamicText>(box, "_dTxtTitle").Text;
	}
}

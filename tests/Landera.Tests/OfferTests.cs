using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Game;
using static LobbyTests;

/// <summary>
/// The offers of the player info bar (the package offer, the mine sale, the promotion shop), each running
/// in the server's data: they open by themselves once at the first lobby entry (the host's boot closes
/// them as the player does), then the player opens each from its info bar button, sees the store's price
/// and buys it as an in-app purchase, which the billing stand-in answers unpaid.
/// </summary>
[Collection("game")]
public class OfferTests
{
	readonly Game _game;

	public OfferTests(Game game) { _game = game; }

	[Fact]
	public void Running_offers_open_by_themselves_once_at_the_first_lobby_entry_and_the_player_closes_them()
	{
		string log = _game.BootLog;
		int lobby = log.IndexOf("[host] scene loaded: UI_Home");
		Assert.True(lobby >= 0, log);
		foreach (string offer in new[] { "PackageCashPopup", "MineSaleEventUI", "PromotionShopUI" })
			Assert.True(log.IndexOf("[host] pressed " + offer + ".PlayCloseAnimation") > lobby, offer);
		// The starter package and the spring package each open by themselves.
		Assert.Equal(2, Regex.Matches(log, @"\[host\] pressed PackageCashPopup\.PlayCloseAnimation").Count);

		Game.ToLobby();
		EngineHost.Run(5);
		Assert.Null(Popup<PackageCashPopup>());
		Assert.Null(Popup<MineSaleEventUI>());
		Assert.Null(Popup<PromotionShopUI>());
		Assert.True(PlayerInfoBar.Shared.packageItem.activeSelf);
		Assert.True(PlayerInfoBar.Shared.mineSaleEventBtn.activeSelf);
		Assert.True(PlayerInfoBar.Shared.promotionShopBtn.activeSelf);
	}

	[Fact]
	public void Starter_package_from_its_button_shows_the_store_price_and_its_purchase_answers_unpaid()
	{
		Game.ToLobby();
		StoreLists("a_starter_pack1", "4.99", "4990000");
		try
		{
			Assert.True(Press(Bar, "BtnPackageItem"));
			Assert.Equal(PopupType.STARTER_PACK1, Top);
			PackageCashPopup offer = Popup<PackageCashPopup>();
			EngineHost.Run(1);
			// 60% off: the original price is the sale price over 0.4 (12.475 in single precision, shown 12.47).
			Assert.Equal("USD 4.99", Field<tk2dTextMesh[]>(offer, "txtPriceSale")[0].text);
			Assert.Equal("USD 12.47", Field<tk2dTextMesh>(offer, "txtPriceOrg").text);
			Assert.Matches(new Regex(@"^\d\d:\d\d:\d\d$"), Field<tk2dTextMesh>(offer, "txtRemainTime").text);

			BuyUnpaid(offer.gameObject, "a_starter_pack1");
			Assert.Same(offer, Popup<PackageCashPopup>());

			// The spring package runs too (the badge counts two): closing the starter package opens it.
			Assert.Equal("2", PlayerInfoBar.Shared.txtPackageItemCount.text);
			Assert.True(Press(offer.gameObject, "PlayCloseAnimation"));
			Assert.True(Game.RunUntil(() => Top == PopupType.CUSTOM_PACK, 120));
			PackageCashPopup custom = Popup<PackageCashPopup>();
			Assert.Equal("Spring package", Field<tk2dTextMesh>(custom, "_txtTitle").text);
			Assert.Equal("Jewels and hearts for the spring, for one day only.", Field<tk2dTextMesh>(custom, "_txtDescriptionSingle").text);

			Assert.True(Press(custom.gameObject, "PlayCloseAnimation"));
			Assert.True(Game.RunUntil(() => Popup<PackageCashPopup>() == null, 120));
		}
		finally
		{
			HSPPayment.TestProducts.Clear();
			CloseAll();
		}
	}

	[Fact]
	public void Mine_sale_from_its_button_shows_the_store_price_and_its_purchase_answers_unpaid()
	{
		Game.ToLobby();
		StoreLists("a_ore_sale", "1.99", "1990000");
		try
		{
			Assert.True(Press(Bar, "BtnMineSaleEvent"));
			Assert.Equal(PopupType.MineSaleEventUI, Top);
			MineSaleEventUI sale = Popup<MineSaleEventUI>();
			EngineHost.Run(1);
			// 50% off.
			Assert.Equal("USD 1.99", Field<tk2dTextMesh[]>(sale, "txtPriceSale")[0].text);
			Assert.Equal("USD 3.98", Field<tk2dTextMesh>(sale, "txtPriceOrg").text);
			Assert.Matches(new Regex(@"^\d\d:\d\d:\d\d$"), Field<tk2dTextMesh>(sale, "txtRemainTime").text);

			BuyUnpaid(sale.gameObject, "a_ore_sale");
			Assert.Same(sale, Popup<MineSaleEventUI>());
			Assert.NotNull(MineSaleEventData.EnabledEvent);

			Assert.True(Press(sale.gameObject, "PlayCloseAnimation"));
			Assert.True(Game.RunUntil(() => Popup<MineSaleEventUI>() == null, 120));
		}
		finally
		{
			HSPPayment.TestProducts.Clear();
			CloseAll();
		}
	}

	[Fact]
	public void Promotion_shop_from_its_button_lists_the_servers_products_and_their_purchase_answers_unpaid()
	{
		Game.ToLobby();
		StoreLists("a_promo_gold", "0.99", "990000");
		try
		{
			Assert.True(Press(Bar, "BtnPromotionShop"));
			Assert.True(Game.RunUntil(() => Top == PopupType.PromotionShopUI, 300));
			PromotionShopUI shop = Popup<PromotionShopUI>();
			Assert.Equal("Spring promotion", Field<tk2dTextMesh>(shop, "_txtTitle").text);
			// The sale's dates and the purchases left, as the promotion info gives them.
			AlphaTextStream description = Field<AlphaTextStream>(shop, "_alphaTextStreamDescription");
			Assert.Equal("On sale from 1/1 to 12/31, 1 per player (0/1)", Field<System.Collections.Generic.List<AlphaText>>(description, "_lines")[0].Text);
			Assert.False(Field<GameObject>(shop, "_sprLock").activeSelf);
			PromotionShopItem[] rows = shop.GetComponentsInChildren<PromotionShopItem>();
			Assert.Equal(new[] { "Gold chest", "Jewel chest" }, rows.Select(r => Field<tk2dTextMesh>(r, "txtName").text).ToArray());
			Assert.Equal(new[] { "Gold x50000" }, Lines(rows[0]));
			Assert.Equal(new[] { "Jewels x300", "Hearts x30" }, Lines(rows[1]));
			Assert.Equal("USD 0.99", Field<tk2dTextMesh>(rows[0], "txtPrice").text);

			BuyUnpaid(rows[0].gameObject, "a_promo_gold");
			Assert.Equal(0, PromotionShopManager.Shared.CurrentPurchaseCnt);
			Assert.False(Field<GameObject>(shop, "_sprLock").activeSelf);

			Assert.True(Press(shop.gameObject, "PlayCloseAnimation"));
			Assert.True(Game.RunUntil(() => Popup<PromotionShopUI>() == null, 120));
		}
		finally
		{
			HSPPayment.TestProducts.Clear();
			CloseAll();
		}
	}

	[Fact]
	public void A_product_locked_by_a_purchase_awaiting_delivery_is_not_bought_again_and_its_restore_finds_nothing()
	{
		Game.ToLobby();
		try
		{
			Assert.True(Press(Bar, "BtnPromotionShop"));
			Assert.True(Game.RunUntil(() => Top == PopupType.PromotionShopUI, 300));
			PromotionShopItem jewel = Popup<PromotionShopUI>().GetComponentsInChildren<PromotionShopItem>()[1];
			int calls = SdkCalls.Log.Count;
			Assert.True(Press(jewel.gameObject, "OnPurchaseBtnClick"));
			Assert.Equal("Purchase Locked", MessageTitle());
			Assert.DoesNotContain(SdkCalls.Log.Skip(calls), c => c.StartsWith("HSPPayment.Purchase"));

			Program.Tap(MessageBox().BtnSingleOk);
			Assert.Contains("HSPItemDelivery.RequestItemDelivery()", SdkCalls.Log.Skip(calls));
			Assert.True(Game.RunUntil(() => MessageTitle() == "Restore Failed", 60));
		}
		finally
		{
			CloseAll();
		}
	}

	[Fact]
	public void Special_box_from_the_shop_opens_after_its_scene_and_shows_the_gold_that_came_out()
	{
		Game.ToLobby();
		// The server names the box's rewards: gold or stat items.
		string actions = Path.Combine(AppContext.BaseDirectory, "data", "actions"), player = "playerid=" + HSPCore.GuestMemberNo + ".json";
		string[] files = { Path.Combine(actions, "get_specialshop", player), Path.Combine(actions, "get_special_gacha", player), Path.Combine(actions, "buy_special", player) };
		foreach (string file in files) Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(files[0], File.ReadAllText(Path.Combine(actions, "get_specialshop.json")).Replace("\"info\":", "\"gacha_id\": \"BOX\", \"info\":"));
		File.WriteAllText(files[1], "{\"specialgacha\": [{\"id\": \"BOX\", \"reward_type\": \"GOLD\"}, {\"id\": \"BOX\", \"reward_type\": \"ADDSTATITEM\"}]}");
		try
		{
			Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_Shop"));
			Assert.True(Game.RunUntil(() => SpecialTile() != null, 300));
			Assert.True(Press(SpecialTile().gameObject, "tk2dEvent_BuyItem"));
			Assert.Equal(PopupType.ShopConfirm, Top);
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			Assert.True(Game.RunUntil(() => Popup<ItemGachaGetConfirmUI>() != null, 300));
			ItemGachaGetConfirmUI box = Popup<ItemGachaGetConfirmUI>();
			Assert.Equal("Gold 5000", Field<tk2dTextMesh>(box, "_name").text);
			Assert.Equal(40, PlayerInfo.Shared.Jewels);
			Assert.Equal(6000, PlayerInfo.Shared.Golds);
			Assert.Equal("10", Field<tk2dTextMesh>(box, "_gemPrice").text);

			// Again: the box opens once more in its scene and the same result screen shows it.
			Assert.True(Press(box.gameObject, "tk2dEvent_buyAgain"));
			Assert.True(Game.RunUntil(() => Top == PopupType.SQ_WEAPON_GACHA_01, 300));
			Assert.True(Game.RunUntil(() => Top == PopupType.ItemGachaGetConfirmUI, 300));
			Assert.Same(box, Popup<ItemGachaGetConfirmUI>());
			Assert.Equal("Gold 5000", Field<tk2dTextMesh>(box, "_name").text);

			Assert.True(Press(box.gameObject, "Exit"));
			EngineHost.Run(5);
			Assert.Null(Popup<ItemGachaGetConfirmUI>());
			Assert.Equal(PopupType.Shop, Top);

			// The stat item bag full but able to grow: buying the box offers to expand that bag, and so does buying it
			// again from what came out of it (gold, a sword, a hero), bought with room in the bag.
			PlayerInfo.Shared.AddStatItemMaxCount = 3;
			Assert.True(Press(SpecialTile().gameObject, "tk2dEvent_BuyItem"));
			Assert.Equal("Stat Items Full", Field<tk2dTextMesh>(Popup<ConseqMaxLimitUI>(), "_txtTitle").text);
			foreach (PopupType result in new[] { PopupType.ItemGachaGetConfirmUI, PopupType.WeaponGachaGetConfirmUI, PopupType.UnitGachaConfirmUI })
			{
				CloseAll();
				PlayerInfo.Shared.AddStatItemMaxCount = 50;
				File.WriteAllText(files[2], "{\"buy_special\": {\"item_list\": [{\"reward_type\": " + (result == PopupType.ItemGachaGetConfirmUI ? "\"ITEM_GOLD\", \"item_list\": [5000]"
					: result == PopupType.WeaponGachaGetConfirmUI ? "\"ITEM_WEAPON\", \"item_list\": [\"w_1\"]" : "\"ITEM_HERO\", \"item_list\": [\"u_1\"]") + "}], \"token\": \"special-token\"}}");
				Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_Shop"));
				Assert.True(Game.RunUntil(() => SpecialTile() != null, 300));
				Assert.True(Press(SpecialTile().gameObject, "tk2dEvent_BuyItem"));
				Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
				if (result == PopupType.UnitGachaConfirmUI)
				{
					// The hero's scene stops at the arrow; the player pulls it.
					Assert.True(Game.RunUntil(() => Field<TweenPosition>(LobbyUIManager.Shared, "gachaArrowAnim").gameObject.activeInHierarchy, 600));
					EngineHost.Mouse(Vector2.zero, true);
					EngineHost.Frame();
					EngineHost.Mouse(Vector2.zero, false);
				}
				Assert.True(Game.RunUntil(() => Top == result, 900));
				PlayerInfo.Shared.AddStatItemMaxCount = 3;
				Assert.True(Press(PopupUIManager.Shared.PopupPool[result], "tk2dEvent_buyAgain"));
				Assert.Equal("Stat Items Full", Field<tk2dTextMesh>(Popup<ConseqMaxLimitUI>(), "_txtTitle").text);
			}
		}
		finally
		{
			foreach (string file in files) File.Delete(file);
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	[Fact]
	public void Special_box_is_refused_without_the_jewels()
	{
		Game.ToLobby();
		try
		{
			PlayerInfo.Shared.Jewels = 5;
			Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_Shop"));
			Assert.True(Game.RunUntil(() => SpecialTile() != null, 300));
			Assert.True(Press(SpecialTile().gameObject, "tk2dEvent_BuyItem"));
			Assert.True(Press(Popup<ShopConfirmUI>().gameObject, "btn_ok_OnClickHandler"));
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_NAME"), MessageTitle());
			EngineHost.Run(60);
			Assert.Null(Popup<ItemGachaGetConfirmUI>());
			Assert.Equal(5, PlayerInfo.Shared.Jewels);
		}
		finally
		{
			CloseAll();
			RefreshPlayerInfo();
		}
	}

	static ShopItem SpecialTile()
	{
		return UnityEngine.Object.FindObjectsOfType<ShopItem>().FirstOrDefault(
			i => i.gameObject.activeInHierarchy && i.IsSucceedInit && Field<ShopCategoryGoods>(i, "_data").Keyname == "SPECIAL_GOLD_BOX");
	}

	/// <summary>
	/// The store lists the product at that price in dollars; the shop, opened and closed, asks the store
	/// for the prices of the game's products, as the game does.
	/// </summary>
	static void StoreLists(string product, string price, string micros)
	{
		HSPPayment.TestProducts.Add(new GoogleProductInfo { mProductId = product, mType = "inapp", mPrice = price, mPriceAmountMicro = micros, mCurrencyCode = "USD" });
		Assert.True(Press(LobbyUIManager.Shared.gameObject, "tk2dEvent_Shop"));
		Assert.True(Game.RunUntil(() => Googlepriceinfo.GetProductInfoByItemid(product) != null, 60));
		CloseAll();
	}

	/// <summary>Presses the buy item: the store is asked for the product and answers unpaid; nothing is handed over.</summary>
	static void BuyUnpaid(GameObject view, string product)
	{
		long jewels = PlayerInfo.Shared.Jewels, golds = PlayerInfo.Shared.Golds;
		int calls = SdkCalls.Log.Count;
		Assert.True(Press(view, "OnPurchaseBtnClick"));
		Assert.Contains("HSPPayment.Purchase(" + product + ")", SdkCalls.Log.Skip(calls));
		Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 60));
		EngineHost.Run(30);
		Assert.DoesNotContain(SdkCalls.Log.Skip(calls), c => c.StartsWith("HSPItemDelivery"));
		Assert.Equal(jewels, PlayerInfo.Shared.Jewels);
		Assert.Equal(golds, PlayerInfo.Shared.Golds);
	}

	/// <summary>The contents lines shown on a promotion product.</summary>
	static string[] Lines(PromotionShopItem row)
	{
		return Field<PromotionShopItemInfo[]>(row, "itemInfos").Where(i => i.gameObject.activeSelf)
			.Select(i => Field<tk2dTextMesh>(i, "_txtDescription").text).ToArray();
	}
}

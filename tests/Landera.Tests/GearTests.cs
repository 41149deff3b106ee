using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// Heroes and gear reached from the lobby: party presets, hero training, grade-up and selling, weapons,
/// rings, costumes, collections and the hero board, each pressed through its views' items.
/// </summary>
[Collection("game")]
public class GearTests : ScreenTests
{
	readonly Game _game;

	public GearTests(Game game) { _game = game; }

	static WeaponManageUI OpenForge()
	{
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_WeaponManage");
		WeaponManageUI forge = Opened<WeaponManageUI>(PopupType.WeaponManageUI);
		// The forge keeps the tab and mode it was left in: the player turns it to the weapons in detail.
		Click(forge, "tk2dEvent_Weapon");
		Click(forge, "tk2dEvent_SetMode_Detail");
		return forge;
	}

	// ---- Party and presets

	static int Members(PartyPreset preset)
	{
		return preset.PartyIDList.Count(k => !string.IsNullOrEmpty(k));
	}

	[Fact]
	public void A_fourth_hero_in_a_named_party_shows_the_party_full_notice()
	{
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_UnitManage");
		PartyManageUIManager party = Opened<PartyManageUIManager>(PopupType.Party);
		Click(party, "OnOpenPreset");
		PresetEditorUI editor = Opened<PresetEditorUI>(PopupType.PresetEditorUI);
		PresetEditorPresetItem teamA = Shown<PresetEditorPresetItem>(editor).Single(p => p.PresetDef != null);

		// The player presses heroes not yet in the party until one is refused; the ones added are taken out again.
		List<string> added = new List<string>();
		bool refused = false;
		try
		{
			foreach (PresetEditorUnitItem hero in Shown<PresetEditorUnitItem>(editor).Where(u => u.UnitDef != null && !teamA.PresetDef.PartyIDList.Contains(u.UnitDef.key)).ToArray())
			{
				int before = Members(teamA.PresetDef);
				Click(hero, "BtnSelect");
				if (Members(teamA.PresetDef) == before)
				{
					refused = true;
					Assert.Equal(3, before);
					SimpleNotice notice = Object.FindObjectOfType<SimpleNotice>();
					Assert.NotNull(notice);
					Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PARTY_SELECT_FULL"), notice.GetComponentInChildren<tk2dTextMesh>().text);
					break;
				}
				added.Add(hero.UnitDef.key);
			}
		}
		finally
		{
			foreach (string key in added)
				Click(Shown<PresetEditorUnitItem>(editor).First(u => u.UnitDef != null && u.UnitDef.key == key), "BtnSelect");
		}
		Assert.True(refused);
		Assert.Equal("The party is full.", TextLocaleDefinition.GetCurrentLocaleText("TEXT_PARTY_SELECT_FULL"));
	}

	// ---- Heroes

	[Fact]
	public void Training_a_grade_one_knight_shows_no_step_to_train_and_the_veteran_knight_two()
	{
		// Grade 1 heroes have no training step the game prices; a grade 3 hero trains two steps.
		UnitInfo detail = OpenHeroDetail("u_1");
		Click(detail, "tk2dEvent_Trainning");
		UnitTrainUIManager training = Opened<UnitTrainUIManager>(PopupType.UnitTraining);
		Assert.EndsWith("0/0", training.txtTrainingStep.text);
		Assert.Equal("MAX", training.txtLevelMax.text);
		Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 60));
		Dispose();

		detail = OpenHeroDetail("u_31");
		Click(detail, "tk2dEvent_Trainning");
		training = Opened<UnitTrainUIManager>(PopupType.UnitTraining);
		Assert.EndsWith("/2", training.txtTrainingStep.text);
	}

	[Fact]
	public void Hero_lock_locks_the_unlocked_veteran_knight_and_unlocks_a_locked_knight()
	{
		foreach (string key in new[] { "u_31", "u_11" })
		{
			UnitInfo detail = OpenHeroDetail(key);
			bool before = PlayerInfo.Shared.ownUnits.First(u => u.key == key).sellLock;
			Assert.Equal(before, detail.IsLock);
			Click(detail, "tk2dEvent_Lock");
			Assert.True(Game.RunUntil(() => detail.IsLock != before, 300), key);
			Assert.Equal(!before, PlayerInfo.Shared.ownUnits.First(u => u.key == key).sellLock);
		}
	}

	[Fact]
	public void Hero_sell_asks_first_for_a_party_member_and_sells_a_picked_spare_hero_for_its_honor()
	{
		// A hero in the party is not sold at once: the in-party warning asks first.
		string member = PlayerInfo.Shared.party.First(u => u != null).key;
		UnitInfo detail = OpenHeroDetail(member);
		Click(detail, "tk2dEvent_SellUnit");
		UnitSellUI sell = Opened<UnitSellUI>(PopupType.UnitSellUI);
		Click(sell, "tk2dEvent_Sell");
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.CommonMessage, 60));
		Assert.Equal("This hero is in your party. Sell anyway?", PopupUIManager.Shared.PopupPool[PopupType.CommonMessage].GetComponent<SimpleMessageBoxPopup>().MessageStr);
		EngineHost.Run(30);
		Assert.Contains(PlayerInfo.Shared.ownUnits, u => u.key == member);
		Dispose();

		// A grade 1 hero at level 1 in no party sells for the sheet's 10 honor, shown after the farewell scene.
		string spare = new[] { "u_45", "u_44", "u_43", "u_42", "u_41" }.First(k => PlayerInfo.Shared.ownUnits.Any(u => u.key == k) && !PlayerInfo.Shared.CheckPartyMember(k) && !PlayerInfo.Shared.CheckPresetMember(k));
		detail = OpenHeroDetail(spare);
		Click(detail, "tk2dEvent_SellUnit");
		sell = Opened<UnitSellUI>(PopupType.UnitSellUI);
		Assert.Equal("10", sell.reward.text);
		Click(sell, "tk2dEvent_Sell");
		Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.All(u => u.key != spare), 300), spare);
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.SingleReward, 300));
		Assert.Contains("10", Shown<tk2dTextMesh>(PopupUIManager.Shared.PopupPool[PopupType.SingleReward]).Select(m => m.text));
	}

	[Fact]
	public void Grade_up_of_a_knight_below_its_top_level_is_refused_as_not_ready_not_as_past_the_grade_limit()
	{
		UnitInfo detail = OpenHeroDetail("u_11");
		Click(detail, "tk2dEvent_Upgrade");
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.CommonMessage, 60));
		Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UPGRADE_HERO_NOTREADY"), PopupUIManager.Shared.PopupPool[PopupType.CommonMessage].GetComponent<SimpleMessageBoxPopup>().MessageStr);
		Assert.False(PopupUIManager.Shared.PopupPool.ContainsKey(PopupType.UnitUpgradeUI) && PopupUIManager.Shared.PopupPool[PopupType.UnitUpgradeUI] != null);
	}

	[Fact]
	public void Grade_up_turns_the_picked_knight_and_recruit_into_veteran_knights_for_their_honor_once_the_player_has_it()
	{
		long honor = PlayerInfo.Shared.Honor;
		try
		{
			// Both heroes are at their top level: their tiles carry the grade-up label.
			AtLobby();
			Click(LobbyUIManager.Shared, "tk2dEvent_UnitManage");
			PartyManageUIManager party = Opened<PartyManageUIManager>(PopupType.Party);
			foreach (string key in new[] { "u_61", "u_62" })
				Assert.True(Shown<PartyLayoutItem>(party).Single(i => i.UnitDefinition != null && i.UnitDefinition.key == key).IsUpgradable, key);

			// A grade 1 hero costs the sheet's 100 honor: with 99 the confirm stays covered.
			PlayerInfo.Shared.Honor = 99;
			UnitInfo detail = OpenHeroDetail("u_61");
			Click(detail, "tk2dEvent_Upgrade");
			UnitUpgradeUI upgrade = Opened<UnitUpgradeUI>(PopupType.UnitUpgradeUI);
			Assert.Equal("100", upgrade.cost.text);
			Assert.True(upgrade.btnBlock.activeSelf);
			// A finger on the covered confirm stops at the cover: no grade-up is asked for.
			Program.Tap(upgrade.transform.Find("btnConfirm"));
			EngineHost.Run(30);
			Assert.Equal(PopupType.UnitUpgradeUI, PopupUIManager.Shared.GetTopActivePopupType());
			Dispose();

			// With 200 honor the knight, then the recruit, grade up; the knight's next hero is known, the recruit's is not.
			PlayerInfo.Shared.Honor = 200;
			foreach (string key in new[] { "u_61", "u_62" })
			{
				detail = OpenHeroDetail(key);
				Click(detail, "tk2dEvent_Upgrade");
				upgrade = Opened<UnitUpgradeUI>(PopupType.UnitUpgradeUI);
				Assert.False(upgrade.btnBlock.activeSelf);
				Assert.Equal(key == "u_61" ? "Veteran Knight" : "???", upgrade.upgradeUnitName.text);
				Program.Tap(upgrade.transform.Find("btnConfirm"));

				// The promotion scene plays in the lobby, then the result names the hero it became.
				UnitUpgradeConfirmUI result = Opened<UnitUpgradeConfirmUI>(PopupType.UnitUpgradeConfirmUI);
				Assert.Equal("Veteran Knight has graded up!", result.desc.text);
				Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 120));
				Click(result, "Exit");
				Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.First(u => u.key == key).characterKey == "cha_knight_3", 300), key);
				Assert.Equal(key == "u_61" ? 100 : 0, PlayerInfo.Shared.Honor);
				Assert.Equal("Veteran Knight", Text(detail, "txtUnitName"));
				Dispose();
			}

			// The knight made learns a rune: the lesson plays, the lobby takes input again and he keeps his own sword.
			AtLobby();
			Click(LobbyUIManager.Shared, "tk2dEvent_Rune");
			RuneUIController book = Opened<RuneUIController>(PopupType.Rune);
			Click(Shown<Rune_UnitView>(book).Single(v => v.Def.key == "u_61"), "OnClick");
			Rune_ItemView bash = Shown<Rune_ItemView>(book).Single(v => v.Def.Id == "WA_NORMAL_BASH_1");
			if (!bash.IsOn) Click(bash, "OnToggle");
			EngineHost.Run(60);
			Click(bash, "OnEquip");
			Opened<LearnRuneConfirmUI>(PopupType.LearnRuneConfirmUI);
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 120) && Rune("u_61") == "WA_NORMAL_BASH_1");
			Assert.Equal("w_61", PlayerInfo.Shared.ownUnits.First(u => u.key == "u_61").weaponKey);
		}
		finally
		{
			PlayerInfo.Shared.Honor = honor;
			// The server's heroes are fetched again: no other test finds the knights graded up or the rune learned.
			Dispose();
			FetchHeroesAgain();
		}
	}

	[Fact]
	public void Stat_stone_sale_sells_the_two_picked_stones_for_their_gold_and_is_covered_with_none_picked()
	{
		UnitInfo detail = OpenHeroDetail("u_31");
		Click(detail, "tk2dEvent_OverStat");
		UnitOverStatUI addStat = Opened<UnitOverStatUI>(PopupType.UnitOverStatUI);
		Click(addStat, "tk2dEvent_Sell");
		// Nothing picked: the sale's confirm is covered.
		Assert.True(addStat.transform.Find("_btnSellLockConfirm").gameObject.activeSelf);

		string[] stones = { "as_2", "as_3" };
		foreach (string key in stones)
			Click(Shown<UnitOverStatUIItem>(addStat).Single(i => i.ItemData != null && i.ItemData.GetDefinitionKeyName() == key), "tk2dEvent_BGBtn");
		// Each stone sells for the sheet's 5 gold.
		Assert.Equal("10", addStat.transform.Find("_txtSellCost").GetComponent<tk2dTextMesh>().text);
		Assert.False(addStat.transform.Find("_btnSellLockConfirm").gameObject.activeSelf);
		Click(addStat, "tk2dEvent_ConfirmSell");

		Assert.True(Game.RunUntil(() => stones.All(k => LocalDatabase.Shared.GetDefinition<AddStatItemData>(k) == null), 300));
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.SingleReward, 60));
		Assert.Contains("10", Shown<tk2dTextMesh>(PopupUIManager.Shared.PopupPool[PopupType.SingleReward]).Select(m => m.text));
		Assert.DoesNotContain(Shown<UnitOverStatUIItem>(addStat), i => i.ItemData != null && stones.Contains(i.ItemData.GetDefinitionKeyName()));
	}

	// ---- Weapons

	[Fact]
	public void Weapon_lock_locks_the_unlocked_sword_and_unlocks_the_locked_one_on_their_tiles()
	{
		WeaponManageUI forge = OpenForge();
		foreach (string key in new[] { "w_31", "w_1" })
		{
			WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == key);
			bool before = sword.IsLock;
			Click(sword, "tk2dEvent_OnSellLock");
			Assert.True(Game.RunUntil(() => sword.IsLock != before, 300), key);
			Assert.Equal(before ? "OFF" : "ON", Text(sword, "_sellLockText"));
			Assert.Equal(!before, PlayerInfo.Shared.ownWeapons.First(w => w.keyname == key).SellLock);
		}
	}

	[Fact]
	public void Weapon_sell_refuses_a_locked_sword_and_sells_the_picked_spare_for_its_gold()
	{
		WeaponManageUI forge = OpenForge();
		Click(forge, "tk2dEvent_SetMode_Sell");

		// A locked sword is not picked for sale, so the sell button opens nothing.
		WeaponUI_WeaponView locked = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == "w_21");
		Assert.True(locked.IsLock);
		Click(locked, "OnSelect");
		Assert.False(locked.IsOn);
		Click(forge, "tk2dEvent_Sell");
		EngineHost.Run(5);
		Assert.Equal(PopupType.WeaponManageUI, PopupUIManager.Shared.GetTopActivePopupType());

		WeaponUI_WeaponView spare = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == "w_51");
		// In sell mode the tile's detail buttons are hidden: equip, convert and the upgrade's lock take no press.
		Assert.DoesNotContain(new[] { "OnEquip", "OnRemodel", "tk2dEvent_OnUpgradeLock" }, m => TryPress(spare, m));
		Click(spare, "OnSelect");
		Assert.True(spare.IsOn);
		Click(forge, "tk2dEvent_Sell");
		WeaponSellUI sell = Opened<WeaponSellUI>(PopupType.WeaponSellUI);
		// A grade 1 sword sells for the sheet's 100 gold.
		Assert.Equal("100", sell.txtReward.text);
		Click(sell, "tk2dEvent_Sell");

		Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownWeapons.All(w => w.keyname != "w_51"), 300));
		Assert.DoesNotContain(Shown<WeaponUI_WeaponView>(forge), v => !v.IsIncrease && v.Def.keyname == "w_51");
		// The gold it brought shows over the forge.
		Assert.Contains("100", Shown<tk2dTextMesh>(PopupUIManager.Shared.PopupPool[PopupType.SingleReward]).Select(m => m.text));
		// The sale keeps the other swords, the sellsword's w_91 among them.
		Assert.Contains(PlayerInfo.Shared.ownWeapons, w => w.keyname == "w_91");
	}

	[Fact]
	public void Weapon_dismantle_leaves_out_a_locked_sword_and_breaks_two_picked_spares_down_to_iron()
	{
		WeaponManageUI forge = OpenForge();
		Click(forge, "tk2dEvent_SetMode_Dismantle");

		// A locked sword is not picked for dismantling.
		WeaponUI_WeaponView locked = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == "w_21");
		Click(locked, "OnSelect");
		Assert.False(locked.IsOn);

		string[] spares = { "w_45", "w_46" };
		string url = Config.ServerUrl;
		// First the server refuses: the popup closes and the two spares stay the player's, in the list.
		using (CoreServer server = new CoreServer())
		{
			server.Answer = action => action != "dismantle_playerweapon" ? StandIn(action) : CoreServer.Refusal();
			Config.ServerUrl = server.Url;
			try
			{
				foreach (string key in spares)
					Click(Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == key), "OnSelect");
				Click(forge, "tk2dEvent_Dismantle");
				Click(Opened<WeaponDismantleUI>(PopupType.WeaponDismantle), "tk2dEvent_OnConfirm");
				Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.WeaponManageUI, 300));
			}
			finally
			{
				Config.ServerUrl = url;
			}
		}
		Assert.Equal(2, PlayerInfo.Shared.ownWeapons.Count(w => spares.Contains(w.keyname)));
		Assert.Equal(2, Shown<WeaponUI_WeaponView>(forge).Count(v => !v.IsIncrease && spares.Contains(v.Def.keyname)));

		Click(forge, "tk2dEvent_SetMode_Dismantle");
		foreach (string key in spares)
			Click(Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == key), "OnSelect");
		Click(forge, "tk2dEvent_Dismantle");
		WeaponDismantleUI dismantle = Opened<WeaponDismantleUI>(PopupType.WeaponDismantle);
		Click(dismantle, "tk2dEvent_OnConfirm");

		// Two grade 1 swords give the sheet's 5 iron each, shown once the smith's scene signals.
		Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownWeapons.All(w => !spares.Contains(w.keyname)), 300));
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.MultiReward, 300));
		Assert.Contains("Iron x10", PopupUIManager.Shared.PopupPool[PopupType.MultiReward].GetComponentsInChildren<tk2dTextMesh>().Select(m => m.text));
		Assert.DoesNotContain(Shown<WeaponUI_WeaponView>(forge), v => !v.IsIncrease && spares.Contains(v.Def.keyname));
	}

	[Fact]
	public void Option_convert_rolls_the_picked_slot_of_two_swords_after_the_tapped_ok_and_is_refused_for_too_little_gold()
	{
		long gold = PlayerInfo.Shared.Golds;
		try
		{
			// One sword rolls its first slot to +4 attack, another its second to +6, past the option's top value of 5:
			// a great success.
			foreach (var pick in new[] { new { Weapon = "w_61", Slot = 1, Value = 4, Gold = 900L }, new { Weapon = "w_62", Slot = 2, Value = 6, Gold = 800L } })
			{
				WeaponManageUI forge = OpenForge();
				WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == pick.Weapon);
				Click(sword, "OnSelect");
				Click(sword, "OnRemodel");
				RemodelUI remodel = Opened<RemodelUI>(PopupType.RemodelUI);
				Transform slot = remodel.transform.Find("_remodelInfo" + pick.Slot);
				Click(slot.GetComponent<RemodelUIView>(), "OnRemodel");
				PayConvertWith("btnGold");
				Program.Tap(Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage).BtnOk);

				// The smith works the sword, then the result names the option rolled.
				ConfirmWithPortrait result = Opened<ConfirmWithPortrait>(PopupType.ConfirmWithPortrait);
				Assert.Equal("Attack +" + pick.Value, Text(result, "_result"));
				OwnedWeaponDefinition rolled = PlayerInfo.Shared.ownWeapons.First(w => w.keyname == pick.Weapon);
				Assert.Equal(pick.Value, (float)(pick.Slot == 1 ? rolled.Slot1Value : rolled.Slot2Value));
				Assert.Equal(pick.Gold, PlayerInfo.Shared.Golds);
				Click(result, "tk2dEvent_Confirm");
				// Back on the convert screen, the slot shows its new option.
				Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.RemodelUI, 60));
				Assert.Equal("Attack +" + pick.Value, slot.Find("_desc").GetComponent<MovingText>().Text);
				Dispose();
			}

			// A convert costs 100 gold: with 99 the game refuses before it asks.
			PlayerInfo.Shared.Golds = 99;
			WeaponManageUI forge2 = OpenForge();
			WeaponUI_WeaponView spare = Shown<WeaponUI_WeaponView>(forge2).First(v => !v.IsIncrease && v.Def.keyname == "w_61");
			Click(spare, "OnSelect");
			Click(spare, "OnRemodel");
			RemodelUI remodel2 = Opened<RemodelUI>(PopupType.RemodelUI);
			Click(remodel2.transform.Find("_remodelInfo3").GetComponent<RemodelUIView>(), "OnRemodel");
			PayConvertWith("btnGold");
			// The refusal shows in front; the gold-or-points popup closes, its convert screen back under the refusal.
			SimpleMessageBoxPopup refusal = PopupUIManager.Shared.PopupPool[PopupType.CommonMessage].GetComponent<SimpleMessageBoxPopup>();
			Assert.True(refusal.gameObject.activeSelf && refusal.IsFront);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOGOLD_DESC"), refusal.MessageStr);
			Assert.Null(PointConfirmUI.Shared);
			Assert.Equal("", PlayerInfo.Shared.ownWeapons.First(w => w.keyname == "w_61").Slot3ID);
		}
		finally
		{
			PlayerInfo.Shared.Golds = gold;
		}
	}

	[Fact]
	public void Convert_option_list_shows_the_attack_option_with_its_range_and_the_level_it_unlocks_at()
	{
		WeaponManageUI forge = OpenForge();
		WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == "w_63");
		Click(sword, "OnSelect");
		Click(sword, "OnRemodel");
		Click(Opened<RemodelUI>(PopupType.RemodelUI), "OnRemodelInfo");
		RemodelInfoUI list = Opened<RemodelInfoUI>(PopupType.RemodelInfoUI);
		RemodelInfoView option = list.transform.Find("_attackScrollArea").GetComponentsInChildren<RemodelInfoView>().Single();
		Assert.Equal("Attack +1 to +5", option._desc.text);
		Assert.Equal("LV0", option._condition.text);
		Assert.False(option._lock.activeSelf);
		Assert.Empty(list.transform.Find("_deffenceScrollArea").GetComponentsInChildren<RemodelInfoView>());
	}

	/// <summary>The convert screen of the sword picked, at the cost reset of one of its slots.</summary>
	static WeaponInitUI OpenCostReset(string weapon, int slot, out Transform slotView)
	{
		WeaponManageUI forge = OpenForge();
		WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == weapon);
		Click(sword, "OnSelect");
		Click(sword, "OnRemodel");
		slotView = Opened<RemodelUI>(PopupType.RemodelUI).transform.Find("_remodelInfo" + slot);
		Assert.Equal("200", Text(slotView, "_cost"));
		Click(slotView.GetComponent<RemodelUIView>(), "OnReset");
		WeaponInitUI reset = Opened<WeaponInitUI>(PopupType.WeaponInitUI);
		Assert.Equal("100", Text(reset, "_after"));
		return reset;
	}

	[Fact]
	public void Convert_cost_reset_brings_the_capped_slot_of_two_swords_back_to_its_first_price_and_is_refused_for_too_few_jewels()
	{
		Transform slot;
		long jewels = PlayerInfo.Shared.Jewels;
		try
		{
			// Twenty jewels reset a capped slot: with 19 the game refuses before it asks the server.
			PlayerInfo.Shared.Jewels = 19;
			Click(OpenCostReset("w_63", 1, out slot), "OnConfirm");
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_DESC"), Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage).MessageStr);
			Dispose();
		}
		finally
		{
			PlayerInfo.Shared.Jewels = jewels;
		}

		foreach (var pick in new[] { new { Weapon = "w_63", Slot = 1, Jewels = 30L }, new { Weapon = "w_64", Slot = 2, Jewels = 10L } })
		{
			Click(OpenCostReset(pick.Weapon, pick.Slot, out slot), "OnConfirm");

			// The smith reworks the slot; the result names the slot, and back on the convert screen the slot costs its
			// first price again and offers no reset.
			ConfirmWithPortrait result = Opened<ConfirmWithPortrait>(PopupType.ConfirmWithPortrait);
			Assert.Equal("Attack option: convert cost reset", Text(result, "_result"));
			Assert.Equal(pick.Jewels, PlayerInfo.Shared.Jewels);
			Click(result, "tk2dEvent_Confirm");
			Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.RemodelUI, 60));
			Assert.Equal("100", Text(slot, "_cost"));
			Assert.False(slot.Find("_weaponConvertCostReset").gameObject.activeSelf);
			Dispose();
		}
	}

	[Fact]
	public void Option_kind_reset_gives_the_two_picked_legendary_swords_new_option_kinds_for_hammers_once_the_player_has_them()
	{
		long hammers = PlayerInfo.Shared.Hammer;
		try
		{
			// A grade 4 weapon's reset costs 2 hammers: with 1 the reset button is locked.
			foreach (var pick in new[] { new { Weapon = "w_67", Hammers = 1L, Kinds = "" }, new { Weapon = "w_67", Hammers = 4L, Kinds = "Utility option / Attack option" }, new { Weapon = "w_68", Hammers = 2L, Kinds = "Attack option / Attack option" } })
			{
				PlayerInfo.Shared.Hammer = pick.Hammers;
				WeaponManageUI forge = OpenForge();
				WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == pick.Weapon);
				Click(sword, "OnSelect");
				Click(sword, "OnRemodel");
				Click(Opened<RemodelUI>(PopupType.RemodelUI), "OnReset");
				WeaponOptionResetUI reset = Opened<WeaponOptionResetUI>(PopupType.WeaponOptionReset);
				if (pick.Kinds == "")
				{
					Assert.False(reset.transform.Find("_btnHammer").gameObject.activeSelf);
					Assert.True(reset.transform.Find("_btnHammer_Lock").gameObject.activeSelf);
					Assert.False(TryPress(reset, "tk2dEvent_OnWeaponOptionReset"));
					Dispose();
					continue;
				}
				Assert.Equal("2", Text(reset, "_costHammer"));
				Click(reset, "tk2dEvent_OnWeaponOptionReset");

				// The smith reforges the slots; the result names their new kinds.
				ConfirmWithPortrait result = Opened<ConfirmWithPortrait>(PopupType.ConfirmWithPortrait);
				Assert.Equal(pick.Kinds, Text(result, "_result"));
				Assert.Equal(pick.Hammers - 2, PlayerInfo.Shared.Hammer);
				Click(result, "tk2dEvent_Confirm");
				Dispose();
			}
		}
		finally
		{
			PlayerInfo.Shared.Hammer = hammers;
		}
	}

	static WeaponUpgradeUI OpenWeaponUpgrade(string weapon)
	{
		WeaponManageUI forge = OpenForge();
		WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == weapon);
		Click(sword, "OnSelect");
		Click(sword, "OnUpgrade");
		return Opened<WeaponUpgradeUI>(PopupType.WeaponUpgrade);
	}

	[Fact]
	public void Weapon_upgrade_forges_the_legendary_sword_into_its_next_grade_the_ancient_sword_into_a_grade_four_one_retried_for_points_and_a_normal_swords_lock_tells_it_is_not_yet_upgradable()
	{
		long gold = PlayerInfo.Shared.Golds, iron = PlayerInfo.Shared.Iron, point = PlayerInfo.Shared.Point;
		try
		{
			PlayerInfo.Shared.Golds = 1000;
			// With too little iron the lock over the confirm stops a tap: nothing is sent.
			PlayerInfo.Shared.Iron = 0;
			Assert.DoesNotContain("weapon_upgrade", Printed(() => { Program.Tap(OpenWeaponUpgrade("w_67").transform.Find("btn_tk2dEvent_OnConfirm")); EngineHost.Run(30); }));
			Dispose();
			PlayerInfo.Shared.Iron = 20;

			// The grade 4 legendary sword (500 gold, 20 iron): the smith's scene, then the result names the sword it became.
			WeaponUpgradeUI upgrade = OpenWeaponUpgrade("w_67");
			Assert.Equal(new[] { 4, 5 }, new[] { "_prevWeaponGrade", "_newWeaponGrade" }.Select(g => Field<StarSetting>(upgrade, g).GetComponentsInChildren<tk2dSprite>(true).Count(s => s.gameObject.activeSelf)).ToArray());
			Program.Tap(upgrade.transform.Find("btn_tk2dEvent_OnConfirm"));
			ConfirmWithPortrait result = Opened<ConfirmWithPortrait>(PopupType.ConfirmWithPortrait);
			Assert.Equal("Oathkeeper+", Text(result, "_name"));
			Assert.Equal("wpn_sword_L2", PlayerInfo.Shared.ownWeapons.First(w => w.keyname == "w_67").weaponDefinition.keyname);
			Assert.Equal(500, PlayerInfo.Shared.Golds);
			Assert.Equal(0, PlayerInfo.Shared.Iron);
			Click(result, "tk2dEvent_Confirm");
			Dispose();

			// The ancient sword (grade 3, 400 gold, 30 iron) becomes a random grade 4 weapon, here the legendary sword with
			// its slots' kinds; the result offers a retry for 10 points, which the player, holding none, is refused before
			// anything is sent; with 10 the smith forges again and the result is a new grade 4 sword, with other kinds.
			PlayerInfo.Shared.Golds = 1000;
			PlayerInfo.Shared.Iron = 30;
			upgrade = OpenWeaponUpgrade("w_70");
			Assert.Equal(new[] { 3, 4 }, new[] { "_prevWeaponGrade", "_newWeaponGrade" }.Select(g => Field<StarSetting>(upgrade, g).GetComponentsInChildren<tk2dSprite>(true).Count(s => s.gameObject.activeSelf)).ToArray());
			Click(upgrade, "tk2dEvent_OnConfirm");
			WeaponUpgradeConfirmUI confirm = Opened<WeaponUpgradeConfirmUI>(PopupType.WeaponUpgradeConfirmUI);
			Assert.Equal(new[] { "Oathkeeper", "Made for Knight", "Attack option / Defense option", "10" }, new[] { confirm.unitName.text, confirm.desc.text, confirm.weaponSlotType.text, Field<tk2dTextMesh>(confirm, "_txtPrice").text });
			Assert.Equal(600, PlayerInfo.Shared.Golds);
			Assert.Equal(0, PlayerInfo.Shared.Iron);
			Assert.Equal(0, PlayerInfo.Shared.Point);
			Click(confirm, "tkd2Event_Retry");
			SimpleMessageBoxPopup refusal = Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPOINT_ERROR_DESC"), refusal.MessageStr);
			Program.Tap(refusal.BtnSingleOk);
			Assert.Equal("Attack option / Defense option", confirm.weaponSlotType.text);
			PlayerInfo.Shared.Point = 10;
			Click(confirm, "tkd2Event_Retry");
			Assert.True(Game.RunUntil(() => confirm.weaponSlotType.text == "Utility option / Defense option", 300));
			Assert.Equal(new[] { "Oathkeeper", "Made for Knight" }, new[] { confirm.unitName.text, confirm.desc.text });
			OwnedWeaponDefinition retried = PlayerInfo.Shared.ownWeapons.First(w => w.keyname == "w_70");
			Assert.Equal(new object[] { "wpn_sword_L1", EWEAPON_SLOT_TYPE.UTILITY, EWEAPON_SLOT_TYPE.DEFENSE }, new object[] { retried.weaponDefinition.keyname, retried.Slot1Type, retried.Slot2Type });
			Assert.Equal(0, PlayerInfo.Shared.Point);
			Click(confirm, "Exit");
			Dispose();

			// A normal sword offers only the upgrade's lock: the smith says it is not yet, then the locked notice.
			WeaponManageUI forge = OpenForge();
			WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == "w_66");
			Click(sword, "OnSelect");
			Assert.False(TryPress(sword, "OnUpgrade"));
			Click(sword, "tk2dEvent_OnUpgradeLock");
			Assert.Equal(new[] { TextLocaleDefinition.GetCurrentLocaleText("TEXT_DIALOGUES_WEAPON_NOTYET_EXCEED_1") }, StoryTests.TapThrough(Opened<DialogueManager>(PopupType.Dialogue)));
			SimpleMessageBoxPopup notice = Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOTYET_EXCEED"), notice.MessageStr);
			Program.Tap(notice.BtnSingleOk);
		}
		finally
		{
			PlayerInfo.Shared.Golds = gold;
			PlayerInfo.Shared.Iron = iron;
			PlayerInfo.Shared.Point = point;
			// The player's weapons as the server holds them, for the tests that follow.
			StoryTests.SignInAgainAs(HSPCore.Guest);
		}
	}

	// ---- Rings

	[Fact]
	public void Ring_is_equipped_on_the_picked_hero_then_on_others()
	{
		WeaponManageUI forge = OpenForge();
		Click(forge, "tk2dEvent_Ring");
		foreach (string hero in new[] { "u_31", "u_1", "u_92" })
		{
			Click(Shown<WeaponUI_UnitView>(forge).First(v => v.Def.key == hero), "OnSelect");
			WeaponUI_RingView ring = Shown<WeaponUI_RingView>(forge).Single(v => !v.IsIncrease);
			if (!ring.IsOn) Click(ring, "OnSelect");
			if (!ring.Def.IsAppraise)
			{
				// An unappraised ring offers no equip: the player appraises it first.
				Assert.False(TryPress(ring, "OnEquip"));
				Click(ring, "OnAppraise");
				Assert.True(Game.RunUntil(() => ring.IsEquipable, 300));
			}
			// A ring another hero wears offers only its unequip: the player takes it off first.
			if (PlayerInfo.Shared.ownUnits.Any(u => u.ringKey == "r_1"))
			{
				Click(ring, "OnClear");
				Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.All(u => u.ringKey != "r_1"), 300));
			}
			Click(ring, "OnEquip");
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.First(u => u.key == hero).ringKey == "r_1", 300), hero);
		}
	}

	// ---- Costumes

	[Fact]
	public void Costume_lock_locks_the_picked_costume()
	{
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_CostumeManage");
		CostumeManageUI wardrobe = Opened<CostumeManageUI>(PopupType.CostumeManageUI);
		CostumeInfo costume = Shown<CostumeInfo>(wardrobe).Single(c => c.Definition.ID == "c_1");
		Click(costume, "OnClick");
		Click(wardrobe, "OnClickLock");
		Assert.True(Game.RunUntil(() => LocalDatabase.Shared.GetDefinition<OwnedCostumeDefinition>("c_1").SellLock, 300));
	}
	// ---- Collections

	[Fact]
	public void Dictionary_opens_the_detail_of_the_pressed_hero_with_the_hero_it_grades_up_to()
	{
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_Dictionary");
		CollectionUIManager collection = Opened<CollectionUIManager>(PopupType.CollectionUI);
		CollectionUnitButton knight = Shown<CollectionUnitButton>(collection).Single(u => u.CharDefinition.keyname == "cha_knight");
		Click(knight, "tk2dEvent_OpenDetail");
		CollectionDetail detail = Opened<CollectionDetail>(PopupType.CollectionDetailUI);
		Assert.Equal("Knight", Text(detail, "_unitName"));
		// The knight's grade-up leads to the veteran knight.
		Assert.Equal("Veteran Knight", Text(detail, "_nextUnitName"));
	}

	[Fact]
	public void Weapon_dictionary_opens_the_detail_of_the_pressed_weapon()
	{
		foreach (string key in new[] { "wpn_sword_01", "wpn_sword_02" })
		{
			AtLobby();
			Click(LobbyUIManager.Shared, "tk2dEvent_WeaponDictionary");
			WeaponCollectionUIManager collection = Opened<WeaponCollectionUIManager>(PopupType.WeaponCollectionUI);
			WeaponCollectionButton sword = Shown<WeaponCollectionButton>(collection).Single(b => b.Definition.keyname == key);
			Click(sword, "tk2dEvent_OpenDetail");
			WeaponCollectionDetailUI detail = Opened<WeaponCollectionDetailUI>(PopupType.WeaponCollectionDetailUI);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText(sword.Definition.name), Text(detail, "_txtWeaponName"));
		}
	}

	static string[] EarnWays(Component help)
	{
		return Shown<tk2dUILayout>(help).Where(l => l.GetComponent<tk2dUIItem>() != null).Select(l => l.name).ToArray();
	}

	[Fact]
	public void Earn_help_of_the_knight_and_the_long_sword_shows_the_ways_their_sheets_name_and_each_way_tells_more()
	{
		// The hero's sheet names one way to get the knight: quests.
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_Dictionary");
		CollectionUIManager heroes = Opened<CollectionUIManager>(PopupType.CollectionUI);
		Click(Shown<CollectionUnitButton>(heroes).Single(u => u.CharDefinition.keyname == "cha_knight"), "tk2dEvent_OpenDetail");
		Click(Opened<CollectionDetail>(PopupType.CollectionDetailUI), "tk2dEvent_EarnHelp");
		CharacterEarnHelpUI heroHelp = Opened<CharacterEarnHelpUI>(PopupType.CharacterEarnHelpUI);
		Assert.Equal(new[] { "quest" }, EarnWays(heroHelp));
		Click(heroHelp, "tk2dEvent_GoToQuest");
		Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOW_TO_GET_QUEST_INFO_DESC"), Opened<SimpleMessageScrollBoxPopup>(PopupType.CommonMessage_Scroll).MessageStr);
		Dispose();

		// The long sword's: the upgrade of the sword it is forged from.
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_WeaponDictionary");
		WeaponCollectionUIManager weapons = Opened<WeaponCollectionUIManager>(PopupType.WeaponCollectionUI);
		Click(Shown<WeaponCollectionButton>(weapons).Single(b => b.Definition.keyname == "wpn_sword_02"), "tk2dEvent_OpenDetail");
		Click(Opened<WeaponCollectionDetailUI>(PopupType.WeaponCollectionDetailUI), "tk2dEvent_EarnHelp");
		WeaponEarnHelpUI weaponHelp = Opened<WeaponEarnHelpUI>(PopupType.WeaponEarnHelpUI);
		Assert.Equal(new[] { "gradeUp" }, EarnWays(weaponHelp));
		Click(weaponHelp, "tk2dEvent_GoToGradeUp");
		WeaponCollectionHTG weaponWay = Opened<WeaponCollectionHTG>(PopupType.WeaponCollectionHTG);
		Assert.Equal("Short Sword", Text(weaponWay, "_fontNameBefore"));
		Assert.Equal("Long Sword", Text(weaponWay, "_fontNameAfter"));
	}

	// ---- Tooltips of the preset editor

	/// <summary>Holds a press on the hero's tile until its tooltip opens; returns the tile's item, still held.</summary>
	static tk2dUIItem Hold(PresetEditorUnitItem hero)
	{
		tk2dUIItem item = hero.GetComponentsInChildren<tk2dUIItem>().Single(i => i.SendMessageOnClickMethodName == "BtnSelect");
		Assert.True(item.SimulatePress());
		Assert.True(Game.RunUntil(() => Object.FindObjectsOfType<WeaponDescription>().Any(d => d.gameObject.activeInHierarchy) || Object.FindObjectsOfType<RingDescription>().Any(d => d.gameObject.activeInHierarchy), 120), "no tooltip opened");
		return item;
	}

	[Fact]
	public void Held_press_on_two_heroes_shows_each_ones_weapon_then_ring_and_a_hero_without_a_ring_shows_none()
	{
		if (PlayerInfo.Shared == null || PlayerInfo.Shared.ownUnits.First(u => u.key == "u_1").ringKey != "r_1")
		{
			// The player first puts the ring on the first hero in the forge.
			WeaponManageUI forge = OpenForge();
			Click(forge, "tk2dEvent_Ring");
			Click(Shown<WeaponUI_UnitView>(forge).First(v => v.Def.key == "u_1"), "OnSelect");
			WeaponUI_RingView ringView = Shown<WeaponUI_RingView>(forge).Single(v => !v.IsIncrease);
			if (!ringView.IsOn) Click(ringView, "OnSelect");
			if (!ringView.Def.IsAppraise)
			{
				Click(ringView, "OnAppraise");
				Assert.True(Game.RunUntil(() => ringView.IsEquipable, 300));
			}
			if (PlayerInfo.Shared.ownUnits.Any(u => u.ringKey == "r_1"))
			{
				Click(ringView, "OnClear");
				Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.All(u => u.ringKey != "r_1"), 300));
			}
			Click(ringView, "OnEquip");
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.First(u => u.key == "u_1").ringKey == "r_1", 300));
			Dispose();
		}
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_UnitManage");
		Click(Opened<PartyManageUIManager>(PopupType.Party), "OnOpenPreset");
		PresetEditorUI editor = Opened<PresetEditorUI>(PopupType.PresetEditorUI);
		PresetEditorPresetItem teamA = Shown<PresetEditorPresetItem>(editor).Single(p => p.PresetDef != null);
		string[] party = teamA.PresetDef.PartyIDList.ToArray();

		// Skill, then weapon: two heroes with weapons of their own, each held in turn.
		Click(editor, "BtnSwitchInfo");
		PresetEditorUnitItem[] armed = Shown<PresetEditorUnitItem>(editor).Where(u => u.UnitDef != null && u.UnitDef.OwnWeapon != null).ToArray();
		Assert.True(armed.Length >= 2, "fewer than two heroes with weapons: " + armed.Length);
		foreach (PresetEditorUnitItem hero in armed.Take(2))
		{
			tk2dUIItem held = Hold(hero);
			WeaponDescription weapon = Object.FindObjectsOfType<WeaponDescription>().Single(d => d.gameObject.activeInHierarchy);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText(hero.UnitDef.OwnWeapon.weaponDefinition.name), Text(weapon, "_weaponName"));
			Assert.Equal(string.Format("{0:F0}", hero.UnitDef.OwnWeapon.weaponDefinition.attackDamage), Text(weapon, "_weaponPower"));
			held.SimulateRelease();
			Assert.False(weapon.gameObject.activeInHierarchy);
		}
		// The held presses picked no hero into the party.
		Assert.Equal(party, teamA.PresetDef.PartyIDList.ToArray());

		// Then ring: a hero with a ring shows its name, one without shows the empty layer.
		Click(editor, "BtnSwitchInfo");
		PresetEditorUnitItem ringed = Shown<PresetEditorUnitItem>(editor).First(u => u.UnitDef != null && u.UnitDef.OwnRing != null);
		tk2dUIItem press = Hold(ringed);
		RingDescription ring = Object.FindObjectsOfType<RingDescription>().Single(d => d.gameObject.activeInHierarchy);
		Assert.Equal(ringed.UnitDef.OwnRing.ringDefinition.GetRingName(), Text(ring, "_ringName"));
		Assert.True(ring.transform.Find("_ringLayer").gameObject.activeSelf);
		press.SimulateRelease();
		PresetEditorUnitItem bare = Shown<PresetEditorUnitItem>(editor).First(u => u.UnitDef != null && u.UnitDef.OwnRing == null);
		press = Hold(bare);
		Assert.False(ring.transform.Find("_ringLayer").gameObject.activeSelf);
		Assert.True(ring.transform.Find("_nonRingLayer").gameObject.activeSelf);
		press.SimulateRelease();
	}

	[Fact]
	public void Ring_option_help_from_the_ring_tab_lists_the_sheets_options_by_tab_and_grade()
	{
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_WeaponManage_Ring");
		Click(Opened<WeaponManageUI>(PopupType.WeaponManageUI), "tk2dEvent_RingOptionInfo");
		RingOptionInfoUI help = Opened<RingOptionInfoUI>(PopupType.RingOptionInfoUI);
		// The sheet's rows of the tab and grade picked, in the sheet's order: each row's grade, name and range.
		string[] Rows() => Shown<RingOptionInfoView>(help).Select(r => Text(r, "_grade") + " " + Text(r, "_name") + " " + Text(r, "_option")).ToArray();
		string attack = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_OPTION_ATK_HELP");

		// The main options of every grade; grades 1 and 2 have options, the rest are locked.
		Assert.Equal(new[] { "1 " + attack + " From 10 to 30", "2 " + attack + " From 20 to 40" }, Rows());
		Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_MAIN_OPTION_HELP"), Field<tk2dTextMesh>(help, "_helpText").text);
		Assert.Equal(new[] { false, false, false, true, true, true, true }, Field<GameObject[]>(help, "_sortLockArray").Select(l => l.activeSelf).ToArray());

		// The sort panel opened and grade 2 picked: its main option alone, the panel closed, the switch showing the grade.
		Click(help, "OnSwitch_SortPanel");
		tk2dUIToggleButtonGroup sort = Field<tk2dUIToggleButtonGroup>(help, "_sortToggleGroup");
		Assert.True(sort.gameObject.activeInHierarchy);
		Assert.True(sort.ToggleBtns[2].uiItem.SimulateClick());
		Assert.Equal(new[] { "2 " + attack + " From 20 to 40" }, Rows());
		Assert.False(sort.gameObject.activeSelf);
		Assert.False(Field<GameObject>(help, "_sortAll").activeSelf);

		// The sub tab keeps the grade: the grade 2 sub option, its range with one decimal.
		Assert.True(Field<tk2dUIToggleButtonGroup>(help, "_tabToggleGroup").ToggleBtns[1].uiItem.SimulateClick());
		Assert.Equal(new[] { "2 " + TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_SUB_OPTION_TYPE_ATTACK") + " From 1 to 2.5" }, Rows());
		Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_SUB_OPTION_HELP"), Field<tk2dTextMesh>(help, "_helpText").text);
		Click(help, "Exit");
		Assert.True(Game.RunUntil(() => Top == PopupType.WeaponManageUI, 60));
	}

	// ---- Runes

	static string Rune(string hero)
	{
		return PlayerInfo.Shared.ownUnits.First(u => u.key == hero).normalPassiveKey;
	}

	[Fact]
	public void Relearning_the_veteran_knights_top_level_rune_warns_first_cancel_keeps_it_and_ok_learns_it()
	{
		try
		{
			AtLobby();
			Click(LobbyUIManager.Shared, "tk2dEvent_Rune");
			RuneUIController book = Opened<RuneUIController>(PopupType.Rune);
			Click(Shown<Rune_UnitView>(book).Single(v => v.Def.key == "u_31"), "OnClick");
			Rune_ItemView bash = Shown<Rune_ItemView>(book).Single(v => v.Def.Id == "WA_NORMAL_BASH_1");
			Click(bash, "OnToggle");
			EngineHost.Run(60);
			if (string.IsNullOrEmpty(Rune("u_31")))
			{
				// The knight learns the rune first, with no warning.
				Click(bash, "OnEquip");
				Opened<LearnRuneConfirmUI>(PopupType.LearnRuneConfirmUI);
				PopupUIManager.Shared.AllExitPopup();
				Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup && tk2dUIManager.Instance.InputEnabled, 300);
				Click(LobbyUIManager.Shared, "tk2dEvent_Rune");
				book = Opened<RuneUIController>(PopupType.Rune);
				Click(Shown<Rune_UnitView>(book).Single(v => v.Def.key == "u_31"), "OnClick");
				bash = Shown<Rune_ItemView>(book).Single(v => v.Def.Id == "WA_NORMAL_BASH_1");
				if (!bash.IsOn) Click(bash, "OnToggle");
				EngineHost.Run(60);
			}
			Assert.Equal("WA_NORMAL_BASH_1", Rune("u_31"));

			// Bash has no level past its first: the knight holds it at the top, so learning it again warns first.
			Click(bash, "OnEquip");
			MaxLevelSkillWarning warning = Opened<MaxLevelSkillWarning>(PopupType.MaxLevelSkillWarning);
			Assert.Equal("Bash", Text(warning, "_txtName"));
			Assert.Equal("Special skill", Text(warning, "_txtType"));
			Click(warning, "tk2dEvent_BtnCancel");
			EngineHost.Run(30);
			Assert.Equal(PopupType.Rune, PopupUIManager.Shared.GetTopActivePopupType());

			Click(bash, "OnEquip");
			Click(Opened<MaxLevelSkillWarning>(PopupType.MaxLevelSkillWarning), "tk2dEvent_BtnOK");
			Opened<LearnRuneConfirmUI>(PopupType.LearnRuneConfirmUI);
			Assert.Equal("WA_NORMAL_BASH_1", Rune("u_31"));
		}
		finally
		{
			// The server's heroes hold no runes: the player's heroes are fetched again so no other test finds the rune learned.
			PopupUIManager.Shared.AllExitPopup();
			Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup && tk2dUIManager.Instance.InputEnabled, 300);
			FetchHeroesAgain();
		}
	}

	// ---- The earn-help popups: the profile's goods buttons, and a legendary weapon's detail ----

	static UserInfoUIManager OpenProfile()
	{
		AtLobby();
		Click(PlayerInfoBar.Shared, "BtnUserInfo");
		return Opened<UserInfoUIManager>(PopupType.UserInfoUI);
	}

	[Fact]
	public void HonorEarnHelp_from_the_profile_leads_to_the_party()
	{
		Click(OpenProfile(), "OpenHonor");
		Click(Opened<HonorEarnHelpUI>(PopupType.HonorEarnHelpUI), "tk2dEvent_GoToPartyManage");
		Opened<PartyManageUIManager>(PopupType.Party);
		Assert.False(PopupUIManager.Shared.PopupPool[PopupType.HonorEarnHelpUI].gameObject.activeSelf);
	}

	[Fact]
	public void MapEarnHelp_refuses_the_gipsy_while_she_lays_nothing_and_leads_to_the_stages()
	{
		Click(OpenProfile(), "OpenMap");
		MapEarnHelpUI help = Opened<MapEarnHelpUI>(PopupType.MapEarnHelpUI);
		Assert.False(PlayerInfo.Shared.GipsyLaying);
		Click(help, "tk2dEvent_GoToPoPo");
		SimpleMessageBoxPopup notice = Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage);
		Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_HOWTO_NOPOPO_DESC"), notice.MessageStr);
		Program.Tap(notice.BtnSingleOk);
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.MapEarnHelpUI));
		Click(help, "tk2dEvent_GoToHardVolcano");
		Opened<StageSelectUIManager>(PopupType.StageSelect);
	}

	[Fact]
	public void WeaponCrystalEarnHelp_from_the_profile_leads_to_the_forge()
	{
		Click(OpenProfile(), "OpenWeaponCrystal");
		Click(Opened<WeaponCrystalEarnHelpUI>(PopupType.WeaponCrystalEarnHelpUI), "tk2dEvent_GoToWeaponManage");
		Opened<WeaponManageUI>(PopupType.WeaponManageUI);
	}

	[Fact]
	public void WeaponIronEarnHelp_from_the_profile_leads_to_the_forge()
	{
		Click(OpenProfile(), "OpenWeaponIron");
		Click(Opened<WeaponIronEarnHelpUI>(PopupType.WeaponIronEarnHelpUI), "tk2dEvent_GoToWeaponManage");
		Opened<WeaponManageUI>(PopupType.WeaponManageUI);
	}

	[Fact]
	public void WeaponResetEarnHelp_from_the_profile_leads_to_the_shop()
	{
		Click(OpenProfile(), "OpenWeaponHammer");
		Click(Opened<WeaponResetEarnHelpUI>(PopupType.WeaponResetEarnHelpUI), "tk2dEvent_GoToShop");
		Opened<ShopUIManager>(PopupType.Shop);
	}

	[Fact]
	public void WeaponLegendEarnHelp_names_the_sword_it_is_forged_from_and_opens_its_detail()
	{
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_WeaponDictionary");
		WeaponCollectionUIManager weapons = Opened<WeaponCollectionUIManager>(PopupType.WeaponCollectionUI);
		Click(Shown<WeaponCollectionButton>(weapons).Single(b => b.Definition.keyname == "wpn_sword_L2"), "tk2dEvent_OpenDetail");
		Click(Opened<WeaponCollectionDetailUI>(PopupType.WeaponCollectionDetailUI), "tk2dEvent_EarnHelp");
		WeaponLegendEarnHelpUI help = Opened<WeaponLegendEarnHelpUI>(PopupType.WeaponLegendEarnHelpUI);
		Assert.Equal("Oathkeeper", Text(help, "_txtNameWeaponBefore"));
		Assert.Equal("Oathkeeper+", Text(help, "_txtNameWeaponAfter"));
		Assert.Equal("Pieces", Text(help, "_txtNameCrystal"));
		Assert.True(help.GetComponentsInChildren<tk2dUIItem>().First(i => i.name == "weapon").SimulateClick());
		WeaponCollectionDetailUI detail = Opened<WeaponCollectionDetailUI>(PopupType.WeaponCollectionDetailUI);
		Assert.Equal("Oathkeeper", Text(detail, "_txtWeaponName"));
	}

	// ---- The point shop's option-kind change

	[Fact]
	public void Point_shop_changes_the_picked_slot_kind_of_two_picked_legendary_swords_and_refuses_too_few_points()
	{
		long point = PlayerInfo.Shared.Point;
		try
		{
			PlayerInfo.Shared.Point = 9;
			foreach (string weapon in new[] { "w_68", "w_68", "w_67" })
			{
				BuyInPointShop("POINT_OPTION_CHANGE");
				OptionSelectUI select = Opened<OptionSelectUI>(PopupType.OptionSelectUI);

				// The legendary swords are listed; the player presses one, the slot to change (the second for the
				// second sword) and a kind that slot does not have.
				OptionSelectUIItem row = Shown<OptionSelectUIItem>(select).Single(r => r.GetWeaponDefinition().keyname == weapon);
				Click(row, "BtnSelected");
				OwnedWeaponDefinition picked = row.GetWeaponDefinition();
				int slot = weapon == "w_67" ? 1 : 0;
				EWEAPON_SLOT_TYPE before = slot == 0 ? picked.Slot1Type : picked.Slot2Type;
				EWEAPON_SLOT_TYPE[] kinds = { EWEAPON_SLOT_TYPE.ATTACK, EWEAPON_SLOT_TYPE.UTILITY, EWEAPON_SLOT_TYPE.DEFENSE };
				int kind = System.Array.FindIndex(kinds, k => k != before);
				Assert.True(Field<tk2dUIToggleButtonGroup>(select, "_tgCheck").ToggleBtns[slot].uiItem.SimulateClick());
				Assert.True(Field<tk2dUIToggleButtonGroup>(select, slot == 0 ? "_tgOption1" : "_tgOption2").ToggleBtns[kind].uiItem.SimulateClick());
				Click(select, "BtnConfirm");
				OptionSelectConfirmUI confirm = Opened<OptionSelectConfirmUI>(PopupType.OptionSelectConfirmUI);
				Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(kinds[kind])), Field<tk2dTextMesh>(confirm, "_txtAfter").text);
				Assert.Equal("10", Field<tk2dTextMesh>(confirm, "_txtCost").text);
				Click(confirm, "BtnConfirm");
				if (PlayerInfo.Shared.Point < 10)
				{
					// 9 points for a 10 point change: nothing is sent and the slot keeps its kind.
					SimpleMessageBoxPopup refusal = Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage);
					Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPOINT_DESC"), refusal.MessageStr);
					Assert.Equal(before, slot == 0 ? picked.Slot1Type : picked.Slot2Type);
					PlayerInfo.Shared.Point = 20;
					Dispose();
					continue;
				}

				// The result names the sword with its slots' kinds; closing it shows the sword's new kind in the list.
				WeaponGachaGetConfirmUI result = Opened<WeaponGachaGetConfirmUI>(PopupType.WeaponGachaGetConfirmUI);
				Assert.Equal(kinds[kind], slot == 0 ? picked.Slot1Type : picked.Slot2Type);
				Assert.Contains(TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(kinds[kind])), Field<tk2dTextMesh>(result, "_goodsDesc").text);
				Assert.Equal(weapon == "w_68" ? 10 : 0, PlayerInfo.Shared.Point);
				Click(result, "Exit");
				Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.OptionSelectUI));
				Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDefinition.GetTextData(kinds[kind])), Field<tk2dTextMesh>(select, slot == 0 ? "_option1Type" : "_option2Type").text);
				Dispose();
			}
		}
		finally
		{
			PlayerInfo.Shared.Point = point;
		}
	}

	[Fact]
	public void Point_help_from_the_profile_opens_the_shop_on_its_jewel_tab_and_the_promotion_shop()
	{
		foreach (string way in new[] { "BtnJewel", "BtnPromotion" })
		{
			AtLobby();
			Click(PlayerInfoBar.Shared, "BtnUserInfo");
			UserInfoUIManager profile = Opened<UserInfoUIManager>(PopupType.UserInfoUI);
			Click(profile, "OpenPoint");
			PointEarnHelpUI help = Opened<PointEarnHelpUI>(PopupType.PointEarnHelpUI);
			Click(help, way);
			if (way == "BtnJewel")
				Assert.Equal((int)Category.SHOP_CAT_JEWEL, Field<tk2dUIToggleButtonGroup>(Opened<ShopUIManager>(PopupType.Shop), "tabToggleGroup").SelectedIndex);
			else
				Opened<PromotionShopUI>(PopupType.PromotionShopUI);
			Dispose();
		}
	}

	/// <summary>From the lobby, the shop's point tab and the buy button of the goods named.</summary>
	static void BuyInPointShop(string goods)
	{
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_Shop");
		ShopUIManager shop = Opened<ShopUIManager>(PopupType.Shop);
		Assert.True(Field<tk2dUIToggleButtonGroup>(shop, "tabToggleGroup").ToggleBtns[5].uiItem.SimulateClick());
		Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 60));
		ShopItem tile = Object.FindObjectsOfType<ShopItem>().Single(i => i.gameObject.activeInHierarchy && Field<ShopCategoryGoods>(i, "_data").Keyname == goods);
		Click(tile, "tk2dEvent_BuyItem");
	}

	[Fact]
	public void Point_shop_sword_choice_gives_the_picked_grade_four_sword_and_refuses_too_few_points()
	{
		long point = PlayerInfo.Shared.Point;
		try
		{
			foreach (long have in new long[] { 29, 30 })
			{
				PlayerInfo.Shared.Point = have;
				BuyInPointShop("POINT_CHOICE_SWORD_4");
				WeaponSelectUI select = Opened<WeaponSelectUI>(PopupType.WeaponSelectUI);

				// The choice offers the normal grade 4 swords (not the legendary one); the player presses the second.
				WeaponSelectUIItem[] swords = Shown<WeaponSelectUIItem>(select);
				Assert.Equal(new[] { "wpn_sword_04", "wpn_sword_05" }, swords.Select(w => w.Definition.keyname).OrderBy(k => k).ToArray());
				Click(swords.Single(w => w.Definition.keyname == "wpn_sword_05"), "Btn_Selected");
				Assert.Equal("Recruit's Edge", Field<tk2dTextMesh>(select, "_weaponName").text);
				Click(select, "OnBuyConfirm");
				if (have < 30)
				{
					// 29 points for a 30 point choice: nothing is sent.
					SimpleMessageBoxPopup refusal = Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage);
					Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPOINT_DESC"), refusal.MessageStr);
					Dispose();
					continue;
				}
				ShopConfirmUI confirm = Opened<ShopConfirmUI>(PopupType.ShopConfirm);
				Assert.Equal("Recruit's Edge", confirm.txtItemName.text);
				int owned = PlayerInfo.Shared.ownWeapons.Count(w => w.weaponDefinition.keyname == "wpn_sword_05");
				Click(confirm, "btn_ok_OnClickHandler");
				Assert.True(Game.RunUntil(() => PopupUIManager.Shared.PopupPool.ContainsKey(PopupType.WeaponGachaGetConfirmUI) && PopupUIManager.Shared.PopupPool[PopupType.WeaponGachaGetConfirmUI] != null && PopupUIManager.Shared.PopupPool[PopupType.WeaponGachaGetConfirmUI].gameObject.activeInHierarchy, 300), "no result shown");
				Assert.Equal("Recruit's Edge", Field<tk2dTextMesh>(PopupUIManager.Shared.PopupPool[PopupType.WeaponGachaGetConfirmUI].GetComponent<WeaponGachaGetConfirmUI>(), "_name").text);
				Assert.Equal(owned + 1, PlayerInfo.Shared.ownWeapons.Count(w => w.weaponDefinition.keyname == "wpn_sword_05"));
				// Its confirm closes the result; the back button then leaves the shop.
				Click(PopupUIManager.Shared.PopupPool[PopupType.WeaponGachaGetConfirmUI], "Exit");
				EngineHost.PressKey(KeyCode.Escape);
				Assert.True(Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup, 60), "the shop did not close");
				Dispose();
			}
		}
		finally
		{
			PlayerInfo.Shared.Point = point;
		}
	}

	[Fact]
	public void Point_shop_hero_choice_gives_the_picked_grade_one_hero_and_refuses_too_few_points()
	{
		long point = PlayerInfo.Shared.Point;
		try
		{
			foreach (long have in new long[] { 19, 20 })
			{
				PlayerInfo.Shared.Point = have;
				BuyInPointShop("POINT_CHOICE_HERO_1");
				HeroSelectUI select = Opened<HeroSelectUI>(PopupType.HeroSelectUI);

				// With the points, the wolf tab offers no hero: its buy button asks nothing, then the whole list is back.
				if (have == 20)
				{
					tk2dUIToggleButtonGroup classes = Field<tk2dUIToggleButtonGroup>(select, "_tgClass");
					Assert.True(classes.ToggleBtns[1].uiItem.SimulateClick());
					Assert.Empty(Shown<HeroSelectUIItem>(select));
					Click(select, "BtnConfirm");
					Assert.Equal(PopupType.HeroSelectUI, Top);
					Assert.True(classes.ToggleBtns[0].uiItem.SimulateClick());
				}

				// The grade 1 heroes are offered (not the veteran knight); the player presses the recruit.
				HeroSelectUIItem[] heroes = Shown<HeroSelectUIItem>(select);
				System.Func<HeroSelectUIItem, string> key = h => Field<BattleCharacterDefinition>(h, "_definition").keyname;
				Assert.Contains(heroes, h => key(h) == "cha_knight");
				Assert.DoesNotContain(heroes, h => key(h) == "cha_knight_3");
				Click(heroes.Single(h => key(h) == "cha_recruit"), "Btn_Selected");
				Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_RECRUIT_NAME"), Field<tk2dTextMesh>(select, "_txtName").text);
				Click(select, "BtnConfirm");
				if (have < 20)
				{
					// 19 points for a 20 point choice: nothing is sent.
					SimpleMessageBoxPopup refusal = Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage);
					Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPOINT_DESC"), refusal.MessageStr);
					Dispose();
					continue;
				}
				ShopConfirmUI confirm = Opened<ShopConfirmUI>(PopupType.ShopConfirm);
				Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_RECRUIT_NAME"), confirm.txtItemName.text);
				Click(confirm, "btn_ok_OnClickHandler");
				Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.Any(u => u.key == "u_choice"), 300), "no hero joined");
				Assert.Equal("cha_recruit", PlayerInfo.Shared.ownUnits.First(u => u.key == "u_choice").characterKey);
				Assert.Equal(0, PlayerInfo.Shared.Point);

				// The hero's result stands in front of the shop; its confirm closes it and the back button then leaves the shop.
				GachaGetConfirmUI result = PopupUIManager.Shared.PopupPool[PopupType.UnitGachaConfirmUI].GetComponent<GachaGetConfirmUI>();
				Assert.True(result.gameObject.activeInHierarchy && result.IsFront, "the hero's result is not in front");
				Click(result, "tk2dEvent_Confirm");
				Assert.Equal(PopupType.Shop, Top);
				EngineHost.PressKey(KeyCode.Escape);
				Assert.True(Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup, 60), "the shop did not close");
				Dispose();
			}
		}
		finally
		{
			PlayerInfo.Shared.Point = point;
		}
	}

	// ---- Option convert paid in gold or points (Point/PointConfirmUI)

	/// <summary>
	/// On the gold-or-points popup a slot's convert opens, the player presses the gold or point toggle
	/// (the button's name), then confirm.
	/// </summary>
	static PointConfirmUI PayConvertWith(string toggle)
	{
		PointConfirmUI pay = Opened<PointConfirmUI>(PopupType.PointConfirmUI);
		Assert.True(pay.transform.Find("goWeaponLayer/" + toggle).GetComponent<tk2dUIItem>().SimulateClick(), toggle + " takes no input");
		Click(pay, "BtnConfirmWeapon");
		return pay;
	}

	[Fact]
	public void Option_convert_paid_in_points_rolls_the_picked_slot_for_the_grade_s_points_and_is_refused_for_too_few()
	{
		long point = PlayerInfo.Shared.Point, gold = PlayerInfo.Shared.Golds;
		try
		{
			// A grade 1 sword's convert costs 10 points (the settings' table): with 9 the game refuses before it asks.
			foreach (long have in new long[] { 9, 10 })
			{
				PlayerInfo.Shared.Point = have;
				WeaponManageUI forge = OpenForge();
				WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == "w_69");
				Click(sword, "OnSelect");
				Click(sword, "OnRemodel");
				Transform slot = Opened<RemodelUI>(PopupType.RemodelUI).transform.Find("_remodelInfo1");
				Click(slot.GetComponent<RemodelUIView>(), "OnRemodel");
				PointConfirmUI pay = Opened<PointConfirmUI>(PopupType.PointConfirmUI);
				Assert.Equal("100", Text(pay, "txtGold_weapon"));
				Assert.Equal("10", Text(pay, "txtPoint_weapon"));
				PayConvertWith("btnPoint");
				if (have < 10)
				{
					Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOPOINT_DESC"), Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage).MessageStr);
					Assert.Equal("", PlayerInfo.Shared.ownWeapons.First(w => w.keyname == "w_69").Slot1ID);
					Dispose();
					continue;
				}
				Program.Tap(Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage).BtnOk);

				// The smith works the sword (the server's answer to a convert paid in points); the points pay for it, the gold stays.
				ConfirmWithPortrait result = Opened<ConfirmWithPortrait>(PopupType.ConfirmWithPortrait);
				Assert.Equal("Attack +3", Text(result, "_result"));
				Assert.Equal(0, PlayerInfo.Shared.Point);
				Assert.Equal(gold, PlayerInfo.Shared.Golds);
				Click(result, "tk2dEvent_Confirm");
				Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.RemodelUI, 60));
				Assert.Equal("Attack +3", slot.Find("_desc").GetComponent<MovingText>().Text);

				// The player bar's point layer, shown on the convert screen, opens the point help.
				Click(PlayerInfoBar.Shared, "OpenPoint");
				Opened<PointEarnHelpUI>(PopupType.PointEarnHelpUI);
				Dispose();
			}
		}
		finally
		{
			PlayerInfo.Shared.Point = point;
		}
	}

	// ---- A won weapon's info balloon

	[Fact]
	public void Weapon_won_in_a_stage_fight_is_pressed_on_the_result_for_its_name_and_attack_and_the_next_release_closes_it()
	{
		int reached = PlayerInfo.Shared.playableStageNumber;
		try
		{
			// A player who has reached the third forest stage, whose boss drops a weapon chest: the stage select offers it.
			AtLobby();
			PlayerInfo.Shared.playableStageNumber = 3;
			Click(LobbyUIManager.Shared, "tk2dEvent_StageSelect");
			EngineHost.Run(5);
			Click(Object.FindObjectsOfType<EpisodeSeasonSelectItem>().First(i => i.transform.parent.name == "content"), "OnStartBtnClick");
			EngineHost.Run(5);
			Assert.Equal("STAGE_FOREST_3", StageSelectUIManager.stageID);
			Click(StageSelectUIManager.Shared, "BtnPlay");
			Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null && tk2dUIManager.Instance.InputEnabled, 300));
			Click(PartySelectUI.Shared, "BtnStart");
			Assert.True(Game.RunUntil(() => Scenes.Current == "battle", 600));
			Assert.True(Game.RunUntil(() => BattleController.Shared != null && BattleController.Shared.CurrentState == BattleController.State.RESULT, 3000));

			// The result's chest lights up; tapped, it holds the sword the server gave for the chest picked up.
			BattleResultUIManager result = Object.FindObjectOfType<BattleResultUIManager>();
			ResultChest chest = result.GetComponentInChildren<ResultChest>();
			Assert.True(Game.RunUntil(() => chest.chestCollider.enabled, 600), "the chest is never lit up");
			Click(chest, "OpenChest");
			WeaponRewardIcon won = Shown<WeaponRewardIcon>(result).Single();
			Click(won, "tk2dEvent_Click");
			ItemInfoDescription info = won.GetComponentInChildren<ItemInfoDescription>();
			Assert.True(info.gameObject.activeInHierarchy);
			BattleWeaponDefinition sword = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>("wpn_sword_02");
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText(sword.name), Field<tk2dTextMesh>(info, "itemName").text);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText(sword.name), info.GetComponentInChildren<WeaponIcon>().txtName.text);
			ItemInfoDescription_Data attack = Shown<ItemInfoDescription_Data>(info).First();
			Assert.Equal(new[] { TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_ATK"), sword.attackDamage.ToString() },
				new[] { "txtName", "txtValue" }.Select(f => Field<tk2dTextMesh>(attack, f).text).ToArray());

			// The next touch, let go, closes the balloon.
			EngineHost.Mouse(Vector2.zero, true);
			EngineHost.Frame();
			EngineHost.Mouse(Vector2.zero, false);
			EngineHost.Frame();
			Assert.False(info.gameObject.activeSelf);

			// Back in the lobby, which asks for the player's info again (its chat asks once started): until that answer is in.
			Click(result, "tk2dEvent_GoToLobby");
			Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && ChatManager.Shared != null, 900));
			bool answered = false;
			VoidDelegate heard = () => answered = true;
			NetCommunicator.Shared.OnRecieved += heard;
			try { Assert.True(Game.RunUntil(() => answered, 300)); }
			finally { NetCommunicator.Shared.OnRecieved -= heard; }
		}
		finally
		{
			PlayerInfo.Shared.playableStageNumber = reached;
		}
	}

	// ---- The first grade 4 hero's passive popup

	[Fact]
	public void First_grade_four_hero_drawn_opens_its_passive_popup_naming_the_hero_and_its_skill_and_not_again()
	{
		AtLobby();
		int heroes = PlayerInfo.Shared.ownUnits.Count;
		string seen = ECUTSCENE_ON_TRIGGER_IDS.LVUP_HERO_4_PASSIVE.ToString();
		try
		{
			Assert.False(PlayerCutsceneData.Contains(seen));
			// The server's jewels (other tests leave theirs): two draws of 20.
			PlayerInfo.Shared.Jewels = 50;
			foreach (bool first in new[] { true, false })
			{
				// Two heroes: the knight captain (grade 4) and a knight, each out of its short draw scene.
				DrawTwoHeroes();
				Assert.Equal(heroes + 2, PlayerInfo.Shared.ownUnits.Count);
				if (!first)
				{
					// The popup was seen: the second captain goes straight back to the shop.
					EngineHost.Run(30);
					Assert.Equal(PopupType.Shop, PopupUIManager.Shared.GetTopActivePopupType());
					break;
				}
				HeroGetPassivePopup passive = Opened<HeroGetPassivePopup>(PopupType.HeroGetPassive);
				Assert.Equal("Knight Captain", Field<tk2dTextMesh>(passive, "_unitName").text);
				Assert.Equal("Slash", Field<tk2dTextMesh>(passive, "skillName").text);
				Assert.Equal("LV2", Field<tk2dTextMesh>(passive, "skillLevel").text);
				Assert.Equal("Physical", Field<tk2dTextMesh>(passive, "skillType").text);
				Assert.Equal("A Hero With a Passive Skill", Field<tk2dTextMesh>(passive, "passiveTitle").text);
				Assert.True(Game.RunUntil(() => PlayerCutsceneData.Contains(seen), 300), "the popup is not recorded as seen");
				Click(passive, "tk2dEvent_Exit");
				Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.Shop, 60));
			}
		}
		finally
		{
			Dispose();
			// The heroes and the collection as the server holds them; the popup stays seen.
			int left = 3;
			foreach (string action in new[] { "get_playercharall", "get_herocollection", "get_playerinfo" })
				NetCommunicator.NewRequest(action, NetHelper.PlayerIdParam, "playerdata", null, res => left--).Call(true);
			Assert.True(Game.RunUntil(() => left == 0, 300));
		}
	}

	/// <summary>Buys the two-hero draw in the shop and taps each hero out of its draw scene to its result.</summary>
	static void DrawTwoHeroes()
	{
		if (PopupUIManager.Shared.GetTopActivePopupType() != PopupType.Shop)
			Click(LobbyUIManager.Shared, "tk2dEvent_Shop");
		Opened<ShopUIManager>(PopupType.Shop);
		LobbyQuestTests.Buy(LobbyQuestTests.DrawTile("GACHA_CHA_JEWEL_2"));
		foreach (string name in new[] { "Knight Captain", "Knight" })
		{
			Click(Opened<ShortGacha>(name == "Knight" ? PopupType.ShortGacha_A : PopupType.ShortGacha_B), "onPress");
			GachaGetConfirmUI hero = Opened<GachaGetConfirmUI>(PopupType.UnitGachaConfirmUI);
			Assert.Equal(name, Field<tk2dTextMesh>(hero, "_name").text);
			if (name == "Knight Captain")
			{
				// The grade 4 captain's special skill opens the passive skills his grade unlocks.
				Click(hero, "tk2dEvent_SPskill");
				Assert.Equal("Passive Skills Unlocked", Field<tk2dTextMesh>(Opened<UnitUpgradeRewardSkillUI>(PopupType.UnitUpgradeRewardSkillUI), "title").text);
				Click(Opened<UnitUpgradeRewardSkillUI>(PopupType.UnitUpgradeRewardSkillUI), "tk2dEvent_Confirm");
				Opened<GachaGetConfirmUI>(PopupType.UnitGachaConfirmUI);
			}
			Click(hero, name == "Knight" ? "tk2dEvent_Confirm" : "tk2dEvent_Conseq_Confirm");
		}
	}

	// ---- The hero dictionary's detail: the knight's line to the top grade

	[Fact]
	public void Dictionary_detail_of_the_veteran_knight_names_its_next_hero_and_pages_to_the_top_grade()
	{
		AtLobby();
		Click(LobbyUIManager.Shared, "tk2dEvent_Dictionary");
		CollectionUIManager collection = Opened<CollectionUIManager>(PopupType.CollectionUI);
		Click(Shown<CollectionUnitButton>(collection).Single(u => u.CharDefinition.keyname == "cha_knight_3"), "tk2dEvent_OpenDetail");
		CollectionDetail detail = Opened<CollectionDetail>(PopupType.CollectionDetailUI);
		Assert.Equal("Veteran Knight", Text(detail, "_unitName"));
		Assert.Equal("Knight Captain", Text(detail, "_nextUnitName"));

		// The list runs from the highest grade down: the arrow to the left pages up the line to the grade 6 knight.
		CharacterNavigator navigator = Shown<CharacterNavigator>(detail).Single();
		foreach (string[] page in new[] { new[] { "Knight Captain", "Knight Commander" }, new[] { "Knight Commander", "Knight Lord" }, new[] { "Knight Lord", "This hero is at the top grade." } })
		{
			Click(navigator, "tk2d_OnBtnLeft");
			Assert.Equal(page[0], Text(detail, "_unitName"));
			Assert.Equal(page[1], Text(detail, "_nextUnitName"));
		}
		Assert.False(TryPress(navigator, "tk2d_OnBtnLeft"));
		Click(navigator, "tk2d_OnBtnRight");
		Assert.Equal("Knight Commander", Text(detail, "_unitName"));
	}
}

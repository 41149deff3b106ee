using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// The roster and equipment screens reached from the lobby: heroes, named parties, the party select's
/// friends, the hero board, forge, runes, wardrobe and the shop's costumes, collections, library (hero
/// stories, illustrations), cutscene review, the sister room and the lobby's own moves.
/// </summary>
[Collection("game")]
public class ManageTests : ScreenTests
{
	readonly Game _game;

	public ManageTests(Game game) { _game = game; }

	[Fact]
	public void UnitManage_lists_the_owned_heroes()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_UnitManage");
		PartyManageUIManager party = Opened<PartyManageUIManager>(PopupType.Party);

		// Every hero the server lists (the knights and the veteran knight among them), and their count.
		string[] keys = Shown<PartyLayoutItem>(party).Where(i => i.UnitDefinition != null).Select(i => i.UnitDefinition.key).OrderBy(k => k).ToArray();
		Assert.Equal(PlayerInfo.Shared.ownUnits.Select(u => u.key).OrderBy(k => k).ToArray(), keys);
		Assert.Contains("u_1", keys);
		Assert.Contains("u_31", keys);
		Assert.EndsWith(keys.Length + "/50", party.GetComponentsInChildren<tk2dTextMesh>(true).First(t => t.name == "txtOwnUnitCount").text);
	}

	[Fact]
	public void A_hero_detail_shows_the_hero_and_refuses_an_upgrade_before_max_level_and_training()
	{
		UnitInfo detail = OpenHeroDetail("u_31");
		Assert.Equal("Veteran Knight", Text(detail, "txtUnitName"));
		Assert.Equal("0/100", Text(detail, "txtExp"));
		// The hero's grade (3) in stars: as many shown.
		Assert.Equal(new[] { 3, 3 }, new[] { PlayerInfo.Shared.ownUnits.First(u => u.key == "u_31").character.grade, Field<StarSetting>(detail, "star").GetComponentsInChildren<tk2dSprite>(true).Count(s => s.gameObject.activeSelf) });
		// The arrows page through the hero list: the right one to the next hero, the left one back.
		List<BattleUnitDefinition> heroes = Field<List<BattleUnitDefinition>>(PopupUIManager.Shared.PopupPool[PopupType.Party].GetComponent<PartyManageUIManager>(), "_sortedUnitDefinitionList");
		CharacterNavigator navigator = Field<CharacterNavigator>(detail, "navigator");
		Press(navigator, "tk2d_OnBtnRight");
		string next = Field<BattleUnitDefinition>(detail, "unitDefinition").key;
		Press(navigator, "tk2d_OnBtnLeft");
		Assert.Equal(new[] { heroes[heroes.FindIndex(u => u.key == "u_31") + 1].key, "u_31" }, new[] { next, Field<BattleUnitDefinition>(detail, "unitDefinition").key });
		// The story toggle shows the hero's history beside it.
		Press(detail, "tk2dEvent_OnToggleStory");
		StoryDescription story = Field<StoryDescription>(detail, "_storyDesc");
		Assert.Equal("Story", story.gameObject.activeSelf ? Field<tk2dTextMesh>(story, "txtTitle").text : null);

		// Level 1 of 40 and training 0 of 5: the game explains instead of opening the upgrade.
		Press(detail, "tk2dEvent_Upgrade");
		Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage);
		Assert.False(PopupUIManager.Shared.PopupPool.ContainsKey(PopupType.UnitUpgradeUI) && PopupUIManager.Shared.PopupPool[PopupType.UnitUpgradeUI] != null);
	}

	[Fact]
	public void Training_feeds_a_bread_to_the_hero_and_the_hero_reaches_the_next_step_and_the_trained_sellsword_grades_up()
	{
		UnitInfo detail = OpenHeroDetail("u_31");
		Press(detail, "tk2dEvent_Trainning");
		UnitTrainUIManager training = Opened<UnitTrainUIManager>(PopupType.UnitTraining);
		Assert.Equal("0/50", training.txtExp.text);
		// With no bread picked, the cover over the start button stops a tap: nothing is sent.
		Assert.DoesNotContain("hero_training", Printed(() => { Program.Tap(training.transform.Find("btn_tk2dEvent_StartTraining")); EngineHost.Run(30); }));

		WeaponItem_UnitTrain bread = Shown<WeaponItem_UnitTrain>(training).Single(b => b.breadDefinition != null && b.breadDefinition.keyname == "b_1");
		Press(bread, "tk2dEvent_BGBtn");
		// The bread's 60 points fill the first step (50); a grade 1 bread costs a grade 3 hero 100 gold.
		Assert.Equal("60/50", training.txtExp.text);
		Assert.Equal("100", training.txtTrainCost.text);

		Program.Tap(training.transform.Find("btn_tk2dEvent_StartTraining"));
		TrainConfirmUI result = Opened<TrainConfirmUI>(PopupType.TrainConfirmUI);
		Assert.Equal(1, PlayerInfo.Shared.ownUnits.First(u => u.key == "u_31").trainingStep);
		// Each step adds the server's training bonus, 2%, to the hero's stats.
		Assert.Equal("+2%", result.addPercent.text);
		Assert.DoesNotContain(PlayerInfo.Shared.ownBreads, b => b.keyname == "b_1");
		Press(result, "tk2dEvent_Confirm");
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.UnitTraining, 120));

		// The sellsword eats the training loaf and reaches his one step.
		Dispose();
		Press(OpenHeroDetail("u_91"), "tk2dEvent_Trainning");
		training = Opened<UnitTrainUIManager>(PopupType.UnitTraining);
		Press(Shown<WeaponItem_UnitTrain>(training).Single(b => b.breadDefinition != null && b.breadDefinition.keyname == "b_91"), "tk2dEvent_BGBtn");
		Press(training, "tk2dEvent_StartTraining");
		Opened<TrainConfirmUI>(PopupType.TrainConfirmUI);
		Assert.Equal(1, PlayerInfo.Shared.ownUnits.First(u => u.key == "u_91").trainingStep);

		// At his one step and top level he is offered the grade-up: for his grade's 200 honor he becomes a veteran knight.
		long honor = PlayerInfo.Shared.Honor;
		try
		{
			Dispose();
			PlayerInfo.Shared.Honor = 200;
			Press(OpenHeroDetail("u_91"), "tk2dEvent_Upgrade");
			UnitUpgradeUI upgrade = Opened<UnitUpgradeUI>(PopupType.UnitUpgradeUI);
			Assert.Equal("200", upgrade.cost.text);
			Program.Tap(upgrade.transform.Find("btnConfirm"));
			UnitUpgradeConfirmUI graded = Opened<UnitUpgradeConfirmUI>(PopupType.UnitUpgradeConfirmUI);
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 120));
			Press(graded, "Exit");
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.First(u => u.key == "u_91").characterKey == "cha_knight_3", 300));
			Assert.Equal(0, PlayerInfo.Shared.Honor);
		}
		finally
		{
			PlayerInfo.Shared.Honor = honor;
			// The server's heroes are fetched again: no other test finds the heroes trained or graded up.
			Dispose();
			FetchHeroesAgain();
		}
	}

	[Fact]
	public void Training_the_server_refuses_gives_the_screen_back_and_it_closes()
	{
		// The player's breads as the server holds them (another test may have fed them).
		FetchBreadsAgain();
		Press(OpenHeroDetail("u_31"), "tk2dEvent_Trainning");
		UnitTrainUIManager training = Opened<UnitTrainUIManager>(PopupType.UnitTraining);
		WeaponItem_UnitTrain bread = Shown<WeaponItem_UnitTrain>(training).First(b => b.breadDefinition != null);
		Press(bread, "tk2dEvent_BGBtn");
		string url = Config.ServerUrl;
		using (CoreServer server = new CoreServer { Answer = a => CoreServer.Refusal() })
		{
			Config.ServerUrl = server.Url;
			try
			{
				Program.Tap(training.transform.Find("btn_tk2dEvent_StartTraining"));
				Assert.True(RunUntil(() => server.Posts > 0, 300));
				EngineHost.Run(30);
			}
			finally { Config.ServerUrl = url; }
		}
		// The bread is kept, the start button offers training again and the exit closes the screen.
		Assert.Contains(bread.breadDefinition, PlayerInfo.Shared.ownBreads);
		Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_START"), training.txtStartTraining.text);
		Press(training, "tk2dEvent_Exit");
		Assert.True(RunUntil(() => Top != PopupType.UnitTraining, 60));
	}

	[Fact]
	public void Add_stat_refuses_an_empty_slot_then_feeds_a_stat_stone_to_the_hero()
	{
		UnitInfo detail = OpenHeroDetail("u_31");
		Press(detail, "tk2dEvent_OverStat");
		UnitOverStatUI addStat = Opened<UnitOverStatUI>(PopupType.UnitOverStatUI);
		Assert.Equal("0/30", Text(addStat.GetComponentsInChildren<OverStatProgressControl>().First(c => c.name == "_statAtk"), "_txtValue"));

		// Nothing in the slots: the game asks for a stone instead of sending anything.
		Press(addStat, "tk2dEvent_Use");
		Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage).ForceOK();
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.UnitOverStatUI, 60));

		UnitOverStatUIItem stone = Shown<UnitOverStatUIItem>(addStat).Single(i => i.ItemData != null && i.ItemData.GetDefinitionKeyName() == "as_1");
		Press(stone, "tk2dEvent_BGBtn");
		Press(addStat, "tk2dEvent_Use");
		// The server raises the knight's attack by the stone's 3 points; the bars show it once the screen is idle again.
		Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled && PlayerInfo.Shared.ownUnits.First(u => u.key == "u_31").AddStatKey == "ast_u_31", 600));
		Assert.Equal("3/30", Text(addStat.GetComponentsInChildren<OverStatProgressControl>().First(c => c.name == "_statAtk"), "_txtValue"));
		// The stone is used up.
		Assert.Null(LocalDatabase.Shared.GetDefinition<AddStatItemData>("as_1"));
		Assert.DoesNotContain(Shown<UnitOverStatUIItem>(addStat), i => i.ItemData != null && i.ItemData.GetDefinitionKeyName() == "as_1");
	}

	[Fact]
	public void Preset_editor_adds_a_hero_to_a_named_party_and_saves_it_after_the_short_party_warning()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_UnitManage");
		PartyManageUIManager party = Opened<PartyManageUIManager>(PopupType.Party);
		Press(party, "OnOpenPreset");
		PresetEditorUI editor = Opened<PresetEditorUI>(PopupType.PresetEditorUI);

		PresetEditorPresetItem teamA = Shown<PresetEditorPresetItem>(editor).Single(p => p.PresetDef != null);
		Assert.Equal("Team A", teamA.PresetDef.Name);
		Assert.Contains("u_1", teamA.PresetDef.PartyIDList);

		Press(Shown<PresetEditorUnitItem>(editor).First(u => u.UnitDef != null && u.UnitDef.key == "u_31"), "BtnSelect");
		Assert.Contains("u_31", teamA.PresetDef.PartyIDList);
		Assert.True(teamA.PresetDef.IsChangePreset);

		// Two heroes of three: the editor asks before it saves.
		Press(editor, "BtnConfirm");
		Program.Tap(Opened<SimpleMessageBoxPopup>(PopupType.CommonMessage).BtnOk);
		Assert.True(Game.RunUntil(() => !teamA.PresetDef.IsChangePreset, 300));
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() != PopupType.PresetEditorUI, 60));
	}

	[Fact]
	public void Preset_editor_creates_a_named_party_by_its_typed_name_refuses_a_taken_name_and_deletes_it()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_UnitManage");
		Opened<PartyManageUIManager>(PopupType.Party);
		Press(PopupUIManager.Shared.PopupPool[PopupType.Party].GetComponent<PartyManageUIManager>(), "OnOpenPreset");
		PresetEditorUI editor = Opened<PresetEditorUI>(PopupType.PresetEditorUI);

		Press(Shown<PresetEditorPresetItem>(editor).Single(p => p.PresetDef == null), "BtnPlus");
		PresetNameUI naming = Opened<PresetNameUI>(PopupType.PresetNameUI);
		// Nothing typed: no confirm button to press.
		Assert.False(TryPress(naming, "Btn_Confirm"));

		// A name a party already has is refused before anything is sent.
		TypeIn(naming, "Team A");
		Press(naming, "Btn_Confirm");
		Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
		Assert.Equal("A team with this name already exists.", CoreServer.OpenMessageBox().MessageStr);
		ConfirmMessage();

		TypeIn(naming, "Raid Team");
		Press(naming, "Btn_Confirm");
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.PresetEditorUI && tk2dUIManager.Instance.InputEnabled, 300));
		Assert.Equal(new[] { "Team A", "Raid Team" }, PlayerInfo.Shared.namedPreset.Select(p => p.Name).ToArray());
		PresetEditorPresetItem raid = Shown<PresetEditorPresetItem>(editor).Single(p => p.PresetDef != null && p.PresetDef.Name == "Raid Team");

		// The new party is the one picked: a hero pressed joins it.
		Press(Shown<PresetEditorUnitItem>(editor).First(u => u.UnitDef != null && u.UnitDef.key == "u_11"), "BtnSelect");
		Assert.Contains("u_11", raid.PresetDef.PartyIDList);

		Press(raid, "BtnX");
		Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
		ConfirmMessage();
		Assert.True(Game.RunUntil(() => PlayerInfo.Shared.namedPreset.Count == 1, 300));
		Assert.Equal("Team A", PlayerInfo.Shared.namedPreset[0].Name);
		Assert.DoesNotContain(Shown<PresetEditorPresetItem>(editor), p => p.PresetDef != null && p.PresetDef.Name == "Raid Team");

		// The last party deleted too: its goddess is no longer shown, and the goddess button opens nothing.
		PartyPreset teamA = PlayerInfo.Shared.namedPreset[0];
		try
		{
			Press(Shown<PresetEditorPresetItem>(editor).Single(p => p.PresetDef == teamA), "BtnX");
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			ConfirmMessage();
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.namedPreset.Count == 0, 300));
			Assert.False(Field<tk2dClippedSprite>(editor, "_sprSis").gameObject.activeSelf);
			Press(editor, "BtnSister");
			Assert.Equal(PopupType.PresetEditorUI, Top);
		}
		finally
		{
			if (!PlayerInfo.Shared.namedPreset.Contains(teamA)) PlayerInfo.Shared.namedPreset.Insert(0, teamA);
		}
	}

	static string Body(UnitDiscussionItem post)
	{
		return post.GetComponentsInChildren<DynamicText>(true).First(t => t.name == "_txtBody").Text;
	}

	static UnitDiscussionItem Post(Component board, string body)
	{
		return Shown<UnitDiscussionItem>(board).Single(i => Body(i) == body);
	}

	[Fact]
	public void Hero_board_shows_the_heros_posts_refuses_an_empty_post_and_takes_a_typed_one_a_like_and_a_delete()
	{
		int level = PlayerInfo.Shared.Level;
		try
		{
			UnitInfo detail = OpenHeroDetail("u_31");
			Press(detail, "tk2dEvent_Discussion");
			UnitDiscussionUI board = Opened<UnitDiscussionUI>(PopupType.UnitDiscussionUI);
			// The veteran knight's posts: the best one pinned on top, then the latest.
			Assert.True(Game.RunUntil(() => Shown<UnitDiscussionItem>(board).Length == 3, 120));
			UnitDiscussionItem[] posts = Shown<UnitDiscussionItem>(board);
			Assert.Equal(new[] { "Best tank for the desert.", "Train him before the grade-up.", "Best tank for the desert." }, posts.Select(Body).ToArray());
			Assert.Equal(new[] { true, false, false }, posts.Select(i => i.transform.Find("_sprBest").gameObject.activeSelf).ToArray());

			// Level 1: the board is read, not written.
			TypeIn(board, "Strong shield.");
			Press(board, "tk2dEvent_Confirm");
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			Assert.Equal("Level too low", CoreServer.OpenMessageBox().TitleStr);
			ConfirmMessage();

			PlayerInfo.Shared.Level = 7;
			TypeIn(board, "");
			Press(board, "tk2dEvent_Confirm");
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			Assert.Equal("Nothing to post", CoreServer.OpenMessageBox().TitleStr);
			ConfirmMessage();

			TypeIn(board, "Strong shield.");
			Press(board, "tk2dEvent_Confirm");
			Assert.True(Game.RunUntil(() => Shown<UnitDiscussionItem>(board).Length == 4, 120));
			UnitDiscussionItem mine = Post(board, "Strong shield.");
			Assert.Equal("LV7", Text(mine, "_txtLevel"));
			Assert.Equal("", board.GetComponentInChildren<tk2dUITextInput>().Text);

			// Another player's post takes one like; a second is refused.
			UnitDiscussionItem ria = Post(board, "Train him before the grade-up.");
			Press(ria, "tk2dEvent_Like");
			Assert.Equal("4", Text(ria, "_txtDDabongCnt"));
			Press(ria, "tk2dEvent_Like");
			Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 60));
			Assert.Equal("Already liked", CoreServer.OpenMessageBox().TitleStr);
			ConfirmMessage();

			// The player's own post is deleted by its delete button.
			Press(mine, "tk2dEvent_Delete");
			Assert.True(Game.RunUntil(() => Shown<UnitDiscussionItem>(board).Length == 3, 120));
			Assert.DoesNotContain(Shown<UnitDiscussionItem>(board), i => Body(i) == "Strong shield.");
		}
		finally
		{
			PlayerInfo.Shared.Level = level;
		}
	}

	internal static PartySelectUIUnitInfo Tile(PartySelectUI party, string unitKey)
	{
		return Shown<PartySelectUIUnitInfo>(party).Single(i => i._unitDefinition != null && i._unitDefinition.key == unitKey);
	}

	/// <summary>From the lobby, the first stage's party select, taking input.</summary>
	static PartySelectUI StagePartySelect()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_StageSelect");
		EngineHost.Run(5);
		Press(Object.FindObjectsOfType<EpisodeSeasonSelectItem>().First(i => i.transform.parent.name == "content" && i.gameObject.activeInHierarchy), "OnStartBtnClick");
		EngineHost.Run(5);
		Press(StageSelectUIManager.Shared, "BtnPlay");
		Assert.True(Game.RunUntil(() => PartySelectUI.Shared != null && tk2dUIManager.Instance.InputEnabled, 300));
		EngineHost.Run(5);
		return PartySelectUI.Shared;
	}

	[Fact]
	public void Party_select_friend_tab_lists_the_friends_leaders_and_one_joins_the_party_once_a_place_is_free()
	{
		// The stage party (its goddess left unset) takes the place of the player's goddess: put back after.
		string goddess = PlayerInfo.Shared.SelectedSister;
		PartySelectUI party = StagePartySelect();
		List<string> before = new List<string>(party._preset.PartyIDList);
		try
		{
			Assert.DoesNotContain("", before);
			Transform tabs = party.transform.Find("_toggleCategory");

			// The knight held half a second shows his hero skill's balloon and stays in the party; let go, it closes.
			tk2dUIItem held = Tile(party, "u_12").GetComponent<tk2dUIItem>();
			Assert.True(held.SimulatePress());
			EngineHost.Run(15);
			IconDescriptionMoving balloon = party.GetComponentInChildren<IconDescriptionMoving>();
			Assert.True(balloon != null, "no balloon after a hold");
			Assert.Equal(new[] { "Slash", "Cuts the enemy in front for three times the attack damage." }, new[] { Field<tk2dTextMesh>(balloon, "txtName").text, Field<tk2dTextMesh>(balloon, "txtDesc").text });
			held.SimulateRelease();
			Assert.False(balloon.gameObject.activeInHierarchy);
			Assert.Equal(before, party._preset.PartyIDList);

			// The friend tab: the friend's leader, the knight Ria lends; the party is full, so it is refused.
			Assert.True(tabs.Find("friend").GetComponent<tk2dUIItem>().SimulateClick());
			Assert.True(Game.RunUntil(() => Shown<PartySelectUIUnitInfo>(party).Any(i => i._unitDefinition != null), 30));
			Assert.Equal(new[] { "f_ria_1" }, Shown<PartySelectUIUnitInfo>(party).Where(i => i._unitDefinition != null).Select(i => i._unitDefinition.key).ToArray());
			Press(Tile(party, "f_ria_1"), "BtnSelected");
			Assert.DoesNotContain("f_ria_1", party._preset.PartyIDList);
			Assert.Equal(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PARTY_SELECT_FULL"), Object.FindObjectOfType<SimpleNotice>().GetComponentInChildren<tk2dTextMesh>().text);

			// One of the player's heroes leaves (the all tab); then the friend's knight takes the place.
			Assert.True(tabs.Find("all").GetComponent<tk2dUIItem>().SimulateClick());
			Press(Tile(party, before[2]), "BtnSelected");
			Assert.Equal("", party._preset.PartyIDList[2]);
			Assert.True(tabs.Find("friend").GetComponent<tk2dUIItem>().SimulateClick());
			Press(Tile(party, "f_ria_1"), "BtnSelected");
			Assert.Equal(new[] { before[0], before[1], "f_ria_1" }, party._preset.PartyIDList.ToArray());
			Assert.Contains(PlayerInfo.Shared.party, u => u != null && u.key == "f_ria_1");
		}
		finally
		{
			party._preset.PartyIDList.Clear();
			party._preset.PartyIDList.AddRange(before);
			party._preset.Apply();
			PlayerInfo.Shared.SelectedSister = goddess;
		}
	}

	[Fact]
	public void Party_select_takes_the_heroes_of_the_named_party_chosen_from_its_presets_panel()
	{
		string goddess = PlayerInfo.Shared.SelectedSister;
		PartySelectUI party = StagePartySelect();
		List<string> before = new List<string>(party._preset.PartyIDList);
		string sister = party._preset.SisterID;
		try
		{
			// The panel opens; the named party pressed takes the party's places.
			PartyPresetSelect presets = party.GetComponentInChildren<PartyPresetSelect>();
			Press(presets, "Btn_Open");
			PartyPresetSelectItem teamA = Shown<PartyPresetSelectItem>(party).Single(i => i.Preset != null);
			Press(teamA, "OnSelectPreset");
			Assert.Equal(teamA.Preset.PartyIDList.ToArray(), party._preset.PartyIDList.ToArray());
		}
		finally
		{
			party._preset.PartyIDList.Clear();
			party._preset.PartyIDList.AddRange(before);
			party._preset.SisterID = sister;
			party._preset.Apply();
			PlayerInfo.Shared.SelectedSister = goddess;
		}
	}

	[Fact]
	public void WeaponManage_lists_the_heroes_and_their_weapons()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_WeaponManage");
		WeaponManageUI forge = Opened<WeaponManageUI>(PopupType.WeaponManageUI);

		Assert.Equal(PlayerInfo.Shared.ownUnits.Select(u => u.key).OrderBy(k => k).ToArray(), Shown<WeaponUI_UnitView>(forge).Select(v => v.Def.key).OrderBy(k => k).ToArray());
		string[] weapons = Shown<WeaponUI_WeaponView>(forge).Where(v => !v.IsIncrease).Select(v => v.Def.keyname).OrderBy(k => k).ToArray();
		Assert.Equal(PlayerInfo.Shared.ownWeapons.Select(w => w.keyname).OrderBy(k => k).ToArray(), weapons);
		Assert.Contains("w_31", weapons);
		Assert.Equal(weapons.Length + "/50", forge.GetComponentsInChildren<tk2dTextMesh>(true).First(t => t.name == "_txtItemCount").text);
	}

	[Fact]
	public void WeaponManage_equips_the_opened_weapon_on_the_picked_hero()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_WeaponManage");
		WeaponManageUI forge = Opened<WeaponManageUI>(PopupType.WeaponManageUI);

		// The veteran knight, then the paladin, each takes a spare sword no hero holds: a held one offers only its unequip.
		foreach (var pick in new[] { new { Hero = "u_31", Sword = "w_69", Character = "cha_knight_3" }, new { Hero = "u_46", Sword = "w_65", Character = "cha_paladin" } })
		{
			Press(Shown<WeaponUI_UnitView>(forge).First(v => v.Def.key == pick.Hero), "OnSelect");
			WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == pick.Sword);
			Assert.True(sword.IsEquipable);
			Press(sword, "OnSelect");
			Assert.True(sword.IsOn);
			Press(sword, "OnEquip");

			// The server answers that the hero holds the sword and is still who he was.
			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.First(u => u.key == pick.Hero).weaponKey == pick.Sword, 300), pick.Hero);
			Assert.Equal(pick.Character, PlayerInfo.Shared.ownUnits.First(u => u.key == pick.Hero).characterKey);
		}
	}

	[Fact]
	public void WeaponManage_ring_tab_lists_the_rings_and_appraises_one()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_WeaponManage");
		WeaponManageUI forge = Opened<WeaponManageUI>(PopupType.WeaponManageUI);
		Press(forge, "tk2dEvent_Ring");

		WeaponUI_RingView ring = Shown<WeaponUI_RingView>(forge).Single(v => !v.IsIncrease);
		Assert.Equal("r_1", ring.Def.keyname);
		Assert.False(ring.Def.IsAppraise);
		Press(ring, "OnSelect");
		Press(ring, "OnAppraise");

		Assert.True(Game.RunUntil(() => ring.Def.IsAppraise, 300));
		Assert.True(PlayerInfo.Shared.ownRings.Single(r => r.keyname == "r_1").IsAppraise);
		// Appraised, its attack roll of 25 in 10 to 30 shows as good; it sells for its grade's 100 gold.
		Assert.True(Game.RunUntil(() => Text(ring, "_mainOptionRank") == TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_OPTION_GOOD"), 60));
		Assert.Equal("100", Text(ring, "_sellCost"));
	}

	[Fact]
	public void Weapon_upgrade_shows_what_the_sword_becomes_and_locks_until_the_player_has_the_iron()
	{
		long iron = PlayerInfo.Shared.Iron;
		try
		{
			foreach (long have in new long[] { 0, 20 })
			{
				PlayerInfo.Shared.Iron = have;
				AtLobby();
				Press(LobbyUIManager.Shared, "tk2dEvent_WeaponManage");
				WeaponManageUI forge = Opened<WeaponManageUI>(PopupType.WeaponManageUI);
				WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == "w_68");
				Press(sword, "OnSelect");
				Press(sword, "OnUpgrade");
				WeaponUpgradeUI upgrade = Opened<WeaponUpgradeUI>(PopupType.WeaponUpgrade);

				Assert.Equal("Oathkeeper+", Text(upgrade, "_newWeaponName"));
				Assert.Equal("20", Text(upgrade, "_ironCost"));
				Assert.Equal("500", Text(upgrade, "_goldCost"));
				// Twenty iron are needed: the confirm button is covered until the player has them.
				Assert.Equal(have < 20, upgrade.transform.Find("_lock").gameObject.activeSelf);
				Dispose();
			}
		}
		finally
		{
			PlayerInfo.Shared.Iron = iron;
		}
	}

	[Fact]
	public void Option_convert_cost_grows_with_each_convert_to_its_cap_and_only_a_capped_slot_offers_the_reset()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_WeaponManage");
		WeaponManageUI forge = Opened<WeaponManageUI>(PopupType.WeaponManageUI);
		WeaponUI_WeaponView sword = Shown<WeaponUI_WeaponView>(forge).First(v => !v.IsIncrease && v.Def.keyname == "w_31");
		Press(sword, "OnSelect");
		Press(sword, "OnRemodel");
		RemodelUI remodel = Opened<RemodelUI>(PopupType.RemodelUI);

		// Slot 1 was converted 3 times: 100 + 3 x 50 = 250, capped at 200. Slot 2 never: 100.
		Transform slot1 = remodel.transform.Find("_remodelInfo1"), slot2 = remodel.transform.Find("_remodelInfo2");
		Assert.Equal("200", Text(slot1, "_cost"));
		Assert.Equal("100", Text(slot2, "_cost"));
		Assert.True(slot1.Find("_weaponConvertCostReset").gameObject.activeSelf);
		Assert.False(slot2.Find("_weaponConvertCostReset").gameObject.activeSelf);

		Press(slot1.GetComponent<RemodelUIView>(), "OnReset");
		WeaponInitUI reset = Opened<WeaponInitUI>(PopupType.WeaponInitUI);
		Assert.Equal("200", Text(reset, "_before"));
		Assert.Equal("100", Text(reset, "_after"));
		Assert.Equal("20", Text(reset, "_cost"));
	}

	[Fact]
	public void Rune_lists_the_heroes_who_learn_runes_and_their_class_runes()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_Rune");
		RuneUIController book = Opened<RuneUIController>(PopupType.Rune);

		// Only heroes above grade 2 learn runes: the grade 3 heroes (Leon, of the higher level, first; the knight), not the grade 1 or 2 ones.
		Assert.Equal(new[] { "u_92", "u_31" }, Shown<Rune_UnitView>(book).Select(v => v.Def.key).ToArray());
		Assert.Equal(new[] { "WA_NORMAL_BASH_1" }, Shown<Rune_ItemView>(book).Select(v => v.Def.Id).ToArray());
	}

	[Fact]
	public void Rune_learned_by_the_veteran_knight_plays_the_lesson_and_confirms_the_rune()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_Rune");
		RuneUIController book = Opened<RuneUIController>(PopupType.Rune);
		Press(Shown<Rune_UnitView>(book).Single(v => v.Def.key == "u_31"), "OnClick");
		Rune_ItemView bash = Shown<Rune_ItemView>(book).Single(v => v.Def.Id == "WA_NORMAL_BASH_1");
		Press(bash, "OnToggle");
		// The rune's card slides open before it can be learned; the player waits for it.
		Assert.True(bash.IsOn);
		EngineHost.Run(60);
		Press(bash, "OnEquip");

		// The server teaches the rune; the rune master's lesson plays in the lobby, then the rune is confirmed.
		LearnRuneConfirmUI learned = Opened<LearnRuneConfirmUI>(PopupType.LearnRuneConfirmUI);
		Assert.Equal("WA_NORMAL_BASH_1", PlayerInfo.Shared.ownUnits.First(u => u.key == "u_31").normalPassiveKey);
		Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 120));
		Press(learned, "tk2dEvent_Confirm");
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.Rune, 120));
	}

	[Fact]
	public void Dictionary_shows_every_hero_and_unlocks_the_collected_ones()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_Dictionary");
		CollectionUIManager collection = Opened<CollectionUIManager>(PopupType.CollectionUI);

		CollectionUnitButton[] units = Shown<CollectionUnitButton>(collection);
		// The knight's line and Leon are listed; the grade 1 class heroes and the sellsword, of rarity NORMAL, are counted but not listed.
		Assert.Equal(new[] { "cha_knight", "cha_knight_3", "cha_knight_4", "cha_knight_5", "cha_knight_6", "CHA_WA_3_9" }, units.Select(u => u.CharDefinition.keyname).OrderBy(k => k).ToArray());
		Assert.EndsWith("1/22", collection.txtUnitCount.text);
	}

	[Fact]
	public void WeaponDictionary_shows_the_hero_weapons_and_unlocks_the_collected_ones()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_WeaponDictionary");
		WeaponCollectionUIManager collection = Opened<WeaponCollectionUIManager>(PopupType.WeaponCollectionUI);

		// The sword the player holds is collected (an upgrade adds what it forged).
		Assert.Contains("wpn_sword_01", collection.collectedWeaponIDList);
		Assert.Equal(new[] { "WEP_SW_2_2", "wpn_sword_01", "wpn_sword_02", "wpn_sword_03", "wpn_sword_04", "wpn_sword_05", "wpn_sword_A1", "wpn_sword_L1", "wpn_sword_L2", "wpn_sword_L3" }, Shown<WeaponCollectionButton>(collection).Select(b => b.Definition.keyname).OrderBy(k => k).ToArray());
	}

	[Fact]
	public void Library_lists_its_books_and_a_book_opens_its_collection()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_Library");
		LibraryUIController library = Opened<LibraryUIController>(PopupType.Library);

		LibraryUIItem[] books = Shown<LibraryUIItem>(library);
		Assert.Equal(5, books.Length);
		Press(books[0], "tk2dEvent_OnClick");
		Opened<CollectionUIManager>(PopupType.CollectionUI);
	}

	[Fact]
	public void Hero_story_plays_an_unlocked_chapter_and_claims_its_reward_a_locked_chapter_has_no_play_button()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_Library");
		LibraryUIController library = Opened<LibraryUIController>(PopupType.Library);
		Press(Shown<LibraryUIItem>(library).Single(b => Text(b, "_title") == "Hero Stories"), "tk2dEvent_OnClick");
		HeroStoryUIController stories = Opened<HeroStoryUIController>(PopupType.HeroStory);
		Press(Shown<HeroStoryCategoryUIItem>(stories).Single(), "tk2dEvent_OnClick");

		// The squire's vow needs the first stage cleared, which the player did; the desert watch needs the third.
		HeroStoryContentUIItem[] chapters = Shown<HeroStoryContentUIItem>(stories);
		Assert.Equal(new[] { "HS_KNIGHT_1", "HS_KNIGHT_2" }, chapters.Select(c => c.Def.ID).ToArray());
		Assert.Equal(new[] { "The Squire's Vow", "The Desert Watch" }, chapters.Select(c => Text(c, "_textDesc")).ToArray());
		Assert.Equal("100", Text(chapters[0], "_textReward"));
		Assert.False(TryPress(chapters[1], "tk2dEvent_PlayCutscene"));
		// Its condition, pressed, tells the stage to clear.
		Press(chapters[1].transform.Find("cond0"), "tk2dEvent_OnDetailInfo");
		Assert.Equal("Clear [Normal 1-3]Stage 1-3 to unlock", Field<List<AlphaText>>(Field<AlphaTextStream>(CommonDescription.Inst, "_descStream"), "_lines")[0].Text);

		// The chapter's scene plays; at its end the reward is claimed and the chapter is done.
		Press(chapters[0], "tk2dEvent_PlayCutscene");
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.SQ_04, 120));
		Opened<ConfirmWithPortrait>(PopupType.ConfirmWithPortrait);
		Assert.True(Game.RunUntil(() => chapters[0].Def.IsDone(), 300));
		Assert.False(chapters[0].Def.HasReward());
	}

	[Fact]
	public void Illustrations_open_a_collected_heros_portrait_step_to_the_next_one_and_turn_it_upright()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_Library");
		LibraryUIController library = Opened<LibraryUIController>(PopupType.Library);
		Press(Shown<LibraryUIItem>(library).Single(b => Text(b, "_title") == "Illustrations"), "tk2dEvent_OnClick");
		IllustCollectionUIManager illustrations = Opened<IllustCollectionUIManager>(PopupType.IllustCollectionUI);

		// Every hero with a portrait has a tile; the two collected ones take a tap, the others not.
		IllustCollectionButton[] tiles = Shown<IllustCollectionButton>(illustrations);
		Assert.Equal(22, tiles.Length);
		Assert.Equal(new[] { "cha_knight", "cha_knight_3" }, tiles.Where(t => t.GetComponent<BoxCollider>().enabled).Select(t => t.CharDefinition.keyname).OrderBy(k => k).ToArray());
		Assert.Equal("Collected 2/22", illustrations.txtUnitCount.text);

		// A class tab lists that class only: the templar is the one paladin.
		Press(illustrations, "tk2dEvent_Paladin");
		Assert.Equal(new[] { "cha_templar" }, Shown<IllustCollectionButton>(illustrations).Select(t => t.CharDefinition.keyname));
		Assert.Equal("Paladins collected 0", illustrations.txtUnitCount.text);
		Press(illustrations, "tk2dEvent_All");

		Press(Shown<IllustCollectionButton>(illustrations).Single(t => t.CharDefinition.keyname == "cha_knight"), "tk2dEvent_OpenDetail");
		IllustUIController portrait = Opened<IllustUIController>(PopupType.IllustUIController);
		CharacterNavigator navigator = portrait.GetComponentInChildren<CharacterNavigator>();
		Assert.Equal(0, navigator.CurrIdx);

		// The next collected hero: the veteran knight, the last, so only the way back is left.
		Press(navigator, "tk2d_OnBtnRight");
		Assert.Equal(1, navigator.CurrIdx);
		Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 60));
		Assert.True(navigator.transform.Find("_btnLeft").gameObject.activeSelf);
		Assert.False(navigator.transform.Find("_btnRight").gameObject.activeSelf);

		// Upright: the arrows go, the frame turns; the exit turns it back before it closes.
		Press(portrait, "tk2dEvent_Rotate");
		Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 120));
		Assert.False(navigator.gameObject.activeSelf);
		Press(portrait, "tk2dEvent_OnExit");
		Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled && navigator.gameObject.activeSelf, 120));
		Press(portrait, "tk2dEvent_OnExit");
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.IllustCollectionUI, 60));
	}

	[Fact]
	public void CutsceneReview_slides_a_chapter_in_and_replays_its_seen_cutscene_not_the_unseen_one()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_CutsceneReview");
		CutsceneCollectionUI review = Opened<CutsceneCollectionUI>(PopupType.CutsceneCollectionUI);
		CutsceneCollectionItem chapter = Shown<CutsceneCollectionItem>(review).Single();
		Transform chapters = review.transform.Find("_itemScoll");
		float shownAt = chapters.localPosition.x;

		// The chapter list slides out along the view's curve: part of the way after a few frames.
		Press(chapter, "tk2dEvent_OnClick");
		EngineHost.Run(4);
		Assert.InRange(chapters.localPosition.x, -599f, shownAt - 1f);
		Assert.True(Game.RunUntil(() => Shown<CutsceneCollectionInnerItem>(review).Length == 2 && tk2dUIManager.Instance.InputEnabled, 300));
		Assert.Equal(shownAt, review.transform.Find("_innerItemScroll").localPosition.x);

		// The oath was seen and is picked; the march was not, and its entry stays locked.
		CutsceneCollectionInnerItem[] entries = Shown<CutsceneCollectionInnerItem>(review);
		Assert.Equal(new[] { "viewer_ep1_ch1", "viewer_ep1_ch2" }, entries.Select(e => e.Def.ID).ToArray());
		Assert.False(entries[0].IsLocked);
		Assert.True(entries[1].IsLocked);
		Assert.False(entries[1].ToggleBtn.gameObject.activeInHierarchy);
		Assert.True(entries[0].ToggleBtn.uiItem.SimulateClick());
		Assert.True(entries[0].ToggleBtn.IsOn);

		Press(review, "OnBtnPlay");
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.SQ_02, 120));
		Assert.True(Game.RunUntil(() => PopupUIManager.Shared.GetTopActivePopupType() == PopupType.CutsceneCollectionUI && tk2dUIManager.Instance.InputEnabled, 300));

		Press(review, "OnBtnBack");
		Assert.True(Game.RunUntil(() => Shown<CutsceneCollectionItem>(review).Length == 1 && tk2dUIManager.Instance.InputEnabled, 300));
		Assert.Equal(shownAt, chapters.localPosition.x);
	}

	[Fact]
	public void SisterRoom_shows_the_goddesses_and_another_one_joins()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_SisterRoom");
		SisterRoomController room = Opened<SisterRoomController>(PopupType.SisterRoom);

		Dictionary<string, SisterView> views = Shown<SisterView>(room).ToDictionary(v => v.Def.Id);
		Assert.Equal(SisterView.ETYPE.Selected, views["SIS_FOREST"].Type);
		Assert.Equal(SisterView.ETYPE.Unlocked, views["SIS_SEA"].Type);

		Press(views["SIS_SEA"], "OnClick");
		Press(room.GetComponentInChildren<SisterViewController>(), "SendSetSister");
		Assert.True(Game.RunUntil(() => views["SIS_SEA"].Type == SisterView.ETYPE.Selected, 300));
		Assert.Equal(SisterView.ETYPE.Unlocked, views["SIS_FOREST"].Type);
		Assert.Equal("ps_2", PlayerInfo.Shared.partyPreset[PlayerInfo.Shared.PresetIndex].SisterID);
	}

	[Fact]
	public void SisterRoom_talk_plays_a_topic_then_her_greeting_again_and_her_topics_come_back()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_SisterRoom");
		SisterRoomController room = Opened<SisterRoomController>(PopupType.SisterRoom);
		Press(Shown<SisterView>(room).Single(v => v.Type == SisterView.ETYPE.Selected), "OnClick");
		EngineHost.Run(5);
		Press(room, "Talk");
		Dialogue talk = Opened<DialogueManager>(PopupType.Dialogue).GetComponentInChildren<Dialogue>();
		DialogueTalkBox box = talk.GetComponentInChildren<DialogueTalkBox>();
		// Taps until her topics show; the lines read on the way.
		System.Func<List<string>> tapToTopics = () =>
		{
			List<string> lines = new List<string>();
			for (int taps = 0; taps < 12 && Shown<DialogueMenu>(talk).Length == 0; taps++)
			{
				if (lines.Count == 0 || lines[lines.Count - 1] != box.Content) lines.Add(box.Content);
				Press(talk, "NextHandler");
				EngineHost.Run(3);
			}
			Assert.True(Shown<DialogueMenu>(talk).Length > 0, "her topics do not come back");
			return lines;
		};
		List<string> greeting = tapToTopics();
		Assert.Equal(2, greeting.Count);

		// A topic read to its end: her greeting plays once more, then her topics are offered again.
		Press(Shown<DialogueMenu>(talk).Last(), "OnClick");
		EngineHost.Run(3);
		List<string> after = tapToTopics();
		Assert.Equal(greeting, after.Skip(after.Count - 2));
		Assert.Empty(after.Take(after.Count - 2).Intersect(greeting));
	}

	[Fact]
	public void CostumeManage_lists_the_costumes_and_two_knights_each_wear_one()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_CostumeManage");
		CostumeManageUI wardrobe = Opened<CostumeManageUI>(PopupType.CostumeManageUI);

		CostumeInfo[] costumes = Shown<CostumeInfo>(wardrobe);
		Assert.Equal(PlayerInfo.Shared.ownCostumes.Select(c => c.ID).OrderBy(k => k).ToArray(), costumes.Select(c => c.Definition.ID).OrderBy(k => k).ToArray());
		// The first knight wears one costume, the knight at his top level another.
		foreach (var pick in new[] { new { Costume = "c_1", Hero = "u_1" }, new { Costume = "c_3", Hero = "u_61" } })
		{
			Press(Shown<CostumeInfo>(wardrobe).Single(c => c.Definition.ID == pick.Costume), "OnClick");

			// Only the heroes the costume fits are offered: the knights, not the veteran knight.
			CostumeWearableCharItem[] heroes = Shown<CostumeWearableCharItem>(wardrobe).Where(h => h.Definition != null).ToArray();
			Assert.Equal(PlayerInfo.Shared.ownUnits.Where(u => u.characterKey == "cha_knight").Select(u => u.key).OrderBy(k => k).ToArray(), heroes.Select(h => h.Definition.key).OrderBy(k => k).ToArray());
			CostumeWearableCharItem knight = heroes.Single(h => h.Definition.key == pick.Hero);
			Press(knight, "OnClick");
			Press(wardrobe, "tk2dEvent_Eqiup");

			Assert.True(Game.RunUntil(() => knight.IsWearing, 300), pick.Hero);
			Assert.Equal(pick.Costume, PlayerInfo.Shared.ownUnits.First(u => u.key == pick.Hero).costumeKey);
		}
	}

	[Fact]
	public void Costume_sell_offers_the_unworn_costumes_skips_a_locked_one_and_sells_the_picked_one_for_its_price()
	{
		AtLobby();
		Press(LobbyUIManager.Shared, "tk2dEvent_CostumeManage");
		CostumeManageUI wardrobe = Opened<CostumeManageUI>(PopupType.CostumeManageUI);
		Press(wardrobe, "tk2dEvent_SetMode_Sell");
		EngineHost.Run(2);

		// A costume a hero wears is not offered.
		CostumeInfo[] offered = Shown<CostumeInfo>(wardrobe);
		Assert.DoesNotContain(offered, c => PlayerInfo.Shared.ownUnits.Any(u => u.costumeKey == c.Definition.ID));
		CostumeInfo cloak = offered.Single(c => c.Definition.ID == "c_2"), locked = offered.Single(c => c.Definition.ID == "c_3");

		// The locked cloak is not taken; the other one adds its price.
		Press(locked, "OnClick");
		Assert.Equal("0", Text(wardrobe, "_txtSellAmount"));
		Press(cloak, "OnClick");
		Assert.Equal("300", Text(wardrobe, "_txtSellAmount"));

		Press(wardrobe, "tk2dEvent_Sell");
		ConfirmMessage();
		SingleRewardPopup reward = Opened<SingleRewardPopup>(PopupType.SingleReward);
		Assert.Equal("300", Text(reward, "_lowerText"));
		Assert.DoesNotContain(PlayerInfo.Shared.ownCostumes, c => c.ID == "c_2");
		Assert.Contains(PlayerInfo.Shared.ownCostumes, c => c.ID == "c_3");
	}

	static T Property<T>(object owner, string name)
	{
		return (T)owner.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
	}

	[Fact]
	public void Shop_costume_is_refused_without_the_jewels_then_bought_for_the_picked_hero_who_wears_it()
	{
		long jewels = PlayerInfo.Shared.Jewels;
		try
		{
			foreach (long have in new long[] { 10, 50 })
			{
				PlayerInfo.Shared.Jewels = have;
				AtLobby();
				Press(LobbyUIManager.Shared, "tk2dEvent_Shop");
				Opened<ShopUIManager>(PopupType.Shop);
				ShopItem tile = Object.FindObjectsOfType<ShopItem>().Single(i => i.gameObject.activeInHierarchy && i.IsSucceedInit
					&& ((ShopCategoryGoods)typeof(ShopItem).GetField("_data", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(i)).Keyname == "COSTUME_KNIGHT_02");
				Press(tile, "tk2dEvent_BuyItem");
				Popup confirm = Opened<Popup>(PopupType.ShopCostumeConfirm);

				// The knights can wear it, the veteran knight not; the first is picked until the player picks another.
				// (The confirm and its hero rows are internal classes of the game: read through their properties.)
				Component[] heroes = confirm.GetComponentsInChildren<Component>().Where(c => c.GetType().Name == "ShopCostumeItem" && c.gameObject.activeInHierarchy).ToArray();
				System.Func<Component, string> key = h => Property<BattleUnitDefinition>(h, "UnitDefinition").key;
				Assert.Equal(PlayerInfo.Shared.ownUnits.Where(u => u.characterKey == "cha_knight").Select(u => u.key).OrderBy(k => k).ToArray(), heroes.Select(key).OrderBy(k => k).ToArray());
				Assert.True(Property<bool>(heroes[0], "Marked"));
				Component picked = heroes.Single(h => key(h) == "u_12");
				Press(picked, "OnClick");
				Assert.True(Property<bool>(picked, "Marked"));
				Assert.False(Property<bool>(heroes[0], "Marked"));
				Press(confirm, "btn_ok_OnClickHandler");
				Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 300));
				if (have < 30)
				{
					// 10 jewels for a 30 jewel costume: nothing is sent.
					Assert.Equal(SimpleMessageBoxPopup.Style.OK_CANCEL, CoreServer.OpenMessageBox().CurrentStyle);
					Program.Tap(CoreServer.OpenMessageBox().BtnCancel);
					Assert.DoesNotContain(PlayerInfo.Shared.ownCostumes, c => c.ID == "c_9");
					Dispose();
					continue;
				}
				Assert.Equal("Costume bought", CoreServer.OpenMessageBox().TitleStr);
				Assert.Equal("c_9", PlayerInfo.Shared.ownUnits.First(u => u.key == "u_12").costumeKey);
				Assert.Equal("cos_knight_02", PlayerInfo.Shared.ownCostumes.Single(c => c.ID == "c_9").Definition.ID);
				Assert.Equal(20, PlayerInfo.Shared.Jewels);

				// Its button leads to the wardrobe, which holds the new costume.
				ConfirmMessage();
				CostumeManageUI wardrobe = Opened<CostumeManageUI>(PopupType.CostumeManageUI);
				Assert.Contains(Shown<CostumeInfo>(wardrobe), c => c.Definition.ID == "c_9");
			}
		}
		finally
		{
			PlayerInfo.Shared.Jewels = jewels;
		}
	}

	[Fact]
	public void Alliance_and_town_buttons_move_the_lobby_street_to_the_rune_and_party_places()
	{
		AtLobby();
		Transform[] places = LobbyUIManager.Shared.Positions;
		Transform rune = places[(int)LobbyUIManager.LobbyState.Rune], party = places[(int)LobbyUIManager.LobbyState.Party];
		Vector3 runeAt = rune.localPosition, partyAt = party.localPosition;
		// Where the scene lays the two places out along the street; the street eases in and stops within a step.
		rune.localPosition = new Vector3(-600f, 0f, 0f);
		party.localPosition = new Vector3(300f, 0f, 0f);
		try
		{
			Press(LobbyUIManager.Shared, "tk2dEvent_Alience");
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled && Mathf.Abs(LobbyUIManager.Shared.CastleObject.position.x - 600f) < 5f, 600));
			Press(LobbyUIManager.Shared, "tk2dEvent_GoToTown");
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled && Mathf.Abs(LobbyUIManager.Shared.CastleObject.position.x + 300f) < 5f, 600));
		}
		finally
		{
			rune.localPosition = runeAt;
			party.localPosition = partyAt;
			LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.Party, null);
			Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 600);
		}
	}
}

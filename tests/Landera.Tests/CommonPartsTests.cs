using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// The parts every screen rests on, used as a player uses them from the lobby: typing on the
/// on-screen keyboard, tapping a message box, the lobby street, answers that name what was picked.
/// </summary>
[Collection("game")]
public class CommonPartsTests : ScreenTests
{
	readonly Game _game;

	public CommonPartsTests(Game game) { _game = game; }

	[Fact]
	public void Coupon_code_is_typed_on_the_keyboard_and_the_message_box_ok_is_tapped()
	{
		AtLobby();
		try
		{
			Press(PlayerInfoBar.Shared, "OpenSetting");
			Press(Opened<DetailSettingUIManager>(PopupType.Setting), "BtnCoupon");
			CouponUI coupon = Opened<CouponUI>(PopupType.CouponUI);
			Assert.False(EngineHost.TypeOnKeyboard("welcome"));

			// The confirm button shows only once a code is typed; the code is sent upper case.
			Assert.False(coupon.transform.Find("_btn_confirm").gameObject.activeSelf);
			tk2dUITextInput input = coupon.transform.Find("textInput").GetComponent<tk2dUITextInput>();
			Assert.True(input.selectionBtn.SimulateClick());
			Assert.True(EngineHost.TypeOnKeyboard("welcome"));
			EngineHost.Run(2);
			Assert.Equal("WELCOME", input.Text);
			Assert.True(coupon.transform.Find("_btn_confirm").gameObject.activeSelf);
			Press(coupon, "Btn_Confirm");

			Assert.True(Game.RunUntil(() => Top == PopupType.CommonMessage));
			Assert.Equal(60, PlayerInfo.Shared.Jewels);
			SimpleMessageBoxPopup box = PopupUIManager.Shared.PopupPool[PopupType.CommonMessage].GetComponent<SimpleMessageBoxPopup>();
			Assert.Equal("Coupon used", box.TitleStr);
			Assert.DoesNotContain(TextLocaleDefinition.NO_DATA_TEXT, box.GetComponentsInChildren<tk2dTextMesh>().Select(t => t.text));
			Program.Tap(box.BtnSingleOk);
			Assert.True(Game.RunUntil(() => Top != PopupType.CommonMessage, 60));
		}
		finally
		{
			CloseAll();
			LobbyTests.RefreshPlayerInfo();
		}
	}

	[Fact]
	public void Lobby_street_buttons_move_the_street_to_their_places()
	{
		AtLobby();
		LobbyUIManager lobby = LobbyUIManager.Shared;
		// The street stops within a few units of a place (it eases in and stops under one unit a frame).
		Action<string, LobbyUIManager.LobbyState> press = (method, state) =>
		{
			Press(PlayerInfoBar.Shared, method);
			Assert.True(Game.RunUntil(() => tk2dUIManager.Instance.InputEnabled, 300));
			float place = -lobby.Positions[(int)state].localPosition.x;
			Assert.True(Math.Abs(place - lobby.CastleObject.position.x) < 5f, method + ": the street is at " + lobby.CastleObject.position.x + ", not at " + place);
		};

		press("tk2dEvent_GoToTown", LobbyUIManager.LobbyState.Party);
		Assert.Equal(PlayerInfoBar.BtnGroupStatus.Town, PlayerInfoBar.Shared.EnableDirectBtnGroup);
		press("tk2dEvent_GoToBattle", LobbyUIManager.LobbyState.PVP);
		Assert.Equal(PlayerInfoBar.BtnGroupStatus.Stage, PlayerInfoBar.Shared.EnableDirectBtnGroup);
		press("tk2dEvent_Alience", LobbyUIManager.LobbyState.Rune);
		Assert.Equal(PlayerInfoBar.BtnGroupStatus.Town, PlayerInfoBar.Shared.EnableDirectBtnGroup);
		press("tk2dEvent_GoToTown", LobbyUIManager.LobbyState.Party);
	}

	[Fact]
	public void Equipping_a_weapon_answers_that_the_picked_hero_holds_it()
	{
		AtLobby();
		try
		{
			Press(LobbyUIManager.Shared, "tk2dEvent_WeaponManage");
			WeaponManageUI forge = Opened<WeaponManageUI>(PopupType.WeaponManageUI);

			Press(forge.GetComponentsInChildren<WeaponUI_UnitView>().First(v => v.Def != null && v.Def.key == "u_12"), "OnSelect");
			// A spare sword no hero holds: a held one offers only its unequip.
			WeaponUI_WeaponView sword = forge.GetComponentsInChildren<WeaponUI_WeaponView>().First(v => !v.IsIncrease && v.Def != null && v.Def.keyname == "w_69");
			Press(sword, "OnSelect");
			Press(sword, "OnEquip");

			Assert.True(Game.RunUntil(() => PlayerInfo.Shared.ownUnits.First(u => u.key == "u_12").weaponKey == "w_69", 300));
			Assert.Equal("cha_knight", PlayerInfo.Shared.ownUnits.First(u => u.key == "u_12").character.GetDefinitionKeyName());
		}
		finally
		{
			// The player's heroes as the server holds them, for the tests that follow.
			FetchHeroesAgain();
		}
	}

	[Fact]
	public void A_second_start_in_a_new_process_downloads_no_data_sheet_again_and_only_a_changed_bundle()
	{
		// This process's boot has filled the app's data folder; the host starts as a new process. The kept
		// bundle map is not the one the patch list names any more (another CRC-32): that one file is fetched again.
		File.WriteAllText(Path.Combine(UDownload.TemporaryCachePath, "CDN_Resources", "BundleMap.txt"), "an older map");
		string output = StartHost("--frames 3000", null);
		Assert.Contains("sha1.json 200", output);
		Assert.DoesNotContain(".data 200", output);
		Assert.Contains("CDN_Resources/BundleMap.txt 200", output);
		Assert.DoesNotContain("CDN_Resources/SKIN_unit.txt 200", output);
	}

	[Fact]
	public void The_settings_and_the_image_notices_not_today_are_kept_at_the_next_start()
	{
		// A device of its own, started twice: the first start ticks the image notice's "not today" and turns
		// on the detail tab's first switch (power saving); the second shows only the text notice and the switch on.
		string home = Path.Combine(Path.GetTempPath(), "landera-prefs-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(home);
		try
		{
			string first = StartHost("--not-today --press OpenSetting --press BtnDetailSettingTap --press BtnItem", home);
			Assert.Contains("[host] pressed ImageNoticeBox.checkBox", first);
			Assert.Contains("[host] pressed BtnItem (on)", first);
			string second = StartHost("--press OpenSetting --press BtnDetailSettingTap --press BtnItem", home);
			Assert.Contains("[host] pressed the back button on SimpleMessageScrollBoxPopup", second);
			Assert.DoesNotContain("ImageNoticeBox", second);
			Assert.Contains("[host] pressed BtnItem (off)", second);
		}
		finally
		{
			Directory.Delete(home, true);
		}
	}

	/// <summary>The host started as a new process (with its data under another home folder, as on another device, when one is named); what it printed, once it reached the lobby and ended.</summary>
	static string StartHost(string args, string home)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + args)
		{
			WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
		};
		if (home != null) start.Environment["XDG_DATA_HOME"] = home;
		using (Process host = Process.Start(start))
		{
			System.Threading.Tasks.Task<string> errors = host.StandardError.ReadToEndAsync();
			string output = host.StandardOutput.ReadToEnd();
			Assert.True(host.WaitForExit(120000));
			Assert.True(host.ExitCode == 0, output + errors.Result);
			return output;
		}
	}

	[Fact]
	public void Boot_unpacks_the_skin_bundles_and_the_knights_skin_loads()
	{
		Assert.DoesNotContain("Not exist:", _game.BootLog);
		Assert.True(File.Exists(Path.Combine(UDownload.TemporaryCachePath, "SKIN", "cha_knight")));
		Texture2D skin = LANDERA.Resources.Load<Texture2D>("SKIN/cha_knight");
		Assert.NotNull(skin);
		Assert.Equal("cha_knight", skin.name);
	}

	[Fact]
	public void Crash_reports_reach_the_stand_in_server()
	{
		Assert.Contains("POST /v2/log INFO LogNCrash Init", _game.BootLog);
		// The chat's connection error holds a newline: valid JSON, the server prints its body (newline as a space).
		Assert.Contains("POST /v2/log INFO Chatting Connection Error ConnectionFailed", _game.BootLog);

		// A report kept while offline, its message holding a quote, a backslash and a carriage return,
		// is read back from the queue's file and sent.
		string printed = Game.Printed(() =>
		{
			Toast.LogNCrash.Implementation.LogNCrashQueue.Instance.Enqueue("ERROR", "Saved to \"C:\\data\"\r", "at A\r\nat B");
			Toast.LogNCrash.Implementation.LogNCrashQueue.Instance.Dequeue();
			// Exceptions logged with a message, never thrown (their trace empty), one of a type with no namespace.
			lcLogNCrash.sendInfo("Not saved", new IOException("disk"));
			lcLogNCrash.sendInfo("Not found", new Lost());
			EngineHost.Run(5);
		});
		Assert.Contains("POST /v2/log ERROR Saved to \"C:\\data\"", printed);
		// It goes with its trace, as a crash report: a new session starts after it.
		Assert.Contains("POST /v2/log INFO LogNCrash Auto Init", printed);
		Assert.Contains("POST /v2/log INFO Not saved", printed);
		Assert.Contains("POST /v2/log INFO Not found", printed);
		// Plain logs after them are no crash dumps.
		Assert.Equal("logncrash-log", Toast.LogNCrash.LogNCrash.GetLogSource());
	}

	// An exception type with no namespace.
	class Lost : Exception { }

	[Fact]
	public void The_lobby_shows_its_texts()
	{
		AtLobby();
		Assert.DoesNotContain(TextLocaleDefinition.NO_DATA_TEXT, UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.text));
		Assert.DoesNotContain(TextLocaleDefinition.NO_DATA_TEXT, UnityEngine.Object.FindObjectsOfType<DynamicText>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.Text));
		// No exp buff runs: its time is hidden with its timer.
		Assert.False(PlayerInfoBar.Shared.explefttime.gameObject.activeInHierarchy, PlayerInfoBar.Shared.explefttime.text);
	}

	[Theory]
	[InlineData(PopupType.ConfirmWithPortrait, typeof(ConfirmWithPortrait))]
	[InlineData(PopupType.Login, typeof(LoginUIManager))]
	[InlineData(PopupType.Login_Single, typeof(LoginUIManager))]
	[InlineData(PopupType.RewardConfirmUI, typeof(RewardConfirmUI))]
	[InlineData(PopupType.DownloadPopup, typeof(DownloadPopup))]
	[InlineData(PopupType.CollectionHTGManager, typeof(CollectionHTGManager))]
	[InlineData(PopupType.WeaponCollectionHTG, typeof(WeaponCollectionHTG))]
	public void Common_popups_open_with_their_controller_and_their_buttons_reach_it(PopupType type, Type controller)
	{
		AtLobby();
		GameObject popup = PopupUIManager.Shared.CreatePopup(type, true).gameObject;
		EngineHost.Run(2);
		Assert.Contains(popup.GetComponents<Component>(), controller.IsInstanceOfType);
		Assert.Equal(type, Top);
		foreach (tk2dUIItem item in popup.GetComponentsInChildren<tk2dUIItem>(true).Where(i => i.SendMessageOnClickMethodName.Length > 0))
			Assert.NotNull(item.sendMessageTarget.GetComponents<Component>().Select(c => c.GetType().GetMethod(item.SendMessageOnClickMethodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)).FirstOrDefault(m => m != null));
	}

	[Fact]
	public void Confirm_with_portrait_closes_by_its_dialogues_ok_and_runs_the_confirmation()
	{
		AtLobby();
		bool confirmed = false;
		ConfirmWithPortrait popup = PopupUIManager.Shared.CreatePopup(PopupType.ConfirmWithPortrait, true).GetComponent<ConfirmWithPortrait>();
		popup.SetTitle("title").SetOnConfirm(() => confirmed = true);
		EngineHost.Run(2);
		Press(popup, "tk2dEvent_Confirm");
		EngineHost.Run(2);
		Assert.True(confirmed);
		Assert.NotEqual(PopupType.ConfirmWithPortrait, Top);
	}

	[Theory]
	[InlineData("UI/Common/CommonDescription", typeof(CommonDescription))]
	[InlineData("UI/Common/IconDescriptionMoving", typeof(IconDescriptionMoving))]
	[InlineData("UI/Common/ItemInfoDescription", typeof(ItemInfoDescription))]
	[InlineData("UI/Common/ItemInfoDescription_Data", typeof(ItemInfoDescription_Data))]
	[InlineData("UI/Portrait/PortraitPart", typeof(PortraitPart))]
	[InlineData("UI/ShareToggleGroup_BtnB", typeof(ShareToggleGroupControl))]
	[InlineData("UI/Common/Block", typeof(tk2dSprite))]
	public void Shared_parts_are_made_from_their_views(string path, Type part)
	{
		GameObject made = UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;
		Assert.Contains(made.GetComponents<Component>(), part.IsInstanceOfType);
		UnityEngine.Object.Destroy(made);
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// The start: plays Unity's part. Starts the stand-in game server on 127.0.0.1, sends the game's
/// server host names there, loads the first scene and runs the frames, printing the game's log.
/// Usage: Host [--frames N] [--guest N] [--not-today] [--lobby 127.0.0.1:PORT] [--multi 127.0.0.1:PORT] [--press MESSAGE | --type TEXT | --await TEXT | --scene NAME]... [--stay SECONDS]
/// Host --server lobby|game [-option value ...] (ServerMode)
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		if (Array.IndexOf(args, "--server") >= 0) return ServerMode.Run(args);
		_notToday = Array.IndexOf(args, "--not-today") >= 0;
		args = Array.FindAll(args, a => a != "--not-today");
		int frames = 3000;
		List<string[]> steps = new List<string[]>();
		double stay = 0;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
			else if (args[i] == "--guest") HSPCore.Guest = int.Parse(args[i + 1]);
			else if (args[i] == "--lobby") EngineHost.HostMap["chat.example"] = args[i + 1];
			else if (args[i] == "--multi") EngineHost.HostMap["multi.example"] = args[i + 1];
			else if (args[i] == "--press" || args[i] == "--type" || args[i] == "--await" || args[i] == "--scene") steps.Add(new[] { args[i], args[i + 1] });
			else if (args[i] == "--stay") stay = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
		}

		// The guest's member number: its answer files on the stand-in server are chosen by it (playerid=<member number>).
		Console.WriteLine("[host] member number {0}", HSPCore.GuestMemberNo);
		GameServer server = StartServer();
		ChatCommunicator.OnReceiveChat += def => { _chat.Add(def.GetFullMsg()); Console.WriteLine("[host] chat: {0}", def.GetFullMsg()); };
		int frame = Boot(frames);
		EngineHost.Run(30);
		bool played = Scenes.Current == "UI_Home" && Play(steps, stay);

		Console.WriteLine("[host] stopped in scene {0} ({1} frames, then 30 more)", Scenes.Current, frame);
		server.Stop();
		return Scenes.Current == "UI_Home" && played ? 0 : 1;
	}

	/// <summary>
	/// What a player does in the lobby, in order, at 30 frames a second: --press MESSAGE presses the item
	/// shown that sends that message (its click message or its toggle's message), else the item or the button
	/// the game's touch handling takes of that name, once it shows; --type TEXT types on the on-screen keyboard once it
	/// is open; --await TEXT waits until a chat line holding that text has shown; --scene NAME waits until
	/// that scene is loaded. Then the frames run on for
	/// the seconds to stay. False when a step waited 30 s in vain, not counting the time a fight runs.
	/// </summary>
	static readonly List<string> _chat = new List<string>();

	static bool Play(List<string[]> steps, double stay)
	{
		foreach (string[] step in steps)
		{
			DateTime until = DateTime.UtcNow.AddSeconds(30);
			while (!(step[0] == "--press" ? Press(step[1]) : step[0] == "--type" ? EngineHost.TypeOnKeyboard(step[1]) : step[0] == "--scene" ? Scenes.Current == step[1] : _chat.Exists(line => line.Contains(step[1]))))
			{
				if (Fighting()) until = DateTime.UtcNow.AddSeconds(30);
				else if (DateTime.UtcNow > until)
				{
					Console.WriteLine("[host] gave up: {0} {1}", step[0], step[1]);
					return false;
				}
				PlayFrame();
			}
			Console.WriteLine("[host] {0} {1}{2}", step[0] == "--press" ? "pressed" : step[0] == "--type" ? "typed" : step[0] == "--scene" ? "in scene" : "saw", step[1], step[0] == "--press" ? _toggled : "");
			PlayFrame();
		}
		for (DateTime end = DateTime.UtcNow.AddSeconds(stay); DateTime.UtcNow < end; )
			PlayFrame();
		return true;
	}

	static void PlayFrame()
	{
		EngineHost.Frame();
		Thread.Sleep(33);
	}

	/// <summary>A fight runs in the scene now loaded: its battle has begun, is not paused and shows no result yet.</summary>
	static bool Fighting()
	{
		BattleController fight = Scenes.Current == "UI_Home" ? null : BattleController.Shared;
		return fight != null && fight.CurrentState >= BattleController.State.START && fight.CurrentState < BattleController.State.RESULT
			&& fight.CurrentState != BattleController.State.PAUSE;
	}

	static string _toggled = "";

	static bool Press(string message)
	{
		List<tk2dUIItem> items = new List<tk2dUIItem>();
		foreach (tk2dUIItem item in UnityEngine.Object.FindObjectsOfType<tk2dUIItem>())
			if (item.SendMessageOnClickMethodName == message)
				items.Add(item);
		foreach (tk2dUIToggleButton toggle in UnityEngine.Object.FindObjectsOfType<tk2dUIToggleButton>())
			if (toggle.SendMessageOnToggleMethodName == message && toggle.uiItem != null)
				items.Add(toggle.uiItem);
		foreach (tk2dUIItem item in UnityEngine.Object.FindObjectsOfType<tk2dUIItem>())
			if (item.gameObject.name == message)
				items.Add(item);
		foreach (tk2dUIItem item in items)
		{
			if (item.gameObject.activeInHierarchy && item.SimulateClick())
			{
				// A switch pressed says how it now stands, as the player sees it.
				tk2dUIToggleButton toggle = item.GetComponent<tk2dUIToggleButton>();
				_toggled = toggle == null ? "" : toggle.IsOn ? " (on)" : " (off)";
				return true;
			}
		}
		// A button the game's own touch handling takes (the message box's): the one of that name.
		foreach (ButtonBaseController button in UnityEngine.Object.FindObjectsOfType<ButtonBaseController>())
			if (button.gameObject.name == message && button.gameObject.activeInHierarchy && button.IsActive && Tap(button))
				return true;
		return false;
	}

	/// <summary>Taps the button the game's own touch handling takes: true when the button took it as a click.</summary>
	static bool Tap(ButtonBaseController button)
	{
		bool clicked = false;
		ButtonBaseDelegate seen = b => clicked = true;
		button.OnClick += seen;
		Tap((Component)button);
		button.OnClick -= seen;
		return clicked;
	}

	/// <summary>Taps a button as a finger would: the mouse pressed and let go over its collider, a frame each.</summary>
	public static void Tap(Component button)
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

	/// <summary>
	/// Starts the stand-in game server on a free 127.0.0.1 port, sends the game's server host names
	/// there and registers the scenes with the engine.
	/// </summary>
	public static GameServer StartServer()
	{
		int port = FreePort();
		GameServer server = new GameServer(port, Path.Combine(AppContext.BaseDirectory, "data"));
		server.Start();
		Console.WriteLine("[host] game server on 127.0.0.1:{0}", port);

		EngineHost.HostMap["cdn.example"] = "127.0.0.1:" + port;
		EngineHost.HostMap["game.example"] = "127.0.0.1:" + port;
		// The crash report collector's fixed address: the stand-in server takes the reports.
		EngineHost.HostMap["api-logncrash.cloud.toast.com"] = "127.0.0.1:" + port;
		// The lobby server of real-time matches runs on this machine (host --server lobby), at net_info's
		// port unless --multi names another.
		if (!EngineHost.HostMap.ContainsKey("multi.example")) EngineHost.HostMap["multi.example"] = "127.0.0.1";
		EngineHost.SceneBuilder = Scenes.Build;
		// The project's script execution order: the lobby reads the player info bar in its Awake.
		EngineHost.ExecutionOrder[typeof(PlayerInfoBar)] = -100;
		// The lobby's start callback (a result's next stage) reads the party group, set in its Start.
		EngineHost.ExecutionOrder[typeof(LobbyPartyGroup)] = -50;
		return server;
	}

	/// <summary>
	/// Loads the first scene and runs frames until the lobby scene is reached or the frames run out,
	/// pressing the login popup's guest button, the title's tap to start and closing the login notices as the player does;
	/// returns the frames run.
	/// </summary>
	public static int Boot(int frames)
	{
		Application.LoadLevel("Logo");
		int frame = 0;
		for (; frame < frames && Scenes.Current != "UI_Home"; ++frame)
		{
			EngineHost.Frame();
			PressGuestLogin();
			PressTapToStart();
			CloseNotices();
		}
		// The offers running open by themselves at the first lobby entry: the player closes each.
		for (; frame < frames && !CloseOffers(); ++frame)
			EngineHost.Frame();
		return frame;
	}

	static readonly HashSet<Popup> _closedOffers = new HashSet<Popup>();
	static bool _notToday;
	static bool _promotionClosed;

	/// <summary>
	/// The offers the info bar opens by itself once a session when the lobby's opening popups are done
	/// (the package offer, the mine sale, the promotion shop): the player presses each one's close item.
	/// Tells whether the lobby has settled: each running offer (its info bar button shown) opened and none left open.
	/// </summary>
	public static bool CloseOffers()
	{
		bool open = false;
		foreach (Popup offer in UnityEngine.Object.FindObjectsOfType<Popup>())
		{
			if (!(offer is PackageCashPopup || offer is MineSaleEventUI || offer is PromotionShopUI)) continue;
			open = true;
			if (_closedOffers.Contains(offer)) continue;
			foreach (tk2dUIItem item in offer.GetComponentsInChildren<tk2dUIItem>())
			{
				if (item.SendMessageOnClickMethodName == "PlayCloseAnimation" && item.SimulateClick())
				{
					_closedOffers.Add(offer);
					_promotionClosed |= offer is PromotionShopUI;
					Console.WriteLine("[host] pressed {0}.{1}", offer.GetType().Name, item.SendMessageOnClickMethodName);
				}
			}
		}
		PlayerInfoBar bar = PlayerInfoBar.Shared;
		if (open || LobbyUIManager.Shared == null || !LobbyUIManager.Shared.IsTutorialFinished || bar == null) return false;
		return (!bar.packageItem.activeSelf || PackageCashItemHistory.OpenedOnce || PackageCashItemHistory.OpenedCustomOnce)
			&& (!bar.mineSaleEventBtn.activeSelf || MineSaleEventUI.OpenedOnce)
			&& (!bar.promotionShopBtn.activeSelf || _promotionClosed);
	}

	/// <summary>
	/// The notices shown at login: the player presses the image notice's OK item (with --not-today, after
	/// ticking its "not today" box) and closes the text notice with the phone's back button.
	/// </summary>
	public static void CloseNotices()
	{
		ImageNoticeBox image = UnityEngine.Object.FindObjectOfType<ImageNoticeBox>();
		if (image != null)
		{
			if (_notToday && image.checkBox.gameObject.activeInHierarchy && !image.checkBox.IsOn && image.checkBox.uiItem.SimulateClick())
				Console.WriteLine("[host] pressed {0}.checkBox", image.GetType().Name);
			foreach (tk2dUIItem item in image.GetComponentsInChildren<tk2dUIItem>())
			{
				if (item.SendMessageOnClickMethodName == "tk2dEvent_Ok" && item.SimulateClick())
					Console.WriteLine("[host] pressed {0}.{1}", image.GetType().Name, item.SendMessageOnClickMethodName);
			}
		}
		SimpleMessageScrollBoxPopup text = UnityEngine.Object.FindObjectOfType<SimpleMessageScrollBoxPopup>();
		if (text == null) return;
		EngineHost.PressKey(KeyCode.Escape);
		Console.WriteLine("[host] pressed the back button on {0}", text.GetType().Name);
	}

	/// <summary>
	/// A first-time guest gets the login popup: the player presses its guest button (the item that
	/// sends GuestLogin).
	/// </summary>
	static void PressGuestLogin()
	{
		LoginUI_New popup = UnityEngine.Object.FindObjectOfType<LoginUI_New>();
		if (popup == null) return;
		foreach (tk2dUIItem item in popup.GetComponentsInChildren<tk2dUIItem>())
		{
			if (item.SendMessageOnClickMethodName == "GuestLogin" && item.SimulateClick())
				Console.WriteLine("[host] pressed {0}.{1}", popup.GetType().Name, item.SendMessageOnClickMethodName);
		}
	}

	/// <summary>
	/// A player who has seen the opening gets the title's "tap to start": the player taps it once it shows.
	/// </summary>
	static void PressTapToStart()
	{
		TitleSceneController title = UnityEngine.Object.FindObjectOfType<TitleSceneController>();
		if (title == null || title.tapToStart == null || !title.tapToStart.activeInHierarchy || !title.tapToStart.collider.enabled) return;
		if (title.tapToStart.GetComponent<tk2dUIItem>().SimulateClick())
			Console.WriteLine("[host] pressed {0}.TapToStart", title.GetType().Name);
	}

	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}
}

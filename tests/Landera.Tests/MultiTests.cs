using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// The servers of real-time matches, each a program of its own as deployed, on free ports of this
/// machine: the uLobby lobby (LobbyServer), the load balancer (host --server lobby) joined to it, and a
/// game server (host --server game) that reads the lobby's address from its net info URL and registers
/// there. The second player is a guest of its own with its own name (the server's answers about that
/// guest, chosen by its player id). Everything stops when the tests of the class are done.
/// </summary>
public sealed class MultiServers : IDisposable
{
	public const int kGuest = 3;
	public const string kRivalName = "Kai";

	public readonly int LobbyPort = FreePort(), BalancerPort = FreePort(), GamePort = FreePort();
	readonly List<Process> _processes = new List<Process>();
	readonly List<string> _files = new List<string>();
	readonly HttpListener _netInfo = new HttpListener();
	readonly StringBuilder _log = new StringBuilder();

	public MultiServers()
	{
		// The second guest's name in the server's answers about that player.
		int guest = HSPCore.Guest;
		HSPCore.Guest = kGuest;
		long rivalID = HSPCore.GuestMemberNo;
		HSPCore.Guest = guest;
		string actions = Path.Combine(AppContext.BaseDirectory, "data", "actions");
		foreach (string action in new[] { "get_playerinfo", "get_simpleplayerinfo" })
		{
			Directory.CreateDirectory(Path.Combine(actions, action));
			string file = Path.Combine(actions, action, "playerid=" + rivalID + ".json");
			File.WriteAllText(file, File.ReadAllText(Path.Combine(actions, action + ".json")).Replace("\"name\": \"Guest\"", "\"name\": \"" + kRivalName + "\""));
			_files.Add(file);
		}
		// The second guest's three-waves teams, nine heroes of nine characters, as a player who filled them before
		// (its first team the stronger, as the README's guest 2, so one side falls first).
		string teams = Path.Combine(actions, "get_playerpreset_3wave", "playerid=" + rivalID + ".json");
		Directory.CreateDirectory(Path.GetDirectoryName(teams));
		File.WriteAllText(teams, "{\"playerpreset_3wave\": {\"parties\": [{\"party\": [\"u_61\", \"u_31\", \"u_62\"], \"leader\": \"u_61\"}, "
			+ "{\"party\": [\"u_42\", \"u_43\", \"u_44\"], \"leader\": \"u_42\"}, {\"party\": [\"u_45\", \"u_46\", \"u_47\"], \"leader\": \"u_45\"}], \"sister\": \"ps_1\"}}");
		_files.Add(teams);

		// The game server's net info: where the lobby it registers with listens.
		int netInfoPort = FreePort();
		_netInfo.Prefixes.Add("http://127.0.0.1:" + netInfoPort + "/");
		_netInfo.Start();
		byte[] netInfo = Encoding.UTF8.GetBytes("{\"MCDF_MLB\":\"127.0.0.1:" + LobbyPort + "\"}");
		new Thread(() => {
			while (_netInfo.IsListening)
			{
				try
				{
					HttpListenerContext c = _netInfo.GetContext();
					c.Response.OutputStream.Write(netInfo, 0, netInfo.Length);
					c.Response.Close();
				}
				catch (Exception) { return; }
			}
		}) { IsBackground = true }.Start();

		Start("LobbyServer", "--port " + LobbyPort, LobbyPort);
		Start("Host", string.Format("--server lobby -ulink.port {0} -ulobby.port {1} -internal.ip 127.0.0.1 -external.ip 127.0.0.1", BalancerPort, LobbyPort), BalancerPort);
		Start("Host", string.Format("--server game -ulink.port {0} -external.ip 127.0.0.1 -net.info.url http://127.0.0.1:{1}/net_info.json", GamePort, netInfoPort), GamePort);
		Stopwatch wait = Stopwatch.StartNew();
		while (!Has("MultiLogicManager.AddServerRegistry") && wait.ElapsedMilliseconds < 20000) Thread.Sleep(50);
		Assert.True(Has("MultiLogicManager.AddServerRegistry"), "the game server did not register:\n" + Log);
	}

	public string Log { get { lock (_log) return _log.ToString(); } }

	public bool Has(string text) { return Log.Contains(text); }

	/// <summary>The log shows the texts in this order, from the last showing of the first one on.</summary>
	public bool HasAfter(params string[] texts)
	{
		string log = Log;
		int at = log.LastIndexOf(texts[0]);
		for (int i = 1; at >= 0 && i < texts.Length; i++) at = log.IndexOf(texts[i], at);
		return at >= 0;
	}

	Process _rival;

	/// <summary>The second player: another guest's client, finding the lobby server of real-time matches, doing what the list says.</summary>
	public void StartRival(string list)
	{
		_rival = Run("Host", "--guest " + kGuest + " --multi 127.0.0.1:" + BalancerPort + " " + list, "rival");
	}

	/// <summary>The second player's list was done to its end: back in the lobby, exit code 0 (waits at most 60 s).</summary>
	public bool RivalHome()
	{
		return _rival.WaitForExit(60000) && _rival.ExitCode == 0 && Has("rival [host] stopped in scene UI_Home");
	}

	/// <summary>
	/// The README's list of a real-time match: what follows "--guest 1" in the first client command of the README
	/// holding all the words given.
	/// </summary>
	public static string ReadmeList(params string[] words)
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "Landera.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
		const string client = "--project host -- --guest 1 ";
		foreach (string line in File.ReadAllLines(Path.Combine(dir, "README.md")))
			if (line.Contains(client) && Array.TrueForAll(words, word => line.Contains(" " + word + " ")))
				return line.Substring(line.IndexOf(client) + client.Length);
		throw new InvalidOperationException("the README has no client command with " + string.Join(" ", words));
	}

	Process Run(string program, string args, string name)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, program + ".dll") + "\" " + args)
		{
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
			WorkingDirectory = AppContext.BaseDirectory
		};
		Process p = Process.Start(start);
		_processes.Add(p);
		p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_log) _log.AppendLine(name + " " + e.Data); };
		p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_log) _log.AppendLine(name + " " + e.Data); };
		p.BeginOutputReadLine();
		p.BeginErrorReadLine();
		return p;
	}

	/// <summary>Starts the program and waits (at most 20 s) until it listens on the port.</summary>
	void Start(string program, string args, int port)
	{
		Process p = Run(program, args, program + ":" + port);
		Stopwatch wait = Stopwatch.StartNew();
		while (wait.ElapsedMilliseconds < 20000 && !p.HasExited)
		{
			using (TcpClient probe = new TcpClient())
			{
				try
				{
					probe.Connect(IPAddress.Loopback, port);
					return;
				}
				catch (SocketException) { Thread.Sleep(100); }
			}
		}
		throw new InvalidOperationException(program + " did not start:\n" + Log);
	}

	public void Dispose()
	{
		foreach (Process p in _processes)
		{
			try
			{
				if (!p.HasExited) p.Kill(true);
				p.WaitForExit(5000);
			}
			catch (InvalidOperationException) { }
			p.Dispose();
		}
		_netInfo.Close();
		foreach (string file in _files) File.Delete(file);
	}
}

/// <summary>
/// Real-time matches: this process is the first player, pressing the rooms' items; the second player
/// and the servers run as programs of their own (MultiServers).
/// </summary>
[Collection("game")]
public class MultiTests : IClassFixture<MultiServers>, IDisposable
{
	readonly Game _game;
	readonly MultiServers _servers;
	readonly string _lobbyAddress;

	public MultiTests(Game game, MultiServers servers)
	{
		_game = game;
		_servers = servers;
		EngineHost.HostMap.TryGetValue("multi.example", out _lobbyAddress);
		EngineHost.HostMap["multi.example"] = "127.0.0.1:" + servers.BalancerPort;
	}

	/// <summary>A test that stopped midway leaves no match behind for the next one.</summary>
	public void Dispose()
	{
		if (uLink.Network.status != uLink.NetworkStatus.Disconnected)
		{
			LANDERA.Multi.MultiManager.LeaveRoom();
			Game.RunUntil(() => uLink.Network.status == uLink.NetworkStatus.Disconnected, 60);
		}
		EngineHost.HostMap["multi.example"] = _lobbyAddress ?? "127.0.0.1";
	}

	/// <summary>
	/// Runs frames until the condition holds, at most the seconds given: a frame each 10 ms or so, so the
	/// game's own waits (counted in frame time) keep in step with the other programs.
	/// </summary>
	static bool RunPaced(Func<bool> condition, int seconds, int frameSleep = 10)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (clock.ElapsedMilliseconds < seconds * 1000)
		{
			if (condition()) return true;
			EngineHost.Frame();
			Thread.Sleep(frameSleep);
		}
		return condition();
	}

	/// <summary>From the lobby, real-time PvP with the party's start, to its room.</summary>
	static PvPUI ToRealTimePvPRoom()
	{
		FromLobby("tk2dEvent_PVPSelect");
		Assert.True(Game.RunUntil(() => Open<PvPEnterance>() != null));
		Assert.True(Press(Open<PvPEnterance>(), "Btn_RPvP"));
		Assert.True(Game.RunUntil(() => Open<PartySelectUI>() != null));
		Assert.True(Press(Open<PartySelectUI>(), "BtnStart"));
		Assert.True(Game.RunUntil(() => PvPUI.Shared != null && Open<PvPUI>() != null));
		return PvPUI.Shared;
	}

	/// <summary>From the lobby, a raid's dungeon and the party's start, to its room.</summary>
	static RaidUI ToRaidRoom()
	{
		FromLobby("tk2dEvent_RaidSelect");
		Assert.True(Game.RunUntil(() => Open<DungeonMeta>() != null));
		Assert.True(Press(Open<DungeonMeta>().GetComponentInChildren<DungeonView>(), "OnPlay"));
		Assert.True(Game.RunUntil(() => Open<DungeonSelectUI>() != null));
		Assert.True(Press(Open<DungeonSelectUI>(), "OnPlay"));
		Assert.True(Game.RunUntil(() => Open<PartySelectUI>() != null));
		Assert.True(Press(Open<PartySelectUI>(), "BtnStart"));
		Assert.True(Game.RunUntil(() => RaidUI.Shared != null && Open<RaidUI>() != null));
		return RaidUI.Shared;
	}

	[Fact]
	public void RealTimePvP_two_players_fight_each_other_to_a_result_on_both()
	{
		_servers.StartRival(MultiServers.ReadmeList("Btn_RPvP", "ButtonRandom"));
		PvPUI room = ToRealTimePvPRoom();

		// Both look for a random opponent: the lobby server sends both to the game server, which pairs them.
		Assert.True(RunPaced(() => _servers.Has("rival [host] pressed ButtonRandom"), 60), _servers.Log);
		Assert.True(Press(room, "ButtonRandom"));
		FightRealTimePvP(room);
	}

	/// <summary>
	/// Paired in the room: both ready, the fight in the rpvp scene (the opponent's party against the player's), a result on
	/// each side, its button pressed there, both back in the lobby, the other player's list done to its end.
	/// </summary>
	void FightRealTimePvP(PvPUI room)
	{
		Assert.True(RunPaced(() => room.CurrentPhase == PvPUI.WaitingPhase.Connected, 20), "phase " + room.CurrentPhase + "\n" + _servers.Log);
		Assert.Equal(MultiServers.kRivalName, RPvPData.Get().nickname);
		Assert.Equal(3, RPvPData.Get().party.Count);

		Assert.True(Press(room, "ButtonPlay"));
		Assert.True(RunPaced(() => Scenes.Current == "rpvp" && RPvPController.Shared != null && RPvPController.Shared.CurrentState == BattleController.State.RUNNING, 30), _servers.Log);
		Assert.Equal(3, RPvPContext.Shared.GetEnemies().Length);
		Assert.True(RunPaced(() => Open<RPvPResultUIManager>() != null, 60), "state " + RPvPController.Shared.CurrentState + "\n" + _servers.Log);
		RPvPResultUIManager result = Open<RPvPResultUIManager>();
		Assert.Equal(MultiServers.kRivalName, result.transform.Find("_friendName").GetComponent<tk2dTextMesh>().text);
		Assert.Equal(!BattleResultReadyScene.isFailed, result.transform.Find("_myCrown").gameObject.activeSelf);

		Assert.True(RunPaced(() => _servers.HasAfter("rival [host] pressed ButtonPlay", "rival STAGE.MANAGER:FINISHED", "rival [host] pressed Btn_Confirm"), 60), _servers.Log);
		Assert.True(Press(result, "Btn_Confirm"));
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 3000));
		Assert.Equal(uLink.NetworkStatus.Disconnected, uLink.Network.status);
		Assert.True(_servers.RivalHome(), _servers.Log);
	}

	[Fact]
	public void Raid_two_players_share_a_raid_to_its_result()
	{
		_servers.StartRival(MultiServers.ReadmeList("tk2dEvent_RaidSelect", "ButtonRandom"));
		RaidUI room = ToRaidRoom();

		// Both look for a random partner: paired on the game server, not with the server's bot.
		Assert.True(RunPaced(() => _servers.Has("rival [host] pressed ButtonRandom"), 60), _servers.Log);
		Assert.True(Press(room, "ButtonRandom"));
		FightRaid(room);
	}

	/// <summary>Paired in the raid's room (not with the server's bot): the raid to its result on each side, both back in the lobby.</summary>
	void FightRaid(RaidUI room)
	{
		Assert.True(RunPaced(() => room.CurrentPhase == RaidUI.WaitingPhase.Connected, 20), "phase " + room.CurrentPhase + "\n" + _servers.Log);
		Assert.False(RaidUI.IsBotPlay);
		Assert.Equal(MultiServers.kRivalName, RaidData.Get().nickname);

		Assert.True(Press(room, "ButtonPlay"));
		Assert.True(RunPaced(() => Scenes.Current == "Raid" && RaidController.Shared != null && RaidController.Shared.CurrentState == BattleController.State.RESULT, 90), _servers.Log);
		RaidResultManager result = UnityEngine.Object.FindObjectOfType<RaidResultManager>();
		Assert.True(result.gameObject.activeInHierarchy);
		// The partner is no friend of the player: the result offers the friend request, which is sent, and the offer goes.
		GameObject request = result.transform.Find("_btnRequestFriend").gameObject;
		Assert.Contains("send_friendrequest", Printed(() =>
		{
			Assert.True(Press(result, "tk2dEvent_RequestFriend"));
			ConfirmMessage();
			Assert.True(RunPaced(() => !request.activeSelf, 10));
		}));
		Assert.True(RunPaced(() => _servers.HasAfter("rival [host] pressed ButtonPlay", "rival STAGE.MANAGER:FINISHED", "rival [host] pressed ButtonConfirm"), 60), _servers.Log);
		Assert.True(RunPaced(() => TryPress(result, "ButtonConfirm"), 10));
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 3000));
		Assert.Equal(uLink.NetworkStatus.Disconnected, uLink.Network.status);
		Assert.True(_servers.RivalHome(), _servers.Log);
	}

	[Fact]
	public void ThreeWaves_two_players_are_matched_and_fight_to_a_result_on_both()
	{
		_servers.StartRival(MultiServers.ReadmeList("Btn_RPvPWaves"));
		FromLobby("tk2dEvent_PVPSelect");
		Assert.True(Game.RunUntil(() => Open<PvPEnterance>() != null));
		Assert.True(Press(Open<PvPEnterance>(), "Btn_RPvPWaves"));
		Assert.True(Game.RunUntil(() => Open<PvPWavesPartySelect>() != null));
		// The teams as the player left them, put back afterwards for the other jobs.
		List<PvPWavesPresetManager.PartyPreset> teams = PlayerInfo.Shared._PvPWavesPresetManager.PresetList.ConvertAll(t =>
			new PvPWavesPresetManager.PartyPreset { PartyIDList = new List<string>(t.PartyIDList), LeaderUnitID = t.LeaderUnitID });
		try
		{
			FillThreeWavesTeams(Open<PvPWavesPartySelect>());
			Assert.True(Press(Open<PvPWavesPartySelect>(), "BtnStart"));
			PlayThreeWaves();
		}
		finally
		{
			PlayerInfo.Shared._PvPWavesPresetManager.PresetList.Clear();
			PlayerInfo.Shared._PvPWavesPresetManager.PresetList.AddRange(teams);
		}
	}

	/// <summary>From the three-waves lobby, the player is matched with the other player and fights to the result.</summary>
	void PlayThreeWaves()
	{
		Assert.True(Game.RunUntil(() => TWLobbyUIManager.Shared != null && Open<TWLobbyUIManager>() != null));
		TWLobbyUIManager lobby = TWLobbyUIManager.Shared;

		// Both look for a normal match: the lobby server sends both to the game server, which pairs them;
		// they exchange names, get ready and wait for each other in the scene at the other program's pace (that wait is counted in frames).
		Assert.True(RunPaced(() => _servers.Has("rival [host] pressed BtnNormal"), 60), _servers.Log);
		Assert.True(Press(lobby, "BtnNormal"));
		Assert.True(RunPaced(() => Scenes.Current == "threewaves" && TWController.Shared != null && TWController.Shared.CurrentState == BattleController.State.RUNNING, 30, 33), "scene " + Scenes.Current + "\n" + _servers.Log);
		Assert.Equal(MultiServers.kRivalName, TWData.Get().nickname);
		Assert.Equal(EMULTI_STATE.PLAYING, LANDERA.Multi.MultiManager.MultiState);

		// The fight, to a guardian's fall: a team of the player's that falls brings the guardian's cards, and the
		// player sends the next team once the start shows.
		Assert.True(RunPaced(() =>
		{
			TWCardSelectUIManager cards = Open<TWCardSelectUIManager>();
			if (cards != null) TryPress(cards, "Exit");
			return Open<TWRewardUIManager>() != null;
		}, 120), "scenes " + string.Join(",", Scenes.Loaded) + "\n" + _servers.Log);
		// One side wins: the winner's reward (smashdone) shows, the loser's none; the other program's fight ends
		// too, at its own result (its reward asked for after the player's info).
		TWRewardUIManager reward = Open<TWRewardUIManager>();
		bool won = !BattleResultReadyScene.isFailed;
		Assert.Equal(won, reward.transform.Find("_goRewardLayer").gameObject.activeSelf);
		if (won) Assert.Equal(300f, TWRewardData.Get().val);
		Func<string> rivalFight = () => _servers.Log.Substring(_servers.Log.IndexOf("rival [host] in scene threewaves"));
		Assert.True(RunPaced(() => rivalFight().Contains("get_pvp_playerinfo"), 30, 33), _servers.Log);
		Assert.Equal(!won, rivalFight().Contains("smashdone"));
		Assert.True(Press(reward, "Exit"));
		Assert.True(Game.RunUntil(() => Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 3000));
		Assert.Equal(uLink.NetworkStatus.Disconnected, uLink.Network.status);
		Assert.True(_servers.RivalHome(), _servers.Log);
	}

	[Fact]
	public void Friend_rooms_a_room_made_by_one_player_is_joined_by_the_other_typing_its_number()
	{
		// Real-time PvP. The other player makes room 4321 (a number left empty refused first, its message box closed);
		// the player types the same number and is paired with that player.
		_servers.StartRival(MultiServers.ReadmeList("Btn_RPvP", "ButtonFindFriend"));
		PvPUI room = ToRealTimePvPRoom();
		Assert.True(RunPaced(() => _servers.HasAfter("rival [host] typed 4321", "rival [host] pressed Btn_Confirm"), 60), _servers.Log);
		Assert.True(_servers.Has("rival [host] pressed tmBtnSingleOk"));
		Assert.True(Press(room, "ButtonFindFriend"));
		Assert.True(Game.RunUntil(() => Open<PvPRoomSelect>() != null));
		PvPRoomSelect select = Open<PvPRoomSelect>();
		Assert.True(select.transform.Find("textInput").GetComponent<tk2dUIItem>().SimulateClick());
		EngineHost.Run(2);
		Assert.True(EngineHost.TypeOnKeyboard("4321"));
		EngineHost.Run(2);
		Assert.True(Press(select, "Btn_Confirm"));
		FightRealTimePvP(room);

		// The raid: the same, from the raid's room.
		_servers.StartRival(MultiServers.ReadmeList("tk2dEvent_RaidSelect", "ButtonFindFriend"));
		RaidUI raid = ToRaidRoom();
		Assert.True(RunPaced(() => _servers.HasAfter("rival [host] typed 8765", "rival [host] pressed Btn_Confirm"), 60), _servers.Log);
		Assert.True(Press(raid, "ButtonFindFriend"));
		Assert.True(Game.RunUntil(() => Open<RaidRoomSelect>() != null));
		RaidRoomSelect raidSelect = Open<RaidRoomSelect>();
		Assert.True(raidSelect.transform.Find("textInput").GetComponent<tk2dUIItem>().SimulateClick());
		EngineHost.Run(2);
		Assert.True(EngineHost.TypeOnKeyboard("8765"));
		EngineHost.Run(2);
		Assert.True(Press(raidSelect, "Btn_Confirm"));
		FightRaid(raid);
	}

	/// <summary>The player fills the three teams with heroes of nine characters (a character already in a team stays there).</summary>
	static void FillThreeWavesTeams(PvPWavesPartySelect teams)
	{
		EngineHost.Run(2);
		StageHeroIconMgr[] joins = teams.GetComponentsInChildren<StageHeroIconMgr>();
		HashSet<string> characters = new HashSet<string>();
		foreach (PvPWavesUIItemUnitInfo hero in teams.GetComponentsInChildren<PvPWavesUIItemUnitInfo>())
			if (hero._unitDefinition != null && hero.IsPreset) characters.Add(hero._unitDefinition.characterKey);
		foreach (PvPWavesUIItemUnitInfo hero in teams.GetComponentsInChildren<PvPWavesUIItemUnitInfo>())
		{
			// Nine heroes fill the three teams.
			if (teams._presetMgr.GetPartyIDListTotalCount() == 9) break;
			if (hero._unitDefinition == null || hero.IsPreset || !characters.Add(hero._unitDefinition.characterKey)) continue;
			int team = 0;
			while (teams._presetMgr.GetPartyIDListCountByTeamIdx(team) >= 3) team++;
			Assert.True(ArenaTests.TapHero(hero));
			Assert.True(Press(joins[team], "OnBtnJoinClick"));
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Record = Toast.Chameleon.Record;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// The parts every job rests on: the data records and the local database, the net layer and its
/// error answers, the scene flow back to the title, the patch download and the lobby's tutorial
/// check.
/// </summary>
[Collection("game")]
public class CoreTests
{
	readonly Game _game;

	public CoreTests(Game game) { _game = game; }

	[Fact]
	public void A_data_sheet_record_is_parsed_on_first_lookup_and_leaves_the_record_cache()
	{
		Game.ToLobby();
		// get_stage is a sheet the title keeps as raw records until a stage is looked up.
		Dictionary<string, Record> records = LocalDatabase.Shared.GetDefinitionRecords(typeof(StageDefinition));
		Assert.NotEmpty(records);
		string key = new List<string>(records.Keys)[0];
		string chapter = records[key].GetString("chapter_id");

		StageDefinition stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(key);

		Assert.NotNull(stage);
		Assert.Equal(key, stage.GetDefinitionKeyName());
		Assert.Equal(chapter, stage.ChapterID);
		Assert.False(records.ContainsKey(key));
		Assert.Same(stage, LocalDatabase.Shared.GetDefinition<StageDefinition>(key));
	}

	[Fact]
	public void Record_RemoveAll_empties_the_record_and_IndexOf_finds_a_nested_record()
	{
		using (Record r = new Record())
		using (Record inner = new Record())
		{
			r.SetString("a", "1");
			r.SetString("b", "2");
			r.SetString("c", "3");
			r.AddInt32(4);
			r.RemoveAll();
			Assert.Equal(0, r.Count);

			r.SetString("a", "1");
			r.AddRecord(inner);
			Assert.Equal(1, r.IndexOf(inner));
		}
	}

	[Fact]
	public void Restart_to_the_title_purges_the_data_downloads_again_and_signs_in_to_the_lobby()
	{
		Restart_to_the_title();
	}

	void Restart_to_the_title()
	{
		Game.ToLobby();
		FieldInfo logNet = typeof(Config).GetField("logNet", BindingFlags.NonPublic | BindingFlags.Static);
		logNet.SetValue(null, true);
		try
		{
			int loaded = Scenes.Loaded.Count;
			// What the game does on a server error that sends the player back to the title.
			ServerError.ExcuteHandler(ServerError.ErrorHandler.RETURN_TO_TITLE);

			Assert.Empty(LocalDatabase.Shared.GetDefinitionsWithoutCache<ChapterDefinition>());
			Assert.Empty(LocalDatabase.Shared.GetDefinitionRecords(typeof(StageDefinition)));
			Assert.False(LocalDatabase.Shared.IsServerLogged);

			// The login notices open again; the player closes them.
			Assert.True(Game.RunUntil(() => { Program.CloseNotices(); return Scenes.Loaded.Count >= loaded + 4 && Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null; }, 3000));
			Assert.Equal(new[] { "loader", "title", "loader", "UI_Home" }, Scenes.Loaded.GetRange(loaded, 4).ToArray());
			Assert.Null(CoreServer.OpenMessageBox());
			Assert.True(LocalDatabase.Shared.IsServerLogged);
			Assert.NotEmpty(LocalDatabase.Shared.GetDefinitions<ChapterDefinition>());
			Assert.Equal(1000, PlayerInfo.Shared.Golds);
			EngineHost.Run(30);
		}
		finally
		{
			logNet.SetValue(null, false);
		}
	}

	[Fact]
	public void A_failed_request_is_retried_twice_then_the_disconnect_box_resends_it()
	{
		Game.ToLobby();
		string url = Config.ServerUrl;
		string resent = Path.Combine(AppContext.BaseDirectory, "data", "actions", "dungeondone", "bread_chest=1.json");
		using (CoreServer server = new CoreServer())
		{
			server.FailFirst = 3;
			Config.ServerUrl = server.Url;
			try
			{
				NetCommunicator.Response answer = null;
				NetCommunicator.NewRequest("get_simpleplayerinfo", NetHelper.PlayerIdParam, "simpleplayerinfo", null, res => answer = res).Call(true);

				Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 600));
				SimpleMessageBoxPopup box = CoreServer.OpenMessageBox();
				Assert.Equal(3, server.Posts);
				Assert.Equal(SimpleMessageBoxPopup.Style.OK_CANCEL, box.CurrentStyle);
				Assert.Equal("Disconnected", box.TitleStr);
				Assert.Null(answer);

				box.ForceOK();
				Assert.True(Game.RunUntil(() => answer != null, 300));
				Assert.Equal(4, server.Posts);
				Assert.True(answer.IsSucceed);
				Assert.Null(CoreServer.OpenMessageBox());

				// A floor's result lost so, the box's restart: the login sends it again, and the lobby lists once what it gave.
				File.WriteAllText(resent, "{ \"dungeondone\": { \"reward\": { \"gold\": 100, \"BREAD_GRADE\": [ \"bread_01\" ] } } }");
				server.FailFirst = 7;
				Hashtable result = NetHelper.PlayerIdParam;
				result["bread_chest"] = 1;
				NetCommunicator.NewRequest("dungeondone", result, "dungeon_done").Call(true);
				Assert.True(Game.RunUntil(() => CoreServer.OpenMessageBox() != null, 600));
				int loaded = Scenes.Loaded.Count;
				Program.Tap(CoreServer.OpenMessageBox().BtnCancel);
				Config.ServerUrl = url;
				Assert.True(Game.RunUntil(() => { Program.CloseNotices(); return Scenes.Loaded.Count >= loaded + 4 && Scenes.Current == "UI_Home" && Open<MultiRewardPopup>() != null; }, 3000));
				Assert.Equal(new[] { "Butter roll", "100 gold" }, Open<MultiRewardPopup>().GetComponentsInChildren<MultiRewardView>().Select(v => Field<tk2dTextMesh>(v, "_itemName").text));
				Press(Open<MultiRewardPopup>(), "Exit");
				Assert.True(Game.RunUntil(() => !PopupUIManager.Shared.HasActivePopup && tk2dUIManager.Instance.InputEnabled, 300));
			}
			finally
			{
				File.Delete(resent);
				Config.ServerUrl = url;
			}
		}
	}

	[Fact]
	public void A_server_error_answer_shows_its_box_and_OK_refetches_the_named_data_then_runs_its_handler()
	{
		Server_error_answer();
	}

	void Server_error_answer()
	{
		Game.ToLobby();

		// An action the server does not know is answered with DO_NOTHING: failed, and no box.
		NetCommunicator.Response unknown = null;
		NetCommunicator.NewRequest("get_nothing_here", NetHelper.PlayerIdParam, "nothing", null, res => unknown = res).Call(true);
		Assert.True(Game.RunUntil(() => unknown != null, 300));
		Assert.False(unknown.IsSucceed);
		Assert.Null(CoreServer.OpenMessageBox());

		string url = Config.ServerUrl;
		NetCommunicator.Response answer = null;
		using (CoreServer server = new CoreServer())
		{
			server.Answer = action => new Hashtable
			{
				{ "status", "error" },
				{ "error", new Hashtable
					{
						{ "id", "ERROR_TEST" },
						{ "popup_type", "ERROR" },
						{ "popup_contents", "TEXT_STAGE_1_1_NAME" },
						{ "handler_confirm", "SCENE_REFRESH" },
						{ "refresh_db", new ArrayList { "get_shop" } },
					}
				},
			};
			Config.ServerUrl = server.Url;
			try
			{
				NetCommunicator.NewRequest("get_simpleplayerinfo", NetHelper.PlayerIdParam, "simpleplayerinfo", null, res => answer = res).Call(true);
				Assert.True(Game.RunUntil(() => answer != null, 300));
			}
			finally
			{
				Config.ServerUrl = url;
			}
		}
		Assert.False(answer.IsSucceed);
		SimpleMessageBoxPopup box = CoreServer.OpenMessageBox();
		Assert.NotNull(box);
		Assert.Equal(SimpleMessageBoxPopup.Style.ERROR, box.CurrentStyle);
		Assert.Equal("Stage 1-1", box.MessageStr);

		int loaded = Scenes.Loaded.Count;
		box.ForceOK();
		// The named data is asked for again; once it is answered, the handler reloads the scene.
		Assert.True(Game.RunUntil(() => Scenes.Loaded.Count >= loaded + 2 && Scenes.Current == "UI_Home" && LobbyUIManager.Shared != null, 600));
		Assert.Equal(new[] { "loader", "UI_Home" }, Scenes.Loaded.GetRange(loaded, 2).ToArray());
		EngineHost.Run(30);
	}

	[Fact]
	public void With_no_cutscene_data_the_lobby_counts_the_tutorials_done_and_runs_its_entry_popups()
	{
		Lobby_entry_without_cutscene_data();
	}

	void Lobby_entry_without_cutscene_data()
	{
		Game.ToLobby();
		int loaded = Scenes.Loaded.Count;
		GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
		Assert.True(Game.RunUntil(() => Scenes.Loaded.Count >= loaded + 2 && LobbyUIManager.Shared != null, 600));
		FieldInfo step = typeof(LobbyUIManager).GetField("lobbyPopupIndex", BindingFlags.NonPublic | BindingFlags.Instance);

		// The new player stands at stage 1-1 of the first season, where the intro tutorial is due.
		Assert.Equal(1, PlayerInfo.Shared.PlayableStageNumber);
		Assert.True(CutsceneManager.Inst.IsDoneOrNone(string.Empty, ECUTSCENE_TIMING.INTRO_AFTER));
		Assert.True(Game.RunUntil(() => step.GetValue(LobbyUIManager.Shared).ToString() == "END", 300));
		Assert.Equal(AttendanceManager.TYPE.NORMAL, AttendanceManager.Shared.Type);
		Assert.True(tk2dUIManager.Instance.InputEnabled);
	}
}

/// <summary>
/// A stand-in answer of the game's action API on 127.0.0.1, for the error paths the stand-in server
/// does not take: it reads the posted action group and answers each action with the fields Answer
/// gives (success when it gives none), or fails the first FailFirst posts with HTTP 500.
/// </summary>
sealed class CoreServer : IDisposable
{
	readonly HttpListener _listener = new HttpListener();
	readonly Thread _thread;
	int _posts;

	public int FailFirst;
	public Func<string, Hashtable> Answer = action => null;
	public readonly string Url;

	public int Posts { get { return _posts; } }

	public CoreServer()
	{
		Url = "http://127.0.0.1:" + FreePort() + "/game/action/";
		_listener.Prefixes.Add(Url);
		_listener.Start();
		_thread = new Thread(Serve) { IsBackground = true };
		_thread.Start();
	}

	void Serve()
	{
		while (_listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = _listener.GetContext(); }
			catch (HttpListenerException) { return; }
			catch (ObjectDisposedException) { return; }
			int n = Interlocked.Increment(ref _posts);
			byte[] body = new byte[0];
			if (n <= FailFirst)
				ctx.Response.StatusCode = 500;
			else
				body = Encoding.UTF8.GetBytes(Answers(new StreamReader(ctx.Request.InputStream).ReadToEnd()));
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
	}

	string Answers(string form)
	{
		string data = null;
		foreach (string pair in form.Split('&'))
			if (pair.StartsWith("data=")) data = WebUtility.UrlDecode(pair.Substring(5));
		Hashtable cipher = (Hashtable)Procurios.Public.JSON.JsonDecode(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "cipher.json")));
		string text;
		using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
		{
			aes.Key = Encoding.UTF8.GetBytes((string)cipher["request_key"]);
			aes.IV = Encoding.UTF8.GetBytes((string)cipher["request_iv"]);
			text = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(data), aes.IV));
		}
		Hashtable request = (Hashtable)Procurios.Public.JSON.JsonDecode(text);
		ArrayList answers = new ArrayList();
		foreach (Hashtable action in (ArrayList)request["actions"])
		{
			Hashtable answer = new Hashtable { { "action", action["action"] }, { "id", action["id"] }, { "status", "success" } };
			Hashtable fields = Answer((string)action["action"]);
			if (fields != null)
				foreach (DictionaryEntry f in fields) answer[f.Key] = f.Value;
			answers.Add(answer);
		}
		return Procurios.Public.JSON.JsonEncode(new Hashtable { { "actions", answers } });
	}

	public void Dispose()
	{
		_listener.Stop();
		_listener.Close();
	}

	/// <summary>A refusal as the stand-in server gives it: failed, with nothing to show or fetch again.</summary>
	public static Hashtable Refusal() { return new Hashtable { { "status", "error" }, { "error", new Hashtable { { "id", "DO_NOTHING" }, { "refresh_db", new ArrayList() } } } }; }

	/// <summary>The message box the game has open, if any.</summary>
	public static SimpleMessageBoxPopup OpenMessageBox() { return Open<SimpleMessageBoxPopup>(); }
}

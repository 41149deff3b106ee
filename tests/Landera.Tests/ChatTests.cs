using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Chat between two players: the lobby program (with the chat server on it) and a second player's client
/// run as processes of their own; this process is the first player, pressing the chat window's items.
/// </summary>
[Collection("game")]
public class ChatTests
{
	/// <summary>A program of the build started as a process; its output is kept line by line.</summary>
	sealed class Proc : IDisposable
	{
		readonly Process _process;
		readonly List<string> _lines = new List<string>();

		public Proc(string dll, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, UseShellExecute = false };
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
			// A client of its own keeps its data in a folder of its own, as on another device.
			if (dll == "Host.dll")
			{
				_home = Path.Combine(Path.GetTempPath(), "landera-chat-" + Environment.ProcessId + "-" + Guid.NewGuid().ToString("N"));
				info.Environment["XDG_DATA_HOME"] = _home;
				// The folder must exist, or the app's data goes to the shared fallback folder.
				Directory.CreateDirectory(_home);
			}
			foreach (string a in args) info.ArgumentList.Add(a);
			_process = new Process { StartInfo = info };
			_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
			_process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
			_process.Start();
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
		}

		public string Line(string start)
		{
			lock (_lines) return _lines.FirstOrDefault(l => l.StartsWith(start, StringComparison.Ordinal));
		}

		public bool Has(string part)
		{
			lock (_lines) return _lines.Any(l => l.Contains(part));
		}

		public void Dispose()
		{
			if (_disposed) return;
			_disposed = true;
			if (!_process.HasExited) _process.Kill(true);
			_process.WaitForExit(5000);
			_process.Dispose();
			if (_home != null && Directory.Exists(_home)) Directory.Delete(_home, true);
		}

		bool _disposed;
		string _home;
	}

	/// <summary>Runs frames at about the engine's pace until the condition holds or the seconds pass.</summary>
	static bool Wait(Func<bool> condition, double seconds = 20)
	{
		for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; )
		{
			if (condition()) return true;
			EngineHost.Frame();
			Thread.Sleep(5);
		}
		return condition();
	}

	static ChatPopup Window { get { return UnityEngine.Object.FindObjectOfType<ChatPopup>(); } }

	static tk2dUIItem Field(ChatInput.ETYPE type)
	{
		return Window.GetComponentsInChildren<ChatInput>().Single(i => i.InputType == type).UIItem;
	}

	static tk2dUIItem Tab(ChatTab.ETYPE type)
	{
		return Window.GetComponentsInChildren<ChatTab>().Single(t => t.TabType == type).GetComponent<tk2dUIItem>();
	}

	/// <summary>The player taps a field of the chat window and types on the keyboard it opens.</summary>
	static void Type(ChatInput.ETYPE field, string text)
	{
		Assert.True(Field(field).SimulateClick());
		Assert.True(Wait(() => EngineHost.TypeOnKeyboard(text), 5));
		EngineHost.Run(10);
	}

	static bool Shows(string line)
	{
		return ChatCommunicator.ChannelEntries.Any(e => e.GetFullMsg() == line);
	}

	static string Text(string id, params object[] args)
	{
		return string.Format(TextLocaleDefinition.GetCurrentLocaleText(id), args);
	}

	[Fact]
	public void Two_players_see_each_others_lines_in_their_channel_whisper_to_an_absent_name_and_switch_channel()
	{
		Game.ToLobby();
		using (Proc lobby = new Proc("LobbyServer.dll", "--port", "0"))
		{
			Assert.True(Wait(() => lobby.Line("[lobby] listening on ") != null, 10));
			string address = lobby.Line("[lobby] listening on ").Split(' ')[3];
			EngineHost.HostMap["chat.example"] = address;
			try
			{
				ChatManager chat = LobbyUIManager.Shared.ChatManager;
				Assert.True(chat.toggleBtn.uiItem.SimulateClick());
				Assert.True(Wait(() => Window != null, 2));
				EngineHost.Run(2);

				// Not connected yet: the line is not sent; the game says so and connects, and the chat
				// server puts the player in a channel.
				Type(ChatInput.ETYPE.Content, "too early");
				Assert.True(Shows(Text("TEXT_ERROR_CHAT_CONNECTING")));
				Assert.True(Wait(() => ChatCommunicator.Channel == "1"));
				Assert.True(Shows(Text("TEXT_CHAT_INFO_INTO_CHANNEL", "1")));
				Assert.False(Shows("Guest:too early"));

				using (Proc two = new Proc("Host.dll", "--guest", "2", "--lobby", address, "--press", "OnToggle", "--press", "content", "--type", "hello from two", "--stay", "20"))
				{
					Assert.True(Wait(() => Shows("Guest:hello from two"), 30));
					Type(ChatInput.ETYPE.Content, "hello from one");
					Assert.True(Wait(() => two.Line("[host] chat: Guest:hello from one") != null));
					Assert.True(Shows("Guest:hello from one"));

					// An empty line is not sent: the next line the server echoes is the one after it.
					int count = ChatCommunicator.ChannelEntries.Count;
					Type(ChatInput.ETYPE.Content, "");
					Type(ChatInput.ETYPE.Content, "after an empty one");
					Assert.True(Wait(() => ChatCommunicator.ChannelEntries.Count > count));
					Assert.Equal("Guest:after an empty one", ChatCommunicator.ChannelEntries[count].GetFullMsg());
				}

				// A whisper to a name nobody connected has: the server answers, the game shows its error.
				Assert.True(Tab(ChatTab.ETYPE.Whisper).SimulateClick());
				EngineHost.Run(2);
				Type(ChatInput.ETYPE.FriendID, "nobody");
				Type(ChatInput.ETYPE.Content, "psst");
				Assert.True(Wait(() => ChatCommunicator.WhisperEntries.Any(e => e.GetFullMsg() == Text("TEXT_ERROR_CHAT_WHISPER_DISCONNECT", "nobody"))));

				// Another channel: the server moves the player, the game shows the notice and names the tab.
				Assert.True(Tab(ChatTab.ETYPE.Channel).SimulateClick());
				EngineHost.Run(2);
				Type(ChatInput.ETYPE.Channel, "7");
				Assert.True(Wait(() => ChatCommunicator.Channel == "7"));
				Assert.True(Shows(Text("TEXT_CHAT_INFO_INTO_CHANNEL", "7")));
				Assert.Equal("7", Tab(ChatTab.ETYPE.Channel).GetComponent<ChatTab>().Text);

				// Closing the window leaves the lobby's chat manager in place (the PvP and raid screens use it).
				Assert.True(chat.toggleBtn.uiItem.SimulateClick());
				EngineHost.Run(2);
				Assert.Null(Window);
				Assert.Same(chat, ChatManager.Shared);
			}
			finally
			{
				EngineHost.HostMap.Remove("chat.example");
				uLobby.Lobby.DisconnectImmediate();
			}
		}
	}

	[Fact]
	public void A_full_channel_is_refused_and_a_lobby_that_goes_away_is_told_and_tried_again()
	{
		Game.ToLobby();
		Proc lobby = new Proc("LobbyServer.dll", "--port", "0", "--channel-size", "1");
		try
		{
			Assert.True(Wait(() => lobby.Line("[lobby] listening on ") != null, 10));
			string address = lobby.Line("[lobby] listening on ").Split(' ')[3];
			EngineHost.HostMap["chat.example"] = address;
			int logins = 0;
			Action joined = () => logins++;
			ChatCommunicator.OnSwitchChannel += joined;
			try
			{
				ChatManager chat = LobbyUIManager.Shared.ChatManager;
				Assert.True(chat.toggleBtn.uiItem.SimulateClick());
				Assert.True(Wait(() => Window != null, 2));
				EngineHost.Run(2);
				string mine;
				using (Proc two = new Proc("Host.dll", "--guest", "2", "--lobby", address, "--stay", "20"))
				{
					// The second player takes channel 1, the only place in it.
					Assert.True(Wait(() => lobby.Has("RPC OnLogin to"), 30));
					Type(ChatInput.ETYPE.Content, "hi");
					Assert.True(Wait(() => logins == 1));
					mine = ChatCommunicator.Channel;
					Assert.NotEqual("1", mine);

					Type(ChatInput.ETYPE.Channel, "1");
					Assert.True(Wait(() => Shows(Text("TEXT_ERROR_CHAT_CHANNEL_FULL", "1"))));
					Assert.Equal(mine, ChatCommunicator.Channel);
					Assert.Equal(1, logins);
				}
				// The second player has gone: channel 1 has room again.
				Assert.True(Wait(() => lobby.Has(" left")));
				Type(ChatInput.ETYPE.Channel, "1");
				Assert.True(Wait(() => ChatCommunicator.Channel == "1"));

				// The lobby goes away: the game says so and tries again, in vain.
				lobby.Dispose();
				Assert.True(Wait(() => Shows(Text("TEXT_ERROR_CHAT_SERVER_DISCONNECT")) && uLobby.Lobby.connectionStatus == uLobby.LobbyConnectionStatus.Disconnected));

				Assert.True(chat.toggleBtn.uiItem.SimulateClick());
				EngineHost.Run(2);
			}
			finally
			{
				ChatCommunicator.OnSwitchChannel -= joined;
				EngineHost.HostMap.Remove("chat.example");
				uLobby.Lobby.DisconnectImmediate();
			}
		}
		finally
		{
			lobby.Dispose();
		}
	}
}

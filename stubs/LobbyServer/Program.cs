// Not a library name: the lobby program. Runs the uLobby stand-in's server (uLobby.LobbyServer) on
// 127.0.0.1 with the chat server stand-in added as its listener, prints one line for each connection, RPC
// and registry change, and runs until it is stopped (Ctrl+C, or its standard input closing with --stdin).
// Usage: LobbyServer [--port N (10011; 0 takes a free one)] [--channel-size N (50)] [--stdin]
using System;
using System.Threading;
using uLobby;

static class LobbyProgram
{
	public static int Main(string[] args)
	{
		int port = 10011, channelSize = ChatServer.kChannelSize;
		bool untilStdin = false;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
			else if (args[i] == "--channel-size" && i + 1 < args.Length) channelSize = int.Parse(args[++i]);
			else if (args[i] == "--stdin") untilStdin = true;
		}

		LobbyServer lobby = new LobbyServer(port);
		lobby.AddListener(new ChatServer(lobby, channelSize));
		lobby.Start();
		Console.WriteLine("[lobby] listening on {0} (chat channels of {1})", lobby.EndPoint, channelSize);
		Console.Out.Flush();

		ManualResetEvent stop = new ManualResetEvent(false);
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
		if (untilStdin)
			new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
		stop.WaitOne();
		lobby.Stop();
		Console.WriteLine("[lobby] stopped");
		return 0;
	}
}

using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// The server build: as the engine starts it on a server machine, the host loads one server scene
/// (--server lobby: "MultiLobbyServer", the lobby server; --server game: "MultiGameServer", a game server
/// of real-time matches) and runs its frames until the process is stopped. The game's ServerSetting reads
/// its options from the command line (-ulobby.port, -ulink.port, -external.ip, -net.info.url, ...).
/// Usage: Host --server lobby|game [-option value ...]
/// </summary>
public static class ServerMode
{
	public static int Run(string[] args)
	{
		int at = Array.IndexOf(args, "--server");
		string kind = at + 1 < args.Length ? args[at + 1] : null;
		string scene = kind == "lobby" ? "MultiLobbyServer" : kind == "game" ? "MultiGameServer" : null;
		if (scene == null)
		{
			Console.Error.WriteLine("usage: Host --server lobby|game [-option value ...]");
			return 2;
		}
		EngineHost.SceneBuilder = Scenes.Build;
		Application.LoadLevel(scene);
		// A server runs a frame every few milliseconds, as its target frame rate lets it.
		while (true)
		{
			EngineHost.Frame();
			Thread.Sleep(5);
		}
	}
}

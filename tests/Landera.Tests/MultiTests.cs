using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[Collection("game")]
public class MultiTests
{
	readonly Game _game;

	public MultiTests(Game game) { _game = game; }

	/// <summary>A TCP port nothing on this machine listens on now.</summary>
	public static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}
}

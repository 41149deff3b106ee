// Stand-in for the uLobby client: Lobby (connect as a client or an app server, events, listeners, RPC),
// LobbyPeer, ServerRegistry, Log. A lobby is a server program of its own that nothing in this process
// starts, so every connection attempt ends, a frame later, in OnFailedToConnect; what needs a connected
// lobby warns and does nothing.
using System;
using System.Collections.Generic;
using System.Net;
using uLink;
using UnityEngine;

namespace uLobby
{
	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Error
	}

	public enum LobbyPeerType
	{
		None,
		Client,
		AppServer
	}

	public enum LobbyConnectionStatus
	{
		Disconnected,
		Connecting,
		Connected
	}

	public enum LobbyConnectionError
	{
		NoError,
		ConnectionFailed
	}

	public static class Log
	{
		public static LogLevel minLevel { get; set; } = LogLevel.Warning;

		internal static void Warning(string message)
		{
			if (minLevel <= LogLevel.Warning)
				UnityEngine.Debug.LogWarning("uLobby: " + message);
		}
	}

	public class LobbyPeer
	{
		public EndPoint endpoint { get; internal set; }
	}

	public static class Lobby
	{
		static readonly List<object> _listeners = new List<object>();

		public static event Action OnConnected;
		public static event Action OnDisconnected;
		public static event Action<LobbyConnectionError> OnFailedToConnect;

		public static LobbyPeerType peerType { get; private set; }

		public static LobbyConnectionStatus connectionStatus { get; private set; }

		// The lobby server this peer is connected to; null while not connected.
		public static LobbyPeer lobby { get; private set; }

		public static void AddListener(object listener)
		{
			if (!_listeners.Contains(listener))
				_listeners.Add(listener);
		}

		public static void RemoveListener(object listener)
		{
			_listeners.Remove(listener);
		}

		public static LobbyConnectionError ConnectAsClient(string host, int port)
		{
			return Connect(LobbyPeerType.Client, host, port);
		}

		public static LobbyConnectionError ConnectAsServer(IPEndPoint endPoint)
		{
			return Connect(LobbyPeerType.AppServer, endPoint.Address.ToString(), endPoint.Port);
		}

		static LobbyConnectionError Connect(LobbyPeerType type, string host, int port)
		{
			if (connectionStatus != LobbyConnectionStatus.Disconnected)
				return LobbyConnectionError.ConnectionFailed;
			peerType = type;
			connectionStatus = LobbyConnectionStatus.Connecting;
			NetworkLoop.Post(() => {
				if (connectionStatus != LobbyConnectionStatus.Connecting)
					return;
				connectionStatus = LobbyConnectionStatus.Disconnected;
				peerType = LobbyPeerType.None;
				Log.Warning("no lobby at " + host + ":" + port);
				if (OnFailedToConnect != null)
					OnFailedToConnect(LobbyConnectionError.ConnectionFailed);
			});
			return LobbyConnectionError.NoError;
		}

		// Ends an attempt still under way (no lobby is ever reached, see above).
		public static void DisconnectImmediate()
		{
			connectionStatus = LobbyConnectionStatus.Disconnected;
			peerType = LobbyPeerType.None;
		}

		public static void RPC(string name, LobbyPeer target, params object[] args)
		{
			if (connectionStatus != LobbyConnectionStatus.Connected)
				Log.Warning("RPC " + name + " while not connected");
		}
	}

	public static class ServerRegistry
	{
		public sealed class Entry
		{
			public LobbyPeer peer { get; internal set; }
		}

		public static void AddServer(int port, string data)
		{
			Log.Warning("AddServer while not connected as an app server");
		}

		public static void UpdateServerData(string data)
		{
			Log.Warning("UpdateServerData while not connected as an app server");
		}

		public static void RemoveServer()
		{
			Log.Warning("RemoveServer while not connected as an app server");
		}

		// The servers registered with the lobby this process runs: none (no lobby runs here).
		public static Entry[] GetServers()
		{
			return new Entry[0];
		}
	}
}

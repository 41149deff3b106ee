// Stand-in for the game's chat server (none of its code is in the project): the listener on the lobby that
// answers what the game's ChatCommunicator sends. Login places the player in a channel (the saved one when
// it has room, else the first with room) and answers OnLogin; Chat and Broadcast_LikedHero go to everyone
// in the sender's channel, the sender too; Whisper goes to the named player and the sender, or answers
// Error_NotConnectedUser; SwitchChannel answers OnLogin, or Error_ChannelIsFull when the channel has no
// room. A player leaves its channel when its connection ends.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using uLink;
using uLobby;

sealed class ChatServer
{
	public const int kChannelSize = 50;

	sealed class Player
	{
		public LobbyPeer Peer;
		public string Id;
		public string NickName;
		public string Country;
		public int Channel;
	}

	readonly LobbyServer _lobby;
	readonly int _channelSize;
	readonly Dictionary<LobbyPeer, Player> _players = new Dictionary<LobbyPeer, Player>();

	public ChatServer(LobbyServer lobby, int channelSize)
	{
		_lobby = lobby;
		_channelSize = channelSize;
		_lobby.OnPeerDisconnected += peer => _players.Remove(peer);
	}

	int Count(int channel, Player except)
	{
		int n = 0;
		foreach (Player p in _players.Values)
			if (p.Channel == channel && p != except)
				n++;
		return n;
	}

	void ToChannel(int channel, string rpc, string message)
	{
		foreach (Player p in new List<Player>(_players.Values))
			if (p.Channel == channel)
				_lobby.RPC(rpc, p.Peer, message);
	}

	static JsonObject Parse(string json)
	{
		try
		{
			return JsonNode.Parse(json) as JsonObject;
		}
		catch (System.Text.Json.JsonException)
		{
			return null;
		}
	}

	static string Text(JsonObject o, string key)
	{
		JsonValue v = o == null ? null : o[key] as JsonValue;
		string s;
		return v != null && v.TryGetValue(out s) ? s : (v == null ? null : v.ToString());
	}

	[RPC]
	void Login(string json, LobbyPeer sender)
	{
		JsonObject login = Parse(json);
		Player player;
		if (!_players.TryGetValue(sender, out player))
			player = new Player { Peer = sender };
		player.NickName = Text(login, "nickname");
		player.Id = Text(login, "id");
		player.Country = Text(login, "country");
		int saved;
		int.TryParse(Text(login, "mychannel"), out saved);
		int channel = saved > 0 && Count(saved, player) < _channelSize ? saved : 0;
		for (int c = 1; channel == 0; c++)
			if (Count(c, player) < _channelSize)
				channel = c;
		player.Channel = channel;
		_players[sender] = player;
		_lobby.RPC("OnLogin", sender, channel.ToString());
	}

	[RPC]
	void Chat(string json, LobbyPeer sender)
	{
		Player player;
		if (_players.TryGetValue(sender, out player))
			ToChannel(player.Channel, "Chat", json);
	}

	[RPC]
	void Broadcast_LikedHero(string json, LobbyPeer sender)
	{
		Player player;
		if (_players.TryGetValue(sender, out player))
			ToChannel(player.Channel, "Broadcast_LikedHero", json);
	}

	[RPC]
	void Whisper(string json, LobbyPeer sender)
	{
		Player player;
		if (!_players.TryGetValue(sender, out player))
			return;
		string receiver = Text(Parse(json), "Receiver");
		Player to = null;
		foreach (Player p in _players.Values)
			if (p != player && p.NickName == receiver)
				to = p;
		if (to == null)
		{
			_lobby.RPC("Error_NotConnectedUser", sender, receiver ?? string.Empty);
			return;
		}
		_lobby.RPC("Chat", to.Peer, json);
		_lobby.RPC("Chat", sender, json);
	}

	[RPC]
	void SwitchChannel(string channel, LobbyPeer sender)
	{
		Player player;
		int to;
		if (!_players.TryGetValue(sender, out player) || !int.TryParse(channel, out to) || to <= 0)
			return;
		if (Count(to, player) >= _channelSize)
		{
			_lobby.RPC("Error_ChannelIsFull", sender, channel);
			return;
		}
		player.Channel = to;
		_lobby.RPC("OnLogin", sender, to.ToString());
	}
}

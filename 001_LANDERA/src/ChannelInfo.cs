/*
 * Holds one channel's name, its language region and the lobby peers in it.
 */
using LANDERA;
using System.Collections.Generic;
using uLobby;
using UnityEngine;

class ChannelInfo
{
	public string Channel;
	public string LangRegion;
	public List<LobbyPeer> Peers;
}

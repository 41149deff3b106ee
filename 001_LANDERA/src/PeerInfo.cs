/// <summary>
/// Plain data holder that pairs a player's identity, region and channel fields with its uLobby
/// LobbyPeer.
/// </summary>
class PeerInfo
{
    public string PlayerID;
    public string NickName;
    public string Country;
    public string LangRegion;
    public float PunishedUntil;
    public string Channel;
    public int MyChannel;
    public uLobby.LobbyPeer Peer;
}

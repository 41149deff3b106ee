using UnityEngine;
using uLobby;
using uLink;

namespace LANDERA.Multi
{
	/// <summary>
	/// Joins the load balancer to the uLobby lobby on -ulobby.port (at the internal IP), where the game
	/// servers register, so the registry of servers is heard here.
	/// </summary>
	public class uLobbyServerInitializer : UnityEngine.MonoBehaviour
	{
		private void Start()
		{
			if (ServerSetting.uLobbyPort > 0)
			{
				Lobby.ConnectAsClient(ServerSetting.GetInternalIp(), ServerSetting.uLobbyPort);
			}
			else
			{
				Debug.LogError(string.Format("uLobby port is not set."));
			}
		}
	}
}

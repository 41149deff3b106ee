/*
 * Server start-up component. When a uLink port is configured, Start opens the server with the
 * configured player limit and then sets the ping interval and timeout; otherwise it logs an error
 * and the server is not started.
 */
using UnityEngine;
using uLink;
using Network = uLink.Network;

namespace LANDERA.Multi
{
	public class uLinkServerInitializer : UnityEngine.MonoBehaviour
	{
		#region private methods

		private void Start() 
		{
			if (ServerSetting.uLinkPort > 0)
			{
				Network.InitializeServer(ServerSetting.MaxPlayers, ServerSetting.uLinkPort);

				// uLink 네트워크 설정값
				Network.config.timeBetweenPings = ServerSetting.TimeBetweenPings;
				Network.config.timeoutDelay = ServerSetting.TimeOut;
			}
			else
			{
				Debug.LogError(string.Format("uLink port is not set."));
			}
		}

		/// <summary>
		/// uLink calls this after the server starts; it logs the port actually listened on.
		/// </summary>
		private void uLink_OnServerInitialized() 
		{
			UnityEngine.Debug.Log("Server successfully started on port " + Network.listenPort);
		}


		#endregion
	}
}

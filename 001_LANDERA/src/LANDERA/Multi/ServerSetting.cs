/*
 * Reads the server configuration from command-line flags into public static fields during Awake.
 * Those values are in place before other components' Start methods run; P2PController, for
 * example, reads them in its Start. This component also sets the frame rate, advances
 * LogController every frame and resolves the internal and external IPs on demand. A configured
 * value always wins over lookup.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using UnityEngine;

namespace LANDERA.Multi
{
	[RequireComponent(typeof(uLobbyServerInitializer))]
	[RequireComponent(typeof(uLinkServerInitializer))]
	public class ServerSetting : MonoBehaviour
	{
		public const string kCHAT_LOAD_BALANCER = "MCDF_CLB";
		public const string kMULTI_LOAD_BALANCER = "MCDF_MLB";

		/// <summary>
		/// Each flag takes its value from the next argument, for example "-p2p.port 7100".
		/// </summary>
		private const string _kLOBBY_PORT                = "-ulobby.port";
		private const string _kMULTI_PORT                = "-ulink.port";
		private const string _kP2P_PORT                  = "-p2p.port";
		private const string _kWEB_SERVER_PORT           = "-webserver.port";
		private const string _kLOG_ON                    = "-log.on";				// LogController
		private const string _kWEB_SERVER_URL            = "-web.server.url";
		private const string _kMAX_PLAYERS               = "-max.players";
		private const string _kNET_INFO_URL              = "-net.info.url";			// P2PController
		private const string _kEXTERNAL_IP               = "-external.ip";
		
		private const string _kINTERNAL_IP               = "-internal.ip";
		private const string _kTIME_PING                 = "-time.between.ping";
		private const string _kTIME_OUT                  = "-time.out";
		private const string _kMAX_PLAYER_PER_CHANNEL    = "-max.player.per.channel";

		#region Command_Line_Constant_Args

		public static bool IsLogOn = false;
		public static string WebServerUrl = null;
		public static string InternalIP = null;
		public static string ExternalIP = null;
		public static string NetInfoUrl = null;

		#endregion

		[SerializeField]
		private int _targetFrameRate = 20;

		// Command line args
		public static int uLobbyPort = -1;
		public static int uLinkPort = -1;
		public static int P2PPort = -1;
		public static int WebServerPort = -1;

		/// <summary>
		/// Defaults to 65534.
		/// </summary>
		public static int MaxPlayers = UInt16.MaxValue - 1;
		public static int MaxPlayerPerChannel = 100;

		public static int Port = -1;
		public static float TimeBetweenPings = 3.0f;
		public static float TimeOut = 6.0f;

		
		#region MONOBEHAVIOUR_METHODS

		void Awake()
		{
			GetCommandLineArgs();
		}

		void Start()
		{
			Application.targetFrameRate = _targetFrameRate;
		}

		void Update()
		{
			// Advances LogController's time once per frame.
			LogController.Inst.AdvancedTime();
		}

		#endregion

		#region METHODS

		/// <summary>
		/// Every flag is optional, and a missing flag keeps its default. A non-numeric value makes
		/// Convert throw, which stops the rest of the parsing.
		/// </summary>
		void GetCommandLineArgs()
		{
			var args = Environment.GetCommandLineArgs();
			string result;

			result = GetArgs(args, _kLOBBY_PORT);
			if (string.IsNullOrEmpty(result) == false)
				uLobbyPort = Convert.ToInt32(result);

			result = GetArgs(args, _kMULTI_PORT);
			if (string.IsNullOrEmpty(result) == false)
				uLinkPort = Convert.ToInt32(result);

			result = GetArgs(args, _kP2P_PORT);
			if (string.IsNullOrEmpty(result) == false)
				P2PPort = Convert.ToInt32(result);

			result = GetArgs(args, _kWEB_SERVER_PORT);
			if (string.IsNullOrEmpty(result) == false)
				WebServerPort = Convert.ToInt32(result);

			result = GetArgs(args, _kLOG_ON);
			if (string.IsNullOrEmpty(result) == false)
				IsLogOn = Convert.ToBoolean(result);
			// Runs whether or not the flag was given, so logging stays off by default.
			LogController.Inst.Enable = IsLogOn;

			result = GetArgs(args, _kWEB_SERVER_URL);
			if (string.IsNullOrEmpty(result) == false)
				WebServerUrl = result;

			result = GetArgs(args, _kMAX_PLAYERS);
			if (string.IsNullOrEmpty(result) == false)
				MaxPlayers = Convert.ToInt32(result);

			result = GetArgs(args, _kMAX_PLAYER_PER_CHANNEL);
			if (string.IsNullOrEmpty(result) == false)
				MaxPlayerPerChannel = Convert.ToInt32(result);

			result = GetArgs(args, _kNET_INFO_URL);
			if (string.IsNullOrEmpty(result) == false)
				NetInfoUrl = result;

			result = GetArgs(args, _kEXTERNAL_IP);
			if (string.IsNullOrEmpty(result) == false)
				ExternalIP = result;

			result = GetArgs(args, _kINTERNAL_IP);
			if (string.IsNullOrEmpty(result) == false)
				InternalIP = result;
			
			result = GetArgs(args, _kTIME_PING);
			if (string.IsNullOrEmpty(result) == false)
				TimeBetweenPings = Convert.ToSingle(result);
			
			result = GetArgs(args, _kTIME_OUT);
			if (string.IsNullOrEmpty(result) == false)
				TimeOut = Convert.ToSingle(result);

			UnityEngine.Debug.LogWarning(string.Format("ServerInitializer.GetCommandLineArgs()\n1. Lobby Port:{0}\n2. Multi Port:{1}\n3. P2P Port:{2}\n4. Web Server URL:{3}\n5. Max Player:{4}\n6. Log:{5}\n7. Net Info URL:{6}\n8. External IP:{7}\n9. Internal IP:{8}\n10. WebServer Port:{9}\n11. Time Between Ping:{10}\n12. TimeOut:{11}\n13. Max Player Per Channel:{12}\n",
			                                uLobbyPort,
			                                uLinkPort,
			                                P2PPort,
			                                WebServerUrl,
			                                MaxPlayers,
			                                IsLogOn,
			                                NetInfoUrl,
			                                ExternalIP,
			                                InternalIP,
			                                WebServerPort,
			                                TimeBetweenPings,
			                                TimeOut,
			                                MaxPlayerPerChannel));
		}

		/// <summary>
		/// Returns the argument after the flag. Returns null if the flag is not found or is the
		/// last argument. For example, with "-max.players 200" the value is "200".
		/// </summary>
		string GetArgs(string[] args, string key)
		{
			var index = args.IndexOf(key);
			if (0 <= index && index + 1 < args.Length)
				return args[index + 1];
			
			return null;
		}

		#endregion

		/// <summary>
		/// With no configured value, it resolves this host's name and keeps the last IPv4 address
		/// in the list. If there is none, it returns an empty string.
		/// </summary>
		public static String GetInternalIp()
		{
			if (string.IsNullOrEmpty(InternalIP) == true)
			{
				IPHostEntry addresses = Dns.GetHostEntry(Dns.GetHostName());
				string result = String.Empty;

				for (int i = 0; i < addresses.AddressList.Length; i++)
				{
					if (addresses.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
						result = addresses.AddressList[i].ToString();
				}

				Debug.LogError("GetIP:{0}", result);

				return result;
			}
			else
				return InternalIP;
		}

		/// <summary>
		/// With no configured value, it downloads a page synchronously on every call and takes the
		/// first dotted-quad match. Any exception, including no match, returns null.
		/// </summary>
		public static String GetExternalIp()
		{
			if (string.IsNullOrEmpty(ExternalIP) == true)
			{
				try
				{
					string strHostName = new WebClient().DownloadString("http://checkip.dyndns.org/");
					strHostName = new Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}").Matches(strHostName)[0].ToString();
					return strHostName;
				}
				catch
				{
					return null;
				}
			}
			else
				return ExternalIP;
		}
	}
}

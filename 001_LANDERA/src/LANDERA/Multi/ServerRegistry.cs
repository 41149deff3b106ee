/*
 * String keys for server registry entries such as host, port, player counts, nickname, game and
 * room numbers and channels, plus an enum for the registry kind.
 */
using UnityEngine;
using System.Security.Cryptography;

namespace LANDERA.Multi {
	public static class ServerRegistryKeys
	{
		public const string kHOST = "ip";
		public const string kPORT = "port";
		
		public const string kMAX_PLAYERS = "maxplayers";
		public const string kNUM_OF_PLAYERS = "numofplayers";
		
		public const string kTICK = "tick";
		public const string kNICK_NAME = "nickname";
		public const string kID = "id";
		public const string kWAIT_GAME_LIST = "waitgames";
		
		public const string kGAME_TYPE = "gametype";
		public const string kGAME_NUMBER = "gamenumber";
		public const string kROOM_NUMBER = "roomnumber";
		
		/// <summary>
		/// This is the only non-string constant here, an integer channel limit kept alongside the
		/// key names.
		/// </summary>
		public const int kMAX_CHANNEL = 9999;

		public const string kCOUNTRY = "country";

		public const string kMY_CHANNEL = "mychannel";
		public const string ACTIVATED_CHANNEL = "activechannel";
		public const string kADD_ACTIVATED_CHANNEL = "addchannel";
	}

	/// <summary>
	/// Registry kinds, where Chat is zero and Multi is one.
	/// </summary>
	public enum ServerRegistryType
	{
		Chat = 0,
		Multi,
	}
}

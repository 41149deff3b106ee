// Stand-in for Google Play Games: the platform (sign-in, achievements, leaderboards; Activate makes
// it Unity's Social.Active) and its real-time multiplayer rooms. The service is not reachable here:
// sign-in and reports answer false, a room never connects, and every call is recorded. Answers come
// on a later frame.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		/// <summary>
		/// Setting this changes nothing here; in the real plugin it turns on the plugin's debug
		/// logging.
		/// </summary>
		public static bool DebugLogEnabled;

		static PlayGamesPlatform _instance;

		readonly RealTimeMultiplayerClient _realTime = new RealTimeMultiplayerClient();

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (_instance == null)
					_instance = new PlayGamesPlatform();
				return _instance;
			}
		}

		public static bool Activated { get; private set; }

		public static PlayGamesPlatform Activate()
		{
			SdkCalls.Record("PlayGamesPlatform.Activate()");
			Activated = true;
			UnityEngine.Social.Active = Instance;
			return Instance;
		}

		public RealTimeMultiplayerClient RealTime
		{
			get { return _realTime; }
		}

		public ILocalUser localUser
		{
			get { return this; }
		}

		public string id
		{
			get { return string.Empty; }
		}

		public bool authenticated
		{
			get { return false; }
		}

		public bool IsAuthenticated()
		{
			return false;
		}

		public void Authenticate(Action<bool> callback)
		{
			Authenticate(callback, false);
		}

		public void Authenticate(Action<bool> callback, bool silent)
		{
			SdkCalls.Record("PlayGamesPlatform.Authenticate(" + silent + ")");
			AnswerFalse(callback);
		}

		static void AnswerFalse(Action<bool> callback)
		{
			if (callback != null)
				SdkCalls.Answer(delegate() { callback(false); });
		}

		public void SignOut()
		{
			SdkCalls.Record("PlayGamesPlatform.SignOut()");
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			SdkCalls.Record("PlayGamesPlatform.ShowLeaderboardUI(" + leaderboardId + ")");
		}

		public void ShowAchievementsUI()
		{
			SdkCalls.Record("PlayGamesPlatform.ShowAchievementsUI()");
		}

		public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
		{
			SdkCalls.Record("PlayGamesPlatform.IncrementAchievement(" + achievementId + ", " + steps + ")");
			AnswerFalse(callback);
		}

		public void ReportProgress(string achievementId, double progress, Action<bool> callback)
		{
			SdkCalls.Record("PlayGamesPlatform.ReportProgress(" + achievementId + ", " + progress + ")");
			AnswerFalse(callback);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			SdkCalls.Record("PlayGamesPlatform.ReportScore(" + score + ", " + board + ")");
			AnswerFalse(callback);
		}
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	/// <summary>
	/// Only OnRoomConnected here; the real listener also has setup progress, left-room, peer and
	/// message callbacks, and nothing here would call them.
	/// </summary>
	public interface RealTimeMultiplayerListener
	{
		void OnRoomConnected(bool success);
	}

	/// <summary>
	/// Empty here; the real Participant carries the player's participant id, display name and
	/// connection status.
	/// </summary>
	public class Participant
	{
	}

	public class RealTimeMultiplayerClient
	{
		public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
		{
			SdkCalls.Record("RealTime.CreateQuickGame(" + minOpponents + ", " + maxOpponents + ", " + variant + ")");
			SdkCalls.Answer(delegate() { listener.OnRoomConnected(false); });
		}

		public void SendMessageToAll(bool reliable, byte[] data)
		{
			SdkCalls.Record("RealTime.SendMessageToAll(" + reliable + ", " + data.Length + " bytes)");
		}

		public void LeaveRoom()
		{
			SdkCalls.Record("RealTime.LeaveRoom()");
		}

		public bool IsRoomConnected()
		{
			return false;
		}

		public Participant GetSelf()
		{
			return null;
		}

		public List<Participant> GetConnectedParticipants()
		{
			return new List<Participant>();
		}
	}
}

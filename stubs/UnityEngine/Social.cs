// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): the active platform is
// whatever a sign-in SDK sets; by default a local one on which nobody is signed in and reports fail.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	/// <summary>
	/// Until a platform is set, calls go to a built-in local platform that never signs in and
	/// answers every callback with false, unlike Unity's own local platform, which signs its user
	/// in.
	/// </summary>
	public static class Social
	{
		static ISocialPlatform _active;

		public static ISocialPlatform Active
		{
			get { return _active ?? (_active = new LocalPlatform()); }
			set { _active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }

		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }

		sealed class LocalPlatform : ISocialPlatform, ILocalUser
		{
			public ILocalUser localUser { get { return this; } }

			public string id { get { return string.Empty; } }

			public bool authenticated { get { return false; } }

			public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }

			public void ShowAchievementsUI() { }

			public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }

			public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }

		void ShowAchievementsUI();

		void ReportProgress(string achievementID, double progress, Action<bool> callback);

		void ReportScore(long score, string board, Action<bool> callback);
	}

	public interface ILocalUser
	{
		string id { get; }

		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}
}

using System;

namespace LANDERA
{
	/// <summary>
	/// The game's log: Unity's log, with format arguments, and the UTC time to put in front of a
	/// line.
	/// </summary>
	public static class Debug
	{
		/// <summary>
		/// The current UTC time as a line prefix, e.g. "[2015-06-01 12:30:05.123] ".
		/// </summary>
		public static string GetUtcNow()
		{
			return DateTime.UtcNow.ToString("[yyyy-MM-dd HH:mm:ss.fff] ");
		}

		public static void Log(object message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void Log(string format, params object[] args)
		{
			UnityEngine.Debug.Log(Format(format, args));
		}

		public static void LogWarning(object message)
		{
			UnityEngine.Debug.LogWarning(message);
		}

		public static void LogWarning(string format, params object[] args)
		{
			UnityEngine.Debug.LogWarning(Format(format, args));
		}

		public static void LogError(object message)
		{
			UnityEngine.Debug.LogError(message);
		}

		public static void LogError(string format, params object[] args)
		{
			UnityEngine.Debug.LogError(Format(format, args));
		}

		// A message without arguments is kept as it is, braces and all.
		static string Format(string format, object[] args)
		{
			return (args == null || args.Length == 0) ? format : string.Format(format, args);
		}
	}
}

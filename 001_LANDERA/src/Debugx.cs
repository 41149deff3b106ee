using UnityEngine;

/// <summary>
/// Debug output that only speaks in a debug build (Config.IsDebug).
/// </summary>
public static class Debugx
{
	/// <summary>
	/// Logs an error with the caller's stack when the condition fails; the game goes on.
	/// </summary>
	public static void Assert(bool condition)
	{
		if (!condition && Config.IsDebug) {
			Debug.LogError("Assertion failed\n" + System.Environment.StackTrace);
		}
	}

	public static void Log(object message)
	{
		if (Config.IsDebug) {
			Debug.Log(message);
		}
	}
}

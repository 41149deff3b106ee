// Stand-in for CodeStage Anti-Cheat's detectors (ObscuredCheatingDetector, SpeedHackDetector):
// StartDetection keeps the callback. Nothing here can tamper with the obscured values or the clock,
// so no detection is ever raised.
using System;

namespace CodeStage.AntiCheat.Detectors
{
	public class ObscuredCheatingDetector
	{
		static Action _callback;

		public static void StartDetection(Action callback)
		{
			_callback = callback;
		}
	}

	public class SpeedHackDetector
	{
		static Action _callback;

		public static void StartDetection(Action callback)
		{
			_callback = callback;
		}
	}
}

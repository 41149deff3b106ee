// Stand-in for the iOS force touch plugin (namespace CQ): starting and ending tracking are
// recorded with SdkCalls; no force touch is ever reported to the tracked object.
using UnityEngine;

namespace CQ
{
	/// <summary>Implemented by the object that wants to hear of force touches.</summary>
	public interface IForceTouch
	{
		void forceTouched(string param);
	}

	public static class ForceToucher
	{
		public static void startTracking(GameObject target)
		{
			SdkCalls.Record("ForceToucher.startTracking(" + (target == null ? "null" : target.name) + ")");
		}

		public static void endTracking()
		{
			SdkCalls.Record("ForceToucher.endTracking()");
		}
	}
}

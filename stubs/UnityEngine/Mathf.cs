// Stand-in for Unity's Mathf: float maths helpers, computed for real.
namespace UnityEngine
{
	public static class Mathf
	{
		public const float Deg2Rad = (float)(System.Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / System.Math.PI);

		public static float Abs(float f) { return System.Math.Abs(f); }
		public static int Abs(int i) { return System.Math.Abs(i); }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
		public static int Clamp(int v, int min, int max) { return v < min ? min : (v > max ? max : v); }
		public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float Sqrt(float f) { return (float)System.Math.Sqrt(f); }
		public static float Sin(float f) { return (float)System.Math.Sin(f); }
		public static float Cos(float f) { return (float)System.Math.Cos(f); }
		public static float Atan(float f) { return (float)System.Math.Atan(f); }
		// Halves round to the even neighbour.
		public static float Round(float f) { return (float)System.Math.Round(f, System.MidpointRounding.ToEven); }
		public static int RoundToInt(float f) { return (int)System.Math.Round(f, System.MidpointRounding.ToEven); }
		public static float Floor(float f) { return (float)System.Math.Floor(f); }
		public static int FloorToInt(float f) { return (int)System.Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)System.Math.Ceiling(f); }
		// Goes from 0 up to length and back down as t grows, repeating every 2 * length.
		public static float PingPong(float t, float length)
		{
			float p = t - (float)System.Math.Floor(t / (length * 2f)) * length * 2f;
			return length - System.Math.Abs(p - length);
		}
	}
}

// Stand-in for Unity's AnimationCurve and Keyframe: a curve through its keys, evaluated for real.
// Keys made from a time and a value have flat tangents, so each segment eases out of one key and into
// the next (cubic Hermite with zero slopes); before the first key and after the last the curve holds
// the end value.
namespace UnityEngine
{
	public struct Keyframe
	{
		internal float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	public class AnimationCurve
	{
		Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			_keys = (Keyframe[])keys.Clone();
			System.Array.Sort(_keys, (p, q) => p.time.CompareTo(q.time));
		}

		public float Evaluate(float time)
		{
			if (_keys.Length == 0) return 0f;
			if (time <= _keys[0].time) return _keys[0].value;
			Keyframe last = _keys[_keys.Length - 1];
			if (time >= last.time) return last.value;
			int i = 1;
			while (_keys[i].time < time) i++;
			Keyframe k0 = _keys[i - 1], k1 = _keys[i];
			float t = (time - k0.time) / (k1.time - k0.time);
			return k0.value + (k1.value - k0.value) * t * t * (3f - 2f * t);
		}
	}
}

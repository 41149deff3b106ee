using System.Collections.Generic;
using System.Diagnostics;

namespace LANDERA
{
	/// <summary>
	/// Named timers for measuring loading steps; calls without a name use one shared timer. Print
	/// logs the time measured so far in milliseconds.
	/// </summary>
	public class StopWatch
	{
		const string kDEFAULT_KEY = "";

		static StopWatch _inst = null;
		public static StopWatch Inst
		{
			get {
				if (_inst == null) {
					_inst = new StopWatch();
				}
				return _inst;
			}
		}

		Dictionary<string, Stopwatch> _watches = new Dictionary<string, Stopwatch>();

		Stopwatch Get(string key)
		{
			Stopwatch sw;
			if (!_watches.TryGetValue(key, out sw)) {
				sw = new Stopwatch();
				_watches.Add(key, sw);
			}
			return sw;
		}

		public void Start(string key = kDEFAULT_KEY)
		{
			Get(key).Start();
		}

		public void Stop(string key = kDEFAULT_KEY)
		{
			Get(key).Stop();
		}

		/// <summary>
		/// Sets the timer back to zero and starts it.
		/// </summary>
		public void Restart(string key = kDEFAULT_KEY)
		{
			Get(key).Reset();
			Get(key).Start();
		}

		public void Clear(string key = kDEFAULT_KEY)
		{
			_watches.Remove(key);
		}

		public void Print(string key = kDEFAULT_KEY)
		{
			Print(key, key);
		}

		/// <summary>
		/// Logs "label : 123ms" for the timer of that key.
		/// </summary>
		public void Print(string key, string label)
		{
			UnityEngine.Debug.Log(string.Format("{0} : {1}ms", label, Get(key).ElapsedMilliseconds));
		}
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Timed callbacks run from one object that outlives scene loads. A job calls back every
/// interval_sec, run_count times (0 or less repeats until deleted), passing how many times it has
/// run, 1 for the first call. A job under a key replaces the earlier job of that key. use_time_scale
/// false counts real seconds, so a slowed or paused game does not delay the job.
/// </summary>
public class MuInterval : MonoBehaviour
{
	/// <summary>
	/// A scheduled job; FireNow runs it at once as one of its runs.
	/// </summary>
	public class Job
	{
		internal string key;
		internal OnMuIntervalDelegate callback;
		internal float intervalSec;
		internal int runCount;
		internal bool useTimeScale;
		internal float elapsedSec;
		internal int ranCount;
		internal bool nextFrame;
		internal int addedFrame;

		public void FireNow()
		{
			MuInterval.Shared.Run(this);
		}
	}

	const string kUNIQUE_KEY_PREFIX = "__mu_unique_";

	static MuInterval _shared = null;
	static int _uniqueSeq = 0;

	List<Job> _jobs = new List<Job>();
	float _lastRealtime;

	static MuInterval Shared
	{
		get {
			if (_shared == null) {
				GameObject go = new GameObject("MuInterval");
				DontDestroyOnLoad(go);
				_shared = go.AddComponent<MuInterval>();
			}
			return _shared;
		}
	}

	void Awake()
	{
		_lastRealtime = Time.realtimeSinceStartup;
	}

	void OnDestroy()
	{
		if (_shared == this) {
			_shared = null;
		}
	}

	/// <summary>
	/// Adds a job under a new key and returns that key.
	/// </summary>
	public static Job SetUnique(OnMuIntervalDelegate callback, float interval_sec, int run_count = 1, bool use_time_scale = true)
	{
		return Set(NewUniqueKey(), callback, interval_sec, run_count, use_time_scale);
	}

	public static Job SetUnique(VoidDelegate callback, float interval_sec, int run_count = 1, bool use_time_scale = true)
	{
		return SetUnique((runcount) => callback(), interval_sec, run_count, use_time_scale);
	}

	public static Job Set(string key, OnMuIntervalDelegate callback, float interval_sec, int run_count = 1, bool use_time_scale = true)
	{
		Job job = new Job();
		job.key = key;
		job.callback = callback;
		job.intervalSec = interval_sec;
		job.runCount = run_count;
		job.useTimeScale = use_time_scale;
		Shared.Add(job);
		return job;
	}

	public static void Del(string key)
	{
		if (_shared != null) {
			_shared._jobs.RemoveAll(j => j.key == key);
		}
	}

	/// <summary>
	/// Runs the callback once on the next frame.
	/// </summary>
	public static string NextFrameOnceUnique(VoidDelegate callback, bool use_time_scale = true)
	{
		string key = NewUniqueKey();
		NextFrameOnce(key, callback, use_time_scale);
		return key;
	}

	/// <summary>
	/// Runs the callback once on the next frame; asked again under the same key before then, only
	/// the last callback runs.
	/// </summary>
	public static void NextFrameOnce(string key, VoidDelegate callback, bool use_time_scale = true)
	{
		Job job = new Job();
		job.key = key;
		job.callback = (runcount) => callback();
		job.runCount = 1;
		job.useTimeScale = use_time_scale;
		job.nextFrame = true;
		job.addedFrame = Time.frameCount;
		Shared.Add(job);
	}

	static string NewUniqueKey()
	{
		_uniqueSeq++;
		return kUNIQUE_KEY_PREFIX + _uniqueSeq;
	}

	void Add(Job job)
	{
		_jobs.RemoveAll(j => j.key == job.key);
		_jobs.Add(job);
	}

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		float real_dt = now - _lastRealtime;
		_lastRealtime = now;

		// Jobs added by a callback wait for the next frame; a job deleted by one is skipped.
		Job[] jobs = _jobs.ToArray();
		foreach (Job job in jobs) {
			if (!_jobs.Contains(job)) {
				continue;
			}
			if (job.nextFrame) {
				if (Time.frameCount <= job.addedFrame) {
					continue;
				}
				_jobs.Remove(job);
				job.callback(1);
				continue;
			}
			job.elapsedSec += job.useTimeScale ? Time.deltaTime : real_dt;
			if (job.elapsedSec < job.intervalSec) {
				continue;
			}
			job.elapsedSec -= job.intervalSec;
			Run(job);
		}
	}

	/// <summary>
	/// One run of the job; the last of its runs removes it.
	/// </summary>
	void Run(Job job)
	{
		if (!_jobs.Contains(job)) {
			return;
		}
		job.ranCount++;
		if (job.runCount > 0 && job.ranCount >= job.runCount) {
			_jobs.Remove(job);
		}
		job.callback(job.ranCount);
	}
}

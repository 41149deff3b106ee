using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The download queue of the patch files, worked off by kJOB_COUNT slots, one Iterate call a frame.
/// Queue fetches one file; the validator says whether it came right and the complete callback then
/// reads it from the slot. QueueList fetches a list (UDownloadList) and then each file on it into
/// TemporaryCachePath, asking the entry's finder for the go-ahead first and calling the loader after
/// each file; when the list is done its own transfer is back in the slot for the complete callback. A transfer that makes no progress for kTIMEOUT_SEC is cancelled; a cancelled or
/// failed file of a list and a cancelled single file are tried again until Cancel is called.
/// </summary>
public static class UDownload
{
	public const int kJOB_COUNT = 4;
	public const float kTIMEOUT_SEC = 30f;

	public enum State
	{
		Idle,
		Downloading,
		Done,
		Cancelled,
		Error,
	}

	/// <summary>
	/// A queued request: one file, or a list of files when it has a loader.
	/// </summary>
	public class Entry
	{
		public string _url;
		public Action<int> _onComplete;
		public Func<int, bool> _validator;
		public Action<string, int> _loader;
		public Func<int, IEnumerator<bool?>> _finder;

		public bool IsList { get { return _loader != null; } }
	}

	/// <summary>
	/// A download slot: the transfer running in it and, for a list, the file being fetched.
	/// </summary>
	public class Job
	{
		public Entry _entry;
		public WWW _www;
		public UDownloadList.Item _item;
		public WWW _list;
		public State _state = State.Idle;
		public int _retries;

		public Queue<UDownloadList.Item> _items;
		public IEnumerator<bool?> _confirm;
		public float _lastProgress;
		public float _idleSec;
		public float _lastTime;

		public override string ToString()
		{
			return _www != null ? _www.url : (_entry != null ? _entry._url : string.Empty);
		}
	}

	public static Job[] _jobs = null;
	public static List<Entry> _queue = new List<Entry>();

	/// <summary>
	/// Where downloaded files are kept; earlier builds kept them in the cache folder the system may
	/// clear (TemporaryCachePath_Old).
	/// </summary>
	public static string TemporaryCachePath
	{
		get { return Path.Combine(Application.persistentDataPath, "Download"); }
	}

	public static string TemporaryCachePath_Old
	{
		get { return Application.temporaryCachePath; }
	}

	public static void Queue(string url, Action<int> on_complete, Func<int, bool> validator)
	{
		Entry entry = new Entry();
		entry._url = url;
		entry._onComplete = on_complete;
		entry._validator = validator;
		_queue.Add(entry);
	}

	public static void QueueList(string url, Action<int> on_complete, Func<int, bool> validator, Action<string, int> loader)
	{
		Queue(url, on_complete, validator);
		_queue[_queue.Count - 1]._loader = loader;
	}

	/// <summary>
	/// Stops every transfer and empties the queue; no callback runs for what was stopped.
	/// </summary>
	public static void Cancel()
	{
		_queue.Clear();
		if (_jobs == null)
			return;
		for (int i = 0; i < _jobs.Length; i++)
		{
			if (_jobs[i]._www != null)
				_jobs[i]._www.Dispose();
			_jobs[i] = new Job();
		}
	}

	/// <summary>
	/// Moves every slot on; the owner calls it every frame while downloading.
	/// </summary>
	public static void Iterate()
	{
		if (_jobs == null)
		{
			_jobs = new Job[kJOB_COUNT];
			for (int i = 0; i < _jobs.Length; i++)
				_jobs[i] = new Job();
		}

		for (int i = 0; i < _jobs.Length; i++)
		{
			Job job = _jobs[i];
			if (job._entry == null)
			{
				if (_queue.Count == 0)
					continue;
				Start(job, _queue[0]);
				_queue.RemoveAt(0);
			}
			IterateJob(i, job);
		}
	}

	static void Start(Job job, Entry entry)
	{
		job._entry = entry;
		job._items = null;
		job._item = null;
		job._list = null;
		job._confirm = null;
		Fetch(job, entry._url);
	}

	static void Fetch(Job job, string url)
	{
		job._www = new WWW(url);
		job._state = State.Downloading;
		job._lastProgress = 0f;
		job._idleSec = 0f;
		job._lastTime = Time.realtimeSinceStartup;
	}

	static void IterateJob(int index, Job job)
	{
		// A list waits for the finder's go-ahead before each file.
		if (job._confirm != null)
		{
			if (!job._confirm.MoveNext())
			{
				job._confirm = null;
				FetchItem(job);
				return;
			}
			bool? answer = job._confirm.Current;
			if (answer == null)
				return;
			job._confirm = null;
			if (answer.Value)
			{
				FetchItem(job);
			}
			else
			{
				job._state = State.Cancelled;
				Finish(index, job);
			}
			return;
		}

		if (job._www == null || job._state != State.Downloading)
			return;

		if (!job._www.isDone)
		{
			float now = Time.realtimeSinceStartup;
			if (job._www.progress > job._lastProgress)
			{
				job._lastProgress = job._www.progress;
				job._idleSec = 0f;
			}
			else
			{
				job._idleSec += now - job._lastTime;
			}
			job._lastTime = now;

			if (job._idleSec < kTIMEOUT_SEC)
				return;
			job._state = State.Cancelled;
		}
		else
		{
			job._state = job._entry._validator == null || job._entry._validator(index) ? State.Done : State.Error;
		}

		if (job._item != null)
			OnItemDone(index, job);
		else if (job._entry.IsList && job._items == null && job._state == State.Done)
			OnListDone(index, job);
		else
			Finish(index, job);
	}

	static void OnListDone(int index, Job job)
	{
		job._items = new Queue<UDownloadList.Item>(UDownloadList.Parse(job._www.text));
		job._list = job._www;
		job._www = null;
		NextItem(index, job);
	}

	static void NextItem(int index, Job job)
	{
		if (job._items.Count == 0)
		{
			job._item = null;
			job._www = job._list;
			job._state = State.Done;
			Finish(index, job);
			return;
		}

		job._item = job._items.Dequeue();
		// A file kept from an earlier run is used as it is while it is the one the list names.
		if (File.Exists(job._item._cachePath) && UDownloadList.IsCurrent(job._item))
		{
			UDownloadList.Record(job._item);
			NextItem(index, job);
			return;
		}

		job._state = State.Idle;
		if (job._entry._finder != null)
			job._confirm = job._entry._finder(index);
		else
			FetchItem(job);
	}

	static void FetchItem(Job job)
	{
		string listUrl = job._entry._url;
		string baseUrl = listUrl.Substring(0, listUrl.LastIndexOf('/') + 1);
		Fetch(job, baseUrl + job._item._path);
	}

	static void OnItemDone(int index, Job job)
	{
		UDownloadList.Item item = job._item;
		if (job._state == State.Done)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(item._cachePath));
			File.WriteAllBytes(item._cachePath, job._www.bytes);
			UDownloadList.Record(item);
		}

		job._entry._loader(item._path, index);

		// The loader may have stopped everything.
		if (_jobs[index] != job)
			return;

		if (job._www != null)
			job._www.Dispose();
		job._www = null;

		if (job._state == State.Done)
		{
			NextItem(index, job);
		}
		else
		{
			// Tried again; the loader gives up by cancelling.
			job._state = State.Idle;
			FetchItem(job);
		}
	}

	static void Finish(int index, Job job)
	{
		Entry entry = job._entry;
		State state = job._state;
		if (entry._onComplete != null)
			entry._onComplete(index);

		// The callback may have stopped everything.
		if (_jobs[index] != job)
			return;

		if (job._www != null)
			job._www.Dispose();
		job._www = null;
		job._item = null;
		job._entry = null;
		job._state = State.Idle;

		// A single file cut off by a timeout is tried again.
		if (state == State.Cancelled && !entry.IsList)
			_queue.Insert(0, entry);
	}
}

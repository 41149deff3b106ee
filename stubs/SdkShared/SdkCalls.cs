// Support for the SDK stand-ins (sign-in, billing, social, ads, analytics): the calls they record,
// and the answers they give on a later frame through the callback the caller passed.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SdkCalls
{
	/// <summary>Every call made to an SDK stand-in, as "Type.Method(args)", in order.</summary>
	public static readonly List<string> Log = new List<string>();

	static readonly Queue<Action> _answers = new Queue<Action>();
	static SdkAnswerPump _pump;

	public static void Record(string call)
	{
		Log.Add(call);
	}

	/// <summary>Queues an SDK answer; it runs in a later frame's Update, as a device SDK answers later.</summary>
	public static void Answer(Action answer)
	{
		_answers.Enqueue(answer);
		if (_pump == null)
		{
			GameObject go = new GameObject("SdkAnswers");
			UnityEngine.Object.DontDestroyOnLoad(go);
			_pump = go.AddComponent<SdkAnswerPump>();
		}
	}

	public static int PendingAnswers
	{
		get { return _answers.Count; }
	}

	/// <summary>Runs the answers queued so far; answers queued while they run wait for the next call.</summary>
	public static void RunAnswers()
	{
		for (int n = _answers.Count; n > 0; n--)
			_answers.Dequeue()();
	}
}

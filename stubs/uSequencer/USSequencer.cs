// Stand-in for the uSequencer cutscene library: a sequence (USSequencer) holds timeline containers
// (USTimelineContainer, each naming the object it affects), their timelines (USTimelineEvent) hold
// events (USEventBase). Playing runs the events in time order over the engine's frames: each fires at
// its FireTime, is processed every frame with the time since it fired, and ends once that time is past
// its Duration. The library's message event (USSendMessageEvent) sends a message
// to the object its timeline affects, as a cutscene's timeline calls its controller.
using System;
using System.Collections.Generic;
using UnityEngine;

public class USSequencer : MonoBehaviour
{
	float _runningTime;
	bool _playing;
	bool _finished;
	int _generation;

	public void Play()
	{
		if (_playing) return;
		if (_finished) Rewind(false);
		_playing = true;
		int generation = ++_generation;
		foreach (USEventBase e in Events())
		{
			if (e._fired && !e._ended) e.ResumeEvent();
			if (generation != _generation) return;
		}
	}

	public void Pause()
	{
		if (!_playing) return;
		_playing = false;
		int generation = ++_generation;
		foreach (USEventBase e in Events())
		{
			if (e._fired && !e._ended) e.PauseEvent();
			if (generation != _generation) return;
		}
	}

	/// <summary>Stops every event that fired, latest first, and goes back to the start.</summary>
	public void Stop()
	{
		Rewind(true);
	}

	void Rewind(bool stopEvents)
	{
		_playing = false;
		_finished = false;
		_runningTime = 0f;
		int generation = ++_generation;
		List<USEventBase> events = Events();
		for (int i = events.Count - 1; i >= 0; i--)
		{
			USEventBase e = events[i];
			bool fired = e._fired;
			e._fired = e._ended = false;
			if (stopEvents && fired) e.StopEvent();
			if (generation != _generation) return;
		}
	}

	void Update()
	{
		if (!_playing) return;
		_runningTime += Time.deltaTime;
		int generation = _generation;
		bool running = false;
		foreach (USEventBase e in Events())
		{
			if (e._ended) continue;
			if (!e._fired)
			{
				if (e.FireTime > _runningTime)
				{
					running = true;
					continue;
				}
				e._fired = true;
				e.FireEvent();
				if (generation != _generation) return;
			}
			float elapsed = _runningTime - e.FireTime;
			e.ProcessEvent(elapsed);
			if (generation != _generation) return;
			if (elapsed > e.Duration)
			{
				e._ended = true;
				e.EndEvent();
				if (generation != _generation) return;
			}
			else running = true;
		}
		if (!running)
		{
			_playing = false;
			_finished = true;
		}
	}

	// The events under this sequence, by fire time (ties keep their order in the hierarchy).
	List<USEventBase> Events()
	{
		var events = new List<USEventBase>(GetComponentsInChildren<USEventBase>());
		var order = new Dictionary<USEventBase, int>();
		for (int i = 0; i < events.Count; i++) order[events[i]] = i;
		events.Sort((a, b) => a.FireTime != b.FireTime ? a.FireTime.CompareTo(b.FireTime) : order[a].CompareTo(order[b]));
		return events;
	}
}

/// <summary>Groups timelines acting on one object.</summary>
public class USTimelineContainer : MonoBehaviour
{
	public Transform AffectedObject;
}

/// <summary>A timeline of events: its children.</summary>
public class USTimelineEvent : MonoBehaviour
{
	public USEventBase[] Events
	{
		get
		{
			var events = new List<USEventBase>();
			foreach (Transform child in transform)
			{
				USEventBase e = child.GetComponent<USEventBase>();
				if (e != null) events.Add(e);
			}
			return events.ToArray();
		}
	}

	public USEventBase Event(int index)
	{
		return Events[index];
	}
}

/// <summary>One event on a timeline.</summary>
public abstract class USEventBase : MonoBehaviour
{
	public float FireTime;
	public float Duration;

	internal bool _fired;
	internal bool _ended;

	/// <summary>The object of the timeline container above this event, or null.</summary>
	public GameObject AffectedObject
	{
		get
		{
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				USTimelineContainer container = t.GetComponent<USTimelineContainer>();
				if (container != null) return container.AffectedObject != null ? container.AffectedObject.gameObject : null;
			}
			return null;
		}
	}

	public abstract void FireEvent();

	/// <summary>Called each frame once fired, with the time since FireTime.</summary>
	public abstract void ProcessEvent(float runningTime);

	public virtual void EndEvent() { }

	public virtual void StopEvent() { }

	public virtual void PauseEvent() { }

	public virtual void ResumeEvent() { }

	public virtual void UndoEvent() { }
}

[AttributeUsage(AttributeTargets.Class)]
public class USequencerEventAttribute : Attribute
{
	readonly string _eventPath;

	public USequencerEventAttribute(string eventPath)
	{
		_eventPath = eventPath;
	}
}

[AttributeUsage(AttributeTargets.Class)]
public class USequencerFriendlyNameAttribute : Attribute
{
	readonly string _friendlyName;

	public USequencerFriendlyNameAttribute(string friendlyName)
	{
		_friendlyName = friendlyName;
	}
}

/// <summary>
/// The library's message event: when it fires it sends its message (with its text, when it has one) to the
/// object its timeline affects.
/// </summary>
public class USSendMessageEvent : USEventBase
{
	public string action;
	public string parameter;

	public override void FireEvent()
	{
		GameObject target = AffectedObject;
		if (target == null || string.IsNullOrEmpty(action)) return;
		if (string.IsNullOrEmpty(parameter)) target.SendMessage(action);
		else target.SendMessage(action, parameter);
	}

	public override void ProcessEvent(float runningTime)
	{
	}
}

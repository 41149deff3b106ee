// Stand-in for NGUI's tweens (UITweener and TweenPosition, TweenAlpha, TweenScale, TweenRotation,
// TweenTransform): a tween moves its factor from 0 to 1 (or back) over `duration` seconds of the
// engine's frames after `delay`, applies it to its value (linearly), and when it ends turns itself
// off and raises onFinished and the callWhenFinished message to eventReceiver. As NGUI's tweens, one that
// ignores the time scale (the default) runs on the game's RealTime clock, which that read starts.
using System;
using System.Reflection;
using UnityEngine;

public class UITweener : MonoBehaviour
{
	public delegate void OnFinished(UITweener tween);

	public OnFinished onFinished;
	/// <summary>Object sent the callWhenFinished message when the tween ends.</summary>
	public GameObject eventReceiver;
	public string callWhenFinished;
	public float delay;
	public float duration = 1;
	public bool ignoreTimeScale = true;

	private float factor;
	private float direction = 1;
	private float delayLeft;
	private bool started;

	/// <summary>How far the tween has run, 0 (start) to 1 (end).</summary>
	public float tweenFactor
	{
		get { return factor; }
		set { factor = Mathf.Clamp01(value); }
	}

	protected void Update()
	{
		float delta = ignoreTimeScale ? RealTimeDelta() : Time.deltaTime;
		if (!started)
		{
			started = true;
			delayLeft = delay;
		}
		if (delayLeft > 0)
		{
			delayLeft -= delta;
			if (delayLeft > 0) return;
			delta = -delayLeft;
			delayLeft = 0;
		}
		factor += (duration > 0 ? delta / duration : 1) * direction;
		if (factor >= 1 || factor <= 0)
		{
			factor = Mathf.Clamp01(factor);
			Sample(factor, true);
			enabled = false;
			if (onFinished != null) onFinished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			Sample(factor, false);
		}
	}

	static PropertyInfo _realTimeDelta;

	/// <summary>The game's RealTime.deltaTime (NGUI's real-time clock, a class of the game's own here), found by name.</summary>
	static float RealTimeDelta()
	{
		if (_realTimeDelta == null)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType("RealTime");
				PropertyInfo p = t == null ? null : t.GetProperty("deltaTime", BindingFlags.Public | BindingFlags.Static);
				if (p != null && typeof(MonoBehaviour).IsAssignableFrom(t)) { _realTimeDelta = p; break; }
			}
			if (_realTimeDelta == null) return Time.deltaTime;
		}
		return (float)_realTimeDelta.GetValue(null);
	}

	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected virtual void OnUpdate(float factor, bool isFinished)
	{
	}

	/// <summary>Runs the tween toward its end (forward) or its start, from where it is.</summary>
	public void Play(bool forward)
	{
		direction = forward ? 1 : -1;
		enabled = true;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>Puts the tween back at the start of its current direction (and its delay before it).</summary>
	public void Reset()
	{
		started = false;
		factor = direction < 0 ? 1 : 0;
		Sample(factor, false);
	}

	/// <summary>The object's tween of type T (added when missing), set to run forward over duration from its start.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.started = false;
		comp.duration = duration;
		comp.factor = 0;
		comp.direction = 1;
		comp.enabled = true;
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Transform cachedTransform
	{
		get { return transform; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localScale = Vector3.Lerp(from, to, factor);
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
	}
}

/// <summary>Moves, turns and scales the object between two other objects' places.</summary>
public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (from == null || to == null) return;
		transform.position = Vector3.Lerp(from.position, to.position, factor);
		transform.rotation = Blend(from.rotation, to.rotation, factor);
		transform.localScale = Vector3.Lerp(from.localScale, to.localScale, factor);
	}

	/// <summary>Rotation part way from a to b (the shorter way round).</summary>
	private static Quaternion Blend(Quaternion a, Quaternion b, float t)
	{
		float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		float s = dot < 0 ? -1 : 1;
		float x = a.x + (s * b.x - a.x) * t, y = a.y + (s * b.y - a.y) * t;
		float z = a.z + (s * b.z - a.z) * t, w = a.w + (s * b.w - a.w) * t;
		float len = (float)System.Math.Sqrt(x * x + y * y + z * z + w * w);
		return len > 0 ? new Quaternion { x = x / len, y = y / len, z = z / len, w = w / len } : b;
	}
}

/// <summary>Tweens an alpha value; with no NGUI widget here to fade, the value is kept in alpha.</summary>
public class TweenAlpha : UITweener
{
	public float from = 1;
	public float to = 1;
	public float alpha = 1;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		alpha = Mathf.Lerp(from, to, factor);
	}
}

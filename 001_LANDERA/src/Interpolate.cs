using System;
using UnityEngine;

/// <summary>
/// Easing curves: Ease gives the function for a curve, which maps the share of the time passed (0
/// to 1) to the share of the way done; Back and Elastic go past 1 on their way.
/// </summary>
public static class Interpolate
{
	public enum EaseType
	{
		Linear,
		EaseInCubic,
		EaseOutCubic,
		EaseInOutCubic,
		EaseInCirc,
		EaseOutCirc,
		EaseInBack,
		EaseOutBack,
		EaseOutExpo,
		EaseElasticOut,
	}

	public delegate float Function(float t);

	private const float kBACK = 1.70158f;

	public static Function Ease(EaseType type)
	{
		switch (type)
		{
		case EaseType.EaseInCubic:		return t => t * t * t;
		case EaseType.EaseOutCubic:		return t => 1f - Cube(1f - t);
		case EaseType.EaseInOutCubic:	return t => t < 0.5f ? 4f * t * t * t : 1f - Cube(2f - 2f * t) / 2f;
		case EaseType.EaseInCirc:		return t => 1f - Sqrt(1f - t * t);
		case EaseType.EaseOutCirc:		return t => Sqrt(1f - (t - 1f) * (t - 1f));
		case EaseType.EaseInBack:		return t => (kBACK + 1f) * t * t * t - kBACK * t * t;
		case EaseType.EaseOutBack:		return t => 1f + (kBACK + 1f) * Cube(t - 1f) + kBACK * (t - 1f) * (t - 1f);
		case EaseType.EaseOutExpo:		return t => t >= 1f ? 1f : 1f - (float)Math.Pow(2.0, -10.0 * t);
		case EaseType.EaseElasticOut:	return ElasticOut;
		default:						return t => t;
		}
	}

	private static float ElasticOut(float t)
	{
		if (t <= 0f) return 0f;
		if (t >= 1f) return 1f;
		return (float)(Math.Pow(2.0, -10.0 * t) * Math.Sin((10.0 * t - 0.75) * (2.0 * Math.PI / 3.0))) + 1f;
	}

	private static float Cube(float x)
	{
		return x * x * x;
	}

	private static float Sqrt(float x)
	{
		return (float)Math.Sqrt(Math.Max(0f, x));
	}

	/// <summary>
	/// The eased share of the way after elapsed_sec of duration_sec; a missing function is linear.
	/// </summary>
	public static float Progress(Function func, float elapsed_sec, float duration_sec)
	{
		float t = duration_sec > 0f ? Mathf.Clamp01(elapsed_sec / duration_sec) : 1f;
		return func == null ? t : func(t);
	}
}

/// <summary>
/// A number eased from begin to end over durationSec; AdvanceTime moves it on and value holds the
/// result.
/// </summary>
public struct InterpolateFloatE
{
	public float begin;
	public float end;
	public float value;
	public float durationSec;
	public float elapsedSec;
	public Interpolate.Function easingFunc;

	public bool IsFinished
	{
		get { return elapsedSec >= durationSec; }
	}

	/// <summary>
	/// Starts over with a new duration, at begin.
	/// </summary>
	public void ResetTime(float duration_sec)
	{
		durationSec = duration_sec;
		elapsedSec = 0f;
		value = begin;
	}

	public void AdvanceTime(float dt_sec)
	{
		elapsedSec = Mathf.Min(elapsedSec + dt_sec, durationSec);
		value = begin + (end - begin) * Interpolate.Progress(easingFunc, elapsedSec, durationSec);
	}
}

/// <summary>
/// A point eased from begin to end over durationSec; value is a position whose z is left as set.
/// </summary>
public struct InterpolateVector2E
{
	public Vector2 begin;
	public Vector2 end;
	public Vector3 value;
	public float durationSec;
	public float elapsedSec;
	public Interpolate.Function easingFunc;

	public bool IsFinished
	{
		get { return elapsedSec >= durationSec; }
	}

	public void ResetTime(float duration_sec)
	{
		durationSec = duration_sec;
		elapsedSec = 0f;
		value = new Vector3(begin.x, begin.y, value.z);
	}

	public void AdvanceTime(float dt_sec)
	{
		elapsedSec = Mathf.Min(elapsedSec + dt_sec, durationSec);
		Vector2 p = begin + (end - begin) * Interpolate.Progress(easingFunc, elapsedSec, durationSec);
		value = new Vector3(p.x, p.y, value.z);
	}

	/// <summary>
	/// Puts the object at value, in its parent's space.
	/// </summary>
	public void AssignToLPos(GameObject go)
	{
		go.transform.localPosition = value;
	}
}

/// <summary>
/// A number eased from begin to end over durationSec, set by the time since its start.
/// </summary>
public class InterpolateFloat
{
	public float begin;
	public float end;
	public float value;
	public float durationSec;
	public Interpolate.Function easingFunc;

	public void Update(float elapsed_sec)
	{
		value = begin + (end - begin) * Interpolate.Progress(easingFunc, elapsed_sec, durationSec);
	}
}

/// <summary>
/// An eased number as the context of a TimingFuncActor timing.
/// </summary>
public class InterpolateFloatEC
{
	public InterpolateFloatE ip = new InterpolateFloatE();
}

/// <summary>
/// An eased point as the context of a TimingFuncActor timing.
/// </summary>
public class InterpolateVector2EC
{
	public InterpolateVector2E ip = new InterpolateVector2E();
}

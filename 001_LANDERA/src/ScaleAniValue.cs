/*
 * Drives a 2D scale animation from begin to end through an eased interpolator and hands each value
 * to an IScaleAniApplier. Parse builds the value from a props table, and SetupAnimation picks the
 * easing from aniType and rewinds the timer. AdvanceTime then steps the interpolator and pushes
 * the current scale until it finishes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// scale value
/// </summary>
/// <remarks>
/// this value will be progressed by universal fps
/// </remarks>
public class ScaleAniValue
{
	public enum AniType
	{
		UNKNOWN = 0,
		IN,
		OUT,
		BACK_IN,
		BACK_OUT,
	}

	public ScaleAniValue.AniType aniType;
	public InterpolateVector2E ip = new InterpolateVector2E();

	public float delaySec = 0f;
	public bool isAutodead = false;

	public Vector2 Begin {
		get {
			return ip.begin;
		}
	}
	public Vector2 End {
		get {
			return ip.end;
		}
	}
	public float Duration {
		get {
			return ip.durationSec;
		}
	}

	/// <summary>
	/// Keys are matched exactly and unknown keys are skipped. Scalars must be boxed floats and
	/// "begin"/"end" must be lists of at least two boxed floats, or the casts throw. "autodead"
	/// sets the flag whenever it is present, whatever its value.
	/// </summary>
	public static ScaleAniValue Parse(Hashtable props)
	{
		ScaleAniValue ins = new ScaleAniValue();
		foreach(object raw in props.Keys)
		{
			string key = raw as string;

			switch(key)
			{
			case "ani":
				ins.aniType = (AniType)System.Enum.Parse(typeof(AniType), props[key] as string);
				break;
			case "duration":
				ins.ip.durationSec = (float)props[key];
				break;
			case "begin":
				{
					ArrayList b = (ArrayList)props[key];
					ins.ip.begin = new Vector2((float)b[0], (float)b[1]);
				}
				break;
			case "end":
				{
					ArrayList v = (ArrayList)props[key];
					ins.ip.end = new Vector2((float)v[0], (float)v[1]);
				}
				break;
			case "delay":
				{
					ins.delaySec = (float)props[key];
				}
				break;
			case "autodead":
				{
					ins.isAutodead = true;
				}
				break;
			}
		}
		return ins;
	}

	public ScaleAniValue Clone()
	{
		ScaleAniValue c = new ScaleAniValue();
		c.CopyFrom(this);
		return c;
	}

	public void CopyFrom(ScaleAniValue other)
	{
		aniType = other.aniType;
		ip = other.ip;
		delaySec = other.delaySec;
		isAutodead = other.isAutodead;
	}

	public IScaleAniApplier scaleApplier;

	public void SetupAnimation(IScaleAniApplier applier)
	{
		scaleApplier = applier;
		// UNKNOWN matches no case and keeps whatever easing the interpolator already has.
		switch(aniType)
		{
		case AniType.IN:
			ip.easingFunc = Interpolate.Ease (Interpolate.EaseType.EaseInCubic);
			break;
		case AniType.OUT:
			ip.easingFunc = Interpolate.Ease (Interpolate.EaseType.EaseOutCubic);
			break;
		case AniType.BACK_IN:
			ip.easingFunc = Interpolate.Ease (Interpolate.EaseType.EaseInBack);
			break;
		case AniType.BACK_OUT:
			ip.easingFunc = Interpolate.Ease (Interpolate.EaseType.EaseOutBack);
			break;
		}
		ip.ResetTime(ip.durationSec);
		// Without a delay the begin scale is applied at once; with a delay nothing is applied
		// here.
		if(delaySec == 0f)
		{
			if(scaleApplier != null)
			{
				scaleApplier.ApplyScaleAniValue(ip.begin);
			}
		}
	}
	public void AdvanceTime(float dt_sec)
	{
		// The check comes before the step, so the step that finishes still pushes its final value.
		if(ip.IsFinished == false)
		{
			ip.AdvanceTime(dt_sec);

			if(scaleApplier != null)
			{
				scaleApplier.ApplyScaleAniValue(new Vector2(ip.value.x, ip.value.y));
			}
		}
	}
}

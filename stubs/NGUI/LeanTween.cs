// Stand-in for the LeanTween tweening library: each tween turns or scales its object over `time`
// seconds of the engine's frames (linearly), then calls its completion callback. The tweens are run
// by an updater object made on first use and kept across scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
	internal GameObject target;
	internal float time;
	internal float passed;
	internal Action<LTDescr, float> apply;
	internal Action onComplete;

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}
}

public class LeanTween : MonoBehaviour
{
	private static readonly List<LTDescr> tweens = new List<LTDescr>();
	private static LeanTween runner;

	/// <summary>Turns the object by `degrees` about its own `axis`.</summary>
	public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float degrees, float time)
	{
		Quaternion start = gameObject.transform.localRotation;
		Vector3 n = axis.normalized;
		return Add(gameObject, time, (d, t) =>
		{
			double half = degrees * t * Math.PI / 360;
			float sin = (float)Math.Sin(half);
			d.target.transform.localRotation = start * new Quaternion { x = n.x * sin, y = n.y * sin, z = n.z * sin, w = (float)Math.Cos(half) };
		});
	}

	/// <summary>Scales the object from its present scale to `to`.</summary>
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 start = gameObject.transform.localScale;
		return Add(gameObject, time, (d, t) => d.target.transform.localScale = Vector3.Lerp(start, to, t));
	}

	private static LTDescr Add(GameObject target, float time, Action<LTDescr, float> apply)
	{
		if (runner == null)
		{
			var go = new GameObject("~LeanTween");
			DontDestroyOnLoad(go);
			runner = go.AddComponent<LeanTween>();
		}
		var d = new LTDescr { target = target, time = time, apply = apply };
		tweens.Add(d);
		return d;
	}

	protected void Update()
	{
		foreach (LTDescr d in tweens.ToArray())
		{
			if (d.target == null)
			{
				tweens.Remove(d);
				continue;
			}
			d.passed += Time.deltaTime;
			float t = d.time > 0 ? Mathf.Clamp01(d.passed / d.time) : 1;
			d.apply(d, t);
			if (t >= 1)
			{
				tweens.Remove(d);
				if (d.onComplete != null) d.onComplete();
			}
		}
	}
}

/*
 * Fades every tk2dSprite under a GameObject from its own starting alpha toward zero over a set
 * duration, or only waits that long. SetupAnimation arms the eased 1-to-0 interpolator and records
 * each sprite's alpha. AdvanceTime then steps the interpolator, rescales the recorded alphas and
 * invokes OnFinished on the step that completes.
 */
using UnityEngine;
using System.Collections.Generic;


public class FadeAni
{
	public enum ActType
	{
		FADE_OUT = 0,
		WAIT,
	}
	
	public FadeAni.ActType actType;
	public float fadingDurationSec;

	public GameObject goFade;

	public InterpolateFloatE ipFade;

	public VoidDelegate OnFinished;
	
	public void Dispose()
	{
		goFade = null;

		baseAlphas.Clear();
		baseAlphas = null;
	}
	
	public FadeAni Clone()
	{
		FadeAni c = new FadeAni();
		c.CopyFrom(this);
		return c;
	}
	
	public void CopyFrom(FadeAni other)
	{
		fadingDurationSec = other.fadingDurationSec;
		ipFade = other.ipFade;
	}

	/// <summary>
	/// Each sprite's alpha as captured at setup, so the fade scales down from it rather than from
	/// full opacity.
	/// </summary>
	private Dictionary<tk2dSprite, float> baseAlphas = new Dictionary<tk2dSprite, float>();
	
	public void SetupAnimation(GameObject go, 
	                           Interpolate.EaseType easetype = Interpolate.EaseType.EaseOutCubic)
	{
		ipFade.easingFunc = Interpolate.Ease (easetype);
		ipFade.begin = 1f;
		ipFade.end = 0f;
		ipFade.ResetTime(fadingDurationSec);
		
		switch(actType)
		{
		case ActType.FADE_OUT:
			{
				baseAlphas.Clear();
				
				goFade = go;
				tk2dSprite[] a = goFade.GetComponentsInChildren<tk2dSprite>();
				foreach(tk2dSprite c in a)
				{
					baseAlphas[c] = c.color.a;
				}
			}
			break;
		case ActType.WAIT:
			break;
		}
	}
	
	public void AdvanceTime(float dt_sec)
	{
		if(ipFade.IsFinished == true)
		{
			return;
		}
		
		ipFade.AdvanceTime(dt_sec);
		
		switch(actType)
		{
		case ActType.FADE_OUT:
			{
				Color c;
				foreach(tk2dSprite sprite in baseAlphas.Keys)
				{
					c = sprite.color;
					// Alpha is the recorded base times the eased value: a sprite that started at
					// 0.8 shows 0.4 when the value is 0.5.
					c.a = (baseAlphas[sprite] * ipFade.value);
					sprite.color = c;
				}
			}
			break;
		case ActType.WAIT:
			break;
		}

		// Checked again after stepping, so the callback fires only on the finishing step; later
		// calls return at the first check.
		if(ipFade.IsFinished == true)
		{
			if(OnFinished != null)
			{
				OnFinished();
			}
		}
	}
}

/*
 * A UITweener that drives a tk2dUIProgressBar on the same GameObject from `from` to `to`. Begin
 * starts the tween at the bar's current value, so only the target has to be given.
 */
using System;
using UnityEngine;

public class TweenProgressBar : UITweener
{
    #region Variable
    [Range(0.0f, 1.0f)]
    public float from = 1.0f;
    [Range(0.0f, 1.0f)]
    public float to = 1.0f;
    
    private tk2dUIProgressBar mProgressBar;
    #endregion

    #region Property
    public float Value
    {
        get
        {
            if (mProgressBar != null)
            {
                return mProgressBar.Value;
            }

            // Without a progress bar the getter reads 0 and the setter does nothing.
            return 0;
        }
        set
        {
            if (mProgressBar != null)
            {
                mProgressBar.Value = value;
            }
        }
    }
    #endregion

    #region System Method
    private void Awake()
    {
        mProgressBar = GetComponent<tk2dUIProgressBar>();
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        Value = Mathf.Lerp(from, to, factor);
    }

    #endregion

    #region Tween Method
    public static TweenProgressBar Begin(GameObject go, float duration, float value)
    {
        TweenProgressBar comp = Begin<TweenProgressBar>(go, duration);
        comp.from = comp.Value;
        comp.to = value;

        // A zero or negative duration jumps straight to the target by sampling the end and then
        // disabling the tween.
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }

        return comp;
    }
    #endregion
}

using UnityEngine;
using System.Collections;

/// <summary>
/// After DelayTime, drives the material's _Cutoff each frame: Appear lowers it from _appear to
/// _disappear, and Disappear raises it.
/// </summary>
public class fx_Cutout_Alpha : MonoBehaviour
{
	public enum AlphaType
	{
		Appear,
		Disappear
	}
	
	public float DelayTime;
	public AlphaType Type;
	public float _speed;
	[SerializeField] float _disappear = 0.01f;
	[SerializeField] float _appear = 1;

    void OnEnable()
    {
        StartCoroutine(co_abc());
    }

	IEnumerator co_abc()
	{
        float value = GetFrom();
        float endValue = GetTo();

        // Set before the delay, so the start state is shown while waiting.
        renderer.material.SetFloat("_Cutoff", value);

        yield return new WaitForSeconds(this.DelayTime);

        while (!IsFinished(value, endValue))
        {
            // With _speed 2 at 60 fps the step is about 0.033, so going from 1 to 0.01 takes about
            // half a second. _speed must be positive for the loop to end, and the last step can
            // pass the end value.
            value = GetProgressValue(value);

            renderer.material.SetFloat("_Cutoff", value);

            yield return null;
        }
    }

    private float GetFrom()
    {
        switch (this.Type)
        {
            case AlphaType.Appear:
                return this._appear;
            case AlphaType.Disappear:
                return this._disappear;
        }
        return 0;
    }

    private float GetTo()
    {
        switch (this.Type)
        {
            case AlphaType.Appear:
                return this._disappear;
            case AlphaType.Disappear:
                return this._appear;
        }
        return 0;
    }

    private float GetProgressValue(float before)
    {
        switch (this.Type)
        {
            case AlphaType.Appear:
                return  before - this._speed * Time.deltaTime;
            case AlphaType.Disappear:
                return before + this._speed * Time.deltaTime;
        }

        return 0;
    }

    private bool IsFinished(float value, float destValue)
    {
        switch (this.Type)
        {
            case AlphaType.Appear:
                return value <= destValue;
            case AlphaType.Disappear:
                return value >= destValue;
        }

        return false;
    }
}

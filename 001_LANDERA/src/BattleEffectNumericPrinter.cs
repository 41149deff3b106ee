/*
 * Shows a number built from per-digit sprites and plays one of several timed animations on it
 * before returning itself to a static pool. SetNumber lays out the digits and aligns the anchor.
 * The Show methods queue interpolation callbacks through the base class's AddTimingFunc, and
 * AdvanceTime advances them scaled by effectSpeed. Pool hooks keep a static count: ResetPoolItem
 * clears layout, markers and timings and raises the speed multiplier when the count is high, while
 * DiscardPoolItem marks the item pooled so AdvanceTime stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleEffectNumericPrinter : TimingFuncActor, IPoolItem
{
    //pool
    public static SimplePool<BattleEffectNumericPrinter> pool = null;
    public tk2dSpriteCollectionData collection;
    [SerializeField]
    List<tk2dSprite> numbers = new List<tk2dSprite>();
    public tk2dSprite critical;
    public tk2dSprite miss;
    [SerializeField]
    GameObject anchor;
    Transform trAnchor;
    /// <summary>
    /// Caches anchor.transform on first use.
    /// </summary>
    public Transform TrAnchor
    {
        get
        {
            if (trAnchor == null)
            {
                trAnchor = anchor.transform;
            }
            return trAnchor;
        }
    }
	

    Color txtColor = Color.white;
    float margin = 0;

    /// <summary>
    /// Multiplier on dt_sec for every queued timing. ResetPoolItem sets it from poolcount, to a
    /// value between 1 and 2.5.
    /// </summary>
    float effectSpeed = 1;

    // 　tk2dSprite와 tk2dTextMesh 컴포넌트 캐싱
    private tk2dSprite[] sprs;
    private tk2dTextMesh[] txts;

    /// <summary>
    /// Pooled printers skip updates; active ones advance their timings at effectSpeed, so at 1.75 a
    /// 1 s animation ends after about 0.57 s of game time.
    /// </summary>
    public override void AdvanceTime(float dt_sec)
    {
        if (isPooled)
        {
            return;
        }
        base.AdvanceTime(dt_sec * effectSpeed);
    }

    protected override void Start()
    {
        base.Start();
        critical.renderer.enabled = false;
    }

    public enum AlignMethod
    {
        CENTER,
        LEFT,
        RIGHT
    };

    /// <summary>
    /// Digits beyond the number of sprites are dropped, and negative numbers show as 0. margin adds
    /// each digit's full width, but each digit is then shifted left by 10 per index: with digits 20
    /// wide, "123" sits at x 10, 20 and 30 while margin ends at 60. margin is zeroed only in
    /// ResetPoolItem, so a second call without a reset continues from the previous total.
    /// </summary>
    public void SetNumber(string textureName, int number, AlignMethod method, Color color)
    {
        if (number < 0)
        {
            number = 0;
        }
        string txt = number.ToString();

        for (int i = 0; i < txt.Length; i++)
        {
            if (i == numbers.Count)
            {
                break;
            }
            numbers[i].gameObject.SetActive(true);
            // The sprite name is the texture prefix, an underscore and the digit character.
            numbers[i].SetSprite(collection, string.Format("{0}_{1}", textureName, txt[i]));
            margin += numbers[i].renderer.bounds.size.x;
            // A small z offset per index gives overlapping digits distinct depths.
            numbers[i].transform.localPosition = new Vector3(margin - 10 * i - numbers[i].renderer.bounds.size.x / 2, 0, -i * 0.01f);
            numbers[i].color = color;
        }

        txtColor = color;

        // Moves the anchor, not the digits. In the 60-wide example with a first digit 20 wide,
        // CENTER puts the anchor at -40, LEFT at -10 and RIGHT at -70.
        switch (method)
        {
            case AlignMethod.CENTER:
                TrAnchor.SetLocalX(-margin / 2 - numbers[0].renderer.bounds.size.x / 2);
                break;
            case AlignMethod.LEFT:
                TrAnchor.SetLocalX(-numbers[0].renderer.bounds.size.x / 2);
                break;
            case AlignMethod.RIGHT:
                TrAnchor.SetLocalX(-margin - numbers[0].renderer.bounds.size.x / 2);
                break;
        }

    }
    
    public void SetCritical()
    {
        critical.renderer.enabled = true;
    }

    /// <summary>
    /// Miss hides the critical marker, so the two never show together.
    /// </summary>
    public void SetMiss()
    {
        critical.renderer.enabled = false;
        miss.gameObject.SetActive(true);
    }
	
	/// <summary>
	/// The scale pop runs over the first half of duration_sec. Movement and fade both begin at 0.7
	/// of duration_sec and last 0.3 of it, so the number holds in place, then moves and fades
	/// together, and is released to the pool when the fade ends. The fade recolors only the digit
	/// sprites, using txtColor from SetNumber (white by default).
	/// </summary>
	public override void ShowScaleMoveTopAlphaFade(Vector2 dest, float scale_end, float duration_sec, float z = 0)
	{
		if (_trans == null)
			return;
		
		ResetAllTimings();
				
		//이동
		InterpolateVector2EC ec_pos = new InterpolateVector2EC();
		ec_pos.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
		ec_pos.ip.begin = this.gameObject.LocalXY();
		ec_pos.ip.end = dest;
		ec_pos.ip.value = new Vector3(0, 0, z);
		ec_pos.ip.ResetTime(duration_sec * 0.3f);
		AddTimingFunc(duration_sec * 0.7f,
		(dt_sec, f, fdata) =>
		{
			InterpolateVector2EC target_ec = fdata.context as InterpolateVector2EC;
			target_ec.ip.AdvanceTime(dt_sec);
			transform.localPosition = new Vector3(target_ec.ip.value.x, target_ec.ip.value.y, z);
			return !target_ec.ip.IsFinished;
		}
		, ec_pos);	
		//커지기
		InterpolateFloatEC ec_scale = new InterpolateFloatEC();
		ec_scale.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseElasticOut);
		ec_scale.ip.begin = scale_end * 3;
		ec_scale.ip.end = scale_end;
		ec_scale.ip.ResetTime(duration_sec * 0.5f);
		AddTimingFunc(0, 
		(dt_sec, f, fdata) =>
		{
				InterpolateFloatEC target_ec = fdata.context as InterpolateFloatEC;
				target_ec.ip.AdvanceTime(dt_sec);
				transform.localScale = new Vector3(target_ec.ip.value, target_ec.ip.value, 1.0f);
				return !target_ec.ip.IsFinished;
		}
		, ec_scale);		
		//사라지기
		InterpolateFloatEC ec_alpha = new InterpolateFloatEC();
		ec_alpha.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
		ec_alpha.ip.begin = 1.0f;
		ec_alpha.ip.end = 0;
		ec_alpha.ip.ResetTime(duration_sec * 0.3f);
		AddTimingFunc(duration_sec * 0.7f,
		(dt_sec, f, fdata) =>
		{
			InterpolateFloatEC target_ec = fdata.context as InterpolateFloatEC;
			target_ec.ip.AdvanceTime(dt_sec);
			
			Color c = txtColor;
			c.a = target_ec.ip.value;
			foreach(tk2dSprite spr in numbers)
			{
				spr.color = c;
			}
			
			return !target_ec.ip.IsFinished;
		}
		, ec_alpha, () => {
			pool.Release(this);
        });
	}
	
	/// <summary>
	/// Unlike the damage version, movement (EaseOutCirc) starts at once and lasts the whole
	/// duration, and the scale grows from 0 over the first 20%. The last 30% runs a fade clock that
	/// changes no colors; its end releases the printer.
	/// </summary>
	public void ShowScaleMoveTopAlphaFadeHeal(Vector2 dest, float scale_end, float duration_sec, float z = 0)
	{
		if (_trans == null)
			return;
		
		ResetAllTimings();
				
		//이동
		InterpolateVector2EC ec_pos = new InterpolateVector2EC();
		ec_pos.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
		ec_pos.ip.begin = this.gameObject.LocalXY();
		ec_pos.ip.end = dest;
		if (z == 0)
		{
			ec_pos.ip.value = Vector3.zero;
		}
		else
		{
			ec_pos.ip.value = new Vector3(0, 0, z);	
		}
		ec_pos.ip.ResetTime(duration_sec);
		AddTimingFunc(0,
		(dt_sec, f, fdata) =>
		{
			InterpolateVector2EC target_ec = fdata.context as InterpolateVector2EC;
			target_ec.ip.AdvanceTime(dt_sec);
			transform.localPosition = target_ec.ip.value;
			return !target_ec.ip.IsFinished;
		},ec_pos);
		
		//커지기
		InterpolateFloatEC ec_scale = new InterpolateFloatEC();
		ec_scale.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
		ec_scale.ip.begin = 0.0f;
		ec_scale.ip.end = scale_end;
		ec_scale.ip.ResetTime(duration_sec * 0.2f);
		AddTimingFunc(0, 
		(dt_sec, f, fdata) =>
		{
				InterpolateFloatEC target_ec = fdata.context as InterpolateFloatEC;
				target_ec.ip.AdvanceTime(dt_sec);
				transform.localScale = new Vector3(target_ec.ip.value, target_ec.ip.value, 1.0f);
				return !target_ec.ip.IsFinished;
		}
		, ec_scale);		
		
		//사라지기
		InterpolateFloatEC ec_alpha = new InterpolateFloatEC();
		ec_alpha.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
		ec_alpha.ip.begin = 1.0f;
		ec_alpha.ip.end = 0;
		ec_alpha.ip.ResetTime(duration_sec * 0.3f);
		// Starting at duration_sec minus the fade length makes the fade end exactly at
		// duration_sec; for example, 1 s gives a start at 0.7 s.
		AddTimingFunc(duration_sec - ec_alpha.ip.durationSec,
		(dt_sec, f, fdata) =>
		{
			InterpolateFloatEC target_ec = fdata.context as InterpolateFloatEC;
			target_ec.ip.AdvanceTime(dt_sec);
			
			return !target_ec.ip.IsFinished;
		}
		, ec_alpha, () => {
			pool.Release(this);
        });
	}

    /// <summary>
    /// Collected once, including inactive children, so digits and markers enabled later are still
    /// faded.
    /// </summary>
    private tk2dSprite[] Sprites
    {
        get
        {
            if (sprs == null)
            {
                sprs = GetComponentsInChildren<tk2dSprite>(true);
            }
            return sprs;
        }
    }
    private tk2dTextMesh[] Texts
    {
        get
        {
            if (txts == null)
            {
                txts = GetComponentsInChildren<tk2dTextMesh>(true);
            }
            return txts;
        }
    }
	
	/// <summary>
	/// Starts at four times end_scale and settles elastically over half the duration. The fade
	/// covers every child sprite and text mesh in the last 30%, and fin_func runs before the pool
	/// release.
	/// </summary>
	public override void ShowShakingScalingAlphaFade(float end_scale, float duration_sec, VoidDelegate fin_func = null)
	{
		ResetAllTimings();
		
		//커지기
		InterpolateFloatEC ec_scale = new InterpolateFloatEC();
		ec_scale.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseElasticOut);
		ec_scale.ip.begin = end_scale * 4;
		ec_scale.ip.end =  end_scale;
		ec_scale.ip.ResetTime(duration_sec * 0.5f);
		AddTimingFunc(0, 
		(dt_sec, f, fdata) =>
		{
				InterpolateFloatEC target_ec = fdata.context as InterpolateFloatEC;
				target_ec.ip.AdvanceTime(dt_sec);
				transform.localScale = new Vector3(target_ec.ip.value, target_ec.ip.value, 1.0f);
				return !target_ec.ip.IsFinished;
		}
		, ec_scale);		
			
		//사라지기
		InterpolateFloatEC ec_alpha = new InterpolateFloatEC();
		ec_alpha.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
		ec_alpha.ip.begin = 1.0f;
		ec_alpha.ip.end = 0;
		ec_alpha.ip.ResetTime(duration_sec * 0.3f);
		AddTimingFunc(duration_sec * 0.7f,
		(dt_sec, f, fdata) =>
		{
			InterpolateFloatEC target_ec = fdata.context as InterpolateFloatEC;
			target_ec.ip.AdvanceTime(dt_sec);
			tk2dUtill.SetChildAlpha(Sprites, Texts, target_ec.ip.value);
			
			return !target_ec.ip.IsFinished;
		}
		, ec_alpha, () => {
			if (fin_func != null)
			{
				fin_func();
			}

			pool.Release(this);
        });
		
		// Set immediately; the queued scale step replaces it with the 4x start value when it first
		// runs.
		transform.localScale =  new Vector3(end_scale, end_scale, 1);
	}	
	
	/// <summary>
	/// Here the printer is released before fin_func runs, the reverse of
	/// ShowShakingScalingAlphaFade.
	/// </summary>
	public override void ShowScaling(float begin_scale, float end_scale, float duration_sec, Interpolate.Function easingFunc, VoidDelegate fin_func = null)
	{
		ResetAllTimings();
		
		//커지기
		InterpolateFloatEC ec_scale = new InterpolateFloatEC();
		ec_scale.ip.easingFunc = easingFunc;
		ec_scale.ip.begin = begin_scale;
		ec_scale.ip.end =  end_scale;
		ec_scale.ip.ResetTime(duration_sec);
		AddTimingFunc(0, 
		(dt_sec, f, fdata) =>
		{
				InterpolateFloatEC target_ec = fdata.context as InterpolateFloatEC;
				target_ec.ip.AdvanceTime(dt_sec);
				transform.localScale = new Vector3(target_ec.ip.value, target_ec.ip.value, 1.0f);
				return !target_ec.ip.IsFinished;
		}
		, ec_scale,
		() => {
			pool.Release(this);
			
			if(fin_func != null)
			{
				fin_func();
			}
        });
		
		transform.localScale =  new Vector3(begin_scale, begin_scale, 1);
	}
	
	void OnDestroy()
	{
		collection = null;
	}
	
	bool isPooled = false;
    /// <summary>
    /// Shared by all printers: raised when a previously discarded printer is reset and lowered on
    /// each discard. It drives effectSpeed.
    /// </summary>
    static int poolcount = 0;
	public void ResetPoolItem()
    {
        if (isPooled)
        {
            ++poolcount;
        }

		//전투 지속시간이 길어질 경우 이펙트 관련 오브젝트 생성에 의한 렉 유발을 방지하기 위해 이펙트 속도 증가
        effectSpeed = 1;
        // The thresholds add up: above 50 gives 1.25, above 80 gives 1.75 and above 100 gives 2.5.
        // For example, poolcount 90 gives 1 + 0.25 + 0.5 = 1.75.
        if (poolcount > 50)
        {
            effectSpeed += 0.25f;
        }
        if (poolcount > 80)
        {
            effectSpeed += 0.5f;
        }
        if (poolcount > 100)
        {
            effectSpeed += 0.75f;
        }
		
		isPooled = false;
		
        transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;
		// margin must restart at zero, or the next SetNumber would lay digits out after the
		// previous width.
		margin = 0;
		
		critical.renderer.enabled = false;
		critical.color = Color.white;
		miss.gameObject.SetActive(false);
		
		for(int i = 0; i < numbers.Count; ++i)
		{
			numbers[i].gameObject.SetActive(false);
		}
		
		// Drops any animation still queued from the previous use.
		ResetAllTimings();
	}
	
	/// <summary>
	/// The guard makes repeated discards harmless, so poolcount is lowered only once per pooling.
	/// </summary>
	public void DiscardPoolItem()
	{
		if(isPooled == true)
		{
			return;
		}
		
		isPooled = true;
        poolcount--;
		this.Actor = null;
        ClearEvent();
	}
	
	public void Release()
	{
		pool.Release(this);
	}
	
	public GameObject PoolItemGameObject
	{
		get
		{
			return base.gameObject;
		}
	}

}

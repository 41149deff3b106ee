/*
 * Runs scheduled per-frame update functions on a game object and optionally drives a
 * PatternActionManager, both advanced by an external AdvanceTime call. Each timing waits in
 * readyTimings until the shared elapsedTimingSec clock reaches its start time. It then moves to
 * activeTimings and is called every step until it returns false, after which its finish callback
 * runs. The Show* helpers clear all timings and queue interpolations of position, scale and child
 * alpha. The file also holds a Douglas-Peucker polyline reducer and a gauge controller that maps a
 * value onto a sprite shader's "_HP" parameter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimingFuncActor : MonoBehaviour
{
    /// <summary>
    /// One scheduled function: timingSec is the start time on the shared clock, and context carries
    /// the function's per-run state.
    /// </summary>
    public class TimingFuncData
    {
        public float timingSec = (float)0.0;
        public TimingUpdateFunction updateFunc = null;
        public object context = null;
        public VoidDelegate onFinished = null;

        public TimingFuncData()
        {
        }
    }

    /// <summary>
    /// Return true to be called again next step, false to finish and trigger onFinished.
    /// </summary>
    public delegate bool TimingUpdateFunction(float dt_sec, TimingFuncActor f, TimingFuncData fdata);

    protected Transform _trans;

    public event TimingFuncActorDelegate OnFinishedActor;
    public event FloatDelegate OnAdvanceTimingFunc;
    public event TimingFuncActorDelegate OnFinishedTimingFunc;

    private List<TimingFuncData> readyTimings = new List<TimingFuncData>();

    private List<TimingFuncData> activeTimings = new List<TimingFuncData>();

    private PatternActionManager actor = null;

    /// <summary>
    /// Shared clock for every ready timing. It is zeroed by ResetAllTimings, by ResetTimingElapsed
    /// and again each time both lists empty.
    /// </summary>
    private float elapsedTimingSec = (float)0.0;

    protected virtual void Awake()
    {
        this._trans = base.transform;
    }

    protected virtual void Start()
    {
    }

    /// <summary>
    /// Setting Actor to null disposes the current actor through the setter.
    /// </summary>
    public virtual void Dispose()
    {
        this.Actor = null;
        this.ResetAllTimings();
    }

    public virtual void ClearEvent()
    {
        this.OnAdvanceTimingFunc = null;
        this.OnFinishedTimingFunc = null;
        this.OnFinishedActor = null;
    }

    /// <summary>
    /// Timings advance before the actor. Once the actor is complete, OnFinishedActor fires on every
    /// call until the actor is removed, which happens only when ActorAutoRemove is true.
    /// </summary>
    public virtual void AdvanceTime(float dt_sec)
    {
        this.AdvanceTimeTimingFunc(dt_sec);
        if (this.Actor != null)
        {
            if (!this.Actor.IsComplete)
            {
                this.Actor.AdvanceTime(dt_sec);
            }
            else
            {
                if (this.OnFinishedActor != null)
                {
                    this.OnFinishedActor(this);
                }
                if (this.ActorAutoRemove)
                {
                    this.Actor = null;
                }
            }
        }
    }

    public Vector2 Position
    {
        get
        {
            return this.transform.localPosition.GetXY();
        }
        set
        {
            this.transform.localPosition = value.ToXYN(this.gameObject.LocalZ());
        }
    }

    public PatternActionManager Actor
    {
        get
        {
            return this.actor;
        }
        // The old actor is disposed even when the same instance is assigned again.
        set
        {
            if (this.actor != null)
            {
                this.actor.Dispose();
                this.actor = null;
            }
            this.actor = value;
        }
    }

    /// <summary>
    /// Defaults to false, so a completed actor stays attached unless this is set.
    /// </summary>
    public bool ActorAutoRemove
    {
        get;
        set;
    }

    public void ResetAllTimings()
    {
        this.readyTimings.Clear();
        this.activeTimings.Clear();
        this.elapsedTimingSec = (float)0.0;
    }

    /// <summary>
    /// Leaves both lists intact, so remaining ready timings are measured again from zero.
    /// </summary>
    public void ResetTimingElapsed()
    {
        this.elapsedTimingSec = (float)0.0;
    }

    public void AddTimingFunc(float timing_sec, TimingUpdateFunction update_func, object context, VoidDelegate onfinished_callback = null)
    {
        this.readyTimings.Add(new TimingFuncData
        {
            timingSec = timing_sec,
            updateFunc = update_func,
            context = context,
            onFinished = onfinished_callback
        });
    }

    private void AdvanceTimeTimingFunc(float dt_sec)
    {
        this.elapsedTimingSec += dt_sec;

        int count = this.readyTimings.Count;

        int num = 0;
        int index;
        // count is read before the loop and num indexes the shrinking list. With start times 0.0
        // and 1.0 and a clock at 0.5, the first entry moves to activeTimings with num staying 0,
        // and the second stays put.
        for (index = 0; index < count; ++index)
        {
            TimingFuncData item = this.readyTimings[num];
            if ((double)item.timingSec <= (double)this.elapsedTimingSec)
            {
                this.activeTimings.Add(item);
                this.readyTimings.RemoveAt(num);
            }
            else
                ++num;
        }

        List<VoidDelegate> voidDelegateList = new List<VoidDelegate>();
        num = index = 0;
        count = this.activeTimings.Count;
        
        // An entry promoted in this same call is updated here with the full dt_sec.
        while (index < count)
        {
            TimingFuncData timingFuncData = this.activeTimings[num];
            if (!timingFuncData.updateFunc(dt_sec, this, timingFuncData))
            {
                if (timingFuncData.onFinished != null)
                {
                    voidDelegateList.Add(timingFuncData.onFinished);
                }
                // Removing at num without advancing it makes the next entry slide into this slot.
                this.activeTimings.RemoveAt(num);
            }
            else
            {
                num++;
            }
            index++;
        }

        // index is above zero only if activeTimings held entries at the start of the loop.
        if (index > 0 && this.OnAdvanceTimingFunc != null)
        {
            this.OnAdvanceTimingFunc(dt_sec);
        }

        // Finish callbacks run after the loop, so they may add or clear timings without breaking
        // the indexed iteration. A callback that adds a timing also prevents the reset below.
        foreach (var onFin in voidDelegateList)
        {
            onFin();
        }
        voidDelegateList.Clear();

        // This block runs on every call while both lists are empty, not just once, and each time
        // fires OnFinishedTimingFunc again.
        if (this.readyTimings.Count == 0 && this.activeTimings.Count == 0)
        {
            this.ResetAllTimings();
            if (this.OnFinishedTimingFunc != null)
            {
                this.OnFinishedTimingFunc(this);
            }
        }
    }

    /// <summary>
    /// Example with duration_sec 1: the move takes 1 s, the scale-up from 0 takes 0.2 s, and the
    /// fade from alpha 1 to 0 lasts 0.3 s. The fade begins at duration_sec minus its own
    /// durationSec.
    /// </summary>
    public virtual void ShowScaleMoveTopAlphaFade(Vector2 dest, float scale_end, float duration_sec, float z = (float)0.0)
    {
        ResetAllTimings();
        InterpolateVector2EC moveContext = new InterpolateVector2EC();
        moveContext.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
        moveContext.ip.begin = this.gameObject.LocalXY();
        moveContext.ip.end = dest;
        moveContext.ip.value = Vector3.zero;
        moveContext.ip.ResetTime(duration_sec);
        this.AddTimingFunc((float)0.0, delegate(float _dt_sec, TimingFuncActor _f, TimingFuncData fdata)
        {
            var fdataContext = fdata.context as InterpolateVector2EC;
            fdataContext.ip.AdvanceTime(_dt_sec);
            // The z parameter is captured, so the object sits at that depth for the whole move.
            base.transform.localPosition = new Vector3(fdataContext.ip.value.x, fdataContext.ip.value.y, z);
            return !fdataContext.ip.IsFinished;
        }, moveContext, delegate {});
        InterpolateFloatEC scaleContext = new InterpolateFloatEC();
        scaleContext.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
        scaleContext.ip.begin = (float)0.0;
        scaleContext.ip.end = scale_end;
        scaleContext.ip.ResetTime(duration_sec * (float)0.2);
        this.AddTimingFunc((float)0.0, delegate (float _dt_sec, TimingFuncActor _f, TimingFuncData fdata)
        {
            var fdataContext = fdata.context as InterpolateFloatEC;
            fdataContext.ip.AdvanceTime(_dt_sec);
            base.transform.localScale = new Vector3(fdataContext.ip.value, fdataContext.ip.value, (float)1.0);
            return !fdataContext.ip.IsFinished;
        }, scaleContext, null);
        InterpolateFloatEC fadeContext = new InterpolateFloatEC();
        fadeContext.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
        fadeContext.ip.begin = (float)1.0;
        fadeContext.ip.end = (float)0.0;
        fadeContext.ip.ResetTime(duration_sec * (float)0.3);
        this.AddTimingFunc(duration_sec - fadeContext.ip.durationSec, delegate (float _dt_sec, TimingFuncActor _f, TimingFuncData fdata)
        {
            var fdataContext = fdata.context as InterpolateFloatEC;
            fdataContext.ip.AdvanceTime(_dt_sec);
            this.gameObject.SetChildAlpha(fdataContext.ip.value);
            return !fdataContext.ip.IsFinished;
        }, fadeContext, null);
    }

    public virtual void ShowScaling(float begin_scale, float end_scale, float duration_sec, Interpolate.Function easingFunc, VoidDelegate fin_func = null)
    {
        this.ResetAllTimings();
        InterpolateFloatEC scaleContext = new InterpolateFloatEC();
        scaleContext.ip.easingFunc = easingFunc;
        scaleContext.ip.begin = begin_scale;
        scaleContext.ip.end = end_scale;
        scaleContext.ip.ResetTime(duration_sec);
        this.AddTimingFunc((float)0.0, delegate (float _dt_sec, TimingFuncActor _f, TimingFuncData fdata)
        {
            InterpolateFloatEC fdataContext = fdata.context as InterpolateFloatEC;
            fdataContext.ip.AdvanceTime(_dt_sec);
            base.transform.localScale = new Vector3(fdataContext.ip.value, fdataContext.ip.value, (float)1.0);
            return !fdataContext.ip.IsFinished;
        }, scaleContext, delegate
        {
            if (fin_func != null)
            {
                fin_func();
            }
        });
        // Applied immediately so the object shows the start scale before the first AdvanceTime.
        this.transform.localScale = new Vector3(begin_scale, begin_scale, (float)1.0);
    }

    /// <summary>
    /// Example with duration_sec 2: the scale settles from 4× to end_scale over 1 s, and the fade
    /// starts at 1.4 s and runs 0.6 s. fin_func fires when the fade finishes.
    /// </summary>
    public virtual void ShowShakingScalingAlphaFade(float end_scale, float duration_sec, VoidDelegate fin_func = null)
    {
        ResetAllTimings();
        InterpolateFloatEC scaleContext = new InterpolateFloatEC();
        scaleContext.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseElasticOut);
        scaleContext.ip.begin = end_scale * (float)4.0;
        scaleContext.ip.end = end_scale;
        scaleContext.ip.ResetTime(duration_sec * (float)0.5);
        this.AddTimingFunc((float)0.0, delegate (float _dt_sec, TimingFuncActor _f, TimingFuncData fdata)
        {
            InterpolateFloatEC fdataContext = fdata.context as InterpolateFloatEC;
            fdataContext.ip.AdvanceTime(_dt_sec);
            base.transform.localScale = new Vector3(fdataContext.ip.value, fdataContext.ip.value, (float)1.0);
            return !fdataContext.ip.IsFinished;
        }, scaleContext, null);
        InterpolateFloatEC fadeContext = new InterpolateFloatEC();
        fadeContext.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
        fadeContext.ip.begin = (float)1.0;
        fadeContext.ip.end = (float)0.0;
        fadeContext.ip.ResetTime(duration_sec * (float)0.3);
        this.AddTimingFunc(duration_sec * (float)0.7, delegate (float _dt_sec, TimingFuncActor _f, TimingFuncData fdata)
        {
            InterpolateFloatEC fdataContext = fdata.context as InterpolateFloatEC;
            fdataContext.ip.AdvanceTime(_dt_sec);
            this.gameObject.SetChildAlpha(fdataContext.ip.value);
            return !fdataContext.ip.IsFinished;
        }, fadeContext, delegate
        {
            if (fin_func != null)
            {
                fin_func();
            }
        });
        // Shown until the first AdvanceTime, which overwrites it with the interpolated scale.
        this.transform.localScale = new Vector3(end_scale, end_scale, (float)1.0);
    }
}

public class Utility
{
    /// <summary>
    /// Lists with fewer than 3 points are returned as the same instance, not a copy. The first and
    /// last indices are always kept, and the kept indices are sorted so the output keeps the input
    /// order.
    /// </summary>
    public static List<Vector2> DouglasPeuckerReduction(List<Vector2> Points, Double Tolerance)
    {
        if (Points == null || Points.Count < 3)
            return Points;

        Int32 firstPoint = 0;
        Int32 lastPoint = Points.Count - 1;
        List<Int32> pointIndexsToKeep = new List<Int32>();

        pointIndexsToKeep.Add(firstPoint);
        pointIndexsToKeep.Add(lastPoint);

        // While the end point equals the start, the segment end moves back to an earlier point.
        // The original last index has already been added to the keep list.
        while (Points[firstPoint].Equals(Points[lastPoint]))
        {
            lastPoint--;
        }

        DouglasPeuckerReduction(Points, firstPoint, lastPoint, Tolerance, ref pointIndexsToKeep);

        List<Vector2> returnPoints = new List<Vector2>();

        pointIndexsToKeep.Sort();
        foreach (Int32 index in pointIndexsToKeep)
        {
            returnPoints.Add(Points[index]);
        }

        return returnPoints;
    }

    private static void DouglasPeuckerReduction(List<Vector2> points, Int32 firstPoint, Int32 lastPoint, Double tolerance, ref List<Int32> pointIndexsToKeep)
    {
        Double maxDistance = 0;
        Int32 indexFarthest = 0;

        for (Int32 index = firstPoint; index < lastPoint; index++)
        {
            Double distance = PerpendicularDistance(points[firstPoint], points[lastPoint], points[index]);
            if (distance > maxDistance)
            {
                maxDistance = distance;
                indexFarthest = index;
            }
        }

        // A point is kept only if it lies farther than tolerance from the current segment. Both
        // halves are then split again around it.
        if (maxDistance > tolerance && indexFarthest != 0)
        {
            pointIndexsToKeep.Add(indexFarthest);

            DouglasPeuckerReduction(points, firstPoint, indexFarthest, tolerance, ref pointIndexsToKeep);
            DouglasPeuckerReduction(points, indexFarthest, lastPoint, tolerance, ref pointIndexsToKeep);
        }
    }

    public static Double PerpendicularDistance(Vector2 Point1, Vector2 Point2, Vector2 Point)
    {
        // Half the absolute shoelace determinant, which is the triangle's area. For (0,0), (4,0)
        // and (1,3) the determinant is 12, the area 6, the base 4, and the height 6/4*2 = 3.
        Double area = Math.Abs(.5 * (Point1.x * Point2.y + Point2.x * Point.y + Point.x * Point1.y - Point2.x * Point1.y - Point.x * Point2.y - Point1.x * Point.y));
        // Zero when Point1 equals Point2. The double division then yields NaN, which never passes
        // the > comparison in the caller.
        Double bottom = Math.Sqrt(Math.Pow(Point1.x - Point2.x, 2) + Math.Pow(Point1.y - Point2.y, 2));
        Double height = area / bottom * 2;

        return height;
    }
}

public class tk2dHpGaugeController : MonoBehaviour
{
    private tk2dSprite sprGauge;

    private RangeN texRange;

    private RangeN valueRange = new RangeN((float)0.0, (float)1.0);

    protected float gaugeValue = (float)1.0;

    public tk2dSprite Spr
    {
        get
        {
            return this.sprGauge;
        }
    }

    /// <summary>
    /// The setter clamps to valueRange before storing the converted value, then pushes it to the
    /// material.
    /// </summary>
    public float GaugeValue
    {
        get
        {
            return this.valueRange.GetR2V(this.gaugeValue);
        }
        set
        {
            float clampedValue = Mathf.Clamp(value, this.valueRange.begin, this.valueRange.end);
            this.gaugeValue = this.valueRange.GetV2R(clampedValue);
            this.UpdateSprite();
        }
    }

    protected void UpdateSprite()
    {
        // The stored gauge value is mapped through the texture's UV range before being written to
        // the shader's "_HP" float.
        this.sprGauge.renderer.material.SetFloat("_HP", this.texRange.GetR2V(this.gaugeValue));
    }

    private void Awake()
    {
        this.sprGauge = base.gameObject.GetComponent<tk2dSprite>();
        Init();
    }

    /// <summary>
    /// Texture range comes from the current sprite definition's first two UVs: x coordinates with
    /// the horizontal shader when not flipped, y coordinates with the vertical shader for Tk2d
    /// flipping. Any other flip mode leaves the range at 0 to 0 and the shader unchanged.
    /// </summary>
    public void Init()
    {
        var spDef = sprGauge.GetCurrentSpriteDef();
        float rangeBegin = 0f;
        float rangeEnd = 0f;
        switch (spDef.flipped)
        {
            case tk2dSpriteDefinition.FlipMode.None:
                rangeBegin = spDef.uvs[0].x;
                rangeEnd = spDef.uvs[1].x;
                sprGauge.renderer.material.shader = Shader.Find("FenvoRa/tk2dHPFlipH");
                break;
            case tk2dSpriteDefinition.FlipMode.Tk2d:
                rangeBegin = spDef.uvs[0].y;
                rangeEnd = spDef.uvs[1].y;
                sprGauge.renderer.material.shader = Shader.Find("FenvoRa/tk2dHPFlipV");
                break;
        }
        this.texRange = new RangeN(rangeBegin, rangeEnd);
    }

    private void Start()
    {
    }
}

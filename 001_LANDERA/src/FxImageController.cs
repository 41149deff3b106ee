/*
 * Drives a pooled effect made of two sprites and a text mesh. SetSpriteCollection and SetVisual
 * choose what is shown; ShowScaleMoveTopAlphaFade or ShowScaling then clears earlier timings and
 * queues per-tick interpolation callbacks that move, scale and fade the object. The finish
 * callback of the move, or of the scaling, returns the object to the shared static pool. While
 * pooled, AdvanceTime does nothing, and ResetPoolItem undoes the previous use's transform, scale
 * and alpha before reuse.
 */
using UnityEngine;


public class FxImageController : TimingFuncActor, IPoolItem {
	public tk2dSprite sprIcon;
	public tk2dSprite sprOverIcon;
	public tk2dTextMesh txtMessage;

	public static SimplePool<FxImageController> pool = new SimplePool<FxImageController>();

	bool isPooled = false;

	/// <summary>
	/// Points both sprites at sprite 0 of the collection, so SetVisual's later lookups by name
	/// resolve against this collection.
	/// </summary>
	public void SetSpriteCollection(tk2dSpriteCollectionData c){
		sprIcon.SetSprite (c, 0);
		sprOverIcon.SetSprite (c, 0);
	}

	/// <summary>
	/// A null id or message hides that element instead of changing it, and the alpha fade skips
	/// hidden elements.
	/// </summary>
	public void SetVisual (string icon_sid, string overicon_sid, string txt_message=null) {
		if(icon_sid==null){
			sprIcon.renderer.enabled = false;
		} else {
			sprIcon.renderer.enabled = true;
			sprIcon.spriteId = sprIcon.GetSpriteIdByName (icon_sid);
		}
		if(overicon_sid==null){
			sprOverIcon.renderer.enabled = false;
		} else {
			sprOverIcon.renderer.enabled = true;
			sprOverIcon.spriteId = sprOverIcon.GetSpriteIdByName (overicon_sid);
		}
		if(txt_message==null){
			txtMessage.renderer.enabled = false;
		} else {
			txtMessage.renderer.enabled = true;
			txtMessage.text = txt_message;
			txtMessage.Commit();
		}
	}

	public override void ShowScaleMoveTopAlphaFade(Vector2 dest, float scale_end, float duration_sec, float z=0f){
		// Clears timings left from an earlier animation so they don't run alongside the three
		// tracks below.
		this.ResetAllTimings ();

		// Position
		{
			InterpolateVector2EC ec = new InterpolateVector2EC ();
			ec.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
			ec.ip.begin = this.gameObject.LocalXY();
			ec.ip.end = dest;
			if (z == 0f) {
				ec.ip.value = Vector3.zero;
			} else {
				ec.ip.value = new Vector3 (0f, 0f, z);
			}
			ec.ip.ResetTime (duration_sec);
			
			// Starts at once and returns true while the move is unfinished; its finish callback
			// releases this object to the pool, so the move sets the effect's lifetime.
			this.AddTimingFunc (0f, delegate(float dt_sec, TimingFuncActor f, TimingFuncData fdata) {
				InterpolateVector2EC data = fdata.context as InterpolateVector2EC;
				data.ip.AdvanceTime(dt_sec);
				transform.localPosition = data.ip.value;
				return !data.ip.IsFinished;
			}, ec, delegate() {
				pool.Release(this);
			});
		}


		// Scale
		{
			InterpolateFloatEC ec = new InterpolateFloatEC ();
			ec.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
			ec.ip.begin = 0f;
			ec.ip.end = scale_end;
			// The pop-in from 0 to scale_end takes the first 20% of the duration, e.g. 0.4 s of 2
			// s, after which the scale stays put.
			ec.ip.ResetTime (duration_sec*0.2f);
			
			this.AddTimingFunc (0f, delegate(float dt_sec, TimingFuncActor f, TimingFuncActor.TimingFuncData fdata) {
				InterpolateFloatEC data = fdata.context as InterpolateFloatEC;
				data.ip.AdvanceTime(dt_sec);
				transform.localScale = new Vector3(data.ip.value, data.ip.value, 1f);
				return !data.ip.IsFinished;
			}, ec, null);
		}

		// Alph Fade
		{
			InterpolateFloatEC ec = new InterpolateFloatEC ();
			ec.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
			ec.ip.begin = 1f;
			ec.ip.end = 0f;
			ec.ip.ResetTime (duration_sec*0.3f);

			// Delayed by the total duration minus the fade's own 30% length so the fade ends with
			// the move; for 2 s it starts at 1.4 s and lasts 0.6 s.
			this.AddTimingFunc (duration_sec-ec.ip.durationSec, delegate(float dt_sec, TimingFuncActor f, TimingFuncActor.TimingFuncData fdata) {
				InterpolateFloatEC data = fdata.context as InterpolateFloatEC;
				data.ip.AdvanceTime(dt_sec);
				if(sprIcon.renderer.enabled){
					Color c = sprIcon.color;
					c.a = data.ip.value;
					sprIcon.color = c;
				}
				if(sprOverIcon.renderer.enabled){
					Color c = sprOverIcon.color;
					c.a = data.ip.value;
					sprOverIcon.color = c;
				}
				if(txtMessage.renderer.enabled){
					Color c = txtMessage.color;
					c.a = data.ip.value;
					txtMessage.color = c;
				}
				return !data.ip.IsFinished;
			}, ec, null);
		}
	}

	/// <summary>
	/// 伸縮させる
	/// </summary>
	/// <param name="begin_scale">開始のscale</param>
	/// <param name="end_scale">終了時のscale</param>
	/// <param name="duration_sec">経過時間(秒)</param>
	/// <param name="easingFunc">EasingModeの種類</param>
	/// <param name="fin_func">終了時にコールするデリゲート</param>
	public override void ShowScaling (float begin_scale, float end_scale, float duration_sec, Interpolate.Function easingFunc, VoidDelegate fin_func = null) {

		this.ResetAllTimings ();
		// Scale
		{
			InterpolateFloatEC ec = new InterpolateFloatEC ();
			ec.ip.easingFunc = easingFunc;
			ec.ip.begin = begin_scale;
			ec.ip.end = end_scale;
			ec.ip.ResetTime (duration_sec);
			this.AddTimingFunc (0f, delegate(float dt_sec, TimingFuncActor f, TimingFuncActor.TimingFuncData fdata) {
				InterpolateFloatEC data = fdata.context as InterpolateFloatEC;
				data.ip.AdvanceTime(dt_sec);
				transform.localScale = new Vector3(data.ip.value, data.ip.value, 1f);
				return !data.ip.IsFinished;
			}, ec, delegate() {
				pool.Release(this);
				if(fin_func!=null){
					fin_func();
				}
			});
		}
		// Applied at once so the object never shows its previous scale before the first tick.
		this.transform.localScale = new Vector3(begin_scale,begin_scale,1f);
	}

	public override void AdvanceTime (float dt_sec)
	{
		// Once pooled, ticks are ignored, so callbacks queued before release cannot move an object
		// sitting in the pool.
		if (isPooled) {
			return;
		}
		base.AdvanceTime (dt_sec);
	}

	public void ResetPoolItem ()
	{
		isPooled = false;
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;
		sprIcon.scale = Vector3.one;
		// Colors go back to white because the alpha fade leaves them transparent.
		sprIcon.color = Color.white;
		sprOverIcon.color = Color.white;
		txtMessage.color = Color.white;
		this.ResetAllTimings ();
	}

	public void DiscardPoolItem ()
	{
		// Repeat discards are ignored; the first marks the item pooled and drops Actor and events.
		if (isPooled) {
			return;
		}
		isPooled = true;
		Actor = null;
		this.ClearEvent ();
	}

	public void Release(){
		pool.Release (this);
	}

	#region IPoolItem implementation
	public GameObject PoolItemGameObject {
		get {
			return this.gameObject;
		}
	}
	#endregion
}

/*
 * Pooled floating number effect that shows a GP amount as a one-decimal count of spaces. SetNumber
 * picks the digit sprites and makes them visible; ShowScaleMoveTopAlphaFade queues the scale, move
 * and fade timings, and the completion of the fade returns the object to the shared static pool.
 * ResetPoolItem readies a pooled object for reuse, and DiscardPoolItem marks it as pooled, which
 * stops AdvanceTime from running its timings.
 */
using UnityEngine;

public class GPEffect : TimingFuncActor, IPoolItem
{
    [SerializeField]
    tk2dSprite[] _sprs;

    public static SimplePool<GPEffect> pool;

    bool isPooled=false;

    public override void AdvanceTime(float dt_sec)
    {
        if (isPooled) { return; }

        base.AdvanceTime(dt_sec);
    }   // AdvanceTime()

    protected override void Start() {
        base.Start();
    }   // Start()

    public void SetNumber(float num) {
        // Converts GP into spaces and clamps the result to 0–9.9 so it fits the two digit sprites;
        // e.g. 250 GP at 100 per space gives 2.5.
        float space_num = num / BattleSettingData.Shared.guardianSetting.GPPerSpace;
        if (space_num > 9.9f) {
            space_num = 9.9f;
        }
        else if (space_num < 0f) {
            space_num = 0f;
        }

        // The decimal conversion rounds the float to its significant digits before scaling, so 2.5
        // truncates cleanly to 25 tenths, giving digits 2 and 5, without float error dropping a
        // tenth.
        int tenths = (int)((decimal)space_num * 10);
        int whole_digit = tenths / 10;
        int tenth_digit = tenths % 10;

        _sprs[0].SetSprite(string.Format("ui_ingame_damage01txt_{0}", whole_digit));
        _sprs[1].SetSprite(string.Format("ui_ingame_damage01txt_{0}", tenth_digit));

        for (int i = 0; i < _sprs.Length; ++i) {
            _sprs[i].renderer.enabled = true;
        }
    }

    public override void ShowScaleMoveTopAlphaFade(Vector2 dest, float scale_end, float duration_sec, float z = 0f) {
        if (_trans == null) {
            return;
        }

        // Clears any timings left from an earlier show so that only this set runs.
        ResetAllTimings();

        // about position
        var position = new InterpolateVector2EC();
        position.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
        position.ip.begin = this.gameObject.LocalXY();
        position.ip.end = dest;
        position.ip.value = new Vector3(0f, 0f, z);
        position.ip.ResetTime(duration_sec * 0.3f);
        // The move toward dest eases in over 0.3 of the duration and is queued with 0.7 of the
        // duration as its first argument, the same pairing the fade uses, while the scale pop is
        // queued with 0; z stays at the given value.
        this.AddTimingFunc(
                              duration_sec * 0.7f,
                              delegate(float dt_sec, TimingFuncActor f, TimingFuncActor.TimingFuncData fdata)
                        {
                            var temp = fdata.context as InterpolateVector2EC;
                            temp.ip.AdvanceTime(dt_sec);
                            transform.localPosition = new Vector3(temp.ip.value.x, temp.ip.value.y, z);

                            // Each callback returns true while its interpolation is unfinished and
                            // false once it ends.
                            return !temp.ip.IsFinished;
                        },
                              position
                          );

        // about scale (elastic)
        var scale = new InterpolateFloatEC();
        scale.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseElasticOut);
        // The scale starts at three times its target and settles with an elastic ease over half
        // the duration, e.g. from 3 down to 1 when scale_end is 1.
        scale.ip.begin = scale_end * 3f;
        scale.ip.end = scale_end;
        scale.ip.ResetTime(duration_sec * 0.5f);
        this.AddTimingFunc(
                              0f,
                              delegate(float dt_sec, TimingFuncActor f, TimingFuncActor.TimingFuncData fdata)
                        {
                            var temp = fdata.context as InterpolateFloatEC;
                            temp.ip.AdvanceTime(dt_sec);
                            transform.localScale = new Vector3(temp.ip.value, temp.ip.value, 1f);

                            return !temp.ip.IsFinished;
                        },
                              scale
                          );

        // about alpha fade
        var alphaFade = new InterpolateFloatEC();
        alphaFade.ip.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
        alphaFade.ip.begin = 1f;
        alphaFade.ip.end = 0f;
        alphaFade.ip.ResetTime(duration_sec * 0.3f);
        this.AddTimingFunc(
                              duration_sec * 0.7f,
                              delegate(float dt_sec, TimingFuncActor f, TimingFuncActor.TimingFuncData fdata)
                        {
                            var temp = fdata.context as InterpolateFloatEC;
                            temp.ip.AdvanceTime(dt_sec);

                            // The tint's RGB stays fixed; only alpha follows the fade from 1 to 0.
                            Color tmp_col = KyUtil.FromRGBA255(0, 0xff, 235, 0xff);
                            tmp_col.a = temp.ip.value;

                            foreach (var cont in _sprs) {
                                cont.color = tmp_col;
                            }

                            return !temp.ip.IsFinished;
                        },
                              alphaFade,
                              delegate()
                        {
                            // When the fade completes, the effect returns itself to the pool.
                            pool.Release(this);
                        }
                          );
    }   // ShowScaleMoveTopAlphaFade()

    #region IPoolItem implementation

    public void ResetPoolItem() {
        isPooled = false;

        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        transform.localRotation = Quaternion.identity;

        // Sprites stay hidden until SetNumber turns them back on.
        for (int i=0;i<_sprs.Length;++i) {
            _sprs[i].renderer.enabled = false;
        }
        
        ResetAllTimings();
    }   // ResetPoolItem()

    public void DiscardPoolItem()
    {
        // Repeated discards are ignored once the flag is set.
        if (isPooled) { return;}

        isPooled = true;
        Actor = null;
        ClearEvent();
    }   // DiscardPoolItem()

    public void Release() {
        pool.Release(this);
    }   // Release()

    public GameObject PoolItemGameObject {
        get { return this.gameObject; }
    }
    #endregion
}   // GPEffect

/*
 * Runs a group of UITweeners as one animation. Play aims the position tween from the current local
 * position to that position plus Translate, then restarts every tweener. OnTweenFinished counts
 * completions and raises OnFinished once the count equals the number of tweeners.
 */
using UnityEngine;

public class RewardTweener : MonoBehaviour
    {
    [SerializeField] tk2dSprite _sprImage                       = null;
    [SerializeField] tk2dTextMesh _txt                          = null;

    [SerializeField] Vector3 _translate                         = Vector3.zero;
    [SerializeField] TweenPosition _tweenPosition               = null;
    [SerializeField] UITweener[] _tweeners                      = null;

    public VoidDelegate OnFinished                              ;
    /// <summary>
    /// Count of completions since the last Play.
    /// </summary>
    int _playFinishedTweeners                                   ;

    public tk2dSprite SprImage
        {
        get { return _sprImage; }
        }

    public tk2dTextMesh Txt
        {
        get { return _txt; }
        }

    public Vector3 Translate
        {
        get { return _translate; }
        set { _translate = value; }
        }

    public void Play()
        {
        _playFinishedTweeners = 0;
        // The start point is taken before the reset, so the move always begins where the object
        // currently is.
        _tweenPosition.from = transform.localPosition;
        _tweenPosition.to = transform.localPosition + _translate;
        for (int i = 0; i < _tweeners.Length; ++i)
            {
            _tweeners[i].Reset();
            _tweeners[i].PlayForward();
            _tweeners[i].enabled = true;
            }
        }

    /// <summary>
    /// Sets each tweener's enabled flag to the argument: true lets them run and false halts them.
    /// </summary>
    public void Pause(bool pause)
        {
        for (int i = 0; i < _tweeners.Length; ++i)
            _tweeners[i].enabled = pause;
        }

    /// <summary>
    /// Resets and disables every tweener but leaves the completion count unchanged, and OnFinished
    /// is not raised.
    /// </summary>
    public void Stop()
        {
        for (int i = 0; i < _tweeners.Length; ++i)
            {
            _tweeners[i].Reset();
            _tweeners[i].enabled = false;
            }
        }

    /* event handler */
    public void OnTweenFinished()
        {
        // Fires only on an exact match, so with 3 tweeners the third call raises OnFinished and a
        // fourth would not. The count reaches Length only if each tweener calls this once per
        // play.
        if (++_playFinishedTweeners == _tweeners.Length)
            {
            if (OnFinished != null) OnFinished();
            }
        }
    }

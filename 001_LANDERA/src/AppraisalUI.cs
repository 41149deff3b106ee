/*
 * Plays a timed appraisal for one ring: a magnifier animation, a progress bar that fills over
 * _eventDuration, dotted text that cycles and a looping sound, then a finish state with an effect,
 * a result sound and the caller's callback. AppraisalEvent starts the run, and Co_AppraisalEvent
 * fills the bar before handing off to EventFinished. A click can reach EventFinished early.
 * isPlayed blocks a second start while a run is active, and isSkiped blocks a second finish.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

public class AppraisalUI : MonoBehaviour
{
    /// <summary>
    /// The dot count cycles from one to three, giving ".", ".." and "...".
    /// </summary>
    const int   	MIN_DotCount 		= 1;
    const int   	MAX_DotCount 		= 3;
    /// <summary>
    /// These lower limits clamp the serialized durations, so a zero or negative value from the
    /// inspector can't stop the bar or text loops from advancing.
    /// </summary>
    const float 	MIN_DURATION_EVENT  		= 0.05f;
    const float 	MIN_INTERVAL_TXT_UPDATE	= 0.05f;
    const float 	MIN_DURATION_FINISH_EVENT = 0.05f;
    
    
    [SerializeField]
    tk2dUIProgressBar               _progressBar;
    
    [SerializeField]
    Animation                       _magniglAnimation;
    
    [SerializeField]
    tk2dTextMesh                    _txtAppraisal;
    
    [SerializeField]
    float                           _eventDuration;
    
    [SerializeField]
    float                           _txtUpdateInterval;
    
    [SerializeField]
    float                           _finishEventDuration;
    
    [SerializeField]
    GameObject                      _finishEffect;
    
    
    System.Action   				_finished;
	bool		    				isPlayed;
	bool							isSkiped;
	OwnedRingDefinition				_targetRing;
	AudioContext    				_appraiseSoundLoop = null;
	
    string appraisalTxt = string.Empty;
    
    public void AppraisalEvent(OwnedRingDefinition target, System.Action finished)
    {
        // StartCoroutine runs Co_AppraisalEvent up to its first yield, so isPlayed is already true
        // once this call returns.
        if (isPlayed)
            return;
        
        // CleanupEventData clears _finished, so it has to run before the new callback is stored.
        CleanupEventData();
        
        _finished  = finished;
        _targetRing = target;
        isSkiped   = false;
        
        appraisalTxt = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_CONFIRM_ING");
        
        // Coroutines are started by name so that StopCoroutine(string) can end them by the same
        // name later.
        base.StartCoroutine("Co_AppraisalEvent");
		_appraiseSoundLoop = AudioManager.Shared.Play("APPRAISE_GAUGE_02", false);
    }
    
    IEnumerator Co_AppraisalEvent()
    {
        isPlayed = true;
        
        _magniglAnimation.Play();
        
        base.StartCoroutine("Co_AppraisalTextAnimation");

        float elapsedTime = 0.0f;
        _eventDuration = Mathf.Max(_eventDuration, MIN_DURATION_EVENT);
        
        while (elapsedTime < _eventDuration)
        {
            // The value climbs from 0 toward 1 but stays below it here; EventFinished sets exactly
            // 1.
            _progressBar.Value = elapsedTime / _eventDuration;

            elapsedTime += Time.deltaTime;
            
            yield return null;
        }
        
        base.StartCoroutine("EventFinished");
    }
    
    IEnumerator Co_AppraisalTextAnimation()
    {
        _txtUpdateInterval = Mathf.Max(_txtUpdateInterval, MIN_INTERVAL_TXT_UPDATE);

        // This loop runs until EventFinished stops it by name. With a 0.2 s interval, each dot
        // state shows for 0.2 s and a full cycle takes 0.6 s.
        while (true)
        {
            
            for (int i = MIN_DotCount ; i <= MAX_DotCount ; i++)
            {
                _txtAppraisal.text = appraisalTxt + (new string('.', i));
                
                yield return new WaitForSeconds(_txtUpdateInterval);
            }
        }
    }
    
    public void CleanupEventData()
    {
        isPlayed = false;
        
        if (null != _finished)
        {
            _finished = null;
        }
        
        if (null != _progressBar)
        {
            _progressBar.Value = 0;
        }
        
        if (null != _finishEffect)
        {
            _finishEffect.SetActive(false);
        }
        
        appraisalTxt = string.Empty;
    }

    IEnumerator EventFinished()
    {
        // It is set here as well, so a click after a natural finish can't start EventFinished a
        // second time.
        isSkiped = true;
        _magniglAnimation.Stop();
        
        
        base.StopCoroutine("Co_AppraisalTextAnimation");
        
        if (null != _txtAppraisal)
        {
            _txtAppraisal.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_CONFIRM_FINISH");
        }
        
        if (null != _progressBar)
        {
            _progressBar.Value = 1.0f;
        }

        if (null != _finishEffect)
        {
            _finishEffect.SetActive(true);
        }
        
        if(_appraiseSoundLoop != null)
			_appraiseSoundLoop.ForceFinishPlay();
				
		// _targetRing has to be set, as AppraisalEvent does, because it is dereferenced with no
		// check.
		if(_targetRing.HasBestOption())
			AudioManager.Shared.Play("APPRAISE_FINISH_GRAET_01", false);
		else
			AudioManager.Shared.Play("APPRAISE_FINISH", false);
        _finishEventDuration = Mathf.Max(_finishEventDuration, MIN_DURATION_FINISH_EVENT);
        yield return new WaitForSeconds(_finishEventDuration);
        
    	// isPlayed is cleared before the callback runs, so the callback can start a new appraisal.
    	isPlayed = false;
        
        if (null != _finished)
        {
            _finished();
        }
    }
        
    /// <summary>
    /// A click skips the rest of the bar fill, but only while a run is active and not yet
    /// finishing.
    /// </summary>
    void tk2dEvent_OnClicked()
    {
        if (!isPlayed)
            return;
            
        if (isSkiped)
            return;
            
        isSkiped = true;

        base.StopCoroutine("Co_AppraisalEvent");
        
        base.StartCoroutine("EventFinished");
    }
}

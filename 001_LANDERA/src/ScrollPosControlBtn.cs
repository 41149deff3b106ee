/*
 * A jump button tied to a tk2dUIScrollableArea. It stays hidden while the area's Value is 0 or
 * below, shows itself when the area scrolls past 0 or is clicked, and on click sets the area's
 * Value to _targetValue and hides again. While it is visible, the TweenAlpha list fades it and
 * OnTweenAlphaFinished hides it; pressing holds it fully opaque by stopping the fades, and
 * releasing restarts them. Awake must run first: it subscribes to OnScroll, places the button and
 * deactivates it, and only that scroll event brings it back.
 */
using UnityEngine;

public class ScrollPosControlBtn : MonoBehaviour {
    #region Field
    [SerializeField] private float _offsetY;
    [SerializeField] private float _targetValue;
    [SerializeField] private TweenAlpha[] _tweenAlphaList;
    [SerializeField] private tk2dUIScrollableArea _targetScrollableArea;
    #endregion

    #region Property
    [SerializeField] private bool _isAutoPosition = true;
    [SerializeField] private float _offsetX = 50f;
    [SerializeField] private float _offsetZ = -0.1f;
    #endregion

    #region Public Method
    public void SetPosition()
    {
        if (_targetScrollableArea == null)
        {
            return;
        }

        if (_isAutoPosition && _targetScrollableArea.scrollBar != null)
        {
            transform.parent = _targetScrollableArea.scrollBar.transform;
            // Auto mode parents the button to the scroll bar and puts its centre half a collider
            // height short of the bar's far end, then adds _offsetY; e.g. a length of 300 and a
            // collider height of 40 give y = -280 + _offsetY.
            transform.localPosition = new Vector3(_offsetX, -(_targetScrollableArea.scrollBar.scrollBarLength - collider.bounds.size.y * 0.5f) + _offsetY, _offsetZ);
        }
        else
        {
            transform.localPosition = new Vector3(_offsetX, _offsetY, _offsetZ);
        }
    }

    #endregion

    #region System Method
    public void Awake()
    {
        if (_targetScrollableArea)
        {
            _targetScrollableArea.OnScroll += OnScroll;
        }
        
        SetPosition();

        gameObject.SetActive(false);
    }
    
    public void OnDestroy()
    {
        if (_targetScrollableArea)
        {
            _targetScrollableArea.OnScroll -= OnScroll;
        }
    }
    #endregion

    #region Callback Method
    public void OnScroll(tk2dUIScrollableArea area)
    {
        if (area.Value <= 0)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);

            ResetTweenAlphaList();
            SetTweenAlphaListEnable(true);
        }
    }

    public void OnScrollAreaClicked()
    {
        // Unlike Awake, OnDestroy and OnBtnClick, this handler does not test _targetScrollableArea
        // first, so the field must be assigned before it is called.
        if (_targetScrollableArea.Value <= 0)
            return;

        gameObject.SetActive(true);

        ResetTweenAlphaList();
        SetTweenAlphaListEnable(true);
    }

    public void OnTweenAlphaFinished()
    {
        gameObject.SetActive(false);
    }
    
    public void ResetTweenAlphaList()
    {
        foreach (TweenAlpha alpha in _tweenAlphaList)
        {
            // Alpha goes back to 1 before Reset, so a half-faded button reappears fully opaque and
            // its fade starts over.
            alpha.alpha = 1.0f;
            alpha.Reset();
        }
    }

    public void SetTweenAlphaListEnable(bool enable)
    {
        foreach (TweenAlpha alpha in _tweenAlphaList)
        {
            alpha.enabled = enable;
        }
    }
    
    public void OnBtnDown()
    {
        ResetTweenAlphaList();
        SetTweenAlphaListEnable(false);
    }

    public void OnBtnUp()
    {
        SetTweenAlphaListEnable(true);
    }

    public void OnBtnClick()
    {
        if (_targetScrollableArea)
        {
            _targetScrollableArea.Value = _targetValue;
        }

        gameObject.SetActive(false);
    }
    #endregion
}

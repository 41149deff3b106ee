/*
 * A popup that shows overall and per-item download progress and animates trailing dots after its
 * description text. Init captures the current description and starts a coroutine that restarts
 * itself each second. SetDesc replaces the base text the dots are appended to.
 */
using UnityEngine;
using System.Collections;

public class DownloadPopup : Popup
{
    const int _kDOTS = 3;
    const float _kDOT_TIME = 1f;    

    [SerializeField]
    tk2dTextMesh _desc;
    [SerializeField]
    tk2dTextMesh _textProgress;
    [SerializeField]
    tk2dTextMesh _textEachProgress;
    [SerializeField]
    tk2dUIProgressBar _progress;

    float _progressValue = 0f;
    public float ProgressValue {
        get {
            return _progressValue;
        }
        set {
            // Clamped to 0..1, then shown as a truncated whole number, e.g. 0.456 gives "45/100".
            _progressValue = value < 0f ? 0f : value > 1f ? 1f : value;
            _progress.Value = _progressValue;
            _textProgress.text = string.Format("{0}/100", (int)(_progressValue*100f));
        }
    }

    float _eachProgressValue = 0f;
    public float EachProgressValue {
        get {
            return _eachProgressValue;
        }
        set {
            _eachProgressValue = value < 0f ? 0f : value > 1f ? 1f : value;
            // Shown with one decimal and at least two integer digits, e.g. 0.05 gives "05.0%" and
            // 0.4567 gives "45.7%".
            _textEachProgress.text = string.Format("{0:00.0}%", _eachProgressValue*100f);
        }
    }

    string _text = null;
    int _numOfDots = 0;

    public override void Init()
    {
        _text = _desc.text;
        StartCoroutine(Co_Dot());
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    public void SetDesc(string text)
    {
        _text = text;
        _desc.text = text;
    }

    /// <summary>
    /// The dot count runs 1, 2, 3, 4 and then back to 1, because after four dots are shown the
    /// count exceeds _kDOTS and resets to 0 before the next increment.
    /// </summary>
    IEnumerator Co_Dot()
    {
        yield return new WaitForSeconds(_kDOT_TIME);
       
        if(string.IsNullOrEmpty(_text) == false)
        {
            _numOfDots++;
            
            string dots = string.Empty;
            for(int i = 0; i < _numOfDots; ++i)
            {
                dots += ".";
            }
            _desc.text =  string.Format("{0}{1}", _text, dots);

            if(_numOfDots > _kDOTS)
            {
                _numOfDots = 0;
            }
        }

        // Starting a fresh coroutine keeps the animation ticking once per second for as long as
        // the popup keeps running.
        StartCoroutine(Co_Dot());
    }
}

/*
 * A single on-screen notice shown with Show(text). When no instance exists, the prefab at
 * UI/SimpleNotice is loaded from Resources, and the static _shared points at the newest live
 * instance. Each Show attaches the notice to the main camera, restarts its four alpha tweens and
 * sets the text with an arrow on each side; OnFinished destroys it.
 */
using UnityEngine;

public class SimpleNotice : MonoBehaviour
{
    #region Field
    [SerializeField] private tk2dTextMesh _text;
    [SerializeField] private tk2dSprite _leftArrow;
    [SerializeField] private tk2dSprite _rightArrow;

    [SerializeField] private TweenAlpha _tweenBG;
    [SerializeField] private TweenAlpha _tweenText;
    [SerializeField] private TweenAlpha _tweenLeftArrow;
    [SerializeField] private TweenAlpha _tweenRightArrow;
    #endregion

    #region System Method
    private SimpleNotice() { }

    private static SimpleNotice _shared = null;
    private void Awake()
    {
        if (_shared != null)
        {
            // DestroyImmediate runs the old instance's OnDestroy at once, which clears _shared
            // before this instance takes it.
            DestroyImmediate(_shared.gameObject);
        }

        _shared = this;
    }

    private void OnDestroy()
    {
        _shared = null;
    }

    public void OnFinished()
    {
        DestroyImmediate(_shared.gameObject);
    }

    private void init()
    {
        transform.parent = Camera.main.transform;
        transform.localPosition = Vector3.zero;
        // The notice is set 10 units past the camera's near clip plane rather than on it.
        transform.AddLocalZ(Camera.main.nearClipPlane + 10f);

        _tweenBG.Reset();
        _tweenText.Reset();
        _tweenLeftArrow.Reset();
        _tweenRightArrow.Reset();
    }

    private void SetText(string text)
    {
        _text.text = text;
        _text.Commit();
        // Commit rebuilds the mesh before its bounds are read. The arrows then sit 30 units beyond
        // each side of the text; e.g. extents.x of 120 puts them at -150 and 150.
        _rightArrow.transform.localPosition = new Vector3(_text.renderer.bounds.extents.x + 30f, _rightArrow.transform.localPosition.y, _rightArrow.transform.localPosition.z);
        _leftArrow.transform.localPosition = new Vector3(_text.renderer.bounds.extents.x * (-1f) - 30f, _leftArrow.transform.localPosition.y, _leftArrow.transform.localPosition.z);
    }

    #endregion

    #region Public Method

    public static void Show(string text)
    {
        if (_shared == null)
        {
            SimpleNotice g = (GameObject.Instantiate(Resources.Load("UI/SimpleNotice")) as GameObject).GetComponent<SimpleNotice>();
        }

        // Instantiate runs Awake, which sets _shared, so _shared is set here even on the first
        // call.
        _shared.init();
        _shared.SetText(text);
    }

    #endregion
}

/*
 * Full-screen popup that shows one character illustration inside a frame, lets the player step
 * through a list of characters and toggle between a scaled landscape view and a rotated portrait
 * view. Two PortraitMaker objects work as a pair: the next illustration is built into the spare
 * one, both slide sideways together, and then the references are swapped. Each transition runs as
 * a coroutine that turns off tk2d input at its start and turns it back on at its end, and Exit
 * re-enables input as well. Frame textures are loaded in OnEnable; frame textures and both
 * portraits are released in OnDisable. Set must be called before navigating, since it supplies the
 * list and the owner that CheckNew reports to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IllustUIController : Popup
{
    private enum EVIEW_MODE
    {
        LANDSCAPE,
        PORTRAIT
    }

    /// <summary>
    /// Duration in seconds of each fade half in a rotation, and of a whole slide between
    /// characters.
    /// </summary>
    private const float _kTRANSFORM_TIME = .5f;
    private const float _kLANDSCAPE_SCALE_FACTOR = .62f;
    private const float _kPORTRAIT_SCALE_FACTOR = 1f;

    [SerializeField] private CharacterNavigator _navigator = null;
    [SerializeField] private GameObject _btnRotate = null;
    [SerializeField] private Transform _frame = null;
    [SerializeField] private tk2dBaseSprite _curtain = null;
    [SerializeField] private tk2dSpriteFromTexture _sprBack = null;
    [SerializeField] private tk2dSpriteFromTexture _sprAngle = null;
    [SerializeField] private PortraitMaker _portrait = null;
    [SerializeField] private PortraitMaker _dummyPortrait = null;
    [SerializeField] private AnimationCurve _navigateAnim = null;

    private List<BattleCharacterDefinition> _list;
    /// <summary>
    /// Tracks which view is active; both the rotate button and the exit button branch on it.
    /// </summary>
    private IllustUIController.EVIEW_MODE _viewMove;

    private IllustCollectionUIManager Owner { get; set; }

    /// <summary>
    /// Resting x position of the visible portrait; _kPORTRAIT_DISTANCE is how far each slide moves
    /// the portraits.
    /// </summary>
    private readonly float _kINIT_POSITION_X = -20;
    private readonly float _kPORTRAIT_DISTANCE = 820f;

    public override void Init()
    {
    }

    /// <summary>
    /// Input is re-enabled here because the transition coroutines turn it off.
    /// </summary>
    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
        tk2dUIManager.Instance.InputEnabled = true;
    }

    private void OnEnable()
    {
        LoadFrameImage();
    }

    private void OnDisable()
    {
        ReleasePortraitImage();
        ReleaseFrameImage();
    }

    /// <summary>
    /// Closes the popup instead of showing anything when the list is null or the target is not in
    /// it (IndexOf gives -1). On success it wires the navigator's buttons to the slide handlers,
    /// resets the frame to landscape scale and builds the target's portrait.
    /// </summary>
    public void Set(IllustCollectionUIManager owner, List<BattleCharacterDefinition> list, BattleCharacterDefinition target)
    {
        if (list == null)
        {
            Exit();
            return;
        }

        int currIdx = list.IndexOf(target);

        if (list.Count < currIdx || currIdx < 0)
        {
            Exit();
            return;
        }

        Owner = owner;
        _list = list;

        _navigator.Init(_list, currIdx);
        _navigator.OnLeftBtnClick = tk2dEvent_NavigateToLeft;
        _navigator.OnRightBtnClick = tk2dEvent_NavigateToRight;

        _frame.Reset();
        _frame.localScale = Vector3.one * _kLANDSCAPE_SCALE_FACTOR;
        SetPortrait(target.portrait, _portrait);
        CheckNew(target);
    }

    private void RotateToPortrait()
    {
        StartCoroutine(Co_ToPortrait());
    }

    /// <summary>
    /// Hides the layout change behind a curtain: alpha rises from 0 to 1 over _kTRANSFORM_TIME, the
    /// frame is rotated 90 degrees at full scale with the navigator and rotate button hidden, and
    /// then the curtain fades back out. The mode is switched at the start, so it already reads
    /// PORTRAIT while the fade is running.
    /// </summary>
    private IEnumerator Co_ToPortrait()
    {
        tk2dUIManager.Instance.InputEnabled = false;

        _viewMove = EVIEW_MODE.PORTRAIT;

        float time = 0;
        while (time < _kTRANSFORM_TIME)
        {
            time += Time.smoothDeltaTime;
            _curtain.color = new Color(_curtain.color.r, _curtain.color.g, _curtain.color.b, time / _kTRANSFORM_TIME);
            yield return null;
        }

        _navigator.gameObject.SetActive(false);
        _btnRotate.SetActive(false);
        _frame.localScale = Vector3.one * _kPORTRAIT_SCALE_FACTOR;
        _frame.localRotation = Quaternion.Euler(0, 0, 90);

		time = 0;
        while (time < _kTRANSFORM_TIME)
        {
            time += Time.smoothDeltaTime;
            _curtain.color = new Color(_curtain.color.r, _curtain.color.g, _curtain.color.b, 1f - time / _kTRANSFORM_TIME);
            yield return null;
        }

        tk2dUIManager.Instance.InputEnabled = true;
    }

    private void RotateToLandscape()
    {
        StartCoroutine(Co_ToLandscape());
    }

    /// <summary>
    /// Mirror of Co_ToPortrait: the frame returns to 0.62 scale with no rotation, and the navigator
    /// and rotate button are shown again behind the curtain.
    /// </summary>
    private IEnumerator Co_ToLandscape()
    {
        tk2dUIManager.Instance.InputEnabled = false;

        _viewMove = EVIEW_MODE.LANDSCAPE;

        float time = 0;
        while (time < _kTRANSFORM_TIME)
        {
            time += Time.smoothDeltaTime;
            _curtain.color = new Color(_curtain.color.r, _curtain.color.g, _curtain.color.b, time / _kTRANSFORM_TIME);
            yield return null;
        }

        _frame.localScale = Vector3.one * _kLANDSCAPE_SCALE_FACTOR;
        _frame.localRotation = Quaternion.Euler(0, 0, 0);
        _navigator.gameObject.SetActive(true);
        _btnRotate.SetActive(true);

		time = 0;
		while (time < _kTRANSFORM_TIME)
        {
            time += Time.smoothDeltaTime;
            _curtain.color = new Color(_curtain.color.r, _curtain.color.g, _curtain.color.b, 1f - time / _kTRANSFORM_TIME);
            yield return null;
        }

        tk2dUIManager.Instance.InputEnabled = true;
    }

    /// <summary>
    /// Moves both portraits by the same curve-driven offset each frame. Traced for direction +1,
    /// assuming the curve goes from 0 to 1: distance is 820, so the visible portrait moves from -20
    /// to 800 while the spare one moves from -840 to -20. Afterwards the references are swapped, so
    /// _portrait again names the one on screen and _dummyPortrait names the off-screen spare.
    /// </summary>
    private IEnumerator Co_Move(int direction)
    {
        tk2dUIManager.Instance.InputEnabled = false;

        bool toRight = direction > 0;
        float distance = toRight ? _kPORTRAIT_DISTANCE : -_kPORTRAIT_DISTANCE;
        float portraitStartX = _kINIT_POSITION_X;
        float dummyStartX = _kINIT_POSITION_X - distance;

        float time = 0;
		while (time < _kTRANSFORM_TIME)
        {
            time += Time.smoothDeltaTime;
            float term = _navigateAnim.Evaluate(time / _kTRANSFORM_TIME) * distance;
            _portrait.transform.SetLocalX(portraitStartX + term);
            _dummyPortrait.transform.SetLocalX(dummyStartX + term);
            yield return null;
        }

        KyUtil.Swap(ref _portrait, ref _dummyPortrait);

        tk2dUIManager.Instance.InputEnabled = true;
    }

    /// <summary>
    /// Fields are cleared after release so a repeated call skips portraits that were already
    /// released.
    /// </summary>
    private void ReleasePortraitImage()
    {
        if (_portrait != null)
        {
            _portrait.Release();
            _portrait = null;
        }

		if (_dummyPortrait != null)
        {
            _dummyPortrait.Release();
            _dummyPortrait = null;
        }
    }
    
    /// <summary>
    /// The textures are unloaded with Resources.UnloadAsset and the sprites are cleared, so frame
    /// memory is held only while the popup is enabled.
    /// </summary>
    private void ReleaseFrameImage()
    {
        if (_sprBack != null && _sprBack.texture != null)
        {
            Resources.UnloadAsset(_sprBack.texture);
            _sprBack.texture = null;
            _sprBack.Clear();
        }
        if (_sprAngle != null && _sprAngle.texture != null)
        {
            Resources.UnloadAsset(_sprAngle.texture);
            _sprAngle.texture = null;
            _sprAngle.Clear();
        }
    }

    /// <summary>
    /// Each frame sprite's renderer stays hidden unless its texture loads. The load path is the
    /// enum name, then a slash, then the texture name. With pixelsPerMeter set to 1, ForceBuild
    /// rebuilds the sprite from the new texture.
    /// </summary>
    private void LoadFrameImage()
    {
        _sprBack.renderer.enabled = false;
        var back = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Etc, "ui_ingame_picture_frame_02"));
        if (back != null)
        {
            _sprBack.renderer.enabled = true;
            _sprBack.texture = (Texture2D)back;
            _sprBack.spriteCollectionSize.pixelsPerMeter = 1f;
            _sprBack.ForceBuild();
        }

        _sprAngle.renderer.enabled = false;
        var angle = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Etc, "ui_ingame_picture_frame_01"));
        if (angle != null)
        {
            _sprAngle.renderer.enabled = true;
            _sprAngle.texture = (Texture2D)angle;
            _sprAngle.spriteCollectionSize.pixelsPerMeter = 1f;
            _sprAngle.ForceBuild();
        }
    }

    /// <summary>
    /// The entry is marked as seen in LocalNewController only when its keyname is in the
    /// collection's unit list. The owner is asked to refresh its marker for this character in
    /// either case.
    /// </summary>
    private void CheckNew(BattleCharacterDefinition def)
    {
        if (CollectionData.Get().UnitIDList.Contains(def.keyname))
        {
            LocalNewController.Shared.AddOldList(LocalNewController.NewType.IllustCollection, def.keyname);
        }

        Owner.RefreshNew(def);
    }

    /// <summary>
    /// Releasing first clears whatever parts the maker held before new ones are set.
    /// </summary>
    private void SetPortrait(string spName, PortraitMaker pm)
    {
        pm.Release();
        pm.SetParts(PortraitDatas.GetValue(spName));
    }

    private void tk2dEvent_Rotate()
    {
        switch (_viewMove)
        {
            case EVIEW_MODE.LANDSCAPE:
                RotateToPortrait();
                break;
            case EVIEW_MODE.PORTRAIT:
                RotateToLandscape();
                break;
        }
    }

    /// <summary>
    /// Builds the character at the navigator's current index into the spare portrait, marks it as
    /// seen, and slides both portraits to the right with Co_Move(+1).
    /// </summary>
    private void tk2dEvent_NavigateToLeft()
    {
        _dummyPortrait.transform.SetLocalX(_kINIT_POSITION_X + _kPORTRAIT_DISTANCE);
        SetPortrait(_list[_navigator.CurrIdx].portrait, _dummyPortrait);
        CheckNew(_list[_navigator.CurrIdx]);
        StartCoroutine(Co_Move(+1));
    }

    /// <summary>
    /// Same as the left handler, but the portraits slide to the left with Co_Move(-1).
    /// </summary>
    private void tk2dEvent_NavigateToRight()
    {
        _dummyPortrait.transform.SetLocalX(_kINIT_POSITION_X - _kPORTRAIT_DISTANCE);
        SetPortrait(_list[_navigator.CurrIdx].portrait, _dummyPortrait);
        CheckNew(_list[_navigator.CurrIdx]);
        StartCoroutine(Co_Move(-1));
    }

    /// <summary>
    /// In portrait view the exit button only rotates back to landscape; the popup closes only when
    /// exit is pressed from landscape.
    /// </summary>
    private void tk2dEvent_OnExit()
    {
        switch (_viewMove)
        {
            case EVIEW_MODE.LANDSCAPE:
                Exit();
                break;
            case EVIEW_MODE.PORTRAIT:
                RotateToLandscape();
                break;
        }
    }
}

/*
 * Popup with two screens: a list of CutsceneViewerDefinition entries and, after one is picked, an
 * inner list of its cutscene groups with a Play button. Both lists reuse pooled layout items by
 * index, append new ones from the pool when short, and release surplus ones from the end.
 * Switching screens runs as a coroutine that disables tk2d input, slides the old list out with
 * Co_Move, rebuilds the other list, slides it in, and re-enables input. The pool contexts are
 * registered in Awake before Init grabs any item. Each screen change loads its background texture
 * through SetBG, which unloads the previous one; OnDestroy unloads the last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 컷신 컬렉션 (TIP 페이지)
public class CutsceneCollectionUI : Popup
{
    /// <summary>
    /// Captured in Awake from the outer list's scene position. Both lists then slide between this x
    /// and _kHIDE_X.
    /// </summary>
    private float _kSHOW_X;
    private const float _kHIDE_X = -600.0f;

    /// <summary>
    /// Also the divisor in Co_Move. At 0 the loop there never runs and the transform jumps straight
    /// to its target.
    /// </summary>
    [SerializeField] private float _kANIM_TIME = 0.5f; // 보임/숨김 연출 시간
    private const string _kCUTSCENE_VIEWER_ITEM = "cutscene.viewer.pool";
    private const string _kCUTSCENE_VIEWER_INNER_ITEM = "cutscene.viewer.inner.pool";

    //UI 컴포넌트
    [SerializeField]
    private tk2dUIScrollableArea  _itemScoll = null;              // 컷신 리스트 스크롤 영역
    [SerializeField]
    private tk2dUIScrollableArea  _innerItemScroll = null;        // 컷신 리스트 스크롤 영역
    [SerializeField]
    private tk2dSpriteFromTexture _sprBG = null;                  // 배경 텍스쳐
    [SerializeField]
    private GameObject            _btnPlay = null;                // '재생' 버튼
    [SerializeField]
    private GameObject            _btnPlayLock = null;            // '재생' 버튼(잠김)
    [SerializeField]
    private GameObject            _btnBack = null;                // 빽 버튼
    [SerializeField]
    private tk2dTextMesh          _title = null;                  // 타이틀
    [SerializeField]
    private tk2dUIToggleButtonGroup _innerToggleButtonGroup;      // 이너리스트의 토글버튼 그룹
    [SerializeField]
    private GameObject            _credit = null;                 // '크레딧' 버튼
    [SerializeField]
    private AnimationCurve _animCurve = null;

    // 캐시된 컷신 컬렉션 이너 아이템
    private List<CutsceneCollectionInnerItem> _innerList = new List<CutsceneCollectionInnerItem>();

    // 재생 버튼 활성화/비활성화 설정
    private void SetActivePlayBtn(bool active)
    {
        // Exactly one of the two buttons is visible at any time.
        _btnPlay    .SetActive( active);
        _btnPlayLock.SetActive(!active);
    }

    #region 유니티 이벤트
    //-----------------------------------------------------------------
    // Desc : 초기화
    //-----------------------------------------------------------------
    private void Awake() {
        //-------------------------------------
        // UI풀링 처리
        Pooling(ResourceManager.Shared.defaultPoolManager);

        // Must be read before any Co_Move call, because sliding overwrites localPosition.
        _kSHOW_X = _itemScoll.transform.localPosition.x;
        // The credit button is hidden only for the JA_JP locale.
        _credit.SetActive(TextLocaleDefinition.CurrentType != TextLocalType.JA_JP);
    }

    //-----------------------------------------------------------------
    // Desc : Clean-Up
    //-----------------------------------------------------------------
    private void OnDestroy() {
        // Unloads the last loaded background so the texture asset is not left in memory after the
        // popup is destroyed.
        DropCurrentBG();
    }
    #endregion

    #region 팝업 인터페이스 구현
    /// <summary>
    /// 초기화
    /// </summary>
    public override void Init() {
        _title.text = string.Empty;
        SetActivePlayBtn(false);
        _btnBack.SetActive(false);

        SetBG("ui_bgimage_viewer_07");

        _itemScoll.gameObject.SetActive(true);
        _innerItemScroll.gameObject.SetActive(false);

        //-------------------------------------
        // 레이아웃 설정
        OrderedList<CutsceneViewerDefinition> def_list = CutsceneViewerDefinition.GetOrderedList();
        // Slot i is reused if the container already has it. Otherwise a pooled item is appended,
        // so the container grows only to the definition count.
        for (int i = 0; i < def_list.Count; ++i)
        {
            tk2dUILayout layout;
            if (_itemScoll.ContentLayoutContainer.layoutItems.Count <= i)
            {
                layout = ResourceManager.Shared.GrabPoolObject(_kCUTSCENE_VIEWER_ITEM).GetComponent<tk2dUILayout>();
                _itemScoll.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
                layout.transform.SetLocalZ(-1.0f);
            }
            else
            {
                layout = _itemScoll.ContentLayoutContainer.layoutItems[i].layout;
            }

            CutsceneCollectionItem item = layout.GetComponent<CutsceneCollectionItem>();
            item.Set(this, def_list[i]);
        }

        //-------------------------------------
        // 레이아웃 초기화
        for (int j = _itemScoll.ContentLayoutContainer.layoutItems.Count - 1; j >= def_list.Count; --j)
        {
            // Walking backward from the end removes surplus slots without shifting indices still
            // to visit. For example, with 7 slots and 5 definitions, slots 6 and 5 are removed in
            // that order.
            tk2dUILayout layout = _itemScoll.ContentLayoutContainer.layoutItems[j].layout;
            _itemScoll.ContentLayoutContainer.RemoveLayout(layout);
            layout.gameObject.ReleasePoolItem();
        }

        // Recomputed after items are added or removed, so the scroll range matches the new item
        // count.
        _itemScoll.ContentLength = _itemScoll.MeasureContentLength();
    }

    /// <summary>
    /// 제거
    /// </summary>
    public override void Exit() {
        //-------------------------------------
        // 레이아웃 정리.
        foreach( tk2dUILayoutItem layout_item in _itemScoll.ContentLayoutContainer.layoutItems ) {
            // Returns every outer and inner item to the pool, whose release handler detaches and
            // deactivates it, before the popup is handed back to PopupUIManager.
            layout_item.gameObj.ReleasePoolItem();
        }

        foreach( tk2dUILayoutItem layout_item in _innerItemScroll.ContentLayoutContainer.layoutItems ) {
            layout_item.gameObj.ReleasePoolItem();
        }

        
        PopupUIManager.Shared.ListPop(this, true);
    }    
    #endregion

    private void SetLayouts()
    {
        // Return path from the inner screen, triggered by the back button.
        StartCoroutine( Co_SetLayout() );
    }

    private IEnumerator Co_SetLayout()
    {
        // Input stays off until the slide-in finishes, so taps cannot start a second transition in
        // the middle of this one.
        tk2dUIManager.Instance.InputEnabled = false;
        // The inner list slides out first. The steps after it repeat Init's outer rebuild.
        yield return StartCoroutine( Co_Move( _innerItemScroll.transform, _kSHOW_X, _kHIDE_X ) );

        _title.text = string.Empty;
        SetActivePlayBtn(false);
        _btnBack.SetActive(false);
        
        SetBG("ui_bgimage_viewer_07");


        _itemScoll.gameObject.SetActive(true);
        _innerItemScroll.gameObject.SetActive(false);

        //-------------------------------------
        // 레이아웃 설정
        OrderedList<CutsceneViewerDefinition> def_list = CutsceneViewerDefinition.GetOrderedList();
        for( int i = 0; i < def_list.Count; ++i ) {
            tk2dUILayout layout;
            if( _itemScoll.ContentLayoutContainer.layoutItems.Count <= i ) {
                layout = ResourceManager.Shared.GrabPoolObject(_kCUTSCENE_VIEWER_ITEM).GetComponent<tk2dUILayout>();
                _itemScoll.ContentLayoutContainer.AddLayout( layout, tk2dUILayoutItem.FixedSizeLayoutItem() );
                layout.transform.SetLocalZ(-1.0f);
            } else {
                layout = _itemScoll.ContentLayoutContainer.layoutItems[i].layout;
            }

            CutsceneCollectionItem item = layout.GetComponent<CutsceneCollectionItem>();
            item.Set( this, def_list[i] );
        }

        //-------------------------------------
        // 레이아웃 초기화
        for( int i = _itemScoll.ContentLayoutContainer.layoutItems.Count - 1; i >= def_list.Count; --i ) {
            tk2dUILayout layout = _itemScoll.ContentLayoutContainer.layoutItems[i].layout;
            _itemScoll.ContentLayoutContainer.RemoveLayout( layout );
            layout.gameObject.ReleasePoolItem();
        }

        _itemScoll.ContentLength = _itemScoll.MeasureContentLength();
        // The rebuilt outer list slides in from _kHIDE_X back to its captured show position.
        yield return StartCoroutine( Co_Move( _itemScoll.transform, _kHIDE_X, _kSHOW_X ) );
        tk2dUIManager.Instance.InputEnabled = true;
    }

    public void SetInnerLayout( CutsceneViewerDefinition def)
    {
        StartCoroutine( Co_SetInnerLayout(def));
    }
    private IEnumerator  Co_SetInnerLayout( CutsceneViewerDefinition def)
    {
        // Same input lock as Co_SetLayout, released only after the inner list has slid in.
        tk2dUIManager.Instance.InputEnabled = false;
        yield return StartCoroutine(Co_Move(_itemScoll.transform, _kSHOW_X, _kHIDE_X));

        _title.text = TextLocaleDefinition.GetCurrentLocaleText(def.Title);
        _btnBack.SetActive(true);

        _innerItemScroll.gameObject.SetActive(true);
        _itemScoll.gameObject.SetActive(false);

        // Rebuilt in the same index order as the toggle buttons, so OnBtnPlay can index it with
        // the group's SelectedIndex.
        _innerList.Clear();

        // Flips to false at the first cutscene not found in PlayerCutsceneData. The two breaks
        // then leave both loops. An entry with no inner groups counts as fully played.
        bool isPlayedInner = true;
        List<CutsceneViewerInnerDefinition> innerDefList = def.GetInnerList();
        foreach( CutsceneViewerInnerDefinition innerDef in innerDefList )
        {
            List<CutsceneData> cutsceneDataList = innerDef.GetCutsceneList();
            foreach(CutsceneData cutsceneData in cutsceneDataList)
            {
                if (!PlayerCutsceneData.Contains(cutsceneData.GetDefinitionKeyName()))
                {
                    // 미플레이된 컷신이 있으면 이 루프는 종료
                    isPlayedInner = false;
                    break;
                }
            }

            if (!isPlayedInner)
                break;
        }

        if (isPlayedInner)
        {
            // The entry's own background appears only when every cutscene is played. Otherwise the
            // default background from the outer screen remains.
            SetBG(def.TextureName);
        }

        // Ends as the index of the last unlocked item. For example, if items 0 and 2 are unlocked,
        // it is 2. If every item is locked it stays -1, which hides Play.
        int playIndex = -1;
        tk2dUIToggleButton[] toggleBtns = new tk2dUIToggleButton[innerDefList.Count];
        for (int i = 0; i < innerDefList.Count; ++i)
        {
            tk2dUILayout layout;
            if (_innerItemScroll.ContentLayoutContainer.layoutItems.Count <= i)
            {
                layout = ResourceManager.Shared.GrabPoolObject(_kCUTSCENE_VIEWER_INNER_ITEM).GetComponent<tk2dUILayout>();
                _innerItemScroll.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
                layout.transform.SetLocalZ(-1.0f);
            }
            else
            {
                layout = _innerItemScroll.ContentLayoutContainer.layoutItems[i].layout;
            }

            CutsceneCollectionInnerItem item = layout.GetComponent<CutsceneCollectionInnerItem>();

            // Each slot's toggle button goes into the array at the same index as its item in
            // _innerList.
            toggleBtns[i] = item.ToggleBtn;

            item.Set(innerDefList[i]);
            if (item.IsLocked == false)
            {
                playIndex = i;
            }
            _innerList.Add(item);
        }

        // Surplus inner slots from a larger earlier entry are released from the end backward, as
        // in the outer list.
        for (int i = _innerItemScroll.ContentLayoutContainer.layoutItems.Count - 1; i >= innerDefList.Count; --i)
        {
            tk2dUILayout layout = _innerItemScroll.ContentLayoutContainer.layoutItems[i].layout;
            _innerItemScroll.ContentLayoutContainer.RemoveLayout(layout);
            layout.gameObject.ReleasePoolItem();
        }

        // The buttons are handed to the group before preselecting, so SelectedIndex refers to this
        // rebuild's buttons.
        _innerToggleButtonGroup.AddNewToggleButtons(toggleBtns);
        _innerToggleButtonGroup.SelectedIndex = playIndex;
        SetActivePlayBtn(playIndex > -1);

        _innerItemScroll.ContentLength = _innerItemScroll.MeasureContentLength();

        yield return StartCoroutine(Co_Move(_innerItemScroll.transform, _kHIDE_X, _kSHOW_X));

        tk2dUIManager.Instance.InputEnabled = true;
    }

    // 토글 버튼 그룹에서 선택된 토글 버튼이 변경된 경우
    private void OnChangedSelectedToggleBtn(tk2dUIToggleButtonGroup toggleButtonGroup)
    {
        foreach (tk2dUIToggleButton toggleBtn in toggleButtonGroup.ToggleBtns)
        {
            tk2dUIUpDownButton upDownBtn = toggleBtn.gameObject.GetComponent<tk2dUIUpDownButton>();
            
            if (toggleBtn == toggleButtonGroup.SelectedToggleButton)
            {
                // 선택된 녀석만 업다운을 꺼뜨린다.
                upDownBtn.enabled = false;
            }
            else
            {
                upDownBtn.enabled = true;
            }

            
        }

        // Play is shown whenever any toggle is selected and shown locked otherwise.
        SetActivePlayBtn(toggleButtonGroup.SelectedIndex > -1);
    }

    #region 버튼 이벤트 핸들러
    private void OnBtnIntro()
    {
        // Sends an analytics event, then opens the SQ_00 popup and plays the "SQ_00" sequence on
        // its CutsceneFlowController.
        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, "Intro");

        CutsceneFlowController conp = PopupUIManager.Shared.CreatePopup( PopupType.SQ_00, true ).GetComponent<CutsceneFlowController>();
        conp.Play("SQ_00", false, false);
    }

    private void OnBtnCredit()
    {
        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, "Credit");
        
        // Plays the credit sound before opening the credit sequence popup.
        AudioManager.Shared.Play("SND_OPTION_CREDIT", false);
        CutsceneFlowController conp = PopupUIManager.Shared.CreatePopup(PopupType.SQ_CREDIT, true).GetComponent<CutsceneFlowController>();
        conp.Play("SQ_Credit", false, false);
    }

    private void OnBtnBack()
    {
        SetLayouts();
    }

    private void OnBtnPlay()
    {
        // Returns silently when nothing is selected, when the index is beyond this rebuild's
        // items, or when the item has no definition.
        int selectedItemIndex = _innerToggleButtonGroup.SelectedIndex;
        if (selectedItemIndex == -1)
            return;

        if (_innerList.Count <= selectedItemIndex)
            return;

        if (_innerList[selectedItemIndex].Def == null)
            return;

        CutsceneManager.Inst.PlayCutsceneList(_innerList[selectedItemIndex].Def.GetCutsceneList(), true);
        // After starting playback, the inner definition's key is recorded in LocalNewController's
        // old list and the item is refreshed to show its new state.
        LocalNewController.Shared.AddOldList(LocalNewController.NewType.CutsceneViewer, _innerList[selectedItemIndex].Def.GetDefinitionKeyName());
        _innerList[selectedItemIndex].Refresh();
    }

    #endregion
    #region 이동 및 배경 설정
    private IEnumerator Co_Move(Transform t, float from, float to)
    {
        // Snaps to the start value first, so the slide always begins at from wherever the
        // transform was.
        t.SetLocalX(from);

        float time = 0.0f;
        while (time < _kANIM_TIME)
        {
            // The final frame can overshoot. With a duration of 0.5, time may reach 0.52, so the
            // curve is evaluated at 1.04.
            time += Time.smoothDeltaTime;

            t.SetLocalX(Mathf.Lerp(from, to, _animCurve.Evaluate(time / _kANIM_TIME)));
            yield return null;
        }

        // Forces the exact end position after any overshoot or a zero-length animation.
        t.transform.SetLocalX( to );
    }

    private void SetBG(string textureName)
    {
        // The old texture is dropped before loading, so if the load returns null the background
        // stays empty.
        DropCurrentBG();

        // The path is the enum name, a slash, then the texture name, for example
        // "CutsceneViewer/ui_bgimage_viewer_07".
        object loadRes = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.CutsceneViewer, textureName));
        if (loadRes != null)
        {
            _sprBG.texture = (Texture2D)loadRes;
            // Sets the sprite's pixels-per-meter, then rebuilds it so it picks up the new texture.
            _sprBG.spriteCollectionSize.pixelsPerMeter = 1.0f;
            _sprBG.ForceBuild();
        }
    }

    private void DropCurrentBG()
    {
        // The null checks let this run on the first SetBG and from OnDestroy when nothing is
        // loaded.
        if (_sprBG != null && _sprBG.texture != null)
        {
            Resources.UnloadAsset(_sprBG.texture);
            _sprBG.texture = null;
            _sprBG.Clear();
        }
    }
    #endregion


    #region UI 풀링 처리.
    /// <summary>
    /// UI 풀링 처리.
    /// </summary>
    /// <param name="pool_manager">해당 UI가 구성될 객체의 풀을 선언.</param>
    public static void Pooling( GameObjectPoolManager pool_manager ) {


        //-------------------------------------
        // UI 풀링.
        if( !pool_manager.ExistPoolContext( _kCUTSCENE_VIEWER_ITEM ) ) {
            // Each context is created only once per pool manager, so a later Awake does not attach
            // the grab and release handlers twice.
            GameObjectPoolManager.PoolContext pool_context = pool_manager.GetOrNewPoolContext( _kCUTSCENE_VIEWER_ITEM, null, null );
            pool_context.ResourceKey    = "UI/CutsceneCollection/CutsceneCollectionItem";
            pool_context.UserTag        = null;
            pool_context.OnGrabItem    += HandlePool_OnGrabItem;
            pool_context.OnReleaseItem += HandlePool_OnReleaseItem;
            pool_context.InstantiateFunc = ( GameObjectPoolManager.PoolContext _c ) => {
                // Items are created by instantiating the prefab loaded from the context's
                // ResourceKey.
                return ( Instantiate( Resources.Load( _c.ResourceKey ) ) as GameObject );
            };
            // Pre-creates one outer item per CutsceneViewerDefinition in the database. The inner
            // pool below pre-creates 10.
            pool_context.Pooling(LocalDatabase.Shared.GetDefinitions<CutsceneViewerDefinition>().Length);
        }

        //-------------------------------------
        // UI 풀링
        if (!pool_manager.ExistPoolContext(_kCUTSCENE_VIEWER_INNER_ITEM))
        {
            GameObjectPoolManager.PoolContext pool_context = pool_manager.GetOrNewPoolContext(_kCUTSCENE_VIEWER_INNER_ITEM, null, null);
            pool_context.ResourceKey = "UI/CutsceneCollection/CutsceneCollectionInnerItem";
            pool_context.UserTag = null;
            pool_context.OnGrabItem += HandlePool_OnGrabItem;
            pool_context.OnReleaseItem += HandlePool_OnReleaseItem;
            pool_context.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) => {
                return (Instantiate(Resources.Load(_c.ResourceKey)) as GameObject);
            };
            pool_context.Pooling(10);
        }
    }

    /// <summary>
    /// 풀에 아이템을 반환함.
    /// </summary>
    static void HandlePool_OnReleaseItem( GameObject go ) {
        // A released item is detached from its layout and hidden until it is grabbed again and
        // reactivated.
        go.transform.parent = null;
        go.SetActive( false );
    }
    
    /// <summary>
    /// 풀에서 아이템을 꺼냄.
    /// </summary>
    static void HandlePool_OnGrabItem( GameObject go ) {
        go.SetActive( true );
    }
    #endregion
}

/*
 * A popup that lists every secret dungeon along a horizontal scroll area. SetViews sorts
 * SecretDungeonData and clones the prefab view for each entry in SortedList. AddItem places each
 * clone one prefab width to the right of the previous one and stretches the scroll length to
 * match. Awake has to run before SetViews, because it sets the static Shared instance and measures
 * the prefab width used for spacing. Exit, SetViews and OnReactive switch the player info bar
 * between its heart and secret dungeon modes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SecretDungeonUI : Popup 
{
    #region Fields
    [SerializeField] tk2dUIScrollableArea _scrollableArea;
    [SerializeField] SecretDungeonView _prefab;
    [SerializeField] tk2dTextMesh _txtTitle;

    List<SecretDungeonView> _views = new List<SecretDungeonView>();
    /// <summary>
    /// The width of one view, measured in Awake as the prefab layout's max bounds minus min bounds
    /// on x.
    /// </summary>
    float _xSize;
    /// <summary>
    /// A static handle to the live popup, set in Awake and cleared in OnDestroy.
    /// </summary>
    static SecretDungeonUI _shared;
    #endregion

    #region Properties
    public static SecretDungeonUI Shared {
        get {
            return _shared;
        }
    }
    #endregion

    #region Override
    public override void Init()
    {
        // 사운드 재생
        AudioManager.Shared.Play("SND_START_BUTTON2", false);
    }

    public override void Exit()
    {
        PlayerInfoBar.Shared.OnHeart();
        PopupUIManager.Shared.ListPop(this, true);
    }

    /// <summary>
    /// Works like Exit but passes false to ListPop and leaves the info bar as it is.
    /// </summary>
    public void ExitDontDestroy() {
        PopupUIManager.Shared.ListPop(this, false);
    }

    public override void OnReactive()
    {
        base.OnReactive();
        PlayerInfoBar.Shared.OnSecretDungeon();
    }

    #endregion

    void Awake()
    {
		_shared = this;
        _xSize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() -
                  _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).x;
    }

    void OnDestroy()
    {
        _shared = null;
        _prefab = null;
    }

    #region Views
    public void SetViews() {
        _txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REVIEW_SCENARIO_GUARDIAN_2");
        SecretDungeonData.Sort();
        foreach (SecretDungeonData data in SecretDungeonData.SortedList) {
            GameObject go = Instantiate(_prefab.gameObject) as GameObject;
            SecretDungeonView view = go.GetComponent<SecretDungeonView>();
            view.Init(data);
            AddItem(view);
        }

        PlayerInfoBar.Shared.OnSecretDungeon();
    }

    void AddItem(SecretDungeonView item) {
        // The position is computed from the count before the Add below, so the first item sits at
        // x 0 and the second at _xSize. ContentLength then covers every item; for example, 3 views
        // of width 200 give 600.
        item.transform.parent = _scrollableArea.contentContainer.transform;
        item.transform.localPosition = GetNextLocalPosition();
        _views.Add(item);

        _scrollableArea.ContentLength = _views.Count * _xSize;
    }

    Vector3 GetNextLocalPosition() {
        return new Vector3(_views.Count * _xSize, 0, 0);
    }

    /// <summary>
    /// Returns true at the first view in OPEN state, after calling Add on each of its
    /// SimpleTargetFinder components; any later open views are skipped. Returns false when no view
    /// is open.
    /// </summary>
    public bool FindOpenedView() {
        foreach (SecretDungeonView view in _views) {
            if (view.State == SecretDungeonView.ESTATE.OPEN) {
                SimpleTargetFinder[] finders = view.GetComponents<SimpleTargetFinder>();
                foreach (SimpleTargetFinder finder in finders) {
                    finder.Add();
                }
                return true;
            }
        }
        return false;
    }
    #endregion
}

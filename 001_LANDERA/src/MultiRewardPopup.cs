/*
 * Popup that lists reward views in a tk2d scrollable area, with fluent setters for title and
 * description. Each added view goes into both the layout container and a local list. That list
 * drives per-view tag fading whenever the scroll layout refreshes. Exit destroys the views, leaves
 * the popup manager's list, fires OnExit once and drops the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiRewardPopup : Popup
{
    [SerializeField] tk2dUIScrollableArea _scrollArea;
    [SerializeField] tk2dUILayoutContainerSizer _scrollLayout;
    [SerializeField] Transform _ScrollMaskTop;
    [SerializeField] Transform _ScrollMaskBottom;
    [SerializeField] tk2dTextMesh _title;
    [SerializeField] tk2dTextMesh _desc;

    public VoidDelegate OnExit { get; set; }

    List<MultiRewardView> _viewList = new List<MultiRewardView>();

    public override void Init()
    {

    }
    /// <summary>
    /// After Exit the list is null, so AddView, ClearView and the scroll handler may only run
    /// before it.
    /// </summary>
    public override void Exit()
    {
        ClearView();

        PopupUIManager.Shared.ListPop(this, true);

        if (OnExit != null)
        {
            OnExit();
            OnExit = null;
        }

        _viewList = null;
    }

    public void ClearView()
    {
        // Layouts are detached from the container before their objects are destroyed; Unity's null
        // check also skips views already destroyed elsewhere.
        _scrollArea.ContentLayoutContainer.RemoveAllLayouts();

        foreach (var view in _viewList)
        {
            if (view != null && view.gameObject != null)
            {
                DestroyImmediate(view.gameObject);
            }
        }

        _viewList.Clear();
    }

    public MultiRewardPopup AddView(MultiRewardView v)
    {
        var layout = v.GetComponent<tk2dUILayout>();
        _viewList.Add(v);

        _scrollArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());

        layout.transform.SetLocalZ(0f);

        return this;
    }

    public MultiRewardPopup SetTitle(string title)
    {
        _title.text = title;

        return this;
    }
    /// <summary>
    /// This overload needs a tk2dTextBoxHelper on the title object, while both SetDesc overloads do
    /// nothing when the description is unassigned.
    /// </summary>
    public MultiRewardPopup SetTitle(string title, tk2dTextBoxStyleData style)
    {
        _title.GetComponent<tk2dTextBoxHelper>().StyleData = style;
        _title.text = title;

        return this;
    }

    public MultiRewardPopup SetDesc(string desc)
    {
        if (_desc != null)
        {
            _desc.text = desc;
        }

        return this;
    }
    public MultiRewardPopup SetDesc(string desc, tk2dTextBoxStyleData style)
    {
        if (_desc != null)
        {
            _desc.GetComponent<tk2dTextBoxHelper>().StyleData = style;
            _desc.text = desc;
        }

        return this;
    }

    void Awake()
    {
        _scrollLayout.OnRefresh = OnScroll;
    }

    void OnScroll()
    {
        foreach (var item in _viewList)
        {
            if (item.IsAddTag)
            {
                // Despite its name, this variable holds world y. With the top mask at y 10 and
                // Height 1, a view at y 10.5 gets alpha 0.5, while a view at y 12 gets a negative
                // alpha, which hides its tag.
                float zPosition = item.transform.position.y;
                float alpha = 0;
                if (_ScrollMaskTop.position.y < zPosition)
                {
                    alpha = 1 - (zPosition - _ScrollMaskTop.position.y) / item.Height;
                }
                else
                {
                    // The lower edge is taken as y minus two heights; with the bottom mask at 1.5,
                    // a view at y 3 and Height 1 gives an edge of 1 and an alpha of 0.5.
                    zPosition = item.transform.position.y - item.Height * 2;
                    if (zPosition < _ScrollMaskBottom.position.y)
                    {
                        alpha = 1 - (_ScrollMaskBottom.position.y - zPosition) / item.Height;
                    }
                    else
                    {
                        alpha = 1;
                    }
                }

                item.SetAddTag(alpha > 0, alpha);
            }
        }
    }
}

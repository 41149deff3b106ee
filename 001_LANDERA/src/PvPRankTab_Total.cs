/*
 * Builds the total PvP ranking list inside a tk2d scrollable area. Init must run before the list
 * appears. It measures one row's height from the prefab's layout bounds, fills the player's own
 * row, then instantiates one PvPRankView for each downloaded PvPRankingData entry and adds each
 * row to the scroll content layout.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPRankTab_Total : MonoBehaviour
{
    //***** Field & Serialize

    [SerializeField]
    PvPRankView        _myRankView;
    [SerializeField]
    tk2dUIScrollableArea   _scrollableArea;
    [SerializeField]
    PvPRankView        _prefab;

    float               _ySize;
    List<PvPRankView>    _views = new List<PvPRankView>();

    public void Init()
    {
        _ySize = ((_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds())).y;

        _myRankView.SetMyInfoInTotal();
        AddTotalItems();
    }

    void AddTotalItems()
    {
        // Starting at _views.Count means a repeated call appends only the entries beyond those
        // already built.
        for (int i = _views.Count; i < PvPRankingData.Count; ++i)
        {
            GameObject go = Instantiate(_prefab.gameObject) as GameObject;
            PvPRankView rv = go.GetComponent<PvPRankView>();
            rv.Init( LocalDatabase.Shared.GetDefinitions<PvPRankingData>()[i]);

            AddItem(i, rv);
        }

        _scrollableArea.scrollBar.scrollBarLength = _scrollableArea.VisibleAreaLength;
    }

    void AddItem(int index, PvPRankView item)
    {
        _views.Add(item);

        tk2dUILayout layout = item.GetComponent<tk2dUILayout>();
        _scrollableArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.AddPartyItem(0.0f));

        layout.transform.SetLocalZ(0.0f);
    }

    Vector3 GetNextLocalPosition()
    {
        // Offsets each new row downward by the number of existing rows times the measured height.
        return new Vector3(0.0f, -_views.Count * _ySize);
    }
}

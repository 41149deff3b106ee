/*
 * Builds the friends ranking list. Init measures one row's height from the prefab's layout bounds,
 * fills the player's own row, then creates rows for friend entries not shown yet. Each row is
 * parented under the scroll content and stacked downward by the row height. The content length
 * grows with the row count.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPRankTab_Friends : MonoBehaviour 
{
    [SerializeField]
    private PvPRankView _myRankView;
    [SerializeField]
    private tk2dUIScrollableArea _scrollableArea;
    [SerializeField]
    private PvPRankView _prefab;

    private float _ySize;

    private List<PvPRankView> _views = new List<PvPRankView>();

    public void Init()
    {
        // The row height is the y extent of the prefab layout's bounds.
        _ySize = (_prefab.GetComponent<tk2dUILayout>().GetMaxBounds() - _prefab.GetComponent<tk2dUILayout>().GetMinBounds()).y;

        _myRankView.SetMyInfoInFriends();
        AddTotalItems();
    }

    void AddTotalItems()
    {
        PvPFriendRankingData[] rankdatas = LocalDatabase.Shared.GetDefinitions<PvPFriendRankingData>();
        // Starting at _views.Count means calling Init again adds rows only for entries beyond the
        // ones already created.
        for (int i = _views.Count; i < PvPFriendRankingData.Count; i++)
        {
            GameObject go = Instantiate(_prefab.gameObject) as GameObject;
            PvPRankView rankView = go.GetComponent<PvPRankView>();            
            rankView.Init(rankdatas[i]);

            AddItem(i, rankView);
        }

        _scrollableArea.scrollBar.scrollBarLength = _scrollableArea.VisibleAreaLength;
    }
    void AddItem(int index, PvPRankView item)
    {
        item.transform.parent = _scrollableArea.contentContainer.transform;
        // The position is read before the Add below, so row n sits at -n * _ySize. For example,
        // row 2 with a height of 80 sits at y -160.
        item.transform.localPosition = GetNextLocalPosition();

        _views.Add(item);

        // Content length is the number of rows times the row height, plus 20.
        _scrollableArea.ContentLength = _views.Count * _ySize + 20f;

        tk2dUILayout layout = item.GetComponent<tk2dUILayout>();
        _scrollableArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.AddPartyItem(0));
        layout.transform.SetLocalZ(0);
    }
    Vector3 GetNextLocalPosition()
    {
        return new Vector3(0, -_views.Count * _ySize, 0);
    }
}

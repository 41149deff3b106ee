/*
 * Builds the scrollable list of friend requests the player has received, using
 * PlayerInfo.Shared.requestDataList as the data. Row layouts are pooled: SetRequestList detaches
 * every pooled row, then reattaches one row per request, instantiating from the RequestItem prefab
 * only when the pool is short. The list rebuilds on each enable and on Set, and
 * RemoveItem_RequestList lets a row remove itself together with its data. Both paths remeasure the
 * scroll content and refresh the empty-list text and the count badge.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReceiveRequestListManager : MonoBehaviour
{
    [SerializeField] private tk2dUIScrollableArea receiveRequestArea;
    [SerializeField] private tk2dTextMesh textNoRequest;
    public List<RequestItem> receiveRequestList = new List<RequestItem>();
    [SerializeField] private tk2dSprite requestListCnt;
    [SerializeField] private tk2dTextMesh textInvitedCnt;
    /// <summary>
    /// A pool of every row instantiated so far. It only grows, while receiveRequestList holds just
    /// the rows in use.
    /// </summary>
    private List<tk2dUILayout> receiveRequestLayoutList = new List<tk2dUILayout>();

    public void OnEnable()
    {
        Set();
    }

    public void Set()
    {
        SetRequestList();
    }

    public void RemoveItem_RequestList(RequestItem item)
    {
        // The data is also removed from PlayerInfo, so the next rebuild will not recreate this
        // row. The deactivated layout stays in the pool for reuse.
        PlayerInfo.Shared.requestDataList.Remove(item.friendData);
        item.gameObject.SetActive(false);
        receiveRequestList.Remove(item);

        receiveRequestArea.ContentLayoutContainer.RemoveLayout(item.GetComponent<tk2dUILayout>());

        // The content length must be remeasured after the layout change, or the scroll range keeps
        // the removed row's space.
        receiveRequestArea.ContentLength = receiveRequestArea.MeasureContentLength();

        textNoRequest.gameObject.SetActive(PlayerInfo.Shared.requestDataList.Count == 0);
        SetRequestedCnt(PlayerInfo.Shared.requestDataList.Count);
    }
    
    public void SetRequestList()
    {
        for(int k=0;k<receiveRequestLayoutList.Count;k++)
        {
            receiveRequestLayoutList[k].gameObject.SetActive(false);
            receiveRequestArea.ContentLayoutContainer.RemoveLayout(receiveRequestLayoutList[k]);
        }
        receiveRequestList.Clear();

        (receiveRequestArea.ContentLayoutContainer as tk2dUILayoutContainerSizer).spacing = 92f;

        int i = 0;
        foreach (var friend in PlayerInfo.Shared.requestDataList)
        {
            tk2dUILayout layout;
            // Reuses pooled row i when it exists. For example, with 3 pooled rows and 5 requests,
            // rows 0 to 2 are reused and two new rows are instantiated and added to the pool.
            if(receiveRequestLayoutList.Count > i)
            {
                layout = receiveRequestLayoutList[i];
                layout.gameObject.SetActive(true);
            }
            else
            {
                layout = (Instantiate(Resources.Load("UI/Friend/RequestItem")) as GameObject).GetComponent<tk2dUILayout>();
                receiveRequestLayoutList.Add(layout);
            }

            receiveRequestArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
            layout.transform.SetLocalZ(-1f);

            RequestItem item = layout.GetComponent<RequestItem>();
            item.Set(friend, this);
            receiveRequestList.Add(item);
            i++;
        }

        receiveRequestArea.ContentLength = receiveRequestArea.MeasureContentLength();

        textNoRequest.gameObject.SetActive(PlayerInfo.Shared.requestDataList.Count == 0);
        SetRequestedCnt(PlayerInfo.Shared.requestDataList.Count);
    }

    public void SetRequestedCnt(int cnt)
    {
        // The count text is always updated, but the badge is hidden when the count is zero.
        textInvitedCnt.text = cnt.ToString();
        requestListCnt.gameObject.SetActive(cnt > 0);
    }
}

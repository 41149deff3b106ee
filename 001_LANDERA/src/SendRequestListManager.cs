/*
 * Runs the friend panel's two scrollable lists and its nickname search. The sent list mirrors
 * PlayerInfo.Shared.requestFromMeDataList, and the recommend list mirrors
 * PlayerInfo.Shared.recommendList. Both are rebuilt from those shared lists using pools of layout
 * objects that only grow, while the item lists are cleared and refilled on each rebuild. Row
 * removals update the shared lists first, so a later rebuild agrees with what is shown. A search
 * swaps the recommend view for a single result row and leaves the shared recommend data as it is.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SendRequestListManager : MonoBehaviour
{
    [SerializeField]
    private tk2dUIScrollableArea requestArea;

    [SerializeField]
    private tk2dUIScrollableArea recommendArea;

    [SerializeField]
    private tk2dUITextInput searchIDTextInput;

    [SerializeField]
    private tk2dTextMesh textNoRequest;

    [SerializeField]
    private GameObject[] sprArrows;


    public List<SendRequestItem> requestList = new List<SendRequestItem>();
    /// <summary>
    /// Pool of sent-list rows, matched by index to requestFromMeDataList on each rebuild; shown
    /// code never removes entries from it.
    /// </summary>
    List<tk2dUILayout> requestLayoutList = new List<tk2dUILayout>();

    public List<RecommendItem> recommendList = new List<RecommendItem>();
    /// <summary>
    /// Pool of recommend rows; the search result reuses slot 0.
    /// </summary>
    List<tk2dUILayout> recommendLayoutList = new List<tk2dUILayout>();

    /// <summary>
    /// Both lists are rebuilt every time the panel is enabled, so shared data changed elsewhere
    /// appears on reopening.
    /// </summary>
    public void OnEnable()
    {
        Set();

        for (int i = 0; i < sprArrows.Length; i++)
            sprArrows[i].SetActive(TextLocaleDefinition.CurrentType != TextLocalType.JA_JP);
    }

    public void Set()
    {
        SetRequestList();
        SetRecommendList();
        // The placeholder text is taken from the current locale and also written straight into its
        // label.
        searchIDTextInput.emptyDisplayText = TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_SEARCH_FRIEND");
        searchIDTextInput.emptyDisplayLabel.text = searchIDTextInput.emptyDisplayText;
    }

    /// <summary>
    /// Moves the entry's data from the recommend list to the sent list in the shared data and
    /// rebuilds the whole sent list. Only this one recommend row is hidden and detached, and its
    /// layout stays pooled for reuse.
    /// </summary>
    public void RemoveItem_RecommendList(RecommendItem item)
    {
        PlayerInfo.Shared.recommendList.Remove(item.friendData);
        PlayerInfo.Shared.requestFromMeDataList.Add(item.friendData);
        SetRequestList();
        item.gameObject.SetActive(false);
        recommendList.Remove(item);
        recommendArea.ContentLayoutContainer.RemoveLayout(item.GetComponent<tk2dUILayout>());
        // The content length is measured again after each removal so the scroll range shrinks with
        // the content.
        recommendArea.ContentLength = recommendArea.MeasureContentLength();
    }

    public void RemoveItem_RequestList(SendRequestItem item)
    {
        // The data is removed first, so a later SetRequestList will not bring the row back.
        PlayerInfo.Shared.requestFromMeDataList.Remove(item.friendData);
        item.gameObject.SetActive(false);
        requestList.Remove(item);
        requestArea.ContentLayoutContainer.RemoveLayout(item.GetComponent<tk2dUILayout>());
        requestArea.ContentLength = requestArea.MeasureContentLength();
    }

    public void SetRecommendList()
    {
        // Every pooled layout is hidden and detached before refilling, so rows left over from a
        // longer list stay hidden.
        int i = 0;
        for (; i < recommendLayoutList.Count; i++)
        {
            recommendLayoutList[i].gameObject.SetActive(false);
            recommendArea.ContentLayoutContainer.RemoveLayout(recommendLayoutList[i]);
        }
        recommendList.Clear();

        (recommendArea.ContentLayoutContainer as tk2dUILayoutContainerSizer).spacing = 86;
        i = 0;
        foreach (FriendData data in PlayerInfo.Shared.recommendList)
        {
            tk2dUILayout layout;
            // Slot i is reused when the pool has one; otherwise a prefab copy is made and pooled.
            // With 5 pooled rows and 7 entries, 5 are reused and 2 created; with 3 entries, slots
            // 3 and 4 stay hidden.
            if (recommendLayoutList.Count > i)
            {
                layout = recommendLayoutList[i];
                layout.gameObject.SetActive(true);
            }
            else
            {
                layout = ((GameObject)Instantiate(Resources.Load("UI/Friend/RecommendListItem"))).GetComponent<tk2dUILayout>();
                recommendLayoutList.Add(layout);
            }
            
            recommendArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
            layout.transform.SetLocalZ(-1);
            RecommendItem item = layout.GetComponent<RecommendItem>();
            // Passes true here, whereas the search result passes false.
            item.Set(data, this, true);
            recommendList.Add(item);
            i++;
        }

        // ContentLength is set after all rows are added, so the scroll range covers the full list.
        recommendArea.ContentLength = recommendArea.MeasureContentLength();
    }
    
    public void SetRequestList()
    {
        int i = 0;
        for (; i < requestLayoutList.Count; i++)
        {
            requestLayoutList[i].gameObject.SetActive(false);
            requestArea.ContentLayoutContainer.RemoveLayout(requestLayoutList[i]);
        }
        requestList.Clear();

        (requestArea.ContentLayoutContainer as tk2dUILayoutContainerSizer).spacing = 86;
        i = 0;
        foreach (FriendData data in PlayerInfo.Shared.requestFromMeDataList)
        {
            tk2dUILayout layout;
            if (requestLayoutList.Count > i)
            {
                layout = requestLayoutList[i];
                layout.gameObject.SetActive(true);
            }
            else
            {
                // Uses the same pooling as the recommend list, with the sent-request prefab.
                layout = ((GameObject)Instantiate(Resources.Load("UI/Friend/SendRequestItem"))).GetComponent<tk2dUILayout>();
                requestLayoutList.Add(layout);
            }
            
            requestArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
            layout.transform.SetLocalZ(-1);
            SendRequestItem item = layout.GetComponent<SendRequestItem>();
            item.Set(data, this);
            requestList.Add(item);
            i++;
        }

        requestArea.ContentLength = requestArea.MeasureContentLength();

        // The empty-list message shows only when no request has been sent.
        textNoRequest.gameObject.SetActive(PlayerInfo.Shared.requestFromMeDataList.Count == 0);
    }
 


    void tk2dEvent_Search()
    {
        // A search for one's own nickname is refused before the empty check and before any network
        // call.
        if (searchIDTextInput.Text == PlayerInfo.Shared.NickName)
        {
            ServerError.CreateErrorPopup(
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SEARCH_SELF_TITLE"), //"자기 자신 검색",
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SEARCH_SELF_DESC"), //"자기 자신을 검색할 수 없습니다."
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), //"확인",
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")//"취소",
                    );

            return;
        }
        // An empty or null input shows a prompt instead of sending a request.
        if (string.IsNullOrEmpty(searchIDTextInput.Text))
        {
            ServerError.CreateErrorPopup(
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_SEARCH_NO_BLANK_TITLE"), //"친구 검색",
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_SEARCH_NO_BLANK_DESC"), //"닉네임을 입력해주세요."
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), //"확인",
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")//"취소",
                    );
            return;
        }

        Hashtable htParam = NetHelper.PlayerIdParam;
        htParam.Add("name", searchIDTextInput.Text);

        NetCommunicator
            .NewRequest(
                "search_player",
                htParam,
                "friendsearch",
                null,
                new NetCommunicator.ResponseDelegate(OnResponseSearch)
            )
            .Call(true);
    }

    void OnResponseSearch(NetCommunicator.Response res)
    {
        // A failed response changes nothing and shows nothing.
        if (res.IsSucceed == false)
            return;

        // A missing player key reads as null from the Hashtable, so the view stays as it was and
        // no popup appears. If the entry is present but ParseRemote returns null, the not-found
        // popup is shown.
        if (res.JsonHash["player"] != null)
        {
            FriendData player = FriendData.ParseRemote(res.JsonHash["player"] as Hashtable);
            if (player == null)
            {
                ServerError.CreateErrorPopup(
                            TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SEARCH_NOT_EXISTS_TITLE"), //"미존재",
                            TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SEARCH_NOT_EXISTS_DESC"), //"찾는 아이디가 없습니다."
                            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), //"확인",
                            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")//"취소",
                        );
                return;
            }

            // The search result replaces the whole recommend view: all pooled rows are hidden and
            // detached, and only slot 0 is reused or created for the single match.
            int i = 0;
            for (; i < recommendLayoutList.Count; i++)
            {
                recommendLayoutList[i].gameObject.SetActive(false);
                recommendArea.ContentLayoutContainer.RemoveLayout(recommendLayoutList[i]);
            }
            recommendList.Clear();

            i = 0;
            tk2dUILayout layout;
            if (recommendLayoutList.Count > i)
            {
                layout = recommendLayoutList[i];
                layout.gameObject.SetActive(true);
            }
            else
            {
                layout = ((GameObject)Instantiate(Resources.Load("UI/Friend/RecommendListItem"))).GetComponent<tk2dUILayout>();
                recommendLayoutList.Add(layout);
            }

            recommendArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
            layout.transform.SetLocalZ(-1);
            RecommendItem item = layout.GetComponent<RecommendItem>();
            // Passes false where SetRecommendList passes true.
            item.Set(player, this, false);
            recommendList.Add(item);

            // PlayerInfo.Shared.recommendList is left unchanged, so the next Set or OnEnable
            // brings the recommendations back.
            recommendArea.ContentLength = recommendArea.MeasureContentLength();
        }

    }
}

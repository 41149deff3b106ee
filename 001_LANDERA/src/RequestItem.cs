/*
 * One row of the received friend-request list. Set fills the face, grade, level, class, name,
 * last-login and VIP fields from a FriendData and remembers the owning list manager. Deny and
 * Accept both send process_friendrequest with the displayed sender name and an accept flag. Accept
 * first refuses when the friend limit is reached, and it also fires a full friend-list request. On
 * success, or on one specific server error, OnResponse removes this row through the manager,
 * refreshes LocalNewController and sends an analytics event.
 */
using UnityEngine;
using System.Collections;
using System;

//마을 미니팝업 중 하나 > 신청목록 > 신청목록 각 칸에 생성됨. > 친구 수락 또는 거부
public class RequestItem : MonoBehaviour {

    public FriendData friendData;

    [SerializeField]
    private ReceiveRequestListManager manager;
    [SerializeField]
    private SimpleUnitinfo unitInfo;
    [SerializeField]
    private DynamicText txtUserID;
    [SerializeField]
    private tk2dTextMesh txtUserLoginTime;

    /// VIP 표시
    [SerializeField]
    private GameObject goVip;
    [SerializeField]
    private tk2dTextMesh txtVipLevel;

    public void Set(FriendData data, ReceiveRequestListManager parent)
    {
        friendData = data;
        manager = parent;
        unitInfo.Set(data.LeaderUnit.GetUnitFaceTexture(), data.LeaderUnit.character.grade.ToString(), data.LeaderUnit.PlayerUnitExData.level.ToString(), data.LeaderUnit.character.battleClass.unitClassType);
        txtUserID.Text = data.ID;
        // Any DateTime above zero fills the template, for example with 3. Zero or less uses the
        // today text.
        if (data.DateTime > 0)
            txtUserLoginTime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY"), data.DateTime);//"{0}일 전 접속"
        else
            txtUserLoginTime.text= TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY_TODAY");//"오늘 접속"

        /// VIP표시
        if (GlobalSettingData.Shared.IsVIPOn == true)
        {
            goVip.SetActive(true);
            txtVipLevel.text = data.VipLevel.ToString();

            // Places the badge 12 pixels past the end of the rendered name; a name at x = 20 that
            // is 90 pixels wide puts the badge at x = 122.
            goVip.transform.SetLocalX(txtUserID.transform.localPosition.x + txtUserID.SysFontText.TextWidthPixels + 12);
        }
        else
        {
            goVip.SetActive(false);
        }
    }

    /// <summary>
    /// 친구 신청 거부
    /// </summary>
    void tk2dEvent_Deny()
    {
        Hashtable htParam = NetHelper.PlayerIdParam;
        // The name comes from the label that Set filled with data.ID.
        htParam.Add("sendername", txtUserID.Text);
        htParam.Add("accept", false);
        NetCommunicator
            .NewRequest(
                "process_friendrequest",
                htParam,
                "frienddeny",
                null,
                new NetCommunicator.ResponseDelegate(OnResponse)
            )
            .Call(true);
    }

    /// <summary>
    /// 친구 신청 승낙
    /// </summary>
    void tk2dEvent_Accept()
    {
        // Accept stops before any request when the friend list is full; Deny has no such check.
        if (CheckError())
            return;

        Hashtable htParam = NetHelper.PlayerIdParam;
        htParam.Add("sendername", txtUserID.Text);
        htParam.Add("accept", true);
        NetCommunicator
            .NewRequest(
                "process_friendrequest",
                htParam,
                "friendaccept",
                null,
                new NetCommunicator.ResponseDelegate(OnResponse)
            )
            .Call(true);

        // This is sent right after the accept request, without waiting for that reply and with no
        // response handler.
        Hashtable htListAllParam = NetHelper.PlayerIdParam;
        NetCommunicator
            .NewRequest(
                "get_playerfriendall",
                htListAllParam,
                "friendlistall",
                null,
                null
                )
            .Call(true);

    }

    /// <summary>
    /// 수락시 친구 수 확인.
    /// </summary>
    bool CheckError()
    {
        // The list counts as full when the number of non-NPC friends is at or above FriendLimit;
        // for example, 30 friends against a limit of 30 blocks the accept.
        if (PlayerInfo.Shared.NotNPCFriendCount >= GlobalSettingData.Shared.FriendLimit)
        {
            ServerError.CreateErrorPopup(
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_FULL_TITLE"), //"친구 가득 참",
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_FULL_DESC"), //"친구가 가득 찼습니다."
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), //"확인",
                        TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")//"취소",
                    );
            return true;
        }

        return false;
    }

    void OnResponse(NetCommunicator.Response res)
    {
        if (res.IsSucceed == false)
        {
            // The error field may arrive as an object or as a list, and GetAnyHashtable turns
            // either form into one Hashtable.
            Hashtable errorHash = GetAnyHashtable(res.JsonHash["error"]);
            if (errorHash != null)
                if (errorHash.ContainsKey("id"))
                    switch (errorHash["id"] as string)
                    {
#region ERROR__FRIEND_THEIR_FRIENDS_FULL
                        // This error is handled like a success, so the row still leaves the list.
                        // Any other error returns and leaves the row in place.
                        case "ERROR_FRIEND_THEIR_FRIENDS_FULL":
                            manager.RemoveItem_RequestList(this);
                            LocalNewController.Shared.Refresh();
                            EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Friend_Allow, EventAnalysisManager.EPARAM_TYPE.Friend);
                            return;
#endregion
                    }
            return;
        }
        // On success, for deny as well as accept, the row is removed via the manager,
        // LocalNewController is refreshed and the Friend_Allow event is sent.
        manager.RemoveItem_RequestList(this);
        LocalNewController.Shared.Refresh();
        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Friend_Allow, EventAnalysisManager.EPARAM_TYPE.Friend);
    }

    Hashtable GetAnyHashtable(object o)
    {
        if (o is Hashtable)
        { 
            return o as Hashtable;
        }
        else if (o is ArrayList)
        {
            // Only the first element of a list is read, so the list is expected to hold at least
            // one entry; any other type yields null.
            return (o as ArrayList)[0] as Hashtable;
        }
        return null;
    }

}

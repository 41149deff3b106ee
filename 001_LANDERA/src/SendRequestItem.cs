/*
 * One row of the sent friend-request list. Set fills the row from a FriendData and moves the name
 * and last-login labels depending on whether the VIP badge shows. Deny withdraws the request
 * through delete_request_from_me. On success, the manager drops the row and LocalNewController is
 * refreshed.
 */
using UnityEngine;
using System.Collections;
using System;

//마을 미니팝업 중 하나 > 신청목록 > 신청 보낸 목록, 신청 받은 목록 각 칸에 생성됨.
public class SendRequestItem : MonoBehaviour {

	public FriendData friendData;

    [SerializeField]
    private SendRequestListManager manager;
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

    public void Set(FriendData data, SendRequestListManager parent)
    {
        friendData = data;
        manager = parent;
        unitInfo.Set(data.LeaderUnit.GetUnitFaceTexture(), data.LeaderUnit.character.grade.ToString(), data.LeaderUnit.PlayerUnitExData.level.ToString(), data.LeaderUnit.character.battleClass.unitClassType);
        txtUserID.Text = data.ID;
        // The same rule applies as in the received list: a value above zero fills the template,
        // otherwise the today text is used.
        if (data.DateTime > 0)
            txtUserLoginTime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY"), data.DateTime);//"{0}일 전 접속"
        else
            txtUserLoginTime.text= TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY_TODAY");//"오늘 접속"

        /// VIP표시
        if (GlobalSettingData.Shared.IsVIPOn == true)
        {
            goVip.SetActive(true);
            txtVipLevel.text = data.VipLevel.ToString();

            // With the badge shown, both labels sit lower: the name at -1 and the login time at
            // -22, compared with 12 and -13 without it.
            txtUserID.transform.SetLocalY(-1);
            txtUserLoginTime.transform.SetLocalY(-22);
        }
        else
        {
            goVip.SetActive(false);

            txtUserID.transform.SetLocalY(12);
            txtUserLoginTime.transform.SetLocalY(-13);
        }
    }

    void tk2dEvent_Deny()
    {
        Hashtable htParam = NetHelper.PlayerIdParam;
        // The request is identified by the displayed name, which Set filled from data.ID.
        htParam.Add("requestedname", txtUserID.Text);
        NetCommunicator
            .NewRequest(
                "delete_request_from_me",
                htParam,
                "frienddeny",
                null,
                new NetCommunicator.ResponseDelegate(OnResponse)
            )
            .Call(true);
    }

    void OnResponse(NetCommunicator.Response res)
    {
        // On failure nothing changes, and the row stays in the list.
        if (res.IsSucceed == false)
            return;

        manager.RemoveItem_RequestList(this);
        LocalNewController.Shared.Refresh();
    }
}

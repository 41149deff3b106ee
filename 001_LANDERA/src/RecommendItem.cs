/*
 * One row showing a player who can be sent a friend request. Set fills it from a FriendData and
 * stores the owning SendRequestListManager, and the send button posts a friend request for that
 * user. On a successful response, the row asks its manager to remove it and logs an analytics
 * event chosen by the isRecommend flag passed to Set. Set must run before the button is used,
 * since both the request name and the manager come from it.
 */
using UnityEngine;

public class RecommendItem : MonoBehaviour
{
    public FriendData friendData;
    [SerializeField] private SendRequestListManager manager;
    [SerializeField] private SimpleUnitinfo unitInfo;
    [SerializeField] private DynamicText txtUserID;
    [SerializeField] private tk2dTextMesh txtUserLoginTime;

    [SerializeField] private GameObject goVip;
    [SerializeField] private tk2dTextMesh txtVipLevel;

    private bool _isRecommend;

    public void Set(FriendData data, SendRequestListManager parent, bool isRecommend)
    {
        _isRecommend = isRecommend;
        manager = parent;
        friendData = data;
        // Face, grade, level and class all come from the leader unit, so data.LeaderUnit must be
        // non-null.
        unitInfo.Set(data.LeaderUnit.GetUnitFaceTexture(), data.LeaderUnit.character.grade.ToString(), data.LeaderUnit.PlayerUnitExData.level.ToString(), data.LeaderUnit.character.battleClass.unitClassType);
        txtUserID.Text = data.ID;

        // A positive DateTime is inserted into the last-play text; zero or less shows the
        // played-today text instead.
        if (data.DateTime > 0)
        {
            txtUserLoginTime.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY"), data.DateTime);
        }
        else
        {
            txtUserLoginTime.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_LAST_PLAY_TODAY");
        }

        // With VIP shown, the ID and login text sit at Y -1 and -16; without it they sit at Y 11
        // and -5.
        if (GlobalSettingData.Shared.IsVIPOn)
        {
            goVip.SetActive(true);
            txtVipLevel.text = data.VipLevel.ToString();

            txtUserID.transform.SetLocalY(-1);
            txtUserLoginTime.transform.SetLocalY(-16);
        }
        else
        {
            goVip.SetActive(false);

            txtUserID.transform.SetLocalY(11);
            txtUserLoginTime.transform.SetLocalY(-5);
        }
    }


    #region tk2dEvent
    void tk2dEvent_SendRequest()
    {
        // Stops before any request is sent when the friend list is full.
        if (CheckError()) return;
                
        var sendParam = NetHelper.PlayerIdParam;
        // The user is named by the displayed ID text, which Set filled from data.ID.
        sendParam.Add("requestedname", txtUserID.Text);
        NetCommunicator.NewRequest("send_friendrequest", sendParam, "friendRequest", null, OnResponse).Call(true);

        //친구요청창 친구요청 체크
        EventAnalysisManager.Inst.checkCgpReward("friends_add", 1);       
    }
    
    void OnResponse(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            // The row leaves its manager's list only on success; a failed response leaves it in
            // place, so it can be sent again.
            manager.RemoveItem_RecommendList(this);

            if (_isRecommend)
            {
                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Friend_Request_R, EventAnalysisManager.EPARAM_TYPE.Friend);
            }
            else
            {
                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Friend_Request_S, EventAnalysisManager.EPARAM_TYPE.Friend);
            }
        }
    }
    #endregion 
    #region handle errors
    private bool CheckError()
    {
        // NPC friends are not counted, and reaching FriendLimit exactly already blocks the
        // request: with a limit of 50, the 50th friend blocks it.
        if (PlayerInfo.Shared.NotNPCFriendCount >= GlobalSettingData.Shared.FriendLimit)
        {
            ServerError.CreateErrorPopup(
                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_FULL_TITLE"),
                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_FRIEND_FULL_DESC"),
                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
                   TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                   SimpleMessageBoxPopup.Style.ERROR,
                   ServerError.ErrorHandler.None,
                   ServerError.ErrorHandler.None
                   );
            return true;
        }        
        return false;
    }
    #endregion
}

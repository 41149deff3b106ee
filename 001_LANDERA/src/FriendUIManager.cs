/*
 * Drives the friends popup. On Start it logs entry events, optionally fetches the Facebook friend
 * list first, and then sends the server requests that fill the friend, request, Facebook friend
 * and invitation tabs. Response callbacks hand the results to the child managers: the send and
 * receive request lists, the Facebook friend list and InviteManager. Awake subscribes to
 * PlayerInfo's friend-list-changed event, and OnDestroy removes the handler so it is not called
 * after the popup is gone. While the Facebook fetch is pending, _isFBNetworking makes Exit do
 * nothing, so the popup cannot close before that callback runs.
 */
using UnityEngine;
using WELROFEN;
using System.Collections;

public class FriendUIManager : Popup
{
    [SerializeField] private SendRequestListManager sendRequestManager;
    [SerializeField] private ReceiveRequestListManager receiveRequestManager;
    [SerializeField] private FriendListManager friendListManager;
    [SerializeField] private GameObject invitetab;
    [SerializeField] private InviteManager InviteManager;
    
    [SerializeField] private FriendListManager_fb friendListManager_fb;
    public tk2dUIToggleButtonGroup toggleGroup;
    
    public void Awake()
    {
        PlayerInfo.Shared.OnChangedFriendList += OnFriendListChanged;
    }

    public void OnDestroy()
    {
        PlayerInfo.Shared.OnChangedFriendList -= OnFriendListChanged;
    }

    void Start()
    {
        // The invite tab is shown only when the config enables friend recommendation.
        invitetab.SetActive(Config.IsRecommendFriend);
        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Friend_Enter, EventAnalysisManager.EPARAM_TYPE.Friend);

        EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 2);
        
        if (LCFacebook.isLogin) 
        {
            // Set before the loading counter is raised, and cleared only inside the callback after
            // GetFriendList has been sent.
            _isFBNetworking = true;
            ShotLoading.Shared.Increase();
            
            // GetFriendList runs in the callback whatever isSuccess is, so the server lists still
            // load when the Facebook fetch fails.
            LCFacebook.GetAllFriendList((isSuccess, fbResult, userList) =>
            {
                ShotLoading.Shared.Decrease();

                GetFriendList();

                _isFBNetworking = false;
            });
        }
        else
        {
            GetFriendList();
        }
    }
    
    /// <summary>
    /// True while the Facebook friend fetch started in Start is outstanding; Exit checks it.
    /// </summary>
    private bool _isFBNetworking = false;
    public override void Init()
    {
    }

    public override void Exit()
    {
        // An exit pressed during the fetch is dropped, not queued, so the user must press exit
        // again after the fetch finishes.
        if (_isFBNetworking)
            return;
        
        PlayerInfoBar.Shared.UpdateSimplePlayerInfo();
        PopupUIManager.Shared.ListPop(this, true);
    }
    #region tk2dEvent

    void tk2dEvent_Exit()
    {
        Exit();
    }
    #endregion

    /// <summary>
    /// Runs on each PlayerInfo friend-list change and rebuilds only the server friend list, not the
    /// Facebook one.
    /// </summary>
    void OnFriendListChanged()
    {   
        friendListManager.Set();
        ToastAnalyticsManager.Shared.traceFriendCount(PlayerInfo.Shared.NotNPCFriendCount);
    }

    void OnResponseFriendAll_fb(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            var json = res.JsonHash;
            // The friends are parsed into PlayerInfo first, because the Facebook list manager and
            // the friend count are then read from there.
            PlayerInfo.ParseFriendList_fb(json["playerfriends_fb"]);
            friendListManager_fb.Set();
            ToastAnalyticsManager.Shared.traceFriendCount(PlayerInfo.Shared.NotNPCFriendCount);
        }
    }
    void OnResponseRequestList(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            sendRequestManager.Set();
			receiveRequestManager.Set();
			LocalNewController.Shared.Refresh();
			// The received-request badge uses PlayerInfo.requestDataList after the request lists
			// have been rebuilt.
			receiveRequestManager.SetRequestedCnt(PlayerInfo.Shared.requestDataList.Count);
        }
    }
    void OnResponseRecommendList(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            var json = res.JsonHash;
            var mycode = string.Empty;
            int invitedcnt = 0;
            // These defaults assume the player has already used a code. A response without
            // playerinvitation or is_using_code therefore leaves the code input locked.
            bool alreadyinvited = true;
            if (json.Contains("playerinvitation"))
            {
                var invit_hash = json["playerinvitation"] as Hashtable;
                if (invit_hash.Contains("invitation_code"))
                {
                    mycode = (string)invit_hash["invitation_code"];
                }
                if (invit_hash.Contains("count"))
                {
                    // The count must arrive boxed as a float: it is unboxed to float and then
                    // truncated, so 3.0 becomes 3. Casting the boxed value straight to int would
                    // throw.
                    invitedcnt = (int)(float)invit_hash["count"];
                }
                if (invit_hash.Contains("is_using_code"))
                {
                    alreadyinvited = (bool)invit_hash["is_using_code"];
                }
            }
            InviteManager.Set(mycode, invitedcnt, alreadyinvited);
        }
    }

    void GetFriendList()
    {
        // The requests are sent one after another without waiting for each other. Each one passes
        // its own callback, or null where nothing runs on the response.
        NetCommunicator.NewRequest("get_playerfriendall", NetHelper.PlayerIdParam, "friendlistall", null, null).Call(true);
        NetCommunicator.NewRequest("get_playerfriendrequest", NetHelper.PlayerIdParam, "requestlist", null, OnResponseRequestList).Call(true);

        // Facebook friends are requested only when the player belongs to neither NHNCN country
        // group. The current Facebook ID list is sent as an ArrayList.
        if (!PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN) &&
            !PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN2))
        {
            var sendParam = NetHelper.PlayerIdParam;
            sendParam.Add("fb_list", new ArrayList(LCFacebook.IdList));
            NetCommunicator.NewRequest("get_playerfriendall_fb", sendParam, "friendlistall", null, OnResponseFriendAll_fb).Call(true);//facebook friend service
        }

        NetCommunicator.NewRequest("recommend_friends", NetHelper.PlayerIdParam, "fbfriendlist", null, null).Call(true);
        NetCommunicator.NewRequest("get_playerinvitation", NetHelper.PlayerIdParam, "request invitation", null, OnResponseRecommendList).Call(true);
    }    

    #region hanlde errors
    /// <summary>
    /// Shows a confirm-style popup for a wrong recommendation code. Both handlers are
    /// ErrorHandler.None, so closing it triggers nothing further.
    /// </summary>
    public void BlockCbt()
    {
        ServerError.CreateErrorPopup(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_RECOMMEND_WRONG_CODE"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_RECOMMEND_WRONG_CODE_DESC"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
            SimpleMessageBoxPopup.Style.CONFIRM,
            ServerError.ErrorHandler.None,
            ServerError.ErrorHandler.None
            );
    }
    #endregion
}

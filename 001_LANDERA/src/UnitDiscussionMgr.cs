/*
 * Keeps the client-side state of a per-unit discussion board: a top-liked list, the player's own
 * new posts, a latest-first list paged from the server, and a locally generated popularity list.
 * It lives on a GameObject kept across scene loads, created on first access to Shared. Init must
 * set the unit id before paging. Likes change local counts at once and are queued; Update sends
 * them in batches of up to ten once a five-second wait runs out. Posting allows one post per ten
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitDiscussionMgr : MonoBehaviour {
    enum DELAY_TYPE {
        POST,
        DDABONG,
    }

    public const int _kREQUIRED_LEVEL = 7;
    const float _kDELAY_SEC_POST = 10f;
    const float _kDELAY_SEC_DDABONG = 5f;
    const int _kMAX_DDABONG_CNT_PER_CALL = 10;
    public const int _kMAX_TOP_SHOWING_LIST_CNT = 3; // 받아오는 인기순 파트 갯수에 하드코딩이 들어가지 않도록 주의
    public const int _kREQUEST_FAST_TRUE_LIST_CNT_PER_CALL = 30;
    public const int _kREQUEST_FAST_FALSE_LIST_CNT_PER_CALL = 10;

    public const int _kMAX_LATEST_CACHE_CNT = 100;
    public const int _kMAX_FAVORITE_CACHE_CNT = 100;

    public VoidDelegate onListChanged;
    public VoidDelegate onLikeCntChanged;
    public ListDelegate<UnitDiscussionDefinition> onListAdded;

    /// <summary>
    /// The post timer starts at 0, so the first post is allowed at once. The like timer starts
    /// full, so the first batch waits five seconds of pending time.
    /// </summary>
    float _delayPost = 0f;
    float _delayDDabong = _kDELAY_SEC_DDABONG;

    string _currCharID;
    OrderedList<UnitDiscussionDefinition> _listTopShowing = new OrderedList<UnitDiscussionDefinition>();
    List<UnitDiscussionDefinition> _listMyPostFake = new List<UnitDiscussionDefinition>();
    List<UnitDiscussionDefinition> _listByLatest = new List<UnitDiscussionDefinition>();        // 우선순위: #최신
    OrderedList<UnitDiscussionDefinition> _orderedListByPopularity = new OrderedList<UnitDiscussionDefinition>();  // 우선순위: #인기.최신

    /// <summary>
    /// FIFO of post ids liked locally but not yet sent. The same id can appear more than once.
    /// </summary>
    Queue<string> _pendingLikeDefinitionIDs = new Queue<string>();

    #region Singleton
    public UnitDiscussionMgr() {
    }
    
    static UnitDiscussionMgr _shared = null;
    public static UnitDiscussionMgr Shared {
        get {
            // The first access creates the GameObject and component. Awake then keeps it across
            // scene loads.
            if (_shared == null) {
                GameObject obj = new GameObject("UnitDiscussionMgr");
                _shared = obj.AddComponent<UnitDiscussionMgr>();
            }
            return _shared;
        }
    }

    void Awake() {
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy() {
        // Clearing the reference lets the next Shared access build a fresh instance with empty
        // lists and queue.
        _shared = null;
    }

#endregion

#region Functions:Update
    public void Update() {
        UpdateDelayTimes(Time.deltaTime);

        // UpdateDelayTimes clamps the timer to exactly 0, so the equality test works. The timer
        // only runs while likes are pending, so no empty request is sent. After each flush the
        // wait restarts. For example, 23 queued ids go out as 10, then 10 five seconds later, then
        // 3.
        if (_delayDDabong == 0) {
            SendLike(_kMAX_DDABONG_CNT_PER_CALL);
            _delayDDabong = _kDELAY_SEC_DDABONG;
        }
    }

    void UpdateDelayTimes(float deltaTime) {
        // The post cooldown counts down every frame and stops at 0.
        if (_delayPost > 0) {
            _delayPost -= deltaTime;
            if (_delayPost < 0) {
                _delayPost = 0;
            }
        }

        // The like timer only advances while ids are queued.
        if (_pendingLikeDefinitionIDs.Count > 0 && _delayDDabong > 0) {
            _delayDDabong -= deltaTime;
            if (_delayDDabong < 0) {
                _delayDDabong = 0;
            }
        }
    }
#endregion

#region Functions:Getter/Setter
    public OrderedList<UnitDiscussionDefinition> ListTopShowing {
        get { return _listTopShowing; }
    }

    public List<UnitDiscussionDefinition> ListMyPostFake {
        get { return _listMyPostFake; }
    }

    public List<UnitDiscussionDefinition> ListByLatest {
        get { return _listByLatest; }
    }

    public OrderedList<UnitDiscussionDefinition> OrderedListByPopularity {
        get { return _orderedListByPopularity; }
    }
#endregion
    
#region Functions:BoardMenu
    /// <summary>
    /// Sets the unit id used by paging and posting, and empties all four lists. It does not touch
    /// the pending like queue, so likes queued for an earlier unit are still sent.
    /// </summary>
    public void Init(string charID) {
        _currCharID = charID;
        
        _listTopShowing.ClearAll();
        _listMyPostFake.Clear();
        _listByLatest.Clear();
        _orderedListByPopularity.ClearAll();
    }

    /// <summary>
    /// With fast true, it loads the first page: it replaces the top and latest lists and fires
    /// onListChanged. With fast false, it pages onward using the last latest entry's timestamp as
    /// the cursor. It appends the results and fires onListAdded with only the new entries.
    /// </summary>
    public void GetNextPageByLatest(bool fast=false) {
        Hashtable param = NetHelper.PlayerIdParam;
        param.Add("charid", _currCharID);
        param.Add("fast", fast);
        if (!fast) {
            // With an empty latest list this index is -1 and throws, so a fast call must come
            // first.
            param.Add("cursor", _listByLatest[_listByLatest.Count - 1].CreatedTimestamp);
            // The page size reuses the like batch constant, 10.
            param.Add("limit", _kMAX_DDABONG_CNT_PER_CALL);
        }

        NetCommunicator.NewRequest("get_posts_orderby_time", param, "GetPostsOrderbyTime", null, (NetCommunicator.Response res) => {
            if (res.IsSucceed == true) {
                ArrayList resultArray = null;
                int count = 0;

                // 인기
                if (fast) {
                    _listTopShowing.ClearAll();

                    resultArray = res.JsonHash["posts_top_like"] as ArrayList;
                    // At most three top posts are kept even if the server returns more. Each is
                    // keyed by its like count.
                    count = Mathf.Min(resultArray.Count, _kMAX_TOP_SHOWING_LIST_CNT);

                    for (int i = 0; i < count; i++) {
                        UnitDiscussionDefinition def = UnitDiscussionDefinition.Parse(resultArray[i] as Hashtable);
                        // Parse never sets IsBest, so it is set here for the top entries.
                        def.IsBest = true;
                        _listTopShowing.Add(def.DDabongCnt, def);
                    }
                }

                // 최신
                if (fast) {
                    _listByLatest.Clear();
                }
                resultArray = res.JsonHash["posts_orderby_time"] as ArrayList;
                count = resultArray.Count;
                // tmpCnt marks where the new entries start. With 30 existing and 10 received,
                // listAppend takes indices 30 to 39.
                int tmpCnt = _listByLatest.Count;
                for (int i = 0; i < count; i++) {
                    UnitDiscussionDefinition def = UnitDiscussionDefinition.Parse(resultArray[i] as Hashtable);
                    _listByLatest.Add(def);
                }

                if (fast) {
                    if (onListChanged != null) {
                        onListChanged.Invoke();
                    }
                }
                else {
                    List<UnitDiscussionDefinition> listAppend = new List<UnitDiscussionDefinition>();
                    for (int i = 0; i < count; i++) {
                        listAppend.Add(_listByLatest[tmpCnt + i]);
                    }
                    if (onListAdded != null) {
                        onListAdded.Invoke(listAppend);
                    }
                }
            }
        }).Call(true);
    }

    /// <summary>
    /// Sends no request. It generates ten placeholder posts with random like counts from 0 to 9998,
    /// keyed by like count. IDs are "0" to "9" on every call. Levels continue from the current
    /// count, so after 10 entries the new ones get levels 11 to 20.
    /// </summary>
    public void GetNextPageByPopularity(bool fast = false) {
        // 중요: 실제 서버에 요청하지않고, 인기.최신순 리스트를 구함
        UnitDiscussionDefinition def = null;
        int count = _orderedListByPopularity.Count;

        for (int i = 0; i < _kMAX_DDABONG_CNT_PER_CALL; i++) {
            def = new UnitDiscussionDefinition();
            def.ID = i.ToString();
            def.Name = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PARTY_BUTTON_LEADER");
            def.Level = count + i + 1;
            def.DDabongCnt = Random.Range(0, 9999);
            string str = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_ERROR_TITLE_UNSUITABLE");
            // The bound is read again each pass and Count grows inside the outer loop. On an empty
            // list, the first generated body has one copy of the text and the second has two.
            for (int ii = 0; ii < _orderedListByPopularity.Count + 1; ii++) {
                def.TxtBody += str;
            }

            _orderedListByPopularity.Add(def.DDabongCnt, def);
        }

        if (onListChanged != null) {
            onListChanged.Invoke();
        }
    }
#endregion

#region Functions:UserAction
    /// <summary>
    /// Bumps the like count and marks as liked the first match in the top, latest and popularity
    /// lists, but not in the player's own posts. The callback fires only if a match was found. The
    /// id is queued either way.
    /// </summary>
    public void Like(string definitionID) {
        bool isValid = false;

        // 인기
        for (int i = 0; i < _listTopShowing.Count; i++) {
            if (_listTopShowing[i].ID == definitionID) {
                _listTopShowing[i].DDabongCnt++;
                _listTopShowing[i].IsRecommend = true;
                isValid = true;
                break;
            }
        }

        // 최신
        for (int i = 0; i < _listByLatest.Count; i++) {
            if (_listByLatest[i].ID == definitionID) {
                _listByLatest[i].DDabongCnt++;
                _listByLatest[i].IsRecommend = true;
                isValid = true;
                break;
            }
        }

        // 인기.최신
        for (int i = 0; i < _orderedListByPopularity.Count; i++) {
            if (_orderedListByPopularity[i].ID == definitionID) {
                _orderedListByPopularity[i].DDabongCnt++;
                _orderedListByPopularity[i].IsRecommend = true;
                isValid = true;
                break;
            }
        }

        if (isValid == true && onLikeCntChanged != null) {
            onLikeCntChanged.Invoke();
        }

        _pendingLikeDefinitionIDs.Enqueue(definitionID);
        // While fewer than ten ids wait, each like restarts the five-second wait. Once ten or more
        // are queued the timer keeps running, so a full batch goes out within five seconds.
        if (_pendingLikeDefinitionIDs.Count < _kMAX_DDABONG_CNT_PER_CALL) {
            _delayDDabong = _kDELAY_SEC_DDABONG;
        }
    }

    void SendLike(int count) {
        Hashtable param = NetHelper.PlayerIdParam;

        ArrayList params_slot = new ArrayList();
        // Takes at most count ids, oldest first; the rest wait for the next cycle. Ids leave the
        // queue before the request is made, and the request has no response handler.
        int sendCount = Mathf.Min(_pendingLikeDefinitionIDs.Count, count);
        for (int i = 0; i < sendCount; i++) {
            string postID = _pendingLikeDefinitionIDs.Dequeue();
            params_slot.Add(postID);
        }
        param.Add("post_id_list", params_slot);

        NetCommunicator.NewRequest("post_like", param, "PostLike", null, null).Call(false);
    }

    public bool SendPostPublish(string text) {
        // Returns false without a request while the ten-second cooldown runs.
        if (_delayPost > 0) {
            return false;
        }

        Hashtable param = NetHelper.PlayerIdParam;
        Hashtable prm = new Hashtable();
        prm.Add("content", text);
        prm.Add("char_id", _currCharID);
        param.Add("post", prm);

        NetCommunicator.NewRequest("post_publish", param, "PostPublish", null, (NetCommunicator.Response res) => {
            if (res.IsSucceed == true) {
                // On success, a local entry is built from the returned post_id and the player's
                // own name and level. It is stored only in _listMyPostFake, not in the latest
                // list.
                UnitDiscussionDefinition def = new UnitDiscussionDefinition();
                def.ID = res.JsonHash["post_id"] as string;
                def.CreatedTimestamp = KyUtil.DateTimeToUnixTimeStamp(System.DateTime.UtcNow).ToString();
                def.Name = PlayerInfo.Shared.NickName;
                def.Level = PlayerInfo.Shared.Level;
                def.DDabongCnt = 0;
                def.IsMine = true;
                def.TxtBody = text;

                _listMyPostFake.Add(def);

                if (onListChanged != null) {
                    onListChanged.Invoke();
                }
            }
        }).Call(true);

        // The cooldown starts when the request is sent, not on success, so a failed post still
        // blocks the next one for ten seconds.
        _delayPost = _kDELAY_SEC_POST;
        return true;
    }

    public void Delete(string definitionID) {
        Hashtable param = NetHelper.PlayerIdParam;
        param.Add("postid", definitionID);

        // Entries are removed only after the server reports success, taking the first match in
        // each of the four lists.
        NetCommunicator.NewRequest("post_delete", param, "PostDelete", null, (NetCommunicator.Response res) => {
            if (res.IsSucceed == true) {
                // 인기
                for (int i = 0; i < _listTopShowing.Count; i++) {
                    if (_listTopShowing[i].ID == definitionID) {
                        _listTopShowing.RemoveAt(i);
                        break;
                    }
                }

                // 내가 쓴 글
                for (int i = 0; i < _listMyPostFake.Count; i++) {
                    if (_listMyPostFake[i].ID == definitionID) {
                        _listMyPostFake.RemoveAt(i);
                        break;
                    }
                }

                // 최신
                for (int i = 0; i < _listByLatest.Count; i++) {
                    if (_listByLatest[i].ID == definitionID) {
                        _listByLatest.RemoveAt(i);
                        break;
                    }
                }

                // 인기.최신
                for (int i = 0; i < _orderedListByPopularity.Count; i++) {
                    if (_orderedListByPopularity[i].ID == definitionID) {
                        _orderedListByPopularity.RemoveAt(i);
                        break;
                    }
                }

                if (onListChanged != null) {
                    onListChanged.Invoke();
                }
            }
        }).Call(true);
    }
#endregion
}

/*
 * Tracks the player's regular attendance check, which the server classes as newbie, return or
 * normal, through a shared instance created on first use. NetRequest_CheckAttendance stores a
 * callback and sends the check. The handler saves the check date, reads the type, the attended
 * flag and the day count, and updates the mine sale event data. It then requests the reward list
 * that matches the type. HandleResponse_GetList reads that list under the type's own key, rebuilds
 * it by day and runs the callback, and OpenPopupUI picks the popup for the type.
 */
using UnityEngine;
using System.Collections;

public class AttendanceManager
{
    /// <summary>
    /// Request key and PlayerPrefs key for the last check date. It differs from the event manager's
    /// key, so the two checks are tracked separately.
    /// </summary>
    private const string _kATTENDENCE_KEY = "check_attendance";
    public enum TYPE
    {
        UNKNOWN,
        NEWBIE,
        RETURN,
        NORMAL
    }

    private static AttendanceManager _shared;
    public static AttendanceManager Shared
    {
        get
        {
            if (_shared == null)
            {
                _shared = new AttendanceManager();
            }
            return _shared;
        }
    }

    /// <summary>
    /// Stays UNKNOWN, the default, until a reply names a type; while it does, no list is fetched
    /// and OpenPopupUI shows nothing.
    /// </summary>
    private TYPE _type;
    public TYPE Type
    {
        get { return _type; }
    }

    private bool _alreadyAttended = true;     // 임의로 출석체크를 완료했다(할 필요가 없는) 상태로 초기화 해둠
    public bool AlreadyAttended
    {
        get { return _alreadyAttended; }
        set { _alreadyAttended = value; }
    }

    private int _cumulated;                 // 만약 출석체크 '상태'라면 몇일 되었는지 표시해줄 때 씀
    public int Cumulated
    {
        get { return _cumulated; }
    }

    // 서버의 DB리스트 형태로 받아서 보관
    private OrderedList<AttendanceData> _orderedDataList
        = new OrderedList<AttendanceData>();
 
    public OrderedList<AttendanceData> OrderedDataList
    {
        get { return _orderedDataList; }
    }


    public void Purge()
    {
        // Back to UNKNOWN, so OpenPopupUI shows nothing until the next successful check.
        _type = TYPE.UNKNOWN;
        _alreadyAttended = true;

        _cumulated = 0;

        _orderedDataList.ClearAll();

        _onFinished = null;
    }

    // -----------------------------------------------------
    // PACKET RELATED START
    // -----------------------------------------------------
    private VoidDelegate _onFinished;

    public void NetRequest_CheckAttendance(VoidDelegate OnFinished = null)
    {
        // Only one callback is held, so a new request before the reply replaces it.
        _onFinished = OnFinished;

        Hashtable a_sendingParam = NetHelper.PlayerIdParam;

        NetCommunicator.NewRequest(_kATTENDENCE_KEY, a_sendingParam, "CheckAttendance",
           null, HandleResponse_CheckAttendance).Call(true);
    }

    private void HandleResponse_CheckAttendance(NetCommunicator.Response res)
    {
        if (res.IsSucceed == true)
        {
            // Saved as soon as the reply succeeds, so IsTimeToCheck returns false for the rest of
            // this UTC day.
            PlayerPrefs.SetString(_kATTENDENCE_KEY, System.DateTime.UtcNow.ToString("yyyy-MM-dd"));

            Hashtable a_resp = res.JsonHash;

            if (a_resp.Contains("attendance_type") == true)
            {
                // Enum.Parse is case-sensitive and throws on a name that isn't in TYPE; "NEWBIE"
                // parses but "newbie" does not.
                _type = (TYPE)System.Enum.Parse(typeof(TYPE), (string)a_resp["attendance_type"]);
            }

            // 출석체크 정보는 optional로 서버에서 주는지 체크를 해줘야 함
            if (a_resp.Contains("attendance") == true)
            {
                Hashtable a_attendance = a_resp["attendance"] as Hashtable;
                if (a_attendance.Contains("already_attendance") == true)
                {
                    _alreadyAttended = (bool)a_attendance["already_attendance"];
                    if (_alreadyAttended == false)
                    {
                        PlayerInfo.Shared.HasNewMail = true;
                    }
                }

                if (a_attendance.Contains("cumulation_day") == true)
                {
                    // The day count arrives boxed as a float, so it is unboxed to float before
                    // truncating to int.
                    _cumulated = (int)(float)a_attendance["cumulation_day"];
                }
            }

            if (a_resp.Contains("created_datetime") == true)
            {
                string RefreshTime = (string)a_resp["created_datetime"];
                if(string.IsNullOrEmpty(RefreshTime) == false)
                {
                    MineSaleEventData.StartTime = System.DateTime.ParseExact(RefreshTime, "yyyy-MM-dd HH:mm:ss", null);
                }
            }

            if (a_resp.Contains("purchasable") == true)
            {
                string ProductID = (string)a_resp["purchasable"];

                if(string.IsNullOrEmpty(ProductID) == false)
                {
                    MineSaleEventData.EnabledEvent = LocalDatabase.Shared.GetDefinition<MineSaleEventData>(ProductID);
                }
            }

            // Each known type fetches its own list endpoint, and all of them are answered by
            // HandleResponse_GetList. UNKNOWN fetches nothing, so the callback does not run.
            if (_type == TYPE.NEWBIE)
            {
                NetCommunicator.NewRequest("get_dailyreward_newbie", null, "getdaily_list_newbie",
                    null, HandleResponse_GetList).Call(true);
            }
            else if (_type == TYPE.RETURN)
            {
                NetCommunicator.NewRequest("get_dailyreward_return", null, "getdaily_list_return",
                    null, HandleResponse_GetList).Call(true);
            }
            else if (_type == TYPE.NORMAL)
            {
                NetCommunicator.NewRequest("get_dailyreward", null, "getdaily_list_normal",
                    null, HandleResponse_GetList).Call(true);
            }
        }
    }

    private void HandleResponse_GetList(NetCommunicator.Response res)
    {
        if (res.IsSucceed == true)
        {
            _orderedDataList.ClearAll();

            ArrayList a_dbArr = null;
            // The array key is chosen from _type again at this point, so it must still match the
            // type the list was requested for.
            if (_type == TYPE.NEWBIE)
            {
                a_dbArr = res.JsonHash["dailyreward_newbie"] as ArrayList;
            }
            else if (_type == TYPE.RETURN)
            {
                a_dbArr = res.JsonHash["dailyreward_return"] as ArrayList;
            }
            else if (_type == TYPE.NORMAL)
            {
                a_dbArr = res.JsonHash["dailyreward"] as ArrayList;
            }

            Hashtable a_dbHash = null;
            for (int i = 0; i < a_dbArr.Count; ++i)
            {
                a_dbHash = a_dbArr[i] as Hashtable;
                AttendanceData a_dbDef = AttendanceData.Parse(a_dbHash);
                // Each parsed row is added under its Day as the key.
                _orderedDataList.Add(a_dbDef.Day, a_dbDef);
            }

            if (_onFinished != null)
            {
                // Reached only after both the check request and the list request succeeded.
                _onFinished();
            }
        }
    }
    // -----------------------------------------------------
    // PACKET RELATED END
    // -----------------------------------------------------

    public void OpenPopupUI()
    {
        // Nothing to show before a successful check or after Purge.
        if (_type == TYPE.UNKNOWN)
        {
            return;
        }

        if (_type == TYPE.NEWBIE)
        {
            //로비에서 UI를 하나 띄워요.
            AttendanceUI a_popupUI = PopupUIManager.Shared.CreatePopup(PopupType.AttendanceUINewUser, true).GetComponent<AttendanceUI>();
            
            a_popupUI.SetCurrentDay(_cumulated);
        }
        else if (_type == TYPE.RETURN)
        {
            //로비에서 UI를 하나 띄워요.
            AttendanceUI a_popupUI = PopupUIManager.Shared.CreatePopup(PopupType.AttendanceUIReturnUser, true).GetComponent<AttendanceUI>();
            
            a_popupUI.SetCurrentDay(_cumulated);
        }
        
        else if (_type == TYPE.NORMAL)
        {
            // Normal attendance uses a different popup class, fed through Set rather than
            // SetCurrentDay.
            AttendanceManagerUI a_popupUI = PopupUIManager.Shared.CreatePopup(PopupType.AttendanceManagerUI, true).GetComponent<AttendanceManagerUI>();
            a_popupUI.Set(_cumulated);
        }
    }

    // 출석체크 시도할 타이밍인지 확인
    public bool IsTimeToCheck()
    {
        string _lastCheckDate = PlayerPrefs.GetString(_kATTENDENCE_KEY, "2000-01-01");
        System.DateTime _lastCheckTime = System.DateTime.Parse(_lastCheckDate);
        System.DateTime _nowTime = System.DateTime.UtcNow;
        //갱신 시간
        if (_nowTime > _lastCheckTime.AddDays(1.0) || _nowTime.Day != _lastCheckTime.Day)
        {
            // Same rule as the event check: true on a new UTC day-of-month, or once more than 24
            // hours have passed since the saved midnight.
            return true;
        }
        return false;
    }
}

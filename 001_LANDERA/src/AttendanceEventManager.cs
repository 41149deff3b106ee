/*
 * Keeps the client-side state of an attendance event, fetched from the server through a shared
 * instance created on first use. NetRequest_CheckAttendanceEvent stores a callback and sends the
 * check request. Its handler records the attended flags, the day count, the event title and the
 * time window, updates the mine sale event data, and then always chains a request for the event's
 * reward list. HandleResponse_GetList rebuilds that list by day and only then runs the stored
 * callback. IsTimeToCheck decides when to check again, CheckIsValidNowByUTCTime tests the event
 * window, and OpenPopupUI shows the popup at the current day count.
 */
using UnityEngine;
using System.Collections;

public class AttendanceEventManager
{
    /// <summary>
    /// Serves both as the request key and as the PlayerPrefs key holding the last successful check
    /// date, which IsTimeToCheck reads.
    /// </summary>
    private const string _kATTENDENCE_EVENT_KEY = "check_attendance_event";
    
    private static AttendanceEventManager _shared;
    public static AttendanceEventManager Shared
    {
        get
        {
            // The instance is created on first access and kept for the rest of the run; Purge
            // resets its state instead of replacing it.
            if (_shared == null)
            {
                _shared = new AttendanceEventManager();
            }
            return _shared;
        }
    }

    /// <summary>
    /// Set to true only by a successful check response, and cleared again by Purge.
    /// </summary>
    private bool    _initAttendance;
    public bool InitAttendance
    {
        get { return _initAttendance; }
    }

    private bool    _alreadyAttended    = true;     // 임의로 출석체크를 완료했다(할 필요가 없는) 상태로 초기화 해둠
    public bool AlreadyAttended
    {
        get { return _alreadyAttended; }
        set { _alreadyAttended = value; }
    }

    private bool _completeAttendance = true;     // 임의로 출석체크를 완료했다(할 필요가 없는) 상태로 초기화 해둠
    public bool CompleteAttended
    {
        get { return _completeAttendance; }
        set { _completeAttendance = value; }
    }
    private int     _cumulated;                 // 만약 출석체크 '상태'라면 몇일 되었는지 표시해줄 때 씀
    public int Cumulated
    {
        get { return _cumulated; }
    }

    private string   _eventTitle = string.Empty;
    public string EventTitle
    {
        get { return _eventTitle; }
        set{ _eventTitle = value; }
    }

    private System.DateTime _eventStartTime;
    public System.DateTime EventStartTime
    {
        get { return _eventStartTime; }
        set{ _eventStartTime = value; }
    }

    private System.DateTime _eventEndTime;
    public System.DateTime EventEndTime
    {
        get { return _eventEndTime; }
        set{ _eventEndTime = value; }
    }
    

    // 서버의 DB리스트 형태로 받아서 보관
    private OrderedList<AttendanceEventData> _orderedDataList
        = new OrderedList<AttendanceEventData>();

    public OrderedList<AttendanceEventData> OrderedDataList
    {
        get { return _orderedDataList; }
    }


    public void Purge()
    {
        // The list is cleared below, so the next button press or lobby must ask the server again.
        _initAttendance = false;
        _alreadyAttended = true;

        _cumulated = 0;

        _orderedDataList.ClearAll();

        // Dropping the callback means a reply still in flight finishes without notifying the
        // earlier caller.
        _onFinished = null;
    }

    // -----------------------------------------------------
    // PACKET RELATED START
    // -----------------------------------------------------
    private VoidDelegate _onFinished;

    public void NetRequest_CheckAttendanceEvent(VoidDelegate OnFinished = null)
    {
        // Only one callback is held, so a second call before the first reply replaces it and the
        // first caller is never notified.
        _onFinished = OnFinished;

        Hashtable a_sendingParam = NetHelper.PlayerIdParam;

        // The reply is routed to HandleResponse_CheckAttendanceEvent.
        NetCommunicator.NewRequest(_kATTENDENCE_EVENT_KEY, a_sendingParam, "CheckAttendanceEvent",
           null, HandleResponse_CheckAttendanceEvent).Call(true);
    }

    private void HandleResponse_CheckAttendanceEvent(NetCommunicator.Response res)
    {
        // On failure nothing changes: the date is not saved, the reward list is not requested and
        // the callback never runs.
        if (res.IsSucceed == true)
        {
            // Saving today's UTC date makes IsTimeToCheck return false for the rest of this UTC
            // day.
            PlayerPrefs.SetString(_kATTENDENCE_EVENT_KEY, System.DateTime.UtcNow.ToString("yyyy-MM-dd"));
            _initAttendance = true;
            Hashtable a_resp = res.JsonHash;
            // 출석체크 정보는 optional로 서버에서 주는지 체크를 해줘야 함
            if (a_resp.Contains("attendance") == true)
            {
                Hashtable a_attendance = a_resp["attendance"] as Hashtable;
                if (a_attendance.Contains("already_attendance") == true)
                {
                    // The value must be a boxed bool; a missing key keeps the earlier value.
                    _alreadyAttended = (bool)a_attendance["already_attendance"];
                    if (_alreadyAttended == false)
                    {
                        // A pending attendance also raises the player's new-mail flag, which
                        // nothing in this method lowers.
                        PlayerInfo.Shared.HasNewMail = true;
                    }
                }
                
                if (a_attendance.Contains("complete_attendance") == true)
                {
                    _completeAttendance = (bool)a_attendance["complete_attendance"];
                }

                if (a_attendance.Contains("cumulation_day") == true)
                {
                    // Same float-then-int unboxing as the day in AttendanceEventData.Parse.
                    _cumulated = (int)(float)a_attendance["cumulation_day"];
                }                
            }

            if((a_resp.Contains("attendance_eventinfo") == true))
            {
                Hashtable a_attendance_event = a_resp["attendance_eventinfo"] as Hashtable;
                if (a_attendance_event.Contains("event_title") == true)
                {
                    _eventTitle = (string)a_attendance_event["event_title"];
                }

                if (a_attendance_event.Contains("event_starttime") == true)
                {
                    // Both times use this exact pattern with the invariant culture, so a value in
                    // any other shape throws FormatException. The result has an unspecified
                    // DateTimeKind and is later compared as-is with a UTC time.
                    _eventStartTime = System.DateTime.ParseExact(a_attendance_event["event_starttime"] as string, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                }

                if (a_attendance_event.Contains("event_endtime") == true)
                {
                    _eventEndTime = System.DateTime.ParseExact(a_attendance_event["event_endtime"] as string, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            if (a_resp.Contains("created_datetime") == true)
            {
                string RefreshTime = (string)a_resp["created_datetime"];
                if(string.IsNullOrEmpty(RefreshTime) == false)
                {
                    // Passing null as the provider uses the current culture's format info, unlike
                    // the event times above.
                    MineSaleEventData.StartTime = System.DateTime.ParseExact(RefreshTime, "yyyy-MM-dd HH:mm:ss", null);
                }
            }

            if (a_resp.Contains("purchasable") == true)
            {
                string ProductID = (string)a_resp["purchasable"];

                if(string.IsNullOrEmpty(ProductID) == false)
                {
                    // An empty or missing product ID leaves the previously enabled sale event as
                    // it was.
                    MineSaleEventData.EnabledEvent = LocalDatabase.Shared.GetDefinition<MineSaleEventData>(ProductID);
                }
            }

            // 이건 출석체크가 있는 경우든 없는 경우든 무조건 받아오도록 한다.
            NetCommunicator.NewRequest("get_dailyreward_event", null, "getdaily_list_event",
                null, HandleResponse_GetList).Call(true);
        }
    }

    private void HandleResponse_GetList(NetCommunicator.Response res)
    {
        if (res.IsSucceed == true)
        {
            // Clearing first means a repeated reply replaces the list rather than adding to it.
            _orderedDataList.ClearAll();

            ArrayList a_dbArr = null;
            // Expects an array of row hashtables under dailyreward_event.
            a_dbArr = res.JsonHash["dailyreward_event"] as ArrayList;

            Hashtable a_dbHash = null;
            for (int i = 0; i < a_dbArr.Count; ++i)
            {
                a_dbHash = a_dbArr[i] as Hashtable;
                AttendanceEventData a_dbDef = AttendanceEventData.Parse(a_dbHash);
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
        // The popup is built from whatever was last received; InitAttendance is not consulted.
        AttendanceEventUI a_popupUI 
            = PopupUIManager.Shared.CreatePopup(PopupType.AttendanceEventUI, true).GetComponent<AttendanceEventUI>();        
        
        // The day count is 0 before any reply and after Purge.
        a_popupUI.SetCurrentDay(_cumulated);
        
    }

    // 출석체크 시도할 타이밍인지 확인
    public bool IsTimeToCheck()
    {
        // A missing key falls back to a far-past date, so the very first call returns true.
        string _lastCheckDate = PlayerPrefs.GetString(_kATTENDENCE_EVENT_KEY, "2000-01-01");
        // The saved string parses to midnight of the saved UTC day, and the comparison with UtcNow
        // below ignores DateTimeKind.
        System.DateTime _lastCheckTime = System.DateTime.Parse(_lastCheckDate);
        System.DateTime _nowTime = System.DateTime.UtcNow;
        //갱신 시간
        if (_nowTime > _lastCheckTime.AddDays(1.0) || _nowTime.Day != _lastCheckTime.Day)
        {
            // Both tests are needed. A different day-of-month catches a new UTC day, for example a
            // save on day 5 and a call on day 6 at 00:10. The 24-hour test covers a return on the
            // same day-of-month a month or more later, when Day alone would match.
            return true;
        }
        return false;
    }

    public bool CheckIsValidNowByUTCTime(System.DateTime utc)
    {
        // Returns true only strictly inside the window, so exactly at the start or end time it
        // returns false. Before any event info arrives both bounds are DateTime.MinValue, so the
        // end test fails and it returns false.
        if((utc.Subtract(EventStartTime).TotalSeconds > 0) && (utc.Subtract(EventEndTime).TotalSeconds < 0))
        {
            return true;
        }
        return false;
    }
}

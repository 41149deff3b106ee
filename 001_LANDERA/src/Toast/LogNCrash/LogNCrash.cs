using Toast.LogNCrash.Implementation;

namespace Toast.LogNCrash
{
    /// <summary>
    /// Static facade; every call is forwarded to the LogNCrashManager singleton.
    /// </summary>
    public class LogNCrash
    {
        #region About errors
        /// <summary>
        /// Codes cast to int and returned inside Result by Initialize.
        /// </summary>
        private enum LogNCrashErrorType
        {
            INIT_SUCCESS = 0, // no error, initialization success
            INITIALIZATION_FAIL = 101 // LogNCrash initialize fail
        }
        #endregion


        /// <summary>
        /// Only Initialize sets this and only Destroy clears it. In this file it is read only by
        /// IsInitialized.
        /// </summary>
        private static bool bInitialized = false;


        /// <summary>
        /// Initiate LogNCrash
        /// </summary>
        public static Result Initialize()
        {
            // The leftover queue is only dequeued when Init succeeds. After a failure, previously
            // unsent data stays queued.
            bool isInitiated = LogNCrashManager.Instance.Init();
            if (isInitiated)
            {
                // The flag is set before the leftover queue is dequeued, so IsInitialized already
                // reports true while that resend runs.
                LogNCrash.bInitialized = true;

                // dequeue the remaining data that were not sent successfully to the server
                LogNCrashQueue.Instance.Dequeue();

                // Success returns code 0 with a null message. Failure returns 101 with a text
                // message.
                return new Result(true, (int)LogNCrashErrorType.INIT_SUCCESS, null);
            }
            else
            {
                return new Result(false, (int)LogNCrashErrorType.INITIALIZATION_FAIL, "Initialization failed");
            }
        }

        /// <summary>
        /// Destroy LogNCrash
        /// </summary>
        public static void Destroy()
        {
            // Only the flag is cleared. Manager state and custom fields are left untouched.
            LogNCrash.bInitialized = false;
        }

		/// <summary>
        /// 
        /// Returns whether LogNCrash is initialized.
        /// 
        /// </summary>
        public static bool IsInitialized()
        {
            return LogNCrash.bInitialized;
        }

        /// <summary>
        /// 
        /// Sends an Info-level log.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendInfo(string strMsg)
        {
            LogNCrashManager.Instance.Info(strMsg);
        }

        /// <summary>
        /// 
        /// Sends an Info-level log with an exception.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendInfo(string strMsg, System.Exception e)
        {
            LogNCrashManager.Instance.Info(strMsg, e);
        }

        /// <summary>
        /// 
        /// Sends a Debug-level log.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendDebug(string strMsg)
        {
            LogNCrashManager.Instance.Debug(strMsg);
        }

        /// <summary>
        /// 
        /// Sends a Debug-level log with an exception.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendDebug(string strMsg, System.Exception e)
        {
            LogNCrashManager.Instance.Debug(strMsg, e);
        }

        /// <summary>
        /// 
        /// Sends a Warning-level log.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendWarn(string strMsg)
        {
            LogNCrashManager.Instance.Warn(strMsg);
        }

        /// <summary>
        /// 
        /// Sends a Warning-level log with an exception.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendWarn(string strMsg, System.Exception e)
        {
            LogNCrashManager.Instance.Warn(strMsg, e);
        }
		
        /// <summary>
        /// 
        /// Sends a Fatal-level log.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendFatal(string strMsg)
        {
            LogNCrashManager.Instance.Fatal(strMsg);
        }

        /// <summary>
        /// 
        /// Sends a Fatal-level log with an exception.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendFatal(string strMsg, System.Exception e)
        {
            LogNCrashManager.Instance.Fatal(strMsg, e);
        }

        /// <summary>
        /// 
        /// Sends an Error-level log.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendError(string strMsg)
        {
            LogNCrashManager.Instance.Error(strMsg);
        }

        /// <summary>
        /// 
        /// Sends an Error-level log with an exception.
        /// 
        /// </summary>
        /// <param name="strMsg">Log message body</param>
        public static void SendError(string strMsg, System.Exception e)
        {
           LogNCrashManager.Instance.Error(strMsg, e);
        }

        /// <summary>
        ///
        /// Adds a custom field.
        ///
        /// </summary>
        public static void AddCustomField(string key, string value)
        {
            LogNCrashManager.Instance.AddCustomField(key, value);
        }

        /// <summary>
        ///
        /// Removes the specified custom field.
        ///
        /// </summary>
        public static void RemoveCustomField(string key)
        {
            LogNCrashManager.Instance.RemoveCustomField(key);
        }

        /// <summary>
        ///
        /// Removes all custom fields.
        ///
        /// </summary>
        public static void RemoveAllCustomField()
        {
            LogNCrashManager.Instance.RemoveAllCustomFields();
        }

        /// <summary>
        ///
        /// Sets UserID.
        ///
        /// </summary>
        public static void SetUserID(string userID)
        {
            // UserID is stored as an ordinary custom field under the key "UserID". A call to
            // AddCustomField with that key writes the same entry. The getter must use the same
            // spelling.
            LogNCrashManager.Instance.AddCustomField("UserID", userID);
        }

        /// <summary>
        ///
        /// Gets UserID.
        ///
        /// </summary>
        public static string GetUserID()
        {
            return LogNCrashManager.Instance.GetFieldValue("UserID");
        }

        /// <summary>
        ///
        /// Sets Log Source - the processing module of log
        ///
        /// </summary>
        public static void SetLogSource(string value)
        {
            // logSource is stored as a custom field, like UserID, under the key "logSource".
            LogNCrashManager.Instance.AddCustomField("logSource", value);
        }

        /// <summary>
        ///
        /// Gets Log Source
        ///
        /// </summary>
        public static string GetLogSource()
        {
            return LogNCrashManager.Instance.GetFieldValue("logSource");
        }

        /// <summary>
        ///
        /// Sets Log Type
        ///
        /// </summary>
        public static void SetLogType(string value)
        {
            // logType is stored as a custom field under the key "logType".
            LogNCrashManager.Instance.AddCustomField("logType", value);
        }

        /// <summary>
        ///
        /// Gets Log Type
        ///
        /// </summary>
        public static string GetLogType()
        {
            return LogNCrashManager.Instance.GetFieldValue("logType");
        }
    }
}

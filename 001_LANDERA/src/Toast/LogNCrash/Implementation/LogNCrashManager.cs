/*
 * Collects log messages and crashes from a Unity game and posts each one as a JSON document over
 * HTTP. The public level methods and the two crash handlers registered by Init all lead to
 * exceptionReport, which starts the LogNCrashReport coroutine on the single manager component. On
 * its first run that coroutine fills in device data. It then builds the payload from fixed
 * properties plus the shared custom and system field tables, and either writes the report to
 * LogNCrashQueue when offline or sends it. The logType system field is shared state: each caller
 * sets or removes it just before reporting, and the payload takes its value at that moment.
 */
using System;
using System.Text;
using System.Web;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Toast.LogNCrash.Implementation
{
    /// <summary>
    /// Works as a process-wide singleton reached through Instance, and the static flags and field
    /// tables it uses are shared by every copy of the component.
    /// </summary>
    public class LogNCrashManager : MonoBehaviour
    {
        public string base64String;

        /// <summary>
        /// Set by the first LogNCrashReport call right after FillDeviceInfo has run, so device data
        /// and the first SessionID are filled only once per process.
        /// </summary>
        private static bool isPlugin_Init = false;
        private static bool isCrash = false;
        private static LogNCrashManager instance = null;
        private static readonly string UNITY_GAME_OBJECT_NAME = "LogNCrashManager";

        /// <summary>
        /// Written into logType of INIT reports to mark the start of a session.
        /// </summary>
        private static string SESSION_INIT = "SESSION";
        /// <summary>
        /// Goes both into each payload's logVersion property and into the request path, which gives
        /// /v2/log.
        /// </summary>
        private static string logVersion = "v2";

        public static LogNCrashManager Instance
        {
            get
            {
                // Reuses a component already in the scene before creating one, so a manager placed
                // in the editor is not duplicated.
                if (instance == null)
                {
                    instance = FindObjectOfType(typeof(LogNCrashManager)) as LogNCrashManager;

                    if (!instance)
                    {
                        var obj = new GameObject { name = UNITY_GAME_OBJECT_NAME };
                        instance = obj.AddComponent(typeof(LogNCrashManager)) as LogNCrashManager;
                        // Passing the component keeps its GameObject across scene loads, so
                        // coroutines started on it keep running after a scene change.
                        DontDestroyOnLoad(instance);
                    }
                }
                return instance;
            }
        }
            
        public bool Init()
        {
            // If any of the three settings is empty, Init returns before any handler is
            // registered, so nothing is captured.
            if (LogNCrashSettings.GetterAppKey == string.Empty || LogNCrashSettings.GetterVersion == string.Empty || LogNCrashSettings.GetterUri == string.Empty)
                return false;

            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Unhandled exceptions of the AppDomain go to onUnresolvedExceptionHandler, while the
            // Unity log callback below receives the messages Unity itself logs.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(onUnresolvedExceptionHandler);

            Application.RegisterLogCallback(unity3dHandleException);

            // The handlers stay registered when this check fails, so later errors are still caught
            // and queued to disk while offline; only the INIT report and the true result are
            // skipped.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                UnityEngine.Debug.Log("LogNCrash Initialize Failed. (Application.internetReachability == NetworkReachability.NotReachable)");
                return false;
            }

            // INIT is turned into an INFO report whose logType is forced to SESSION inside
            // LogNCrashReport.
            Instance.exceptionReport("INIT", "LogNCrash Init");

            return true;
        }

        // Handler System Exception
        private static void onUnresolvedExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // A null argument or exception object is ignored, so the handler does not throw on its
            // own.
            if (args == null || args.ExceptionObject == null)
                return;

            // Any System.Exception passes, subclasses such as NullReferenceException included.
            if (!(args.ExceptionObject is System.Exception))
                return;

            var e = (System.Exception)args.ExceptionObject;

            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            // message is only the full type name, for example System.InvalidOperationException,
            // and it serves as both body and condition.
            string message = e.GetType().ToString();
            string details = st.ToString();

            // A report goes out only when IsDuplication returns true for this message and trace;
            // unlike the Unity path, logType is left as the last caller set it.
            if (LogNCrashExceptionHandler.Instance.IsDuplication(message, details))
                Instance.exceptionReport("FATAL", message, message, details);
        }

        // Unity3D Exception 
        private static void unity3dHandleException(string condition, string stackTrace, LogType type)
        {
            // Messages of type LogType.Log match no branch and are not reported.
            if (LogNCrashExceptionHandler.Instance.IsDuplication(condition, stackTrace))
            {
                // Exceptions and asserts carry Unity's stack trace and so take the crash-dump
                // path; errors and warnings send only the condition text.
                if (type == LogType.Exception)
                {
                    Instance.AddSystemField("logType", "CRASH");
                    Instance.exceptionReport("FATAL", condition, condition, stackTrace);
                }
                else if (type == LogType.Assert)
                {
                    Instance.AddSystemField("logType", "CRASH");
                    Instance.exceptionReport("ASSERT", condition, condition, stackTrace);
                }
                else if (type == LogType.Error)
                {
                    Instance.AddSystemField("logType", "CRASH");
                    Instance.exceptionReport("ERROR", condition);
                }
                else if (type == LogType.Warning)
                {
                    Instance.AddSystemField("logType", "CRASH");
                    Instance.exceptionReport("WARN", condition);
                }
            }
        }

        /// <summary>
        /// Plain messages remove logType so that a CRASH or HANDLED value left by an earlier report
        /// is not sent with them.
        /// </summary>
        public void Info(string strMsg)
        {
            RemoveSystemField("logType");
            Instance.exceptionReport("INFO", strMsg);
        }

        /// <summary>
        /// e must not be null, because the StackTrace constructor and e.GetType() both need it. The
        /// condition joins the short type name and the message, so a FormatException with message
        /// bad gives FormatException:bad, and the report is marked HANDLED.
        /// </summary>
        public void Info(string strMsg, System.Exception e)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            string ExceptionType = e.GetType().Name;
            string message = e.Message.ToString();
            string details = st.ToString();
            // condition is what goes into DmpData ahead of the trace, while strMsg stays the body.
            string condition = ExceptionType + ":" + message;

            // HANDLED stays set after this call until a plain message removes it or a crash
            // overwrites it.
            Instance.AddSystemField("logType", "HANDLED");
            Instance.exceptionReport("INFO", strMsg, condition, details);
        }

        public void Debug(string strMsg)
        {
            RemoveSystemField("logType");
            Instance.exceptionReport("DEBUG", strMsg);
        }

        public void Debug(string strMsg, System.Exception e)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            string ExceptionType = e.GetType().Name;
            string message = e.Message.ToString();
            string details = st.ToString();
            string condition = ExceptionType + ":" + message;

            Instance.AddSystemField("logType", "HANDLED");
            Instance.exceptionReport("DEBUG", strMsg, condition, details);
        }

        public void Warn(string strMsg)
        {
            RemoveSystemField("logType");
            Instance.exceptionReport("WARN", strMsg);
        }

        public void Warn(string strMsg, System.Exception e)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            string ExceptionType = e.GetType().Name;
            string message = e.Message.ToString();
            string details = st.ToString();
            string condition = ExceptionType + ":" + message;

            Instance.AddSystemField("logType", "HANDLED");
            Instance.exceptionReport("WARN", strMsg, condition, details);
        }

        public void Fatal(string strMsg)
        {
            RemoveSystemField("logType");
            Instance.exceptionReport("FATAL", strMsg);
        }

        public void Fatal(string strMsg, System.Exception e)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            string ExceptionType = e.GetType().Name;
            string message = e.Message.ToString();
            string details = st.ToString();
            string condition = ExceptionType + ":" + message;

            Instance.AddSystemField("logType", "HANDLED");
            Instance.exceptionReport("FATAL", strMsg, condition, details);
        }

        public void Error(string strMsg)
        {
            RemoveSystemField("logType");
            Instance.exceptionReport("ERROR", strMsg);
        }

        public void Error(string strMsg, System.Exception e)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            string ExceptionType = e.GetType().Name;
            string message = e.Message.ToString();
            string details = st.ToString();
            string condition = ExceptionType + ":" + message;

            Instance.AddSystemField("logType", "HANDLED");
            Instance.exceptionReport("ERROR", strMsg, condition, details);
        }


        /// <summary>
        /// StartCoroutine runs LogNCrashReport at once up to its first yield, so the payload or
        /// queued record is built from the field tables as they stand during this call; setting
        /// logType just before each call depends on that.
        /// </summary>
        public void exceptionReport(string type, string body, string condition = null, string stackTrace = null)
        {
            StartCoroutine(LogNCrashReport(type, body, condition, stackTrace));
        }

        /// <summary>
        /// Custom and system fields live in two separate tables, and both are appended to every
        /// sent payload, custom fields first.
        /// </summary>
        public void AddCustomField(string key, string val)
        {
            LogNCrashCustomField.Instance._addField(key, val);
        }

        public void RemoveCustomField(string key)
        {
            LogNCrashCustomField.Instance._removeField(key);
        }

        public void RemoveAllCustomFields()
        {
            LogNCrashCustomField.Instance._removeAll();
        }

        /// <summary>
        /// Adding a key that already exists overwrites its value.
        /// </summary>
        public void AddSystemField(string key, string val)
        {
            LogNCrashSystemField.Instance._addField(key, val);
        }

        public void RemoveSystemField(string key)
        {
            LogNCrashSystemField.Instance._removeField(key);
        }

        public void RemoveAllSystemFields()
        {
            LogNCrashSystemField.Instance._removeAll();
        }

        /// <summary>
        /// Runs once per process from the first report; it starts a new SessionID and, on an Android
        /// player only, reads carrier and country through the Android Java plugin.
        /// </summary>
        public void FillDeviceInfo()
        {
            RemoveSystemField("SessionID");

            // Each call starts a new session identifier; LogNCrashReport also replaces it after
            // every crash report it sends.
            AddSystemField("SessionID", Guid.NewGuid().ToString());
            AddSystemField("Unity", Application.unityVersion.ToString());

            // logSource is a custom field, swapped to CrashDump by a report with a stack trace only
            // while that report's payload is built.
            AddCustomField("logSource", "logncrash-log");

            AndroidJavaObject context = null;
            AndroidJavaObject neloPlugin = null;

            // neloPlugin is still null here, so only the platform decides, and other platforms get
            // no Carrier or CountryCode fields.
            if (neloPlugin == null && Application.platform == RuntimePlatform.Android)
            {
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    // The current activity is passed to the plugin through setContext before the
                    // carrier and country getters are called.
                    context = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }

                using (AndroidJavaClass instanceClass = new AndroidJavaClass("com.nelo.logncrashplugins.NeloPlugin"))
                {
                    if (instanceClass != null)
                    {
                        neloPlugin = instanceClass.CallStatic<AndroidJavaObject>("instance");

                        neloPlugin.Call("setContext", context);
                        AddSystemField("Carrier", neloPlugin.Call<string>("_getNetworkOperatorName"));
                        AddSystemField("CountryCode", neloPlugin.Call<string>("_getNetworkCountry"));
                    }
                }
            }
        }
            
        /// <summary>
        /// Reads only custom fields, so system fields such as SessionID cannot be read through this
        /// method.
        /// </summary>
        public string GetFieldValue(string key)
        {
            return LogNCrashCustomField.Instance._getFieldValue(key);
        }
            
        /// <summary>
        /// Sends one report. Reports are not serialized against each other: each call makes its own
        /// request, and only the part before yield return www reads and changes the shared field
        /// tables.
        /// </summary>
        public IEnumerator LogNCrashReport(string type, string body, string condition, string stackTrace)
        {
            bool bCrash = false;
            bool bInit = false;

            // INIT is not a level the server receives; it is sent as INFO and remembered in bInit.
            if (type == "INIT")
            {
                type = "INFO";
                bInit = true;
            }

            if (isPlugin_Init == false)
            {
                FillDeviceInfo();

                isPlugin_Init = true;
            }

            string networkType = "Unknown";

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // Offline reports keep only type, condition and stack trace; a report without a
                // condition keeps its body in its place, so its message is resent.
                LogNCrashQueue.Instance.Enqueue(type, condition ?? body, stackTrace);

                yield break;
            }
            else
            {
                string DeviceModel = SystemInfo.deviceModel;

                // Only carrier data and a local network map to names, so NetworkType stays Unknown
                // in any other case.
                if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
                    networkType = "Cellular";
                else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
                    networkType = "Wi-Fi";

                DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0,  DateTimeKind.Utc);
                // sendTime is the number of milliseconds since the Unix epoch in UTC with the
                // fraction dropped, so 1500.7 elapsed milliseconds are sent as 1500.
                string cur_str = (System.DateTime.UtcNow - epochStart).TotalMilliseconds.ToString();
                double cur_time = Double.Parse(cur_str);

                // The payload is built by string concatenation; body, the settings and the field
                // values are escaped as JSON strings, so a quote, backslash or newline in them
                // still gives valid JSON (and the JSON.Parse of the INIT path below).
                string logContent = "{\"logVersion\":\"" + logVersion
                    + "\",\"body\":\"" + HttpUtility.JavaScriptStringEncode(body) 
                    + "\",\"projectName\":\"" + HttpUtility.JavaScriptStringEncode(LogNCrashSettings.GetterAppKey) 
                    + "\",\"projectVersion\":\"" + HttpUtility.JavaScriptStringEncode(LogNCrashSettings.GetterVersion) 
                    + "\",\"Platform\":\"" + HttpUtility.JavaScriptStringEncode(SystemInfo.operatingSystem.ToString())
                    + "\",\"DeviceModel\":\"" + HttpUtility.JavaScriptStringEncode(DeviceModel) 
                    + "\",\"NetworkType\":\"" + networkType 
                    + "\",\"sendTime\":\"" + Math.Truncate(cur_time) 
                    + "\",\"SymMethod\":\"" + "none" 
                    + "\",\"CrashStyle\":\"" + "unity-cs"
                    + "\",\"logLevel\":\"" + type
                    +"\"";

                if (stackTrace != null)
                {
                    string dmp = condition + "\n" + stackTrace;
                    byte[] bytesToEncode = Encoding.UTF8.GetBytes(dmp);
                    string encodedText = Convert.ToBase64String(bytesToEncode);

                    // DmpData carries Base64 of condition, a newline and the trace, so arbitrary
                    // characters in the trace cannot break the JSON; it is removed again, and
                    // logSource set back, after the payload is built.
                    AddSystemField("DmpData", encodedText);
                    RemoveSystemField("logSource");
                    AddCustomField("logSource", "CrashDump");
                }

                // Each field table returns comma-led properties, or an empty string when it is
                // empty, so the object is then closed right after the fixed properties.
                logContent += LogNCrashCustomField.Instance._getCustomFieldResult();
                logContent += LogNCrashSystemField.Instance._getCustomFieldResult();

                logContent += "}";

                if (bInit == true)
                {
                    // The INIT payload is parsed and written back so that logType becomes SESSION,
                    // replacing any logType value appended from the system fields.
                    var json = JSON.Parse(logContent);
                    json["logType"] = SESSION_INIT;
                    logContent = json.ToString();

                    bInit = false;
                }

                // Restores the state for later reports before the request yields: DmpData is
                // dropped and logSource goes back to logncrash-log, so reports started afterwards
                // do not inherit the dump.
                if (stackTrace != null)
                {
                    bCrash = true;
                    RemoveSystemField("DmpData");
                    AddCustomField("logSource", "logncrash-log");
                }

                var header = new Dictionary<string, string>();
                header.Add("Content-Type", "application/json");

                string protocol = string.Empty;

                if (!LogNCrashSettings.GetterUri.Contains("http://") && !LogNCrashSettings.GetterUri.Contains("https://"))
                    protocol = "http://";

                string log_url = protocol + LogNCrashSettings.GetterUri + "/" + logVersion + "/log";

                // Because a body is supplied, WWW sends a POST with the JSON as UTF-8 bytes and
                // the JSON content type.
                WWW www = new WWW(log_url, Encoding.UTF8.GetBytes(logContent), header);

                yield return www;

                // After a crash report the session is ended: a new SessionID is created, and
                // another INIT report, sent as INFO with logType SESSION, opens the next session.
                // This runs once the request finishes, whatever its outcome.
                if (www.isDone && bCrash == true)
                {
                    RemoveSystemField("SessionID");
                    AddSystemField("SessionID", Guid.NewGuid().ToString());
                    Instance.exceptionReport("INIT", "LogNCrash Auto Init");
                    bCrash = false;
                }
            }
        }
    }

    /// <summary>
    /// A plain holder of a success flag, a code and a text; its properties expose the same values
    /// as the public fields. ToString of Result(true, 0, "ok") gives isSuccessful=True,
    /// resultCode=0, resultString=ok.
    /// </summary>
    public class Result
    {
        public bool isSuccessful;
        public int resultCode;
        public string resultString;

        public Result(bool isSuccessful, int resultCode, string resultString)
        {
            this.isSuccessful = isSuccessful;
            this.resultCode = resultCode;
            this.resultString = resultString;
        }

        public bool IsSuccessful
        {
            get { return isSuccessful; }
        }

        public int ResultCode
        {
            get { return resultCode; }
        }

        public string ResultString
        {
            get { return resultString; }
        }

        public override string ToString()
        {
            return "isSuccessful=" + isSuccessful 
                + ", resultCode=" + resultCode 
                + ", resultString=" + resultString;
        }
    }
}

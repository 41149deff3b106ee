using UnityEngine;
using System.Collections;
using System.Text;
using System;
using System.IO;
using System.Net;

public class CrashReporter : MonoBehaviour
{
	public static string NELO_COLLETOR_URL = "http://logcollector.example/_store";
	public static string NELO_PROJECT_NAME = "YOUR_LOG_PROJECT_NAME";
	/// <summary>
	/// Read once, when the class is first initialised, so later changes to the bundle version are
	/// not picked up.
	/// </summary>
	public static string PROJECT_VER = CurrentBundleVersion.kVERSION.ToString();
	/// <summary>
	/// Volatile so a value written on another thread is seen by SendLog; the static SendLog uses
	/// its own "guest" instead.
	/// </summary>
	public static volatile string UserID = "guest";

	private IEnumerator WaitForRequest(WWW www)
	{
		yield return www;

		// Unregistered so the Debug.Log calls below do not re-enter HandleLog; the same callback
		// is registered again after them.
		Application.RegisterLogCallback(null);
		if (www.error == null)
		{
			Debug.Log("WWW Ok! - result: " + www.text);
		}
		else
		{
			Debug.Log("WWW Error: " + www.error + "\n" + www.url);
		}
		Application.RegisterLogCallback(new Application.LogCallback(HandleLog));
	}

	private void SendLogWithWebRequest(string url, string payload)
	{
		WebRequest webRequest = WebRequest.Create(url);
		webRequest.Method = "POST";
		byte[] bytes = Encoding.UTF8.GetBytes(payload);
		webRequest.ContentLength = bytes.Length;
		using (Stream requestStream = webRequest.GetRequestStream())
		{
			requestStream.Write(bytes, 0, bytes.Length);
		}
		// GetResponse blocks the calling thread until the collector replies or the request fails.
		HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse;
		if (response.StatusDescription == "OK")
		{
		}
	}
	
	void HandleLog(string logString, string stackTrace, LogType type)
	{
		// Only plain Log messages are dropped, so warnings, errors, asserts and exceptions are all
		// reported.
		if (type == LogType.Log) return;

		// Any exception raised while building or starting the report is caught and discarded, so
		// it does not propagate out of the log callback.
		try {
			SendLog(logString, stackTrace, LogType.Log);
		} catch (Exception e) {

		}
	}
	
	void SendLog(string logString, string stackTrace, LogType type)
	{
		string NELO_COLLETOR_URL = CrashReporter.NELO_COLLETOR_URL;
		string NELO_PROJECT_NAME = CrashReporter.NELO_PROJECT_NAME;
		string PROJECT_VER = CrashReporter.PROJECT_VER;
		
		string logSource = "FATAL_REPORT";
		string body = stackTrace;
		// "/"[0] is the char '/', so this keeps the text before the first slash; "Android OS 4.4 /
		// API-19" gives "Android OS 4.4 ".
		string Platform = SystemInfo.operatingSystem.Split("/"[0])[0];
		string DeviceModel = SystemInfo.deviceModel;
		// Keeps the text before the first colon: "NullReferenceException: Object reference not
		// set" gives "NullReferenceException"; with no colon the whole message is kept.
		string ExceptionType = logString.Split(":"[0])[0];
		string DmpData = stackTrace;
		string Carrier = HSPUtil.GetCarrierName();
		// Stays at this text unless reachability is carrier data or local network.
		string NetworkType = "Unknown or Not Reachable";
		if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
		{
			NetworkType = "Cellular";
		}
		else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			NetworkType = "Wi-Fi";
		}
		string CountryCode = HSPUtil.GetCountryCode();
		// Takes the first stack-trace line as the location, or the whole trace when it has no
		// newline.
		int newLineIndex = stackTrace.IndexOf(Environment.NewLine);
		string Location = newLineIndex < 0 ? stackTrace : stackTrace.Substring(0, newLineIndex);
		string UserID = CrashReporter.UserID;
		
		// The JSON is built by concatenation; each value is escaped with JsonEscape.
		WWW www = new WWW(NELO_COLLETOR_URL, Encoding.UTF8.GetBytes(
			"{" +
			"\"logSource\":\"CrashDump\"," +
			"\"NeloSDK\":\"Unity-HTTP\"," +
			"\"projectName\":\"" + JsonEscape(NELO_PROJECT_NAME) + "\"," +
			"\"projectVersion\":\"" + JsonEscape(PROJECT_VER) + "\"," +
			"\"body\":\"" + JsonEscape(logSource + "\n" + body) + "\"," +
			"\"Platform\":\"" + JsonEscape(Platform) + "\"," +
			"\"DeviceModel\":\"" + JsonEscape(DeviceModel) + "\"," +
			"\"Carrier\":\"" + JsonEscape(Carrier) + "\"," +
			"\"NetworkType \":\"" + JsonEscape(NetworkType) + "\"," +
			"\"CountryCode \":\"" + JsonEscape(CountryCode) + "\"," +
			"\"Location \":\"" + JsonEscape(Location) + "\"," +
			"\"ExceptionType\":\"" + JsonEscape(ExceptionType) + "\"," +
			"\"UserID\":\"" + JsonEscape(UserID) + "\"," +
			"\"DmpData\":\"" + JsonEscape(DmpData) + "\"" +
			"}"));
		// The coroutine runs on this component, so it stops if the component's GameObject is
		// destroyed before the reply arrives.
		StartCoroutine(WaitForRequest(www));
	}

	// A value as the content of a JSON string: the JSON library's encoding without its quotes.
	private static string JsonEscape(string s)
	{
		string quoted = Procurios.Public.JSON.JsonEncode(s ?? "");
		// Drops the first and last characters, the surrounding quotes: a"b encodes as "a\"b" and
		// becomes a\"b.
		return quoted.Substring(1, quoted.Length - 2);
	}

	void SendLogIOSFastButNoExceptions(string logString, string stackTrace, LogType type)
	{
		string NELO_COLLETOR_URL = CrashReporter.NELO_COLLETOR_URL;
		string NELO_PROJECT_NAME = CrashReporter.NELO_PROJECT_NAME;
		string PROJECT_VER = CrashReporter.PROJECT_VER;
		
		string logSource = "FATAL_REPORT";
		string body = logString;
		string Platform = SystemInfo.operatingSystem.Split("/"[0])[0];
		string DeviceModel = SystemInfo.deviceModel;
		// Takes the text between the first and second colons, so the message must contain a colon
		// or indexing [1] throws.
		string ExceptionType = logString.Split(":"[0])[1];
		string DmpData = logString;
		string Carrier = HSPUtil.GetCarrierName();
		string NetworkType = "Unknown or Not Reachable";
		if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
		{
			NetworkType = "Cellular";
		}
		else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			NetworkType = "Wi-Fi";
		}
		string CountryCode = HSPUtil.GetCountryCode();
		// Uses the second line of the message as the location, so the message must contain a
		// newline.
		string Location = logString.Split("\n"[0])[1];
		string UserID = CrashReporter.UserID;
		string packet = "{" +
			"\"logSource\":\"CrashDump\"," +
			"\"NeloSDK\":\"Unity-HTTP\"," +
			"\"projectName\":\"" + NELO_PROJECT_NAME + "\"," +
			"\"projectVersion\":\"" + PROJECT_VER + "\"," +
			"\"body\":\"" + logSource + "\n" + body + "\"," +
			"\"Platform\":\"" + Platform + "\"," +
			"\"DeviceModel\":\"" + DeviceModel + "\"," +
			"\"Carrier\":\"" + Carrier + "\"," +
			"\"NetworkType \":\"" + NetworkType + "\"," +
			"\"CountryCode \":\"" + CountryCode + "\"," +
			"\"Location \":\"" + Location + "\"," +
			"\"ExceptionType\":\"" + ExceptionType + "\"," +
			"\"UserID\":\"" + UserID + "\"," +
			"\"DmpData\":\"" + DmpData + "\"" +
			"}";
		// Posts synchronously on the calling thread through SendLogWithWebRequest rather than
		// through a WWW coroutine.
		SendLogWithWebRequest(NELO_COLLETOR_URL, packet);
	}


	/// <summary>
	/// Static, so the caller supplies the MonoBehaviour that hosts the coroutine waiting on the
	/// request.
	/// </summary>
	public static void SendLog(string logString, MonoBehaviour mono)
	{
		WWW www = SendLog(logString);
		mono.StartCoroutine(WaitForRequestStatic(www));
	}
	/// <summary>
	/// Only waits for the download to finish; the result is not read.
	/// </summary>
	private static IEnumerator WaitForRequestStatic(WWW www)
	{
		yield return www;
	}
	public static WWW SendLog(string logString)
	{
		string NELO_COLLETOR_URL = CrashReporter.NELO_COLLETOR_URL;
		string NELO_PROJECT_NAME = CrashReporter.NELO_PROJECT_NAME;
		string PROJECT_VER = CrashReporter.PROJECT_VER;
		string UserID = "guest";
		
		
		// Doubled braces become literal braces in string.Format; {0} to {3} are filled with name,
		// version, message and user.
		string payload = "{{ \"projectName\": \"{0}\", \"projectVersion\": \"{1}\", \"body\": \"{2}\", \"UserID\": \"{3}\" }}";
		
		// The message is inserted as it is.
		payload = string.Format(payload, NELO_PROJECT_NAME, PROJECT_VER, logString, UserID);
		
		WWW www = new WWW(NELO_COLLETOR_URL, System.Text.Encoding.UTF8.GetBytes(payload));
		return www;
	}
	
	void Awake()
	{
		GameObject.DontDestroyOnLoad(gameObject);
		// Registering in Awake installs the handler before any Start runs on this object.
		Application.RegisterLogCallback(new Application.LogCallback(HandleLog));
	}
	
	// Use this for initialization
	void Start (){
	}
	
	// Update is called once per frame
	void Update () {
	}
}

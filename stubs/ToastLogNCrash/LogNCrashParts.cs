// Stand-in for the parts of the Toast Log & Crash SDK that the game's own Toast/LogNCrash files use
// but do not hold (namespace Toast.LogNCrash.Implementation): the custom field store, beside the
// game's system field store, and the handler that lets each error through once.
using System.Collections.Generic;

namespace Toast.LogNCrash.Implementation
{
	public class LogNCrashCustomField
	{
		static readonly LogNCrashCustomField _instance = new LogNCrashCustomField();

		readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

		public static LogNCrashCustomField Instance
		{
			get { return _instance; }
		}

		public void _addField(string key, string value)
		{
			_fields[key] = value;
		}

		public void _removeField(string key)
		{
			_fields.Remove(key);
		}

		public void _removeAll()
		{
			_fields.Clear();
		}

		public string _getFieldValue(string key)
		{
			string value;
			return _fields.TryGetValue(key, out value) ? value : string.Empty;
		}

		/// <summary>The fields as JSON members, each led by a comma: ,"key":"value" (values as given).</summary>
		public string _getCustomFieldResult()
		{
			string result = string.Empty;
			foreach (KeyValuePair<string, string> field in _fields)
				result += ",\"" + field.Key + "\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(field.Value) + "\"";
			return result;
		}
	}

	public class LogNCrashExceptionHandler
	{
		static readonly LogNCrashExceptionHandler _instance = new LogNCrashExceptionHandler();

		readonly HashSet<string> _seen = new HashSet<string>();

		public static LogNCrashExceptionHandler Instance
		{
			get { return _instance; }
		}

		/// <summary>True the first time a message and trace pair is seen (it may be reported), false for a repeat.</summary>
		public bool IsDuplication(string message, string stackTrace)
		{
			return _seen.Add(message + "\n" + stackTrace);
		}
	}
}

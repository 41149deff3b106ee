/*
 * Keeps the logging service's app key, endpoint and version in a ScriptableObject, exposed as
 * static properties. On first use, Instance loads the asset named LogNCrashSettings from
 * Resources. If no such asset exists, it creates an in-memory object holding the field defaults.
 * The static setters change only that one shared object.
 */
using UnityEngine;

namespace Toast.LogNCrash.Implementation
{
    public class LogNCrashSettings : ScriptableObject 
    {
		private const string LogNCrash_ROOT = "Toast";
		private const string LogNCrash_PROJECT = "LogNCrash";
		private const string LogNCrash_SETTING = "Setting";
		private const string LogNCrash_TARGET = "Resources";

		private const string LogNCrashSettingsAssetName = "LogNCrashSettings";
		private const string LogNCrashSettingsAssetExtension = ".asset";

		private static LogNCrashSettings instance;

		private static LogNCrashSettings Instance
		{
			get {
				if (instance == null)
				{
					instance = Resources.Load(LogNCrashSettingsAssetName) as LogNCrashSettings;

					// A missing asset is not treated as an error. The fallback object carries the
					// defaults below, and the setters can override them for the session.
					if (instance == null)
					{
						instance = CreateInstance<LogNCrashSettings>();
					}
				}

				return instance;
			}
		}

		[SerializeField]
		string appkey = "your app key";
		[SerializeField]
		string uri = "http://api-logncrash.cloud.toast.com";
		[SerializeField]
		string version = "1.0.0";

		/// <summary>
		/// Reading and writing use separately named properties, so the getter and setter for one
		/// value have different names.
		/// </summary>
		public static string GetterAppKey { get { return Instance.appkey; } }
		public static string SetterAppKey { set { Instance.appkey = value; } }

        public static string GetterUri { get { return Instance.uri; } }
		public static string SetterUri { set { Instance.uri = value; } }

        public static string GetterVersion { get { return Instance.version; } }
		public static string SetterVersion { set { Instance.version = value; } }

		public static void DirtyEditor ()
		{
		}
    }
}

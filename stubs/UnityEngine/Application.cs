// Stand-in for Unity's Application, Time, Screen, SystemInfo and Handheld: the app's
// settings and clock. Time is the frame loop's clock (EngineHost.Frame advances it by a fixed step);
// LoadLevel hands the scene (by name, or by index in the host's EngineHost.BuildScenes) to the host's
// SceneBuilder at the end of the frame; Quit and OpenURL are logged; the device answers plainly (an
// Android phone on a local network, 1280x720, English).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback _logCallback;
		static string _dataRoot;

		public static bool isPlaying { get { return true; } }

		public static bool isEditor { get { return false; } }

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static string unityVersion { get { return "5.3.0f1"; } }

		public static int targetFrameRate { get; set; }

		internal static string DataRoot
		{
			get
			{
				// As on a device: one folder for each user of this machine and each install of the app (its
				// data path), kept from one start to the next.
				if (_dataRoot == null)
				{
					string user = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					if (string.IsNullOrEmpty(user)) user = Path.Combine(Path.GetTempPath(), "landera-" + Environment.UserName);
					byte[] install = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(dataPath)));
					_dataRoot = Path.Combine(user, "Landera", Convert.ToHexString(install, 0, 6).ToLowerInvariant());
				}
				return _dataRoot;
			}
		}

		static string Folder(string name)
		{
			string path = Path.Combine(DataRoot, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string persistentDataPath { get { return Folder("persistent"); } }

		public static string temporaryCachePath { get { return Folder("cache"); } }

		public static string dataPath { get { return Path.GetDirectoryName(EngineHost.ResourcesRoot.TrimEnd('/', '\\')); } }

		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL " + url);
		}

		public static void RegisterLogCallback(LogCallback handler) { _logCallback = handler; }

		public static void LoadLevel(string name) { LoadLevelAsync(name); }

		public static void LoadLevel(int index) { LoadLevelAsync(EngineHost.BuildScenes[index]); }

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			Engine.PendingScene = levelName;
			Engine.PendingSceneOp = new AsyncOperation();
			return Engine.PendingSceneOp;
		}
	}

	public static class Time
	{
		static float _timeScale = 1f;
		static float _deltaTime = EngineHost.DeltaTime;

		public static float time { get; private set; }

		public static float unscaledTime { get; private set; }

		public static float realtimeSinceStartup { get { return unscaledTime; } }

		public static int frameCount { get; private set; }

		public static float deltaTime { get { return _deltaTime * _timeScale; } }

		public static float smoothDeltaTime { get { return deltaTime; } }

		public static float timeScale { get { return _timeScale; } set { _timeScale = value; } }

		internal static void Advance(float dt)
		{
			_deltaTime = dt;
			frameCount++;
			time += dt * _timeScale;
			unscaledTime += dt;
		}

		internal static void Reset()
		{
			_timeScale = 1f;
			time = 0f;
			unscaledTime = 0f;
			frameCount = 0;
		}
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }

		public static int height { get { return 720; } }

		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }

		public static string deviceModel { get { return "stand-in device"; } }
	}

	public static class Handheld
	{
		public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Debug.Log("Handheld.PlayFullScreenMovie " + path);
		}
	}

	public enum FullScreenMovieControlMode
	{
		Full,
		Minimal,
		CancelOnInput,
		Hidden
	}

	public enum FullScreenMovieScalingMode
	{
		None,
		AspectFit,
		AspectFill,
		Fill
	}
}

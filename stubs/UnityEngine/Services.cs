// Stand-in for Unity's Input, PlayerPrefs, Random and Debug: no device input here (no touch is ever
// down; a key is down only for the frame a host or a test presses it in; the mouse is where a host or a test puts it, its button up for the frame after it is let go), PlayerPrefs kept in memory, Random from System.Random, Debug written to the console
// and passed to the handler the game registers with Application.RegisterLogCallback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Input
	{
		public static bool multiTouchEnabled { get; set; }

		// The mouse as a host or a test moves and presses it (EngineHost.Mouse).
		internal static Vector3 _mousePosition;
		internal static bool _mouseDown;
		// Set when the button goes down; the engine sends OnMouseDown in the next frame only.
		internal static bool _mousePressed;
		// Set when the held button is let go; up for the next frame only.
		internal static bool _mouseUp;
		// The key a host or a test presses for one frame (EngineHost.PressKey), e.g. the phone's back button.
		internal static KeyCode? _keyDown;

		public static Vector3 mousePosition { get { return _mousePosition; } }

		public static string inputString { get { return string.Empty; } }

		public static int touchCount { get { return 0; } }

		public static bool anyKeyDown { get { return false; } }

		public static IMECompositionMode imeCompositionMode { get; set; }

		public static bool GetKey(KeyCode key) { return false; }

		public static bool GetKeyDown(KeyCode key) { return _keyDown == key; }

		public static bool GetKeyUp(KeyCode key) { return false; }

		public static bool GetMouseButton(int button) { return button == 0 && _mouseDown; }

		public static bool GetMouseButtonDown(int button) { return false; }

		public static bool GetMouseButtonUp(int button) { return button == 0 && _mouseUp; }

		public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException("index", "Index out of bounds."); }
	}

	public struct Touch
	{
		public int fingerId { get; }

		public Vector2 position { get; }

		public Vector2 deltaPosition { get; }

		public float deltaTime { get; }

		public TouchPhase phase { get; }
	}

	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		static string FilePath { get { return Path.Combine(Application.DataRoot, "PlayerPrefs"); } }

		// Read at start from the app's data folder for this user and install; written again when the process ends.
		static PlayerPrefs()
		{
			if (File.Exists(FilePath))
			{
				using (BinaryReader r = new BinaryReader(File.OpenRead(FilePath)))
				{
					for (int n = r.ReadInt32(); n > 0; n--)
					{
						string key = r.ReadString();
						char type = r.ReadChar();
						_values[key] = type == 'i' ? r.ReadInt32() : type == 'f' ? r.ReadSingle() : (object)r.ReadString();
					}
				}
			}
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.DataRoot);
			// Written beside, then put in place, so another process of this install never reads half a file.
			string written = FilePath + "." + Environment.ProcessId;
			using (BinaryWriter w = new BinaryWriter(File.Create(written)))
			{
				w.Write(_values.Count);
				foreach (KeyValuePair<string, object> pair in _values)
				{
					w.Write(pair.Key);
					if (pair.Value is int) { w.Write('i'); w.Write((int)pair.Value); }
					else if (pair.Value is float) { w.Write('f'); w.Write((float)pair.Value); }
					else { w.Write('s'); w.Write((string)pair.Value); }
				}
			}
			File.Move(written, FilePath, true);
		}

		static T Get<T>(string key, T defaultValue)
		{
			object v;
			return _values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
		}

		public static void SetString(string key, string value) { _values[key] = value; }

		public static string GetString(string key) { return Get(key, string.Empty); }

		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

		public static void SetInt(string key, int value) { _values[key] = value; }

		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }

		public static void SetFloat(string key, float value) { _values[key] = value; }

		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }

		public static void DeleteKey(string key) { _values.Remove(key); }

		public static void DeleteAll() { _values.Clear(); }
	}

	public static class Random
	{
		static System.Random _random = new System.Random();

		public static int Range(int min, int max) { return min >= max ? min : _random.Next(min, max); }

		public static float Range(float min, float max) { return min + (float)_random.NextDouble() * (max - min); }

		public static float RandomRange(float min, float max) { return Range(min, max); }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					float x = Range(-1f, 1f), y = Range(-1f, 1f), z = Range(-1f, 1f);
					if (x * x + y * y + z * z <= 1f) return new Vector3(x, y, z);
				}
			}
		}
	}

	public static class Debug
	{
		[ThreadStatic] static bool _inHandler;

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture);
			if (type == LogType.Log) Console.Out.WriteLine(text);
			else Console.Error.WriteLine(type + ": " + text + (stackTrace == null ? string.Empty : "\n" + stackTrace));
			Application.LogCallback handler = Application._logCallback;
			if (handler == null || _inHandler) return;
			_inHandler = true;
			try
			{
				handler(text, stackTrace ?? string.Empty, type);
			}
			finally
			{
				_inHandler = false;
			}
		}

		public static void Log(object message) { Write(LogType.Log, message, null); }

		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }

		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }

		public static void LogError(object message) { Write(LogType.Error, message, null); }

		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace); }
	}
}

namespace UnityEngine
{
	// Layers are named in the project's settings, which are not here: the built-in "Default" is 0,
	// and each other name gets the next free number from 8 on, the first time it is asked for.
	public struct LayerMask
	{
		static readonly System.Collections.Generic.Dictionary<string, int> _layers = new System.Collections.Generic.Dictionary<string, int> { { "Default", 0 } };

		public static int NameToLayer(string layerName)
		{
			int layer;
			if (!_layers.TryGetValue(layerName, out layer))
			{
				layer = 8 + _layers.Count - 1;
				_layers[layerName] = layer;
			}
			return layer;
		}
	}
}

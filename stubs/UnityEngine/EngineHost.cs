// Not a Unity name: the hook by which a host program or a test does Unity's own part. Frame runs one frame
// (Start of new behaviours, due Invokes, Update, coroutines, LateUpdate, end of frame, destroys, a
// requested scene load) and advances Time by a fixed step; SceneBuilder builds a scene Application.LoadLevel
// asks for; BuildScenes names the scenes by build index (for LoadLevel by number); ResourcesRoot is
// where Resources.Load reads; HostMap sends WWW requests for a host name to a local "127.0.0.1:port";
// Build makes a live object holding components, filled as a prefab is (or from the lines of a prefab
// text, see Resources); Mouse moves and presses the mouse (pressing it sends OnMouseDown in the next frame; letting it go is seen as the button's release in the next frame); PressKey presses a key for a frame; TypeOnKeyboard types on the on-screen keyboard
// shown and presses done; ExecutionOrder is the project's script execution order (scripts with a lower
// number wake and start first when a scene or prefab is loaded; unlisted ones count 0); Reset clears everything
// (for tests).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal const float DeltaTime = 1f / 30f;
		static string _resourcesRoot;

		public static Action<string> SceneBuilder;

		public static readonly List<string> BuildScenes = new List<string>();

		public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>();

		public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

		public static string ResourcesRoot
		{
			get { return _resourcesRoot ?? (_resourcesRoot = FindResources(Directory.GetCurrentDirectory()) ?? FindResources(AppContext.BaseDirectory)); }
			set { _resourcesRoot = value; }
		}

		static string FindResources(string dir)
		{
			for (; dir != null; dir = Path.GetDirectoryName(dir))
			{
				string path = Path.Combine(dir, "001_LANDERA", "Resources");
				if (Directory.Exists(path)) return path;
			}
			return null;
		}

		public static void Frame()
		{
			try { Engine.Frame(DeltaTime); }
			finally { Input._mouseUp = Input._mousePressed = false; }
		}

		/// <summary>Moves the mouse to a screen point (pixels) and holds its left button down or lets it go.</summary>
		public static void Mouse(Vector2 screenPosition, bool down)
		{
			Input._mousePosition = new Vector3(screenPosition.x, screenPosition.y, 0f);
			// Let go after being held: the button is up for the next frame.
			if (Input._mouseDown && !down) Input._mouseUp = true;
			// Pressed after being up: OnMouseDown in the next frame.
			if (!Input._mouseDown && down) Input._mousePressed = true;
			Input._mouseDown = down;
		}

		/// <summary>Presses a key (Escape is the phone's back button): down for one frame, then let go.</summary>
		public static void PressKey(KeyCode key)
		{
			Input._keyDown = key;
			try { Frame(); }
			finally { Input._keyDown = null; }
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Frame();
		}

		/// <summary>The player types on the on-screen keyboard now shown and presses done; false when none is shown.</summary>
		public static bool TypeOnKeyboard(string text)
		{
			TouchScreenKeyboard shown = TouchScreenKeyboard._shown;
			if (shown == null || !shown.active) return false;
			shown.Type(text);
			return true;
		}

		public static GameObject Build(string name, params Type[] components)
		{
			GameObject go = Prefabs.Build(name, components);
			Engine.MakeLive(go);
			return go;
		}

		public static GameObject Build(string name, string[] prefabLines)
		{
			GameObject go = Resources.PrefabFromLines(name, prefabLines, name);
			Engine.MakeLive(go);
			return go;
		}

		public static void Reset()
		{
			Engine.Reset();
			Resources.Reset();
			PlayerPrefs.DeleteAll();
			Time.Reset();
			Mouse(Vector2.zero, false);
			Application._logCallback = null;
		}
	}
}

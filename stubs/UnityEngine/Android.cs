// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable) and on-screen
// keyboard (TouchScreenKeyboard). There is no Java VM here: a call does nothing and answers plainly (a
// Java object asked for is another empty stand-in, a string is empty, anything else its default); the
// keyboard keeps the text and state set on it, and closes done when a host or test types on it.
using System;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		internal readonly string _className;

		public AndroidJavaObject(string className, params object[] args) { _className = className; }

		internal static T Answer<T>(string className, string member)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + member);
			if (typeof(T) == typeof(string)) return (T)(object)string.Empty;
			return default(T);
		}

		public void Call(string methodName, params object[] args) { }

		public T Call<T>(string methodName, params object[] args) { return Answer<T>(_className, methodName); }

		public void CallStatic(string methodName, params object[] args) { }

		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(_className, methodName); }

		public T GetStatic<T>(string fieldName) { return Answer<T>(_className, fieldName); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public class TouchScreenKeyboard
	{
		public static bool hideInput { get; set; }

		public string text { get; set; }

		public bool active { get; set; }

		public bool done { get; private set; }

		public bool wasCanceled { get; }

		// The keyboard last opened: the one a host or test types on (EngineHost.TypeOnKeyboard).
		internal static TouchScreenKeyboard _shown;

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert = false)
		{
			return _shown = new TouchScreenKeyboard { text = text, active = true };
		}

		// The player types the text and presses the keyboard's done key: it closes, done.
		internal void Type(string typed)
		{
			text = typed;
			done = true;
			active = false;
		}
	}
}

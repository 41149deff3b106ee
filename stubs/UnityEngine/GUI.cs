// Stand-in for Unity's immediate-mode GUI (GUI, GUIContent, GUIStyle, GUISkin, GUIUtility, Event):
// nothing is drawn and nothing is pressed; each control hands back the value it was given.
namespace UnityEngine
{
	public class GUIContent
	{
		public string text;
		Texture _image;
		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, Texture image) { this.text = text; _image = image; }
	}

	public class GUIStyleState
	{
		public Color textColor;
		public Texture2D background;
	}

	public class RectOffset
	{
		public int left, right, top, bottom;
	}

	public class GUIStyle
	{
		// The stand-in's one font draws every line this many pixels high.
		const float kLineHeight = 16f;

		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState onHover = new GUIStyleState();
		public RectOffset padding = new RectOffset();

		// The height the content takes: its lines of text and the padding above and below; the
		// width does not wrap lines.
		public float CalcHeight(GUIContent content, float width)
		{
			int lines = string.IsNullOrEmpty(content.text) ? 1 : content.text.Split('\n').Length;
			return lines * kLineHeight + padding.top + padding.bottom;
		}
	}

	public class GUISkin : Object
	{
	}

	public enum FocusType { Passive }
	public enum EventType { Repaint, MouseUp }

	public class Event
	{
		static readonly Event _current = new Event();
		EventType _type = EventType.Repaint;

		public static Event current { get { return _current; } }
		public EventType GetTypeForControl(int controlID) { return _type; }
	}

	public static class GUIUtility
	{
		static int _lastID;
		public static int GetControlID(FocusType focus) { return ++_lastID; }
	}

	public static class GUI
	{
		public static Color backgroundColor = Color.white;

		public static bool Button(Rect position, string text) { return false; }
		public static bool Button(Rect position, GUIContent content, string style) { return false; }
		public static void Label(Rect position, string text) { }
		public static void Box(Rect position, string text, string style) { }
		public static string TextArea(Rect position, string text) { return text; }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
		public static int Toolbar(Rect position, int selected, string[] texts) { return selected; }
		public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount, GUIStyle style) { return selected; }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return scrollPosition; }
		public static void EndScrollView() { }
	}
}

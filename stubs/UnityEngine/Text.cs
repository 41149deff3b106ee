// Stand-in for Unity's TextMesh, TextAnchor and Font: text keeps what is set and draws nothing.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Font : Object
	{
	}

	public class TextMesh : Component
	{
		public string text;
	}
}

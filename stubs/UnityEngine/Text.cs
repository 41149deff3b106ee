// Stand-in for Unity's TextMesh and TextAnchor: text keeps what is set and draws nothing.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class TextMesh : Component
	{
		public string text;
	}
}

// Stand-in for Unity's UI Text (namespace UnityEngine.UI): keeps its text and draws nothing.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text;
	}
}

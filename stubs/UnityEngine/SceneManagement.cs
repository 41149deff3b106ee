// Stand-in for Unity's UnityEngine.SceneManagement and UnityEngine.Events: loading a scene by name goes
// the way of Application.LoadLevel (the host builds it); UnityAction is the engine's plain callback.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Application.LoadLevel(sceneName); }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
}

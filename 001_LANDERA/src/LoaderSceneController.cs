using UnityEngine;
using System.Collections;

/// <summary>
/// Controller of the loader scene (GlobalSceneManager.kLOADER_SCENE_NAME): loads the scene that
/// GlobalSceneManager left in PendingScenename, and once it has loaded hands its name to
/// HandleFinishedSceneLoad. It keeps itself alive across that load and goes away afterwards.
/// </summary>
public class LoaderSceneController : MonoBehaviour
{
	private IEnumerator Start()
	{
		string scene_name = GlobalSceneManager.Shared.PendingScenename;
		DontDestroyOnLoad(gameObject);

		yield return Application.LoadLevelAsync(scene_name);

		GlobalSceneManager.Shared.HandleFinishedSceneLoad(scene_name);
		Destroy(gameObject);
	}
}

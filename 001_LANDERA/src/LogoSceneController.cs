using UnityEngine;
using System.Collections;

/// <summary>
/// Controller of the first scene, "Logo": the logo shows while LSHSPController (kept with this object
/// across scenes) signs in, and once signed in the game goes on to the title scene.
/// </summary>
public class LogoSceneController : MonoBehaviour
{
	private IEnumerator Start()
	{
		while (!LSHSPController.Shared.IsLogin)
		{
			yield return null;
		}

		GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
	}
}

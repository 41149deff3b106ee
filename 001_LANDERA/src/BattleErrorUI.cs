/*
 * Error popup for a battle: on creation it attaches to the battle UI layer at z -5000. Set pauses
 * all audio and any camera shake and fixes the camera before filling three texts from locale keys.
 * Confirm exits through the loading screen and sets the scene to LOBBY.
 */
using UnityEngine;

public class BattleErrorUI : MonoBehaviour
{
	[SerializeField]
	tk2dTextMesh _title;

	[SerializeField]
	tk2dTextMesh _desc;

	[SerializeField]
	tk2dTextMesh _confirm;

	private void Awake()
	{
		this.transform.parent = BattleWorldManager.Shared.tmLayerUI;
		this.transform.Reset();

		this.transform.SetLocalZ(-5000);
	}

	public void Set(string title, string desc, string confirm)
	{
		AudioManager.Shared.PauseAll();
		if (MovingCamera.Shared != null)
		{
			MovingCamera.Shared.PauseShake();
			MovingCamera.Shared.IsFixedPosition = true;
		}

		this._title.text = TextLocaleDefinition.GetCurrentLocaleText(title);
		this._desc.text = TextLocaleDefinition.GetCurrentLocaleText(desc);
		this._confirm.text = TextLocaleDefinition.GetCurrentLocaleText(confirm);
	}

	void tk2dEvent_Confirm()
	{
		// 버튼이 눌림, 배틀 강제 종료
		ShotLoading.Shared.Exit();
		GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
	}
}

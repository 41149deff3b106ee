/*
 * Keeps the result panel that matches the current scene type and destroys the other two.
 */
using UnityEngine;

public class BattleResultUIController : MonoBehaviour
{
	[SerializeField] private BattleResultUIManager _battle;
	[SerializeField] private DungeonResultUIManager _dungeon;
	[SerializeField] private SecretResultUIManager  _secret;

	private void Awake()
	{
		// Any scene type other than these three leaves all three panels untouched.
		switch (GlobalSceneManager.Shared.CurrentSceneType)
		{
			case SceneType.BATTLE:
				DestroyImmediate(_dungeon.gameObject);
				DestroyImmediate(_secret.gameObject);
				_battle.gameObject.SetActive(true);
			break;
			case SceneType.Dungeon:
				DestroyImmediate(_battle.gameObject);
				DestroyImmediate(_secret.gameObject);
				_dungeon.gameObject.SetActive(true);
			break;
			case SceneType.Secret:
				DestroyImmediate(_battle.gameObject);
				DestroyImmediate(_dungeon.gameObject);
				_secret.gameObject.SetActive(true);
			break;
		}

	}
}

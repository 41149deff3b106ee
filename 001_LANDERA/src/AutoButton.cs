/*
 * Toggles battle auto play. It destroys itself when auto is not allowed, and one frame after start
 * copies the saved mode into its two layers and the shared manager's auto helper. The tk2d events
 * flip the layers, the helper and the saved flag together.
 */
using UnityEngine;
using System.Collections;

public class AutoButton : MonoBehaviour
{
	[SerializeField]
	private GameObject _activeLayer;

	[SerializeField]
	private GameObject _deactiveLayer;
	
	private void Awake()
	{
		if (!UserHelper.AutoEnable())
		{
			GameObject.Destroy(this.gameObject);
		}
	}

	private IEnumerator Start()
	{
		yield return null;

		if (UserHelper.IsAutoMode)
		{
			this._deactiveLayer.SetActive(false);
			this._activeLayer.SetActive(true);
			ActionBlockManager.Shared.abm.On(ActionBlockManager.Shared);
		}
		else
		{
			this._activeLayer.SetActive(false);
			this._deactiveLayer.SetActive(true);
			ActionBlockManager.Shared.abm.Off();
		}
	}

	private void tk2dEvent_OnActiveAuto()
	{
		this._deactiveLayer.SetActive(false);
		this._activeLayer.SetActive(true);
		ActionBlockManager.Shared.abm.On(ActionBlockManager.Shared);
		UserHelper.IsAutoMode = true;
	}

	private void tk2dEvent_OnDeactiveAuto()
	{
		this._activeLayer.SetActive(false);
		this._deactiveLayer.SetActive(true);
		ActionBlockManager.Shared.abm.Off();
		UserHelper.IsAutoMode = false;
	}
}

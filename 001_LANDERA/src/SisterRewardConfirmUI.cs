using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Result popup listing the helper sisters a stage clear unlocked; closing it runs the callback
/// given with the list.
/// </summary>
public class SisterRewardConfirmUI : Popup
{
	[SerializeField] protected tk2dTextMesh _txtSisters;

	private VoidDelegate _onClose;

	public override void Init()
	{
	}

	/// <summary>
	/// Lists the sisters by name, one a line; an id without a definition is shown as it is.
	/// </summary>
	public void SetPopup(List<string> sister_ids, VoidDelegate on_close)
	{
		_onClose = on_close;

		List<string> names = new List<string>();
		foreach (string id in sister_ids)
		{
			SisterSkillDefinition def = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(id);
			names.Add(def == null ? id : TextLocaleDefinition.GetCurrentLocaleText(def.SisterName));
		}
		_txtSisters.text = string.Join("\n", names.ToArray());
	}

	/// <summary>
	/// Puts the camera's near plane back where the result screen moved it to show this popup.
	/// </summary>
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
		Camera.main.nearClipPlane += 10000;

		VoidDelegate onClose = _onClose;
		_onClose = null;
		if (onClose != null)
			onClose();
	}

	private void tk2dEvent_OnConfirm()
	{
		Exit();
	}
}

/*
 * Shows a training confirmation popup with a character model, its name, the current and target
 * training step, and the bonus percent for the target step. SetUnit creates the model once and
 * reuses it afterwards. Confirming closes the popup first and then runs the collected callbacks
 * once.
 */
using UnityEngine;

public class TrainConfirmUI : Popup
{
	public tk2dTextMesh trainingBefore;
	public tk2dTextMesh trainingAfter;
	public tk2dTextMesh	addPercent;
	public tk2dTextMesh unitName;

	public VillageUnit unit;
	public Transform unitParent;

	public event VoidDelegate OnConfirm;

	public override void Init()
	{
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);

		if (unit != null) {
			unit.Dispose();
		}
	}
	
	public void SetUnit(BattleUnitDefinition definition, int step, int max_step, int level, VoidDelegate on_confirm)
	{
		// Added rather than assigned; the callbacks are cleared only after they fire in
		// tk2dEvent_Confirm.
		OnConfirm += on_confirm;

		if (unit == null) {
			if (definition.Costume == null) {
				unit = VillageUnit.New(definition.character, null, unitParent, Vector3.zero);
			} else {
				unit = VillageUnit.NewWithCostume(definition.character, null, definition.Costume, unitParent, Vector3.zero);
			}
		} else {
			unit.Costume = definition.Costume;
			unit.CharDefinition = definition.character;
		}
		unitName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);
		// ReinforceFactor times the target step, e.g. a factor of 5 and max_step 3 show "+15%".
		addPercent.text = string.Format("+{0}%", GlobalSettingData.Shared.ReinforceFactor * max_step);
		trainingBefore.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_STEP"), step);
		trainingAfter.text = string.Format("{0} {1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_STEP"), max_step);
		unit.HasWeapon = false;
	}

	public void tk2dEvent_Confirm()
	{
		Exit();
		if (OnConfirm != null)
		{
			OnConfirm();
			OnConfirm = null;
		}
	}
}

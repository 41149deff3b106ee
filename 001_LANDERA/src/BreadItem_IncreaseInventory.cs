/*
 * Shows the localized bread limit description with the configured increase amount, and passes the
 * increase request on to the manager given in Init.
 */
using UnityEngine;

public class BreadItem_IncreaseInventory : MonoBehaviour
{
	UnitTrainUIManager _owner = null;

	[SerializeField] tk2dTextMesh _txtDescription = null;

	public void Init(UnitTrainUIManager owner)
	{
		_owner = owner;
		
		// set
		if (_txtDescription != null) {
			_txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_ITEM_DESC"), GlobalSettingData.Shared.BreadLimitIncrease);
		}
	}
	
	public void OnIncreaseInventory()
	{
		_owner.HttpRequest_IncreaseInventory();
	}
}

/*
 * Warning popup for a passive skill that shows its icon, its name and an ultimate or special
 * label. The OK and Cancel buttons store the result, and Exit passes it to OnClose before removing
 * the popup from the manager.
 */
using UnityEngine;

public class MaxLevelSkillWarning : Popup
{
	[SerializeField] private tk2dSprite			_sprIcon;
	[SerializeField] private GameObject			_ultimateEffect;
	[SerializeField] private tk2dTextMesh		_txtType;
	[SerializeField] private tk2dTextMesh		_txtName;
	
	public PopupResultDelegate					OnClose;

	/// <summary>
	/// Holds its previous value if Exit is reached without either button handler.
	/// </summary>
	PopupResult									_popupResult;

	public override void Init()
	{
	}

	public override void Exit()
	{
		// Unlike LearnRuneConfirmUI, OnClose runs before the popup leaves the manager's list.
		if (OnClose != null) OnClose(this, _popupResult);
		PopupUIManager.Shared.ListPop(this);
	}

	public void Set(PassiveSkillDefinition definition)
	{
		_sprIcon.SetSprite(ResourceManager.Shared.AllSkillCollection, definition.Icon);

		// Only ULTIMATE skills show the extra effect and the ultimate label; every other type gets
		// the special label.
		bool ult = definition.Type == PassiveSkillDefinition.ETYPE.ULTIMATE;
		_ultimateEffect.SetActive(ult);
		if (ult)
		{
			_txtType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_SKILL_ULTIMATE");
		}
		else
		{
			_txtType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_SKILL_SPECIAL");
		}
		
		_txtName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.Name);
	}
	
	void tk2dEvent_BtnOK()
	{
		_popupResult = PopupResult.OK;
		Exit();
	}

	void tk2dEvent_BtnCancel()
	{
		_popupResult = PopupResult.CANCEL;
		Exit();
	}
}

/*
 * Popup that confirms either a skill rune purchase or a weapon remodel, with a toggle to choose
 * between the normal cost and a point cost. SetSkillLayer or SetWeaponLayer shows one of the two
 * layers and stores the caller that the matching confirm button reports back to. Init publishes
 * the instance through Shared, and Exit clears it again.
 */
using UnityEngine;

public class PointConfirmUI : Popup 
{
	[SerializeField] private tk2dTextMesh	txtTitle = null;
	[SerializeField] private tk2dTextMesh 	txtDesc = null;
	[SerializeField] private tk2dTextMesh	txtMaintext = null;
	
	
	[SerializeField] private GameObject		goSkillLayer = null;
	[SerializeField] private tk2dUIToggleButtonGroup 	toggleSkill = null;
	[SerializeField] private tk2dTextMesh	txtHonor = null;
	[SerializeField] private tk2dTextMesh	txtGold_skill = null;
	[SerializeField] private tk2dTextMesh	txtPoint_skill = null;
	[SerializeField] private tk2dTextMesh	txtPointDesc1_skill = null;
	[SerializeField] private tk2dTextMesh	txtPointDesc2_skill = null;
	
	[SerializeField] private GameObject		goWeaponLayer = null;
	[SerializeField] private tk2dUIToggleButtonGroup 	toggleWeapon = null;
	[SerializeField] private tk2dTextMesh	txtGold_weapon = null;
	[SerializeField] private tk2dTextMesh	txtPoint_weapon = null;
	[SerializeField] private tk2dTextMesh 	txtGoldDesc_weapon = null;
	[SerializeField] private tk2dTextMesh	txtPointDesc1_weapon = null;
	[SerializeField] private tk2dTextMesh	txtPointDesc2_weapon = null;
	

	

	private RuneUIController runeUIController;
	private Rune_ItemView runeItem;
	private RemodelUIView remodelUIView;
	private int remodelPoint;

	/// <summary>
	/// Instance set in Init and cleared in Exit; it is null while no such popup is open.
	/// </summary>
	public static PointConfirmUI Shared { get { return _shared; } }
	private static PointConfirmUI _shared;

	public override void Init()
	{
		_shared = this;
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
		_shared = null;
	}

	public override void OnReactive()
	{
	}

	/// <summary>
	/// Gold and honor labels start at 0, and each matching cost entry overwrites them, so a
	/// repeated type shows its last value. The point cost always comes from the global setting.
	/// </summary>
	public void SetSkillLayer(RuneUIController cont, Rune_ItemView item)
	{
		runeUIController = cont;
		runeItem = item;

		goSkillLayer.SetActive(true);
		goWeaponLayer.SetActive(false);
		txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_CONFIRM_TITLE");
		txtDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SKILL_TEACH_POINT_POPUP_NAME");
		txtMaintext.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_CONFIRM_DESC");
		
		txtPointDesc1_skill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SKILL_TEACH_POINT_POPUP_DESC");
		txtPointDesc2_skill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SKILL_TEACH_POINT_POPUP_DESC2");
		
		txtHonor.text = string.Format("{0}", 0);
		txtGold_skill.text = string.Format("{0}", 0);
		foreach (PassiveSkillDefinition.LearnCost cost in item.Def.Cost)
		{
			switch (cost.Type)
			{
			case PassiveSkillDefinition.LearnCost.ETYPE.GOLD:
				txtGold_skill.text = string.Format("{0}", cost.Value);
				break;
				
			case PassiveSkillDefinition.LearnCost.ETYPE.HONOR:
				txtHonor.text = string.Format("{0}", cost.Value);
				break;
			}
		}

		txtPoint_skill.text = string.Format("{0}", GlobalSettingData.Shared.pointSkillTeach);
	}

	/// <summary>
	/// Looks up the point cost by grade and keeps it for BtnConfirmWeapon. When the grade is not in
	/// the table, the point label is not set and remodelPoint keeps its previous value.
	/// </summary>
	public void SetWeaponLayer(RemodelUIView view, int grade, int cost)
	{
		remodelUIView = view;

		goSkillLayer.SetActive(false);
		goWeaponLayer.SetActive(true);
		txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_CHECK_TITLE");
		txtDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SKILL_TEACH_POINT_POPUP_NAME");
		txtMaintext.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_CHECK_DESC");
		
		txtGoldDesc_weapon.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SKILL_CONVERT_POINT_POPUP_DESC_1");
		txtPointDesc1_weapon.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SKILL_CONVERT_POINT_POPUP_DESC_2");
		txtPointDesc2_weapon.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SKILL_CONVERT_POINT_POPUP_DESC_3");
		
		txtGold_weapon.text = string.Format("{0}", cost);
		
		if(GlobalSettingData.Shared.pointWeaponConvertTable.ContainsKey(grade))
		{
			remodelPoint = (int)GlobalSettingData.Shared.pointWeaponConvertTable[grade];
			txtPoint_weapon.text = string.Format("{0}", remodelPoint);
		}
	}


	/// <summary>
	/// Toggle 0 learns with the normal cost. Toggle 1 first checks the local point balance against
	/// the global point cost and returns, keeping the popup, when the check fails.
	/// </summary>
	private void BtnConfirmSkill()
	{
		switch(toggleSkill.SelectedIndex)
		{
		case 0:
			runeUIController.OnLearn(false);
			break;
		case 1:
			if(!UserHelper.CheckLocalCost(GoodsType.POINT, GlobalSettingData.Shared.pointSkillTeach, null)) return;
			
			runeUIController.OnLearn(true);
			break;
		}
	}

	/// <summary>
	/// Works like BtnConfirmSkill, but checks against the point cost stored by SetWeaponLayer.
	/// </summary>
	private void BtnConfirmWeapon()
	{
		switch(toggleWeapon.SelectedIndex)
		{
		case 0:
			remodelUIView.DoRemodel(false);
			break;
		case 1:
			if(!UserHelper.CheckLocalCost(GoodsType.POINT, remodelPoint, null)) return;

			remodelUIView.DoRemodel(true);
			break;
		}
	}
}

/*
 * A popup for editing the practice scarecrow's base stats. Init takes the scarecrow from
 * PracticeController, records each stat in the static InitPropValues table and sets up one scroll
 * bar per stat. The scroll bars then write edits into that table. Exit copies every table entry
 * onto the unit's BaseProps and closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class PracticeStatUI : Popup {
	public enum eCrowProps
	{
		DEF,
		RST,
		DODGE,
		DMG_MANIPULATE,
		ATK_DMG,
		NORMAL_PENETRATE,
		MAGIC_PENETRATE,
		HIT_RATE,
	}
	
	BattleUnit unitScareCrow;
	public List<PracticeStatScrollBar> objScrolls =new List<PracticeStatScrollBar>();
	
	/// <summary>
	/// This table is static, so its values persist across popup instances and are shared with
	/// PracticeStatScrollBar.
	/// </summary>
	public static Dictionary<eCrowProps, float> InitPropValues = new Dictionary<eCrowProps, float>();
	public override void Init()
	{
		unitScareCrow= PracticeController.Shared.scarecrow;
		AudioManager.Shared.Play("SND_MENU_SKILLRUNE", false);
		
		unitScareCrow= PracticeController.Shared.scarecrow;
		
		for(int i = 0; i < objScrolls.Count; ++i)
		{
			// Bars map to enum values by list position, so objScrolls[2] drives DODGE, and the
			// list must follow the enum order.
			eCrowProps e= (eCrowProps)i;
			InitPropValues[e] = GetBaseValues(e);
			objScrolls[i].SetScrollBar(e, GetBaseValues(e), GetMaxBaseValues(e), IsRatio(e));
		}
		
	}
	public override void Exit()
	{
		foreach(eCrowProps prop in System.Enum.GetValues(typeof(eCrowProps)))
		{
			float v  = InitPropValues[prop];
			switch(prop)
			{
			
			case eCrowProps.DEF:
				unitScareCrow.BaseProps.defense = v;
			break;
			
			case eCrowProps.RST:
				unitScareCrow.BaseProps.resist = v;
			break;
			
			case eCrowProps.DODGE:
				unitScareCrow.BaseProps.dodge = v;
			break;
			
			case eCrowProps.DMG_MANIPULATE:
				unitScareCrow.BaseProps.damageManipulateRatio = v;
			break;
			
			case eCrowProps.ATK_DMG:
				unitScareCrow.BaseProps.attackDamage = v;
			break;
			
			case eCrowProps.NORMAL_PENETRATE:
				unitScareCrow.BaseProps.normalPenetrate = v;
			break;
			
			case eCrowProps.MAGIC_PENETRATE:
				unitScareCrow.BaseProps.magicPenetrate = v;
			break;
			
			case eCrowProps.HIT_RATE:
				unitScareCrow.BaseProps.hitRate = v;
			break;
			
			default:
			break;	
			}
		}
		PracticeController.Shared.scarecrow = unitScareCrow;
		PopupUIManager.Shared.ListPop(this, false);
		
	}
	
	/// <summary>
	/// Stats without a case here return 0.
	/// </summary>
	float GetBaseValues(eCrowProps prop){
		switch(prop)
		{
		case eCrowProps.DEF:
		return unitScareCrow.BaseProps.defense;
		
		case eCrowProps.RST:
		return unitScareCrow.BaseProps.resist;
		
		case eCrowProps.DODGE:
		return unitScareCrow.BaseProps.dodge;
		
		case eCrowProps.DMG_MANIPULATE:
		return unitScareCrow.BaseProps.damageManipulateRatio;
		
		case eCrowProps.ATK_DMG:
		return unitScareCrow.BaseProps.attackDamage;
		
		case eCrowProps.NORMAL_PENETRATE:
		return unitScareCrow.BaseProps.normalPenetrate;
		
		case eCrowProps.MAGIC_PENETRATE:
		return unitScareCrow.BaseProps.magicPenetrate;
		
		case eCrowProps.HIT_RATE:
		return unitScareCrow.BaseProps.hitRate;
		}
		return 0;
		
	}
	
	/// <summary>
	/// DEF and RST range up to 1000, attack damage and the penetrations up to 2000, and the
	/// fractional stats up to 1.
	/// </summary>
	float GetMaxBaseValues(eCrowProps prop){
		switch(prop)
		{
		
		case eCrowProps.DEF:
		case eCrowProps.RST:
		return 1000f;
		
		
		case eCrowProps.ATK_DMG:
		case eCrowProps.NORMAL_PENETRATE:
		case eCrowProps.MAGIC_PENETRATE:
		return 2000f;
		
		case eCrowProps.DODGE:
		case eCrowProps.DMG_MANIPULATE:
		case eCrowProps.HIT_RATE:
		default:
		return 1f;
		}
		
	}
	
	/// <summary>
	/// Stats with a maximum of 1 are fractions, which the scroll bar shows multiplied by 100.
	/// </summary>
	bool IsRatio(eCrowProps prop){
		switch(prop)
		{
		case eCrowProps.DEF:
		case eCrowProps.RST:
		case eCrowProps.ATK_DMG:
		case eCrowProps.NORMAL_PENETRATE:
		case eCrowProps.MAGIC_PENETRATE:
		return false;
		
		default:
		return true;
		
		}
		
	}
	
}

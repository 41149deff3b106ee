/*
 * Popup that shows what resetting a stage costs and rewards, and sends the reset request. Set
 * finds the stage's PlayableSubscenario by chapter and priority, shows the previous and current
 * price from the reopen count, and fills the first-clear and repeat-clear reward slots. The OK
 * button posts "reset_subscenario" for the selected chapter and stage. A successful reply
 * refreshes the stage select UI, closes the popup and shows a confirmation box.
 */
using UnityEngine;
using System.Collections;

public class SoulReset : Popup {

	[SerializeField]
	private tk2dSprite	sprCurrentRewardType;
	[SerializeField]
	private tk2dTextMesh	txtCurrentRewardValue;
	[SerializeField]
	private tk2dSprite	sprAfterRewardType;
	[SerializeField]
	private tk2dTextMesh	txtAfterRewardValue;
	[SerializeField]
	private GameObject	goPriceBefore;
	[SerializeField]
	private tk2dTextMesh	txtPriceValueBefore;
	[SerializeField]
	private tk2dTextMesh	txtPriceValue;
	
	private StageDefinition _definition;
	
	
	public override void Init ()
	{
		
	}
	
	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
	
	public void Set(StageDefinition definition)
	{
		_definition = definition;
		
		// Priority is treated as 1-based: priority 3 reads index 2. An unknown chapter yields a
		// null list, which throws here.
		PlayableSubscenario playableSubscenario = PlayableSubscenario.GetValue(_definition.ChapterID)[_definition.Priority - 1];
		
		// Price is base cost plus reopen count times the added cost; the old price uses one fewer
		// reopen and is shown only after a reopen. Example: cost 50, add 20, two reopens give 70
		// before and 90 now.
		if( playableSubscenario.ReopenCount > 0 )
		{
			goPriceBefore.SetActive(true);
			txtPriceValueBefore.text = (GlobalSettingData.Shared.HolyGrailPurchaseCost +  (playableSubscenario.ReopenCount - 1) * GlobalSettingData.Shared.HolyGrailPurchaseAdditionalCost).ToString();
		}
		else
		{
			goPriceBefore.SetActive(false);
		}
		
		txtPriceValue.text = (GlobalSettingData.Shared.HolyGrailPurchaseCost +  playableSubscenario.ReopenCount * GlobalSettingData.Shared.HolyGrailPurchaseAdditionalCost).ToString();

		//First Clear Reward Type and Value
		if( _definition.FirstClearRewardType != EREWARD_TYPE.RANDOMBOX )
		{
			// Reward types with no mapped icon give null, and the sprite is then left unchanged.
			string spriteFileName = GetRewardTypeSprFileName( _definition.FirstClearRewardType);
			
			if( !string.IsNullOrEmpty(spriteFileName))
			{
				sprCurrentRewardType.SetSprite(spriteFileName);
			}
			
			sprCurrentRewardType.transform.SetScaleX(1);
			sprCurrentRewardType.transform.SetScaleY(1);
			sprCurrentRewardType.transform.SetLocalX(24);
			sprCurrentRewardType.transform.SetLocalY(3);

			int value = _definition.FirstClearRewardValue;
			if(playableSubscenario.IsEvent == true)
			{
				// The event bonus is the ceiling of value times the floor-event factor: 100 with
				// 0.5 gives 150.
				value += Mathf.CeilToInt(_definition.FirstClearRewardValue * GlobalSettingData.Shared.SoulRegionFloorEvent);
			}

			txtCurrentRewardValue.gameObject.SetActive(true);
			txtCurrentRewardValue.text = value.ToString();


		}
		else
		{
			// Random boxes show an icon chosen by key at half scale, with no number; an unmatched
			// key leaves the sprite unchanged.
			switch(  _definition.FirstClearRewardValueKey )
			{
			case "RANDOMBOX_SOLTAR_9" :
				sprCurrentRewardType.SetSprite("ui_item_common_weapon_03_2");
				break;

			case "RANDOMBOX_SOLTAR_9_PLUS":
				sprCurrentRewardType.SetSprite("ui_item_common_weapon_05_2");
				break;
			}
			
			sprCurrentRewardType.transform.SetScaleX(0.5f);
			sprCurrentRewardType.transform.SetScaleY(0.5f);

			sprCurrentRewardType.transform.SetLocalX(57);
			sprCurrentRewardType.transform.SetLocalY(-13.5f);
			
			txtCurrentRewardValue.gameObject.SetActive(false);

		}
		
		
		//Clear Reward Type and Value
		
		if( _definition.FirstClearRewardType != EREWARD_TYPE.RANDOMBOX )
		{
			string spriteFileName = GetRewardTypeSprFileName( _definition.ClearRewardType);
			
			if( !string.IsNullOrEmpty(spriteFileName))
			{
				sprAfterRewardType.SetSprite(spriteFileName);
			}
			
			sprAfterRewardType.transform.SetScaleX(1);
			sprAfterRewardType.transform.SetScaleY(1);
			sprAfterRewardType.transform.SetLocalX(24);
			sprAfterRewardType.transform.SetLocalY(3);

			int value = _definition.ClearRewardValue;
			if(playableSubscenario.IsEvent == true)
			{
				value += Mathf.CeilToInt(_definition.FirstClearRewardValue * GlobalSettingData.Shared.SoulRegionFloorEvent);
			}
			
			txtAfterRewardValue.gameObject.SetActive(true);
			txtAfterRewardValue.text = value.ToString();
		}
		else
		{
			switch(  _definition.FirstClearRewardValueKey )
			{
			case "RANDOMBOX_SOLTAR_9" :
				sprAfterRewardType.SetSprite("ui_item_common_weapon_03_2");
				break;
				
			case "RANDOMBOX_SOLTAR_9_PLUS":
				sprAfterRewardType.SetSprite("ui_item_common_weapon_05_2");
				break;
			}
			

			sprAfterRewardType.transform.SetScaleX(0.5f);
			sprAfterRewardType.transform.SetScaleY(0.5f);
			

			sprAfterRewardType.transform.SetLocalX(57);
			sprAfterRewardType.transform.SetLocalY(-13.5f);
			
			txtAfterRewardValue.gameObject.SetActive(false);
			
		}
	}
	/// <summary>
	/// Only the six listed reward types map to an icon name; any other type gives null.
	/// </summary>
	private string GetRewardTypeSprFileName(EREWARD_TYPE  rewardType)
	{
		string phrase = null;	
		
		switch( rewardType)
			
	    {
			case EREWARD_TYPE.GOLD:
				phrase = "ui_icon_coin_01";
				break;
			
			case EREWARD_TYPE.JEWEL:
				phrase = "ui_icon_crystal_01";
				break;
				
			case EREWARD_TYPE.POWDER:
				phrase = "ui_icon_crystal_s_01";
				break;

			case EREWARD_TYPE.PIECE:
				phrase = "ui_icon_crystal_s_02";
				break;

			case EREWARD_TYPE.CRYSTAL:
				phrase = "ui_icon_crystal_s_03";
				break;
				
			case EREWARD_TYPE.IRON :
				phrase = "ui_icon_iron_s";
				break;

		}
		
		return phrase;
	}
	
	/// <summary>
	/// Adds the chapter and stage ids to the player id table and sends the request. The tracking
	/// update runs straight after sending, without waiting for the reply.
	/// </summary>
	public void tk2dEvent_BtnOK()
	{
		Hashtable ID = NetHelper.PlayerIdParam;
		ID.Add("subscenario", SoulSelectUI.chapterID);
		ID.Add("stage", SoulSelectUI.stageID);
		
		NetCommunicator.NewRequest("reset_subscenario", ID, "reset_subscenario", null, HandleResponse).Call(true);
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.USE_RESOURCES);
	}
	
	/// <summary>
	/// A failed reply does nothing here, and the popup stays open.
	/// </summary>
	private void HandleResponse(NetCommunicator.Response res)
	{
		if(res.IsSucceed)
		{
			if( SoulSelectUI.Shared != null )
			{
				SoulSelectUI.Shared.UpdateCurrStageInfos();
			}
			Exit();
			ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_FLOOR_RESET_CONFIRM_TITLE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_SUBSCENARIO_FLOOR_RESET_CONFIRM_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.CONFIRM);
		}
	}
	
	private void ResetHeroesTime()
	{
		foreach(BattleUnitDefinition bud in PlayerInfo.Shared.ownUnits)
		{
			// Sets each owned unit's lockDate to one day before the current UTC time.
			bud.lockDate = System.DateTime.UtcNow.AddDays(-1);
		}
	}
}

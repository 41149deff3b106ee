/*
 * Popup that shows a weapon's sell details and sells the weapon through the server. SetWeapon must
 * run first: it stores the definition and success callback, then fills the name, attack, stars,
 * sell price, icon and class label. The sell button sends a sell_playerweapon request.
 * HandleResponse calls the callback, shows a gold reward popup when the reply carries gold, and
 * closes the popup either way.
 */
using UnityEngine;
using System.Collections;

public class WeaponSellUI : Popup 
{	
	OwnedWeaponDefinition definition = null;
	
	public tk2dTextMesh 		txtWeaponName = null;
	public tk2dTextMesh 		txtAttackValue = null;
	public tk2dTextMesh 		txtReward = null;
	public tk2dTextMesh 		txtEnchantDesc = null;
	public tk2dSprite			rewardType = null;
	
	
	public tk2dSprite 			weaponIcon = null;
	public tk2dSprite 			weaponClassType = null;
	
	public StarSetting 			star = null;
	
	public event VoidDelegate OnSellSuccess;
	
	public override void Init ()
	{
		// Nothing to do
	}
	
	public override void Exit ()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
	
	public void SetWeapon(OwnedWeaponDefinition d, tk2dSprite weapon_icon, VoidDelegate on_sell_success)
	{
		OnSellSuccess = on_sell_success;
		definition = d;
		star.SetStar(d.weaponDefinition.grade, StarSetting.Anchor.Center);
		txtWeaponName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.weaponDefinition.name);
		txtAttackValue.text = definition.weaponDefinition.attackDamage.ToString();
		// Bait weapons are priced by grade and keyname, and all other weapons by grade alone, with
		// a null keyname.
		if(d.IsBait())
			txtReward.text = WeaponSellCostData.GetSellCost(d.weaponDefinition.grade, d.weaponDefinition.keyname).ToString();
		else
			txtReward.text = WeaponSellCostData.GetSellCost(d.weaponDefinition.grade, null).ToString();
		
		// The currency icon goes 25 units left of the text's left edge. For text at x=100 with
		// center 10 and extents 30, the edge is at 80 and the icon at 55.
		var g_bounds = txtReward.GetEstimatedMeshBoundsForString(txtReward.text);
		rewardType.transform.SetLocalX( (txtReward.transform.localPosition.x - g_bounds.extents.x + g_bounds.center.x) - 25.0f);
		
		txtEnchantDesc.text = string.Empty;
		weaponIcon.SetSprite(weapon_icon.Collection, weapon_icon.spriteId);
		
		DashExtension.ChangeClassLabelByWeapon(weaponClassType, d.weaponDefinition.category.categoryType);		
	}

	void tk2dEvent_Exit()
	{
		Exit();
	}
	
	void tk2dEvent_Sell()
	{
		// The player id parameters are extended with the weapon keyname, and the reply is routed
		// to HandleResponse.
		var param = NetHelper.PlayerIdParam;
		param.Add("weaponid", definition.keyname);
		NetCommunicator.NewRequest("sell_playerweapon", param, "SellWeapon", null, new NetCommunicator.ResponseDelegate(HandleResponse)).Call(true);
		
		// Tracking is updated right after the request is sent, without waiting for the reply.
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[] { PlayerTrackingType.SELL_WEAPON, PlayerTrackingType.USER_ATTAINMENT });
	}
	
	void HandleResponse(NetCommunicator.Response res)
	{
		if(res.IsSucceed)
		{
			if(OnSellSuccess != null)
				OnSellSuccess();
			
			if(res.JsonHash.ContainsKey("sell_playerweapon") == true)
			{
				Hashtable sellResult = res.JsonHash["sell_playerweapon"] as Hashtable;
				int rewardGold = -1;
				if(sellResult.ContainsKey("gold") == true)
				{
					// The JSON hashtable holds gold as a boxed float, so it is unboxed to float
					// before truncating to int.
					rewardGold = (int)(float)sellResult["gold"];
					string imgName = EtcUtils.GetSingleRewardTextureName(EREWARD_TYPE.GOLD, rewardGold);
					SingleRewardPopup rewardPopup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, true).GetComponent<SingleRewardPopup>();
					
					rewardPopup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_TITLE"))
					.SetUpperLabel(string.Empty)
					.SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_DESC")))
					.SetImage(imgName, Vector2.one)
					.SetLowerLabel(rewardGold, EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.GOLD));
				}
			}	
		}
		
		// Exit also runs on failure, so the popup closes whatever the outcome.
		Exit();
	}
}

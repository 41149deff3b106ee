/*
 * Shows a sell popup for one owned character, with its model, level, class, stars and its sale
 * price now and at max level. The sell button asks for confirmation when the character is in the
 * party or a preset. Sell then clears it from the local party, sends the sale and preset refresh
 * requests and logs tracking. HandleResponse closes the popup. On success it removes the character
 * locally, runs the success callback and, when the server returns honor, queues a reward popup.
 */
using System;
using System.Collections;
using UnityEngine;

public class UnitSellUI : Popup {
	public tk2dTextMesh 	unitName;
	public UnitLevelSetting		unitLevel;
	public tk2dTextMesh		reward;
	public tk2dTextMesh 	maxReward;
	public tk2dTextMesh 	maxLevel;
	public tk2dSprite		unitClassLabel;

	public BattleUnitDefinition unitDefinition;
	public VillageUnit unit;
	public Transform unitParent;
	public StarSetting star;

	public tk2dSprite rewardType;
	public tk2dSprite smallRewardType;

	/// <summary>
	/// Reused for every sale: Sell fills it with the one key sent, and HandleResponse reads it back
	/// to remove that character locally.
	/// </summary>
	private ArrayList soldCharIds = new ArrayList();

	public event VoidDelegate OnSellSuccess;

	public override void Init()
	{
	}

	public override void Exit()
	{
		OnSellSuccess= null;
		unit.Dispose();

		PopupUIManager.Shared.ListPop(this,true);
	}

	/// <summary>
	/// Advances the model's animation each frame; unit must already have been set by SetPopup.
	/// </summary>
	void Update()
	{
		unit.AdvanceTime(Time.deltaTime);
	}

	public void SetPopup(BattleUnitDefinition definition, VoidDelegate on_sell_success)
	{
		OnSellSuccess += on_sell_success;
		unitDefinition = definition;

		if (unit == null) {
			unit = VillageUnit.New(definition.character, null, unitParent, Vector3.zero);
		} else {
			unit.CharDefinition = definition.character;
		}
		unitName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);
		unitLevel.SetLevel(definition.PlayerUnitExData.level, definition.PlayerUnitExData.maxLevel, false, string.Empty);
		maxLevel.text = string.Format("(LV{0} :", definition.PlayerUnitExData.maxLevel);
		// The price comes from the current level and the character's grade.
		reward.text = UnitSellCostData.GetReward(definition.PlayerUnitExData.level, definition.character.grade).ToString();

		Bounds bounds = reward.GetEstimatedMeshBoundsForString(reward.text);
		// Puts the price icon 25 units left of the text's left edge, localPosition.x + center.x -
		// extents.x; e.g. x 100, center 0 and extents 30 give 45.
		rewardType.transform.SetLocalX(reward.transform.localPosition.x - bounds.extents.x + bounds.center.x - 25);
		star.SetStar(definition.character.grade, StarSetting.Anchor.Center);
		// The closing parenthesis pairs with the "(LV" opened in maxLevel.
		maxReward.text = UnitSellCostData.GetReward(definition.PlayerUnitExData.maxLevel, definition.character.grade).ToString() + ")";

		bounds = maxReward.GetEstimatedMeshBoundsForString(maxReward.text);
		smallRewardType.transform.SetLocalX(maxReward.transform.localPosition.x - bounds.extents.x + bounds.center.x -13);

		unitClassLabel.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);
	}

	private void tk2dEvent_Exit()
	{
		Exit();
	}
	
	/// <summary>
	/// Party and preset members get an OK/cancel dialog whose OK runs Sell; other characters are
	/// sold at once.
	/// </summary>
	private void tk2dEvent_Sell()
	{
		if (PlayerInfo.Shared.CheckPartyMember(unitDefinition.key))
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_INPARTY_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_INPARTY"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, Sell, null);
		else if (PlayerInfo.Shared.CheckPresetMember(unitDefinition.key))
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_INPARTY_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_INPRESET"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, Sell, null);
		else
			Sell();
	}

	void Sell()
	{
		int partyIndex = 0;

		// Null slots are skipped but still counted. If the key is not found, partyIndex ends equal
		// to Count and nothing is cleared; e.g. party [A, null, B] when selling B gives 2.
		foreach (BattleUnitDefinition definition in PlayerInfo.Shared.party) {
			if (definition != null) {
				if (definition.key == unitDefinition.key) {
					break;
				}
			}
			partyIndex++;
		}

		if (partyIndex < PlayerInfo.Shared.party.Count) {
			PlayerInfo.Shared.party[partyIndex] = null;

			LobbyPartyGroup.Shared.Refresh();
		}

		// The same table, with charids added, goes to the sell and preset requests; the named
		// preset request takes PlayerIdParam again.
		Hashtable parameter = NetHelper.PlayerIdParam;
		
		soldCharIds.Clear();
		soldCharIds.Add(unitDefinition.key);
		parameter.Add("charids", soldCharIds);
		NetCommunicator.NewRequest("sell_playerchar", parameter, "SellUnit", null, HandleResponse).Call(true);
		NetCommunicator.NewRequest("get_playerpreset", parameter, "refreshPreset", null).Call(false);
		NetCommunicator.NewRequest("get_player_namedpresets", NetHelper.PlayerIdParam, "refreshNamedPreset", null).Call(false);

		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.SELL_HERO, PlayerTrackingType.USER_ATTAINMENT);
	}

	private void HandleResponse(NetCommunicator.Response res)
	{
		// The popup closes whether or not the sale succeeded; local data changes only on success.
		// Exit clears the success handler, so it is kept first.
		VoidDelegate on_sell_success = OnSellSuccess;
		Exit();

		if(res.IsSucceed)
		{
			// soldCharIds still holds the key from Sell, because it is cleared only when the next
			// sale starts.
			foreach (string key in soldCharIds) {
				BattleUnitDefinition soldUnit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(key);
				PlayerInfo.Shared.ownUnits.Remove(soldUnit);
				LocalDatabase.Shared.RemoveDefinition<BattleUnitDefinition>(key);
			}	

			if (on_sell_success != null)
			{
				on_sell_success();
			}

			if (res.JsonHash.ContainsKey("sell_playerchar"))
			{
				Hashtable unit_sell = res.JsonHash["sell_playerchar"] as Hashtable;
				int reward = -1;
				
				if (unit_sell.ContainsKey("honor"))
				{
					// unitDefinition is still set here, because Exit does not clear it.
					LobbyUIManager.Shared.StartUnitSellEvent(unitDefinition.characterKey);
					// The honor popup is deferred into this handler instead of opening at once.
					LobbyUIManager.OnUnitSellPopupEvent = () => {
						// The boxed value is unboxed as float and then truncated, e.g. 12.0 gives
						// 12.
						reward = (int)(float)unit_sell["honor"];

						string item_name = EtcUtils.GetSingleRewardTextureName(EREWARD_TYPE.HONOR, reward);

						SingleRewardPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, true).GetComponent<SingleRewardPopup>();
						popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HONOR_TITLE"))
							.SetUpperLabel(string.Empty)
							.SetDesc(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_HONOR_DESC")))
							.SetImage(item_name, Vector2.one)
							.SetLowerLabel(reward, EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.HONOR))
							.SetOnExit(LocalNewController.Shared.Refresh);
					};
				}
			}
		}
	}

}

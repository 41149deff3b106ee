/*
 * Popup that offers a jewel-paid reset of a unit's lock. Set fills in the face, the localised name
 * (with costume when present), the training label, the stars and the cost, and keeps the
 * definition and info for later. BtnBuy checks the jewel cost locally and sends the reset request.
 * On success, HandleResponse moves the lock date into the past, tells the info to unlock, and
 * closes the popup.
 */
using System;
using UnityEngine;

public class SoulUnitReset : Popup
{
	[SerializeField]
	private tk2dSprite _sprUnit;

	[SerializeField]
	private tk2dTextMesh _txtName;

	[SerializeField]
	private tk2dTextMesh _txtReinforce;

	[SerializeField]
	private StarSetting _star;

	[SerializeField]
	private tk2dTextMesh _txtJewel;

	[SerializeField]
	private GameObject _goReinforce;

	private BattleUnitDefinition _unitdefinition;

	private PartySelectUIUnitInfo _info;

	public override void Init()
	{
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}

	public void Set(BattleUnitDefinition def, PartySelectUIUnitInfo info)
	{
		_unitdefinition = def;
		_info = info;
		_sprUnit.SetSprite(def.GetUnitFaceTexture());
		if (def.Costume != null)
		{
			_txtName.text = string.Format("{0}\n({1})", TextLocaleDefinition.GetCurrentLocaleText(def.Costume.CostumeName), TextLocaleDefinition.GetCurrentLocaleText(def.character.name));
		}
		else
		{
			_txtName.text = TextLocaleDefinition.GetCurrentLocaleText(def.character.name);
		}
		// Training at or above the maximum shows MAX, a positive step shows +step, and zero hides
		// the reinforce object.
		if (def.trainingStep >= def.maxTrainingStep)
		{
			_txtReinforce.text = "MAX";
		}
		else if (def.trainingStep > 0)
		{
			_txtReinforce.text = string.Format("+{0}", def.trainingStep);
		}
		else
		{
			_goReinforce.SetActive(false);
		}
		_star.SetStar(def.character.grade, StarSetting.Anchor.Center);
		_txtJewel.text = string.Format("{0}", GlobalSettingData.Shared.HolyGrailCharacterResetCost);
	}

	private void BtnBuy()
	{
		// When the local check fails, no request is sent; Exit is handed to the check as its
		// callback.
		if (!UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.HolyGrailCharacterResetCost, Exit))
		{
			return;
		}
		var parameters = NetHelper.PlayerIdParam;
		parameters.Add("subscenario", SoulSelectUI.chapterID);
		parameters.Add("charid", _unitdefinition.key);
		NetCommunicator.NewRequest("reset_playerchar_lockdate", parameters, "reset_playerchar_lockdate", null, HandleResponse).Call(true);
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.USE_RESOURCES);
	}

	private void HandleResponse(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			// One day before now, so the stored lock date is already in the past.
			_unitdefinition.lockDate = DateTime.UtcNow.AddDays(-1.0);
			_info.UnlockReset();
			Exit();
		}
	}
}

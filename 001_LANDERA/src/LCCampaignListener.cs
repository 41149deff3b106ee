/*
 * Receives campaign callbacks from Toast Analytics and acts only on completed missions.
 * OnMissionComplete turns each "key|value" mission string into a reward entry and sends all of
 * them in one request. When the response flags completion, OnCompletePromotion shows a reminder
 * popup. The other callbacks have empty bodies, so those events have no effect here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using JsonFx.Json;

public class LCCampaignListener : Toast.Analytics.CampaignListener {
	// Implements CampaignListener

	private const string _kPROMOTION_REWARD_KEY = "cgp_reward";
	private const string _kTAG = "PROMOTION";

	public void OnCampaignClick(string callbackInfo){

	}

	// AdSpace Event Callback
	public void OnCampaignVisibilityChanged(string adspaceName, bool show){

	}

	public void OnCampaignLoadSuccess(string adspaceName){

	}
	
	public void OnCampaignLoadFail(string adspaceName, int errorCode, string errorMessage){

	}
	
	public void OnMissionComplete(List<string> missionList){
		if (missionList.Count == 0) {
			return;
		}

		var param                = NetHelper.PlayerIdParam;
		var rewardsArray         = new ArrayList();

		foreach (var mission in missionList) {
			// For "a|b" this adds key "a" and value "b". Parts after the second bar are ignored,
			// and strings with no bar are skipped.
			string[] data = mission.Split('|');
			if (data.Length > 1) {
				var rewardItem = new Hashtable();
				rewardItem.Add("key", data[0]);
				rewardItem.Add("value", data[1]);
				rewardsArray.Add(rewardItem);
			}
		}

		param.Add("appid", "YOUR_APP_ID");
		param.Add("rewards", rewardsArray);
		// The same constant names the request and the response field. The popup appears only when
		// the call succeeds and that field is true.
		NetCommunicator.NewRequest (_kPROMOTION_REWARD_KEY, param, _kPROMOTION_REWARD_KEY , null, delegate(NetCommunicator.Response r) {
			if(r.IsSucceed && r.JsonHash.ContainsKey(_kPROMOTION_REWARD_KEY))
			{
				bool isComplete = (bool)r.JsonHash[_kPROMOTION_REWARD_KEY];
				if(isComplete)
				{
					OnCompletePromotion();
				}
			}
		}).Call (true);
	}

	public void OnPromotionVisibilityChanged (bool show) {

	}

	private void OnCompletePromotion () {
		SimpleMessageBoxPopup popup  = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr  =TextLocaleDefinition.GetCurrentLocaleText("TEXT_PROMO_REMIND_TITLE");
		popup.MessageStr= TextLocaleDefinition.GetCurrentLocaleText("TEXT_PROMO_REMIND_DESC");
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
		popup.OnClose += (Popup p, PopupResult result) => {
			p.Exit();
		};
	}
}

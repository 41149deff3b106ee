using System.Collections.Generic;
using UnityEngine;

namespace Toast.Analytics
{
	/// <summary>
	/// Callback contract for ad-space, mission and promotion events. An implementer must define all
	/// six methods, even ones it ignores, since the interface supplies no bodies.
	/// </summary>
	public interface CampaignListener
    {
		/**
	     * Called with adspace when adspace is visible or not
	     * @param adspaceName
	     * @param show
	     */
        void OnCampaignVisibilityChanged(string adspaceName, bool show);

		/**
	     * Called with adspace when adspace is loaded
	     * @param adspaceName
	     */
        void OnCampaignLoadSuccess(string adspaceName);

		/**
	     * Called with adspace when adspace is loaded fail
	     * @param adspaceName
	     * @param errorCode
	     * @param errorMessage
	     */
        void OnCampaignLoadFail(string adspaceName, int errorCode, string errorMessage);

		/**
	     * Called with complete mission list when adspace is visible
	     * @param missionList
	     */
        void OnMissionComplete(List<string> missionList);
		
		/**
	     * Called when promotion is visible
	     * @param show
	     */
        void OnPromotionVisibilityChanged(bool show);
		
		/**
	     * Called when adspace click
	     * @param callbackInfo
	     */
        void OnCampaignClick(string callbackInfo);
    }
}

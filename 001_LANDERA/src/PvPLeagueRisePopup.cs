/*
 * Promotion popup: shows the player's current league name as "before" and the next league's name
 * as "after", and sets the league icon to the next league.
 */
using UnityEngine;

public class PvPLeagueRisePopup : Popup
{
	#region Inspector
	[SerializeField]
	private PvPLeague _league;
	[SerializeField]
	private tk2dTextMesh _before;
	[SerializeField]
	private tk2dTextMesh _after;
	#endregion

	#region Override Function
	public override void Init()
	{
		SetData();
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
	#endregion

	#region Member Function
	private void SetData()
	{
		_before.text = PvPResultData.GetLeagueName(PvPPlayerInfo.Shared.League);
		_after.text = PvPResultData.GetLeagueName(PvPResultData.GetNextLeague());
		_league.Set(PvPResultData.GetNextLeague());
	}
	#endregion
}

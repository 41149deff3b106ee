/*
 * Shows the honor, item and rating reward of a PvP round and where the rating bar would land. Init
 * picks the reward row: in the PvP scene a win reads the next round's key and a loss the current
 * one; elsewhere the current key is used. OnClick closes the popup and returns to the lobby only
 * from the PvP scene.
 */
using UnityEngine;

public class PVPRewardPopup : Popup
{
	#region Inspector
	[SerializeField] private tk2dTextMesh _round;
	[SerializeField] private PvPLeague _league;
	[SerializeField] private PvPBar _bar;
	[SerializeField] private tk2dTextMesh _rating;
	[SerializeField] private tk2dTextMesh _honor;
	[SerializeField] private tk2dTextMesh _weapon;
	#endregion

	#region Message
	void OnClick()
	{
		Exit();

		//lobby
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP)
			GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
	}
	#endregion

	#region Override Function
	public override void Init()
	{
		PvPRoundRewardData data;
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP)
		{
			if (BattleResultReadyScene.isFailed)
				data = PvPRoundRewardData.GetValue(PvPResultData.GetRewardDataKey());
			else
				data = PvPRoundRewardData.GetValue(PvPResultData.GetNextRewardDataKey());
		}
		else
			data = PvPRoundRewardData.GetValue(PvPResultData.GetRewardDataKey());

		_round.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_ROUNDNUMBER"), PvPPlayerInfo.Shared.StraightWin + 1);
		_honor.text = data.Honor.ToString();
		_weapon.text = data.Item.ToString();

		// Projected league rating after the reward; above GetLeagueTerm() it spills into the next
		// league. Example: 80 + 30 with term 100 gives 110 and moves on, while exactly 100 stays
		// and shows 100/100.
		int ratingVariation = PvPResultData.GetLeagueRating() + data.RatingVariation;
		if (ratingVariation > PvPResultData.GetLeagueTerm())
		{
			int term;
			ELEAGUE_TYPE resultType = PvPPlayerInfo.Shared.League;
			if (resultType != ELEAGUE_TYPE.MASTER)
			{
				// Relies on ELEAGUE_TYPE being ordered so ++ yields the next league; at MASTER the
				// bar is shown full instead.
				++resultType;
				ratingVariation = PvPPlayerInfo.Shared.Rating + data.RatingVariation - PvPResultData.GetNextLeagueRating();
				term = PvPResultData.GetNextLeagueTerm();
			}
			else
			{
				ratingVariation = PvPResultData.GetLeagueTerm();
				term = PvPResultData.GetLeagueTerm();
			}

			_rating.text = string.Format("{0}/{1}", ratingVariation, term);
			_league.Set(resultType);
			_bar.Value = ratingVariation / (float)term;
		}
		else
		{
			_rating.text = string.Format("{0}/{1}", ratingVariation, PvPResultData.GetLeagueTerm());
			_league.Set(PvPPlayerInfo.Shared.League);
			_bar.Value = ratingVariation / (float)PvPResultData.GetLeagueTerm();
		}
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
	#endregion
}

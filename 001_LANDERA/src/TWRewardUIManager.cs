/*
 * Shows the popup after a match when the rate setting is on, and otherwise closes at once. Init
 * shows the no-reward layer when the reward record is missing or of type NONE, and the reward
 * layer otherwise. The reward layer sets the league icon and reward, then runs Co_SetExp, which
 * counts the rating up frame by frame and then starts Co_SetChecks to reveal check marks one per
 * second. Exit stops both coroutines, leaves the multiplayer room, pops the popup and sets the
 * scene type to lobby.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TWRewardUIManager : Popup
{
	[SerializeField]
	GameObject _goRewardLayer;
	[SerializeField]
	GameObject _goNoRewardLayer;
	
	/// <summary>
	/// Check marks revealed in order; only the first TWRewardCount entries are shown.
	/// </summary>
	[SerializeField]
	GameObject[] _goChecks;
	
	[SerializeField]
	tk2dSprite _sprReward;
	[SerializeField]
	tk2dTextMesh _txtRewardValue;
	
	[SerializeField]
	GameObject _goEffect;
	
	[SerializeField]
	tk2dSprite _sprRLeague;
	[SerializeField]
	tk2dTextMesh _txtRLeague;
	[SerializeField]
	tk2dTextMesh _txtRRating;
	[SerializeField]
	tk2dUIProgressBar _barRRating;
	
	[SerializeField]
	tk2dSprite _sprNRLeague;
	[SerializeField]
	tk2dTextMesh _txtNRLeague;
	[SerializeField]
	tk2dTextMesh _txtNRRating;
	[SerializeField]
	tk2dUIProgressBar _barNRRating;
	
	TWRewardData _data;
	
	public override void Init()
	{
		if(GlobalSettingData.Shared.IsPvPSmashRateOn)
		{
			_data = TWRewardData.Get();
			if(_data == null || _data.rewardType == EREWARD_TYPE.NONE)
			{
				SetNoReward();
			}
			else
			{
				SetReward();
			}
		}
		else
		{
			Exit();
		}
	}
	
	public override void Exit()
	{
		LANDERA.Multi.MultiManager.LeaveRoom();
		
		// These coroutines are started by string name, and Unity stops such coroutines only
		// through the same string.
		StopCoroutine("Co_SetExp");
		StopCoroutine("Co_SetChecks");
		
		PopupUIManager.Shared.ListPop(this, true);
		GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
	}
	
	void SetReward()
	{
		_goNoRewardLayer.SetActive(false);
		_goRewardLayer.SetActive(true);
		
		// A league outside these four cases leaves the sprite and label as they are.
		switch(PvPPlayerInfo.Shared.League)
		{
		case ELEAGUE_TYPE.BRONZE:
			_sprRLeague.SetSprite("ui_pvp_icon_01");
			_txtRLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.BRONZE);
			break;
		case ELEAGUE_TYPE.SILVER:
			_sprRLeague.SetSprite("ui_pvp_icon_02");
			_txtRLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.SILVER);
			break;
		case ELEAGUE_TYPE.GOLD:
			_sprRLeague.SetSprite("ui_pvp_icon_03");
			_txtRLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.GOLD);
			break;
		case ELEAGUE_TYPE.MASTER:
			_sprRLeague.SetSprite("ui_pvp_icon_04");
			_txtRLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.MASTER);
			break;
		}
		EtcUtils.SetMultiReward(_sprReward, _data.rewardType, _data.val.ToString());
		_txtRewardValue.text = string.Format("X {0}", _data.val);
		
		StartCoroutine("Co_SetExp");
	}
	
	void SetNoReward()
	{
		_goNoRewardLayer.SetActive(true);
		_goRewardLayer.SetActive(false);

		switch(PvPPlayerInfo.Shared.League)
		{
		case ELEAGUE_TYPE.BRONZE:
			_sprNRLeague.SetSprite("ui_pvp_icon_01");
			_txtNRLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.BRONZE);
			break;
		case ELEAGUE_TYPE.SILVER:
			_sprNRLeague.SetSprite("ui_pvp_icon_02");
			_txtNRLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.SILVER);
			break;
		case ELEAGUE_TYPE.GOLD:
			_sprNRLeague.SetSprite("ui_pvp_icon_03");
			_txtNRLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.GOLD);
			break;
		case ELEAGUE_TYPE.MASTER:
			_sprNRLeague.SetSprite("ui_pvp_icon_04");
			_txtNRLeague.text = PvPResultData.GetLeagueName(ELEAGUE_TYPE.MASTER);
			break;
		}
		// Text and bar show the same ratio, e.g. rating 150 of term 300 gives "150/300" and a bar
		// value of 0.5.
		_txtNRRating.text = string.Format("{0}/{1}", PvPResultData.GetLeagueRating(), PvPResultData.GetLeagueTerm());
		_barNRRating.Value = (float)PvPResultData.GetLeagueRating() / (float)PvPResultData.GetLeagueTerm();
	}
	
	IEnumerator Co_SetExp()
	{
		_txtRRating.text = string.Format("{0}/{1}", PvPResultData.GetLeagueRating(), PvPResultData.GetLeagueTerm());
		_barRRating.Value = (float)PvPResultData.GetLeagueRating() / (float)PvPResultData.GetLeagueTerm();
		
		int sum = 0;
		// The step per frame is the rating times this frame's delta, floored, with a minimum of 1.
		// For example, rating 600 at 0.016 s gives 9 per frame, so the count-up takes about 67
		// frames.
		int delta = Mathf.FloorToInt(PvPResultData.GetLeagueRating() * Time.deltaTime);
		delta = Mathf.Max(delta, 1);
		_goEffect.SetActive(true);
		// The rating is re-read on every pass, and sum can overshoot it, so the lines after the
		// loop set the exact final value.
		while(sum < PvPResultData.GetLeagueRating())
		{
			_txtRRating.text = string.Format("{0}/{1}", sum, PvPResultData.GetLeagueTerm());
			_barRRating.Value = (float)sum / (float)PvPResultData.GetLeagueTerm();
			
			sum += delta;
			
			yield return null;
		}
		_txtRRating.text = string.Format("{0}/{1}", PvPResultData.GetLeagueRating(), PvPResultData.GetLeagueTerm());
		_barRRating.Value = (float)PvPResultData.GetLeagueRating() / (float)PvPResultData.GetLeagueTerm();
		
		// Checks start only after the count-up ends.
		StartCoroutine("Co_SetChecks");
	}
	
	IEnumerator Co_SetChecks()
	{
		for(int i = 0; i < _goChecks.Length; ++i)
		{
			// Indices at or past TWRewardCount are skipped without waiting, so the coroutine ends
			// right after the last shown check.
			if(i < PlayerInfo.Shared.TWRewardCount)
			{
				_goChecks[i].SetActive(true);
				yield return new WaitForSeconds(1f);
			}
		}
	}
}

/*
 * Fills a PvP result popup. Init writes the title and description, spawns the party's units, then
 * totals the rating, honor and item rewards into the score, fame and heart labels. Whether the run
 * failed is read from BattleResultReadyScene.isFailed, and the league and streak are read from
 * PvPPlayerInfo.Shared. Spawned units are kept in units and advanced by Update, because their own
 * updating is switched off. SetLeague is a separate call that shows either the current league or
 * PvPResultData's next one.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvPWin10 : global::Popup
{
	/// <summary>
	/// Exit invokes this and then clears it, so a second Exit does not call it again.
	/// </summary>
	public VoidDelegate OnConfirm;

	[SerializeField] private tk2dTextMesh _title;
	[SerializeField] private tk2dTextMesh _desc;
	[SerializeField] private tk2dTextMesh _score;
	[SerializeField] private tk2dTextMesh _fame;
	[SerializeField] private tk2dTextMesh _heart;
	[SerializeField] private tk2dTextMesh _leagueText;

	[SerializeField] private PvPLeague _league;
	[SerializeField] private tk2dTextMesh[] _unitName;
	[SerializeField] private StarSetting[] _unitStar;
	[SerializeField] private Transform[] _unitPivot;
	[SerializeField] private tk2dTextBoxHelper _scoreStyle;
	[SerializeField] private tk2dTextBoxStyleData _27_22_win;
	[SerializeField] private tk2dTextBoxStyleData _27_09_lose;
	
	List<VillageUnit> units = new List<VillageUnit>();
	
	public override void Init ()
	{
		SetTitle();
		SetUnits();
		SetResult();
	}

	public void SetLeague(bool newLeague)
	{
		ELEAGUE_TYPE league = newLeague ? PvPResultData.GetNextLeague() : PvPPlayerInfo.Shared.League;
		_league.Set(league);
		_leagueText.text = league.ToString();
	}

	public override void Exit ()
	{
		if (OnConfirm != null)
			OnConfirm.Invoke();

		OnConfirm = null;
		PopupUIManager.Shared.ListPop(this, true);
	}

	void SetTitle()
	{
		if(BattleResultReadyScene.isFailed)
		{
			_title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_LOSE_TITLE");
			_desc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_5WIN_FAIL_SUBTITLE"),PvPPlayerInfo.Shared.StraightWin);
		}
		else
		{
			_title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_10WIN_TITLE");
			_desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_10WIN_SUBTITLE");
		}
	}

	void SetResult()
	{
		// prefix picks the reward table for the current league, and min is that league's lowest
		// rating; any other league leaves min at 0.
		string prefix = string.Empty;
		int min = 0;
		switch(PvPPlayerInfo.Shared.League)
		{
			case ELEAGUE_TYPE.BRONZE: prefix = "BR_{0}"; min = 0;							break;
			case ELEAGUE_TYPE.SILVER: prefix = "SI_{0}"; min = GlobalSettingData.Shared.PvPBronzeMax;	break;
			case ELEAGUE_TYPE.GOLD: prefix = "GO_{0}"; min = GlobalSettingData.Shared.PvPSilverMax;		break;
			case ELEAGUE_TYPE.MASTER: prefix = "MA_{0}"; min = GlobalSettingData.Shared.PvPGoldMax;		break;
		}
		
		PvPResultData result = PvPResultData.Get();
		int score = 0;
		int fame = 0;
		int heart = 0;
		int cur = result.CurrentRating;
		PvPRoundRewardData reward;
		int change = cur;
		bool appliable = false;
		// Walks rounds 5 down to 1 (key index i+1), starting from the current rating and
		// subtracting each round's gain to step back through the run. When a step would fall under
		// min, that round is priced from the next lower league's table instead.
		for(int i = 4; 0 <= i; i--)
		{
			change = cur;
			appliable = false;
			reward = PvPRoundRewardData.GetValue(string.Format(prefix,i+1));
			if(reward == null)
				continue;
			
			if(BattleResultReadyScene.isFailed)
			{
				// 5연승 실패시
				if(i == PvPPlayerInfo.Shared.StraightWin)
				{
					// The round at index StraightWin is the lost one. Its decrease is capped so
					// BeforeRating never goes below min: BeforeRating 1020, RatingDecrease 30 and
					// min 1000 give a score change of -20.
					int result_change = result.BeforeRating - reward.RatingDecrease;
					if(result_change < min)
					{
						int capped = result.BeforeRating - min;
						score -= capped;
						cur +=  capped;
					}
					else
					{
						score -= reward.RatingDecrease;
						cur += reward.RatingDecrease; 
					}
					continue;
				}
				else if(i < PvPPlayerInfo.Shared.StraightWin)
				{
					change = cur - reward.RatingVariation;
					appliable = true;
				}
			}
			else
			{
				change = cur - reward.RatingVariation;
				appliable = true;
			}
			
			if(change < min)
			{
				switch(PvPPlayerInfo.Shared.League)
				{
				// Bronze has no lower table, so i becomes -1; the lookup below then uses index 0,
				// and the loop ends after this pass.
				case ELEAGUE_TYPE.BRONZE: i = -1; break;
					case ELEAGUE_TYPE.SILVER: prefix = "BR_{0}"; min = 0; break;
					case ELEAGUE_TYPE.GOLD: prefix = "SI_{0}"; min = GlobalSettingData.Shared.PvPBronzeMax; break;
					case ELEAGUE_TYPE.MASTER: prefix = "GO_{0}"; min = GlobalSettingData.Shared.PvPSilverMax; break;
				}
				reward = PvPRoundRewardData.GetValue(string.Format(prefix,i+1));
				if(reward == null)
					continue;
				
				score += reward.RatingVariation;
				fame += reward.Honor;
				heart += reward.Item;
				cur -= reward.RatingVariation;
			}
			else
			{
				if(appliable)
				{
					score += reward.RatingVariation;
					fame += reward.Honor;
					heart += reward.Item;
				}
				cur = change;
			}

		}
		
		// Totals of zero or more get a plus sign, so zero shows as +0 and uses the win style.
		_score.text = string.Format(score<0 ? "{0}": "+{0}", score);
		_scoreStyle.StyleData = score < 0 ? _27_09_lose : _27_22_win;
		_fame.text = fame.ToString();
		_heart.text = heart.ToString();
	}

	void SetUnits()
	{
		// Slots are filled from the last index backwards, so the name, star and pivot arrays need
		// at least as many entries as the party.
		int i = PlayerInfo.Shared.party.Count - 1;
		foreach(BattleUnitDefinition unitInfo in PlayerInfo.Shared.party)
		{
			VillageUnit unit = VillageUnit.New(unitInfo, _unitPivot[i], Vector3.zero, null);
			unit.IsAutoUpdate = false;
			if(BattleResultReadyScene.isFailed)
				unit.Fbx.PlayLoop("groggy");
			else
				unit.Fbx.PlayLoop("tada");
			units.Add(unit);

			_unitName[i].text = TextLocaleDefinition.GetCurrentLocaleText(unitInfo.character.name);
			_unitStar[i--].SetStar(unitInfo.character.grade);
		}
	}

	void Update()
	{

		foreach(VillageUnit u in units)
		{
			u.AdvanceTime(Time.deltaTime);
		}
	}
}

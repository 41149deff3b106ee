/*
 * Post-battle PvP result popup. Init lays out the buttons, puts the party models in victory or
 * groggy poses, fills the round and league text, then starts the Co_Reward coroutine, which
 * animates the rating bar and counts honor and weapon rewards up from zero. SkipEffect can cut
 * that animation short and write the final values at once. Both paths end in UnlockButton, which
 * sets _done and unlocks either the Next or the Reward button. After a loss or on the last round
 * of a streak it closes this popup and opens PvPWin10; a league promotion also opens the
 * league-rise popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PVPResult : Popup
{
	#region Const

	/// <summary>
	/// Rounds in a winning streak; StraightWin equal to this minus 1 (4) marks the final round,
	/// which gets the Reward button instead of Next.
	/// </summary>
	public const int _kMAX_STRAIGHT_WIN = 5;

	#endregion

	#region Inspctor
	[SerializeField] private tk2dTextMesh _round; //라운드 TEXT
	[SerializeField] private GameObject _win; //승리
	[SerializeField] private GameObject _lose; //패배
	[SerializeField] private tk2dTextMesh _leagueName; //리그
	[SerializeField] private tk2dTextMesh[] _unitName; //유닛 이름
	[SerializeField] private StarSetting[] _unitStar; //유닛 별
	[SerializeField] private PvPLeague _league; //리그 이미지
	[SerializeField] private PvPBar _exBar; //노란색 EX 게이지
	[SerializeField] private tk2dTextMesh _rewardRating; //레이팅
	[SerializeField] private tk2dTextMesh _rewardHonor; //명예
	[SerializeField] private tk2dTextMesh _rewardWeapon; //무기상자
	[SerializeField] private GameObject _btnNext;
	[SerializeField] private GameObject _btnReward;
	#endregion

	[SerializeField] private Transform[] _unitPivot;

	/// <summary>
	/// Party models created by SetUnits; Update advances their animation by hand because SetUnits
	/// turns IsAutoUpdate off.
	/// </summary>
	private List<VillageUnit> units = new List<VillageUnit>();
	/// <summary>
	/// Set by UnlockButton once the rewards are shown, after which SkipEffect returns at once.
	/// </summary>
	private bool _done; //finished rewarding count

	void OnNext()
	{
		Exit();

		GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
	}

	void OnGoToHome()
	{
		Exit();

		//홈으로
		GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
	}

	#region Override Function
	public override void Init()
	{
		SetButton();
		SetUnits();
		SetDescription();

		// Started by name so that SkipEffect can stop it with StopCoroutine("Co_Reward"); Unity's
		// string overload only stops coroutines started the same way.
		StartCoroutine("Co_Reward");

		var result = PvPResultData.Get();
		// On a win four achievements are incremented; the first call passes no step count.
		if (result.IsWin)
		{
			GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_1");

			GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_2", 1);
			GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_3", 1);

			GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_4", 1);
		}
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
	#endregion

	void Update()
	{
		// Needed because SetUnits sets IsAutoUpdate to false on each unit.
		foreach (var unit in units)
			unit.AdvanceTime(Time.deltaTime);
	}

	#region Set Function
	private void SetUnits()
	{
		// Slots are filled from the last index down, so the first party member lands on the last
		// pivot, name and star; with 3 members they take slots 2, 1, 0. The pivot, name and star
		// arrays need at least party.Count entries.
		int i = PlayerInfo.Shared.party.Count - 1;
		foreach (BattleUnitDefinition unitDefinition in PlayerInfo.Shared.party)
		{
			var unit = VillageUnit.New(unitDefinition, _unitPivot[i], Vector3.zero);
			unit.IsAutoUpdate = false;

			if (BattleResultReadyScene.isFailed)
				unit.Fbx.PlayLoop("groggy", 0.1f, 9999, 0.7f);
			else
				unit.Fbx.PlayLoop("tada", 0.1f, 9999, 0.7f);

			units.Add(unit);

			_unitName[i].text = TextLocaleDefinition.GetCurrentLocaleText(unitDefinition.character.name);
			// i is decremented only here, after both the name and the star have used it.
			_unitStar[i--].SetStar(unitDefinition.character.grade, StarSetting.Anchor.Center);
		}
	}

	/// <summary>
	/// The round shown is StraightWin + 1, so a streak of 2 shows round 3; the win or lose banner
	/// follows BattleResultReadyScene.isFailed.
	/// </summary>
	private void SetDescription()
	{
		//라운드
		_round.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_ROUNDNUMBER"), PvPPlayerInfo.Shared.StraightWin + 1);

		//승리 컬러
		_league.Set(PvPPlayerInfo.Shared.League);
		_leagueName.text = string.Format("{0} LEAGUE", PvPPlayerInfo.Shared.League.ToString());
		if (BattleResultReadyScene.isFailed)
		{
			_win.SetActive(false);
			_lose.SetActive(true);
		}
		else
		{
			_lose.SetActive(false);
			_win.SetActive(true);
		}
	}

	IEnumerator Co_Reward()
	{
		//초기화
		_rewardWeapon.text = "0";
		// Weapon and honor stay "0" on a loss, since their count-up below only runs when
		// reward.IsWin.
		_rewardHonor.text = "0";

		var reward = PvPResultData.Get();
		float ratingDiffernce = reward.CurrentRating - reward.BeforeRating;
		float honorDiffernce = reward.CurrentHonor - reward.BeforeHonor;


		// Fraction of the current league's bar already filled before this battle, e.g. league
		// rating 30 of a term of 100 gives 0.3.
		float greenValue = PvPResultData.GetLeagueRating() / (float)PvPResultData.GetLeagueTerm();
		_exBar.Value = greenValue;

		bool newLeague = false;
		// At or above PvPMasterMax no rating change is shown and no bar animation runs; newLeague
		// stays false.
		if (reward.CurrentRating >= GlobalSettingData.Shared.PvPMasterMax)
		{
			//레이팅 문구 변경 (Max에 도달했을 때)
			_rewardRating.text = string.Empty;
		}
		else
		{
			// A gain that reaches GetLeagueMaxRating() counts as a promotion and takes the
			// two-phase animation below.
			if (ratingDiffernce > 0)
			{
				//리그가 올랐다면
				if (reward.CurrentRating >= PvPResultData.GetLeagueMaxRating())
					newLeague = true;
				else
					newLeague = false;

				yield return null;

				float time = 0f;
				if (!newLeague)
				{
					// Runs for about one second of smoothDeltaTime; afterwards text and bar are
					// snapped to exact end values because the last frame drawn used a time below
					// 1. Example: gain 20, term 100, start 0.3 ends the bar at 0.5.
					while (time < 1f)
					{
						_rewardRating.text = string.Format("+{0}", (int)(ratingDiffernce * time));
						_exBar.Value = greenValue + ((ratingDiffernce / PvPResultData.GetLeagueTerm()) * time);
						time += Time.smoothDeltaTime;
						yield return null;
					}

					_exBar.Value = greenValue + (ratingDiffernce / PvPResultData.GetLeagueTerm());
					_rewardRating.text = string.Format("+{0}", ratingDiffernce);
				}
				else
				{
					// blueValue1 is the share of the old league still unfilled and blueValue2 the
					// fraction of the next league's term reached; the one-second animation is
					// split between them in that proportion, e.g. 0.2 and 0.3 give about 0.4 s and
					// 0.6 s.
					float blueValue1 = (PvPResultData.GetLeagueTerm() - PvPResultData.GetLeagueRating()) / (float)PvPResultData.GetLeagueTerm();
					float blueValue2 = (reward.CurrentRating - PvPResultData.GetNextLeagueMaxRating()) / (float)PvPResultData.GetNextLeagueTerm();
					float sum = blueValue1 + blueValue2;

					while (time < blueValue1 / sum)
					{
						_rewardRating.text = string.Format("+{0}", (int)(ratingDiffernce * time * (sum / blueValue1)));
						_exBar.Value = greenValue + blueValue1 * time;
						time += Time.smoothDeltaTime;
						yield return null;
					}

					// Between phases the bar is emptied and the icon switched to the next league,
					// so phase two grows the bar from zero.
					_exBar.Value = 0;
					_league.Set(PvPResultData.GetNextLeague());

					time = 0f;
					while (time < blueValue2 / sum)
					{
						_rewardRating.text = string.Format("+{0}", (int)(ratingDiffernce * (time + (blueValue1 / sum)) * (sum / blueValue2)));
						_exBar.Value = blueValue2 * time;
						time += Time.smoothDeltaTime;
						yield return null;
					}

					_exBar.Value = blueValue2;
					_rewardRating.text = string.Format("+{0}", (int)ratingDiffernce);

					//승급팝업
					if (!BattleResultReadyScene.isFailed && PvPPlayerInfo.Shared.StraightWin < _kMAX_STRAIGHT_WIN - 1)
					{
						// Promotion mid-streak (not failed, StraightWin below 4): Next is
						// unlocked, the final honor and weapon values are written at once and the
						// league-rise popup opens; yield break skips the count-up below.
						UnlockButton(newLeague);

						//명예, 무기상자 
						_rewardHonor.text = honorDiffernce.ToString();
						_rewardWeapon.text = string.Format("{0}", reward.RewardHeart);

						PopupUIManager.Shared.DeactiveAllPopup();
						Camera.main.nearClipPlane -= 10000f;
						PopupUIManager.Shared.CreatePopup(PopupType.PvPLeagueRise);
						yield break;
					}
				}

			}
			else if (ratingDiffernce < 0)
			{
				// The loss drawn on the bar is capped at the current league rating, while the text
				// shows the full loss. Example: loss 50 with league rating 30 and term 100 gives
				// redValue 0.3, taking a 0.3 bar to 0.
				float absolute = Mathf.Abs(ratingDiffernce);
				float differenceRating = absolute > PvPResultData.GetLeagueRating() ? PvPResultData.GetLeagueRating() : absolute;
				float redValue = differenceRating / PvPResultData.GetLeagueTerm();

				float time = 0f;
				while (time < 1f)
				{
					_rewardRating.text = ((int)(ratingDiffernce * time)).ToString();
					_exBar.Value = greenValue - redValue * time;
					time += Time.smoothDeltaTime;
					yield return null;
				}
				_exBar.Value = greenValue - redValue * time;
				_rewardRating.text = ratingDiffernce.ToString();
			}
			else
			{
				_rewardRating.text = "+0";
			}
		}

		yield return null;

		//무기상자, 명예 계산
		if (reward.IsWin)
		{
			float time = 0f;
			while (time < 1f)
			{
				_rewardHonor.text = ((int)(honorDiffernce * time)).ToString();
				_rewardWeapon.text = string.Format("{0}", (int)(reward.RewardHeart * time));

				time += Time.smoothDeltaTime;
				yield return null;
			}

			_rewardHonor.text = honorDiffernce.ToString();
			_rewardWeapon.text = string.Format("{0}", reward.RewardHeart);
		}

		UnlockButton(newLeague);
	}

	private void UnlockButton(bool newLeague)
	{
		_done = true;
		// The final round of a streak or a loss unlocks Reward; any other win unlocks Next,
		// matching the button SetButton made visible.
		if (BattleResultReadyScene.isFailed || PvPPlayerInfo.Shared.StraightWin == _kMAX_STRAIGHT_WIN - 1)
		{
			var lockImage = _btnReward.GetChild("02_Lock");
			if (lockImage != null)
				lockImage.SetActive(false);
		}
		else
		{
			var lockImage = _btnNext.GetChild("02_Lock");
			if (lockImage != null)
				lockImage.SetActive(false);
		}

		// After a loss this popup closes itself and hands over to PvPWin10, whose confirm returns
		// to the lobby.
		if (BattleResultReadyScene.isFailed)
		{
			Exit();

			Camera.main.nearClipPlane -= 10000f;
			var win10 = PopupUIManager.Shared.CreatePopup(PopupType.PvPWin10).GetComponent<PvPWin10>();
			win10.SetLeague(newLeague);
			win10.OnConfirm = () => GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;

			//승급팝업
			if (newLeague == true)
			{
				// With a promotion, other popups are removed and input is disabled until a
				// scheduled callback re-enables it and opens the league-rise popup.
				PopupUIManager.Shared.DeactiveAllPopup();	// 나머지 팝업제거

				tk2dUIManager.Instance.InputEnabled = false;
				MuInterval.SetUnique((runcount) =>
				{
					tk2dUIManager.Instance.InputEnabled = true;
					PopupUIManager.Shared.CreatePopup(PopupType.PvPLeagueRise);
				}, 0.5f, 1, false);
			}
		}
		else if (PvPPlayerInfo.Shared.StraightWin == _kMAX_STRAIGHT_WIN - 1)
		{
			// Same hand-over as the loss branch, for the final round of a winning streak.
			Exit();

			Camera.main.nearClipPlane -= 10000f;
			var win10 = PopupUIManager.Shared.CreatePopup(PopupType.PvPWin10).GetComponent<PvPWin10>();
			win10.SetLeague(newLeague);
			win10.OnConfirm = () => GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;

			//승급팝업
			if (newLeague == true)
			{
				PopupUIManager.Shared.DeactiveAllPopup();	// 나머지 팝업제거

				tk2dUIManager.Instance.InputEnabled = false;
				MuInterval.SetUnique((runcount) =>
				{
					tk2dUIManager.Instance.InputEnabled = true;
					PopupUIManager.Shared.CreatePopup(PopupType.PvPLeagueRise);
				}, 0.5f, 1, false);
			}

		}
	}

	private void SetButton()
	{
		// Same condition as in UnlockButton, so the visible button is the one that later gets
		// unlocked.
		if (BattleResultReadyScene.isFailed || PvPPlayerInfo.Shared.StraightWin == _kMAX_STRAIGHT_WIN - 1)
		{
			_btnNext.SetActive(false);
			_btnReward.SetActive(true);
		}
		else
		{
			_btnReward.SetActive(false);
			_btnNext.SetActive(true);
		}
	}
	#endregion

	#region Skip Method

	/// <summary>
	/// Jumps to the end state of Co_Reward using the same formulas without animation; unlike the
	/// coroutine it does not check PvPMasterMax, and it shows honor and weapon when the battle was
	/// not failed rather than when reward.IsWin.
	/// </summary>
	public void SkipEffect()
	{
		// Without this, a second call would run UnlockButton again.
		if (_done)
			return;

		StopCoroutine("Co_Reward");

		var reward = PvPResultData.Get();
		float ratingDiffernce = reward.CurrentRating - reward.BeforeRating;
		float honorDiffernce = reward.CurrentHonor - reward.BeforeHonor;


		float greenValue = PvPResultData.GetLeagueRating() / (float)PvPResultData.GetLeagueTerm();
		_exBar.Value = greenValue;

		//초기화
		bool newLeague = false;
		if (ratingDiffernce > 0)
		{
			//리그가 올랐다면
			if (reward.CurrentRating >= PvPResultData.GetLeagueMaxRating())
				newLeague = true;
			else
				newLeague = false;

			if (newLeague == false)    // 같은 리그내 승급
			{
				float blueValue = ratingDiffernce / PvPResultData.GetLeagueTerm();
				_exBar.Value = greenValue + blueValue;
				_rewardRating.text = string.Format("+{0}", ratingDiffernce);
			}
			else // 다음 리그로 올라가는 경우
			{
				// Promotion: the bar shows the fraction reached in the next league; mid-streak,
				// the same hand-over as in Co_Reward runs and returns before the final
				// UnlockButton call.
				float blueValue = (reward.CurrentRating - PvPResultData.GetNextLeagueMaxRating()) / (float)PvPResultData.GetNextLeagueTerm();
				_league.Set(PvPResultData.GetNextLeague());
				_exBar.Value = blueValue;
				_rewardRating.text = string.Format("+{0}", (int)ratingDiffernce);

				//승급팝업
				if (!BattleResultReadyScene.isFailed && PvPPlayerInfo.Shared.StraightWin < _kMAX_STRAIGHT_WIN - 1)
				{
					UnlockButton(newLeague);

					//Honor / Item
					_rewardHonor.text = honorDiffernce.ToString();
					_rewardWeapon.text = string.Format("{0}", reward.RewardHeart);

					PopupUIManager.Shared.DeactiveAllPopup();
					Camera.main.nearClipPlane -= 10000f;
					PopupUIManager.Shared.CreatePopup(PopupType.PvPLeagueRise);
					return;
				}
			}
		}
		else if (ratingDiffernce < 0)
		{
			float absolute = Mathf.Abs(ratingDiffernce);
			float rating = absolute > PvPResultData.GetLeagueRating() ? PvPResultData.GetLeagueRating() : absolute;
			float redValue = rating / PvPResultData.GetLeagueTerm();
			_exBar.Value = greenValue - redValue;
			_rewardRating.text = ratingDiffernce.ToString();
		}

		//무기상자, 명예 계산
		if (!BattleResultReadyScene.isFailed)
		{
			_rewardHonor.text = honorDiffernce.ToString();
			_rewardWeapon.text = string.Format("{0}", reward.RewardHeart);
		}

		UnlockButton(newLeague);
	}
	#endregion
}

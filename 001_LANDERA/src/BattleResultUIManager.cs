/*
 * Drives the post-battle results screen: it stays hidden until the battle controller enters its
 * RESULT state, then attaches itself in front of the main camera, loads the battle result data and
 * plays a staged sequence. Co_ResultEffect runs the top info (stage name, clear or fail text,
 * player level bar, gold count), then the per-hero exp animations, then arms the reward chests,
 * each phase signalling completion through effectState. Opening a chest advances one cursor per
 * chest type; once the cursors have passed their result lists, UnlockBtn releases the exit buttons
 * and starts the level-up and max-level popup chain. A background tap can jump straight to the
 * final state.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Collections;
using System.Linq;
using UnityEngine;
using System;
using LitJson;

public class BattleResultUIManager : MonoBehaviour
{
	/// <summary>
	/// Inspector-assigned text meshes; Init fills the fixed labels, while the stage name, stage
	/// state and gold value are written in later by Co_TopInfo, Co_EarnGoldEffect or SkipEffect.
	/// </summary>
	public tk2dTextMesh txtTitle;
	public tk2dTextMesh txtStageName;
	public tk2dTextMesh txtStageState;
	public tk2dTextMesh txtEarnGold;
	public tk2dTextMesh txtEarnGoldValue;
	public tk2dTextMesh txtGetReward;
	
	public tk2dTextMesh txtUserLevel;
	public tk2dTextMesh txtUserExpPercent;
	
	/// <summary>
	/// Bar value runs from 0 to 1; SetLevel and Co_ExpIncreased convert exp percentages to it by
	/// dividing by 100.
	/// </summary>
	public tk2dUIProgressBar userLevelProgress;
	
	/// <summary>
	/// On failure the stage-state text box gets failStyleData before the fail text is written, both
	/// in Co_TopInfo and in SkipEffect.
	/// </summary>
	public tk2dTextBoxHelper stageStateTxtHelper;
	public tk2dTextBoxStyleData failStyleData;
	
	/// <summary>
	/// Placed symmetrically around the stage name by SetStageName, so they bracket the text
	/// whatever its length.
	/// </summary>
	public Transform leftArrow;
	public Transform rightArrow;
	
	/// <summary>
	/// Each button may have a child named Lock; UnlockBtn switches those children on or off, and
	/// BtnSetting may hide btnNextStage and re-centre the other two.
	/// </summary>
	public GameObject btnNextStage, btnRestart, btnLobby;
	
	/// <summary>
	/// Moved by SetEarnGold so that its x plus the gold text's right edge equals 250; wider numbers
	/// shift it further left.
	/// </summary>
	public Transform goldPos;
	/// <summary>
	/// Parent of the chest grid built in Init and of every reward icon and effect spawned when a
	/// chest opens; all positions used there are local to it.
	/// </summary>
	public Transform chestParent;

	/// <summary>
	/// Badge row for doubled exp; hidden in Start and shown by Co_UnitGainExpEffect when exp was
	/// gained under an exp buff or with a befriended helper.
	/// </summary>
	[SerializeField]
	private GameObject
		go_x2Parent;

	/// <summary>
	/// Per-slot x2 items; index 2 is hidden when the third slot shows a helper unit.
	/// </summary>
	[SerializeField] private GameObject[]
		go_x2Items;
	/// <summary>
	/// Badge row for the VIP stage-exp benefit, placed under the x2 row when both are shown.
	/// </summary>
	[SerializeField]
	private GameObject
		go_VipParent;
	[SerializeField] private GameObject[]
		go_VipItems;

	/// <summary>
	/// Reading IsSkip returns the stored flag and clears it, so a skip request is consumed by a
	/// single read; setting it just stores the value.
	/// </summary>
	public bool IsSkip
	{
		get
		{
			var tempSkip = isSkip;
			isSkip = false;
			return tempSkip;
		}
		set
		{
			isSkip = value;
		}
	}
	public bool isSkip = false;
	/// <summary>
	/// Result snapshot fetched when the RESULT state arrives; the effects, chest handlers and
	/// button logic all read from it, so none of them may run before that.
	/// </summary>
	protected BattleResultData data;

	/// <summary>
	/// Chest components created by Init, one per scored chest; Co_OpenChest starts their effects
	/// and SkipEffect opens any still closed.
	/// </summary>
	protected List<ResultChest> resultChests = new List<ResultChest>();
	/// <summary>
	/// Three slots are assumed: Co_UnitGainExpEffect reads indices 0, 1 and 2 directly and
	/// OnDestroy disposes each entry, so all three must be assigned.
	/// </summary>
	public ResultUnitInfo[] resultUnits = new ResultUnitInfo[3];

	/// <summary>
	/// Per-type cursors into the matching result lists of data: the n-th chest of a type that opens
	/// shows the n-th result, and the cursor advances even when no icon is spawned, so the finish
	/// checks can compare each cursor with its list's count.
	/// </summary>
	protected int weaponChestIndex = 0;
	protected int heroChestIndex = 0;
	protected int runeChestIndex = 0;
	protected int breadChestIndex = 0;
	protected int eventChestIndex = 0;
	protected int secretChestIndex = 0;
	protected int treasureChestIndex = 0;
	protected int ringChestIndex = 0;

	/// <summary>
	/// Level-bar endpoints filled by Co_TopInfo from the level-up data and consumed by
	/// Co_ExpIncreased; the exp values are fractions from 0 to 1.
	/// </summary>
	int startLevel;
	int endLevel;
	float endExp;
	float startExp;

	/// <summary>
	/// Decides what BGClickEvent does with a background tap: Skip runs SkipEffect, WaitButtenEvent
	/// ignores it.
	/// </summary>
	public enum BGClickEventState
	{
		Skip,
		WaitButtenEvent,
	}

	/// <summary>
	/// Phase flag polled by Co_ResultEffect; each phase coroutine ends by setting Wait, which
	/// releases the poll loop for that phase.
	/// </summary>
	private enum ResultEffectState
	{
		TopInfo,
		UnitExpIncrease,
		OpenChest,
		Wait,
		Skip,
	}

	protected BGClickEventState clickEventState = BGClickEventState.Skip;

	private ResultEffectState effectState;

	/// <summary>
	/// Static copy of the last outcome, written by UnlockBtn so it can still be read after this
	/// screen is gone.
	/// </summary>
	public static bool IsSucceed = false;

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// Subscribes to battle state changes and then deactivates the object; the subscription stays
	/// registered while inactive, and the RESULT handler reactivates the screen. The x2 and VIP
	/// badges start hidden until Co_UnitGainExpEffect decides to show them.
	/// </summary>
	protected void Start()
	{
		/////////////////////////////////////// X2 /////
		go_x2Parent.SetActive(false);
		go_VipParent.SetActive(false);

		weaponChestIndex = 0;
		heroChestIndex = 0;
		runeChestIndex = 0;
		breadChestIndex = 0;
		eventChestIndex = 0;
		secretChestIndex = 0;
		treasureChestIndex = 0;

		OnChangedState();

		gameObject.SetActive (false);
	}

	/// <summary>
	/// Registers a handler on the shared battle controller. Only RESULT is handled, and only while
	/// this object is inactive, so a repeated RESULT event after the screen is shown does nothing.
	/// </summary>
	protected virtual void OnChangedState()
	{
		BattleController.Shared.OnChangedState += (con, newstate, oldstate) =>
		{
			switch(newstate)
			{
			case BattleController.State.RESULT:
				if (gameObject.activeSelf == false)
				{
					gameObject.SetActive (true);
					// Parented to the main camera and reset, then pushed along local Z past the
					// near clip plane plus 5000 so it sits in that camera's view.
					transform.parent = Camera.main.transform;
					transform.Reset ();
					transform.AddLocalZ (Camera.main.nearClipPlane + 5000.0f);

					data = BattleResultData.Get ();

					// Restores normal game speed, since the coroutines that follow run on
					// Time.deltaTime and WaitForSeconds.
					Time.timeScale = 1.0f;

					//리더의 친구영입 여부 대입 
					bool helper_selected_in_earlier_or_later = false;
					// With exactly two hero results and a helper present, slot 2 shows the helper.
					// Its friend-request button appears only when the helper's leader unit matches
					// one in the recommended list and the non-NPC friend count is below the limit.
					if (data.HeroLevelupResults.Count == 2 && BattleContext.Shared.HelperUnit != null ) 
					{
						var helper_bud = BattleContext.Shared.HelperUnit.unitDefinition;
						resultUnits[2].Init (helper_bud);

						helper_selected_in_earlier_or_later = true;

						foreach(FriendData helper_candidate_earlier in PlayerInfo.Shared.recommendIngamefriendList)
						{
							if(helper_candidate_earlier.LeaderUnit.key == helper_bud.key)
							{
								if( PlayerInfo.Shared.NotNPCFriendCount < GlobalSettingData.Shared.FriendLimit) //친구 숫자 체크는 여기서 
									resultUnits[2].SetBtnRequestFriendActive(true);
								break;
							}
						}
					}
					//리더의 친구영입 여부 대입 여기까지 

					var isOnExpBuff = DateTime.UtcNow < PlayerInfo.Shared.ExpBuffDateTime;
					// Fills slots 0 to Count-1 from the hero results; with two results, slot 2
					// keeps the helper set above. The exp-buff flag compares the current UTC time
					// with the buff's expiry.
					for(var i=0; i<data.HeroLevelupResults.Count; ++i)
					{
						resultUnits[i].Init (data.HeroLevelupResults [i], isOnExpBuff, helper_selected_in_earlier_or_later);
					}

					// Clears any skip request left over from before the screen appeared.
					IsSkip = false;

					// isLevelup later decides, in Co_CheckUserLevelUp, whether the level-up popup
					// or the max-level reward check runs.
					if (data.PlayerLevelupResultData != null) 
						isLevelup = data.PlayerLevelupResultData.levelupCount > 0;
					
					// Init has to run before ResultEffect: it builds the chests and sets the
					// starting level bar that the effects animate from.
					Init ();



					ResultEffect ();

					// Two preset refreshes are sent without waiting; the first one's callback
					// applies preset 0 and makes it the selected index.
					NetCommunicator.NewRequest("get_playerpreset", NetHelper.PlayerIdParam, "refreshPreset", null, res => {
						PlayerInfo.Shared.partyPreset [0].Apply ();
						PlayerInfo.Shared.PresetIndex = 0;
					}) .Call(false);
					NetCommunicator.NewRequest("get_player_namedpresets", NetHelper.PlayerIdParam, "refreshNamedPreset").Call(false);
				}
				break;
			}
		};
	}

	/// <summary>
	/// Disposes each of the three result slots, so every entry must be assigned by then.
	/// </summary>
	private void OnDestroy() {
		foreach (var unit in resultUnits) { unit.Dispose(); }
	}

	/// <summary>
	/// Sets the fixed labels, clears the animated texts, lays out the scored chests in a grid, puts
	/// the level bar at its starting point and configures quest icons, buttons and achievements.
	/// Background taps are set to act as skip requests.
	/// </summary>
	public virtual void Init()
	{
		clickEventState = BGClickEventState.Skip;

		txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_NAME");
		txtEarnGold.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_GETGOLD");
		txtGetReward.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_GETREWARD");

		txtStageName.text = string.Empty;
		txtStageState.text = string.Empty;


		// Grid layout: three chests per row, 93 units apart, rows going downward. For the fifth
		// chest (index 4), count wrapped from 3 to 0 with row 1 on the previous chest, so it lands
		// at (93, -93).
		int count = 0;
		int row = 0;



		// 점수 보상 받아온 상자들 
		foreach (var chest in BattleContext.Shared.ScoredChests)
		{
			GameObject resultChest = Instantiate(Resources.Load("UI/BattleResultUI/Chest")) as GameObject;
			resultChest.transform.parent = chestParent;

			if(count == 3)
			{
				count = 0;
				row++;
			}

			resultChest.transform.localPosition = new Vector3(93f * count, -93f * row, -10f);

			// The chest keeps this manager and its type; OpenChest later switches on that type.
			resultChest.GetComponent<ResultChest>().Init(this, chest.chestType, chest.resourceID);
			this.resultChests.Add (resultChest.GetComponent<ResultChest>());
			count++;
		}

		// Starting bar: with level-up data the previous level and previous exp percent go through
		// the percent overload against the first max-exp entry; otherwise the player's current
		// values are used.
		if (data.PlayerLevelupResultData != null) {
			SetLevel (data.PlayerLevelupResultData.prevLevel, (float)data.PlayerLevelupResultData.prevExpPercent,
				data.PlayerLevelupResultData.maxExpList[0]);
		} else {
			SetLevel (PlayerInfo.Shared.Level, PlayerInfo.Shared.currentExp, PlayerInfo.Shared.maxExp);
		}

		CheckQuest ();

		BtnSetting ();

		CheckStageAchievement ();
	}

	/// <summary>
	/// The text's right edge is extents.x + center.x; the left arrow goes 15 units beyond it on the
	/// negative side and the right arrow mirrors it. For a right edge at 120, the left arrow sits
	/// at -135 and the right at 135.
	/// </summary>
	public void SetStageName(string name)
	{
		txtStageName.text = name;
		
		var bounds = txtStageName.GetEstimatedMeshBoundsForString(txtStageName.text);
		leftArrow.SetLocalX(-(bounds.extents.x + bounds.center.x) - 15.0f);
		rightArrow.SetLocalX(-leftArrow.localPosition.x);
	}

	/// <summary>
	/// For a text right edge at 40, goldPos x becomes 210; longer numbers move it further left.
	/// </summary>
	public void SetEarnGold(int n)
	{
		txtEarnGoldValue.text = n.ToString();

		var bounds = txtEarnGoldValue.GetEstimatedMeshBoundsForString(txtEarnGoldValue.text);
		goldPos.SetLocalX(250.0f - (bounds.extents.x + bounds.center.x));
	}

	/// <summary>
	/// Started by name so SkipEffect can stop it with StopCoroutine by the same name.
	/// </summary>
	public void ResultEffect()
	{ //호출되는 순서..// 최초에 시작하는 곳 
		StartCoroutine("Co_ResultEffect");
	}

	/// <summary>
	/// Runs the three phases in order: each is started by name and then polled every frame until it
	/// moves effectState off its own phase. If, after the chest phase, the cursors checked here
	/// have already passed their lists (for example when no chests were won), the buttons unlock at
	/// once; otherwise OpenChest unlocks them after the last chest.
	/// </summary>
	IEnumerator Co_ResultEffect()
	{
		effectState = ResultEffectState.TopInfo;
		StartCoroutine("Co_TopInfo");
		while (effectState == ResultEffectState.TopInfo)
		{
			yield return null;
		}

		effectState = ResultEffectState.UnitExpIncrease;
		StartCoroutine("Co_UnitGainExpEffect");
		while (effectState == ResultEffectState.UnitExpIncrease)
		{
			yield return null;
		}

		effectState = ResultEffectState.OpenChest;
		StartCoroutine("Co_OpenChest");
		while (effectState == ResultEffectState.OpenChest)
		{
			yield return null;
		}

		if (heroChestIndex >= data.HeroChestResults.Count && 
		    weaponChestIndex >= data.WeaponChestResults.Count &&
		    breadChestIndex >= data.BreadChestResults.Count &&
			eventChestIndex >= data.EventChestResults.Count &&
			secretChestIndex >= data.SecretChestResults.Count &&
			treasureChestIndex >= data.TreasureChestResults.Count)
		{ //마지막 

			UnlockBtn();
		}
	}

	/// <summary>
	/// Types the localized stage name one character every 0.05 s (a 12-character name takes 0.6 s),
	/// then writes the full name once more, shows clear or fail, animates the player level bar when
	/// level data exists and counts up the gold. Setting Wait at the end releases Co_ResultEffect.
	/// </summary>
	IEnumerator Co_TopInfo()
	{ //첫번째 
		string stageName = TextLocaleDefinition.GetCurrentLocaleText(BattleFlowManager.Shared.StageManager.Definition.Name);
		string showText = string.Empty;

		foreach (var character in stageName)
		{
			showText += character;
			SetStageName(showText);
			yield return new WaitForSeconds(0.05f);
		}
		SetStageName(stageName);

		yield return null;

		if (data.isSucceed)
			txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGECLEAR");
		else
		{
			stageStateTxtHelper.StyleData = failStyleData;

			txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGEFAIL");
		}

		// Percentages from the data are divided by 100 so the bar works in 0 to 1; the yield waits
		// for the whole bar animation before gold counting starts.
		if (data.PlayerLevelupResultData != null) 
		{
			startLevel = data.PlayerLevelupResultData.prevLevel;
			endLevel = data.PlayerLevelupResultData.currentLevel;
			endExp = data.PlayerLevelupResultData.currentExpPercent / 100f;
			startExp = data.PlayerLevelupResultData.prevExpPercent / 100f;
			yield return StartCoroutine ("Co_ExpIncreased");
		}


		yield return null;

		yield return StartCoroutine("Co_EarnGoldEffect");

		effectState = ResultEffectState.Wait;
	}

	/// <summary>
	/// Percent overload: exp runs 0 to 100. Example: level 5, exp 40, maxExp 250 gives a bar of 0.4
	/// and the text 100/250. At or above the max level the bar is empty and the text shows 0 over
	/// the player's own maxExp, whatever maxExp was passed.
	/// </summary>
	public void SetLevel(int level, float exp, int maxExp)
	{
		if (level < GlobalSettingData.Shared.MaxLevel)
		{
			txtUserLevel.text = string.Format("LV{0}", level);
			userLevelProgress.Value = exp / 100f;
			txtUserExpPercent.text = string.Format("{0:0}/{1}", exp * maxExp / 100f, maxExp);
		}
		else
		{
			txtUserLevel.text = string.Format("LV{0}", level);
			userLevelProgress.Value = 0;
			txtUserExpPercent.text = string.Format("{0}/{1}", 0, PlayerInfo.Shared.maxExp);
		}
	}

	/// <summary>
	/// Raw-value overload: exp is an absolute amount divided by maxExp for the bar. Example: exp
	/// 100, maxExp 250 gives a bar of 0.4 and the text 100/250; the max-level branch behaves as in
	/// the percent overload.
	/// </summary>
	public void SetLevel(int level, int exp, int maxExp)
	{
		var percentTemp = (float)exp / (float)maxExp;

		if (level < GlobalSettingData.Shared.MaxLevel)
		{
			txtUserLevel.text = string.Format("LV{0}", level);
			userLevelProgress.Value = percentTemp;
			txtUserExpPercent.text = string.Format("{0}/{1}", exp, maxExp);
		}
		else
		{
			txtUserLevel.text = string.Format("LV{0}", level);
			userLevelProgress.Value = 0;
			txtUserExpPercent.text = string.Format("{0}/{1}", 0, PlayerInfo.Shared.maxExp);
		}
	}

	/// <summary>
	/// Fills the bar once per gained level, then up to endExp. The bar travels (1 - startExp) +
	/// (levels - 1) + endExp = levels + endExp - startExp, and the speed is half that per second,
	/// so the animation lasts about two seconds. Example: from 40% at level 5 to 30% at level 7 the
	/// distance is 1.9 and the speed 0.95 per second.
	/// </summary>
	public IEnumerator Co_ExpIncreased()
	{
		float increase_value = ((endLevel - startLevel) + endExp - startExp) / 2f;

		int j = 0;
		int temp_i = startLevel;
		// j follows maxExpList, one entry per level crossed, and is clamped to the last entry, so
		// a list shorter than the number of levels keeps reusing its last value.
		for (int i = startLevel; i < endLevel; ++i)
		{
			txtUserLevel.text = string.Format ("LV{0}", i);
			
			while (userLevelProgress.Value < 1f)
			{
				userLevelProgress.Value += increase_value * Time.deltaTime;
				txtUserExpPercent.text = string.Format ("{0:0}/{1}", userLevelProgress.Value * data.PlayerLevelupResultData.maxExpList[j],
				                                        data.PlayerLevelupResultData.maxExpList[j]);
				yield return null;
			}
			j++;
			j = Mathf.Clamp(j,0,data.PlayerLevelupResultData.maxExpList.Count - 1);

			startLevel = i;

			//다음 렙으로 올라가줌.
			txtUserLevel.text = string.Format("LV{0}", i + 1);
			// The bar restarts from 0 for the next level; any overshoot past 1 on the last frame
			// is dropped.
			userLevelProgress.Value = 0;
		}

		// At the max level the exp text is zeroed against the player's maxExp before the final
		// fill.
		if (endLevel >= GlobalSettingData.Shared.MaxLevel)
		{
			txtUserExpPercent.text = string.Format ("{0}/{1}", 0f, PlayerInfo.Shared.maxExp);
		}

		// Final partial fill on the last level, shown against that level's max exp.
		while (userLevelProgress.Value < endExp)
		{
			userLevelProgress.Value += increase_value * Time.deltaTime;
			txtUserExpPercent.text = string.Format("{0:0}/{1}", userLevelProgress.Value * data.PlayerLevelupResultData.maxExpList[j],
			                                       data.PlayerLevelupResultData.maxExpList[j]);
			yield return null;
		}

		//fixed value setting
		SetLevel(endLevel, PlayerInfo.Shared.currentExp, data.PlayerLevelupResultData.maxExpList[j]);
		yield return null;
	}

	/// <summary>
	/// The step is the gold amount times the first frame's deltaTime, so at a steady frame rate the
	/// count takes about one second: 600 gold at 0.02 s per frame adds 12 per frame over 50 frames.
	/// Zero gold skips the loop, and the exact amount is written at the end because the float sum
	/// stops on or past the target.
	/// </summary>
	IEnumerator Co_EarnGoldEffect()
	{
		var increaseValue = (float)data.GainGoldAmount * Time.deltaTime;
		var sumValue = 0.0f;

		while (sumValue < (float)data.GainGoldAmount)
		{
			SetEarnGold((int)sumValue);

			sumValue += increaseValue;
			yield return null;
		}

		SetEarnGold(data.GainGoldAmount);
		yield return null;
	}

	/// <summary>
	/// When slot 2 holds a helper (two hero results plus a helper), that slot's x2 and VIP items
	/// are hidden, and the x2 badge is also earned when the helper's leader matches a recommended
	/// friend or a friend. Badges stack down from y 21 in steps of 39: x2 at 21 and VIP at -18, or
	/// VIP alone at 21. Then every slot's animation starts and the phase waits until none of the
	/// three reports useAnimation.
	/// </summary>
	IEnumerator Co_UnitGainExpEffect()
	{
		var isOnExpBuff = false;
		if (data.HeroLevelupResults.Count == 2 && BattleContext.Shared.HelperUnit != null)
		{
			go_x2Items[2].SetActive(false);
			go_VipItems[2].SetActive(false);

			var unitDefinition = BattleContext.Shared.HelperUnit.unitDefinition;

			foreach (var webFriend in PlayerInfo.Shared.recommendIngamefriendList)
			{
				if (webFriend.LeaderUnit.key == unitDefinition.key)
				{
					isOnExpBuff = true;
					break;
				}
			}

			if (!isOnExpBuff)
			{
				foreach (var friend in PlayerInfo.Shared.friendList)
				{
					if (friend.LeaderUnit.key == unitDefinition.key)
					{
						isOnExpBuff = true;
						break;
					}
				}
			}
		}
		var increase_baseY = 21.0f;

		if (BattleContext.Shared.CurrentGainExp > 0)
		{
			if (DateTime.UtcNow < PlayerInfo.Shared.ExpBuffDateTime || isOnExpBuff)
			{
				/////////////////////////////////////// X2 /////
				go_x2Parent.SetActive(true);
				go_x2Parent.SetLocalY(increase_baseY);
				increase_baseY -= 39.0f;
			}
		}

		// The VIP badge needs gained exp, VIP status and a stage-exp benefit on the current VIP
		// level; the benefit's value itself is not used.
		if (BattleContext.Shared.CurrentGainExp > 0 && VIPDefinition.IsVIP)
		{
			object start;
			if(VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.STAGE_EXP, out start))
			{
				go_VipParent.SetActive(true);
				go_VipParent.SetLocalY(increase_baseY);
			}
		}

		foreach (var info in resultUnits)
		{
			info.StartIncreaseAnim();
		}
		
		while (resultUnits[0].useAnimation || 
		       resultUnits[1].useAnimation || 
		       resultUnits[2].useAnimation)
		{
			yield return null;
		}

		yield return null;

		effectState = ResultEffectState.Wait;
	}

	/// <summary>
	/// The chests won light up and take a tap; each one the player opens shows its reward.
	/// </summary>
	IEnumerator Co_OpenChest()
	{
		foreach (ResultChest chest in resultChests)
		{
			chest.EffectStart();
		}

		yield return null;

		effectState = ResultEffectState.Wait;
	}

	/// <summary>
	/// Handles one opened chest: plays the reward effect at the chest, spawns an icon for the next
	/// unread result of that chest type and advances its cursor. A null chest is ignored. After the
	/// switch, once all seven cursors have reached their list counts, the buttons unlock.
	/// </summary>
	public void OpenChest(ResultChest chest)
	{
		if (chest == null)
			return;

		VFXObject.NewGlobalPositionVFX(
			LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_RESULT_REWARD_EFFECT"),
			1.0f,
			chest.transform.localPosition.GetXY(), 
			this.chestParent);

		switch(chest.chestType)
		{
		// Hero results are not read; the same icon prefab is shown while results remain.
		case BattleChestType.HERO:
		{
			if(heroChestIndex < data.HeroChestResults.Count)
			{
				var UnitIcon = Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxReward")) as GameObject;
				UnitIcon.transform.parent = this.chestParent;
				UnitIcon.transform.localPosition = chest.transform.localPosition;
				UnitIcon.transform.AddLocalY(14.0f);
				UnitIcon.transform.AddLocalX(-3);
			}
			heroChestIndex++;
		}
			break;
		// A weapon result shows either the weapon icon or, failing that, a gold amount below the
		// chest; a result with neither shows nothing but still uses up its slot.
		case BattleChestType.WEAPON:
		{
			if(weaponChestIndex < data.WeaponChestResults.Count)
			{
				if( data.WeaponChestResults[weaponChestIndex].HasWeapon)
				{
					var weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(data.WeaponChestResults[weaponChestIndex].weaponId);

					var weaponIcon = Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxRewardWithGrade")) as GameObject;
					weaponIcon.transform.parent = this.chestParent;
					weaponIcon.transform.localPosition = chest.transform.localPosition;
					weaponIcon.transform.AddLocalY(0.0f);
					weaponIcon.transform.AddLocalX(0);

					var rewardIcon = weaponIcon.GetComponent<WeaponRewardIcon>();
					rewardIcon.Set(weapon);
				}
				else if(data.WeaponChestResults[weaponChestIndex].HasGold)
				{
					var go_goldIcon = Instantiate(Resources.Load ("UI/BattleResultUI/WeaponBoxReward_Gold")) as GameObject;
					
					go_goldIcon.transform.parent = this.chestParent;
					go_goldIcon.transform.localPosition = chest.transform.localPosition;
					go_goldIcon.transform.AddLocalY (-27);

					tk2dTextMesh txtGoldAmt = go_goldIcon.GetComponent<tk2dTextMesh>();
					// The format groups digits using the current culture and keeps at least one
					// digit: 1234567 gives 1,234,567 in an English culture, and 0 gives 0.
					txtGoldAmt.text = string.Format ("{0:###,###,###,##0}", data.WeaponChestResults[weaponChestIndex].goldAmount);
				}

			}
			weaponChestIndex++;
		}
			break;
		// The bread is looked up among the player's owned breads by key; the loop keeps the last
		// match, and with no match the icon is set with null.
		case BattleChestType.BREAD:
		{
			if(breadChestIndex < data.BreadChestResults.Count)
			{
				BreadDefinition bread = null;
				foreach(OwnedBreadDefinition ownBread in PlayerInfo.Shared.ownBreads)
				{
					if(ownBread.keyname == data.BreadChestResults[breadChestIndex].breadId)
					{
						bread = ownBread.breadDefinition;
					}
				}

				var testIcon = Instantiate(Resources.Load("UI/BattleResultUI/BreadRewardWithGrade")) as GameObject;
				testIcon.transform.parent = this.chestParent;
				testIcon.transform.localPosition = chest.transform.localPosition;
				testIcon.transform.AddLocalY(0.0f);
				testIcon.transform.AddLocalX(0);
				
				var rewardIcon = testIcon.GetComponent<BreadRewardIcon>();
				rewardIcon.Set(bread);
			}
			breadChestIndex++;
		}
			break;
		// The event picture loads asynchronously: its URL is a localized text of the current event
		// item, and Co_GetImage fills the sprite once the texture is ready.
		case BattleChestType.EVENT:
		{
			if(eventChestIndex < data.EventChestResults.Count)
			{
				GameObject EventItemIcon = Instantiate(Resources.Load("UI/BattleResultUI/EventBoxReward")) as GameObject;
				
				EventItemIcon.transform.parent = this.chestParent;
				EventItemIcon.transform.localPosition = chest.transform.localPosition;
				EventItemIcon.transform.AddLocalY(0.0f);
				EventItemIcon.transform.AddLocalX(-3);
				tk2dSpriteFromTexture EventItemIconsprite = EventItemIcon.GetComponent<tk2dSpriteFromTexture>();
				
				EventItemIconsprite.renderer.enabled = true;
				StartCoroutine(Co_GetImage(DynamicTextLocaleDefinition.GetCurrentLocaleText(EventItemShopManager.Shared.CurrEventItemInfo.EventItemURLDynamicTextID), EventItemIconsprite));
			}
			eventChestIndex++;
		}
			break;
		// A secret result shows the stat item's sprite when the fruit id resolves to a definition,
		// otherwise the map amount when it is positive.
		case BattleChestType.SECRET:
		{
			if(secretChestIndex < data.SecretChestResults.Count)
			{  
				if(!string.IsNullOrEmpty(data.SecretChestResults[secretChestIndex].fruitId))
				{

					var fruit = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(data.SecretChestResults[secretChestIndex].fruitId);

					if(fruit != null)
					{
						var fruitObject = Instantiate(Resources.Load("UI/BattleResultUI/SecretBoxReward")) as GameObject;
						
						fruitObject.transform.parent = this.chestParent;
						fruitObject.transform.localPosition = chest.transform.localPosition;
						fruitObject.transform.AddLocalY(3f);
						fruitObject.transform.AddLocalX(0);
						tk2dSprite fruitSprite = fruitObject.GetComponent<tk2dSprite>();
						
						fruitSprite.SetSprite(fruit.Texture);
					}

				}else if(data.SecretChestResults[secretChestIndex].mapAmount > 0){
					var go_mapIcon = Instantiate(Resources.Load ("UI/BattleResultUI/SecretBoxReward_Map")) as GameObject;
					
					go_mapIcon.transform.parent = this.chestParent;
					go_mapIcon.transform.localPosition = chest.transform.localPosition;
					go_mapIcon.transform.AddLocalY (-27);

					tk2dTextMesh txtAmount = go_mapIcon.GetComponent<tk2dTextMesh>();
					txtAmount.text = string.Format ("{0:###,###,###,##0}", data.SecretChestResults[secretChestIndex].mapAmount);
				}
			}
			secretChestIndex++;
		}
			break;
		// Treasure results are tried in the order weapon, bread, gold, honor, and the first one
		// present wins. Honor reuses the gold prefab with its child sprite swapped.
		case BattleChestType.TRESURE:
		{
			if(treasureChestIndex < data.TreasureChestResults.Count)
			{
				if(!string.IsNullOrEmpty(data.TreasureChestResults[treasureChestIndex].weaponId))
				{
					var weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(data.TreasureChestResults[treasureChestIndex].weaponId);
					
					var weaponIcon = Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxRewardWithGrade")) as GameObject;
					weaponIcon.transform.parent = this.chestParent;
					weaponIcon.transform.localPosition = chest.transform.localPosition;
					weaponIcon.transform.AddLocalY(1.5f);
					weaponIcon.transform.AddLocalX(-1.5f);
					var rewardIcon = weaponIcon.GetComponent<WeaponRewardIcon>();
					rewardIcon.Set(weapon);
				}
				else if(!string.IsNullOrEmpty(data.TreasureChestResults[treasureChestIndex].breadId))
				{
					BreadDefinition bread = null;
					foreach(OwnedBreadDefinition ownBread in PlayerInfo.Shared.ownBreads)
					{
						if(ownBread.keyname == data.TreasureChestResults[treasureChestIndex].breadId)
						{
							bread = ownBread.breadDefinition;
						}
					}
					
					var testIcon = Instantiate(Resources.Load("UI/BattleResultUI/BreadRewardWithGrade")) as GameObject;
					testIcon.transform.parent = this.chestParent;
					testIcon.transform.localPosition = chest.transform.localPosition;
					testIcon.transform.AddLocalY(0.0f);
					testIcon.transform.AddLocalX(0);
					
					var rewardIcon = testIcon.GetComponent<BreadRewardIcon>();
					rewardIcon.Set(bread);
				}
				else if(data.TreasureChestResults[treasureChestIndex].goldAmount > 0f){
					var go_goldIcon = Instantiate(Resources.Load ("UI/BattleResultUI/WeaponBoxReward_Gold")) as GameObject;

					go_goldIcon.transform.parent = this.chestParent;
					go_goldIcon.transform.localPosition = chest.transform.localPosition;
					go_goldIcon.transform.AddLocalY (-27);
					
					tk2dTextMesh txtGoldAmt = go_goldIcon.GetComponent<tk2dTextMesh>();
					txtGoldAmt.text = string.Format ("{0:###,###,###,##0}", data.TreasureChestResults[treasureChestIndex].goldAmount);
				}
				else if(data.TreasureChestResults[treasureChestIndex].honor > 0f){
					var go_goldIcon = Instantiate(Resources.Load ("UI/BattleResultUI/WeaponBoxReward_Gold")) as GameObject;
					
					go_goldIcon.transform.parent = this.chestParent;
					go_goldIcon.transform.localPosition = chest.transform.localPosition;
					go_goldIcon.transform.AddLocalY (-27);
					
					tk2dTextMesh txtGoldAmt = go_goldIcon.GetComponent<tk2dTextMesh>();
					txtGoldAmt.text = string.Format ("{0:###,###,###,##0}", data.TreasureChestResults[treasureChestIndex].honor);

					tk2dSprite go_honorIcon = go_goldIcon.GetComponentInChildren<tk2dSprite>();
					go_honorIcon.SetSprite("ui_item_common_fame_01");
				}
				
			}
			treasureChestIndex++;
		}
			break;
		// Ring results follow the weapon pattern, using the weapon icon prefab with a ring
		// definition, and spawn no icon when the ring id does not resolve.
		case BattleChestType.RING:
		{
			if(ringChestIndex < data.RingChestResults.Count)
			{
				if( data.RingChestResults[ringChestIndex].HasRing)
				{
					var ring = LocalDatabase.Shared.GetDefinition<RingDefinition>(data.RingChestResults[ringChestIndex].ringId);
					
					if(ring != null){
						var ringIcon = Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxRewardWithGrade")) as GameObject;
						ringIcon.transform.parent = this.chestParent;
						ringIcon.transform.localPosition = chest.transform.localPosition;
						ringIcon.transform.AddLocalY(0.0f);
						ringIcon.transform.AddLocalX(0);
						
						var rewardIcon = ringIcon.GetComponent<WeaponRewardIcon>();
						rewardIcon.Set(ring);
					}
				}
				else if(data.RingChestResults[ringChestIndex].HasGold)
				{
					var go_goldIcon = Instantiate(Resources.Load ("UI/BattleResultUI/WeaponBoxReward_Gold")) as GameObject;
					
					go_goldIcon.transform.parent = this.chestParent;
					go_goldIcon.transform.localPosition = chest.transform.localPosition;
					go_goldIcon.transform.AddLocalY (-27);
					
					tk2dTextMesh txtGoldAmt = go_goldIcon.GetComponent<tk2dTextMesh>();
					txtGoldAmt.text = string.Format ("{0:###,###,###,##0}", data.RingChestResults[ringChestIndex].goldAmount);
				}
				
			}
			ringChestIndex++;
		}
			break;
		}

		if (heroChestIndex >= data.HeroChestResults.Count && 
		    weaponChestIndex >= data.WeaponChestResults.Count &&
		    breadChestIndex >= data.BreadChestResults.Count &&
			eventChestIndex >= data.EventChestResults.Count &&
			secretChestIndex >= data.SecretChestResults.Count &&
			treasureChestIndex >= data.TreasureChestResults.Count &&
			ringChestIndex >= data.RingChestResults.Count) //마지막 
		{
			UnlockBtn();
		}
	}

	/// <summary>
	/// Same effect and cursor bookkeeping as OpenChest, but no reward icon is spawned; a null chest
	/// is ignored.
	/// </summary>
	public virtual void OpenFixedRewardChest(ResultChest chest){
		if (chest == null)
			return;

		VFXObject.NewGlobalPositionVFX(
			LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_RESULT_REWARD_EFFECT"),
			1.0f,
			chest.transform.localPosition.GetXY(), 
			this.chestParent);

		switch(chest.chestType){
		case BattleChestType.HERO:
		{
			heroChestIndex++;
		}
			break;
		case BattleChestType.WEAPON:
		{
			weaponChestIndex++;
		}
			break;
		case BattleChestType.BREAD:
		{
			breadChestIndex++;
		}
			break;
		case BattleChestType.EVENT:
		{
			eventChestIndex++;
		}
			break;
		case BattleChestType.SECRET:
		{
			secretChestIndex++;
		}
			break;
		case BattleChestType.TRESURE:
		{
			treasureChestIndex++;
		}
			break;
		case BattleChestType.RING:
		{
			ringChestIndex++;
		}
			break;
		}
		
		if (heroChestIndex >= data.HeroChestResults.Count && 
		    weaponChestIndex >= data.WeaponChestResults.Count &&
		    breadChestIndex >= data.BreadChestResults.Count &&
			eventChestIndex >= data.EventChestResults.Count &&
			secretChestIndex >= data.SecretChestResults.Count &&
			treasureChestIndex >= data.TreasureChestResults.Count &&
			ringChestIndex >= data.RingChestResults.Count) //마지막 
		{
			UnlockBtn();
		}
	}

	/// <summary>
	/// Stops each effect coroutine by name (each was started by name), marks the phase as Skip,
	/// writes the final level, stage name, state text and gold, ends the slot effects, opens every
	/// chest not yet open and unlocks the buttons. The final level uses the last maxExpList entry.
	/// </summary>
	public void SkipEffect()
	{
		StopCoroutine("Co_TopInfo");
		StopCoroutine("Co_ExpIncreased");
		StopCoroutine("Co_EarnGoldEffect");
		StopCoroutine("Co_OpenChest");
		StopCoroutine("Co_UnitGainExpEffect");
		StopCoroutine("Co_ResultEffect");

		effectState = ResultEffectState.Skip;

		if (data.PlayerLevelupResultData != null) 
		{
			SetLevel (data.PlayerLevelupResultData.currentLevel, PlayerInfo.Shared.currentExp, 
				data.PlayerLevelupResultData.maxExpList[data.PlayerLevelupResultData.maxExpList.Count-1]);
		} 
		else 
		{
			SetLevel (PlayerInfo.Shared.Level, PlayerInfo.Shared.currentExp, 
				PlayerInfo.Shared.maxExp);
		}

		SetStageName(TextLocaleDefinition.GetCurrentLocaleText(BattleFlowManager.Shared.StageManager.Definition.Name));
		if (data.isSucceed)
			txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGECLEAR");
		else
		{
			stageStateTxtHelper.StyleData = failStyleData;

			txtStageState.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_STAGEFAIL");
		}

		SetEarnGold(data.GainGoldAmount);

		foreach (ResultUnitInfo result_unitInfo in resultUnits)
		{
			result_unitInfo.ForceStopEffect();
		}

		foreach (ResultChest chest in resultChests)
		{
			if(chest.isOpen == false)
				chest.OpenChest();
		}

		UnlockBtn();
	}

	/// <summary>
	/// True when at least one of the three guardian cutscenes is not yet recorded for the player,
	/// all three are available, and the player has either reached season 2 or has episode 1-4 hard
	/// mode open with a hard chapter number of 3 or more.
	/// </summary>
	private bool CheckGuardianTutorial()
	{
		return (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_GUARDIAN) ||
			!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.GUARDIAN_UNLOCK) ||
			!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_1)) &&
			CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.TUTO_GUARDIAN.ToString()) &&
			CutsceneData.IsAvailable (ECUTSCENE_ON_TRIGGER_IDS.GUARDIAN_UNLOCK.ToString()) &&
			CutsceneData.IsAvailable (ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_1.ToString()) &&
		   (PlayerInfo.Shared.playableEpisodeSeasonNumber >= 2 || (PlayerInfo.Shared.IsOpenHardMode (EpisodeSeasonType.EPISODE_1_4) &&
			    !(PlayerInfo.Shared.hardChapterNumber < 3)));
	}

	/// <summary>
	/// Starts the popup chain, stores the outcome in IsSucceed, fades the battle music and then
	/// picks which buttons lose their Lock child. Branches are tried in order and the first match
	/// wins. Because &amp;&amp; binds tighter than ||, the first condition holds if the whole CBT
	/// stage check holds, or if any one of the later clauses holds.
	/// </summary>
	protected virtual void UnlockBtn()
	{
		StartCoroutine("Co_CheckUserLevelUp");

		IsSucceed = data.isSucceed;

		var bgm = AudioManager.Shared.GetBGM();
		if (bgm != null)
		{
			bgm.FadeOut(BattleSettingData.Shared.BattleBgmFadeoutDurationSec);
		}

		var next_stage_id = StageDefinition.GetNextStageID (DataCaches.LastStageId);
		var isLastStage = StageDefinition.isLastStage(DataCaches.LastStageId);

		if (!string.IsNullOrEmpty (next_stage_id) && BattleWorldManager.CurrentSceneType == SceneType.BATTLE 
		    && GlobalSettingData.Shared.IsCBT == true && StageSelectUIManager.stageID.ToUpper () == "STAGE_SEA_24" ||
		    (PlayerInfo.Shared.GipsyLaying && !PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.TUTO_GYPSI.ToString()))
				|| !CutsceneManager.Inst.IsDoneOrNone (next_stage_id, ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE) 
				|| !CutsceneManager.Inst.IsDoneOrNone (next_stage_id, ECUTSCENE_TIMING.AT_LOBBY) 
				|| (isLastStage && !CutsceneManager.Inst.IsDoneOrNone(next_stage_id, ECUTSCENE_TIMING.ENDING))
				|| (CheckGuardianTutorial() || (!PlayerCutsceneData.Contains(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_2) 
				    && StageSelectUIManager.stageID.ToUpper () == "STAGE_SEA_HARD_1"))) 
		{
			// Pending-cutscene branch: the lobby unlocks, restart unlocks only after a failure,
			// and next stage keeps its current state.
			var lockObject = KyExtension.GetChild(btnLobby, "Lock");
			if (lockObject != null) lockObject.SetActive(false);

			if (!data.isSucceed)
			{
				lockObject = KyExtension.GetChild(btnRestart, "Lock");
				if (lockObject != null) lockObject.SetActive(false);
			}
		}
        else if (data.isSucceed && DataCaches.ExistStageReward)
        {
			// Stage reward pending after a clear: only the lobby unlocks.
			var lockObject = KyExtension.GetChild(btnLobby, "Lock");
			if (lockObject != null) lockObject.SetActive(false);
        }
		else if(!string.IsNullOrEmpty (PlayerPrefs.GetString ("pending_reward_char_key"))) {
			// A stored pending reward character forces the way back through the lobby: next stage
			// and restart are locked.
			var lockObject = KyExtension.GetChild(btnLobby, "Lock");
			if (lockObject != null) lockObject.SetActive(false);
			
			lockObject = KyExtension.GetChild(btnNextStage, "Lock");
			if (lockObject != null) lockObject.SetActive(true);
			
			lockObject = KyExtension.GetChild(btnRestart, "Lock");
			if (lockObject != null) lockObject.SetActive(true);
		}
		else if (!data.isSucceed || (StageDefinition.isLastStage(StageSelectUIManager.stageID) && ChapterDefinition.IsLastScenarioChapter(StageSelectUIManager.chapterID)
			&& ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType == ESUB_CHAPTER_TYPE.HARD))
		{
			// After a failure, or on the final hard stage of the last scenario chapter, only lobby
			// and restart unlock; BtnSetting has hidden next stage in these cases.
			var lockObject = KyExtension.GetChild(btnLobby, "Lock");
			if (lockObject != null) lockObject.SetActive(false);

			lockObject = KyExtension.GetChild(btnRestart, "Lock");
			if (lockObject != null) lockObject.SetActive(false);
		}
		else
		{
			// Ordinary clear: all three buttons unlock.
			var lockObject = KyExtension.GetChild(btnLobby, "Lock");
			if (lockObject != null) lockObject.SetActive(false);
			
			lockObject = KyExtension.GetChild(btnNextStage, "Lock");
			if (lockObject != null) lockObject.SetActive(false);
			
			lockObject = KyExtension.GetChild(btnRestart, "Lock");
			if (lockObject != null) lockObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hides next stage after a failure or on the final hard stage of the last scenario chapter,
	/// and moves lobby and restart to x 100 and -100 so the remaining pair sits symmetric.
	/// </summary>
	public virtual void BtnSetting()
	{
		if (StageDefinition.isLastStage(StageSelectUIManager.stageID) && ChapterDefinition.IsLastScenarioChapter(StageSelectUIManager.chapterID)
		    && ChapterDefinition.GetCurrEpisodeSeasonSet().currentDifficultyType == ESUB_CHAPTER_TYPE.HARD			
		    || !data.isSucceed)
		{
			btnNextStage.SetActive(false);
			btnLobby.transform.SetLocalX(100.0f);
			btnRestart.transform.SetLocalX(-100.0f);
		}
	}

	/// <summary>
	/// isOnce makes Co_CheckUserLevelUp act once per screen even if UnlockBtn runs again; onpop is
	/// a busy flag set before a popup opens and polled until it is cleared.
	/// </summary>
	protected bool isOnce = false;
	protected bool isLevelup = false;
	public bool onpop;

	/// <summary>
	/// With a level-up, shows the level-up popup, moves it under this screen at z -500 on the next
	/// frame and waits for onpop to clear; then, when VIP is off and the player crossed the
	/// auto-open level in the AUTO_OPEN country group, shows a notice whose confirm clears onpop,
	/// and waits again. Without a level-up it goes straight to the max-level reward check.
	/// </summary>
	IEnumerator Co_CheckUserLevelUp()
	{ //첫 번쨰 시 
		if (!isOnce)
		{


			isOnce = true;
			if (isLevelup)
			{
				isLevelup = false;
				onpop = true;
				UserLevelupInfoUIManager manager =
					PopupUIManager.Shared.CreatePopup(PopupType.UserLevelupInfoUI).GetComponent<UserLevelupInfoUIManager>();
				manager.Set(data.PlayerLevelupResultData.prevLevel, data.PlayerLevelupResultData.currentLevel);
				manager.battuleResultUIManager = this;	

				//팝업 3개 까지 뜰수 있도록 위치 지정.
				MuInterval.NextFrameOnceUnique(() =>
				{
					manager.transform.parent = gameObject.transform;
					manager.gameObject.transform.localPosition = new Vector3(0,0,-500.0f);
				});

				//레벨업 팝업뜬 후 다시 기다리기..
				while (onpop != false)
					yield return null;

				//레벨업 스텝보상 팝업 2015.3.13
				if(!GlobalSettingData.Shared.IsVIPOn)
				{
					if(data.PlayerLevelupResultData.prevLevel < GlobalSettingData.Shared.AutoOpenUserLevel &&
						data.PlayerLevelupResultData.currentLevel >= GlobalSettingData.Shared.AutoOpenUserLevel &&
						PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.AUTO_OPEN))
					{
						onpop = true;
						ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_AUTO_OPEN_TITLE"),
						                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_AUTO_OPEN_DESC"),
						                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
						                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
						                             SimpleMessageBoxPopup.Style.CONFIRM,
						                             () => {onpop = false;},
						                             null);
						
						while (onpop != false)
							yield return null;
					}
				}
			}
			else
			{
				CheckMaxLevelReward();
			}
		}
	}

	public void CheckMaxLevelReward()
	{
		StartCoroutine ("Co_CheckMaxLevelReward");
	}
	
	/// <summary>
	/// Character keys that already got a max-level popup on this screen, so a character appearing
	/// twice in the hero results gets one popup.
	/// </summary>
	public List<string> maxlist = new List<string>();
	
	bool isMaxLevelReward = false;
	
	/// <summary>
	/// Once per screen, walks the hero results and, for each hero at its character's max level
	/// other than the CHA_REDNAS character, opens a reward popup unless growth tracking already
	/// lists it or maxlist has it, then waits for onpop to clear before the next hero. Finally the
	/// tracker is asked to update the listed tracking types.
	/// </summary>
	IEnumerator Co_CheckMaxLevelReward()
	{ //두번째 
		if(!isMaxLevelReward)
		{
			isMaxLevelReward = true;
			
			MaxLevelRewardUI pop;
			foreach (var up in data.HeroLevelupResults)
			{
				BattleUnitDefinition unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(up.id);
				
				if(unitDefinition.characterKey == "CHA_REDNAS")
					continue;
				
				if(up.currentLevel == unitDefinition.character.GetMaxLevel())
				{
					if(!(PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.GROWTH_HERO) &&
					     PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.GROWTH_HERO].ContainsKey(unitDefinition.character.keyname)))
					{
						if(maxlist.Contains(unitDefinition.character.keyname)) continue;
						
						onpop = true;
						
						pop = PopupUIManager.Shared.CreatePopup(PopupType.MaxLevelRewardUI).GetComponent<MaxLevelRewardUI>();
						
						pop.Setup(unitDefinition);
						pop.battuleResultUIManager = this;
						//팝업 3개 까지 뜰수 있도록 위치 지정.
						MuInterval.NextFrameOnceUnique(() =>
						                               {
							pop.transform.parent = gameObject.transform;
							pop.gameObject.transform.localPosition = new Vector3(0,0,-500.0f);
						});
						
						
						maxlist.Add(unitDefinition.character.keyname);
					}
					// The wait sits outside the popup branch; when no popup was opened and onpop
					// is false, the loop passes without yielding.
					while (onpop != false)
						yield return null;
				}
			}
			
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[]
			                                                  {
				PlayerTrackingType.GET_HERO,
				PlayerTrackingType.GET_WEAPON,
				PlayerTrackingType.GET_RING,
				
				PlayerTrackingType.GODDESS_USE,
				PlayerTrackingType.GROWTH_HERO,
				PlayerTrackingType.HERO_GRADE_UP,
				
				PlayerTrackingType.HUNT,
				
				PlayerTrackingType.QUEST,
				
				PlayerTrackingType.STAGE_CLEAR,
				
				PlayerTrackingType.USE_SKILL,
				PlayerTrackingType.USER_ATTAINMENT,
				
				PlayerTrackingType.WEEKLY_RANK
			});
		}
	}

	/// <summary>
	/// Taps reach SkipEffect only while clickEventState is Skip, which Init sets.
	/// </summary>
	public void BGClickEvent()
	{
		switch(clickEventState)
		{
		case BGClickEventState.Skip:
			SkipEffect();
			break;
		case BGClickEventState.WaitButtenEvent:
			break;
		}
	}

	/// <summary>
	/// After a clear in battle, tries the next stage's pre-lobby cutscene; if it plays, the screen
	/// pauses and hides and the cutscene callback continues the flow. Otherwise input is disabled
	/// and the lobby loads after 0.05 s.
	/// </summary>
	protected virtual void tk2dEvent_GoToLobby()
	{
		var stage_id_to_check = StageDefinition.GetNextStageID(DataCaches.LastStageId);
		// Special tutorial: SQ_09 is not yet recorded and the result names a selected hero.
		bool isSpecialTutorial = (!PlayerCutsceneData.Contains("SQ_09") && !string.IsNullOrEmpty(data.selected_hero));

		if (!string.IsNullOrEmpty (stage_id_to_check) && data.isSucceed == true && BattleWorldManager.CurrentSceneType == SceneType.BATTLE 
		    && CutsceneManager.Inst.TryPlay (
					stage_id_to_check, ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE, () => {
						
			BattleSceneController.isPause = false;
			// With no sister changes and no special tutorial the lobby loads at once; otherwise up
			// to three popups open and the lobby waits for them.
			if(data.LockSisterIDList.Count == 0 && data.UnlockSisterIDList.Count == 0 && !isSpecialTutorial)
			{
				GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
			}
			else
			{
				DungeonResultConfirmUI dungeon_confirm_pop = null;
				SisterRewardConfirmUI sister_reward_confirm_pop = null;
				SisterLockConfirmUI sister_lock_confirm_pop = null;

				if(isSpecialTutorial)
				{
					dungeon_confirm_pop = PopupUIManager.Shared.CreatePopup(PopupType.DungeonResultConfirmUI, true).GetComponent<DungeonResultConfirmUI>();
					dungeon_confirm_pop.SetPopup( LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(BattleResultData.Get().selected_hero).key, DungeonResultData.EREWARD_TYPE.Hero );
					dungeon_confirm_pop.OnFinish += () => {
						
						// Each popup's close callback loads the lobby only when the other popups
						// are absent or already closed (a closed popup is destroyed, so it reads null).
						if(sister_lock_confirm_pop == null && sister_reward_confirm_pop == null)
							GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
					};
				}

				if(data.UnlockSisterIDList.Count > 0)
				{
					// Each sister popup pulls the camera's near clip plane back by 10000, so with
					// both popups it moves back by 20000.
					Camera.main.nearClipPlane -=10000;
					sister_reward_confirm_pop = PopupUIManager.Shared.CreatePopup(PopupType.SisterRewardConfirmUI, true).GetComponent<SisterRewardConfirmUI>();
					sister_reward_confirm_pop.SetPopup(data.UnlockSisterIDList, () =>
					{
						if(sister_lock_confirm_pop == null && dungeon_confirm_pop == null)
							GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
					});
				}

				if(data.LockSisterIDList.Count > 0)
				{
					// Locked sisters are removed from the local database before the popup lists
					// them.
					foreach(var id in data.LockSisterIDList)
					{
						LocalDatabase.Shared.RemoveDefinition<PlayerSisterData> (id);
					}
					Camera.main.nearClipPlane -=10000;
					sister_lock_confirm_pop = PopupUIManager.Shared.CreatePopup(PopupType.SisterLockConfirmUI, true).GetComponent<SisterLockConfirmUI>();
					sister_lock_confirm_pop.SetPopup(data.LockSisterIDList, () =>
					{
						if(sister_reward_confirm_pop == null && dungeon_confirm_pop == null)
							GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
					});
				}
			}
		}, false, true)) 
		{
			BattleSceneController.isPause = true;
			gameObject.SetActive (false);
		}
		else
		{
			// Input stays blocked until the single delayed run fires 0.05 s later, re-enables
			// input and switches scenes; the game-over help flag resets once the stored game-over
			// count reaches the configured threshold.
			tk2dUIManager.Instance.InputEnabled = false;
			MuInterval.SetUnique(run_count =>
			{
				tk2dUIManager.Instance.InputEnabled = true;

				GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
				if(PlayerPrefs.GetInt("GAME_OVER_HELP", 0) >= 	GlobalSettingData.Shared.GameOverCount)
					GameoverHelpUI.isOpened = false;
			},0.05f, 1);
		}
	}

	/// <summary>
	/// Queues a handler on LobbyUIManager.OnStart before switching scenes, so the stage-select
	/// popup opens once the lobby starts and goes to the next scenario stage, or to the same stage
	/// when there is none. The local variable shares the type's name, so global:: is needed to
	/// reach the static stageID before the local is declared.
	/// </summary>
	protected virtual void tk2dEvent_NextStage()
	{
		LobbyUIManager.OnStart += () =>
		{
			LobbyUIManager.Shared.ForceMoveGrid(LobbyUIManager.LobbyState.StageSelect);

			string nextId = StageDefinition.GetNextScenarioStageID(global::StageSelectUIManager.stageID);

			StageSelectUIManager StageSelectUIManager = PopupUIManager.Shared.CreatePopup(PopupType.StageSelect).
				GetComponent<StageSelectUIManager>();
			StageSelectUIManager.GoToStage (string.IsNullOrEmpty (nextId) ? StageSelectUIManager.stageID : nextId);
		};

		GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
	}

	/// <summary>
	/// Same lobby-start hook as tk2dEvent_NextStage, but copies the current stage id before the
	/// popup is created and returns to that stage.
	/// </summary>
	protected virtual void tk2dEvent_Restart()
	{
		LobbyUIManager.OnStart += () =>
		{
			LobbyUIManager.Shared.ForceMoveGrid(LobbyUIManager.LobbyState.StageSelect);

			string tempID = global::StageSelectUIManager.stageID;

			StageSelectUIManager StageSelectUIManager = PopupUIManager.Shared.CreatePopup(PopupType.StageSelect).
				GetComponent<StageSelectUIManager>();
			StageSelectUIManager.GoToStage(tempID);
		};

		GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
	}

	/// <summary>
	/// Checks limits in the order hearts, hero cap, weapon cap, bread cap; the first failure shows
	/// its popup and returns false, so one call shows at most one popup. Reaching a cap exactly
	/// counts as full.
	/// </summary>
	protected bool CheckGoToBattle()
	{
		if (PlayerInfo.Shared.HeartsCount <= 0)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOHEART_NAME"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOHEART_DESC"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
			                             SimpleMessageBoxPopup.Style.CONFIRM,
			                             ServerError.ErrorHandler.GOTOSHOP_HEART);
			return false;
		}

		if (PlayerInfo.Shared.ownUnits.Count >= PlayerInfo.Shared.HeroMaxCount)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_HERO"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_HERO"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
			                             SimpleMessageBoxPopup.Style.CONFIRM,
			                             ServerError.ErrorHandler.GO_TO_HERO);
			return false;
		}

		if (PlayerInfo.Shared.ownWeapons.Count >= PlayerInfo.Shared.WeaponMaxCount)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_WEAPON"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_WEAPON"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
			                             SimpleMessageBoxPopup.Style.CONFIRM,
			                             ServerError.ErrorHandler.GO_TO_WEAPON);
			return false;
		}

		if (PlayerInfo.Shared.ownBreads.Count >= PlayerInfo.Shared.Breadmaxcount)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_BREAD"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_START_MAX_BREAD"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
			                             SimpleMessageBoxPopup.Style.OK_CANCEL,
			                             ServerError.ErrorHandler.GO_TO_TRAIN_OF_LEADER,
			                             ServerError.ErrorHandler.None,
			                             null);
			return false;
		}

		return true;
	}


	/// <summary>
	/// Counts responses passed to HandleResponse; the first is ignored and work starts from the
	/// second.
	/// </summary>
	protected int startResponseCount = 0;
	/// <summary>
	/// From the second response on, isNext is true only when the current chapter and stage equal
	/// the player's playable chapter and stage; a successful response then loads the battle scene
	/// and copies gypsi_appearance from the gameplay table when that table is present.
	/// </summary>
	protected void HandleResponse(NetCommunicator.Response res)
	{
		if (++startResponseCount > 1)
		{
			// 보스 맵이 아닌 경우만 "다음 스테이지" 가능하도록 함.
			if (StageSelectUIManager.chapterID == ChapterDefinition.GetCurrEpisodeSeasonSet().OrderedList.GetItemByPriority(
				    PlayerInfo.Shared.PlayableChapterNumber).ID
				&& StageSelectUIManager.stageID == StageDefinition.GetOrderedListByChapter(StageSelectUIManager.chapterID).
				    GetItemByPriority(PlayerInfo.Shared.PlayableStageNumber).ID)
			{
				StageSelectUIManager.isNext = true;
			}
			else
			{
				StageSelectUIManager.isNext = false;

			}
			
			if (res.IsSucceed)
			{
				GlobalSceneManager.Shared.ForceLoadScene(SceneType.BATTLE);
				
				if(res.JsonHash.ContainsKey("gameplay"))
				{
					Hashtable gameplay = res.JsonHash["gameplay"] as Hashtable;
					
					BattleStageDefinition.gypsiAppearence = (bool)gameplay["gypsi_appearance"];
				}
				
			}
		}
	}

	/// <summary>
	/// Runs only after a clear. All digits in the stage id are joined and added to 101, so the id
	/// must contain digits: STAGE_FOREST_6 gives 107, matching lastQuestPriority, and sends the
	/// stage app event. The final stages listed then increment Google Play achievements, some with
	/// a second call that passes a step of 1.
	/// </summary>
	protected void CheckStageAchievement()
	{
		if(data.isSucceed)
		{
			//google play achevement 시작 

			int lastQuestPriority = 107;
			
			string splitstr = KyUtil.StringFilterToInclude (StageSelectUIManager.stageID, "0123456789");
			int StageQuestPriority = 101 + int.Parse (splitstr);

			if (lastQuestPriority == StageQuestPriority && StageSelectUIManager.stageID == "STAGE_FOREST_6")
			{
				 WELROFEN.LCFacebook.Appevent_stage ("STAGE1_6");
			}

			switch(StageSelectUIManager.stageID)
			{
			case "STAGE_FOREST_24":
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE1_24>");
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE1_24_4>", 1);
				break;
			case "STAGE_DESERT_24":
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE2_24>");
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE2_24_4>", 1);
				break;
			case "STAGE_SEA_24":
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE3_24>");
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE3_24_4>", 1);
				break;
			case "STAGE_VOLCANO_16":
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE4_16>");
				break;
			case "STAGE_VOLCANO_24":
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE4_24>");
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE4_24_4>", 1);
				break;
			case "STAGE_TUNDRA_20":
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE5_20>");
				break;
			case "STAGE_TUNDRA_30":
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE5_30>");
				GooglePlayManager.Shared.IncrementAchievement ("<ACHIEVEMENT_ID_STAGE5_30_4>", 1);
				break;
			}
		}
	}

	/// <summary>
	/// Three outcomes: a completed quest shows the complete icon; a quest tied to the last stage
	/// and chapter shows the incomplete icon with empty text; otherwise both icons are hidden.
	/// </summary>
	protected void CheckQuest()
	{
		if(QuestEventManager.Inst.IsQuestComplete())
		{
			_questNotCompleteIcon.SetActive(false);
			_questCompleteIcon.SetActive(true);
		}
		else
		{
			if(QuestEventManager.Inst.IsQuestStage(DataCaches.LastStageId, DataCaches.LastChapterId))
			{
				_questCompleteIcon.SetActive(false);
				_questNotCompleteIcon.SetActive(true);
				_questText.text = string.Empty;
			}
			else
			{
				_questNotCompleteIcon.SetActive(false);
				_questCompleteIcon.SetActive(false);
			}
		}
	}

	[SerializeField]
	private GameObject _questNotCompleteIcon;
	[SerializeField]
	private GameObject _questCompleteIcon;
	[SerializeField]
	private tk2dTextMesh _questText;
    /// <summary>
    /// Polls every frame until the texture cache has the URL, loads it from disk, polls until
    /// loaded, then assigns the texture with point filtering and one pixel per meter, rebuilds the
    /// sprite, resets its scale and finally drops the disk copy. It keeps waiting for as long as
    /// the URL is missing.
    /// </summary>
    IEnumerator Co_GetImage(string image_url, tk2dSpriteFromTexture spr)
	{
		while(TextureCache.Inst.Exist(image_url) == false)
		{
			yield return null;
		}
		
		TextureCache.Inst.LoadFromDisk(image_url);

		while(TextureCache.Inst.OnLoaded(image_url) == false)
		{
			yield return null;
		}
		
		spr.renderer.enabled = true;
		spr.texture = TextureCache.Inst.GetTexture(image_url);
		
		spr.texture.filterMode = FilterMode.Point;
		
		spr.spriteCollectionSize.pixelsPerMeter = 1.0f;
		spr.ForceBuild();
		
		spr.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1.0f, 1.0f, 1.0f);
		
		TextureCache.Inst.DropFromDisk(image_url);
	}
}

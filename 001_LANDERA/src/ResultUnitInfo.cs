/*
 * Displays one hero's model, name, level and experience on a result screen, and animates the bar
 * from the old values to the new ones. Both Init overloads create or reuse the VillageUnit, fill
 * explist and call Set, which stores the start and end level and experience and draws the starting
 * state. StartIncreaseAnim runs Co_ExpIncreased, and ForceStopEffect jumps straight to the same
 * end state. Each path ends with the int SetLevel and PlayExpUpEffect. The friend button sends a
 * request to the recommended friend whose leader unit matches this hero.
 */
using System.Collections;
using System.Collections.Generic;
using MATSDK;
using UnityEngine;

public class ResultUnitInfo : MonoBehaviour
{
	public VillageUnit unit;

	public Transform unitParent;

	public tk2dTextMesh txtName;

	public UnitLevelSetting unitLevel;

	public tk2dTextMesh txtPercent;

	public tk2dUIProgressBar expProgressBar;

	private BattleUnitDefinition unitDefinition;

	private int startLevel;
	private int endLevel;
	/// <summary>
	/// Stored as fractions from 0 to 1: Set divides the incoming percentages by 100.
	/// </summary>
	private float startExp;
	private float endExp;

	private int currentExp;
	/// <summary>
	/// The cap at the level reached, taken from the last entry of maxExpList; it is used only in
	/// the final int SetLevel.
	/// </summary>
	private int maxExp;

	/// <summary>
	/// The max experience for each level in turn. Co_ExpIncreased moves to the next entry with j
	/// once per level gained.
	/// </summary>
	private List<int> explist;

	public bool useAnimation = false;

	[SerializeField] private tk2dSprite _sprLevelUp;
	[SerializeField] private GameObject _btnRequestFriend;
	[SerializeField] private ExpUpEffect expUpEffect;
	[SerializeField] private ExpUpEffect expUpEffectBuff;
	
	/// <summary>
	/// PlayExpUpEffect plays each label only when its value is above zero, so an unset buff value
	/// of 0 keeps the buff label hidden.
	/// </summary>
	public float increaseBaseExp = 0;
	public float increaseBuffExp = 0;

	public void Awake()
	{
		if( _btnRequestFriend != null )
		{
			_btnRequestFriend.SetActive(false);
		}
	}
	
	public void Init(BattleResultData.HeroLevelupResult definition, bool usedExpBuff = false, bool hasFriend = false)
	{
		unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(definition.id);
		if( unit == null )
		{
			unit = VillageUnit.New(unitDefinition, unitParent.transform, Vector3.zero);
		}
		else
		{
			unit.UnitDefinition = unitDefinition;
		}
		
		txtName.text = TextLocaleDefinition.GetCurrentLocaleText(unitDefinition.character.name);
		
		currentExp = definition.currentExp;
		maxExp = definition.maxExpList[definition.maxExpList.Count - 1];
		explist = definition.maxExpList;
		
		Set(definition.prevLevel, definition.currentLevel, definition.prevExpPercent, definition.currentExpPercent);

		if (expUpEffect != null && expUpEffectBuff != null)
		{
			// The labels are prepared only when the level or the percentage went up.
			if (definition.currentLevel - definition.prevLevel > 0 || definition.currentExpPercent - definition.prevExpPercent > 0)
			{
				var baseExp = BattleContext.Shared.CurrentGainExp;
				float addition = 0;
				if (usedExpBuff)
				{
					// Example: with base gain 100, the buff gives +1 and a friend gives +0.5, so
					// addition is 1.5, the base label shows +100 and the buff label shows +150.
					addition += 1f;
				}
				if (hasFriend)
				{
					addition += 0.5f;
				}

				increaseBaseExp = baseExp;
				expUpEffect.gameObject.SetActive(true);
				expUpEffect.Init((int)increaseBaseExp);
				if (addition > 0)
				{
					increaseBuffExp = baseExp * addition;
					expUpEffectBuff.gameObject.SetActive(true);
					expUpEffectBuff.Init((int)increaseBuffExp);
				}
			}
			else
			{
				Debug.Log("No Exp" + unit.UnitDefinition.characterKey);
			}
		}
	}

	public void Init(BattleUnitDefinition definition)
	{
		unitDefinition = definition;
		if(unit == null)
		{
			unit = VillageUnit.New(unitDefinition, unitParent.transform, Vector3.zero);
		}
		else
		{
			unit.UnitDefinition = unitDefinition;
		}
		txtName.text = TextLocaleDefinition.GetCurrentLocaleText(unitDefinition.character.name);

		// A single-entry list holding the current max, so Set can read explist[0]. The start and
		// end values are equal, so nothing advances.
		maxExp = definition.PlayerUnitExData.maxExp;
		explist = new List<int>();
		explist.Add(maxExp);

		Set(definition.PlayerUnitExData.level, definition.PlayerUnitExData.level, definition.PlayerUnitExData.expPercent, definition.PlayerUnitExData.expPercent);
	}
	
	void Update()
	{
		if (unit != null)
		{
			unit.AdvanceTime(Time.deltaTime);
		}
	}

	public void Dispose()
	{
		if(unit != null)
		{
			unit.Free();
		}
	}
	
	public void Set(int start_level, int end_level, float start_exp, float end_exp)
	{
		//send event
		if (start_level < end_level)
		{
			// The level-up analytics event goes out only when the level actually rose, carrying
			// the key name, the new level and the grade.
			EventAnalysisManager.Inst.SendEvent(
					EventAnalysisManager.EEVENT_ID.Hero_LevelUp,
					EventAnalysisManager.EPARAM_TYPE.GrowUp,
					new object[] { unitDefinition.character.keyname , end_level, unitDefinition.character.grade}
				);
		
		}
	
		unitLevel.SetLevel(start_level, unitDefinition.PlayerUnitExData.maxLevel);
		
		startLevel = start_level;
		endLevel = end_level;
		startExp = start_exp / 100.0f;
		endExp = end_exp / 100.0f;
				
		// The float overload is chosen here because start_exp is a percentage from 0 to 100, not
		// an absolute amount.
		SetLevel(startLevel, start_exp, explist[0]);
	}

	/// <summary>
	/// Example: exp 40 with maxExp 250 gives bar 0.4 and the text "100/250". At max level or above,
	/// the bar is full and the text reads maxExp/maxExp.
	/// </summary>
	public void SetLevel(int level, float exp, int maxExp)
	{
		if(level < unit.UnitDefinition.PlayerUnitExData.maxLevel)
		{
			expProgressBar.Value = exp / 100.0f;
			txtPercent.text = string.Format("{0:0}/{1}", exp * maxExp / 100.0f, maxExp);
		}
		else
		{
			expProgressBar.Value = 1f;
			txtPercent.text = string.Format("{0}/{1}", unit.UnitDefinition.PlayerUnitExData.maxExp, unit.UnitDefinition.PlayerUnitExData.maxExp);
		}
	}
	
	/// <summary>
	/// Example: exp 50 with maxExp 200 gives bar 0.25 and the text "50/200".
	/// </summary>
	public void SetLevel(int level, int exp, int maxExp)
	{
		if( level < unit.UnitDefinition.PlayerUnitExData.maxLevel )
		{
			expProgressBar.Value = (float)exp / (float)maxExp;
			txtPercent.text = string.Format("{0}/{1}", exp, maxExp);
		}
		else
		{
			expProgressBar.Value = 1f;
			txtPercent.text = string.Format("{0}/{1}", unit.UnitDefinition.PlayerUnitExData.maxExp, unit.UnitDefinition.PlayerUnitExData.maxExp);
		}
	}

	public void StartIncreaseAnim()
	{
		if( unit == null )
		{
			return;
		}
		
		// Animates only below max level; otherwise useAnimation stays false and nothing starts.
		if( startLevel < unit.UnitDefinition.PlayerUnitExData.maxLevel )
		{
			useAnimation = true;
			
			// Started by name so that StopCoroutine("Co_ExpIncreased") in ForceStopEffect can stop
			// it.
			StartCoroutine("Co_ExpIncreased");
		}
	}
	
	public IEnumerator Co_ExpIncreased()
	{
		// The speed is half the total progress per second, so the whole fill takes about two
		// seconds. Example: from level 3 at 0.5 to level 4 at 0.3 gives (1 + 0.3 - 0.5) / 2 = 0.4
		// per second, covering 0.8 in about 2 s.
		float increase_value = (float)(endLevel - startLevel + endExp - startExp) / 2.0f;
		
		int j = 0;
		for ( int i = startLevel ; i < endLevel ; ++i )
		{
			unitLevel.SetLevel(i, unitDefinition.PlayerUnitExData.maxLevel);
			
			// Each gained level fills the bar to 1, plays the level-up effect, moves the label up
			// one, resets the bar to 0 and moves j to the next level's max.
			while ( expProgressBar.Value < 1.0f)
			{
				expProgressBar.Value += increase_value * Time.deltaTime;
				txtPercent.text = string.Format("{0:0}/{1}", explist[j] * expProgressBar.Value, explist[j]);
				yield return null;
			}
			
			LevelUpEffect();
			
			unitLevel.SetLevel(i + 1, unitDefinition.PlayerUnitExData.maxLevel);
			// Updated after each level, so a ForceStopEffect in the middle of the run knows which
			// levels have already been shown.
			startLevel = i + 1;
			j++;
			expProgressBar.Value = 0;
		}
		
		if (endLevel >= unit.UnitDefinition.PlayerUnitExData.maxLevel)
		{
			txtPercent.text = string.Format("{0}/{1}", unit.UnitDefinition.PlayerUnitExData.maxExp, unit.UnitDefinition.PlayerUnitExData.maxExp);
		}
		
		// The last partial fill can pass endExp by one frame's step; the int SetLevel that follows
		// replaces it with the exact values.
		while ( expProgressBar.Value < endExp)
		{
			expProgressBar.Value += increase_value * Time.deltaTime;
			txtPercent.text = string.Format("{0:0}/{1}", explist[j] * expProgressBar.Value, explist[j]);
			yield return null;
		}
		
		SetLevel(endLevel, currentExp, maxExp);
		
		PlayExpUpEffect();
		
		yield return null;
		useAnimation = false;
	}
	
	public void LevelUpEffect()
	{
		// Plays "tada", and its completion callback switches the model back to "idle".
		unit.Fbx.Play("tada", (object o) => { unit.Fbx.Play("idle", null, null, true); }, null, true); 
		VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_LEVELUP"), 1f, Vector2.zero, unitParent.transform);
		if( _sprLevelUp != null )
		{
			_sprLevelUp.gameObject.SetActive(true);
		}
	}
	
	public void ForceStopEffect()
	{
		if( unit == null )
		{
			return;
		}
		
		if( startLevel < unit.UnitDefinition.PlayerUnitExData.maxLevel )
		{
			StopCoroutine("Co_ExpIncreased");
			
			unitLevel.SetLevel(endLevel, unitDefinition.PlayerUnitExData.maxLevel);
			expProgressBar.Value = endExp;
			txtPercent.text = string.Format("{0}/{1}", unit.UnitDefinition.PlayerUnitExData.maxExp, unit.UnitDefinition.PlayerUnitExData.maxExp);

			useAnimation = false;
			
			// The level-up effect plays only if the coroutine had not already reached endLevel.
			// startLevel is set first, so a second call does not repeat it.
			if( endLevel > startLevel )
			{
				startLevel = endLevel;
				LevelUpEffect();
			}
		}

		// Runs even past the max-level gate. Below max level, it replaces the max/max text from
		// above with currentExp/maxExp.
		SetLevel(endLevel, currentExp, maxExp);

		PlayExpUpEffect();
	}

	public void PlayExpUpEffect()
	{
		if (expUpEffect != null && increaseBaseExp > 0)
		{
			expUpEffect.Play();
		}
		if (expUpEffectBuff != null && increaseBuffExp > 0)
		{
			expUpEffectBuff.Play();
		}
	}

	public void SetBtnRequestFriendActive( bool active )
	{
		if( _btnRequestFriend != null )
		{
			_btnRequestFriend.SetActive(active);
		}
	}

	private void OnBtnRequestFriendClick()
	{
		FriendData addFriend = null;
		// Takes the first recommended friend whose leader unit key equals this hero's key; if none
		// matches, the tap does nothing.
		foreach( FriendData friend in PlayerInfo.Shared.recommendIngamefriendList )
		{
			if( friend.LeaderUnit.key == unitDefinition.key )
			{
				addFriend = friend;
				break;
			}
		}
		
		if( addFriend != null )
		{
			SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
			popup.ForceToDynamic = true;
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_REQUEST_TITLE");
			popup.MessageStr = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_REQUEST_DESC"), addFriend.ID);
			popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
			popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
			popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
			// The popup closes itself first. Only OK sends send_friendrequest with the friend's
			// ID; cancel just closes it.
			popup.OnClose += (Popup p, PopupResult result) =>
			{
				p.Exit();
				switch (result)
				{
				case PopupResult.OK:
					Hashtable data = NetHelper.PlayerIdParam;
					data.Add("requestedname", addFriend.ID);
					var req = NetCommunicator.NewRequest("send_friendrequest", data, "friendRequest", null, this.OnResponse);
					req.Call(true);
					break;
				}
			};
		}
	}

	private void OnResponse(NetCommunicator.Response res)
	{
		// On success, the button is hidden and the friend-request analytics event is sent. A
		// failed response changes nothing.
		if (res.IsSucceed)
		{
			if( _btnRequestFriend != null )
			{
				_btnRequestFriend.SetActive(false);
			}
			EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Friend_Request_R, 
			                                    EventAnalysisManager.EPARAM_TYPE.Friend);
		}
	}
}

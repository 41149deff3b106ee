/*
 * Fills a popup shown after the player levels up. Set writes the old and new level, sends level-up
 * events to several analytics calls, shows the max meat from UserLevelProps, lists the weapon
 * enchant types unlocked at the new level, and places the sections according to which ones are
 * visible. It then loads the mascot's face. Exit destroys the face sprite, removes the popup, and
 * tells each result manager that is set to clear onpop and check the max-level reward.
 */
using UnityEngine;
using MATSDK;
public class UserLevelupInfoUIManager : Popup
{
	[SerializeField] private tk2dClippedSprite _sprFace;
	[SerializeField] private tk2dTextMesh _fontLevelPrev;
	[SerializeField] private tk2dTextMesh _fontLevelNext;

	[SerializeField] private tk2dTextMesh _fontMeatPrev;
	[SerializeField] private tk2dTextMesh _fontMeatNext;

	[SerializeField] private GameObject _goPointInfo;

	[SerializeField] private GameObject _goEnchantInfo;
	[SerializeField] private tk2dTextMesh _fontEnchantInfo;

	[SerializeField] private Transform _trContents;

	private const string kTEXT_ATK = "TEXT_USER_LEVELUP_DESC_ENCHANT_ATT";
	private const string kTEXT_DEF = "TEXT_USER_LEVELUP_DESC_ENCHANT_DEF";
	private const string kTEXT_UTIL = "TEXT_USER_LEVELUP_DESC_ENCHANT_UTIL";
	/// <summary>
	/// Indexed by convertType.GetHashCode(), which for an int-backed enum is its value, so values
	/// 0, 1 and 2 pick ATK, DEF and UTIL.
	/// </summary>
	private string[] keys = new string[3] { kTEXT_ATK, kTEXT_DEF, kTEXT_UTIL };

	public BattleResultUIManager battuleResultUIManager;
	public DungeonResultUIManager dungeonResultUIManager;
	
	public override void Init()
	{
		
	}
	
	public override void Exit()
	{
		DestroyImmediate(_sprFace);
		_sprFace = null;
		
		PopupUIManager.Shared.ListPop(this);

		// Both managers are checked on their own, so each one that is set gets the same handling.
		if (battuleResultUIManager != null)
		{
			battuleResultUIManager.onpop = false;
			battuleResultUIManager.CheckMaxLevelReward();
		}
		
		if (dungeonResultUIManager != null)
		{
			dungeonResultUIManager.onpop = false;
			dungeonResultUIManager.CheckMaxLevelReward();
		}
	}

	public void Set(int prevLevel, int nextLevel)
	{
		_fontLevelPrev.text = string.Format("LV{0}", prevLevel);
		_fontLevelNext.text = string.Format("LV{0}", nextLevel);
		
		if (prevLevel < nextLevel)
    	{
			EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.User_LevelUp,
            EventAnalysisManager.EPARAM_TYPE.GrowUp,
            new object[] { nextLevel });
            MATBinding.MeasureEvent("level_" + nextLevel);
			ToastAnalyticsManager.Shared.traceLevelUp(nextLevel);
			EventAnalysisManager.Inst.checkCgpReward("levelup", nextLevel);
		}
		
		var userLevelList = LocalDatabase.Shared.GetDefinitions<UserLevelProps>();
		// Relies on one entry per level, in level order. Example: prevLevel 5 reads index 4 for
		// the current meat and index 5 for the next.
		_fontMeatPrev.text = userLevelList[prevLevel - 1].maxMeat.ToString();
		_fontMeatNext.text = userLevelList[prevLevel].maxMeat.ToString();
		
		bool[] check = new bool[3];
		
		var enchantLists = LocalDatabase.Shared.GetDefinitions<WeaponEnchantDefinition>();
		int enchantActiveCount = 0;
		foreach (var enchant in enchantLists)
		{
			if( enchant.unlockCondition == nextLevel )
			{
				enchantActiveCount++;
				// Several enchants of the same type set the same flag, so each type is named at
				// most once.
				check[enchant.convertType.GetHashCode()] = true;
			}
		}
		
		
		if( enchantActiveCount > 0 )
		{
			_goEnchantInfo.SetActive(true);
			
			// The vertical offsets depend on whether the point info is shown as well as the
			// enchant info.
			if( GlobalSettingData.Shared.IsLevelupPointSend )
			{
				_goPointInfo.SetActive(true);
				_trContents.SetLocalY(-3);
				_goEnchantInfo.SetLocalY(-97);
			}
			else
			{
				_goPointInfo.SetActive(false);
				_trContents.SetLocalY(-13);
				_goEnchantInfo.SetLocalY(-70);
			}
			
			var attName = string.Empty;
			var count = 0;
			// Joins the flagged names in ATK, DEF, UTIL order with commas. For example, ATK and
			// UTIL give "ATK,UTIL" inside the parentheses after the enchant description.
			for( int i = 0; i<3; i++ )
			{
				if( check[i] == true )
				{
					if( count == 0 )
					{
						attName += TextLocaleDefinition.GetCurrentLocaleText(keys[i]);
					}
					else
					{
						attName += string.Format(",{0}", TextLocaleDefinition.GetCurrentLocaleText(keys[i]));
					}
					count++;
				}
			}
			
			_fontEnchantInfo.text = string.Format("{0}({1})", TextLocaleDefinition.GetCurrentLocaleText("TEXT_USER_LEVELUP_DESC_ENCHANT"), attName);
		}
		else
		{
			if( GlobalSettingData.Shared.IsLevelupPointSend )
			{
				_goPointInfo.SetActive(true);
				_goEnchantInfo.SetActive(false);
				_trContents.SetLocalY(-13);
			}
			else
			{
				_goPointInfo.SetActive(false);
				_goEnchantInfo.SetActive(false);
				_trContents.SetLocalY(-27);
			}
		}
		
		SetFace();
	}

	private void SetFace()
	{
		BattleUnitDefinition leaderUnit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(PlayerInfo.Shared.MascotUnitID);
		string tex = leaderUnit.GetUnitFaceTexture();
		_sprFace.SetSprite(tex);
	}
}

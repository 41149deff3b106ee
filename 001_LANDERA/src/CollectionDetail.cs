/*
 * Shows a collection popup for one battle character definition: its model, name, stars, story
 * text, class, stats, skills and the unit it advances into, plus share buttons. SetPopup fills
 * every panel for a definition and resets CurrentStep to 0. The CurrentStep setter recomputes the
 * stat fields through UpdateReinforeces and ApplyValues and toggles the increase, reset and
 * over-stat buttons. The tk2dEvent_ handlers answer button presses: Increase and Reset change
 * CurrentStep, OverStat adds a bonus on top of the current values, and DirectInfo or the navigator
 * reload the popup with another definition. The share region builds a toggle group in Init and
 * sends each clicked service to a posting method built on GetShareText.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WELROFEN;

public class CollectionDetail : Popup
{
	[SerializeField] private CharacterNavigator _navigator;

	[SerializeField] private GameObject _btnUnitDiscussion;

	[SerializeField] private tk2dTextMesh _unitName;
	[SerializeField] private Transform _fbxUnitParent;
	[SerializeField] private StarSetting _unitStar;
	[SerializeField] private GameObject _goMaxLevelMedal;
	[SerializeField] private GameObject _goOnlyForGacha;
	[SerializeField] private GameObject _goTrainigStep;
	[SerializeField] private tk2dTextMesh _txtTrainingStep;
	[SerializeField] private tk2dUIScrollableArea _scrollAreaStory;
	[SerializeField] private tk2dTextMesh _txtStory;

	[SerializeField] private tk2dTextMesh _txtCurrentLevel;
	[SerializeField] private tk2dTextMesh _txtMaxLevel;

	[SerializeField] private tk2dSprite _sprUnitClass;
	[SerializeField] private tk2dTextMesh _txtUnitClass;
	[SerializeField] private tk2dTextMesh _txtAttackValue;
	[SerializeField] private tk2dTextMesh _txtHPValue;
	[SerializeField] private tk2dTextMesh _txtCriticalProbValue;
	[SerializeField] private tk2dTextMesh _txtDefensiveValue;
	[SerializeField] private tk2dTextMesh _txtResistValue;
	[SerializeField] private tk2dTextMesh _txtCriticalDmgValue;
	[SerializeField] private tk2dTextMesh _txtAccuracyValue;
	[SerializeField] private tk2dTextMesh _txtDodgeValue;

	[SerializeField] private GameObject _btnReset;
	[SerializeField] private GameObject _btnResetLock;
	[SerializeField] private GameObject _btnIncrease;
	[SerializeField] private GameObject _btnIncreaseLock;
	[SerializeField] private GameObject _btnOverStat;

	[SerializeField] private Transform _tmNormalSkill;
	[SerializeField] private tk2dTextMesh _txtNormalSkillLevel;
	[SerializeField] private tk2dSprite _sprNormalSkill;
	[SerializeField] private Transform _tmSpecialSkill;
	
	[SerializeField] private IconDescription _iconDesc;

	[SerializeField] private tk2dTextMesh _nextUnitName;
	[SerializeField] private StarSetting _nextUnitStar;
	[SerializeField] private tk2dClippedSprite _sprNextUnitPortrait;


	

	private VillageUnit _fbxUnit;

	/// <summary>
	/// Definition currently on display; it is null until SetPopup runs, and the CurrentStep setter,
	/// the stat, skill and share methods all read it.
	/// </summary>
	private BattleCharacterDefinition _charDefinition;

	/// <summary>
	/// Training step shown as "+N"; the buttons keep it between 0 and grade - 1.
	/// </summary>
	private int _currentStep;
	/// <summary>
	/// Each assignment recomputes all stats at the definition's max level and relayouts the
	/// buttons. For example, grade 5 allows steps 0 to 4; at 4, Increase hides, the lock shows and
	/// the label reads "+MAX". For grade 6, step 5 shows the over-stat button instead of the lock.
	/// </summary>
	public int CurrentStep
	{
		get
		{
			return this._currentStep;
		}
		set
		{
			this._currentStep = value;
			this.UpdateReinforeces(this._currentStep, this._charDefinition.GetMaxLevel());
			// grade - 1 is the last step, so reaching it removes the Increase button.
			if (this._currentStep >= this._charDefinition.grade - 1)
			{
				_btnIncrease.SetActive(false);
				// Grade 6 and above get the one-time over-stat bonus button instead of the plain
				// lock.
				if (_charDefinition.grade >= 6)
				{
					_btnOverStat.SetActive(true);
					_btnIncreaseLock.SetActive(false);
				}
				else
				{
					_btnOverStat.SetActive(false);
					_btnIncreaseLock.SetActive(true);
				}
			}
			else
			{
				_btnIncrease.SetActive(true);
				_btnOverStat.SetActive(false);
				_btnIncreaseLock.SetActive(false);
			}

			// At step 0 there is nothing to reset, so the step label is hidden and the reset
			// button is replaced by its locked version.
			if (this._currentStep == 0)
			{
				this._goTrainigStep.SetActive(false);
				this._btnReset.SetActive(false);
				this._btnResetLock.SetActive(true);
			}
			else
			{
				this._goTrainigStep.SetActive(true);
				this._btnReset.SetActive(true);
				this._btnResetLock.SetActive(false);

				if (this._currentStep == this._charDefinition.grade - 1)
				{
					this._txtTrainingStep.text = "+MAX";
				}
				else
				{
					this._txtTrainingStep.text = string.Format("+{0}", _currentStep);
				}
			}
		}
	}
	/// <summary>
	/// Called by Exit before the popup leaves the popup list.
	/// </summary>
	public VoidDelegate _onExit;

	/// <summary>
	/// List the navigator pages through. It is kept across later SetPopup calls that pass no list,
	/// so the navigator index can be resynced to the shown definition.
	/// </summary>
	private List<BattleCharacterDefinition> _navigateBattleCharDefList;

	

	// 표시 스탯
	private float baseAtkDmg;
	/// <summary>
	/// Recomputed from scratch by UpdateReinforeces on every CurrentStep change. Any bonus that
	/// tk2dEvent_OverStat adds therefore lasts only until the next step change or reset.
	/// </summary>
	private float baseMaxHp;
	private float baseCritical;
	private float baseDefence;
	private float baseResist;
	private float baseCriticaldmg;
	private float baseAccuracy;
	private float baseDodge;

	[SerializeField] private tk2dUIToggleButton _shareToggleBtn = null;

	/// <summary>
	/// The navigator stays hidden until SetPopup receives a list to page through.
	/// </summary>
	public override void Init ()
	{
		this._navigator.gameObject.SetActive(false);

		// Shifts the discussion button left by the screen margin scaled to the current screen
		// ratio.
		float btnDiscussionOffset = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
		_btnUnitDiscussion.transform.AddLocalX(-btnDiscussionOffset);

		InitShareToggleButton();
	}

	/// <summary>
	/// Runs the exit callback first, then removes the popup from PopupUIManager's list.
	/// </summary>
	public override void Exit ()
	{
		if (this._onExit != null)
		{
			this._onExit ();
		}
		PopupUIManager.Shared.ListPop (this);
	}

	/// <summary>
	/// Feeds the model the frame's delta time. Before SetPopup creates the model, nothing is
	/// advanced.
	/// </summary>
	void Update()
	{
		if (_fbxUnit != null)
			_fbxUnit.AdvanceTime(Time.deltaTime);
	}

	public void SetPopup(BattleCharacterDefinition definition, List<BattleCharacterDefinition> charDefList = null, int currIdx = -1)
	{
		// Assigned before CurrentStep is reset below, because the CurrentStep setter reads grade
		// and max level from _charDefinition.
		this._charDefinition = definition;

		// 초기화.
		this.CurrentStep = 0;
		_iconDesc.gameObject.SetActive(false);
		
		// With a list, the navigator is shown, starts at currIdx, and both arrows reload through
		// OnNavigateBtnClick. Without a list but with an earlier one, only the index is resynced;
		// IndexOf gives -1 when the definition is not in that list.
		if (charDefList != null)
		{
			this._navigator.gameObject.SetActive(true);

			this._navigateBattleCharDefList = charDefList;
			this._navigator.Init(charDefList, currIdx);
			this._navigator.OnLeftBtnClick = this.OnNavigateBtnClick;
			this._navigator.OnRightBtnClick = this.OnNavigateBtnClick;
		}
		else if (this._navigateBattleCharDefList != null)
		{
			this._navigator.CurrIdx = this._navigateBattleCharDefList.IndexOf(definition);
		}

		
		// Ui
		if (this._fbxUnit == null)
		{
			// The model is created once and then reused by swapping its definition on later calls.
			this._fbxUnit = VillageUnit.New(definition, null, this._fbxUnitParent, Vector3.zero);
		}
		else
		{
			this._fbxUnit.CharDefinition = definition;
		}
		this._fbxUnit.HasWeapon = false;	// 무기 제거.

		this._unitName.text = TextLocaleDefinition.GetCurrentLocaleText(this._charDefinition.name);
		this._unitStar.SetStar(this._charDefinition.grade);
		
		// The medal shows only when the GROWTH_HERO tracking entry holds this definition's
		// keyname. The outer ContainsKey guards the inner indexer lookup.
		if (PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.GROWTH_HERO) &&
			    PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.GROWTH_HERO].ContainsKey(definition.keyname))
		{
			this._goMaxLevelMedal.SetActive(true);
		}
		else
		{
			this._goMaxLevelMedal.SetActive(false);
		}
		
		bool isOnlyForGacha = false;
		// howToGetList holds enum names as strings. IsDefined is checked first because Enum.Parse
		// throws on a name the enum does not define.
		foreach (string eachType in _charDefinition.howToGetList)
		{
			if (Enum.IsDefined(typeof(CharacterEarnHelpUI.ListItemType), eachType) == true &&
				(int)Enum.Parse(typeof(CharacterEarnHelpUI.ListItemType), eachType) == (int)CharacterEarnHelpUI.ListItemType.GachaDisplayOnly)
			{
				isOnlyForGacha = true;
				break;
			}
		}
		this._goOnlyForGacha.gameObject.SetActive(isOnlyForGacha);
		

		this._txtStory.text = TextLocaleDefinition.GetCurrentLocaleText(this._charDefinition.desc);
		// The scroll length comes from the estimated text height, with the origin included so the
		// bounds start at 0, plus 2% headroom. The scroll position then returns to 0 for the new
		// text.
		Bounds bounds = this._txtStory.GetEstimatedMeshBoundsForString(this._txtStory.text);
		bounds.Encapsulate(Vector3.zero);
		this._scrollAreaStory.ContentLength = bounds.size.y * 1.02f;
		this._scrollAreaStory.Value = 0.0f;


		DashExtension.ChangeClassLabelByClass(_sprUnitClass, _charDefinition.battleClass.unitClassType);
		this._txtUnitClass.text = TextLocaleDefinition.GetCurrentLocaleText(this._charDefinition.battleClass.name);
		
		SetGrade(_charDefinition);
		// The collection view shows the definition at its max level, so current and max level
		// match.
		SetLevel(_charDefinition.GetMaxLevel(), _charDefinition.GetMaxLevel());

		this._sprNormalSkill.SetSprite(this._charDefinition.GetAnyAdvanceSkillDefinition().ActionBlockImage);

	}

	/// <summary>
	/// Fills the "next advancement" panel and the normal skill level. grade comes from the
	/// parameter, while names and the upgrade target come from _charDefinition; SetPopup passes the
	/// same definition to both. For NORMAL and LIMITED rarity, grades below 4 show the next star
	/// count with the class text, grades 4 and 5 show the upgrade target, and grade 6 and up show
	/// the final text. Other rarities show the upgrade target below grade 6 and the final text
	/// otherwise.
	/// </summary>
	public void SetGrade(BattleCharacterDefinition definition)
	{
		// Defaults to the generic icon flipped at x = 6. The branches that have an upgrade target
		// replace it with that unit's face at x = -6, unflipped.
		_sprNextUnitPortrait.SetSprite("ui_collection_icon_03");
		_sprNextUnitPortrait.transform.SetLocalX(6);
		_sprNextUnitPortrait.FlipX = true;
		

		int grade = definition.grade;
		if (definition.unitRarityType == UnitRarityType.NORMAL
			|| definition.unitRarityType == UnitRarityType.LIMITED)
		{
			if (grade < 4)
			{
				_nextUnitName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_DET_ADV_INFO_1"), TextLocaleDefinition.GetCurrentLocaleText(_charDefinition.battleClass.name));
				_nextUnitStar.SetStar(grade + 1, StarSetting.Anchor.Left);
				_nextUnitStar.gameObject.SetActive(true);
			}
			else if (grade < 6)
			{
				// Resolves the advancement target by ID to show its portrait and name.
				BattleCharacterDefinition upgradeTargetCharDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(_charDefinition.upgradeTargetCharacterID);
				
				_sprNextUnitPortrait.SetSprite(upgradeTargetCharDef.FaceImageResourceName);
				_sprNextUnitPortrait.transform.SetLocalX(-6);
				_sprNextUnitPortrait.FlipX = false;

				_nextUnitName.text = TextLocaleDefinition.GetCurrentLocaleText(upgradeTargetCharDef.name);
				_nextUnitStar.SetStar(grade + 1, StarSetting.Anchor.Left);
				_nextUnitStar.gameObject.SetActive(true);
			}

			else 
			{
				_nextUnitName.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_DET_ADV_INFO_2");
				_nextUnitStar.gameObject.SetActive(false);
			}
		}
		else if (grade < 6)
		{
			BattleCharacterDefinition upgradeTargetCharDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(_charDefinition.upgradeTargetCharacterID);

			_sprNextUnitPortrait.SetSprite(upgradeTargetCharDef.FaceImageResourceName);
			_sprNextUnitPortrait.transform.SetLocalX(-6);
			_sprNextUnitPortrait.FlipX = false;

			_nextUnitName.text = TextLocaleDefinition.GetCurrentLocaleText(upgradeTargetCharDef.name);
			_nextUnitStar.SetStar(grade + 1, StarSetting.Anchor.Left);
			_nextUnitStar.gameObject.SetActive(true);
		}
		else
		{
			_nextUnitName.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_DET_ADV_INFO_2");
			_nextUnitStar.gameObject.SetActive(false);
		}

		// Skill level follows grade: 6 and up give LV3, 4 and 5 give LV2, and anything lower gives
		// LV1.
		if (grade > 5)
		{
			_txtNormalSkillLevel.text = string.Format("LV{0}", 3);
		}
		else if (grade > 3)
		{
			_txtNormalSkillLevel.text = string.Format("LV{0}", 2);
		}
		else
		{
			_txtNormalSkillLevel.text = string.Format("LV{0}", 1);
		}
	}

	public void SetLevel(int level, int max_level)
	{
		this._txtCurrentLevel.text = string.Format("LV{0}", level);
		this._txtMaxLevel.text = string.Format("/{0}", max_level);
	}

	/// <summary>
	/// Base stats grow linearly with level, then attack, HP, defense and resist each gain
	/// ReinforceFactor percent per training step. For example, initial attack 100, growth 10 and
	/// level 30 give 100 + 10 * 29 = 390. A ReinforceFactor of 5 at step 2 then adds 390 * 5 * 2 *
	/// 0.01 = 39, for 429. Critical rate and critical power are stored as fractions and only scaled
	/// to percent. Accuracy and dodge start at 0.
	/// </summary>
	protected void UpdateReinforeces(int trainingLevel, int level)
	{
		// 기본 스탯.
		baseAtkDmg = _charDefinition.initialAttackDamage + _charDefinition.growthAttackDamage * (level - 1);
		baseMaxHp = _charDefinition.initialHp + _charDefinition.growthHp * (level - 1);
		baseCritical = _charDefinition.criticalRate * 100f;
		baseDefence = _charDefinition.defense + _charDefinition.growthDefense * (level - 1);
		baseResist = _charDefinition.resist + _charDefinition.growthResist * (level - 1);
		baseCriticaldmg = _charDefinition.criticalPower * 100f;
		baseAccuracy = 0f;
		baseDodge = 0f;

		// 합산 스탯.
		baseAtkDmg += baseAtkDmg * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;
		baseMaxHp += baseMaxHp * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;
		baseDefence += baseDefence * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;
		baseResist += baseResist * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;

		ApplyValues();
	}
	/// <summary>
	/// Only copies the current field values to the labels, so callers must update the fields first.
	/// </summary>
	private void ApplyValues()
	{
		_txtAttackValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)baseAtkDmg, 2), 1);
		_txtHPValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)baseMaxHp, 2), 1);
		_txtCriticalProbValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)baseCritical, 2), 1);
		_txtDefensiveValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)baseDefence, 2), 1);
		_txtResistValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)baseResist, 2), 1);
		_txtCriticalDmgValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)baseCriticaldmg, 2), 1);
		_txtAccuracyValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)baseAccuracy, 2), 1);
		_txtDodgeValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)baseDodge, 2), 1);
	}

	// btn
	private void tk2dEvent_Discussion()
	{
		UnitDiscussionUI unitDiscussionUI = PopupUIManager.Shared.CreatePopup(PopupType.UnitDiscussionUI).GetComponent<UnitDiscussionUI>();
		unitDiscussionUI.Set(this._charDefinition);
	}
	
	/// <summary>
	/// Adds the definition's AddStatMax bonus on top of the values already shown, scaling
	/// fractional stats by 100 into percent. The button is then swapped for the lock so the bonus
	/// is added once. Reset, or any other CurrentStep change, recomputes the stats without it.
	/// </summary>
	private void tk2dEvent_OverStat()
	{
		AddStatMaxDefinition addStatMaxDef = LocalDatabase.Shared.GetDefinition<AddStatMaxDefinition>(_charDefinition.Stat.AddStatMaxId);

		baseAtkDmg += addStatMaxDef.AttackPower;
		baseMaxHp += addStatMaxDef.Hp;
		baseCritical += addStatMaxDef.CriticalChance * 100;
		baseDefence += addStatMaxDef.Armor;
		baseResist += addStatMaxDef.Resistance;
		baseCriticaldmg += addStatMaxDef.CriticalDamage * 100;
		baseAccuracy += addStatMaxDef.Accuracy * 100;
		baseDodge += addStatMaxDef.Dodge * 100;
		ApplyValues();

		_btnOverStat.SetActive(false);
		_btnIncreaseLock.SetActive(true);
	}
	/// <summary>
	/// The setter hides this button at grade - 1, so the UI cannot push the step past the last one.
	/// </summary>
	private void tk2dEvent_Increase()
	{
		this.CurrentStep += 1;
	}
	private void tk2dEvent_Reset()
	{
		this.CurrentStep = 0;
	}
	private void tk2dEvent_NormalSkill()
	{
		CharacterSkillDefinition skillDef = _charDefinition.GetAnyAdvanceSkillDefinition();
		_iconDesc.SetText(skillDef.Name, skillDef.Description, skillDef.SubDescription, _tmNormalSkill, "02");
	}
	private void tk2dEvent_SpecialSkill()
	{
		if (_charDefinition.passiveSlotCount <= 0)
		{
			_iconDesc.SetText(null, "TEXT_CLT_DET_P_SKILL_DESC_1", null, _tmSpecialSkill, "04");
		}
		else
		{
			_iconDesc.SetText(null, "TEXT_CLT_DET_P_SKILL_DESC_3", null, _tmSpecialSkill, "04");
		}
	}
	/// <summary>
	/// Jumps to the unit this one advances into, if one is defined. If the player's collection
	/// already holds that unit, it is marked as no longer new.
	/// </summary>
	private void tk2dEvent_DirectInfo()
	{
		BattleCharacterDefinition upgradeTargetCharDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(_charDefinition.upgradeTargetCharacterID);
		if (upgradeTargetCharDef != null)
		{
			CurrentStep = 0;
			SetPopup(upgradeTargetCharDef);

			if (CollectionData.Get().UnitIDList.Contains(upgradeTargetCharDef.keyname))
			{
				LocalNewController.Shared.AddOldList(LocalNewController.NewType.Collection, upgradeTargetCharDef.keyname);
			}
		}
	}

	private void tk2dEvent_EarnHelp()
	{
		CharacterEarnHelpUI characterEarnHelpUI = PopupUIManager.Shared.CreatePopup(PopupType.CharacterEarnHelpUI).GetComponent<CharacterEarnHelpUI>();
		characterEarnHelpUI.Set(this._charDefinition);
	}

	/// <summary>
	/// Expects the navigator to have updated CurrIdx already. It reloads the popup with that entry
	/// and clears its "new" mark if the player's collection holds it.
	/// </summary>
	public void OnNavigateBtnClick()
	{
		this.SetPopup(this._navigateBattleCharDefList[this._navigator.CurrIdx]);

		if (CollectionData.Get().UnitIDList.Contains(this._navigateBattleCharDefList[this._navigator.CurrIdx].keyname))
		{
			LocalNewController.Shared.AddOldList(LocalNewController.NewType.Collection, this._navigateBattleCharDefList[this._navigator.CurrIdx].keyname);
		}
	}



	#region Share

	private void ShareToTwitter()
	{
		StartCoroutine(PostTWScreenshot());
	}

	/// <summary>
	/// Waits for the end of the frame so ReadPixels captures the fully rendered screen. Text longer
	/// than 115 characters is cut to 112 plus "...", so a 130-character text becomes 115. The
	/// texture is destroyed right after Post is called.
	/// </summary>
	private IEnumerator PostTWScreenshot()
	{
		yield return new WaitForEndOfFrame();

		int width = Screen.width;
		int height = Screen.height;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);	
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();

		string text = GetShareText();
		if(text.Length > 115)
		{
			text = text.Remove(112);
			text += "...";
		}
		TwitterManager.Shared.Post(text, tex);
		
		Destroy(tex);
	}

	/// <summary>
	/// When not logged in, shows an OK/cancel box whose confirm action starts the login instead of
	/// posting.
	/// </summary>
	private void ShareToFacebook()
	{
		if (LCFacebook.isLogin == true)
		{
			LCFacebook.Post(null, null, null, TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ_SUB"), GetShareText(), GetShareImgURL());
		}
		else
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), 
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL,
				() =>
				{
					LCFacebook.Login();
				});
		}
	}

	private void ShareToLine()
	{
		// The share text is URL-escaped because it is placed into a query string.
		string shareText = WWW.EscapeURL(GetShareText());
		Application.OpenURL("http://line.me/R/msg/text/?" + shareText);
	}

	private void ShareToQQ()
	{
		NativeShareMethods.Shared.ShareToQQ(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL());
	}
	
	private void ShareToWeChat()
	{
		NativeShareMethods.Shared.ShareToWeChat(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL(), null, false);
	}

	private void ShareToWeChatMoment()
	{
		NativeShareMethods.Shared.ShareToWeChat(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL(), null, true);
	}

	/// <summary>
	/// On the China open market the share button is hidden and no group is built. Otherwise, the
	/// group is parented to the toggle's on-state object, raised 1.5 times that sprite's height,
	/// and given only Twitter and Facebook buttons.
	/// </summary>
	private void InitShareToggleButton()
	{
		if (PELNOLIOCustom.IsChinaOpenMarket() == true)
		{
			_shareToggleBtn.gameObject.SetActive(false);
			return;
		}

		GameObject shareGroupObj = Instantiate(Resources.Load("UI/ShareToggleGroup_BtnB")) as GameObject;
		shareGroupObj.transform.parent = _shareToggleBtn.onStateGO.transform;
		shareGroupObj.transform.localPosition = new Vector3(0, _shareToggleBtn.onStateGO.GetComponent<tk2dSlicedSprite>().dimensions.y * 0.5f * 3.0f, -1);

		ShareToggleGroupControl shareGroupControl = shareGroupObj.GetComponent<ShareToggleGroupControl>();
		shareGroupControl.BodyBorderSize = new Vector2(3f, 4f);
		shareGroupControl.ButtonMargin = 3f;
		shareGroupControl.OnButtonClick = OnShareButtonClick;

		ShareToggleGroupControl.ShareType[] shareTypeList = { ShareToggleGroupControl.ShareType.Twitter, ShareToggleGroupControl.ShareType.Facebook};
		shareGroupControl.InitButtons(shareTypeList, new Vector2(56f, 17f));
	}

	/// <summary>
	/// Maps the clicked service type to its share method; types without a branch do nothing.
	/// </summary>
	private void OnShareButtonClick(ShareToggleGroupControl.ShareType clickedType)
	{
		if (clickedType == ShareToggleGroupControl.ShareType.Twitter)
		{
			ShareToTwitter();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.Facebook)
		{
			ShareToFacebook();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.Line)
		{
			ShareToLine();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.QQ)
		{
			ShareToQQ();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.Wechat)
		{
			ShareToWeChat();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.WechatMoment)
		{
			ShareToWeChatMoment();
		}
	}

	/// <summary>
	/// The locale format receives grade, localized name and localized description as arguments 0, 1
	/// and 2.
	/// </summary>
	private string GetShareText()
	{
		string shareText = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TWITTER_LIKE_BOOK_DESC"),
			_charDefinition.grade.ToString(), TextLocaleDefinition.GetCurrentLocaleText(_charDefinition.name), TextLocaleDefinition.GetCurrentLocaleText(_charDefinition.desc));
		return shareText;
	}

	/// <summary>
	/// Lowercases the keyname, replaces every "cha" with "like", and appends ".png" to the
	/// configured base address. For example, a keyname "Cha_x" gives "like_x.png".
	/// </summary>
	private string GetShareImgURL()
	{
		string imgKey = _charDefinition.keyname.ToLower();
		imgKey = imgKey.Replace("cha", "like");
		string imgURL =  Config.LikeimgLink + imgKey + ".png";
		return imgURL;
	}

	#endregion
}

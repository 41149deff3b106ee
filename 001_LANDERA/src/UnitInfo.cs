/*
 * Shows one hero unit in a popup: a live VillageUnit, its name, class, grade, level and
 * experience, skill and passive type labels, equipped weapon and ring, and a stat panel. It also
 * has buttons that open the upgrade, training, over-stat, weapon, skill, sell and lock flows.
 * SetInfo is the entry point: it rebuilds the displayed unit and then runs SetStat, which must run
 * SetStatBase, SetStatExtra and SetStatProgressBar in that order because each step reads stat
 * fields written by the one before. Stats are kept in base, weapon, ring, costume and over-stat
 * field groups. Base values fill the text labels, the other groups are summed into the WeaponValue
 * widgets, and base plus over-stat is measured against a computed maximum for the progress bars.
 * When a navigation list is supplied, the navigator arrows call OnBtnClick, which re-enters
 * SetInfo for the chosen entry, and OnReactive and the lock reply refresh that list from
 * LocalDatabase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Acts as a Popup: Init, Exit, Dispose and OnReactive override the base popup hooks, and Exit
/// removes this view through PopupUIManager.ListPop.
/// </summary>
public class UnitInfo : Popup
{
	[SerializeField]
	private GameObject btnUnitDiscussion;

	/// <summary>
	/// Hidden by Init and shown again only when SetInfo is given a list to page through.
	/// </summary>
	[SerializeField]
	private CharacterNavigator navigator;

	[SerializeField]
	private GameObject btnsContainer;

	[SerializeField]
	private tk2dUIToggleButton btnStory;

	[SerializeField]
	private GameObject attentionUpgrade;

	[SerializeField]
	private GameObject attentionweapon;

	[SerializeField]
	private GameObject attentionskill;

	[SerializeField]
	private tk2dTextMesh txtUnitName;

	[SerializeField]
	private tk2dTextMesh txtUnitTrainingStep;

	[SerializeField]
	private tk2dTextMesh txtClassValue;

	[SerializeField]
	private tk2dTextMesh txtAttackValue;

	[SerializeField]
	private tk2dTextMesh txtHPValue;

	[SerializeField]
	private tk2dTextMesh txtCriticalValue;

	[SerializeField]
	private tk2dTextMesh txtDefenceValue;

	[SerializeField]
	private tk2dTextMesh txtResistValue;

	[SerializeField]
	private tk2dTextMesh txtCriticalDmgValue;

	[SerializeField]
	private tk2dTextMesh txtAccuracyValue;

	[SerializeField]
	private tk2dTextMesh txtDodgeValue;

	[SerializeField]
	private tk2dTextMesh txtExp;

	[SerializeField]
	private tk2dTextMesh txtWeaponRarity;

	[SerializeField]
	private tk2dTextMesh txtWeaponGrade;

	[SerializeField]
	private WeaponValue weaponAttackValue;

	[SerializeField]
	private WeaponValue weaponHPValue;

	[SerializeField]
	private WeaponValue weaponCriticalValue;

	[SerializeField]
	private WeaponValue weaponDefenceValue;

	[SerializeField]
	private WeaponValue weaponResistValue;

	[SerializeField]
	private WeaponValue weaponCriticalDmgValue;

	[SerializeField]
	private WeaponValue weaponAccuracyValue;

	[SerializeField]
	private WeaponValue weaponDodgeValue;

	[SerializeField]
	private tk2dUIProgressBar progressBarAttackValue;

	[SerializeField]
	private tk2dUIProgressBar progressBarHPValue;

	[SerializeField]
	private tk2dUIProgressBar progressBarCriticalValue;

	[SerializeField]
	private tk2dUIProgressBar progressBarDefenceValue;

	[SerializeField]
	private tk2dUIProgressBar progressBarResistValue;

	[SerializeField]
	private tk2dUIProgressBar progressBarCriticalDmgValue;

	[SerializeField]
	private tk2dUIProgressBar progressBarAccuracyValue;

	[SerializeField]
	private tk2dUIProgressBar progressBarDodgeValue;

	[SerializeField]
	private GameObject unitTrainigStep;

	/// <summary>
	/// Optional reference: SetInfo checks it for null before toggling it.
	/// </summary>
	[SerializeField]
	private GameObject upgradableLabel;

	[SerializeField]
	private GameObject passiveLock;

	/// <summary>
	/// Created on first use through IconDesc and shared by the skill and passive buttons, so only
	/// one such bubble exists per popup.
	/// </summary>
	private IconDescription _iconDesc;

	private StoryDescription _storyDesc;

	/// <summary>
	/// When true, SetInfo hides the discussion, lock and max-level marks and skips the upgrade
	/// layers, and OnReactive skips its reload.
	/// </summary>
	private bool _isFriend;

	[SerializeField]
	private WeaponDescription weaponDescription;

	[SerializeField]
	private Transform btnSkillIcon;

	[SerializeField]
	private Transform btnNormalPassiveIcon;

	[SerializeField]
	private Transform ultimateAlpha;

	[SerializeField]
	private UnitLevelSetting unitLevel;

	[SerializeField]
	private WeaponIcon weaponIcon;

	[SerializeField]
	private Transform unitParent;

	/// <summary>
	/// The VillageUnit currently shown under unitParent. SetInfo disposes the previous one before
	/// creating a new one, Update advances it and Dispose releases it. Most button handlers read
	/// the definition through unit.UnitDefinition, so they rely on SetInfo having run first.
	/// </summary>
	private VillageUnit unit;

	[SerializeField]
	private StarSetting star;

	[SerializeField]
	private GameObject leaderLabel;

	[SerializeField]
	private tk2dSprite classLabelMini;

	[SerializeField]
	private tk2dUIProgressBar expProgress;

	[SerializeField]
	private SimpleSkillInfo skillIcon;

	[SerializeField]
	private SimpleSkillInfo passiveIcon;

	/// <summary>
	/// Each feature has an unlocked layer and a lock layer, set as a pair so that one is active and
	/// the other is not.
	/// </summary>
	[SerializeField]
	private GameObject _upgradeLayer;

	[SerializeField]
	private GameObject _upgradeLockLayer;

	[SerializeField]
	private GameObject _skillLearnLayer;

	[SerializeField]
	private GameObject _skillLearnLockLayer;

	[SerializeField]
	private GameObject _trainingLayer;

	[SerializeField]
	private GameObject _trainingLockLayer;

	[SerializeField]
	private GameObject _weaponLayer;

	[SerializeField]
	private GameObject _weaponLockLayer;

	/// <summary>
	/// Definition currently shown. Although serialized, it is overwritten by SetInfo and the
	/// upgrade callbacks, and OnReactive reloads it from LocalDatabase by its key.
	/// </summary>
	[SerializeField]
	private BattleUnitDefinition unitDefinition;

	[SerializeField]
	private tk2dSprite sprMaxLevel;

	[SerializeField]
	private RingIcon _ringIcon;

	[SerializeField]
	private RingDescription _ringDescription;

	[SerializeField]
	private tk2dTextMesh _txtRingGrade;

	/// <summary>
	/// The list the navigator pages through. It is set only when SetInfo receives a list and is
	/// kept across later SetInfo calls so the navigator index can be recomputed with IndexOf.
	/// </summary>
	private System.Collections.Generic.List<BattleUnitDefinition> navigateBattleUnitDefList;

	/// <summary>
	/// Five parallel stat groups (weapon, over-stat, costume, ring, base) filled by SetStatBase and
	/// SetStatExtra. Critical, critical damage, accuracy and dodge are kept on a percent scale, so
	/// a rate of 0.05 is stored as 5. Ring values are the exception: they are added exactly as the
	/// ring option stores them.
	/// </summary>
	float weaponAttack = 0;
	float weaponHp = 0;
	float weaponCritical = 0;
	float weaponDefence = 0;
	float weaponResist = 0;
	float weaponCriticaldmg = 0;
	float weaponAccuracy = 0;
	float weaponDodge = 0;

	// overstat 추가
	float overStatAttack = 0;
	float overStatHp = 0;
	float overStatCritical = 0;
	float overStatDefence = 0;
	float overStatResist = 0;
	float overStatCriticaldmg = 0;
	float overStatAccuracy = 0;
	float overStatDodge = 0;

	// 의상 스탯 추가
	float costumeStatAttack = 0;
	float costumeStatHp = 0;
	float costumeStatCritical = 0;
	float costumeStatDefence = 0;
	float costumeStatResist = 0;
	float costumeStatCriticaldmg = 0;
	float costumeStatAccuracy = 0;
	float costumeStatDodge = 0;

	// 반지 옵션 적용
	float ringStatAttack = 0;
	float ringStatHp = 0;
	float ringStatCritical = 0;
	float ringStatDefence = 0;
	float ringStatResist = 0;
	float ringStatCriticaldmg = 0;
	float ringStatAccuracy = 0;
	float ringStatDodge = 0;

	// 기본 캐릭터 스탯
	float baseAtkDmg = 0;
	float baseMaxHp = 0;
	float baseCritical = 0;
	float baseDefence = 0;
	float baseResist = 0;
	float baseCriticaldmg = 0;
	float baseAccuracy = 0;
	float baseDodge = 0;

	[SerializeField]
	private UnityEngine.GameObject btnLock;

	[SerializeField]
	private UnityEngine.GameObject lockOn;

	[SerializeField]
	private UnityEngine.GameObject lockOff;

	/// <summary>
	/// Single static reference set in Awake and cleared in OnDestroy.
	/// </summary>
	private static UnitInfo _shared;

	/// <summary>
	/// Backing value for IsLock. Change it only through the setter so the lock sprites stay in step
	/// with it.
	/// </summary>
	private bool isLock;

	/// <summary>
	/// One-shot callback: after a successful upgrade the upgrade callbacks invoke it once and then
	/// clear it, so a caller must assign it again for each upgrade.
	/// </summary>
	public VoidDelegate OnFinishUpgradeDelegate;

	/// <summary>
	/// Text box styles used by SetInfo for the skill type labels: _1623 goes with the physical
	/// text, _1619 with the magical text and _1624 with the support text.
	/// </summary>
	[SerializeField]
	private tk2dTextBoxStyleData _1619;

	[SerializeField]
	private tk2dTextBoxStyleData _1623;

	[SerializeField]
	private tk2dTextBoxStyleData _1624;

	/// <summary>
	/// _textNormalSkillType shows the damage type of the advance skill, and _textSpecialSkillType
	/// shows the property of the normal passive.
	/// </summary>
	[SerializeField]
	private tk2dTextMesh _textNormalSkillType;

	[SerializeField]
	private tk2dTextMesh _textSpecialSkillType;

	/// <summary>
	/// Creates the description bubble on first access and sizes its icon sprite to 22 by 22; later
	/// calls reuse the same instance.
	/// </summary>
	private IconDescription IconDesc
	{
		get
		{
			if (this._iconDesc == null)
			{
				this._iconDesc = IconDescription.New();
				this._iconDesc.Spricon.dimensions = new Vector2(22f, 22f);
			}
			return this._iconDesc;
		}
	}

	/// <summary>
	/// Created lazily on first access, like IconDesc, and reused afterwards.
	/// </summary>
	private StoryDescription StoryDesc
	{
		get
		{
			if (this._storyDesc == null)
			{
				this._storyDesc = StoryDescription.New();
			}
			return this._storyDesc;
		}
	}

	public bool IsFriend
	{
		get
		{
			return this._isFriend;
		}
		// Hides btnsContainer for friends and shows it otherwise. SetInfo reads the field, so
		// assign this before calling SetInfo for the friend-only branches to match.
		set
		{
			this._isFriend = value;
			this.btnsContainer.SetActive(!this._isFriend);
		}
	}

	public bool IsLock
	{
		get
		{
			return this.isLock;
		}
		// After each assignment exactly one of lockOn and lockOff is active.
		set
		{
			this.lockOn.SetActive(value);
			this.lockOff.SetActive(!value);
			this.isLock = value;
		}
	}

	/// <summary>
	/// Null before any instance wakes and after it is destroyed. If several instances exist, the
	/// latest Awake wins and destroying any one of them clears it.
	/// </summary>
	public static UnitInfo Shared
	{
		get
		{
			return UnitInfo._shared;
		}
	}

	private void Awake()
	{
		UnitInfo._shared = this;
	}

	private void OnDestroy()
	{
		UnitInfo._shared = null;
	}

	/// <summary>
	/// Starts with the navigator hidden. Shifts the discussion button left by the screen margin
	/// times the screen ratio, so a margin of 20 at ratio 1.5 moves it 30 units.
	/// </summary>
	public override void Init()
	{
		this.navigator.gameObject.SetActive(false);
		float x = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
		this.btnUnitDiscussion.transform.AddLocalX(-x);
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}

	/// <summary>
	/// Advances the displayed unit by the frame's elapsed time; until SetInfo has created a unit
	/// this does nothing.
	/// </summary>
	public void Update()
	{
		if (this.unit != null)
		{
			this.unit.AdvanceTime(Time.deltaTime);
		}
	}

	/// <summary>
	/// Releases the displayed unit along with the popup; the null check covers a popup that never
	/// received SetInfo.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();
		if (this.unit != null)
		{
			this.unit.Dispose();
		}
	}

	/// <summary>
	/// Friend views return before anything is reloaded. Otherwise the navigation list is refreshed
	/// and the shown definition is fetched again by key, so changes saved while another popup was
	/// on top are displayed. Passing a null list keeps the navigator and only recomputes its index.
	/// </summary>
	public override void OnReactive()
	{
		base.OnReactive();
		if (this._isFriend)
		{
			return;
		}
		this.UpdateList();
		this.SetInfo(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(this.unitDefinition.key), null, -1);
	}

	/// <summary>
	/// Replaces each non-null entry, in place, with the definition LocalDatabase now returns for
	/// its key name, so the count and order are kept and null entries stay null. Does nothing if no
	/// list was ever supplied.
	/// </summary>
	private void UpdateList()
	{
		if (this.navigateBattleUnitDefList == null)
		{
			return;
		}
		for (int i = 0; i < this.navigateBattleUnitDefList.Count; i++)
		{
			BattleUnitDefinition battleUnitDefinition = this.navigateBattleUnitDefList[i];
			if (battleUnitDefinition != null)
			{
				BattleUnitDefinition definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(battleUnitDefinition.GetDefinitionKeyName());
				this.navigateBattleUnitDefList[i] = definition;
			}
		}
	}

	/// <summary>
	/// Rebuilds the whole popup for definition. Passing unitDefList (re)initialises the navigator
	/// at currIdx and wires both arrows to OnBtnClick. Passing null while a list is stored only
	/// moves the navigator to the definition's position, and IndexOf gives -1 if the definition is
	/// not in the list. The order matters: unitDefinition and unit must be set before SetStat and
	/// the attention checks, and CheckTutoFeatureLock runs after the layer toggles so it can force
	/// them locked.
	/// </summary>
	public void SetInfo(BattleUnitDefinition definition, System.Collections.Generic.List<BattleUnitDefinition> unitDefList = null, int currIdx = -1)
	{
		this.unitDefinition = definition;
		// Closes the story and weapon bubbles that may still be open for the previously shown
		// unit.
		this.btnStory.IsOn = false;
		this.weaponDescription.Activate(false);
		if (unitDefList != null)
		{
			this.navigator.gameObject.SetActive(true);
			this.navigateBattleUnitDefList = unitDefList;
			this.navigator.Init(unitDefList, currIdx);
			this.navigator.OnLeftBtnClick = new VoidDelegate(this.OnBtnClick);
			this.navigator.OnRightBtnClick = new VoidDelegate(this.OnBtnClick);
		}
		else if (this.navigateBattleUnitDefList != null)
		{
			this.navigator.CurrIdx = this.navigateBattleUnitDefList.IndexOf(definition);
		}
		// Only the NORMAL and MAGIC damage types change this label; any other type, or no advance
		// skill at all, leaves the previous unit's text and style.
		CharacterSkillDefinition anyAdvanceSkillDefinition = definition.character.GetAnyAdvanceSkillDefinition();
		if (anyAdvanceSkillDefinition != null)
		{
			if (anyAdvanceSkillDefinition.skillProperty == DamageType.NORMAL)
			{
				this._textNormalSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = this._1623;
				this._textNormalSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_PHYSICAL");
			}
			else if (anyAdvanceSkillDefinition.skillProperty == DamageType.MAGIC)
			{
				this._textNormalSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = this._1619;
				this._textNormalSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_MAGICAL");
			}
		}
		// RED, BLUE and YELLOW passive properties map to the physical, magical and support texts;
		// any other property or a missing passive leaves the label unchanged.
		if (!string.IsNullOrEmpty(definition.normalPassiveKey))
		{
			PassiveSkillDefinition passiveDefinition = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(definition.normalPassiveKey);
			if (passiveDefinition != null)
			{
				switch (passiveDefinition.Property)
				{
				case PassiveSkillDefinition.EPROPERTY.RED:
					this._textSpecialSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = this._1623;
					this._textSpecialSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_PHYSICAL");
					break;
				case PassiveSkillDefinition.EPROPERTY.BLUE:
					this._textSpecialSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = this._1619;
					this._textSpecialSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_MAGICAL");
					break;
				case PassiveSkillDefinition.EPROPERTY.YELLOW:
					this._textSpecialSkillType.GetComponent<tk2dTextBoxHelper>().StyleData = this._1624;
					this._textSpecialSkillType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_STAGE_SECELCT_TYPE_SUPPORT");
					break;
				}
			}
		}
		this.skillIcon.Init(definition);
		// The passive icon is shown only when the passive key resolves to a definition, and that
		// definition is then fetched again for Init.
		if (LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(definition.normalPassiveKey) == null)
		{
			this.passiveIcon.gameObject.SetActive(false);
		}
		else
		{
			this.passiveIcon.gameObject.SetActive(true);
			this.passiveIcon.Init(LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(definition.normalPassiveKey));
		}
		// Disposes the previous unit before creating the new one at the origin of unitParent, so
		// paging through heroes does not pile up units.
		if (this.unit != null)
		{
			this.unit.Dispose();
			this.unit = null;
		}
		this.unit = VillageUnit.New(definition, this.unitParent, Vector3.zero, null);
		// Goes through the IsLock setter so the lock sprites follow the definition's sellLock
		// flag.
		this.IsLock = definition.sellLock;
		// SetStat reads this.unit and this.unitDefinition, so it has to come after both are
		// assigned above.
		this.SetStat();
		this.attentionskill.SetActive(this.IsAttentionSkill(this.unitDefinition));
		this.attentionweapon.SetActive(this.IsAttentionWeapon());
		// With a costume, the name reads as the costume name, a line break, and then the character
		// name in parentheses.
		if (definition.Costume != null)
		{
			this.txtUnitName.text = string.Format("{0}\n({1})", TextLocaleDefinition.GetCurrentLocaleText(definition.Costume.CostumeName), TextLocaleDefinition.GetCurrentLocaleText(definition.character.name));
		}
		else
		{
			this.txtUnitName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);
		}
		this.txtClassValue.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.battleClass.name);
		this.unitLevel.SetLevel(definition.PlayerUnitExData.level, definition.PlayerUnitExData.maxLevel, true, string.Empty);
		// At max level the bar is full and the text shows maxExp/maxExp. Otherwise expPercent is a
		// 0–100 value, so 45 gives a bar value of 0.45, and the text shows currentExp/maxExp.
		if (definition.PlayerUnitExData.level == definition.PlayerUnitExData.maxLevel)
		{
			this.expProgress.Value = 1f;
			this.txtExp.text = string.Format("{0}/{1}", definition.PlayerUnitExData.maxExp, definition.PlayerUnitExData.maxExp);
		}
		else
		{
			this.expProgress.Value = definition.PlayerUnitExData.expPercent / 100f;
			this.txtExp.text = string.Format("{0}/{1}", definition.PlayerUnitExData.currentExp, definition.PlayerUnitExData.maxExp);
		}
		this.classLabelMini.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);
		this.star.SetStar(definition.character.grade, StarSetting.Anchor.Center);
		// Places the mini class label left of the class text with a 15-unit gap: text measuring 80
		// wide puts it at x = -95.
		Bounds estimatedMeshBoundsForString = this.txtClassValue.GetEstimatedMeshBoundsForString(this.txtClassValue.text);
		this.classLabelMini.transform.SetLocalX(-estimatedMeshBoundsForString.size.x - 15f);
		if (!this._isFriend)
		{
			this.btnUnitDiscussion.SetActive(true);
			// isUpgradable drives both the optional label and which of the upgrade and
			// upgrade-lock layers is shown.
			this.attentionUpgrade.SetActive(PlayerInfo.Shared.CheckUpgradable(this.unitDefinition));
			bool isUpgradable = PlayerInfo.Shared.CheckUpgradable(this.unitDefinition.key);
			if (this.upgradableLabel != null)
			{
				this.upgradableLabel.SetActive(isUpgradable);
			}
			this._upgradeLayer.SetActive(isUpgradable);
			this._upgradeLockLayer.SetActive(!isUpgradable);
			this.btnLock.SetActive(true);
			// The max-level mark appears only when the player's GROWTH_HERO tracking entry
			// contains this character's key name; both lookups are guarded with ContainsKey.
			if (PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.GROWTH_HERO) && PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.GROWTH_HERO].ContainsKey(definition.character.keyname))
			{
				this.sprMaxLevel.gameObject.SetActive(true);
			}
			else
			{
				this.sprMaxLevel.gameObject.SetActive(false);
			}
		}
		else
		{
			this.btnUnitDiscussion.SetActive(false);
			this.btnLock.SetActive(false);
			this.sprMaxLevel.gameObject.SetActive(false);
		}
		// Grade 3 is the threshold for skill learning, the passive lock and the passive button. A
		// grade 2 unit shows both lock layers and no passive button, while grade 3 or above shows
		// them unlocked.
		this._skillLearnLayer.SetActive(definition.character.grade >= 3);
		this._skillLearnLockLayer.SetActive(definition.character.grade < 3);
		this.leaderLabel.SetActive(this.unitDefinition.key == PlayerInfo.Shared.MascotUnitID);
		// A step of 0 hides the badge, a step equal to maxTrainingStep shows MAX, and any other
		// step shows a plus sign, so step 2 shows +2. The zero test comes first, so a unit with a
		// max of 0 shows no badge.
		if (definition.trainingStep == 0)
		{
			this.unitTrainigStep.SetActive(false);
			this.txtUnitTrainingStep.text = string.Empty;
		}
		else if (definition.trainingStep == definition.maxTrainingStep)
		{
			this.unitTrainigStep.SetActive(true);
			this.txtUnitTrainingStep.text = "MAX";
		}
		else
		{
			this.unitTrainigStep.SetActive(true);
			this.txtUnitTrainingStep.text = string.Format("+{0}", definition.trainingStep);
		}
		if (definition.character.grade < 3)
		{
			this.passiveLock.SetActive(true);
		}
		else
		{
			this.passiveLock.SetActive(false);
		}
		if (definition.character.grade < 3)
		{
			this.btnNormalPassiveIcon.gameObject.SetActive(false);
		}
		else
		{
			this.btnNormalPassiveIcon.gameObject.SetActive(true);
		}
		// Must stay after the layer toggles above, because it can only force layers locked, never
		// unlock them.
		this.CheckTutoFeatureLock();
		// Scrolls the party screen's list to this unit when that screen exists.
		if (PartyManageUIManager.Shared != null)
		{
			PartyManageUIManager.Shared.SetScrollUnit(definition.key);
		}
	}

	/// <summary>
	/// Order is required: SetStatExtra uses the base values for the costume ALL bonus, and
	/// SetStatProgressBar uses the over-stat values that SetStatExtra writes.
	/// </summary>
	private void SetStat()
	{
		this.SetStatBase();
		this.SetStatExtra();
		this.SetStatProgressBar();
	}

	/// <summary>
	/// 캐릭터 퀵 정보 -> 정보 스탯 부분에 무기 스탯과 코스튬 스탯, overstat 보여주기
	/// </summary>
	/// 
	private void SetStatExtra()
	{
		// 무기에 의한 스탯
		if (!this.unit.UnitDefinition.useDefaultWeapon)
		{
			this.weaponIcon.gameObject.SetActive(true);
			this.weaponIcon.SetWeapon(this.unit.UnitDefinition.OwnWeapon);
			this.txtWeaponGrade.text = this.unit.WeaponDefinition.grade.ToString();
			// Rarity types other than the five listed leave txtWeaponRarity showing the previous
			// unit's text.
			EWEAPON_RARITY_TYPE rarity = this.unit.UnitDefinition.OwnWeapon.weaponDefinition.Rarity;
			if (rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
			{
				this.txtWeaponRarity.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_EQUIP_WEAPON_ANTIQUE");
			}
			else if (rarity == EWEAPON_RARITY_TYPE.BAIT)
			{
				this.txtWeaponRarity.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_EQUIP_WEAPON_BAIT");
			}
			else if (rarity == EWEAPON_RARITY_TYPE.LEGENDARY)
			{
				this.txtWeaponRarity.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_EQUIP_WEAPON_LEGENDARY");
			}
			else if (rarity == EWEAPON_RARITY_TYPE.NORMAL)
			{
				this.txtWeaponRarity.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_EQUIP_WEAPON_NORMAL");
			}
            else if (rarity == EWEAPON_RARITY_TYPE.LIMITED)
            {
                this.txtWeaponRarity.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_EQUIP_WEAPON_LIMITED");
            }

            // Attack is the weapon's attackDamage plus both attack enchant values. HP, defence and
            // resist add their VALUE and RATIO enchants. The critical, critical damage, accuracy
            // and dodge enchants are multiplied by 100 to match the percent scale, so a 0.03
            // critical enchant adds 3.
            this.weaponAttack = (float)this.unit.WeaponDefinition.attackDamage + this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.ATK_DMG_RATIO) + this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.ATK_DMG_VALUE);
			this.weaponHp = this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.HP_VALUE) + this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.HP_RATIO);
			this.weaponCritical = this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.CRIT_PROB_RATIO) * 100f;
			this.weaponDefence = this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.DEF_VALUE) + this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.DEF_RATIO);
			this.weaponResist = this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.RST_VALUE) + this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.RST_RATIO);
			this.weaponCriticaldmg = this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.CRIT_POWER_RATIO) * 100f;
			this.weaponAccuracy = this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.HITRATE_RATIO) * 100f;
			this.weaponDodge = this.unit.GetEnchantValue(WeaponEnchantDefinition.ConvertTarget.DODGE_RATIO) * 100f;
		}
		else // 기본무기일경우
		{
			// With the default weapon the icon is hidden and every weapon stat is zero, so the
			// totals below come only from ring, costume and over-stat.
			this.weaponIcon.gameObject.SetActive(false);
			this.txtWeaponRarity.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_EQUIP_WEAPON_NONE");
			this.weaponAttack = 0f;
			this.weaponHp = 0f;
			this.weaponCritical = 0f;
			this.weaponDefence = 0f;
			this.weaponResist = 0f;
			this.weaponCriticaldmg = 0f;
			this.weaponAccuracy = 0f;
			this.weaponDodge = 0f;
		}

		// 반지에 의한 스탯
		ringStatAttack = 0f;
		ringStatHp = 0f;
		ringStatCritical = 0f;
		ringStatDefence = 0f;
		ringStatResist = 0f;
		ringStatCriticaldmg = 0f;
		ringStatAccuracy = 0f;
		ringStatDodge = 0f;
		if (unit.UnitDefinition.OwnRing != null)
		{
			_ringIcon.gameObject.SetActive(true);
			_ringIcon.SetRing(this.unit.UnitDefinition.OwnRing.ringDefinition);
			_txtRingGrade.text = this.unit.UnitDefinition.OwnRing.ringDefinition.grade.ToString();

			// Applies the main option first, then each sub option. Options of the same type add
			// up, so two ATK options of 10 and 5 give ringStatAttack 15.
			AdaptRingOption(this.unit.UnitDefinition.OwnRing.OptionMain);
			for (var i = 0; i < this.unit.UnitDefinition.OwnRing.OptionSub.Length; i++)
				AdaptRingOption(this.unit.UnitDefinition.OwnRing.OptionSub[i]);
		}
		else
		{
			this._ringIcon.gameObject.SetActive(false);
			ringStatAttack = 0f;
			ringStatHp = 0f;
			ringStatCritical = 0f;
			ringStatDefence = 0f;
			ringStatResist = 0f;
			ringStatCriticaldmg = 0f;
			ringStatAccuracy = 0f;
			ringStatDodge = 0f;
		}

		// 코스튬 스탯
		if (this.unitDefinition.Costume != null)
		{
			// Reads each stat from the costume's table. An ALL entry then adds its value times the
			// sum of base, weapon and ring for every stat, which is why base and weapon must be
			// computed before this point.
			this.unitDefinition.Costume.AddstatTable.TryGetValue(AddStatType.ATTACKPOWER, out this.costumeStatAttack);
			this.unitDefinition.Costume.AddstatTable.TryGetValue(AddStatType.HP, out this.costumeStatHp);
			this.unitDefinition.Costume.AddstatTable.TryGetValue(AddStatType.CRITICALCHANCE, out this.costumeStatCritical);
			this.unitDefinition.Costume.AddstatTable.TryGetValue(AddStatType.ARMOR, out this.costumeStatDefence);
			this.unitDefinition.Costume.AddstatTable.TryGetValue(AddStatType.RESISTANCE, out this.costumeStatResist);
			this.unitDefinition.Costume.AddstatTable.TryGetValue(AddStatType.CRITICALDAMAGE, out this.costumeStatCriticaldmg);
			this.unitDefinition.Costume.AddstatTable.TryGetValue(AddStatType.ACCURACY, out this.costumeStatAccuracy);
			this.unitDefinition.Costume.AddstatTable.TryGetValue(AddStatType.DODGE, out this.costumeStatDodge);
			if (this.unitDefinition.Costume.AddstatTable.ContainsKey(AddStatType.ALL))
			{
				float value = this.unitDefinition.Costume.AddstatTable[AddStatType.ALL];
				this.costumeStatAttack += (this.baseAtkDmg + this.weaponAttack + this.ringStatAttack) * value;
				this.costumeStatHp += (this.baseMaxHp + this.weaponHp + this.ringStatHp) * value;
				// Percent stats are divided by 100 here and multiplied back by 100 below, because
				// table values are fractions while base, weapon and ring are already percents.
				// With a table critical of 0.02, an ALL value of 0.1 and a summed critical of 10,
				// the result is (0.02 + 10 × 0.1 / 100) × 100 = 3. Flat stats take the plain
				// product: a summed attack of 148.4 with ALL 0.1 adds 14.84.
				this.costumeStatCritical += (this.baseCritical + this.weaponCritical + this.ringStatCritical) * value / 100f;
				this.costumeStatDefence += (this.baseDefence + this.weaponDefence + this.ringStatDefence) * value;
				this.costumeStatResist += (this.baseResist + this.weaponResist + this.ringStatResist) * value;
				this.costumeStatCriticaldmg += (this.baseCriticaldmg + this.weaponCriticaldmg + this.ringStatCriticaldmg) * value / 100f;
				this.costumeStatAccuracy += (this.baseAccuracy + this.weaponAccuracy + this.ringStatAccuracy) * value / 100f;
				this.costumeStatDodge += (this.baseDodge + this.weaponDodge + this.ringStatDodge) * value / 100f;
			}
			// Brings the fractional percent stats up to the percent scale used by the other
			// groups; flat stats are left as they are.
			this.costumeStatCritical *= 100f;
			this.costumeStatCriticaldmg *= 100f;
			this.costumeStatAccuracy *= 100f;
			this.costumeStatDodge *= 100f;
		}
		else
		{
			this.costumeStatAttack = 0f;
			this.costumeStatHp = 0f;
			this.costumeStatCritical = 0f;
			this.costumeStatDefence = 0f;
			this.costumeStatResist = 0f;
			this.costumeStatCriticaldmg = 0f;
			this.costumeStatAccuracy = 0f;
			this.costumeStatDodge = 0f;
		}

		// 추가 오버스탯
		if (!string.IsNullOrEmpty(this.unitDefinition.AddStatKey))
		{
			// Over-stat values come from the AddStatData named by AddStatKey, with its fractional
			// percent stats multiplied by 100; with no key every over-stat is zero. These fields
			// also feed SetStatProgressBar, which runs next.
			AddStatData definition = LocalDatabase.Shared.GetDefinition<AddStatData>(this.unitDefinition.AddStatKey);
			this.overStatAttack = definition.AttackPower;
			this.overStatHp = definition.Hp;
			this.overStatCritical = definition.CriticalChance * 100f;
			this.overStatDefence = definition.Armor;
			this.overStatResist = definition.Resistance;
			this.overStatCriticaldmg = definition.CriticalDamage * 100f;
			this.overStatAccuracy = definition.Accuracy * 100f;
			this.overStatDodge = definition.Dodge * 100f;
		}
		else
		{
			this.overStatAttack = 0f;
			this.overStatHp = 0f;
			this.overStatCritical = 0f;
			this.overStatDefence = 0f;
			this.overStatResist = 0f;
			this.overStatCriticaldmg = 0f;
			this.overStatAccuracy = 0f;
			this.overStatDodge = 0f;
		}
		// Each WeaponValue widget shows the bonus over base: weapon + over-stat + costume + ring,
		// rounded to two decimals. Weapon attack 30, over-stat 5, costume 14.84 and ring 10 give
		// 59.84.
		this.weaponAttackValue.SetValue(KyUtil.DecimalRounding((double)(this.weaponAttack + this.overStatAttack + this.costumeStatAttack + this.ringStatAttack), 2));
		this.weaponHPValue.SetValue(KyUtil.DecimalRounding((double)(this.weaponHp + this.overStatHp + this.costumeStatHp + this.ringStatHp), 2));
		this.weaponCriticalValue.SetValue(KyUtil.DecimalRounding((double)(this.weaponCritical + this.overStatCritical + this.costumeStatCritical + this.ringStatCritical), 2));
		this.weaponDefenceValue.SetValue(KyUtil.DecimalRounding((double)(this.weaponDefence + this.overStatDefence + this.costumeStatDefence + this.ringStatDefence), 2));
		this.weaponResistValue.SetValue(KyUtil.DecimalRounding((double)(this.weaponResist + this.overStatResist + this.costumeStatResist + this.ringStatResist), 2));
		this.weaponCriticalDmgValue.SetValue(KyUtil.DecimalRounding((double)(this.weaponCriticaldmg + this.overStatCriticaldmg + this.costumeStatCriticaldmg + this.ringStatCriticaldmg), 2));
		this.weaponAccuracyValue.SetValue(KyUtil.DecimalRounding((double)(this.weaponAccuracy + this.overStatAccuracy + this.costumeStatAccuracy + this.ringStatAccuracy), 2));
		this.weaponDodgeValue.SetValue(KyUtil.DecimalRounding((double)(this.weaponDodge + this.overStatDodge + this.costumeStatDodge + this.ringStatDodge), 2));
	}

	/// <summary>
	/// Adds one ring option's value to the ring field chosen by its option type, with CRIT_DEF
	/// feeding defence and CRIT_RST feeding resist. An option whose definition lookup returns null,
	/// or whose type is not listed, adds nothing.
	/// </summary>
	private void AdaptRingOption(RingOption ringOption)
	{
		RingOptionDefinition optionDefinition = ringOption.GetOptionDefinition();
		if (optionDefinition != null)
		{
			switch (optionDefinition.optionType)
			{
			case RING_OPTION_TYPE.ATK:
				ringStatAttack += (float)ringOption.Value;
				break;
			case RING_OPTION_TYPE.CRIT_PROB:
				ringStatCritical += (float)ringOption.Value;
				break;
			case RING_OPTION_TYPE.CRIT_DMG:
				ringStatCriticaldmg += (float)ringOption.Value;
				break;
			case RING_OPTION_TYPE.CRIT_DEF:
				ringStatDefence += (float)ringOption.Value;
				break;
			case RING_OPTION_TYPE.CRIT_RST:
				ringStatResist += (float)ringOption.Value;
				break;
			case RING_OPTION_TYPE.HP:
				ringStatHp += (float)ringOption.Value;
				break;
			case RING_OPTION_TYPE.DODGE:
				ringStatDodge += (float)ringOption.Value;
				break;
			case RING_OPTION_TYPE.HITRATE:
				ringStatAccuracy += (float)ringOption.Value;
				break;
			}
		}
	}

	/// <summary>
	/// Level stats grow linearly from level 1 as initial + growth × (level − 1), so initial 100
	/// with growth 10 at level 5 gives 140. Training then scales attack, HP, defence and resist by
	/// 1 + ReinforceFactor × trainingStep / 100, so a factor of 2 at step 3 gives 140 × 1.06 =
	/// 148.4. Critical rate and power become percents, and accuracy and dodge start at 0.
	/// </summary>
	private void SetStatBase()
	{
		this.baseAtkDmg = this.unitDefinition.character.initialAttackDamage + this.unitDefinition.character.growthAttackDamage * (float)(this.unitDefinition.PlayerUnitExData.level - 1);
		this.baseMaxHp = this.unitDefinition.character.initialHp + this.unitDefinition.character.growthHp * (float)(this.unitDefinition.PlayerUnitExData.level - 1);
		this.baseCritical = this.unitDefinition.character.criticalRate * 100f;
		this.baseDefence = this.unitDefinition.character.defense + this.unitDefinition.character.growthDefense * (float)(this.unitDefinition.PlayerUnitExData.level - 1);
		this.baseResist = this.unitDefinition.character.resist + this.unitDefinition.character.growthResist * (float)(this.unitDefinition.PlayerUnitExData.level - 1);
		this.baseCriticaldmg = this.unitDefinition.character.criticalPower * 100f;
		this.baseAccuracy = 0f;
		this.baseDodge = 0f;
		this.baseAtkDmg += this.baseAtkDmg * GlobalSettingData.Shared.ReinforceFactor * (float)this.unitDefinition.trainingStep * 0.01f;
		this.baseMaxHp += this.baseMaxHp * GlobalSettingData.Shared.ReinforceFactor * (float)this.unitDefinition.trainingStep * 0.01f;
		this.baseDefence += this.baseDefence * GlobalSettingData.Shared.ReinforceFactor * (float)this.unitDefinition.trainingStep * 0.01f;
		this.baseResist += this.baseResist * GlobalSettingData.Shared.ReinforceFactor * (float)this.unitDefinition.trainingStep * 0.01f;

		// The labels show only the base values; all bonuses appear in the WeaponValue widgets.
		// Each value is rounded to two decimals before KyUtil formats it.
		this.txtAttackValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)this.baseAtkDmg, 2), 1, false);
		this.txtHPValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)this.baseMaxHp, 2), 1, false);
		this.txtCriticalValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)this.baseCritical, 2), 1, false);
		this.txtDefenceValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)this.baseDefence, 2), 1, false);
		this.txtResistValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)this.baseResist, 2), 1, false);
		this.txtCriticalDmgValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)this.baseCriticaldmg, 2), 1, false);
		this.txtAccuracyValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)this.baseAccuracy, 2), 1, false);
		this.txtDodgeValue.text = KyUtil.DecimalToString(KyUtil.DecimalRounding((double)this.baseDodge, 2), 1, false);
	}

	/// <summary>
	/// Computes the best base each stat can reach for this character by putting GetMaxLevel and
	/// maxTrainingStep into the SetStatBase formulas. Once the grade reaches AddStatUnlockGrade,
	/// the AddStatMaxDefinition caps are added on top. Each bar is then (base + over-stat) / max,
	/// with weapon, ring and costume bonuses left out.
	/// </summary>
	private void SetStatProgressBar()
	{
		float maxAttack = this.unitDefinition.character.initialAttackDamage + this.unitDefinition.character.growthAttackDamage * (float)(this.unitDefinition.character.GetMaxLevel() - 1);
		float maxHp = this.unitDefinition.character.initialHp + this.unitDefinition.character.growthHp * (float)(this.unitDefinition.character.GetMaxLevel() - 1);
		float maxCritical = this.unitDefinition.character.criticalRate * 100f;
		float maxDefence = this.unitDefinition.character.defense + this.unitDefinition.character.growthDefense * (float)(this.unitDefinition.character.GetMaxLevel() - 1);
		float maxResist = this.unitDefinition.character.resist + this.unitDefinition.character.growthResist * (float)(this.unitDefinition.character.GetMaxLevel() - 1);
		float maxCriticalDmg = this.unitDefinition.character.criticalPower * 100f;
		float maxAccuracy = 0f;
		float maxDodge = 0f;
		maxAttack += maxAttack * GlobalSettingData.Shared.ReinforceFactor * (float)this.unitDefinition.maxTrainingStep * 0.01f;
		maxHp += maxHp * GlobalSettingData.Shared.ReinforceFactor * (float)this.unitDefinition.maxTrainingStep * 0.01f;
		maxDefence += maxDefence * GlobalSettingData.Shared.ReinforceFactor * (float)this.unitDefinition.maxTrainingStep * 0.01f;
		maxResist += maxResist * GlobalSettingData.Shared.ReinforceFactor * (float)this.unitDefinition.maxTrainingStep * 0.01f;
		if (this.unitDefinition.character.grade >= GlobalSettingData.Shared.AddStatUnlockGrade)
		{
			AddStatMaxDefinition definition = LocalDatabase.Shared.GetDefinition<AddStatMaxDefinition>(this.unitDefinition.character.Stat.AddStatMaxId);
			maxAttack += definition.AttackPower;
			maxHp += definition.Hp;
			maxCritical += definition.CriticalChance * 100f;
			maxDefence += definition.Armor;
			maxResist += definition.Resistance;
			maxCriticalDmg += definition.CriticalDamage * 100f;
			maxAccuracy += definition.Accuracy * 100f;
			maxDodge += definition.Dodge * 100f;
		}
		// A zero max shows a full bar instead of dividing by zero. Accuracy and dodge therefore
		// show full unless the over-stat caps add to them. As an example, base 148.4 plus
		// over-stat 5 against a max of 306.8 gives 0.5.
		this.progressBarAttackValue.Value = ((maxAttack == 0f) ? 1f : ((this.baseAtkDmg + this.overStatAttack) / maxAttack));
		this.progressBarHPValue.Value = ((maxHp == 0f) ? 1f : ((this.baseMaxHp + this.overStatHp) / maxHp));
		this.progressBarCriticalValue.Value = ((maxCritical == 0f) ? 1f : ((this.baseCritical + this.overStatCritical) / maxCritical));
		this.progressBarDefenceValue.Value = ((maxDefence == 0f) ? 1f : ((this.baseDefence + this.overStatDefence) / maxDefence));
		this.progressBarResistValue.Value = ((maxResist == 0f) ? 1f : ((this.baseResist + this.overStatResist) / maxResist));
		this.progressBarCriticalDmgValue.Value = ((maxCriticalDmg == 0f) ? 1f : ((this.baseCriticaldmg + this.overStatCriticaldmg) / maxCriticalDmg));
		this.progressBarAccuracyValue.Value = ((maxAccuracy == 0f) ? 1f : ((this.baseAccuracy + this.overStatAccuracy) / maxAccuracy));
		this.progressBarDodgeValue.Value = ((maxDodge == 0f) ? 1f : ((this.baseDodge + this.overStatDodge) / maxDodge));
	}

    /// <summary>
    /// 영웅튜토리얼이 진행되지 않았을 경우의 상황에 따른 팝업 하단 버튼의 활성화처리.
    /// </summary>
    private void CheckTutoFeatureLock()
    {
		// Upgrade and skill layers are forced locked only when their tutorial step is neither
		// passed nor current; otherwise the state SetInfo chose stays. The training and weapon
		// layers are decided here alone, in both directions.
		if (!PlayerCutsceneData.ContainsOrCurrent(CutsceneData.ETUTO_IDS.TUTO_GRADEUP_1.ToString()))
		{
			_upgradeLayer.SetActive(false);
			_upgradeLockLayer.SetActive(true);
        }

		if(!PlayerCutsceneData.ContainsOrCurrent(CutsceneData.ETUTO_IDS.TUTO_SKILL_EQUIP.ToString()))
        {
			_skillLearnLayer.SetActive(false);
			_skillLearnLockLayer.SetActive(true);
		}


        bool isTrainLayerUnLocked = PlayerCutsceneData.ContainsOrCurrent(CutsceneData.ETUTO_IDS.TUTO_TRAIN_1.ToString());
        _trainingLayer.SetActive(isTrainLayerUnLocked);
        _trainingLockLayer.SetActive(!isTrainLayerUnLocked);

        bool isWeaponLayerUnLocked = PlayerCutsceneData.ContainsOrCurrent(CutsceneData.ETUTO_IDS.TUTO_WEAPON_1.ToString());
        _weaponLayer.SetActive(isWeaponLayerUnLocked);
        _weaponLockLayer.SetActive(!isWeaponLayerUnLocked);
    }

	/// <summary>
	/// Returns false while LocalNewController still flags the unit as new, so such a unit never
	/// shows the weapon attention mark; otherwise UserHelper decides.
	/// </summary>
	private bool IsAttentionWeapon()
	{
		if (this.unitDefinition == null || LocalNewController.Shared.IsNew(LocalNewController.NewType.Unit, this.unitDefinition.key))
		{
			return false;
		}
		return UserHelper.HasUpdateableWeapon(this.unitDefinition);
	
	}

	/// <summary>
	/// Same rule as IsAttentionWeapon. SetInfo passes this.unitDefinition, so the argument and the
	/// field refer to the same unit there.
	/// </summary>
	private bool IsAttentionSkill(BattleUnitDefinition definition)
	{
		if (this.unitDefinition == null || LocalNewController.Shared.IsNew(LocalNewController.NewType.Unit, definition.key))
		{
			return false;
		}
		return UserHelper.HasUpdateableSkill(this.unitDefinition);
	}

	/// <summary>
	/// Builds sprite names from a fixed prefix plus the class name, so CLA_ARCHER gives
	/// ui_classlabel_mini_2_archer for the mini label. A class not listed leaves only the prefix.
	/// </summary>
	public void ChangeClassLabel(UnitClassType type)
	{
		string miniLabelSprite = "ui_classlabel_mini_2_";
		string labelSprite = "ui_classlabel_";
		switch (type)
		{
		case UnitClassType.CLA_ARCHER:
			labelSprite += "archer";
			miniLabelSprite += "archer";
			break;
		case UnitClassType.CLA_HUNTER:
			labelSprite += "hunter";
			miniLabelSprite += "hunter";
			break;
		case UnitClassType.CLA_PALADIN:
			labelSprite += "paladin";
			miniLabelSprite += "paladin";
			break;
		case UnitClassType.CLA_PRIEST:
			labelSprite += "priest";
			miniLabelSprite += "priest";
			break;
		case UnitClassType.CLA_WARRIOR:
			labelSprite += "warrior";
			miniLabelSprite += "warrior";
			break;
		case UnitClassType.CLA_WIZARD:
			labelSprite += "wizard";
			miniLabelSprite += "wizard";
			break;
		}
		this.classLabelMini.SetSprite(miniLabelSprite);
	}

	#region Button Events

	/// <summary>
	/// Opens the discussion popup for the character behind the shown definition.
	/// </summary>
	private void tk2dEvent_Discussion()
	{
		UnitDiscussionUI unitDiscussionUI = PopupUIManager.Shared.CreatePopup(PopupType.UnitDiscussionUI, true) as UnitDiscussionUI;
		unitDiscussionUI.Set(this.unitDefinition.character);
	}

	public void tk2dEvent_InParty()
	{
	}

    /// <summary>
    /// Does nothing until the TUTO_GRADEUP_1 step is recorded as passed; this uses Contains, not
    /// the ContainsOrCurrent used for the layer lock. During that step, tk2dEvent_UpgradeForTuto,
    /// which has no such gate, can still open the upgrade.
    /// </summary>
    public void tk2dEvent_Upgrade()
    {
        if (!PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_GRADEUP_1.ToString()))
        {
            return;
        }

        if (this.CheckUpgrade())
        {
			// The callback receives the upgraded unit's key, reloads unitDefinition from
			// LocalDatabase, refreshes PlayerInfo and fires OnFinishUpgradeDelegate once before
			// clearing it.
			PopupUIManager.Shared.CreatePopup(PopupType.UnitUpgradeUI, false).GetComponent<UnitUpgradeUI>().SetPopup(this.unit.UnitDefinition, delegate (string s)
			{
				this.unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(s);
				PlayerInfo.Shared.UpdateUnit();
				if (OnFinishUpgradeDelegate != null)
				{
					OnFinishUpgradeDelegate();
					OnFinishUpgradeDelegate = null;
				}
			});
        }
    }

    /// <summary>
    /// Same flow as tk2dEvent_Upgrade, but through SetPopupForTuto and without the tutorial gate.
    /// </summary>
    public void tk2dEvent_UpgradeForTuto()
    {
        if (this.CheckUpgrade())
        {
            PopupUIManager.Shared.CreatePopup(PopupType.UnitUpgradeUI, false).GetComponent<UnitUpgradeUI>().SetPopupForTuto(this.unit.UnitDefinition, delegate (string s)
            {
                this.unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(s);
                PlayerInfo.Shared.UpdateUnit();
                if (OnFinishUpgradeDelegate != null)
                {
                    OnFinishUpgradeDelegate();
                    OnFinishUpgradeDelegate = null;
                }
            });
        }
    }

    /// <summary>
    /// Two gates, each showing an error popup and returning false. The first refuses a grade
    /// already at GradeLimit. The second refuses a unit that is not yet at both max training step
    /// and max level, so level 60 of 60 with training 4 of 5 is refused.
    /// </summary>
    private bool CheckUpgrade()
	{
		if (this.unit.UnitDefinition.character.grade >= GlobalSettingData.Shared.GradeLimit)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_UPGRADE_UNABLE_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UPGRADE_HERO_GRADELIMIT"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
			return false;
		}
		if (this.unit.UnitDefinition.trainingStep < this.unit.UnitDefinition.maxTrainingStep || this.unit.UnitDefinition.PlayerUnitExData.level < this.unit.UnitDefinition.PlayerUnitExData.maxLevel)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_UPGRADE_UNABLE_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UPGRADE_HERO_NOTREADY"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
			return false;
		}
		return true;
	}

	/// <summary>
	/// After training completes, the callback reports grade and class to analytics and then
	/// refreshes PlayerInfo.
	/// </summary>
	public void tk2dEvent_Trainning()
	{
		UnitTrainUIManager trainUI = PopupUIManager.Shared.CreatePopup(PopupType.UnitTraining, false).GetComponent<UnitTrainUIManager>();
		trainUI.SetUnit(this.unit.UnitDefinition, delegate
		{
			EventAnalysisManager.Inst.cgpCheck_heroTrain(this.unit.UnitDefinition.character.grade, EventAnalysisManager.Inst.unitClassToInt(this.unit.UnitDefinition.character.battleClass.unitClassType));
			PlayerInfo.Shared.UpdateUnit();
		});
	}

    /// <summary>
    /// Opens the over-stat popup for the displayed unit; the tutorial variant below differs only in
    /// calling Set_forTutorial.
    /// </summary>
    public void tk2dEvent_OverStat()
    {
        UnitOverStatUI overStatUI = PopupUIManager.Shared.CreatePopup(PopupType.UnitOverStatUI, false).GetComponent<UnitOverStatUI>();
        overStatUI.Set(this.unit.UnitDefinition);
    }

    public void tk2dEvent_OverStat_ForTutorial()
    {
        UnitOverStatUI overStatUI = PopupUIManager.Shared.CreatePopup(PopupType.UnitOverStatUI, false).GetComponent<UnitOverStatUI>();
        overStatUI.Set_forTutorial(this.unit.UnitDefinition);
    }

    /// <summary>
    /// Opens on the first class tab. When the party selection screen exists, the current party is
    /// marked, and then the list jumps to this unit.
    /// </summary>
    public void tk2dEvent_ChangeWeapon()
	{
		WeaponManageUI weaponManageUI = PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI, false).GetComponent<WeaponManageUI>();
		weaponManageUI.ClassTabbarToggleGroup.SelectedIndex = 0;
		if ((bool)PartySelectUI.Shared)
		{
			weaponManageUI.MarkedUnitList = PlayerInfo.Shared.party;
		}
		weaponManageUI.FindUnit(this.unitDefinition);
	}

	/// <summary>
	/// Mirrors tk2dEvent_ChangeWeapon for the rune popup.
	/// </summary>
	public void tk2dEvent_ChangeSkill()
	{
		RuneUIController runeUIController = PopupUIManager.Shared.CreatePopup(PopupType.Rune, false).GetComponent<RuneUIController>();
		runeUIController.ClassToggleGroup.SelectedIndex = 0;
		if ((bool)PartySelectUI.Shared)
		{
			runeUIController.MarkedUnitList = PlayerInfo.Shared.party;
		}
		runeUIController.FindUnit(this.unitDefinition);
	}

	/// <summary>
	/// Refuses when the player owns 3 or fewer units. Every other unit gets the sell popup, whose
	/// callback refreshes PlayerInfo and closes this view. DESTINY rarity units also get a
	/// confirmation popup, created after the sell popup.
	/// </summary>
	private void tk2dEvent_SellUnit()
	{
		if (PlayerInfo.Shared.ownUnits.Count <= 3)
		{
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SELL_HERO_AT_LEAST_3"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
			return;
		}
		if (this.unit.UnitDefinition.character.unitRarityType != UnitRarityType.DESTINY)
		{
			PopupUIManager.Shared.CreatePopup(PopupType.UnitSellUI, false).GetComponent<UnitSellUI>().SetPopup(this.unit.UnitDefinition, delegate
			{
				PlayerInfo.Shared.UpdateUnit();
				this.Exit();
			});
			return;
		}
		PopupUIManager.Shared.CreatePopup(PopupType.UnitSellUI, false).GetComponent<UnitSellUI>().SetPopup(this.unit.UnitDefinition, delegate
		{
			PlayerInfo.Shared.UpdateUnit();
			this.Exit();
		});
		ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_LEGEND_TITLE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_CONFIRM_SELL_HERO_LEGEND"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
	}

	private void tk2dEvent_Exit()
	{
		this.Exit();
	}

	/// <summary>
	/// Anchors the description bubble at the skill button and turns the story toggle off. It needs
	/// the character to have an advance skill definition.
	/// </summary>
	private void tk2dEvent_Skill()
	{
		CharacterSkillDefinition anyAdvanceSkillDefinition = this.unitDefinition.character.GetAnyAdvanceSkillDefinition();
		this.IconDesc.SetText(anyAdvanceSkillDefinition.Name, anyAdvanceSkillDefinition.Description, anyAdvanceSkillDefinition.SubDescription, this.btnSkillIcon.transform, "02");
		this.btnStory.IsOn = false;
	}

	/// <summary>
	/// Does nothing without an equipped weapon; otherwise it fills the weapon bubble and toggles it
	/// open or closed.
	/// </summary>
	private void tk2dEvent_Weapon()
	{
		if (this.unit.UnitDefinition.OwnWeapon == null)
		{
			return;
		}
		this.weaponDescription.Set(this.unit.UnitDefinition.OwnWeapon);
		this.weaponDescription.Toggle();
	}

	/// <summary>
	/// Same pattern as tk2dEvent_Weapon, for the equipped ring.
	/// </summary>
	private void tk2dEvent_Ring()
	{
		if (this.unit.UnitDefinition.OwnRing == null)
		{
			return;
		}
		this._ringDescription.Set(this.unit.UnitDefinition.OwnRing);
		this._ringDescription.Toggle();
	}

	/// <summary>
	/// Shows the passive description anchored at the passive button, but only when a passive key is
	/// set.
	/// </summary>
	private void tk2dEvent_NormalPassive()
	{
		if (!string.IsNullOrEmpty(this.unitDefinition.normalPassiveKey))
		{
			PassiveSkillDefinition definition = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(this.unitDefinition.normalPassiveKey);
			this.IconDesc.SetText(definition.Name, definition.Desc, definition.SubDesc, this.btnNormalPassiveIcon.transform, "04");
			this.btnStory.IsOn = false;
		}
	}

	/// <summary>
	/// Sends set_sell_lock with the unit's key. The lock state is not changed here; HandleResponse
	/// sets it from the server's reply.
	/// </summary>
	private void tk2dEvent_Lock()
	{
		System.Collections.Hashtable playerIdParam = NetHelper.PlayerIdParam;
		playerIdParam.Add("charid", this.unitDefinition.key);
		NetCommunicator.NewRequest("set_sell_lock", playerIdParam, "lockunit", null, new NetCommunicator.ResponseDelegate(this.HandleResponse)).Call(true);
	}

	/// <summary>
	/// Switching on fills the story bubble from the character's description, anchored at the
	/// toggle; switching off hides it.
	/// </summary>
	private void tk2dEvent_OnToggleStory(tk2dUIToggleButton toggleBtn)
	{
		if (toggleBtn.IsOn)
		{
			this.StoryDesc.SetText_NoTextID(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_DET_HISTORY"), TextLocaleDefinition.GetCurrentLocaleText(this.unitDefinition.character.desc), toggleBtn.transform);
			return;
		}
		this.StoryDesc.gameObject.SetActive(false);
	}

	/// <summary>
	/// By the time this runs the navigator has already moved CurrIdx. SetInfo is called with a null
	/// list so the stored list and navigator are kept. The entry is then recorded in
	/// LocalNewController's old list.
	/// </summary>
	public void OnBtnClick()
	{
		this.SetInfo(this.navigateBattleUnitDefList[this.navigator.CurrIdx], null, -1);
		LocalNewController.Shared.AddOldList(LocalNewController.NewType.Unit, new string[]
		{
			this.navigateBattleUnitDefList[this.navigator.CurrIdx].key
		});
	}
    #endregion

    /// <summary>
    /// Acts only on a successful reply that contains set_sell_lock. A missing lock_stat means
    /// unlocked, and a missing charid leaves the key null. The lock sprites, the cached
    /// definition's sellLock, PlayerInfo and the navigation list are then updated in that order.
    /// </summary>
    private void HandleResponse(NetCommunicator.Response res)
	{
		if (res.IsSucceed && res.JsonHash.ContainsKey("set_sell_lock"))
		{
			System.Collections.Hashtable lockResult = res.JsonHash["set_sell_lock"] as System.Collections.Hashtable;
			bool isLock = false;
			string definitionKeyName = null;
			if (lockResult.ContainsKey("lock_stat"))
			{
				isLock = (bool)lockResult["lock_stat"];
			}
			if (lockResult.ContainsKey("charid"))
			{
				definitionKeyName = (string)lockResult["charid"];
			}
			this.IsLock = isLock;
			LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(definitionKeyName).sellLock = isLock;
			PlayerInfo.Shared.UpdateUnit();
			this.UpdateList();
		}
	}
}

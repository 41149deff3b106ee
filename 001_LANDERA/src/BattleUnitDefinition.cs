/*
 * Holds one battle unit's data and builds its combat stats. Keys for the character, weapon,
 * costume, ring and bonus stats link it to definitions, which are loaded from LocalDatabase.Shared
 * when first needed. Parse fills the keys from a Hashtable and then calls UpdateDataLink to
 * resolve the character and weapon. UpdateBaseProps makes fresh BattleUnitProps from the
 * character, weapon and hero growth, and UpdateReinforeces must run after it: it scales those
 * values by training level, then adds weapon enchants, ring options, costume and AddStatData
 * bonuses. UpdateSnapshot stores a CRC32 of the props, and GetResult later checks it along with
 * the linked definitions, sending a server request if any check fails.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// 게임 전투에 사용될 유닛의 정보가 되는 데이터 클래스
/// </summary>
public class BattleUnitDefinition : IKeyDefinitionData
{
	#region Properties
	// Unit 구분 키
	public string key;
	
	// 본 유닛에 사용될 배틀 캐릭터 데이터
	public BattleCharacterDefinition character;

	// 본 유닛에 사용될 무기의 데이터.
	OwnedWeaponDefinition ownWeapon;
	/// <summary>
	/// Cached weapon. The Weapon getter fills it from weaponKey, or else from the character's
	/// default weapon.
	/// </summary>
	BattleWeaponDefinition weapon;
	
	// Player와 Monster, Boss에 관한 추가적인 정보
	public BattleUnitExData exData;
	
	/// <summary>
	/// These caches are loaded from costumeKey and ringKey only while they are null. Once set, they
	/// stay until SetUnitCostume or the OwnRing setter replaces them.
	/// </summary>
	OwnedCostumeDefinition ownCostume;
	OwnedRingDefinition ownRing;

	// 어떤 데이터와 연결되었는지보기 위한 연결용 식별자
	public string AddStatKey; 
	/// <summary>
	/// Filled by Parse. characterKey and weaponKey drive UpdateDataLink and the Weapon getter's
	/// lookups.
	/// </summary>
	public string characterKey;
	public string weaponKey;
	/// <summary>
	/// Cleared at the start of UpdateReinforeces. AdaptWeaponEnchant then sets it to the last slot
	/// ID that has no WeaponEnchantDefinition.
	/// </summary>
	public string weaponExclusiveKey;
	public string costumeKey;
	public string ringKey;
	public int sellPrice;

	// 본 유닛이 기본 무기를 사용하면 true;
	public bool useDefaultWeapon;

	// 본 유닛의 훈련 (강화) 레벨
	public int trainingStep;
	/// <summary>
	/// Parsed from "trainingcost" and "maxtrainingstep". trainingStep itself feeds the multiplier
	/// in the GetBasic* methods.
	/// </summary>
	public int currentTrainingPoint;
	public int maxTrainingStep;

	public string normalPassiveKey;
	public string ultimatePassiveKey;

	public bool sellLock;
	/// <summary>
	/// Parse falls back to DateTime.UtcNow when "play_lockdate" cannot be parsed.
	/// </summary>
	public DateTime lockDate;

	public DateTime createdDateTime;
	#endregion

	#region Implements

	/// <summary>
	/// Null until UpdateBaseProps runs, so every method that writes BaseProps needs that call
	/// first.
	/// </summary>
	BattleUnitProps baseProps;
	/// <summary>
	/// Zero means no snapshot has been taken, and GetResult skips its stat check in that case.
	/// </summary>
	uint BP_Hash;
	static Dictionary<string, int> cml;
	
	public BattleUnitDefinition()
	{
	}

	public string GetDefinitionKeyName()
	{
		return key;
	}
	
	public void DisposeDefinition()
	{
		key = null;
		character = null;
		this.Weapon = null;
		if (exData != null)
		{
			exData.Dispose();
		}
		this.exData = null;
	}

	public void UpdateOutsideLink()
	{
		this.UpdateDataLink();
	}
	#endregion
	
	#region Relational Properties

	public OwnedWeaponDefinition OwnWeapon {
		get { return ownWeapon;}
		set {ownWeapon = value;} 
	}
	
	/// <summary>
	/// Looks up data while the cache is empty or useDefaultWeapon is set. With a weaponKey, it uses
	/// the owned weapon's definition, then the character's default weapon, and finally a
	/// placeholder carrying weaponKey, so that branch never returns null. It also clears
	/// useDefaultWeapon, so later calls use the cache. Without a weaponKey, it sets
	/// useDefaultWeapon and tries the default weapon, which may leave null. Once the flag is set
	/// and no key exists, it returns the cache without another lookup.
	/// </summary>
	public BattleWeaponDefinition Weapon {
		get
		{
			if (weapon == null || useDefaultWeapon) {
				if (!String.IsNullOrEmpty(weaponKey)) {
					this.OwnWeapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(weaponKey);
					useDefaultWeapon = false;
					if (this.OwnWeapon != null) {
						weapon = this.OwnWeapon.weaponDefinition;
					} else {
						// Units made through New carry only the character object, so the key is
						// taken from it here.
						if (characterKey == null && character != null)
							characterKey = character.keyname;
						
						if (characterKey != null) {
							CharacterDefaultWeaponDefinition defaultWeapon = LocalDatabase.Shared.GetDefinition<CharacterDefaultWeaponDefinition>(characterKey);
							if (defaultWeapon != null)
								weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(defaultWeapon.weaponKeyname);
						}
					}
					// The placeholder holds only keyname, so stats read from it are the type's
					// defaults.
					if (weapon == null)
						weapon = new BattleWeaponDefinition {keyname = weaponKey};
				} else if (!useDefaultWeapon) {
					useDefaultWeapon = true;
					
					if (characterKey == null && character != null)
						characterKey = character.keyname;
					
					if (characterKey != null) {
						CharacterDefaultWeaponDefinition defaultWeapon = LocalDatabase.Shared.GetDefinition<CharacterDefaultWeaponDefinition>(characterKey);
						if (defaultWeapon != null)
							weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(defaultWeapon.weaponKeyname);
					}
				}
			}
			return weapon;
		}
		set {weapon = value;}
	}
	
	/// <summary>
	/// Returns null whenever costumeKey is empty, even if ownCostume was assigned. A costume only
	/// shows through here while costumeKey is set.
	/// </summary>
	public CostumeDefinition Costume {
		get {
			if (string.IsNullOrEmpty(this.costumeKey))
				return null;

			if (ownCostume == null) {
				ownCostume = LocalDatabase.Shared.GetDefinition<OwnedCostumeDefinition>(costumeKey);
			}
			
			return (ownCostume == null)
				? null
				: ownCostume.Definition;
		}
	}
	
	public OwnedRingDefinition OwnRing {
		set {ownRing = value;}
		get {
			if (!string.IsNullOrEmpty(ringKey) && ownRing == null) {
				ownRing = LocalDatabase.Shared.GetDefinition<OwnedRingDefinition>(ringKey);
			}
			return ownRing;
		}
	}
	
	public RingDefinition Ring {
		get {
			return (this.OwnRing == null)
				? null 
				: this.OwnRing.ringDefinition;
		}
	}

	#endregion

	#region Extended Methods

	// 이 유닛의 재질에 대한 이미지 텍스쳐 파일 명칭을 얻어온다.
	public string GetUnitFaceTexture()
	{
		// An active costume overrides the character's own face, skin and parts in these three
		// getters.
		return (this.Costume == null)
			? character.FaceImageResourceName
			: Costume.FaceTexture;
	}

	public string GetUnitSkinTexture()
	{
		return (this.Costume == null)
			? character.skinTextureName
			: Costume.SkinTexture;
	}

	public CharacterPartsDefinition[] GetUnitParts()
	{
		return (this.Costume == null)
			? character.parts
			: Costume.Parts;
	}

	/// <summary>
	/// Passing null also clears costumeKey, so Costume returns null and does not reload the costume
	/// from the database.
	/// </summary>
	public void SetUnitCostume(OwnedCostumeDefinition costume)
	{
		this.ownCostume = costume;
		if (costume == null)
		{
			this.costumeKey = null;
		}
	}

	// Normal 패시브 스킬 스킬 정보를 얻어온다.
	public CharacterSkillDefinition GetNormalPassiveSkillDefinition()
	{
		// The first UseSkill function in the handler wins. The method returns null if the handler
		// has no UseSkill entry.
		var passive = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(normalPassiveKey);

		foreach (var function in passive.Handler.functions)
		{
			if (function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseSkill)
				return CharacterSkillDefinition.Get(function.SkillName);
		}
		return null;
	}
	
	// Ultimate 패시브 스킬 스킬 정보를 얻어온다.
	public CharacterSkillDefinition GetUltimatePassiveSkillDefinition()
	{
		// Same search as the normal passive, over the passive linked by ultimatePassiveKey.
		var passive = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(ultimatePassiveKey);
		
		foreach (var function in passive.Handler.functions)
		{
			if (function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseSkill)
				return CharacterSkillDefinition.Get(function.SkillName);
		}
		return null;
	}

	#endregion
	
	public override string ToString()
	{
		// Reading this.Weapon here can trigger the getter's database lookups and change
		// useDefaultWeapon.
		return String.Format ("[BattleUnitDefinition] key:{0} character:{1} weapon:{2} exData:{3}", key, character.ToString (), this.Weapon.ToString (), this.exData.ToString ());
	}
	
	public PlayerUnitExData PlayerUnitExData
	{
		get { return this.exData as PlayerUnitExData; }
		set { this.exData = value; }
	}
	
	public MonsterUnitExData MonsterUnitExData
	{
		get { return this.exData as MonsterUnitExData; }
	}
	
	public bool IsHero
	{
		get { return this.exData is PlayerUnitExData; }
	}
	
	/// <summary>
	/// Any unit whose exData is not PlayerUnitExData counts as a monster, including one whose
	/// exData is null.
	/// </summary>
	public bool IsMonster
	{
		get { return this.IsHero == false; }
	}
	
	public BattleUnitProps BaseProps {
		get { return baseProps; }
	}
	
	/// <summary>
	/// Replaces baseProps with a new object, discarding any earlier bonuses. Only heroes get level
	/// growth; other units keep the character's initial values. Example: initialHp 1000 with hero
	/// growth 200 gives maxHp 1200. Weapon crit, vamp and penetration are added here, while weapon
	/// defense, resist and attack damage are added later in UpdateReinforeces.
	/// </summary>
	public void UpdateBaseProps ()
	{
		this.baseProps = new BattleUnitProps ();
		this.BaseProps.movePerSec = 192.0f * character.move;
		this.BaseProps.primaryAttackPerSec = this.Weapon.attackCountPerSec;
		
		var growthAttackDamage = 0.0f;
		var growthHp = 0.0f;		
		var growthDefense = 0.0f;
		var growthResist = 0.0f;
		
		if (this.IsHero)
		{
			growthAttackDamage = BattleLogic.GetHeroGrowthAttackDamage(this.character, this.PlayerUnitExData);
			growthHp = BattleLogic.GetHeroGrowthHp(this.character, this.PlayerUnitExData);
			growthDefense = BattleLogic.GetHeroGrowthDefense(this.character, this.PlayerUnitExData);
			growthResist = BattleLogic.GetHeroGrowthResist(this.character, this.PlayerUnitExData);
		}
		
		this.BaseProps.attackDamage = character.initialAttackDamage + growthAttackDamage;
		this.BaseProps.maxHp = character.initialHp + growthHp;
		
		this.BaseProps.criticalRate = character.criticalRate + this.Weapon.criticalRate;
		this.BaseProps.criticalPower = character.criticalPower + this.Weapon.criticalPower;
		this.BaseProps.vampRate = character.vampRate + this.Weapon.vampRate;		
		this.BaseProps.defense = character.defense + growthDefense;
		this.BaseProps.resist = character.resist + growthResist;		
		this.BaseProps.normalPenetrate = character.normalPenetrate + this.Weapon.normalPenetrate;
		this.BaseProps.magicPenetrate = character.magicPenetrate + this.Weapon.magicPenetrate;
		this.BaseProps.resistKnockback = character.resistKnockback;
	}
	
	/// <summary>
	/// Each call scales the current values, so two calls compound; run it once after
	/// UpdateBaseProps. Example: attackDamage 100, ReinforceFactor 5, trainingLevel 3 gives 100 +
	/// 100*5*3*0.01 = 115. Weapon defense and resist are added after scaling, so they are not
	/// scaled.
	/// </summary>
	public void UpdateReinforeces (int trainingLevel)
	{
		var ca = (float)this.BaseProps.attackDamage;
		var ch = (float)this.BaseProps.maxHp;
		var cd = (float)this.BaseProps.defense;
		var cr = (float)this.BaseProps.resist;

		this.BaseProps.attackDamage = ca + ca * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;
		this.BaseProps.maxHp = ch + ch * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;
		cd = cd + cd * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;
		cr = cr + cr * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;

		this.BaseProps.defense = (cd + this.Weapon.defense);
		this.BaseProps.resist = (cr + this.Weapon.resist);

		weaponExclusiveKey = string.Empty;
		// Enchants run after the training scaling, so ratio enchants work from the scaled values.
		this.UpdateWeaponEnchant();

		this.UpdateRingOption();

		if (this.Costume != null)
		{
			// The ALL ratio multiplies eight stats before the flat costume bonuses below, so those
			// flat bonuses are not scaled. Example: ratio 1.1 on attackDamage 115 gives 126.5, and
			// an ATTACKPOWER entry of 10 then gives 136.5.
			if (this.Costume.AddstatTable.ContainsKey(AddStatType.ALL))
			{
				var ratio = this.Costume.AddstatTable[AddStatType.ALL];
				this.BaseProps.attackDamage *= ratio;
				this.BaseProps.maxHp *= ratio;
				this.BaseProps.criticalRate *= ratio;
				this.BaseProps.defense *= ratio;
				this.BaseProps.resist *= ratio;
				this.BaseProps.criticalPower *= ratio;
				this.BaseProps.hitRate *= ratio;
				this.BaseProps.dodge *= ratio;
			}

			foreach (var addstat in this.Costume.AddstatTable)
			{
				switch (addstat.Key)
				{
					case AddStatType.ATTACKPOWER:	this.BaseProps.attackDamage += addstat.Value;		break;
					case AddStatType.HP:			this.BaseProps.maxHp += addstat.Value;				break;
					case AddStatType.CRITICALCHANCE:this.BaseProps.criticalRate += addstat.Value;		break;
					case AddStatType.ARMOR:			this.BaseProps.defense += addstat.Value;			break;
					case AddStatType.RESISTANCE:	this.BaseProps.resist += addstat.Value;				break;
					case AddStatType.CRITICALDAMAGE:this.BaseProps.criticalPower += addstat.Value;		break;
					case AddStatType.ACCURACY:		this.BaseProps.hitRate += addstat.Value;			break;
					case AddStatType.DODGE:			this.BaseProps.dodge += addstat.Value;				break;
				}
			}
		}

		if (!string.IsNullOrEmpty(AddStatKey))
		{
			var add = LocalDatabase.Shared.GetDefinition<AddStatData>(AddStatKey);
			if (add != null)
			{
				this.BaseProps.attackDamage += add.AttackPower;
				this.BaseProps.maxHp += add.Hp;
				this.BaseProps.criticalRate += add.CriticalChance;
				this.BaseProps.defense += add.Armor;
				this.BaseProps.resist += add.Resistance;
				this.BaseProps.criticalPower += add.CriticalDamage;
				this.BaseProps.hitRate += add.Accuracy;
				this.BaseProps.dodge += add.Dodge;
			}
		}
		
		// Weapon attack damage is added last, so neither the costume ratio nor the ATK_DMG_RATIO
		// enchants multiply it. The pure* fields then record the finished values.
		this.BaseProps.attackDamage += this.Weapon.attackDamage;
		this.BaseProps.pureAtkDmg = this.BaseProps.attackDamage;
		this.BaseProps.pureDefense = this.BaseProps.defense;
		this.BaseProps.pureResist = this.BaseProps.resist;
	}

	/// <summary>
	/// Scales every listed stat by rate. primaryAttackPerSec, movePerSec, resistKnockback and
	/// damageManipulateRatio are left unchanged, and the pure* copies are refreshed to the scaled
	/// values.
	/// </summary>
	public void MultiplyBaseProps(float rate)
	{
		this.BaseProps.attackDamage = this.BaseProps.attackDamage * rate;
		this.BaseProps.criticalRate = this.BaseProps.criticalRate * rate;
		this.BaseProps.criticalPower = this.BaseProps.criticalPower * rate;
		this.BaseProps.normalPenetrate = this.BaseProps.normalPenetrate * rate;
		this.BaseProps.magicPenetrate = this.BaseProps.magicPenetrate * rate;
		this.BaseProps.maxHp = this.BaseProps.maxHp * rate;
		this.BaseProps.defense = this.BaseProps.defense * rate;
		this.BaseProps.resist = this.BaseProps.resist * rate;
		this.BaseProps.vampRate = this.BaseProps.vampRate * rate;
		this.BaseProps.hitRate = this.BaseProps.hitRate * rate;
		this.BaseProps.dodge = this.BaseProps.dodge * rate;
		this.BaseProps.pureAtkDmg = this.BaseProps.attackDamage;
		this.BaseProps.pureDefense = this.BaseProps.defense;
		this.BaseProps.pureResist = this.BaseProps.resist;
	}

	/// <summary>
	/// Accumulators for enchant bonuses, held as ObscuredFloat and reset at the start of each
	/// UpdateWeaponEnchant.
	/// </summary>
	ObscuredFloat aPrimaryAttackPerSec = 0;
	ObscuredFloat aAttackDamage = 0;
	ObscuredFloat aDef = 0;
	ObscuredFloat aRst = 0;
	ObscuredFloat aMaxHP = 0;

	/// <summary>
	/// Returns with stats unchanged when there is no owned weapon. Ratio enchants are summed into
	/// the accumulators before being applied, so each one uses the value from before any enchant.
	/// Example: two ATK_DMG_RATIO 0.1 on 200 add 40 in total, not 42. The attack rate is capped
	/// only after all three slots are applied.
	/// </summary>
	public void UpdateWeaponEnchant()
	{
		if (this.OwnWeapon == null)
		{
			return;
		}
		
		aPrimaryAttackPerSec = 0;
		aAttackDamage = 0;
		aDef = 0;
		aRst = 0;
		aMaxHP = 0;

		if (!String.IsNullOrEmpty(this.OwnWeapon.Slot1ID))
			AdaptWeaponEnchant(this.OwnWeapon.Slot1ID, this.OwnWeapon.Slot1Value);

		if (!String.IsNullOrEmpty(this.OwnWeapon.Slot2ID))
			AdaptWeaponEnchant(this.OwnWeapon.Slot2ID, this.OwnWeapon.Slot2Value);

		if (!String.IsNullOrEmpty(this.OwnWeapon.Slot3ID))
			AdaptWeaponEnchant(this.OwnWeapon.Slot3ID, this.OwnWeapon.Slot3Value);

		this.BaseProps.primaryAttackPerSec += aPrimaryAttackPerSec;
		this.BaseProps.attackDamage += aAttackDamage;
		this.BaseProps.defense += aDef;
		this.BaseProps.resist += aRst;
		this.BaseProps.maxHp += aMaxHP;

		this.BaseProps.primaryAttackPerSec = Mathf.Min(this.BaseProps.primaryAttackPerSec, BattleSettingData.Shared.capAttackSpeed);
	}

	/// <summary>
	/// A slot ID without an enchant definition is kept as weaponExclusiveKey instead of changing
	/// stats. If several slots lack one, the last slot wins. Crit, penetration, vamp, dodge, hit
	/// rate and damage-ratio targets go straight into BaseProps, with no accumulator.
	/// </summary>
	public void AdaptWeaponEnchant(String slotID, float val)
	{
		var we = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(slotID);
		if (we == null)
		{
			// 인챈트 정의가 없는 슬롯은 전용 슬롯 키로 보관한다.
			this.weaponExclusiveKey = slotID;
			return;
		}

		switch (we.convertTarget)
		{
		case WeaponEnchantDefinition.ConvertTarget.ATK_SPD_RATIO:
			this.aPrimaryAttackPerSec += this.BaseProps.primaryAttackPerSec * val;						// ATK_SPD_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.CRIT_POWER_RATIO:
			this.BaseProps.criticalPower += val;														// CRIT_POWER_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.CRIT_PROB_RATIO:
			this.BaseProps.criticalRate += val;															// CRIT_PROB_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.DMG_DECR_RATIO:
			this.BaseProps.damageManipulateRatio += val;												// DMG_DECR_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.HP_VALUE:
			this.aMaxHP += val;																			// HP_VALUE,
			break;

		case WeaponEnchantDefinition.ConvertTarget.PENETRATE_DEF_VALUE:
			this.BaseProps.normalPenetrate += val;														// PENETRATE_DEF_VALUE,
			break;

		case WeaponEnchantDefinition.ConvertTarget.PENETRATE_RST_VALUE:
			this.BaseProps.magicPenetrate += val;														// PENETRATE_RST_VALUE,
			break;

		case WeaponEnchantDefinition.ConvertTarget.VAMP_RATIO:
			this.BaseProps.vampRate += val;																// VAMP_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.DEF_VALUE:
			this.aDef += val;																			// DEF_VALUE,
			break;

		case WeaponEnchantDefinition.ConvertTarget.DEF_RATIO:
			this.aDef += this.BaseProps.defense * val;													// DEF_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.RST_VALUE:
			this.aRst += val;																			// RST_VALUE,
			break;

		case WeaponEnchantDefinition.ConvertTarget.RST_RATIO:
			this.aRst += this.BaseProps.resist * val;													// RST_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.ATK_DMG_RATIO:
			this.aAttackDamage += this.BaseProps.attackDamage * val;									// ATK_DMG_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.ATK_DMG_VALUE:
			this.aAttackDamage += val;																	// ATK_DMG_VALUE
			break;

		case WeaponEnchantDefinition.ConvertTarget.HP_RATIO:
			this.aMaxHP += this.BaseProps.maxHp * val;													// HP_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.DODGE_RATIO:
			this.BaseProps.dodge += val;																// DODGE_RATIO,
			break;

		case WeaponEnchantDefinition.ConvertTarget.HITRATE_RATIO:
			this.BaseProps.hitRate += val;																// HITRATE_RATIO,
			break;
		}
	}

	/// <summary>
	/// Applies the main option first, then each sub option in order.
	/// </summary>
	public void UpdateRingOption()
	{
		if (this.OwnRing == null)
		{
			return;
		}

		AdaptRingOption(this.OwnRing.OptionMain);

		for (int i = 0; i < this.OwnRing.OptionSub.Length; i++)
		{
			AdaptRingOption(this.OwnRing.OptionSub[i]);
		}
	}

	/// <summary>
	/// Percent-style options are divided by 100, so an ATK_SPD value of 15 adds 0.15. ATK,
	/// CRIT_DEF, CRIT_RST, PENET_* and HP options are added as flat values. Options with no
	/// definition are ignored.
	/// </summary>
	private void AdaptRingOption(RingOption ringOption)
	{
		RingOptionDefinition opd = ringOption.GetOptionDefinition();
		if (opd != null)
		{
			switch (opd.optionType)													
			{
				case RING_OPTION_TYPE.ATK:					this.BaseProps.attackDamage += ringOption.Value;					break;
				case RING_OPTION_TYPE.ATK_SPD:				this.BaseProps.primaryAttackPerSec += ringOption.Value / 100.0f;	break;
				case RING_OPTION_TYPE.CRIT_PROB:			this.BaseProps.criticalRate += ringOption.Value / 100.0f;			break;
				case RING_OPTION_TYPE.CRIT_DMG:				this.BaseProps.criticalPower += ringOption.Value / 100.0f;			break;
				case RING_OPTION_TYPE.CRIT_DEF:				this.BaseProps.defense += ringOption.Value;							break;
				case RING_OPTION_TYPE.CRIT_RST:				this.BaseProps.resist += ringOption.Value;							break;
				case RING_OPTION_TYPE.PENET_DEF:			this.BaseProps.normalPenetrate += ringOption.Value;					break;
				case RING_OPTION_TYPE.PENET_RST:			this.BaseProps.magicPenetrate += ringOption.Value;					break;
				case RING_OPTION_TYPE.DMG_DECR:				this.BaseProps.damageManipulateRatio += ringOption.Value / 100.0f;	break;
				case RING_OPTION_TYPE.HP:					this.BaseProps.maxHp += ringOption.Value;							break;
				case RING_OPTION_TYPE.VAMP:					this.BaseProps.vampRate += ringOption.Value / 100.0f;				break;
				case RING_OPTION_TYPE.DODGE:				this.BaseProps.dodge += ringOption.Value / 100.0f;					break;
				case RING_OPTION_TYPE.HITRATE:				this.BaseProps.hitRate += ringOption.Value / 100.0f;				break;
			}
		}
	}
	
	#region Get Adding Attributes

	/// <summary>
	/// These methods recompute a stat from level and trainingStep, without using BaseProps:
	/// (initial + (level-1)*growth) * (1 + ReinforceFactor*0.01*trainingStep). Example: hp 1000,
	/// growth 50, level 5, factor 5, step 2 gives 1200 * 1.1 = 1320. They read PlayerUnitExData, so
	/// they are only meaningful for heroes.
	/// </summary>
	private float GetBasicHP()
	{
		return (character.initialHp + (this.PlayerUnitExData.level - 1) * character.growthHp) * (1.0f + GlobalSettingData.Shared.ReinforceFactor * 0.01f * this.trainingStep);
	}

	private float GetBasicAttackDamage()
	{
		return (character.initialAttackDamage + (this.PlayerUnitExData.level - 1) * character.growthAttackDamage) * (1.0f + GlobalSettingData.Shared.ReinforceFactor * 0.01f * this.trainingStep);
	}

	private float GetBasicDefense()
	{
		return (character.defense + (this.PlayerUnitExData.level - 1) * character.growthDefense) * (1.0f + GlobalSettingData.Shared.ReinforceFactor * 0.01f * this.trainingStep);
	}

	private float GetBasicResist()
	{
		return (character.resist + (this.PlayerUnitExData.level - 1) * character.growthResist) * (1.0f + GlobalSettingData.Shared.ReinforceFactor * 0.01f * this.trainingStep);
	}

	/// <summary>
	/// Returns the bonus that one slot adds to target. It returns 0 when there is no enchant
	/// definition or owned weapon, when the slot is EXCLUSIVE, when the target does not match, or
	/// when the target is not listed (for example ATK_SPD_RATIO). Ratio targets multiply the
	/// GetBasic* values rather than the current BaseProps, so the result can differ from what
	/// AdaptWeaponEnchant applied.
	/// </summary>
	public float GetAdditionValue(WeaponEnchantDefinition.ConvertTarget target, String slotID, float val)
	{
		var we = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(slotID);
		if (we == null) return 0f;

		if (this.OwnWeapon == null) return 0f;

		var s = 0.0f;

		if (we.convertType != EWEAPON_SLOT_TYPE.EXCLUSIVE && target == we.convertTarget) {
			switch (we.convertTarget) {
				case WeaponEnchantDefinition.ConvertTarget.ATK_DMG_VALUE:
				case WeaponEnchantDefinition.ConvertTarget.HP_VALUE:
				case WeaponEnchantDefinition.ConvertTarget.DEF_VALUE:
				case WeaponEnchantDefinition.ConvertTarget.RST_VALUE:
					s += val;
				break;

				case WeaponEnchantDefinition.ConvertTarget.ATK_DMG_RATIO:			s += this.GetBasicAttackDamage() * val;	break;
				case WeaponEnchantDefinition.ConvertTarget.HP_RATIO:				s += this.GetBasicHP() * val;			break;
				case WeaponEnchantDefinition.ConvertTarget.DEF_RATIO:				s += this.GetBasicDefense() * val;		break;
				case WeaponEnchantDefinition.ConvertTarget.RST_RATIO:				s += this.GetBasicResist() * val;		break;

				case WeaponEnchantDefinition.ConvertTarget.CRIT_PROB_RATIO:
				case WeaponEnchantDefinition.ConvertTarget.CRIT_POWER_RATIO:
				case WeaponEnchantDefinition.ConvertTarget.DODGE_RATIO:
				case WeaponEnchantDefinition.ConvertTarget.HITRATE_RATIO:	s += val;	break;
			}
		}
		
		return s;
	}
	#endregion

	/// <summary>
	/// An explicit character_key replaces characterKey; otherwise the key is taken from the loaded
	/// character. A character missing from the database becomes a placeholder with only keyname
	/// set.
	/// </summary>
	public void UpdateDataLink(string character_key = null, string weapon_key = null)
	{
		if (character_key != null)
		{
			this.characterKey = character_key;
		}
		
		if (character != null && character_key == null)
		{
			this.characterKey = character.keyname;
		}
		
		if (characterKey != null)
		{
			this.character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(characterKey);
			if (this.character == null)
			{
				this.character = new BattleCharacterDefinition {keyname = characterKey};
			}
		}
		
		// With a weapon key, the owned weapon is loaded. If no weapon results, useDefaultWeapon is
		// set so the Weapon getter retries the lookup.
		if (weapon_key != null)
		{
			this.weaponKey = weapon_key;

			if (weaponKey != null)
			{
				this.useDefaultWeapon = false;
				var w = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(weaponKey);
				if (w != null)
				{
					this.OwnWeapon = w;
					this.weapon = w.weaponDefinition;
				}
				if (weapon == null)
				{
					this.useDefaultWeapon = true;
				}
			}
		}
		else if (useDefaultWeapon == false && character_key == null)
		{
			// Update 진행을 한다. 서버 데이터 혼용시 default weapon 처리를 위해...
			this.useDefaultWeapon = true;

			var val = LocalDatabase.Shared.GetDefinition<CharacterDefaultWeaponDefinition>(this.characterKey);
			if (val != null)
			{
				this.weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(val.weaponKeyname);
			}
		}
		
		// Links inside exData are refreshed after the unit's own links.
		if (exData != null)
		{
			exData.UpdateDataLink();
		}
	}
	
	public static BattleUnitDefinition ParseRemote(Hashtable h)
	{
		return Parse (h);
	}

	/// <summary>
	/// Aliased keys ("id"/"key", "character"/"characterkey", "weapon"/"weaponkey") go to the same
	/// field. When both appear, the later one in the key array wins. Numeric values are cast to
	/// float and truncated to int, so 3.0 becomes 3.
	/// </summary>
	public static BattleUnitDefinition Parse(Hashtable h)
	{
		var args = new BattleUnitDefinition();
		var pkeys = DashExtension.GetKeyArray(h); var keyslen = pkeys.Length;
		for (var i = 0; i < keyslen; i++)
		{
			switch (pkeys[i])
			{
			case "id":
			case "key":
				args.key = (string)h[pkeys[i]]; 
				break;
			case "characterkey":
			case "character":
				args.characterKey = (string)h[pkeys[i]]; 
				break;
			case "weaponkey":
			case "weapon":
				args.weaponKey = (string)h[pkeys[i]];
				break;
			case "addstatkey":
				args.AddStatKey = (string)h[pkeys[i]];
				break;
			case "costumekey":
				args.costumeKey = (string)h[pkeys[i]];
				break;
			case "ringkey":
				args.ringKey = (string)h[pkeys[i]];
				break;	
			case "ex.pc":
				args.exData = new PlayerUnitExData(); ((PlayerUnitExData)args.exData).Parse(h[pkeys[i]] as Hashtable);
				break;
			case "ex.monster":
				args.exData = new MonsterUnitExData(); ((MonsterUnitExData)args.exData).Parse(h[pkeys[i]] as Hashtable);
				break;
			case "sell_price":
				args.sellPrice = (int)((float)h[pkeys[i]]); 
				break;
				
			case "trainingstep":
				args.trainingStep = (int)((float)h[pkeys[i]]); 
				break;
			case "trainingcost":
				args.currentTrainingPoint = (int)((float)h[pkeys[i]]); 
				break;
			case "maxtrainingstep":	
				args.maxTrainingStep = (int)((float)h[pkeys[i]]); 
				break;
			case "normalpassive":
				args.normalPassiveKey = (string)h[pkeys[i]];
				break;
			case "ultimatepassive":
				args.ultimatePassiveKey = (string)h[pkeys[i]];
				break;
			case "sell_lock":
				// The value is formatted to a string first, so a boolean or the text "true"/"True"
				// is accepted. Anything else gives false.
				if (bool.TryParse(String.Format("{0}", h[pkeys[i]]), out args.sellLock) == false)
				{
					args.sellLock = false;
				}
				break;
			case "play_lockdate":
				if (DateTime.TryParse((string)h[pkeys[i]], out args.lockDate) == false)
				{
					args.lockDate = DateTime.UtcNow;
				}
				break;
			case "created_datetime":
				// Throws if the text does not match "yyyy-MM-dd HH:mm:ss" exactly.
				args.createdDateTime = DateTime.ParseExact((string)h[pkeys[i]], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				break;
			
			}
		}
		
		// Both parsed keys are passed, so character and weapon resolve at once. The default-weapon
		// branch of UpdateDataLink is skipped whenever characterKey is non-null.
		args.UpdateDataLink(args.characterKey, args.weaponKey);
		return args;
	}
	
	/// <summary>
	/// No links are resolved here. characterKey is filled later by the Weapon getter or
	/// UpdateDataLink.
	/// </summary>
	public static BattleUnitDefinition New(string keyname, BattleCharacterDefinition cdef, BattleUnitExData exdata)
	{
		return new BattleUnitDefinition {
			key = keyname,
			character = cdef,
			exData = exdata,
		};
	}

	/// <summary>
	/// MemberwiseClone is shallow, so the clone shares character, exData, cached definitions and
	/// the baseProps object with the original until UpdateBaseProps gives it new props.
	/// </summary>
	public BattleUnitDefinition Clone()
	{
		return (this.MemberwiseClone() as BattleUnitDefinition);
	}
	
	/// <summary>
	/// True if any owned unit has the same unitClassType and is marked new for that unit's key.
	/// </summary>
	public static bool HasNewClass(BattleClassDefinition type)
	{
		foreach (var but in PlayerInfo.Shared.ownUnits)
		{
			if (but.character.battleClass.unitClassType == type.unitClassType && LocalNewController.Shared.IsNew(LocalNewController.NewType.Unit, but.key))
			{	
				return true;
			}
		}		
		return false;
	}	
	/// <summary>
	/// Checks the character, the weapon field and the Costume, each through its own GetResult; each
	/// false result adds an entry. The weapon field is read directly, so no lookup runs. With
	/// checkBP and a stored snapshot, it recomputes the CRC and flags "stat" on a mismatch. If
	/// anything is flagged, one SendResult request is sent with the player id parameters and this
	/// table.
	/// </summary>
	public void GetResult(bool checkBP = false)
	{
		bool send_result = false;

		Hashtable result = new Hashtable();

		if (this.character != null && this.character.GetResult() == false)
		{
			send_result = true;
			result.Add("character", "ok");
		}

		if (this.weapon != null && this.weapon.GetResult() == false)
		{
			send_result = true;
			result.Add("weapon", "ok");
		}

		if (this.Costume != null && this.Costume.GetResult() == false)
		{
			send_result = true;
			result.Add("costume", "ok");
		}

		if (checkBP && this.BP_Hash != 0)
		{
			if (this.BP_Hash != GetCurrentSnapshot())
			{
				send_result = true;
				result.Add("stat", "ok");
			}
		}

		if (send_result == true)
		{
			var param = NetHelper.PlayerIdParam;
			param.Add("hacking_type", "MEMHACK");
			param.Add("hacking_value", 10086);
			param.Add("other_info_json", result);
		
			NetCommunicator.NewRequest(GARTATRO.Net.NetAction.SendResult, param, "SendResultReal").Call( true );
		}
	}

	/// <summary>
	/// CRC32 of the UTF-8 bytes of BaseProps.GetSnapshot(). Any change to that string gives a
	/// different value.
	/// </summary>
	public uint GetCurrentSnapshot( bool savestr = false )
	{
		var bp = this.BaseProps.GetSnapshot();

		UZip.CRC32 crc32 = new UZip.CRC32();
		var data = System.Text.Encoding.UTF8.GetBytes(bp);
		crc32.Update(data);
		return crc32._crc;
	}
	
	/// <summary>
	/// Call this after the final stat changes. A later UpdateReinforeces or MultiplyBaseProps
	/// changes the props, and GetResult(true) then reports them unless the snapshot is taken again.
	/// </summary>
	public void UpdateSnapshot()
	{
		this.BP_Hash = GetCurrentSnapshot(true);
	}
}

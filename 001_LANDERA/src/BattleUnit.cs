/*
 * Models one combatant (hero or monster) as a Unity component: it holds base stats from its unit
 * definition and layers buff effects on top. Buffs feed three kinds of modifier, added amounts,
 * multiplied ratios and "zero" counters, plus externally set aura values, and the stat getters
 * combine them on every read. Healing and damage run through ordered pipelines: timer buffs,
 * scene-specific scaling, defense reduction, owner redirection, HP and barrier change, per-scene
 * battle-effect accounting, popup numbers and a death check that buffs can veto. Body colour and
 * scale are rebuilt from a base value through events that modifiers hook into. A static counter
 * hands out the UniqueID that the world manager, owner links and battle-effect dictionaries key
 * on. Setup must run after Awake has attached the buff and SP managers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using LANDERA.Multi;

/// <summary>
/// 전투 유닛; 영웅, 몬스터.
/// 전투력에 영향을 주는 시스템 전반을 처리한다.
/// 버즈, 패시브, 장비, 버프... 등
/// 
/// 주의: ActionManager이 전투를 주도해서 진행한다. (CurrentActionState)
/// (1) Idle 상태이면 흩어진다.
/// (2) Normal or Skill 상태이면 일반 공격, 또는 스킬을 준비 중이거나 발동 중. 서로 몰린다.
/// (3) Trace 상태이면 적을 추적 중. 서로 몰린다.
/// 
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class BattleUnit : CollideObject {
	/// <summary>
	/// ShowHpVisual resets leftVisibleDurationSec to this many seconds every time the HP gauge is
	/// shown.
	/// </summary>
	public const float kHP_VISIBLE_DURATION_SEC = 1f;							// 얼마나 지속할 것인지 sec.

	#region 생성시에 설정되는 값들.
	[HideInInspector]
	public bool isUnbeatable = false;		// 불사.
	[HideInInspector]
	public bool isGhost = false;			// 무적인데 뒤에 감춘다.
	[HideInInspector]
	public bool isLeader = false;			// 길드 레이드. 전체 공격인지?
	
	/// <summary>
	/// Taken from the static _next_unique_id by New and Reset. GetUnit lookups, ownerUniqueID links
	/// and the battleeffects dictionaries all key on this value.
	/// </summary>
	private long	uniqueID = 0;	// 모든 BattleUnit마다 유니크함.
	public long UniqueID {
		get { return uniqueID; }
		protected set { uniqueID = value; }
	}
	// 주의: 캐라카라 리플 용 치트.
	public void SetUniqueID( long id ) { UniqueID = id; }

	/// <summary>
	/// 파티 ID.
	/// </summary>
	public string PartyID { get; set; }

	/// <summary>
	/// 생성시점에 정해지는 고정값.
	/// 파트너냐 레이드 몬스터냐 뭐냐.
	/// </summary>
	[HideInInspector]
	public bool isEnemy = true;
	
	/// <summary>
	/// 일종의 캐시 ID.
	/// 전투 매니저와 캐릭터 매니저에서 공통으로 사용한다.
	/// 전투 매니저는 이것, 캐릭터 매니저는 OwnedCharacter의 ID이다.
	/// 전투에 참여하는 유닛을 찾아내기 위해 사용한다.
	/// PlayerUnitExData / MonsterUnitExData가 가진 고유 ID와 별도이다.
	/// </summary>
	public int	UnitID = -1;
	
	// 현재 소속된 군영(병영). Number One First System.
	[SerializeField]
	protected BattleArmySide	armySide;
	/// <summary>
	/// The setter pushes the side to the FBX visual through UpdateArmySide. If the FBX does not
	/// exist yet (as in New), the side is only stored, and SetVisual applies it later.
	/// </summary>
	public BattleArmySide ArmySide {
		get{ return armySide; }
		set { armySide = value; UpdateArmySide(); }
	}
	
	public BattleArmySide OppositeArmySide {
		get { return BattleLogic.GetOppositeArmySide( ArmySide ); }
	}
	
	#region Properties that translated top and bottom
	public float ArmySideDirectionValue {
		get { return BattleLogic.GetArmySideDirectionValue( ArmySide ); }
	}
	#endregion

	#region 보상을 설정한다.
	// 소환된 Unit의 경우 이 값은 아무런 의미가 없다. 소유권을 통해 판단한다.
	public long		ownerUniqueID = -1;	// 자신에게 보상액과 경험치는 소유자에게 보상된다.
	
	/// <summary>
	/// While any reward is attached, a dead unit that is not a summon is kept alive by
	/// ShouldDestroy. AddUnique keeps the same reward from being attached twice.
	/// </summary>
	private List<BattleUnitReward> rewards = new List<BattleUnitReward>();
	public void AttachReward(BattleUnitReward r) { rewards.AddUnique(r); }
	public void RemoveReward(BattleUnitReward r) { rewards.Remove(r); }
	public void ClearRewards() { rewards.Clear(); }
	public List<BattleUnitReward> GetRewards() { return rewards.Clone(); }
	#endregion
	
	#endregion
	
	
	#region events
	/// <summary>
	/// ClearAllEvents sets every one of these to null on Dispose and on pool release.
	/// OnBeganDeadSnapshot and OnDisposed are plain delegate fields, not events, so code outside
	/// the class can assign them directly.
	/// </summary>
	public event BattleUnitDelegate OnStunBegan;
	public event BattleUnitDelegate OnStunEnded;
	public event BattleUnitDelegate OnChangedHp;
	public event VoidDelegate OnMeterChanged;
	public event BattleUnitDelegate OnBeganDead;
	public event BattleUnitDelegate OnEndedDead;
	public event FloatDelegate OnHandleDamage;
	public event BattleUnitDelegate OnRebuildBodyColor;
	public event BattleUnitDelegate OnChangedBodyColor;
	public event BattleUnitDelegate OnRebuildBodyScale;
	public event VoidDelegate OnAdvance;
	public BattleUnitDelegate OnBeganDeadSnapshot;
	#endregion

	/// <summary>
	/// Reads CharacterDefinition.keyname, so it needs a character definition to be set.
	/// </summary>
	public override string ToString() {
		return string.Format("{0}_{1}", CharacterDefinition.keyname, UniqueID);
	}

	/// <summary>
	/// HandleDamage keeps at most one BattleUnitBattleEffectModifier in this list by removing the
	/// first existing one before adding the next. AdvanceModifiers drops entries once they report
	/// isFinish.
	/// </summary>
	private List<BattleUnitModifier> modifiers = new List<BattleUnitModifier>();


	#region Prop.System

	/// <summary>
	/// Only one stun VFX exists at a time, whatever the number of stacked stuns. IsStunning depends
	/// only on stunDebuffs.Count.
	/// </summary>
	private VFXObject stunVfx;
	protected List<StunDebuff> stunDebuffs = new List<StunDebuff>();

	/// <summary>
	/// OnStunBegan fires only on the transition from zero stuns to one, because prevIsStunning is
	/// read before the add. A second overlapping stun does not fire it again. Each add replaces the
	/// stun VFX with a fresh one placed UIOverheadY above the unit and faced by
	/// ArmySideDirectionValue. If the VFX definition is missing, the stun still applies without a
	/// visual.
	/// </summary>
	public void AddStunDebuff(StunDebuff stun) {
		bool prevIsStunning = IsStunning;
		stunDebuffs.Add(stun);
		if (prevIsStunning!=IsStunning && OnStunBegan!=null) {
			OnStunBegan(this);
		}

		DisposeStunVFX();
		VFXDefinition vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_STUN");
		if (vfxdef!=null) {
			stunVfx = VFXObject.NewGlobalPositionVFX(vfxdef, ArmySideDirectionValue, new Vector2(0,UIOverheadY), gameObject.transform);
		}
	}

	/// <summary>
	/// The VFX is not destroyed here. It is flagged with shouldForceDestory so its own update
	/// removes it, and the reference is dropped so a later call does nothing to it.
	/// </summary>
	protected void DisposeStunVFX() {
		if (stunVfx!=null) {
			stunVfx.shouldForceDestory = true;
		}
		stunVfx = null;
	}

	/// <summary>
	/// OnStunEnded and the idle-face reset run only when the last stun is removed. Removing a stun
	/// that is not in the list leaves the count unchanged and fires nothing. The face reset is
	/// delayed 0.1 s through MuInterval.SetUnique. The stun VFX is disposed on every call, even
	/// when other stuns remain.
	/// </summary>
	public void RemoveStunDebuff(StunDebuff stun) {
		bool prevIsStunning = IsStunning;
		stunDebuffs.Remove(stun);
		if (prevIsStunning!=IsStunning) {
			if (OnStunEnded != null) { OnStunEnded(this); }
			MuInterval.SetUnique((n)=>{ FBXCharacter.SetIdleFace(); }, 0.1f );
		}
		DisposeStunVFX();
	}

	/// <summary>
	/// The list is copied to an array first because RemoveStunDebuff removes from stunDebuffs while
	/// the loop runs. Each removal can fire OnStunEnded once, on the last one.
	/// </summary>
	protected void ClearAllStuns() {
		StunDebuff[] stuns = stunDebuffs.ToArray();
		foreach (StunDebuff e in stuns) {
			RemoveStunDebuff(e);
		}
	}

	public bool IsStunning { get { return stunDebuffs.Count>0; } }

	/// <summary>
	/// Decided by the runtime type of UnitExData. With a null or non-player ExData the unit counts
	/// as a monster, which is the path UpdateCharacterData takes.
	/// </summary>
	public bool IsHero { get { return UnitExData is PlayerUnitExData; } }
	public bool IsMonster { get { return !IsHero; } }

	BattleUnitExData	unitExData;
	/// <summary>
	/// Assigning the stored reference again is a no-op. Otherwise the previous ExData is disposed
	/// and the result of value.Clone() is stored, so the caller's instance is not the one kept.
	/// </summary>
	public BattleUnitExData UnitExData {
		get { return unitExData; }
		set {
			if (UnitExData == value){
				return;
			}

			if(unitExData != null){
				unitExData.Dispose();
			}
			unitExData = value.Clone();
		}
	}

	public BattleUnitDefinition unitDefinition;

	protected bool isDisposed = false;
	/// <summary>
	/// dispose시에 호출된다.
	/// </summary>
	public BattleUnitDelegate OnDisposed;

	public PlayerUnitExData PlayerUnitExData	{ get { return UnitExData as PlayerUnitExData; } }
	public MonsterUnitExData MonsterUnitExData	{ get { return UnitExData as MonsterUnitExData; } }

	BattleCharacterDefinition characterDefinition;
	/// <summary>
	/// The == test against the old definition decides is_new_character. UpdateCharacterData
	/// rebuilds the FBX visual only when it differs, but it recreates the ActionManager either way.
	/// The stored definition is value.Clone().
	/// </summary>
	public BattleCharacterDefinition CharacterDefinition {
		get { return characterDefinition; }
		set {
			bool is_new_character = !(CharacterDefinition == value);
			characterDefinition = value.Clone();
			UpdateCharacterData(is_new_character);
		}
	}

	
	/// <summary>
	/// 무기. 능력.
	/// </summary>
	BattleWeaponDefinition weaponDefinition;
	/// <summary>
	/// Unlike the character definition, the weapon is stored as given. The changed flag tells
	/// SetWeapon whether to recreate the weapon sprite.
	/// </summary>
	public BattleWeaponDefinition WeaponDefinition {
		get { return weaponDefinition; }
		set {
			bool changed = !(WeaponDefinition == value);
			weaponDefinition = value; SetWeapon(changed);
		}
	}

	OwnedWeaponDefinition ownWeapon;
	public OwnedWeaponDefinition OwnWeapon {
		get { return ownWeapon; }
		set { ownWeapon = value; }
	}
	
	/// <summary>
	/// 기본 스탯.
	/// 공격력, 이속, 체력 등.
	/// </summary>
	[SerializeField]
	BattleUnitProps		baseProps;
	/// <summary>
	/// Set only by Setup(BattleUnitDefinition) from unitDefinition.BaseProps. Until then it is
	/// whatever was serialized, which is why several getters and handlers check it for null.
	/// </summary>
	public BattleUnitProps BaseProps {
		get { return baseProps; }
	}

	public float MovePerSec {
		get { return (float)BaseProps.movePerSec; }
	}
	
	float additionalAtkSpd = 0;
	/// <summary>
	/// Attack speed takes only added buffs: CalBuffRatio and CalBuffZero have no case for it.
	/// Example: base 1.2 plus 0.5 gives 1.7, which is then clamped into [cap_atkspd_lower,
	/// capAttackSpeed].
	/// </summary>
	public float PrimaryAttackPerSec {
		get {
			float val = (float)BaseProps.primaryAttackPerSec + additionalAtkSpd;
			return Mathf.Clamp(val, BattleSettingData.Shared.cap_atkspd_lower, BattleSettingData.Shared.capAttackSpeed);
		}
	}
	/// <summary>
	/// Normally the cooldown is the inverse of the rate: 2 attacks per second gives 0.5 s. Under
	/// the INVERT_SPEED world rule the rate itself is returned, so a higher attack speed gives a
	/// longer cooldown.
	/// </summary>
	public float PrimaryAttackCooltimeSec {
		get {
			if (BattleWorldManager.Shared.CurrentRule == WorldRule.INVERT_SPEED)
			{
				return PrimaryAttackPerSec;
			}

			return 1 / PrimaryAttackPerSec;
		}
	}
	
	/// <summary>
	/// Computed as (base + added) × ratio + aura, forced to 0 while a zero counter is active, then
	/// raised to a floor of base × cap_atkdmg_lower. Example: base 100, added 20, ratio 0.5 gives
	/// 60. With a floor of 0.7 it becomes 70. A zeroed attack with that floor also ends at 70,
	/// because 0 / 100 is below the floor.
	/// </summary>
	public float AttackDamage { get {
		float result =  (BaseProps.attackDamage + additionalAtkDmg)*ratioAtkDmg + auraAtkDmg;
		if (zeroAtkDmg > 0) result = 0;
		float ratio = result / BaseProps.attackDamage;
		if (ratio < BattleSettingData.Shared.cap_atkdmg_lower) {
			result = BaseProps.attackDamage * BattleSettingData.Shared.cap_atkdmg_lower;
		}
		return result;
	} }
	public float PureAtkDmg { get { return (float)BaseProps.pureAtkDmg; } }


	/// <summary>
	/// Each buffable stat follows the same pattern. The ratio starts at 1 and CalBuffRatio
	/// multiplies it. The added amount starts at 0 and CalBuffAddition sums into it. The zero
	/// counter is raised by CalBuffZero. Aura values are public, set from outside and cleared by
	/// ResetAura.
	/// </summary>
	float	ratioAtkDmg = 1;
	float	additionalAtkDmg = 0;
	[HideInInspector]
	public float	auraAtkDmg = 0;
	
	float		ratioNormalPenetrate	= 1;
	float		additionalNormalPenetrate = 0;

	/// <summary>
	/// 방어구 관통력.
	/// </summary>
	public float NormalPenetrate { get { return zeroNormalPenetrate > 0 ? 0 : ((BaseProps.normalPenetrate + additionalNormalPenetrate)*ratioNormalPenetrate + auraPenentrateDef); } }

	
	float		ratioMagicPenetrate	= 1;
	float		additionalMagicPenetrate = 0;

	/// <summary>
	/// 방어구 관통력.
	/// </summary>
	public float MagicPenetrate { get { return zeroMagicPenetrate > 0 ? 0 : ((BaseProps.magicPenetrate + additionalMagicPenetrate)*ratioMagicPenetrate + auraPenentrateRst); } }


	/// <summary>
	/// 방어력.
	/// </summary>
	float ratioDef = 1;
	float additionalDef = 0;
	
	[HideInInspector]
	public float auraDef = 0;
	
	/// <summary>
	/// Example: base 100, added 20, ratio 1.5, aura 10 gives (120 × 1.5) + 10 = 190. Any active
	/// DEFENSE zero counter returns 0, aura included.
	/// </summary>
	public float Defense { get { return zeroDef > 0 ? 0 : ((BaseProps.defense + additionalDef)*ratioDef + auraDef); } }

	public float PureDefense { get { return (float)BaseProps.pureDefense; } }


	/// <summary>
	/// 마법 방어력(저항력).
	/// </summary>
	float ratioRst = 1;
	float additionalRst = 0;
	
	[HideInInspector]
	public float auraRst = 0;
	
	public float Resist { get { return zeroRst > 0 ? 0 : ((BaseProps.resist + additionalRst)*ratioRst + auraRst); } }

	public float PureResist { get { return (float)BaseProps.pureResist; } }


	/// <summary>
	/// 치명타율.
	/// </summary>
	float ratioCritRate = 1;
	float additionalCritRate = 0;
	
	[HideInInspector]
	public float auraCritProb = 0;
	
	public float CriticalRate { get { return zeroCritRate > 0 ? 0 : ((BaseProps.criticalRate + additionalCritRate)*ratioCritRate + auraCritProb); } }

	
	/// <summary>
	/// 치명타 강도.
	/// </summary>
	float ratioCritPower = 1;
	float additionalCritPower = 0;
	
	[HideInInspector]
	public float auraCritDmg = 0;
	
	public float CriticalPower { get { return zeroCritPower > 0 ? 0 : ((BaseProps.criticalPower + additionalCritPower)*ratioCritPower + auraCritDmg); } }
	
	
	/// <summary>
	/// 피흡 강도.
	/// </summary>
	float ratioVamp = 1;
	float additionalVamp = 0;
	
	[HideInInspector]
	public float auraVamp = 0;
	
	public float VampRate { get { return zeroVamp > 0 ? 0 : ((BaseProps.vampRate + additionalVamp)*ratioVamp + auraVamp); } }

	// for debugdialog.
	public void CalBuffAddition(BuffPropType type, float val) {
		// The value is signed and simply added. Nothing in this class resets the additional*
		// fields (not Reset, not pool release), so a buff's contribution goes away only through
		// another call with the opposite value. Types without a case are ignored.
		switch (type) {
		case BuffPropType.ATTACK_DAMAGE: additionalAtkDmg += val; break;
		case BuffPropType.ATTACK_PER_SEC: additionalAtkSpd += val; break;
		case BuffPropType.NORMAL_PENETRATE: additionalNormalPenetrate += val; break;
		case BuffPropType.MAGIC_PENETRATE: additionalMagicPenetrate += val; break;
		case BuffPropType.DEFENSE: additionalDef += val; break;
		case BuffPropType.RESIST: additionalRst += val; break;
		case BuffPropType.CRITICAL_RATE: additionalCritRate += val; break;
		case BuffPropType.CRITICAL_POWER: additionalCritPower += val; break;
		case BuffPropType.VAMP_RATE: additionalVamp += val; break;
		case BuffPropType.HEAL_AMOUNT: additionalHealAmount += val; break;
		case BuffPropType.RESILIENCE: additionalResilience += val; break;
		case BuffPropType.DODGE: additionalDodge += val; break;
		case BuffPropType.HIT_RATE: additionalHitRate += val; break;
		case BuffPropType.RESIST_KNOCKBACK: additionalResistKnockback += val; break;
		case BuffPropType.RESIST_DEBUFF: additionalResistDebuff += val; break;
		case BuffPropType.RESIST_STUN: additionalResistStun += val; break;
		case BuffPropType.INTERRUPT_BUFF: additionalInterruptBuff += val; break;
		case BuffPropType.MOTION_SPEED: additionalMotionSpeed += val; break;
		}
		return;
	}

	int zeroAtkDmg = 0;
	int zeroNormalPenetrate = 0;
	int zeroMagicPenetrate = 0;
	int zeroDef = 0;
	int zeroRst = 0;
	int zeroCritRate = 0;
	int zeroCritPower = 0;
	int zeroVamp = 0;
	int zeroHealAmount = 0;
	int zeroResilience = 0;
	int zeroDodge = 0;
	int zeroHitRate = 0;
	/// <summary>
	/// A counter rather than a flag, so overlapping zeroing buffs can each add 1 and later subtract
	/// 1. The stat stays at 0 while the sum is above 0. Attack speed, the resistances, interrupt
	/// and motion speed have no counter here and are ignored.
	/// </summary>
	public void CalBuffZero(BuffPropType type, int val) {
		switch (type) {
		case BuffPropType.ATTACK_DAMAGE: zeroAtkDmg += val; break;
		case BuffPropType.NORMAL_PENETRATE: zeroNormalPenetrate += val; break;
		case BuffPropType.MAGIC_PENETRATE: zeroMagicPenetrate += val; break;
		case BuffPropType.DEFENSE: zeroDef += val; break;
		case BuffPropType.RESIST: zeroRst += val; break;
		case BuffPropType.CRITICAL_RATE: zeroCritRate += val; break;
		case BuffPropType.CRITICAL_POWER: zeroCritPower += val; break;
		case BuffPropType.VAMP_RATE: zeroVamp += val; break;
		case BuffPropType.HEAL_AMOUNT: zeroHealAmount += val; break;
		case BuffPropType.RESILIENCE: zeroResilience += val; break;
		case BuffPropType.DODGE: zeroDodge += val; break;
		case BuffPropType.HIT_RATE: zeroHitRate += val; break;
		}
		return;
	}

	/// <summary>
	/// Ratios multiply and are floored at 0.01 after each step, so a stat can never be scaled fully
	/// to 0 this way. Because of the floor, a multiply below 0.01 is not undone exactly by its
	/// inverse: 1 × 0.005 becomes 0.01, and ×200 then gives 2 rather than 1.
	/// </summary>
	public void CalBuffRatio(BuffPropType type, float val) {
		switch (type) {
		case BuffPropType.ATTACK_DAMAGE: ratioAtkDmg *= val; ratioAtkDmg = Mathf.Max(0.01f, ratioAtkDmg); break;
		case BuffPropType.NORMAL_PENETRATE: ratioNormalPenetrate *= val; ratioNormalPenetrate = Mathf.Max(0.01f, ratioNormalPenetrate); break;
		case BuffPropType.MAGIC_PENETRATE: ratioMagicPenetrate *= val; ratioMagicPenetrate = Mathf.Max(0.01f, ratioMagicPenetrate); break;
		case BuffPropType.DEFENSE: ratioDef *= val; ratioDef = Mathf.Max(0.01f, ratioDef); break;
		case BuffPropType.RESIST: ratioRst *= val; ratioRst = Mathf.Max(0.01f, ratioRst); break;
		case BuffPropType.CRITICAL_RATE: ratioCritRate *= val; ratioCritRate = Mathf.Max(0.01f, ratioCritRate); break;
		case BuffPropType.CRITICAL_POWER: ratioCritPower *= val; ratioCritPower = Mathf.Max(0.01f, ratioCritPower); break;
		case BuffPropType.VAMP_RATE: ratioVamp *= val; ratioVamp = Mathf.Max(0.01f, ratioVamp); break;
		case BuffPropType.HEAL_AMOUNT: ratioHealAmount *= val; ratioHealAmount = Mathf.Max(0.01f, ratioHealAmount); break;
		case BuffPropType.RESILIENCE: ratioResilience *= val; ratioResilience = Mathf.Max(0.01f, ratioResilience); break;
		case BuffPropType.DODGE: ratioDodge *= val; ratioDodge = Mathf.Max(0.01f, ratioDodge); break;
		case BuffPropType.HIT_RATE: ratioHitRate *= val; ratioHitRate = Mathf.Max(0.01f, ratioHitRate); break;
		case BuffPropType.RESIST_KNOCKBACK: ratioResistKnockback *= val; ratioResistKnockback = Mathf.Max(0.01f, ratioResistKnockback); break;
		case BuffPropType.RESIST_DEBUFF: ratioResistDebuff *= val; ratioResistDebuff = Mathf.Max(0.01f, ratioResistDebuff); break;
		case BuffPropType.RESIST_STUN: ratioResistStun *= val; ratioResistStun = Mathf.Max(0.01f, ratioResistStun); break;
		case BuffPropType.INTERRUPT_BUFF: ratioInterruptBuff *= val; ratioInterruptBuff = Mathf.Max(0.01f, ratioInterruptBuff); break;
		case BuffPropType.MOTION_SPEED: ratioMotionSpeed *= val; ratioMotionSpeed = Mathf.Max(0.01f, ratioMotionSpeed); break;
		}
	}

	float ratioHealAmount = 1;
	float additionalHealAmount = 0;
	/// <summary>
	/// No aura term. HandleHeal uses this as a bonus on top of 1, so 0.25 heals 125% of the
	/// incoming amount.
	/// </summary>
	public float HealAmount { get { return zeroHealAmount > 0 ? 0 : ((BaseProps.healAmount + additionalHealAmount)*ratioHealAmount); } }

	float ratioResilience = 1;
	float additionalResilience = 0;
	/// <summary>
	/// Same added/ratio/zero pattern as the other stats, without an aura term.
	/// </summary>
	public float Resilience { get { return zeroResilience > 0 ? 0 : ((BaseProps.resilience + additionalResilience)*ratioResilience); } }

	float ratioDodge = 1;
	float additionalDodge = 0;
	[HideInInspector]
	public float auraDodge = 0;
	/// <summary>
	/// Only dodge is capped from above, at cap_dodge, and the cap applies after the aura is added.
	/// Example: base 0.3, ratio 1, aura 0.4 gives 0.7, reduced to cap_dodge if that is lower.
	/// </summary>
	public float Dodge { get { return zeroDodge > 0 ? 0 : Mathf.Min((BaseProps.dodge + additionalDodge) * ratioDodge + auraDodge, BattleSettingData.Shared.cap_dodge); } }

	float ratioHitRate = 1;
	float additionalHitRate = 0;
	[HideInInspector]
	public float auraHitRate = 0;
	public float HitRate { get { return zeroHitRate > 0 ? 0 : ((BaseProps.hitRate + additionalHitRate)*ratioHitRate + auraHitRate); } }

	/// <summary>
	/// auraMaxHP is copied into auraPrevMaxHp before it is zeroed, so UpdateMaxHPAura can compare
	/// the newly computed aura with the previous one. The expected order is ResetAura, then the
	/// aura fields are refilled from outside, then UpdateMaxHPAura.
	/// </summary>
	public void ResetAura() {
		auraAtkDmg = 0; auraPrevMaxHp = auraMaxHP; auraMaxHP = 0; auraDef = 0; auraRst = 0; auraPenentrateDef = 0; auraPenentrateRst = 0;
		auraCritProb = 0; auraCritDmg = 0; auraDodge = 0; auraHitRate = 0; auraVamp = 0;
	}

	[HideInInspector]
	public float auraPrevMaxHp = 0;
	[HideInInspector]
	public float auraMaxHP = 0;
	[HideInInspector]
	public float auraPenentrateDef = 0;
	[HideInInspector]
	public float auraPenentrateRst = 0;

	/// <summary>
	/// The property clamps at 0, but the public field _hpExtend can be written directly and bypass
	/// the clamp. MaxHP reads the property.
	/// </summary>
	public float _hpExtend;
	public float HPExtend
	{
		get { return _hpExtend; }
		set { _hpExtend = Mathf.Max(0, value); }
	}

	/// <summary>
	/// Absorbs damage inside the CurrentHp setter before real HP is touched. Healing never refills
	/// it.
	/// </summary>
	public float barrier = 0;
	/// <summary>
	/// A larger max HP aura also raises current HP by the difference. A smaller one only clamps HP
	/// down to the new maximum. Example: aura going from 0 to 200 at HP 500 gives 700. Aura going
	/// from 200 to 0 with HP 900 against a max of 800 gives 800.
	/// </summary>
	public void UpdateMaxHPAura() {
		if (CurrentHp > MaxHP)
		{
			CurrentHp = MaxHP;
		}
		else if (auraMaxHP > auraPrevMaxHp)
		{
			CurrentHp = CurrentHp + auraMaxHP - auraPrevMaxHp;
		}
	}

	/// <summary>
	/// Base max HP plus aura plus extension. Setup records this sum into BaseProps.pureMaxHP at
	/// full health.
	/// </summary>
	public float MaxHP { get { return (float)BaseProps.maxHp + auraMaxHP + HPExtend; } }
	public float PureMaxHP { get { return (float)BaseProps.pureMaxHP; } }

	/// <summary>
	/// 10000 or more is shown in thousands with no decimals and a K, so 23400 shows as 23K. 9999 is
	/// shown in full.
	/// </summary>
	public string MaxHPString { get {
		int hp = (int)MaxHP;
		
		if (hp >= 10000f)
		{
			return string.Format("{0:0}K", hp / 1000f);
		}
		
		return hp.ToString();
	} }

	float		currentHp;	// NEVER USE THIS!! UNDER SCORE!!!
	/// <summary>
	/// Any higher value is a heal and goes straight to HP, ignoring the barrier. Any lower or equal
	/// value is treated as damage of (current − value), taken from the barrier first. Example: HP
	/// 500, barrier 100, set to 350 (150 damage) leaves the barrier at −50 and HP at 450, and the
	/// barrier buff is removed. While the barrier absorbs the whole hit, HP does not change. This
	/// is why ForceKill zeroes the barrier before setting HP to 0. OnChangedHp and the gauge update
	/// run on every assignment.
	/// </summary>
	public float CurrentHp {
		get { return currentHp; } // 현재 체력. 전투중에 갱신된다.
		set {
			if (value > currentHp) {
				currentHp = value; // 회복. 보호막 상관없이 실체력 회복
			}
			else { // 피해
				float diff = currentHp - value;

				if (barrier > 0) { // 뎀지를 보호막에 먼저 적용
					barrier -= diff;

					if (barrier < 0) {
						currentHp += barrier;
						BuffManager.RemoveBuff("BARRIER_BUFF");
					}
				}
				else { // 실체력에 뎀지 적용
					currentHp = value;
				}

				if(currentHp < 0)
				{
					currentHp = 0;
				}
			}

			if (OnChangedHp!=null) { OnChangedHp(this); }
			
			UpdateHpVisual();
		}
	}
	/// <summary>
	/// Floors the HP but shows 1 for any value between 0 and 1. The UI therefore never shows 0 for
	/// a unit that still has HP, for example 0.4 shows as 1. This matches ShouldDie, which treats
	/// HP below 1 as dying.
	/// </summary>
	public int CurrentHpInt { get {
		int hp = Mathf.FloorToInt(CurrentHp);
		if (hp == 0 && CurrentHp > 0) {
			hp = 1;
		}
		return hp;
	} }

	public string CurrentHPString { get {
		int hp = CurrentHpInt;

		if (hp >= 10000f)
		{
			return string.Format("{0:0}K", hp / 1000f);
		}

		return hp.ToString();
	} }
	
	/// <summary>
	/// 액션 범위
	/// 스킬이나 대미지 계산 등에 사용.
	/// </summary>
	public float ActionRange {
		// Class range plus weapon range, times 80, times the horizontal body scale. Example: 1.5 +
		// 0.5 = 2, giving 160 at scale 1 or 240 at scale 1.5. The same factor 80 converts data
		// values elsewhere in this class: collider width, CombatDistance and the /80f distance in
		// HandleDamage.
		get { return (CharacterDefinition.battleClass.attackRange + WeaponDefinition.range) * 80 * BodyFinalScale.x; }
	}
	
	// HP Visual(GUI)을 표현할 지점.
	// 추후에 유닛별 offset data가 필요할수도 있고...
	public float UIHpOffsetY {
		// Example: a uiHpOffsetY of 0.2 places the gauge at 120. heightHP and SetupUI both build
		// on this value.
		get{ return 100 + CharacterDefinition.uiHpOffsetY * 100; }
	}

	// 캐릭터 이름, 별등급
	public float UIOverheadY {
		get{ return 100 + CharacterDefinition.uiOverhead * 100; }
	}

	float damageMeters;
	/// <summary>
	/// HandleDamage adds the damage a unit deals here, credited to the owner for summons.
	/// HandleHeal adds to HealMeters the same way. OnMeterChanged fires on every assignment.
	/// </summary>
	public float DamageMeters {
		get { return damageMeters; }
		set {
			damageMeters = value;
			if (OnMeterChanged != null) { OnMeterChanged(); }
		}
	}

	float healMeters;
	public float HealMeters {
		get { return healMeters; }
		set {
			healMeters = value;
			if (OnMeterChanged != null) { OnMeterChanged(); }
		}
	}

	/// <summary>
	/// damagedNormal and damagedMagic are summed by HandleDamage after all reductions, per damage
	/// type.
	/// </summary>
	public float damagedMagic;
	public float damagedNormal;
	public int hittedCountMagic;
	public int hittedCountNormal;

	/// <summary>
	/// These four return 0 until both BuffManager and BaseProps exist, so they can be read before
	/// Awake and Setup have run. They have no zero counter and no aura.
	/// </summary>
	public float ResistKnockback { get { return BuffManager==null || BaseProps==null ? 0 : ((BaseProps.resistKnockback + additionalResistKnockback) * ratioResistKnockback); } }
	public float ResistDebuff { get { return BuffManager==null || BaseProps==null ? 0 : ((BaseProps.resistDebuff + additionalResistDebuff) * ratioResistDebuff); } }
	public float ResistStun { get { return BuffManager==null || BaseProps==null ? 0 : ((BaseProps.resistStun + additionalResistStun) * ratioResistStun); } }
	public float InterruptBuff { get { return BuffManager==null || BaseProps==null ? 0 : ((BaseProps.interruptBuff + additionalInterruptBuff) * ratioInterruptBuff); } }
	float ratioResistKnockback = 1;
	float additionalResistKnockback = 0;
	float ratioResistDebuff = 1;
	float additionalResistDebuff = 0;
	float ratioResistStun = 1;
	float additionalResistStun = 0;
	float ratioInterruptBuff = 1;
	float additionalInterruptBuff = 0;
	/// <summary>
	/// Base plus added, times ratio. Under the URF world rule the result is also multiplied by the
	/// rule's motionValue: for every unit, only the player side, or only the foe side, depending on
	/// the rule's target. Example: 1.0 with motionValue 1.5 on an ALL target gives 1.5.
	/// </summary>
	public float MotionSpeed
		{
			get {
				float result = ((float)BaseProps.motionSpeed + additionalMotionSpeed) * ratioMotionSpeed;
				if (BattleWorldManager.Shared.CurrentRule == WorldRule.URF) {
					switch (BattleWorldManager.Shared.wrHandlerDefinition.target) {
					case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALL:
						result *= BattleWorldManager.Shared.wrHandlerDefinition.motionValue;
						break;
					case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY:
						if (ArmySide == BattleWorldManager.Shared.PlayerSide) {
							result *= BattleWorldManager.Shared.wrHandlerDefinition.motionValue;
						}
						break;
					case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY:
						if (ArmySide == BattleWorldManager.Shared.PlayerFoeSide) {
							result *= BattleWorldManager.Shared.wrHandlerDefinition.motionValue;
						}
						break;
					}
				}
				return result;
			}
		}
	/// <summary>
	/// The inverse of MotionSpeed, so a motion speed of 2 gives 0.5.
	/// </summary>
	public float MotionSpeedPerSec { get { return 1f / MotionSpeed; } }
	float ratioMotionSpeed = 1;
	float additionalMotionSpeed = 0;
	/// <summary>
	/// Returns a neutral 1 before Setup has provided BaseProps, where MotionSpeed would otherwise
	/// read a null BaseProps.
	/// </summary>
	public float GetSaftyMotionSpeed () {
		if (BaseProps == null) {
			return 1f;
		}

		return MotionSpeed;
	}

	#endregion

	/// <summary>
	/// A new BattleUnitStateSnapshot is built from this unit at the moment of the call.
	/// </summary>
	public BattleUnitStateSnapshot GetCurrentStateSnapshot() {
		return new BattleUnitStateSnapshot(this);
	}
	
	/// <summary>
	/// Order: HEAL_TIMER buffs (plain heals only, not vampirism), scene scaling, the HealAmount
	/// bonus, a clamp to missing HP, meter credit, then the HP change and scene accounting, then
	/// the popup. Example: 100 in PVP with damage_revise 0.8 gives 80. HealAmount 0.25 gives 100.
	/// With 60 HP missing the actual amount is 60. At full HP nothing happens at all: no timers
	/// after the clamp, no meters, no popup. Timer buffs with activeTime −1 never run out; others
	/// count down and are removed at 0.
	/// </summary>
	public virtual void HandleHeal(long actor_uid, float heal_amount, HealType healtype = HealType.HEAL) {
		if ( ! IsAlive ) {
			return;
		}

		if (BuffManager==null) return;
		if (BaseProps==null) return;

		if (healtype == HealType.HEAL) {
			var healTimers = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.HEAL_TIMER);
			if (healTimers.Count>0)
			{
				foreach(HealTimerBuff e in healTimers){
					if (!e.GetIsActable()) continue;
					PassiveSkillHandler.InvokeOtherAddstate(e.stringValue, this, null, 1, -1L, false, 0f, 0f);

					if (e.activeTime != -1) {
						e.activeTime--;
						if (e.activeTime == 0) {
							BuffManager.RemoveBuff(e.uniqueID);
						}
					}
				}
			}
		}

		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP 
		    || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
		{
			heal_amount *= BattleSettingData.Shared.damage_revise;
		}
		else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
		{
			heal_amount *= BattleSettingData.Shared.tw_damage_revise;
		}

		heal_amount *= (1.0f + HealAmount);

		float actual_amount = Mathf.Min(heal_amount, MaxHP-CurrentHp);
		if (actual_amount<=0) {
			return;
		}
		
		// A summon's heal is credited to its owner's HealMeters. If the owner is no longer in the
		// world, the method returns before the heal is applied at all.
		BattleUnit actor = BattleWorldManager.Shared.GetUnit(actor_uid);
		if (actor != null) {
			if (actor.ownerUniqueID != -1) {
				actor_uid = actor.ownerUniqueID;
				actor = BattleWorldManager.Shared.GetUnit(actor_uid);
				if (actor == null) {
					return;
				}
			}
			
			actor.HealMeters += actual_amount;
		}


		// In multiplayer play, raid friends, RPvP enemies and TW enemies (plus the TW enemy
		// guardian) skip the local HP change and accounting. For these units only the popup is
		// shown.
		bool isSelfHealAll = false;
		if (BattleWorldManager.CurrentSceneType == SceneType.RAID && MultiManager.MultiState == EMULTI_STATE.PLAYING)
		{
			foreach (BattleUnit u in RaidContext.Shared.GetFriends())
			{
				if (UniqueID == u.UniqueID)
				{
					isSelfHealAll = true;
					break;
				}
			}
		}
		else if (BattleWorldManager.CurrentSceneType == SceneType.RPvP && MultiManager.MultiState == EMULTI_STATE.PLAYING)
		{
			foreach (BattleUnit u in RPvPContext.Shared.GetEnemies())
			{
				if (UniqueID == u.UniqueID)
				{
					isSelfHealAll = true;
					break;
				}
			}
		}
		else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW && MultiManager.MultiState == EMULTI_STATE.PLAYING)
		{
			foreach (BattleUnit u in TWContext.Shared.GetEnemies())
			{
				if (UniqueID == u.UniqueID || UniqueID == TWContext.Shared.enemyGuardian.UniqueID)
				{
					isSelfHealAll = true;
					break;
				}
			}
		}

		if (!isSelfHealAll)
		{
			// Applies heal_amount, not actual_amount, but the clamp to MaxHP makes the result the
			// same as adding actual_amount.
			CurrentHp = Mathf.Min(MaxHP, CurrentHp+heal_amount);

			// Raid battleeffects hold three floats per unit: [0] damage taken, as filled by
			// HandleDamage, [1] heal received, and [2] heal received from an actor that is not one
			// of RaidContext's friends. The non-friend case also adds to myHealAmount; a friend's
			// heal adds to anotherHealAmount. Foe-side units are not recorded.
			if (BattleWorldManager.CurrentSceneType == SceneType.RAID && ArmySide != RaidWorldManager.Shared.PlayerFoeSide)
			{
				if (RaidWorldManager.Shared.battleeffects.ContainsKey(UniqueID)) {
					RaidWorldManager.Shared.battleeffects[UniqueID][1] += actual_amount;
				} else {
					RaidWorldManager.Shared.battleeffects.Add(UniqueID, new float[3] {0f, actual_amount, 0f});
				}
				
				bool mySlot = false;
				foreach (BattleUnit u in RaidContext.Shared.GetFriends())
				{
					if (actor_uid == u.UniqueID)
					{
						mySlot = true;
						break;
					}
				}

				if (!mySlot)
				{
					if (RaidWorldManager.Shared.battleeffects.ContainsKey(UniqueID))
					{
						RaidWorldManager.Shared.battleeffects[UniqueID][2] += actual_amount;
					}
					else
					{
						RaidWorldManager.Shared.battleeffects.Add(UniqueID, new float[3] {0f, 0f, actual_amount});
					}
					
					MultiManager.Datas.myHealAmount += actual_amount;
				}
				else
				{
					MultiManager.Datas.anotherHealAmount += actual_amount;
				}
			}
			
			// RPvP records the heal in slot [1]. Player-side heals add to myHealAmount. Foe-side
			// heals add to anotherHealAmount only when not in the multiplayer PLAYING state.
			if (BattleWorldManager.CurrentSceneType == SceneType.RPvP)
			{
				if (RPvPWorldManager.Shared.battleeffects.ContainsKey(UniqueID))
				{
					RPvPWorldManager.Shared.battleeffects[UniqueID][1] += actual_amount;
				}
				else
				{
					RPvPWorldManager.Shared.battleeffects.Add(UniqueID, new float[3] {0f, actual_amount, 0f});
				}
				
				if (ArmySide == BattleWorldManager.Shared.PlayerSide)
				{
					MultiManager.Datas.myHealAmount += actual_amount;
				}

				if (MultiManager.MultiState != EMULTI_STATE.PLAYING && ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
				{
					MultiManager.Datas.anotherHealAmount += actual_amount;
				}
			}
			
			// TW entries hold two floats, [0] damage and [1] heal, unlike the three used by raid
			// and RPvP.
			if (BattleWorldManager.CurrentSceneType == SceneType.TW)
			{
				if (TWWorldManager.Shared.battleeffects.ContainsKey(UniqueID))
				{
					TWWorldManager.Shared.battleeffects[UniqueID][1] += actual_amount;
				}
				else
				{
					TWWorldManager.Shared.battleeffects.Add(UniqueID, new float[2] {0f, actual_amount});
				}
			}
		}
		
		#region fx
		// 전투 이펙트
		BattleEffectNumericPrinter fx = BattleEffectNumericPrinter.pool.New();
		// When the printer pool returns nothing, the heal has already been applied and only the
		// popup is skipped.
		if (fx == null) {
			return;
		}
		
		// The font differs by side and the colour is the same green for both.
		if (ArmySide == BattleWorldManager.Shared.PlayerSide)
		{
			fx.SetNumber("ui_ingame_damage01txt", (int)actual_amount, BattleEffectNumericPrinter.AlignMethod.CENTER, KyUtil.FromRGBA255(93, 233, 0, 255));
		}
		else
		{
			fx.SetNumber("ui_ingame_damage02txt", (int)actual_amount, BattleEffectNumericPrinter.AlignMethod.CENTER, KyUtil.FromRGBA255(93, 233, 0, 255));
		}
		
		// The heal number sits at a fixed height of −102, independent of the unit's height and of
		// the damage stacking slots.
		fx.Position = new Vector2(PosX, -102);
		// duration 1 sec, busy_time 0.7 sec
		fx.ShowScaleMoveTopAlphaFadeHeal(fx.Position + new Vector2(0, 50), 1, 0.7f, 0);
		
		#endregion
	}

	/// <summary>
	/// Adds the raw amount capped at MaxHP, with no buffs, scene scaling, meters, accounting or
	/// popup. The barrier is unaffected because the setter treats an increase as a pure heal.
	/// </summary>
	public virtual void HandleHealRaid(float heal_amount, float hp)
	{
		if ( ! IsAlive ) {
			return;
		}

		CurrentHp = Mathf.Min(MaxHP, CurrentHp+heal_amount);
	}
	
	/// <summary>
	/// Every HP change passes through here, so each hit or heal re-shows the gauge and refreshes
	/// its visible duration. Dead units keep their gauge as it was.
	/// </summary>
	public void UpdateHpVisual() {
		if ( ! IsAlive ) {
			return;
		}
		
		if (HpGuage!=null) {
			//////////////////////////////////
			// HP GUI
			HpGuage.Value = CurrentHp / MaxHP;
			ShowHpVisual();
		}
	}
	
	protected void AdvanceHpVisual(float dt_sec) {
	}
	/// <summary>
	/// Restarts the visibility countdown at kHP_VISIBLE_DURATION_SEC and makes the gauge visible.
	/// </summary>
	public void ShowHpVisual() { 
		if (HpGuage==null) {
			return;
		}
		
		leftVisibleDurationSec = kHP_VISIBLE_DURATION_SEC;
		tk2dUtill.SetVisible(HpGuage.gameObject, true);
	}
	protected void HideHpVisual() {
		if (HpGuage==null) {
			return;
		}
		
		tk2dUtill.SetVisible(HpGuage.gameObject, false);
	}
	protected float leftVisibleDurationSec = 0;
	
	/// <summary>
	/// 통상 HP 깎일 때.
	/// </summary>
	public virtual void HandleDamage(long attacker_uid, float damage_amount, bool isCritical = false,
			DamageType damageType = DamageType.NORMAL, SkillInvokeType invokeType = SkillInvokeType.UNKNOWN,
			float penetration = 0, float additiveVamp = 0f
	) {
		// These early returns leave no trace: no tint, no meters, no events. Beyond them the steps
		// run in a fixed order: on-hit timer buffs, defense-ignore buffs, scene scaling, defense
		// or resist reduction with a tint modifier, redirection to the owner, flat and buff
		// reductions, soul-bound reduction, a clamp at 0, the HP change and accounting,
		// meters/vamp/thorns, counter skills and the popup, and finally the death check.
		if ( ! IsAlive ) {
			return;
		}

		if (BuffManager==null) return;
		if (BaseProps==null) return;

		if (damage_amount <= 0) {
			return;
		}

		if(isUnbeatable){
			return;
		}

		// The attacker can be null, for example when it has already been removed from the world.
		// Every later use checks for that.
		BattleUnit attacker = BattleWorldManager.Shared.GetUnit(attacker_uid); // 데미지 준 사람
		
		// A timer is skipped when it is not actable, when it wants only ranged hits and this is
		// not one, or when its crit flag does not match (unless isAll is set). With range keys,
		// the distance between the two fronts is divided by 80 and compared with effectRatio:
		// fronts 200 apart give 2.5, so an effectRatio of 3 selects inRange. isOwner applies the
		// state to the attacker. Without an attacker the key becomes null and the charge is not
		// spent.
		var atkTimers = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.ATK_TIMER);
		if (atkTimers.Count>0)
		{
			foreach(AttackTimerBuff e in atkTimers)
			{
				if (!e.GetIsActable()) continue;
				if (e.isRangedFoe && invokeType != SkillInvokeType.RANGED_FOE){ continue; }
				if (!e.isAll && e.isCrit != isCritical) continue;

				string stateKey = e.stringValue;
				if (!string.IsNullOrEmpty(e.inRange) || !string.IsNullOrEmpty(e.outRange))
				{
					if (attacker != null)
					{
						float distance = Mathf.Abs(FrontPosX - attacker.FrontPosX) / 80f;
						if (distance < e.effectRatio) { stateKey = e.inRange; }
						else { stateKey = e.outRange; }
					}
				}

				if (!e.isOwner)
				{
					PassiveSkillHandler.InvokeOtherAddstate(stateKey, this);
				}
				else if (attacker != null)
				{
					PassiveSkillHandler.InvokeOtherAddstate(stateKey, attacker);
				}
				else
				{
					stateKey = null;
				}

				if(e.activeTime != -1)
				{
					if (string.IsNullOrEmpty(stateKey))
					{
						continue;
					}

					e.activeTime--;
					if(e.activeTime == 0){
						BuffManager.RemoveBuff(e.uniqueID);
					}
				}
			}
		}

		// Fires on every hit with no charge count: stringValue for critical hits, elseStringValue
		// otherwise.
		var criticalTimers = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CRITICAL_TIMER);
		if (criticalTimers.Count>0)
		{
			foreach(CriticalTimer e in criticalTimers){
				if (!e.GetIsActable()) continue;

				if (isCritical) {
					PassiveSkillHandler.InvokeOtherAddstate(e.stringValue, this);
				}
				else {
					PassiveSkillHandler.InvokeOtherAddstate(e.elseStringValue, this);
				}
			}
		}
		
		// Each matching buff is used up on the first hit of its type, adding a share of this
		// unit's own Defense or Resist to the penetration. Example: Defense 200 with effectRatio
		// 0.5 adds 100. A buff for the other damage type stays.
		var ignDebuffs = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.IGNORE_DEBUFF);
		if (ignDebuffs.Count>0)
		{
			foreach(IgnoreDebuff e in ignDebuffs){
				if (e.valueTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def && damageType == DamageType.NORMAL)
				{
					penetration += Defense * e.effectRatio;
					BuffManager.RemoveBuff(e.uniqueID);
				}
				else if (e.valueTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst && damageType == DamageType.MAGIC)
				{
					penetration += Resist * e.effectRatio;
					BuffManager.RemoveBuff(e.uniqueID);
				}
			}
		}

		// PVP and RPvP scale damage by both damage_revise and damage_revise_time; TW uses only
		// tw_damage_revise. This happens before defense, so the scaled amount is also the
		// reference for the resisted-hit ratio tests below.
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP 
		    || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP) {
			damage_amount *= BattleSettingData.Shared.damage_revise * BattleSettingData.Shared.damage_revise_time;
		}
		else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
		{
			damage_amount *= BattleSettingData.Shared.tw_damage_revise;
		}

		// TRUE, TRUEONLY, THORNS and any other type fall to the default case and skip defense
		// reduction entirely.
		float actual_amount = damage_amount;
		switch (damageType) {
		case DamageType.MAGIC:
			// A hit reduced to resist_ratio of its size or less gets a translucent cyan tint, any
			// other hit a plain effect modifier. The first existing effect modifier is removed
			// first, so at most one tint is active. Every magic hit also adds 1 to each
			// MAGIC_COUNT buff.
			actual_amount = BattleLogic.GetReducedDamage(Resist, penetration, damage_amount);
			BattleUnitBattleEffectModifier magicFx = new BattleUnitBattleEffectModifier();
			if (actual_amount/damage_amount <= BattleSettingData.Shared.resist_ratio) {
				magicFx.Color = KyUtil.FromRGBA255(0, 255, 255, 150);
			}
			foreach (BattleUnitModifier e in modifiers) {
				if (e.GetType() == typeof(BattleUnitBattleEffectModifier)) {
					RemoveModifier(e);
					break;
				}
			}
			AddModifier(magicFx);
			
			var magicCount = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.MAGIC_COUNT);
			if (magicCount.Count>0) {
				foreach (MagicCountBuff e in magicCount) {
					if (e == null) {
						continue;
					}
					e.Count += 1;
				}
			}
			break;
		case DamageType.NORMAL:
			// Mirrors the magic case against Defense, with a red tint and NORMAL_COUNT buffs.
			actual_amount = BattleLogic.GetReducedDamage(Defense, penetration, damage_amount);
			BattleUnitBattleEffectModifier normalFx = new BattleUnitBattleEffectModifier();
			if (actual_amount/damage_amount <= BattleSettingData.Shared.resist_ratio) {
				normalFx.Color = KyUtil.FromRGBA255(255, 0, 0, 150);
			}
			foreach (BattleUnitModifier e in modifiers) {
				if (e.GetType() == typeof(BattleUnitBattleEffectModifier)) {
					RemoveModifier(e);
					break;
				}
			}
			AddModifier(normalFx);
			
			var normalCount = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.NORMAL_COUNT);
			if (normalCount.Count>0) {
				foreach (NormalCountBuff e in normalCount) {
					if (e == null) {
						continue;
					}
					e.Count += 1;
				}
			}
			break;
		// Still replaces the previous effect modifier, with an uncoloured one.
		default:
			BattleUnitBattleEffectModifier defaultFx = new BattleUnitBattleEffectModifier();
			foreach (BattleUnitModifier e in modifiers) {
				if (e.GetType() == typeof(BattleUnitBattleEffectModifier)) {
					RemoveModifier(e);
					break;
				}
			}
			AddModifier(defaultFx);
			break;
		}
		
		// After the reductions, a summon's hit is credited to its owner for meters, vampirism and
		// job filters. If the owner is gone, the hit is dropped here with no HP change, although
		// the tint modifier and the count buffs above have already been applied.
		if (attacker != null) {
			if (attacker.ownerUniqueID != -1) {
				attacker_uid = attacker.ownerUniqueID;
				attacker = BattleWorldManager.Shared.GetUnit(attacker_uid);
				if (attacker == null) {
					return;
				}
			}
		}
		
		// A fixed share from the unit's own stats: a damageManipulateRatio of 0.2 keeps 80% of the
		// damage.
		actual_amount *= (1.0f - BaseProps.damageManipulateRatio);

		// A buff applies when its type equals the hit's type, when its type is TRUE (any hit), or
		// when it is TRUEONLY and the hit is TRUE. A job filter needs an attacker of that job.
		// Buffs apply one after another: 300 with a flat 50 gives 250, then a ratio of 0.1 gives
		// 225. The flat amount can go below 0, and that is clamped afterwards.
		var damageManipulateBuffs = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.DMGMANIPULATE);
		if (damageManipulateBuffs != null && damageManipulateBuffs.Count > 0)
		{
			foreach (DamageManipulateBuff e in damageManipulateBuffs)
			{
				if (e.dmgtype != damageType && e.dmgtype != DamageType.TRUE && (e.dmgtype != DamageType.TRUEONLY || damageType != DamageType.TRUE)) continue;
				if (e.jobtype != UnitJobType.UNKNOWN && (attacker == null || attacker.characterDefinition.jobType != e.jobtype)) continue;
				if (!e.GetIsActable()) continue;

				if (e.isValue)
				{
					actual_amount -= e.effectRatio;
				}
				else
				{
					actual_amount *= (1.0f - e.effectRatio);
				}
					
				PassiveSkillHandler.InvokeOtherAddstate(e.stringValue, this);
				if(e.activeTime != -1)
				{
					e.activeTime--;
					if(e.activeTime == 0){
						BuffManager.RemoveBuff(e.uniqueID);
					}
				}
			}
		}

		// The attacker's weapon score is 3 for a unit with an exclusive weapon key and 0
		// otherwise. It then gains 1 for weapon grade below 5, 2 for grade 5 and 3 for grade 6 and
		// up, giving 1 to 6. The effectRatio of each barrier whose grade exceeds the score is
		// summed. Example: a non-exclusive grade 4 weapon scores 1; barriers of grade 2 (0.3) and
		// grade 1 (0.2) give a total reduction of 0.3, leaving 70%. A total above 1 turns the
		// damage negative, which the next clamp sets to 0.
		if (attacker != null)
		{
			var soulBounds = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.SOUL_BOUND_BARRIER);

			if (soulBounds != null && soulBounds.Count > 0)
			{
				int attackWeaponGrade = 0;
				if (string.IsNullOrEmpty(attacker.unitDefinition.weaponExclusiveKey))
				{
					attackWeaponGrade = 0;
				}
				else
				{
					attackWeaponGrade = 3;
				}
				
				if (attacker.WeaponDefinition.grade < 5)
				{
					attackWeaponGrade += 1;
				}
				else if (attacker.weaponDefinition.grade < 6)
				{
					attackWeaponGrade += 2;
				}
				else 
				{
					attackWeaponGrade += 3;
				}

				float totalLowGradeReduction = 0;

				foreach (SoulBoundBarrierBuff e in soulBounds)
				{
					if (e.grade > attackWeaponGrade)
					{
						totalLowGradeReduction += e.effectRatio;
					}	
				}

				actual_amount *= (1.0f - totalLowGradeReduction);					
			}
		}
		
		if (actual_amount<0) {
			actual_amount = 0;
		}

		// When set, the HP change and scene accounting are skipped, while meters, vampirism,
		// thorns, counters and the popup still run. This covers raid hits where the attacker or
		// this unit is a RaidContext friend, RPvP hits on an RPvP enemy, and TW hits on a TW enemy
		// or the guardian, all only in the multiplayer PLAYING state.
		bool isPlayerHealTarget = false;
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID && MultiManager.MultiState == EMULTI_STATE.PLAYING)
		{
			foreach (BattleUnit u in RaidContext.Shared.GetFriends())
			{
				if (attacker_uid == u.UniqueID || UniqueID == u.UniqueID)
				{
					isPlayerHealTarget = true;
					break;
				}
			}
		}
		else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP && MultiManager.MultiState == EMULTI_STATE.PLAYING)
		{
			foreach (BattleUnit u in RPvPContext.Shared.GetEnemies())
			{
				if (UniqueID == u.UniqueID)
				{
					isPlayerHealTarget = true;
					break;
				}
			}
		}
		else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW && MultiManager.MultiState == EMULTI_STATE.PLAYING)
		{
			foreach (BattleUnit u in TWContext.Shared.GetEnemies())
			{
				if (UniqueID == u.UniqueID || UniqueID == TWContext.Shared.enemyGuardian.UniqueID)
				{
					isPlayerHealTarget = true;
					break;
				}
			}
		}

		if (!isPlayerHealTarget)
		{
			// Meters and numbers are capped at what HP plus barrier can absorb. Example: HP 50,
			// barrier 20 and a 200 hit record 70.
			actual_amount = Mathf.Min (this.CurrentHp + barrier, actual_amount); // 이펙트 숫자가 실체력을 벗어나지 않도록 조절!
			this.CurrentHp -= actual_amount;

			// battleeffect 처리
			// RAID
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID)
			{
				// Raid slot [0] adds damage taken. Hits on foe-side units also count as
				// myDealAmount.
				if (RaidWorldManager.Shared.battleeffects.ContainsKey(UniqueID)) {
					RaidWorldManager.Shared.battleeffects[UniqueID][0] += actual_amount;
				} else {
					RaidWorldManager.Shared.battleeffects.Add(UniqueID, new float[3] {actual_amount, 0f, 0f});
				}
				
				if (ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
				{
					MultiManager.Datas.myDealAmount += actual_amount;
				}
				
			}
			
			// PVP
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
			{
				// During multiplayer play every RPvP hit counts as anotherDealAmount. Otherwise
				// the side of the target decides which of the two totals grows.
				if (RPvPWorldManager.Shared.battleeffects.ContainsKey(UniqueID)) {
					RPvPWorldManager.Shared.battleeffects[UniqueID][0] += actual_amount;
				} else {
					RPvPWorldManager.Shared.battleeffects.Add(UniqueID, new float[3] {actual_amount, 0f, 0f});
				}
				
				// RPvP에서는 상대편 입장에서 바라보는 것이므로 슬롯 체크만으로 문제가 없음.
				if (MultiManager.MultiState == EMULTI_STATE.PLAYING)
				{
					MultiManager.Datas.anotherDealAmount += actual_amount;
				}
				else if (ArmySide == BattleWorldManager.Shared.PlayerSide)
				{
					MultiManager.Datas.anotherDealAmount += actual_amount;
				}
				else if (ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
				{
					MultiManager.Datas.myDealAmount += actual_amount;
				}
				
			}
			
			// TW
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
			{
				// TW keeps only damage in slot [0], with two-slot arrays.
				if (TWWorldManager.Shared.battleeffects.ContainsKey(UniqueID)) {
					TWWorldManager.Shared.battleeffects[UniqueID][0] += actual_amount;
				} else {
					TWWorldManager.Shared.battleeffects.Add(UniqueID, new float[2] {actual_amount, 0f});
				}
			}
		}

		// Thorns damage is excluded so reflected hits give no meters or vampirism and cannot
		// reflect again. If this unit has ENTANGLE_DEBUFF, each ENTANGLE_VAMP buff on the attacker
		// adds its effectRatio to the vamp rate for this hit.
		if (attacker != null && damageType != DamageType.THORNS) {
			attacker.DamageMeters += actual_amount;
			if (BuffManager.FindBuff("ENTANGLE_DEBUFF") && attacker.BuffManager != null)
			{
				var entVamps = attacker.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.ENTANGLE_VAMP);
				if (entVamps.Count>0) {
					foreach (EntangleVampBuff e in entVamps) {
						additiveVamp += e.effectRatio;
					}
				}
			}
			attacker.HandleVamp(actual_amount, additiveVamp);
		
			// Each thorns buff sends back its share of the damage taken, as a non-critical THORNS
			// hit from this unit, and uses one charge unless activeTime is −1.
			var thornsCount = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.THORNS);
			if (thornsCount.Count>0) {
				foreach (ThornsBuff e in thornsCount) {
					attacker.HandleDamage(UniqueID, actual_amount*e.effectRatio, false, DamageType.THORNS);				
					if(e.activeTime != -1)
					{
						e.activeTime--;
						if(e.activeTime == 0){
							BuffManager.RemoveBuff(e.uniqueID);
						}
					}
				}
			}
		}
		
		// After the early return, damage_amount is above 0 unless a scene factor made it 0. In
		// that case one of these tests holds, so a hit reduced to 0 still reaches the counters and
		// shows a 0 popup. Only a hit whose scaled input and result are both 0 skips this block.
		if (actual_amount>0 || actual_amount != damage_amount) {
			if (damageType == DamageType.NORMAL) {
				damagedNormal += actual_amount;
				// Each normal hit adds 1. The skill runs when the count equals activateCount
				// exactly. The count is not reset here, so in this method the skill fires once,
				// when the threshold is first reached.
				var counterNormalCount = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.COUNTER_NORMAL);
				foreach (CounterNormalBuff e in counterNormalCount) {
					e.count++;
					if (e.count == e.activateCount) {
						if (!string.IsNullOrEmpty(e.skillName) && ActionManager!=null) {
							ActionManager.RunSkill(e.skillName);
						}
					}
				}
			} else if (damageType == DamageType.MAGIC) {
				damagedMagic += actual_amount;
				
				var counterMagicCount = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.COUNTER_MAGIC);
				foreach (CounterMagicBuff e in counterMagicCount) {
					e.count++;
					if (e.count == e.activateCount) {
						if (!string.IsNullOrEmpty(e.skillName) && ActionManager!=null) {
							ActionManager.RunSkill(e.skillName);
						}
					}
				}
			}

			#region fx
			// 전투 이펙트
			BattleEffectNumericPrinter fx = BattleEffectNumericPrinter.pool.New();
			// Adds random horizontal jitter of ±20 and vertical jitter of 0–10. Critical numbers
			// appear higher, at 68, shake, and are pushed 10 further in Z than normal numbers.
			// Their Z also depends on the pool's item count. The font follows the target's side.
			// Non-critical hits reduced to resist_ratio or less use gray instead of yellow.
			if (fx != null) {
				float dy = UnityEngine.Random.Range(-20f, 20f);
				float dx = UnityEngine.Random.Range(0f, 10f);
				if (isCritical) { // 치명타.
					if (ArmySide == BattleWorldManager.Shared.PlayerSide)
					{
						fx.SetNumber("ui_ingame_damage02txt", (int)actual_amount, BattleEffectNumericPrinter.AlignMethod.CENTER, GetDamageColor(DAMAGE_COLOR.RED, damageType));
					}
					else
					{
						fx.SetNumber("ui_ingame_damage01txt", (int)actual_amount, BattleEffectNumericPrinter.AlignMethod.CENTER, GetDamageColor(DAMAGE_COLOR.RED, damageType));
					}
					fx.SetCritical();
					fx.Position = new Vector2(PosX + dy, 68 + dx);
					fx.transform.SetLocalZ(-BattleEffectNumericPrinter.pool.itemNum*0.1f - 10);
					
					fx.ShowShakingScalingAlphaFade(1.9f, 0.7f);
				}
				else { // 일반 공격 데미지. 아군/적군.
					if (ArmySide == BattleWorldManager.Shared.PlayerSide)
					{
						if (actual_amount/damage_amount <= BattleSettingData.Shared.resist_ratio)
						{
							fx.SetNumber("ui_ingame_damage02txt", (int)actual_amount, BattleEffectNumericPrinter.AlignMethod.CENTER, GetDamageColor(DAMAGE_COLOR.GRAY, damageType));
						}
						else
						{
							fx.SetNumber("ui_ingame_damage02txt", (int)actual_amount, BattleEffectNumericPrinter.AlignMethod.CENTER, GetDamageColor(DAMAGE_COLOR.YELLOW, damageType));
						}
					}
					else
					{
						if (actual_amount/damage_amount <= BattleSettingData.Shared.resist_ratio)
						{
							fx.SetNumber("ui_ingame_damage01txt", (int)actual_amount, BattleEffectNumericPrinter.AlignMethod.CENTER, GetDamageColor(DAMAGE_COLOR.GRAY, damageType));
						}
						else
						{
							fx.SetNumber("ui_ingame_damage01txt", (int)actual_amount, BattleEffectNumericPrinter.AlignMethod.CENTER, GetDamageColor(DAMAGE_COLOR.YELLOW, damageType));
						}
					}
					
					// Non-critical numbers stack 15 units apart through six slots, wrapping back
					// after the sixth. Three quick hits sit at about −2, 13 and 28 plus jitter.
					// effectTime is reset so AdvanceTime returns to slot 0 after 0.4 s without a
					// new number.
					fx.Position = new Vector2(PosX + dy, -2 + dx + effectNumber*15);
					fx.transform.SetLocalZ(-BattleEffectNumericPrinter.pool.itemNum*0.1f);

					fx.ShowScaleMoveTopAlphaFade(fx.Position + new Vector2(0, 20), 1, 0.7f, fx.transform.localPosition.z);
					effectNumber++;
					effectNumber = effectNumber%EFFECT_MAX_NUMBER;
					effectTime = 0;
				}
			}
			
			#endregion
			// Receives the final amount after all reductions and caps, not the incoming one.
			if (OnHandleDamage != null) {
				OnHandleDamage(actual_amount);
			}
		}

		// ShouldDie can veto death through NEAR_DEATH buffs and put HP back to at least 1. On
		// death, the steps run in this order: HP 0, collider off (so trigger exits and new
		// contacts stop), stuns cleared (firing OnStunEnded), all buffs cleared, the death events,
		// then VFX, summon and outline cleanup in HandleOnDead.
		if (ShouldDie) {
			CurrentHp = 0;

			// 충돌체 끔.
			BodyCollider.enabled = false;


			ClearAllStuns();
			
			#region 버프/디버프들을 정리한다.
			BuffManager.ClearAllBuffs();
			#endregion
			
			if (OnBeganDead != null) {
				OnBeganDead(this);
			}
			if (OnBeganDeadSnapshot != null) {
				OnBeganDeadSnapshot(this);
			}
			
			#region 관련 VFX정리
			HandleOnDead();
			#endregion
		}
	}
	
	/// <summary>
	/// Number of vertical slots the non-critical damage numbers cycle through.
	/// </summary>
	const int EFFECT_MAX_NUMBER = 6;
	enum DAMAGE_COLOR
	{
		GRAY,
		RED,
		YELLOW,
		GREEN,
	}
	int effectNumber = 0;
	const float effectResetTime = 0.4f;
	float effectTime = 0;
	
	/// <summary>
	/// With Config.debugDamageFont, magic, normal, true and thorns hits get one colour per type
	/// whatever colorType asks for. Other damage types fall back to the colorType colour. White is
	/// returned only if colorType matches no case.
	/// </summary>
	UnityEngine.Color GetDamageColor(DAMAGE_COLOR colorType, DamageType damageType)
	{
		if (Config.debugDamageFont)
		{
			// 이팩트 색 통일안
			// 연구소에서 센 데미지 종류 특징을 분리해서 확인하기 위한 임시방편임.
			switch (damageType)
			{
			case DamageType.MAGIC:
				return KyUtil.FromRGBA255(51, 195, 167, 255);
				
			case DamageType.NORMAL:
				return KyUtil.FromRGBA255(255, 132, 0, 255);
				
			case DamageType.TRUE:
			case DamageType.TRUEONLY:
				return KyUtil.FromRGBA255(220, 10, 251, 255);
				
			case DamageType.THORNS:
				return KyUtil.FromRGBA255(44, 220, 160, 255);
				
				
			default:
				switch (colorType)
				{
				case DAMAGE_COLOR.GRAY:
					return KyUtil.FromRGBA255(167, 167, 167, 255);
					
				case DAMAGE_COLOR.RED:
					return KyUtil.FromRGBA255(255, 26, 26, 255);
					
				case DAMAGE_COLOR.YELLOW:
					return KyUtil.FromRGBA255(255, 216, 0, 255);
					
				case DAMAGE_COLOR.GREEN:
					return KyUtil.FromRGBA255(93, 233, 0, 255);
				}
				break;
			}
		}
		else
		{
			switch (colorType)
			{
			case DAMAGE_COLOR.GRAY:
				return KyUtil.FromRGBA255(167, 167, 167, 255);
				
			case DAMAGE_COLOR.RED:
				return KyUtil.FromRGBA255(255, 26, 26, 255);
				
			case DAMAGE_COLOR.YELLOW:
				return KyUtil.FromRGBA255(255, 216, 0, 255);
				
			case DAMAGE_COLOR.GREEN:
				return KyUtil.FromRGBA255(93, 233, 0, 255);
			}
		}
		
		return UnityEngine.Color.white;
	}
	
	/// <summary>
	/// 서버 동기화 용.
	/// </summary>
	public virtual void HandleDamageRaid(float damage_amount, float hp) {
		// A raw subtraction with no buffs, scaling, meters or popup. The barrier still absorbs
		// first through the setter. On death it skips BuffManager.ClearAllBuffs, unlike
		// HandleDamage and ForceKill.
		if ( ! IsAlive ) {
			return;
		}
		
		if(isUnbeatable){
			return;
		}
		
		CurrentHp -= damage_amount;
		
		if (ShouldDie) {
			CurrentHp = 0;
			
			// 충돌체 끔.
			BodyCollider.enabled = false;
			
			
			ClearAllStuns();

			if (OnBeganDead != null) {
				OnBeganDead(this);
			}
			if (OnBeganDeadSnapshot != null) {
				OnBeganDeadSnapshot(this);
			}
			
			#region 관련 VFX정리
			HandleOnDead();
			#endregion
		}
	}

	/// <summary>
	/// HP Sync.
	/// </summary>
	public void HandleHPSync(float hp) {
		// Sets an absolute HP through the setter. A value below the current HP is treated as
		// damage, so while the barrier is positive the drop is taken from it first and HP may stay
		// above the synced value. A higher value lands exactly. The death path matches
		// HandleDamageRaid.
		if ( ! IsAlive ) {
			return;
		}
		
		if(isUnbeatable){
			return;
		}		

		CurrentHp = Mathf.Max(0, hp);
		
		if (ShouldDie) {
			CurrentHp = 0;
			
			// 충돌체 끔.
			BodyCollider.enabled = false;
			
			
			ClearAllStuns();
			
			if (OnBeganDead != null) {
				OnBeganDead(this);
			}
			if (OnBeganDeadSnapshot != null) {
				OnBeganDeadSnapshot(this);
			}
			
			#region 관련 VFX정리
			HandleOnDead();
			#endregion
		}
	}

	/// <summary>
	/// The barrier is zeroed first so the assignment of 0 is not absorbed. ShouldDieForceKill skips
	/// the NEAR_DEATH and DEATH_CHECK buffs, so this death cannot be vetoed. AdvanceTime uses it to
	/// remove summons whose owner is missing or dead.
	/// </summary>
	public void ForceKill() {
		if ( ! IsAlive ) {
			return;
		}

		barrier = 0;
		CurrentHp = 0;
		if (ShouldDieForceKill) {
			CurrentHp = 0;

			// 충돌체 끔.
			BodyCollider.enabled = false;


			ClearAllStuns();
			
			#region 버프/디버프들을 정리한다.
			BuffManager.ClearAllBuffs();
			#endregion
			
			if (OnBeganDead != null) {
				OnBeganDead(this);
			}
			if (OnBeganDeadSnapshot != null) {
				OnBeganDeadSnapshot(this);
			}
			
			#region 관련 VFX정리
			HandleOnDead();
			#endregion
		}
	}
	
	/// <summary>
	/// Heals by damage × (VampRate + bonus). Example: 200 damage at 0.1 gives 20 before the scene
	/// and HealAmount scaling in HandleHeal. It is passed as VAMP so HEAL_TIMER buffs do not
	/// trigger. The unit is its own actor, so its own (or its owner's) HealMeters get the credit.
	/// </summary>
	public void HandleVamp(float damage, float add_vamp = 0f) {
		float vampRate = VampRate + add_vamp;
		if (vampRate > 0) {
			
			// 체력 흡수 이펙트
			VFXDefinition vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("");
			if (vfxdef!=null) {
				VFXObject.NewGlobalPositionVFX(vfxdef, 1, Vector2.zero, transform);
			}
			
			HandleHeal(UniqueID, damage*vampRate, HealType.VAMP);
		}
	}
	
	/// <summary>
	/// Shows the miss text at the current stacking slot without advancing effectNumber or resetting
	/// effectTime.
	/// </summary>
	public void HandleMiss() {
		if (BattleEffectNumericPrinter.pool == null) {
			return;
		}
		
		// 데미지 Miss/하늘색.
		BattleEffectNumericPrinter fx = BattleEffectNumericPrinter.pool.New();
		if (fx == null) {
			return;
		}
		fx.SetMiss();
		fx.Position = new Vector2(PosX, -2 + effectNumber*15);
		fx.transform.SetLocalZ(-BattleEffectNumericPrinter.pool.itemNum*0.1f);
		fx.ShowScaleMoveTopAlphaFade(fx.Position + new Vector2(0, 20), 1, 0.7f, fx.transform.localPosition.z);
	}

	
	/// <summary>
	/// 사망 유닛의 HP 바를 끄고 색을 어둡게 조정한다.
	/// </summary>
	public void HandleEndedDead() {
		// A unit in the CUSTOM state (for example during DoCeremony) is left as it is. Otherwise
		// the gauge is hidden, the body is darkened, contacts are forgotten and the unit is
		// dropped to a fixed height of −152.
		if (ActionManager.CurrentActionState==UnitActionManager.ActionState.CUSTOM) {
			return;
		}

		//////////////////////////////////
		// HP GUI
		HideHpVisual();
		UnityEngine.Color colBasic = KyUtil.FromRGBA255(105, 105, 105, 255);
		UnityEngine.Color colBasicBright = KyUtil.FromRGBA255(0, 0, 0, 102);
		BodyBaseColorBright = colBasicBright;
		BodyBaseColor = colBasic;
		this.collisionFoes.Clear();
		PosY = -152;
		if (OnEndedDead != null) {
			OnEndedDead(this);
		}
	}
	
	/// <summary>
	/// Order: visuals and collider back, SP passives cleared and rebuilt, action state IDLE, HP 1,
	/// re-registration with the world, idle face, running, then passive skills fired again.
	/// Registration goes through the bot action manager when it owns the unit, and otherwise only
	/// for units found among BattleContext's heroes or other party. Other units are revived without
	/// being added back.
	/// </summary>
	public void Resurrection() {
		Revive();
		
		if (SpManager != null) {
			SpManager.passives.Clear();
		}
		
		SetupSPManager(unitDefinition);
		
		ActionManager.CurrentActionState = UnitActionManager.ActionState.IDLE;
		// Written to the field directly, so the barrier, OnChangedHp and the gauge update are
		// bypassed.
		currentHp = 1;
		if (BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(this))
		{
			BattleWorldManager.Shared.AddUnit(this);
			BotActionBlockManager.Shared.HandleUnitRevive();
		}
		else
		{
			BattleUnit[] heroes = BattleContext.Shared.GetHeroes();
			foreach (BattleUnit u in heroes)
			{
				if (u.UniqueID == UniqueID)
				{
					ActionBlockManager.Shared.HandleUnitRevive();
					BattleWorldManager.Shared.AddUnit(this);
					break;
				}
			}
			
			BattleUnit[] anotherParty = BattleContext.Shared.GetAnotherParty();
			if (anotherParty != null)
			{
				foreach (BattleUnit u in anotherParty)
				{
					if (u.UniqueID == UniqueID)
					{
						BattleWorldManager.Shared.AddUnit(this);
						break;
					}
				}
			}
		}
		FBXCharacter.SetIdleFace();
		MoveRun();

		// The same passive loop as SetStatPassive, but keys added through AddPassiveKey are not
		// fired again here.
		foreach(var s in CharacterDefinition.skills)
		{
			if (s.type != SkillInvokeType.PASSIVE)
			{
				continue;
			}

			var addStateDef = LocalDatabase.Shared.GetDefinition<AddStateDefinition>(s.keyname);

			if (addStateDef == null)
			{
				continue;
			}

			foreach (var function in addStateDef.Handler.functions)
			{
				function.keyId = s.keyname;
				PassiveSkillHandler.HandleOnFirePassive(function, this);
			}
		}
	}
	
	/// <summary>
	/// Undoes HandleEndedDead's darkening with white base colours, shows the gauge and re-enables
	/// the collider so contacts work again.
	/// </summary>
	protected void Revive() {
		ShowHpVisual();
		UnityEngine.Color colBasic = UnityEngine.Color.white;
		UnityEngine.Color colBasicBright = UnityEngine.Color.white;
		BodyBaseColorBright = colBasicBright;
		BodyBaseColor = colBasic;
		BodyCollider.enabled = true;
	}
	
	/// <summary>
	/// This getter has side effects. Below 1 HP, each NEAR_DEATH buff with a limitTime registers
	/// that limit the first time and is skipped while registered. Each buff that is not skipped
	/// fires its state and counts as a save. Any save raises HP to at least 1 and returns false; if
	/// every buff is skipped, the unit dies. Without NEAR_DEATH, DEATH_CHECK states fire and death
	/// proceeds. Read it only at death decision points.
	/// </summary>
	public bool ShouldDie { //하기전에 버프체크
		get {
			if (CurrentHp < 1 && IsAlive) {
				var nearDeaths = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.NEAR_DEATH);
				if (nearDeaths.Count>0) {
					int deathCheckCount = 0;
					foreach (NearDeathBuff e in nearDeaths) {
						if (e.limitTime > 0) {
							if (!BuffManager.IsLimitTime(e.uniqueID))            
							{
								BuffManager.AddLimitTime(e.uniqueID, e.limitTime);
							}
							else
							{
								continue;
							}
						}
						
						if (!string.IsNullOrEmpty(e.stringvalue))
						{
							PassiveSkillHandler.InvokeOtherAddstate(e.stringvalue, this);
						}
						deathCheckCount++;
						
					}
					if (deathCheckCount > 0) {
						// Goes through the setter as a heal, so OnChangedHp fires and the gauge
						// refreshes.
						CurrentHp = Mathf.Max(1,CurrentHp);
						return false;
					}
					return true;
				}
				var deathCheckBuffs = BuffManager.GetBuffwithName(BaseBuff.BuffNameType.DEATH_CHECK);
				if (deathCheckBuffs.Count>0) {
					foreach (DeathCheckBuff e in deathCheckBuffs) {
						if (!string.IsNullOrEmpty(e.stringvalue)) {
							PassiveSkillHandler.InvokeOtherAddstate(e.stringvalue, this);
						}
					}
				}
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// The same HP test as ShouldDie, with no buff checks or side effects.
	/// </summary>
	public bool ShouldDieForceKill { //하기전에 버프체크
		get {
			if (CurrentHp < 1 && IsAlive) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Life is judged only by the ActionManager state. Without an ActionManager the unit counts as
	/// alive.
	/// </summary>
	public bool IsAlive { get { return ! IsDieng && ! IsDead; } }
	public bool IsDieng { get { if (ActionManager==null) { return false; } return ActionManager.CurrentActionState == UnitActionManager.ActionState.DIEING; } }
	public bool IsDead { get { if (ActionManager==null) { return false; } return ActionManager.CurrentActionState == UnitActionManager.ActionState.DEAD; } }
	/// <summary>
	/// 삭제할 수 있는지 체크.
	/// </summary>
	public bool ShouldDestroy { get {

		// A dead unit with no rewards is removed once its right edge is 400 past the camera's left
		// edge. Example: PosX −700 with width 80 against a left edge of −200 qualifies, because
		// −700 + 80 + 400 = −220. Dead summons are removed at once, rewards or not.
		if (IsDead && rewards.Count==0) {
			if (PosX + BodyCollider.size.x + 400 <= ScreenHelper.Shared.CameraScreenLeft) {
				return true;
			}
		}
		// 소환된 놈.
		if (IsDead && ownerUniqueID != -1) {
			return true;
		}
		
		return false;
	} }

	/// <summary>
	/// in-battle에서 주변(myself 기준??)에 HP 게이지를 표시하고 있는 유닛들의 리스트.
	/// (1) 내가 우리편일 경우 : 아군중 HP 게이지를 표시하는 유닛들의 리스트.
	/// (2) 내가 적일 경우 : 적군중 HP 게이지를 표시하는 유닛들의 리스트.
	/// (3) 가만히 있는 놈들은 HP 게이지가 아예 없다.
	/// </summary>
	public List<BattleUnit> NumberOfArroundFriendsHPGuage {
		// Lists units of the same side within 64 horizontally that have a gauge, possibly
		// including this one. A unit without a gauge gets an empty list.
		get {
			List<BattleUnit> units = new List<BattleUnit>();
			if (HpGuage==null) {
				return units;
			}
			
			const float kGAP = 64;
			var list = BattleWorldManager.Shared.GetUnits(ArmySide, true);
			foreach (BattleUnit u in list) {
				float gap = Mathf.Abs(u.PosX - PosX);
				if (gap <= kGAP && u.HpGuage!=null) {
					units.Add( u );
				}
			}
			return units;
		}
	}

	#region modifiers

	/// <summary>
	/// Null is ignored. The modifier is bound to this unit before it is added, and adding it twice
	/// keeps a single entry.
	/// </summary>
	public void AddModifier(BattleUnitModifier m) {
		if (m==null) { return; }
		m.Unit = this;
		modifiers.AddUnique(m);
	}
	public void RemoveModifier(BattleUnitModifier m) {
		if (m==null) { return; }
		modifiers.Remove(m);
		if (m.Unit==this) {
			m.Unit = null;
		}
	}
	/// <summary>
	/// 모든 modifier을 정리한다.
	/// </summary>
	public void ClearModifiers() {
		// Disposes every modifier, then empties the list.
		foreach (var m in modifiers) {
			m.Dispose();
		}
		modifiers.Clear();
	}
	/// <summary>
	/// modifier들을 정리한다.
	/// </summary>
	protected void AdvanceModifiers(float dt_sec) {
		
		// After RemoveAt the index is stepped back so the element that moved into slot i is not
		// skipped.
		for (int i=0; i<modifiers.Count; i++) {
			modifiers[i].AdvanceTime( dt_sec );
			if (modifiers[i].isFinish) {
				modifiers.RemoveAt(i); i--;
			}
		}
	}
	public List<BattleUnitModifier> GetModifiers() { return modifiers; }
	#endregion

	#region body color
	/// <summary>
	/// 캐릭터 색압.
	/// </summary>
	public UnityEngine.Color BodyBaseColor {
		get{ return baseBodyColor; }
		set {
			baseBodyColor = value;
			UpdateBodyColor();
		}
	}
	public UnityEngine.Color BodyBaseColorBright {
		get{ return baseBodyColorBright; }
		set {
			baseBodyColorBright = value;
		}
	}
	/// <summary>
	/// The final colours are reset to the base colours, modifiers then multiply or override them in
	/// OnRebuildBodyColor through AddBodyModifyColor or ForceBodyColor, and the result is applied.
	/// Example: base white times a modifier of (1, 0.5, 0.5) gives a reddish tint.
	/// </summary>
	public void UpdateBodyColor() {
		// modifier등 roll-back.
		bodyFinalColor = baseBodyColor;
		bodyFinalColorBright = baseBodyColorBright;
		
		// modifier들을 적용한다.
		if (OnRebuildBodyColor != null) { OnRebuildBodyColor(this); }

		ApplyBodyColor(bodyFinalColor, bodyFinalColorBright);
	}
	UnityEngine.Color baseBodyColor = UnityEngine.Color.white;
	UnityEngine.Color baseBodyColorBright = UnityEngine.Color.white;

	/// <summary>
	/// 모든 modifier들이 반영된 캐릭터 색압.
	/// </summary>
	public UnityEngine.Color BodyFinalColor { get { return bodyFinalColor; } }
	UnityEngine.Color bodyFinalColor;

	public UnityEngine.Color BodyFinalColorBright { get { return bodyFinalColorBright; } }
	UnityEngine.Color bodyFinalColorBright;

	/// <summary>
	/// Component-wise multiply of both final colours. It only has lasting effect when called during
	/// OnRebuildBodyColor, before ApplyBodyColor.
	/// </summary>
	public void AddBodyModifyColor(UnityEngine.Color color) {
		bodyFinalColor *= color;
		bodyFinalColorBright *= color;
	}
	

	public void ForceBodyColor( UnityEngine.Color color ) {
		bodyFinalColor = color;
		bodyFinalColorBright = color;
	}
	
	/// <summary>
	/// Renderer.material gives each renderer its own material instance, so tinting one unit leaves
	/// other units sharing the asset unchanged. tk2d sprites take only the main colour.
	/// </summary>
	protected void ApplyBodyColor(Color c, Color cb) {
		GameObject unitroot = FBXCharacter.gameObject;
		
		Renderer[] renderers = unitroot.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers) {
			Material m = r.material;

			SetBattleUnitColor(m, c, cb);
		}
		
		tk2dSprite[] sparr = unitroot.GetComponentsInChildren<tk2dSprite>();
		foreach (tk2dSprite s in sparr) {
			s.color = c;
		}
		
		if (OnChangedBodyColor != null) { OnChangedBodyColor(this); }
	}

	/// <summary>
	/// 몸 색상 쉐이더.
	/// 쉐이더 종류에 따라 색상/밝기 값을 적용한다.
	/// </summary>
	/// <param name="m">사용할 material</param>
	/// <param name="c">followed by unit's</param>
	/// <param name="cb">brightness</param>
	public static void SetBattleUnitColor(Material m, Color c, Color cb) {
		// Picks the property by shader name. The tint-colour shader takes c as _TintColor. The
		// dark-printer shader takes cb's RGB as its colour and cb's alpha as _Bright. Any other
		// shader takes c as _Color.
		switch(m.shader.name)
		{
		case "FenvoRa/BlendVertexColorDepth_Test":
			m.SetColor("_TintColor", c);
			break;
			
		case "FenvoRa/FBXDarkPrinter":
			m.SetColor("_Color", new Color(cb.r, cb.g, cb.b));
			m.SetFloat("_Bright", cb.a);
			break;
			
		default:
			m.SetColor("_Color", c);
			break;
		}
	}
	#endregion

	#region scale
	public UnityEngine.Vector2 BaseBodyScale {
		get{ return baseBodyScale; }
		set {
			baseBodyScale = value;
			UpdateBodyScale();
		}
	}
	UnityEngine.Vector2 baseBodyScale = UnityEngine.Vector2.one;

	/// <summary>
	/// Same rebuild pattern as the body colour. Modifiers multiply through AddBodyModifyScale in
	/// OnRebuildBodyScale, and Z is fixed at 1. ActionRange reads the resulting X scale.
	/// </summary>
	public void UpdateBodyScale() {
		// modifier등 roll-back.
		bodyFinalScale = BaseBodyScale;
		
		// modifier들을 적용한다.
		if (OnRebuildBodyScale != null) { OnRebuildBodyScale(this); }

		transform.localScale = bodyFinalScale.ToXYN(1);
	}

	/// <summary>
	/// 모든 modifier들이 반영된 캐릭터 크기.
	/// </summary>
	public UnityEngine.Vector2 BodyFinalScale { get { return bodyFinalScale; } }
	UnityEngine.Vector2 bodyFinalScale;

	/// <summary>
	/// Multiplies each axis separately: (1, 1) × (1.5, 0.8) gives (1.5, 0.8).
	/// </summary>
	public void AddBodyModifyScale( UnityEngine.Vector2 scale ) {
		bodyFinalScale = bodyFinalScale.MulEach(scale);
	}
	#endregion
	#region Getter
	/// <summary>
	/// 제어 유닛.
	/// </summary>
	public UnitActionManager	ActionManager	{ get { return actionManager; }	set { if (actionManager!=null) { actionManager.Dispose(); } actionManager=value; } } UnitActionManager	actionManager;
	public UnitActionManager LockActionManager;
	/// <summary>
	/// 애니메이션.
	/// </summary>
	public FBXCharacterController FBXCharacter { get { return fbx; } protected set { if (fbx!=null) { fbx.Dispose(); } fbx=value; } } FBXCharacterController fbx;
	/// <summary>
	/// 이동.
	/// </summary>
	public BaseUnitMove			MoveManager	{ get { return moveManager; }	set { if (moveManager!=null) { moveManager.Dispose(); } moveManager=value; } }
	/// <summary>
	/// Like ActionManager, FBXCharacter and BuffManager, the MoveManager setter disposes the
	/// previous instance before storing the new one, so assigning null (as Dispose and
	/// CleanupForPoolRelease do) disposes the current one. SpManager's setter does not dispose.
	/// </summary>
	BaseUnitMove moveManager;

	/// <summary>
	/// 타이머 버프.
	/// </summary>
	public UnitBuffManager		BuffManager	{ get { return buffManager; }	set { if (buffManager!=null) { buffManager.Dispose(); } buffManager=value; } } UnitBuffManager	buffManager;
	/// <summary>
	/// SP(분노) 처리.
	/// </summary>
	public SPManager SpManager { get { return spManager; } set { spManager = value; } } SPManager spManager;

	tk2dSprite sprWeapon;

	/// <summary>
	/// Locked when either the manual flag is set or a buff lock count is above 0. Setting the flag
	/// to false also clears the buff count, so one manual release lifts every buff lock too.
	/// </summary>
	public bool IsMoveLock { get {
		if (moveLockBuff > 0)
		{
			return true;
		}
		else
		{
			return isMoveLock;
		}
	} set {
		isMoveLock = value;

		if (!isMoveLock)
		{
			moveLockBuff = 0;
		}
	} } 

	private bool isMoveLock = false;
	private int moveLockBuff = 0;

	/// <summary>
	/// Each buff lock adds 1. RemoveMoveLock never goes below 0, so extra removals are harmless.
	/// </summary>
	public void AddMoveLock()
	{
		moveLockBuff++;
	}

	public void RemoveMoveLock()
	{
		if (moveLockBuff > 0)
		{
			moveLockBuff--;
		}
	}

	#region States
	/// <summary>
	/// The move state is set to MOVE first. When the destination is reached, the action manager
	/// refreshes its idle/move state before the caller's callback runs.
	/// </summary>
	public void MoveTo( float posx, BattleUnitDelegate callback = null ) {
		MoveRun();
		MoveManager.MoveToDest( posx, ()=> {
			ActionManager.UpdateIdleMove();
			if (callback != null) { callback(this); }
		} );
	}
	public void MoveRun() {
		MoveManager.CurrentState = MoveState.MOVE;
		ActionManager.UpdateIdleMove();
	}
	public void MoveStop() {
		MoveManager.CurrentState = MoveState.STOP;
		ActionManager.UpdateIdleMove();
	}
	/// <summary>
	/// CUSTOM keeps HandleEndedDead from darkening the unit during the animation. The manager is
	/// captured so the IDLE reset at the end lands on the one that started the ceremony.
	/// </summary>
	public void DoCeremony(BattleUnitDelegate fin_callback)
	{
		BattleUnit self = this;
		UnitActionManager am = ActionManager;
		ActionManager.CurrentActionState = UnitActionManager.ActionState.CUSTOM;
		FBXCharacter.Play("ceremony", (object param) => {
			am.CurrentActionState = UnitActionManager.ActionState.IDLE;
			if (fin_callback != null) { fin_callback(self); }
		});
	}
	#endregion
	#endregion

	#region(5)


	/// <summary>
	/// 유닛 무기. 색압.
	/// 자연스럽게 유닛이 보유한 무기 색압을 쓴다.
	/// </summary>
	public tk2dSprite SprWeapon { get { return sprWeapon; } }

	/// <summary>
	/// Needs a weapon sprite created by SetWeapon. A unit whose weapon texture was empty has none.
	/// </summary>
	public bool VisibleWeapon { get { return SprWeapon.renderer.enabled; } set { SprWeapon.renderer.enabled = value; } }
	#endregion

	#region Events
	/// <summary>
	/// A kinematic, gravity-free rigidbody lets the trigger callbacks run while positions are set
	/// directly. The buff and SP managers are attached here, before any Setup, because the damage,
	/// death and stat paths read BuffManager.
	/// </summary>
	void Awake() {
		this.rigidbody.useGravity = false;
		this.rigidbody.isKinematic = true;

		BuffManager = base.gameObject.AddComponent<UnitBuffManager>();
		SpManager = base.gameObject.AddComponent<SPManager>();
	}
	
	/// <summary>
	/// Builds the first final scale from the base scale so transform.localScale and ActionRange
	/// start consistent.
	/// </summary>
	void Start() {
		UpdateBodyScale();
	}
	
	/// <summary>
	/// Runs once per frame in this order: summon check, buffs, SP, actions, animation, movement, HP
	/// visual, modifiers, number-slot timer, then OnAdvance. A living summon whose owner is missing
	/// or dead is force-killed before anything else advances.
	/// </summary>
	public void AdvanceTime(float dt_sec) {

		// 유닛 소유주 다른 경우 즉시 소멸처리
		if (IsAlive && ownerUniqueID != -1 ) {
			var owner = BattleWorldManager.Shared.GetUnit(ownerUniqueID);
			if(owner == null || !owner.IsAlive){
				ForceKill();
			}
		}

		if (BuffManager != null)
		{
			BuffManager.AdvanceTime(dt_sec);
		}

		if (SpManager != null)
		{
			SpManager.AdvanceTime(dt_sec);
		}

		if (ActionManager!=null) {
			ActionManager.AdvanceTime(dt_sec);
		}
		if (fbx!=null) {
			fbx.AdvanceTime(dt_sec);
		}
		
		if (MoveManager!=null) {
			MoveManager.AdvanceTime(dt_sec);
		}

		AdvanceHpVisual( dt_sec );
		AdvanceModifiers( dt_sec );
		
		// effectTime starts at 0 and never goes negative, so it grows every frame. A non-critical
		// number resets it, and 0.4 s without one returns stacking to slot 0.
		if (effectNumber != 0 || effectTime >= 0) {
			effectTime += dt_sec;
		}
		if (effectTime >= effectResetTime) {
			effectNumber = 0;
			effectTime = 0;
		}
		
		if (OnAdvance != null) {
			OnAdvance();
		}
	}
	#endregion

	/// <summary>
	/// 현재 Dispose가 진행되는 중인지?
	/// </summary>
	protected bool isDisposing = false;
	/// <summary>
	/// True only while Dispose runs, so code called back during teardown can tell it is inside it.
	/// </summary>
	public bool IsDisposing { get { return isDisposing; } protected set { isDisposing = value; } }
	
	/// <summary>
	/// 모든 이벤트를 정리한다.
	/// </summary>
	protected void ClearAllEvents() {
		// Also drops handlers other units attached, such as HandleCollisionUnitDead added in
		// OnTriggerEnter.
		OnChangedHp = null;
		OnBeganDead = null;
		OnEndedDead = null;
		OnStunBegan = null;
		OnStunEnded = null;
		OnRebuildBodyScale = null;
		OnChangedBodyColor = null;
		OnMeterChanged = null;
		OnHandleDamage = null;
		OnRebuildBodyColor = null;
		OnAdvance = null;
		OnBeganDeadSnapshot = null;
	}
	
	/// <summary>
	/// Prepares the GameObject for reuse without destroying it. Stuns, rewards, modifiers and
	/// events are cleared, the buff, SP and FBX managers are reset in place, and the action and
	/// move managers are disposed through their setters. The additional*, ratio* and zero* stat
	/// fields are not touched here.
	/// </summary>
	public void CleanupForPoolRelease()
	{
		// 절대 destroy 하지 말 것.

		DisposeStunVFX();
		ClearAllStuns();
		ClearRewards();
		ClearModifiers();
		ClearAllEvents();

		BuffManager.Reset();
		if (SpManager != null)
		{
			SpManager.Reset();
		}
		FBXCharacter.Reset();
		ActionManager = null;
		MoveManager = null;
		TmDropPoint = null;
	}

	#region Setup - battle
	/// <summary>
	/// 세팅하기 전 리셋해준다.
	/// </summary>
	public void Reset() {
		// A reused unit gets a fresh id from the shared counter so it does not match entries keyed
		// on its old one.
		UniqueID = _next_unique_id; _next_unique_id++;

		
		TmDropPoint = null;

		BuffManager.Reset();
		if (SpManager != null)
		{
			SpManager.Reset();
		}
		FBXCharacter.Reset();
		// Passes the unit's own stored data. The same ExData reference returns early in its
		// setter, and the character definition compares equal to itself, so the FBX is kept while
		// the ActionManager is still recreated.
		Setup( UnitExData, CharacterDefinition, WeaponDefinition );
		Revive();
		
	}
	#endregion
	/// <summary>
	/// Shared by every unit. New and Reset both take the next value. ResetUniqueID restarts at 1,
	/// so call it only when no units numbered under the old sequence remain, since GetUnit and the
	/// battleeffects dictionaries key on UniqueID.
	/// </summary>
	protected static long _next_unique_id = 1;
	public static void ResetUniqueID() {
		_next_unique_id = 1;
	}
	
	/// <summary>
	/// 해제.
	/// </summary>
	public virtual void Dispose()
	{
		// Flags disposal, clears rewards, modifiers and events, nulls the definitions, and
		// disposes the managers and FBX through their setters. OnDisposed fires before the
		// GameObject is destroyed immediately, so handlers can still read the unit. The handler is
		// then cleared.
		IsDisposing = true;
		
		DisposeStunVFX();
		ClearRewards();
		ClearModifiers();
		ClearAllEvents();
		
		// 하기에 남은 런타임값 소멸시키기.
		characterDefinition = null;
		weaponDefinition = null;
		if (HpGuage != null) {
			HpGuage = null;
		}
		
		TmDropPoint = null;
		BuffManager = null;
		ActionManager = null;
		MoveManager = null;
		FBXCharacter = null;
		
		// 반드시 disposed Flag를 남겨놓되 refcount를 줄일 필요는 없다.
		isDisposed	= true;
		if (OnDisposed != null) { OnDisposed(this); }
		OnDisposed = null;
		
		IsDisposing = false;
		
		// 지금 쓰는 풀이 이상함. 무조건 제거로 던짐.
		UnityEngine.Object.DestroyImmediate( this.gameObject );
	}
	#region Setup - 초기화
	/// <summary>
	/// 통합 Setup
	/// </summary>
	public void Setup( BattleUnitDefinition udef, float statRate = 1f ) {
		// A null definition leaves the unit untouched. unitDefinition is stored before the inner
		// Setup because SetVisual and SetWeapon read it. Base props are recomputed, training
		// reinforcements applied, statRate multiplied in, HP filled to MaxHP and recorded as
		// pureMaxHP, the snapshot updated and stat passives fired. The SP manager is set up one
		// frame later.
		if (udef == null) {
			return;
		}
		
		unitDefinition = udef;
		
		Setup( udef.exData, udef.character, udef.Weapon );
		
		// 스탯레이트 이식
		unitDefinition.UpdateBaseProps();
		unitDefinition.UpdateReinforeces( udef.trainingStep );
		
		// Scales the stats after reinforcement: a statRate of 1.5 turns 1000 max HP into 1500.
		if( statRate!=1) {
			unitDefinition.MultiplyBaseProps( statRate );
		}
		
		
		
		// baseprops update.
		baseProps = unitDefinition.BaseProps;

		CurrentHp = MaxHP;
		BaseProps.pureMaxHP = MaxHP;

		UpdateHpVisual();
		
		unitDefinition.UpdateSnapshot();
		SetStatPassive();
		
		// Deferred to the next frame and kept unique through MuInterval, so repeated Setup calls
		// in one frame set the SP manager up once.
		MuInterval.NextFrameOnceUnique(() => {
			SetupSPManager(udef);
		});
	}

	private List<string> additionalPassiveKeys = new List<string>();

	/// <summary>
	/// Keys are appended without duplicate checks and never removed. They fire at the next
	/// SetStatPassive, not in Resurrection.
	/// </summary>
	public void AddPassiveKey(string key)
	{
		additionalPassiveKeys.Add(key);
	}

	/// <summary>
	/// For each PASSIVE skill of the character, and then each added key, every function of the
	/// matching add-state definition is stamped with the key and fired. Missing definitions are
	/// skipped. Calling it again fires everything again.
	/// </summary>
	public void SetStatPassive()
	{
		if (CharacterDefinition == null)
		{
			return;
		}

		foreach (var s in CharacterDefinition.skills)
		{
			if (s.type != SkillInvokeType.PASSIVE)
			{
				continue;
			}

			var addStateDef = LocalDatabase.Shared.GetDefinition<AddStateDefinition>(s.keyname);

			if (addStateDef == null)
			{
				continue;
			}

			foreach (var function in addStateDef.Handler.functions)
			{
				function.keyId = s.keyname;
				PassiveSkillHandler.HandleOnFirePassive(function, this);
			}
		}

		foreach (string key in additionalPassiveKeys)
		{
			var addStateDef = LocalDatabase.Shared.GetDefinition<AddStateDefinition>(key);

			if (addStateDef == null)
			{
				continue;
			}

			foreach (var function in addStateDef.Handler.functions)
			{
				function.keyId = key;
				PassiveSkillHandler.HandleOnFirePassive(function, this);
			}
		}
	}
	/// <summary>
	/// data Setup
	/// </summary>
	protected void Setup( BattleUnitExData exdata, BattleCharacterDefinition cdata, BattleWeaponDefinition weapon ) {
		
		// Order matters. ExData comes first because UpdateCharacterData picks the action runner by
		// IsMonster. The character comes before the default weapon lookup, which uses its key. The
		// UI, move manager, side and modifiers follow, and the drop point comes last because it
		// needs the FBX body root and collider height.
		UnitExData = exdata;
		CharacterDefinition = cdata;
		
		if (weapon==null) {
			CharacterDefaultWeaponDefinition defWeapon = LocalDatabase.Shared.GetDefinition<CharacterDefaultWeaponDefinition>(CharacterDefinition.GetDefinitionKeyName());
			if (defWeapon != null) {
				weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(defWeapon.weaponKeyname);
			} else {
				Debug.LogWarning("NO DEFAULT WEAPON! char:" + CharacterDefinition.GetDefinitionKeyName());
			}
		}
			
		WeaponDefinition = weapon;
		
		SetupUI();
		AfterSetup();
		UpdateArmySide();
		
		switch(CharacterDefinition.modifierType) {
		case BattleUnitModifierType.CORRUPTED_HERO: AddModifier( new BattleUnitCorruptedModifier() ); break;
		}
		var transModifier = BattleUnitTranscendenceModifier.New(this);
		if (transModifier != null) {
			AddModifier( transModifier );
		}
		
		RemakeDropPoint();
	}

	/// <summary>
	/// Units get no SP manager when the world disables SP blocks or their character grade is below
	/// 3. Otherwise the manager is disposed, re-initialised with the normal passive key, and
	/// dropped again if that yields no passives.
	/// </summary>
	public void SetupSPManager(BattleUnitDefinition udef)
	{
		if (udef == null)
		{
			return;
		}
		
		if (BattleWorldManager.Shared.isNoSPBlock) {
			this.SpManager = null;
			return;
		}
		
		if (udef.character.grade < 3)
		{
			SpManager = null;
			return;
		}

		if (SpManager != null)
		{
			SpManager.Dispose();
			SpManager.InitPassive(udef.normalPassiveKey, false);
			
			if (SpManager.passives.Count == 0)
			{
				SpManager.Dispose();
				SpManager = null;
			}
		}
	}
	
	/// <summary>
	/// 캐릭터 정보를 갱신한다.
	/// </summary>
	protected void UpdateCharacterData( bool new_fbx=true ) {
		// When new_fbx is set, the FBX is rebuilt first. Monsters run the action definition from
		// their ExData. Heroes run a default runner, except the "def.friend.helper" party, which
		// uses the Pattern_FRIEND definition. Each call assigns a new ActionManager, disposing the
		// previous one, and sets it up with the character.
		if (CharacterDefinition==null) {
			return;
		}
		
		if (new_fbx) {
			SetVisual();
		}
		
		if (IsMonster) {
			MonsterUnitExData monster = UnitExData as MonsterUnitExData;
			ActionManager = BattleActionPatternRunner.AddComponent(this.gameObject, monster.ActionDefinition);
		}
		else if (IsHero) {
			if(PartyID != "def.friend.helper")
			{
				ActionManager = BattleActionPatternRunner.AddComponent(this.gameObject, null);
			}
			else
			{
				BattleActionDefinition def = LocalDatabase.Shared.GetDefinition<BattleActionDefinition>("Pattern_FRIEND");
				ActionManager = BattleActionPatternRunner.AddComponent(this.gameObject, def);
			}

		}
		
		ActionManager.Setup( CharacterDefinition );
	}
	
	/// <summary>
	/// Raises the gauge by 30 per step above UIHpOffsetY, at x 0 and z −100, replacing the position
	/// SetupUI gave it.
	/// </summary>
	public float heightHP{ set { 
			if(hpGuageTr != null)
				hpGuageTr.localPosition = new UnityEngine.Vector3(0, UIHpOffsetY + 30 * value, -100);
		}
	}
	
	/// <summary>
	/// HP 게이지. 전투 배치 후에만 생성한다.
	/// </summary>
	public tk2dUIProgressBar		HpGuage	{ get { return hpGuage; } set { hpGuage = value; } }
	public GameObject go_hpgauge;
	tk2dUIProgressBar		hpGuage;
	Transform hpGuageTr;
	Vector3 hpGuagePos;
	static UnityEngine.Object hpgaugePrefab;
	
	tk2dSlicedSprite barsprite;

	public BattleUnitInfoUI battleUnitInfoUI;
	public VFXDefinition hitEffect;
	
	
	/// <summary>
	/// Setups the UI.
	/// </summary>
	protected void SetupUI() {
		// The gauge is created once per unit, parented to it and placed at UIHpOffsetY. Later
		// Setup calls reuse it. It is shown every time, and the SP bar is attached only when the
		// action manager is a sequential pattern runner.
		if (HpGuage == null) {
			go_hpgauge = UnityEngine.Object.Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.HpGauge)) as GameObject;
			hpGuageTr = go_hpgauge.transform;
			hpGuageTr.parent = this.transform;
			hpGuageTr.Reset();
			hpGuageTr.localPosition = new UnityEngine.Vector3(-36, UIHpOffsetY, -this.gameObject.LocalZ() + -200);
			hpGuagePos = hpGuageTr.localPosition;
			
			HpGuage = go_hpgauge.GetComponent<tk2dUIProgressBar>();
			
			barsprite = go_hpgauge.GetComponentInChildren<tk2dSlicedSprite>();
			
		}
		
		ShowHpVisual();
		
		SetSpbar();
	}
	
	/// <summary>
	/// Needs the gauge created by SetupUI, since barsprite is found there.
	/// </summary>
	public void SetOwnUnitUI() {
		barsprite.SetSprite("ui_bar_color_02");
	}
	
	protected void SetSpbar() {
		BattleActionSequentialPatternRunner runner = ActionManager as BattleActionSequentialPatternRunner;
		if (runner != null) {
			runner.SetSpbar(this);
		}
	}
	
	
	/// <summary>
	/// The new FBX replaces the old one, which the setter disposes. The collider becomes 80 ×
	/// bodyWidth by 100 × bodyHeight with a depth of 1500: width 1 and height 1.2 give 80 × 120.
	/// </summary>
	public void SetVisual() {
		FBXCharacter = FbxUnitHelper.NewVisualFBX(
			CharacterDefinition.battleClass.weaponCategory.fbxName,
			unitDefinition.GetUnitSkinTexture(),
			transform,
			ArmySide.ToVillageFacedSide() );
		
		fbx.aniNamePrefix = CharacterDefinition.aniPrefix;
		
		
		BodyCollider.size = new Vector3(
			80 * CharacterDefinition.bodyWidth,
			100 * CharacterDefinition.bodyHeight,
			1500
		);
		UpdateBodyColliderCenter();
		
		UpdateArmySide();
	}
	
	/// <summary>
	/// The collider is lifted by half its height so its bottom sits at the unit's feet. It is
	/// shifted in Z to the projectile layer's depth so projectiles and the body meet there.
	/// </summary>
	public void UpdateBodyColliderCenter()
	{
		float dz = BattleWorldManager.Shared.tmLayerProjectile.localPosition.z - (BattleWorldManager.Shared.tmLayerBattleUnit.localPosition.z + this.transform.localPosition.z);
		BodyCollider.center = new Vector3(0, BodyCollider.size.y/2, dz);
	}
	
	public void SetFbx(FBXCharacterController new_fbx) {
		this.FBXCharacter = new_fbx;
	}
	
	public void UpdateArmySide() {
		if (FBXCharacter!=null) {
			FBXCharacter.UpdateSide( ArmySide );
		}
		
	}
	
	/// <summary>
	/// The texture comes from the weapon, is overridden by a costume weapon texture, and is
	/// overridden again by the character's fixed weapon. The sprite is rebuilt only when the weapon
	/// changed. Failures are logged as warnings and leave the unit without a weapon sprite.
	/// unitDefinition must already be set.
	/// </summary>
	protected void SetWeapon(bool changed = true) {

		if (WeaponDefinition==null) { return; }

		string textureName = WeaponDefinition.textureName;

		// 코스튬 : 무기교체.
		if (unitDefinition.Costume != null && !string.IsNullOrEmpty(unitDefinition.Costume.WeaponTexture))
		{
			textureName = unitDefinition.Costume.WeaponTexture;
		}
		if (unitDefinition.character != null && !string.IsNullOrEmpty(unitDefinition.character.fixedWeaponID))
		{
			var db = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(unitDefinition.character.fixedWeaponID);
			if (db != null)
			{
				textureName = db.textureName;
			}
		}
		
		if (string.IsNullOrEmpty(textureName)) { return; }

		if(changed == true)
		{
			try
			{
				if (sprWeapon != null)
				{
					UnityEngine.Object.DestroyImmediate(sprWeapon.gameObject);
					sprWeapon = null;
				}

				GameObject newWeapon = FbxUnitHelper.SetWeapon(
						this.fbx.gameObject,
						WeaponDefinition.category.ResourceKeyname,
						textureName
						);
				if (newWeapon != null)
				{
					sprWeapon = newWeapon.GetComponent<tk2dSprite>();
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning(e);
			}
		}
	}
	
	/// <summary>
	/// The move manager is created once and keeps its first combat distance (class value × 80) on
	/// later setups.
	/// </summary>
	protected virtual void AfterSetup() {
		// 모든 캐릭터는 Move가 기본적으로 CharacterDefinition에 설정된 값으로 움직인다.
		if (MoveManager == null) {
			MoveManager = base.gameObject.AddComponent<BaseUnitMove>();
			MoveManager.CombatDistance = CharacterDefinition.battleClass.combatDistance * 80;
		}
	}
	#endregion
	#region Setter / Getter
	/// <summary>
	/// Moves half the collider width toward the unit's facing: PosX 100, width 80 and direction −1
	/// give 60. HandleDamage measures range-dependent timer distances between these fronts.
	/// </summary>
	public float FrontPosX {
		get { return this.PosX + BodyCollider.size.x/2  * ArmySideDirectionValue; }
	}
	
	public float PosX {
		get {
			return Position.x;
		}
		set {
			Position = new UnityEngine.Vector2(value, Position.y);
		}
	}
	
	public float PosY {
		get {
			return Position.y;
		}
		set {
			Position = new UnityEngine.Vector2(Position.x, value);
		}
	}
	
	/// <summary>
	/// Works in local XY relative to the parent. The setter keeps the current local Z.
	/// </summary>
	public UnityEngine.Vector2 Position {
		get {
			return this.gameObject.LocalXY();
		}
		set {
			this.transform.localPosition = value.ToXYN(this.gameObject.LocalZ());
		}
	}
	
	/// <summary>
	/// position.z 를 직접 접근하여 변형하면 warning이 발생하기 때문에 함수 사용
	/// </summary>
	public float Z {
		get {
			return this.transform.localPosition.z;
		}
		set {
			this.transform.localPosition = Position.ToXYN(value);
		}
	}
	
	/// <summary>
	/// 드랍되는 아이템 오브젝트의 위치.
	/// 캐릭터의 자식으로 달려있다.
	/// </summary>
	public UnityEngine.Transform TmDropPoint { get { return tmDropPoint; } protected set {
			// Replacing or clearing the point destroys the previous point's GameObject. Assigning
			// the same transform keeps it.
			if (tmDropPoint != value && tmDropPoint != null) {
				UnityEngine.Object.DestroyImmediate( tmDropPoint.gameObject );
			}
			tmDropPoint = value;
		} }
	UnityEngine.Transform tmDropPoint;
	
	/// <summary>
	/// Places the drop point under the FBX body root at 80% of the collider height, so it follows
	/// the body's animation.
	/// </summary>
	private void RemakeDropPoint() {
		TmDropPoint = null;
		
		var go = new UnityEngine.GameObject("dropPoint");
		go.transform.parent = FBXCharacter.TmBodyRoot;
		go.transform.Reset();
		go.transform.SetLocalY(BodyCollider.size.y * 0.8f);
		TmDropPoint = go.transform;
	}
	
	/// <summary>
	/// Converts the drop point into the parent's local space, the same space as Position.
	/// </summary>
	public UnityEngine.Vector2 DropPosition {
		get {
			return base.transform.parent.InverseTransformPoint( TmDropPoint.position ).GetXY();
		}
	}
	
	public UnityEngine.Vector2 BodyRootPosition {
		get {
			return base.transform.parent.InverseTransformPoint( FBXCharacter.TmBodyRoot.position ).GetXY();
		}
	}
	
	public UnityEngine.BoxCollider BodyCollider {
		get {
			return this.gameObject.collider as UnityEngine.BoxCollider;
		}
	}
	#endregion

	/// <summary>
	/// Holds opposing units currently touching this one. They leave on trigger exit, or when they
	/// begin to die through the OnBeganDead subscription. HandleEndedDead empties the list.
	/// </summary>
	public bool IsCollisionFOE { get { return this.collisionFoes.Count>0; } }
	public List<BattleUnit> collisionFoes = new List<BattleUnit>();
	protected void HandleCollisionUnitDead( BattleUnit u ) {
		collisionFoes.Remove(u);
	}
	/// <summary>
	/// Subscribing to the foe's OnBeganDead removes it from collisionFoes when it starts to die.
	/// Entering the same foe twice without an exit adds it twice. Ground contacts make the move
	/// manager bounce.
	/// </summary>
	void OnTriggerEnter( UnityEngine.Collider c ) {
		CollideObject collideObj = c.gameObject.GetComponent<CollideObject>();
		if (collideObj==null) {
			return;
		}
		
		switch(collideObj.collisionType) {
		case LcCollisionType.BATTLE_UNIT_CHARACTER: 
			{
				BattleUnit foe = collideObj.GetComponent<BattleUnit>();
				if (foe.ArmySide != ArmySide) {
					foe.OnBeganDead += HandleCollisionUnitDead;
					collisionFoes.Add(foe);
				}
			} break;
		case LcCollisionType.GROUND: {
				MoveManager.HandleBounceGround();
			}
			break;
		}
	}
	
	/// <summary>
	/// Unsubscribes and removes the foe, undoing one OnTriggerEnter.
	/// </summary>
	void OnTriggerExit( UnityEngine.Collider c ) {
		CollideObject collideObj = c.gameObject.GetComponent<CollideObject>();
		if (collideObj==null) {
			return;
		}
		
		switch(collideObj.collisionType) {
		case LcCollisionType.BATTLE_UNIT_CHARACTER: 
			{
				BattleUnit foe = collideObj.GetComponent<BattleUnit>();
				if (foe.ArmySide != ArmySide) {
					foe.OnBeganDead -= HandleCollisionUnitDead;
					collisionFoes.Remove(foe);
				}
			} break;
		}
	}

	/// <summary>
	/// Instantiates the prefab under the battle unit layer and takes the next unique id. The side
	/// is set only when given, and at that point there is no FBX yet, so it is applied when
	/// SetVisual runs.
	/// </summary>
	public static BattleUnit New( BattleArmySide side = BattleArmySide.UNKNOWN ) {
		
		GameObject unitRoot = UnityEngine.Object.Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.BattleUnit)) as GameObject;
		unitRoot.transform.parent = BattleWorldManager.Shared.tmLayerBattleUnit;
		BattleUnit unit = unitRoot.GetComponent<BattleUnit>();
		unit.UniqueID = BattleUnit._next_unique_id;
		if (side!=BattleArmySide.UNKNOWN) {
			unit.ArmySide = side;
		}

		BattleUnit._next_unique_id++;
		
		return unit;
	}

	#region 전투 관리
	/// <summary>
	/// Replaces every renderer's shader with a greyscale darken shader and greys child effects. The
	/// gauge value is set to 0 and then 1, so it ends full.
	/// </summary>
	public void SetColors_Darken() {
		var g = this.gameObject;
		Renderer[] renderers = g.GetComponentsInChildren<Renderer>();
		foreach (var r in renderers) {
			r.material.shader = Shader.Find("FenvoRa/BlendVertexColor_Darken");
			r.material.SetFloat("_Grey", 1);
			r.material.SetFloat("_DarkenValue", 0);
		}
		var vfxs = g.GetComponentsInChildren<FbxFxController>();
		foreach (var vfx in vfxs) {
			vfx.BaseColor = Color.gray;
		}
		
		HpGuage.Value = 0;
		HpGuage.Value = 1;
	}
	
	public List<VFXObject> vfxs = new List<VFXObject>();
	/// <summary>
	/// Matches by definition keyName. Entries without a definition are skipped.
	/// </summary>
	public bool IsHasVFX(VFXDefinition vfxdef) {
		foreach (var vfx in vfxs) {
			if (vfx.Definition == null) {
				continue;
			}
			if (vfx.Definition.keyName == vfxdef.keyName) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Purges null entries as it scans and removes only the first entry that matches. The index is
	/// stepped back after a purge so the next entry is not skipped.
	/// </summary>
	public void RemoveVFX(VFXDefinition vfxdef) {
		for (int i=0; i<vfxs.Count; i++) {
			if (vfxs[i]==null || vfxs[i].Definition==null) {
				vfxs.RemoveAt(i--);
				continue;
			}
			
			if (vfxs[i].Definition.keyName == vfxdef.keyName) {
				VFXObject.RemoveActive(vfxs[i]);
				vfxs[i].Dispose(true);
				vfxs.RemoveAt(i);
				return;
			}
		}
	}
	public void AddVFX(VFXObject vfx) {
		vfxs.Add(vfx);
	}
	#endregion
	/// <summary>
	/// Disposes every tracked VFX. For a summon with a living owner, it removes the owner's SUMMON
	/// buff that points to this unit.
	/// </summary>
	private void HandleOnDead() {
		foreach (var e in vfxs) {
			if (e!=null) {
				e.Dispose(true);
			}
		}
		vfxs.Clear();

		if (ownerUniqueID != -1) {
			var owner = BattleWorldManager.Shared.GetUnit(ownerUniqueID);
			if (owner != null && owner.IsAlive) {
				var summonBuffs = owner.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.SUMMON);
				foreach (SummonBuff e in summonBuffs) {
					// Only the buff that holds this summon is removed; other summons keep theirs.
					if (e.summonUnit == this) {
						owner.BuffManager.RemoveBuff(e.uniqueID);
					}
				}
			}
		}

		// Removes the first outline modifier and clears what it changed. The break is required
		// because the list being looped over has just been modified.
		foreach (var m in GetModifiers()) {
			BattleUnitOutlineModifier outline = m as BattleUnitOutlineModifier;
			if (outline != null) {
				this.RemoveModifier(m);
				m.ClearModification();
				break;
			}
		}
	}
}

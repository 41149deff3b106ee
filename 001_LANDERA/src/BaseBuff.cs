/*
 * Timed effects attached to a battle unit share this base class. A manager calls HandleAttached,
 * then HandleActiveBegan, advances the buff each frame with AdvanceTime, and once currentState
 * becomes DEAD calls HandleActiveEnded and Dispose. The constructor loads props from a
 * BuffDefinition keyed by the concrete class name. AdvanceTime scales time by buffSpeed, counts
 * down leftActiveDurationSec, where -1 means unlimited, and forwards to HandleActiveUpdate while
 * active. ShowEffect and FinishEffect create and remove the attached visual, whose playback speed
 * follows effectSpeed.
 */
using UnityEngine;
using System.Collections;

using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx.Json;

public abstract class BaseBuff
{
	/// <summary>
	/// Raised at the end of HandleActiveEnded, after the visual has been finished.
	/// </summary>
	public event VoidDelegate onFinished;

	public BattleUnit unit;

	public bool isActive;

	public bool isEnforced;

	public bool isResistable;

	public bool isStackable;

	public bool isAntiResist;

	public bool isIgnoreTimescale;

	public float elapsedActiveSec;

	public float leftActiveDurationSec;

	/// <summary>
	/// Filled from the BuffDefinition keyed by the runtime class name; stays null when no
	/// definition is found.
	/// </summary>
	public Hashtable props;

	public bool isRatioBuff;

	public enum BuffType {
		BUFF,
		DEBUFF,
		OTHERS
	}

	/// <summary>
	/// OTHERS leaves the buff or debuff decision to the sign of effectRatio; see IsBuff and
	/// IsDebuff.
	/// </summary>
	public BuffType bufftype = BuffType.OTHERS;

	/**
	 * 버프의 이름
	 */
	public enum BuffNameType {
		STUN,
		ENTANGLE,
		DMGMANIPULATE,
		
		ATK,
		ATK_SPD,
		CRIT_RATIO,
		CRIT_POWER,
		VAMP,
		DEF,
		RST,
		RESIST_KNOCKBACK,
		RESIST_DEBUFF,
		RESIST_STUN,
		NORMAL_PENETRATE,
		MAGIC_PENETRATE,
		BARRIER,
		SKILL_CHANGE,
		ROUST_CHANGE,
		CHANGE_BLOCK,
		CHANGE_POWER,
		COUNT,
		MIRROR,
		SUMMON,
		AVATAR,
		HP,
		TIMER,
		CHAIN_TIMER,
		BUFF_TIMER,
		ENEMY_BUFF_TIMER,
		ATK_TIMER,
		HEAL_TIMER,
		SIS_TIMER,
		STAT_TIMER,
		BERSERK,
		ENTANGLE_VAMP,
		APPLY,
		NEAR_DEATH,
		DEATH_CHECK,
		COUNTER_NORMAL,
		COUNTER_MAGIC,
		THORNS,
		INTERRUPT_BUFF,
		HEAL_AMOUNT,
		RESILIENCE,
		DODGE,
		DODGE_COUNT,
		NORMAL_COUNT,
		MAGIC_COUNT,
		HIT_RATE,
		BETRAYAL,
		SOUL_BOUND_BARRIER,
		DELAY,
		SIS_EXCEPT,
		UNLOCK_GUARDIAN,
		NO_UNIT_DROP,
		UNKNOWN,
		VFX,
		AURA,
		RANGE_TIMER,
		CRITICAL_TIMER,
		IGNORE_DEBUFF,
		HP_EXTEND,
		STACK_SKILL,
		MOTION_SPEED,
		STAT

	}

	public BuffNameType BuffName;

	public string vfx;
	public string vfxnode;
	private VFXObject vfxobject;

	public PassiveSkillDefinition.BuffIcon bufficon;

	/// <summary>
	/// Matched by UnitBuffManager.GetBuffsWithHash.
	/// </summary>
	public uint hashcode;

	public string uniqueID {
		get;
		set;
	}

	/// <summary>
	/// An OTHERS buff with effectRatio 0 counts as neither buff nor debuff, so IsBuff and IsDebuff
	/// can both be false.
	/// </summary>
	public bool IsBuff
	{
		get 
		{
			if (bufftype == BuffType.BUFF) {
				return true;
			} else if (bufftype == BuffType.OTHERS && (float)effectRatio > 0) {
				return true;
			}

			return false;
		}
	}

	public bool IsDebuff
	{
		get 
		{
			if (bufftype == BuffType.DEBUFF) {
				return true;
			} else if (bufftype == BuffType.OTHERS && (float)effectRatio < 0) {
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Becomes DEAD when the countdown reaches zero or when UnitBuffManager marks it; the manager's
	/// next AdvanceBuffs removes DEAD entries.
	/// </summary>
	public State currentState;

	// could be positive (heal, buff) or negative (debuff)
	public ObscuredFloat effectRatio = 0f;

	/// <summary>
	/// effectSpeed drives the visual's playback; buffSpeed scales the countdown in AdvanceTime.
	/// </summary>
	public float effectSpeed = 1.0f;
	public float buffSpeed = 1.0f;

	public enum State {
		LIVE,
		DEAD
	}

	public virtual void Dispose()
	{
		unit = null;
		uniqueID = null;
		props = null;
		leftActiveDurationSec = 0f;
	}

	public BaseBuff ()
	{
		// GetType().ToString() yields the runtime type name, so each subclass looks up its own
		// definition.
		string className = GetType().ToString();
		var def = LocalDatabase.Shared.GetDefinition<BuffDefinition>(className);
		
		if (def != null) {
			props = def.props;
		}
	}

	public virtual float GetBuffStrongValue() {
		return 0.0f;
	}

	/// <summary>
	/// Comparison for sorting with the strongest first: values 3 and 1 return -1 and place a before
	/// b. The base GetBuffStrongValue returns 0, so subclasses that do not override it compare
	/// equal.
	/// </summary>
	public static int SortFuncGroupStrongestBuff (BaseBuff a, BaseBuff b) {
		float aStrongValue = a.GetBuffStrongValue ();
		float bStrongValue = b.GetBuffStrongValue ();

		if (aStrongValue > bStrongValue)
			return -1;
		if (aStrongValue < bStrongValue)
			return 1;
		
		return 0;
	}
	
	public virtual void HandleAttached(BattleUnit unit)
	{
		this.unit = unit;
		currentState = State.LIVE;

		ShowEffect();
	}

	public virtual void HandleActiveBegan() {
		isActive = true;
	}

	public virtual void HandleActiveEnded()
	{
		isActive = false;

		FinishEffect();

		if (onFinished != null) onFinished();
	}

	public virtual void HandleActiveUpdate(float dt_sec) {
	}
	
	// dt_sec: time elapsed
	public virtual void AdvanceTime (float dt_sec)
	{
		if (unit == null) return;

		// With buffSpeed 0.5, a 0.2 s frame counts as 0.1 s, so a 5 s buff lasts 10 s of real
		// time; isIgnoreTimescale keeps real time.
		if (!isIgnoreTimescale) dt_sec *= buffSpeed;
		
		elapsedActiveSec += dt_sec;
		
		// An unlimited (-1) buff never becomes DEAD here. Mathf.Max clamps at zero so the exact ==
		// 0f test matches: 0.05 left minus 0.1 gives 0, not -0.05.
		if (leftActiveDurationSec != -1f) {
			leftActiveDurationSec = Mathf.Max(leftActiveDurationSec - dt_sec, 0f);
			
			if (leftActiveDurationSec == 0f) {
				this.currentState = State.DEAD;
			}
		}
		
		if (isActive) {
			// Subclasses receive the already scaled dt.
			HandleActiveUpdate(dt_sec);
		}
	}

	/// <summary>
	/// Instantiates the prefab under a pooled FxImageController. It plays a scaling animation that
	/// destroys the instance when done, moves the controller each frame above the unit's body
	/// height plus HP bar offset, and releases it to the pool when the unit is disposed.
	/// </summary>
	public static FxImageController SpawnUnitFollowFx(BattleUnit bunit, string prefab_path) {
		GameObject goCast = Object.Instantiate(ResourceManager.GetPrefabByPath (prefab_path)) as GameObject;

		FxImageController new_fx = FxImageController.pool.New();

		// set hierarchy
		goCast.transform.parent = new_fx.transform;
		goCast.transform.Reset();
		new_fx.SetVisual (null, null, null);

		// show
		new_fx.ShowScaling (1.3f, 1, 0.8f, Interpolate.Ease (Interpolate.EaseType.EaseOutExpo), () => {GameObject.DestroyImmediate(goCast);}
			);

		new_fx.OnAdvanceTimingFunc += (float dt_sec) => {
			new_fx.Position = new Vector2(bunit.PosX, bunit.PosY + bunit.CharacterDefinition.bodyHeight * 100 + bunit.CharacterDefinition.uiHpOffsetY * 2);
		};

		// unit disposing
		bunit.OnDisposed += (BattleUnit u) => {
			FxImageController.pool.Release(new_fx);


		};

		return new_fx;
	}

	public void ShowEffect() {
		if (vfx != null && !string.IsNullOrEmpty(vfx) && !unit.IsDead) {
			
			VFXDefinition vfxdata = LocalDatabase.Shared.GetDefinition<VFXDefinition>(vfx);

			// Debuff visuals last as long as the remaining duration. The shared definition's
			// lifetime is changed only while this visual is created.
			var originalLifetime = vfxdata.lifetime;
			if (this.effectRatio < 0 && this.leftActiveDurationSec > 0) {
				vfxdata.lifetime = this.leftActiveDurationSec;
			}
			
			unit.RemoveVFX (vfxdata);
			
			Transform node = unit.transform;
			
			// Falls back to the unit's own transform when the named node is not found.
			if (vfxnode != null && !string.IsNullOrEmpty(vfxnode)) {
				node = unit.FBXCharacter.GetNode(vfxnode);

				if (node == null) {
					node = unit.transform;
				}
			}
			
			if (vfxdata.isscale == false) {
				// offsetX is scaled by 80 and by the side's direction value so it mirrors per
				// army; offsetY is scaled by 100.
				vfxobject = VFXObject.NewGlobalPositionVFX(vfxdata,
				                                           BattleWorldManager.Shared.GetDirectionValue(unit.ArmySide),
				                                           new Vector2(vfxdata.offsetX.Value * 80f * unit.ArmySideDirectionValue, vfxdata.offsetY.Value * 100f),
				                                           node);

			} else {
				vfxobject = VFXObject.NewGlobalPositionVFXScale(vfxdata,
				                                                 SisterSkillHandler.GetVFXScale(unit),
				                                                 BattleWorldManager.Shared.GetDirectionValue(unit.ArmySide),
				                                                 new Vector2(vfxdata.offsetX.Value * 80f * unit.ArmySideDirectionValue, vfxdata.offsetY.Value * 100f),
				                                                 node);
	
			}

			vfxdata.lifetime = originalLifetime;

			// Timed buffs and every UNKNOWN buff get effectSpeed and register the visual with the
			// unit's ActionManager; unlimited (-1) buffs of other names skip this step.
			if (leftActiveDurationSec >= 0 || BuffName == BuffNameType.UNKNOWN) {

				vfxobject.SetSpeed(effectSpeed);

				if (unit.ActionManager != null) {
					unit.ActionManager.AddVFX(vfxobject);
					vfxobject.ActionManager = unit.ActionManager;
				}
			}

			KyExtension.AddLocalZ(vfxobject.transform, -300);
			unit.AddVFX(vfxobject);
			
			// An UNKNOWN buff drops its reference once the unit holds the visual, so FinishEffect
			// and UpdateSpeed no longer reach it.
			if (BuffName == BuffNameType.UNKNOWN) {
				vfxobject = null;
			}
		}
	}

	public void FinishEffect() {
		if (vfxobject != null) {
			if (BuffName != BuffNameType.UNKNOWN) {
				vfxobject.Dispose(true);
				vfxobject = null;
			}
		}
	}

	public void UpdateSpeed(float newSpeed) {
		// effectSpeed changes only when the current visual accepts speed updates; buffSpeed always
		// follows the new speed.
		if (vfxobject != null && vfxobject.updatableSpeed) {
			effectSpeed = newSpeed;
		}

		buffSpeed = newSpeed;
	}

	public override string ToString()
	{
		// Returns null after Dispose.
		return uniqueID;
	}
}

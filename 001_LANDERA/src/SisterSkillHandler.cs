/*
 * Pre-builds pooled visual effects for a skill definition, and when the skill is activated turns
 * the definition's handler entries into target lists and starts one delayed coroutine per entry
 * that applies a buff, clears buffs, changes a world rule or only shows effects. Control enters
 * through HandleFeverButtonPressed, which Start subscribes to the OnScreenButtonPressed delegate
 * and RunOnScreenButtonPressed fires; it checks the battle state, may send an RPC, then calls
 * ActivateSister, which calls ActivateSisterSkill, which uses getTarget and the Handle coroutines.
 * Pooling is static and separate, keyed by VFX prefab name. Two static fields are shared: the
 * instance behind Shared, set in Awake, and uniqueNum, the counter that names every buff and
 * restarts at zero in each Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Reachable from anywhere through Shared, which holds the most recently awakened instance. The
/// coroutines it starts run on this component, so they depend on it staying alive until they
/// finish.
/// </summary>
public class SisterSkillHandler : MonoBehaviour {
	private static SisterSkillHandler _shared = null;
	/// <summary>
	/// Null before any Awake has run and again after OnDestroy, so callers must check it before
	/// use.
	/// </summary>
	public static SisterSkillHandler Shared {
		get { return _shared; }
	}

	/// <summary>
	/// uniqueNum is static, so each new handler restarts buff naming at "SISTER0", whatever earlier
	/// instances had reached.
	/// </summary>
	void Awake() {
		_shared = this;
		uniqueNum = 0;
	}

	/// <summary>
	/// Start runs once per component, so one instance subscribes the fever handler exactly once
	/// through this path.
	/// </summary>
	void Start() {
		AddSisterButton();
	}

	void Update() {
	}

	/// <summary>
	/// Drops every subscriber, not just the fever handler, and clears the static so Shared no
	/// longer returns this instance.
	/// </summary>
	void OnDestroy() {
		onScreenButtonPressed = null;
		_shared = null;
	}

	/// <summary>
	/// Registers pool contexts for every VFX the skill can show: one per handler VFX filled with 10
	/// items, plus InitVFX and BgEffect filled with 2 each. An empty key or an unknown definition
	/// returns with nothing registered. Contexts are keyed by prefab name and created only when
	/// missing, so two handlers naming the same prefab share one context, and the first
	/// registration decides its size. For example, handler VFX on prefab P and a BgEffect on P give
	/// a single context of 10, because the later BgEffect check finds P already present.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager, string siskey) {
		if (string.IsNullOrEmpty(siskey)) {
			return;
		}
		SisterSkillDefinition sdef = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(siskey);
		if (sdef == null) {
			return;
		}
		// Handlers with an empty Vfx are skipped without ending the loop, so later handlers can
		// still register.
		foreach (var function in sdef.handlers) {
			if (string.IsNullOrEmpty(function.Vfx)) {
				continue;
			}

			VFXDefinition vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(function.Vfx);
			// The key is the definition's prefab, not the VFX id, so different VFX ids that point
			// to the same prefab share a pool.
			string pool_key = vfxdef.prefab;

			if (!pool_manager.ExistPoolContext(pool_key)) {
				GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(pool_key, null, null);
				context.ResourceKey = pool_key;
				context.UserTag = null;
				// Grabbing an item activates its GameObject and releasing it deactivates it, so
				// idle pooled effects stay hidden in the scene.
				context.OnGrabItem += new GameObjectDelegate(HandlePool_OnGrabItem);
				context.OnReleaseItem += new GameObjectDelegate(HandlePool_OnReleaseItem);
				// vfxdef is declared inside the loop body, so each delegate captures the
				// definition of its own iteration and builds items of that prefab. Each item is a
				// new container named "VFX_" plus the prefab name, with the prefab instance
				// parented under it and a VFXObject on the container. The container, not the
				// prefab instance, is what the pool hands out.
				context.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c) {
					GameObject container = new GameObject("VFX_" + vfxdef.prefab);
					GameObject newobj = UnityEngine.Object.Instantiate(ResourceManager.GetPrefabByPath(VFXObject.GetPrefabPath(vfxdef))) as GameObject;
					newobj.transform.parent = container.transform;
					newobj.transform.Reset();

					VFXObject new_vfx_object = container.AddComponent<VFXObject>();
					return new_vfx_object.gameObject;
				};

				context.Pooling(10);
			}
		}

		// Same registration for the effect that ActivateSisterSkill shows at activation time when
		// isBG is set, with a smaller pool of 2.
		if (!string.IsNullOrEmpty(sdef.InitVFX)) {
			VFXDefinition vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.InitVFX);

			string pool_key = vfxdef.prefab;

			if (!pool_manager.ExistPoolContext(pool_key)) {
				GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(pool_key, null, null);
				context.ResourceKey = pool_key;
				context.UserTag = null;
				context.OnGrabItem += new GameObjectDelegate(HandlePool_OnGrabItem);
				context.OnReleaseItem += new GameObjectDelegate(HandlePool_OnReleaseItem);
				context.InstantiateFunc = delegate(GameObjectPoolManager.PoolContext _c) {
					GameObject container = new GameObject("VFX_" + vfxdef.prefab);
					GameObject newobj = UnityEngine.Object.Instantiate(ResourceManager.GetPrefabByPath(VFXObject.GetPrefabPath(vfxdef))) as GameObject;
					newobj.transform.parent = container.transform;
					newobj.transform.Reset();

					VFXObject new_vfx_object = container.AddComponent<VFXObject>();
					return new_vfx_object.gameObject;
				};

				context.Pooling(2);
			}
		}

        // Same registration for the background effect that ActivateSisterSkill anchors to a sister
        // or guardian, also with 2 items.
        if ( !string.IsNullOrEmpty(sdef.BgEffect) )
		{
			VFXDefinition vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.BgEffect);

			string pool_key = vfxdef.prefab;
            
            if ( !pool_manager.ExistPoolContext(pool_key) )
			{
				GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(pool_key, null, null);
				context.ResourceKey = pool_key;
				context.UserTag = null;
				context.OnGrabItem += new GameObjectDelegate(HandlePool_OnGrabItem);
				context.OnReleaseItem += new GameObjectDelegate(HandlePool_OnReleaseItem);
				context.InstantiateFunc = delegate( GameObjectPoolManager.PoolContext _c ) 
				{
					GameObject container = new GameObject( "VFX_" + vfxdef.prefab );
					GameObject newobj = UnityEngine.Object.Instantiate( ResourceManager.GetPrefabByPath( VFXObject.GetPrefabPath( vfxdef )) ) as GameObject;
					newobj.transform.parent = container.transform;
					newobj.transform.Reset();

					VFXObject new_vfx_object = container.AddComponent< VFXObject >();
					return new_vfx_object.gameObject;
				};

				context.Pooling( 2 );
			}
        }
	}

	/// <summary>
	/// Shared by every context created here, so all pooled VFX are hidden on release.
	/// </summary>
	static void HandlePool_OnReleaseItem(GameObject go) {
		go.SetActive(false);
	}

	/// <summary>
	/// Reactivates a pooled item when it is handed out again.
	/// </summary>
	static void HandlePool_OnGrabItem(GameObject go) {
		go.SetActive(true);
	}

	/// <summary>
	/// Resolves ALLY and ENEMY relative to side: when side is the player's side, ALLY means the
	/// player's units; for any other side value, ALLY means PlayerFoeSide's units, and ENEMY is the
	/// reverse. Any other target value gives a new empty list, which makes the caller skip that
	/// handler. Units carrying a SIS_EXCEPT buff are then removed from the result, so they are
	/// never affected by a skill.
	/// </summary>
	public List<BattleUnit> getTarget(BattleArmySide side, SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillTargets target) {
		List<BattleUnit> list = null;
		switch (target) {
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillTargets.ALLY:
				if (side == (BattleWorldManager.Shared.PlayerSide)) {
					list = BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerSide, true);
				} else {
					list = BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerFoeSide, true);
				}
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillTargets.ENEMY:
				if (side == (BattleWorldManager.Shared.PlayerSide)) {
					list = BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerFoeSide, true);
				} else {
					list = BattleWorldManager.Shared.GetUnits(BattleWorldManager.Shared.PlayerSide, true);
				}
				break;
			default:
				list = new List<BattleUnit>();
				break;
		}

		// i caches the count and j is stepped back after each removal, so the element shifted into
		// slot j is checked next. Example: [A, B(except), C] at j=1 removes B, j goes to 0 and
		// then back to 1, now C, and i becomes 2, so the loop ends after C.
		for (int i = list.Count, j = 0; j < i; ++j) {
			if (list[j].BuffManager.GetBuffwithName(BaseBuff.BuffNameType.SIS_EXCEPT).Count > 0) {
				list.RemoveAt(j);
				--j;
				i = list.Count;
			}
		}

		return list;
	}

	/// <summary>
	/// Runs the steps in a fixed order. SIS_TIMER buffs fire first, then the world rule may be
	/// reset, both for any ssid. An ssid with no definition is then treated as an addstate key on
	/// the side's front-line unit. Otherwise the method shows the init effect and the background
	/// effect, plays a sound, and starts one coroutine per handler with a start delay that builds
	/// up across handlers. isBG only controls the init effect. isFriend only affects HP handlers.
	/// </summary>
	public void ActivateSisterSkill(string ssid, BattleArmySide side, bool isBG = false, bool isFriend = false) {
		SisterSkillDefinition itfunc = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(ssid);

		List<BattleUnit> units = BattleWorldManager.Shared.GetAllUnits();
		foreach (var u in units) {
			if (!u.IsAlive) {
				continue;
			}

			// Only living units are checked. The foreach casts each entry to SisTimerBuff, so
			// every buff stored under SIS_TIMER must be of that type.
			List<BaseBuff> blist = u.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.SIS_TIMER);
			if (blist.Count > 0) {
				foreach (SisTimerBuff b in blist) {
					bool isActivate = false;

					// effectFrom is read relative to the activating side: ALL always fires, ALLY
					// fires for units on that side, ENEMY for units on any other side. Any other
					// value leaves isActivate false.
					switch (b.effectFrom) {
					case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALL:
						isActivate = true;
						break;
					case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY:
						if (u.ArmySide == side) {
							isActivate = true;
						}
						break;
					case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY:
						if (u.ArmySide != side) {
							isActivate = true;
						}
						break;
					}

					// The buff's stored string is applied to the unit it sits on, not to the
					// activating side's units.
					if (isActivate && b.GetIsActable()) {
						PassiveSkillHandler.InvokeOtherAddstate(b.stringValue, u);

						// An activeTime of -1 gives unlimited firings. Otherwise each firing uses
						// one, and the buff is removed when the count reaches zero. Example:
						// activeTime 2 fires and becomes 1, fires again at the next activation,
						// becomes 0 and is removed.
						if (b.activeTime != -1) {
							--b.activeTime;
							if (b.activeTime == 0) {
								u.BuffManager.RemoveBuff(b.uniqueID);
							}
						}
					}
				}
			}
		}

		// This runs before the definition lookup is checked, so even an ssid with no definition
		// lifts a world rule whose nullity is SISTERSKILL.
		if (BattleWorldManager.Shared.wrHandlerDefinition != null) {
			if (BattleWorldManager.Shared.wrHandlerDefinition.nullity == WorldRuleNullity.SISTERSKILL) {
				BattleWorldManager.Shared.ChangeWorldRule(WorldRule.NO_RULE);
			}
		}

		// A missing definition is not an error here. The ssid itself is passed as an addstate key
		// to the side's front-line unit, or to nobody when there is none, and nothing else of the
		// skill runs.
		if (itfunc == null) {
			BattleUnit fDummy = BattleWorldManager.Shared.GetFrontLineUnit(side);
			if (fDummy != null) {
				PassiveSkillHandler.InvokeOtherAddstate(ssid, fDummy);
			}

			return;
		}

		// ActivateSister passes isBG true, so the player's own activation shows this effect. It is
		// anchored to the camera, with offsets scaled by 80 horizontally and 100 vertically.
		// Example: offsetX 1.5 and offsetY 2 give (120, 200).
		if (itfunc.InitVFX != null && isBG) {
			VFXDefinition vfxDef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(itfunc.InitVFX);
			if (vfxDef != null) {
				VFXObject.NewGlobalPositionVFX(vfxDef, BattleWorldManager.Shared.GetDirectionValue(side), 
				                               new Vector2(vfxDef.offsetX.Value*80f, vfxDef.offsetY.Value *100f),
				                               MovingCamera.Shared.transform);
			}
		}

		// The player's side anchors the background effect to the sister, or to the own guardian in
		// TW scenes. The other side gets it only in PVP and RPvP, on the enemy sister. Both use a
		// fixed offset of (0, 300). In any other scene the opposing side shows no background
		// effect.
		if( itfunc.BgEffect != null )
		{
			VFXDefinition vfxDef = LocalDatabase.Shared.GetDefinition< VFXDefinition >( itfunc.BgEffect );
			if ( vfxDef != null )
			{
				if ( side == BattleWorldManager.Shared.PlayerSide )
				{
					if( GlobalSceneManager.Shared.CurrentSceneType != SceneType.TW )
						VFXObject.NewGlobalPositionVFX( vfxDef, BattleWorldManager.Shared.GetDirectionValue(side), new Vector2( 0f, 300f ), BattleContext.Shared.sister.transform );
					else if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW )
						VFXObject.NewGlobalPositionVFX( vfxDef, BattleWorldManager.Shared.GetDirectionValue(side), new Vector2( 0f, 300f ), TWContext.Shared.ownGuardian.transform );
				}
				else if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP )
					VFXObject.NewGlobalPositionVFX( vfxDef, BattleWorldManager.Shared.GetDirectionValue(side), new Vector2( 0f, 300f ), PvPContext.Shared.enemysister.transform );
				else if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP )
					VFXObject.NewGlobalPositionVFX( vfxDef, BattleWorldManager.Shared.GetDirectionValue(side), new Vector2( 0f, 300f ), RPvPContext.Shared.enemysister.transform );
			}
		}

		// n and -n select the same sound key, so only the magnitude of Priority matters. Any value
		// outside ±1 to ±7, including 0, falls back to the same key as 1.
		switch (itfunc.Priority) {
		case -1:
		case 1: AudioManager.Shared.Play("01_SERA_SKILL", false);
			break;
		case -2:
		case 2: AudioManager.Shared.Play("01_PRESTINA_SKILL", false);
			break;
		case -3:
		case 3: AudioManager.Shared.Play("01_ANUT_SKILL", false);
			break;
		case -4:
		case 4: AudioManager.Shared.Play("01_ARUBURE_SKILL", false);
			break;
		case -5:
		case 5: AudioManager.Shared.Play("01_BELA_SKILL", false);
			break;
		case -6:
		case 6: AudioManager.Shared.Play("01_DIONE_SKILL", false);
			break;
		case -7:
		case 7: AudioManager.Shared.Play("01_CHRONOS_SKILL", false);
			break;
		default: AudioManager.Shared.Play("01_SERA_SKILL", false);
			break;
		}

		// Handlers whose Condition is Finish push every later handler back by their Duration;
		// other handlers start together with the one before them. Example: durations 3 (Finish),
		// 2, 4 (Finish), 5 start at 0, 3, 3 and 7 seconds.
		float waitTime = 0f;
		foreach (var function in itfunc.handlers) {
			// Targets are chosen now, at activation, but each coroutine checks again after its
			// delay that the unit is still in the battle.
			List<BattleUnit> target = getTarget(side, function.Target);
			// continue also skips the waitTime step below, so a Finish handler that finds no
			// targets adds no delay for later handlers.
			if (target.Count == 0) {
				continue;
			}

			switch (function.Stat) {
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.AttDmg:
				StartCoroutine(HandleAtkDmg(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.AttSpd:
				StartCoroutine(HandleAtkSpd(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.DmgReduce:
				StartCoroutine(HandleDamageManipulate(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.HP:
                // With isFriend set, HP handlers are dropped unless this is bot play and the match
                // state is not Matched. Because this is a continue, the handler also adds nothing
                // to waitTime.
                if ((!RaidUI.IsBotPlay || LANDERA.Multi.MatchInfo.Inst.State == LANDERA.Multi.MatchInfo.ESTATE.Matched) && isFriend)
                    continue;
				StartCoroutine(HandleHP(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Stun:
				StartCoroutine(HandleStun(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Entangle:
				StartCoroutine(HandleEntangle(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Purify:
				StartCoroutine(HandleClearDebuff(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Purge:
				StartCoroutine(HandlePurge(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.BuffEnhance:
				StartCoroutine(HandleEnforceBuff(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.OnlyOneTouch:
				StartCoroutine(HandleOnlyOneTouch(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Berserk:
				StartCoroutine(HandleBerserk(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.BloodVine:
				StartCoroutine(HandleBloodVine(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Adrenalin:
				StartCoroutine(HandleAdrenalin(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Tolerance:
				StartCoroutine(HandleTolerance(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Blind:
				StartCoroutine(HandleBlind(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Airborne:
				StartCoroutine(HandleAirborne(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.ResistDebuff:
				StartCoroutine(HandleResistDebuff(target, function, waitTime));
				break;
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.AddState:
				StartCoroutine(HandleAddState(target, function, waitTime));
				break;
            case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.StackSkill:
                StartCoroutine(HandleStackSkill(target, function, waitTime));
                break;
			// UNKNOWN entries only show their visual effects. Stat values with no case here start
			// nothing, but a Finish condition on them still adds their Duration to waitTime.
			case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.UNKNOWN:
				StartCoroutine(HandleUnknown(target, function, waitTime));
				break;
			}

			if (function.Condition == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillConditions.Finish) {
				waitTime += function.Duration;
			}
		}
	}

	/// <summary>
	/// Every Handle coroutine follows this pattern. It waits, looks up the VFX, and for each target
	/// still in the battle spawns a per-target effect when VfxTarget is TARGET, scaled by body
	/// width when isscale is set. It then applies its effect, and finally spawns one
	/// camera-anchored effect when VfxTarget is CAMERA. Here a StatBuff on attack damage is a ratio
	/// buff when valueTarget is AtkDmg. Otherwise the constructor's effectRatio is multiplied by
	/// the unit's base stat for valueTarget. Example: 0.2 with a base stat of 500 gives a flat 100.
	/// </summary>
	IEnumerator HandleAtkDmg(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			// Units removed from the battle during the delay are skipped, so no effect or buff
			// goes to a unit that has left.
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}

			// Post-increment gives "SISTER0" and then "SISTER1", shared by every target, handler
			// and coroutine until the next Awake. SetIsRatio later adds a stat prefix, giving for
			// example "ATK_DMG_SISTER0".
			StatBuff CBuff = new StatBuff(sdef.SkillValue, sdef.Duration, "SISTER" + uniqueNum++);

			// Read from the unit itself as both arguments, so the flat value scales with the
			// target's own stat, not the caster's.
			float baseStat = PassiveSkillHandler.GetBaseStat(u, u, sdef.valueTarget, false);

			CBuff.isResistable = sdef.isResistable;
			// Every buff built in this class sets isAntiResist true, while isResistable and
			// isIgnoreTimescale come from the handler definition.
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;

			bool isValueRatio = SetIsRatio(CBuff, sdef);
			if (isValueRatio) {
				CBuff.isRatioBuff = true;
			} else {
				CBuff.isRatioBuff = false;
				CBuff.effectRatio *= baseStat;
			}

			u.BuffManager.ApplyNewBuff(CBuff);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// Unlike the other handlers, per-target effects are spawned whenever the VFX exists, whatever
	/// VfxTarget says. SetIsRatio is called for its side effects, which set buffID to
	/// ATTACK_PER_SEC and add the "ATK_SPD_" prefix. The buff is then always flat, with SkillValue
	/// used without any base stat.
	/// </summary>
	IEnumerator HandleAtkSpd(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}

			StatBuff CBuff = new StatBuff(sdef.SkillValue, sdef.Duration, "SISTER" + uniqueNum++);
			
			CBuff.isResistable = sdef.isResistable;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;
			
			bool isValueRatio = SetIsRatio(CBuff, sdef);
			CBuff.isRatioBuff = false;
			
			u.BuffManager.ApplyNewBuff(CBuff);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// Builds a DamageManipulateBuff from SkillValue and Duration. SetIsRatio is not called, so the
	/// unique id keeps its plain "SISTERn" form with no stat prefix.
	/// </summary>
	IEnumerator HandleDamageManipulate(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}

			DamageManipulateBuff CBuff = new DamageManipulateBuff(sdef.SkillValue, sdef.Duration, "SISTER" + uniqueNum++);

			CBuff.isResistable = sdef.isResistable;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;

			u.BuffManager.ApplyNewBuff(CBuff);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// The HP buff receives the unit's base stat for valueTarget and a cap taken from valueGreater,
	/// and leaves any use of them to the buff. userId is fixed at -100.
	/// </summary>
	IEnumerator HandleHP(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}
		
		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			HPBuff CBuff = new HPBuff(sdef.SkillValue, sdef.Duration, "SISTER" + uniqueNum++);
			CBuff.userId = -100L;

			CBuff.baseStat = PassiveSkillHandler.GetBaseStat(u, u, sdef.valueTarget, false);
			CBuff.isResistable = sdef.isResistable;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;
			CBuff.valueMax = sdef.valueGreater;
			
			u.BuffManager.ApplyNewBuff(CBuff);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// Uses the parameterless constructor and sets both the stun length and the remaining active
	/// time to Duration. SkillValue is not read, and no unique id is assigned here.
	/// </summary>
	IEnumerator HandleStun(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			StunDebuff CBuff = new StunDebuff();
			CBuff.stunDurationSec = sdef.Duration;
			CBuff.leftActiveDurationSec = sdef.Duration;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;

			u.BuffManager.ApplyNewBuff(CBuff);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// The entangle lasts Duration, and its effectRatio is fixed at 0 whatever SkillValue holds.
	/// </summary>
	IEnumerator HandleEntangle(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}
		
		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			EntangleDebuff CBuff = new EntangleDebuff();
			CBuff.entangleDuration = sdef.Duration;
			CBuff.effectRatio = 0f;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;
			
			u.BuffManager.ApplyNewBuff(CBuff);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// No buff is created. Each remaining target's debuffs are cleared at once, so Duration and
	/// SkillValue have no effect.
	/// </summary>
	IEnumerator HandleClearDebuff(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}

			u.BuffManager.ClearDebuffs();
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// Removes every buff from each remaining target in one call. No new buff is added, and
	/// Duration and SkillValue are not read.
	/// </summary>
	IEnumerator HandlePurge(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			u.BuffManager.ClearBuffs();
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// Hands Duration and SkillValue to the unit's buff manager, which applies them to the buffs
	/// the unit already has.
	/// </summary>
	IEnumerator HandleEnforceBuff(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			u.BuffManager.EnforceBuffs(sdef.Duration, sdef.SkillValue);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// Effects are per target, but the world rule is changed once for Duration after the loop. That
	/// still happens when every target has left the battle during the delay. Only an empty target
	/// list at activation, where the handler is skipped, prevents it.
	/// </summary>
	IEnumerator HandleOnlyOneTouch(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
		}
		BattleWorldManager.Shared.ChangeWorldRule(WorldRule.ONE_TIME_ONE_HIT_ENEMY, sdef.Duration);
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}
	
	/// <summary>
	/// Before adding a new BattleUnitVelaModifier, the first one already on the unit is removed,
	/// matched by exact type, so subclasses are left alone. The buff keeps a reference to the new
	/// modifier. The break right after RemoveModifier stops enumerating the unit's modifier
	/// collection once it has been changed.
	/// </summary>
	IEnumerator HandleBerserk(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			BerserkBuff CBuff = new BerserkBuff(sdef.SkillValue, sdef.Duration, "SISTER" + uniqueNum++);
			CBuff.isResistable = sdef.isResistable;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;

			foreach (var oldMod in u.GetModifiers()) {
				if (oldMod.GetType() == typeof(BattleUnitVelaModifier)) {
					u.RemoveModifier(oldMod);
					break;
				}
			}
			BattleUnitVelaModifier velaMod = new BattleUnitVelaModifier();
			u.AddModifier(velaMod);
			CBuff.mod = velaMod;

			u.BuffManager.ApplyNewBuff(CBuff);

		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// Applies an EntangleVampBuff built from SkillValue and Duration, with the same resist and
	/// time-scale flags as the other buffs.
	/// </summary>
	IEnumerator HandleBloodVine(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			EntangleVampBuff CBuff = new EntangleVampBuff(sdef.SkillValue, sdef.Duration, "SISTER" + uniqueNum++);
			CBuff.isResistable = sdef.isResistable;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;
			
			u.BuffManager.ApplyNewBuff(CBuff);
			
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}
	
	/// <summary>
	/// Shows the per-target effects only. The real effect is a single BOOST_BLOCK world rule for
	/// Duration, set once after the loop.
	/// </summary>
	IEnumerator HandleAdrenalin(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
		}
		BattleWorldManager.Shared.ChangeWorldRule(WorldRule.BOOST_BLOCK, sdef.Duration);
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// The buff value is fixed at 1 whatever SkillValue is. SetIsRatio gives it RESIST_KNOCKBACK
	/// and the "RST_KNOCKBACK_" prefix. Example: the fourth buff created becomes
	/// "RST_KNOCKBACK_SISTER3", with value 1 for Duration seconds.
	/// </summary>
	IEnumerator HandleTolerance(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			StatBuff CBuff = new StatBuff(1f, sdef.Duration, "SISTER" + uniqueNum++);

			CBuff.isResistable = sdef.isResistable;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;
			
			bool isValueRatio = SetIsRatio(CBuff, sdef);
			CBuff.isRatioBuff = false;
			
			u.BuffManager.ApplyNewBuff(CBuff);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// SetIsRatio sets HIT_RATE and the "HIT_RATE_" prefix. The ratio flag is then set to false
	/// here whatever SetIsRatio returned, so SkillValue is applied as a flat amount.
	/// </summary>
	IEnumerator HandleBlind(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			StatBuff CBuff = new StatBuff(sdef.SkillValue, sdef.Duration, "SISTER" + uniqueNum++);
			
			CBuff.isResistable = sdef.isResistable;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;
			
			bool isValueRatio = SetIsRatio(CBuff, sdef);
			CBuff.isRatioBuff = false;
			
			u.BuffManager.ApplyNewBuff(CBuff);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// No buff is created. SkillValue and true are passed straight to the unit's move manager, and
	/// Duration is not read.
	/// </summary>
	IEnumerator HandleAirborne(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			u.MoveManager.HandleFlying(sdef.SkillValue, true);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// A flat StatBuff whose buffID SetIsRatio sets to RESIST_DEBUFF, with the "RST_DEBUFF_" prefix
	/// on its unique id.
	/// </summary>
	IEnumerator HandleResistDebuff(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			StatBuff CBuff = new StatBuff(sdef.SkillValue, sdef.Duration, "SISTER" + uniqueNum++);
			
			CBuff.isResistable = sdef.isResistable;
			CBuff.isAntiResist = true;
			CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;
			
			bool isValueRatio = SetIsRatio(CBuff, sdef);
			CBuff.isRatioBuff = false;
			
			u.BuffManager.ApplyNewBuff(CBuff);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}
	
	/// <summary>
	/// Applies the handler's stringValue to each remaining target through the same addstate path
	/// that SIS_TIMER buffs and unknown skill ids use.
	/// </summary>
	IEnumerator HandleAddState(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
			
			PassiveSkillHandler.InvokeOtherAddstate(sdef.stringValue, u);
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
    }

    /// <summary>
    /// Applies a StackSkillBuff built from SkillValue and Duration. SetIsRatio is not called, so
    /// its id stays "SISTERn".
    /// </summary>
    IEnumerator HandleStackSkill(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        VFXDefinition vfxdef = null;
        if (sdef.Vfx != null)
        {
            vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
        }

        foreach (var u in target)
        {
            if (!BattleWorldManager.Shared.Units.Contains(u))
            {
                continue;
            }
            if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET)
            {
                VFXObject vfx = null;
                if (!vfxdef.isscale)
                {
                    vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
                }
                else
                {
                    vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
                }
                vfx.transform.AddLocalZ(-300f);
            }

            StackSkillBuff CBuff = new StackSkillBuff(sdef.SkillValue, sdef.Duration, "SISTER" + uniqueNum++);

            CBuff.isResistable = sdef.isResistable;
            CBuff.isAntiResist = true;
            CBuff.isIgnoreTimescale = sdef.isIgnoreTimeScale;

            u.BuffManager.ApplyNewBuff(CBuff);
        }
        if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA)
        {
            VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value * 80f, vfxdef.offsetY.Value * 100f), MovingCamera.Shared.transform);
        }
    }

	/// <summary>
	/// Only effects are shown, so an UNKNOWN entry can stage a visual or, with a Finish condition,
	/// a pause between other handlers.
	/// </summary>
	IEnumerator HandleUnknown(List<BattleUnit> target, SisterSkillDefinition.SisterSkillHandlerDefinition sdef, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		VFXDefinition vfxdef = null;
		if (sdef.Vfx != null) {
			vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(sdef.Vfx);
		}

		foreach (var u in target) {
			if (!BattleWorldManager.Shared.Units.Contains(u)) {
				continue;
			}
			if (vfxdef != null && sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.TARGET) {
				VFXObject vfx = null;
				if (!vfxdef.isscale) {
					vfx = VFXObject.NewGlobalPositionVFX(vfxdef, BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				} else {
					vfx = VFXObject.NewGlobalPositionVFXScale(vfxdef, GetVFXScale(u), BattleWorldManager.Shared.GetDirectionValue(u.ArmySide), Vector2.zero, u.transform);
				}
				vfx.transform.AddLocalZ(-300f);
			}
		}
		if (sdef.VfxTarget == SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget.CAMERA) {
			VFXObject.NewGlobalPositionVFX(vfxdef, 1f, new Vector2(vfxdef.offsetX.Value*80f, vfxdef.offsetY.Value *100f), MovingCamera.Shared.transform);
		}
	}

	/// <summary>
	/// Sets the buff's property id and adds a matching prefix to its unique id according to Stat.
	/// It returns true only for AttDmg with valueTarget AtkDmg and for Blind with valueTarget
	/// HITRATE. For any other Stat the buff is left unchanged and the result is false. The prefix
	/// is added after construction, so "SISTER5" on a Blind buff becomes "HIT_RATE_SISTER5".
	/// </summary>
	private static bool SetIsRatio(StatBuff buff, SisterSkillDefinition.SisterSkillHandlerDefinition function) {
		bool result = false;
		switch (function.Stat) {
		case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.AttDmg:
			buff.buffID = BuffPropType.ATTACK_DAMAGE;
			buff.uniqueID = "ATK_DMG_" + buff.uniqueID;
			if (function.valueTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.AtkDmg) {
				result = true;
			}
			break;

		case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.AttSpd:
			buff.buffID = BuffPropType.ATTACK_PER_SEC;
			buff.uniqueID = "ATK_SPD_" + buff.uniqueID;
			break;

		case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.ResistDebuff:
			buff.buffID = BuffPropType.RESIST_DEBUFF;
			buff.uniqueID = "RST_DEBUFF_" + buff.uniqueID;
			break;

		case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Tolerance:
			buff.buffID = BuffPropType.RESIST_KNOCKBACK;
			buff.uniqueID = "RST_KNOCKBACK_" + buff.uniqueID;
			break;

		case SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats.Blind:
			buff.buffID = BuffPropType.HIT_RATE;
			buff.uniqueID = "HIT_RATE_" + buff.uniqueID;
			if (function.valueTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HITRATE) {
				result = true;
			}
			break;
		}

		return result;
	}

	/// <summary>
	/// Maps body width to an effect scale: Small 0.5, Middle 1 and Large 1.3. A null unit, a null
	/// definition or any other width gives 1.
	/// </summary>
	public static float GetVFXScale(VillageUnit u) {
		if (u == null || u.CharDefinition == null) {
			return 1f;
		}

		switch (u.CharDefinition.bodyWidth) {
		case CharacterDefinition.BodyWidth.Small:
			return 0.5f;
		case CharacterDefinition.BodyWidth.Middle:
			return 1f;
		case CharacterDefinition.BodyWidth.Large:
			return 1.3f;
		}

		return 1f;
	}

	/// <summary>
	/// Same mapping as the VillageUnit overload, but a dead unit also gets the neutral scale of 1.
	/// </summary>
	public static float GetVFXScale(BattleUnit u) {
		if (u == null || !u.IsAlive || u.CharacterDefinition == null) {
			return 1f;
		}
		
		switch (u.CharacterDefinition.bodyWidth) {
		case CharacterDefinition.BodyWidth.Small:
			return 0.5f;
		case CharacterDefinition.BodyWidth.Middle:
			return 1f;
		case CharacterDefinition.BodyWidth.Large:
			return 1.3f;
		}
		
		return 1f;
	}

	// events
	private static int uniqueNum;
    /// <summary>
    /// Assigning to the property below replaces every subscriber, while += through the property
    /// keeps the existing ones.
    /// </summary>
    private event VoidDelegate onScreenButtonPressed;
	/// <summary>
	/// += on this property reads the current delegate, combines it with the new one and writes the
	/// result back through the setter. Example: with A subscribed, += B stores A+B. A plain
	/// assignment drops everything that was there before.
	/// </summary>
	public VoidDelegate OnScreenButtonPressed {
		get {
			return onScreenButtonPressed;
		}
		set {
			onScreenButtonPressed = null;
			onScreenButtonPressed = value;
		}
	}
    /// <summary>
    /// Copies the delegate to a local before the null check, then invokes every subscriber in the
    /// order they were added.
    /// </summary>
    public void RunOnScreenButtonPressed() {
        VoidDelegate handler = OnScreenButtonPressed;
        if (handler != null) {
            handler();
        }
    }

	/// <summary>
	/// While true, fever presses are ignored before any state check, so no RPC is sent and nothing
	/// is activated.
	/// </summary>
	public bool isLocked = false;

	/// <summary>
	/// Acts only when fever is READY, the battle controller is RUNNING and the stage is RUNNING. In
	/// RAID, RPvP and TW scenes with multiplayer PLAYING, a confirm RPC is sent first. Activation
	/// then runs locally whether or not the RPC branch was taken.
	/// </summary>
	public void HandleFeverButtonPressed() {
		if (isLocked) {
			return;
		}
		if (BattleContext.Shared.CurrentFeverState == BattleContext.FeverState.READY && BattleController.Shared.CurrentState == BattleController.State.RUNNING && BattleFlowManager.Shared.StageManager.CurrentRunState == BattleStageManager.RunState.RUNNING) {
            if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP || GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
            {
                if (LANDERA.Multi.MultiManager.MultiState == EMULTI_STATE.PLAYING)
                {
                    LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build("RPC_Sister_Confirm"), false);
                }
            }
			ActivateSister();
		}
	}

	/// <summary>
	/// Uses the battle world's own skill key and the player's side. isBG true shows the init
	/// effect, and isFriend false means HP handlers always run. The skill's handler coroutines are
	/// started before fever is activated.
	/// </summary>
	public void ActivateSister() {
		ActivateSisterSkill(BattleWorldManager.Shared.Siskey, BattleWorldManager.Shared.PlayerSide, true, false);
		BattleContext.Shared.ActivateFever();
	}

	/// <summary>
	/// Each call appends another subscription, so calling this again beyond Start makes one press
	/// run the fever handler once more.
	/// </summary>
	public void AddSisterButton() {
		OnScreenButtonPressed += HandleFeverButtonPressed;
	}
}

/*
 * Fires one or more projectiles for a skill and applies the skill's damage, heal and knockback
 * values to whatever they hit. SetupProps reads the definition Hashtable into level-dependent
 * fields, then applies weapon-exclusive overrides, then sorts add-state passive functions into
 * on-hit, on-heal and on-fire lists. AdvanceTime scales time by motion speed and calls Fire on the
 * repeat schedule. Fire runs on-fire passives and chain-timer buffs, creates a projectile, aims
 * it, starts it at FirePosition and subscribes to its events. Spawn and destroy events keep
 * Projectiles current, and after the last shot the handler waits for that list to empty before
 * marking itself dead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// 스킬 - 투사체(defaultProjectileFire)
public class SkillCodeHandler_defaultProjectileFire : SkillCodeHandler
{
	/// <summary>
	/// Live projectiles fired by this handler. HandleProjectileSpawned adds them and
	/// HandleProjectileDestroy removes them, and AdvanceTime stays in WAIT_DIE until the list is
	/// empty before it sets IsDead.
	/// </summary>
	protected List<SkillProjectile> projectiles = new List<SkillProjectile>();
	public List<SkillProjectile> Projectiles {
		get {
			return projectiles;
		}
	}
	 
	// props
	protected string projectileKeyname = null;
	/// <summary>
	/// Set from the "hit.effect" key and passed as hitVFX to both the damage effect and the heal
	/// effect that GetTargetHitEffects builds.
	/// </summary>
	protected string onhitVFX;
	protected SkillLevelVarFloat fireDegree;
	protected SkillLevelVarFloat fireSpeed;
	/// <summary>
	/// The .x and .y keys of one pair fill the same vector object, which whichever key of the pair
	/// is read first creates. In REACH_INCIDENCE_DEGREE mode this field holds a single
	/// SkillLevelVarFloat instead, and BuildReachMoveDirection reads it.
	/// </summary>
	protected object firePosValue = null; // NODE, PARAM, PREFIX, UNIT_FRONT, UNIT_MIDDLE 인 경우 사용; 문자열 혹은 SkillLevelVarFloatVector2
	/// <summary>
	/// Chooses how ReachPosition finds the aim point. Values other than TARGET_ONCE, TARGET_UPDATE
	/// and SELF start from zero before the offset is added.
	/// </summary>
	public SkillReachPosType reachPosType;
	protected SkillLevelVarFloat offsetX;
	protected SkillLevelVarFloat offsetY;
	/// <summary>
	/// Number of shots AdvanceTime fires before it switches to WAIT_DIE. In SERIAL_INTERVALS mode
	/// it is the length of the interval array. Otherwise it is repeatCount at the current level,
	/// truncated to int. Anything below 1 becomes 1, so a level value of 0 or 0.9 still fires one
	/// shot.
	/// </summary>
	public int RepeatCount {
		get {
			int count = (int)repeatCount.GetLevelValue(SkillLevelIndex);
			switch (repeatType) {
				case SkillRepeatType.SERIAL_INTERVALS:
					{
						count = repeatIntervals.Length;
					}
					break;
			}
			return count > 0 ? count : 1;
		}
	}
	/// <summary>
	/// Starts as an empty vector, so the reach.offset.x and reach.offset.y keys can each set their
	/// own half; ReachPosition adds it scaled by 80 and 100.
	/// </summary>
	protected SkillLevelVarFloatVector2 reachOffset = new SkillLevelVarFloatVector2();
	protected SkillLevelVarFloat lifetime;
	/// <summary>
	/// When this is TRUE, ProjectileScalingValue returns the unit's body scale. SetupProps replaces
	/// USE_PARENT_SETTING with the definition's ScalingHandler.
	/// </summary>
	public BodyScalingType ScalingProjectile {
		get {
			return scalingProjectile;
		}
		protected set {
			scalingProjectile = value;
		}
	}
	/// <summary>
	/// Factor applied to every position offset in FirePosition and ReachPosition and to the repeat
	/// offset step in Fire. For example, a body scale of (1.2, 1.2) turns a 0.5 front offset of 40
	/// into 48.
	/// </summary>
	public Vector2 ProjectileScalingValue {
		get {
			if (ScalingProjectile == BodyScalingType.TRUE) {
				return UnitSnapshot.BodyScale;
			}
			return Vector2.one;
		}
	}
	protected SkillLevelVarFloat pushPower;
	protected SkillLevelVarFloat pullPower;
	protected SkillLevelVarFloat flyPower;
	protected SkillLevelVarFloat stunSec;

	/// <summary>
	/// Jump fire point relative to the unit, stored already scaled: pos.jump.x is multiplied by 80
	/// and pos.jump.y by 100, so 0.5 becomes 40 and 50. GetJumpFirePosition and
	/// BuildReachMoveDirectionJump both read these values.
	/// </summary>
	protected float jumpX = 0.0f;
	protected float jumpY = 50.0f;

	/// <summary>
	/// Added on top of the snapshot's own stats when GetTargetHitEffects builds the damage effect.
	/// addVamp is passed on its own as additiveVamp.
	/// </summary>
	protected float addNormalPenetrate = 0.0f;
	protected float addMagicPenetrate = 0.0f;
	protected float addCriticalRatio = 0.0f;
	protected float addCriticalPower = 0.0f;
	protected float addVamp = 0.0f;
	protected float addHitRate = 0.0f;

	protected bool isShaking = false;

	/// <summary>
	/// isChainCheckable makes Fire scan every unit for CHAIN_TIMER buffs. chainCheckList holds the
	/// powers those buffs are matched against; when it is empty, Fire puts the skill level in it.
	/// </summary>
	protected bool isChainCheckable = false;
	protected bool isDodgeCheckable = false;
	protected bool isSubstituteCheckable = true;
	protected List<int> chainCheckList;
	// damage
	protected SkillDamageType damageType = SkillDamageType.MULTIPLIER;
	protected SkillLevelVarFloat damageValue;
	// heal
	protected SkillHealType healType = SkillHealType.VALUE;
	protected SkillLevelVarFloat healValue;
	// repeat
	protected SkillRepeatType repeatType = SkillRepeatType.FIXED_INTERVAL;
	/// <summary>
	/// With FIXED_INTERVAL, FireDelay reads only repeatIntervals[0]. With SERIAL_INTERVALS it reads
	/// the entry at index fireCount, so the first entry is the wait before the first shot.
	/// </summary>
	protected SkillLevelVarFloat repeatCount;
	protected SkillLevelVarFloat[] repeatIntervals = null;
	/// <summary>
	/// Per-shot steps added to the accumulators at the end of Fire, so each shot that reaches that
	/// point moves the next one by one more step.
	/// </summary>
	protected SkillLevelVarFloat repeatChangeOffsetX;
	protected SkillLevelVarFloat repeatChangeOffsetY;
	protected SkillLevelVarFloat repeatChangeDegree;	// 각도는 360도 이상을 할 수 있다.
	protected SkillLevelVarFloat repeatChangeSpeed;

	/// <summary>
	/// When set, FirePosition ends by overwriting y with -152, after every other offset has been
	/// applied.
	/// </summary>
	protected bool forceGround = false;

	//Add state
	public List<string> addstates;
	/// <summary>
	/// Filled by AdaptAddstate and by the runner's additive add-states according to each function's
	/// Target: ENEMY_ONHIT goes to onHits, ON_HEAL goes to onHeals, and anything else goes to
	/// onFires.
	/// </summary>
	public List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction> onHits;
	public List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction> onHeals;
	public List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction> onFires;
	/// <summary>
	/// Copied from the runner in SetupProps and passed on as the damage effect's invokeType.
	/// </summary>
	protected SkillInvokeType _currentInvokeType = SkillInvokeType.UNKNOWN;

	// target vfx
	protected List<VFXDefinition> targetVFXs = new List<VFXDefinition>();
	private BodyScalingType scalingProjectile;
	/// <summary>
	/// Reads each key of props into the fields above. Values are unboxed with direct casts, so a
	/// boxed value of another type, such as a double for a float key, throws InvalidCastException.
	/// Keys arrive in Hashtable order, so when two keys write the same field, such as repeat.count
	/// and repeat.serial or two position families, the one enumerated last decides. After the loop
	/// it resolves scaling, applies weapon overrides and then builds the passive function lists.
	/// </summary>
	public override void SetupProps(Hashtable props, CharacterSkillRunner runner, bool forEditor = false) {
		base.SetupProps(props, runner, false);
		// The lists are recreated on every call, so functions from an earlier setup are not kept.
		this.onHits = new List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction>();
		this.onFires = new List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction>();
		this.onHeals = new List<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction>();
		this.addstates = new List<string>();

		if (runner != null) {
			this._currentInvokeType = runner.CurrentInvokeType;
		}

		foreach (object Okey in props.Keys) {
			string key = Okey as string;

			switch (key) {
				// 1. propertys
				case "projectile":
					projectileKeyname = (string)props[key];
					break;
				// 2. FIRE POSITION
				case "pos.node":
					firePosType = SkillPosType.NODE;
					firePosValue = (string)props[key];
					break;
				case "pos.param":
					firePosType = SkillPosType.PARAM;
					firePosValue = (string)props[key];
					break;
				case "pos.prefix":
					firePosType = SkillPosType.PREFIX;
					// The prefix text must match a SkillPrefixPos.Type member name; Enum.Parse
					// throws on anything else.
					firePosValue = new SkillPrefixPos();
					((SkillPrefixPos)firePosValue).type = (SkillPrefixPos.Type)System.Enum.Parse(typeof(SkillPrefixPos.Type), props[key] as string);
					break;
				case "force.ground":
					forceGround = (bool)props[key];
					break;
				// The .x key fills a and the .y key fills b of the shared vector. A half whose key
				// is absent keeps whatever a new SkillLevelVarFloatVector2 holds.
				case "pos.unit.front.x":
					firePosType = SkillPosType.UNIT_FRONT;
					if (firePosValue == null) firePosValue = new SkillLevelVarFloatVector2();
					((SkillLevelVarFloatVector2)firePosValue).a = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "pos.unit.front.y":
					firePosType = SkillPosType.UNIT_FRONT;
					if (firePosValue == null) firePosValue = new SkillLevelVarFloatVector2();
					((SkillLevelVarFloatVector2)firePosValue).b = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "pos.unit.mid.x":
					firePosType = SkillPosType.UNIT_MIDDLE;
					if (firePosValue == null) firePosValue = new SkillLevelVarFloatVector2();
					((SkillLevelVarFloatVector2)firePosValue).a = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "pos.unit.mid.y":
					firePosType = SkillPosType.UNIT_MIDDLE;
					if (firePosValue == null) firePosValue = new SkillLevelVarFloatVector2();
					((SkillLevelVarFloatVector2)firePosValue).b = SkillLevelVarFloat.Parse(props[key]);
					break;

				// TARGET
				case "pos.target.front.x":
					firePosType = SkillPosType.TARGET_FRONT;
					if (firePosValue == null) firePosValue = new SkillLevelVarFloatVector2();
					((SkillLevelVarFloatVector2)firePosValue).a = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "pos.target.front.y":
					firePosType = SkillPosType.TARGET_FRONT;
					if (firePosValue == null) firePosValue = new SkillLevelVarFloatVector2();
					((SkillLevelVarFloatVector2)firePosValue).b = SkillLevelVarFloat.Parse(props[key]);
					break;
				// Stores a single level-dependent degree. Fire turns it into a direction with
				// BuildReachMoveDirection, and FirePosition traces back from that direction to the
				// screen edge.
				case "pos.reach.degree":
					firePosType = SkillPosType.REACH_INCIDENCE_DEGREE;
					firePosValue = SkillLevelVarFloat.Parse(props[key]);
					break;
				// Only pos.jump.y selects JUMP_POSITION. pos.jump.x just moves the jump point and
				// is read only by the jump calculations.
				case "pos.jump.y":
					firePosType = SkillPosType.JUMP_POSITION;
					jumpY = ((float)props[key] * 100.0f);
					break;
				case "pos.jump.x":
					jumpX = ((float)props[key] * 80.0f);
					break;
				case "offset.x":
					offsetX = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "offset.y":
					offsetY = SkillLevelVarFloat.Parse(props[key]);
					break;
				// 3. FIRE DEGREE AND SPEED
				case "fire.degree":
					fireDegree = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "fire.speed":
					fireSpeed = SkillLevelVarFloat.Parse(props[key]);
					break;

				// 추가: REACH
				case "reach.pos":
					// The text must match a SkillReachPosType member name; Enum.Parse throws on
					// anything else.
					reachPosType = (SkillReachPosType)System.Enum.Parse(typeof(SkillReachPosType), props[key] as string);
					break;
				case "reach.offset.x":
					reachOffset.a = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "reach.offset.y":
					reachOffset.b = SkillLevelVarFloat.Parse(props[key]);
					break;

				case "lifetime":
					lifetime = SkillLevelVarFloat.Parse(props[key]);
					break;

				// 4. fly, push, pull, stun
				case "push":
					pushPower = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "pull":
					pullPower = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "fly":
					flyPower = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "stun":
					stunSec = SkillLevelVarFloat.Parse(props[key]);
					break;
				// 5. Damage
				case "damage.type":
					damageType = (SkillDamageType)System.Enum.Parse(typeof(SkillDamageType), props[key] as string);
					break;
				case "damage.value":
					damageValue = SkillLevelVarFloat.Parse(props[key]);
					break;
				// 6. Heal
				case "heal.type":
					healType = (SkillHealType)System.Enum.Parse(typeof(SkillHealType), props[key] as string);
					break;
				case "heal.value":
					healValue = SkillLevelVarFloat.Parse(props[key]);
					break;
				// 7. Repeat
				case "repeat.count":
					repeatType = SkillRepeatType.FIXED_INTERVAL;
					repeatCount = SkillLevelVarFloat.Parse(props[key]);
					break;
				// Sets only the interval. repeatType stays as repeat.count or repeat.serial set
				// it, or at the FIXED_INTERVAL default.
				case "repeat.interval":
					repeatIntervals = new SkillLevelVarFloat[1];
					repeatIntervals[0] = SkillLevelVarFloat.Parse(props[key]);
					break;
				// Each list entry is one interval, and the list length becomes the count. For
				// example, [0, 0.3, 0.3] fires three shots: the first at once and the rest 0.3
				// apart in scaled time.
				case "repeat.serial":
					repeatType = SkillRepeatType.SERIAL_INTERVALS;
					ArrayList arrayList = (ArrayList)props[key];
					repeatCount = new SkillLevelVarFloat();
					repeatCount.SetSingleValue(arrayList.Count);
					repeatIntervals = new SkillLevelVarFloat[arrayList.Count];
					for (int i = 0; i < arrayList.Count; i++)
						repeatIntervals[i] = SkillLevelVarFloat.Parse(arrayList[i]);
					break;
				// 8. repeat change
				case "repeat.change.offset.x":
					repeatChangeOffsetX = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "repeat.change.offset.y":
					repeatChangeOffsetY = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "repeat.change.degree":
					repeatChangeDegree = SkillLevelVarFloat.Parse(props[key]);
					break;
				case "repeat.change.speed":
					repeatChangeSpeed = SkillLevelVarFloat.Parse(props[key]);
					break;
				// Both key spellings set the same value.
				case "scaling.prj":
				case "scaling.projectile":
					this.ScalingProjectile = SkillCommon.ParseBodyScalingType((bool)props[key]);
					break;
				// Accepts either a single key or a list of keys. List entries are cast to string,
				// and any other value type is ignored.
				case "addState":
					if (props[key] is string)
					{
						string addstate = (string)props[key];
						addstates.Add(addstate);
					}
					else if (props[key] is ArrayList)
					{
						ArrayList result = props[key] as ArrayList;
						foreach (string collectiveAddstate in result)
							addstates.Add(collectiveAddstate);
					}
					break;

				case "hit.effect":
					onhitVFX = (string)props[key];
					break;

				// Accepts an inline definition table, a definition key, or a list that mixes both;
				// Run plays each one at the target.
				case "target.vfx":
					object value = props[key];
					if( value is Hashtable ) {
						targetVFXs.Add(VFXDefinition.Parse(value as Hashtable));
					}
					else if( value is ArrayList ) {
						ArrayList valueArr = value as ArrayList;

						foreach(object element in valueArr) {
							if( element is Hashtable ) {
								targetVFXs.Add(VFXDefinition.Parse(element as Hashtable));
							}
							else if( element is string ) {
								targetVFXs.Add(LocalDatabase.Shared.GetDefinition<VFXDefinition>(element as string));
							}
						}
					}
					else if( value is string ) {
						targetVFXs.Add(LocalDatabase.Shared.GetDefinition<VFXDefinition>(value as string));
					}
					break;

				// These stat keys expect boxed floats and are added to the caster's values when
				// the damage effect is built.
				case "PENETRATE_DEF":
					this.addNormalPenetrate = (float)props[key];
					break;
				case "PENETRATE_RST":
					this.addMagicPenetrate = (float)props[key];
					break;
				case "CRIT_PROB":
					this.addCriticalRatio = (float)props[key];
					break;
				case "CRIT_DMG":
					this.addCriticalPower = (float)props[key];
					break;
				case "VAMP":
					this.addVamp = (float)props[key];
					break;
				case "HITRATE":
					this.addHitRate = (float)props[key];
					break;
				case "shaking":
					this.isShaking = (bool)props[key];
					break;
				case "dodge.checkable":
					this.isDodgeCheckable = (bool)props[key];
					break;
				case "substitute.checkable":
					this.isSubstituteCheckable = (bool)props[key];
					break;
				case "chain.checkable":
					this.isChainCheckable = (bool)props[key];
					break;
				// Each power is truncated to int, so 2.9 becomes 2. A value that is neither a list
				// nor a float leaves the list empty, and Fire then fills it with the level.
				case "chain.power":
					chainCheckList = new List<int>();
					object obj = props[key];
					if( obj is ArrayList ) {
						ArrayList powerList = obj as ArrayList;
						foreach(float power in powerList) {
							chainCheckList.Add((int)power);
						}
					}
					else if (obj is float) {
						chainCheckList.Add ((int)((float)obj));
					}
					break;
			}
		}

		// Resolved after the loop, so the position of the scaling key in the Hashtable does not
		// matter.
		if (this.ScalingProjectile == BodyScalingType.USE_PARENT_SETTING)
		{
			this.ScalingProjectile = this.Definition.ScalingHandler;
		}

		// Weapon overrides run before AdaptAddstate, so any add-state key they add or replace is
		// included when the lists are built.
		if (runner != null &&
		    runner.UnitSnapshot != null &&
		    runner.UnitSnapshot.Unit != null &&
		    runner.UnitSnapshot.Unit.unitDefinition != null &&
		    !string.IsNullOrEmpty (runner.UnitSnapshot.Unit.unitDefinition.weaponExclusiveKey)) {

			UpdateWeaponExclusive (runner.UnitSnapshot.Unit.unitDefinition.weaponExclusiveKey, runner.RawSkillLevelValue);
		}

		// Editor setups keep the add-state keys but do not resolve them into functions.
		if(!forEditor)
		{
			AdaptAddstate();
		}

		// Add-states carried by the runner are sorted into the same three lists after the skill's
		// own ones.
		if(runner != null)
		{
			foreach(string exAddstate in runner.additiveAddStates)
			{
				AddStateDefinition temp = LocalDatabase.Shared.GetDefinition<AddStateDefinition>(exAddstate);
				if(temp == null)
					break;
				foreach(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function in temp.Handler.functions)
				{
					// Each function is tagged with its add-state key and buff icon before it is
					// stored.
					function.keyId = exAddstate;
					function.Bufficon = temp.Bufficon;
					if (function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY_ONHIT)
					{
						this.onHits.Add(function);
					}
					else if(function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ON_HEAL)
          				this.onHeals.Add(function);
					else
					{
          				this.onFires.Add(function);
					}
				}
			}
		}
	}


	/// <summary>
	/// Looks up each key in addstates as an AddStateDefinition and sorts its handler functions into
	/// onHits, onHeals or onFires by Target. Keys with no definition are skipped. It does not clear
	/// the lists first, so calling it twice adds every function twice.
	/// </summary>
	public void AdaptAddstate()
	{
		foreach(string addstate in this.addstates)
		{
			AddStateDefinition temp = LocalDatabase.Shared.GetDefinition<AddStateDefinition>(addstate);
			if(temp != null)
			{
				foreach(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function in temp.Handler.functions)
				{
					function.keyId = addstate;
					function.Bufficon = temp.Bufficon;
					if (function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY_ONHIT)
					{
						this.onHits.Add(function);
					}
					else if(function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ON_HEAL)
          				this.onHeals.Add(function);
					else
					{
          				this.onFires.Add(function);
					}
				}
			}
		}
	}



	/// <summary>
	/// Applies the weapon option's skill hooks that target this handler. A hook matches when its
	/// targetId equals skillName and its targetSkillHandler equals rawLevel, and, if this handler
	/// has a label, when the labels match as well. Numeric targets add changeValue, and string
	/// targets replace or append text. A key with no definition or no hooks changes nothing.
	/// </summary>
	public void UpdateWeaponExclusive(string key, int rawLevel) {

		WeaponOptionDefinition woDefinition = LocalDatabase.Shared.GetDefinition<WeaponOptionDefinition> (key);

		if (woDefinition == null)
			return;
		if (woDefinition.skillHooker.Count == 0) {
			return;
		}

		foreach (WeaponContertDefinition wcDefinition in woDefinition.skillHooker) {
			if (skillName == wcDefinition.targetId && rawLevel == wcDefinition.targetSkillHandler) {
				// A handler without a label accepts a hook with any label.
				if (!string.IsNullOrEmpty(handlerDefinition.label) && handlerDefinition.label != wcDefinition.label) {
					continue;
				}
				switch (wcDefinition.targetObject) {
					case WeaponContertDefinition.TargetObject.DAMAGEVALUE:
						damageValue.AddValue (wcDefinition.changeValue);
						break;
					case WeaponContertDefinition.TargetObject.ONHIT:
						// With exString set, only the first on-hit command whose val equals it is
						// renamed. Otherwise a new RUN_SKILLHANDLER command is appended, which
						// grows the array by one.
						if (!string.IsNullOrEmpty(wcDefinition.exString)) {
							int i = 0;
							for (int count = onHitCommands.Length; i < count; i++) {
								if (onHitCommands [i].val == wcDefinition.exString) {
									onHitCommands [i].val = wcDefinition.changeString;
									break;
								}
							}
						} else {
							if (onHitCommands == null) {
								onHitCommands = new ProjectileHandlerValue[0];
							}

							System.Array.Resize (ref onHitCommands, onHitCommands.Length + 1);
							onHitCommands[onHitCommands.Length-1]=new ProjectileHandlerValue () {
								command = ProjectileHandlerValue.Command.RUN_SKILLHANDLER,
								val = wcDefinition.changeString,
							};
						}
						break;
					case WeaponContertDefinition.TargetObject.ONHITPROB:
						onHitProb = wcDefinition.changeValue;
						break;
					case WeaponContertDefinition.TargetObject.FLY:
						flyPower.AddValue (wcDefinition.changeValue);
						break;
					case WeaponContertDefinition.TargetObject.PUSH:
						pushPower.AddValue (wcDefinition.changeValue);
						break;
					case WeaponContertDefinition.TargetObject.PULL:
						pullPower.AddValue (wcDefinition.changeValue);
						break;
					case WeaponContertDefinition.TargetObject.ADDSTATE:
						if (!string.IsNullOrEmpty(wcDefinition.exString)) {
							int i = 0;
							// Loops over a copy, because writing through the list indexer during a
							// foreach over the list itself would throw InvalidOperationException.
							// Every entry equal to exString is replaced, not only the first.
							foreach (string item in addstates.ToArray()) {
								if (item == wcDefinition.exString) {
									addstates [i] = wcDefinition.changeString;
								}
								i++;
							}
						} else {
							addstates.Add (wcDefinition.changeString);
						}
						break;
					case WeaponContertDefinition.TargetObject.MOVESPEED:
						moveSpeed += wcDefinition.changeValue;
						break;
					case WeaponContertDefinition.TargetObject.LIFETIME:
						lifetime.AddValue (wcDefinition.changeValue);
						break;
					case WeaponContertDefinition.TargetObject.PROJECTILE:
						projectileKeyname = wcDefinition.changeString;
						break;
					case WeaponContertDefinition.TargetObject.REPEATCOUNT:
						repeatCount.AddValue (wcDefinition.changeValue);
						break;
					case WeaponContertDefinition.TargetObject.REPEATINTERVAL:
						// Only the first interval changes, which is the entry FIXED_INTERVAL
						// reads.
						repeatIntervals [0].AddValue (wcDefinition.changeValue);
						break;
				}
			}
		}
	}

	/// <summary>
	/// After the handler's own speed update, each live projectile that allows it takes the new
	/// motion speed.
	/// </summary>
	public override void UpdateMotionSpeed() {
		base.UpdateMotionSpeed ();

		foreach(SkillProjectile projectile in projectiles) {
			if( projectile.IsUpdatableMotionSpeed() ) {
				projectile.UpdateMotionSpeed();
			}
		}
	}
		
	/// <summary>
	/// Builds a throwaway projectile of the configured kind so it can cache its definition's
	/// resources, then disposes of it. Without a projectile key nothing is cached.
	/// </summary>
	public override void Cache() {
		base.Cache ();
		// projectile pool
		if (projectileKeyname != null) {
			SkillProjectileDefinition definition = SkillProjectileDefinition.Get(projectileKeyname);
			SkillProjectile proj = SkillProjectile.New(definition.aiName);
			proj.Cache(definition);
			proj.Dispose();
		}
	}

	/// <summary>
	/// Uses the same throwaway-projectile pattern to add the projectile's prefabs to prefab_params.
	/// </summary>
	public override void GetPoolingPrefabs(List<ResourceManager.PoolItemParam> prefab_params) {
		base.GetPoolingPrefabs (prefab_params);

		if (projectileKeyname != null) {
			SkillProjectileDefinition definition = SkillProjectileDefinition.Get(projectileKeyname);
			SkillProjectile proj = SkillProjectile.New(definition.aiName);
			proj.GetPoolingPrefabs(definition, prefab_params);
			proj.Dispose();
		}
	}

	/// <summary>
	/// Pre-pools whatever the stored passive functions in all three lists may need at run time.
	/// </summary>
	public override void PoolingAddstate ()
	{
		base.PoolingAddstate ();

		foreach(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function in this.onHits)
		{
			PoolOneAddstate(function);
		}

		foreach(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function in this.onFires)
		{
			PoolOneAddstate(function);
		}

		foreach(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function in this.onHeals)
		{
			PoolOneAddstate(function);
		}
	}

	/// <summary>
	/// Pools the skill named by a UseSkill function and recurses into the add-state named by a
	/// COUNT or CHECK_BUFF function. For any function with a VFX key, it creates a pool of 10
	/// instances for that prefab unless the pool already exists. Null functions and unknown VFX
	/// keys are skipped.
	/// </summary>
	public void PoolOneAddstate(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function)
	{
		if(function == null)
			return;
		if(function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseSkill)
		{
			ResourceManager.Shared.PoolOneSkill(function.SkillName, (GameObjectPoolManager)ResourceManager.Shared.defaultPoolManager);
		}
		else if(function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.COUNT
			|| function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CHECK_BUFF)
		{
			if(!string.IsNullOrEmpty(function.StringValue))
			{
				AddStateDefinition addstate = LocalDatabase.Shared.GetDefinition<AddStateDefinition>(function.StringValue);
				if(addstate != null)
					foreach(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction onef in addstate.Handler.functions)
						PoolOneAddstate(onef);
			}
		}
		
		if(!string.IsNullOrEmpty(function.Vfx))
		{
			VFXDefinition vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(function.Vfx);
			if(vfxdef == null)
				return;
			string key = vfxdef.prefab;
			// There is one pool per prefab path, so functions that share a VFX pool it only once.
			if( ResourceManager.Shared.defaultPoolManager.ExistPoolContext(key) ) return;
			
			
			GameObjectPoolManager.PoolContext ctx = ResourceManager.Shared.defaultPoolManager.GetOrNewPoolContext(key, null, null);

			ctx.ResourceKey = key;
			ctx.UserTag = null;
			ctx.OnGrabItem += HandlePool_OnGrabItem;
			ctx.OnReleaseItem += HandlePool_OnReleaseItem;
			// Each pooled item is an empty container named after the prefab. The instantiated
			// prefab sits inside it as a child with its transform reset, and the VFXObject
			// component sits on the container.
			ctx.InstantiateFunc = (_c) => {
				GameObject container = new GameObject("VFX_"+vfxdef.prefab);
				GameObject go = UnityEngine.Object.Instantiate(ResourceManager.GetPrefabByPath(VFXObject.GetPrefabPath(vfxdef))) as GameObject;
				go.transform.parent = container.transform;
				KyExtension.Reset(go.transform);
				
				VFXObject vfxObject = container.AddComponent<VFXObject>();

				return vfxObject.gameObject;
			};
			ctx.Pooling(10);
		}
	}

	/// <summary>
	/// Pooled items are hidden when released and shown when grabbed.
	/// </summary>
	private void HandlePool_OnReleaseItem (GameObject go)
	{
		go.SetActive (false);
	}

	private void HandlePool_OnGrabItem (GameObject go)
	{
		go.SetActive(true);
	}
	
	public override void Dispose() {
		base.Dispose();
	}

	/// <summary>
	/// FIRING lasts while shots remain. WAIT_DIE lasts from the last shot until every projectile is
	/// destroyed.
	/// </summary>
	public enum CodeHandlerState { FIRING, WAIT_DIE }
	public CodeHandlerState CurrentState {
		get {
			return currentState;
		}
		set {
			CodeHandlerState before = CurrentState;
			currentState = value;
			if( before != CurrentState ) {
			}
		}
	}

	/// <summary>
	/// After the base run, spawns each target VFX at the current target's position plus the
	/// definition offset, scaled by 80 in x and 100 in y. The facing is 1 for the left side and -1
	/// otherwise. With no target, no VFX is spawned.
	/// </summary>
	public override void Run (Hashtable param)
	{
		base.Run (param);

		if (targetVFXs.Count > 0) 
		{
			float direction;
			if( UnitSnapshot.ArmySide == BattleArmySide.LEFT_SIDE ) direction = 1;
			else direction = -1;
			
			BattleUnit targetUnit = GetTargetUnit();
			if(targetUnit != null)
			foreach (VFXDefinition vfxDef in targetVFXs)
			{
				VFXObject.NewGlobalPositionVFX (vfxDef, direction, new Vector2(targetUnit.transform.position.x + vfxDef.offsetX.Value*80.0f
					, targetUnit.transform.position.y + vfxDef.offsetY.Value*100.0f));
			}
		}
	}

	/// <summary>
	/// Fire timing uses time scaled by motion speed, so at speed 2 the same interval passes twice
	/// as fast. The while loop can fire several shots in one call: with an interval of 0.2 and a
	/// scaled dt of 0.5, it fires two and keeps 0.1 for the next call. When FireDelay is 0, every
	/// remaining shot fires at once, and only the RepeatCount check ends the loop.
	/// </summary>
	public override void AdvanceTime (float dt_sec) {
		if( IsDead || isDisposed ) return;

		base.AdvanceTime (dt_sec);
		// Scaled after the base call, which therefore receives the unscaled time.
		dt_sec *= GetMotionSpeed();

		switch (CurrentState) {
			case CodeHandlerState.FIRING:
			{
				fireElapsedSec += dt_sec;
				while (fireElapsedSec >= FireDelay) {
					fireElapsedSec -= FireDelay;
					Fire();
					// Checked right after each shot, so FireDelay is never read with fireCount
					// past the last serial interval.
					if (fireCount >= RepeatCount) {
						CurrentState = CodeHandlerState.WAIT_DIE;
						break;
					}
				}
				break;
			}
			case CodeHandlerState.WAIT_DIE: {
				// Projectiles is maintained by the spawn and destroy handlers, so the handler dies
				// only after its last projectile is destroyed.
				if (Projectiles.Count == 0) IsDead = true;
					break;
			}
		}
	}

	private CodeHandlerState currentState = CodeHandlerState.FIRING;
	/// <summary>
	/// fireCount counts every shot, whether fired or skipped, and indexes the serial intervals.
	/// fireElapsedSec carries leftover scaled time from one call to the next.
	/// </summary>
	private int fireCount = 0;
	private float fireElapsedSec = 0.0f;

	/// <summary>
	/// With no intervals configured this is 0, so every shot fires in the first AdvanceTime call.
	/// </summary>
	public float FireDelay {
		get {
			if (repeatIntervals == null || repeatIntervals.Length == 0) return 0.0f;
			switch (repeatType) {
				case SkillRepeatType.FIXED_INTERVAL: {
					return repeatIntervals[0].GetLevelValue(SkillLevelIndex);
				}
				case SkillRepeatType.SERIAL_INTERVALS: {
					return repeatIntervals[fireCount].GetLevelValue(SkillLevelIndex);
				}
			}
			return 0.0f;
		}
	}

	/// <summary>
	/// Start position of the next projectile, read when Fire runs it. The base point comes from
	/// firePosType; then offset, the accumulated repeat offset and forceGround are applied in that
	/// order. Level values are scaled by 80 in x and 100 in y and by ProjectileScalingValue. For
	/// example, a front offset of (0.5, 0.2) at scale 1 with direction multiplier 1 adds (40, 20)
	/// to (FrontPosX, Position.y).
	/// </summary>
	public Vector2 FirePosition {
		get {
			Vector2 value = Vector2.zero;
			switch (firePosType) {
				case SkillPosType.NODE: {
					value = UnitSnapshot.GetNodeWorldPosition(firePosValue as string);
					break;
				}
				case SkillPosType.PARAM: {
					// runParam must hold a SkillProjectile.HitData under the configured name.
					// Without runParam, the position stays at zero and the handler name is logged.
					if(runParam != null)
					{
						// runner.runParameters는 타겟의 정보가 들어있음 (발사되는거기 때문)
						SkillProjectile.HitData data = (SkillProjectile.HitData)runParam[firePosValue as string];
						value = data.position;
					}
					else
					{
						Debug.LogError(this.Definition.codeHandlerName);
					}
					break;
				}
				case SkillPosType.PREFIX: {
					value = ((SkillPrefixPos)firePosValue).GetValue(UnitSnapshot.ArmySide);
					break;
				}
				case SkillPosType.UNIT_FRONT: {
					// 뒤집어진 경우 X 좌표도 뒤집어야 한다.
					Vector2 sizedPos = KyExtension.MulEach(((SkillLevelVarFloatVector2)firePosValue).GetLevelValue (SkillLevelIndex), new Vector2(80.0f, 100.0f));
					sizedPos.x *= ArmySideDirectionMultiplier;
					sizedPos = KyExtension.MulEach(sizedPos, ProjectileScalingValue);
					value = sizedPos + new Vector2 (UnitSnapshot.FrontPosX,
						UnitSnapshot.Position.y);
					break;
				}
				case SkillPosType.UNIT_MIDDLE: {
					// 뒤집어진 경우 X 좌표도 뒤집어야 한다.
					Vector2 sizedPos = KyExtension.MulEach(((SkillLevelVarFloatVector2)firePosValue).GetLevelValue (SkillLevelIndex), new Vector2(80.0f, 100.0f));
					sizedPos.x *= ArmySideDirectionMultiplier;
					sizedPos = KyExtension.MulEach(sizedPos, ProjectileScalingValue);
					value = sizedPos + UnitSnapshot.Position;
					break;
				}
				// p3 lies 4800 units from ReachPosition along ReachMoveDirection. The fire point
				// is where the line through ReachPosition and p3 meets the screen edge widened by
				// 10. BuildReachMoveDirection must run first, and Fire calls it before reading
				// this.
				case SkillPosType.REACH_INCIDENCE_DEGREE:
				{
					Vector2 direction = KyExtension.Invert(ReachMoveDirection);
					direction *= 4800.0f;
					Vector2 p2 = ReachPosition;
					Vector2 p3 = KyExtension.Invert(direction) + ReachPosition;
					value = GetScreenOutIntersection(10.0f, new Line2d(p2, p3));
					break;
				}
				// The result is the unit's position moved by jumpX toward its facing and up by
				// jumpY, as computed in GetJumpFirePosition.
				case SkillPosType.JUMP_POSITION: {
					Vector2 direction = KyExtension.Invert(ReachMoveDirection);
					direction *= 4800.0f;
					Vector2 p2 = ReachPosition;
					Vector2 p3 = KyExtension.Invert(direction) + ReachPosition;
					value = GetJumpFirePosition(0.0f, new Line2d(p2, p3));
					break;
				}
				case SkillPosType.TARGET_FRONT: {
					// Unlike the unit cases, 0.5 is added to x before scaling, so a zero offset
					// starts 40 units in front of the target before the direction multiplier is
					// applied.
					Vector2 sizedPos = ((SkillLevelVarFloatVector2)firePosValue).GetLevelValue (SkillLevelIndex)+new Vector2(0.5f, 0.0f);
					sizedPos = KyExtension.MulEach(sizedPos, new Vector2(80.0f, 100.0f));
					sizedPos.x *= ArmySideDirectionMultiplier;
					sizedPos = KyExtension.MulEach(sizedPos, ProjectileScalingValue);
					value = sizedPos + GetTargetUnitPosition();
					break;
				}
			}
			// offsetX follows ArmySideDirectionValue and offsetY does not, so a y offset moves
			// shots from both sides the same way.
			value.x += offsetX.GetLevelValue (SkillLevelIndex) * 80.0f * ProjectileScalingValue.x * UnitSnapshot.ArmySideDirectionValue;
			value.y += offsetY.GetLevelValue (SkillLevelIndex) * 100.0f * ProjectileScalingValue.y;

			// 2016/07/01 add for BEGL-1059
			value += KyExtension.MulEach(KyExtension.MulEach (repeatAccumOffset, new Vector2(80.0f, 100.0f)), ProjectileScalingValue);

			// 강제로 땅바닥에서 발사해야한다.
			if(forceGround)
				value.y = -152.0f;
			
			return value;
		}
	}

	/// <summary>
	/// Turns the configured degree into the travel direction: (1, 0) is rotated by the degree and
	/// negated, and x is mirrored for the right side. In REACH_INCIDENCE_DEGREE mode this must run
	/// before FirePosition is read, because that position is traced back from this direction.
	/// </summary>
	protected void BuildReachMoveDirection()
	{
		float degree = ((SkillLevelVarFloat)firePosValue).GetLevelValue(SkillLevelIndex);
			
			Vector2 result = KyExtension.Invert(KyExtension.Rotate(new Vector2(1f, 0),degree));
			
			if (UnitSnapshot.ArmySide == BattleArmySide.RIGHT_SIDE)
			{
				result = KyExtension.InvertX(result);
			}
			
			reachMoveDirection = result;
	}
	
	/// <summary>
	/// Aims from the jump point down at the target. x is the horizontal gap between the target and
	/// the jump point, and the degree is 180 minus the drop angle: jumpY 50 and a gap of 50 give
	/// atan(1) = 45 and a degree of 135. Without a target the degree is 140. A gap of 0 makes y/x
	/// infinite, so atan gives 90 and the degree is 90.
	/// </summary>
	protected void BuildReachMoveDirectionJump()
	{
		float degree = 140.0f;
		// 타겟이 앞에 있는 경우
			if(GetTargetUnit() != null)
			{
				float x = Mathf.Abs(GetTargetUnit().PosX - UnitSnapshot.PosX-jumpX*UnitSnapshot.ArmySideDirectionValue);
				float y = jumpY;
				degree = 180.0f - Mathf.Atan(y/x)*Mathf.Rad2Deg;
			}
		
		Vector2 result = KyExtension.Invert(KyExtension.Rotate(new Vector2(1f, 0),degree));
		
		if (UnitSnapshot.ArmySide == BattleArmySide.RIGHT_SIDE)
		{
			result = KyExtension.InvertX(result);
		}
		
		reachMoveDirection = result;
	}
	
	private Vector2 reachMoveDirection = Vector2.zero;
	public Vector2 ReachMoveDirection {
		get {
			return reachMoveDirection;
		}
	}
	/// <summary>
	/// Builds the camera view rectangle, widened by outter_margin on every side. Returns the first
	/// crossing of line with its top, left, bottom and right edges, checked in that order, and
	/// throws when no edge reports a crossing.
	/// </summary>
	protected Vector2 GetScreenOutIntersection(float outter_margin, Line2d line) {
		Vector2 screenPos = MovingCamera.Shared.Position;
		Vector2 screenSize = ScreenHelper.Shared.CameraViewSize;
		
		float left = screenPos.x - screenSize.x/2.0f - outter_margin;
		float right = screenPos.x + screenSize.x/2.0f + outter_margin;
		float top = screenPos.y + screenSize.y/2.0f + outter_margin;
		float bottom = screenPos.y - screenSize.y/2.0f - outter_margin;
		
		
		Vector2 p1 = new Vector2(left, top);
		Vector2 p2 = new Vector2(right, top);
		Vector2 p3 = new Vector2(left, bottom);
		Vector2 p4 = new Vector2(right, bottom);
		
		Line2d[] lines = new Line2d[] {
			new Line2d(p1, p2),
			new Line2d(p1, p3),
			new Line2d(p3, p4),
			new Line2d(p4, p2)
		};
		
		bool success = false;
		
		foreach(Line2d checkline in lines)
		{
			Vector2 intersection = KyUtil.GetLineIntersectionPoint(checkline, line, out success);
			if(success)
				return intersection;
		}
		
		throw new System.Exception("no intersection");
	}
	
	/// <summary>
	/// Returns the unit's position shifted by jumpX in its facing direction and by jumpY upward;
	/// with the defaults that is 50 above the unit.
	/// </summary>
	protected Vector2 GetJumpFirePosition(float outter_margin, Line2d line)
	{
		Vector2 screenPos = MovingCamera.Shared.Position;
		Vector2 screenSize = ScreenHelper.Shared.CameraViewSize;
		
		Vector2 position = new Vector2(UnitSnapshot.PosX + jumpX*UnitSnapshot.ArmySideDirectionValue, UnitSnapshot.Position.y+jumpY);
		
		return position;
	}
	
	/// <summary>
	/// Aim point plus reachOffset, scaled by 80 and 100 and by ProjectileScalingValue, with the x
	/// offset added on the left side and subtracted otherwise. TARGET_ONCE takes the target's
	/// position at the first shot and reuses it, while TARGET_UPDATE reads it on every call. SELF
	/// starts from the raw offset values before the scaled offset is added, so an offset of (1,
	/// 0.5) on the left side at scale 1 gives (81, 50.5).
	/// </summary>
	public Vector2 ReachPosition {
		get {
			Vector2 value = Vector2.zero;
			switch (reachPosType) {
				case SkillReachPosType.TARGET_ONCE: {
					// The cached point is refreshed only while fireCount is 0, so reads before or
					// during the first shot set it and later shots reuse it.
					if( fireCount == 0 ) {
						value = reachTargetLastPos = GetTargetUnitPosition();
						
						break;
					}
					else {
						value = reachTargetLastPos;
						break;
					}
				}
				case SkillReachPosType.TARGET_UPDATE:
					value = GetTargetUnitPosition ();
					break;
					case SkillReachPosType.SELF: 
					value.x = this.reachOffset.a.GetLevelValue(this.SkillLevelIndex);
					value.y = this.reachOffset.b.GetLevelValue (this.SkillLevelIndex);
					break;
			}
			if (UnitSnapshot.ArmySide == BattleArmySide.LEFT_SIDE) {
				value.x = value.x + this.reachOffset.a.GetLevelValue (this.SkillLevelIndex) * 80.0f * ProjectileScalingValue.x;
			}
			else
			{
				value.x -= this.reachOffset.a.GetLevelValue (this.SkillLevelIndex) * 80.0f * ProjectileScalingValue.x;
			}
			value.y += this.reachOffset.b.GetLevelValue (this.SkillLevelIndex) * 100.0f * ProjectileScalingValue.y;
			return value;
		}
	}

	private Vector2 reachTargetLastPos;

	/// <summary>
	/// Picks a target by TargetArmySide, TargetMethod and targetMethodKey among the units within
	/// SkillActionRange of the snapshot's position and body width. The result may be null and can
	/// change between calls as units move.
	/// </summary>
	public BattleUnit GetTargetUnit()
	{

		return BattleWorldManager.Shared.GetTargetUnit(TargetArmySide, TargetMethod, BattleWorldManager.Shared.GetActionRangedUnits(UnitSnapshot.PosX
			, UnitSnapshot.BodyWidth ,SkillActionRange), targetMethodKey);
	}
	
	/// <summary>
	/// With no target, the fallback point is 240 units ahead of the unit in its facing direction,
	/// so aiming always has a point.
	/// </summary>
	protected Vector2 GetTargetUnitPosition()
	{
		BattleUnit targetUnit = GetTargetUnit();
		if(targetUnit == null)
			return 240f * UnitSnapshot.ArmySideDirectionValue * Vector2.right + UnitSnapshot.Position;
		return targetUnit.Position;
	}

	/// <summary>
	/// Base degree plus the steps added after earlier shots; a base of 10 with repeat.change.degree
	/// 5 gives 10, 15 and 20 for three shots.
	/// </summary>
	public float FireDegree {
		get {
			return fireDegree.GetLevelValue (SkillLevelIndex) + repeatAccumDegree;
		}
	}

	/// <summary>
	/// Base speed plus the accumulated speed steps, built up the same way as FireDegree.
	/// </summary>
	public float FireSpeed {
		get {
			return fireSpeed.GetLevelValue (SkillLevelIndex) + repeatAccumSpeed;
		}
	}
	
	/// <summary>
	/// Accumulators advanced at the end of Fire. They start at zero and this class only ever adds
	/// to them.
	/// </summary>
	private Vector2 repeatAccumOffset = Vector2.zero;
	private float repeatAccumDegree;
	private float repeatAccumSpeed;

	/// <summary>
	/// Fires one shot. For a live unit, it first runs the on-fire passives and refreshes
	/// UnitSnapshot, so damage, crit and penetration read later come from the updated unit. A dead
	/// or missing unit's shot only advances fireCount and skips the repeat step. It then processes
	/// chain-timer buffs, builds and aims the projectile, hooks its events, runs it at FirePosition
	/// with the level's lifetime, and plays the fire sound.
	/// </summary>
	private void Fire() {
		// A dead unit's NODE-positioned shots, like any other dead or missing unit's, are counted
		// but not fired (with its unit gone the snapshot has no node position and no critical rate),
		// so the repeat sequence still ends.
		bool forceFire = UnitSnapshot.IsDead && firePosType == SkillPosType.NODE;

		if (forceFire == false) {
			BattleUnit unit = BattleWorldManager.Shared.GetUnit(UnitSnapshot.UniqueID);
			if (unit != null && unit.IsAlive)
			{
				if (this.onFires.Count > 0)
				{
					for (int i = 0; i < this.onFires.Count; i++)
					{
						PassiveSkillHandler.HandleOnFirePassive(this.onFires[i], unit, this.level, false);
					}
					// The snapshot is refreshed only when there were on-fire passives to run.
					this.UpdateSnapshot(unit);
				}
			}
			else {
				fireCount++;
				return;
			}

			if(isChainCheckable == true) 
			{
				List<BattleUnit> unitList = BattleWorldManager.Shared.GetAllUnits();
				foreach(BattleUnit target in unitList) 
				{
					if(target.IsAlive)
					{
						// A CHAIN_TIMER buff triggers when its effectFrom accepts this unit's
						// relation to the buffed unit. For example, ALLY needs the same side, and
						// ALL_EXCEPT needs a different character keyname.
						List<BaseBuff> chainTimerBuffList = target.BuffManager.GetBuffwithName (BaseBuff.BuffNameType.CHAIN_TIMER);
						if(chainTimerBuffList.Count > 0)
						{
							foreach(ChainTimerBuff buff in chainTimerBuffList)
							{
								bool result = false;
								switch(buff.effectFrom)
								{
								case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALL:
									result = true;
									break;
								case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY:
									if(target.ArmySide == unit.ArmySide)
										result = true;
									break;
								case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY:
									if(target.ArmySide != unit.ArmySide)
										result = true;
									break;
								case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ONESELF:
									if(target.UniqueID == unit.UniqueID)
										result = true;
									break;
								case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY_EXCEPT:
									if(target.ArmySide == unit.ArmySide && target.CharacterDefinition.keyname != unit.CharacterDefinition.keyname)
										result = true;
									break;
								case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALL_EXCEPT:
									if(target.CharacterDefinition.keyname != unit.CharacterDefinition.keyname)
										result = true;
									break;
								}

								if( result ) {
									if( chainCheckList == null ) {
										chainCheckList = new List<int>();
									}

									// With no configured powers the skill level is used, and it
									// stays in the list for later shots.
									if (chainCheckList.Count == 0) {
										chainCheckList.Add(level);
									}

									if (buff.GetIsActable() && buff.GetIsSamePower (chainCheckList)) {
										PassiveSkillHandler.InvokeOtherAddstate (buff.stringValue, target, null, level, -1L, false, 0.0f, 0.0f);
										// An activeTime of -1 means no limit. Otherwise each
										// trigger uses one, so a buff with 2 left is removed after
										// its second trigger.
										if (buff.activeTime != -1) {
											buff.activeTime--;
											if (buff.activeTime == 0) {
												target.BuffManager.RemoveBuff (buff.uniqueID);
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// 발사
			SkillProjectileDefinition proj = SkillProjectileDefinition.Get(projectileKeyname);
			SkillProjectile projectile = SkillProjectile.New(proj.aiName);

			// Setup comes before the direction and speed are set on the projectile.
			projectile.Setup(this, proj);

			switch (firePosType) {
				case SkillPosType.REACH_INCIDENCE_DEGREE:
				{
					BuildReachMoveDirection();
					projectile.MoveDirection = ReachMoveDirection;
					break;
				}
				case SkillPosType.JUMP_POSITION:
				{
					BuildReachMoveDirectionJump();
					projectile.MoveDirection = ReachMoveDirection;
					break;
				}
				default:
				{
					// The default aim rotates (1, 0) by FireDegree and then mirrors x for the
					// right side, so a given degree means the same thing on both sides.
					projectile.MoveDirection = KyExtension.Rotate(new Vector2(1f, 0), FireDegree);
					
					if ( UnitSnapshot.ArmySide == BattleArmySide.RIGHT_SIDE )
						projectile.MoveDirection = KyExtension.InvertX(projectile.MoveDirection);
					break;
				}
			}
			
			projectile.VelocityPower = FireSpeed;

			// The handlers are attached before Run, so events raised during Run reach them.
			projectile.OnHit += HandleProjectileHit;
			projectile.OnSpawned += HandleProjectileSpawned;
			projectile.OnStayAlive += HandleProjectileStayAlive;
			projectile.OnScaleAniFin += HandleProjectileScaleAniFinished;
			projectile.OnDieing += HandleProjectileDieing;
			projectile.OnDestory += HandleProjectileDestroy;
			projectile.OnStun += HandleProjectileStun;

			// FirePosition is read here, after the reach direction above has been built, so reach
			// modes trace back from the current direction.
			projectile.Run(this.lifetime.GetLevelValue(this.SkillLevelIndex), this.FirePosition);

			if (proj.fireSfxDefinition != null) {
				// The sound plays at the handler's motion speed and is handed to the action
				// manager when one exists.
				AudioContext audioContext = AudioManager.Shared.Play(proj.fireSfxDefinition, false, GetMotionSpeed());
				if (GetActionManager () != null) {
					GetActionManager ().AddSFX (audioContext);
				}
			}
		}

		fireCount++;
		
		//2016/07/01 add for BEGL-1059 반복일때 다음 화살한테
		repeatAccumOffset.x += repeatChangeOffsetX.GetLevelValue(SkillLevelIndex)*this.ProjectileScalingValue.x;
		repeatAccumOffset.y += repeatChangeOffsetY.GetLevelValue(SkillLevelIndex)*this.ProjectileScalingValue.y;
		
		repeatAccumDegree += repeatChangeDegree.GetLevelValue (SkillLevelIndex);
		repeatAccumSpeed += repeatChangeSpeed.GetLevelValue (SkillLevelIndex);
	}

	/// <summary>
	/// Replaces the snapshot that every later damage, crit and position read uses with the unit's
	/// current state.
	/// </summary>
	private void UpdateSnapshot(BattleUnit unit) {
		UnitSnapshot = unit.GetCurrentStateSnapshot();
	}

	/// <summary>
	/// Each hit produces a damage effect and a heal effect. The damage stats combine snapshot
	/// values with this skill's additions, except the crit ratio, which reads CriticalRate from the
	/// snapshot's Unit.
	/// </summary>
	public override BattleEffect[] GetTargetHitEffects() {
		return new BattleEffect[] {
			new BattleEffectDamage()
			{
				OwnerUID = UnitSnapshot.UniqueID
				, damage = GetDamage()
				, fly = this.flyPower.GetLevelValue(this.SkillLevelIndex)
				, push = this.pushPower.GetLevelValue(this.SkillLevelIndex)
				, pull = this.pullPower.GetLevelValue(this.SkillLevelIndex)
				, stun = this.stunSec.GetLevelValue(this.SkillLevelIndex)
				, onHitsEffect = KyExtension.Clone<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction>(this.onHits)
				, level = this.level
				, hitVFX = this.onhitVFX
				, criticalRatio = UnitSnapshot.Unit.CriticalRate + this.addCriticalRatio
				, criticalPower = UnitSnapshot.CriticalPower + this.addCriticalPower
				, normalPenetrate = UnitSnapshot.NormalPenetrate + this.addNormalPenetrate
				, magicPenetrate = UnitSnapshot.MagicPenetrate + this.addMagicPenetrate
				, additiveVamp = this.addVamp
				, hitRate = UnitSnapshot.HitRate + this.addHitRate
				, skillProp = skillProp
				, isShaking = this.isShaking
				, dodgeCheck = this.isDodgeCheckable
				, invokeType = this._currentInvokeType
				, substituteCheck = this.isSubstituteCheckable
			},
			new BattleEffectHeal() {
				OwnerUID = UnitSnapshot.UniqueID,
				heal = GetHeal(),
				hitVFX = this.onhitVFX,
				level = this.level,
				onHealsEffect = KyExtension.Clone<PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction>(this.onHeals)
			}
		};
	}

	/// <summary>
	/// With attackDamage 100 and a level value of 1.5, MULTIPLIER and MULTIPLIER_REDUCED give 150,
	/// ADD gives 101.5 and VALUE gives 1.5. When IsCritical is set the result doubles, so 150
	/// becomes 300.
	/// </summary>
	protected float GetDamage() {
		float value = 0.0f;
		switch (damageType) {
			case SkillDamageType.MULTIPLIER: {
				value = UnitSnapshot.Props.attackDamage * damageValue.GetLevelValue (SkillLevelIndex);
				break;
			}
			case SkillDamageType.ADD: {
				value = UnitSnapshot.Props.attackDamage + damageValue.GetLevelValue (SkillLevelIndex);
				break;
			}
			case SkillDamageType.VALUE: {
				value = damageValue.GetLevelValue (SkillLevelIndex);
				break;
			}
			case SkillDamageType.MULTIPLIER_REDUCED: {
				value = UnitSnapshot.Props.attackDamage * damageValue.GetLevelValue(SkillLevelIndex);
				break;
			}
		}
		if (IsCritical) {
			value *= 2f;
		}
		return value;
	}

	/// <summary>
	/// MAX_HP_MULTIPLIER uses the current target's MaxHP, so a MaxHP of 2000 and a value of 0.1
	/// heal 200, and no target heals 0. VALUE is used as it is, and MULTIPLIER scales attackDamage.
	/// IsCritical doubles the result.
	/// </summary>
	protected float GetHeal() {
		float value = 0.0f;
		switch (healType) {
			case SkillHealType.MAX_HP_MULTIPLIER: {
				BattleUnit unit = GetTargetUnit();
				if (unit != null) {
					value = unit.MaxHP * healValue.GetLevelValue (SkillLevelIndex);
				}
				break;
			}
			case SkillHealType.VALUE: {
				value = healValue.GetLevelValue (SkillLevelIndex);
				break;
			}
			case SkillHealType.MULTIPLIER: {
				value = healValue.GetLevelValue (SkillLevelIndex) * UnitSnapshot.Props.attackDamage;
				break;
			}
		}
		if (IsCritical) {
			value *= 2f;
		}
		return value;
	}

	
	/// <summary>
	/// Runs the on-hit commands, including any that weapon hooks added, for the projectile that
	/// owns the collider.
	/// </summary>
	protected virtual void HandleProjectileHit(SkillProjectileCollider c, BattleUnit u) {
		DoProjectileHandling(onHitCommands, c.Projectile, ProjectileHandlerValue.Type.OnHit);
	}

	/// <summary>
	/// Registers the projectile and records where it appeared before running the on-spawn commands.
	/// </summary>
	protected virtual void HandleProjectileSpawned(SkillProjectile p) {
		Projectiles.Add(p);
		p.spawnedPos = p.Position;
		DoProjectileHandling(onSpawnedCommands, p, ProjectileHandlerValue.Type.OnSpawned);
	}

	protected virtual void HandleProjectileStayAlive(SkillProjectile p) {
		DoProjectileHandling(onStayAliveCommands, p, ProjectileHandlerValue.Type.OnStayAlive);
	}

	protected virtual void HandleProjectileScaleAniFinished(SkillProjectile p) {
		DoProjectileHandling(onScaleAniFinCommands, p, ProjectileHandlerValue.Type.OnScaleAniFin);
	}

	protected virtual void HandleProjectileDieing(SkillProjectile p) {
		DoProjectileHandling(onDieingCommands, p, ProjectileHandlerValue.Type.OnDieing);
	}

	/// <summary>
	/// Removing the projectile here is what lets WAIT_DIE end.
	/// </summary>
	protected virtual void HandleProjectileDestroy(SkillProjectile p) {
		Projectiles.Remove(p);
		DoProjectileHandling(onDestroyCommands, p, ProjectileHandlerValue.Type.OnDestory);
	}
	
	protected virtual void HandleProjectileStun(SkillProjectile p) {
		DoProjectileHandling(onStunCommands, p, ProjectileHandlerValue.Type.OnStun);
	}

	/// <summary>
	/// Only sets shouldForceDead. Projectiles is not touched here and changes only in
	/// HandleProjectileDestroy.
	/// </summary>
	protected override void KillProjectile(SkillProjectile p) {
		p.shouldForceDead = true;
	}
}

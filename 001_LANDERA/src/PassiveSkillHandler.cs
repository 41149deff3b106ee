/*
 * Turns one passive skill function, fired when its owner lands a hit, into an effect on the struck
 * unit or on the units GetTargets returns. HandleOnHitPassive first filters the call. A missing
 * function, a dead owner, a missing struck unit for single-target and checker effects, a failed
 * probability roll or a running cooldown each end it early; cooldowns are kept in the owner's
 * BuffManager under keyId plus the Id name. A large switch on Id then does one of three things: it
 * builds a buff from the function's fields and hands it to a unit's BuffManager, it acts directly
 * on a unit's SP, movement or buff list, or it tests a condition and chains to InvokeOtherAddstate
 * with StringValue or ElseStringValue. Counter and timer buffs placed by one call are read and
 * changed by later calls, so the order in which hits arrive changes what fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PassiveSkillID = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID;

public static partial class PassiveSkillHandler
{
	/// <summary>
	/// level only changes the arithmetic in SPManipulateLink; elsewhere it is copied onto ApplyBuff
	/// and DelayBuff or forwarded to chained addstates. userId, isCritical, criticalPower and
	/// additiveVamp are forwarded the same way. criticalPower and additiveVamp are also copied onto
	/// the HP and damage buffs, and isCritical picks the branch taken by CriticalCheck. Nothing is
	/// returned; every result is a change made through unit managers.
	/// </summary>
	public static void HandleOnHitPassive(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function, BattleUnit owner, BattleUnit target, int level, long userId = -1L, bool isCritical = false, float criticalPower = 0f, float additiveVamp = 0f)
	{
		// A null function does nothing at all: no roll is made and no cooldown starts.
		if (function == null)
		{
			return;
		}
		// The owner is read by nearly every case below for stats, target selection and cooldown
		// keys, so a null or dead owner ends the call before any of that.
		if (owner == null || !owner.IsAlive)
		{
			return;
		}
		// Every later step, including the weapon-exclusive edits just below and the switch on Id,
		// works on the object Clone returns rather than on the reference the caller passed in.
		function = function.Clone();
		// Only units whose definition carries a non-empty weaponExclusiveKey get the function
		// adjusted; a null unitDefinition skips the adjustment. It runs before the target check,
		// roll and cooldown, so any field it changes is already in place when effectTarget, prob
		// and limit_time are read below.
		if (owner.unitDefinition != null && !string.IsNullOrEmpty(owner.unitDefinition.weaponExclusiveKey))
		{
			PassiveSkillHandler.UpdateWeaponExclusive(owner.unitDefinition.weaponExclusiveKey, function);
		}
		// Single-target effects and the checks that read the struck unit need it. Other group
		// effects pick their own units through GetTargets, so they still run when target is null.
		if ((function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET || function.Id == PassiveSkillID.CHECK_BUFF || function.Id == PassiveSkillID.BuffChecker || function.Id == PassiveSkillID.DebuffChecker || function.Id == PassiveSkillID.StunCheck || function.Id == PassiveSkillID.CHECK_RANGE) && target == null)
		{
			return;
		}
		// Random.Range(0f, 1f) returns a float from 0 to 1 inclusive, and the call stops when prob
		// is below the roll. With prob 0.3, a roll of 0.45 stops it and a roll of 0.2 lets it
		// through; a prob of 1 or more passes every roll. The roll comes before the cooldown
		// block, so a failed roll neither checks nor starts the cooldown.
		if (function.prob < UnityEngine.Random.Range(0f, 1f))
		{
			return;
		}
		// A positive limit_time turns on a per-owner cooldown for this function; zero or negative
		// skips the whole block.
		if (function.limit_time > 0f)
		{
			switch (function.Id)
			{
			// These four Ids ignore limit_time here even when it is positive, so TIMER,
			// TIMER_ONCE, CHECK_BUFF and COUNT run on every hit that passes the roll.
			case PassiveSkillID.TIMER:
			case PassiveSkillID.TIMER_ONCE:
			case PassiveSkillID.CHECK_BUFF:
			case PassiveSkillID.COUNT:
				break;
			default:
				// The key joins keyId with the Id's enum name; keyId "K1" with Id AtkDmg gives
				// "K1AtkDmg", so two functions sharing a keyId but with different Ids keep
				// separate cooldowns. When no cooldown under that key is running, one is started
				// for limit_time and the call continues; when one is running, the call ends. The
				// cooldown starts before the effect below runs, so it is spent even if that effect
				// then applies nothing.
				if (!owner.BuffManager.IsLimitTime(function.keyId + function.Id))
				{
					owner.BuffManager.AddLimitTime(function.keyId + function.Id, function.limit_time);
				}
				else
				{
					return;
				}
				break;
			}
		}
		// In the practice scene, each trigger that got past the roll and the cooldown is reported
		// to DPSMeters under the owner's character name. Because the report comes after those
		// checks, only triggers that actually proceed are counted.
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Practice)
		{
			switch (function.Id)
			{
			// The timer, counter and checker Ids listed here are left out of that report.
			case PassiveSkillID.TIMER:
			case PassiveSkillID.TIMER_ONCE:
			case PassiveSkillID.CHECK_BUFF:
			case PassiveSkillID.COUNT:
			case PassiveSkillID.CriticalCheck:
			case PassiveSkillID.GenderCheck:
				break;
			default:
				DPSMeters.Shared.ActivateSkill(owner.CharacterDefinition.name);
				break;
			}
		}
		// An Id with no case below leaves the switch with no effect, after the roll and any
		// cooldown have already happened.
		switch (function.Id)
		{
		// Every Id in this group builds the same StatBuff setup; the Id is not read again inside
		// the case.
		case PassiveSkillID.AtkDmg:
		case PassiveSkillID.AtkSpd:
		case PassiveSkillID.PENETRATE_DEF:
		case PassiveSkillID.PENETRATE_RST:
		case PassiveSkillID.CRIT_PROB:
		case PassiveSkillID.CRIT_DMG:
		case PassiveSkillID.VAMP:
		case PassiveSkillID.Def:
		case PassiveSkillID.Rst:
		case PassiveSkillID.ResistKnockBack:
		case PassiveSkillID.ResistDebuff:
		case PassiveSkillID.ResistStun:
		case PassiveSkillID.InterruptBuff:
		case PassiveSkillID.HealAmount:
		case PassiveSkillID.Resilience:
		case PassiveSkillID.Dodge:
		case PassiveSkillID.HitRate:
		case PassiveSkillID.MotionSpeed:
		{
			// The TARGET branch puts one buff on the struck unit, which the guard near the top has
			// already required to be non-null.
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// The unique ID is keyId followed by label, the same string every time this
				// function fires, so repeated triggers hand ApplyNewBuff buffs that share one
				// identity.
				string stuniqueID = function.keyId + function.label;
				StatBuff statBuff = new StatBuff(function.EffectValue, function.Duration, stuniqueID);
				// The base stat is read before the ratio decision so it is ready if the buff turns
				// out to be flat; for a ratio buff it goes unused.
				float baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				if (function.Vfx != null)
				{
					statBuff.vfx = function.Vfx;
					statBuff.vfxnode = function.vfxnode;
				}
				statBuff.bufficon = function.Bufficon;
				statBuff.bufftype = function.bufftype;
				statBuff.isResistable = function.isResistable;
				statBuff.isAntiResist = function.isAntiResist;
				statBuff.isStackable = function.isStackable;
				statBuff.stringValue = function.StringValue;
				// activeCount takes its value from active_time, and hashcode is copied so other
				// functions can find this buff through checkHashcode.
				statBuff.activeCount = function.active_time;
				statBuff.hashcode = function.hashcode;
				// SetIsRatio receives both the buff and the function and returns the decision;
				// isRatioBuff is then set explicitly either way. For a flat buff, effectRatio is
				// multiplied by the base stat: an effectRatio of 0.1 with a base stat of 500
				// leaves the buff carrying 50.
				bool isRatio = PassiveSkillHandler.SetIsRatio(statBuff, function);
				if (isRatio)
				{
					statBuff.isRatioBuff = true;
				}
				else
				{
					statBuff.isRatioBuff = false;
					statBuff.effectRatio *= baseStat;
				}
				// The result of ApplyNewBuff is not used, so a refused or resisted buff ends the
				// case without any other effect.
				target.BuffManager.ApplyNewBuff(statBuff, false);
			}
			else
			{
				// Group effects ask GetTargets for units by effectTarget. The struck unit is not
				// passed in, so this path does not need it, and an empty list means no effect.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						// Each unit gets its own buff object, and the base stat is read against
						// that unit, so two units in the list can end up with different flat
						// amounts.
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						StatBuff statBuff = new StatBuff(function.EffectValue, function.Duration, stuniqueID);
						float baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							statBuff.vfx = function.Vfx;
							statBuff.vfxnode = function.vfxnode;
						}
						statBuff.bufficon = function.Bufficon;
						statBuff.bufftype = function.bufftype;
						statBuff.isResistable = function.isResistable;
						statBuff.isAntiResist = function.isAntiResist;
						statBuff.isStackable = function.isStackable;
						statBuff.stringValue = function.StringValue;
						statBuff.hashcode = function.hashcode;
						bool isRatio = PassiveSkillHandler.SetIsRatio(statBuff, function);
						if (isRatio)
						{
							statBuff.isRatioBuff = true;
						}
						else
						{
							statBuff.isRatioBuff = false;
							statBuff.effectRatio *= baseStat;
						}
						battleUnit.BuffManager.ApplyNewBuff(statBuff, false);
					}
				}
			}
			break;
		}
		// The six damage-manipulation Ids share one DamageManipulateBuff setup and differ only in
		// the flags set by the inner switch.
		case PassiveSkillID.DmgManipulate:
		case PassiveSkillID.DmgManipulateNormal:
		case PassiveSkillID.DmgManipulateMagic:
		case PassiveSkillID.DmgManipulateValue:
		case PassiveSkillID.DmgManipulateNeutral:
		case PassiveSkillID.DmgManipulateHero:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				DamageManipulateBuff damageManipulateBuff = new DamageManipulateBuff(function.EffectValue, function.Duration, stuniqueID);
				// With valueTarget UNKNOWN, the constructor's effectRatio is kept; otherwise it is
				// replaced by base stat times EffectValue, so a base stat of 1000 and an
				// EffectValue of 0.2 give 200.
				if (function.valueTarget != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.UNKNOWN)
				{
					damageManipulateBuff.effectRatio = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner) * function.EffectValue;
				}
				if (function.Vfx != null)
				{
					damageManipulateBuff.vfx = function.Vfx;
					damageManipulateBuff.vfxnode = function.vfxnode;
				}
				damageManipulateBuff.bufficon = function.Bufficon;
				damageManipulateBuff.bufftype = function.bufftype;
				// activeTime, delayTime and stringValue are copied as well, so the buff carries
				// its own timing and follow-up key.
				damageManipulateBuff.activeTime = function.active_time;
				damageManipulateBuff.isResistable = function.isResistable;
				damageManipulateBuff.isAntiResist = function.isAntiResist;
				damageManipulateBuff.isStackable = function.isStackable;
				damageManipulateBuff.delayTime = function.delayTime;
				damageManipulateBuff.stringValue = function.StringValue;
				// Plain DmgManipulate matches no label here and keeps the constructor's defaults.
				// Value sets isValue; Normal, Magic and Neutral choose dmgtype; Hero sets jobtype.
				switch (function.Id)
				{
				case PassiveSkillID.DmgManipulateValue:
					damageManipulateBuff.isValue = true;
					break;
				case PassiveSkillID.DmgManipulateNormal:
					damageManipulateBuff.dmgtype = DamageType.NORMAL;
					break;
				case PassiveSkillID.DmgManipulateMagic:
					damageManipulateBuff.dmgtype = DamageType.MAGIC;
					break;
				case PassiveSkillID.DmgManipulateNeutral:
					damageManipulateBuff.dmgtype = DamageType.TRUEONLY;
					break;
				case PassiveSkillID.DmgManipulateHero:
					damageManipulateBuff.jobtype = UnitJobType.Hero;
					break;
				}
				target.BuffManager.ApplyNewBuff(damageManipulateBuff, false);
			}
			else
			{
				// The group version repeats this per unit and reads the base stat against each
				// unit in turn.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						DamageManipulateBuff damageManipulateBuff = new DamageManipulateBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.valueTarget != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.UNKNOWN)
						{
							damageManipulateBuff.effectRatio = PassiveSkillHandler.GetBaseStat(owner, battleUnit, function.valueTarget, function.isOwner) * function.EffectValue;
						}
						if (function.Vfx != null)
						{
							damageManipulateBuff.vfx = function.Vfx;
							damageManipulateBuff.vfxnode = function.vfxnode;
						}
						damageManipulateBuff.bufficon = function.Bufficon;
						damageManipulateBuff.bufftype = function.bufftype;
						damageManipulateBuff.activeTime = function.active_time;
						damageManipulateBuff.isResistable = function.isResistable;
						damageManipulateBuff.isAntiResist = function.isAntiResist;
						damageManipulateBuff.isStackable = function.isStackable;
						damageManipulateBuff.delayTime = function.delayTime;
						damageManipulateBuff.stringValue = function.StringValue;
						switch (function.Id)
						{
						case PassiveSkillID.DmgManipulateValue:
							damageManipulateBuff.isValue = true;
							break;
						case PassiveSkillID.DmgManipulateNormal:
							damageManipulateBuff.dmgtype = DamageType.NORMAL;
							break;
						case PassiveSkillID.DmgManipulateMagic:
							damageManipulateBuff.dmgtype = DamageType.MAGIC;
							break;
						case PassiveSkillID.DmgManipulateNeutral:
							damageManipulateBuff.dmgtype = DamageType.TRUEONLY;
							break;
						case PassiveSkillID.DmgManipulateHero:
							damageManipulateBuff.jobtype = UnitJobType.Hero;
							break;
						}
						battleUnit.BuffManager.ApplyNewBuff(damageManipulateBuff, false);
					}
				}
			}
			break;
		}
		// HP builds an HPBuff tied to the owner through userId. The buff also stores the struck
		// unit's Resilience and the critical power and extra vamp passed by the caller.
		case PassiveSkillID.HP:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				HPBuff hpbuff = new HPBuff(function.EffectValue, function.Duration, stuniqueID);
				hpbuff.userId = owner.UniqueID;
				hpbuff.enemyResilience = target.Resilience;
				hpbuff.ownerCritPower = criticalPower;
				hpbuff.additiveVamp = additiveVamp;
				// baseStat follows valueTarget and isOwner, as for the stat buffs.
				hpbuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				if (function.Vfx != null)
				{
					hpbuff.vfx = function.Vfx;
					hpbuff.vfxnode = function.vfxnode;
				}
				hpbuff.bufficon = function.Bufficon;
				hpbuff.bufftype = function.bufftype;
				hpbuff.isResistable = function.isResistable;
				// tickdelta, valueMax and valueMin come from tickDelta, valueGreater and
				// valueLess.
				hpbuff.tickdelta = function.tickDelta;
				hpbuff.valueMax = function.valueGreater;
				hpbuff.valueMin = function.valueLess;
				hpbuff.isAntiResist = function.isAntiResist;
				hpbuff.isStackable = function.isStackable;
				target.BuffManager.ApplyNewBuff(hpbuff, false);
			}
			else
			{
				// In the group branch, each listed unit's own Resilience is stored, and the
				// owner's CriticalRate is copied as ownerCritRate.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						HPBuff hpbuff = new HPBuff(function.EffectValue, function.Duration, stuniqueID);
						hpbuff.userId = owner.UniqueID;
						hpbuff.ownerCritRate = owner.CriticalRate;
						hpbuff.enemyResilience = battleUnit.Resilience;
						hpbuff.ownerCritPower = criticalPower;
						hpbuff.additiveVamp = additiveVamp;
						hpbuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							hpbuff.vfx = function.Vfx;
							hpbuff.vfxnode = function.vfxnode;
						}
						hpbuff.bufficon = function.Bufficon;
						hpbuff.bufftype = function.bufftype;
						hpbuff.isResistable = function.isResistable;
						hpbuff.tickdelta = function.tickDelta;
						hpbuff.isAntiResist = function.isAntiResist;
						hpbuff.isStackable = function.isStackable;
						battleUnit.BuffManager.ApplyNewBuff(hpbuff, false);
					}
				}
			}
			break;
		}
		// DmgNormal uses the HP setup with dmgType NORMAL and the owner's NormalPenetrate stored
		// as penetration; hashcode is copied too.
		case PassiveSkillID.DmgNormal:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				HPBuff hpbuff = new HPBuff(function.EffectValue, function.Duration, stuniqueID);
				hpbuff.userId = owner.UniqueID;
				hpbuff.ownerCritRate = owner.CriticalRate;
				hpbuff.enemyResilience = target.Resilience;
				hpbuff.ownerCritPower = criticalPower;
				hpbuff.additiveVamp = additiveVamp;
				hpbuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				if (function.Vfx != null)
				{
					hpbuff.vfx = function.Vfx;
					hpbuff.vfxnode = function.vfxnode;
				}
				hpbuff.bufficon = function.Bufficon;
				hpbuff.bufftype = function.bufftype;
				hpbuff.isResistable = function.isResistable;
				hpbuff.tickdelta = function.tickDelta;
				hpbuff.valueMax = function.valueGreater;
				hpbuff.valueMin = function.valueLess;
				hpbuff.isAntiResist = function.isAntiResist;
				hpbuff.isStackable = function.isStackable;
				hpbuff.hashcode = function.hashcode;
				hpbuff.dmgType = DamageType.NORMAL;
				hpbuff.penetration = owner.NormalPenetrate;
				target.BuffManager.ApplyNewBuff(hpbuff, false);
			}
			else
			{
				// Penetration comes from the owner rather than from each unit hit, so every unit
				// in the list receives the same value.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						HPBuff hpbuff = new HPBuff(function.EffectValue, function.Duration, stuniqueID);
						hpbuff.userId = owner.UniqueID;
						hpbuff.ownerCritRate = owner.CriticalRate;
						hpbuff.enemyResilience = battleUnit.Resilience;
						hpbuff.ownerCritPower = criticalPower;
						hpbuff.additiveVamp = additiveVamp;
						hpbuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							hpbuff.vfx = function.Vfx;
							hpbuff.vfxnode = function.vfxnode;
						}
						hpbuff.bufficon = function.Bufficon;
						hpbuff.bufftype = function.bufftype;
						hpbuff.isResistable = function.isResistable;
						hpbuff.tickdelta = function.tickDelta;
						hpbuff.isAntiResist = function.isAntiResist;
						hpbuff.isStackable = function.isStackable;
						hpbuff.hashcode = function.hashcode;
						hpbuff.dmgType = DamageType.NORMAL;
						hpbuff.penetration = owner.NormalPenetrate;
						battleUnit.BuffManager.ApplyNewBuff(hpbuff, false);
					}
				}
			}
			break;
		}
		// DmgMagic matches DmgNormal except that dmgType is MAGIC and penetration comes from
		// MagicPenetrate.
		case PassiveSkillID.DmgMagic:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				HPBuff hpbuff = new HPBuff(function.EffectValue, function.Duration, stuniqueID);
				hpbuff.userId = owner.UniqueID;
				hpbuff.ownerCritRate = owner.CriticalRate;
				hpbuff.enemyResilience = target.Resilience;
				hpbuff.ownerCritPower = criticalPower;
				hpbuff.additiveVamp = additiveVamp;
				hpbuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				if (function.Vfx != null)
				{
					hpbuff.vfx = function.Vfx;
					hpbuff.vfxnode = function.vfxnode;
				}
				hpbuff.bufficon = function.Bufficon;
				hpbuff.bufftype = function.bufftype;
				hpbuff.isResistable = function.isResistable;
				hpbuff.tickdelta = function.tickDelta;
				hpbuff.valueMax = function.valueGreater;
				hpbuff.valueMin = function.valueLess;
				hpbuff.isAntiResist = function.isAntiResist;
				hpbuff.isStackable = function.isStackable;
				hpbuff.hashcode = function.hashcode;
				hpbuff.dmgType = DamageType.MAGIC;
				hpbuff.penetration = owner.MagicPenetrate;
				target.BuffManager.ApplyNewBuff(hpbuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						HPBuff hpbuff = new HPBuff(function.EffectValue, function.Duration, stuniqueID);
						hpbuff.userId = owner.UniqueID;
						hpbuff.ownerCritRate = owner.CriticalRate;
						hpbuff.enemyResilience = battleUnit.Resilience;
						hpbuff.ownerCritPower = criticalPower;
						hpbuff.additiveVamp = additiveVamp;
						hpbuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							hpbuff.vfx = function.Vfx;
							hpbuff.vfxnode = function.vfxnode;
						}
						hpbuff.bufficon = function.Bufficon;
						hpbuff.bufftype = function.bufftype;
						hpbuff.isResistable = function.isResistable;
						hpbuff.tickdelta = function.tickDelta;
						hpbuff.isAntiResist = function.isAntiResist;
						hpbuff.isStackable = function.isStackable;
						hpbuff.hashcode = function.hashcode;
						hpbuff.dmgType = DamageType.MAGIC;
						hpbuff.penetration = owner.MagicPenetrate;
						battleUnit.BuffManager.ApplyNewBuff(hpbuff, false);
					}
				}
			}
			break;
		}
		// A StunDebuff takes only Duration, isAntiResist and bufftype from the function; no icon,
		// vfx or resist flag is copied. Both stunDurationSec and leftActiveDurationSec start at
		// Duration, so the stun begins at its full length.
		case PassiveSkillID.Stun:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				StunDebuff stunDebuff = new StunDebuff();
				stunDebuff.stunDurationSec = function.Duration;
				stunDebuff.isAntiResist = function.isAntiResist;
				stunDebuff.leftActiveDurationSec = function.Duration;
				stunDebuff.bufftype = function.bufftype;
				target.BuffManager.ApplyNewBuff(stunDebuff, false);
			}
			else
			{
				// Each listed unit gets a separate StunDebuff with the same duration.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						StunDebuff stunDebuff = new StunDebuff();
						stunDebuff.stunDurationSec = function.Duration;
						stunDebuff.isAntiResist = function.isAntiResist;
						stunDebuff.leftActiveDurationSec = function.Duration;
						stunDebuff.bufftype = function.bufftype;
						battleUnit.BuffManager.ApplyNewBuff(stunDebuff, false);
					}
				}
			}
			break;
		}
		// SP gain is base stat times EffectValue. In PVP and RPvP scenes, EffectValue is first
		// scaled by damage_revise, so an EffectValue of 10 with damage_revise 0.5 becomes 5. level
		// is not used in this case.
		case PassiveSkillID.SPManipulateIndp:
		{
			float scaledEffectValue = function.EffectValue;
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
			{
				scaledEffectValue *= BattleSettingData.Shared.damage_revise;
			}
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// Units with an SpManager have Sp raised directly. The base stat is read with
				// isOwner forced to true, whatever the function holds.
				if (target.SpManager != null)
				{
					target.SpManager.Sp += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * scaledEffectValue;
				}
				else if (target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
				{
					// Units without an SpManager are charged only when their ActionManager's
					// runtime type is exactly BattleActionSequentialPatternRunner. GetType
					// equality does not match subclasses, and any other action manager gets
					// nothing.
					BattleActionSequentialPatternRunner battleActionSequentialPatternRunner = target.ActionManager as BattleActionSequentialPatternRunner;
					if (battleActionSequentialPatternRunner != null)
					{
						battleActionSequentialPatternRunner.ChargedSP += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * scaledEffectValue;
					}
				}
			}
			else
			{
				// Each listed unit is charged through whichever of the same two paths it supports.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						if (battleUnit.SpManager != null)
						{
							battleUnit.SpManager.Sp += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * scaledEffectValue;
						}
						else if (battleUnit.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
						{
							BattleActionSequentialPatternRunner battleActionSequentialPatternRunner = battleUnit.ActionManager as BattleActionSequentialPatternRunner;
							if (battleActionSequentialPatternRunner != null)
							{
								battleActionSequentialPatternRunner.ChargedSP += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * scaledEffectValue;
							}
						}
					}
				}
			}
			break;
		}
		// This variant skips the PVP scaling and multiplies by level instead: a base stat of 1, an
		// EffectValue of 5 and a level of 3 add 15.
		case PassiveSkillID.SPManipulateLink:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				if (target.SpManager != null)
				{
					target.SpManager.Sp += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * (float)level;
				}
				else if (target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
				{
					BattleActionSequentialPatternRunner battleActionSequentialPatternRunner = target.ActionManager as BattleActionSequentialPatternRunner;
					if (battleActionSequentialPatternRunner != null)
					{
						battleActionSequentialPatternRunner.ChargedSP += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * (float)level;
					}
				}
			}
			else
			{
				// The group form uses the same level scaling and the same two SP paths for each
				// listed unit.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						if (battleUnit.SpManager != null)
						{
							battleUnit.SpManager.Sp += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * (float)level;
						}
						else if (battleUnit.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
						{
							BattleActionSequentialPatternRunner battleActionSequentialPatternRunner = battleUnit.ActionManager as BattleActionSequentialPatternRunner;
							if (battleActionSequentialPatternRunner != null)
							{
								battleActionSequentialPatternRunner.ChargedSP += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * (float)level;
							}
						}
					}
				}
			}
			break;
		}
		// CHECK_BUFF asks the struck unit's BuffManager for a TimerBuff by checkHashcode; TIMER
		// and TIMER_ONCE set hashcode on the timers they place. When a timer is found, StringValue
		// runs; when none is found, ElseStringValue runs.
		case PassiveSkillID.CHECK_BUFF:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				TimerBuff timer = target.BuffManager.GetTimer(function.checkHashcode);
				if (timer != null)
				{
					// An activeTime of -1 means the timer is never counted down or removed here;
					// any other value loses one per check. With activeTime 2, the first check
					// leaves 1; the second leaves 0, runs the addstate, then removes the timer.
					if (timer.activeTime != -1f)
					{
						timer.activeTime -= 1;
					}
					// isOwner picks which unit is passed first to the chained addstate: the struck
					// unit when false, the owner when true. The struck unit is passed second
					// either way.
					if (!function.isOwner)
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					else
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					// Removal comes after the addstate, so the chained effect runs while the timer
					// is still on the unit.
					if (timer.activeTime == 0f)
					{
						target.BuffManager.RemoveBuff(timer.uniqueID);
					}
				}
				else if (!function.isOwner)
				{
					// With no matching timer, nothing is counted down, and ElseStringValue runs
					// with the same choice of first unit.
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
			}
			else
			{
				// The group branch still reads the timer from the struck unit and counts it down
				// once per hit, however many units GetTargets returns.
				TimerBuff timer = target.BuffManager.GetTimer(function.checkHashcode);
				if (timer != null)
				{
					if (timer.activeTime != -1f)
					{
						timer.activeTime -= 1;
					}
					List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							BattleUnit battleUnit = enumerator.Current;
							// Here, isOwner false passes each listed unit first, while isOwner
							// true passes the owner once per listed unit.
							if (!function.isOwner)
							{
								PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
							}
							else
							{
								PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
							}
						}
					}
					if (timer.activeTime == 0f)
					{
						target.BuffManager.RemoveBuff(timer.uniqueID);
					}
				}
				else
				{
					List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							BattleUnit battleUnit = enumerator.Current;
							if (!function.isOwner)
							{
								PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
							}
							else
							{
								PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
							}
						}
					}
				}
			}
			break;
		}
		// CheckStat reads one base stat and tests it against two optional bounds, each disabled by
		// the value -1. valueGreater is tried first, and the test passes when the stat is at least
		// valueGreater or at most valueLess.
		case PassiveSkillID.CheckStat:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				float baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				bool statMatches = false;
				// With valueGreater 0.5 and valueLess -1, a stat of 0.6 passes and 0.4 fails. With
				// both bounds at -1, the test never passes and ElseStringValue runs.
				if (function.valueGreater != -1f && baseStat >= function.valueGreater)
				{
					statMatches = true;
				}
				else if (function.valueLess != -1f && baseStat <= function.valueLess)
				{
					statMatches = true;
				}
				if (statMatches)
				{
					if (!function.isOwner)
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					else
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
				}
				else if (!function.isOwner)
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
			}
			else
			{
				// The group branch reads the stat once against the struck unit, then runs the
				// chosen addstate for every listed unit, passing that unit first without reading
				// isOwner.
				float baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				bool statMatches = false;
				if (function.valueGreater != -1f && baseStat >= function.valueGreater)
				{
					statMatches = true;
				}
				else if (function.valueLess != -1f && baseStat <= function.valueLess)
				{
					statMatches = true;
				}
				if (statMatches)
				{
					List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							BattleUnit battleUnit = enumerator.Current;
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
				else
				{
					List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							BattleUnit battleUnit = enumerator.Current;
							PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
			}
			break;
		}
		// SPCheckOver runs StringValue when the unit's SP is at least EffectValue. There is no
		// ElseStringValue path, so a failed check does nothing.
		case PassiveSkillID.SPCheckOver:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// SP is read from SpManager when present, otherwise from ChargedSP on an exact
				// BattleActionSequentialPatternRunner; a unit with neither counts as failing.
				if (target.SpManager != null)
				{
					if (target.SpManager.Sp >= function.EffectValue)
					{
						if (!function.isOwner)
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
						else
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
				else if (target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
				{
					BattleActionSequentialPatternRunner battleActionSequentialPatternRunner = target.ActionManager as BattleActionSequentialPatternRunner;
					if (battleActionSequentialPatternRunner != null && battleActionSequentialPatternRunner.ChargedSP >= function.EffectValue)
					{
						if (!function.isOwner)
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
						else
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						if (battleUnit.SpManager != null)
						{
							if (battleUnit.SpManager.Sp >= function.EffectValue)
							{
								if (!function.isOwner)
								{
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
								else
								{
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
							}
						}
						else if (battleUnit.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
						{
							BattleActionSequentialPatternRunner battleActionSequentialPatternRunner = battleUnit.ActionManager as BattleActionSequentialPatternRunner;
							if (battleActionSequentialPatternRunner != null && battleActionSequentialPatternRunner.ChargedSP >= function.EffectValue)
							{
								if (!function.isOwner)
								{
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
								else
								{
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
							}
						}
					}
				}
			}
			break;
		}
		// SPCheckBelow mirrors SPCheckOver with an at-most test against EffectValue and the same
		// two SP sources.
		case PassiveSkillID.SPCheckBelow:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				if (target.SpManager != null)
				{
					if (target.SpManager.Sp <= function.EffectValue)
					{
						if (!function.isOwner)
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
						else
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
				else if (target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
				{
					BattleActionSequentialPatternRunner battleActionSequentialPatternRunner = target.ActionManager as BattleActionSequentialPatternRunner;
					if (battleActionSequentialPatternRunner != null && battleActionSequentialPatternRunner.ChargedSP <= function.EffectValue)
					{
						if (!function.isOwner)
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
						else
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
				else if (target.SpManager == null)
				{
					// A unit reaching this branch has no SpManager and an action manager of some
					// other type, and the check counts as passed for it.
					if (!function.isOwner)
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					else
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
				}
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						if (battleUnit.SpManager != null)
						{
							if (battleUnit.SpManager.Sp <= function.EffectValue)
							{
								if (!function.isOwner)
								{
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
								else
								{
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
							}
						}
						else if (battleUnit.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
						{
							BattleActionSequentialPatternRunner battleActionSequentialPatternRunner = battleUnit.ActionManager as BattleActionSequentialPatternRunner;
							if (battleActionSequentialPatternRunner != null && battleActionSequentialPatternRunner.ChargedSP <= function.EffectValue)
							{
								if (!function.isOwner)
								{
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
								else
								{
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
							}
						}
						else if (battleUnit.SpManager == null)
						{
							// In the group form, a listed unit with neither SP source likewise
							// counts as passed.
							if (!function.isOwner)
							{
								PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
							}
							else
							{
								PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
							}
						}
					}
				}
			}
			break;
		}
		// ChangeBlock places a ChangeBlockBuff and, when it is accepted, can swap the unit's hero
		// skill slot to the skill named by SkillName.
		case PassiveSkillID.ChangeBlock:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// A null or dead struck unit leaves the case without touching anything.
				if (!(target == null))
				{
					if (!target.IsAlive)
					{
						break;
					}
					// Every existing CHANGE_BLOCK buff is removed and ended before the new one is
					// applied, so this path leaves at most one on the unit. The foreach casts each
					// item to ChangeBlockBuff, so every buff listed under CHANGE_BLOCK has to be
					// that type or the loop throws InvalidCastException.
					List<BaseBuff> buffwithName = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_BLOCK);
					if (buffwithName.Count > 0)
					{
						foreach (ChangeBlockBuff changeBlockBuff in buffwithName)
						{
							target.BuffManager.RemoveBuff(changeBlockBuff.uniqueID);
							// HandleActiveEnded runs on each old buff right after RemoveBuff has
							// been asked to drop it, so each old buff gets its ending logic once.
							changeBlockBuff.HandleActiveEnded();
						}
					}
					ChangeBlockBuff buff = new ChangeBlockBuff(function.EffectValue, function.Duration, function.keyId + function.label);
					// The Passive wrapper is built around the struck unit and stored on the buff
					// as p.
					Passive passive = new Passive(target);
					buff.p = passive;
					if (function.Vfx != null)
					{
						buff.vfx = function.Vfx;
						buff.vfxnode = function.vfxnode;
					}
					buff.bufficon = function.Bufficon;
					buff.bufftype = function.bufftype;
					buff.limit_count = function.limit_count;
					buff.isResistable = function.isResistable;
					buff.isAntiResist = function.isAntiResist;
					buff.isIgnoreTimescale = function.isIgnoreTimeScale;
					// This apply variant also takes the owner's motion speed from
					// GetSaftyMotionSpeed, and the skill swap happens only when it reports
					// success.
					if (target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(buff, owner.GetSaftyMotionSpeed()))
					{
						// Only the first slot whose invoke type is AB_HERO_SKILL is examined,
						// because the loop breaks after it whether or not anything changed.
						// definitionChanged is set only when the looked-up skill's KeyName differs
						// from the slot's current definition.
						foreach (UnitActionManager.SkillSlotData skillSlotData in target.ActionManager.skillSlots)
						{
							if (skillSlotData.invoketype == SkillInvokeType.AB_HERO_SKILL)
							{
								CharacterSkillDefinition characterSkillDefinition = CharacterSkillDefinition.Get(function.SkillName);
								if (characterSkillDefinition.KeyName != skillSlotData.definition.KeyName)
								{
									skillSlotData.definitionChanged = characterSkillDefinition;
								}
								break;
							}
						}
					}
				}
			}
			else
			{
				// The group branch removes old CHANGE_BLOCK buffs per unit, applies through plain
				// ApplyNewBuff, and performs the same single-slot swap on each unit that accepts
				// the buff.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						ChangeBlockBuff buff = new ChangeBlockBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						List<BaseBuff> buffwithName = battleUnit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_BLOCK);
						if (buffwithName.Count > 0)
						{
							foreach (ChangeBlockBuff changeBlockBuff in buffwithName)
							{
								battleUnit.BuffManager.RemoveBuff(changeBlockBuff.uniqueID);
								changeBlockBuff.HandleActiveEnded();
							}
						}
						Passive passive = new Passive(target);
						buff.p = passive;
						if (function.Vfx != null)
						{
							buff.vfx = function.Vfx;
							buff.vfxnode = function.vfxnode;
						}
						buff.bufficon = function.Bufficon;
						buff.bufftype = function.bufftype;
						buff.limit_count = function.limit_count;
						buff.isResistable = function.isResistable;
						buff.isAntiResist = function.isAntiResist;
						buff.isIgnoreTimescale = function.isIgnoreTimeScale;
						if (battleUnit.BuffManager.ApplyNewBuff(buff, false))
						{
							foreach (UnitActionManager.SkillSlotData skillSlotData in battleUnit.ActionManager.skillSlots)
							{
								if (skillSlotData.invoketype == SkillInvokeType.AB_HERO_SKILL)
								{
									CharacterSkillDefinition characterSkillDefinition = CharacterSkillDefinition.Get(function.SkillName);
									if (characterSkillDefinition.KeyName != skillSlotData.definition.KeyName)
									{
										skillSlotData.definitionChanged = characterSkillDefinition;
									}
									break;
								}
							}
						}
					}
				}
			}
			break;
		}
		// BuffChecker runs StringValue when the struck unit holds at least one buff whose IsBuff
		// is true, and ElseStringValue otherwise. isOwner chooses the owner or the struck unit as
		// the first argument.
		case PassiveSkillID.BuffChecker:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				List<BaseBuff> buffs = target.BuffManager.GetBuffs();
				bool hasBuff = false;
				// The scan stops at the first match. An empty list leaves hasBuff false and takes
				// the else path.
				if (buffs.Count > 0)
				{
					foreach (BaseBuff baseBuff in buffs)
					{
						if (baseBuff.IsBuff)
						{
							hasBuff = true;
							break;
						}
					}
				}
				if (hasBuff)
				{
					if (!function.isOwner)
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					else
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
				}
				else if (!function.isOwner)
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
			}
			else
			{
				List<BaseBuff> buffs = target.BuffManager.GetBuffs();
				bool hasBuff = false;
				if (buffs.Count > 0)
				{
					foreach (BaseBuff baseBuff in buffs)
					{
						if (baseBuff.IsBuff)
						{
							hasBuff = true;
							break;
						}
					}
				}
				if (hasBuff)
				{
					if (!function.isOwner)
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					else
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
				}
				else if (!function.isOwner)
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
			}
			break;
		}
		// DebuffChecker performs the same scan with IsDebuff in place of IsBuff.
		case PassiveSkillID.DebuffChecker:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				List<BaseBuff> buffs = target.BuffManager.GetBuffs();
				bool hasDebuff = false;
				// As with BuffChecker, a unit with no buffs at all takes the ElseStringValue path.
				if (buffs.Count > 0)
				{
					foreach (BaseBuff baseBuff in buffs)
					{
						if (baseBuff.IsDebuff)
						{
							hasDebuff = true;
							break;
						}
					}
				}
				if (hasDebuff)
				{
					if (!function.isOwner)
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					else
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
				}
				else if (!function.isOwner)
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
			}
			else
			{
				List<BaseBuff> buffs = target.BuffManager.GetBuffs();
				bool hasDebuff = false;
				if (buffs.Count > 0)
				{
					foreach (BaseBuff baseBuff in buffs)
					{
						if (baseBuff.IsDebuff)
						{
							hasDebuff = true;
							break;
						}
					}
				}
				if (hasDebuff)
				{
					if (!function.isOwner)
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					else
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
				}
				else if (!function.isOwner)
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
			}
			break;
		}
		// TIMER places a TimerBuff carrying hashcode and an activeTime taken from active_time.
		// CHECK_BUFF calls GetTimer with its checkHashcode and counts down the activeTime of the
		// timer it gets back. An active_time of -1 keeps the timer unlimited for those checks.
		case PassiveSkillID.TIMER:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				TimerBuff timerBuff = new TimerBuff(function.EffectValue, function.Duration, stuniqueID);
				if (function.Vfx != null)
				{
					timerBuff.vfx = function.Vfx;
					timerBuff.vfxnode = function.vfxnode;
				}
				timerBuff.bufficon = function.Bufficon;
				timerBuff.bufftype = function.bufftype;
				timerBuff.isResistable = function.isResistable;
				timerBuff.activeTime = function.active_time;
				timerBuff.isAntiResist = function.isAntiResist;
				timerBuff.hashcode = function.hashcode;
				target.BuffManager.ApplyNewBuff(timerBuff, false);
			}
			else
			{
				// Each listed unit gets its own timer, so each unit's count runs down separately.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						TimerBuff timerBuff = new TimerBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.Vfx != null)
						{
							timerBuff.vfx = function.Vfx;
							timerBuff.vfxnode = function.vfxnode;
						}
						timerBuff.bufficon = function.Bufficon;
						timerBuff.bufftype = function.bufftype;
						timerBuff.isResistable = function.isResistable;
						timerBuff.activeTime = function.active_time;
						timerBuff.isAntiResist = function.isAntiResist;
						timerBuff.hashcode = function.hashcode;
						battleUnit.BuffManager.ApplyNewBuff(timerBuff, false);
					}
				}
			}
			break;
		}
		// TIMER_ONCE is TIMER with activeTime fixed at 1, so the first CHECK_BUFF that finds it
		// brings it to 0, runs its addstate and removes it.
		case PassiveSkillID.TIMER_ONCE:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				TimerBuff timerBuff = new TimerBuff(function.EffectValue, function.Duration, stuniqueID);
				if (function.Vfx != null)
				{
					timerBuff.vfx = function.Vfx;
					timerBuff.vfxnode = function.vfxnode;
				}
				timerBuff.bufficon = function.Bufficon;
				timerBuff.bufftype = function.bufftype;
				timerBuff.isResistable = function.isResistable;
				timerBuff.activeTime = 1;
				timerBuff.isAntiResist = function.isAntiResist;
				timerBuff.hashcode = function.hashcode;
				target.BuffManager.ApplyNewBuff(timerBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						TimerBuff timerBuff = new TimerBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.Vfx != null)
						{
							timerBuff.vfx = function.Vfx;
							timerBuff.vfxnode = function.vfxnode;
						}
						timerBuff.bufficon = function.Bufficon;
						timerBuff.bufftype = function.bufftype;
						timerBuff.isResistable = function.isResistable;
						timerBuff.activeTime = 1;
						timerBuff.isAntiResist = function.isAntiResist;
						timerBuff.hashcode = function.hashcode;
						battleUnit.BuffManager.ApplyNewBuff(timerBuff, false);
					}
				}
			}
			break;
		}
		// ChainTimer also carries effectFrom, delayTime and a skill power array on top of the
		// common timer fields.
		case PassiveSkillID.ChainTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				ChainTimerBuff chainTimerBuff = new ChainTimerBuff(function.EffectValue, function.Duration, stuniqueID);
				if (function.Vfx != null)
				{
					chainTimerBuff.vfx = function.Vfx;
					chainTimerBuff.vfxnode = function.vfxnode;
				}
				chainTimerBuff.bufficon = function.Bufficon;
				chainTimerBuff.bufftype = function.bufftype;
				chainTimerBuff.isResistable = function.isResistable;
				chainTimerBuff.isAntiResist = function.isAntiResist;
				chainTimerBuff.activeTime = function.active_time;
				chainTimerBuff.stringValue = function.StringValue;
				chainTimerBuff.delayTime = function.delayTime;
				chainTimerBuff.effectFrom = function.effectFrom;
				// skillPowerAR is used when present; otherwise SkillPower is wrapped in a
				// one-element array, so a SkillPower of 120 becomes {120}.
				if (function.skillPowerAR != null)
				{
					chainTimerBuff.skillpower = function.skillPowerAR;
				}
				else
				{
					chainTimerBuff.skillpower = new int[]
					{
						function.SkillPower
					};
				}
				target.BuffManager.ApplyNewBuff(chainTimerBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						ChainTimerBuff chainTimerBuff = new ChainTimerBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.Vfx != null)
						{
							chainTimerBuff.vfx = function.Vfx;
							chainTimerBuff.vfxnode = function.vfxnode;
						}
						chainTimerBuff.bufficon = function.Bufficon;
						chainTimerBuff.bufftype = function.bufftype;
						chainTimerBuff.isResistable = function.isResistable;
						chainTimerBuff.isAntiResist = function.isAntiResist;
						chainTimerBuff.activeTime = function.active_time;
						chainTimerBuff.stringValue = function.StringValue;
						chainTimerBuff.delayTime = function.delayTime;
						chainTimerBuff.effectFrom = function.effectFrom;
						if (function.skillPowerAR != null)
						{
							chainTimerBuff.skillpower = function.skillPowerAR;
						}
						else
						{
							chainTimerBuff.skillpower = new int[]
							{
								function.SkillPower
							};
						}
						battleUnit.BuffManager.ApplyNewBuff(chainTimerBuff, false);
					}
				}
			}
			break;
		}
		// BuffTimer and DebuffTimer share BuffTimerBuff and differ only in isBuff: true for
		// BuffTimer, false for DebuffTimer. The two checks cover both case labels, so isBuff is
		// always set explicitly.
		case PassiveSkillID.BuffTimer:
		case PassiveSkillID.DebuffTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				BuffTimerBuff buffTimerBuff = new BuffTimerBuff(function.EffectValue, function.Duration, stuniqueID);
				if (function.Vfx != null)
				{
					buffTimerBuff.vfx = function.Vfx;
					buffTimerBuff.vfxnode = function.vfxnode;
				}
				buffTimerBuff.bufficon = function.Bufficon;
				buffTimerBuff.bufftype = function.bufftype;
				buffTimerBuff.isResistable = function.isResistable;
				buffTimerBuff.isAntiResist = function.isAntiResist;
				buffTimerBuff.activeTime = function.active_time;
				buffTimerBuff.stringValue = function.StringValue;
				buffTimerBuff.delayTime = function.delayTime;
				if (function.Id == PassiveSkillID.BuffTimer)
				{
					buffTimerBuff.isBuff = true;
				}
				else if (function.Id == PassiveSkillID.DebuffTimer)
				{
					buffTimerBuff.isBuff = false;
				}
				target.BuffManager.ApplyNewBuff(buffTimerBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						BuffTimerBuff buffTimerBuff = new BuffTimerBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.Vfx != null)
						{
							buffTimerBuff.vfx = function.Vfx;
							buffTimerBuff.vfxnode = function.vfxnode;
						}
						buffTimerBuff.bufficon = function.Bufficon;
						buffTimerBuff.bufftype = function.bufftype;
						buffTimerBuff.isResistable = function.isResistable;
						buffTimerBuff.isAntiResist = function.isAntiResist;
						buffTimerBuff.activeTime = function.active_time;
						buffTimerBuff.stringValue = function.StringValue;
						buffTimerBuff.delayTime = function.delayTime;
						if (function.Id == PassiveSkillID.BuffTimer)
						{
							buffTimerBuff.isBuff = true;
						}
						else if (function.Id == PassiveSkillID.DebuffTimer)
						{
							buffTimerBuff.isBuff = false;
						}
						battleUnit.BuffManager.ApplyNewBuff(buffTimerBuff, false);
					}
				}
			}
			break;
		}
		// EnemyBuffTimer and EnemyDebuffTimer do the same with EnemyBuffTimerBuff, setting isBuff
		// from the Id.
		case PassiveSkillID.EnemyBuffTimer:
		case PassiveSkillID.EnemyDebuffTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				EnemyBuffTimerBuff enemyBuffTimerBuff = new EnemyBuffTimerBuff(function.EffectValue, function.Duration, stuniqueID);
				if (function.Vfx != null)
				{
					enemyBuffTimerBuff.vfx = function.Vfx;
					enemyBuffTimerBuff.vfxnode = function.vfxnode;
				}
				enemyBuffTimerBuff.bufficon = function.Bufficon;
				enemyBuffTimerBuff.bufftype = function.bufftype;
				enemyBuffTimerBuff.isResistable = function.isResistable;
				enemyBuffTimerBuff.isAntiResist = function.isAntiResist;
				enemyBuffTimerBuff.activeTime = function.active_time;
				enemyBuffTimerBuff.stringValue = function.StringValue;
				enemyBuffTimerBuff.delayTime = function.delayTime;
				if (function.Id == PassiveSkillID.EnemyBuffTimer)
				{
					enemyBuffTimerBuff.isBuff = true;
				}
				else if (function.Id == PassiveSkillID.EnemyDebuffTimer)
				{
					enemyBuffTimerBuff.isBuff = false;
				}
				target.BuffManager.ApplyNewBuff(enemyBuffTimerBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						EnemyBuffTimerBuff enemyBuffTimerBuff = new EnemyBuffTimerBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.Vfx != null)
						{
							enemyBuffTimerBuff.vfx = function.Vfx;
							enemyBuffTimerBuff.vfxnode = function.vfxnode;
						}
						enemyBuffTimerBuff.bufficon = function.Bufficon;
						enemyBuffTimerBuff.bufftype = function.bufftype;
						enemyBuffTimerBuff.isResistable = function.isResistable;
						enemyBuffTimerBuff.isAntiResist = function.isAntiResist;
						enemyBuffTimerBuff.activeTime = function.active_time;
						enemyBuffTimerBuff.stringValue = function.StringValue;
						enemyBuffTimerBuff.delayTime = function.delayTime;
						if (function.Id == PassiveSkillID.EnemyBuffTimer)
						{
							enemyBuffTimerBuff.isBuff = true;
						}
						else if (function.Id == PassiveSkillID.EnemyDebuffTimer)
						{
							enemyBuffTimerBuff.isBuff = false;
						}
						battleUnit.BuffManager.ApplyNewBuff(enemyBuffTimerBuff, false);
					}
				}
			}
			break;
		}
		// Three attack timers share AttackTimerBuff. AttackTimer keeps the constructor's isAll;
		// NormalAttackTimer and CritAttackTimer clear isAll, and only CritAttackTimer sets isCrit.
		case PassiveSkillID.AttackTimer:
		case PassiveSkillID.NormalAttackTimer:
		case PassiveSkillID.CritAttackTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				AttackTimerBuff attackTimerBuff = new AttackTimerBuff(function.EffectValue, function.Duration, stuniqueID);
				if (function.Vfx != null)
				{
					attackTimerBuff.vfx = function.Vfx;
					attackTimerBuff.vfxnode = function.vfxnode;
				}
				attackTimerBuff.bufficon = function.Bufficon;
				attackTimerBuff.bufftype = function.bufftype;
				attackTimerBuff.isResistable = function.isResistable;
				attackTimerBuff.isAntiResist = function.isAntiResist;
				attackTimerBuff.activeTime = function.active_time;
				attackTimerBuff.stringValue = function.StringValue;
				// inRange, outRange and isOwner are copied onto the buff along with the addstate
				// key and delay.
				attackTimerBuff.inRange = function.inRange;
				attackTimerBuff.outRange = function.outRange;
				attackTimerBuff.delayTime = function.delayTime;
				attackTimerBuff.isOwner = function.isOwner;
				if (function.Id != PassiveSkillID.AttackTimer)
				{
					attackTimerBuff.isAll = false;
					if (function.Id == PassiveSkillID.CritAttackTimer)
					{
						attackTimerBuff.isCrit = true;
					}
				}
				if (function.Id == PassiveSkillID.BaseAttack_Timer)
				{
					attackTimerBuff.isRangedFoe = true;
				}
				target.BuffManager.ApplyNewBuff(attackTimerBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						AttackTimerBuff attackTimerBuff = new AttackTimerBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.Vfx != null)
						{
							attackTimerBuff.vfx = function.Vfx;
							attackTimerBuff.vfxnode = function.vfxnode;
						}
						attackTimerBuff.bufficon = function.Bufficon;
						attackTimerBuff.bufftype = function.bufftype;
						attackTimerBuff.isResistable = function.isResistable;
						attackTimerBuff.isAntiResist = function.isAntiResist;
						attackTimerBuff.activeTime = function.active_time;
						attackTimerBuff.stringValue = function.StringValue;
						attackTimerBuff.delayTime = function.delayTime;
						attackTimerBuff.isOwner = function.isOwner;
						if (function.Id != PassiveSkillID.AttackTimer)
						{
							attackTimerBuff.isAll = false;
							if (function.Id == PassiveSkillID.CritAttackTimer)
							{
								attackTimerBuff.isCrit = true;
							}
						}
						if (function.Id == PassiveSkillID.BaseAttack_Timer)
						{
							attackTimerBuff.isRangedFoe = true;
						}
						battleUnit.BuffManager.ApplyNewBuff(attackTimerBuff, false);
					}
				}
			}
			break;
		}
		// HealTimer copies the common timer fields, addstate key and delay onto a HealTimerBuff.
		case PassiveSkillID.HealTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				HealTimerBuff healTimerBuff = new HealTimerBuff(function.EffectValue, function.Duration, stuniqueID);
				if (function.Vfx != null)
				{
					healTimerBuff.vfx = function.Vfx;
					healTimerBuff.vfxnode = function.vfxnode;
				}
				healTimerBuff.bufficon = function.Bufficon;
				healTimerBuff.bufftype = function.bufftype;
				healTimerBuff.isResistable = function.isResistable;
				healTimerBuff.isAntiResist = function.isAntiResist;
				healTimerBuff.activeTime = function.active_time;
				healTimerBuff.stringValue = function.StringValue;
				healTimerBuff.delayTime = function.delayTime;
				target.BuffManager.ApplyNewBuff(healTimerBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						HealTimerBuff healTimerBuff = new HealTimerBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.Vfx != null)
						{
							healTimerBuff.vfx = function.Vfx;
							healTimerBuff.vfxnode = function.vfxnode;
						}
						healTimerBuff.bufficon = function.Bufficon;
						healTimerBuff.bufftype = function.bufftype;
						healTimerBuff.isResistable = function.isResistable;
						healTimerBuff.isAntiResist = function.isAntiResist;
						healTimerBuff.activeTime = function.active_time;
						healTimerBuff.stringValue = function.StringValue;
						healTimerBuff.delayTime = function.delayTime;
						battleUnit.BuffManager.ApplyNewBuff(healTimerBuff, false);
					}
				}
			}
			break;
		}
		// SisTimer copies the same set plus effectFrom onto a SisTimerBuff.
		case PassiveSkillID.SisTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				SisTimerBuff sisTimerBuff = new SisTimerBuff(function.EffectValue, function.Duration, stuniqueID);
				if (function.Vfx != null)
				{
					sisTimerBuff.vfx = function.Vfx;
					sisTimerBuff.vfxnode = function.vfxnode;
				}
				sisTimerBuff.bufficon = function.Bufficon;
				sisTimerBuff.bufftype = function.bufftype;
				sisTimerBuff.isResistable = function.isResistable;
				sisTimerBuff.isAntiResist = function.isAntiResist;
				sisTimerBuff.activeTime = function.active_time;
				sisTimerBuff.stringValue = function.StringValue;
				sisTimerBuff.delayTime = function.delayTime;
				sisTimerBuff.effectFrom = function.effectFrom;
				target.BuffManager.ApplyNewBuff(sisTimerBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						SisTimerBuff sisTimerBuff = new SisTimerBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.Vfx != null)
						{
							sisTimerBuff.vfx = function.Vfx;
							sisTimerBuff.vfxnode = function.vfxnode;
						}
						sisTimerBuff.bufficon = function.Bufficon;
						sisTimerBuff.bufftype = function.bufftype;
						sisTimerBuff.isResistable = function.isResistable;
						sisTimerBuff.isAntiResist = function.isAntiResist;
						sisTimerBuff.activeTime = function.active_time;
						sisTimerBuff.stringValue = function.StringValue;
						sisTimerBuff.delayTime = function.delayTime;
						sisTimerBuff.effectFrom = function.effectFrom;
						battleUnit.BuffManager.ApplyNewBuff(sisTimerBuff, false);
					}
				}
			}
			break;
		}
		// COUNT keeps a counter buff on the unit and runs StringValue on every activateCount-th
		// hit.
		case PassiveSkillID.COUNT:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				List<BaseBuff> buffwithName = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.COUNT);
				bool counterFound = false;
				foreach (BaseBuff baseBuff in buffwithName)
				{
					// A counter is matched by substring: any COUNT buff whose uniqueID contains
					// keyId is taken as this function's counter, and only the first match is used.
					if (baseBuff.uniqueID.Contains(function.keyId))
					{
						CountBuff countBuff = baseBuff as CountBuff;
						if (function.Vfx != null)
						{
							countBuff.vfx = function.Vfx;
						}
						// The counter is raised before the test and reset to 0 after firing. With
						// active_time 3: the first hit creates it at 1, the second makes 2, the
						// third makes 3, fires and resets. Hits 3, 6 and 9 fire.
						countBuff.count++;
						if (countBuff.count == countBuff.activateCount)
						{
							// The struck unit is passed in both unit positions here; isOwner is
							// not read.
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
							countBuff.count = 0;
						}
						counterFound = true;
						break;
					}
				}
				if (!counterFound)
				{
					// The first hit only creates the counter at 1. activateCount is not compared
					// on this path, so the creating hit does not fire the addstate.
					CountBuff countBuff = new CountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
					countBuff.activateCount = function.active_time;
					countBuff.isResistable = function.isResistable;
					countBuff.isAntiResist = function.isAntiResist;
					countBuff.bufficon = function.Bufficon;
					countBuff.bufftype = function.bufftype;
					countBuff.count = 1;
					target.BuffManager.ApplyNewBuff(countBuff, false);
				}
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						// In the group branch, each listed unit keeps its own counter and is
						// passed first when its counter fires.
						List<BaseBuff> buffwithName = battleUnit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.COUNT);
						bool counterFound = false;
						foreach (BaseBuff baseBuff in buffwithName)
						{
							if (baseBuff.uniqueID.Contains(function.keyId))
							{
								CountBuff countBuff = baseBuff as CountBuff;
								if (function.Vfx != null)
								{
									countBuff.vfx = function.Vfx;
								}
								countBuff.count++;
								if (countBuff.count == countBuff.activateCount)
								{
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
									countBuff.count = 0;
								}
								counterFound = true;
								break;
							}
						}
						if (!counterFound)
						{
							CountBuff countBuff = new CountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
							countBuff.activateCount = function.active_time;
							countBuff.isResistable = function.isResistable;
							countBuff.isAntiResist = function.isAntiResist;
							countBuff.bufficon = function.Bufficon;
							countBuff.bufftype = function.bufftype;
							countBuff.count = 1;
							battleUnit.BuffManager.ApplyNewBuff(countBuff, false);
						}
					}
				}
			}
			break;
		}
		// DodgeCount places a DodgeCountBuff with activecount from active_time and the addstate
		// key in stringValue; no counting is done here.
		case PassiveSkillID.DodgeCount:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				DodgeCountBuff dodgeCountBuff = new DodgeCountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
				dodgeCountBuff.bufficon = function.Bufficon;
				dodgeCountBuff.bufftype = function.bufftype;
				dodgeCountBuff.isResistable = function.isResistable;
				dodgeCountBuff.isStackable = function.isStackable;
				if (function.Vfx != null)
				{
					dodgeCountBuff.vfx = function.Vfx;
					dodgeCountBuff.vfxnode = function.vfxnode;
				}
				dodgeCountBuff.stringValue = function.StringValue;
				dodgeCountBuff.activecount = function.active_time;
				target.BuffManager.ApplyNewBuff(dodgeCountBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						DodgeCountBuff dodgeCountBuff = new DodgeCountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						dodgeCountBuff.bufficon = function.Bufficon;
						dodgeCountBuff.bufftype = function.bufftype;
						dodgeCountBuff.isResistable = function.isResistable;
						dodgeCountBuff.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							dodgeCountBuff.vfx = function.Vfx;
							dodgeCountBuff.vfxnode = function.vfxnode;
						}
						dodgeCountBuff.stringValue = function.StringValue;
						dodgeCountBuff.activecount = function.active_time;
						battleUnit.BuffManager.ApplyNewBuff(dodgeCountBuff, false);
					}
				}
			}
			break;
		}
		// NormalCount builds the same setup with NormalCountBuff.
		case PassiveSkillID.NormalCount:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				NormalCountBuff normalCountBuff = new NormalCountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
				normalCountBuff.bufficon = function.Bufficon;
				normalCountBuff.bufftype = function.bufftype;
				normalCountBuff.isResistable = function.isResistable;
				normalCountBuff.isStackable = function.isStackable;
				if (function.Vfx != null)
				{
					normalCountBuff.vfx = function.Vfx;
					normalCountBuff.vfxnode = function.vfxnode;
				}
				normalCountBuff.stringValue = function.StringValue;
				normalCountBuff.activecount = function.active_time;
				target.BuffManager.ApplyNewBuff(normalCountBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						NormalCountBuff normalCountBuff = new NormalCountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						normalCountBuff.bufficon = function.Bufficon;
						normalCountBuff.bufftype = function.bufftype;
						normalCountBuff.isResistable = function.isResistable;
						normalCountBuff.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							normalCountBuff.vfx = function.Vfx;
							normalCountBuff.vfxnode = function.vfxnode;
						}
						normalCountBuff.stringValue = function.StringValue;
						normalCountBuff.activecount = function.active_time;
						battleUnit.BuffManager.ApplyNewBuff(normalCountBuff, false);
					}
				}
			}
			break;
		}
		// MagicCount builds the same setup with MagicCountBuff.
		case PassiveSkillID.MagicCount:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				MagicCountBuff magicCountBuff = new MagicCountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
				magicCountBuff.bufficon = function.Bufficon;
				magicCountBuff.bufftype = function.bufftype;
				magicCountBuff.isResistable = function.isResistable;
				magicCountBuff.isStackable = function.isStackable;
				if (function.Vfx != null)
				{
					magicCountBuff.vfx = function.Vfx;
					magicCountBuff.vfxnode = function.vfxnode;
				}
				magicCountBuff.stringValue = function.StringValue;
				magicCountBuff.activecount = function.active_time;
				target.BuffManager.ApplyNewBuff(magicCountBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						MagicCountBuff magicCountBuff = new MagicCountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						magicCountBuff.bufficon = function.Bufficon;
						magicCountBuff.bufftype = function.bufftype;
						magicCountBuff.isResistable = function.isResistable;
						magicCountBuff.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							magicCountBuff.vfx = function.Vfx;
							magicCountBuff.vfxnode = function.vfxnode;
						}
						magicCountBuff.stringValue = function.StringValue;
						magicCountBuff.activecount = function.active_time;
						battleUnit.BuffManager.ApplyNewBuff(magicCountBuff, false);
					}
				}
			}
			break;
		}
		// Thorns converts the integer active_time to float for activeTime.
		case PassiveSkillID.Thorns:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				ThornsBuff thornsBuff = new ThornsBuff(function.EffectValue, function.Duration, function.keyId + function.label);
				thornsBuff.bufficon = function.Bufficon;
				thornsBuff.bufftype = function.bufftype;
				thornsBuff.isResistable = function.isResistable;
				thornsBuff.isStackable = function.isStackable;
				if (function.Vfx != null)
				{
					thornsBuff.vfx = function.Vfx;
					thornsBuff.vfxnode = function.vfxnode;
				}
				thornsBuff.activeTime = (float)function.active_time;
				target.BuffManager.ApplyNewBuff(thornsBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						ThornsBuff thornsBuff = new ThornsBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						thornsBuff.bufficon = function.Bufficon;
						thornsBuff.bufftype = function.bufftype;
						thornsBuff.isResistable = function.isResistable;
						thornsBuff.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							thornsBuff.vfx = function.Vfx;
							thornsBuff.vfxnode = function.vfxnode;
						}
						thornsBuff.activeTime = (float)function.active_time;
						battleUnit.BuffManager.ApplyNewBuff(thornsBuff, false);
					}
				}
			}
			break;
		}
		// Barrier stores a base stat read with isOwner forced to true, whatever the function
		// holds.
		case PassiveSkillID.Barrier:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				BarrierBuff barrierBuff = new BarrierBuff(function.EffectValue, function.Duration, function.keyId + function.label);
				barrierBuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true);
				barrierBuff.bufficon = function.Bufficon;
				barrierBuff.bufftype = function.bufftype;
				barrierBuff.isResistable = function.isResistable;
				barrierBuff.isStackable = function.isStackable;
				if (function.Vfx != null)
				{
					barrierBuff.vfx = function.Vfx;
					barrierBuff.vfxnode = function.vfxnode;
				}
				target.BuffManager.ApplyNewBuff(barrierBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						BarrierBuff barrierBuff = new BarrierBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						barrierBuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit, function.valueTarget, true);
						barrierBuff.bufficon = function.Bufficon;
						barrierBuff.bufftype = function.bufftype;
						barrierBuff.isResistable = function.isResistable;
						barrierBuff.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							barrierBuff.vfx = function.Vfx;
							barrierBuff.vfxnode = function.vfxnode;
						}
						battleUnit.BuffManager.ApplyNewBuff(barrierBuff, false);
					}
				}
			}
			break;
		}
		// Entangle builds the debuff with the parameterless constructor and sets its fields
		// afterwards. Its ID gets a fixed prefix, so keyId "K" and label "L" give
		// "ENTANGLE_DEBUFFKL".
		case PassiveSkillID.Entangle:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string str = "ENTANGLE_DEBUFF";
				string text = function.keyId + function.label;
				EntangleDebuff entangleDebuff = new EntangleDebuff();
				entangleDebuff.entangleDuration = function.Duration;
				entangleDebuff.effectRatio = function.EffectValue;
				entangleDebuff.uniqueID = str + text;
				entangleDebuff.bufficon = function.Bufficon;
				entangleDebuff.bufftype = function.bufftype;
				entangleDebuff.isResistable = function.isResistable;
				entangleDebuff.isAntiResist = function.isAntiResist;
				if (function.Vfx != null)
				{
					entangleDebuff.vfx = function.Vfx;
					entangleDebuff.vfxnode = function.vfxnode;
				}
				target.BuffManager.ApplyNewBuff(entangleDebuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string str = "ENTANGLE_DEBUFF";
						string text = function.keyId + function.label;
						EntangleDebuff entangleDebuff = new EntangleDebuff();
						entangleDebuff.entangleDuration = function.Duration;
						entangleDebuff.effectRatio = function.EffectValue;
						entangleDebuff.uniqueID = str + text;
						entangleDebuff.bufficon = function.Bufficon;
						entangleDebuff.bufftype = function.bufftype;
						entangleDebuff.isResistable = function.isResistable;
						entangleDebuff.isAntiResist = function.isAntiResist;
						if (function.Vfx != null)
						{
							entangleDebuff.vfx = function.Vfx;
							entangleDebuff.vfxnode = function.vfxnode;
						}
						battleUnit.BuffManager.ApplyNewBuff(entangleDebuff, false);
					}
				}
			}
			break;
		}
		// SisExcept copies the common flags, icon and vfx onto a SisExceptDebuff keyed by keyId
		// plus label.
		case PassiveSkillID.SisExcept:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				SisExceptDebuff sisExceptDebuff = new SisExceptDebuff(function.EffectValue, function.Duration, stuniqueID);
				sisExceptDebuff.bufficon = function.Bufficon;
				sisExceptDebuff.bufftype = function.bufftype;
				sisExceptDebuff.isResistable = function.isResistable;
				sisExceptDebuff.isAntiResist = function.isAntiResist;
				sisExceptDebuff.isStackable = function.isStackable;
				if (function.Vfx != null)
				{
					sisExceptDebuff.vfx = function.Vfx;
					sisExceptDebuff.vfxnode = function.vfxnode;
				}
				target.BuffManager.ApplyNewBuff(sisExceptDebuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						SisExceptDebuff sisExceptDebuff = new SisExceptDebuff(function.EffectValue, function.Duration, stuniqueID);
						sisExceptDebuff.bufficon = function.Bufficon;
						sisExceptDebuff.bufftype = function.bufftype;
						sisExceptDebuff.isResistable = function.isResistable;
						sisExceptDebuff.isAntiResist = function.isAntiResist;
						sisExceptDebuff.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							sisExceptDebuff.vfx = function.Vfx;
							sisExceptDebuff.vfxnode = function.vfxnode;
						}
						battleUnit.BuffManager.ApplyNewBuff(sisExceptDebuff, false);
					}
				}
			}
			break;
		}
		// NearDeath copies limit_time into the buff. The same limit_time also drives the cooldown
		// at the top, so a positive value both limits how often this fires and travels with the
		// buff.
		case PassiveSkillID.NearDeath:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				NearDeathBuff nearDeathBuff = new NearDeathBuff(function.EffectValue, function.Duration, stuniqueID);
				nearDeathBuff.stringvalue = function.StringValue;
				nearDeathBuff.limitTime = function.limit_time;
				nearDeathBuff.isResistable = function.isResistable;
				nearDeathBuff.isAntiResist = function.isAntiResist;
				nearDeathBuff.bufficon = function.Bufficon;
				nearDeathBuff.bufftype = function.bufftype;
				if (function.Vfx != null)
				{
					nearDeathBuff.vfx = function.Vfx;
					nearDeathBuff.vfxnode = function.vfxnode;
				}
				target.BuffManager.ApplyNewBuff(nearDeathBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						NearDeathBuff nearDeathBuff = new NearDeathBuff(function.EffectValue, function.Duration, stuniqueID);
						nearDeathBuff.stringvalue = function.StringValue;
						nearDeathBuff.limitTime = function.limit_time;
						nearDeathBuff.isResistable = function.isResistable;
						nearDeathBuff.isAntiResist = function.isAntiResist;
						nearDeathBuff.bufficon = function.Bufficon;
						nearDeathBuff.bufftype = function.bufftype;
						if (function.Vfx != null)
						{
							nearDeathBuff.vfx = function.Vfx;
							nearDeathBuff.vfxnode = function.vfxnode;
						}
						battleUnit.BuffManager.ApplyNewBuff(nearDeathBuff, false);
					}
				}
			}
			break;
		}
		// DeathCheck stores the addstate key in stringvalue alongside the common flags.
		case PassiveSkillID.DeathCheck:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				DeathCheckBuff deathCheckBuff = new DeathCheckBuff(function.EffectValue, function.Duration, stuniqueID);
				deathCheckBuff.bufficon = function.Bufficon;
				deathCheckBuff.bufftype = function.bufftype;
				deathCheckBuff.isResistable = function.isResistable;
				deathCheckBuff.isAntiResist = function.isAntiResist;
				deathCheckBuff.stringvalue = function.StringValue;
				if (function.Vfx != null)
				{
					deathCheckBuff.vfx = function.Vfx;
					deathCheckBuff.vfxnode = function.vfxnode;
				}
				target.BuffManager.ApplyNewBuff(deathCheckBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						DeathCheckBuff deathCheckBuff = new DeathCheckBuff(function.EffectValue, function.Duration, stuniqueID);
						deathCheckBuff.bufficon = function.Bufficon;
						deathCheckBuff.bufftype = function.bufftype;
						deathCheckBuff.isResistable = function.isResistable;
						deathCheckBuff.isAntiResist = function.isAntiResist;
						deathCheckBuff.stringvalue = function.StringValue;
						if (function.Vfx != null)
						{
							deathCheckBuff.vfx = function.Vfx;
							deathCheckBuff.vfxnode = function.vfxnode;
						}
						battleUnit.BuffManager.ApplyNewBuff(deathCheckBuff, false);
					}
				}
			}
			break;
		}
		// Purge calls ClearBuffs on each affected unit; nothing is built, and effectTarget is the
		// only function field read.
		case PassiveSkillID.Purge:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				target.BuffManager.ClearBuffs();
			}
			else
			{
				// Each unit GetTargets returns is cleared in turn; an empty list clears nothing.
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						battleUnit.BuffManager.ClearBuffs();
					}
				}
			}
			break;
		}
		// Purify does the same through ClearDebuffs.
		case PassiveSkillID.Purify:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				target.BuffManager.ClearDebuffs();
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						battleUnit.BuffManager.ClearDebuffs();
					}
				}
			}
			break;
		}
		// APPLY stores the struck unit, level, activateCount and StringValue on an ApplyBuff.
		case PassiveSkillID.APPLY:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				ApplyBuff applyBuff = new ApplyBuff(function.EffectValue, function.Duration, stuniqueID);
				applyBuff.activateCount = function.active_time;
				applyBuff.target = target;
				applyBuff.level = level;
				applyBuff.stringvalue = function.StringValue;
				applyBuff.isResistable = function.isResistable;
				applyBuff.isAntiResist = function.isAntiResist;
				applyBuff.bufficon = function.Bufficon;
				applyBuff.bufftype = function.bufftype;
				if (function.Vfx != null)
				{
					applyBuff.vfx = function.Vfx;
					applyBuff.vfxnode = function.vfxnode;
				}
				target.BuffManager.ApplyNewBuff(applyBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						ApplyBuff applyBuff = new ApplyBuff(function.EffectValue, function.Duration, stuniqueID);
						applyBuff.activateCount = function.active_time;
						// applyBuff.target holds the struck unit even though the buff itself goes
						// on the listed unit.
						applyBuff.target = target;
						applyBuff.level = level;
						applyBuff.stringvalue = function.StringValue;
						applyBuff.isResistable = function.isResistable;
						applyBuff.isAntiResist = function.isAntiResist;
						applyBuff.bufficon = function.Bufficon;
						applyBuff.bufftype = function.bufftype;
						if (function.Vfx != null)
						{
							applyBuff.vfx = function.Vfx;
							applyBuff.vfxnode = function.vfxnode;
						}
						battleUnit.BuffManager.ApplyNewBuff(applyBuff, false);
					}
				}
			}
			break;
		}
		// CriticalCheck branches on the caller's isCritical: StringValue on a critical hit,
		// ElseStringValue otherwise. The first argument is the struck unit or each listed unit;
		// isOwner is not read.
		case PassiveSkillID.CriticalCheck:
		{
			if (isCritical)
			{
				if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							BattleUnit battleUnit = enumerator.Current;
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
			}
			else if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
				}
			}
			break;
		}
		// StunCheck runs StringValue only while the struck unit IsStunning; there is no else path.
		case PassiveSkillID.StunCheck:
		{
			if (target.IsStunning)
			{
				if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							BattleUnit battleUnit = enumerator.Current;
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.GenderCheck:
		{
			// GenderCheck does nothing for owners on the player's foe side or outside the Dungeon
			// scene, and only the two chapter IDs listed take part.
			if (owner.ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
			{
				break;
			}
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon)
			{
				if (DungeonSelectUI.chapterID == "DUNGEON_XMAS" || DungeonSelectUI.chapterID == "DUNGEON_HARD_XMAS")
				{
					// A gender of NONE on either unit ends the check.
					if (owner.CharacterDefinition.gender == UnitGender.NONE || target.CharacterDefinition.gender == UnitGender.NONE)
					{
						break;
					}
					// The sign of EffectValue picks the rule: positive fires on matching genders,
					// negative fires on differing ones, and zero never fires.
					if (owner.CharacterDefinition.gender == target.CharacterDefinition.gender && function.EffectValue > 0f)
					{
						if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
						else
						{
							List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
							using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									BattleUnit battleUnit = enumerator.Current;
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
							}
						}
					}
					else if (owner.CharacterDefinition.gender != target.CharacterDefinition.gender && function.EffectValue < 0f)
					{
						if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
						else
						{
							List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
							using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									BattleUnit battleUnit = enumerator.Current;
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
							}
						}
					}
				}
			}
			break;
		}
		// Delay places a DelayBuff carrying everything needed to run StringValue later: owner,
		// target, level, userId, the critical flag and power, and extra vamp.
		case PassiveSkillID.Delay:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				DelayBuff delayBuff = new DelayBuff(function.EffectValue, function.Duration, stuniqueID);
				delayBuff.bufficon = function.Bufficon;
				delayBuff.bufftype = function.bufftype;
				delayBuff.isResistable = function.isResistable;
				if (function.Vfx != null)
				{
					delayBuff.vfx = function.Vfx;
					delayBuff.vfxnode = function.vfxnode;
				}
				delayBuff.delayAddstate = function.StringValue;
				delayBuff.owner = owner;
				delayBuff.target = target;
				delayBuff.level = level;
				delayBuff.userId = userId;
				delayBuff.isCritical = isCritical;
				delayBuff.criticalPower = criticalPower;
				delayBuff.additiveVamp = additiveVamp;
				delayBuff.isAntiResist = function.isAntiResist;
				delayBuff.bufficon = function.Bufficon;
				delayBuff.bufftype = function.bufftype;
				delayBuff.hashcode = function.hashcode;
				target.BuffManager.ApplyNewBuff(delayBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						DelayBuff delayBuff = new DelayBuff(function.EffectValue, function.Duration, stuniqueID);
						delayBuff.bufficon = function.Bufficon;
						delayBuff.bufftype = function.bufftype;
						delayBuff.isResistable = function.isResistable;
						if (function.Vfx != null)
						{
							delayBuff.vfx = function.Vfx;
							delayBuff.vfxnode = function.vfxnode;
						}
						delayBuff.delayAddstate = function.StringValue;
						delayBuff.owner = owner;
						// In the group branch, the stored target is the listed unit itself rather
						// than the struck unit.
						delayBuff.target = battleUnit;
						delayBuff.level = level;
						delayBuff.userId = userId;
						delayBuff.isCritical = isCritical;
						delayBuff.criticalPower = criticalPower;
						delayBuff.additiveVamp = additiveVamp;
						delayBuff.isAntiResist = function.isAntiResist;
						delayBuff.hashcode = function.hashcode;
						battleUnit.BuffManager.ApplyNewBuff(delayBuff, false);
					}
				}
			}
			break;
		}
		// UNKNOWN still places a buff: an UnknownBuff with only icon, type, resist flag and vfx
		// copied.
		case PassiveSkillID.UNKNOWN:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				UnknownBuff unknownBuff = new UnknownBuff(function.EffectValue, function.Duration, stuniqueID);
				unknownBuff.bufficon = function.Bufficon;
				unknownBuff.bufftype = function.bufftype;
				unknownBuff.isResistable = function.isResistable;
				if (function.Vfx != null)
				{
					unknownBuff.vfx = function.Vfx;
					unknownBuff.vfxnode = function.vfxnode;
				}
				target.BuffManager.ApplyNewBuff(unknownBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						UnknownBuff unknownBuff = new UnknownBuff(function.EffectValue, function.Duration, stuniqueID);
						unknownBuff.bufficon = function.Bufficon;
						unknownBuff.bufftype = function.bufftype;
						unknownBuff.isResistable = function.isResistable;
						if (function.Vfx != null)
						{
							unknownBuff.vfx = function.Vfx;
							unknownBuff.vfxnode = function.vfxnode;
						}
						battleUnit.BuffManager.ApplyNewBuff(unknownBuff, false);
					}
				}
			}
			break;
		}
		// VFX does the same with VFXBuff.
		case PassiveSkillID.VFX:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				VFXBuff vfxbuff = new VFXBuff(function.EffectValue, function.Duration, stuniqueID);
				vfxbuff.bufficon = function.Bufficon;
				vfxbuff.bufftype = function.bufftype;
				vfxbuff.isResistable = function.isResistable;
				if (function.Vfx != null)
				{
					vfxbuff.vfx = function.Vfx;
					vfxbuff.vfxnode = function.vfxnode;
				}
				target.BuffManager.ApplyNewBuff(vfxbuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						VFXBuff vfxbuff = new VFXBuff(function.EffectValue, function.Duration, stuniqueID);
						vfxbuff.bufficon = function.Bufficon;
						vfxbuff.bufftype = function.bufftype;
						vfxbuff.isResistable = function.isResistable;
						if (function.Vfx != null)
						{
							vfxbuff.vfx = function.Vfx;
							vfxbuff.vfxnode = function.vfxnode;
						}
						battleUnit.BuffManager.ApplyNewBuff(vfxbuff, false);
					}
				}
			}
			break;
		}
		// StatTimer and StatTimer_ONCE share StatTimerBuff, and the ONCE form fixes activeTime at
		// 1. valueLess, valueGreater and valueTarget are copied onto the buff with the addstate
		// key.
		case PassiveSkillID.StatTimer:
		case PassiveSkillID.StatTimer_ONCE:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string statTimerUniqueID = function.keyId + function.label;
				StatTimerBuff statTimerBuff = new StatTimerBuff(function.EffectValue, function.Duration, statTimerUniqueID);
				if (function.Vfx != null)
				{
					statTimerBuff.vfx = function.Vfx;
					statTimerBuff.vfxnode = function.vfxnode;
				}
				statTimerBuff.bufficon = function.Bufficon;
				statTimerBuff.bufftype = function.bufftype;
				statTimerBuff.isResistable = function.isResistable;
				statTimerBuff.isAntiResist = function.isAntiResist;
				if (function.Id == PassiveSkillID.StatTimer)
				{
					statTimerBuff.activeTime = function.active_time;
				}
				else
				{
					statTimerBuff.activeTime = 1;
				}
				statTimerBuff.stringValue = function.StringValue;
				statTimerBuff.valueLess = function.valueLess;
				statTimerBuff.valueGreater = function.valueGreater;
				statTimerBuff.valueTarget = function.valueTarget;
				target.BuffManager.ApplyNewBuff(statTimerBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						StatTimerBuff statTimerBuff = new StatTimerBuff(function.EffectValue, function.Duration, stuniqueID);
						if (function.Vfx != null)
						{
							statTimerBuff.vfx = function.Vfx;
							statTimerBuff.vfxnode = function.vfxnode;
						}
						statTimerBuff.bufficon = function.Bufficon;
						statTimerBuff.bufftype = function.bufftype;
						statTimerBuff.isResistable = function.isResistable;
						statTimerBuff.isAntiResist = function.isAntiResist;
						if (function.Id == PassiveSkillID.StatTimer)
						{
							statTimerBuff.activeTime = function.active_time;
						}
						else
						{
							statTimerBuff.activeTime = 1;
						}
						statTimerBuff.stringValue = function.StringValue;
						statTimerBuff.valueLess = function.valueLess;
						statTimerBuff.valueGreater = function.valueGreater;
						statTimerBuff.valueTarget = function.valueTarget;
						battleUnit.BuffManager.ApplyNewBuff(statTimerBuff, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.CHECK_RANGE:
		{
			// The horizontal gap between front positions is divided by 80 and compared strictly
			// with EffectValue. An owner at 100 and a target at 340 give 240 / 80 = 3; with an
			// EffectValue of 3 that is not below, so outRange is chosen.
			float distance = Mathf.Abs(target.FrontPosX - owner.FrontPosX) / 80f;
			string addstateKey;
			if (distance < function.EffectValue)
			{
				addstateKey = function.inRange;
			}
			else
			{
				addstateKey = function.outRange;
			}
			// isOwner picks the first unit here as in the other checkers.
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				if (!function.isOwner)
				{
					PassiveSkillHandler.InvokeOtherAddstate(addstateKey, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					PassiveSkillHandler.InvokeOtherAddstate(addstateKey, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						if (!function.isOwner)
						{
							PassiveSkillHandler.InvokeOtherAddstate(addstateKey, battleUnit, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
						else
						{
							PassiveSkillHandler.InvokeOtherAddstate(addstateKey, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
			}
			break;
		}
		// RangeTimer passes EffectValue to the constructor and also stores it as range, together
		// with the two addstate keys.
		case PassiveSkillID.RangeTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				RangeTimer rangeTimer = new RangeTimer(function.EffectValue, function.Duration, stuniqueID);
				rangeTimer.bufficon = function.Bufficon;
				rangeTimer.bufftype = function.bufftype;
				rangeTimer.isResistable = function.isResistable;
				rangeTimer.isAntiResist = function.isAntiResist;
				rangeTimer.isStackable = function.isStackable;
				if (function.Vfx != null)
				{
					rangeTimer.vfx = function.Vfx;
				}
				rangeTimer.range = function.EffectValue;
				rangeTimer.inRange = function.inRange;
				rangeTimer.outRange = function.outRange;
				target.BuffManager.ApplyNewBuff(rangeTimer, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						RangeTimer rangeTimer = new RangeTimer(function.EffectValue, function.Duration, stuniqueID);
						rangeTimer.bufficon = function.Bufficon;
						rangeTimer.bufftype = function.bufftype;
						rangeTimer.isResistable = function.isResistable;
						rangeTimer.isAntiResist = function.isAntiResist;
						if (function.Vfx != null)
						{
							rangeTimer.vfx = function.Vfx;
						}
						rangeTimer.range = function.EffectValue;
						rangeTimer.inRange = function.inRange;
						rangeTimer.outRange = function.outRange;
						battleUnit.BuffManager.ApplyNewBuff(rangeTimer, false);
					}
				}
			}
			break;
		}
		// IGNORE_DEF and IGNORE_RST share IgnoreDebuff and differ only in valueTarget, which is
		// Def or Rst.
		case PassiveSkillID.IGNORE_DEF:
		case PassiveSkillID.IGNORE_RST:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				IgnoreDebuff ignoreDebuff = new IgnoreDebuff(function.EffectValue, function.Duration, stuniqueID);
				ignoreDebuff.bufficon = function.Bufficon;
				ignoreDebuff.bufftype = function.bufftype;
				ignoreDebuff.isResistable = function.isResistable;
				ignoreDebuff.isAntiResist = function.isAntiResist;
				// In the TARGET branch, effectRatio is multiplied by the base stat, so 0.2 with a
				// base stat of 300 gives 60.
				ignoreDebuff.effectRatio = ignoreDebuff.effectRatio * PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				if (function.Vfx != null)
				{
					ignoreDebuff.vfx = function.Vfx;
				}
				if (function.Id == PassiveSkillID.IGNORE_DEF)
				{
					ignoreDebuff.valueTarget = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def;
				}
				else
				{
					ignoreDebuff.valueTarget = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst;
				}
				target.BuffManager.ApplyNewBuff(ignoreDebuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						IgnoreDebuff ignoreDebuff = new IgnoreDebuff(function.EffectValue, function.Duration, stuniqueID);
						ignoreDebuff.bufficon = function.Bufficon;
						ignoreDebuff.bufftype = function.bufftype;
						ignoreDebuff.isResistable = function.isResistable;
						ignoreDebuff.isAntiResist = function.isAntiResist;
						if (function.Vfx != null)
						{
							ignoreDebuff.vfx = function.Vfx;
						}
						if (function.Id == PassiveSkillID.IGNORE_DEF)
						{
							ignoreDebuff.valueTarget = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def;
						}
						else
						{
							ignoreDebuff.valueTarget = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst;
						}
						battleUnit.BuffManager.ApplyNewBuff(ignoreDebuff, false);
					}
				}
			}
			break;
		}
		// CriticalTimer carries both StringValue and ElseStringValue plus delayTime.
		case PassiveSkillID.CriticalTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				CriticalTimer criticalTimer = new CriticalTimer(function.EffectValue, function.Duration, stuniqueID);
				criticalTimer.bufficon = function.Bufficon;
				criticalTimer.bufftype = function.bufftype;
				criticalTimer.isResistable = function.isResistable;
				criticalTimer.isAntiResist = function.isAntiResist;
				if (function.Vfx != null)
				{
					criticalTimer.vfx = function.Vfx;
				}
				criticalTimer.stringValue = function.StringValue;
				criticalTimer.elseStringValue = function.ElseStringValue;
				criticalTimer.delayTime = function.delayTime;
				target.BuffManager.ApplyNewBuff(criticalTimer, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						CriticalTimer criticalTimer = new CriticalTimer(function.EffectValue, function.Duration, stuniqueID);
						criticalTimer.bufficon = function.Bufficon;
						criticalTimer.bufftype = function.bufftype;
						criticalTimer.isResistable = function.isResistable;
						criticalTimer.isAntiResist = function.isAntiResist;
						if (function.Vfx != null)
						{
							criticalTimer.vfx = function.Vfx;
						}
						criticalTimer.stringValue = function.StringValue;
						criticalTimer.elseStringValue = function.ElseStringValue;
						criticalTimer.delayTime = function.delayTime;
						battleUnit.BuffManager.ApplyNewBuff(criticalTimer, false);
					}
				}
			}
			break;
		}
		// HP_EXTEND stores a base stat, read per unit, on an HPExtnedBuff.
		case PassiveSkillID.HP_EXTEND:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID = function.keyId + function.label;
				HPExtnedBuff hpextnedBuff = new HPExtnedBuff(function.EffectValue, function.Duration, stuniqueID);
				hpextnedBuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				if (function.Vfx != null)
				{
					hpextnedBuff.vfx = function.Vfx;
				}
				hpextnedBuff.bufficon = function.Bufficon;
				hpextnedBuff.bufftype = function.bufftype;
				hpextnedBuff.isResistable = function.isResistable;
				hpextnedBuff.isAntiResist = function.isAntiResist;
				hpextnedBuff.isStackable = function.isStackable;
				target.BuffManager.ApplyNewBuff(hpextnedBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID = function.keyId + function.label;
						HPExtnedBuff hpextnedBuff = new HPExtnedBuff(function.EffectValue, function.Duration, stuniqueID);
						hpextnedBuff.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							hpextnedBuff.vfx = function.Vfx;
						}
						hpextnedBuff.bufficon = function.Bufficon;
						hpextnedBuff.bufftype = function.bufftype;
						hpextnedBuff.isResistable = function.isResistable;
						hpextnedBuff.isAntiResist = function.isAntiResist;
						hpextnedBuff.isStackable = function.isStackable;
						battleUnit.BuffManager.ApplyNewBuff(hpextnedBuff, false);
					}
				}
			}
			break;
		}
		// Force_Kill calls ForceKill on the struck unit or on each listed unit; no buff is
		// involved.
		case PassiveSkillID.Force_Kill:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				target.ForceKill();
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						battleUnit.ForceKill();
					}
				}
			}
			break;
		}
		case PassiveSkillID.ForceRemoveBuffs:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// Every buff on the unit carrying checkHashcode is set to DEAD with no time left,
				// instead of being passed to RemoveBuff. An empty list changes nothing.
				List<BaseBuff> buffsWithHash = target.BuffManager.GetBuffsWithHash(function.checkHashcode);
				if (buffsWithHash.Count > 0)
				{
					foreach (BaseBuff baseBuff in buffsWithHash)
					{
						baseBuff.leftActiveDurationSec = 0f;
						baseBuff.currentState = BaseBuff.State.DEAD;
					}
				}
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						List<BaseBuff> buffsWithHash = battleUnit.BuffManager.GetBuffsWithHash(function.checkHashcode);
						if (buffsWithHash.Count > 0)
						{
							foreach (BaseBuff baseBuff in buffsWithHash)
							{
								baseBuff.leftActiveDurationSec = 0f;
								baseBuff.currentState = BaseBuff.State.DEAD;
							}
						}
					}
				}
			}
			break;
		}
		// Pull, Push and Fly go straight to the unit's MoveManager with EffectValue and
		// isAntiResist; units without a MoveManager are skipped.
		case PassiveSkillID.Pull:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				if (target.MoveManager != null)
				{
					target.MoveManager.HandlePulled(function.EffectValue, function.isAntiResist);
				}
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						if (battleUnit.MoveManager != null)
						{
							battleUnit.MoveManager.HandlePulled(function.EffectValue, function.isAntiResist);
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.Push:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				if (target.MoveManager != null)
				{
					target.MoveManager.HandlePushed(function.EffectValue, function.isAntiResist);
				}
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						if (battleUnit.MoveManager != null)
						{
							battleUnit.MoveManager.HandlePushed(function.EffectValue, function.isAntiResist);
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.Fly:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				if (target.MoveManager != null)
				{
					target.MoveManager.HandleFlying(function.EffectValue, function.isAntiResist);
				}
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						if (battleUnit.MoveManager != null)
						{
							battleUnit.MoveManager.HandleFlying(function.EffectValue, function.isAntiResist);
						}
					}
				}
			}
			break;
		}
		// ModifyDuration adds EffectValue to the remaining time of each buff carrying
		// checkHashcode, so a negative value shortens it: 4 seconds plus -1.5 leaves 2.5.
		case PassiveSkillID.ModifyDuration:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				List<BaseBuff> buffsWithHash = target.BuffManager.GetBuffsWithHash(function.checkHashcode);
				if (buffsWithHash.Count > 0)
				{
					foreach (BaseBuff baseBuff in buffsWithHash)
					{
						// Buffs with zero or negative remaining time are left unchanged.
						if (baseBuff.leftActiveDurationSec > 0f)
						{
							baseBuff.leftActiveDurationSec += function.EffectValue;
						}
					}
				}
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						List<BaseBuff> buffsWithHash = battleUnit.BuffManager.GetBuffsWithHash(function.checkHashcode);
						if (buffsWithHash.Count > 0)
						{
							foreach (BaseBuff baseBuff in buffsWithHash)
							{
								if (baseBuff.leftActiveDurationSec > 0f)
								{
									baseBuff.leftActiveDurationSec += function.EffectValue;
								}
							}
						}
					}
				}
			}
			break;
		}
		}
	}
}

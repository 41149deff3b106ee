using System;
using System.Collections.Generic;
using UnityEngine;
using PassiveSkillID = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID;

public static partial class PassiveSkillHandler
{
	public static void HandleOnHitPassive(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function, BattleUnit owner, BattleUnit target, int level, long userId = -1L, bool isCritical = false, float criticalPower = 0f, float additiveVamp = 0f)
	{
		if (function == null)
		{
			return;
		}
		if (owner == null || !owner.IsAlive)
		{
			return;
		}
		// The definition is cloned before anything else so that the weapon-exclusive rewrite below
		// changes only this invocation's copy. The shared definition that other hits read stays as
		// it was.
		function = function.Clone();
		if (owner.unitDefinition != null && !string.IsNullOrEmpty(owner.unitDefinition.weaponExclusiveKey))
		{
			// Weapon-exclusive adjustments are applied to the clone before the target, probability
			// and cooldown checks run. Any field it rewrites (prob, limit_time, effectTarget and
			// so on) therefore affects those checks.
			PassiveSkillHandler.UpdateWeaponExclusive(owner.unitDefinition.weaponExclusiveKey, function);
		}
		// Single-target effects and the checks that read the struck unit need it. Other group
		// effects pick their own units through GetTargets, so they still run when target is null.
		if ((function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET || function.Id == PassiveSkillID.CHECK_BUFF || function.Id == PassiveSkillID.BuffChecker || function.Id == PassiveSkillID.DebuffChecker || function.Id == PassiveSkillID.StunCheck || function.Id == PassiveSkillID.CHECK_RANGE) && target == null)
		{
			return;
		}
		// This is a probability gate: prob is compared against a uniform roll in [0, 1]. A prob of
		// 1 or more always passes, and a prob below 0 never does. For example, prob 0.3 fires on
		// roughly three hits in ten.
		if (function.prob < UnityEngine.Random.Range(0f, 1f))
		{
			return;
		}
		// Cooldown applies only when limit_time is positive. A limit_time of zero or less means
		// the skill can fire on every hit.
		if (function.limit_time > 0f)
		{
			// The timer, buff-check and counter kinds are left out of the cooldown here. They
			// either track their own activations through buffs or must observe every hit to count
			// correctly.
			switch (function.Id)
			{
			case PassiveSkillID.TIMER:
			case PassiveSkillID.TIMER_ONCE:
			case PassiveSkillID.CHECK_BUFF:
			case PassiveSkillID.COUNT:
				break;
			default:
				// The cooldown key is keyId joined with Id. Two passives that share a keyId but
				// differ in kind therefore keep separate cooldowns. The same kind under the same
				// keyId shares one.
				if (!owner.BuffManager.IsLimitTime(function.keyId + function.Id))
				{
					// The cooldown is only started when none is running, so a hit during the
					// cooldown neither fires nor restarts it.
					owner.BuffManager.AddLimitTime(function.keyId + function.Id, function.limit_time);
				}
				else
				{
					// Returning here also skips the practice-meter activation below. A skill on
					// cooldown does not count as activated.
					return;
				}
				break;
			}
		}
		// In the practice scene, each skill that actually takes effect is reported to the DPS
		// meter under the owner's character name. This happens after the probability and cooldown
		// gates have passed.
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Practice)
		{
			// Pure checks and timers are not reported, because they only route to other skills.
			// Those skills report themselves when they run.
			switch (function.Id)
			{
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
		// Every kind below follows one pattern. TARGET applies the effect to the struck unit only.
		// Any other effectTarget applies it to each unit returned by GetTargets for the owner, and
		// an empty list means nothing happens.
		switch (function.Id)
		{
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
			// Stat buffs are built per receiving unit, because the base stat used for flat values
			// depends on which unit receives the buff.
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// The buff id is keyId joined with label. Reapplying the same passive therefore
				// produces the same id, and BuffManager decides whether it stacks or replaces
				// according to isStackable.
				string stuniqueID = function.keyId + function.label;
				StatBuff statBuff = new StatBuff(function.EffectValue, function.Duration, stuniqueID);
				// The base stat is read before the ratio decision so that it is ready to scale a
				// flat buff. isOwner selects whether it comes from the owner or from the receiving
				// unit.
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
				statBuff.activeCount = function.active_time;
				// activeCount is copied only on the single-target path. Group stat buffs keep the
				// StatBuff default.
				statBuff.hashcode = function.hashcode;
				// SetIsRatio decides whether EffectValue is a ratio of the stat or a flat amount.
				bool flag = PassiveSkillHandler.SetIsRatio(statBuff, function);
				if (flag)
				{
					// Ratio buffs keep EffectValue as given and are applied as a proportion by the
					// buff itself.
					statBuff.isRatioBuff = true;
				}
				else
				{
					statBuff.isRatioBuff = false;
					// A flat buff is scaled by the chosen base stat. For example, an effectRatio
					// of 0.1 with a base stat of 500 gives a flat 50.
					statBuff.effectRatio *= baseStat;
				}
				target.BuffManager.ApplyNewBuff(statBuff, false);
			}
			else
			{
				List<BattleUnit> targets = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator = targets.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BattleUnit battleUnit = enumerator.Current;
						string stuniqueID2 = function.keyId + function.label;
						StatBuff statBuff2 = new StatBuff(function.EffectValue, function.Duration, stuniqueID2);
						// The base stat is taken per group member, so each unit's buff is scaled
						// by its own value (or by the owner's value when isOwner is set).
						float baseStat2 = PassiveSkillHandler.GetBaseStat(owner, battleUnit, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							statBuff2.vfx = function.Vfx;
							statBuff2.vfxnode = function.vfxnode;
						}
						statBuff2.bufficon = function.Bufficon;
						statBuff2.bufftype = function.bufftype;
						statBuff2.isResistable = function.isResistable;
						statBuff2.isAntiResist = function.isAntiResist;
						statBuff2.isStackable = function.isStackable;
						statBuff2.stringValue = function.StringValue;
						statBuff2.hashcode = function.hashcode;
						bool flag2 = PassiveSkillHandler.SetIsRatio(statBuff2, function);
						if (flag2)
						{
							statBuff2.isRatioBuff = true;
						}
						else
						{
							statBuff2.isRatioBuff = false;
							statBuff2.effectRatio *= baseStat2;
						}
						battleUnit.BuffManager.ApplyNewBuff(statBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.DmgManipulate:
		case PassiveSkillID.DmgManipulateNormal:
		case PassiveSkillID.DmgManipulateMagic:
		case PassiveSkillID.DmgManipulateValue:
		case PassiveSkillID.DmgManipulateNeutral:
		case PassiveSkillID.DmgManipulateHero:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID3 = function.keyId + function.label;
				DamageManipulateBuff damageManipulateBuff = new DamageManipulateBuff(function.EffectValue, function.Duration, stuniqueID3);
				// When valueTarget is UNDEFINED, the constructor's effectRatio is left unchanged.
				// Otherwise effectRatio becomes the base stat times EffectValue. For example, a
				// stat of 1000 times 0.05 gives 50.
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
				// activeTime and delayTime are passed through unchanged. Any counting or delay
				// behaviour belongs to DamageManipulateBuff.
				damageManipulateBuff.activeTime = function.active_time;
				damageManipulateBuff.isResistable = function.isResistable;
				damageManipulateBuff.isAntiResist = function.isAntiResist;
				damageManipulateBuff.isStackable = function.isStackable;
				damageManipulateBuff.delayTime = function.delayTime;
				damageManipulateBuff.stringValue = function.StringValue;
				// Only one extra field is set per kind. The plain DmgManipulate kind leaves
				// dmgtype, jobtype and isValue at their defaults.
				switch (function.Id)
				{
				case PassiveSkillID.DmgManipulateValue:
					// isValue marks the amount as an absolute value rather than a ratio.
					damageManipulateBuff.isValue = true;
					break;
				case PassiveSkillID.DmgManipulateNormal:
					damageManipulateBuff.dmgtype = DamageType.NORMAL;
					break;
				case PassiveSkillID.DmgManipulateMagic:
					damageManipulateBuff.dmgtype = DamageType.MAGIC;
					break;
				case PassiveSkillID.DmgManipulateNeutral:
					// The neutral kind maps to TRUEONLY damage.
					damageManipulateBuff.dmgtype = DamageType.TRUEONLY;
					break;
				case PassiveSkillID.DmgManipulateHero:
					// The hero kind restricts by job type instead of by damage type.
					damageManipulateBuff.jobtype = UnitJobType.Hero;
					break;
				}
				target.BuffManager.ApplyNewBuff(damageManipulateBuff, false);
			}
			else
			{
				List<BattleUnit> targets2 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator2 = targets2.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						BattleUnit battleUnit2 = enumerator2.Current;
						string stuniqueID4 = function.keyId + function.label;
						DamageManipulateBuff damageManipulateBuff2 = new DamageManipulateBuff(function.EffectValue, function.Duration, stuniqueID4);
						if (function.valueTarget != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.UNKNOWN)
						{
							damageManipulateBuff2.effectRatio = PassiveSkillHandler.GetBaseStat(owner, battleUnit2, function.valueTarget, function.isOwner) * function.EffectValue;
						}
						if (function.Vfx != null)
						{
							damageManipulateBuff2.vfx = function.Vfx;
							damageManipulateBuff2.vfxnode = function.vfxnode;
						}
						damageManipulateBuff2.bufficon = function.Bufficon;
						damageManipulateBuff2.bufftype = function.bufftype;
						damageManipulateBuff2.activeTime = function.active_time;
						damageManipulateBuff2.isResistable = function.isResistable;
						damageManipulateBuff2.isAntiResist = function.isAntiResist;
						damageManipulateBuff2.isStackable = function.isStackable;
						damageManipulateBuff2.delayTime = function.delayTime;
						damageManipulateBuff2.stringValue = function.StringValue;
						switch (function.Id)
						{
						case PassiveSkillID.DmgManipulateValue:
							damageManipulateBuff2.isValue = true;
							break;
						case PassiveSkillID.DmgManipulateNormal:
							damageManipulateBuff2.dmgtype = DamageType.NORMAL;
							break;
						case PassiveSkillID.DmgManipulateMagic:
							damageManipulateBuff2.dmgtype = DamageType.MAGIC;
							break;
						case PassiveSkillID.DmgManipulateNeutral:
							damageManipulateBuff2.dmgtype = DamageType.TRUEONLY;
							break;
						case PassiveSkillID.DmgManipulateHero:
							damageManipulateBuff2.jobtype = UnitJobType.Hero;
							break;
						}
						battleUnit2.BuffManager.ApplyNewBuff(damageManipulateBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.HP:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID5 = function.keyId + function.label;
				HPBuff hpbuff = new HPBuff(function.EffectValue, function.Duration, stuniqueID5);
				// The HP buff records the owner's id so that ticks can be attributed to the
				// attacker.
				hpbuff.userId = owner.UniqueID;
				// The enemy resilience is taken from the receiving unit at the moment of
				// application, not when each tick happens.
				hpbuff.enemyResilience = target.Resilience;
				// The crit power and vampirism from the triggering hit are carried into every
				// tick.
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
				// valueMax and valueMin come from valueGreater and valueLess and bound each tick.
				// They are set only on the single-target path.
				hpbuff.valueMax = function.valueGreater;
				hpbuff.valueMin = function.valueLess;
				hpbuff.isAntiResist = function.isAntiResist;
				hpbuff.isStackable = function.isStackable;
				target.BuffManager.ApplyNewBuff(hpbuff, false);
			}
			else
			{
				List<BattleUnit> targets3 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator3 = targets3.GetEnumerator())
				{
					while (enumerator3.MoveNext())
					{
						BattleUnit battleUnit3 = enumerator3.Current;
						string stuniqueID6 = function.keyId + function.label;
						HPBuff hpbuff2 = new HPBuff(function.EffectValue, function.Duration, stuniqueID6);
						hpbuff2.userId = owner.UniqueID;
						// The owner's crit rate is snapshotted here for the group path. The
						// single-target HP path above leaves ownerCritRate at its default.
						hpbuff2.ownerCritRate = owner.CriticalRate;
						hpbuff2.enemyResilience = battleUnit3.Resilience;
						hpbuff2.ownerCritPower = criticalPower;
						hpbuff2.additiveVamp = additiveVamp;
						hpbuff2.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit3, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							hpbuff2.vfx = function.Vfx;
							hpbuff2.vfxnode = function.vfxnode;
						}
						hpbuff2.bufficon = function.Bufficon;
						hpbuff2.bufftype = function.bufftype;
						hpbuff2.isResistable = function.isResistable;
						hpbuff2.tickdelta = function.tickDelta;
						hpbuff2.isAntiResist = function.isAntiResist;
						hpbuff2.isStackable = function.isStackable;
						battleUnit3.BuffManager.ApplyNewBuff(hpbuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.DmgNormal:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID7 = function.keyId + function.label;
				HPBuff hpbuff3 = new HPBuff(function.EffectValue, function.Duration, stuniqueID7);
				hpbuff3.userId = owner.UniqueID;
				hpbuff3.ownerCritRate = owner.CriticalRate;
				hpbuff3.enemyResilience = target.Resilience;
				hpbuff3.ownerCritPower = criticalPower;
				hpbuff3.additiveVamp = additiveVamp;
				hpbuff3.baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				if (function.Vfx != null)
				{
					hpbuff3.vfx = function.Vfx;
					hpbuff3.vfxnode = function.vfxnode;
				}
				hpbuff3.bufficon = function.Bufficon;
				hpbuff3.bufftype = function.bufftype;
				hpbuff3.isResistable = function.isResistable;
				hpbuff3.tickdelta = function.tickDelta;
				hpbuff3.valueMax = function.valueGreater;
				hpbuff3.valueMin = function.valueLess;
				hpbuff3.isAntiResist = function.isAntiResist;
				hpbuff3.isStackable = function.isStackable;
				hpbuff3.hashcode = function.hashcode;
				// Damage-over-time of the normal kind uses the owner's normal penetration,
				// captured when the buff is applied.
				hpbuff3.dmgType = DamageType.NORMAL;
				hpbuff3.penetration = owner.NormalPenetrate;
				target.BuffManager.ApplyNewBuff(hpbuff3, false);
			}
			else
			{
				List<BattleUnit> targets4 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator4 = targets4.GetEnumerator())
				{
					while (enumerator4.MoveNext())
					{
						BattleUnit battleUnit4 = enumerator4.Current;
						string stuniqueID8 = function.keyId + function.label;
						HPBuff hpbuff4 = new HPBuff(function.EffectValue, function.Duration, stuniqueID8);
						hpbuff4.userId = owner.UniqueID;
						hpbuff4.ownerCritRate = owner.CriticalRate;
						hpbuff4.enemyResilience = battleUnit4.Resilience;
						hpbuff4.ownerCritPower = criticalPower;
						hpbuff4.additiveVamp = additiveVamp;
						hpbuff4.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit4, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							hpbuff4.vfx = function.Vfx;
							hpbuff4.vfxnode = function.vfxnode;
						}
						hpbuff4.bufficon = function.Bufficon;
						hpbuff4.bufftype = function.bufftype;
						hpbuff4.isResistable = function.isResistable;
						hpbuff4.tickdelta = function.tickDelta;
						hpbuff4.isAntiResist = function.isAntiResist;
						hpbuff4.isStackable = function.isStackable;
						hpbuff4.hashcode = function.hashcode;
						hpbuff4.dmgType = DamageType.NORMAL;
						hpbuff4.penetration = owner.NormalPenetrate;
						battleUnit4.BuffManager.ApplyNewBuff(hpbuff4, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.DmgMagic:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID9 = function.keyId + function.label;
				HPBuff hpbuff5 = new HPBuff(function.EffectValue, function.Duration, stuniqueID9);
				hpbuff5.userId = owner.UniqueID;
				hpbuff5.ownerCritRate = owner.CriticalRate;
				hpbuff5.enemyResilience = target.Resilience;
				hpbuff5.ownerCritPower = criticalPower;
				hpbuff5.additiveVamp = additiveVamp;
				hpbuff5.baseStat = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				if (function.Vfx != null)
				{
					hpbuff5.vfx = function.Vfx;
					hpbuff5.vfxnode = function.vfxnode;
				}
				hpbuff5.bufficon = function.Bufficon;
				hpbuff5.bufftype = function.bufftype;
				hpbuff5.isResistable = function.isResistable;
				hpbuff5.tickdelta = function.tickDelta;
				hpbuff5.valueMax = function.valueGreater;
				hpbuff5.valueMin = function.valueLess;
				hpbuff5.isAntiResist = function.isAntiResist;
				hpbuff5.isStackable = function.isStackable;
				hpbuff5.hashcode = function.hashcode;
				// Damage-over-time of the magic kind uses the owner's magic penetration instead.
				hpbuff5.dmgType = DamageType.MAGIC;
				hpbuff5.penetration = owner.MagicPenetrate;
				target.BuffManager.ApplyNewBuff(hpbuff5, false);
			}
			else
			{
				List<BattleUnit> targets5 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator5 = targets5.GetEnumerator())
				{
					while (enumerator5.MoveNext())
					{
						BattleUnit battleUnit5 = enumerator5.Current;
						string stuniqueID10 = function.keyId + function.label;
						HPBuff hpbuff6 = new HPBuff(function.EffectValue, function.Duration, stuniqueID10);
						hpbuff6.userId = owner.UniqueID;
						hpbuff6.ownerCritRate = owner.CriticalRate;
						hpbuff6.enemyResilience = battleUnit5.Resilience;
						hpbuff6.ownerCritPower = criticalPower;
						hpbuff6.additiveVamp = additiveVamp;
						hpbuff6.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit5, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							hpbuff6.vfx = function.Vfx;
							hpbuff6.vfxnode = function.vfxnode;
						}
						hpbuff6.bufficon = function.Bufficon;
						hpbuff6.bufftype = function.bufftype;
						hpbuff6.isResistable = function.isResistable;
						hpbuff6.tickdelta = function.tickDelta;
						hpbuff6.isAntiResist = function.isAntiResist;
						hpbuff6.isStackable = function.isStackable;
						hpbuff6.hashcode = function.hashcode;
						hpbuff6.dmgType = DamageType.MAGIC;
						hpbuff6.penetration = owner.MagicPenetrate;
						battleUnit5.BuffManager.ApplyNewBuff(hpbuff6, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.Stun:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				StunDebuff stunDebuff = new StunDebuff();
				// The stun length and the remaining active time both start at Duration, so the
				// stun ends when its active time runs out.
				stunDebuff.stunDurationSec = function.Duration;
				stunDebuff.isAntiResist = function.isAntiResist;
				stunDebuff.leftActiveDurationSec = function.Duration;
				stunDebuff.bufftype = function.bufftype;
				target.BuffManager.ApplyNewBuff(stunDebuff, false);
			}
			else
			{
				List<BattleUnit> targets6 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator6 = targets6.GetEnumerator())
				{
					while (enumerator6.MoveNext())
					{
						BattleUnit battleUnit6 = enumerator6.Current;
						StunDebuff stunDebuff2 = new StunDebuff();
						stunDebuff2.stunDurationSec = function.Duration;
						stunDebuff2.isAntiResist = function.isAntiResist;
						stunDebuff2.leftActiveDurationSec = function.Duration;
						stunDebuff2.bufftype = function.bufftype;
						battleUnit6.BuffManager.ApplyNewBuff(stunDebuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.SPManipulateIndp:
		{
			// In PVP and RPvP, the SP change is scaled by damage_revise, matching the damage
			// scaling in those modes. Other scenes use EffectValue as it is.
			float num = function.EffectValue;
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
			{
				num *= BattleSettingData.Shared.damage_revise;
			}
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// Units with an SpManager gain SP directly. Units that run a sequential pattern
				// runner instead have ChargedSP raised. A unit with neither is left unchanged.
				if (target.SpManager != null)
				{
					// GetBaseStat is called with isOwner forced true, so the amount is read from
					// the owner's stat. It is then multiplied by the mode-scaled EffectValue.
					target.SpManager.Sp += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * num;
				}
				else if (target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
				{
					BattleActionSequentialPatternRunner battleActionSequentialPatternRunner = target.ActionManager as BattleActionSequentialPatternRunner;
					if (battleActionSequentialPatternRunner != null)
					{
						battleActionSequentialPatternRunner.ChargedSP += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * num;
					}
				}
			}
			else
			{
				List<BattleUnit> targets7 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator7 = targets7.GetEnumerator())
				{
					while (enumerator7.MoveNext())
					{
						BattleUnit battleUnit7 = enumerator7.Current;
						if (battleUnit7.SpManager != null)
						{
							// For group members, the stat lookup still passes the struck unit as
							// the second argument.
							battleUnit7.SpManager.Sp += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * num;
						}
						else if (battleUnit7.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
						{
							BattleActionSequentialPatternRunner battleActionSequentialPatternRunner2 = battleUnit7.ActionManager as BattleActionSequentialPatternRunner;
							if (battleActionSequentialPatternRunner2 != null)
							{
								battleActionSequentialPatternRunner2.ChargedSP += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * num;
							}
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.SPManipulateLink:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				if (target.SpManager != null)
				{
					// The linked kind scales with skill level and applies no PvP scaling. For
					// example, a base stat of 10 with EffectValue 0.5 at level 3 adds 15 SP.
					target.SpManager.Sp += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * (float)level;
				}
				else if (target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
				{
					BattleActionSequentialPatternRunner battleActionSequentialPatternRunner3 = target.ActionManager as BattleActionSequentialPatternRunner;
					if (battleActionSequentialPatternRunner3 != null)
					{
						battleActionSequentialPatternRunner3.ChargedSP += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * (float)level;
					}
				}
			}
			else
			{
				List<BattleUnit> targets8 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator8 = targets8.GetEnumerator())
				{
					while (enumerator8.MoveNext())
					{
						BattleUnit battleUnit8 = enumerator8.Current;
						if (battleUnit8.SpManager != null)
						{
							battleUnit8.SpManager.Sp += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * (float)level;
						}
						else if (battleUnit8.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
						{
							BattleActionSequentialPatternRunner battleActionSequentialPatternRunner4 = battleUnit8.ActionManager as BattleActionSequentialPatternRunner;
							if (battleActionSequentialPatternRunner4 != null)
							{
								battleActionSequentialPatternRunner4.ChargedSP += PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * (float)level;
							}
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.CHECK_BUFF:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// CHECK_BUFF looks up the timer by checkHashcode on the struck unit, even when the
				// follow-up is sent to a group.
				TimerBuff timer = target.BuffManager.GetTimer(function.checkHashcode);
				if (timer != null)
				{
					// An activeTime of -1 marks an unlimited timer, which is never decremented.
					// Any other value counts down by one for each check.
					if (timer.activeTime != -1f)
					{
						// The decrement happens before the follow-up skill runs, so a timer set to
						// 1 triggers once and is then removed.
						timer.activeTime -= 1;
					}
					// isOwner chooses who casts the follow-up: the owner, or the struck unit
					// acting on itself.
					if (!function.isOwner)
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					else
					{
						PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
					// The timer is removed only when it reaches exactly 0. Unlimited timers (-1)
					// and timers with charges left stay in place.
					if (timer.activeTime == 0f)
					{
						target.BuffManager.RemoveBuff(timer.uniqueID);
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
				TimerBuff timer2 = target.BuffManager.GetTimer(function.checkHashcode);
				if (timer2 != null)
				{
					if (timer2.activeTime != -1f)
					{
						timer2.activeTime -= 1;
					}
					// On the group path, the timer is decremented only once per hit, not once per
					// group member.
					List<BattleUnit> targets9 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator9 = targets9.GetEnumerator())
					{
						while (enumerator9.MoveNext())
						{
							BattleUnit target2 = enumerator9.Current;
							if (!function.isOwner)
							{
								PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target2, target, level, userId, isCritical, criticalPower, additiveVamp);
							}
							else
							{
								PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
							}
						}
					}
					if (timer2.activeTime == 0f)
					{
						target.BuffManager.RemoveBuff(timer2.uniqueID);
					}
				}
				else
				{
					List<BattleUnit> targets10 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator10 = targets10.GetEnumerator())
					{
						while (enumerator10.MoveNext())
						{
							BattleUnit target3 = enumerator10.Current;
							if (!function.isOwner)
							{
								PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target3, target, level, userId, isCritical, criticalPower, additiveVamp);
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
		case PassiveSkillID.CheckStat:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// CheckStat treats -1 in valueGreater or valueLess as "bound not set". The
				// greater-or-equal check is tried first, so a stat that meets both bounds takes
				// the same branch.
				float baseStat3 = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				bool flag3 = false;
				// The bounds are inclusive. For example, valueGreater 0.5 fires at exactly 0.5.
				if (function.valueGreater != -1f && baseStat3 >= function.valueGreater)
				{
					flag3 = true;
				}
				else if (function.valueLess != -1f && baseStat3 <= function.valueLess)
				{
					flag3 = true;
				}
				if (flag3)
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
				// On the group path, the stat is read once from the owner and struck unit, and
				// every group member gets the same branch. isOwner affects only the stat lookup
				// here, not who casts.
				float baseStat4 = PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				bool flag4 = false;
				if (function.valueGreater != -1f && baseStat4 >= function.valueGreater)
				{
					flag4 = true;
				}
				else if (function.valueLess != -1f && baseStat4 <= function.valueLess)
				{
					flag4 = true;
				}
				if (flag4)
				{
					List<BattleUnit> targets11 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator11 = targets11.GetEnumerator())
					{
						while (enumerator11.MoveNext())
						{
							BattleUnit target4 = enumerator11.Current;
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target4, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
				else
				{
					List<BattleUnit> targets12 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator12 = targets12.GetEnumerator())
					{
						while (enumerator12.MoveNext())
						{
							BattleUnit target5 = enumerator12.Current;
							PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target5, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.SPCheckOver:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				if (target.SpManager != null)
				{
					// SPCheckOver fires when SP is at or above EffectValue. It has no else branch,
					// so nothing happens below the threshold.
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
					BattleActionSequentialPatternRunner battleActionSequentialPatternRunner5 = target.ActionManager as BattleActionSequentialPatternRunner;
					if (battleActionSequentialPatternRunner5 != null && battleActionSequentialPatternRunner5.ChargedSP >= function.EffectValue)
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
				// For group members, each member's own SP is tested, but the follow-up is still
				// cast on or from the struck unit.
				List<BattleUnit> targets13 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator13 = targets13.GetEnumerator())
				{
					while (enumerator13.MoveNext())
					{
						BattleUnit battleUnit9 = enumerator13.Current;
						if (battleUnit9.SpManager != null)
						{
							if (battleUnit9.SpManager.Sp >= function.EffectValue)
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
						else if (battleUnit9.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
						{
							BattleActionSequentialPatternRunner battleActionSequentialPatternRunner6 = battleUnit9.ActionManager as BattleActionSequentialPatternRunner;
							if (battleActionSequentialPatternRunner6 != null && battleActionSequentialPatternRunner6.ChargedSP >= function.EffectValue)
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
					BattleActionSequentialPatternRunner battleActionSequentialPatternRunner7 = target.ActionManager as BattleActionSequentialPatternRunner;
					if (battleActionSequentialPatternRunner7 != null && battleActionSequentialPatternRunner7.ChargedSP <= function.EffectValue)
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
				List<BattleUnit> targets14 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator14 = targets14.GetEnumerator())
				{
					while (enumerator14.MoveNext())
					{
						BattleUnit battleUnit10 = enumerator14.Current;
						if (battleUnit10.SpManager != null)
						{
							// SPCheckBelow fires when SP is at or below EffectValue, inclusive.
							if (battleUnit10.SpManager.Sp <= function.EffectValue)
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
						else if (battleUnit10.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner))
						{
							BattleActionSequentialPatternRunner battleActionSequentialPatternRunner8 = battleUnit10.ActionManager as BattleActionSequentialPatternRunner;
							if (battleActionSequentialPatternRunner8 != null && battleActionSequentialPatternRunner8.ChargedSP <= function.EffectValue)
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
						else if (battleUnit10.SpManager == null)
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
			break;
		}
		case PassiveSkillID.ChangeBlock:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// A block change is skipped for a missing or dead struck unit. The break leaves
				// the whole switch, so nothing else runs for this hit.
				if (!(target == null))
				{
					if (!target.IsAlive)
					{
						break;
					}
					List<BaseBuff> buffwithName = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_BLOCK);
					// Any existing block-change buffs are removed and ended first, so a unit
					// carries at most the newly applied one.
					if (buffwithName.Count > 0)
					{
						foreach (ChangeBlockBuff changeBlockBuff in buffwithName)
						{
							target.BuffManager.RemoveBuff(changeBlockBuff.uniqueID);
							// Each old buff is removed from the manager before its end handler
							// runs.
							changeBlockBuff.HandleActiveEnded();
						}
					}
					ChangeBlockBuff buff = new ChangeBlockBuff(function.EffectValue, function.Duration, function.keyId + function.label);
					// The passive wrapper is built around the struck unit.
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
					// On the single-target path, the buff is applied with the owner's motion speed
					// so that its timing follows the attacker's attack speed. The skill swap
					// happens only if the buff was accepted.
					if (target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(buff, owner.GetSaftyMotionSpeed()))
					{
						foreach (UnitActionManager.SkillSlotData skillSlotData in target.ActionManager.skillSlots)
						{
							// Only the first hero-skill slot is redirected. The loop breaks after
							// it, whether or not the definition changed.
							if (skillSlotData.invoketype == SkillInvokeType.AB_HERO_SKILL)
							{
								CharacterSkillDefinition characterSkillDefinition = CharacterSkillDefinition.Get(function.SkillName);
								// The replacement is set only when it differs from the current
								// skill. This avoids redirecting a slot to itself.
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
				List<BattleUnit> targets15 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator15 = targets15.GetEnumerator())
				{
					while (enumerator15.MoveNext())
					{
						BattleUnit target6 = enumerator15.Current;
						ChangeBlockBuff buff2 = new ChangeBlockBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						List<BaseBuff> buffwithName2 = target6.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_BLOCK);
						if (buffwithName2.Count > 0)
						{
							foreach (ChangeBlockBuff changeBlockBuff2 in buffwithName2)
							{
								target6.BuffManager.RemoveBuff(changeBlockBuff2.uniqueID);
								changeBlockBuff2.HandleActiveEnded();
							}
						}
						// On the group path, the passive wrapper is built around the struck unit
						// rather than around each group member, and the buff is applied without
						// the motion-speed scaling.
						Passive passive2 = new Passive(target);
						buff2.p = passive2;
						if (function.Vfx != null)
						{
							buff2.vfx = function.Vfx;
							buff2.vfxnode = function.vfxnode;
						}
						buff2.bufficon = function.Bufficon;
						buff2.bufftype = function.bufftype;
						buff2.limit_count = function.limit_count;
						buff2.isResistable = function.isResistable;
						buff2.isAntiResist = function.isAntiResist;
						buff2.isIgnoreTimescale = function.isIgnoreTimeScale;
						if (target6.BuffManager.ApplyNewBuff(buff2, false))
						{
							foreach (UnitActionManager.SkillSlotData skillSlotData2 in target6.ActionManager.skillSlots)
							{
								if (skillSlotData2.invoketype == SkillInvokeType.AB_HERO_SKILL)
								{
									CharacterSkillDefinition characterSkillDefinition2 = CharacterSkillDefinition.Get(function.SkillName);
									if (characterSkillDefinition2.KeyName != skillSlotData2.definition.KeyName)
									{
										skillSlotData2.definitionChanged = characterSkillDefinition2;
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
		case PassiveSkillID.BuffChecker:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// BuffChecker looks only at the struck unit's buffs. It takes the StringValue
				// branch if at least one of them counts as a buff, otherwise ElseStringValue. An
				// empty buff list takes the else branch.
				List<BaseBuff> buffs = target.BuffManager.GetBuffs();
				bool flag5 = false;
				if (buffs.Count > 0)
				{
					foreach (BaseBuff baseBuff in buffs)
					{
						if (baseBuff.IsBuff)
						{
							flag5 = true;
							break;
						}
					}
				}
				if (flag5)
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
				// The group path makes the same check and the same calls as the single-target
				// path. GetTargets is not consulted here.
				List<BaseBuff> buffs2 = target.BuffManager.GetBuffs();
				bool flag6 = false;
				if (buffs2.Count > 0)
				{
					foreach (BaseBuff baseBuff2 in buffs2)
					{
						if (baseBuff2.IsBuff)
						{
							flag6 = true;
							break;
						}
					}
				}
				if (flag6)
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
		case PassiveSkillID.DebuffChecker:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// DebuffChecker mirrors BuffChecker but tests IsDebuff.
				List<BaseBuff> buffs3 = target.BuffManager.GetBuffs();
				bool flag7 = false;
				if (buffs3.Count > 0)
				{
					foreach (BaseBuff baseBuff3 in buffs3)
					{
						if (baseBuff3.IsDebuff)
						{
							flag7 = true;
							break;
						}
					}
				}
				if (flag7)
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
				List<BaseBuff> buffs4 = target.BuffManager.GetBuffs();
				bool flag8 = false;
				if (buffs4.Count > 0)
				{
					foreach (BaseBuff baseBuff4 in buffs4)
					{
						if (baseBuff4.IsDebuff)
						{
							flag8 = true;
							break;
						}
					}
				}
				if (flag8)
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
		case PassiveSkillID.TIMER:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID11 = function.keyId + function.label;
				// TIMER places a TimerBuff carrying this passive's hashcode. CHECK_BUFF and
				// ForceRemoveBuffs find the timer again by that hashcode.
				TimerBuff timerBuff = new TimerBuff(function.EffectValue, function.Duration, stuniqueID11);
				if (function.Vfx != null)
				{
					timerBuff.vfx = function.Vfx;
					timerBuff.vfxnode = function.vfxnode;
				}
				timerBuff.bufficon = function.Bufficon;
				timerBuff.bufftype = function.bufftype;
				timerBuff.isResistable = function.isResistable;
				// active_time becomes the number of CHECK_BUFF charges. A value of -1 makes the
				// timer unlimited.
				timerBuff.activeTime = function.active_time;
				timerBuff.isAntiResist = function.isAntiResist;
				timerBuff.hashcode = function.hashcode;
				target.BuffManager.ApplyNewBuff(timerBuff, false);
			}
			else
			{
				List<BattleUnit> targets16 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator16 = targets16.GetEnumerator())
				{
					while (enumerator16.MoveNext())
					{
						BattleUnit target7 = enumerator16.Current;
						string stuniqueID12 = function.keyId + function.label;
						TimerBuff timerBuff2 = new TimerBuff(function.EffectValue, function.Duration, stuniqueID12);
						if (function.Vfx != null)
						{
							timerBuff2.vfx = function.Vfx;
							timerBuff2.vfxnode = function.vfxnode;
						}
						timerBuff2.bufficon = function.Bufficon;
						timerBuff2.bufftype = function.bufftype;
						timerBuff2.isResistable = function.isResistable;
						timerBuff2.activeTime = function.active_time;
						timerBuff2.isAntiResist = function.isAntiResist;
						timerBuff2.hashcode = function.hashcode;
						target7.BuffManager.ApplyNewBuff(timerBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.TIMER_ONCE:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID13 = function.keyId + function.label;
				TimerBuff timerBuff3 = new TimerBuff(function.EffectValue, function.Duration, stuniqueID13);
				if (function.Vfx != null)
				{
					timerBuff3.vfx = function.Vfx;
					timerBuff3.vfxnode = function.vfxnode;
				}
				timerBuff3.bufficon = function.Bufficon;
				timerBuff3.bufftype = function.bufftype;
				timerBuff3.isResistable = function.isResistable;
				// TIMER_ONCE always has a single charge, regardless of active_time.
				timerBuff3.activeTime = 1;
				timerBuff3.isAntiResist = function.isAntiResist;
				timerBuff3.hashcode = function.hashcode;
				target.BuffManager.ApplyNewBuff(timerBuff3, false);
			}
			else
			{
				List<BattleUnit> targets17 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator17 = targets17.GetEnumerator())
				{
					while (enumerator17.MoveNext())
					{
						BattleUnit target8 = enumerator17.Current;
						string stuniqueID14 = function.keyId + function.label;
						TimerBuff timerBuff4 = new TimerBuff(function.EffectValue, function.Duration, stuniqueID14);
						if (function.Vfx != null)
						{
							timerBuff4.vfx = function.Vfx;
							timerBuff4.vfxnode = function.vfxnode;
						}
						timerBuff4.bufficon = function.Bufficon;
						timerBuff4.bufftype = function.bufftype;
						timerBuff4.isResistable = function.isResistable;
						timerBuff4.activeTime = 1;
						timerBuff4.isAntiResist = function.isAntiResist;
						timerBuff4.hashcode = function.hashcode;
						target8.BuffManager.ApplyNewBuff(timerBuff4, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.ChainTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID15 = function.keyId + function.label;
				ChainTimerBuff chainTimerBuff = new ChainTimerBuff(function.EffectValue, function.Duration, stuniqueID15);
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
				// effectFrom is carried over so the chained skill knows which side it is applied
				// from.
				chainTimerBuff.effectFrom = function.effectFrom;
				// The chain timer takes the per-step power array if one is defined. Otherwise it
				// wraps the single SkillPower in a one-element array, so skillpower is never null
				// here.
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
				List<BattleUnit> targets18 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator18 = targets18.GetEnumerator())
				{
					while (enumerator18.MoveNext())
					{
						BattleUnit target9 = enumerator18.Current;
						string stuniqueID16 = function.keyId + function.label;
						ChainTimerBuff chainTimerBuff2 = new ChainTimerBuff(function.EffectValue, function.Duration, stuniqueID16);
						if (function.Vfx != null)
						{
							chainTimerBuff2.vfx = function.Vfx;
							chainTimerBuff2.vfxnode = function.vfxnode;
						}
						chainTimerBuff2.bufficon = function.Bufficon;
						chainTimerBuff2.bufftype = function.bufftype;
						chainTimerBuff2.isResistable = function.isResistable;
						chainTimerBuff2.isAntiResist = function.isAntiResist;
						chainTimerBuff2.activeTime = function.active_time;
						chainTimerBuff2.stringValue = function.StringValue;
						chainTimerBuff2.delayTime = function.delayTime;
						chainTimerBuff2.effectFrom = function.effectFrom;
						if (function.skillPowerAR != null)
						{
							chainTimerBuff2.skillpower = function.skillPowerAR;
						}
						else
						{
							chainTimerBuff2.skillpower = new int[]
							{
								function.SkillPower
							};
						}
						target9.BuffManager.ApplyNewBuff(chainTimerBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.BuffTimer:
		case PassiveSkillID.DebuffTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID17 = function.keyId + function.label;
				BuffTimerBuff buffTimerBuff = new BuffTimerBuff(function.EffectValue, function.Duration, stuniqueID17);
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
				// BuffTimer and DebuffTimer share one buff type. isBuff is the only field that
				// tells them apart.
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
				List<BattleUnit> targets19 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator19 = targets19.GetEnumerator())
				{
					while (enumerator19.MoveNext())
					{
						BattleUnit target10 = enumerator19.Current;
						string stuniqueID18 = function.keyId + function.label;
						BuffTimerBuff buffTimerBuff2 = new BuffTimerBuff(function.EffectValue, function.Duration, stuniqueID18);
						if (function.Vfx != null)
						{
							buffTimerBuff2.vfx = function.Vfx;
							buffTimerBuff2.vfxnode = function.vfxnode;
						}
						buffTimerBuff2.bufficon = function.Bufficon;
						buffTimerBuff2.bufftype = function.bufftype;
						buffTimerBuff2.isResistable = function.isResistable;
						buffTimerBuff2.isAntiResist = function.isAntiResist;
						buffTimerBuff2.activeTime = function.active_time;
						buffTimerBuff2.stringValue = function.StringValue;
						buffTimerBuff2.delayTime = function.delayTime;
						if (function.Id == PassiveSkillID.BuffTimer)
						{
							buffTimerBuff2.isBuff = true;
						}
						else if (function.Id == PassiveSkillID.DebuffTimer)
						{
							buffTimerBuff2.isBuff = false;
						}
						target10.BuffManager.ApplyNewBuff(buffTimerBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.EnemyBuffTimer:
		case PassiveSkillID.EnemyDebuffTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID19 = function.keyId + function.label;
				EnemyBuffTimerBuff enemyBuffTimerBuff = new EnemyBuffTimerBuff(function.EffectValue, function.Duration, stuniqueID19);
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
				// The enemy variants likewise differ only by isBuff.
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
				List<BattleUnit> targets20 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator20 = targets20.GetEnumerator())
				{
					while (enumerator20.MoveNext())
					{
						BattleUnit target11 = enumerator20.Current;
						string stuniqueID20 = function.keyId + function.label;
						EnemyBuffTimerBuff enemyBuffTimerBuff2 = new EnemyBuffTimerBuff(function.EffectValue, function.Duration, stuniqueID20);
						if (function.Vfx != null)
						{
							enemyBuffTimerBuff2.vfx = function.Vfx;
							enemyBuffTimerBuff2.vfxnode = function.vfxnode;
						}
						enemyBuffTimerBuff2.bufficon = function.Bufficon;
						enemyBuffTimerBuff2.bufftype = function.bufftype;
						enemyBuffTimerBuff2.isResistable = function.isResistable;
						enemyBuffTimerBuff2.isAntiResist = function.isAntiResist;
						enemyBuffTimerBuff2.activeTime = function.active_time;
						enemyBuffTimerBuff2.stringValue = function.StringValue;
						enemyBuffTimerBuff2.delayTime = function.delayTime;
						if (function.Id == PassiveSkillID.EnemyBuffTimer)
						{
							enemyBuffTimerBuff2.isBuff = true;
						}
						else if (function.Id == PassiveSkillID.EnemyDebuffTimer)
						{
							enemyBuffTimerBuff2.isBuff = false;
						}
						target11.BuffManager.ApplyNewBuff(enemyBuffTimerBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.AttackTimer:
		case PassiveSkillID.NormalAttackTimer:
		case PassiveSkillID.CritAttackTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID21 = function.keyId + function.label;
				AttackTimerBuff attackTimerBuff = new AttackTimerBuff(function.EffectValue, function.Duration, stuniqueID21);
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
				// inRange and outRange are copied only on the single-target path.
				attackTimerBuff.inRange = function.inRange;
				attackTimerBuff.outRange = function.outRange;
				attackTimerBuff.delayTime = function.delayTime;
				attackTimerBuff.isOwner = function.isOwner;
				// Anything other than AttackTimer clears isAll. CritAttackTimer additionally sets
				// isCrit, and NormalAttackTimer leaves it unset.
				if (function.Id != PassiveSkillID.AttackTimer)
				{
					attackTimerBuff.isAll = false;
					if (function.Id == PassiveSkillID.CritAttackTimer)
					{
						attackTimerBuff.isCrit = true;
					}
				}
				// This branch is reached only if BaseAttack_Timer shares a case with these kinds.
				// Under the current case labels it never matches.
				if (function.Id == PassiveSkillID.BaseAttack_Timer)
				{
					attackTimerBuff.isRangedFoe = true;
				}
				target.BuffManager.ApplyNewBuff(attackTimerBuff, false);
			}
			else
			{
				List<BattleUnit> targets21 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator21 = targets21.GetEnumerator())
				{
					while (enumerator21.MoveNext())
					{
						BattleUnit target12 = enumerator21.Current;
						string stuniqueID22 = function.keyId + function.label;
						AttackTimerBuff attackTimerBuff2 = new AttackTimerBuff(function.EffectValue, function.Duration, stuniqueID22);
						if (function.Vfx != null)
						{
							attackTimerBuff2.vfx = function.Vfx;
							attackTimerBuff2.vfxnode = function.vfxnode;
						}
						attackTimerBuff2.bufficon = function.Bufficon;
						attackTimerBuff2.bufftype = function.bufftype;
						attackTimerBuff2.isResistable = function.isResistable;
						attackTimerBuff2.isAntiResist = function.isAntiResist;
						attackTimerBuff2.activeTime = function.active_time;
						attackTimerBuff2.stringValue = function.StringValue;
						attackTimerBuff2.delayTime = function.delayTime;
						attackTimerBuff2.isOwner = function.isOwner;
						if (function.Id != PassiveSkillID.AttackTimer)
						{
							attackTimerBuff2.isAll = false;
							if (function.Id == PassiveSkillID.CritAttackTimer)
							{
								attackTimerBuff2.isCrit = true;
							}
						}
						if (function.Id == PassiveSkillID.BaseAttack_Timer)
						{
							attackTimerBuff2.isRangedFoe = true;
						}
						target12.BuffManager.ApplyNewBuff(attackTimerBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.HealTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID23 = function.keyId + function.label;
				HealTimerBuff healTimerBuff = new HealTimerBuff(function.EffectValue, function.Duration, stuniqueID23);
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
				List<BattleUnit> targets22 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator22 = targets22.GetEnumerator())
				{
					while (enumerator22.MoveNext())
					{
						BattleUnit target13 = enumerator22.Current;
						string stuniqueID24 = function.keyId + function.label;
						HealTimerBuff healTimerBuff2 = new HealTimerBuff(function.EffectValue, function.Duration, stuniqueID24);
						if (function.Vfx != null)
						{
							healTimerBuff2.vfx = function.Vfx;
							healTimerBuff2.vfxnode = function.vfxnode;
						}
						healTimerBuff2.bufficon = function.Bufficon;
						healTimerBuff2.bufftype = function.bufftype;
						healTimerBuff2.isResistable = function.isResistable;
						healTimerBuff2.isAntiResist = function.isAntiResist;
						healTimerBuff2.activeTime = function.active_time;
						healTimerBuff2.stringValue = function.StringValue;
						healTimerBuff2.delayTime = function.delayTime;
						target13.BuffManager.ApplyNewBuff(healTimerBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.SisTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID25 = function.keyId + function.label;
				SisTimerBuff sisTimerBuff = new SisTimerBuff(function.EffectValue, function.Duration, stuniqueID25);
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
				List<BattleUnit> targets23 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator23 = targets23.GetEnumerator())
				{
					while (enumerator23.MoveNext())
					{
						BattleUnit target14 = enumerator23.Current;
						string stuniqueID26 = function.keyId + function.label;
						SisTimerBuff sisTimerBuff2 = new SisTimerBuff(function.EffectValue, function.Duration, stuniqueID26);
						if (function.Vfx != null)
						{
							sisTimerBuff2.vfx = function.Vfx;
							sisTimerBuff2.vfxnode = function.vfxnode;
						}
						sisTimerBuff2.bufficon = function.Bufficon;
						sisTimerBuff2.bufftype = function.bufftype;
						sisTimerBuff2.isResistable = function.isResistable;
						sisTimerBuff2.isAntiResist = function.isAntiResist;
						sisTimerBuff2.activeTime = function.active_time;
						sisTimerBuff2.stringValue = function.StringValue;
						sisTimerBuff2.delayTime = function.delayTime;
						sisTimerBuff2.effectFrom = function.effectFrom;
						target14.BuffManager.ApplyNewBuff(sisTimerBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.COUNT:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// COUNT keeps one CountBuff per unit for each keyId. A buff whose uniqueID
				// contains keyId counts as the same counter, so keyIds that are substrings of one
				// another share a match.
				List<BaseBuff> buffwithName3 = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.COUNT);
				bool flag9 = false;
				foreach (BaseBuff baseBuff5 in buffwithName3)
				{
					if (baseBuff5.uniqueID.Contains(function.keyId))
					{
						CountBuff countBuff = baseBuff5 as CountBuff;
						if (function.Vfx != null)
						{
							countBuff.vfx = function.Vfx;
						}
						// The counter is incremented on every hit. When it reaches activateCount
						// exactly, the follow-up fires and the count resets to 0. For example,
						// with activateCount 3, hits three, six and nine trigger.
						countBuff.count++;
						if (countBuff.count == countBuff.activateCount)
						{
							// The follow-up is cast by the struck unit on itself, whatever isOwner
							// says.
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
							countBuff.count = 0;
						}
						// Only the first matching counter is advanced.
						flag9 = true;
						break;
					}
				}
				if (!flag9)
				{
					// The first hit creates the counter with a count of 1, so that hit already
					// counts toward activateCount.
					CountBuff countBuff2 = new CountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
					countBuff2.activateCount = function.active_time;
					countBuff2.isResistable = function.isResistable;
					countBuff2.isAntiResist = function.isAntiResist;
					countBuff2.bufficon = function.Bufficon;
					countBuff2.bufftype = function.bufftype;
					countBuff2.count = 1;
					target.BuffManager.ApplyNewBuff(countBuff2, false);
				}
			}
			else
			{
				List<BattleUnit> targets24 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator24 = targets24.GetEnumerator())
				{
					while (enumerator24.MoveNext())
					{
						BattleUnit battleUnit11 = enumerator24.Current;
						List<BaseBuff> buffwithName4 = battleUnit11.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.COUNT);
						bool flag10 = false;
						foreach (BaseBuff baseBuff6 in buffwithName4)
						{
							if (baseBuff6.uniqueID.Contains(function.keyId))
							{
								CountBuff countBuff3 = baseBuff6 as CountBuff;
								if (function.Vfx != null)
								{
									countBuff3.vfx = function.Vfx;
								}
								countBuff3.count++;
								if (countBuff3.count == countBuff3.activateCount)
								{
									// On the group path, each member advances its own counter and
									// casts the follow-up when that counter fills.
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, battleUnit11, target, level, userId, isCritical, criticalPower, additiveVamp);
									countBuff3.count = 0;
								}
								flag10 = true;
								break;
							}
						}
						if (!flag10)
						{
							CountBuff countBuff4 = new CountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
							countBuff4.activateCount = function.active_time;
							countBuff4.isResistable = function.isResistable;
							countBuff4.isAntiResist = function.isAntiResist;
							countBuff4.bufficon = function.Bufficon;
							countBuff4.bufftype = function.bufftype;
							countBuff4.count = 1;
							battleUnit11.BuffManager.ApplyNewBuff(countBuff4, false);
						}
					}
				}
			}
			break;
		}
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
				// The dodge, normal and magic count buffs take active_time as the number of events
				// before their StringValue fires. The counting itself happens inside those buffs.
				dodgeCountBuff.activecount = function.active_time;
				target.BuffManager.ApplyNewBuff(dodgeCountBuff, false);
			}
			else
			{
				List<BattleUnit> targets25 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator25 = targets25.GetEnumerator())
				{
					while (enumerator25.MoveNext())
					{
						BattleUnit target15 = enumerator25.Current;
						DodgeCountBuff dodgeCountBuff2 = new DodgeCountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						dodgeCountBuff2.bufficon = function.Bufficon;
						dodgeCountBuff2.bufftype = function.bufftype;
						dodgeCountBuff2.isResistable = function.isResistable;
						dodgeCountBuff2.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							dodgeCountBuff2.vfx = function.Vfx;
							dodgeCountBuff2.vfxnode = function.vfxnode;
						}
						dodgeCountBuff2.stringValue = function.StringValue;
						dodgeCountBuff2.activecount = function.active_time;
						target15.BuffManager.ApplyNewBuff(dodgeCountBuff2, false);
					}
				}
			}
			break;
		}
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
				List<BattleUnit> targets26 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator26 = targets26.GetEnumerator())
				{
					while (enumerator26.MoveNext())
					{
						BattleUnit target16 = enumerator26.Current;
						NormalCountBuff normalCountBuff2 = new NormalCountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						normalCountBuff2.bufficon = function.Bufficon;
						normalCountBuff2.bufftype = function.bufftype;
						normalCountBuff2.isResistable = function.isResistable;
						normalCountBuff2.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							normalCountBuff2.vfx = function.Vfx;
							normalCountBuff2.vfxnode = function.vfxnode;
						}
						normalCountBuff2.stringValue = function.StringValue;
						normalCountBuff2.activecount = function.active_time;
						target16.BuffManager.ApplyNewBuff(normalCountBuff2, false);
					}
				}
			}
			break;
		}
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
				List<BattleUnit> targets27 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator27 = targets27.GetEnumerator())
				{
					while (enumerator27.MoveNext())
					{
						BattleUnit target17 = enumerator27.Current;
						MagicCountBuff magicCountBuff2 = new MagicCountBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						magicCountBuff2.bufficon = function.Bufficon;
						magicCountBuff2.bufftype = function.bufftype;
						magicCountBuff2.isResistable = function.isResistable;
						magicCountBuff2.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							magicCountBuff2.vfx = function.Vfx;
							magicCountBuff2.vfxnode = function.vfxnode;
						}
						magicCountBuff2.stringValue = function.StringValue;
						magicCountBuff2.activecount = function.active_time;
						target17.BuffManager.ApplyNewBuff(magicCountBuff2, false);
					}
				}
			}
			break;
		}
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
				// The Thorns active time is copied from active_time as a float.
				thornsBuff.activeTime = (float)function.active_time;
				target.BuffManager.ApplyNewBuff(thornsBuff, false);
			}
			else
			{
				List<BattleUnit> targets28 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator28 = targets28.GetEnumerator())
				{
					while (enumerator28.MoveNext())
					{
						BattleUnit target18 = enumerator28.Current;
						ThornsBuff thornsBuff2 = new ThornsBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						thornsBuff2.bufficon = function.Bufficon;
						thornsBuff2.bufftype = function.bufftype;
						thornsBuff2.isResistable = function.isResistable;
						thornsBuff2.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							thornsBuff2.vfx = function.Vfx;
							thornsBuff2.vfxnode = function.vfxnode;
						}
						thornsBuff2.activeTime = (float)function.active_time;
						target18.BuffManager.ApplyNewBuff(thornsBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.Barrier:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				BarrierBuff barrierBuff = new BarrierBuff(function.EffectValue, function.Duration, function.keyId + function.label);
				// The barrier size is based on the owner's stat (isOwner is forced true), scaled
				// by EffectValue inside the buff.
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
				List<BattleUnit> targets29 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator29 = targets29.GetEnumerator())
				{
					while (enumerator29.MoveNext())
					{
						BattleUnit battleUnit12 = enumerator29.Current;
						BarrierBuff barrierBuff2 = new BarrierBuff(function.EffectValue, function.Duration, function.keyId + function.label);
						barrierBuff2.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit12, function.valueTarget, true);
						barrierBuff2.bufficon = function.Bufficon;
						barrierBuff2.bufftype = function.bufftype;
						barrierBuff2.isResistable = function.isResistable;
						barrierBuff2.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							barrierBuff2.vfx = function.Vfx;
							barrierBuff2.vfxnode = function.vfxnode;
						}
						battleUnit12.BuffManager.ApplyNewBuff(barrierBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.Entangle:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// The entangle id is prefixed with a fixed tag, so it cannot collide with other
				// buffs that use the same keyId and label.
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
				List<BattleUnit> targets30 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator30 = targets30.GetEnumerator())
				{
					while (enumerator30.MoveNext())
					{
						BattleUnit battleUnit13 = enumerator30.Current;
						string str2 = "ENTANGLE_DEBUFF";
						string text2 = function.keyId + function.label;
						EntangleDebuff entangleDebuff2 = new EntangleDebuff();
						entangleDebuff2.entangleDuration = function.Duration;
						entangleDebuff2.effectRatio = function.EffectValue;
						entangleDebuff2.uniqueID = str2 + text2;
						entangleDebuff2.bufficon = function.Bufficon;
						entangleDebuff2.bufftype = function.bufftype;
						entangleDebuff2.isResistable = function.isResistable;
						entangleDebuff2.isAntiResist = function.isAntiResist;
						if (function.Vfx != null)
						{
							entangleDebuff2.vfx = function.Vfx;
							entangleDebuff2.vfxnode = function.vfxnode;
						}
						battleUnit13.BuffManager.ApplyNewBuff(entangleDebuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.SisExcept:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID27 = function.keyId + function.label;
				SisExceptDebuff sisExceptDebuff = new SisExceptDebuff(function.EffectValue, function.Duration, stuniqueID27);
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
				List<BattleUnit> targets31 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator31 = targets31.GetEnumerator())
				{
					while (enumerator31.MoveNext())
					{
						BattleUnit battleUnit14 = enumerator31.Current;
						string stuniqueID28 = function.keyId + function.label;
						SisExceptDebuff sisExceptDebuff2 = new SisExceptDebuff(function.EffectValue, function.Duration, stuniqueID28);
						sisExceptDebuff2.bufficon = function.Bufficon;
						sisExceptDebuff2.bufftype = function.bufftype;
						sisExceptDebuff2.isResistable = function.isResistable;
						sisExceptDebuff2.isAntiResist = function.isAntiResist;
						sisExceptDebuff2.isStackable = function.isStackable;
						if (function.Vfx != null)
						{
							sisExceptDebuff2.vfx = function.Vfx;
							sisExceptDebuff2.vfxnode = function.vfxnode;
						}
						battleUnit14.BuffManager.ApplyNewBuff(sisExceptDebuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.NearDeath:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID29 = function.keyId + function.label;
				NearDeathBuff nearDeathBuff = new NearDeathBuff(function.EffectValue, function.Duration, stuniqueID29);
				nearDeathBuff.stringvalue = function.StringValue;
				// The near-death buff receives limit_time as its own limit. The cooldown check at
				// the top does not skip this kind, so a positive limit_time also starts the shared
				// cooldown.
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
				List<BattleUnit> targets32 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator32 = targets32.GetEnumerator())
				{
					while (enumerator32.MoveNext())
					{
						BattleUnit target19 = enumerator32.Current;
						string stuniqueID30 = function.keyId + function.label;
						NearDeathBuff nearDeathBuff2 = new NearDeathBuff(function.EffectValue, function.Duration, stuniqueID30);
						nearDeathBuff2.stringvalue = function.StringValue;
						nearDeathBuff2.limitTime = function.limit_time;
						nearDeathBuff2.isResistable = function.isResistable;
						nearDeathBuff2.isAntiResist = function.isAntiResist;
						nearDeathBuff2.bufficon = function.Bufficon;
						nearDeathBuff2.bufftype = function.bufftype;
						if (function.Vfx != null)
						{
							nearDeathBuff2.vfx = function.Vfx;
							nearDeathBuff2.vfxnode = function.vfxnode;
						}
						target19.BuffManager.ApplyNewBuff(nearDeathBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.DeathCheck:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID31 = function.keyId + function.label;
				DeathCheckBuff deathCheckBuff = new DeathCheckBuff(function.EffectValue, function.Duration, stuniqueID31);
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
				List<BattleUnit> targets33 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator33 = targets33.GetEnumerator())
				{
					while (enumerator33.MoveNext())
					{
						BattleUnit target20 = enumerator33.Current;
						string stuniqueID32 = function.keyId + function.label;
						DeathCheckBuff deathCheckBuff2 = new DeathCheckBuff(function.EffectValue, function.Duration, stuniqueID32);
						deathCheckBuff2.bufficon = function.Bufficon;
						deathCheckBuff2.bufftype = function.bufftype;
						deathCheckBuff2.isResistable = function.isResistable;
						deathCheckBuff2.isAntiResist = function.isAntiResist;
						deathCheckBuff2.stringvalue = function.StringValue;
						if (function.Vfx != null)
						{
							deathCheckBuff2.vfx = function.Vfx;
							deathCheckBuff2.vfxnode = function.vfxnode;
						}
						target20.BuffManager.ApplyNewBuff(deathCheckBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.Purge:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// Purge clears the buffs of the struck unit or group. Purify below clears debuffs
				// instead.
				target.BuffManager.ClearBuffs();
			}
			else
			{
				List<BattleUnit> targets34 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator34 = targets34.GetEnumerator())
				{
					while (enumerator34.MoveNext())
					{
						BattleUnit battleUnit15 = enumerator34.Current;
						battleUnit15.BuffManager.ClearBuffs();
					}
				}
			}
			break;
		}
		case PassiveSkillID.Purify:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				target.BuffManager.ClearDebuffs();
			}
			else
			{
				List<BattleUnit> targets35 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator35 = targets35.GetEnumerator())
				{
					while (enumerator35.MoveNext())
					{
						BattleUnit battleUnit16 = enumerator35.Current;
						battleUnit16.BuffManager.ClearDebuffs();
					}
				}
			}
			break;
		}
		case PassiveSkillID.APPLY:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID33 = function.keyId + function.label;
				ApplyBuff applyBuff = new ApplyBuff(function.EffectValue, function.Duration, stuniqueID33);
				// activateCount is a float copy of active_time.
				applyBuff.activateCount = function.active_time;
				// ApplyBuff stores the struck unit as its target even on the group path. The buff
				// is held by the group member, but it points at the unit that was hit.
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
				List<BattleUnit> targets36 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator36 = targets36.GetEnumerator())
				{
					while (enumerator36.MoveNext())
					{
						BattleUnit target21 = enumerator36.Current;
						string stuniqueID34 = function.keyId + function.label;
						ApplyBuff applyBuff2 = new ApplyBuff(function.EffectValue, function.Duration, stuniqueID34);
						applyBuff2.activateCount = function.active_time;
						applyBuff2.target = target;
						applyBuff2.level = level;
						applyBuff2.stringvalue = function.StringValue;
						applyBuff2.isResistable = function.isResistable;
						applyBuff2.isAntiResist = function.isAntiResist;
						applyBuff2.bufficon = function.Bufficon;
						applyBuff2.bufftype = function.bufftype;
						if (function.Vfx != null)
						{
							applyBuff2.vfx = function.Vfx;
							applyBuff2.vfxnode = function.vfxnode;
						}
						target21.BuffManager.ApplyNewBuff(applyBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.CriticalCheck:
		{
			// CriticalCheck branches on the isCritical flag of the triggering hit. The follow-up
			// is cast by each receiving unit, and ElseStringValue is used for non-critical hits.
			if (isCritical)
			{
				if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					List<BattleUnit> targets37 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator37 = targets37.GetEnumerator())
					{
						while (enumerator37.MoveNext())
						{
							BattleUnit target22 = enumerator37.Current;
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target22, target, level, userId, isCritical, criticalPower, additiveVamp);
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
				List<BattleUnit> targets38 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator38 = targets38.GetEnumerator())
				{
					while (enumerator38.MoveNext())
					{
						BattleUnit target23 = enumerator38.Current;
						PassiveSkillHandler.InvokeOtherAddstate(function.ElseStringValue, target23, target, level, userId, isCritical, criticalPower, additiveVamp);
					}
				}
			}
			break;
		}
		case PassiveSkillID.StunCheck:
		{
			// StunCheck fires only while the struck unit is stunned and has no else branch.
			if (target.IsStunning)
			{
				if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
				{
					PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					List<BattleUnit> targets39 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
					using (List<BattleUnit>.Enumerator enumerator39 = targets39.GetEnumerator())
					{
						while (enumerator39.MoveNext())
						{
							BattleUnit target24 = enumerator39.Current;
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target24, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.GenderCheck:
		{
			// GenderCheck does nothing for units on the player's foe side.
			if (owner.ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
			{
				break;
			}
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon)
			{
				// It takes effect only in the two holiday dungeon chapters. Everywhere else it is
				// a no-op.
				if (DungeonSelectUI.chapterID == "DUNGEON_XMAS" || DungeonSelectUI.chapterID == "DUNGEON_HARD_XMAS")
				{
					// A unit without a gender on either side stops the check entirely.
					if (owner.CharacterDefinition.gender == UnitGender.NONE || target.CharacterDefinition.gender == UnitGender.NONE)
					{
						break;
					}
					// The sign of EffectValue selects the rule. A positive value fires for
					// matching genders and a negative value for differing genders. A value of zero
					// never fires.
					if (owner.CharacterDefinition.gender == target.CharacterDefinition.gender && function.EffectValue > 0f)
					{
						if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
						{
							PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
						else
						{
							List<BattleUnit> targets40 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
							using (List<BattleUnit>.Enumerator enumerator40 = targets40.GetEnumerator())
							{
								while (enumerator40.MoveNext())
								{
									BattleUnit target25 = enumerator40.Current;
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target25, target, level, userId, isCritical, criticalPower, additiveVamp);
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
							List<BattleUnit> targets41 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
							using (List<BattleUnit>.Enumerator enumerator41 = targets41.GetEnumerator())
							{
								while (enumerator41.MoveNext())
								{
									BattleUnit target26 = enumerator41.Current;
									PassiveSkillHandler.InvokeOtherAddstate(function.StringValue, target26, target, level, userId, isCritical, criticalPower, additiveVamp);
								}
							}
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.Delay:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID35 = function.keyId + function.label;
				// The delay buff stores all context from the hit (owner, level, crit data,
				// vampirism) so that the delayed skill runs later as if it came from this hit.
				DelayBuff delayBuff = new DelayBuff(function.EffectValue, function.Duration, stuniqueID35);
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
				// On the single-target path, target is the struck unit. On the group path, it is
				// each member.
				delayBuff.target = target;
				delayBuff.level = level;
				delayBuff.userId = userId;
				delayBuff.isCritical = isCritical;
				delayBuff.criticalPower = criticalPower;
				delayBuff.additiveVamp = additiveVamp;
				delayBuff.isAntiResist = function.isAntiResist;
				delayBuff.bufficon = function.Bufficon;
				delayBuff.bufftype = function.bufftype;
				// The delay buff gets the passive's hashcode, so ForceRemoveBuffs and
				// ModifyDuration can find it by checkHashcode.
				delayBuff.hashcode = function.hashcode;
				target.BuffManager.ApplyNewBuff(delayBuff, false);
			}
			else
			{
				List<BattleUnit> targets42 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator42 = targets42.GetEnumerator())
				{
					while (enumerator42.MoveNext())
					{
						BattleUnit target27 = enumerator42.Current;
						string stuniqueID36 = function.keyId + function.label;
						DelayBuff delayBuff2 = new DelayBuff(function.EffectValue, function.Duration, stuniqueID36);
						delayBuff2.bufficon = function.Bufficon;
						delayBuff2.bufftype = function.bufftype;
						delayBuff2.isResistable = function.isResistable;
						if (function.Vfx != null)
						{
							delayBuff2.vfx = function.Vfx;
							delayBuff2.vfxnode = function.vfxnode;
						}
						delayBuff2.delayAddstate = function.StringValue;
						delayBuff2.owner = owner;
						delayBuff2.target = target27;
						delayBuff2.level = level;
						delayBuff2.userId = userId;
						delayBuff2.isCritical = isCritical;
						delayBuff2.criticalPower = criticalPower;
						delayBuff2.additiveVamp = additiveVamp;
						delayBuff2.isAntiResist = function.isAntiResist;
						delayBuff2.hashcode = function.hashcode;
						target27.BuffManager.ApplyNewBuff(delayBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.UNKNOWN:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID37 = function.keyId + function.label;
				UnknownBuff unknownBuff = new UnknownBuff(function.EffectValue, function.Duration, stuniqueID37);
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
				List<BattleUnit> targets43 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator43 = targets43.GetEnumerator())
				{
					while (enumerator43.MoveNext())
					{
						BattleUnit target28 = enumerator43.Current;
						string stuniqueID38 = function.keyId + function.label;
						UnknownBuff unknownBuff2 = new UnknownBuff(function.EffectValue, function.Duration, stuniqueID38);
						unknownBuff2.bufficon = function.Bufficon;
						unknownBuff2.bufftype = function.bufftype;
						unknownBuff2.isResistable = function.isResistable;
						if (function.Vfx != null)
						{
							unknownBuff2.vfx = function.Vfx;
							unknownBuff2.vfxnode = function.vfxnode;
						}
						target28.BuffManager.ApplyNewBuff(unknownBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.VFX:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID39 = function.keyId + function.label;
				VFXBuff vfxbuff = new VFXBuff(function.EffectValue, function.Duration, stuniqueID39);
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
				List<BattleUnit> targets44 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator44 = targets44.GetEnumerator())
				{
					while (enumerator44.MoveNext())
					{
						BattleUnit target29 = enumerator44.Current;
						string stuniqueID40 = function.keyId + function.label;
						VFXBuff vfxbuff2 = new VFXBuff(function.EffectValue, function.Duration, stuniqueID40);
						vfxbuff2.bufficon = function.Bufficon;
						vfxbuff2.bufftype = function.bufftype;
						vfxbuff2.isResistable = function.isResistable;
						if (function.Vfx != null)
						{
							vfxbuff2.vfx = function.Vfx;
							vfxbuff2.vfxnode = function.vfxnode;
						}
						target29.BuffManager.ApplyNewBuff(vfxbuff2, false);
					}
				}
			}
			break;
		}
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
				// StatTimer uses active_time as its charge count. StatTimer_ONCE is fixed at one
				// charge.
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
				// The stat bounds and the stat selector are copied so that the buff can re-check
				// the condition itself later.
				statTimerBuff.valueTarget = function.valueTarget;
				target.BuffManager.ApplyNewBuff(statTimerBuff, false);
			}
			else
			{
				List<BattleUnit> targets45 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator45 = targets45.GetEnumerator())
				{
					while (enumerator45.MoveNext())
					{
						BattleUnit target30 = enumerator45.Current;
						string stuniqueID41 = function.keyId + function.label;
						StatTimerBuff statTimerBuff2 = new StatTimerBuff(function.EffectValue, function.Duration, stuniqueID41);
						if (function.Vfx != null)
						{
							statTimerBuff2.vfx = function.Vfx;
							statTimerBuff2.vfxnode = function.vfxnode;
						}
						statTimerBuff2.bufficon = function.Bufficon;
						statTimerBuff2.bufftype = function.bufftype;
						statTimerBuff2.isResistable = function.isResistable;
						statTimerBuff2.isAntiResist = function.isAntiResist;
						if (function.Id == PassiveSkillID.StatTimer)
						{
							statTimerBuff2.activeTime = function.active_time;
						}
						else
						{
							statTimerBuff2.activeTime = 1;
						}
						statTimerBuff2.stringValue = function.StringValue;
						statTimerBuff2.valueLess = function.valueLess;
						statTimerBuff2.valueGreater = function.valueGreater;
						statTimerBuff2.valueTarget = function.valueTarget;
						target30.BuffManager.ApplyNewBuff(statTimerBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.CHECK_RANGE:
		{
			// The horizontal distance between front edges is divided by 80 to convert to range
			// units. For example, a gap of 240 gives 3. The comparison is strict, so a distance
			// exactly equal to EffectValue counts as out of range.
			float num3 = Mathf.Abs(target.FrontPosX - owner.FrontPosX) / 80f;
			string text3;
			if (num3 < function.EffectValue)
			{
				text3 = function.inRange;
			}
			else
			{
				text3 = function.outRange;
			}
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				if (!function.isOwner)
				{
					PassiveSkillHandler.InvokeOtherAddstate(text3, target, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
				else
				{
					PassiveSkillHandler.InvokeOtherAddstate(text3, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
				}
			}
			else
			{
				List<BattleUnit> targets46 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator46 = targets46.GetEnumerator())
				{
					while (enumerator46.MoveNext())
					{
						BattleUnit target31 = enumerator46.Current;
						if (!function.isOwner)
						{
							PassiveSkillHandler.InvokeOtherAddstate(text3, target31, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
						else
						{
							PassiveSkillHandler.InvokeOtherAddstate(text3, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.RangeTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID42 = function.keyId + function.label;
				RangeTimer rangeTimer = new RangeTimer(function.EffectValue, function.Duration, stuniqueID42);
				rangeTimer.bufficon = function.Bufficon;
				rangeTimer.bufftype = function.bufftype;
				rangeTimer.isResistable = function.isResistable;
				rangeTimer.isAntiResist = function.isAntiResist;
				// isStackable is copied only on the single-target path.
				rangeTimer.isStackable = function.isStackable;
				if (function.Vfx != null)
				{
					rangeTimer.vfx = function.Vfx;
				}
				// The range threshold is EffectValue itself, and the buff also receives the same
				// value as its effect ratio.
				rangeTimer.range = function.EffectValue;
				rangeTimer.inRange = function.inRange;
				rangeTimer.outRange = function.outRange;
				target.BuffManager.ApplyNewBuff(rangeTimer, false);
			}
			else
			{
				List<BattleUnit> targets47 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator47 = targets47.GetEnumerator())
				{
					while (enumerator47.MoveNext())
					{
						BattleUnit target32 = enumerator47.Current;
						string stuniqueID43 = function.keyId + function.label;
						RangeTimer rangeTimer2 = new RangeTimer(function.EffectValue, function.Duration, stuniqueID43);
						rangeTimer2.bufficon = function.Bufficon;
						rangeTimer2.bufftype = function.bufftype;
						rangeTimer2.isResistable = function.isResistable;
						rangeTimer2.isAntiResist = function.isAntiResist;
						if (function.Vfx != null)
						{
							rangeTimer2.vfx = function.Vfx;
						}
						rangeTimer2.range = function.EffectValue;
						rangeTimer2.inRange = function.inRange;
						rangeTimer2.outRange = function.outRange;
						target32.BuffManager.ApplyNewBuff(rangeTimer2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.IGNORE_DEF:
		case PassiveSkillID.IGNORE_RST:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID44 = function.keyId + function.label;
				IgnoreDebuff ignoreDebuff = new IgnoreDebuff(function.EffectValue, function.Duration, stuniqueID44);
				ignoreDebuff.bufficon = function.Bufficon;
				ignoreDebuff.bufftype = function.bufftype;
				ignoreDebuff.isResistable = function.isResistable;
				ignoreDebuff.isAntiResist = function.isAntiResist;
				// On the single-target path, the ignore amount is scaled by the chosen base stat.
				// For example, a ratio of 0.2 with a stat of 300 gives 60.
				ignoreDebuff.effectRatio = ignoreDebuff.effectRatio * PassiveSkillHandler.GetBaseStat(owner, target, function.valueTarget, function.isOwner);
				if (function.Vfx != null)
				{
					ignoreDebuff.vfx = function.Vfx;
				}
				if (function.Id == PassiveSkillID.IGNORE_DEF)
				{
					// IGNORE_DEF targets defence. Every other kind that reaches this branch
					// targets resistance.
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
				List<BattleUnit> targets48 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator48 = targets48.GetEnumerator())
				{
					while (enumerator48.MoveNext())
					{
						BattleUnit target33 = enumerator48.Current;
						string stuniqueID45 = function.keyId + function.label;
						IgnoreDebuff ignoreDebuff2 = new IgnoreDebuff(function.EffectValue, function.Duration, stuniqueID45);
						ignoreDebuff2.bufficon = function.Bufficon;
						ignoreDebuff2.bufftype = function.bufftype;
						ignoreDebuff2.isResistable = function.isResistable;
						ignoreDebuff2.isAntiResist = function.isAntiResist;
						if (function.Vfx != null)
						{
							ignoreDebuff2.vfx = function.Vfx;
						}
						if (function.Id == PassiveSkillID.IGNORE_DEF)
						{
							ignoreDebuff2.valueTarget = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def;
						}
						else
						{
							ignoreDebuff2.valueTarget = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst;
						}
						target33.BuffManager.ApplyNewBuff(ignoreDebuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.CriticalTimer:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID46 = function.keyId + function.label;
				CriticalTimer criticalTimer = new CriticalTimer(function.EffectValue, function.Duration, stuniqueID46);
				criticalTimer.bufficon = function.Bufficon;
				criticalTimer.bufftype = function.bufftype;
				criticalTimer.isResistable = function.isResistable;
				criticalTimer.isAntiResist = function.isAntiResist;
				if (function.Vfx != null)
				{
					criticalTimer.vfx = function.Vfx;
				}
				criticalTimer.stringValue = function.StringValue;
				// The critical timer keeps both skill keys, one for each outcome of a crit check,
				// and chooses between them when a later check happens.
				criticalTimer.elseStringValue = function.ElseStringValue;
				criticalTimer.delayTime = function.delayTime;
				target.BuffManager.ApplyNewBuff(criticalTimer, false);
			}
			else
			{
				List<BattleUnit> targets49 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator49 = targets49.GetEnumerator())
				{
					while (enumerator49.MoveNext())
					{
						BattleUnit target34 = enumerator49.Current;
						string stuniqueID47 = function.keyId + function.label;
						CriticalTimer criticalTimer2 = new CriticalTimer(function.EffectValue, function.Duration, stuniqueID47);
						criticalTimer2.bufficon = function.Bufficon;
						criticalTimer2.bufftype = function.bufftype;
						criticalTimer2.isResistable = function.isResistable;
						criticalTimer2.isAntiResist = function.isAntiResist;
						if (function.Vfx != null)
						{
							criticalTimer2.vfx = function.Vfx;
						}
						criticalTimer2.stringValue = function.StringValue;
						criticalTimer2.elseStringValue = function.ElseStringValue;
						criticalTimer2.delayTime = function.delayTime;
						target34.BuffManager.ApplyNewBuff(criticalTimer2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.HP_EXTEND:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				string stuniqueID48 = function.keyId + function.label;
				HPExtnedBuff hpextnedBuff = new HPExtnedBuff(function.EffectValue, function.Duration, stuniqueID48);
				// The HP extension is scaled by the base stat. isOwner chooses whose stat is used.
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
				List<BattleUnit> targets50 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator50 = targets50.GetEnumerator())
				{
					while (enumerator50.MoveNext())
					{
						BattleUnit battleUnit17 = enumerator50.Current;
						string stuniqueID49 = function.keyId + function.label;
						HPExtnedBuff hpextnedBuff2 = new HPExtnedBuff(function.EffectValue, function.Duration, stuniqueID49);
						hpextnedBuff2.baseStat = PassiveSkillHandler.GetBaseStat(owner, battleUnit17, function.valueTarget, function.isOwner);
						if (function.Vfx != null)
						{
							hpextnedBuff2.vfx = function.Vfx;
						}
						hpextnedBuff2.bufficon = function.Bufficon;
						hpextnedBuff2.bufftype = function.bufftype;
						hpextnedBuff2.isResistable = function.isResistable;
						hpextnedBuff2.isAntiResist = function.isAntiResist;
						hpextnedBuff2.isStackable = function.isStackable;
						battleUnit17.BuffManager.ApplyNewBuff(hpextnedBuff2, false);
					}
				}
			}
			break;
		}
		case PassiveSkillID.Force_Kill:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// ForceKill bypasses damage entirely. No resistance or barrier applies here.
				target.ForceKill();
			}
			else
			{
				List<BattleUnit> targets51 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator51 = targets51.GetEnumerator())
				{
					while (enumerator51.MoveNext())
					{
						BattleUnit battleUnit18 = enumerator51.Current;
						battleUnit18.ForceKill();
					}
				}
			}
			break;
		}
		case PassiveSkillID.ForceRemoveBuffs:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// Matching buffs are ended by zeroing their remaining time and marking them DEAD.
				// BuffManager is expected to remove them on its next update rather than
				// immediately.
				List<BaseBuff> buffsWithHash = target.BuffManager.GetBuffsWithHash(function.checkHashcode);
				if (buffsWithHash.Count > 0)
				{
					foreach (BaseBuff baseBuff7 in buffsWithHash)
					{
						baseBuff7.leftActiveDurationSec = 0f;
						baseBuff7.currentState = BaseBuff.State.DEAD;
					}
				}
			}
			else
			{
				List<BattleUnit> targets52 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator52 = targets52.GetEnumerator())
				{
					while (enumerator52.MoveNext())
					{
						BattleUnit target35 = enumerator52.Current;
						List<BaseBuff> buffsWithHash2 = target35.BuffManager.GetBuffsWithHash(function.checkHashcode);
						if (buffsWithHash2.Count > 0)
						{
							foreach (BaseBuff baseBuff8 in buffsWithHash2)
							{
								baseBuff8.leftActiveDurationSec = 0f;
								baseBuff8.currentState = BaseBuff.State.DEAD;
							}
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.Pull:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				// Units without a MoveManager cannot be displaced and are skipped. isAntiResist is
				// passed along so the move handler can ignore resistance to knockback.
				if (target.MoveManager != null)
				{
					target.MoveManager.HandlePulled(function.EffectValue, function.isAntiResist);
				}
			}
			else
			{
				List<BattleUnit> targets53 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator53 = targets53.GetEnumerator())
				{
					while (enumerator53.MoveNext())
					{
						BattleUnit target36 = enumerator53.Current;
						if (target36.MoveManager != null)
						{
							target36.MoveManager.HandlePulled(function.EffectValue, function.isAntiResist);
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
				List<BattleUnit> targets54 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator54 = targets54.GetEnumerator())
				{
					while (enumerator54.MoveNext())
					{
						BattleUnit target37 = enumerator54.Current;
						if (target37.MoveManager != null)
						{
							target37.MoveManager.HandlePushed(function.EffectValue, function.isAntiResist);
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
				List<BattleUnit> targets55 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator55 = targets55.GetEnumerator())
				{
					while (enumerator55.MoveNext())
					{
						BattleUnit target38 = enumerator55.Current;
						if (target38.MoveManager != null)
						{
							target38.MoveManager.HandleFlying(function.EffectValue, function.isAntiResist);
						}
					}
				}
			}
			break;
		}
		case PassiveSkillID.ModifyDuration:
		{
			if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.TARGET)
			{
				List<BaseBuff> buffsWithHash3 = target.BuffManager.GetBuffsWithHash(function.checkHashcode);
				if (buffsWithHash3.Count > 0)
				{
					foreach (BaseBuff baseBuff9 in buffsWithHash3)
					{
						// Only buffs with time left are changed, so expired buffs and buffs at
						// zero or below are not revived. A negative EffectValue shortens
						// durations.
						if (baseBuff9.leftActiveDurationSec > 0f)
						{
							// For example, 4 seconds left plus an EffectValue of 2 gives 6
							// seconds.
							baseBuff9.leftActiveDurationSec += function.EffectValue;
						}
					}
				}
			}
			else
			{
				List<BattleUnit> targets56 = PassiveSkillHandler.GetTargets(owner, function.effectTarget, null);
				using (List<BattleUnit>.Enumerator enumerator56 = targets56.GetEnumerator())
				{
					while (enumerator56.MoveNext())
					{
						BattleUnit target39 = enumerator56.Current;
						List<BaseBuff> buffsWithHash4 = target39.BuffManager.GetBuffsWithHash(function.checkHashcode);
						if (buffsWithHash4.Count > 0)
						{
							foreach (BaseBuff baseBuff10 in buffsWithHash4)
							{
								if (baseBuff10.leftActiveDurationSec > 0f)
								{
									baseBuff10.leftActiveDurationSec += function.EffectValue;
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

/*
 * Runs one passive skill effect in battle. HandleOnFirePassive clones the function definition,
 * applies the weapon-exclusive rewrite, rolls prob, enforces the per-unit cooldown and counts
 * practice activations. It then resolves targets through GetTargets, and a switch on function.Id
 * builds the matching buff, spawns blocks, changes SP, summons, or starts another addstate. Most
 * branches apply one new buff per live target through that target's BuffManager, passing the
 * owner's motion speed. Chained effects are named by StringValue or ElseStringValue and started
 * through InvokeOtherAddstate with the same level.
 */
using UnityEngine;

public static partial class PassiveSkillHandler {

    /// <summary>
    /// Entry point for one passive effect. It is called with the definition of the effect that
    /// fired, the unit that owns it and the skill level. When isWR is true, every buff it creates
    /// is also added to BattleWorldManager.Shared.addbuffs. A null function returns at once, and so
    /// does a null or dead owner.
    /// </summary>
    public static void HandleOnFirePassive(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function, BattleUnit owner, int level = 1, bool isWR = false)
    {
        // function must be checked before the Clone below, which is called on it. A null
        // definition skips every later gate, including the cooldown and the practice meter.
        if (function == null) {
            return;
        }
        // Only the owner's life is checked here. Most branches check each target again before
        // using it.
        if (owner == null || ! owner.IsAlive) {
            return;
        }

        // Everything after this line works on a clone. UpdateWeaponExclusive and the summon, timer
        // and skill-swap branches read from this copy, so any change made per call never reaches
        // the shared definition.
        function = function.Clone();

        // The weapon-exclusive rewrite runs before the chance roll. That way the roll and every
        // later step see the adjusted values.
        if ( !string.IsNullOrEmpty(owner.unitDefinition.weaponExclusiveKey) ) {
            // The key comes from the owner's unit definition, so only owners with an exclusive
            // weapon get the rewrite. A null or empty key leaves the clone as it was.
            UpdateWeaponExclusive(owner.unitDefinition.weaponExclusiveKey, function);
        }

        // Random.Range over floats includes both ends. A prob of 1 therefore always passes. A prob
        // of 0 passes only when the roll is exactly 0. Example: with prob 0.3 and a roll of 0.45,
        // the passive is skipped.
        if ( function.prob < Random.Range(0.0f, 1.0f) ) {
            return;    
        }


        // This is the per-unit cooldown gate. It is skipped when limit_time is 0 or below. The key
        // is keyId plus Id, so two functions that share keyId but have different Ids get separate
        // cooldowns.
        if (function.limit_time > 0) {
            switch (function.Id) {
                // The timer, count and buff-check kinds are never put on cooldown here. They can
                // re-enter on every call even when limit_time is set.
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.TIMER:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.TIMER_ONCE:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CHECK_BUFF:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.COUNT:
                    break;
                default:
                    // The cooldown starts only on the first call. A call that arrives while the
                    // key is still live returns before any targets are picked. The cooldown is
                    // also recorded before the targets are known, so a fire that finds no targets
                    // still uses it up.
                    if ( !owner.BuffManager.IsLimitTime(function.keyId+function.Id) ) {
                        // The key joins keyId with the Id enum's name, because C# turns an enum
                        // into its name in string concatenation. Example: keyId "S01" with Id
                        // AtkDmg gives the key "S01AtkDmg", and limit_time is passed with it
                        // unchanged.
                        owner.BuffManager.AddLimitTime(function.keyId+function.Id, function.limit_time);
                    } else {
                        return;
                    }
                    break;
            }
        }

        // In practice scenes only, this counts an activation for the DPS meter. Pure check and
        // timer kinds are left out, so a chain of checks counts only the effects it finally
        // applies.
        if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Practice) {
			switch(function.Id){
                // count, crit, gender 체크
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.COUNT:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CriticalCheck:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.GenderCheck:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.TIMER:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.TIMER_ONCE:
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CHECK_BUFF:
                    break;
                default:
                    // ActivateSkill is given only the owner's character name, so activations of
                    // different passives on one character are not told apart here.
                    DPSMeters.Shared.ActivateSkill(owner.CharacterDefinition.name);
                    break;
            }
        }

        // A null target list ends the call. An empty list does not end it. Every per-target branch
        // then does nothing, but the branches that ignore targets (BlockGen, ChangeWorldRule,
        // SisChange, UnlockGuardian, RPManipulate, AURA) still run.
        var targets = GetTargets(owner, function.Target);
        // GetTargets receives function.Target, so the definition decides which units are picked,
        // and every case below sees this same list.
        if (targets == null) {
            return;        
        }
        

        // Each case reads only the fields its effect needs from the cloned function. An Id without
        // a case falls out of the switch and does nothing. By then the chance roll, the cooldown
        // and the practice count have already been spent.
        switch (function.Id) {
            /// ---------------------------------------------------
            /// 미분류 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AtkDmg:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AtkSpd:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.PENETRATE_DEF:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.PENETRATE_RST:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CRIT_PROB:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CRIT_DMG:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.VAMP:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Def:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Rst:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistKnockBack:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistDebuff:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistStun:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.InterruptBuff:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.HealAmount:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Resilience:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Dodge:
			case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.HitRate:
			case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.MotionSpeed:
                // Plain stat buffs. This branch alone has no null or alive check on each target,
                // so it relies on GetTargets returning live units.
                foreach (var target in targets) {
                    // The buff id is keyId plus label. Whether a new buff stacks with or replaces
                    // an old one depends on this id and on isStackable.
                    var stat = new StatBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    // GetBaseStat gets owner, target and valueTarget, and isOwner is passed
                    // through unchanged. The result is used only when the buff turns out to be
                    // flat below.
                    var baseStat = GetBaseStat(owner, target, function.valueTarget, function.isOwner);
                    // vfxnode is copied only when Vfx is set. Without Vfx, both keep the buff's
                    // defaults. Most branches below follow the same pattern.
                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    // These fields copy the definition's display and rule settings. This buff type
                    // takes active_time as activeCount, where most other buff types in this
                    // handler use an activeTime field.
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isAntiResist = function.isAntiResist;
                    stat.isStackable = function.isStackable;
                    stat.stringValue = function.StringValue;
                    stat.activeCount = function.active_time;
                    stat.hashcode = function.hashcode;

					// A ratio buff keeps EffectValue as a fraction that the buff applies later. A
					// flat buff is fixed now from the base stat. Example: an EffectValue of 0.1
					// against a base stat of 500 gives a flat 50.
					var ret = SetIsRatio(stat, function);
                    // SetIsRatio gets both the buff and the function, and its result alone decides
                    // which form the buff takes.
                    if( ret )
                    {
                        stat.isRatioBuff = true;
                    }
                    else
                    {
                        stat.isRatioBuff = false;
                        stat.effectRatio = stat.effectRatio * baseStat;
                    }

                    // The second argument is false, so this branch uses ApplyNewBuff without the
                    // owner's motion-speed scaling that most other branches pass in.
                    target.BuffManager.ApplyNewBuff( stat, false );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 데미지 조절
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulate:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateNormal:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateMagic:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateValue:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateNeutral:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateHero:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    var manipulate = new DamageManipulateBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    // When valueTarget is NONE, effectRatio stays at whatever the constructor set
                    // from EffectValue. Any other value scales EffectValue by the base stat at the
                    // moment of casting.
                    if( function.valueTarget != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.UNKNOWN )
                    {
                        // Example: a base stat of 1200 and an EffectValue of 0.05 give an
                        // effectRatio of 60, fixed at this moment.
                        manipulate.effectRatio = GetBaseStat(owner, target, function.valueTarget, function.isOwner) * function.EffectValue;
                    }
                    if ( function.Vfx != null ) {
                        manipulate.vfx = function.Vfx;
                        manipulate.vfxnode = function.vfxnode;
                    }

                    manipulate.bufficon = function.Bufficon;
                    manipulate.bufftype = function.bufftype;

                    // Besides the usual flags, this buff takes active_time as activeTime and
                    // copies delayTime, which the plain stat branch does not do.
                    manipulate.activeTime = function.active_time;
                    manipulate.isResistable = function.isResistable;
                    manipulate.isAntiResist = function.isAntiResist;
                    manipulate.isStackable = function.isStackable;
                    manipulate.isIgnoreTimescale = function.isIgnoreTimeScale;
                    manipulate.delayTime = function.delayTime;
                    manipulate.stringValue = function.StringValue;
                    // Only one field is set per variant. The generic DmgManipulate leaves dmgtype
                    // and jobtype at their defaults.
                    switch (function.Id) {
                        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateValue:
                            manipulate.isValue = true;
                            break;
                        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateNormal:
                            manipulate.dmgtype = DamageType.NORMAL;
                            break;
                        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateMagic:
                            manipulate.dmgtype = DamageType.MAGIC;
                            break;
                        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateNeutral:
                            manipulate.dmgtype = DamageType.TRUEONLY;
                            break;
                        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgManipulateHero:
                            manipulate.jobtype = UnitJobType.Hero;
                            break;
                    }

                    // The owner's GetSaftyMotionSpeed is passed with the buff, so the caster's
                    // speed, not the receiver's, goes with it. Most branches below apply their
                    // buffs this way.
                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( manipulate, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(manipulate);
                    }
                }
                break;


            /// ---------------------------------------------------
            /// 지속적 HP 조절 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.HP:
                // HP over time. Resilience and crit power are captured now, so later stat changes
                // on either unit do not affect ticks already queued.
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // Unlike DmgNormal and DmgMagic, this one sets no ownerCritRate. It leaves the
                    // default.
                    var hp = new HPBuff( function.EffectValue, function.Duration, function.keyId + function.label ) { 
                        userId = owner.UniqueID,
                        enemyResilience = target.Resilience,
                        ownerCritPower = owner.CriticalPower,
                    };

                    // The base stat is sampled once, when the buff is applied. It is not read
                    // again on each tick.
                    hp.baseStat = GetBaseStat(owner, target, function.valueTarget, function.isOwner);
                    if (function.Vfx != null) {
                        hp.vfx = function.Vfx;
                        hp.vfxnode = function.vfxnode;
                    }

                    hp.bufficon = function.Bufficon;
                    hp.bufftype = function.bufftype;

                    hp.isResistable = function.isResistable;
                    // tickdelta and the two bounds come straight from the definition. Unlike
                    // DmgNormal and DmgMagic, this HP buff copies no hashcode, so it keeps
                    // HPBuff's default.
                    hp.tickdelta = function.tickDelta;
                    // valueGreater is copied into valueMax and valueLess into valueMin.
                    hp.valueMax  = function.valueGreater;
                    hp.valueMin  = function.valueLess;
                    hp.isAntiResist = function.isAntiResist;
                    hp.isStackable = function.isStackable;
                    hp.isIgnoreTimescale = function.isIgnoreTimeScale;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( hp, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(hp);
                    }
                }
                break;

            /// 지속적 HP 조절 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgNormal:
                // This is damage over time of the normal type. It carries the owner's crit rate
                // and normal penetration taken at cast time.
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // Besides what the HP branch captures, DmgNormal also captures ownerCritRate
                    // from the owner at cast time.
                    var hp = new HPBuff( function.EffectValue, function.Duration, function.keyId + function.label ) { 
                        userId = owner.UniqueID,
                        ownerCritRate = owner.CriticalRate,
                        enemyResilience = target.Resilience,
                        ownerCritPower = owner.CriticalPower,
                    };

                    hp.baseStat = GetBaseStat(owner, target, function.valueTarget, function.isOwner);
                    if (function.Vfx != null) {
                        hp.vfx = function.Vfx;
                        hp.vfxnode = function.vfxnode;
                    }

                    hp.bufficon = function.Bufficon;
                    hp.bufftype = function.bufftype;

                    hp.isResistable = function.isResistable;
                    hp.tickdelta = function.tickDelta;
                    hp.valueMax  = function.valueGreater;
                    hp.valueMin  = function.valueLess;
                    hp.isAntiResist = function.isAntiResist;
                    hp.isStackable = function.isStackable;
                    hp.isIgnoreTimescale = function.isIgnoreTimeScale;
                    // hashcode is copied from the definition. This gives the hash-based lookups in
                    // ForceRemoveBuffs and ModifyDuration a value to match against this damage
                    // buff.
                    hp.hashcode   = function.hashcode;

                    hp.dmgType = DamageType.NORMAL;
                    // The damage type is fixed to normal, and penetration is read from the owner
                    // at cast time.
                    hp.penetration = owner.NormalPenetrate;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( hp, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(hp);
                    }
                }
                break;


            /// 지속적 HP 조절 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DmgMagic:
                // This is the same as DmgNormal, but it uses the magic damage type and magic
                // penetration.
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    var hp = new HPBuff( function.EffectValue, function.Duration, function.keyId + function.label ) { 
                        userId = owner.UniqueID,
                        ownerCritRate = owner.CriticalRate,
                        enemyResilience = target.Resilience,
                        ownerCritPower = owner.CriticalPower,
                    };

                    hp.baseStat = GetBaseStat(owner, target, function.valueTarget, function.isOwner);
                    if (function.Vfx != null) {
                        hp.vfx = function.Vfx;
                        hp.vfxnode = function.vfxnode;
                    }

                    hp.bufficon = function.Bufficon;
                    hp.bufftype = function.bufftype;
                    
                    hp.isResistable = function.isResistable;
                    hp.tickdelta = function.tickDelta;
                    hp.valueMax  = function.valueGreater;
                    hp.valueMin  = function.valueLess;
                    hp.isAntiResist = function.isAntiResist;
                    hp.isStackable = function.isStackable;
                    hp.isIgnoreTimescale = function.isIgnoreTimeScale;
                    hp.hashcode   = function.hashcode;

                    hp.dmgType = DamageType.MAGIC;
                    // The magic type and MagicPenetrate replace the normal pair used by DmgNormal.
                    // Every other field matches that branch.
                    hp.penetration = owner.MagicPenetrate;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( hp, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(hp);
                    }
                }
                break;


            /// ---------------------------------------------------
            /// 기교의 블록 생성 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.BlockGen:
                // In RPvP, an owner listed among the enemies makes no blocks, so the enemy side
                // never adds to the local block queue.
                if ( BattleWorldManager.CurrentSceneType == SceneType.RPvP && System.Array.IndexOf(RPvPContext.Shared.GetEnemies(), owner) != -1 ) {
                    break;
                }

                // BlockGen ignores the targets from GetTargets. It uses function.Target only to
                // pick how many blocks to spawn and for which unit. Any Target other than ALLY,
                // ONESELF or LEADER spawns nothing.
                if (function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY) {
                    // EffectValue is a float used as a loop bound. Example: 2.5 spawns 3 blocks (i
                    // = 0, 1, 2). A value of 0 or below spawns none.
                    for (int i = 0 ; i < function.EffectValue ; i ++) {
                        // The int overload of Random.Range excludes its upper bound, so r is 0 or
                        // 1.
                        var r = Random.Range(0, 2);
                        // Units owned by the bot take blocks from the bot manager. Everyone else
                        // uses the player manager.
                        if( BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(owner) ) {
                            // In the ALLY path the second Spawn argument is the 0 or 1 roll.
                            // ONESELF and LEADER pass owner.UnitID or leaderNum in the same place.
                            BotActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, r);
                        } else {
                            ActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, r);
                        }
                    }
                }
                else if (function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ONESELF ) {
                    // A ONESELF target spawns exactly one block for the owner's UnitID, whatever
                    // EffectValue is.
                    if( BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(owner) ) {
                        // ONESELF passes owner.UnitID, so the single block is tied to the owner's
                        // own unit.
                        BotActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, owner.UnitID);
                    } else {
                        ActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, owner.UnitID);
                    }
                }
                else if (function.Target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.LEADER) {
                    // LEADER uses the same float loop bound as ALLY, so 2.5 again gives three
                    // blocks. Each block is for the leaderNum of whichever manager owns the unit.
                    for (int i = 0 ; i < function.EffectValue ; i ++) {
                        if( BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(owner) ) {
                            BotActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, BotActionBlockManager.Shared.leaderNum);
                        } else {
                            ActionBlockManager.Shared.Spawn(ActionBlockType.HERO_SKILL, ActionBlockManager.Shared.leaderNum);
                        }
                    }
                }
                break;


            /// ---------------------------------------------------
            /// 스턴 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Stun:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // The stun's time left starts at its full Duration. Besides Duration, only
                    // bufftype and isAntiResist come from the definition; icon, vfx and resist
                    // settings are not copied.
                    var stun = new StunDebuff() { 
                        stunDurationSec = function.Duration,
                        isAntiResist = function.isAntiResist,
                        leftActiveDurationSec = function.Duration,
                    };
                    stun.bufftype = function.bufftype;
                    // This uses ApplyNewBuff with false as its second argument, not the
                    // _WithUnitAttackSpeed form.
                    target.BuffManager.ApplyNewBuff( stun, false );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stun);
                    }
                }

                break;

            /// ---------------------------------------------------
            /// SP 현재값 기준 조절 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SPManipulateIndp:
                // In PVP and RPvP the SP change is scaled by damage_revise.
                float manip_val = function.EffectValue;
                if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP) {
                    // Example: EffectValue 0.2 and damage_revise 0.5 give a manip_val of 0.1 in
                    // PVP or RPvP, and in other scenes it stays 0.2. The scene is read from
                    // GlobalSceneManager here, while BlockGen reads
                    // BattleWorldManager.CurrentSceneType.
                    manip_val = manip_val * BattleSettingData.Shared.damage_revise;
                }
                // Units with an SpManager change Sp directly. Units without one change ChargedSP
                // only when their ActionManager is exactly a BattleActionSequentialPatternRunner
                // and not a subclass. Any other unit is left unchanged.
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // The amount is GetBaseStat times manip_val, with true passed where other
                    // branches pass isOwner. Example: a base stat of 200 and a manip_val of 0.1
                    // add 20 SP. A negative EffectValue lowers SP by the same rule.
                    if(target.SpManager != null)
                        target.SpManager.Sp += GetBaseStat(owner, target, function.valueTarget, true) * manip_val;
                    else if(target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner) )
                    {
                        var manager = target.ActionManager as BattleActionSequentialPatternRunner;
                        // The exact-type test above means the cast always succeeds here, so the
                        // null check is a second guard.
                        if( manager != null )
                            manager.ChargedSP += GetBaseStat(owner, target, function.valueTarget, true) * manip_val;
                    }
                }
            break;

            /// ---------------------------------------------------
            /// SP 현재값 기준 조절 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SPManipulateLink:
                // Unlike SPManipulateIndp, this one also multiplies by the skill level and has no
                // PVP revise. Example: a base stat of 100, an EffectValue of 0.01 and level 3 give
                // +3 SP.
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // With the default level of 1, the amount is simply the base stat times
                    // EffectValue.
                    if(target.SpManager != null)
                        target.SpManager.Sp += GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * level;
                    else if(target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner) )
                    {
                        var manager = target.ActionManager as BattleActionSequentialPatternRunner;
                        if( manager != null )
                            manager.ChargedSP += GetBaseStat(owner, target, function.valueTarget, true) * function.EffectValue * level;
                    }
                }
            break;

            /// ---------------------------------------------------
            /// 스킬별 발동 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CHECK_BUFF:
                // This looks up a timer on the target by checkHashcode. If it is present, the
                // StringValue addstate runs and one use is spent. If not, ElseStringValue runs.
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;
                    // GetTimer looks the timer up on the target by checkHashcode. In this branch,
                    // the timer's activeTime works as a use counter.
                    var checker = target.BuffManager.GetTimer(function.checkHashcode);
                    // The count is lowered first, then the addstate runs, and only then is removal
                    // checked, so the timer is still on the target while the addstate runs.
                    // Example: activeTime 2 becomes 1 and the timer stays. On the next hit, 1
                    // becomes 0 and the timer is removed after its addstate.
                    if ( checker != null ) {
                        // An activeTime of -1 means unlimited uses, so it is never decreased.
                        if ( checker.activeTime != -1 ) {  checker.activeTime --; }
                        // isOwner sends the addstate to the owner rather than to the checked
                        // target. The check itself is still read from the target.
                        if (!function.isOwner) {
                            InvokeOtherAddstate(function.StringValue, target, null, level);
                        } else {
                            InvokeOtherAddstate(function.StringValue, owner, null, level);
                        }

                     
                            // The timer is removed only when its count reaches exactly 0. An
                            // unlimited timer, whose count stays at -1, is never removed here.
                            if ( checker.activeTime == 0) { target.BuffManager.RemoveBuff(checker.uniqueID); }

                    } else {

                        // ElseStringValue follows the same owner-or-target choice as the hit case,
                        // so isOwner decides who receives either outcome.
                        if (!function.isOwner) {
                            InvokeOtherAddstate(function.ElseStringValue, target, null, level);
                        } else {
                            InvokeOtherAddstate(function.ElseStringValue, owner, null, level);
                        }
                        
                    }
                }
                break;
            // Compares one stat from GetBaseStat against the two bounds, then runs StringValue on
            // a match and ElseStringValue otherwise. With both bounds at -1 nothing can match, so
            // ElseStringValue always runs. Example: valueLess 10 and a stat of exactly 10 match,
            // because both tests include equality.
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CheckStat:
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;
                    // isOwner is used twice here. It goes to GetBaseStat, and it also picks who
                    // receives the addstate below.
                    var stat = GetBaseStat(owner, target, function.valueTarget, function.isOwner);
                    bool isMatch = false;

                    // Each bound is ignored when it is -1. The greater-or-equal test wins when
                    // both bounds are set. Example: with valueGreater 50, valueLess 10 and a stat
                    // of 60, the result is a match.
                    if ( function.valueGreater != -1 && stat >= function.valueGreater ) {
                        isMatch = true;
                    } else if (function.valueLess != -1 && stat <= function.valueLess ) {
                        isMatch = true;
                    }

                    if ( isMatch ) {
                        if (!function.isOwner) {
                            InvokeOtherAddstate(function.StringValue, target, null, level);
                        } else {
                            InvokeOtherAddstate(function.StringValue, owner, null, level);
                        }
                              
                    } else {
                       if (!function.isOwner) {
                            InvokeOtherAddstate(function.ElseStringValue, target, null, level);
                        } else {
                            InvokeOtherAddstate(function.ElseStringValue, owner, null, level);
                        }

                    }
                }
                break;


            /// ---------------------------------------------------
            /// 조건 스킬 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.BuffChecker:
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;

                    // Only the first matching buff triggers the StringValue addstate. An empty
                    // buff list, or one with no buff that counts as a buff, runs ElseStringValue
                    // once.
                    var buffs = target.BuffManager.GetBuffs();
                        // An empty buff list skips the scan and goes straight to ElseStringValue,
                        // just as a list with no buff marked IsBuff does.
                        if ( buffs.Count > 0 ) {
                            bool isMatched = false;
                            foreach ( BaseBuff buff in buffs ) {
                                if ( buff.IsBuff ) {
                                      if (!function.isOwner) {
                                        InvokeOtherAddstate(function.StringValue, target, null, level);
                                    } else {
                                        InvokeOtherAddstate(function.StringValue, owner, null, level);
                                    }
                                    isMatched = true;
                                    break;
                                }
                            }

                            if ( ! isMatched ) {
                           if (!function.isOwner) {
                                        InvokeOtherAddstate(function.ElseStringValue, target, null, level);
                                    } else {
                                        InvokeOtherAddstate(function.ElseStringValue, owner, null, level);
                                    }
                            }
                        } else {
                           if (!function.isOwner) {
                                        InvokeOtherAddstate(function.ElseStringValue, target, null, level);
                                    } else {
                                        InvokeOtherAddstate(function.ElseStringValue, owner, null, level);
                                    }
                        
                    }
                }
                break;



            /// ---------------------------------------------------
            /// 조건 디버프 스킬 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DebuffChecker:
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;

                    // This mirrors BuffChecker, but the test is IsDebuff.
                    var buffs = target.BuffManager.GetBuffs();
                        if ( buffs.Count > 0 ) {
                            bool isMatched = false;
                            foreach ( BaseBuff buff in buffs ) {
                                // Example: a target holding three debuffs runs StringValue once,
                                // at the first one found, and the rest of its list is not read.
                                if ( buff.IsDebuff ) {
                                    if (!function.isOwner) {
                                        InvokeOtherAddstate(function.StringValue, target, null, level);
                                    } else {
                                        InvokeOtherAddstate(function.StringValue, owner, null, level);
                                    }
                                    isMatched = true;
                                    break;
                                }
                            }

                            if ( ! isMatched ) {
                                if (!function.isOwner) {
                                        InvokeOtherAddstate(function.ElseStringValue, target, null, level);
                                    } else {
                                        InvokeOtherAddstate(function.ElseStringValue, owner, null, level);
                                    }
                            }
                        } else {
                           if (!function.isOwner) {
                                        InvokeOtherAddstate(function.ElseStringValue, target, null, level);
                                    } else {
                                        InvokeOtherAddstate(function.ElseStringValue, owner, null, level);
                                    }
                        
                    }
                }
                break;


            /// ---------------------------------------------------
            ///  Sp 항 조건 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SPCheckOver:
                // EffectValue is an absolute SP threshold here, not scaled by level or by a base
                // stat. Example: EffectValue 50 with Sp at 50 passes, because the test includes
                // equality.
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;

                    if(target.SpManager != null)
                    {
                        // The addstate fires only when the threshold is met. There is no else
                        // branch, so a miss does nothing.
                        if ( target.SpManager.Sp >= function.EffectValue ) 
                        {
                            if (!function.isOwner) {
                                InvokeOtherAddstate(function.StringValue, target, null, level);
                            } else {
                                InvokeOtherAddstate(function.StringValue, owner, null, level);
                            }
                        }
                    }
                    else if(target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner) )
                    {
                        // Units without an SpManager are tested through ChargedSP. A unit that has
                        // neither gets no addstate in this branch.
                        var manager = target.ActionManager as BattleActionSequentialPatternRunner;
                        if( manager != null && manager.ChargedSP >= function.EffectValue )
                        {
                            if (!function.isOwner) {
                                InvokeOtherAddstate(function.StringValue, target, null, level);
                            } else {
                                InvokeOtherAddstate(function.StringValue, owner, null, level);
                            }
                        }
                    }                        
                }
                break;


            /// ---------------------------------------------------
            ///  Sp 항 조건 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SPCheckBelow:
                // Same shape as SPCheckOver, but the test passes when SP is at or below
                // EffectValue. Example: EffectValue 30 and ChargedSP 10 run StringValue.
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;

                    if(target.SpManager != null)
                    {
                        if ( target.SpManager.Sp <= function.EffectValue ) 
                        {
                            if (!function.isOwner) {
                                InvokeOtherAddstate(function.StringValue, target, null, level);
                            } else {
                                InvokeOtherAddstate(function.StringValue, owner, null, level);
                            }
                        }
                    }
                    else if(target.ActionManager.GetType() == typeof(BattleActionSequentialPatternRunner) )
                    {
                        var manager = target.ActionManager as BattleActionSequentialPatternRunner;
                        if( manager != null && manager.ChargedSP <= function.EffectValue )
                        {
                            if (!function.isOwner) {
                                InvokeOtherAddstate(function.StringValue, target, null, level);
                            } else {
                                InvokeOtherAddstate(function.StringValue, owner, null, level);
                            }
                        }
                    }
                    else if (target.SpManager == null)
                    {
                        // This is reached only when SpManager is null and ActionManager is not
                        // exactly BattleActionSequentialPatternRunner. Such units always count as
                        // below and run StringValue.
                        if (!function.isOwner) {
                            InvokeOtherAddstate(function.StringValue, target, null, level);
                        } else {
                            InvokeOtherAddstate(function.StringValue, owner, null, level);
                        }
                    }
                }
                break;

            /// ---------------------------------------------------
            ///  타이머 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.TIMER:
                // A general timer buff. activeTime limits how many times it can trigger.
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // The id is keyId plus label. hashcode is copied from the definition, giving
                    // CHECK_BUFF, ForceRemoveBuffs and ModifyDuration a value to match this timer
                    // against through checkHashcode.
                    var stat = new TimerBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                        if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                        }

                        stat.bufficon = function.Bufficon;
                        stat.bufftype = function.bufftype;
                        stat.isResistable = function.isResistable;
                        stat.isAntiResist = function.isAntiResist;
                        // active_time becomes activeTime, the count that CHECK_BUFF lowers on each
                        // hit. A value of -1 keeps it unlimited there.
                        stat.activeTime = function.active_time;
                        stat.isIgnoreTimescale = function.isIgnoreTimeScale;
                        stat.hashcode   = function.hashcode;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;

            /// ---------------------------------------------------
            ///  타이머 ONCE
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.TIMER_ONCE:
                // Built exactly like TIMER apart from the forced use count. A TIMER and a
                // TIMER_ONCE with the same keyId and label therefore produce the same buff id.
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    var stat = new TimerBuff( function.EffectValue, function.Duration, function.keyId + function.label ) ;
                        if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                        }

                        stat.bufficon = function.Bufficon;
                        stat.bufftype = function.bufftype;
                        stat.isResistable = function.isResistable;
                        // A once-only timer. activeTime is forced to 1, whatever active_time says.
                        stat.activeTime = 1;
                        stat.isAntiResist = function.isAntiResist;
                        stat.isIgnoreTimescale = function.isIgnoreTimeScale;
                        stat.hashcode   = function.hashcode;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                    }
                }
                break;


            /// ---------------------------------------------------
            ///  체인 타이머
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChainTimer:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // ChainTimer copies stringValue, effectFrom and a power array onto the buff.
                    // Unlike TIMER, it copies no hashcode.
                    var stat = new ChainTimerBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                        if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                        }

                        stat.bufficon = function.Bufficon;
                        stat.bufftype = function.bufftype;
                        stat.isResistable = function.isResistable;
                        stat.isAntiResist = function.isAntiResist;
                        stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                        stat.activeTime = function.active_time;
                        stat.stringValue = function.StringValue;
                        stat.effectFrom = function.effectFrom;
                        // skillPowerAR wins when it is present. Otherwise the single SkillPower is
                        // wrapped in a one-element array.
                        if ( function.skillPowerAR != null ) {
                            stat.skillpower = function.skillPowerAR;
                        } else {
                            // Example: SkillPower 3 with no skillPowerAR gives the array {3}.
                            stat.skillpower = new int[] { function.SkillPower }; 
                        }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 버프 타이머
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.BuffTimer:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DebuffTimer:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // BuffTimer and DebuffTimer share this branch and one buff type. Besides the
                    // usual flags, it carries stringValue, delayTime, and active_time as
                    // activeTime.
                    var stat = new BuffTimerBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                        if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                        }

                        stat.bufficon = function.Bufficon;
                        stat.bufftype = function.bufftype;
                        stat.isResistable = function.isResistable;
                        stat.isAntiResist = function.isAntiResist;
                        stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                        stat.activeTime = function.active_time;
                        stat.stringValue = function.StringValue;
                        stat.delayTime = function.delayTime;

                        // Buff and debuff timers share one type. isBuff records which variant this
                        // is.
                        if ( function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.BuffTimer ) {
                            stat.isBuff = true;
                        } else if ( function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DebuffTimer ) {
                            // Only BuffTimer and DebuffTimer reach this case, so one of these two
                            // assignments always runs.
                            stat.isBuff = false; 
                        }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 적 버프 타이머
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.EnemyBuffTimer:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.EnemyDebuffTimer:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // Same fields as the BuffTimer case, on EnemyBuffTimerBuff. EnemyBuffTimer
                    // sets isBuff to true and EnemyDebuffTimer sets it to false.
                    var stat = new EnemyBuffTimerBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                        if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                        }

                        stat.bufficon = function.Bufficon;
                        stat.bufftype = function.bufftype;
                        stat.isResistable = function.isResistable;
                        stat.isAntiResist = function.isAntiResist;
                        stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                        stat.activeTime = function.active_time;
                        stat.stringValue = function.StringValue;
                        stat.delayTime = function.delayTime;

                        if ( function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.EnemyBuffTimer ) {
                            stat.isBuff = true;
                        } else if ( function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.EnemyDebuffTimer ) {
                            stat.isBuff = false; 
                        }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 통상 공격시 작동 타이머
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AttackTimer:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.NormalAttackTimer:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CritAttackTimer:
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.BaseAttack_Timer:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // Besides the usual flags, this timer copies isOwner, inRange, outRange and
                    // delayTime. The Id then narrows which attacks it reacts to below.
                    var stat = new AttackTimerBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                        if (function.Vfx != null) {
                            stat.vfx = function.Vfx;
                            stat.vfxnode = function.vfxnode;
                        }
                        stat.bufficon = function.Bufficon;
                        stat.bufftype = function.bufftype;
                        stat.isResistable = function.isResistable;
                        stat.isAntiResist = function.isAntiResist;
                        stat.isIgnoreTimescale = function.isIgnoreTimeScale;
                        stat.isOwner = function.isOwner;

                        stat.activeTime = function.active_time;
                        stat.stringValue = function.StringValue;
                        stat.inRange = function.inRange;
                        stat.outRange = function.outRange;
                        stat.delayTime = function.delayTime;

                        // AttackTimer reacts to all attacks. The other variants set isAll to
                        // false. Crit and BaseAttack then narrow it further with isCrit and
                        // isRangedFoe.
                        if (function.Id != PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AttackTimer) {
                            stat.isAll = false;
                            if (function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CritAttackTimer) {
                            stat.isCrit = true;
                            }
                        }

                        // The flags end up as follows. AttackTimer keeps the buff's defaults for
                        // isAll, isCrit and isRangedFoe. NormalAttackTimer sets only isAll to
                        // false. CritAttackTimer sets isAll false and isCrit true.
                        // BaseAttack_Timer sets isAll false and isRangedFoe true.
                        if (function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.BaseAttack_Timer) {
                            stat.isRangedFoe = true; 
                        }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 치유 타이머
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.HealTimer:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // HealTimer copies stringValue, delayTime and active_time as the buff timers
                    // do. It sets no hashcode and no effectFrom.
                    var stat = new HealTimerBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                        if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                        }

                        stat.bufficon = function.Bufficon;
                        stat.bufftype = function.bufftype;
                        stat.isResistable = function.isResistable;
                        stat.isAntiResist = function.isAntiResist;
                        stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                        stat.activeTime = function.active_time;
                        stat.stringValue = function.StringValue;
                        stat.delayTime = function.delayTime;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 스킬 사용
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseSkill:
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;
                    // RunSkill gets a callback. Its addstate runs 0.3 seconds after that callback.
                    // By then owner or target may be dead.
                    target.ActionManager.RunSkill( function.SkillName, function.SkillPower, true, false, null, null, delegate() {
                         // The 0.3-second wait starts only when RunSkill calls back, not at the
                         // moment of casting.
                         KyExtension.DelayedJob( 0.3f, delegate() {
                            if( function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.STAT_TARGET ) 
                            {

                                // The enemy is re-picked with targetstat when the delayed job
                                // runs, not when the skill was cast. No enemy means no addstate.
                                var enemy = GetTargets(owner, function.targetstat);
                                if (enemy == null || enemy.Count == 0) {
                                    return;        
                                }

                                // With STAT_TARGET, the first enemy of the fresh list is passed as
                                // the third argument, while the addstate still goes to target.
                                InvokeOtherAddstate(function.StringValue, target, enemy[0], level);
                            }
				            else if(function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.OWNER)
                            {
                                // OWNER sends the addstate to the passive's owner with no extra
                                // unit, even though the skill ran on target.
                                InvokeOtherAddstate(function.StringValue, owner, null, level);
                            }
                            else
                            {
                                // By default the passive named by StringValue is applied to the
                                // target, with the owner as its source.
                                InvokeOtherAddstate(function.StringValue, target, null, level);
                            }
                         });
                    });
                }
                break;


            /// ---------------------------------------------------
            /// 스킬 캔슬 사용
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseSkillAniCancel:
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;
                    // This is the same flow as UseSkill, but it uses the animation-cancel run
                    // path.
                    target.ActionManager.RunSkillAniCancel( function.SkillName, function.SkillPower, true, false, null, null, delegate() {
                         KyExtension.DelayedJob( 0.3f, delegate() {
                            // This callback body is the same in UseSkill, UseSkillWithoutAni and
                            // UseChain, so any change to the effectTarget routing has to be made
                            // in all four.
                            if( function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.STAT_TARGET ) 
                            {

                                var enemy = GetTargets(owner, function.targetstat);
                                if (enemy == null || enemy.Count == 0) {
                                    return;        
                                }

                                InvokeOtherAddstate(function.StringValue, target, enemy[0], level);
                            }
				            else if(function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.OWNER)
                            {
                                InvokeOtherAddstate(function.StringValue, owner, null, level);
                            }
                            else
                            {
                                InvokeOtherAddstate(function.StringValue, target, null, level);
                            }
                         });
                    });
                }
                break;


            /// ---------------------------------------------------
            /// 스킬 사용
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseSkillWithoutAni:
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;
                    // The fourth argument is true here, which marks the without-animation variant.
                    target.ActionManager.RunSkill( function.SkillName, function.SkillPower, true, true, null, null, delegate() {
                         KyExtension.DelayedJob( 0.3f, delegate() {
                            // STAT_TARGET, OWNER and the default route behave exactly as in
                            // UseSkill.
                            if( function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.STAT_TARGET ) 
                            {

                                var enemy = GetTargets(owner, function.targetstat);
                                if (enemy == null || enemy.Count == 0) {
                                    return;        
                                }

                                InvokeOtherAddstate(function.StringValue, target, enemy[0], level);
                            }
				            else if(function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.OWNER)
                            {
                                InvokeOtherAddstate(function.StringValue, owner, null, level);
                            }
                            else
                            {
                                InvokeOtherAddstate(function.StringValue, target, null, level);
                            }
                         });
                    });
                }
                break;

            /// ---------------------------------------------------
            /// 스킬 체인 사용
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseChain:
                // UseChain runs the unit's AB_HERO_SKILL slot instead of a named skill. First it
                // reads any power override, then it spends one ChangeBlock use, and finally it
                // routes StringValue the same way as UseSkill.
                foreach ( var target in targets ) {
                    if( target == null || ! target.IsAlive ) continue;

                    // An active ChangePowerBuff overrides the power. If there are several, the
                    // last one in the list wins. Each such buff counts one use and is removed when
                    // its count reaches reset_count.
                    var skillPower = function.SkillPower;
                    var buffs = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_POWER);
                    if ( buffs.Count > 0 ) {
                        foreach ( ChangePowerBuff cpb in buffs ) {
                            skillPower = cpb.level;
                            // The counter is increased before the comparison. Example: with
                            // reset_count 2, the buff is removed on its second chain. A
                            // reset_count of 0 never equals an increased count, so it is never
                            // removed.
                            if (cpb.reset_count == ++cpb.count) {
                                target.BuffManager.RemoveBuff(cpb.uniqueID);
                            }
                        }
                         
                    }

                    buffs = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_BLOCK);
                    if ( buffs.Count > 0 ) {
                        // Only the first ChangeBlock buff is used. When limit_count is 0 it ends
                        // now and its hero-skill swap is undone. When it is -1 it is unlimited.
                        // Otherwise one use is spent.
                        var block = buffs[0] as ChangeBlockBuff;
                        if (block.limit_count == 0) {
                            target.BuffManager.RemoveBuff(block.uniqueID);
                            block.HandleActiveEnded();
                        } else {
                            if( block.limit_count != -1 )
                                block.limit_count --;
                        }
                    }

                    // skillPower is either function.SkillPower or the level of the last
                    // ChangePowerBuff found above.
                    target.ActionManager.RunSkill(SkillInvokeType.AB_HERO_SKILL, skillPower, true, false, null, null, delegate() {
                         KyExtension.DelayedJob( 0.3f, delegate() {
                            if( function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.STAT_TARGET ) 
                            {

                                var enemy = GetTargets(owner, function.targetstat);
                                if (enemy == null || enemy.Count == 0) {
                                    return;        
                                }

                                InvokeOtherAddstate(function.StringValue, target, enemy[0], level);
                            }
                            else if(function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.OWNER)
                            {
                                InvokeOtherAddstate(function.StringValue, owner, null, level);
                            }
                            else
                            {
                                InvokeOtherAddstate(function.StringValue, target, null, level);
                            }
                         });
                    });
                }
                break;

            /// ---------------------------------------------------
            /// 스킬 강화 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChangePower:
                foreach ( var target in targets ) {
                    if ( target == null || !target.IsAlive) continue;
                    // ChangePowerBuff holds the override that UseChain reads. level takes
                    // SkillPower, and reset_count takes active_time, the chain count at which
                    // UseChain removes the buff.
                    var power = new ChangePowerBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    power.level = function.SkillPower;
                    power.reset_count = function.active_time;
                     if (function.Vfx != null) {
                        power.vfx = function.Vfx;
                        power.vfxnode = function.vfxnode;
                    }

                    power.bufficon = function.Bufficon;
                    power.bufftype = function.bufftype;
                    power.isResistable = function.isResistable;
                    power.isAntiResist = function.isAntiResist;
                    power.isIgnoreTimescale = function.isIgnoreTimeScale;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( power, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(power);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 스킬 변경 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChangeSkill:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // An existing skill swap is ended first, so its ending restores the original
                    // skill before the new swap records what it replaces.
                    var buffs = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.SKILL_CHANGE);
                    if ( buffs.Count > 0 ) {
                        foreach ( SkillChangeBuff scb in buffs ) {
                            target.BuffManager.RemoveBuff(scb.uniqueID);
                            scb.HandleActiveEnded();
                        }
                    }


                    // Advancing by zero time lets the buff manager process the removals above
                    // before the new buff is applied.
                    target.BuffManager.AdvanceTime(0);

                    // The new buff gets a fresh Passive for the target in p, plus level and
                    // limit_count from the definition. No vfx is copied.
                    var stat = new SkillChangeBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.p = new Passive(target);
                    stat.level = function.SkillPower;
                    stat.limit_count = function.limit_count;
                    stat.isResistable = function.isResistable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    // The ranged-foe skill is swapped only if the buff was accepted. The replaced
                    // definition is saved in stat.p, so the buff can restore it.
                    if ( target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() ) ) {

                        // Only the first RANGED_FOE slot is changed, because the break stops the
                        // search. With no such slot, the buff stays applied but swaps nothing.
                        foreach ( UnitActionManager.SkillSlotData ss in target.ActionManager.skillSlots ) {
                            if ( ss.invoketype == SkillInvokeType.RANGED_FOE ) {
                                // The replacement skill is looked up by SkillName only once the
                                // slot is found.
                                var skill = CharacterSkillDefinition.Get(function.SkillName);
                                // Swapping to the same skill keeps RangedFOESkill null, so there
                                // is nothing to restore.
                                if ( skill.KeyName != ss.definition.KeyName ) {
                                    stat.p.RangedFOESkill = ss.definition;
                                    ss.definition = skill;
                                }
                                // The buff is added to addbuffs only when a RANGED_FOE slot
                                // exists.
                                if (isWR) {
                                    BattleWorldManager.Shared.addbuffs.Add(stat);
                                }
                                break;
                            }
                        }
                    }


                }
                break;


            /// ---------------------------------------------------
            /// 버프 강화 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChangeRoust:
                foreach ( var target in targets ) {
                    if ( target == null || !target.IsAlive) continue;

                    // Old ROUST_CHANGE buffs are only removed. Unlike ChangeSkill,
                    // HandleActiveEnded is not called here, so the slot is not restored from them
                    // first.
                    var buffs = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.ROUST_CHANGE);
                    if ( buffs.Count != 0 ) {
                        foreach (var item in buffs) {
                            target.BuffManager.RemoveBuff(item.uniqueID);
                        }
                    }

                    // isFoundSlot records whether a ROUST slot exists. It decides between swapping
                    // that slot here and adding a new one below.
                    bool isFoundSlot = false;
                    foreach ( UnitActionManager.SkillSlotData ss in target.ActionManager.skillSlots ) {
                        if ( ss.invoketype == SkillInvokeType.ROUST ) {
                            isFoundSlot = true;
                            var skill = CharacterSkillDefinition.Get(function.SkillName);
                            var owner_passive = new Passive(target);
                            // The swap happens before the buff is applied. It stays in place even
                            // if the buff is rejected.
                            if ( skill.KeyName != ss.definition.KeyName ) {
                                owner_passive.RoustSkill = ss.definition;
                                ss.definition = skill;
                            }

                            // The buff is built inside the slot loop so it can carry
                            // owner_passive. That Passive holds the replaced skill, or null when
                            // the slot already had the new skill.
                            var stat = new RoustChangeBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                            stat.p = owner_passive;
                            stat.level = function.SkillPower;
                            stat.limit_count = function.limit_count;
                            stat.isResistable = function.isResistable;
                            stat.isIgnoreTimescale = function.isIgnoreTimeScale;
                            stat.bufficon = function.Bufficon;
                            stat.bufftype = function.bufftype;
                            target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                            if (isWR) {
                                BattleWorldManager.Shared.addbuffs.Add(stat);
                                }
                            break;
                        }

                    }

                    // With no ROUST slot, one is added for the new skill. RoustSkill stays null,
                    // which marks that there was no earlier skill to restore.
                    if ( !isFoundSlot ) {
                        // The new slot is added before the buff is built and applied, so the slot
                        // stays even if the buff is not applied.
                        target.ActionManager.AddSkillSlot(function.SkillName, SkillInvokeType.ROUST);
                            var stat = new Passive(target);
                            stat.RoustSkill = null;
                            var roust = new RoustChangeBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                            roust.p = stat;
                            roust.level = function.SkillPower;
                            roust.limit_count = function.limit_count;
                            roust.isResistable = function.isResistable;
                            roust.isIgnoreTimescale = function.isIgnoreTimeScale;
                            roust.bufficon = function.Bufficon;
                            roust.bufftype = function.bufftype;
                            target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( roust, owner.GetSaftyMotionSpeed() );
                            if (isWR) {
                                BattleWorldManager.Shared.addbuffs.Add(roust);
                                }
                    }

                }
                break;


            /// ---------------------------------------------------
            /// 스킬 블록 변경
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChangeBlock:
                foreach ( var target in targets ) {
                    if ( target == null || !target.IsAlive) continue;

                    var buffs = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.CHANGE_BLOCK);
                    if ( buffs.Count > 0 ) {
                        // An earlier block change is ended first, so its original hero skill is
                        // restored before the new override.
                        foreach ( ChangeBlockBuff cbb in buffs ) {
                            target.BuffManager.RemoveBuff(cbb.uniqueID);
                            cbb.HandleActiveEnded();
                        }
                    }
                    // ChangeBlockBuff takes a fresh Passive and limit_count. UseChain later spends
                    // limit_count, removing the buff when it reaches 0 and leaving -1 unlimited.
                    var cbbuff = new ChangeBlockBuff( function.EffectValue, function.Duration, function.keyId + function.label );

                    var passive = new Passive(target);

                    if (function.Vfx != null) {
                        cbbuff.vfx = function.Vfx;
                        cbbuff.vfxnode = function.vfxnode;
                    }

                    cbbuff.p = passive;
                    cbbuff.limit_count = function.limit_count;
                    cbbuff.isResistable = function.isResistable;
                    cbbuff.isIgnoreTimescale = function.isIgnoreTimeScale;
                    // The override is recorded only when ApplyNewBuff_WithUnitAttackSpeed returns
                    // true, and only in the first AB_HERO_SKILL slot.
                    if ( target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( cbbuff, owner.GetSaftyMotionSpeed() ) ) {
                        foreach ( UnitActionManager.SkillSlotData ss in target.ActionManager.skillSlots ) {
                            if ( ss.invoketype == SkillInvokeType.AB_HERO_SKILL ) {
                                var skill = CharacterSkillDefinition.Get(function.SkillName);
                                if ( skill.KeyName != ss.definition.KeyName ) {
                                    // The hero skill is not replaced. It goes into
                                    // definitionChanged, and the slot's own definition stays as it
                                    // is.
                                    ss.definitionChanged = skill;
                                }
                                if (isWR) {
                                    BattleWorldManager.Shared.addbuffs.Add(cbbuff);
                                }
                                break;
                            }
                        }
                    }

                }
                break;


            /// ---------------------------------------------------
            /// 카운트와 발동 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.COUNT:
                // A counting trigger. The first call creates the counter with count 1. Every later
                // call adds 1, fires StringValue when count equals activateCount, and then resets
                // to 0.
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    var buffs = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.COUNT);
                    bool isMatched = false;
                    foreach ( var buff in buffs ) {
                        // Counters are matched by substring of keyId in uniqueID, so a keyId that
                        // is contained in another can hit the wrong counter.
                        if ( buff.uniqueID.Contains( function.keyId ) ) {
                            var  countBuff = buff as CountBuff;
                            if (function.Vfx != null) {
                                // Only vfx is refreshed on an existing counter. vfxnode and the
                                // flags keep the values set when it was created.
                                countBuff.vfx = function.Vfx;
                            }

                            countBuff.count ++;
                            // The test is for equality. Example: with activateCount 3 the calls
                            // give counts 1, 2, 3, which fires and resets to 0, then 1, and so on.
                            // An activateCount of 1 never fires, because the counter is created at
                            // 1 and the next call makes it 2.
                            if ( countBuff.count == countBuff.activateCount ) {
                                // In this case the addstate always goes to the target, and isOwner
                                // is not read.
                                InvokeOtherAddstate(function.StringValue, target, null, level);
                                countBuff.count = 0;
                            }

                            isMatched = true;
                            break;
                        }
                    }

                    if ( ! isMatched ) {
                        var stat = new CountBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                        stat.activateCount = function.active_time;
                        stat.count = 1;
                        stat.isResistable = function.isResistable;
                        stat.isAntiResist = function.isAntiResist;
                        stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                        stat.bufficon = function.Bufficon;
                        stat.bufftype = function.bufftype;

                        target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                       if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                    }
                }
                break;


            /// ---------------------------------------------------
            /// 닷지 카운트
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DodgeCount:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // DodgeCount, NormalCount and MagicCount fill the same fields on three buff
                    // types: stackability, stringValue, and active_time as activecount. Which
                    // event advances each count is up to the buff type.
                    var stat = new DodgeCountBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isStackable = function.isStackable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    stat.stringValue = function.StringValue;
                    stat.activecount = function.active_time; 

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                   if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
    			break;

            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.NormalCount:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // Same fields as DodgeCount, on NormalCountBuff.
                    var stat = new NormalCountBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isStackable = function.isStackable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    stat.stringValue = function.StringValue;
                    stat.activecount = function.active_time; 

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                   if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;
			
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.MagicCount:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // Same fields as DodgeCount, on MagicCountBuff.
                    var stat = new MagicCountBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isStackable = function.isStackable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    stat.stringValue = function.StringValue;
                    stat.activecount = function.active_time; 

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                   if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;


            /// ---------------------------------------------------
            /// 대신 맞기 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Substitute:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // The Substitute timer uses a fixed id and the shared SUBSITUTE hash, so each
                    // target holds one such timer no matter which passive placed it.
                    var stat = new TimerBuff( 1.0F, function.Duration, "Substitute" );
                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    // Only bufftype, Duration and the Vfx come from the definition. EffectValue,
                    // keyId, label, icon and the resist flags are not used.
                    stat.bufftype = function.bufftype;
                    stat.hashcode = AddStateDefinition.GetTimerHashCode( AddStateDefinition.TIMER_TYPE.SUBSITUTE );

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;


            /// ---------------------------------------------------
            /// 가시 달기 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Thorns:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // Thorns copies active_time as activeTime but sets no stringValue, so it
                    // carries only EffectValue, Duration and the flags.
                    var stat = new ThornsBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isStackable = function.isStackable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    stat.activeTime = function.active_time; 

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;


            /// ---------------------------------------------------
            /// 배리어 달기 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Barrier:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // EffectValue and a cast-time baseStat are both stored on the barrier.
                    // isAntiResist is not copied.
                    var stat = new BarrierBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    // The barrier's base stat is always read from the owner side (the true
                    // argument), whatever isOwner says.
                    stat.baseStat = GetBaseStat(owner, target, function.valueTarget, true);
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isStackable = function.isStackable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;


            /// ---------------------------------------------------
            /// 속박 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Entangle:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // The id is prefixed with "ENTANGLE_DEBUFF", which keeps it apart from other
                    // buffs that share keyId and label.
                    var stat = new EntangleDebuff() {
                        entangleDuration = function.Duration,
                        effectRatio = function.EffectValue,
                        uniqueID = "ENTANGLE_DEBUFF" + function.keyId + function.label
                    };
                    // EntangleDebuff is built without constructor arguments, so its duration,
                    // ratio and id are all set in the initializer above.
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isAntiResist = function.isAntiResist;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(stat, owner.GetSaftyMotionSpeed());
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;


            /// ---------------------------------------------------
            /// 반감 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SisExcept:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // Built like Thorns but without activeTime: EffectValue, Duration,
                    // stackability and the display flags.
                    var stat = new SisExceptDebuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isStackable = function.isStackable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(stat, owner.GetSaftyMotionSpeed());
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;


            /// ---------------------------------------------------
            /// 정화 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Purge:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // Purge clears buffs and Purify clears debuffs.
                    target.BuffManager.ClearBuffs();
                }
                break;


            /// ---------------------------------------------------
            /// 정화 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Purify:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // Purify, like Purge, uses only the targets and ignores every value of the
                    // definition.
                    target.BuffManager.ClearDebuffs();
                }
                break;


            /// ---------------------------------------------------
            /// 무보상
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.NoReward:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // NoUnitDropDeBuff takes neither isAntiResist nor isStackable. Only the
                    // display, resist and time-scale flags are copied.
                    var stat = new NoUnitDropDeBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(stat, owner.GetSaftyMotionSpeed());
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;


            /// ---------------------------------------------------
            /// 의태
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UNKNOWN:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // Same fields as NoReward, on UnknownBuff.
                    var stat = new UnknownBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(stat, owner.GetSaftyMotionSpeed());
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;

            /// ---------------------------------------------------
            /// 잠행
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SET_INVISIBLE:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // This is a VFXBuff with isInvisible set. The VFX case below builds the same
                    // buff without that flag.
                    var stat = new VFXBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    stat.isInvisible = true;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(stat, owner.GetSaftyMotionSpeed());
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                        // Stealth pushes the model far down the local Z axis at once. It does not
                        // wait for the buff to be accepted.
                        target.FBXCharacter.transform.SetLocalZ(10000f);
                }
                break;



            /// ---------------------------------------------------
            /// 꾸미기 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.VFX:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    // A purely visual buff that carries only EffectValue, Duration, the display
                    // flags and the vfx.
                    var stat = new VFXBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(stat, owner.GetSaftyMotionSpeed());
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;


            /// ---------------------------------------------------
            /// 영혼킥 실드 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SoulBoundBarrier:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;

                    var stat = new SoulBoundBarrierBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    // grade is the only field that sets this buff apart from the field list of the
                    // VFX case.
                    stat.grade = function.grade;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(stat, owner.GetSaftyMotionSpeed());
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                break;

            /// ---------------------------------------------------
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Delay:
                // Delays an addstate. The buff holds owner, target and level, so it can call
                // StringValue later.
                foreach ( var target in targets ) {
                    if ( target == null || ! target.IsAlive ) continue;

                    var stat = new DelayBuff( function.EffectValue, function.Duration, function.keyId + function.label ) ;
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isResistable = function.isResistable;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    // delayAddstate, owner, target and level are stored as they are now, so the
                    // delayed addstate runs with this call's level. Owner or target may be dead by
                    // the time it runs.
                    stat.delayAddstate = function.StringValue;
                    stat.owner = owner;
                    stat.target = target;
                    stat.level = level;

                    stat.isAntiResist = function.isAntiResist;

                    stat.hashcode = function.hashcode;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(stat);
                    }
                }
                break;


            /// ---------------------------------------------------
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.APPLY:
                foreach ( var target in targets ) {
                    if ( target == null || ! target.IsAlive ) continue;

                    var stat = new ApplyBuff( function.EffectValue, function.Duration, function.keyId + function.label ) ;

                    // activateCount takes active_time, stringvalue takes StringValue, and level is
                    // this call's level.
                    stat.activateCount = function.active_time;

                    // target is left null on purpose. ApplyBuff keeps no victim at the time it is
                    // cast.
                    stat.target = null;
                    stat.level = level;
                    stat.stringvalue = function.StringValue;

                    stat.isResistable = function.isResistable;
                    stat.isAntiResist = function.isAntiResist;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;
                    
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    
                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                
                break;


            /// ---------------------------------------------------
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.NearDeath:
                foreach ( var target in targets ) {
                    if (target == null || ! target.IsAlive) continue;

                    // NearDeathBuff carries stringvalue and limitTime. When limit_time is above 0,
                    // the same value was also the cooldown checked at the top of this call.
                    var stat = new NearDeathBuff( function.EffectValue, function.Duration, function.keyId + function.label ) ;

                    stat.stringvalue = function.StringValue;
                    // The function's cooldown value is passed on to the buff as its own limit.
                    stat.limitTime = function.limit_time;

                    stat.isResistable = function.isResistable;
                    stat.isAntiResist = function.isAntiResist;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;
                    
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    

                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                
                break;


            /// ---------------------------------------------------
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.DeathCheck:
                foreach ( var target in targets ) {
                    if (target == null || ! target.IsAlive) continue;

                    // Beyond the usual flags, DeathCheckBuff carries only stringvalue.
                    var stat = new DeathCheckBuff( function.EffectValue, function.Duration, function.keyId + function.label ) ;

                    stat.stringvalue = function.StringValue;

                    stat.isResistable = function.isResistable;
                    stat.isAntiResist = function.isAntiResist;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;
                    
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    
                    if (function.Vfx != null) {
                        stat.vfx = function.Vfx;
                        stat.vfxnode = function.vfxnode;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( stat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(stat);
                        }
                }
                
                break;


            /// ---------------------------------------------------
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.StunCheck:
                // isOwner is not read here, so each stunned target receives the addstate itself.
                foreach ( var target in targets ) {
                    if (target == null || !target.IsAlive) continue;
                    if (target.IsStunning) {
                        // The addstate fires only for targets that are stunned right now.
                        // Unstunned targets get nothing.
                        InvokeOtherAddstate(function.StringValue, target, null, level);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 소환
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Summon:
                // For each live target, this checks the summon cap and spawns a blank unit on the
                // target's side. It sets the unit up from a clone of the target's definition with
                // the character named by SkillName, adds bonus stats, and records a SummonBuff
                // linking the summon to its summoner.
                foreach (var target in targets)
                {
                    if(target == null || !target.IsAlive) continue;
                    // A summonMax of -1 means no cap. Otherwise summons already tied to this
                    // target, and whose character key contains SkillName, are counted.
                    if(function.summonMax != -1)
                    {
                        // soho_cnt counts only the SummonBuffs on this target whose summoned unit
                        // has a character key containing SkillName.
                        var soho_cnt = 0;
                        var summonbuffs = target.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.SUMMON);
                        foreach (SummonBuff sb in summonbuffs)
                        {
                            // Example: summonMax 2 with two matching SummonBuffs already on the
                            // target gives soho_cnt 2, which ends the loop.
                            if(sb.summonUnit.CharacterDefinition.keyname.Contains(function.SkillName))
                            {
                                soho_cnt += 1;
                            }
                        }

                        if( soho_cnt >= function.summonMax )
                        {
                            // This break leaves the whole switch, not just this target. Reaching
                            // the cap on one target stops the summons for every remaining target
                            // too.
                            break;
                        }
                    }

                    
                    var spawnedUnit = default(BattleUnit);

                    // The summon joins the target's side. Any side that is not the player side is
                    // treated as the foe side.
                    if (target.ArmySide == BattleWorldManager.Shared.PlayerSide)
                    {
                        // The unit is spawned before its character is looked up, so an unknown key
                        // leaves a spawned unit that has to be removed below.
                        spawnedUnit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN), BattleWorldManager.Shared.PlayerSide, "def.p_friend.party");
                    }
                    else
                    {
                        spawnedUnit = BattleWorldManager.Shared.SpawnUnitOnSide(BattleUnit.New(BattleArmySide.UNKNOWN), BattleWorldManager.Shared.PlayerFoeSide, "def.p_foe.party");
                    }
					var unitDef = target.unitDefinition.Clone();
                    var summon_skill_id = function.SkillName;
                    // In this case SkillName is used as a character key, not a skill key.
                    var character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(summon_skill_id);
                    // An unknown character key removes the placeholder unit and returns from the
                    // whole handler. Later targets are skipped.
                    if(character == null)
                    {
                        BattleWorldManager.Shared.RemoveUnit(spawnedUnit);
                        return ;
                    }
                    // Both character and characterKey are set, so the definition and its key name
                    // the same character.
                    unitDef.character = character;
                    unitDef.characterKey = character.keyname;
                    // The clone takes the target's definition but strips weapon, costume and
                    // training, so the summon uses only its own character data.
                    unitDef.weaponExclusiveKey = string.Empty;
                    unitDef.weaponKey = string.Empty;
                    unitDef.SetUnitCostume(null);
                    unitDef.trainingStep = 0;
                    unitDef.OwnWeapon = null;
                    unitDef.Weapon = null;
                    unitDef.useDefaultWeapon = false;

                    // A target that is neither hero nor monster keeps the cloned exData, and with
                    // it the target's own level.
                    if(target.IsHero)
                    {
                        // The clone is made first and then level is set through PlayerUnitExData,
                        // so the summon's level is SkillPower.
                        unitDef.exData =  unitDef.PlayerUnitExData.Clone();
                        unitDef.PlayerUnitExData.level = function.SkillPower;
                    }
                    else if(target.IsMonster)
                    {
                        var mondata = new MonsterUnitExData();
                        mondata.level = function.SkillPower;
                        unitDef.exData = mondata;
                    }

					// Setup runs before position and stats are set, so the changes below are made
					// on top of what Setup produced.
					spawnedUnit.Setup(unitDef, 1f);
                    // The X offset follows the facing direction. Example: with summonPosition 100
                    // and a direction of -1, the summon stands 100 units behind in world X. Y is
                    // fixed at -152.
                    spawnedUnit.PosX = target.transform.localPosition.x + function.summonPosition * target.ArmySideDirectionValue;
                    spawnedUnit.PosY = -152;

                    // isMoveLock is copied straight from the definition onto the summon.
                    spawnedUnit.IsMoveLock = function.isMoveLock; 

                    // ownerUniqueID ties the summon to the target, not to the passive's owner.
                    spawnedUnit.ownerUniqueID = target.UniqueID;

                    spawnedUnit.Z = 0;

                    if (function.summonStats != null && function.summonStats.Count > 0) {
                        foreach (var item in function.summonStats) {
                            // Bonus stats are taken from the summoner, the target, and added to
                            // the summon's base. Example: a base attack of 1000 with val 0.5 adds
                            // 500 attack.
                            var summon_stat = GetBaseStat(target, null, item.Base, true);
                            var summon_origin = summon_stat * item.val;
                            switch (item.Target) {
                                // AtkDmg and BaseAtkDmg add to the same field and copy the total
                                // into pureAtkDmg. Def and BaseDef, and Rst and BaseRst, likewise
                                // share fields. A value target with no case here is skipped.
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.AtkDmg:
                                    spawnedUnit.BaseProps.attackDamage += summon_origin;
                                    spawnedUnit.BaseProps.pureAtkDmg = spawnedUnit.BaseProps.attackDamage;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseAtkDmg:
                                    spawnedUnit.BaseProps.attackDamage += summon_origin;
                                    spawnedUnit.BaseProps.pureAtkDmg = spawnedUnit.BaseProps.attackDamage;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_PROB:
                                    spawnedUnit.BaseProps.criticalRate += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_DMG:
                                    spawnedUnit.BaseProps.criticalPower += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_DEF:
                                    spawnedUnit.BaseProps.normalPenetrate += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_RST:
                                    spawnedUnit.BaseProps.magicPenetrate += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HP:
                                    spawnedUnit.BaseProps.pureMaxHP += summon_origin;
                                    // maxHp is set again from pureMaxHP so the two stay equal
                                    // after the HP bonus.
                                    spawnedUnit.BaseProps.maxHp = spawnedUnit.BaseProps.pureMaxHP;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def:
                                    spawnedUnit.BaseProps.defense += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst:
                                    spawnedUnit.BaseProps.resist += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseDef:
                                    spawnedUnit.BaseProps.defense += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseRst:
                                    spawnedUnit.BaseProps.resist += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.DODGE:
                                    spawnedUnit.BaseProps.dodge += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HITRATE:
                                    spawnedUnit.BaseProps.hitRate += summon_origin;
                                    break;
                                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.VAMP:
                                    spawnedUnit.BaseProps.vampRate += summon_origin;
                                    break;
                            }
                        }
                    
                        // HP is topped up only when bonus stats were applied.
                        spawnedUnit.CurrentHp = spawnedUnit.BaseProps.maxHp;
                    }
 					
					// ForceCustom is called after every stat is set and before the delayed
					// position fix is scheduled.
					spawnedUnit.ActionManager.ForceCustom();
                    // After 0.1 seconds, one time only, the summon's local Y is set to 0.
                    MuInterval.SetUnique(delegate() {
                        spawnedUnit.transform.localPosition = new Vector3(spawnedUnit.transform.localPosition.x, 0.0f);
                    }, 0.1f, 1);

                    var addstateOwner = target;
                    // With ADDSTATE_KEY, the summon buff goes on the first ally that carries a
                    // buff whose subname is targetKey. Otherwise it goes on the target.
                    if (function.effectTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ADDSTATE_KEY)
                    {
                        // Every unit of the target's side is searched in GetUnits order, the
                        // target included. With no match, addstateOwner stays the target.
                        var units = BattleWorldManager.Shared.GetUnits(target.ArmySide);
                        
                        foreach (var unit in units)
                        {
                            if (unit.BuffManager.FindBuffWithSubname(function.targetKey))
                            {
                                addstateOwner = unit;
                                break;
                            }
                        }
                    }
                    
                    
                    // The Passive is created for the target and stored in the buff together with
                    // the summoned unit, so one buff holds both.
                    var summon_passive = new Passive(target);
                    // The buff id includes the summon's UniqueID, so each summon has its own buff
                    // and the summonMax count can see each one.
                    var summonBuff = new SummonBuff(0f,function.Duration,function.keyId+spawnedUnit.UniqueID);
                    summonBuff.p = summon_passive;
                    summonBuff.summonUnit = spawnedUnit;
                    summonBuff.bufficon = function.Bufficon;
                    summonBuff.bufftype = function.bufftype;
                    summonBuff.isIgnoreTimescale = function.isIgnoreTimeScale;


                    // The buff goes on addstateOwner, which may differ from the target named by
                    // ownerUniqueID.
                    addstateOwner.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(summonBuff, owner.GetSaftyMotionSpeed());
                    if (isWR) {
                            BattleWorldManager.Shared.addbuffs.Add(summonBuff);
                        }
                }
                break;


            /// ---------------------------------------------------
            ///아바타
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Avatar:
                foreach (var target in targets)
                {

                    if( target == null || ! target.IsAlive ) continue;

                    // The avatar id is keyId alone, with no label. A new avatar from the same key
                    // therefore lines up with the existing one.
                    var stat = new AvatarBuff( 1, function.Duration, function.keyId );
                    stat.isResistable = function.isResistable;
                    
                    var p = new Passive(target);
                    stat.p = p;
                    stat.bufficon = function.Bufficon;
                    stat.bufftype = function.bufftype;
                    stat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    // Skin, weapon and size change only if the buff was accepted.
                    if ( target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(stat, owner.GetSaftyMotionSpeed()) ) {
                        // avatarCharacter is a character key that is looked up only after the buff
                        // is applied. Its skinTextureName is applied with the target's side.
                        var txt_character = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(function.avatarCharacter);
                    
                        FbxUnitHelper.SetSkin(target.FBXCharacter, txt_character.skinTextureName, null, target.ArmySide);
                        if(!string.IsNullOrEmpty(function.avatarWeapon))
                        {
                            target.SprWeapon.SetSprite(1);
                            target.SprWeapon.SetSprite(function.avatarWeapon);
                        }

                        // Example: avatarSize 1.5 sets BaseBodyScale to (1.5, 1.5).
                        target.BaseBodyScale = new UnityEngine.Vector2(function.avatarSize, function.avatarSize);
                        
                        
                        var list = target.GetModifiers();

                        // Transcendence modifiers are removed by exact type. The list is fetched
                        // once, before the loop, while units are removed from it.
                        for(var i = 0 ; i < list.Count ; ++i)
                        {
                            if( list[i].GetType() == typeof(BattleUnitTranscendenceModifier)){
                                var m = list[i] as BattleUnitTranscendenceModifier;
                                target.RemoveModifier(m);
                            }
                        }

                        if ( txt_character.parts != null )
                        {
                            // The parts modifier is kept in p, which the AvatarBuff holds, so the
                            // buff keeps a reference to what was added.
                            p.avatarParts = BattleUnitTranscendenceModifier.New(txt_character.parts);
                            if (p.avatarParts != null)
                            {
                                target.AddModifier(p.avatarParts);
                            }
                        }                  

                        

                    }
                }
                break;


            /// ---------------------------------------------------
            ///월드 룰
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ChangeWorldRule:
                // StringValue names a WorldRuleDefinition. An unknown key does nothing, and
                // targets are not used.
                var target_world_rule = LocalDatabase.Shared.GetDefinition<WorldRuleDefinition>(function.StringValue);
                if ( null != target_world_rule) {
                    // Only the first handler of the world rule is used. An empty handlers list
                    // throws here.
                    var handler = target_world_rule.handlers[0];
                    // The rule, its duration and the handler itself are passed on, and the stage
                    // description is then set from the same handler.
                    BattleWorldManager.Shared.ChangeWorldRule(handler.rule, handler.duration, handler);
					if( handler != null )
					{
						BattleFlowManager.Shared.StageManager.SetWorldRuleDesc(handler);
					}
				}

            break;

            /// ---------------------------------------------------
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SisChange:
                // This sets the skill key for the owner's side and ignores targets.
                if ( owner.ArmySide == BattleWorldManager.Shared.PlayerSide ) {
                    // Any side other than PlayerSide writes E_Siskey.
                    BattleWorldManager.Shared.Siskey = function.StringValue;
                } else {
                    BattleWorldManager.Shared.E_Siskey = function.StringValue;
                }
                break;

            /// ---------------------------------------------------
            ///  타이머 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.SisTimer:
                foreach (var target in targets) {
                    if( target == null || ! target.IsAlive ) continue;
                    // Same fields as the buff timers plus effectFrom, on SisTimerBuff.
                    var sis_timer = new SisTimerBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                        if (function.Vfx != null) {
                        sis_timer.vfx = function.Vfx;
                        sis_timer.vfxnode = function.vfxnode;
                        }

                        sis_timer.bufficon = function.Bufficon;
                        sis_timer.bufftype = function.bufftype;
                        sis_timer.isResistable = function.isResistable;
                        sis_timer.isAntiResist = function.isAntiResist;
                        sis_timer.isIgnoreTimescale = function.isIgnoreTimeScale;

                        sis_timer.activeTime = function.active_time;
                        sis_timer.stringValue = function.StringValue;
                        sis_timer.delayTime = function.delayTime;
                        sis_timer.effectFrom = function.effectFrom;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( sis_timer, owner.GetSaftyMotionSpeed() );
					
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(sis_timer);
                    }
                }
                break;

            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UnlockGuardian:
                // Guardian effects apply only in TW scenes. Elsewhere this passive does nothing.
                if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW) {
                    // One buff is built, not one per target, and it goes on the guardian of the
                    // owner's side. addbuffs is not updated in this case.
                    var gubuff = new UnlockGuradianBuff( function.EffectValue, function.Duration, function.keyId + function.label );
                   
                    if (function.Vfx != null) {
                        gubuff.vfx = function.Vfx;
                        gubuff.vfxnode = function.vfxnode;
                    }

                    gubuff.bufficon = function.Bufficon;
                    gubuff.bufftype = function.bufftype;
                    gubuff.isResistable = function.isResistable;
                    gubuff.isAntiResist = function.isAntiResist;
                    gubuff.isIgnoreTimescale = function.isIgnoreTimeScale;

                    // The guardian is unlocked and set running before the buff is applied, and
                    // posX records where it stands at that moment. An owner on neither side leaves
                    // both guardians alone and applies nothing.
                    if(owner.ArmySide == BattleWorldManager.Shared.PlayerSide) {
                        TWContext.Shared.ownGuardian.IsMoveLock = false;
                        TWContext.Shared.ownGuardian.MoveRun();
                        gubuff.posX = TWContext.Shared.ownGuardian.PosX;
                        
                        TWContext.Shared.ownGuardian.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(gubuff, owner.GetSaftyMotionSpeed()) ;
                    } else if ( owner.ArmySide == BattleWorldManager.Shared.PlayerFoeSide ) {
                         TWContext.Shared.enemyGuardian.IsMoveLock = false;
                        TWContext.Shared.enemyGuardian.MoveRun();
                        gubuff.posX = TWContext.Shared.enemyGuardian.PosX;

                        TWContext.Shared.enemyGuardian.BuffManager.ApplyNewBuff_WithUnitAttackSpeed(gubuff, owner.GetSaftyMotionSpeed()) ;
                    }
                }
                break;

		case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.RPManipulate:
			// In TW scenes, EffectValue is added straight to the shared guardian charge gauge,
			// whatever the owner's side. Other scenes do nothing.
			if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
			{
				TWContext.Shared.GuardianChargeGauge += function.EffectValue;
			}
			break;

			/// ---------------------------------------------------
			/// 스테이터스 조절 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.StatTimer:
			case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.StatTimer_ONCE:
                foreach (var target in targets) {
                    if (target == null || !target.IsAlive) continue;
                    // StatTimerBuff copies valueLess, valueGreater and valueTarget, the same
                    // inputs that CheckStat tests in this handler, together with StringValue.
                    var martialStat = new StatTimerBuff( function.EffectValue, function.Duration, function.keyId + function.label ) ;

                    if (function.Vfx != null) {
                        martialStat.vfx = function.Vfx;
                        martialStat.vfxnode = function.vfxnode;
                    }

                    martialStat.bufficon = function.Bufficon;
                    martialStat.bufftype = function.bufftype;
                    martialStat.isResistable = function.isResistable;
                    martialStat.isAntiResist = function.isAntiResist;
                    martialStat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    // StatTimer keeps active_time. The _ONCE variant forces one use.
                    if (function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.StatTimer) {
                        martialStat.activeTime = function.active_time;
                    } else {
                        martialStat.activeTime = 1;
                    }

                    martialStat.stringValue = function.StringValue;
                    martialStat.valueLess = function.valueLess;
                    martialStat.valueGreater = function.valueGreater;
                    martialStat.valueTarget = function.valueTarget;


                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( martialStat, owner.GetSaftyMotionSpeed() );
					if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(martialStat);
                    }
                }
                break;

            /// ---------------------------------------------------
            ///  Sp항 없는 한정 오라
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AURA:
                // An aura is always placed on the owner. It stores Target and valueTarget so it
                // can pick its own targets later.
                var aura = new AuraBuff( function.EffectValue, function.Duration, function.keyId + function.label ) ;
                // Only vfx is copied, without vfxnode, and no icon or bufftype is set.
                if (function.Vfx != null) {
                    aura.vfx = function.Vfx;
				}
                aura.isOwner = function.isOwner;
                aura.statTarget = function.statTarget;
                aura.stringValue = function.StringValue;
                aura.target = function.Target;
                aura.valueTarget = function.valueTarget;
                aura.isIgnoreTimescale = function.isIgnoreTimeScale;

                // The targets from GetTargets are not used here, but a null list already ended the
                // call before this switch.
                owner.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( aura, owner.GetSaftyMotionSpeed() );
                if (isWR) {
                    BattleWorldManager.Shared.addbuffs.Add(aura);
                }
                break;

            /// ---------------------------------------------------
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.RangeTimer:
                foreach (var target in targets) {
                    if (target == null || !target.IsAlive) continue;
                    // Example: EffectValue 300 gives a range of 300 and also goes to the
                    // constructor as 300.
                    var rangestat = new RangeTimer( function.EffectValue, function.Duration, function.keyId + function.label );
                    rangestat.isResistable = function.isResistable;
                    rangestat.isAntiResist = function.isAntiResist;
                    rangestat.isStackable = function.isStackable;
                    rangestat.isIgnoreTimescale = function.isIgnoreTimeScale;

                    rangestat.bufficon = function.Bufficon;
                    rangestat.bufftype = function.bufftype;


                    if (function.Vfx != null) {
                        rangestat.vfx = function.Vfx;
                    }

                    // EffectValue is used twice here: as the constructor value and as the range.
                    rangestat.range = function.EffectValue;
                    rangestat.inRange = function.inRange;
                    rangestat.outRange = function.outRange;


                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( rangestat, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(rangestat);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 스테이터스 조절 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.IGNORE_DEF:
			case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.IGNORE_RST:
                foreach (var target in targets) {
                    if (target == null || !target.IsAlive) continue;
                    // Example: if the constructor stores 0.3 in effectRatio and the base stat is
                    // 400, the ratio becomes 120 after the scaling below.
                    var ignore = new IgnoreDebuff( function.EffectValue, function.Duration, function.keyId + function.label ) ;
                    ignore.isResistable = function.isResistable;
                    ignore.isAntiResist = function.isAntiResist;
                    ignore.isIgnoreTimescale = function.isIgnoreTimeScale;

                    ignore.bufficon = function.Bufficon;
                    ignore.bufftype = function.bufftype;

                    // This multiplies the value the constructor set by the current base stat, so
                    // the ignore amount is fixed at the time of casting.
                    ignore.effectRatio *= GetBaseStat(owner, target, function.valueTarget, function.isOwner);

                    if ( function.Vfx != null ) {
                        ignore.vfx = function.Vfx;
                    }

                    // The Id decides which stat is ignored. It overrides the valueTarget that was
                    // just used for scaling.
                    if (function.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.IGNORE_DEF) {
                        ignore.valueTarget = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def;
                    } else {
                        ignore.valueTarget = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst;
                    }

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( ignore, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(ignore);
                    }
                }
                break;

            /// ---------------------------------------------------
            /// 크리티컬 버프 조절 
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CriticalTimer:
                foreach (var target in targets) {
                    if (target == null || !target.IsAlive) continue;
                    // CriticalTimer carries StringValue, ElseStringValue and delayTime. It is the
                    // only buff in this handler that takes an else addstate.
                    var cri = new CriticalTimer( function.EffectValue, function.Duration, function.keyId + function.label ) ;
                    cri.isResistable = function.isResistable;
                    cri.isAntiResist = function.isAntiResist;
                    cri.isIgnoreTimescale = function.isIgnoreTimeScale;


                    cri.bufficon = function.Bufficon;
                    cri.bufftype = function.bufftype;

                    if ( function.Vfx != null ) {
                        cri.vfx = function.Vfx;
                    }

                    cri.stringValue = function.StringValue;
                    cri.elseStringValue = function.ElseStringValue;
                    cri.delayTime = function.delayTime;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( cri, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(cri);
                    }
                }
                break;

			case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.HP_EXTEND:
				foreach (var target in targets) {
					if (target == null || !target.IsAlive) continue;
					// Like the HP branch, this samples baseStat at cast time, but it sets no tick,
					// bounds or crit data.
					var hp = new HPExtnedBuff( function.EffectValue, function.Duration, function.keyId + function.label );
					hp.baseStat = GetBaseStat(owner, target, function.valueTarget, function.isOwner);
                    if ( function.Vfx != null ) {
                        hp.vfx = function.Vfx;
                    }

					hp.bufficon = function.Bufficon;
                    hp.bufftype = function.bufftype;
                    hp.isResistable = function.isResistable;
                    hp.isAntiResist = function.isAntiResist;
                    hp.isStackable = function.isStackable;
                    hp.isIgnoreTimescale = function.isIgnoreTimeScale;

                    target.BuffManager.ApplyNewBuff_WithUnitAttackSpeed( hp, owner.GetSaftyMotionSpeed() );
                    if (isWR) {
                        BattleWorldManager.Shared.addbuffs.Add(hp);
                    }
                }
    			break;
			case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Force_Kill:
				foreach (var target in targets) {
					if (target == null || !target.IsAlive) continue;
					// ForceKill runs on every live target, and no resist flag is checked in this
					// branch.
					target.ForceKill();
				}
				break;

			case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ForceRemoveBuffs:
				foreach (var target in targets) {
					if (target == null || !target.IsAlive) continue;
					// GetBuffsWithHash collects the target's buffs that match checkHashcode, so
					// buffs placed by other passives that share the hash are ended as well.
					var checklist = target.BuffManager.GetBuffsWithHash( function.checkHashcode );

					if ( checklist.Count > 0 ) {
						foreach (var check in checklist) {
							// Matching buffs are marked dead with no time left, and the buff
							// manager handles their removal on its next update.
							check.leftActiveDurationSec = 0.0f;
                            check.currentState = BaseBuff.State.DEAD;
						}
					}
				}
				break;

			case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Pull:
				foreach (var target in targets) {
					if (target == null || !target.IsAlive) continue;
					// Units without a MoveManager are skipped. EffectValue and isAntiResist are
					// passed straight on.
					if (target.MoveManager != null) {
                        target.MoveManager.HandlePulled( function.EffectValue, function.isAntiResist );
					}
				}
				break;

			case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Push:
				foreach (var target in targets) {
					if (target == null || !target.IsAlive) continue;
					if (target.MoveManager != null) {
                        // Same as Pull, but through HandlePushed.
                        target.MoveManager.HandlePushed( function.EffectValue, function.isAntiResist );
					}
				}
				break;

            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Fly:
				foreach (var target in targets) {
					if (target == null || !target.IsAlive) continue;
					if (target.MoveManager != null) {
                        // Same as Pull, but through HandleFlying.
                        target.MoveManager.HandleFlying( function.EffectValue, function.isAntiResist );
					}
				}
				break;

            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ModifyDuration:
                foreach (var target in targets) {
                    if (target == null || !target.IsAlive) {
                        continue;
                    }
                    // Example: EffectValue -2 on a buff with 5 seconds left leaves 3. A buff with
                    // 1 second left goes to -1, because this branch does not clamp the result.
                    var checklist = target.BuffManager.GetBuffsWithHash(function.checkHashcode);

                    if (checklist.Count > 0) {
                        foreach (var check in checklist) {
                            // EffectValue is added to the time left, so a negative value shortens
                            // matching buffs.
                            check.leftActiveDurationSec += function.EffectValue;
                        }
                    }
                }
                break;
        }
    }
}

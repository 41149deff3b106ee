/*
 * Turns add-state keys and passive-skill handler functions into battle effects, along with the
 * data those effects need. An add-state key is looked up in LocalDatabase. Each of its functions
 * is stamped with that key and the definition's Bufficon, then sent to HandleOnHitPassive or
 * HandleOnFirePassive. The stamped keyId is what weapon-option hookers match on when they
 * overwrite fields of a function, and a hooker's label can narrow that match. Supporting lookups
 * turn a target category into a list of units and a value-target enum into a stat read from the
 * owner or the target. Stat functions are mapped onto a buff property type with a tagged uniqueID.
 * The class holds no state here: everything comes from the shared singletons or from the objects
 * passed in.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public static partial class PassiveSkillHandler
{


    
    /// <summary>
    /// Fires every handler function of the AddStateDefinition stored under key. It returns without
    /// doing anything when key is null or empty, when no definition exists for it, or when the
    /// definition has no Handler. Only the on-hit path receives target and the hit data (userId,
    /// isCritical, criticalPower, additiveVamp); functions routed the other way never see those
    /// arguments.
    /// </summary>
    public static void InvokeOtherAddstate(string key,BattleUnit owner,BattleUnit target=null,int level=1,long userId=-1,bool isCritical=false,float criticalPower=0.0f,float additiveVamp=0.0f)
    {
        if (string.IsNullOrEmpty (key))
            return;
        var parent = LocalDatabase.Shared.GetDefinition<AddStateDefinition>(key);
        if (parent == null)
            return;
        if(parent.Handler==null)
        {
            return;
        }
        foreach(var handle in parent.Handler.functions)
        {
            // keyId is set before dispatch so that UpdateWeaponExclusive can match a hooker's
            // targetId against this function. Because fields are assigned on the foreach variable,
            // the function is a reference type, so this writes into the object held in the
            // definition's list.
            handle.keyId = key;
            // Every function of one definition receives the same Bufficon value taken from the
            // parent definition.
            handle.Bufficon = parent.Bufficon;
            
            // ENEMY_ONHIT and ON_HEAL functions need the unit that was hit or healed, so they go
            // through HandleOnHitPassive. Every other target value, including ENEMY and ALL, goes
            // to HandleOnFirePassive.
            if(handle.Target==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY_ONHIT||handle.Target==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ON_HEAL)
            {
                // target may still be null here, since it defaults to null. GetTargets handles
                // that for ENEMY_ONHIT by returning an empty list.
                HandleOnHitPassive(handle,owner,target,level,userId,isCritical,criticalPower,additiveVamp);
            }else
            {
                // Only owner and level are forwarded, with a constant false as the last argument.
                HandleOnFirePassive(handle,owner,level,false);
            }
        
        }


    }


    /// <summary>
    /// Returns the stat a passive value scales with, read from owner when isOwner is true and from
    /// target otherwise. Only the chosen unit is read, so the other one may be null. The chosen
    /// unit must be non-null for every case except UNKNOWN and the default. UNKNOWN, and any value
    /// target without a case, keep the starting value 1.0.
    /// </summary>
    public static float GetBaseStat(BattleUnit owner,BattleUnit target,PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget valueTarget,bool isOwner)
    {
        // 1.0 is the result for UNKNOWN and for unmatched value targets, so those never touch
        // either unit.
        float viewBaseStat= 1.0f;
        if(isOwner)
        {
            switch (valueTarget)
            {
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.UNKNOWN:
                    {
                       viewBaseStat= 1.0f;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.AtkDmg:
                    {
                         // AtkDmg reads AttackDamage, while BaseAtkDmg below reads PureAtkDmg.
                         // Def/BaseDef and Rst/BaseRst are split the same way, so a function can
                         // scale with either the current or the pure value.
                         viewBaseStat= owner.AttackDamage;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseAtkDmg:
                    {
                        
                        viewBaseStat=owner.PureAtkDmg;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_PROB:
                    {
                        
                        // Crit rate and crit power come from BaseProps and are cast to float. Most
                        // other stats here are read straight from properties on the unit.
                        viewBaseStat=(float)owner.BaseProps.criticalRate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_DMG:
                    {
                        
                        viewBaseStat=(float)owner.BaseProps.criticalPower;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_DEF:
                    {
                        
                        viewBaseStat= owner.NormalPenetrate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_RST:
                    {
                        
                        viewBaseStat= owner.MagicPenetrate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def:
                    {
                        
                        viewBaseStat= owner.Defense;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst:
                    {
                        
                        viewBaseStat= owner.Resist;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseDef:
                    {
                        
                        viewBaseStat= owner.PureDefense;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseRst:
                    {
                        
                        viewBaseStat=owner.PureResist;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.DODGE:
                    {
                        
                        viewBaseStat= owner.Dodge;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HITRATE:
                    {
                        
                        viewBaseStat=owner.HitRate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.VAMP:
                    {
                        
                        viewBaseStat= owner.VampRate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HP:
                    {
                        
                        // HP reads BaseProps.pureMaxHP, a different source from MAXHP below, which
                        // reads MaxHP. Choose between the two value targets with that in mind.
                        viewBaseStat= (float)owner.BaseProps.pureMaxHP;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.DealtHP:
                    {
                        
                        // DealtHP is the share of maximum HP the unit has lost, (MaxHP -
                        // CurrentHp) / MaxHP. A unit at full health gives 0, and one at zero HP
                        // gives 1.
                        viewBaseStat=(owner.MaxHP-owner.CurrentHp)/owner.MaxHP;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.MAXHP:
                    {
                        
                        viewBaseStat= owner.MaxHP;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CurrentHP:
                    {
                        
                        viewBaseStat= owner.CurrentHp;
                        break;
                    }
                default:
                    break;
            }
        }else
        {
            // Mirrors the owner branch case for case but reads target. A new value target needs a
            // case in both branches, or one side falls back to 1.0.
            switch (valueTarget)
            {
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.UNKNOWN:
                    {
                       viewBaseStat= 1.0f;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.AtkDmg:
                    {
                         viewBaseStat= target.AttackDamage;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseAtkDmg:
                    {
                        viewBaseStat=target.PureAtkDmg;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_PROB:
                    {
                        viewBaseStat=(float)target.BaseProps.criticalRate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_DMG:
                    {
                        viewBaseStat=(float)target.BaseProps.criticalPower;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_DEF:
                    {
                        viewBaseStat= target.NormalPenetrate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_RST:
                    {
                        viewBaseStat= target.MagicPenetrate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def:
                    {
                        viewBaseStat= target.Defense;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst:
                    {
                        viewBaseStat= target.Resist;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseDef:
                    {
                        viewBaseStat= target.PureDefense;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.BaseRst:
                    {
                        viewBaseStat=target.PureResist;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.DODGE:
                    {
                        viewBaseStat= target.Dodge;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HITRATE:
                    {
                        viewBaseStat=target.HitRate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.VAMP:
                    {
                        viewBaseStat= target.VampRate;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HP:
                    {
                        viewBaseStat= (float)target.BaseProps.pureMaxHP;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.DealtHP:
                    {
                        // Same lost-HP ratio as the owner branch, computed on target.
                        viewBaseStat=(target.MaxHP-target.CurrentHp)/target.MaxHP;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.MAXHP:
                    {
                        viewBaseStat= target.MaxHP;
                        break;
                    }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CurrentHP:
                    {
                        viewBaseStat= target.CurrentHp;
                        break;
                    }
                default:
                    break;
            }
        }
        return viewBaseStat;
    }


    /// <summary>
    /// Resolves a PassiveSkillTarget to the units an effect applies to. The single-unit cases
    /// (front, back, on-hit, oneself, summoner) add their unit only when it is non-null and
    /// IsAlive, so they can return an empty list. Target values without a case return the empty
    /// list created first. Many cases read owner.ArmySide, owner.OppositeArmySide or
    /// owner.ownerUniqueID, so owner must be non-null for them; ONESELF is the only case that
    /// checks owner for null.
    /// </summary>
    static List<BattleUnit> GetTargets(BattleUnit owner,PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget target,BattleUnit onHitTarget=null)
    {
        // SUMMONER and SUMMONED_CREATURES add to this initial list, and it is what unmatched
        // targets return.
        List<BattleUnit> retlist=new List<BattleUnit>();
        switch(target)
        {
            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALL:
            // ALL, ALLY and ENEMY return whatever list BattleWorldManager produces, with no
            // further filtering here.
            retlist = BattleWorldManager.Shared.GetAllAliveUnits();
            break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY:
            retlist = BattleWorldManager.Shared.GetUnits(owner.ArmySide, true);
            break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY_FRONT:
            retlist = new List<BattleUnit>();
            // If the front-line unit is null or dead, no other unit is chosen in its place and the
            // list stays empty. The back-line cases below behave the same way.
            BattleUnit unit= BattleWorldManager.Shared.GetFrontLineUnit(owner.ArmySide, null);
            if(unit!=null&&unit.IsAlive)
            {
                retlist.Add(unit);
            }
            break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY_BACK:
            retlist = new List<BattleUnit>();
            BattleUnit backunit= BattleWorldManager.Shared.GetBackLineUnit(owner.ArmySide, null);
            if(backunit!=null&&backunit.IsAlive)
            {
                retlist.Add(backunit);
            }
            break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY:
            // ENEMY uses OppositeArmySide with the same call ALLY uses, so the two differ only in
            // the side passed.
            retlist = BattleWorldManager.Shared.GetUnits(owner.OppositeArmySide, true);
            break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY_FRONT:
            retlist = new List<BattleUnit>();
            BattleUnit enemyUnit= BattleWorldManager.Shared.GetFrontLineUnit(owner.OppositeArmySide, null);
            if(enemyUnit!=null&&enemyUnit.IsAlive)
            {
                retlist.Add(enemyUnit);
            }
            break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY_BACK:
            retlist = new List<BattleUnit>();
            BattleUnit backUnit= BattleWorldManager.Shared.GetBackLineUnit(owner.OppositeArmySide, null);
            if(backUnit!=null&&backUnit.IsAlive)
            {
               retlist.Add(backUnit);
            }
            break;
        // onHitTarget is used only by this case. A null or no-longer-alive onHitTarget gives an
        // empty list.
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY_ONHIT:
            retlist = new List<BattleUnit>();
            if(onHitTarget!=null&&onHitTarget.IsAlive)
            {
                retlist.Add(onHitTarget);
            }
            break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ONESELF:
            retlist = new List<BattleUnit>();
            if(owner!=null&&owner.IsAlive)
                retlist.Add (owner);
            break;

        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.LEADER:
                retlist = new List<BattleUnit>();
                
                // For LEADER, the side is chosen by membership in BattleContext's heroes rather
                // than by ArmySide. An owner found in GetHeroes gets the alive leaders among the
                // heroes; any other owner gets the alive leaders of GetAnotherParty. If several
                // alive units have isLeader set, all of them are returned.
                if(BattleContext.Shared.GetHeroes().IndexOf(owner)!=-1)
                {
                    foreach(var l in BattleContext.Shared.GetHeroes())
                    {
                        if(l!=null&&l.IsAlive&&l.isLeader)
                        {
                            retlist.Add(l);
                        }
                    }
                }else
                {
                    // When GetAnotherParty returns null, the LEADER list stays empty for a
                    // non-hero owner.
                    if(BattleContext.Shared.GetAnotherParty()!=null)
                    {
                        foreach(var l in BattleContext.Shared.GetAnotherParty())
                        {
                            if(l!=null&&l.IsAlive&&l.isLeader)
                            {
                                retlist.Add(l);
                            }
                        }
                    }
                }
                 break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY_EXCEPT:
            retlist = BattleWorldManager.Shared.GetUnits(owner.ArmySide, true);
            // Remove drops the first occurrence of owner from the list GetUnits returned and
            // changes nothing if owner is absent. It edits that returned list in place.
            retlist.Remove(owner);
            break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.SUMMONER:
            // An ownerUniqueID of -1 marks a unit with no summoner, so the lookup is skipped and
            // the list stays empty.
            if(owner.ownerUniqueID!=-1)
            {
                // The summoner is looked up by unique ID and added only if it still exists and
                // IsAlive.
                BattleUnit ownerUnit=BattleWorldManager.Shared.GetUnit(owner.ownerUniqueID);
                if(ownerUnit!=null&&ownerUnit.IsAlive)
                {
                    retlist.Add(ownerUnit);
                }
            }
            break;
        case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.SUMMONED_CREATURES:
            
            // Summoned creatures are found by scanning only the owner's own side for units whose
            // ownerUniqueID equals owner.UniqueID.
            foreach(var s in BattleWorldManager.Shared.GetUnits(owner.ArmySide, true))
            {
                if(s.ownerUniqueID==owner.UniqueID)
                {
                    retlist.Add(s);
                }
            }
            break;
        default:
            break;
        }
        return retlist;
    }
    


    /// <summary>
    /// Applies weapon-option overrides to one handler function in place and returns nothing; the
    /// caller sees the changes through function. key selects the WeaponOptionDefinition. A hooker
    /// applies only when its targetId equals function.keyId and, if its label is non-empty, that
    /// label also equals function.label. Hookers run in list order, so when two change the same
    /// field the later one wins.
    /// </summary>
    public static void UpdateWeaponExclusive(string key,PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function)
    {
        WeaponOptionDefinition weaponExclusive = LocalDatabase.Shared.GetDefinition<WeaponOptionDefinition>(key);
        if (weaponExclusive == null)
             return;
        if(weaponExclusive.addHooker.Count==0)
            return;
        foreach(var hooker in weaponExclusive.addHooker)
        {
            // InvokeOtherAddstate sets keyId to the add-state key, so for those functions targetId
            // names the definition key the function came from.
            if(function.keyId!=hooker.targetId)
                continue;
            // A null or empty label makes the hooker apply to every function with a matching
            // keyId.
            if(!string.IsNullOrEmpty(hooker.label))
            {
                if(function.label!=hooker.label)continue;
            }
            // Each hooker overwrites exactly one field, chosen by targetObject. String-typed
            // fields take changeString, and numeric ones take changeValue.
            switch(hooker.targetObject)
            {
                case WeaponContertDefinition.TargetObject.ID:
                {

                     
                   // Enum.Parse matches case-sensitively and throws ArgumentException when
                   // changeString names no member of the enum. An exception here stops the loop,
                   // so later hookers are not applied.
                   function.Id=(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID)Enum.Parse(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID),hooker.changeString);
                   break;
                    
                }
                case WeaponContertDefinition.TargetObject.TARGET:
                {
                   // Target is the field InvokeOtherAddstate tests to choose between
                   // HandleOnHitPassive and HandleOnFirePassive, so changing it can change the
                   // route a function takes.
                   function.Target=(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget)Enum.Parse(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget),hooker.changeString);
                   break;
                }
                case WeaponContertDefinition.TargetObject.ADDTARGET:
                {
                   // ADDTARGET writes effectTarget, a field separate from Target, using the same
                   // enum.
                   function.effectTarget=(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget)Enum.Parse(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget),hooker.changeString);
                   break;
                }
                case WeaponContertDefinition.TargetObject.SKILLNAME:
                {
                   function.SkillName=hooker.changeString;
                   // checkHashcode is recomputed from the new SkillName right after the name is
                   // set. Without this, the hash would still describe the old name.
                   function.checkHashcode=AddStateDefinition.GetHashCode(function.SkillName);
                   break;
                }
                case WeaponContertDefinition.TargetObject.SKILLPOWER:
                {
                   // The (int) cast drops any fractional part, so 2.9 becomes 2. ACTIVETIME and
                   // LIMITCOUNT are converted the same way, while VALUE, DURATION, ACTIVEPROB and
                   // LIMITTIME take changeValue unconverted.
                   function.SkillPower=(int)hooker.changeValue;
                    break;
                }
                case WeaponContertDefinition.TargetObject.STRINGVALUE:
                {
                   function.StringValue=hooker.changeString;
                   break;
                }
                case WeaponContertDefinition.TargetObject.ELSESTRING:
                {
                   function.ElseStringValue=hooker.changeString;
                    break;
                }
                case WeaponContertDefinition.TargetObject.VALUE:
                {
                   function.EffectValue=hooker.changeValue;
                   break;
                }
                case WeaponContertDefinition.TargetObject.DURATION:
                {
                   function.Duration=hooker.changeValue;
                   break;
                }
                case WeaponContertDefinition.TargetObject.ACTIVETIME:
                {
                   function.active_time=(int)hooker.changeValue;
                   break;
                }
                case WeaponContertDefinition.TargetObject.ACTIVEPROB:
                {
                   function.prob=hooker.changeValue;
                   break;
                }
                case WeaponContertDefinition.TargetObject.LIMITTIME:
                {
                   function.limit_time=hooker.changeValue;
                   break;
                }
                case WeaponContertDefinition.TargetObject.LIMITCOUNT:
                {
                   function.limit_count=(int)hooker.changeValue;
                   break;
                }
               
                case WeaponContertDefinition.TargetObject.VALUETARGET:
                {
                   // valueTarget is the field SetIsRatio compares against, so this override can
                   // change whether that method returns true.
                   function.valueTarget=(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget)Enum.Parse(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget),hooker.changeString);
                  
                   break;
                }
                case WeaponContertDefinition.TargetObject.VFX:
                {
                   function.Vfx=hooker.changeString;
                   break;
                }
                // Any other TargetObject leaves function unchanged for this hooker.
                default:
                    break;
            }
            
        }
    }
   

    /// <summary>
    /// Points buff at the BuffPropType that matches function.Id and prefixes buff.uniqueID with a
    /// tag for that stat; for example, uniqueID "A1" on an AtkDmg function becomes "ATK_DMG_A1".
    /// Returns true only when isOwner is false and valueTarget names the same stat as the buff. A
    /// Def function with valueTarget Def and isOwner false returns true; the same function with
    /// valueTarget AtkDmg returns false. buff is modified even when the result is false.
    /// </summary>
    public static bool SetIsRatio(StatBuff buff,PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction function)
    {
        bool retIsRatio=false;
        // An Id with no case leaves buff untouched and returns false. Each call adds one more
        // prefix, so calling this twice on the same buff gives "ATK_DMG_ATK_DMG_A1"; call it once
        // per buff.
        switch(function.Id)
            {
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AtkDmg:
                {
                    buff.buffID=BuffPropType.ATTACK_DAMAGE;
                    buff.uniqueID="ATK_DMG_"+buff.uniqueID;
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.AtkDmg)
                    {
                        retIsRatio=true;
                    }
                    
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.AtkSpd:
                {
                   // AtkSpd, ResistKnockBack, ResistDebuff, ResistStun, InterruptBuff, HealAmount,
                   // Resilience and MotionSpeed set the type and prefix but have no ratio check,
                   // so they always return false.
                   buff.buffID=BuffPropType.ATTACK_PER_SEC;
                    buff.uniqueID="ATK_SPD_"+buff.uniqueID;

                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Def:
                {
                   buff.buffID=BuffPropType.DEFENSE;
                   buff.uniqueID="DEFENSE_"+buff.uniqueID;
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def)
                    {
                        retIsRatio=true;
                    }
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Rst:
                {
                   buff.buffID=BuffPropType.RESIST;
                   buff.uniqueID="RESIST_"+buff.uniqueID;
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst)
                    {
                        retIsRatio=true;
                    }
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.PENETRATE_DEF:
                {
                    buff.buffID=BuffPropType.NORMAL_PENETRATE;
                    buff.uniqueID="NORMAL_PEN_"+buff.uniqueID;
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_DEF)
                    {
                        retIsRatio=true;
                    }
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.PENETRATE_RST:
                {
                     buff.buffID=BuffPropType.MAGIC_PENETRATE;
                    buff.uniqueID="MAGIC_PEN_"+buff.uniqueID;
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_RST)
                    {
                        retIsRatio=true;
                    }
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CRIT_PROB:
                {
                     buff.buffID=BuffPropType.CRITICAL_RATE;
                     buff.uniqueID="CRIT_RATE_"+buff.uniqueID;
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_PROB)
                    {
                        retIsRatio=true;
                    }
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.CRIT_DMG:
                {
                    buff.buffID=BuffPropType.CRITICAL_POWER;
                    buff.uniqueID="CRIT_POWER_"+buff.uniqueID;
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_DMG)
                    {
                        retIsRatio=true;
                    }
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.VAMP:
                {
                    buff.buffID=BuffPropType.VAMP_RATE;
                    buff.uniqueID="VAMP_"+buff.uniqueID;
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.VAMP)
                    {
                        retIsRatio=true;
                    }
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistKnockBack:
                {
                    buff.buffID=BuffPropType.RESIST_KNOCKBACK;
                    buff.uniqueID="RST_KNOCKBACK_"+buff.uniqueID;
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistDebuff:
                {
                    buff.buffID=BuffPropType.RESIST_DEBUFF;
                     buff.uniqueID="RST_DEBUFF_"+buff.uniqueID;
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.ResistStun:
                {
                     buff.buffID=BuffPropType.RESIST_STUN;
                      buff.uniqueID="RST_STUN_"+buff.uniqueID;
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.InterruptBuff:
                {
                    buff.buffID=BuffPropType.INTERRUPT_BUFF;
                     buff.uniqueID="INTERRUPT_"+buff.uniqueID;
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.HealAmount:
                {
                    buff.buffID=BuffPropType.HEAL_AMOUNT;
                     buff.uniqueID="HEAL_AMOUNT_"+buff.uniqueID;
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Resilience:
                {
                    buff.buffID=BuffPropType.RESILIENCE;
                     buff.uniqueID="RESILIENCE_"+buff.uniqueID;
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.Dodge:
                {
                    buff.buffID=BuffPropType.DODGE;
                     buff.uniqueID="DODGE_"+buff.uniqueID;
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.DODGE)
                    {
                        retIsRatio=true;
                    }
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.HitRate:
                {
                    buff.buffID=BuffPropType.HIT_RATE;
                     buff.uniqueID="HIT_RATE_"+buff.uniqueID;
                    // The Id is HitRate, but the value target it is compared with is spelled
                    // HITRATE.
                    if(!function.isOwner&&function.valueTarget==PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HITRATE)
                    {
                        retIsRatio=true;
                    }
                    break;
                }
                case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.MotionSpeed:
                {
                   buff.buffID=BuffPropType.MOTION_SPEED;
                     buff.uniqueID="MOTION_SPD_"+buff.uniqueID;
                    break;
                }
            }
     return retIsRatio;
    }

}

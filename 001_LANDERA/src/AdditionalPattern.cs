/*
 * Runs one data-defined conditional effect for a battle unit that is driven by a sequential
 * pattern runner. Each tick, AdvanceTime adds to a timer. While the pattern is neither activated
 * nor blocked, it tests only the first handler's condition. That condition reads the unit's damage
 * and hit counters, its HP ratio, the runner's reset count and sequence index, or elapsed time.
 * When the test passes, HandleEffect applies every handler's effect to its targets, mostly as
 * buffs that are kept in a list so RemoveEffect can end them. Each buff's finish event calls
 * ResetCondition, which clears the matching counter and sets isRepeatable, the gate these paths
 * share, back on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdditionalPattern
{
	/// <summary>
	/// Supplies the handlers. handler[0]'s condition gates activation and also picks what
	/// ResetCondition and ResetConditionCheck reset, so the list needs at least one entry.
	/// </summary>
	public AdditionalPatternDefinition Definition;
	/// <summary>
	/// Source of numReset and CurrentSequenceIndex for the sequence conditions. It is also the
	/// target of SPup and of UseSkill's switch to WAIT, and it holds the single name panel shown
	/// for this unit.
	/// </summary>
	public BattleActionSequentialPatternRunner runner;
    public BattleUnit unit;
    
    /// <summary>
    /// Set by the first successful activation. Within this class only Init clears it, so
    /// AdvanceTime tests the condition again only after Init.
    /// </summary>
    public bool isActivated;
    /// <summary>
    /// Cleared while an activation's effect is pending or after a one-shot condition (REMAIN_HP,
    /// HIT_COUNT_*) fires. ResetCondition turns it back on for the resettable conditions.
    /// </summary>
    public bool isRepeatable;
    /// <summary>
    /// Accumulates on every AdvanceTime call, whether activated or not. TIME compares against it
    /// and zeroes it when firing.
    /// </summary>
    private float elapsedTime;
	/// <summary>
	/// Reset count at the last SEQUENCE or SEQUENCE_LINK firing, so the same count can't fire on a
	/// later tick.
	/// </summary>
	private int lastFiredNumReset = 0;
	/// <summary>
	/// Sequence index at the last SEQUENCE_SKILL firing. -1 means none, and ResetConditionCheck
	/// restores it.
	/// </summary>
	private int skillIndex = -1;
    /// <summary>
    /// Every buff applied by HandleEffect across all activations. It is never emptied here, so
    /// RemoveEffect also revisits entries from earlier activations.
    /// </summary>
    List<BaseBuff> buffs = new List<BaseBuff>();

	/// <summary>
	/// Must run before the first AdvanceTime so the pattern starts unactivated and open for
	/// checking. It does not reset the unit counters, skillIndex or lastFiredNumReset.
	/// </summary>
	public void Init()
    {
		this.elapsedTime = 0.0f;
		this.isActivated = false;
		this.isRepeatable = true;
	}

	public void AdvanceTime(float dt_sec)
    {
        this.elapsedTime += dt_sec;
		if (!this.isActivated && this.isRepeatable)
        {
			// Only the first handler's condition is tested; the other handlers contribute effects
			// only.
			if (this.CheckCondition(Definition.handler[0], dt_sec))
            {
                this.HandleEffect();

                if (!isActivated)
                {
                    // The name panel and description banner are shown before isActivated is set,
                    // so they appear together with the activation.
                    ShowPassiveName();
                    ShowDescription();
                }
				
                this.isActivated = true;
            }
        }
	}

	public bool CheckCondition(AdditionalPatternDefinition.AdditionalPatternHandler handler, float dt_sec)
    {
		switch (handler.patternCondition)
        {
			// ALWAYS matches nothing here and falls through to return false.
			case AdditionalPatternDefinition.PatternCondition.ALWAYS:
				break;
			case AdditionalPatternDefinition.PatternCondition.HIT_BY_MAGIC:
                if (unit.damagedMagic >= handler.conditionValue)
                {
					return true;
                }
				break;
			case AdditionalPatternDefinition.PatternCondition.HIT_BY_NORMAL:
                if (unit.damagedNormal >= handler.conditionValue)
                {
					return true;
                }
				break;
			// Compares CurrentHp / MaxHP with conditionValue. A pass also clears isRepeatable, and
			// ResetCondition has no REMAIN_HP case to set it back.
			case AdditionalPatternDefinition.PatternCondition.REMAIN_HP:
                if (unit.CurrentHp / unit.MaxHP <= handler.conditionValue)
                {
                    isRepeatable = false;
					
					return true;
                }
				break;
			case AdditionalPatternDefinition.PatternCondition.SEQUENCE:
				// Fires each time numReset reaches a multiple of conditionValue, e.g. 3 fires at
				// 3, 6, 9; lastFiredNumReset keeps the same count from firing twice. A
				// conditionValue of 0 divides by zero.
				if(runner.numReset%(int)handler.conditionValue == 0 && lastFiredNumReset != runner.numReset ) 
                {
					lastFiredNumReset = runner.numReset;
					return true;
				}
				break;
			case AdditionalPatternDefinition.PatternCondition.SEQUENCE_LINK:
				// Maps numReset onto a 1..conditionValueMax cycle and fires when the position
				// equals conditionValue. A reset on an exact multiple counts as position max, not
				// 0. For example, max 3 and value 2 fire at resets 2, 5 and 8. A max of 0 or a
				// reset count of 0 never fires.
				if(handler.conditionValueMax != 0 && runner.numReset != 0 && lastFiredNumReset != runner.numReset)
				{
					int temp = runner.numReset%(int)handler.conditionValueMax;
					
					if(temp == 0) temp = (int)handler.conditionValueMax;

					if(temp == handler.conditionValue)
                    {
						lastFiredNumReset = runner.numReset;
						return true;
					}
				}
				break;
			case AdditionalPatternDefinition.PatternCondition.SEQUENCE_SKILL:
				// Fires once when the runner reaches step conditionValue. skillIndex then blocks
				// repeats at that step until ResetConditionCheck sets it back to -1.
				if(runner.CurrentSequenceIndex >= 0 && skillIndex != runner.CurrentSequenceIndex)
                {
					if(runner.CurrentSequenceIndex == handler.conditionValue)
                    {
						skillIndex = runner.CurrentSequenceIndex;
						return true;
					}
				}
				break;
			case AdditionalPatternDefinition.PatternCondition.TIME:
				// Elapsed time is zeroed on firing, so with a value of 5 the condition can pass at
				// most once every 5 seconds.
				if(this.elapsedTime >= handler.conditionValue)
                {
					elapsedTime = 0;
					return true;
				}
				break;
			case AdditionalPatternDefinition.PatternCondition.HIT_COUNT_NORMAL:
				// Hit-count conditions are one-shot until ResetCondition zeroes the unit's counter
				// and re-enables them.
				if(unit.hittedCountNormal >= handler.conditionValue)
                {
					isRepeatable = false;
					return true;
				}
				break;
			case AdditionalPatternDefinition.PatternCondition.HIT_COUNT_MAGIC:
				if(unit.hittedCountMagic >= handler.conditionValue)
                {
					isRepeatable = false;
					return true;
				}
				break;
			default:
				break;
		}
		return false;
	}
	
	/// <summary>
	/// Only SEQUENCE_SKILL keeps per-step state to clear; all other conditions are left unchanged.
	/// </summary>
	public void ResetConditionCheck()
    {
		switch(Definition.handler[0].patternCondition)
        {
			case AdditionalPatternDefinition.PatternCondition.SEQUENCE_SKILL:
				skillIndex = -1;
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Clears isRepeatable first; a finishing buff's ResetCondition call is what sets it back. Each
	/// handler resolves its own targets and effect, so one activation can apply several effects.
	/// </summary>
	public void HandleEffect()
    {
		isRepeatable = false;
		
		foreach(AdditionalPatternDefinition.AdditionalPatternHandler handler in Definition.handler)
        {
			List<BattleUnit> units = GetTargets(handler);

			// An unrecognised target skips the handler entirely, even for effects such as SPup or
			// UseSkill that never read the list.
			if (units == null)
            {
				continue;
            }
			
			switch(handler.patternEffect)
            {
				case AdditionalPatternDefinition.PatternEffect.AtkDmg:
				case AdditionalPatternDefinition.PatternEffect.AtkSpd:
				case AdditionalPatternDefinition.PatternEffect.DEF:
				case AdditionalPatternDefinition.PatternEffect.RESIST:
				case AdditionalPatternDefinition.PatternEffect.PENETRATE_DEF:
				case AdditionalPatternDefinition.PatternEffect.PENETRATE_RST:
				case AdditionalPatternDefinition.PatternEffect.ResistDebuff:
					foreach(BattleUnit u in units)
                    {
						StatBuff buff = new StatBuff(handler.effectValue, handler.duration, Definition.id);
						// GetBaseStat reads the stat named by valueTarget, given the source unit
						// and this target. SetIsRatio then decides whether that stat scales the
						// buff value.
						float baseStat = PassiveSkillHandler.GetBaseStat(unit, u, handler.valueTarget, false);
						// The onFinished hook lets an expiring buff reopen the condition through
						// ResetCondition. Every buff type below repeats this, except the
						// ChangeSkill buff.
						buff.onFinished += ResetCondition;
						buff.vfx = handler.vfx;
						buff.isResistable = handler.isResistable;
						buff.bufficon = Definition.buffIcon;
						buff.bufftype = Definition.bufftype;
						bool isRatioInit = SetIsRatio(buff, handler);
					  
					  
					    // A ratio buff keeps its value as a fraction of the buffed stat. Otherwise
					    // the value becomes a flat amount: for example, a ratio of 0.1 with a base
					    // stat of 200 gives 20.
					    if (isRatioInit)
					  {
					  	  buff.isRatioBuff = true;
					  }
					  else{
					  	  buff.isRatioBuff = false;
					  	  buff.effectRatio = buff.effectRatio * baseStat;
					  }
					  

						u.BuffManager.ApplyNewBuff(buff);
					  
						buffs.Add(buff);
					}
					break;
				
				case AdditionalPatternDefinition.PatternEffect.HP:
					foreach(BattleUnit u in units)
                    {
						HPBuff buff = new HPBuff(handler.effectValue, handler.duration, Definition.id);
						// HP buffs carry the base stat in their own field instead of scaling the
						// value here.
						buff.baseStat = PassiveSkillHandler.GetBaseStat(unit, u, handler.valueTarget, false);
						buff.onFinished += ResetCondition;
						buff.vfx = handler.vfx;
						buff.isResistable = handler.isResistable;
						buff.bufficon = Definition.buffIcon;
						buff.bufftype = Definition.bufftype;
						u.BuffManager.ApplyNewBuff(buff);
						
						buffs.Add(buff);
					}
					break;
				
				case AdditionalPatternDefinition.PatternEffect.COUNTER_NORMAL:
					foreach(BattleUnit u in units)
                    {
						CounterNormalBuff buff = new CounterNormalBuff(handler.effectValue, handler.duration, Definition.id);
						// The effect value doubles as the counter's activation count, truncated to
						// int, so 2.7 becomes 2.
						buff.activateCount = (int)handler.effectValue;
						buff.skillName = handler.skillName;
						buff.onFinished += ResetCondition;
						buff.vfx = handler.vfx;
						buff.isResistable = handler.isResistable;
						buff.bufficon = Definition.buffIcon;
						buff.bufftype = Definition.bufftype;
						u.BuffManager.ApplyNewBuff(buff);
						
						buffs.Add(buff);
					}
					break;
					
				case AdditionalPatternDefinition.PatternEffect.COUNTER_MAGIC:
					foreach(BattleUnit u in units)
                    {
						CounterMagicBuff buff = new CounterMagicBuff(handler.effectValue, handler.duration, Definition.id);
						buff.activateCount = (int)handler.effectValue;
						buff.skillName = handler.skillName;
						buff.onFinished += ResetCondition;
						buff.vfx = handler.vfx;
						buff.isResistable = handler.isResistable;
						buff.bufficon = Definition.buffIcon;
						buff.bufftype = Definition.bufftype;
						u.BuffManager.ApplyNewBuff(buff);

						buffs.Add(buff);
					}
					break;
					
				case AdditionalPatternDefinition.PatternEffect.SPup:
					// Overwrites the runner's SP rate rather than adding to it. It is the effect
					// value times the unit's own base stat. No buff is created, so this handler
					// adds no ResetCondition hook.
					runner.additionalSpPerSec = handler.effectValue * PassiveSkillHandler.GetBaseStat(unit, unit, handler.valueTarget, false);
					break;
					
				case AdditionalPatternDefinition.PatternEffect.UseSkill:

					// The callback given to RunSkill stores the runner's current state in
					// prevState and switches it to WAIT.
					unit.ActionManager.RunSkill(handler.skillName, handler.skillValue, false, false, (o) => {runner.prevState = runner.currentState; runner.currentState = BattleActionSequentialPatternRunner.PatternState.WAIT;}, null);
					break;
				
				case AdditionalPatternDefinition.PatternEffect.Substitute:
					foreach(BattleUnit u in units)
                    {
						// Substitute uses a fixed value of 1, the name "Substitute" and a timer
						// hash code, rather than the definition's id.
						TimerBuff buff = new TimerBuff(1,handler.duration, "Substitute");
						buff.onFinished += ResetCondition;
						buff.vfx = handler.vfx;
						buff.isResistable = handler.isResistable;
						buff.bufficon = Definition.buffIcon;
						buff.hashcode = AddStateDefinition.GetTimerHashCode(AddStateDefinition.TIMER_TYPE.SUBSITUTE);
						u.BuffManager.ApplyNewBuff(buff);
						
						buffs.Add(buff);
					}
					break;
					
				case AdditionalPatternDefinition.PatternEffect.ChangeSkill:
					// Any SKILL_CHANGE buffs already on the unit are removed before the new one is
					// applied.
					List<BaseBuff> oldBuffs = unit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.SKILL_CHANGE);
					
					if(oldBuffs.Count != 0)
                    {
						foreach(BaseBuff b in oldBuffs)
                        {
							unit.BuffManager.RemoveBuff(b.uniqueID);
						}
					}
					
					// Only the first slot whose invoke type is RANGED_FOE is changed; the break
					// ends the search there. The replaced definition is kept in a new Passive, but
					// only when the new skill's key differs.
					foreach(UnitActionManager.SkillSlotData data in unit.ActionManager.skillSlots)
                    {
						if(data.invoketype == SkillInvokeType.RANGED_FOE)
                        {
							CharacterSkillDefinition skillDefinition = CharacterSkillDefinition.Get(handler.skillName);
							var p = new Passive(unit);
							
							if(skillDefinition.KeyName != data.definition.KeyName)
                            {
								p.RangedFOESkill = data.definition;
								data.definition = skillDefinition;
							}

							SkillChangeBuff buff = new SkillChangeBuff(handler.effectValue, handler.duration, Definition.id);
							buff.limit_count = 9999999;
							buff.p = p;
							buff.level = handler.skillValue;
							buff.isResistable = handler.isResistable;
							unit.BuffManager.ApplyNewBuff(buff);
							buffs.Add(buff);
							buff.bufftype = Definition.bufftype;
							break;
						}
					}
					
					break;
				
				default:
					break;
			}
		}
	}
	
	/// <summary>
	/// Zeroes the remaining duration of each still-active buff this pattern applied; inactive
	/// entries are left as they are.
	/// </summary>
	public void RemoveEffect()
    {
		foreach(BaseBuff b in buffs)
        {
			if(b.isActive)
            {
				b.leftActiveDurationSec = 0.0f;
			}
		}
	}
	
	/// <summary>
	/// Hooked to each buff's onFinished. It clears the unit counter read by handler[0]'s condition
	/// and sets isRepeatable again. ALWAYS, REMAIN_HP and unlisted conditions keep isRepeatable as
	/// it is.
	/// </summary>
	public void ResetCondition()
    {
		switch(Definition.handler[0].patternCondition)
        {
			case AdditionalPatternDefinition.PatternCondition.ALWAYS:
				break;
			case AdditionalPatternDefinition.PatternCondition.HIT_BY_MAGIC:
				unit.damagedMagic = 0.0f;
				isRepeatable = true;
				break;
			case AdditionalPatternDefinition.PatternCondition.HIT_BY_NORMAL:
				unit.damagedNormal = 0.0f;
				isRepeatable = true;
				break;
			case AdditionalPatternDefinition.PatternCondition.SEQUENCE:
			case AdditionalPatternDefinition.PatternCondition.SEQUENCE_LINK:
			case AdditionalPatternDefinition.PatternCondition.SEQUENCE_SKILL:
				isRepeatable = true;
				break;
			case AdditionalPatternDefinition.PatternCondition.TIME:
				elapsedTime = 0.0f;
				isRepeatable = true;
				break;
			case AdditionalPatternDefinition.PatternCondition.HIT_COUNT_NORMAL:
				unit.hittedCountNormal = 0;
				isRepeatable = true;
				break;
			case AdditionalPatternDefinition.PatternCondition.HIT_COUNT_MAGIC:
				unit.hittedCountMagic = 0;
				isRepeatable = true;
				break;
			default:
				break;
		}
	}
	
	/// <summary>
	/// ALLY asks the battle world for the units on this unit's side, passing true. ONESELF returns
	/// a one-item list. Any other value gives null, which HandleEffect skips.
	/// </summary>
	private List<BattleUnit> GetTargets(AdditionalPatternDefinition.AdditionalPatternHandler handler)
    {
		switch (handler.patternTarget)
        {
			case AdditionalPatternDefinition.PatternTarget.ALLY:
				return BattleWorldManager.Shared.GetUnits(unit.ArmySide, true);
			case AdditionalPatternDefinition.PatternTarget.ONESELF:
				return new List<BattleUnit>() {unit};
			default:
				return null;
		}
	}
	
	/// <summary>
	/// Builds a banner from the description prefab with the localised name and short description,
	/// then slides it in from the right.
	/// </summary>
	public void ShowDescription()
    {
		var descriptionGo = UnityEngine.Object.Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.PassiveDescription)) as GameObject;
		var description = descriptionGo.GetChild("Description");
		
		GameObject name;
		
		// Unlisted icons fall through to the ATK name label.
		switch(Definition.buffIcon)
        {
			default:
			case PassiveSkillDefinition.BuffIcon.ATK:
				name = descriptionGo.GetChild("NameATK21");
				break;
			case PassiveSkillDefinition.BuffIcon.DEF:
				name = descriptionGo.GetChild("NameDEF21");
				break;
			case PassiveSkillDefinition.BuffIcon.SPD:
				name = descriptionGo.GetChild("NameSPD21");
				break;
		}
		
		// Every child except the description and the chosen name label is hidden, so only one name
		// variant shows.
		for(int childIndex = 0; childIndex < descriptionGo.transform.childCount; childIndex++)
        {
			var go = descriptionGo.transform.GetChild(childIndex).gameObject;
			
			if(go == description || go == name)
            {
				continue;
            }
			
			go.SetActive(false);
		}
		
		var descriptionTm = description.GetComponent<tk2dTextMesh>();
		var nameTm = name.GetComponent<tk2dTextMesh>();

		nameTm.text = TextLocaleDefinition.GetCurrentLocaleText(Definition.name);

		string desc = TextLocaleDefinition.GetCurrentLocaleText(Definition.simpleDesc);
		
		// Text is cut to 32 characters and then split after 16 into two lines. For example, 40
		// characters give two lines of 16, and 20 give 16 plus 4.
		if(desc.Length > 32)
        {
			desc = desc.Substring(0, 32);
		}
		
		if(desc.Length > 16)
        {
			desc = string.Format("{0}\n{1}", desc.Substring(0, 16), desc.Substring(16, desc.Length-16));
		}
		
		descriptionTm.text = desc;

		// Both labels are shifted 65 units right and anchored middle-right.
		name.transform.localPosition = name.transform.localPosition.AddXY(new Vector2(65, 0));
		description.transform.localPosition = description.transform.localPosition.AddXY(new Vector2(65, 0));

		nameTm.anchor = TextAnchor.MiddleRight;
		descriptionTm.anchor = TextAnchor.MiddleRight;
		BattleWorldManager.Shared.slideEffectManager.newSlideEffectUnique(descriptionGo, SlideEffectSide.RIGHT, 2.0f, new Vector2(0f, 75f), new Vector2(545f, 60f), 300f);
		
		var slicedSprite = descriptionGo.GetComponent<tk2dSlicedSprite>();
		
		if(slicedSprite != null)
        {
			// The negative y scale mirrors the sliced background vertically.
			slicedSprite.scale = new Vector3(3.0f, -3.0f, 3.0f);
		}
	}
	
	/// <summary>
	/// Spawns a speech panel with the pattern's name, parented to the unit and raised by body
	/// height. A height of 2 places it 300 units up.
	/// </summary>
	public void ShowPassiveName()
    {
		GameObject speechPanelGo = UnityEngine.Object.Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.SpeechPanel)) as GameObject;
		SpeechPanel sp = speechPanelGo.GetComponent<SpeechPanel>();
		
		sp.Set(Definition.name, Definition.buffIcon);
		
		speechPanelGo.transform.parent = unit.transform;
		speechPanelGo.transform.Reset();
		speechPanelGo.transform.localPosition = new Vector3(0.0f, 100.0f * unit.CharacterDefinition.bodyHeight + 100.0f, -400.0f);
		
		// A new panel replaces and destroys the runner's previous one, and makeTime restarts at 0
		// in both branches.
		if(runner.lastName != null)
		{
			UnityEngine.Object.Destroy(runner.lastName);
			runner.lastName = speechPanelGo;
			runner.makeTime = 0.0f;
		}
		else
		{
			runner.lastName = speechPanelGo;
			runner.makeTime = 0.0f;
		}
	}

	/// <summary>
	/// Sets the stat buff's property id and prefixes its uniqueID by effect. It returns true only
	/// when valueTarget names the same stat as the effect (AtkDmg, DEF, RESIST or either
	/// penetrate). AtkSpd and ResistDebuff always return false, so their value is scaled to a flat
	/// amount.
	/// </summary>
	private static bool SetIsRatio(StatBuff buff, AdditionalPatternDefinition.AdditionalPatternHandler function)
    {
		bool isRatioInit = false;
		
		switch (function.patternEffect)
		{
			case AdditionalPatternDefinition.PatternEffect.AtkDmg:
				buff.buffID = BuffPropType.ATTACK_DAMAGE;
				buff.uniqueID = "ATK_DMG_" + buff.uniqueID;
				
				if(function.valueTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.AtkDmg)
                {
					isRatioInit = true;
                }
				break;
				
			case AdditionalPatternDefinition.PatternEffect.AtkSpd:
				buff.buffID = BuffPropType.ATTACK_PER_SEC;
				buff.uniqueID = "ATK_SPD_" + buff.uniqueID;    
				break;
				
			case AdditionalPatternDefinition.PatternEffect.DEF:
				buff.buffID = BuffPropType.DEFENSE;
				buff.uniqueID = "DEFENSE_" + buff.uniqueID;
				
				if(function.valueTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def)
                {
					isRatioInit = true;
                }
				break;
				
			case AdditionalPatternDefinition.PatternEffect.RESIST:
				buff.buffID = BuffPropType.RESIST;
				buff.uniqueID = "RESIST_" + buff.uniqueID;
				
				if(function.valueTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst)
					isRatioInit = true;
				
				break;
			case AdditionalPatternDefinition.PatternEffect.PENETRATE_DEF:
				buff.buffID = BuffPropType.NORMAL_PENETRATE;
				buff.uniqueID = "NORMAL_PEN_" + buff.uniqueID;
				
				if(function.valueTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_DEF)
					isRatioInit = true;
				
				break;
			case AdditionalPatternDefinition.PatternEffect.PENETRATE_RST:
				buff.buffID = BuffPropType.MAGIC_PENETRATE;
				buff.uniqueID = "MAGIC_PEN_" + buff.uniqueID;
				
				if(function.valueTarget == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_RST)
					isRatioInit = true;
				
				break;
			case AdditionalPatternDefinition.PatternEffect.ResistDebuff:
				buff.buffID = BuffPropType.RESIST_DEBUFF;
				buff.uniqueID = "RST_DEBUFF_" + buff.uniqueID;
				
				break;
			
			default:
				break;
		}
		return isRatioInit;
	}
}

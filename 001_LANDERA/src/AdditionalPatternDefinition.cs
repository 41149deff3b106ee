/*
 * Holds one conditional pattern read from remote data. That covers its id, display name, icon,
 * speech panel, short description, buff type and an ordered list of handlers. Each handler pairs a
 * condition and its values with an effect, a target and the effect's parameters. ParseRemote fills
 * a definition from a key-value Hashtable, reading the handlers from the array under
 * skillhandler_json. AdditionalPattern tests the first handler's condition and applies every
 * handler's effect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class AdditionalPatternDefinition : IKeyDefinitionData
{
	/// <summary>
	/// UNKNOWN is 0, so a handler without a condition key keeps it by default.
	/// </summary>
	public enum PatternCondition
	{
		UNKNOWN = 0
		, ALWAYS
		, HIT_BY_NORMAL
		, HIT_BY_MAGIC
		, HIT_COUNT_NORMAL
		, HIT_COUNT_MAGIC
		, TIME
		, REMAIN_HP
		, SEQUENCE
		, SEQUENCE_LINK
		, SEQUENCE_SKILL
	}
	
	public enum PatternEffect
	{
		UseSkill,
		AtkDmg,
		AtkSpd,
		DEF,
		RESIST,
		SPup,
        PENETRATE_DEF,
        PENETRATE_RST,
        HP,
		COUNT,
        COUNTER_NORMAL,
        COUNTER_MAGIC,
		ResistDebuff,
		Substitute,
        ChangeSkill,
		DmgManipulate,
		SET_CHARGE_COUNT
	}
	
	public enum PatternTarget
	{
		ALLY,
        ONESELF
	}

	[Serializable]
	public class AdditionalPatternHandler
	{
		public PatternEffect patternEffect;
		public PatternCondition patternCondition;
		/// <summary>
		/// SEQUENCE and SEQUENCE_LINK truncate it to int, SEQUENCE_SKILL compares it with a step
		/// index, and TIME treats it as seconds.
		/// </summary>
		public float conditionValue;
		/// <summary>
		/// Cycle length read only by SEQUENCE_LINK; 0 turns that condition off.
		/// </summary>
		public float conditionValueMax;
		public PatternCondition resetCondition;
		public float resetValue;
		public PatternTarget patternTarget;
		/// <summary>
		/// Numeric effect value. A string value goes to effectString instead and leaves this at 0.
		/// </summary>
		public float effectValue;
		public PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget valueTarget;
		public string effectString;
		public string skillName;
		public int skillValue;
		public float duration;
		public string vfx;
		public string animation;
		
		public bool overlap;
		/// <summary>
		/// Read from the ResistCleanse key.
		/// </summary>
		public bool isResistable;
	}
	
	public string id;
	public string name;
	public PassiveSkillDefinition.BuffIcon buffIcon;
	public PassiveSkillDefinition.SpeechPanel speechPanel;
	public string simpleDesc;
	public BaseBuff.BuffType bufftype = BaseBuff.BuffType.OTHERS;
	/// <summary>
	/// Order follows the source array, and element 0 decides the activation condition.
	/// </summary>
	public List<AdditionalPatternHandler> handler = new List<AdditionalPatternHandler>();

	/// <summary>
	/// The id serves as the lookup key.
	/// </summary>
	public string GetDefinitionKeyName()
	{
		return id;
	}
	
	public void DisposeDefinition()
	{
	}
	
	public void UpdateOutsideLink()
	{
	}

	/// <summary>
	/// Keys are handled in the table's own order, and unknown keys are ignored. Enum.Parse throws
	/// on names it doesn't know for effect, condition and target. buff.type and value.target keep
	/// their defaults when the name isn't defined.
	/// </summary>
	public static AdditionalPatternDefinition ParseRemote(System.Collections.Hashtable h)
	{
		var ret = new AdditionalPatternDefinition();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
				case "id":
					ret.id = (string)h[key];
					break;
				case "name":
					ret.name = (string)h[key];
					break;
				case "bufficon":
					// A null or empty icon gives UNKNOWN instead of being parsed.
					if (!string.IsNullOrEmpty((string)h[key]))
						ret.buffIcon = (PassiveSkillDefinition.BuffIcon)Enum.Parse(typeof(PassiveSkillDefinition.BuffIcon), (string)h[key]);
					else
						ret.buffIcon = PassiveSkillDefinition.BuffIcon.UNKNOWN;
					break;
				case "buff.type":
					if (Enum.IsDefined(typeof(BaseBuff.BuffType), (string)h[key]))
						ret.bufftype = (BaseBuff.BuffType)Enum.Parse(typeof(BaseBuff.BuffType), (string)h[key]);
					break;
				case "skillhandler_json":
					// Expects an ArrayList of Hashtables and turns each one into a handler.
					var hanlerArray = h[key] as System.Collections.ArrayList;
					foreach (System.Collections.Hashtable handlerTable in hanlerArray)
					{
						var thand = new AdditionalPatternHandler();
						foreach (string hkey in handlerTable.Keys)
						{
							switch (hkey)
							{
								case "id":
									thand.patternEffect = (PatternEffect)Enum.Parse(typeof(PatternEffect), (string)handlerTable[hkey]);
									break;
								case "condition":
									thand.patternCondition = (PatternCondition)Enum.Parse(typeof(PatternCondition), (string)handlerTable[hkey]);
									break;
								case "condition.value":
									// Direct unboxing requires the value to be boxed as a float. A
									// boxed double or int throws InvalidCastException.
									thand.conditionValue = (float)handlerTable[hkey];
									break;
								case "condition.value.max":
									thand.conditionValueMax = (float)handlerTable[hkey];
									break;
								case "reset.condition":
									if (!string.IsNullOrEmpty((string)handlerTable[hkey]))
										thand.resetCondition = (PatternCondition)Enum.Parse(typeof(PatternCondition), (string)handlerTable[hkey]);
									else
										thand.resetCondition = PatternCondition.UNKNOWN;
									break;
								case "reset.condition.value":
									thand.resetValue = (float)handlerTable[hkey];
									break;
								case "target":
									thand.patternTarget = (PatternTarget)Enum.Parse(typeof(PatternTarget), (string)handlerTable[hkey]);
									break;
								case "value":
									// Values that are neither string nor Single are ignored.
									var val = handlerTable[hkey];
									if (val is string) 
										thand.effectString = (string)val;
									else if (val is Single)
										thand.effectValue = (float)val;
									break;
								case "value.target":
									if (Enum.IsDefined(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget), (string)handlerTable[hkey]))
										thand.valueTarget = (PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget)Enum.Parse(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget), (string)handlerTable[hkey]);
									break;
							case "skill.name":
								thand.skillName = (string)handlerTable[hkey];
									break;
							case "skill.power":
								// Skill power arrives as a float and is truncated, so 2.9 becomes
								// 2.
								thand.skillValue = (int)(float)handlerTable[hkey];
									break;
								case "duration":
									thand.duration = (float)handlerTable[hkey];
									break;
								case "vfx":
									thand.vfx = (string)handlerTable[hkey];
									break;
								case "animation":
									thand.animation = (string)handlerTable[hkey];
									break;
								case "overlap":
									thand.overlap = (bool)handlerTable[hkey];
									break;
								case "ResistCleanse":
									thand.isResistable = (bool)handlerTable[hkey];
									break;
							}
						}
						ret.handler.Add(thand);
					}
					break;
				case "simpledesc":
					ret.simpleDesc = (string)h[key];
					break;
				case "speechpanel":
					if (!string.IsNullOrEmpty((string)h[key]))
						ret.speechPanel = (PassiveSkillDefinition.SpeechPanel)Enum.Parse(typeof(PassiveSkillDefinition.SpeechPanel), (string)h[key]);
					else
						ret.speechPanel = PassiveSkillDefinition.SpeechPanel.UNKNOWN;
					break;
			}
		}
		return ret;
	}
}

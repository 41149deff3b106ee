/*
 * Static helpers that classify skill invoke types and map between them and action block types.
 */
using UnityEngine;

public static class SkillCommon
{
	public static bool IsPrimaryAction(this SkillInvokeType type)
	{
		// True for the seven listed invoke types; every other value, UNKNOWN included, returns
		// false.
		switch(type)
		{
		case SkillInvokeType.ALWAYS:
		case SkillInvokeType.RANGED_FOE:
		case SkillInvokeType.DAMAGED_FRIEND:
		case SkillInvokeType.FIX_BALL:
		case SkillInvokeType.ROUST:
		case SkillInvokeType.PASSIVE:
		case SkillInvokeType.ANI_CANCEL:
			return true;
		}

		return false;
	}

	public static ActionBlockType SkillInvokeType2ActionBlockType(SkillInvokeType si_type)
	{
		// Only the hero-skill pair maps; every other value becomes UNKNOWN, so AB_HERO_SKILL and
		// HERO_SKILL round-trip and nothing else does.
		switch(si_type)
		{
		case SkillInvokeType.AB_HERO_SKILL:
			return ActionBlockType.HERO_SKILL;
		}

		return ActionBlockType.UNKNOWN;
	}
	public static SkillInvokeType ActionBlockType2SkillActType(ActionBlockType ab_type)
	{
		switch(ab_type)
		{
		case ActionBlockType.HERO_SKILL:
			return SkillInvokeType.AB_HERO_SKILL;
		}

		return SkillInvokeType.UNKNOWN;
	}

	public static BodyScalingType ParseBodyScalingType(bool v)
	{
		return v ? BodyScalingType.TRUE : BodyScalingType.FALSE;
	}
}

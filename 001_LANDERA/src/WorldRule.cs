/// <summary>
/// The rule a world rule handler switches the battle to; an unknown id reads as NO_RULE.
/// </summary>
public enum WorldRule
{
	NO_RULE = 0,
	ADDSTATE = 1,
	BOOST_BLOCK = 2,
	DESTROY = 3,
	ESCORT = 4,
	INVERT_SPEED = 5,
	ONE_TIME_ONE_HIT_ALL = 6,
	ONE_TIME_ONE_HIT_ENEMY = 7,
	URF = 8,
}

/// <summary>
/// When a world rule handler fires: every condval seconds, once after condval seconds, or when
/// wave condval starts. NONE, the default, never fires.
/// </summary>
public enum WorldRuleCondition
{
	NONE = 0,
	TIME = 1,
	TIME_ONCE = 2,
	WAVE = 3,
}

/// <summary>
/// What switches an active world rule off early. NONE, the default, leaves it to its duration.
/// </summary>
public enum WorldRuleNullity
{
	NONE = 0,
	SISTERSKILL = 1,
}

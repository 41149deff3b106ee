/// <summary>
/// Benefit names of a VIP level, as the server's benefit table spells them.
/// </summary>
public enum VIP_BENEFIT_TYPE
{
	STAGE_EXP = 0,
	SHOP_GOLD_BONUS = 1,
	SKILL_GOLD_DISCOUNT = 2,
	DUNGEONKEY_DISCOUNT = 3,
	SOUL_REWARD = 4,
	PVP_TICKET_MAX = 5,
	PVP_USER_RESET = 6,
	WEAPON_CONVERT_RATE = 7,
	WEAPON_DISMANTLE_BONUS = 8,
	AUTO_UNLOCK = 9,
}

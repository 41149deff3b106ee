/// <summary>
/// The six hero classes come first, in the order of the class tabs (tab n is class n-1, and the
/// collection screens index their arrays by this value); the non-hero kinds follow.
/// </summary>
public enum UnitClassType
{
	CLA_WARRIOR = 0,
	CLA_PALADIN = 1,
	CLA_ARCHER = 2,
	CLA_HUNTER = 3,
	CLA_WIZARD = 4,
	CLA_PRIEST = 5,
	CLA_MONSTER = 6,
	CLA_BABYDRAGON = 7,
	CLA_TURRET = 8,
	CLA_WOLF = 9,
}

/// <summary>
/// Follows the class order above (sword for warrior, hammer for paladin, ...), as the weapon tabs
/// map tab n to category n-1.
/// </summary>
public enum UnitWeaponCategory
{
	CAT_SWORD = 0,
	CAT_HAMMER = 1,
	CAT_BOW = 2,
	CAT_GUN = 3,
	CAT_STAFF = 4,
	CAT_ORB = 5,
	CAT_MONSTER_WEAPON = 6,
}

public enum UnitJobType
{
	UNKNOWN = 0,
	Man = 1,
	Woman = 2,
	ManKing = 3,
	WomanKing = 4,
	ManKnight = 5,
	WomanKnight = 6,
	Hero = 7,
	Animal = 8,
	Ninja = 9,
	Robot = 10,
	Monster = 11,
}

public enum UnitRarityType
{
	NORMAL = 0,
	ADVENTURER = 1,
	LEGENDARY = 2,
	DESTINY = 3,
	LIMITED = 4,
}

/// <summary>
/// NONE is the default for a unit the data gives no gender.
/// </summary>
public enum UnitGender
{
	NONE = 0,
	MALE = 1,
	FEMALE = 2,
}

/// <summary>
/// NONE is the default for a unit the data gives no species.
/// </summary>
public enum UnitSpecies
{
	NONE = 0,
	ANIMAL = 1,
}

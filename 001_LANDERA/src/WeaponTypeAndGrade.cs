/// <summary>
/// Grades at which a promotion unlocks skills: SSS brings passives, EX an advanced skill. Destiny
/// grades follow the hero grades, so anything below DestinySSS is a hero grade.
/// </summary>
public static class WeaponTypeAndGrade
{
	public const int HeroSSS = 7;
	public const int HeroEX = 8;
	public const int DestinySSS = 9;
	public const int DestinyEX = 10;
}

/// <summary>
/// Grades at which a promotion unlocks skills: SSS brings passives, EX an advanced skill. Destiny
/// grades follow the hero grades, so anything below DestinySSS is a hero grade. Grades run 1 to 6,
/// as the battle settings hold them; the EX grades are those whose promotion shows the 4th- and
/// 6th-grade passive (HeroGetPassivePopup), and the grade-up tutorial's grade 2 hero reaches SSS.
/// </summary>
public static class WeaponTypeAndGrade
{
	public const int HeroSSS = 3;
	public const int HeroEX = 4;
	public const int DestinySSS = 5;
	public const int DestinyEX = 6;
}

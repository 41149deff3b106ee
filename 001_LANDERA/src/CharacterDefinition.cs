/// <summary>
/// Character values shared by all characters: the body width classes, in the units of
/// BattleCharacterDefinition.bodyWidth (one unit is an 80 pixel wide body, the usual size).
/// </summary>
public static class CharacterDefinition
{
	public static class BodyWidth
	{
		public const float Small = 0.5f;
		public const float Middle = 1f;
		public const float Large = 1.5f;
	}
}

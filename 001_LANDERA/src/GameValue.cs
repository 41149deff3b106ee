/// <summary>
/// Fixed values of the lobby world.
/// </summary>
public static class GameValue
{
	/// <summary>
	/// Ground line of the lobby: units stand at this y, and a flying unit never goes below it.
	/// </summary>
	public const float kLOBBY_FIXING_POS_Y = -152f;
}

/// <summary>
/// The way a village unit faces; UNKNOWN leaves the facing as it is.
/// </summary>
public enum VillageFacedSide
{
	UNKNOWN = 0,
	FACED_LEFT = 1,
	FACED_RIGHT = 2,
}

/// <summary>
/// Index of a style in a TextFontChanger: the easy, normal and hard difficulty fonts.
/// </summary>
public enum FontKind
{
	GOLDEN = 0,
	SILVER = 1,
	RED = 2,
}

/// <summary>
/// Vertical counterpart of HorizontalLayout: which screen edge a pivot keeps its margin from.
/// </summary>
public enum VerticalLayout {
	NONE,
	TOP,
	BOTTOM,
}

// Stand-in for the Android native plugins the game calls: immersive (full-screen) mode and the
// clipboard (UniPasteBoard; it keeps the text set). Every call is recorded.
public static class ImmersiveMode
{
	public static void AddCurrentActivity()
	{
		SdkCalls.Record("ImmersiveMode.AddCurrentActivity()");
	}
}

public static class UniPasteBoard
{
	public static string ClipBoardString = string.Empty;

	public static void SetClipBoardString(string text)
	{
		SdkCalls.Record("UniPasteBoard.SetClipBoardString(" + text + ")");
		ClipBoardString = text;
	}
}

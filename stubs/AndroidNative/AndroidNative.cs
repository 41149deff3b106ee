// Stand-in for the Android native plugins the game calls: immersive (full-screen) mode, the
// clipboard (UniPasteBoard; it keeps the text set) and the Twitter client (SPTwitter; nothing is
// posted). Every call is recorded.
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

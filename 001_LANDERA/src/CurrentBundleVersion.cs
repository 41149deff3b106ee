/// <summary>
/// The application's bundle version, written here by the build.
/// </summary>
public static class CurrentBundleVersion
{
	public const string kVERSION = "1.0.1";
}

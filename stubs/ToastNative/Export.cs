// Stand-in for Toast's native export constants (Toast.Export): the translator class and the settings
// that Record.Load reads from a record's own fields before loading a file (see Skin.TCMLoadRecord).
namespace Toast
{
	public static class Export
	{
		public const int ENCODING_NULL = 1;
		public const int STRING_ARRAY = 5;
		public const int VERIFY_CRC32 = 6;
		public const int VERIFY_SHA1 = 7;

		public const int MIME_BF = 5;
	}
}

using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The patch file lists: a list (".mul") has one file a line, "path" or "path&lt;tab&gt;bundle",
/// the path relative to the list's folder and the bundle a Bundle name (Unity when left out),
/// optionally followed by "&lt;tab&gt;crc", the CRC-32 (hex) of the file's bytes.
/// Lists sit on the CDN under targetName, the platform's folder. _history holds every file
/// downloaded or found in the cache, by path.
/// </summary>
public static class UDownloadList
{
	/// <summary>
	/// What a listed file is: code or generated data that the bundle writer unpacks, or a Unity
	/// asset bundle.
	/// </summary>
	public enum Bundle
	{
		Codes,
		Generated,
		Unity,
		Unity_FBX,
	}

	public class Item
	{
		public string _path;
		public Bundle _bundle;
		public string _cachePath;
		public string _crc;
	}

	public static Dictionary<string, Item> _history = new Dictionary<string, Item>();

	public static string targetName
	{
		get
		{
			switch (Application.platform)
			{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.OSXEditor:
				return "ios";
			default:
				return "android";
			}
		}
	}

	/// <summary>
	/// The files of a list; blank lines and lines starting with '#' are skipped.
	/// </summary>
	public static List<Item> Parse(string text)
	{
		List<Item> items = new List<Item>();
		foreach (string raw in text.Split('\n'))
		{
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;

			string[] fields = line.Split('\t');
			Item item = new Item();
			item._path = fields[0].Trim();
			item._bundle = Bundle.Unity;
			if (fields.Length > 1 && System.Enum.IsDefined(typeof(Bundle), fields[1].Trim()))
				item._bundle = (Bundle)System.Enum.Parse(typeof(Bundle), fields[1].Trim());
			item._cachePath = Path.Combine(UDownload.TemporaryCachePath, item._path);
			if (fields.Length > 2)
				item._crc = fields[2].Trim().ToLower();
			items.Add(item);
		}
		return items;
	}

	/// <summary>
	/// A cached copy is the listed file when the list gives no CRC-32 or the copy's bytes have it.
	/// </summary>
	public static bool IsCurrent(Item item)
	{
		if (string.IsNullOrEmpty(item._crc))
			return true;
		UZip.CRC32 crc = new UZip.CRC32();
		crc.Update(File.ReadAllBytes(item._cachePath));
		return crc._crc.ToString("x8") == item._crc;
	}

	public static void Record(Item item)
	{
		_history[item._path] = item;
	}
}

/*
 * Builds file paths. Log files go under the temporary cache path. Localized movies and per-type
 * cache directories go under the download cache path. Asset paths are relative to a CDN resource
 * root. It also has extension helpers, and in debug configuration it logs the movie and log paths
 * it returns.
 */
using UnityEngine;

public static class PathHelper
{
	const string _kTAG = "[ Path Helper ] ";

	static string LogRoot {
		get { return Application.temporaryCachePath; }
	}

	#region calculate path

	const string _kASSET_ROOT_PATH = "CDN_Resources/";

	public const string kEXTENTION_MP4 = ".mp4";
	public const string kEXTENTION_TEXT_FILE = ".txt";
	public const string kEXTENTION_DATA_FILE = ".cdata";
	public const string kEXTENTION_BYTES_FILE = ".bytes";
	public const string kEXTENTION_BLOWFISH_FILE = ".bf";

	public static string GetMoviePath(string fileName)
	{
		// For file name "intro" this gives the cache path, a slash, then the current locale type,
		// "_intro.mp4".
		string path = string.Format("{0}/{1}_{2}{3}", UDownload.TemporaryCachePath, TextLocaleDefinition.CurrentType, fileName, kEXTENTION_MP4);
		if (Config.IsDebug) {
			Debug.Log(path);
		}
		return path;
	}

	public static string GetLogPath(string fileName)
	{
		if (Config.IsDebug) {
			Debug.Log(string.Format("{0}{1}/{2}", _kTAG, LogRoot, fileName));
		}
		return string.Format("{0}/{1}", LogRoot, fileName);
	}

	public static string GetAssetPath(UBundleManager.EJOB job, string assetName)
	{
		// Video and bundle jobs use the flat root; any other job gets a subfolder named after its
		// enum value, for example root, job, "/", asset name.
		switch(job) {
		case UBundleManager.EJOB.VI:
		case UBundleManager.EJOB.VB:
		case UBundleManager.EJOB.VA:
			return string.Format("{0}{1}", _kASSET_ROOT_PATH, assetName);
		case UBundleManager.EJOB.BundleMap:
		case UBundleManager.EJOB.Bundle:
			return string.Format("{0}{1}", _kASSET_ROOT_PATH, assetName);

		default:
			return string.Format("{0}{1}/{2}", _kASSET_ROOT_PATH, job, assetName);
		}
	}

	#endregion


	public static string GetAudioExtension(AudioType type) 
	{
		// Every audio type, listed or not, gets ".mp3".
		switch (type)
		{
		case AudioType.BGM:
		case AudioType.SFX:
		case AudioType.FX:
			return ".mp3";
		}

		return ".mp3";
	}

	public static string RemoveExtention(string name)
	{
		// Only the part after the last dot is removed, so "a.b.txt" becomes "a.b"; a name without
		// a dot is returned unchanged.
		int pos = name.LastIndexOf('.');
		if (pos >= 0) {
			name = name.Remove(pos);
		}
		return name;
	}

	public static string GetCacheDirectory(UBundleManager.EBUNDLE_TYPE assetType)
	{
		// The subfolder name is the enum value's name.
		return System.IO.Path.Combine(UDownload.TemporaryCachePath, string.Format("{0}", assetType));
	}
}

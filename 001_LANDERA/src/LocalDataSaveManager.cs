using UnityEngine;
using System;
using System.IO;
using System.Text;

/// <summary>
/// Saves and loads the game's local files: in_cache files go to the cache folder, the others to
/// the persistent data folder; the extension is added to the name.
/// </summary>
public class LocalDataSaveManager
{
	public enum EFILE_EXTENSION
	{
		txt,
		bytes,
		png,
	}

	static LocalDataSaveManager _shared = null;
	public static LocalDataSaveManager Shared
	{
		get {
			if (_shared == null) {
				_shared = new LocalDataSaveManager();
			}
			return _shared;
		}
	}

	public string GetPath(string name, bool in_cache, EFILE_EXTENSION ext = EFILE_EXTENSION.txt)
	{
		string folder = in_cache ? Application.temporaryCachePath : Application.persistentDataPath;
		return Path.Combine(folder, name + "." + ext.ToString());
	}

	public bool FileExists(string name, bool in_cache, EFILE_EXTENSION ext = EFILE_EXTENSION.txt)
	{
		return File.Exists(GetPath(name, in_cache, ext));
	}

	public void FileWrite(string name, string data, bool in_cache, EFILE_EXTENSION ext = EFILE_EXTENSION.txt)
	{
		FileWrite(name, Encoding.UTF8.GetBytes(data ?? string.Empty), in_cache, ext);
	}

	public void FileWrite(string name, byte[] data, bool in_cache, EFILE_EXTENSION ext = EFILE_EXTENSION.txt)
	{
		string path = GetPath(name, in_cache, ext);
		try {
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
		}
		catch (Exception e) {
			Debug.LogError(string.Format("FileWrite failed : {0}\n{1}", path, e.Message));
		}
	}

	/// <summary>
	/// The file's text, or null when there is no such file or it cannot be read.
	/// </summary>
	public string FileLoadToString(string name, bool in_cache, EFILE_EXTENSION ext = EFILE_EXTENSION.txt)
	{
		string path = GetPath(name, in_cache, ext);
		try {
			return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
		}
		catch (Exception e) {
			Debug.LogError(string.Format("FileLoad failed : {0}\n{1}", path, e.Message));
			return null;
		}
	}

	public void FileDelete(string name, bool in_cache, EFILE_EXTENSION ext = EFILE_EXTENSION.txt)
	{
		string path = GetPath(name, in_cache, ext);
		if (File.Exists(path)) {
			File.Delete(path);
		}
	}
}

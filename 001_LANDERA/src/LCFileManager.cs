/*
 * Thin static wrappers over System.IO file and directory calls, plus UTF-8 string helpers and the
 * lookup of the persistent data folder. The Get* writers open with FileMode.Create, which
 * truncates existing files, and the Get* readers open existing files only. The caller owns these
 * streams and must close them. The Write* helpers open, write and close in one call. Both
 * GetAssetPath variants return persistentDataPath, creating it when absent, or an empty string if
 * that throws; only the first logs the error.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

using UnityEngine;

public class LCFileManager
{
    public static bool DirectoryExists(string path)
    {
		return Directory.Exists(path);
	}

    public static void DirectoryCreateDirectory(string path)
    {
		Directory.CreateDirectory(path);
	}

    public static void FileWriteAllBytes(string path, byte[] contents)
    {
		File.WriteAllBytes(path, contents);
    }

    public static bool FileExists(string path)
    {
		return File.Exists(path);
    }

    public static void FileWriteAllText(string path, string contents)
    {
		File.WriteAllText(path, contents);
    }

    public static byte[] FileReadAllBytes(string path)
    {
		return File.ReadAllBytes(path);
    }

    /// <summary>
    /// Reads the whole file into an array sized by the stream length. FileMode.Open throws when the
    /// file does not exist.
    /// </summary>
    public static byte[] FileOpenRead(string path)
    {
        byte[] byteArray = null;

        FileStream fs = File.Open(path, FileMode.Open);
        byteArray = new byte[fs.Length];
        fs.Read(byteArray, 0, byteArray.Length);
        fs.Close();

        return byteArray;
	}

    public static BinaryWriter GetBinaryWriter(string path)
    {
        BinaryWriter wt = null;

        // 파일 열어주고
        wt = new BinaryWriter(File.Open(path, FileMode.Create), Encoding.UTF8);

        return wt;
	}

    public static BinaryReader GetBinaryReader(string path)
    {
        BinaryReader rd = null;

        // 파일 열어주고
        rd = new BinaryReader(File.Open(path, FileMode.Open));

        return rd;
	}

    public static TextWriter GetStreamWriter(string path)
    {
        TextWriter textWriter = null;

        // 파일을 열어주고
        textWriter = new StreamWriter(File.Open(path, FileMode.Create), Encoding.UTF8);

        return textWriter;
    }

    public static TextReader GetStreamReader(string path)
    {
        TextReader textReader = null;

        // 파일을 열어주고
        textReader = new StreamReader(File.Open(path, FileMode.Open));

        return textReader;
    }

    /// <summary>
    /// A missing path is a no-op here. DeleteFile below calls File.Delete with no existence check.
    /// </summary>
    public static void FileDelete(string path)
    {
        if (FileExists(path) == true)
        {
            File.Delete(path);
        }
    }

    public static void WriteBinaryByteArray(string path, ArrayList byteArray_List)
    {
		// Binary Writer 만들어 주고
        BinaryWriter wt = GetBinaryWriter(path);

        // Each element must be a byte[], or the foreach cast throws. The arrays are written back
        // to back with no length prefix, so a reader must already know their sizes.
        foreach(byte[] data in byteArray_List)
        {
            wt.Write(data);
        }

        wt.Close();
    }

    public static void WriteBinaryByteArray(string path, byte[] byteArray)
    {
		// Binary Writer 만들어 주고
        BinaryWriter wt = GetBinaryWriter(path);

        // write 해주고
        wt.Write(byteArray);

        // 닫아주고
        wt.Close();
    }

    public static void WriteTextObject(string path, object obj)
    {
		// Text Writer 만들어 주고
        TextWriter textWriter = GetStreamWriter(path);

        // write 해주고
        textWriter.Write(obj);

        // 닫아주고
        textWriter.Close();
    }

    /**
     * 사용중인 폴더의 path를 리턴해준다.
     * IOS:Documents폴더  ANDROID:External 폴더
     */
    public static string GetAssetPath()
    {
        string path = Application.persistentDataPath;
        try
        {
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        catch(Exception e)
        {
            UnityEngine.Debug.LogError(e.Message);
            path = string.Empty;
        }

        return path;
    }

	// ANDROID : EXTERNAL 폴더에 있는 resource 파일의 위치  IOS : Documents폴더
	public static string GetAssetPath__No__Resource()
	{
		string path = Application.persistentDataPath;

		try
		{
			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}
		catch(Exception)
		{
			path = string.Empty;
		}

		return path;
	}

    public static void DeleteFile(string path)
    {
        File.Delete(path);
    }

	/// <summary>
	/// UTF-8 round trip with GetString: GetString(GetBytes("abc")) returns "abc". A null str throws
	/// ArgumentNullException.
	/// </summary>
	public static byte[] GetBytes(string str)
	{
		byte[] byteString = Encoding.UTF8.GetBytes(str);
		return byteString;
	}

	public static string GetString(byte[] bytes)
	{
		string str = Encoding.UTF8.GetString(bytes);
		return str;
	}
}

/*
 * Moves a whole directory tree into a target location and then deletes the source tree. Files
 * already present at the target are replaced. MoveDirectory does it in one call. Co_MoveDirectory
 * is an iterator meant for a coroutine and yields after every sixteen moved files. Both walk the
 * tree with an explicit stack of source/target pairs instead of recursion.
 */
using System.IO;

using System.Collections;
using System.Collections.Generic;

public class FileUtils
{
	private const int _kYIELD_COUNT = 15;

	/// <summary>
	/// Pairs a source folder with the target folder it is moved into.
	/// </summary>
	public struct Folders
	{
		public Folders(string source, string target)
		{
			Source = source;
			Target = target;
		}

		public string Source { get; private set; }
		public string Target { get; private set; }
	}

	public static void MoveDirectory(string source, string target)
	{
		// Identical, null or empty paths make the call a no-op.
		if (source == target || string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target))
			return;

		var stack = new Stack<Folders>();
		stack.Push(new Folders(source, target));

		while (stack.Count > 0)
		{
			var folders = stack.Pop();
			System.IO.Directory.CreateDirectory(folders.Target);
			foreach (var file in System.IO.Directory.GetFiles(folders.Source, "*.*"))
			{
				var targetFile = Path.Combine(folders.Target, Path.GetFileName(file));
				// An existing target file is deleted first so that File.Move can replace it.
				if (File.Exists(targetFile)) File.Delete(targetFile);
				File.Move(file, targetFile);
			}

			foreach (var folder in System.IO.Directory.GetDirectories(folders.Source))
			{
				// Subfolders are pushed with their mirrored target path, so the tree is copied
				// depth first without recursion.
				stack.Push(new Folders(folder, Path.Combine(folders.Target, Path.GetFileName(folder))));
			}
		}
		// By this point every file has been moved, so the recursive delete removes only the
		// emptied folder tree.
		Directory.Delete(source, true);
	}

	public static IEnumerator Co_MoveDirectory(string source, string target)
	{
		if (source == target || string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target))
			yield break;

		var stack = new Stack<Folders>();
		stack.Push(new Folders(source, target));
		int count = 0;
		while (stack.Count > 0)
		{
			var folders = stack.Pop();
			System.IO.Directory.CreateDirectory(folders.Target);
			foreach (var file in System.IO.Directory.GetFiles(folders.Source, "*.*"))
			{
				var targetFile = Path.Combine(folders.Target, Path.GetFileName(file));
				if (File.Exists(targetFile)) File.Delete(targetFile);
				File.Move(file, targetFile);
				// The counter hits 16 on the sixteenth file, yields one frame and restarts, so
				// each frame moves at most 16 files.
				if (++count > _kYIELD_COUNT)
				{
					count = 0;
					yield return null;
				}
			}

			foreach (var folder in System.IO.Directory.GetDirectories(folders.Source))
			{
				stack.Push(new Folders(folder, Path.Combine(folders.Target, Path.GetFileName(folder))));
			}
		}
		Directory.Delete(source, true);
	}
}

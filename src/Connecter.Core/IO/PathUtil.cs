/*
 * Provides string extension helpers for file system paths. They forward encoding to
 * FileSystemPathEncoder and ask DirectoryUtils and DirectoryInfo about directory relations and
 * kinds. They also escape separators, cut a path down to one level below a parent, split a path
 * into names and join two parts without doubling or losing a separator.
 */
namespace Connecter.IO
{
	using Connecter.IO;
	using sybelio.IO;
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;

	public static class PathUtil
	{
		public static readonly int MaxDirectoryFullPathLength = 248;

		public static string GetEncodedDirectoryPath(this string directoryPath)
		{
			return FileSystemPathEncoder.EncodeDirectoryPath(directoryPath);
		}

		public static string GetDecodedDirectoryPath(this string directoryPathEnc)
		{
			return FileSystemPathEncoder.DecodeDirectoryPath(directoryPathEnc);
		}

		/// <summary>
		/// Each separator is doubled, so "a\b" becomes "a\\b".
		/// </summary>
		public static string EscapeDirectorySeparator(this string path)
		{
			StringBuilder builder = new StringBuilder();
			foreach (var c in path)
			{
				if (c == Path.DirectorySeparatorChar)
				{
					builder.Append(new string(Path.DirectorySeparatorChar, 2));
				}
				else
				{
					builder.Append(c);
				}
			}
			return builder.ToString();
		}

		public static string GetEncodedFilePath(this string filePath)
		{
			return FileSystemPathEncoder.EncodeFilePath(filePath);
		}

		/// <summary>
		/// Equal paths give false first, so a directory is never reported as a subdirectory of
		/// itself.
		/// </summary>
		public static bool IsSubdirectoryOf(this string directoryFullPath, string parentDirectoryFullPath)
		=> !DirectoryUtils.EqualPaths(directoryFullPath, parentDirectoryFullPath) &&
			new DirectoryInfo(directoryFullPath).IsSubdirectoryOf(parentDirectoryFullPath);

		public static bool IsDirectSubdirectoryOf(this string directoryFullPath, string parentDirectoryFullPath)
		=> !DirectoryUtils.EqualPaths(directoryFullPath, parentDirectoryFullPath) &&
			new DirectoryInfo(directoryFullPath).IsDirectSubdirectoryOf(parentDirectoryFullPath);

		/// <summary>
		/// The result is built from the parent plus the characters of the directory up to its next
		/// separator. It assumes directoryFullPath starts with parentFullPath and does not check
		/// this. An empty parent throws when its last character is read. For example, parent "C:\a"
		/// and directory "C:\a\b\c" start reading at index 5 and give "C:\a\b".
		/// </summary>
		public static string GetDirectChildPathOf(this string directoryFullPath, string parentFullPath)
		{
			StringBuilder builder = new StringBuilder(parentFullPath);
			int startIndex = parentFullPath.Length + 1;

			if (parentFullPath[parentFullPath.Length - 1] != Path.DirectorySeparatorChar)
			{
				builder.Append(Path.DirectorySeparatorChar);
			}
			else
			{
				// A parent that already ends in a separator is one character shorter than the
				// position where reading starts, so no separator is appended.
				startIndex--;
			}
			for (int i = startIndex; i < directoryFullPath.Length; i++)
			{
				var currentChar = directoryFullPath[i];
				if (currentChar == Path.DirectorySeparatorChar)
				{
					break;
				}
				else
				{
					builder.Append(currentChar);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// The receiver is the container: true when fullPath lies below path.
		/// </summary>
		public static bool ContainsPath(this String path, String fullPath) =>
			fullPath.IsSubdirectoryOf(path);

		public static bool IsDirectoryPath(this String path) => DirectoryUtils.IsDirectory(path);

		public static bool IsFilePath(this String path) => !DirectoryUtils.IsDirectory(path);

		/// <summary>
		/// FileInfo.Extension includes the dot, so ext must be given as ".txt", in any letter case.
		/// </summary>
		public static bool HasExtension(this String path, String ext) =>
			new FileInfo(path).Extension.Equals(ext, StringComparison.OrdinalIgnoreCase);

		public static bool HasExtension(this String path, FileExtension ext) =>
			ext.Equals(Path.GetExtension(path));

		public static String GetExtension(this String path) => Path.GetExtension(path);

		public static string[] GetNamesInPath(this string path)
		{
			// Splits on both separator kinds and drops empty parts, so "C:\a//b" gives "C:", "a",
			// "b".
			return path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Empty arguments throw from Last or First. "a\" with "\b" and "a" with "\b" both give
		/// "a\b", with exactly one separator. Path.Combine runs only when neither side has the
		/// separator, so a path2 that starts with one is appended instead of replacing path1 as a
		/// rooted path.
		/// </summary>
		public static String Combine(string path1, string path2)
		{
			var pathOneEndsWithSeparator = path1.Last() == Path.DirectorySeparatorChar;
			var pathTwoStartsWithSeparator = path2.First() == Path.DirectorySeparatorChar;
			if (pathOneEndsWithSeparator)
			{
				// here no need to add it
				return pathTwoStartsWithSeparator ?
					path1 + path2.Substring(1) :
					path1 + path2;
			}
			else
			{
				return pathTwoStartsWithSeparator ?
					path1 + path2 :
					Path.Combine(path1, path2);
			}
		}
	}
}

/*
 * Checks whether strings are usable as item names, as item paths, or as complete rooted file
 * paths. Two character sets back the per-character and whole-string checks. IsValidFilePath is
 * separate: it parses the root, checks its shape, rejects doubled separators after it, and lets
 * path expansion raise any remaining error.
 */
namespace Connecter.IO
{
	using Connecter.IO;
	using sybelio.Diagnostics;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.IO;

	public static class FileSystemPathValidator
	{
		/// <summary>
		/// Unlike the name set, this set lets '\\' and ':' through, so separators and drive colons
		/// count as valid in paths.
		/// </summary>
		private static readonly HashSet<Char> InvalidItemPathChars = new HashSet<Char>(Path.GetInvalidPathChars().Concat
			(new[] { '/', '*', '?', '<', '>', '|', '"' }));

		private static readonly HashSet<Char> InvalidItemNameChars = new HashSet<Char>(Path.GetInvalidPathChars().Concat
			(new[] { '/', '\\', ':', '*', '?', '<', '>', '|', '"' }));



		/// <summary>
		/// Only ':' gets past the name set here, so '\\' is still rejected by this per-character
		/// check.
		/// </summary>
		public static bool IsValidItemPathChar(char c)
		{
			// but indeed we can consider it as proper for path
			return c == ':' || IsValidItemNameChar(c);
		}

		public static bool IsValidItemNameChar(char c)
		{
			return !InvalidItemNameChars.Contains(c);
		}

		public static bool HasInvalidCharsInName(string value)
		{
			return value.Any(c => InvalidItemNameChars.Contains(c));
		}

		public static bool HasInvalidCharsInPath(string value)
		{
			return value.Any(c => InvalidItemPathChars.Contains(c));
		}

		public static bool IsValidFilePath(String filePath)
		{
			String root;
			try
			{
				root = Path.GetPathRoot(filePath);
			}
			catch (ArgumentException e)
			{
				Log.Debug(e, @"Error while checking is path valid {0}", filePath);
				return false;
			}
			// The root must start with two separators or end with one: "C:\" passes, while a
			// relative path (empty root) or "C:file" fails.
			if (String.IsNullOrEmpty(root) || (!root.StartsWith(new String(Path.DirectorySeparatorChar, 2)) &&

				// file path has it on the position always because directory name can not be empty
				root.Last() != Path.DirectorySeparatorChar))
			{
				return false;
			}

			try
			{
				#pragma warning disable RECS0089 // Confusing usage of arithmetic
				var otherPath = filePath.Substring(root.Length);
				#pragma warning restore RECS0089 // Confusing usage of arithmetic

				// For example, "C:\a\\b" is rejected because two separators sit together after the
				// root.
				if(Regex.IsMatch(otherPath, @"\\{2,}"))
				{
					return false;
				}
				// The expanded path is discarded; the call is made only so that malformed input
				// throws and lands in the catch below.
				System.IO.Path.GetFullPath(filePath);
				return true;
			}
			catch (Exception e)
			{
				Log.Debug(e, @"Error while checking is path valid {0}", filePath);
				return false;

			}
		}
	}
}

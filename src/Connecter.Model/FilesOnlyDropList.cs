/*
 * Drop list for items already known to be files: it reports files and no directories without
 * inspecting the strings.
 */
namespace Connecter.Model
{
	using System.Collections.Generic;
	using System.Linq;
	using Connecter.IO;

	internal class FilesOnlyDropList : IDropList
	{
		/// <summary>
		/// Holds the converted file paths, built on the first FilePaths access; later reads return
		/// it without converting Items again.
		/// </summary>
		private IEnumerable<FilePath> mFilePaths;

		public bool ContainsFiles
		{
			get { return true; }
		}

		public bool ContainsDirectories
		{
			get { return false; }
		}

		public IEnumerable<string> Items { get; private set; }

		public IEnumerable<FilePath> FilePaths
		{
			get
			{
				if (mFilePaths == null)
				{
					mFilePaths = Items.ToFilePaths();
				}
				return mFilePaths;
			}
		}

		public IEnumerable<DirectoryPath> Directories
		{
			get { return Enumerable.Empty<DirectoryPath>(); }
		}

		public FilesOnlyDropList(IEnumerable<string> items)
		{
			Items = items;
		}
	}
}

/*
 * Drop list that treats each item as a file without checking it. ContainsFiles is fixed at true,
 * and directories and archive entries are always absent. FilePaths converts Items once, on first
 * read, and then reuses that sequence.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
	public class FilesOnlyDropList : IDropList
	{
		public bool ContainsFiles { get { return true; } }

		/// <summary>
		/// Counts the cached FilePaths, so for example two items give false and one item gives
		/// true.
		/// </summary>
		public bool ContainsSingleFile { get { return FilePaths.Count() == 1; } }

		public bool ContainsDirectories { get { return false; } }

		public bool ContainsArchiveEntries { get { return false; } }

		public IEnumerable<string> Items { get; private set; }

		private IEnumerable<FilePath> mFilePaths;
		public IEnumerable<FilePath> FilePaths
		{
			get
			{
				if(mFilePaths == null)
				{
					mFilePaths = Items.ToFilePaths();
				}
				
				return mFilePaths;
			}
		}

		public IEnumerable<DirectoryPath> Directories { get { return Enumerable.Empty<DirectoryPath>(); } }

		public ArchiveEntriesList ArchiveEntries { get; private set; }

		public FilesOnlyDropList(IEnumerable<string> items)
		{
			Items = items;
		}
	}
}

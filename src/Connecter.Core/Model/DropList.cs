using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
	/// <summary>
	/// Wraps raw drop-list strings. Every property re-runs its path checks each time it is read.
	/// </summary>
	public class DropList : IDropList
	{
		public bool ContainsFiles { get { return Items.Any(i => PathUtil.IsFilePath(i)); } }

		/// <summary>
		/// Counts only the entries that are files, so one file plus any number of directories still
		/// counts as a single file.
		/// </summary>
		public bool ContainsSingleFile { get { return Items.Where(i => PathUtil.IsFilePath(i)).Count() == 1; } }

		public bool ContainsDirectories { get { return Items.Any(i => PathUtil.IsDirectoryPath(i)); } }

		/// <summary>
		/// Archive entries and paths do not mix: the archive constructor leaves Items empty.
		/// </summary>
		public bool ContainsArchiveEntries { get { return ArchiveEntries != null; } }

		public IEnumerable<string> Items { get; private set; }

		/// <summary>
		/// Filters out everything that is not a path on the disk
		/// </summary>
		public IEnumerable<FilePath> FilePaths { get { return Items.Where(i => PathUtil.IsFilePath(i)).ToFilePaths(); } }

		/// <summary>
		/// Filters out everything that is not a path on the disk
		/// </summary>
		public IEnumerable<DirectoryPath> Directories { get { return Items.Where(i => PathUtil.IsDirectoryPath(i)).ToDirectoryPaths(); } }

		public ArchiveEntriesList ArchiveEntries { get; private set; }

		public DropList(IEnumerable<string> items)
		{
			// The sequence is kept as given and is not copied, so a lazy source is re-enumerated
			// on every access.
			Items = items;
		}

		public DropList(DirectoryPath directoryPath) : this(new[] { directoryPath.FullPath })
		{
		}
	
		public DropList(ArchiveEntriesList archiveEntries)
		{
			ArchiveEntries = archiveEntries;
			Items = Enumerable.Empty<string>();
		}
	}
}

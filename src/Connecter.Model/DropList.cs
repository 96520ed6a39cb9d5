/*
 * Wraps a sequence of dropped path strings and sorts them into files and directories when asked.
 * Every property filters Items again on each access, so a lazy source sequence is enumerated again
 * each time.
 */
namespace Connecter.Model
{
	using System.Collections.Generic;
	using System.Linq;
	using Connecter.IO;

	internal class DropList : IDropList
	{
		public bool ContainsFiles
		{
			get { return Items.Any(i => i.IsFilePath()); }
		}

		public bool ContainsDirectories
		{
			get { return Items.Any(i => i.IsDirectoryPath()); }
		}

		public IEnumerable<string> Items { get; private set; }

		public IEnumerable<FilePath> FilePaths
		{
			get { return Items.Where(i => i.IsFilePath()).ToFilePaths(); }
		}

		public IEnumerable<DirectoryPath> Directories
		{
			get { return Items.Where(i => i.IsDirectoryPath()).ToDirectoryPaths(); }
		}

		public DropList(IEnumerable<string> items)
		{
			Items = items;
		}
	}
}

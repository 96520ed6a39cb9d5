/*
 * Stands in as a folder pattern that lets every folder through. It has no entries, starts active
 * and empty, and any two instances compare equal, so it works as a default filter that removes
 * nothing.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
	public class AlwaysPassingFoldersMatchPattern : IFoldersMatchPattern
	{
		public IEnumerable<IMatchPatternEntry> PatternEntries
		{
			get { return Enumerable.Empty<IMatchPatternEntry>(); }
		}

		public bool IsActive { get; set; }

		public bool IsEmpty { get; private set; }


		public AlwaysPassingFoldersMatchPattern()
		{
			IsActive = true;
			IsEmpty = true;
		}

		//methods
		public bool IsMatch(DirectoryPath folderPath)
		{
			return true;
		}

		public bool Equals(IMatchPattern other)
		{
			return other is AlwaysPassingFoldersMatchPattern;
		}
	}
}

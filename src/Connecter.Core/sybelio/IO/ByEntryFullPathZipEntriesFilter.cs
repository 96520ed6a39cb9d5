/*
 * Zip entry filter that accepts only entries whose FullName is in a given collection of names. The
 * names are put into a set once, so each check is one set lookup and repeated names have no
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter;

namespace sybelio.IO
{
    public class ByEntryFullPathZipEntriesFilter : IZipEntriesFilter
    {
        private readonly HashSet<string> mEntryFullNames;

        /// <summary>
        /// Uses the FullName of each path in the entries list, so it passes exactly the listed
        /// entries.
        /// </summary>
        public ByEntryFullPathZipEntriesFilter(ArchiveEntriesList archiveEntriesList)
            : this(archiveEntriesList.EntryPaths.Select(s => s.FullName))
        {
        }

        public ByEntryFullPathZipEntriesFilter(IEnumerable<string> entryFullNames)
        {
            mEntryFullNames = CollectionsExtensions.ToHashSet(entryFullNames);
        }

        public bool PassesFilter(System.IO.Compression.ZipArchiveEntry entry)
        {
            return mEntryFullNames.Contains(entry.FullName);
        }
    }
}

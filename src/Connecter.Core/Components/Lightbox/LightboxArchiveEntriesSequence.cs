/*
 * Specializes the generic lightbox sequence for archive entry paths, forwarding both constructors
 * to the base and exposing the base's current object under an archive-specific name.
 */
using System.Collections.Immutable;

namespace Connecter.Components.Lightbox
{
    public class LightboxArchiveEntriesSequence : LightboxSequenceBase<ArchiveEntryPath>
    {

        public ArchiveEntryPath CurrentArchiveEntry { get { return CurrentObject; } }

        public LightboxArchiveEntriesSequence(
            ImmutableArray<ArchiveEntryPath> archiveEntries)
            : base(archiveEntries)
        {

        }

        public LightboxArchiveEntriesSequence(
            ImmutableArray<ArchiveEntryPath> archiveEntries, 
            ArchiveEntryPath currentEntry)
            : base(archiveEntries, currentEntry)
        {

        }
    }
}

/*
 * Preset pattern whose single ItemName entry makes an image match only when its name equals the
 * item's name, ignoring case.
 */
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    internal class DefaultImageFilesMatchPattern: MatchPattern
    {
        public DefaultImageFilesMatchPattern(): base(new[] { PatternEntryType.ItemName })
        {
            var desc = PatternEntryDescriptors.Descriptors.First(descr => descr.EntryType == PatternEntryType.ItemName);
            Append(desc, string.Empty);
        }
    }
}

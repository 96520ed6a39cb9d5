/*
 * Preset pattern with one WordChars entry, giving the regex ^(\p{L}|\d|\W|_)*$. Since WordChars is
 * its only type and is already used, nothing more can be appended.
 */
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    internal class DefaultMatchPattern: MatchPattern
    {
        public DefaultMatchPattern(): base(new[] { PatternEntryType.WordChars })
        {
            var desc = PatternEntryDescriptors.Descriptors.First(descr => descr.EntryType == PatternEntryType.WordChars);
            Append(desc, string.Empty);
        }
    }
}

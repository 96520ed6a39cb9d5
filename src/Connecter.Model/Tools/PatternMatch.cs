/*
 * Three preset patterns built on MatchPattern. DefaultMatchPattern holds a single WordChars entry
 * and DefaultImageFilesMatchPattern a single ItemName entry. Each allows only its own type, so
 * once that entry is appended AllowedEntryTypes is empty and nothing more can be appended.
 * DefaultExcludePattern starts empty and inactive.
 */
using Connecter.Tools;
using System.Linq;

namespace Connecter.Model.Tools
{
    internal class DefaultMatchPattern : MatchPattern
    {
        public DefaultMatchPattern()
            : base(new[] { PatternEntryType.WordChars })
        {
            var word = PatternEntryDescriptors.Descriptors.First(descr => descr.EntryType == PatternEntryType.WordChars);
            this.Append(word, string.Empty);
        }
    }

    internal class DefaultImageFilesMatchPattern : MatchPattern
    {
        public DefaultImageFilesMatchPattern()
            : base(new[] { PatternEntryType.ItemName })
        {
            var word = PatternEntryDescriptors.Descriptors.First(descr => descr.EntryType == PatternEntryType.ItemName);
            this.Append(word, string.Empty);
        }
    }

    internal class DefaultExcludePattern : MatchPattern
    {
        public DefaultExcludePattern()
            : base(new PatternEntryType[1])
        {
            this.IsActive = false;
        }
    }
}

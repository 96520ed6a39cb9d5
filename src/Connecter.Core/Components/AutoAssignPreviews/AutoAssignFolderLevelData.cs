/*
 * Pairs a folder level number with a token sequence filter for previews, and supports deep copies:
 * each instance clones its filter, and the list extension clones every element into a new array.
 */
using Connecter.Components.FilenameAnalizer;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    public class AutoAssignFolderLevelData
    {
        public int Level
        {
            get;
            private set;
        }

        public ITokenSequenceFilter PreviewsFilter
        {
            get;
            private set;
        }

        public AutoAssignFolderLevelData(
            int level,
            ITokenSequenceFilter previewsFilter)
        {
            Level = level;
            PreviewsFilter = previewsFilter;
        }

        public AutoAssignFolderLevelData Clone()
        {
            // The level is copied as is while the filter goes through its own Clone, so a null
            // PreviewsFilter makes this throw.
            return new AutoAssignFolderLevelData(Level, PreviewsFilter.Clone());
        }
    }

    public static class AutoAssignFolderLevelDataExtensions
    {
        public static IReadOnlyList<AutoAssignFolderLevelData> Clone(this IReadOnlyList<AutoAssignFolderLevelData> list)
        {
            // ToArray runs every Clone at once, so the result is a fixed array rather than a lazy
            // query over the source list.
            return list.Select(d => d.Clone()).ToArray();
        }
    }
}

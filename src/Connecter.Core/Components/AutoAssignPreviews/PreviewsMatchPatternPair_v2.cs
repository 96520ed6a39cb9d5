/*
 * Holds the filter-based inputs for assigning previews: a token sequence filter for items, one for
 * previews, the per-level folder data and two option sets, one of them for folders. Everything is
 * set once in the constructor, and unlike AutoAssignFolderLevelData this type has no Clone of its
 * own.
 */
using Connecter.Components.FilenameAnalizer;
using System.Collections.Generic;

namespace Connecter.Components.AutoAssignPreviews
{
    public class PreviewsMatchPatternPair_v2
    {
        public ITokenSequenceFilter ItemsFilter
        {
            get;
            private set;
        }

        public ITokenSequenceFilter PreviewsFilter
        {
            get;
            private set;
        }

        public IReadOnlyList<AutoAssignFolderLevelData> FolderLevelDataList
        {
            get;
            private set;
        }
        public AutoAssignFilenameAnalizerOptions AutoAssignFilenameAnalizerOptions
        {
            get;
            private set;
        }
        public AutoAssignFilenameAnalizerOptions AutoAssignFilenameAnalizerOptionsForFolder
        {
            get;
            private set;
        }

        public PreviewsMatchPatternPair_v2(
            ITokenSequenceFilter itemsFilter,
            ITokenSequenceFilter previewsFilter,
            IReadOnlyList<AutoAssignFolderLevelData> folderLevelDataList,
            AutoAssignFilenameAnalizerOptions autoAssignFilenameAnalizerOptions,
            AutoAssignFilenameAnalizerOptions autoAssignFilenameAnalizerOptionsForFolder)
        {
            ItemsFilter = itemsFilter;
            PreviewsFilter = previewsFilter;
            // The list is kept by reference, not copied; callers that need an independent copy can
            // use the Clone extension on the list first.
            FolderLevelDataList = folderLevelDataList;
            this.AutoAssignFilenameAnalizerOptions = autoAssignFilenameAnalizerOptions;
            AutoAssignFilenameAnalizerOptionsForFolder = autoAssignFilenameAnalizerOptionsForFolder;
        }
    }
}

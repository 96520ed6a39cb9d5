/*
 * Bundles the match-pattern inputs for assigning previews to items: a pattern for items, one for
 * items within a folder, an adjusted pattern for images, per-level folder patterns and two option
 * sets, one of them for folders. Every property has a private setter, so a constructed instance
 * never changes its references, though the objects they point to are shared with the caller.
 */
using Connecter.Components.FilenameAnalizer;
using System.Collections.Generic;

namespace Connecter.Components.AutoAssignPreviews
{
    public class PreviewsMatchPatternPair
    {
        public FilenameAnalizer.IMatchPattern ItemsMatchPattern
        {
            get;
            private set;
        }

        public FilenameAnalizer.IMatchPattern AdjustedImagesTempPattern
        {
            get;
            private set;
        }

        public FilenameAnalizer.IMatchPattern ItemsForFolderMatchPattern
        {
            get;
            private set;
        }
        public IReadOnlyList<AutoAssignFolderLevelDataWithMatchPattern> FolderLevelDataList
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

        /// <summary>
        /// The parameter order differs from the property order, because itemsForFolderMatchPattern
        /// comes before adjustedImagesTempPattern, and both have the same type, so a swapped
        /// positional argument still compiles; named arguments avoid that.
        /// </summary>
        public PreviewsMatchPatternPair(
            FilenameAnalizer.IMatchPattern itemsMatchPattern,
            FilenameAnalizer.IMatchPattern itemsForFolderMatchPattern,
            FilenameAnalizer.IMatchPattern adjustedImagesTempPattern,
            IReadOnlyList<AutoAssignFolderLevelDataWithMatchPattern> folderLevelDataList,
            AutoAssignFilenameAnalizerOptions autoAssignFilenameAnalizerOptions,
            AutoAssignFilenameAnalizerOptions autoAssignFilenameAnalizerOptionsForFolder)
        {
            ItemsMatchPattern = itemsMatchPattern;
            ItemsForFolderMatchPattern = itemsForFolderMatchPattern;
            FolderLevelDataList = folderLevelDataList;
            AdjustedImagesTempPattern = adjustedImagesTempPattern;
            // The qualifier separates the property from the type of the same name; the parameter
            // alone would also resolve correctly.
            this.AutoAssignFilenameAnalizerOptions = autoAssignFilenameAnalizerOptions;
            AutoAssignFilenameAnalizerOptionsForFolder = autoAssignFilenameAnalizerOptionsForFolder;
        }
    }
}

/*
 * Holds a folder level number together with a match pattern for that folder level.
 */
using Connecter.Components.FilenameAnalizer;

namespace Connecter.Components.AutoAssignPreviews
{
    public class AutoAssignFolderLevelDataWithMatchPattern
    {
        public int Level
        {
            get;
            private set;
        }
        public FilenameAnalizer.IMatchPattern AdjustedFolderTempPattern
        {
            get;
            private set;
        }

        /// <summary>
        /// Both values are stored as given, with no copying or null check, and cannot change after
        /// construction.
        /// </summary>
        public AutoAssignFolderLevelDataWithMatchPattern(
            int level,
            FilenameAnalizer.IMatchPattern adjustedFolderTempPattern)
        {
            Level = level;
            AdjustedFolderTempPattern = adjustedFolderTempPattern;
        }
    }
}

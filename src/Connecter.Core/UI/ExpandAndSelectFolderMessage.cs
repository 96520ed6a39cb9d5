/*
 * Immutable message that names a folder to expand and says whether to select it once it is
 * expanded.
 */
using Connecter.IO;

namespace Connecter.UI
{
    public sealed class ExpandAndSelectFolderMessage
    {
        public DirectoryPath FolderPath { get; private set; }

        public bool SelectWhenExpanded { get; private set; }

        /// <summary>
        /// Converts the string with DirectoryPath.Create and delegates to the other constructor, so
        /// both constructors leave the object in the same state.
        /// </summary>
        public ExpandAndSelectFolderMessage(string folderPath, bool selectWhenExpanded)
            : this(DirectoryPath.Create(folderPath), selectWhenExpanded)
        {
        }

        public ExpandAndSelectFolderMessage(DirectoryPath folderPath, bool selectWhenExpanded)
        {
            this.FolderPath = folderPath;
            this.SelectWhenExpanded = selectWhenExpanded;
        }
    }
}

/*
 * Carries the folder to expand and select as a DirectoryPath. The string constructor converts
 * through DirectoryPath.Create, so both constructors store the same typed value.
 */
using Connecter.IO;

namespace Connecter.Messaging
{
    public sealed class ExpandAndSelectFolderMessage
    {
        public DirectoryPath FolderPath { get; private set; }

        public ExpandAndSelectFolderMessage(string folderPath)
            : this(DirectoryPath.Create(folderPath))
        { }

        public ExpandAndSelectFolderMessage(DirectoryPath folderPath)
        {
            FolderPath = folderPath;
        }
    }
}

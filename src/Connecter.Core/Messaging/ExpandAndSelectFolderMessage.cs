/*
 * Message carrying the folder to expand and select. It can be built from a DirectoryPath directly,
 * or from a string that DirectoryPath.Create converts first.
 */
using Connecter.IO;

namespace Connecter.Messaging
{
    public sealed class ExpandAndSelectFolderMessage
    {
        public DirectoryPath FolderPath { get; private set; }

        public ExpandAndSelectFolderMessage(string folderPath)
            : this(DirectoryPath.Create(folderPath))
        {
        }

        public ExpandAndSelectFolderMessage(DirectoryPath folderPath)
        {
            FolderPath = folderPath;
        }
    }
}

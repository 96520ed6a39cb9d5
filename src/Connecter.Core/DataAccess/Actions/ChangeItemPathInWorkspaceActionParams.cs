/*
 * Input for the item path change: the current path, the path to move to, and whether an item
 * already stored at the new path may be deleted first.
 */
using Connecter.IO;

namespace Connecter.DataAccess.Actions
{
    internal class ChangeItemPathInWorkspaceActionParams
    {
        public FilePath ItemPath { get; private set; }
        public FilePath NewItemPath { get; private set; }
        public bool OverwriteIfExists { get; private set; }

        public ChangeItemPathInWorkspaceActionParams(FilePath itemPath, FilePath newItemPath, bool overwriteIfExists)
        {
            ItemPath = itemPath;
            NewItemPath = newItemPath;
            OverwriteIfExists = overwriteIfExists;
        }
    }
}

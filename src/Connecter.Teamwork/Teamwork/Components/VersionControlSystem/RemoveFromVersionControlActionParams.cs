/*
 * Carries the inputs of a remove-from-version-control action: the item to remove and the folder
 * where its downloaded versions are kept.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class RemoveFromVersionControlActionParams
    {
        public BaseItem Item { get; private set; }

        public DirectoryPath VersionDownloadsDirectoryPath { get; private set; }

        public RemoveFromVersionControlActionParams(IBaseItem item,
            DirectoryPath versionDownloadsDirectoryPath)
        {
            // The cast throws InvalidCastException when item is not a BaseItem; a null item stays
            // null.
            this.Item = (BaseItem)item;
            this.VersionDownloadsDirectoryPath = versionDownloadsDirectoryPath;
        }
    }
}

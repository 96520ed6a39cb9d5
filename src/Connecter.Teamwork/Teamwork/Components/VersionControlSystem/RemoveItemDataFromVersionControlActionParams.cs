/*
 * Holds the values RemoveItemDataFromVersionControlAction needs: the Guid of the item whose data
 * is deleted and the optional downloads folder.
 */
using Connecter.IO;
using System;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class RemoveItemDataFromVersionControlActionParams
    {
        public Guid ItemGuid { get; private set; }

        /// <summary>
        /// When this is null or empty, the item's local downloaded data is left untouched.
        /// </summary>
        public DirectoryPath VersionDownloadsDirectoryPath { get; private set; }

        public RemoveItemDataFromVersionControlActionParams(Guid itemGuid,
            DirectoryPath versionDownloadsDirectoryPath)
        {
            this.ItemGuid = itemGuid;
            this.VersionDownloadsDirectoryPath = versionDownloadsDirectoryPath;
        }
    }
}

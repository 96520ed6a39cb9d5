/*
 * Describes a stored folder by its web directory path plus the bin status and creation time kept
 * by StorageItem. Path converts DirectoryPath on each access.
 */
using System;

namespace Connecter.IO
{
    public class StorageFolder : StorageItem
    {
        public WebDirectoryPath DirectoryPath { get; private set; }
        public override WebResourcePath Path { get { return DirectoryPath.ToWebResourcePath(); } }

        public StorageFolder(WebDirectoryPath directoryPath, bool isInBin, DateTime createdAt)
            : base(isInBin, createdAt)
        {
            DirectoryPath = directoryPath;
        }
    }
}

/*
 * Describes one path that a plugin install put on disk, marked as a file or a folder. IsRootFolder
 * flags the archive's top folder so that uninstall handles it after all the other items.
 */
using System;

namespace Connecter.Model.Components.Cinema4D
{
    class Cinema4DFileSystemItem
    {
        public bool IsRootFolder { get; set; }
        public string FullPath { get; set; }
        public FileSystemItemType Type { get; set; }

        public Cinema4DFileSystemItem()
        {

        }
        public Cinema4DFileSystemItem(string fullPath)
        {
            FullPath = fullPath;
        }
        public Cinema4DFileSystemItem(string fullPath, FileSystemItemType type)
        {
            FullPath = fullPath;
            Type = type;
        }
    }
}

using System;

namespace Connecter.IO
{
    /// <summary>
    /// Used to provide data for any file system changed events
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class FileSystemChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the type of the event.
        /// </summary>
        public FileSystemEvents EventType { get; private set; }

        /// <summary>
        /// Gets the full path of the file system item that has changed.
        /// </summary>
        public string ItemFullPath { get; private set; }

        /// <summary>
        /// Gets the name of the file system item that has changed.
        /// </summary>
        public string ItemName { get; private set; }

        /// <summary>
        /// Gets the file system item type.
        /// </summary>
        public FileSystemItemType ItemType { get; private set; }

        /// <summary>
        /// Stores the values as given, with no check for null paths or names.
        /// </summary>
        public FileSystemChangedEventArgs(FileSystemEvents type, string itemFullPath, string itemName, FileSystemItemType itemType)
        {
            EventType = type;
            ItemFullPath = itemFullPath;
            ItemName = itemName;
            ItemType = itemType;
        }
    }
}

#region Namespaces
using System;
#endregion
namespace Connecter.IO
{
    /// <summary>
    /// Arguments sent to the FileSystemChanged event.
    /// </summary>
    public class FileSystemChangedEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Event type.
        /// </summary>
        public FileSystemEvents EventType { get; private set; }

        /// <summary>
        /// Item full path.
        /// </summary>
        public string ItemFullPath { get; private set; }

        /// <summary>
        /// Item file name (if not a folder).
        /// </summary>
        public string ItemName { get; private set; }

        /// <summary>
        /// Item type.
        /// </summary>
        public FileSystemItemType ItemType { get; private set; }
        #endregion


        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">Event type.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="itemName">Item file name (if not a folder).</param>
        /// <param name="itemType">Item type.</param>
        public FileSystemChangedEventArgs(FileSystemEvents type, string itemFullPath, string itemName, FileSystemItemType itemType)
        {
            // Every value is set here once and cannot change after construction.
            EventType = type;
            ItemFullPath = itemFullPath;
            // May be null or empty when the item is a folder, as the parameter notes.
            ItemName = itemName;
            ItemType = itemType;
        }
        #endregion
    }
}

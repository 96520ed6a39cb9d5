#region Namespaces
using System;
#endregion
namespace Connecter.IO
{
    /// <summary>
    /// Arguments sent to the FileSystemChanged event.
    /// </summary>
    public class FileSystemItemChangedEventArgs : FileSystemChangedEventArgs
    {
        #region Properties

        /// <summary>
        /// Change item type .
        /// </summary>
        public FileSystemItemChangeType ItemChangeType { get; private set; }

        /// <summary>
        /// New Item full path.
        /// </summary>
        public string NewFullPath { get; private set; }

        /// <summary>
        /// New Item file name (if not a folder).
        /// </summary>
        public string NewName { get; private set; }
        #endregion


        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="itemName">Item file name (if not a folder).</param>
        /// <param name="itemType">Item type.</param>
        /// <param name="itemChangeType">Type of item's change.</param>
        public FileSystemItemChangedEventArgs(string itemFullPath, string itemName, FileSystemItemType itemType, FileSystemItemChangeType itemChangeType) : 
            base(FileSystemEvents.Changed, itemFullPath, itemName, itemType)
        {
            // EventType is always Changed for these args, fixed by the base call above.
            // NewFullPath and NewName stay null when this constructor is used on its own.
            ItemChangeType = itemChangeType;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="itemName">Item file name (if not a folder).</param>
        /// <param name="itemNewFullPath">Item new full path.</param>
        /// <param name="itemNewName">Item new file name (if not a folder).</param>
        /// <param name="itemType">Item type.</param>
        /// <param name="itemChangeType">Type of item's change.</param>
        public FileSystemItemChangedEventArgs(string itemFullPath, string itemName, string itemNewFullPath, string itemNewName, FileSystemItemType itemType, FileSystemItemChangeType itemChangeType) :
            this(itemFullPath, itemName, itemType, itemChangeType)
        {
            // Old and new paths are kept side by side, so a handler can match the old entry and
            // update it to the new one.
            NewFullPath = itemNewFullPath;
            NewName = itemNewName;
        }
        #endregion
    }
}

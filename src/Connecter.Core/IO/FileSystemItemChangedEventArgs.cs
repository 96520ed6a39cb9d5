namespace Connecter.IO
{
    /// <summary>
    /// Provides arguments (data) for FileSystemItemChangedEvent event
    /// </summary>
    public class FileSystemItemChangedEventArgs : FileSystemChangedEventArgs
    {
        /// <summary>
        /// Gets the type of the item change.
        /// </summary>
        public FileSystemItemChangeType ItemChangeType { get; private set; }

        /// <summary>
        /// Gets the new full path.
        /// </summary>
        public string NewFullPath { get; private set; }

        /// <summary>
        /// Gets the new name.
        /// </summary>
        public string NewName { get; private set; }

        /// <summary>
        /// The event type is always Changed; NewFullPath and NewName stay null with this overload.
        /// </summary>
        public FileSystemItemChangedEventArgs(string itemFullPath, string itemName, FileSystemItemType itemType,
                                              FileSystemItemChangeType itemChangeType)
            : base(FileSystemEvents.Changed, itemFullPath, itemName, itemType)
        {
            ItemChangeType = itemChangeType;
        }

        /// <summary>
        /// Sets the new path and name on top of the base arguments, for changes such as a rename
        /// that have a target.
        /// </summary>
        public FileSystemItemChangedEventArgs(string itemFullPath, string itemName, string itemNewFullPath, string itemNewName,
            FileSystemItemType itemType, FileSystemItemChangeType itemChangeType) 
            : this(itemFullPath, itemName, itemType, itemChangeType)
        {
            NewFullPath = itemNewFullPath;
            NewName = itemNewName;
        }

    }
}

using System;

namespace Connecter.IO
{
    public enum FileSystemItemType { Unknown, Folder, File }

    /// <summary>
    /// Flag values: for example, Created | Changed is 5, and All is 15.
    /// </summary>
    public enum FileSystemEvents { Created = 1, Deleted = 2, Changed = 4, All = 15 }

    /// <summary>
    /// Only Name is set explicitly, so ParentFolderName is 2 and LastWriteTime is 3.
    /// </summary>
    public enum FileSystemItemChangeType { Name = 1, ParentFolderName, LastWriteTime }

    public delegate void FileSystemItemCreatedEventHandler(Object sender, FileSystemChangedEventArgs args);

    public delegate void FileSystemItemDeletedEventHandler(Object sender, FileSystemChangedEventArgs args);

    public delegate void FileSystemItemChangedEventHandler(Object sender, FileSystemItemChangedEventArgs args);
}

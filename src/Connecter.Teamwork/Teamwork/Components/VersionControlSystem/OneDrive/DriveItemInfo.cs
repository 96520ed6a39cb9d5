
/*
 * Holds a OneDrive item's metadata as plain settable properties. Whether a file or folder details
 * object is present marks what kind of item it is, and a parent reference points to the containing
 * drive.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    internal class DriveItemInfo
    {
        public string ID { get; set; }
        public long Size { get; set; }
        public string Name { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public DriveItemFileDetails File { get; set; }
        public DriveItemFolderDetails Folder { get; set; }
        /// <summary>
        /// An item with both File and Folder null counts as neither, and nothing here stops both
        /// from being set.
        /// </summary>
        public bool IsFile => ( File != null);
        public bool IsFolder => ( Folder != null);
        public Connecter.WebDirectoryPath ParentDirectoryPath { get; set; }
        /// <summary>
        /// Path is rebuilt from ParentDirectoryPath and Name on every read, so ParentDirectoryPath
        /// must be set before Path is used.
        /// </summary>
        public Connecter.WebResourcePath Path => ParentDirectoryPath.GetChildPath(Name).ToWebResourcePath();
        public DriveItemParentReference ParentReference { get; set; }
    }

    internal class DriveItemFileDetails
    {
        public string MimeType { get; set; }
    }

    internal class DriveItemFolderDetails
    {
        public int ChildCount { get; set; }
    }

    internal class DriveItemParentReference
    {
        public string ID { get; set; }
        public string DriveId { get; set; }
        public string DriveType { get; set; }
    }
}

using System;
using Connecter.Cryptography;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Specifies the source blob of a content copy operation.
    /// </summary>
    internal class CopyContentSource
    {
        /// <summary>
        /// Creates a source whose blob lives directly in the root folder, with no subfolder.
        /// </summary>
        public static CopyContentSource InRootFolder(SHA256Hash contentHash)
        {
            return new CopyContentSource(contentHash, StorageLocation.RootFolder);
        }

        /// <summary>
        /// Creates a source whose blob lives in the subfolder named by the given guid.
        /// </summary>
        public static CopyContentSource InSubfolder(SHA256Hash contentHash, Guid subfolderName)
        {
            return new CopyContentSource(contentHash, StorageLocation.Subfolder(subfolderName));
        }

        /// <summary>
        /// Gets the hash of the content to copy.
        /// </summary>
        public SHA256Hash ContentHash { get; private set; }
        
        /// <summary>
        /// Gets the location of the blob with the content to copy.
        /// </summary>
        public StorageLocation StorageLocation { get; private set; }

        /// <summary>
        /// Stores both values as given, with no checks; a null hash or location is kept as is.
        /// </summary>
        public CopyContentSource(SHA256Hash contentHash, StorageLocation storageLocation)
        {
            this.ContentHash = contentHash;
            this.StorageLocation = storageLocation;
        }
    }

    /// <summary>
    /// Specifies the content details of a repository item.
    /// </summary>
    internal class ItemContentData
    {
        /// <summary>
        /// Describes item content stored directly in the root folder.
        /// </summary>
        public static ItemContentData InRootFolder(Guid itemGuid, SHA256Hash contentHash, ContentStorageOptions storageOptions)
        {
            return new ItemContentData(itemGuid, contentHash, storageOptions, StorageLocation.RootFolder);
        }

        /// <summary>
        /// Describes item content stored in the subfolder named by the given guid.
        /// </summary>
        public static ItemContentData InSubfolder(Guid itemGuid, SHA256Hash contentHash, ContentStorageOptions storageOptions, Guid subfolderName)
        {
            return new ItemContentData(itemGuid, contentHash, storageOptions, StorageLocation.Subfolder(subfolderName));
        }

        /// <summary>
        /// Gets the guid of the repository item to which the item content belongs.
        /// </summary>
        public Guid ItemGuid { get; private set; }

        /// <summary>
        /// Gets the hash of the item content. If the value is null, the item has no content.
        /// </summary>
        public SHA256Hash ContentHash { get; private set; }

        /// <summary>
        /// Gets the location of the blob holding the item content.
        /// </summary>
        public StorageLocation StorageLocation { get; private set; }

        /// <summary>
        /// Gets the options, that determine the content encoding and format.
        /// </summary>
        public ContentStorageOptions StorageOptions { get; private set; }

        /// <summary>
        /// Values are stored unchanged; a null content hash is allowed and means the item has no
        /// content.
        /// </summary>
        public ItemContentData(Guid itemGuid, SHA256Hash contentHash, ContentStorageOptions storageOptions, StorageLocation storageLocation)
        {
            this.ItemGuid = itemGuid;
            this.ContentHash = contentHash;
            this.StorageOptions = storageOptions;
            this.StorageLocation = storageLocation;
        }
    }

}

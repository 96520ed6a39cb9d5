namespace Connecter.Teamwork.Items
{
    /// <summary>Items merged event item information.</summary>
    public sealed class ItemsMergedWorkspaceEventItemInfo
    {
        /// <summary>Item ID.</summary>
        public long ID { get; set; }

        /// <summary>Item guid.</summary>
        public string Guid { get; set; }

        /// <summary>Item full path.</summary>
        public string FullPath { get; set; }

        /// <summary>Item description.</summary>
        public string Description { get; set; }

        /// <summary>Initializes instance of <see cref="ItemsMergedWorkspaceEventItemInfo"/> class with default values (used when deserializing).</summary>
        public ItemsMergedWorkspaceEventItemInfo() { }

        /// <summary>Initializes instance of <see cref="ItemsMergedWorkspaceEventItemInfo"/> class.</summary>
        /// <param name="id">Item ID.</param>
        /// <param name="guid">Item guid.</param>
        /// <param name="fullPath">Full path of the item.</param>
        /// <param name="description">Item description.</param>
        public ItemsMergedWorkspaceEventItemInfo(long id, string guid, string fullPath, string description)
        {
            // The ID and the Guid are both kept for the item.
            ID = id;
            Guid = guid;
            FullPath = fullPath;
            Description = description;
        }
    }
}

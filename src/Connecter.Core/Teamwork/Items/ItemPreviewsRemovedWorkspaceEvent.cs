namespace Connecter.Teamwork.Items
{
    /// <summary>Item previews were removed.</summary>
    public sealed class ItemPreviewsRemovedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Item guid.</summary>
        public string ItemGuid { get; set; }

        /// <summary>Item full path.</summary>
        public string ItemFullPath { get; set; }

        /// <summary>Previews.</summary>
        public PreviewInfo[] Previews { get; set; }

        /// <summary>Initializes instance of <see cref="ItemPreviewsRemovedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public ItemPreviewsRemovedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="ItemPreviewsRemovedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="preview">Preview</param>
        public ItemPreviewsRemovedWorkspaceEvent(string itemGuid, string itemFullPath, PreviewInfo preview)
            : this(itemGuid, itemFullPath, new[] { preview })
        {
        }

        /// <summary>Initializes instance of <see cref="ItemPreviewsRemovedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="previews">Previews</param>
        public ItemPreviewsRemovedWorkspaceEvent(string itemGuid, string itemFullPath, PreviewInfo[] previews)
        {
            // Unlike the added event, this event has no separate path array. Paths are read from
            // each PreviewInfo.
            ItemGuid = itemGuid;
            ItemFullPath = itemFullPath;
            Previews = previews;
        }
    }

    /// <summary>Preview information.</summary>
    public sealed class PreviewInfo
    {
        /// <summary>Guid.</summary>
        public string Guid { get; private set; }

        /// <summary>Full path.</summary>
        public string FullPath { get; private set; }

        /// <summary>ID.</summary>
        public long ID { get; private set; }

        /// <summary>Initializes instance of <see cref="PreviewInfo"/> class.</summary>
        /// <param name="id">ID.</param>
        /// <param name="guid">Guid.</param>
        /// <param name="fullPath">Full path.</param>
        public PreviewInfo(long id, System.Guid guid, string fullPath)
        {
            // The guid is stored in "D" format, and the setters are private.
            ID = id;
            Guid = guid.ToString();
            FullPath = fullPath;
        }
    }
}

using System;

namespace Connecter.Teamwork.Items
{
    /// <summary>Item previews ordering was changed.</summary>
    public class ItemPreviewsOrderingChangedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Item guid.</summary>
        public string ItemGuid { get; set; }

        /// <summary>Item full path.</summary>
        public string ItemFullPath { get; set; }

        /// <summary>Ordering changes.</summary>
        public PreviewPositionChange[] Changes { get; set; }

        /// <summary>Initializes instance of <see cref="ItemPreviewsOrderingChangedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public ItemPreviewsOrderingChangedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="ItemPreviewsOrderingChangedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="changes">Item preview change.</param>.
        public ItemPreviewsOrderingChangedWorkspaceEvent(Guid itemGuid, string itemFullPath, PreviewPositionChange[] changes)
            : this(itemGuid.ToString(), itemFullPath, changes)
        {
        }
        /// <summary>Initializes instance of <see cref="ItemPreviewsOrderingChangedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="changes">Item preview change.</param>.
        public ItemPreviewsOrderingChangedWorkspaceEvent(string itemGuid, string itemFullPath, PreviewPositionChange[] changes)
        {
            // The changes array is stored as given and is not copied.
            ItemGuid = itemGuid;
            ItemFullPath = itemFullPath;
            Changes = changes;
        }
    }
}

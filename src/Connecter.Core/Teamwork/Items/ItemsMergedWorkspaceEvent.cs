namespace Connecter.Teamwork.Items
{
    /// <summary>Items were merged.</summary>
    public sealed class ItemsMergedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Source item that was removed after the operation.</summary>
        public ItemsMergedWorkspaceEventItemInfo SourceItemInfo { get; set; }

        /// <summary>Target item.</summary>
        public ItemsMergedWorkspaceEventItemInfo TargetItemInfo { get; set; }

        /// <summary>Initializes instance of <see cref="ItemsMergedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public ItemsMergedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="ItemsMergedWorkspaceEvent"/> class.</summary>
        /// <param name="sourceItemInfo">Source item that was removed.</param>
        /// <param name="targetItemInfo">Target item.</param>
        public ItemsMergedWorkspaceEvent(ItemsMergedWorkspaceEventItemInfo sourceItemInfo, ItemsMergedWorkspaceEventItemInfo targetItemInfo)
        {
            // Both infos are stored as given. The source info describes an item that no longer
            // exists after the merge.
            SourceItemInfo = sourceItemInfo;
            TargetItemInfo = targetItemInfo;
        }
    }
}

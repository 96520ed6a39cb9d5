namespace Connecter.Teamwork.Items
{
    /// <summary>Items were removed from category.</summary>
    public sealed class ItemsRemovedFromCategoryWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Category guid.</summary>
        public string CategoryGuid { get; set; }

        /// <summary>Item full paths.</summary>
        public string[] ItemFullPaths { get; set; }

        /// <summary>Removed items.</summary>
        public WorkspaceEventItemInfo[] Items { get; set; }

        /// <summary>Initializes instance of <see cref="ItemsRemovedFromCategoryWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public ItemsRemovedFromCategoryWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="ItemsRemovedFromCategoryWorkspaceEvent"/> class.</summary>
        /// <param name="categoryGuid">Category guid.</param>
        /// <param name="itemFullPaths">Removed items' full paths.</param>
        /// <param name="items">Affected items.</param>
        public ItemsRemovedFromCategoryWorkspaceEvent(string categoryGuid, string[] itemFullPaths, WorkspaceEventItemInfo[] items)
        {
            // The path array and the item infos are not checked against each other.
            CategoryGuid = categoryGuid;
            ItemFullPaths = itemFullPaths;
            Items = items;
        }
    }
}

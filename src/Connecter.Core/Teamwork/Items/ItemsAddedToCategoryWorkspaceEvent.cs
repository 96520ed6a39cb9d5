namespace Connecter.Teamwork.Items
{
    /// <summary>New items were added to category.</summary>
    public sealed class ItemsAddedToCategoryWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Category guid.</summary>
        public string CategoryGuid { get; set; }

        /// <summary>Added items full paths.</summary>
        public string[] ItemFullPaths { get; set; }

        /// <summary>Affected items.</summary>
        public WorkspaceEventItemInfo[] Items { get; set; }

        /// <summary>Categories from which added items were removed.</summary>
        public WorkspaceEventCategoryInfo[] CategoriesWithRemovedItems { get; set; }

        /// <summary>Initializes instance of <see cref="ItemsAddedToCategoryWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public ItemsAddedToCategoryWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="ItemsAddedToCategoryWorkspaceEvent"/> class.</summary>
        /// <param name="categoryGuid">Category guid.</param>
        /// <param name="itemFullPaths">Added items full paths.</param>
        /// <param name="items">Items.</param>
        /// <param name="categoriesWithRemovedItems">Categories with items, that were removed.</param>
        public ItemsAddedToCategoryWorkspaceEvent(string categoryGuid, string[] itemFullPaths, WorkspaceEventItemInfo[] items, WorkspaceEventCategoryInfo[] categoriesWithRemovedItems)
        {
            // ItemFullPaths and Items are passed separately and are not checked against each
            // other, so callers must keep their lengths and order aligned.
            CategoryGuid = categoryGuid;
            ItemFullPaths = itemFullPaths;
            Items = items;
            CategoriesWithRemovedItems = categoriesWithRemovedItems;
        }
    }
}

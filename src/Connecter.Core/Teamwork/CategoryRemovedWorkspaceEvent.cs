namespace Connecter.Teamwork
{
    /// <summary>Category was removed.</summary>
    public sealed class CategoryRemovedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Category guid.</summary>
        public string CategoryGuid { get; set; }

        /// <summary>Category name.</summary>
        public string CategoryName { get; set; }

        /// <summary>Initializes instance of <see cref="CategoryRemovedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public CategoryRemovedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="CategoryRemovedWorkspaceEvent"/> class.</summary>
        /// <param name="categoryGuid">Category guid.</param>
        /// <param name="categoryName">Category name.</param>
        public CategoryRemovedWorkspaceEvent(string categoryGuid, string categoryName)
        {
            // The name is kept alongside the guid, so a receiver still has the name even though
            // the category has been removed.
            CategoryGuid = categoryGuid;
            CategoryName = categoryName;
        }
    }
}

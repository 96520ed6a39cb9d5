namespace Connecter 
{
    /// <summary>
    /// Event argument for when a category is removed.
    /// </summary>
    public sealed class CategoryRemovedWorkspaceEvent : IWorkspaceEvent
    {
        public string CategoryGuid { get; set; }
        public string CategoryName { get; set; }

        /// <summary>
        /// Leaves CategoryGuid and CategoryName null until they are set through the public setters.
        /// </summary>
        public CategoryRemovedWorkspaceEvent() {}
        public CategoryRemovedWorkspaceEvent(string categoryGuid, string categoryName)
        {
            CategoryGuid = categoryGuid;
            CategoryName = categoryName;
        }
    }
}

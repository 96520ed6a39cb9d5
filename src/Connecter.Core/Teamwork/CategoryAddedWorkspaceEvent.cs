namespace Connecter.Teamwork
{
    /// <summary>Category was added.</summary>
    public sealed class CategoryAddedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>New category name.</summary>
        public string Name { get; set; }

        /// <summary>New category guid.</summary>
        public string CategoryGuid { get; set; }

        /// <summary>Category parent guid</summary>
        public string ParentGuid { get; set; }

        /// <summary>Initializes instance of <see cref="CategoryAddedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public CategoryAddedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="CategoryAddedWorkspaceEvent"/> class.</summary>
        /// <param name="categoryGuid">New category guid.</param>
        /// <param name="parentGuid">Parent guid.</param>
        /// <param name="name">New category name.</param>
        public CategoryAddedWorkspaceEvent(string categoryGuid, string parentGuid, string name)
        {
            // All three arguments are strings in the order guid, parent, name, so swapping any two
            // of them still compiles.
            CategoryGuid = categoryGuid;
            ParentGuid = parentGuid;
            Name = name;
        }
    }
}

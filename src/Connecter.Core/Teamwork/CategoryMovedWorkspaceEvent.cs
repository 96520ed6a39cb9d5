namespace Connecter.Teamwork
{
    /// <summary>Category was moved within workspace.</summary>
    public sealed class CategoryMovedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Moved category guid.</summary>
        public string CategoryGuid { get; set; }

        /// <summary>New parent guid.</summary>
        public string ParentGuid { get; set; }

        /// <summary>Initializes instance of <see cref="CategoryMovedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public CategoryMovedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="CategoryMovedWorkspaceEvent"/> class.</summary>
        /// <param name="categoryGuid">Moved category guid.</param>
        /// <param name="parentGuid">New parent guid.</param>
        public CategoryMovedWorkspaceEvent(string categoryGuid, string parentGuid)
        {
            // Only the new parent is recorded; the previous parent is not part of this event.
            CategoryGuid = categoryGuid;
            ParentGuid = parentGuid;
        }
    }
}

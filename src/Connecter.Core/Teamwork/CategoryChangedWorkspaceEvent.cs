namespace Connecter.Teamwork
{
    /// <summary>Category property was changed.</summary>
    public sealed class CategoryChangedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Category guid.</summary>
        public string CategoryGuid { get; set; }

        /// <summary>Property name.</summary>
        public string PropertyName { get; set; }

        /// <summary>Property new value.</summary>
        public string PropertyValue { get; set; }

        /// <summary>Initializes instance of <see cref="CategoryChangedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public CategoryChangedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="CategoryChangedWorkspaceEvent"/> class.</summary>
        /// <param name="categoryGuid">Category guid.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="propertyValue">New property value.</param>
        public CategoryChangedWorkspaceEvent(string categoryGuid, string propertyName, string propertyValue)
        {
            // The new value is passed as a string, so senders and receivers must convert the
            // property's value to and from text.
            CategoryGuid = categoryGuid;
            PropertyName = propertyName;
            PropertyValue = propertyValue;
        }
    }
}

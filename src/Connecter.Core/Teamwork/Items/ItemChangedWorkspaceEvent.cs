using System;

namespace Connecter.Teamwork.Items
{
    /// <summary>Item property was changed.</summary>
    public sealed class ItemChangedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Item guid.</summary>
        public string ItemGuid { get; set; }

        /// <summary>Item full path.</summary>
        public string ItemFullPath { get; set; }

        /// <summary>Changed property name.</summary>
        public string PropertyName { get; set; }

        /// <summary>Property value.</summary>
        public string PropertyValue { get; set; }

        /// <summary>Value that was changed.</summary>
        public string OldPropertyValue { get; set; }

        /// <summary>Initializes instance of <see cref="ItemChangedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public ItemChangedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="ItemChangedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="propertyName">Property that was changed.</param>
        /// <param name="propertyValue">Property new value.</param>
        /// <param name="oldPropertyValue">Property old value.</param>
        public ItemChangedWorkspaceEvent(string itemGuid, string itemFullPath, string propertyName, string propertyValue, string oldPropertyValue)
        {
            // The new value comes before the old value, and both are strings, so swapping them
            // still compiles.
            ItemGuid = itemGuid;
            ItemFullPath = itemFullPath;
            PropertyName = propertyName;
            PropertyValue = propertyValue;
            OldPropertyValue = oldPropertyValue;
        }

        /// <summary>Initializes instance of <see cref="ItemChangedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="propertyName">Property that was changed.</param>
        /// <param name="propertyValue">Property new value.</param>
        /// <param name="oldPropertyValue">Property old value.</param>
        public ItemChangedWorkspaceEvent(Guid itemGuid, string itemFullPath, string propertyName, string propertyValue, string oldPropertyValue)
            : this(itemGuid.ToString(), itemFullPath, propertyName, propertyValue, oldPropertyValue)
        {
        }
    }
}

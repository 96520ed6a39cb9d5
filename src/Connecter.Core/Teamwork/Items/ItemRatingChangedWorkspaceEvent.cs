using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Teamwork.Items
{
    /// <summary>Item rating was changed.</summary>
    public sealed class ItemRatingChangedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Item guid.</summary>
        public string ItemGuid { get; set; }

        /// <summary>Item full path.</summary>
        public string ItemFullPath { get; set; }

        /// <summary>Old rating.</summary>
        public ItemRating OldRating { get; set; }

        /// <summary>New rating.</summary>
        public ItemRating NewRating { get; set; }

        /// <summary>Initializes instance of <see cref="ItemRatingChangedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public ItemRatingChangedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="ItemRatingChangedWorkspaceEvent"/> class.</summary>
        /// <param name="itemFullPath">Full path of the item.</param>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="oldRating">Old item rating.</param>
        /// <param name="newRating">New item rating.</param>
        public ItemRatingChangedWorkspaceEvent(string itemFullPath, Guid itemGuid, ItemRating oldRating, ItemRating newRating)
            : this(itemFullPath, itemGuid.ToString(), oldRating, newRating)
        {
        }

        /// <summary>Initializes instance of <see cref="ItemRatingChangedWorkspaceEvent"/> class.</summary>
        /// <param name="itemFullPath">Full path of the item.</param>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="oldRating">Old item rating.</param>
        /// <param name="newRating">New item rating.</param>
        public ItemRatingChangedWorkspaceEvent(string itemFullPath, string itemGuid, ItemRating oldRating, ItemRating newRating)
        {
            // The guid is stored as a string. The Guid overload converts it with ToString(), which
            // gives the "D" format, for example 0f8fad5b-d9cb-469f-a165-70867728950e.
            ItemFullPath = itemFullPath;
            ItemGuid = itemGuid;
            OldRating = oldRating;
            NewRating = newRating;
        }
    }
}

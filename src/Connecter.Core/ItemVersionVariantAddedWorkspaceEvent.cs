/*
 * Builds a workspace event for a variant added to an item version, under the activity name
 * "ItemVersionVariantAdded". ForVariant copies the variant's own fields, its version's item and
 * version Guids, and the variant's Timestamp into the seven-argument constructor, which stores
 * each one in its property unchanged.
 */
namespace Connecter
{
    using System;

    using Connecter.Cryptography;
    using Connecter.Model.BusinessObjects;

    public class ItemVersionVariantAddedWorkspaceEvent : IWorkspaceEvent
    {
        public const string ActivityName = "ItemVersionVariantAdded";

        /// <summary>
        /// Creates a new instance for the specified <param name="variant" />.
        /// </summary>
        public static ItemVersionVariantAddedWorkspaceEvent ForVariant(VersionVariantEntity variant)
        {
            // Reads variant.Version for both the item Guid and the version Guid, so the variant
            // must have its Version set. The timestamp comes from the variant itself, not from the
            // clock.
            return new ItemVersionVariantAddedWorkspaceEvent(
                variant.Guid,
                variant.Version.ItemGuid, variant.Version.Guid,
                variant.Hash,
                variant.Publisher,
                variant.FileName,
                variant.Timestamp);
        }

        #region Public Properties

        public Guid Guid { get; set; }

        public Guid ItemGuid { get; set; }

        public Guid VersionGuid { get; set; } 

        public SHA256Hash Hash { get; set; }

        public VersionPublisher Publisher { get; set; }

        public string FileName { get; set; }

        public DateTime Timestamp { get; set; }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Leaves every property at its default, such as Guid.Empty, a null FileName and
        /// DateTime.MinValue, for callers that fill the properties in afterwards.
        /// </summary>
        public ItemVersionVariantAddedWorkspaceEvent()
        {
        }

        public ItemVersionVariantAddedWorkspaceEvent(Guid guid, Guid itemGuid, Guid versionGuid, SHA256Hash hash, VersionPublisher publisher, string fileName, DateTime timestamp)
        {
            this.Guid = guid;
            this.ItemGuid = itemGuid;
            this.VersionGuid = versionGuid;
            this.Hash = hash;
            this.Publisher = publisher;
            this.FileName = fileName;
            this.Timestamp = timestamp;
        } 
        #endregion Public Constructors
    }
}

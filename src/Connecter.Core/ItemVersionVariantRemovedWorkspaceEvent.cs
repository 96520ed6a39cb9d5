/*
 * Builds the workspace event for a variant removed from an item version, under the activity name
 * "ItemVersionVariantRemoved". ForVariant passes the same variant fields as the added event except
 * the timestamp, which the six-argument constructor takes from the clock instead.
 */
namespace Connecter
{
    using System;

    using Connecter.Cryptography;
    using Connecter.Model.BusinessObjects;

    public class ItemVersionVariantRemovedWorkspaceEvent : Connecter.IWorkspaceEvent
    {
        public const string ActivityName = "ItemVersionVariantRemoved";

        #region Public Methods

        /// <summary>
        /// Creates a new instance for the specified <param name="variant" />.
        /// </summary>
        public static ItemVersionVariantRemovedWorkspaceEvent ForVariant(VersionVariantEntity variant)
        {
            // Dereferences variant.Version for the item and version Guids, so the variant needs a
            // Version. The variant's own Timestamp is not passed on.
            return new ItemVersionVariantRemovedWorkspaceEvent(
                variant.Guid,
                variant.Version.ItemGuid, variant.Version.Guid,
                variant.Hash,
                variant.Publisher,
                variant.FileName);
        }
        #endregion

        #region Public Properties

        public Guid Guid { get; set; }

        public Guid ItemGuid { get; set; }

        public Guid VersionGuid { get; set; }

        public SHA256Hash Hash { get; set; }

        public string FileName { get; set; }

        public VersionPublisher Publisher { get; set; }

        public DateTime Timestamp { get; set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Leaves all properties at their defaults, including Timestamp at DateTime.MinValue,
        /// because only the other constructor stamps the time.
        /// </summary>
        public ItemVersionVariantRemovedWorkspaceEvent()
        {
        }

        public ItemVersionVariantRemovedWorkspaceEvent(Guid guid, Guid itemGuid, Guid versionGuid, SHA256Hash hash, VersionPublisher publisher, string fileName)
        {
            this.Guid = guid;
            this.ItemGuid = itemGuid;
            this.VersionGuid = versionGuid;
            this.Hash = hash;
            this.Publisher = publisher;
            this.FileName = fileName;
            // Stamps the time in UTC at construction, so the value records when this event object
            // was built, not when the variant was created.
            this.Timestamp = DateTime.UtcNow;
        }

        #endregion Public Constructors
    }
}

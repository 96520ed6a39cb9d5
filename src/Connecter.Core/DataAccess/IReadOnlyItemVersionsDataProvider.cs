/*
 * Read contract for item versions. It checks whether an item or a repository has versions and
 * lists version details and versioned item IDs. Versions can be found by item ID or Guid, by
 * version ID or Guid, or by item ID plus version number. Per-version queries give variant counts,
 * activity history and an activity registry keyed by version Guid.
 */
namespace Connecter.DataAccess
{
    using System;
    using System.Collections.Generic;

    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    public interface IReadOnlyItemVersionsDataProvider : IReadOnlyDataProvider
    {
        bool HasVersionsForItem(long itemID);

        bool HasVersionsForRepository(DirectoryPath directoryPath);

        IEnumerable<VersionDetails> GetAllVersionDetails();

        /// <summary>
        /// Gets IDs for all line items in versioning
        /// </summary>
        /// <returns>An enumeration of the longs</returns>
        IEnumerable<long> GetIDsForVersionedItems();

        IEnumerable<VersionEntity> GetVersionsForItem(long itemID);

        IEnumerable<VersionEntity> GetVersionsForItem(Guid itemGuid);

        int GetVariantsCount(long versionID);
        VersionEntity GetVersionByID(long id);

        VersionEntity GetVersionByGuid(Guid guid);

        VersionEntity GetVersion(long itemID, int versionNumber);

        IEnumerable<VersionActivityEntity> GetActivityHistory(long versionID);

        IVersionActivityRegistry GetRegistryByVersionGuid(Guid versionGuid);
    }
}

/*
 * Exports one shared MEF instance as both the read-only and read-write item-versions provider. It
 * keeps no versions: every query answers empty, false, zero or null, and every delete returns
 * without effect, whatever the argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Personal.DataAccess
{
    [Export(typeof(IReadOnlyItemVersionsDataProvider))]
    [Export(typeof(IItemVersionsDataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ItemVersionsDataProvider : DummyDataProviderBase<VersionEntity>, IItemVersionsDataProvider
    {
        #region IItemVersionsDataProvider Members

        /// <summary>
        /// Both existence checks report false for any item or repository, so code guarded by them
        /// skips version handling.
        /// </summary>
        public bool HasVersionsForItem(long itemID)
        {
            return false;
        }

        public bool HasVersionsForRepository(DirectoryPath directoryPath)
        {
            return false;
        }        

        public IEnumerable<VersionDetails> GetAllVersionDetails()
        {
            return Enumerable.Empty<VersionDetails>();
        }

        /// <summary>
        /// Deleting by numeric ID or by Guid changes nothing, since nothing is stored.
        /// </summary>
        public void DeleteVersionsForItem(long itemID)
        {
        }

        public void DeleteVersionsForItem(Guid itemGuid)
        {
        }

        public IEnumerable<long> GetIDsForVersionedItems()
        {
            return Enumerable.Empty<long>();
        }

        public IEnumerable<VersionEntity> GetVersionsForItem(long itemID)
        {
            return Enumerable.Empty<VersionEntity>();
        }

        public IEnumerable<VersionEntity> GetVersionsForItem(Guid itemGuid)
        {
            return Enumerable.Empty<VersionEntity>();
        }

        /// <summary>
        /// Single-version lookups by ID, by Guid, or by ID plus version number all return null, so
        /// callers must treat the version as absent.
        /// </summary>
        public VersionEntity GetVersionByID(long id)
        {
            return null;
        }

        public VersionEntity GetVersionByGuid(Guid guid)
        {
            return null;
        }

        public VersionEntity GetVersion(long iD, int versionNumber)
        {
            return null;
        }

        public IVersionActivityRegistry GetRegistryByVersionGuid(Guid versionGuid)
        {
            return null;
        }

        /// <summary>
        /// Reports zero variants for every version ID.
        /// </summary>
        public int GetVariantsCount(long versionID)
        {
            return 0;
        }

        public IEnumerable<VersionActivityEntity> GetActivityHistory(long id)
        {
            return Enumerable.Empty<VersionActivityEntity>();            
        }

        public void Delete(VersionStatusEntity statusEntity)
        {
        }

        public void Delete(VersionVariantEntity variantEntity)
        {
        }

        #endregion
    }
}

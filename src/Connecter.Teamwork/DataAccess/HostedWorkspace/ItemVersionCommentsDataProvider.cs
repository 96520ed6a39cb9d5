/*
 * Reads and tracks version comment entities, looking them up by Guid or by the ID of the version
 * they belong to, with changes saved through the common provider base.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    /// <summary>
    /// Implements a DAO for managing the version comments in the database.
    /// </summary>
    [Export(typeof(IItemVersionCommentsDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IReadOnlyItemVersionCommentsDataProvider))]
    internal class ItemVersionCommentsDataProvider : CommonDataProviderBase<VersionCommentEntity>, IItemVersionCommentsDataProvider, IReadOnlyItemVersionCommentsDataProvider
    {
        /// <summary>
        /// Uses the ItemVersions ordering value to set this provider's place among providers when
        /// changes are saved.
        /// </summary>
        public override double SavingChangesOrderingPriority
        {
            get
            {
                return DataProviderSavingChangedOrderingPriorities.ItemVersions;
            }
        }

        public ItemVersionCommentsDataProvider()
            : base(TargetResources.ItemsTagsRepositories)
        {
        }

        public VersionCommentEntity GetByGuid(Guid guid)
        {
            return this.FirstOrDefault(e => e.Guid == guid);
        }

        public IEnumerable<VersionCommentEntity> GetCommentsForVersionWithID(long versionID)
        {
            return this.Find((VersionCommentEntity e) => e.VersionID == versionID);
        }
    }
}

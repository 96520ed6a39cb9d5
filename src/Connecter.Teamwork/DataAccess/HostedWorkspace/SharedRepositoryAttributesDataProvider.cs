/*
 * Provides the shared-resource repository attributes for a hosted workspace, exported through MEF
 * as a new instance per import. Its query view holds only rows whose UserID is 0, and saving
 * queues workspace events.
 */
using System.Linq;
using System.ComponentModel.Composition;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.DataAccess.Common;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    [PartCreationPolicy( CreationPolicy.NonShared )]
    [Export( typeof( ISharedRepositoryAttributesDataProvider ) )]
    [Export( typeof( IReadOnlySharedRepositoryAttributesDataProvider ) )]
    internal class SharedRepositoryAttributesDataProvider : LocalOrSharedRepositoryAttributesDataProviderBase, ISharedRepositoryAttributesDataProvider
    {
        /// <summary>
        /// Narrows the inherited query to rows with UserID 0, so attributes stamped with any user's
        /// ID never surface through this provider.
        /// </summary>
        protected override IQueryable<RepositoryAttribute> QueryableSet => base.QueryableSet.Where( a => a.UserID == 0 );

        public override double SavingChangesOrderingPriority => DataProviderSavingChangedOrderingPriorities.RepositoryAttributes;

        public SharedRepositoryAttributesDataProvider()
            : base( TargetResources.SharedAttributes )
        {
        }

        /// <summary>
        /// Runs only the inherited AddWorkspaceEvents and does not call base.OnSavingChanges.
        /// </summary>
        protected override void OnSavingChanges()
        {
            AddWorkspaceEvents();
        }
    }
}

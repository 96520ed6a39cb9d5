/*
 * Provides repository attributes from the shared-attributes resource for a serverless workspace,
 * exported through MEF as a new instance per import. QueryableSet is not overridden, so rows for
 * every UserID are visible, and saving queues workspace events.
 */
using System.ComponentModel.Composition;
using Connecter.DataAccess;
using Connecter.Teamwork.DataAccess.Common;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    [PartCreationPolicy( CreationPolicy.NonShared )]
    [Export( typeof( ISharedRepositoryAttributesDataProvider ) )]
    [Export( typeof( IReadOnlySharedRepositoryAttributesDataProvider ) )]
    internal class SharedRepositoryAttributesDataProvider : LocalOrSharedRepositoryAttributesDataProviderBase, ISharedRepositoryAttributesDataProvider
    {
        public override double SavingChangesOrderingPriority => DataProviderSavingChangedOrderingPriorities.RepositoryAttributes;

        public SharedRepositoryAttributesDataProvider()
            : base( TargetResources.SharedAttributes )
        {
        }

        /// <summary>
        /// Calls only the inherited AddWorkspaceEvents; base.OnSavingChanges is not invoked.
        /// </summary>
        protected override void OnSavingChanges()
        {
            AddWorkspaceEvents();
        }
    }
}

/*
 * Provides repository attributes kept in the local database for a serverless workspace. It is
 * exported through MEF as a new instance per import, and inherits its query and saving behavior
 * unchanged.
 */
using System.ComponentModel.Composition;
using Connecter.DataAccess;
using Connecter.Teamwork.DataAccess.Common;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    [PartCreationPolicy( CreationPolicy.NonShared )]
    [Export( typeof( ILocalRepositoryAttributesDataProvider ) )]
    [Export( typeof( IReadOnlyLocalRepositoryAttributesDataProvider ) )]
    internal class LocalRepositoryAttributesDataProvider : LocalOrSharedRepositoryAttributesDataProviderBase, ILocalRepositoryAttributesDataProvider
    {
        public override double SavingChangesOrderingPriority => DataProviderSavingChangedOrderingPriorities.RepositoryAttributes;

        public LocalRepositoryAttributesDataProvider()
            : base( TargetResources.LocalDatabase )
        {
        }
    }
}

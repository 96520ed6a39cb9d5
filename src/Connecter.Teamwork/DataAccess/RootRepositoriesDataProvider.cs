/*
 * Exposes repository entities stored in the items, tags and repositories resource, exported
 * through MEF as a new instance per import. Path lookups are delegated to RepositoriesQueryUtils
 * with this provider as the source. Each added entity queues a RepositoryAddedWorkspaceEvent, and
 * each deleted entity queues a RepositoryRemovedWorkspaceEvent, both carrying the entity's
 * FullPath.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Connecter.DataAccess;
using Connecter.IO;

namespace Connecter.Teamwork.DataAccess
{
    [PartCreationPolicy( CreationPolicy.NonShared )]
    [Export( typeof( IRootRepositoriesDataProvider ) )]
    [Export( typeof( IReadOnlyRootRepositoriesDataProvider ) )]
    internal class RootRepositoriesDataProvider : CommonDataProviderBase<RepositoryEntity>, IRootRepositoriesDataProvider
    {
        public override double SavingChangesOrderingPriority { get { return DataProviderSavingChangedOrderingPriorities.RootRepositories; } }

        protected RootRepositoriesDataProvider() : base( TargetResources.ItemsTagsRepositories )
        {
        }

        /// <summary>
        /// Returns whatever RepositoriesQueryUtils.GetEntityByFullPath finds in this provider's
        /// query for the path.
        /// </summary>
        public RepositoryEntity FindByPath( DirectoryPath path )
        {
            return RepositoriesQueryUtils.GetEntityByFullPath( this, path );
        }

        public IEnumerable<RepositoryEntity> FindSubrepositoriesOf( DirectoryPath path )
        {
            return RepositoriesQueryUtils.FindSubrepositoriesOf( this, path );
        }

        public bool ExistsWithPath( DirectoryPath path )
        {
            return RepositoriesQueryUtils.ExistsEntityWithPath( this, path );
        }

        protected override void OnAddingEntity( RepositoryEntity entity )
        {
            base.OnAddingEntity( entity );

            // The event is queued as soon as the entity is added, not when changes are saved.
            RepositoryAddedWorkspaceEvent repositoryAdded = new RepositoryAddedWorkspaceEvent( entity.FullPath );

            AddWorkspaceEvent( repositoryAdded );
        }

        protected override void OnDeletingEntities( IEnumerable<RepositoryEntity> entities )
        {
            base.OnDeletingEntities( entities );

            // One removal event is queued per entity, so deleting three repositories yields three
            // events.
            foreach( var entity in entities )
            {
                RepositoryRemovedWorkspaceEvent repositoryRemoved = new RepositoryRemovedWorkspaceEvent( true, entity.FullPath );

                AddWorkspaceEvent( repositoryRemoved );
            }
        }
    }
}

/*
 * Serves tag attributes from the items, tags and repositories resource for a serverless workspace,
 * and reports Color and Icon changes as CategoryChangedWorkspaceEvent entries. Events for
 * additions and deletions are queued when each entity is added or deleted. Events for value
 * changes are queued during saving, after the base save step.
 */
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    internal class SharedTagAttributesDataProvider : TagAttributesDataProviderBase
    {
        public override double SavingChangesOrderingPriority => DataProviderSavingChangedOrderingPriorities.TagAttributes;

        public SharedTagAttributesDataProvider() : base( TargetResources.ItemsTagsRepositories )
        {
        }

        /// <summary>
        /// Attribute key 2 is reported as Color and key 3 as Icon, carrying the new value; other
        /// keys queue nothing.
        /// </summary>
        protected override void OnAddingEntity( TagAttribute entity )
        {
            base.OnAddingEntity( entity );

            if( entity.Attribute == 2 )
            {
                CategoryChangedWorkspaceEvent categoryChanged = new CategoryChangedWorkspaceEvent( entity.TagGUID, "Color", entity.Value );

                AddWorkspaceEvent( categoryChanged );
            }
            else if( entity.Attribute == 3 )
            {
                CategoryChangedWorkspaceEvent categoryChanged = new CategoryChangedWorkspaceEvent( entity.TagGUID, "Icon", entity.Value );

                AddWorkspaceEvent( categoryChanged );
            }
        }

        /// <summary>
        /// A deleted Color or Icon attribute is reported with an empty string as its value, so the
        /// event itself does not carry the old value.
        /// </summary>
        protected override void OnDeletingEntities( IEnumerable<TagAttribute> entities )
        {
            base.OnDeletingEntities( entities );

            foreach( var ra in entities )
            {
                if( ra.Attribute == 2 )
                {
                    CategoryChangedWorkspaceEvent categoryChanged = new CategoryChangedWorkspaceEvent( ra.TagGUID, "Color", string.Empty );

                    AddWorkspaceEvent( categoryChanged );
                }
                else if( ra.Attribute == 3 )
                {
                    CategoryChangedWorkspaceEvent categoryChanged = new CategoryChangedWorkspaceEvent( ra.TagGUID, "Icon", string.Empty );

                    AddWorkspaceEvent( categoryChanged );
                }
            }
        }

        /// <summary>
        /// Only modified entries are handled here because added and deleted ones have already
        /// queued their events in the two hooks above.
        /// </summary>
        protected override void OnSavingChanges()
        {
            base.OnSavingChanges();

            IEnumerable<ObjectStateEntry> modifiedAttributes = GetModifiedEntities( RepositoryAttributeProperties.Value );

            // Cast throws if any returned entry's entity is not a TagAttribute.
            var tagAttributes = modifiedAttributes.Select( e => e.Entity ).Cast<TagAttribute>();

            foreach( var a in tagAttributes )
            {
                if( a.Attribute == 2 )
                {
                    CategoryChangedWorkspaceEvent categoryChanged = new CategoryChangedWorkspaceEvent( a.TagGUID, "Color", a.Value );

                    AddWorkspaceEvent( categoryChanged );
                }
                else if( a.Attribute == 3 )
                {
                    CategoryChangedWorkspaceEvent categoryChanged = new CategoryChangedWorkspaceEvent( a.TagGUID, "Icon", a.Value );

                    AddWorkspaceEvent( categoryChanged );
                }
            }
        }
    }
}

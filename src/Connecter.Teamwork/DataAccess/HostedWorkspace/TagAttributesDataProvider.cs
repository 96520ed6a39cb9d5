/*
 * Manages tag attributes for a hosted workspace in the local database, and turns changes to Color
 * and Icon attributes into CategoryChangedWorkspaceEvent entries when changes are saved.
 * OnInitialized captures the active user. The query view then shows that user's rows plus rows
 * with UserID 0, and OnAddingEntity stamps the user's ID on attributes routed locally. Lookups and
 * edits go to TagAttributesDataProviderCommonActions with this provider as the source. The
 * CleanupAttributes overloads query and delete directly.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Core.Objects;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    [PartCreationPolicy( CreationPolicy.NonShared )]
    [Export( typeof( ITagAttributesDataProvider ) )]
    [Export( typeof( ICommonDataProvider<TagAttribute> ) )]
    [Export( typeof( IReadOnlyTagAttributesDataProvider ) )]
    internal class TagAttributesDataProvider : CommonDataProviderBase<TagAttribute>, ITagAttributesDataProvider
    {
        /// <summary>
        /// Set in OnInitialized; QueryableSet and OnAddingEntity read its ID, so both need
        /// initialization to have run first.
        /// </summary>
        IHostedTeamworkWorkspaceUser mActiveUser;

        /// <summary>
        /// A row with UserID 7 is visible only while the active user's ID is 7, while a row with
        /// UserID 0 is visible to every user.
        /// </summary>
        protected override IQueryable<TagAttribute> QueryableSet { get { return base.QueryableSet.Where( a => a.UserID == mActiveUser.ID || a.UserID == 0 ); } }

        public override double SavingChangesOrderingPriority => DataProviderSavingChangedOrderingPriorities.TagAttributes;

        public TagAttributesDataProvider() : base( TargetResources.LocalDatabase )
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The direct cast throws if the session user is not an IHostedTeamworkWorkspaceUser.
            mActiveUser = (IHostedTeamworkWorkspaceUser)TeamworkAccessData.User;
        }

        public TagAttribute FindAttribute( long tagID, int attributeKey )
        {
            return TagAttributesDataProviderCommonActions.FindAttribute( this, tagID, attributeKey );
        }

        public IEnumerable<TagAttribute> FindAttributesByTagGuids( IEnumerable<Guid> tagGuids )
        {
            return TagAttributesDataProviderCommonActions.FindAttributesByTagGuids( this, tagGuids );
        }

        /// <summary>
        /// Adds one at a time, so OnAddingEntity runs for each attribute.
        /// </summary>
        public void Add( IEnumerable<TagAttribute> entities )
        {
            foreach( var entity in entities )
                Add( entity );
        }

        public TagAttribute AddOrUpdateAttribute( ITag tag, int attributeKey, string value )
        {
            return TagAttributesDataProviderCommonActions.AddOrUpdateAttribute( this, tag, attributeKey, value );
        }

        public IEnumerable<TagAttribute> DeleteAttributes( ITag tag, int attributeKey )
        {
            return TagAttributesDataProviderCommonActions.DeleteTagsAttributes( this, tag, attributeKey );
        }

        public IEnumerable<TagAttribute> DeleteAttributesFromChildren( ITag tag, int attributeKey )
        {
            return TagAttributesDataProviderCommonActions.DeleteAttributesFromChildren( this, tag, attributeKey );
        }

        /// <summary>
        /// The GUID is compared as its string form, matching how TagGUID is stored in the query.
        /// </summary>
        public IEnumerable<TagAttribute> CleanupAttributes( Guid tagGuid )
        {
            var strGuid = tagGuid.ToString();
            var tagAttributes = QueryableSet.Where( a => a.TagGUID == strGuid );

            // The result is not copied with ToArray, so Any, Delete and the caller each work from
            // the same query expression.
            if( tagAttributes.Any() )
                Delete( tagAttributes );

            return tagAttributes;
        }

        /// <summary>
        /// Copies each tag's matches with ToArray before deleting and gathers them into one list.
        /// For tags A with 3 attributes and B with none, the call deletes 3 attributes and returns
        /// those 3.
        /// </summary>
        public IEnumerable<TagAttribute> CleanupAttributes( IEnumerable<ITag> tags )
        {
            var cleanedAttributes = new List<TagAttribute>();

            foreach( var t in tags )
            {
                var tagAttributes = QueryableSet.Where( a => a.TagGUID == t.Guid.ToString() ).ToArray();

                if( tagAttributes.Any() )
                {
                    cleanedAttributes.AddRange( tagAttributes );
                    Delete( tagAttributes );
                }
            }

            return cleanedAttributes;
        }

        /// <summary>
        /// Reads the tracked added, deleted and modified attributes. For each entity with key 2 it
        /// queues a Color change, and for key 3 an Icon change; any other key is ignored.
        /// </summary>
        private void AddWorkspaceEvents()
        {
            foreach( var taao in AddedEntities )
            {
                if( taao.Attribute == 2 )
                {
                    var categoryChanged = new CategoryChangedWorkspaceEvent( taao.TagGUID, "Color", taao.Value );
                    AddWorkspaceEvent( categoryChanged );
                }
                else if( taao.Attribute == 3 )
                {
                    var categoryChanged = new CategoryChangedWorkspaceEvent( taao.TagGUID, "Icon", taao.Value );
                    AddWorkspaceEvent( categoryChanged );
                }
            }

            // A deleted Color or Icon attribute is reported with an empty string value.
            foreach( var ra in DeletedEntities )
            {
                if( ra.Attribute == 2 )
                {
                    var categoryChanged = new CategoryChangedWorkspaceEvent( ra.TagGUID, "Color", string.Empty );
                    AddWorkspaceEvent( categoryChanged );
                }
                else if( ra.Attribute == 3 )
                {
                    var categoryChanged = new CategoryChangedWorkspaceEvent( ra.TagGUID, "Icon", string.Empty );
                    AddWorkspaceEvent( categoryChanged );
                }
            }

            // Cast throws if GetModifiedEntities returns an entry whose entity is not a
            // TagAttribute.
            var modifiedAttributes = GetModifiedEntities( RepositoryAttributeProperties.Value ).Select( e => e.Entity ).Cast<TagAttribute>();

            foreach( var a in modifiedAttributes )
            {
                if( a.Attribute == 2 )
                {
                    var categoryChanged = new CategoryChangedWorkspaceEvent( a.TagGUID, "Color", a.Value );
                    AddWorkspaceEvent( categoryChanged );
                }
                else if( a.Attribute == 3 )
                {
                    var categoryChanged = new CategoryChangedWorkspaceEvent( a.TagGUID, "Icon", a.Value );
                    AddWorkspaceEvent( categoryChanged );
                }
            }
        }

        protected override void OnAddingEntity( TagAttribute entity )
        {
            base.OnAddingEntity( entity );

            // Attributes routed as Local get the active user's ID. Other attributes keep whatever
            // UserID they already carry, so one still at 0 stays visible to all users.
            if( TagAttributesRoute.Instance.GetDestinationFor( entity.Attribute ) == AttributesDestination.Local )
            {
                entity.UserID = mActiveUser.ID;
            }
        }

        /// <summary>
        /// The base save step runs before the events are gathered from the tracked changes.
        /// </summary>
        protected override void OnSavingChanges()
        {
            base.OnSavingChanges();

            AddWorkspaceEvents();
        }
    }
}

/*
 * Gives the serverless tag attribute providers one shared set of operations over a target resource
 * chosen by each subclass. Every lookup, edit and cleanup passes this provider to
 * TagAttributesDataProviderCommonActions, which works on the provider's own query. That lets a
 * subclass change what is visible or add event hooks by overriding only the base members.
 */
using System;
using System.Collections.Generic;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess
{
    /// <summary>
    /// Subclasses supply the resource through the constructor and may override QueryableSet, the
    /// entity hooks and the saving priority.
    /// </summary>
    internal abstract class TagAttributesDataProviderBase : CommonDataProviderBase<TagAttribute>
    {
        protected TagAttributesDataProviderBase( TargetResources targetResources )
            : base( targetResources )
        {
        }

        /// <summary>
        /// Adds entities one by one, so a subclass's OnAddingEntity runs for every item in the
        /// sequence.
        /// </summary>
        public void Add( IEnumerable<TagAttribute> entities )
        {
            foreach( var entity in entities )
                Add( entity );
        }

        public TagAttribute FindAttribute( long tagID, int attributeKey )
        {
            return TagAttributesDataProviderCommonActions.FindAttribute( this, tagID, attributeKey );
        }

        public IEnumerable<TagAttribute> FindAttributesByTagGuids( IEnumerable<Guid> tagGuids )
        {
            return TagAttributesDataProviderCommonActions.FindAttributesByTagGuids( this, tagGuids );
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
        /// Both cleanup overloads delegate fully, so deletion and the returned set are decided by
        /// TagAttributesDataProviderCommonActions.
        /// </summary>
        public IEnumerable<TagAttribute> CleanupAttributes( Guid tagGuid )
        {
            return TagAttributesDataProviderCommonActions.CleanupAttributes( this, tagGuid );
        }

        public IEnumerable<TagAttribute> CleanupAttributes( IEnumerable<ITag> tags )
        {
            return TagAttributesDataProviderCommonActions.CleanupAttributes( this, tags );
        }
    }
}

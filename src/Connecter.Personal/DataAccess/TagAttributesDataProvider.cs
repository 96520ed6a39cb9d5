/*
 * Gives access to tag attribute rows in the main database; every query, update and cleanup is
 * handed to TagAttributesDataProviderCommonActions together with this provider. The shared logic
 * runs against the base provider's members, so it works on this provider's own tracked changes.
 */
namespace Connecter.Personal.DataAccess
{
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    [Export(typeof(ITagAttributesDataProvider))]
    [Export(typeof(IReadOnlyTagAttributesDataProvider))]
    [Export(typeof(ICommonDataProvider<TagAttribute>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class TagAttributesDataProvider : MainDatabaseDataProviderBase<TagAttribute>, ITagAttributesDataProvider
    {
        public TagAttribute FindAttribute(long tagID, int attributeKey)
        {
            return TagAttributesDataProviderCommonActions.FindAttribute(this, tagID, attributeKey);
        }

        public IEnumerable<TagAttribute> FindAttributesByTagGuids(IEnumerable<Guid> tagGuids)
        {
            return TagAttributesDataProviderCommonActions.FindAttributesByTagGuids(this, tagGuids);
        }

        public void Add(IEnumerable<TagAttribute> entities)
        {
            // Each entity goes through the single-entity Add from the base provider, so any
            // per-entity handling there applies to every item.
            foreach (var e in entities)
                Add(e);
        }

        public TagAttribute AddOrUpdateAttribute(ITag tag, int attributeKey, string value)
        {
            return TagAttributesDataProviderCommonActions.AddOrUpdateAttribute(this, tag, attributeKey, value);
        }

        public IEnumerable<TagAttribute> DeleteAttributes(ITag tag, int attributeKey)
        {
            return TagAttributesDataProviderCommonActions.DeleteTagsAttributes(this, tag, attributeKey);
        }

        public IEnumerable<TagAttribute> DeleteAttributesFromChildren(ITag tag, int attributeKey)
        {
            // Only attributes with this key on the tag's children are removed; the result lists
            // the attributes that were deleted.
            return TagAttributesDataProviderCommonActions.DeleteAttributesFromChildren(this, tag, attributeKey);
        }

        public IEnumerable<TagAttribute> CleanupAttributes(Guid tagGuid)
        {
            // The two CleanupAttributes overloads take either one tag Guid or a set of tags and
            // return the attributes that were removed.
            return TagAttributesDataProviderCommonActions.CleanupAttributes(this, tagGuid);
        }

        public IEnumerable<TagAttribute> CleanupAttributes(IEnumerable<ITag> tags)
        {
            return TagAttributesDataProviderCommonActions.CleanupAttributes(this, tags);
        }
    }
}

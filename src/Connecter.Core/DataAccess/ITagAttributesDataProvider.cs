/*
 * Extends the read-only tag attribute provider with writes keyed by ITag or tag Guid. These cover
 * single and batch add, add-or-update by int key, deletion on a tag or its children, and cleanup
 * for one Guid or many tags.
 */
using System;
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
    public interface ITagAttributesDataProvider : IReadOnlyTagAttributesDataProvider
    {
        void Add(TagAttribute entity);
        void Add(IEnumerable<TagAttribute> entity);

        TagAttribute AddOrUpdateAttribute(ITag tag, int attribute, string value);

        IEnumerable<TagAttribute> DeleteAttributes(ITag tag, int attributeKey);
        IEnumerable<TagAttribute> DeleteAttributesFromChildren(ITag tag, int attributeKey);

        IEnumerable<TagAttribute> CleanupAttributes(Guid tagGuid);
        IEnumerable<TagAttribute> CleanupAttributes(IEnumerable<ITag> tags);
    }
}
